/*
 * Draws a two-pixel frame around the window surface, only while the cursor is near an edge, using
 * darker grays when focused.
 */
using System;
using System.Linq;
using System.Drawing;

namespace Ixrodor.Frontend.Widgets {
	internal sealed class BorderWidget : Widget {
		public bool HasFocus;

		protected override void DisposeImpl() {
		}

		public override void Render(Bitmap wndsurface, Point cursorpos, long time) {
			// The frame is visible when the cursor is within 8 pixels of any edge; for example,
			// width 200 and X 195 give a right-edge distance of 199-195=4.
			bool visible = Math.Min(Math.Abs(cursorpos.X), Math.Abs(wndsurface.Width - 1 - cursorpos.X)) <= 8
				|| Math.Min(Math.Abs(cursorpos.Y), Math.Abs(wndsurface.Height - 1 - cursorpos.Y)) <= 8;
			if (!visible) return;
			var sz = wndsurface.Size;
			using (var g = Graphics.FromImage(wndsurface)) {
				g.DrawRectangle(HasFocus ? Pens.DarkGray : Pens.Black, 0, 0, sz.Width - 1, sz.Height - 1);
				g.DrawRectangle(HasFocus ? Pens.LightGray : Pens.White, 1, 1, sz.Width - 3, sz.Height - 3);
			}
		}
	}
}
