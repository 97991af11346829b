/*
 * Backs the setup form's editors by writing each change straight into the objects held by
 * `control` and the selected tree, list and combo entries, with no separate save step. The command
 * editors write into the `Command` tagged on the `treeView1` node, but only while
 * `IsTree1Tree2SameCommand` returns true. Renaming a group or event in `treeView1` rewrites event
 * ids in the skins through `FixAndSaveSkins`. The import template options come from whichever
 * `ImportTemplate` `comboBox8` has selected. File types, media types and trailer filters keep
 * their model object in each list entry, and many handlers refill a list by calling their Populate
 * method again. Modal dialogs are wrapped by setting `control.mouselock` to true and back to
 * false, and database imports run on a worker thread while `importStatus` is shown modally.
 */
namespace rentevex
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Windows.Forms;
	using System.IO;
	using Shell32;
	using System.Web;
	using System.Management;
	using XPluginSDK;

	public partial class Setup : System.Windows.Forms.Form
	{
		/// <summary>
		/// Stores the text as parameter slot 2 of the selected command. If the list is shorter it
		/// appends instead, so with `Count` 1 the text lands at index 1; the slot matches only when
		/// the earlier parameters were filled first.
		/// </summary>
		private void parameter3_TextChanged(object sender, System.EventArgs e)
		{
			if(treeView1.SelectedNode!=null)
			{
				TreeNode tn=treeView1.SelectedNode;
				// The match is on the exact runtime type name, so only an object whose class is
				// exactly `rentevex.Command` passes; a derived class would not.
				string type=tn.Tag.GetType().ToString();
				if(type=="rentevex.Command")
				{
					if(IsTree1Tree2SameCommand())
					{
						Command c=(Command)tn.Tag;
						if(c.parameters.Count>2)
							c.parameters[2]=parameter3.Text;
						else
							c.parameters.Add(parameter3.Text);
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as the parameter 3 handler, for slot 3; it appends when the list holds
		/// three or fewer entries.
		/// </summary>
		private void parameter4_TextChanged(object sender, System.EventArgs e)
		{
			if(treeView1.SelectedNode!=null)
			{
				TreeNode tn=treeView1.SelectedNode;
				string type=tn.Tag.GetType().ToString();
				if(type=="rentevex.Command")
				{
					if(IsTree1Tree2SameCommand())
					{
						Command c=(Command)tn.Tag;
						if(c.parameters.Count>3)
							c.parameters[3]=parameter4.Text;
						else
							c.parameters.Add(parameter4.Text);
					}
				}
			}
		}

		/// <summary>
		/// Same pattern for slot 4; it appends when the list holds four or fewer entries.
		/// </summary>
		private void parameter5_TextChanged(object sender, System.EventArgs e)
		{
			if(treeView1.SelectedNode!=null)
			{
				TreeNode tn=treeView1.SelectedNode;
				string type=tn.Tag.GetType().ToString();
				if(type=="rentevex.Command")
				{
					if(IsTree1Tree2SameCommand())
					{
						Command c=(Command)tn.Tag;
						if(c.parameters.Count>4)
							c.parameters[4]=parameter5.Text;
						else
							c.parameters.Add(parameter5.Text);
					}
				}
			}
		}

		/// <summary>
		/// Applies a label edit by hand instead of letting the tree view do it, so a rejected group
		/// rename can put the old text back.
		/// </summary>
		private void treeView1_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			string newText=e.Label;
			// Cancelling the built-in edit keeps the tree view from overwriting `tn.Text` with
			// `e.Label` after this handler returns. `e.Label` is null when the user leaves the
			// edit without a change.
			e.CancelEdit=true;
			if(treeView1.SelectedNode!=null&&e.Label!=null)
			{
				TreeNode tn=treeView1.SelectedNode;
				string oldText=tn.Text;
				tn.Text=newText;
				string type=tn.Tag.GetType().ToString();

				if(type=="rentevex.EventGroup")
				{
					EventGroup eg=(EventGroup)tn.Tag;
					string oldName=eg.name;
					// The group named SKIN is not renamed in the model and no skins are rewritten
					// for it.
					if (oldName != "SKIN")
					{
						if(eg.ChangeName(newText))
						{
							string newName=newText;
							if (oldName != newName)
								FixAndSaveSkins("<eventid>"+oldName+":","<eventid>"+newName+":");
						}
						else
							tn.Text=oldText;
					}
				}
				else if(type=="rentevex.Event")
				{
					Event evt=(Event)tn.Tag;
					// The id is taken before and after `SetName` because it is derived from the
					// name. Only a real change triggers the rewrite, which matches the whole
					// `<eventid>…</eventid>` element.
					string oldEventId=evt.GetEventId();
					evt.SetName(newText);
					string newEventId=evt.GetEventId();
					if (oldEventId != newEventId)
						FixAndSaveSkins("<eventid>"+oldEventId+"</eventid>","<eventid>"+newEventId+"</eventid>");
				}
			}
		}

		/// <summary>
		/// Loads the selected trigger into the editor tab for its kind. Only three command and type
		/// pairs are handled: os/send message, ir/command and client/hardkey. Any other trigger
		/// leaves the tabs and fields as they were.
		/// </summary>
		private void treeView3_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(treeView3.SelectedNode!=null)
			{
				TreeNode tn=treeView3.SelectedNode;
				if(tn.Tag!=null)
				{
					string type=tn.Tag.GetType().ToString();
					if(type=="rentevex.Command")
					{
						Command c=(Command)tn.Tag;
						if(c.command=="send message"&&c.type=="os")
						{
							tabControl7.SelectedTab=tabPage32;
							textBox25.Text=(string)c.parameters[0];
							textBox29.Text=(string)c.parameters[1];
						}
						else if(c.command=="command"&&c.type=="ir")
						{
							tabControl7.SelectedTab=tabPage31;
							string alias=(string)c.parameters[0];
							string command=(string)c.parameters[1];
							bool matchdevice=false;
							// The device is found by alias among the items already in `comboBox6`;
							// if no alias matches, the command list is not searched.
							for(int i=0;i<comboBox6.Items.Count;i++)
							{
								IRDevice ird=(IRDevice)comboBox6.Items[i];
								if(ird.alias==alias)
								{
									matchdevice=true;
									// Selecting the device fires `comboBox6_SelectedIndexChanged`,
									// which refills `comboBox9` with that device's commands. The
									// command search runs after this for that reason. If the same
									// device was already selected the event does not fire and the
									// current list stays.
									comboBox6.SelectedItem=ird;
									break;
								}
							}
							if(matchdevice)
							{
								for(int i=0;i<comboBox9.Items.Count;i++)
								{
									IRCommand irc=(IRCommand)comboBox9.Items[i];
									if(irc.name==command)
									{
										comboBox9.SelectedItem=irc;
										break;
									}
								}
							}
						}
						else if(c.command=="hardkey"&&c.type=="client")
						{
							tabControl7.SelectedTab=tabPage9;
							textBox10.Text=(string)c.parameters[0];
							// Any second parameter other than "true" in any letter case unchecks
							// the box, including an empty string.
							if(((string)c.parameters[1]).ToUpper()=="TRUE")
								checkBox4.Checked=true;
							else
								checkBox4.Checked=false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the command list with the selected device's IR commands in their stored order.
		/// </summary>
		private void comboBox6_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(comboBox6.SelectedItem!=null)
			{
				IRDevice ird=(IRDevice)comboBox6.SelectedItem;
				comboBox9.Items.Clear();
				for(int i=0;i<ird.irCommands.Count;i++)
				{
					comboBox9.Items.Add(ird.irCommands[i]);
				}
			}
		}

		/// <summary>
		/// Removes the trigger selected in `treeView3` from the event selected in `treeView1`, then
		/// rebuilds `treeView3` from that event so the tree shows the remaining triggers.
		/// </summary>
		private void button63_Click(object sender, System.EventArgs e)
		{
			if(treeView1.SelectedNode != null)
			{
				TreeNode tn = treeView1.SelectedNode;
				string type = tn.Tag.GetType().ToString();
				if (type == "rentevex.Event")
				{
					Event evt = (Event)tn.Tag;
					if(treeView3.SelectedNode!=null)
					{
						TreeNode tn2=treeView3.SelectedNode;
						if(tn2.Tag!=null)
						{
							string type2=tn2.Tag.GetType().ToString();
							if(type2=="rentevex.Command")
							{
								evt.RemoveTrigger(tn2.Tag);
								evt.LoadTriggerTree(treeView3,control);
							}

						}
					}
				}

			}
		}

		/// <summary>
		/// `comboBox10` holds either IR devices or plugin names, depending on the type of the
		/// `TreeCommand` selected in `treeView2`. This handler fills `comboBox11` with the matching
		/// commands and writes the device alias or plugin name into parameter 0 of the selected
		/// command.
		/// </summary>
		private void comboBox10_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(comboBox10.SelectedItem!=null)
			{
				string selected = "";
				string type = comboBox10.SelectedItem.GetType().ToString();
				TreeCommand tc = null;
				if (treeView2.SelectedNode!=null)
				{
					TreeNode tn = treeView2.SelectedNode;
					if(tn.Tag!=null)
						tc=(TreeCommand)tn.Tag;

				}
				// The `treeView2` tag decides how `SelectedItem` is cast. For type ir the item
				// must be an `IRDevice`, and for type plugin a string name.
				if(tc!=null&&tc.type=="ir")
				{
					IRDevice ird=(IRDevice)comboBox10.SelectedItem;
					comboBox11.Items.Clear();
					for(int i=0;i<ird.irCommands.Count;i++)
					{
						comboBox11.Items.Add(ird.irCommands[i]);
					}
					selected = ird.alias;
				}
				else if(tc!=null&&tc.type=="plugin")
				{
					string name=(string)comboBox10.SelectedItem;
					XPlugin plugin=control.plugins.GetPlugin(name);
					if(plugin!=null)
					{
						ArrayList paramnames=plugin.GetCommands();
						// A plugin that returns null from `GetCommands` leaves `comboBox11` and
						// `selected` untouched.
						if(paramnames!=null)
						{
							comboBox11.Items.Clear();
							for(int i=0;i<paramnames.Count;i++)
							{
								comboBox11.Items.Add((string)paramnames[i]);
							}
							selected = plugin.GetName();
						}
					}
				}
				if(tc!=null&&treeView1.SelectedNode!=null)
				{
					// `selected` stays empty when the command type is neither ir nor plugin, or
					// when the plugin lookup or its command list fails, so nothing is written.
					if (selected != "")
					{
						TreeNode tn = treeView1.SelectedNode;
						string type2 = tn.Tag.GetType().ToString();
						if(type2=="rentevex.Command")
						{
							if(IsTree1Tree2SameCommand())
							{
								Command c=(Command)tn.Tag;
								// Indexing requires that the command already holds at least one
								// parameter; the `ArrayList` indexer throws otherwise.
								c.parameters[0]=selected;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles the id3 choice in a group of four radio buttons. Each handler checks its own
		/// button, clears the other three and shows only its panel: `groupBox37` for id3,
		/// `groupBox4` for dvd, `groupBox12` for custom and none for pictures. Clearing the other
		/// buttons fires their handlers too, but those do nothing because of their own Checked
		/// guard.
		/// </summary>
		private void radioButton1_CheckedChanged(object sender, System.EventArgs e)
		{
			if(id3radio.Checked)
			{
				groupBox12.Visible=false;
				id3radio.Checked=true;
				dvdradio.Checked=false;
				picturesradio.Checked=false;
				customradio.Checked=false;
				groupBox4.Visible=false;
				groupBox37.Visible=true;
				if(comboBox8.SelectedItem!=null)
				{
					ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
					// The id3 choice sets the options but leaves the template's folder item
					// setting unchanged.
					it.SetOptions("id3");				
					UpdateOptions(it);
				}
			}
		}

		/// <summary>
		/// The dvd choice sets the template options to "movies" and treats folders as items.
		/// </summary>
		private void dvdradio_CheckedChanged(object sender, System.EventArgs e)
		{
			if(dvdradio.Checked)
			{
				groupBox12.Visible=false;
				id3radio.Checked=false;
				dvdradio.Checked=true;
				picturesradio.Checked=false;
				customradio.Checked=false;
				groupBox4.Visible=true;
				groupBox37.Visible=false;	
				if(comboBox8.SelectedItem!=null)
				{
					ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
					it.SetOptions("movies");				
					it.SetFolderItem("item");
					UpdateOptions(it);
				}
			}
		}

		/// <summary>
		/// The pictures choice sets the options to "picture" and ignores folders.
		/// </summary>
		private void picturesradio_CheckedChanged(object sender, System.EventArgs e)
		{
			if(picturesradio.Checked)
			{
				groupBox12.Visible=false;
				id3radio.Checked=false;
				dvdradio.Checked=false;
				picturesradio.Checked=true;
				customradio.Checked=false;
				groupBox4.Visible=false;
				groupBox37.Visible=false;
				if(comboBox8.SelectedItem!=null)
				{
					ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
					it.SetOptions("picture");	
					it.SetFolderItem("ignore");
					UpdateOptions(it);

				}
			}
		}

		/// <summary>
		/// The custom choice clears the option string and shows `groupBox12` for manual settings;
		/// the folder item setting is left as it was.
		/// </summary>
		private void customradio_CheckedChanged(object sender, System.EventArgs e)
		{
			if(customradio.Checked)
			{
				groupBox12.Visible=true;
				id3radio.Checked=false;
				dvdradio.Checked=false;
				picturesradio.Checked=false;
				customradio.Checked=true;
				groupBox4.Visible=false;
				groupBox37.Visible=false;
				if(comboBox8.SelectedItem!=null)
				{
					ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
					it.SetOptions("");				
					UpdateOptions(it);
				}
			}
		}

		/// <summary>
		/// Handles the first of three radio buttons that set template parameter 0 to "none",
		/// "online" or "all". Each handler checks itself and clears the other two.
		/// </summary>
		private void radioButton4_CheckedChanged(object sender, System.EventArgs e)
		{
			if(radioButton4.Checked)
			{
				radioButton4.Checked=true;
				radioButton5.Checked=false;
				radioButton1.Checked=false;
				if(comboBox8.SelectedItem!=null)
				{
					ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
					// Assumes the template's parameter list already has a slot 0; nothing is added
					// here.
					it.parameters[0]="none";
				}
			}
		}

		private void radioButton5_CheckedChanged(object sender, System.EventArgs e)
		{
			if(radioButton5.Checked)
			{
				radioButton4.Checked=false;
				radioButton5.Checked=true;
				radioButton1.Checked=false;
				if(comboBox8.SelectedItem!=null)
				{
					ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
					it.parameters[0]="online";
				}
			}
		}

		private void radioButton1_CheckedChanged_1(object sender, System.EventArgs e)
		{
			if(radioButton1.Checked)
			{
				radioButton4.Checked=false;
				radioButton5.Checked=false;
				radioButton1.Checked=true;
				if(comboBox8.SelectedItem!=null)
				{
					ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
					it.parameters[0]="all";
				}
			}
		}

		/// <summary>
		/// The mouse lock is held only while the file dialog is open. A chosen file goes into
		/// `dvdpxml`, whose TextChanged handler copies it into template parameter 2.
		/// </summary>
		private void button20_Click_1(object sender, System.EventArgs e)
		{		
			control.mouselock=true;
			OpenFileDialog dlg=new OpenFileDialog();
			dlg.Title="Select File";
			dlg.InitialDirectory ="c:\\";
			dlg.Filter = "All files (*.*)|*.*|All files (*.*)|*.*";
			// `FilterIndex` counts from 1, so 2 selects the second of the two identical "All
			// files" entries.
			dlg.FilterIndex = 2 ;
			dlg.RestoreDirectory = true ;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				dvdpxml.Text=dlg.FileName;
			}
			control.mouselock=false;
		}

		/// <summary>
		/// An empty `ReturnPath` means nothing was chosen. Otherwise the folder goes into
		/// `dvdpfolder`, whose TextChanged handler stores it as template parameter 1.
		/// </summary>
		private void button19_Click_1(object sender, System.EventArgs e)
		{		
			control.mouselock=true;
			DirBrowser d=new DirBrowser();
			d.ShowDialog();
			string file="";
			if(d.ReturnPath!="")
			{
				file=d.ReturnPath;
				dvdpfolder.Text=file;
			}
			control.mouselock=false;
		}

		/// <summary>
		/// Template parameter slots 1 to 3 are assigned by index, so the selected template must
		/// already hold at least four parameters.
		/// </summary>
		private void dvdpfolder_TextChanged(object sender, System.EventArgs e)
		{
			if(comboBox8.SelectedItem!=null)
			{
				ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
				it.parameters[1]=dvdpfolder.Text;
			}
		}

		private void dvdpxml_TextChanged(object sender, System.EventArgs e)
		{
			if(comboBox8.SelectedItem!=null)
			{
				ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
				it.parameters[2]=dvdpxml.Text;
			}
		}

		private void textBox28_TextChanged(object sender, System.EventArgs e)
		{
			if(comboBox8.SelectedItem!=null)
			{
				ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
				it.parameters[3]=textBox28.Text;
			}
		}

		private void listBox2_SelectedIndexChanged(object sender, System.EventArgs e)
		{		
		}


		/// <summary>
		/// The selected item is an `IRCommand` when an IR device was chosen, or a plain string for
		/// plugin commands. Its name becomes parameter 1 of the selected command.
		/// </summary>
		private void comboBox11_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(comboBox11.SelectedItem!=null)
			{
				string selected="";
				string type=comboBox11.SelectedItem.GetType().ToString();
				if(type=="rentevex.IRCommand")
				{
					IRCommand ircommand=(IRCommand)comboBox11.SelectedItem;
					selected=ircommand.name;
				}
				else
				{
					// A failed cast is swallowed and leaves `selected` empty, so nothing is
					// written.
					try
					{
						selected=(string)comboBox11.SelectedItem;
					}
					catch(Exception){}
				}

				if(treeView1.SelectedNode!=null&&selected!="")
				{
					TreeNode tn=treeView1.SelectedNode;
					string type2=tn.Tag.GetType().ToString();
					if(type2=="rentevex.Command")
					{
						if(IsTree1Tree2SameCommand())
						{
							Command c=(Command)tn.Tag;
							c.parameters[1]=selected;
						}
					}
				}
			}
		}

		/// <summary>
		/// Three radio buttons set the template folder item to "item", "container" or "ignore". A
		/// null selection casts to null and skips the call.
		/// </summary>
		private void radioButton2_CheckedChanged(object sender, System.EventArgs e)
		{
			ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
			if(radioButton2.Checked && it!=null)
				it.SetFolderItem("item");
		}

		/// <summary>
		/// Adds a startup trigger to the selected event and rebuilds `treeView3` to show it.
		/// </summary>
		private void button52_Click(object sender, System.EventArgs e)
		{
			if(treeView1.SelectedNode != null)
			{
				TreeNode tn = treeView1.SelectedNode;
				string type = tn.Tag.GetType().ToString();
				if (type == "rentevex.Event")
				{
					Event evt = (Event)tn.Tag;
					Command cmd = new Command("event","startup");
					evt.AddTrigger(cmd);
					evt.LoadTriggerTree(treeView3,control);
				}
			}
		}

		/// <summary>
		/// Adds an exit trigger to the selected event and rebuilds `treeView3` to show it.
		/// </summary>
		private void button53_Click(object sender, System.EventArgs e)
		{
			if(treeView1.SelectedNode != null)
			{
				TreeNode tn = treeView1.SelectedNode;
				string type = tn.Tag.GetType().ToString();
				if (type == "rentevex.Event")
				{
					Event evt = (Event)tn.Tag;
					Command cmd = new Command("event","exit");
					evt.AddTrigger(cmd);
					evt.LoadTriggerTree(treeView3,control);
				}
			}
		}

		/// <summary>
		/// These three buttons each delete one named database: movies, pictures or music.
		/// </summary>
		private void button54_Click_1(object sender, System.EventArgs e)
		{
			control.DeleteDatabase("movies");
		}

		private void button58_Click(object sender, System.EventArgs e)
		{
			control.DeleteDatabase("pictures");
		}

		private void button61_Click_1(object sender, System.EventArgs e)
		{
			control.DeleteDatabase("music");
		}

		/// <summary>
		/// The refresh runs on a worker thread while `importStatus` blocks this thread as a modal
		/// dialog. The dialog's message loop is what lets the worker's `Invoke` reach the UI
		/// thread.
		/// </summary>
		private void button62_Click(object sender, System.EventArgs e)
		{
			if(listBox6.SelectedItem!=null)
			{
				System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(startDBRefresh));
				t.Start(listBox6.SelectedItem);
				importStatus.ShowDialog();
			}
		}
		/// <summary>
		/// `selected` is the `listBox6` item, which must be a string database name because of the
		/// cast.
		/// </summary>
		private void startDBRefresh(object selected)
		{
			// This runs on the worker thread; the database name is read and the panel redrawn on the UI thread.
			CategoryObject co=control.GetDatabase((string)selected);
			control.RefreshDB(co);
			Invoke(new MethodInvoker(refreshPanel));
			// Only an import enables the close button itself; a reload or an unchanged database does not.
			importStatus.EnableClose();
		}

		private void radioButton3_CheckedChanged(object sender, System.EventArgs e)
		{
			ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
			if(radioButton3.Checked && it!=null)
				it.SetFolderItem("container");
		}

		private void radioButton6_CheckedChanged(object sender, System.EventArgs e)
		{
			ImportTemplate it=(ImportTemplate)comboBox8.SelectedItem;
			if(radioButton6.Checked && it!=null)
				it.SetFolderItem("ignore");
		}

		/// <summary>
		/// Column 2 of a file type row holds its switches; the row and the `FileType` tag are
		/// updated together.
		/// </summary>
		private void textBox41_TextChanged(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems!=null)
			{
				if(listView1.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView1.SelectedItems[0];
					lvi.SubItems[2].Text=textBox41.Text;
					FileType ft=(FileType)lvi.Tag;
					ft.switches=textBox41.Text;
				}
			}
		}

		/// <summary>
		/// Shows the first selected file type in the editor fields.
		/// </summary>
		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems!=null)
			{
				if(listView1.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView1.SelectedItems[0];
					SetFileType(lvi);
				}
			}
		}

		/* Populate FileTypes */
		public void PopulateFileTypes()
		{
			// Rebuilds `listView1` from the file type collection.
			control.fileTypes.Populate(listView1);
		}

		/* Populate Media Types */
		public void PopulateMediaTypes()
		{
			// Resets the event label and refills `listBox12` with the media types in collection
			// order.
			label68.Text="Event:";
			listBox12.Items.Clear();
			for(int i=0;i<control.mediaTypes.mediaTypes.Count;i++)
			{
				MediaType mt=(MediaType)control.mediaTypes.mediaTypes[i];
				listBox12.Items.Add(mt);
			}
		}

		/* Populate Plugins */
		public void PopulatePlugins()
		{
			control.plugins.Populate(listView2);
		}

		/* Populate Trailer Filters */
		public void PopulateTrailerFilters()
		{
			// Sets the radio button and captions for the current filter kind, then lists only the
			// filters of that kind. Checking a radio button that was not checked fires its
			// handler, which sets the same filter and calls this method again before returning
			// here.
			if(control.trailerFilters.filter == "genre")
			{
				radioButton7.Checked=true;
				label14.Text="When Movie is of Genre";
				label16.Text="Play Trailer with Genre";
				listBox11.Items.Clear();
				for(int i=0;i<control.trailerFilters.filters.Count;i++)
				{
					TrailerFilter tf=(TrailerFilter)control.trailerFilters.filters[i];
					if(tf.type==control.trailerFilters.filter)
						listBox11.Items.Add(tf);
				}
			}
			else if(control.trailerFilters.filter == "rating")
			{
				radioButton8.Checked=true;
				label14.Text="When Movie is of Rating";
				label16.Text="Play Trailer with Rating";
			}
			// The list is cleared and rebuilt for whatever filter value is set. A value other than
			// genre or rating leaves the radio buttons and captions unchanged and lists only the
			// filters of that type.
			listBox11.Items.Clear();
			for(int i=0;i<control.trailerFilters.filters.Count;i++)
			{
				TrailerFilter tf=(TrailerFilter)control.trailerFilters.filters[i];
				if(tf.type==control.trailerFilters.filter)
					listBox11.Items.Add(tf);
			}
			if(listBox11.Items.Count>0)
			{
				// Selecting the first entry fires `listBox11_SelectedIndexChanged`, which fills
				// the two text boxes; with no entries they are cleared directly.
				listBox11.SelectedItem=listBox11.Items[0];
			}
			else
			{
				textBox3.Text="";
				textBox5.Text="";
			}
		}

		/// <summary>
		/// Copies a row into the editor. The column layout is: 1 extensions, 2 switches, 3 to 5
		/// offline, start and end event ids, 6 category, 7 program. Each text box assignment fires
		/// its TextChanged handler, which writes the same value back to the row and its `FileType`.
		/// Each event button reads Assign when no event is set and Remove when one is.
		/// </summary>
		private void SetFileType(ListViewItem lvi)
		{
			textBox40.Text=lvi.SubItems[1].Text;
			textBox41.Text=lvi.SubItems[2].Text;
			textBox1.Text=lvi.SubItems[6].Text;
			textBox38.Text=lvi.SubItems[7].Text;
			FileType ft=(FileType)lvi.Tag;
			if(ft.offlineEvent==null)
				button3.Text="Assign";
			else
				button3.Text="Remove";

			if(ft.startEvent==null)
				button17.Text="Assign";
			else
				button17.Text="Remove";

			if(ft.endEvent==null)
				button72.Text="Assign";
			else
				button72.Text="Remove";


			if(ft.enabled)
				checkBox2.Checked=true;
			else
				checkBox2.Checked=false;
		}

		/// <summary>
		/// The row caption shows only the file name when the path exists, and the raw text
		/// otherwise. For example, an existing `C:\Tools\player.exe` shows `player.exe`, while a
		/// partly typed path shows as typed.
		/// </summary>
		private void textBox38_TextChanged(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems!=null)
			{
				if(listView1.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView1.SelectedItems[0];
					if(File.Exists(textBox38.Text))
					{
						FileInfo fi=new FileInfo(textBox38.Text);
						lvi.Text=fi.Name;
					}
					else
						lvi.Text=textBox38.Text;
					lvi.SubItems[7].Text=textBox38.Text;
					FileType ft=(FileType)lvi.Tag;
					ft.program=textBox38.Text;
				}
			}
		}

		private void textBox40_TextChanged(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems!=null)
			{
				if(listView1.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView1.SelectedItems[0];
					lvi.SubItems[1].Text=textBox40.Text;
					FileType ft=(FileType)lvi.Tag;
					ft.extentions=textBox40.Text;
				}
			}
		}

		/// <summary>
		/// Adds a new file type from the editor fields with no offline, start or end events, then
		/// rebuilds the list, which drops the current selection.
		/// </summary>
		private void button66_Click(object sender, System.EventArgs e)
		{
			control.fileTypes.AddType(textBox38.Text,textBox40.Text,textBox41.Text,null,null,null,checkBox2.Checked,textBox1.Text);
			PopulateFileTypes();
		}

		private void button65_Click(object sender, System.EventArgs e)
		{		
			control.mouselock=true;
			OpenFileDialog dlg=new OpenFileDialog();
			dlg.Title="Select Program";
			dlg.InitialDirectory ="c:\\";
			dlg.Filter = "All files (*.*)|*.*|All files (*.*)|*.*";
			dlg.FilterIndex = 2 ;
			dlg.RestoreDirectory = true ;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				textBox38.Text=dlg.FileName;
			}
			control.mouselock=false;
		}

		private void button64_Click(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems!=null)
			{
				if(listView1.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView1.SelectedItems[0];
					FileType ft=(FileType)lvi.Tag;
					control.fileTypes.Remove(ft);
					PopulateFileTypes();
				}
			}
		}

		/// <summary>
		/// Disabled file types are shown with a yellow row background and enabled ones with white.
		/// </summary>
		private void checkBox2_CheckedChanged(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems!=null)
			{
				if(listView1.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView1.SelectedItems[0];
					FileType ft=(FileType)lvi.Tag;
					ft.enabled=checkBox2.Checked;
					if(!ft.enabled)
					{
						lvi.BackColor=Color.Yellow;
					}
					else
					{
						lvi.BackColor=Color.White;
					}
				}
			}
		}

		private void textBox1_TextChanged_1(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems!=null)
			{
				if(listView1.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView1.SelectedItems[0];
					lvi.SubItems[6].Text=textBox1.Text;
					FileType ft=(FileType)lvi.Tag;
					ft.category=textBox1.Text;
				}
			}
		}

		private void textBox8_TextChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Switching to genre or rating changes the filter kind in the model and rebuilds the list
		/// for that kind.
		/// </summary>
		private void radioButton7_CheckedChanged(object sender, System.EventArgs e)
		{
			if(radioButton7.Checked)
			{
				control.trailerFilters.filter="genre";
				PopulateTrailerFilters();
			}
		}

		private void radioButton8_CheckedChanged(object sender, System.EventArgs e)
		{
			if(radioButton8.Checked)
			{
				control.trailerFilters.filter="rating";
				PopulateTrailerFilters();
			}
		}

		/// <summary>
		/// Shows the selected filter's when and play values for editing.
		/// </summary>
		private void listBox11_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listBox11.SelectedItem!=null)
			{
				TrailerFilter tf=(TrailerFilter)listBox11.SelectedItem;
				textBox3.Text=tf.whentype;
				textBox5.Text=tf.playtype;
			}
		}

		private void button70_Click(object sender, System.EventArgs e)
		{
			if(listBox11.SelectedItem!=null)
			{
				TrailerFilter tf=(TrailerFilter)listBox11.SelectedItem;
				control.trailerFilters.RemoveFilter(tf);
				PopulateTrailerFilters();
			}
		}

		/// <summary>
		/// Assigning a list entry back to itself makes the ListBox redraw it, so the new text shows
		/// at once.
		/// </summary>
		private void textBox3_TextChanged(object sender, System.EventArgs e)
		{
			if(listBox11.SelectedItem!=null)
			{
				TrailerFilter tf=(TrailerFilter)listBox11.SelectedItem;
				tf.whentype=textBox3.Text;
				listBox11.Items[listBox11.SelectedIndex]=listBox11.Items[listBox11.SelectedIndex];
			}
		}

		private void textBox5_TextChanged(object sender, System.EventArgs e)
		{
			if(listBox11.SelectedItem!=null)
			{
				TrailerFilter tf=(TrailerFilter)listBox11.SelectedItem;
				tf.playtype=textBox5.Text;
				listBox11.Items[listBox11.SelectedIndex]=listBox11.Items[listBox11.SelectedIndex];
			}
		}

		/// <summary>
		/// A new filter takes the current filter kind and placeholder texts, and appears after the
		/// list is rebuilt.
		/// </summary>
		private void button71_Click(object sender, System.EventArgs e)
		{
			TrailerFilter tf=new TrailerFilter(control.trailerFilters.filter,"set when","set play");
			control.trailerFilters.AddFilter(tf);
			PopulateTrailerFilters();
		}

		/// <summary>
		/// Toggles the offline event. With none set it opens `EventsViewer` modally over the event
		/// group tree and stores the chosen event in column 3. With one set it clears it. Closing
		/// the viewer without a choice changes nothing.
		/// </summary>
		private void button3_Click_2(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems!=null)
			{
				if(listView1.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView1.SelectedItems[0];
					FileType ft=(FileType)lvi.Tag;
					if(ft.offlineEvent==null)
					{
						EventsViewer ev=new EventsViewer(control,this);
						TreeView tn=ev.GetTree();
						tn.ImageList=control.imageList;
						control.eventGroups.LoadTree(tn,control);
						ev.ShowDialog();
						if(ev.selectedEvent!=null)
						{
							ft.offlineEvent=ev.selectedEvent;
							lvi.SubItems[3].Text=ft.offlineEvent.GetEventId();
						}
					}
					else
					{
						ft.offlineEvent=null;
						lvi.SubItems[3].Text="";
					}
					// Refreshing the editor flips the button caption between Assign and Remove.
					SetFileType(lvi);
				}
			}
		}

		/// <summary>
		/// Same toggle as the offline button, for the start event in column 4.
		/// </summary>
		private void button17_Click(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems!=null)
			{
				if(listView1.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView1.SelectedItems[0];
					FileType ft=(FileType)lvi.Tag;
					if(ft.startEvent==null)
					{
						EventsViewer ev=new EventsViewer(control,this);
						TreeView tn=ev.GetTree();
						tn.ImageList=control.imageList;
						control.eventGroups.LoadTree(tn,control);
						ev.ShowDialog();
						if(ev.selectedEvent!=null)
						{
							ft.startEvent=ev.selectedEvent;
							lvi.SubItems[4].Text=ft.startEvent.GetEventId();
						}
					}
					else
					{
						ft.startEvent=null;
						lvi.SubItems[4].Text="";
					}
					SetFileType(lvi);
				}
			}
		}

		private void label7_Click(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Same toggle for the end event in column 5.
		/// </summary>
		private void button72_Click(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems!=null)
			{
				if(listView1.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView1.SelectedItems[0];
					FileType ft=(FileType)lvi.Tag;
					if(ft.endEvent==null)
					{
						EventsViewer ev=new EventsViewer(control,this);
						TreeView tn=ev.GetTree();
						tn.ImageList=control.imageList;
						control.eventGroups.LoadTree(tn,control);
						ev.ShowDialog();
						if(ev.selectedEvent!=null)
						{
							ft.endEvent=ev.selectedEvent;
							lvi.SubItems[5].Text=ft.endEvent.GetEventId();
						}
					}
					else
					{
						ft.endEvent=null;
						lvi.SubItems[5].Text="";
					}
					SetFileType(lvi);
				}
			}
		}

		/// <summary>
		/// Only a path that exists as a directory is copied into `parameter1`; an empty return path
		/// fails that check.
		/// </summary>
		private void dirbrowse_Click(object sender, System.EventArgs e)
		{		
			control.mouselock=true;
			DirBrowser d=new DirBrowser();
			d.ShowDialog();
			string file="";
			if(d.ReturnPath!="")
				file=d.ReturnPath;
			if(System.IO.Directory.Exists(file))
			{
				parameter1.Text=file;
			}
			control.mouselock=false;
		}

		/// <summary>
		/// Appends an existing directory to the trailers database paths and redraws the panel;
		/// duplicate paths are not checked.
		/// </summary>
		private void button68_Click(object sender, System.EventArgs e)
		{		
			control.mouselock=true;
			DirBrowser d=new DirBrowser();
			d.ShowDialog();
			string file="";
			if(d.ReturnPath!="")
				file=d.ReturnPath;
			if(System.IO.Directory.Exists(file))
			{
				CategoryObject co=control.GetDatabase("trailers");
				co.paths.Add(file);			
				refreshPanel();
			}
			control.mouselock=false;
		}

		private void button67_Click(object sender, System.EventArgs e)
		{
			RemovePath(listBox5,"trailers");
		}


		private void button28_Click(object sender, System.EventArgs e)
		{
			control.DeleteDatabase("trailers");		
		}

		/// <summary>
		/// Imports run on a worker thread while `importStatus` is shown modally; the import
		/// receives the dialog so it can report to it.
		/// </summary>
		private void button69_Click(object sender, System.EventArgs e)
		{
			System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(LoadTrailers));
			t.Start();
			importStatus.ShowDialog();
		}
		/// <summary>
		/// Imports from all of the trailers database's paths using the template named "trailers".
		/// </summary>
		private void LoadTrailers()
		{
			CategoryObject trailers = control.GetDatabase("trailers");
			ImportTemplate it=control.importTemplates.Get("trailers");
			DatabaseImport di=new DatabaseImport(trailers,trailers.paths,it,importStatus,control);
			di.Import(control);
		}

		private void checkBox3_CheckedChanged(object sender, System.EventArgs e)
		{
			if(checkBox3.Checked)
			{
				control.xlobbyobj.hideaudioplayer=true;
			}
			else
				control.xlobbyobj.hideaudioplayer=false;
		}

		private void listView2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Opens the selected plugin's own dialog under the mouse lock. Exceptions are only written
		/// to the console. The lock is cleared after the inner check, so it is reset even when
		/// nothing is selected.
		/// </summary>
		private void button9_Click_1(object sender, System.EventArgs e)
		{
			if(listView2.SelectedItems !=null)
			{
				if(listView2.SelectedItems.Count>0)
				{
					ListViewItem lvi=listView2.SelectedItems[0];
					XPlugin plugin=(XPlugin)lvi.Tag;
					control.mouselock=true;
					try
					{
						plugin.ShowDialog();
					}
					catch(Exception ee)
					{
						Console.WriteLine(ee.ToString());
					}
				}
				control.mouselock=false;
			}
		}

		private void button40_Click(object sender, System.EventArgs e)
		{
			if(listBox12.SelectedItem!=null)
			{
				MediaType mt=(MediaType)listBox12.SelectedItem;
				control.mediaTypes.Remove(mt);
				PopulateMediaTypes();
			}
		}

		/// <summary>
		/// Fills the editor from the selected media type; the label shows its run event id or
		/// "None".
		/// </summary>
		private void listBox12_SelectedIndexChanged_1(object sender, System.EventArgs e)
		{
			if(listBox12.SelectedItem!=null)
			{
				MediaType mt=(MediaType)listBox12.SelectedItem;
				textBox2.Text=mt.name;
				textBox6.Text=mt.extentions;
				if(mt.runEvent !=null)
					label68.Text="Event: "+mt.runEvent.GetEventId();
				else
					label68.Text="Event: None";
			}
		}

		/// <summary>
		/// Only a name change refreshes the list entry; an extensions change updates the model
		/// alone.
		/// </summary>
		private void textBox2_TextChanged(object sender, System.EventArgs e)
		{
			if(listBox12.SelectedItem!=null)
			{
				MediaType mt=(MediaType)listBox12.SelectedItem;
				mt.name=textBox2.Text;
				listBox12.Items[listBox12.SelectedIndex]=listBox12.Items[listBox12.SelectedIndex];
			}
		}

		private void textBox6_TextChanged(object sender, System.EventArgs e)
		{
			if(listBox12.SelectedItem!=null)
			{
				MediaType mt=(MediaType)listBox12.SelectedItem;
				mt.extentions=textBox6.Text;
			}
		}

		/// <summary>
		/// Toggles the run event the same way the file type event buttons do, and updates the label
		/// directly instead of rebuilding the list.
		/// </summary>
		private void button73_Click(object sender, System.EventArgs e)
		{
			if(listBox12.SelectedItem!=null)
			{
				MediaType mt=(MediaType)listBox12.SelectedItem;
				if(mt.runEvent==null)
				{
					EventsViewer ev=new EventsViewer(control,this);
					TreeView tn=ev.GetTree();
					tn.ImageList=control.imageList;
					control.eventGroups.LoadTree(tn,control);
					ev.ShowDialog();
					if(ev.selectedEvent!=null)
					{
						mt.runEvent=ev.selectedEvent;
						label68.Text="Event: "+mt.runEvent.GetEventId();
					}
				}
				else
				{
					mt.runEvent=null;
					label68.Text="Event: None";
				}
			}
		}

		/// <summary>
		/// Adds a media type named "new" with no extensions and no event, then refills the list.
		/// </summary>
		private void button74_Click(object sender, System.EventArgs e)
		{
			MediaType mt=new MediaType("new","",null);
			control.mediaTypes.Add(mt);
			PopulateMediaTypes();
		}

		/// <summary>
		/// Saves the display settings first and only then calls `StartNewQuatevio`.
		/// </summary>
		private void button75_Click(object sender, System.EventArgs e)
		{
			SaveDisplaySettings();
			control.StartNewQuatevio();		
		}

	}
}
