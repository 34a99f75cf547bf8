// Stand-in for the Windows API Code Pack's Direct2D (Microsoft.WindowsAPICodePack.DirectX.Direct2D1:
// factory, render targets, brushes, bitmaps, transforms, GDI interop), for Mono on Linux where
// Direct2D does not exist. A render target draws with System.Drawing into the premultiplied-alpha
// bitmap of its WIC bitmap or DXGI surface, with Direct2D's conventions: pixel centres at .5,
// antialiased shapes, transforms as row-vector 3x2 matrices, angles in degrees.
using System;
using Microsoft.WindowsAPICodePack.DirectX.Direct3D;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;
using Microsoft.WindowsAPICodePack.DirectX.Graphics;
using Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent;
using SD = System.Drawing;
using SDI = System.Drawing.Imaging;
using SD2 = System.Drawing.Drawing2D;

namespace Microsoft.WindowsAPICodePack.DirectX.Direct2D1
{
	public enum D2DFactoryType { SingleThreaded = 0, MultiThreaded = 1 }

	public enum RenderTargetType { Default = 0, Software = 1, Hardware = 2 }

	public enum AlphaMode { Unknown = 0, Premultiplied = 1, Straight = 2, Ignore = 3 }

	[Flags]
	public enum RenderTargetUsages { None = 0, ForceBitmapRemoting = 1, GdiCompatible = 2 }

	public enum DCInitializeMode { Copy = 0, Clear = 1 }

	public enum BitmapInterpolationMode { NearestNeighbor = 0, Linear = 1 }

	[Flags]
	public enum DrawTextOptions { None = 0, NoSnap = 1, Clip = 2 }

	public struct PixelFormat
	{
		public readonly Format Format;
		public readonly AlphaMode AlphaMode;

		public PixelFormat(Format format, AlphaMode alphaMode)
		{
			this.Format = format;
			this.AlphaMode = alphaMode;
		}
	}

	public struct RenderTargetProperties
	{
		public readonly PixelFormat PixelFormat;
		public readonly RenderTargetUsages Usage;

		/// <summary>
		/// The type, dpiX, dpiY and minLevel arguments are dropped here, whereas Direct2D uses them
		/// to choose hardware or software rendering, the target's DPI and the lowest feature level
		/// it accepts.
		/// </summary>
		public RenderTargetProperties(RenderTargetType type, PixelFormat pixelFormat, float dpiX, float dpiY, RenderTargetUsages usage, FeatureLevel minLevel)
		{
			this.PixelFormat = pixelFormat;
			this.Usage = usage;
		}
	}

	public struct BitmapProperties
	{
		public readonly PixelFormat PixelFormat;

		/// <summary>
		/// dpiX and dpiY are dropped here, whereas Direct2D gives the bitmap that DPI.
		/// </summary>
		public BitmapProperties(PixelFormat pixelFormat, float dpiX, float dpiY)
		{
			this.PixelFormat = pixelFormat;
		}
	}

	public struct Point2F
	{
		public float X, Y;

		public Point2F(float x, float y)
		{
			this.X = x;
			this.Y = y;
		}
	}

	public struct SizeU
	{
		public uint Width, Height;

		public SizeU(uint width, uint height)
		{
			this.Width = width;
			this.Height = height;
		}
	}

	public struct SizeF
	{
		public float Width, Height;

		public SizeF(float width, float height)
		{
			this.Width = width;
			this.Height = height;
		}
	}

	public struct DpiF
	{
		public float X, Y;
	}

	public struct RectF
	{
		public float Left, Top, Right, Bottom;

		public RectF(float left, float top, float right, float bottom)
		{
			this.Left = left;
			this.Top = top;
			this.Right = right;
			this.Bottom = bottom;
		}

		internal SD.RectangleF ToRectangleF()
		{
			return SD.RectangleF.FromLTRB(this.Left, this.Top, this.Right, this.Bottom);
		}
	}

	public struct ColorF
	{
		public float R, G, B, A;

		public ColorF(float r, float g, float b, float a)
		{
			this.R = r;
			this.G = g;
			this.B = b;
			this.A = a;
		}

		internal SD.Color ToColor()
		{
			Func<float, int> c = v => (int)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
			return SD.Color.FromArgb(c(this.A), c(this.R), c(this.G), c(this.B));
		}
	}

	/// <summary>
	/// A 3x2 matrix applied to row vectors: p' = p * M.
	/// </summary>
	public struct Matrix3x2F
	{
		public float M11, M12, M21, M22, M31, M32;

