/*
 * A borderless topmost form that, when built with a Visualet, is created as a layered window and
 * forwards hit tests and mouse messages to that Visualet; built without one, it passes every
 * message to the default handler. It caches its handle and bounds in fields so other code can read
 * them without going through the form's own properties. It raises its own events when it moves,
 * resizes or receives message 798.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Visualite;
using Ixrodor.Win32;

namespace Ixrodor.Overlay {
  public class LayeredForm : Form {
    private readonly bool layered;
    private readonly Visualet motherlet;
    
    private IntPtr handle;
    private Rectangle bounds;

    public event SizeValueChangedHandler WindowSizeChanged;
    public event PointValueChangedHandler WindowPositionChanged;
    public event MethodInvoker WindowCompositionChanged;

    public LayeredForm() {
      this.layered = false;
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    public LayeredForm(Visualet motherlet) {
      this.layered = true;
      this.motherlet = motherlet;
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    public Visualet Motherlet {
      get { return motherlet; }
    }

    public IntPtr CachedHandle {
      get { return handle; }
    }

    public Rectangle CachedBounds {
      get { return bounds; }
    }

    protected override void CreateHandle() {
      base.CreateHandle();
      // The handle is captured after the native window exists and cleared before it is destroyed,
      // so CachedHandle reads zero whenever there is no live window.
      handle = this.Handle;
    }

    protected override void DestroyHandle() {
      handle = IntPtr.Zero;
      base.DestroyHandle();
    }

    protected override CreateParams CreateParams {
      get {
        CreateParams cp = base.CreateParams;
        if (layered) {
          cp.ExStyle |= Win32.User32.WS_EX_LAYERED;
        }
        return cp;
      }
    }

    private static bool IsMouseRelatedMessage(int msg) {
      if (Win32.User32.WM_MOUSEFIRST <= msg && msg <= 0x020D)
        return true;
      if (0x00A0 <= msg && msg <= 0x00AD)
        return true;
      switch (msg) {
        case Win32.User32.WM_MOUSEFIRST:
        case 0x02A1: // WM_MOUSEHOVER
          return true;
        default:
          return false;
      }
    }

    protected override void WndProc(ref System.Windows.Forms.Message m) {
      switch (m.Msg) {
        case Win32.User32.WM_NCHITTEST: {
          if (null != motherlet) {
            int x = Windowsx.GET_X_LPARAM(m);
            int y = Windowsx.GET_Y_LPARAM(m);
            // The hit-test point arrives in screen coordinates, and subtracting the form's
            // location makes it relative to the form's top-left corner; e.g. (500,300) on a form
            // at (400,200) becomes (100,100).
            x -= this.Location.X;
            y -= this.Location.Y;
            // The Visualet's answer becomes the hit-test result, and default processing is
            // skipped.
            m.Result = (IntPtr)this.motherlet.QueryInteractionTypeAt(x, y);
          }
          else {
            base.WndProc(ref m);
          }
        } break;
        case 798: {
          var handler = this.WindowCompositionChanged; if (handler != null) handler();
          base.WndProc(ref m);
        } break;
        default: {
          if (IsMouseRelatedMessage(m.Msg) && null != motherlet) {
            // The low and high 16 bits are read unsigned, so a coordinate of -1 arrives as 65535.
            uint x = (uint)(int)(m.LParam) & 0xffff;
            uint y = (uint)(int)(m.LParam) >> 16;

            var context = new MouseContext(this, m.Msg, (long)m.WParam, (int)x, (int)y);
            IntPtr result = m.Result;
            // If the Visualet handles the message, its result is kept and base processing is
            // skipped; otherwise the message falls through to the default handler.
            if (motherlet.ProcessMouseMessage(context, x, y, ref result)) {
              m.Result = result;
              break;
            }
          }
          base.WndProc(ref m);
        } break;
      }
    }

    private void OverlayForm_Move(object sender, EventArgs e) {
      // Bounds is copied into the field before the event is raised, so handlers reading
      // CachedBounds see the new position.
      this.bounds = this.Bounds;
      Thread.MemoryBarrier();
      var handler = this.WindowPositionChanged;
      if (handler != null)
        handler(this.bounds.Location);
    }

    private void OverlayForm_Resize(object sender, EventArgs e) {
      this.bounds = this.Bounds;
      var handler = this.WindowSizeChanged;
      if (handler != null)
        handler(this.bounds.Size);
    }

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && null != components) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.SuspendLayout();
      // 
      // OverlayForm
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.ClientSize = new System.Drawing.Size(640, 480);
      this.ControlBox = false;
      this.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Margin = new System.Windows.Forms.Padding(6);
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(160, 120);
      this.Name = "OverlayForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.Text = "OverlayForm";
      this.TopMost = true;
      this.Move += new System.EventHandler(this.OverlayForm_Move);
      this.Resize += new System.EventHandler(this.OverlayForm_Resize);
      this.ResumeLayout(false);
    }
    #endregion
  }
}
