/*
 * Describes a themed text font: family, pixel size, style, colours, outline, background,
 * alignment, offsets and flags, with a tree of child variants in fontTypes. The GetTheme...
 * getters first pick the child whose resourceName equals the current theme. For a button in the
 * "enter" state they then pick that child's "enter" child, and read the value from the result. The
 * ...FixTraits setters and the Set... property setters snapshot the old state with Clone and apply
 * the change. FixTraits then copies the change down to descendants whose value still matches the
 * old one. ToXml writes the font as a comma-separated font element plus optional elements.
 */
using System;
using System.Design;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

namespace rentevex
{
	public class FontType
	{
		/// <summary>
		/// The fraction of screen height that NewHeight uses for ppc fonts. For example, 0.05 with
		/// a height of 400 gives size 20.
		/// </summary>
		public double originalPercent = 0;
		public string familyName;
		public string casetype = "";
		public double size;
		public Font font;
		public string resourceName = "";
		/// <summary>
		/// Holds "+N%" or "-N%" text stored by SetRelativeSize. When set, ToXml writes it in place
		/// of the computed size, and FixTraits recomputes the size from the parent.
		/// </summary>
		public string relativesize = "";
		public FontType ParentFontType = null;

		public bool ppcfont = false;
		/// <summary>
		/// Child variants, found by resourceName: a theme name at the first level, or "enter" for
		/// button state below it.
		/// </summary>
		public ArrayList fontTypes = new ArrayList();
		public string style = "regular";
		public string outlinehexcolor="";
		/// <summary>
		/// The resolved text colour. Clone shares this object by reference with the copy.
		/// </summary>
		ColorType fontColor;
		public string hexColor="";
		public string backgroundHexColor="";
		public string backgroundOutlineColorHex = "";
		public int outline=0;
		public ColorType outlineColor = null;

		ColorType backgroundColor;
		ColorType backgroundOutlineColor;
		public int backgroundOutlineSize=0;
		public bool shadow = true;
		public bool textMovement = true;
		public float textOffsetX = 0;
		public float textOffsetY = 0;
		public float originalTextOffsetX = 0;
		public float originalTextOffsetY = 0;
		public string alignment="top left";
		/// <summary>
		/// Supplies resources.theme for variant choice and resources.GetColor for named colours.
		/// </summary>
		Control control=null;
		/// <summary>
		/// Sizes above 10000 are clamped to 20. A size of 0 or less leaves font null. If the Font
		/// constructor throws, the fallback checks regular or bold first and then italic and
		/// bold-italic separately, so the last available style in that order wins.
		/// </summary>
		public FontType(string familyName,double size,Control control)
		{
			this.fontColor = new ColorType("#ffffff","");
			this.control = control;
			this.familyName = familyName;
			if(size > 0)
			{
				if(size > 10000)
					size = 20;
				this.size = size;
				try
				{
					font = new Font(familyName,(float)size,GraphicsUnit.Pixel);
				}
				catch(Exception e)
				{
					FontFamily fam = new FontFamily("Microsoft Sans Serif");
					try
					{
						fam = new FontFamily(familyName);
					}
					catch(Exception ee)
					{
					}
					if(fam.IsStyleAvailable(FontStyle.Regular))
						font = new Font(familyName,(float)size,FontStyle.Regular,GraphicsUnit.Pixel);
					else if(fam.IsStyleAvailable(FontStyle.Bold))
						font = new Font(familyName,(float)size,FontStyle.Bold,GraphicsUnit.Pixel);
					if(fam.IsStyleAvailable(FontStyle.Italic))
						font = new Font(familyName,(float)size,FontStyle.Italic,GraphicsUnit.Pixel);
					if(fam.IsStyleAvailable(FontStyle.Italic | FontStyle.Bold))
						font = new Font(familyName,(float)size,FontStyle.Bold | FontStyle.Italic,GraphicsUnit.Pixel);
				}
			}
		}
		
