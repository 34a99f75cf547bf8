/*
 * RenderItem draws one string into its own bitmap with a black outline, and carries Location, Size
 * and LifeTime for whoever places it. StableWorker runs a background thread that raises ElapseTime
 * once a full quiet period passes with no Reset, then waits for the next Reset.
 */
using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace Ixrodor.Frontend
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
			// The margin is the point size divided by 16 and truncated, so 24pt gives 1 pixel. The
			// bitmap grows by twice the margin each way to fit the outline offsets.
			int margin = (int)(font.SizeInPoints / 16);
			int width, height;
			using (Graphics g = Graphics.FromImage(surface)) {
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				SizeF size = g.MeasureString(s, font);
				width = (int)Math.Ceiling(size.Width);
				height = (int)Math.Ceiling(size.Height);
			}
			// Redraw clears whatever was scaled in from surface. The bitmap is disposed if
			// construction or drawing throws.
			Bitmap rotatedBitmap = new Bitmap(surface, width + margin * 2, height + margin * 2);
			try
			{
				RenderItem item = new RenderItem(s, rotatedBitmap, brush);
				item.Redraw(font, brush);
				return item;
			}
			catch {
				rotatedBitmap.Dispose();
				throw;
			}
		}

		private RenderItem(string s, Bitmap image, Brush brush)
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

		public RectangleF BoundingBox { get { return new RectangleF(Location, Size); } }

		public void Redraw(Font font, Brush brush)
		{
			int margin = (int)(font.SizeInPoints / 16);
			string s = this.Text;
			using (Graphics g = Graphics.FromImage(Image)) {
				// The bitmap is cleared to transparent, the text is drawn in black at eight
				// offsets around (margin, margin), and then drawn in the brush at the center,
				// forming the outline.
				g.Clear(Color.FromArgb(0));
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				g.DrawString(s, font, Brushes.Black, 0, margin);
				g.DrawString(s, font, Brushes.Black, margin, 0);
				g.DrawString(s, font, Brushes.Black, margin * 2, margin);
				g.DrawString(s, font, Brushes.Black, margin, margin * 2);
				g.DrawString(s, font, Brushes.Black, 0, 0);
				g.DrawString(s, font, Brushes.Black, 0, margin * 2);
				g.DrawString(s, font, Brushes.Black, margin * 2, 0);
				g.DrawString(s, font, Brushes.Black, margin * 2, margin * 2);
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				g.DrawString(s, font, brush, margin, margin);
			}
		}
	}
	
	public class StableWorker : DisposableImpl
	{
		private readonly System.Threading.Thread invoker;
		private readonly TimeSpan dt;
		public event EventHandler ElapseTime;

		private readonly System.Threading.AutoResetEvent signal = new System.Threading.AutoResetEvent(false);
		
		public StableWorker(TimeSpan duration)
		{
			this.invoker = new System.Threading.Thread(WaitForStable);
			this.dt = duration;
		}
		
		protected override void DisposeImpl()
		{
			signal.Set();
			this.invoker.Interrupt();
			Utility.JoinSafely(invoker);
		}
		
		private void WaitForStable()
		{
			System.Threading.Thread.CurrentThread.Name = "FE:StableWorker";
			System.Threading.Thread.CurrentThread.IsBackground = true;
			try {
				while (true) {
					// Each Reset before dt expires restarts the wait; when dt passes with no
					// signal, ElapseTime fires once. The thread then blocks until the next Reset
					// starts a new cycle. Dispose both sets the signal and interrupts the thread.
					while (signal.WaitOne(dt)) { if (this.Disposed) return; }
					// Handlers run on this worker thread, not on the UI thread.
					if (ElapseTime != null) ElapseTime(null, null);
					signal.WaitOne();
				}
			} catch (System.Threading.ThreadInterruptedException) { }
		}
		
		public void Start()
		{
			this.invoker.Start();
		}

		/**
		 * 現在経過時間の計測を中止し、再び新規に計測を開始する。
		 */
		public void Reset()
		{
			// The event is auto-reset, so several Resets before the thread wakes count as one.
			signal.Set();
		}
	}
}
