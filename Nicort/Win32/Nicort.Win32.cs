/*
 * Re-exposes the Ixrodor.Win32 wrappers in the Nicort.Win32 namespace. Each subclass has a private
 * constructor and inherits every static member, so a call such as Nicort.Win32.User32.GetDC runs
 * the base method. Kernel32 adds an OpenProcess overload that takes ProcessAccess flags.
 */
using System;

namespace Nicort.Win32
{
	// The same wrappers under the program's older name.

	public class User32 : Ixrodor.Win32.User32
	{
		private User32()
		{
		}
	}

	public class Windowsx : Ixrodor.Win32.Windowsx
	{
		private Windowsx()
		{
		}
	}

	public class Kernel32 : Ixrodor.Win32.Kernel32
	{
		private Kernel32()
		{
		}

		public static IntPtr OpenProcess(ProcessAccess desiredAccess, bool inheritHandle, uint processId)
		{
			// Example: QueryInformation | VmRead passes 0x0410 to the uint overload.
			return OpenProcess((uint)desiredAccess, inheritHandle, processId);
		}
	}

	public class DwmApi : Ixrodor.Win32.DwmApi
	{
		private DwmApi()
		{
		}
	}

	public class Psapi : Ixrodor.Win32.Psapi
	{
		private Psapi()
		{
		}
	}

	public class WinInet : Ixrodor.Win32.WinInet
	{
		private WinInet()
		{
		}
	}

	[Flags]
	public enum ProcessAccess : uint
	{
		QueryInformation = 0x0400,
		VmRead = 0x0010,
	}

	public enum WindowLongFlags
	{
		/// <summary>
		/// Read and written through GetWindowLongPtr and SetWindowLongPtr. Adding WS_EX_TRANSPARENT
		/// to a layered window's extended style lets mouse input pass through it.
		/// </summary>
		GWL_EXSTYLE = -20,
	}

	public enum WindowStyles : uint
	{
		WS_EX_TRANSPARENT = 0x00000020,
	}
}
