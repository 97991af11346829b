using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using rentevex;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Music through the stand-in player, playlists, zones, master and client. The zones' state is read
	/// as an XNet master reads it: through the PlayListControl each zone publishes on the remoting port 8001.
	/// </summary>
	public class MusicTests
	{
		/// <summary>Runs only where two hosts can be had: as root, with iproute2 and unshare.</summary>
		public class HostsFactAttribute : FactAttribute
		{
			public HostsFactAttribute()
			{
				if (Sh("[ \"$(id -u)\" = 0 ] && command -v ip && command -v unshare") != 0)
					Skip = "master and client need hosts of their own: network namespaces need root, iproute2 and unshare";
			}
		}

		static int Sh(string command)
		{
			ProcessStartInfo info = new ProcessStartInfo("sh");
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			using (Process p = Process.Start(info))
			{
				p.StandardInput.WriteLine("exec >/dev/null 2>&1; " + command);
				p.StandardInput.Close();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		static T Remote<T>(string host, string name)
		{
			if (ChannelServices.GetChannel("tcp") == null)
				ChannelServices.RegisterChannel(new TcpClientChannel(), false);
			return (T)Activator.GetObject(typeof(T), "tcp://" + host + ":8001/" + name);
		}

		static PlayListControl Find(ArrayList zones, string name)
		{
			foreach (PlayListControl zone in zones)
				if (zone.classname == name)
					return zone;
			return null;
		}

		/// <summary>A point of the 800x600 skin in screen pixels.</summary>
		static Point At(int x, int y)
		{
			Rectangle s = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
			return new Point(x * s.Width / 800, y * s.Height / 600);
		}

		static readonly string[] Tracks = { "01 One.mp3", "02 Two.mp3", "03 Three.mp3" };

		/// <summary>Album A (a red cover; tracks of 2, 30 and 30 s as MPEG-1 layer III frames at 128 kbit/s) in the
		/// music database, and the given players and settings in quatevio.xml.</summary>
		static void Prepare(string dir, string players, params string[] settings)
		{
			string album = dir + "/media/Album A";
			Directory.CreateDirectory(album);
			using (Bitmap b = new Bitmap(64, 64))
			{
				using (Graphics g = Graphics.FromImage(b))
					g.Clear(Color.FromArgb(200, 30, 30));
				b.Save(album + "/folder.png", ImageFormat.Png);
			}
			StringBuilder db = new StringBuilder("<database><item><display>Album A</display><type>album</type><parameter>" + album + "</parameter><coverart>" + album + "/folder.png</coverart><information><albumname>Album A</albumname><artist>Artist A</artist></information><subitems><!-- the album's tracks -->");
			byte[] frame = new byte[417];
			frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x44;
			for (int i = 0; i < Tracks.Length; i++)
			{
				using (FileStream f = File.Create(album + "/" + Tracks[i]))
					for (int n = 0; n < (i == 0 ? 2 : 30) * 44100 / 1152; n++)
						f.Write(frame, 0, frame.Length);
				string name = Tracks[i].Substring(3, Tracks[i].Length - 7);
				db.Append("<item><display>" + name + "</display><type>track</type><parameter>" + album + "/" + Tracks[i] + "</parameter><information><trackname>" + name + "</trackname><artist>Artist A</artist><albumname>Album A</albumname></information></item>");
			}
			File.WriteAllText(dir + "/databases/music.xml", db + "</subitems></item></database>");
			string s = Regex.Replace(File.ReadAllText(dir + "/quatevio.xml"), "<audioplayers>.*</audioplayers>", "<audioplayers>" + players + "</audioplayers>", RegexOptions.Singleline);
			for (int i = 0; i < settings.Length; i += 2)
				s = Regex.Replace(s, "<" + settings[i] + ">.*?</", "<" + settings[i] + ">" + settings[i + 1] + "</");
			File.WriteAllText(dir + "/quatevio.xml", s);
		}

		const string Winamp = "<audioplayer>Winamp/winamp.exe</audioplayer>";

		// An album played from the library runs on the stand-in player, goes on by itself at the end of a
		// track, and shows on the now-playing screen; volume, next, m3u down and m3u delete act on the queue.
		[Fact]
		public void PlaysAnAlbumAndShowsItsProgress()
		{
			using (ProgramRun run = new ProgramRun(dir => Prepare(dir, Winamp)))
			{
				string album = run.dir + "/media/Album A/";
				PlayListControl zone = Remote<PlayListControl>("127.0.0.1", "Winamp v1.X");
				run.Click(run.SkinPoint("menu", "Music Library"));
				run.Click(run.SkinPoint("library", "Play album"));
				run.Click(At(74, 180));
				Assert.Equal(new ArrayList { album + Tracks[0], album + Tracks[1], album + Tracks[2] }, zone.GetPlaylist());
				Assert.True(ProgramRun.WaitFor(() => zone.GetPlaying() == album + Tracks[1] && zone.GetPlaylistPosition() == 1, 15), "the 2 s track ends and the next plays");

				run.Click(run.SkinPoint("library", "Now Playing"));
				Assert.True(ProgramRun.WaitFor(() => zone.GetBarValue() >= 3 && zone.GetBarMax() == 29, 10), "progress " + zone.GetBarValue() + "/" + zone.GetBarMax());
				Thread.Sleep(1500);
				using (Bitmap shot = run.Screenshot())
				{
					Color cover = shot.GetPixel(At(145, 205).X, At(145, 205).Y), bar = shot.GetPixel(At(292, 270).X, At(292, 270).Y);
					Assert.True(cover.R > 150 && cover.G < 80, "the album's cover is shown: " + cover);
					Assert.True(bar.G > bar.R + 40, "the progress bar is drawn: " + bar);
				}
				run.Click(run.SkinPoint("music", "Vol-"));
				Assert.Equal(204, zone.GetVolume());
				run.Click(run.SkinPoint("music", "Next"));
				Assert.True(ProgramRun.WaitFor(() => zone.GetPlaying() == album + Tracks[2], 5));

				// moving another track past the one playing keeps the queue's position on the one playing
				run.Click(run.SkinPoint("music", "Playlists"));
				run.Click(run.SkinPoint("playlists", "M3U down"));
				run.Click(At(40, 138));
				Assert.Equal(new ArrayList { album + Tracks[0], album + Tracks[2], album + Tracks[1] }, zone.GetPlaylist());
				Assert.Equal(1, zone.GetPlaylistPosition());
				Assert.Equal(album + Tracks[1], zone.GetNextToPlay());

				// deleting the track playing leaves the one after it to play next
				run.Click(run.SkinPoint("playlists", "M3U delete"));
				run.Click(At(40, 138));
				Assert.Equal(new ArrayList { album + Tracks[0], album + Tracks[1] }, zone.GetPlaylist());
				Assert.Equal(album + Tracks[1], zone.GetNextToPlay());
			}
		}

		// The files playlists/*.pls and *.m3u are loaded at start (every PLS entry, M3U lines relative to the library
		// found in it); a queue from a saved list is saved back in that list's own format.
		[Fact]
		public void LoadsPlaylistsAndSavesTheQueueInTheirFormat()
		{
			using (ProgramRun run = new ProgramRun(dir =>
			{
				Prepare(dir, Winamp);
				string album = dir + "/media/Album A/";
				File.WriteAllText(dir + "/playlists/mix.pls", "[playlist]\nFile1=" + album + Tracks[2] + "\nTitle1=Three\nLength1=30\nFile2=" + album + Tracks[0] + "\nTitle2=One\nFile3=http://radio.example/live\nTitle3=Radio\nNumberOfEntries=3\nVersion=2\n");
				File.WriteAllText(dir + "/playlists/rel.m3u", "#EXTM3U\n#EXTINF:30,Artist A - Two\nAlbum A/" + Tracks[1] + "\n" + album + Tracks[0] + "\n");
			}))
			{
				string album = run.dir + "/media/Album A/";
				PlayListControl zone = Remote<PlayListControl>("127.0.0.1", "Winamp v1.X");
				run.Click(run.SkinPoint("menu", "Playlists"));
				ArrayList queues = new ArrayList();
				for (int row = 0; row < 2; row++)
				{
					run.Click(At(460, 116 + 22 * row));
					queues.Add(zone.GetPlaylist());
					run.Click(run.SkinPoint("playlists", "Save"));
				}
				ArrayList pls = new ArrayList { album + Tracks[2], album + Tracks[0], "http://radio.example/live" }, m3u = new ArrayList { album + Tracks[1], album + Tracks[0] };
				Assert.Contains(pls, queues.ToArray());
				Assert.Contains(m3u, queues.ToArray());

				string[] saved = File.ReadAllLines(run.dir + "/playlists/mix.pls");
				Assert.Equal("[playlist]", saved[0].TrimStart('\uFEFF'));
				Assert.Equal(new[] { "File1=" + album + Tracks[2], "File2=" + album + Tracks[0], "File3=http://radio.example/live", "NumberOfEntries=3" }, Array.FindAll(saved, l => l.StartsWith("File") || l.StartsWith("Number")));
				saved = File.ReadAllLines(run.dir + "/playlists/rel.m3u");
				Assert.Equal(new[] { "#EXTM3U", "#EXTINF:Artist A - Two", album + Tracks[1], "#EXTINF:Artist A - One", album + Tracks[0] }, new[] { saved[0].TrimStart('\uFEFF'), saved[1], saved[2], saved[3], saved[4] });
			}
		}

		// Zones: a second audio player makes a second zone with a player of its own.
		[Fact]
		public void ASecondPlayerMakesASecondZone()
		{
			using (ProgramRun run = new ProgramRun(dir => Prepare(dir, Winamp + "<audioplayer>Kitchen/winamp.exe</audioplayer>")))
			{
				PlayListControl first = Remote<PlayListControl>("127.0.0.1", "Winamp v1.X"), kitchen = Remote<PlayListControl>("127.0.0.1", "Kitchen");
				run.Click(run.SkinPoint("menu", "Now Playing"));
				run.Click(run.SkinPoint("music", "Zone>"));
				run.Click(run.SkinPoint("music", "Back"));
				run.Click(run.SkinPoint("menu", "Music Library"));
				run.Click(run.SkinPoint("library", "Play album"));
				run.Click(At(74, 180));
				Assert.True(ProgramRun.WaitFor(() => kitchen.GetPlaying() == run.dir + "/media/Album A/" + Tracks[0], 5));
				Assert.Equal("", first.GetPlaying());
				Assert.Equal(0, first.GetCount());
			}
		}

		/// <summary>A launcher that runs its arguments as on a computer of its own: its network (namespace netns, or
		/// this one), hostname, hosts file and process ids.</summary>
		static string Host(string name, string address, string netns)
		{
			string script = Path.GetTempFileName();
			File.WriteAllText(script + ".hosts", "127.0.0.1 localhost\n" + address + " " + name + "\n");
			// the display's cookie is the X server's for any host name (family ffff), as the host name changes
			File.WriteAllText(script, "#!/bin/sh\nxauth nlist \"$DISPLAY\" | sed s/^..../ffff/ | xauth -f " + script + ".xauth nmerge -\nexport XAUTHORITY=" + script + ".xauth\nexec " + (netns == null ? "" : "ip netns exec " + netns + " ") + "unshare -umpf --mount-proc --kill-child sh -c 'cd \"$0\" && hostname " + name
				+ " && mount --bind " + script + ".hosts /etc/hosts && \"$@\"; true' \"$(pwd)\" \"$@\"\n");
			Sh("chmod +x " + script);
			return script;
		}

		// Master and client: a second computer connects to the master started at its start; the master
		// sees its zone and plays on it; the client's exit takes it off the master.
		[HostsFact]
		public void AClientsZoneAppearsOnTheMasterUntilItExits()
		{
			string id = (Process.GetCurrentProcess().Id % 100000).ToString(), netns = "qvnet" + id, link = "qv" + id;
			string master = Host("qvmaster", "10.213.47.1", null), client = Host("qvclient", "10.213.47.2", netns);
			try
			{
				Assert.Equal(0, Sh("ip netns add " + netns + " && ip link add " + link + " type veth peer name " + link + "c netns " + netns
					+ " && ip addr add 10.213.47.1/24 dev " + link + " && ip link set " + link + " up && ip netns exec " + netns
					+ " sh -c 'ip addr add 10.213.47.2/24 dev " + link + "c && ip link set " + link + "c up && ip link set lo up'"));
				using (ProgramRun m = new ProgramRun(dir => Prepare(dir, Winamp, "startInServerMode", "True", "startServerAddress", "10.213.47.1"), null, master))
				using (ProgramRun c = new ProgramRun(dir => Prepare(dir, "<audioplayer>Kitchen/winamp.exe</audioplayer>", "startInClientMode", "True", "connectServerAddress", "10.213.47.1"), null, client))
				{
					MasterObject mo = Remote<MasterObject>("10.213.47.1", "masterobject");
					PlayListControl kitchen = null;
					Assert.True(ProgramRun.WaitFor(() => (kitchen = Find(mo.GetAllZones(), "Kitchen")) != null, 20), "the client's zone is on the master");
					Assert.NotNull(Find(mo.GetAllZones(), "Winamp v1.X"));

					string track = c.dir + "/media/Album A/" + Tracks[1];
					kitchen.AddFile(track);
					Assert.True(ProgramRun.WaitFor(() => kitchen.GetPlaying() == track && kitchen.GetBarValue() > 0, 10), "the client's player plays");

					c.Click(c.SkinPoint("menu", "Exit"));
					Assert.True(ProgramRun.WaitFor(() => c.HasExited, 20), "the client exits");
					Assert.Equal(1, mo.clients.Count);
					Assert.Null(Find(mo.GetAllZones(), "Kitchen"));
				}
			}
			finally
			{
				Sh("ip netns delete " + netns + "; ip link delete " + link);
				foreach (string f in new[] { master, client, master + ".hosts", client + ".hosts", master + ".xauth", client + ".xauth" })
					File.Delete(f);
			}
		}
	}
}
