// Stand-in for an IR receiver/transmitter plugin (a device such as an IRTrans box, which can't be had here):
// an XPlugin of type IR-TL that the program loads from plugins/. Every transmit is recorded as a line
// "format:repeat:code" of transmitted.txt; every line appended to received.txt is a code the "receiver" got,
// reported through the helper's SendCommand as "irid:<line>", or while learning as progress and
// "ircode:<line>" (the line then being format:code). Both files are in the plugin's own folder.
// Usage: copy bin/<config>/net48/IRPlugin.dll into the program's plugins/ folder.
using System;
using System.Collections;
using System.IO;
using System.Threading;
using XPluginSDK;

namespace IRPlugin
{
	public class IRPlugin : XPlugin
	{
		XPluginHelper helper;
		string folder;
		bool learning = false;
		bool closed = false;
		string lastTransmit = "";
		long reported = 0;

		public IRPlugin()
		{
			folder = Path.GetDirectoryName(typeof(IRPlugin).Assembly.Location);
			FileInfo received = new FileInfo(Path.Combine(folder, "received.txt"));
			if (received.Exists)
				reported = received.Length;
		}

		public string GetName()
		{
			return "IR stand-in";
		}

		public string GetDescription()
		{
			return "Records transmitted IR codes in transmitted.txt, reports the codes of received.txt";
		}

		public string GetPluginType()
		{
			return "IR-TL";
		}

		/// <summary>"last transmit" gives the last code sent; other names give "".</summary>
		public object GetVariable(string name)
		{
			return name == "last transmit" ? lastTransmit : "";
		}

		public void Execute(string command)
		{
			if (command.StartsWith("transmit:"))
			{
				string[] parts = command.Split(new char[] { ':' }, 4);
				if (parts.Length < 4 || parts[3] == "")
				{
					Report("ERROR:no code to transmit in " + command);
					return;
				}
				lastTransmit = parts[1] + ":" + parts[2] + ":" + parts[3];
				File.AppendAllText(Path.Combine(folder, "transmitted.txt"), lastTransmit + "\n");
			}
			else if (command == "learn")
			{
				learning = true;
				Report("progress:0,Point the remote at the receiver");
			}
			else if (command == "abort")
				learning = false;
			else if (command == "close")
				closed = true;
		}

		public void SetHelper(XPluginHelper xhelper)
		{
			helper = xhelper;
			Thread t = new Thread(new ThreadStart(Listen));
			t.IsBackground = true;
			t.Start();
		}

		void Report(string line)
		{
			if (helper != null)
				helper.SendCommand(line);
		}

		/// <summary>Reports each new line of received.txt until the plugin is closed.</summary>
		void Listen()
		{
			string path = Path.Combine(folder, "received.txt");
			while (!closed)
			{
				Thread.Sleep(200);
				if (!File.Exists(path) || new FileInfo(path).Length <= reported)
					continue;
				string text;
				using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					fs.Seek(reported, SeekOrigin.Begin);
					text = new StreamReader(fs).ReadToEnd();
				}
				int end = text.LastIndexOf('\n');
				if (end < 0)
					continue;
				reported += System.Text.Encoding.UTF8.GetByteCount(text.Substring(0, end + 1));
				foreach (string raw in text.Substring(0, end).Split('\n'))
				{
					string line = raw.Trim();
					if (line == "")
						continue;
					if (learning)
					{
						learning = false;
						Report("progress:100,Code received");
						Report("ircode:" + line);
					}
					else
						Report("irid:" + line);
				}
			}
		}

		public void ShowDialog()
		{
			System.Windows.Forms.MessageBox.Show("Transmitted codes: " + Path.Combine(folder, "transmitted.txt") + "\nReceived codes: " + Path.Combine(folder, "received.txt"), GetName());
		}

		public string GetStatus()
		{
			if (closed)
				return "closed";
			return learning ? "learning" : "listening";
		}

		/// <summary>Setup's IR plugin list shows the plugin by this.</summary>
		public override string ToString()
		{
			return GetName();
		}

		public ArrayList GetCommands()
		{
			ArrayList l = new ArrayList();
			l.Add("learn");
			l.Add("abort");
			return l;
		}
	}
}
