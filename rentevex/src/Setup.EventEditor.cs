/*
 * Edits event groups, events and commands, IR devices, import templates and media databases in the
 * setup form, keeping the tree views and controls in step with the objects held by control.
 * treeView1 holds groups, events and commands, with each node's Tag holding its object. treeView2
 * holds command templates (TreeCommand); when a template and a selected command have the same type
 * and name, parameter edits are written straight into that command. Drag and drop moves objects
 * between parents in both the tree and the model, and moving an event rewrites its event id in
 * every skin. Imports run on a worker thread while importStatus is shown modally.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Management;
using System.Threading;
using Microsoft.Win32;



using XPluginSDK;

#pragma warning disable 1591


namespace rentevex
{
	public partial class Setup : Form
	{
		private void textBox18_TextChanged(object sender, EventArgs e)
		{
			if (listBox9.SelectedItem != null)
			{
				IRCommand ir = (IRCommand)listBox9.SelectedItem;
				ir.name = textBox18.Text;
				// Assigning the item back to its own index makes the list box redraw that entry,
				// so the new name shows without rebuilding the list.
				listBox9.Items[listBox9.SelectedIndex] = listBox9.Items[listBox9.SelectedIndex];
				ReloadCurrentIRCommand();
			}
		}

		private void LoadIRBoxes()
		{
			// Clears comboBox6 first so repeated calls don't add duplicate devices.
			comboBox6.Items.Clear();

			for (int i = 0; i < control.ir.irdevices.Count; i++)
			{
				IRDevice ird = (IRDevice)control.ir.irdevices[i];
				comboBox6.Items.Add(ird);
			}
		}

		private void button43_Click(object sender, EventArgs e)
		{
			string device = textBox22.Text;
			string brand = textBox23.Text;
			string path = textBox24.Text;
			string code = textBox37.Text;
			string f = "";
			// All four fields must be non-empty; otherwise nothing is created and the fields are
			// kept. The file name is "(" + code + ")_" + device + "_" + brand + "_" + path, so
			// code "12", device "A", brand "B" and path "C" give "(12)_A_B_C.xml" in codedir.
			if (device != "" && brand != "" && path != "" && code != "")
			{
				f = "(" + code + ")_" + device + "_" + brand + "_" + path;
				string filename = control.ir.codedir + f + ".xml";
				// An existing file is left alone and no device is added, but the inputs below are
				// still cleared.
				if (File.Exists(filename) == false)
				{
					IRDevice ir = new IRDevice(new FileInfo(filename));
					control.ir.irdevices.Add(ir);
					control.ir.SaveChanges();
					LoadIRDevices();

					// Selects the new device and switches to its command tab so its commands can
					// be entered at once.
					comboBox5.SelectedItem = ir;
					tabControl3.SelectedTab = tabPage14;
					LoadIRDeviceCommands();
				}

				textBox22.Text = "";
				textBox23.Text = "";
				textBox24.Text = "";
				textBox37.Text = "";
			}

			LoadIRBoxes();
		}

		private void button35_Click(object sender, EventArgs e)
		{
		}

		private void button46_Click(object sender, System.EventArgs e)
		{
			textBox30.BackColor = Color.GreenYellow;
		}

		private void button27_Click(object sender, EventArgs e)
		{
		}
		private void tabPage20_Click(object sender, EventArgs e)
		{
		}

		private void UpdateOptions(ImportTemplate it)
		{
			// An id3 template keeps its layout type in parameters[0]; an empty list gets the
			// default "album" before it is read.
			if (it.options == "id3")
			{
				id3radio.Checked = true;
				if (it.parameters.Count == 0) it.parameters.Add("album");
				string type = (string)it.parameters[0];
				if (type == "artist:album") radioButton10.Checked = true;
				else if (type == "genre:artist:album") radioButton11.Checked = true;
				else if (type == "directory") radioButton12.Checked = true;
				else if (type == "album")
				{
					it.parameters.Clear();
					it.parameters.Add("album");
					radioButton9.Checked = true;
				}
				// The ignore option for id3 is stored in folderitem, the same field the folder
				// radio buttons below read.
				if (it.folderitem == "id3folderignore") checkBox18.Checked = true;
				else checkBox18.Checked = false;
			}

			if (it.options == "movies")
			{
				// Movie templates need exactly four parameters: the lookup type, the poster
				// folder, the poster xml and the exclude folder. The parameters are reset to the
				// defaults only when the count differs from four.
				if (it.parameters.Count != 4)
				{
					it.parameters.Clear();
					it.parameters.Add("none");
					it.parameters.Add("");
					it.parameters.Add("");
					it.parameters.Add("");
				}
				// Only "none", "online" and "all" select a radio button; any other type leaves the
				// current selection as it is.
				string type = (string)it.parameters[0];
				if (type == "none") radioButton4.Checked = true;
				else if (type == "online") radioButton5.Checked = true;
				else if (type == "all") radioButton1.Checked = true;

				string exclude_folder = (string)it.parameters[3];
				textBox28.Text = exclude_folder;
				string pfolder = (string)it.parameters[1];
				dvdpfolder.Text = pfolder;
				string pxml = (string)it.parameters[2];
				dvdpxml.Text = pxml;

				dvdradio.Checked = true;
			}

			if (it.options == "picture") picturesradio.Checked = true;

			if (it.options == "") customradio.Checked = true;

			// Each folder radio button is set or cleared separately, so a folderitem that matches
			// none of the three clears all of them.
			if (it.folderitem == "item") radioButton2.Checked = true;
			else radioButton2.Checked = false;

			if (it.folderitem == "container") radioButton3.Checked = true;
			else radioButton3.Checked = false;

			if (it.folderitem == "ignore") radioButton6.Checked = true;
			else radioButton6.Checked = false;
		}

		private void comboBox8_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (comboBox8.SelectedItem != null)
			{
				ImportTemplate it = (ImportTemplate)comboBox8.SelectedItem;
				textBox31.Text = it.name;
				textBox32.Text = it.extentions;
				textBox33.Text = it.coverartExtentions;
				textBox34.Text = it.masks;
				textBox45.Text = it.ignoremasks;

				// The text boxes are filled first; each of their TextChanged handlers writes the
				// same value back to this template.
				UpdateOptions(it);
			}
		}

		private void SetCurrentTemplate()
		{
		}

		private void textBox33_TextChanged(object sender, System.EventArgs e)
		{
			if (comboBox8.SelectedItem != null)
			{
				ImportTemplate it = (ImportTemplate)comboBox8.SelectedItem;
				it.coverartExtentions = textBox33.Text;
			}
		}

		private void textBox32_TextChanged(object sender, EventArgs e)
		{
			if (comboBox8.SelectedItem != null)
			{
				ImportTemplate it = (ImportTemplate)comboBox8.SelectedItem;
				it.extentions = textBox32.Text;
			}
		}

		private void textBox31_TextChanged(object sender, EventArgs e)
		{
			if (comboBox8.SelectedItem != null)
			{
				ImportTemplate it = (ImportTemplate)comboBox8.SelectedItem;
				// The name goes through SetName, and the item is reassigned to itself so the combo
				// box redraws the new name.
				it.SetName(textBox31.Text);
				comboBox8.Items[comboBox8.SelectedIndex] = comboBox8.Items[comboBox8.SelectedIndex];
			}
		}

		private void comboBox7_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (comboBox7.SelectedItem != null)
			{
				string name = (string)comboBox7.SelectedItem;
				// Rebuilds the path list from the database's paths; the list positions match the
				// paths positions, which button5_Click relies on when removing by index.
				CategoryObject co = control.GetDatabase(name);

				listBox1.Items.Clear();
				if (co.paths != null)
				{
					for (int i = 0; i < co.paths.Count; i++)
					{
						listBox1.Items.Add((string)co.paths[i]);
					}
				}

				// Selecting the database's template in comboBox8 raises its SelectedIndexChanged
				// handler, which fills the template fields.
				if (co.template != "")
				{
					ImportTemplate it = control.importTemplates.Get(co.template);
					comboBox8.SelectedItem = it;
				}
			}
		}

		private void button27_Click_1(object sender, EventArgs e)
		{
			if (comboBox7.SelectedItem != null)
			{
				// Both selections are read here on the UI thread and passed to the worker as an
				// array, because the worker must not read the controls itself.
				Thread ct = new Thread(StartImport);
				ct.Start(new object[] { comboBox7.SelectedItem, comboBox8.SelectedItem });
				// ShowDialog blocks this handler until importStatus is closed, which the worker
				// allows through EnableClose.
				importStatus.ShowDialog();
			}
		}

		/// <summary>
		/// selection holds the database and the template selected on the UI thread when the import was started.
		/// </summary>
		private void StartImport(object selection)
		{
			object[] selected = (object[])selection;
			if (selected[0] != null)
			{
				string name = (string)selected[0];
				CategoryObject co = control.GetDatabase(name);

				if (selected[1] != null)
				{
					ImportTemplate it = (ImportTemplate)selected[1];

					// When the template asks for it, the database's existing entries are cleared
					// before importing from its paths.
					if (it.DeleteDatabase()) co.categoryObjects.Clear();

					DatabaseImport dbi = new DatabaseImport(co, co.paths, it,
						importStatus, control);

					dbi.Import(control);
				}
			}
			// With no template there is no import to enable the close button.
			importStatus.EnableClose();
		}

		private void listBox5_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void textBox34_TextChanged(object sender, EventArgs e)
		{
			if (comboBox8.SelectedItem != null)
			{
				ImportTemplate it = (ImportTemplate)comboBox8.SelectedItem;
				it.masks = textBox34.Text;
			}
		}

		private void tabControl4_SelectedIndexChanged(object sender, EventArgs e)
		{

		}

		private void button5_Click(object sender, EventArgs e)
		{
			if (listBox1.SelectedIndex >= 0)
			{
				if (comboBox7.SelectedItem != null)
				{
					string name = (string)comboBox7.SelectedItem;
					CategoryObject co = control.GetDatabase(name);
					if (co != null)
					{
						// The selected list index is the index into co.paths, since the list was
						// filled from paths in order; the list is then rebuilt to match.
						co.paths.RemoveAt(listBox1.SelectedIndex);
						listBox1.Items.Clear();
						if (co.paths != null)
						{
							for (int i = 0; i < co.paths.Count; i++)
							{
								listBox1.Items.Add((string)co.paths[i]);
							}
						}
					}
				}
			}
		}

		private void button4_Click(object sender, EventArgs e)
		{
			// mouselock is set while the directory dialog is open and cleared afterwards.
			control.mouselock = true;
			DirBrowser db = new DirBrowser();
			db.ShowDialog();
			string ret = "";
			// An empty ReturnPath leaves ret as "", which Directory.Exists rejects, so nothing is
			// added.
			if (db.ReturnPath != "") ret = db.ReturnPath;
			if (Directory.Exists(ret))
			{
				if (comboBox7.SelectedItem != null)
				{
					string name = (string)comboBox7.SelectedItem;
					CategoryObject co = control.GetDatabase(name);
					co.paths.Add(ret);
					listBox1.Items.Clear();
					if (co.paths != null)
					{
						for (int i = 0; i < co.paths.Count; i++)
						{
							listBox1.Items.Add((string)co.paths[i]);
						}
					}
				}
			}
			control.mouselock = false;
		}


		private void textBox35_TextChanged(object sender, System.EventArgs e)
		{
		}

		private void button16_Click(object sender, EventArgs e)
		{
			TreeNode n = treeView1.SelectedNode;
			if (n != null)
			{
				// The type is found from the Tag's full type name; a group node is used as it is.
				if (n.Tag.GetType().ToString() == "rentevex.EventGroup")
				{
					//event group selected
				}
				else if (n.Tag.GetType().ToString() == "rentevex.Event")
				{
					//if event is selected, use its parent instead
					n = n.Parent;
				}
				else if (n.Tag.GetType().ToString() == "rentevex.Command")
				{
					// A command sits under an event, which sits under a group, so the grandparent
					// is the group.
					n = n.Parent.Parent;
				}
			}

			// With nothing selected the new event goes into the first root group; with an empty
			// tree no event is created.
			if (n == null)
			{
				if (treeView1.Nodes.Count > 0)
					n = treeView1.Nodes[0];
			}


			if (n != null)
			{
				EventGroup eg = (EventGroup)n.Tag;
				// AddEvent can return null, in which case no node is added.
				Event ev = eg.AddEvent("new event");
				if (ev != null)
				{
					TreeNode newnode = new TreeNode(ev.GetName());
					newnode.Tag = ev;

					int index = control.GetIndexForImage("event");
					newnode.ImageIndex = index;
					newnode.SelectedImageIndex = index;

					n.Nodes.Add(newnode);

					treeView1.SelectedNode = newnode;
					treeView1.Focus();
					// The new node is selected and put into label edit so the user can rename it
					// at once.
					newnode.BeginEdit();
				}
			}
		}

		//recursive
		private TreeNode GetNodeWithTag(object o, TreeNodeCollection tnc)
		{
			// Depth-first search by reference equality on Tag; the first match is returned and
			// null when none matches.
			TreeNode tn = null;

			for (int i = 0; i < tnc.Count; i++)
			{
				TreeNode etn = tnc[i];

				if (etn.Tag == o)
				{
					tn = etn;
					break;
				}

				// Searches a node's children before its later siblings and stops as soon as a
				// child subtree finds a match.
				if (etn.Nodes.Count > 0)
				{
					tn = GetNodeWithTag(o, etn.Nodes);
					if (tn != null)
					{
						break;
					}
				}
			}

			return tn;
		}

		private void button45_Click(object sender, EventArgs e)
		{
			bool subGroup = false;

			if (treeView1.SelectedNode != null)
			{
				TreeNode tn = treeView1.SelectedNode;
				string cs = tn.Tag.GetType().ToString();

				if (cs == "rentevex.EventGroup")
				{
					EventGroup eeg = (EventGroup)tn.Tag;
					// A subgroup is created only when the selected group has no events and is
					// named "SKIN" in any letter case; in every other case a root group is created
					// below.
					if (eeg.events.Count == 0)
					{
						if (eeg.name.ToUpper() == "SKIN")
						{
							EventGroup eg = control.eventGroups.CreateNewGroup("new group", true);
							subGroup = true;
							if (eg != null)
							{
								TreeNode newnode = eg.GetTreeNode(control);
								// The new group is added to the SKIN group's own list and node
								// rather than to the root list.
								eeg.AddEventGroup(eg);
								tn.Nodes.Add(newnode);
								treeView1.SelectedNode = newnode;
								newnode.BeginEdit();
							}
						}
					}
				}
			}

			if (!subGroup)
			{
				EventGroup eg = control.eventGroups.CreateNewGroup("new group", false);
				if (eg != null)
				{
					TreeNode newnode = eg.GetTreeNode(control);
					treeView1.Nodes.Add(newnode);
					control.eventGroups.eventGroups.Add(eg);
					treeView1.SelectedNode = newnode;
					newnode.BeginEdit();
				}
			}
		}

		private void listBox12_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (treeView1.SelectedNode != null)
			{
				TreeNode tn = treeView1.SelectedNode;
				string cs = tn.Tag.GetType().ToString();

				// checkBox12 is shown only for events, where it reflects the event's multithreaded
				// setting.
				if (cs == "rentevex.EventGroup")
				{
					checkBox12.Visible = false;
					treeView3.Nodes.Clear();

				}
				else if (cs == "rentevex.Event")
				{
					checkBox12.Visible = true;
					Event ev = (Event)tn.Tag;
					ev.LoadTriggerTree(treeView3, control);
					if (ev.multithreaded) checkBox12.Checked = true;
					else checkBox12.Checked = false;
				}
				else if (cs == "rentevex.Command")
				{
					checkBox12.Visible = false;
					// Collapses the template tree before SetCommand selects the matching template,
					// which expands the path to it.
					treeView2.CollapseAll();
					Command c = (Command)tn.Tag;
					treeView3.Nodes.Clear();
					SetCommand(c);
				}
			}
		}

		private void SetIrAlias(string alias)
		{
			if (comboBox10.Items != null && comboBox10.Items.Count > 0)
			{
				for (int i = 0; i < comboBox10.Items.Count; i++)
				{
					IRDevice ird = (IRDevice)comboBox10.Items[i];
					// Aliases match regardless of letter case.
					if (ird.alias.ToUpper() == alias.ToUpper())
					{
						comboBox10.SelectedItem = ird;
						break;
					}
				}
			}

		}

		private void SetXPluginAlias(string alias)
		{
			if (comboBox10.Items != null && comboBox10.Items.Count > 0)
			{
				for (int i = 0; i < comboBox10.Items.Count; i++)
				{
					// Plugin entries in comboBox10 are plain strings, unlike the IRDevice entries
					// used for IR aliases.
					if (((string)comboBox10.Items[i]).ToUpper() == alias.ToUpper())
					{
						comboBox10.SelectedIndex = i;
						break;
					}
				}
			}
		}

		private void SetIrCommand(string com)
		{
			if (comboBox11.Items != null && comboBox11.Items.Count > 0)
			{
				for (int i = 0; i < comboBox11.Items.Count; i++)
				{
					IRCommand ircom = (IRCommand)comboBox11.Items[i];
					// IR command names must match exactly, including letter case.
					if (ircom.name == com)
					{
						comboBox11.SelectedItem = ircom;
						break;
					}
				}
			}
		}

		private void SetXPluginCommand(string com)
		{
			if (comboBox11.Items != null && comboBox11.Items.Count > 0)
			{
				for (int i = 0; i < comboBox11.Items.Count; i++)
				{
					if ((string)comboBox11.Items[i] == com)
					{
						comboBox11.SelectedIndex = i;
						break;
					}
				}
			}
		}


		private void SetCommand(Command c)
		{
			// Inputs are cleared first so fields the command doesn't use don't keep values from
			// the last command.
			ClearInputs();
			SetCommand(c, treeView2.Nodes);

			if (c.type == "ir")
			{
				// IR commands store the device alias in parameters[0] and the command name or
				// value in parameters[1].
				string alias = (string)c.parameters[0];
				string com = (string)c.parameters[1];
				SetIrAlias(alias);
				// Only the "command" command picks from the combo box; any other IR command shows
				// its second parameter as text.
				if (c.command == "command") SetIrCommand(com);
				else parameter2.Text = com;
			}
			else if (c.type == "plugin" && c.command == "command")
			{
				// Plugin "command" entries hold the alias and command name, then up to three extra
				// values shown in parameter3 to parameter5.
				string alias = (string)c.parameters[0];
				string com = (string)c.parameters[1];
				SetXPluginAlias(alias);
				SetXPluginCommand(com);
				if (c.parameters.Count > 2) parameter3.Text = (string)c.parameters[2];
				if (c.parameters.Count > 3) parameter4.Text = (string)c.parameters[3];
				if (c.parameters.Count > 4) parameter5.Text = (string)c.parameters[4];
			}
			else
			{
				// Each parameter is copied only if present, so a command with two parameters fills
				// parameter1 and parameter2 only.
				if (c.parameters.Count > 0) parameter1.Text = (string)c.parameters[0];
				if (c.parameters.Count > 1) parameter2.Text = (string)c.parameters[1];
				if (c.parameters.Count > 2) parameter3.Text = (string)c.parameters[2];
				if (c.parameters.Count > 3) parameter4.Text = (string)c.parameters[3];
				if (c.parameters.Count > 4) parameter5.Text = (string)c.parameters[4];
			}

		}

		//recursive
		private void SetCommand(Command c, TreeNodeCollection tnc)
		{
			// Walks the whole template tree and selects each leaf whose type and name match the
			// command; the loop doesn't stop, so the last match stays selected.
			for (int i = 0; i < tnc.Count; i++)
			{
				TreeNode etn = tnc[i];

				if (etn.Nodes.Count > 0)
				{
					SetCommand(c, etn.Nodes);
				}
				else
				{
					// Only leaves are read, and each leaf's Tag is expected to be a TreeCommand.
					TreeCommand tn = (TreeCommand)etn.Tag;
					if (tn.type == c.type && tn.name == c.command)
					{
						treeView2.SelectedNode = etn;
					}
				}
			}
		}

		private void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
		{
			DoDragDrop(e.Item, DragDropEffects.Move);
		}

		private void treeView1_DragDrop(object sender, DragEventArgs e)
		{
			// Only TreeNode data is handled; other dragged data is ignored.
			if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				Point pc = treeView1.PointToClient(new Point(e.X, e.Y));
				TreeNode tdn = treeView1.GetNodeAt(pc);
				TreeNode tsn = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
				// Dropping on empty space or on the dragged node itself does nothing.
				if (tdn != null && !tdn.Equals(tsn))
				{
					if (tsn.Parent == tdn)
					{
						//cannot drag to same parent
					}
					else
					{
						string cs = tsn.Tag.GetType().ToString();

						if (cs == "rentevex.EventGroup")
						{
							//update group
							EventGroup otdn;
							EventGroup evgroup = (EventGroup)tsn.Tag;
							string cd = tdn.Tag.GetType().ToString();
							if (cd == "rentevex.EventGroup")
							{
								// Dropping a group on the node whose text is exactly "SKIN" nests
								// the group there: it takes that group's directory and leaves the
								// root list.
								if (tdn.Text == "SKIN")
								{
									otdn = (EventGroup)tdn.Tag;

									evgroup.ChangeDirectory(otdn.directory);

									otdn.eventGroups.Add(evgroup);

									control.eventGroups.eventGroups.Remove(evgroup);
									tsn.Remove();
									// The nested group is placed first among the SKIN group's
									// children.
									tdn.Nodes.Insert(0, tsn);
								}
								else
								{
									// Only a nested group dropped on a root group is moved back to
									// root level.
									if (tdn.Parent == null && tsn.Parent != null)
									{
										otdn = (EventGroup)tdn.Tag;

										// Nested groups take the dropped-on root group's directory
										// plus a trailing separator. This differs from the SKIN
										// case, which passes the directory unchanged.
										evgroup.ChangeDirectory(otdn.directory + "/");

										control.eventGroups.eventGroups.Add(evgroup);
										((EventGroup)tsn.Parent.Tag).eventGroups.Remove(evgroup);
										tsn.Remove();
										// The group is inserted before the last root node; with
										// three root nodes it goes in at index 2.
										treeView1.Nodes.Insert(treeView1.Nodes.Count - 1, tsn);
									}
								}
							}
						}
						else if (cs == "rentevex.Event")
						{
							//update event
							Event evevent = (Event)tsn.Tag;
							string cd = tdn.Tag.GetType().ToString();
							if (cd == "rentevex.Event")
							{
								string eventName = evevent.GetName();
								EventGroup otdn = (EventGroup)tdn.Parent.Tag;

								// An event is moved only when the target group has no event with
								// the same name.
								if (!otdn.EventNameExists(eventName))
								{
									// The id is taken before the move so skins that refer to the
									// old id can be rewritten once it changes.
									string oldEventId = evevent.GetEventId();

									// The target's position is read before the dragged node is
									// removed, and the event takes that position in both the tree
									// and the group's event list.
									int index = tdn.Parent.Nodes.IndexOf(tdn);
									evevent.RemoveEvent(evevent);
									tsn.Remove();
									tdn.Parent.Nodes.Insert(index, tsn);
									otdn.events.Insert(index, evevent);
									evevent.SetEventGroup(otdn);

									string newEventId = evevent.GetEventId();
									// Each skin's contents have every "<eventid>old</eventid>"
									// replaced with the new id, so skin references follow the
									// moved event.
									if (oldEventId != newEventId)
										FixAndSaveSkins("<eventid>" + oldEventId + "</eventid>",
											"<eventid>" + newEventId + "</eventid>");
								}
							}
							else if (cd == "rentevex.EventGroup")
							{
								string eventName = evevent.GetName();
								EventGroup otdn = (EventGroup)tdn.Tag;

								if (!otdn.EventNameExists(eventName))
								{
									string oldEventId = evevent.GetEventId();

									evevent.RemoveEvent(evevent);
									tsn.Remove();
									otdn.events.Add(evevent);
									evevent.SetEventGroup(otdn);
									tdn.Nodes.Add(tsn);
									tdn.Expand();

									string newEventId = evevent.GetEventId();
									if (oldEventId != newEventId)
										FixAndSaveSkins("<eventid>" + oldEventId + "</eventid>",
											"<eventid>" + newEventId + "</eventid>");
								}
							}
						}
						else if (cs == "rentevex.Command")
						{
							Command comm = (Command)tsn.Tag;
							string cd = tdn.Tag.GetType().ToString();
							// A command dropped on another command takes that command's position
							// in the target event; dropped on an event it is added at the end.
							if (cd == "rentevex.Command")
							{
								int index = tdn.Parent.Nodes.IndexOf(tdn);
								Event tdev = (Event)tdn.Parent.Tag;
								Event sdev = (Event)tsn.Parent.Tag;
								sdev.commands.Remove(comm);
								tsn.Remove();
								tdev.commands.Insert(index, comm);
								// The tree node and the commands list are updated at the same
								// index so the tree order matches the run order.
								tdn.Parent.Nodes.Insert(index, tsn);
							}
							else if (cd == "rentevex.Event")
							{
								Event sdev = (Event)tsn.Parent.Tag;
								sdev.commands.Remove(comm);
								tsn.Remove();
								Event tdev = (Event)tdn.Tag;
								tdev.commands.Add(comm);
								tdn.Nodes.Add(tsn);
								tdn.Expand();
							}
						}
					}
				}
			}
		}

		private void SaveAllSkins()
		{
			//saves all current skins. used when we want to fix the skin contents

			for (int i = 0; i < control.gdiForms.Count; i++)
			{
				// Calls SaveContents on the skin of each form in control.gdiForms.
				GdiForm gForm = (GdiForm)control.gdiForms[i];
				gForm.formSkin.SaveContents();
			}
		}

		private void FixAndSaveSkins(string oldid, string newid)
		{
			for (int i = 0; i < control.gdiForms.Count; i++)
			{
				GdiForm gForm = (GdiForm)control.gdiForms[i];
				// Replaces the text in every open form's skin contents; used when an event id
				// changes.
				gForm.formSkin.ReplaceContents(oldid, newid);
			}
		}

		private void treeView1_DragEnter(object sender, DragEventArgs e)
		{
			// Every drag entering the tree is accepted as a move; the drop handler decides what is
			// allowed.
			e.Effect = DragDropEffects.Move;
		}

		private void treeView1_DragOver(object sender, DragEventArgs e)
		{
			DragScroll();
		}

		private void DragScroll()
		{
			Point ClientPoint = treeView1.PointToClient(Cursor.Position);
			// Within 40 pixels of the bottom the message is sent with wParam 1, and within 20
			// pixels of the top with wParam 0.
			if (ClientPoint.Y + 40 > treeView1.Height)
				SendMessage(treeView1.Handle, 0x115, 1, 0);
			else
				if (ClientPoint.Y < treeView1.Top + 20)
				SendMessage(treeView1.Handle, 0x115, 0, 0);
		}

		private void button54_Click(object sender, EventArgs e)
		{
			// Writes the event groups out through ToXML.
			control.eventGroups.ToXML();
		}

		public void ShowEventManager()
		{
			tabControl1.SelectedTab = tabPage18;
		}

		private void button47_Click(object sender, EventArgs e)
		{
			if (treeView1.SelectedNode != null)
			{
				TreeNode tn = treeView1.SelectedNode;
				string cs = tn.Tag.GetType().ToString();

				if (cs == "rentevex.EventGroup")
				{
					// A group is removed from the tree and the model, and its file is deleted from
					// disk if it exists.
					EventGroup EG = (EventGroup)tn.Tag;
					treeView1.Nodes.Remove(tn);
					control.eventGroups.RemoveEventGroup(EG);
					if (File.Exists(EG.realfile)) File.Delete(EG.realfile);
					EG = null;
				}
				else if (cs == "rentevex.Event")
				{
					treeView1.Nodes.Remove(tn);
					Event EV = (Event)tn.Tag;
					control.eventGroups.RemoveEvent(EV);
					EV = null;
				}
				else if (cs == "rentevex.Command")
				{
					Command COM = (Command)tn.Tag;
					treeView1.Nodes.Remove(tn);
					control.eventGroups.RemoveCommand(COM);
					COM = null;
				}
			}
		}

		private void treeView2_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// The input fields are set up for the chosen template first; they are then filled from
			// the selected command only when it matches the template, and cleared otherwise.
			UpdateTriggers();
			if (IsTree1Tree2SameCommand())
			{
				if (treeView1.SelectedNode != null)
				{
					TreeNode tn = treeView1.SelectedNode;
					string cs = tn.Tag.GetType().ToString();

					if (cs == "rentevex.Command")
					{
						Command c = (Command)tn.Tag;
						SetCommand(c);
					}
				}
			}
			else
				ClearInputs();
		}

		private void ClearInputs()
		{
			parameter1.Text = "";
			parameter2.Text = "";
			parameter3.Text = "";
			parameter4.Text = "";
			parameter5.Text = "";
		}

		private void UpdateTriggers()
		{
			if (treeView2.SelectedNode != null)
			{
				// All inputs are hidden first and SetInputs shows only those the template uses;
				// nodes without a TreeCommand tag leave them hidden.
				HideInputs();
				TreeNode tn = treeView2.SelectedNode;
				if (tn.Tag != null)
				{
					TreeCommand tc = (TreeCommand)tn.Tag;
					SetInputs(tc);
				}
			}
		}

		private void button60_Click(object sender, EventArgs e)
		{
			//insert a new command
			if (treeView2.SelectedNode != null)
			{
				TreeNode evt = treeView2.SelectedNode;
				if (evt.Tag != null)
				{
					TreeCommand tc = (TreeCommand)evt.Tag;

					TreeNode n = treeView1.SelectedNode;
					if (n != null)
					{
						// A selected command means its parent event; any other selection apart
						// from an event means no target, so nothing is added.
						if (n.Tag.GetType().ToString() == "rentevex.Command")
						{
							n = n.Parent;
						}
						else if (n.Tag.GetType().ToString() != "rentevex.Event")
						{
							n = null;
						}
					}

					if (n != null)
					{
						Event ev = (Event)n.Tag;
						// The command is built from the current inputs, added to the event and
						// shown under the event's node, then selected.
						Command c = CreateCommand(tc);
						ev.AddCommand(c);
						TreeNode newnode = c.GetTreeNode(control);
						n.Nodes.Add(newnode);

						treeView1.SelectedNode = newnode;
						treeView1.Focus();
					}
				}
			}
		}

		private Command CreateCommand(TreeCommand tc)
		{
			//create command
			Command c = new Command(tc.type, tc.name);
			// Each text input the template uses adds one parameter in order, text1 to text5.
			if (tc.text1 != null) c.AddParameter(parameter1.Text);
			if (tc.text2 != null) c.AddParameter(parameter2.Text);
			if (tc.text3 != null) c.AddParameter(parameter3.Text);
			if (tc.text4 != null) c.AddParameter(parameter4.Text);
			if (tc.text5 != null) c.AddParameter(parameter5.Text);

			// A template with combo1 discards the text parameters and starts again with the alias
			// from comboBox10: an IRDevice alias for "ir" or the string itself for "plugin".
			if (tc.combo1)
			{
				c.parameters.Clear();
				if (comboBox10.SelectedItem != null)
				{
					if (c.type == "ir") c.AddParameter(((IRDevice)comboBox10.SelectedItem).alias);
					else if (c.type == "plugin")
					{
						c.AddParameter((string)comboBox10.SelectedItem);
					}
				}
			}
			// combo2 adds the command name after the alias. For a "plugin" template using text3
			// and both combos, parameter3 is first added, cleared by combo1, then added again
			// below, giving [alias, command, parameter3] as SetCommand reads it.
			if (tc.combo2)
			{
				if (comboBox11.SelectedItem != null)
				{
					if (c.type == "ir") c.AddParameter(((IRCommand)comboBox11.SelectedItem).name);
					else if (c.type == "plugin") c.AddParameter((string)comboBox11.SelectedItem);
				}
			}
			// For IR "send number" the value from parameter2 is added after the alias and command.
			if (c.type == "ir" && c.command == "send number")
			{
				if (tc.text2 != null) c.AddParameter(parameter2.Text);
			}
			if (c.type == "plugin")
				if (tc.text3 != null) c.AddParameter(parameter3.Text);
			return c;
		}

		private void button59_Click(object sender, EventArgs e)
		{
			if (treeView1.SelectedNode != null)
			{
				TreeNode n = treeView1.SelectedNode;
				string cs = n.Tag.GetType().ToString();

				if (cs == "rentevex.Event")
				{
					Event ev = (Event)n.Tag;
					// An event runs as a whole; after a single command the current form is
					// invalidated so it redraws.
					ev.Run(control);
				}
				else if (cs == "rentevex.Command")
				{
					Command c = (Command)n.Tag;
					c.Run(control);

					control.currentForm.Invalidate();
				}
			}
		}

		private void button49_Click(object sender, EventArgs e)
		{
			if (treeView1.SelectedNode != null)
			{
				TreeNode n = treeView1.SelectedNode;
				string cs = n.Tag.GetType().ToString();

				if (cs == "rentevex.Event")
				{
					Event ev = (Event)n.Tag;
					// The trigger is added only when both a device and a command are selected; the
					// trigger tree is reloaded either way.
					if (comboBox6.SelectedItem != null && comboBox9.SelectedItem != null)
					{
						Command trigger = new Command("ir", "command");
						trigger.AddParameter(((IRDevice)comboBox6.SelectedItem).alias);
						trigger.AddParameter(((IRCommand)comboBox9.SelectedItem).name);
						ev.AddTrigger(trigger);
					}
					ev.LoadTriggerTree(treeView3, control);
				}
			}
		}

		private void textBox30_TextChanged(object sender, EventArgs e)
		{
			if (comboBox5.SelectedItem != null)
			{
				IRDevice ird = (IRDevice)comboBox5.SelectedItem;
				// The anti-repeat value falls back to 500 when the text is not a valid integer, so
				// "" or "abc" both store 500.
				int tmp = 500;

				try
				{
					tmp = int.Parse(textBox30.Text);
				}
				catch (Exception)
				{
					tmp = 500;
				}

				ird.antiRepeat = tmp;
			}
		}

		private void button55_Click(object sender, EventArgs e)
		{
			//create database
			string cn = textBox39.Text;
			if (cn != "")
			{
				// GetDatabase returns null for an unused name, and only then is a new database
				// created.
				CategoryObject newCO = control.GetDatabase(cn);
				//category names are unique now

				if (newCO == null)
				{
					//ok we can create it!

					newCO = new CategoryObject();
					newCO.dbname = cn;
					// The database file is named after the database, so "music" is saved as
					// "music.xml".
					newCO.dbfile = cn + ".xml";
					newCO.paths = new ArrayList();
					newCO.SaveRootToXML();
					control.AddDatabase(newCO);
					refreshPanel();
					textBox39.Text = "";

					// After the panel refresh the new name is looked up in comboBox7 and selected,
					// which loads its paths and template.
					int index = comboBox7.Items.IndexOf(cn);
					comboBox7.SelectedIndex = index;
				}
			}
		}

		private void button44_Click(object sender, EventArgs e)
		{
			if (comboBox7.SelectedItem != null)
			{
				string name = (string)comboBox7.SelectedItem;
				CategoryObject co = control.GetDatabase(name);
				if (co != null)
				{
					CategoryEditor ce = new CategoryEditor(co, control);
					ce.Show();
				}
			}
		}

		private void button42_Click(object sender, EventArgs e)
		{
			control.importTemplates.CreateImportTemplate("new template");
			LoadTemplates();
			// Selects the last entry in the reloaded template list.
			comboBox8.SelectedIndex = comboBox8.Items.Count - 1;
		}

		private void textBox36_TextChanged(object sender, EventArgs e)
		{
			if (treeView1.SelectedNode != null)
			{
				TreeNode tn = treeView1.SelectedNode;
				string cs = tn.Tag.GetType().ToString();

				if (cs == "rentevex.Command")
				{
					// The value is written only when the selected template matches the selected
					// command, so text typed for a different template doesn't change it.
					if (IsTree1Tree2SameCommand())
					{
						Command c = (Command)tn.Tag;
						// Adds the first parameter when the command has none, otherwise replaces
						// it.
						if (c.parameters.Count < 1) c.parameters.Add(parameter1.Text);
						else c.parameters[0] = parameter1.Text;
					}
				}
			}
		}

		private bool IsTree1Tree2SameCommand()
		{
			// Both sides are reduced to "type:name" strings, for example "ir:command", and
			// compared.
			string treeT = "";
			if (treeView1.SelectedNode != null)
			{
				TreeNode t1 = treeView1.SelectedNode;
				string cs = t1.Tag.GetType().ToString();
				if (cs == "rentevex.Command")
				{
					Command c = (Command)t1.Tag;
					treeT = c.type + ":" + c.command;
				}
			}

			string function = "";
			if (treeView2.SelectedNode != null)
			{
				TreeNode t2 = treeView2.SelectedNode;
				if (t2.Tag != null)
				{
					TreeCommand c = (TreeCommand)t2.Tag;
					function = c.type + ":" + c.name;
				}
			}

			// Two empty strings, meaning neither side has a command, count as different.
			if (treeT == "" && function == "") return false;
			else if (treeT == function) return true;
			else return false;
		}

		private void button56_Click(object sender, EventArgs e)
		{
			if (treeView2.SelectedNode != null)
			{
				TreeNode evt = treeView2.SelectedNode;
				if (evt.Tag != null)
				{
					TreeCommand tc = (TreeCommand)evt.Tag;

					//create command
					Command c = CreateCommand(tc);

					//execute doohickey
					c.Run(control);

					// The setup dialog is brought back to the front after the command runs, and
					// the current form is redrawn.
					control.setupDialog.BringToFront();
					control.setupDialog.Focus();
					control.currentForm.Invalidate();
				}
			}
		}

		private void button61_Click(object sender, EventArgs e)
		{
			control.mouselock = true;
			OpenFileDialog openFileDialog1 = new OpenFileDialog();

			openFileDialog1.Title = "Select File";
			// The dialog starts in the last chosen folder, or c:\ the first time; an existing file
			// already in parameter1 overrides both with its own folder.
			if (lastdirectory == "") openFileDialog1.InitialDirectory = @"c:\";
			else openFileDialog1.InitialDirectory = lastdirectory;

			if (parameter1.Text != "" && File.Exists(parameter1.Text))
				openFileDialog1.InitialDirectory = new FileInfo(parameter1.Text).DirectoryName;

			openFileDialog1.Filter = "All files (*.*)|*.*|All files (*.*)|*.*";
			openFileDialog1.FilterIndex = 2;
			openFileDialog1.RestoreDirectory = true;

			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				parameter1.Text = openFileDialog1.FileName;
				// The chosen file's folder is remembered for the next time the dialog opens.
				lastdirectory = new FileInfo(openFileDialog1.FileName).DirectoryName;
			}

			control.mouselock = false;
		}

		private void button48_Click(object sender, EventArgs e)
		{
			if (treeView1.SelectedNode != null)
			{
				TreeNode n = treeView1.SelectedNode;
				string cs = n.Tag.GetType().ToString();

				if (cs == "rentevex.Event")
				{
					Event ev = (Event)n.Tag;
					// Adds an "os" "send message" trigger whose parameters are the text of
					// textBox25 and textBox29, then reloads the trigger tree.
					Command trigger = new Command("os", "send message");
					string skid = textBox25.Text;
					string inp = textBox29.Text;
					trigger.AddParameter(skid);
					trigger.AddParameter(inp);
					ev.AddTrigger(trigger);
					ev.LoadTriggerTree(treeView3, control);
				}
			}
		}

		private void parameter2_TextChanged(object sender, EventArgs e)
		{
			if (treeView1.SelectedNode != null)
			{
				TreeNode tn = treeView1.SelectedNode;
				string cs = tn.Tag.GetType().ToString();

				if (cs == "rentevex.Command")
				{
					if (IsTree1Tree2SameCommand())
					{
						Command c = (Command)tn.Tag;
						// Writes the second parameter the same way: added when the command has
						// fewer than two parameters, otherwise replaced.
						if (c.parameters.Count < 2) c.parameters.Add(parameter2.Text);
						else c.parameters[1] = parameter2.Text;
					}
				}
			}
		}


	}
}
