using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Runtime.Remoting;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design;
using System.Globalization;
namespace rentevex
{
	/// <summary>
	/// One browsable view: a root object, the object whose children are currently listed, the
	/// selected child, the page shown and the drawing settings for each box.
	/// </summary>
	public class Category
	{
		/// <summary>
		/// Lock guarding enterAreas and the highlight fields; DrawCurrentState, SetGroupRectangle,
		/// SetExitRectangle, SetNewSelection and LoadSurroundingCovers enter it, while MouseMoved
		/// only tries it so pointer handling skips rather than waits while a draw is running.
		/// </summary>
		public object statekey=new object();
		/// <summary>
		/// Scale factor for the selected entry in "menu" layouts: 1.2 grows the selected box by 0.2
		/// × boxHeight and pushes later rows down by that amount.
		/// </summary>
		public float boxzoom=1.2f;
		public object addinggroupcover=new object();
		/// <summary>
		/// Taken with TryEnter by PreLoad and PreLoadAllCovers, so a second preload request made
		/// while one is being started is simply skipped.
		/// </summary>
		public object preloadobj=new object();
		/// <summary>
		/// Cover window of the most recently drawn box; background preloading renders covers at
		/// this size so that the width/height match in GetGroupCoverImage hits when the page is
		/// painted.
		/// </summary>
		public Rectangle preloadrect=Rectangle.Empty;
		/// <summary>
		/// Set true by NextPage and GotoPage and false by PrevPage, then passed to
		/// LoadSurroundingCovers by the loader thread.
		/// </summary>
		public bool lastdirectionright=true;
		/// <summary>
		/// Horizontal pixels left over after fitting numCol boxes and their spacers; half of it
		/// becomes the left margin that centres the grid. leftover2 is the vertical equivalent.
		/// </summary>
		int leftover=0;
		int leftover2=0;

		public bool drawthemefont=false;
		public string filtervalue="";

		public CategoryObject spiderselection=null;
		/// <summary>
		/// Text template handed to CategoryObject.GetDisplay for each box; %position% is first
		/// replaced by the item's 1-based index in the whole list.
		/// </summary>
		public string display="%display%";
		public string layout="default";
		/// <summary>
		/// Navigation mode read by MoveGroupSelection: "Left Right" and "Left Right Move" page
		/// sideways, "Snake" walks linearly across pages, and values starting with "Up Down" page
		/// vertically; any other value makes edge moves report failure.
		/// </summary>
		public string scroll="Left Right";

		/// <summary>
		/// Event run by SetSelectedObject each time the selection actually changes.
		/// </summary>
		public Event eventHolderSelection=null;
		public string eventIDHolderSelection="";

		/// <summary>
		/// Search text built up by AddToInput and matched by GotoPageDisplayStartsWith.
		/// </summary>
		public string input="";
		Control control=null;
		/// <summary>
		/// One MouseArea per box on the current page, in row-major order, each carrying its
		/// CategoryObject; cleared and refilled by every DrawCurrentState call.
		/// </summary>
		public ArrayList enterAreas=new ArrayList();
		/// <summary>
		/// Large image of the selected object used by DrawSelectedCover; it starts with no object
		/// so the first draw loads an image.
		/// </summary>
		public ImageArea selectedObjectCover=new ImageArea(null,Rectangle.Empty,"");
		public ImageArea selectedStillCover=null;
		/// <summary>
		/// Cover cache of ImageArea entries, looked up by object plus size in GetGroupCoverImage or
		/// by file name plus rectangle in GetGroupCoverImageExtra.
		/// </summary>
		private ArrayList groupCovers=new ArrayList();
		/// <summary>
		/// Position of the highlighted box within enterAreas on the current page; PrevItem and
		/// NextItem set it to -1 briefly before SetSelectedObject recomputes it.
		/// </summary>
		private int groupIndex=0;
		public ArrayList history=new ArrayList();//list of History
		private CategoryObject selectedObject=null;
		public CategoryObject currentObject=null;
		public CategoryObject rootObject=null;
		public PicButton picButton=null;
		public string name="";
		public string type="";
		/// <summary>
		/// Box height divided by box width, derived by SetRatio; boxHeight is boxSize × ratio, so
		/// "2:3" gives 1.5 and a 100 px wide box becomes 150 px high.
		/// </summary>
		private double ratio=1;
		private string ratioString="1:1";
		public string globalDetailScreen="";
		public string dbname="";
		public int currentpage=1;
		public int totalPages=0;
		public int numCol=4;
		/// <summary>
		/// Fixed row count for "nocover" and "menu" layouts; 0 lets pictureBoxSizeChange derive the
		/// row count from the measured text height.
		/// </summary>
		public int numberOfRows=0;
		private int numRow=4;
		/// <summary>
		/// Column count the boxes were last sized for; starting at -1 makes the first
		/// DrawCurrentState call changeNumOfBoxes.
		/// </summary>
		private int currentNumberOfColums=-1;
		/// <summary>
		/// Pixel gap between boxes, also copied into padding by changeNumOfBoxes; SetSpacing
		/// recomputes it from a percentage of screen height.
		/// </summary>
		private int spacer=30;
		private double perspacing=2;
		/// <summary>
		/// Pixel gap between a cover and the text band next to it.
		/// </summary>
		private int linespacer=5;
		/// <summary>
		/// Height in pixels of the text band, measured by SetTextSpacer; zero for "default"
		/// layouts, whose measured value is kept in defaulttextspacer instead.
		/// </summary>
		int textspacer=0;
		int defaulttextspacer=0;
		private int boxSize=100;
		private int boxHeight=100;
		private int padding=5;
		public bool moveOut=false;
		public MouseArea groupRectangle=null;
		public MouseArea groupRectangleExit=null;
		Thread coverLoader=null;
		public object drawingKey=new object();
		public DisplaySetting nocover=null;
		public DisplaySetting toplayer=null;
		public DisplaySetting backlayer=null;
		public DisplaySetting backlayerfolder=null;
		public DisplaySetting selected=null;
		public DisplaySetting unselected=null;
		public DisplaySetting selectedAbove=null;
		public DisplaySetting unselectedAbove=null;
		public DisplaySetting playinghighlight=null;
		public DisplaySetting playingicon=null;
		public DisplaySetting inlisticon=null;
		public DisplaySetting notinlisticon=null;
		public DisplaySetting online=null;
		public DisplaySetting offline=null;
		/// <summary>
		/// Rebuilds enterAreas without painting, then finds the selected object's box again so
		/// groupIndex and both highlight rectangles match the new positions.
		/// </summary>
		public void UpdatePosition()
		{
			DrawCurrentState(null,control);
			UpdateEnterExitRectangle();
		}
		public int rectpad=0;
		public int scrollpage=0;
		/// <summary>
		/// rectpad ends up as the largest background-outline size among the fonts of the nine
		/// listed settings; MouseMoved inflates its repaint region by twice this value so outlines
		/// that reach past a box are repainted. Settings whose font throws are ignored.
		/// </summary>
		public void SetRectPad()
		{
			rectpad=0;
			ArrayList al=new ArrayList();
			al.Add(nocover.picbutton);
			al.Add(toplayer.picbutton);
			al.Add(backlayer.picbutton);
			al.Add(backlayerfolder.picbutton);
			al.Add(selected.picbutton);
			al.Add(unselected.picbutton);
			al.Add(selectedAbove.picbutton);
			al.Add(unselectedAbove.picbutton);
			al.Add(playinghighlight.picbutton);
			for(int i=0;i<al.Count;i++)
			{
				PicButton pb=(PicButton) al[i];
				if(pb!=null)
				{
					try
					{
						if(pb!=null && pb.font!=null)
							SetPad(pb.font.GetBackgroundOutlineSizeTheme());
					}
					catch
					{
					}
				}
			}

		}
		private void SetPad(int val)
		{
			if(val>rectpad)
				rectpad=val;
		}
		/// <summary>
		/// percent is a share of screen height: 2 on a 1080 px screen gives 0.02 × 1080 = 21.6,
		/// truncated to a 21 px spacer.
		/// </summary>
		public void SetSpacing(double percent)
		{
			perspacing=percent;
			float per=(float) percent/100f;
			spacer=(int) (control.screenRect.Height*per);
		}
		public double GetSpacingPer()
		{
			return perspacing;
		}
		/// <summary>
		/// Loads and caches a plain image file scaled to rect, sharing the groupCovers cache with
		/// the box covers.
		/// </summary>
		public Image GetExtraImage(Rectangle rect,string filename)
		{
			Image image=null;
			image=GetGroupCoverImageExtra(rect,filename,control);
			return image;
		}
		public void DeleteDisplayCache()
		{
			nocover.DeleteCache();
			toplayer.DeleteCache();
			backlayer.DeleteCache();
			backlayerfolder.DeleteCache();
			selected.DeleteCache();
			unselected.DeleteCache();
			selectedAbove.DeleteCache();
			unselectedAbove.DeleteCache();
			playinghighlight.DeleteCache();
			playingicon.DeleteCache();
			inlisticon.DeleteCache();
			notinlisticon.DeleteCache();
			online.DeleteCache();
			offline.DeleteCache();
		}
		public void SetLegacy()
		{
		}

		/// <summary>
		/// Every DisplaySetting is created from the control parameter before the field is stored.
		/// Only "fileExplorer" and "custom" types get a root object here; any other type leaves
		/// rootObject and currentObject null until SetDB provides one.
		/// </summary>
		public Category(string name,string type,Control control)
		{
			
			nocover=new DisplaySetting(control);
			toplayer=new DisplaySetting(control);
			backlayer=new DisplaySetting(control);
			backlayerfolder=new DisplaySetting(control);
			selected=new DisplaySetting(control);
			unselected=new DisplaySetting(control);
			selectedAbove=new DisplaySetting(control);
			unselectedAbove=new DisplaySetting(control);
			playinghighlight=new DisplaySetting(control);
			playingicon=new DisplaySetting(control);
			inlisticon=new DisplaySetting(control);
			notinlisticon=new DisplaySetting(control);
			online=new DisplaySetting(control);
			offline=new DisplaySetting(control);
			this.control=control;
			this.name=name;
			this.type=type;
			if(type=="fileExplorer")
			{
				rootObject=new CategoryObject(name,true);
				rootObject.CreateFileExplorerObjects(name);
				currentObject=rootObject;
			}
			else if(type=="custom")
			{
				rootObject=new CategoryObject(name,true);
				currentObject=rootObject;
			}
		}
		/// <summary>
		/// Rebuilds the child list from the root's parameter and stamps invalCatAt with the current
		/// time.
		/// </summary>
		private void PreLoadFileObjects()
		{
			if(rootObject!=null)
			{
				rootObject.CreateFileExplorerObjects(rootObject.parameter);
				control.invalCatAt=DateTime.Now;
			}
		}

		public void ResetNoCoverStream()
		{
			ResetNoCover(rootObject);
		}
		/// <summary>
		/// Depth-first walk of the whole tree that reloads the stream of every object flagged
		/// fakecover; the starting object must not be null, so ResetNoCoverStream needs rootObject
		/// set.
		/// </summary>
		private void ResetNoCover(CategoryObject co)
		{
			if(co.fakecover)
			{
				co.ReloadStream(control,this);
			}
			for(int i=0;i<co.categoryObjects.Count;i++)
			{
				CategoryObject child=(CategoryObject) co.categoryObjects[i];
				ResetNoCover(child);
			}
		}
		public string GetRatioString()
		{
			return ratioString;
		}

