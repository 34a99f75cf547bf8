/*
 * Puts a 64x64 handle centred on one corner of the parent; it can be dragged, and it shows a
 * corner image when the cursor comes near.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Gfx;
using Ixrodor.Visualite;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
  sealed class CornerBox : Visualet
  {
    readonly int posx, posy;

    public CornerBox(int posx, int posy)
    {
      // Only each argument's sign matters: negative picks the 0 side and positive the X1/Y1 side,
      // so zero has no meaning and is rejected.
      if (posx == 0 || posy == 0)
	throw new ArgumentException();
      this.posx = posx;
      this.posy = posy;
    }

    protected override void DisposeSelf()
    {
      this.BindSurface(null, null, null);
      base.DisposeSelf();
    }

    protected override InteractionVariation GetInteractionTypeAt(float x, float y)
    {
      float dx = Math.Abs(x - this.Width / 2.0f);
      float dy = Math.Abs(y - this.Height / 2.0f);
      // The movable area is a diamond of radius 32 around the centre, so the box's outer corners
      // fall through to the default.
      if (dx + dy <= CORNER_SIZE)
	return InteractionVariation.Movable;
      return base.GetInteractionTypeAt(x, y);
    }

    static readonly Bitmap CORNER_IMAGE =
      Properties.Resources.OverlayCorner;

    Texture texCorner;

    protected override void BindSurface(Device device, Canvas canvas, Surface surface)
    {
      Utility.DisposeIfNotNull(this.texCorner);
      this.texCorner = null;

      base.BindSurface(device, canvas, surface);

      if (surface != null)
      {
	this.texCorner = surface.CreateTexture(CORNER_IMAGE);
      }
    }

    const int CORNER_SIZE = 32;

    protected override bool LayoutSelf(Visualet mother, long time)
    {
      this.SizeTo(CORNER_SIZE * 2, CORNER_SIZE * 2);

      float x0 = this.posx < 0 ? 0.0f : mother.X1;
      float y0 = this.posy < 0 ? 0.0f : mother.Y1;
      x0 -= CORNER_SIZE;
      y0 -= CORNER_SIZE;

      this.MoveTo(x0, y0);
      return true;
    }

    bool IsCursorAround(System.Drawing.PointF pos)
    {
      float dx = pos.X - this.Width / 2.0f;
      float dy = pos.Y - this.Height / 2.0f;
      // Compares squared distances, so the image shows within 64 pixels of the centre (64·64 =
      // 4096).
      return (dx * dx + dy * dy) < (CORNER_SIZE * 2 * CORNER_SIZE * 2);
    }

    protected override void Draw(Context g, System.Drawing.PointF cursorpos, long time)
    {
      if (Program.Preferences.OverlayWindow.TransparentMouse)
	return;
      if (!this.IsCursorAround(cursorpos))
	return;
      // Draws the whole 64x64 texture at the box origin.
      var r1 = new Rectangle(0, 0, 64, 64);
      var r2 = new Rectangle(0, 0, 64, 64);
      g.DrawTexture(this.texCorner, r1, r2, 1.0f);
    }
  }
}
