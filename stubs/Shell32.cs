// Stands in for the Windows Shell COM library (Shell32 interop: Shell.Application, Folder, FolderItem and
// their 2/3 variants). There is no COM here, so the shell namespace is read straight from the file system;
// GetDetailsOf reads the columns the program uses (WMA tags, picture dimensions and date taken).
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace Shell32
{
	public class Shell
	{
		/// <summary>
		/// The folder at path, or null when there is none.
		/// </summary>
		public Folder NameSpace(string path)
		{
			if (Directory.Exists(path))
				return new Folder3(System.IO.Path.GetFullPath(path));
			return null;
		}

		/// <summary>
		/// A special folder by its CSIDL number; 17 (My Computer) lists the file system roots.
		/// </summary>
		public Folder NameSpace(int csidl)
		{
			if (csidl == 17)
				return new Folder3(null);
			if (!Enum.IsDefined(typeof(Environment.SpecialFolder), csidl))
				return null;
			return NameSpace(Environment.GetFolderPath((Environment.SpecialFolder)csidl));
		}
	}

	public class ShellClass : Shell
	{
	}

	public class Folder
	{
		// null stands for My Computer
		private string path;
		private string detailsFile = null;
		private Hashtable details = null;

		public Folder(string path)
		{
			this.path = path;
		}

		public string Title
		{
			get
			{
				if (path == null)
					return "My Computer";
				return new DirectoryInfo(path).Name;
			}
		}

		/// <summary>
		/// The parent directory; a root's parent is My Computer, which has none.
		/// </summary>
		public Folder ParentFolder
		{
			get
			{
				if (path == null)
					return null;
				DirectoryInfo parent = new DirectoryInfo(path).Parent;
				if (parent == null)
					return new Folder3(null);
				return new Folder3(parent.FullName);
			}
		}

		/// <summary>
		/// Folders, then files, each sorted by name; hidden (dot) entries are left out as the shell does.
		/// </summary>
		public FolderItems Items()
		{
			FolderItems3 items = new FolderItems3();
			if (path == null)
			{
				foreach (DriveInfo drive in DriveInfo.GetDrives())
					items.Add(new FolderItem2(drive));
				return items;
			}
			string[] dirs = Directory.GetDirectories(path);
			string[] files = Directory.GetFiles(path);
			Array.Sort(dirs);
			Array.Sort(files);
			foreach (string d in dirs)
				if (!System.IO.Path.GetFileName(d).StartsWith("."))
					items.Add(new FolderItem2(d));
			foreach (string f in files)
				if (!System.IO.Path.GetFileName(f).StartsWith("."))
					items.Add(new FolderItem2(f));
			return items;
		}

		public FolderItem ParseName(string name)
		{
			if (path == null)
				return null;
			string full = System.IO.Path.Combine(path, name);
			if (File.Exists(full) || Directory.Exists(full))
				return new FolderItem2(full);
			return null;
		}

		/// <summary>
		/// The shell's detail columns that the program reads: 10 title, 14 comments, 16 artist, 17 album,
		/// 18 year, 19 track, 20 genre, 21 duration (from WMA/ASF headers), 25 date picture taken,
		/// 26 dimensions. A column the file does not hold is "".
		/// </summary>
		public string GetDetailsOf(FolderItem item, int column)
		{
			if (column == 25 || column == 26)
				return PictureDetail(item.Path, column);
			if (item.Path != detailsFile)
			{
				details = ReadAsf(item.Path);
				detailsFile = item.Path;
			}
			if (details.ContainsKey(column))
				return (string)details[column];
			return "";
		}

		private static string PictureDetail(string file, int column)
		{
			try
			{
				using (Image image = Image.FromFile(file))
				{
					if (column == 26)
						return image.Width + " x " + image.Height;
					foreach (PropertyItem p in image.PropertyItems)
						if (p.Id == 0x9003)	// EXIF DateTimeOriginal
							return DateTime.ParseExact(Encoding.ASCII.GetString(p.Value).TrimEnd('\0'), "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture).ToString("g");
				}
			}
			catch (Exception)
			{
				// not a picture, or no readable date
			}
			return "";
		}

		private static readonly Guid asfHeader = new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C");
		private static readonly Guid asfFileProperties = new Guid("8CABDCA1-A947-11CF-8EE4-00C00C205365");
		private static readonly Guid asfContent = new Guid("75B22633-668E-11CF-A6D9-00AA0062CE6C");
		private static readonly Guid asfExtendedContent = new Guid("D2D0A440-E307-11D2-97F0-00A0C95EA850");
		private static readonly string[] asfNames = {"WM/AlbumTitle", "WM/Year", "WM/TrackNumber", "WM/Genre"};

		/// <summary>
		/// The tags of an ASF (WMA/WMV) header, keyed by detail column.
		/// </summary>
		private static Hashtable ReadAsf(string file)
		{
			Hashtable tags = new Hashtable();
			try
			{
				using (FileStream fs = File.OpenRead(file))
				{
					BinaryReader r = new BinaryReader(fs);
					if (new Guid(r.ReadBytes(16)) != asfHeader)
						return tags;
					r.ReadInt64();
					int count = r.ReadInt32();
					r.ReadInt16();
					for (int i = 0; i < count; i++)
					{
						long start = fs.Position;
						Guid id = new Guid(r.ReadBytes(16));
						long size = r.ReadInt64();
						if (id == asfContent)
						{
							// title, author, copyright, description, rating
							int[] len = new int[5];
							for (int j = 0; j < 5; j++)
								len[j] = r.ReadUInt16();
							tags[10] = Utf16(r.ReadBytes(len[0]));
							tags[16] = Utf16(r.ReadBytes(len[1]));
							r.ReadBytes(len[2]);
							tags[14] = Utf16(r.ReadBytes(len[3]));
						}
						else if (id == asfExtendedContent)
						{
							int n = r.ReadUInt16();
							for (int j = 0; j < n; j++)
							{
								string name = Utf16(r.ReadBytes(r.ReadUInt16()));
								int type = r.ReadUInt16();
								byte[] val = r.ReadBytes(r.ReadUInt16());
								int column = Array.IndexOf(asfNames, name);
								if (column == -1)
									continue;
								if (type == 0)
									tags[column + 17] = Utf16(val);
								else if (type == 3)
									tags[column + 17] = BitConverter.ToUInt32(val, 0).ToString();
								else if (type == 5)
									tags[column + 17] = BitConverter.ToUInt16(val, 0).ToString();
							}
						}
						else if (id == asfFileProperties)
						{
							// file id, file size, creation date, packet count; then play duration
							// (100 ns), send duration and preroll (ms)
							r.ReadBytes(40);
							long play = r.ReadInt64();
							r.ReadInt64();
							TimeSpan t = TimeSpan.FromTicks(play - r.ReadInt64() * 10000);
							tags[21] = string.Format("{0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
						}
						fs.Position = start + size;
					}
				}
			}
			catch (Exception)
			{
				// a short or damaged file keeps the tags read so far
			}
			return tags;
		}

		private static string Utf16(byte[] b)
		{
			return Encoding.Unicode.GetString(b).TrimEnd('\0');
		}
	}

	public class Folder3 : Folder
	{
		public Folder3(string path) : base(path)
		{
		}
	}

	public class FolderItems : ArrayList
	{
	}

	public class FolderItems3 : FolderItems
	{
	}

	public class FolderItem
	{
		private string path;
		private string name;
		private string type;

		public FolderItem(string path)
		{
			this.path = path;
			name = System.IO.Path.GetFileName(path);
			string ext = System.IO.Path.GetExtension(path);
			if (Directory.Exists(path))
				type = "File Folder";
			else if (ext != "")
				type = ext.Substring(1).ToUpper() + " File";
			else
				type = "File";
		}

		/// <summary>
		/// A file system root, named like the shell names a drive: "Local Disk (/)".
		/// </summary>
		public FolderItem(DriveInfo drive)
		{
			path = drive.RootDirectory.FullName;
			type = drive.DriveType == DriveType.CDRom ? "CD Drive" : "Local Disk";
			name = type + " (" + path + ")";
		}

		public string Name
		{
			get { return name; }
		}

		public string Path
		{
			get { return path; }
		}

		public string Type
		{
			get { return type; }
		}

		public int Size
		{
			get
			{
				if (File.Exists(path))
					return (int)Math.Min(new FileInfo(path).Length, int.MaxValue);
				return 0;
			}
		}

		public bool IsFolder
		{
			get { return Directory.Exists(path); }
		}

		public bool IsFileSystem
		{
			get { return File.Exists(path) || Directory.Exists(path); }
		}

		/// <summary>
		/// Browsable means hosted in place by a document viewer (SFGAO_BROWSABLE); no item here is.
		/// </summary>
		public bool IsBrowsable
		{
			get { return false; }
		}

		public bool IsLink
		{
			get { return IsFileSystem && (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0; }
		}

		/// <summary>
		/// The folder of a folder item, null for a file.
		/// </summary>
		public object GetFolder
		{
			get
			{
				if (IsFolder)
					return new Folder3(path);
				return null;
			}
		}

		/// <summary>
		/// The shell runs the verb ("E&amp;ject", "&amp;Open", ...); here it is recorded in shell32.log in
		/// the working directory.
		/// </summary>
		public void InvokeVerb(string verb)
		{
			lock (typeof(FolderItem))
				File.AppendAllText("shell32.log", DateTime.Now.ToString("s") + " " + verb.Replace("&", "") + " " + path + Environment.NewLine);
		}
	}

	public class FolderItem2 : FolderItem
	{
		public FolderItem2(string path) : base(path)
		{
		}

		public FolderItem2(DriveInfo drive) : base(drive)
		{
		}
	}
}