		/// <summary>
		/// Re-sizing through pictureBoxSizeChange also discards every cached cover, since box
		/// dimensions may change; picButton must already be assigned.
		/// </summary>
		public void SetLayout(string layout)
		{
			this.layout=layout;
			pictureBoxSizeChange(picButton);
		
			control.currentForm.Invalidate();
		}
		/// <summary>
		/// The same History instance is added to every category with this name, so GoBack can later
		/// remove that exact entry from each of them.
		/// </summary>
		public void AddToHistory(History h)
		{
			history.Add(h);
			ArrayList cateories=control.GetCategoriesByName(name);
			for(int i=0;i<cateories.Count;i++)
			{
				Category c=(Category) cateories[i];
				if(c!=this)
				{
					c.history.Add(h);
				}
			}
			
		}
		/// <summary>
		/// A layout of the form "&lt;type&gt; &lt;n&gt;" asks for n text lines, e.g. "bottom 3"
		/// gives 3; a second word that is not a number gives 0, and any layout starting with
		/// "default" is forced to 2.
		/// </summary>
		private int GetLayoutLines()
		{
			int lines=0;
			string[] split=layout.Split(new char[]{' '});
			if(split.Length==2)
			{
				try
				{
					lines=int.Parse(split[1]);
				}
				catch(Exception){}
			}
			if(layout.StartsWith("default"))
				lines=2;
			return lines;
		}
		/// <summary>
		/// The index is stepped back after each removal because Remove shifts the later entries
		/// down one place.
		/// </summary>
		public void RemoveEnterArea(CategoryObject co)
		{
			for(int i=0;i<enterAreas.Count;i++)
			{
				MouseArea ma=(MouseArea) enterAreas[i];
				if(ma.catObject==co)
				{
					enterAreas.Remove(ma);
					i--;
				}
			}
		}
		/// <summary>
		/// Only a layout of exactly two words yields its first word; "bottom 2" gives "bottom",
		/// while "nocover side left" (three words) falls back to "default".
		/// </summary>
		private string GetLayoutType()
		{
			string type="default";
			string[] split=layout.Split(new char[]{' '});
			if(split.Length==2)
			{
				type=split[0];
			}
			return type;
		}
		/// <summary>
		/// Other categories with the same name get the new current object and are Reset. In mimic
		/// mode, the client's main-control categories whose dbname equals this dbname with "ppc"
		/// removed (e.g. "ppcmusic" to "music") get it too, without a Reset.
		/// </summary>
		public void SetCurrentObject(CategoryObject co)
		{
			currentObject=co;
			SetOtherCategories();

			if(control.mimic)
			{
				if(control.clientState!=null)
				{
					string pdbname=dbname;
					if(pdbname.StartsWith("ppc"))
						pdbname=pdbname.Replace("ppc","");
					if(pdbname!="")
					{
						for(int i=0;i<control.clientState.maincontrol.categories.Count;i++)
						{
							Category ca=(Category) control.clientState.maincontrol.categories[i];
							if(ca!=this)
							{
								if(pdbname==ca.dbname)
								{
									ca.currentObject=currentObject;
								}
							}
						}
						control.clientState.maincontrol.currentForm.Invalidate();
					}
				}
			}

			
		}
		public void RefreshNonthreaded()
		{
			RefreshDB();
		}
		/// <summary>
		/// RefreshDB runs on a new thread; the cover cache is cleared under drawingKey so a paint
		/// in progress does not draw images as they are disposed.
		/// </summary>
		public void Refresh()
		{
			Thread t=new Thread(new ThreadStart(RefreshDB));
			t.Start();
		}
		void RefreshDB()
		{
			control.RefreshDB(rootObject);

			lock(drawingKey)
				ClearGroupCovers();
		}
		/// <summary>
		/// Reset is skipped while picButton is null because it recomputes the layout, which reads
		/// picButton's rectangle.
		/// </summary>
		public void SetDB(CategoryObject co)
		{
			if(co!=null)
			{
				dbname=co.dbname;
			}
			rootObject=co;
			currentObject=co;
			selectedObject=null;
			if(picButton!=null)
				Reset();
			SetDetailsCategory();
		}
		public string CurrentPosition()
		{
			if(rootObject!=null)
				return rootObject.CurrentPosition(selectedObject);
			else
				return "";
		}
		/// <summary>
		/// Gives the selected object's index among the root's direct children as text, "0" if it is
		/// not a direct child, and "" when there is no root or no selection.
		/// </summary>
		public string CurrentPositionIndex()
		{
			string currentposition="";
			if(rootObject!=null && selectedObject!=null)
			{
				int index=rootObject.categoryObjects.IndexOf(selectedObject);
				if(index!=-1)
					currentposition+=index;
				else
					currentposition="0";
			}
			return currentposition;
		}
		/// <summary>
		/// Replaces the playlist with the tracks of every child of the current view, in list order,
		/// and starts playback.
		/// </summary>
		public void PlayAll(Control c)
		{
			c.playList.clearPlaylist();
			for(int i=0;i<this.currentObject.categoryObjects.Count;i++)
			{
				CategoryObject ca=(CategoryObject) currentObject.categoryObjects[i];
				c.playList.AddAlbumTracks(ca);
			}
			c.playList.play();
		}
		public void QueueAll(Control c)
		{
			for(int i=0;i<this.currentObject.categoryObjects.Count;i++)
			{
				CategoryObject ca=(CategoryObject) currentObject.categoryObjects[i];
				c.playList.AddAlbumTracks(ca);
			}
		}
		public void Play(Control c)
		{
			CategoryObject.PlayAlbum(c,this.selectedObject);
		}
		public void Add(Control c)
		{
			CategoryObject.AddAlbum(c,this.selectedObject);
		}
		/// <summary>
		/// Depth-first, pre-order search returning the first descendant whose parameter contains
		/// the search text, compared case-insensitively under the current culture; "abc" matches a
		/// parameter "xABCy". Returns null when nothing matches or cato is null.
		/// </summary>
		public static CategoryObject GetCategoryObjectByParameter(string parameter,CategoryObject cato,bool partialmatch)
		{
			CategoryObject resultregular=null;
			if(cato!=null)
			{
				for(int i=0;i<cato.categoryObjects.Count;i++)
				{
					CategoryObject sub=(CategoryObject) cato.categoryObjects[i];
					int index=CultureInfo.CurrentCulture.CompareInfo.IndexOf(sub.parameter, parameter, CompareOptions.IgnoreCase);
					if(index!=-1)
					{
						resultregular=sub;
						break;
					}
					if(resultregular==null)
					{
						if(sub.categoryObjects.Count>0)
						{
							resultregular=GetCategoryObjectByParameter(parameter,sub,partialmatch);
							if(resultregular!=null)
							{
								break;
							}
						}
					}
					
				}
			}
			return resultregular;						
		}
		/// <summary>
		/// Same pre-order search but comparing cached hash codes; each object's hash is computed on
		/// first visit and stored, and a hash of 0 never counts as a match.
		/// </summary>
		public static CategoryObject GetCategoryObjectByParameterHash(int parameterhash,CategoryObject cato)
		{
			CategoryObject resultHash=null;
			if(cato!=null)
			{
				for(int i=0;i<cato.categoryObjects.Count;i++)
				{
					CategoryObject sub=(CategoryObject) cato.categoryObjects[i];
					if(sub.hashcode==0)
						sub.hashcode=sub.parameter.GetHashCode();
					if(sub.hashcode==parameterhash && sub.hashcode!=0)
					{
						resultHash=sub;
						break;
					}					
					if(resultHash==null)
					{
						if(sub.categoryObjects.Count>0)
						{
							resultHash=GetCategoryObjectByParameterHash(parameterhash,sub);
							if(resultHash!=null)
							{
								break;
							}
						}
					}
				}
			}
			return resultHash;						
		}

		/// <summary>
		/// Page number for the matching track is ceil((i+1)/boxes per page): with 4 boxes on the
		/// page and i=9, 10/4=2 remainder 2 gives page 3. The page is only applied when it does not
		/// exceed totalPages, and nothing happens while enterAreas is empty.
		/// </summary>
		public void SetPlaylistPage(string filename)
		{
			for(int i=0;i<this.rootObject.categoryObjects.Count;i++)
			{
				CategoryObject co=(CategoryObject) this.rootObject.categoryObjects[i];
				if(co.type=="track")
				{
					if(co.parameter==filename)
					{
						int entercount=enterAreas.Count;
						if(entercount>0)
						{
							int page=(i+1)/entercount;
							if((i+1)%entercount!=0)
								page++;

							if(page<=totalPages)
								currentpage=page;
						}
					}
				}
			}
		}
		/// <summary>
		/// A filename that belongs to a track inside a child selects that child (via SetSelected);
		/// a track that is itself a direct child is selected directly. Afterwards the grid is
		/// rebuilt for the new page and the box at groupIndex is re-selected and highlighted.
		/// </summary>
		public void SetAlbumTrackSelection(string filename)
		{
			for(int i=0;i<this.rootObject.categoryObjects.Count;i++)
			{
				CategoryObject co=(CategoryObject) this.rootObject.categoryObjects[i];
				SetSelected(co,filename);
				if(co.type=="track")
				{
					if(co.parameter==filename)
					{
						this.SetSelectedObject(co);
						this.SetDetailsCategory();
					}
				}
				
			}
			ResetState();
			SetNewSelection();
			SetExitRectangle();
		}
		/// <summary>
		/// Recurses through non-track children; whenever a track child's parameter equals filename,
		/// the object holding that track becomes the selection.
		/// </summary>
		private void SetSelected(CategoryObject co,string filename)
		{
			for(int k=0;k<co.categoryObjects.Count;k++)
			{
				CategoryObject sub=(CategoryObject) co.categoryObjects[k];
				if(sub.type=="track")
				{
					if(sub.parameter==filename)
					{	
						this.SetSelectedObject(co);
						this.SetDetailsCategory();
					}
				}
				else
				{
					SetSelected(sub,filename);
				}
			}
		}
		/// <summary>
		/// Ids are separated by ':'; ids starting with "pop-" are looked up as an empty id unless
		/// popuphelp is on, so "play:pop-info" only affects the info button when popup help is
		/// enabled.
		/// </summary>
		public void ShowHideFunction(string showhidebuttons,bool hide)
		{
			if(showhidebuttons!="")
			{
				string[] buttons=showhidebuttons.Split(new char[]{':'});
				for(int i=0;i<buttons.Length;i++)
				{
					string s=buttons[i];
					if(s.StartsWith("pop-") && !control.xlobbyobj.popuphelp)
						s="";
					PicButton pb=control.currentForm.getPicButtonById(s);	
					if(pb!=null)
					{
						pb.hidden=hide;
					}
				}				
			}
		}
		/// <summary>
		/// Runs only when the selection really changes. The old object's buttons are hidden and the
		/// new object's shown, then page, details and peers are updated. Peers are updated through
		/// SetSelectedObjectAndAdjust, which does not propagate again, so categories pointing at
		/// each other cannot loop.
		/// </summary>
		public void SetSelectedObject(CategoryObject co)
		{
			if(selectedObject!=co)
			{
				if(selectedObject!=null)
					this.ShowHideFunction(selectedObject.showhide,true);
				if(co!=null)
					this.ShowHideFunction(co.showhide,false);

				selectedObject = co;

				SetProperPage();
				SetDetailsCategory();

				int i=0;
				Category ca;
				for(i=0;i<control.categories.Count;i++)
				{
					ca=(Category) control.categories[i];
					if(ca!=this)
					{
						// Only peers that share both dbname and the very same root object follow
						// this selection.
						if(dbname==ca.dbname)
							if(ca.rootObject==rootObject)
								ca.SetSelectedObjectAndAdjust(co);

					}
				}
				if(control.mimic)
				{
					if(control.clientState!=null)
					{
						string pdbname=dbname;
						if(pdbname.StartsWith("ppc"))
							pdbname=pdbname.Replace("ppc","");
						if(pdbname!="")
						{
							for(i=0;i<control.clientState.maincontrol.categories.Count;i++)
							{
								ca=(Category) control.clientState.maincontrol.categories[i];
								if(ca!=this)
								{
									if(pdbname==ca.dbname)
									{
										ca.SetSelectedObjectAndAdjust(co);
										ca.SetDetailsCategory();

									}
								}
							}
							control.clientState.maincontrol.currentForm.Invalidate();
						}
					}
				}
				// invalidate is cleared before running; a control with a client state runs the
				// event with one argument, otherwise with the extra true argument.
				if(eventHolderSelection!=null)
				{
					eventHolderSelection.invalidate=false;
					if(control.clientState!=null)
						eventHolderSelection.Run(control);
					else
						eventHolderSelection.Run(control,true);

				}
			}
		}
		/// <summary>
		/// Sets selection and page without peer propagation, button toggling or events; the
		/// highlight rectangle is cleared so the next SetGroupRectangle or draw re-establishes it.
		/// </summary>
		public void SetSelectedObjectAndAdjust(CategoryObject co)
		{
			selectedObject=co;
			SetProperPage();
			groupRectangle=null;
		}
		/// <summary>
		/// With 4 columns × 3 rows (12 per page) and the selection at index 13, index+1=14 gives
		/// 14/12=1 remainder 2, so page 2; groupIndex becomes 13-12=1. enterAreas still describes
		/// the last-built page, so the exit rectangle is only updated when it has that many
		/// entries.
		/// </summary>
		private void SetProperPage()
		{
			if(currentObject!=null)
			{
				int ce=(numCol*numRow);
				int index=currentObject.categoryObjects.IndexOf(selectedObject);
				if(index!=-1)
				{
					index++;
					int pindex=index/ce;
					if(index%ce!=0)
						pindex++;
					
					this.currentpage=pindex;

					index--;
					this.groupIndex=index-(pindex-1)*ce;
					if(groupIndex<enterAreas.Count)
					{
						MouseArea rect=(MouseArea) enterAreas[groupIndex];
						groupRectangleExit=rect;
					}
				}
			}
		}
		public CategoryObject GetSelectedObject()
		{
			return selectedObject;
		}

