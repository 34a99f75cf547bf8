/*
 * Shows incoming bulletin-board comments in a borderless, balloon-shaped popup pinned to one
 * corner of a chosen monitor's working area. The DataScheduler's OnEnqueue event filters each
 * message, and OnSchedule pushes accepted ones into a concurrent queue and starts timerQueue; each
 * tick drains the queue into the browser control and calls ShowBalloon. ShowBalloon restarts the
 * display cycle: timerWait waits PopupTime seconds, then timerFade lowers the opacity until the
 * window hides. Hovering, tracked through hit-test messages, document mouse-over and timerKeep
 * polling, or the keep-visible menu holds that countdown off. Most menu handlers write their
 * change straight into Program.Preferences.BalloonWindow.
 */
namespace Ixrodor.Frontend.Views.BulletinBoard {
    using Ixrodor.Frontend.Configuration.Settings;
    using Ixrodor.Providers;
    using Nicort.Win32;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Media;
    using System.Windows.Forms;

    using Message = Ixrodor.Message;
    using WindowsMessage = System.Windows.Forms.Message;

    /// <summary>
    /// BalloonForm クラスの実装です。
    /// </summary>
    public partial class BalloonForm : Form, ILiveWindow {

        /// <summary>
        /// RADIUS is the corner radius, so each corner arc fits a 24 px square (LENGTH), and LENGTH
        /// is also how far the tail sticks out from the body.
        /// </summary>
        private const int RADIUS = 12;
        private const int LENGTH = RADIUS * 2;
        /// <summary>
        /// MARGIN (24 px) is used twice: as the corner resize zone in WndProc and as the horizontal
        /// gap from the screen edge in UpdatePosition.
        /// </summary>
        private const int MARGIN = LENGTH;

        /// <summary>
        /// Standard Win32 WM_NCHITTEST return codes; WndProc returns them so Windows treats the
        /// border as a resize edge.
        /// </summary>
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;

        /// <summary>
        /// Win32 ShowWindow and SetWindowPos flags that let the popup appear without taking focus.
        /// </summary>
        private const int SW_SHOWNOACTIVATE = 4;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;

        private readonly DataManager manager;
        private readonly DataScheduler scheduler;
        private readonly PostingManager postManager;
        /// <summary>
        /// Filled by scheduler_OnSchedule and drained by timerQueue_Tick, which can run on
        /// different threads, hence the concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<BbsCommentInfo> queue = new ConcurrentQueue<BbsCommentInfo>();
        /// <summary>
        /// The sound file path is read once here, when the form is built.
        /// </summary>
        private readonly SoundPlayer notifySound = new SoundPlayer(Program.Preferences.BalloonWindow.NotifySoundFilePath);

        private Screen attachedScreen;
        /// <summary>
        /// Which screen corner the balloon is anchored to; it drives hit testing, placement,
        /// Padding and the outline shape.
        /// </summary>
        private BalloonPosition position = Program.Preferences.BalloonWindow.Position;

        private bool mouseEntered;
        private bool silentMode;

        /// <summary>
        /// Stays ArticleKey.Invalid until the first first-retrieve message passes through
        /// scheduler_OnEnqueue.
        /// </summary>
        private ArticleKey initialArticle = ArticleKey.Invalid; // 最初に読み込んだ記事

        /// <summary>
        /// 新しい BalloonForm クラスのインスタンスを初期化します。
        /// </summary>
        public BalloonForm(DataManager manager) {
            this.manager = manager;
            this.scheduler = new DataScheduler(this.manager);
            this.postManager = new PostingManager(this.manager.ChannelManager, this.scheduler);

            // Must be set before InitializeComponent and the Width/Height assignments below,
            // because a resize calls UpdatePosition, which reads attachedScreen.
            this.attachedScreen = Screen.PrimaryScreen;

            InitializeComponent();

            // Other parts query "UI/LIVEMODE" through the DataManager; this window always answers
            // "mode=Balloon".
            this.manager.RegisterQueryHandler("UI/LIVEMODE", delegate(DataManager manager, string key, string query, string[] args) {
                return "mode=" + LiveChatMode.Balloon.ToString();
            });

            this.scheduler.OnEnqueue += this.scheduler_OnEnqueue;
            this.scheduler.OnSchedule += this.scheduler_OnSchedule;

            this.browser.MouseWheel += this.browser_MouseWheel;
            // Hovering over the HTML content counts as entering the balloon, just like a hit test
            // on the frame.
            this.browser.Document.MouseOver += this.Document_MouseOver;

            // These assignments raise Resize, so the saved size is clamped and snapped to the
            // anchored corner right away.
            this.Width = Program.Preferences.BalloonWindow.WindowWidth;
            this.Height = Program.Preferences.BalloonWindow.WindowHeight;
        }

