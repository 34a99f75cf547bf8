/*
 * Keeps a form pinned over another window. AttachGroundWindow runs on the form's Shown and
 * ResizeEnd events. It picks the window under the form, records the form's margins inside it as
 * fractions and stores its handle. A background thread, started by the constructor, calls
 * UpdateWindowLocation every 50 ms while attached and every 200 ms otherwise. That method moves
 * the form when the target's rectangle changes and detaches when IsIconicMaybe reports true or a
 * call throws. With SuperTopMostEnabled set, it re-raises the form whenever other windows overlap
 * it. The UI thread and the worker share these fields without locks.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Ixrodor.Win32;
using User32 = Ixrodor.Win32.User32;
using System.Windows.Forms;

namespace Ixrodor.Overlay {
  public sealed class OverlayTracker : DisposableImpl {
    private readonly Form form;
    private readonly Thread worker;

    public event WindowAttachHandler Attached;
    /// <summary>
    /// Keeps the form above the windows that come over it.
    /// </summary>
    public bool SuperTopMostEnabled = false;
    /// <summary>
    /// Attaches the form to the window beneath it and follows that window.
    /// </summary>
    public bool WindowAttachEnabled = false;

    private RelativeRectange relative;

    private IntPtr wndSelf = IntPtr.Zero;
    private IntPtr wndDesktop = IntPtr.Zero;
    private IntPtr wndAttached = IntPtr.Zero;
    private Rectangle rectAttached = Rectangle.Empty;

    public OverlayTracker(Form form) {
      this.form = form;
      this.worker = new Thread(DoTrackWindow);
      this.form.Shown += Form_Shown;
      this.form.ResizeEnd += Form_ResizeEnd;
      this.worker.Start();
    }

    protected override void DisposeImpl() {
      // Waits at most half a second for the worker, which leaves its loop once it sees Disposed.
      worker.Join(TimeSpan.FromMilliseconds(500));
    }

    public bool NowTracking {
      get { return wndAttached != IntPtr.Zero; }
    }

    private void Form_ResizeEnd(object sender, EventArgs e) {
      AttachGroundWindow();
    }

    private void Form_Shown(object sender, EventArgs e) {
      AttachGroundWindow();
    }

    public void AttachGroundWindow() {
      // The handle is stored even when attaching is disabled, because the topmost path in
      // UpdateWindowLocation needs it.
      wndSelf = form.Handle;
      if (!WindowAttachEnabled)
        return;

      Rectangle rectSelf = form.Bounds;
      IntPtr wndNext = IntPtr.Zero;
      Rectangle rectNext = Rectangle.Empty;
      // EnumWindows walks top-level windows from the top of the Z order down, so this keeps the
      // first visible, titled window other than the form that overlaps it.
      User32.EnumWindows(hwnd => {
        if (hwnd == wndSelf)
          return true;

        if (!User32.IsWindowVisible(hwnd))
          return true;

        if (User32.GetWindowTextLength(hwnd) == 0)
          return true;

        rectNext = User32.GetWindowRect(hwnd);
        if (!rectNext.IntersectsWith(rectSelf))
          return true;

        wndNext = hwnd;
        return false;
      });

      wndAttached = IntPtr.Zero;
      if (wndNext == IntPtr.Zero)
        return;
      // The candidate must fully contain the form, and the desktop window and a window titled
      // Program Manager are never attached to.
      if (!rectNext.Contains(rectSelf))
        return;

      if (wndNext == User32.GetDesktopWindow())
        return;

      if (User32.GetWindowText(wndNext) == "Program Manager")
        return;

      // The first visible child window that also contains the form then replaces the candidate, so
      // the form follows that child instead.
      User32.EnumChildWindows(wndNext, hwnd => {
        if (!User32.IsWindowVisible(hwnd))
          return true;

        Rectangle rectCandidate = User32.GetWindowRect(hwnd);

        if (!rectCandidate.Contains(rectSelf))
          return true;

        wndNext = hwnd;
        rectNext = rectCandidate;
        return false;          
      });

      try {
        int leftMargin = rectSelf.Left - rectNext.Left;
        int rightMargin = rectNext.Right - rectSelf.Right;
        int topMargin = rectSelf.Top - rectNext.Top;
        int bottomMargin = rectNext.Bottom - rectSelf.Bottom;

        var handler = this.Attached; if (handler != null) handler(this);

        this.wndAttached = wndNext;
        this.rectAttached = rectNext;
        // The margins become fractions of the target's size: a target at (0,0,1000x500) and a form
        // at (100,50,400x200) give L 0.1, R 0.5, T 0.1 and B 0.5.
        this.relative.L = (double)leftMargin / (double)rectNext.Width;
        this.relative.R = (double)rightMargin / (double)rectNext.Width;
        this.relative.T = (double)topMargin / (double)rectNext.Height;
        this.relative.B = (double)bottomMargin / (double)rectNext.Height;
      }
      catch { }
    }

    private void DoTrackWindow() {
      Thread.CurrentThread.Name = "Tracker";
      Thread.CurrentThread.IsBackground = true;

      while (!this.Disposed) {
        UpdateWindowLocation();
        Chronos.Sleep(NowTracking ? 50 : 200);
      }
    }

    public void UpdateWindowLocation() {
      IntPtr wndSelf = this.wndSelf;

      if (wndAttached == IntPtr.Zero || !WindowAttachEnabled) {
        if (!SuperTopMostEnabled)
          return;
        IntPtr[] overlays = User32.GetOverlayingWindows(wndSelf);
        if (overlays.Length == 0)
          return; //I don't appear in other's view, so don't display.
        User32.SetWindowPos(wndSelf, User32.HWND_TOPMOST, 0, 0, 0, 0, User32.SWP_NOMOVE | User32.SWP_NOSIZE);
        return;
      }

      try {
        Rectangle rectNext = User32.GetWindowRect(wndAttached);
        // An unchanged rectangle means no move is needed, so only the topmost check runs.
        if (rectNext == rectAttached) {
          if (!SuperTopMostEnabled)
            return;
          IntPtr[] overlays = User32.GetOverlayingWindows(wndSelf);
          if (overlays.Length == 0)
            return; //I don't appear in other's view, so don't display.
          User32.SetWindowPos(wndSelf, User32.HWND_TOPMOST, 0, 0, 0, 0, User32.SWP_NOMOVE | User32.SWP_NOSIZE);
        }
        else if (User32.IsIconicMaybe(wndAttached)) {
          wndAttached = IntPtr.Zero;
          rectAttached = Rectangle.Empty;
        }
        else {
          // Reapplying the stored fractions to the new rectangle keeps the form at the same
          // relative place as the target moves or resizes.
          Rectangle newRectAbs = relative.GetAbsoluteRect(rectNext);
          int front = newRectAbs.Left;
          int rear = newRectAbs.Right;
          int top = newRectAbs.Top;
          int bottom = newRectAbs.Bottom;

          rectAttached = rectNext;
          User32.SetWindowPos(wndSelf, User32.HWND_TOPMOST, front, top, rear - front, bottom - top, 0);
        }

      }
      catch {
        wndAttached = IntPtr.Zero;
      }
    }
  }
}
