/*
 * Loads one screen's skin from its XML file into buttons, categories, EPG grids and fonts, scales
 * them to the screen, and writes them back. The constructor calls setSkin, which makes a new
 * ButtonPositions and runs loadXmlSkin when the form's XML file exists. loadXmlSkin ends with
 * adjustHeightAndPositons, which stretches every button from the stored skin size to
 * control.screenRect. toXML reverses the load under the readskins lock. It writes the current
 * scaled positions with the screen size as the new skin size. The background brush is guarded by
 * control.paintKey, and the raw-text methods share one cached copy of the file that
 * ReplaceContents fills and SaveContents writes and clears.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using System.IO;
using System.Reflection;

namespace rentevex
{
    /// <summary>
    /// Holds the skin state of one GdiForm, tied to the Control that supplies paths, screen size,
    /// event groups and resources.
    /// </summary>
    public class FormSkin
    {		
		/// <summary>
		/// Cached raw text of the form's XML file. It is null until GetContents reads the file, and
		/// null again after SaveContents writes it out.
		/// </summary>
		private String contents;
		/// <summary>
		/// Screen enter event, resolved by id from control.eventGroups when the skin loads. toXML
		/// writes its id only when it is not null.
		/// </summary>
		public Event enterEventHolder=null;
		public Event exitEventHolder=null;
		/// <summary>
		/// The form's PicButton list. setSkin replaces it and ReloadXMLSkin only clears it, so its
		/// buttons come from the last load.
		/// </summary>
		public ButtonPositions buttonPositions;		
		public Boolean usedefault=true;
		public Control control;
		public String temppassword="";
		/// <summary>
		/// Read from the password element; toXML writes it only when it is not empty.
		/// </summary>
		public String password="";
		/// <summary>
		/// Screen-sized texture built by LoadBackground. The unload methods clear it only while
		/// holding control.paintKey.
		/// </summary>
		public TextureBrush backgroundBrush;
		public String skinDirectory="";
		/// <summary>
		/// Size the skin's coordinates were authored for, read from the skinsize element and Empty
		/// until then. adjustHeightAndPositons divides the screen size by it, and ppc forms use its
		/// height for percent font sizes.
		/// </summary>
		public Rectangle skinSize=Rectangle.Empty;
		public ArrayList eventButtons=new ArrayList();
		public GdiForm form=null;
		public String backgroundFile="";
		/// <summary>
		/// Form name as it was when this skin was constructed.
		/// </summary>
		public String originalname = "";

        /// <summary>
        /// Binds the skin to its control and form, then loads it from c.skinDir through setSkin.
        /// </summary>
        public FormSkin(Control c, GdiForm form)
        {
            control = c;
			this.form = form;
			originalname = this.form.formName;
			this.setSkin(c.skinDir);
		}

		/// <summary>
		/// Returns the EPG of the focused button if it has one. Otherwise it walks the buttons in
		/// GetButtonsRev order and returns the first EPG found, or null when no button carries one.
		/// </summary>
		public EPG GetEpg()
		{
			EPG epg = null;
			if(form.currentButton!=null)
			{
				epg = form.currentButton.epg;
			}
			if (epg == null)
			{
				ArrayList buttons = form.GetButtonsRev();
				for (int i = 0; i < buttons.Count; i++)
				{
					PicButton pb = (PicButton)buttons[i];
					epg = pb.epg;
					if (epg != null) break;
				}
			}
			return epg;
		}

		/// <summary>
		/// Disposes the brush while holding control.paintKey, so code that holds the same lock
		/// never sees a half-cleared brush.
		/// </summary>
		public void unloadBackground()
		{
			System.Threading.Monitor.Enter(control.paintKey);
			if(backgroundBrush!=null)
			{
				backgroundBrush.Dispose();
				backgroundBrush = null;
			}
			System.Threading.Monitor.Exit(control.paintKey);
		}

		/// <summary>
		/// Takes the same lock as unloadBackground but leaves the brush undisposed and only drops
		/// this reference to it.
		/// </summary>
		public void unloadBackgroundSafe()
		{
			System.Threading.Monitor.Enter(control.paintKey);
			if (backgroundBrush != null)
			{
				backgroundBrush = null;
			}
			System.Threading.Monitor.Exit(control.paintKey);
		}

		/// <summary>
		/// Deletes the form's XML under control.skinDir, the same path GetFilename builds. A
		/// missing file is skipped.
		/// </summary>
		public void DeleteOriginal()
		{
			String xmlName = control.skinDir+this.form.formName+".xml";
			if (File.Exists(xmlName))
			{
				File.Delete(xmlName);
			}
		}

		/// <summary>
		/// Builds backgroundBrush from skinDir/backgrounds/backgroundFile, stretched to the full
		/// screen. If the file is missing it does nothing and any earlier brush stays in place.
		/// </summary>
		public void LoadBackground()
		{
			String filename = control.skinDir + "backgrounds" + Path.DirectorySeparatorChar + backgroundFile;
			if(System.IO.File.Exists(filename))
			{
				Image myImage; 
				myImage=control.ImageFromFile(filename);
				// Resizes to exactly screenRect without keeping the aspect ratio, so a 1024x768
				// image on a 1280x720 screen becomes 1280x720.
				System.Drawing.Bitmap temp = new Bitmap(myImage, control.screenRect.Width, control.screenRect.Height); 				
				// The source image is disposed once the scaled copy exists, and myImage then
				// refers to the copy.
				myImage.Dispose();
				myImage=null;
				myImage=temp;

				// The brush covers the whole scaled bitmap, and the bitmap is disposed right after
				// the brush is built.
				backgroundBrush = new TextureBrush(myImage,new Rectangle(0,0,control.screenRect.Width,control.screenRect.Height));
				backgroundBrush.TranslateTransform( 0, 0 );
				myImage.Dispose();
				myImage=null;
			}
		}

		/// <summary>
		/// Replaces buttonPositions with a fresh set rooted at skinDirectory/formName/. It then
		/// loads the form's XML from that directory if the file exists, which also rescales the
		/// buttons.
		/// </summary>
		public void setSkin(String skinDirectory)
		{
			this.skinDirectory = skinDirectory;
			String dirSkin = skinDirectory + this.form.formName + Path.DirectorySeparatorChar;
			buttonPositions = new ButtonPositions(dirSkin);
			// This path uses the skinDirectory passed in, while GetFilename and DeleteOriginal
			// build theirs from control.skinDir.
			if(File.Exists(this.skinDirectory+form.formName+".xml")) loadXmlSkin(this.skinDirectory+form.formName+".xml");
		}

		public Category GetCategory()
		{
			return GetCategory(null);
		}

		/// <summary>
		/// Returns the category of the first category-type button, in GetButtonsRev order, whose
		/// category is not exclude, or null if there is none. GetCategory() passes null and so
		/// returns the first category found.
		/// </summary>
		public Category GetCategory(Category exclude)
		{
			Category category=null;
			ArrayList buttons = form.GetButtonsRev();
			for (int i = 0; i < buttons.Count; i++)
			{
				PicButton pb = (PicButton)buttons[i];
				if (pb.type == "category")
				{
					if (pb.category != null)
					{
						try
						{
							bool match = false;
							if (exclude == pb.category) match = true; //skip over this category
							else
							{
								category = pb.category;
								break;
							}
						}
						catch (Exception ex) { }
					}
				}				
			}
			return category;
		}

		/// <summary>
		/// Changes a category's column count by inc, which may be negative, and saves the skin. An
		/// empty name picks the first category on this form; any other name is looked up through
		/// control, and an unknown name does nothing.
		/// </summary>
		public void SetColumns(int inc, String categoryname)
		{
			Category category=null;
			if(categoryname=="")category = GetCategory();
			else category = control.getCategoryByName(categoryname);
			if (category != null)
			{
				try
				{
					// The count must stay above zero. With numCol 1 and inc -1 the sum is 0, so
					// the count is unchanged and nothing is saved.
					if (category.numCol + inc > 0)
					{
						category.numCol = category.numCol + inc;
						control.currentForm.Invalidate();
						// toXML writes every button of the form, so the new column count is kept
						// in the XML file.
						toXML();
					}
				}catch (Exception ex) { } 
				//reset the category image layout
				category.ResetState();
				//reset all the rectangles
				if (category.groupRectangle != null && category.groupRectangle.rect != Rectangle.Empty) category.SetGroupRectangle();
				// The group and exit rectangles are rebuilt only when they exist and have been
				// set. This reset and ResetState run whether or not the column count changed.
				if (category.groupRectangleExit != null && category.groupRectangleExit.rect != Rectangle.Empty) category.SetExitRectangle();
			}

		}

		/// <summary>
		/// Empties the existing button list and reloads the XML into it. Form-level fields such as
		/// password, usedefault and the enter and exit events keep their old values unless the file
		/// sets them again.
		/// </summary>
		public void ReloadXMLSkin() 
		{
			buttonPositions.buttons.Clear();
			if (File.Exists(this.skinDirectory + form.formName + ".xml")) loadXmlSkin(this.skinDirectory + form.formName + ".xml");
		}

		/// <summary>
		/// Parses the skin XML with a forward-only reader. The first reads reach the skin element
		/// to take its background attribute. The loop then dispatches on each element name, and
		/// each handler leaves the reader inside or at the end of its element so the Read at the
		/// loop's foot can advance.
		/// </summary>
		private void loadXmlSkin(String filename)
        {
            String tfilename = filename;
			if (File.Exists(tfilename))
			{
				XmlTextReader xtr;
				xtr = new XmlTextReader(tfilename);
				// A null resolver stops the reader from fetching external DTDs or entities.
				xtr.XmlResolver = null;
				// Whitespace nodes are dropped, so each Read lands on an element, text or end tag,
				// and name checks never see blank nodes.
				xtr.WhitespaceHandling = WhitespaceHandling.None;
				xtr.Read();
				xtr.Read();

				// GetAttribute returns null when the attribute is absent, so backgroundFile can
				// become null here.
				backgroundFile = xtr.GetAttribute("background");

				//read skin
				xtr.Read();
				xtr.Read();
				while (!xtr.EOF)
				{
					// The skin element's own start and end tags fall through without a handler.
					if (xtr.Name != "skin")
					{
						switch (xtr.Name)
						{
							case "usedefault":
								// The comparison ignores case, so TRUE, true and the True written
								// by toXML all count; any other text gives false.
								if (xtr.ReadString().ToUpper() == "TRUE") usedefault = true;
								else usedefault = false;
								break;
                            case "password":
                                password = xtr.ReadString();
                                break;
                            case "enterevent":
                                // Event ids are resolved at load time through control.eventGroups.
                                enterEventHolder = control.eventGroups.GetEvent(xtr.ReadString());
                                break;
                            case "exitevent":
                                exitEventHolder = control.eventGroups.GetEvent(xtr.ReadString());
                                break;
							// Collects every child of one eventbutton into locals that start at
							// the defaults below, then builds the PicButton once the closing
							// eventbutton tag is reached.
							case "eventbutton":
								xtr.Read();
								String display = "%display%";
								String overlay = "all";
								String database = "";
								String details = "";
								Boolean defaultListing = false;
								String ratio="1:1";
								int columns=5;
								String imageName="", location="", exe="", type="";
								Boolean hidden=false;
								String text="", font="",showhide="";
								Boolean multi = false;
								Boolean navitem = true, center = false, right = false, defaultNav = false, shadow = true;
								ArrayList girderevents = new ArrayList();
								ArrayList localevents = new ArrayList();
								ArrayList runevents = new ArrayList();

								int eventcode=-1;
								String layout = "default";
								String scroll = "Left Right";
								String scrolltext = "false";
								String eventid = "";
								String eventidenter = "";
								String eventidexit = "";
								String cateventidselect = "";
								String id = "";
								String sound = "";
								String soundenter = "";
								String soundresource = "";
								Boolean textMovement = true;
								int outline=0;
								String fontResource="";
								String hashCode="";
								String navUp="", navDown="", navLeft="", navRight="";
								String outlineColor="";
								String backgroundColor = "";
								String backgroundOutlineColor = "";
								int backgroundOutlinesize = 0;

								Boolean keepaspectratio = true;
								Boolean setkeepaspectratio = false;
								int rows = 0;
								double spacing = 0;
								String nocover="";
								String toplayer="";
								String backlayer="";
								String backlayerfolder = "";
								String selected="";
								String unselected="";
								String selectedAbove="";
								String unselectedAbove="";
								String playinghighlight="";
								String playingicon="";
								String inlisticon="";
								String notinlisticon="";
								String online="";
								String offline="";
								String alignment = "";
								String textOffset = "";
								// EPG grid defaults come from control.xlobbyobj, with 10 channels
								// and 2 hours when those settings are zero. The epgchannels and
								// epghours elements override them.
								int xmlrows = control.xlobbyobj.xmltvChannelsPerScreen;
								if (xmlrows == 0) xmlrows = 10;
								int xmlcolumns = control.xlobbyobj.xmltvHoursPerScreen;
								if (xmlcolumns == 0) xmlcolumns = 2;
								String xmlepgtimecolor = "#5A8AEF";
								String xmlepgchannelcolor = "#FFFFFF";

								String xmlepgtimeformat = "hh:mm tt";
								// Holds the states parsed for this button and stays empty if the
								// skin lists none.
								ArrayList states2 = new ArrayList();
								// Runs until the reader reaches the eventbutton end tag. Each case
								// reads its element's text, and the Read at the bottom steps to
								// the next node.
								while (xtr.Name != "eventbutton")
								{
									switch (xtr.Name)
									{
										case "imagename":
											imageName = xtr.ReadString();
											// A name such as rectangle-3 becomes plain rectangle.
											// If the suffix is not an integer, as in rectangle-x,
											// the whole name is kept.
											if (imageName.StartsWith("rectangle-"))
											{
												String pcode = imageName.Replace("rectangle-", "");
												try
												{
													int p = int.Parse(pcode);
													imageName = "rectangle";
												}
												catch (Exception ex) { }
											}
											break;
										case "eventid":
											eventid = xtr.ReadString();
											break;
										case "eventidenter":
											eventidenter = xtr.ReadString();
											break;
										case "eventidexit":
											eventidexit = xtr.ReadString();
											break;
										case "cateventidselect":
											cateventidselect = xtr.ReadString();
											break;
										case "location":
											location = xtr.ReadString();
											break;
										case "font":
											font = xtr.ReadString();
											break;
										case "showhide":
											showhide = xtr.ReadString();
											break;
										case "multi":
											String tmult = xtr.ReadString();
											if (tmult.ToUpper() == "TRUE") multi = true;
											break;
										case "scrolltext":
											String st = xtr.ReadString();
											scrolltext = st.ToLower();
											break;
										case "epgchannels":
											// Parse failures here and in the other guarded numeric
											// cases are swallowed, leaving the default set above.
											try
											{
												xmlrows = int.Parse(xtr.ReadString());
											}
											catch(Exception ex)
											{
											}
											break;
										case "epghours":
											try
											{
												xmlcolumns = int.Parse(xtr.ReadString());
											}
											catch (Exception ex)
											{
											}
											break;
										case "epgtimecolor":
											xmlepgtimecolor = xtr.ReadString();
											break;
										case "epgchannelcolor":
											xmlepgchannelcolor =xtr.ReadString();
											break;
										case "epgtimeformat":
											xmlepgtimeformat = xtr.ReadString();
											break;
										case "fontresource":
											fontResource = xtr.ReadString();
											break;
										case "hashcode":
											hashCode = xtr.ReadString();
											break;
										
										case "navup":
											navUp = xtr.ReadString();
											break;
										case "navdown":
											navDown = xtr.ReadString();
											break;
										case "navleft":
											navLeft = xtr.ReadString();
											break;
										case "navright":
											navRight = xtr.ReadString();
											break;
										case "nocover":
											nocover = xtr.ReadString();
											break;
										case "toplayer":
											toplayer = xtr.ReadString();
											break;
										case "backlayer":
											backlayer = xtr.ReadString();
											break;
										case "backlayerfolder":
											backlayerfolder = xtr.ReadString();
											break;
										case "selected":
											selected = xtr.ReadString();
											break;
										case "unselected":
											unselected = xtr.ReadString();
											break;										
										case "selectedabove":
											selectedAbove = xtr.ReadString();
											break;
										case "unselectedabove":
											unselectedAbove = xtr.ReadString();
											break;
										case "playinghighlight":
											playinghighlight = xtr.ReadString();
											break;
										case "playingicon":
											playingicon = xtr.ReadString();
											break;
										case "inlisticon":
											inlisticon = xtr.ReadString();
											break;
										case "notinlisticon":
											notinlisticon = xtr.ReadString();
											break;
										case "online":
											online = xtr.ReadString();
											break;
										case "offline":
											offline = xtr.ReadString();
											break;
										case "text":
											text = xtr.ReadString();
											break;
										case "textoffset":
											textOffset = xtr.ReadString();
											break;
										case "center":
											if (xtr.ReadString().ToUpper() == "TRUE") center = true;
											break;
										case "right":
											if (xtr.ReadString().ToUpper() == "TRUE") right = true;
											break; 
										case "alignment":
											alignment = xtr.ReadString();
											break;
										case "shadow":
											// Shadow defaults to on, and only the text false in
											// any case turns it off; navitem and textMovement
											// below follow the same rule.
											if (xtr.ReadString().ToUpper() == "FALSE") shadow = false;
											break;
										case "outlinecolor":
											outlineColor = xtr.ReadString();
											break;
										case "outline":
											try
											{
												outline = int.Parse(xtr.ReadString());
											}
											catch (Exception ex)
											{
											}  
											break;
										case "backgroundoutlinecolor":
											backgroundOutlineColor=xtr.ReadString();
											break;
										case "backgroundoutlinesize":
											try
											{
												backgroundOutlinesize = int.Parse(xtr.ReadString());
											}
											catch (Exception ex)
											{
											}
											break;
										case "defaultnav":
											if (xtr.ReadString().ToUpper() == "TRUE") defaultNav = true;
											break;//navigation stuff
										case "defaultlisting":
											if (xtr.ReadString().ToUpper() == "TRUE") defaultListing = true;
											else defaultListing = false;
											break;
										case "ratio":
											ratio = xtr.ReadString();
											break;
										case "details":
											details = xtr.ReadString();
											break;
										case "exe":
											exe = xtr.ReadString();
											break;
										case "database":
											database = xtr.ReadString();
											break;
										case "display":
											display = xtr.ReadString();
											break;
										case "overlay":
											overlay = xtr.ReadString();
											break;
										case "layout":
											layout = xtr.ReadString();
											break;
										case "scroll":
											scroll = xtr.ReadString();
											break;
										case "columns":
											try
											{
												columns = int.Parse(xtr.ReadString());
											}
											catch (Exception ex)
											{

											}
											break;
										case "rows":
											try
											{
												rows = int.Parse(xtr.ReadString());
											}
											catch (Exception ex)
											{

											}
											break;
										case "spacing":
											try
											{
												spacing = double.Parse(xtr.ReadString());
											}
											catch (Exception ex)
											{

											}
											break;
										case "id":
											id = xtr.ReadString();
											break;
										case "sound":
											sound = xtr.ReadString();
											break;
										case "soundenter":
											soundenter = xtr.ReadString();
											break;
										case "soundresource":
											soundresource = xtr.ReadString();
											break;
										case "navitem":
											if (xtr.ReadString().ToUpper() == "FALSE") navitem = false;
											break;
										case "textMovement":
											if (xtr.ReadString().ToUpper() == "FALSE") textMovement = false;
											break;
										case "backgroundcolor":
											backgroundColor = xtr.ReadString();
											break;
										case "hidden":
											String tmphid = xtr.ReadString();
											// Only lowercase true hides the button, which matches
											// what toXML writes.
											if (tmphid == "true") hidden = true;
											break;
										case "keepaspectratio":
											if (xtr.ReadString().ToUpper() == "TRUE") keepaspectratio = true;
											else keepaspectratio = false;
											// Records that the skin set the flag explicitly, so
											// the shape-based default below is not applied.
											setkeepaspectratio = true;
											break;
										case "girderevent":
											xtr.Read();
											// Collects the text of each child until the
											// girderevent end tag; localevent and runevent below
											// work the same way.
											while (xtr.Name != "girderevent")
											{
												girderevents.Add(xtr.ReadString());
												xtr.Read();
											}
											break;
										case "localevent":
											xtr.Read();
											while (xtr.Name != "localevent")
											{
												localevents.Add(xtr.ReadString());
												xtr.Read();
											}
											break;

										// Each state element becomes a PicButtonState with its own
										// image, default flag and events. States whose name is
										// empty are dropped.
										case "states":
											xtr.Read();
											while (xtr.Name != "states")
											{
												if (xtr.Name == "state")
												{
													xtr.Read();
													PicButtonState pbs2 = new PicButtonState("");
													while (xtr.Name != "state")
													{
														if (xtr.Name == "name") pbs2.SetName(xtr.ReadString());
														else if (xtr.Name == "imagename") pbs2.SetImageName(xtr.ReadString());
														else if (xtr.Name == "default")
														{
															if (xtr.ReadString().ToUpper() == "TRUE") pbs2.SetDefault(true);
															else pbs2.SetDefault(false);

														}
														else if (xtr.Name == "eventid")
														{
															String teventIDHolder = xtr.ReadString();
															pbs2.eventIDHolder = teventIDHolder;
															if (teventIDHolder != "")
																pbs2.eventHolder = control.eventGroups.GetEvent(teventIDHolder);
														}
														else if (xtr.Name == "eventidenter")
														{
															String teventIDHolder = xtr.ReadString();
															pbs2.eventIDHolderEnter = teventIDHolder;
															if (teventIDHolder != "") 
																pbs2.eventHolderEnter = control.eventGroups.GetEvent(teventIDHolder);
														}
														else if (xtr.Name == "eventidexit")
														{
															String teventIDHolder = xtr.ReadString();
															pbs2.eventIDHolderExit = teventIDHolder;
															if (teventIDHolder != "") 
																pbs2.eventHolderExit = control.eventGroups.GetEvent(teventIDHolder);
														}
														xtr.Read();
													}
													if(pbs2.GetName()!="") states2.Add(pbs2);
												}
												xtr.Read();
											}
											break;
										case "eventcode":
											// This parse has no guard, so a non-integer eventcode
											// throws out of the load.
											eventcode = int.Parse(xtr.ReadString());
											break;
										case "type":
											type = xtr.ReadString();
											break;
										case "runevent":
											xtr.Read();
											while (xtr.Name != "runevent")
											{
												runevents.Add(xtr.ReadString());
												xtr.Read();
											}
											break;
										default:
											break;
									}
									xtr.Read();
								}
								// location is x,y,width,height in skin coordinates, for example
								// 100,50,200,80. Fewer than four parts or a non-integer part
								// throws.
								String[] coords = location.Trim().Split(',');
								int a, b, c, d;
								a = int.Parse(coords[0]);
								b = int.Parse(coords[1]);
								c = int.Parse(coords[2]);
								d = int.Parse(coords[3]);
								buttonPositions.addButtonPosition(imageName,a,b,c,d,eventcode, this);
								// The button just added is taken as the last entry of the list.
								PicButton tpb = (PicButton)buttonPositions.buttons[buttonPositions.buttons.Count - 1];
								tpb.hidden = hidden;
								tpb.text = text;
								tpb.hashcode = hashCode;
								tpb.navigationUp = navUp;
								tpb.navigationDown = navDown;
								tpb.navigationLeft = navLeft;
								tpb.navigationRight = navRight;
								tpb.showhidebuttons = showhide;
								tpb.navitem = navitem;
								tpb.defaultNav = defaultNav;
                                tpb.eventIDHolder = eventid;
                                // An event id is resolved only when it is not empty. The raw id is
                                // stored either way, so toXML can write it back even when it did
                                // not resolve.
                                if (eventid != "") tpb.eventHolder = control.eventGroups.GetEvent(eventid);
                                tpb.eventIDHolderEnter = eventidenter;
                                if (eventidenter != "") tpb.eventHolderEnter = control.eventGroups.GetEvent(eventidenter);
                                tpb.eventIDHolderExit = eventidexit;
                                if (eventidexit != "") tpb.eventHolderExit = control.eventGroups.GetEvent(eventidexit);
								tpb.multibutton = multi;
								tpb.scroll = scrolltext;

								// With no states given, a single default state is built from the
								// button's own image name, so every button ends up with at least
								// one state.
								if(states2.Count==0)
								{
									PicButtonState pbs = new PicButtonState("default");
									pbs.SetImageName(tpb.name);
									pbs.SetDefault(true);
									tpb.currentstate = pbs;
									tpb.SynchCurrentSate();
									states2.Add(pbs);
								}
                                // SetStates receives the parsed states, or the single default
                                // state built above.
                                tpb.SetStates(states2, control);

								if (id != "") tpb.id = id;
								// An explicit keepaspectratio wins. Otherwise buttons whose name
								// is in control.shapes stretch freely and all others keep their
								// ratio.
								if(setkeepaspectratio)
									tpb.keepaspectratio = keepaspectratio;
								else
								{
									if (control.shapes.IndexOf(tpb.name) != -1) tpb.keepaspectratio = false; 
									else tpb.keepaspectratio = true;
								}

								if (soundresource != "")
								{
									tpb.sound = control.resources.GetSound(soundresource);
								}
								
								if (type != "")
								{
									tpb.type = type;
									if (type == "epg")
									{
										// An EPG button gets its grid object, configured from the
										// epg settings above and added to control.epgs.
										tpb.epg = new EPG(control, tpb, form);
										tpb.epg.SetChannels(xmlrows);
										tpb.epg.SetHours(xmlcolumns);
										tpb.epg.SetTimeColor(xmlepgtimecolor);
										tpb.epg.SetChannelColor(xmlepgchannelcolor);
										tpb.epg.SetTimeFormat(xmlepgtimeformat);
										control.epgs.Add(tpb.epg);
									}
									else
									{
										if (type == "category")
										{
											tpb.databaseName = database;
											tpb.display = display;
                                            Category category = null;
											// A name that is an existing directory, or that
											// VirtualDirectory does not answer with -1, gives a
											// fileExplorer category. Any other name gives a custom
											// category backed by the named database.
											if (Directory.Exists(tpb.name) || CategoryObject.VirtualDirectory(tpb.name) != -1)
											{
												category = new Category(tpb.name, "fileExplorer", control);
                                                category.SetLegacy();
											}
											else
											{
												category = new Category(tpb.name, "custom", control);
                                                category.SetLegacy();
                                                CategoryObject co = control.GetDatabase(database);
                                                category.SetDB(co);
											}
											category.display = tpb.display;
											category.dbname = database;
											tpb.category = category;
											category.numCol = columns;

											// A default listing forces one column and a nocover
											// layout, keeping the side left variant when that
											// layout was given.
											if (defaultListing)
											{
												if(layout=="side left")category.layout = "nocover side left";
												else category.layout = "nocover default";
												category.numCol = 1;
											}
											else
											{
												category.layout = layout;
											}
											// These two layouts are mapped last, so they override
											// the default-listing choice too: missing becomes
											// default missing and all becomes default all.
											if (layout == "missing") category.layout = "default missing";
											else if (layout == "all") category.layout = "default all";
											category.SetRatio(ratio);
											category.globalDetailScreen = details;
											// The category is registered with control before its
											// button, rows, spacing and layer settings are
											// assigned.
											control.addCategory(category);
											category.picButton = tpb;
											category.scroll = scroll;
											category.numberOfRows = rows;
											category.SetSpacing(spacing);

											// Each image-layer setting string is handed to its
											// layer object, and toXML writes the same settings
											// back.
											category.nocover.SetPBI(nocover);
											category.toplayer.SetPBI(toplayer);
											category.backlayer.SetPBI(backlayer);
											category.backlayerfolder.SetPBI(backlayerfolder);
											category.selected.SetPBI(selected);
											category.unselected.SetPBI(unselected);										
											category.selectedAbove.SetPBI(selectedAbove);
											category.unselectedAbove.SetPBI(unselectedAbove);
											category.playinghighlight.SetPBI(playinghighlight);
											category.playingicon.SetPBI(playingicon);
											category.inlisticon.SetPBI(inlisticon);
											category.notinlisticon.SetPBI(notinlisticon);
											category.online.SetPBI(online);
											category.offline.SetPBI(offline);
											category.SetRectPad();
                                            category.eventIDHolderSelection = cateventidselect;
                                            if (cateventidselect != "") category.eventHolderSelection = control.eventGroups.GetEvent(cateventidselect);
										}
									}
								}

								// A found font resource wins and the font string is then ignored.
								// When there is neither a resource font nor a font string, arial
								// at size 15 is used if the button has no font yet.
								Boolean useLoadedFont = true;
								if (fontResource != "")
								{									
									tpb.font = control.resources.GetFontResource(fontResource);
									if (tpb.font != null) useLoadedFont = false; //no app skins loaded										
									if (tpb.font == null && font == "")//turn it to a skin specific font, pun intended
									{
										tpb.font = new FontType("arial", 15, control);
									}
								}
								else 
									if (font == "") 
									if (tpb.font == null && font == "")//turn it to a skin specific font, pun intended
									{
										tpb.font = new FontType("arial", 15, control);
									}

								// The font string is name,size[,color or style][,style][,upper or
								// lower] with two to five parts; any other count leaves the font
								// as it was.
								if (font != "" && useLoadedFont)
								{
									String[] fontInfo = font.Split(',');
									if (fontInfo.Length == 2 || fontInfo.Length == 3 || fontInfo.Length == 4 || fontInfo.Length==5)
									{
										String fontName = fontInfo[0];
										Boolean percent =true;
										if(fontInfo[1].IndexOf("%")==-1)percent=false;
										String tokenToCheck = fontInfo[1].Replace("%","");
										System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
										// Parsed with the invariant culture, so the decimal
										// separator is always a dot.
										double pixelf = double.Parse(tokenToCheck, provider);
										pixelf /= 100;
										// Traced for a screen 720 high, 5% gives 0.05 x 720 = 36
										// pixels. On a ppc form 5% scales by skinSize.Height
										// instead and a plain 12 stays 12. On other forms a plain
										// 12 is still read as 12% of the screen height.
										if (form.formName.StartsWith("ppc"))
										{
											if (percent) pixelf *= this.skinSize.Height;
											else pixelf = double.Parse(tokenToCheck, provider);
										}									
										else pixelf *= control.screenRect.Height;
										tpb.font = new FontType(fontName, pixelf, control);
                                        // originalPercent holds the written size divided by 100,
                                        // and ppcfont is true exactly when the size had no percent
                                        // sign.
                                        tpb.font.originalPercent = double.Parse(tokenToCheck, provider) / 100;
                                        if (!percent) tpb.font.ppcfont = true;
                                        else tpb.font.ppcfont = false;
										// With three parts the third is tried as a style first
										// and, if setStyle rejects it, as a hex color. With four
										// or more parts the third is the color and the fourth the
										// style.
										if (fontInfo.Length == 3)
										{
											if (!tpb.font.setStyle(fontInfo[2])) tpb.font.setColorHex(fontInfo[2]);
										}
										if (fontInfo.Length >= 4)
										{
											tpb.font.setColorHex(fontInfo[2]);											
											tpb.font.setStyle(fontInfo[3]);											
										}
										tpb.font.textMovement = textMovement;
										tpb.font.outline = outline;
										// The last part sets the letter case only when it is
										// exactly upper or lower.
										if (fontInfo[fontInfo.Length - 1] == "upper") tpb.font.casetype = "upper";
										else if (fontInfo[fontInfo.Length - 1] == "lower") tpb.font.casetype = "lower";
										// Alignment is top left by default, center beats right,
										// and an explicit alignment element overrides both.
										if (!center && !right) tpb.font.alignment = "top left";
										else if (center) tpb.font.alignment = "middle center";
										else if (right) tpb.font.alignment = "top right";
										if (alignment != "")
										{
											tpb.font.alignment = alignment;
										}
										tpb.font.shadow = shadow;
										tpb.font.outlinehexcolor = outlineColor;
										if(tpb.font.outlinehexcolor!="")tpb.font.setOutlineColor(outlineColor);
										if (textOffset != "")
										{
											// textOffset is x:y, for example 4:-2, and the parsed
											// pair is also kept as the original offset.
											String[] result = textOffset.Split(':');
											tpb.font.textOffsetX = float.Parse(result[0]);
											tpb.font.textOffsetY = float.Parse(result[1]); 
											tpb.font.originalTextOffsetX = tpb.font.textOffsetX;
                                            tpb.font.originalTextOffsetY = tpb.font.textOffsetY;
										}
										if (backgroundColor != "")
										{
											tpb.font.setBackgroundHexColor(backgroundColor);
										}
										if (backgroundOutlineColor != "")
										{
											tpb.font.setBackgroundOulineColorHex(backgroundOutlineColor);
									  }
										tpb.font.backgroundOutlineSize = backgroundOutlinesize;
									}
								}
								break;							
							default:
								// Any other element is read as text. Names containing font are set
								// aside; otherwise a two-part value is parsed as integers, and
								// only skinsize is stored.
								String value = xtr.ReadString();
								Boolean checkfont = false;
								if( xtr.Name.IndexOf("font")!=-1 )
								{
									checkfont=true;
								}
								else
								{
									String[] xy = value.Trim().Split(',');
									if (xy.Length == 2)
									{
										int xa, xb;
										xa = int.Parse(xy[0]);
										xb = int.Parse(xy[1]);
										if (xtr.Name == "skinsize")
										{
											// For example, skinsize 1024,768 gives a 1024x768
											// rectangle at the origin.
											skinSize = new Rectangle(0, 0, xa, xb);
										}
									}
								}																
								break;
						}
					}
					xtr.Read();
				}
				xtr.Close();
				xtr = null;
            }
			// Scaling runs after parsing, once skinSize and every button are known.
			adjustHeightAndPositons();
		}

		/// <summary>
		/// scales the screen and the buttons
		/// </summary>
		public void adjustHeightAndPositons()
		{
			// ppc forms are not scaled. Other forms stretch each axis separately from skinSize to
			// the screen, so a 1024x768 skin on a 1280x720 screen gives scalex 1.25 and scaley
			// 0.9375.
			if (!form.formName.StartsWith("ppc"))
			{
				//horizontal scale
                double scalex = (double)control.screenRect.Width / (double)this.skinSize.Width;
                //vertical scale
                double scaley = (double)control.screenRect.Height / (double)this.skinSize.Height;
                
				//scale everything
                Boolean keepAspect = false;
		        if(keepAspect)
				{
                    if (scalex <= scaley)
                        scaley = scalex;
                    else
                        scalex = scaley;
				}
				//get all buttons
				for (int i = 0; i < buttonPositions.buttons.Count; i++)
				{							
				    PicButton px = (PicButton)buttonPositions.buttons[i];
				    px.scale(scalex, scaley, control);
				    // ResetDrawing is called on each category after its button has been scaled.
				    if (px.category != null) px.category.ResetDrawing();
				}
				
			}			
		}

		/// <summary>
		/// Returns true when any button on this form is a web browser.
		/// </summary>
		public Boolean browsers()
		{
			Boolean found = false;
			//first see if any web browsers need to be told about a new url
			for (int i = 0; i < this.buttonPositions.buttons.Count; i++)
			{
				PicButton pb = (PicButton)buttonPositions.buttons[i];
				if (pb.type == "webbrowser")
				{
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// screen selects which forms to refresh. Empty means this one, all means every form in
		/// control.gdiForms, and any other text is a form looked up by name; no form is refreshed
		/// when that name is unknown.
		/// </summary>
		public void RefreshAllBrowsers(String screen)
		{
			ArrayList formSkins = new ArrayList();
			if (screen == "")
			{
				formSkins.Add(this);
			}
			else
			{
				if (screen == "all")
				{
					for (int i = 0; i < control.gdiForms.Count; i++)
					{
						GdiForm f = (GdiForm)control.gdiForms[i];
						formSkins.Add(f.formSkin);
					}
				}
				else
				{
					GdiForm f = control.GetFormByName(screen);
					if (f != null) formSkins.Add(f.formSkin);
				}
			}
			for (int z = 0; z < formSkins.Count; z++)
			{
				FormSkin tf = (FormSkin)formSkins[z];
				for (int i = 0; i < tf.buttonPositions.buttons.Count; i++)
				{
					PicButton pb = (PicButton)tf.buttonPositions.buttons[i];
					if (pb.type == "webbrowser")
					{
						// Navigating to the current Url reloads the page.
						pb.axWebBrowser1.Navigate(pb.axWebBrowser1.Url);
					}
				}
			}
		}
		/// <summary>
		/// Sends command to the first web browser button on the form: back, forward, stop, refresh,
		/// home, or url&gt; followed by an address to open. Exceptions from the browser are
		/// swallowed.
		/// </summary>
		public void webbrowsercommand(String command)
		{
			PicButton pb = null;

			for (int i = 0; i < this.buttonPositions.buttons.Count; i++)
			{
				pb = (PicButton)buttonPositions.buttons[i];
				if (pb.type == "webbrowser")
				{
					break;
				}
			}
			if (pb != null && pb.axWebBrowser1 != null)
			{
				try
				{
					if (command == "back") pb.axWebBrowser1.GoBack();
					else if (command == "forward") pb.axWebBrowser1.GoForward();
					else if (command == "stop") pb.axWebBrowser1.Stop();
					else if (command == "refresh")
					{
						pb.axWebBrowser1.Navigate(pb.axWebBrowser1.Url);
					}
					else if (command == "home") pb.axWebBrowser1.GoHome();
					else if (command.StartsWith("url>"))
					{
						String myurl = command.Replace("url>", "");
						pb.axWebBrowser1.Navigate(myurl);
					}
				}
				catch (Exception ex) { }
			}
		}

        /// <summary>
        /// Rebuilds the HTTP images of every button, then clears form.downloading and repaints the
        /// form.
        /// </summary>
        public void refreshHttpImages()
        {
            for (int i = 0; i < this.buttonPositions.buttons.Count; i++)
			{
				PicButton pb = (PicButton)buttonPositions.buttons[i];
                pb.initializeHttpImages(form);
			}
            form.downloading = false;
            form.Invalidate();
        }

		/// <summary>
		/// Creates the browser for each web browser button on the form.
		/// </summary>
		public void loadWebBrowsers()
		{
			for (int i = 0; i < this.buttonPositions.buttons.Count; i++)
			{
				PicButton pb = (PicButton)buttonPositions.buttons[i];
				if (pb.type == "webbrowser")
				{
					pb.loadHttpBrowser(form);
				}
			}			
		}

		/// <summary>
		/// Writes the cached text back to GetFilename and clears the cache; with nothing cached it
		/// does nothing. Call it after one or more ReplaceContents calls.
		/// </summary>
		public void SaveContents()
		{
			if (contents != null)
			{
				// The writer replaces the whole file with the cached text.
				StreamWriter sw = new StreamWriter(GetFilename());
				sw.Write(contents);
				sw.Flush();
				sw.Close();
				contents = null;
			}
		}

		/// <summary>
		/// Replaces every occurrence of oldid with newid in the cached text, reading the file first
		/// if needed. Nothing reaches the file until SaveContents.
		/// </summary>
		public void ReplaceContents(String oldid,String newid)
		{
			contents = GetContents();
			if (contents.IndexOf(oldid) != -1)
			{
				contents = contents.Replace(oldid, newid);
			}
		}

		private String GetContents()
		{
			// The file is read only on first use and later calls return the cached text. A missing
			// file makes File.OpenText throw.
			if (contents == null)
			{
				String filename = GetFilename();
				StreamReader oldsr = File.OpenText(filename);
				contents = oldsr.ReadToEnd();
				oldsr.Close();
			}
			return contents;
		}

		/// <summary>
		/// Builds the form's XML path from control.skinDir, the form name and .xml.
		/// </summary>
		public String GetFilename()
		{
			return control.skinDir + form.formName + ".xml";
		}

		/// <summary>
		/// The readskins lock of the main control is used when there is one, so all writes share a
		/// single lock. The lock is released even when writing throws.
		/// </summary>
		public void toXML()
		{
			// Serializes the skin to GetFilename using the element names that loadXmlSkin reads.
			if (control.maincontrol != null)
				System.Threading.Monitor.Enter(control.maincontrol.readskins);
			else
				System.Threading.Monitor.Enter(control.readskins);

			try
			{
			String filename = GetFilename();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "  ";
			// Character checking is turned off, so text values are written without the writer's
			// character validity checks.
			settings.CheckCharacters = false;
			using (XmlWriter xtw = XmlWriter.Create(filename, settings))
			{
				xtw.WriteStartDocument();

				xtw.WriteStartElement("skin");
				if (backgroundFile != "") xtw.WriteAttributeString("background", backgroundFile);
				// The current screen size is written as skinsize, and the locations below are the
				// already-scaled ones, so reloading on the same screen gives a scale of 1 on both
				// axes.
				xtw.WriteElementString("skinsize", "" + control.screenRect.Width + "," + control.screenRect.Height);
				if (password != "") xtw.WriteElementString("password", password);
                if (enterEventHolder != null) xtw.WriteElementString("enterevent", enterEventHolder.GetEventId());
                if (exitEventHolder != null) xtw.WriteElementString("exitevent", exitEventHolder.GetEventId());
				// Booleans are written as True or False, which the loader's uppercase comparisons
				// accept.
				xtw.WriteElementString("usedefault", "" + this.usedefault);
				ArrayList buttons = buttonPositions.GetFormButtons();
				for (int i = 0; i < buttons.Count; i++)
				{
					PicButton pb = (PicButton)buttons[i];
					// A button named skinsize is not written as an eventbutton.
					if (pb.name != "skinsize")
					{
						xtw.WriteStartElement("eventbutton");
						Boolean hadtostate = false;
						ArrayList statetowrite = pb.GetStates();
						PicButtonState tempstate = pb.currentstate;
						// With several states, the button is switched to its default state while
						// it is written, so imagename and events reflect that state. tempstate
						// restores the visible state afterwards.
						if (statetowrite.Count > 1)
						{
							hadtostate = true;
							for (int j = 0; j < statetowrite.Count; j++)
							{
								PicButtonState tj = (PicButtonState)statetowrite[j];
								if (tj.IsDefault())
								{
									pb.SetState(tj , control);
									break;
								}
							}
						}
                        // A resolved event's id is preferred. Otherwise the raw id from the file
                        // is kept, so ids that did not resolve still survive a save and reload.
                        if (pb.eventHolder != null)
                        {
                            xtw.WriteElementString("eventid", pb.eventHolder.GetEventId());
                        }
                        else if (pb.eventIDHolder != "")
                        {
                            xtw.WriteElementString("eventid", pb.eventIDHolder);
                        }
                        if (pb.eventHolderEnter != null)
                        {
                            xtw.WriteElementString("eventidenter", pb.eventHolderEnter.GetEventId());
                        }
                        else if (pb.eventIDHolderEnter != "")
                        {
                            xtw.WriteElementString("eventidenter", pb.eventIDHolderEnter);
                        }
                        if (pb.eventHolderExit != null)
                        {
                            xtw.WriteElementString("eventidexit", pb.eventHolderExit.GetEventId());
                        }
                        else if (pb.eventIDHolderExit != "")
                        {
                            xtw.WriteElementString("eventidexit", pb.eventIDHolderExit);
                        }
						
						xtw.WriteElementString("imagename", pb.name);
						// A states block is written only for two or more states, because the
						// loader rebuilds a single state from imagename.
						if (hadtostate)
						{
							xtw.WriteStartElement("states");
							for (int j = 0; j < statetowrite.Count; j++)
							{
								PicButtonState ts = (PicButtonState)statetowrite[j];
								xtw.WriteStartElement("state");
								xtw.WriteElementString("name", ts.GetName());
								if (ts.IsDefault() ) xtw.WriteElementString("default", "" + ts.IsDefault());
								if (ts.GetImageName() != "") xtw.WriteElementString("imagename", "" + ts.GetImageName());
								if (ts.GetEventHolderId() != "") xtw.WriteElementString("eventid", "" + ts.GetEventHolderId());
								if (ts.GetEventHolderEnterId() != "") xtw.WriteElementString("eventidenter", "" + ts.GetEventHolderEnterId());
								if (ts.GetEventHolderExitId() != "") xtw.WriteElementString("eventidexit", "" + ts.GetEventHolderExitId());

								xtw.WriteEndElement();
							}
							xtw.WriteEndElement();
						}
						pb.SetState(tempstate, control);
						
						// Location is written as x,y,width,height from the button's current scaled
						// position and size.
						xtw.WriteElementString("location", ""+pb.p.X + "," + pb.p.Y + "," + pb.width + "," + pb.height);
						if (pb.id != "")
						{
							xtw.WriteElementString("id", pb.id);
						}
						xtw.WriteElementString("navitem", "" + pb.navitem);
						if(pb.showhidebuttons != "")
						{
							xtw.WriteElementString("showhide", pb.showhidebuttons);
						}
						if (pb.multibutton)
						{
							xtw.WriteElementString("multi", "" + pb.multibutton);
						}
						if (pb.scroll != "false")
						{
							xtw.WriteElementString("scrolltext", pb.scroll);
						}
						if(pb.hashcode !="")
						{
						    xtw.WriteElementString("hashcode", pb.hashcode);
						}
						if (pb.text != "")
						{
							xtw.WriteElementString("text", pb.text);
						}

						// A resource font writes its path, and the font then writes its own
						// details, told whether this is a ppc form.
						if (pb.font != null)
						{
							if (pb.font.resourceName != "")
							{
								xtw.WriteElementString("fontresource", pb.font.GetPath());
							}
							Boolean ppcForm=false;
							// This ppc test ignores case, while loading and scaling check for
							// lowercase ppc.
							if (form.formName.ToUpper().StartsWith("PPC")) ppcForm = true;
							pb.font.ToXml(xtw, control,ppcForm,false);
						}
						// eventcode is written only when the button has no resolved event.
						if (pb.eventHolder == null)//just do the default state
						{
							if (pb.eventcode != -1)
							{
								xtw.WriteElementString("eventcode", "" + pb.eventcode);
							}
						}
						if (pb.type != "")
						{
							xtw.WriteElementString("type", pb.type);
							if (pb.type == "epg" && pb.epg!=null)
							{
								// EPG settings are written back under the same names the loader
								// reads.
								xtw.WriteElementString("epgchannels", pb.epg.GetNumChannels());
								xtw.WriteElementString("epghours", pb.epg.GetNumHours());
								xtw.WriteElementString("epgtimecolor", pb.epg.GetTimeColorHex());
								xtw.WriteElementString("epgchannelcolor",pb.epg.GetChannelColorHex());
								xtw.WriteElementString("epgtimeformat", pb.epg.GetTimeFormat());
							}
							else if (pb.type == "category")
							{
								if (pb.category != null)
								{
                                    // The database name comes from the category's root object when
                                    // it has one, and otherwise from the name stored on the
                                    // button.
                                    if (pb.category.rootObject != null) xtw.WriteElementString("database", pb.category.rootObject.dbname);
                                    else xtw.WriteElementString("database", pb.databaseName);
									xtw.WriteElementString("display", pb.category.display);
									xtw.WriteElementString("details", pb.category.globalDetailScreen);
									xtw.WriteElementString("ratio", pb.category.GetRatioString());
									xtw.WriteElementString("columns", "" + pb.category.numCol);
									xtw.WriteElementString("layout", pb.category.layout);
									xtw.WriteElementString("scroll", pb.category.scroll);

									xtw.WriteElementString("rows", "" + pb.category.numberOfRows);
									xtw.WriteElementString("spacing", "" + pb.category.GetSpacingPer());

									xtw.WriteElementString("nocover", pb.category.nocover.setting);
									xtw.WriteElementString("toplayer", pb.category.toplayer.setting);
									xtw.WriteElementString("backlayer", pb.category.backlayer.setting);
									xtw.WriteElementString("backlayerfolder", pb.category.backlayerfolder.setting);
									xtw.WriteElementString("selected", pb.category.selected.setting);
									xtw.WriteElementString("unselected", pb.category.unselected.setting);																
									xtw.WriteElementString("selectedabove", pb.category.selectedAbove.setting);
									xtw.WriteElementString("unselectedabove", pb.category.unselectedAbove.setting);
									xtw.WriteElementString("playinghighlight", pb.category.playinghighlight.setting);
									xtw.WriteElementString("playingicon", pb.category.playingicon.setting);
									xtw.WriteElementString("inlisticon", pb.category.inlisticon.setting);
									xtw.WriteElementString("notinlisticon", pb.category.notinlisticon.setting);
									xtw.WriteElementString("online", pb.category.online.setting);
									xtw.WriteElementString("offline", pb.category.offline.setting);
                                    if (pb.category.eventHolderSelection != null)
                                    {
                                        xtw.WriteElementString("cateventidselect", pb.category.eventHolderSelection.GetEventId());
                                    }
                                    else if (pb.category.eventIDHolderSelection != "")
                                    {
                                        xtw.WriteElementString("cateventidselect", pb.category.eventIDHolderSelection);
                                    }
								}
							}
						}
						if (pb.hidden)
						{
							xtw.WriteElementString("hidden", "true");																
						}
						// A named sound resource is written by name, and an unnamed sound writes
						// its click and enter entries.
						if (pb.sound != null)
						{
							if (pb.sound.name == "")
							{								
								if (pb.sound.click != "") xtw.WriteElementString("sound", pb.sound.click);
								if (pb.sound.enter != "") xtw.WriteElementString("soundenter", pb.sound.enter);
							}
							else
							{
								xtw.WriteElementString("soundresource", pb.sound.name);
							}
						}	
						if (pb.defaultNav)
						{
							xtw.WriteElementString("defaultnav", "" + pb.defaultNav);
						}
						if (pb.navigationUp != "")
						{
							xtw.WriteElementString("navup", pb.navigationUp);
						}
						if (pb.navigationDown != "")
						{
							xtw.WriteElementString("navdown", pb.navigationDown);
						}
						if (pb.navigationLeft != "")
						{
							xtw.WriteElementString("navleft", pb.navigationLeft);
						}
						if (pb.navigationRight != "")
						{
							xtw.WriteElementString("navright", pb.navigationRight);
						}
						// keepaspectratio is always written, so on reload the explicit value wins
						// over the shape-based default.
						xtw.WriteElementString("keepaspectratio", "" + pb.keepaspectratio);
						xtw.WriteEndElement();
					}
				}
				xtw.WriteEndElement();
				xtw.WriteEndDocument();
				xtw.Close();
			}

			}
			finally
			{
			if (control.maincontrol != null)
				System.Threading.Monitor.Exit(control.maincontrol.readskins);
			else
				System.Threading.Monitor.Exit(control.readskins);
			}
        }

    }
}
