/*
 * Shows a piece of text at a fixed rectangle for a configured time, and renders text into bitmaps
 * through WPF. BubbleFrame records a start tick and an end tick when it is built. It then reports
 * its progress and its location from whatever tick the caller passes in. WpfFontToolkit builds a
 * Typeface and a premultiplied 32-bit RenderTargetBitmap, draws text into that bitmap, and copies
 * its pixels into a GDI+ Bitmap. So CreateFont and CreateCanvas come first, then DrawText, then
 * BitBlt.
 */
using System.Drawing;
using System.Diagnostics;
using Nicort.Data;
using Ixrodor.Frontend.Configuration;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Windows;

namespace Ixrodor.Frontend.LiveDesigners
{
	class BubbleFrame : DynamicFrame
	{
		private readonly Rectangle rc;
		private readonly string text;
		private readonly long t0, t1;

		public BubbleFrame(DynamicCanvas canvas, Rectangle rc, string text)
			: base(canvas)
		{
			this.rc = rc;
			this.text = text;
			this.t0 = Win32.Kernel32.PerformanceCounter;
			// The end tick is the start plus PassingTime seconds in performance-counter ticks. For
			// example, a frequency of 10,000,000 and a PassingTime of 2.5 put the end 25,000,000
			// ticks later.
			this.t1 = Win32.Kernel32.PerformanceCounter + (long)(Win32.Kernel32.PerformanceFrequency * Program.Preferences.OverlayWindow.FlowStyle.PassingTime);
		}

		public override string ToString()
		{
			return this.text;
		}

		/// <summary>
		/// Returns the fraction of the lifetime that has passed, clamped to 0..1. With t0 = 1000
		/// and t1 = 3000, tick 2000 gives 0.5 and tick 4000 gives 1.0.
		/// </summary>
		public double GetProgress(long time)
		{
			double p = (double)(time - t0) / (double)(t1 - t0);
			if (p < 0.0)
				return 0.0;
			else if (p > 1.0)
				return 1.0;
			else
				return p;
		}

		public override Rectangle GetLocation(long time)
		{
			// Once the end tick is reached, the frame reports an empty rectangle instead of its
			// area.
			if (time >= t1)
				return Rectangle.Empty;

			return rc;
		}
	}

	public class WpfFontToolkit : FontToolkit
	{
		public override object CreateFont(FontSettings fontdesc)
		{
			System.Windows.FontStyle style = FontStyles.Normal;
			FontWeight weight = FontWeights.ExtraBold;
			System.Windows.Media.FontFamily family = new System.Windows.Media.FontFamily("ＭＳ Ｐゴシック");
			return new Typeface(family, style, weight, FontStretches.Normal);
		}
		public override object CreateCanvas(int width, int height)
		{
			// At 96 DPI one device-independent unit equals one pixel, and Pbgra32 has the same
			// premultiplied layout as the Format32bppPArgb used in BitBlt.
			return new RenderTargetBitmap(width, height, 96.0, 96.0, PixelFormats.Pbgra32);
		}
		public override void DrawText(object canvas, object font, string text)
		{
			System.Drawing.Color color = Program.Preferences.OverlayWindow.FontColor;
			var brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
			var format = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, (Typeface)font, Program.Preferences.OverlayWindow.Font.Size, brush);

			var geoText = format.BuildGeometry(new System.Windows.Point(0, 0));
			var visual = new DrawingVisual();

			using (var vc = visual.RenderOpen())
			{
				var pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 1.0);
				// The text is filled first and its outline is stroked afterwards with a one-pixel
				// black pen, so the outline sits on top of the fill.
				vc.DrawText(format, new System.Windows.Point(0, 0));
				vc.DrawGeometry(null, pen, geoText);
			}

			var bmp = (RenderTargetBitmap)canvas;
			bmp.Render(visual);
		}
		public override void BitBlt(object canvas, Bitmap surface)
		{
			var bmp = (RenderTargetBitmap)canvas;
			var frame = BitmapFrame.Create(bmp);
			var rc = new Rectangle(System.Drawing.Point.Empty, surface.Size);
			var data = surface.LockBits(rc, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			// Int32Rect.Empty copies the whole canvas into a buffer of stride times height bytes,
			// so the surface must be at least as large as the canvas.
			frame.CopyPixels(Int32Rect.Empty, data.Scan0, data.Stride * data.Height, data.Stride);
			surface.UnlockBits(data);
		}
	}
}