        private void BalloonForm_Load(object sender, EventArgs e) {
            // The board has to be set before Configure so the browser control renders with this
            // board's context.
            this.browser.ContextBoard = this.manager.Board;
            this.browser.Configure(Program.Preferences.BalloonWindow.Browser, this.fontMain.Font);
            // Hides the horizontal scrollbar, since the balloon is narrow and the width can only
            // change by resizing.
            this.browser.Document.Body.Style += "; overflow-x:hidden;";

            // Copies the applied font back into the dialog so the font dialog and the size menu
            // start from what is actually shown.
            this.fontMain.Font = this.browser.Font;

            // Color.FromArgb(int) takes the top byte as alpha, so a stored value with no alpha
            // byte would come out fully transparent; re-wrapping with 255 makes it opaque. The
            // property setters also write the colors back to preferences.
            this.BorderColor = Color.FromArgb(255, Color.FromArgb(Program.Preferences.BalloonWindow.BorderColor));
            this.BackgroundColor = Color.FromArgb(255, Color.FromArgb(Program.Preferences.BalloonWindow.BackgroundColor));
            this.NewArrivalColor = Color.FromArgb(255, Color.FromArgb(Program.Preferences.BalloonWindow.NewArrivalColor));

            this.menuSoundEnabled.Checked = Program.Preferences.BalloonWindow.NotifySoundEnabled;
            this.menuColorful.Checked = Program.Preferences.BalloonWindow.Browser.Colorful;
            this.menuShowImage.Checked = this.browser.ShowImage;
            this.menuSimpleMode.Checked = this.browser.SimpleMode;

            // Creates the first pair of sections before the scheduler starts, so the first
            // comments have a place to go.
            this.RenewalSection();
            this.scheduler.PrepareAndStartOrError();

            // The designer sets TopMost to true; when the saved preference differs, the pin
            // handler is reused to flip the flag, the preference and the pin icon together.
            if (this.TopMost != Program.Preferences.BalloonWindow.AlwaysInFront) {
                imagePin_Click(null, null);
            }
        }

        /// <summary>
        /// The close is not cancelled: the window and tray icon are hidden first so nothing stays
        /// on screen while the manager and scheduler shut down asynchronously.
        /// </summary>
        private void BalloonForm_FormClosing(object sender, FormClosingEventArgs e) {
            this.Hide();
            this.trayIcon.Visible = false;

            this.manager.ShutdownAsync();
            this.scheduler.ShutdownAsync();
        }

        private void BalloonForm_FormClosed(object sender, FormClosedEventArgs e) {
        }

        /// <summary>
        /// モードを取得します。
        /// </summary>
        public LiveChatMode Mode {
            get { return LiveChatMode.Balloon; }
        }

        /// <summary>
        /// ウインドウを取得します。
        /// </summary>
        public IWin32Window LiveForm {
            get { return this; }
        }

        /// <summary>
        /// データマネージャを取得します。
        /// </summary>
        public DataManager DataManager {
            get { return this.manager; }
        }

        /// <summary>
        /// データスケジューラーを取得します。
        /// </summary>
        public DataScheduler DataScheduler {
            get { return this.scheduler; }
        }