		public Color GetFontColor()
		{
			Color returncolor = this.fontColor.color;
			return returncolor;
		}
		public void NewOffsets(int x, int y)
		{
			this.textOffsetX = x;
			this.textOffsetY = y;
		}
		/// <summary>
		/// Acts only for ppc fonts with a nonzero originalPercent. The new size is truncated to an
		/// int and ignored when it comes out as 0. setStyle then rebuilds the font in the current
		/// style.
		/// </summary>
		public void NewHeight(int height)
		{
			if(ppcfont)
				if(originalPercent != 0)
				{
					int size = (int)(height * originalPercent);
					if(size > 0)
					{
						this.size = size;
						this.font = new Font(familyName,(float)size,GraphicsUnit.Pixel);
						setStyle(style);
					}
				}
		}
		/// <summary>
		/// Returns the font of the variant chosen for the current theme, ignoring button state.
		/// </summary>
		public Font GetThemeFont()
		{
			FontType type = GetThemeTypeFont(null);
			if(type != null)
				return type.font;
			return null;
		}

		public Font GetThemeFont(PicButton pb)
		{
			FontType type = GetThemeTypeFont(pb);
			if(type != null)
				return type.font;
			return null;
		}
		
		/// <summary>
		/// Looks two levels deep. First it takes the theme child, unless the theme is "default".
		/// Then it takes that result's "enter" child when the button status is "enter". If a name
		/// is not found, that step keeps the object it started from. Example: with theme "dark" and
		/// an entered button, this becomes child "dark" and then its child "enter". With no "dark"
		/// child, "enter" is looked up among this object's own children.
		/// </summary>
		public FontType GetThemeTypeFont(PicButton pb)
		{
			FontType tempfont = this;
			if(control.resources.theme != "default")
			{
				for(int x=0;x<fontTypes.Count;x++)
				{
					FontType ft = (FontType)fontTypes[x];

					if(ft.resourceName == control.resources.theme)
					{
						tempfont = ft;
						break;
					}

				}
			}
			if(pb != null)
			{
				if(pb.getStatus() == "enter")
				{
					for(int x=0;x<tempfont.fontTypes.Count;x++)
					{
						FontType ft = (FontType)tempfont.fontTypes[x];

						if(ft.resourceName == "enter")
						{
							tempfont = ft;
							break;
						}

					}
				}
			}
			return tempfont;
		}

		public Color GetThemeFontColor()
		{
			Color color = GetThemeFontColor(null);
			return color;
		}
		
		public Color GetThemeFontColor(PicButton pb)
		{
			FontType tempfont = GetThemeTypeFont(pb);
			Color returncolor = tempfont.GetFontColor();
			return returncolor;
		}
		
		public Color GetThemeBackgroundColor()
		{
			FontType tempfont = GetThemeTypeFont(null);
			Color returncolor = tempfont.GetBackgroundColor();
			return returncolor;
		}
		
		public int GetBackgroundOutlineSizeTheme()
		{
			FontType tempfont = GetThemeTypeFont(null);
			int size = tempfont.backgroundOutlineSize;
			return size;
		}
		
		/// <summary>
		/// Returns Color.Empty when the chosen variant has no outline colour set.
		/// </summary>
		public Color GetOutlineColorTheme(PicButton pb)
		{
			FontType tempfont = GetThemeTypeFont(pb);
			ColorType color = tempfont.outlineColor;
			if(color == null)
				return Color.Empty;
			return color.color;
		}
		
		public int GetOutlineTheme(PicButton pb)
		{
			FontType tempfont = GetThemeTypeFont(pb);
			int outline = tempfont.outline;
			return outline;
		}
		
		public bool GetShadowTheme(PicButton pb)
		{
			FontType tempfont = GetThemeTypeFont(pb);
			bool shadow = tempfont.shadow;
			return shadow;
		}

		public string GetCenterTheme(PicButton pb)
		{
			FontType tempfont = GetThemeTypeFont(pb);
			string alignment = tempfont.alignment;
			return alignment;
		}
		
		/// <summary>
		/// Like the other theme getters without a button argument, this reads from the theme
		/// variant only, never from an "enter" child.
		/// </summary>
		public bool GetTextMovementTheme()
		{
			FontType tempfont = GetThemeTypeFont(null);
			bool textMovement = tempfont.textMovement;
			return textMovement;
		}
		
		public float GetTextOffsetXTheme()
		{
			FontType tempfont = GetThemeTypeFont(null);
			float val = tempfont.textOffsetX;
			return val;
		}
		
		public float GetTextOffsetYTheme()
		{
			FontType tempfont = GetThemeTypeFont(null);
			float val = tempfont.textOffsetY;
			return val;
		}
		
		/// <summary>
		/// Returns Color.Empty until a background colour has been set.
		/// </summary>
		public Color GetBackgroundColor()
		{
			if(backgroundColor == null)
				return Color.Empty;
			return backgroundColor.color;
		}
		
