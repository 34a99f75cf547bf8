/*
 * Pushes a drawn Surface to a layered window in two steps that must run in order on the same
 * instance. UpdateOverlayPrep stores the surface and opens a drawing context, and for a non-zero
 * window handle it also takes the canvas device context. UpdateOverlayExec then hands that device
 * context to UpdateLayeredWindow, releases it and disposes the drawing context. A zero handle
 * makes Prep dispose the context at once, so Exec does nothing and returns false.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Ixrodor.Gfx;
using Ixrodor.Win32;
using Gdi32 = Ixrodor.Win32.Gdi32;

namespace Ixrodor.Overlay {
  using Ixrodor.Visualite;

  public sealed class OverlayContext : DisposableImpl {
    private static BlendFunction AlphaBlendFunction = new BlendFunction {
      BlendOp = 0 /*AC_SRC_OVER*/,
      BlendFlags = 0,
      SourceConstantAlpha = 255,
      AlphaFormat = 0x01 /*AC_SRC_ALPHA*/,
    };

    private readonly IntPtr dcScreen;
    private readonly IntPtr dcMemory;
    private Surface surface;
    private Context context;

    private IntPtr wndhandle;
    private IntPtr devcontext;

    public OverlayContext() {
      this.dcScreen = User32.GetDC(IntPtr.Zero);
      this.dcMemory = Gdi32.CreateCompatibleDC(dcScreen);
    }

    protected override void DisposeImpl() {
      Gdi32.DeleteDC(dcMemory);
      User32.ReleaseDC(IntPtr.Zero, dcScreen);
    }

    public bool UpdateOverlayPrep(IntPtr hwnd, Surface surface) {
      this.surface = surface;
      this.context = this.surface.BeginDraw();
      this.wndhandle = hwnd;

      if (this.wndhandle == IntPtr.Zero) {
        this.context.Dispose();
        this.context = null;
        this.devcontext = IntPtr.Zero;
      }
      else {
        this.devcontext = this.surface.Canvas.GetDC();
      }
      return true;
    }

    public bool UpdateOverlayExec(Rectangle wndBounds) {
      bool sent = false;

      //Set Windows Alpha Blend Data
      if (wndhandle != IntPtr.Zero) {
        var srcpoint = Win32.Point.Zero;
        var wndsize = new Win32.Size(wndBounds.Size);

        // A null destination DC and point leave the window where it is, so only its size comes
        // from wndBounds; the pixels are read from the canvas DC starting at its origin and
        // blended per pixel by their alpha.
        bool result = User32.UpdateLayeredWindow(
                              /* IntPtr hwnd*/ wndhandle,
                      /* IntPtr hdcDst*/ IntPtr.Zero, //hDC,
                      /* Point* pptDst*/ IntPtr.Zero, //ref pt,
                      /* Size* psize  */ ref wndsize,
                      /* IntPtr hSrc  */ this.devcontext,      //memDC
                      /* Point  pprSrc*/ ref srcpoint,
                      /* Int32  cr    */ 0,            //no sense without ULW_COLORKEY
                      /* BlendFunc* pb*/ ref AlphaBlendFunction,
                      /* Int32 dwFlags*/ (int)UpdateLayeredWindowFlags.UseAlpha);
        if (!result) {
          Console.WriteLine("ULW failed");
        }
        // The returned value is true when UpdateLayeredWindow reported failure and false when it
        // succeeded or was not called.
        sent |= !result;
        this.surface.Canvas.ReleaseDC();
      }

      if (this.context != null)
        this.context.Dispose();
      return sent;
    }
  }
}
