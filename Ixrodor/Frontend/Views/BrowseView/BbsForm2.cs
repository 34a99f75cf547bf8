/*
 * A window that shows live bulletin-board comments in a BbsControl, with a scrolling strip of
 * monitored article titles along the bottom. The constructor builds a DataScheduler whose
 * OnEnqueue hook filters each message and whose OnSchedule hook sends it to the UI thread for
 * display. Display may also speak the text through BouyomiChanClient or send it over SSTP.
 * MarqueeTimer moves the title labels and shows the scheduler's current delay. Toolbar toggles
 * write their state to Program.Preferences. Closing hides the windows, saves the bounds and shuts
 * the manager down, and FormClosed then disposes the manager, scheduler and speaker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ixrodor.Providers;
using FNF.Utility;
using System.Runtime.Remoting;

namespace Ixrodor.Frontend.Views.BrowseView {

    public partial class BbsForm2 : Form, ILiveWindow {

        private readonly DataManager manager;
        private readonly DataScheduler scheduler;
        private readonly PostingManager postManager;

        /// <summary>
        /// Hue, in degrees, of the last colorful comment; it carries over between messages so each
        /// new color is picked relative to the previous one.
        /// </summary>
        private int hue = 0;
        private static TimeSpan FRAME_INTERVAL = TimeSpan.FromMilliseconds(50);
        private readonly Random rnd = new Random();
        /// <summary>
        /// Set by the REC button and read in scheduler_OnEnqueue to decide whether incoming
        /// messages are passed to Recorder.
        /// </summary>
        private bool recordingEnabled = false;

        /// <summary>
        /// Created on the first message spoken while the toggle is on, then reused for the rest of
        /// the form's life.
        /// </summary>
        private BouyomiChanClient speaker = null;

        public BbsForm2(DataManager manager) {
            this.InitializeComponent();

            this.Text = manager.Board.Title + " - Nicort";

            // The browser font comes from the saved preference, with the dialog's designer font
            // passed to CreateFont.
            this.browser.Font = Program.Preferences.BrowseWindow.Browser.Font.CreateFont(this.fontMain.Font);
            this.browser.MouseWheel += delegate {
                // Scrolling to the very bottom turns auto-scroll back on, and scrolling up
                // anywhere else turns it off. Setting the button's Checked also fires
                // AutoScrollButton_CheckedChanged, which keeps browser.AutoScroll in step.
                if (this.browser.Document.Body.ScrollTop >= this.browser.Document.Body.ScrollRectangle.Height - this.browser.ClientSize.Height) {
                    this.browser.AutoScroll = true;
                    this.AutoScrollButton.Checked = true;
                } else {
                    this.browser.AutoScroll = false;
                    this.AutoScrollButton.Checked = false;
                }
            };

            // The font dialog opens on the font actually in use.
            this.fontMain.Font = this.browser.Font;
            // The strip is one small-caption line tall plus the top and bottom padding (1 + 1
            // pixels).
            this.MarqueePanel.Height = SystemFonts.SmallCaptionFont.Height + this.MarqueePanel.Padding.Vertical;

            this.manager = manager;
            this.manager.ChannelManager.OnJoinArticle += ChannelManager_OnJoinArticle;

            this.scheduler = new DataScheduler(manager);
            // scheduler_OnEnqueue returns null only after it has set message to null; otherwise it
            // returns a boxed bool. The non-null check therefore also guards the cast. The result
            // is stored in MyComment so that OnSchedule can pass it on as state.
            this.scheduler.OnEnqueue += (ref Message message, bool timeover) => {
                var postAnnounced = this.scheduler_OnEnqueue(ref message, this.manager.GetLocalTime(message));
                if (message != null) message.MyComment = (bool)postAnnounced;
            };
            this.scheduler.OnSchedule += (msg) => this.scheduler_OnSchedule(msg, msg.MyComment);

            this.postManager = new PostingManager(manager.ChannelManager);

            // Started last, so both hooks and postManager exist before any message arrives.
            this.scheduler.Start();
        }

        private void ChannelManager_OnJoinArticle(Article article) {
            // The join event may be raised on a non-UI thread, so the marquee update is marshalled
            // with Invoke.
            if (this.InvokeRequired) {
                this.Invoke(new MethodInvoker(() => {
                    this.UpdateMarqueeText();
                }));
            } else {
                this.UpdateMarqueeText();
            }
        }

        private void BbsForm_Load(object sender, EventArgs e) {

            // Setting Checked raises the CheckedChanged handlers only when the value changes; they
            // write the same value back to the preferences, and for simple mode they also apply it
            // to the browser.
            this.ColorfulMenuItem.Checked = Program.Preferences.BrowseWindow.Browser.Colorful;
            this.showImageButton.Checked = Program.Preferences.BrowseWindow.Browser.ShowImage;
            this.simpleModeSwitch.Checked = Program.Preferences.BrowseWindow.Browser.SimpleMode;
            this.DesktopBounds = Program.Preferences.BrowseWindow.Position.GetProperBounds(this.DesktopBounds);
            this.browser.AutoScroll = true;
        }

        private void BbsForm_Shown(object sender, EventArgs e) {
            this.Activate();
        }

        private void BbsForm_FormClosing(object sender, FormClosingEventArgs e) {

            // Both windows are hidden before the manager shuts down, so nothing is shown while
            // teardown runs.
            this.postManager.Hide();
            this.Hide();

            // Bounds are saved only in the Normal state, so minimized or maximized bounds are not
            // persisted.
            if (this.WindowState == FormWindowState.Normal) {
                Program.Preferences.BrowseWindow.Position.Bounds = this.DesktopBounds;
            }
            this.manager.Shutdown();
        }

        private void BbsForm_FormClosed(object sender, FormClosedEventArgs e) {

            // The manager was already shut down in FormClosing; here it is disposed together with
            // the scheduler and the lazily created speaker, which may still be null.
            this.manager.Dispose();
            this.scheduler.Dispose();
            speaker.DisposeIfNotNull();
        }

        private object scheduler_OnEnqueue(ref Message message, DateTime localTime) {
            // Recording happens before any filtering, so NG-filtered and stale messages are still
            // recorded when their article is found.
            if (this.recordingEnabled) {
                var article = this.manager.Service.FindArticle(message.ArticleKey);
                if (article != null) {
                    Recorder.Record(manager.Service, this.manager.Board.Key, article, message.Source);
                }
            }

            // A message matching one of this user's pending posts skips NG processing and the
            // staleness check. The true returned here marks it as the user's own comment.
            bool postAnnounced = this.postManager.CheckAndRemove(message.ArticleKey, message);
            if (!postAnnounced) {

                Program.Preferences.NgSettings.ProcessMessage(LiveChatMode.Bbs, ref message);

                // First-retrieve messages whose local time is more than 20 seconds old are
                // dropped. For example, a message whose local time is 25 seconds before
                // Chronos.UtcNow has message set to null and returns null, so it is not shown.
                if (message != null && message.Source.Type.IsFirstRetrieve() && message.Time != null && (Chronos.UtcNow - localTime).TotalSeconds > 20) {
                    message = null;
                    return null;
                }
            }
            return postAnnounced;
        }

        private void scheduler_OnSchedule(Message msg, object state) {
            // Skips messages that arrive while the form is being disposed; ScheduleMessage repeats
            // the check because it runs later, on the UI thread.
            if (this.Disposing) {
                return;
            }

            FormUtility.InvokeAsync(this, new Action<Message, object>(this.ScheduleMessage), new object[] { msg, state });
        }

        private void ScheduleMessage(Message msg, object state) {
            if (this.Disposing) {
                return;
            }

            // Boxed bool from the OnEnqueue hook; true means the comment is the user's own post.
            var postAnnounced = (bool)state;

            Color clr;
            if (!Program.Preferences.BrowseWindow.Browser.Colorful) {
                clr = SystemColors.WindowText;
            } else {
                // Keeps DarkBlue's saturation and intensity and only rotates the hue. Each step
                // adds 30–329 degrees, so two consecutive comments never share a hue. Example: 350
                // + 30 + 100 = 480, and 480 % 360 = 120.
                var hsi = Color.DarkBlue.ToHsiColor();
                hue += 30 + rnd.Next(0, 300);
                hue %= 360;
                hsi.H = hue;
                clr = hsi.ToRgbColor();
            }

            bool postMatch = false;
            // For comments that are not the user's own, every anchor range in every body line is
            // checked against the posted comments. postMatch becomes true if any range points at
            // one.
            if (!postAnnounced) {
                foreach (var line in msg.Body) {
                    foreach (CommentRange range in NichannelUtil.MatchAnchorRange(line)) {
                        if (postManager.PointsToPostedComment(msg.ArticleKey, range)) {
                            postMatch = true;
                            break;
                        }
                    }
                }
            }
            browser.AppendMessage(msg.ArticleKey, new BbsCommentInfo(msg), clr, postAnnounced, postMatch);

            if (bouyomiChan.Checked) {
                if (speaker == null) {
                    speaker = new BouyomiChanClient();
                }

                // Only comments with at most three non-blank trimmed lines are spoken. The lines
                // are joined with spaces and the fixed suffix is appended.
                var b = msg.Body.Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
                if (b.Length <= 3) {
                    try {
                        speaker.AddTalkTask(string.Join(" ", b) + "。…。。。");
                    } catch (RemotingException) {
                        // A remoting failure unchecks the toggle, so later messages do not try
                        // again until the user turns it back on.
                        this.bouyomiChan.Checked = false;
                        MessageBox.Show(this, "棒読みちゃんと通信できません。", "発声エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            if (this.enableSstp.Checked) {
                try {
                    // A new SstpClient is opened for each message. Body lines are joined with the
                    // literal "\n" token after the "\_q" prefix. Any exception is swallowed so
                    // that display goes on.
                    using (var client = new SstpClient()) {
                        client.Connect();
                        client.Send("\\_q" + string.Join("\\n", msg.Body));
                    }
                } catch {
                }
            }
        }

        private void TopMostButton_CheckedChanged(object sender, EventArgs e) {
            this.TopMost = this.TopMostButton.Checked;
        }

        private void AutoScrollButton_CheckedChanged(object sender, EventArgs e) {
            this.browser.AutoScroll = this.AutoScrollButton.Checked;
        }

        private void MainFontMenuItem_Click(object sender, EventArgs e) {
            // On OK the chosen font is applied and saved. On cancel the dialog is reset to the
            // browser's font so that it opens on the current font next time.
            if (this.fontMain.ShowDialog() == DialogResult.OK) {
                this.browser.Font = this.fontMain.Font;
                Program.Preferences.BrowseWindow.Browser.Font.Font = this.browser.Font;
            } else {
                this.fontMain.Font = browser.Font;
            }
        }

        /// <summary>
        /// True while stale marquee labels are being flushed; it switches MarqueeTimer_Tick to
        /// 16-pixel steps at a 20 ms interval.
        /// </summary>
        private bool cleaningupmarquee = false;

        private void StackPanel_ControlAdded(object sender, ControlEventArgs e) {
            // The control just added guarantees at least one child for Max. The panel grows when
            // the lowest child reaches the bottom padding and is never shrunk here.
            var bottom = this.MarqueePanel.Controls.OfType<Control>().Max(sel => sel.Bottom);
            if (bottom >= this.MarqueePanel.ClientRectangle.Bottom - this.MarqueePanel.Padding.Bottom) {
                this.MarqueePanel.Height = bottom + this.MarqueePanel.Padding.Bottom;
            }
        }

        private void UpdateMarqueeText() {
            // The loop body runs once and ends at the break.
            while (true) {
                foreach (var control in this.MarqueePanel.Controls.OfType<Control>().ToArray()) {
                    // Existing labels are grayed and their Tag is cleared to mark them stale.
                    // Labels that have not yet scrolled into view are removed at once.
                    control.ForeColor = Color.DarkGray;
                    control.Tag = null;

                    if (control.Left >= this.MarqueePanel.ClientRectangle.Right) {
                        this.MarqueePanel.Controls.Remove(control);
                        control.Dispose();
                    }
                }
                this.cleaningupmarquee = true;
                this.MarqueeTimer.Interval = 20;
                break;
            }
        }

        private void MarqueeTimer_Tick(object sender, EventArgs e) {
            this.MarqueePanel.SuspendLayout();
            // Rightmost label edge seen this tick; new labels are appended from this point.
            int currentLocation = 0;
            bool cleanuping = false;
            foreach (var control in this.MarqueePanel.Controls.OfType<Control>().ToArray()) {
                // Labels fully past the left edge are removed and disposed. Any remaining label
                // with a null Tag is stale and keeps the fast flush going.
                if (control.Right <= 0) {
                    this.MarqueePanel.Controls.Remove(control);
                    control.Dispose();
                } else {
                    if (control.Tag == null) {
                        cleanuping = true;
                    }
                    // A flush moves labels 16 pixels every 20 ms, against 1 pixel every 100 ms in
                    // normal mode.
                    control.Left -= (this.cleaningupmarquee ? 16 : 1);
                    currentLocation = Math.Max(currentLocation, control.Right);
                }
            }
            // The flush ends once no stale label is left on screen, and the 100 ms interval is
            // restored.
            if (this.cleaningupmarquee) {
                if (!cleanuping) {
                    this.MarqueeTimer.Interval = 100;
                    this.cleaningupmarquee = false;
                }
            }
            // When the rightmost label ends inside the panel, every monitored article's title and
            // a "◇" separator are appended after it. For example, with the rightmost edge at 300
            // and a 567-pixel panel, the next title starts at 300.
            if (currentLocation < this.MarqueePanel.ClientRectangle.Right) {
                foreach (var article in manager.ChannelManager.GetMonitoringArticles()) {
                    var cmtLabel = new Label {
                        Name = "label_" + article.Key.Name,
                        Font = SystemFonts.SmallCaptionFont,
                        AutoSize = true,
                        Tag = article,
                        Text = article.Title,
                        Left = currentLocation
                    };
                    this.MarqueePanel.Controls.Add(cmtLabel);
                    // PerformLayout lets AutoSize compute Width before currentLocation is advanced
                    // past the label.
                    cmtLabel.PerformLayout();
                    currentLocation += cmtLabel.Width;

                    var splitLabel = new Label {
                        Font = SystemFonts.SmallCaptionFont,
                        AutoSize = true,
                        ForeColor = System.Drawing.Color.Gray,
                        Tag = article,
                        Text = "◇",
                        Left = currentLocation
                    };
                    this.MarqueePanel.Controls.Add(splitLabel);
                    splitLabel.PerformLayout();
                    currentLocation += splitLabel.Width;
                }
            }
            this.MarqueePanel.ResumeLayout(true);

            // Shows the scheduler's delay in seconds with one decimal place, refreshed on every
            // tick.
            this.DelayTimeLabel.Text = this.scheduler.CurrentDelay.TotalSeconds.ToString("0.0");

        }

        private void ColorfulMenuItem_CheckedChanged(object sender, EventArgs e) {
            Program.Preferences.BrowseWindow.Browser.Colorful = this.ColorfulMenuItem.Checked;
        }

        private void showImageButton_CheckedChanged(object sender, EventArgs e) {
            Program.Preferences.BrowseWindow.Browser.ShowImage = this.showImageButton.Checked;
        }

        private void simpleModeSwitch_CheckedChanged(object sender, EventArgs e) {
            // The preference is written first and then applied to the browser.
            Program.Preferences.BrowseWindow.Browser.SimpleMode = (sender as ToolStripButton).Checked;
            this.browser.SimpleMode = Program.Preferences.BrowseWindow.Browser.SimpleMode;
        }

        private void openPostingForm_Click(object sender, EventArgs e) {
            this.postManager.Show(this);
        }

        private void recording_CheckStateChanged(object sender, EventArgs e) {
            // Red text marks that recording is on.
            this.recordingEnabled = this.recording.Checked;
            if (this.recordingEnabled) {
                this.recording.ForeColor = Color.Red;
            } else {
                this.recording.ForeColor = SystemColors.ControlText;
            }
        }

        public LiveChatMode Mode {
            get { return LiveChatMode.Bbs; }
        }

        public IWin32Window LiveForm {
            get { return this; }
        }

        public DataManager DataManager {
            get { return this.manager; }
        }

        public DataScheduler DataScheduler {
            get { return this.scheduler; }
        }


    }
}
