/*
 * Delegate types for the overlay form's events: HitTestHandler maps client coordinates to an int,
 * and WndMsgHandler passes a window message by ref and returns a bool.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Ixrodor.Frontend {
	public delegate int HitTestHandler(int x, int y);
	public delegate void IntValueChangedHandler(int value);
	public delegate void PointValueChangedHandler(Point location);
	public delegate void RealValueChangedHandler(double value);
	public delegate void SizeValueChangedHandler(Size size);
	public delegate void TextChangedHandler(string text);
	public delegate void ViewStyleChangedHandler(ViewStyle style);
	public delegate bool WndMsgHandler(Form form, ref System.Windows.Forms.Message msg);
}
