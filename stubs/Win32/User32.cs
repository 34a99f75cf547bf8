// Stand-in for the Windows API's user32.dll (windows, layered windows), for Mono's Windows Forms on
// Linux where it does not exist. The windows it knows are the program's own forms; the desktop is
// the primary screen. UpdateLayeredWindow shows the finished frame on the form (over black, as X11
// has no per-pixel alpha for windows).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Ixrodor.Stubs.Win32Api
{
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT { public int x, y; }

	[StructLayout(LayoutKind.Sequential)]
	public struct SIZE { public int cx, cy; }

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT { public int left, top, right, bottom; }

	[StructLayout(LayoutKind.Sequential)]
	public struct BLENDFUNCTION { public byte BlendOp, BlendFlags, SourceConstantAlpha, AlphaFormat; }

	public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

	public static class User32
	{
		public static readonly IntPtr HWND_TOP = IntPtr.Zero;
		public static readonly IntPtr HWND_TOPMOST = (IntPtr)(-1);
		public static readonly IntPtr HWND_NOTOPMOST = (IntPtr)(-2);
		public const uint SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_NOZORDER = 0x4;
		public const int SW_HIDE = 0, SW_MINIMIZE = 6;

		/// <summary>
		/// The desktop window's handle (no form has it).
		/// </summary>
		private static readonly IntPtr desktop = (IntPtr)0x10010;

		private static readonly Dictionary<Tuple<IntPtr, int>, IntPtr> windowLongs = new Dictionary<Tuple<IntPtr, int>, IntPtr>();

		private static Form FromHandle(IntPtr hwnd)
		{
			return hwnd == IntPtr.Zero ? null : Control.FromHandle(hwnd) as Form;
		}

		/// <summary>
		/// Runs on the form's thread, now if already there.
		/// </summary>
		private static void OnFormThread(Form form, MethodInvoker action)
		{
			if (form.InvokeRequired)
				form.BeginInvoke(action);
			else
				action();
		}

		public static IntPtr GetDC(IntPtr hwnd)
		{
			return DeviceContexts.Create(null);
		}

		public static int ReleaseDC(IntPtr hwnd, IntPtr hdc)
		{
			return DeviceContexts.Delete(hdc) ? 1 : 0;
		}

		public static IntPtr GetDesktopWindow()
		{
			return desktop;
		}

		/// <summary>
		/// Top-level windows from the top: topmost forms first, later opened forms before earlier.
		/// </summary>
		public static bool EnumWindows(EnumWindowsProc callback, IntPtr lParam)
		{
			Form[] forms;
			lock (Application.OpenForms)
				forms = Application.OpenForms.Cast<Form>().Reverse().ToArray();
			foreach (var form in forms.Where(f => f.TopMost).Concat(forms.Where(f => !f.TopMost)))
			{
				if (form.IsHandleCreated && form.TopLevel && !callback(form.Handle, lParam))
					return true;
			}
			return true;
		}

		/// <summary>
		/// Forms have no child windows that are windows of their own here.
		/// </summary>
		public static bool EnumChildWindows(IntPtr hwndParent, EnumWindowsProc callback, IntPtr lParam)
		{
			return true;
		}

		public static bool IsWindowVisible(IntPtr hwnd)
		{
			var form = FromHandle(hwnd);
			return hwnd == desktop || (form != null && form.Visible);
		}

		public static bool IsIconic(IntPtr hwnd)
		{
			var form = FromHandle(hwnd);
			return form != null && form.WindowState == FormWindowState.Minimized;
		}

		public static int GetWindowTextLength(IntPtr hwnd)
		{
			var form = FromHandle(hwnd);
			return form == null ? 0 : form.Text.Length;
		}

		public static int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount)
		{
			var form = FromHandle(hwnd);
			string s = form == null ? "" : form.Text;
			if (s.Length >= maxCount)
				s = s.Substring(0, Math.Max(0, maxCount - 1));
			text.Clear().Append(s);
			return s.Length;
		}

		public static bool GetWindowRect(IntPtr hwnd, out RECT rect)
		{
			var form = FromHandle(hwnd);
			Rectangle rc = hwnd == desktop ? Screen.PrimaryScreen.Bounds : form != null ? form.Bounds : Rectangle.Empty;
			rect = new RECT { left = rc.Left, top = rc.Top, right = rc.Right, bottom = rc.Bottom };
			return hwnd == desktop || form != null;
		}

		public static IntPtr GetForegroundWindow()
		{
			var form = Form.ActiveForm;
			return form != null && form.IsHandleCreated ? form.Handle : IntPtr.Zero;
		}

		public static uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId)
		{
			var form = FromHandle(hwnd);
			processId = form == null ? 0 : (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
			return form == null ? 0 : 1u;
		}

		public static bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, uint flags)
		{
			var form = FromHandle(hwnd);
			if (form == null)
				return false;
			OnFormThread(form, () =>
			{
				if ((flags & SWP_NOMOVE) == 0)
					form.Location = new Point(x, y);
				if ((flags & SWP_NOSIZE) == 0)
					form.Size = new Size(cx, cy);
				if ((flags & SWP_NOZORDER) == 0)
				{
					if (hwndInsertAfter == HWND_TOPMOST)
						form.TopMost = true;
					else if (hwndInsertAfter == HWND_NOTOPMOST)
						form.TopMost = false;
					else
						form.BringToFront();
				}
			});
			return true;
		}

		public static bool ShowWindow(IntPtr hwnd, int cmdShow)
		{
			var form = FromHandle(hwnd);
			if (form == null)
				return false;
			bool wasVisible = form.Visible;
			OnFormThread(form, () =>
			{
				if (cmdShow == SW_HIDE)
					form.Hide();
				else if (cmdShow == SW_MINIMIZE)
					form.WindowState = FormWindowState.Minimized;
				else
					form.Show();
			});
			return wasVisible;
		}

		public static bool SetForegroundWindow(IntPtr hwnd)
		{
			var form = FromHandle(hwnd);
			if (form == null)
				return false;
			OnFormThread(form, form.Activate);
			return true;
		}

		/// <summary>
		/// Window longs are kept per window; they change nothing on the form here.
		/// </summary>
		public static IntPtr GetWindowLongPtr(IntPtr hwnd, int index)
		{
			IntPtr value;
			lock (windowLongs)
				windowLongs.TryGetValue(Tuple.Create(hwnd, index), out value);
			return value;
		}

		public static IntPtr SetWindowLongPtr(IntPtr hwnd, int index, IntPtr newLong)
		{
			lock (windowLongs)
			{
				var key = Tuple.Create(hwnd, index);
				IntPtr old;
				windowLongs.TryGetValue(key, out old);
				windowLongs[key] = newLong;
				return old;
			}
		}

		/// <summary>
		/// Shows psize pixels from pptSrc of the bitmap selected into hdcSrc on the window. A null
		/// pptDst keeps the window where it is.
		/// </summary>
		public static bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, IntPtr pptDst, ref SIZE psize, IntPtr hdcSrc, ref POINT pptSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags)
		{
			var form = FromHandle(hwnd);
			var source = DeviceContexts.GetBitmap(hdcSrc);
			if (form == null || source == null || psize.cx <= 0 || psize.cy <= 0)
				return false;

			var frame = new Bitmap(psize.cx, psize.cy, PixelFormat.Format32bppPArgb);
			using (var g = Graphics.FromImage(frame))
			using (var attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(new ColorMatrix { Matrix33 = pblend.SourceConstantAlpha / 255f });
				g.Clear(Color.Black);
				lock (source)
					g.DrawImage(source, new Rectangle(0, 0, psize.cx, psize.cy), pptSrc.x, pptSrc.y, psize.cx, psize.cy, GraphicsUnit.Pixel, attributes);
			}
			var location = pptDst == IntPtr.Zero ? (Point?)null : new Point(Marshal.ReadInt32(pptDst), Marshal.ReadInt32(pptDst, 4));
			LayeredWindow.Of(form).Show(frame, location);
			return true;
		}
	}

	/// <summary>
	/// The last frame given to a form by UpdateLayeredWindow; painted now and on every repaint.
	/// </summary>
	internal sealed class LayeredWindow
	{
		private static readonly Dictionary<Form, LayeredWindow> windows = new Dictionary<Form, LayeredWindow>();
		private readonly Form form;
		private Bitmap frame;

		private LayeredWindow(Form form)
		{
			this.form = form;
			form.Paint += (sender, e) => this.Paint(e.Graphics);
			form.FormClosed += (sender, e) => { lock (windows) windows.Remove(form); };
		}

		public static LayeredWindow Of(Form form)
		{
			lock (windows)
			{
				LayeredWindow window;
				if (!windows.TryGetValue(form, out window))
					windows.Add(form, window = new LayeredWindow(form));
				return window;
			}
		}

		public void Show(Bitmap newFrame, Point? location)
		{
			Bitmap old;
			lock (this)
			{
				old = this.frame;
				this.frame = newFrame;
			}
			if (old != null)
				old.Dispose();
			try
			{
				this.form.BeginInvoke((MethodInvoker)(() =>
				{
					if (location.HasValue)
						this.form.Location = location.Value;
					if (this.form.Visible)
						using (var g = this.form.CreateGraphics())
							this.Paint(g);
				}));
			}
			catch (InvalidOperationException)
			{
				// The window is gone.
			}
		}

		private void Paint(Graphics g)
		{
			lock (this)
			{
				if (this.frame != null)
					g.DrawImageUnscaled(this.frame, 0, 0);
			}
		}
	}
}
