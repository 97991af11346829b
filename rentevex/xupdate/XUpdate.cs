using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace xupdate
{
	/// <summary>
	/// "xupdate.exe UPDATE", started by Setup's install button: waits for rentevex to exit, moves each
	/// item unzipped into downloads/&lt;name&gt;/ to the folder named in downloads/&lt;name&gt;.move, then starts
	/// rentevex again.
	/// </summary>
	class XUpdate
	{
		static void Main(string[] args)
		{
			if(args.Length == 0 || args[0].ToUpper() != "UPDATE")
			{
				Console.WriteLine("usage: xupdate UPDATE");
				return;
			}
			string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
			// There are at most 60 polls 500 ms apart; if rentevex is still running after that,
			// the update goes ahead anyway.
			for(int i=0;i<60 && Process.GetProcessesByName("rentevex").Length > 0;i++)
				Thread.Sleep(500);

			string downloads = dir + "/downloads";
			if(Directory.Exists(downloads))
			{
				foreach(string move in Directory.GetFiles(downloads, "*.move"))
				{
					StreamReader sr = new StreamReader(move);
					string todir = sr.ReadLine();
					sr.Close();
					string item = move.Substring(0, move.Length - ".move".Length);
					if(todir != null && todir.Trim() != "" && Directory.Exists(item))
					{
						MoveFolder(item, todir.Trim());
						Directory.Delete(item, true);
					}
					// The .move file is deleted even when its folder is missing or its target is
					// blank, so it is never tried again.
					File.Delete(move);
				}
			}
			ProcessStartInfo info = new ProcessStartInfo(dir + "/rentevex.exe");
			info.WorkingDirectory = dir;
			Process.Start(info);
		}

		static void MoveFolder(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach(string file in Directory.GetFiles(from))
			{
				string dest = to + "/" + Path.GetFileName(file);
				// File.Move throws when the destination exists, so the old file is deleted first.
				if(File.Exists(dest))
					File.Delete(dest);
				File.Move(file, dest);
			}
			foreach(string sub in Directory.GetDirectories(from))
				MoveFolder(sub, to + "/" + Path.GetFileName(sub));
		}
	}
}
