/*
 * Splash text that runs for 30 drawn frames: each Draw fills the area, draws centred text with a
 * vertical ease and advances tick, and LayoutSelf stops returning true once tick passes 30.
 */
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Gfx;
using Ixrodor.Visualite;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
  sealed class Logo : Visualet
  {
    static readonly System.Drawing.Font logofont = new System.Drawing.Font("Impact", 42);
    const int TICK_MAX = 30;

    int tick;

    protected override bool LayoutSelf(Visualet mother, long time)
    {
      this.MoveTo(0, 0);
      this.SizeTo(mother.Width, mother.Height);

      return (this.tick <= TICK_MAX);
    }

    protected override void Draw(DrawContext context)
    {
      if (this.tick >= TICK_MAX)
	return;
      var g = context.Context;

      string s = "Nicort（・∀・）";
      var tf = context.Device.CreateTextFormat("Impact", FontWeight.Bold, 42.0f);
      var sz = tf.MeasureText(s);

      float e = ((float)this.tick / TICK_MAX);

      using (var background = context.Surface.CreateBrush(1, 1, 1, 1))
	g.FillRectangle(background, new RectangleF(PointF.Empty, this.Size));

      int hue = 0;
      int sat = 0;
      float xoff = 0;
      float y = 0;

      // The first quarter eases in from 8 pixels above: tick 3 gives e = 0.1, scaled 0.4, inverted
      // 0.6, y = −2.88; the middle half holds, and the last quarter eases down by up to 8 pixels.
      if (e < 0.25)
      {
	e /= 0.25f;
	e = 1f - e;
	y = -8f * (e * e);
      }
      else if (e < 0.75f)
      {
	y = 0;
      }
      else
      {
	e -= 0.75f;
	e /= 0.25f;
	e *= e;
	y = (int)(8f * e);
      }

      // Hue and saturation of zero give a gray.
      var color = HsiColor.FromAhsi(hue, sat, 32).ToRgbColor();
      using (var b = context.Surface.CreateBrush(color))
	g.DrawString(s, tf, b,
	 (this.Width - sz.Width) / 2 + xoff,
	 (this.Height - sz.Height) / 2 + y);

      this.tick++;
    }
  }
}
