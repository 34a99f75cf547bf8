// Stand-in for the Windows API Code Pack's DirectWrite (Microsoft.WindowsAPICodePack.DirectX.
// DirectWrite: text formats and layout metrics), for Mono on Linux where DirectWrite does not exist.
// A text format is a System.Drawing font sized in pixels (DIPs at 96 dpi); text is measured and drawn
// by System.Drawing with the same string format.
using SD = System.Drawing;

namespace Microsoft.WindowsAPICodePack.DirectX.DirectWrite
{
	public enum DWriteFactoryType { Shared = 0, Isolated = 1 }

	public enum FontWeight { Thin = 100, Normal = 400, SemiBold = 600, Bold = 700, ExtraBlack = 950 }

	public enum FontStyle { Normal = 0, Oblique = 1, Italic = 2 }

	public enum FontStretch { Undefined = 0, Condensed = 3, Medium = 5, Normal = 5, Expanded = 7 }

	public enum LineSpacingMethod { Default = 0, Uniform = 1 }

	public enum MeasuringMode { Natural = 0, GdiClassic = 1, GdiNatural = 2 }

	public struct LineSpacing
	{
		public LineSpacingMethod LineSpacingMethod;
		public float Height;
		public float Baseline;
	}

	public struct TextMetrics
	{
		public float Left, Top, Width, Height;
	}

	public class DWriteFactory : DirectUnknown
	{
		public static DWriteFactory CreateFactory(DWriteFactoryType factoryType)
		{
			return new DWriteFactory();
		}

		public TextFormat CreateTextFormat(string fontFamilyName, float fontSize, FontWeight fontWeight, FontStyle fontStyle, FontStretch fontStretch)
		{
			return new TextFormat(fontFamilyName, fontSize, fontWeight, fontStyle);
		}

		public TextLayout CreateTextLayout(string text, TextFormat textFormat, float maxWidth, float maxHeight)
		{
			return new TextLayout(text, textFormat, maxWidth, maxHeight);
		}
	}

	public class TextFormat : DirectUnknown
	{
		/// <summary>
		/// Shared by measuring and drawing: no extra space around the text, and lines break only at
		/// the layout width.
		/// </summary>
		internal static readonly SD.StringFormat StringFormat = new SD.StringFormat(SD.StringFormat.GenericTypographic)
		{
			FormatFlags = SD.StringFormatFlags.MeasureTrailingSpaces,
		};

		/// <summary>
		/// libgdiplus lays text out with pango, which is not thread-safe (text from two threads at
		/// once corrupts its caches and crashes the process): every text call of the stand-ins takes
		/// this one lock, the type object so the WebBrowser stand-in's assembly shares it.
		/// </summary>
		internal static readonly object TextLock = typeof(SD.StringFormat);

		internal readonly SD.Font font;
		private readonly float size;

		internal TextFormat(string familyName, float size, FontWeight weight, FontStyle style)
		{
			var fontStyle = (weight >= FontWeight.SemiBold ? SD.FontStyle.Bold : SD.FontStyle.Regular)
				| (style != FontStyle.Normal ? SD.FontStyle.Italic : SD.FontStyle.Regular);
			this.font = new SD.Font(familyName, size, fontStyle, SD.GraphicsUnit.Pixel);
			this.size = size;
		}

		public float FontSize
		{
			get { return this.size; }
		}

		public LineSpacing LineSpacing
		{
			get { return new LineSpacing { LineSpacingMethod = LineSpacingMethod.Default }; }
		}

		public override void Dispose()
		{
			this.font.Dispose();
		}

		/// <summary>
		/// The layout size GDI+ takes: an unbounded side is zero there.
		/// </summary>
		internal static SD.SizeF LayoutSize(float width, float height)
		{
			return new SD.SizeF(float.IsInfinity(width) ? 0 : width, float.IsInfinity(height) ? 0 : height);
		}
	}

	public class TextLayout : DirectUnknown
	{
		private static readonly SD.Graphics measuring = SD.Graphics.FromImage(new SD.Bitmap(1, 1));
		private readonly TextMetrics metrics;

		internal TextLayout(string text, TextFormat format, float maxWidth, float maxHeight)
		{
			SD.SizeF size;
			lock (TextFormat.TextLock)
				size = measuring.MeasureString(text, format.font, TextFormat.LayoutSize(maxWidth, maxHeight), TextFormat.StringFormat);
			this.metrics = new TextMetrics { Width = size.Width, Height = size.Height };
		}

		public TextMetrics Metrics
		{
			get { return this.metrics; }
		}
	}
}
