/*
 * Holds a skin form's buttons in an ArrayList and adds new ones, either built from coordinates or
 * copied from an existing button. Clone makes a copy through CreateClone, appends it to the list,
 * then refreshes the skin editor's list box and invalidates the current form so the new button is
 * redrawn. CreateClone copies the button's font, events, navigation, states and category.
 * CloneCategory builds the category copy, choosing its kind from the button's name.
 * getPicButtonByComparison finds a matching multibutton in the list.
 */
using System;
using System.Collections;

namespace rentevex
{
	public class ButtonPositions
	{
		public ArrayList buttons;
		public String skindir = "";
		public ButtonPositions(String skdir)
		{
			
			this.skindir = skdir;
			buttons = new ArrayList();
		}
		public ArrayList GetFormButtons(){ return buttons; }
		public void Clone(PicButton pb, Control c){
            PicButton b = CreateClone(pb, c);
			buttons.Add(b);
			c.skinEditor.resetListBox();
			c.currentForm.Invalidate();
		}
        public PicButton CreateClone(PicButton pb, Control c)
        {
			PicButton b = new PicButton(pb.name, pb.p.X, pb.p.Y, pb.rect.Width, pb.rect.Height, c);
			// A font with a resource name is shared by reference; otherwise a new FontType is
			// built and its style, color, outline, background and case settings are copied over.
			if(pb.font != null){
				if(pb.font.resourceName != ""){
					b.font = pb.font;
				}else{
				    
					b.font = new FontType(pb.font.familyName, pb.font.size, c);
					b.font.setStyle(pb.font.style);
					b.font.setColorHex(pb.font.hexColor);
					b.font.alignment = pb.font.alignment;
					b.font.shadow = pb.font.shadow;
					b.font.textMovement = pb.font.textMovement;
					b.font.textOffsetX = pb.font.textOffsetX;
					b.font.textOffsetY = pb.font.textOffsetY;
					b.font.outlineColor = pb.font.outlineColor;
			        b.font.outlinehexcolor = pb.font.outlinehexcolor;
			        b.font.outline = pb.font.outline;
			        // The outline color goes through setOutlineColor only when a hex string is
			        // present, so an empty string leaves the copied outlineColor as it is.
			        if(b.font.outlinehexcolor != "")
				        b.font.setOutlineColor(b.font.outlinehexcolor);
					b.font.setBackgroundHexColor(pb.font.backgroundHexColor);
					b.font.setBackgroundOulineColorHex(pb.font.backgroundOutlineColorHex);
					b.font.backgroundOutlineSize = pb.font.backgroundOutlineSize;	
					b.font.casetype = pb.font.casetype;
				}
			}
			b.id = pb.id;
			b.eventHolder = pb.eventHolder;
			b.eventHolderEnter = pb.eventHolderEnter;
			b.eventHolderExit = pb.eventHolderExit;
			b.navitem = pb.navitem;
			// ArrayList.Clone is shallow: the copy gets its own lists, but the entries are shared
			// with the original.
			b.onEnter = (ArrayList)pb.onEnter.Clone();
			b.onExit = (ArrayList)pb.onExit.Clone();
			b.sound = pb.sound;
			b.text = pb.text;
			b.hashcode = "";
			b.SetHash(c.GetHashCodes());

			b.hidden = pb.hidden;
			b.defaultNav = pb.defaultNav;

			b.type = pb.type;
			
            if (pb.category != null)
            {
                b.category = CloneCategory(pb, c, pb.category);
                // The new category points back to the copy, not the original button, before it is
                // registered with the control.
                b.category.picButton = b;
                c.addCategory(b.category);
                if (b.name == "playlist")
                {
                    if (c.playList != null)
                        c.playList.UpdatePlaylistCategory(c);
                }
            }


			b.showhidebuttons = pb.showhidebuttons;
			b.multibutton = pb.multibutton;
			b.keepaspectratio = pb.keepaspectratio;

			b.navigationUp = pb.navigationUp;
			b.navigationDown = pb.navigationDown;
			b.navigationLeft = pb.navigationLeft;
			b.navigationRight = pb.navigationRight;

			
			// The current state is restored by position. If the original shows its state at index
			// 1, the clone's state at index 1 is set. An index of -1, or one past the end of the
			// cloned list, leaves the state unset.
			int index = pb.GetStates().IndexOf(pb.currentstate);
			b.SetStates(PicButtonState.CloneStates(pb.GetStates()), c);
			if(index != -1 && index < b.GetStates().Count){
				PicButtonState state = (PicButtonState) b.GetStates()[index];
				b.SetState(state, c);
			}

			// Web browser buttons load a browser on the current form; every other type loads its
			// images.
			if(b.type == "webbrowser")
				b.loadHttpBrowser(c.currentForm);
			else
				b.initializeHttpImages(c.currentForm);
			
			return b;
		}
		public Category CloneCategory(PicButton pdd, Control control, Category original){
			Category c = null;

            // A name that is an existing directory or a virtual directory gives a fileExplorer
            // category; otherwise the result is a custom category tied to the database named by
            // the original's dbname.
            if (System.IO.Directory.Exists(pdd.name) || CategoryObject.VirtualDirectory(pdd.name) != -1)
            {
                c = new Category(pdd.name, "fileExplorer", control);
            }else{
				c = new Category(pdd.name, "custom", control);
				CategoryObject catobj = control.GetDatabase(original.dbname);
				c.SetDB(catobj);
			}
			c.display = pdd.display;

			c.dbname = original.dbname;
			c.numCol = original.numCol;
			c.layout = original.layout;
			c.SetRatio(original.GetRatioString());
			c.globalDetailScreen = original.globalDetailScreen;
			control.addCategory(c);

			c.scroll = original.scroll;
			c.numberOfRows = original.numberOfRows;
			c.SetSpacing(original.GetSpacingPer());
			c.nocover = original.nocover;
			c.toplayer = original.toplayer;
			c.backlayer = original.backlayer;
			c.backlayerfolder = original.backlayerfolder;
			c.selected = original.selected;
			c.unselected = original.unselected;
			c.selectedAbove = original.selectedAbove;
			c.unselectedAbove = original.unselectedAbove;
			c.playinghighlight = original.playinghighlight;
			c.playingicon = original.playingicon;
			c.inlisticon = original.inlisticon;
			c.notinlisticon = original.notinlisticon;
			c.online = original.online;
			c.offline = original.offline;
			c.SetRectPad();

			return c;
		}
		public void addButtonPosition(String bname, int x, int y, int w, int h, Control c){
			PicButton pb = new PicButton(bname, x, y, w, h, c);
			buttons.Add(pb);
		}
		
		public void addButtonPosition(String bname, int x, int y, int w, int h, int eventCode, FormSkin fs){
			PicButton pb = new PicButton(skindir, bname, x, y, w, h, eventCode, fs);
			buttons.Add(pb);
		}
		
		public PicButton getPicButtonByComparison(PicButton pb){
			PicButton b = null;
			// Only multibuttons are matched, and the first match in list order wins. For other
			// buttons, or when nothing matches, null is returned.
			if(pb.multibutton){
				for(int i = 0; i < buttons.Count; i++){
					PicButton p = (PicButton) buttons[i];
					if(p.IsTheSame(pb) && p.multibutton){
						b = p;
						break;
					}
				}
			}
			return b;
		}
	}

}
