/*
 * A plain mutable pair of double x and y coordinates.
 */
using System.Drawing;
using Ixrodor.Frontend.Configuration.Settings.LiveStyles;
using Nicort.Win32;
using Font = System.Drawing.Font;

namespace Ixrodor.Frontend.LiveDesigners {
	public struct Vector {
		public double x, y;
	}
}