		/// <summary>
		/// Requires a selected object. Keeps selectedStillCover tied to the selection: it is loaded
		/// when missing, reloaded after disposing the old image when the selection changed, and its
		/// image disposed when the selection has no stills.
		/// </summary>
		public void UpdateStill(Rectangle rect)
		{
			if(GetSelectedObject().HasStills())
			{
				if(selectedStillCover==null)
				{
					selectedStillCover=GetSelectedObject().GetStillCoverImageArea(rect,false,control);
					selectedStillCover.categoryObject=GetSelectedObject();
				}
				if(selectedStillCover!=null && selectedStillCover.categoryObject==GetSelectedObject())
				{
					//do nothing
				}
				else
				{
					if(selectedStillCover.image!=null)
					{
						selectedStillCover.image.Dispose();
						selectedStillCover.image=null;
					}
					selectedStillCover=GetSelectedObject().GetStillCoverImageArea(rect,false,control);
					selectedStillCover.categoryObject=GetSelectedObject();
				}
			}
			else
			{
				if(selectedStillCover!=null)
				{
					if(selectedStillCover.image!=null)
					{
						selectedStillCover.image.Dispose();
						selectedStillCover.image=null;
					}
				}
			}
		}
		/// <summary>
		/// Under control.paintKey, always disposes the current still image and requests a fresh one
		/// for the selection, so paint code holding that lock never sees a half-replaced image.
		/// </summary>
		public void RandomStill(Rectangle rect)
		{
			Monitor.Enter(control.paintKey);

			if(selectedStillCover!=null)
			{
				if(selectedStillCover.image!=null)
				{
					selectedStillCover.image.Dispose();
					selectedStillCover.image=null;
				}
			}
			if(GetSelectedObject()!=null && GetSelectedObject().HasStills())
			{
				selectedStillCover=GetSelectedObject().GetStillCoverImageArea(rect,false,control);
				if(selectedStillCover!=null)
					selectedStillCover.categoryObject=GetSelectedObject();
			}
			Monitor.Exit(control.paintKey);
		}
		/// <summary>
		/// Peers with the same name, and in mimic client mode also those on maincontrol, are
		/// pointed at this view's current object and Reset to page 1 with their first item
		/// selected.
		/// </summary>
		public void SetOtherCategories()
		{
			ArrayList cateories=control.GetCategoriesByName(name);
			for(int i=0;i<cateories.Count;i++)
			{
				Category c=(Category) cateories[i];
				if(c!=this)
				{
					c.currentObject=currentObject;
					c.Reset();
				}
			}
			if(control.mimic && control.clientmode)
			{
				cateories=control.maincontrol.GetCategoriesByName(name);
				for(int i=0;i<cateories.Count;i++)
				{
					Category c=(Category) cateories[i];
					if(c!=this)
					{
						c.currentObject=currentObject;
						c.Reset();
					}
				}
			}
		}

		

		public void UpdateStatus()
		{
			if(this.rootObject!=null)
				this.UpdateStatus(this.rootObject.categoryObjects);
		}
		/// <summary>
		/// Walks the whole tree and marks each object offline when no file exists at its parameter;
		/// the online/offline overlays in DrawCurrentState use this flag.
		/// </summary>
		private void UpdateStatus(ArrayList categoryObjects)
		{
			for(int i=0;i<categoryObjects.Count;i++)
			{
				CategoryObject co=(CategoryObject) categoryObjects[i];
				if(File.Exists(co.parameter))
					co.offline=false;
				else
					co.offline=true;
				UpdateStatus(co.categoryObjects);
			}
		}


		/// <summary>
		/// With a selection and a valid groupIndex the box at that index becomes the highlight; an
		/// out-of-range index makes it scan enterAreas for the selected object to recover
		/// groupIndex.
		/// </summary>
		public void SetGroupRectangle()
		{

			Monitor.Enter(statekey);
			if(selectedObject!=null)
			{
				if(groupIndex>=0 && groupIndex<enterAreas.Count)
				{
					MouseArea rect=(MouseArea) enterAreas[groupIndex];
					groupRectangle=rect;
				}
				else
				{
					for(int j=0;j<enterAreas.Count;j++)
					{
						MouseArea rect=(MouseArea) enterAreas[j];
						if(selectedObject==rect.catObject)
						{
							groupIndex=j;
							groupRectangle=rect;
						}
						else
							groupRectangle=null;
					}
				}
			}
			else
			{
				if(enterAreas.Count>0 && groupIndex<enterAreas.Count)
				{
					MouseArea rect=(MouseArea) enterAreas[groupIndex];
					groupRectangle=rect;
				}
			}
			Monitor.Exit(statekey);
		}
		public override string ToString()
		{
			return name;
		}
		public void ExecuteCurrentSelection(Control c)
		{
			if(selectedObject!=null)
			{
				selectedObject.Execute(this,c);
			}
		}
		/// <summary>
		/// Selects the object in the box at groupIndex, or the first box when groupIndex is out of
		/// range; does nothing on an empty page.
		/// </summary>
		public void SetTopSelectedObject()
		{
			if(groupIndex>=0 && groupIndex<enterAreas.Count)
			{
				MouseArea rect=(MouseArea) enterAreas[groupIndex];
				SetSelectedObject(rect.catObject);
			}
			else if(enterAreas.Count>0)
			{
				MouseArea rect=(MouseArea) enterAreas[0];
				SetSelectedObject(rect.catObject);
			}
		}
		/// <summary>
		/// A move that cannot happen inside this grid sets moveOut; the flag is not cleared here.
		/// </summary>
		public void Move(string direction)
		{
			bool moved=MoveGroupSelection(direction);
			if(!moved)
				moveOut=true;
		}
		/// <summary>
		/// Pops the newest History entry and applies it to every category with this name, including
		/// this one; then page and selection are restored and the grid rebuilt before searching it
		/// for the selection's box, because groupIndex must refer to the restored page.
		/// </summary>
		public void GoBack()
		{
			int count=history.Count-1;
			if(!(count<0))
			{
				History myhistory=(History) history[count];
				history.Remove(myhistory);

				//set all xlobbys' to this state
				ArrayList cateories=control.GetCategoriesByName(name);
				for(int i=0;i<cateories.Count;i++)
				{
					Category c=(Category) cateories[i];
					c.currentObject=myhistory.cob;
					c.history.Remove(myhistory);
				}
					currentpage=myhistory.page;
					SetSelectedObject(myhistory.selected);
					ResetState();
					for(int i=0;i<enterAreas.Count;i++)
					{
					
						MouseArea pb=(MouseArea) enterAreas[i];
						if(pb.catObject==selectedObject)
						{
							groupIndex=i;
							this.groupRectangleExit=pb;
							if(groupRectangle!=null && groupRectangle.rect!=Rectangle.Empty)
								SetGroupRectangle();
						
							break;
						}
					}
				if(control.mimic)
				{
					if(control.clientState!=null)
					{
						for(int i=0;i<control.clientState.maincontrol.categories.Count;i++)
						{
							Category ca=(Category) control.clientState.maincontrol.categories[i];
							if(ca!=this)
							{
								if(name==ca.name)
								{
									ca.currentObject=myhistory.cob;
									ca.currentpage=myhistory.page;
									ca.ResetState();
									ca.SetSelectedObjectAndAdjust(myhistory.selected);
									ca.SetDetailsCategory();

								}
							}
						}
						control.clientState.maincontrol.currentForm.Invalidate();
					}
				}
			}
			
		}
		/// <summary>
		/// Steps back a page, wrapping from page 1 to the last page; with totalPages 0 the page
		/// stays 1. After a real change, covers are preloaded, the grid rebuilt and the box at
		/// groupIndex selected.
		/// </summary>
		public void PrevPage()
		{
			int cpage=currentpage;
			if(currentpage-1>0)
				currentpage--;
			else
			{
				currentpage=totalPages;
				if(totalPages==0)
					currentpage=1;
			}
			if(cpage!=currentpage)
			{
				this.lastdirectionright=false;
				PreLoadNew();
				ResetState();
				SetNewSelection();
				SetExitRectangle();
			}
		}
		/// <summary>
		/// Clamps groupIndex onto a shorter page: groupIndex 7 on a last page of 3 boxes becomes 2.
		/// An empty grid clears the exit rectangle; a negative groupIndex leaves it untouched.
		/// </summary>
		public void SetExitRectangle()
		{
			Monitor.Enter(statekey);
			
			if(groupIndex>enterAreas.Count-1 && enterAreas.Count>0 && groupIndex>=0)
			{
				this.groupIndex=enterAreas.Count-1;
				MouseArea pb=(MouseArea) enterAreas[this.groupIndex];
				this.groupRectangleExit=pb;
			}
			else if(enterAreas.Count==0)
			{
				this.groupRectangleExit=null;
			}
			else if(enterAreas.Count>0 && groupIndex<enterAreas.Count && groupIndex>=0)
			{
				MouseArea pb=(MouseArea) enterAreas[this.groupIndex];
				this.groupRectangleExit=pb;
			}
			Monitor.Exit(statekey);
		}
		/// <summary>
		/// Disposes every cached cover and reloads each one's source stream, then detaches the
		/// selected cover from its object so DrawSelectedCover reloads it. Callers should hold
		/// drawingKey so painting cannot use a disposed image.
		/// </summary>
		public void ClearGroupCovers()
		{
			for(int i=0;i<groupCovers.Count;i++)
			{
				ImageArea ia=(ImageArea) groupCovers[i];
				if(ia.image!=null)
				{
					ia.image.Dispose();
					ia.image=null;
				}
				if(ia.categoryObject!=null)
					ia.categoryObject.ReloadStream(control,this);
			}
			if(this.selectedObjectCover!=null)
			{
				if(selectedObjectCover.categoryObject!=null)
				{
					if(selectedObjectCover.image!=null)
						selectedObjectCover.image.Dispose();
					selectedObjectCover.categoryObject=null;
				}
			}
			groupCovers.Clear();
		}
		public void LoadHttpCovers()
		{
			Thread t=new Thread(new ThreadStart(LoadHttpCoverThread));
			t.Start();
		}
		public void LoadHttpCoverThread()
		{
			LoadHttpCovers(rootObject);
			DatabaseImport.CreateCollage(control,rootObject);
			control.currentForm.Invalidate();
		}
		/// <summary>
		/// Each web cover is reloaded, the selected-cover cache reset if it belongs to the
		/// selection, and the control's cached copies dropped so the new image is drawn; children
		/// are searched recursively.
		/// </summary>
		public void LoadHttpCovers(CategoryObject cato)
		{
			if(cato!=null)
			{
				for(int i=0;i<cato.categoryObjects.Count;i++)
				{
					CategoryObject s=(CategoryObject) cato.categoryObjects[i];
					if(s.coverArtFile.ToUpper().StartsWith("HTTP://"))
					{
						s.httpcoverload=true;
						s.ReloadStream(control,this);
						if(this.selectedObject==s)
						{
							selectedObjectCover=new ImageArea(null,Rectangle.Empty,"");
						}
						control.RemoveCategoryGroupCover(s,this);
						control.currentForm.Invalidate();
					}
					if(s.categoryObjects.Count>0)
					{
						LoadHttpCovers(s);
					}
				}
				control.currentForm.Invalidate();
			}
		}

