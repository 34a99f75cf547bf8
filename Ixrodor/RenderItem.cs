/*
 * A prerendered text sprite. Create measures the string with the font on the surface's Graphics
 * and allocates a bitmap padded by tweak on every side. Redraw paints the text in its brush over a
 * black outline. Location, LifeTime and Pioneer are public fields for callers to use in layout.
 * Dispose frees only Image.
 */
using System;
using System.Drawing;

namespace Ixrodor
{
	public class RenderItem : IDisposable
	{
		public PointF Location;
		public Size Size;
		public int LifeTime;
		public RenderItem Pioneer;

		public readonly string Text;
		public readonly Brush Brush;
		public readonly Bitmap Image;

		public static RenderItem Create(string s, Bitmap surface, Font font, Brush brush)
		{
			// tweak is SizeInPoints/16, truncated. At 32pt it is 2, which adds 4 pixels to each
			// dimension. Below 16pt it is 0, and the outline collapses under the text.
			var tweak = (int)(font.SizeInPoints / 16);
			int width, height;
			using (var g = Graphics.FromImage(surface)) {
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				var raw = g.MeasureString(s, font);
				width = (int)Math.Ceiling(raw.Width);
				height = (int)Math.Ceiling(raw.Height);
			}
			// Makes a copy of surface at the padded size. Redraw then clears it to transparent.
			var image = new Bitmap(surface, width+tweak*2, height+tweak*2);
			try {
				var item = new RenderItem(s, image, brush);
				item.Redraw(font, brush);
				return item;
			}
			catch {
				image.Dispose();
				throw;
			}
		}

		RenderItem(string s, Bitmap image, Brush brush)
		{
			this.Text = s;
			this.Image = image;
			this.Brush = brush;
			this.Size = image.Size;
		}

		public void Dispose()
		{
			this.Image.Dispose();
		}

		public RectangleF BoundingBox
		{
			get {
				return new RectangleF(this.Location, this.Size);
			}
		}

		public void Redraw(Font font, Brush brush)
		{
			// The font should give the same tweak as in Create, or the outlined text will not fit
			// the bitmap.
			var tweak = (int)(font.SizeInPoints / 16);
			var s = this.Text;
			using (var g = Graphics.FromImage(this.Image)) {
				g.Clear(Color.FromArgb(0));

				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				// Eight black copies sit at offsets of 0 and 2·tweak around the centre (tweak,
				// tweak), forming an outline under the coloured text drawn last.
				g.DrawString(s, font, Brushes.Black, 0, tweak);
				g.DrawString(s, font, Brushes.Black, tweak, 0);
				g.DrawString(s, font, Brushes.Black, tweak * 2, tweak);
				g.DrawString(s, font, Brushes.Black, tweak, tweak * 2);
				g.DrawString(s, font, Brushes.Black, 0, 0);
				g.DrawString(s, font, Brushes.Black, 0, tweak * 2);
				g.DrawString(s, font, Brushes.Black, tweak * 2, 0);
				g.DrawString(s, font, Brushes.Black, tweak * 2, tweak * 2);

				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				g.DrawString(s, font, brush, tweak, tweak);
			}
		}
	}
}
