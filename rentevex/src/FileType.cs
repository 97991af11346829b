/*
 * Holds one launch rule: a program, the extensions it handles, an argument template (switches),
 * three optional events, a category and an enabled flag. GetListViewItem turns the rule into a
 * list row. IsExtention tests whether an extension belongs to the rule. GetArguments fills the
 * argument template from a CategoryObject's parameter.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace rentevex
{
	public class FileType
	{
		public string program = "";
		public string extentions = "";
		public string switches ="";
		public Event offlineEvent = null;
		public Event startEvent = null;
		public Event endEvent = null;
		public string category = "";
		public bool enabled = true;
		
		public FileType(string program, string extentions, string switches, Event offline, Event start, Event end,bool enabled,string category)
		{
			this.category = category;
			this.enabled = enabled;
			this.startEvent = start;
			this.offlineEvent = offline;
			this.endEvent = end;
			this.program = program;
			this.extentions = extentions;
			this.switches = switches;
		}
		/// <summary>
		/// The row text is the program's file name when that path exists, and otherwise the raw
		/// string. Subitems always follow in this order: extensions, switches, offline id, start
		/// id, end id, category, full program. The Tag holds this rule, so a selected row leads
		/// back to it.
		/// </summary>
		public ListViewItem GetListViewItem()
		{
			ListViewItem lvi = null;
			if(File.Exists(program))
			{
				FileInfo info = new FileInfo(program);
				lvi = new ListViewItem(info.Name);
			}
			else
			{
				lvi = new ListViewItem(program);
			}
			if(!enabled)
				lvi.BackColor = Color.Yellow;
			lvi.Tag = this;
			lvi.SubItems.Add(extentions);
			lvi.SubItems.Add(switches);
			string eventName = "";
			if(offlineEvent != null)
				eventName = offlineEvent.GetEventId();
			lvi.SubItems.Add(eventName);
			eventName = "";
			if(startEvent != null)
				eventName = startEvent.GetEventId();
			lvi.SubItems.Add(eventName);
			eventName = "";
			if(endEvent != null)
				eventName = endEvent.GetEventId();
			lvi.SubItems.Add(eventName);
			lvi.SubItems.Add(category);
			lvi.SubItems.Add(program);
			return lvi;
		}
		/// <summary>
		/// Strips everything up to the last dot, so "C:\a\song.mp3" becomes "mp3". It then runs a
		/// case-insensitive substring search over the extension list. A partial match such as "mp"
		/// against "mp3" also counts, and an empty string matches any list.
		/// </summary>
		public bool IsExtention(string ext)
		{
			if(ext.LastIndexOf(".") != -1)
				ext = ext.Remove(0,ext.LastIndexOf("."));
			if(ext.StartsWith("."))
				ext = ext.Remove(0,1);
			if(extentions.ToUpper().IndexOf(ext.ToUpper()) == -1)
				return false;
			return true;
		}

		/// <summary>
		/// Replaces %parameter%, %file% and %path% in the switches. %file% and %path% stay empty
		/// unless the parameter names an existing file or directory; a directory fills only %path%.
		/// </summary>
		public string GetArguments(CategoryObject co)
		{
			string returnvalue = switches;
				string file = "";
				string directory = "";
				string parameter = "";
				parameter = co.parameter;
				if(File.Exists(co.parameter))
				{
					FileInfo fi = new FileInfo(co.parameter);
					file = fi.FullName;
					directory = fi.DirectoryName;
				}
				else if(Directory.Exists(co.parameter))
				{
					directory = co.parameter;
				}
				// When the template starts with HTTP (in any case), backslashes in the three
				// values become forward slashes so the paths fit a URL.
				if(returnvalue.ToUpper().StartsWith("HTTP"))
				{
					file = file.Replace("\\","/");
					parameter = parameter.Replace("\\","/");
					directory = directory.Replace("\\","/");
				}
				returnvalue = returnvalue.Replace("%parameter%",parameter);
				returnvalue = returnvalue.Replace("%file%",file);
				returnvalue = returnvalue.Replace("%path%",directory);
			return returnvalue;
		}
	}
}