		/// <summary>
		/// Advances a page, wrapping from the last page to 1; with totalPages 0 it stays on 1.
		/// Unlike PrevPage, the grid is rebuilt before covers are preloaded.
		/// </summary>
		public void NextPage()
		{
			int cpage=currentpage;
			if(currentpage+1>totalPages)
				currentpage=1;
			else
				currentpage++;
			if(cpage!=currentpage)
			{
				this.lastdirectionright=true;
				ResetState();
				PreLoadNew();
				SetNewSelection();
				SetExitRectangle();
			}

		}
		/// <summary>
		/// Pages outside 1..totalPages are ignored.
		/// </summary>
		public void GotoPage(int page)
		{
			if(page>0 && page<=totalPages)
			{
				int cpage=currentpage;
				currentpage=page;
				if(cpage!=currentpage)
				{
					this.lastdirectionright=true;
					ResetState();
					PreLoadNew();
					SetNewSelection();
					SetExitRectangle();
				}
			}
		}

		/// <summary>
		/// Selects and highlights the box at groupIndex, or the last box when the page is shorter
		/// than groupIndex; nothing happens on an empty page.
		/// </summary>
		public void SetNewSelection()
		{
			Monitor.Enter(statekey);
			if(groupIndex<enterAreas.Count)
			{
				MouseArea pb=(MouseArea) enterAreas[groupIndex];
				if(pb!=null)
				{
					SetSelectedObject(pb.catObject);
					groupRectangle=pb;
				}
			}
			else if(enterAreas.Count>0)
			{
				MouseArea pb=(MouseArea) enterAreas[enterAreas.Count-1];
                if (pb != null)
                {
                    SetSelectedObject(pb.catObject);
                    groupRectangle = pb;
                }
			}
			Monitor.Exit(statekey);
		}

		/// <summary>
		/// Rebuilds page count and enterAreas without painting; navigation relies on it before
		/// reading enterAreas.
		/// </summary>
		public void ResetState()
		{
			DrawCurrentState(null,control);
		}
		/// <summary>
		/// Moves the selection to the previous item of the whole current list, wrapping from first
		/// to last; does nothing if the selection is not in the list. SetSelectedObject moves page
		/// and groupIndex onto the new item.
		/// </summary>
		public void PrevItem()
		{
			for(int i=0;i<currentObject.categoryObjects.Count;i++)
			{
				CategoryObject co=(CategoryObject) currentObject.categoryObjects[i];
				if(co==selectedObject)
				{
					int newindex=i-1;
					if(newindex<0)
						newindex=currentObject.categoryObjects.Count-1;

					this.groupIndex=-1;
					ResetState();
					this.SetSelectedObject((CategoryObject) currentObject.categoryObjects[newindex]);
					SetGroupRectangle();
					SetExitRectangle();
					return;

				}
			}
		}
		/// <summary>
		/// Same as PrevItem but forward, wrapping from last to first.
		/// </summary>
		public void NextItem()
		{
			for(int i=0;i<currentObject.categoryObjects.Count;i++)
			{
				CategoryObject co=(CategoryObject) currentObject.categoryObjects[i];
				if(co==selectedObject)
				{
					int newindex=i+1;
					if(newindex>=currentObject.categoryObjects.Count)
						newindex=0;
					
					this.groupIndex=-1;
					ResetState();
					this.SetSelectedObject((CategoryObject) currentObject.categoryObjects[newindex]);

					SetGroupRectangle();
					SetExitRectangle();
					return;

				}
			}
		}
		/// <summary>
		/// After a deletion, prefers the item after the selection, then the one before it, then
		/// index 0; with three items and the last selected, index 1 is chosen, and a single item
		/// selects itself.
		/// </summary>
		public void GetNextLogicalItemAfterDelete()
		{
			for(int i=0;i<currentObject.categoryObjects.Count;i++)
			{
				CategoryObject co=(CategoryObject) currentObject.categoryObjects[i];
				if(co==selectedObject)
				{
					int newindex=i+1;
					
					if(newindex>=currentObject.categoryObjects.Count)
					{
						newindex=i-1;
						if(newindex<0 || newindex>=currentObject.categoryObjects.Count)
							newindex=0;
					}

					this.SetSelectedObject((CategoryObject) currentObject.categoryObjects[newindex]);
					return;

				}
			}
		}
		/// <summary>
		/// Returns whether the highlight moved; on success the new box is highlighted and selected.
		/// Page changes inside use NextPage/PrevPage, which rebuild enterAreas, so indexes are
		/// re-checked afterwards against rectAreas, the same list object.
		/// </summary>
		public bool MoveGroupSelection(string direction)
		{
			bool moved=true;
			ArrayList rectAreas=enterAreas;
			if(rectAreas.Count>0)
			{
				if(direction=="right")
				{
					// Row and column come from the flat index: with 4 columns, groupIndex 6 is row
					// 1, column 2.
					int row=this.groupIndex/this.numCol;
					int ncol=this.groupIndex%this.numCol;
					if(ncol+1<numCol && ncol+1<rectAreas.Count)
					{
						ncol++;
						this.groupIndex=ncol+row*numCol;
						// Moving right onto a gap on a short page: "Left Right" keeps the previous
						// column and "Left Right Move" goes to the row's first column before the
						// page turns.
						if(this.groupIndex>=rectAreas.Count)
						{
							//last column
							if(scroll=="Left Right")
							{
								groupIndex=ncol-1+row*numCol;
							}
							else 
							{
								if(scroll=="Left Right Move")
									groupIndex=row*numCol;
							}
							NextPage();
						}
					}
					else
					{
						// At the right edge "Left Right" modes turn the page; "Move" lands on
						// column 0 of the same row, otherwise the last column of the row, stepped
						// back until a box exists.
						if(scroll.StartsWith("Left Right"))
						{
							NextPage();
							if(scroll.EndsWith("Move"))
							{
								ncol=0;
								this.groupIndex=ncol+row*numCol;
							}
							else
							{

								int cols=numCol-1;
								this.groupIndex=cols+row*numCol;
								if(this.groupIndex>=rectAreas.Count)
								{
									while(this.groupIndex>=rectAreas.Count)
									{
										this.groupIndex--;
									}
								}
							}

							// If the index is still beyond the page, it falls to the first box of
							// the last row: 10 boxes in 4 columns gives 10/4=2, remainder 2, so
							// index 8; 8 boxes gives 2, remainder 0, so row 1 and index 4.
							if(this.groupIndex>=rectAreas.Count)
							{
								int divide=rectAreas.Count/numCol;
								if(rectAreas.Count%numCol==0)
									divide--;
								divide=divide*numCol;
								this.groupIndex=divide;
							}
							MouseArea rect=(MouseArea) rectAreas[this.groupIndex];
							this.groupRectangle=rect;
						}
						else if(scroll=="Snake")
						{
							// Snake walks the flat order: past the last box it turns the page and
							// starts at box 0.
							groupIndex++;
							if(this.groupIndex>=rectAreas.Count)
							{
								NextPage();
								groupIndex=0;
							}
							MouseArea rect=(MouseArea) rectAreas[this.groupIndex];
							this.groupRectangle=rect;
						}
						else
						{
							moved=false;
						}
					}
				}
				else if(direction=="left")
				{
					int row=this.groupIndex/this.numCol;
					int column=this.groupIndex%this.numCol;
					if(!(column-1<0))
					{
						column--;
						this.groupIndex=column+row*numCol;
					}
					else
					{
						// At the left edge the page goes back; "Move" lands on the last column of
						// the same row, and the index is then stepped back to the last existing
						// box.
						if(scroll.StartsWith("Left Right"))
						{
							PrevPage();
							if(scroll.EndsWith("Move"))
							{
								column=numCol-1;
								this.groupIndex=column+row*numCol;
							}
							while(this.groupIndex > rectAreas.Count-1 )
							{
								groupIndex--;
							}
							if(this.groupIndex>0)
							{

								MouseArea rect=(MouseArea) rectAreas[this.groupIndex];
								this.groupRectangle=rect;
							}
						}
						else if(scroll=="Snake")
						{
							// Snake stepping back past box 0 turns to the previous page and lands
							// on its last box.
							this.groupIndex--;
							if(groupIndex<0)
							{
								this.groupIndex=0;
								this.PrevPage();
								this.groupIndex=rectAreas.Count-1;
							}
							if(this.groupIndex>0)
							{

								MouseArea rect=(MouseArea) rectAreas[this.groupIndex];
								this.groupRectangle=rect;
							}
						}
						else
						{
							moved=false;
						}
					}
				}
				else if(direction=="down")
				{
					int row=this.groupIndex/this.numCol;
					int column=this.groupIndex%this.numCol;
					// With 4 columns and 10 boxes, down from index 1 goes to 5, then 9; from 9 it
					// is at the bottom.
					if(groupIndex+numCol<rectAreas.Count)
						groupIndex=groupIndex+numCol;
					else
					{
						// At the bottom, "Up Down" modes turn the page: "Move" goes to the same
						// column in the top row (or the nearest existing box), otherwise to the
						// deepest box in that column.
						if(scroll.StartsWith("Up Down"))
						{
							NextPage();
							if(scroll.EndsWith("Move"))
							{
								groupIndex=column;
								while(!(groupIndex<this.enterAreas.Count))
								{
									groupIndex--;
								}
							}
							else
							{
								while(groupIndex+numCol<rectAreas.Count)
								{
									groupIndex=groupIndex+numCol;
								}
							}
							if(!(groupIndex<rectAreas.Count))
								groupIndex=column;
						}
						else
							moved=false;
					}
				}
				else if(direction=="up")
				{
					int column=this.groupIndex%this.numCol;
					if(!(groupIndex-numCol<0))
						groupIndex=groupIndex-numCol;
					else
					{
						if(scroll.StartsWith("Up Down"))
						{
							PrevPage();
							// Going up off the top with "Move": aColumn is the number of rows on
							// the new page (10 boxes in 4 columns gives 3), so column 1 starts at
							// 13 and is stepped back to the last box, 9.
							if(scroll.EndsWith("Move"))
							{
								int aColumn=rectAreas.Count/numCol;
								if(rectAreas.Count%numCol!=0)
									aColumn++;
								if(aColumn<0)
									aColumn=0;
								groupIndex=column+aColumn*numCol;
								while(!(groupIndex<this.enterAreas.Count))
								{
									groupIndex--;
								}
							}

						}
						else
							moved=false;
					}					
				}
				// Any index left outside the page resets to 0 and the move counts as failed.
				if(groupIndex<0 || groupIndex>=rectAreas.Count)
				{
					moved=false;
					groupIndex=0;
				}
			}
			else
				moved=false;
			if(moved && groupIndex<rectAreas.Count)
			{
				MouseArea rect=(MouseArea) rectAreas[groupIndex];
				this.groupRectangle=rect;
				SetSelectedObject(((MouseArea) enterAreas[groupIndex]).catObject);
			}
			ValidatePosition();
			return moved;
		}
		/// <summary>
		/// On the last page groupIndex is clamped to the last item there: 10 items at 4×2 per page,
		/// page 2 has sum 8 and calc 9-8=1, so groupIndex 3 becomes 1.
		/// </summary>
		public void ValidatePosition()
		{
			if(this.currentpage==totalPages)
			{
				int sum=(currentpage-1)*this.numRow*this.numCol;
				int hold=this.currentObject.categoryObjects.Count-1;
				int calc=hold-sum;
				if(groupIndex>calc)
				{
					groupIndex=calc;
					MouseArea pb=(MouseArea) this.enterAreas[groupIndex];
					this.groupRectangle=pb;
				}
			}
		}
		/// <summary>
		/// Box width = (panel width - 2×padding - spacer×(goal-1)) / goal. Width 1000 with spacer
		/// 30 and 4 columns: inner 940, 940-90=850, boxSize 212, leftover 940-848-90=2. A goal of
		/// -1 only resets the page; 0 or other negatives change nothing.
		/// </summary>
		public void changeNumOfBoxes(int goal,PicButton coverPanel)
		{
			padding=spacer;
			if(goal>0)
			{
				Rectangle rect=new Rectangle(coverPanel.rect.X,coverPanel.rect.Y,coverPanel.rect.Width,coverPanel.rect.Height);
				rect.Inflate(-1*padding,-1*padding);
				int height=rect.Width-(spacer*(goal-1));
				boxSize=height/goal;

				leftover=rect.Width-(goal*boxSize)-((goal-1)*spacer);
				if(boxSize<= 0)
					boxSize=1;
				numCol=goal;
				currentNumberOfColums=numCol;
				pictureBoxSizeChange(coverPanel);
			}
			else if(goal==-1)
			{
				currentpage=1;
			}
		}
		/// <summary>
		/// The first number is treated as width and the second as height: "2:3" gives ratio
		/// 3/2=1.5. Text without ':' or with unparsable numbers leaves the previous ratio and
		/// string.
		/// </summary>
		public void SetRatio(string ratioString)
		{
			string sr=ratioString;
			if(sr.IndexOf(":")!=-1)
			{
				string[] split=sr.Split(new char[]{':'});
				try
				{
					double height=double.Parse(split[0]);
					double width=double.Parse(split[1]);
					ratio=width/height;
					this.ratioString=sr;
				}
				catch(Exception){}

			}
		}

