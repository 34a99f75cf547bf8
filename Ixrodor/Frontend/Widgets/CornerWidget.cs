/*
 * Draws a light gray 16-pixel triangle in each window corner that the cursor is near, testing all
 * four corners independently on every render.
 */
using System.Drawing;

namespace Ixrodor.Frontend.Widgets {
	internal sealed class CornerWidget : Widget {
		protected override void DisposeImpl() {
		}

		/// <summary>
		/// True when the cursor is less than 32 pixels from the point, comparing squared distance
		/// with 1024 to avoid a square root; for example, an offset of (20,24) gives 976, which is
		/// inside.
		/// </summary>
		private bool IsCursorAround(Point pos, int x, int y) {
			int dx = x - pos.X, dy = y - pos.Y;
			return dx * dx + dy * dy < 1024;
		}

		public override void Render(Bitmap wndsurface, Point cursorpos, long time) {
			int x1 = 0;
			// The right and bottom coordinates are the last pixel indices, so the triangles stay
			// within the bitmap.
			int x2 = wndsurface.Width - 1;
			int y1 = 0;
			int y2 = wndsurface.Height - 1;
			using (var g = Graphics.FromImage(wndsurface)) {
				if (IsCursorAround(cursorpos, x1, y1))
					g.FillPolygon(Brushes.LightGray, new Point[] { new Point(x1, y1), new Point(x1 + 16, y1), new Point(x1, y1 + 16) });
				if (IsCursorAround(cursorpos, x2, y1))
					g.FillPolygon(Brushes.LightGray, new Point[] { new Point(x2, y1), new Point(x2 - 16, y1), new Point(x2, y1 + 16) });
				if (IsCursorAround(cursorpos, x1, y2))
					g.FillPolygon(Brushes.LightGray, new Point[] { new Point(x1, y2), new Point(x1 + 16, y2), new Point(x1, y2 - 16) });
				if (IsCursorAround(cursorpos, x2, y2))
					g.FillPolygon(Brushes.LightGray, new Point[] { new Point(x2, y2), new Point(x2 - 16, y2), new Point(x2, y2 - 16) });
			}
		}
	}
}
