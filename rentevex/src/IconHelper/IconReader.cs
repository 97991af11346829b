using System;
using System.Runtime.InteropServices;
using IconHelper;

namespace IconHelper
{
	public class IconReader
	{
		#region External Calls

		/*
		http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/functions/shgetfileinfo.asp
		http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/structures/shfileinfo.asp
		*/
		[DllImport("Shell32.dll")]
		private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, out SHFILEINFO psfi, uint cbfileInfo, SHGFI uFlags);
		
		private struct SHFILEINFO
		{
			public SHFILEINFO(bool b)
			{
				hIcon = IntPtr.Zero;
				iIcon = 0;
				dwAttributes = 0;
				szDisplayName = "";
				szTypeName = "";
			}
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		};
		
		/*
		The following values are defined in the Platform SDK file Shellapi.h.
		There are additional flag values greater than 0x00080000 defined in this file,
		but they aren't documented and probably shouldn't be used by applications.
		Constant/value descriptions:
		http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/enums/shgetfileinfoconstants.asp
		*/
		private enum SHGFI
		{
			SHGFI_ICON = 0x000000100,     // get icon
			SHGFI_DISPLAYNAME = 0x000000200,     // get display name
			SHGFI_TYPENAME = 0x000000400,     // get type name
			SHGFI_ATTRIBUTES = 0x000000800,     // get attributes
			SHGFI_ICONLOCATION = 0x000001000,     // get icon location
			SHGFI_EXETYPE = 0x000002000,     // return exe type
			SHGFI_SYSICONINDEX = 0x000004000,     // get system icon index
			SHGFI_LINKOVERLAY = 0x000008000,     // put a link overlay on icon
			SHGFI_SELECTED = 0x000010000,     // show icon in selected state
			SHGFI_ATTR_SPECIFIED = 0x000020000,     // get only specified attributes
			SHGFI_LARGEICON = 0x000000000,     // get large icon
			SHGFI_SMALLICON = 0x000000001,     // get small icon
			SHGFI_OPENICON = 0x000000002,     // get open icon
			SHGFI_SHELLICONSIZE = 0x000000004,     // get shell size icon
			SHGFI_PIDL = 0x000000008,     // pszPath is a pidl
			SHGFI_USEFILEATTRIBUTES = 0x000000010      // use passed dwFileAttribute
		}

		#endregion

		/// <summary>
		/// Used to access system folder icons.
		/// </summary>
		public enum FolderType
		{
			/// <summary>
			/// Specify open folder.
			/// </summary>
			Open = 0,
			/// <summary>
			/// Specify closed folder.
			/// </summary>
			Closed = 1
		}
		/// <summary>
		/// Used to access system folder icons.
		/// </summary>
		public enum IconSize
		{
			/// <summary>
			/// Specify large icon - 32 pixels by 32 pixels.
			/// </summary>
			Large = 0,
			/// <summary>
			/// Specify small icon - 16 pixels by 16 pixels.
			/// </summary>
			Small = 1
		}


		/// <summary>
		/// Returns an icon for a given file - indicated by the name parameter.
		/// </summary>
		/// <param name="name">Pathname for file.</param>
		/// <param name="size">Large or small</param>
		/// <param name="linkOverlay">Whether to include the link icon</param>
		/// <returns>System.Drawing.Icon</returns>
		public static System.Drawing.Icon GetFileIcon(string name, IconReader.IconSize size, bool linkOverlay)
		{
			SHFILEINFO shfi = new SHFILEINFO(true);
			int fileInfoSize = Marshal.SizeOf(shfi);
			SHGFI flags;

			// Overlay and size follow the linkOverlay and size parameters.
			bool excludeOverlays = !linkOverlay;
			if (!excludeOverlays)
				flags = SHGFI.SHGFI_ICON | SHGFI.SHGFI_LINKOVERLAY;
			else
				flags = SHGFI.SHGFI_ICON;
			if (IconSize.Small == size)
				flags |= SHGFI.SHGFI_SMALLICON;
			
			try
			{
				// 256 is passed as the file-attribute argument; without SHGFI_USEFILEATTRIBUTES
				// the real file is queried.
				SHGetFileInfo(name, 256, out shfi, (uint)fileInfoSize, flags );
				// The clone owns its own handle, so the shell handle can be destroyed right after.
				System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();
				User32.DestroyIcon(shfi.hIcon);
				return icon;
			}
			catch(Exception)
			{
				return null;
			}
		}
		/// <summary>
		/// Used to access system folder icons.
		/// </summary>
		/// <param name="size">Specify large or small icons.</param>
		/// <param name="folderType">Specify open or closed foler.</param>
		/// <returns>System.Drawing.Icon</returns>
        public static System.Drawing.Icon GetFolderIcon2(IconSize size, FolderType folderType)
        {
            // USEFILEATTRIBUTES with the directory attribute returns the generic folder icon
            // without touching the disk.
            uint flags = (uint)(SHGFI.SHGFI_ICON | SHGFI.SHGFI_USEFILEATTRIBUTES);

            if (FolderType.Open == folderType)
            {
                // Adding flags works like OR here because each value is a distinct bit.
                flags += (int)SHGFI.SHGFI_OPENICON;
            }

            if (IconSize.Small == size)
            {
                flags += (int)SHGFI.SHGFI_SMALLICON;
            }
            else
            {
                flags = flags;
            }

            rentevex.Win32API.SHFILEINFO shellFileInfo = new rentevex.Win32API.SHFILEINFO();
            rentevex.Win32API.SHGetFileInfo(null, rentevex.Win32API.FILE_ATTRIBUTE_DIRECTORY, out shellFileInfo, Marshal.SizeOf(shellFileInfo), (int)flags);

            // The clone owns its own handle, so the shell handle can be destroyed right after.
            System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shellFileInfo.hIcon).Clone();  // Get a copy that doesn't use the original handle.
            
            User32.DestroyIcon(shellFileInfo.hIcon);        // Cleanup

            return icon;
        }


    }
}
