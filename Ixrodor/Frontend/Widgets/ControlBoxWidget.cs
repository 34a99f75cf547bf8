/*
 * Fills a translucent 16-pixel square near the bottom-right corner to show the window's state:
 * green when always-on-top, otherwise blue when focused and red when not. Render fills exactly the
 * rectangle that GetControlBoxLocation returns.
 */
using System.Drawing;

namespace Ixrodor.Frontend.Widgets {
	public sealed class ControlBoxWidget : Widget {
		public bool AlwaysOnTop;
		public bool HasFocus;
		public ControlBoxWidget() {
			boxforebrush = new SolidBrush(Color.FromArgb(192, Color.Blue));
			boxbackbrush = new SolidBrush(Color.FromArgb(192, Color.Red));
			boxlockbrush = new SolidBrush(Color.FromArgb(192, Color.Green));
		}

		/// <summary>
		/// Releases the three brushes that the constructor creates.
		/// </summary>
		protected override void DisposeImpl() {
			this.boxlockbrush.Dispose();
			this.boxbackbrush.Dispose();
			this.boxforebrush.Dispose();
		}

		private readonly Brush boxforebrush;
		private readonly Brush boxbackbrush;
		private readonly Brush boxlockbrush;
		public Rectangle GetControlBoxLocation(Size size) {
			// The square starts 24 pixels in from the right and bottom edges and ends 8 pixels
			// short of them; for example, a 200x100 size gives the span (176,76) to (192,92).
			return new Rectangle(size.Width - 24, size.Height - 24, 16, 16);
		}

		public override void Render(Bitmap wndsurface, Point cursorpos, long time) {
			Brush brush;
			if (this.AlwaysOnTop) {
				brush = this.boxlockbrush;
			} else if (this.HasFocus) {
				brush = this.boxforebrush;
			} else {
				brush = this.boxbackbrush;
			}
			using (var g = Graphics.FromImage(wndsurface)) {
				g.FillRectangle(brush, this.GetControlBoxLocation(wndsurface.Size));
			}
		}
	}
}
