// Stand-in for the Windows API Code Pack's Direct3D 10.1 (Microsoft.WindowsAPICodePack.DirectX.
// Direct3D10: device and 2D textures), for Mono on Linux where DirectX does not exist. A texture is
// a premultiplied-alpha System.Drawing bitmap; the "hardware" device draws in software.
using System;
using Microsoft.WindowsAPICodePack.DirectX.Direct3D;
using Microsoft.WindowsAPICodePack.DirectX.Graphics;
using SD = System.Drawing;

namespace Microsoft.WindowsAPICodePack.DirectX.Direct3D10
{
	public enum DriverType { Hardware = 1, Reference = 2, Null = 3, Software = 4, Warp = 5 }

	[Flags]
	public enum CreateDeviceOptions { None = 0, SingleThreaded = 1, Debug = 2, BgraSupport = 0x20 }

	[Flags]
	public enum BindingOptions { None = 0, ShaderResource = 0x8, RenderTarget = 0x20 }

	public enum Usage { Default = 0, Immutable = 1, Dynamic = 2, Staging = 3 }

	[Flags]
	public enum CpuAccessOptions { None = 0, Write = 0x10000, Read = 0x20000 }

	[Flags]
	public enum MiscellaneousResourceOptions { None = 0, Shared = 0x2, DisplayableInGdi = 0x10 }

	public struct Texture2DDescription
	{
		public uint Width { get; set; }
		public uint Height { get; set; }
		public uint MipLevels { get; set; }
		public uint ArraySize { get; set; }
		public Format Format { get; set; }
		public SampleDescription SampleDescription { get; set; }
		public Usage Usage { get; set; }
		public BindingOptions BindingOptions { get; set; }
		public CpuAccessOptions CpuAccessOptions { get; set; }
		public MiscellaneousResourceOptions MiscellaneousResourceOptions { get; set; }
	}

	public class Texture2D : DirectUnknown
	{
		private readonly SD.Bitmap bitmap;
		private readonly Texture2DDescription description;

		internal Texture2D(Texture2DDescription description)
		{
			// Only B8G8R8A8 is accepted here, whereas Direct3D 10.1 supports many more formats.
			if (description.Format != Format.B8G8R8A8_UNorm)
				throw new NotSupportedException("format " + description.Format);
			this.description = description;
			this.bitmap = new SD.Bitmap((int)description.Width, (int)description.Height, SD.Imaging.PixelFormat.Format32bppPArgb);
		}

		public Texture2DDescription Description
		{
			get { return this.description; }
		}

		public Graphics.Surface GraphicsSurface
		{
			get { return new Graphics.Surface(this.bitmap); }
		}

		public override void Dispose()
		{
			this.bitmap.Dispose();
		}
	}

	public class D3DDevice : DirectUnknown
	{
		public Graphics.Device GraphicsDevice
		{
			get { return new Graphics.Device(); }
		}

		public Texture2D CreateTexture2D(Texture2DDescription description)
		{
			return new Texture2D(description);
		}

		/// <summary>
		/// Drawing happens at once here, so nothing waits to be flushed.
		/// </summary>
		public void Flush()
		{
		}
	}

	public class D3DDevice1 : D3DDevice
	{
		/// <summary>
		/// All arguments are ignored and creation never fails here, unlike Direct3D 10.1, which
		/// picks the adapter, driver and feature level from them.
		/// </summary>
		public static D3DDevice1 CreateDevice1(Adapter adapter, DriverType driverType, string softwareRasterizerLibrary, CreateDeviceOptions options, FeatureLevel hardwareLevel)
		{
			return new D3DDevice1();
		}
	}
}
