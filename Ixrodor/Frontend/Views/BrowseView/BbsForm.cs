/*
 * Shows a live, auto-scrolling feed of board messages, with a ticker of article titles along the
 * bottom. The scheduler raises one event per message. The handler measures the message, then
 * queues work that runs on the UI thread. That work can read the message aloud, appends a
 * ReplyItem at the bottom of the scroll range, and wakes a background thread. The background
 * thread eases the scrollbar toward the end in 50 ms frames for as long as autoscroll is on.
 * UpdateReplies builds BbsComment controls only for replies inside the viewport. A timer scrolls
 * the title labels leftward and rebuilds them when an article is joined.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using Nicort.Win32;
using FNF.Utility;

namespace Ixrodor.Frontend.Views.BrowseView
{
    public partial class BbsForm : Form
    {
        readonly DataManager manager;
        readonly DataScheduler scheduler;

        /// <summary>
        /// The scroll thread waits on this event; it is set after each appended reply and when
        /// autoscroll is switched back on, and the scroll thread closes it on exit.
        /// </summary>
        readonly EventWaitHandle signalScroll = Chronos.CreateAutoResetEvent(false);
        readonly Thread scrolling;
        static readonly TimeSpan FRAME_INTERVAL = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// Volatile because the UI thread writes it while the scroll thread's frame loop reads it.
        /// </summary>
        volatile bool autoscroll = true;

        /// <summary>
        /// Running hue shared by every coloured control, so successive replies keep shifting
        /// colour.
        /// </summary>
        int hue = 0;
        /// <summary>
        /// Replies ordered by Position, each starting where the previous one ends; capped at 1000
        /// entries.
        /// </summary>
        readonly List<ReplyItem> replies = new List<ReplyItem>();
        readonly Random rnd = new Random();
        /// <summary>
        /// Created lazily on the first message that is spoken, and disposed when the form closes.
        /// </summary>
        BouyomiChanClient speaker;

        /// <summary>
        /// The scroll thread is created first but started last, after the scheduler, so it never
        /// runs before the fields it reads exist. The saved font preference is built with the
        /// dialog's font as its base, and the dialog is then synced to the result. The marquee
        /// height follows SmallCaptionFont because the ticker labels use that font.
        /// </summary>
        public BbsForm(DataManager manager) {
            this.scrolling = Chronos.CreateThread(this.ScrollAutomatically);
            this.InitializeComponent();
            this.Text = manager.Board.Title + " - Nicort";
            this.canvas.Font = Program.Preferences.BrowseWindow.Font.CreateFont(this.fontMain.Font);
            this.fontMain.Font = this.canvas.Font;
            this.MarqueePanel.Height = SystemFonts.SmallCaptionFont.Height + this.MarqueePanel.Padding.Vertical;
            this.manager = manager;
            this.manager.ChannelManager.OnJoinArticle += ChannelManager_OnJoinArticle;
            this.scheduler = new DataScheduler(this.manager);
            this.scheduler.OnSchedule += this.scheduler_OnSchedule;
            this.scheduler.Start();
            this.scrolling.Start();
        }

        /// <summary>
        /// The join event can arrive off the UI thread, so the marquee update is marshalled with
        /// Invoke when needed.
        /// </summary>
        void ChannelManager_OnJoinArticle(Article article) {
            if (this.InvokeRequired) {
                this.Invoke((MethodInvoker)(() => this.UpdateMarqueeText()));
            }
            else {
                this.UpdateMarqueeText();
            }
        }

        private void BbsForm_Load(object sender, EventArgs e) {
            this.ColorfulMenuItem.Checked = Program.Preferences.BrowseWindow.Colorful;
            this.DesktopBounds = Program.Preferences.BrowseWindow.Position.GetProperBounds(this.DesktopBounds);
        }

        /// <summary>
        /// Bounds are saved only in the Normal state, so a minimized or maximized rectangle is
        /// never stored. Interrupting the thread makes its WaitOne or Sleep throw
        /// ThreadInterruptedException, which ends the loop. The form is hidden before FormClosed
        /// joins that thread.
        /// </summary>
        private void BbsForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (this.WindowState == FormWindowState.Normal) {
                Program.Preferences.BrowseWindow.Position.Bounds = this.DesktopBounds;
            }
            this.manager.Shutdown();
            this.scrolling.Interrupt();
            this.Hide();
        }

        private void BbsForm_FormClosed(object sender, FormClosedEventArgs e) {
            Utility.JoinSafely(this.scrolling);
            this.manager.Dispose();
            this.scheduler.Dispose();
            Utility.DisposeIfNotNull(this.speaker);
        }

        /// <summary>
        /// Turns WM_VSCROLL line and page requests into a synthetic Scroll event, so these scroll
        /// paths also switch autoscroll off. The low word of wParam is the scroll code. For
        /// example, LINEDOWN with SmallChange 24 at Value 100 yields NewValue 124. Other codes give
        /// diff 0 and do nothing extra. The message still goes on to base.WndProc.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m) {
            const int WM_VSCROLL = 0x115;
            if (m.Msg == WM_VSCROLL) {
                var code = (ScrollCode)(ushort)m.WParam.ToInt32();
                int pos = m.WParam.ToInt32();
                int p = m.LParam.ToInt32();
                ScrollEventType type;
                int diff;
                switch (code) {
                    case ScrollCode.LINEDOWN: type = ScrollEventType.SmallIncrement; diff = this.scrollbar.SmallChange; break;
                    case ScrollCode.LINEUP: type = ScrollEventType.SmallDecrement; diff = -this.scrollbar.SmallChange; break;
                    case ScrollCode.PAGEDOWN: type = ScrollEventType.LargeIncrement; diff = this.scrollbar.LargeChange; break;
                    case ScrollCode.PAGEUP: type = ScrollEventType.LargeDecrement; diff = -this.scrollbar.LargeChange; break;
                    default: type = ScrollEventType.EndScroll; diff = 0; break;
                }
                if (diff != 0) {
                    var args = new ScrollEventArgs(type, scrollbar.Value + diff, ScrollOrientation.VerticalScroll);
                    this.scrollbar_Scroll(null, args);
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// The outer loop sleeps until signalled, and the inner loop animates while autoscroll
        /// holds. Each frame reads and sets the scrollbar via Invoke. diff is the distance to
        /// Maximum - LargeChange, the last value that still fills the view. The target speed is
        /// max(1, diff). Rising speed closes 1/16 of the gap per frame, and falling speed snaps to
        /// the target. Example: diff 320 with velocity 0 gives a step of 20, then 20 + (300 - 20) /
        /// 16 = 37.5. Near the end the speed equals diff, so the scrollbar lands exactly on the end
        /// and the loop waits again.
        /// </summary>
        void ScrollAutomatically() {
            try {
                while (this.signalScroll.WaitOne()) {
                    // Read once per wake-up, so the delay label shows the same value for the whole
                    // run.
                    var delay = this.scheduler.CurrentDelay;
                    double velocity = 0.0;
                    while (this.autoscroll) {
                        var begin = Chronos.Now;
                        int next = 0;
                        int min = 0, max = 0, lc = 0;
                        int diff = 0;
                        this.Invoke((Action)(() => {
                            next = this.scrollbar.Value;
                            min = this.scrollbar.Minimum;
                            max = this.scrollbar.Maximum;
                            lc = this.scrollbar.LargeChange;
                            diff = max - lc - next;
                            if (diff > 0) {
                                double velo = Math.Max(1, (diff / 1));
                                if (velo > velocity) velocity += (velo - velocity) / 16.0;
                                else velocity = velo;
                                next = (int)Math.Min(max - lc, next + velocity);
                                this.scrollbar.Value = next;
                            }
                            this.DelayTimeLabel.Text = delay.TotalSeconds.ToString("0.0");
                        }));
                        if (diff == 0) break;
                        var end = Chronos.Now;
                        // Sleeps only the rest of the 50 ms frame; a frame that took 10 ms sleeps
                        // 40.
                        var rest = begin.Add(FRAME_INTERVAL) - end;
                        if (rest > TimeSpan.Zero) Chronos.Sleep(rest);
                    }
                }
            }
            catch (ThreadInterruptedException) {
            }
            catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine(ex);
            }
            finally {
                this.signalScroll.Close();
            }
        }

        /// <summary>
        /// None is ignored, the three text kinds become replies, and any other type throws
        /// ArgumentException. The height is measured against the canvas width at arrival time. The
        /// pool work item runs Invoke synchronously, so the scroll thread is signalled only after
        /// the reply is in the list. Its empty catch drops any failure, including one from a form
        /// that has already closed.
        /// </summary>
        void scheduler_OnSchedule(Message msg) {
            switch (msg.Type) {
            case MessageType.None:
                return;
            case MessageType.Text:
            case MessageType.Html:
            case MessageType.Comment:
                var rep = new ReplyItem();
                rep.Message = msg;
                using (Graphics g = this.CreateGraphics()) {
                    rep.Height = (int)BbsComment.MeasureSize(g, canvas.Font, rep.Message.Body, canvas.ClientSize.Width).Height;
                }
                ThreadPool.QueueUserWorkItem(delegate(object obj) {
                    try {
                        this.Invoke((MethodInvoker)(() => {
                            if (this.Disposing) return;
                            if (this.bouyomiChan.Checked) {
                                if (this.speaker == null) {
                                    this.speaker = new BouyomiChanClient();
                                }
                                // Only messages with at most three non-blank trimmed lines are
                                // spoken, joined by spaces.
                                var lines = msg.Body.Select(line=>line.Trim()).Where(line=>line.Length>0).ToArray();
                                if (lines.Length <= 3) {
                                    try {
                                        this.speaker.AddTalkTask(string.Join(" ", lines) + "。…。。。");
                                    }
                                    catch (RemotingException) {
                                        // Unchecking the button stops later messages from trying
                                        // to speak after the first communication failure.
                                        this.bouyomiChan.Checked=false;
                                        MessageBox.Show(this, "棒読みちゃんと通信できません。", "発声エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                            }
                            lock(this.replies) {
                                if (this.replies.Count == 0) {
                                    rep.Position = 0;
                                }
                                else {
                                    var last = this.replies[replies.Count - 1];
                                    // Stacks replies end to end, e.g. heights 40 then 30 give
                                    // positions 0, 40, 70. When the list is full, the oldest is
                                    // dropped and Minimum rises by its height, so the remaining
                                    // positions stay valid. The list never grows past 1000.
                                    rep.Position = last.Position + last.Height;
                                    if (this.replies.Count >= 1000) {
                                        this.scrollbar.Minimum += this.replies[0].Height;
                                        this.replies.RemoveAt(0);
                                    }
                                }
                                // Leaves 20 px of slack past the last reply.
                                this.scrollbar.Maximum = rep.Position + rep.Height + 20;
                                this.replies.Add(rep);
                            }
                            this.UpdateReplies();
                        }));
                        this.signalScroll.Set();
                    }
                    catch {}
                });
                break;
            default:
                throw new ArgumentException();
            }
        }
 
        /// <summary>
        /// Scrolling anywhere above the end turns autoscroll off and unchecks its button. Reaching
        /// the end does not switch it back on.
        /// </summary>
        private void scrollbar_Scroll(object sender, ScrollEventArgs e) {
            if (e.NewValue < scrollbar.Maximum - scrollbar.LargeChange) {
                this.AutoScrollButton.Checked = false;
                this.autoscroll = false;
            }
            this.UpdateReplies();
        }

        /// <summary>
        /// Also fires when the scroll thread sets Value, which keeps the visible controls in step
        /// with the animation.
        /// </summary>
        private void scrollbar_ValueChanged(object sender, EventArgs e) {
            this.UpdateReplies();
        }

        /// <summary>
        /// Finds the reply that covers the top pixel, then takes replies until one starts below the
        /// viewport. Example: Value 100 with replies at 0 (h60), 60 (h50) and 110 picks index 1
        /// first, and stops at the first Position greater than 100 + canvas height. When no reply
        /// covers Value, such as an empty list or the 20 px slack, existing controls stay
        /// unchanged. Controls are matched to replies through their Tag. Controls off screen are
        /// disposed, missing ones are created, and all are placed at Position - Value.
        /// </summary>
        void UpdateReplies() {
                int newvalue = this.scrollbar.Value;
                ReplyItem[] should;
                lock(this.replies) {
                    int first = this.replies.FindIndex(item => item.Position <= newvalue && newvalue < item.Position + item.Height);
                    if (first < 0) return;
                    int last;
                    for (last = first; last < this.replies.Count; last++) {
                        if (this.replies[last].Position > newvalue + canvas.ClientSize.Height) break;
                    }
                    should = new ReplyItem[last - first];
                    while (last > first) {
                        should[last - first - 1] = this.replies[last - 1];
                        last--;
                    }
                }
                var boxes = canvas.Controls.OfType<BbsComment>().ToArray();
                this.canvas.SuspendLayout();
                foreach (var box in boxes) {
                    if (!should.Contains(box.Tag)) {
                        this.canvas.Controls.Remove(box);
                        box.Dispose();
                    }
                }
                foreach (var x in should) {
                    if (!boxes.Select(box=>box.Tag).Contains(x)) {
                        var newbox = CreateControl(x, this.canvas.ClientSize.Width);
                        canvas.Controls.Add(newbox);
                    }
                }
                foreach (var box in canvas.Controls.OfType<BbsComment>()) {
                    var repitem = ((ReplyItem)box.Tag);
                    box.Left = 8;
                    box.Top = repitem.Position - newvalue;
                    box.Width = this.canvas.ClientSize.Width;
                }
                this.canvas.ResumeLayout(true);
        }

        /// <summary>
        /// In colourful mode the hue starts from DarkBlue's HSI colour and advances by 30 to 329
        /// per control, since Next's upper bound is exclusive. FitHeight runs after Width is set,
        /// so the height matches the wrapped text.
        /// </summary>
        BbsComment CreateControl(ReplyItem item, int clientWidth) {
            var result = item.CreateControl();
            result.Font = this.canvas.Font;
            if (!Program.Preferences.BrowseWindow.Colorful) {
                result.ForeColor = this.canvas.ForeColor;
            } else {
                var hsibase = HsiColorConverter.ToHsiColor(Color.DarkBlue);
                hsibase.H = hue += 30 + rnd.Next(0, 300);
                result.ForeColor = hsibase.ToRgbColor();
            }
            result.BackColor = this.canvas.BackColor;
            result.Width = clientWidth;
            result.FitHeight();
            return result;
        }

        private void canvas_Resize(object sender, EventArgs e) {
            // LargeChange equals the viewport height, so Maximum - LargeChange is the value whose
            // view ends at the last reply. Stored reply heights are not remeasured here.
            this.scrollbar.LargeChange = this.canvas.ClientSize.Height;
            foreach (Control c in this.canvas.Controls) {
                c.Width = this.canvas.ClientSize.Width;
            }
        }
        
        private void BbsForm_Shown(object sender, EventArgs e)  {
            // Replaces the designer's LargeChange of 32 with the real canvas height once the form
            // is shown.
            this.canvas_Resize(sender, e);
        }

        private void TopMostButton_CheckedChanged(object sender, EventArgs e) {
            this.TopMost = this.TopMostButton.Checked;
        }

        private void AutoScrollButton_CheckedChanged(object sender, EventArgs e) {
            this.autoscroll = this.AutoScrollButton.Checked;
            // Wakes the scroll thread so it catches up to the end straight away.
            if (this.autoscroll) this.signalScroll.Set();
        }

        private void MainFontMenuItem_Click(object sender, EventArgs e) {
            if (this.fontMain.ShowDialog() == DialogResult.OK) {
                this.canvas.Font = this.fontMain.Font;
                Program.Preferences.BrowseWindow.Font.Font = this.canvas.Font;
            }
            else {
                // On cancel, the dialog is reset to the font actually in use.
                this.fontMain.Font = this.canvas.Font;
            }
        }

        /// <summary>
        /// Grows the panel whenever an added label reaches the padded bottom edge; the panel never
        /// shrinks.
        /// </summary>
        private void StackPanel_ControlAdded(object sender, ControlEventArgs e) {
            var maxbottom = this.MarqueePanel.Controls.OfType<Control>().Max(sel => sel.Bottom);
            if (maxbottom >= MarqueePanel.ClientRectangle.Bottom - MarqueePanel.Padding.Bottom) {
                MarqueePanel.Height = maxbottom + MarqueePanel.Padding.Bottom;
            }
        }

        /// <summary>
        /// Greys the existing labels and clears their Tag to mark them as old. Labels not yet
        /// scrolled into view are removed. The timer then switches to a fast 20 ms cleanup pace.
        /// </summary>
        void UpdateMarqueeText() {
            foreach (var m in MarqueePanel.Controls.OfType<Control>().ToArray()) {
                m.ForeColor = Color.DarkGray;
                m.Tag = null;
                if (m.Left >= MarqueePanel.ClientRectangle.Right) {
                    MarqueePanel.Controls.Remove(m);
                    m.Dispose();
                }
            }
            this.cleaningupmarquee = true;
            this.MarqueeTimer.Interval = 20;
        }
        bool cleaningupmarquee;
        /// <summary>
        /// Removes labels that have left the left edge and shifts the rest by 16 px during cleanup
        /// or 1 px otherwise. The normal 100 ms pace returns once no label with a null Tag remains.
        /// When the rightmost edge is inside the panel, a title label and a separator label are
        /// appended for each monitored article. PerformLayout gives each AutoSize label its width
        /// before the next one's Left is set; for example, maxright 300 and a title width of 120
        /// put the separator at 420.
        /// </summary>
        private void MarqueeTimer_Tick(object sender, EventArgs e) {
            this.MarqueePanel.SuspendLayout();
            int maxright = 0;
            bool containsNew = false;
            foreach (var m in MarqueePanel.Controls.OfType<Control>().ToArray()) {
                if (m.Right <= 0) {
                    MarqueePanel.Controls.Remove(m);
                    m.Dispose();
                }
                else {
                    if (m.Tag == null) containsNew = true;
                    m.Left -= this.cleaningupmarquee ? 16 : 1;
                    maxright = Math.Max(maxright, m.Right);
                }
            }
            if (this.cleaningupmarquee && !containsNew) {
                this.MarqueeTimer.Interval = 100;
                this.cleaningupmarquee = false;
            }
            if (maxright < MarqueePanel.ClientRectangle.Right) {
                foreach (var a in manager.ChannelManager.GetMonitoringArticles()) {
                    var lblTitle = new Label();
                    lblTitle.Name = "label_" + a.Key.Name;
                    lblTitle.Font = SystemFonts.SmallCaptionFont;
                    lblTitle.AutoSize = true;
                    lblTitle.Tag = a;
                    lblTitle.Text = a.Title;
                    lblTitle.Left = maxright;
                    MarqueePanel.Controls.Add(lblTitle);
                    lblTitle.PerformLayout();
                    maxright += lblTitle.Width;

                    var lblTerm = new Label();
                    lblTerm.Font = SystemFonts.SmallCaptionFont;
                    lblTerm.AutoSize = true;
                    lblTerm.ForeColor = Color.Gray;
                    lblTerm.Tag = a;
                    lblTerm.Text = "◇";
                    lblTerm.Left = maxright;
                    MarqueePanel.Controls.Add(lblTerm);
                    lblTerm.PerformLayout();
                    maxright += lblTerm.Width;
                }
            }
            this.MarqueePanel.ResumeLayout(true);
        }

        private void ColorfulMenuItem_CheckedChanged(object sender, EventArgs e) {
            Program.Preferences.BrowseWindow.Colorful = this.ColorfulMenuItem.Checked;
        }
    }
}
