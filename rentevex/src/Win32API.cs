/*
 * P/Invoke declarations and constants for shell32 calls that fetch a file's icon, display name,
 * type name or attributes and that locate special shell folders. Callers fill an SHFILEINFO
 * through SHGetFileInfo, passing an OR of the SHGFI flags, and pass a ShellFolder value as nFolder
 * to the special-folder functions.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace rentevex
{
	/// <summary>
	/// Summary description for Win32API.
	/// </summary>
	public class Win32API
	{
		#region Constants

		public const Int32 FILE_ATTRIBUTE_NORMAL = 0x80;
		public const Int32 FILE_ATTRIBUTE_READONLY = 0x1;
		public const Int32 FILE_ATTRIBUTE_HIDDEN = 0x2;
		public const Int32 FILE_ATTRIBUTE_SYSTEM = 0x4;
		public const Int32 FILE_ATTRIBUTE_DIRECTORY = 0x10;

		public const Int32 ILD_TRANSPARENT = 0x00000001; // Display transparent

		public const Int32 SHGFI_ICON              = 0x000000100;     // get icon
		public const Int32 SHGFI_DISPLAYNAME       = 0x000000200;     // get display name
		public const Int32 SHGFI_TYPENAME          = 0x000000400;     // get type name
		public const Int32 SHGFI_ATTRIBUTES        = 0x000000800;     // get attributes
		public const Int32 SHGFI_SMALLICON         = 0x000000001;     // get small icon
		/// <summary>
		/// This flag is zero, so it is what applies whenever SHGFI_SMALLICON is not set.
		/// </summary>
		public const Int32 SHGFI_LARGEICON         = 0x000000000;     // get large icon
		/// <summary>
		/// With this flag, dwFileAttributes is used instead of reading the path on disk, so a path
		/// that does not exist still yields type information.
		/// </summary>
		public const Int32 SHGFI_USEFILEATTRIBUTES = 0x000000010;     // use passed dwFileAttribute
		public const Int32 SHGFI_SYSICONINDEX      = 0x000004000;     // get system icon index
		public const Int32 SHGFI_SHELLICONSIZE     = 0x000000004;     // get shell size icon
		public const Int32 SHGFI_EXETYPE           = 0x000002000;     // return exe type
		public const Int32 SHGFI_LINKOVERLAY       = 0x000008000;     // put a link overlay on icon
		public const Int32 SHGFI_ATTR_SPECIFIED    = 0x000020000;     // get only specified attributes
		public const Int32 SHGFI_OPENICON          = 0x000000002;     // get open icon

		#endregion


		#region Structures

		/// <summary>
		/// Layout and CharSet must match the native structure. The two strings are marshalled as
		/// inline buffers of 260 and 80 characters, and cbFileInfo should be Marshal.SizeOf of this
		/// struct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct SHFILEINFO
		{
			private const Int32 MAX_PATH = 260;
			public IntPtr hIcon;
			public Int32 iIcon;
			public Int32 dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=MAX_PATH)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=80)]
			public string szTypeName;
		}

		#endregion
		public Win32API()
		{

		}

		[DllImport("shell32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr SHGetFileInfo( string  pszPath ,
			Int32 dwFileAttributes,
			out   SHFILEINFO psfi,
			Int32 cbFileInfo,
			Int32 uFlags );

		/// <summary>
		/// Same entry point as above, but it takes the path as a raw pointer instead of a managed
		/// string.
		/// </summary>
		[DllImport("shell32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr SHGetFileInfo( IntPtr pszPath,
			Int32 dwFileAttributes,
			out   SHFILEINFO psfi,
			Int32 cbFileInfo,
			Int32 uFlags );

		public enum ShellFolder : int
		{ 
			Desktop             = 0x0,
			DesktopDirectory    = 0x10,
			MyComputer          = 0x11,
			MyDocuments         = 0x5,
			MyPictures          = 0x27,
			History             = 0x22,
			Favorites           = 0x6,
			Fonts               = 0x14,
			ControlPanel        = 0x3,
			TemporaryInternetFiles = 0x20,
			MyNetworkPlaces     = 0x13,
			NetworkNeighborhood = 0x12,
			ProgramFiles        = 0x26,
			RecentFiles         = 0x8,
			StartMenu           = 0xB,
			Windows             = 0x24,
			Printers            = 0x04,
			RecycleBin          = 0xA,
			Cookies             = 0x21,
			ApplicationData     = 0x1A,
			SendTo              = 0x9,
			StartUp             = 0x7,

		}

		[DllImport("Shell32.DLL")]
		public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);

		/// <summary>
		/// SetLastError lets the caller read the failure code through Marshal.GetLastWin32Error.
		/// lpszPath needs room for at least 260 characters, and fCreate asks for the folder to be
		/// created if it is missing.
		/// </summary>
		[DllImport("Shell32.DLL", SetLastError=true)]
		public static extern bool SHGetSpecialFolderPath(Int32 hwndOwner,
			StringBuilder lpszPath,
			Int32 nFolder,
			bool fCreate);
	}
}
