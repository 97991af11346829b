/*
 * Loads, holds and saves a skin's colors, sounds, font resources and theme names, reading and
 * writing colors.xml, fonts.xml and sounds.xml under the skin's resources directory. Fonts form a
 * tree: the root list holds top-level FontType objects and each font keeps its children in its
 * fontTypes list. On disk the tree is flattened by FontToXml2 into entries whose names join the
 * path with '>', and AddFont(FontType) rebuilds it by looking up the parent path with
 * GetFontResource. A child is attached only if its parent is already in the tree, so parents must
 * be written and read before their children. Name lookups compare with ToUpper, so they ignore
 * case.
 */
namespace rentevex
{
	using System;
	using System.Collections;//arraylist
	using System.IO;//fileinfo, etc
    using System.Windows.Forms;
	using System.Drawing;
 	using System.Xml;
	using System.Globalization;
	using System.Text;

	//manages font, color, and sound resources
	public class ResourceManager
	{
		/// <summary>
		/// Used for skinDir, screenRect, the current form, xlobbyobj and the resources object when
		/// adding a font to a TreeView.
		/// </summary>
		private Control control;//global access to the main control

		/// <summary>
		/// Holds only the top-level fonts; deeper fonts live in each FontType's fontTypes list, so
		/// every search here recurses.
		/// </summary>
		private ArrayList fonts = new ArrayList();//collection of 'FontType' objects
		public ArrayList sounds = new ArrayList();//collection of 'SoundResouce' objects
		public ArrayList colors = new ArrayList();//collection of 'ColorType' objects
		/// <summary>
		/// Starts with "default" from the constructor; AddTheme keeps entries unique.
		/// </summary>
		public ArrayList themes = new ArrayList();//collection of 'string' objects
		public SkinEditor skinEditor = null;//only set if skin editor is open, used to refresh manager
		/// <summary>
		/// SetTheme only changes this to a name already present in themes.
		/// </summary>
		public string theme = "default";//theme that is using fonts

		public ResourceManager(Control c)
		{
			themes.Add("default");
			control = c;
			Console.WriteLine("dd");
		}

		public void AddTheme(string name)
		{
			// ArrayList.IndexOf uses string equality, which is case-sensitive, so "Default" would
			// be added next to "default".
			if(themes.IndexOf(name) == -1)themes.Add(name);//make sure theme doesnt already exist
		}

		public void DeleteFont(FontType font)
		{
			DeleteChildFont(font, fonts);
		}

		/// <summary>
		/// Removes the font from the given list, then removes it from each remaining font's child
		/// list and recurses into non-empty child lists, so it is dropped wherever it sits in the
		/// tree. Its own children go with it because they live inside it.
		/// </summary>
		private void DeleteChildFont(FontType font, ArrayList fonts)
		{
			fonts.Remove(font);//remove it if it does indeed exist
			for(int i=0;i<fonts.Count;i++)
			{
				FontType temp = (FontType)fonts[i];
				temp.fontTypes.Remove(font);//remove it from its parents if it exists
				if(temp.fontTypes.Count > 0)
				{
					DeleteChildFont(font, temp.fontTypes);
				}
			}
		}

		public void LoadResources()
		{
			string dir = control.skinDir + "resources" + "/";

			if(!Directory.Exists(dir))
			{
				// The directory is created here so later saves can open files in it; the loaders
				// skip any file that does not exist yet.
				Directory.CreateDirectory(dir);
			}

			//load in the colors xml
			LoadColors();

			//load in the fonts xml
			LoadFonts();

			//load in the sounds xml
			LoadSounds();
		}

		public void UpdateTrees()
		{
			if(skinEditor != null)
			{
				skinEditor.PopulateFonts();
			}

		}

		public void SetTheme(string theme)
		{
			if(themes.IndexOf(theme) != -1)//index is not -1 if theme exists
			{
				// Compared before assigning so xlobbyobj is only written when the theme really
				// changes; the current form is invalidated either way. An unknown theme name is
				// ignored.
				bool changed = this.theme != theme;
				this.theme = theme;
				if(changed) control.xlobbyobj.ToXML(control);
				if(control.currentForm != null)control.currentForm.Invalidate();//so fonts update
			}
		}

