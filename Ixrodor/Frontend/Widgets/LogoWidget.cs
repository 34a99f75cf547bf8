/*
 * Plays a one-shot logo animation centered on the window. Each Render call advances a tick
 * counter, and after 32 calls nothing more is drawn. The text slides down from above while fading
 * in, holds, and then slides down while fading out. Update returns true until the counter passes
 * 32.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Ixrodor.Frontend.Widgets {
	internal sealed class LogoWidget : Widget {
		private static readonly Font logofont = new Font("Impact", 42.0f);
		private const int TICK_MAX = 32;
		private int tick = 0;
		protected override void DisposeImpl() {
		}

		public bool Update(long time, Size wndsize) {
			return this.tick <= TICK_MAX;
		}

		public override void Render(Bitmap wndsurface, Point cursorpos, long time) {
			if (this.tick >= TICK_MAX) return;
			using (var g = Graphics.FromImage(wndsurface)) {
				g.SmoothingMode = SmoothingMode.HighQuality;
				g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
				var text = "Nicort（・∀・）";
				var size = g.MeasureString(text, logofont);
				// pos runs from 0 to 31/32 as tick goes from 0 to 31.
				var pos = (float)this.tick / TICK_MAX;
				int hue = 0;
				int sat = 0;
				int alpha = 0;
				float x = 0.0f;
				float y = 0.0f;
				// 0 -> 0.25 fadein
				// 0.25 -> 0.75 visible
				// 0.75 -> 1 fadeout
				if (pos < 0.25) {
					// Fade-in rescales pos to run from 1 down to 0; for example, tick 4 gives pos
					// 0.5, y -2 and alpha 255-63=192.
					pos /= 0.25f;
					pos = 1.0f - pos;
					y = -8 * (pos * pos);
					alpha = 255 - (int)(255 * pos * pos);
				} else if (pos < 0.75f) {
					y = 0.0f;
					alpha = 255;
				} else {
					// Fade-out squares the rescaled pos; for example, tick 28 gives 0.5, then
					// 0.25, so y is 2 and alpha is 255-15=240.
					pos -= 0.75f;
					pos /= 0.25f;
					pos *= pos;
					y = (int)(8 * (pos));
					alpha = 255 - (int)(255 * pos * pos);
				}
				var col = HsiColor.FromAhsi(hue, sat, TICK_MAX)
					.ToRgbColor();
				using (var brush = new SolidBrush(Color.FromArgb(alpha, col))) {
					g.DrawString(text, logofont, brush, (wndsurface.Width - size.Width) / 2 + x, (wndsurface.Height - size.Height) / 2 + y);
				}
			}
			this.tick++;
		}
	}
}
