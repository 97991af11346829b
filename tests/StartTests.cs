using System.Drawing;
using System.IO;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		/// <summary>Share of sampled pixels that differ between two screenshots.</summary>
		static double Difference(Bitmap a, Bitmap b)
		{
			int differ = 0, all = 0;
			for (int x = 0; x < a.Width; x += 8)
				for (int y = 0; y < a.Height; y += 8, all++)
					if (a.GetPixel(x, y).ToArgb() != b.GetPixel(x, y).ToArgb())
						differ++;
			return differ / (double)all;
		}

		// The program starts on the shipped skin's menu, a menu button opens its screen, Esc comes back.
		[Fact]
		public void StartsOnTheMenuAndOpensAScreen()
		{
			using (ProgramRun run = new ProgramRun())
			using (Bitmap menu = run.Screenshot())
			{
				Point tvGuide = run.SkinPoint("menu", "TV Guide");
				Assert.NotEqual(menu.GetPixel(10, 400), menu.GetPixel(tvGuide.X, tvGuide.Y));

				run.Click(tvGuide);
				using (Bitmap guide = run.Screenshot())
					Assert.True(Difference(menu, guide) > 0.1, "the TV guide screen is shown");

				run.Key("Escape");
				using (Bitmap back = run.Screenshot())
					Assert.True(Difference(menu, back) < 0.02, "Esc goes back to the menu");
			}
		}

		// A skin button's "play sound resource" plays the wave file of the skin's sound resource it names
		// (resources/sounds.xml); a name the skin has no resource for plays nothing.
		[Fact]
		public void PlaySoundResourcePlaysTheNamedSkinSound()
		{
			using (ProgramRun run = new ProgramRun(delegate(string dir)
			{
				string menu = Path.Combine(dir, "skins/default/menu.xml");
				File.WriteAllText(menu, File.ReadAllText(menu)
					.Replace("command:quatevio:goto screen:help", "command:quatevio:play sound resource:CLICK")
					.Replace("command:quatevio:goto screen:web", "command:quatevio:play sound resource:missing"));
			}))
			{
				string log = Path.Combine(run.dir, "winmm.log");
				run.Click(run.SkinPoint("menu", "Web"));
				run.Click(run.SkinPoint("menu", "Help"));
				Assert.True(ProgramRun.WaitFor(delegate { return File.Exists(log); }, 5), "a sound is played");
				Assert.Equal(new string[] { "PlaySound " + run.dir + "/skins/default/sounds/click.wav" }, File.ReadAllLines(log));
			}
		}
	}
}
