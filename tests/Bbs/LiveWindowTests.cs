/*
 * Runs the live comment windows end to end. Each test writes dat lines to StandInServer, sets
 * Program.Preferences to choose balloon or BBS-list mode, and hands Run a step callback. Run
 * creates the window through StartupForm's private CreateLiveWindow on its own STA thread and
 * polls the step until it returns true. Steps advance a local stage counter and post more comments
 * between polls. Values read inside the window are asserted only after Run returns, and a failed
 * check inside a step comes back as the inner exception of Run's throw.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Frontend;
using Ixrodor.Frontend.Configuration;
using Ixrodor.Frontend.Configuration.Settings;
using Ixrodor.Tests.Data;
using Ixrodor.Tests.Providers;
using Ixrodor.Tests.Viewer;
using Xunit;
using static Ixrodor.Tests.Overlay.OverlayRun;

namespace Ixrodor.Tests.Bbs
{
	/// <summary>
	/// The balloon window and the BBS list, opened as the start window opens them on a board of the
	/// stand-in server, under Xvfb; the WebBrowser's document is that of the stand-in engine.
	/// </summary>
	[Collection(StandInServer.Collection)]
	public class LiveWindowTests
	{
		/// <summary>
		/// Post writes to this dat name, each test lists it in the board's subject line, and Run
		/// asks Live for its info, so all three must agree.
		/// </summary>
		const string Key = "1300000000";
		readonly StandInServer server;

		public LiveWindowTests(StandInServer server)
		{
			this.server = server;
		}

		void Post(StandInServer to, string board, string body, string id, double secondsAgo = 1)
		{
			// The line's timestamp is UtcNow plus 9 hours minus secondsAgo, formatted to
			// hundredths, so the default is one second before now in UTC+9.
			to.Write("live23.2ch.net/" + board + "/dat/" + Key + ".dat", string.Format("名無し<><>{0:yyyy/MM/dd}(日) {0:HH:mm:ss.ff} ID:{1}<> {2} <>スレ\n",
				DateTime.UtcNow.AddHours(9).AddSeconds(-secondsAgo), id, body), "shift_jis", true);
		}

		/// <summary>
		/// Opens the live window of the preferences' mode on the board's thread (the start window's
		/// CreateLiveWindow) with the display delay set to 1 s, runs step on its thread every 200 ms until
		/// it says done, then closes it.
		/// </summary>
		void Run(Live live, Func<Form, bool> step)
		{
			var manager = new DataManager(live.Board);
			var info = live.Info(Key);
			manager.PrepareFetch(info);
			manager.ChannelManager.Duration = TimeSpan.FromSeconds(5);
			// Only the UI thread writes error, and it is read after Join, so a throw inside the
			// window or a step reaches the test thread.
			Exception error = null;
			var ui = new Thread(() =>
			{
				try
				{
				// CreateLiveWindow is private and static, so it is reached by reflection; anything
				// it throws arrives wrapped in TargetInvocationException and is kept in error.
				var window = (ILiveWindow)typeof(StartupForm).GetMethod("CreateLiveWindow", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { manager });
				var form = (Form)window.LiveForm;
				window.DataScheduler.SetManualDelay(TimeSpan.FromSeconds(1));
				var timer = new System.Windows.Forms.Timer { Interval = 200 };
				timer.Tick += (s, e) =>
				{
					// The timer stays stopped while step runs and restarts only when step returns
					// false, so polls never overlap; a true result or an exception closes the
					// form, which ends Application.Run.
					timer.Stop();
					try
					{
						if (!step(form))
						{
							timer.Start();
							return;
						}
					}
					catch (Exception ex)
					{
						error = ex;
					}
					form.Close();
				};
				manager.StartFetch(info.GetArticle());
				window.Show();
				timer.Start();
				Application.Run(form);
				}
				catch (Exception ex)
				{
					error = ex;
				}
			});
			// WinForms and WebBrowser need a single-threaded apartment; the background flag keeps
			// a window that never closes from holding the process open after the 60 s Join gives
			// up.
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			var ended = ui.Join(TimeSpan.FromSeconds(60));
			// error is checked before ended, so an exception is still reported when the window
			// also hung.
			if (error != null)
				throw new Exception("in the window", error);
			Assert.True(ended);
		}

		static HtmlElement Find(WebBrowser browser, Func<HtmlElement, bool> match)
		{
			// Returns the last matching element in Body.All, or null when none match.
			return browser.Document.Body.All.Cast<HtmlElement>().LastOrDefault(match);
		}

		[Fact]
		public void BalloonPopsUpNewCommentsOpensAnchorsAndNgsAnId()
		{
			using (new WorkingFolder())
			{
				var live = new Live(server, "balloon", Key + ".dat<>実況スレ (3)\n");
				Post(server, "balloon", "始まった", "first111");
				Post(server, "balloon", "きたー", "second22");
				Program.Preferences = new Preferences();
				Program.Preferences.MainWindow.LiveChatMode = LiveChatMode.Balloon;
				var pref = Program.Preferences.BalloonWindow;
				pref.Position = BalloonPosition.TopLeft;
				pref.WindowWidth = 320;
				pref.WindowHeight = 240;
				// Read as RGB; stage 1 checks BackColor against (0x10, 0x20, 0x30).
				pref.BackgroundColor = 0x102030;
				pref.Opacity = 0.9;
				pref.PopupTime = 1;
				int stage = 0;
				Rectangle bounds = Rectangle.Empty, expected = Rectangle.Empty;
				double opacity = 0;
				string tip = null;
				Run(live, form =>
				{
					var browser = Field<WebBrowser>(form, "browser");
					switch (stage)
					{
					case 0:	// the thread's last comment shown: a new one comes while it is kept visible
						if (!form.Visible || !browser.Document.Body.InnerText.Contains("きたー"))
							return false;
						Field<ToolStripMenuItem>(form, "menuKeepVisible").PerformClick();
						// The anchor runs from 1 to int.MaxValue, far past the thread's few
						// comments; the tip must still show the first comment.
						Post(server, "balloon", "新着 http://example.com/ >>1-2147483647", "newid123");
						stage++;
						return false;
					case 1:	// it pops up; its anchor opens the quoted comments, its ID is made NG
						if (!form.Visible || !browser.Document.Body.InnerText.Contains("新着"))
							return false;
						Field<ToolStripMenuItem>(form, "menuKeepVisible").PerformClick();
						bounds = form.Bounds;
						// Top-left of the primary working area, 24 px to the right, at the set
						// size; a working area at (0,0) gives (24, 0, 320, 240).
						expected = new Rectangle(Screen.PrimaryScreen.WorkingArea.Left + 24, Screen.PrimaryScreen.WorkingArea.Top, 320, 240);
						opacity = form.Opacity;
						Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30).ToArgb(), form.BackColor.ToArgb());
						Assert.Equal("http://example.com/", Find(browser, e => e.GetAttribute("href") == "http://example.com/").InnerText);
						// Hovering must open exactly one BulletinBoard BbsTip; Single throws if
						// none or several are open.
						Find(browser, e => e.GetAttribute("kind") == "intMsgRef").RaiseEvent("onmouseover");
						tip = Field<WebBrowser>(Application.OpenForms.OfType<Frontend.Views.BulletinBoard.BbsTip>().Single(), "browser").Document.Body.InnerText;
						// Started before the click, this timer keeps ticking inside a modal loop
						// and answers Yes once a form named MessageBoxForm appears; setting
						// DialogResult on a modal form closes it.
						var yes = new System.Windows.Forms.Timer { Interval = 300 };
						yes.Tick += (s, e) =>
						{
							var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
							if (box != null) { yes.Stop(); box.DialogResult = DialogResult.Yes; }
						};
						yes.Start();
						Find(browser, e => e.GetAttribute("class") == "hash" && e.InnerText == "newid123").RaiseEvent("onclick");
						stage++;
						return false;
					default:	// and hides after the pop-up time
						return !form.Visible;
					}
				});
				Assert.Equal(expected, bounds);
				// Compared to two places because Form.Opacity may not read back exactly 0.9.
				Assert.Equal(0.9, opacity, 2);
				Assert.Contains("始まった", tip);
				Assert.Contains(Program.Preferences.NgSettings.Filters, f => f.Expression == "newid123");
			}
		}

		[Fact]
		public void BbsListShowsCommentsAsTheyComeScrollsAndOpensAnchors()
		{
			using (new WorkingFolder())
			{
				var live = new Live(server, "bbslist", Key + ".dat<>実況スレ (30)\n");
				for (int i = 1; i <= 30; i++)
					Post(server, "bbslist", "レス" + i, "id" + i);
				Program.Preferences = new Preferences();
				Program.Preferences.MainWindow.LiveChatMode = LiveChatMode.Bbs;
				int stage = 0, replies = 0;
				string tip = null;
				Run(live, form =>
				{
					var browser = Field<WebBrowser>(form, "browser");
					var body = browser.Document.Body;
					switch (stage)
					{
					case 0:
						// The new comment is posted only after the 30th is listed, so it is
						// counted as the 31st.
						if (!body.InnerText.Contains("レス30"))
							return false;
						Post(server, "bbslist", ">>1-2147483647 新着", "newid123");
						stage++;
						return false;
					default:	// the new one listed at the end, scrolled down to
						// Scrolled to the bottom means ScrollTop reaches the scroll height minus
						// the visible height; 2000 px of content in a 400 px view needs 1600.
						if (!body.InnerText.Contains("新着") || body.ScrollTop < body.ScrollRectangle.Height - body.ClientRectangle.Height)
							return false;
						replies = body.Children.Cast<HtmlElement>().Count(e => e.GetAttribute("class") == "reply");
						Find(browser, e => e.GetAttribute("kind") == "intMsgRef").RaiseEvent("onmouseover");
						// The BBS list uses a different BbsTip class, from BrowseView, whose
						// browser field is bbsControl1.
						var bbsTip = Application.OpenForms.OfType<Frontend.Views.BrowseView.BbsTip>().Single();
						tip = Field<WebBrowser>(bbsTip, "bbsControl1").Document.Body.InnerText;
						return true;
					}
				});
				Assert.Equal(31, replies);
				Assert.Contains("レス1", tip);
			}
		}

		[Fact]
		public void BbsListRecordsTheThreadAndSendsCommentsBySstp()
		{
			using (new WorkingFolder())
			using (var sstp = new StandInServer(9801))
			{
				var live = new Live(sstp, "rec", Key + ".dat<>実況スレ (1)\n");
				Post(sstp, "rec", "始まった", "first111");
				Program.Preferences = new Preferences();
				Program.Preferences.MainWindow.LiveChatMode = LiveChatMode.Bbs;
				var record = Path.Combine("records", "2ch.net", "rec", Key + ".dat");
				var sent = Path.Combine(sstp.Data, "sstp.txt");
				int stage = 0;
				Run(live, form =>
				{
					// Only the first poll switches recording and SSTP on and posts; every later
					// poll only checks both files.
					if (stage++ == 0)
					{
						Field<ToolStripButton>(form, "recording").Checked = true;
						Field<ToolStripMenuItem>(form, "enableSstp").Checked = true;
						Post(sstp, "rec", "録音と送信", "newid123");
						return false;
					}
					return File.Exists(record) && File.ReadAllText(record).Contains("録音と送信")
						&& File.Exists(sent) && File.ReadAllText(sent).Contains("録音と送信");
				});
				Assert.Contains("名無し<><>", File.ReadAllLines(record).Last());
				// The sent text must begin with an SSTP/1.1 SEND request line.
				Assert.StartsWith("SEND SSTP/1.1", File.ReadAllText(sent));
			}
		}
	}
}
