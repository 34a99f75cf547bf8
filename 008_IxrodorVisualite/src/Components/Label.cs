using System;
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
		private const float Padding = 4.0f;

		private string[] lines = new string[0];
		private Color fillColor = Color.Transparent;
		private Color foreColor = Color.White;
		private Color edgeColor = Color.Black;

		public HorizontalAlignment TextAlign { get; set; }

		public void SetText(string text)
		{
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
			float width = 0;
			foreach (string line in lines) {
				width = Math.Max(width, font.MeasureText(line).Width);
			}
			SizeTo((float)Math.Ceiling(width) + Padding * 2, font.Height * lines.Length + Padding * 2);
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
			foreach (string line in lines) {
				float free = Width - Padding * 2 - font.MeasureText(line).Width;
				float x = Padding + (TextAlign == HorizontalAlignment.Center ? free / 2 : TextAlign == HorizontalAlignment.Right ? free : 0);
				g.DrawEdgedText(line, font, fore, edge, x, y);
				y += font.Height;
			}
		}

		private Color Faded(Color color)
		{
			return Color.FromArgb((int)(color.A * Math.Max(0f, Math.Min(1f, Opacity))), color);
		}
	}
}
