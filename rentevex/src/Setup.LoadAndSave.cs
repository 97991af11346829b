/*
 * Fills the Setup dialog's controls from the shared settings object control.xlobbyobj and from the
 * program's folders and collections, and saves them back. loadBoxes, findSkins, findIPsThread and
 * the Load methods clear each list before refilling it, so they can run again. saveSetup copies
 * the two daemon text boxes into the settings, then has the settings and each edited collection
 * write itself out. LoadCommands turns the static paletteCommands strings into the command palette
 * tree, and HideInputs and SetInputs show only the parameter boxes, browse buttons and combo boxes
 * a chosen command takes. SetInputs never hides anything, so HideInputs must run before it for
 * each new command.
 */
namespace rentevex
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Net;
	using System.Windows.Forms;
	using XPluginSDK;

	public partial class Setup : System.Windows.Forms.Form
	{
		/// <summary>
		/// The commands Command.Run dispatches, as "type|command|input1|...|input5". An input
		/// starting with "*" gets the file browse button, "#" the folder browse button; "-" marks
		/// an input the command does not take (its value comes from the combo boxes).
		/// </summary>
		private static string[] paletteCommands = {
			"girder|send event string|Event string",
			"x10|send action|Address|Units",
			"timer|wait|Milliseconds",
			"music|start visualization", "music|play", "music|player load playlist", "music|stop",
			"music|equalizer toggle", "music|pause", "music|mute", "music|next", "music|previous",
			"music|advance track|Seconds", "music|clear playlist", "music|save playlist", "music|play audio cd",
			"music|play file|*File", "music|volume|Volume", "music|eq|Band|Percent",
			"music|zone next", "music|zone previous", "music|zone set|Zone", "music|zone synch all", "music|zone new group",
			"music|shuffle", "music|repeat", "music|shuffle album", "music|snap track", "music|track play", "music|track add",
			"music|album add", "music|album play", "music|album open", "music|playlist play", "music|playlist add",
			"music|m3u play", "music|m3u delete", "music|m3u down", "music|m3u up",
			"video playlist|play random trailer from path|#Folder|Extensions",
			"video playlist|play random trailer from db|Database|Category",
			"video playlist|play trailer|*File", "video playlist|play video", "video playlist|new playlist",
			"video playlist|toggle trailers",
			"category|load http covers|Category", "category|save db to xml|Category",
			"category|set sort order|Category|Sort order", "category|variable set|Category|Variable|Value",
			"category|variable unset|Category|Variable", "category|columns increase|Category",
			"category|columns decrease|Category", "category|next page|Category", "category|previous page|Category",
			"category|next item|Category", "category|previous item|Category", "category|back|Category",
			"category|update status|Category", "category|custom search|Category|Property|Value",
			"category|slideshow shuffle|Category", "category|slideshow delay|Seconds", "category|slideshow|Category",
			"category|execute|Category", "category|play all|Category", "category|add all|Category",
			"category|reset|Category", "category|play|Category", "category|add|Category", "category|refresh|Category",
			"category|set database|Category|Database|Playlist type|Columns|Ratio",
			"os|master volume set|Percent", "os|master volume adjust|Step", "os|shutdown pc", "os|reboot pc",
			"os|rename|Category", "os|kill process|Process", "os|delete|Category",
			"os|show window|Class name|Title", "os|hide window|Class name|Title",
			"os|execute file|*File|Arguments|Working folder|Window style",
			"os|execute file on client|File|Arguments|Working folder|Window style",
			"os|send message|Class name|Title|Message|wParam|lParam", "os|eject|Drive",
			"ir|command", "ir|send number|-|Number",
			"web browser|back", "web browser|forward", "web browser|stop", "web browser|refresh", "web browser|home",
			"web browser|goto url|URL", "web browser|refresh all browsers|URL",
			"plugin|command|-|-|Parameter",
			"quatevio|back", "quatevio|back combo", "quatevio|back category then screen", "quatevio|set skin theme|Theme",
			"quatevio|button state set|Button|State", "quatevio|button state next|Button",
			"quatevio|button state prev|Button", "quatevio|set input text|Text", "quatevio|refresh image library",
			"quatevio|button set text|Button|Text", "quatevio|button next page|Button",
			"quatevio|button prev page|Button", "quatevio|play sound resource|Sound",
			"quatevio|spider set|Category|Spiders", "quatevio|spider search", "quatevio|spider save",
			"quatevio|spider save info", "quatevio|button show|Button", "quatevio|button hide|Button",
			"quatevio|button select|Button", "quatevio|popup help", "quatevio|exit", "quatevio|exit client",
			"quatevio|minimize client", "quatevio|maximize", "quatevio|minimize", "quatevio|bring to front",
			"quatevio|send to back", "quatevio|continue start event|Parameter", "quatevio|refresh http images",
			"quatevio|hide mouse", "quatevio|mimic", "quatevio|save to variable|Name|Variable",
			"quatevio|goto screen|Screen|Password", "quatevio|setup", "quatevio|skin editor", "quatevio|clear cache",
			"quatevio|close overlay", "quatevio|close global overlay", "quatevio|show overlay new layer|Screen",
			"quatevio|show overlay|Screen", "quatevio|show global overlay|Screen",
			"quatevio|show abc overlay|Screen|Category", "quatevio|set filter again|Category|Filter",
			"quatevio|set filter|Category|Filter|Next screen",
			"epg|set listing|Channel", "epg|refresh|Channel",
			"navigation|left", "navigation|right", "navigation|up", "navigation|down", "navigation|enter"
		};

		/// <summary>
		/// Items for listBox8; "auto" is how an empty customresolution is shown, and every other
		/// entry is a width and height joined by 'x'.
		/// </summary>
		private static string[] resolutions = {"auto","640x480","800x600","1024x768","1280x720","1280x1024","1366x768","1440x900","1600x1200","1920x1080"};

		/// <summary>
		/// Saves the settings and the lists edited on the pages of this dialog.
		/// </summary>
		private void saveSetup()
		{
			// Only these two fields are copied here; the other options reach xlobbyobj through
			// their controls' handlers, so they are already in place when ToXML writes the
			// settings out.
			control.xlobbyobj.deamonlocation = textBox7.Text;
			control.xlobbyobj.deamondrive = textBox8.Text;
			control.xlobbyobj.ToXML(control);
			control.fileTypes.ToXML();
			control.mediaTypes.ToXML();
			control.trailerFilters.ToXML();
			control.importTemplates.SaveTemplates();
			control.ir.SaveChanges();
		}

		/// <summary>
		/// Fills the option controls from the settings object. Their handlers write the same
		/// values back; the password box's handler is held off, as it would hash the stored hash
		/// again.
		/// </summary>
		private void loadBoxes()
		{
			QuateVio q = control.xlobbyobj;
			checkBox1.Checked = q.loadhttpimages;
			checkBox3.Checked = q.hideaudioplayer;
			checkBox5.Checked = q.sizeable;
			checkBox6.Checked = q.popuphelp;
			checkBox7.Checked = q.animations;
			checkBox8.Checked = q.startInServerMode;
			checkBox9.Checked = q.disablegui;
			checkBox10.Checked = q.playButtonSounds;
			checkBox11.Checked = q.startInClientMode;
			checkBox13.Checked = q.increasesmallerresolution;
			checkBox14.Checked = q.touchscreen;
			checkBox15.Checked = q.loadrss;
			checkBox16.Checked = q.startWebServer;
			checkBox17.Checked = q.nowplaying;
			textBox7.Text = q.deamonlocation;
			textBox8.Text = q.deamondrive;
			textBox13.Text = "" + q.slideShowSpeed;
			textBox44.Text = q.connectServerAddress;
			textBox46.Text = q.username;
			textBox47.TextChanged -= new EventHandler(this.textBox47_TextChanged);
			textBox47.Text = q.password;
			textBox47.TextChanged += new EventHandler(this.textBox47_TextChanged);
			textBox48.Text = q.webserverpassword;
			textBox49.Text = q.webserverport;

			// location is stored as "x,y": "100,200" shows 100 and 200, while an empty string or
			// any text that does not split into exactly two parts shows 0 and 0; the parts are not
			// checked to be numbers.
			string[] loc = q.location.Split(',');
			if (loc.Length == 2)
			{
				textBox12.Text = loc[0];
				textBox16.Text = loc[1];
			}
			else
			{
				textBox12.Text = "0";
				textBox16.Text = "0";
			}

			listBox8.Items.Clear();
			listBox8.Items.AddRange(resolutions);
			string res = q.customresolution;
			// An empty customresolution means auto, which is the first list entry.
			if (res == "") res = "auto";
			// Selecting a listed resolution fills the width and height boxes through its handler.
			if (listBox8.Items.Contains(res)) listBox8.SelectedItem = res;
			else
			{
				// For a resolution missing from the list, e.g. "1280x800", the boxes get 1280 and
				// 800 and no list item is selected; text without exactly one 'x' leaves both boxes
				// as they were.
				string[] wh = res.Split('x');
				if (wh.Length == 2)
				{
					textBox27.Text = wh[0];
					textBox42.Text = wh[1];
				}
			}

			// The current language was set at start; its handler would only set it again.
			listBox14.SelectedIndexChanged -= new EventHandler(this.listBox14_SelectedIndexChanged);
			// Clearing and refilling run while the handler is detached, so neither the clear nor
			// the selection below calls it.
			listBox14.Items.Clear();
			for (int i=0;i<control.languages.languages.Count;i++)
			{
				// Items are the Language objects themselves; the list shows their ToString, which
				// is the name.
				Language lang = (Language)control.languages.languages[i];
				listBox14.Items.Add(lang);
				// The match is exact and case-sensitive, unlike Languages.GetLanguage; when no
				// name matches, nothing is selected.
				if (lang.name == q.language) listBox14.SelectedItem = lang;
			}
			listBox14.SelectedIndexChanged += new EventHandler(this.listBox14_SelectedIndexChanged);

			comboBox4.Items.Clear();
			for (int i=0;i<control.ir.plugins.Count;i++)
			{
				comboBox4.Items.Add(control.ir.plugins[i]);
			}
			CurrentIRPlugin();
			LoadIRDevices();
			LoadTemplates();
		}

		private void findSkins()
		{
			comboBox3.Items.Clear();
			// Every subfolder of skins counts as a skin; its contents are not checked here.
			string dir = Control.GetCurrentDirectory() + "/skins";
			if (Directory.Exists(dir))
			{
				string[] dirs = Directory.GetDirectories(dir);
				// Sorting the full paths orders the skins by folder name, as they all share one
				// parent.
				Array.Sort(dirs);
				for (int i=0;i<dirs.Length;i++)
				{
					string name = new DirectoryInfo(dirs[i]).Name;
					comboBox3.Items.Add(name);
					// Count - 1 is the item just added, so the skin whose folder name equals
					// skinName exactly is selected.
					if (name == control.xlobbyobj.skinName) comboBox3.SelectedIndex = comboBox3.Items.Count - 1;
				}
			}
		}

		/// <summary>
		/// Lists the addresses StartServer accepts. Runs from the constructor, before the window
		/// handle exists, so the box is filled directly.
		/// </summary>
		private void findIPsThread()
		{
			comboBox2.Items.Clear();
			try
			{
				// Any lookup failure leaves the list empty, and the selection step below then has
				// nothing to select.
				IPAddress[] ips = Dns.Resolve(Dns.GetHostName()).AddressList;
				for (int i=0;i<ips.Length;i++)
				{
					comboBox2.Items.Add(ips[i].ToString());
				}
			}
			catch (Exception)
			{}
			// The saved server address is selected if the host still has it; otherwise the first
			// address found is, and nothing is when the list is empty.
			if (comboBox2.Items.Contains(control.xlobbyobj.startServerAddress))
				comboBox2.SelectedItem = control.xlobbyobj.startServerAddress;
			else if (comboBox2.Items.Count > 0)
				comboBox2.SelectedIndex = 0;
		}

		/// <summary>
		/// Fills the command palette (treeView2), one node per type and command.
		/// </summary>
		private void LoadCommands()
		{
			treeView2.Nodes.Clear();
			TreeCommands tcs = new TreeCommands();
			for (int i=0;i<paletteCommands.Length;i++)
			{
				// For example "os|execute file|*File|Arguments|Working folder|Window style" gives
				// type "os", name "execute file", labels File, Arguments, Working folder and
				// Window style with the file browse flag set, and a null fifth label.
				string[] f = paletteCommands[i].Split('|');
				// A slot left null means the command has no such input, so SetInputs keeps its box
				// hidden; "-" keeps a slot null, so "ir|send number|-|Number" shows only the
				// second box.
				string[] t = new string[5];
				bool browse = false;
				bool folder = false;
				for (int j=2;j<f.Length;j++)
				{
					string s = f[j];
					// The flags belong to the whole command, not to the input that carried the
					// marker.
					if (s.StartsWith("*")) { browse = true; s = s.Substring(1); }
					if (s.StartsWith("#")) { folder = true; s = s.Substring(1); }
					// No entry has more than five inputs; a sixth would index past t.
					if (s != "-") t[j-2] = s;
				}
				TreeCommand tc = new TreeCommand(f[0], f[1], t[0], t[1], t[2], t[3], t[4]);
				tc.browse1 = browse;
				tc.dirbrowse = folder;
				// ir and plugin commands take the device or plugin from comboBox10 and, for
				// "command", the command from comboBox11 (see CreateCommand).
				if (tc.type == "ir" || tc.type == "plugin")
				{
					tc.combo1 = true;
					tc.combo2 = tc.name == "command";
				}
				tcs.AddTreeCommand(tc, control);
			}
			tcs.LoadTree(treeView2, control);
		}

		private void HideInputs()
		{
			// Labels and boxes are paired by position, slot i showing parameter i+1 and its label.
			Label[] labels = {parameter1Label, parameter2Label, parameter3Label, parameter4Label, parameter5Label};
			TextBox[] boxes = {parameter1, parameter2, parameter3, parameter4, parameter5};
			for (int i=0;i<5;i++)
			{
				labels[i].Hide();
				boxes[i].Hide();
			}
			browse1.Hide();
			dirbrowse.Hide();
			label45.Hide();
			comboBox10.Hide();
			label47.Hide();
			comboBox11.Hide();
		}

		/// <summary>
		/// Shows the inputs the palette command takes, each with its label.
		/// </summary>
		private void SetInputs(TreeCommand tc)
		{
			Label[] labels = {parameter1Label, parameter2Label, parameter3Label, parameter4Label, parameter5Label};
			TextBox[] boxes = {parameter1, parameter2, parameter3, parameter4, parameter5};
			string[] texts = {tc.text1, tc.text2, tc.text3, tc.text4, tc.text5};
			for (int i=0;i<5;i++)
			{
				// A null text means the command has no such input, so its label and box stay as
				// HideInputs left them.
				if (texts[i] != null)
				{
					labels[i].Text = texts[i];
					labels[i].Show();
					boxes[i].Show();
				}
			}
			if (tc.browse1) browse1.Show();
			if (tc.dirbrowse) dirbrowse.Show();
			if (tc.combo1)
			{
				// Both combo boxes are emptied for each command; comboBox11 gets no items here.
				comboBox10.Items.Clear();
				comboBox11.Items.Clear();
				if (tc.type == "ir")
				{
					label45.Text = "Device";
					// The ir list holds the device objects themselves, while the plugin list holds
					// only each plugin's name.
					for (int i=0;i<control.ir.irdevices.Count;i++)
						comboBox10.Items.Add(control.ir.irdevices[i]);
				}
				else if (tc.type == "plugin")
				{
					label45.Text = "Plugin";
					// Each entry of control.plugins.plugins is cast to XPlugin, so any other
					// object there throws InvalidCastException.
					for (int i=0;i<control.plugins.plugins.Count;i++)
						comboBox10.Items.Add(((XPlugin)control.plugins.plugins[i]).GetName());
				}
				label45.Show();
				comboBox10.Show();
			}
			if (tc.combo2)
			{
				label47.Show();
				comboBox11.Show();
			}
		}

		private void LoadIRDevices()
		{
			comboBox5.Items.Clear();
			for (int i = 0; i < control.ir.irdevices.Count; i++)
			{
				comboBox5.Items.Add(control.ir.irdevices[i]);
			}
		}

		private void LoadIRDeviceCommands()
		{
			// Calls the device box's selection handler directly, refilling the commands as if the
			// user had picked the current device again.
			comboBox5_SelectedIndexChanged(comboBox5, EventArgs.Empty);
		}

		private void LoadTemplates()
		{
			comboBox8.Items.Clear();
			for (int i = 0; i < control.importTemplates.importTemplates.Count; i++)
			{
				comboBox8.Items.Add(control.importTemplates.importTemplates[i]);
			}
		}

		/// <summary>
		/// Shows IR plugin status; called from the IR listener thread.
		/// </summary>
		public void SetLabel23(string text)
		{
			// Off the UI thread this queues the same call with the same text on label23's thread
			// and returns at once; that queued run takes the else branch. BeginInvoke needs the
			// label's handle to exist.
			if (label23.InvokeRequired)
				label23.BeginInvoke(new Control.myMethodDelegate(SetLabel23), new object[] {text});
			else
				label23.Text = text;
		}
	}
}