        /// <summary>
        /// The form has no border, so resizing is done by answering WM_NCHITTEST ourselves. Only
        /// the edges away from the anchored corner can be dragged, because UpdatePosition snaps the
        /// window back to its corner after every resize.
        /// </summary>
        protected override void WndProc(ref WindowsMessage m) {
            if (m.Msg == User32.WM_NCHITTEST) {
                // The base result stays in place whenever the cursor is not near a resize edge.
                base.WndProc(ref m);

                Point origin = this.DesktopLocation;

                // Converts screen coordinates to window-relative ones.
                int x = Windowsx.GET_X_LPARAM(m) - origin.X;
                int y = Windowsx.GET_Y_LPARAM(m) - origin.Y;

                int right, bottom;
                int hitX, hitY, hitCorner;

                switch (this.position) {
                    case BalloonPosition.TopLeft:
                        right = this.Width;
                        bottom = this.Height;
                        hitX = HTRIGHT;
                        hitY = HTBOTTOM;
                        hitCorner = HTBOTTOMRIGHT;
                        break;

                    case BalloonPosition.TopRight:
                        right = 0;
                        bottom = this.Height;
                        hitX = HTLEFT;
                        hitY = HTBOTTOM;
                        hitCorner = HTBOTTOMLEFT;
                        break;

                    case BalloonPosition.BottomLeft:
                        right = this.Width;
                        bottom = 0;
                        hitX = HTRIGHT;
                        hitY = HTTOP;
                        hitCorner = HTTOPRIGHT;
                        break;

                    case BalloonPosition.BottomRight:
                        right = 0;
                        bottom = 0;
                        hitX = HTLEFT;
                        hitY = HTTOP;
                        hitCorner = HTTOPLEFT;
                        break;

                    // An unknown position keeps the base result and skips the mouse-over handling
                    // below.
                    default:
                        return;
                }

                // The corner zone is a diamond: Manhattan distance up to 24. Example for TopLeft
                // with a 284×120 window: cursor (270,110) gives 14+10=24, so HTBOTTOMRIGHT; cursor
                // (282,50) gives 72, but the x distance is 2 < 5, so HTRIGHT.
                if (Math.Abs(x - right) + Math.Abs(y - bottom) <= MARGIN) {
                    m.Result = (IntPtr)hitCorner;
                }
                else if (Math.Abs(x - right) < 5) {
                    m.Result = (IntPtr)hitX;
                }
                else if (Math.Abs(y - bottom) < 5) {
                    m.Result = (IntPtr)hitY;
                }

                // Every hit test over the window also counts as the mouse entering it.
                this.Document_MouseOver(null, null);
            }
            else {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Only the first entry restarts the display; further moves do nothing until timerKeep sees
        /// the cursor leave.
        /// </summary>
        private void Document_MouseOver(object sender, EventArgs e) {
            if (!this.MouseEntered) {
                this.MouseEntered = true;
                this.ShowBalloon();
            }
        }

        /// <summary>
        /// Runs every 500 ms while MouseEntered is true. The cursor is turned into window
        /// coordinates and tested against the balloon-shaped Region, so the cut-away corners and
        /// the tail notch count as outside.
        /// </summary>
        private void timerKeep_Tick(object sender, EventArgs e) {
            Point location = Cursor.Position;

            location.X -= this.Location.X;
            location.Y -= this.Location.Y;

            if (!this.Region.IsVisible(location)) {
                // Setting this to false stops timerKeep, and ShowBalloon then starts the
                // wait-and-fade countdown again.
                this.MouseEntered = false;
                this.ShowBalloon();
            }
            else {
                // Sets the field directly, so the timer, which is already running, is not touched.
                if (!mouseEntered) {
                    mouseEntered = true;
                }
            }
        }

        private void BalloonForm_Paint(object sender, PaintEventArgs e) {
            // An endOffset of -1 pulls the right and bottom edges in by one pixel compared with
            // the Region path, so more of the 3 px stroke on those edges lands inside the window.
            var shapePath = this.getShapePath(0f, -1);

            using (var borderPen = new Pen(this.colorBorder.Color, 3)) {
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

                e.Graphics.DrawPath(borderPen, shapePath);
            }
        }

        private void BalloonForm_Resize(object sender, EventArgs e) {
            this.UpdatePosition();
        }

        private void BalloonForm_ResizeBegin(object sender, EventArgs e) {
        }

        /// <summary>
        /// The size is saved only when a drag ends, not on every Resize.
        /// </summary>
        private void BalloonForm_ResizeEnd(object sender, EventArgs e) {
            Program.Preferences.BalloonWindow.WindowWidth = this.Width;
            Program.Preferences.BalloonWindow.WindowHeight = this.Height;
        }

        private void browser_MouseWheel(object sender, MouseEventArgs e) {
            // Auto-scroll is kept on only while the view is at the bottom. Example: with a scroll
            // height of 500 and a client height of 59, it stays on only while ScrollTop is 441 or
            // more.
            if (this.browser.Document.Body.ScrollTop >= this.browser.Document.Body.ScrollRectangle.Height - this.browser.ClientSize.Height) {
                this.browser.AutoScroll = true;
            }
            else {
                this.browser.AutoScroll = false;
            }
        }

        private void BalloonForm_VisibleChanged(object sender, EventArgs e) {
            // While hidden, hover tracking and both display timers are stopped, so nothing keeps
            // ticking for a window that isn't shown.
            if (!this.Visible) {
                this.MouseEntered = false;
                this.timerFade.Stop();
                this.timerWait.Stop();
            }
        }

        private void menuExit_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// A left click only hides the window and turns on silent mode; incoming comments keep
        /// queuing, and timerQueue_Tick reports how many are waiting through the tray icon.
        /// </summary>
        private void imageClose_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                this.Hide();
                this.silentMode = true;

                trayIcon.BalloonTipText = "サイレントモードです。";
                trayIcon.ShowBalloonTip(1000);
            }
        }