		public Color GetOutlineBackgroundColor()
		{
			if(backgroundOutlineColor == null)
				return Color.Empty;
			return backgroundOutlineColor.color;
		}
		
		public int GetOutlineBackgroundSize()
		{
			return backgroundOutlineSize;
		}
		
		/// <summary>
		/// The copy has no children, parent, relative size or ppc flags, and fontColor is
		/// shared by reference. It serves as the before-state snapshot for FixTraits.
		/// </summary>
		public FontType Clone()
		{
			FontType newfonttype = new FontType(familyName,size,control);
			// The constructor ignores style, so this rebuilds the copy's font in the source's
			// style.
			newfonttype.setStyle(style);
			newfonttype.hexColor = hexColor;
			newfonttype.fontColor = fontColor;
			newfonttype.setOutlineColor(outlinehexcolor);
			newfonttype.setBackgroundHexColor(backgroundHexColor);
			newfonttype.setBackgroundOulineColorHex(backgroundOutlineColorHex);
			newfonttype.backgroundOutlineSize = backgroundOutlineSize;
			newfonttype.textOffsetX = textOffsetX;
			newfonttype.textOffsetY = textOffsetY;

			newfonttype.alignment = alignment;
			newfonttype.shadow = shadow;
			newfonttype.outline = outline;
			newfonttype.textMovement = textMovement;
			newfonttype.casetype = casetype;
			return newfonttype;
		}
		/// <summary>
		/// Accepts only "+N%" or "-N%", and only when a parent exists; otherwise nothing changes.
		/// The size becomes the parent size times (1 ± N/100). For example, parent 20 with "-25%"
		/// gives 20 + 20*(-0.25) = 15. If the number cannot be parsed, percent resets to 1, so the
		/// offset equals the parent size and the result is twice the parent size.
		/// </summary>
		public void SetRelativeSize(string relative)
		{
			if(relative.StartsWith("+") || relative.StartsWith("-"))
			{
				if(relative.EndsWith("%"))
				{
					if(ParentFontType != null)
					{
						relativesize = relative;
						relative = relative.Replace("%","");
						double percent = 1;
						if(relative.StartsWith("+"))
						{
							relative = relative.Replace("+","");
						}
						else if(relative.StartsWith("-"))
						{
							percent *= -1;
							relative = relative.Replace("-","");
						}
						try
						{
							percent *= (double.Parse(relative)/100);
						}
							catch(Exception e)
						{
							percent = 1;
						}
						double offset = ParentFontType.size * percent;
						double size = ParentFontType.size + offset;
						// Passes traits=true so children follow the new size through FixTraits.
						SetNewFontType(familyName,size,true);
					}
				}
			}
		}
		/// <summary>
		/// Takes the Clone snapshot before any change so FixTraits can compare old and new values.
		/// Microsoft Sans Serif stands in only for the style check; the font is still built from
		/// familyName, using the first available style of regular, bold, italic, bold-italic.
		/// setStyle and setColorHex then reapply the stored style and colour. A size of 0 or less
		/// keeps the old size, though setStyle may still rebuild the font with the new family.
		/// </summary>
		public void SetNewFontType(string familyName,double size,bool traits)
		{
			FontType oldfonttype = Clone();
			this.familyName = familyName;
			if(size > 0)
			{
				this.size = size;
				FontFamily fam = new FontFamily("Microsoft Sans Serif");
				try
				{
					fam = new FontFamily(familyName);
				}
				catch(Exception ee)
				{
				}
				if(fam.IsStyleAvailable(FontStyle.Regular))
					font = new Font(familyName,(float)size,FontStyle.Regular,GraphicsUnit.Pixel);
				else if(fam.IsStyleAvailable(FontStyle.Bold))
					font = new Font(familyName,(float)size,FontStyle.Bold,GraphicsUnit.Pixel);
				else if(fam.IsStyleAvailable(FontStyle.Italic))
					font = new Font(familyName,(float)size,FontStyle.Italic,GraphicsUnit.Pixel);
				else if(fam.IsStyleAvailable(FontStyle.Italic | FontStyle.Bold))
					font = new Font(familyName,(float)size,FontStyle.Bold | FontStyle.Italic,GraphicsUnit.Pixel);
			}
			setStyle(style);
			setColorHex(hexColor);
			// Calls from FixTraits pass false, so each child is updated by the outer walk rather
			// than starting its own walk.
			if(traits)
				FixTraits(oldfonttype,this,fontTypes);
		}
		/// <summary>
		/// Walks the subtree depth first. For each node, the else-if chain applies at most one
		/// change: the first trait where the node matched the original and the new font differs.
		/// Example: the parent colour changes from #fff to #000. A child still at #fff becomes
		/// #000, while a child set to #f00 keeps its own colour. A size change goes to nodes with
		/// the same old size; a node with a relative size is instead recomputed from its own
		/// parent.
		/// </summary>
		public void FixTraits(FontType original,FontType newfont,ArrayList fonts)
		{
			for(int x=0;x<fonts.Count;x++)
			{
				FontType ft = (FontType)fonts[x];
				if(ft.familyName == original.familyName && newfont.familyName != original.familyName)
				{
					ft.SetNewFontType(newfont.familyName,ft.size,false);
				}
				else if(ft.size == original.size && newfont.size != original.size && ft.relativesize == "")
				{
					ft.SetNewFontType(ft.familyName,newfont.size,false);
				}
				else if(newfont.size != original.size && ft.relativesize != "")
				{
					ft.SetRelativeSize(ft.relativesize);
				}
				else if(ft.outline == original.outline && newfont.outline != original.outline)
				{
					ft.outline = newfont.outline;
				}
			
				else if(ft.outlinehexcolor == original.outlinehexcolor && newfont.outlinehexcolor != original.outlinehexcolor)
				{
					ft.setOutlineColor(newfont.outlinehexcolor);
				}
			
				else if(ft.hexColor == original.hexColor && newfont.hexColor != original.hexColor)
				{
					ft.setColorHex(newfont.hexColor);
				}
				else if(ft.backgroundHexColor == original.backgroundHexColor && newfont.backgroundHexColor != original.backgroundHexColor)
				{
					ft.setBackgroundHexColor(newfont.backgroundHexColor);
				}
				else if(ft.backgroundOutlineColorHex == original.backgroundOutlineColorHex && newfont.backgroundOutlineColorHex != original.backgroundOutlineColorHex)
				{
					// Unlike the other branches, this one passes the resolved colour converted
					// back to hex, not the stored hex text.
					ft.setBackgroundOulineColorHex(Menu.ColorToHex(newfont.backgroundOutlineColor.color));
				}
				else if(ft.alignment == original.alignment && newfont.alignment != original.alignment)
				{
					ft.alignment = newfont.alignment;
				}
				else if(ft.shadow == original.shadow && newfont.shadow != original.shadow)
				{
					ft.shadow = newfont.shadow;
				}
				else if(ft.casetype == original.casetype && newfont.casetype != original.casetype)
				{
					ft.casetype = newfont.casetype;
				}
				else if(ft.textMovement == original.textMovement && newfont.textMovement != original.textMovement)
				{
					ft.textMovement = newfont.textMovement;
				}
				else if(ft.textOffsetY == original.textOffsetY && newfont.textOffsetY != original.textOffsetY)
				{
					ft.textOffsetY = newfont.textOffsetY;
				}
				else if(ft.textOffsetX == original.textOffsetX && newfont.textOffsetX != original.textOffsetX)
				{
					ft.textOffsetX = newfont.textOffsetX;
				}
				else if(ft.style == original.style && newfont.style != original.style)
				{
					ft.setStyle(newfont.style);
				}
				// Recurses into every child whether or not this node changed. A grandchild can
				// still follow the change even when its parent had overridden that trait.
				FixTraits(original,newfont,ft.fontTypes);
			}
		}
		/// <summary>
		/// Each ...FixTraits setter first looks the hex up as a named resource colour, and
		/// otherwise builds a ColorType from the string itself, then propagates to children. The
		/// plain setters do the same lookup without propagating.
		/// </summary>
		public void setBackgroudColorHexFixTraits(string hex)
		{
			FontType oldfonttype = Clone();
			ColorType ct = control.resources.GetColor(hex);
			if(ct != null)
				backgroundColor = ct;
			else
				backgroundColor = new ColorType(hex,"");
			
			backgroundHexColor = hex;
			FixTraits(oldfonttype,this,fontTypes);
		}

