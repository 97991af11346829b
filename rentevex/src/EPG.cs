/*
 * Draws and navigates a scrolling TV program grid for one channel listing: a header row of
 * half-hour time slots, then one row per visible channel with each program drawn as a rectangle
 * sized by its duration. Keyboard commands, mouse movement and a background thread all change the
 * same state: selected channel index, selected program index, first visible row (drawFrom) and the
 * guide time window. Each change ends in changeGuideStartStop, which snaps the window to a half
 * hour and refreshes the current listing of every visible channel. DrawChannels rebuilds the mouse
 * hit areas and selectedRectangle on every paint, and MouseMoved and MoveGroupSelection rely on
 * them to pick programs and choose what to invalidate.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using XPluginSDK;

namespace rentevex
{
    public class EPG : XEPG
    {
        /// <summary>
        /// Background thread running WatchTime. SetListing aborts and replaces it, and
        /// deleteUpdater aborts it.
        /// </summary>
        private Thread updater;
        /// <summary>
        /// Skin images, left null until the first DrawChannels call loads them through
        /// loadStyleImages.
        /// </summary>
        private Image channelBackground = null, programBackground = null, programPlaying = null, corner = null, programSelected = null, timeBackground = null;
        private Control control;
        /// <summary>
        /// Set to true by MoveGroupSelection when an up or down move arrives while selectionmode is
        /// off; nothing in this class sets it back to false.
        /// </summary>
        public bool moveOut = false;
        private Color timecolor, channelcolor;
        private PicButton picButton;

        /// <summary>
        /// While false, MoveGroupSelection ignores up and down instead of moving the channel
        /// selection. EnterTrigger toggles it and Selected turns it on.
        /// </summary>
        public bool selectionmode = false;
        /// <summary>
        /// Icon of the channel at currentTvChannel, copied by setCurrentChannelIcon and drawn by
        /// DrawProgramIcon.
        /// </summary>
        public Image currentChannelIcon = null;
        private Image leftarrow = null, rightarrow = null;
        /// <summary>
        /// now is rewritten by the updater thread every loop and read by the other methods. After
        /// changeGuideStartStop, guideStartTime sits on :00 or :30 and guideStopTime is
        /// hoursPerScreen hours later.
        /// </summary>
        private DateTime now = DateTime.Now, guideStartTime = DateTime.Now, guideStopTime = DateTime.Now;
        /// <summary>
        /// currentProgram indexes the selected channel's currentListing, with -1 meaning no
        /// program. currentTvChannel indexes channelListing.channels. drawFrom is the channel index
        /// of the top visible row and wraps modulo the channel count. channelWidth stays 0 until
        /// the first draw.
        /// </summary>
        int currentProgram = -1, currentTvChannel = 0, drawFrom = 0, channelWidth = 0, hoursPerScreen = 2, channelsPerScreen = 5;
        public ChannelListing channelListing = null;
        /// <summary>
        /// MouseArea hit rectangles named "channelIndex:programIndex". DrawChannels clears and
        /// refills the list on every call, and SetProgram parses the names back.
        /// </summary>
        private ArrayList enterAreas = new ArrayList();
        /// <summary>
        /// Screen rectangles of the selected program block and the selected channel cell from the
        /// most recent DrawChannels call.
        /// </summary>
        private Rectangle selectedRectangle = Rectangle.Empty, selectedChannel = Rectangle.Empty;
        public string name = "", timeformat = "hh:mm tt";

        /// <summary>
        /// Looks up the listing named after the button. The guide window is snapped to the current
        /// time only when a listing is found, but the updater thread is started either way.
        /// </summary>
        public EPG(Control c, PicButton pb, GdiForm gdiForm)
        {
            name = pb.name;
            picButton = pb;
            channelListing = c.getChannelListingByName(pb.name);
            control = c;

            if (channelListing != null)
            {
                setCurrentChannelIcon();
                changeGuideStartStop(now);
            }
            startUpdater();
        }

        /// <summary>
        /// Zero or negative values are ignored. The window is re-snapped so guideStopTime reflects
        /// the new width; for example, hours = 3 at 14:40 gives 14:30 to 17:30.
        /// </summary>
        public void SetHours(int hours)
        {
            if (hours > 0)
            {
                hoursPerScreen = hours;

                if (channelListing != null)
                {
                    setCurrentChannelIcon();
                    changeGuideStartStop(now);
                }
            }
        }

        /// <summary>
        /// Zero or negative values are ignored. The count sets how many rows DrawChannels lays out
        /// and how many channels changeGuideStartStop refreshes.
        /// </summary>
        public void SetChannels(int numofchannels)
        {
            if (numofchannels > 0)
            {
                channelsPerScreen = numofchannels;
                if (channelListing != null)
                {
                    setCurrentChannelIcon();
                    changeGuideStartStop(now);
                }
            }
        }

        public void SetTimeFormat(string format)
        {
            timeformat = format;
        }

        /// <summary>
        /// Colors are converted to and from hex text through Menu's helpers.
        /// </summary>
        public string GetTimeColorHex()
        {
            return Menu.ColorToHex(timecolor);
        }

        public string GetChannelColorHex()
        {
            return Menu.ColorToHex(channelcolor);
        }

        /// <summary>
        /// Numbers are returned as strings by concatenating with an empty string.
        /// </summary>
        public string GetNumChannels()
        {
            return "" + channelsPerScreen;
        }

        public string GetNumHours()
        {
            return "" + hoursPerScreen;
        }

        public string GetTimeFormat()
        {
            return timeformat;
        }

        /// <summary>
        /// Looks the listing up again by the button's name and swaps it in only when it is a
        /// different, non-null instance. The cached selection rectangles are cleared so stale
        /// screen areas are not reused for invalidation.
        /// </summary>
        public void ReloadListing()
        {
            ChannelListing oldListing = channelListing;
            ChannelListing newListing = control.getChannelListingByName(picButton.name);

            if (oldListing != newListing && newListing != null)
            {
                SetListing(newListing);
                selectedRectangle = Rectangle.Empty;
                selectedChannel = Rectangle.Empty;
            }
        }

        /// <summary>
        /// Under control.paintKey, aborts the running updater, resets navigation to the first
        /// channel with no program and the top row, re-snaps the window to now, then starts a new
        /// updater. A null listing changes nothing, although the lock is still taken and released.
        /// </summary>
        public void SetListing(ChannelListing listing)
        {
            System.Threading.Monitor.Enter(control.paintKey); 

            if (listing != null)
            {
                if (updater != null)
                {
                    updater.Abort();
                    updater = null;
                }

                // The button's name is renamed to the new listing so a later ReloadListing finds
                // this listing again.
                picButton.name = listing.name;
                channelListing = listing;
                currentProgram = -1;
                currentTvChannel = 0;
                drawFrom = 0;
                setCurrentChannelIcon();
                changeGuideStartStop(now);
                startUpdater();
            }

            System.Threading.Monitor.Exit(control.paintKey);
        }
        public string GetName()
        {
            return this.name;
        }

        /// <summary>
        /// Returns null when the channel index is out of range. Assumes channelListing is set,
        /// because it is dereferenced without a check.
        /// </summary>
        public Channel GetCurrentChannel()
        {
            TvChannel channel = null;

            if (currentTvChannel != -1)
            {
                if(currentTvChannel < channelListing.channels.Count){
                 channel = (TvChannel)channelListing.channels[currentTvChannel];
                }
            }

            return channel;
        }

        /// <summary>
        /// Returns null unless both the channel index and the program index point inside their
        /// lists.
        /// </summary>
        public XPluginSDK.Program GetCurrentProgram()
        {
            XPluginSDK.Program program = null;

            if (currentTvChannel != -1)
            {
                if (currentTvChannel < channelListing.channels.Count)
                {
                    TvChannel channel = (TvChannel)channelListing.channels[currentTvChannel];
                    if (currentProgram != -1)
                    {
                        if (currentProgram < channel.currentListing.Count)
                        {
                            program = (TvProgram)channel.currentListing[currentProgram];
                        }
                    }
                }
            }

            return program;
        }

        /// <summary>
        /// Returns the entry after the selected program in the same channel's current listing, or
        /// null when nothing is selected or the selection is the last entry.
        /// </summary>
        public XPluginSDK.Program GetNextProgram()
        {
            XPluginSDK.Program program = null;

            if (currentTvChannel != -1)
            {
                if (currentTvChannel < channelListing.channels.Count)
                {
                    TvChannel channel = (TvChannel)channelListing.channels[currentTvChannel];
                    if (currentProgram != -1)
                    {
                        if (currentProgram + 1 < channel.currentListing.Count)
                        {
                            program = (TvProgram)channel.currentListing[currentProgram + 1];
                        }
                    }
                }
            }

            return program;
        }

        /// <summary>
        /// Builds a new list, so callers can add or remove entries without changing the listing;
        /// the channel objects themselves are shared.
        /// </summary>
        public ArrayList GetChannels()
        {
            ArrayList channels = new ArrayList();

            if (channelListing != null)
            {
                for (int i = 0; i < channelListing.channels.Count; i++)
                {
                    TvChannel channel = (TvChannel)channelListing.channels[i];
                    channels.Add(channel);
                }
            }

            return channels;
        }

        /// <summary>
        /// Matches ids case-insensitively by upper-casing both sides, and the first match wins. An
        /// unknown id leaves the selection as it was. On a match the program selection is cleared.
        /// </summary>
        public void SetChannel(string id)
        {
            id = id.ToUpper();

            if (channelListing != null)
            {
                for (int i = 0; i < channelListing.channels.Count; i++)
                {
                    TvChannel channel = (TvChannel)channelListing.channels[i];
                    if (channel.id.ToUpper() == id)
                    {
                        currentTvChannel = i;
                        currentProgram = -1;
                        break;
                    }
                }
            }
        }

        public void SetTimeColor(string hex)
        {
            timecolor = Menu.HexToColor(hex);
        }

        public void SetChannelColor(string hex)
        {
            channelcolor = Menu.HexToColor(hex);
        }

        /// <summary>
        /// Parses names of the form "channel:program" written by DrawChannels and returns true only
        /// if either index actually changed. Names that do not split into exactly two parts are
        /// ignored.
        /// </summary>
        public bool SetProgram(MouseArea ma)
        {
            bool changed = false;
            string[] index = ma.name.Split(':');
            if (index.Length == 2)
            {
                if (currentTvChannel != int.Parse(index[0]))
                {
                    currentTvChannel = int.Parse(index[0]);
                    changed = true;
                }

                if (currentProgram != int.Parse(index[1]))
                {
                    currentProgram = int.Parse(index[1]);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Flips selectionmode.
        /// </summary>
        public void EnterTrigger()
        {
            if (selectionmode)
            {
                selectionmode = false;
            }
            else
            {
                selectionmode = true;
            }
        }

        public void Selected()
        {
            selectionmode = true;
        }

        /// <summary>
        /// Adds to the region the rectangle of every skin button whose text starts with "epg&gt;".
        /// </summary>
        private void getEPGInfoRect(FormSkin fs, Region r)
        {
            for (int p = 0; p < fs.buttonPositions.buttons.Count; p++)
            {
                PicButton pb = (PicButton)fs.buttonPositions.buttons[p];
                if (pb.text.StartsWith("epg>"))
                {
                    r.Union(pb.rect);
                }
            }
        }

        /// <summary>
        /// Returns the bounding rectangle of the skin buttons whose text starts with "epg&gt;", or
        /// Rectangle.Empty when none match.
        /// </summary>
        private Rectangle GetInfoRect(FormSkin fs)
        {
            Rectangle r = Rectangle.Empty;

            for (int p = 0; p < fs.buttonPositions.buttons.Count; p++)
            {
                PicButton pb = (PicButton)fs.buttonPositions.buttons[p];
                if (pb.text.StartsWith("epg>"))
                {
                    r = Rectangle.Union(r, pb.rect);
                }
            }

            return r;
        }

        /// <summary>
        /// Uses the first hit area under the pointer that changes the selection, invalidates that
        /// area together with the previously selected rectangle, and stamps control.invalCatAt.
        /// Moves that stay inside the current selection cause no repaint.
        /// </summary>
        public void MouseMoved(Point p, GdiForm gf)
        {
            bool changed = false;
            for (int i = 0; i < enterAreas.Count; i++)
            {
                MouseArea ma = (MouseArea)enterAreas[i];
                if (ma.rect.Contains(p))
                {
                    bool val = SetProgram(ma);
                    if (val == true)
                    {
                        Rectangle inval = Rectangle.Union(selectedRectangle, ma.rect);
                        changed = true;
                        setCurrentChannelIcon();
                        gf.Invalidate(inval);
                        break;
                    }
                }
            }

            if(changed)control.invalCatAt = DateTime.Now;
        }
        
        /// <summary>
        /// Moves the selection in the given direction and returns the area to repaint, or
        /// Rectangle.Empty to mean the whole guide after a scroll or time shift. Right and left
        /// step through programs and shift the window by 30 minutes at the ends. Up and down step
        /// through channels with wraparound, but only in selection mode.
        /// </summary>
        public Rectangle MoveGroupSelection(string direction)
        {
            Rectangle inval = Rectangle.Empty;
            // This local shadows the field. It becomes false when up or down arrives outside
            // selection mode, and that sets the field to true near the end of the method.
            bool moveOut = true;
            // Without a listing, clearing the direction skips every branch, so only the redraw and
            // return steps run.
            if (channelListing == null) direction = "";
            inval = selectedRectangle;
            // The original top row and start time are saved so a scroll or time shift can be
            // detected after the move.
            int save = drawFrom;
            DateTime saveTime = guideStartTime;

            if (direction == "right")
            {
                increaseHalfHour();
            }
            else if (direction == "left")
            {
                TvChannel channel = (TvChannel)channelListing.channels[currentTvChannel];

                if (channel.currentListing.Count > 0)
                {
                    // With no program selected, left picks the last program in the current
                    // listing.
                    if (currentProgram == -1) currentProgram = channel.currentListing.Count - 1;
                    else
                    {
                        if (currentProgram >= 0) currentProgram--;
                        Console.WriteLine("XXX:" + currentProgram);
                        // Stepping back past the first program shifts the window back 30 minutes
                        // and reselects the program that was first, if the refreshed listing still
                        // holds it. The selection therefore stays put while the window moves, and
                        // the next left press reaches the earlier program.
                        if (currentProgram == -1)
                        {
                            TvProgram first = (TvProgram)channel.currentListing[0];
                            guideStartTime = guideStartTime.AddMinutes(-30);
                            changeGuideStartStop(guideStartTime);

                            for (int k = 0; k < channel.currentListing.Count; k++)
                            {
                                TvProgram tvp = (TvProgram)channel.currentListing[k];
                                if (tvp.Equals(first)) currentProgram = k;
                            }
                        }
                    }
                }
                else
                {
                    // A channel with no programs in the window just shifts the window back 30
                    // minutes.
                    currentProgram = -1;
                    guideStartTime = guideStartTime.AddMinutes(-30);
                    changeGuideStartStop(guideStartTime);
                }
            }
            else if (direction == "down")
            {
                if (selectionmode)
                {
                    // In this branch the visible rows wrap past the end of the list. With 10
                    // channels, 5 per screen and drawFrom 7, DF is 12 and the rows are 7,8,9,0,1,
                    // so tempDrawFrom = 12-10-1 = 1. Moving from channel 1 to 2 falls outside both
                    // [7,10) and [0,1], so drawFrom advances to 8.
                    currentTvChannel++;
                    int channelsPerPage = channelsPerScreen;
                    int DF = (drawFrom + channelsPerPage);

                    if ((DF) > channelListing.channels.Count - 1)
                    {
                        if (currentTvChannel >= channelListing.channels.Count) currentTvChannel = currentTvChannel - channelListing.channels.Count;

                        int tempDrawFrom = DF - channelListing.channels.Count - 1;
                        bool inside = false;

                        if(currentTvChannel >= drawFrom && currentTvChannel < channelListing.channels.Count)
                        {
                            inside = true;
                        }
                        else if(currentTvChannel >= 0 && currentTvChannel <= tempDrawFrom)
                        {
                            inside = true;
                        }
                        else inside = false;

                        if(!inside)
                        {
                            drawFrom++;
                            if (drawFrom >= channelListing.channels.Count) drawFrom = drawFrom - channelListing.channels.Count;
                        }        
                    }
                    else
                    {
                        // Here the visible rows do not wrap. The view scrolls one row when the
                        // selection passes the bottom row: with drawFrom 0 and 5 rows, moving from
                        // channel 4 to 5 makes drawFrom 1.
                        if (currentTvChannel >= channelListing.channels.Count) currentTvChannel = currentTvChannel - channelListing.channels.Count;
                        if (currentTvChannel >= channelsPerPage + drawFrom) drawFrom++;
                        if (drawFrom >= channelListing.channels.Count) drawFrom = drawFrom - channelListing.channels.Count;
                    }

                    setCurrentChannelIcon();
                    // The listings of the now-visible rows are refreshed for the unchanged window.
                    changeGuideStartStop(guideStartTime);
                    TvChannel tc = (TvChannel)channelListing.channels[currentTvChannel];
                    // The program index is lowered until it fits the new channel's listing; an
                    // empty listing brings it to -1.
                    if (tc.currentListing != null)
                    {
                        while (currentProgram > tc.currentListing.Count - 1) currentProgram--;
                    }
                }
                else
                {
                    moveOut = false;
                }
            }
            else if (direction == "up")
            {
                if (selectionmode)
                {
                    // Scrolls up one row when the selection is at or above the top row, then wraps
                    // both indexes. With 10 channels, drawFrom 0 and channel 0, both become 9.
                    if (currentTvChannel <= drawFrom) drawFrom--;
                    if (drawFrom < 0) drawFrom = channelListing.channels.Count + drawFrom;
                    currentTvChannel--;
                    if (currentTvChannel < 0) currentTvChannel = channelListing.channels.Count + currentTvChannel;
                    setCurrentChannelIcon();
                    changeGuideStartStop(guideStartTime);
                    // The program index is clamped to the new channel's listing as in the down
                    // branch; the while loop runs on the next line.
                    TvChannel tc = (TvChannel)channelListing.channels[currentTvChannel];
                    while (currentProgram > tc.currentListing.Count - 1) currentProgram--;
                }
                else
                {
                    moveOut = false;
                }
            }

            if (!moveOut) this.moveOut = true;

            //Just last not the best bug fix to refresh selection rectangle
            Bitmap bmp = new Bitmap(1, 1);
            Graphics g = Graphics.FromImage(bmp);
            // Drawing into a throwaway 1x1 bitmap reruns the layout, so selectedRectangle and
            // enterAreas match the new selection before the repaint area is computed.
            DrawChannels(g, picButton);
            g.Dispose();
            bmp.Dispose();
            bmp = null;
            g = null;
            inval = Rectangle.Union(inval, selectedRectangle);
            // After a row scroll or a time shift the whole guide has changed, so Empty is returned
            // instead of the union of the old and new selection rectangles.
            if (drawFrom != save) inval = Rectangle.Empty;
            else if (saveTime != guideStartTime) inval = Rectangle.Empty;

            return inval;
        }

        /// <summary>
        /// Returns to the first channel at the top row with no program selected, and snaps the
        /// window around now.
        /// </summary>
        public void Reset()
        {
                currentProgram = -1;
                currentTvChannel = 0;
                drawFrom = 0;
                setCurrentChannelIcon();
                changeGuideStartStop(now);
        }

        /// <summary>
        /// Drops seconds and rounds down to the half hour, so 14:47:12 with 2 hours per screen
        /// gives 14:30 to 16:30. It then refreshes each visible row's current listing. Indexes wrap
        /// once modulo the channel count, and the range check skips any still out of range, which
        /// happens when there are more than twice as many rows as channels.
        /// </summary>
        public void changeGuideStartStop(DateTime time)
        {
            if (time.Minute < 30)
            {
                guideStartTime = new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
            }
            else
            {
                guideStartTime = new DateTime(time.Year, time.Month, time.Day, time.Hour, 30, 0);
            }

            int diply = this.hoursPerScreen;
            guideStopTime = guideStartTime.AddHours(diply);
            int numChannels = channelsPerScreen;

            if (channelListing != null)
            {
                for (int i = 0; i < numChannels; i++)
                {
                    int index = i + drawFrom;
                    if (index >= channelListing.channels.Count) index = index - channelListing.channels.Count;
                    else if (index < 0) index = index + channelListing.channels.Count;

                    if (index >= 0 && index < channelListing.channels.Count)
                    {
                        TvChannel tc = (TvChannel)channelListing.channels[index];
                        // now is passed along with the window so each channel can work out which
                        // program is currently airing.
                        tc.updateCurrentListing(guideStartTime, guideStopTime, now);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text for one info field of the selected program: rating, channel, title,
        /// description, runtime or runtime:&lt;format&gt;. Returns "" when no program is selected
        /// or the key is unknown. Assumes currentProgram is a valid index into the selected
        /// channel's listing.
        /// </summary>
        public string GetValue(String type)
        {
            string val = "";

            if (currentProgram != -1)
            {
                TvChannel channel = (TvChannel)channelListing.channels[currentTvChannel];
                TvProgram program = (TvProgram)channel.currentListing[currentProgram];

                if (type == "rating")
                {
                    val = program.rating;
                }
                else if (type == "channel")
                {
                    val = channel.channelname;
                }
                else if (type == "title")
                {
                    val = program.title;
                }
                else if (type == "description")
                {
                    // The category is appended after a space only when a description exists; an
                    // empty description yields "" even if a category is set.
                    if (program.desc != "")
                    {
                        string desc = program.desc;
                        if (program.category != null)
                        {
                            desc = desc+" "+program.category;
                        }
                        val = desc;
                    }
                }
                else if (type == "runtime")
                {
                    string runtime = "";
                    // A zero tick count means the start or stop time was never set. With a known
                    // start and unknown stop, the end is shown as question marks.
                    if (program.start.Ticks != 0 && program.stop.Ticks != 0)
                    {
                        runtime = program.start.ToString("dddd MMMM d hh:mm tt") + " - " + program.stop.ToString("hh:mm tt");
                    }
                    else if (program.start.Ticks != 0 && program.stop.Ticks == 0)
                    {
                        runtime = program.start.ToString("dddd MMMM d hh:mm tt") + " - ??????????";
                    }

                    if (runtime != "")
                    {
                        val = runtime;
                    }
                }
                else if (type.StartsWith("runtime:"))
                {
                    // The part after "runtime:" is the DateTime format for both ends, so
                    // "runtime:HH:mm" gives text like "20:00 - 21:30".
                    type = type.Replace("runtime:", "");
                    string runtime = "";
                    if (program.start.Ticks != 0 && program.stop.Ticks != 0)
                    {
                        runtime = program.start.ToString(type) + " - " + program.stop.ToString(type);
                    }
                    else if (program.start.Ticks != 0 && program.stop.Ticks == 0)
                    {
                        runtime = program.start.ToString(type) + " - ??????????";
                    }

                    if (runtime != "")
                    {
                        val = runtime;
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Draws one skin element named by type. "logo" draws the current channel icon, and other
        /// types draw the matching GetValue text when it is not empty. Errors while drawing the
        /// program field are swallowed.
        /// </summary>
        public void Draw(string type, Graphics g, PicButton pb)
        {
            if (currentProgram != -1)
            {
                TvChannel channel =(TvChannel)channelListing.channels[currentTvChannel];
                if (channel.currentListing.Count > currentProgram)
                {
                    try
                    {
                        TvProgram program = (TvProgram)channel.currentListing[currentProgram];
                        if (type == "logo")
                        {
                            DrawProgramIcon(g,pb.rect);        
                        }
                        else
                        {
                            string content = this.GetValue(type);
                            if (content != "") control.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, content, pb);
                        }
                    }
                    catch (Exception ex)
                    {
                 
                    }
                }
            }

            // For "time>" the rest of the type is a DateTime format applied to the window start,
            // so "time>dddd" shows the weekday. The text is also stored on the button. An invalid
            // format leaves the text empty instead of throwing.
            if (type.StartsWith("time>"))
            {
                string txt = "";
                try
                {
                    txt = guideStartTime.ToString(type.Replace("time>", ""));
                    if (pb != null)
                    {
                        pb.SetActualText(txt);
                    }
                }
                catch (Exception ex) { }

                control.gdiDraw.DrawStringShadowMaxWidthMuliLine(g, txt, pb);
            }
        }

        /// <summary>
        /// Loads the "up" state of each guide skin image by file name. DrawChannels calls it once,
        /// on its first run.
        /// </summary>
        public void loadStyleImages()
        {
            leftarrow = control.getSkinButton("xepg-left-arrow.png", "up");
            rightarrow = control.getSkinButton("xepg-right-arrow.png", "up");
            programBackground = control.getSkinButton("xepg-program.png", "up");
            programPlaying = control.getSkinButton("xepg-program-playing.png", "up");
            programSelected = control.getSkinButton("xepg-program-selected.png", "up");
            channelBackground = control.getSkinButton("xepg-channel.png", "up");
            timeBackground = control.getSkinButton("xepg-time.png", "up");
            corner = control.getSkinButton("xepg-corner.png", "up");
        }

        /// <summary>
        /// Lays out and paints the whole grid into the button's rectangle, recording
        /// selectedChannel, selectedRectangle and a hit area for every program block. Does nothing
        /// without a listing.
        /// </summary>
        public void DrawChannels(Graphics g, PicButton ptemp)
        {
            if (channelListing != null)
            {
                enterAreas.Clear();
                // Padding is a quarter of a text line's height, and the header is one line plus
                // two paddings. With a 20-pixel line, padding is 5 and the header is 30.
                int charHeight = (int)g.MeasureString("P", ptemp.font.GetThemeFont()).Height;
                int padding = charHeight / 4;
                int timePadding = padding;
                int channelNameWidth = (int)g.MeasureString(channelListing.maxChannelLength, ptemp.font.GetThemeFont()).Width;
                int temp = channelNameWidth;
                int channelTimeBlockHeight = charHeight + (padding * 2);
                int numHorTimeSlots = hoursPerScreen * 2;
                // Row height is the space left below the header divided among the rows; a
                // 420-pixel button with 5 rows gives (420-30)/5 = 78.
                int channelTimeBlocksHeight = (ptemp.rect.Height - channelTimeBlockHeight) / channelsPerScreen;
                int channelIconStart = channelNameWidth + (timePadding * 2);
                // The channel column holds the widest name, three paddings and a square icon as
                // tall as the row minus two paddings. A 100-pixel name with padding 5 and rows of
                // 78 gives 100+15+68 = 183, with the icon starting at 110.
                channelNameWidth = channelNameWidth + (timePadding * 3) + (channelTimeBlocksHeight - (timePadding * 2));
                // channelWidth acts as a first-draw flag so the skin images are loaded only once.
                if (channelWidth == 0)
                {
                    channelWidth = channelNameWidth;
                    loadStyleImages();
                }

                int progWidth = ptemp.rect.Width - channelNameWidth;
                int timeSlotWidth = progWidth / (numHorTimeSlots);
                // The program area is cut to a whole number of half-hour slots: 800-183 = 617
                // pixels across 4 slots gives 154-pixel slots and a 616-pixel area.
                progWidth = timeSlotWidth * (numHorTimeSlots);
                Point p = new Point(0, 0);
                p.Offset(ptemp.p.X, ptemp.p.Y);
                string text = "";
                SolidBrush sb = new SolidBrush(ptemp.font.GetThemeFontColor());
                g.DrawImage(corner, new Rectangle(p.X, p.Y, channelNameWidth, channelTimeBlockHeight));
                p.Offset(channelNameWidth, 0);

                string max = " 00:00 PM ";
                float size = ptemp.font.GetThemeFont().Size;
                Font newFont = new Font(ptemp.font.GetThemeFont().FontFamily, size, GraphicsUnit.Pixel);
                // The font size drops one pixel at a time until the sample time text fits within
                // one slot width.
                while (g.MeasureString(max, newFont).Width > timeSlotWidth)
                {
                    size--;
                    newFont = new Font(ptemp.font.GetThemeFont().FontFamily, size, GraphicsUnit.Pixel);
                }

                // Header cells, one per half hour, are labeled with the window start plus 30
                // minutes per slot in timeformat. An invalid format leaves a label blank.
                for (int i = 0; i < numHorTimeSlots; i++)
                {
                    g.DrawImage(timeBackground, new Rectangle(p.X, p.Y, timeSlotWidth, channelTimeBlockHeight));
                    text = "";
                    try
                    {
                        text = guideStartTime.AddMinutes(i * 30).ToString(timeformat);
                    }
                    catch (Exception ex) { }

                    GdiDraw.DrawStringShadowMaxWidthMuliLine(g, text, timeSlotWidth, channelTimeBlockHeight, p, timecolor, ptemp);
                    p.Offset(timeSlotWidth, 0);
                }

                p = new Point(0, 0);
                p.Offset(ptemp.p.X, ptemp.p.Y);
                // Assumes currentTvChannel is in range. The selected program is looked up only
                // when its index fits the channel's listing.
                TvChannel selectionChannel = (TvChannel)channelListing.channels[currentTvChannel];

                TvProgram selection = null;
                if (currentProgram != -1)
                {
                    if (selectionChannel.currentListing.Count > currentProgram)
                    {
                        selection = (TvProgram)selectionChannel.currentListing[currentProgram];
                    }
                }

                // The arrow images are squares half the inner row height.
                int logoWidth = (channelTimeBlocksHeight - (timePadding * 2)) / 2;
                int logoHeight = (channelTimeBlocksHeight - (timePadding * 2)) / 2;
                int logoLeft = timePadding;

                for (int i = 0; i < channelsPerScreen; i++)
                {
                    // The first row starts below the header; each later row is one row height
                    // further down.
                    if (i == 0) p.Offset(0, channelTimeBlockHeight);
                    else p.Offset(0, channelTimeBlocksHeight);

                    int index = i + drawFrom;
                    if (index >= channelListing.channels.Count) index = index - channelListing.channels.Count;
                    else if (index < 0) index = index + channelListing.channels.Count;
                    // When there are fewer channels than rows, drawing stops after the last
                    // channel, so each channel appears once; 3 channels with 5 rows draws 3 rows.
                    if (!(index < (channelListing.channels.Count))) break;
                    if ((channelsPerScreen) > channelListing.channels.Count && !(i < channelListing.channels.Count)) break;
                    TvChannel channel = (TvChannel)channelListing.channels[index];

                    int thickness = 1;
                    Rectangle rec = new Rectangle(p.X, p.Y, channelNameWidth - thickness, channelTimeBlocksHeight);
                    // The selected channel's name cell uses the selected-program image, and its
                    // rectangle is saved in selectedChannel.
                    if (channel.Equals(selectionChannel))
                    {
                        g.DrawImage(programSelected, rec);
                        selectedChannel = rec;
                    }
                    else
                    {
                        g.DrawImage(channelBackground, rec);
                    }

                    text = channel.channelname;
                    // Spaces become line breaks so multi-word channel names stack over several
                    // lines.
                    text = text.Replace(" ", "\r\n");
                    int yy = channelTimeBlocksHeight - (padding * 2);
                    GdiDraw.DrawStringShadowMaxWidthMuliLine(g, text, channelNameWidth - yy, channelTimeBlocksHeight, p, channelcolor, ptemp);
                    if (channel.icon != null)
                    {
                        g.DrawImage(channel.icon, p.X + channelIconStart, p.Y + padding, channelTimeBlocksHeight - (padding * 2), channelTimeBlocksHeight - (padding * 2));
                    }

                    Point tempPoint = new Point(p.X, p.Y);
                    tempPoint.Offset(channelNameWidth, 0);
                    TimeSpan guideTimeLength = guideStopTime.Subtract(guideStartTime);
                    // Pixels per minute across the window: 616 pixels over 120 minutes is about
                    // 5.13.
                    double minutePixelRatio = progWidth / guideTimeLength.TotalMinutes;

                    Pen fullpen = new Pen(Color.Beige);

                    if (channel.currentListing != null)
                    {
                        for (int j = 0; j < channel.currentListing.Count; j++)
                        {
                            Point nextP = new Point(p.X, p.Y);
                            nextP.Offset(channelNameWidth, 0);
                            int leftArrowLeft = progWidth - logoWidth - logoLeft;
                            int arrowsHeight = channelTimeBlocksHeight - (2 * padding);
                            int arrowsTop = (channelTimeBlocksHeight / 2) - (logoHeight / 2);

                            Rectangle left = new Rectangle(nextP.X + logoLeft, nextP.Y + arrowsTop, logoWidth, logoHeight);
                            Rectangle right = new Rectangle(nextP.X + leftArrowLeft, nextP.Y + arrowsTop, logoWidth, logoHeight);
                            Point shiftProgramName = new Point(nextP.X + logoWidth, nextP.Y);
                            shiftProgramName.Offset(padding, padding);

                            TvProgram program = (TvProgram)channel.currentListing[j];
                            bool isSelectedProgram = false;
                            Rectangle selrect = new Rectangle(0, 0, 0, 0);
                            if (selection != null) if (program.Equals(selection)) isSelectedProgram = true;

                            // Programs are placed by one of three cases: starting inside the
                            // window, started earlier and ending inside it, or spanning all of it.
                            // Programs with empty titles or that end before the window are not
                            // drawn.
                            if (program.title != "")
                            {
                                text = program.title;
                                if (program.start >= guideStartTime)
                                {
                                    TimeSpan programStart = program.start.Subtract(guideStartTime);

                                    double offsetMinutes = programStart.TotalMinutes * minutePixelRatio;
                                    int offset = (int)offsetMinutes;

                                    // When the start is a whole number of half hours into the
                                    // window, the offset comes from the slot width so edges line
                                    // up with the header. With 154-pixel slots, a 60-minute start
                                    // gives 308, while a 45-minute start gives (int)(45*5.13) =
                                    // 230.
                                    if ((int)programStart.TotalMinutes % 30 == 0)
                                    {
                                        int val = (int)programStart.TotalMinutes / 30;
                                        offset = val * timeSlotWidth;
                                    }

                                    nextP.Offset(offset, 0);

                                    // Width is rounded down, or up when the program ends on :00 or
                                    // :30, and becomes whole slots when the length is a multiple
                                    // of 30 minutes. Width is then clipped at the right edge: a
                                    // 90-minute program starting 90 minutes in gets 462-wide from
                                    // offset 462, which is cut to 154. A start after the window
                                    // leaves no positive width, so nothing is drawn.
                                    var programLength = program.totalMinutes * minutePixelRatio;
                                    int width = (int)Math.Floor(programLength);
                                    if (program.stop.Minute % 30 == 0)
                                    {
                                        width = (int)Math.Ceiling(programLength);
                                    }

                                    if ((int)program.totalMinutes % 30 == 0)
                                    {
                                        int val = (int)program.totalMinutes / 30;
                                        width = val * timeSlotWidth;
                                    }

                                    if ((offset + width) > progWidth)
                                    {
                                        width = progWidth - offset;
                                    }

                                    if (width > 0)
                                    {
                                        Rectangle rect = new Rectangle(nextP.X, nextP.Y, width - thickness, channelTimeBlocksHeight);
                                        if (isSelectedProgram)
                                        {
                                            g.DrawImage(programSelected, rect);
                                            selectedRectangle = rect;
                                        }
                                        else if (program.onNow) g.DrawImage(programPlaying, rect);
                                        else g.DrawImage(programBackground, rect);

                                        // The hit area's name holds the channel's index in the
                                        // full listing and the program's index in its current
                                        // listing, which SetProgram parses back.
                                        enterAreas.Add(new MouseArea(rect, index + ":" + j));
                                        nextP.Offset(padding, padding);

                                        // A program running past the window end gets a right
                                        // arrow, and its title is narrowed to leave room for it.
                                        if (program.stop > guideStopTime)
                                        {
                                            int textWidth = width - logoWidth - (2 * logoLeft);
                                            g.DrawImage(rightarrow, right);
                                            GdiDraw.DrawStringShadowMaxWidthMuliLine(g, text, textWidth, arrowsHeight, nextP, ptemp);

                                        }
                                        else
                                        {
                                            int textWidth = width - (2 * timePadding);
                                            GdiDraw.DrawStringShadowMaxWidthMuliLine(g, text, textWidth, arrowsHeight, nextP, ptemp);
                                        }
                                    }
                                }
                                else if (program.stop >= guideStartTime && program.stop <= guideStopTime)
                                {
                                    TimeSpan programStop = program.stop.Subtract(guideStartTime);

                                    var programLength = programStop.TotalMinutes * minutePixelRatio;
                                    int width = (int)Math.Floor(programLength);
                                    if ((int)programStop.TotalMinutes % 30 == 0)
                                    {
                                        int val = (int)programStop.TotalMinutes / 30;
                                        width = val * timeSlotWidth;
                                    }

                                    int textWidth = width - logoWidth - (2 * logoLeft);
                                    Rectangle rect = new Rectangle(nextP.X, nextP.Y, width - thickness, channelTimeBlocksHeight);
                                    if (isSelectedProgram)
                                    {
                                        g.DrawImage(programSelected, rect);
                                        selectedRectangle = rect;
                                    }
                                    else if (program.onNow) g.DrawImage(programPlaying, rect);
                                    else g.DrawImage(programBackground, rect);
                                    enterAreas.Add(new MouseArea(rect, index + ":" + j));
                                    g.DrawImage(leftarrow, left);
                                    GdiDraw.DrawStringShadowMaxWidthMuliLine(g, text, textWidth, arrowsHeight, shiftProgramName, ptemp);

                                }
                                else if (program.start <= guideStartTime && program.stop >= guideStopTime)
                                {
                                    int width = progWidth;
                                    int textWidth = width - 2 * logoWidth - (4 * logoLeft);
                                    Rectangle rect = new Rectangle(nextP.X, nextP.Y, width - thickness, channelTimeBlocksHeight);
                                    if (isSelectedProgram)
                                    {
                                        g.DrawImage(programSelected, rect);
                                        selectedRectangle = rect;
                                    }
                                    else if (program.onNow) g.DrawImage(programPlaying, rect);
                                    else g.DrawImage(programBackground, rect);
                                    enterAreas.Add(new MouseArea(rect, index + ":" + j));

                                    GdiDraw.DrawStringShadowMaxWidthMuliLine(g, text, textWidth, arrowsHeight, shiftProgramName, ptemp);

                                    g.DrawImage(leftarrow, left);
                                    g.DrawImage(rightarrow, right);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a fixed-width yyyyMMddHHmmss prefix. Characters after the fourteenth are ignored,
        /// and a shorter string makes Substring throw.
        /// </summary>
        private DateTime getDateTimeFromString(string dateString)
        {
            int year = int.Parse(dateString.Substring(0, 4));
            int month = int.Parse(dateString.Substring(4, 2));
            int day = int.Parse(dateString.Substring(6, 2));
            int hour = int.Parse(dateString.Substring(8, 2));
            int min = int.Parse(dateString.Substring(10, 2));
            int second = int.Parse(dateString.Substring(12, 2));
            DateTime dTime = new DateTime(year, month, day, hour, min, second);
            return dTime;
        }

        /// <summary>
        /// Stretches the current channel icon to the rectangle, and draws nothing when there is no
        /// icon.
        /// </summary>
        public void DrawProgramIcon(Graphics g, Rectangle rect)
        {
            if (this.currentChannelIcon != null)
                g.DrawImage(this.currentChannelIcon, rect);
        }

        /// <summary>
        /// Copies the selected channel's icon. With no listing or an out-of-range index, the
        /// previous icon is kept.
        /// </summary>
        public void setCurrentChannelIcon()
        {
            if (channelListing != null)
            {
                if (currentTvChannel >= 0)
                {
                    if (currentTvChannel < channelListing.channels.Count)
                    {
                        TvChannel tempchan = (TvChannel)channelListing.channels[currentTvChannel];
                        currentChannelIcon = tempchan.icon;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves only the Bitmap and Metafile type names, ignoring the assembly name. Any other
        /// type name throws SerializationException, which ends the deserialization.
        /// </summary>
        private sealed class ImageOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(Bitmap).FullName) return typeof(Bitmap);
                if (typeName == typeof(System.Drawing.Imaging.Metafile).FullName) return typeof(System.Drawing.Imaging.Metafile);
                throw new SerializationException("Unexpected type in icon cache: " + typeName);
            }
        }

        /// <summary>
        /// The cache file name is the URL's string hash under offline/xmltv in the current
        /// directory. When no file exists, a blank 1x1 bitmap is returned.
        /// </summary>
        private Image getIconFromCache(string url)
        {
            Image img = new Bitmap(1, 1);
            string name = url;
            int hash = name.GetHashCode();
            string path = Control.GetCurrentDirectory() + "/offline/xmltv/" + hash;


            if (File.Exists(path))
            {
                FileStream fs = File.Open(path, FileMode.Open);
                BinaryFormatter deserializer = new BinaryFormatter();
                deserializer.Binder = new ImageOnlyBinder();
                img = (Image)deserializer.Deserialize(fs);
                fs.Close();
            }

            return img;
        }

        /// <summary>
        /// Jumps the guide back to the current time and clears the program selection, keeping the
        /// channel and top row.
        /// </summary>
        public void CheckStatusNow()
        {
            this.currentProgram = -1;
            setCurrentChannelIcon();
            changeGuideStartStop(now);
        }

        /// <summary>
        /// Re-snaps the window to now only at exactly :00:00 or :30:00. Sleeping 550 ms on top of
        /// the loop's 500 ms means the next reading of now falls in a later second, so the same
        /// boundary is not handled twice.
        /// </summary>
        public void CheckStatus()
        {
            if (now.Minute == 0 && now.Second == 0)
            {
                currentProgram = -1;
                setCurrentChannelIcon();
                changeGuideStartStop(now);
                Thread.Sleep(550);
            }
            else if (now.Minute == 30 && now.Second == 0)
            {
                currentProgram = -1;
                setCurrentChannelIcon();
                changeGuideStartStop(now);
                Thread.Sleep(550);
            }
        }

        /// <summary>
        /// Calls NowPlaying with the current time on every channel in the listing.
        /// </summary>
        public void CheckStatus3()
        {
            bool change = false;
            if (channelListing != null)
            {
                for (int i = 0; i < channelListing.channels.Count; i++)
                {
                    TvChannel channel = (TvChannel)channelListing.channels[i];
                    bool cp = channel.NowPlaying(now);
                    if (cp) change = true;
                }
            }
        }

        /// <summary>
        /// Each call creates and starts a new thread running WatchTime and stores it in updater.
        /// </summary>
        public void startUpdater()
        {
            updater = new Thread(WatchTime);
            updater.Start();
        }

        /// <summary>
        /// Loops until aborted, waking about every half second.
        /// </summary>
        public void WatchTime()
        {
            while (true)
            {

                // now is shared with every other method that snaps the window to the current time.
                now = DateTime.Now;
                if (control != null)
                {
                    // Only when both keyboard and mouse have been idle for more than five minutes
                    // does the guide follow the clock on half-hour boundaries.
                    if (control.lastKeyboardMove.AddMinutes(5) < now && control.lastMouseMove.AddMinutes(5) < now)
                    {
                       
                        CheckStatus();
                    }

                    // Once per minute, at second 0, every channel is asked whether its airing
                    // program changed, and a repaint is flagged through control.invalCatAt if any
                    // did.
                    if (now.Second == 0)
                    {
                        bool change = false;
                        if (channelListing != null)
                        {
                            for (int i = 0; i < channelListing.channels.Count; i++)
                            {
                                TvChannel channel = (TvChannel)channelListing.channels[i];
                                bool cp = channel.NowPlaying(now);
                                if (cp) change = true;
                            }
                        }

                        if (change)
                        {
                            control.invalCatAt = DateTime.Now;
                        }

                        // The extra one-second sleep moves past second 0 so the same minute is not
                        // polled twice.
                        Thread.Sleep(1000);
                    }
                }

                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Aborts and clears the updater thread if one is running.
        /// </summary>
        public void deleteUpdater()
        {
            if (updater != null)
            {
                updater.Abort();
                updater = null;
            }
        }

        /// <summary>
        /// Mirrors the left step for moving right. With no selection, the first program is picked.
        /// Stepping past the last program shifts the window forward 30 minutes and reselects the
        /// program that was last; if the refreshed listing is empty, the selection is cleared. An
        /// empty channel just shifts the window forward.
        /// </summary>
        public void increaseHalfHour()
        {
            TvChannel channel = (TvChannel)channelListing.channels[currentTvChannel];
            if (channel.currentListing.Count > 0)
            {
                if (currentProgram == -1) currentProgram = 0;
                else
                {
                    if (currentProgram >= 0) currentProgram++;
                    if (currentProgram == channel.currentListing.Count)
                    {
                        TvProgram last = (TvProgram)channel.currentListing[channel.currentListing.Count - 1];
                        guideStartTime = guideStartTime.AddMinutes(30);
                        changeGuideStartStop(guideStartTime);

                        for (int k = 0; k < channel.currentListing.Count; k++)
                        {
                            TvProgram tvp = (TvProgram)channel.currentListing[k];
                            if (tvp.Equals(last)) currentProgram = k;
                        }

                        if (channel.currentListing.Count == 0) currentProgram = -1;
                    }
                }
            }
            else
            {
                currentProgram = -1;
                guideStartTime = guideStartTime.AddMinutes(30);
                changeGuideStartStop(guideStartTime);
            }
        }

        /// <summary>
        /// Paging moves the time window by hoursPerScreen or by a day, or moves drawFrom and the
        /// channel selection together by one screen of rows, modulo the channel count. Every page
        /// move clears the program selection. Unknown commands do nothing.
        /// </summary>
        public void executeCommand(string command)
        {
            int hours = hoursPerScreen;
            int channelsPerPage = channelsPerScreen;

            if (command == "page right") adjustHours(hours);
            else if (command == "page left") adjustHours(hours * -1);
            else if (command == "page down" && channelListing != null)
            {
                currentProgram = -1;
                drawFrom = drawFrom + channelsPerPage;
                // With 12 channels and 5 rows, drawFrom 10 pages down to 15-12 = 3. The later
                // range checks reset to 0 any index that one subtraction could not bring into
                // range, such as drawFrom 2 plus 5 with only 3 channels.
                if (drawFrom >= channelListing.channels.Count) drawFrom = drawFrom - channelListing.channels.Count;
                currentTvChannel = currentTvChannel + channelsPerPage;
                if (currentTvChannel >= channelListing.channels.Count) currentTvChannel = currentTvChannel - channelListing.channels.Count;

                if (drawFrom < 0 || drawFrom >= channelListing.channels.Count) drawFrom = 0;
                if (currentTvChannel < 0 || currentTvChannel >= channelListing.channels.Count) currentTvChannel = 0;

                changeGuideStartStop(guideStartTime);
            }
            else if (command == "page up" && channelListing != null)
            {
                currentProgram = -1;
                drawFrom = drawFrom - channelsPerPage;
                // Paging up wraps by adding the count: drawFrom 1 with 5 rows and 12 channels
                // becomes 12-4 = 8.
                if (drawFrom < 0) drawFrom = channelListing.channels.Count + drawFrom;

                if (drawFrom >= 0)
                {
                    currentTvChannel = currentTvChannel - channelsPerPage;
                    if (currentTvChannel < 0) currentTvChannel = channelListing.channels.Count + currentTvChannel;
                    changeGuideStartStop(guideStartTime);
                }

                if (drawFrom < 0 || drawFrom >= channelListing.channels.Count) drawFrom = 0;
                if (currentTvChannel < 0 || currentTvChannel >= channelListing.channels.Count) currentTvChannel = 0;
            }
            else if (command == "next day") adjustHours(24);
            else if (command == "previous day") adjustHours(-24);
            else if (command == "goto now") CheckStatusNow();
        }

        /// <summary>
        /// Shifts the window by whole hours and clears the program selection. changeGuideStartStop
        /// then recomputes the stop from the new start, so a 20:00 start moved by 2 hours with 2
        /// hours per screen shows 22:00 to 00:00.
        /// </summary>
        public void adjustHours(int hours)
        {
            currentProgram = -1;
            guideStartTime = guideStartTime.AddHours(hours);
            guideStopTime = guideStopTime.AddHours(hours);
            changeGuideStartStop(guideStartTime);
        }
    }
}