		public Matrix3x2F(float m11, float m12, float m21, float m22, float m31, float m32)
		{
			this.M11 = m11;
			this.M12 = m12;
			this.M21 = m21;
			this.M22 = m22;
			this.M31 = m31;
			this.M32 = m32;
		}

		public static Matrix3x2F Identity
		{
			get { return new Matrix3x2F(1, 0, 0, 1, 0, 0); }
		}

		public static Matrix3x2F Translation(float x, float y)
		{
			return new Matrix3x2F(1, 0, 0, 1, x, y);
		}

		public static Matrix3x2F Scale(float x, float y)
		{
			return new Matrix3x2F(x, 0, 0, y, 0, 0);
		}

		/// <summary>
		/// Rotation by angle degrees, clockwise on a y-down screen.
		/// </summary>
		public static Matrix3x2F Rotation(float angle)
		{
			double rad = angle * Math.PI / 180.0;
			float cos = (float)Math.Cos(rad), sin = (float)Math.Sin(rad);
			return new Matrix3x2F(cos, sin, -sin, cos, 0, 0);
		}

		/// <summary>
		/// This = this * other (this applies first).
		/// </summary>
		public void Multiply(Matrix3x2F other)
		{
			var a = this;
			this = new Matrix3x2F(
				a.M11 * other.M11 + a.M12 * other.M21, a.M11 * other.M12 + a.M12 * other.M22,
				a.M21 * other.M11 + a.M22 * other.M21, a.M21 * other.M12 + a.M22 * other.M22,
				a.M31 * other.M11 + a.M32 * other.M21 + other.M31, a.M31 * other.M12 + a.M32 * other.M22 + other.M32);
		}

		internal SD2.Matrix ToMatrix()
		{
			return new SD2.Matrix(this.M11, this.M12, this.M21, this.M22, this.M31, this.M32);
		}
	}

	public abstract class Brush : DirectUnknown
	{
		internal abstract SD.Color Color { get; }
	}

	public class SolidColorBrush : Brush
	{
		private readonly SD.Color color;

		internal SolidColorBrush(ColorF color)
		{
			this.color = color.ToColor();
		}

		internal override SD.Color Color
		{
			get { return this.color; }
		}
	}

	public class DrawingStateBlock : DirectUnknown
	{
		internal Matrix3x2F transform = Matrix3x2F.Identity;
	}

	/// <summary>
	/// A bitmap for drawing: its own copy, or a shared part of a canvas's bitmap.
	/// </summary>
	public class D2DBitmap : DirectUnknown
	{
		internal readonly SD.Bitmap bitmap;
		internal readonly SD.Rectangle area;
		private readonly bool owned;

		internal D2DBitmap(SD.Bitmap bitmap, SD.Rectangle area, bool owned)
		{
			this.bitmap = bitmap;
			this.area = area;
			this.owned = owned;
		}

		public SizeF Size
		{
			get { return new SizeF(this.area.Width, this.area.Height); }
		}

		public override void Dispose()
		{
			if (this.owned)
				this.bitmap.Dispose();
		}
	}

	public class D2DFactory : DirectUnknown
	{
		/// <summary>
		/// factoryType is ignored here, unlike Direct2D, where it decides whether the factory may
		/// be used from several threads.
		/// </summary>
		public static D2DFactory CreateFactory(D2DFactoryType factoryType)
		{
			return new D2DFactory();
		}

		public RenderTarget CreateWicBitmapRenderTarget(ImagingBitmap target, RenderTargetProperties properties)
		{
			return new RenderTarget(this, target.bitmap, properties);
		}

		public RenderTarget CreateGraphicsSurfaceRenderTarget(Graphics.Surface surface, RenderTargetProperties properties)
		{
			return new RenderTarget(this, surface.bitmap, properties);
		}

		public DrawingStateBlock CreateDrawingStateBlock()
		{
			return new DrawingStateBlock();
		}
	}

	/// <summary>
	/// Draws into a bitmap between BeginDraw and EndDraw.
	/// </summary>
	public class RenderTarget : DirectUnknown
	{
		private readonly D2DFactory factory;
		private readonly SD.Bitmap bitmap;
		private readonly RenderTargetProperties properties;
		private SD.Graphics graphics;

