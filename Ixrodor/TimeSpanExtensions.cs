using System;

namespace Ixrodor
{
	/// <summary>
	/// TimeSpan times and by a real number, which net48 lacks; rounded to whole ticks.
	/// </summary>
	public static class TimeSpanExtensions
	{
		public static TimeSpan Multiply(this TimeSpan span, double factor)
		{
			return TimeSpan.FromTicks((long)Math.Round(span.Ticks * factor));
		}

		public static TimeSpan Divide(this TimeSpan span, double divisor)
		{
			return TimeSpan.FromTicks((long)Math.Round(span.Ticks / divisor));
		}
	}
}
