// Stand-in for the Windows API's gdi32.dll (device contexts), for Mono on Linux where it does not
// exist. A device context here is a handle to an entry of a table in this process; an entry may
// hold the bitmap that is selected into it (the DirectX stand-in hands out such DCs for its
// canvases, and UpdateLayeredWindow reads the pixels from them).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Ixrodor.Stubs.Win32Api
{
	public static class Gdi32
	{
		public static IntPtr CreateCompatibleDC(IntPtr hdc)
		{
			return DeviceContexts.Create(null);
		}

		public static bool DeleteDC(IntPtr hdc)
		{
			return DeviceContexts.Delete(hdc);
		}
	}

	/// <summary>
	/// The handle table of the device contexts of this process.
	/// </summary>
	internal static class DeviceContexts
	{
		private static readonly Dictionary<IntPtr, Bitmap> table = new Dictionary<IntPtr, Bitmap>();
		private static int last = 0x1000;

		public static IntPtr Create(Bitmap selected)
		{
			lock (table)
			{
				var hdc = (IntPtr)(++last);
				table.Add(hdc, selected);
				return hdc;
			}
		}

		public static bool Delete(IntPtr hdc)
		{
			lock (table)
				return table.Remove(hdc);
		}

		/// <summary>
		/// The bitmap selected into the DC, or null (no bitmap, or no such DC).
		/// </summary>
		public static Bitmap GetBitmap(IntPtr hdc)
		{
			Bitmap bitmap;
			lock (table)
				table.TryGetValue(hdc, out bitmap);
			return bitmap;
		}
	}
}
