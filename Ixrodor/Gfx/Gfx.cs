using System;
using System.Collections.Generic;
using System.Drawing;

namespace Ixrodor.Gfx
{
	/// <summary>
	/// 描画デバイスの基底クラスです。キャンバスとテキストフォーマットを作成します。
	/// </summary>
	public abstract class Device : DisposableImpl
	{
		private DeviceToolkit toolkit;

		/// <summary>
		/// デバイス共有の道具 (既定のフォントなど) を取得します。
		/// </summary>
		public DeviceToolkit Toolkit
		{
			// Locking makes the toolkit, and so the device's MessageFont, be created at most once.
			get { lock (this) return this.toolkit ?? (this.toolkit = new DeviceToolkit(this)); }
		}

		public Canvas CreateCanvas(int width, int height)
		{
			// By default the canvas is not made GDI compatible.
			return this.CreateCanvas(width, height, false);
		}

		public abstract Canvas CreateCanvas(int width, int height, bool gdiCompatible);

		public abstract TextFormat CreateTextFormat(string familyName, FontWeight weight, float sizeInPoints);

		public virtual void Flush()
		{
		}

		protected override void DisposeImpl()
		{
			// The toolkit exists only if Toolkit was read at least once.
			Utility.DisposeIfNotNull(this.toolkit);
		}
	}

	/// <summary>
	/// デバイスに一つずつある既定のテキストフォーマットです。
	/// </summary>
	public sealed class DeviceToolkit : DisposableImpl
	{
		public readonly TextFormat MessageFont;

		internal DeviceToolkit(Device device)
		{
			// The font is made as soon as the toolkit is built, so the first Toolkit read calls
			// CreateTextFormat.
			this.MessageFont = device.CreateTextFormat("ＭＳ Ｐゴシック", FontWeight.Bold, 12.0f);
		}

		protected override void DisposeImpl()
		{
			this.MessageFont.Dispose();
		}
	}

	/// <summary>
	/// ピクセルの入れ物 (ビットマップ) です。
	/// </summary>
	public abstract class Canvas : DisposableImpl
	{
		internal abstract object NativeObject { get; }

		public abstract int Width { get; }

		public abstract int Height { get; }

		public Size Size
		{
			get { return new Size(this.Width, this.Height); }
		}

		public Surface CreateSurface()
		{
			return this.CreateSurface(false);
		}

		public abstract Surface CreateSurface(bool gdiCompatible);

		public abstract IntPtr GetDC();

		public abstract void ReleaseDC();
	}

	/// <summary>
	/// キャンバスに結び付いた描画先です。ブラシやテクスチャはここで作ります。
	/// </summary>
	public abstract class Surface : DisposableImpl
	{
		private readonly Canvas canvas;
		private readonly Dictionary<Color, Brush> sharedBrushes = new Dictionary<Color, Brush>();
		private SurfaceToolkit toolkit;

		protected Surface(Canvas canvas)
		{
			this.canvas = canvas;
		}

		public Canvas Canvas
		{
			get { return this.canvas; }
		}

		/// <summary>
		/// よく使うブラシを取得します (サーフェイスが破棄まで保持)。
		/// </summary>
		public SurfaceToolkit Toolkit
		{
			// This is not locked. A racing call may build a second toolkit, but both get the same
			// brushes from the shared dictionary. The toolkit needs no disposal because its
			// brushes belong to the dictionary.
			get { return this.toolkit ?? (this.toolkit = new SurfaceToolkit(this)); }
		}

		public abstract Context BeginDraw();

		public abstract Pen CreatePen(float a, float r, float g, float b, float width);

		public Pen CreatePen(Color color, float width)
		{
			// 0–255 components are scaled to 0–1, e.g. A = 96 gives about 0.376.
			return this.CreatePen(color.A / 255f, color.R / 255f, color.G / 255f, color.B / 255f, width);
		}

		public abstract Brush CreateBrush(float a, float r, float g, float b);

		public Brush CreateBrush(Color color)
		{
			return this.CreateBrush(color.A / 255f, color.R / 255f, color.G / 255f, color.B / 255f);
		}

