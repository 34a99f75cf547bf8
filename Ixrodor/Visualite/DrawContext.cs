using System.Drawing;
using Ixrodor.Gfx;

namespace Ixrodor.Visualite
{
	/// <summary>
	/// What a Visualet lays out and draws with in one frame. The cursor is in the coordinates of
	/// the element being laid out or drawn.
	/// </summary>
	public sealed class DrawContext
	{
		public DrawContext(Device device, Canvas canvas, Surface surface, Context context, PointF cursorPos, long time, bool alpha)
		{
			Device = device;
			Canvas = canvas;
			Surface = surface;
			Context = context;
			CursorPos = cursorPos;
			Time = time;
			Alpha = alpha;
		}

		public Device Device { get; private set; }

		public Canvas Canvas { get; private set; }

		public Surface Surface { get; private set; }

		public Context Context { get; private set; }

		public PointF CursorPos { get; internal set; }

		/// <summary>
		/// The performance-counter time at which the frame is shown.
		/// </summary>
		public long Time { get; private set; }

		/// <summary>
		/// Whether the frame is blended with what lies under the window (per-pixel alpha).
		/// </summary>
		public bool Alpha { get; private set; }
	}

	/// <summary>
	/// A mouse message as Visualets see it: the window, the point in its client area, the button
	/// that acts and the buttons held.
	/// </summary>
	public sealed class MouseContext
	{
		private readonly int msg;

		/// <summary>
		/// From a window message (WM_MOUSEMOVE to WM_XBUTTONDBLCLK) and its wParam.
		/// </summary>
		public MouseContext(System.Windows.Forms.Form form, int msg, long wParam, int x, int y)
		{
			this.msg = msg;
			Form = form;
			X = x;
			Y = y;
			switch (msg) {
				case 0x201: case 0x202: case 0x203: ActionButton = MouseButtons.Left; break;
				case 0x204: case 0x205: case 0x206: ActionButton = MouseButtons.Right; break;
				case 0x207: case 0x208: case 0x209: ActionButton = MouseButtons.Middle; break;
				case 0x20B: case 0x20C: case 0x20D:
					ActionButton = ((wParam >> 16) & 0xffff) == 1 ? MouseButtons.XButton1 : MouseButtons.XButton2; break;
			}
			// MK_LBUTTON, MK_RBUTTON, MK_MBUTTON, MK_XBUTTON1, MK_XBUTTON2
			if ((wParam & 0x01) != 0) PressedButtons |= MouseButtons.Left;
			if ((wParam & 0x02) != 0) PressedButtons |= MouseButtons.Right;
			if ((wParam & 0x10) != 0) PressedButtons |= MouseButtons.Middle;
			if ((wParam & 0x20) != 0) PressedButtons |= MouseButtons.XButton1;
			if ((wParam & 0x40) != 0) PressedButtons |= MouseButtons.XButton2;
		}

		public System.Windows.Forms.Form Form { get; private set; }

		public int X { get; private set; }

		public int Y { get; private set; }

		public MouseButtons ActionButton { get; private set; }

		public MouseButtons PressedButtons { get; private set; }

		public bool IsMove {
			get { return msg == 0x200; }
		}

		public bool IsButtonDown {
			get { return msg == 0x201 || msg == 0x204 || msg == 0x207 || msg == 0x20B; }
		}

		public bool IsButtonUp {
			get { return msg == 0x202 || msg == 0x205 || msg == 0x208 || msg == 0x20C; }
		}

		public bool IsDoubleClick {
			get { return msg == 0x203 || msg == 0x206 || msg == 0x209 || msg == 0x20D; }
		}
	}

	[System.Flags]
	public enum MouseButtons
	{
		None = 0,
		Left = 1,
		Right = 2,
		Middle = 4,
		XButton1 = 8,
		XButton2 = 16,
	}

	/// <summary>
	/// What a point of the window does, as the window's hit-test code (WM_NCHITTEST): None lets
	/// the mouse through to the window below.
	/// </summary>
	public enum InteractionVariation
	{
		None = -1,
		Simple = 1,
		Movable = 2,
		EdgeL = 10,
		EdgeR = 11,
		EdgeT = 12,
		EdgeTopLeft = 13,
		EdgeTopRight = 14,
		EdgeB = 15,
		EdgeBottomLeft = 16,
		EdgeBottomRight = 17,
	}

	public delegate void VisibleChangedHandler(object sender, bool visible);
}
