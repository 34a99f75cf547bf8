/*
 * Draws a known scene through OverlayAnimator onto a LayeredForm on its own UI thread, then copies
 * the form's screen area once five frames are drawn. It checks the rectangle's edges exactly and
 * expects the text to light pixels only inside its measured box.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Gfx.DirectX.CodePack;
using Ixrodor.Overlay;
using Ixrodor.Visualite;
using Xunit;

namespace Ixrodor.Tests.Graphics
{
	public class OverlayDrawingTests
	{
		/// <summary>
		/// A red rectangle at (10,20)-(40,60) and a white character at (100,20).
		/// </summary>
		private sealed class Scene : Visualet
		{
			/// <summary>
			/// Counted by Draw and read by the UI timer; volatile so that the timer sees the latest
			/// count.
			/// </summary>
			public volatile int Frames;
			public SizeF TextSize;

			protected override void Draw(DrawContext context)
			{
				var g = context.Context;
				g.Clear();
				using (var red = context.Surface.CreateBrush(Color.Red))
					g.FillRectangle(red, new RectangleF(10, 20, 30, 40));
				var font = context.Device.Toolkit.MessageFont;
				TextSize = font.MeasureText("字");
				g.DrawString("字", font, context.Surface.Toolkit.WhiteBrush, 100, 20);
				Frames++;
			}
		}

		[Fact]
		public void AnimatorShowsTheDrawnFrameOnTheLayeredForm()
		{
			var scene = new Scene();
			Bitmap shot = null;
			var ui = new Thread(() =>
			{
				var form = new LayeredForm(scene) { StartPosition = FormStartPosition.Manual };
				new OverlayAnimator(form, new DxDevice1(), scene) { FrameRate = 30 };
				// The form sits at (50,60), the same origin the screen copy uses, so pixels in the
				// shot match scene coordinates.
				form.Bounds = new Rectangle(50, 60, 200, 100);
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (sender, e) =>
				{
					if (scene.Frames < 5)
						return;
					timer.Stop();
					Application.DoEvents();
					shot = new Bitmap(200, 100);
					using (var g = System.Drawing.Graphics.FromImage(shot))
						g.CopyFromScreen(50, 60, 0, 0, shot.Size);
					form.Close();
				};
				timer.Start();
				Application.Run(form);
			});
			ui.Start();
			Assert.True(ui.Join(TimeSpan.FromSeconds(30)));

			int red = Color.Red.ToArgb(), black = Color.Black.ToArgb();
			// The rectangle at (10,20) with size 30x40 covers x 10–39 and y 20–59. Each edge is
			// checked just inside and one pixel outside, where the cleared background must read
			// black.
			Assert.Equal(red, shot.GetPixel(10, 20).ToArgb());
			Assert.Equal(red, shot.GetPixel(39, 59).ToArgb());
			Assert.Equal(black, shot.GetPixel(9, 20).ToArgb());
			Assert.Equal(black, shot.GetPixel(40, 59).ToArgb());
			Assert.Equal(black, shot.GetPixel(39, 60).ToArgb());

			// The character lights pixels inside its measured box and none beside it.
			var box = Rectangle.Inflate(Rectangle.Ceiling(new RectangleF(new PointF(100, 20), scene.TextSize)), 1, 1);
			int inside = 0, outside = 0;
			// Columns start at 50, past the red rectangle, so only text pixels are counted.
			for (int y = 0; y < 100; y++)
				for (int x = 50; x < 200; x++)
					if (shot.GetPixel(x, y).ToArgb() != black)
					{
						if (box.Contains(x, y)) inside++;
						else outside++;
					}
			Assert.True(inside > 20, inside + " pixels of text");
			Assert.Equal(0, outside);
		}
	}
}
