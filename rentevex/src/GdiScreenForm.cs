/*
 * Hosts the window the program draws its screens into and routes input to them: painting, mouse
 * events and keys all go to control.currentForm, which draws and handles them. Keys arrive through
 * a zero-sized GdiScreenKeys text box that needs focus, so several handlers push focus back to it.
 * A background thread polls about every 200 ms to hide the cursor once the mouse has been still
 * for over two seconds and to show it again when movement resumes. On first display
 * control.LoadAll runs, and when the GUI is disabled the form hides behind a notification-area
 * icon with Show, Hide and Exit items.
 */
namespace rentevex {
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing.Drawing2D;
    using System.Threading;
    using System.Text;
    using System.Runtime.InteropServices;

    public class GdiScreenForm : System.Windows.Forms.Form {
        [DllImport("User32.Dll")]
        public static extern void GetWindowText(IntPtr hWnd, System.Text.StringBuilder s, int nMaxCount);
        private NotifyIcon m_notifyicon;
        public bool active = false;
        private Control control = null;
        bool mousealwayson = false;
        private Thread mouseCheckerThread = null;
        private GdiScreenKeys textBox1;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Style flags are set before InitializeComponent so painting happens only in OnPaint and
        /// into a double buffer. control is dereferenced at once and by nearly every handler, so it
        /// must not be null.
        /// </summary>
        public GdiScreenForm(Control c) {
            control = c;
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            Icon = control.Icon;
            InitializeComponent();
        }

        public void FakeClose() {
            this.Hide();
        }
        /// <summary>
        /// Creating the handle starts the cursor poller; StartMouseChecker ignores the call while
        /// an earlier poller is still alive, so a recreated handle does not start a second thread.
        /// </summary>
        private void GdiScreenForm_HandleCreated(object sender, EventArgs e) {
            StartMouseChecker();
        }
        /// <summary>
        /// Focus is taken back only when the new foreground window's title is
        /// WindowsFormsParkingWindow; any other window that takes focus keeps it.
        /// </summary>
        private void textBox1_LostFocus(object sender, EventArgs e) {
            IntPtr wHndl = Win32Support.GetForegroundWindow();
            System.Text.StringBuilder str = new System.Text.StringBuilder(1024);
            GdiScreenForm.GetWindowText(wHndl, str, str.Capacity);
            string strTitle = str.ToString();
            if (strTitle == "WindowsFormsParkingWindow") {
                FocusTB();
            }
        }
        /// <summary>
        /// Skips focusing while the setup dialog or skin editor is visible, so those windows keep
        /// their own keyboard input.
        /// </summary>
        public void FocusTB() {
            bool skip = false;
            if (control.setupDialog.Visible) skip = true;
            else if (control.skinEditor.Visible) skip = true;
            if (!skip) textBox1.Focus();
        }

        /// <summary>
        /// A background thread does not keep the process alive once the foreground threads have
        /// ended.
        /// </summary>
        public void StartMouseChecker() {
            if (mouseCheckerThread != null && mouseCheckerThread.IsAlive) return;
            Thread CheckMouse = new Thread(new ThreadStart(CheckMouseTime));
            CheckMouse.IsBackground = true;
            mouseCheckerThread = CheckMouse;
            CheckMouse.Start();
        }

        public void Maximize() {
            control.currentscreen.WindowState = FormWindowState.Normal;
        }

