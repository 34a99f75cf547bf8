// Stand-in for the Windows API's dwmapi.dll (desktop composition), for Mono on Linux where it does
// not exist. X11 here composes no windows, so composition is off, and the calls that need it fail
// as they do on Windows with composition off.
using System;
using System.Runtime.InteropServices;

namespace Ixrodor.Stubs.Win32Api
{
	[StructLayout(LayoutKind.Sequential)]
	public struct DWM_TIMING_INFO
	{
		public int cbSize;
		public ulong qpcRefreshPeriod;
		public ulong qpcCompose;
	}

	public static class DwmApi
	{
		public const int S_OK = 0;
		public const int DWM_E_COMPOSITIONDISABLED = unchecked((int)0x80263001);

		public static int DwmIsCompositionEnabled(out bool enabled)
		{
			enabled = false;
			return S_OK;
		}

		public static int DwmEnableMMCSS(bool enable)
		{
			return S_OK;
		}

		public static int DwmGetCompositionTimingInfo(IntPtr hwnd, ref DWM_TIMING_INFO info)
		{
			return DWM_E_COMPOSITIONDISABLED;
		}

		public static int DwmFlush()
		{
			return DWM_E_COMPOSITIONDISABLED;
		}
	}
}
