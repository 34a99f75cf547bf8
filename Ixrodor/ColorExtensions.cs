/*
 * Converts a System.Drawing.Color to its 24-bit RGB value, dropping alpha, or to six-digit
 * uppercase hex.
 */
namespace Ixrodor
{
	public static class ColorExtensions
	{
		public static int ToRgb(this System.Drawing.Color self)
		{
			return self.ToArgb() & 0xffffff;
		}

		public static string ToRgbHex(this System.Drawing.Color self)
		{
			return self.ToRgb().ToString("X6");
		}
	}
}
