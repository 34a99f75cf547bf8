/*
 * Shows a board's replies as a scrolling list of BbsComment controls, with a strip of scrolling
 * article titles along the bottom. The scheduler's thread raises scheduler_OnSchedule, which
 * measures each reply and appends it on the UI thread to the shared replies list under its lock.
 * It then signals the scrolling thread. That thread eases the scrollbar toward the bottom while
 * autoscroll is on, and every scrollbar change calls UpdateReplies, which keeps controls only for
 * the replies in view. A UI timer drives the title marquee separately.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Nicort.Connection.BBS;
using Ixrodor.Providers;
using Ixrodor.Providers.BBS;
using Nicort.Win32;

namespace Ixrodor.Frontend {
    public partial class BbsForm : Form {
        /// <summary>
        /// Written on the UI thread by the button and scroll handlers and read in a loop by the
        /// scrolling thread, so it must not be cached.
        /// </summary>
        private volatile bool autoscroll = true;
        /// <summary>
        /// Entries sit in order of Position and are read and written only under lock(replies).
        /// scheduler_OnSchedule keeps at most 1000 of them.
        /// </summary>
        private readonly List<ReplyItem> replies = new List<ReplyItem>();
        /// <summary>
        /// Set after each appended reply and when autoscroll is turned back on, waking
        /// ScrollAutomatically from its wait.
        /// </summary>
        private readonly AutoResetEvent signalScroll = new AutoResetEvent(false);
        private readonly IStartupForm StartupForm;
        private readonly DataManager manager;
        private readonly DataScheduler scheduler;
        private readonly Thread scrolling;
        private readonly Random rnd = new Random();
        /// <summary>
        /// Keeps growing so each colourful reply lands on a different hue from the one before.
        /// </summary>
        private int hue = 0;
        /// <summary>
        /// True while the marquee is moving old labels off quickly after UpdateMarqueeText.
        /// MarqueeTimer_Tick clears it once no untagged label is left.
        /// </summary>
        private bool cleaningupmarquee = false;

        public BbsForm(IStartupForm form, DataManager manager, ArticleInfo article) {
            this.StartupForm = form;

            // スレッドを流す実行スレッドを配置
            this.scrolling = new Thread(new ThreadStart(ScrollAutomatically));

            // 初期化
            this.InitializeComponent();
            this.Text = manager.Board.Title + " - Nicort";

            this.canvas.Font = this.fontMain.Font;
            // Makes the marquee exactly one small-caption line tall plus its vertical padding.
            // StackPanel_ControlAdded may grow it later.
            this.MarqueePanel.Height = SystemFonts.SmallCaptionFont.Height + this.MarqueePanel.Padding.Vertical;

            // 受信と表示の連携初期化
            this.manager = manager;
            this.manager.MAX_TEXT_LINES = Int32.MaxValue;
            this.manager.ChannelManager.OnJoinArticle += new ArticleHandler(ChannelManager_OnJoinArticle);
            this.scheduler = new DataScheduler(this.manager);
            this.scheduler.OnSchedule += new MessageHandler(scheduler_OnSchedule);

            // 受信スレッドの開始処理
            this.scheduler.Start();
            // Both the scheduler and the manager start before the scrolling thread does. Its first
            // Set can arrive early because the event stays signalled until ScrollAutomatically
            // waits on it.
            this.manager.StartToRetrieve(article);
            this.manager.StartToCollabolate();

            // スクロール用スレッドを開始
            this.scrolling.Start();
        }

        /// <summary>
        /// The join event can come from a non-UI thread, and UpdateMarqueeText asserts it runs on
        /// the UI thread, so the call is marshalled there when needed.
        /// </summary>
        private void ChannelManager_OnJoinArticle(Article article) {
            if(this.InvokeRequired) {
                this.Invoke((MethodInvoker)delegate { this.UpdateMarqueeText(); });
            } else {
                this.UpdateMarqueeText();
            }
        }

        /// <summary>
        /// Interrupting wakes the scrolling thread from WaitOne or Sleep with
        /// ThreadInterruptedException, which ends ScrollAutomatically. Joining it before closing
        /// signalScroll keeps it from waiting on a closed handle.
        /// </summary>
        private void BbsForm_FormClosed(object sender, FormClosedEventArgs e) {
            this.manager.Shutdown();
            this.scrolling.Interrupt();
            Utility.JoinSafely(this.scrolling);
            signalScroll.Close();

            // 掃除
            if(this.manager != null) {
                this.manager.Dispose();
            }
            if(this.scheduler != null) {
                this.scheduler.Dispose();
            }

            // Gives control back to the form that opened this window.
            this.StartupForm.RestoreState();
        }

        protected override void WndProc(ref System.Windows.Forms.Message m) {
			const int WM_VSCROLL = 0x0115;

			// The low word of WParam holds the scroll code. Line and page codes are turned into a
			// target value, for example Value 100 plus SmallChange 24 gives 124 for LINEDOWN. That
			// value goes through scrollbar_Scroll, so these scrolls count as the user's and can
			// switch autoscroll off. Any other code gives delta 0 and only reaches base.WndProc.
			switch (m.Msg) {
				case WM_VSCROLL: {
						var lo = (short)((long)(m.WParam.ToInt64() & 0xFFFF));
						var code = (ScrollCode)lo;
						ScrollEventType type;
						int delta;
						switch (code) {
							case ScrollCode.LINEDOWN: type = ScrollEventType.SmallIncrement; delta = this.scrollbar.SmallChange; break;
							case ScrollCode.LINEUP: type = ScrollEventType.SmallDecrement; delta = -this.scrollbar.SmallChange; break;
							case ScrollCode.PAGEDOWN: type = ScrollEventType.LargeIncrement; delta = this.scrollbar.LargeChange; break;
							case ScrollCode.PAGEUP: type = ScrollEventType.LargeDecrement; delta = -this.scrollbar.LargeChange; break;
							default: type = ScrollEventType.EndScroll; delta = 0; break;
						}
						if (delta != 0) {
							ScrollEventArgs e = new ScrollEventArgs(type, this.scrollbar.Value + delta, ScrollOrientation.VerticalScroll);
							this.scrollbar_Scroll(null, e);
						}
					}
					break;
			}
			base.WndProc(ref m);
		}

        /// <summary>
        /// Runs on its own thread and touches the scrollbar only through Invoke. diff is the
        /// distance from Value to the lowest top position (Maximum - LargeChange). velocity moves a
        /// sixteenth of the way toward diff each step and drops straight to diff when it is
        /// smaller. Example: diff 160 from rest gives a step of 10, then diff 150 gives 10+140/16 =
        /// 18.75, so the scroll starts gently and slows near the bottom. The inner loop ends when
        /// diff is 0 or autoscroll turns off, and then waits for the next signal.
        /// </summary>
        private void ScrollAutomatically() {
            try {
                while(this.signalScroll.WaitOne()) {
                    var delay = this.scheduler.CurrentDelay;
                    double velocity = 0;
                    while(this.autoscroll) {
                        DateTime timestamp = DateTime.Now;
                        int value = 0, min = 0, max = 0, lc = 0, diff = 0;
                        this.Invoke((MethodInvoker)delegate {
							        value = this.scrollbar.Value;
                                    min = this.scrollbar.Minimum;
                                    max = this.scrollbar.Maximum;
                                    lc = this.scrollbar.LargeChange;
                                    diff = max - lc - value;
                                    if(diff > 0) {
                                        // Keeps the target at least one pixel so small gaps still
                                        // close.
                                        double adiff = Math.Max(1.0, diff / 1.0);
                                        if(adiff > velocity) {
                                            velocity += (adiff - velocity) / 16;
                                        } else {
                                            velocity = adiff;
                                        }
                                        value = (int)Math.Min(max - lc, (double)value + velocity);
                                        this.scrollbar.Value = value;
                                    }
                                    this.DelayTimeLabel.Text = delay.TotalSeconds.ToString("0.0");
                                });
                        if(diff == 0) {
                            break;
                        }
                        // Each step is paced to 50 ms including the time spent in Invoke. If
                        // Invoke took longer, the next step starts at once.
                        var rest = timestamp.Add(TimeSpan.FromMilliseconds(50)) - DateTime.Now;
                        if(rest > TimeSpan.Zero) {
                            Thread.Sleep(rest);
                        }
                    }
                }
            } catch(ThreadInterruptedException) {
            }
        }

        /// <summary>
        /// Heartbeats are ignored and any type not listed throws ArgumentException. A reply is
        /// measured with a throw-away control and then appended through the thread pool, so this
        /// thread never waits on Invoke.
        /// </summary>
        private void scheduler_OnSchedule(Message msg) {
            switch(msg.Type) {
                case MessageType.HEARTBEAT:
                    break;
                case MessageType.COMMENT:
                case MessageType.DEMO:
                case MessageType.RAW:
                    ReplyItem rep = new ReplyItem() { Message = msg };
                    // 計算するためのインスタンスを生成
                    using(var item = CreateControl(rep)) {
                        rep.Height = item.Height;
                    }
                    // UIスレッドで一覧へ追加
                    ThreadPool.QueueUserWorkItem(delegate {
                        try {
                            // 子スレッドからUIを操作する処理を配置
                            Invoke((MethodInvoker)delegate {
                                // Position is the running total of heights. Example: the last
                                // reply at 480 with height 40 puts the next at 520, and with
                                // height 30 Maximum becomes 570 (bottom plus 20). Past 1000
                                // entries, the oldest is dropped and Minimum rises by its height,
                                // so Positions stay absolute while the range shrinks.
                                lock(replies) {
                                    if(replies.Count == 0) {
                                        rep.Position = 0;
                                    } else {
                                        ReplyItem last = replies[replies.Count - 1];
                                        rep.Position = last.Position + last.Height;
                                        if(replies.Count >= 1000) {
                                            this.scrollbar.Minimum += replies[0].Height;
                                            replies.RemoveAt(0);
                                        }
                                    }
                                    this.scrollbar.Maximum = rep.Position + rep.Height + 20;
                                    replies.Add(rep);
                                }
                                UpdateReplies();
                            });
                            // Set is called after Invoke returns, so the scrolling thread sees the
                            // new Maximum.
                            this.signalScroll.Set();
                        } catch {
                        }
                    });
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Any scroll that ends above the bottom position turns autoscroll off and unchecks its
        /// button. Scrolling to the bottom leaves the setting unchanged.
        /// </summary>
        private void scrollbar_Scroll(Object sender, ScrollEventArgs e) {
            if(e.NewValue < this.scrollbar.Maximum - this.scrollbar.LargeChange) {
                this.AutoScrollButton.Checked = false;
                this.autoscroll = false;
            }
            UpdateReplies();
        }

        private void scrollbar_ValueChanged(object sender, EventArgs e) {
            this.UpdateReplies();
        }

        /// <summary>
        /// Keeps only the visible replies as controls. It finds the reply covering Value and takes
        /// the ones after it until one starts below the view. Example: Value 500 and a canvas 300
        /// high keep replies whose Position is at most 800. If no reply covers Value, as with an
        /// empty list or the 20-pixel tail, the controls are left as they are.
        /// </summary>
        private void UpdateReplies() {
            int index, right;
            int newvalue = this.scrollbar.Value;
            ReplyItem[] remain;

            // 可視対象の配列を取得
            lock(this.replies) {
                index = replies.FindIndex(item => item.Position <= newvalue && newvalue < item.Position + item.Height);
                if(index < 0) {
                    return;
                }
                // 可視要素をはみ出した要素を計算
                for(right = index; right < replies.Count; right++) {
                    if(this.replies[right].Position > newvalue + this.canvas.ClientSize.Height) {
                        break;
                    }
                }
                // うち残す対象の配列を作り出し
                remain = new ReplyItem[right - index];
                // Copies backward from right-1 down to index, so remain keeps list order.
                for(; right > index; right--) {
                    remain[right - index - 1] = this.replies[right - 1];
                }
            }

            BbsComment[] boxes = this.canvas.Controls.OfType<BbsComment>().ToArray();
            this.canvas.SuspendLayout();

            // いらない要素からクリア
            foreach(var item in boxes) {
                // Controls match replies through Tag, which holds the ReplyItem reference set by
                // ReplyItem.CreateControl.
                if(!remain.Contains(item.Tag)) {
                    this.canvas.Controls.Remove(item);
                    item.Dispose();
                }
            }

            // 新しく表示するもの
            foreach(var item in remain) {
                if(!boxes.Select(box => box.Tag).Contains(item)) {
                    var box = CreateControl(item);
                    this.canvas.Controls.Add(box);
                }
            }

            // 更新
            foreach(var item in this.canvas.Controls.OfType<BbsComment>()) {
                var tag = (ReplyItem)item.Tag;
                item.Left = 8;
                // Top is the reply's absolute Position less the scroll value, so it is negative
                // for a reply partly above the view.
                item.Top = tag.Position - newvalue;
                item.Width = this.canvas.ClientSize.Width;
            }
            this.canvas.ResumeLayout(true);
        }
        
        /// <summary>
        /// Each control gets the canvas font and colours when it is made. In colourful mode, each
        /// call, measuring calls included, moves hue on by 30 to 329 from DarkBlue's HSI colour.
        /// </summary>
        private BbsComment CreateControl(ReplyItem item) {
            var box = item.CreateControl();
            box.Font = this.canvas.Font;
            if(!this.ColorfulButton.Checked) {
                box.ForeColor = this.canvas.ForeColor;
            } else {
                var hsi = HsiColorConverter.ToHsiColor(Color.DarkBlue);
                hsi.H = this.hue = this.hue + 30 + rnd.Next(0, 300);
                box.ForeColor = hsi.ToRgbColor();
            }
            box.BackColor = this.canvas.BackColor;
            return box;
        }

        private void canvas_Resize(object sender, EventArgs e) {
            // With LargeChange equal to the visible height, Maximum - LargeChange is the top value
            // that shows the last reply. The autoscroll and Scroll checks depend on this.
            this.scrollbar.LargeChange = this.canvas.ClientSize.Height;
            foreach (Control box in canvas.Controls) {
                box.Width = this.canvas.ClientSize.Width;
            }
        }

        private void BbsForm_Shown(object sender, EventArgs e) {
            // Runs the resize logic once the real client size is known.
            canvas_Resize(sender, e);
        }

        private void TopMostButton_CheckedChanged(object sender, EventArgs e) {
            this.TopMost = this.TopMostButton.Checked;
        }

        private void AutoScrollButton_Click(object sender, EventArgs e) {
            // Re-checking wakes the scrolling thread so it catches up at once.
            this.autoscroll = this.AutoScrollButton.Checked;
            if(this.autoscroll) {
                this.signalScroll.Set();
            }
        }

        /// <summary>
        /// Only controls created afterward take the new font. On cancel, the dialog is reset to the
        /// canvas font so it reopens with the current one.
        /// </summary>
        private void MainFontButton_Click(object sender, EventArgs e) {
            if(this.fontMain.ShowDialog() == DialogResult.OK) {
                this.canvas.Font = this.fontMain.Font;
            } else {
                this.fontMain.Font = this.canvas.Font;
            }
        }

        private void StackPanel_ControlAdded(object sender, ControlEventArgs e) {
            // Grows the panel to the lowest child plus bottom padding and never shrinks it.
            var bottom = this.MarqueePanel.Controls.OfType<Control>().Max(sel => sel.Bottom);
            if(bottom >= this.MarqueePanel.ClientRectangle.Bottom - MarqueePanel.Padding.Bottom) {
                this.MarqueePanel.Height = bottom + MarqueePanel.Padding.Bottom;
            }
        }

        /// <summary>
        /// Greys every current label and clears its Tag to mark it as old. Labels already past the
        /// right edge are removed. The timer then speeds up to 20 ms for the cleanup pass.
        /// </summary>
        private void UpdateMarqueeText() {
            Debug.Assert(!this.InvokeRequired);
            foreach(var label in this.MarqueePanel.Controls.OfType<Control>().ToArray()) {
                label.ForeColor = Color.DarkGray;
                label.Tag = null;
                if(label.Left >= this.MarqueePanel.ClientRectangle.Right) {
                    this.MarqueePanel.Controls.Remove(label);
                    label.Dispose();
                }
            }
            this.cleaningupmarquee = true;
            this.MarqueeTimer.Interval = 20;
        }

        /// <summary>
        /// Moves every label left by 1 pixel, or 16 during cleanup, and removes those fully off the
        /// left edge. pos ends as the rightmost label's right edge, or 0 when there are none.
        /// </summary>
        private void MarqueeTimer_Tick(object sender, EventArgs e) {
            this.MarqueePanel.SuspendLayout();

            int pos = 0;
            bool random = false;

            // アイテムがあれば移動
            foreach(Control label in this.MarqueePanel.Controls.OfType<Control>().ToArray()) {
                if(label.Right <= 0) {
                    this.MarqueePanel.Controls.Remove(label);
                    label.Dispose();
                } else {
                    if(label.Tag == null) {
                        random = true;
                    }
                    label.Left -= cleaningupmarquee ? 16 : 1;
                    pos = Math.Max(pos, label.Right);
                }
            }
            // 掃除終わったら間を開けて復帰
            if(cleaningupmarquee && !random) {
                this.MarqueeTimer.Interval = 100;
                this.cleaningupmarquee = false;
            }

            // 表示するアイテム
            if(pos < this.MarqueePanel.ClientRectangle.Right) {
                foreach(var art in manager.ChannelManager.GetMonitoringArticles()) {
                    var label = new Label() {
                        Name = "label_" + art.Key.Number,
                        Font = SystemFonts.SmallCaptionFont,
                        AutoSize = true,
                        Tag = art,
                        Text = art.Title,
                        Left = pos,
                    };
                    this.MarqueePanel.Controls.Add(label);
                    // Lays out the AutoSize label at once so Width is current before pos advances.
                    label.PerformLayout();
                    pos += label.Width;

                    var dia = new Label() {
                        Font = SystemFonts.SmallCaptionFont,
                        AutoSize = true,
                        ForeColor = Color.Gray,
                        Tag = art,
                        Text = "◇",
                        Left = pos,
                    };
                    this.MarqueePanel.Controls.Add(dia);
                    dia.PerformLayout();
                    pos += dia.Width;
                }
            }
            this.MarqueePanel.ResumeLayout(true);
        }
    }

    /// <summary>
    /// Position is the reply's offset in the scrollbar's coordinates, and Height is its measured
    /// control height.
    /// </summary>
    class ReplyItem {
        public Message Message;
        public int Position; // 絶対的な座標値
        public int Height;

        /// <summary>
        /// Body lines are joined with newlines. Tag points back to this item so UpdateReplies can
        /// match controls to replies.
        /// </summary>
        public BbsComment CreateControl() {
            return new BbsComment() {
                Number = this.Message.Number.ToString(),
                Author = this.Message.Author,
                Trip = this.Message.Trip,
                ID = this.Message.Id,
                TimeStamp = this.Message.ServerTime,
                Text = String.Join(Environment.NewLine, this.Message.Body),
                Tag = this,
            };
        }
    }
}
