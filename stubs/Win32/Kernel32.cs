// Stand-in for the Windows API's kernel32.dll (performance counter, thread priority, processes and
// their handles), for Mono on Linux where it does not exist. The performance counter is the
// Stopwatch's; a process handle is an entry of a table in this process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Ixrodor.Stubs.Win32Api
{
	public static class Kernel32
	{
		public const int THREAD_PRIORITY_HIGHEST = 2;

		/// <summary>
		/// The pseudo handle of the calling thread.
		/// </summary>
		private static readonly IntPtr currentThread = (IntPtr)(-2);

		public static bool QueryPerformanceCounter(out long count)
		{
			count = Stopwatch.GetTimestamp();
			return true;
		}

		public static bool QueryPerformanceFrequency(out long frequency)
		{
			frequency = Stopwatch.Frequency;
			return true;
		}

		public static IntPtr GetCurrentThread()
		{
			return currentThread;
		}

		/// <summary>
		/// Only the calling thread's priority can be set; time-critical and above is Highest.
		/// </summary>
		public static bool SetThreadPriority(IntPtr thread, int priority)
		{
			if (thread != currentThread)
				return false;
			Thread.CurrentThread.Priority =
				priority >= THREAD_PRIORITY_HIGHEST ? ThreadPriority.Highest :
				priority > 0 ? ThreadPriority.AboveNormal :
				priority == 0 ? ThreadPriority.Normal :
				priority > -2 ? ThreadPriority.BelowNormal : ThreadPriority.Lowest;
			return true;
		}

		public static uint GetCurrentProcessId()
		{
			return (uint)Process.GetCurrentProcess().Id;
		}

		private static readonly Dictionary<IntPtr, int> processes = new Dictionary<IntPtr, int>();
		private static int lastHandle = 0x4000;

		/// <summary>
		/// A handle to a running process, or zero when there is no such process.
		/// </summary>
		public static IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, uint processId)
		{
			try
			{
				Process.GetProcessById((int)processId).Dispose();
			}
			catch (ArgumentException)
			{
				return IntPtr.Zero;
			}
			lock (processes)
			{
				var handle = (IntPtr)(lastHandle += 4);
				processes.Add(handle, (int)processId);
				return handle;
			}
		}

		internal static bool TryGetProcessId(IntPtr handle, out int processId)
		{
			lock (processes)
				return processes.TryGetValue(handle, out processId);
		}

		public static bool CloseHandle(IntPtr handle)
		{
			lock (processes)
				return processes.Remove(handle);
		}
	}
}
