/*
 * Builds the partial class's event handlers for the setup form, mostly copying control values
 * straight into the shared `control.xlobbyobj` settings object or into whichever `Event`,
 * `Command`, `ImportTemplate` or `IRDevice` the user has selected. Tree nodes carry their model
 * object in `Tag`, and handlers branch on its exact runtime type name before casting. The updates
 * tab fetches an update list over HTTP, parses it into `treeView5`, and downloads a chosen entry
 * on a worker thread while a modal progress dialog blocks. A finished ZIP is unpacked and marked
 * with a ".move" file, and the restart button then launches an external updater and exits. The
 * zones tab shows client and zone status and builds synchronized zone groups.
 */
namespace rentevex
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Text.RegularExpressions;

	public partial class Setup : System.Windows.Forms.Form
	{

		/// <summary>
		/// Marks the form as needing a restart and persists display settings through `ToXML`. The
		/// resolution is saved as "WxH", but as "auto" when it equals the current screen. For
		/// example, 1024 and 768 on a 1024x768 screen store "auto". Location is saved as
		/// "left,top".
		/// </summary>
		private void SaveDisplaySettings()
		{
			restart = true;
			
			if(comboBox3.SelectedIndex >= 0)
				control.xlobbyobj.skinName = (string)comboBox3.Items[comboBox3.SelectedIndex];
			
			string currentresolution = textBox27.Text + "x" + textBox42.Text;
			Rectangle rect = control.GetScreenResolution();
			string screenres = rect.Width + "x" + rect.Height;
			if(currentresolution == screenres)
			{
				currentresolution = "auto";
			}

			control.xlobbyobj.customresolution = currentresolution;
			control.xlobbyobj.location = textBox12.Text + "," + textBox16.Text;
			control.xlobbyobj.sizeable = checkBox5.Checked;
			control.xlobbyobj.ToXML(control);
		}

		private void listBox13_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listBox13.SelectedItem != null)
			{
				control.resources.SetTheme((string)listBox13.SelectedItem);
			}
		}

		/// <summary>
		/// Adds a client "hardkey" trigger to the selected event. Its parameters are [0] the key
		/// code text and [1] the checkbox state as "True" or "False". The trigger tree in
		/// `treeView3` is then reloaded so the new command appears.
		/// </summary>
		private void button14_Click_2(object sender, System.EventArgs e)
		{
			if(treeView1.SelectedNode != null)
			{
				TreeNode tn = treeView1.SelectedNode;
				string tag = tn.Tag.GetType().ToString();
				// Compares the full type name, so only an exact `rentevex.Event` matches, not a
				// subclass.
				if (tag == "rentevex.Event")
				{
					Event eventobj = (Event)tn.Tag;
					Command cmd = new Command("client","hardkey");
					string param1 = textBox10.Text;
					string param3 = checkBox4.Checked.ToString();
					cmd.AddParameter(param1);
					cmd.AddParameter(param3);
					eventobj.AddTrigger(cmd);
					eventobj.LoadTriggerTree(treeView3, control);
				}
			}
		}

		private void button39_Click_1(object sender, System.EventArgs e)
		{
			// `label70` holds the last captured key code. While it still reads "waiting", no code
			// is copied.
			if(label70.Text != "waiting")
				textBox10.Text = label70.Text;
		}

		public void SetHardKeyCode(string val)
		{
			label70.Text = val;
		}

		/// <summary>
		/// Edits the selected hardkey command in place as the box is toggled, keeping parameter
		/// index 1 in the same "True"/"False" form that `button14_Click_2` writes.
		/// </summary>
		private void checkBox4_CheckedChanged(object sender, System.EventArgs e)
		{
			if(treeView3.SelectedNode != null)
			{
				TreeNode tn = treeView3.SelectedNode;
				if(tn.Tag != null)
				{
					string tag = tn.Tag.GetType().ToString();
					if(tag == "rentevex.Command")
					{
						Command comm = (Command)tn.Tag;
						if(comm.command == "hardkey" && comm.type == "client")
						{
							if(checkBox4.Checked)
								comm.parameters[1]="True";
							else
								comm.parameters[1]="False";							
						}
						
					}
				}
			}
		}

		private void textBox25_TextChanged(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Keeps parameter index 0 of the selected hardkey command in step with the text box on
		/// every keystroke.
		/// </summary>
		private void textBox10_TextChanged(object sender, System.EventArgs e)
		{
			if(treeView3.SelectedNode != null)
			{
				TreeNode tn = treeView3.SelectedNode;
				if(tn.Tag != null)
				{
					string tag = tn.Tag.GetType().ToString();
					if(tag == "rentevex.Command")
					{
						Command comm = (Command)tn.Tag;
						if(comm.command == "hardkey" && comm.type == "client")
						{
							comm.parameters[0]=textBox10.Text;
						}
					}
				}
			}
		}

		private void button76_Click(object sender, System.EventArgs e)
		{
		}

		private void textBox16_TextChanged(object sender, System.EventArgs e)
		{

		}

		private void textBox12_TextChanged(object sender, System.EventArgs e)
		{

		}

		private void groupBox37_Enter(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Fills the width and height boxes from a "WxH" list item. "auto" is first resolved to the
		/// current screen size, so "1280x1024" gives 1280 and 1024.
		/// </summary>
		private void listBox8_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string res = "auto";
			if(listBox8.SelectedItem != null)
			{
				res = (string)listBox8.SelectedItem;
				if(res == "auto")
				{
					Rectangle rect = control.GetScreenResolution();
					res = rect.Width + "x" + rect.Height;
				}
				string [] strArr = null;
				char[] splitter = {'x'};
				strArr = res.Split(splitter);
				// An item without an 'x' has no index 1. The exception is swallowed after the
				// width box has already been set, leaving the height unchanged.
				try
				{
					textBox27.Text = strArr[0];
					textBox42.Text = strArr[1];
				}
				catch(Exception )
				{}
			}
		}

		/// <summary>
		/// Settings are saved before anything is applied, so a parse failure below still leaves
		/// them stored. `setGdiForms` gets false when the form is sizeable.
		/// </summary>
		private void button76_Click_1(object sender, System.EventArgs e)
		{
			SaveDisplaySettings();
			try
			{
				if(checkBox5.Checked)
					control.setGdiForms(control.screenRect,false);
				else
					control.setGdiForms(control.screenRect,true);
				 
				
				int width = int.Parse(textBox27.Text);
				int height = int.Parse(textBox42.Text);		
				int left = int.Parse(textBox12.Text);
				int top = int.Parse(textBox16.Text);
				
				Rectangle rect = control.GetScreenResolution();
				// A non-positive width or height falls back to the full screen size.
				if(width<=0 || height<=0)
				{
					width = rect.Width;
					height = rect.Height;
				}
				// The typed position is an offset from the screen's origin. With a screen at X
				// 1920, a left of 10 puts the form at 1930.
				left = rect.X + left;
				top = rect.Y + top;
				
				control.setNewGdiFormsSize(new Point(left,top),new Size(width,height));
			}
			catch(Exception)
				{}			
		}

		public void SetWidthHeight(Size s)
		{
			textBox27.Text=""+s.Width;
			textBox42.Text=""+s.Height;
		}

		private void checkBox5_CheckedChanged(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Radio buttons 9 to 12 are kept mutually exclusive by hand. Unchecking the others fires
		/// their handlers, which do nothing when unchecked. Each button replaces the selected
		/// template's parameters with a single pattern string.
		/// </summary>
		private void radioButton9_CheckedChanged(object sender, System.EventArgs e)
		{
			if(radioButton9.Checked)
			{
				radioButton9.Checked = true;
				radioButton10.Checked = false;
				radioButton11.Checked = false;
				radioButton12.Checked = false;
				if(comboBox8.SelectedItem != null)
				{
					ImportTemplate importTemplate = (ImportTemplate)comboBox8.SelectedItem;
					importTemplate.parameters = new ArrayList();
					importTemplate.parameters.Add("album");
				}
			}
		}

		private void radioButton10_CheckedChanged(object sender, System.EventArgs e)
		{
			if(radioButton10.Checked)
			{
				radioButton9.Checked = false;
				radioButton10.Checked = true;
				radioButton11.Checked = false;
				radioButton12.Checked = false;
				if(comboBox8.SelectedItem != null)
				{
					ImportTemplate importTemplate = (ImportTemplate)comboBox8.SelectedItem;
					importTemplate.parameters = new ArrayList();
					importTemplate.parameters.Add("artist:album");
				}
			}
		}

		private void radioButton11_CheckedChanged(object sender, System.EventArgs e)
		{
			if(radioButton11.Checked)
			{
				radioButton9.Checked = false;
				radioButton10.Checked = false;
				radioButton11.Checked = true;
				radioButton12.Checked = false;
				if(comboBox8.SelectedItem != null)
				{
					ImportTemplate importTemplate = (ImportTemplate)comboBox8.SelectedItem;
					importTemplate.parameters = new ArrayList();
					importTemplate.parameters.Add("genre:artist:album");
				}
			}
		}

		private void button78_Click(object sender, System.EventArgs e)
		{
			LoadIRDeviceCommands();
		}

		/// <summary>
		/// Removes the selected IR command from the selected device, then reloads the list so it
		/// drops the removed entry.
		/// </summary>
		private void button77_Click(object sender, System.EventArgs e)
		{
			if(comboBox5.SelectedItem != null)
			{
				if(listBox9.SelectedItem != null)
				{
					IRCommand ircmd = (IRCommand)listBox9.SelectedItem;
					IRDevice d = (IRDevice)comboBox5.SelectedItem;
					d.irCommands.Remove(ircmd);
					LoadIRDeviceCommands();
				}
			}

		}

		/// <summary>
		/// Creates a database only when the trimmed name is non-empty and unused. Its file goes
		/// under the working directory's "databases" folder as "&lt;name&gt;.xml". The file path is
		/// set after `AddDatabase` but before `SaveRootToXML` writes it.
		/// </summary>
		private void button79_Click(object sender, System.EventArgs e)
		{
			string name = textBox43.Text.Trim();
			if(name != "")
			{
				CategoryObject c = control.GetDatabase(name);
				if(c == null)
				{
					c = new CategoryObject();
					c.dbname = name;
					c.paths = new ArrayList();
					control.AddDatabase(c);
					c.dbfile = Control.GetCurrentDirectory() + "/databases/" + c.dbname + ".xml";	
					c.SaveRootToXML();
					refreshPanel();
					label69.Text = "Database created";
				}
				else
				{
					label69.Text = "Error creating database, name in use";
				}
			}
		}

		private void checkBox6_CheckedChanged(object sender, System.EventArgs e)
		{
			if(checkBox6.Checked)
				control.xlobbyobj.popuphelp = true;
			else
				control.xlobbyobj.popuphelp = false;
		}

		private void checkBox7_CheckedChanged_1(object sender, System.EventArgs e)
		{	
			if(checkBox7.Checked)
				control.xlobbyobj.animations = true;
			else
				control.xlobbyobj.animations = false;

			
		}

		private void textBox45_TextChanged(object sender, System.EventArgs e)
		{
			if(comboBox8.SelectedItem != null)
			{
				ImportTemplate importTemplate = (ImportTemplate)comboBox8.SelectedItem;
				importTemplate.ignoremasks = textBox45.Text;
			}
		}

		/// <summary>
		/// Switches the active language and stores its name in the settings. The current form is
		/// then invalidated so it repaints with the new language.
		/// </summary>
		private void listBox14_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listBox14.SelectedItem != null)
			{
				Language lang = (Language)listBox14.SelectedItem;
				control.languages.SetCurrent(lang);
				control.xlobbyobj.language = lang.name;
				control.currentForm.Invalidate();
			}
		}

		private void radioButton12_CheckedChanged(object sender, System.EventArgs e)
		{
			if(radioButton12.Checked)
			{
				radioButton9.Checked = false;
				radioButton10.Checked = false;
				radioButton11.Checked = false;
				radioButton12.Checked = true;
				if(comboBox8.SelectedItem != null)
				{
					ImportTemplate importTemplate = (ImportTemplate)comboBox8.SelectedItem;
					importTemplate.parameters = new ArrayList();
					importTemplate.parameters.Add("directory");
				}
			}	
		}

		private void checkBox8_CheckedChanged_1(object sender, System.EventArgs e)
		{

		}

		private void button85_Click(object sender, System.EventArgs e)
		{
			string serv = textBox44.Text;
			control.ConnectToServer(serv);			
		}

		public void setStatusLabel(string status)
		{
			label15.Text = status;
		}

		/// <summary>
		/// A `Client` node shows its IP and port and hides the zone panel. A `PlayListControl` node
		/// shows the panel and fills it; its group button is visible only in synch mode.
		/// </summary>
		private void treeView4_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(treeView4.SelectedNode != null)
			{
				TreeNode tn = treeView4.SelectedNode;
				string tag = tn.Tag.GetType().ToString();
				if(tag == "rentevex.Client")
				{
					Client cli = (Client)tn.Tag;
					label85.Text = "IP: " + cli.ip + "\n" + "Port: " + cli.port + "\n";
					panel2.Hide();
				}
				else if(tag == "rentevex.PlayListControl")
				{
					if(control.synchmode)
						button90.Show();
					else
						button90.Hide();
					
					panel2.Show();					
					UpdateClientData(tn);
				}
			}
		}

		/// <summary>
		/// The zone name comes from the node's own playlist control. Playback details come from the
		/// parent client's current playlist control, which replaces `plc`.
		/// </summary>
		private void UpdateClientData(TreeNode tn)
		{
						
			PlayListControl plc = (PlayListControl)tn.Tag;
			string txt = "Zone: " + plc.classname + "\n";

			TreeNode tnp = tn.Parent;
			Client c = (Client)tn.Parent.Tag;			
			plc = c.GetCurrentPlaylistControl();
			
			string playing = plc.GetPlaying();
			if(playing != "")
			{
				// The playing item is looked up across all databases. When it is not found or
				// nothing plays, the picture is disposed and cleared.
				CategoryObject unode = control.playList.SearchAllDBS(playing);
				if(unode != null)
				{
					txt += "Playing: " + unode.display + "\n";
					txt += "         " + unode.GetArtistAlbum() + "\n";
					txt += "Status: " + plc.playList.getStatus() + "\n";
					// The image is taken from the item's parent object when it has one, otherwise
					// from the item itself.
					if(unode.parent != null)
						unode = unode.parent;
					// The previous image is disposed before being replaced, so each refresh does
					// not keep the old bitmap alive.
					if(pictureBox1.Image != null)
					{
						pictureBox1.Image.Dispose();
					}				
					pictureBox1.Image = unode.GetNormalImage(control,new Rectangle(0,0,pictureBox1.Width,pictureBox1.Height));
					pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
				}
				else
				{		
					if(pictureBox1.Image != null)
					{
						pictureBox1.Image.Dispose();
						pictureBox1.Image = null;
					}				
				}
			}
			else
			{
				if(pictureBox1.Image != null)
				{
					pictureBox1.Image.Dispose();
					pictureBox1.Image = null;
				}				
			}
			label85.Text = txt;
		}

		/// <summary>
		/// Makes the parent client's current playlist control the active one, not the object stored
		/// on the selected node.
		/// </summary>
		private void button88_Click(object sender, System.EventArgs e)
		{
			if(treeView4.SelectedNode != null)
			{
				TreeNode tn = treeView4.SelectedNode;
				string tag = tn.Tag.GetType().ToString();
				if(tag == "rentevex.PlayListControl")
				{
					PlayListControl plc = (PlayListControl)tn.Tag;

					TreeNode tnp = tn.Parent;
					Client c = (Client)tn.Parent.Tag;			
					plc = c.GetCurrentPlaylistControl();
					control.SetPlayListControl(plc);
				
				}
			}
		}

		/// <summary>
		/// Toggles synch mode. Turning it off calls `CreateNewZoneGroup`, and the add-zone button
		/// is shown only while it is on.
		/// </summary>
		private void button89_Click(object sender, System.EventArgs e)
		{
			if(control.synchmode)
			{
				control.synchmode = false;
				button89.Text = "OFF";
				button90.Hide();
				control.CreateNewZoneGroup();
			}
			else
			{
				control.synchmode = true;
				button89.Text = "ON";
				button90.Show();				
			}
		}

		/// <summary>
		/// Adds the selected zone to the new zone group, but only in synch mode and only for a
		/// `PlayListControl` node.
		/// </summary>
		private void button90_Click(object sender, System.EventArgs e)
		{
			if(control.synchmode)
			{
				if(treeView4.SelectedNode != null)
				{
					TreeNode tn = treeView4.SelectedNode;
					string tag = tn.Tag.GetType().ToString();
					if(tag == "rentevex.PlayListControl")
					{
						PlayListControl plc = (PlayListControl)tn.Tag;
						control.AddToNewZoneGroup(plc);
					}
				}
			}			
		}

		private void checkBox11_CheckedChanged(object sender, System.EventArgs e)
		{
			if(checkBox11.Checked)
				control.xlobbyobj.startInClientMode=true;
			else
				control.xlobbyobj.startInClientMode=false;
		}

		private void textBox44_TextChanged(object sender, System.EventArgs e)
		{
			control.xlobbyobj.connectServerAddress = textBox44.Text;
		}

		private void button84_Click(object sender, System.EventArgs e)
		{
			RefreshClientData();
		}
		
		/// <summary>
		/// Refreshes the detail panel only when a zone node is selected. Multizone highlighting
		/// runs in every case.
		/// </summary>
		public void RefreshClientData()
		{
						
			if(treeView4.SelectedNode != null)
			{
				TreeNode tn = treeView4.SelectedNode;
				string tag = tn.Tag.GetType().ToString();
				if(tag == "rentevex.PlayListControl")
				{
					UpdateClientData(tn);
				}
			}
			HighlightMultizones();
		}

		public void HighlightMultizones()
		{
		}

		private void button86_Click(object sender, System.EventArgs e)
		{
			control.SynchAllPlayersToCurrentPlaylist();
		}

		private void button33_Click(object sender, System.EventArgs e)
		{
			
		}

		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// The update list is fetched only while the restart button is disabled. `RestartButton`
		/// enables it after a non-plain download, so once an update is fetched the list is not
		/// reloaded.
		/// </summary>
		private void button80_Click(object sender, System.EventArgs e)
		{
			if(!button82.Enabled)
				DownloadUpdates();
		}

		/// <summary>
		/// Exposes the protected `CreateHandle` so callers can force the form's window handle to
		/// exist.
		/// </summary>
		public void CreatHand()
		{
			CreateHandle();
		}

		/// <summary>
		/// The page is reduced to the first div following "wikitext'&gt;". Paragraph tags are
		/// stripped and `FixData` is applied to tag contents before the text is parsed as XML. Any
		/// exception is swallowed, and because the tree is cleared first, it may be left partly
		/// filled.
		/// </summary>
		private void DownloadUpdates()
		{
			try
			{
				string site = "http://updates.example/Downloads/Updates";
				string html = Spider.getHtml(site,"quatevio-agent");
				html = Control.TextFromXML(html);
			
				string regex="wikitext'>(?<text>.*?)</div>";
				string wikitext = new Regex(regex,RegexOptions.Singleline).Match(html).Groups[1].ToString().Trim();
				wikitext=wikitext.Replace("<p>","");
				wikitext=wikitext.Replace("</p>","");
				wikitext=FixData(wikitext);
				wikitext = wikitext.Replace("\n","\r\n");
				System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new System.IO.StringReader(wikitext));
				reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
				// DTDs are ignored and no resolver is set, so the reader fetches no external
				// resources.
				reader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
				reader.XmlResolver = null;
				treeView5.Nodes.Clear();
				while(!reader.EOF)
				{
					if(reader.Name=="item")
					{
						// Reads child elements until the next node named "item", which is the
						// closing tag. `ReadString` takes each element's text.
						reader.Read();
						XUpdate xu = new XUpdate();
						while(reader.Name!="item")
						{
							if(reader.Name=="section")
							{
								xu.section=reader.ReadString().Trim();														
							}
							else if(reader.Name == "url")
							{
								xu.url = reader.ReadString().Trim();
							}
							else if(reader.Name == "name")
							{
								xu.name = reader.ReadString().Trim();
							}
							else if(reader.Name == "date")
							{
								xu.date = reader.ReadString().Trim();
							}
							else if(reader.Name == "info")
							{
								xu.info = reader.ReadString().Trim();
							}
							else if(reader.Name == "file")
							{
								xu.file = reader.ReadString().Trim();
							}
							reader.Read();
						}
						
						// An item with empty name, url, date and file becomes a top-level section
						// node. Sections must appear in the list before their items, because
						// `AddUpdateNode` attaches only to nodes already present.
						if(xu.name == "" && xu.url =="" && xu.date == "" && xu.file == "")
						{
							TreeNode tn = new TreeNode(xu.section);
							tn.Tag=xu;
							treeView5.Nodes.Add(tn);
						}
						else{
							xu.SetUpdate();
							AddUpdateNode(xu);
						}
					}
					reader.Read();
				}
				treeView5.ExpandAll();
			}
			catch(Exception)
			{
			}
			
		}

		/*
		 * This function loops through all the tags in the array list
		 * finds any characters between them and converts any invalid xml characters
		 * like < > & ' " to their predefined entities equivalents
		 * It finds the text section of the tags via a regular expression
		 * */
		public string FixData(string data)
		{
			// The tags escaped here include "image" but not "file".
			ArrayList atags = new ArrayList();
			atags.Add("section");
			atags.Add("url");
			atags.Add("name");
			atags.Add("image");
			atags.Add("date");
			atags.Add("info");
			for(int i=0;i<atags.Count;i++)
			{
				string tag="";
				tag+=(string)atags[i];

				string regex="<"+tag+">(?<text>.*?)</"+tag+">";
				Regex regextag = new Regex(regex,RegexOptions.Singleline);
				MatchCollection matchTags = regextag.Matches(data);
				// The pattern has one named group, so the inner loop below runs once per match,
				// with group index 1.
				for (int m=0; m<matchTags.Count; m++)
				{
					Match mt = matchTags[m];					
					if(mt.Success)
					{
						if(mt.Value.Length > 0)
						{
							//the 1st group is the whole matched text
							//check to see if we have at least 1 sub group
							if (mt.Groups.Count>1)
							{
								//move index to first sub-group and loop thru all the groups
								for (int matchIndex=1; matchIndex<mt.Groups.Count; matchIndex++)
								{
									//grab sub-group name, and associated named capture
									string groupname = regextag.GroupNameFromNumber(matchIndex);
									string capturedVal = mt.Groups[matchIndex].Value;
									
									if(capturedVal != "")
									{
										string newtext = Control.TextToXML(capturedVal);
										// `Replace` rewrites every occurrence of the captured text
										// anywhere in the data, not only inside this tag.
										data = data.Replace(capturedVal,newtext);
									}
								}
							}								
						}
					}
				}
			}
			return data;	
		}

		/// <summary>
		/// Chooses the icon: blue for a plain download, otherwise red for an available update,
		/// otherwise green. The node goes under the top-level section whose text matches
		/// `xu.section`, ignoring case.
		/// </summary>
		public void AddUpdateNode(XUpdate xu)
		{
			TreeNode tn = new TreeNode(xu.name);
			tn.Tag=xu;
			int index = control.GetIndexForImage("greenball");
			if(xu.plaindownload)
			{
				index = control.GetIndexForImage("blueball");
			}
			else if(xu.update)
			{
				index = control.GetIndexForImage("redball");
			}
			tn.ImageIndex = index;
			tn.SelectedImageIndex = index;
			bool found = false;
			TreeNode parent = null;
			for(int i=0;i<treeView5.Nodes.Count;i++)
			{
				TreeNode top = treeView5.Nodes[i];
				// The top node with this fixed name is remembered as the fallback parent. When
				// neither a matching section nor this node exists, the item is not added.
				if(top.Text.ToUpper() == "QUATEVIO")
					parent = top;
				if(top.Text.ToUpper() == xu.section.ToUpper())
				{
					found=true;
					top.Nodes.Add(tn);
					break;
				}
			}
			if(!found && parent != null)
			{
				parent.Nodes.Add(tn);
			}
		}

		/// <summary>
		/// Shows the entry assembly file's last write time in full date, short time ("f") format.
		/// </summary>
		public void SetVersion()
		{
			string ag = System.Reflection.Assembly.GetEntryAssembly().Location;
			if(System.IO.File.Exists(ag))
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(ag);
				DateTime date = fi.LastWriteTime;
				label21.Text = date.ToString("f");
			}
		}

		private void treeView5_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
		}

		/// <summary>
		/// When a download starts, `DownloadFile` returns only after the modal progress dialog
		/// closes. The icon change and enabling of the restart button therefore follow it, and they
		/// are skipped for plain downloads.
		/// </summary>
		private void button33_Click_1(object sender, System.EventArgs e)
		{
			if(treeView5.SelectedNode != null)
			{
				TreeNode tn = treeView5.SelectedNode;
				try
				{
					XUpdate xu = (XUpdate)tn.Tag;
					DownloadFile(xu);
					if(!xu.plaindownload)
					{
						int index = control.GetIndexForImage("greenball");
						tn.ImageIndex = index;
						tn.SelectedImageIndex = index;
						RestartButton();
					}
				}
				catch(Exception)
				{}
			}
		}

		public void DownloadUpdateThread()
		{
			
		}
		
		public void RestartButton()
		{
			button82.Enabled = true;
		}
		/// <summary>
		/// Starts nothing unless the URL is non-empty, the item is an update and no download is
		/// already running. `download` is cleared by completion or cancel, so only one transfer
		/// runs at a time.
		/// </summary>
		public void DownloadFile(XUpdate xu)
		{
			if(xu.url != "" && download == null && xu.update)
			{
				download = new DownloadThread();
				if(xu.url.ToUpper().StartsWith("HTTP://"))
					download.DownloadUrl = xu.url;
				else
					download.DownloadUrl = "http://" + xu.url;
				
				Uri uri = new Uri(download.DownloadUrl);
				download.xupdate=xu;
				string dirpath = Control.GetCurrentDirectory();
				dirpath+="/downloads";
				
				if(!System.IO.Directory.Exists(dirpath))
				{
					try
					{
						System.IO.Directory.CreateDirectory(dirpath);
					}
					catch(Exception)
					{}
				}
				// The local name is the URL's last path segment, so a path ending in
				// "/files/pack.zip" saves as "downloads/pack.zip". An existing file of that name
				// is deleted first.
				if(System.IO.Directory.Exists(dirpath))
				{
					string filename = uri.Segments[uri.Segments.Length-1];
					string filepath = dirpath + "/" + filename;
					if(System.IO.File.Exists(filepath))
					{
						System.IO.File.Delete(filepath);
					}
					download.filename=filepath;
				}
				// Both handlers are attached before the thread starts so no callback is missed.
				// `ShowDialog` then blocks this handler until the dialog is closed.
				download.CompleteCallback+=new DownloadCompleteHandler(DownloadCompleteCallback) ;    
				download.ProgressCallback+=new DownloadProgressHandler(DownloadProgressCallback) ;  
				System.Threading.Thread thread = new System.Threading.Thread(download.Download);
				thread.Start();	
				importStatus.ShowDialog();	
					
			}
		}

		
		
		/// <summary>
		/// A total of -1 means the size is unknown, and only a message is shown. For example,
		/// 524288 of 2097152 bytes at 65536 bytes/sec gives 0.50 MB of 2.00 MB, 25 percent, 24 sec
		/// left and 64.00 KB/Sec.
		/// </summary>
		private void DownloadProgressCallback(int bytesSoFar, int totalBytes,int bytespersec,Uri httpSite) 
		{ 
			string downloadedSoFar = bytesSoFar.ToString("#,##0"); 			
			if(totalBytes != -1)
			{
				importStatus.SetProgressBarMax(totalBytes);
				importStatus.SetProgressBarValue(bytesSoFar);
				string strFileName = httpSite.Segments[httpSite.Segments.Length-1];
				string strServerName = httpSite.Host;
				string strMessage = "Saving: " + strFileName + " from " + strServerName +"\n";
				float copiedSoFarInMB = ((float)((float)bytesSoFar / (float)1048576.0)); 
				string downloadedMB = copiedSoFarInMB.ToString("####0.00");				
				float totalFileSize = ((float)((float)totalBytes / (float)1048576.0)); 
				string totalMB = totalFileSize.ToString("####0.00");				
				float percentDownloaded = ((float)bytesSoFar / (float)totalBytes)*100;				
				string percent = percentDownloaded.ToString("###");
				float bytesleft = totalBytes - bytesSoFar;
				string bytesleftString = "????";
				// With no measured rate, the time stays "????". Otherwise the remaining seconds
				// are split into parts: 3725 seconds prints "1 hrs 2 min 5 sec". The seconds part
				// is always printed, while hours and minutes are printed only when non-zero.
				if(bytespersec != 0)
				{
					bytesleftString = "";
					int seconds = (int)bytesleft/bytespersec;
					System.TimeSpan ts = new System.TimeSpan(0,0,seconds);							
					if(ts.Hours != 0)
						bytesleftString += ts.Hours + " hrs ";
					if(ts.Minutes !=0)
						bytesleftString += ts.Minutes + " min ";
					if(ts.Seconds >= 0)
						bytesleftString += ts.Seconds + " sec";
				}
				float transferRatePerSecond = bytespersec / (float)1024.0;
				strMessage += "Estimated time left " + bytesleftString + " (" + downloadedMB + 
					" MB of " + totalMB + " MB copied)\n";				
				strMessage += "Transfer Rate:" + transferRatePerSecond.ToString("0.00")+"KB/Sec";
				importStatus.SetLabelText(strMessage);
				}
			else
			{
				string strMessage = "File Size Unknown :(";
				importStatus.SetLabelText(strMessage);				
			}
		}
		
		/// <summary>
		/// Stops and clears the download first so a new one can start. A ZIP is unpacked into
		/// "downloads/&lt;name&gt;/". Then "&lt;name&gt;.move" is rewritten to hold the section's
		/// destination directory, or left absent when that directory is empty. The progress dialog
		/// is finally allowed to close.
		/// </summary>
		private void DownloadCompleteCallback(byte[] dataDownloaded, Uri httpSite,string filepath,XUpdate xupdate) 
		{
			if(download != null)
			{
				download.Stop();
				download = null;
			}

		
			if(filepath.ToUpper().EndsWith("ZIP"))
			{
				string directoryPath = Control.GetCurrentDirectory()+ "/downloads/";
				UnzipFileTo(filepath,directoryPath);
				System.IO.FileInfo fi = new System.IO.FileInfo(filepath);
				// Replacing the extension gives the marker name, so "pack.zip" becomes
				// "pack.move".
				string movefilepath = directoryPath + fi.Name.Replace(fi.Extension,".move");
				string destinationDirectory = XUpdate.GetSectionDirectory(xupdate.section);
				if(System.IO.File.Exists(movefilepath))
					System.IO.File.Delete(movefilepath);
				if(destinationDirectory != "")
				{
					System.IO.StreamWriter sw = new System.IO.StreamWriter(movefilepath);
					sw.WriteLine(destinationDirectory);
					sw.Close();
				}
			}
			importStatus.EnableClose();
		}

		/// <summary>
		/// Extracts each file entry under "&lt;dir&gt;&lt;zip name without extension&gt;/". An
		/// already existing folder is deleted recursively, and the per-entry step recreates folders
		/// as needed.
		/// </summary>
		public void UnzipFileTo(string filename,string dir)
		{	
			ICSharpCode.SharpZipLib.Zip.ZipInputStream s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(System.IO.File.OpenRead(filename));
			System.IO.FileInfo fi = new System.IO.FileInfo(filename);
			dir = dir+ fi.Name.Replace(fi.Extension,"") + "/";
			if(!System.IO.Directory.Exists(dir))
				System.IO.Directory.CreateDirectory(dir);
			else
				System.IO.Directory.Delete(dir,true);
			
			string rootDir = System.IO.Path.GetFullPath(dir);
			ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
			while((theEntry = s.GetNextEntry()) != null) 
			{			
				string directoryname="";
				string pathname="";
				DateTime filetime=DateTime.Now;
				try
				{
					directoryname = System.IO.Path.GetDirectoryName(theEntry.Name);
					filetime=theEntry.DateTime;		
					if(directoryname!="")
						directoryname = dir+directoryname+"/";
					else
						directoryname=dir;
					// An entry whose folder resolves outside the extraction root is skipped. This
					// covers names that climb out with "..".
					string fullDir = System.IO.Path.GetFullPath(directoryname);
					if(!fullDir.StartsWith(rootDir, StringComparison.OrdinalIgnoreCase))
						continue;
					// Folder entries have an empty file name, so only file entries are written
					// below. Any failure is logged to the console and extraction moves on to the
					// next entry.
					pathname=System.IO.Path.GetFileName(theEntry.Name);					
					if(!System.IO.Directory.Exists(directoryname))
						System.IO.Directory.CreateDirectory(directoryname);
				}
				catch(Exception exc)
				{
					System.Console.WriteLine(exc.Message+" 2");
				}
				if(pathname!="")
				{
					try
					{	
						System.IO.FileStream streamWriter = System.IO.File.Create( directoryname + pathname);
						int size = 2048;
						byte[] data = new byte[2048];
						// Copies in 2048-byte chunks until `Read` returns 0. The entry's own
						// timestamp is then restored on the written file.
						while (true) 
						{
							size = s.Read(data, 0, data.Length);
							if (size > 0) 
							{
								streamWriter.Write(data, 0, size);
							} 
							else 
							{
								break;
							}
						}
						streamWriter.Close();
						System.IO.FileInfo fitime = new System.IO.FileInfo( directoryname + pathname);
						fitime.LastWriteTime=filetime;
					}
					catch(Exception exc)
					{
						System.Console.WriteLine(exc.Message+" 3");
					}
				}
			}
			s.Close();
		}

		/// <summary>
		/// Stops and clears the active download so `DownloadFile` will accept a new one.
		/// </summary>
		private void button81_Click(object sender, System.EventArgs e)
		{
			if(download != null)
			{
				download.Stop();
				download = null;
			}
		}

		/// <summary>
		/// Starts "xupdate.exe" from the working directory with "UPDATE" and exits the application.
		/// Nothing happens if the file is absent.
		/// </summary>
		private void button82_Click(object sender, System.EventArgs e)
		{
			string command_line = Control.GetCurrentDirectory() + "/xupdate.exe";
			if(System.IO.File.Exists(command_line))
			{
				string arg = "UPDATE";
				System.Diagnostics.Process.Start(command_line,arg);
			    control.exitQuatevio();
			}
		}

		private void checkBox12_CheckedChanged(object sender, System.EventArgs e)
		{
			if(treeView1.SelectedNode != null)
			{	
				Event eventobj=null;
				TreeNode tn = treeView1.SelectedNode;
				string tag2 = tn.Tag.GetType().ToString();
				if(tag2 == "rentevex.Event")
				{
					eventobj= (Event)tn.Tag;
				}
				if(eventobj != null)
				{
					if(checkBox12.Checked)
						eventobj.multithreaded = true;
					else
						eventobj.multithreaded = false;
				}
			}			
		}

		private void checkBox14_CheckedChanged(object sender, System.EventArgs e)
		{
			if(checkBox14.Checked)
				control.xlobbyobj.touchscreen = true;
			else
				control.xlobbyobj.touchscreen = false;
		}

		private void textBox46_TextChanged(object sender, System.EventArgs e)
		{
			control.xlobbyobj.username = textBox46.Text;
		}

		/// <summary>
		/// Stores only the MD5 hash returned by `Website.MD5hash`, recomputed from the whole text
		/// on every keystroke.
		/// </summary>
		private void textBox47_TextChanged(object sender, System.EventArgs e)
		{
			control.xlobbyobj.password = Website.MD5hash(textBox47.Text);
		}

		private void checkBox15_CheckedChanged(object sender, System.EventArgs e)
		{
			if(checkBox15.Checked)
				control.xlobbyobj.loadrss = true;
			else
				control.xlobbyobj.loadrss = false;
		}

		private void button83_Click(object sender, System.EventArgs e)
		{
			string serv = (string)comboBox2.SelectedItem;
			StartWebServer(serv);
		}
		
		public void SetSynchReport(string report)
		{
			textBox11.Text = report;
		}

		/// <summary>
		/// The port defaults to the TCP channel port plus one, for example 8000 gives 8001. A
		/// parseable `webserverport` such as "8080" overrides it. The outcome is shown in
		/// `label15`.
		/// </summary>
		public void StartWebServer(string serv)
		{
			try
			{
				control.xlobbyobj.startServerAddress = serv;
				int port = control.tcpchannelport + 1;
				try
				{
					port = int.Parse(control.xlobbyobj.webserverport);
				}
				catch(Exception)
				{}
				bool connected = control.StartWebServer(serv,port);
				if(connected)
					label15.Text = "Web Server: " + serv + ":" + port;
				else
					label15.Text = "Web Server: failed!!!";
			}
			catch(Exception)
			{
				label15.Text = "Web Server: failed!!!";
			}
		}

		public void WebServerStarted()
		{

		}
		private void textBox48_TextChanged(object sender, System.EventArgs e)
		{
			control.xlobbyobj.webserverpassword = textBox48.Text;
		}

		private void checkBox16_CheckedChanged(object sender, System.EventArgs e)
		{
			if(checkBox16.Checked)
				control.xlobbyobj.startWebServer = true;
			else
				control.xlobbyobj.startWebServer = false;			
		}

		private void textBox49_TextChanged(object sender, System.EventArgs e)
		{
		}

		private void textBox50_TextChanged(object sender, System.EventArgs e)
		{
		}

		private void textBox51_TextChanged(object sender, System.EventArgs e)
		{
		}

		private void textBox49_TextChanged_1(object sender, System.EventArgs e)
		{
			control.xlobbyobj.webserverport = textBox49.Text;
		}

		private void button10_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Only user-driven selections switch tabs. Programmatic selection reports
		/// `TreeViewAction.Unknown` and is ignored.
		/// </summary>
		private void treeView6_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeNode tn = e.Node;
			if(e.Action != TreeViewAction.Unknown)
				SelectTab(tn.Text);
		}

		private void checkBox17_CheckedChanged(object sender, System.EventArgs e)
		{
			if(checkBox17.Checked)
				control.xlobbyobj.nowplaying = true;
			else
				control.xlobbyobj.nowplaying = false;
		}

		/// <summary>
		/// Thumbnails are built for the database named in `listBox6` only when not running as a fat
		/// client.
		/// </summary>
		private void button10_Click_1(object sender, System.EventArgs e)
		{
			if(!control.fatclient)
			{
				string dbname = (string)listBox6.SelectedItem;
				CategoryObject c = control.GetDatabase(dbname);
				if(c != null)
				{
					c.CreateThumbails(control);
				}
			}
		}

		private void StartThumbnailCreation()
		{

		}

		private void checkBox9_CheckedChanged(object sender, System.EventArgs e)
		{
			if(checkBox9.Checked)
			{
				control.xlobbyobj.disablegui = true;

			}
			else
				control.xlobbyobj.disablegui = false;
		}
		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void Setup_Load(object sender, System.EventArgs e)
		{
		}

		private void comboBox3_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void tabPage7_Click(object sender, System.EventArgs e)
		{
		
		}

		private void groupBox39_Enter(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Sets the selected template's folder item to "id3folderignore" when checked, otherwise
		/// "ignore".
		/// </summary>
		private void checkBox18_CheckedChanged(object sender, System.EventArgs e)
		{
			if(comboBox8.SelectedItem != null)
			{
				ImportTemplate importTemplate = (ImportTemplate)comboBox8.SelectedItem;
				if(checkBox18.Checked)
					importTemplate.SetFolderItem("id3folderignore");
				else
					importTemplate.SetFolderItem("ignore");
			}
		}

		/// <summary>
		/// Fills every panel once, on the first showing, with layout suspended for the duration.
		/// `firsttime` keeps later showings from reloading.
		/// </summary>
		private void Setup_Shown(object sender, System.EventArgs e)
		{
			if(firsttime)
			{
				this.SuspendLayout();
				CurrentIRPlugin();
				PopulateTrailerFilters();
				PopulateMediaTypes();
				PopulateFileTypes();
				refreshPanel();
				PopulatePlugins();
				loadBoxes();
				findMonitors();
				findSkins();
				ReloadTree1();
				LoadCommands();
				LoadIRBoxes();
				SetVersion();
				firsttime = false;
				this.ResumeLayout();
				
			}
		}

		private void tabPage4_Click(object sender, System.EventArgs e)
		{
		
		}

		private void groupBox13_Enter(object sender, System.EventArgs e)
		{
		
		}

		private void radioButton14_CheckedChanged(object sender, System.EventArgs e)
		{

		}

		private void radioButton13_CheckedChanged(object sender, System.EventArgs e)
		{

		}

		public delegate void ClearClientDelegate();

		public delegate void UpdateClientDelegate();
	}
}
