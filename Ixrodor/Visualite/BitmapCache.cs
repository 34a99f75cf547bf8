/*
 * Pools canvases made on a Device so drawing code can lease one of at least a given size and hand
 * it back for reuse. LeaseBitmap takes the newest pooled entry that passes IsSuitable, or else
 * creates a new canvas. ReturnBitmap puts the canvas back in the pool, or disposes it once the
 * cache itself is disposed.
 */
using System;
using Ixrodor.Gfx;

namespace Ixrodor.Visualite
{
	public class BitmapCache : DisposableImpl
	{
		private readonly CacheList<CacheEntry> cache;
		
		private readonly Device device;
		
		public BitmapCache(Device device)
		{
			this.cache = new CacheList<CacheEntry>(TimeSpan.FromSeconds(300), 64, "CACHE:Bitmap");
			// The device the canvases are created on.
			this.device = device;
		}
		
		protected override void DisposeImpl()
		{
			cache.Dispose();
		}
		
		//============================================================
		
		public Device Device {
			get {return device;}
		}
		
		//----------------
		
		public Canvas CreateCompatibleBitmap(int width, int height)
		{
			return device.CreateCanvas(width, height);
		}
		
		//----------------
		
		private int leasing = 0;
		
		public Canvas LeaseBitmap(int minWidth, int minHeight)
		{
			CacheEntry entry;
			lock (cache) {
				leasing++;
				// A matching entry is taken out of the pool; on a miss, the new canvas is created
				// outside the lock.
				if (cache.PopLatest(e => IsSuitable(e, minWidth, minHeight), out entry)) {
					return entry.Surface;
				}
			}
			return CreateCompatibleBitmap(minWidth, minHeight);
		}
		
		/// <summary>
		/// Accepts a canvas no smaller than requested and at most twice as large each way: for a
		/// 100 by 50 request, 200 by 100 passes but 201 by 50 does not.
		/// </summary>
		protected virtual bool IsSuitable(CacheEntry entry, int minWidth, int minHeight)
		{
			if (entry.Width < minWidth || entry.Height < minHeight) {
				return false;
			}
			if (entry.Width > minWidth*2 || entry.Height > minHeight*2) {
				return false;
			}
			return true;
		}
		
		public void ReturnBitmap(Canvas surface)
		{
			lock (cache) {
				leasing--;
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
			public readonly Canvas Surface;
			public readonly int Width;
			public readonly int Height;
			
			public CacheEntry(Canvas surface)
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
}