		public void setBackgroundHexColor(string hex)
		{
			ColorType ct = control.resources.GetColor(hex);
			if(ct != null)
				backgroundColor = ct;
			else
				backgroundColor = new ColorType(hex,"");
			
			backgroundHexColor = hex;
		}
		
		public void setBackgroundOulineColorHex(string hex)
		{
			ColorType ct = control.resources.GetColor(hex);
			if(ct != null)
				backgroundOutlineColor = ct;
			else
				backgroundOutlineColor = new ColorType(hex,"");
			
			backgroundOutlineColorHex = hex;
		}

		public void setBackgroudOutlineColorHexFixTraits(string hex)
		{
			FontType oldfonttype = Clone();
			ColorType ct = control.resources.GetColor(hex);
			if(ct != null)
				backgroundOutlineColor = ct;
			else
				backgroundOutlineColor = new ColorType(hex,"");
			
			backgroundOutlineColorHex = hex;
			FixTraits(oldfonttype,this,fontTypes);
		}
		
		public void setColorHexFixTraits(string hex)
		{
			FontType oldfonttype = Clone();
			ColorType ct = control.resources.GetColor(hex);
			if(ct != null)
				fontColor = ct;
			else
				fontColor = new ColorType(hex,"");
			
			hexColor = hex;
			FixTraits(oldfonttype,this,fontTypes);
		}
		