		/// <summary>
		/// Clears cached covers, then derives boxHeight and numRow from the panel size, padding and
		/// text bands; leftover2 is the unused height later halved to centre the grid vertically.
		/// </summary>
		public void pictureBoxSizeChange(PicButton coverPanel)
		{
			
			ClearGroupCovers();

			boxHeight=(int) (boxSize*ratio);
			Rectangle rect=new Rectangle(coverPanel.rect.X,coverPanel.rect.Y,coverPanel.rect.Width,coverPanel.rect.Height);
			rect.Inflate(-1*padding,-1*padding);
			SetTextSpacer(coverPanel);
			bool zeroed=false;
			bool calc=true;
			if(layout.StartsWith("nocover") || layout.StartsWith("menu"))
			{

				// With no fixed row count, rows = (spacer+height)/(textspacer+spacer) in integer
				// arithmetic, and each row gets floor(height/rows); a result of 0 rows marks the
				// layout as zeroed.
				if(numberOfRows==0)
				{
					SetTextSpacer(coverPanel,1);
					double datam2=(spacer+rect.Height)/(textspacer+spacer);
					if(datam2==0)
						zeroed=true;
					double box2height=System.Math.Floor((double) (rect.Height/(float) datam2));
					boxHeight=(int) box2height;
				}
				else
				{
					double box2height=System.Math.Floor((double) (((float) rect.Height)/(float) numberOfRows));
					boxHeight=(int) box2height;
					// "menu" layouts leave room for the zoomed selection: 5 rows, height 500 and
					// boxzoom 1.2 give 500/5.1, i.e. 98 px per row.
					if(layout.StartsWith("menu"))
					{
						box2height=System.Math.Floor((double) (rect.Height/(float)(numberOfRows-1+(boxzoom-0.1))));
						boxHeight=(int) box2height;
					}
				}
				calc=false;
			}

			else if(GetLayoutType()=="bottom" || GetLayoutType()=="top")
			{
				// Text above or below the cover adds one text band and line gap to the box;
				// "split" adds two.
				boxHeight=boxHeight+textspacer+linespacer;
			}
			else if(GetLayoutType()=="split")
			{
				boxHeight=boxHeight+(textspacer+linespacer)*2;
			}
			if((2*spacer)+boxHeight==0)
				zeroed=true;
			if(!zeroed)
			{
				// Rows that fit: height 600, spacer 30 and boxHeight 150 give 630/180=3 rows and
				// leftover2 600-450-60=90.
				numRow=(rect.Height+spacer)/(spacer+boxHeight);
				leftover2=rect.Height-(numRow*boxHeight)-((numRow-1)*spacer);
			}
			if(zeroed)
				numRow=1;
			// When not even one row fits, the box is shrunk to the panel height (less text bands),
			// horizontal leftover recomputed, and the whole calculation repeated with the smaller
			// box.
			if(numRow==0 && rect.Height>0)
			{
				double box=System.Math.Floor(rect.Height/this.ratio);
				boxSize=(int) box;
				if(GetLayoutType()=="bottom"  || GetLayoutType()=="top")
				{
					boxSize=boxSize-(textspacer+linespacer);
				}
				else if(GetLayoutType()=="split")
				{
					boxSize=boxSize-(textspacer+linespacer)*2;
				}

				leftover=rect.Width-(numCol*boxSize)-((numCol-1)*spacer);
				pictureBoxSizeChange(coverPanel);
			}

			// Cover layouts drop the text bands from boxHeight again, so boxHeight is the cover
			// height only; the page resets to 1 since the per-page count may have changed.
			if(!(numCol==0 || numRow==0))
			{
				currentpage=1;
				if(calc)
					boxHeight=(int) (boxSize*this.ratio);
			}

		}
		private void SetTextSpacer(PicButton pb)
		{
			int lines=this.GetLayoutLines();
			SetTextSpacer(pb,lines);		
		}
		/// <summary>
		/// Measures the height of the requested number of "0" lines in the theme font on a
		/// throw-away 1×1 bitmap; "default" layouts keep the measure in defaulttextspacer and use
		/// no text band, since their text is drawn over the cover.
		/// </summary>
		private void SetTextSpacer(PicButton pb, int lines)
		{
			Image b=new Bitmap(1,1);
			Graphics g=Graphics.FromImage(b);
			string str="";
			for(int i=0;i<lines;i++)
			{
				str+="0\n";
			}
			SizeF size=g.MeasureString(str,pb.font.GetThemeFont());
			textspacer=(int) size.Height;
			if(layout.StartsWith("default"))
			{
				this.defaulttextspacer=textspacer;
				textspacer=0;
			}
			b.Dispose();
			b=null;
			g.Dispose();
		}
		/// <summary>
		/// Bounding rectangle of the skin's buttons whose text starts with "epg&gt;".
		/// </summary>
		Rectangle GetInfoRect(FormSkin fs)
		{
			Rectangle rect=Rectangle.Empty;
			for(int i=0;i<fs.buttonPositions.buttons.Count;i++)
			{

				PicButton pb=(PicButton) fs.buttonPositions.buttons[i];
				if(pb.text.StartsWith("epg>"))
				{
					rect=Rectangle.Union(rect,pb.rect);
				}
			}
			return rect;
		}

