using System;
using System.Drawing;
using System.Threading;
namespace rentevex
{
	/// <summary>
	/// The now-playing state of a playlist: track position and length in seconds for the progress
	/// bar, and the covers of the current and the next track. The panel owns the cover images and
	/// disposes one when it is replaced; images are swapped and drawn under control.AudioPanelKey.
	/// </summary>
	public class AudioPanel
	{
		public int barMaximum=0;
		public int barValue=0;
		// the object whose cover is shown (album or track), so a new track of the same album keeps it
		public CategoryObject imageObject=null;
		private Image image=null;
		private Image nextImage=null;
		private Control control=null;

		public AudioPanel(Control control)
		{
			this.control=control;
		}

		public void setImage(Image newImage)
		{
			Monitor.Enter(control.AudioPanelKey);
			if(image!=null && image!=newImage)
				image.Dispose();
			image=newImage;
			if(newImage==null)
				imageObject=null;
			Monitor.Exit(control.AudioPanelKey);
		}

		public void setNextImage(Image newImage)
		{
			Monitor.Enter(control.AudioPanelKey);
			if(nextImage!=null && nextImage!=newImage)
				nextImage.Dispose();
			nextImage=newImage;
			Monitor.Exit(control.AudioPanelKey);
		}

		private static AudioPanel GetPanel(Control c)
		{
			if(c.playList==null) return null;
			return c.playList.audioPanel;
		}

		public static void DrawProgressbar(Graphics g,Control c,PicButton pb)
		{
			AudioPanel panel=GetPanel(c);
			if(panel==null) return;
			float percent=0;
			if(panel.barMaximum>0)
				percent=(float) panel.barValue/(float) panel.barMaximum;
			if(percent>1) percent=1;
			if(percent<0) percent=0;
			c.currentForm.DrawScalelableBar(g,pb,c,percent);
		}

		public static void DrawNowPlaying(Graphics g,Control c,PicButton pb)
		{
			DrawCover(g,c,pb,false);
		}

		public static void DrawNextToPlay(Graphics g,Control c,PicButton pb)
		{
			DrawCover(g,c,pb,true);
		}

		/// <summary>
		/// The cover keeps its ratio, centred in the button; without a cover the button's own
		/// image is drawn.
		/// </summary>
		private static void DrawCover(Graphics g,Control c,PicButton pb,bool next)
		{
			AudioPanel panel=GetPanel(c);
			if(panel==null) return;
			Monitor.Enter(c.AudioPanelKey);
			try
			{
				Image cover=panel.image;
				if(next) cover=panel.nextImage;
				if(cover!=null)
				{
					Rectangle r=Control.preserveRatioRect(pb.rect.Width,pb.rect.Height,cover.Width,cover.Height,true);
					r.Offset(pb.rect.X,pb.rect.Y);
					g.DrawImage(cover,r);
				}
				else if(!pb.hidden)
				{
					Image im=pb.getImage(c);
					if(im!=null)
						g.DrawImage(im,pb.rect);
				}
			}
			finally
			{
				Monitor.Exit(c.AudioPanelKey);
			}
		}
	}
}