		internal RenderTarget(D2DFactory factory, SD.Bitmap bitmap, RenderTargetProperties properties)
		{
			// Only premultiplied B8G8R8A8 is accepted here, whereas Direct2D also takes other
			// formats and alpha modes, such as ignored alpha.
			if (properties.PixelFormat.Format != Format.B8G8R8A8_UNorm || properties.PixelFormat.AlphaMode != AlphaMode.Premultiplied)
				throw new NotSupportedException("pixel format");
			this.factory = factory;
			this.bitmap = bitmap;
			this.properties = properties;
			this.Transform = Matrix3x2F.Identity;
		}

		public D2DFactory Factory
		{
			get { return this.factory; }
		}

		public Matrix3x2F Transform { get; set; }

		/// <summary>
		/// This is always 96 here, whatever the target was created with, whereas Direct2D reports
		/// the target's own DPI.
		/// </summary>
		public DpiF Dpi
		{
			get { return new DpiF { X = 96f, Y = 96f }; }
		}

		public GdiInteropRenderTarget GdiInteropRenderTarget
		{
			get
			{
				if ((this.properties.Usage & RenderTargetUsages.GdiCompatible) == 0)
					throw new InvalidOperationException("not GDI compatible");
				return new GdiInteropRenderTarget(this.bitmap);
			}
		}

		public void BeginDraw()
		{
			if (this.graphics != null)
				throw new InvalidOperationException("BeginDraw twice");
			lock (this.bitmap)
			{
				this.graphics = SD.Graphics.FromImage(this.bitmap);
				this.graphics.SmoothingMode = SD2.SmoothingMode.AntiAlias;
				this.graphics.PixelOffsetMode = SD2.PixelOffsetMode.Half;
				this.graphics.CompositingQuality = SD2.CompositingQuality.HighQuality;
			}
		}

		public void EndDraw()
		{
			if (this.graphics == null)
				throw new InvalidOperationException("EndDraw without BeginDraw");
			lock (this.bitmap)
				this.graphics.Dispose();
			this.graphics = null;
		}

		public void Flush()
		{
			if (this.graphics != null)
				lock (this.bitmap)
					this.graphics.Flush();
		}

		/// <summary>
		/// Runs a drawing operation with the current transform, under the bitmap's lock.
		/// </summary>
		private void Draw(Action<SD.Graphics> operation)
		{
			if (this.graphics == null)
				throw new InvalidOperationException("drawing outside BeginDraw/EndDraw");
			lock (this.bitmap)
			{
				using (var matrix = this.Transform.ToMatrix())
					this.graphics.Transform = matrix;
				operation(this.graphics);
			}
		}

		/// <summary>
		/// Only the transform is kept here, whereas Direct2D's state block also holds the antialias
		/// modes, tags and text rendering parameters.
		/// </summary>
		public void SaveDrawingState(DrawingStateBlock block)
		{
			block.transform = this.Transform;
		}

		public void RestoreDrawingState(DrawingStateBlock block)
		{
			this.Transform = block.transform;
		}

		public void Clear()
		{
			this.Clear(new ColorF(0, 0, 0, 0));
		}

		public void Clear(ColorF color)
		{
			this.Draw(g => g.Clear(color.ToColor()));
		}

		public void DrawLine(Point2F p0, Point2F p1, Brush brush, float strokeWidth)
		{
			this.Draw(g =>
			{
				using (var pen = new SD.Pen(brush.Color, strokeWidth))
					g.DrawLine(pen, p0.X, p0.Y, p1.X, p1.Y);
			});
		}

		public void DrawRectangle(RectF rect, Brush brush, float strokeWidth)
		{
			var rc = rect.ToRectangleF();
			this.Draw(g =>
			{
				using (var pen = new SD.Pen(brush.Color, strokeWidth))
					g.DrawRectangle(pen, rc.X, rc.Y, rc.Width, rc.Height);
			});
		}

		public void FillRectangle(RectF rect, Brush brush)
		{
			this.Draw(g =>
			{
				using (var b = new SD.SolidBrush(brush.Color))
					g.FillRectangle(b, rect.ToRectangleF());
			});
		}