		/// <summary>
		/// Returns true whenever the point lies in any box. When the pointer reaches a different
		/// box, that box becomes highlighted and selected, and only the old and new frames (grown
		/// by padding and by 2×rectpad) are invalidated.
		/// </summary>
		public bool MouseMoved(Point p,GdiForm gf)
		{
			bool entered=false;
			if(Monitor.TryEnter(statekey))
			{
				for(int i=0;i<this.enterAreas.Count;i++)
				{
					MouseArea rect=(MouseArea) this.enterAreas[i];
					if(rect.rect.Contains(p))
					{
						entered=true;
						if(selectedObject!=rect.catObject)
						{
							Rectangle outer=Rectangle.Empty;

							if(groupRectangle!=null && groupRectangle.rect!=Rectangle.Empty)
							{
								Rectangle outerrect=new Rectangle(groupRectangle.rect.X-padding,groupRectangle.rect.Y-padding,groupRectangle.rect.Width+(padding*2),groupRectangle.rect.Height+(padding*2));
								if(outer==Rectangle.Empty)
									outer=outerrect;
								else
									outer=Rectangle.Union(outer,outerrect);
							}

							this.groupRectangle=rect;

							Rectangle outerrect2=new Rectangle(groupRectangle.rect.X-padding,groupRectangle.rect.Y-padding,groupRectangle.rect.Width+(padding*2),groupRectangle.rect.Height+(padding*2));
							if(outer==Rectangle.Empty)
								outer=outerrect2;
							else
								outer=Rectangle.Union(outer,outerrect2);

							this.groupIndex=i;
							SetSelectedObject(rect.catObject);
							control.invalCatAt=DateTime.Now;
							if(rectpad>0)
							{
								outer.Inflate(2*rectpad,2*rectpad);
							}
							gf.Invalidate(outer);
							break;
						}
					}
				}
				Monitor.Exit(statekey);
			}
			return entered;
		}
		/// <summary>
		/// Under drawingKey, the large image is reloaded only when the cached object differs from
		/// the selection, so repeated paints reuse one image.
		/// </summary>
		public void DrawSelectedCover(Graphics g,Rectangle rect)
		{
			Monitor.Enter(drawingKey);
			if(selectedObjectCover.categoryObject!=null)
			{
				if(selectedObjectCover.categoryObject!=GetSelectedObject())
				{
					this.selectedObjectCover.categoryObject=GetSelectedObject();
					if(selectedObjectCover.image!=null)
						this.selectedObjectCover.image.Dispose();
					this.selectedObjectCover.image=null;
					if(selectedObjectCover.categoryObject!=null)
						this.selectedObjectCover.image=selectedObjectCover.categoryObject.GetNormalImage(control,rect,this);
				}
			}
			else
			{
				this.selectedObjectCover.categoryObject=GetSelectedObject();
				if(selectedObjectCover.image!=null)
					this.selectedObjectCover.image.Dispose();
				this.selectedObjectCover.image=null;
				if(selectedObjectCover.categoryObject!=null)
					this.selectedObjectCover.image=selectedObjectCover.categoryObject.GetNormalImage(control,rect,this);
			}

				

			if(selectedObjectCover.image!=null)
				g.DrawImage(selectedObjectCover.image,rect);


			Monitor.Exit(drawingKey);

			
		}
		/// <summary>
		/// Feeds every category named this name + "details": it lists the selected object's
		/// children with the first one selected, on page 1, and its page count is recomputed as
		/// ceil(children / per-page). 7 children at 3×1 give 3 pages. A category whose own name
		/// contains "details" does not feed further ones.
		/// </summary>
		public void SetDetailsCategory()
		{
			if(name.IndexOf("details")==-1)
			{
				ArrayList cateories=control.GetCategoriesByName(name+"details");
				for(int i=0;i<cateories.Count;i++)
				{
					Category c=(Category) cateories[i];
					if(c!=null)
					{
						Monitor.Enter(c.drawingKey);
						c.currentpage=1;
						if(selectedObject!=null)
						{
							c.rootObject=selectedObject;
							c.currentObject=c.rootObject;
							if(c.currentObject.categoryObjects.Count>0)
							{
								c.selectedObject=((CategoryObject) c.currentObject.categoryObjects[0]);
							}
						}
						else
						{
							c.rootObject=null;
							c.currentObject=null;
						}
						
						c.groupIndex=0;
						if(c.enterAreas.Count>0)
							c.groupRectangleExit=(MouseArea) c.enterAreas[0];
							
						if(c.numRow==0)
							c.numRow=1;
						if(c.currentObject!=null)
						{
							if(c.numCol==0)
								c.numCol=1;
							int totalcalc=c.numCol*c.numRow;
							c.totalPages=c.currentObject.categoryObjects.Count/totalcalc;
							if(c.currentObject.categoryObjects.Count%totalcalc!=0)
								c.totalPages++;
						}
						Monitor.Exit(c.drawingKey);
					}
				}
			}
		}
		/// <summary>
		/// Finds the first root child whose sort title (or display text when no sort title exists)
		/// starts with letter, ignoring case, and jumps to its page: index 25 with 12 per page
		/// gives 26/12=2 remainder 2, page 3. A page beyond totalPages falls back to 1.
		/// </summary>
		public bool GotoPageDisplayStartsWithSimple(string letter,GdiForm gf,bool highlight)
		{
			bool found=false;
			int page=-1;
			if(rootObject!=null)
			{
				for(int i=0;i<rootObject.categoryObjects.Count;i++)
				{
					CategoryObject co=(CategoryObject) rootObject.categoryObjects[i];
					string disp=co.display;
					string sort=co.GetStringSetting("sorttitle");
					if(sort!="")
						disp=sort;
					if(disp.ToUpper().Trim().StartsWith(letter.ToUpper()))
					{
						page=i;
						break;
					}
				}
			}
			if(page!=-1)
			{
				found=true;
				page++;
				int fullcount=numCol*numRow;
				int newpindex=page/fullcount;
				if(page%fullcount!=0)
					newpindex++;
				int cpage=currentpage;
				this.currentpage=newpindex;
				if(currentpage>totalPages)
					currentpage=1;
				if(cpage!=currentpage)
				{
					ResetState();
					PreLoadNew();
					if(highlight)
						SetNewSelection();
					SetExitRectangle();
					gf.Invalidate();
				}
			}
			return found;
		}
		/// <summary>
		/// "%delete%" drops the last character (no-op when empty), "%reset%" clears the text, and
		/// anything else is appended.
		/// </summary>
		public void AddToInput(string letter)
		{
			if(letter=="%delete%")
			{
				if(input.Length>0)
				{
					input=input.Remove(input.Length-1,1);
				}
			}
			else if(letter=="%reset%")
			{
				input="";
			}
			else
				input+=letter;

		}
		/// <summary>
		/// Replaces the current view with a temporary holder object listing root children whose
		/// title starts with the accumulated input, followed by those containing it elsewhere, each
		/// group in original order; rootObject is untouched, so SetBackToNormal can restore the
		/// full list.
		/// </summary>
		public void GotoPageDisplayStartsWith(string letter,GdiForm gf)
		{
			if(rootObject!=null)
			{
				AddToInput(letter);
				
					
				Win32.HiPerfTimer hpf=new rentevex.Win32.HiPerfTimer();
				hpf.Start();

				ArrayList al=new ArrayList();

				ArrayList result1=new ArrayList();
				ArrayList result2=new ArrayList();

				for(int i=0;i<rootObject.categoryObjects.Count;i++)
				{
					
					CategoryObject co=(CategoryObject) rootObject.categoryObjects[i];
					string disp=co.display;
					string sort=co.GetStringSetting("sorttitle");
					if(sort!="")
						disp=sort;

					string use=input.ToUpper();
					string tocompare=disp.ToUpper().Trim();
					if(tocompare.StartsWith(use))
					{
						result1.Add(co);
					}
					else if(tocompare.IndexOf(use)!=-1)
					{
						result2.Add(co);
					}
				}
				
				al.AddRange(result1);
				
				al.AddRange(result2);

				hpf.Stop();
				Console.WriteLine("saved!!!!:"+hpf.DurationInMilliseconds);


				CategoryObject cop=new CategoryObject();
				cop.categoryObjects=al;
				currentObject=cop;

				SetOtherCategories();


				Reset();

				gf.Invalidate();
			}
		}
		public void SetBackToNormal()
		{
			input="";
			currentObject=rootObject;
			this.filtervalue="";
			SetOtherCategories();
			Reset();
		}
		/// <summary>
		/// Goes to page 1 and selects the first item of the current list. Because selectedObject is
		/// nulled first, SetSelectedObject always sees a change on a non-empty list, so peers,
		/// details and the selection event are refreshed.
		/// </summary>
		public void Reset()
		{
			this.currentpage=1;
			selectedObject=null;
			this.ResetState();
			this.groupRectangle=null;
			this.groupRectangleExit=null;
			SetExitRectangle();
			if(currentObject!=null)
			{
				if(currentObject.categoryObjects.Count>0)
				{
						this.SetSelectedObject((CategoryObject) currentObject.categoryObjects[0]);
						this.groupIndex=0;
						if(groupIndex>=0 && groupIndex<enterAreas.Count)
						{
							MouseArea rect=(MouseArea) enterAreas[groupIndex];
							groupRectangleExit=rect;
						}

				}
			}	
		}
		/// <summary>
		/// Points groupIndex and both highlight rectangles at the selected object's box (the last
		/// match if several); with no match only the exit rectangle is cleared.
		/// </summary>
		public void UpdateEnterExitRectangle()
		{
			bool found=false;
			for(int i=0;i<enterAreas.Count;i++)
			{
				MouseArea rect=(MouseArea) enterAreas[i];
				if(rect.catObject==selectedObject)
				{
					this.groupIndex=i;
					groupRectangleExit=rect;
					groupRectangle=rect;
					found=true;
				}
			}
			if(!found)
			{
				groupRectangleExit=null;
			}
		}

