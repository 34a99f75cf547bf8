/*
 * Defines the contract for turning text into pixels: create a font and a canvas, draw text onto
 * the canvas, then copy the canvas into a GDI+ Bitmap. Fonts and canvases travel as plain objects,
 * so each toolkit casts them back to its own types.
 */
using System;
using Nicort.Data;
using System.Drawing;
using Ixrodor.Frontend.Configuration;

namespace Ixrodor.Frontend.LiveDesigners
{
	public abstract class FontToolkit
	{
		public abstract object CreateFont(FontSettings fontdesc);
		public abstract object CreateCanvas(int width, int height);
		public abstract void DrawText(object canvas, object font, string text);
		public abstract void BitBlt(object canvas, Bitmap surface);
	}

	class GdiFontToolkit : FontToolkit
	{
		public override object CreateFont(FontSettings fontdesc)
		{
			throw new NotImplementedException();
		}
		public override object CreateCanvas(int width, int height)
		{
			throw new NotImplementedException();
		}
		public override void DrawText(object canvas, object font, string text)
		{
			throw new NotImplementedException();
		}
		public override void BitBlt(object canvas, Bitmap surface)
		{
			throw new NotImplementedException();
		}
	}
}
