/*
 * Runs the borderless overlay window that is created with the WS_EX_LAYERED style and has a
 * context menu for display settings. Most menu handlers either raise an event for the owner to
 * apply (font size, frame rate, view style, status dump) or write straight into
 * OverlayForm.Settings or CurrentLiveStyleSettings. Window handle, bounds, topmost choice and
 * focus state are copied into fields on the UI thread so that other threads can read them through
 * WindowHandle, GetBounds, AlwaysOnTop and ReadyToInput. WndProc hands hit testing and mouse
 * messages to subscribers before default handling. CurrentLiveStyleSettings must be assigned by
 * the owner before the menus that use it are opened or clicked.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Configuration;

namespace Ixrodor.Frontend {
    using Configuration.Settings;
    using Configuration.Settings.LiveStyles;
    using Providers;

    /// <summary>
    /// 描画用のウインドウをインスタンス化するクラスです。
    /// </summary>
    public partial class OverlayForm : Form {
        /// <summary>設定ファイルのショートカットです。</summary>
        public static OverlayWindow Settings {
            // Resolved through Program.Preferences on every access rather than stored in a field.
            get { return Program.Preferences.OverlayWindow; }
        }

        /// <summary>
        /// Kept so that the posting form can be given its ChannelManager.
        /// </summary>
        private DataManager manager;

        /// <summary>
        /// このウインドウをコンストラクトします。
        /// </summary>
        public OverlayForm( DataManager manager ) {
            this.manager = manager;
            this.InitializeComponent();
            // The saved topmost choice seeds both the cached flag and the menu check; the menu
            // item uses CheckOnClick, so later clicks toggle Checked before its handler runs.
            this.alwaysontop = Program.Preferences.OverlayWindow.AlwaysOnTop;
            this.AlwaysTopMostMenuItem.Checked = this.alwaysontop;
            this.ShowImageMenuItem.Checked = Program.Preferences.ShowImage;

            // A missing or empty FontSizeList setting falls back to the built-in list.
            string fontStr = ConfigurationManager.AppSettings["FontSizeList"];
            if (fontStr == null || fontStr.Length == 0) {
                fontStr = "8,10,12,14,16,24,28,32,36,40,44,48,56,64,72,80";
            }
            // Each comma-separated entry is trimmed and blank entries are skipped, so "10, ,12"
            // yields exactly two items, "10 pt" and "12 pt".
            foreach (string sz in fontStr.Split( ',' )) {
                string sz2 = sz.Trim();
                if (sz2.Length == 0) continue;
                ToolStripMenuItem tm = new ToolStripMenuItem( sz2 + " pt" );
                tm.Click += new EventHandler( this.ChangeFontSizeMenuItem_Click );
                // The trimmed text becomes the Tag that ChangeFontSizeMenuItem_Click later reads
                // with int.Parse, so entries must be plain integers.
                tm.Tag = sz2;
                // Matches by text: a size of 12f prints as "12" and is checked, but an entry
                // written as "12.0" would not be.
                if (OverlayForm.Settings.Font.Size.ToString() == sz2) {
                    tm.Checked = true;
                }
                this.ChangeFontSizeMenuItem.DropDownItems.Add( tm );
            }

            // Lets a posting form that is open refresh its article list when the channel manager
            // reports a joined article.
            manager.ChannelManager.OnJoinArticle += new ArticleHandler( ChannelManager_OnJoinArticle );
        }

        /// <summary>
        /// このウインドウが作成された時に位置とボーダーの調整を行うハンドラです。
        /// </summary>
        private void OverlayForm_Load( object sender, EventArgs e ) {
            // Restores the saved position, passing the current bounds to Settings.Position to work
            // out the bounds to apply.
            this.DesktopBounds = OverlayForm.Settings.Position.GetProperBounds( this.DesktopBounds );
            // Runs the resize logic once so the minimum size is enforced and subscribers receive
            // the starting bounds and size.
            this.OverlayForm_Resize( sender, e );
        }

        /// <summary>
        /// このウインドウが破棄される時に位置の記録を行うハンドラです。
        /// </summary>
        private void OverlayForm_FormClosing( object sender, FormClosingEventArgs e ) {
            // Only a normal-state window is saved, so minimized or maximized bounds never replace
            // the stored position.
            if (this.WindowState == FormWindowState.Normal) {
                OverlayForm.Settings.Position.Bounds = this.DesktopBounds;
            }
        }

        /// <summary>コンテキストメニューの「閉じる」のクリック時の動作です。</summary>
        private void menuClose_Click( object sender, EventArgs e ) {
            this.Hide();
            this.Close();
        }


        /// <summary>このウインドウのハンドルのキャッシュです。</summary>
        IntPtr wndhandle = IntPtr.Zero;

        /// <summary>このウインドウが常に最前面にあるかどうかのフラグです。</summary>
        volatile bool alwaysontop;

        /// <summary>このウインドウが入力を受け付ける状態かどうかのフラグです。</summary>
        volatile bool havingfocus = false;

        /// <summary>このウインドウの位置とサイズです。マルチスレッド間で読み出すためにキャッシュしておきます。</summary>
        Rectangle bounds;

        /// <summary>このウインドウがサイズ変更中かどうかのフラグです。</summary>
        public bool Resizing;


        #region Runtime Styles
        /// <summary>
        /// Windowsが管理しているウインドウのハンドルを作成時にキャッシュしておきます。
        /// </summary>
        protected override void CreateHandle() {
            base.CreateHandle();
            // The Handle property should not be read from other threads, so the value is cached
            // here and WindowHandle returns the cached copy.
            wndhandle = Handle; // get handle from Windows and cache
        }

        /// <summary>
        /// Windowsが管理しているウインドウのハンドルを破棄時にキャッシュから外しておきます。
        /// </summary>
        protected override void DestroyHandle() {
            // reset cache
            this.wndhandle = IntPtr.Zero;
            base.DestroyHandle();
        }

        /// <summary>
        /// デフォルトからの拡張スタイルに WS_EX_LAYERED を追加します。
        /// </summary>
        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                // Added at creation time so the window is created as a layered window.
                cp.ExStyle |= 0x00080000; // WS_EX_LAYERED
                return cp;
            }
        }
        #endregion


        #region Hit test
        /// <summary>
        /// When this has a subscriber, its return value becomes the WM_NCHITTEST result and the
        /// default hit test is skipped.
        /// </summary>
        public event HitTestHandler HitTest;

        // http://msdn.microsoft.com/ja-jp/library/cc588218.aspx
        // http://www.undocprint.org/winsdk/gui/windowing/hittest_and_nchittest

        private static bool IsMouseRelatedMessage( int msg ) {
            // WM_MOUSE messages
            // WM_NCMOUSE messages

            if (Win32.WindowMessages.WM_MOUSEFIRST <= msg && msg <= 0x020D) { return true; }
            if (0x00A0 <= msg && msg <= 0x00AD) { return true; }
            switch (msg) {
                case 0x0200: // WM_MOUSEMOVE
                case 0x02A1: // WM_MOUSEHOVER
                    return true;
            }
            return false;
        }

        /// <summary>
        /// マウス系メッセージをウインドウに届ける前に確認して、
        /// ウインドウ下の座標へメッセージを転送します。
        /// </summary>
        protected override void WndProc( ref Message m ) {
            int msg = m.Msg;
            switch (msg) {
                case Win32.WindowMessages.WM_NCHITTEST: {
                        if (this.HitTest != null) {
                            // The lParam carries screen coordinates; subtracting Location makes
                            // them form-relative, e.g. window at (100,50) and cursor at (130,70)
                            // gives (30,20).
                            int x = Windowsx.GET_X_LPARAM( m );
                            int y = Windowsx.GET_Y_LPARAM( m );
                            x -= this.Location.X;
                            y -= this.Location.Y;
                            m.Result = (IntPtr)HitTest( x, y );
                        }
                        else {
                            base.WndProc( ref m );
                        }
                    }
                    break;

                default:
                    // Only the message ranges listed in IsMouseRelatedMessage are offered to
                    // MouseMsgReceived; all other messages go straight to the base handler.
                    if (IsMouseRelatedMessage( m.Msg )) {
                        // A subscriber returns true to consume the message, which then never
                        // reaches the base handler; with several subscribers only the last return
                        // value counts.
                        if (this.MouseMsgReceived != null && this.MouseMsgReceived( this, ref m )) {
                            break;
                        }
                    }
                    base.WndProc( ref m );
                    break;
            }
        }

        // マウス操作があった時に発生するイベントです。
        public event WndMsgHandler MouseMsgReceived;
        #endregion


        #region Moving Window
        /// <summary>ウインドウが移動された時にウインドウの情報を更新します。</summary>
        private void OverlayForm_Move( object sender, EventArgs e ) {
            // The bounds copy plus a memory barrier lets other threads calling GetBounds see the
            // new value.
            this.bounds = this.Bounds;
            System.Threading.Thread.MemoryBarrier(); // force memory update
            if (this.WindowPositionChanged != null) {
                this.WindowPositionChanged( this.bounds.Location );
            }
        }
        public event PointValueChangedHandler WindowPositionChanged;


        /// <summary>ウインドウのサイズが変更された時にウインドウの情報を更新します。</summary>
        private void OverlayForm_Resize( object sender, EventArgs e ) {
            // Setting Width or Height raises Resize again, so the handler returns and the nested
            // call publishes the bounds; a 50×40 window becomes 80 wide, then the nested call
            // lifts the height to 60.
            if (this.Width < 80) {
                this.Width = 80;
                return;
            }
            if (this.Height < 60) {
                this.Height = 60;
                return;
            }
            this.bounds = this.Bounds;
            System.Threading.Thread.MemoryBarrier(); // force memory update
            if (this.WindowSizeChanged != null) {
                this.WindowSizeChanged( this.bounds.Size );
            }
        }
        public event SizeValueChangedHandler WindowSizeChanged;

        private void OverlayForm_ResizeBegin( object sender, EventArgs e ) {
            // Public flag, true only between ResizeBegin and ResizeEnd.
            this.Resizing = true;
        }

        private void OverlayForm_ResizeEnd( object sender, EventArgs e ) {
            this.Resizing = false;
        }


        /// <summary>ライブテロップに現在の位置を聞きに来たときの応答です。</summary>
        public Rectangle GetBounds() {
            // Returns the cached copy, not Bounds, so it can be called off the UI thread.
            return this.bounds;
        }

        /// <summary>Win32 から 見た Handle を外部へ。</summary>
        public IntPtr WindowHandle {
            get { return this.wndhandle; }
        }
        #endregion


        #region Manage Z-order
        private void LoadImageMenuItem_Click( object sender, EventArgs e ) {
            // CheckOnClick has already flipped Checked when Click fires, so the new state is
            // stored as is.
            Program.Preferences.ShowImage = ShowImageMenuItem.Checked;
        }

        private void AlwaysTopMostMenuItem_Click( object sender, EventArgs e ) {
            // Only records the choice for readers of AlwaysOnTop; TopMost is not changed here.
            this.alwaysontop = this.AlwaysTopMostMenuItem.Checked;
        }

        /// <summary>このウインドウが常に最前面かどうかを外部へ。</summary>
        public bool AlwaysOnTop {
            get { return this.alwaysontop; }
        }
        #endregion


        #region Managing Focus

        private void OpenPostingFormMenuItem_Click( object sender, EventArgs e ) {
            // At most one posting form exists; the field is cleared by postingForm_Closed, which
            // allows a new one to open.
            if (postingForm != null) return;

            postingForm = new Views.OverlayView.PostingForm( manager.ChannelManager );
            postingForm.Closed += postingForm_Closed;
            // Opened with this form as its owner.
            postingForm.Show( this );
        }

        private Ixrodor.Frontend.Views.OverlayView.PostingForm postingForm;

        void postingForm_Closed( object sender, EventArgs e ) {
            postingForm = null;
        }

        void ChannelManager_OnJoinArticle( Article article ) {
            if (postingForm == null) return;
            // Does nothing while no posting form is open.
            postingForm.UpdateArticleListAsync();
        }


        private void OverlayForm_Activated( object sender, EventArgs e ) {
            // Volatile flags updated on activation and deactivation, read through ReadyToInput.
            this.havingfocus = true;
        }

        private void OverlayForm_Deactivate( object sender, EventArgs e ) {
            this.havingfocus = false;
        }

        /// <summary>このウインドウが入力を受け付ける状態かどうかを外部へ。</summary>
        public bool ReadyToInput { get { return this.havingfocus; } }
        #endregion


        #region Changing Style
        private void ChangeFontSizeMenuItem_Click( object sender, EventArgs e ) {
            // A tag starting with "+" or "-" is a delta on the current size, otherwise an absolute
            // size: at 24 pt, "+4" gives 28 and "12" gives 12.
            string sz = ((ToolStripMenuItem)sender).Tag.ToString();
            float newszf = OverlayForm.Settings.Font.Size;
            if (sz.StartsWith( "+" ) || sz.StartsWith( "-" )) {
                newszf += int.Parse( sz );
            }
            else {
                newszf = int.Parse( sz );
            }
            // Results outside 4–128 are dropped silently; the size is applied only by
            // FontSizeChanged subscribers, not here.
            if (newszf < 4 || newszf > 128) { return; }
            if (this.FontSizeChanged != null) {
                this.FontSizeChanged( (int)newszf );
            }
        }
        public event IntValueChangedHandler FontSizeChanged;


        /// <summary>
        /// テキスト最小間隔の調整メニューのハンドラです。
        /// </summary>
        private void ChangeDensityMenuItem_Click( object sender, EventArgs e ) {
            // The designer tags are "+8" and "-8"; int.Parse accepts the leading plus, and the
            // delta is added directly with no event raised.
            var delta = int.Parse( ((ToolStripMenuItem)sender).Tag.ToString() );
            this.CurrentLiveStyleSettings.Distance += delta;
        }

        /// <summary>
        /// Assigned by the owner; the density, spin, frame-rate and passing-time handlers
        /// dereference it.
        /// </summary>
        public LiveStyleSettings CurrentLiveStyleSettings;

        private void ViewStyleMenuItem_Click( object sender, EventArgs e ) {
            string tag = ((ToolStripMenuItem)sender).Tag.ToString();
            // The tag must name a ViewStyle member ("Nico" or "Bubble"), otherwise Enum.Parse
            // throws; the choice is only raised as an event.
            ViewStyle level = (ViewStyle)Enum.Parse( typeof( ViewStyle ), tag );
            if (this.ViewStyleChanged != null) {
                this.ViewStyleChanged( level );
            }
        }
        public event ViewStyleChangedHandler ViewStyleChanged;

        private void ConstraintMenuItem_Click( object sender, EventArgs e ) {
            string tag = ((ToolStripMenuItem)sender).Tag.ToString();
            // Unlike view style, the constraint level is written straight into the settings.
            ConstraintLevel level = (ConstraintLevel)Enum.Parse( typeof( ConstraintLevel ), tag );
            OverlayForm.Settings.ConstraintLevel = level;
        }

        /// <summary>
        /// All three status items share this handler; their Tags are not read, so the event does
        /// not say which item was chosen.
        /// </summary>
        private void DumpStatusMenuItem_Click( object sender, EventArgs e ) {
            if (this.DumpStatusRequired != null) {
                this.DumpStatusRequired();
            }
        }
        public event global::System.Windows.Forms.MethodInvoker DumpStatusRequired;

        private void FrameRateMenuItem_Click( object sender, EventArgs e ) {
            var fps = int.Parse( ((ToolStripMenuItem)sender).Tag.ToString() );
            // Non-positive rates are ignored; every designer tag is positive.
            if (fps > 0 && this.FrameRateChanged != null) {
                this.FrameRateChanged( fps );
            }
        }
        public event IntValueChangedHandler FrameRateChanged;

        private void SpinWaitMenuItem_Click( object sender, EventArgs e ) {
            var newval = int.Parse( ((ToolStripMenuItem)sender).Tag.ToString() );
            // Stores the tag value in milliseconds, 0 to 20 among the designer items.
            this.CurrentLiveStyleSettings.Spinning = newval;
        }

        private void FrameRateMenuItem_DropDownOpening( object sender, EventArgs e ) {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            var sz = this.CurrentLiveStyleSettings.FrameRate.ToString();
            // Radio-style check: each tagged item is checked only when its tag equals the current
            // value's text, e.g. FrameRate 30 checks "FPS = 30"; a value not in the list leaves
            // nothing checked, and separators and the untagged SpinWait submenu are skipped.
            foreach (var tsmitem in tsmi.DropDownItems) {
                ToolStripMenuItem radio = tsmitem as ToolStripMenuItem;
                if (radio != null && radio.Tag != null) {
                    radio.Checked = radio.Tag.ToString() == sz;
                }
            }
        }

        private void SpinWaitMenuItem_DropDownOpening( object sender, EventArgs e ) {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            var sz = this.CurrentLiveStyleSettings.Spinning.ToString();
            foreach (var tsmitem in tsmi.DropDownItems) {
                ToolStripMenuItem radio = tsmitem as ToolStripMenuItem;
                if (radio != null && radio.Tag != null) {
                    radio.Checked = radio.Tag.ToString() == sz;
                }
            }
        }

        private void ViewStyleMenuItem_DropDownOpening( object sender, EventArgs e ) {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            var cmt = OverlayForm.Settings.ViewStyle.ToString();
            foreach (var tsmitem in tsmi.DropDownItems) {
                ToolStripMenuItem radio = tsmitem as ToolStripMenuItem;
                if (radio != null && radio.Tag != null) {
                    radio.Checked = radio.Tag.ToString() == cmt;
                }
            }
        }

        private void ConstraintMenuItem_DropDownOpening( object sender, EventArgs e ) {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            var cmt = OverlayForm.Settings.ConstraintLevel.ToString();
            foreach (var tsmitem in tsmi.DropDownItems) {
                ToolStripMenuItem radio = tsmitem as ToolStripMenuItem;
                if (radio != null && radio.Tag != null) {
                    radio.Checked = radio.Tag.ToString() == cmt;
                }
            }
        }

        private void ChangeFontSizeMenuItem_DropDownOpening( object sender, EventArgs e ) {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            // The first item is the untagged placeholder, so its text is rewritten and the loop
            // leaves its check state alone.
            tsmi.DropDownItems[0].Text = "現在 " + OverlayForm.Settings.Font.Size + "pt です";
            var sz = OverlayForm.Settings.Font.Size.ToString();
            // OfType skips the separator; a fractional size such as 10.5 matches no item.
            foreach (ToolStripMenuItem radio in tsmi.DropDownItems.OfType<ToolStripMenuItem>()) {
                if (radio != null && radio.Tag != null) {
                    radio.Checked = radio.Tag.ToString() == sz;
                }
            }
        }

        private void PassingTimeMenuItem_DropDownOpening( object sender, EventArgs e ) {
            var tsmi = (ToolStripMenuItem)sender;
            // A time of 5.0 prints as "5" and checks the "5 秒" item; the "+0.5" tag can never
            // match because ToString emits no plus sign.
            var sz = this.CurrentLiveStyleSettings.PassingTime.ToString();
            foreach (var radio in tsmi.DropDownItems.OfType<ToolStripMenuItem>()) {
                if (radio != null && radio.Tag != null) {
                    radio.Checked = radio.Tag.ToString() == sz;
                }
            }
        }

        private void SpeedMenuItem_Click( object sender, EventArgs e ) {
            // 1未満の値は現在の表示時間への加減、それ以外は表示時間そのものとして扱う
            var dbl = double.Parse( ((ToolStripMenuItem)sender).Tag.ToString() );
            // Both ±0.5 tags are below 1 and adjust the time (5 with "-0.5" gives 4.5), while tags
            // 3–10 replace it outright.
            if (dbl < 1.0) {
                this.CurrentLiveStyleSettings.PassingTime += dbl;
            }
            else {
                this.CurrentLiveStyleSettings.PassingTime = dbl;
            }
        }
        #endregion
    }
}
