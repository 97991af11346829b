/*
 * Keeps one ZoneImage per zone name, matched by exact, case-sensitive comparison. CheckAddImage
 * creates a zone on first use and otherwise re-renders only when a different CategoryObject
 * arrives; each image is drawn at 200 by 200 and the form is repainted. ClearImage empties a zone
 * but keeps it in the list.
 */
using System.Collections;
using System.Drawing;

namespace rentevex
{
	public class ZoneImages
	{
		private ArrayList images = new ArrayList();

		public ZoneImages()
		{
		}	

		public void CheckAddImage(CategoryObject co, string zonename, Control control)
		{
			ZoneImage zi = GetZoneImage(zonename);
			if(zi == null) {
				zi = new ZoneImage(zonename);
				Image image = co.GetNormalImage(control, new Rectangle(0, 0, 200, 200));
				zi.SetImage(image, control);
				zi.SetCategoryObject(co);
				images.Add(zi);

				control.currentForm.Invalidate();
			}
			else
			{
				// Reference comparison: passing the same object again neither re-renders nor
				// repaints.
				if(zi.GetCategoryObject() != co)
				{									
					Image image = co.GetNormalImage(control, new Rectangle(0, 0, 200, 200));
					zi.SetImage(image, control);
					zi.SetCategoryObject(co);
					
					control.currentForm.Invalidate();
				}
			}
		}

		public void ClearImage(string zonename, Control control)
		{
			ZoneImage zi = GetZoneImage(zonename);
			if(zi != null)
			{
				// Passing null disposes the zone's current image through SetImage.
				zi.SetImage(null, control);
				zi.SetCategoryObject(null);
			}
		}

		/// <summary>
		/// Returns null when no zone has exactly this name.
		/// </summary>
		public ZoneImage GetZoneImage(string zonename)
		{
			ZoneImage zoneImage = null;
			for(int i=0;i<images.Count;i++)
			{
				ZoneImage current = (ZoneImage)images[i];
				if(current.zonename == zonename)
				{
					zoneImage = current;
					break;
				}
			}
			return zoneImage;
		}

		public Image GetActualImage(string zonename)
		{
			Image retImage = null;
			ZoneImage zi = GetZoneImage(zonename);
			if(zi != null)
				retImage = zi.GetImage();
			return retImage;
		}
	}
}
