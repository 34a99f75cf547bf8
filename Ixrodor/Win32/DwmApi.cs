using System;
using Api = Ixrodor.Stubs.Win32Api;

namespace Ixrodor.Win32
{
	public enum HRESULT
	{
		S_OK = 0,
	}

	public static class Dwm
	{
		public struct DWM_TIMING_INFO
		{
			public int cbSize;
			public ulong qpcRefreshPeriod;
			public ulong qpcCompose;
		}
	}

	/// <summary>
	/// dwmapi.dll: desktop composition; the _NoThrow forms give the HRESULT instead of throwing.
	/// </summary>
	public class DwmApi
	{
		protected DwmApi()
		{
		}

		/// <summary>
		/// Whether the system has the desktop window manager at all.
		/// </summary>
		public static bool Available
		{
			get { return true; }
		}

		public static bool IsCompositionEnabled()
		{
			bool enabled;
			return Api.DwmApi.DwmIsCompositionEnabled(out enabled) == Api.DwmApi.S_OK && enabled;
		}

		public static HRESULT DwmEnableMMCSS_NoThrow(bool enable)
		{
			return (HRESULT)Api.DwmApi.DwmEnableMMCSS(enable);
		}

		public static void DwmGetCompositionTimingInfo(IntPtr hwnd, ref Dwm.DWM_TIMING_INFO info)
		{
			var raw = new Api.DWM_TIMING_INFO { cbSize = info.cbSize };
			int hr = Api.DwmApi.DwmGetCompositionTimingInfo(hwnd, ref raw);
			if (hr != Api.DwmApi.S_OK)
				throw new System.Runtime.InteropServices.COMException("DwmGetCompositionTimingInfo", hr);
			info.qpcRefreshPeriod = raw.qpcRefreshPeriod;
			info.qpcCompose = raw.qpcCompose;
		}

		public static HRESULT DwmFlush_NoThrow()
		{
			return (HRESULT)Api.DwmApi.DwmFlush();
		}
	}
}