		/// <summary>
		/// Draws the frame behind the highlighted box, which is found by exact rectangle equality
		/// and grown by padding on every side. While the panel status is "enter" or "down" the
		/// selected frame is drawn from groupRectangle, otherwise the unselected frame from
		/// groupRectangleExit.
		/// </summary>
		private void DrawGroupRectangle(Graphics g,CategoryObject co,Control control,Rectangle rectin)
		{
			bool bounds=false;
			if(groupRectangle!=null)
				bounds=object.Equals(rectin,groupRectangle.rect);
			else if(groupRectangleExit!=null)
				bounds=object.Equals(rectin,groupRectangleExit.rect);
			if(bounds)
			{
				int e=padding*2;
				string status=picButton.getStatus();
				
				if(status=="enter" || status=="down")
				{					
					if(this.groupRectangle!=null && groupRectangle.rect!=Rectangle.Empty)
					{
						
						Rectangle r=new Rectangle(groupRectangle.rect.X-padding,groupRectangle.rect.Y-padding,groupRectangle.rect.Width+e,groupRectangle.rect.Height+e);	
						selected.Draw(g,r,null,null);
					}

				}
				else if(status!="down")
				{
					if(groupRectangleExit!=null && groupRectangleExit.rect!=Rectangle.Empty)
					{
						Rectangle r=new Rectangle(groupRectangleExit.rect.X-padding,groupRectangleExit.rect.Y-padding,groupRectangleExit.rect.Width+e,groupRectangleExit.rect.Height+e);	
						unselected.Draw(g,r,null,null);
					}

				}
			}
		}
		/// <summary>
		/// Counterpart drawn after the box content, matching by object rather than rectangle, so
		/// its frame sits above cover and text.
		/// </summary>
		private void DrawGroupRectangleAbove(Graphics g,CategoryObject co,Control control)
		{
			CategoryObject gr=null;
			if(groupRectangle!=null)
				gr=groupRectangle.catObject;
			else if(groupRectangleExit!=null)
				gr=groupRectangleExit.catObject;

			if(co==gr)
			{
				int e=padding*2;
				if(groupRectangle!=null && groupRectangle.rect!=Rectangle.Empty)
				{
					Rectangle r=new Rectangle(groupRectangle.rect.X-padding,groupRectangle.rect.Y-padding,groupRectangle.rect.Width+e,groupRectangle.rect.Height+e);	
					selectedAbove.Draw(g,r,null,null);
				}
				else if(groupRectangleExit!=null && groupRectangleExit.rect!=Rectangle.Empty)
				{
					Rectangle r=new Rectangle(groupRectangleExit.rect.X-padding,groupRectangleExit.rect.Y-padding,groupRectangleExit.rect.Width+e,groupRectangleExit.rect.Height+e);	
					unselectedAbove.Draw(g,r,null,null);
				}
			}
		}
		/// <summary>
		/// Recomputes box sizes for the column count last applied.
		/// </summary>
		public void ResetDrawing()
		{
			changeNumOfBoxes(currentNumberOfColums,picButton);
		}
		/// <summary>
		/// Rebuilds layout and hit areas, painting too when g is given. statekey is always taken
		/// first and drawingKey only when painting; other code that takes both must keep that
		/// order.
		/// </summary>
		public void DrawCurrentState(Graphics g,Control control)
		{
			Monitor.Enter(this.statekey);

			if(g!=null)
				Monitor.Enter(this.drawingKey);
			if(currentNumberOfColums!=this.numCol)
			{
				changeNumOfBoxes(numCol,picButton);
			}
			
			if(numRow==0)
				numRow=1;
	
			enterAreas.Clear();

			if(currentObject!=null)
			{
				if(numCol==0)
					numCol=1;
				// Items per page; "menu scroll right" uses 1 so each page is one item. 25 items at
				// 4×3 give 12 per page, 2 remainder 1, so 3 pages; showcount is the index of the
				// page's first item.
				int totalcalc=this.numCol*numRow;
				if(layout=="menu scroll right")
					totalcalc=1;
				totalPages=currentObject.categoryObjects.Count/totalcalc;
				if(currentObject.categoryObjects.Count%totalcalc!=0)
					totalPages++;
				Rectangle rect=picButton.rect;
				int showcount=totalcalc*(currentpage-1);

				
				

				// Grid origin: half the spare width and height (no vertical centring for "nocover"
				// and "menu" layouts) plus the panel position and padding.
				int theightTemp=leftover/2;
				int theightTemp2=leftover2/2;
				if(layout.StartsWith("nocover") || layout.StartsWith("menu"))
					theightTemp2=0;

				theightTemp+=rect.X;
				theightTemp2+=rect.Y;
				theightTemp+=padding;
				theightTemp2+=padding;


				
				Font f=picButton.font.GetThemeFont();
				double div=(double) f.Size/control.screenRect.Height;
				float b=(float) ((float) boxHeight*div);
				if(b<=0)
					b=1f;
				
				f=new Font(f.FontFamily,b,GraphicsUnit.Pixel);

				
				int loop=0;
				if(layout.StartsWith("nocover"))
				{
					textspacer=0;
				}
				if(layout.StartsWith("menu"))
				{
					textspacer=0;
					numRow=1;

				}
				for(int j=0;j<numRow;j++)
				{
					for(int i=0;i<numCol;i++)
					{
						// Cells are filled row by row, each taking the next item from showcount;
						// cells past the end of the list stay empty.
						if(!(loop+1>currentObject.categoryObjects.Count))
						{
							// x = column × (spacer + boxSize); y adds the box height and,
							// depending on layout, zero, one or two text bands per row before the
							// origin offset.
							int currentleftcalc=i*spacer+i*(boxSize);
							int currentTopcale=(j)*spacer+(j)*(boxHeight+(textspacer+linespacer));//theight
							if(layout.StartsWith("default") || layout.StartsWith("nocover") || layout.StartsWith("menu"))
							{
								currentTopcale=(j)*spacer+(j)*(boxHeight+(textspacer));//theight						
							}
							if(layout.StartsWith("split"))
								currentTopcale=(j)*spacer+(j)*(boxHeight+2*(textspacer+linespacer));//theight
							
							currentleftcalc+=theightTemp;
							currentTopcale+=theightTemp2;
							if(showcount<= currentObject.categoryObjects.Count-1 && showcount>=0)
							{
								CategoryObject co=(CategoryObject) currentObject.categoryObjects[showcount];
								// The hit area spans the cover plus its text bands so that
								// hovering the text also selects the item.
								Rectangle areaRect=new Rectangle(currentleftcalc,currentTopcale,boxSize,boxHeight);
								if(textspacer!=0)
									areaRect=new Rectangle(currentleftcalc,currentTopcale,boxSize,boxHeight+textspacer+linespacer);
								if(layout.StartsWith("split"))
								{
									areaRect=new Rectangle(currentleftcalc,currentTopcale,boxSize,boxHeight+(textspacer*2)+(linespacer*2));
								}
								
								if(co==selectedObject)
									drawthemefont=true;
								else
									drawthemefont=false;

								//menu scroll right
								if(layout=="menu scroll right")
								{
									//do first here...rest will follow
									int halfcalc=(numberOfRows-1)/2;
									halfcalc++;
									int index=currentObject.categoryObjects.IndexOf(selectedObject)+1;
									int start=index-halfcalc;
									bool boom=false;
									for(int f3=0;f3<numberOfRows;f3++)
									{
										int scan=start;
										if(scan<0)
											scan=(scan%currentObject.categoryObjects.Count+currentObject.categoryObjects.Count)%currentObject.categoryObjects.Count;
										else if( scan>=currentObject.categoryObjects.Count)
											scan=scan%currentObject.categoryObjects.Count;
										CategoryObject map=(CategoryObject) currentObject.categoryObjects[scan];
										
										int currentTopcale2=(f3)*spacer+(f3)*(boxHeight+(textspacer));//theight						
										currentTopcale2+=theightTemp2;
										if(boom)
										{
											float z=(boxzoom-1)*boxHeight;
											currentTopcale2+=(int) z;
										}
										
										if(map==selectedObject)
										{
											float z=((boxzoom-1.0f)/1.0f)*boxHeight;
											areaRect.Y=currentTopcale2;
											areaRect.Inflate(0,(int) z);
											boom=true;
										}
										start++;
									}

								}

								// Hit areas are added even when g is null; this is what a
								// ResetState call relies on.
								MouseArea risk=new MouseArea(areaRect,"");
								risk.catObject=co;
								enterAreas.Add(risk);

								if(g!=null)
								{
									// The folder background is used for items with children that
									// are not tracks, and only when one is configured; everything
									// else gets the normal background.
									if(co.categoryObjects.Count>0 && backlayerfolder.setting!="")
									{
										if(co.ObjectsAreTracks())
										{
											backlayer.Draw(g,areaRect,this,co);
										}
										else
										{
											backlayerfolder.Draw(g,areaRect,this,co);
										}
									}
									else
										backlayer.Draw(g,areaRect,this,co);
									DrawGroupRectangle(g,co,control,areaRect);
									//highlight But while currentlyplaying
									
									if(co.type=="track")
									{
										// The track currently playing gets the playing highlight
										// over its whole hit area.
										bool play=false;
										if(control.playList.playing!=null)
										{
											if(co==control.playList.playing)
											{
												play=true;
											}
										}
										if(play)
											this.playinghighlight.Draw(g,risk.rect,this,co);
									}
									// Cover window: boxSize × boxHeight by default, a boxHeight
									// square at the left for "nocover side left", and a square at
									// the right edge for "menu scroll right".
									Rectangle doWindow=new Rectangle(currentleftcalc,currentTopcale,boxSize,boxHeight);
									if(layout=="nocover side left")
									{
										doWindow=new Rectangle(currentleftcalc,currentTopcale,boxHeight,boxHeight);
									}
									if(layout=="menu scroll right")
									{
										doWindow=new Rectangle(currentleftcalc+(areaRect.Width-boxHeight),currentTopcale,boxHeight,boxHeight);
									}

										
									preloadrect=doWindow;
									// "top" and "split" layouts push the cover below the first
									// text band.
									if(layout.StartsWith("top") || layout.StartsWith("split"))
										doWindow.Offset(0,textspacer+spacer);//boxHeight+textspacer
									int xy=1;
									if(layout!="nocover default")	
									{
										// ".." entries and folder items without cover art get the
										// control's icon instead of a cover; "nocover default"
										// draws neither.
										if(co.display==".." || (co.folderItem!=null && co.coverArtFile==""))
										{
											Icon icon=control.GetIcon(co);
											if(icon!=null)
												g.DrawIcon(icon,doWindow);
										}
										else
										{

											Image bi=GetGroupCoverImage(doWindow,co,control,picButton);
											if(bi!=null)
											{
												try
												{
													if(layout=="menu scroll right")
													{

														// Fades neighbours by distance from the centre: 5
														// rows give halfcalc 3 and step 1/3, so alphas 0.23,
														// 0.57, selected opaque, 0.57, 0.23. The selected
														// cover is enlarged by (boxzoom-1.05) × boxHeight
														// and drawn last so it overlaps the faded ones; xy
														// keeps the width left of it for the text.
														float alpha=0;
														int halfcalc=(numberOfRows-1)/2;
														halfcalc++;
														float calcm2=.1f;


														calcm2=(1.0f/halfcalc);

														int index=currentObject.categoryObjects.IndexOf(selectedObject)+1;
														int start=index-halfcalc;
														Rectangle selcetedRect=Rectangle.Empty;
														bool boom=false;
														for(int k=0;k<numberOfRows;k++)
														{
															int scan=start;
															if(scan<0)
																scan=currentObject.categoryObjects.Count+scan;
															else if( scan>=currentObject.categoryObjects.Count)
																scan=scan-currentObject.categoryObjects.Count;
															CategoryObject map=(CategoryObject) currentObject.categoryObjects[scan];
															int currentTopcale2=(k)*spacer+(k)*(boxHeight+(textspacer));//theight						
															currentTopcale2+=theightTemp2;
															if(boom)
															{
																float z=(boxzoom-1)/2*boxHeight;
																currentTopcale2+=(int) z;
															}
															int boxWidhtT=(int) (boxHeight/ratio);
															Rectangle n=new Rectangle(currentleftcalc+(areaRect.Width-boxWidhtT),currentTopcale2,boxWidhtT,boxHeight);


															if(k<halfcalc-1)
																alpha=(calcm2*(k+1));
															else
																alpha=(calcm2*(numberOfRows-k));
															alpha=alpha-.1f;
															ColorMatrix cm=new ColorMatrix();
															bool judge=false;
															n.X=n.X-(int)((boxzoom-1)/1.0f*boxHeight);
															if(map==selectedObject)
															{
																boom=true;

																cm.Matrix33=1f;
																
																float z=((boxzoom-1.05f)/1.0f)*boxHeight;
																n.Inflate((int) z,(int) z);
																currentTopcale=currentTopcale2;
																judge=true;
																xy=areaRect.Width-n.Width;
															}
															else
																cm.Matrix33=alpha;
															ImageAttributes ia=new ImageAttributes();
															ia.SetColorMatrix(cm);

															if(!judge)
															{
																Image citest=GetGroupCoverImage(n,map,control,picButton);
																g.DrawImage(citest,n,0,0,citest.Width,citest.Height,GraphicsUnit.Pixel,ia);
															}
															else
															{
																selcetedRect=n;
															}
															start++;
														}
														bi=GetGroupCoverImage(selcetedRect,this.selectedObject,control,picButton);
														g.DrawImage(bi,selcetedRect);

													}
													else
														g.DrawImage(bi,doWindow);
												}
												catch(Exception)
												{
													// When drawing fails the cached cover is dropped and
													// rebuilt from a fresh stream and drawn once more; a
													// second failure is ignored so the rest of the page
													// still paints.
													co.CloseImageStream();

													RemoveGroupCover2(co);
													bi=GetGroupCoverImage(doWindow,co,control,picButton);
													try
													{
														g.DrawImage(bi,doWindow);
													}
													catch(Exception)
													{}
												}
											}
										}
									}
									#region DRAW TEXT
									Point p=new Point(currentleftcalc,currentTopcale);
									string display=this.display;
									if(display.IndexOf("%position%")!=-1)
									{
										string repleace="";
										// Position is 1-based over the whole list: the first box
										// of page 2 at 12 per page shows 13.
										repleace+=(showcount+1);
										display=display.Replace("%position%",repleace);
									}
									string snore=co.GetDisplay(display);
									// In "menu scroll right" only the selected item carries text.
									if(layout=="menu scroll right")
										if(co!=this.selectedObject)
											snore="";
									string filterval=co.filtertype;
									if(!layout.StartsWith("default"))
									{
										int tWidth=boxSize;
										if(layout=="menu scroll right")
											tWidth=xy;
										p=new Point(currentleftcalc,currentTopcale);
	
										// "split" puts the first text line above the cover and the
										// second below it.
										if(layout.StartsWith("split"))
										{
											string [] cat=snore.Split(new char[]{'\n'});
											p=new Point(currentleftcalc,currentTopcale+linespacer);

											if(cat.Length>0)
												GdiDraw.DrawStringShadowMaxWidthMuliLine(g,cat[0],tWidth,textspacer,p,picButton);

											p=new Point(currentleftcalc,currentTopcale+boxHeight+linespacer/2+linespacer+textspacer);
											p.Offset((int) picButton.font.GetTextOffsetXTheme(),(int) picButton.font.GetTextOffsetYTheme());
											if(cat.Length>1)
												GdiDraw.DrawStringShadowMaxWidthMuliLine(g,cat[1],tWidth,textspacer,p,picButton);
										}
										else
										{
											if(layout.StartsWith("top"))
												p=new Point(currentleftcalc,currentTopcale+linespacer);
											else if(layout.StartsWith("bottom"))
												p=new Point(currentleftcalc,currentTopcale+boxHeight+linespacer/2);
											else if(layout.StartsWith("nocover"))
												p=new Point(currentleftcalc,currentTopcale);
											// temphold is the height the text may occupy: one text
											// band normally, the full box height for side,
											// "nocover default" and menu-scroll layouts.
											int temphold=textspacer;
											if(layout=="nocover side left")
											{
												temphold=boxHeight;
												p=new Point(currentleftcalc+boxHeight,currentTopcale);
												tWidth-=boxHeight;
											}
											else if(layout=="nocover default")	
											{
												temphold=boxHeight;
												
											}											
											else if(layout=="menu scroll right")	
											{
												temphold=boxHeight;
											}

											p.Offset((int) picButton.font.GetTextOffsetXTheme(),(int) picButton.font.GetTextOffsetYTheme());
											// The selected item's text goes through the control's
											// own GdiDraw instance with the extra false flag;
											// others use the static drawing call.
											bool useThemeFont=false;
											if(co==selectedObject)
												useThemeFont=true;
											if(useThemeFont)
											{
												control.gdiDraw.DrawStringShadowMaxWidthMuliLine(g,snore,tWidth,temphold,p,picButton,false);
											}
											else
												GdiDraw.DrawStringShadowMaxWidthMuliLine(g,snore,tWidth,temphold,p,picButton);

											// The filter type is drawn right-aligned in the same
											// area; the font's alignment is swapped temporarily
											// and restored afterwards.
											if(filterval!="")
											{
												string al=picButton.font.alignment;
												picButton.font.alignment="middle right";
												GdiDraw.DrawStringShadowMaxWidthMuliLine(g,filterval,tWidth,temphold,p,picButton);
												picButton.font.alignment=al;

											}
										}
									}
									else
									{
										// "default" layouts overlay text on the cover: "default
										// all" always, "default missing" only without cover art,
										// and "default missing 2" also for the selected item.
										string displ=this.layout;
										displ=displ.Replace("default ","");
										bool draw=true;
										if(displ=="all")
											draw=true;
										else if(displ=="missing")
										{
											if(co.coverArtFile!="")
												draw=false;
										}
										else if(displ=="missing 2")
										{
											if(co==selectedObject)
											{
											}
											else if(co.coverArtFile!="")
												draw=false;

										}
										else
											Console.WriteLine("wtf");
										if(draw)
										{
											int tWidth=boxSize;
											int temphold=boxSize;
											p=new Point(doWindow.X,doWindow.Y);
											p.Offset((int) picButton.font.GetTextOffsetXTheme(),(int) picButton.font.GetTextOffsetYTheme());
											GdiDraw.DrawStringShadowMaxWidthMuliLine(g,snore,tWidth,temphold,p,picButton);
										}
									}
									string align="bottomright";
									if(layout.StartsWith("nocover"))
										align="farright";
									// Track status icon: playing, queued in the playlist, or not
									// queued, placed at the bottom right, or far right for
									// "nocover" layouts.
									if(co.type=="track")
									{
										if(control.playList.playing!=null && co==control.playList.playing)
										{
											playingicon.Draw(g,areaRect,align,this,co);
										}
										else if(control.playList.IsInList(co))
											inlisticon.Draw(g,areaRect,align,this,co);
										else
											notinlisticon.Draw(g,areaRect,align,this,co);
									}	

									// Online/offline overlays follow the flag set by UpdateStatus.
									if(co.offline)
										offline.Draw(g,risk.rect,this,co);
									else
										online.Draw(g,risk.rect,this,co);
									#endregion								
									// The top layer and the upper selection frame are drawn last
									// so they cover everything else in the box.
									this.toplayer.Draw(g,risk.rect,this,co);
									DrawGroupRectangleAbove(g,co,control);
									
								}

								loop++;
								showcount++;

							}
						}
					}
				}
			}
			if(g!=null)
				Monitor.Exit(this.drawingKey);
			Monitor.Exit(this.statekey);
		}
		/// <summary>
		/// Covers are never preloaded for "nocover" layouts; a new loader thread starts only when
		/// none exists or the previous one has finished.
		/// </summary>
		public void PreLoad()
		{
			bool entered=Monitor.TryEnter(this.preloadobj);
			if(entered)
			{
				bool no=false;
				if(this.layout.StartsWith("nocover"))
					no=true;
				if(!no)
				{
					if(this.coverLoader!=null)
					{
						if(!coverLoader.IsAlive)
						{
							coverLoader=new Thread(new ThreadStart(this.LoadCoversMultiple));
							coverLoader.Start();
						}
					}
					else
					{
						coverLoader=new Thread(new ThreadStart(this.LoadCoversMultiple));
						coverLoader.Start();
					}
				}
				Monitor.Exit(this.preloadobj);
			}
		}
		/// <summary>
		/// Preloads one page's worth of covers on each side of the current page.
		/// </summary>
		private void LoadCoversMultiple()
		{
			int temptotalcalc=numCol*numRow;
			if(currentObject!=null && currentObject.categoryObjects.Count>0)
				LoadSurroundingCovers(temptotalcalc,-1,this.lastdirectionright);
		}
		private void RemoveOLD()
		{
			ArrayList ids=new ArrayList();
			for(int i=0;i<this.enterAreas.Count;i++)
			{
				MouseArea rect=(MouseArea) enterAreas[i];
				ids.Add(rect.catObject);
			}
			RemoveImageAreaCoversWithoutID(ids);
						
		}

