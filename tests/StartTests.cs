using System.Drawing;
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

		// Jobs 1 and 2: the program starts on the shipped skin's menu, a menu button opens its screen, Esc comes back.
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
	}
}