		/// <summary>
		/// 色ごとに一つ作られ、サーフェイスと共に破棄されるブラシを取得します。呼び出し側は破棄しません。
		/// </summary>
		public Brush CreateSharedBrush(Color color)
		{
			lock (this.sharedBrushes)
			{
				Brush brush;
				// Keys use Color equality, which also compares a color's name and state, so
				// Color.Black and an unnamed color with the same ARGB get separate brushes.
				if (!this.sharedBrushes.TryGetValue(color, out brush))
					this.sharedBrushes.Add(color, brush = this.CreateBrush(color));
				return brush;
			}
		}

		public abstract Texture CreateTexture(Canvas original);

		public abstract Texture CreateTexture(Bitmap original);

		protected override void DisposeImpl()
		{
			lock (this.sharedBrushes)
			{
				foreach (var brush in this.sharedBrushes.Values)
					brush.Dispose();
				// Clearing after disposing means a later CreateSharedBrush builds a new brush
				// instead of returning a disposed one.
				this.sharedBrushes.Clear();
			}
		}
	}

	/// <summary>
	/// サーフェイスの共有ブラシのうち、よく使う色のものです。
	/// </summary>
	public sealed class SurfaceToolkit
	{
		public readonly Brush BlackBrush;
		public readonly Brush WhiteBrush;
		public readonly Brush DGrayBrush;
		public readonly Brush BlueBrush;
		public readonly Brush RedBrush;

		internal SurfaceToolkit(Surface surface)
		{
			this.BlackBrush = surface.CreateSharedBrush(Color.Black);
			this.WhiteBrush = surface.CreateSharedBrush(Color.White);
			this.DGrayBrush = surface.CreateSharedBrush(Color.DimGray);
			// Alpha 96 of 255 gives about 38% opacity for overlays.
			this.BlueBrush = surface.CreateSharedBrush(Color.FromArgb(96, Color.Blue));
			this.RedBrush = surface.CreateSharedBrush(Color.FromArgb(96, Color.Red));
		}
	}

	/// <summary>
	/// 一回の描画です。Dispose で描画を終えます。座標には原点 (origin) が加えられます。
	/// </summary>
	public abstract class Context : DisposableImpl
	{
		protected PointF origin;

		/// <summary>
		/// 以降の描画座標に加えられる原点を取得または設定します。
		/// </summary>
		public PointF Origin
		{
			get { return this.origin; }
			set { this.origin = value; }
		}

		/// <summary>
		/// アスキーアート向けに GDI と同じ文字送りで描くかどうかです。
		/// </summary>
		public bool AsciiArtCompatible { get; set; }

		public abstract void BeginTransform();

		public abstract void EndTransform();

		public abstract void ResetTransform();

		public abstract void TranslateTransform(float dx, float dy);

		public abstract void ScaleTransform(float sx, float sy);

		public abstract void RotateTransform(float angle);

		public abstract void Clear();

		public abstract void Clear(float a, float r, float g, float b);

		protected abstract void DrawLineImpl(Pen pen, PointF p0, PointF p1);

		protected abstract void DrawRectangleImpl(Pen pen, RectangleF rectangle);

		protected abstract void FillRectangleImpl(Brush brush, RectangleF rectangle);

		protected abstract void DrawTextureImpl(Texture bitmap, RectangleF src, RectangleF dst, float alpha);

		protected abstract void DrawTextImpl(string text, TextFormat format, RectangleF layout, Brush brush);

		private RectangleF Offset(RectangleF rc)
		{
			// RectangleF is a struct, so only this copy moves. The caller's rectangle keeps its
			// coordinates.
			rc.Offset(this.origin);
			return rc;
		}

		public void DrawLine(Pen pen, PointF p0, PointF p1)
		{
			this.DrawLineImpl(pen, new PointF(p0.X + origin.X, p0.Y + origin.Y), new PointF(p1.X + origin.X, p1.Y + origin.Y));
		}

		public void DrawRectangle(Pen pen, RectangleF rectangle)
		{
			this.DrawRectangleImpl(pen, this.Offset(rectangle));
		}

		public void FillRectangle(Brush brush, RectangleF rectangle)
		{
			this.FillRectangleImpl(brush, this.Offset(rectangle));
		}

