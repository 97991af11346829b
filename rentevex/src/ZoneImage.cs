/*
 * Pairs a named zone with the image it shows and the CategoryObject that image came from. SetImage
 * disposes the previous image while holding control.paintKey, so the swap cannot overlap other
 * code that holds that lock.
 */
using System.Drawing;

namespace rentevex
{
	public class ZoneImage
	{
		public string zonename = "";
		private Image image = null;
		private CategoryObject cob = null;

		public ZoneImage(string zonename)
		{
			this.zonename = zonename;		
		}

		public Image GetImage()
		{
			return image;
		}
		
		public void SetImage(Image img, Control control)
		{
			System.Threading.Monitor.Enter(control.paintKey);
			if(image != null)
			{
				image.Dispose();
				image = null;
			}
			image = img;
			System.Threading.Monitor.Exit(control.paintKey);
		}

		public CategoryObject GetCategoryObject()
		{
			return cob;
		}

		public void SetCategoryObject(CategoryObject co)
		{
			cob = co;
		}
	}
}
