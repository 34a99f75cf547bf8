/*
 * Holds a message's text with a canvas sized to that text, turns the canvas into a texture
 * whenever a drawing surface is bound, and leaves per-frame drawing to subclasses. Static helpers
 * measure text with an outline margin, either through TextFormat or through GDI+ Graphics, and
 * render text with an optional outline. Redraw repaints the canvas with the text. Condence hands
 * the text to a MeCabProxy and returns false if it throws.
 */
using System;
using System.Drawing;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Brush = Ixrodor.Gfx.Brush;


namespace Ixrodor
{
	namespace Frontend
	{
		namespace LiveDesigners {

			internal abstract class LiveMessage: Visualet {

				protected readonly Canvas Image;
				protected readonly Size ImageSize;
				public readonly long CreationTime;
				protected Texture Texture;

				public readonly String Text;

				public abstract void Draw(Context g, long time);
				private static float getShadowOffset(TextFormat font)
				{
					// The offset is FontEdgeOffset percent of the point size, so a 20pt font with
					// an offset of 10 gives 2.
					return font.SizeInPoints * Program.Preferences.OverlayWindow.FontEdgeOffset / 100f;
				}
				public static Size MeasureSize(String s, TextFormat font)
				{
					return MeasureSize(s, font, getShadowOffset(font));
				}
				public static Size MeasureSize(String s, TextFormat font, float delta)
				{
					var r = font.MeasureText(s, float.PositiveInfinity, float.PositiveInfinity);
					// The offset is rounded up and added on both sides (d << 1 is 2d), so a delta
					// of 1.5 gives d = 2 and adds 4 pixels to width and height.
					var d = (int)Math.Ceiling(delta);
					return new Size(
						(int)Math.Ceiling(r.Width + (d << 1)),
						(int)Math.Ceiling(r.Height + (d << 1)));
				}
				private static float getShadowOffset(System.Drawing.Font font)
				{
					return font.SizeInPoints * Program.Preferences.OverlayWindow.FontEdgeOffset / 100f;
				}
				public static Size MeasureSize(string s, System.Drawing.Graphics g, System.Drawing.Font font)
				{
					return MeasureSize(s, g, font, getShadowOffset(font));
				}
				public static Size MeasureSize(string s, System.Drawing.Graphics g, System.Drawing.Font font, float delta)
				{
					// The overlay's rendering preferences are applied to g before measuring and
					// stay set on it afterwards.
					g.TextRenderingHint = Program.Preferences.OverlayWindow.TextRenderingHint;
					g.SmoothingMode = Program.Preferences.OverlayWindow.RenderingSmoothingMode;
					g.PixelOffsetMode = Program.Preferences.OverlayWindow.RenderingPixelOffsetMode;
					var r = g.MeasureString(s, font);
					var d = (int)Math.Ceiling(delta);
					return new System.Drawing.Size(
						(int)Math.Ceiling(r.Width + (d << 1)),
						(int)Math.Ceiling(r.Height + (d << 1)));
				}

				public static bool Condence(String text, DynamicCanvas canvas)
				{
					try {
						
						// The proxy is disposed once Condense returns, and any exception is logged
						// and turned into false.
						using (var p =  new MeCabProxy())
						{
							return p.Condense(text, canvas);
						}
						
					}
					catch (AccessViolationException ex) {
						Console.WriteLine("MeCab Failed: " + ex.ToString());
					}
					catch (Exception ex) {
						Console.WriteLine("MeCab Failed: " + ex.ToString());
					}
					return false;
				}

				public LiveMessage(String msg, Canvas surface)
				{
					Text = msg;
					Image = surface;
					ImageSize = surface.Size;
					SizeTo(ImageSize);
					CreationTime = Win32.Kernel32.PerformanceCounter;
				}

				protected override void DisposeSelf()
				{
					// Binding null disposes the texture first, so no texture is left built from an
					// Image that has already been disposed.
					BindSurface(null, null, null);
					Image.Dispose();
					base.DisposeSelf();
				}

				protected override void BindSurface(Device device, Canvas canvas, Surface surface)
				{
					// The old texture is disposed on every bind, so a null surface leaves Texture
					// null.
					Utility.DisposeIfNotNull(Texture);
					Texture = null;
					if (surface != null) {
						Texture = surface.CreateTexture(Image);
					}
				}

				public void Redraw(TextFormat font, Color foreColor, Color edgeColor)
				{
					var delta = getShadowOffset(font);
					using (var surface_nv = Image.CreateSurface()) {
						using (var g = surface_nv.BeginDraw()) {
							g.Clear();
							RenderText(Text, g, font, surface_nv.CreateSharedBrushes(foreColor), surface_nv.CreateSharedBrushes(edgeColor), delta);
						}
					}
				}

				public static void RenderText(string s, Context g, TextFormat font, Brush brush, Brush edge, float delta)
				{
					// Text starts inside the margin MeasureSize reserves, plus half a pixel: a
					// delta of 1.5 gives x = 2.5.
					var x = 0.5f + (int)Math.Ceiling(delta);
					if (Program.Preferences.OverlayWindow.FontEdged) {
						g.DrawString(s, font, edge, x, x - delta);
						g.DrawString(s, font, edge, x, x + delta);
						g.DrawString(s, font, edge, x - delta, x);
						g.DrawString(s, font, edge, x + delta, x);
						// Diagonal copies move delta·√0.5 on each axis, so all eight edge copies
						// are delta from the centre, and the fill is drawn last over them.
						var d = delta * (float)Math.Sqrt(0.5);
						g.DrawString(s, font, edge, x - d, x - d);
						g.DrawString(s, font, edge, x - d, x + d);
						g.DrawString(s, font, edge, x + d, x - d);
						g.DrawString(s, font, edge, x + d, x + d);
					}
					g.DrawString(s, font, brush, x, x);
				}
			}
		}
	}
}
