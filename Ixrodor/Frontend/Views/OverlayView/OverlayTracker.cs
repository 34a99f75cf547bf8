/*
 * Keeps the overlay attached to the window beneath it. On show or resize end, attachGroundWindow
 * takes the first visible, titled top-level window in EnumWindows' Z order that overlaps the
 * overlay, requires it to contain the overlay fully, prefers the first visible child that also
 * contains it, and stores the margins as fractions of its size. The tracker thread then calls
 * UpdateWindowLocation to move the overlay to the same relative margins, detach on minimize, or
 * re-raise it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Ixrodor.Frontend.Visualets;
using Ixrodor.Visualite;
using Nicort.Win32;

namespace Ixrodor.Frontend.Views.OverlayView {
	class OverlayTracker {
		readonly OverlayForm form;
		readonly Motherlet motherlet;

		RelativeRectange relative;
		IntPtr wndDesktop = IntPtr.Zero;
		IntPtr wndAttached = IntPtr.Zero;
		Rectangle rectAttached = Rectangle.Empty;

		public OverlayTracker(OverlayForm form, Motherlet motherlet) {
			this.form = form;
			this.motherlet = motherlet;
			form.Shown += new EventHandler(form_Shown);
			form.ResizeEnd += new EventHandler(form_ResizeEnd);
		}

		public bool NowTracking {
			get { return wndAttached != IntPtr.Zero; }
		}

		void form_Shown(object sender, EventArgs e) {
			attachGroundWindow();
		}

		void form_ResizeEnd(object sender, EventArgs e) {
			attachGroundWindow();
		}

		/// <summary>
		/// E.g. a target spanning x 100 to 1100 and an overlay from 300 to 900 give L = 200 / 1000
		/// = 0.2 and R = 0.2.
		/// </summary>
		void attachGroundWindow() {
			IntPtr wndSelf = form.WindowHandle;
			Rectangle rectSelf = form.GetBounds();

			IntPtr wndNext = IntPtr.Zero;
			Rectangle rectNext = Rectangle.Empty;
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
			// Cleared first so an early return or exception leaves tracking off.
			wndAttached = IntPtr.Zero;
			if (wndNext == IntPtr.Zero)
				return;
			if (!rectNext.Contains(rectSelf))
				return;

			User32.EnumChildWindows(wndNext, hwnd => {
				if (!User32.IsWindowVisible(hwnd))
					return true;
				Rectangle rect = User32.GetWindowRect(hwnd);
				if (!rect.Contains(rectSelf))
					return true;
				Console.WriteLine("child: {0}", rect);
				wndNext = hwnd;
				rectNext = rect;
				return false;
			});

			try {
				int x0 = rectSelf.Left - rectNext.Left;
				int x1 = rectNext.Right - rectSelf.Right;
				int y0 = rectSelf.Top - rectNext.Top;
				int y1 = rectNext.Bottom - rectSelf.Bottom;

				motherlet.EnqueueChild(2, new AttachNotify(AnchorStyles.Left));
				motherlet.EnqueueChild(2, new AttachNotify(AnchorStyles.Right));
				motherlet.EnqueueChild(2, new AttachNotify(AnchorStyles.Top));
				motherlet.EnqueueChild(2, new AttachNotify(AnchorStyles.Bottom));

				wndAttached = wndNext;
				rectAttached = rectNext;
				relative.L = (double)x0 / rectNext.Width;
				relative.R = (double)x1 / rectNext.Width;
				relative.T = (double)y0 / rectNext.Height;
				relative.B = (double)y1 / rectNext.Height;
			} catch {
			}
		}

		public void UpdateWindowLocation() {
			// Does nothing unless topmost; when unattached or the target has not moved, it only
			// re-raises the overlay if windows cover it.
			if (!form.AlwaysOnTop)
				return;
			IntPtr wndSelf = form.WindowHandle;
			if (wndAttached == IntPtr.Zero) {
				IntPtr[] wnds = User32.GetOverlayingWindows(wndSelf);
				if (wnds.Length == 0)
					return;
				User32.SetWindowPos(wndSelf, User32.HWND_TOPMOST, 0, 0, 0, 0, User32.SWP_NOMOVE | User32.SWP_NOSIZE);
				return;
			}
			try {
				Rectangle rect = User32.GetWindowRect(wndAttached);
				if (rect == rectAttached) {
					IntPtr[] wnds = User32.GetOverlayingWindows(wndSelf);
					if (wnds.Length == 0)
						return;
					User32.SetWindowPos(wndSelf, User32.HWND_TOPMOST, 0, 0, 0, 0, User32.SWP_NOMOVE | User32.SWP_NOSIZE);
				} else if (User32.IsIconicMaybe(wndAttached)) {
					wndAttached = IntPtr.Zero;
					rectAttached = Rectangle.Empty;
				} else {
					Rectangle r = relative.GetAbsoluteRect(rect);
					int x0 = r.Left, x1 = r.Right, y0 = r.Top, y1 = r.Bottom;
					rectAttached = rect;
					User32.SetWindowPos(wndSelf, User32.HWND_TOPMOST, x0, y0, x1 - x0, y1 - y0, 0);
				}
			} catch {
				wndAttached = IntPtr.Zero;
			}
		}
	}
}
