/*
 * Base type for overlay parts that each draw themselves onto the window bitmap, given the cursor
 * position and a time value.
 */
using System.Drawing;

namespace Ixrodor.Frontend {
	public abstract class Widget : DisposableImpl {
		public abstract void Render(Bitmap wndsurface, Point cursorpos, long time);
	}
}