		public void setColorHex(string hex)
		{
			hexColor = hex;
			ColorType ct = control.resources.GetColor(hex);
			if(ct != null)
				fontColor = ct;
			else
				fontColor = new ColorType(hex,"");
		}
		
		public void setOutlineColorHexFixTraits(string hex)
		{
			FontType oldfonttype = Clone();
			ColorType ct = control.resources.GetColor(hex);
			if(ct != null)
				outlineColor = ct;
			else
				outlineColor = new ColorType(hex,"");
			
			outlinehexcolor = hex;
			FixTraits(oldfonttype,this,fontTypes);
		}

		public void setOutlineColor(string hex)
		{
			ColorType ct = control.resources.GetColor(hex);
			if(ct != null)
				outlineColor = ct;
			else
				outlineColor = new ColorType(hex,"");
			outlinehexcolor = hex;
		}

		public void SetOutline(int outl)
		{
			FontType oldfonttype = Clone();
			this.outline = outl;
			FixTraits(oldfonttype,this,fontTypes);
		}

		public void SetAlignment(string alignment)
		{
			FontType oldfonttype = Clone();
			this.alignment = alignment;
			FixTraits(oldfonttype,this,fontTypes);
		}

		public void SetTextMovement(bool val)
		{
			FontType oldfonttype = Clone();
			textMovement = val;
			FixTraits(oldfonttype,this,fontTypes);
		}

		public void SetTextCase(string val)
		{
			FontType oldfonttype = Clone();
			casetype = val;
			FixTraits(oldfonttype,this,fontTypes);
		}

		public void SetShadow(bool val)
		{
			FontType oldfonttype = Clone();
			shadow = val;
			FixTraits(oldfonttype,this,fontTypes);
		}
		
		public void SetOffsetX(float val)
		{
			FontType oldfonttype = Clone();
			textOffsetX = val;
			FixTraits(oldfonttype,this,fontTypes);
		}

		public void SetOffsetY(float val)
		{
			FontType oldfonttype = Clone();
			textOffsetY = val;
			FixTraits(oldfonttype,this,fontTypes);
		}

		/// <summary>
		/// Joins resourceName values from the root down with "&gt;". For example, root "title",
		/// child "dark" and grandchild "enter" give "title&gt;dark&gt;enter".
		/// </summary>
		public string GetPath()
		{
			string path = "";
			if(ParentFontType != null)
				path = ParentFontType.GetPath() + ">" + resourceName;
			else
				path = resourceName;
			return path;
		}
		public void SetStyleFixTraits(string newstyle)
		{
			FontType oldfonttype = Clone();
			setStyle(newstyle);
			FixTraits(oldfonttype,this,fontTypes);
		}

