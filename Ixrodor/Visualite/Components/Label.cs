/*
 * Label keeps its text as lines set by SetText. LayoutSelf copies those lines into laidLines,
 * measures each with the toolkit's MessageFont and sizes the box to the widest line and the line
 * count, plus Padding on every side. Draw works only from that copy. It paints the fill unless it
 * is fully transparent, then draws each line with an edge, placed by TextAlign within the padded
 * width. Every colour's alpha is scaled by Opacity.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Gfx;

namespace Ixrodor.Visualite.Components
{
	/// <summary>
	/// A box of edged text lines on a fill colour, sized to its text at each layout.
	/// </summary>
	public class Label : Visualet
	{
		/// <summary>
		/// Margin between the box edge and the text on each side, so each size gains 8 in all.
		/// </summary>
		private const float Padding = 4.0f;

		private string[] lines = new string[0];
		// The lines and their widths as the last layout measured them; Draw reads these.
		private string[] laidLines = new string[0];
		private float[] widths = new float[0];
		private Color fillColor = Color.Transparent;
		private Color foreColor = Color.White;
		private Color edgeColor = Color.Black;

		public HorizontalAlignment TextAlign { get; set; }

		public void SetText(string text)
		{
			// Null becomes one empty line, and "\r\n" is treated as "\n". Split always yields at
			// least one line, so an empty text still takes one font height.
			lines = (text ?? "").Replace("\r\n", "\n").Split('\n');
		}

		public void SetFillColor(Color color)
		{
			fillColor = color;
		}

		public void SetForeColor(Color color)
		{
			foreColor = color;
		}

		public void SetEdgeColor(Color color)
		{
			edgeColor = color;
		}

		protected override bool LayoutSelf(DrawContext context)
		{
			TextFormat font = context.Device.Toolkit.MessageFont;
			// Draw indexes laidLines and widths together, so both come from the same snapshot; a
			// SetText made after layout shows only at the next layout.
			laidLines = lines;
			widths = Array.ConvertAll(laidLines, line => font.MeasureText(line).Width);
			// The guard covers the empty array a Label starts with before any SetText, where Max
			// would throw.
			float width = widths.Length > 0 ? widths.Max() : 0;
			// Example: widths 40.2 and 57.6 with Height 16 give a size of ceil(57.6)+8 = 66 by
			// 2*16+8 = 40.
			SizeTo((float)Math.Ceiling(width) + Padding * 2, font.Height * laidLines.Length + Padding * 2);
			return base.LayoutSelf(context);
		}

		protected override void Draw(DrawContext context)
		{
			Context g = context.Context;
			Surface surface = context.Surface;
			TextFormat font = context.Device.Toolkit.MessageFont;
			if (fillColor.A != 0) {
				g.Fill(surface.CreateSharedBrush(Faded(fillColor)), ContentBox);
			}
			var fore = surface.CreateSharedBrush(Faded(foreColor));
			var edge = surface.CreateSharedBrush(Faded(edgeColor));
			float y = Padding;
			for (int i = 0; i < laidLines.Length; i++) {
				float free = Width - Padding * 2 - widths[i];
				float x = Padding + (TextAlign == HorizontalAlignment.Center ? free / 2 : TextAlign == HorizontalAlignment.Right ? free : 0);
				g.DrawEdgedText(laidLines[i], font, fore, edge, x, y);
				y += font.Height;
			}
		}

		private Color Faded(Color color)
		{
			// Opacity is clamped to 0..1 and the alpha is truncated, so A 255 at Opacity 0.5
			// becomes 127; the RGB channels stay the same.
			return Color.FromArgb((int)(color.A * Math.Max(0f, Math.Min(1f, Opacity))), color);
		}
	}
}
