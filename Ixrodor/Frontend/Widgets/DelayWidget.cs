/*
 * Draws two lines near the bottom of the window, each scaled against DataScheduler.MaxDelay: pink
 * for the scheduler's current delay and blue for the channel manager's duration.
 */
using System.Drawing;

namespace Ixrodor.Frontend.Widgets
{
	internal sealed class DelayWidget : Widget
	{
		public DataManager Manager;
		public DataScheduler Scheduler;
		protected override void DisposeImpl() {
		}

		public override void Render(Bitmap wndsurface, Point cursorpos, long time)
		{
			int cursory = wndsurface.Height - 6;
			// Manager and Scheduler must be assigned before Render is called. For example, a 5 s
			// delay with a 20 s maximum on a 400-pixel surface draws 100 pixels.
			double cpos = Scheduler.CurrentDelay.TotalSeconds / DataScheduler.MaxDelay.TotalSeconds;
			double dpos = Manager.ChannelManager.Duration.TotalSeconds / DataScheduler.MaxDelay.TotalSeconds;
			using (var g = Graphics.FromImage(wndsurface)) {
				g.DrawLine(Pens.LightPink, new Point(0, cursory), new Point((int)(wndsurface.Width * cpos), cursory));
				g.DrawLine(Pens.LightBlue, new Point(0, cursory + 2), new Point((int)(wndsurface.Width * dpos), cursory + 2));
			}
		}
	}
}