		/// <summary>
		/// Accepts only regular, bold, italic or bolditalic, and returns whether the name was
		/// accepted; any other name changes neither style nor font. A size of 0 is set to 1 on
		/// every call, even for rejected names. The stored style changes even when the family lacks
		/// that style, and in that case the previous font object stays.
		/// </summary>
		public bool setStyle(string newstyle)
		{
			bool set = false;
			if(size == 0)
				size = 1;
			if(newstyle == "regular" || newstyle == "bold" || newstyle == "italic" || newstyle == "bolditalic")
			{
				set = true;
				FontFamily fam = new FontFamily("Microsoft Sans Serif");
				try
				{
					fam = new FontFamily(familyName);
				}
				catch(Exception e)
				{
				}
				style = newstyle;
				if(newstyle == "regular")
				{
					if(fam.IsStyleAvailable(FontStyle.Regular))
						font = new Font(familyName,(float)size,FontStyle.Regular,GraphicsUnit.Pixel);
				}
				else if(newstyle == "bold")
				{
					if(fam.IsStyleAvailable(FontStyle.Bold))
						font = new Font(familyName,(float)size,FontStyle.Bold,GraphicsUnit.Pixel);
				}
				else if(newstyle == "italic")
				{
					if(fam.IsStyleAvailable(FontStyle.Italic))
						font = new Font(familyName,(float)size,FontStyle.Italic,GraphicsUnit.Pixel);
				}
				else if(newstyle == "bolditalic")
				{
					if(fam.IsStyleAvailable(FontStyle.Italic | FontStyle.Bold))
						font = new Font(familyName,(float)size,FontStyle.Bold | FontStyle.Italic,GraphicsUnit.Pixel);
				}
			}
			return set;
		}
		/// <summary>
		/// Writes the size as a percentage of control.screenRect.Height in en-US format. For
		/// example, size 24 on a 480-pixel screen gives "5%". When the ppcfont argument is true,
		/// the raw size is written without "%". A stored relative size replaces the value unless
		/// this object's own ppcfont flag is set.
		/// </summary>
		public void ToXml(XmlWriter textWriter,Control control,bool ppcfont,bool resources)
		{
			double calcpercent = (size/((double)control.screenRect.Height))*100;
			if(ppcfont)
			{
				calcpercent = size;
			}
			string strpercent = calcpercent.ToString(new CultureInfo("en-US"));
			if(!ppcfont)
				strpercent += "%";
			if(relativesize != "" && !this.ppcfont)
			{
				strpercent = relativesize;
			}
			string shared = "";
			if(casetype != "")
				shared = "," + casetype;
			// The font element is family,size[,colour][,style][,case]. With resources true, the
			// colour is the stored text, which can name a resource colour. Otherwise it is the
			// resolved colour's hex.
			if(hexColor != "")
			{
				if(style != "")
				{
					if(resources)
						textWriter.WriteElementString("font",familyName + "," + strpercent + "," + hexColor + "," + style + shared);
					else
						textWriter.WriteElementString("font",familyName + "," + strpercent + "," + fontColor.GetHex() + "," + style + shared);
				}
				else
				{
					if(resources)
						textWriter.WriteElementString("font",familyName + "," + strpercent + "," + hexColor + shared);
					else
						textWriter.WriteElementString("font",familyName + "," + strpercent + "," + fontColor.GetHex() + shared);
				}
			}
			else
			{
				if(style != "")
				{
					textWriter.WriteElementString("font",familyName + "," + strpercent + "," + style + shared);
				}
				else
					textWriter.WriteElementString("font",familyName + "," + strpercent + shared);
			}
			// Writes only non-default values: offsets other than 0, shadow and text movement only
			// when false, outline and background outline size other than 0, and colours only when
			// set.
			if(textOffsetX != 0 || textOffsetY != 0)
				textWriter.WriteElementString("textoffset",textOffsetX + ":" + textOffsetY );
			if(alignment != "")
				textWriter.WriteElementString("alignment",alignment);
			if(!shadow)
				textWriter.WriteElementString("shadow",shadow.ToString());
			if(outline != 0)
				textWriter.WriteElementString("outline",""+outline);
			if(outlinehexcolor != "")
			{
				if(resources)
					textWriter.WriteElementString("outlinecolor",outlinehexcolor);
				else
					textWriter.WriteElementString("outlinecolor",outlineColor.GetHex());
			}
			if(!textMovement)
				textWriter.WriteElementString("textMovement",""+textMovement);
			if(backgroundHexColor != "")
			{
				if(resources)
					textWriter.WriteElementString("backgroundcolor",backgroundHexColor);
				else
					textWriter.WriteElementString("backgroundcolor",backgroundColor.GetHex());
			}
			if(backgroundOutlineColorHex != "")
			{
				if(resources)
					textWriter.WriteElementString("backgroundoutlinecolor",backgroundOutlineColorHex);
				else
					textWriter.WriteElementString("backgroundoutlinecolor",backgroundOutlineColor.GetHex());
			}
			if(backgroundOutlineSize != 0)
			{
				textWriter.WriteElementString("backgroundoutlinesize",""+backgroundOutlineSize);
			}
		}
	}
}
