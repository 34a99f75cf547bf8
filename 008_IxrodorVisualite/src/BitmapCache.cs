using System;
using System.Drawing;

namespace Ixrodor.Visualite
{
	public class BitmapCache : DisposableImpl
	{
		private readonly CacheList<CacheEntry> cache;
		
		private readonly Bitmap refsurface;
		
		public BitmapCache(Bitmap refsurface)
		{
			// Bitmaps returned to the cache are held for up to 300 seconds with a limit of 64
			// entries, per CacheList's arguments.
			this.cache = new CacheList<CacheEntry>(TimeSpan.FromSeconds(300), 64, "CACHE:Bitmap");
			// A small private copy is kept so only its pixel format is needed later. The caller's
			// bitmap is not retained.
			this.refsurface = new Bitmap(16, 16, refsurface.PixelFormat);
		}
		
		protected override void DisposeImpl()
		{
			cache.Dispose();
		}
		
		//============================================================
		
		public Bitmap ReferenceBitmap {
			get {return refsurface;}
		}
		
		//----------------
		
		public Bitmap CreateCompatibleBitmap(int width, int height)
		{
			lock (refsurface) {
				return new Bitmap(width, height, refsurface.PixelFormat);
			}
		}
		
		//----------------
		
		private int leasing = 0;
		
		public Bitmap LeaseBitmap(int minWidth, int minHeight)
		{
			CacheEntry entry;
			lock (cache) {
				leasing++;
				// Reuses the most recently returned suitable bitmap. On a miss, a new bitmap is
				// created outside the lock.
				if (cache.PopLatest(e => IsSuitable(e, minWidth, minHeight), out entry)) {
					return entry.Surface;
				}
			}
			return CreateCompatibleBitmap(minWidth, minHeight);
		}
		
		protected virtual bool IsSuitable(CacheEntry entry, int minWidth, int minHeight)
		{
			if (entry.Width < minWidth || entry.Height < minHeight) {
				return false;
			}
			// Rejects bitmaps more than twice the requested size in either direction, so a small
			// request does not hold a very large bitmap.
			if (entry.Width > minWidth*2 || entry.Height > minHeight*2) {
				return false;
			}
			return true;
		}
		
		public void ReturnBitmap(Bitmap surface)
		{
			lock (cache) {
				leasing--;
				// After disposal, returned bitmaps are freed rather than cached. This check is
				// under the same lock as Add.
				if (Disposed) {
					surface.Dispose();
				} else {
					cache.Add(new CacheEntry(surface));
				}
			}
		}
		
		//----------------
		
		protected struct CacheEntry : IDisposable
		{
			public readonly Bitmap Surface;
			public readonly int Width;
			public readonly int Height;
			
			public CacheEntry(Bitmap surface)
			{
				Surface = surface;
				Width = surface.Width;
				Height = surface.Height;
			}
			
			public void Dispose()
			{
				Surface.Dispose();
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
			// The cell cache accepts any cached entry, since every cell has the same size.
			cache = new GridCellCache(refsurface);
			
			this.cellWidth = cellWidth;
			this.cellHeight = cellHeight;
			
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
		
		/// <summary>
		/// The same buffer is returned to every caller. GridBitmap.Draw locks it while in use.
		/// </summary>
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
