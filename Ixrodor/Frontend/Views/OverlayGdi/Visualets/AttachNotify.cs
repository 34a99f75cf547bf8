/*
 * Shows an animated 32x32 icon at the middle of one edge of the parent for two seconds after
 * construction. LayoutSelf places it and bobs it toward the chosen edge, and Draw rotates it about
 * its centre to suit that edge.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Nicort.Win32;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
  sealed class AttachNotify : Visualet
  {
    readonly AnchorStyles anchor;
    readonly long t1;

    public AttachNotify(AnchorStyles anchor)
    {
      this.anchor = anchor;
      // Deadline two seconds of performance-counter time ahead; LayoutSelf returns false once the
      // layout time reaches it.
      this.t1 = Kernel32.QueryPerformanceCounter() + Kernel32.PerformanceFrequency * 2;
    }

    const int SIZE = 32;
    readonly Bitmap ICON_ATTACH = Properties.Resources.Wireless;
    Texture iconAttach;

    protected override void DisposeSelf()
    {
      this.BindSurface(null, null, null);
      base.DisposeSelf();
    }

    protected override void BindSurface(Device device, Canvas canvas, Surface surface)
    {
      Utility.DisposeIfNotNull(this.iconAttach);
      this.iconAttach = null;

      if (surface != null)
      {
	this.iconAttach = surface.CreateTexture(ICON_ATTACH);
      }
    }

    protected override bool LayoutSelf(Visualet mother, long time)
    {
      double dt = (double)time / Kernel32.PerformanceFrequency;
      double msc = Math.Cos(2 * dt * Math.PI);
      // Offset of 3 to 11 pixels: cos(2π·dt) repeats each second and the absolute value halves
      // that, so dt = 0 gives 11 and dt = 0.25 gives 3.
      int h = 3 + Math.Abs((int)(8 * msc));

      float w = mother.Width;
      float h2 = mother.Height;
      switch (this.anchor)
      {
      case AnchorStyles.Left:
	// Centres the 32-pixel icon on the edge by subtracting 16, then pushes it inward by the bob
	// offset.
	this.MoveTo(0, h2 / 2.0f - 16);
	this.MoveBy(h, 0.0f);
	break;

      case AnchorStyles.Right:
	this.MoveTo(w - SIZE, h2 / 2.0f - 16);
	this.MoveBy(-h, 0.0f);
	break;

      case AnchorStyles.Top:
	this.MoveTo(w / 2.0f - 16, 0);
	this.MoveBy(0.0f, h);
	break;

      case AnchorStyles.Bottom:
	this.MoveTo(w / 2.0f - 16, h2 - SIZE);
	this.MoveBy(0.0f, -h);
	break;

      default:
	// Combined or other anchor values get no position and return false.
	return false;
      }

      this.SizeTo(SIZE, SIZE);

      return (time < this.t1);
    }

    protected override void Draw(Context g, System.Drawing.PointF cursorpos, long time)
    {
      g.BeginTransform();
      // Rotation happens about the icon centre at (16, 16); Bottom keeps the image as drawn, the
      // other edges turn it.
      g.TranslateTransform(16.0f, 16.0f);
      switch (this.anchor)
      {
      case AnchorStyles.Left:
	g.RotateTransform(90.0f);
	break;
      case AnchorStyles.Right:
	g.RotateTransform(-90.0f);
	break;
      case AnchorStyles.Top:
	g.RotateTransform(180.0f);
	break;
      case AnchorStyles.Bottom:
	break;
      }
      g.TranslateTransform(-16.0f, -16.0f);

      g.DrawImage(this.iconAttach, 0, 0, this.Width, this.Height);

      g.EndTransform();
    }
  }
}
