/*
 * Static pass-through wrappers over Api for the performance counter, thread priority, process
 * handles, memory device contexts, the multimedia timer period and process image names. The
 * classes have protected constructors, so they can be derived from but not created.
 * PerformanceFrequency is read once when Kernel32 is first used, and counter differences divided
 * by it give seconds.
 */
using System;
using Api = Ixrodor.Stubs.Win32Api;

namespace Ixrodor.Win32
{
	/// <summary>
	/// kernel32.dll: the performance counter, thread priority, process id.
	/// </summary>
	public class Kernel32
	{
		/// <summary>
		/// Counts of the performance counter a second.
		/// </summary>
		public static readonly long PerformanceFrequency = QueryPerformanceFrequency();

		protected Kernel32()
		{
		}

		public static bool QueryPerformanceCounter(out long count)
		{
			return Api.Kernel32.QueryPerformanceCounter(out count);
		}

		/// <summary>
		/// This overload drops Api's success result and returns the count alone; use the bool
		/// overload to see a failure.
		/// </summary>
		public static long QueryPerformanceCounter()
		{
			long count;
			Api.Kernel32.QueryPerformanceCounter(out count);
			return count;
		}

		/// <summary>
		/// Example: two counter reads 30,000 apart at a frequency of 10,000,000 mean 3 ms passed.
		/// </summary>
		private static long QueryPerformanceFrequency()
		{
			long frequency;
			Api.Kernel32.QueryPerformanceFrequency(out frequency);
			return frequency;
		}

		public static IntPtr GetCurrentThread()
		{
			return Api.Kernel32.GetCurrentThread();
		}

		public static bool SetThreadPriority(IntPtr thread, ThreadPriority priority)
		{
			// The enum values are passed as int, and they are the Win32 THREAD_PRIORITY values.
			return Api.Kernel32.SetThreadPriority(thread, (int)priority);
		}

		public static uint GetCurrentProcessId()
		{
			return Api.Kernel32.GetCurrentProcessId();
		}

		/// <summary>
		/// The handle this returns belongs to the caller, who closes it with CloseHandle.
		/// </summary>
		public static IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, uint processId)
		{
			return Api.Kernel32.OpenProcess(desiredAccess, inheritHandle, processId);
		}

		public static bool CloseHandle(IntPtr handle)
		{
			return Api.Kernel32.CloseHandle(handle);
		}
	}

	public enum ThreadPriority
	{
		Idle = -15,
		Lowest = -2,
		BelowNormal = -1,
		Normal = 0,
		AboveNormal = 1,
		Highest = 2,
		TimeCritical = 15,
	}

	public static class ProcessorInfo
	{
		public static bool MulticoreAvailable
		{
			// True with two or more logical processors as Environment reports them.
			get { return Environment.ProcessorCount > 1; }
		}
	}

	/// <summary>
	/// gdi32.dll: memory device contexts.
	/// </summary>
	public class Gdi32
	{
		protected Gdi32()
		{
		}

		public static IntPtr CreateCompatibleDC(IntPtr hdc)
		{
			return Api.Gdi32.CreateCompatibleDC(hdc);
		}

		public static bool DeleteDC(IntPtr hdc)
		{
			return Api.Gdi32.DeleteDC(hdc);
		}
	}

	/// <summary>
	/// winmm.dll: the timer resolution.
	/// </summary>
	public class Winmm
	{
		protected Winmm()
		{
		}

		/// <summary>
		/// Each timeBeginPeriod is to be matched by a timeEndPeriod with the same period.
		/// </summary>
		public static uint timeBeginPeriod(uint period)
		{
			return Api.Winmm.timeBeginPeriod(period);
		}

		public static uint timeEndPeriod(uint period)
		{
			return Api.Winmm.timeEndPeriod(period);
		}
	}

	/// <summary>
	/// psapi.dll: the image file of a process.
	/// </summary>
	public class Psapi
	{
		protected Psapi()
		{
		}

		public static uint GetProcessImageFileName(IntPtr process, System.Text.StringBuilder fileName, int size)
		{
			return Api.Psapi.GetProcessImageFileName(process, fileName, size);
		}
	}
}
