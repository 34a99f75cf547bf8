/*
 * Static wrappers over Api.User32 for device contexts, layered windows, window enumeration, window
 * placement and window longs. UpdateLayeredWindow copies this namespace's Size, Point and
 * BlendFunction into Api's structs before the call. EnumWindows and EnumChildWindows let a lambda
 * stand in for the native callback. GetOverlayingWindows builds on them by walking the z-order
 * from the top until it meets the given window. Windowsx unpacks signed mouse coordinates from a
 * message's lParam.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Api = Ixrodor.Stubs.Win32Api;

namespace Ixrodor.Win32
{
	/// <summary>
	/// user32.dll: windows and layered windows, with managed helpers (rectangles, enumeration by
	/// lambda, the windows over a window).
	/// </summary>
	public class User32
	{
		public const int WS_EX_LAYERED = 0x00080000;
		public const int WM_NCHITTEST = 0x0084;
		public const int WM_MOUSEFIRST = 0x0200;
		/// <summary>
		/// SetWindowPos with SWP_NOSIZE | SWP_NOMOVE changes only the z-order, for example raising
		/// a window to HWND_TOPMOST.
		/// </summary>
		public static readonly IntPtr HWND_TOP = Api.User32.HWND_TOP;
		public static readonly IntPtr HWND_TOPMOST = Api.User32.HWND_TOPMOST;
		public const uint SWP_NOSIZE = Api.User32.SWP_NOSIZE;
		public const uint SWP_NOMOVE = Api.User32.SWP_NOMOVE;

		protected User32()
		{
		}

		public static IntPtr GetDC(IntPtr hwnd)
		{
			return Api.User32.GetDC(hwnd);
		}

		public static int ReleaseDC(IntPtr hwnd, IntPtr hdc)
		{
			return Api.User32.ReleaseDC(hwnd, hdc);
		}

		/// <summary>
		/// The fields are copied into Api's structs because a ref argument needs that exact type.
		/// Changes the call makes to them are not copied back to psize, pptSrc or pblend.
		/// </summary>
		public static bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, IntPtr pptDst, ref Size psize, IntPtr hdcSrc, ref Point pptSrc, int crKey, ref BlendFunction pblend, int dwFlags)
		{
			var size = new Api.SIZE { cx = psize.cx, cy = psize.cy };
			var src = new Api.POINT { x = pptSrc.x, y = pptSrc.y };
			var blend = new Api.BLENDFUNCTION { BlendOp = pblend.BlendOp, BlendFlags = pblend.BlendFlags, SourceConstantAlpha = pblend.SourceConstantAlpha, AlphaFormat = pblend.AlphaFormat };
			return Api.User32.UpdateLayeredWindow(hwnd, hdcDst, pptDst, ref size, hdcSrc, ref src, crKey, ref blend, dwFlags);
		}

		/// <summary>
		/// Top-level windows from the top of the z-order, until callback returns false.
		/// </summary>
		public static void EnumWindows(Func<IntPtr, bool> callback)
		{
			// lParam is unused; state reaches the callback through the lambda's closure, and
			// returning false ends the enumeration.
			Api.User32.EnumWindows((hwnd, lParam) => callback(hwnd), IntPtr.Zero);
		}

		public static void EnumChildWindows(IntPtr parent, Func<IntPtr, bool> callback)
		{
			Api.User32.EnumChildWindows(parent, (hwnd, lParam) => callback(hwnd), IntPtr.Zero);
		}

		public static bool IsWindowVisible(IntPtr hwnd)
		{
			return Api.User32.IsWindowVisible(hwnd);
		}

		public static int GetWindowTextLength(IntPtr hwnd)
		{
			return Api.User32.GetWindowTextLength(hwnd);
		}

		public static string GetWindowText(IntPtr hwnd)
		{
			// One extra slot holds the terminating null. Example: a title "Ab" has length 2 and
			// gets capacity 3.
			var text = new StringBuilder(GetWindowTextLength(hwnd) + 1);
			Api.User32.GetWindowText(hwnd, text, text.Capacity);
			return text.ToString();
		}

		public static Rectangle GetWindowRect(IntPtr hwnd)
		{
			Api.RECT rc;
			// A window that cannot be found throws here, while GetOverlayingWindows returns an
			// empty array in that case.
			if (!Api.User32.GetWindowRect(hwnd, out rc))
				throw new ArgumentException("no such window", "hwnd");
			return Rectangle.FromLTRB(rc.left, rc.top, rc.right, rc.bottom);
		}

		public static IntPtr GetDesktopWindow()
		{
			return Api.User32.GetDesktopWindow();
		}

		/// <summary>
		/// Visible windows above hwnd in the z-order that overlap it (none for no window).
		/// </summary>
		public static IntPtr[] GetOverlayingWindows(IntPtr hwnd)
		{
			var result = new List<IntPtr>();
			Api.RECT self;
			if (!Api.User32.GetWindowRect(hwnd, out self))
				return result.ToArray();
			Rectangle rc = Rectangle.FromLTRB(self.left, self.top, self.right, self.bottom);
			EnumWindows(w =>
			{
				// Enumeration runs from the top of the z-order, so meeting hwnd itself means every
				// window after it lies below; stopping here keeps only the windows above it.
				if (w == hwnd)
					return false;
				// IntersectsWith needs a real overlap. Example: with rc spanning x 0 to 100, a
				// window whose left edge is at 100 is not counted.
				if (IsWindowVisible(w) && GetWindowRect(w).IntersectsWith(rc))
					result.Add(w);
				return true;
			});
			return result.ToArray();
		}

		/// <summary>
		/// Minimized, or moved out of sight the way minimized windows are (to -32000).
		/// </summary>
		public static bool IsIconicMaybe(IntPtr hwnd)
		{
			// For a window that is not iconic, GetWindowRect runs, so a handle with no window
			// throws here.
			return Api.User32.IsIconic(hwnd) || GetWindowRect(hwnd).Left <= -32000;
		}

		public static bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, uint flags)
		{
			return Api.User32.SetWindowPos(hwnd, hwndInsertAfter, x, y, cx, cy, flags);
		}

		public static bool ShowWindow(IntPtr hwnd, int cmdShow)
		{
			return Api.User32.ShowWindow(hwnd, cmdShow);
		}

		public static bool SetForegroundWindow(IntPtr hwnd)
		{
			return Api.User32.SetForegroundWindow(hwnd);
		}

		public static IntPtr GetForegroundWindow()
		{
			return Api.User32.GetForegroundWindow();
		}

		public static uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId)
		{
			return Api.User32.GetWindowThreadProcessId(hwnd, out processId);
		}

		public static IntPtr GetWindowLongPtr(IntPtr hwnd, int index)
		{
			return Api.User32.GetWindowLongPtr(hwnd, index);
		}

		public static IntPtr SetWindowLongPtr(IntPtr hwnd, int index, IntPtr newLong)
		{
			return Api.User32.SetWindowLongPtr(hwnd, index, newLong);
		}
	}

	/// <summary>
	/// windowsx.h: the coordinates packed in a mouse message's lParam (signed).
	/// </summary>
	public class Windowsx
	{
		protected Windowsx()
		{
		}

		public static int GET_X_LPARAM(System.Windows.Forms.Message m)
		{
			// The low word is cast to short to keep its sign, since points left of or above the
			// client area are negative. Example: lParam 0x0010FFFE gives x = -2.
			return (short)((long)m.LParam & 0xffff);
		}

		public static int GET_Y_LPARAM(System.Windows.Forms.Message m)
		{
			// The high word is cast the same way, so lParam 0x0010FFFE gives y = 16.
			return (short)(((long)m.LParam >> 16) & 0xffff);
		}
	}

	/// <summary>
	/// Field names and order follow the Win32 POINT; Zero is the usual source origin for
	/// UpdateLayeredWindow.
	/// </summary>
	public struct Point
	{
		public int x, y;

		public static readonly Point Zero = new Point(0, 0);

		public Point(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Size
	{
		public int cx, cy;

		public Size(int cx, int cy)
		{
			this.cx = cx;
			this.cy = cy;
		}

		public Size(System.Drawing.Size size)
			: this(size.Width, size.Height)
		{
		}
	}

	/// <summary>
	/// The four bytes keep the Win32 BLENDFUNCTION order.
	/// </summary>
	public struct BlendFunction
	{
		public byte BlendOp, BlendFlags, SourceConstantAlpha, AlphaFormat;
	}

	public enum UpdateLayeredWindowFlags
	{
		/// <summary>
		/// The standard ULW_ALPHA value, which makes UpdateLayeredWindow blend with the alpha from
		/// pblend.
		/// </summary>
		UseAlpha = 0x2,
	}
}
