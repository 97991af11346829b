using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	public class RemoteTests
	{
		/// <summary>Starts the program with the web server and the socket server on this machine's address.</summary>
		static ProgramRun StartServers()
		{
			return new ProgramRun(delegate(string dir)
			{
				string file = Path.Combine(dir, "quatevio.xml");
				string xml = File.ReadAllText(file).Replace("<startServerAddress></startServerAddress>", "<startServerAddress>" + Address + "</startServerAddress>");
				File.WriteAllText(file, xml.Replace("<startWebServer>False", "<startWebServer>True").Replace("<startInServerMode>False", "<startInServerMode>True"));
				Directory.CreateDirectory(Path.Combine(dir, "pocketpc/skins/default"));
				File.WriteAllText(Path.Combine(dir, "pocketpc/skins/default/a.txt"), "skin file");
			});
		}

		/// <summary>The first address of this machine, the one Setup's XNet page offers first.</summary>
		static string Address
		{
			get { return Dns.Resolve(Dns.GetHostName()).AddressList[0].ToString(); }
		}

		/// <summary>A GET to the program's web server as a browser sends it, with the Basic login (empty user name);
		/// without host, as an HTTP/1.0 client that sends no Host line.</summary>
		static int Get(string path, string password, out byte[] body, bool host = true)
		{
			using (TcpClient client = new TcpClient(Address, 8002))
			{
				NetworkStream s = client.GetStream();
				s.ReadTimeout = 30000;
				byte[] request = Encoding.ASCII.GetBytes("GET " + path + (host ? " HTTP/1.1\r\nHost: " + Address + ":8002" : " HTTP/1.0") + "\r\nAuthorization: Basic "
					+ Convert.ToBase64String(Encoding.ASCII.GetBytes(":" + password)) + "\r\n\r\n");
				s.Write(request, 0, request.Length);
				MemoryStream ms = new MemoryStream();
				s.CopyTo(ms);
				byte[] all = ms.ToArray();
				string head = Encoding.ASCII.GetString(all);
				int end = head.IndexOf("\r\n\r\n") + 4;
				body = new byte[all.Length - end];
				Array.Copy(all, end, body, 0, body.Length);
				return int.Parse(head.Substring(9, 3));
			}
		}

		/// <summary>The screen a browser sees: the page's screenshot image, fetched as the page names it.</summary>
		static Bitmap WebScreen()
		{
			byte[] page, jpg;
			Assert.Equal(200, Get("/", "quatevio123", out page));
			string src = Regex.Match(Encoding.ASCII.GetString(page), "src='(screenshot\\d+\\.jpg)' ISMAP").Groups[1].Value;
			Assert.Equal(200, Get("/" + src, "quatevio123", out jpg));
			return new Bitmap(new MemoryStream(jpg));
		}

		/// <summary>Sends one socket-server command and reads its length-prefixed reply.</summary>
		static byte[] Send(NetworkStream s, string command)
		{
			s.ReadTimeout = 30000;
			byte[] c = Encoding.ASCII.GetBytes(command);
			s.Write(c, 0, c.Length);
			byte[] reply = Read(s, 4);
			return Read(s, BitConverter.ToInt32(reply, 0));
		}

		static byte[] Read(NetworkStream s, int length)
		{
			byte[] b = new byte[length];
			for (int read = 0; read < length; )
			{
				int n = s.Read(b, read, length - read);
				if (n <= 0) throw new IOException("connection closed");
				read += n;
			}
			return b;
		}

		/// <summary>A point of a menu button on a client screen of the given size.</summary>
		static Point ClientPoint(ProgramRun run, string text, int width, int height)
		{
			Point p = run.SkinPoint("menu", text);
			Rectangle screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
			return new Point(p.X * width / screen.Width, p.Y * height / screen.Height);
		}

		static double Difference(Bitmap a, Bitmap b)
		{
			int differ = 0, all = 0;
			for (int x = 0; x < a.Width; x += 4)
				for (int y = 0; y < a.Height; y += 4, all++)
					if (Math.Abs(a.GetPixel(x, y).GetBrightness() - b.GetPixel(x, y).GetBrightness()) > 0.1)
						differ++;
			return differ / (double)all;
		}

		// A browser and a PocketPC socket client each see the menu on a screen of their own and click
		// into another screen, while the program's own screen stays on the menu.
		[Fact]
		public void RemoteClientsSeeAndClickTheirOwnScreens()
		{
			using (ProgramRun run = StartServers())
			using (Bitmap main = run.Screenshot())
			{
				Bitmap menu = WebScreen();
				Assert.Equal(new Size(640, 480), menu.Size);
				Point tv = ClientPoint(run, "TV Guide", 640, 480);
				byte[] none;
				Assert.Equal(302, Get("/map?" + tv.X + "," + tv.Y, "quatevio123", out none));
				Bitmap guide = WebScreen();
				Assert.True(Difference(menu, guide) > 0.05, "the browser's click opens the TV guide");

				using (TcpClient client = new TcpClient(Address, 8000))
				{
					NetworkStream s = client.GetStream();
					Assert.Empty(Send(s, "resolution:320:240"));
					Bitmap pocketMenu = new Bitmap(new MemoryStream(Send(s, "pocketpc:getcurrentstate:")));
					Assert.Equal(new Size(320, 240), pocketMenu.Size);
					Point weather = ClientPoint(run, "Weather", 320, 240);
					byte[] hotspot = Send(s, "pocketpc:executehotspot:" + weather.X + ":" + weather.Y);
					Assert.Contains("state>", Encoding.ASCII.GetString(hotspot));
					Bitmap pocketWeather = new Bitmap(new MemoryStream(Send(s, "pocketpc:getcurrentstate:")));
					Assert.True(Difference(pocketMenu, pocketWeather) > 0.05, "the socket client's click opens the weather screen");
				}
				using (Bitmap after = run.Screenshot())
					Assert.True(Difference(main, after) < 0.02, "the program's own screen stays on the menu");
			}
		}

		// The login rule and the file requests: a wrong password gets 401 and clicks nothing; a request without a
		// Host line is answered and the server goes on serving; a missing PocketPC or PC file gets an empty reply
		// and the connection goes on serving.
		[Fact]
		public void WrongLoginIsRefusedAndMissingFilesGetAnEmptyReply()
		{
			using (ProgramRun run = StartServers())
			{
				byte[] body;
				Assert.Equal(401, Get("/", "", out body));
				Assert.Equal(200, Get("/", "quatevio123", out body, false));
				Bitmap menu = WebScreen();
				Point tv = ClientPoint(run, "TV Guide", 640, 480);
				Assert.Equal(401, Get("/map?" + tv.X + "," + tv.Y, "wrong", out body));
				Assert.True(Difference(menu, WebScreen()) < 0.02, "a refused click changes nothing");

				using (TcpClient client = new TcpClient(Address, 8000))
				{
					NetworkStream s = client.GetStream();
					Send(s, "resolution:320:240");
					Assert.Empty(Send(s, "pocketpc:file:default:missing.png"));
					Assert.Equal("skin file", Encoding.ASCII.GetString(Send(s, "pocketpc:file:default:a.txt")));
				}
				// two clients connected one right after the other are each served on their own connection
				using (TcpClient first = new TcpClient(Address, 8000))
				using (TcpClient second = new TcpClient(Address, 8000))
				{
					Assert.Equal("skin file", Encoding.ASCII.GetString(Send(first.GetStream(), "pc:file:" + run.dir + "/pocketpc/skins/default/a.txt")));
				}
				using (TcpClient client = new TcpClient(Address, 8000))
				{
					NetworkStream s = client.GetStream();
					Assert.Empty(Send(s, "pc:file:" + run.dir + "/missing.txt"));
					Assert.Equal("skin file", Encoding.ASCII.GetString(Send(s, "pc:file:" + run.dir + "/pocketpc/skins/default/a.txt")));
				}
			}
		}

		// Playing an album from the library uploads its cover and track to the now-playing site once
		// the program's monitor sees the playing item change (it looks once a minute).
		[Fact]
		public void PlayingAnAlbumUploadsCoverAndTrack()
		{
			string web = Path.Combine(Path.GetTempPath(), "rentevex-web-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(web, "www.google.com"));
			File.WriteAllText(Path.Combine(web, "www.google.com/index.html"), "<html></html>");
			try
			{
				using (ProgramRun run = new ProgramRun(delegate(string dir)
				{
					using (Bitmap cover = new Bitmap(100, 100))
					{
						using (Graphics g = Graphics.FromImage(cover))
							g.Clear(Color.OrangeRed);
						cover.Save(Path.Combine(dir, "cover.jpg"), ImageFormat.Jpeg);
					}
					File.WriteAllBytes(Path.Combine(dir, "one.mp3"), new byte[1000]);
					string info = "<information><artist>Test Artist</artist><albumname>Test Album</albumname><trackname>Track One</trackname></information>";
					File.WriteAllText(Path.Combine(dir, "databases/music.xml"), "<database><item><display>Test Album</display><type>album</type><coverart>" + dir + "/cover.jpg</coverart>" + info
						+ "<subitems><item><display>Track One</display><type>track</type><parameter>" + dir + "/one.mp3</parameter>" + info + "</item></subitems></item></database>");
				}, web))
				{
					run.Click(run.SkinPoint("menu", "Music Library"));
					run.Click(run.SkinPoint("library", "Play album"));
					// the first cover of the library's grid (skin 800x600: grid at 20,80)
					Rectangle screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
					run.Click(new Point(80 * screen.Width / 800, 150 * screen.Height / 600));

					string received = Path.Combine(web, "received/nowplaying.example");
					Assert.True(ProgramRun.WaitFor(delegate { return Directory.Exists(received) && Directory.GetFiles(received).Length > 0; }, 75), "an upload reaches the site");
					string upload = Directory.GetFiles(received)[0];
					Assert.Contains("artist=Test+Artist&album=Test+Album&track=Track+One", Path.GetFileName(upload));
					string body = Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(upload));
					Assert.Contains("Content-Type: image/pjpeg\r\n\r\n\u00ff\u00d8", body);
				}
			}
			finally
			{
				Directory.Delete(web, true);
			}
		}
	}
}
