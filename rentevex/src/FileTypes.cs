/*
 * Keeps the list of FileType rules, loads it from types.xml on construction and writes it back
 * with ToXML. A lookup returns the first enabled rule, in list order, whose extensions match. It
 * prefers a rule in the requested category and falls back to one with an empty category.
 * GetFileTypeByPath turns a file, a directory or a bare extension into that lookup. Populate
 * redraws a ListView from the rules in the same order.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace rentevex
{
	public class FileTypes
	{
		/// <summary>
		/// Holds only FileType objects. Lookups, Populate and ToXML all walk it in insertion order,
		/// so an earlier rule wins over a later one that matches the same extension.
		/// </summary>
		System.Collections.ArrayList fileTypes = new System.Collections.ArrayList();
		/// <summary>
		/// Loading happens immediately. When types.xml exists, its event ids are resolved through
		/// control.eventGroups during this call.
		/// </summary>
		public FileTypes(Control control)
		{
			FromXML(control);
		}
		
		public void AddType(string program, string extentions, string switches, Event offline, Event start, Event end, bool enabled, string category)
		{
			FileType newtype = new FileType(program,extentions,switches,offline,start,end,enabled,category);
			fileTypes.Add(newtype);
		}
		
		public void Populate(ListView list)
		{
			list.Items.Clear();
			for(int x=0;x<fileTypes.Count;x++)
			{
				FileType ft = (FileType)fileTypes[x];
				list.Items.Add(ft.GetListViewItem());
			}
		}
		public void Remove(FileType ft)
		{
			fileTypes.Remove(ft);
		}

		public string GetDirectoryExtention()
		{
			string ext = "";
			return ext;
		}

		/// <summary>
		/// Searches in two passes. The first pass returns the first enabled match in the given
		/// category. Only if that finds nothing does the second pass look for an enabled match with
		/// an empty category. Example: rule A (category "video", mp4) and rule B ("", mp4). Asking
		/// for "mp4" in "video" gives A, asking in "music" gives B, and an unmatched extension
		/// gives null.
		/// </summary>
		public FileType GetFileTypeByExtention(string ext,string category)
		{
			FileType returntype = null;
			for(int x=0;x<fileTypes.Count;x++)
			{
				FileType ft = (FileType)fileTypes[x];
				if(ft.IsExtention(ext) && ft.enabled)
				{
					if(ft.category == category)
					{
						returntype = ft;
						break;
					}
				}
			}
			if(returntype == null)
			{
				for(int x=0;x<fileTypes.Count;x++)
				{
					FileType ft = (FileType)fileTypes[x];
					if(ft.IsExtention(ext) && ft.enabled)
					{
						if(ft.category == "")
						{
							returntype = ft;
							break;
						}
					}
				}
			}
			return returntype;
		}
	
		/// <summary>
		/// An existing file is matched by its extension. A directory is matched by the first file,
		/// in GetFiles order, whose extension finds a rule; subfolders are not searched. Anything
		/// else is treated as an extension string itself.
		/// </summary>
		public FileType GetFileTypeByPath(string parameter, string catname)
		{
			FileType returntype = null;
			if(File.Exists(parameter))
			{
				FileInfo info = new FileInfo(parameter);
				returntype = GetFileTypeByExtention(info.Extension, catname);
			}
			else if(Directory.Exists(parameter))
			{
				DirectoryInfo info = new DirectoryInfo(parameter);
				FileInfo[] info2 = info.GetFiles();
				for(int x=0;x<info2.Length;x++)
				{
					FileInfo i = info2[x];
					returntype = GetFileTypeByExtention(i.Extension, catname);
					if(returntype != null)
					{
						break;
					}
				}
			}
			else
			{
				// Input such as ".mp3" or "mp3" lands here. IsExtention strips any leading part up
				// to the last dot.
				returntype = GetFileTypeByExtention(parameter, catname);
			}
			return returntype;
		}

		public FileType GetFileTypeByPath(string parameter)
		{
			return GetFileTypeByPath(parameter, "");
		}
		
		
		/// <summary>
		/// Reads types.xml relative to the current working directory. If the file is missing, the
		/// list stays empty.
		/// </summary>
		public void FromXML(Control control)
		{
			string f = "types.xml";
			if(File.Exists(f))
			{
				XmlTextReader textReader = new XmlTextReader(f);
				textReader.XmlResolver = null;
				textReader.WhitespaceHandling = WhitespaceHandling.None;
				// Each element named filetype begins a rule. Child elements are read until the
				// reader reaches the closing filetype tag, which has the same Name.
				while(!textReader.EOF)
				{
					textReader.Read();
					if(textReader.Name == "filetype")
					{
						textReader.Read();
						string program = "",extentions = "",switches = "",start = "",end = "",offline = "",category=""; bool enabled=true;
						while(textReader.Name != "filetype")
						{
							if(textReader.Name == "program")
								program = textReader.ReadString();
							else if(textReader.Name == "extentions")
								extentions = textReader.ReadString();
							else if(textReader.Name == "switches")
								switches = textReader.ReadString();
							else if(textReader.Name == "offline")
								offline = textReader.ReadString();
							else if(textReader.Name == "start")
								start = textReader.ReadString();
							else if(textReader.Name == "end")
								end = textReader.ReadString();
							else if(textReader.Name == "category")
								category = textReader.ReadString();
							else if(textReader.Name == "enabled")
							{
								// Any value other than "true", in any case, disables the rule. An
								// absent element keeps the default of enabled.
								if(textReader.ReadString().ToUpper() != "TRUE")
									enabled = false;
							}
							textReader.Read();
						}
						// An event element that is absent leaves its id as an empty string, and
						// that empty string is passed to GetEvent.
						FileType temp = new FileType(program,extentions,switches,control.eventGroups.GetEvent(offline),control.eventGroups.GetEvent(start),control.eventGroups.GetEvent(end),enabled,category);
						fileTypes.Add(temp);
					}
				}
				textReader.Close();
			}
		}
		/// <summary>
		/// Overwrites types.xml in the directory from Control.GetCurrentDirectory(), writing one
		/// filetype element per rule. Null events are omitted, and FromXML reads them back as empty
		/// ids.
		/// </summary>
		public void ToXML()
		{
			XmlWriterSettings xws = new XmlWriterSettings();
			xws.Indent = true;
			xws.IndentChars =  "  ";
			xws.CheckCharacters = false;
			string f = "types.xml";
			XmlWriter textWriter = XmlWriter.Create(Control.GetCurrentDirectory()+"/" + f,xws);
			textWriter.WriteStartDocument();
			textWriter.WriteStartElement("filetypes");
			for(int x=0;x<fileTypes.Count;x++)
			{
				FileType ft = (FileType)fileTypes[x];
				textWriter.WriteStartElement("filetype");
				textWriter.WriteElementString("program",ft.program);
				textWriter.WriteElementString("extentions",ft.extentions);
				textWriter.WriteElementString("switches",ft.switches);
				if(ft.offlineEvent != null)
					textWriter.WriteElementString("offline",ft.offlineEvent.GetEventId());
				if(ft.startEvent != null)
					textWriter.WriteElementString("start",ft.startEvent.GetEventId());
				if(ft.endEvent != null)
					textWriter.WriteElementString("end",ft.endEvent.GetEventId());
				textWriter.WriteElementString("category",ft.category);
				// bool.ToString() writes "True" or "False". The upper-case comparison in FromXML
				// accepts "True".
				textWriter.WriteElementString("enabled",ft.enabled.ToString());
				textWriter.WriteEndElement();
			}
			textWriter.WriteEndElement();
			textWriter.WriteEndDocument();
			textWriter.Close();
		}
	}
}
