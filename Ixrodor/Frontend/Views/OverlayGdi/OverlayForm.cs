/*
 * Shows live chat messages as an animated overlay on a layered, optionally click-through window. A
 * DataScheduler built on the given DataManager raises enqueue and schedule events for each
 * message. The enqueue handler marks the message with its relation to the user's own posts through
 * PostingManager. The schedule handler passes it to AnimationDirector, which draws through
 * OverlayAnimator, and can also send its text to a speech client. Stored preferences and the
 * current style's LiveStyleSettings seed the context menu and the renderer, and each menu handler
 * writes a change both to the settings and to the running animator, director or tracker. Closing
 * stops the workers first, and the renderer objects are disposed only after the form has closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FNF.Utility;
using Ixrodor.Frontend.Configuration.Settings;
using Ixrodor.Frontend.Configuration.Settings.LiveStyles;
using Ixrodor.Frontend.Views.OverlayGdi.Visualets;
using Ixrodor.Gfx;
using Ixrodor.Overlay;
using Ixrodor.Visualite;
using Nicort.Win32;

//
// OverlayForm.cs
//
namespace Ixrodor.Frontend.Views.OverlayGdi
{
    using Settings = Configuration.Settings.OverlayWindow;

    class OverlayForm : LayeredForm, ILiveWindow
    {
        /// <summary>
        /// Source of messages and host of the "UI/LIVEMODE" query handler; its worker is shut down
        /// when the form closes.
        /// </summary>
        private readonly DataManager manager;

        /// <summary>
        /// Built on the manager; its OnEnqueue and OnSchedule events feed messages to this form.
        /// </summary>
        private readonly DataScheduler scheduler;

        /// <summary>
        /// Shares the manager's channel manager and this scheduler, and tracks the user's own posts
        /// so incoming messages can be marked as own comments or replies.
        /// </summary>
        private readonly PostingManager postManager;

        /// <summary>
        /// Carries the always-on-top and attach-to-window states, which the SuperTopMost and
        /// WindowAttach properties persist and forward here.
        /// </summary>
        private readonly OverlayTracker tracker;

        private readonly OverlayAnimator animator;

        private readonly AnimationDirector director;

        /// <summary>
        /// Created only when TransparentMouseAuto is set, so it stays null otherwise and every use
        /// is null-checked.
        /// </summary>
        private readonly ForegroundWindowTracker foretrack;

        /// <summary>
        /// Starts unassigned; BouyomiChanUtility.Speak receives it by ref and fills or replaces it.
        /// </summary>
        private BouyomiChanClient speaker;

        /// <summary>
        /// The style block of the current view style (NicoStyle or FlowStyle), assigned only by the
        /// ViewStyle setter; frame rate, spinning, passing time, distance and buffer options are
        /// read from it and written to it.
        /// </summary>
        private LiveStyleSettings StyleSettings;

        /// <summary>
        /// Non-null only while mouse transparency is on; ConfigureControlForm creates and closes
        /// it.
        /// </summary>
        private ControlForm ctrlForm;

        private IContainer components;

        private ContextMenuStrip contextMenu;

        private ToolStripMenuItem NicoStyleMenuItem;

        private ToolStripMenuItem BubbleStyleMenuItem;

        private BindingSource overlaySettings;

        private ToolStripMenuItem 描画品質を調整ToolStripMenuItem;

        private ToolStripMenuItem menuFramerateVsync;

        private ToolStripMenuItem menuDoubleBuffering;

        private ToolStripMenuItem menuRecycleBuffer;

        /// <summary>
        /// The per-comment menu; its Tag is expected to hold the Message it was opened for, which
        /// the reply and NG handlers read.
        /// </summary>
        public ContextMenuStrip CommentMenu;

        private ToolStripMenuItem menuTransparentMouse;

        private ToolStripMenuItem ShowImageMenuItem;

        private ToolStripMenuItem ShowAsciiArtMenuItem;

        private ToolStripMenuItem ShowDelayTimeMenu;

        private ToolStripMenuItem menuHideControlBoxWhenCursorFarAway;

        private ToolStripMenuItem ChangeFontSizeMenuItem;

        private ToolStripMenuItem menuNonoverlappedLayout;
        
        private ToolStripMenuItem 特殊機能ToolStripMenuItem;

        private ToolStripMenuItem menuKeepConstantDelay;

        private ToolStripMenuItem menuBouyomichan;
        

        private ToolStripMenuItem menuLayoutFromBottom;

        private ToolStripMenuItem menuSuperTopMost;

        private ToolStripMenuItem menuAttachWindow;

        /// <summary>
        /// Re-read from Program.Preferences on every access, so changes to the preferences object
        /// are picked up at once.
        /// </summary>
        private static Settings Settings
        {
            get { return Program.Preferences.OverlayWindow; }
        }

        /// <summary>
        /// Order matters here: the scheduler must exist before PostingManager, the menus must exist
        /// before the motherlet is given the context menu, and ViewStyle must be set before
        /// StyleSettings is read. The scheduler is started only after every handler and renderer
        /// object is in place.
        /// </summary>
        public OverlayForm(DataManager manager, Motherlet motherlet) : base(motherlet)
        {
            this.manager = manager;
            this.scheduler = new DataScheduler(this.manager);
            this.postManager = new PostingManager(manager.ChannelManager, scheduler);

            // Builds the menus, so contextMenu and ChangeFontSizeMenuItem are only usable after
            // this call.
            InitializeComponent();

            motherlet.ControlMenu = contextMenu;
            motherlet.AttachForm(this, this.scheduler);

            if (!Program.Preferences.OverlayWindow.TransparentMouseGuideClicked)
            {
                // The guide label is added only until the user has dismissed it once or toggled
                // mouse transparency.
                motherlet.AddChild(-5, new TransparentMouseGuide(contextMenu));
            }
            // The font size list comes from the app config as a comma-separated list; a missing or
            // empty value falls back to the built-in list.
            string text = ConfigurationManager.AppSettings["FontSizeList"];
            if (text == null || text.Length == 0)
            {
                text = "8,10,12,14,16,18,24,28,32,36,40,44,48,56,64,72,80";
            }
            foreach (string font in text.Split(@",".ToCharArray()))
            {
                string pt = font.Trim();
                // Blank entries such as the one after a trailing comma are skipped, and each
                // remaining entry becomes an absolute size tag for ChangeFontSizeMenuItem_Click.
                if (pt.Length > 0)
                {
                    ToolStripMenuItem child = new ToolStripMenuItem(pt + " pt");
                    child.Click += ChangeFontSizeMenuItem_Click;
                    child.Tag = pt;
                    // The match compares strings, so a stored size of 12 gives "12" and ticks the
                    // "12 pt" item, while a size of 10.5 ticks nothing unless "10.5" is listed.
                    if (OverlayForm.Settings.Font.Size.ToString() == pt)
                    {
                        child.Checked = true;
                    }
                    this.ChangeFontSizeMenuItem.DropDownItems.Add(child);
                }
            }

            // The lambda reads animator and CachedBounds when the query arrives, not now, so it
            // reports whatever the renderer is set to at that moment.
            this.manager.RegisterQueryHandler(
                "UI/LIVEMODE",
                (manager, key, query, args) =>
                {
                    return
                        "mode=" + LiveChatMode.Overlay.ToString() + "; " +
                        "gfx=" + Program.Preferences.GraphicsMode.ToString() + "; " +
                        "dwmc=" + Program.Preferences.AeroCompositionEnabled.ToString() + "; " +
                        "vsync=" + this.animator.Vsync.ToString() + "; " +
                        "alpha=" + this.animator.AlphaBlendingEnabled.ToString() + "; " +
                        "dblbuf=" + this.animator.DoubleBuffered.ToString() + "; " +
                        "wndw=" + CachedBounds.Width.ToString() + "; " +
                        "wndh=" + CachedBounds.Height.ToString();
                });

            // Copies the ShowAllComments preference into the scheduler once; later preference
            // changes are not forwarded here.
            this.scheduler.ScheduleAllComments = Program.Preferences.OverlayWindow.ShowAllComments;
            this.scheduler.OnEnqueue += scheduler_OnEnqueue;
            this.scheduler.OnSchedule += scheduler_OnSchedule;

            Device gfx = Program.Preferences.CreateProperGfxDevice();

            this.animator = new OverlayAnimator(this, gfx, motherlet);
            this.director = new AnimationDirector(this.manager, this, this.animator);
            this.tracker = new OverlayTracker(this);
            this.tracker.Attached += tracker_Attached;

            // Only the ViewStyle setter assigns StyleSettings, and only for Nico or Bubble, so
            // this line must run before StyleSettings is read below.
            this.ViewStyle = Settings.ViewStyle;
            this.SuperTopMost = Settings.AlwaysOnTop;
            this.WindowAttach = Settings.WindowAttach;
            this.menuBouyomichan.Checked = Settings.BouyomichanEnabled;

            this.animator.Vsync = this.StyleSettings.Vsync;
            this.animator.DoubleBuffered = this.StyleSettings.DoubleBuffering;
            // Alpha blending is turned off exactly when the DisableAeroComposition preference is
            // set.
            this.animator.AlphaBlendingEnabled = !Program.Preferences.DisableAeroComposition;
            this.director.RecycleCanvas = this.StyleSettings.RecycleBuffer;

            // コメントのスケジューラを開始する
            scheduler.PrepareAndStartOrError();

            if (Program.Preferences.OverlayWindow.TransparentMouseAuto)
            {
                foretrack = new ForegroundWindowTracker();
                // Lets mouse transparency follow the foreground application, through the handler
                // below.
                foretrack.OnDedicatedApplicationForeground += foretrack_OnDedicatedApplicationForeground;
                foretrack.PrepareAndStartOrError();
            }
        }

        /// <summary>
        /// A null file name turns transparency on and a non-null one turns it off; nothing changes
        /// when the state already matches or when the account lacks Privileges.Forward. Setting
        /// Checked raises menuTransparentMouse_CheckedChanged, which does the actual work.
        /// </summary>
        private void foretrack_OnDedicatedApplicationForeground(string processImageFileName)
        {
            bool mode = (processImageFileName == null);
            if (mode != this.menuTransparentMouse.Checked)
            {
                if (!AccountManager.IsPermitted(Privileges.Forward))
                {
                    return;
                }
                this.menuTransparentMouse.Checked = mode;
            }
        }

        /// <summary>
        /// Applies the saved click-through state when the window handle is created; later toggles
        /// change the live handle through SetWindowLongPtr instead.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams p = base.CreateParams;
                if (Program.Preferences.OverlayWindow.TransparentMouse)
                {
                    p.ExStyle |= (int)WindowStyles.WS_EX_TRANSPARENT;
                }
                return p;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // GetProperBounds is given the current bounds and its result becomes the window's
            // bounds.
            this.DesktopBounds = Settings.Position.GetProperBounds(this.DesktopBounds);
            this.menuSuperTopMost.Checked = Settings.AlwaysOnTop;
            this.menuAttachWindow.Checked = Settings.WindowAttach;

            this.ShowImageMenuItem.Checked = Program.Preferences.OverlayWindow.ShowImage;
            this.ShowAsciiArtMenuItem.Checked = Program.Preferences.OverlayWindow.ShowAsciiArt;
            this.ShowDelayTimeMenu.Checked = Program.Preferences.OverlayWindow.DrawCommentDelay;
            this.menuHideControlBoxWhenCursorFarAway.Checked = Program.Preferences.OverlayWindow.HideControlBoxWhenCursorFarAway;

            this.menuFramerateVsync.Checked = this.StyleSettings.Vsync;
            this.menuRecycleBuffer.Checked = this.StyleSettings.RecycleBuffer;
            this.menuDoubleBuffering.Checked = this.StyleSettings.DoubleBuffering;
            // The CheckedChanged handler returns early here, because the preference already equals
            // the new check state, so loading does not rewrite the window style.
            this.menuTransparentMouse.Checked = Program.Preferences.OverlayWindow.TransparentMouse;

            this.menuLayoutFromBottom.Checked = Settings.LayoutFromBottom;

            // Shows the control form at startup if mouse transparency was saved as on.
            this.ConfigureControlForm();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            // Both tracker features are switched off directly, without the setters, so the saved
            // AlwaysOnTop and WindowAttach preferences keep their values.
            this.tracker.WindowAttachEnabled = false;
            this.tracker.SuperTopMostEnabled = false;

            // Bounds are stored only in the normal state, so minimized or maximized bounds never
            // overwrite the saved position.
            if (this.WindowState == FormWindowState.Normal)
            {
                // 位置を記憶する
                Settings.Position.Bounds = this.DesktopBounds;
            }
            // 非同期ワーカーを終了する
            this.manager.ShutdownAsync();
            this.scheduler.ShutdownAsync();
            if (this.foretrack != null)
            {
                this.foretrack.ShutdownAsync();
            }
        }

        /// <summary>
        /// Disposal happens after closing, once the workers have been told to stop in
        /// OnFormClosing.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            this.director.Dispose();
            this.animator.Dispose();
            this.tracker.Dispose();
            speaker.DisposeWithoutException();
        }

        //
        // コメントのスケジューラを接続する。
        //
        void scheduler_OnEnqueue(ref Message message, bool timeover)
        {
            // The message is passed by ref, so the MyComment and ReplyToMe flags set here travel
            // with it into the director's queue and later scheduling.
            message.MyComment = this.postManager.CheckAndRemove(message.ArticleKey, message);
            message.ReplyToMe = this.postManager.PointsToPostedComment(message.ArticleKey, message.Body);
            AnimationDirector.EnqueueMessage(ref message, timeover);
        }

        void scheduler_OnSchedule(Message message)
        {
            director.ScheduleMessage(message);

            // The setting is read for every message, so unchecking the menu item stops speech
            // starting with the next message.
            if (Settings.BouyomichanEnabled)
            {
                // Speak receives the client by ref so it can create or replace the connection; a
                // non-null exception means the speech tool could not be reached.
                Exception err = BouyomiChanUtility.Speak(ref speaker, message.Body);
                if (err != null)
                {
                    // The error UI is posted through FormUtility.InvokeAsync rather than run
                    // inline. Unchecking the item raises menuBouyomichan_CheckedChanged, which
                    // clears BouyomichanEnabled so no further messages are spoken.
                    FormUtility.InvokeAsync(this, () =>
                        {
                            this.menuBouyomichan.Checked = false;
                            MessageBox.Show(this, "棒読みちゃんと通信できません。", "発声エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        });
                }
            }
        }

        public LiveChatMode Mode
        {
            get { return LiveChatMode.Overlay; }
        }

        public System.Windows.Forms.IWin32Window LiveForm
        {
            get { return this; }
        }

        public DataManager DataManager
        {
            get { return this.manager; }
        }

        public DataScheduler DataScheduler
        {
            get { return this.scheduler; }
        }

        /// <summary>
        /// The getter reads the tracker's live state and the setter persists the value before
        /// applying it; the same pattern holds for WindowAttach.
        /// </summary>
        public bool SuperTopMost
        {
            get { return this.tracker.SuperTopMostEnabled; }
            set
            {
                Settings.AlwaysOnTop = value;
                this.tracker.SuperTopMostEnabled = value;
            }
        }

        public bool WindowAttach
        {
            get { return this.tracker.WindowAttachEnabled; }
            set
            {
                Settings.WindowAttach = value;
                this.tracker.WindowAttachEnabled = value;
            }
        }

        public ViewStyle ViewStyle
        {
            get { return Settings.ViewStyle; }
            set
            {
                // Bubble maps to the FlowStyle block. Any other value returns early, leaving the
                // stored style, StyleSettings and the director unchanged.
                switch (value)
                {
                    case ViewStyle.Nico:
                        this.StyleSettings = Settings.NicoStyle;
                        break;

                    case ViewStyle.Bubble:
                        this.StyleSettings = Settings.FlowStyle;
                        break;

                    default:
                        return;
                }
                Settings.ViewStyle = value;
                this.director.SetViewStyle(value, null);
            }
        }

        /// <summary>
        /// Queues one AttachNotify per window edge on the motherlet, all with the same first
        /// argument 2.
        /// </summary>
        void tracker_Attached(OverlayTracker tracker)
        {
            Visualet mother = this.animator.Motherlet;
            mother.EnqueueChild(2, new AttachNotify(AnchorStyles.Left));
            mother.EnqueueChild(2, new AttachNotify(AnchorStyles.Right));
            mother.EnqueueChild(2, new AttachNotify(AnchorStyles.Top));
            mother.EnqueueChild(2, new AttachNotify(AnchorStyles.Bottom));
        }

        void menuClose_Click(object sender, EventArgs e)
        {
            this.Hide();
            this.Close();
        }

        /// <summary>
        /// Tags starting with "+" or "-" are relative and others are absolute. For example, at 12
        /// pt a "+4" tag gives 16, while "-10" gives 2, which falls outside 4 to 128 and is
        /// ignored. The float size is truncated to int for the director.
        /// </summary>
        void ChangeFontSizeMenuItem_Click(object sender, EventArgs e)
        {
            string tag = ((ToolStripMenuItem)sender).Tag.ToString();
            float newSize = Settings.Font.Size;
            if (tag.StartsWith("+") || tag.StartsWith("-"))
            {
                newSize += int.Parse(tag);
            }
            else
            {
                newSize = int.Parse(tag);
            }
            if (newSize < 4 || newSize > 128)
            {
                return;
            }
            this.director.FontSize = (int)newSize;
        }

        /// <summary>
        /// The tags "+8" and "-8" are added to Distance; no range is enforced here.
        /// </summary>
        void ChangeDensityMenuItem_Click(object sender, EventArgs e)
        {
            int diff = int.Parse(((ToolStripMenuItem)sender).Tag.ToString());
            StyleSettings.Distance += diff;
        }

        /// <summary>
        /// Holding Ctrl while clicking opens a DwmStatusForm instead. Otherwise the director's
        /// entries are sorted by key and shown as "key = value" lines.
        /// </summary>
        void DumpStatusMenuItem_Click(object sender, EventArgs e)
        {
            if (Control.ModifierKeys.HasFlag(Keys.Control))
            {
                DwmStatusForm form = new DwmStatusForm();
                form.Show(this);
                return;
            }

            Dictionary<string, string> entries = new Dictionary<string, string>();
            director.DumpStatus(entries);

            StringBuilder builder = new StringBuilder();
            foreach (var entry in entries.OrderBy(entry => entry.Key))
            {
                builder.AppendFormat("{0} = {1}", entry.Key, entry.Value);
                builder.AppendLine();
            }

            MessageBox.Show(this, builder.ToString(), "ステータス", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        void ViewStyleMenuItem_Click(object sender, EventArgs e)
        {
            string tag = ((ToolStripMenuItem)sender).Tag.ToString();
            // The tag must be a ViewStyle name such as "Nico" or "Bubble", or Enum.Parse throws.
            ViewStyle style = (ViewStyle)Enum.Parse(typeof(ViewStyle), tag);
            this.ViewStyle = style;
        }

        void ConstraintMenuItem_Click(object sender, EventArgs e)
        {
            string tag = ((ToolStripMenuItem)sender).Tag.ToString();
            // Tags such as "Liminary", "Readable" and "Permissive" must match ConstraintLevel
            // names.
            var clevel = (ConstraintLevel)Enum.Parse(typeof(ConstraintLevel), tag);
            Settings.ConstraintLevel = clevel;
        }

        void menuNonoverlappedLayout_Click(object sender, EventArgs e)
        {
            bool nonoverlapped = ((ToolStripMenuItem)sender).Checked;
            Settings.NonoverlappedLayout = nonoverlapped;
        }

        void ShowImageMenuItem_Click(object sender, EventArgs e)
        {
            Program.Preferences.OverlayWindow.ShowImage = ShowImageMenuItem.Checked;
        }

        void ShowAsciiArtMenuItem_Click(object sender, EventArgs e)
        {
            Program.Preferences.OverlayWindow.ShowAsciiArt = ShowAsciiArtMenuItem.Checked;
        }

        void ShowDelayTimeMenu_Click(object sender, EventArgs e)
        {
            Program.Preferences.OverlayWindow.DrawCommentDelay = ShowDelayTimeMenu.Checked;
        }

        void menuHideControlBoxWhenCursorFarAway_Click(object sender, EventArgs e)
        {
            Program.Preferences.OverlayWindow.HideControlBoxWhenCursorFarAway = menuHideControlBoxWhenCursorFarAway.Checked;
        }

        void AlwaysTopMostMenuItem_Click(object sender, EventArgs e)
        {
            SuperTopMost = menuSuperTopMost.Checked;
        }

        void menuAttachWindow_Click(object sender, EventArgs e)
        {
            WindowAttach = menuAttachWindow.Checked;
        }

        /// <summary>
        /// Values below 1.0 count as deltas and the rest as absolute seconds. For example, "-0.5"
        /// at 5 seconds gives 4.5, while "3" sets 3. Any absolute choice under one second would
        /// therefore be added instead.
        /// </summary>
        void SpeedMenuItem_Click(object sender, EventArgs e)
        {
            double time = double.Parse(((ToolStripMenuItem)sender).Tag.ToString());
            if (time < 1.0)
            {
                this.StyleSettings.PassingTime += time;
            }
            else
            {
                this.StyleSettings.PassingTime = time;
            }
        }

        /// <summary>
        /// Each rendering choice in this group is both persisted in StyleSettings and pushed to the
        /// live animator or director, so it takes effect without a restart.
        /// </summary>
        void FrameRateMenuItem_Click(object sender, EventArgs e)
        {
            int frameRate = int.Parse(((ToolStripMenuItem)sender).Tag.ToString());
            this.StyleSettings.FrameRate = frameRate;
            this.animator.FrameRate = frameRate;
        }

        void SpinWaitMenuItem_Click(object sender, EventArgs e)
        {
            int spin = int.Parse(((ToolStripMenuItem)sender).Tag.ToString());
            this.StyleSettings.Spinning = spin;
            this.animator.SpinSlice = spin;
        }

        void menuFramerateVsync_Click(object sender, EventArgs e)
        {
            bool mode = ((ToolStripMenuItem)sender).Checked;
            this.StyleSettings.Vsync = mode;
            this.animator.Vsync = mode;
        }

        void menuDoubleBuffering_Click(object sender, EventArgs e)
        {
            bool mode = ((ToolStripMenuItem)sender).Checked;
            this.StyleSettings.DoubleBuffering = mode;
            this.animator.DoubleBuffered = mode;
        }

        void menuRecycleBuffer_Click(object sender, EventArgs e)
        {
            bool mode = ((ToolStripMenuItem)sender).Checked;
            this.StyleSettings.RecycleBuffer = mode;
            this.director.RecycleCanvas = mode;
        }

        /// <summary>
        /// Ticks the child whose Tag string equals the current value, for example "15" for a frame
        /// rate of 15. Untagged items and separators are left alone, and the other DropDownOpening
        /// handlers below use the same matching.
        /// </summary>
        void FrameRateMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            string selected = this.StyleSettings.FrameRate.ToString();
            foreach (ToolStripItem si in item.DropDownItems)
            {
                ToolStripMenuItem child = si as ToolStripMenuItem;
                if (child != null && child.Tag != null)
                {
                    child.Checked = (child.Tag.ToString() == selected);
                }
            }
        }

        void SpinWaitMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            string selected = this.StyleSettings.Spinning.ToString();
            foreach (ToolStripItem si in item.DropDownItems)
            {
                ToolStripMenuItem child = si as ToolStripMenuItem;
                if (child != null && child.Tag != null)
                {
                    child.Checked = (child.Tag.ToString() == selected);
                }
            }
        }

        void ViewStyleMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            string selected = Settings.ViewStyle.ToString();
            foreach (ToolStripItem si in item.DropDownItems)
            {
                ToolStripMenuItem child = si as ToolStripMenuItem;
                if (child != null && child.Tag != null)
                {
                    child.Checked = (child.Tag.ToString() == selected);
                }
            }
        }

        void ConstraintMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            string selected = Settings.ConstraintLevel.ToString();
            foreach (ToolStripItem si in item.DropDownItems)
            {
                ToolStripMenuItem child = si as ToolStripMenuItem;
                if (child != null && child.Tag != null)
                {
                    child.Checked = (child.Tag.ToString() == selected);
                }
            }
            this.menuNonoverlappedLayout.Checked = Settings.NonoverlappedLayout;
        }

        void ChangeFontSizeMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            // Item 0 must stay the untagged current-size label from InitializeComponent, because
            // its text is overwritten here and the tag loop skips it.
            item.DropDownItems[0].Text = "現在 " + Settings.Font.Size.ToString() + "pt です";

            string selected = Settings.Font.Size.ToString();
            foreach (ToolStripMenuItem child in item.DropDownItems.OfType<ToolStripMenuItem>())
            {
                if (child != null && child.Tag != null)
                {
                    child.Checked = (child.Tag.ToString() == selected);
                }
            }
        }

        /// <summary>
        /// A relative change such as 4.5 seconds matches no tag, so no duration is ticked; the
        /// "+0.5" and "-0.5" tags never match a stored value.
        /// </summary>
        void PassingTimeMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            string current = this.StyleSettings.PassingTime.ToString();
            foreach (ToolStripMenuItem child in item.DropDownItems.OfType<ToolStripMenuItem>())
            {
                if (child != null && child.Tag != null)
                {
                    child.Checked = (child.Tag.ToString() == current);
                }
            }
        }

        private void OpenPostingFormMenuItem_Click(object sender, EventArgs e)
        {
            postManager.Show(this);
        }

        void menuKeepConstantDelay_Click(object sender, EventArgs e)
        {
            // Shown modally, so CheckCondition runs only after the dialog has closed and any new
            // scheduler delay has been applied.
            DelayModeForm form = new DelayModeForm(this.scheduler);
            form.ShowDialog(this);
            postManager.CheckCondition(this, false);
        }

        void menuAdvertise_Click(object sender, EventArgs e)
        {
            // The Windows Forms copy of the search window, owned by this window.
            new ProductForm(manager, "").Show(this);
        }

        void menuReplyToThis_Click(object sender, EventArgs e)
        {
            // A null Tag casts to null and the click does nothing.
            Message msg = (Message)CommentMenu.Tag;
            if (msg == null)
            {
                return;
            }
            postManager.ShowForReply(this, msg);
        }

        void menuNgIdOfThis_Click(object sender, EventArgs e)
        {
            Message msg = (Message)CommentMenu.Tag;
            if (msg == null)
            {
                return;
            }
            // A message without an ID hash cannot be NG'd; otherwise the hash is added for every
            // chat mode.
            if (string.IsNullOrEmpty(msg.Hash))
            {
                MessageBox.Show(this,
                    "ID情報がないため、NGできません。",
                    "エラー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                    );
                return;
            }
            Program.Preferences.NgSettings.AddNgId(msg.Hash, LiveChatMode.ALL);
        }

        void menuTransparentMouse_CheckedChanged(object sender, EventArgs e)
        {
            // Skips the work when the preference already matches, which happens when OnLoad or the
            // foreground tracker set Checked to the stored value.
            if (Program.Preferences.OverlayWindow.TransparentMouse == this.menuTransparentMouse.Checked)
            {
                return;
            }

            // Any toggle also retires the first-run guide, whose LayoutSelf checks this flag.
            Program.Preferences.OverlayWindow.TransparentMouseGuideClicked = true;
            Program.Preferences.OverlayWindow.TransparentMouse = this.menuTransparentMouse.Checked;
            // Reads the live extended style, sets or clears WS_EX_TRANSPARENT, and writes it back.
            // This is needed because CreateParams applies only when the handle is created.
            long exstyle = User32.GetWindowLongPtr(this.Handle, (int)WindowLongFlags.GWL_EXSTYLE).ToInt64();
            long layered = (uint)WindowStyles.WS_EX_TRANSPARENT;
            if (Program.Preferences.OverlayWindow.TransparentMouse)
            {
                exstyle |= layered;
            }
            else
            {
                exstyle &= ~layered;
            }
            User32.SetWindowLongPtr(this.Handle, (int)WindowLongFlags.GWL_EXSTYLE, (IntPtr)exstyle);
            // While clicks pass through the overlay, the control form carrying the same
            // contextMenu is shown so the menu stays reachable.
            this.ConfigureControlForm();
        }

        /// <summary>
        /// Safe to call repeatedly: it creates the form only when one is missing, and closes and
        /// forgets it only when one exists.
        /// </summary>
        void ConfigureControlForm()
        {
            if (Program.Preferences.OverlayWindow.TransparentMouse)
            {
                if (this.ctrlForm == null)
                {
                    this.ctrlForm = new ControlForm(this.contextMenu);
                    LocateControlForm();
                    this.ctrlForm.Show(this);
                }
            }
            else if (this.ctrlForm != null)
            {
                this.ctrlForm.Close();
                this.ctrlForm = null;
            }
        }

        /// <summary>
        /// Places the control form inside the overlay's bottom-right corner with 16-pixel margins.
        /// For example, an 800x320 overlay at (100,200) with a 40x40 control form gives (844,464).
        /// </summary>
        void LocateControlForm()
        {
            const int RightMargin = 16;
            const int BottomMargin = 16;

            Point pt = DesktopLocation;
            int x = pt.X + Width - ctrlForm.Width - RightMargin;
            int y = pt.Y + Height - ctrlForm.Height - BottomMargin;
            ctrlForm.SetDesktopLocation(x, y);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (this.ctrlForm != null && this.ctrlForm.Visible)
            {
                this.LocateControlForm();
            }
        }

        /// <summary>
        /// Handles CheckedChanged rather than Click, so the constructor's initial check and the
        /// error path's uncheck are persisted too.
        /// </summary>
        void menuBouyomichan_CheckedChanged(object sender, EventArgs e)
        {
            Settings.BouyomichanEnabled = ((ToolStripMenuItem)sender).Checked;
        }

        void menuLayoutFromBottom_Click(object sender, EventArgs e)
        {
            Settings.LayoutFromBottom = ((ToolStripMenuItem)sender).Checked;
        }

        /// <summary>
        /// components owns both context menus and the binding source created in
        /// InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the main contextMenu and the per-comment CommentMenu. Item Tags carry the values
        /// the shared handlers parse: numbers for sizes, rates, spins, durations and density, and
        /// enum names for styles and constraint levels. The font size submenu starts with only its
        /// label and separator, and the constructor appends the sizes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.NicoStyleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BubbleStyleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuLayoutFromBottom = new System.Windows.Forms.ToolStripMenuItem();
            this.ShowImageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ShowAsciiArtMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ShowDelayTimeMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHideControlBoxWhenCursorFarAway = new System.Windows.Forms.ToolStripMenuItem();
            this.ChangeFontSizeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuNonoverlappedLayout = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSuperTopMost = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAttachWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTransparentMouse = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.描画品質を調整ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFramerateVsync = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDoubleBuffering = new System.Windows.Forms.ToolStripMenuItem();
            this.menuRecycleBuffer = new System.Windows.Forms.ToolStripMenuItem();
            this.特殊機能ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuBouyomichan = new System.Windows.Forms.ToolStripMenuItem();
            this.menuKeepConstantDelay = new System.Windows.Forms.ToolStripMenuItem();
            this.overlaySettings = new System.Windows.Forms.BindingSource(this.components);
            this.CommentMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            System.Windows.Forms.ToolStripMenuItem menuClose = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem ViewStyleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem20 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem OpenPostingFormMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem SpinWaitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem Spin0MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem Spin3MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem Spin5MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem Spin10MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem Spin20MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem FrameRateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem fPS1ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem fPS5ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem fPS10ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem fPS20ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem fPS20ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem fPS30ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem fPS60ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem menuReplyToThis = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator anchorline = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem18 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem menuNgIdOfThis = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem19 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem menuShowContents = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem menuConfigLayout = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem CurrentFontSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem PassingTimeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem SpeedDownMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem SpeedUpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem13 = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem14 = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem15 = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem ConstraintMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem Constraint2MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem Constraint1MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem Constraint0MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem17 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem コメント間の空白を加減ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem 密度を低くToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem 密度を高くToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem menuAdvertise = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem ステータスToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem DumpP2pStatusMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem DumpDataManagerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem Dump2chStatusMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem16 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem ウインドウの位置と順序ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.overlaySettings)).BeginInit();
            this.CommentMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuClose
            // 
            menuClose.Name = "menuClose";
            menuClose.Size = new System.Drawing.Size(189, 22);
            menuClose.Text = "閉じる";
            menuClose.Click += new System.EventHandler(this.menuClose_Click);
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new System.Drawing.Size(186, 6);
            // 
            // toolStripMenuItem4
            // 
            toolStripMenuItem4.Name = "toolStripMenuItem4";
            toolStripMenuItem4.Size = new System.Drawing.Size(186, 6);
            // 
            // ViewStyleMenuItem
            // 
            ViewStyleMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NicoStyleMenuItem,
            this.BubbleStyleMenuItem,
            toolStripMenuItem20,
            this.menuLayoutFromBottom});
            ViewStyleMenuItem.Name = "ViewStyleMenuItem";
            ViewStyleMenuItem.Size = new System.Drawing.Size(189, 22);
            ViewStyleMenuItem.Text = "スタイル";
            ViewStyleMenuItem.DropDownOpening += new System.EventHandler(this.ViewStyleMenuItem_DropDownOpening);
            // 
            // NicoStyleMenuItem
            // 
            this.NicoStyleMenuItem.Name = "NicoStyleMenuItem";
            this.NicoStyleMenuItem.Size = new System.Drawing.Size(167, 22);
            this.NicoStyleMenuItem.Tag = "Nico";
            this.NicoStyleMenuItem.Text = "ニコニコ";
            this.NicoStyleMenuItem.Click += new System.EventHandler(this.ViewStyleMenuItem_Click);
            // 
            // BubbleStyleMenuItem
            // 
            this.BubbleStyleMenuItem.Name = "BubbleStyleMenuItem";
            this.BubbleStyleMenuItem.Size = new System.Drawing.Size(167, 22);
            this.BubbleStyleMenuItem.Tag = "Bubble";
            this.BubbleStyleMenuItem.Text = "バブル";
            this.BubbleStyleMenuItem.Click += new System.EventHandler(this.ViewStyleMenuItem_Click);
            // 
            // toolStripMenuItem20
            // 
            toolStripMenuItem20.Name = "toolStripMenuItem20";
            toolStripMenuItem20.Size = new System.Drawing.Size(164, 6);
            // 
            // menuLayoutFromBottom
            // 
            this.menuLayoutFromBottom.CheckOnClick = true;
            this.menuLayoutFromBottom.Name = "menuLayoutFromBottom";
            this.menuLayoutFromBottom.Size = new System.Drawing.Size(167, 22);
            this.menuLayoutFromBottom.Text = "下からレイアウトする";
            this.menuLayoutFromBottom.Click += new System.EventHandler(this.menuLayoutFromBottom_Click);
            // 
            // OpenPostingFormMenuItem
            // 
            OpenPostingFormMenuItem.Name = "OpenPostingFormMenuItem";
            OpenPostingFormMenuItem.Size = new System.Drawing.Size(189, 22);
            OpenPostingFormMenuItem.Text = "書き込みウインドウを開く";
            OpenPostingFormMenuItem.Click += new System.EventHandler(this.OpenPostingFormMenuItem_Click);
            // 
            // toolStripMenuItem8
            // 
            toolStripMenuItem8.Name = "toolStripMenuItem8";
            toolStripMenuItem8.Size = new System.Drawing.Size(186, 6);
            // 
            // SpinWaitMenuItem
            // 
            SpinWaitMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Spin0MenuItem,
            toolStripMenuItem5,
            Spin3MenuItem,
            Spin5MenuItem,
            Spin10MenuItem,
            Spin20MenuItem});
            SpinWaitMenuItem.Name = "SpinWaitMenuItem";
            SpinWaitMenuItem.Size = new System.Drawing.Size(191, 22);
            SpinWaitMenuItem.Text = "コマ落ち対策";
            SpinWaitMenuItem.DropDownOpening += new System.EventHandler(this.SpinWaitMenuItem_DropDownOpening);
            // 
            // Spin0MenuItem
            // 
            Spin0MenuItem.Name = "Spin0MenuItem";
            Spin0MenuItem.Size = new System.Drawing.Size(174, 22);
            Spin0MenuItem.Tag = "0";
            Spin0MenuItem.Text = "無効";
            Spin0MenuItem.Click += new System.EventHandler(this.SpinWaitMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            toolStripMenuItem5.Name = "toolStripMenuItem5";
            toolStripMenuItem5.Size = new System.Drawing.Size(171, 6);
            // 
            // Spin3MenuItem
            // 
            Spin3MenuItem.Name = "Spin3MenuItem";
            Spin3MenuItem.Size = new System.Drawing.Size(174, 22);
            Spin3MenuItem.Tag = "3";
            Spin3MenuItem.Text = "3 ms （中負荷）";
            Spin3MenuItem.Click += new System.EventHandler(this.SpinWaitMenuItem_Click);
            // 
            // Spin5MenuItem
            // 
            Spin5MenuItem.Name = "Spin5MenuItem";
            Spin5MenuItem.Size = new System.Drawing.Size(174, 22);
            Spin5MenuItem.Tag = "5";
            Spin5MenuItem.Text = "5 ms （高負荷）";
            Spin5MenuItem.Click += new System.EventHandler(this.SpinWaitMenuItem_Click);
            // 
            // Spin10MenuItem
            // 
            Spin10MenuItem.Name = "Spin10MenuItem";
            Spin10MenuItem.Size = new System.Drawing.Size(174, 22);
            Spin10MenuItem.Tag = "10";
            Spin10MenuItem.Text = "10 ms （超負荷）";
            Spin10MenuItem.Click += new System.EventHandler(this.SpinWaitMenuItem_Click);
            // 
            // Spin20MenuItem
            // 
            Spin20MenuItem.Name = "Spin20MenuItem";
            Spin20MenuItem.Size = new System.Drawing.Size(174, 22);
            Spin20MenuItem.Tag = "20";
            Spin20MenuItem.Text = "20 ms （劇負荷）";
            Spin20MenuItem.Click += new System.EventHandler(this.SpinWaitMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new System.Drawing.Size(188, 6);
            // 
            // FrameRateMenuItem
            // 
            FrameRateMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            fPS1ToolStripMenuItem,
            fPS5ToolStripMenuItem,
            fPS10ToolStripMenuItem,
            fPS20ToolStripMenuItem,
            fPS20ToolStripMenuItem1,
            fPS30ToolStripMenuItem,
            fPS60ToolStripMenuItem});
            FrameRateMenuItem.Name = "FrameRateMenuItem";
            FrameRateMenuItem.Size = new System.Drawing.Size(191, 22);
            FrameRateMenuItem.Text = "フレームレートを調整";
            FrameRateMenuItem.DropDownOpening += new System.EventHandler(this.FrameRateMenuItem_DropDownOpening);
            // 
            // fPS1ToolStripMenuItem
            // 
            fPS1ToolStripMenuItem.Name = "fPS1ToolStripMenuItem";
            fPS1ToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
            fPS1ToolStripMenuItem.Tag = "1";
            fPS1ToolStripMenuItem.Text = "FPS = 1";
            fPS1ToolStripMenuItem.Click += new System.EventHandler(this.FrameRateMenuItem_Click);
            // 
            // fPS5ToolStripMenuItem
            // 
            fPS5ToolStripMenuItem.Name = "fPS5ToolStripMenuItem";
            fPS5ToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
            fPS5ToolStripMenuItem.Tag = "5";
            fPS5ToolStripMenuItem.Text = "FPS = 5";
            fPS5ToolStripMenuItem.Click += new System.EventHandler(this.FrameRateMenuItem_Click);
            // 
            // fPS10ToolStripMenuItem
            // 
            fPS10ToolStripMenuItem.Name = "fPS10ToolStripMenuItem";
            fPS10ToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
            fPS10ToolStripMenuItem.Tag = "10";
            fPS10ToolStripMenuItem.Text = "FPS = 10";
            fPS10ToolStripMenuItem.Click += new System.EventHandler(this.FrameRateMenuItem_Click);
            // 
            // fPS20ToolStripMenuItem
            // 
            fPS20ToolStripMenuItem.Name = "fPS20ToolStripMenuItem";
            fPS20ToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
            fPS20ToolStripMenuItem.Tag = "15";
            fPS20ToolStripMenuItem.Text = "FPS = 15";
            fPS20ToolStripMenuItem.Click += new System.EventHandler(this.FrameRateMenuItem_Click);
            // 
            // fPS20ToolStripMenuItem1
            // 
            fPS20ToolStripMenuItem1.Name = "fPS20ToolStripMenuItem1";
            fPS20ToolStripMenuItem1.Size = new System.Drawing.Size(128, 22);
            fPS20ToolStripMenuItem1.Tag = "20";
            fPS20ToolStripMenuItem1.Text = "FPS = 20";
            fPS20ToolStripMenuItem1.Click += new System.EventHandler(this.FrameRateMenuItem_Click);
            // 
            // fPS30ToolStripMenuItem
            // 
            fPS30ToolStripMenuItem.Name = "fPS30ToolStripMenuItem";
            fPS30ToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
            fPS30ToolStripMenuItem.Tag = "30";
            fPS30ToolStripMenuItem.Text = "FPS = 30";
            fPS30ToolStripMenuItem.Click += new System.EventHandler(this.FrameRateMenuItem_Click);
            // 
            // fPS60ToolStripMenuItem
            // 
            fPS60ToolStripMenuItem.Name = "fPS60ToolStripMenuItem";
            fPS60ToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
            fPS60ToolStripMenuItem.Tag = "60";
            fPS60ToolStripMenuItem.Text = "FPS = 60";
            fPS60ToolStripMenuItem.Click += new System.EventHandler(this.FrameRateMenuItem_Click);
            // 
            // menuReplyToThis
            // 
            menuReplyToThis.Name = "menuReplyToThis";
            menuReplyToThis.Size = new System.Drawing.Size(163, 22);
            menuReplyToThis.Text = "これに返信する";
            menuReplyToThis.Click += new System.EventHandler(this.menuReplyToThis_Click);
            // 
            // anchorline
            // 
            anchorline.Name = "anchorline";
            anchorline.Size = new System.Drawing.Size(160, 6);
            // 
            // toolStripMenuItem18
            // 
            toolStripMenuItem18.Name = "toolStripMenuItem18";
            toolStripMenuItem18.Size = new System.Drawing.Size(160, 6);
            // 
            // menuNgIdOfThis
            // 
            menuNgIdOfThis.Name = "menuNgIdOfThis";
            menuNgIdOfThis.Size = new System.Drawing.Size(163, 22);
            menuNgIdOfThis.Text = "これのIDをNGする";
            menuNgIdOfThis.Click += new System.EventHandler(this.menuNgIdOfThis_Click);
            // 
            // toolStripMenuItem19
            // 
            toolStripMenuItem19.Name = "toolStripMenuItem19";
            toolStripMenuItem19.Size = new System.Drawing.Size(186, 6);
            // 
            // menuShowContents
            // 
            menuShowContents.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ShowImageMenuItem,
            this.ShowAsciiArtMenuItem,
            this.ShowDelayTimeMenu,
            this.menuHideControlBoxWhenCursorFarAway});
            menuShowContents.Name = "menuShowContents";
            menuShowContents.Size = new System.Drawing.Size(189, 22);
            menuShowContents.Text = "表示/非表示";
            // 
            // ShowImageMenuItem
            // 
            this.ShowImageMenuItem.CheckOnClick = true;
            this.ShowImageMenuItem.Name = "ShowImageMenuItem";
            this.ShowImageMenuItem.Size = new System.Drawing.Size(219, 22);
            this.ShowImageMenuItem.Text = "URL画像を表示";
            this.ShowImageMenuItem.Click += new System.EventHandler(this.ShowImageMenuItem_Click);
            // 
            // ShowAsciiArtMenuItem
            // 
            this.ShowAsciiArtMenuItem.CheckOnClick = true;
            this.ShowAsciiArtMenuItem.Name = "ShowAsciiArtMenuItem";
            this.ShowAsciiArtMenuItem.Size = new System.Drawing.Size(219, 22);
            this.ShowAsciiArtMenuItem.Text = "AAを背景に表示";
            this.ShowAsciiArtMenuItem.Click += new System.EventHandler(this.ShowAsciiArtMenuItem_Click);
            // 
            // ShowDelayTimeMenu
            // 
            this.ShowDelayTimeMenu.CheckOnClick = true;
            this.ShowDelayTimeMenu.Name = "ShowDelayTimeMenu";
            this.ShowDelayTimeMenu.Size = new System.Drawing.Size(219, 22);
            this.ShowDelayTimeMenu.Text = "遅延時間を表示";
            this.ShowDelayTimeMenu.Click += new System.EventHandler(this.ShowDelayTimeMenu_Click);
            // 
            // menuHideControlBoxWhenCursorFarAway
            // 
            this.menuHideControlBoxWhenCursorFarAway.CheckOnClick = true;
            this.menuHideControlBoxWhenCursorFarAway.Name = "menuHideControlBoxWhenCursorFarAway";
            this.menuHideControlBoxWhenCursorFarAway.Size = new System.Drawing.Size(219, 22);
            this.menuHideControlBoxWhenCursorFarAway.Text = "マウスが離れたときアイコン消去";
            this.menuHideControlBoxWhenCursorFarAway.Click += new System.EventHandler(this.menuHideControlBoxWhenCursorFarAway_Click);
            // 
            // menuConfigLayout
            // 
            menuConfigLayout.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ChangeFontSizeMenuItem,
            PassingTimeMenuItem,
            ConstraintMenuItem,
            コメント間の空白を加減ToolStripMenuItem});
            menuConfigLayout.Name = "menuConfigLayout";
            menuConfigLayout.Size = new System.Drawing.Size(189, 22);
            menuConfigLayout.Text = "見た目の調整";
            // 
            // ChangeFontSizeMenuItem
            // 
            this.ChangeFontSizeMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            CurrentFontSizeToolStripMenuItem,
            toolStripMenuItem6});
            this.ChangeFontSizeMenuItem.Name = "ChangeFontSizeMenuItem";
            this.ChangeFontSizeMenuItem.Size = new System.Drawing.Size(183, 22);
            this.ChangeFontSizeMenuItem.Text = "フォントサイズを変更";
            this.ChangeFontSizeMenuItem.DropDownOpening += new System.EventHandler(this.ChangeFontSizeMenuItem_DropDownOpening);
            // 
            // CurrentFontSizeToolStripMenuItem
            // 
            CurrentFontSizeToolStripMenuItem.Name = "CurrentFontSizeToolStripMenuItem";
            CurrentFontSizeToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            CurrentFontSizeToolStripMenuItem.Text = "(current font size)";
            // 
            // toolStripMenuItem6
            // 
            toolStripMenuItem6.Name = "toolStripMenuItem6";
            toolStripMenuItem6.Size = new System.Drawing.Size(176, 6);
            // 
            // PassingTimeMenuItem
            // 
            PassingTimeMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            SpeedDownMenuItem,
            SpeedUpMenuItem,
            toolStripMenuItem7,
            toolStripMenuItem9,
            toolStripMenuItem10,
            toolStripMenuItem11,
            toolStripMenuItem12,
            toolStripMenuItem13,
            toolStripMenuItem14,
            toolStripMenuItem15});
            PassingTimeMenuItem.Name = "PassingTimeMenuItem";
            PassingTimeMenuItem.Size = new System.Drawing.Size(183, 22);
            PassingTimeMenuItem.Text = "レスの表示時間を調整";
            PassingTimeMenuItem.DropDownOpening += new System.EventHandler(this.PassingTimeMenuItem_DropDownOpening);
            // 
            // SpeedDownMenuItem
            // 
            SpeedDownMenuItem.Name = "SpeedDownMenuItem";
            SpeedDownMenuItem.Size = new System.Drawing.Size(126, 22);
            SpeedDownMenuItem.Tag = "+0.5";
            SpeedDownMenuItem.Text = "0.5 秒長く";
            SpeedDownMenuItem.Click += new System.EventHandler(this.SpeedMenuItem_Click);
            // 
            // SpeedUpMenuItem
            // 
            SpeedUpMenuItem.Name = "SpeedUpMenuItem";
            SpeedUpMenuItem.Size = new System.Drawing.Size(126, 22);
            SpeedUpMenuItem.Tag = "-0.5";
            SpeedUpMenuItem.Text = "0.5 秒短く";
            SpeedUpMenuItem.Click += new System.EventHandler(this.SpeedMenuItem_Click);
            // 
            // toolStripMenuItem7
            // 
            toolStripMenuItem7.Name = "toolStripMenuItem7";
            toolStripMenuItem7.Size = new System.Drawing.Size(123, 6);
            // 
            // toolStripMenuItem9
            // 
            toolStripMenuItem9.Name = "toolStripMenuItem9";
            toolStripMenuItem9.Size = new System.Drawing.Size(126, 22);
            toolStripMenuItem9.Tag = "3";
            toolStripMenuItem9.Text = "3 秒";
            toolStripMenuItem9.Click += new System.EventHandler(this.SpeedMenuItem_Click);
            // 
            // toolStripMenuItem10
            // 
            toolStripMenuItem10.Name = "toolStripMenuItem10";
            toolStripMenuItem10.Size = new System.Drawing.Size(126, 22);
            toolStripMenuItem10.Tag = "4";
            toolStripMenuItem10.Text = "4 秒";
            toolStripMenuItem10.Click += new System.EventHandler(this.SpeedMenuItem_Click);
            // 
            // toolStripMenuItem11
            // 
            toolStripMenuItem11.Name = "toolStripMenuItem11";
            toolStripMenuItem11.Size = new System.Drawing.Size(126, 22);
            toolStripMenuItem11.Tag = "5";
            toolStripMenuItem11.Text = "5 秒";
            toolStripMenuItem11.Click += new System.EventHandler(this.SpeedMenuItem_Click);
            // 
            // toolStripMenuItem12
            // 
            toolStripMenuItem12.Name = "toolStripMenuItem12";
            toolStripMenuItem12.Size = new System.Drawing.Size(126, 22);
            toolStripMenuItem12.Tag = "6";
            toolStripMenuItem12.Text = "6 秒";
            toolStripMenuItem12.Click += new System.EventHandler(this.SpeedMenuItem_Click);
            // 
            // toolStripMenuItem13
            // 
            toolStripMenuItem13.Name = "toolStripMenuItem13";
            toolStripMenuItem13.Size = new System.Drawing.Size(126, 22);
            toolStripMenuItem13.Tag = "7";
            toolStripMenuItem13.Text = "7 秒";
            toolStripMenuItem13.Click += new System.EventHandler(this.SpeedMenuItem_Click);
            // 
            // toolStripMenuItem14
            // 
            toolStripMenuItem14.Name = "toolStripMenuItem14";
            toolStripMenuItem14.Size = new System.Drawing.Size(126, 22);
            toolStripMenuItem14.Tag = "8";
            toolStripMenuItem14.Text = "8 秒";
            toolStripMenuItem14.Click += new System.EventHandler(this.SpeedMenuItem_Click);
            // 
            // toolStripMenuItem15
            // 
            toolStripMenuItem15.Name = "toolStripMenuItem15";
            toolStripMenuItem15.Size = new System.Drawing.Size(126, 22);
            toolStripMenuItem15.Tag = "10";
            toolStripMenuItem15.Text = "10 秒";
            toolStripMenuItem15.Click += new System.EventHandler(this.SpeedMenuItem_Click);
            // 
            // ConstraintMenuItem
            // 
            ConstraintMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Constraint2MenuItem,
            Constraint1MenuItem,
            Constraint0MenuItem,
            toolStripMenuItem17,
            this.menuNonoverlappedLayout});
            ConstraintMenuItem.Name = "ConstraintMenuItem";
            ConstraintMenuItem.Size = new System.Drawing.Size(183, 22);
            ConstraintMenuItem.Text = "レスの表示数を制御";
            ConstraintMenuItem.DropDownOpening += new System.EventHandler(this.ConstraintMenuItem_DropDownOpening);
            // 
            // Constraint2MenuItem
            // 
            Constraint2MenuItem.Name = "Constraint2MenuItem";
            Constraint2MenuItem.Size = new System.Drawing.Size(213, 22);
            Constraint2MenuItem.Tag = "Liminary";
            Constraint2MenuItem.Text = "溢れたレスは全て破棄";
            Constraint2MenuItem.Click += new System.EventHandler(this.ConstraintMenuItem_Click);
            // 
            // Constraint1MenuItem
            // 
            Constraint1MenuItem.Checked = true;
            Constraint1MenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            Constraint1MenuItem.Name = "Constraint1MenuItem";
            Constraint1MenuItem.Size = new System.Drawing.Size(213, 22);
            Constraint1MenuItem.Tag = "Readable";
            Constraint1MenuItem.Text = "読めるくらいまでは許容";
            Constraint1MenuItem.Click += new System.EventHandler(this.ConstraintMenuItem_Click);
            // 
            // Constraint0MenuItem
            // 
            Constraint0MenuItem.Name = "Constraint0MenuItem";
            Constraint0MenuItem.Size = new System.Drawing.Size(213, 22);
            Constraint0MenuItem.Tag = "Permissive";
            Constraint0MenuItem.Text = "無制限";
            Constraint0MenuItem.Click += new System.EventHandler(this.ConstraintMenuItem_Click);
            // 
            // toolStripMenuItem17
            // 
            toolStripMenuItem17.Name = "toolStripMenuItem17";
            toolStripMenuItem17.Size = new System.Drawing.Size(210, 6);
            // 
            // menuNonoverlappedLayout
            // 
            this.menuNonoverlappedLayout.CheckOnClick = true;
            this.menuNonoverlappedLayout.Name = "menuNonoverlappedLayout";
            this.menuNonoverlappedLayout.Size = new System.Drawing.Size(213, 22);
            this.menuNonoverlappedLayout.Text = "重ならないようにレイアウトする";
            this.menuNonoverlappedLayout.Click += new System.EventHandler(this.menuNonoverlappedLayout_Click);
            // 
            // コメント間の空白を加減ToolStripMenuItem
            // 
            コメント間の空白を加減ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            密度を低くToolStripMenuItem,
            密度を高くToolStripMenuItem});
            コメント間の空白を加減ToolStripMenuItem.Name = "コメント間の空白を加減ToolStripMenuItem";
            コメント間の空白を加減ToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            コメント間の空白を加減ToolStripMenuItem.Text = "コメントの間隔を加減";
            // 
            // 密度を低くToolStripMenuItem
            // 
            密度を低くToolStripMenuItem.Name = "密度を低くToolStripMenuItem";
            密度を低くToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            密度を低くToolStripMenuItem.Tag = "+8";
            密度を低くToolStripMenuItem.Text = "間隔を広く";
            密度を低くToolStripMenuItem.Click += new System.EventHandler(this.ChangeDensityMenuItem_Click);
            // 
            // 密度を高くToolStripMenuItem
            // 
            密度を高くToolStripMenuItem.Name = "密度を高くToolStripMenuItem";
            密度を高くToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            密度を高くToolStripMenuItem.Tag = "-8";
            密度を高くToolStripMenuItem.Text = "間隔を狭く";
            密度を高くToolStripMenuItem.Click += new System.EventHandler(this.ChangeDensityMenuItem_Click);
            // 
            // menuAdvertise
            // 
            menuAdvertise.Name = "menuAdvertise";
            menuAdvertise.Size = new System.Drawing.Size(168, 22);
            menuAdvertise.Text = "関連商品を紹介";
            menuAdvertise.Click += new System.EventHandler(this.menuAdvertise_Click);
            // 
            // ステータスToolStripMenuItem
            // 
            ステータスToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            DumpP2pStatusMenuItem,
            DumpDataManagerMenuItem,
            Dump2chStatusMenuItem});
            ステータスToolStripMenuItem.Name = "ステータスToolStripMenuItem";
            ステータスToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            ステータスToolStripMenuItem.Text = "ステータス";
            // 
            // DumpP2pStatusMenuItem
            // 
            DumpP2pStatusMenuItem.Name = "DumpP2pStatusMenuItem";
            DumpP2pStatusMenuItem.Size = new System.Drawing.Size(149, 22);
            DumpP2pStatusMenuItem.Tag = "PeerToPeerNetwork";
            DumpP2pStatusMenuItem.Text = "P2Pネットワーク";
            DumpP2pStatusMenuItem.Click += new System.EventHandler(this.DumpStatusMenuItem_Click);
            // 
            // DumpDataManagerMenuItem
            // 
            DumpDataManagerMenuItem.Name = "DumpDataManagerMenuItem";
            DumpDataManagerMenuItem.Size = new System.Drawing.Size(149, 22);
            DumpDataManagerMenuItem.Tag = "DataManager";
            DumpDataManagerMenuItem.Text = "データマネージャ";
            DumpDataManagerMenuItem.Click += new System.EventHandler(this.DumpStatusMenuItem_Click);
            // 
            // Dump2chStatusMenuItem
            // 
            Dump2chStatusMenuItem.Name = "Dump2chStatusMenuItem";
            Dump2chStatusMenuItem.Size = new System.Drawing.Size(149, 22);
            Dump2chStatusMenuItem.Tag = "Channel2";
            Dump2chStatusMenuItem.Text = "２ちゃんねる";
            Dump2chStatusMenuItem.Click += new System.EventHandler(this.DumpStatusMenuItem_Click);
            // 
            // toolStripMenuItem16
            // 
            toolStripMenuItem16.Name = "toolStripMenuItem16";
            toolStripMenuItem16.Size = new System.Drawing.Size(165, 6);
            // 
            // toolStripMenuItem3
            // 
            toolStripMenuItem3.Name = "toolStripMenuItem3";
            toolStripMenuItem3.Size = new System.Drawing.Size(165, 6);
            // 
            // ウインドウの位置と順序ToolStripMenuItem
            // 
            ウインドウの位置と順序ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuSuperTopMost,
            this.menuAttachWindow});
            ウインドウの位置と順序ToolStripMenuItem.Name = "ウインドウの位置と順序ToolStripMenuItem";
            ウインドウの位置と順序ToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            ウインドウの位置と順序ToolStripMenuItem.Text = "ウインドウの位置と順序";
            // 
            // menuSuperTopMost
            // 
            this.menuSuperTopMost.CheckOnClick = true;
            this.menuSuperTopMost.Name = "menuSuperTopMost";
            this.menuSuperTopMost.Size = new System.Drawing.Size(194, 22);
            this.menuSuperTopMost.Text = "常に最前面に割り込む";
            this.menuSuperTopMost.Click += new System.EventHandler(this.AlwaysTopMostMenuItem_Click);
            // 
            // menuAttachWindow
            // 
            this.menuAttachWindow.CheckOnClick = true;
            this.menuAttachWindow.Name = "menuAttachWindow";
            this.menuAttachWindow.Size = new System.Drawing.Size(194, 22);
            this.menuAttachWindow.Text = "後面ウインドウに吸着する";
            this.menuAttachWindow.Click += new System.EventHandler(this.menuAttachWindow_Click);
            // 
            // menuTransparentMouse
            // 
            this.menuTransparentMouse.CheckOnClick = true;
            this.menuTransparentMouse.Name = "menuTransparentMouse";
            this.menuTransparentMouse.Size = new System.Drawing.Size(189, 22);
            this.menuTransparentMouse.Text = "マウスを完全透過させる";
            this.menuTransparentMouse.CheckedChanged += new System.EventHandler(this.menuTransparentMouse_CheckedChanged);
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            OpenPostingFormMenuItem,
            toolStripMenuItem19,
            ウインドウの位置と順序ToolStripMenuItem,
            this.menuTransparentMouse,
            toolStripMenuItem4,
            menuShowContents,
            toolStripMenuItem1,
            ViewStyleMenuItem,
            menuConfigLayout,
            this.描画品質を調整ToolStripMenuItem,
            this.特殊機能ToolStripMenuItem,
            toolStripMenuItem8,
            menuClose});
            this.contextMenu.Name = "contextMenuStrip1";
            this.contextMenu.Size = new System.Drawing.Size(190, 226);
            // 
            // 描画品質を調整ToolStripMenuItem
            // 
            this.描画品質を調整ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFramerateVsync,
            this.menuDoubleBuffering,
            this.menuRecycleBuffer,
            toolStripMenuItem2,
            FrameRateMenuItem,
            SpinWaitMenuItem});
            this.描画品質を調整ToolStripMenuItem.Name = "描画品質を調整ToolStripMenuItem";
            this.描画品質を調整ToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.描画品質を調整ToolStripMenuItem.Text = "描画品質を調整";
            // 
            // menuFramerateVsync
            // 
            this.menuFramerateVsync.Checked = true;
            this.menuFramerateVsync.CheckOnClick = true;
            this.menuFramerateVsync.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuFramerateVsync.Name = "menuFramerateVsync";
            this.menuFramerateVsync.Size = new System.Drawing.Size(191, 22);
            this.menuFramerateVsync.Text = "モニターリフレッシュと同期";
            this.menuFramerateVsync.Click += new System.EventHandler(this.menuFramerateVsync_Click);
            // 
            // menuDoubleBuffering
            // 
            this.menuDoubleBuffering.CheckOnClick = true;
            this.menuDoubleBuffering.Name = "menuDoubleBuffering";
            this.menuDoubleBuffering.Size = new System.Drawing.Size(191, 22);
            this.menuDoubleBuffering.Text = "ダブルバッファリング";
            this.menuDoubleBuffering.Click += new System.EventHandler(this.menuDoubleBuffering_Click);
            // 
            // menuRecycleBuffer
            // 
            this.menuRecycleBuffer.CheckOnClick = true;
            this.menuRecycleBuffer.Name = "menuRecycleBuffer";
            this.menuRecycleBuffer.Size = new System.Drawing.Size(191, 22);
            this.menuRecycleBuffer.Text = "バッファをリサイクル";
            this.menuRecycleBuffer.Visible = false;
            this.menuRecycleBuffer.Click += new System.EventHandler(this.menuRecycleBuffer_Click);
            // 
            // 特殊機能ToolStripMenuItem
            // 
            this.特殊機能ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuBouyomichan,
            toolStripMenuItem16,
            this.menuKeepConstantDelay,
            menuAdvertise,
            toolStripMenuItem3,
            ステータスToolStripMenuItem});
            this.特殊機能ToolStripMenuItem.Name = "特殊機能ToolStripMenuItem";
            this.特殊機能ToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.特殊機能ToolStripMenuItem.Text = "特殊機能";
            // 
            // menuBouyomichan
            // 
            this.menuBouyomichan.CheckOnClick = true;
            this.menuBouyomichan.Name = "menuBouyomichan";
            this.menuBouyomichan.Size = new System.Drawing.Size(168, 22);
            this.menuBouyomichan.Text = "棒読みちゃんと連携";
            this.menuBouyomichan.CheckedChanged += new System.EventHandler(this.menuBouyomichan_CheckedChanged);
            // 
            // menuKeepConstantDelay
            // 
            this.menuKeepConstantDelay.Name = "menuKeepConstantDelay";
            this.menuKeepConstantDelay.Size = new System.Drawing.Size(168, 22);
            this.menuKeepConstantDelay.Text = "遅延時間を変更";
            this.menuKeepConstantDelay.Click += new System.EventHandler(this.menuKeepConstantDelay_Click);
            // 
            // CommentMenu
            // 
            this.CommentMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            menuReplyToThis,
            toolStripMenuItem18,
            menuNgIdOfThis,
            anchorline});
            this.CommentMenu.Name = "CommentMenu";
            this.CommentMenu.Size = new System.Drawing.Size(164, 60);
            // 
            // OverlayForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(800, 320);
            this.MinimumSize = new System.Drawing.Size(160, 64);
            this.Name = "OverlayForm";
            this.contextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.overlaySettings)).EndInit();
            this.CommentMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Explicit ILiveWindow members forward to the Form's own methods and events, so code
        /// holding only the interface controls this form.
        /// </summary>
        void ILiveWindow.Show()
        {
            this.Show();
        }

        void ILiveWindow.Hide()
        {
            this.Hide();
        }

        void ILiveWindow.Close()
        {
            this.Close();
        }

        event FormClosingEventHandler ILiveWindow.FormClosing
        {
            add { this.FormClosing += value; }
            remove { this.FormClosing -= value; }
        }

        event FormClosedEventHandler ILiveWindow.FormClosed
        {
            add { this.FormClosed += value; }
            remove { this.FormClosed -= value; }
        }

        /// <summary>
        /// A centred, half-transparent label explaining mouse transparency, shown until
        /// TransparentMouseGuideClicked is set.
        /// </summary>
        private class TransparentMouseGuide : Ixrodor.Visualite.Components.Label
        {
            readonly ContextMenuStrip menu;

            public TransparentMouseGuide(ContextMenuStrip menu)
            {
                this.menu = menu;
                this.TextAlign = HorizontalAlignment.Center;
                this.SetText(
                    @"コメントがマウス操作に邪魔なら「マウス完全透過」を試してください。" + Environment.NewLine +
                    @"右クリックメニューから有効化できます。" + Environment.NewLine +
                    @"実況アプリと連動してON/OFFもできます。" + Environment.NewLine +
                    @"（このメッセージは左クリックで消えます。）"
                );
                // The ARGB alpha 0x80 makes the black fill about half transparent.
                this.SetFillColor(Color.FromArgb(0x80, 0x00, 0x00, 0x00));
            }

            protected override bool LayoutSelf(DrawContext context)
            {
                base.LayoutSelf(context);
                // Centres the label in its parent; for example, a 400x80 label in an 800x320
                // parent moves to (200,120).
                this.MoveTo((this.Parent.Width - this.Width) / 2, (this.Parent.Height - this.Height) / 2);

                // Returns false as soon as the guide flag is set, whether by a left click on this
                // label or by toggling mouse transparency.
                return (!Program.Preferences.OverlayWindow.TransparentMouseGuideClicked);
            }

            public override bool OnMouseButtonDown(MouseContext context, float lx, float ly)
            {
                switch (context.ActionButton)
                {
                    case Ixrodor.Visualite.MouseButtons.Left:
                        Program.Preferences.OverlayWindow.TransparentMouseGuideClicked = true;
                        break;

                    case Ixrodor.Visualite.MouseButtons.Right:
                        // A right click on the guide opens the main context menu at the cursor,
                        // since the overlay's own menu sits underneath.
                        this.menu.Show(context.Form, context.X, context.Y);
                        break;
                }
                
                // Returns true for every button, including ones that do nothing here.
                return true;
            }
        }
    }
}
