/*
 * Draws one skinned screen with GDI+ and turns mouse and keyboard input on it into button actions
 * or, while paused, into layout edits for the skin editor. The buttons come from this form's
 * FormSkin plus the skins of any forms stacked in overlays. GetButtons merges them for drawing,
 * and GetEnterAreas narrows them to the layer that takes input; nearly every lookup, hit test and
 * navigation step goes through one of the two. Painting happens in DrawToGraphics under
 * control.paintKey, which animation frame updates also take, while short worker threads restore
 * pressed looks, run enter and exit events and clear the saving veil. A form is built with its
 * control and name, which initializeForm needs for the skin. ShowMe then loads the background and
 * picks a focused button before browsers are attached, and HideMe undoes that.
 */
namespace rentevex
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;
	using System.Drawing.Text;
	using System.Reflection;
	using System.Threading;
	using System.Web;
	using System.Windows.Forms;

	/// <summary>
	/// Holds one screen's skin, its stacked overlays and all input state. The paused flag doubles
	/// as layout-edit mode: the mouse and key handlers either run buttons or move, resize and
	/// select them for control.skinEditor. Most fields are public and are read or written both from
	/// the UI thread and from short worker threads such as ExecuteButton and SaveOff.
	/// </summary>
	public class GdiForm
	{
		public const int VISUALIZATION = 8;
        
		public const int WEBBROWSERBACK = 10;
		public const int WEBBROWSERFORWARD = 11;
		public const int WEBBROWSERSTOP = 12;
		public const int WEBBROWSERREFRESH = 13;
		public const int WEBBROWSERHOME = 14;

		public const int KEYUP = 20;
		public const int KEYDOWN = 21;
		public const int KEYLEFT = 22;
		public const int KEYRIGHT = 23;
		public const int KEYENTER = 24;
		public const int QUATEVIO = 55555;
        
		public const int WM_SYSCOMMAND = 274;
		public const int SC_MINIMIZE = 61472;
        
		/// <summary>
		/// Time of the last full repaint while a shift rubber band is dragged; MouseMoved repaints
		/// again only once this is more than 150 ms old.
		/// </summary>
		public DateTime invalat = DateTime.Now;
		/// <summary>
		/// Shared owner of screens, forms, playlist and editor. The parameterless constructor
		/// leaves it null, and formSkin with it, because it skips initializeForm; nearly every
		/// method here dereferences it.
		/// </summary>
		public Control control;
        
		public const int CLOSE = 0;
		public const int MAXIMIZE = 1;
		public const int MINIMIZE = 2;
		public const int BRINGTOFRONT = 3;
		public const int SENDTOBACK = 4;
		public const int REFRESHHTTPIMAGES = 5;
        
		public const int SHUTDOWNWINDOWS = 6;
		public const int REBOOTWINDOWS = 7;
        
		/// <summary>
		/// Name returned by ToString, compared with "SPLASH" when choosing a default button and
		/// checked for a "ppc" prefix when sizing overlays.
		/// </summary>
		public string formName;
		public FormSkin formSkin;
		/// <summary>
		/// True while the form is in layout-edit mode. The Pause key in KeyDowned sets it, and the
		/// grid, band and group outlines as well as the choice between running and editing buttons
		/// in the handlers all test it.
		/// </summary>
		public bool paused = false;
        
		/// <summary>
		/// Recomputed on each hover pass in MouseMoved: true when the pointer is over a button of
		/// type "webbrowser", in which case the Back key in KeyDowned does nothing.
		/// </summary>
		public bool webbrowseractive = false;
        
		/// <summary>
		/// Last rectangle produced by GetMultiRectangle, reset to empty when a press starts a fresh
		/// selection in edit mode.
		/// </summary>
		public Rectangle multirect = Rectangle.Empty;
		/// <summary>
		/// Marks an overlay as a dialog. GetOverlayLayerButtons and GetOverlaysToRemove start from
		/// the last overlay that has it, cutting off the ones beneath.
		/// </summary>
		public bool overlaydialog = false;
        
		/// <summary>
		/// Set while a Windows key is held: KeyDowned sets it and KeyUpped clears it in any mode.
		/// </summary>
		public bool winkey = false;
		/// <summary>
		/// Event replayed as a release by FakeMouseRelease; while it is null the replay thread does
		/// nothing.
		/// </summary>
		public MouseEventArgs mouseEvent = null;
        
		/// <summary>
		/// GdiForm instances stacked over this one. Order is draw order: later entries draw on top,
		/// are hit-tested first and, when one is a dialog, limit input to it and those after it.
		/// </summary>
		public ArrayList overlays = new ArrayList();
		public bool showgrid = false;

		/// <summary>
		/// Rubber-band corners in screen-relative coordinates. Point.Empty in either means no band,
		/// so a corner at exactly 0,0 is treated as absent.
		/// </summary>
		private Point startPoint = Point.Empty;
		private Point stopPoint = Point.Empty;
		/// <summary>
		/// True while Shift is held in edit mode. A press then starts a band instead of a
		/// selection, and MouseReleased skips all its work except clearing mousedown.
		/// </summary>
		public bool shiftdown = false;
		/// <summary>
		/// Press and release points compared in MouseReleased: equal points mean a click without a
		/// drag, which cycles the selection through stacked items.
		/// </summary>
		public Point startspot = Point.Empty;
		public Point stopspot = Point.Empty;
        
		/// <summary>
		/// Resize and move handles of the current selection, rebuilt by DrawCurrentSelection: four
		/// corner squares at indexes 0 to 3, then the body or browser drag bar at 4.
		/// </summary>
		public ArrayList scaleBoxes = new ArrayList();
		/// <summary>
		/// Index into scaleBoxes of the corner handle being dragged; -1 means no resize, which lets
		/// a SizeAll cursor move the selection instead.
		/// </summary>
		public int scaler = -1;
		/// <summary>
		/// Button being edited in edit mode, chosen through setSelection and drawn with white
		/// dashes and handles.
		/// </summary>
		public PicButton selection = null;
		/// <summary>
		/// True between press and release. Slider updates, group drags and resizes in MouseMoved
		/// act only while it is set.
		/// </summary>
		public bool mousedown = false;
		public int buttonid = 1;
		/// <summary>
		/// Turns on the dark veil drawn by DrawDownloadingWarning; Ctrl+S sets it and SaveOff
		/// clears it one second later.
		/// </summary>
		public bool downloading = false;
		/// <summary>
		/// Pointer position seen on the last processed move, so repeated events at the same spot
		/// skip hover and edit work.
		/// </summary>
		public Point lastMousePoint = new Point(0, 0);
		/// <summary>
		/// Anchor for drag deltas: a move adds the difference between the new pointer and this
		/// point, then stores the new pointer here.
		/// </summary>
		public Point selectionPoint = new Point(0, 0);
		public bool controlDown = false;
		/// <summary>
		/// Buttons inside the current rubber band, rebuilt on each band drag and then moved,
		/// copied, cut or deleted as a group.
		/// </summary>
		public ArrayList multipleSelections = new ArrayList();

		/// <summary>
		/// Button that has keyboard focus or hover. Arrow navigation starts from it and Return runs
		/// it, so getNextPicButton needs it non-null.
		/// </summary>
		public PicButton currentButton = null;
		/// <summary>
		/// Button armed by a press. Tap mode runs it at once; otherwise MouseReleased runs it,
		/// unless MouseMoved cleared it because the pointer left the current button while pressed.
		/// </summary>
		public PicButton executeButton = null;

		public PicButton lastInputButton = null;
		/// <summary>
		/// Input box that typed text goes to. setDefaultButton sets it, and GetInputButton and
		/// GetInputButtonBelow hand it out only while it is still among the form's buttons.
		/// </summary>
		public PicButton lastRealInputButton = null;

		/// <summary>
		/// Focus parked by SaveCurrentButton until RestoreCurrentButton puts it back.
		/// </summary>
		private PicButton oldCurrentButton = null;

		/// <summary>
		/// Cursor last passed to SetCursor. GetCursor returns this field, not the window's real
		/// cursor, so the cursor tests in the handlers see only cursors set through SetCursor.
		/// </summary>
		public Cursor tmpcursor = Cursors.Default;
        
		/// <summary>
		/// Both Invalidate overloads forward to the current screen and do nothing while there is
		/// none.
		/// </summary>
		public void Invalidate()
		{
			if(control.currentscreen != null)
				control.currentscreen.Invalidate();
		}
        
		public void Invalidate(Rectangle rect)
		{
			if(control.currentscreen != null)
				control.currentscreen.Invalidate(rect);
		}
        
		/// <summary>
		/// Forces an immediate repaint by calling the screen's Update through Invoke, which
		/// marshals to the UI thread and blocks until it has run; worker threads such as
		/// ExecuteButton rely on that.
		/// </summary>
		public void Update()
		{
			if(control.currentscreen != null)
				control.currentscreen.Invoke(new MethodInvoker(control.currentscreen.Update));
		}
        
		/// <summary>
		/// control and formName are set first because initializeForm builds the FormSkin from
		/// control and this form.
		/// </summary>
		public GdiForm(Control c, string formname)
		{
			control = c;
			formName = formname;
			InitializeComponent();
			initializeForm();
		}
		/// <summary>
		/// Returns formName, so a form appears by its name wherever it is turned into text.
		/// </summary>
		public override string ToString()
		{
			return formName;
		}
		/// <summary>
		/// Builds an empty shell: control and formSkin stay null until the caller assigns them.
		/// </summary>
		public GdiForm()
		{
			InitializeComponent();            
		}

		/// <summary>
		/// Replays the saved mouseEvent as a release on a new thread, so MouseReleased runs off the
		/// caller's thread.
		/// </summary>
		public void MouseReleasedThread()
		{
			Thread th = new Thread(new ThreadStart(FakeMouseRelease));
			th.Start();
		}
		
		private void FakeMouseRelease()
		{
			if(mouseEvent != null)
				MouseReleased(new Object(), mouseEvent);
		}

		/// <summary>
		/// Parks the focused button and clears focus. A second call while parked does nothing,
		/// since currentButton is already null, so the first parked button survives.
		/// </summary>
		public void SaveCurrentButton()
		{
			if(currentButton != null)
			{
				oldCurrentButton = currentButton;
				currentButton = null;
			}
		}

		/// <summary>
		/// Gives focus back to the parked button, or re-enters the present one when nothing is
		/// parked; with neither, nothing happens.
		/// </summary>
		public void RestoreCurrentButton()
		{
			if(oldCurrentButton != null)
			{
				currentButton = oldCurrentButton;
				currentButton.enterPicButton(this, false);
				oldCurrentButton = null;
			}
			else
			{
				if(currentButton != null)
					currentButton.enterPicButton(this, false);
			}
		}

		/// <summary>
		/// Without usedefault the current button is kept, or, if there is none, a default is picked
		/// as below. A defaultNav button wins, then the first enter area, except on the splash
		/// screen.
		/// </summary>
		public void setDefaultButton()
		{
			// checknavigation becomes true only when usedefault is off and nothing has focus,
			// which routes the code into the same scan that usedefault uses.
			bool checknavigation = false;
			if(!formSkin.usedefault)
			{
				if(currentButton != null)
				{
					currentButton.enterPicButton(this, false, true);
					if(formSkin.usedefault || checknavigation)
					{
						ArrayList buttons = GetEnterAreas();
						for(int i=0; i<buttons.Count; i++)
						{
							PicButton temppb = (PicButton) buttons[i];
							if(temppb != currentButton)
							{
								setDefaultStatus(temppb);
							}
						}
					}
					Invalidate();
				}
				else
					checknavigation = true;
			}

			// placedefault records whether any defaultNav button took focus; firstButton is the
			// fallback, the first entry of the enter areas.
			bool placedefault = false;
			PicButton firstButton = null;
			PicButton oldcurrentbutton = currentButton;
			bool exitpicbutton = false;
			if(formSkin.usedefault || checknavigation)
			{
				ArrayList buttons = GetEnterAreas();
				for(int i=0; i<buttons.Count; i++)
				{
					PicButton temppb = (PicButton) buttons[i];

					if(firstButton == null)
					{
						firstButton = temppb;
					}
				
					// Each defaultNav button is entered as it is met, so with several the last one
					// in enter-area order keeps focus. Every other button is reset through
					// setDefaultStatus.
					if(temppb.defaultNav)
					{
						currentButton = temppb;
						temppb.enterPicButton(this, false, true);
						Invalidate();
						placedefault = true;
					}
					else
					{
						if(temppb == oldcurrentbutton)
						{
							exitpicbutton = true;
						}
						setDefaultStatus(temppb);
					}

					// The last plain input box in the enter areas becomes the target for typed
					// text.
					if(temppb.IsInputButton() && temppb.category == null)
					{
						lastRealInputButton = temppb;
					}
				}
			}

			// The old focus is exited once, after the scan, and only when the scan reset it to its
			// default look.
			if(exitpicbutton)
			{
				oldcurrentbutton.exitPicButton(this, false);
			}

			// Fallback when no defaultNav button exists: the first enter area takes focus. The
			// SPLASH form, compared in upper case, gets no such fallback.
			if(!placedefault && formName.ToUpper() != "SPLASH" && firstButton != null)
			{
				currentButton = firstButton;
				firstButton.enterPicButton(this, false, true);
				Invalidate();
			}
		}

		/// <summary>
		/// Registers the up, down and enter images of each animated button with ImageAnimator,
		/// whose frame ticks call OnFrameChanged. Only enter areas are used, so buttons under an
		/// open overlay do not animate.
		/// </summary>
		public void startAnimations()
		{
			if(control.xlobbyobj.animations)
			{
				ArrayList buttons = GetEnterAreas();
				for(int i=0; i<buttons.Count; i++)
				{
					PicButton temppb = (PicButton) buttons[i];
					if(temppb.animated)
					{
						AnimateImage(temppb.GetUp());
						AnimateImage(temppb.GetDown());
						AnimateImage(temppb.GetEnter());
					}
				}
			}
		}

		/// <summary>
		/// Unregisters the same images. Unlike startAnimations it ignores the animations setting,
		/// so it can always undo an earlier start.
		/// </summary>
		public void stopAnimations()
		{
			ArrayList buttons = GetEnterAreas();
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temppb = (PicButton) buttons[i];
				if(temppb.animated)
				{
					StopAnimation(temppb.GetUp());
					StopAnimation(temppb.GetDown());
					StopAnimation(temppb.GetEnter());
				}
			}
		}

		/// <summary>
		/// Each call wraps OnFrameChanged in a new delegate; delegates to the same method on the
		/// same object compare equal, which is what lets StopAnimation match them.
		/// </summary>
		public void AnimateImage(Image image)
		{
			ImageAnimator.Animate(image, new EventHandler(this.OnFrameChanged));
		}

		public void StopAnimation(Image image)
		{
			ImageAnimator.StopAnimate(image, new EventHandler(this.OnFrameChanged));
		}

		private void OnFrameChanged(Object o, EventArgs e)
		{
			// Frame updates share the paint lock with DrawToGraphics so a frame never changes in
			// the middle of a paint. Only the union of animated rects is repainted.
			Monitor.Enter(control.paintKey);
			// Any exception from UpdateFrames is dropped, so Monitor.Exit below is still reached
			// and painting is not left locked.
			try
			{
				ImageAnimator.UpdateFrames();
			}
			catch(Exception)
			{}
			Monitor.Exit(control.paintKey);

			// Rectangle.Empty means nothing found yet. The first animated rect seeds the area and
			// later ones are unioned, e.g. 10,10,20,20 and 50,10,20,20 give 10,10,60,20.
			Rectangle inval = Rectangle.Empty;
			ArrayList buttons = GetEnterAreas();
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temppb = (PicButton) buttons[i];
				if(temppb.animated)
				{
					if(inval == Rectangle.Empty)
						inval = temppb.rect;
					else
						inval = Rectangle.Union(inval, temppb.rect);
				}
			}
			if(inval != Rectangle.Empty)
			{
				Invalidate(inval);
			}
		}

		/// <summary>
		/// Virtual and called from the base constructor, so an override runs before the subclass
		/// constructor body.
		/// </summary>
		public virtual void initializeForm()
		{
			formSkin = new FormSkin(control, this);
		}

		public void ToggleBrowser()
		{
			ArrayList buttons = GetButtons();

			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temppb = (PicButton) buttons[i];
				if(temppb.axWebBrowser1 != null)
				{
				}
			}
		}

		/// <summary>
		/// Stopping before starting means no image is registered with ImageAnimator twice. While
		/// paused, animations are left as they were.
		/// </summary>
		public virtual void ShowMe()
		{
			if(!paused)
			{
				if(control.xlobbyobj.animations)
				{
					stopAnimations();
					startAnimations();
				}
				else
					stopAnimations();
			}
			// Background and default focus are set up before browsers are attached.
			loadBackground();
			
			setDefaultButton();

			bool directmouse = false;
			// Browser controls are handed to the screen through Invoke so they are added on its UI
			// thread. Any browser switches the screen to MouseAlwaysOn; otherwise it uses
			// MouseChecker.
			ArrayList buttons = GetButtons();
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temppb = (PicButton) buttons[i];
				if(temppb.axWebBrowser1 != null && control.currentscreen != null)
				{
					myDelegateBrowser showWebBrowser = new myDelegateBrowser( control.currentscreen.AddBrowser );
					control.currentscreen.Invoke( showWebBrowser, new Object []{ temppb.axWebBrowser1 } );
					directmouse = true;
				}
			}
			if(control.currentscreen != null)
			{
				if(directmouse)
				{
					control.currentscreen.MouseAlwaysOn();
				}
				else
					control.currentscreen.MouseChecker();
			}
		}
		/// <summary>
		/// Matches AddBrowser and RemoveBrowser, so either can be passed to Invoke with the browser
		/// as the only argument.
		/// </summary>
		public delegate void myDelegateBrowser(System.Windows.Forms.WebBrowser browser);
		
		/// <summary>
		/// Runs the skin's enter event on a new thread so showing a form is not held up by it.
		/// StartExitEvent does the same for the exit event, and the two threads are not ordered.
		/// </summary>
		public void StartEnterEvent()
		{
			Thread th = new Thread(new ThreadStart(EnterEvent));
			th.Start();
		}

		private void EnterEvent()
		{
			if(formSkin.enterEventHolder != null)
			{

				formSkin.enterEventHolder.Run(control);
			}
		}

		private void ExitEvent()
		{
			if(formSkin.exitEventHolder != null)
			{
				formSkin.exitEventHolder.Run(control);
			}
		}

		/// <summary>
		/// Undoes ShowMe: animations stop, the background is released and each browser is removed
		/// on the screen's thread.
		/// </summary>
		public virtual void HideMe()
		{
			stopAnimations();
			unloadBackground();

			ArrayList buttons = GetButtons();

			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temppb = (PicButton) buttons[i];
				if(temppb.axWebBrowser1 != null && control.currentscreen != null)
				{
					myDelegateBrowser showWebBrowser = new myDelegateBrowser( control.currentscreen.RemoveBrowser );
					control.currentscreen.Invoke( showWebBrowser, new Object []{ temppb.axWebBrowser1 } );
				}
			}
		}


		public void StartExitEvent()
		{
			Thread th = new Thread(new ThreadStart(ExitEvent));
			th.Start();
		}


		/// <summary>
		/// Paints back to front under control.paintKey: background stretched to the screen or plain
		/// black, grid, buttons, selection and nav outlines, the saving veil, group and band
		/// outlines, and the slide picture last so it hides the rest.
		/// </summary>
		public virtual void DrawToGraphics(Graphics g)
		{
			Monitor.Enter(control.paintKey);

			if(formSkin.backgroundBrush != null)
			{
				g.DrawImage(formSkin.backgroundBrush.Image, new Rectangle(0, 0, control.screenRect.Width, control.screenRect.Height));
			}
			else
			{
				SolidBrush b = new SolidBrush(Color.FromArgb(0, 0, 0));
				g.FillRectangle(b, control.screenRect);
			}

			DrawGrid(g);

			if(formSkin != null)
			{
				ArrayList buttonsForm = GetButtons();
				GdiDraw.DrawFormButtons(g, buttonsForm, control);
				// Only the list GetButtons just built is cleared; the skins' own button lists are
				// untouched.
				buttonsForm.Clear();
			}

			DrawCurrentSelection(g);
			DrawNavSelection(g);

			DrawDownloadingWarning(g);
			DrawMultipleSelections(g);
			DrawMultiBox(g);
			DrawSlide(g);

			Monitor.Exit(control.paintKey);
		}

		/// <summary>
		/// Base screen buttons come first and overlays after, so later items draw on top and are
		/// hit-tested first when scanning backwards.
		/// </summary>
		public ArrayList GetButtons()
		{
			// A new list on each call, so callers may reorder or clear it without touching any
			// skin.
			ArrayList aloverlays = new ArrayList();

			if(formSkin != null)
				aloverlays.AddRange(formSkin.buttonPositions.buttons);

			for(int i=0; i<overlays.Count; i++)
			{
				GdiForm form = (GdiForm) overlays[i];
				if(form.formSkin != null)
					aloverlays.AddRange(form.formSkin.buttonPositions.buttons);
			}

			return aloverlays;
		}

		/// <summary>
		/// Same buttons as GetButtons in the opposite layer order: overlays first, this form's own
		/// buttons last.
		/// </summary>
		public ArrayList GetButtonsRev()
		{
			ArrayList aloverlays = new ArrayList();
            
			for(int i=0; i<overlays.Count; i++)
			{
				GdiForm form = (GdiForm) overlays[i];
				if(form.formSkin != null)
					aloverlays.AddRange(form.formSkin.buttonPositions.buttons);
			}

			if(formSkin != null)
				aloverlays.AddRange(formSkin.buttonPositions.buttons);


			return aloverlays;
		}
        
		/// <summary>
		/// Buttons of all overlays, without this form's own and without the dialog cut-off.
		/// </summary>
		public ArrayList GetOverlayButtons()
		{
			ArrayList aloverlays = new ArrayList();

			for(int i=0; i<overlays.Count; i++)
			{
				GdiForm form = (GdiForm) overlays[i];
				if(form.formSkin != null)
					aloverlays.AddRange(form.formSkin.buttonPositions.buttons);
			}

			return aloverlays;
		}

		/// <summary>
		/// Only overlays from the last dialog overlay upward take input; layers below a dialog are
		/// skipped. With no dialog all overlays are used.
		/// </summary>
		public ArrayList GetOverlayLayerButtons()
		{
			ArrayList aloverlays = new ArrayList();

			int startIndex = 0;
			// The scan runs to the end so the last dialog wins, e.g. overlays A, B(dialog), C,
			// D(dialog), E give startIndex 3 and only D and E.
			for(int j=0; j<overlays.Count; j++)
			{
				GdiForm tempform = (GdiForm) overlays[j];
				if(tempform.overlaydialog)
					startIndex = j;
			}

			for(int i=startIndex; i<overlays.Count; i++)
			{
				GdiForm form = (GdiForm) overlays[i];
				if(form.formSkin != null)
					aloverlays.AddRange(form.formSkin.buttonPositions.buttons);
			}

			return aloverlays;
		}

		/// <summary>
		/// With any overlay open only overlay buttons take input, so the base screen is inert.
		/// </summary>
		public ArrayList GetEnterAreas()
		{
			// The local bool shadows the overlays field; this.overlays is the list.
			bool overlays = false;
			if(this.overlays.Count > 0)
				overlays = true;
			ArrayList entrareas = GetButtons();
			if(overlays)
			{
				entrareas = GetOverlayLayerButtons();
			}
			return entrareas;
		}

		/// <summary>
		/// Matches name with a case-sensitive Equals across all layers, including base buttons
		/// hidden under overlays; null when nothing matches.
		/// </summary>
		public PicButton getPicButton(string name)
		{
			ArrayList buttons = GetButtons();
			PicButton temppb = null;
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temppicbutton = (PicButton) buttons[i];
				// No break is used, so the last button with that name wins. The finders below stop
				// at the first match.
				if(temppicbutton.name.Equals(name))
				{
					temppb = temppicbutton;
				}
			}
			return temppb;
		}
        
		/// <summary>
		/// First button, across all layers in GetButtons order, whose text matches ignoring case;
		/// null when none does.
		/// </summary>
		public PicButton getPicButtonByText(string text)
		{
			ArrayList buttons = GetButtons();
			PicButton temppb = null;
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temppicbutton = (PicButton) buttons[i];
				// Case-insensitive, unlike the IndexOf searches below, which are case-sensitive.
				if(temppicbutton.text.ToUpper() == text.ToUpper())
				{
					temppb = temppicbutton;
					break;
				}
			}
			return temppb;
		}
		/// <summary>
		/// First button whose text contains the given text. An empty string matches the first
		/// button, since IndexOf of an empty string is 0.
		/// </summary>
		public PicButton getPicButtonByTextIndex(string text)
		{
			ArrayList buttons = GetButtons();
			PicButton temppb = null;
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temppicbutton = (PicButton) buttons[i];
				if(temppicbutton.text.IndexOf(text) != -1)
				{
					temppb = temppicbutton;
					break;
				}
			}
			return temppb;
		}

		/// <summary>
		/// Every button whose text contains the given text. MouseMoved uses it with "page%" to
		/// repaint page indicators after a scroll.
		/// </summary>
		public ArrayList getPicButtonsByTextIndex(string text)
		{
			ArrayList buttons = new ArrayList();
			ArrayList btns = GetButtons();
			for(int i=0; i<btns.Count; i++)
			{
				PicButton temppicbutton = (PicButton) btns[i];
				if(temppicbutton.text.IndexOf(text) != -1)
				{
					buttons.Add(temppicbutton);
				}
			}
			return buttons;
		}

        
		/// <summary>
		/// Uses the same dialog cut-off as GetOverlayLayerButtons but returns the forms: all
		/// overlays when none is a dialog, an empty list when there are no overlays.
		/// </summary>
		public ArrayList GetOverlaysToRemove()
		{
			ArrayList aloverlays = new ArrayList();

			int startIndex = 0;
			for(int j=0; j<overlays.Count; j++)
			{
				GdiForm tempform = (GdiForm) overlays[j];
				if(tempform.overlaydialog)
					startIndex = j;
			}

			for(int i=startIndex; i<overlays.Count; i++)
			{
				GdiForm form = (GdiForm) overlays[i];
				aloverlays.Add(form);
			}
            
			return aloverlays;
		}
        
		/// <summary>
		/// The cross-hatch grid shows only in edit mode while showgrid is on; Space toggles it in
		/// KeyDowned.
		/// </summary>
		public void DrawGrid(Graphics g)
		{
			if(paused)
			{
				if(showgrid)
				{
					HatchBrush h = new HatchBrush(HatchStyle.Cross, Color.White, Color.Transparent);
					g.FillRectangle(h, control.screenRect);
				}
			}
		}

		public Rectangle GetOverlayRect()
		{
			int width = control.screenRect.Width;
			int height = control.screenRect.Height;
			// Forms whose name starts with "ppc" use a fixed 240x320 area instead of the screen
			// size.
			if(formName.StartsWith("ppc"))
			{
				width = 240;
				height = 320;
			}

			// The overlay is a square half the screen width, centred. E.g. 1024x768 gives 512x512
			// at 256,128. On "ppc" forms it covers the whole 240x320.
			int newwidth = width / 2;
			int newX = width / 2;
			int newY = height / 2;

			newX = newX - (newwidth / 2);
			newY = newY - (newwidth / 2);


			Rectangle inval = Rectangle.Empty;

			if(!formName.StartsWith("ppc"))
				inval = new Rectangle(newX, newY, newwidth, newwidth);
			else
				inval = new Rectangle(0, 0, width, height);

			return inval;
		}

		/// <summary>
		/// Shown only while control.showPicture is on and a picture exists. The black fill reaches
		/// one pixel past each edge before the picture is stretched over the screen.
		/// </summary>
		private void DrawSlide(Graphics g)
		{
			if(control.showPicture)
			{
				if(control.picture != null)
				{
					Rectangle screen = new Rectangle(-1, -1, control.screenRect.Width+1, control.screenRect.Height+1);
					g.FillRectangle(new SolidBrush(Color.Black), screen);
					g.DrawImage(control.picture, 0, 0, control.screenRect.Width, control.screenRect.Height);
				}
			}
		}

		/// <summary>
		/// percent is the filled fraction of the bar: values above 1, or small enough to round to
		/// zero pixels, draw nothing. E.g. 0.5 on a 200-pixel-wide image in a 100-wide rect copies
		/// the left 100 source pixels into 50. Vertically, 0.25 on an 80-high image in a 40-high
		/// rect copies source rows 60 to 80 into the bottom 10 pixels, starting at rect.Y+30.
		/// </summary>
		public void DrawScalelableBar(Graphics g, PicButton pb, Control control, float percent)
		{
			if(pb != null)
			{
				Image imagebar = pb.getImage(control);
				float extra = percent;

                
				if(pb.rect.Width > pb.rect.Height)
				{
					// Horizontal bars draw the left fraction of the image. Vertical bars draw the
					// bottom fraction, so they fill from the bottom up.
					int width = (int)(extra*imagebar.Width);
					int newwidth = (int)(extra*pb.rect.Width);

					if(width > 0 && extra <= 1.0f)
					{
						Rectangle source = new Rectangle(0, 0, width, imagebar.Height);
						Rectangle destination =  new Rectangle(pb.rect.X, pb.rect.Y, newwidth, pb.rect.Height);

						if(imagebar!=null)
							g.DrawImage(imagebar, destination, source, GraphicsUnit.Pixel);
					}
				}
				else
				{
					float height = (int)(extra*imagebar.Height);
					float newheight = (int)(extra*pb.rect.Height);

					if(height > 0 && extra <= 1.0f)
					{
						RectangleF source = new RectangleF(0, imagebar.Height-height, imagebar.Width, height);
						RectangleF destination =  new RectangleF(pb.rect.X, pb.rect.Y+(pb.rect.Height-newheight), pb.rect.Width, newheight);

						if(imagebar != null)
						{
							g.DrawImage(imagebar, destination, source, GraphicsUnit.Pixel);
						}
					}
				}
			}
            
		}

		/// <summary>
		/// Covers the whole screen with black at alpha 150 while downloading is set.
		/// </summary>
		public void DrawDownloadingWarning(Graphics g)
		{
			if(downloading)
			{
				Rectangle m = new Rectangle(0, 0, control.screenRect.Width, control.screenRect.Height);
				g.FillRectangle(new SolidBrush(Color.FromArgb(150,0,0,0)), m);
			}
		}

		/// <summary>
		/// Draws the lime band only in edit mode when both corners are set. Going through
		/// GetMultiRectangle also refreshes multirect on each paint.
		/// </summary>
		public void DrawMultiBox(Graphics g)
		{
			if(paused)
			{
				if(startPoint != Point.Empty && stopPoint != Point.Empty)
				{
					Pen tmppen = new Pen(Color.Lime);
					tmppen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
					tmppen.Width = 3;
					Rectangle rect = GetMultiRectangle(startPoint, stopPoint);
					if(rect != Rectangle.Empty)
						g.DrawRectangle(tmppen, rect);
				}
			}
		}

		/// <summary>
		/// Group members get yellow dashes; the single selection is skipped because
		/// DrawCurrentSelection outlines it in white.
		/// </summary>
		public void DrawMultipleSelections(Graphics g)
		{
			if(paused)
			{
				for(int i=0; i<multipleSelections.Count; i++)
				{
					PicButton temppb = (PicButton) multipleSelections[i];
					if(temppb != selection)
					{
						Pen tmppen = new Pen(Color.Yellow);
						tmppen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
						g.DrawRectangle(tmppen, temppb.rect);
					}
				}
			}
		}

		/// <summary>
		/// Handles are 5x5 squares just outside each corner, e.g. rect 100,100,50,40 gives handles
		/// at 95,95, 150,95, 95,140 and 150,140.
		/// </summary>
		public void DrawCurrentSelection(Graphics g)
		{
			if(selection != null)
			{
				SolidBrush whitebrush = new SolidBrush(Color.White);
				Pen whitepen = new Pen(Color.White);
				whitepen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				g.DrawRectangle(whitepen, selection.rect);
				int x = selection.rect.X;
				int y = selection.rect.Y;
				int r = selection.rect.X + selection.rect.Width;
				int b = selection.rect.Y + selection.rect.Height;
				int extra = 5;

				Rectangle topleftbox = new Rectangle(x-extra, y-extra, extra, extra);
				Rectangle toprightbox = new Rectangle(r, y-extra, extra, extra);
				Rectangle bottomleftbox = new Rectangle(x-extra, b, extra, extra);
				Rectangle bottomrightbox = new Rectangle(r, b, extra, extra);

				g.FillRectangle(whitebrush, topleftbox);
				g.FillRectangle(whitebrush, toprightbox);
				g.FillRectangle(whitebrush, bottomleftbox);
				g.FillRectangle(whitebrush, bottomrightbox);

				// scaleBoxes is rebuilt on every paint, so the hit tests in MouseMoved always use
				// the handles from the last frame drawn.
				scaleBoxes.Clear();
				scaleBoxes.Add(topleftbox);
				scaleBoxes.Add(toprightbox);
				scaleBoxes.Add(bottomleftbox);
				scaleBoxes.Add(bottomrightbox);

				if(selection.axWebBrowser1 != null)
				{
					// Example: a browser rect at x 100 and width 300 gives a bar 280 wide at x
					// 110, 20 high, with its top 24 pixels above the rect.
					int middle = selection.rect.Width/2;
					int width = selection.rect.Width-20;
					int height = 20;

					int newx = x+middle-(width/2);

					// A web browser control covers its own rect and would take the mouse, so a
					// drag bar is drawn 4 pixels above it instead of using the rect body.
					Rectangle controlbox = new Rectangle(newx, y-height-4, width, height);

					g.FillRectangle(whitebrush, controlbox);

					scaleBoxes.Add(controlbox);
				}
				else
				{
					scaleBoxes.Add(selection.rect);
				}
			}
		}

		/// <summary>
		/// The editor's nav field holds a button hashcode. The button it names in the enter areas
		/// gets a green-yellow outline, whether or not the form is paused.
		/// </summary>
		public void DrawNavSelection(Graphics g)
		{
			if(control != null && control.skinEditor != null)
			{
				if(control.skinEditor.nav != "")
				{
					PicButton hashpb = getPicButtonHash(control.skinEditor.nav);
					if(hashpb != null)
					{
						Pen yellowpen = new Pen(Color.GreenYellow);
						yellowpen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
						g.DrawRectangle(yellowpen, hashpb.rect);
					}
				}
			}
		}

		/// <summary>
		/// Loads only when no background is held, so repeated ShowMe calls reuse it; HideMe
		/// releases it through unloadBackground.
		/// </summary>
		public void loadBackground()
		{
			if(formSkin.backgroundBrush == null)
			{
				formSkin.LoadBackground();
			}
		}

		public void unloadBackgroundSafe()
		{
			formSkin.unloadBackgroundSafe();
		}
        
		public void unloadBackground()
		{
			formSkin.unloadBackground();
		}
        
		public void stopVideo()
		{
		
		}
        
		/// <summary>
		/// Syncs toggle-button looks on every form in control.gdiForms, not just this one, from
		/// flags on control and its playlist: "down" when the flag is set, "up" when not. Each id
		/// is found with getPicButtonById, so only the first match on a form changes.
		/// </summary>
		public void ToggleButtons()
		{
			for(int i=0; i<control.gdiForms.Count; i++)
			{
				GdiForm tempform = (GdiForm) control.gdiForms[i];

				PicButton addtrackbtn = tempform.getPicButtonById("addtrack");
				// addtrack and playtrack are set as an opposite pair, and playtrack is only
				// touched here when an addtrack button exists.
				PicButton playatrackbtn = tempform.getPicButtonById("playtrack");

				if(addtrackbtn != null)
				{
					if(control.GetAddTrack())
					{
						addtrackbtn.setStatus("down");
						if(playatrackbtn != null)
							playatrackbtn.setStatus("up");
					}
					else
					{
						addtrackbtn.setStatus("up");
						if(playatrackbtn != null)
							playatrackbtn.setStatus("down");
					}
				}			


				// The same local variables are reused for the album, playlist and m3u groups,
				// whose buttons are set independently of each other.
				addtrackbtn = tempform.getPicButtonById("addalbum");
				playatrackbtn = tempform.getPicButtonById("playalbum");
				PicButton openalbumbtn = tempform.getPicButtonById("openalbum");

				if(addtrackbtn != null)
				{
					if(control.addalbum)
						addtrackbtn.setStatus("down");
					else
						addtrackbtn.setStatus("up");
				}	
			
				if(playatrackbtn != null)
				{
					if(control.playalbum)
						playatrackbtn.setStatus("down");
					else
						playatrackbtn.setStatus("up");
				}	

				if(openalbumbtn != null)
				{
					if(control.openalbum)
						openalbumbtn.setStatus("down");
					else
						openalbumbtn.setStatus("up");
				}	

				addtrackbtn = tempform.getPicButtonById("addplaylist");
				playatrackbtn = tempform.getPicButtonById("playplaylist");

				if(addtrackbtn != null)
				{
					if(control.addplaylist)
						addtrackbtn.setStatus("down");
					else
						addtrackbtn.setStatus("up");
				}	
			
				if(playatrackbtn != null)
				{
					if(control.playplaylist)
						playatrackbtn.setStatus("down");
					else
						playatrackbtn.setStatus("up");
				}	

				addtrackbtn = tempform.getPicButtonById("snaptrack");

				if(addtrackbtn != null)
				{
					if(control.snaptrack)
						addtrackbtn.setStatus("down");
					else
						addtrackbtn.setStatus("up");
				}	
			
				addtrackbtn = tempform.getPicButtonById("mimic");

				if(addtrackbtn != null)
				{
					if(control.mimic)
						addtrackbtn.setStatus("down");
					else
						addtrackbtn.setStatus("up");
				}	


				addtrackbtn = tempform.getPicButtonById("mute");

				if(addtrackbtn != null)
				{
					if(control.playList.mute)
						addtrackbtn.setStatus("down");
					else
						addtrackbtn.setStatus("up");
				}	

				addtrackbtn = tempform.getPicButtonById("equalizer");

				if(addtrackbtn != null)
				{
					if(control.playList.eqon)
						addtrackbtn.setStatus("down");
					else
						addtrackbtn.setStatus("up");
				}

				addtrackbtn = tempform.getPicButtonById("pause");

				if(addtrackbtn != null)
				{
					if(control.playList.paused)
						addtrackbtn.setStatus("down");
					else
						addtrackbtn.setStatus("up");
				}	

				addtrackbtn = tempform.getPicButtonById("m3uplay");
				playatrackbtn = tempform.getPicButtonById("m3udelete");
				openalbumbtn = tempform.getPicButtonById("m3udown");
				
				PicButton m3uup = tempform.getPicButtonById("m3uup");

				if(addtrackbtn != null)
				{
					if(control.m3uplay)
						addtrackbtn.setStatus("down");
					else
						addtrackbtn.setStatus("up");
				}	

				if(playatrackbtn != null)
				{
					if(control.m3udelete)
						playatrackbtn.setStatus("down");
					else
						playatrackbtn.setStatus("up");
				}	

				if(openalbumbtn != null)
				{
					if(control.m3udown)
						openalbumbtn.setStatus("down");
					else
						openalbumbtn.setStatus("up");
				}
			
				if(m3uup != null)
				{
					if(control.m3uup)
						m3uup.setStatus("down");
					else
						m3uup.setStatus("up");
				}

			}
		}

		public virtual void executeCommand(string command, PicButton pb)
		{
			// Prefixes: "nowplaying>" and "next>" select a track in a named category. "command:"
			// runs "type:action[:params...]". "show>" takes one to three '>'-separated parts.
			if(command.StartsWith("nowplaying>"))
			{
				// Replace removes every occurrence, not only the prefix; e.g. "nowplaying>Albums"
				// gives the category name "Albums".
				command = command.Replace("nowplaying>","");
				Category c = control.getCategoryByName(command);
				if(c != null)
				{
					if(control.playList.playing != null)
					{
						c.SetAlbumTrackSelection(control.playList.playing.parameter);
					}
				}
				// invalCatAt is stamped even when the category or the playing item is missing.
				control.invalCatAt = DateTime.Now;
			}
			else if(command.StartsWith("next>"))
			{
				command = command.Replace("next>","");
				Category c = control.getCategoryByName(command);
				if(c != null)
				{
					if(control.playList.nextToPlay != null)
					{
						c.SetAlbumTrackSelection(control.playList.nextToPlay.parameter);
					}
				}
				control.invalCatAt = DateTime.Now;
			}
			else if(command.StartsWith("command:"))
			{
				command = command.Substring("command:".Length);
				if(command != "")
				{
					// E.g. "music:eq:3:40" gives type "music", action "eq" and parameters "3" and
					// "40", and then band button "eqband3" is repainted. Fewer than two parts does
					// nothing.
					string[] commandactions = command.Split(':');

					if(commandactions.Length >= 2)
					{
						Command cmd = new Command(commandactions[0], commandactions[1]);
						ArrayList parms = new ArrayList();
						for(int i=2; i<commandactions.Length; i++)
						{
							parms.Add(commandactions[i]);
						}
						cmd.parameters = parms;
						cmd.Run(control);

						// Equaliser changes repaint only their band button, named "eqband" plus
						// the first parameter.
						if(commandactions[0] == "music" && commandactions[1] == "eq" && commandactions.Length >= 3)
						{
							PicButton bandbutton = getPicButtonById("eqband"+commandactions[2]);
							if(bandbutton != null)
								Invalidate(bandbutton.rect);
						}
						else
							Invalidate();
					}
				}
			}
			else if(command.StartsWith("show>"))
			{
				// Example "show>a>b>c" adds "a" to the typed total, compares the total with "b"
				// and opens form "c" on a match. A single part is typed into control.currentForm,
				// which may be another form. Two parts "a>b" jump category "b" to entries starting
				// with "a". Four or more parts are ignored.
				string input = command.Replace("show>", "");
				string[] keysToSearch = input.Split('>');
				if(keysToSearch.Length == 1)
				{
					control.currentForm.CategorySetInput(keysToSearch[0], true);
				}
				else if(keysToSearch.Length == 2)
				{
					Category c = control.getCategoryByName(keysToSearch[1]);
					if(c != null)
						c.GotoPageDisplayStartsWith(keysToSearch[0], this);
				}
				else if(keysToSearch.Length == 3)
				{
					string input2 = keysToSearch[0];
					string password = keysToSearch[1];
					string formname = keysToSearch[2];
					// Typed input builds up in temppassword, and the form opens once the total
					// equals the given value.
					formSkin.temppassword += input2;
					if(formSkin.temppassword == password)
					{
						control.GotoFormByName(formname);
					}
				}
			}

		}

		/// <summary>
		/// Outside client mode the screen converts the point, which needs a current screen; in
		/// client mode the point is returned as is.
		/// </summary>
		public Point getRelativeCursorPoint(Point p)
		{
			if(!control.clientmode)
				return control.currentscreen.getRelativeCursorPoint(p);

			return p;
		}

		/// <summary>
		/// Order matters here. A shown picture is dismissed first and ends the click, then a locked
		/// mouse ends it, then edit-mode selection bookkeeping, slider updates and finally the
		/// button hit test run.
		/// </summary>
		public virtual void MouseClicked(Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ArrayList buttons = GetEnterAreas();

			if(control.showPicture)
			{
				control.showPicture = false;
				if(control.slideshow != null)
				{
					control.slideshow.Abort();
					control.slideshow = null;
				}
				Invalidate();
				return;
			}

			// The lock is checked after the picture test, so a click can still dismiss a picture
			// while the mouse is locked.
			if(control.mouselock)
				return;

			Point tempp = getRelativeCursorPoint(new Point(e.X, e.Y));

			// startspot is compared with stopspot on release to tell a click from a drag.
			startspot = tempp;

			bool normalflag = true;
			if(paused)
			{
				// A press that starts on a move or resize cursor keeps the current selection. Any
				// other press clears the rubber-band selection.
				if(GetCursor() == Cursors.SizeAll ||
					GetCursor() == Cursors.SizeNWSE ||
					GetCursor() == Cursors.SizeNESW)
				{
					normalflag = false;
					selectionPoint = tempp;
				}
				else
				{
					multipleSelections.Clear();
					multirect = Rectangle.Empty;
					control.skinEditor.UpdateMultiStatus();
					startPoint = Point.Empty;
					stopPoint = Point.Empty;
					Invalidate();
				}
			}

			// With Shift held the press starts a band at the pointer, collapsed to a single point
			// until MouseMoved stretches it.
			if(shiftdown)
			{
				startPoint = getRelativeCursorPoint(new Point(e.X, e.Y));
				stopPoint = startPoint;
			}

			mousedown = true;
			if(!paused)
			{
				// Sliders react on press in normal mode. progressBar and VolumeBarClick check
				// mousedown, which is why it is set just before.
				progressBar(tempp);
				VolumeBarClick(tempp);
			}

			if(normalflag)
			{
				// Buttons are walked from last to first so the topmost drawn item (overlays come
				// last in GetButtons) gets the click. The loop breaks after the first match.
				for(int x=buttons.Count-1; x>=0; x--)
				{
					PicButton tempPicButton = (PicButton) buttons[x];
					Rectangle r = new Rectangle(tempPicButton.rect.Location, tempPicButton.rect.Size);
					if(paused)
					{
						// In edit mode hit areas grow by 5 pixels on each side so the corner
						// handles, drawn just outside the rect, can still be grabbed.
						r.X = r.X -5;
						r.Y = r.Y -5;
						r.Width = r.Width+10;
						r.Height = r.Height+10;

						if(tempPicButton.axWebBrowser1 != null)
							r.Inflate(10, 10);

					}
					if(r.Contains(tempp))
					{
						// Three kinds of hit take focus. List categories get the pointer and are
						// armed only when their MouseMoved returns true. Buttons with an event
						// holder are pressed and armed. Buttons with an id are also repainted.
						if(!paused && tempPicButton != null)
						{
							if(tempPicButton.category != null)
							{
								currentButton = tempPicButton;
								bool smallscroll = tempPicButton.category.MouseMoved(tempp, this);
								if(smallscroll)
									executeButton = tempPicButton;
							}
							else if(tempPicButton.eventHolder != null)
							{
								currentButton = tempPicButton;
								tempPicButton.setStatus("down");
								executeButton = tempPicButton;
							}
							else if(tempPicButton.id != "")
							{
								currentButton = tempPicButton;
								Invalidate(tempPicButton.rect);
								tempPicButton.setStatus("down");
								executeButton = tempPicButton;
							}
                        
							// Scrollbar buttons scroll and jump to the page under the pointer on
							// press.
							if(tempPicButton.id.StartsWith("scrollbar"))
							{
								tempPicButton.ScrollMouseMove(control);
								tempPicButton.MoveToPage(control);
							}

							if(executeButton == tempPicButton)
							{
								// In tap mode the button runs on press, and buttons that are not
								// event buttons are only repainted here.
								if(control.tapmode)
								{
									if(executeButton != null && executeButton.eventButton)
									{
										
										// For multithreaded events the pressed state is painted at
										// once, before execute runs. TryEnter skips the repaint
										// rather than block while a form change is under way.
										if(executeButton.eventHolder != null && executeButton.eventHolder.multithreaded)
										{
											if(Monitor.TryEnter(control.formchange))
											{
												if(control.currentForm == this)
												{
													Invalidate(currentButton.rect);
													Update();
												}
												Monitor.Exit(control.formchange);
											}
										}
										executeButton.execute(this);
									}
									else
									{
										if(currentButton != null)
											Invalidate(currentButton.rect);
									}

									// ExecuteButton sleeps and then restores the "enter" look, so
									// it runs on its own thread to keep input from blocking.
									if(!control.clientmode)
									{
										Thread th = new Thread(new ThreadStart(ExecuteButton));
										th.Start();
									}
						
								}
								break;
							}
						}
						else
						{
							// In edit mode the topmost hit is selected, unless Shift is held for a
							// band or the editor is choosing a nav link.
							if(!shiftdown)
							{
								if(control.skinEditor != null &&
									control.skinEditor.setnav)
								{}
								else
								{
									setSelection(tempPicButton);
									selectionPoint = tempp;
									break;
								}
							}
						}
					}
				}
				if(scaler != -1)
				{
					mousedown = true;
				}
			}
		}

		/// <summary>
		/// The editor may refuse the button, in which case selection keeps its old value. The form
		/// repaints either way whenever pb differs.
		/// </summary>
		public void setSelection(PicButton pb)
		{
			if(selection != pb)
			{
				if(control.skinEditor.setPicButton(pb))
					selection = pb;
				Invalidate();
			}
		}

		/// <summary>
		/// Prefix match on id across all layers; an empty prefix matches every button.
		/// </summary>
		public ArrayList getPicButtonsByIdStartsWith(string id)
		{
			ArrayList buttons = new ArrayList();
			ArrayList btns = GetButtons();
			for(int i=0; i<btns.Count; i++)
			{
				PicButton temppicbutton = (PicButton) btns[i];
				if(temppicbutton.id.StartsWith(id))
				{
					buttons.Add(temppicbutton);
				}
			}
			return buttons;
		}

		/// <summary>
		/// Same prefix match, limited to the enter areas.
		/// </summary>
		public ArrayList getPicButtonsByIdStartsWithEnterAreas(string id)
		{
			ArrayList buttons = new ArrayList();
			ArrayList btns = GetEnterAreas();
			for(int i=0; i<btns.Count; i++)
			{
				PicButton temppicbutton = (PicButton) btns[i];
				if(temppicbutton.id.StartsWith(id))
				{
					buttons.Add(temppicbutton);
				}
			}
			return buttons;
		}


		

		/// <summary>
		/// Runs only while the mouse is down. The sliders are the enter-area buttons with id
		/// "volumebar" plus any whose id starts with "eqband", and each one under the point is set.
		/// </summary>
		private void VolumeBarClick(Point p)
		{
			if(mousedown)
			{
				ArrayList sliders = new ArrayList();
				sliders.AddRange(getPicButtonsByIdEnterAreas("volumebar"));
				sliders.AddRange(getPicButtonsByIdStartsWithEnterAreas("eqband"));

				for(int i=0; i<sliders.Count; i++)
				{
					PicButton volumebar = (PicButton) sliders[i];

					if(volumebar != null)
					{
						if(volumebar.rect.Contains(p))
						{
							double xpos = 1;
							if( volumebar.rect.Width > volumebar.rect.Height)
							{
								int oldx = volumebar.p.X;
								int lastX = p.X;
								int s = volumebar.width;
								int newx = lastX-oldx;
								// Horizontal bars map the offset from the left edge to 0..1. E.g.
								// p.X=100, width=200, click at 150 gives 0.5.
								xpos = (double)(((double) newx) / ((double)s));
							}
							else
							{
								int s = volumebar.rect.Height;
								// Vertical bars count from the bottom, so a click near the bottom
								// gives a value near 0 and one at the top gives 1.
								int newx = volumebar.rect.Height - (p.Y - volumebar.p.Y);
								xpos = (double)(((double) newx) / ((double)s));
							}
							if(volumebar.id == "volumebar")
							{
								// Volume range is 0..255; 0.5 gives 127.
								double volume = xpos*255;
								control.playList.audioPlayer.SetVolume((int) volume);

								control.currentForm.Invalidate(control.GetVolumeRectangle());
							}
							else if(volumebar.id.StartsWith("eqband"))
							{
								// Band values span 0..63 and are inverted before SetBand: a click
								// at the top (xpos 1) sends 0, one at the bottom sends 63.
								double eqxpos = xpos*63;

								try
								{
									// The band number comes from the id suffix, e.g. "eqband3"
									// gives 3. A non-numeric suffix throws and is ignored by the
									// empty catch, and only bands below 11 are applied.
									int bandnum = Int32.Parse( volumebar.id.Replace("eqband", "") );
									if(bandnum < 11)
									{
										control.playList.audioPlayer.SetBand(bandnum, (63-(int)eqxpos));
										control.currentForm.Invalidate(volumebar.rect);
									}
								}
								catch(Exception)
								{
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Seeks the playlist to the clicked position, lets it recheck its status and repaints only
		/// the progress area.
		/// </summary>
		private void progressBar(Point p)
		{
			if(mousedown)
			{
				PicButton progressbar = null;
				ArrayList progressbars = getPicButtonsByIdEnterAreas("progressbar");
				// With several progress bars on screen only the last one in enter-area order is
				// used.
				if(progressbars.Count > 0)
					progressbar = (PicButton) progressbars[progressbars.Count-1];
				if(progressbar != null)
				{
					if(progressbar.rect.Contains(p))
					{
						int oldx = progressbar.p.X;
						int lastX = p.X;
						int s = progressbar.width;
						int newx = lastX-oldx;

						double xpos = (double)(((double) newx) / ((double)s));

						// The 0..1 click fraction is scaled to the audio panel's bar maximum. E.g.
						// 0.25 of a 240-unit bar seeks to 60.
						double moveto = xpos * control.playList.audioPanel.barMaximum;

						control.playList.seekTo((int) moveto); 
						control.playList.CheckStatus();

						control.currentForm.Invalidate(control.GetProgressBarRectangle());
					}
				}
			}
		}

		/// <summary>
		/// Normalises two corners dragged in any direction into a rectangle with a non-negative
		/// size, and stores it in multirect as a side effect.
		/// </summary>
		private Rectangle GetMultiRectangle(Point startPoint, Point stopPoint)
		{
			// All four branches assign r, so the 0,0,1,1 start is always replaced. Equal
			// coordinates fall to the else branches and give zero size, e.g. 50,50 to 50,80 gives
			// 50,50,0,30.
			Rectangle r = new Rectangle(0,0,1,1);
			if(startPoint.X < stopPoint.X)
			{
				if(startPoint.Y < stopPoint.Y)
				{
					r = new Rectangle(startPoint.X, startPoint.Y, stopPoint.X-startPoint.X, stopPoint.Y-startPoint.Y);
				}
				else
				{
					r = new Rectangle(startPoint.X, stopPoint.Y, stopPoint.X-startPoint.X, startPoint.Y-stopPoint.Y);
				}
			}
			else
			{
				if(startPoint.Y < stopPoint.Y)
				{
					r = new Rectangle(stopPoint.X, startPoint.Y, startPoint.X-stopPoint.X, stopPoint.Y-startPoint.Y);
				}
				else
				{
					r = new Rectangle(stopPoint.X, stopPoint.Y, startPoint.X-stopPoint.X, startPoint.Y-stopPoint.Y);
				}
			}
			multirect = r;
			return r;
		}

		/// <summary>
		/// Stores the cursor even with no screen, so GetCursor still reports it.
		/// </summary>
		public void SetCursor(Cursor cursor)
		{
			tmpcursor = cursor;
			if(control.currentscreen != null)
			{
				control.currentscreen.SetCursor(cursor);
			}
		}

		public Cursor GetCursor()
		{
			return tmpcursor;
		}

		/// <summary>
		/// Three stages run on each new position. First a pressed button is cancelled if left and
		/// the sliders follow the pointer. In edit mode the band, group drag or band stretch is
		/// handled next. Normal hover, or editor resize, move and handle hover, then run if nothing
		/// earlier claimed the move.
		/// </summary>
		public virtual void MouseMoved(Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ArrayList buttons = GetEnterAreas();

			Point p = new Point(e.X, e.Y);

			// The first move event only seeds lastPoint. After that, events at an unchanged
			// position are dropped unless sender is null, which lets callers force processing.
			if(control.lastPoint == new Point(0, 0))
				control.lastPoint = p;

			if(control.lastPoint != p || sender == null)
			{
				control.lastPoint = p;
				control.lastMouseMove = DateTime.Now;
                
				// normalmouse ends false when an earlier stage handled the move, which skips the
				// hover and editor stage.
				bool normalmouse = true;
				if(mousedown && !paused)
				{
					normalmouse = false;
					Point tempp = getRelativeCursorPoint(new Point(e.X, e.Y));
					// While pressed, leaving the pressed button cancels its execution and returns
					// to normal hover handling.
					if(currentButton != null && !currentButton.rect.Contains(tempp))
					{
						normalmouse = true;
						executeButton = null;
					}
					progressBar(tempp);
					VolumeBarClick(tempp);
				}

				if(paused)
				{
					Point tempe = new Point(e.X, e.Y);
					// With an idle band and no press, the cursor shows SizeAll over the band so
					// that the next press drags the group.
					if(startPoint != Point.Empty && stopPoint != Point.Empty && !mousedown)
					{
						Rectangle multi = GetMultiRectangle(startPoint, stopPoint);

						Point temp = getRelativeCursorPoint(new Point(e.X, e.Y));
 
						if(multi.Contains(temp))
						{
							SetCursor(Cursors.SizeAll);
						}
						else
							SetCursor(Cursors.Default);
					}
					// Group drag: while pressed with a SizeAll cursor, every band member except
					// the selection moves.
					if(mousedown && GetCursor() == Cursors.SizeAll)
					{
						if(startPoint != Point.Empty)
						{
							if(lastMousePoint != tempe)
							{
								lastMousePoint = tempe;
								Point newpoint = getRelativeCursorPoint(new Point(e.X, e.Y));
								normalmouse =false;

								for(int x=0; x<multipleSelections.Count; x++)
								{
									PicButton temppic = (PicButton) multipleSelections[x];
									if(temppic != selection)
									{
										// Every other selected item moves by the same cursor delta
										// since the last event, and the rubber band is then moved
										// by that delta too. selectionPoint is updated last
										// because every offset is taken from it.
										int newx = temppic.p.X + (newpoint.X-selectionPoint.X);
										int newy = temppic.p.Y + (newpoint.Y-selectionPoint.Y);

										moveSelection(temppic, newx, newy);
									}
								}

								Rectangle tempmulti = GetMultiRectangle(startPoint, stopPoint);
								// Inflated so the dashed border and nearby handles are repainted
								// too.
								tempmulti.Inflate(15, 15);
								if(tempmulti != Rectangle.Empty)
									Invalidate(tempmulti);


								startPoint.X = startPoint.X + (newpoint.X-selectionPoint.X);
								startPoint.Y = startPoint.Y + (newpoint.Y-selectionPoint.Y);
								
								stopPoint.X = stopPoint.X + (newpoint.X-selectionPoint.X);
								stopPoint.Y = stopPoint.Y + (newpoint.Y-selectionPoint.Y);

								selectionPoint = newpoint;
							}
						}
						
					}
					else if(shiftdown && 
						mousedown &&
						startPoint != Point.Empty)
					{
						// Stretching the band: stopPoint follows the pointer while Shift and the
						// button are held.
						stopPoint = getRelativeCursorPoint(new Point(e.X, e.Y));

						Point temp = getRelativeCursorPoint(new Point(e.X, e.Y));

						Rectangle multi = GetMultiRectangle(startPoint, stopPoint);

						int multipredic = multipleSelections.Count;
							
						// The selection set is rebuilt from scratch on each move, holding only
						// items whose padded rect lies fully inside the band.
						multipleSelections.Clear();
						
						for(int x=0; x<buttons.Count; x++)
						{
							PicButton tempPicButton = (PicButton) buttons[x];
							Rectangle r = new Rectangle(tempPicButton.rect.Location, tempPicButton.rect.Size);
							if(paused)
							{
								r.X = r.X -5;
								r.Y = r.Y -5;
								r.Width = r.Width+10;
								r.Height = r.Height+10;

							}
							// Contains(Rectangle) needs the padded rect fully inside the band, so
							// a partly covered item is not selected.
							if(multi.Contains(r))
							{
								if(multipleSelections.IndexOf(tempPicButton) == -1)
								{
									multipleSelections.Add(tempPicButton);
								}
							}
						}
						
						int multipostdic = multipleSelections.Count;

						// The editor is told only when the set changes between empty and
						// non-empty, not on every change of count.
						if(multipredic == 0 && multipostdic != 0)
							control.skinEditor.UpdateMultiStatus();
						else if(multipostdic == 0 && multipredic != 0)
							control.skinEditor.UpdateMultiStatus();
						
						// Full repaints while dragging a band happen at most once every 150 ms.
						if(invalat.AddMilliseconds(150) < DateTime.Now)
						{
							invalat = DateTime.Now;
							Invalidate();
						}
					}
				}
				if(!control.mouselock && normalmouse)
				{
					{
						Point p2 = getRelativeCursorPoint(new Point(e.X, e.Y));
						// In normal mode lists and guides see every move, even when the position
						// matches lastMousePoint.
						if(!paused)
							categoriesMouse(p2);
                    
						if(lastMousePoint != p2)
						{
							lastMousePoint = p2;
						
							if(!paused)
							{
								// overbuttons collects the buttons to exit, aloverbuttons those to
								// enter.
								ArrayList overbuttons = new ArrayList();
								ArrayList aloverbuttons = new ArrayList();

								bool scrollbar = false;
								webbrowseractive = false;

								for(int x=0; x<buttons.Count; x++)
								{
									PicButton tempPicButton = (PicButton) buttons[x];
									Rectangle r = new Rectangle(tempPicButton.rect.Location, tempPicButton.rect.Size);
									// For list categories the hover area is the union of their
									// mouse areas rather than the button rect.
									if(tempPicButton.category != null)
									{
										r = Rectangle.Empty;
										foreach(MouseArea ma in tempPicButton.category.enterAreas)
										{
											if(r == Rectangle.Empty)
												r = ma.rect;
											else
												r = Rectangle.Union(r, ma.rect);
										}
									}


									if(r.Contains(p2))
									{
										bool navflag = false;
										// Only nav items and input boxes get the hover look; other
										// buttons under the pointer still drive scrollbars and the
										// browser flag.
										if(tempPicButton.navitem)
											navflag = true;
										if(tempPicButton.text == "button>input")
											navflag = true;

										if(tempPicButton != null && tempPicButton.getStatus() != "enter" && navflag)
										{
											
											aloverbuttons.Add(tempPicButton);
										}
										
										if(tempPicButton.id.StartsWith("scrollbar"))
										{
											tempPicButton.ScrollMouseMove(control);
											scrollbar = true;
										}

										if(tempPicButton.type == "webbrowser")
											webbrowseractive = true;

									}
									else
									{
										// Buttons away from the pointer that are not already up
										// are candidates for exit.
										if(tempPicButton != null && tempPicButton.getStatus() != "up")
										{
											bool isswitch = tempPicButton.IsSwitch();
											// Switches stay down when left and are only exited if
											// they are in the hover state.
											if(!isswitch || isswitch && tempPicButton.getStatus() == "enter")
											overbuttons.Add(tempPicButton);
										}
									}

								}
                            
								Rectangle exitRectangle = Rectangle.Empty;
								// Exits are processed before enters so a button moved from one to
								// the other ends up entered, and both repaint areas are merged
								// into one invalidate.
								for(int x=0; x<overbuttons.Count; x++)
								{
									PicButton tempbutton = (PicButton) overbuttons[x];
									Rectangle t = tempbutton.exitPicButton(this, false);
									if(tempbutton.id.StartsWith("scrollbar"))
									{
										tempbutton.ResetScrollPage(control);
										scrollbar = true;
									}
									if(exitRectangle == Rectangle.Empty)
										exitRectangle = t;
									else if(t != Rectangle.Empty)
										exitRectangle = Rectangle.Union(exitRectangle, t);
								}
								// Each entered button becomes currentButton in turn, so with
								// overlapping hits the last one in list order keeps focus.
								for(int x=0; x<aloverbuttons.Count; x++)
								{
									PicButton tempbutton = (PicButton) aloverbuttons[x];
									currentButton = tempbutton;
									Rectangle r = tempbutton.enterPicButton(this, false);
									if(exitRectangle == Rectangle.Empty)
										exitRectangle = r;
									else if(r != Rectangle.Empty)
										exitRectangle = Rectangle.Union(exitRectangle, r);
								}
								// After a scroll the page indicators, found by text containing
								// "page%", join the repaint area, and the whole form is repainted
								// and updated at once.
								if(scrollbar)
								{
									ArrayList temppgbs = getPicButtonsByTextIndex("page%");

									for(int x=0; x<temppgbs.Count; x++)
									{
										PicButton temppb = (PicButton) temppgbs[x];
										Rectangle t = temppb.rect;
										if(t != Rectangle.Empty)
											exitRectangle = Rectangle.Union(exitRectangle, t);
									}
								}
                        
								if(scrollbar)
								{
									Invalidate();
									Update();
								}

								if(exitRectangle != Rectangle.Empty)
									Invalidate(exitRectangle);
							}
							else
							{
								if(selection != null && scaler != -1 && mousedown)
								{
									// Scaler indexes match the order DrawCurrentSelection adds
									// handles to scaleBoxes: 0 top-left, 1 top-right, 2
									// bottom-left, 3 bottom-right. Any change to that order must
									// be made in both places.
									if(scaler == 0)
									{
										// Top-left handle: the opposite (bottom-right) corner
										// stays fixed, so width grows by how far the cursor moved
										// left of the old origin. E.g. rect at 100,100 size 50x40,
										// cursor at 90,95 gives 60x45 and a new origin of 90,95.
										int newwidth = selection.rect.Width+(selection.p.X-p2.X);
										int newheight = selection.rect.Height+(selection.p.Y-p2.Y);

										// A resize that would collapse or invert the box is
										// ignored, so width and height stay at least 1.
										if(newwidth > 0 && newheight > 0)
										{
											selection.newWidthHeight(newwidth, newheight);
											selection.setnewpoint(p2.X, p2.Y);
										}
									}
									else if(scaler == 1)
									{
										// Top-right handle: the left edge and bottom stay, e.g.
										// rect 100,100,50,40 and cursor 170,90 give 70x50 with
										// origin 100,90.
										int newwidth = p2.X-selection.p.X;
										int newheight = selection.rect.Height+selection.p.Y-p2.Y;

										if(newwidth > 0 && newheight > 0)
										{
											selection.newWidthHeight(newwidth, newheight);
											selection.setnewpoint(selection.p.X, p2.Y);
										}
									}
									else if(scaler == 2)
									{
										// Bottom-left handle: the right edge and top stay, e.g.
										// the same rect and cursor 90,160 give 60x60 with origin
										// 90,100.
										int newwidth = selection.rect.Width+selection.p.X-p2.X;
										int newheight = p2.Y-selection.p.Y;

										if(newwidth > 0 && newheight > 0)
										{
											selection.newWidthHeight(newwidth, newheight);
											selection.setnewpoint(p2.X, selection.p.Y);
										}
									}
									else if(scaler == 3)
									{
										// Bottom-right handle keeps the origin, so only the size
										// changes and setnewpoint is not called.
										int newwidth = p2.X-selection.p.X;
										int newheight = p2.Y-selection.p.Y;

										if(newwidth > 0 && newheight > 0)
											selection.newWidthHeight(newwidth, newheight);

									}
									control.skinEditor.updateInfo();
									Invalidate();
								}
								// Body drag: with no handle grabbed and a SizeAll cursor, the
								// selection follows the pointer by the delta from selectionPoint.
								// E.g. origin 100,100, anchor 120,110 and pointer 130,105 move it
								// to 110,95.
								if(selection != null && mousedown && scaler == -1 &&
									GetCursor() == Cursors.SizeAll)
								{
									Rectangle oldrect = selection.rect;
									int newx = selection.p.X + (p2.X-selectionPoint.X);
									int newy = selection.p.Y + (p2.Y-selectionPoint.Y);

									selection.p.X = newx;
									selection.p.Y = newy;
									selection.rect.X = newx;
									selection.rect.Y = newy;

									selectionPoint = p2;
									
									control.skinEditor.updateInfo();

									Rectangle newrect = new Rectangle(selection.rect.Location, selection.rect.Size);
									if(selection.font != null)
									{
										// Text can be drawn offset from the rect, so both the old
										// and new areas are grown by the font offset before
										// repainting.
										newrect.Inflate(Math.Abs((int)selection.font.GetTextOffsetXTheme()), Math.Abs((int)selection.font.GetTextOffsetYTheme()));
										oldrect.Inflate(Math.Abs((int)selection.font.GetTextOffsetXTheme()), Math.Abs((int)selection.font.GetTextOffsetYTheme()));
									}

									oldrect = Rectangle.Union(newrect, oldrect);

									// The extra 20 pixels on each side also take in the 5-pixel
									// handles drawn outside the rect.
									oldrect.Inflate(20,20);
									Invalidate(oldrect);
								}
								else if(selection != null && !mousedown)
								{
									bool inflag = false;
									// Index 4 is the body rectangle (or the browser drag bar)
									// added last in DrawCurrentSelection. A hit there means move,
									// not resize, so scaler is reset to -1.
									for(int i=0; i< scaleBoxes.Count; i++)
									{
										// Every box is tested without a break, so where boxes
										// overlap the last hit in list order sets the cursor and
										// scaler.
										Rectangle r = (Rectangle) scaleBoxes[i];
										if(r.Contains(p2))
										{
											if(i == 0 || i == 3)
											{
												SetCursor(Cursors.SizeNWSE);
												scaler = i;
											}
											else if(i == 1 || i == 2)
											{
												SetCursor(Cursors.SizeNESW);
												scaler = i;
											}
											else if(i == 4)
											{
												SetCursor(Cursors.SizeAll);
												scaler = -1;
											}
											inflag = true;
										}
									}

									if(!inflag)
									{
										SetCursor(Cursors.Arrow);
										scaler = -1;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Every visible category or epg button in the enter areas gets the pointer, not just the
		/// one under it; each list decides what the point means.
		/// </summary>
		void categoriesMouse(Point p)
		{
			bool mouseup = true;
			ArrayList buttons = GetEnterAreas();
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton pb = (PicButton) buttons[i];
				if(!pb.hidden)
				{
					if(pb.type == "category" && pb.category != null)
					{
						if(mouseup)
							pb.category.MouseMoved(p, this	);
					}
					else if(pb.type == "epg" && pb.epg != null)
					{
						if(mouseup)
							pb.epg.MouseMoved(p, this	);
					}
				}
			}
		}

		public void MouseReleased(Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Nothing but clearing mousedown happens while the mouse is locked or Shift is held.
			if(!control.mouselock && !shiftdown)
			{
				Point tempp = getRelativeCursorPoint(new Point(e.X, e.Y));
				stopspot = tempp;
				bool nav = false;
				if(control.skinEditor != null && control.skinEditor.setnav)
					nav = true;

				// A click without a drag on a move cursor, or in nav-setting mode, cycles to the
				// next item under the pointer. The search starts after the current one and wraps
				// round, so stacked items can be reached in turn.
				if(startspot == stopspot && (GetCursor() == Cursors.SizeAll || nav))
				{
					if(paused && selection != null)
					{
						ArrayList buttonsnav = GetEnterAreas();

						// selectedSpot stays 0 if the current item is not in the enter areas, so
						// the forward scan then covers the whole list.
						int selectedSpot = 0;
						PicButton checker = selection;

						if(nav)
						{
							PicButton hashpb = getPicButtonHash(control.skinEditor.nav);
							if(hashpb != null)
							{
								checker = hashpb;
							}
						}

						for(int i=0; i<buttonsnav.Count; i++)
						{
							PicButton temppb = (PicButton) buttonsnav[i];
							Rectangle r = new Rectangle(temppb.rect.Location, temppb.rect.Size);
							if(checker == temppb)
							{
								selectedSpot = i;
								break;
							}
						}
						bool foundnext = false;
						if(nav)
						{
							// In nav mode the topmost item under the pointer, other than the nav
							// target, is chosen first.
							for(int i=buttonsnav.Count-1; i>=0; i--)
							{
								PicButton temppb = (PicButton) buttonsnav[i];
								if(temppb.rect.Contains(tempp))
								{
									if(checker != temppb)
									{
										setSelection(temppb);
										foundnext = true;
										break;
									}
								}
							}
						}
						if(!foundnext)
						{
							// Forward scan from the current item, then a wrap from the start. E.g.
							// items 0 to 4 with the current at 2 and the pointer over 1, 2 and 4
							// picks 4. On the next click the current is 4, the forward scan finds
							// nothing else and the wrap picks 1.
							for(int i=selectedSpot; i<buttonsnav.Count; i++)
							{
								PicButton temppb = (PicButton) buttonsnav[i];
								if(temppb.rect.Contains(tempp))
								{
									if(checker != temppb)
									{
										setSelection(temppb);
										foundnext = true;
										break;
									}
								}
							}
						}
						if(!foundnext)
						{
							for(int i=0; i<selectedSpot; i++)
							{
								PicButton temppb = (PicButton) buttonsnav[i];
								if(temppb.rect.Contains(tempp))
								{
									if(checker != temppb)
									{
										setSelection(temppb);
										foundnext = true;
										break;
									}
								}
							}
						}
					}
				}
				if(!paused)
				{
					// In tap mode the action already ran on press, so release only resets the look
					// in client mode or non-tap mode. Switches and lists keep their state.
					if((control.clientmode || !control.tapmode) && currentButton != null) 
					{
						if(!currentButton.IsSwitch() && currentButton.category == null)
						{
							currentButton.setStatus("up");
						}
					}
					// In non-tap mode an event button still armed on release runs now and is
					// disarmed.
					if(!paused && !control.tapmode && executeButton != null && executeButton.eventButton)
					{
						executeButton.execute(this);
						executeButton = null;
					}
				}
			}
				
			// Cleared even when the mouse is locked, so a release never leaves a drag in progress.
			mousedown = false;
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Backspace (char 8) becomes "%delete%". Other keys outside letters, digits, punctuation
		/// and whitespace are sent as an empty string.
		/// </summary>
		public virtual void KeyPressed(Object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Typed characters are handled only outside edit mode. A carriage return counts as
			// white space, so it reaches CategorySetInput, which then drops it.
			bool nextpage = !paused;
			if(nextpage)
			{
				char tempchar = e.KeyChar;
				string input = "";
				if(Char.IsLetterOrDigit(tempchar) || Char.IsPunctuation(tempchar) || Char.IsWhiteSpace(tempchar))
					input = e.KeyChar.ToString();

				if(e.KeyChar == 8)
				{
					CategorySetInput("%delete%", false);
				}
				else
					CategorySetInput(input, false);
			}
		}

		/// <summary>
		/// The Ctrl and Shift flags are cleared only in edit mode with the mouse unlocked, and
		/// releasing Shift repaints.
		/// </summary>
		public virtual void KeyUpped(Object sender, System.Windows.Forms.KeyEventArgs e)
		{
            
			if(paused && !control.mouselock)
			{
				if(e.KeyCode == System.Windows.Forms.Keys.ControlKey)
				{
					controlDown = false;
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.ShiftKey)
				{
					shiftdown = false;
					Invalidate();
				}
			}

			if(e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin)
			{
				winkey = false;
			}
		}

		/// <summary>
		/// Runs on its own thread: after one second it clears the saving veil and repaints.
		/// </summary>
		private void SaveOff()
		{
			Thread.Sleep(1000);
			downloading = false;
			Invalidate();
		}

		/// <summary>
		/// Convenience overload with no excluded category.
		/// </summary>
		public void CategorySetInput(string input, bool below)
		{
			CategorySetInput(input, below, null);
		}

		/// <summary>
		/// below lets the remembered input box come from any layer rather than only the active one.
		/// Without an input box, the text goes to a list chosen from the focused button.
		/// </summary>
		public void CategorySetInput(string input, bool below, Category exclude)
		{
			PicButton entered = GetInputButton();

			if(below)
				entered = GetInputButtonBelow();

			Category ctmp = null;
            
			bool checkcurrentbutton = false;
			if(entered == null)
			{
				// A list target is chosen only when a button has focus: the skin's category for
				// exclude when given, else the focused button's own list, else the skin's default
				// category. Only the focused-list case sets checkcurrentbutton.
				if(currentButton != null)
				{
					if(exclude != null)
					{
						ctmp = formSkin.GetCategory(exclude);
					}
					else
					{
						if(currentButton.category != null)
						{
							ctmp = currentButton.category;
							checkcurrentbutton = true;
						}
						else
						{
							ctmp = formSkin.GetCategory();
						}
					}
				}
			}

			// A carriage return is never typed into input boxes or used for list jumps.
			bool skipfornow = true;
			if(input == "\r")
				skipfornow = false;

			if(skipfornow)
			{
				if(entered != null)
				{
					string e = entered.text;
					// Input boxes are recognised by the exact text "button>input": %delete%
					// removes the last character, %reset% empties the box, and anything else is
					// appended before the box repaints.
					if(entered.text == "button>input")
					{
						if(input == "%delete%")
						{
							if(entered.input.Length > 0)
							{
								entered.input = entered.input.Remove(entered.input.Length-1, 1);
							}
						}
						else if(input == "%reset%")
						{
							entered.input = "";
						}
						else
						{
							entered.input = entered.input + input;
						}
						Invalidate(entered.rect);
					}
					else if(entered.category != null)
					{
						entered.category.GotoPageDisplayStartsWithSimple(input, this, checkcurrentbutton);
					}
					else
					{
						// Other texts name a category, e.g. "category>albums>input" gives
						// "albums"; an unknown name falls back to the current category.
						e = e.Replace("category>", "");
						e = e.Replace(">input", "");

						ctmp = control.getCategoryByName(e);
						if(ctmp == null)
							ctmp = control.GetCurrentCategory();
                            
						if(ctmp != null)
							ctmp.GotoPageDisplayStartsWith(input, this);
					}
				}
				else
				{
					if(ctmp != null)
					{
						int ind = -1;
						// ind ends at the last table index equal to input, or -1 when input is not
						// a table entry, in which case a miss gets no neighbour search.
						for(int i=0; i<Control.alphabet.Length; i++)
						{
							string tmp = Control.alphabet[i];
							if(tmp == input)
								ind = i;
						}
						// Letters in the second half of the alphabet table search backwards when
						// there is no exact match, those in the first half search forwards. The
						// nearest letter that has entries is used.
						int max = Control.alphabet.Length/2;
						// With a 26-entry table max is 13: an entry at index 16 scans downward,
						// while one at 5 or at 13 itself scans upward, since only indexes above
						// max go down.
						bool up = true;
						if(ind != -1)
						{
							if(ind > max)
								up = false;
						}
						if(!ctmp.GotoPageDisplayStartsWithSimple(input, this, checkcurrentbutton))
						{
							if(ind != -1)
							{
								if(up)
								{
									for(int i=ind; i<Control.alphabet.Length; i++)
									{
										string tmp = Control.alphabet[i];
										bool moved = ctmp.GotoPageDisplayStartsWithSimple(tmp, this, checkcurrentbutton);
										if(moved)
										{
											break;
										}
									}
								}
								else
								{
									// The i>=0 bound stops the backward scan at the start of the
									// table.
									for(int i=ind; i >=0 && i<Control.alphabet.Length; i--)
									{
										string tmp = Control.alphabet[i];
										bool moved = ctmp.GotoPageDisplayStartsWithSimple(tmp, this, checkcurrentbutton);
										if(moved)
										{
											break;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		public PicButton GetInputButton()
		{
			ArrayList enterareas = GetEnterAreas();
			// The remembered input button is used only while it is still in the active (topmost)
			// layer. GetInputButtonBelow also accepts it from any layer.
			if(enterareas.IndexOf(lastRealInputButton) != -1)
			{
				return lastRealInputButton;
			}
			return null;
		}

		/// <summary>
		/// Accepts the remembered input box from any layer of GetButtons, for typing into a box
		/// beneath an open overlay.
		/// </summary>
		public PicButton GetInputButtonBelow()
		{
			ArrayList buttons = GetButtons();
			if(buttons.IndexOf(lastRealInputButton) != -1)
			{
				return lastRealInputButton;
			}
			return null;
		}

		/// <summary>
		/// F6 and Alt+F4 are handled in every mode. Edit-mode keys need paused with an unlocked
		/// mouse, and the last branch handles normal keys. Every key stamps lastKeyboardMove first.
		/// </summary>
		public virtual void KeyDowned(Object sender, System.Windows.Forms.KeyEventArgs e)
		{
			control.lastKeyboardMove = DateTime.Now;
			Console.WriteLine(e.ToString());

			if(e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin)
			{
				winkey = true;
			}
			if(e.KeyCode == System.Windows.Forms.Keys.F6)
			{
				control.skinEditor.RefreshImageLibrary();
			}
			else if(e.Alt && e.KeyCode == System.Windows.Forms.Keys.F4)
			{
				if(control != null)
				if(control.currentscreen != null)
					control.currentscreen.Close();
			}
			else if(paused && !control.mouselock)
			{
				// Pressing Shift drops the single selection so that the next press starts a band.
				if(e.KeyCode == System.Windows.Forms.Keys.ShiftKey)
				{
					shiftdown = true;
					selection = null;
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Space)
				{
					if(showgrid)
						showgrid = false;
					else
						showgrid = true;

					Invalidate();
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.ControlKey)
				{
					controlDown = true;
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.S)
				{
					if(controlDown)
					{
						if(paused)
						{
							// Ctrl+S shows the dimmed "saving" overlay, and SaveOff clears it
							// after one second on another thread while toXML runs here.
							downloading = true;
							Invalidate();
							Thread th = new Thread(new ThreadStart(SaveOff));
							th.Start();
							formSkin.toXML();
						}
					}
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.Z)
				{
					if(controlDown)
					{
						if(paused)
						{
							// After the skin is reloaded, every reference into the old button set
							// is dropped: selection, focus, group and band. The editor is then
							// pointed at this form again.
							formSkin.ReloadXMLSkin();
							selection = null;
							currentButton = null;
							SetCursor(Cursors.Default);
							multipleSelections.Clear();
							control.skinEditor.UpdateMultiStatus();
							startPoint = Point.Empty;
							stopPoint = Point.Empty;
							control.skinEditor.setForm(this);
							control.skinEditor.updateScreenInfo();
							Invalidate();
						}
					}
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.C)
				{
					if(controlDown)
					{
						if(paused)
						{
							// The copy buffer holds references to the buttons themselves, not
							// copies; clones are made at paste time.
							control.picbuttonCopy.Clear();
							if(selection != null)
							{
								control.picbuttonCopy.Add(selection);
								selection = null;
							}
							for(int i=0; i<multipleSelections.Count; i++)
							{
								PicButton temppb = (PicButton) multipleSelections[i];
								control.picbuttonCopy.Add(temppb);
							}
							Invalidate();
						}
					}
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.X)
				{
					if(controlDown)
					{
						if(paused)
						{
							control.picbuttonCopy.Clear();
							if(selection != null)
							{
								// Cut removes only from this form's own button list, not from
								// overlays.
								formSkin.buttonPositions.buttons.Remove(selection);
								control.picbuttonCopy.Add(selection);
								selection = null;
							}
							for(int i=0; i<multipleSelections.Count; i++)
							{
								PicButton temppb = (PicButton) multipleSelections[i];
								formSkin.buttonPositions.buttons.Remove(temppb);
								control.picbuttonCopy.Add(temppb);
							}
							multipleSelections.Clear();
							startPoint = Point.Empty;
							stopPoint = Point.Empty;
							Invalidate();
						}
					}
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.V)
				{
					if(controlDown)
					{
						if(paused)
						{
							// The pasted clones become the new group only if a group existed
							// before the paste; either way the old group is cleared.
							bool addmultiple = false;
							if(multipleSelections.Count > 0)
								addmultiple = true;

							multipleSelections.Clear();
							control.skinEditor.UpdateMultiStatus();
							for(int i=0; i<control.picbuttonCopy.Count; i++)
							{
								PicButton temppb = (PicButton) control.picbuttonCopy[i];
								// Paste adds clones, so the copy buffer can be pasted many times.
								// The clones are only selected as a group if a multi-selection
								// existed before.
								PicButton b = formSkin.buttonPositions.CreateClone(temppb, control);
								b.multibutton = false;
								formSkin.buttonPositions.buttons.Add(b);
								if(addmultiple)
									multipleSelections.Add(b);
							}
							control.skinEditor.resetListBox();
							control.currentForm.Invalidate();
						}
						SetCursor(Cursors.Default);
					}
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.Delete)
				{
					// A single selection is handed to the editor's DeleteCurrentButton. A group is
					// removed from this form's own skin list only.
					if(selection != null)
					{
						if(paused)
						{
							control.skinEditor.DeleteCurrentButton();
							selection = null;
							SetCursor(Cursors.Default);
						}
					}
					else if(multipleSelections.Count > 0)
					{
						if(paused)
						{
							for(int i=0; i<multipleSelections.Count; i++)
							{
								PicButton tmpbtn = (PicButton) multipleSelections[i];
								formSkin.buttonPositions.buttons.Remove(tmpbtn);
							}
							multipleSelections.Clear();
							control.skinEditor.UpdateMultiStatus();
							startPoint = Point.Empty;
							stopPoint = Point.Empty;
							SetCursor(Cursors.Default);
							control.currentForm.Invalidate();
						}
					}
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.Left)
				{
					if(selection != null)
					{
						if(paused)
						{
							// Arrow keys nudge the selection one pixel through the two-argument
							// moveSelection, which does not copy the move to other forms.
							int newx = selection.p.X-1;
							int newy = selection.p.Y;

							moveSelection(newx, newy);
						}
					}
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.Right)
				{
					if(selection != null)
					{
						if(paused)
						{
							int newx = selection.p.X+1;
							int newy = selection.p.Y;

							moveSelection(newx, newy);
						}
					}
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.Up)
				{
					if(selection != null)
					{
						if(paused)
						{
							int newx = selection.p.X;
							int newy = selection.p.Y-1;

							moveSelection(newx, newy);
						}
					}
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.Down)
				{
					if(selection != null)
					{
						if(paused)
						{
							int newx = selection.p.X;
							int newy = selection.p.Y+1;

							moveSelection(newx, newy);
						}
					}
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.Pause)
					control.skinEditor.CloseEditor();
			}
			else if(!paused)
			{
				if(e.KeyCode == System.Windows.Forms.Keys.Escape)
				{
					// Escape first leaves visualisation, then closes an overlay, and only then
					// goes to the menu screen.
					if(control.playList.audioPlayer.visualizing)
						control.playList.audioPlayer.startVisualization();
					else
					{
						if(overlays.Count > 0)
							control.RemoveOverlay(this, true);
						else
							control.GotoFormByName("menu");
					}
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.F12)
				{
					control.UpdateNowPlayingQuatevio();
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.F1)
				{
					control.GotoFormByName("help");
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.F2 && overlays.Count == 0)
				{
					// The setup dialog opens only with no overlay, outside staticmode and when it
					// is not already open.
					if(!control.xlobbyobj.staticmode)
					{
						if(!control.setupDialog.open)
						{
							control.setupDialog.RefreshThemes();
							control.setupDialog.Show();
							control.setupDialog.BringToFront();
						}
					}
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Home)
				{
					// Home minimises the window unless the focused button hosts a browser.
					if(currentButton == null)
					{
						control.currentscreen.WindowState = FormWindowState.Minimized;
					}
					else
					{
						if(currentButton.axWebBrowser1 == null)
							control.currentscreen.WindowState = FormWindowState.Minimized;
					}
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Insert)
				{
					control.playList.audioPlayer.startVisualization();
				}
				else if (e.KeyCode == System.Windows.Forms.Keys.Pause && overlays.Count == 0)
				{
					// Pause enters edit mode only without overlays and outside staticmode.
					if(!control.xlobbyobj.staticmode)
					{
						if(!paused)
						{
							if(control.socketServer != null)
								control.socketServer.ClearClients();
							// Entering edit mode disconnects remote clients before the editor
							// opens.
							paused = true;
							control.skinEditor.setForm(this);
							control.skinEditor.TopMost = true;
							control.skinEditor.ShowMe();
						}
					}
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Return)
				{
					if(control.showPicture)
					{
						control.showPicture = false;
						if(control.slideshow != null)
						{
							control.slideshow.Abort();
							control.slideshow = null;
						}
						Invalidate();
					}
					else if(currentButton != null)
					{
						// Return mirrors a tap. The down look is painted at once when no form
						// change holds the lock, the button runs, and ExecuteButton restores the
						// look on another thread. Unlike a click, it runs any focused button, not
						// only event buttons.
						bool isgotoform = currentButton.IsGotoFormEvent();
						currentButton.setStatus("down");
						
						if(Monitor.TryEnter(control.formchange))
						{
							if(control.currentForm == this)
							{
								Invalidate(currentButton.rect);
								Update();
							}
							Monitor.Exit(control.formchange);
						}
						executeButton = currentButton;
						executeButton.execute(this);
						Thread th = new Thread(new ThreadStart(ExecuteButton));
						th.Start();
					}
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Prior)
				{
					// Page keys page a focused guide, else the current category.
					if(currentButton != null && currentButton.epg != null)
					{
						currentButton.epg.executeCommand("page up");
						Invalidate();
					}
					else if(control.GetCurrentCategory() != null)
					{
						control.GetCurrentCategory().PrevPage();
						Invalidate();
					}
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Next)
				{
					if(currentButton != null && currentButton.epg != null)
					{
						currentButton.epg.executeCommand("page down");
						Invalidate();
					}
					else
						if(control.GetCurrentCategory() != null)
					{
						control.GetCurrentCategory().NextPage();
						Invalidate();
					}
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Subtract)
				{
					// Keypad minus and plus change the skin's column count by one.
					formSkin.SetColumns(-1, "");
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Add)
				{
					formSkin.SetColumns(1, "");
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Back)
				{
					// With an input box present nothing happens here, because the backspace
					// character reaches the box through KeyPressed as %delete%. Over a browser,
					// Back is left alone as well.
					PicButton entered = GetInputButton();
					if(webbrowseractive)
					{

		
					}
					else if(entered == null)
					{
						Command c = new Command("quatevio", "back category then screen");
						c.Run(control);
						Invalidate();
					}
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Left)
				{
					// During a slideshow Left and Right change pictures and set resetsleep;
					// otherwise they move focus.
					if(control.showPicture)
					{
						control.resetsleep = true;
						control.PrevPicture();
					}
					else
						moveToNextPicButton("left");
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Right)
				{
					if(control.showPicture)
					{
						control.resetsleep = true;
						control.NextPicture();
					}
					else
						moveToNextPicButton("right");
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Up)
				{
					moveToNextPicButton("up");
				}
				else if(e.KeyCode == System.Windows.Forms.Keys.Down)
				{
					moveToNextPicButton("down");
				}
			}
		}

		/// <summary>
		/// Runs on a worker thread after a press: it plays the click sound, waits, then restores
		/// the look. If a form change holds the lock, the state is set but not repainted.
		/// </summary>
		public void ExecuteButton()
		{
			if(executeButton != null)
			{
				if(control.xlobbyobj.playButtonSounds)
				{
					if(executeButton.sound != null)
					{
						executeButton.sound.PlayClickSound(control);
					}
				}
			}
			// Keeps the pressed look visible for 300 ms before it returns to hover, or exits on
			// touch screens where there is no hover.
			Thread.Sleep(300);
			if(!control.xlobbyobj.touchscreen)
			{
				// The state is restored only if focus has not moved to another button in the
				// meantime.
				if(executeButton != null && currentButton == executeButton)
				{
					executeButton.setStatus("enter");
					if(Monitor.TryEnter(control.formchange))
					{
						bool isgotoform = executeButton.IsGotoFormEvent();

						if(control.currentForm == this)
						{
							Invalidate(executeButton.rect);
							Update();
						}
						Monitor.Exit(control.formchange);
					}
				}
			}
			else
			{
				if(executeButton != null && currentButton == executeButton)
				{
					executeButton.exitPicButton(this, true);
				}
			}
		}
		
		/// <summary>
		/// Corner helpers for the edges that getNextButton measures.
		/// </summary>
		Point getBottomRight(Rectangle r)
		{
			return new Point(r.Right, r.Bottom);
		}
		
		Point getBottomLeft(Rectangle r)
		{
			return new Point(r.Left, r.Bottom);
		}
		
		/// <summary>
		/// Euclidean distance, e.g. 0,0 to 3,4 gives 5.
		/// </summary>
		public double Distance(Point p1, Point p2)
		{
			double c;
			c=(Math.Pow((p1.X-p2.X),2)+Math.Pow((p1.Y-p2.Y),2));
			return Math.Sqrt(c);
		}
		
		/// <summary>
		/// Integer division, so odd sizes round down, e.g. 10,20,31,41 gives 25,40.
		/// </summary>
		public Point getCenterPoint(Rectangle r)
		{
			return new Point((r.Width/2)+r.X, (r.Height/2)+r.Y);
		}
        
		/// <summary>
		/// Distance from P3 to the segment P1–P2. When the projection falls outside the segment the
		/// nearest endpoint is used, and a zero-length segment gives the point distance.
		/// </summary>
		public double MinDistancePointToLine(Point P1, Point P2, Point P3)
		{
			int Xe = P3.X;
			int Ye = P3.Y;
			int X1 = P1.X;
			int Y1 = P1.Y;
			int X2 = P2.X;
			int Y2 = P2.Y;
			double u;
			double L = SQR(X2-X1) + SQR(Y2-Y1) ;
			if(L==0)
				return Math.Sqrt(SQR(Xe-X1) + SQR(Ye-Y1)) ;
			// u is the dot product of P3−P1 with P2−P1; below 0 or above L the foot of the
			// perpendicular lies beyond P1 or P2.
			u = (X1-Xe)*(X1-X2) + (Y1-Ye)*(Y1-Y2) ;
			if(u<0)
				return Math.Sqrt(SQR(Xe-X1) + SQR(Ye-Y1)) ;
			else if (u>L)
				return Math.Sqrt(SQR(Xe-X2) + SQR(Ye-Y2)) ;
			// Inside the segment the distance is the cross product over the length, e.g. P1 0,0,
			// P2 10,0 and P3 5,3 give L 100, u 50, cross −30 and distance 3.
			u= (Xe-X1)*(Y2-Y1) - (Ye-Y1)*(X2-X1) ;
			return Math.Abs(u)/Math.Sqrt(L) ;
		}
		
		private int SQR(int x)
		{
			return x*x;
		}
		
		/// <summary>
		/// Picks among nav items in the enter areas by distance from center to the named edge. Ties
		/// keep the earlier item because the comparisons are strict, and the result is null when no
		/// item qualifies.
		/// </summary>
		private PicButton getNextButton(bool closest, Point center, string line, Rectangle scanArea)
		{
			PicButton found = null;
			double currentdist = 0;
			// 9999999 acts as infinity for the closest search. The farthest search starts at 0.
			if(closest)
				currentdist = 9999999;

			ArrayList buttons = GetEnterAreas();
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temppb = (PicButton) buttons[i];
				bool flag = true;

				if(flag)
				{
					Point webpb = Point.Empty;
					Point bottomright = Point.Empty;
					if(line == "bottom")
					{
						webpb = getBottomRight(temppb.rect);
						bottomright = getBottomLeft(temppb.rect);
					}
					else if(line == "top")
					{
						webpb = temppb.p;
						bottomright = new Point(temppb.rect.Right, temppb.rect.Top);
					}
					else if(line == "left")
					{
						webpb = new Point(temppb.rect.Left, temppb.rect.Top);
						bottomright = new Point(temppb.rect.Left, temppb.rect.Bottom);
					}
					else if(line == "right")
					{
						webpb = new Point(temppb.rect.Right, temppb.rect.Top);
						bottomright = new Point(temppb.rect.Right, temppb.rect.Bottom);
					}
					// Only nav items whose whole facing edge lies inside the scan area count, and
					// distance is from the reference point to that edge.
					if((temppb.navitem) &&
						scanArea.Contains(bottomright) &&
						scanArea.Contains(webpb))
					{
						// Rectangle.Contains includes the left and top boundaries and excludes the
						// right and bottom ones, so an edge lying exactly on the far side of a
						// scan area does not count.
						double testdist = MinDistancePointToLine(bottomright, webpb, center);
						if(closest)
						{
							if(testdist < currentdist)
							{
								currentdist = testdist;
								found = temppb;
							}
						}
						else
						{
							if(testdist > currentdist)
							{
								currentdist = testdist;
								found = temppb;
							}
						}
					}
				}
			}
			return found;
		}
		
		private PicButton getNextPicButton(string direction)
		{
			// Half-planes on each side of the current button. They need a non-null currentButton.
			Rectangle top = new Rectangle(0, 0, control.screenRect.Width, currentButton.rect.Top);
			Rectangle bottom = new Rectangle(0, currentButton.rect.Bottom, control.screenRect.Width, control.screenRect.Height-currentButton.rect.Bottom);
			Rectangle right = new Rectangle(currentButton.rect.Right, 0, control.screenRect.Width-currentButton.rect.Right, control.screenRect.Height);
			Rectangle left = new Rectangle(0, 0, currentButton.rect.Left, control.screenRect.Height);
			Point center = getCenterPoint(currentButton.rect);
			PicButton b = null;
			
			if(direction == "up")
			{
				// Explicit navigation links take priority. Otherwise the nearest item in that
				// direction is chosen, and failing that the search wraps to the farthest edge on
				// the opposite side.
				b = getPicButtonHash(currentButton.navigationUp);
				if(b == null)
					b = getNextButton(true, center, "bottom", top);
				if(b == null)
				{
					// Wrap for up: the reference point moves to the bottom of the screen, and the
					// item whose bottom edge is nearest to it in the lower half-plane is taken.
					// E.g. screen height 768 and center 400,300 give the point 400,768.
					Point p2 = new Point(center.X, bottom.Bottom);
					b = getNextButton(true, p2, "bottom", bottom);
				}
			}
			else if(direction == "down")
			{
				b = getPicButtonHash(currentButton.navigationDown);
				if(b == null)
					b = getNextButton(true, center, "top", bottom);
				if(b == null)
				{
					Point p2 = new Point(center.X, top.Top);
					b = getNextButton(true, p2, "top", top);
				}
			}
			else if(direction == "left")
			{
				b = getPicButtonHash(currentButton.navigationLeft);
				if(b == null)
					b = getNextButton(true, center, "right", left);
				if(b == null)
				{
					Point p2 = new Point(right.Right, center.Y);
					b = getNextButton(true, p2, "right", right);
				}
			}
			else if(direction == "right")
			{
				b = getPicButtonHash(currentButton.navigationRight);
				if(b == null)
					b = getNextButton(true, center, "left", right);
				if(b == null)
				{
					Point p2 = new Point(left.Left, center.Y);
					b = getNextButton(true, p2, "left", left);
				}
			}
			
			return b;
		}
		
		private bool CategoryMoveOut(string direction)
		{
			// Returns true when focus should leave the list or guide for a neighbouring button,
			// and false when the move stayed inside it.
			bool found = true;
			// Buttons that are neither lists nor guides leave found true, so focus simply moves
			// on.
			Category category = currentButton.category;
			
			if(category != null)
			{
				if(!category.moveOut)
				{
					found = false;
					Rectangle cache = Rectangle.Empty;
					Rectangle oldgroup = Rectangle.Empty;
					
					if(category.groupRectangle != null)
						oldgroup = category.groupRectangle.rect;
					
					int oldpage = category.currentpage;
					
					// moveOut is read again after Move. If it has become true, the step leaves the
					// list and the flag is cleared so that the next step starts inside again.
					category.Move(direction);
					
					// When the page is unchanged, invalCatAt is stamped; a page change gets a full
					// repaint below.
					if(oldpage == category.currentpage)
					{
						control.invalCatAt = DateTime.Now;
					}
					
					Rectangle newgroup = Rectangle.Empty;
					if(category.groupRectangle != null)
						newgroup = category.groupRectangle.rect;
					
					if(oldgroup != Rectangle.Empty)
						cache = oldgroup;
					
					if(cache == Rectangle.Empty)
						cache = newgroup;
					else if(newgroup != Rectangle.Empty)
						cache = Rectangle.Union(cache, newgroup);

					// Padding around grouped items widens the area by twice rectpad on each side,
					// e.g. 3 adds 6 pixels per side, before the extra 15 below.
					if(category.rectpad > 0)
					{
						cache.Inflate(2*category.rectpad, 2*category.rectpad);
					}
						
					// Request a repaint
					if(oldpage != category.currentpage)
					{
						Invalidate();
					}
					else if(control.clientmode)
					{
						Invalidate();
					}
					else if(cache != Rectangle.Empty)
					{
						cache.Inflate(15, 15);
						
						Invalidate(cache);
					}
					if(category.moveOut)
					{
						found = true;
						category.moveOut = false;
					}
				}
				else
				{
					// If moveOut was already set before this step, it is cleared and found stays
					// true, so focus leaves without moving inside.
					category.moveOut = false;
				}
				
				// SetDetailsCategory runs after every list step, whether the focus moved inside or
				// out.
				category.SetDetailsCategory();
			}
				//handle epgs
			else if(currentButton.type == "epg" && currentButton.epg != null)
			{
				if(!currentButton.epg.moveOut)
				{
					found = false;
					Rectangle exitall = currentButton.epg.MoveGroupSelection(direction);
					if(exitall != Rectangle.Empty)
						Invalidate(exitall);
					else
						Invalidate();
					
					control.invalCatAt = DateTime.Now;
					if(currentButton.epg.moveOut)
					{
						found = true;
						currentButton.epg.moveOut = false;
					}
				}
				else
				{
					currentButton.epg.moveOut = false;
				}
			}
			return found;
		}
		
		/// <summary>
		/// With focus inside a list or guide, the arrow first moves there. Only when
		/// CategoryMoveOut allows does focus jump to the next button, and SetTopSelectedObject is
		/// called on its category if it has one.
		/// </summary>
		private void moveToNextPicButton(string direction)
		{
			if(currentButton != null)
			{
				bool found = CategoryMoveOut(direction);
				
				if(found)
				{
					PicButton b = getNextPicButton(direction);
					PicButton old = currentButton;
					// With no neighbour the focus stays put and nothing repaints.
					if(b == null)
						b = currentButton;
					if(currentButton != b)
					{
						Rectangle exitall = Rectangle.Empty;
						
						if(old != null)
						{
							// The old button is reset to its default look and exited, and both
							// repaint areas are merged into one invalidate.
							setDefaultStatus(old);
							Rectangle exitr = old.exitPicButton(this, false);
							if(exitall == Rectangle.Empty)
								exitall = exitr;
							else
								exitall = Rectangle.Union(exitall, exitr);
						}
						
						if(b != null)
						{
							Rectangle exitr = b.enterPicButton(this, false);
							if(b.category != null)
							{
								b.category.SetTopSelectedObject();
							}
							currentButton = b;
							if(exitall == Rectangle.Empty)
								exitall = exitr;
							else
								exitall = Rectangle.Union(exitall, exitr);
						}
						
						Invalidate(exitall);
					}
				}
			}
		}

		/// <summary>
		/// Looks only in the enter areas, so buttons under an open overlay do not count.
		/// </summary>
		public bool hasEventCode(int code)
		{
			bool found = false;
			ArrayList buttons = GetEnterAreas();
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temppicbutton = (PicButton) buttons[i];

				if(temppicbutton.eventcode == code)
				{
					found = true;
					break;
				}
			}
			return found;
		}
		
		/// <summary>
		/// Non-switches return to "up". Switches take "up" or "down" from getRealStatus, so moving
		/// focus away keeps a switch's state.
		/// </summary>
		public void setDefaultStatus(PicButton selectedButton)
		{
			if(!selectedButton.IsSwitch())
				selectedButton.setStatus("up");
			else
			{
				if(selectedButton.getRealStatus() == "up")
					selectedButton.setStatus("up");
				else
					selectedButton.setStatus("down");
			}
		}
        
		/// <summary>
		/// Writes the skin of every form in control.gdiForms under one lock. The lock is taken on
		/// the main control when there is one, so several controls share it.
		/// </summary>
		public void SaveAllSkins()
		{
			// The lock is taken on the main control when one exists, so all instances write skins
			// under the same lock.
			if(control.maincontrol != null)
				Monitor.Enter(control.maincontrol.writingskins);
			else
				Monitor.Enter(control.writingskins);

			for(int i=0; i<control.gdiForms.Count; i++)
			{
				GdiForm temp = (GdiForm) control.gdiForms[i];
				temp.formSkin.toXML();
			}

			if(control.maincontrol != null)
				Monitor.Exit(control.maincontrol.writingskins);
			else
				Monitor.Exit(control.writingskins);
		}
        
		/// <summary>
		/// Moves only the selection on this form and re-anchors selectionPoint at the new position;
		/// the three-argument overload also updates other forms.
		/// </summary>
		public void moveSelection(int newx, int newy)
		{
			if(multipleSelections.Count > 0)
			{
				Console.WriteLine("s");
			}
			if(paused)
			{
				if(selection != null)
				{
					selection.p.X = newx;
					selection.p.Y = newy;
					selection.rect.X = newx;
					selection.rect.Y = newy;
					
					selectionPoint = selection.p;
					control.skinEditor.updateInfo();

					Invalidate();
				}
			}
		}

		public void moveSelection(PicButton selection, int newx, int newy)
		{
			if(paused)
			{
				if(selection != null)
				{
					// The clone is taken before moving so the match on other forms uses the old
					// position. The same button on other screens is then replaced in place with a
					// copy of the moved one, keeping its index and draw order.
					PicButton cloned = formSkin.buttonPositions.CreateClone(selection, control);

					selection.p.X = newx;
					selection.p.Y = newy;
					selection.rect.X = newx;
					selection.rect.Y = newy;

					if(selection.axWebBrowser1	 != null)
					{
						selection.axWebBrowser1.Location = selection.p;
					}

					// getPicButtonByComparison matches the pre-move clone, and the button it finds
					// is replaced at the same index by a clone of the moved one.
					for(int i=0; i<control.gdiForms.Count; i++)
					{
						GdiForm tempform = (GdiForm) control.gdiForms[i];
						if(tempform != this)
						{
							PicButton temppb = tempform.formSkin.buttonPositions.getPicButtonByComparison(cloned);
							if(temppb != null)
							{
								int index = tempform.formSkin.buttonPositions.buttons.IndexOf(temppb);
								tempform.formSkin.buttonPositions.buttons.Remove(temppb);
								PicButton newButton = tempform.formSkin.buttonPositions.CreateClone(selection, control);
								tempform.formSkin.buttonPositions.buttons.Insert(index, newButton);
							}
						}
					}
					

				}
			}
		}
		/// <summary>
		/// One entry per category-backed button, across all layers in GetButtons order.
		/// </summary>
		public ArrayList getPicButtonCategories()
		{
			ArrayList aloverlays = GetButtons();
			ArrayList buttons = new ArrayList();

			for(int i=0; i<aloverlays.Count; i++)
			{
				PicButton tempPicButton = (PicButton) aloverlays[i];
				if(tempPicButton.category != null)
				{
					buttons.Add(tempPicButton.category);
				}
			}
			return buttons;
		}

		/// <summary>
		/// Searches the enter areas only and returns the first match; nav links and the editor's
		/// nav target are resolved through it.
		/// </summary>
		public PicButton getPicButtonHash(string hash)
		{
			ArrayList buttons = GetEnterAreas();
			PicButton b = null;
			// An empty hash never matches, so buttons with an empty hashcode cannot be found this
			// way.
			if(hash != "")
			{
				for(int i=0; i<buttons.Count; i++)
				{
					PicButton temp = (PicButton) buttons[i];
					if(temp.hashcode == hash)
					{
						b = temp;
						break;
					}
				}
			}
			return b;
		}

		/// <summary>
		/// All layers, first match in GetButtons order; an empty id returns null.
		/// </summary>
		public PicButton getPicButtonById(string id)
		{
			ArrayList buttons = GetButtons();
			PicButton b = null;
			if(id != "")
			{
				for(int i=0; i<buttons.Count; i++)
				{
					PicButton temp = (PicButton) buttons[i];
					if(temp.id == id)
					{
						b = temp;
						break;
					}
				}
			}
			return b;
		}

		/// <summary>
		/// All matches in the enter areas. There is no empty-id check here, so "" returns every
		/// button whose id is empty.
		/// </summary>
		public ArrayList getPicButtonsByIdEnterAreas(string id)
		{
			ArrayList buttons = GetEnterAreas();
			ArrayList pics = new ArrayList();
			
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temp = (PicButton) buttons[i];
				if(temp.id == id)
				{
					pics.Add(temp);
				}
			}
			return pics;
		}



		/// <summary>
		/// Same as getPicButtonsByIdEnterAreas but across all layers.
		/// </summary>
		public ArrayList getPicButtonsById(string id)
		{
			ArrayList buttons = GetButtons();
			ArrayList pics = new ArrayList();
			
			for(int i=0; i<buttons.Count; i++)
			{
				PicButton temp = (PicButton) buttons[i];
				if(temp.id == id)
				{
					pics.Add(temp);
				}
			}
			return pics;
		}
	}
}
