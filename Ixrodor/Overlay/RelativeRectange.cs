/*
 * Maps fractional edge insets onto a rectangle; e.g. rc (100,100,200x100) with L 0.1, R 0.2, T 0,
 * B 0.5 gives (120,100,140x50).
 */
namespace Ixrodor.Overlay {
  using System.Drawing;
  using Ixrodor.Gfx;

  public struct RelativeRectange {
    public double L, T, R, B;

    public Rectangle GetAbsoluteRect(Rectangle rc) {
      double x = rc.Left + rc.Width * L;
      double X = rc.Right - rc.Width * R;
      double y = rc.Top + rc.Height * T;
      double Y = rc.Bottom - rc.Height * B;
      return new Rectangle((int)x, (int)y, (int)(X - x), (int)(Y - y));
    }
  }
}