        public void Minimize() {
            control.currentscreen.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// MouseAlwaysOn makes the poller refresh control.lastMouseMove on every pass, so the
        /// cursor never goes idle long enough to hide; MouseChecker restores the timeout.
        /// </summary>
        public void MouseAlwaysOn() {
            mousealwayson = true;
        }
        public void MouseChecker() {
            mousealwayson = false;
        }
        /// <summary>
        /// Runs on the poller thread until the form is disposed. ToggleMouse reaches the cursor
        /// through Invoke, which throws InvalidOperationException when there is no window handle;
        /// the loop then returns if the form is disposed or disposing, and otherwise tries again on
        /// the next pass.
        /// </summary>
        public void CheckMouseTime() {
            while (!this.IsDisposed) {
                if (mousealwayson) control.lastMouseMove = DateTime.Now;
                try {
                    ToggleMouse();
                } catch (InvalidOperationException) {
                    if (this.IsDisposed || this.Disposing) return;
                }
                Thread.Sleep(200);
            }
        }
        /// <summary>
        /// The registered QueryCancelAutoPlay message is answered with 1, which asks the shell to
        /// cancel AutoPlay. Every other message goes first to control.WndProcTrigger and then to
        /// default handling. RegisterWindowMessage returns the same id for the same name, so
        /// looking it up on each message gives a stable value.
        /// </summary>
        protected override void DefWndProc(ref System.Windows.Forms.Message m) {
            int QueryCancelAutoPlay = Win32Support.RegisterWindowMessage("QueryCancelAutoPlay");
            if (m.Msg == QueryCancelAutoPlay) {
                m.Result = new System.IntPtr(1);
            } else {
                control.WndProcTrigger(m);
                base.DefWndProc(ref m);
            }
        }

        public Point getRelativeCursorPoint(Point p) {
            Point formlocation = this.Location;
            return p;
        }

        /// <summary>
        /// Fullscreen uses a fixed border, which the CreateParams override turns into a window
        /// without a title bar; otherwise the border is sizable. Position and client size come
        /// straight from screenRect, so (0,0,800,600) puts an 800 by 600 client area at the screen
        /// origin.
        /// </summary>
        public void resetFormSize(Rectangle screenRect, bool fullscreen) {
            if (fullscreen) {
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            } else this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Location = new Point(screenRect.X, screenRect.Y);
            this.ClientSize = new Size(screenRect.Width, screenRect.Height);
            this.MaximumSize = this.ClientSize;
        }

        /// <summary>
        /// Windows Forms reads this when it builds the window style. For FixedSingle the XOR flips
        /// the caption bits, clearing them when base.CreateParams has set them.
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                if (this.FormBorderStyle == FormBorderStyle.FixedSingle) {
                    cp.Style ^= 0x00C00000; // WS_CAPTION
                }
                return cp;
            }
        }

        /// <summary>
        /// Border widths are the gaps between the window's outer corners and the client area's
        /// screen corners; a window at (100,100) whose client origin sits at (108,131) gives left 8
        /// and top 31. The screen bounds grow by those borders, are placed at (-left,-top), then
        /// grow another 100 pixels per side before becoming both the maximum size and the maximized
        /// bounds.
        /// </summary>
        public void Testt() {
            Point c1 = this.PointToScreen(new Point(this.ClientRectangle.X,
            this.ClientRectangle.Y));
            Point c2 = this.PointToScreen(new Point(
            this.ClientRectangle.X + this.ClientRectangle.Width,
            this.ClientRectangle.Y + this.ClientRectangle.Height));
            Point u1 = this.Location;
            Point u2 = new Point(this.Location.X + this.Width,
            this.Location.Y + this.Height);

            int left = c1.X - u1.X;
            int top = c1.Y - u1.Y;
            int right = u2.X - c2.X;
            int bottom = u2.Y - c2.Y;

            Rectangle workingArea = System.Windows.Forms.Screen.GetBounds(this);
            workingArea.Inflate(left + right, top + bottom);
            workingArea.Location = new Point(-left, -top);
            workingArea.Inflate(100, 100);
            this.MaximumSize = workingArea.Size;
            this.MaximizedBounds = workingArea;
        }

        public void GdiScreenForm_KeyDown(object sender, KeyEventArgs e) {
        }
        public virtual void KeyPressed(object sender, KeyPressEventArgs e) {
        }
        public virtual void KeyUpped(object sender, KeyEventArgs e) {
        }
        private void GdiForm_Activated(object sender, System.EventArgs e) {

        }

        private void GdiScreenForm_Deactivate(object sender, System.EventArgs e) {
        }

        private void GdiScreenForm_GotFocus(object sender, System.EventArgs e) {
        }

        private void GdiScreenForm_LostFocus(object sender, System.EventArgs e) {
        }

        private void GdiScreenForm_MouseClick(object sender, MouseEventArgs e) {
        }

        private void GdiScreenForm_MouseUp(object sender, MouseEventArgs e) {
            control.currentForm.MouseReleased(new object(), e);
        }

        private void GdiScreenForm_MouseDoubleClick(object sender, MouseEventArgs e) {
        }

        private void GdiScreenForm_MouseDown(object sender, MouseEventArgs e) {
            // A click gives the screen the keys again (Windows activates the clicked window; Mono without a window manager does not).
            if (!textBox1.Focused) textBox1.Focus();
            // Focus is restored before the click is forwarded, so keys typed right after the click
            // already reach the current screen.
            control.currentForm.MouseClicked(new object(), e);
        }