		public void Fill(Brush brush, RectangleF rectangle)
		{
			this.FillRectangle(brush, rectangle);
		}

		public void DrawTexture(Texture bitmap, RectangleF src, RectangleF dst, float alpha)
		{
			this.DrawTextureImpl(bitmap, src, this.Offset(dst), alpha);
		}

		public void DrawImage(Texture bitmap, float x, float y, float width, float height)
		{
			// The whole texture is stretched to the given width and height.
			this.DrawTexture(bitmap, new RectangleF(0, 0, bitmap.Width, bitmap.Height), new RectangleF(x, y, width, height), 1.0f);
		}

		/// <summary>
		/// GDI+ の DrawImage と同じ形の呼び出しです。unit は常に Pixel として扱われます。
		/// </summary>
		public void DrawImage(Texture bitmap, RectangleF dst, float srcX, float srcY, float srcWidth, float srcHeight, GraphicsUnit unit, float alpha = 1.0f)
		{
			// The unit is ignored, and the source rectangle is read in texture pixels.
			this.DrawTexture(bitmap, new RectangleF(srcX, srcY, srcWidth, srcHeight), dst, alpha);
		}

		/// <summary>
		/// テクスチャの左上から dst の大きさだけを等倍で描きます。
		/// </summary>
		public void DrawImageUnscaled(Texture bitmap, RectangleF dst)
		{
			// The source size equals the destination size, so nothing is scaled. A destination
			// larger than the texture reaches past its edge.
			this.DrawTexture(bitmap, new RectangleF(0, 0, dst.Width, dst.Height), dst, 1.0f);
		}

		public void DrawString(string text, TextFormat format, Brush brush, float x, float y)
		{
			// Infinite layout bounds mean no wrapping or clipping. Adding the origin moves only X
			// and Y, and the size stays infinite.
			this.DrawTextImpl(text, format, this.Offset(new RectangleF(x, y, float.PositiveInfinity, float.PositiveInfinity)), brush);
		}

		/// <summary>
		/// 縁取り文字を描きます。縁は delta だけずらした 8 方向の写しです。
		/// </summary>
		public void DrawEdgedText(string text, TextFormat format, Brush fore, Brush edge, float x, float y, float delta = 1.0f)
		{
			// The eight edge copies are drawn before the foreground so the main text lies on top.
			// Each edge copy is moved by -delta, 0 or +delta on each axis, skipping (0, 0). This
			// makes nine DrawString calls per text.
			for (int dy = -1; dy <= 1; dy++)
				for (int dx = -1; dx <= 1; dx++)
					if (dx != 0 || dy != 0)
						this.DrawString(text, format, edge, x + dx * delta, y + dy * delta);
			this.DrawString(text, format, fore, x, y);
		}
	}

	/// <summary>
	/// 書体・太さ・大きさの組です。
	/// </summary>
	public abstract class TextFormat : DisposableImpl
	{
		internal abstract object NativeObject { get; }

		public abstract string FamilyName { get; }

		public abstract float SizeInPoints { get; }

		/// <summary>
		/// 行の高さ (ピクセル) です。
		/// </summary>
		public abstract float Height { get; }

		public abstract FontWeight Weight { get; }

		public abstract SizeF MeasureText(string text, float maxWidth, float maxHeight);

		public SizeF MeasureText(string text)
		{
			return this.MeasureText(text, float.PositiveInfinity, float.PositiveInfinity);
		}
	}

	/// <summary>
	/// サーフェイスに描くための画像です。
	/// </summary>
	public abstract class Texture : DisposableImpl
	{
		internal abstract object NativeObject { get; }

		public abstract int Width { get; }

		public abstract int Height { get; }
	}

	/// <summary>
	/// 塗りつぶしの色です。
	/// </summary>
	public abstract class Brush : DisposableImpl
	{
		internal abstract object NativeObject { get; }
	}

	/// <summary>
	/// 線の色と太さです。
	/// </summary>
	public abstract class Pen : DisposableImpl
	{
		internal abstract object NativeObject { get; }

		public abstract float Width { get; }
	}
}
