using System;
using System.IO;

namespace rentevex
{
	/// <summary>
	/// A data file of the program (database, playlist) with its folder and last write time.
	/// </summary>
	[Serializable]
	public class FileDate
	{
		public string file;
		public string dir;
		public DateTime date;

		public FileDate(string fullPath, string relDir)
		{
			file = Path.GetFileName(fullPath);
			dir = relDir;
			date = File.GetLastWriteTime(fullPath);
		}
	}
}