        private void imageClose_MouseDoubleClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                this.Close();
            }
        }

        private void imageSettings_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                (sender as Control).ContextMenuStrip.Show(sender as Control, e.Location);
            }
        }

        private void imagePencil_Click(object sender, EventArgs e) {
            this.postManager.Show(this);
        }

        private void scheduler_OnEnqueue(ref Message message, bool timeover) {
            // Marks whether this message is one this client posted; CheckAndRemove receives the
            // article key and the message.
            message.MyComment = postManager.CheckAndRemove(message.ArticleKey, message);

            // Messages treated as the user's own skip the NG, first-retrieve and late-arrival
            // checks below.
            if (Program.Preferences.TreatAsMyComment(message))
            {
                return;
            }

            // The NG processor can clear the message through the ref parameter; the method then
            // stops.
            Program.Preferences.NgSettings.ProcessMessage(LiveChatMode.Balloon, ref message);
            if (message == null) {
                return;
            }

            // Only messages from a first retrieve go on to the initial-article and late-arrival
            // checks; all others pass through unchanged.
            if (!message.Source.Type.IsFirstRetrieve()) {
                return;
            }

            // The first such message fixes initialArticle and is always let through.
            if (this.initialArticle == ArticleKey.Invalid) {
                lock (this) {
                    this.initialArticle = message.ArticleKey;
                }
                return;
            }

            // A late (timeover) message is cleared through the ref parameter unless it belongs to
            // the first article or is a reply to the user.
            if (timeover && message.ArticleKey != this.initialArticle && !Program.Preferences.TreatAsReplyToMe(message)) {
                message = null;
            }
        }

        private void scheduler_OnSchedule(Message message) {
            // Flags a reply to one of this client's own posts before the comment is queued.
            message.ReplyToMe = postManager.PointsToPostedComment(message.ArticleKey, message.Body);
            this.queue.Enqueue(new BbsCommentInfo(message));

            // The timer is started from inside the delegate passed to FormUtility.InvokeAsync with
            // this form. It is started only when idle, so a burst of messages leads to one queue
            // tick.
            FormUtility.InvokeAsync(this, new MethodInvoker(delegate() {
                if (!this.timerQueue.Enabled) {
                    this.timerWait.Stop();
                    // Keep-visible only stops the balloon fading (ShowBalloon); new comments are
                    // still shown.
                    this.timerQueue.Start();
                }
            }));

            // The sound plays once for each scheduled message.
            if (Program.Preferences.BalloonWindow.NotifySoundEnabled) {
                notifySound.Play();
            }
        }

        /// <summary>
        /// Drains the queue into the browser and shows the balloon. ShowBalloon stops timerQueue,
        /// so each start gives one drain; the next OnSchedule starts it again.
        /// </summary>
        private void timerQueue_Tick(object sender, EventArgs e) {
            // In silent mode the comments stay queued, and the tray balloon shows how many there
            // are.
            if (this.silentMode) {
                this.trayIcon.BalloonTipText = this.queue.Count.ToString() + " 個のレスが表示待ちです。";
                this.trayIcon.ShowBalloonTip(1000);
                this.timerQueue.Stop();
                return;
            }

            // When the balloon is hidden or fading, a fresh highlighted section is opened so this
            // batch is marked as new.
            if (this.Visible == false || this.timerFade.Enabled) {
                this.RenewalSection();
            }

            // Comments are appended in ascending Number order, whatever order they were queued in.
            foreach (var bbsComment in this.queue.Flush().OrderBy((item) => { return item.Number; })) {
                this.browser.AppendMessage(bbsComment, Program.Preferences.BalloonWindow.Browser.Colorful);

                // timerQueue.Tag remembers the last article shown, so the article lookup and title
                // change happen only when the article changes.
                if (!bbsComment.ArticleKey.Equals(this.timerQueue.Tag)) {
                    var article = Service.SearchArticle(bbsComment.ArticleKey);
                    this.timerQueue.Tag = bbsComment.ArticleKey;
                    this.Title = article.Title;
                }
            }

            // After a fresh section, the view jumps to the bottom and auto-scroll is turned back
            // on, even if the user had scrolled up.
            if (this.Visible == false || this.timerFade.Enabled) {
                this.browser.Document.Body.ScrollTop = this.browser.Document.Body.ScrollRectangle.Height;
                this.browser.AutoScroll = true;
            }

            this.ShowBalloon();
        }

        string Title {
            get { return this.title1.Text; }
            // Both labels always show the same article title.
            set { this.title1.Text = this.title2.Text = value; }
        }

        /// <summary>
        /// Setting this property starts or stops the timerKeep hover poll to match the value.
        /// </summary>
        private bool MouseEntered {
            get {
                return mouseEntered;
            }
            set {
                if (value)
                {
                    timerKeep.Start();
                }
                else
                {
                    timerKeep.Stop();
                }
                this.mouseEntered = value;
            }
        }

        public Color BorderColor {
            get {
                return colorBorder.Color;
            }
            set  {
                colorBorder.Color = value;
                // Besides storing the color, every set persists it to preferences.
                Program.Preferences.BalloonWindow.BorderColor = value.ToRgb();
            }
        }

        public Color BackgroundColor {
            get {
                return BackColor;
            }
            set {
                // Form.BackColor rejects transparent colors, so the alpha is forced to 255; the
                // browser gets the value as given.
                BackColor = Color.FromArgb(255, value);
                browser.BackgroundColor = value;
                Program.Preferences.BalloonWindow.BackgroundColor = value.ToRgb();
            }
        }

        public Color NewArrivalColor {
            get {
                return colorNewArrival.Color;
            }
            set {
                colorNewArrival.Color = value;
                Program.Preferences.BalloonWindow.NewArrivalColor = value.ToRgb();
            }
        }

        //
        // 表示を管理するメソッドだよおおおおおお
        //
        private void ShowBalloon() {
            // Each call restarts the cycle: any fade and any pending queue tick are cancelled.
            this.timerFade.Stop();
            this.timerQueue.Stop();

            // While the mouse is over the balloon or keep-visible is checked, no fade countdown
            // runs at all.
            if (this.MouseEntered || menuKeepVisible.Checked) {
                this.timerWait.Stop();
            }
            else {
                // PopupTime is in seconds; for example, 5 becomes 5000 ms.
                this.timerWait.Interval = Program.Preferences.BalloonWindow.PopupTime * 1000;
                this.timerWait.Start();
            }

            // Restores the opacity that timerFade may have lowered.
            this.Opacity = Program.Preferences.BalloonWindow.Opacity;
            this.UpdatePosition();

            if (!this.Visible) {
                // SW_SHOWNOACTIVATE shows the window without taking focus from the active
                // application.
                User32.ShowWindow(this.Handle, SW_SHOWNOACTIVATE);
            }
            // Passes the current bounds with SWP_NOACTIVATE so activation does not change.
            User32.SetWindowPos(this.Handle, this.TopMost ? User32.HWND_TOPMOST : User32.HWND_TOP, this.Left, this.Top, this.Width, this.Height, SWP_NOZORDER | SWP_NOACTIVATE);
        }

        private void RenewalSection() {
            HtmlElement section1, section2;
            // The browser returns two new elements; section1 gets the new-arrival background, and
            // both get the same left indent.
            this.browser.AppendSection(out section1, out section2);

            section2.Style = "padding-left:9px;";
            section1.Style = "padding-left:9px; padding-bottom:4px; background-color:#" + this.colorNewArrival.Color.ToRgbHex() + ";";
        }

        /// <summary>
        /// Acts as a one-shot: the wait ends and the fade begins.
        /// </summary>
        private void timerWait_Tick(object sender, EventArgs e) {
            this.timerWait.Stop();
            this.timerFade.Start();
        }

        private void timerFade_Tick(object sender, EventArgs e) {
            // Opacity falls geometrically every 20 ms. From 1.0 it takes 44 ticks (0.9^44 ≈
            // 0.0097), about 0.9 s, to drop below 0.01 and hide.
            this.Opacity *= 0.90;
            if (this.Opacity < 0.01) {
                this.Hide();
            }
        }

        private void BalloonForm_TextChanged(object sender, EventArgs e) {
            // The title is cut to 52 characters, so with " - Nicort" (9) the tray tooltip is at
            // most 61 characters, under the NotifyIcon 63-character limit.
            this.trayIcon.Text = this.Text.Substring(0, Math.Min(52, this.Text.Length)) + " - Nicort";
            this.trayIcon.BalloonTipTitle = this.Text;
        }

        private void trayIcon_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                // A left click on the tray icon does the same as clicking its balloon tip.
                this.trayIcon_BalloonTipClicked(sender, e);
            }
        }

        private void trayIcon_BalloonTipClicked(object sender, EventArgs e) {
            // Leaves silent mode, drains any queued comments at once, then brings the window
            // forward.
            this.silentMode = false;
            this.timerQueue_Tick(sender, e);
            User32.SetForegroundWindow(this.Handle);
        }

        private void UpdatePosition() {
            Rectangle client = attachedScreen.WorkingArea;

            int width = this.Width;
            int height = this.Height;

            // The size is first clamped to the working area and then raised to MinimumSize
            // (160×120), so on a very small screen the minimum wins.
            width = Math.Min(width, client.Width);
            height = Math.Min(height, client.Height);

            width = Math.Max(width, this.MinimumSize.Width);
            height = Math.Max(height, this.MinimumSize.Height);

            // The window sits flush with the top or bottom of the working area and 24 px in from
            // the side. Example: with a 1920×1040 working area at (0,0) and a 284×120 window,
            // BottomRight gives (1612, 920).
            switch (this.position) {
                case BalloonPosition.TopLeft:
                    this.SetBounds(client.Left + MARGIN, client.Top, width, height);
                    break;

                case BalloonPosition.TopRight:
                    this.SetBounds(client.Right - width - MARGIN, client.Top, width, height);
                    break;

                case BalloonPosition.BottomLeft:
                    this.SetBounds(client.Left + MARGIN, client.Bottom - height, width, height);
                    break;

                case BalloonPosition.BottomRight:
                    this.SetBounds(client.Right - width - MARGIN, client.Bottom - height, width, height);
                    break;
            }

            // The region and border depend on the size and position, so both are rebuilt and
            // repainted.
            this.updateRegion();
            this.Refresh();
        }

        private void updateRegion() {
            Padding padding = Padding.Empty;

            switch (this.position) {
                case BalloonPosition.TopLeft:
                case BalloonPosition.TopRight:
                    // Padding marks the 24 px strip on the side where the tail is drawn.
                    padding.Top = LENGTH;
                    break;

                case BalloonPosition.BottomLeft:
                case BalloonPosition.BottomRight:
                    padding.Bottom = LENGTH;
                    break;
            }

            this.Padding = padding;
            var shapePath = this.getShapePath(0, 0);
            // Clips the window to the balloon outline; this same Region is what timerKeep tests
            // the cursor against.
            this.Region = new Region(shapePath);
        }

        /// <summary>
        /// Builds the balloon outline: a rounded rectangle with a triangular tail pointing toward
        /// the anchored screen edge. expand grows the shape outward on all sides, and endOffset
        /// moves only the right and bottom edges.
        /// </summary>
        private GraphicsPath getShapePath(float expand, int endOffset) {
            var path = new GraphicsPath();

            float left = -expand, top = -expand;
            float right = expand + endOffset + this.Width;
            float bottom = expand + endOffset + this.Height;

            // The body gives up LENGTH pixels on the tail side, so the tail fits inside the window
            // bounds.
            switch (this.position) {
                case BalloonPosition.TopLeft:
                case BalloonPosition.TopRight:
                    top += LENGTH;
                    break;

                case BalloonPosition.BottomLeft:
                case BalloonPosition.BottomRight:
                    bottom -= LENGTH;
                    break;
            }

            float startX, startY, tipX, tipY, endX, endY;

            // The tail base spans 32 to 64 px from the anchored side, and its tip is 24 px from
            // that side. Start and end are swapped for bottom positions because the bottom edge is
            // drawn right to left.
            switch (this.position) {
                case BalloonPosition.TopLeft:
                    startX = left + 32;
                    tipX = left + LENGTH;
                    endX = left + 64;
                    break;

                case BalloonPosition.BottomLeft:
                    startX = left + 64;
                    tipX = left + LENGTH;
                    endX = left + 32;
                    break;

                case BalloonPosition.TopRight:
                    startX = right - 64;
                    tipX = right - LENGTH;
                    endX = right - 32;
                    break;

                case BalloonPosition.BottomRight:
                    startX = right - 32;
                    tipX = right - LENGTH;
                    endX = right - 64;
                    break;

                default:
                    throw new ArgumentException();
            }

            // The tip reaches LENGTH beyond the body edge, which is exactly the window edge.
            // Example, BottomRight with 284×120: bottom is 96, start (252,96), tip (260,120), end
            // (220,96).
            switch (this.position) {
                case BalloonPosition.TopLeft:
                case BalloonPosition.TopRight:
                    startY = top;
                    tipY = top - LENGTH;
                    endY = top;
                    break;

                case BalloonPosition.BottomLeft:
                case BalloonPosition.BottomRight:
                    startY = bottom;
                    tipY = bottom + LENGTH;
                    endY = bottom;
                    break;

                default:
                    throw new ArgumentException();
            }

            // The outline is drawn clockwise from the bottom-right corner; GraphicsPath joins each
            // arc to the next figure with straight edges.
            path.AddArc(right - RADIUS * 2, bottom - RADIUS * 2, RADIUS * 2, RADIUS * 2, 0, 90);

            // Bottom tails go between the bottom-right and bottom-left arcs.
            switch (this.position) {
                case BalloonPosition.BottomLeft:
                case BalloonPosition.BottomRight:
                    path.AddLine(startX, startY, tipX, tipY);
                    path.AddLine(tipX, tipY, endX, endY);
                    break;
            }

            path.AddArc(left, bottom - RADIUS * 2, RADIUS * 2, RADIUS * 2, 90, 90);
            path.AddArc(left, top, RADIUS * 2, RADIUS * 2, 180, 90);

            // Top tails go between the top-left and top-right arcs.
            switch (this.position) {
                case BalloonPosition.TopLeft:
                case BalloonPosition.TopRight:
                    path.AddLine(startX, startY, tipX, tipY);
                    path.AddLine(tipX, tipY, endX, endY);
                    break;
            }

            path.AddArc(right - RADIUS * 2, top, RADIUS * 2, RADIUS * 2, 270, 90);

            path.CloseFigure();
            return path;
        }

        private void menuSetPosition_Click(object sender, EventArgs e) {
            // The designer stores the enum name in each position item's Tag, so Enum.Parse turns
            // "TopRight" into BalloonPosition.TopRight.
            this.position = (BalloonPosition)Enum.Parse(typeof(BalloonPosition), (sender as ToolStripItem).Tag.ToString());
            Program.Preferences.BalloonWindow.Position = this.position;
            this.UpdatePosition();
        }

        private void menuSetDelayTime_Click(object sender, EventArgs e) {
            var delayForm = new DelayModeForm(this.scheduler);
            delayForm.ShowDialog(this);
            // Runs only after the modal delay dialog has closed.
            postManager.CheckCondition(this, false);
        }

        private void menuSelectMonitor_DropDownOpening(object sender, EventArgs e) {
            ToolStripMenuItem menu = (ToolStripMenuItem)sender;

            // Removes the monitor entries added last time (only those have a Tag) and keeps the
            // untagged current-monitor label and separator. The list is copied with ToArray so
            // removing items doesn't disturb the loop.
            foreach (ToolStripItem item in menu.DropDownItems.Cast<ToolStripItem>().ToArray()) {
                if (item.Tag != null) {
                    menu.DropDownItems.Remove(item);
                }
            }

            menuCurrentMonitor.Text = GetReadableDeviceName(attachedScreen.DeviceName) + " に表示中";

            // Monitors are listed left to right by X position, each tagged with its device name so
            // the click handler can find it again.
            foreach (Screen screen in Screen.AllScreens.OrderBy((s) => { return s.Bounds.X; })) {
                string deviceName = GetReadableDeviceName(screen.DeviceName);
                string title = string.Format(
                    "{0} {1}x{2}",
                    deviceName, screen.Bounds.Width, screen.Bounds.Height);

                if (screen.Primary) {
                    title += " （プライマリ）";
                }

                ToolStripMenuItem item = new ToolStripMenuItem(title);
                item.Tag = screen.DeviceName;
                menu.DropDownItems.Add(item);
            }
        }

        private void menuSelectMonitor_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            // The screen is looked up again by device name; if that monitor is gone since the menu
            // was built, nothing changes. The choice is not saved to preferences.
            var screen = Screen.AllScreens
                .Where((s) => { return s.DeviceName == e.ClickedItem.Tag.ToString(); })
                .FirstOrDefault();

            if (screen != null) {
                this.attachedScreen = screen;
                this.UpdatePosition();
            }
        }

        private static string GetReadableDeviceName(string deviceName) {
            // Strips the leading backslashes and dots of a Windows display name, so "\\.\DISPLAY1"
            // becomes "DISPLAY1".
            return deviceName.TrimStart('\\', '.');
        }

        private void imagePin_Click(object sender, EventArgs e) {
            // Flips always-on-top and persists it; the pin's InitialImage and ErrorImage hold the
            // green (on) and gray (off) icons.
            Program.Preferences.BalloonWindow.AlwaysInFront = !TopMost;
            TopMost = Program.Preferences.BalloonWindow.AlwaysInFront;

            if (TopMost) {
                imagePin.Image = imagePin.InitialImage;
            }
            else {
                imagePin.Image = imagePin.ErrorImage;
            }
        }

        private void ApplyFontSettings() {
            // The browser font is built from the saved font settings, with the dialog's current
            // font passed in as a base.
            this.browser.Font = Program.Preferences.BalloonWindow.Browser.Font.CreateFont(this.fontMain.Font);
        }

        private void menuConfigFont_Click(object sender, EventArgs e) {
            if (this.fontMain.ShowDialog(this) == DialogResult.OK) {
                Program.Preferences.BalloonWindow.Browser.Font.Import(this.fontMain.Font);
                this.ApplyFontSettings();
            }
        }

        private void menuSetFontSize_Click(object sender, EventArgs e) {
            // The item text is "<size> pt", so the number before the first space is the size; for
            // example, "14 pt" gives 14.
            float fontSize = float.Parse((sender as ToolStripMenuItem).Text.Split(' ')[0]);
            // Keeping the dialog font in step means a later font dialog opens at this size.
            this.fontMain.Font = new Font(this.fontMain.Font.FontFamily, fontSize);
            Program.Preferences.BalloonWindow.Browser.Font.Size = fontSize;
            this.ApplyFontSettings();
        }

        private void menuShowImage_Click(object sender, EventArgs e) {
            // CheckOnClick has already flipped Checked by the time Click fires, so Checked is the
            // new state.
            this.browser.ShowImage = this.menuShowImage.Checked;
            Program.Preferences.BalloonWindow.Browser.ShowImage = this.menuShowImage.Checked;
        }

        private void menuSimpleMode_Click(object sender, EventArgs e) {
            this.browser.SimpleMode = this.menuSimpleMode.Checked;
            Program.Preferences.BalloonWindow.Browser.SimpleMode = this.menuSimpleMode.Checked;
        }

        private void menuColorful_Click(object sender, EventArgs e) {
            // Only the preference changes; the setting is read in timerQueue_Tick for each
            // appended comment.
            Program.Preferences.BalloonWindow.Browser.Colorful = this.menuColorful.Checked;
        }

        private void menuChangeBorderColor_Click(object sender, EventArgs e) {
            if (colorBorder.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
                this.BorderColor = colorBorder.Color;
                this.Refresh();
            }
        }

        private void menuChangeBackgroundColor_Click(object sender, EventArgs e) {
            // A new dialog is created each time and starts from the current background color.
            var colorBg = new ColorDialog();
            colorBg.Color = this.BackgroundColor;
            if (colorBg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
                this.BackgroundColor = colorBg.Color;
                this.Refresh();
            }
        }

        private void menuChangeNewArrivalColor_Click(object sender, EventArgs e) {
            if (colorNewArrival.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
                this.NewArrivalColor = colorNewArrival.Color;
            }
        }

        /// <summary>
        /// Opens a non-modal product window with an empty second argument.
        /// </summary>
        private void menuAdvertise_Click(object sender, EventArgs e) {
            // The Windows Forms copy of the search window, owned by this window.
            new ProductForm(this.manager, "").Show(this);
        }

        private void menuKeepVisible_Click(object sender, EventArgs e) {
            // Checked has already been toggled, so ShowBalloon either cancels or restarts the fade
            // countdown; the balloon is shown either way.
            this.ShowBalloon();
        }

        private void menuSoundEnabled_Click(object sender, EventArgs e) {
            Program.Preferences.BalloonWindow.NotifySoundEnabled = this.menuSoundEnabled.Checked;
        }

        /// <summary>
        /// The ILiveWindow events and methods forward to the Form's own events, Show, Hide and
        /// Close.
        /// </summary>
        event FormClosingEventHandler ILiveWindow.FormClosing {
            add { this.FormClosing += value; }
            remove { this.FormClosing -= value; }
        }

        event FormClosedEventHandler ILiveWindow.FormClosed {
            add { this.FormClosed += value; }
            remove { this.FormClosed -= value; }
        }

        void ILiveWindow.Show() {
            base.Show();
        }

        void ILiveWindow.Hide() {
            this.Hide();
        }

        void ILiveWindow.Close() {
            this.Close();
        }
    }

}
