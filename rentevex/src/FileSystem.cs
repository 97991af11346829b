/*
 * Uses the Windows shell through the Shell32 COM library. The constructor walks the items in the
 * parent of the folder it calls myComputer, stops when an item's name matches that folder's title,
 * keeps nothing, and swallows any exception.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections;

namespace rentevex
{
	/// <summary>
	/// Summary description for FileSystem.
	/// </summary>
	public class FileSystem
	{
		[DllImport("shell32.dll")]
		public static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, System.Text.StringBuilder pszPath);
		
		/// <summary>
		/// Passed as dwFlags to SHGetFolderPath to ask for the folder's current path.
		/// </summary>
		private const uint SHGFP_TYPE_CURRENT = 0;   // current value for user, verify it exists

		public FileSystem()
		{
			Shell32.Shell shell = new Shell32.ShellClass();
			Shell32.Folder desktop = shell.NameSpace(0x00);
			Shell32.Folder myComputer = shell.NameSpace(0x10);
			IEnumerator en = myComputer.ParentFolder.Items().GetEnumerator();
			try
			{
				while(en.MoveNext())
				{
					Shell32.FolderItem item = (Shell32.FolderItem)en.Current;
					if(item.Name == myComputer.Title)
					{
						break;
					}
				}
			}
			catch(Exception)
			{
			}
		}
	}
}
