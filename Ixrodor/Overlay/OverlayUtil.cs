/*
 * Rounds integers and sizes up to a multiple of an alignment, and declares delegates for overlay
 * events and callbacks.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Ixrodor.Overlay {
//
// OverlayUtil
//
public static class OverlayUtil {

      /// <summary>
      /// For example, 100 with align 64 gives 163 / 64 = 2, so 128. The align value must be
      /// non-zero.
      /// </summary>
      public static int Ceiling(int value, int align)
      {
          return ((value + align - 1) / align) * align;
      }

      public static Size Ceiling(Size sz, int align)
      {
          return new Size(Ceiling(sz.Width, align), Ceiling(sz.Height, align));
      }
}

// Delegates
public delegate void  PointValueChangedHandler(System.Drawing.Point location);
public delegate void  SizeValueChangedHandler(Size size);
public delegate void  IntValueChangedHandler(int value);

public delegate void  CallbackHandler(OverlayAnimator controller, Ixrodor.Gfx.Device device);

public delegate void  WindowAttachHandler(OverlayTracker tracker);
public delegate int   HitTestHandler(int x, int y);
public delegate bool  WndMsgHandler(System.Windows.Forms.Form form, ref System.Windows.Forms.Message msg);

} // namespace Ixrodor.Overlay
