using System;
using System.Drawing;
using Ixrodor.Gfx;
using Microsoft.WindowsAPICodePack.DirectX;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.Direct3D;
using Microsoft.WindowsAPICodePack.DirectX.Direct3D10;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;
using Microsoft.WindowsAPICodePack.DirectX.Graphics;
using Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent;
using TF = Microsoft.WindowsAPICodePack.DirectX.DirectWrite.TextFormat;
using FS = Microsoft.WindowsAPICodePack.DirectX.DirectWrite.FontStyle;
using DB = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Brush;
using GS = Microsoft.WindowsAPICodePack.DirectX.Graphics.Surface;
#pragma warning disable SA1629, SA1649

namespace Ixrodor.Gfx.DirectX.CodePack
{
	#region Extension methods.

	/// <summary>
	/// System.Drawing.*.* 型の拡張機能を提供するクラスです。
	/// </summary>
	public static class DataTypeExtensions
	{
		/// <summary>
		/// System.Drawing.Point 値を WindowsAPICodePack 用に変換します。
		/// </summary>
		/// <param name="pt"> System.Drawing.Point 値。 </param>
		/// <returns> 同じ値の WindowsAPICodePack.DirectX.Direct2D1.Point2F 。 </returns>
		public static Point2F AsPoint2F(this Point pt)
		{
			return new Point2F(pt.X, pt.Y);
		}

		/// <summary>
		/// System.Drawing.PointF 値を WindowsAPICodePack 用に変換します。
		/// </summary>
		/// <param name="pt"> System.Drawing.PointF 値。 </param>
		/// <returns> 同じ値の WindowsAPICodePack.DirectX.Direct2D1.Point2F 。 </returns>
		public static Point2F AsPoint2F(this PointF pt)
		{
			return new Point2F(pt.X, pt.Y);
		}

		/// <summary>
		/// System.Drawing.Size 値を WindowsAPICodePack 用に変換します。
		/// </summary>
		/// <param name="sz"> System.Drawing.Size 値。 </param>
		/// <returns> 同じ値の WindowsAPICodePack.DirectX.Direct2D1.SizeU 。 </returns>
		public static SizeU AsSizeU(this Size sz)
		{
			// Negative sizes wrap to large unsigned values.
			return new SizeU((uint)sz.Width, (uint)sz.Height);
		}

		/// <summary>
		/// System.Drawing.Rectangle 値を WindowsAPICodePack 用に変換します。
		/// </summary>
		/// <param name="rc"> System.Drawing.Rectangle 値。 </param>
		/// <returns> 同じ値の WindowsAPICodePack.DirectX.Direct2D1.RectF 。 </returns>
		public static RectF AsRectF(this Rectangle rc)
		{
			// RectF takes left, top, right, bottom, so Right and Bottom are passed rather than
			// width and height.
			return new RectF(rc.X, rc.Y, rc.Right, rc.Bottom);
		}

		/// <summary>
		/// System.Drawing.RectangleF 値を WindowsAPICodePack 用に変換します。
		/// </summary>
		/// <param name="rc"> System.Drawing.RectangleF 値。 </param>
		/// <returns> 同じ値の WindowsAPICodePack.DirectX.Direct2D1.RectF 。 </returns>
		public static RectF AsRectF(this RectangleF rc)
		{
			return new RectF(rc.X, rc.Y, rc.Right, rc.Bottom);
		}
	}
	#endregion Extension methods.

	#region Gfx implementations.
	#region Texture.

	/// <summary>
	/// DirectX 関連テクスチャーのクラスです。
	/// </summary>
	internal sealed class DxTexture : Texture
	{
		/// <summary>
		/// テクスチャーのためのビットマップが設定されているフィールドです。
		/// </summary>
		private readonly D2DBitmap bitmap;

		/// <summary>
		/// ビットマップの横幅を保持するフィールドです。
		/// </summary>
		private readonly int w;

		/// <summary>
		/// ビットマップの高さを保持するフィールドです。
		/// </summary>
		private readonly int h;

		/// <summary>
		/// DxTexture の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		/// <param name="bitmap"> ビットマップへの D2DBitmap 参照。 </param>
		internal DxTexture(D2DBitmap bitmap)
		{
			this.bitmap = bitmap;
			// Width and height are truncated to int from the bitmap's size in DIPs.
			Microsoft.WindowsAPICodePack.DirectX.Direct2D1.SizeF sz = bitmap.Size;
			this.w = (int)sz.Width;
			this.h = (int)sz.Height;
		}

		/// <summary>
		/// テクスチャーを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			this.bitmap.Dispose();
		}

		/// <summary>
		/// ネイティブなオブジェクトを取得します。(D2DBitmap を返却)。
		/// </summary>
		internal override object NativeObject
		{
			get
			{
				return this.bitmap;
			}
		}

		/// <summary>
		/// テクスチャの横幅を取得します。
		/// </summary>
		public override int Width
		{
			get { return this.w; }
		}

