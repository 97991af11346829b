/*
 * Loads event groups from XML files in a working directory and a skin directory, then nests each
 * group under any group whose file lists its name in a "groups" attribute. It also provides
 * recursive lookup, removal and saving over the resulting tree. EventGroups owns the top-level
 * list and the registered send-message triggers, each EventGroup parses its file into Event
 * objects, and each Event holds its commands and triggers and runs them against the Control,
 * either inline or on a new thread. Construction parses every file before FixAndLoad links groups
 * by name, so a reference resolves whatever order the files were read in.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Xml;
using System.IO;

namespace rentevex
{
	public class EventGroups
	{
		/// <summary>
		/// Roots of the group tree. A group adopted by another through its load list is removed
		/// from here, and the SKIN group is appended after the working-directory files.
		/// </summary>
		public ArrayList eventGroups = new ArrayList();
		public string eventdir = "";
			
		/// <summary>
		/// Holder whose children are the skin directory's files. GetEvent and CreateNewGroup
		/// dereference it, so it must be set, which the constructor does.
		/// </summary>
		private EventGroup skinEventGroup = null;

		/// <summary>
		/// Filled by Event.AddTrigger for every "send message" trigger. Duplicates are kept, and
		/// nothing in this class removes entries.
		/// </summary>
		private ArrayList sendMessageTriggers = new ArrayList();
		/// <summary>
		/// Linear scan that returns true at the first entry whose wparam and lparam both equal the
		/// pair. It returns false when none are registered.
		/// </summary>
		public bool IsTrigger(IntPtr wparam, IntPtr lparam)
		{
			bool istrigger = false;

			for(int i = 0; i < sendMessageTriggers.Count; i++)
			{
				SMTrigger sm = (SMTrigger)sendMessageTriggers[i];
				if(sm.wparam == wparam && sm.lparam == lparam)
				{
					istrigger = true;
					break;
				}
			}
			return istrigger;
		}

		public void AddSMT(SMTrigger smt)
		{
			sendMessageTriggers.Add(smt);
		}
		public Event GetEvent(string eventid)
		{
			return GetEvent(eventid, eventGroups);
		}
		/// <summary>
		/// Depth-first search where the first match wins. At the top level the skin children are
		/// tried first, and for each group its own events are checked before its child groups. Ids
		/// have the form "group:name", so a skin group sharing a name with another group shadows
		/// that group's events.
		/// </summary>
		private Event GetEvent(string eventid, ArrayList eventgroups)
		{
			Event retvalue = null;
			// The skin group is searched first, only at the top level of the recursion; this
			// comparison keeps the search from recursing into the skin list again from any
			// nested level.
			if(eventgroups == this.eventGroups)
				retvalue = GetEvent(eventid, skinEventGroup.eventGroups);
			if(retvalue == null)
			{
				for(int i = 0; i < eventgroups.Count; i++)
				{
					EventGroup evg = (EventGroup)eventgroups[i];
					// At the top level the skin children were already searched above, so the
					// holder is skipped here.
					if(evg != skinEventGroup)
					{
						retvalue = evg.GetEvent(eventid);
						if(retvalue != null)
							break;
						else if(evg.eventGroups.Count > 0)
						{
							retvalue = GetEvent(eventid, evg.eventGroups);
							if(retvalue != null)
								break;
						}
					}
				}
			}
			return retvalue;
		}

		/// <summary>
		/// The SKIN holder is not written itself, only its direct children. Each group's SaveToXml
		/// writes its own descendants.
		/// </summary>
		public void ToXML()
		{
			for(int i = 0; i < eventGroups.Count; i++)
			{
				EventGroup evg = (EventGroup)eventGroups[i];
				if(evg.name != "SKIN")
					evg.SaveToXml();
				else
				{
					for(int j = 0; j < evg.eventGroups.Count; j++)
					{
						EventGroup child = (EventGroup)evg.eventGroups[j];
						child.SaveToXml();
					}
				}
			}
		}

		/// <summary>
		/// Every file whose name ends in .xml, compared case-insensitively, becomes a group. `all`
		/// collects both sets so that names can be resolved across directories. skinDir must end
		/// with a separator because none is inserted.
		/// </summary>
		public EventGroups(Control control)
		{
			string cd = Control.GetCurrentDirectory();
			eventdir = cd + "/eventgroups/";

			ArrayList all = new ArrayList();

			if(Directory.Exists(eventdir))
			{
				DirectoryInfo di = new DirectoryInfo(eventdir);
				FileInfo [] files = di.GetFiles("*");
				for(int i = 0; i < files.Length; i++)
				{
					if(files[i].FullName.ToUpper().EndsWith(".XML"))
					{
						EventGroup evg = new rentevex.EventGroup(files[i].FullName, this);
						all.Add(evg);
						eventGroups.Add(evg);
					}
				}
			}
			string skind = control.skinDir + "eventgroups/";
			// When no file exists at this path the string becomes the name. The directory is set
			// by hand because no file supplies one.
			EventGroup skin = new EventGroup("SKIN", this);
			skinEventGroup = skin;
			skin.directory = skind;
			
			all.Add(skin);
			eventGroups.Add(skin);
			
			if(Directory.Exists(skind))
			{
				DirectoryInfo di = new DirectoryInfo(skind);
				FileInfo [] files = di.GetFiles("*");
				for(int i = 0; i < files.Length; i++)
				{
					if(files[i].FullName.ToUpper().EndsWith(".XML"))
					{
						EventGroup evg = new rentevex.EventGroup(files[i].FullName, this);
						// Skin files go under the holder rather than into the top-level list.
						skin.AddEventGroup(evg);
						all.Add(evg);
					}
				}
			}
			FixAndLoad(all);
		}
		/// <summary>
		/// Only groups whose file carried a "groups" attribute have anything to link, and they are
		/// processed in the order of `all`.
		/// </summary>
		private void FixAndLoad(ArrayList all)
		{
			for(int i = 0; i < all.Count; i++)
			{
				EventGroup evg = (EventGroup)all[i];
				if(evg.load.Count > 0)
				{
					LoadEVG(evg, all);
				}
			}

		}
		/// <summary>
		/// Every group in `all` with a listed name is attached, so a name present in both
		/// directories adds two children. A name with no match is ignored. Only the top-level list
		/// is pruned, so a skin child named here also stays under SKIN.
		/// </summary>
		private void LoadEVG(EventGroup evg, ArrayList all)
		{
			for(int i = 0; i < evg.load.Count; i++)
			{
				string s = (string)evg.load[i];
				for(int j = 0; j < all.Count; j++)
				{
					EventGroup evg2 = (EventGroup)all[j];
					if(evg2.name == s)
					{
						evg.AddEventGroup(evg2);
						eventGroups.Remove(evg2);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds from scratch with one root per top-level group. EventGroup.GetTreeNode recurses
		/// into child groups and sorts each group's events as it goes.
		/// </summary>
		public void LoadTree(TreeView treeView, Control control)
		{
			treeView.Nodes.Clear();
			for(int i = 0; i < eventGroups.Count; i++)
			{
				EventGroup evg = (EventGroup)eventGroups[i];
				treeView.Nodes.Add(evg.GetTreeNode(control));
			}
		}

		public void RemoveEventGroup(EventGroup evg)
		{
			RemoveEventGroup(evg, eventGroups);
		}
		/// <summary>
		/// Removes the group from this list and from every nested list, so it disappears under
		/// every parent that linked it. Its file on disk is left alone.
		/// </summary>
		public void RemoveEventGroup(EventGroup evg, ArrayList groups)
		{
			groups.Remove(evg);
			for(int i = 0; i < groups.Count; i++)
			{
				EventGroup evg2 = (EventGroup)groups[i];
				if(evg2.eventGroups.Count > 0)
				{
					RemoveEventGroup(evg, evg2.eventGroups);
				}
			}
		}

		public void RemoveEvent(Event e)
		{
			RemoveEvent(e, eventGroups);
		}
		/// <summary>
		/// Removes the event from every group's event list at any depth.
		/// </summary>
		public void RemoveEvent(Event e, ArrayList groups)
		{
			for(int i = 0; i < groups.Count; i++)
			{
				EventGroup evg = (EventGroup)groups[i];
				evg.events.Remove(e);
				if(evg.eventGroups.Count > 0)
				{
					RemoveEvent(e, evg.eventGroups);
				}
			}
		}

		public void RemoveCommand(Command c)
		{
			RemoveCommand(c, eventGroups);
		}
		/// <summary>
		/// Strips the command from the command lists of every event in the tree. Trigger lists are
		/// not touched.
		/// </summary>
		public void RemoveCommand(Command c, ArrayList groups)
		{
			for(int i = 0; i < groups.Count; i++)
			{
				EventGroup evg = (EventGroup)groups[i];
				for(int j = 0; j < evg.events.Count; j++)
				{
					Event e = (Event)evg.events[j];
					e.commands.Remove(c);
				}
				if(evg.eventGroups.Count > 0)
				{
					RemoveCommand(c, evg.eventGroups);
				}
			}
		}

		public EventGroup GetGroupByName(string name)
		{
			return GetGroupByName(name, eventGroups);
		}
		/// <summary>
		/// The parameter hides the field of the same name. The search is pre-order, so a group is
		/// matched before its children, and names are compared case-sensitively.
		/// </summary>
		public EventGroup GetGroupByName(string name, ArrayList eventGroups)
		{
			EventGroup retvalue = null;

			for(int i = 0; i < eventGroups.Count; i++)
			{
				EventGroup evg = (EventGroup)eventGroups[i];
				if(evg.name == name)
				{
					retvalue = evg;
					break;
				}
				if(evg.eventGroups.Count > 0)
				{
					retvalue = GetGroupByName(name, evg.eventGroups);
					if(retvalue != null)
						break;
				}
			}
			return retvalue;
		}

		/// <summary>
		/// Returns an existing group of that name if there is one. Otherwise it creates an empty
		/// file and a group for it, for example "media" with skin false gives eventdir +
		/// "media.xml". The new group is not added to any list. The skin directory is created even
		/// when skin is false.
		/// </summary>
		public EventGroup CreateNewGroup(string name, bool skin)
		{
			EventGroup retvalue = GetGroupByName(name);
			if(retvalue == null)
			{
				string fullname = eventdir + name + ".xml";
				if(!Directory.Exists(skinEventGroup.directory))
				{
					Directory.CreateDirectory(skinEventGroup.directory);
				}
				if(skin)
				{
					fullname = skinEventGroup.directory + name + ".xml";
				}
				if(!File.Exists(fullname))
				{
					// The empty file lets the EventGroup constructor take its name and directory
					// from disk, and its zero length skips parsing.
					FileStream fs = File.Create(fullname);
					fs.Close();
				}

				retvalue = new EventGroup(fullname, this);
			}
			return retvalue;
		}
	}
	public class EventGroup
	{
		public string name;
		/// <summary>
		/// Target of the next save. After ChangeName or ChangeDirectory it differs from realfile
		/// until SaveToXml moves the file.
		/// </summary>
		private string path;
		/// <summary>
		/// The file currently on disk.
		/// </summary>
		public string realfile;
		/// <summary>
		/// Child group names from the "groups" attribute, resolved later by EventGroups.LoadEVG.
		/// </summary>
		public ArrayList load = new ArrayList();
		public ArrayList events = new ArrayList();
		public ArrayList eventGroups = new ArrayList();
		public EventGroups evgs;
		/// <summary>
		/// Taken from FileInfo.DirectoryName, which has no trailing separator, which is why
		/// ChangeName inserts "/".
		/// </summary>
		public string directory = "";
		public bool enabled = true;

		public EventGroup(string path, EventGroups evgs)
		{
			this.evgs = evgs;
			this.realfile = path;
			this.path = path;
			if(File.Exists(path))
			{
				FileInfo fi = new FileInfo(path);
				directory = fi.DirectoryName;
				// Replace removes every occurrence of the extension text, so "media.xml" gives
				// "media" and "a.xml.xml" gives "a".
				this.name = fi.Name.Replace(fi.Extension, "");
				if(fi.Length > 0)
					LoadEvents(path);
			}
			else
			{
				this.name = path;
			}
		}
		public Event GetEvent(string eventid)
		{
			Event retvalue = null;

			foreach (Event evt in events)
			{
				if(evt.GetEventId() == eventid)
				{
					retvalue = evt;
					break;
				}
			}
			return retvalue;
		}
		/// <summary>
		/// Sets the new name and target path, but restores both and returns false when a file
		/// already exists there. Renaming to the current name therefore fails because the group's
		/// own file exists. No file moves until SaveToXml, and events keep their cached ids until
		/// SetEventID runs.
		/// </summary>
		public bool ChangeName(string newname)
		{
			string oldpath = name;
			string oldname = path;

			name = newname;
			path = this.directory + "/" + newname + ".xml";
			if(!File.Exists(path))
			{
				return true;
			}
			else
			{
				path = oldname;
				name = oldpath;
				return false;
			}

		}
		public void ChangeDirectory(string dir)
		{
			this.directory = dir;
			// No separator is added here, so dir must end with a separator. The group is saved
			// right away to the new location.
			path = this.directory + this.name + ".xml";
			SaveToXml();
		}
		public void AddEventGroup(EventGroup evg)
		{
			eventGroups.Add(evg);
		}
		public override string ToString()
		{
			return this.name;
		}
		/// <summary>
		/// Returns null when the group has child groups or the name is taken. SaveToXml writes
		/// either child names or events, never both.
		/// </summary>
		public Event AddEvent(string name)
		{
			Event retvalue = null;
			if(eventGroups.Count == 0)
			{
				if(!EventNameExists(name))
				{
					retvalue = new Event(name, this);
					events.Add(retvalue);
				}
			}
			return retvalue;
		}
		public bool EventNameExists(string name)
		{
			bool retvalue =false;

			for(int i = 0; i < events.Count; i++)
			{
				Event e = (Event)events[i];
				if(e.GetName() == name)
				{
					retvalue = true;
					break;
				}
			}
			return retvalue;
		}


		/// <summary>
		/// Sorting reorders the events list in place, which also changes the order of the next
		/// save. Events come before child groups under the node.
		/// </summary>
		public TreeNode GetTreeNode(Control control)
		{
			TreeNode tn = new TreeNode(name);
			tn.Tag = this;

			int index = control.GetIndexForImage("folder");
			tn.ImageIndex = index;
			tn.SelectedImageIndex = index;

			EventComparer ec = new EventComparer();
			this.events.Sort(ec);
			for(int i = 0; i < events.Count; i++)
			{
				Event e = (Event)events[i];
				TreeNode etn = e.GetTreeNode(control);
				tn.Nodes.Add(etn);
			}
			for(int i = 0; i < this.eventGroups.Count; i++)
			{
				EventGroup eg = (EventGroup)eventGroups[i];
				TreeNode cetn = eg.GetTreeNode(control);
				tn.Nodes.Add(cetn);
			}

			return tn;
		}
		/// <summary>
		/// A renamed or moved group first has its old file moved to the new path. A group with
		/// children writes only a groups attribute joined by ':', for example children "a" and "b"
		/// give groups="a:b", and saves each child recursively. Its own events are not written in
		/// that case.
		/// </summary>
		public void SaveToXml()
		{
			if(File.Exists(realfile))
				File.Move(realfile, path);
			realfile = path;
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "  ";
			settings.CheckCharacters = false;

			XmlWriter writer = XmlWriter.Create(path, settings);
			writer.WriteStartDocument();
			if(eventGroups.Count > 0)
			{
				string groups = "";
				for(int i = 0; i < eventGroups.Count; i++)
				{
					EventGroup evg = (EventGroup)eventGroups[i];
					string gn = evg.name;
					evg.SaveToXml();
					if(groups == "")
						groups += gn;
					else
						groups += ":" + gn;
				}
				writer.WriteStartElement("events");
				writer.WriteAttributeString("groups", groups);
			}
			else
			{
				writer.WriteStartElement("events");
				for(int i = 0; i < events.Count; i++)
				{
					Event e = (Event)events[i];
					writer.WriteStartElement("event");

					writer.WriteElementString("name", e.GetName());
					// Written only when false, because loading treats a missing element as true.
					if(!e.multithreaded)
						writer.WriteElementString("multithreaded", e.multithreaded.ToString());
					ArrayList triggers = e.GetTriggers();

					if(triggers.Count > 0)
					{
						writer.WriteStartElement("triggers");
						for(int j = 0; j < triggers.Count; j++)
						{
							Command c = (Command)triggers[j];
							writer.WriteStartElement("trigger");
							writer.WriteElementString("type", c.type);
							writer.WriteElementString("execute", c.command);
							for(int k = 0; k < c.parameters.Count; k++)
							{
								writer.WriteElementString("parameter", (string)c.parameters[k]);
							}
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
					if(e.commands.Count > 0)
					{
						writer.WriteStartElement("commands");
						for(int j = 0; j < e.commands.Count; j++)
						{
							Command c = (Command)e.commands[j];
							writer.WriteStartElement("command");
							writer.WriteElementString("type", c.type);
							writer.WriteElementString("execute", c.command);
							for(int k = 0; k < c.parameters.Count; k++)
							{
								writer.WriteElementString("parameter", (string)c.parameters[k]);
							}
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
		}
		/// <summary>
		/// Walks the reader by hand. Each inner loop advances until it meets a node with the same
		/// name, which is the matching end tag, and ReadString leaves the reader on the element's
		/// end tag. Elements before an event's name are ignored because e is still null.
		/// </summary>
		public void LoadEvents(string path)
		{
			string st = path;
			if(File.Exists(st))
			{
				FileStream fs = new FileStream(st, FileMode.Open);
				XmlTextReader reader = new XmlTextReader(fs);
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				while(!reader.EOF)
				{
					if(reader.Name == "events")
					{
						string groups = reader.GetAttribute("groups");
						if(groups != null)
						{
							// "a:b" adds "a" and "b" to load.
							string [] eg = groups.Split(':');
							for(int i = 0; i < eg.Length; i++)
							{
								string gotgroup = eg[i];
								load.Add(gotgroup);
							}
						}
					}
					else if(reader.Name == "event")
					{
						Event e=null;
						reader.Read();
						while(reader.Name != "event")
						{
							if(reader.Name == "name")
							{
								// Each name element starts a new Event, and the elements that
								// follow attach to the latest one.
								e = new Event(reader.ReadString(), this);
								events.Add(e);
							}
							else if(reader.Name == "multithreaded" && e != null)
							{
								string m = reader.ReadString();
								if(m.ToUpper() == "FALSE")
									e.multithreaded = false;
							}
							else if(reader.Name == "triggers" && e != null)
							{
								reader.Read();
								while(reader.Name != "triggers")
								{
									if(reader.Name == "trigger")
									{
										Command c = new Command("", "");
										reader.Read();
										while(reader.Name != "trigger")
										{
											if(reader.Name == "type")
												c.type = reader.ReadString();
											else if(reader.Name == "execute")
												c.command = reader.ReadString();
											else if(reader.Name == "parameter")
											{
												c.AddParameter(reader.ReadString());
											}
											reader.Read();
										}
										// Added only after its fields are read, because AddTrigger
										// inspects the command and parameters.
										e.AddTrigger(c);
									}
									reader.Read();
								}
							}
							else if(reader.Name == "commands" && e != null)
							{
								reader.Read();
								while(reader.Name != "commands")
								{
									if(reader.Name == "command")
									{
										Command c = new Command("", "");
										// Added before its fields are read. The object is filled
										// in afterwards through the same reference.
										e.AddCommand(c);
										reader.Read();
										while(reader.Name != "command")
										{
											if(reader.Name == "type")
												c.type = reader.ReadString();
											else if(reader.Name == "execute")
												c.command = reader.ReadString();
											else if(reader.Name == "parameter")
											{
												c.AddParameter(reader.ReadString());
											}
											reader.Read();
										}
									}
									reader.Read();
								}
							}
							reader.Read();
						}

					}
					reader.Read();
				}
				fs.Close();
			}
		}
	}

	public class Event
	{
		private string name;
		/// <summary>
		/// Controls whether a run repaints the current form.
		/// </summary>
		public bool invalidate = true;
		public bool multithreaded = true;
		public ArrayList commands = new ArrayList();
		private ArrayList triggers = new ArrayList();
		private EventGroup eventGroup = null;
		/// <summary>
		/// Set only by Run(control, go). Both repaint paths read this field, so Run(control)
		/// repaints only after some earlier Run(control, go) stored it.
		/// </summary>
		private Control control = null;
		/// <summary>
		/// Cached as "group:name". It is recomputed by SetName and SetEventGroup, but not when the
		/// group is renamed.
		/// </summary>
		string eventid = "";

		


		public Event(string name, EventGroup evg)
		{
			eventGroup = evg;
			this.name = name;
			SetEventID();
		}
		public string GetName()
		{
			return name;
		}
		public void SetName(string newname)
		{
			name = newname;
			SetEventID();
		}
		/// <summary>
		/// Removes the given event from this event's group, which need not be this event.
		/// </summary>
		public void RemoveEvent(Event evt)
		{
			eventGroup.events.Remove(evt);
		}
		public void SetEventGroup(EventGroup evg)
		{
			eventGroup = evg;
			SetEventID();
		}
		public void SetEventID()
		{
			eventid = eventGroup.name + ":" + name;
		}
		public string GetEventId()
		{
			return eventid;
		}


		public void AddCommand(Command c)
		{
			commands.Add(c);
		}
		/// <summary>
		/// A "send message" trigger needs two integer parameters, wparam first, parsed with
		/// int.Parse. Missing or non-numeric values throw before the trigger is stored. Parameters
		/// "5" and "0" make IsTrigger(5, 0) return true through the group's owner.
		/// </summary>
		public void AddTrigger(Command c)
		{
			if(c.command == "send message")
			{
				IntPtr wparam = new IntPtr(int.Parse((string)c.parameters[0]));
				IntPtr lparam = new IntPtr(int.Parse((string)c.parameters[1]));
				SMTrigger smt = new SMTrigger(wparam, lparam);
				eventGroup.evgs.AddSMT(smt);
			}
			triggers.Add(c);
		}
		public ArrayList GetTriggers()
		{
			return triggers;
		}
		public void RemoveTrigger(object o)
		{
			triggers.Remove(o);
		}
		public override string ToString()
		{
			return name;
		}
		/// <summary>
		/// Builds the string sent to the client. "quatevio:exit client" yields "0:0:0:0" and
		/// "quatevio:minimize client" yields "1:0:0:0", and both stop the scan. A file-execute
		/// command appends each parameter after ReplaceVariables, so "a.txt" gives "os&gt;execute
		/// file on client&gt;a.txt". With no match the result is an empty string.
		/// </summary>
		public string GetClientData(Control control)
		{
			string retvalue = "";
			for(int i = 0; i < commands.Count; i++)
			{
				Command c = (Command)commands[i];
				string full = c.type + ":" + c.command;
				if(control.clientmode)
				{
					// Matters only in client mode, and it does not stop the scan, so a later
					// command can overwrite or extend the value.
					if(full == "quatevio:exit")
					{
						retvalue = 0 + ":" + 0 + ":" + 0 + ":" + 0;
					}
				}
				if(full == "quatevio:exit client")
				{
					retvalue = 0 + ":" + 0 + ":" + 0 + ":" + 0;
					break;
				}
				if(full == "quatevio:minimize client")
				{
					retvalue = 1 + ":" + 0 + ":" + 0 + ":" + 0;
					break;
				}
				if(full == "os:execute file on client")
				{
					retvalue += "os>execute file on client";
					for(int j = 0; j < c.parameters.Count; j++)
					{
						string param = (string)c.parameters[j];
						param = Command.ReplaceVariables(param, control);
						retvalue += ">" + param;
					}
					break;
				}
			}
			return retvalue;
		}
		/// <summary>
		/// One child per command, labelled with the command text, with the image chosen by command
		/// type.
		/// </summary>
		public TreeNode GetTreeNode(Control control)
		{
			TreeNode tn = new TreeNode(name);
			tn.Tag = this;
			int index = control.GetIndexForImage("event");
			tn.ImageIndex = index;
			tn.SelectedImageIndex = index;

			for(int i = 0; i < commands.Count; i++)
			{
				Command c = (Command)commands[i];
				TreeNode ctn = new TreeNode(c.command);
				ctn.Tag = c;
				int cindex = control.GetIndexForImage(c.type);
				ctn.ImageIndex = cindex;
				ctn.SelectedImageIndex = cindex;

				tn.Nodes.Add(ctn);
			}
			return tn;

		}
		/// <summary>
		/// Groups the trigger nodes under one root per type, created on first use by
		/// AddToTriggerTree.
		/// </summary>
		public void LoadTriggerTree(TreeView tree, Control control)
		{
			tree.Nodes.Clear();
			for(int i = 0; i < triggers.Count; i++)
			{
				Command c = (Command)triggers[i];
				TreeNode tn = new TreeNode(c.command);
				int index = control.GetIndexForImage(c.type);
				tn.SelectedImageIndex = index;
				tn.ImageIndex = index;
				tn.Tag = c;
				AddToTriggerTree(tn, tree, control);
			}
		}

		private void AddToTriggerTree(TreeNode tn, TreeView tree, Control control)
		{
			Command c = (Command)tn.Tag;
			bool added = false;
			for(int i = 0; i < tree.Nodes.Count; i++)
			{
				TreeNode tn2 = tree.Nodes[i];
				// Roots are matched by their label, which is the type string.
				if(tn2.Text == c.type)
				{
					tn2.Nodes.Add(tn);
					added = true;
					break;
				}
			}
			if(!added)
			{
				TreeNode tn2 = new TreeNode(c.type);
				int index = control.GetIndexForImage(c.type);
				tn2.SelectedImageIndex = index;
				tn2.ImageIndex = index;

				tn2.Nodes.Add(tn);
				tree.Nodes.Add(tn2);
			}
		}
		/// <summary>
		/// Runs on the calling thread, after storing client data first when in client mode. A lone
		/// music volume command limits the repaint to the volume rectangle, and any other case
		/// invalidates the whole form.
		/// </summary>
		public void Run(Control control)
		{
			if(control.clientmode)
				control.datatosend = GetClientData(control);
			Rectangle r = Rectangle.Empty;
			for(int i = 0; i < commands.Count; i++)
			{
				Command c = (Command)commands[i];
				// Here the wait flag equals multithreaded, while RunThreaded passes its negation.
				c.multithreadedwait = multithreaded;
				c.Run(control);
				if(commands.Count == 1)
				{
					if(c.type == "music" && c.command == "volume")
					{
						r = control.GetVolumeRectangle();
					}
				}
			}
			if(this.control != null && this.control.currentForm != null && this.invalidate)
			{
				if(r == Rectangle.Empty)
					this.control.currentForm.Invalidate();
				else
					this.control.currentForm.Invalidate(r);
			}
		}
		/// <summary>
		/// Same loop as Run, except that it negates the wait flag and forces Update after
		/// invalidating. It reads the control field because a ThreadStart takes no arguments.
		/// </summary>
		private void RunThreaded()
		{
			Rectangle r = Rectangle.Empty;
			for(int i = 0; i < commands.Count; i++)
			{
				Command c = (Command)commands[i];
				c.multithreadedwait = !multithreaded;
				c.Run(control);
				if(commands.Count == 1)
				{
					if(c.type == "music" && c.command == "volume")
					{
						r = control.GetVolumeRectangle();
					}
				}
			}
			if(control != null && control.currentForm != null && this.invalidate)
			{
				if(r == Rectangle.Empty)
					control.currentForm.Invalidate();
				else
					control.currentForm.Invalidate(r);
				control.currentForm.Update();
			}
		}
		public void Run(Control control, bool go)
		{
			// Stored before starting so that RunThreaded can reach the control from the new
			// thread.
			this.control = control;
			if(multithreaded)
			{
				System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(RunThreaded));
				thread.Start();
			}
			else
			{
				RunThreaded();
			}

		}
	}
}