        private void GdiScreenForm_MouseMove(object sender, MouseEventArgs e) {
            // Each move is forwarded and then reclaims key focus through FocusTB, which leaves
            // focus alone while the setup dialog or skin editor is visible.
            control.currentForm.MouseMoved(sender, e);
            if (!textBox1.Focused) FocusTB();
        }

        private void GdiScreenForm_Shown(object sender, System.EventArgs e) {
            // When control.xlobbyobj.disablegui is set, the form is hidden and a notification icon
            // stands in for it, with its image taken from GdiForm's resources. LoadAll runs in
            // both cases, after the icon exists.
            if (control.xlobbyobj.disablegui) {
                this.Visible = false;
                m_notifyicon = new NotifyIcon();
                m_notifyicon.Text = "QuateVio - Right click for menu";
                m_notifyicon.Visible = true;
                System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(GdiForm));
                m_notifyicon.Icon = ((System.Drawing.Icon)(rm.GetObject("$this.Icon")));
                m_notifyicon.DoubleClick += new EventHandler(m_notifyicon_DoubleClick);
                //Create a context menu to use with the notification area icon
                ContextMenu cm = new ContextMenu();
                cm.MenuItems.Add(0, new MenuItem("Show", new EventHandler(this.Show_Click)));
                cm.MenuItems.Add(1, new MenuItem("Hide", new EventHandler(this.Hide_Click)));
                cm.MenuItems.Add(2, new MenuItem("Exit", new EventHandler(this.Exit_Click)));
                //Use the context menu with the notification area icon
                m_notifyicon.ContextMenu = cm;
            }
            control.LoadAll();
        }
        private void m_notifyicon_DoubleClick(object sender, EventArgs e) {
            base.Show();
        }
        /// <summary>
        /// Closing the form raises Closed, which reaches GdiForm_Closed and so
        /// control.exitQuatevio; Show, Hide and the icon's double-click only change visibility.
        /// </summary>
        protected void Exit_Click(object sender, EventArgs e) {
            this.Close();
        }
        protected void Hide_Click(object sender, EventArgs e) {
            this.Hide();
        }
        protected void Show_Click(object sender, EventArgs e) {
            base.Show();
        }
        private void GdiForm_Closed(object sender, System.EventArgs e) {
            // The icon is hidden first so it leaves the notification area before
            // control.exitQuatevio runs.
            if (m_notifyicon!=null) m_notifyicon.Visible = false;
            control.exitQuatevio();
        }
        public void HideNotifyIcon() {
            if (m_notifyicon != null) m_notifyicon.Visible = false;
        }
        /// <summary>
        /// Adds the browser as a child of this form between calls that focus the form, logs the
        /// browser's Focused state before and after, and finishes by activating the form.
        /// </summary>
        public void AddBrowser(System.Windows.Forms.WebBrowser axWebBrowser1) {
            this.Focus();
            Console.WriteLine(axWebBrowser1.Focused);
            this.Controls.Add(axWebBrowser1);
            this.Focus();
            Console.WriteLine(axWebBrowser1.Focused);
            this.Activate();
        }
        public void RemoveBrowser(System.Windows.Forms.WebBrowser axWebBrowser1) {
            this.Focus();
            this.Controls.Remove(axWebBrowser1);
            this.Focus();
        }
        public void SetCursor(Cursor newcursor) {
            this.Cursor = newcursor;
        }
        /// <summary>
        /// ShowMouse and HideMouse run Cursor.Show and Cursor.Hide on the UI thread through Invoke,
        /// because the poller calls them from its own thread. control.mouseHidden keeps the calls
        /// paired, since Windows counts Show and Hide and one extra Hide would need two Shows to
        /// undo.
        /// </summary>
        public void ShowMouse() {
            if (control.mouseHidden) {            
                this.Invoke(new MethodInvoker(System.Windows.Forms.Cursor.Show));
                control.mouseHidden = false;
            }
        }

        public void HideMouse() {
            if (!control.mouseHidden) {
                this.Invoke(new MethodInvoker(System.Windows.Forms.Cursor.Hide));
                control.mouseHidden = true;
            }
        }

        /// <summary>
        /// A hidden cursor reappears when the last move is under one second old; a visible one
        /// hides when the last move is over two seconds old and neither the skin editor nor the
        /// setup dialog is visible. With a last move at t = 0 s, polls up to t = 2 s keep it shown
        /// and the next poll hides it. While control.setupDialog is null the cursor is never
        /// hidden.
        /// </summary>
        public void ToggleMouse() {
            DateTime now = DateTime.Now;
            if (control.mouseHidden) {
                if (now.AddSeconds(-1) < control.lastMouseMove) {
                    ShowMouse();
                }
            } else {
                if (!control.mouseHidden) {
                    if (control.setupDialog!=null) {
                        if (!control.skinEditor.Visible&&!control.setupDialog.Visible) {
                            if (now.AddSeconds(-2) > control.lastMouseMove) {
                                HideMouse();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Left empty so the background is never erased on its own; together with the double buffer
        /// this avoids flicker, and the whole picture comes from OnPaint.
        /// </summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e) {

        }
        /// <summary>
        /// Logs each clip rectangle, turns on antialiasing for shapes and text, and lets the
        /// current screen draw onto the buffered Graphics; with no current screen nothing is drawn.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
            Graphics g;
            Console.WriteLine("X:" + e.ClipRectangle.X + " Y:" + e.ClipRectangle.Y + " W:" + e.ClipRectangle.Width + " H:" + e.ClipRectangle.Height);
            g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            if (control.currentForm != null) control.currentForm.DrawToGraphics(g);
        }
        private void textBox1_TextChanged(object sender, EventArgs e) {

        }
        /// <summary>
        /// The three key handlers forward to the current screen and mark the event handled, so the
        /// hidden text box does not insert the typed characters.
        /// </summary>
        public void textBox1_KeyDown(object sender, KeyEventArgs e) {
            control.currentForm.KeyDowned(sender, e);
            e.Handled = true;
        }
        public void textBox1_KeyPress(object sender, KeyPressEventArgs e) {
            control.currentForm.KeyPressed(sender, e);
            e.Handled = true;
        }
        public void textBox1_KeyUp(object sender, KeyEventArgs e) {
            control.currentForm.KeyUpped(sender, e);
            e.Handled = true;
        }
        private void GdiScreenForm_Load(object sender, EventArgs e) {

        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The key box is 0 by 0 pixels, so it can take keys while OnPaint owns the whole surface.
        /// The form's own KeyPress, KeyUp and KeyDown handlers are wired as well but are empty
        /// here, because keys normally go to the focused box.
        /// </summary>
        private void InitializeComponent() {

            this.textBox1 = new rentevex.GdiScreenKeys(this);
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(81, 43);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(0, 0);
            this.textBox1.TabIndex = 0;
            // 
            // GdiScreenForm
            // 
            this.ClientSize = new System.Drawing.Size(500, 266);
            this.Controls.Add(this.textBox1);
            this.Name = "GdiScreenForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "quatevio";
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.GdiScreenForm_MouseDoubleClick);
            this.HandleCreated += new System.EventHandler(this.GdiScreenForm_HandleCreated);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.GdiScreenForm_MouseClick);
            this.Closed += new System.EventHandler(this.GdiForm_Closed);
            this.Activated += new System.EventHandler(this.GdiForm_Activated);
            this.Deactivate += new System.EventHandler(this.GdiScreenForm_Deactivate);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.GdiScreenForm_MouseUp);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPressed);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KeyUpped);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GdiScreenForm_MouseMove);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.GdiScreenForm_KeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GdiScreenForm_MouseDown);
            this.Load += new System.EventHandler(this.GdiScreenForm_Load);
            this.textBox1.LostFocus += new System.EventHandler(this.textBox1_LostFocus);
            this.Shown += new System.EventHandler(this.GdiScreenForm_Shown);
            this.LostFocus += new System.EventHandler(this.GdiScreenForm_LostFocus);
            this.GotFocus += new System.EventHandler(this.GdiScreenForm_GotFocus);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
    /// <summary>
    /// Forwards key down, up and press to its form only while it has focus. The base handlers are
    /// not called, so this box raises no key events of its own.
    /// </summary>
    public class GdiScreenKeys : TextBox {
        GdiScreenForm gsf = null;
        public GdiScreenKeys(GdiScreenForm gsf) {
            this.gsf = gsf;
        }
        protected override void OnKeyDown(KeyEventArgs kevent) {
            if (this.Focused) gsf.textBox1_KeyDown(this, kevent);
        }
        protected override void OnKeyUp(KeyEventArgs kevent) {
            if (this.Focused) gsf.textBox1_KeyUp(this, kevent);
        }
        protected override void OnKeyPress(KeyPressEventArgs e) {
            if (this.Focused) gsf.textBox1_KeyPress(this, e);
        }
    }
}
