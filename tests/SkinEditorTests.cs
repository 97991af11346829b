using System.Drawing;
using System.IO;
using System.Xml;
using Xunit;

namespace Tests
{
	public class SkinEditorTests
	{
		static int X(XmlDocument doc, string text)
		{
			return int.Parse(doc.SelectSingleNode("//eventbutton[text='" + text + "']/location").InnerText.Split(',')[0]);
		}

		static int Pixel(ProgramRun run, int x, int y)
		{
			using (Bitmap b = run.Screenshot())
				return b.GetPixel(x, y).ToArgb();
		}

		// The menu's "Edit skin" opens the editor; a button is moved with an arrow key, one is added from the
		// image library and given a text, Ctrl+S saves menu.xml, and the next start shows the saved screen.
		[Fact]
		public void EditsAndSavesTheMenuScreen()
		{
			string saved;
			int image;
			// The editor window sits at 20,20 of the screen (its image list shows 16 rows); an added button is put at 20,20 in its image's size.
			using (ProgramRun run = new ProgramRun())
			{
				using (Bitmap b = new Bitmap(Path.Combine(run.dir, "skins/default/buttons/button.png")))
					image = b.GetPixel(32, 16).ToArgb();
				Point files = run.SkinPoint("menu", "Files");
				int filesColor = Pixel(run, files.X, files.Y);
				run.Click(run.SkinPoint("menu", "Edit skin"));
				run.Click(run.SkinPoint("menu", "TV Guide"));
				run.Key("Right");

				run.Click(new Point(110, 252));	// Images tab; the list is walked until the preview shows button.png
				for (int row = 0; row < 16 && Pixel(run, 183, 573) != image; row++)
					run.Click(new Point(75, 278 + 14 * row));
				run.Click(new Point(182, 667));	// Add button
				run.Click(new Point(57, 252));	// Button tab: Text "n", Apply
				run.Click(new Point(218, 328));
				run.Key("n");
				run.Click(new Point(286, 593));

				run.Click(run.SkinPoint("menu", "TV Guide", 1.3));	// an empty spot: the screen takes the keys again
				run.Key("Control_L", "s");
				run.Click(new Point(285, 710));	// Close editor
				Assert.Equal(image, Pixel(run, 76, 46));
				Assert.Equal(filesColor, Pixel(run, files.X, files.Y));
				saved = File.ReadAllText(Path.Combine(run.dir, "skins/default/menu.xml"));
			}
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(saved);
			Assert.Equal(X(doc, "Weather") + 1, X(doc, "TV Guide"));
			Assert.Equal("20,20,64,32", doc.SelectSingleNode("//eventbutton[text='n']/location").InnerText);

			using (ProgramRun again = new ProgramRun(delegate(string dir) { File.WriteAllText(Path.Combine(dir, "skins/default/menu.xml"), saved); }))
				Assert.Equal(image, Pixel(again, 76, 46));
		}
	}
}