		/// <summary>
		/// テクスチャの高さを取得します。
		/// </summary>
		public override int Height
		{
			get { return this.h; }
		}
	}
	#endregion Texture.

	#region Brush.

	/// <summary>
	/// DirectX 関連ブラシのクラスです。
	/// </summary>
	internal sealed class DxBrush : Brush
	{
		/// <summary>
		/// ブラシが設定されているフィールドです。
		/// </summary>
		private readonly DB brush;

		/// <summary>
		/// DxBrush の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		/// <param name="brush"> DirectX 関連ブラシインスタンス。 </param>
		internal DxBrush(DB brush)
		{
			this.brush = brush;
		}

		/// <summary>
		/// ブラシを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			this.brush.Dispose();
		}

		/// <summary>
		/// ネイティブなオブジェクトを取得します。
		/// </summary>
		internal override object NativeObject
		{
			get
			{
				return this.brush;
			}
		}
	}
	#endregion Brush.

	#region Canvas.

	/// <summary>
	/// DirectX 関連キャンバスのクラスです。
	/// </summary>
	internal abstract class DxCanvas : Canvas
	{
		#region Fields.

		/// <summary>
		/// DirectX デバイス参照が設定されているフィールドです。
		/// </summary>
		internal readonly DxDevice device;

		/// <summary>
		/// キャンバスの横幅が設定されているフィールドです。
		/// </summary>
		private readonly int width;

		/// <summary>
		/// キャンバスの高さが設定されているフィールドです。
		/// </summary>
		private readonly int height;

		/// <summary>
		/// デバイスコンテクスト取得用のサーフェイスが設定されているフィールドです。
		/// </summary>
		private DxSurface dcs;
		#endregion Fields.

		/// <summary>
		/// DxCanvas の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		/// <param name="device"> 初期化された DirectX デバイス。 </param>
		/// <param name="width"> キャンバスの横幅。 </param>
		/// <param name="height"> キャンバスの高さ。 </param>
		protected DxCanvas(DxDevice device, uint width, uint height)
		{
			this.device = device;
			this.width = (int)width;
			this.height = (int)height;
		}

		/// <summary>
		/// DxCanvas の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		/// <param name="device"> 初期化された DirectX デバイス。 </param>
		/// <param name="size"> ネイティブなサイズ値。 </param>
		protected DxCanvas(DxDevice device, BitmapSize size)
		{
			this.device = device;
			this.width = (int)size.Width;
			this.height = (int)size.Height;
		}

		/// <summary>
		/// キャンバスの横幅を取得します。
		/// </summary>
		public sealed override int Width
		{
			get { return this.width; }
		}

		/// <summary>
		/// キャンバスの高さを取得します。
		/// </summary>
		public sealed override int Height
		{
			get { return this.height; }
		}

		/// <summary>
		/// デバイスコンテクストを取得します。
		/// </summary>
		/// <returns> デバイスコンテクストハンドル。 </returns>
		public override IntPtr GetDC()
		{
			// A fresh GDI-compatible surface is created per call and kept in dcs so ReleaseDC can
			// finish it; GetDC and ReleaseDC must be paired, and a second GetDC before ReleaseDC
			// replaces dcs.
			this.dcs = (DxSurface)this.CreateSurface(true);
			this.dcs.target.BeginDraw();
			// Copy mode loads the current bitmap contents into the device context, so GDI drawing
			// composes over what is already there.
			IntPtr r = this.dcs.render.GetDC(DCInitializeMode.Copy);
			this.device.Flush();
			return r;
		}

		/// <summary>
		/// デバイスコンテクストを解放します。
		/// </summary>
		public override void ReleaseDC()
		{
			// The device context is released before the target flush and EndDraw, since the
			// interop target's device context has to be returned before the drawing pass can end.
			this.dcs.render.ReleaseDC();
			this.dcs.target.Flush();
			this.dcs.target.EndDraw();
			this.device.Flush();
			// Clearing dcs makes a second ReleaseDC without a GetDC throw NullReferenceException.
			this.dcs.Dispose();
			this.dcs = null;
		}
	}

	/// <summary>
	/// WindowsAPICodePack の WIC アプローチに伴うキャンバスです。
	/// </summary>
	internal sealed class DxCanvas1 : DxCanvas
	{
		/// <summary>
		/// 描画用直接 2D ファクトリインスタンスへの参照が設定されているフィールドです。
		/// </summary>
		private readonly D2DFactory d2factory;

		/// <summary>
		/// WIC ファクトリインスタンスへの参照が設定されているフィールドです。
		/// </summary>
		private readonly ImagingFactory wifactory;

		/// <summary>
		/// WIC ビットマップオブジェクトへの参照が設定されているフィードです。
		/// </summary>
		private readonly ImagingBitmap bitmap;

		/// <summary>
		/// DxCanvas1 の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		/// <param name="device"> 指定された DirectX デバイス。 </param>
		/// <param name="d2factory"> 描画用直接 2D ファクトリインスタンスへの参照。 </param>
		/// <param name="wifactory"> 指定された WIC ファクトリ インスタンスへの参照。 </param>
		/// <param name="bitmap"> 指定された WIC ビットマップへの参照。 </param>
		internal DxCanvas1(
			DxDevice device,
			D2DFactory d2factory,
			ImagingFactory wifactory,
			ImagingBitmap bitmap)
			: base(device, bitmap.Size)
		{
			this.d2factory = d2factory;
			this.wifactory = wifactory;
			this.bitmap = bitmap;
		}

		/// <summary>
		/// キャンバスを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			Utility.DisposeIfNotNull(this.bitmap);
		}

		/// <summary>
		/// ネイティブなオブジェクトを取得します。(ImagingBitmap を返却)。
		/// </summary>
		internal override object NativeObject
		{
			get { return this.bitmap; }
		}

		/// <summary>
		/// WIC サーフェイス作成。
		/// </summary>
		/// <param name="gdiCompatible"> GDI 互換性フラグ。 </param>
		/// <returns> サーフェイスインスタンスを返却。 </returns>
		public override Surface CreateSurface(bool gdiCompatible)
		{
			// The WIC target is always created GDI-compatible, whatever gdiCompatible says, so
			// GetDC works on every surface of this canvas kind.
			RenderTargetProperties prop = new RenderTargetProperties(
				RenderTargetType.Default,
				new PixelFormat(Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied),
				0.0f, 0.0f,
				RenderTargetUsages.GdiCompatible,
				FeatureLevel.Default);
			RenderTarget rt = this.d2factory.CreateWicBitmapRenderTarget(this.bitmap, prop);
			return new DxSurface(this, rt, gdiCompatible);
		}
	}

	/// <summary>
	/// WindowsAPICodePack の D3D10 アプローチに伴うキャンバスです。
	/// </summary>
	internal sealed class DxCanvas2 : DxCanvas
	{
		/// <summary>
		/// 描画用ベースファクトリインスタンスへの参照が設定されているフィールドです。
		/// </summary>
		private readonly D2DFactory d2factory;

		/// <summary>
		/// 2D テクスチャインスタンスへの参照が設定されているフィールドです。
		/// </summary>
		private readonly Texture2D texture;

		/// <summary>
		/// 矩形サーフェイスデータインスタンスへの参照が設定されているフィールドです。
		/// </summary>
		private readonly GS surface;

		/// <summary>
		/// サーフェイスデータの拡張インスタンスへの参照が設定されているフィールドです。
		/// </summary>
		private readonly Surface1 surface1;

		/// <summary>
		/// DxCanvas2 の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		/// <param name="device"> DirectX デバイス。 </param>
		/// <param name="d2factory"> 描画用ベースファクトリインスタンスへの参照。 </param>
		/// <param name="texture"> 2D テクスチャインスタンスへの参照。 </param>
		internal DxCanvas2(DxDevice device, D2DFactory d2factory, Texture2D texture)
			: base(device, texture.Description.Width, texture.Description.Height)
		{
			this.d2factory = d2factory;
			this.texture = texture;
			this.surface = this.texture.GraphicsSurface;
			// Surface1 is optional; when the query fails the field stays null and GetDC and
			// ReleaseDC fall back to the Direct2D interop path in the base class.
			try { this.surface1 = this.surface.QueryInterface<Surface1>(); }
			catch { }
		}

		/// <summary>
		/// キャンバスを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			this.surface.Dispose();
			this.texture.Dispose();
		}

		/// <summary>
		/// ネイティブなオブジェクトを取得します。(Surface を返却)。
		/// </summary>
		internal override object NativeObject
		{
			get { return this.surface; }
		}

		/// <summary>
		/// デバイスコンテクストを取得します。
		/// </summary>
		/// <returns> デバイスコンテクストハンドル。 </returns>
		public override IntPtr GetDC()
		{
			if (this.surface1 == null)
				return base.GetDC();

			// false keeps the existing surface contents in the device context rather than
			// discarding them.
			IntPtr r = this.surface1.GetDC(false);
			this.device.Flush();
			return r;
		}

		/// <summary>
		/// デバイスコンテクストを解放します。
		/// </summary>
		public override void ReleaseDC()
		{
			if (this.surface1 == null)
			{
				base.ReleaseDC();
				return;
			}
			// The whole canvas is passed as the dirty rectangle, so everything GDI drew is treated
			// as changed.
			this.surface1.ReleaseDC(new D3DRect(0, 0, this.Width, this.Height));
			this.device.Flush();
		}

		/// <summary>
		/// 直接 2D サーフェイス作成。
		/// </summary>
		/// <param name="gdiCompatible"> GDI 互換性フラグ。 </param>
		/// <returns> サーフェイスインスタンスを返却。 </returns>
		public override Surface CreateSurface(bool gdiCompatible)
		{
			// Unlike the WIC canvas, GDI compatibility here follows the flag, so only surfaces
			// created with true can hand out a device context through the base path.
			RenderTargetUsages usage = gdiCompatible ?
				RenderTargetUsages.GdiCompatible : RenderTargetUsages.None;
			RenderTargetProperties prop = new RenderTargetProperties(
				RenderTargetType.Default,
				new PixelFormat(Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied),
				0.0f, 0.0f,
				usage,
				FeatureLevel.Default);
			RenderTarget rt = this.d2factory.CreateGraphicsSurfaceRenderTarget(this.surface, prop);
			return new DxSurface(this, rt, gdiCompatible);
		}
	}
	#endregion Canvas.

	#region Device.

	/// <summary>
	/// DirectX デバイスクラスです。
	/// </summary>
	/// <remarks>
	/// CodePack での WIC アプローチと CodePack での D3D アプローチの 2 種類が存在します。
	/// </remarks>
	public abstract class DxDevice : Device
	{
		#region Fields.

		/// <summary>
		/// 描画用基底ファクトリインスタンスへの参照が設定されているフィールドです。
		/// </summary>
		protected readonly D2DFactory d2factory;

		/// <summary>
		/// テキストファクトリインスタンスへの参照が設定されているフィールドです。
		/// </summary>
		protected readonly DWriteFactory dwfactory;
		#endregion Fields.

		/// <summary>
		/// DxDevice の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		public DxDevice()
		{
			// The multithreaded factory lets targets created from it be used from more than one
			// thread under Direct2D's own locking.
			this.d2factory =
				D2DFactory.CreateFactory(D2DFactoryType.MultiThreaded);
			this.dwfactory =
				DWriteFactory.CreateFactory(DWriteFactoryType.Isolated);
		}

		/// <summary>
		/// デバイスクラスを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			// The text factory is disposed first, then Direct2D, then the base device.
			this.dwfactory.Dispose();
			this.d2factory.Dispose();
			base.DisposeImpl();
		}

		/// <summary>
		/// テキストフォーマットを作成します。
		/// </summary>
		/// <param name="familyName"> 書体名。 </param>
		/// <param name="weight"> フォントウェイト。 </param>
		/// <param name="sizeInPoints"> 文字サイズ (単位は point) 。 </param>
		/// <returns> テキストフォーマットインスタンスを返却。 </returns>
		public override TextFormat CreateTextFormat(
			string familyName, FontWeight weight, float sizeInPoints)
		{
			// Converts points to device-independent pixels at 96 per inch, e.g. 12 pt / 72 * 96 =
			// 16 DIPs; the original point size is kept separately in DxTextFormat so SizeInPoints
			// returns the caller's value, not 16.
			float sizeInDips = sizeInPoints / 72.0f * 96.0f;
			TF tf = this.dwfactory.CreateTextFormat(
				familyName, sizeInDips,
				(Microsoft.WindowsAPICodePack.DirectX.DirectWrite.FontWeight)weight,
				FS.Normal, FontStretch.Medium);
			return new DxTextFormat(
				this.dwfactory, tf, familyName, sizeInPoints, weight);
		}
	}

	/// <summary>
	/// WindowsAPICodePack の WIC アプローチのデバイスクラスです。
	/// </summary>
	public sealed class DxDevice1 : DxDevice
	{
		/// <summary>
		/// WIC ファクトリインスタンスへの参照が設定されているフィールドです。
		/// </summary>
		private readonly ImagingFactory wifactory;

		/// <summary>
		/// DxDevice1 の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		public DxDevice1()
		{
			this.wifactory = ImagingFactory.Create();
		}

		/// <summary>
		/// デバイスクラスを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			this.wifactory.Dispose();
			base.DisposeImpl();
		}

		/// <summary>
		/// キャンバスを作成します。
		/// </summary>
		/// <param name="width"> キャンバスの横幅。 </param>
		/// <param name="height"> キャンバスの高さ。 </param>
		/// <param name="gdiCompatible"> GDI 互換フラグ。 </param>
		/// <returns> キャンバスインスタンスを返却。 </returns>
		public override Canvas CreateCanvas(int width, int height, bool gdiCompatible)
		{
			ImagingBitmap bitmap;
			try
			{
				// Negative width or height wraps to a huge unsigned size in this cast.
				bitmap = this.wifactory.CreateImagingBitmap(
					(uint)width, (uint)height,
					PixelFormats.Pbgra32Bpp, BitmapCreateCacheOption.CacheOnDemand);
			}
			catch (NullReferenceException ex)
			{
				throw new ObjectDisposedException(
					"ImagingFactory.CreateImagingBitmap が例外を送出しました。", ex);
			}
			return new DxCanvas1(this, this.d2factory, this.wifactory, bitmap);
		}
	}

	/// <summary>
	/// WindowsAPICodePack の D3D アプローチのデバイスクラスです。
	/// </summary>
	public sealed class DxDevice2 : DxDevice
	{
		/// <summary>
		/// 3D デバイスインスタンスへの参照が設定されているフィールドです。
		/// </summary>
		private readonly D3DDevice d3ddevice;

		/// <summary>
		/// DirectX デバイスインスタンスへの参照が設定されているフィールドです。
		/// </summary>
		private readonly Microsoft.WindowsAPICodePack.DirectX.Graphics.Device dxgdevice;

		/// <summary>
		/// GI デバイスアダプタへの参照が設定されているフィールドです。
		/// </summary>
		private readonly Microsoft.WindowsAPICodePack.DirectX.Graphics.Adapter giadapter;

		/// <summary>
		/// GI ファクトリへの参照が設定されているフィールドです。
		/// </summary>
		private readonly Microsoft.WindowsAPICodePack.DirectX.Graphics.Factory gifactory;

		/// <summary>
		/// DxDevice2 の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		public DxDevice2()
		{
			// BGRA support is requested because Direct2D interop needs B8G8R8A8 surfaces, the
			// format every canvas and bitmap here uses.
			this.d3ddevice = D3DDevice1.CreateDevice1(
				null, DriverType.Hardware, null,
				CreateDeviceOptions.BgraSupport,
				FeatureLevel.TenOne);
			this.dxgdevice = this.d3ddevice.GraphicsDevice;
			this.giadapter = this.dxgdevice.Adapter;
			this.gifactory = this.giadapter.GetParent<Microsoft.WindowsAPICodePack.DirectX.Graphics.Factory>();
		}

		/// <summary>
		/// デバイスクラスを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			// Objects are released in the reverse order of how they were obtained in the
			// constructor, before the shared factories in the base class.
			this.gifactory.Dispose();
			this.giadapter.Dispose();
			this.dxgdevice.Dispose();
			this.d3ddevice.Dispose();
			base.DisposeImpl();
		}

		/// <summary>
		/// フラッシュします。
		/// </summary>
		public override void Flush()
		{
			this.d3ddevice.Flush();
		}

		/// <summary>
		/// キャンバスを作成します。
		/// </summary>
		/// <param name="width"> キャンバスの横幅。 </param>
		/// <param name="height"> キャンバスの高さ。 </param>
		/// <param name="gdiCompatible"> GDI 互換フラグ。 </param>
		/// <returns> キャンバスインスタンスを返却。 </returns>
		public override Canvas CreateCanvas(int width, int height, bool gdiCompatible)
		{
			// DisplayableInGdi is needed for the Surface1 device-context path; without it GetDC on
			// this canvas has no GDI-readable texture.
			MiscellaneousResourceOptions option = gdiCompatible ?
				  MiscellaneousResourceOptions.DisplayableInGdi
				: MiscellaneousResourceOptions.None;
			UInt32 textureWidth = (UInt32)width;
			UInt32 textureHeight = (UInt32)height;
			Texture2D texture = this.d3ddevice
				.CreateTexture2D(new Texture2DDescription()
					{
						ArraySize = 1,
						BindingOptions = BindingOptions.RenderTarget | BindingOptions.ShaderResource,
						Format = Format.B8G8R8A8_UNorm,
						Width = textureWidth,
						Height = textureHeight,
						MipLevels = 1,
						Usage = Usage.Default,
						CpuAccessOptions = CpuAccessOptions.None,
						SampleDescription = new SampleDescription(1, 0),
						MiscellaneousResourceOptions = option,
					});
			return new DxCanvas2(this, this.d2factory, texture);
		}
	}
	#endregion Device.

	#region TextFormat.

	/// <summary>
	/// DirectX 関連テキストフォーマットクラスです。
	/// </summary>
	internal sealed class DxTextFormat : TextFormat
	{
		/// <summary>
		/// テキストファクトリ参照が設定されているフィールドです。
		/// </summary>
		private readonly DWriteFactory factory;

		/// <summary>
		/// テキストフォーマット参照が設定されているフィールドです。
		/// </summary>
		private readonly TF format;

		/// <summary>
		/// 書体名が設定されているフィールドです。
		/// </summary>
		private readonly string familyName;

		/// <summary>
		/// 文字サイズが設定されているフィールドです。
		/// </summary>
		private readonly float sizeInPoint;

		/// <summary>
		/// 文字ウェートが設定されているフィールドです。
		/// </summary>
		private readonly FontWeight weight;

		/// <summary>
		/// DxTextFormat の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		/// <param name="factory"> テキストファクトリへの参照。 </param>
		/// <param name="format"> テキストフォーマットへの参照。 </param>
		/// <param name="familyName"> 書体名。 </param>
		/// <param name="sizeInPoint"> 文字サイズ (10 進数値単位は point) 。 </param>
		/// <param name="weight"> フォントウェイト。 </param>
		public DxTextFormat(
			DWriteFactory factory, TF format,
			string familyName, float sizeInPoint, FontWeight weight)
		{
			this.factory = factory;
			this.format = format;
			this.familyName = familyName;
			this.sizeInPoint = sizeInPoint;
			this.weight = weight;
		}

		/// <summary>
		/// テキストフォーマットを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			this.format.Dispose();
		}

		/// <summary>
		/// ネイティブなオブジェクトを取得します (TextFormat を返却)。
		/// </summary>
		internal override object NativeObject
		{
			get { return this.format; }
		}

		/// <summary>
		/// 書体名を取得します。
		/// </summary>
		public override string FamilyName
		{
			get { return this.familyName; }
		}

		/// <summary>
		/// 文字サイズを点で取得します。
		/// </summary>
		public override float SizeInPoints
		{
			get { return sizeInPoint; }
		}

		/// <summary>
		/// 行間を取得します。
		/// </summary>
		public override float Height
		{
			get
			{
				// Default spacing reports the font size in DIPs; uniform spacing multiplies it by
				// the line height; any other spacing method throws.
				switch (this.format.LineSpacing.LineSpacingMethod)
				{
					case LineSpacingMethod.Default:
						return this.format.FontSize;
					case LineSpacingMethod.Uniform:
						return this.format.FontSize * this.format.LineSpacing.Height;
					default:
						throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// フォントウェイトを取得します。
		/// </summary>
		public override FontWeight Weight
		{
			get { return this.weight; }
		}

		/// <summary>
		/// 指定の文字列を計測します。
		/// </summary>
		/// <param name="text"> 計測する文字列。 </param>
		/// <param name="maxWidth"> 最大幅指定。 </param>
		/// <param name="maxHeight"> 最大高さ指定。 </param>
		/// <returns> text で描画されると期待される大きさ。 </returns>
		public override System.Drawing.SizeF MeasureText(string text, float maxWidth, float maxHeight)
		{
			// maxWidth and maxHeight bound wrapping; the returned size is the laid-out text, which
			// may be smaller.
			using (var ly = this.factory.CreateTextLayout(text, this.format, maxWidth, maxHeight))
			{
				var tm = ly.Metrics;
				return new System.Drawing.SizeF(tm.Width, tm.Height);
			}
		}
	}
	#endregion TextFormat.

	#region Pen.

	/// <summary>
	/// DirectX 関連ペンクラスです。
	/// </summary>
	internal sealed class DxPen : Pen
	{
		/// <summary>
		/// ブラシが設定されているフィールドです。
		/// </summary>
		private readonly DB brush;

		/// <summary>
		/// 線幅が設定されているフィールドです。
		/// </summary>
		private readonly float strokeWidth;

		/// <summary>
		/// DxPen の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		/// <param name="brush"> DirectX 関連ブラシ。 </param>
		/// <param name="strokeWidth"> ストローク幅。 </param>
		internal DxPen(DB brush, float strokeWidth)
		{
			this.brush = brush;
			this.strokeWidth = strokeWidth;
		}

		/// <summary>
		/// ペンを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			this.brush.Dispose();
		}

		/// <summary>
		/// ネイティブなオブジェクトを取得します。
		/// </summary>
		internal override object NativeObject
		{
			get
			{
				return this.brush;
			}
		}

		/// <summary>
		/// ペンの太さが取得されます (設定不可)。
		/// </summary>
		public override float Width
		{
			get { return strokeWidth; }
		}
	}
	#endregion Pen.

	#region Surface.

	/// <summary>
	/// DirectX 関連サーフェイスクラスです。
	/// </summary>
	internal sealed class DxSurface : Surface
	{
		/// <summary>
		/// 管理先のデバイス参照が設定されているフィールドです。
		/// </summary>
		private readonly DxDevice device;

		/// <summary>
		/// 関連付けられたターゲットが設定されているフィールドです。
		/// </summary>
		internal readonly RenderTarget target;

		/// <summary>
		/// ターゲットを GDI へ出力するためのフィールドです。
		/// </summary>
		internal readonly GdiInteropRenderTarget render;

		/// <summary>
		/// DxSurface の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		/// <param name="canvas"> 親キャンバスへの参照。 </param>
		/// <param name="target"> 関連付けられたターゲット。 </param>
		/// <param name="gdiCompatible"> 関連付けられたターゲットへの GDI 描画フラグ。 </param>
		internal DxSurface(DxCanvas canvas, RenderTarget target, bool gdiCompatible)
			: base(canvas)
		{
			this.device = canvas.device;
			this.target = target;
			if (gdiCompatible)
			{
				// The interop target exists only for GDI-compatible surfaces; otherwise render
				// stays null and GetDC through it would fail.
				this.render = this.target.GdiInteropRenderTarget;
			}
		}

		/// <summary>
		/// サーフェイスを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			// The interop target is released before the render target it was obtained from.
			Utility.DisposeIfNotNull(this.render);
			this.target.Dispose();
			base.DisposeImpl();
		}

		/// <summary>
		/// 描画を開始します。
		/// </summary>
		/// <returns> 描画コンテキスト。 </returns>
		public override Context BeginDraw()
		{
			return new DxContext(this.device, this.target, this.render);
		}

		/// <summary>
		/// ペンを作成します。
		/// </summary>
		/// <param name="a"> アルファ R。 </param>
		/// <param name="r"> 赤 R。 </param>
		/// <param name="g"> 緑 R。 </param>
		/// <param name="b"> 青 R。 </param>
		/// <param name="width"> ペンの太さ。 </param>
		/// <returns> ペン。 </returns>
		public override Pen CreatePen(float a, float r, float g, float b, float width)
		{
			var pen = new ColorF(r, g, b, a);
			return new DxPen(this.target.CreateSolidColorBrush(pen), width);
		}

		/// <summary>
		/// ブラシを作成します。
		/// </summary>
		/// <param name="a"> アルファ R。 </param>
		/// <param name="r"> 赤 R。 </param>
		/// <param name="g"> 緑 R。 </param>
		/// <param name="b"> 青 R。 </param>
		/// <returns> ブラシ。 </returns>
		public override Brush CreateBrush(float a, float r, float g, float b)
		{
			var bru = new ColorF(r, g, b, a);
			return new DxBrush(this.target.CreateSolidColorBrush(bru));
		}

		/// <summary>
		/// WindowsAPICodePack にキャンバスをテクスチャに変換します。
		/// </summary>
		/// <param name="original"> 元キャンバス。 </param>
		/// <returns> 変換先テクスチャ。 </returns>
		public override Texture CreateTexture(Canvas original)
		{
			BitmapProperties bp = new BitmapProperties(
				new PixelFormat(Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied),
				0.0f, 0.0f);

			DxCanvas2 c2 = original as DxCanvas2;
			ImagingBitmap wb;
			GS sr;

			// A D3D canvas surface is shared directly with this target; any other canvas is
			// assumed to carry an ImagingBitmap and is shared through a read lock.
			if (c2 != null)
			{
				sr = (GS)c2.NativeObject;
				return new DxTexture(this.target.CreateSharedBitmap(sr, bp));
			}

			/// Otherwise.
			wb = (ImagingBitmap)original.NativeObject;
			using (var l = wb.Lock(
				new BitmapRectangle(0, 0, (int)wb.Size.Width, (int)wb.Size.Height),
				BitmapLockOptions.Read))
			{
				return new DxTexture(this.target.CreateSharedBitmap(l));
			}
		}

		/// <summary>
		/// GDI+ 固有ビットマップから WindowsAPICodePack 固有のビットマップを作成します。
		/// </summary>
		/// <param name="original"> System.Drawing.Bitmap の参照。 </param>
		/// <returns> 入力へアルファ書式に変換された DXカバービットマップ。 </returns>
		public override Texture CreateTexture(Bitmap original)
		{
			// Locking as 32bpp premultiplied ARGB makes GDI+ convert the pixels to the B8G8R8A8
			// premultiplied layout declared below; the bits stay locked until the bitmap has been
			// copied.
			System.Drawing.Imaging.BitmapData bdt = original.LockBits(
				new Rectangle(Point.Empty, original.Size),
				System.Drawing.Imaging.ImageLockMode.ReadOnly,
				System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			try
			{
				PixelFormat pf = new PixelFormat(Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied);
				float dpix = this.target.Dpi.X;
				float dpiy = this.target.Dpi.Y;
				// The texture takes the target's DPI so one bitmap pixel maps to one target pixel
				// at any DPI.
				BitmapProperties bp = new BitmapProperties(pf, dpix, dpiy);
				return new DxTexture(
					this.target.CreateBitmap(
						original.Size.AsSizeU(), bdt.Scan0, (uint)bdt.Stride, bp));
			}
			finally
			{
				// Unlocked in finally so a failed CreateBitmap does not leave the GDI+ bitmap
				// locked.
				original.UnlockBits(bdt);
			}
		}
	}
	#endregion Surface.

	#region Context.

	/// <summary>
	/// DirectX 関連コンテキストのクラスです。
	/// </summary>
	internal sealed class DxContext : Context
	{
		/// <summary>
		/// 管理先デバイスが設定されているフィールドです。
		/// </summary>
		private readonly DxDevice device;

		/// <summary>
		/// 関連付けられているターゲットが設定されているフィールドです。
		/// </summary>
		private readonly RenderTarget target;

		/// <summary>
		/// ターゲットの GDI 矩形オブジェクトが設定されているフィールドです。
		/// </summary>
		private readonly GdiInteropRenderTarget render;

		/// <summary>
		/// 変換の保存場所が設定されているフィールドです。
		/// </summary>
		private DrawingStateBlock dsb;

		/// <summary>
		/// 変換が始まる前の原点座標値が設定されているフィールドです。
		/// </summary>
		private PointF dso;

		/// <summary>
		/// フラッシュタイミングを計算するための自己増加処理カウンターが設定されているフィールドです。
		/// </summary>
		private int counter;

		/// <summary>
		/// DxContext の新しいインスタンスを消去済みの状態で初期化します。
		/// </summary>
		/// <param name="device"> DirectX デバイス参照。 </param>
		/// <param name="target"> 関連付けられているターゲット。 </param>
		/// <param name="render"> ターゲットの GDI 矩形オブジェクト。 </param>
		internal DxContext(DxDevice device, RenderTarget target, GdiInteropRenderTarget render)
		{
			this.device = device;
			this.target = target;
			this.render = render;
			// Drawing begins as soon as the context exists; each DxContext must be disposed to
			// issue the matching EndDraw on the same target.
			this.target.BeginDraw();
		}

		/// <summary>
		/// コンテキストを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			// An open transform block is closed before EndDraw so its state block is disposed and
			// the origin restored.
			if (this.dsb != null)
			{
				this.EndTransform();
			}
			// Order matters: flush the target, end its drawing pass, then flush the device so the
			// GPU work is submitted after the Direct2D batch is closed.
			this.target.Flush();
			this.target.EndDraw();
			this.device.Flush();
		}

		#region Tools.

		/// <summary>
		/// ターゲットに関連付けられたリソースをフラッシュする。
		/// </summary>
		/// <param name="complete">
		/// フラッシュを行うデバイスに関連付けられたリソースもフラッシュする場合は true 。
		/// false の場合はカウンターがリセットされない。
		/// </param>
		private void Flush(bool complete = false)
		{
			// Only the render target is flushed here; the device flush and counter reset happen
			// only when complete is true, so FlushIfNeeded never reaches the device.
			this.target.Flush();
			if (complete)
			{
				this.counter = 0;
				this.device.Flush();
			}
		}

		/// <summary>
		/// カウンターを増加させ、10 回ごとにターゲットに関連付けられたリソースをフラッシュする。
		/// </summary>
		private void FlushIfNeeded()
		{
			// The target is flushed on every tenth draw call (counts 10, 20, 30 ...); the counter
			// is reset only by Flush(true), which Clear performs, so after a Clear the next flush
			// comes ten calls later.
			if (++this.counter % 10 == 0) this.Flush();
		}
		#endregion Tools.

		#region Transform methods.

		/// <summary>
		/// 以降、座標系移動モードへ移行します。
		/// </summary>
		public override void BeginTransform()
		{
			// The drawing state is saved before the origin is folded into the transform, so
			// EndTransform can restore it exactly; BeginTransform must not be called twice without
			// EndTransform, as the first state block would be overwritten and not disposed.
			this.dsb = this.target.Factory.CreateDrawingStateBlock();
			this.target.SaveDrawingState(this.dsb);
			PointF opos = this.origin;
			this.dso = opos;
			// The stored origin is zeroed and reapplied as a translation, so later coordinates are
			// relative to it through the matrix rather than through origin offsetting;
			// EndTransform puts the saved origin back.
			this.origin = Point.Empty;
			this.TranslateTransform(opos.X, opos.Y);
		}

		/// <summary>
		/// 座標系移動モードを終了します。
		/// </summary>
		public override void EndTransform()
		{
			// EndTransform without a matching BeginTransform throws; DisposeImpl calls it only
			// when a state block is pending.
			if (this.dsb == null) throw new InvalidOperationException();
			this.target.RestoreDrawingState(this.dsb);
			this.dsb.Dispose();
			this.dsb = null;
			this.origin = this.dso;
		}

		/// <summary>
		/// 変換をリセットします。
		/// </summary>
		public override void ResetTransform()
		{
			this.target.Transform = Matrix3x2F.Identity;
		}

		/// <summary>
		/// 2D 座標変換を移動行に追加します。
		/// </summary>
		/// <param name="dx"> 軸X の変位。 </param>
		/// <param name="dy"> 軸Y の変位。 </param>
		public override void TranslateTransform(float dx, float dy)
		{
			Matrix3x2F ltm = this.target.Transform;
			Matrix3x2F ntm = Matrix3x2F.Translation(dx, dy);
			// The new matrix is multiplied on the left of the current one, so the added
			// translation is applied to points before the transforms already in place, in local
			// coordinates of the existing transform.
			ntm.Multiply(ltm);
			this.target.Transform = ntm;
		}

		/// <summary>
		/// 2D 座標変換を拡大縮小行列に追加します。
		/// </summary>
		/// <param name="sx"> x 軸方向の拡大縮小率。 </param>
		/// <param name="sy"> y 軸方向の拡大縮小率。 </param>
		public override void ScaleTransform(float sx, float sy)
		{
			Matrix3x2F ltm = this.target.Transform;
			Matrix3x2F ntm = Matrix3x2F.Scale(sx, sy);
			ntm.Multiply(ltm);
			this.target.Transform = ntm;
		}

		/// <summary>
		/// 2D 座標変換を回転行に追加します。
		/// </summary>
		/// <param name="angle"> 反時計回りに回転する角度。 </param>
		public override void RotateTransform(float angle)
		{
			Matrix3x2F ltm = this.target.Transform;
			Matrix3x2F ntm = Matrix3x2F.Rotation(angle);
			ntm.Multiply(ltm);
			this.target.Transform = ntm;
		}
		#endregion Transform methods.

		#region Draw methods.

		/// <summary>
		/// 背景をクリアします (黒)。
		/// </summary>
		public override void Clear()
		{
			this.target.Clear();
			// A clear forces a full flush including the device and restarts the ten-call flush
			// count.
			this.Flush(true);
		}

		/// <summary>
		/// 背景をクリアします。
		/// </summary>
		/// <param name="a"> クリアカラーの透過種別 (アルファチャネル値)。 </param>
		/// <param name="r"> クリアカラーの赤成分値。 </param>
		/// <param name="g"> クリアカラーの緑成分値。 </param>
		/// <param name="b"> クリアカラーの青成分値。 </param>
		public override void Clear(float a, float r, float g, float b)
		{
			target.Clear(new ColorF(r, g, b, a));
			this.Flush(true);
		}

		/// <summary>
		/// 指定された座標を通る線を描画します。
		/// なお調整のため、x, y を各 0.5 ずつ加算して引き回されます。
		/// </summary>
		/// <param name="pen"> 描画線の性質を定義するペン。 </param>
		/// <param name="p0"> 描画開始点。 </param>
		/// <param name="p1"> 描画終了点。 </param>
		protected override void DrawLineImpl(Pen pen, PointF p0, PointF p1)
		{
			// Shifting both ends by half a pixel puts the line on pixel centres, so a
			// one-pixel-wide stroke from (0,0) to (10,0) lights row 0 rather than half of rows -1
			// and 0 under antialiasing.
			p0.X += 0.5f;
			p0.Y += 0.5f;
			p1.X += 0.5f;
			p1.Y += 0.5f;
			this.target.DrawLine(
				p0.AsPoint2F(), p1.AsPoint2F(),
				(DB)pen.NativeObject, pen.Width);
			this.FlushIfNeeded();
		}

		/// <summary>
		/// 指定された矩形を描画します。
		/// なお調整のため、横高さ各 1.0 ドット減算が行われます。
		/// </summary>
		/// <param name="pen"> 描画線の性質を定義するペン。 </param>
		/// <param name="rectangle"> 描画矩形領域データ。 </param>
		protected override void DrawRectangleImpl(Pen pen, RectangleF rectangle)
		{
			// Pulling each edge in by half a pixel centres the fixed 1.0-wide stroke on the pixel
			// row just inside the rectangle, so a 10x10 rectangle at (0,0) is stroked along
			// 0.5..9.5 and covers exactly pixels 0..9 instead of blurring across two rows.
			rectangle.Inflate(-0.5f, -0.5f);
			this.target.DrawRectangle(
				rectangle.AsRectF(),
				(DB)pen.NativeObject, 1.0f);
			this.FlushIfNeeded();
		}

		/// <summary>
		/// 指定された矩形を塗りつぶします。
		/// </summary>
		/// <param name="brush"> 塗りつぶしパターン。 </param>
		/// <param name="rectangle"> 塗りつぶす矩形。 </param>
		protected override void FillRectangleImpl(Brush brush, RectangleF rectangle)
		{
			this.target.FillRectangle(rectangle.AsRectF(), (DB)brush.NativeObject);
			this.FlushIfNeeded();
		}

		/// <summary>
		/// 指定されたテクスチャを矩形に塗りつぶします。
		/// </summary>
		/// <param name="bitmap"> テクスチャ。 </param>
		/// <param name="src"> 描画するビットマップ上の矩形の部分領域。 </param>
		/// <param name="dst"> 描画先領域 (矩形データ)。 </param>
		/// <param name="alpha"> テクスチャへの透明化係数 (0.0 ～ 1.0) 。 </param>
		protected override void DrawTextureImpl(
			Texture bitmap,
			RectangleF src,
			RectangleF dst,
			float alpha)
		{
			D2DBitmap obj = (D2DBitmap)bitmap.NativeObject;
			// Linear interpolation is used whenever src and dst sizes differ; alpha scales the
			// whole bitmap's opacity.
			this.target.DrawBitmap(obj, alpha, BitmapInterpolationMode.Linear,
				dst.AsRectF(), src.AsRectF());
			this.FlushIfNeeded();
		}

		/// <summary>
		/// 指定の文字列データを描画します。
		/// ここでは、指定されたフォントインスタンスの色は解釈されません。
		/// ブラシが解釈対象になります。
		/// </summary>
		/// <param name="text"> 文字列データ。 </param>
		/// <param name="format"> テキストフォーマット。 </param>
		/// <param name="layout"> 指定された文字列を描画する範囲。 </param>
		/// <param name="brush"> ブラシ。 </param>
		protected override void DrawTextImpl(
			string text,
			TextFormat format,
			RectangleF layout,
			Brush brush)
		{
			// GDI classic measuring keeps glyph advances on whole pixels so fixed-width layouts
			// line up as they would under GDI.
			MeasuringMode mode = this.AsciiArtCompatible ?
				MeasuringMode.GdiClassic : MeasuringMode.Natural;
			target.DrawText(
				text,
				(TF)format.NativeObject,
				layout.AsRectF(),
				(DB)brush.NativeObject,
				DrawTextOptions.NoSnap,
				mode);
			this.FlushIfNeeded();
		}
		#endregion Draw methods.
	}
	#endregion Context.
	#endregion Gfx implementations.
}
#pragma warning restore SA1629, SA1649