		public void DrawBitmap(D2DBitmap bitmap, float opacity, BitmapInterpolationMode interpolationMode, RectF destinationRectangle, RectF sourceRectangle)
		{
			var src = sourceRectangle.ToRectangleF();
			src.Offset(bitmap.area.Location);
			var dst = destinationRectangle.ToRectangleF();
			this.Draw(g =>
			{
				g.InterpolationMode = interpolationMode == BitmapInterpolationMode.Linear ?
					SD2.InterpolationMode.Bilinear : SD2.InterpolationMode.NearestNeighbor;
				using (var attributes = new SDI.ImageAttributes())
				{
					attributes.SetColorMatrix(new SDI.ColorMatrix { Matrix33 = opacity });
					attributes.SetWrapMode(SD2.WrapMode.TileFlipXY);
					var points = new[] { dst.Location, new SD.PointF(dst.Right, dst.Top), new SD.PointF(dst.Left, dst.Bottom) };
					lock (bitmap.bitmap)
						g.DrawImage(bitmap.bitmap, points, src, SD.GraphicsUnit.Pixel, attributes);
				}
			});
		}

		/// <summary>
		/// options is ignored here, whereas Direct2D honours Clip and NoSnap.
		/// </summary>
		public void DrawText(string text, DirectWrite.TextFormat textFormat, RectF layoutRect, Brush brush, DrawTextOptions options, MeasuringMode measuringMode)
		{
			this.Draw(g =>
			{
				g.TextRenderingHint = measuringMode == MeasuringMode.GdiClassic ?
					SD.Text.TextRenderingHint.AntiAliasGridFit : SD.Text.TextRenderingHint.AntiAlias;
				var size = DirectWrite.TextFormat.LayoutSize(layoutRect.Right - layoutRect.Left, layoutRect.Bottom - layoutRect.Top);
				using (var b = new SD.SolidBrush(brush.Color))
				lock (DirectWrite.TextFormat.TextLock)
					g.DrawString(text, textFormat.font, b, new SD.RectangleF(new SD.PointF(layoutRect.Left, layoutRect.Top), size), DirectWrite.TextFormat.StringFormat);
			});
		}

		public SolidColorBrush CreateSolidColorBrush(ColorF color)
		{
			return new SolidColorBrush(color);
		}

		public D2DBitmap CreateSharedBitmap(Graphics.Surface surface, BitmapProperties properties)
		{
			return new D2DBitmap(surface.bitmap, new SD.Rectangle(SD.Point.Empty, surface.bitmap.Size), false);
		}

		public D2DBitmap CreateSharedBitmap(ImagingBitmapLock bitmapLock)
		{
			var r = bitmapLock.rectangle;
			return new D2DBitmap(bitmapLock.bitmap, new SD.Rectangle(r.X, r.Y, r.Width, r.Height), false);
		}

		/// <summary>
		/// A copy of premultiplied B8G8R8A8 pixels (pitch bytes a row) as a bitmap of its own.
		/// </summary>
		public D2DBitmap CreateBitmap(SizeU size, IntPtr sourceData, uint pitch, BitmapProperties properties)
		{
			int w = (int)size.Width, h = (int)size.Height;
			var copy = new SD.Bitmap(w, h, SDI.PixelFormat.Format32bppPArgb);
			var data = copy.LockBits(new SD.Rectangle(0, 0, w, h), SDI.ImageLockMode.WriteOnly, SDI.PixelFormat.Format32bppPArgb);
			try
			{
				var row = new byte[w * 4];
				for (int y = 0; y < h; y++)
				{
					System.Runtime.InteropServices.Marshal.Copy(sourceData + y * (int)pitch, row, 0, row.Length);
					System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
				}
			}
			finally
			{
				copy.UnlockBits(data);
			}
			return new D2DBitmap(copy, new SD.Rectangle(0, 0, w, h), true);
		}
	}

	/// <summary>
	/// Hands out a GDI device context for the target's bitmap.
	/// </summary>
	public class GdiInteropRenderTarget : DirectUnknown
	{
		private readonly SD.Bitmap bitmap;
		private IntPtr hdc;

		internal GdiInteropRenderTarget(SD.Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}

		/// <summary>
		/// Nothing here checks that the call comes between BeginDraw and EndDraw, which Direct2D
		/// requires for GetDC.
		/// </summary>
		public IntPtr GetDC(DCInitializeMode mode)
		{
			if (this.hdc != IntPtr.Zero)
				throw new InvalidOperationException("GetDC twice");
			if (mode == DCInitializeMode.Clear)
				lock (this.bitmap)
					using (var g = SD.Graphics.FromImage(this.bitmap))
						g.Clear(SD.Color.Transparent);
			return this.hdc = Ixrodor.Stubs.Win32Api.DeviceContexts.Create(this.bitmap);
		}

		public void ReleaseDC()
		{
			Ixrodor.Stubs.Win32Api.DeviceContexts.Delete(this.hdc);
			this.hdc = IntPtr.Zero;
		}
	}
}
