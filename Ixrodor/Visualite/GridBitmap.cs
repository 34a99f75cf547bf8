/*
 * Holds an image as a grid of equal-sized cell bitmaps leased from a shared pool. GridBitmapCache
 * leases the cells and owns one scratch buffer. GridBitmap.Draw renders the caller's drawing into
 * that buffer strip by strip and copies each strip into the matching cells. The GraphicsExtensions
 * DrawImage overloads paint the cells back at their grid positions, with an optional offset, scale
 * or ImageAttributes. Disposing a GridBitmap hands its cells back to the pool, or disposes them
 * when it has no cache.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Ixrodor.Visualite
{
	public class GridBitmap : DisposableImpl
	{
		private readonly GridBitmapCache Cache;
		
		/// <summary>
		/// Row-major: the cell at column cx, row cy sits at index cy * CellCountX + cx, and every
		/// cell is taken to have the size of the first.
		/// </summary>
		internal readonly Bitmap[] Cells;
		internal readonly Size CellSize;
		
		public readonly int Width;
		public readonly int Height;
		
		//----------------
		
		public static int CalcCount (int total, int divider)
		{
			// Ceiling division: 100 pixels over 32-pixel cells gives (100 + 31) / 32 = 4.
			return (total + divider - 1) / divider;
		}
		
		/// <summary>
		/// Rounds up to a whole multiple: 100 with alignment 32 gives 4 * 32 = 128.
		/// </summary>
		public static int AlignSize (int total, int alignment)
		{
			return CalcCount (total, alignment) * alignment;
		}
		
		//----------------
		
		public GridBitmap (int width, int height, Bitmap[] cells, GridBitmapCache cache)
		{
			// CellSize is read from the first cell, so an empty array is rejected.
			if (cells == null || cells.Length == 0) {
				throw new ArgumentException ();
			}
			
			Cache = cache;
			
			this.Width = width;
			this.Height = height;
			
			this.Cells = cells;
			this.CellSize = cells[0].Size;
		}
		
		protected override void DisposeImpl()
		{
			// Without a cache the cells are owned here and disposed; otherwise they go back to the
			// pool.
			if (Cache == null) {
				foreach (Bitmap cell in Cells) {
					cell.Dispose();
				}
				return;
			}
			
			foreach (Bitmap cell in Cells) {
				Cache.ReturnBitmap(cell);
			}
		}
		
		public Size Size {
			get {return new Size(Width, Height);}
		}
		
		public int CellWidth {
			get {return CellSize.Width;}
		}
		
		public int CellHeight {
			get {return CellSize.Height;}
		}
		
		public int CellCountX {
			get {return CalcCount(Width, CellSize.Width);}
		}
		
		public int CellCountY {
			get {return CalcCount(Height, CellSize.Height);}
		}
		
		//----------------
		
		public void Draw (Action<Graphics> action)
		{
			if (Width == 0 || Height == 0) {
				return;
			}
			
			// The shared buffer ignores the requested size. The image is therefore drawn in strips
			// no larger than the buffer, each rounded down to whole cells.
			Bitmap surface = Cache.GetBufferBitmap(Width, Height);
			// The same buffer is handed to every GridBitmap of a cache, so the lock keeps two Draw
			// calls from overwriting each other's strips.
			lock (surface) {
				int sxc = Math.Max(1, surface.Width / this.CellWidth);
				int syc = Math.Max(1, surface.Height / this.CellHeight);
				
				// If the buffer is not a multiple of the cell size, the step is smaller than the buffer.
				// For example, a 100 px wide buffer with 32 px cells steps by 96. Cells past the
				// buffer edge are left to the next strip.
				int sxw = sxc * this.CellWidth;
				int syh = syc * this.CellHeight;
				
				// For a 200-wide image with 32-pixel cells and a 100-wide buffer, strips start at
				// x 0, 96 and 192, are 96, 96 and 8 wide, and map to cell columns 0, 3 and 6.
				for (int j = this.Height, jcnt = 0; j > 0; j -= syh, jcnt++) {
					int sh = Math.Min(j, syh);
					for (int i = this.Width, icnt = 0; i > 0; i -= sxw, icnt++)
					{
						int sw = Math.Min(i, sxw);
						
						// Only the strip's area is cleared to transparent; the transform then
						// shifts the image so its point (x, y) lands at the buffer's origin.
						using (Graphics g = Graphics.FromImage(surface)) {
							g.IntersectClip(new Rectangle(0, 0, sw, sh));
							g.Clear(Color.FromArgb(0));
							g.ResetClip();
							
							int x = icnt * sxw;
							int y = jcnt * syh;
							g.TranslateTransform(-x, -y);
							
							action.Invoke(g);
						}

						ImportImage(surface, icnt * sxc, jcnt * syc);
					}
				}
			}
		}
		
		private void ImportImage (Bitmap surface, int ix0, int iy0)
		{
			int cxc = this.CellCountX;
			int cyc = this.CellCountY;
			
			// Copies as many cells as fit in the buffer but no more than remain in the row; for
			// the last strip above, min(7 - 6, 3) = 1.
			int cw = (int) Math.Min(cxc - ix0, Math.Max(1, surface.Width / CellWidth));
			int ch = (int) Math.Min(cyc - iy0, Math.Max(1, surface.Height / CellHeight));
			
			Size size = new Size(CellWidth, CellHeight);
			Rectangle src = new Rectangle(Point.Empty, size);
			
			for (int cy = iy0; cy < iy0+ch; cy++) {
				for (int cx = ix0; cx < ix0+cw; cx++) {
					Rectangle dst = new Rectangle();
					dst.X = (cx-ix0) * CellWidth;
					dst.Y = (cy-iy0) * CellHeight;
					dst.Size = size;
					
					using (Graphics g = Graphics.FromImage(Cells[cy*cxc+cx])) {
						// Pooled cells keep old pixels, so each is cleared before the copy.
						g.Clear(Color.FromArgb(0));
						// DrawImage takes the destination first, so the region named dst is read
						// from the buffer and written to the cell's top-left corner, named src.
						g.DrawImage(surface, src, dst, GraphicsUnit.Pixel);
					}
				}
			}
		}
	}
	
	//------------------------------------------------------------
	
	public static class GraphicsExtensions
	{
		public static void DrawImage (this Graphics g, GridBitmap self, Rectangle dst, int srcX, int srcY, int srcW, int srcH, GraphicsUnit unit, ImageAttributes ia)
		{
			// The caller's transform is saved and restored, so the offset and scale do not carry
			// into later drawing.
			GraphicsState backup = g.Save();
			
			g.TranslateTransform(dst.X, dst.Y);
			// The whole grid is scaled by destination over source size; a 100-wide source into a
			// 50-wide destination draws at 0.5.
			g.ScaleTransform((float)dst.Width / srcW, (float)dst.Height / srcH);
			
			DrawImage(g, self, ia);
			
			g.Restore(backup);
		}
		
		public static void DrawImage (this Graphics g, GridBitmap self, Rectangle dst, int srcX, int srcY, int srcW, int srcH, GraphicsUnit unit)
		{
			DrawImage(g, self, dst, srcX, srcY, srcW, srcH, unit, null);
		}
		
		public static void DrawImage (this Graphics g, GridBitmap self, Rectangle dst, Rectangle src)
		{
			DrawImage(g, self, dst, src, null);
		}
		
		public static void DrawImage (this Graphics g, GridBitmap self, Rectangle dst, Rectangle src, ImageAttributes ia)
		{
			DrawImage(g, self, dst, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, ia);
		}
		
		public static void DrawImage (this Graphics g, GridBitmap self, int dstX, int dstY, ImageAttributes ia)
		{
			GraphicsState backup = g.Save();
			
			g.TranslateTransform(dstX, dstY);
			
			DrawImage(g, self, ia);
			
			g.Restore(backup);
		}
		
		public static void DrawImage (this Graphics g, GridBitmap self, ImageAttributes ia)
		{
			int cxc = self.CellCountX;
			
			// Walks cells row by row; the last row and column draw only the part inside Width and
			// Height, so a 200-wide image with 32-pixel cells draws 8 pixels of its seventh
			// column.
			for (int j = self.Height, jcnt = 0; j > 0; j -= self.CellHeight, jcnt++) {
				int h = Math.Min(j, self.CellHeight);
				int y = jcnt * self.CellHeight;
				
				for (int i = self.Width, icnt = 0; i > 0; i -= self.CellWidth, icnt++) {
					int w = Math.Min(i, self.CellSize.Width);
					int x = icnt * self.CellWidth;
					
					Bitmap bmp = self.Cells[jcnt*cxc+icnt];
					
					Rectangle dst = new Rectangle(x, y, w, h);
					if (ia == null) {
						g.DrawImage(bmp, dst, 0, 0, w, h, GraphicsUnit.Pixel);
					} else {
						g.DrawImage(bmp, dst, 0, 0, w, h, GraphicsUnit.Pixel, ia);
					}
				}
			}
		}
	}
	
	//------------------------------------------------------------
	
	public class GridBitmapCache : DisposableImpl
	{
		private readonly BitmapCache cache;
		
		private readonly int cellWidth;
		private readonly int cellHeight;
		
		private readonly Bitmap buffer;
		private readonly int bufWidth;
		private readonly int bufHeight;
		
		//----------------------------------------
		// ctor
		
		public GridBitmapCache(Bitmap refsurface, int cellWidth, int cellHeight, int bufWidth, int bufHeight)
		{
			// Cells come from a pool whose suitability check accepts any entry, so a cached bitmap
			// is reused whatever its size.
			cache = new GridCellCache(refsurface);
			
			this.cellWidth = cellWidth;
			this.cellHeight = cellHeight;
			
			// The buffer takes the reference bitmap's pixel format, read under a lock on that
			// bitmap.
			lock (refsurface) {
				buffer = new Bitmap(bufWidth, bufHeight, refsurface.PixelFormat);
				this.bufWidth = bufWidth;
				this.bufHeight = bufHeight;
			}
		}
		
		protected override void DisposeImpl()
		{
			cache.Dispose();
			buffer.Dispose();
		}
		
		//============================================================
		
		public Bitmap ReferenceBitmap {
			get {return cache.ReferenceBitmap;}
		}
		
		public Bitmap CreateCompatibleBitmap(Size size)
		{
			return CreateCompatibleBitmap(size.Width, size.Height);
		}
		
		public Bitmap CreateCompatibleBitmap(int width, int height)
		{
			return cache.CreateCompatibleBitmap(width, height);
		}
		
		//----------------------------------------
		
		public GridBitmap LeaseBitmap(Size minSize)
		{
			return LeaseBitmap(minSize.Width, minSize.Height);
		}
		
		public GridBitmap LeaseBitmap(int minWidth, int minHeight)
		{
			// Enough whole cells to cover the requested size: 100 by 40 with 32 by 32 cells leases
			// 4 * 2 = 8.
			int cxc = GridBitmap.CalcCount(minWidth, this.cellWidth);
			int cyc = GridBitmap.CalcCount(minHeight, this.cellHeight);
			Bitmap[] cells = new Bitmap[cxc * cyc];
			for (int i = 0; i < cells.Length; i++) {
				cells[i] = cache.LeaseBitmap(this.cellWidth, this.cellHeight);
			}
			
			return new GridBitmap(minWidth, minHeight, cells, this);
		}
		
		//----------------------------------------
		// Internal
		
		internal void ReturnBitmap (Bitmap cell)
		{
			cache.ReturnBitmap(cell);
		}
		
		internal Bitmap GetBufferBitmap (int minWidth, int minHeight)
		{
			return buffer;
		}
		
		private class GridCellCache : BitmapCache
		{
			public GridCellCache(Bitmap refsurface) : base(refsurface) {}
			
			protected override bool IsSuitable(CacheEntry entry, int minWidth, int minHeight)
			{
				return true;
			}
		}
    }
}
