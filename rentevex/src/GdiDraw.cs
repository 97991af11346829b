/*
 * Draws themed button text and button backgrounds with GDI+. The instance methods read a button's
 * theme (text offset, case, shadow, outline, alignment) and its scroll mode, and keep scroll and
 * page state on the PicButton between calls. They clip to the button rectangle and pass each
 * visible copy of the text to one private static routine, which applies alignment, ellipsis or
 * no-wrap, shadow and outline. The static shape helpers fill rounded, partly rounded, plain or
 * elliptical backgrounds from the theme's background and outline settings before DrawButton draws
 * the button image on top. DrawFormButtons runs DrawButton over a filtered list.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace rentevex
{
    /// <summary>
    /// An instance is tied to one control, used for translation; every other method is static and
    /// takes its state from the PicButton and Graphics it is given.
    /// </summary>
    public class GdiDraw
    {
        /// <summary>
        /// Only the instance overloads use this, to reach the language converter when translation
        /// is requested.
        /// </summary>
        Control control = null;

        public GdiDraw(Control c)
        {
            control = c;
        }

        /// <summary>
        /// Uses the button's own size and position as the text rectangle and forwards to the full
        /// scrolling overload.
        /// </summary>
        public void DrawStringShadowMaxWidthMuliLine(Graphics g, string inputString, PicButton pb, bool translate)
        {
            this.DrawStringShadowMaxWidthMuliLine(g, inputString, pb.width, pb.height, pb.p, pb, translate);
        }


        /// <summary>
        /// Draws the text according to pb.scroll. With "false" it draws once with ellipsis. With
        /// default or bounce it shifts one line left by pb.scrollcounter inside a clip and adds a
        /// trailing copy for wrap-around. With loop it wraps the text to the width and shifts it up
        /// by the counter. The text moves only as scrollcounter, scrollcounterwait and page change
        /// between calls.
        /// </summary>
        public void DrawStringShadowMaxWidthMuliLine(Graphics g, string inputString, int pbwidth, int pbheight, Point pbp, PicButton pb, bool translate)
        {
            // Translation runs before casing, so the theme's upper or lower rule applies to the
            // translated text.
            if (translate) inputString = control.languages.Convert(inputString);

            if (pb != null && pb.font != null)
            {
                if (pb.font.casetype == "upper") inputString = inputString.ToUpper();
                else if (pb.font.casetype == "lower") inputString = inputString.ToLower();
            }

            Rectangle rect = new Rectangle(pbp.X, pbp.Y, pbwidth, pbheight);
            PointF pp = new PointF(pbp.X, pbp.Y);
            bool textMovement = false;
            FontType ftype = pb.font;

            // The theme-type font, when present, supplies the text offset and whether pressed text
            // moves; without it the text starts at the button's top-left corner.
            ftype = pb.font.GetThemeTypeFont(pb);

            if (ftype != null)
            {
                pp = new PointF(pbp.X + ftype.GetTextOffsetXTheme(), pbp.Y + ftype.GetTextOffsetYTheme());
                textMovement = ftype.GetTextMovementTheme();
            }

            // A pressed button with loaded images and text movement enabled nudges the text 2 px
            // right and down, so an offset of (5,3) becomes (7,5).
            if ((pb.getStatus() == "down" && textMovement != false) && pb.imagesLoaded)
            {
               
                pp = new PointF(pp.X + 2, pp.Y + 2);
            }


            // The casts truncate toward zero, so an offset of 3.7 lands on pixel 3.
            Point p = new Point((int)pp.X, (int)pp.Y);

            bool shadow = false;
            string alignment = "";
            int thickness = 0;
            Color outlineColor = Color.Empty;
            if (pb.font != null)
            {
                shadow = pb.font.GetShadowTheme(pb);
                alignment = pb.font.GetCenterTheme(pb);
                thickness = pb.font.GetOutlineTheme(pb);
                outlineColor = pb.font.GetOutlineColorTheme(pb);
            }

            bool ellipsis = true;
            // Any scroll value other than "false" turns ellipsis off and takes the scrolling path
            // below.
            if (pb != null && pb.scroll != "false")
            {
                ellipsis = false;
            }

            // The caller's clip is saved so that each SetClip to the button rectangle below can be
            // undone.
            RectangleF clrect = g.ClipBounds;

            // New text restarts scrolling and paging from the beginning. lasttext is set at the
            // end of the method, so this compares against the text from the previous call.
            if (pb.lasttext != inputString)
            {
                pb.scrollcounter = 0;
                pb.scrollcounterwait = 0;
                pb.page = 1;
                pb.scrollreverse = false;
            }

            // Any other scroll value besides "false" behaves as plain left scrolling with a
            // wrap-around copy.
            string scrollType = "default";
            if (pb.scroll == "bounce") scrollType = "bounce";
            else if (pb.scroll == "loop") scrollType = "loop";

            bool ignoreScroll = true;
            if (!ellipsis)
            {
                ignoreScroll = false;
                g.SetClip(rect, System.Drawing.Drawing2D.CombineMode.Replace);

                // Default and bounce measure the text on one unbounded line; loop measures it
                // wrapped to the rectangle width, so its height gives the page count.
                SizeF newstrSize = g.MeasureString(inputString, pb.font.GetThemeFont());
                if (scrollType == "loop") newstrSize = g.MeasureString(inputString, pb.font.GetThemeFont(), rect.Width);

                int newstr2 = (int)Math.Ceiling(newstrSize.Width); 
                int fullsize = newstr2;
                int pages = 0;
                if (newstrSize.Height > 0)
                {
                    // pages is the ceiling of text height over box height: a 50 px tall text in a
                    // 20 px box gives 2 full pages plus a remainder, so 3.
                    pages = (int)(newstrSize.Height / (rect.Height));
                    if (newstrSize.Height % rect.Height > 0.0f) pages++;
                }
                // Horizontal modes skip scrolling when the single-line width is narrower than the
                // box. Loop skips it when the wrapped text is at most one pixel taller than the
                // box. Skipped text falls through to the static draw at the end.
                if ((newstr2 < (rect.Width))  && scrollType != "loop") ignoreScroll = true;
                if (scrollType == "loop" && newstrSize.Height <= (rect.Height + 1)) ignoreScroll = true;
              
                int newpbheight = rect.Height;
                if (pb.lasttext != inputString)
                {
                    pb.scrollcounter = 0;
                    pb.scrollcounterwait = 0;
                    pb.page = 1;
                    pb.scrollreverse = false;
                }
                int fullsize2 = fullsize;
                // In loop mode fullsize becomes the box height and ellipsis is switched back on,
                // so the wrapped lines draw with LineLimit; fullsize2 keeps the measured width for
                // the draw width.
                if (scrollType == "loop")
                {
                    fullsize = newpbheight;
                    ellipsis = true;
                }

                // Bounce switches to reverse once the right edge of the visible window (box width
                // plus counter) passes the text width. With width 100, text 150 and counter 51,
                // the edge is 151 > 150. scrollcounterwait is zeroed only on that first switch.
                // Reverse ends when the counter falls to zero or below.
                if (scrollType == "bounce")
                {
                    int endpoint = rect.Width + pb.scrollcounter;
                    if (endpoint > fullsize)
                    {
                        if (!pb.scrollreverse) pb.scrollcounterwait = 0;
                        pb.scrollreverse = true;
                    }
                    if (pb.scrollreverse && pb.scrollcounter <= 0)
                    {
                        pb.scrollcounterwait = 0;
                        pb.scrollreverse = false;
                    }
                }
               
                if (!ignoreScroll)
                {
                    // currentcounter is how much of the text still extends right of the box's left
                    // edge after shifting it left by scrollcounter.
                    int currentcounter = fullsize - pb.scrollcounter;
                    // Empty text is replaced by a space so that indexing its first character below
                    // cannot fail.
                    if (inputString == "") inputString = " ";
                    SizeF charSize = g.MeasureString(inputString[0].ToString(), pb.font.GetThemeFont());
                    // The width of four capital A's in the theme font is the gap kept between the
                    // end of the text and its repeated copy. emptylimit is the point within the
                    // box where that copy may start to appear.
                    int emptycounter = (int)g.MeasureString("AAAA", pb.font.GetThemeFont()).Width;
                    int emptylimit = rect.Width - emptycounter;
                    if (scrollType == "loop") emptylimit = rect.Height;
                  
                    if (scrollType != "loop")
                    {
                        // The wrap-around copy is considered only once the text has moved more
                        // than one character width.
                        if (pb.scrollcounter > charSize.Width)
                        {

                            // Once the text's end has moved a full gap past the left edge,
                            // scrolling restarts from zero with its wait and direction reset.
                            if (currentcounter <= (-1 * emptycounter))
                            {
                                pb.scrollcounter = 0;
                                pb.scrollcounterwait = 0;
                                pb.scrollreverse = false;
                            }
                            else if (currentcounter <= emptylimit)
                            {
                              
                                // For text shorter than emptylimit, the copy enters from the right
                                // edge by the counter, or the counter is pulled back by one box
                                // width while it is still smaller than the box.
                                if (fullsize < emptylimit)
                                {
                                    int offsetC = pb.scrollcounter;
                                    Point pnew = new Point(p.X + rect.Width - offsetC, p.Y);
                                  
                                    if (rect.Width > pb.scrollcounter) pb.scrollcounter -= rect.Width;
                                    else
                                        DrawStringShadowMaxWidthMuliLine(g, inputString, fullsize, pbheight,
                                            pb.font.GetThemeFont(pb), new SolidBrush(pb.font.GetThemeFontColor(pb)), pnew, shadow,
                                            alignment, thickness, outlineColor, ellipsis);
                                }
                                else
                                {

                                    // The copy is placed so exactly one gap separates it from the
                                    // end of the first copy. A 100 px box with a 30 px gap gives
                                    // emptylimit 70. Text of 200 with counter 150 leaves
                                    // currentcounter 50 and offsetC 20, so the copy starts at x+80
                                    // while the first copy ends at x+50.
                                    int offsetC = emptylimit - currentcounter;
                                    Point pnew = new Point(p.X + rect.Width - offsetC, p.Y);
                                    // Past the negative emptylimit, the counter is rebased from
                                    // the overshoot instead of drawing the copy.
                                    if (currentcounter <= (-1 * (emptylimit)))
                                    {
                                        pb.scrollcounter = -1*(currentcounter + emptylimit);
                                    }
                                    else
                                        DrawStringShadowMaxWidthMuliLine(g, inputString, fullsize, pbheight,
                                            pb.font.GetThemeFont(pb), new SolidBrush(pb.font.GetThemeFontColor(pb)), pnew, shadow,
                                            alignment, thickness, outlineColor, ellipsis);
                                  
                                }
                            }
                        }
                    }

                    int drawheight = pbheight;
                    if (scrollType == "loop")
                    {
                        // Loop mode scrolls vertically: the text moves up by the counter and is
                        // drawn at its full wrapped height, and the clip hides everything outside
                        // the box.
                        p = new Point(p.X, p.Y - pb.scrollcounter	);
                        
                        drawheight = (int)(newstrSize.Height );
                        // pages2 is the page the counter has reached, rounded up: counter 45 in a
                        // 20 px box gives 3. Once it equals the total, the wait counter controls
                        // the restart.
                        int pages2 = (pb.scrollcounter / rect.Height);
                        if (pb.scrollcounter % rect.Height > 0) pages2++;
                        
                        if (pages == pages2)
                        {
                            // On the last page a wait of 19 restarts from the top and a wait of 20
                            // is folded back to 0; other wait values leave the counter alone.
                            if (pb.scrollcounterwait == 20)
                                pb.scrollcounterwait = 0;
                            if (pb.scrollcounterwait == 19)
                            {
                                pb.scrollcounter = 0;
                                pb.scrollcounterwait = 0;
                            }

                        }
             
                        DrawStringShadowMaxWidthMuliLine(g, inputString, fullsize2, drawheight,
                                           pb.font.GetThemeFont(pb), new SolidBrush(pb.font.GetThemeFontColor(pb)), p, shadow,
                                           alignment, thickness, outlineColor, ellipsis);
                    }
                    else
                    {
                        // Draws the main copy shifted left by the counter; it is skipped once the
                        // counter exceeds the text width.
                        if (pb.scrollcounter <= fullsize && !ignoreScroll)
                        {
                            p = new Point(p.X - pb.scrollcounter, p.Y);
                            
                            DrawStringShadowMaxWidthMuliLine(g, inputString, fullsize2, drawheight,
                                pb.font.GetThemeFont(pb), new SolidBrush(pb.font.GetThemeFontColor(pb)), p, shadow,
                                alignment, thickness, outlineColor, ellipsis);
                        }
                       
                    }

                }

                // Restores the caller's clip; every path through the scrolling block reaches this
                // line.
                g.SetClip(clrect, System.Drawing.Drawing2D.CombineMode.Replace);

            }
          
            // Paging applies outside loop mode to pages after the first; page values below 1 are
            // raised to 1 first.
            if (pb.page < 1) pb.page = 1;
            if (pb.page != 1 && scrollType != "loop")
            {
                
                // The page count uses the text wrapped to the box width, rounded up as above. A
                // page beyond the count resets to 1 and falls back to the static draw.
                SizeF newstrSize = g.MeasureString(inputString, pb.font.GetThemeFont(), rect.Width);
                
                int pages = 0;
                if (newstrSize.Height > 0)
                {
                    pages = (int)(newstrSize.Height / (rect.Height));

                }
                if (newstrSize.Height % rect.Height > 0.0f) pages++;
                if (pb.page > pages)
                {
                    pb.page = 1;
                    ignoreScroll = true;
                }
                else ignoreScroll = false;

                if (!ignoreScroll)
                {
                    int fullsize = rect.Width;
                 
                    int drawheight = (int)(newstrSize.Height );
                    int newpbheight = rect.Height * pb.page;

                    // Page n is shown by moving the text up (n-1) box heights and drawing into a
                    // rectangle n box heights tall, clipped to the box. Page 2 in a 20 px box
                    // moves the text up 20 px, leaving its 20 to 40 px band visible.
                    p = new Point(p.X, p.Y - (rect.Height) * (pb.page - 1));

                    g.SetClip(rect, System.Drawing.Drawing2D.CombineMode.Replace);
                    DrawStringShadowMaxWidthMuliLine(g, inputString, fullsize, newpbheight,
                                pb.font.GetThemeFont(pb), new SolidBrush(pb.font.GetThemeFontColor(pb)), p, shadow,
                                alignment, thickness, outlineColor, ellipsis);
                    g.SetClip(clrect, System.Drawing.Drawing2D.CombineMode.Replace);

                }

            }
            // Static draw in the full button rectangle with the theme settings. If ellipsis is off
            // here, the text is one unwrapped line.
            if (ignoreScroll)
                DrawStringShadowMaxWidthMuliLine(g, inputString, pbwidth, pbheight,
                                pb.font.GetThemeFont(pb), new SolidBrush(pb.font.GetThemeFontColor(pb)), p, shadow,
                                alignment, thickness, outlineColor, ellipsis);

            // Stored after translation and casing; the reset check near the start compares against
            // this on the next call.
            pb.lasttext = inputString;

        }

        /// <summary>
        /// Same as the PicButton overload with translation turned on.
        /// </summary>
        public void DrawStringShadowMaxWidthMuliLine(Graphics g, string inputString, PicButton pb)
        {
            this.DrawStringShadowMaxWidthMuliLine(g, inputString, pb, true);
        }
       
        /// <summary>
        /// Draws a button's text without scrolling state. A button with a category has its status
        /// forced to "down" when the category does not draw the theme font, or "enter" when it
        /// does, so the font, colour and styles are read for that state. The saved status is
        /// restored afterwards. Without a category the current status is used and left unchanged.
        /// </summary>
        static public void DrawStringShadowMaxWidthMuliLine(Graphics g, string inputString, int width, int height, Point p, PicButton pb)
        {
         
            bool shadow = false;
            string alignment = "";
            int thickness = 0;
            Color outlineColor = Color.Empty;
            bool doSetStatus = true;
            string backupStatus = pb.getStatus();

            if (pb.category != null && !pb.category.drawthemefont)
            {
                doSetStatus = false;
                pb.setStatus("down");
            }
            else if (pb.category != null && pb.category.drawthemefont)
            {
                doSetStatus = false;
                pb.setStatus("enter");
            }
            string drawIfStatus = pb.getStatus();

            Font drawfont = pb.font.GetThemeFont(pb);
            Color drawcolor = pb.font.GetThemeFontColor(pb);

            if (pb.font != null)
            {
                shadow = pb.font.GetShadowTheme(pb);
                alignment = pb.font.GetCenterTheme(pb);
                thickness = pb.font.GetOutlineTheme(pb);
                outlineColor = pb.font.GetOutlineColorTheme(pb);
            }

            bool ellipsis = true;
            // Ellipsis is turned off only for scrolling buttons without a category, which gives a
            // single unwrapped line.
            if (pb != null && pb.scroll != "false" && pb.category == null)
            {
                ellipsis = false;
            }

            // Font sizes of 0.1 or smaller draw nothing.
            if (drawfont.Size > 0.1)
                DrawStringShadowMaxWidthMuliLine(g, inputString, width, height, drawfont,
                    new SolidBrush(drawcolor), p, shadow, alignment, thickness,
                    outlineColor, ellipsis);

            // doSetStatus is false exactly when a category forced the status above, so only then
            // is the saved status put back.
            if (!doSetStatus)
            {
                pb.setStatus(backupStatus);
            }

        }

        /// <summary>
        /// Draws with a colour chosen by the caller in the theme's base font. Shadow, alignment and
        /// outline come from the button theme, and ellipsis with line limit is always on.
        /// </summary>
        static public void DrawStringShadowMaxWidthMuliLine(Graphics g, string inputString, int width, int height, Point p, Color color, PicButton pb)
        {
            bool shadow = false;
            string alignment = "";
            int thickness = 0;
            Color outlineColor = Color.Empty;
            if (pb.font != null)
            {
                shadow = pb.font.GetShadowTheme(pb);
                alignment = pb.font.GetCenterTheme(pb);
                thickness = pb.font.GetOutlineTheme(pb);
                outlineColor = pb.font.GetOutlineColorTheme(pb);
            }

            DrawStringShadowMaxWidthMuliLine(g, inputString, width, height, pb.font.GetThemeFont(),
                new SolidBrush(color), p, shadow, alignment, thickness,
                outlineColor, true);
        }
        /// <summary>
        /// This function will write text on the screen it could write with two different alignments with shadows etc
        /// </summary>
        /// <param name="g">The GDI surface to print the image</param>
        /// <param name="inputString">Text to print</param>
        /// <param name="width">width of the rect</param>
        /// <param name="height">height of the rect</param>
        /// <param name="font">the font</param>
        /// <param name="brush">the brush color with transparency and color</param>
        /// <param name="p">the x and y location of the rect</param>
        /// <param name="alignment">top left... right middle etc</param>
        /// <param name="shadow">uses shadows or not</param> 
        /// <param name="ellipsis">for false maxwidth setting</param>
        static private void DrawStringShadowMaxWidthMuliLine(Graphics g, string inputString, int width, int height, Font font, Brush brush,
            Point p, bool shadow, string alignment, int thickness, Color outlineColor, bool ellipsis)
        {
            // Empty text draws nothing. Otherwise one StringFormat is built and shared by the
            // shadow, outline and main copies.
            if (inputString != "")
            {
                StringFormat strFormat = new StringFormat();

                // With ellipsis the text wraps inside the rectangle, only whole lines that fit are
                // shown, and the cut text ends in an ellipsis. Without it the text stays on one
                // line and may run past the rectangle, which the scrolling callers clip.
                if (ellipsis)
                {
                    strFormat.Trimming = StringTrimming.EllipsisCharacter;
                    strFormat.FormatFlags = StringFormatFlags.LineLimit;
                }
                else
                {
                    strFormat.FormatFlags = StringFormatFlags.NoWrap;
                }

                // Alignment strings give the vertical position first, then the horizontal one.
                // Top, middle and bottom map to Near, Center and Far, and left, center and right
                // map the same way. An unrecognised string keeps the StringFormat defaults, which
                // match top left.
                if (alignment == "top left")
                {
                }
                else if (alignment == "top center")
                {
                    strFormat.Alignment = StringAlignment.Center;
                }
                else if (alignment == "top right")
                {
                    strFormat.Alignment = StringAlignment.Far;
                }
                else if (alignment == "middle left")
                {
                    strFormat.LineAlignment = StringAlignment.Center;
                }
                else if (alignment == "middle center")
                {
                    strFormat.LineAlignment = StringAlignment.Center;
                    strFormat.Alignment = StringAlignment.Center;
                }
                else if (alignment == "middle right")
                {
                    strFormat.LineAlignment = StringAlignment.Center;
                    strFormat.Alignment = StringAlignment.Far;
                }
                else if (alignment == "bottom left")
                {
                    strFormat.LineAlignment = StringAlignment.Far;
                }
                else if (alignment == "bottom center")
                {
                    strFormat.LineAlignment = StringAlignment.Far;
                    strFormat.Alignment = StringAlignment.Center;
                }
                else if (alignment == "bottom right")
                {
                    strFormat.LineAlignment = StringAlignment.Far;
                    strFormat.Alignment = StringAlignment.Far;
                }

                Rectangle rect = new Rectangle(p.X, p.Y, width, height);
                // Anything matched by Control.tagsRegex is removed before drawing.
                inputString = Control.tagsRegex.Replace(inputString, "");

                // The shadow is a black copy offset down and right by thickness + 1 (3 px for an
                // outline of 2). It is drawn first so the outline and text cover it, and the
                // rectangle is then moved back.
                if (shadow)
                {
                    rect.Offset(thickness + 1, thickness + 1);
                    g.DrawString(inputString, font, new SolidBrush(Color.Black), rect,
                        strFormat);
                    rect.Offset(-1 * (thickness + 1), -1 * (thickness + 1));
                }

                // The outline is a set of copies in the outline colour at each offset (j, k) where
                // both j and k run from -thickness to thickness and neither is zero. Thickness 1
                // gives the four diagonal offsets and thickness 2 gives 16 copies. A negative
                // thickness draws no copies.
                if (thickness != 0 && outlineColor != Color.Empty)
                {
                    SolidBrush drawBrush = new SolidBrush(outlineColor);
                    Rectangle srcrect = new Rectangle(rect.Location, rect.Size);

                    int start = -1 * thickness;
                    int dir = 1;
                    for (int i = thickness, dir2 = 1, j = start; j <= i; j += dir2)
                    {
                        for (int k = start; k <= i; k += dir2)
                        {
                            srcrect = new Rectangle(rect.Location, rect.Size);
                            srcrect.Offset(j * dir, k * dir);
                            if (j != 0 && k != 0)
                            {
                                g.DrawString(inputString, font, drawBrush, srcrect, strFormat);
                            }
                        }
                    }
                }

                // The main text is drawn last so it sits on top of the shadow and outline.
                g.DrawString(inputString, font, brush, rect, strFormat);
            }
        }

        /// <summary>
        /// Word-wraps the text greedily to width, then fills a background box as tall as the
        /// wrapped text in the theme background colour and draws the text over it. A word joins the
        /// current line when the text with it appended, measured as a whole, is narrower than
        /// width; otherwise a newline goes before it. Only spaces split words.
        /// </summary>
        static public void DrawCoverStringShadow(Graphics g, string inputString, int width, PicButton pb, Point p)
        {
            string[] words = inputString.Split(new char[] { ' ' });
            string result = "";
            int ps = width;

            for (int i = 0; i < words.Length; i++)
            {
                string addString = result + " " + words[i];
                SizeF newstr = g.MeasureString(addString, pb.font.GetThemeFont());
                if (newstr.Width < ps)
                {
                    if (result == "") result = result + words[i];
                    else result = result + " " + words[i];
                }
                else result = result + "\n" + words[i];

            }
            // Antialiased text rendering is set on the Graphics and stays set after this method
            // returns.
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            Rectangle rect = new Rectangle(p.X, p.Y, width, (int)g.MeasureString(result, pb.font.GetThemeFont()).Height);

            g.FillRectangle(new SolidBrush(pb.font.GetThemeBackgroundColor()), rect);
            Brush newforegroundBlackBrush = new SolidBrush(pb.font.GetThemeFontColor());

            GdiDraw.DrawStringShadowMaxWidthMuliLine(g, result, width, rect.Height,
               pb.font.GetThemeFont(), newforegroundBlackBrush, p, pb.font.GetShadowTheme(pb), pb.font.GetCenterTheme(pb),
               pb.font.GetOutlineTheme(pb), pb.font.GetOutlineColorTheme(pb), true);
        }

        /// <summary>
        /// Picks the background by button name. Names starting with "rectangle" get a rounded
        /// rectangle with radius 45, "circle" a filled ellipse, "normalrectangle" a plain
        /// rectangle, and any other name gets no background. "normalrectangle" does not start with
        /// "rectangle", so it reaches its own branch. The background is drawn before drawImage, so
        /// the image lands on top.
        /// </summary>
        static public void DrawButton(PicButton ptemp, Graphics g, Control control)
        {
            if (ptemp.name.StartsWith("rectangle"))
            {
                GdiDraw.DrawRoundRect(g, ptemp.rect, 45, ptemp);
                ptemp.drawImage(g, control);
            }
            else
            {
                if (ptemp.name == "circle")
                {
                    // The ellipse is filled only when the theme has a background colour; its
                    // border also needs an outline colour and a positive outline size.
                    if (ptemp.font != null && ptemp.font.GetThemeBackgroundColor() != Color.Empty)
                    {
                        Color backgroundcolor = Color.Empty;
                        backgroundcolor = ptemp.font.GetThemeBackgroundColor();
                        SolidBrush backgroundsolid = new SolidBrush(backgroundcolor);
                        g.FillEllipse(backgroundsolid, ptemp.rect);

                        if (ptemp.font != null && ptemp.font.GetOutlineBackgroundColor() != Color.Empty)
                        {
                            if (ptemp.font.GetBackgroundOutlineSizeTheme() > 0)
                            {
                                Pen pn = new Pen(ptemp.font.GetOutlineBackgroundColor(), ptemp.font.GetBackgroundOutlineSizeTheme());
                                g.DrawEllipse(pn, ptemp.rect);
                            }
                        }
                    }
                    ptemp.drawImage(g, control);
                }
                else if (ptemp.name == "normalrectangle")
                {
                    // Same rule as the circle: fill only with a background colour, and a border
                    // only with an outline colour and a positive size.
                    if (ptemp.font != null && ptemp.font.GetThemeBackgroundColor() != Color.Empty)
                    {
                        Color backgroundcolor = Color.Empty;
                        backgroundcolor=ptemp.font.GetThemeBackgroundColor();
                        SolidBrush backgroundsolid = new SolidBrush(backgroundcolor);
                        g.FillRectangle(backgroundsolid, ptemp.rect);

                        
                        if (ptemp.font != null && ptemp.font.GetOutlineBackgroundColor() != Color.Empty)
                        {
                            if (ptemp.font.GetBackgroundOutlineSizeTheme() > 0)
                            {
                                Pen pn = new Pen(ptemp.font.GetOutlineBackgroundColor(), ptemp.font.GetBackgroundOutlineSizeTheme());
                                g.DrawRectangle(pn, ptemp.rect);
                            }
                        }
                    }
                    ptemp.drawImage(g,control);

                }
                else ptemp.drawImage(g, control);
            }
        }

        /// <summary>
        /// Draws, in list order, each event button that is not hidden and whose name contains
        /// neither "panel" nor "nowplaying", so later buttons paint over earlier ones. The foreach
        /// casts every element to PicButton.
        /// </summary>
        static public void DrawFormButtons(Graphics g, System.Collections.ArrayList buttons, Control control)
        {
            foreach (PicButton ptemp in buttons)
            {
                string[] donotdrawifcontains = new string[] { "panel", "nowplaying" };
                
                if (ptemp.eventButton)
                {
                    bool drawbtn = true;

                    for (int i = 0; i < donotdrawifcontains.Length; i++)
                    {

                        if (ptemp.name.IndexOf(donotdrawifcontains[i]) != -1) drawbtn = false;

                    }
                    if (drawbtn && !ptemp.hidden)
                    {
                        GdiDraw.DrawButton(ptemp, g, control);
                    }
                }
            }
        }


        /// <summary>
        /// Fills a rounded rectangle with the theme background colour, or with black at alpha 150
        /// when there is none. It then strokes the shape with the outline colour when one is set
        /// with a positive size.
        /// </summary>
        public static void DrawRoundRect(Graphics g, Rectangle rect, int radius, PicButton pb)
        {
            int extendborder = 0;
            Color backcol = Color.Empty;
            if (pb.font != null && pb.font.GetThemeBackgroundColor() != Color.Empty)
                backcol = pb.font.GetThemeBackgroundColor();
            else
                backcol = Color.FromArgb(150, Color.Black);
            Pen pencil = new Pen(backcol);
            int x = rect.X - extendborder;
            int y = rect.Y - extendborder;
            int width = rect.Width + (2 * extendborder);
            int height = rect.Height + (2 * extendborder);
            // radius is used as the width and height of each corner arc. It is capped at half the
            // shorter side and raised to at least 1, so a 60 x 30 rect with radius 45 uses 15.
            int smallestside = 0;
            if (width < height) smallestside = width;
            else smallestside = height;
            if (radius > smallestside / 2)
            {
                radius = smallestside / 2;
            }
            if (radius <= 0) radius = 1;
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            // The path runs clockwise from the top edge, and each corner arc sweeps 90 degrees.
            // GraphicsPath joins the end of each segment to the start of the next, and CloseFigure
            // joins the last arc back to the first line.
            path.AddLine(x + radius, y, x + width - (radius), y); // Line
            path.AddArc(x + width - (radius), y, radius, radius, 270, 90); // Corner
            path.AddLine(x + width, y + radius, x + width, y + height - radius); // Line
            path.AddArc(x + width - (radius), y + height - radius, radius, radius, 0, 90); // Corner
            path.AddLine(x + width - radius, y + height, x + radius, y + height); // Line
            path.AddArc(x, y + height - radius, radius, radius, 90, 90); // Corner
            path.AddLine(x, y + height - radius, x, y + radius); // Line
            path.AddArc(x, y, radius, radius, 180, 90); // corner
            path.CloseFigure();
            SolidBrush drawBrush = new SolidBrush(backcol);
            g.FillPath(drawBrush, path);
            if (pb.font != null && pb.font.GetOutlineBackgroundColor() != Color.Empty)
            {
                if (pb.font.GetBackgroundOutlineSizeTheme() > 0)
                {
                    Pen newpen = new Pen(pb.font.GetOutlineBackgroundColor(), pb.font.GetBackgroundOutlineSizeTheme());
                    g.DrawPath(newpen, path);
                }
            }
            path.Dispose();
        }

        /// <summary>
        /// Like DrawRoundRect but with square top corners and rounded bottom ones; the radius is
        /// used as given, without the cap.
        /// </summary>
        public static void DrawRoundRectNoTop(Graphics g, Rectangle rect, int radius, PicButton pb)
        {
            Color backcol = Color.Empty;
            if (pb.font != null && pb.font.GetThemeBackgroundColor() != Color.Empty)
                backcol = pb.font.GetThemeBackgroundColor();
            else
                backcol = Color.FromArgb(150, Color.Black);
            Pen pencil = new Pen(backcol);
            int x = rect.X;
            int y = rect.Y;
            int width = rect.Width;
            int height = rect.Height;
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            // The top edge spans the full width; the path then joins its right end down to the
            // right side line, which starts radius below the top.
            path.AddLine(x, y, x + width, y); // Line
            path.AddLine(x + width, y + radius, x + width, y + height - radius); // Line
            path.AddArc(x + width - (radius), y + height - radius, radius, radius, 0, 90); // Corner
            path.AddLine(x + width - radius, y + height, x + radius, y + height); // Line
            path.AddArc(x, y + height - radius, radius, radius, 90, 90); // Corner
            path.AddLine(x, y + height - radius, x, y + radius); // Line
            path.CloseFigure();
            SolidBrush drawBrush = new SolidBrush(backcol);
            g.FillPath(drawBrush, path);
            if (pb.font != null && pb.font.GetOutlineBackgroundColor() != Color.Empty)
            {
                if (pb.font.GetBackgroundOutlineSizeTheme() > 0)
                {
                    Pen newpen = new Pen(pb.font.GetOutlineBackgroundColor(), pb.font.GetBackgroundOutlineSizeTheme());
                    g.DrawPath(newpen, path);
                }
            }
            path.Dispose();

        }

        /// <summary>
        /// Like DrawRoundRect with rounded top corners and a square bottom; the radius is used as
        /// given, without the cap.
        /// </summary>
        public static void DrawRoundRectNoBottom(Graphics g, Rectangle rect, int radius, PicButton pb)
        {
            int extendborder = 0;
            Color backcol = Color.Empty;
            if (pb.font != null && pb.font.GetThemeBackgroundColor() != Color.Empty)
                backcol = pb.font.GetThemeBackgroundColor();
            else
                backcol = Color.FromArgb(150, Color.Black);
            Pen pencil = new Pen(backcol);
            int x = rect.X - extendborder;
            int y = rect.Y - extendborder;
            int width = rect.Width + (2 * extendborder);
            int height = rect.Height + (2 * extendborder);
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            path.AddLine(x + radius, y, x + width - (radius), y); // Line
            path.AddArc(x + width - (radius), y, radius, radius, 270, 90); // Corner
            path.AddLine(x + width, y + radius, x + width, y + (height)); // Line
            // This segment has zero length; the path's automatic join from the bottom of the right
            // side to this point forms the bottom edge.
            path.AddLine(x, y + (height), x, y + (height)); // Line
            path.AddLine(x, y + height - radius, x, y + radius); // Line
            path.AddArc(x, y, radius, radius, 180, 90); // corner
            path.CloseFigure();
            SolidBrush drawBrush = new SolidBrush(backcol);
            g.FillPath(drawBrush, path);
            if (pb.font != null && pb.font.GetOutlineBackgroundColor() != Color.Empty)
            {
                if (pb.font.GetBackgroundOutlineSizeTheme() > 0)
                {
                    Pen newpen = new Pen(pb.font.GetOutlineBackgroundColor(), pb.font.GetBackgroundOutlineSizeTheme());
                    g.DrawPath(newpen, path);
                }
            }
            path.Dispose();
        }

        /// <summary>
        /// Fills a plain rectangle. With a theme font it uses the theme background, or black at
        /// alpha 150, plus an optional outline; without a font it fills black at alpha 150 only.
        /// </summary>
        public static void DrawRect(Graphics g, Rectangle rect, PicButton pb)
        {
            PicButton rectpicbutton = pb;
            if (rectpicbutton.font != null)
            {
                Color backcol = Color.Empty;
                if (pb.font != null && pb.font.GetThemeBackgroundColor() != Color.Empty)
                    backcol = pb.font.GetThemeBackgroundColor();
                else
                    backcol = Color.FromArgb(150, Color.Black);
                SolidBrush drawBrush = new SolidBrush(backcol);
                g.FillRectangle(drawBrush, rect);
                if (rectpicbutton.font != null && rectpicbutton.font.GetOutlineBackgroundColor() != Color.Empty)
                {
                    if (rectpicbutton.font.GetBackgroundOutlineSizeTheme() > 0)
                    {
                        Pen newpen = new Pen(rectpicbutton.font.GetOutlineBackgroundColor(), rectpicbutton.font.GetBackgroundOutlineSizeTheme());
                        g.DrawRectangle(newpen, rect);
                    }
                }
            }
            else
            {
                Color backcol = Color.FromArgb(150, Color.Black);
                SolidBrush drawBrush = new SolidBrush(backcol);
                g.FillRectangle(drawBrush, rect);
            }
        }
    }
}
