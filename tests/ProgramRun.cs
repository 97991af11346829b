using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Runs the built program as a user does: a copy of its build output in a folder of its own, started with
	/// mono on the display the tests run on (xvfb-run), seen through screenshots and driven with X input events.
	/// </summary>
	public class ProgramRun : IDisposable
	{
		public readonly string dir;
		readonly Process process;
		readonly StringBuilder output = new StringBuilder();
		WebHostRun webHost;

		public static string RepoDir
		{
			get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..")); }
		}

		/// <summary>The program's build output of the same configuration as the tests.</summary>
		public static string BuildDir
		{
			get
			{
				string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;
				return Path.Combine(RepoDir, "rentevex/bin/" + config + "/net48");
			}
		}

		/// <param name="prepare">changes the program folder before the start (settings, data files)</param>
		/// <param name="webRoot">when given, the web stand-in serves this folder and the program reaches it as its proxy</param>
		/// <param name="launcher">when given, a program that is handed "mono rentevex.exe" to run (e.g. on a host of its own)</param>
		public ProgramRun(Action<string> prepare = null, string webRoot = null, string launcher = null)
		{
			dir = Path.Combine(Path.GetTempPath(), "rentevex-test-" + Guid.NewGuid().ToString("N"));
			CopyFolder(BuildDir, dir);
			if (prepare != null)
				prepare(dir);
			ProcessStartInfo info = launcher == null ? new ProcessStartInfo("mono", "rentevex.exe") : new ProcessStartInfo(launcher, "mono rentevex.exe");
			info.WorkingDirectory = dir;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			if (webRoot != null)
			{
				webHost = new WebHostRun(webRoot);
				info.EnvironmentVariables["http_proxy"] = webHost.Url;
			}
			process = Process.Start(info);
			process.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (output) output.AppendLine(e.Data); };
			process.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (output) output.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			if (!WaitFor(delegate { return Output.Contains(":LOADED"); }, 90))
				throw new Exception("the program did not finish loading:\n" + Output);
			Thread.Sleep(1500);
		}

		public string Output
		{
			get { lock (output) return output.ToString(); }
		}

		public bool HasExited
		{
			get { return process.HasExited; }
		}

		public static bool WaitFor(Func<bool> condition, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < end)
			{
				if (condition())
					return true;
				Thread.Sleep(200);
			}
			return condition();
		}

		public static void CopyFolder(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
			foreach (string sub in Directory.GetDirectories(from))
				CopyFolder(sub, Path.Combine(to, Path.GetFileName(sub)));
		}

		public Bitmap Screenshot()
		{
			Rectangle screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
			Bitmap b = new Bitmap(screen.Width, screen.Height);
			using (Graphics g = Graphics.FromImage(b))
				g.CopyFromScreen(0, 0, 0, 0, screen.Size);
			return b;
		}

		/// <summary>A point of a skin button of the given screen, from the skin's own file, in screen pixels.</summary>
		public Point SkinPoint(string screen, string text, double fx = 0.1, double fy = 0.5)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(dir, "skins/default/" + screen + ".xml"));
			string[] size = doc.SelectSingleNode("//skinsize").InnerText.Split(',');
			foreach (XmlNode button in doc.SelectNodes("//eventbutton"))
			{
				XmlNode t = button.SelectSingleNode("text");
				if (t == null || t.InnerText != text)
					continue;
				string[] l = button.SelectSingleNode("location").InnerText.Split(',');
				Rectangle s = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
				double sx = s.Width / double.Parse(size[0]), sy = s.Height / double.Parse(size[1]);
				return new Point((int)((int.Parse(l[0]) + int.Parse(l[2]) * fx) * sx), (int)((int.Parse(l[1]) + int.Parse(l[3]) * fy) * sy));
			}
			throw new ArgumentException(text + " is not on " + screen);
		}

		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
		[DllImport("libX11.so.6")] static extern IntPtr XStringToKeysym(string name);
		[DllImport("libX11.so.6")] static extern uint XKeysymToKeycode(IntPtr display, IntPtr keysym);
		[DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
		[DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, ulong delay);
		[DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, ulong delay);
		static IntPtr display;

		static IntPtr Display
		{
			get
			{
				if (display == IntPtr.Zero)
					display = XOpenDisplay(IntPtr.Zero);
				return display;
			}
		}

		public void Click(Point p)
		{
			XTestFakeMotionEvent(Display, -1, p.X, p.Y, 0);
			XFlush(Display);
			Thread.Sleep(300);
			XTestFakeButtonEvent(Display, 1, true, 0);
			XFlush(Display);
			Thread.Sleep(100);
			XTestFakeButtonEvent(Display, 1, false, 0);
			XFlush(Display);
			Thread.Sleep(1500);
		}

		/// <summary>Presses and releases a key given by its X keysym name (Escape, F2, Down, Return, a ...).</summary>
		public void Key(string keysym)
		{
			uint code = XKeysymToKeycode(Display, XStringToKeysym(keysym));
			XTestFakeKeyEvent(Display, code, true, 0);
			XFlush(Display);
			Thread.Sleep(100);
			XTestFakeKeyEvent(Display, code, false, 0);
			XFlush(Display);
			Thread.Sleep(1500);
		}

		/// <summary>Presses a key while a modifier (Control_L, Shift_L ...) is held down.</summary>
		public void Key(string modifier, string keysym)
		{
			uint code = XKeysymToKeycode(Display, XStringToKeysym(modifier));
			XTestFakeKeyEvent(Display, code, true, 0);
			XFlush(Display);
			Key(keysym);
			XTestFakeKeyEvent(Display, code, false, 0);
			XFlush(Display);
			Thread.Sleep(300);
		}

		public void Dispose()
		{
			try
			{
				if (!process.HasExited)
				{
					process.Kill();
					process.WaitForExit(10000);
				}
			}
			catch (InvalidOperationException) { }
			if (webHost != null)
				webHost.Dispose();
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}
	}

	/// <summary>The web stand-in (stubs/webhost) serving a folder on a free port of this machine.</summary>
	public class WebHostRun : IDisposable
	{
		readonly Process process;
		public readonly string Url;

		public WebHostRun(string root)
		{
			System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			l.Start();
			int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;
			string exe = Path.Combine(ProgramRun.RepoDir, "stubs/webhost/bin/" + config + "/net48/WebHost.exe");
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + root + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			process = Process.Start(info);
			process.StandardOutput.ReadLine();
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
		}
	}
}
