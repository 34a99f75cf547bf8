// Stand-in for the Windows API Code Pack's DirectX part, DXGI side (Microsoft.WindowsAPICodePack.
// DirectX.Graphics: device, adapter, factory, surfaces) and the shared Direct3D types, for Mono on
// Linux where DirectX does not exist. A surface is a premultiplied-alpha System.Drawing bitmap.
using System;
using SD = System.Drawing;

namespace Microsoft.WindowsAPICodePack.DirectX
{
	/// <summary>
	/// Base of the stand-in's objects (COM objects in the real API).
	/// </summary>
	public abstract class DirectUnknown : IDisposable
	{
		public virtual void Dispose()
		{
		}
	}
}

namespace Microsoft.WindowsAPICodePack.DirectX.Direct3D
{
	public enum FeatureLevel { Default = 0, NineOne = 0x9100, Ten = 0xa000, TenOne = 0xa100 }

	public struct D3DRect
	{
		public int Left, Top, Right, Bottom;

		public D3DRect(int left, int top, int right, int bottom)
		{
			this.Left = left;
			this.Top = top;
			this.Right = right;
			this.Bottom = bottom;
		}
	}
}

namespace Microsoft.WindowsAPICodePack.DirectX.Graphics
{
	using Microsoft.WindowsAPICodePack.DirectX.Direct3D;

	public enum Format { Unknown = 0, B8G8R8A8_UNorm = 87 }

	public struct SampleDescription
	{
		public uint Count, Quality;

		public SampleDescription(uint count, uint quality)
		{
			this.Count = count;
			this.Quality = quality;
		}
	}

	public class Factory : DirectUnknown
	{
	}

	public class Adapter : DirectUnknown
	{
		public T GetParent<T>() where T : DirectUnknown
		{
			return (T)(DirectUnknown)new Factory();
		}
	}

	public class Device : DirectUnknown
	{
		public Adapter Adapter
		{
			get { return new Adapter(); }
		}
	}

	/// <summary>
	/// A surface: the bitmap of a texture.
	/// </summary>
	public class Surface : DirectUnknown
	{
		internal readonly SD.Bitmap bitmap;

		internal Surface(SD.Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}

		public T QueryInterface<T>() where T : Surface
		{
			if (typeof(T) != typeof(Surface1))
				throw new InvalidCastException();
			return (T)(Surface)new Surface1(this.bitmap);
		}
	}

	/// <summary>
	/// A surface that hands out a GDI device context for its bitmap.
	/// </summary>
	public class Surface1 : Surface
	{
		private IntPtr hdc;

		internal Surface1(SD.Bitmap bitmap)
			: base(bitmap)
		{
		}

		public IntPtr GetDC(bool discard)
		{
			if (this.hdc != IntPtr.Zero)
				throw new InvalidOperationException("GetDC twice");
			if (discard)
				lock (this.bitmap)
					using (var g = SD.Graphics.FromImage(this.bitmap))
						g.Clear(SD.Color.Transparent);
			return this.hdc = Ixrodor.Stubs.Win32Api.DeviceContexts.Create(this.bitmap);
		}

		public void ReleaseDC(D3DRect dirtyRect)
		{
			Ixrodor.Stubs.Win32Api.DeviceContexts.Delete(this.hdc);
			this.hdc = IntPtr.Zero;
		}
	}
}
