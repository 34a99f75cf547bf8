// Stand-in for the Windows API's winmm.dll (timer resolution), for Mono on Linux where it does not
// exist. Linux timers already have a fine resolution, so a period is only counted.
using System.Threading;

namespace Ixrodor.Stubs.Win32Api
{
	public static class Winmm
	{
		public const uint TIMERR_NOERROR = 0, TIMERR_NOCANDO = 97;

		private static int requests;

		public static uint timeBeginPeriod(uint period)
		{
			if (period == 0)
				return TIMERR_NOCANDO;
			Interlocked.Increment(ref requests);
			return TIMERR_NOERROR;
		}

		public static uint timeEndPeriod(uint period)
		{
			if (period == 0 || Interlocked.Decrement(ref requests) < 0)
			{
				Interlocked.Increment(ref requests);
				return TIMERR_NOCANDO;
			}
			return TIMERR_NOERROR;
		}
	}
}
