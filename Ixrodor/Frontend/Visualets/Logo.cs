/*
 * A splash that fills the parent and draws a fixed string centered for TICK_MAX frames, first
 * painting the area with a brush whose four components are all 1. Each drawn frame advances tick,
 * and the string's vertical offset follows the progress t = tick / 30. In the first quarter it
 * rises from 8 pixels above center to center, quadratically. In the last quarter it sinks below
 * center by 8·u², where u is that quarter's progress. Layout keeps the visualet alive while tick
 * is at most TICK_MAX, and Draw stops drawing at TICK_MAX.
 */
using System.Drawing;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using TextFormat = Ixrodor.Gfx.TextFormat;
using Brush = Ixrodor.Gfx.Brush;

namespace Ixrodor.Frontend.Visualets {
	internal sealed class Logo : Visualet {
		private static readonly Font logofont
			= new Font("Impact", 42);
		private const int TICK_MAX = 30;

		private int tick;

		protected override bool LayoutSelf(Visualet mother, long time) {
			MoveTo(0, 0);
			SizeTo(mother.Width, mother.Height);
			// Layout still returns true at tick 30, one pass after Draw has stopped painting.
			return this.tick <= TICK_MAX;
		}
		protected override void Draw(DrawContext context) {
			if (tick >= TICK_MAX) return;

			Context g = context.Context;

			string s = "Nicort（・∀・）";
			TextFormat tf = context.Device.CreateTextFormat("Impact", FontWeight.Bold, 42);
			SizeF sf = tf.MeasureText(s);

			// The last frame drawn has tick 29, so t never reaches 1, and the downward offset
			// peaks at (int)(8·0.867²) = 6 rather than 8.
			float t = (float)this.tick / TICK_MAX;

			using (Brush cb = context.Surface.CreateBrush(1, 1, 1, 1)) {
				g.FillRectangle(cb, new Rectangle(Point.Empty, Size));
			}

			int dx = 0;
			int dy = 0;

			float mx = 0;
			float my = 0;

			#region 上下に揺さぶる
			if (t < 0.25f) {
				// At t = 0 this gives my = −8, and at t = 0.25 it gives 0.
				t = 1 - (t / 0.25f);
				my = -8 * t * t;
			} else if (t < 0.75f) {
				my = 0;
			} else {
				t = (t - 0.75f) / 0.25f;
				t = t * t;
				my = (int)(8 * t);
			}
			#endregion

			Color cs = HsiColor.FromAhsi(dx, dy, 32).ToRgbColor();
			using (Brush cb = context.Surface.CreateBrush(cs)) {
				g.DrawString(s, tf, cb, (Width - sf.Width) / 2f + mx, (Height - sf.Height) / 2 + my);
			}

			// The tick advances only when a frame is actually drawn.
			++this.tick;

		}
	}
}
