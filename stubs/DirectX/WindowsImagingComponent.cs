// Stand-in for the Windows API Code Pack's Windows Imaging Component (Microsoft.WindowsAPICodePack.
// DirectX.WindowsImagingComponent: factory, bitmaps, locks), for Mono on Linux where WIC does not
// exist. An imaging bitmap is a premultiplied-alpha System.Drawing bitmap.
using System;
using SD = System.Drawing;

namespace Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent
{
	public static class PixelFormats
	{
		public static readonly Guid Pbgra32Bpp = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc910");
	}

	public enum BitmapCreateCacheOption { NoCache = 0, CacheOnDemand = 1, CacheOnLoad = 2 }

	[Flags]
	public enum BitmapLockOptions { Read = 1, Write = 2 }

	public struct BitmapSize
	{
		public uint Width, Height;

		public BitmapSize(uint width, uint height)
		{
			this.Width = width;
			this.Height = height;
		}
	}

	public struct BitmapRectangle
	{
		public int X, Y, Width, Height;

		public BitmapRectangle(int x, int y, int width, int height)
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}
	}

	public class ImagingFactory : DirectUnknown
	{
		public static ImagingFactory Create()
		{
			return new ImagingFactory();
		}

		public ImagingBitmap CreateImagingBitmap(uint width, uint height, Guid pixelFormat, BitmapCreateCacheOption option)
		{
			if (pixelFormat != PixelFormats.Pbgra32Bpp)
				throw new NotSupportedException("pixel format " + pixelFormat);
			return new ImagingBitmap(new SD.Bitmap(checked((int)width), checked((int)height), SD.Imaging.PixelFormat.Format32bppPArgb));
		}
	}

	public class ImagingBitmap : DirectUnknown
	{
		internal readonly SD.Bitmap bitmap;

		internal ImagingBitmap(SD.Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}

		public BitmapSize Size
		{
			get { return new BitmapSize((uint)this.bitmap.Width, (uint)this.bitmap.Height); }
		}

		public ImagingBitmapLock Lock(BitmapRectangle rectangle, BitmapLockOptions options)
		{
			return new ImagingBitmapLock(this.bitmap, rectangle);
		}

		public override void Dispose()
		{
			this.bitmap.Dispose();
		}
	}

	/// <summary>
	/// Access to a part of an imaging bitmap while the lock lasts.
	/// </summary>
	public class ImagingBitmapLock : DirectUnknown
	{
		internal readonly SD.Bitmap bitmap;
		internal readonly BitmapRectangle rectangle;

		internal ImagingBitmapLock(SD.Bitmap bitmap, BitmapRectangle rectangle)
		{
			this.bitmap = bitmap;
			this.rectangle = rectangle;
		}
	}
}
