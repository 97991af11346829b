using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
namespace rentevex
{
	/// <summary>
	/// One display layer of a category (back layer, highlight, status icon ...). The skin text is
	/// "imagename" or "imagename,fontresource": an image of the skin's buttons folder, or a shape
	/// (rectangle, normalrectangle, circle) drawn in the colours of the font resource. The
	/// category's selected item gets the image's -enter variant.
	/// </summary>
	public class DisplaySetting
	{
		public string setting="";
		public PicButton picbutton=null;
		private string imageName="";
		private PicButtonImages pbi=null;
		private Control control=null;
		private Hashtable cache=new Hashtable();
		private DateTime cacheDate=DateTime.MinValue;

		public DisplaySetting(Control control)
		{
			this.control=control;
		}

		public void SetPBI(string raw)
		{
			DeleteCache();
			if(raw==null) raw="";
			setting=raw;
			picbutton=null;
			pbi=null;
			imageName="";
			string[] parts=raw.Split(',');
			string name=parts[0].Trim();
			if(name=="") return;
			// as for a button's imagename, "rectangle-12" is the rectangle shape
			if(name.StartsWith("rectangle-"))
			{
				try
				{
					int.Parse(name.Substring(10));
					name="rectangle";
				}
				catch(Exception){}
			}
			imageName=name;
			picbutton=new PicButton(name);
			if(parts.Length>1 && parts[1].Trim()!="")
				picbutton.font=control.resources.GetFontResource(parts[1].Trim());
			GetImages();
		}

		private PicButtonImages GetImages()
		{
			// the skin's images may be read after the skin text, so a missing one is looked up again
			if(pbi==null && imageName!="" && !control.IsShape(imageName))
				pbi=control.getPicButtonImages(imageName);
			return pbi;
		}

		public string GetFileName()
		{
			PicButtonImages images=GetImages();
			if(images==null) return "";
			return images.filename;
		}

		public void DeleteCache()
		{
			lock(cache)
			{
				foreach(Image im in cache.Values)
					im.Dispose();
				cache.Clear();
			}
		}

		public void Draw(Graphics g,Rectangle rect,Category cat,CategoryObject co)
		{
			Draw(g,rect,null,cat,co);
		}

		/// <summary>
		/// Without align the image is stretched over rect. With align ("bottomright", "farright",
		/// any of top/bottom/left/right) it keeps its size, shrunk to fit rect, and is placed in
		/// that corner or side, centred on the other axis.
		/// </summary>
		public void Draw(Graphics g,Rectangle rect,string align,Category cat,CategoryObject co)
		{
			if(g==null || picbutton==null || rect.Width<=0 || rect.Height<=0) return;
			if(control.IsShape(imageName))
			{
				DrawShape(g,rect);
				return;
			}
			PicButtonImages images=GetImages();
			if(images==null) return;
			string status="up";
			if(cat!=null && co!=null && co==cat.GetSelectedObject() && images.enterfound)
				status="enter";
			lock(cache)
			{
				if(images.datetime!=cacheDate)
				{
					// the image file was reloaded, so the scaled copies are stale
					foreach(Image im in cache.Values)
						im.Dispose();
					cache.Clear();
					cacheDate=images.datetime;
				}
				Image source=images.getImage(status);
				if(source==null) return;
				Rectangle target=rect;
				if(align!=null)
				{
					Rectangle fit=Control.preserveRatioRect(rect.Width,rect.Height,source.Width,source.Height,false);
					int x=rect.X+fit.X;
					int y=rect.Y+fit.Y;
					string a=align.ToLower();
					if(a.IndexOf("right")!=-1) x=rect.Right-fit.Width;
					else if(a.IndexOf("left")!=-1) x=rect.X;
					if(a.IndexOf("bottom")!=-1) y=rect.Bottom-fit.Height;
					else if(a.IndexOf("top")!=-1) y=rect.Y;
					target=new Rectangle(x,y,fit.Width,fit.Height);
				}
				if(target.Width<=0 || target.Height<=0) return;
				string key=target.Width+"x"+target.Height+status;
				Image scaled=(Image) cache[key];
				if(scaled==null)
				{
					scaled=new Bitmap(target.Width,target.Height);
					Graphics sg=Graphics.FromImage(scaled);
					sg.InterpolationMode=InterpolationMode.HighQualityBicubic;
					sg.DrawImage(source,new Rectangle(0,0,target.Width,target.Height));
					sg.Dispose();
					cache[key]=scaled;
				}
				g.DrawImage(scaled,target.X,target.Y,target.Width,target.Height);
			}
		}

		private void DrawShape(Graphics g,Rectangle rect)
		{
			string name=imageName.ToLower();
			if(name.StartsWith("rectangle"))
				GdiDraw.DrawRoundRect(g,rect,45,picbutton);
			else if(name=="normalrectangle")
				GdiDraw.DrawRect(g,rect,picbutton);
			else if(name=="circle")
			{
				FontType font=picbutton.font;
				Color back=Color.FromArgb(150,Color.Black);
				if(font!=null && font.GetThemeBackgroundColor()!=Color.Empty)
					back=font.GetThemeBackgroundColor();
				g.FillEllipse(new SolidBrush(back),rect);
				if(font!=null && font.GetOutlineBackgroundColor()!=Color.Empty && font.GetBackgroundOutlineSizeTheme()>0)
				{
					Pen pn=new Pen(font.GetOutlineBackgroundColor(),font.GetBackgroundOutlineSizeTheme());
					g.DrawEllipse(pn,rect);
					pn.Dispose();
				}
			}
		}
	}
}
