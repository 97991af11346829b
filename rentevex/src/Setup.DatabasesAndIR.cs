/*
 * Setup window logic that edits the shared control object's media databases, the start of the
 * remote server, monitor choice, picture cache thumbnails, external audio players and infrared
 * remote commands. Most handlers change the model held by control and then call refreshPanel or
 * LoadDatabases, which rebuild the list boxes from that model, so the boxes are views and not the
 * source of truth. Long imports and infrared learning run on worker threads while the UI shows a
 * modal status dialog or a learn panel. Cross-thread client list updates are marshalled back
 * through BeginInvoke.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;
using System.Threading;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Security.Principal;
using XPluginSDK;
namespace rentevex
{
	public partial class Setup : System.Windows.Forms.Form
	{
		#region Class members
		protected override void DefWndProc(ref System.Windows.Forms.Message m)
		{
			// Every window message is passed to control before the default processing; while
			// control is still null, only the base class handles messages.
			if (control != null)
				control.WndProcTrigger(m);
			base.DefWndProc(ref m);
		}
		
		private void refreshPanel()
		{
			//music dbpath
			CategoryObject menuorigin = control.GetDatabase("music");
			if (menuorigin != null)
			{
				// A list box is cleared only when its database and its path list both exist, so a
				// missing database leaves the box's earlier entries in place.
				if (menuorigin.paths != null)
				{
					listBox2.Items.Clear();
					for (int i=0;i<menuorigin.paths.Count;i++)
					{

						listBox2.Items.Add((string)menuorigin.paths[i]);
					}
				}
			}
			//movie dbpath
			menuorigin = control.GetDatabase("movies");
			if (menuorigin != null)
			{
				if (menuorigin.paths != null)
				{
					listBox3.Items.Clear();
					for (int i=0;i<menuorigin.paths.Count;i++)
					{

						listBox3.Items.Add((string)menuorigin.paths[i]);
					}
				}
			}
			//picture dbpath
			menuorigin = control.GetDatabase("pictures");
			if (menuorigin != null)
			{
				if (menuorigin.paths != null)
				{
					listBox4.Items.Clear();
					for (int i=0;i<menuorigin.paths.Count;i++)
					{

						listBox4.Items.Add((string)menuorigin.paths[i]);
					}
				}
			}
			//trailer dbpath
			menuorigin = control.GetDatabase("trailers");
			if (menuorigin != null)
			{
				if (menuorigin.paths != null)
				{
					listBox5.Items.Clear();
					for (int i=0;i<menuorigin.paths.Count;i++)
					{

						listBox5.Items.Add((string)menuorigin.paths[i]);
					}
				}
			}
			// The database name lists are rebuilt after the four path lists, and the audio player
			// list is rebuilt last.
			LoadDatabases();

			listBox7.Items.Clear();
			//audio player paths
			ArrayList paths = control.xlobbyobj.audioplayers;
			if (paths != null)
			{
				for (int i=0;i<paths.Count;i++)
				{
					string path = (string)paths[i];
					listBox7.Items.Add(path);
				}
			}

		}

		public void LoadDatabases()
		{
			// The current selections are saved as strings and restored by value after the refill,
			// so they survive as long as the same database name is still present.
			string savevalue = "";
			if (comboBox7.SelectedItem != null) savevalue = (string)comboBox7.SelectedItem;
			string savevaluefromlistbox = "";
			if (listBox6.SelectedItem != null) savevaluefromlistbox = (string)listBox6.SelectedItem;
			listBox6.Items.Clear();
			comboBox7.Items.Clear();
			for (int i=0;i<control.databases.Count;i++)
			{
				CategoryObject tmp = (CategoryObject)control.databases[i];
				// The m3uplaylists database is kept out of both lists, so it can't be selected
				// here for editing or deletion.
				if (tmp.dbname=="m3uplaylists") continue;
				listBox6.Items.Add(tmp.dbname);
				comboBox7.Items.Add(tmp.dbname);
			}
			if (savevalue != "") comboBox7.SelectedItem=savevalue;
			if (savevaluefromlistbox != "") listBox6.SelectedItem=savevaluefromlistbox;
		}
		

		private void button2_Click(object sender, System.EventArgs e)
		{
			this.Hide();
		}

		private void button6_Click(object sender, System.EventArgs e)
		{
			RemovePath(listBox2,"music");
		}



		private void button1_Click(object sender, System.EventArgs e)
		{
			// The import is started before ShowDialog because ShowDialog blocks this handler until
			// the status dialog closes; the worker thread is given the same dialog.
			Thread thread=new Thread(new ThreadStart(startFileScan));
			thread.Start();
			
			importStatus.ShowDialog();
		}

		private void startFileScan()
		{
			CategoryObject menuorigin = control.GetDatabase("music");
			ImportTemplate it = control.importTemplates.Get("music");
			// The path list of the music database is handed over as it stands, so folders added or
			// removed in this window take effect on the next import.
			DatabaseImport dbimport = new DatabaseImport(menuorigin,menuorigin.paths,it,importStatus,control);
			dbimport.Import(control);
		}



		private void button7_Click(object sender, System.EventArgs e)
		{
			RemovePath(listBox3,"movies");
		}



		private void progressBar1_Click(object sender, System.EventArgs e)
		{
	
		}

		private void button8_Click_1(object sender, System.EventArgs e)
		{
			string server = (string)comboBox2.SelectedItem;
			StartServer(server);
		}

		public void UpdateClientListInvoke()
		{
			// Reading Handle creates the window handle if it does not yet exist, which BeginInvoke
			// needs. The update then runs on the UI thread, so other threads may call this method.
			if(this != null && this.Handle != IntPtr.Zero)
			{
				UpdateClientDelegate ucd = new UpdateClientDelegate(UpdateClientList);
				this.BeginInvoke(ucd);
			}
			
		}

		public void ClearClientInvoke()
		{
			if(this != null && this.Handle != IntPtr.Zero)
			{
				ClearClientDelegate ucd = new ClearClientDelegate(ClearClientList);
				this.BeginInvoke(ucd);
			}
			
		}

		public void ClearClientList()
		{
			treeView4.Nodes.Clear();
		}

		private void UpdateClientList()
		{
			if (control.masterObject!=null)
			{
				treeView4.Nodes.Clear();
				int i = 0;
				// A while loop with a manual index is used so that a client entry whose cast or
				// zone read throws is skipped by the empty catch and the loop still moves on.
				while (i<control.masterObject.clients.Count)
				{
					try{
						Client c = (Client)control.masterObject.clients[i];
						string name = c.name;
						TreeNode tmp = new TreeNode(name);
						// Each node's Tag holds the Client or PlayListControl object itself, so
						// code that handles a selection in the tree gets the live object and not
						// just its name.
						tmp.Tag=c;
						for (int j=0;j<c.zones.Count;j++)
						{
							PlayListControl zone = (PlayListControl)c.zones[j];
							TreeNode tmp2 = new TreeNode(zone.classname);
							tmp2.Tag=zone;
							tmp.Nodes.Add(tmp2);
						}
						treeView4.Nodes.Add(tmp);
					}
					catch(Exception)
					{}
					i++;
				}
				// Once the tree is rebuilt, the master object is asked to update its zones.
				control.masterObject.UpdateZones();
			}
		}

		public void StartServer(string server)
		{
			try{
				if (server != "")
				{
					//validate server
					bool validated = false;
					string fallback = "";

					// The requested server address is checked against this machine's own resolved
					// addresses; an address that does not match is replaced by the first local
					// address, so the server always binds to something the host owns.
					IPHostEntry IPHost = Dns.Resolve(Dns.GetHostName());
					
					//return all ip
					IPAddress[] ip  = IPHost.AddressList;
					//check
					for(int i=0; i<ip.Length; i++)
					{
						IPAddress ipa = ip[i];
						if (fallback == "")
							fallback = ipa.ToString();
						if (server == (ipa.ToString()))
							validated = true;
					}

					if (!validated && fallback != "") server = fallback;
					// The serverstarted flag makes the server start only once per run, and a fat
					// client never starts one.
					if (!control.serverstarted && !control.fatclient)
					{
						control.serverstarted = true;
						MasterObject m = new MasterObject(control);
						// The master object is published for remoting under the fixed URI
						// masterobject, so clients must use that name to reach it.
						RemotingServices.Marshal(m,"masterobject");
						control.masterObject = m;

						//add self as client and all my zones
						Client c = new Client(Dns.GetHostName(),"PC",control);
						c.server = true;
						for(int i=0;i<control.playlists.Count;i++)
						{
							PlayList playl = (PlayList)control.playlists[i];
							c.AddZone(playl.playListControl);
						}
						string url = "tcp://"+c.ip+":"+control.tcpchannelport+"/" + c.name;
						c.url = url;
						RemotingServices.Marshal(c,c.name);
						control.masterObject=m;
						m.AddClient(url);
								

						control.xlobbyobj.startServerAddress = server;
						control.socketServer = new SocketServer(control);
						control.socketServer.userip = server;
						// The socket server listens on its own thread so the setup window stays
						// responsive; any exception in this method is shown in the status label
						// instead of being thrown.
						control.clientListener = new Thread(new ThreadStart(control.socketServer.ListenForClients));
						control.clientListener.Start();
					}
				}
			}
			catch(Exception sx)
			{
				this.setStatusLabel(sx.ToString());
			}
		}


		public void SetLabel15(string text)
		{
			label15.Text = text;
		}

		private void button9_Click(object sender, System.EventArgs e)
		{
		}

		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
		}

		private void findMonitors()
		{
			Screen[] screens = Screen.AllScreens;
			comboBox1.Items.Clear();
			for(int i = 0; i < screens.Length; i++)
			{
				// The combo box holds screen indexes, not names, so SelectedIndex and the stored
				// monitor number mean the same thing.
				comboBox1.Items.Add(i);

			}
			// A saved monitor number that is no longer below the screen count (for example 2 when
			// only two screens exist) leaves the combo box with no selection.
			if (control.xlobbyobj.monitor < comboBox1.Items.Count)
			{
				comboBox1.SelectedIndex = control.xlobbyobj.monitor;
			}
		}

		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Screen[] screens = Screen.AllScreens;
			int selected = comboBox1.SelectedIndex;
			Screen s = screens[selected];
			label4.Text = s.DeviceName;
			label5.Text = s.Bounds.Width + ":" + s.Bounds.Height;
		}

		private void button12_Click(object sender, System.EventArgs e)
		{
			if (comboBox1.SelectedIndex < 0) return;
			Screen[] screens = Screen.AllScreens;
			Screen s = screens[comboBox1.SelectedIndex];
			
			// The chosen monitor is written to the settings XML before the restart, so the
			// restarted instance reads the new value.
			control.xlobbyobj.monitor = comboBox1.SelectedIndex;
			control.xlobbyobj.ToXML(control);
			control.StartNewQuatevio();
			
		}


		private void button14_Click(object sender, System.EventArgs e)
		{
			saveSetup();
		}

		
		private void textBox_TextChanged(object sender, System.EventArgs e)
		{
			TextBox tbox = (TextBox)sender;
			// The box turns green when the text names an existing file and red otherwise, and it
			// is checked again on every keystroke.
			if (File.Exists(tbox.Text)) tbox.BackColor=Color.LawnGreen; else tbox.BackColor=Color.LightCoral;			
		}

		private void textBox_TextChangedFolder(object sender, System.EventArgs e)
		{
			TextBox tbox = (TextBox)sender;
			if (Directory.Exists(tbox.Text)) tbox.BackColor=Color.LawnGreen; else tbox.BackColor=Color.LightCoral;			
		}

		private void button15_Click(object sender, System.EventArgs e)
		{
			Thread thread=new Thread(new ThreadStart(LoadDVDs));
			thread.Start();
			importStatus.ShowDialog();
			
		}

		private void LoadDVDs()
		{
			CategoryObject menuorigin = control.GetDatabase("movies");
			ImportTemplate it = control.importTemplates.Get("movies");
			DatabaseImport dbimport = new DatabaseImport(menuorigin,menuorigin.paths,it,importStatus,control);
			dbimport.Import(control);
		}

		public string FixTitleold(string title)
		{
			// Articles are matched with a trailing space and in the listed spellings only. For
			// example, "The Matrix" becomes "Matrix,The " and then "Matrix,The" after the final
			// Trim.
			string[] replacers = new[] { "The ","the ","THE ","A ","a ","AN ","An ","an "}; 
			foreach(string fix in replacers)
			{
				if(title.StartsWith(fix))
				{
					title = title.Replace(fix,"");
					title = title + "," + fix;
					title.Trim();
					break;
				}
			}
			title = title.Trim();
			return title;
		}

		private bool IsProfilerDVD(CategoryObject co)
		{
			bool retval = false;
			// A category counts as a profiler DVD only when its "id" string setting is non-empty.
			if (co.GetStringSetting("id") != "")
				retval = true;
			return retval;
		}

		private void textBox_TextChangedDriveLetter(object sender, System.EventArgs e)
		{
			TextBox tbox = (TextBox)sender;
			// Green means exactly two characters ending in a colon; any other length turns the box
			// red.
			if (tbox.Text.Length == 2)
			{
				if (tbox.Text.EndsWith(":"))
					tbox.BackColor=Color.LawnGreen; 
			}
		
			else tbox.BackColor=Color.LightCoral;
		}

		private void button7_Click_1(object sender, System.EventArgs e)
		{
			RemovePath(listBox3,"movies");
		}
		
		private void RemovePath(ListBox box,string dbname)
		{
			// Nothing happens without a selection; otherwise the selected string is removed by
			// value from the database's path list and all boxes are rebuilt from the model.
			if (box.SelectedIndex <0 ) return;
			CategoryObject menuorigin = control.GetDatabase(dbname);
			if (menuorigin != null)
			{
				menuorigin.paths.Remove(box.SelectedItem);
				refreshPanel();
			}
		}

		/// <summary>
		/// Appends, and does not replace, the contents of the matching path list box to the
		/// caller's list; an unknown database name adds nothing.
		/// </summary>
		public void SetDBPaths(string dbname,ArrayList paths)
		{

			if (dbname == "music")
			{
				for (int i=0;i<listBox2.Items.Count;i++)
				{
				
					paths.Add((string)this.listBox2.Items[i]);
				}
			}
			else if (dbname == "movies")
			{
				for (int i=0;i<listBox3.Items.Count;i++)
				{
				
					paths.Add((string)this.listBox3.Items[i]);
				}
			}
			else if (dbname == "pictures")
			{
				for (int i=0;i<listBox4.Items.Count;i++)
				{
				
					paths.Add((string)this.listBox4.Items[i]);
				}
			}
			else if (dbname == "trailers")
			{
				for (int i=0;i<listBox5.Items.Count;i++)
				{
				
					paths.Add((string)this.listBox5.Items[i]);
				}
			}
		}


		private void button11_Click(object sender, System.EventArgs e)
		{

		}



		private void closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is cancelled and the form is only hidden, so the same Setup instance can be
			// shown again; settings are saved through CloseSetup.
			e.Cancel = true;
			this.CloseSetup();
		}

		public void CloseSetup()
		{
			this.Hide();
			saveSetup();

			// With animations turned on they are stopped and started again so the current form
			// picks up changed settings; with them turned off they are only stopped.
			if (control.xlobbyobj.animations)
			{
				control.currentForm.stopAnimations();
				control.currentForm.startAnimations();
			}
			else control.currentForm.stopAnimations();
			// The restart flag decides whether a new instance starts after the setup closes.
			if (restart)
			{
				control.StartNewQuatevio();
			}

		}

		private void button18_Click(object sender, System.EventArgs e)
		{
			// mouselock is set for as long as the modal dialog is open and cleared afterwards,
			// whether or not a file was chosen.
			control.mouselock = true;
			OpenFileDialog openFile = new OpenFileDialog();
			openFile.Title="Select File";
			openFile.InitialDirectory = "c:\\" ;
			openFile.Filter = "All files (*.*)|*.*|All files (*.*)|*.*";
			// FilterIndex is one-based, so 2 picks the second of the two identical filter entries.
			openFile.FilterIndex = 2 ;
			openFile.RestoreDirectory = true ;

			if(openFile.ShowDialog() == DialogResult.OK)
			{
				textBox7.Text = openFile.FileName;
			}
			control.mouselock = false;
		}




		private void button21_Click(object sender, System.EventArgs e)
		{
			control.mouselock = true;
			DirBrowser selectDir = new DirBrowser();
			selectDir.ShowDialog();
			string tmp = "";
			// A cancelled browse leaves tmp empty; Directory.Exists returns false for an empty
			// string, so nothing is added.
			if (selectDir.ReturnPath != "")
				tmp = selectDir.ReturnPath;
			if (Directory.Exists(tmp))
			{
				CategoryObject menuorigin = control.GetDatabase("music");
				menuorigin.paths.Add(tmp);
				refreshPanel();
			}
			control.mouselock = false;
		}

		private void button22_Click(object sender, System.EventArgs e)
		{
			control.mouselock = true;
			DirBrowser selectDir = new DirBrowser();
			selectDir.ShowDialog();
			string tmp = "";
			if (selectDir.ReturnPath != "")
				tmp = selectDir.ReturnPath;
			if (Directory.Exists(tmp))
			{
				CategoryObject menuorigin = control.GetDatabase("movies");
				menuorigin.paths.Add(tmp);
				refreshPanel();
			}
			control.mouselock = false;
		}

		private void button19_Click(object sender, System.EventArgs e)
		{
		}

		private void button20_Click(object sender, System.EventArgs e)
		{
		}

		private void checkBox1_CheckedChanged_1(object sender, System.EventArgs e)
		{
			// Each of these check boxes only sets its flag in the settings object; nothing is
			// written to disk until the setup is saved.
			if (checkBox1.Checked) control.xlobbyobj.loadhttpimages = true;
			else control.xlobbyobj.loadhttpimages = false;
		}

		private void activated(object sender, System.EventArgs e)
		{
			UpdateMemory();
		}

		private void deactivated(object sender, System.EventArgs e)
		{
		}

		public void UpdateMemory()
		{
			// GC.GetTotalMemory(false) returns the managed heap size in bytes without forcing a
			// collection. For example, 5,242,880 bytes becomes 5120 after the division and is
			// shown as "5120  KB".
			long mem = GC.GetTotalMemory(false);
			mem = mem / 1024;
			label87.Text=((int)mem)+"  KB";
		}

		public void RefreshThemes()
		{
			listBox13.Items.Clear();
			for (int i=0;i<control.resources.themes.Count;i++)
			{
				listBox13.Items.Add(control.resources.themes[i]);
			}
		}

		private void button14_Click_1(object sender, System.EventArgs e)
		{
			if (comboBox3.SelectedIndex < 0) return;
			string theme = (string)comboBox3.Items[comboBox3.SelectedIndex];
			this.control.xlobbyobj.skinName = theme;
			// The skin name is saved before the new process is launched so that the new instance
			// starts with it; the current instance exits after the launch.
			control.xlobbyobj.ToXML(control);
			// The executable is started by its bare name, so it is looked up relative to the
			// current working directory.
			string sExecutable = "rentevex.exe";
			String arguments = "";
			Process.Start (sExecutable,arguments);
			control.exitQuatevio();

		}

		private void button24_Click(object sender, System.EventArgs e)
		{
			control.mouselock = true;
			DirBrowser selectDir = new DirBrowser();
			selectDir.ShowDialog();
			string tmp = "";
			if (selectDir.ReturnPath != "")
				tmp = selectDir.ReturnPath;
			if (Directory.Exists(tmp))
			{
				CategoryObject menuorigin = control.GetDatabase("pictures");
				menuorigin.paths.Add(tmp);
				refreshPanel();
			}
			control.mouselock = false;
		}

		private void button25_Click(object sender, System.EventArgs e)
		{
			RemovePath(listBox4,"pictures");
		}

		private void button23_Click(object sender, System.EventArgs e)
		{
			
			
			Thread thread=new Thread(new ThreadStart(LoadPictures));
			thread.Start();

			importStatus.ShowDialog();
		}



		private void LoadPictures()
		{
			CategoryObject menuorigin = control.GetDatabase("pictures");
			ImportTemplate it = control.importTemplates.Get("pictures");
			DatabaseImport dbimport = new DatabaseImport(menuorigin,menuorigin.paths,it,importStatus,control);
			dbimport.Import(control);
		}

		private void LoadPictureAlbums()
		{
			CategoryObject menuorigin = control.GetDatabase("pictures");
			// The pictures database is created and registered when it is missing, and its
			// categories and information are then cleared in either case.
			if (menuorigin == null)
			{
				menuorigin = new CategoryObject();
				menuorigin.dbfile = "pictures.xml";
				menuorigin.dbname = "pictures";
				menuorigin.sortorder = "display";
				
				control.AddDatabase(menuorigin);
			}
			menuorigin.categoryObjects.Clear();
			menuorigin.ClearInformation();
		}

		

		public static string GetCategoryCacheFilename(CategoryObject picORalbum, bool fakepic)
		{
			// The cache key is the category parameter, or the cover art path for a fake picture.
			// Albums append their child count, so "C:\Pics" with 3 children keys as "C:\Pics3",
			// and adding a picture gives a new cache file.
			string filename = picORalbum.parameter;
			if (fakepic) filename = picORalbum.coverArtFile;
			if (picORalbum.categoryObjects.Count > 0 && ! fakepic)
			{
				filename = filename + picORalbum.categoryObjects.Count;
			}
			int hashcode = filename.GetHashCode();
			string ret = Control.GetCurrentDirectory()+"/cache/"+hashcode;
			return ret;
		}

		public static string CreateCategoryCachePicture(CategoryObject picORalbum, Control control, bool fakepic)
		{
			int targetsize = 500;
			string ret = GetCategoryCacheFilename(picORalbum, fakepic);
			// When a cached file already exists its path is returned at once and nothing is
			// redrawn.
			if (File.Exists(ret))
			{
			}
			else
			{
				bool isLeaf = false;
				if (picORalbum.categoryObjects.Count == 0)
				{
					isLeaf = true;
				}
				if (isLeaf || fakepic)
				{
					// Leaves and fake pictures are scaled to fit 500 by 500 and saved as JPEG at
					// quality 90. If the cover file is missing nothing is written, but the cache
					// path is still returned.
					if (File.Exists(picORalbum.coverArtFile))
					{
						Image temp = null;
						try{temp = control.ImageFromFile(picORalbum.coverArtFile);}
						catch(Exception)
						{
							// A cover that fails to load is replaced by a 1 by 1 bitmap, so the
							// cache file is still written.
							temp = new Bitmap(1,1);
						}
						Image tmpimage = Control.preserveRatioNoBorder(targetsize,targetsize,temp,false);
						temp.Dispose();
						temp = null;
						Control.SaveImageToJpg(tmpimage,90L,ret);
						// For a real picture the cover art is pointed at the cached copy, so later
						// draws read the smaller file; a fake picture keeps its source path.
						if (! fakepic)
							picORalbum.coverArtFile=ret;
						tmpimage.Dispose();
						tmpimage=null;
					}
				}
				else
				{
					
					int gapping = 5;
					int bottomPadding = 0;
					int topPadding = 0;
					// With targetsize 500 and gapping 5, each cell is (500-5)/2 = 247 pixels by
					// integer division. The four cells start at x 0 and 252 and at y 0 and 252,
					// which leaves a 5 pixel gap between them and one spare pixel at the right and
					// bottom edges.
					int smallboxWidth = (targetsize - gapping) / 2;
					int smallboxHeight = (((targetsize)- topPadding - gapping - bottomPadding)/2);
					Bitmap final = new Bitmap(targetsize,targetsize);
					Graphics graph = Graphics.FromImage(final);
					Image textemp = getAlbumPictureNumber(picORalbum,smallboxWidth,0,control);
					DrawInCenter(graph,textemp,0,topPadding,smallboxWidth,smallboxHeight);
				
					textemp = getAlbumPictureNumber(picORalbum,smallboxWidth,1,control);
					DrawInCenter(graph,textemp,gapping+smallboxWidth,topPadding,smallboxWidth,smallboxHeight);
				
					textemp = getAlbumPictureNumber(picORalbum,smallboxWidth,2,control);
					DrawInCenter(graph,textemp,0,gapping+smallboxHeight+topPadding,smallboxWidth,smallboxHeight);
				
					textemp = getAlbumPictureNumber(picORalbum,smallboxWidth,3,control);
					DrawInCenter(graph,textemp,gapping+smallboxWidth,gapping+smallboxHeight+topPadding,smallboxWidth,smallboxHeight);
					graph.Dispose();
					Control.SaveImageToPng(final,100L,ret);
					final.Dispose();
					final=null;
					// Album mosaics are saved as PNG at the same cache path, and the album's cover
					// art then refers to that file.
					picORalbum.coverArtFile = ret;	
				}
			}
			return ret;
		}

		static void DrawInCenter(Graphics g,Image i, int x, int y, int width, int height)
		{
			// The image is fitted unscaled into the cell rectangle and drawn. Both the fitted copy
			// and the image passed in are disposed, so callers must not use that image afterwards.
			Image tocenter = CategoryObject.DrawUnscaled(new Rectangle(x,y,width,height),i);
			g.DrawImage(tocenter,new Rectangle(x,y,width,height));
			tocenter.Dispose();
			tocenter=null;
			i.Dispose();
			i=null;
		}

		static Image getAlbumPictureNumber(CategoryObject album,int smallboxWidth, int number,Control control)
		{
			// A 1 by 1 blank bitmap is the default, so every slot returns a new image that the
			// caller owns and must dispose, even when no picture exists.
			Image temp = new Bitmap(1,1);
			if (album.AllLeafs())
			{
				// When every child is a leaf, slot n shows the cover of the n-th child; a slot
				// past the child count stays blank, so an album of two pictures fills only the top
				// two cells.
				if (number < album.categoryObjects.Count)
				{
					CategoryObject leaf1 = (CategoryObject)album.categoryObjects[number];
					if (File.Exists(leaf1.coverArtFile))
						temp = control.ImageFromFile(leaf1.coverArtFile);
				}
			}
			else
			{
				//go deeper
				if (album.categoryObjects.Count > number)
				{
					CategoryObject subalbum1 = (CategoryObject)album.categoryObjects[number];
					if (subalbum1.categoryObjects.Count > 0)
						temp = getAlbumPictureNumber(subalbum1,smallboxWidth,0,control);
					else
					{
						if (File.Exists(subalbum1.coverArtFile))
							temp = control.ImageFromFile(subalbum1.coverArtFile);
					}
				}
			}
			return temp;
		}

		private void button26_Click(object sender, System.EventArgs e)
		{
			control.DeletePictureCache();
		}

		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{

		}

		private void textBox13_TextChanged(object sender, System.EventArgs e)
		{
			try{
				// Only positive integers are stored; text that fails to parse is ignored and zero
				// or negative values leave the old speed unchanged.
				int cache = int.Parse(this.textBox13.Text);
				if (cache > 0)
				{
					control.xlobbyobj.slideShowSpeed = cache;
				}
			}
			catch(Exception){}
		}

		private void checkBox8_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBox8.Checked)
			{
				control.xlobbyobj.startInServerMode=true;
			}
			else control.xlobbyobj.startInServerMode=false;
		}

		private void checkBox10_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBox10.Checked)
				control.xlobbyobj.playButtonSounds=true;
			else control.xlobbyobj.playButtonSounds=false;
		}

		private void button30_Click(object sender, System.EventArgs e)
		{
			control.mouselock = true;
			OpenFileDialog openFile = new OpenFileDialog();
			openFile.Title="Select XML Database";
			openFile.InitialDirectory = "c:\\" ;
			openFile.Filter = "All files (*.*)|*.*|All files (*.*)|*.*";
			openFile.FilterIndex = 2 ;
			openFile.RestoreDirectory = true ;

			if(openFile.ShowDialog() == DialogResult.OK)
			{
				ArrayList dbs = control.xlobbyobj.databases;
				FileInfo fileinfo = new FileInfo(openFile.FileName);
				// The database name is the file name without its extension, for example
				// "films.xml" gives "films"; a database whose name is already loaded is not loaded
				// again.
				string dbname = fileinfo.Name.Replace(fileinfo.Extension,"");
				if (!control.DatabaseExists(dbname))
				{
				
					CategoryObject newDatabase = CategoryObject.RootFromXML(openFile.FileName,dbname,control);
					if (newDatabase != null)control.databases.Add(newDatabase);
				}
				// A file in the program directory is recorded by its bare name and any other file
				// by its full path in the settings' database list.
				if (fileinfo.DirectoryName == Control.GetCurrentDirectory()) {dbs.Add(fileinfo.Name);}else
				{
					dbs.Add(openFile.FileName);
				}
				
				refreshPanel();
			}
			control.mouselock = false;
		}




		/// <summary>
		/// After a delete the combo box is forced to index 0 when any databases remain.
		/// </summary>
		private void button31_Click(object sender, System.EventArgs e)
		{
			if (listBox6.SelectedItem != null)
			{
				control.DeleteDatabase((string)listBox6.SelectedItem);
				LoadDatabases();
				if (comboBox7.Items.Count > 0) comboBox7.SelectedIndex=0;
			}
		}

		private void button32_Click(object sender, System.EventArgs e)
		{
			// The category editor opens only when this instance is not a fat client and the
			// selected name resolves to a loaded database.
			if (!control.fatclient)
			{
				string dbname = (string)listBox6.SelectedItem;
				CategoryObject database = control.GetDatabase(dbname);
				if (database != null)
				{
					CategoryEditor ce = new CategoryEditor(database,control);
					ce.Show();
				}
			}
		}

		private void listBox6_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			
		}

		private void button11_Click_1(object sender, System.EventArgs e)
		{
			label69.Text="";
			string link = this.textBox15.Text.Trim();
			string rsstitle = this.textBox14.Text.Trim();
			// Both the link and the title are needed. The new database is registered first, then
			// given a file under the databases folder named after its dbname, and then saved
			// there.
			if (link != "" && rsstitle != "")
			{
				CategoryObject rssdb = CategoryObject.RootFromRSS(link, rsstitle);
				if (rssdb != null)
				{
					control.AddDatabase(rssdb);
					rssdb.dbfile = Control.GetCurrentDirectory() + "/databases/"+rssdb.dbname+".xml";
					rssdb.SaveRootToXML();
					refreshPanel();
					label69.Text="RSS database created";
				}
				else 
				{
					label69.Text="Error creating RSS database, try again";
				}
			}
			else if (link != "")
			{
			}
		}

		private void button29_Click(object sender, System.EventArgs e)
		{
		}

		private void checkBox7_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}

		private void button29_Click_1(object sender, System.EventArgs e)
		{
			control.mouselock = true;
			OpenFileDialog openFile = new OpenFileDialog();
			openFile.Title="Select File";
			openFile.InitialDirectory = "c:\\" ;
			openFile.Filter = "All files (*.*)|*.*|All files (*.*)|*.*";
			openFile.FilterIndex = 2 ;
			openFile.RestoreDirectory = true ;

			if(openFile.ShowDialog() == DialogResult.OK)
			{
				
				FileInfo fi = new FileInfo(openFile.FileName);
				// The chosen file is compared by upper-cased name against two executable names, so
				// the match ignores case; any other file is silently ignored.
				if (fi.Name.ToUpper() == "WINAMP.EXE" || fi.Name.ToUpper() =="FOOBAR2000.EXE")
				{
					control.AddAudioPlayer(openFile.FileName);
					refreshPanel();
				}
			}
			control.mouselock = false;
		}

		private void button34_Click(object sender, System.EventArgs e)
		{
			string path = (string)listBox7.SelectedItem;
			control.RemoveAudioPlayer(path);
			refreshPanel();
		}

		private void checkBox13_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBox13.Checked) control.xlobbyobj.increasesmallerresolution = true;
			else control.xlobbyobj.increasesmallerresolution=false;
		}

		private void label32_Click(object sender, System.EventArgs e)
		{
		}

		private void label33_Click(object sender, System.EventArgs e)
		{
		}

		private void listBox9_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ReloadCurrentIRCommand();
		}

		public void ReloadCurrentIRCommand()
		{
			// Assigning these boxes raises their TextChanged handlers, which write the same values
			// back into the command; because assigning text that is already there raises no
			// further TextChanged, the round trip ends.
			if (listBox9.SelectedItem != null)
			{
				IRCommand ircmd = (IRCommand)listBox9.SelectedItem;
				textBox18.Text = ircmd.name;
				textBox19.Text = ircmd.irid;
				
				textBox17.Text = ircmd.ircode;
				
				textBox21.Text = ircmd.format;
				
				textBox20.Text = ircmd.repeat;
			}
		}

		private void comboBox4_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			LoadCurrentIRPlugin();
		}

		public void LoadCurrentIRPlugin()
		{
			// Nothing is applied while the ir setup object is null, so selection changes made
			// during startup don't overwrite the saved plugin.
			if (comboBox4.SelectedItem!= null && control.ir.setup != null)
			{
				XPlugin tmp = (XPlugin)comboBox4.SelectedItem;
				SetIRPlugin(tmp.GetName());
				
			}
		}

		public void CurrentIRPlugin()
		{
			for(int i=0;i<comboBox4.Items.Count;i++)
			{
				XPlugin tmp = (XPlugin)comboBox4.Items[i];
				// The saved plugin name picks the combo box entry; with no match the selection
				// stays as it was, and with several matches the last one wins.
				if (tmp.GetName() == control.xlobbyobj.irplugin)
				{
					comboBox4.SelectedItem = tmp;
				}
			}
		}

		public void SetIRPlugin(string name)
		{
			bool defaultname = false;
			// An empty name matches the first plugin in the list, which then becomes the saved
			// plugin.
			if (name == "") defaultname = true;
			for(int i=0;i<comboBox4.Items.Count;i++)
			{
				XPlugin tmp = (XPlugin)comboBox4.Items[i];
				if (tmp.GetName() == name || defaultname) 
				{
					if (defaultname) control.xlobbyobj.irplugin = tmp.GetName();
					else control.xlobbyobj.irplugin = name;
					comboBox4.SelectedItem = tmp;
					control.ir.currentPlugin = tmp;
					string ptype = tmp.GetPluginType();
					// IR-TL plugins hide the manual code panel and show the Learn button, IR-T
					// hides both, and IR shows the panel. Any other type leaves the controls as
					// they were, though the plugin is still made current.
					if (ptype == "IR-TL")
					{
						
						panel1.Hide();
						button37.Show();
					}
					else if (ptype == "IR-T")
					{
						panel1.Hide();
						button37.Hide();
					}
					else if (ptype == "IR")
					{
						panel1.BringToFront();
						panel1.Show();
					}
					
					return;
				}
			}
		}

		private void button41_Click(object sender, System.EventArgs e)
		{
			if (comboBox5.SelectedItem != null)
			{
				IRCommand newircommand = new IRCommand("newcommand");
				IRDevice ire = (IRDevice)comboBox5.SelectedItem;
				ire.irCommands.Add(newircommand);
				this.LoadIRDeviceCommands();
				// The new command is selected after the reload, so its default name appears in the
				// edit boxes at once.
				listBox9.SelectedItem = newircommand;
			}
		}

		private void button37_Click(object sender, System.EventArgs e)
		{
			// The learn group box's visibility is the learning state: visible means a learn is
			// running, so this click sends "abort" to the plugin and restores the code box.
			if (groupBox29.Visible)
			{
				button37.Text="Learn";
				groupBox29.Visible=false;
				textBox17.Visible=true;
				control.ir.currentPlugin.Execute("abort");
			}
			else
			{
				button37.Text="Abort";
				this.progressBar2.Value=0;
				groupBox29.Visible=true;
				label36.Text="";
				textBox17.Visible=false;
				//start learn 
				Thread thread=new Thread(new ThreadStart(LearnIR));
				thread.Start();
				
			}
		
		}

		public void LearnIR()
		{
			if (control.ir.currentPlugin != null)control.ir.currentPlugin.Execute("learn");
		}

		public void SetIRCode(string tmp)
		{
			//set to current code textbox of current ir command
			if (listBox9.SelectedItem != null)
			{
				IRCommand cmd = (IRCommand)listBox9.SelectedItem;
				// The learned value is expected as format:code, so "RC5:1234" stores format RC5
				// and code 1234; an empty code part leaves the command unchanged, but the learn UI
				// is reset either way.
				string[] arr = tmp.Split(':');
				if (arr[1] != "")
				{
					cmd.ircode = arr[1];
					cmd.format = arr[0];
					ReloadCurrentIRCommand();
				}
			}
			button37.Text="Learn";
			groupBox29.Visible=false;
			textBox17.Visible=true;
		}

		public void SetProgressbar2(string line)
		{
			//get the %
			string[] arr = line.Split(',');
			if (arr.Length>=0)
			{
				try{
					arr[0]=arr[0].Replace("progress:","");
					int itmp = int.Parse(arr[0]);
					this.progressBar2.Value=itmp;
					label36.Text = line.Replace("progress:"+itmp+",","");
				}
				catch(Exception)
				{
					
					progressBar2.Value=0;
				}
				
			}
		}

		public bool SetIRID(string val)
		{
			// The GreenYellow background acts as the capture flag set by button36_Click_1. An ID
			// is stored only while it is set and a command is selected, and resetting the color to
			// LightGray limits each capture to one ID; the return value tells whether the ID was
			// taken.
			if (textBox19.BackColor== Color.GreenYellow)
			{
				if (listBox9.SelectedItem != null)
				{
					IRCommand cmd = (IRCommand)listBox9.SelectedItem;
					cmd.irid = val;
					ReloadCurrentIRCommand();
					textBox19.BackColor= Color.LightGray;
					return true;
				}
				else return false;
			}
			else return false;
		}
		private void button36_Click(object sender, System.EventArgs e)
		{
			
		}

		private void button36_Click_1(object sender, System.EventArgs e)
		{
			textBox19.BackColor=Color.GreenYellow;
		}

		private void textBox19_TextChanged(object sender, System.EventArgs e)
		{
			
		}

		private void button13_Click(object sender, System.EventArgs e)
		{
			//get selected ircommand
			//transmit

			if (listBox9.SelectedItem != null)
			{
				IRCommand cmd = (IRCommand)listBox9.SelectedItem;
				// The selected command is sent through control's ir object, so it goes out through
				// whichever plugin is current.
				cmd.Transmit(control.ir);
			}
		}

		private void BlankIRCommandBoxes()
		{
			this.textBox18.Text="";
			this.textBox19.Text="";
			this.textBox17.Text="";
			this.textBox21.Text="";
			this.textBox20.Text="";
		}

		private void comboBox5_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (comboBox5.SelectedItem != null)
			{
				IRDevice ir = (IRDevice)comboBox5.SelectedItem;
				// Loading a device shows its anti-repeat value and command list. Selecting index 0
				// raises listBox9's change handler, which fills the edit boxes; a device with no
				// commands blanks them instead.
				this.textBox30.Text=""+ir.antiRepeat;
				listBox9.Items.Clear();
				for(int i=0;i<ir.irCommands.Count;i++)
				{
					listBox9.Items.Add(ir.irCommands[i]);
				}
				if (listBox9.Items.Count > 0)
					listBox9.SelectedIndex=0;
				else
				{

					BlankIRCommandBoxes();
				}
			}
		}

		private void textBox20_TextChanged(object sender, System.EventArgs e)
		{
			if (listBox9.SelectedItem != null)
			{
				IRCommand cmd = (IRCommand)listBox9.SelectedItem;
				// Edits go straight into the selected command object, so there is no separate save
				// step for commands.
				cmd.repeat = textBox20.Text;
				ReloadCurrentIRCommand();
			}
		}

		private void textBox21_TextChanged(object sender, System.EventArgs e)
		{
			if (listBox9.SelectedItem != null)
			{
				IRCommand cmd = (IRCommand)listBox9.SelectedItem;
				cmd.format = textBox21.Text;
				ReloadCurrentIRCommand();
			}
		}

		private void textBox17_TextChanged(object sender, System.EventArgs e)
		{
			if (listBox9.SelectedItem != null)
			{
				IRCommand cmd = (IRCommand)listBox9.SelectedItem;
				cmd.ircode = textBox17.Text;
				ReloadCurrentIRCommand();
			}
		}

		#endregion

	}
}
