using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using rentevex;
using Xunit;

namespace Tests
{
	public class SetupTests
	{
		// The Setup dialog's layout (Setup.Designer.cs, placed at 20,20): its page tree and controls.
		static readonly Point BasicPage = new Point(67, 55), SkinsPage = new Point(66, 87), DownloadPage = new Point(78, 183);
		static readonly Point LightTheme = new Point(335, 108), Username = new Point(430, 145);
		static readonly Point CheckUpdates = new Point(265, 68), FirstItem = new Point(270, 114), Download = new Point(245, 525);
		static readonly Point Install = new Point(459, 525), StatusClose = new Point(671, 427);
		static readonly Point DatabasesPage = new Point(80, 103), ImportTab = new Point(338, 63), CustomImport = new Point(509, 352), FolderIsAnItem = new Point(219, 396);
		static readonly Rectangle UpdateIcons = new Rectangle(230, 90, 30, 40);

		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
		[DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out uint n);
		[DllImport("libX11.so.6")] static extern int XFetchName(IntPtr display, IntPtr w, out IntPtr name);
		[DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
		[DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr w, bool propagate, IntPtr mask, ref XClientMessageEvent e);
		[DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);

		[StructLayout(LayoutKind.Sequential)]
		struct XClientMessageEvent
		{
			public int type; public IntPtr serial; public int send_event; public IntPtr display; public IntPtr window;
			public IntPtr message_type; public int format; public IntPtr l0, l1, l2, l3, l4;
		}

		/// <summary>What a window manager's close button does: WM_DELETE_WINDOW to the top-level window of that title.</summary>
		static void CloseWindow(string title)
		{
			IntPtr d = XOpenDisplay(IntPtr.Zero), root, parent, children;
			uint n;
			XQueryTree(d, XDefaultRootWindow(d), out root, out parent, out children, out n);
			for (int i = 0; i < n; i++)
			{
				IntPtr w = Marshal.ReadIntPtr(children, i * IntPtr.Size), name;
				if (XFetchName(d, w, out name) == 0 || Marshal.PtrToStringAnsi(name) != title)
					continue;
				XClientMessageEvent e = new XClientMessageEvent();
				e.type = 33; // ClientMessage
				e.window = w;
				e.message_type = XInternAtom(d, "WM_PROTOCOLS", false);
				e.format = 32;
				e.l0 = XInternAtom(d, "WM_DELETE_WINDOW", false);
				XSendEvent(d, w, false, IntPtr.Zero, ref e);
			}
			XFlush(d);
		}

		static int CountPixels(Bitmap b, Rectangle r, Func<Color, bool> match)
		{
			int count = 0;
			for (int x = r.Left; x < r.Right; x++)
				for (int y = r.Top; y < r.Bottom; y++)
					if (match(b.GetPixel(x, y)))
						count++;
			return count;
		}

		static bool Red(Color c) { return c.R > 200 && c.G < 80 && c.B < 80; }
		static bool Green(Color c) { return c.G > 150 && c.R < 100 && c.B < 100; }

		static bool IconsShow(ProgramRun run, Func<Color, bool> color)
		{
			using (Bitmap b = run.Screenshot())
				return CountPixels(b, UpdateIcons, color) > 0;
		}

		static bool Checked(ProgramRun run, Point radio)
		{
			using (Bitmap b = run.Screenshot())
				return b.GetPixel(radio.X, radio.Y).ToArgb() == Color.Black.ToArgb();
		}

		/// <summary>A click on a page that was just shown can go to the page tree that still holds the mouse: click again until it took.</summary>
		static void ClickUntil(ProgramRun run, Point p, Func<bool> done)
		{
			for (int i = 0; i < 3 && !done(); i++)
			{
				run.Click(p);
				ProgramRun.WaitFor(done, 10);
			}
			Assert.True(done(), "the click at " + p + " took effect");
		}

		// A theme picked and a user name typed in Setup are saved when the dialog is closed, and the next start
		// reads them: its menu is drawn in the picked theme.
		[Fact]
		public void SettingChangedInSetupIsSavedAndReadAtTheNextStart()
		{
			string saved;
			using (ProgramRun run = new ProgramRun())
			{
				string settings = Path.Combine(run.dir, "quatevio.xml");
				run.Click(run.SkinPoint("menu", "Setup"));
				run.Click(SkinsPage);
				run.Click(LightTheme);
				Assert.Contains("<skintheme>light</skintheme>", File.ReadAllText(settings));
				run.Click(BasicPage);
				run.Click(Username);
				run.Key("q");
				run.Key("v");
				// with no import template chosen, the custom import's folder choice still takes a click
				run.Click(DatabasesPage);
				run.Click(ImportTab);
				ClickUntil(run, CustomImport, delegate { return Checked(run, CustomImport); });
				ClickUntil(run, FolderIsAnItem, delegate { return Checked(run, FolderIsAnItem); });
				Assert.DoesNotContain("NullReferenceException", run.Output);
				CloseWindow("Setup");
				Assert.True(ProgramRun.WaitFor(delegate { return File.ReadAllText(settings).Contains("<username>qv</username>"); }, 10), "closing saves the settings");
				saved = File.ReadAllText(settings);
			}
			using (ProgramRun next = new ProgramRun(delegate(string dir) { File.WriteAllText(Path.Combine(dir, "quatevio.xml"), saved); }))
			using (Bitmap menu = next.Screenshot())
			{
				Point a = next.SkinPoint("menu", "TV Guide", 0.2, 0.3), b = next.SkinPoint("menu", "TV Guide", 0.8, 0.7);
				Rectangle text = Rectangle.FromLTRB(a.X, a.Y, b.X, b.Y);
				Assert.True(CountPixels(menu, text, delegate(Color c) { return c.ToArgb() == Color.FromArgb(0xA0, 0xD0, 0xFF).ToArgb(); }) > 0, "the light theme's pale text");
				Assert.Equal(0, CountPixels(menu, text, delegate(Color c) { return c.ToArgb() == Color.White.ToArgb(); }));
			}
		}

		// The update list at updates.example shows the plugin newer than the local copy, Download fetches and
		// unzips it into downloads/, Install runs xupdate.exe, which moves it into plugins/ and starts the program again;
		// the next check shows the item as up to date.
		[Fact]
		public void UpdateIsCheckedDownloadedAndApplied()
		{
			string web = Path.Combine(Path.GetTempPath(), "rentevex-updates-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(web + "/updates.example/Downloads");
			Directory.CreateDirectory(web + "/updates.example/files");
			string list = "<updates><item><section>plugins</section></item><item><section>plugins</section><name>XTest</name>"
				+ "<url>updates.example/files/xtest.zip</url><date>2020-01-01</date><file>xtest/xtest.txt</file><info>new</info></item></updates>";
			File.WriteAllText(web + "/updates.example/Downloads/Updates",
				"<html><body><div class='wikitext'>" + list.Replace("<", "&lt;").Replace(">", "&gt;") + "</div></body></html>");
			using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(web + "/updates.example/files/xtest.zip")))
			{
				ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry("xtest/xtest.txt");
				entry.DateTime = new DateTime(2021, 1, 1);
				zip.PutNextEntry(entry);
				byte[] data = System.Text.Encoding.ASCII.GetBytes("xtest 2");
				zip.Write(data, 0, data.Length);
			}

			ProgramRun run = new ProgramRun(null, web);
			try
			{
				run.Click(run.SkinPoint("menu", "Setup"));
				run.Click(DownloadPage);
				ClickUntil(run, CheckUpdates, delegate { return IconsShow(run, Red); });
				run.Click(FirstItem);
				ClickUntil(run, Download, delegate { return File.Exists(run.dir + "/downloads/xtest.move"); });
				Assert.Equal(run.dir + "/plugins", File.ReadAllText(run.dir + "/downloads/xtest.move").Trim());
				Assert.True(File.Exists(run.dir + "/downloads/xtest/xtest/xtest.txt"));
				run.Click(StatusClose);
				run.Click(Install);

				Assert.True(ProgramRun.WaitFor(delegate { return Regex.Matches(run.Output, ":LOADED").Count == 2; }, 90), "started again:\n" + run.Output);
				Assert.Equal("xtest 2", File.ReadAllText(run.dir + "/plugins/xtest/xtest.txt"));
				Assert.False(File.Exists(run.dir + "/downloads/xtest.move"));
				Assert.False(Directory.Exists(run.dir + "/downloads/xtest"));

				System.Threading.Thread.Sleep(1500);
				run.Click(run.SkinPoint("menu", "Setup"));
				run.Click(DownloadPage);
				ClickUntil(run, CheckUpdates, delegate { return IconsShow(run, Green); });
				Assert.False(IconsShow(run, Red));
			}
			finally
			{
				// the program started again by xupdate.exe is not the harness's process
				foreach (string proc in Directory.GetDirectories("/proc"))
				{
					int pid;
					if (int.TryParse(Path.GetFileName(proc), out pid) && pid != Process.GetCurrentProcess().Id)
					{
						try
						{
							if (File.ReadAllText(proc + "/cmdline").Contains(run.dir + "/rentevex.exe"))
								Process.GetProcessById(pid).Kill();
						}
						catch (Exception) { }
					}
				}
				run.Dispose();
				Directory.Delete(web, true);
			}
		}

		// A download that fails (no server) still reports its end, with no file, so Setup's progress dialog gets its
		// close button; before, the exception ended the download thread and the modal dialog could not be closed.
		[Fact]
		public void FailedDownloadReportsCompletionWithoutAFile()
		{
			string file = Path.Combine(Path.GetTempPath(), "rentevex-missing-" + Guid.NewGuid().ToString("N") + ".zip");
			DownloadThread download = new DownloadThread();
			download.DownloadUrl = "http://127.0.0.1:1/missing.zip";
			download.filename = file;
			string reported = null;
			download.CompleteCallback += delegate(byte[] data, Uri site, string path, XUpdate xu) { reported = path; };
			download.Download();
			Assert.Equal("", reported);
			Assert.False(File.Exists(file));
		}
	}
}
