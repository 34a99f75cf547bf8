using System;
using System.Collections.Generic;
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
using Ixrodor.Visualite;
using Xunit;

namespace Ixrodor.Tests.Overlay
{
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
				Assert.True(Live.Wait(() => run.Comment("流れるコメント") is NicoMessage, 30));
				var nico = run.Comment("流れるコメント");
				var x0 = nico.X;
				Assert.True(Live.Wait(() => nico.X < x0 - 20, 5), "moves from right to left");

				run.Click("バブル");
				Assert.Equal(ViewStyle.Bubble, Program.Preferences.OverlayWindow.ViewStyle);
				run.Post("a1", "泡のコメント");
				Assert.True(Live.Wait(() => run.Comment("泡のコメント") is BubbleMessage, 30));
			}
		}

		[Fact]
		public void FontSpeedFrameRateAndLayoutMenusChangeTheDrawingAndAreKept()
		{
			using (new WorkingFolder())
			using (var run = new OverlayRun(server, "ovmenu"))
			{
				run.Click("32 pt");
				run.Click("FPS = 10");
				run.Click("7 秒");
				run.Click("下からレイアウトする");
				var animator = run.Get<OverlayAnimator>("animator");
				Assert.Equal(10, animator.FrameRate);
				run.Post("b1", "大きな字");
				Assert.True(Live.Wait(() => run.Comment("大きな字") != null, 30));
				// Drawn at 32 pt, placed from the bottom, passing in 7 seconds (640 + width each).
				var m = run.Comment("大きな字");
				Assert.Equal(32f, run.Designer.NormalFont.SizeInPoints);
				Assert.True(m.Y > run.Designer.Height / 2, "laid out from the bottom");
				Assert.Equal(-(640f + m.Width) / 7, NicoFrame.GetVelocityX(m.Size), 1);

				Program.Preferences.Write();
				var kept = Preferences.Read().OverlayWindow;
				Assert.Equal(32f, kept.Font.Size);
				Assert.Equal(10, kept.NicoStyle.FrameRate);
				Assert.Equal(7.0, kept.NicoStyle.PassingTime);
				Assert.True(kept.LayoutFromBottom);
			}
		}
	}
}