		public void SaveResources()
		{
			//save fonts
			FontsToXml();

			//save colors
			ColorsToXml();

			//save sounds
			SoundsToXml();

		}


		/*COLORS*/
		public void AddColor(ColorType ct)
		{
			colors.Add(ct);
		}



		/*SOUNDS*/
		public void AddSound(SoundResource sound)
		{
			sounds.Add(sound);
		}

		/// <summary>
		/// Case-insensitive; returns true on the first match. A null name throws, since ToUpper is
		/// called on it.
		/// </summary>
		public bool SoundExists(string name)
		{
			bool ret = false;
			for(int i=0;i<sounds.Count;i++)
			{
				SoundResource temp = (SoundResource)sounds[i];
				if(temp.name.ToUpper() == name.ToUpper())
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns the first color whose name matches ignoring case, or null when none does.
		/// </summary>
		public ColorType GetColor(string name)
		{
			ColorType ret = null;
			for(int i=0;i<colors.Count;i++)
			{
				ColorType temp = (ColorType)colors[i];
				if(temp.name.ToUpper() == name.ToUpper())//case insensitive
				{
					ret = temp;
					break;
				}
			}
			return ret;
		}

		public SoundResource GetSound(string name)
		{
			SoundResource ret = null;
			for(int i=0;i<sounds.Count;i++)
			{
				SoundResource temp = (SoundResource)sounds[i];
				if(temp.name.ToUpper() == name.ToUpper())//case insensitive
				{
					ret = temp;
					break;
				}
			}
			return ret;
		}

		//fonts are made up of a tree structure, user may load in a font namned ex: "decoy.helvetica-10,000_12,fff00"
		//should be a tree with decoy as root, and all the properties as the leaf "helvetica-10,000_12,fff00"
		public bool IsResourceFont(FontType ft)
		{
			bool ret = false;
			ret = IsResourceFont(this.fonts, ft);
			return ret;
		}

		/// <summary>
		/// Depth-first: checks the list itself with IndexOf, then each entry's children, stopping
		/// at the first hit.
		/// </summary>
		public bool IsResourceFont(ArrayList fonts, FontType ft)
		{
			bool ret = false;

			if(fonts.IndexOf(ft) != -1)ret = true;

			//not in user inputted call, check deeper
			if(!ret)
			{
				for(int i=0;i<fonts.Count;i++)
				{
					FontType temp = (FontType)fonts[i];
					ret = this.IsResourceFont(temp.fontTypes , ft);
					if(ret)break;
				}
			}
			return ret;
		}

		public void NewFontHeight(int height)
		{
			this.NewFontHeight(height, this.fonts);
		}
		/// <summary>
		/// Applies the height to every font in the tree, each parent before its children.
		/// </summary>
		private void NewFontHeight(int height, ArrayList fonts)
		{
			for(int i=0;i<fonts.Count;i++)
			{
				FontType temp = (FontType)fonts[i];
				temp.NewHeight(height);
				this.NewFontHeight(height, temp.fontTypes);
			}
		}

		/// <summary>
		/// Depth-first search over the whole tree comparing GetPath() with rname ignoring case;
		/// returns the first match or null. Same walk as the overload below, started at the root
		/// list.
		/// </summary>
		public FontType GetFontResource(string rname)
		{
			FontType ret = null;
			for(int i=0;i<fonts.Count;i++)
			{
				FontType temp = (FontType)fonts[i];
				if(temp.GetPath().ToUpper() == rname.ToUpper())
				{
					ret = temp;
					break;
				}
				else
				{
					ret = this.GetFontResource(rname, temp.fontTypes);
					if(ret != null)
					{
						break;
					}
				}
			}
			return ret;
		}

		public FontType GetFontResource(string rname, ArrayList fonts)
		{
			FontType ret = null;
			for(int i=0;i<fonts.Count;i++)
			{
				FontType temp = (FontType)fonts[i];
				if(temp.GetPath().ToUpper() == rname.ToUpper())
				{
					ret = temp;
					break;
				}
				else
				{
					ret = this.GetFontResource(rname, temp.fontTypes);
					if(ret != null)
					{
						break;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Adds only at root level, and only if the object is not already there and no root font
		/// has the same resourceName ignoring case. When a TreeView is given, the new node is
		/// added, selected and put into label editing so the user can rename it.
		/// </summary>
		public void AddFont(string rname, FontType newfont, TreeView tview)
		{
			if(fonts.IndexOf(newfont) == -1 && !FontExists(rname, fonts))//no duplicates
			{
				newfont.resourceName = rname;
				fonts.Add(newfont);
				if(tview != null)
				{
					TreeNode node = control.resources.ToTreeNode(newfont);
					tview.Nodes.Add(node);
					tview.SelectedNode = node;
					node.BeginEdit();
				}
			}
		}

		public void AddFont(FontType newfont)//would be called via xml loader
		{
			// Splits at the last '>': for "decoy>helvetica>big", index is 14, pathname "big" and
			// parentpath "decoy>helvetica". If no font matches the parent path, the font is
			// dropped without notice.
			int index = newfont.resourceName.LastIndexOf(">");
			if(index != -1)
			{
				string pathname = newfont.resourceName.Substring(index+1, newfont.resourceName.Length - (index+1));
				string parentpath = newfont.resourceName.Substring(0, index);
	
				FontType parent = GetFontResource(parentpath);
				if(parent != null)
				{
					newfont.resourceName = pathname;
					newfont.ParentFontType = parent;
					parent.fontTypes.Add(newfont);
				}
			}
			else fonts.Add(newfont);
		}

		/// <summary>
		/// Checks only the given list, not its descendants.
		/// </summary>
		public bool FontExists(string name, ArrayList fonts)
		{
			bool ret = false;
			for(int i=0;i<fonts.Count;i++)
			{
				FontType temp = (FontType)fonts[i];
				if(temp.resourceName.ToUpper() == name.ToUpper())
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		public void PopulateFonts(TreeView tview)
		{
			// The view is rebuilt from scratch; ToTreeNode returns null for fonts with an empty
			// name, so such fonts and their whole subtree are left out.
			tview.Nodes.Clear();
			for(int i=0;i<fonts.Count;i++)
			{
				FontType temp = (FontType)fonts[i];
				TreeNode n = this.ToTreeNode(temp);
				if(n != null)tview.Nodes.Add(n);
			}
		}

		public TreeNode ToTreeNode(FontType font)
		{
			TreeNode n = null;
			if(font != null && font.resourceName != "")
			{
				n = new TreeNode(font.resourceName);
				n.Tag = font;
				// Nodes whose name equals a theme name are shown highlighted.
				if(themes.IndexOf(font.resourceName) != -1)n.BackColor = Color.GreenYellow;

				for(int i=0;i<font.fontTypes.Count;i++)
				{
					FontType temp = (FontType)font.fontTypes[i];
					TreeNode child = this.ToTreeNode(temp);
					if(child != null)n.Nodes.Add(child);
				}
			}
			return n;
		}

		public void ColorsToXml()
		{
			// Names are XML-escaped, so a name containing '<' or '&' can still be read back by
			// LoadColors.
			string xmlFile = control.skinDir + "resources" + "/" + "colors.xml";
			// FileMode.Create truncates any existing file, so the saved list fully replaces what
			// was there.
			FileStream fs = File.Open(xmlFile, FileMode.Create);
			StreamWriter textWriter = new StreamWriter(fs, Encoding.UTF8);
			textWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			textWriter.WriteLine("<colors>");

			for(int i=0;i<colors.Count;i++)
			{
				ColorType ct = (ColorType)colors[i];
				textWriter.WriteLine("  <color>");
				textWriter.WriteLine("    <name>" + System.Security.SecurityElement.Escape(ct.name) + "</name>");
				// The hex value is written as GetHex returns it, without escaping.
				textWriter.WriteLine("    <hex>" + ct.GetHex() + "</hex>");
				textWriter.WriteLine("  </color>");
			}

			textWriter.WriteLine("</colors>");
			textWriter.Close();
			fs.Close();

		}

		public void SoundsToXml()
		{
			string xmlFile = control.skinDir + "resources" + "/" + "sounds.xml";
			FileStream fs = File.Open(xmlFile, FileMode.Create);
			StreamWriter textWriter = new StreamWriter(fs, Encoding.UTF8);
			textWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			textWriter.WriteLine("<sounds>");

			for(int i=0;i<sounds.Count;i++)
			{
				SoundResource sound = (SoundResource)sounds[i];
				textWriter.WriteLine("  <sound>");
				textWriter.WriteLine("    <name>" + System.Security.SecurityElement.Escape(sound.name) + "</name>");
				// Each sound keeps a name plus enter and click values, all escaped so they read
				// back unchanged.
				textWriter.WriteLine("    <enter>" + System.Security.SecurityElement.Escape(sound.enter) + "</enter>");
				textWriter.WriteLine("    <click>" + System.Security.SecurityElement.Escape(sound.click) + "</click>");
				textWriter.WriteLine("  </sound>");
			}

			textWriter.WriteLine("</sounds>");
			textWriter.Close();
			fs.Close();

		}


		public void FontsToXml()
		{
			string xmlFile = control.skinDir + "resources" + "/" + "fonts.xml";
			System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = ("  ");
			settings.CheckCharacters = false;
			System.Xml.XmlWriter textWriter = System.Xml.XmlWriter.Create(xmlFile, settings);

			textWriter.WriteStartDocument();
			textWriter.WriteStartElement("fontresources");
			textWriter.WriteStartElement("themes");
			for(int i=0;i<themes.Count;i++)
			{
				string temp = (string)themes[i];
				textWriter.WriteElementString("theme", temp);
			}
			textWriter.WriteEndElement();//themes

			FontToXml2(fonts, textWriter , "");
			textWriter.WriteEndElement();//fonts
			textWriter.WriteEndDocument();
			textWriter.Close();
		}


		private void FontToXml2(ArrayList fontslist, System.Xml.XmlWriter textWriter , string location)
		{
			// The root call passes "", which becomes ">" and is reset to "", so top-level names
			// get no leading separator. A child of "decoy" is written as "decoy>name".
			location += ">";
			if(location == ">")location = "";
			for(int i=0;i<fontslist.Count;i++)
			{
				FontType ft = (FontType)fontslist[i];
				string thisloc = location + ft.resourceName;
				textWriter.WriteStartElement("fontresource");
				textWriter.WriteElementString("name", thisloc);
				ft.ToXml(textWriter, control, ft.ppcfont, true);
				textWriter.WriteEndElement();

				// Children are written right after their parent, which is the order
				// AddFont(FontType) needs when loading.
				FontToXml2(ft.fontTypes, textWriter , thisloc);
			}
		}

		/*****XML PARSING******/
		//load in colors
		public void LoadColors()
		{
			string xmlFile = control.skinDir + "resources" + "/" + "colors.xml";
			if(File.Exists(xmlFile))
			{
				XmlTextReader textReader = new XmlTextReader(xmlFile);
				textReader.XmlResolver = null;
				textReader.WhitespaceHandling = WhitespaceHandling.None;
				while(!textReader.EOF)
				{
					// Read advances first, so the loop test sees EOF after the last node.
					textReader.Read();

					if(textReader.Name == "color")
					{
						textReader.Read();
						string name = "";
						string hex = "";
						// Collects child values until the reader reaches the closing color
						// element, whose Name is also "color".
						while(textReader.Name != "color")
						{
							if(textReader.Name == "name") name = textReader.ReadString();
							else if(textReader.Name == "hex") hex = textReader.ReadString();
							textReader.Read();
						}

						// The constructor takes hex first, then name.
						ColorType newColor = new ColorType(hex , name);
						this.AddColor(newColor);
					}
				}
				textReader.Close();
			}

		}

		//load in sounds
		public void LoadSounds()
		{
			string xmlFile = control.skinDir + "resources" + "/" + "sounds.xml";
			if(File.Exists(xmlFile))
			{
				XmlTextReader textReader = new XmlTextReader(xmlFile);
				textReader.XmlResolver = null;
				textReader.WhitespaceHandling = WhitespaceHandling.None;
				while(!textReader.EOF)
				{
					textReader.Read();

					if(textReader.Name == "sound")
					{
						textReader.Read();
						string enter = "";
                        string click = "";
						string name = "";
						while(textReader.Name != "sound")
						{
							if(textReader.Name == "enter") enter = textReader.ReadString();
							else if(textReader.Name == "click") click = textReader.ReadString();
							else if(textReader.Name == "name") name = textReader.ReadString();
							textReader.Read();
						}

						// Sound entries without a name are skipped; enter and click may be empty.
						if(name != "")
						{
							SoundResource newSound = new SoundResource(name, enter, click);
							this.AddSound(newSound);
						}
					}
				}
				textReader.Close();
			}

		}


		//load in custom fonts
		public void LoadFonts()
		{
			string xmlFile = control.skinDir + "resources" + "/" + "fonts.xml";
			if(File.Exists(xmlFile))
			{
				XmlTextReader textReader = new XmlTextReader(xmlFile);
				textReader.XmlResolver = null;
				textReader.WhitespaceHandling = WhitespaceHandling.None;
				while(!textReader.EOF)
				{
					// Themes and font resources can appear in any order; each theme is added
					// through AddTheme, so duplicates are ignored.
					textReader.Read();
		
					//reading a theme
					if(textReader.Name == "theme")
					{
						string themename = textReader.ReadString();
						this.AddTheme(themename);
					}
	
					//reading a font
					else if(textReader.Name == "fontresource")
					{
						textReader.Read();

						//info
						string name = "";//resourceName
						string font = "";
						string textOffsetXY = "";
						bool center = false;
						bool right  = false;
						// Defaults used when an element is missing: shadow and text movement on,
						// no outline, no alignment override.
						bool shadow = true;
						int outline = 0;
						string oulineColor = "";
						bool textmovement = true;
						string align = "";
						string backgroundColor = "";
						string backgroundOutlineColor = "";
						int backgroundOutlineSize = 0;

						while(textReader.Name != "fontresource")//loop to end of tag
						{
							if(textReader.Name == "name")name=textReader.ReadString();
							else if(textReader.Name == "font") font = textReader.ReadString();
							else if(textReader.Name == "textoffset") textOffsetXY = textReader.ReadString();
							else if(textReader.Name == "center")
							{
								if(textReader.ReadString().ToUpper() == "TRUE")center=true;
							}
							else if(textReader.Name == "right")
							{
								if(textReader.ReadString().ToUpper() == "TRUE")right=true;
							}
							else if(textReader.Name == "alignment")
							{
								align = textReader.ReadString();
							}
							else if(textReader.Name == "shadow")
							{
								if(textReader.ReadString().ToUpper() == "FALSE")shadow = false;
							}
							else if(textReader.Name == "outlinecolor")
							{
								oulineColor = textReader.ReadString();
							}
							else if(textReader.Name == "backgroundcolor")
							{
								backgroundColor = textReader.ReadString();
							}
							else if(textReader.Name == "backgroundoutlinecolor")
							{
								backgroundOutlineColor = textReader.ReadString();
							}
							else if(textReader.Name == "backgroundoutlinesize")
							{
								try
								{
									// A non-numeric size is ignored and leaves 0.
									backgroundOutlineSize = Int32.Parse(textReader.ReadString());
								}
								catch(Exception){}
							}
							else if(textReader.Name == "outline")
							{
								try
								{
									outline = Int32.Parse(textReader.ReadString());
								}
								catch(Exception){}
							}
							else if(textReader.Name == "textMovement")
							{
								if(textReader.ReadString().ToUpper() == "FALSE")textmovement=false;
							}

							textReader.Read();
						}
	
						//check we at least have a name and a font prop
						if(name != "")
						{
							if(font != "")
							{
								// The font value is comma-separated: name, height, then optional
								// color, style and case parts, 2 to 5 in all; other counts skip
								// the entry.
								string[] fontbreakdown = font.Split(',');
								//arial,15,fff00,rb,bold
								//at least we must have a font name and height

								//and it must have between 2 and 5 parts
								if(fontbreakdown.Length == 2 ||	fontbreakdown.Length == 3 ||	fontbreakdown.Length == 4 ||	fontbreakdown.Length == 5)
								{
									
									//break it down
									string fontname    = fontbreakdown[0];//first slot always font name
									bool ppcfont = true;
									// A '%' in the height means a share of the screen height; a
									// leading '+' or '-' means a size relative to another font.
									if(fontbreakdown[1].IndexOf("%") == -1)ppcfont = false;
									string height = fontbreakdown[1].Replace("%","");
									bool relative = false;
									if(height.StartsWith("+") || height.StartsWith("-"))relative = true;
									
									FontType newfont=null;
									if(!relative)
									{
										CultureInfo ci = CultureInfo.InvariantCulture;
										double percent = double.Parse(height, ci);//will throw exception if bad number
									
										// For "arial,5%" with a screen 768 pixels high: percent
										// 0.05 times 768 gives 38.4. For "arial,15" the value is
										// re-read as 15 and used as-is. originalPercent holds the
										// parsed number divided by 100 in both cases.
										percent = percent / 100.0;
										if(!ppcfont)percent = double.Parse(height, ci);
										else percent = percent * control.screenRect.Height;
	                                
	
										newfont = new FontType(fontname , percent, control);
										newfont.originalPercent = double.Parse(height, ci) / 100.0;
										// Stores the inverse of the '%' test; together with the
										// next assignment, the font's ppcfont ends false for
										// percent heights and true for plain pixel heights.
										newfont.ppcfont = !ppcfont;
									}
									else
									{
										// Relative fonts start with a height of 20.0 until
										// SetRelativeSize runs below.
										newfont = new FontType(fontname , 20.0, control);
									}

									//do text offset
									if(textOffsetXY != "")
									{
										// The offset is written as "x:y"; the two parts become
										// both the current and the original offsets.
										string[] trans = textOffsetXY.Split(':');
										newfont.textOffsetX = float.Parse(trans[0]);
										newfont.textOffsetY = float.Parse(trans[1]);
										newfont.originalTextOffsetX = newfont.textOffsetX;
										newfont.originalTextOffsetY = newfont.textOffsetY;
									}

									if(!ppcfont) newfont.ppcfont = true;//internally font still works in pixel height

									// With three parts the third is tried as a style first and, if
									// setStyle refuses it, taken as a color.
									if(fontbreakdown.Length == 3)
									{
										//parse out the properties (from rightmost to left)
										if(!newfont.setStyle(fontbreakdown[2]))//may be style
										{
											newfont.setColorHex(fontbreakdown[2]);//if not, hopefully color
										}
									}

									// With four or five parts the third is always the color and
									// the fourth the style; a fifth part only matters for the case
									// check below.
									if(fontbreakdown.Length >= 4)//will just take first 4 props for now
									{
										newfont.setColorHex(fontbreakdown[2]);
										newfont.setStyle(fontbreakdown[3]);
									}

									newfont.textMovement = textmovement;
									newfont.outline = outline;
									// The last part of any length selects upper or lower case,
									// e.g. "arial,15,fff00,bold,upper".
									if(fontbreakdown[fontbreakdown.Length - 1] == "upper") newfont.casetype = "upper";
									else if(fontbreakdown[fontbreakdown.Length - 1] == "lower") newfont.casetype = "lower";
									
									// Center takes priority over right; an explicit alignment
									// element then overrides both.
									if(!center && !right)newfont.alignment = "top left";
									else if(center)newfont.alignment = "middle center";
									else if(right)newfont.alignment = "top right";

									if(align != "")
									{
										newfont.alignment = align;
									}
									newfont.shadow = shadow;
									newfont.outlinehexcolor = oulineColor;
									if(newfont.outlinehexcolor != "")newfont.setOutlineColor(oulineColor);

									if(backgroundColor != "")
									{
										newfont.setBackgroundHexColor(backgroundColor);
									}

									if(backgroundOutlineColor != "")
									{
										newfont.setBackgroundOulineColorHex(backgroundOutlineColor);
									}
									newfont.backgroundOutlineSize = backgroundOutlineSize;

									//add it the queue
									newfont.resourceName = name;
									// AddFont uses the '>' path in the name to attach the font to
									// its parent, and shortens resourceName to the last segment
									// when it does.
									this.AddFont(newfont);

									if(relative)
									{
										// Called only after AddFont, so a nested font already has
										// its parent set when its relative size is applied.
										newfont.SetRelativeSize(fontbreakdown[1]);
									}
								}
							}
						}
					}
				}
				textReader.Close();
			}
		}//end XML PARSING

	}// end resource manager
}
