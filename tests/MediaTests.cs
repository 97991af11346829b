/*
 * Builds tagged MP3s (ID3v1, v2.3 and v2.4), a FLAC file, PNG images, movie files and XML
 * databases byte by byte in a temporary folder, then drives the running program through its skin
 * and checks two things: the database files it writes and the pixel colours of its screenshots.
 * Frame, Text, Synchsafe and the other byte helpers assemble tag data, Write puts it on disk, and
 * Db and Movie build the database XML that each ProgramRun setup delegate writes into the
 * program's folder. Press, Screen and Cell turn 800x600 skin coordinates into clicks and colour
 * samples, compared loosely through Near. The program writes asynchronously, so Has is polled
 * through ProgramRun.WaitFor. The last test calls library classes directly and swaps the
 * process-wide web proxy only for the duration of its download.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using rentevex;
using Xunit;

namespace Tests
{
	/// <summary>The media library on media files made here.</summary>
	public class MediaTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets its own uniquely named
		/// folder and cannot see another test's files.
		/// </summary>
		readonly string Media = Path.Combine(Path.GetTempPath(), "rentevex-media-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			// Only IOException is ignored, so a file still held open leaves the folder behind
			// instead of failing the test; other exceptions still propagate.
			try { Directory.Delete(Media, true); } catch (IOException) { }
		}

		static byte[] Cat(params byte[][] parts)
		{
			// The parts are written end to end with nothing between them, so Cat(a, b) has length
			// a.Length + b.Length.
			MemoryStream m = new MemoryStream();
			foreach (byte[] p in parts)
				m.Write(p, 0, p.Length);
			return m.ToArray();
		}

		/// <summary>
		/// Most significant byte first; for example, 300 gives 00 00 01 2C.
		/// </summary>
		static byte[] BigEndian(int n) { return new byte[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n }; }

		/// <summary>
		/// Code page 28591 is ISO-8859-1, one byte per character, which is the encoding ID3 text
		/// byte 0 declares.
		/// </summary>
		static byte[] Latin1(string s) { return Encoding.GetEncoding(28591).GetBytes(s); }

		/// <summary>An ID3v2.3 frame; compressed frames hold the inflated size and a zlib stream.</summary>
		static byte[] Frame(string id, byte[] data, bool compress)
		{
			// The second flag byte is the ID3v2.3 format flags byte, whose 0x80 bit marks a
			// compressed frame.
			byte flags = 0;
			if (compress)
			{
				MemoryStream deflated = new MemoryStream();
				// leaveOpen is true so the MemoryStream can still be read after the DeflateStream
				// is disposed, and disposal is what flushes the final deflate block.
				using (System.IO.Compression.DeflateStream z = new System.IO.Compression.DeflateStream(deflated, System.IO.Compression.CompressionMode.Compress, true))
					z.Write(data, 0, data.Length);
				uint a = 1, b = 0;
				// This is the Adler-32 checksum that ends a zlib stream; for the single byte 0x01
				// it runs a = 2, b = 2, giving 0x00020002.
				foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
				// The argument list reads data.Length before data is reassigned, so the first four
				// bytes hold the uncompressed size. They are followed by the zlib header 78 9C,
				// the raw deflate data, and the checksum.
				data = Cat(BigEndian(data.Length), new byte[] { 0x78, 0x9C }, deflated.ToArray(), BigEndian((int)(b << 16 | a)));
				flags = 0x80;
			}
			// The 10-byte v2.3 frame header is the 4-character ID, a plain big-endian size of the
			// (possibly compressed) data, and two flag bytes.
			return Cat(Encoding.ASCII.GetBytes(id), BigEndian(data.Length), new byte[] { 0, flags }, data);
		}

		/// <summary>
		/// The leading 0 is the ID3 text-encoding byte that selects Latin-1.
		/// </summary>
		static byte[] Text(string s) { return Cat(new byte[] { 0 }, Latin1(s)); }

		static byte[] Image(Color c, int w, int h)
		{
			using (Bitmap b = new Bitmap(w, h))
			{
				using (Graphics g = Graphics.FromImage(b))
					g.Clear(c);
				MemoryStream m = new MemoryStream();
				// The image is a solid colour of the given size saved as PNG; tests recognise it
				// later by colour or by its dimensions.
				b.Save(m, ImageFormat.Png);
				return m.ToArray();
			}
		}

		static string Write(string path, byte[] data)
		{
			// Missing parent folders are created first, so callers can name deep paths such as
			// root + "/music/Alpha/First/01 one.mp3" directly.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
			return path;
		}

		static string Write(string path, string text) { return Write(path, Encoding.UTF8.GetBytes(text)); }

		/// <summary>
		/// The pattern is fixed at 1024 bytes and identical on every call; it is used both as MP3
		/// audio after a tag and as the content of movie and trailer files.
		/// </summary>
		static byte[] Audio() { byte[] a = new byte[1024]; for (int i = 0; i < a.Length; i++) a[i] = (byte)(i * 7 + 1); return a; }

		/// <summary>An MP3 with an ID3v2.3 tag: a compressed title frame, a numeric genre and an embedded cover.</summary>
		static void Mp3V2(string path)
		{
			// TCON "(17)" is an ID3v1 genre number that the import test expects as "Rock". In APIC
			// the bytes are text encoding 0, the MIME type, picture type 3, and an empty
			// description before the PNG. The 32 zero bytes after the frames are tag padding.
			byte[] body = Cat(Frame("TIT2", Text("Opening"), true), Frame("TPE1", Text("Alpha Band"), false),
				Frame("TALB", Text("First Light"), false), Frame("TRCK", Text("1"), false), Frame("TCON", Text("(17)"), false),
				Frame("APIC", Cat(Latin1("\0image/png\0\u0003\0"), Image(Color.Red, 20, 20)), false), new byte[32]);
			int n = body.Length;
			// The header is "ID3", version 3 revision 0, flags 0, then the synchsafe size of the
			// frames and padding, which excludes the 10 header bytes; the audio follows the tag.
			Write(path, Cat(Latin1("ID3\u0003\0\0"), Synchsafe(n), body, Audio()));
		}

		/// <summary>
		/// Each byte keeps 7 bits so no size byte has its high bit set; for example, 205 becomes 00
		/// 00 01 4D.
		/// </summary>
		static byte[] Synchsafe(int n) { return new byte[] { (byte)(n >> 21 & 127), (byte)(n >> 14 & 127), (byte)(n >> 7 & 127), (byte)(n & 127) }; }

		/// <summary>
		/// ID3v2.4 frames carry a synchsafe size, unlike the plain size Frame writes for v2.3.
		/// </summary>
		static byte[] Frame24(string id, byte[] data) { return Cat(Encoding.ASCII.GetBytes(id), Synchsafe(data.Length), new byte[] { 0, 0 }, data); }

		/// <summary>
		/// Encoding byte 1 means UTF-16 with a byte order mark: GetPreamble gives FE FF for
		/// BigEndianUnicode and FF FE for Unicode.
		/// </summary>
		static byte[] Utf16(Encoding e, string s) { return Cat(new byte[] { 1 }, e.GetPreamble(), e.GetBytes(s)); }

		/// <summary>An MP3 with an ID3v2.4 tag: a comment over 127 bytes first, then UTF-16 title and artist with their byte order marks.</summary>
		static void Mp3V24(string path)
		{
			// COMM holds 0, "eng", an empty description and 200 zero bytes, 205 bytes in all. Its
			// synchsafe size 00 00 01 4D differs from the plain 00 00 00 CD, so a reader using the
			// wrong size rule misses the TIT2 and TPE1 frames after it.
			byte[] body = Cat(Frame24("COMM", Cat(Latin1("\0eng\0"), new byte[200])), Frame24("TIT2", Utf16(Encoding.BigEndianUnicode, "Second")),
				Frame24("TPE1", Utf16(Encoding.Unicode, "Delta")), new byte[32]);
			Write(path, Cat(Latin1("ID3\u0004\0\0"), Synchsafe(body.Length), body, Audio()));
		}

		/// <summary>An MP3 with only an ID3v1 tag (track 3, genre 8).</summary>
		static void Mp3V1(string path, string title, string artist, string album, string year)
		{
			// The ID3v1 layout is "TAG", then 30 bytes each of title, artist and album from
			// offsets 3, 33 and 63, and the year at 93. Values longer than their field would
			// overrun the next one.
			byte[] tag = new byte[128];
			Latin1("TAG").CopyTo(tag, 0);
			Latin1(title).CopyTo(tag, 3);
			Latin1(artist).CopyTo(tag, 33);
			Latin1(album).CopyTo(tag, 63);
			Latin1(year).CopyTo(tag, 93);
			// Byte 125 stays 0, so byte 126 is read as the ID3v1.1 track number; byte 127 is the
			// genre number, which the import test expects as "Jazz".
			tag[126] = 3;
			tag[127] = 8;
			// An ID3v1 tag is the last 128 bytes of the file, so it is appended after the audio.
			Write(path, Cat(Audio(), tag));
		}

		/// <summary>A FLAC file whose Vorbis comment block holds the tags.</summary>
		static void Flac(string path, params string[] comments)
		{
			MemoryStream block = new MemoryStream();
			// The vendor, the comment count as text, and each comment all go through the same
			// length-prefixed write.
			foreach (string c in Cat(new string[] { "vendor", comments.Length.ToString() }, comments))
			{
				byte[] text = Encoding.UTF8.GetBytes(c);
				// BitConverter uses the machine's byte order, which is little-endian on x86, the
				// order Vorbis comment lengths use.
				block.Write(BitConverter.GetBytes(text.Length), 0, 4);
				block.Write(text, 0, text.Length);
			}
			byte[] b = block.ToArray();
			// After the "fLaC" marker, 0x84 sets the last-metadata-block bit and block type 4
			// (Vorbis comment), followed by the block's 24-bit big-endian length; zero bytes
			// follow the block.
			Write(path, Cat(Latin1("fLaC\u0084"), new byte[] { (byte)(b.Length >> 16), (byte)(b.Length >> 8), (byte)b.Length }, b, new byte[6000]));
		}

		static string[] Cat(string[] a, string[] b)
		{
			string[] all = new string[a.Length + b.Length];
			a.CopyTo(all, 0);
			b.CopyTo(all, a.Length);
			return all;
		}

		static string Db(string template, string path, string items)
		{
			// Values are pasted in without XML escaping, so names and paths must not contain & or
			// <. A null path leaves out the paths element, which the browsing tests use for
			// databases that are never imported.
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><database><sortorder>sorttitle</sortorder><template>" + template
				+ "</template>" + (path != null ? "<paths><path>" + path + "</path></paths>" : "") + items + "</database>";
		}

		static string Movie(string name, string file, string cover, string extra)
		{
			// extra lands inside the item before information, which is where the stills element
			// goes; sorttitle repeats the name because the database sorts on it.
			return "<item><parameter>" + file + "</parameter><coverart>" + cover + "</coverart><display>" + name
				+ "</display><type>movie</type>" + extra + "<information><sorttitle>" + name + "</sorttitle></information></item>";
		}

		static XmlDocument Load(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc;
		}

		static bool Has(string file, string text)
		{
			// A missing, partly written or unparsable file gives false instead of throwing, so
			// WaitFor can poll while the program is still writing it.
			try { return File.ReadAllText(file).Contains(text) && Load(file) != null; }
			catch (Exception) { return false; }
		}

		/// <summary>A point of the 800x600 skin in screen pixels.</summary>
		static Point Screen(int x, int y)
		{
			Rectangle s = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
			// Integer scaling truncates; on a 1600x1200 screen, (80, 140) becomes (160, 280).
			return new Point(x * s.Width / 800, y * s.Height / 600);
		}

		/// <summary>The colour at the centre of cell k of the movies screen's 5-column cover grid.</summary>
		static Color Cell(ProgramRun run, int k)
		{
			// Cells are 120 skin pixels apart starting at (80, 140); k = 14 is column 4, row 2, at
			// (560, 380). Each call takes a fresh screenshot.
			Point p = Screen(80 + 120 * (k % 5), 140 + 120 * (k / 5));
			using (Bitmap b = run.Screenshot())
				return b.GetPixel(p.X, p.Y);
		}

		/// <summary>
		/// The sum of the RGB channel differences must be under 60; Purple (128,0,128) against
		/// Magenta (255,0,255) differs by 254, so the two never match.
		/// </summary>
		static bool Near(Color a, Color b) { return Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) < 60; }

		void Press(ProgramRun run, string screen, string text) { run.Click(run.SkinPoint(screen, text, 0.5)); }

		// The music, pictures and movies screens' Refresh run the import on the user's folders; an RSS feed becomes a database.
		[Fact]
		public void ImportsMusicPicturesAndMoviesFromTheirFolders()
		{
			string root = Path.Combine(Media, "import");
			Mp3V2(root + "/music/Alpha/First/01 one.mp3");
			Mp3V1(root + "/music/Beta/Old/track.mp3", "Old Song", "Beta Group", "Old Times", "1999");
			Mp3V24(root + "/music/Delta/Fourth/02 two.mp3");
			Flac(root + "/music/Gamma/Live/song.flac", "TITLE=Live Song", "ALBUMARTIST=Gamma Fans", "ARTIST=Gamma", "ALBUM=Live", "GENRE=Blues", "TRACKNUMBER=2");
			Write(root + "/pictures/Holiday/beach.png", Image(Color.Blue, 60, 40));
			Write(root + "/movies/Action/Zulu Dawn/zulu.avi", Audio());
			Write(root + "/movies/Action/Zulu Dawn/cover.png", Image(Color.Yellow, 30, 40));
			using (ProgramRun run = new ProgramRun(delegate(string dir)
			{
				// Each library gets an empty database whose path points at its folder under root,
				// and Refresh imports from there.
				foreach (string name in new string[] { "music", "pictures", "movies" })
					Write(dir + "/databases/" + name + ".xml", Db(name, root + "/" + name, ""));
			}))
			{
				string dbs = run.dir + "/databases/";
				Press(run, "menu", "Music Library");
				Press(run, "library", "Refresh");
				// The music check waits for the ID3v1 title, which does not prove the other albums
				// are already in the file when the next lines read it.
				Assert.True(ProgramRun.WaitFor(delegate { return Has(dbs + "music.xml", "Old Song"); }, 30), "music imported");
				run.Key("Escape");
				Press(run, "menu", "Pictures");
				Press(run, "pictures", "Refresh");
				Assert.True(ProgramRun.WaitFor(delegate { return Has(dbs + "pictures.xml", "beach"); }, 30), "pictures imported");
				run.Key("Escape");
				Press(run, "menu", "Movies");
				Press(run, "movies", "Refresh");
				Assert.True(ProgramRun.WaitFor(delegate { return Has(dbs + "movies.xml", "Zulu Dawn"); }, 30), "movies imported");

				XmlDocument music = Load(dbs + "music.xml");
				XmlNode album = music.SelectSingleNode("//item[parameter='" + root + "/music/Alpha/First']");
				Assert.Equal("Opening", album.SelectSingleNode("subitems/item/display").InnerText);
				// Genre "(17)" is resolved to its name, and the cover refers to the MP3's embedded
				// APIC picture through the "id3v2:" prefix plus the file path.
				Assert.Equal("Rock", album.SelectSingleNode("information/genre").InnerText);
				Assert.Equal("id3v2:" + root + "/music/Alpha/First/01 one.mp3", album.SelectSingleNode("coverart").InnerText);
				XmlNode old = music.SelectSingleNode("//item[parameter='" + root + "/music/Beta/Old']");
				Assert.Equal("Old Song", old.SelectSingleNode("subitems/item/display").InnerText);
				Assert.Equal("Jazz", old.SelectSingleNode("information/genre").InnerText);
				Assert.Equal("1999", old.SelectSingleNode("information/year").InnerText);
				XmlNode live = music.SelectSingleNode("//item[parameter='" + root + "/music/Gamma/Live']");
				Assert.Equal(new string[] { "Live Song", "2", "Blues", "Gamma" }, new string[] { live.SelectSingleNode("subitems/item/display").InnerText,
					live.SelectSingleNode("subitems/item/information/tracknumber").InnerText, live.SelectSingleNode("information/genre").InnerText,
					live.SelectSingleNode("subitems/item/information/artist").InnerText });
				XmlNode fourth = music.SelectSingleNode("//item[parameter='" + root + "/music/Delta/Fourth']/subitems/item");
				// This v2.4 track can only be read if the synchsafe COMM size was honoured and
				// both UTF-16 byte orders were decoded.
				Assert.Equal(new string[] { "Second", "Delta" }, new string[] { fourth.SelectSingleNode("display").InnerText, fourth.SelectSingleNode("information/artist").InnerText });

				Assert.Equal("60 x 40", Load(dbs + "pictures.xml").SelectSingleNode("//item[display='beach']/information/dimensions").InnerText);

				// Movies are grouped by folder: the genre folder "Action" becomes the top item,
				// its subfolder the movie, and cover.png beside the movie its cover art.
				XmlNode folder = Load(dbs + "movies.xml").SelectSingleNode("/database/item");
				Assert.Equal("Action", folder.SelectSingleNode("display").InnerText);
				XmlNode zulu = folder.SelectSingleNode("subitems/item");
				Assert.Equal("Zulu Dawn", zulu.SelectSingleNode("display").InnerText);
				Assert.Equal(root + "/movies/Action/Zulu Dawn/cover.png", zulu.SelectSingleNode("coverart").InnerText);
			}

			// XML parsing turns "&amp;amp;" into "&amp;" and the description into literal HTML, so
			// the expected "First & best" requires a second entity decoding. The img src becomes
			// the cover, and the tags are stripped to leave "Hello world".
			string feed = Write(root + "/news.rss", "<?xml version=\"1.0\"?><rss><channel><item><title>First &amp;amp; best</title>"
				+ "<link>http://news.example/1</link><description>&lt;img src=\"http://news.example/1.png\"&gt; Hello &lt;b&gt;world&lt;/b&gt;</description></item></channel></rss>");
			CategoryObject rss = CategoryObject.RootFromRSS(feed, "news");
			CategoryObject first = (CategoryObject)rss.categoryObjects[0];
			Assert.Equal(new string[] { "news", "First & best", "http://news.example/1", "http://news.example/1.png", "Hello world" },
				new string[] { rss.dbname, first.display, first.GetStringSetting("link"), first.coverArtFile, first.GetStringSetting("description") });
		}

		// The movies grid shows covers by pages, the ABC overlay jumps, a selected item shows its still, web covers load.
		[Fact]
		public void BrowsesCoversPagesAbcStillsAndWebCovers()
		{
			string root = Path.Combine(Media, "browse");
			string purple = Write(root + "/a.png", Image(Color.Purple, 30, 40)), yellow = Write(root + "/z.png", Image(Color.Yellow, 30, 40));
			string still = Write(root + "/still.png", Image(Color.Magenta, 40, 30));
			Write(root + "/web/covers.example/web.png", Image(Color.Blue, 30, 40));
			StringBuilder items = new StringBuilder();
			// With 14 "A" titles plus Web and Zulu there are 16 items in title order, so Web is
			// index 14, the last cell of the first page, and Zulu is index 15.
			for (int i = 1; i <= 14; i++)
				items.Append(Movie("A" + i.ToString("00"), root + "/a.avi", purple, ""));
			items.Append(Movie("Web", root + "/w.avi", "http://covers.example/web.png", ""));
			items.Append(Movie("Zulu", root + "/z.avi", yellow, "<stills><still>" + still + "</still></stills>"));
			// web.png sits in a folder named after the cover URL's host inside the web folder
			// given to the run.
			using (ProgramRun run = new ProgramRun(delegate(string dir) { Write(dir + "/databases/movies.xml", Db("movies", null, items.ToString())); }, root + "/web"))
			{
				Press(run, "menu", "Movies");
				Assert.True(Near(Color.Purple, Cell(run, 0)), "first page starts with A01");
				// The first page is checked before pressing "Web art", which shows that web covers
				// are fetched only on that request.
				Assert.False(Near(Color.Blue, Cell(run, 14)), "web cover not loaded yet");
				Press(run, "movies", "Web art");
				Assert.True(ProgramRun.WaitFor(delegate { return Near(Color.Blue, Cell(run, 14)); }, 15), "web cover loaded");

				Press(run, "movies", "ABC");
				Press(run, "abc", "Z");
				Press(run, "abc", "Close");
				Assert.True(Near(Color.Yellow, Cell(run, 0)), "Z jumps to Zulu");
				using (Bitmap b = run.Screenshot())
				{
					Point stills = run.SkinPoint("movies", "category>movies>stills", 0.5);
					Assert.True(Near(Color.Magenta, b.GetPixel(stills.X, stills.Y)), "Zulu's still shown");
				}

				Press(run, "movies", "All");
				Assert.True(Near(Color.Purple, Cell(run, 0)));
				Press(run, "movies", "Next");
				// Page two starting with Zulu (index 15) shows that a page holds exactly the 15
				// cells of the 5x3 grid.
				Assert.True(Near(Color.Yellow, Cell(run, 0)), "second page starts with Zulu");
			}
		}

		// Sort by genre, filter by genre, custom search, set and unset an item's variable; the database file follows.
		[Fact]
		public void SortsSearchesAndEditsItemVariables()
		{
			string root = Path.Combine(Media, "sort");
			string items = Movie("Alien", root + "/a.avi", Write(root + "/a.png", Image(Color.Purple, 30, 40)), "").Replace("</information>", "<genre>Sci-Fi</genre></information>")
				+ Movie("Bravo", root + "/b.avi", Write(root + "/b.png", Image(Color.Green, 30, 40)), "").Replace("</information>", "<genre>Drama</genre></information>")
				+ Movie("Zulu", root + "/z.avi", Write(root + "/z.png", Image(Color.Yellow, 30, 40)), "").Replace("</information>", "<genre>Action</genre></information>");
			using (ProgramRun run = new ProgramRun(delegate(string dir) { Write(dir + "/databases/movies.xml", Db("movies", null, items)); }))
			{
				string db = run.dir + "/databases/movies.xml";
				Press(run, "menu", "Movies");
				Assert.True(Near(Color.Purple, Cell(run, 0)), "sorted by title");
				Press(run, "movies", "By genre");
				// Genre order is Action (Zulu), Drama (Bravo), Sci-Fi (Alien), so yellow comes
				// first and purple third.
				Assert.True(Near(Color.Yellow, Cell(run, 0)) && Near(Color.Purple, Cell(run, 2)), "sorted by genre");
				Press(run, "movies", "Genres");
				run.Click(Screen(705, 221));   // the second genre of the filter list, Drama
				Assert.True(Near(Color.Green, Cell(run, 0)) && !Near(Color.Purple, Cell(run, 1)), "filtered to Drama");
				Press(run, "movies", "Find Action");
				Assert.True(Near(Color.Yellow, Cell(run, 0)) && !Near(Color.Green, Cell(run, 1)), "only the Action movie");

				Press(run, "movies", "Action");   // the selected item (Bravo, first after the filter) gets genre Action
				// Two Action genres mean Bravo gained one and Zulu kept its own; Has first makes
				// sure the file parses before the count is taken.
				Assert.True(ProgramRun.WaitFor(delegate { return Has(db, "<genre>Action</genre>") && Load(db).SelectNodes("//genre[.='Action']").Count == 2; }, 10));
				Press(run, "movies", "All");
				Press(run, "movies", "Find Action");
				Assert.True(Near(Color.Yellow, Cell(run, 0)) && Near(Color.Green, Cell(run, 1)), "both Action movies found");
				Press(run, "movies", "No genre");  // the selected item is now Zulu, first after All
				Press(run, "movies", "Save db");
				// Has(db, "Zulu") only confirms the file is readable; the real check is that
				// Zulu's genre node is gone while Bravo's remains.
				Assert.True(ProgramRun.WaitFor(delegate { return Has(db, "Zulu") && Load(db).SelectSingleNode("//item[display='Zulu']/information/genre") == null; }, 10));
				Assert.Equal("Action", Load(db).SelectSingleNode("//item[display='Bravo']/information/genre").InnerText);
			}
		}

		// A click on a movie starts the program types.xml maps to it; the start event fills the video playlist
		// with a trailer chosen by trailerfilters.xml for the movie's genre, and the end event runs when the player ends.
		[Fact]
		public void PlaysWithTheMappedProgramEventsAndTrailers()
		{
			string root = Path.Combine(Media, "play");
			string cover = Write(root + "/c.png", Image(Color.Purple, 30, 40));
			string alien = Write(root + "/Alien Light/alien.avi", Audio()), zulu = Write(root + "/zulu.vob", Audio());
			string boom = Write(root + "/trailers/boom.mov", Audio()), calm = Write(root + "/trailers/calm.mov", Audio());
			// {0} and {1} are the command type and action, {2} and {3} its two parameters, and two
			// empty parameters complete each command.
			string command = "<command><type>{0}</type><execute>{1}</execute><parameter>{2}</parameter><parameter>{3}</parameter><parameter></parameter><parameter></parameter></command>";
			using (ProgramRun run = new ProgramRun(delegate(string dir)
			{
				Write(dir + "/databases/movies.xml", Db("movies", null, Movie("Alien", alien, cover, "") + Movie("Zulu", zulu, cover, "").Replace("</information>", "<genre>Action</genre></information>")));
				Write(dir + "/databases/trailers.xml", Db("trailers", null, "<item><parameter>" + boom + "</parameter><display>Boom</display><information><genre>Adventure</genre></information></item>"
					+ "<item><parameter>" + calm + "</parameter><display>Calm</display><information><genre>Drama</genre></information></item>"));
				// The copy gives the vob mapping a program that does what play.sh does, writing
				// the lines the asserts read from played.txt.
				File.Copy(dir + "/play.sh", dir + "/simplevideo.exe");
				string types = File.ReadAllText(dir + "/types.xml").Replace("</filetypes>", "<filetype><program>simplevideo.exe</program><extentions>vob</extentions>"
					+ "<switches>%playlist%</switches><start>media:before</start><end>media:after</end><enabled>True</enabled></filetype></filetypes>");
				Write(dir + "/types.xml", types);
				Write(dir + "/eventgroups/media.xml", "<?xml version=\"1.0\"?><events><event><name>before</name><multithreaded>False</multithreaded><commands>"
					+ string.Format(command, "video playlist", "new playlist", "", "") + string.Format(command, "video playlist", "play random trailer from db", "trailers", "genre")
					+ string.Format(command, "video playlist", "play video", "", "") + string.Format(command, "os", "execute file", "play.sh", "started")
					+ "</commands></event><event><name>after</name><multithreaded>False</multithreaded><commands>"
					+ string.Format(command, "os", "execute file", "play.sh", "ended") + "</commands></event></events>");
			}))
			{
				string played = run.dir + "/played.txt";
				Press(run, "menu", "Movies");
				// (80, 140) is cell 0, Alien, an avi not covered by the added mapping; (200, 140)
				// below is cell 1, Zulu, the vob that triggers the events.
				run.Click(Screen(80, 140));
				Assert.True(ProgramRun.WaitFor(delegate { return File.Exists(played) && File.ReadAllText(played).Contains(alien); }, 10), "the movie is played");
				run.Click(Screen(200, 140));
				Assert.True(ProgramRun.WaitFor(delegate { return File.ReadAllText(played).Contains("ended"); }, 10), "end event ran");
				string[] lines = File.ReadAllLines(played);
				// lines[0] must be Alien's file, and the @@ line is the playlist handed to the
				// player with Boom's trailer ahead of Zulu's vob. "ended" and "started" are
				// searched for rather than indexed because their order in the file is not
				// asserted.
				Assert.Equal(new string[] { alien, boom + "@@" + zulu, "ended", "started" },
					new string[] { lines[0], Array.Find(lines, delegate(string l) { return l.Contains("@@"); }), Array.Find(lines, delegate(string l) { return l == "ended"; }), Array.Find(lines, delegate(string l) { return l == "started"; }) });
			}
		}

		// A spider definition searches the stand-in site for the selected movie, saves its cover beside the
		// movie file (CategoryEditor.GetSaveToPath) and its information into the database.
		[Fact]
		public void SpiderFindsSavesCoverAndInfo()
		{
			string root = Path.Combine(Media, "spider");
			string movie = Write(root + "/Zulu Dawn/zulu.avi", Audio());
			Write(root + "/web/covers.example/search", "<ul><li><a href=\"/movie/1\">Zulu Dawn (1979)</a></li></ul>");
			Write(root + "/web/covers.example/movie/1", "<img src=\"http://covers.example:8080/img/1.png\"><p>Genre: War</p><p>Year: 1979</p>");
			Write(root + "/web/covers.example/img/1.png", Image(Color.Orange, 30, 40));
			using (ProgramRun run = new ProgramRun(delegate(string dir)
			{
				Write(dir + "/databases/movies.xml", Db("movies", null, Movie("Zulu Dawn", movie, "", "")));
				// The results pattern's url and display groups list search hits, and the next
				// lines' coverart, genre and year groups are read from a hit's page.
				Write(dir + "/spiders/covers.txt", "url=http://covers.example:8080/search?q=%searchstring%\nresults=<a href=\"(?<url>[^\"]+)\">(?<display>[^<]+)</a>\n"
					+ "<img src=\"(?<coverart>[^\"]+)\">\n<p>Genre: (?<genre>[^<]+)</p>\n<p>Year: (?<year>[^<]+)</p>\n");
			}, root + "/web"))
			{
				Press(run, "menu", "Movies");
				Press(run, "movies", "Covers");
				Press(run, "spider", "From movies");
				Press(run, "spider", "Search");
				Point result = Screen(95, 228);
				Assert.True(ProgramRun.WaitFor(delegate { using (Bitmap b = run.Screenshot()) return Near(Color.Orange, b.GetPixel(result.X, result.Y)); }, 20), "the result's cover is shown");
				run.Click(result);
				Press(run, "spider", "Save cover");
				Press(run, "spider", "Save info");
				// The saved cover takes the movie file's name with a .jpg extension, in the
				// movie's folder.
				string cover = root + "/Zulu Dawn/zulu.jpg";
				Assert.Equal(cover, CategoryEditor.GetSaveToPath((CategoryObject)CategoryObject.RootFromXML(run.dir + "/databases/movies.xml", "movies", null).categoryObjects[0]));
				Assert.True(ProgramRun.WaitFor(delegate { return File.Exists(cover) && Has(run.dir + "/databases/movies.xml", "<genre>War</genre>"); }, 10));
				XmlNode item = Load(run.dir + "/databases/movies.xml").SelectSingleNode("//item");
				Assert.Equal(new string[] { cover, "1979" }, new string[] { item.SelectSingleNode("coverart").InnerText, item.SelectSingleNode("information/year").InnerText });
			}
		}

		// Faults on the spider and stills paths: a root-relative link keeps the page's port, and stills fetched for a
		// movie land in a stills folder beside it (the path keeps its case), where browsing finds them.
		[Fact]
		public void SpiderLinksKeepThePortAndStillsLandBesideTheMovie()
		{
			Spider spider = new Spider(null);
			spider.url = "http://covers.example:8080/search?q=%searchstring%";
			// The root-relative link takes its scheme, host and port 8080 from the spider's url.
			Assert.Equal("http://covers.example:8080/movie/1", new SpiderResults(spider, "/movie/1", "x").url);

			string root = Path.Combine(Media, "stills");
			string movie = Write(root + "/Movies/Zulu Dawn/zulu.avi", Audio());
			// The gallery page names the thumbnail th-1.png, but only s/1.png is served, so the
			// still written must come from that file.
			Write(root + "/web/www.imdb.com/title/tt1/photogallery-ss-0", "<table cellpadding=\"10\"><tr><td><img src=\"http://www.imdb.com/s/th-1.png\"></td></tr></table>");
			Write(root + "/web/www.imdb.com/s/1.png", Image(Color.Magenta, 40, 30));
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			using (WebHostRun web = new WebHostRun(root + "/web"))
			try
			{
				WebRequest.DefaultWebProxy = new WebProxy(web.Url);
				CoverartDownloader downloader = new CoverartDownloader(null);
				downloader.co = new CategoryObject();
				downloader.co.parameter = movie;
				downloader.co.display = "Zulu Dawn";
				downloader.IMDbTitleCode = "http://www.imdb.com/title/tt1/";
				downloader.search = "Zulu Dawn";
				downloader.setImdbMovieInformation();
			}
			finally
			{
				WebRequest.DefaultWebProxy = proxy;
			}
			// The still path keeps the capital "Movies" from the movie's own path.
			string still = root + "/Movies/Zulu Dawn/stills/still_0.jpg";
			Assert.True(File.Exists(still));
			CategoryObject browsed = new CategoryObject();
			browsed.parameter = movie;
			// Browsing with the "jpg" extension list must find exactly the downloaded still and
			// nothing else in the folder.
			browsed.SetStills(new ArrayList(new string[] { "jpg" }));
			Assert.Equal(new object[] { still }, browsed.GetStillsArray().ToArray());
		}
	}
}