		/// <summary>
		/// Page changes trigger a preload only when control.preloadcover is off.
		/// </summary>
		private void PreLoadNew()
		{
			if(!control.preloadcover)
				PreLoad();
		}
		/// <summary>
		/// Walks every object in the current view and loads its cover at the current box size,
		/// skipping "nocover" layouts; PreLoadCover recurses only into children that have children
		/// of their own.
		/// </summary>
		public void PreLoadAllCovers()
		{
			bool canenter=Monitor.TryEnter(this.preloadobj);
			if(canenter)
			{
				if(currentObject!=null && layout.IndexOf("nocover")==-1)
				{
					foreach(CategoryObject res in currentObject.categoryObjects)
					{
						PreLoadCover(res);
					}
				}
				Monitor.Exit(this.preloadobj);
			}
		}
		private void PreLoadCover(CategoryObject co)
		{

			Rectangle doWindow=new Rectangle(0,0,boxSize,boxHeight);
			co.LoadStreamScratch(control,this);
			
			GetGroupCoverImage(doWindow,co,control,picButton);					
			foreach(CategoryObject child in co.categoryObjects)
			{
				if(child.categoryObjects.Count>0)
					PreLoadCover(child);
			}
		}
		//will not account for overlaps if jump greater than 2*eachside
		private void LoadSurroundingCovers(int eachside,int start,bool preloadright)
		{
			ArrayList ids=new ArrayList();
			lock(statekey)
			for(int i=0;i<this.enterAreas.Count;i++)
			{
				MouseArea rect=(MouseArea) enterAreas[i];
				ids.Add(rect.catObject);
			}

			

			int cstart=start;
			if(start==-1)
			{
				int c2=currentpage-1;
				start=c2*(numCol*numRow);
				cstart=start+(numCol*numRow);
			}
			int spot=0;
			for(int i=0;i<eachside;i++)
			{
				int actual=(cstart+i+1);
				if(!(actual<currentObject.categoryObjects.Count))
				{
					actual=spot;
					spot++;
				}
				if((actual >=0) && (actual<currentObject.categoryObjects.Count))
				{
					CategoryObject newco=(CategoryObject) currentObject.categoryObjects[actual];
					newco.LoadStreamScratch(control,this);
					lock(drawingKey)
						GetGroupCoverImage(preloadrect,newco,control,picButton);
					ids.Add(newco);
				}
			}
			spot=0;
			
			for(int j=0;j<eachside;j++)
			{
				int actual2=(start-j-1);
				if(actual2<0)
				{
					actual2=currentObject.categoryObjects.Count-1-spot;
					spot++;
				}
				if((actual2 >=0) && (actual2<currentObject.categoryObjects.Count))
				{
					CategoryObject newco=(CategoryObject) currentObject.categoryObjects[actual2];
					newco.LoadStreamScratch(control,this);
					lock(drawingKey)
						GetGroupCoverImage(preloadrect,newco,control,picButton);

					ids.Add(newco);
				}
			}
	
			RemoveImageAreaCoversWithoutID(ids);
		}
		/// <summary>
		/// Under drawingKey, every cached cover whose object is not in ids has its stream closed
		/// and image disposed and is removed; the index steps back after each removal. The caller's
		/// list is cleared afterwards.
		/// </summary>
		private void RemoveImageAreaCoversWithoutID(ArrayList ids)
		{
			Monitor.Enter(this.drawingKey);
			
			for(int i=0;i<groupCovers.Count;i++)
			{
				ImageArea ia=(ImageArea) this.groupCovers[i];
				bool found=false;
				for(int j=0;j<ids.Count;j++)
				{
					CategoryObject back=(CategoryObject) ids[j];
					if(back==ia.categoryObject)
					{
						found=true;
					}
				}
				if(!found)
				{

					if(ia.categoryObject!=null)
						ia.categoryObject.CloseImageStream();

					if(ia.image!=null)
					{
						ia.image.Dispose();
						ia.image=null;
					}
					groupCovers.Remove(ia);
					ia=null;
					i--;
				}

			}
			ids.Clear();
			ids=null;


			Monitor.Exit(this.drawingKey);
			
		}





		/// <summary>
		/// Drops every cached cover of one object while holding control.paintKey.
		/// </summary>
		public void RemoveGroupCover(CategoryObject co)
		{
			Monitor.Enter(control.paintKey);
			
			for(int i=0;i<groupCovers.Count;i++)
			{
				ImageArea ia=(ImageArea) this.groupCovers[i];

				if(ia.categoryObject==co)
				{
					if(ia.image!=null)
					{
						ia.image.Dispose();
						ia.image=null;
					}
					groupCovers.Remove(ia);
					i--;
				}

			}
			Monitor.Exit(control.paintKey);
		}
		/// <summary>
		/// Same as RemoveGroupCover but under drawingKey; DrawCurrentState calls it while already
		/// holding that lock, which Monitor allows on the same thread.
		/// </summary>
		public void RemoveGroupCover2(CategoryObject co)
		{
			Monitor.Enter(drawingKey);
			
			for(int i=0;i<groupCovers.Count;i++)
			{
				ImageArea ia=(ImageArea) this.groupCovers[i];

				if(ia.categoryObject==co)
				{
					if(ia.image!=null)
					{
						ia.image.Dispose();
						ia.image=null;
					}
					groupCovers.Remove(ia);
					i--;
				}

			}
			Monitor.Exit(drawingKey);
		}




		private void AddGroupCover(ImageArea ia)
		{
			groupCovers.Add(ia);
		}
		/// <summary>
		/// Returns the first cached image for the object at any size, or null.
		/// </summary>
		public Image GetGroupCoverImagePre(CategoryObject cover)
		{
			Image image=null;

			try
			{
				for(int i=0;i<groupCovers.Count;i++)
				{
					ImageArea ia=(ImageArea) this.groupCovers[i];
					if(ia !=null)
					{
						if(ia.categoryObject==cover)
						{
							image=ia.image;
							break;
						}
					}
				}

			}
			catch(Exception )
			{
			}
			return image;

		}
		/// <summary>
		/// Never returns null. A cache hit needs the same object and the same width and height;
		/// otherwise a cover is built and cached. Rectangles of 1 px or less, failed builds and
		/// exceptions all yield a cached 1×1 placeholder, which then answers later lookups at that
		/// size until it is evicted.
		/// </summary>
		private Image GetGroupCoverImage(Rectangle r,CategoryObject co,Control control,PicButton pb)
		{
			Image image=null;
			try
			{
				if(image==null)
				{
					try
					{
						for(int i=0;i<groupCovers.Count;i++)
						{
							//if it already exists...take it
							//make sure dimensions correct...if not redo it
							

							ImageArea ia=(ImageArea) this.groupCovers[i];
							if(ia !=null)
							{
								if(ia.categoryObject==co && ia.rect.Width==r.Width && ia.rect.Height==r.Height)
								{
									image=ia.image;
									break;
								}
							}
						}

					}
					catch(Exception)
					{
					}

				}

				if(image==null)
				{
					if(r.Width>1 && r.Height>1)
					{
						ImageArea ia=null;
						ia=co.SetRealCoverImageArea(r,control,pb,"none");
						if(ia!=null)
						{
							ia.categoryObject=co;
							AddGroupCover(ia);
							image=ia.image;
						}
					}
					else
					{
						image=new Bitmap(1,1);
						ImageArea ia=new ImageArea(image,r,"");
						ia.categoryObject=co;
						AddGroupCover(ia);
					}
				}
			}
			catch(Exception)
			{
				Console.WriteLine("D");
			}
			if(image==null)
			{
				image=new Bitmap(1,1);
				ImageArea ia=new ImageArea(image,r,"");
				ia.categoryObject=co;
				AddGroupCover(ia);

			}
			return image;

		}
		/// <summary>
		/// Cache entries here are matched by file name and exact rectangle. A file too small to
		/// draw, or any failure, gives an uncached 1×1 bitmap.
		/// </summary>
		private Image GetGroupCoverImageExtra(Rectangle r,string name,Control control)
		{
			Image image=null;
			try
			{

				
				//find it otherwise make it
				for(int i=0;i<groupCovers.Count;i++)
				{
					ImageArea ia=(ImageArea) this.groupCovers[i];

					if(ia.name==name && ia.rect.Equals(r))
					{
						image=ia.image;
						break;
					}
				}

				if(image==null)
				{
					if(r.Width>1 && r.Height>1)
					{
						ImageArea ia=null;

						Image imag=control.ImageFromFile(name);
						Image working=CategoryObject.DrawUnscaled(r,imag);
						ia=new ImageArea(working,r,name);
						imag.Dispose();
						if(ia!=null)
						{
							AddGroupCover(ia);
							image=ia.image;
						}
					}
					else
					{
						image=new Bitmap(1,1);
					}
				}
			}
			catch(Exception)
			{
			}
			if(image==null)
				image=new Bitmap(1,1);
			return image;
		}


	}
}
