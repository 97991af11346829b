using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace rentevex
{
	/// <summary>
	/// The main instance is built by Main and owns the windows; client instances come from the
	/// three-argument constructor and reuse the main instance's data through maincontrol.
	/// </summary>
	public class Control
	{
		#region Start up
		/// <summary>
		/// The constructor does not return until the main screen form closes, because it ends in
		/// Application.Run; all setup that has to happen before the first paint is done here, in
		/// this order.
		/// </summary>
		public Control()
		{
			Assembly assem = Assembly.GetExecutingAssembly();

			// Unpack xupdate.exe
			{
				// The same timestamp is both the threshold and the value stamped onto the
				// extracted file, so an existing copy whose write time is at least this value is
				// left alone and only an older or missing one is rewritten.
				string updateExeDate = "September 28, 2004, 1:36:09 PM";
				bool doWriteUpdateExe = false;
				string updateExe = "xupdate.exe";

				FileInfo fi;
				if (File.Exists(updateExe))
				{
					fi = new FileInfo("xupdate.exe");
					if (fi.LastWriteTime < DateTime.Parse(updateExeDate))
						doWriteUpdateExe = true;
				}
				else
					doWriteUpdateExe = true;

				if(doWriteUpdateExe)
				{
					string embedded;
					embedded = "rentevex.xupdate.exe";
					// The resource name is the assembly's default namespace plus the file name;
					// when no such resource is embedded the stream is null and nothing is written.
					Stream s = assem.GetManifestResourceStream(embedded);
					if(s!=null)
					{
						// The whole resource is read into one buffer sized from the stream length,
						// then written out in a single call.
						byte[] data = new byte[s.Length];
						BinaryReader br = new BinaryReader(s);
						br.Read(data, 0, data.Length);
						FileStream fs = new FileStream(GetCurrentDirectory()+"/xupdate.exe", FileMode.Create);
						BinaryWriter bw = new BinaryWriter(fs);
						bw.Write(data, 0, data.Length);
						bw.Flush();
						bw.Close();
						s.Close();

						// Stamping the write time to the threshold makes the next start see the
						// file as current, so extraction runs once per updated build rather than
						// on every start.
						fi = new FileInfo("xupdate.exe");
						fi.LastWriteTime = DateTime.Parse(updateExeDate);
					}
				}
			}

			gdiDraw = new GdiDraw(this);
			languages = new Languages();

			shapes.Add("rectangle");
			shapes.Add("normalrectangle");
			shapes.Add("circle");

			// The first entry of Screen.AllScreens gives the default rectangle; SetScreenSize
			// below may replace it with the configured monitor.
			Screen[] screens = Screen.AllScreens;
			Screen screen = screens[0];
			Point P= new Point(screen.Bounds.X, screen.Bounds.Y);
			Size S = new Size(screen.Bounds.Width , screen.Bounds.Height);
			screenRect=new Rectangle(P,S);

			// The settings object is loaded before anything that depends on language, skin,
			// monitor or resolution; speed "1" turns on cover preloading, which
			// PreLoadCategoryImages reads later.
			xlobbyobj = new QuateVio();
			xlobbyobj.FromXML();
			if(xlobbyobj.speed=="1")
				preloadcover=true;

			languages.SetCurrent(languages.GetLanguage(xlobbyobj.language));
			string currentProgram = GetCurrentDirectory();
			// skinDir keeps a trailing slash because other methods append file and folder names to
			// it directly, such as "buttons" in findSkinButtons.
			skinDir = currentProgram+ "/skins/"+xlobbyobj.skinName+"/";


			// Must run before the custom resolution and location steps, since both edit screenRect
			// in place and SetScreenSize would otherwise overwrite them.
			SetScreenSize();

			string customresolution = xlobbyobj.customresolution;
			// A value such as "800x600" sets width 800 and height 600 while keeping the monitor's
			// X and Y; anything that does not split into exactly two parts, or fails to parse,
			// leaves the size as it was.
			if(customresolution!="" && customresolution!="auto")
			{
				string[] res = customresolution.Split(new char[]{'x'});
				if(res.Length==2)
				{
					try
					{
						int width = int.Parse(res[0]);
						int height = int.Parse(res[1]);
						screenRect.Width  = width;
						screenRect.Height= height;
					}
					catch(Exception)
					{
						// do nothing
					}
				}
			}
			// A value such as "10,20" is added to the monitor origin, so a monitor at (1280,0)
			// gives a window at (1290,20); malformed values are ignored.
			string location = xlobbyobj.location;
			if(location!="")
			{
				string[] res = location.Split(new char[]{','});
				if(res.Length==2)
				{
					try
					{
						int x = int.Parse(res[0]);
						int y = int.Parse(res[1]);
						screenRect.X+=x;
						screenRect.Y+=y;
					}
					catch(Exception)
					{
						// do nothing
					}
				}
			}
			// This ResourceManager is the program's own type; the framework class of the same name
			// is written out in full on the next line to tell them apart.
			resources = new ResourceManager(this);
			System.Resources.ResourceManager formResources = new System.Resources.ResourceManager(typeof(GdiForm));
			Icon=((System.Drawing.Icon)(formResources.GetObject("$this.Icon")));

			// The splash form becomes currentForm so SetStatus can repaint its "position-status"
			// button with start-up progress.
			splash = new GdiForm(this,"splash");

			currentscreen = new GdiScreenForm(this);
			// The second argument is the negation of the sizeable setting.
			currentscreen.resetFormSize(screenRect,!xlobbyobj.sizeable);

			splash.StartEnterEvent();
			splash.ShowMe();
			currentForm = splash;
			currentscreen.Activate();

			// SetStatus repaints synchronously, so the message is visible before the message loop
			// starts.
			SetStatus("Please wait...");
			Application.Run(currentscreen);
		}
		/// <summary>
		/// Sleeps forever in two-second steps and never returns, so any worker that runs it stays
		/// busy for the life of the process.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			while(true)
			{
				Thread.Sleep(2000);
			}
		}
		/// <summary>
		/// Besides dropping the form from gdiForms, deletes the form's skin file from disk, so the
		/// screen does not come back on the next start.
		/// </summary>
		public void DeleteForm(GdiForm gf)
		{
			gdiForms.Remove(gf);
			if(File.Exists(gf.formSkin.GetFilename()))
				File.Delete(gf.formSkin.GetFilename());
		}
		/// <summary>
		/// Renders the client-sized image of the form, copies the newr region of it into a bitmap
		/// of newr's size and appends that crop as JPEG at the client's quality to ms; the bitmaps
		/// and Graphics are disposed here.
		/// </summary>
		public void GetCurrentActiveSpot(GdiForm gf, Rectangle r,
			ClientState cs,  Rectangle newr, MemoryStream ms)
		{
			int newx = r.X;
			int newy = r.Y;
			int width = r.Width;
			int height = r.Height;

			Bitmap returnData = GetClientImage(cs,gf);

			Bitmap outlineRect = new Bitmap(newr.Width,newr.Height);
			Graphics g_nr = Graphics.FromImage(outlineRect);
			g_nr.DrawImage(returnData,new Rectangle(0,0,newr.Width,newr.Height),newr,GraphicsUnit.Pixel);
			ImageToStream(outlineRect,cs.quality,ms);

			returnData.Dispose();
			outlineRect.Dispose();
			g_nr.Dispose();
		}
		/// <summary>
		/// Replays a full left-button move, press and release at the given form coordinates; the
		/// current button is exited first so its hover state does not stay on.
		/// </summary>
		public void ClickCurrentForm(int newx, int newy)
		{
			GdiForm gf = currentForm;
			if(gf!=null)
			{
				if(gf.currentButton != null)
				{
					gf.currentButton.exitPicButton(currentForm,false);
				}
				gf.MouseMoved(null, new MouseEventArgs(MouseButtons.Left,1,newx,newy,0));
				gf.MouseClicked(new object(), new MouseEventArgs(MouseButtons.Left, 1, newx, newy, 0));
				gf.MouseReleased(new object(), new MouseEventArgs(MouseButtons.Left, 1, newx, newy, 0));
			}
		}

		/// <summary>
		/// Handles a tap from a remote client: maps client coordinates onto the main screen,
		/// simulates the click, and writes the reply into ms as optional JPEG data, then an ASCII
		/// string, then one trailing length byte. Example: screenRect 1024x768 at (0,0) and a
		/// 320x240 client give xscale and yscale 3.2, so a tap at (100,50) becomes (320,160).
		/// </summary>
		public void ExectutePPCButton(ClientState cs, int x,int y, MemoryStream ms)
		{

			double xscale = (double) cs.control.screenRect.Width / (double)cs.width;
			double yscale = (double) cs.control.screenRect.Height / (double)cs.height;

			int newx = cs.control.screenRect.X + (int)((double) x * xscale);
			int newy = cs.control.screenRect.Y + (int)((double) y * yscale);

			// Forms whose name starts with "ppc" are laid out at client size, so their taps only
			// get the screen origin added and are not scaled.
			if(currentForm.formName.StartsWith("ppc"))
			{
				newx = cs.control.screenRect.X + x ;
				newy = cs.control.screenRect.Y + y;
			}
			GdiForm gf = currentForm;
			if(gf!=null)
			{
				bool showOverMain=false;
				// if the show is running,  stop treating the click
				// like a button
				if(cs.maincontrol.showPicture == true)
				{
					cs.maincontrol.showPicture = false;
					if(cs.maincontrol.slideshow!=null)
					{
						cs.maincontrol.slideshow.Abort();
						cs.maincontrol.slideshow = null;
					}
					cs.maincontrol.currentForm.Invalidate();
					showOverMain=true;
				}
				bool doRelease = true;

				if(gf.currentButton != null)
				{
					gf.currentButton.exitPicButton(gf,false);
				}
				if(showOverMain)
				{
					gf.executeButton=null;
				}
				else
				{
					gf.MouseMoved(null, new MouseEventArgs(MouseButtons.Left,1,newx,newy,0));
					gf.MouseClicked(new object(), new MouseEventArgs(MouseButtons.Left, 1, newx, newy, 0));
				}

				if(gf.executeButton!=null)
				{
					string sendString="";

					bool hasData=false;

					// A non-empty GetClientData reply means the button's event supplies its own
					// answer; then no state image is appended (doRelease is false).
					if(gf.executeButton.eventHolder != null)
					{
						sendString = gf.executeButton.eventHolder.GetClientData(cs.control);
						if(sendString !="")
						{
							hasData=true;
							doRelease=false;
						}
					}

					string type = gf.executeButton.type;
					Rectangle newr = Rectangle.Empty;
					// Without event data, the button rectangle is scaled back to client
					// coordinates. Example with scale 3.2: a button at (320,160,64,32) becomes
					// (100,50,20,10); ppc forms keep the rectangle as is.
					if(sendString=="" && gf.executeButton.imagesLoaded)
					{
						int pxa = (int)(gf.executeButton.rect.X/xscale);
						int pwa = (int)(gf.executeButton.rect.Width/xscale);
						int pya = (int)(gf.executeButton.rect.Y/yscale);
						int pha = (int)(gf.executeButton.rect.Height/yscale);
						if(currentForm.formName.StartsWith("ppc"))
							newr = new Rectangle(gf.executeButton.rect.X,
								gf.executeButton.rect.Y,
								gf.executeButton.rect.Width,
								gf.executeButton.rect.Height);
						else
						newr = new Rectangle(pxa,pya,pwa,pha);
						// Category buttons send only coordinates; other buttons also get the
						// cropped button image written into ms.
						if(type != "category")
							GetCurrentActiveSpot(gf,gf.executeButton.rect,cs,newr,ms);


						// The reply carries the region's X and Y with a fixed 20 by 20 size, not
						// the button's own width and height.
						sendString = ""+newr.X+":"+newr.Y+":" + 20+ ":" + 20;
						hasData=true;

					}

					gf.MouseReleased(new object(), new MouseEventArgs(MouseButtons.Left, 1, newx, newy, 0));
					// send state
					if(hasData)
					{
						// Whenever a reply is sent with doRelease still true, a full state image
						// of the form after release is appended too.
						if(doRelease)
						{
							MemoryStream cpms = GetCurrentPPCState(cs);

							// The prefix records the byte length of ms so far (the crop) and of
							// the state image so a reader can split the stream. Example: a
							// 1500-byte crop, a 9000-byte state and "100:50:20:20" give
							// "state>1500>9000<100:50:20:20".
							sendString = "state>"+ms.Length+">"+cpms.Length+"<"+sendString;

							ms.Write(cpms.ToArray(),0,(int)cpms.Length);
							cpms.Close();
							cpms=null;
						}
						byte[] data = Encoding.ASCII.GetBytes(sendString);
						// The cast keeps the low eight bits, so the trailing length matches the
						// string only while the ASCII reply is shorter than 256 bytes.
						byte header = (byte)data.Length;
						ms.Write(data,0,data.Length);
						// a one byte header will determine the size
						ms.WriteByte(header);
					}
				}
			}
		}
		/// <summary>
		/// Returns a new bitmap the caller must dispose. ppc forms are drawn straight at client
		/// size; other forms are drawn at full screen size and then resampled to the client's width
		/// and height.
		/// </summary>
		public Bitmap GetClientImage(ClientState cs, GdiForm gf)
		{
			Bitmap c=null;
			Graphics gc=null;
			if(currentForm.formName.StartsWith("ppc"))
			{
				c = new Bitmap(cs.width,cs.height);
				gc = Graphics.FromImage(c);
				gc.SmoothingMode = SmoothingMode.AntiAlias;
				gc.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				gf.DrawToGraphics(gc);
			}
			else
			{
				Bitmap ccc = new Bitmap(cs.control.screenRect.Width,cs.control.screenRect.Height);

				gc = Graphics.FromImage(ccc);
				gc.SmoothingMode = SmoothingMode.AntiAlias;
				gc.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				gf.DrawToGraphics(gc);
				c = new Bitmap(ccc,cs.width,cs.height);
				ccc.Dispose();
			}
			gc.Dispose();
			gc=null;

			return c;
		}
		/// <summary>
		/// Produces one 640x480 JPEG of the current form at quality 100; with no current form the
		/// returned array is empty.
		/// </summary>
		public byte[] GetCurrentState()
		{
			// this is the base resolution of the pdas we are going to run on.  This should only happen once
			// when the connection is initially made
			int width=640;
			int height=480;

			GdiForm gf = currentForm;
			MemoryStream ms = new MemoryStream();
			if(gf != null)
			{
				Bitmap returnData=null;
				Graphics g=null;
				Bitmap returnDatabase = new Bitmap(screenRect.Width,screenRect.Height);

				g = Graphics.FromImage(returnDatabase);
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				gf.DrawToGraphics(g);
				// The Bitmap(Image,int,int) constructor resamples the full-screen drawing down to
				// the fixed size in one step.
				returnData = new Bitmap(returnDatabase,width,height);
				returnDatabase.Dispose();
				g.Dispose();
				g=null;
				long pictureQuality=100;
				ImageToStream(returnData,pictureQuality,ms);
				returnData.Dispose();
				returnData=null;
			}
			byte[] allb = ms.ToArray();
			ms.Close();
			ms = null;
			return allb;
		}
		/// <summary>
		/// The returned stream is left open with its position at the end; callers read it through
		/// Length and ToArray and close it themselves.
		/// </summary>
		public MemoryStream GetCurrentPPCState(ClientState cs)
		{
			GdiForm gf = currentForm;
			MemoryStream ms = new MemoryStream();
			if(gf != null)
			{
				Bitmap returnData=GetClientImage(cs,currentForm);
				ImageToStream(returnData,cs.quality,ms);
				returnData.Dispose();
				returnData=null;
			}
			return ms;
		}
		/// <summary>
		/// Appends a JPEG encoding of bmp to ms; the quality parameter is on the usual 0 to 100
		/// scale of the JPEG encoder.
		/// </summary>
		public void ImageToStream(System.Drawing.Image bmp,long pictureQuality, MemoryStream ms)
		{
			EncoderParameters parms = new EncoderParameters(1);
			parms.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, pictureQuality);
			ImageCodecInfo ici = GetEncoderInfo("image/jpeg");

			bmp.Save(ms,  ici, parms);
		}
		/// <summary>
		/// Writes a JPEG file at the given quality, overwriting any file at that path.
		/// </summary>
		public static void SaveImageToJpg(Image i,long pictureQuality,string filename)
		{
			EncoderParameters parms = new EncoderParameters(1);
			parms.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, pictureQuality);
			ImageCodecInfo ici = GetEncoderInfo("image/jpeg");

			i.Save(filename,  ici, parms);
		}
		public static void SaveImageToPng(Image i,long pictureQuality,string filename)
		{
			EncoderParameters parms = new EncoderParameters(1);
			parms.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, pictureQuality);
			ImageCodecInfo ici = GetEncoderInfo("image/png");

			i.Save(filename,  ImageFormat.Png);
		}
		public static void SaveImageToGif(Image i,long pictureQuality,string filename)
		{
			EncoderParameters parms = new EncoderParameters(1);
			parms.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, pictureQuality);
			ImageCodecInfo ici = GetEncoderInfo("image/gif");

			// Saves through the GIF encoder looked up by MIME type together with the quality
			// parameter.
			i.Save(filename,  ici, parms);
		}
		/// <summary>
		/// Linear search over the installed GDI+ encoders by MIME type; returns null when none
		/// matches.
		/// </summary>
		private static ImageCodecInfo GetEncoderInfo(String mimeType)
		{
			int j;
			ImageCodecInfo[] encoders;
			encoders =  ImageCodecInfo.GetImageEncoders();
			for(j = 0; j < encoders.Length; ++j)
			{
				if(encoders[j].MimeType == mimeType)
					return encoders[j];
			}
			return null;
		}

		#endregion
		#region Native
		/// <summary>
		/// Called with -1 for both sizes, which asks Windows to trim the process working set; used
		/// after loading and by MemoryCleanup.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);
		/// <summary>
		/// Entry point into an external event library; ExecuteGirder is the caller.
		/// </summary>
		[DllImport("gireventlib.dll")]
		public static extern int gir_send_event_easy(string e, int dev, string pld1, string pld2, string pld3);
		/// <summary>
		/// Used by GetIcon to pull one icon out of Shell32.dll by index.
		/// </summary>
		[DllImport("Shell32.dll", EntryPoint="ExtractIconExW", ExactSpelling=true, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
		public static extern int ExtractIconEx(string sFile, int iIndex, out IntPtr piLargeVersion, out IntPtr piSmallVersion, int amountIcons);
		#endregion
		#region image list
		/// <summary>
		/// Returns the position of the name in images, which is also its index in imageList; a name
		/// that is not found gives 0, the "folder" image.
		/// </summary>
		public int GetIndexForImage(string imagename)
		{
			int index=0;
			for(int i=0; i<images.Count;i++)
			{
				string name = (string)images[i];
				if(name == imagename)
				{
					index = i;
					break;
				}
			}
			return index;
		}
		/// <summary>
		/// The order of the names below fixes each image's index; every name needs a matching
		/// embedded GIF, since a null resource stream makes the Bitmap constructor throw.
		/// </summary>
		public void ImageList()
		{
			imageList = new System.Windows.Forms.ImageList();
			Assembly assem = Assembly.GetExecutingAssembly();
			images.Add("folder");
			images.Add("event");
			images.Add("timer");
			images.Add("girder");
			images.Add("ir");
			images.Add("music");
			images.Add("navigation");
			images.Add("os");
			images.Add("quatevio");
			images.Add("web browser");
			images.Add("category");
			images.Add("redball");
			images.Add("greenball");
			images.Add("blueball");
			for(int i=0; i<images.Count;i++)
			{
				string name = (string)images[i];
				string embedded = "rentevex.images."+name+".gif";
				Stream s = assem.GetManifestResourceStream(embedded);
				Bitmap bmp = new Bitmap(s);
				imageList.Images.Add(bmp);
			}
		}
		#endregion
		#region media
		/// <summary>
		/// Set from the speed setting at start-up; makes PreLoadCategoryImages load every cover up
		/// front.
		/// </summary>
		public bool preloadcover=false;
		public void AddTrack(bool val)
		{
			addtrack=val;
		}
		public bool GetAddTrack()
		{
			return addtrack;
		}
		public GdiScreenForm spform = null;
		/// <summary>
		/// Held by createUserScreens while skin XML files are read; client controls lock the main
		/// control's copy so all of them share one lock.
		/// </summary>
		public object readskins = new object();
		/// <summary>
		/// Entered by PreExitQuatevio and never released, so skin writing that waits on it stays
		/// blocked until the process is killed.
		/// </summary>
		public object writingskins = new object();
		/// <summary>
		/// Serializes GotoFormByName so two threads cannot switch forms at once.
		/// </summary>
		public object formchange = new object();
		public GdiScreenForm currentscreen = null;
		public int tempslidespeed = 0;
		/// <summary>
		/// Cover file of the last upload; while it matches, only the text of the now-playing entry
		/// is sent again.
		/// </summary>
		public string lastcoverartup="";
		public bool foundinternet=false;
		/// <summary>
		/// Earliest time of the next internet probe; MinValue makes the first ConnectedToNet call
		/// probe straight away.
		/// </summary>
		public DateTime weblastchecked  = DateTime.MinValue;
		#endregion
		public void CategoryCommand(string command)
		{
		}
		#region now playing
		/// <summary>
		/// Polls every 60 seconds and starts an upload only when the playing object reference
		/// changes and the network check succeeds.
		/// </summary>
		public void QuatevioNowPlayingUpdateMonitor()
		{
			int seconds = 60;
			int sleeptime = seconds*1000;
			CategoryObject lastPlaying=null;
			while(true)
			{
				if(playList!=null)
				{
					CategoryObject playing = playList.playing;
					if(playing!=null)
					{
						if(playing!=lastPlaying)
						{
							lastPlaying = playing;
							if(ConnectedToNet())
								UpdateNowPlayingQuatevio();
						}
					}
				}
				Thread.Sleep(sleeptime);
			}
		}
		/// <summary>
		/// The web call runs on its own thread so the 60-second monitor loop is not held up by a
		/// slow upload.
		/// </summary>
		public void UpdateNowPlayingQuatevio()
		{
			Thread updateThread = new Thread(new ThreadStart(UpdateNowPlayingQuatevioThread));
			updateThread.Start();
		}
		/// <summary>
		/// Artist, album and track come from the playing item; when it has no cover file its
		/// parent's cover is used instead. Any exception is swallowed, so a failed upload just
		/// waits for the next track change.
		/// </summary>
		public void UpdateNowPlayingQuatevioThread()
		{
			try
			{
				CategoryObject co = playList.playing;
				if(co!=null)
				{
					string artist = co.GetStringSetting("artist");
					string album = co.GetStringSetting("albumname");
					string track = co.GetStringSetting("trackname");
					string password = xlobbyobj.password;
					if(co.coverArtFile=="" && co.parent!=null)
					{
						co = co.parent;
					}
					if(co.coverArtFile!="" && xlobbyobj.nowplaying)
					{
						string uniqueid = xlobbyobj.uniqueid;
						string username = xlobbyobj.username;
						// The cached cover is named after the unique id, so each upload overwrites
						// the previous one.
						string coverFile = GetCurrentDirectory()+"/cache/"+uniqueid+".jpg";
						// Covers are rendered at 160 by 160 before being saved as JPEG at quality
						// 90.
						Rectangle coverRect = new Rectangle(0,0,160,160);
						if(lastcoverartup == co.coverArtFile)
							Website.UpdateNowPlaying(uniqueid,password,artist,album,track,username);
						else
						{
							string coverName = uniqueid+".jpg";
							Image cover = co.GetNormalImage(this,coverRect);
							SaveImageToJpg(cover,90,coverFile);
							Website.UpdateNowPlaying(uniqueid,password,coverFile,coverName,artist,album,track,username);
							cover.Dispose();
							lastcoverartup = co.coverArtFile;
						}
					}
				}
			}
			catch(Exception)
			{
			}
		}
		#endregion
		#region forms
		public void GotoFormByName(string name)
		{
			GotoFormByName(name,true);
		}
		/// <summary>
		/// Holds formchange for the whole switch. Plugins are told about every request, even when
		/// the name is unknown or already current; the switch itself happens only for a different,
		/// existing form.
		/// </summary>
		public void GotoFormByName(string name, bool invalidate)
		{
			Monitor.Enter(formchange);
			GdiForm gf = GetFormByName(name);
			if(xhelper!=null)
			{
				XPluginSDK.XLEventArgs e = new XPluginSDK.XLEventArgs();
				e.eventEnum = XPluginSDK.XLEventEnum.newscreen;
				e.eventData = name;
				xhelper.OnXLEvent(e);
			}
			if(gf!=null && currentForm!=gf)
			{
				// Overlays of the outgoing form are removed without repainting, since the new form
				// is painted anyway.
				RemoveOverlay(currentForm,false);
				prevForm = currentForm;
				prevForm.StartExitEvent();
				bool sameBackground=false;
				if(!clientmode)
				{
					// When both forms use the same background file, the new form reuses the old
					// brush and the old form is later unloaded through unloadBackgroundSafe
					// instead of only being hidden.
					if(gf.formSkin.backgroundFile == prevForm.formSkin.backgroundFile)
					{
						gf.formSkin.backgroundBrush = prevForm.formSkin.backgroundBrush;
						sameBackground=true;
					}
				}
				if(!clientmode)
				{
					if(currentForm.formName!="splash")
					{
						// Leaving any screen other than the splash, ShowMe is tried a second time
						// if the first call throws.
						try
						{
							gf.ShowMe();
						}
						catch(Exception)
						{
							gf.ShowMe();
						}
					}
					else
					{
						gf.ShowMe();
					}
				}
				else
				{
					gf.setDefaultButton();
					gf.loadBackground();
				}
				// currentForm changes before the old form is hidden, so drawing threads already
				// see the new form.
				currentForm = gf;
				if(currentscreen!=null)
					currentscreen.Name = gf.formName;
				if(!clientmode)
				{
					if(sameBackground)
						prevForm.unloadBackgroundSafe();
					prevForm.HideMe();
				}
				else if(prevForm!=null)
					prevForm.unloadBackground();
				gf.StartEnterEvent();
			}
			// In mimic mode the main control follows the client. Every "PPC" in the upper-cased
			// name is removed, so "ppcmusic" becomes "MUSIC", which GetFormByName matches
			// case-insensitively.
			if(mimic && clientState!=null)
			{
				string mainName = name.ToUpper();
				if(mainName.StartsWith("PPC"))
					mainName = mainName.Replace("PPC","");
				gf = clientState.maincontrol.GetFormByName(mainName);
				if(gf!=null && clientState.maincontrol.currentForm!=gf)
				{
					clientState.maincontrol.GotoFormByName(mainName);
				}
			}
			// The current form is invalidated even when no switch took place.
			if(invalidate)
				currentForm.Invalidate();
			Monitor.Exit(formchange);
		}
		/// <summary>
		/// True only when both the last mouse move and the last key press are more than 60 seconds
		/// old.
		/// </summary>
		public bool NoActivity()
		{
			bool noActivity=false;
			bool mouseIdle=false;
			bool keyboardIdle=false;
			int seconds=60;
			DateTime now = DateTime.Now;
			if(lastMouseMove.AddSeconds(seconds) < now)
				mouseIdle=true;
			if(lastKeyboardMove.AddSeconds(seconds) < now)
				keyboardIdle=true;
			if(mouseIdle && keyboardIdle)
				noActivity=true;
			return noActivity;
		}
		public void PrintImage(Image i)
		{
			System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
			pd.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(pd_PrintPage);
			pd.Print();
		}
		private void pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs ev)
		{
		}
		#endregion
		#region m3u playlists
		/// <summary>
		/// Runs on its own thread from LoadAll. The "m3uplaylists" database is created here when
		/// missing, because GetDatabase has no default for that name and returns null.
		/// </summary>
		public void LoadPlaylists()
		{
			CategoryObject playlistdb = GetDatabase("m3uplaylists");
			if(playlistdb==null)
			{
				playlistdb = new CategoryObject();
				playlistdb.dbname = "m3uplaylists";
				AddDatabase(playlistdb);
			}
			string dir = GetCurrentDirectory()+"/playlists/";
			if(Directory.Exists(dir))
			{
				string[] files = Directory.GetFiles(dir);
				for(int i=0;i<files.Length;i++)
				{
					string file = files[i];
					FileInfo fi = new FileInfo(file);
					CategoryObject co;
					// The upper-case suffix test accepts ".m3u" and ".M3U" alike; other files in
					// the folder are ignored.
					if(fi.Extension.ToUpper().EndsWith(".M3U"))
					{
						co = convertM3UToPlaylist(fi);
						AddIfNotInPlaylist(co,playlistdb);
					}
					else if(fi.Extension.ToUpper().EndsWith(".PLS"))
					{
						co = convertPLSToPlaylist(fi);
						AddIfNotInPlaylist(co,playlistdb);
					}
				}
			}
		}
		/// <summary>
		/// Playlists are matched by display name, so a second file with the same name is skipped;
		/// playlists without any resolved tracks are not added.
		/// </summary>
		private void AddIfNotInPlaylist(CategoryObject co, CategoryObject playlistdb)
		{
			bool found=false;
			for(int i=0; i<playlistdb.categoryObjects.Count;i++)
			{
				CategoryObject existing = (CategoryObject)playlistdb.categoryObjects[i];
				if(existing.display == co.display)
				{
					found=true;
					break;
				}
			}
			if(!found && co.categoryObjects.Count>0)
				playlistdb.categoryObjects.Add(co);
		}
		private CategoryObject convertPLSToPlaylist(FileInfo file)
		{
			ArrayList tracks = new ArrayList();
			StreamReader sr = file.OpenText();
			string line = sr.ReadLine();
			CategoryObject playlist = new CategoryObject();
			while(line!=null)
			{
				string filename="";
				string title="";
				int index;
				if(line.StartsWith("File"))
				{
					index = line.IndexOf("=");
					// The value is everything after the first "="; with no "=", IndexOf gives -1
					// and the whole line is kept.
					filename = line.Substring(index+1);
					line = sr.ReadLine();
				}
				if(filename!="")
				{
					if(line!=null && line.StartsWith("Title"))
					{
						index = line.IndexOf("=");
						title = line.Substring(index+1);
						line = sr.ReadLine();
					}
				}
				if(filename!="")
				{
					// Prefix test is case-sensitive; stream entries become new track objects that
					// open the player window, with the URL as parameter.
					if(filename.StartsWith("http://") || filename.StartsWith("rtsp://"))
					{
						CategoryObject stream = new CategoryObject();
						stream.playerwindow = true;
						stream.type = "track";
						stream.parameter = filename;
						if(title!="")
							stream.display = title;
						tracks.Add(stream);
					}
					else
					{
						CategoryObject track = (CategoryObject)playList.getPlaylistObject(filename.Trim());
						if(track!=null)
							tracks.Add(track);
					}
				}
				// An entry's File and Title lines are already read: line holds the next entry's.
				if(filename=="")
					line = sr.ReadLine();
			}
			sr.Close();
			// Replace removes the extension text, so "rock.pls" is shown as "rock".
			playlist.display = file.Name.Replace(file.Extension,"");
			playlist.categoryObjects = tracks;
			playlist.parameter = file.FullName;
			playlist.dbfile = file.FullName;
			return playlist;
		}
		/// <summary>
		/// An optional "#EXTM3U" header is skipped; "#EXTINF:seconds,Title" lines name the entry on
		/// the next line, so "#EXTINF:213,Song" gives the title "Song". Stream URLs become tracks,
		/// other non-empty lines are looked up in playList.
		/// </summary>
		private CategoryObject convertM3UToPlaylist(FileInfo file)
		{
			CategoryObject playlist = new CategoryObject();
			ArrayList tracks = new ArrayList();
			StreamReader sr = file.OpenText();
			string line = sr.ReadLine();
			if(line=="#EXTM3U")
				line = sr.ReadLine();
			while(line!=null)
			{
				string title="";
				if(line.StartsWith("#EXTINF:"))
				{
					// The part before the first comma is dropped, leaving only the title text.
					line = line.Replace("#EXTINF:","");
					int comma = line.IndexOf(",");
					line = line.Substring(comma+1);
					title = line;
					line = sr.ReadLine();
				}
				if(line.StartsWith("http://") || line.StartsWith("rtsp://"))
				{
					CategoryObject stream = new CategoryObject();
					stream.playerwindow = true;
					stream.type = "track";
					stream.parameter = line;
					if(title!="")
						stream.display = title;
					tracks.Add(stream);
				}
				else
				{
					if(line!="")
					{
						CategoryObject track = (CategoryObject)playList.getPlaylistObject(line.Trim());
						if(track!=null)
							tracks.Add(track);
					}
				}
				line = sr.ReadLine();
			}
			sr.Close();
			playlist.display = file.Name.Replace(file.Extension,"");
			playlist.categoryObjects = tracks;
			playlist.dbfile = file.FullName;
			playlist.parameter = file.FullName;
			return playlist;
		}
		/// <summary>
		/// Points every playlist entry whose dbfile equals old at newloc.
		/// </summary>
		public void FixM3UDB(string old, string newloc)
		{
			CategoryObject playlistdb = GetDatabase("m3uplaylists");
			for(int i=0; i<playlistdb.categoryObjects.Count;i++)
			{
				CategoryObject co = (CategoryObject)playlistdb.categoryObjects[i];
				if(co.dbfile == old)
					co.dbfile = newloc;
			}
		}
		#endregion
		#region xml text
		/// <summary>
		/// The ampersand is escaped first so the entities added afterwards are not escaped a second
		/// time. Example: "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c".
		/// </summary>
		public static string TextToXML(string text)
		{
			text = text.Replace("&","&amp;");
			text = text.Replace("<","&lt;");
			text = text.Replace(">","&gt;");
			text = text.Replace("'","&apos;");
			text = text.Replace("\"","&quot;");
			return text;
		}
		/// <summary>
		/// Reverses TextToXML for the five entities it writes; for example "a&amp;lt;b" becomes
		/// "a&lt;b".
		/// </summary>
		public static string TextFromXML(string text)
		{
			text = text.Replace("&amp;","&");
			text = text.Replace("&lt;","<");
			text = text.Replace("&gt;",">");
			text = text.Replace("&apos;","'");
			text = text.Replace("&quot;","\"");
			return text;
		}
		#endregion
		#region Plugins
		/// <summary>
		/// Searches the plugins folder and one level of its subfolders; deeper folders are not
		/// scanned. xhelper is created here, before any plugin is loaded.
		/// </summary>
		private void LoadPlugins()
		{
			xhelper = new XHelper(this);
			plugins = new Plugins();
			string dir = GetCurrentDirectory()+"/plugins/";
			if(Directory.Exists(dir))
			{
				DirectoryInfo di = new DirectoryInfo(dir);
				LoadPluginsFromFiles(di.GetFiles());
				DirectoryInfo[] subdirs = di.GetDirectories();
				for(int i=0; i<subdirs.Length;i++)
				{
					DirectoryInfo sub = subdirs[i];
					LoadPluginsFromFiles(sub.GetFiles());
				}
			}
		}
		/// <summary>
		/// Hands the shared helper to every loaded plugin; LoadAll calls this only after all
		/// loading is finished.
		/// </summary>
		private void SetPluginHelpers()
		{
			for(int i=0; i<plugins.plugins.Count;i++)
			{
				XPluginSDK.XPlugin p = (XPluginSDK.XPlugin)plugins.plugins[i];
				p.SetHelper(xhelper);
			}
		}
		/// <summary>
		/// Every class implementing an interface named "XPlugin" is created through its
		/// parameterless constructor. Plugins whose type starts with "IR" are also given to ir, so
		/// IR must exist first, as LoadAll ensures. An exception skips the remaining types of that
		/// DLL only.
		/// </summary>
		private void LoadPluginsFromFiles(FileInfo[] files)
		{
			for(int i=0; i<files.Length;i++)
			{
				FileInfo fi = files[i];
				if(fi.FullName.ToUpper().EndsWith(".DLL"))
				{
					try
					{
						Assembly assem = Assembly.LoadFile(fi.FullName);
						Type[] types = assem.GetTypes();
						for(int j=0; j<types.Length;j++)
						{
							Type t = types[j];
							if(t.IsClass)
							{
								if(t.GetInterface("XPlugin")!=null)
								{
									XPluginSDK.XPlugin plugin = (XPluginSDK.XPlugin)Activator.CreateInstance(t);
									plugins.AddPlugin(plugin);
									string pluginType = plugin.GetPluginType();
									if(pluginType.StartsWith("IR"))
									{
										ir.plugins.Add(plugin);
									}
								}
							}
						}
					}
					catch(Exception ex)
					{
						Console.WriteLine(ex.ToString());
					}
				}
			}
		}
		#endregion
		#region CD monitor
		/// <summary>
		/// Watches optical drives (WMI DriveType 5) by volume serial number. The first snapshot
		/// records each drive's serial; every 5 seconds a new non-empty serial calls SetCD and a
		/// serial that became empty calls UnSetCD. Drives that appear later are not in the snapshot
		/// and are ignored; any exception ends the thread.
		/// </summary>
		public void DiskMonitor()
		{
			try
			{
				System.Management.ObjectQuery query = new System.Management.ObjectQuery("select * from Win32_LogicalDisk where DriveType=5");
				System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query);
				ArrayList drives = new ArrayList();
				System.Management.ManagementObjectCollection disks = searcher.Get();
				foreach(System.Management.ManagementObject disk in disks)
				{
					string[] drive = new string[2];
					drive[0] = disk["Name"].ToString();
					drive[1] = "";
					try
					{
						if(disk["VolumeSerialNumber"]!=null)
							drive[1] = disk["VolumeSerialNumber"].ToString();
					}
					catch(Exception)
					{
					}
					drives.Add(drive);
				}
				while(true)
				{
					disks = searcher.Get();
					foreach(System.Management.ManagementObject disk in disks)
					{
						string name = disk["Name"].ToString();
						string serial = "";
						try
						{
							if(disk["VolumeSerialNumber"]!=null)
								serial = disk["VolumeSerialNumber"].ToString();
						}
						catch(Exception)
						{
						}
						for(int i=0; i<drives.Count;i++)
						{
							string[] drive = (string[])drives[i];
							// Example: drive "D:" recorded with "" now reports "ABCD"; the new
							// serial is stored and SetCD("D:") runs once, not again on later
							// polls.
							if(drive[0]==name && serial!=drive[1] && serial!="")
							{
								drive[1] = serial;
								SetCD(drive[0]);
							}
							else if(drive[0]==name && serial!=drive[1] && serial=="")
							{
								UnSetCD(drive[0]);
								drive[1] = "";
							}
						}
					}
					Thread.Sleep(5000);
				}
			}
			catch(Exception)
			{
			}
		}
		private void UnSetCD(string path)
		{
		}
		/// <summary>
		/// Finds the first media type, in list order, whose comma-separated extensions match a file
		/// or a folder name in the drive root. An "audio cd" type builds a playlist object from the
		/// matching root files and hands it to every client; other types only run their event.
		/// </summary>
		private void SetCD(string path)
		{
			if(Directory.Exists(path))
			{
				MediaType found=null;
				for(int i=0; i<mediaTypes.mediaTypes.Count;i++)
				{
					MediaType mt = (MediaType)mediaTypes.mediaTypes[i];
					string[] extensions = mt.extentions.Split(new char[]{','});
					DirectoryInfo di = new DirectoryInfo(path);
					FileInfo[] files = di.GetFiles();
					for(int j=0; j<files.Length;j++)
					{
						FileInfo fi = files[j];
						for(int k=0; k<extensions.Length;k++)
						{
							// Suffix test on upper-cased names, so "TRACK01.CDA" matches an
							// extension written as ".cda".
							if(fi.FullName.ToUpper().EndsWith(extensions[k].ToUpper()))
							{
								found = mt;
								break;
							}
						}
						if(found!=null)
							break;
					}
					if(found!=null)
						break;
					DirectoryInfo[] dirs = di.GetDirectories();
					for(int j=0; j<dirs.Length;j++)
					{
						DirectoryInfo sub = dirs[j];
						for(int k=0; k<extensions.Length;k++)
						{
							if(sub.FullName.ToUpper().EndsWith(extensions[k].ToUpper()))
							{
								found = mt;
								break;
							}
						}
						if(found!=null)
							break;
					}
					if(found!=null)
						break;
				}
				if(found!=null && found.name=="audio cd")
				{
					string[] extensions = found.extentions.Split(new char[]{','});
					CategoryObject cd = new CategoryObject();
					cd.parameter = path;
					cd.display = "Audio CD "+path;
					DirectoryInfo di = new DirectoryInfo(path);
					FileInfo[] files = di.GetFiles();
					for(int i=0; i<files.Length;i++)
					{
						FileInfo fi = files[i];
						for(int k=0; k<extensions.Length;k++)
						{
							if(fi.FullName.ToUpper().EndsWith(extensions[k].ToUpper()))
							{
								CategoryObject track = new CategoryObject();
								track.parameter = fi.FullName;
								track.playerwindow = true;
								track.SetSetting("trackname",track.display);
								track.type = "track";
								cd.AddCategoryObject(track);
								break;
							}
						}
					}
					if(cd.categoryObjects.Count>0)
					{
						// The new audio CD replaces the previous one here and on each connected
						// client's control.
						audioCD = cd;
						if(socketServer!=null)
						{
							for(int k=0; k<socketServer.clients.Count;k++)
							{
								ClientState cs = (ClientState)socketServer.clients[k];
								cs.control.audioCD = audioCD;
							}
						}
						if(found.runEvent!=null)
						{
							found.runEvent.Run(this);
							// invalCatAt is polled by StartAudioRefresher, which repaints the
							// whole form about 200 ms after this time.
							invalCatAt = DateTime.Now;
						}
					}
				}
				else
				{
					if(found!=null && found.runEvent!=null)
					{
						found.runEvent.Run(this);
						invalCatAt = DateTime.Now;
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Returns false when the web server reports a non-empty error after construction.
		/// </summary>
		public bool StartWebServer(string ipaddress, int port)
		{
			WebServer ws = new WebServer(this,ipaddress,port);
			if(ws.error!="")
				return false;
			else
				return true;
		}
		/// <summary>
		/// Writes a small indented sitemap-style document to "books.xml" in the working directory;
		/// CheckCharacters false lets it write characters XML does not allow.
		/// </summary>
		public void xmltest()
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "  ";
			settings.CheckCharacters = false;
			XmlWriter writer = XmlWriter.Create("books.xml",settings);
			writer.WriteStartDocument();
			writer.WriteStartElement("urlset");
			writer.WriteStartElement("url");
			writer.WriteElementString("loc","");
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
		}
		#region Load all
		/// <summary>
		/// Order matters: button images before screens, IR before plugins, databases before screens
		/// and categories, audio players (which guarantee a non-null playList) before the threads
		/// that read playList, and the setup dialog before SetIRPlugin and server start-up.
		/// </summary>
		public void LoadAll()
		{
			Win32.HiPerfTimer timer = new Win32.HiPerfTimer();
			timer.Start();
			// The first call probes the network and waits up to two seconds, so later callers can
			// use the cached answer.
			ConnectedToNet();
			// An optional remoting configuration file is applied before the default channel is
			// created.
			if(File.Exists("rentevex.exe.config.txt"))
				RemotingConfiguration.Configure("rentevex.exe.config.txt");
			// The TCP remoting channel is registered only once, on tcpchannelport; playlists
			// published later by AddNewZone are reached through it.
			if(channel==null)
			{
				RemotingConfiguration.ApplicationName = "rentevex";
				BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
				provider.TypeFilterLevel = TypeFilterLevel.Full;
				IDictionary props = new Hashtable();
				props["port"] = tcpchannelport;
				channel = new TcpChannel(props,null,provider);
				ChannelServices.RegisterChannel(channel);
			}
			SetStatus("Buttons");
			ImageList();
			findSkinButtons();
			SetStatus("IR");
			ir = new IR(this);
			SetStatus("Plugins");
			LoadPlugins();
			SetStatus("Events");
			eventGroups = new EventGroups(this);
			SetStatus("Databases");
			LoadDatabases();
			SetStatus("Settings");
			// When the configured skin folder is missing, the settings fall back to the "default"
			// skin and are saved immediately.
			if(!Directory.Exists(skinDir))
			{
				xlobbyobj.skinName = "default";
				xlobbyobj.ToXML(this);
				skinDir = GetCurrentDirectory()+"/skins/"+xlobbyobj.skinName+"/";
			}
			spiders = new Spiders(this);
			importTemplates = new ImportTemplates();
			string cacheDir = GetCurrentDirectory()+"/cache/";
			if(!Directory.Exists(cacheDir))
				Directory.CreateDirectory(cacheDir);
			cacheDir = GetCurrentDirectory()+"/cache/category/";
			if(!Directory.Exists(cacheDir))
				Directory.CreateDirectory(cacheDir);
			SetStatus("Resources");
			resources.LoadResources();
			resources.SetTheme(xlobbyobj.skintheme);
			string xmltvDir = GetCurrentDirectory()+"/xmltv";
			if(Directory.Exists(xmltvDir))
			{
				DirectoryInfo di = new DirectoryInfo(xmltvDir);
				FileInfo[] files = di.GetFiles();
				for(int i=0; i<files.Length;i++)
				{
					FileInfo fi = files[i];
					string name = fi.FullName;
					if(name.ToUpper().EndsWith(".XML"))
					{
						LoadChannelListingFrom(fi);
					}
				}
			}
			SetStatus("Screens");
			createUserScreens();
			SetStatus("Audio Players");
			LoadAudioPlayers();
			SetStatus("Editor");
			skinEditor = new SkinEditor(this);
			// Reading Handle forces the window handle to be created on this thread, so later
			// Invoke and BeginInvoke calls on the editor have a handle to target.
			skinEditor.Handle.ToInt32();
			resources.skinEditor = skinEditor;
			resources.UpdateTrees();
			SetStatus("File Types");
			LoadFileTypes();
			SetStatus("Trailer Filters");
			LoadTrailerFilters();
			LoadMediaTypes();
			SetStatus("Setup");
			setupDialog = new Setup(this);
			setupDialog.Handle.ToInt32();
			setupDialog.TopMost = true;
			ir.setup = setupDialog;
			SetIRPlugin(xlobbyobj.irplugin);
			setupDialog.SetDesktopLocation(screenRect.X+20,screenRect.Y+20);
			// Server mode takes precedence; client mode is used only when server mode is off.
			if(xlobbyobj.startInServerMode)
			{
				SetStatus("Starting Server: "+xlobbyobj.startServerAddress);
				setupDialog.StartServer(xlobbyobj.startServerAddress);
			}
			if(!xlobbyobj.startInServerMode && xlobbyobj.startInClientMode)
			{
				SetStatus("Connecting to: "+xlobbyobj.connectServerAddress);
				ConnectToServer(xlobbyobj.connectServerAddress);
			}
			if(xlobbyobj.startWebServer)
			{
				SetStatus("Starting Web Server: "+xlobbyobj.startServerAddress);
				setupDialog.StartWebServer(xlobbyobj.startServerAddress);
			}
			string startUpScreen = xlobbyobj.startUpScreen;
			SetStatus("Browsers");
			LoadBrowsers();
			skinEditor.SetDesktopLocation(screenRect.X+20,screenRect.Y+20);
			// The start form falls back from the configured screen to "menu", and to a new empty
			// "menu" form when the skin has none.
			GdiForm startForm = GetFormByName(startUpScreen);
			if(startForm==null)
			{
				startForm = GetFormByName("menu");
				if(startForm==null)
				{
					startForm = new GdiForm(this,"menu");
					gdiForms.Add(startForm);
				}
			}
			startForm.setDefaultButton();
			LoadFileExplorerCategories();
			SetStatus("Images");
			PreLoadCategoryImages();
			SetStatus("Playlists");
			// Playlist files load in the background, so their entries may appear after the first
			// screen is shown.
			Thread playlistThread = new Thread(new ThreadStart(LoadPlaylists));
			playlistThread.Start();
			SetStatus("Preparing To Start");
			SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
			playList.UpdatePlaylistCategory(this);
			// Enables WndProcTrigger; window messages before this point are not turned into
			// events.
			wndproc = true;
			Thread diskThread = new Thread(new ThreadStart(DiskMonitor));
			diskThread.Start();
			Thread nowPlayingThread = new Thread(new ThreadStart(QuatevioNowPlayingUpdateMonitor));
			nowPlayingThread.Start();
			Thread audioThread = new Thread(new ThreadStart(StartAudioRefresher));
			audioThread.Start();
			Thread memoryThread = new Thread(new ThreadStart(MemoryCleanup));
			memoryThread.Start();
			if(plugins!=null)
			{
				SetPluginHelpers();
			}
			// The start-up event runs on this thread before the first form switch; TriggerGroup
			// does not stop at the first match for "event:startup", so every matching start-up
			// event runs.
			TriggerNoThread("event:startup");
			GotoFormByName(startForm.formName);
			spform = currentscreen;
			if(splash!=null)
			{
				splash.StartExitEvent();
			}
			timer.Stop();
			Console.WriteLine(":LOADEDDDDDDDDDDDDDDDDDDDDDDDDDDDDDDDDD: {0} ms\n", timer.DurationInMilliseconds);
			SaveStartTime(""+timer.DurationInMilliseconds);
			currentscreen.Invalidate();
			currentscreen.Update();
			// BeginInvoke queues both calls on the screen's UI thread instead of running them
			// here.
			currentscreen.BeginInvoke(new MethodInvoker(currentscreen.BringToFront));
			currentscreen.BeginInvoke(new MethodInvoker(currentscreen.Activate));
			currentscreen.FocusTB();
		}
		public void SaveStartTime(string time)
		{
		}
		/// <summary>
		/// An empty name selects the first IR plugin and saves its name in the settings; a name
		/// that matches no plugin leaves the current plugin unchanged.
		/// </summary>
		public void SetIRPlugin(string name)
		{
			bool useFirst=false;
			if(name=="")
				useFirst=true;
			for(int i=0; i<ir.plugins.Count;i++)
			{
				XPluginSDK.XPlugin p = (XPluginSDK.XPlugin)ir.plugins[i];
				if(p.GetName()==name || useFirst)
				{
					if(useFirst)
						xlobbyobj.irplugin = p.GetName();
					else
						xlobbyobj.irplugin = name;
					ir.currentPlugin = p;
					return;
				}
			}
		}
		/// <summary>
		/// The process is killed right after cleanup, so no normal shutdown code runs after this
		/// call.
		/// </summary>
		public void exitQuatevio()
		{
			currentscreen.HideNotifyIcon();
			PreExitQuatevio();
			Process.GetCurrentProcess().Kill();
		}
		/// <summary>
		/// Cleans up, starts a new copy of the executable from the startup folder and kills this
		/// process.
		/// </summary>
		public void StartNewQuatevio()
		{
			PreExitQuatevio();
			string exe = GetCurrentDirectory()+"/rentevex.exe";
			string args = "";
			Process.Start(exe,args);
			Process.GetCurrentProcess().Kill();
		}
		/// <summary>
		/// Waits 20 seconds after start, then every 10 minutes trims the working set and forces a
		/// garbage collection; any exception ends the thread.
		/// </summary>
		private void MemoryCleanup()
		{
			try
			{
				int seconds = 600;
				Thread.Sleep(20000);
				while(true)
				{
					SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
					GC.Collect();
					Thread.Sleep(1000*seconds);
				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Checks every database file once a second and reloads the ones whose write time changed.
		/// </summary>
		public void DBRefresher()
		{
			while(true)
			{
				RefreshAllDBsFromFile();
				Thread.Sleep(1000);
			}
		}
		#endregion
		#region zonegroup functions
		/// <summary>
		/// Zones are compared by class name, so the same zone is never added to the pending group
		/// twice.
		/// </summary>
		public void AddToNewZoneGroup(PlayListControl pc)
		{
			bool found=false;
			for(int i=0; i<newzonegroup.Count;i++)
			{
				PlayListControl existing = (PlayListControl)newzonegroup[i];
				if(existing.classname == pc.classname)
				{
					found=true;
					break;
				}
			}
			if(!found)
				newzonegroup.Add(pc);
		}
		/// <summary>
		/// The first zone's playlist becomes the master; every zone in the group is removed from
		/// all clients and then synced to it. The pending group is cleared even when nothing was
		/// built.
		/// </summary>
		public void CreateNewZoneGroup()
		{
			if(newzonegroup.Count>0 && masterObject!=null)
			{
				PlayList master=null;
				for(int i=0; i<newzonegroup.Count;i++)
				{
					PlayListControl pc = (PlayListControl)newzonegroup[i];
					masterObject.RemoveZoneFromAllClients(pc);
					if(master==null)
						master = pc.playList;
				}
				if(master!=null)
					SynchPlayersToPlaylist(newzonegroup,master);
			}
			newzonegroup = new ArrayList();
		}
		#endregion
		/// <summary>
		/// Nothing happens for an empty address or in fat-client mode; any exception is shown in
		/// the setup dialog's status label.
		/// </summary>
		public void ConnectToServer(string server)
		{
			try
			{
				if(server!="" && !fatclient)
				{
					socketClient = new SocketClient(this);
					socketClient.ConnectAndDownload(server);
				}
			}
			catch(Exception ex)
			{
				setupDialog.setStatusLabel(ex.ToString());
			}
		}
		#region window focus
		public void SetQuatevioForeground()
		{
			if(currentForm!=null)
				Win32Support.SetForegroundWindow(currentscreen.Handle);
		}
		public void SetQuatevioActive()
		{
			if(currentForm!=null)
				Win32Support.SetActiveWindow(currentscreen.Handle);
		}
		public void SetQuatevioFocus()
		{
			if(currentForm!=null)
				Win32Support.SetFocus(currentscreen.Handle);
		}
		/// <summary>
		/// Windows lets a thread bring another thread's window to the foreground only when their
		/// input queues are attached, so the two threads are attached, the window raised and the
		/// queues detached again, with 100 ms pauses between steps.
		/// </summary>
		public static void TransferInput(IntPtr from, IntPtr to)
		{
			IntPtr fromThread = Win32Support.GetWindowThreadProcessId(from,IntPtr.Zero);
			IntPtr toThread = Win32Support.GetWindowThreadProcessId(to,IntPtr.Zero);
			if(fromThread != toThread)
			{
				Win32Support.AttachThreadInput(fromThread,toThread,1);
				Thread.Sleep(100);
				Win32Support.SetForegroundWindow(to);
				Thread.Sleep(100);
				Win32Support.AttachThreadInput(fromThread,toThread,0);
				Thread.Sleep(100);
			}
			Win32Support.SetActiveWindow(to);
			Win32Support.SetFocus(to);
		}
		#endregion
		public System.Windows.Forms.ImageList imageList;
		public Client fatclientClient;
		public System.Runtime.Remoting.Channels.Tcp.TcpChannel channel;
		public ImportTemplates importTemplates;
		public string skinDir;
		/// <summary>
		/// The area, in screen coordinates, that forms are drawn into; client controls set it to
		/// the client size at (0,0).
		/// </summary>
		public Rectangle screenRect;
		public SocketServer socketServer;
		public SocketClient socketClient;
		public bool resetsleep=false;
		public QuateVio xlobbyobj;

		public string status="";
		public Icon Icon=null;
		#region categories
		/// <summary>
		/// Holds wrapper playlists made by SetPlayListControl for controls with no local playlist,
		/// so later calls reuse the same wrapper.
		/// </summary>
		public ArrayList fakeplaylists = new ArrayList(); // created when a animacat is added
		#endregion
		public PlayList playList;
		public GdiForm splash;
		public ZoneImages zoneImages = new ZoneImages();
		public Thread clientListener;
		public bool tapmode=true;
		public bool shuffleslides=false;
		public ArrayList variables = new ArrayList();
		/// <summary>
		/// MinValue means no full repaint is pending; any other value asks StartAudioRefresher for
		/// one about 200 ms later.
		/// </summary>
		public DateTime invalCatAt = DateTime.MinValue;
		public bool serverstarted=false;
		public bool fullscreeninvalidate=false;
		public string abcoverlaycat="";

		#region zonegroup
		public ArrayList newzonegroup = new ArrayList();
		#endregion
		public bool fatclient=false;
		public ArrayList epgs = new ArrayList();

		#region icons
		/// <summary>
		/// Icons cached by GetIcon; extensionList maps an upper-case key to an index in this list.
		/// </summary>
		private ArrayList iconList = new ArrayList();
		private Hashtable extensionList = new Hashtable();
		#endregion
		public bool synchmode = false;
		public MasterObject masterObject = null;
		#region customchannel
		/// <summary>
		/// Port of the remoting TCP channel registered in LoadAll.
		/// </summary>
		public int tcpchannelport = 8001;
		#endregion
		public string datatosend ="";

		#region XPluginSDK
		public XPluginSDK.XPluginHelper xhelper = null;
		#endregion

		public FileTypes fileTypes = null;
		public TrailerFilters trailerFilters = null;
		public bool wndproc= false;
		/// <summary>
		/// Passes the command from Trigger to TriggerThread; each Trigger call overwrites it before
		/// starting its thread.
		/// </summary>
		public string triggerThreadCommand="";

		public EventGroups eventGroups=null;

		public IR ir=null;

		public Spiders spiders=null;

		#region CD
		public CategoryObject audioCD=null;
		#endregion

		#region file explorer
		public Category spiderCategory=null;
		public string spiderNames="";
		#endregion
		#region file explorer
		public MediaTypes mediaTypes = null;
		private ArrayList images = new ArrayList();
		#endregion
		public ArrayList shapes = new ArrayList();
		#region Picture
		public ResourceManager resources=null;
		public Thread slideshow=null;
		public string currentPicture="";
		public ArrayList pictures = new ArrayList();
		public bool showPicture=false;
		#endregion
		#region mimic
		/// <summary>
		/// When set on a client control, form changes on the client are repeated on the main
		/// control.
		/// </summary>
		public bool mimic=false;
		#endregion
		#region plugins
		public Plugins plugins=null;
		#endregion
		#region data synch/locks
		public object AudioPanelKey = new object();
		public object DrawImageKey = new object();
		#endregion
		#region offline
		public CategoryObject offlineCategoryObject=null;
		public Category offlineCategory=null;
		#endregion
		/// <summary>
		/// Held while pictures, button images and databases are swapped, so painting does not see a
		/// half-changed state; client controls use the main control's object.
		/// </summary>
		public object paintKey = new object();

		public ClientState clientState=null;
		public string startScreen="";

		public bool clientmode=false;

		/// <summary>
		/// Compared against the current time by NoActivity; both start at construction time.
		/// </summary>
		public DateTime lastMouseMove = DateTime.Now;
		public DateTime lastKeyboardMove = DateTime.Now;
		public Point lastPoint = new Point(0,0);

		public bool mouseHidden=false;

		public Image picture=null;
		public ArrayList picbuttonCopy = new ArrayList();

		public bool snaptrack=false;

		public GdiForm currentForm=null;
		public GdiForm prevForm=null;

		public ArrayList categories = new ArrayList();
		public ArrayList databases = new ArrayList();
		public ArrayList playlists = new ArrayList();
		public ArrayList channelListings = new ArrayList();

		public bool trailers=true;

		public ArrayList formSkins = new ArrayList();
		public ArrayList gdiForms = new ArrayList();
		public SkinEditor skinEditor=null;


		public Setup setupDialog=null;
		public bool mouselock=false;

		public ArrayList picButtonImages = new ArrayList();

		public bool addalbum=false;
		public bool playalbum=false;
		public bool openalbum=true;
		public bool addplaylist=false;
		public bool playplaylist=true;
		public bool addtrack=false;

		public bool m3uplay=true;
		public bool m3udelete=false;
		public bool m3uup=false;
		public bool m3udown=false;

		public Control maincontrol = null;

		#region Languages
		public Languages languages = null;
		#endregion
		#region GdiDraw
		public GdiDraw gdiDraw = null;
		#endregion

		/// <summary>
		/// Builds a client control that shares the main control's lists, locks and helpers by
		/// reference (databases, playlists, button images and more), so changes made through either
		/// are seen by both, while forms and categories stay separate.
		/// </summary>
		public Control(Control maincontrol,int width,int height)
		{
			this.maincontrol = maincontrol;
			gdiDraw = maincontrol.gdiDraw;
			languages = maincontrol.languages;
			screenRect = new Rectangle(0,0,width,height);

			shapes = maincontrol.shapes;
			xlobbyobj = maincontrol.xlobbyobj;
			plugins = maincontrol.plugins;
			xhelper = maincontrol.xhelper;
			eventGroups = maincontrol.eventGroups;
			ir = maincontrol.ir;
			setupDialog = maincontrol.setupDialog;
			iconList = maincontrol.iconList;
			extensionList = maincontrol.extensionList;
			skinDir = maincontrol.skinDir;

			DrawImageKey = maincontrol.DrawImageKey;
			AudioPanelKey = maincontrol.AudioPanelKey;
			fileTypes = maincontrol.fileTypes;
			trailerFilters = maincontrol.trailerFilters;
			importTemplates = maincontrol.importTemplates;
			databases = maincontrol.databases;
			picButtonImages = maincontrol.picButtonImages;
			spiders = maincontrol.spiders;
			// The resource manager is bound to the main control rather than to this client
			// instance.
			resources = new ResourceManager(maincontrol);
			playlists = maincontrol.playlists;
			LoadFileExplorerCategories();
			createUserScreens();
			// startScreen still holds its empty initial value here, so unless some form has an
			// empty name the "menu" form is used.
			GdiForm gf = GetFormByName(startScreen);
			if(gf!=null)
			{
				currentForm = gf;
			}
			else
			{
				if(currentForm == null)
				{
					currentForm = GetFormByName("menu");
					if(currentForm == null)
					{
						currentForm = new GdiForm(this,"menu");
						gdiForms.Add(currentForm);
					}
				}
			}

			PreLoadCategoryImages();

			SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);

			currentForm.loadBackground();

			playList = maincontrol.playList;

			currentForm.ToggleButtons();
			playList.UpdatePlaylistCategory(this);

			paintKey = maincontrol.paintKey;
			xlobbyobj = maincontrol.xlobbyobj;

			// Each client control runs its own refresher thread that repaints its forms.
			Thread andThread = new Thread(new ThreadStart(StartAudioRefresher));
			andThread.Start();
		}



		/// <summary>
		/// Forwards the removal to every client control first, then drops the group cover from each
		/// local category that uses the sender's database.
		/// </summary>
		public void RemoveCategoryGroupCover(CategoryObject co,Category sender)
		{
			if(socketServer!=null)
			{
				foreach(ClientState cs in socketServer.clients)
				{
					cs.control.RemoveCategoryGroupCover(co,sender);
				}
			}
			foreach(Category c in categories)
			{
				if(sender.dbname == c.dbname)
				{
					c.RemoveGroupCover(co);
				}
			}
		}

		/// <summary>
		/// Case-insensitive test against the shape names added in the main constructor.
		/// </summary>
		public bool IsShape(string name)
		{
			bool isShape = false;
			for(int i=0; i<shapes.Count;i++)
			{
				if( name.ToUpper() == ((string)shapes[i]).ToUpper()) isShape = true;
			}
			return isShape;
		}

		#region Status mechanism
		/// <summary>
		/// Repaints only the "position-status" button and forces the paint at once with Update, so
		/// progress shows even while the UI thread is busy loading; exceptions are ignored.
		/// </summary>
		public void SetStatus(string status)
		{
			this.status = status;
			try
			{
				if(currentForm!=null)
				{
					PicButton p = currentForm.getPicButton("position-status");
					if(p!=null)
					{
						currentForm.Invalidate(p.rect);
						currentForm.Update();
					}
				}
			}
			catch(Exception)
			{
			}
		}
		#endregion

		#region Xnet stuff, and detect no activity
		public void LoadMediaTypes()
		{
			mediaTypes = new MediaTypes(this);
		}
		public void LoadFileTypes()
		{
			fileTypes = new FileTypes(this);
		}
		/// <summary>
		/// A fat client disconnects itself from the master and unregisters its channel; a master
		/// disconnects all of its clients. Failures are ignored in both cases.
		/// </summary>
		public void DisconnectFromXNet()
		{
			if(masterObject != null && fatclient)
			{
				try
				{
					if(fatclientClient !=null)
					{
						masterObject.Disconnect(fatclientClient);
						masterObject=null;
						setupDialog.ClearClientInvoke();
					}
				}
				catch(Exception)
				{
				}
				try
				{
					ChannelServices.UnregisterChannel(channel);
				}
				catch(Exception)
				{
				}
			}
			else if(masterObject!=null)
			{
				try
				{
					masterObject.DisconnectAllClients();
				}
				catch(Exception)
				{
				}
			}
		}
		public void LoadTrailerFilters()
		{
			trailerFilters = new TrailerFilters();
		}
		#endregion

		#region Database and Spiders

		/// <summary>
		/// Repaints the union of the buttons' rectangles in a single Invalidate call on the current
		/// form.
		/// </summary>
		public void InvalidatePicButtonsInArray(ArrayList buttons)
		{
			Rectangle next = System.Drawing.Rectangle.Empty;
			for(int i=0; i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				Rectangle newr = p.rect;
				if(next == System.Drawing.Rectangle.Empty) next = newr;
				else next = Rectangle.Union(next,newr);
			}
			currentForm.Invalidate(next);
		}
		#endregion

		#region Category Listings

		/// <summary>
		/// Exact, case-sensitive match on the listing name; returns null when none matches.
		/// </summary>
		public ChannelListing getChannelListingByName(string name)
		{
			ChannelListing c=null;
			for (int i = 0; i < channelListings.Count; ++i)
			{
				ChannelListing t = (ChannelListing)channelListings[i];
				if (t.name == name)
				{
					c = t;
					break;
				}
			}
			return c;
		}
		/// <summary>
		/// Keeps a binary cache beside each guide file: "guide.xml" is cached as "guide.dat". The
		/// cache is used when its stored file date equals the XML write time; otherwise the XML is
		/// parsed again and the cache rewritten.
		/// </summary>
		public void LoadChannelListingFrom(FileInfo file)
		{
			string filename = file.FullName;
			string filenameBinary = file.FullName.Replace(file.Extension,"")+".dat";
			string sname = file.Name.Replace(file.Extension,"");
			bool doImport=true;
			ChannelListing found=null;

			DateTime writedate = System.IO.File.GetLastWriteTime(filename);
			if(File.Exists(filenameBinary))
			{
				SetStatus("Program Guide: "+sname);
				found = ChannelListing.deserializeFromBinary(filenameBinary);
				if(found.fileDate ==writedate)
					doImport=false;
			}

			if(doImport)
			{
				SetStatus("Building Guide: "+sname);

				XmlSerializer xs = new XmlSerializer(typeof(tv));
				System.IO.FileStream fs= new FileStream(filename,System.IO.FileMode.Open);
				tv tvsettings = (tv)xs.Deserialize(fs);

				found = new ChannelListing(tvsettings,writedate,sname);
				found.serializeToBinary(filenameBinary);

				fs.Close();
			}
			if(found!=null)
			{
				channelListings.Add(found);
			}
		}
		/// <summary>
		/// Reloads a listing only when its XML file is newer than the loaded copy; the new listing
		/// replaces the old one and every open EPG reloads.
		/// </summary>
		public void RefreshChannelListing(ChannelListing listing)
		{
			ChannelListing found=null;
			string dir = GetCurrentDirectory()+"/xmltv";

			string filename = dir+"/"+listing.name+".xml";
			string filenameBinary = dir+"/"+listing.name+".dat";
			if(File.Exists(filename))
			{
				DateTime writedate2 = System.IO.File.GetLastWriteTime(filename);
				if(writedate2 > listing.fileDate)
				{
					XmlSerializer xs = new XmlSerializer(typeof(tv));
					System.IO.FileStream fs= new FileStream(filename,System.IO.FileMode.Open);
					tv tvsettings = (tv)xs.Deserialize(fs);

					found = new ChannelListing(tvsettings,writedate2,listing.name);
					found.serializeToBinary(filenameBinary);

					if(found!=null)
					{
						channelListings.Add(found);
						channelListings.Remove(listing);
						UpdateEPGs();
					}
					fs.Close();
				}
			}
		}
		public void UpdateEPGs()
		{
			// this will update epgs that have already been created with the new data
			// that was imported
			for(int i=0; i<epgs.Count;i++)
			{
				EPG e = (EPG)epgs[i];
				// this will reload the listing
				e.ReloadListing();
			}
			currentForm.Invalidate();
		}
		#endregion

		public Image ImageFromFile(string filename)
		{
			filename = ImageFromSkin(filename);
			FileStream fs = new FileStream(filename,FileMode.Open,FileAccess.Read);
			// GDI+ reads the stream for as long as the image lives, so it is given a copy that stays open
			MemoryStream ms = new MemoryStream();
			fs.CopyTo(ms);
			Image returnImage = Image.FromStream(ms);
			fs.Close();
			return returnImage;
		}

		public string ImageFromSkin(string filename)
		{
            string pathname;
            if (filename.StartsWith("skin://"))
            {
                pathname = filename.Replace("skin://", "");
                pathname = pathname.Replace("\\", "/");
                filename = this.skinDir + pathname;
            }
            else
            {
                int colon = filename.IndexOf("://");
                if (colon != -1)
                {
                    string path = filename.Substring(0, colon);
                    string locDLL = GetCurrentDirectory() + "/" + path + "/";
                    if (System.IO.Directory.Exists(locDLL))
                    {
                        pathname = filename.Replace(path + "://", "");
                        pathname = pathname.Replace("\\", "/");
                        filename = locDLL + pathname;
                    }
                }
            }

			return filename;
		}
		/// <summary>
		/// Under paintKey, disposes the old picture and loads the new one scaled to the screen;
		/// with increasesmallerresolution set, smaller images are enlarged too. currentPicture is
		/// cleared first, so after a failed load it stays empty.
		/// </summary>
		public void ShowPicture(string filename)
		{
			if(File.Exists(filename))
			{
				Monitor.Enter(paintKey);
				try
				{
					if(picture!=null)
						picture.Dispose();
				}
				catch(Exception){}
				currentPicture="";
				try
				{
					Image img = ImageFromFile(filename);
					bool preserveOneToOne = false;
					if(xlobbyobj.increasesmallerresolution)
						preserveOneToOne=true;

					picture = preserveRatio(screenRect.Width, screenRect.Height,img, preserveOneToOne);
					currentPicture = filename;
					showPicture = true;
				}
				catch(Exception){}
				Monitor.Exit(paintKey);
				currentForm.Invalidate();
			}
		}
		/// <summary>
		/// Wraps to the first picture after the last; when currentPicture is not in the list
		/// IndexOf gives -1, so the first picture is shown.
		/// </summary>
		public void NextPicture()
		{
			int curIndex = pictures.IndexOf(currentPicture);
			curIndex++;
			if(curIndex<pictures.Count)
			{
				ShowPicture((string)pictures[curIndex]);
			}
			else
			{
				if(pictures.Count>0)
					ShowPicture((string)pictures[0]);
			}
		}
		/// <summary>
		/// Stepping back from the first picture shows the last one; the size&gt;0 test means a list
		/// with a single picture shows nothing new.
		/// </summary>
		public void PrevPicture()
		{
			int curIndex = pictures.IndexOf(currentPicture);
			curIndex--;
			if(curIndex>=0)
			{
				ShowPicture((string)pictures[curIndex]);
			}
			else
			{
				int size=pictures.Count-1;
				if(size>0)
					ShowPicture((string)pictures[size]);
			}
		}
		/// <summary>
		/// Collects the pictures under the category's current object, shows the first and starts
		/// the slideshow thread; nothing happens for an empty list.
		/// </summary>
		public void StartSlideShow(Category cat)
		{
			if(cat.currentObject!=null)
			{
				// clear all the pictures first
				LoadPicturesClear(cat.currentObject);

				if(pictures.Count>0)
				{
					showPicture=true;
					string firstpic = (string)pictures[0];
					ShowPicture(firstpic);
					slideshow  = new Thread(new ThreadStart(RunSlideShow));
					slideshow.Start();
				}
			}
		}
		/// <summary>
		/// tempslidespeed is the delay in seconds, taken from the settings when it is 0. The wait
		/// is counted in one-second sleeps, so a change to tempslidespeed takes effect during the
		/// current wait; the loop runs until the thread is aborted.
		/// </summary>
		public void RunSlideShow()
		{
			int speed=2*1000;
			try
			{
				if(tempslidespeed == 0)
				{
					tempslidespeed = 2000;
					tempslidespeed = xlobbyobj.slideShowSpeed;
				}
				speed = tempslidespeed*1000;
			}
			catch(Exception)
			{
			}
			Thread.Sleep(speed);
			while(true)
			{
				// resetsleep skips exactly one advance and clears itself.
				if(!resetsleep)
					NextPicture();
				else
					resetsleep=!resetsleep;
				int count=0;
				while(true)
				{
					Thread.Sleep(1*1000);
					count++;
					if(count >= tempslidespeed)
					{
						break;
					}
				}
			}
		}
		/// <summary>
		/// The shuffle is one-shot: shuffleslides is cleared after use, so the next load keeps file
		/// order.
		/// </summary>
		public void LoadPicturesClear(CategoryObject co)
		{
			pictures.Clear();
			LoadPictures(co);
			if(shuffleslides)
			{
				ShuffleInPlace(pictures);
				shuffleslides=false;
			}
		}
		/// <summary>
		/// Walks from the last index down, swapping each element with one chosen by Random.Next(n),
		/// which returns a value below n.
		/// </summary>
		public static void ShuffleInPlace(ArrayList source)
		{
			Random RNG = new Random();
			for (int n = source.Count - 1; n > 0; n--)
			{
				int k = RNG.Next(n);
				object temp = source[n];
				source[n] = source[k];
				source[k] = temp;
			}
		}
		/// <summary>
		/// Walks the tree recursively: containers of tracks contribute their cover art, other
		/// containers are searched deeper, and leaves contribute their parameter when it is a
		/// picture file, else their cover art if that file exists.
		/// </summary>
		public void LoadPictures(CategoryObject co)
		{
			for(int i=0; i<co.categoryObjects.Count;i++)
			{
				CategoryObject node = (CategoryObject)(co.categoryObjects[i]);
				if(node.ObjectsAreTracks())
				{
					if(File.Exists(node.coverArtFile))
						pictures.Add(node.coverArtFile);
				}
				else if(node.categoryObjects.Count>0)
				{
					LoadPictures(node);
				}
				else
				{
					if(IsPicture(node.parameter))
						pictures.Add(node.parameter);
					else if(File.Exists(node.coverArtFile))
						pictures.Add(node.coverArtFile);
				}
			}
		}

		/// <summary>
		/// Case-insensitive suffix test without a dot, so "photo.JPG" is a picture and so is any
		/// name ending in "gif".
		/// </summary>
		public static bool IsPicture(string filename)
		{
			bool isPic=false;
			string[] picts = new string[]{"png","bmp","jpg","jpeg","gif","tif","ico"};
			foreach(string pict in picts)
			{
				string s = pict.ToUpper();
				if(filename.ToUpper().EndsWith(s))
				{
					isPic=true;
					break;
				}
			}
			return isPic;
		}
		/// <summary>
		/// Case-insensitive; if several listings share the name, the last one wins.
		/// </summary>
		public ChannelListing GetListing(string  name)
		{
			ChannelListing cl=null;
			foreach(ChannelListing c in channelListings)
			{
				if(c.name.ToUpper() == name.ToUpper())
				{
					cl=c;
				}
			}
			return cl;
		}
		/// <summary>
		/// For each overlay to remove, restores the original ids and texts, removes any web browser
		/// control from the screen, resets button states, fires the overlay's exit event and tells
		/// plugins; the form's current button is restored afterwards.
		/// </summary>
		public void RemoveOverlay(GdiForm gf,bool invalidate)
		{
			if(gf.overlays.Count<=0)
			{
				return;
			}
			if(gf.currentButton!=null)
				gf.currentButton.setStatus("up");
			ArrayList removeGf = gf.GetOverlaysToRemove();
			for(int j=0;j<removeGf.Count;j++)
			{
				GdiForm g = (GdiForm)removeGf[j];
				g.overlaydialog=false;
				for(int i=0; i<g.formSkin.buttonPositions.buttons.Count;i++)
				{
					PicButton p = (PicButton)g.formSkin.buttonPositions.buttons[i];
					if(p.originalid!="")
					{
						p.id = p.originalid;
					}
					if(p.originaltext!="") p.text = p.originaltext;
					if(p.axWebBrowser1!=null)
					{
						// if a browser was created then remove it
						this.currentscreen.Controls.Remove(p.axWebBrowser1);
					}
					p.setStatus("up");
				}
				g.StartExitEvent();
				gf.overlays.Remove(g);
				if(xhelper!=null)
				{
					XPluginSDK.XLEventArgs e = new XPluginSDK.XLEventArgs();
					e.eventEnum = XPluginSDK.XLEventEnum.overlayRemoved;
					e.eventData  = g.formName;
					xhelper.OnXLEvent(e);
				}
			}

			GC.Collect();

			gf.RestoreCurrentButton();

			if(invalidate)
				gf.Invalidate();
		}
		public void SetupPlaylistCategories2()
		{
			for(int i=0; i<playlists.Count;i++)
			{
				PlayList playList = (PlayList)playlists[i];
				playList.UpdatePlaylistCategory(this);
			}
		}

		/// <summary>
		/// Matches a shell drive item when its display name contains the letter after the first
		/// character, as in "DVD Drive (D:)", or when its path equals the mount point, then invokes
		/// the eject verb by its menu text including the accelerator ampersand.
		/// </summary>
		public void EjectDrive(string driveletter)
		{
			// a drive is named by its letter on Windows ("D:") and by its mount point here ("/media/cdrom")
			string mountpoint = driveletter;
			driveletter = driveletter.ToUpper();
			if(!driveletter.EndsWith(":"))
				driveletter += ":";
			Shell32.Shell shell = new Shell32.ShellClass();

			Shell32.Folder3 folder3 = (Shell32.Folder3)shell.NameSpace("/");

			//Now get the COM property for the ParentFolder - this is the "Local Computer" folder object

			folder3 = (Shell32.Folder3)folder3.ParentFolder;

			//Now list the contents of this "Local Computer" folder object - these include drive plus specific shell type objects

			Shell32.FolderItems3 folderitems3 = (Shell32.FolderItems3)folder3.Items();


			//Now enumerate each of these items in turn and eject the matching drive

			foreach (Shell32.FolderItem2 folderitem2 in folderitems3)
			{
				if(folderitem2.Name.IndexOf(driveletter)>0 || folderitem2.Path == mountpoint)
				{
					folderitem2.InvokeVerb("E&ject");
				}
			}

		}

		/// <summary>
		/// Caches icons by an upper-case key: the extension for files (text after the last '.'),
		/// the full parameter for links, and "\" for plain folders. Example: "C:\music\a.mp3" gives
		/// the key "MP3", so every mp3 shares one icon.
		/// </summary>
		public Icon GetIcon(CategoryObject co)
		{
			Icon i=null;
			string extension = co.parameter;


			if(!co.folder)
			{
				string[] bits = co.parameter.Split('.');
				extension= (string)bits.GetValue(bits.GetUpperBound(0));

				if(co.folderItem!=null && co.folderItem.IsLink)
					extension = co.parameter;
			}
			else
			{
				if( co.folderItem!=null )
				{
					if(extension == "EntireNetwork4")
					{

					}
					else if( co.folderItem.Type == "File Folder" || co.folderItem.Type == "")
						extension = "\\";
				}

			}

			// A key seen before reuses the icon stored at its index in iconList instead of asking
			// the shell again.
			if(extensionList.ContainsKey(extension.ToUpper()))
			{
				int index = (int)extensionList[extension.ToUpper()];
				i = (Icon)iconList[index];
			}
			else
			{
				Icon ico = null;
				if(extension == "\\")
					ico = IconHelper.IconReader.GetFolderIcon2(IconHelper.IconReader.IconSize.Large,
						IconHelper.IconReader.FolderType.Closed);
				else if(extension == "EntireNetwork")
				{
					IntPtr large;
					IntPtr small;
					ExtractIconEx("Shell32.dll",13,out large, out small,1);
					ico = Icon.FromHandle(small);
				}
				else
					ico = IconHelper.IconReader.GetFileIcon(co.parameter,IconHelper.IconReader.IconSize.Large,false);
				iconList.Add(ico);
				extensionList.Add(extension.ToUpper(), (iconList.Count-1));
				i=ico;
			}

			return i;
		}

		#region WebServer stuff

		/// <summary>
		/// Without a master, the local playlist's class name; with a master, the class name of its
		/// remote control; "none" when there is no playlist.
		/// </summary>
		public string CurrentZone()
		{
			string currentzone = "none";
			if(masterObject==null)
			{
				if(playList!=null)
				{
					currentzone=playList.classname;
				}
			}
			else
			{
				if(playList!=null && playList.playListControl!=null)
				{
					currentzone=playList.playListControl.classname;
				}
			}
			return currentzone;
		}

		/// <summary>
		/// Matches a zone by name, case-insensitively, and otherwise as a 1-based number, so "2"
		/// selects zones[1]; returns null without a master or on no match.
		/// </summary>
		public PlayListControl GetZone(string name)
		{
			PlayListControl p=null;
			if(masterObject!=null)
			{
			ArrayList zones = masterObject.zones;
			for(int i=0; i<zones.Count;i++)
			{
				PlayListControl pc = (PlayListControl)zones[i];
				if(pc.classname.ToUpper() == name.ToUpper())
				{
					p=pc;
					break;
				}
			}
			if(p==null)
			{
				try
				{
					int num = int.Parse(name);
					num--;
					if(num >=0 && num <zones.Count)
					{
						p =(PlayListControl)zones[num];
					}
				}
				catch(Exception){}
			}
			}
			return p;
		}

		/// <summary>
		/// In synch mode the zone is collected for the next zone group instead of being switched
		/// to.
		/// </summary>
		public void SetZone(string name)
		{
			PlayListControl pc = GetZone(name);
			if(pc!=null)
			{
				if(synchmode)
				{
					AddToNewZoneGroup(pc);
				}
				else
				{
					SetPlayListControl(pc);
				}
			}
		}
		/// <summary>
		/// Without a master, moves to the next local playlist and wraps to the first; with one,
		/// selects the zone after the current control in the master's list, wrapping to zone 0.
		/// </summary>
		public void NextZone()
		{
			if(masterObject==null)
			{
			if(playList!=null && playlists.Count>0)
			{
				int index = playlists.IndexOf(playList);
				index++;
				if(index < playlists.Count)
					playList = (PlayList)playlists[index];
				else
					playList = (PlayList)playlists[0];
			}
			playList.UpdatePlaylistCategory(this);
			}
			else
			{
				if(playList!=null && playList.playListControl !=null)
				{
					PlayListControl aa = playList.playListControl;
					ArrayList zones = masterObject.GetAllZones();
					for(int i=0; i<zones.Count;i++)
					{
						PlayListControl pc = (PlayListControl)zones[i];
						if(pc==aa)
						{
							if(i+1 < zones.Count)
							{
								PlayListControl a2 = (PlayListControl)zones[i+1];
								SetPlayListControl(a2);
							}
							else
							{
								PlayListControl a2 = (PlayListControl)zones[0];
								SetPlayListControl(a2);
							}
						}
					}
				}
			}

		}
		/// <summary>
		/// Mirror of NextZone: moves one zone back and wraps to the last.
		/// </summary>
		public void PrevZone()
		{
			if(masterObject==null)
			{
			if(playList!=null && playlists.Count >0)
			{
				int index = playlists.IndexOf(playList);
				index--;
				if(index>=0)
					playList = (PlayList)playlists[index];
				else
					playList = (PlayList)playlists[playlists.Count-1];
			}
			playList.UpdatePlaylistCategory(this);
			}
			else
			{
				if(playList!=null && playList.playListControl !=null)
				{
					PlayListControl aa = playList.playListControl;
					ArrayList zones = masterObject.GetAllZones();
					for(int i=0; i<zones.Count;i++)
					{
						PlayListControl pc = (PlayListControl)zones[i];
						if(pc==aa)
						{
							if(i-1 < zones.Count && i-1 >=0)
							{
								PlayListControl a2 = (PlayListControl)zones[i-1];
								SetPlayListControl(a2);
							}
							else
							{
								PlayListControl a2 = (PlayListControl)zones[zones.Count-1];
								SetPlayListControl(a2);
							}
						}
					}
				}
			}

		}
		#endregion

		#region audio players
		/// <summary>
		/// Returns the name of the folder that contains the player, so each player is identified by
		/// its installation folder.
		/// </summary>
		private string GetClassName(string file)
		{
			FileInfo fi = new FileInfo(file);
			return fi.Directory.Name;
		}
		/// <summary>
		/// The classname argument is replaced by the player's folder name; one folder name is
		/// mapped to the fixed class name used elsewhere. A new playlist is published over remoting
		/// under its class name, and a class name already present is skipped.
		/// </summary>
		private void AddNewZone(string player, string classname, int vol)
		{
			classname = GetClassName(player);
			if(classname.ToUpper()=="WINAMP")
				classname = "Winamp v1.X";
			bool found=false;
			for(int i=0; i<playlists.Count;i++)
			{
				PlayList pl = (PlayList)playlists[i];
				if(classname == pl.classname)
				{
					found=true;
					break;
				}
			}
			if(!found)
			{
				PlayList newPL = new PlayList(this,player,classname,vol);
				playlists.Add(newPL);
				RemotingServices.Marshal(newPL.playListControl,classname);
			}
		}
		/// <summary>
		/// Returns the volume of the player at that location, or -1 when none is loaded from it.
		/// </summary>
		public int GetVolume(string player)
		{
			int vol=-1;
			for(int i=0; i<playlists.Count;i++)
			{
				PlayList pl = (PlayList)playlists[i];
				if(player == pl.audioPlayer.playerLocation)
				{
					vol = pl.audioPlayer.GetVolume();
					break;
				}
			}
			return vol;
		}
		public void clearPlaylist()
		{
			playList.audioPlayer.stop();
			playList.clearPlaylist();
			playList.audioPanel.setImage(null);
			playList.audioPanel.setNextImage(null);
		}
		/// <summary>
		/// The same file is never added twice; the first player uses the fixed class name argument,
		/// but AddNewZone derives the name from the folder anyway.
		/// </summary>
		public void AddAudioPlayer(string file)
		{
			bool found=false;
			ArrayList list = xlobbyobj.audioplayers;
			for(int i=0;i<list.Count;i++)
			{
				string oldfile = (string)list[i];
				if(file == oldfile)
				{
					found=true;
					break;
				}
			}
			if(!found)
			{
				list.Add(file);
				if(list.Count==1)
					AddNewZone(file,"Winamp v1.x",-1);
				else
					AddNewZone(file,"",-1);
			}
		}
		#endregion
		/// <summary>
		/// Removes the first matching entry and unloads the playlist whose class name is the
		/// player's folder name.
		/// </summary>
		public void RemoveAudioPlayer(string file)
		{
			// loop though old file. 
			ArrayList list = xlobbyobj.audioplayers;
			for(int i=0;i<list.Count;i++)
			{
				string oldfile = (string)list[i];
				if(file == oldfile)
				{
					list.RemoveAt(i);

					// remove the old playlist player
					RemovePlaylistByClassName(GetClassName(file));
					break;
				}
			}
		}
		public void RemovePlaylistByClassName(string name)
		{
			for(int i=0; i<playlists.Count;i++)
			{
				PlayList pl = (PlayList)playlists[i];
				if(pl.classname == name)
				{
					pl.audioPlayer.unloadAudioPlayer();
					playlists.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Volumes are matched to players by index, defaulting to -1 when the list is shorter; each
		/// entry must be a boxed int. Afterwards playList is guaranteed non-null, which the
		/// refresher threads rely on.
		/// </summary>
		public void LoadAudioPlayers()
		{
			string winamp = "Winamp v1.x";


			ArrayList audioplayers = xlobbyobj.audioplayers;
			ArrayList vols = xlobbyobj.volumes;

			for(int i=0;i<audioplayers.Count;i++)
			{
				string file = (string)audioplayers[i];
				int vol = -1;
				if(i<vols.Count)
					vol = (int)vols[i];
				if(i==0 && audioplayers.Count==1)
					AddNewZone(file,winamp,vol);
				else
					AddNewZone(file,"" ,vol);
			}

			// The short pause comes before bringing the setup dialog or the main screen back to
			// the front.
			Thread.Sleep(500);
			if(setupDialog!=null && setupDialog.Visible)
				setupDialog.Activate();
			else
			{
				currentscreen.BeginInvoke(new MethodInvoker(currentscreen.BringToFront));
				currentscreen.BeginInvoke(new MethodInvoker(currentscreen.Activate));
			}

			if(playlists.Count>0)
			{
				if(playList!=null && playList.classname!="")
				{

				}
				else
					playList = (PlayList)playlists[0];
			}
			else
			{
				if(playList==null)
					playList = new PlayList(this,"",winamp,-1);
			}
		}
		public void SynchAllPlayersToCurrentPlaylist()
		{
			playList.SynchAllPlayers();
		}
		/// <summary>
		/// The master is cleared and stopped, every other zone is stopped, cleared and registered
		/// as a listener of the master, and then the master starts playing.
		/// </summary>
		public void SynchPlayersToPlaylist(ArrayList playlists, PlayList playList)
		{
			playList.playListControl.ClearListeners();
			int pos = playList.playListControl.getPositionInMilliseconds();
			playList.playListControl.ClearPlayList();
			playList.playListControl.Stop();
			for(int i=0; i<playlists.Count;i++)
			{
				PlayListControl pc = (PlayListControl)playlists[i];
				if(pc.playList != playList)
				{
					pc.playList.stop();
					pc.playList.clearPlaylist();
					playList.AddListenerPlayer(pc);
				}
			}
			playList.playListControl.Play();
		}
		public void UnLoadAudioPlayers()
		{
			for(int i=0;i<playlists.Count;i++)
			{
				PlayList p  = (PlayList)playlists[i];
				p.audioPlayer.unloadAudioPlayer();
			}
		}
		/// <summary>
		/// The command is resolved here, on the caller's thread, and run on a new thread so the
		/// caller is not blocked by the events it starts.
		/// </summary>
		public void Trigger(string command)
		{
			triggerThreadCommand = ConvertToAliasCommand(command);
			Thread runThread = new Thread(new ThreadStart(TriggerThread));
			runThread.Start();
		}
		/// <summary>
		/// "ir:irid:XYZ" becomes "ir:command:" plus the alias that IR returns for XYZ; anything
		/// else passes through unchanged.
		/// </summary>
		string ConvertToAliasCommand(string input)
		{
			if(input.StartsWith("ir:irid:"))
			{
				 string irid = input.Replace("ir:irid:","");
				 return "ir:command:"+ir.GetAliasCommand(irid);
			}
			return input;
		}

		public void TriggerNoThread(string command)
		{
			TriggerGroups(ConvertToAliasCommand(command),eventGroups.eventGroups);
		}


		public void TriggerThread()
		{
			string command = triggerThreadCommand;
			TriggerGroups(command,eventGroups.eventGroups);
		}

		#region WndProc messages
		/// <summary>
		/// After start-up, window messages accepted by the event groups become commands: WParam 5
		/// and LParam 10 give "os:send message:5:10".
		/// </summary>
		public void WndProcTrigger(Message m)
		{
			if(wndproc)
			{
				if(eventGroups != null && eventGroups.IsTrigger(m.WParam, m.LParam))
				{
					Trigger("os:send message:"+(int)m.WParam+":"+(int)m.LParam);
				}
			}
		}
        #endregion

		#region command
		/// <summary>
		/// Events of the current form's buttons are tried before global groups; each overlay
		/// button's event is inserted at the front so overlays win, and the first event that
		/// handles the command stops the search.
		/// </summary>
		private void TriggerGroups(string command,ArrayList eventGroups)
		{
			bool foundCommand=false;
			ArrayList overlayButtons = currentForm.GetOverlayButtons();
			ArrayList events = new ArrayList();
			// get all events
			for(int i=0; i<currentForm.formSkin.buttonPositions.buttons.Count;i++)
			{
				PicButton p = (PicButton)currentForm.formSkin.buttonPositions.buttons[i];
				if(p.eventHolder!=null)
				{
					if(!(overlayButtons.IndexOf(p)==-1))
						events.Insert(0,p.eventHolder);
					else
					{
						events.Add(p.eventHolder);
					}
				}
			}

			// first event has the precedence
			for(int i=0;i<events.Count;i++)
			{
				Event e = (Event)events[i];
				foundCommand = TriggerEvent(e,command,false);
				if(foundCommand)
				{
					break;
				}
			}
			if(!foundCommand)
			{
				// Global hardkey triggers are matched with ":True" appended, so the same key can
				// bind differently on a button and globally.
				if(command.StartsWith("client:hardkey:"))
				{
					command+=":True";
				}
				foundCommand = TriggerGroup(command,eventGroups,true);
			}
			if(foundCommand)
				currentForm.Invalidate();
		}
		/// <summary>
		/// Searches depth-first through each group's events and then its nested groups, stopping at
		/// the first match; "event:startup" is the exception and keeps going so every start-up
		/// event runs.
		/// </summary>
		private bool TriggerGroup(string command, ArrayList eventGroups,bool global)
		{
			bool didTrigger = false;
			for(int i=0;i<eventGroups.Count;i++)
			{
				EventGroup eg = (EventGroup)eventGroups[i];
				for(int j =0;j<eg.events.Count;j++)
				{
					Event e = (Event)eg.events[j];
					didTrigger = TriggerEvent(e,command,global);

					if(didTrigger && command != "event:startup")
					{
						break;
					}
				}
				if(didTrigger  && command != "event:startup")
				{
					break;
				}
				if(eg.eventGroups.Count>0)
				{
					didTrigger = TriggerGroup(command,eg.eventGroups,global);
					if(didTrigger  && command != "event:startup")
					{
						break;
					}
				}
			}
			return didTrigger;
		}
		#endregion

		#region picbutton
		/// <summary>
		/// Applies the text to buttons with this id on every form, not only the current one, then
		/// repaints them.
		/// </summary>
		public void SetPicButtonText(string id, string text)
		{
			ArrayList buttons = getButtonsByID(id);
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				p.text = text;
			}
			InvalidatePicButtonsInArray(buttons);
		}
		/// <summary>
		/// Advances the page of every button with this id by one; no upper bound is applied here.
		/// </summary>
		public void SetPicButtonNextPage(string id)
		{
			ArrayList buttons = getButtonsByID(id);
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				p.page++;
			}
			InvalidatePicButtonsInArray(buttons);
		}
		public void SetPicButtonPrevPage(string id)
		{
			ArrayList buttons = getButtonsByID(id);
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				p.page--;
			}
			InvalidatePicButtonsInArray(buttons);
		}
		public void ShowButton(string id)
		{
			ArrayList buttons = getButtonsByID(id);
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				p.hidden = false;
			}
			InvalidatePicButtonsInArray(buttons);
		}
		public void HideButton(string id)
		{
			ArrayList buttons = getButtonsByID(id);
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				p.hidden = true;
			}
			InvalidatePicButtonsInArray(buttons);
		}
		/// <summary>
		/// Only the current form is searched; the old selection is exited before the new one is
		/// entered and stored.
		/// </summary>
		public void SelectButton(string id)
		{
			PicButton buttonfound = currentForm.getPicButtonById(id);
			if(buttonfound!=null)
			{
				if(currentForm.currentButton!=null)
				{
					currentForm.currentButton.exitPicButton(currentForm,false);
				}
				buttonfound.enterPicButton(currentForm,false);
				currentForm.currentButton = buttonfound;
				currentForm.Invalidate();
			}
		}
		#endregion

		#region triggerevent
		/// <summary>
		/// Collects matching buttons from every form, keeping each button object once.
		/// </summary>
		public ArrayList getButtonsByID(string id)
		{
			ArrayList all = new ArrayList();
			for(int i=0; i<gdiForms.Count;i++)
			{
				GdiForm gf = (GdiForm)gdiForms[i];
				ArrayList next = gf.getPicButtonsById(id);
				foreach(PicButton p in next)
				{
					if(all.IndexOf(p)==-1)
						all.Add(p);
				}
			}
			return all;
		}
		#endregion

		#region shutdown
		/// <summary>
		/// Cleans up, asks Win32Support to end the Windows session and then kills this process.
		/// </summary>
		public void ShutDownPC()
		{
			PreExitQuatevio();
			Win32Support.DoExitWin(1);
			Process.GetCurrentProcess().Kill();
		}
		public void RebootPC()
		{
			// restart
			PreExitQuatevio();
			Win32Support.DoExitWin(2);
			Process.GetCurrentProcess().Kill();
		}
		/// <summary>
		/// The locks taken below are never released: the callers shown kill the process right
		/// after, and holding them keeps painting and skin writing from starting in the meantime.
		/// </summary>
		public void PreExitQuatevio()
		{
			CommonExit();
			mouselock = true;
			try
			{
				if(socketServer!=null && socketServer.serversocket!=null)
					socketServer.serversocket.Close();
			}
			catch(Exception)
			{
			}

			Monitor.Enter(paintKey);
			if(maincontrol!=null)
				Monitor.Enter(maincontrol.writingskins);
			else
				Monitor.Enter(writingskins);

			UnLoadAudioPlayers();
			DisconnectFromXNet();
		}

		/// <summary>
		/// Shuts down IR plugins, sends "close" to every plugin while ignoring their failures, then
		/// runs the exit event and stops turning window messages into commands.
		/// </summary>
		public void CommonExit()
		{
			if(ir!=null)
			{
				ir.ShutdownPlugins();
			}
			if(plugins!=null)
			{
				for(int i=0;i<plugins.plugins.Count;i++)
				{
					XPluginSDK.XPlugin p = (XPluginSDK.XPlugin)plugins.plugins[i];
					try
					{
						p.Execute("close");
					}
					catch(Exception)
					{
					}
				}
			}
			if(eventGroups!=null)
			{
				TriggerNoThread("event:exit");
				wndproc=false;
			}
		}

		#endregion

		/// <summary>
		/// "picbutton:ID" runs the event whose id is ID; other commands are compared
		/// case-insensitively with each trigger string, and every matching trigger runs the event
		/// again.
		/// </summary>
		private bool TriggerEvent(Event e, string command,bool global)
		{
			bool lfindcommand=false;
			if(command.StartsWith("picbutton:"))
			{
				string id = command.Replace("picbutton:","");
				if(e.GetEventId() ==id)
				{
					e.Run(this);
					lfindcommand=true;
				}
			}
			else
			{

			ArrayList triggers = e.GetTriggers();
			for(int i=0;i<triggers.Count;i++)
			{
				Command c=(Command)triggers[i];
				if(c.GetTriggerString(global).ToUpper() == command.ToUpper())
				{
					e.Run(this);
					lfindcommand=true;
				}
			}
			}
			return lfindcommand;
		}

        #region commands

        /// <summary>
        /// Splits "name,p1,p2,p3" into an event name and up to three payloads, dropping extra
        /// parts. Example: "Play,a,b" sends "Play" with "a", "b" and "" on the fixed device number.
        /// </summary>
        public static void ExecuteGirder(string command)
		{

		
			int dev = 18;
			string pld1 = "";
			string pld2 = "";
			string pld3 = "";
			string[] bits;
			int retval;
			if(command.IndexOf(",") != -1 )
			{
				bits = command.Split(new char[]{','});
				if(bits.Length>0)
				{
					command = bits[0];
				}
				if(bits.Length>1)
				{
					pld1 = bits[1];
				}
				if(bits.Length>2)
				{
					pld2 = bits[2];
				}
				if(bits.Length>3)
				{
					pld3 = bits[3];
				}
			}
			retval = gir_send_event_easy(command,dev,pld1,pld2,pld3);
		}
		#endregion

		#region internet
		/// <summary>
		/// Once the check time has passed, starts a probe thread and waits for it up to 20 times
		/// 100 ms, two seconds in all, then returns the cached flag, which may still hold the
		/// previous result if the probe is slow.
		/// </summary>
		public bool ConnectedToNet()
		{
			if(DateTime.Now >= weblastchecked)
			{
				Thread connecttest = new Thread(new ThreadStart(ConnectedToNet2));
				connecttest.Start();
				int count = 0;
				while(connecttest.IsAlive)
				{
					Thread.Sleep(100);
					count++;
					if(count == 20)
					{
						break;
					}
				}
				// wait up to 2 seconds
			}
			return foundinternet;
		}
		public void ConnectedToNet2()
		{
			HttpWebRequest webRequest;
			HttpWebResponse webResponse;
			string googlehost = "http://www.google.com/";
			bool finalres=false;
			if(DateTime.Now >= weblastchecked)
			{
				try
				{
					try
					{
						// The next check time is pushed ten minutes ahead before the request, so
						// calls in that window return the cached result without probing.
						weblastchecked = DateTime.Now.AddMinutes(10);
						webRequest = (HttpWebRequest)WebRequest.Create(googlehost);
						webResponse = (HttpWebResponse)webRequest.GetResponse();
						webResponse.GetResponseStream().Close();
						if(webResponse.StatusCode == HttpStatusCode.OK)
						{
							finalres = true;
						}
					}
					catch(System.Net.WebException)
					{
						finalres = false;
					}
					catch(System.Exception)
					{
						finalres = false;
					}
				}
				finally
				{
					webRequest = null;
					webResponse = null;
				}
				foundinternet = finalres;
			}
		}
		#endregion

		#region convert
		/// <summary>
		/// Replaces decimal character references such as "&amp;#8364;". 8364 is 0x20AC; its
		/// little-endian bytes AC 20 00 00 have two non-zero bytes, so AC 20 is decoded as UTF-16
		/// and gives the euro sign. References that fail to parse, such as hexadecimal ones, are
		/// left in place.
		/// </summary>
		public static string ConvertToUnicode(string text)
		{
			int index = 0;
			int length = text.Length;
			while(index < length)
			{
						int start = text.IndexOf("&#",index);
						if(start == -1)
						{
							break;
						}
						int end = text.IndexOf(";",start+2);
						if(end == -1)
						{
							break;
						}
		
						string uni=text.Substring(start,end-start+1);
						string uni2 = uni.Replace("&#","").Replace(";","");
						
						try
						{
							int tmp = int.Parse(uni2);
							byte[] xx = BitConverter.GetBytes(tmp);
							int realCount = 0;
							for(int i=0; i<xx.Length;i++)
							{
								byte b = xx[i];
								if(b!=0)
									realCount++;
							}
							byte[] yy = new byte[realCount];
							for(int i=0; i<yy.Length;i++)
							{
								yy[i]=xx[i];
							}
							

							string convertBack = Encoding.Unicode.GetString(yy);
							if(convertBack=="")
							{
								// if it doesn't work, convert to western-european
								convertBack = Encoding.GetEncoding(1252).GetString(yy);
							}
							// Replace changes every copy of the same reference at once; the length
							// is re-read because the text shrank.
							text = text.Replace(uni,convertBack);
							length = text.Length;
						}
						catch(Exception)
						{
						}
						index = end;
						
			}//end while
			return text;
		}
		#endregion

		/// <summary>
		/// Returns the first group cover that any category can produce, or null.
		/// </summary>
		public Image GetCatGroupCover(CategoryObject cover)
		{
			

			Image i=null;
			foreach(Category c in categories)
			{
				i = c.GetGroupCoverImagePre(cover);
				if(i!=null)
				{
					break;
				}
			}

			return i;
		}

		/// <summary>
		/// Draws each category once without a target so its initial state is built; full cover
		/// preloading only happens when preloadcover is set.
		/// </summary>
		private void PreLoadCategoryImages()
		{
			for(int i=0; i<categories.Count;i++)
			{
				Category c = (Category)categories[i];
				c.DrawCurrentState(null,this);
			if(preloadcover)
				c.PreLoadAllCovers();
				c.SetTopSelectedObject();
			}
		}
		/// <summary>
		/// Both the databases and playlists folders must exist under the startup directory, since
		/// GetFiles throws for a missing folder.
		/// </summary>
		public ArrayList GetFileList()
		{
			ArrayList al = new ArrayList();
			string appPath = GetCurrentDirectory();
			string appFile = appPath+"rentevex.exe";
			string relPath = "/databases/";
			DirectoryInfo di = new DirectoryInfo(appPath+relPath);
			FileInfo[] fis = di.GetFiles();
			for(int i=0;i<fis.Length;i++)
			{
				FileInfo fi = fis[i];
				FileDate fd = GetFileDate(fi.FullName,relPath);
				if(fd!=null)
					al.Add(fd);
			}
			relPath = "/playlists/";
			di = new DirectoryInfo(appPath+relPath);
			fis = di.GetFiles();
			for(int i=0;i<fis.Length;i++)
			{
				FileInfo fi = fis[i];
				FileDate fd = GetFileDate(fi.FullName,relPath);
				if(fd!=null)
					al.Add(fd);
			}
			return al;
		}
		public FileDate GetFileDate(string file, string dir)
		{
			FileDate fd=null;

			if(File.Exists(file))
			{
				fd = new FileDate(file,dir);
			}
			return fd;
		}
		#region PlayListControl
		/// <summary>
		/// Looks for a real playlist holding this control, then a wrapper made earlier, and
		/// otherwise creates a "fakezone" wrapper kept in fakeplaylists for reuse.
		/// </summary>
		public void SetPlayListControl(PlayListControl pc)
		{
			bool found=false;
			for(int i=0; i<playlists.Count;i++)
			{
				PlayList p = (PlayList)playlists[i];
				if(p.playListControl==pc)
				{
					playList = p;
					playList.UpdatePlaylistCategory(this);
					found = true;
					break;
				}
			}
			if(!found)
			{
				for(int i=0; i<fakeplaylists.Count;i++)
				{
					PlayList p = (PlayList)fakeplaylists[i];
					if(p.playListControl==pc)
					{
						playList = p;
						playList.UpdatePlaylistCategory(this);
						found = true;
						break;
					}
				}
			}
			if(!found)
			{
				PlayList newPL = new PlayList(pc,this,"fakezone");
				playList = newPL;
				fakeplaylists.Add(newPL);
			}
		}
		#endregion
		/// <summary>
		/// Runs forever on a 50 ms tick with counters in milliseconds: every 100 ms scrolling text
		/// moves and import status updates, every 500 ms players are checked, every 1000 ms date
		/// and audio panel areas refresh and zonecheck resets. All changed areas are combined into
		/// one repaint per tick.
		/// </summary>
		public void StartAudioRefresher()
		{
			bool playingchanged=false;
			bool nextchanged=false;
			CategoryObject currentPlaying=null;
			CategoryObject currentNext=null;
			int sleeptime = 50;
			int zonecheck=0;
			int zonerefresh=100;
			int stillsrefresh=500;
			int stillsrefreshwait=3000;
			TimeSpan ts = new TimeSpan(0,0,0,0,200);
			while(true)
			{
				// check the status of the audio players
				if(zonecheck!=0 && zonecheck%stillsrefresh==0)
				{
					for(int i=0; i<playlists.Count;i++)
					{
						PlayList pl = (PlayList)playlists[i];
						pl.CheckStatus();
					}
				}


				Rectangle fullRect = Rectangle.Empty;
				if(zonecheck!=0 && zonecheck%zonerefresh==0)
				{
					fullRect = GetScrollRectangle(4);
					PicButton importstatusbutton = currentForm.getPicButtonById("importstatus");
					if(importstatusbutton!=null)
					{
						Rectangle statusr = importstatusbutton.rect;
						if(fullRect==System.Drawing.Rectangle.Empty) fullRect=statusr;
						else if(statusr!=System.Drawing.Rectangle.Empty) fullRect = Rectangle.Union(fullRect,statusr);
						ImportStatus istatus = setupDialog.GetImportStatus();
						if(istatus!=null)
						{
							importstatusbutton.text = istatus.GetLabelText();
						}
					}
				}
				if(zonecheck!=0 && zonecheck%1000==0)
				{
					Rectangle newr = GetDateRectangle();
					if(fullRect==System.Drawing.Rectangle.Empty) fullRect=newr;
					else if(newr!=System.Drawing.Rectangle.Empty) fullRect = Rectangle.Union(fullRect,newr);
					if(playList.playing!=currentPlaying)
					{
						currentPlaying = playList.playing;
						playingchanged = true;
					}else playingchanged=false;
					if(playList.nextToPlay!=currentNext)
					{
						currentNext = playList.nextToPlay;
						nextchanged=true;
					}else nextchanged = false;
					newr = GetAudioPanelRectangle(playingchanged,nextchanged);
					if(fullRect==System.Drawing.Rectangle.Empty) fullRect=newr;
					else if(newr!=System.Drawing.Rectangle.Empty) fullRect = Rectangle.Union(fullRect,newr);
					zonecheck=0;
				}
				// stillsrefreshwait is reset after each refresh, so stills refresh when it next
				// reaches a multiple of 3000 ms.
				if(zonecheck!=0 && stillsrefreshwait%3000==0)
				{
					Rectangle newr = GetStillsRectangle();
					if(fullRect==System.Drawing.Rectangle.Empty) fullRect=newr;
					else if(newr!=System.Drawing.Rectangle.Empty) fullRect = Rectangle.Union(fullRect,newr);
					stillsrefreshwait=0;
				}

				bool doInvalidate=false;
				// A pending full repaint fires about 200 ms after invalCatAt and replaces the
				// partial repaint for that tick.
				if(invalCatAt != DateTime.MinValue && DateTime.Now.Subtract(ts) >= invalCatAt)
				{
					doInvalidate=true;
					invalCatAt = DateTime.MinValue;
				}

				if(doInvalidate)
				{
					currentForm.Invalidate();
					zonecheck=0;
				}
				else if(fullRect != System.Drawing.Rectangle.Empty)
				{
					currentForm.Invalidate(fullRect);
				}

				if(fullscreeninvalidate)
				{
					fullscreeninvalidate=false;
					zonecheck=0;
				}

				zonecheck+=sleeptime;
				stillsrefreshwait+=sleeptime;
				Thread.Sleep(sleeptime);
			}
		}
		/// <summary>
		/// Updates every "datetime&gt;" button and returns the union of the non-scrolling ones that
		/// flagged a redraw, clearing the flag so the same change is not repainted twice.
		/// </summary>
		public Rectangle GetDateRectangle()
		{
			Rectangle r = Rectangle.Empty;
			ArrayList buttons = currentForm.GetButtons();
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				if(p.text.StartsWith("datetime>"))
				{
					p.SetDateTime();
					if(p.scroll=="false" && p.datetimedraw)
					{
						p.datetimedraw = false;
						if(r==Rectangle.Empty) r = p.rect;
						else r = Rectangle.Union(r,p.rect);
					}
				}
			}
			return r;
		}
		/// <summary>
		/// Advances every "&gt;stills" button to its next still and returns their combined area.
		/// </summary>
		public Rectangle GetStillsRectangle()
		{
			Rectangle r = Rectangle.Empty;
			ArrayList buttons = currentForm.GetButtons();
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				if(p.text.EndsWith(">stills"))
				{
					if(r==Rectangle.Empty) r = p.rect;
					else r = Rectangle.Union(r,p.rect);
					p.UpdateStill(this);
				}
			}
			return r;
		}
		/// <summary>
		/// Each scrolling button waits 20 calls, about two seconds at the refresher's 100 ms rate,
		/// before its offset starts moving by move pixels; for a loop-mode button the step variable
		/// is halved before use, so 4 becomes 2.
		/// </summary>
		public Rectangle GetScrollRectangle(int move)
		{
			Rectangle r = Rectangle.Empty;
			ArrayList buttons = currentForm.GetButtons();
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];


				if(p.scroll!="false")
				{
					if(p.scrollcounterwait<20)
					{
						p.scrollcounterwait++;
					}
					else
					{

						bool scrollLoop=false;
						if(p.scroll=="loop")
							scrollLoop=true;
						if(scrollLoop)
							move = move/2;

						if(p.scrollreverse)
							p.scrollcounter-=(move);
						else
							p.scrollcounter+=(move);
					}

					if(r==Rectangle.Empty) r = p.rect;
					else r = Rectangle.Union(r,p.rect);
				}

			}
			return r;
		}
		/// <summary>
		/// Repaints every scrolling "audioplayer&gt;" button at once; nothing is repainted when
		/// there are none.
		/// </summary>
		public void ResestAudioPanelScroll()
		{
			Rectangle r = Rectangle.Empty;
			ArrayList buttons = currentForm.GetButtons();
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];

				if(p.text.StartsWith("audioplayer>"))
				{
					if(p.scroll!="false")
					{
						if(r==Rectangle.Empty) r = p.rect;
						else r = Rectangle.Union(r,p.rect);

					}
				}

			}
			if(r!= Rectangle.Empty)
				currentForm.Invalidate(r);
		}
		/// <summary>
		/// Only non-scrolling "volumebar" buttons are included; the result is empty when there are
		/// none.
		/// </summary>
		public Rectangle GetVolumeRectangle()
		{
			Rectangle r = System.Drawing.Rectangle.Empty;
			ArrayList buttons = currentForm.getPicButtonsById("volumebar");
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				if(p !=null)
				{
					if(p.scroll=="false")
					{
						if(r==Rectangle.Empty) r = p.rect;
						else r = Rectangle.Union(r,p.rect);
					}
				}
			}
			return r;
		}
		public Rectangle GetProgressBarRectangle()
		{
			Rectangle r = Rectangle.Empty;
			ArrayList buttons = currentForm.getPicButtonsById("progressbar");
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				if(p !=null)
				{
					if(p.scroll=="false")
					{
						if(r==Rectangle.Empty) r = p.rect;
						else r = Rectangle.Union(r,p.rect);
					}
				}
			}
			return r;
		}

		/// <summary>
		/// Combines progress and volume bars, "audioplayer&gt;next" buttons only when the next
		/// track changed, "audioplayer&gt;now" buttons only when the playing track changed, every
		/// other non-scrolling "audioplayer&gt;" button, and "%zone&gt;...&gt;status%" fields.
		/// </summary>
		public Rectangle GetAudioPanelRectangle(bool nowchanged, bool nextchanged)
		{
			Rectangle r = Rectangle.Empty;
			r = GetProgressBarRectangle();
			if(r==Rectangle.Empty)	r = GetVolumeRectangle();
			else r = Rectangle.Union(r,GetVolumeRectangle());
			Rectangle audiopanelr = Rectangle.Empty;
			ArrayList buttons = currentForm.GetButtons();
			for(int i=0;i<buttons.Count;i++)
			{
				PicButton p = (PicButton)buttons[i];
				bool validz=false;
				if(p.text.StartsWith("audioplayer>next") && p.scroll=="false" && nextchanged)
					validz=true;
				else if(p.text.StartsWith("audioplayer>now") && p.scroll=="false" && nowchanged)
					validz=true;
				else if(p.text.StartsWith("audioplayer>") && p.scroll=="false" && !p.text.StartsWith("audioplayer>next") && !p.text.StartsWith("audioplayer>now"))
					validz=true;
				if(validz)
				{
					if(audiopanelr==Rectangle.Empty) audiopanelr = p.rect;
					else audiopanelr = Rectangle.Union(audiopanelr,p.rect);
				}

				if(p.text.IndexOf("%zone>") !=-1 && p.scroll=="false" && p.text.IndexOf(">status%")!=-1)
				{
					if(r==Rectangle.Empty) r = p.rect;
					else r = Rectangle.Union(r,p.rect);
				}
			}
			if(r==Rectangle.Empty)	r=audiopanelr;
			else r = Rectangle.Union(r,audiopanelr);

			return r;
		}

		/// <summary>
		/// Reads a collection XML export into one object per "DVD" element; numeric references are
		/// converted first and external resources are not resolved. Each section is read until the
		/// reader is back on an element of the same name, meaning its end tag.
		/// </summary>
		public ArrayList LoadDVDProfilerMovies(string profilerRoot, string xmlfile,string importfrom)
		{
			string dvd;
			if(profilerRoot =="")
			{
				dvd="C:\\Program Files\\InterVocative Software\\DVD Profiler";
				if(Directory.Exists(dvd))
					profilerRoot=dvd;
			}

			ArrayList all = new ArrayList();

			// The image folder is found by appending "IMAGES/" plus id plus "f.jpg" to the root,
			// so the root needs a trailing slash.
			if(!profilerRoot.EndsWith("/"))
				profilerRoot+="/";
			string collection = xmlfile;
			if (File.Exists(collection))
			{
				StreamReader sr = new StreamReader(collection);
				string xml = sr.ReadToEnd();
				sr.Close();
				xml = ConvertToUnicode(xml);
				StringReader stringReader = new StringReader(xml);
				XmlTextReader reader = new XmlTextReader(stringReader);
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;

				while (!reader.EOF)
				{
					if(reader.Name == "DVD")
					{
						// good we are on the first item node.  Let's keep going and
						// get all the info
						reader.Read();	// go past the START
						bool add=true;
						CategoryObject co = new CategoryObject();
						while (reader.Name != "DVD")
						{
							if(reader.Name == "ID")
							{
								string id = reader.ReadString();
								if(id!="")
									co.SetSetting("id",id);

								string defaultImageLocation = profilerRoot+"IMAGES/"+id+"f.jpg";
								if(co.coverArtFile=="")
									co.coverArtFile = defaultImageLocation;

								// check if there are any files
								string offLocation = GetCurrentDirectory()+"/offline/"+id+"/";
								if(Directory.Exists(offLocation))
								{
									DirectoryInfo dirinfo = new DirectoryInfo(offLocation);
									FileInfo[] files = dirinfo.GetFiles("*");
									for(int i=0;i<files.Length;i++)
									{
										FileInfo fileinfo = files[i];
										string fname = fileinfo.FullName;
										fname = fname.ToUpper();
										if(fname.EndsWith(".JPG"))
										{
											co.AddStill(fname);
										}
									}
								}
							}
							else if(reader.Name == "Title")
							{
								string value = reader.ReadString();
								co.SetSetting("title",value);
								co.display=value;
							}
							else if(reader.Name == "Rating")
							{
								co.SetSetting("rating",reader.ReadString());
							}
							else if(reader.Name == "ProductionYear")
							{
								co.SetSetting("year",reader.ReadString());
							}
							else if(reader.Name == "SortTitle")
							{
								co.SetSetting("sorttitle",reader.ReadString());
							}
							else if(reader.Name == "CollectionType")
							{
								// When importfrom is set, entries whose collection type differs,
								// compared case-insensitively, are read but not added.
								if(importfrom!="")
								{
									string type = reader.ReadString();
									if(type.ToUpper()!=importfrom.ToUpper())
										add=false;
								}
							}
							else if(reader.Name == "CollectionNumber")
							{
								string num = reader.ReadString();
								if(num != "")
								{
									co.SetSetting("collectionNumber",num);
									// The number is left-padded with zeros to ten digits so it
									// sorts as text: "42" becomes "0000000042".
									int leadingcount = 10-num.Length;
									string lead="";
									for(int i=0;i<leadingcount;i++)
									{
										lead+="0";
									}
									co.SetSetting("number",lead+num);
								}
							}
							else if(reader.Name == "RunningTime")	// runtime
							{
								co.SetSetting("runtime",reader.ReadString());
							}
							else if(reader.Name == "Locks")			// ignore
							{
								reader.Read();
								while (reader.Name != "Locks")
								{
									reader.Read();
								}
							}
							else if(reader.Name == "Genres")
							{
								reader.Read();
								ArrayList nodeValues = new ArrayList();
								while(reader.Name !="Genres")
								{
									string val = reader.ReadString();
									nodeValues.Add(val);
									reader.Read();
								}
								string genres="";
								if(nodeValues.Count>0)
								{
									genres=(string)nodeValues[0];
									for(int i=1;i<nodeValues.Count;i++)
									{
										genres+=" / "+(string)nodeValues[i];
									}
									co.SetSetting("genre",genres);
								}
							}
							else if(reader.Name == "Directors")
							{
								reader.Read();
								string directors = "";
								while(reader.Name !="Directors")
								{
									reader.Read();
									string first = "";
									string last = "";
									string full = "";
									if (reader.Name == "FirstName")
									{
										first = reader.ReadString();
										reader.Read();
										if(first !="")
											full = first;
									}
									if (reader.Name == "LastName")
									{
										last = reader.ReadString();
										reader.Read();
										if(last != "")
										{
											if(full!="") full+=" ";
											full += last;
										}
									}
									if(full !="")
									{
										if(directors!="") directors+= ", ";
										directors+=full;
									}
									if(reader.Name == "Director")
										reader.Read();
								}
								if(directors!="")
									co.SetSetting("director",directors);
							}
							else if(reader.Name == "Credits")
							{

								reader.Read();
								while(reader.Name !="Credits")
								{
									reader.Read();
									string first = "";
									string last = "";
									string full = "";
									string ctype="";
									if (reader.Name == "FirstName")
									{
										first = reader.ReadString();
										reader.Read();
										if(first !="")
											full = first;
									}
									if (reader.Name == "LastName")
									{
										last = reader.ReadString();
										reader.Read();
										if(last != "")
										{
											if(full!="") full+=" ";
											full += last;
										}
									}
									if (reader.Name == "CreditType")
									{
										ctype = reader.ReadString();
										reader.Read();
									}
									if (reader.Name == "CreditSubtype")
									{
										ctype = reader.ReadString();
										reader.Read();
									}
									if(full !="" && ctype!="")
									{
										if(ctype =="Director")
										{
											string directors = co.GetStringSetting("director");
											if(directors!="") directors+= ", ";
											directors+=full;
											if(directors!="")
												co.SetSetting("director",directors);
										}
									}
									if(reader.Name == "Credit")
										reader.Read();
								}
							}
							else if(reader.Name == "Actors")
							{
								reader.Read();
								int actorcount = 0;
								string actors = "";
								while(reader.Name !="Actors")
								{
									reader.Read();
									actorcount++;
									string first = "";
									string last = "";
									string full = "";
									if (reader.Name == "FirstName")
									{
										first = reader.ReadString();
										reader.Read();
										if(first !="")
											full = first;
									}
									if (reader.Name == "MiddleName")
									{
										string middle = reader.ReadString();
										reader.Read();
									}
									if (reader.Name == "LastName")
									{
										last = reader.ReadString();
										reader.Read();
										if(last != "")
										{
											if(full!="") full+=" ";
											full += last;
										}
									}
									if (reader.Name == "Role")
									{
										string role = reader.ReadString();
										reader.Read();
									}
									// Only names read while actorcount is below 6 are added to the
									// actors setting.
									if(actorcount<6)
									if(full !="")
									{
										if(actors!="") actors+= ", ";
										actors+=full;
									}
									if(reader.Name == "Actor")
										reader.Read();
								}
								if(actors!="")
									co.SetSetting("actors",actors);
							}
							else if(reader.Name == "Overview")
							{
								co.SetSetting("plot",reader.ReadString());
							}
							else if(reader.Name=="Description")
								co.SetSetting("description",reader.ReadString());
							else if(reader.Name=="UPC")
								co.SetSetting("upc",reader.ReadString());
							else if(reader.Name=="CollectionType")
								co.SetSetting("collectionType",reader.ReadString());
							else if(reader.Name=="Released")
								co.SetSetting("released",reader.ReadString());
							else if(reader.Name=="PurchaseDate")
								co.SetSetting("purchaseDate",reader.ReadString());
							else if(reader.Name=="Regions")
							{
								reader.Read();
								ArrayList types = new ArrayList();
								while (reader.Name != "Regions")
								{
									string type = reader.ReadString();
									types.Add(type);
									reader.Read();
								}

								string sumtype="";
								if(types.Count>0)
								{
									sumtype = (string)types[0];
									for(int i=1;i<types.Count;i++)
									{
										sumtype+=" / "+(string)types[i];
									}
									co.SetSetting("regions",sumtype);
								}
							}
							else if(reader.Name=="Studios")
							{
								reader.Read();
								ArrayList types = new ArrayList();
								while (reader.Name != "Studios")
								{
									string type = reader.ReadString();
									types.Add(type);
									reader.Read();
								}


								string sumtype="";
								if(types.Count>0)
								{
									sumtype = (string)types[0];
									for(int i=1;i<types.Count;i++)
									{
										sumtype+=" / "+(string)types[i];
									}
									co.SetSetting("studios",sumtype);
								}
							}
							else if(reader.Name=="Subtitles")
							{
								reader.Read();
								ArrayList types = new ArrayList();
								while (reader.Name != "Subtitles")
								{
									string type = reader.ReadString();
									types.Add(type);
									reader.Read();
								}

								string sumtype="";
								if(types.Count>0)
								{
									sumtype = (string)types[0];
									for(int i=1;i<types.Count;i++)
									{
										sumtype+=" / "+(string)types[i];
									}
									co.SetSetting("subtitles",sumtype);
								}
							}
							else if(reader.Name=="Format")
							{
								reader.Read();
								ArrayList types = new ArrayList();
								while (reader.Name != "Format")
								{
									string val = reader.ReadString();
									co.SetSetting(reader.Name,val);
									reader.Read();
								}
							}
							else if(reader.Name=="Discs")
							{
								reader.Read();
								ArrayList types = new ArrayList();
								while (reader.Name != "Discs")
								{
									string val = reader.ReadString();
									if(reader.Name == "Location")
									{
										if(co.GetStringSetting("location")=="")
											co.SetSetting("location",val);
									}
									else if(reader.Name == "Slot")
									{
										if(co.GetStringSetting("slot")=="")
											co.SetSetting("slot",val);
									}
									reader.Read();
								}
							}
							else if(reader.Name=="Audio")
							{
								reader.Read();
								ArrayList types = new ArrayList();
								while (reader.Name != "Audio")
								{
									string val = reader.ReadString();
									if(reader.Name == "AudioCompression")
									{
										if(types.IndexOf(val)==-1)
											types.Add(val);
									}
									reader.Read();
								}
								string sumtype="";
								if(types.Count>0)
								{
									sumtype = (string)types[0];
									for(int i=1;i<types.Count;i++)
									{
										sumtype+=" / "+(string)types[i];
									}
									co.SetSetting("audioCompression",sumtype);
								}
							}
							reader.Read();
						}
						if(add)
							all.Add(co);
					}
					reader.Read();
				}
			}
			return all;

		}

		#region zoneimages
		/// <summary>
		/// When the zone's stored image no longer belongs to what the zone is playing, the playing
		/// file is looked up in all databases and its image stored, or the image cleared when it is
		/// not found.
		/// </summary>
		public void StoreZoneImage(string zonename)
		{
			PlayListControl play = GetZone(zonename);
			if(play!=null)
			{
				string playing = play.GetPlaying();
				ZoneImage zi = zoneImages.GetZoneImage(zonename);
				if(zi!=null)
				{
					CategoryObject co  = zi.GetCategoryObject();
					if(co!=null)
					{
						string filename = co.parameter;
						if(playing.IndexOf(filename)==-1)
						{
							if(play!=null)
							{
								if(playing!="")
								{
									CategoryObject curplaying = playList.SearchAllDBS(playing);
									if(curplaying!=null)
										StoreZoneImage(curplaying,zonename);
									else
										StoreZoneImage(null,zonename);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// A null object clears the zone image; otherwise the parent (the album) is stored when
		/// there is one.
		/// </summary>
		public void StoreZoneImage(CategoryObject co, string zonename)
		{
			if(co==null)
			{
				zoneImages.ClearImage(zonename,this);
			}
			else
			{
			if(co.parent!=null) co=co.parent;
			zoneImages.CheckAddImage(co,zonename,this);
			}
		}
		#endregion

		public ArrayList GetCategoriesByName(string name)
		{
			ArrayList al = new ArrayList();
			for(int i=0; i<categories.Count;i++)
			{
				Category c = (Category)categories[i];
				if(c.name.ToUpper()== name.ToUpper())
					al.Add(c);
			}
			return al;
		}
		/// <summary>
		/// Reloads the audio panel covers at 400 by 400 for each playlist whose playing item is in
		/// cobs, taking the cover from the item's parent.
		/// </summary>
		public void ResetPlayingCovers(ArrayList cobs)
		{
			for(int i=0; i<playlists.Count;i++)
			{
				PlayList p = (PlayList)playlists[i];
				if(cobs!=null && p.playing != null && cobs.IndexOf(p.playing) !=-1)
				{
					CategoryObject c = (CategoryObject)cobs[cobs.IndexOf(p.playing)];
					p.audioPanel.setImage(c.parent.GetTempCoverImageArea(new Rectangle(0,0,400,400),this,null).image);
					if(p.nextToPlay!=null)
						p.audioPanel.setNextImage(p.nextToPlay.parent.GetTempCoverImageArea(new Rectangle(0,0,400,400),this,null).image);
				}
			}
		}
		/// <summary>
		/// Works on a copy because RemoveDatabase and AddDatabase change databases during the loop.
		/// A relative dbfile is resolved against the databases folder; a database reloads when its
		/// file's write time differs or was never recorded, and RSS databases are skipped.
		/// </summary>
		public void RefreshAllDBsFromFile()
		{
			bool dbrefreshed=false;
			ArrayList copyDatabase = new ArrayList();
			for(int i=0; i<databases.Count;i++)
			{
				copyDatabase.Add(databases[i]);
			}
			for(int i=0; i<copyDatabase.Count;i++)
			{

				CategoryObject rootObject = (CategoryObject)copyDatabase[i];
				bool needsUpdate = false;
				CategoryObject co = rootObject;

				string cu = co.dbfile;
				if(!File.Exists(cu))
				{
					cu = GetCurrentDirectory()+"/databases/"+cu;
				}
				if(File.Exists(cu))
				{
					FileInfo fi = new FileInfo(cu);
					if(co.fileLastWriteTime != DateTime.MinValue)
					{
						if(fi.LastWriteTime != co.fileLastWriteTime)
							needsUpdate = true;
					}
					else
					{
						needsUpdate = true;
					}
				}
				if(needsUpdate && co.type!="rss")
				{
					dbrefreshed=true;
					RemoveDatabase(co);
					CategoryObject newRootObject = CategoryObject.RootFromXML(co.dbfile,co.dbname,this);
					AddDatabase(newRootObject);
				}
			}
			if(dbrefreshed)
				currentForm.Invalidate();
		}
		/// <summary>
		/// RSS databases are fetched again; others reload when their file changed, and otherwise
		/// their import template runs again over their paths. A fat client only repaints.
		/// </summary>
		public void RefreshDB(CategoryObject rootObject)
		{
			if(rootObject!=null)
			{
			// first check to see see if it needs to be updated.
			if(rootObject.type == "rss")
			{
				CategoryObject newRootObject = CategoryObject.RootFromRSS(rootObject.display,rootObject.dbname);
				if(newRootObject!=null)
					newRootObject.dbfile = rootObject.dbfile;

				if(newRootObject!=null)
				{
					RemoveDatabase(rootObject);
					AddDatabase(newRootObject);
				}
			}
			else
			if(!fatclient)
			{
			bool needsUpdate = false;
			CategoryObject co = rootObject;
			string cu = co.dbfile;
			if(!File.Exists(cu))
			{
				cu = GetCurrentDirectory()+"/databases/"+cu;
			}
			if(File.Exists(cu))
			{
				FileInfo fi = new FileInfo(cu);
				if(rootObject.fileLastWriteTime != DateTime.MinValue)
				{
					if(fi.LastWriteTime != rootObject.fileLastWriteTime)
						needsUpdate = true;
				}
			}
			if(needsUpdate)
			{
				RemoveDatabase(rootObject);
				CategoryObject newRootObject = CategoryObject.RootFromXML(rootObject.dbfile,rootObject.dbname,this);
				AddDatabase(newRootObject);
			}
			else
			{
				CategoryObject tempRoot = rootObject;
				ImportTemplate it = importTemplates.Get(tempRoot.template);
				if(it !=null)
				{
					DatabaseImport dbi = new DatabaseImport(tempRoot,tempRoot.paths,it,setupDialog.GetImportStatus(),this);
					dbi.Import(this);
				}
			}
			}
			currentForm.Invalidate();
			}
		}
		/// <summary>
		/// Uses the current button's category, else the last category on the current form.
		/// </summary>
		public Category GetCurrentCategory()
		{
			Category current = null;
			if(currentForm.currentButton!=null)
			{
				if(currentForm.currentButton.category!=null)
				{
					current = currentForm.currentButton.category;
				}
			}
			if(current==null)
			{
				ArrayList al = currentForm.getPicButtonCategories();
				for(int i=0; i<al.Count;i++)
				{
					Category r = (Category)al[i];
					current = r;

				}
			}
			return current;
		}
		/// <summary>
		/// Like GetCurrentCategory, but skips any category whose name contains "DETAILS" and takes
		/// the first remaining one on the form.
		/// </summary>
		public Category GetCurrentCategoryNoDetails()
		{
			Category current = null;
			if(currentForm.currentButton!=null)
			{
				if(currentForm.currentButton.category!=null)
				{
					if(currentForm.currentButton.category.name.ToUpper().IndexOf("DETAILS")==-1)
						current = currentForm.currentButton.category;
				}
			}
			if(current==null)
			{
				ArrayList al = currentForm.getPicButtonCategories();
				for(int i=0; i<al.Count;i++)
				{
					Category r = (Category)al[i];
					if(current==null)
					{
						if(r.name.ToUpper().IndexOf("DETAILS")==-1)
						{
							current=r;
							break;
						}
					}

				}
			}
			return current;
		}
		/// <summary>
		/// Category buttons of the current form are searched first, then the full category list,
		/// case-insensitively.
		/// </summary>
		public Category getCategoryByName(string name)
		{
			Category current = null;
			ArrayList all = currentForm.GetButtons();
			for(int i=0; i<all.Count;i++)
			{
				PicButton p = (PicButton)all[i];
				if(p.type == "category")
				{
					if(p.category!=null)
					{
						if(p.category.name.ToUpper() == name.ToUpper())
						{
							current = p.category;
							break;
						}
					}
				}
			}
			if(current==null)
			{
				for(int i=0; i<categories.Count;i++)
				{
					Category c = (Category)categories[i];
					if(c.name.ToUpper() == name.ToUpper())
					{
						current=c;
						break;
					}
				}
			}
			return current;
		}

		/// <summary>
		/// Every category button on every form that has no category yet gets a new "fileExplorer"
		/// category named after the button.
		/// </summary>
		public void LoadFileExplorerCategories()
		{
			for(int k=0; k<gdiForms.Count;k++)
			{
				GdiForm gf = (GdiForm)gdiForms[k];
				for(int i=0; i<gf.formSkin.buttonPositions.buttons.Count;i++)
				{
					PicButton p = (PicButton)gf.formSkin.buttonPositions.buttons[i];
					if(p.type == "category")
					{
						Category c = getCategoryByName(p.name);
						if(c==null)
						{
							Category added = new Category(p.name,"fileExplorer",this);
							addCategory(added);
						}
					}
				}
			}
		}


		/// <summary>
		/// Removes characters Windows does not allow in file names: "AC/DC: Live?" becomes "ACDC
		/// Live".
		/// </summary>
		public static string FixNameSave(string name)
		{
			name = name.Replace("\"","");
			name = name.Replace(">","");
			name = name.Replace("<","");
			name = name.Replace("?","");
			name = name.Replace("/","");
			name = name.Replace("\\","");
			name = name.Replace(":","");
			name = name.Replace("*","");
			name = name.Replace("|","");
			return name;
		}

		public static string FixTitle(string title)
		{
			// moves a leading article to the end of the title
			// example: The Matrix -> Matrix,The
			// make sure you do not remove the spaces at the end of
			// the beginning tags
			string[] fixs = new string[]{
				"The ",
				"the ",
				"THE ",
				"A ",
				"a ",
				"AN ",
				"An ",
				"an "
										   };
			foreach(string fix in fixs)
			{
				if(title.StartsWith(fix))
				{
					title = title.Replace(fix,"");
					title = title+","+fix;
					// The final Trim below removes the space that came with the article, so "A
					// Beautiful Mind" ends as "Beautiful Mind,A".
					title.Trim();
					break;
				}
			}
			title = title.Trim(); // to trim the end just incase
			return title;
		}

		public void ResetCategories(string dbname)
		{
			for(int i=0; i<categories.Count;i++)
			{
				Category c = (Category)categories[i];
				if(c.dbname == dbname)
					c.ClearGroupCovers();
			}
		}
		/// <summary>
		/// Gathers non-empty button hash codes from every form; duplicates are kept.
		/// </summary>
		public ArrayList GetHashCodes()
		{

			ArrayList all = new ArrayList();
			for(int i=0; i<gdiForms.Count;i++)
			{
				GdiForm gf = (GdiForm)gdiForms[i];
				for(int j=0; j<gf.formSkin.buttonPositions.buttons.Count;j++)
				{
					PicButton pb = (PicButton)gf.formSkin.buttonPositions.buttons[j];
					if(pb.hashcode != "")
					{
						all.Add(pb.hashcode);
					}
				}
			}
			return all;
		}
		public bool DatabaseExists(string dbname)
		{
			bool result=false;
			for(int i=0; i<databases.Count;i++)
			{
				CategoryObject co = (CategoryObject)databases[i];
				if(co.dbname == dbname)
				{
					result = true;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// An unknown name is created from the four defaults in CreateDefaultDBs, which registers
		/// it and refreshes the setup dialog; any other name gives null.
		/// </summary>
		public CategoryObject GetDatabase(string dbname)
		{
			CategoryObject db=null;
			for(int i=0; i<databases.Count;i++)
			{
				CategoryObject co = (CategoryObject)databases[i];
				if(co.dbname == dbname)
				{
					db = co;
					break;
				}
			}
			if(db==null)
			{
				db = CreateDefaultDBs(dbname);
				if(setupDialog!=null && db!=null)
				{
					if(setupDialog!=null) setupDialog.SetDBPaths(dbname,db.paths);
					setupDialog.Invoke(new MethodInvoker(setupDialog.LoadDatabases));
				}
			}
			return db;
		}
		/// <summary>
		/// Only "music", "pictures", "trailers" and "movies" have defaults. Music sorts by artist,
		/// album, track number and file name, plus the path when its template's single parameter is
		/// "directory".
		/// </summary>
		public CategoryObject CreateDefaultDBs(string dbname)
		{
			CategoryObject db=null;
			if(dbname=="music")
			{
				db = new CategoryObject();
				db.paths=new ArrayList();
				db.template = "music";
				db.dbfile="music.xml";
				db.dbname = "music";
				db.sortorder = "artist:albumname:tracknumber:trackfilename";
				ImportTemplate it = importTemplates.Get(db.template);
				if(it!=null)
				{
					if(it.parameters.Count==1)
					{
						string sub = (string)it.parameters[0];
						if(sub=="directory")
						db.sortorder+=":parameter";
					}
				}
				AddDatabase(db);
			}
			else if(dbname=="pictures")
			{
				db = new CategoryObject();
				db.paths=new ArrayList();
				db.dbfile="pictures.xml";
				db.template = "pictures";
				db.dbname = "pictures";
				db.sortorder = "display";
				AddDatabase(db);
			}
			else if(dbname=="trailers")
			{
				db = new CategoryObject();
				db.paths=new ArrayList();
				db.dbfile="trailers.xml";
				db.template = "trailers";
				db.dbname = "trailers";
				db.sortorder = "display";
				AddDatabase(db);
			}
			else if(dbname=="movies")
			{
				db = new CategoryObject();
				db.paths=new ArrayList();
				db.dbfile="movies.xml";
				db.template = "movies";
				db.dbname = "movies";
				db.sortorder = "sorttitle";
				AddDatabase(db);
			}
			return db;
		}
		/// <summary>
		/// Deletes the files directly in the cache folder only, so the category subfolder stays;
		/// files that cannot be deleted are skipped.
		/// </summary>
		public void DeletePictureCache()
		{
			DirectoryInfo di = new DirectoryInfo(GetCurrentDirectory()+"/cache");
			FileInfo[] fis = di.GetFiles();
			for(int i=0; i<fis.Length;i++)
			{
				FileInfo fi = fis[i];
				try
				{
					fi.Delete();
				}
				catch(Exception)
				{}
			}
		}
		/// <summary>
		/// The database file is deleted at its stored path when present, otherwise inside the
		/// databases folder.
		/// </summary>
		public void DeleteDatabase(string dbname)
		{
			CategoryObject db = GetDatabase(dbname);
			RemoveDatabase(db);
			if(setupDialog!=null)
			{
				setupDialog.Invoke(new MethodInvoker(setupDialog.LoadDatabases));
			}
			string skinLocation = GetCurrentDirectory()+"/databases/"+db.dbfile;
			if(File.Exists(db.dbfile))
				File.Delete(db.dbfile);
			else if(File.Exists(skinLocation))
				File.Delete(skinLocation);
			currentForm.Invalidate();
		}
		/// <summary>
		/// Loads the databases listed in the settings, then the skin's databases folder, then the
		/// program's; names are file names without extension, and the first database loaded under a
		/// name wins.
		/// </summary>
		public void LoadDatabases()
		{
			// check main quatevio dat
			ArrayList al = xlobbyobj.databases;
			for(int i=0; i<al.Count;i++)
			{
				string db = (string)al[i];
				if(File.Exists(db)||File.Exists(GetCurrentDirectory()+"/databases/"+db))
				{
					FileInfo fi = new FileInfo(db);
					string name = fi.Name.Replace(fi.Extension,"");
					if(!DatabaseExists(name))
					{
						CategoryObject co = CategoryObject.RootFromXML(db,name,this);
						if(co!=null)
							databases.Add(co);
					}
				}
			}
			// check skin dat
			string par = GetCurrentDirectory();
			LoadDatabasesFrom(skinDir+"databases/");
			par+="/databases/";
			LoadDatabasesFrom(par);
		}
		private void LoadDatabasesFrom(string dir)
		{
			if(Directory.Exists(dir))
			{
				string[] files = Directory.GetFiles(dir);
				for(int i=0;i<files.Length;i++)
				{
					string file = files[i];
					FileInfo fi = new FileInfo(file);
					if(fi.Extension.ToUpper().EndsWith(".XML"))
					{
						string name = fi.Name.Replace(fi.Extension,"");
						bool found=false;
						for(int j=0; j<databases.Count;j++)
						{
							CategoryObject bb = (CategoryObject)databases[j];
							if(bb.dbname == name)
								found=true;
						}
						if(!found)
						{
							CategoryObject co = CategoryObject.RootFromXML(fi.FullName,name,this);
							if(co!=null)
								databases.Add(co);
						}
					}
				}
			}
		}

		/// <summary>
		/// Client controls share this same list, so the IndexOf guard keeps the replicated call
		/// from adding the database twice; matching categories switch to the new root.
		/// </summary>
		public void AddDatabase(CategoryObject co)
		{
			if(databases.IndexOf(co)==-1)
				databases.Add(co);
			for(int i=0; i<categories.Count;i++)
			{
				Category c = (Category)categories[i];
				if(c.dbname == co.dbname)
				{
					c.SetDB(co);
				}
			}
			if(socketServer!=null)
			{
				for(int i=0; i<socketServer.clients.Count;i++)
				{
					ClientState cs = (ClientState)socketServer.clients[i];
					if(cs.control != this)
						cs.control.AddDatabase(co);
				}
			}
		}

		/// <summary>
		/// Categories are detached under paintKey so a paint never sees a category pointing at a
		/// removed database; the removal is then repeated on every client control.
		/// </summary>
		public void RemoveDatabase(CategoryObject db)
		{
			databases.Remove(db);
			if(db!=null)
			{
			Monitor.Enter(paintKey);
			for(int i=0; i<categories.Count;i++)
			{
				Category c = (Category)categories[i];
				if(c.dbname == db.dbname)
					c.SetDB(null);
			}
			Monitor.Exit(paintKey);
			if(socketServer!=null)
			{
				for(int i=0; i<socketServer.clients.Count;i++)
				{
					ClientState cs = (ClientState)socketServer.clients[i];
					cs.control.RemoveDatabase(db);
				}
			}
			}
		}
		public void addCategory(Category cg)
		{
			categories.Add(cg);
		}
		public void RemoveCategory(Category cg)
		{
			categories.Remove(cg);
		}
		private void LoadBrowsers()
		{
			for(int i=0; i<gdiForms.Count;i++)
			{
				GdiForm p = (GdiForm)gdiForms[i];
				p.formSkin.loadWebBrowsers();
			}
		}
		// return the gdiForm that has name
		public GdiForm GetFormByName(string name)
		{
			GdiForm gdiForm=null;
			for(int i = 0; i < gdiForms.Count; ++i)
			{
				if(name.ToUpper() == ((GdiForm)gdiForms[i]).formName.ToUpper())
				{
					gdiForm = (GdiForm)gdiForms[i];
					break;
				}
			}
			return gdiForm;
		}
		/// <summary>
		/// Exact, case-sensitive name match; returns null when no image set has that name.
		/// </summary>
		public Image getSkinButton(string name, string status)
		{
			Image image=null;
			for(int i=0; i<picButtonImages.Count;i++)
			{
				PicButtonImages pb = (PicButtonImages)picButtonImages[i];
				if(name==pb.name)
				{
					image = pb.getImage(status);
					break;
				}
			}
			return image;
		}
		public PicButtonImages getPicButtonImages(string name)
		{
			PicButtonImages pbi=null;
			for(int i=0; i<picButtonImages.Count;i++)
			{
				PicButtonImages pb = (PicButtonImages)picButtonImages[i];
				if(name==pb.name)
				{
					pbi = pb;
					break;
				}
			}
			return pbi;
		}

		/// <summary>
		/// Stores values as two-element lists of location and value, matched case-insensitively. A
		/// replaced bitmap is disposed under paintKey; the new entry is always appended at the end.
		/// </summary>
		public void VariableSet(object variable, string location)
		{
			for(int i=0; i<variables.Count;i++)
			{
				ArrayList tt = (ArrayList)variables[i];
				string loc = (string)tt[0];
				if(loc.ToUpper() == location.ToUpper())
				{
					object obj = tt[1];
					if(obj.GetType().ToString() == "System.String")
					{
					}
					else if(obj.GetType().ToString() == "System.Drawing.Bitmap")
					{
						Monitor.Enter(paintKey);
						Image bmap = (Image)obj;
						bmap.Dispose();
						bmap=null;
						Monitor.Exit(paintKey);
					}
					variables.Remove(tt);
					// Stepping back keeps the next entry from being skipped after the removal.
					i--;
				}
			}
			ArrayList newt = new ArrayList();
			newt.Add(location);
			newt.Add(variable);
			variables.Add(newt);
		}
		/// <summary>
		/// Returns a 1 by 1 placeholder bitmap instead of null when the file cannot be loaded.
		/// </summary>
		public Image GetImageExtra(string name)
		{
			Image image=null;
			try
			{
				image = ImageFromFile(name);
			}catch(Exception){}


			if(image==null) image = new Bitmap(1,1);
			return image;
		}

		public object VariableGet(string location)
		{
			object rval=null;
			for(int i=0; i<variables.Count;i++)
			{
				ArrayList tt = (ArrayList)variables[i];
				string loc = (string)tt[0];
				object obj = tt[1];
				if(loc.ToUpper() == location.ToUpper())
				{
					rval = obj;
					break;
				}
			}
			return rval;
		}
		public void CheckForImageButtonChanges()
		{
			Monitor.Enter(paintKey);
			for(int i=0; i<picButtonImages.Count;i++)
			{
				((PicButtonImages)picButtonImages[i]).ReloadCheck(this);
			}
			Monitor.Exit(paintKey);
			currentForm.Invalidate();
		}
		/// <summary>
		/// Registers every file in the skin's buttons folder except names containing "-down" or
		/// "-enter" and Thumbs.db; files already registered are skipped.
		/// </summary>
		public void findSkinButtons()
		{
			string y = skinDir;
			y+="buttons";
			if(Directory.Exists(y))
			{
				string[] buttons = Directory.GetFiles(y);
				for(int i=0; i<buttons.Length;i++)
				{
					string filename = buttons[i];
					if(filename.IndexOf("-down") == -1)
						if(filename.IndexOf("-enter") == -1)
						{
							if(!PicButtonExists(filename))
							{
								if(!filename.ToUpper().EndsWith("THUMBS.DB"))
								{
									PicButtonImages button = new PicButtonImages(buttons[i],this);
									picButtonImages.Add(button);
								}
							}
						}
				}
			}
		}
		public bool PicButtonExists(string filename)
		{
			bool found = false;
			for(int i=0; i<picButtonImages.Count;i++)
			{
				PicButtonImages pb = (PicButtonImages)picButtonImages[i];
				if(pb.filename.ToUpper() ==filename.ToUpper())
				{
					found=true;
					break;
				}
			}
			return found;
		}


		public void toggleSnaptrack()
		{
			if ( snaptrack)
				snaptrack=false;
			else
				snaptrack=true;
		}
		/// <summary>
		/// Monitor 0 keeps the current rectangle, and a number past the last screen is ignored.
		/// </summary>
		public void SetScreenSize()
		{
			if(xlobbyobj.monitor !=0 && xlobbyobj.monitor  < (Screen.AllScreens.Length))
			{
				Screen[] screens2 = Screen.AllScreens;
				Screen screen2 = screens2[xlobbyobj.monitor];
				Point P2= new Point(screen2.Bounds.X, screen2.Bounds.Y);
				Size S2 = new Size(screen2.Bounds.Width , screen2.Bounds.Height);
				Rectangle ss = new Rectangle(P2,S2);
				screenRect = ss;
			}
		}
		/// <summary>
		/// Falls back to screen 0 when the configured monitor number is past the last screen.
		/// </summary>
		public Rectangle GetScreenResolution()
		{
			// 0 is the default
			int screenIndex=0;
			if(xlobbyobj.monitor  < (Screen.AllScreens.Length))
				screenIndex = xlobbyobj.monitor;
			Screen[] screens2 = Screen.AllScreens;
			Screen screen2 = screens2[screenIndex];
			Point P2= new Point(screen2.Bounds.X, screen2.Bounds.Y);
			Size S2 = new Size(screen2.Bounds.Width , screen2.Bounds.Height);
			Rectangle ss = new Rectangle(P2,S2);
			return ss;
		}
		/// <summary>
		/// Each XML file in the skin folder becomes a form named after the lower-cased file name,
		/// so "Music.XML" becomes "music"; existing forms are kept. The main control's lock is
		/// shared with clients so skins are not read concurrently.
		/// </summary>
		private void createUserScreens()
		{
			if(maincontrol!=null)
				Monitor.Enter(maincontrol.readskins);
			else
				Monitor.Enter(readskins);
			DirectoryInfo di = new DirectoryInfo(skinDir);
			string[] names = Directory.GetFiles(skinDir);

			for(int i=0; i<names.Length;i++)
			{
				string name = names[i];
				FileInfo fi = new FileInfo(name);
				if(fi.Extension.ToUpper().EndsWith(".XML"))
				{
					string rname = fi.Name.ToUpper().Replace(".XML","");
					rname = rname.ToLower();

					bool found = false;
					for(int j=0; j<gdiForms.Count;j++)
					{
						GdiForm gform = (GdiForm)gdiForms[j];
						if(rname.ToUpper() == gform.formName.ToUpper())
						{
							found = true;
							break;
						}
					}
					if(!found)
					{
						GdiForm gform = new GdiForm(this,rname);
						gdiForms.Add(gform);
					}
				}
			}
			if(maincontrol!=null)
				Monitor.Exit(maincontrol.readskins);
			else
				Monitor.Exit(readskins);
		}
		/// <summary>
		/// Disposes the input image, so callers must not use it afterwards.
		/// </summary>
		public static Image preserveRatio(
			int newWidth,
			int newHeight,
			Image image,
			bool fill)
		{
			// the image is scaled to fit inside the new size while keeping
			// its ratio, and centered on a canvas of the new size
			Bitmap source = new Bitmap(newWidth, newHeight);
			Graphics g = Graphics.FromImage(source);

			Rectangle r = preserveRatioRect(newWidth, newHeight, image.Width, image.Height,fill);
			g.DrawImage(image, r);
			g.Dispose();
			g=null;
			image.Dispose();
			return source;
		}
		/// <summary>
		/// The result is exactly the scaled size; the input image is disposed.
		/// </summary>
		public static Image preserveRatioNoBorder(
			int newWidth,
			int newHeight,
			Image image,
			bool fill)
		{
			// the image is scaled to fit inside the new size while keeping
			// its ratio, without a border around it
			Rectangle r = preserveRatioRect(newWidth, newHeight, image.Width, image.Height,fill);
			Bitmap source = new Bitmap(r.Width, r.Height);
			Graphics g = Graphics.FromImage(source);

			g.DrawImage(image, new  Rectangle(0,0,r.Width,r.Height));
			g.Dispose();
			g=null;
			image.Dispose();
			return source;
		}
		/// <summary>
		/// Example: an 800x600 target and a 1600x900 image force scaling; nx 0.5 is smaller than
		/// ny, so the image becomes 800x450 at (0,75). A 400x300 image without fill stays 400x300
		/// at (200,150).
		/// </summary>
		public static Rectangle preserveRatioRect(
			int newWidth,
			int newHeight,
			int imageWidth,
			int imageHeight,
			bool fill)
		{
			// the rectangle keeps the image ratio and is centered in the new size;
			// images larger than the new size are always scaled down

			Rectangle r = new Rectangle(0, 0, 0,0);
			r.Height = (int)(double)imageHeight;
			r.Width = (int)(double)imageWidth;
			if(!fill)
				if(newWidth < imageWidth || newHeight< imageHeight)
					fill = true;

			if(fill)
			{
				double nx, ny;
				nx = (double)newWidth / (double)imageWidth;
				ny = (double)newHeight / (double)imageHeight;
				if(nx < ny)
				{
						r.Height = (int)(imageHeight * nx);
						r.Width = (int)(imageWidth * nx);
				}
				else
				{
						r.Height = (int)(imageHeight * ny);
						r.Width = (int)(imageWidth * ny);
				}
			}
			int offsetLeft = (newWidth - r.Width)/2;
			int offsetTop = (newHeight - r.Height)/2;
			r.X += offsetLeft;
			r.Y += offsetTop;

			return r;
		}
		/// <summary>
		/// Passes the rectangle and full-screen flag on to the main screen form when it exists.
		/// </summary>
		public void setGdiForms(Rectangle screenRect,bool fullscreen)
		{
			if(currentscreen!=null)
				currentscreen.resetFormSize(screenRect,fullscreen);
		}
		/// <summary>
		/// Resource fonts are resized by the resource manager; button fonts that are not resource
		/// fonts are resized one by one.
		/// </summary>
		public void NewHeightAllFonts(int height)
		{
			resources.NewFontHeight(height);
			for(int k=0; k<gdiForms.Count;k++)
			{
				GdiForm gf = (GdiForm)gdiForms[k];
				for(int i=0; i<gf.formSkin.buttonPositions.buttons.Count;i++)
				{
					PicButton p = (PicButton)gf.formSkin.buttonPositions.buttons[i];
					if(p.font !=null)
					{
						if(!resources.IsResourceFont(p.font))
							p.font.NewHeight(height);
					}
				}
			}
		}
		/// <summary>
		/// Fonts are resized before the forms recompute their positions for the new size.
		/// </summary>
		public void setNewGdiFormsSize(Point p, Size s)
		{
			// change the fonts
			NewHeightAllFonts(s.Height);

			currentscreen.ClientSize = s;
			screenRect = new Rectangle(p,s);
			for(int k=0; k<gdiForms.Count;k++)
			{
				GdiForm gf = (GdiForm)gdiForms[k];
				gf.formSkin.adjustHeightAndPositons();
			}
			currentForm.Invalidate();
		}
		public static void unmountDriveAll()
		{
			getDrives();
		}
		/// <summary>
		/// Runs SUBST with no drive and removes every substituted drive by the first letter of each
		/// output line; a line such as "X:\: =&gt; C:\data" removes X.
		/// </summary>
		public static void getDrives()
		{

			string prog = "SUBST";
			string comm = " ";
			ProcessStartInfo info = new ProcessStartInfo(prog,comm);
			info.UseShellExecute = false;
			info.RedirectStandardOutput=true;
			info.WindowStyle = ProcessWindowStyle.Hidden;
			info.CreateNoWindow=true;
			Process p = Process.Start(info);
			string test =  p.StandardOutput.ReadLine();

			while (test != null)
			{
				unmountDrive(test.Substring(0,1));
				test = p.StandardOutput.ReadLine();
			}
		}
		/// <summary>
		/// The folder of the executable, not the working directory.
		/// </summary>
		public static string GetCurrentDirectory()
		{
			return Application.StartupPath;
		}
		public static void unmountDrive(string letter)
		{
			letter+=":";
			string prog = "SUBST";
			string comm = " /d "+letter;
			ProcessStartInfo info = new ProcessStartInfo(prog,comm);
			info.WindowStyle = ProcessWindowStyle.Hidden;
			Process p = Process.Start(info);
		}
		/// <summary>
		/// Kills every other process with this executable's name, so only the newest instance
		/// survives.
		/// </summary>
		private static void KillQuatevio()
		{
			Process current = Process.GetCurrentProcess();
			Process[] all = Process.GetProcessesByName("rentevex");
			if(all.Length>1)
			{
				for(int i=0; i<all.Length;i++)
				{
					Process p = all[i];
					if(p.Id!=current.Id)
						p.Kill();
				}
			}
		}
		/// <summary>
		/// The UI and shell COM calls need a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main()
		{
			KillQuatevio();
			Application.EnableVisualStyles();
			Application.DoEvents();
			// When the config file was just created, a new instance has been started and this one
			// returns without building the Control.
			bool exceptionDoDisable = SetupOldExceptions();
			Control c=null;
			if(!exceptionDoDisable)
				c = new Control();
		}
		/// <summary>
		/// Writes the exception type and stack trace to errorlog.txt after showing a message box.
		/// </summary>
		static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			bool b = e.IsTerminating;
			Exception x = (Exception)e.ExceptionObject;
			MessageBox.Show("Unhandled Exception - ERRORLOG.TXT CREATED");
			FileStream b1 = File.Open(GetCurrentDirectory()+"/errorlog.txt",FileMode.Create);
			b1.Close();
			StreamWriter t = new StreamWriter("errorlog.txt");
			t.WriteLine("Unhandled Exception");
			t.WriteLine(x.GetType().ToString());
			t.WriteLine("---------");
			t.WriteLine(x.StackTrace);
			t.Close();
		}
		static void HandleThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			Exception x = e.Exception;
			MessageBox.Show("Thread Exception - ERRORLOG.TXT CREATED");
			FileStream b1 = File.Open(GetCurrentDirectory()+"/errorlog.txt",FileMode.Create);
			b1.Close();
			StreamWriter t = new StreamWriter("errorlog.txt");
			t.WriteLine("Unhandled Thread Exception");
			t.WriteLine(x.GetType().ToString());
			t.WriteLine("---------");
			t.WriteLine(x.StackTrace);
			t.Close();
		}

		// this method will create or check for the existance of the unhandled exception policy
		// if it doesn't exist it will create the file, start a new instance and return true
		// (which will exit the program). When the file already exists it returns false
		// and the program will continue!
		private static bool SetupOldExceptions()
		{
			// The config written below turns on the legacy unhandled exception policy, under which
			// an unhandled exception on a worker thread does not end the process.
			bool quit=false;
			string currentDirectory = GetCurrentDirectory();
			string exceptionL = currentDirectory+"/rentevex.exe.config";
			if(!File.Exists(exceptionL))
			{
				FileStream b1 = File.Open(exceptionL,FileMode.Create);
				b1.Close();
				StreamWriter t = new StreamWriter(exceptionL);

				t.WriteLine("<?xml version =\"1.0\"?>");
				t.WriteLine("<configuration>");
				t.WriteLine("<runtime>");
				t.WriteLine("<legacyUnhandledExceptionPolicy enabled=\"1\"/>");
				t.WriteLine("</runtime>");
				t.WriteLine("</configuration>");
				t.Close();

				// The half-second pause comes before the new instance starts.
				System.Threading.Thread.Sleep(500);
				Process.Start(currentDirectory+"/rentevex.exe");
				quit=true;
			}
			return quit;
		}
		#region Declarations
		/// <summary>
		/// Matches the shortest %...% token, so "Now %title% on %zone%" yields "%title%" and
		/// "%zone%".
		/// </summary>
		public static Regex percentRegex = new Regex(@"(?<var>%.*?%)",	RegexOptions.IgnoreCase );
		/// <summary>
		/// Matches one markup tag such as "&lt;b&gt;".
		/// </summary>
		public static Regex tagsRegex = new Regex("<[^>]+?>",	RegexOptions.IgnoreCase );
		/// <summary>
		/// Matches hexadecimal references to control characters, from &amp;#x0; to &amp;#x1F;, and
		/// the empty form &amp;#x;.
		/// </summary>
		public static Regex controlcharRegex = new Regex("&\\#x(1[0-9a-fA-F]);|&\\#x([0-9a-fA-F])?;",	RegexOptions.IgnoreCase );

		public delegate void MouseDelegate();

		public delegate void myMethodDelegate(string name);
		public delegate void myMethodDelegate2(GdiForm gf);
		public delegate void myDelegateClickCurrentForm(int x, int y);
		public delegate void myMethodDelegateMouseReleased(object o, MouseEventArgs me);

		public static string[] alphabet=new string[]{"a","b","c","d","e","f","g"
													,	"h","i","j","k","l","m",
													"n","o","p","q","r","s","t",
													"u","v","w","x","y","z"};
		
		#endregion
	}
}
