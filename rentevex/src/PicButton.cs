/*
 * A skinned button on a GDI-drawn form. It keeps up, down and enter images, a rectangle scaled
 * from an unscaled base, an ordered list of named states that each carry events and an image name,
 * and a colon-separated list of helper buttons to show or hide. drawImage runs on each paint while
 * holding the control's draw lock. It hands progress, volume, scrollbar, equalizer and now-playing
 * ids to their renderers; otherwise it reads the text prefix or draws the image for the current
 * status. enterPicButton and exitPicButton switch status, run enter and exit events and return the
 * area to repaint. execute runs a click.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

using XPluginSDK;

namespace rentevex
{
	public class PicButton:XPluginSDK.Button
	{
        /// <summary>
        /// Free-form public settings read by the form and by the drawing code below. Only the
        /// fields used here have fixed meanings.
        /// </summary>
        public string databaseName;
        public string layout;
        public EPG epg;
        /// <summary>
        /// p and rect always move together in setnewpoint, newXY and scale. rect is the area every
        /// draw call and hit rectangle uses.
        /// </summary>
        public Point p;
        public Rectangle rect;
        /// <summary>
        /// up, down and enter may all refer to one Bitmap, as the http and placeholder paths set
        /// them. Disposing one can therefore invalidate the others.
        /// </summary>
        private Image up;
        private Image down;
        private Image enter;
		public int page = 1;
        public int scrollcounterwait = 0;
        public string lasttext = "";
        /// <summary>
        /// Set to true when a scrollbar drag records or jumps to a new page, which signals that a
        /// repaint is needed. Nothing here resets it.
        /// </summary>
        public bool update = false;
        /// <summary>
        /// The text last drawn by drawImage after prefixes and variables are resolved. ToString
        /// shows it in place of the raw text when it is not empty.
        /// </summary>
        public string actualtext = "";
        public string datetime = "";
        /// <summary>
        /// Set to true only when SetDateTime produces a different string from the previous call, so
        /// an unchanged clock does not force a redraw.
        /// </summary>
        public bool datetimedraw = false;
        public string scroll = "false";
        public string input = "";
        public double lastscaleWidth = 0;
        public double lastscaleHeight = 0;
        /// <summary>
        /// Empty until SetHash assigns a random numeric id. After that it stays fixed for the life
        /// of the button.
        /// </summary>
        public string hashcode = "";
        public string display = "";
        /// <summary>
        /// A non-null category changes many paths. IsSwitch returns false, drawImage outlines the
        /// button while paused, and enter, exit and execute delegate to the category.
        /// </summary>
        public Category category = null;
        public bool keepaspectratio = true;
        public string originalid = "";
        public string originaltext = "";
        /// <summary>
        /// States are kept in insertion order. NextState and PrevState cycle through them in that
        /// order.
        /// </summary>
        private ArrayList states = new ArrayList();
        public PicButtonState currentstate = null;
        /// <summary>
        /// These six fields mirror the current state. SetState copies them in, and SynchCurrentSate
        /// copies the holders (not the ids) back.
        /// </summary>
        public Event eventHolder = null;
        public string eventIDHolder = "";
        public Event eventHolderEnter = null;
        public string eventIDHolderEnter = "";
        public Event eventHolderExit = null;
        public string eventIDHolderExit = "";
        /// <summary>
        /// Colon-separated ids of helper buttons. Entering shows them, while leaving or clicking
        /// hides them again.
        /// </summary>
        public string showhidebuttons = "";
        public bool multibutton = false;
        public bool animated = false;
        public ArrayList onEnter = new ArrayList();
        public ArrayList onExit = new ArrayList();

        /// <summary>
        /// Duplicates are allowed. IndexOf in NextState finds only the first copy.
        /// </summary>
        public void AddState(PicButtonState pbsnew)
        {
            states.Add(pbsnew);
        }

        /// <summary>
        /// ArrayList.Remove removes the first matching entry and does nothing if the state is
        /// absent. A removed current state stays in currentstate until another SetState.
        /// </summary>
        public void RemoveState(PicButtonState pbsnew)
        {
            states.Remove(pbsnew);
        }

        /// <summary>
        /// Every state is appended in order. A state flagged as default becomes current before it
        /// is added, and if several are default the last one wins.
        /// </summary>
        public void SetStates(ArrayList statestmp, Control control)
        {
            for (int i = 0; i < statestmp.Count; i++)
            {
                PicButtonState pbsnew = ((PicButtonState)statestmp[i]);
                if (pbsnew.IsDefault())
                    SetState(pbsnew, control);
                AddState(pbsnew);
            }

        }

        /// <summary>
        /// Matching ignores case through ToUpper on both sides and returns the first hit. It
        /// returns null when nothing matches, and a null name throws.
        /// </summary>
        public PicButtonState GetState(string name)
        {
            PicButtonState psb = null;
            for (int i = 0; i < states.Count; i++)
            {
                PicButtonState pb = ((PicButtonState)states[i]);
                if (pb.GetName().ToUpper() == name.ToUpper())
                {
                    psb = pb;
                    break;
                }

            }
            return psb;

        }

        /// <summary>
        /// A null state is ignored. Otherwise the event fields are replaced. Images are reloaded
        /// only when the state names a non-empty image that differs from the current name, so
        /// switching between states that share an image costs no reload.
        /// </summary>
        public void SetState(PicButtonState state, Control control)
        {
            if (state != null)
            {
                currentstate = state;
                eventHolder = state.eventHolder;
                eventIDHolder = state.eventIDHolder;
                eventHolderEnter = state.eventHolderEnter;
                eventIDHolderEnter = state.eventIDHolderEnter;
                eventHolderExit = state.eventHolderExit;
                eventIDHolderExit = state.eventIDHolderExit;
                if ((state.GetImageName() != "")&& (state.GetImageName() != name))
                {
					// name is changed and the images are reloaded under paintKey, so a paint
					// running on another thread does not see a half-loaded image set.
					Monitor.Enter(control.paintKey);
                    name = state.GetImageName();
                    initializePBImages(control);
					Monitor.Exit(control.paintKey);
                }
            }
        }

        public void SetState(string statename, Control control)
        {
            PicButtonState pbs = GetState(statename);
            if (pbs != null)
                SetState(pbs, control);
        }

        public void NextState(Control control)
        {
            // Nothing happens when currentstate is not in the list, for example before any state
            // was set. Stepping past the last state wraps to index 0, so with three states the
            // order is 0, 1, 2, 0.
            int pos = states.IndexOf(currentstate);
            if (pos != -1)
            {
                pos++;
                if (pos < states.Count)
                {

                }
                else
                    pos = 0;
                PicButtonState pbsnew = ((PicButtonState)states[pos]);
                SetState(pbsnew, control);
            }
        }

        public void PrevState(Control control)
        {
            // Stepping back from index 0 wraps to the last state. With an unknown current state
            // nothing happens.
            int pos = states.IndexOf(currentstate);
            if (pos != -1)
            {
                pos--;
                if (pos < 0)
                    pos = states.Count - 1;

                PicButtonState pbsnew = ((PicButtonState)states[pos]);
                SetState(pbsnew, control);
            }
        }

        /// <summary>
        /// Writes the button's live event holders and image name back into the current state, so
        /// edits made on the button survive the next state change.
        /// </summary>
        public void SynchCurrentSate()
        {
            if (currentstate != null)
            {
                currentstate.eventHolder = eventHolder;
                currentstate.eventHolderEnter = eventHolderEnter;
                currentstate.eventHolderExit = eventHolderExit;
                currentstate.SetImageName(name);
            }

        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes the caller makes alter this
        /// button's states.
        /// </summary>
        public ArrayList GetStates()
        {
            return states;
        }

        public int GetX()
        {
            return rect.X;
        }

        public int GetY()
        {
            return rect.Y;
        }

        public int GetWidth()
        {
            return rect.Width;
        }

        public int GetHeight()
        {
            return rect.Height;
        }

        public void ToggleUp()
        {
            setStatus("up");
        }

        public void ToggleDown()
        {
            setStatus("down");
        }

        public void ToggleEnter()
        {
            setStatus("enter");
        }

        /// <summary>
        /// A button counts as a switch only when its id exactly matches one of these names and it
        /// is not bound to a category. exitPicButton then restores the up or down state saved in
        /// realStatus instead of always going back to up.
        /// </summary>
        public bool IsSwitch()
        {
            bool rt = false;
            ArrayList ar = new ArrayList();
            ar.Add("snaptrack");
            ar.Add("shuffle");
            ar.Add("popuphelp");
            ar.Add("repeat");
            ar.Add("mute");
            ar.Add("mimic");
            ar.Add("pause");
            ar.Add("openalbum");
            ar.Add("addalbum");
            ar.Add("playalbum");
            ar.Add("addtrack");
            ar.Add("playtrack");
            ar.Add("addplaylist");
            ar.Add("playplaylist");
            ar.Add("m3uplay");
            ar.Add("m3uup");
            ar.Add("m3udown");
            ar.Add("m3udelete");
            ar.Add("trailers");
            ar.Add("equalizer");
            if (ar.IndexOf(id) != -1)
                rt = true;
            if (category != null)
                rt = false;
            return rt;
        }

        /// <summary>
        /// Random.Next excludes the upper bound, so candidates run from 10000 to 9999998. Values
        /// already in numbers are redrawn. The chosen value is kept, and later calls return it
        /// unchanged even when numbers has changed.
        /// </summary>
        public string SetHash(ArrayList numbers)
        {
            if (hashcode == "")
            {
                Random rand = new Random();
                int rnum = rand.Next(10000, 9999999);
                string testid = rnum + "";
                while (numbers.IndexOf(testid) != -1)
                {
                    rnum = rand.Next(10000, 9999999);
                    testid = rnum + "";
                }
                hashcode = rnum + "";
            }
            return hashcode;
        }

        public bool ImageDownNull()
        {
            bool rt = false;
            if (down == null)
            {
                rt = true;
            }
            return rt;
        }

        public string type = "";
        /// <summary>
        /// A button named "text" displays as "text (...)" with the resolved text when one exists,
        /// else the configured text. Every other button shows its name.
        /// </summary>
        public override string ToString()
        {
            if (name == "text")
            {
                if (actualtext != "")
                    return "text (" + actualtext + ")";
                else
                    return "text (" + text + ")";
            }
            else
                return name;
        }
        public bool defaultNav = false;
        public FontType font = null;
        public bool http = false;
        public SoundResource sound = new SoundResource("", "", "");
        public string navigationUp = "";
        public string navigationDown = "";
        public string navigationLeft = "";
        public string navigationRight = "";
        public int scrollcounter = 0;
        public bool scrollreverse = false;
        public bool hidden = false;
        public string name = "";
        public string id = "";
        public int width = 0;
        public int height = 0;
        public bool imagesLoaded = false;
        public bool navitem = true;

        public string text = "";
        /// <summary>
        /// The part after "datetime&gt;" is a standard .NET date and time format string applied to
        /// the current local time. A format that DateTime.ToString rejects becomes a fixed error
        /// message instead of throwing.
        /// </summary>
        public void SetDateTime()
        {
            DateTime dt = DateTime.Now;
            string resultDate = "";
            // datetime>F,yyyy-MM-dd dd:mm
            try
            {
                string pattern = text.Replace("datetime>","");
                resultDate = dt.ToString(pattern);
            }
            catch (Exception e)
            {
                resultDate = "Invalid DateTime Format...doh!";
            }
            if (datetime != resultDate)
            {
                datetime = resultDate;
                datetimedraw = true;
            }

        }
        public void SetActualText(string text)
        {
            actualtext = text;
        }
        /// <summary>
        /// Expects text of the form "category&gt;name&gt;stills". When a category is found,
        /// parts[1] must exist, so text with no second '&gt;' throws there.
        /// </summary>
        public void UpdateStill(Control control)
        {
            string input = text.Replace("category>", "");
            string[] parts = input.Split('>');
            string cname = parts[0];
            Category category = control.getCategoryByName(cname);
                if ((category != null))
                {
                    if (parts[1] == "stills")
                    {
                        category.RandomStill(rect);
                    }
                }
        }

        /// <summary>
        /// Commits a pending scrollbar page. The category is looked up from the id after
        /// "scrollbar&gt;", falling back to the current category. After the jump scrollpage goes
        /// back to 0, and the current screen is repainted at once.
        /// </summary>
        public void MoveToPage(Control c)
        {
            string cname = id.Replace("scrollbar>", "");
            Category ct = c.getCategoryByName(cname);
            if (ct == null)
                ct = c.GetCurrentCategory();
            if (ct != null)
            {
                ct.GotoPage(ct.scrollpage);
                ct.scrollpage = 0;
                if (c.currentscreen != null)
                {
                    c.currentscreen.Invalidate();
                    c.currentscreen.Update();
                }
            }
        }

        /// <summary>
        /// Drops a pending scroll page without moving, using the same category lookup as
        /// MoveToPage.
        /// </summary>
        public void ResetScrollPage(Control c)
        {
            string cname = id.Replace("scrollbar>", "");
            Category ct = c.getCategoryByName(cname);
            if (ct == null)
                ct = c.GetCurrentCategory();
            if (ct != null)
            {
                ct.scrollpage = 0;
            }
        }

        /// <summary>
        /// Jumps pages while the pointer drags along a scrollbar. The page under the pointer is the
        /// pointer offset divided by one page slice, plus one: a 300 px horizontal bar with 6 pages
        /// has 50 px slices, so an offset of 130 gives page 3.
        /// </summary>
        public void ScrollMouseMove(Control c)
        {
            if (id.StartsWith("scrollbar"))
            {
                string cname = id.Replace("scrollbar>", "");
                Category ct = c.getCategoryByName(cname);
                if (ct == null)
                    ct = c.GetCurrentCategory();
                if (ct != null)
                {
                    int currentpage = ct.currentpage;
                    int totalpages = ct.totalPages;
                    if (totalpages > 0)
                    {
                        if (currentpage > 0)
                        {
                            bool horizontal = false;
                            float unit = 0;
                            float vunit = 0;
                            if (rect.Width > rect.Height)
                            {
                                unit = (float)rect.Width / (float)totalpages;
                                horizontal = true;
                            }
                            else
                            {
                                vunit = (float)rect.Height / (float)totalpages;
                            }

                            if (c.currentForm != null)
                            {
                                // Only acts while the button is not up, meaning the pointer is in
                                // it or pressing it. A released bar never scrolls.
                                if (getStatus() != "up")
                                {
                                    Point location = c.lastPoint;
                                    int relativex = location.X - rect.X;
                                    int relativey = location.Y - rect.Y;
                                    int newpage = -1;
                                    if ((horizontal) && (relativex >= 0))
                                    {
                                        newpage = (int)(relativex / unit);
                                        newpage++;
                                        if (newpage > totalpages)
                                            newpage = totalpages;
                                    }
                                    else
                                        if (relativey >= 0)
                                        {
                                            newpage = (int)(relativey / vunit);
                                            newpage++;
                                            if (newpage > totalpages)
                                                newpage = totalpages;

                                        }
                                    // The jump happens only when the page under the pointer
                                    // differs from both the shown page and the pending one.
                                    // Landing on the current page clears scrollpage instead.
                                    if ((newpage > 0) && (newpage != currentpage))
                                    {
                                        if (ct.scrollpage != newpage)
                                        {
                                            ct.scrollpage = newpage;
                                            update = true;
                                            ct.GotoPage(ct.scrollpage);
                                        }
                                    }
                                    else
                                    {
                                        ct.scrollpage = 0;
                                    }
                                }
                            }

                        }
                    }
                }
            }

        }

        

        /// <summary>
        /// Holds c.DrawImageKey for the whole draw and releases it at the end, also when an
        /// exception is thrown in between.
        /// </summary>
        public void drawImage(Graphics g, Control c)
        {
            // The lock is released in the finally block at the end, so it is not held after an
            // exception in any renderer below.
            Monitor.Enter(c.DrawImageKey);
            try
            {
            // Cleared by every special-purpose id (bars, scrollbar, equalizer band, now-playing,
            // status) so the generic text and image drawing below is skipped for them.
            bool You_Are_READY = true;

            // While the form is paused, category buttons get a dashed outline so their area is
            // visible even when empty.
            if ((c.currentForm != null) && (c.currentForm.paused) && (this.category != null))
            {
                // A new Pen is created on each paused paint of a category button and is not
                // disposed in this method.
                Pen pentmp = new Pen(Color.GreenYellow);
                pentmp.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
                pentmp.Width = 2;
                g.DrawRectangle(pentmp, rect);
            }

            // The id chain is exclusive: only the first matching id is rendered, and each handled
            // id clears You_Are_READY.
            if (id == "progressbar")
            {
                AudioPanel.DrawProgressbar(g, c, this);
                You_Are_READY = false;
            }
            else if (id == "volumebar")
            {
                // Volume is read on a 0..255 scale; for example 128 gives a bar fraction of about
                // 0.50.
                float percent = ((float)c.playList.audioPlayer.GetVolume() / 255);
                c.currentForm.DrawScalelableBar(g, this, c, percent);

                You_Are_READY = false;
            }
            else if (id.StartsWith("scrollbar"))
            {
                string cname = id.Replace("scrollbar>", "");
                Category ct = c.getCategoryByName(cname);
                if (ct == null)
                    ct = c.GetCurrentCategory();
                if (ct != null)
                {
                    int currentpage = ct.currentpage;
                    int totalpages = ct.totalPages;
                    if (totalpages > 0)
                    {
                        if (currentpage > 0)
                        {

                            // The thumb is one page-sized slice of the bar; with a 300 px wide bar
                            // and 6 pages, page 3 spans x + 100 to x + 150.
                            RectangleF placeholder = new RectangleF();
                            bool horizontal = false;
                            // A bar wider than tall is treated as horizontal, otherwise vertical;
                            // a square bar counts as vertical.
                            if (rect.Width > rect.Height)
                            {
                                placeholder.Width = (float)rect.Width / (float)totalpages;
                                placeholder.X = rect.X + (placeholder.Width * (currentpage - 1));
                                placeholder.Height = (float)rect.Height;
                                placeholder.Y = (float)rect.Y;
                                horizontal = true;
                            }
                            else
                            {
                                placeholder.Height = (float)rect.Height / (float)totalpages;
                                placeholder.Y = rect.Y + (placeholder.Height * (currentpage - 1));
                                placeholder.Width = (float)rect.Width;
                                placeholder.X = (float)rect.X;
                            }

                            
                            // The normal status image marks the current page. A hover image is
                            // drawn separately below only when the pointer is over another page.
                            Image im = getImage(c);
                            if (im != null)
                                g.DrawImage(im, placeholder);

                            if (c.currentForm != null)
                            {
                                if (getStatus() != "up")
                                {
                                    // A second rectangle so the hover thumb can move to the page
                                    // under the pointer while the current-page thumb stays put.
                                    RectangleF placeholderf = new RectangleF(placeholder.Location, placeholder.Size);
                                    Point location = c.lastPoint;
                                    int relativex = location.X - rect.X;
                                    int relativey = location.Y - rect.Y;
                                    int newpage = -1;
                                    if ((horizontal) && (relativex >= 0))
                                    {
                                        // Pointer offset divided by slice size, plus one, gives
                                        // the 1-based page; for example relativex 130 with 50 px
                                        // slices gives page 3, clamped to totalPages at the right
                                        // edge.
                                        newpage = (int)(relativex / placeholder.Width);
                                        newpage++;
                                        if (newpage > totalpages)
                                            newpage = totalpages;
                                        if (newpage!=0)
                                            placeholderf.X = rect.X + (placeholder.Width * (newpage - 1));
                                    }
                                    else
                                        if (relativey >= 0)
                                        {
                                            newpage = (int)(relativey / placeholder.Height);
                                            newpage++;
                                            if (newpage > totalpages)
                                                newpage = totalpages;
                                            if (newpage != 0)
                                            placeholderf.Y = rect.Y + (placeholder.Height * (newpage - 1));

                                        }
                                    // Only a page different from the current one is previewed;
                                    // otherwise scrollpage returns to 0, which means no pending
                                    // scroll.
                                    if ((newpage != 0) && (newpage != currentpage))
                                    {
                                        string tmpStatus = getStatus();

                                        // The status is switched to down just long enough to fetch
                                        // the down image, then restored so the button keeps its
                                        // real state.
                                        setStatus("down");
                                        im = getImage(c); //draw down image
                                        if (im != null)
                                            g.DrawImage(im, placeholderf);
                                        setStatus(tmpStatus);

                                        // The pending page is only recorded here; the jump itself
                                        // happens in MoveToPage or ScrollMouseMove.
                                        if (ct.scrollpage != newpage)
                                        {
                                            ct.scrollpage = newpage;
                                            update = true;                                           
                                        }
                                    }
                                    else
                                    {
                                        ct.scrollpage = 0;
                                    }
                                    

                                }
                            }                            
                         
                        }
                    }
                }
                You_Are_READY = false;
            }
            else if (id.StartsWith("eqband"))
            {
                // Errors from GetBand or DrawScalelableBar are also swallowed here, so the button
                // then falls through to plain image drawing.
                try
                {
                    // A non-numeric suffix throws and falls into the catch, so the button is then
                    // drawn as a normal image.
                    int band = Int32.Parse(id.Replace("eqband", ""));
                    if ((band < 11) && (band >= 0))
                    {
                        // Band levels are on a 0..63 scale and inverted, so level 0 draws a full
                        // bar and 63 an empty one; only bands 0 to 10 are drawn.
                        float percent = 1 - ((float)c.playList.audioPlayer.GetBand(band) / 63);
                        c.currentForm.DrawScalelableBar(g, this, c, percent);
                        You_Are_READY = false;
                    }
                }
                catch (Exception e)
                {
                }
            }
            else if (id == "nowplaying>music")
            {
                AudioPanel.DrawNowPlaying(g, c, this);
                You_Are_READY = false;
            }
            else if (id == "next>music")
            {
                AudioPanel.DrawNextToPlay(g, c, this);
                You_Are_READY = false;
            }
            // Checked after the id chain, so a position-status button also suppresses normal
            // drawing no matter what its id is.
            if (name == "position-status")
            {
                string text = c.status;
                c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, text, this);                
                You_Are_READY = false;
            }
            // Hidden buttons and buttons already drawn by a special renderer skip everything
            // below, including text and image.
            if ((!hidden) && (You_Are_READY))
            {
                // Cleared once a plugin value has been drawn as text, so the text branches below
                // do not draw it a second time.
                bool shift = true;
                // A plugin value of type string is drawn as trimmed text. A Bitmap replaces the
                // button's images and is drawn by the text branch below. Any other type, or null,
                // draws nothing here.
                if ((text != "") && (text.StartsWith("plugin>")))
                {
                    object value = c.plugins.GetValue(text);
                    if (value != null)
                    {
                        // The runtime type name is compared exactly, so a subclass of Bitmap or
                        // String is not recognised.
                        if (value.GetType().ToString() == "System.String")
                        {
                            string s = (string)value;
                            s = s.Trim();
                            SetActualText(s);
                            c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, s, this);
                            shift = false;
                        }
                        else if (value.GetType().ToString() == "System.Drawing.Bitmap")
                        {
                            imagesLoaded = true;
                            string plugindate = text.Replace("plugin>", "");
                            // The plugin name is the part of the key before its first '>'. posi
                            // must be above 0, so a key with an empty name before the '>' never
                            // triggers the dispose step.
                            int posi = plugindate.IndexOf(">");
                            if (posi > 0)
                            {
                                string assemblyName = plugindate.Substring(0, posi);
                                // Only for this plugin are the previous images disposed before
                                // being replaced; for other plugins the old images are left as
                                // they are.
                                if (assemblyName == "xAP-Quatevio")
                                {
                                    if (up != null)
                                        up.Dispose();
                                    if (down != null)
                                        down.Dispose();
                                    if (enter != null)
                                        enter.Dispose();
                                }
                            }
                            // All three states share one bitmap, so disposing any one of them
                            // disposes all three.
                            up = (Bitmap)value;
                            down = (Bitmap)value;
                            enter = (Bitmap)value;
                        }

                    }

                }


                // Text containing a % goes through variable replacement; the image is drawn first
                // so the text lands on top of it.
                if ((text != "") && (text.IndexOf("%") != -1) && (shift))
                {
                    // With no loaded images, only the text with its variables replaced is drawn.
                    if (imagesLoaded)
                    {
    Image im = getImage(c);
    if (im != null)
        g.DrawImage(im, rect);
                    }
                    // The local text shadows the field. The field keeps the raw template, and only
                    // the local copy holds the replaced value.
                    string text = Command.ReplaceVariables(this.text, c);
                    c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, text, this);
                    SetActualText(text);
                }
                else
                    if ((text != "") && (text.IndexOf("%") == -1) && (shift))
                    {
                        // This path covers plain text on a button that has images. For a plugin
                        // Bitmap the text still starts with "plugin>", so only the image is drawn
                        // and no label is added.
                        if (imagesLoaded)
                        {
                                Image im = getImage(c);
                                if (im != null)
                                    g.DrawImage(im, rect);
                                if (!hidden)
                                {
                                    if (!this.text.StartsWith("plugin>"))
                                    {                                   
                                        SolidBrush b = new SolidBrush(font.GetThemeFontColor());
                                        SetActualText(text);
                                        c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, text, this);
                                    }
                                }
                        }
                        else
                        {
                            // With no loaded images the text is read by prefix or keyword.
                            // Prefixes are tested with StartsWith, while the volume, spider and
                            // playlist keywords may appear anywhere and are replaced inside the
                            // surrounding text.
                            SolidBrush b = new SolidBrush(font.GetThemeFontColor());
                            
                                if (text.StartsWith("datetime>"))
                                {
                                    SetDateTime();
                                    SetActualText(datetime);
                                    c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, datetime, this);
                                }
                                else if (text.StartsWith("epg>"))
                                {
                                    // Draws nothing when the current form skin has no EPG.
                                    string what = text.Replace("epg>", "");
                                    if (c.currentForm.formSkin.GetEpg() != null)
                                    {
                                        c.currentForm.formSkin.GetEpg().Draw(what, g, this);
                                    }


                                }
                                else if (text.IndexOf("audioplayer>volume") != -1)
                                {
                                    string value = text;
                                    // Every occurrence of the keyword is replaced with the volume
                                    // percent string from the audio player.
                                    value = value.Replace("audioplayer>volume", c.playList.audioPlayer.GetVolumePercent());
                                    SetActualText(value);
                                    c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, value, this);
                                }
                                else if (text.IndexOf("spiderstatus") != -1)
                                {
                                    string value = text;
                                    value = value.Replace("spiderstatus", c.spiders.status);
                                    SetActualText(value);
                                    c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, value, this);
                                }
                                else if (text.IndexOf("playlistname") != -1)
                                {
                                    string value = text;
                                    value = value.Replace("playlistname", c.playList.GetName());
                                    SetActualText(value);
                                    c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, value, this);
                                }
                                else
                                    if (text.StartsWith("zone>"))
                                    {
                                        string what = text.Replace("zone>", "");
                                        // "zone>current" draws the current zone name.
                                        // "zone>NAME>image" stores that zone's image first and
                                        // then draws it, so the image can be fetched on this same
                                        // paint.
                                        if (what == "current")
                                        {
                                            SetActualText(c.CurrentZone());
                                            c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, c.CurrentZone(), this);
                                        }
                                        else
                                            if (what.EndsWith(">image"))
                                            {
                                                what = what.Replace(">image", "");

                                                c.StoreZoneImage(what);
                                                Image img2 = c.zoneImages.GetActualImage(what);
                                                if (img2 != null)
                                                    g.DrawImage(img2, rect);

                                            }
                                    }
                                    else if (text.StartsWith("button>"))
                                    {
                                        string button = text.Replace("button>", "");
                                        // Only "button>input" is handled. Any other "button>" text
                                        // draws nothing.
                                        if (button == "input")
                                        {
                                            SetActualText(input);
                                            c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, input, this);
                                        }
                                    }
                                    else
                                        if (text.StartsWith("variable>"))
                                        {
                                            string what = text.Replace("variable>", "");
                                            // As with plugin values, a string is drawn as text and
                                            // a Bitmap is drawn scaled to rect. Other types and
                                            // null draw nothing.
                                            object value = c.VariableGet(what);
                                            if (value != null)
                                            {
                                                if (value.GetType().ToString() == "System.String")
                                                {
                                                    string s = (string)value;
                                                    SetActualText(s);
                                                    c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, s, this);
                                                }
                                                else if (value.GetType().ToString() == "System.Drawing.Bitmap")
                                                {
                                                    Image pic = (Image)value;
                                                    if (pic != null)
                                                        g.DrawImage(pic, rect);
                                                }
                                            }
                                        }
                                        else if (text.StartsWith("category>"))
                                        {
                                            string what = text.Replace("category>", "");
                                            string[] parts = what.Split('>');
                                            string cname = parts[0];
                                            Category ct = c.getCategoryByName(cname);
                                            // A bare "category>field" refers to the current
                                            // category: the single part is moved into parts[1] and
                                            // parts[0] is blanked.
                                            if (parts.Length == 1)
                                            {
                                                string actualpart = parts[0];
                                                ct = c.GetCurrentCategory();
                                                parts = new string[2];
                                                parts[0] = "";
                                                parts[1] = actualpart;
                                            }

                                            // The input and dbname fields are drawn without the
                                            // extra flag passed by other calls and do not need a
                                            // selected object.
                                            if ((ct != null) && parts.Length>1)
                                            {
                                                if (parts[1] == "input")
                                                {
                                                    SetActualText(ct.input);
                                                    c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, ct.input, this, false);
                                                }
                                                else if (parts[1] == "dbname")
                                                {
                                                    SetActualText(ct.dbname);
                                                    c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, ct.dbname, this, false);
                                                }

                                            }
                                            if ((ct != null) && parts.Length > 1)
                                            {
                                                if (parts[1] == "page")
                                                {
                                                    string pagetext = "";
                                                    // With no pages the label is empty; otherwise a
                                                    // pending scroll page takes precedence over the
                                                    // current one, for example "4 of 9".
                                                    if (ct.totalPages == 0)
                                                    {
                                                    }
                                                    else
                                                    {
                                                        pagetext = "" + ct.currentpage;
                                                        if (ct.scrollpage != 0)
                                                            pagetext = "" + ct.scrollpage;
                                                        pagetext += " of " + ct.totalPages;
                                                    }
                                                    SetActualText(pagetext);
                                                    c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, pagetext, this);
                                                }
                                            }

                                            // The remaining fields come from the selected object's
                                            // settings. This block runs even after input, dbname
                                            // or page was drawn above, so a setting with the same
                                            // name is drawn as well.
                                            if ((ct != null) && ct.GetSelectedObject() != null && parts.Length > 1)
                                            {
                                                {
                                                    // For "display" an empty setting falls back to the
                                                    // object's display property. The generic path then
                                                    // draws any non-empty value, including for cover,
                                                    // stills and position before their own drawing
                                                    // below.
                                                    string value = ct.GetSelectedObject().GetStringSetting(parts[1]);
                                                    if ((value == "") && (parts[1] == "display"))
                                                        value = ct.GetSelectedObject().display;
                                                    // Paths beginning with "::" or ".." are shown as
                                                    // blank.
                                                    if (value.StartsWith("::") && (parts[1] == "path"))
                                                        value = "";
                                                    if (value.StartsWith("..") && (parts[1] == "path"))
                                                        value = "";
                                                    // An empty total setting falls back to the object
                                                    // count of the current object.
                                                    if ((parts[1] == "total") && (value==""))
                                                    {
                                                        value = "" + ct.currentObject.GetTotalObjects();
                                                    }
                                                    string cpath = value; 
                                                    // A value that names a picture is drawn as an image
                                                    // scaled to rect, not as text.
                                                    if (Control.IsPicture(cpath))
                                                    {
                                                        Image im3 = ct.GetExtraImage(rect, cpath);
                                                        if (im3 != null)
                                                            g.DrawImage(im3, rect);

                                                    }
                                                    else
                                                    if ((cpath != ""))
                                                    {
                                                        SetActualText(cpath);
                                                        c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, cpath, this, false);
                                                    }

                                                    if (parts[1] == "cover")
                                                    {
                                                        // The cover is drawn by the category itself into
                                                        // rect, on top of any text drawn just above.
                                                        ct.DrawSelectedCover(g, rect);
                                                    }
                                                    else
                                                        if (parts[1] == "originalcoverart")
                                                        {
                                                            if (ct.GetSelectedObject() != null)
                                                            {
                                                                string parameterpath = ct.GetSelectedObject().parameter;
                                                                string settingspath = ct.GetSelectedObject().coverArtFile;
                                                                // The parameter path is tried first and the
                                                                // cover-art file only if that fails; load errors are
                                                                // ignored at each step.
                                                                if ((File.Exists(parameterpath)) || (File.Exists(settingspath)))
                                                                {
                                                                    Bitmap pic = null;
                                                                    try
                                                                    {
                                                                        if (File.Exists(parameterpath))
                                                                            pic = (Bitmap)c.ImageFromFile(parameterpath);
                                                                    }
                                                                    catch (Exception e)
                                                                    {
                                                                    }
                                                                    if (pic == null)
                                                                    {
                                                                        try
                                                                        {
                                                                            if (File.Exists(settingspath))
                                                                                pic = (Bitmap)c.ImageFromFile(settingspath);
                                                                        }
                                                                        catch (Exception e)
                                                                        {
                                                                        }
                                                                    }
                                                                    if (pic != null)
                                                                    {
                                                                        try
                                                                        {
                                                                            // c.picture is shared across buttons, so the
                                                                            // previous one is disposed before it is replaced.
                                                                            if (c.picture != null)
                                                                                c.picture.Dispose();
                                                                            // The picture is fitted to the button size by
                                                                            // preserveRatio and then drawn into the full rect.
                                                                            c.picture = Control.preserveRatio(rect.Width, rect.Height, pic, true);
                                                                            g.DrawImage(c.picture, rect);
                                                                        }
                                                                        catch (Exception e)
                                                                        {
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                }
                                                            }
                                                        }
                                                        else
                                                            if (parts[1] == "stills")
                                                            {

                                                                // UpdateStill is asked for a still sized to rect,
                                                                // and the still is drawn in the rectangle it carries
                                                                // rather than in rect.
                                                                ct.UpdateStill(rect);
                                                                if (ct.selectedStillCover != null)
                                                                    if (ct.selectedStillCover.image != null)
                                                                        g.DrawImage(ct.selectedStillCover.image, ct.selectedStillCover.rect);
                                                            }
                                                            else
                                                                if (parts[1] == "folder")
                                                                {
                                                                    // The folder field is drawn only when a third part
                                                                    // is present.
                                                                    if (parts.Length >= 3)
                                                                    {
                                                                        // parts[1] is always "folder" here, so the value is
                                                                        // the selected object's folder setting. A third part
                                                                        // must be present but is not read.
                                                                        value = ct.GetSelectedObject().GetStringSetting(parts[1]);
                                                                        if ((value == "") && (parts[1] == "display"))
                                                                            value = ct.GetSelectedObject().display;
                                                                        cpath = value;
                                                                        if (cpath != "")
                                                                        {
                                                                            SetActualText(cpath);
                                                                            c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, cpath, this);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                    if (parts[1] == "position")
                                                                    {
                                                                        // The position string comes from the category and
                                                                        // replaces the generic value drawn above.
                                                                        string position = ct.CurrentPosition();
                                                                        SetActualText(position);
                                                                        c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, position, this);
                                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Text with no recognised prefix is drawn as it is.
                                            text = this.text;
                                            SetActualText(text);
                                            c.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, text, this);
                                        }
                        }
                    }
                else if (shift)
            {
                // Reached only when the text is empty or a plugin string was drawn, but not in the
                // second case because shift is false. Category and EPG buttons draw their own
                // contents and never their image.
                if (type == "category")
                {
                    if (this.category != null)
                    {
                        this.category.DrawCurrentState(g, c);
                    }
                }
                else if (type == "epg")
                    {
                        // EPG buttons draw channels only after a channel listing is loaded.
                        if (epg != null)
                        {
                            if (epg.channelListing != null)
                                epg.DrawChannels(g, this);
                        }
                    }
                else
                {
                    // A text button with empty text draws nothing at all, not even its image.
                    if ((name == "text") && (text == ""))
                    {

                    }
                    else
                    {
                        // getImage may also update status for toggle ids and returns a new 1x1
                        // bitmap for unknown statuses. That bitmap is drawn stretched over rect
                        // and is not disposed here.
                        Image im = getImage(c);

                        if (im != null)
                            g.DrawImage(im, rect);
                       
                    }
                        
                }
            }            
                }
            }
            finally
            {
            Monitor.Exit(c.DrawImageKey);
            }
        }
		/// <summary>
		/// These three accessors return the stored instances without copying. They may be the same
		/// object as each other, or belong to the shared image set.
		/// </summary>
		public Image GetUp()
		{
			return up;
		}

		public Image GetDown()
		{
			return down;
		}

		public Image GetEnter()
		{
			return enter;
		}

		/// <summary>
		/// For toggle ids the displayed status is taken from live player or app flags every time,
		/// unless the pointer is over the button (enter).
		/// </summary>
		public Image getImage(Control c)
		{
			// Hidden and category buttons always get a new 1x1 bitmap, so callers never receive
			// null from those paths.
			if (!hidden)
			{
				if (type != "category")
				{
					if (status != "enter")
					{
						// Only status is rewritten here, not realStatus, so showing the player's
						// flag does not change the state that exitPicButton restores.
						if (id == "shuffle")
						{
							if (c.playList.Shuffle())
								status = "down";
							else
								status = "up";
						}
						else
							if ((id == "shufflealbum") || (id=="shuffle album"))
						{
							if (c.playList.AlbumShuffle())
								status = "down";
							else
								status = "up";
						}
						else
							if (id == "repeat")
						{
							if (c.playList.Repeat())
								status = "down";
							else
								status = "up";
						}
						else if (id == "popuphelp")
						{
							if ((c.xlobbyobj.popuphelp))
								status = "down";
							else
								status = "up";
						}
						else if (id == "trailers")
						{
							if (c.trailers)
								status = "down";
							else
								status = "up";
						}
					}

					if (status == "up")
					{
						return up;
					}
					else
						if (status == "down")
					{
						return down;
					}
					else
						if (status == "enter")
					{
						return enter;
					}
					else
					{
						// A status other than up, down or enter yields a fresh 1x1 bitmap on every
						// call, so callers get a new object each time instead of null.
						Bitmap im3 = new Bitmap(1, 1);
						return im3;
					}
				}
				else
				{
					Bitmap im3 = new Bitmap(1, 1);
					return im3;
				}
			}
			else
			{
				Bitmap im3 = new Bitmap(1, 1);
				return im3;
			}
		}

		public string getStatus()
		{
			return status;
		}

		/// <summary>
		/// up and down also set realStatus; enter changes only status, so exitPicButton can restore
		/// a switch's true state.
		/// </summary>
		public void setStatus(string input)
		{
			// Any value other than these three is ignored and leaves both fields unchanged.
			if (input == "up")
			{
					status = "up";
				realStatus = "up";
			}
			else
				if (input == "down")
			{
				status = "down";
				realStatus = "down";
			}
			else
				if (input == "enter")
				status = "enter";
				
		}

		public string getRealStatus()
		{
			return realStatus;
		}

		/// <summary>
		/// The status shown now: up, down or enter. realStatus keeps the last up or down so a
		/// switch can return to it after hover.
		/// </summary>
		string status = "up";
		public bool eventButton = false;
		public int eventcode = -1;
		
		public string realStatus = "up";

		/// <summary>
		/// Keeps originalRect as the unscaled base that scale() multiplies from.
		/// </summary>
		public PicButton(string bname, int x, int y, int w, int h, Control c)
		{
			// eventButton is set to true only by the positioned constructors. The name-only
			// constructor leaves it false.
			eventButton = true;
			name = bname;
			p = new Point(x, y);
			width = w;
			height = h;
			rect = new Rectangle(x, y, w, h);
			originalRect = new Rectangle(x, y, w, h);
			initializePBImages(c);
		}

		/// <summary>
		/// Builds a button with only a name. rect, originalRect and all images stay empty or null
		/// until other calls fill them.
		/// </summary>
		public PicButton(string bname)
		{
			name = bname;
		}

		public PicButton(string skinDir, string bname, int x, int y, int w, int h, int eventCode, FormSkin fs)
		{
			// name is needed before images load, because both initializePBImages and the http
			// check read it.
			name = bname;

			// For http names a red 100x100 placeholder is drawn; the real image is fetched only
			// when loadhttpimages is set.
			if (bname.IndexOf("http://") == -1)
			{
				initializePBImages(fs.control);
			}
			else
			{
				up = new Bitmap(100, 100);
				Graphics g2 = Graphics.FromImage(up);
				SolidBrush sb = new SolidBrush(Color.Red);
				g2.FillRectangle(sb, new Rectangle(0, 0, 100,100));
				g2.Dispose();
				// The three states share one bitmap.
				down = up;
				enter = up;
			}

			eventButton = true;
			eventcode = eventCode;
			name = bname;
			p = new Point(x, y);
			width = w;
			height = h;
			rect = new Rectangle(x, y, w, h);
			originalRect = new Rectangle(x, y, w, h);

			// When http loading is enabled, the fetch is attempted at once, and a failed fetch
			// leaves a red placeholder.
			if (fs.control.xlobbyobj.loadhttpimages)
			{
				initializeHttpImages(fs.form);
			}
		}
		public System.Windows.Forms.WebBrowser axWebBrowser1 = null;
		
		/// <summary>
		/// Only buttons already typed "webbrowser" get a browser control, sized and placed like the
		/// button. Without a network connection the browser is created but not navigated. The
		/// button's own images become one shared blank 100x100 bitmap.
		/// </summary>
		public void loadHttpBrowser(GdiForm form)
		{
			string tmpname = name;
			if (type == "webbrowser")
			{
				axWebBrowser1 = new System.Windows.Forms.WebBrowser();
				axWebBrowser1.Width = width;
				axWebBrowser1.Height = height;
				axWebBrowser1.Location = p;
				axWebBrowser1.NewWindow += new CancelEventHandler(axWebBrowser1_NewWindow);
                axWebBrowser1.ScriptErrorsSuppressed = true;
                if (form.control.ConnectedToNet())
					axWebBrowser1.Navigate(tmpname);
				up = new Bitmap(100,100);
				down = up;
				enter = up;
			}
		}

        /// <summary>
        /// Cancels pop-up windows so pages stay inside the embedded browser.
        /// </summary>
        void axWebBrowser1_NewWindow(object sender, CancelEventArgs e)
        {
            // Cancelling the event stops the browser from opening any new window.
            e.Cancel = true;
        }

		public void initializeHttpImages(GdiForm form)
		{
			// Webbrowser buttons are skipped, so their embedded browser is not replaced by a
			// fetched image.
			string tmpname = name;
			if ((tmpname.IndexOf("http://") != -1) && (type!="webbrowser"))
			{
				// Images are swapped under DrawImageKey so drawImage never paints a disposed
				// bitmap mid-reload.
				Monitor.Enter(form.control.DrawImageKey);
				
				// The old images are disposed before the fetch starts. Failure therefore never
				// brings them back; a red placeholder takes their place.
				if (up != null)
					up.Dispose();
				if (down != null)
					down.Dispose();
				if (enter != null)
					enter.Dispose();
 
				try
				{
					if (form.control.ConnectedToNet())
					{
						HttpWebRequest request = (HttpWebRequest)WebRequest.Create(tmpname);
						request.KeepAlive = false;
						// A 1 s timeout; a slow or failed fetch lands in the catch and leaves a
						// red placeholder.
						request.Timeout = 1000;
						HttpWebResponse response = (HttpWebResponse)request.GetResponse();
						// Whatever the server returns must decode as an image. Anything else
						// throws and ends in the catch below.
						up = Image.FromStream(response.GetResponseStream());
						http=true;
					}
					else
					{
						up = new Bitmap(100, 100);
						Graphics g2 = Graphics.FromImage(up);
						SolidBrush sb = new SolidBrush(Color.Red);
						g2.FillRectangle(sb, new Rectangle(0, 0, 100,100));
						g2.Dispose();
					}
				}
				catch (Exception e)
				{
					up = new Bitmap(100, 100);
					Graphics g2 = Graphics.FromImage(up);
					SolidBrush sb = new SolidBrush(Color.Red);
					g2.FillRectangle(sb, new Rectangle(0, 0, 100,100));
					g2.Dispose();
				}

				down = up;
				enter = up;
				Monitor.Exit(form.control.DrawImageKey);
			}
		}

		public void initializeHttpFirstTime(GdiForm form)
		{
			string tmpname = name;
			if ((tmpname.IndexOf("http://") != -1))
			{
				try
				{
					// First tries to read the URL as an image. On failure the button becomes an
					// embedded browser outside client mode, or keeps a blank image in client mode.
					WebClient wc = new WebClient();

                    // If the stream is not an image, the catch falls back to embedding a browser,
                    // except in client mode.
                    up = Image.FromStream(wc.OpenRead(tmpname));
					// Multi-frame images such as animated GIFs set animated, which other code can
					// use to drive frame updates.
					if (ImageAnimator.CanAnimate(up))
						animated = true;
				}
				catch (Exception e)
				{
					try
					{
						if (!form.control.clientmode)
						{
							axWebBrowser1 = new System.Windows.Forms.WebBrowser();
							axWebBrowser1.Width = width;
							axWebBrowser1.Height = height;
							axWebBrowser1.Location = p;
							axWebBrowser1.Navigate(tmpname);
                            axWebBrowser1.ScriptErrorsSuppressed = true;
                            axWebBrowser1.NewWindow += new CancelEventHandler(axWebBrowser1_NewWindow);
                            axWebBrowser1.ScriptErrorsSuppressed = true;
							up = new Bitmap(100,100);
							down = up;
							enter = up;
							type = "webbrowser";
						}
						else
						{
							up = new Bitmap(100, 100);
							down = up;
							enter = up;
						}
					}
					catch (Exception e2)
					{
						up = new Bitmap(100, 100);
						Graphics g2 = Graphics.FromImage(up);
						SolidBrush sb = new SolidBrush(Color.Red);
						g2.FillRectangle(sb, new Rectangle(0, 0, 100,100));
						g2.Dispose();
						// type is cleared so a failed browser is not treated as a webbrowser
						// button.
						type = "";
					}
				}

				// Repeated after every branch so all three states always point to the same image.
				down = up;
				enter = up;
			}
		}

		/// <summary>
		/// Only p and rect move. originalRect is unchanged, so the next scale or ReScale puts the
		/// button back to its scaled base position.
		/// </summary>
		public void setnewpoint(int x, int y)
		{
			p.X = x;
			p.Y = y;
			Rectangle tmprect = new Rectangle(x, y, rect.Width, rect.Height);
			rect = tmprect;
		}

        /// <summary>
        /// Returns the area to repaint, grown to include any shown helper buttons and their
        /// outline, or Rectangle.Empty for shapes.
        /// </summary>
        public Rectangle enterPicButton(GdiForm gdiForm, bool invalidate, bool execute)
		{
            // The repaint area starts as the button and grows to the union with every helper
            // button shown, each widened by its font outline size when one is set.
            Rectangle mybigrect = rect;
			//avoid recursion
			string currentstatus = getStatus();
			// The earlier status is saved before switching to enter. The enter event then runs
			// only when the pointer was not already in, so repeated enter calls do not rerun it.
			setStatus("enter");


			if (showhidebuttons != "")
			{
				string[] showbutarr = showhidebuttons.Split(':');
				for (int i = 0; i < showbutarr.Length; i++)
				{
					string name = showbutarr[i];
					// Buttons named "pop-" are shown only while popup help is on; a blanked name
					// finds no button.
					if (name.StartsWith("pop-"))
					{
						if (!gdiForm.control.xlobbyobj.popuphelp)
							name = "";
					}
					PicButton pb = gdiForm.getPicButtonById(name);
					if (pb != null)
					{
						pb.hidden = false;
                        Rectangle rabedone = pb.rect;
                        if (pb.font != null)
                        {
                            if (pb.font.backgroundOutlineSize != 0)
                            {
                                rabedone = new Rectangle(pb.rect.Location, pb.rect.Size);
                                rabedone.Inflate(pb.font.backgroundOutlineSize, pb.font.backgroundOutlineSize);
                            }
                        }
						mybigrect = Rectangle.Union(mybigrect, rabedone);
					}
				}
			}

			if ((eventHolderEnter != null) && (execute != false) && (currentstatus != "enter"))
			{
				// With a client state the event runs with the control alone. Without one it also
				// passes true.
				if (gdiForm.control.clientState != null)
					eventHolderEnter.Run(gdiForm.control);
				else
					eventHolderEnter.Run(gdiForm.control,true);
			}

			// The invalidation here uses the rectangle before the category padding is added below.
			// Only the returned value includes that padding.
			if (invalidate)
				gdiForm.Invalidate(mybigrect);

			if (type == "category")
			{
				if (this.category != null)
				{
                    this.category.SetGroupRectangle();
					gdiForm.lastInputButton = this;
					if (this.category.rectpad > 0)
					{
						// The category's padding is added twice on each side to cover its
						// highlight border.
						mybigrect.Inflate(2 * this.category.rectpad, 2 * this.category.rectpad);
					}
				}
			}
            else if (type == "epg")
            {
                if (this.epg != null)
                    this.epg.Selected();
            }

            if (this.sound != null)
            {
                if (gdiForm.control.xlobbyobj.playButtonSounds)
                    this.sound.PlayEnterSound(gdiForm.control);
            }

            if (IsInputButton())
            {
                gdiForm.lastInputButton = this;
                
            }
            // lastRealInputButton is set only for input buttons outside a category.
            if (IsInputButton() && this.category==null)
                gdiForm.lastRealInputButton = this;
            bool tmpinval = InvalidateShape(gdiForm.control);
            if (!tmpinval)
                mybigrect = Rectangle.Empty;
            return mybigrect;
		}

        public Rectangle enterPicButton(GdiForm gdiForm, bool invalidate)
		{
            return enterPicButton(gdiForm, invalidate, true);
		}

        /// <summary>
        /// Input buttons are "category&gt;…&gt;input" texts or texts starting with
        /// "button&gt;input". The check is case-sensitive.
        /// </summary>
        public bool IsInputButton()
        {
            bool res = false;
                if (text.StartsWith("category>") && text.EndsWith(">input"))
                    res = true;
                else if (text.StartsWith("button>input"))
                    res = true;
            return res;
        }

		public Rectangle exitPicButton(GdiForm gdiForm, bool realinvalidate)
		{
			// invalidate is never false, so the returned area always includes the button's own
			// rect.
			bool invalidate = true;

			// Switch buttons go back to their real up or down state on exit; every other button
			// goes to up.
			if (!IsSwitch())
				setStatus("up");
			else
			{
				if (getRealStatus() == "up")
					setStatus("up");
				else
					setStatus("down");
			}
			Rectangle bigRect = Rectangle.Empty;
			if (showhidebuttons != "")
			{
				string[] showbutarr = showhidebuttons.Split(':');
				for (int i = 0; i < showbutarr.Length; i++)
				{
					// The same "pop-" rule as on enter applies, so helper buttons hidden on exit
					// match the ones shown on enter when popup help has not changed in between.
					string name = showbutarr[i];
					if (name.StartsWith("pop-"))
					{
						if (!gdiForm.control.xlobbyobj.popuphelp)
							name = "";
					}
					PicButton pb = gdiForm.getPicButtonById(name);
					if (pb != null)
					{
						pb.hidden = true;
                        Rectangle rabedone = pb.rect;
                        if (pb.font != null)
                        {
                            if (pb.font.backgroundOutlineSize != 0)
                            {
                                rabedone = new Rectangle(pb.rect.Location, pb.rect.Size);
                                rabedone.Inflate(pb.font.backgroundOutlineSize, pb.font.backgroundOutlineSize);
                            }
                        }
                        if (bigRect == Rectangle.Empty)
                            bigRect = rabedone;
                        else
                            bigRect = Rectangle.Union(bigRect, rabedone);
					}
				}
			}
			
			if (invalidate)
			{
				if (bigRect == Rectangle.Empty)
					bigRect = rect;
				else
					bigRect = Rectangle.Union(bigRect, rect);
			}

			// Unlike the enter event, the exit event runs on every call regardless of the previous
			// status.
			if (eventHolderExit != null)
			{
				if (gdiForm.control.clientState != null)
				{
					eventHolderExit.Run(gdiForm.control);
				}
				else
				{
					eventHolderExit.Run(gdiForm.control,true);
				}
			}

			// Nothing is repainted here unless realinvalidate is true. The caller still gets the
			// rectangle to invalidate itself.
			if ((bigRect != Rectangle.Empty) &&(realinvalidate))
				gdiForm.Invalidate(bigRect);
			if (type == "category")
			{
				if (this.category != null)
				{
                    // The group rectangle is kept as the exit rectangle so the old highlight can
                    // still be cleared.
                    this.category.groupRectangleExit = this.category.groupRectangle;
                    this.category.groupRectangle = null;
					if (this.category.rectpad > 0)
					{
						bigRect.Inflate(2 * this.category.rectpad, 2 * this.category.rectpad);
					}
				}
			}

			bool tmpinval = InvalidateShape(gdiForm.control);
			if (!tmpinval)
				bigRect = Rectangle.Empty;

			return bigRect;
		}

        /// <summary>
        /// Returns false for buttons whose name is a shape. Enter and exit then return
        /// Rectangle.Empty so no repaint is asked for.
        /// </summary>
        public bool InvalidateShape(Control control)
        {
            bool res = true;
            if (control.IsShape(this.name))
            {
                res = false;
            }
            return res;
        }

		/// <summary>
		/// "WAIT:n" blocks the calling thread for n seconds and returns false; any other command,
		/// or a bad number, returns true at once.
		/// </summary>
		public bool WaitForMe(string command)
		{
			bool executed = true;
			if (command.ToUpper().StartsWith("WAIT:"))
			{
				// The match ignores case, so "wait:3" works and sleeps for 3000 ms. A negative
				// count makes Thread.Sleep throw, which is caught, so true is returned.
				command = command.ToUpper().Replace("WAIT:", "");
				try
				{
					int sec = Int32.Parse(command);
					sec = sec * 1000;
					Thread.Sleep(sec);
					executed = false;
				}
				catch (Exception e)
				{
				}
			}
			return executed;
		}

        /// <summary>
        /// Buttons are the same when name, the three event holders (compared by reference) and rect
        /// (compared by value) all match. id, text and images are not compared.
        /// </summary>
        public bool IsTheSame(PicButton pb)
        {
            bool res = true;
            if (this.name != pb.name)
                res = false;
            else if (this.eventHolder != pb.eventHolder)
                res = false;
            else if (this.eventHolderEnter != pb.eventHolderEnter)
                res = false;
            else if (this.eventHolderExit != pb.eventHolderExit)
                res = false;
            else if (!this.rect.Equals(pb.rect))
                res = false;
            return res;
        }

		public void execute(GdiForm gdiForm)
		{
			// Category and EPG buttons first run their own selection, and then the normal event
			// and command path below also runs for them.
			if (type=="category")
			{
				Category ct = this.category;
				if (ct != null)
				{
						ct.ExecuteCurrentSelection(gdiForm.control);
					gdiForm.Invalidate();
					gdiForm.control.invalCatAt = System.DateTime.MinValue;
				}
			}
            else if (type=="epg")
            {
                if (this.epg != null)
                {
                    this.epg.EnterTrigger();
                    gdiForm.Invalidate();
                }
            }
            // Ids starting with "client" are not executed when in client mode.
            if ((!id.StartsWith("client")) || (!gdiForm.control.clientmode))
            {
                if (gdiForm.control.clientState != null)
                {
                    if (eventHolder != null)
                        eventHolder.Run(gdiForm.control);
                }
                else
                {
                    if (eventHolder != null)
                        eventHolder.Run(gdiForm.control, true);
                }
                gdiForm.executeCommand(id, this);				
			}

			//Click on visible button sets invisible buttons
			if (showhidebuttons != "")
			{
				// Unlike enter and exit, no "pop-" filtering is done, so every listed helper is
				// hidden whatever the popup help setting.
				string[] showbutarr = showhidebuttons.Split(':');
				for (int i = 0; i < showbutarr.Length; i++)
				{
					string name = showbutarr[i];
					PicButton pb = gdiForm.getPicButtonById(name);
					if (pb != null)
						pb.hidden = true;
				}
			}
		}

        public bool IsGotoFormEvent()
        {
            bool res = false;
            return res;
        }

		/// <summary>
		/// Characters are added one at a time until the prefix names an existing file; the rest
		/// becomes the trimmed arguments. If no prefix exists, the whole command is returned as the
		/// filename.
		/// </summary>
		public static string[] getFilenameAndArguments(string command)
		{
			// The first existing prefix wins. If "player.exe" exists and the command is
			// "player.exe /min", the filename stops at "player.exe" and the arguments are "/min".
			// If a shorter prefix such as "play" also named a file, the split would happen there.
			string[] gabage = new string[2];
			command = command.Trim();
			char[] carr = command.ToCharArray();
			string filename = "";
			string arguments = "";
			bool fileok = false;
			for (int i = 0; i < carr.Length; i++)
			{
				string s = new string(carr[i], 1);
				if (!fileok)
				{
					filename += s;
					if (File.Exists(filename))
						fileok = true;
				}
				else
				{
					arguments += s;
				}
			}
			gabage[0] = filename;
			arguments = arguments.Trim();
			gabage[1] = arguments;
			return gabage;
		}

		public void ReScale(Control control)
		{
			// Reapplies the last scale factors. Before the first scale call both are 0, and
			// nothing happens.
			if ((lastscaleWidth != 0) && (lastscaleHeight != 0))
				scale(lastscaleWidth, lastscaleHeight, control);
		}


		/// <summary>
		/// The unscaled position and size. Only the constructors, newWidthHeight and newXY change
		/// it; scale and setnewpoint leave it as it is.
		/// </summary>
		private Rectangle originalRect;
		/// <summary>
		/// Always scales from originalRect, so repeated calls do not compound; with keepaspectratio
		/// the smaller factor is used on both axes, for example factors 1.5 and 1.2 give a 100x40
		/// button size 120x48.
		/// </summary>
		public void scale(double widthPerc, double heightPerc, Control control)
		{
			// The position always uses each axis's own factor, even when keepaspectratio makes the
			// size use a single factor.
			p.X = (int)(originalRect.X * widthPerc);
			p.Y = (int)(originalRect.Y * heightPerc);
			lastscaleWidth = widthPerc;
			lastscaleHeight = heightPerc;
			if (!keepaspectratio)
			{
				width = (int)(originalRect.Width * widthPerc);
				height = (int)(originalRect.Height * heightPerc);
				rect = new Rectangle(p.X, p.Y, width, height);
			}
			else
			{

				// Equal factors take the else branch, which gives the same result. Text offsets
				// are rescaled from the font's original offsets only on these aspect-keeping
				// paths.
				if (heightPerc < widthPerc)
				{
					width = (int)(originalRect.Width * heightPerc);
					height = (int)(originalRect.Height * heightPerc);

					if (font != null)
					{
						font.NewOffsets((int)(font.originalTextOffsetX * heightPerc), (int)(font.originalTextOffsetY * heightPerc));
					}

					rect = new Rectangle(p.X, p.Y, width, height);
				}
				else
				{

					width = (int)(originalRect.Width * widthPerc);
					height = (int)(originalRect.Height * widthPerc);

					if (font != null)
					{
						font.NewOffsets((int)(font.originalTextOffsetX * widthPerc), (int)(font.originalTextOffsetY * widthPerc));
					}

					rect = new Rectangle(p.X, p.Y, width, height);
				}

			}
		}

		/// <summary>
		/// Updates originalRect too, so the new size becomes the base for later scaling.
		/// </summary>
		public void newWidthHeight(int width, int height)
		{
			// An embedded browser is resized too, and a bound category resets its drawing so its
			// layout follows the new size.
			this.width = width;
			this.height = height;
			rect.Width = width;
			rect.Height = height;
			originalRect.Width = width;
			originalRect.Height = height;

			if (axWebBrowser1 != null)
			{
				axWebBrowser1.Width = width;
				axWebBrowser1.Height = height;                
			}
			if (this.category != null)
				this.category.ResetDrawing();
		}

		public void newXY(int x, int y)
		{
			// A bound category resets its state and rebuilds its group and exit rectangles,
			// because these depend on the button's position.
			p.X = x;
			p.Y = y;
			rect.X = x;
			rect.Y = y;
			originalRect.X = x;
			originalRect.Y = y;
			if (axWebBrowser1 != null)
			{

				axWebBrowser1.Location = new Point(x, y);
			}
			if (this.category != null)
			{
				this.category.ResetState();
				this.category.SetGroupRectangle();
				this.category.SetExitRectangle();
			}
		}

		/// <summary>
		/// Throws when up is null.
		/// </summary>
		public void resetImageSize()
		{
			// Sets the button to the up image's pixel size, which also becomes the new unscaled
			// base.
			newWidthHeight(up.Width, up.Height);
		}

		/// <summary>
		/// Each image is disposed and set to null. A later ImageDownNull returns true, and drawing
		/// gets nothing from getImage until images are loaded again.
		/// </summary>
		public void unloadImages()
		{
			if (up != null)
			{
				up.Dispose();
				up = null;
			}
			if (down != null)
			{
				down.Dispose();
				down = null;
			}
			if (enter != null)
			{
				enter.Dispose();
				enter = null;
			}
		}

		public void initializePBImagesReload(Control c)
		{
			if (up != null)
			{
				up.Dispose();
				up = null;
			}
			if (down != null)
			{
				down.Dispose();
				down = null;
			}
			if (enter != null)
			{
				enter.Dispose();
				enter = null;
			}					
            // The current images are disposed first, so the fresh load from the shared image set
            // for name replaces them completely.
            initializePBImages(c);
		}

		public void initializePBImages(Control c)
		{
            // The button registers itself with the shared image set; the images belong to that
            // set.
            PicButtonImages pbi = c.getPicButtonImages(name);
            if (pbi != null)
            {
                pbi.buttons.Add(this);
                up = pbi.getImage("up");                
                down = pbi.getImage("down");                
                enter = pbi.getImage("enter");
                this.animated = pbi.animated;
                
            }
			// imagesLoaded is true by default and is set back to false only when no up image
			// exists. A set that supplies up but not down still counts as loaded, and
			// ImageDownNull reports that case.
			imagesLoaded = true;
			// With no image a yellow 100x100 placeholder is used, or a 1x1 bitmap for shapes, and
			// imagesLoaded is reset to false.
			if (up == null)
			{
				if (!c.IsShape(name))
				{
					SolidBrush sb = new SolidBrush(Color.Yellow);
					up = new Bitmap(100, 100);
					Graphics g2 = Graphics.FromImage(up);
					g2.FillRectangle(sb, new Rectangle(0, 0, 100,100));
					g2.Dispose();
				}
				else
				{
					up = new Bitmap(1, 1);
				}
				down = up;
				enter = up;
				imagesLoaded = false;
			}
		}

		public delegate System.Windows.Forms.WebBrowser myDelegateBrowser();
	}
}
