/*
 * Runs the overlay window through OverlayRun against a board served by StandInServer, posts
 * comments by appending to the thread's dat file, and checks what the window draws and keeps once
 * menu items are clicked. Comments arrive by polling and are animated on another thread, so every
 * check on them waits with Live.Wait. Private fields and handlers reached by reflection give
 * access to the animator, tracker, designer, delay graph and status. Each OverlayRun replaces
 * Program.Preferences, which the tests inspect after clicks and write back to check what is kept.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ixrodor.Frontend;
using Ixrodor.Frontend.Configuration;
using Ixrodor.Frontend.Views;
using Ixrodor.Frontend.Views.OverlayGdi;
using Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners;
using Ixrodor.Frontend.Views.OverlayGdi.Visualets;
using Ixrodor.Overlay;
using Ixrodor.Tests.Data;
using Ixrodor.Tests.Providers;
using Ixrodor.Tests.Viewer;
using User32 = Ixrodor.Win32.User32;
using Xunit;

namespace Ixrodor.Tests.Overlay
{
	/// <summary>
	/// Shares the StandInServer fixture with the other classes of its collection, and xUnit runs
	/// the classes of one collection one after another.
	/// </summary>
	[Collection(StandInServer.Collection)]
	public class OverlayJobTests
	{
		readonly StandInServer server;

		public OverlayJobTests(StandInServer server)
		{
			this.server = server;
		}

		[Fact]
		public void CommentsFlowOverTheWindowAndTheStyleMenuSwitchesToBubble()
		{
			using (var run = new OverlayRun(server, "ovflow"))
			{
				run.Post("a1", "流れるコメント");
				// Looked up by its first line; before any style change the comment must be drawn
				// as a NicoMessage.
				Assert.True(Live.Wait(() => run.Comment("流れるコメント") is NicoMessage, 30));
				var nico = run.Comment("流れるコメント");
				var x0 = nico.X;
				// A flowing comment's X must drop by more than 20 pixels within 5 seconds.
				Assert.True(Live.Wait(() => nico.X < x0 - 20, 5), "moves from right to left");

				// The click changes the preference at once; only a comment posted after it is
				// checked for the bubble type.
				run.Click("バブル");
				Assert.Equal(ViewStyle.Bubble, Program.Preferences.OverlayWindow.ViewStyle);
				run.Post("a1", "泡のコメント");
				Assert.True(Live.Wait(() => run.Comment("泡のコメント") is BubbleMessage, 30));
			}
		}

		[Fact]
		public void FontSpeedFrameRateAndLayoutMenusChangeTheDrawingAndAreKept()
		{
			// Preferences.Write is called below, so the test runs inside its own working folder.
			using (new WorkingFolder())
			using (var run = new OverlayRun(server, "ovmenu"))
			{
				// Each click finds its menu item by text, searching the submenus too.
				run.Click("32 pt");
				run.Click("FPS = 10");
				run.Click("7 秒");
				run.Click("下からレイアウトする");
				// The frame rate is read from the animator's private field straight after the
				// clicks.
				var animator = run.Get<OverlayAnimator>("animator");
				Assert.Equal(10, animator.FrameRate);
				run.Post("b1", "大きな字");
				Assert.True(Live.Wait(() => run.Comment("大きな字") != null, 30));
				// Drawn at 32 pt, placed from the bottom, passing in 7 seconds (640 + width each).
				var m = run.Comment("大きな字");
				Assert.Equal(32f, run.Designer.NormalFont.SizeInPoints);
				Assert.True(m.Y > run.Designer.Height / 2, "laid out from the bottom");
				// For a message 160 wide, a 7-second pass gives -(640 + 160) / 7 ≈ -114.3 per
				// second; the comparison is to one decimal place.
				Assert.Equal(-(640f + m.Width) / 7, NicoFrame.GetVelocityX(m.Size), 1);

				Program.Preferences.Write();
				// Read back from the file so the choices are checked as stored, not only as held
				// in memory.
				var kept = Preferences.Read().OverlayWindow;
				Assert.Equal(32f, kept.Font.Size);
				Assert.Equal(10, kept.NicoStyle.FrameRate);
				Assert.Equal(7.0, kept.NicoStyle.PassingTime);
				Assert.True(kept.LayoutFromBottom);
			}
		}

		[Fact]
		public void AlwaysOnTopAttachAndClickThroughOnlyAutomaticWithThePrivilege()
		{
			// AlwaysOnTop starts off, so the click below turns it on.
			using (var run = new OverlayRun(server, "ovwin", p => p.OverlayWindow.AlwaysOnTop = false))
			{
				Form behind = null;
				run.Do(() =>
				{
					// Inflating by 40 on each side makes this window larger than the overlay and
					// around it.
					behind = new Form { Text = "番組", StartPosition = FormStartPosition.Manual, Bounds = Rectangle.Inflate(run.Form.Bounds, 40, 40) };
					behind.Show();
				});
				run.Click("常に最前面に割り込む");
				Assert.True(Program.Preferences.OverlayWindow.AlwaysOnTop);
				Assert.True(Live.Wait(() => run.Form.TopMost, 5), "raised over the window that came over it");

				// Attached when moved onto the window behind; then it follows that window.
				run.Click("後面ウインドウに吸着する");
				Assert.True(Program.Preferences.OverlayWindow.WindowAttach);
				// Attaching is called directly on the window thread instead of waiting for a move.
				run.Do(() => run.Get<OverlayTracker>("tracker").AttachGroundWindow());
				// Four AttachNotify visualets appearing is taken as the sign of the attachment.
				Assert.True(Live.Wait(() => OverlayRun.ChildrenOf<AttachNotify>(run.Form.Motherlet).Length == 4, 5));
				var at = run.Form.Location;
				run.Do(() => behind.Location += new Size(30, 20));
				// Moving the window behind by (30, 20) must move the overlay by the same offset.
				Assert.True(Live.Wait(() => run.Form.Location == at + new Size(30, 20), 5));

				run.Click("マウスを完全透過させる");
				Assert.True(Program.Preferences.OverlayWindow.TransparentMouse);
				// Checked on the native window's style value, not only in the preferences.
				Assert.Equal(0x20, User32.GetWindowLongPtr(run.Form.CachedHandle, -20).ToInt64() & 0x20);
				Assert.True(run.Get<ControlForm>("ctrlForm").Visible, "the bubble that reaches the menu");

				// A listed application in front turns click-through off only with the privilege
				// (which the trial gives: tests/Extras).
				var foreground = typeof(OverlayForm).GetMethod("foretrack_OnDedicatedApplicationForeground", BindingFlags.NonPublic | BindingFlags.Instance);
				run.Do(() => foreground.Invoke(run.Form, new object[] { "TVTest.exe" }));
				Assert.True(Program.Preferences.OverlayWindow.TransparentMouse);
				// Closed on the window thread it was created on.
				run.Do(() => behind.Close());
			}
		}

		[Fact]
		public void AsciiArtDelayAndNgIdFromTheCommentMenu()
		{
			using (var run = new OverlayRun(server, "ovaa"))
			{
				// Six lines from one poster form one post, which must be drawn as an AsciiArt
				// picture and not as a text comment.
				run.Post("aa1", "　 ∧＿∧", "　（　´∀｀）", "　（　　　　）", "　｜ ｜　|", "　（_＿）＿）", "──────");
				var aa = run.Child<AsciiArt>();
				Assert.True(Live.Wait(() => aa.Width > 0, 30), "shown as a picture");
				Assert.Null(run.Comment("∧＿∧"));

				// The delay menu's dialog keeps it fixed; the graph says so.
				run.Form.BeginInvoke(new MethodInvoker(() => run.Click("遅延時間を変更")));
				DelayModeForm dialog = null;
				Assert.True(Live.Wait(() => (dialog = Application.OpenForms.OfType<DelayModeForm>().FirstOrDefault()) != null, 10));
				// The dialog's controls are set on its own thread: fixed mode with 2.5 seconds,
				// then accepted.
				dialog.Invoke(new MethodInvoker(() =>
				{
					dialog.Controls.OfType<RadioButton>().Single(r => r.Text == "遅延を一定に保つ").Checked = true;
					dialog.Controls.OfType<NumericUpDown>().Single().Value = 2.5m;
					dialog.AcceptButton.PerformClick();
				}));
				Assert.Equal(TimeSpan.FromSeconds(2.5), run.Form.DataScheduler.CurrentDelay);
				var graph = run.Child<DelayGraph>();
				// The label's text lines are a private field of the Label base type, read by
				// reflection.
				var text = typeof(Ixrodor.Visualite.Components.Label).GetField("lines", BindingFlags.NonPublic | BindingFlags.Instance);
				Assert.Equal(new[] { "固定: 2.50 秒" }, (string[])text.GetValue(graph));

				run.Post("ng1", "NGされる人");
				Assert.True(Live.Wait(() => run.Comment("NGされる人") != null, 30));
				run.Do(() =>
				{
					// The menu acts on the message stored in its Tag, so that comment's tag is put
					// there first.
					run.Form.CommentMenu.Tag = run.Comment("NGされる人").Tag;
					run.Form.CommentMenu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "これのIDをNGする").PerformClick();
				});
				run.Post("ng1", "二度目");
				run.Post("ok1", "ほかの人");
				// A later post from another id being shown means the poll carrying the second ng1
				// post has been handled, so its absence is meaningful.
				Assert.True(Live.Wait(() => run.Comment("ほかの人") != null, 30));
				Assert.Null(run.Comment("二度目"));
			}
		}

		[Fact]
		public void StatusDumpWritesEachSubsystemsStatus()
		{
			using (var run = new OverlayRun(server, "ovstat"))
			{
				run.Post("s1", "数える");
				Assert.True(Live.Wait(() => run.Comment("数える") != null, 30));
				var status = new Dictionary<string, string>();
				// The director writes each subsystem's entries into the dictionary; four of them
				// are checked.
				run.Get<AnimationDirector>("director").DumpStatus(status);
				Assert.StartsWith("mode=Overlay; gfx=", status["query:UI/LIVEMODE"]);
				Assert.Equal("実況", status["2ch:#1"]);
				Assert.NotEqual("0", status["mgr:queued"]);
				// No peer joins in this test, so there are no P2P sessions.
				Assert.Equal("0", status["p2p:sessions"]);
			}
		}
	}
}
