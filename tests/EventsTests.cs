using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

namespace Tests
{
	public class EventsTests
	{
		static string Event(string name, string triggers, string commands)
		{
			return "<event><name>" + name + "</name>" + (triggers == "" ? "" : "<triggers>" + triggers + "</triggers>") + "<commands>" + commands + "</commands></event>";
		}

		static string Cmd(string tag, string type, string execute, params string[] parameters)
		{
			string s = "<" + tag + "><type>" + type + "</type><execute>" + execute + "</execute>";
			foreach (string p in parameters)
				s += "<parameter>" + p + "</parameter>";
			return s + "</" + tag + ">";
		}

		/// <summary>Writes eventgroups/test.xml with the given events into the program folder.</summary>
		static void WriteEvents(string dir, params string[] events)
		{
			File.WriteAllText(Path.Combine(dir, "eventgroups/test.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><events>" + string.Join("", events) + "</events>");
		}

		static string Log(ProgramRun run, string name)
		{
			string file = Path.Combine(run.dir, name);
			return File.Exists(file) ? File.ReadAllText(file) : "";
		}

		static void SetStartScreen(string dir, string screen)
		{
			string settings = Path.Combine(dir, "quatevio.xml");
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("<startUpScreen>menu</startUpScreen>", "<startUpScreen>" + screen + "</startUpScreen>"));
		}

		// An event:startup event runs at the start (X10 action recorded); a picbutton event (the menu's
		// Help button given an eventid) runs its commands on a thread of its own, %variables% filled in.
		[Fact]
		public void StartupAndButtonEventsRunTheirCommands()
		{
			using (ProgramRun run = new ProgramRun(delegate(string dir)
			{
				WriteEvents(dir,
					Event("start", Cmd("trigger", "event", "startup"), Cmd("command", "x10", "send action", "sendplc", "a1 on")),
					Event("threaded", "",
						Cmd("command", "quatevio", "save to variable", "%datetime>yyyy%", "year") +
						Cmd("command", "timer", "wait", "300") +
						Cmd("command", "girder", "send event string", "year %variable>year%,payload")));
				string menu = Path.Combine(dir, "skins/default/menu.xml");
				File.WriteAllText(menu, File.ReadAllText(menu).Replace("<id>command:quatevio:goto screen:help</id>", "<eventid>test:threaded</eventid>"));
				// a skin group that holds another group: looking up an event outside the skin still ends
				File.WriteAllText(Path.Combine(dir, "skins/default/eventgroups/more.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><events groups=\"web\"></events>");
			}))
			{
				Assert.Contains("sendplc a1 on", Log(run, "activehome.log"));
				run.Click(run.SkinPoint("menu", "Help"));
				Assert.True(ProgramRun.WaitFor(delegate { return Log(run, "girder.log").Contains("year " + DateTime.Now.Year + " device=18 payload=payload||"); }, 5), Log(run, "girder.log"));
			}
		}

		// The os commands from skin buttons on a file-explorer screen: rename the selected file to the
		// typed name, delete it, kill a process by its path, execute a file, send a message to a window (the
		// program's own, whose send-message trigger runs a Girder event), eject, shut down (recorded).
		[Fact]
		public void OsCommandsDoTheirWork()
		{
			string files = Path.Combine(Path.GetTempPath(), "rentevex-os-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(files);
			File.WriteAllText(Path.Combine(files, "old.txt"), "x");
			string sleeper = files + "-sleeper";
			File.Copy("/bin/sleep", sleeper);
			ProcessStartInfo start = new ProcessStartInfo(sleeper, "120");
			start.UseShellExecute = false;
			Process victim = Process.Start(start);
			string[] buttons = { "Rename", "command:os:rename:", "Delete", "command:os:delete:", "Kill", "command:os:kill process:" + sleeper,
				"Execute", "command:os:execute file:/bin/touch:" + files + "/executed::wait", "Message", "command:os:send message::quatevio:1024:7:8",
				"Eject", "command:os:eject:/", "Shutdown", "command:os:shutdown pc" };
			try
			{
				using (ProgramRun run = new ProgramRun(delegate(string dir)
				{
					WriteEvents(dir, Event("message", Cmd("trigger", "os", "send message", "7", "8"), Cmd("command", "girder", "send event string", "message")));
					string skin = "<?xml version=\"1.0\" encoding=\"utf-8\"?><skin background=\"background.png\"><skinsize>800,600</skinsize><usedefault>True</usedefault>"
						+ "<eventbutton><imagename>" + files + "</imagename><location>20,20,760,200</location><fontresource>small</fontresource><type>category</type><columns>5</columns><nocover>nocover.png</nocover><selected>selected.png</selected><defaultlisting>true</defaultlisting></eventbutton>"
						+ "<eventbutton><imagename>button.png</imagename><location>20,240,300,40</location><text>button&gt;input</text><fontresource>button</fontresource></eventbutton>";
					for (int i = 0; i < buttons.Length; i += 2)
						skin += "<eventbutton><imagename>button.png</imagename><location>" + (20 + i / 2 % 4 * 190) + "," + (300 + i / 8 * 60) + ",180,40</location><id>" + buttons[i + 1] + "</id><text>" + buttons[i] + "</text><fontresource>button</fontresource></eventbutton>";
					File.WriteAllText(Path.Combine(dir, "skins/default/os.xml"), skin + "</skin>");
					SetStartScreen(dir, "os");
				}))
				{
					run.Click(run.SkinPoint("os", "button>input"));
					foreach (string key in new string[] { "n", "e", "w" })
						run.Key(key);
					run.Click(run.SkinPoint("os", "Rename"));
					Assert.Equal(new string[] { files + "/new.txt" }, Directory.GetFiles(files));
					run.Click(run.SkinPoint("os", "Delete"));
					Assert.Empty(Directory.GetFiles(files));
					run.Click(run.SkinPoint("os", "Kill"));
					Assert.True(victim.WaitForExit(5000), "the process is killed");
					run.Click(run.SkinPoint("os", "Execute"));
					Assert.True(File.Exists(files + "/executed"));
					run.Click(run.SkinPoint("os", "Message"));
					Assert.True(ProgramRun.WaitFor(delegate { return Log(run, "girder.log").Contains(" message device=18"); }, 5), "the send-message trigger runs its event");
					run.Click(run.SkinPoint("os", "Eject"));
					Assert.Contains("Eject /", Log(run, "shell32.log"));
					run.Click(run.SkinPoint("os", "Shutdown"));
					Assert.Contains("ExitWindowsEx shutdown", Log(run, "user32.log"));
					Assert.True(ProgramRun.WaitFor(delegate { return run.HasExited; }, 10), "the program ends");
				}
			}
			finally
			{
				if (!victim.HasExited)
					victim.Kill();
				File.Delete(sleeper);
				Directory.Delete(files, true);
			}
		}

		// The web screen holds the browser in its button's place and takes the browser commands. Mono has
		// no browser engine here (see README): no page is shown, the commands change nothing on screen, and
		// "refresh all browsers" is left out (Navigate(null) throws, which ends Mono's message loop).
		[Fact]
		public void WebScreenHoldsTheBrowserAndTakesItsCommands()
		{
			using (ProgramRun run = new ProgramRun(delegate(string dir) { SetStartScreen(dir, "web"); }))
			{
				Point inside = run.SkinPoint("web", "Open page", 0.5, -5);	// above the buttons, in the browser
				using (Bitmap web = run.Screenshot())
				{
					Assert.NotEqual(web.GetPixel(5, 5), web.GetPixel(inside.X, inside.Y));
					foreach (string button in new string[] { "Open page", "Page back", "Forward", "Stop", "Reload", "Home" })
						run.Click(run.SkinPoint("web", button));
					Assert.False(run.HasExited);
					using (Bitmap after = run.Screenshot())
						Assert.Equal(web.GetPixel(inside.X, inside.Y), after.GetPixel(inside.X, inside.Y));
				}
			}
		}

		// WMI can't report a disc here (see README), so a disc is handed to SetCD as the disc monitor
		// does: its tracks become the audio CD and the media type's event from mediatypes.xml runs.
		[Fact]
		public void InsertedDiscRunsItsMediaTypeEvent()
		{
			string dir = Path.Combine(Path.GetTempPath(), "rentevex-disc-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir + "/disc");
			Directory.CreateDirectory(dir + "/skins/default/eventgroups");
			File.WriteAllText(dir + "/disc/Track01.cda", "");
			File.WriteAllText(dir + "/disc/Track02.cda", "");
			File.WriteAllText(dir + "/skins/default/eventgroups/disc.xml", "<?xml version=\"1.0\"?><events>" + Event("audio", "", Cmd("command", "x10", "send action", "sendplc", "cd in")) + "</events>");
			File.WriteAllText(dir + "/mediatypes.xml", "<?xml version=\"1.0\"?><mediatypes><mediatype><name>dvd</name><extentions>VIDEO_TS</extentions></mediatype>"
				+ "<mediatype><name>audio cd</name><extentions>.cda</extentions><event>disc:audio</event></mediatype></mediatypes>");
			string cwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			try
			{
				rentevex.Control control = (rentevex.Control)FormatterServices.GetUninitializedObject(typeof(rentevex.Control));
				control.skinDir = dir + "/skins/default/";
				control.eventGroups = new rentevex.EventGroups(control);
				control.mediaTypes = new rentevex.MediaTypes(control);
				typeof(rentevex.Control).GetMethod("SetCD", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { dir + "/disc" });
				Assert.Equal(2, control.audioCD.categoryObjects.Count);
				Assert.Contains("sendplc cd in", File.ReadAllText(dir + "/activehome.log"));
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
				Directory.Delete(dir, true);
			}
		}

		// The menu's Exit runs the event:exit event and ends the program; the settings file stays.
		[Fact]
		public void ExitRunsTheExitEventAndEnds()
		{
			using (ProgramRun run = new ProgramRun(delegate(string dir)
			{
				WriteEvents(dir, Event("bye", Cmd("trigger", "event", "exit"), Cmd("command", "girder", "send event string", "bye")));
			}))
			{
				string settings = File.ReadAllText(Path.Combine(run.dir, "quatevio.xml"));
				run.Click(run.SkinPoint("menu", "Exit"));
				Assert.True(ProgramRun.WaitFor(delegate { return run.HasExited; }, 10), "the program ends");
				Assert.Contains(" bye device=18", Log(run, "girder.log"));
				Assert.Equal(settings, File.ReadAllText(Path.Combine(run.dir, "quatevio.xml")));
			}
		}
	}
}
