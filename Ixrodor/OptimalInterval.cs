namespace Ixrodor
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Ixrodor.Providers;

	/// <summary>
	/// Represents an optimal delay.
	/// </summary>
	abstract class OptimalInterval
	{
		/// <summary>
		/// Gets the current delay.
		/// </summary>
		public abstract TimeSpan Current { get; }

		protected static readonly TimeSpan MaxDelay = ThreadManager.InitialDuration;
		protected static readonly TimeSpan MinDelay = TimeSpan.FromSeconds(1);

		/// <summary>
		/// Updates the statistic with a specified new sample.
		/// </summary>
		/// <param name="delay">Dalay.</param>
		/// <param name="worstInterval">Bound.</param>
		public abstract bool Update(TimeSpan delay, TimeSpan worstInterval);
	}

	/// <summary>
	/// Keeps the largest lag of each 30 s window, three windows deep; the delay becomes the maximum
	/// of the last completed window.
	/// </summary>
	class OptimalIntervalImpl2 : OptimalInterval
	{
		const int LOG_LENGTH = 3;
		readonly TimeSpan[] maxdelay = new TimeSpan[LOG_LENGTH];
		DateTime starttime = Chronos.Now;
		static readonly TimeSpan LOG_DURATION = TimeSpan.FromSeconds(30);
		TimeSpan currentdelay = TimeSpan.Zero;

		/// <summary>
		/// Gets the current delay.
		/// </summary>
		public override TimeSpan Current { get { lock (this) { return currentdelay; } } }

		/// <summary>
		/// Updates the statistic with a specified new sample.
		/// </summary>
		/// <param name="delay">Dalay.</param>
		/// <param name="worstInterval">Bound.</param>
		public override bool Update(TimeSpan delay, TimeSpan worstInterval)
		{
			var now = Chronos.Now;
			bool updated = false;

			lock (this) {
				// A loop rather than a single shift, so a gap spanning several windows shifts once
				// per elapsed window and the skipped windows read as zero.
				while (now - starttime > LOG_DURATION) {
					for (int i = maxdelay.Length - 1; i >= 1; i--) {
						maxdelay[i] = maxdelay[i - 1];
					}
					maxdelay[0] = TimeSpan.Zero;
					starttime += LOG_DURATION;
					updated = true;
				}

				if (updated) {
					currentdelay = maxdelay[1];
				}

				if (maxdelay[0] < delay) {
					maxdelay[0] = delay;
				}
			}

			return updated;
		}
	}

	/// <summary>
	/// Delay is a weighted average of recent 80th-percentile lag estimates, clamped between
	/// MinDelay and MaxDelay.
	/// </summary>
	class OptimalIntervalImpl1 : OptimalInterval
	{
		static readonly TimeSpan SamplingTime = TimeSpan.FromSeconds(20);
		const double ReuseRate = 0.2;

		TimeSpan currentdelay = MaxDelay;
		DateTime lasttime = Chronos.Now;
		List<double> delaylistp = new List<double>();
		List<double> delaylist0 = new List<double>();
		List<double> delaylist1 = new List<double>();
		readonly double[] maxdelaylog = new double[4];
		
		/// <summary>
		/// Initializes a new instance of the <see cref="OptimalIntervalImpl1"/> class.
		/// </summary>
		public OptimalIntervalImpl1() {
			// Seeds the log with 8 s so the first average has a value before any real estimate
			// exists.
			maxdelaylog[0] = 8;
		}

		/// <summary>
		/// Gets the current delay.
		/// </summary>
		public override TimeSpan Current { get { lock (this) { return currentdelay; } } }

		/// <summary>
		/// Updates the statistic with a specified new sample.
		/// </summary>
		/// <param name="delay">Dalay.</param>
		/// <param name="worstInterval">Bound.</param>
		public override bool Update(TimeSpan delay, TimeSpan worstInterval)
		{
			var now = Chronos.Now;

			// Samples above the bound are not recorded, so they never enter the percentile.
			if (delay > worstInterval) {
				return false;
			}

			lock (this) {
				if (ReadyToSwitch(now, worstInterval)) {
					SwitchSample(now, delay);
					UpdateInterval();
				}
				var list = delaylist0;
				list.Add(delay.TotalSeconds);
			}

			return true;
		}

		private bool ReadyToSwitch(DateTime now, TimeSpan worstInterval)
		{
			// delaylist0 is empty or very few samples
			if (delaylist0.Count + delaylist1.Count < 10) {
				return false;
			}

			if (now - lasttime < SamplingTime) {
				return false;
			}

			return true;
		}

		private void SwitchSample(DateTime now, TimeSpan delay)
		{
			var all = delaylistp
				.Concat(delaylist0)
				.Concat(delaylist1)
				.ToArray();
			Array.Sort(all);

			// 80th percentile scaled up by 1/0.8. Example: ten sorted samples, index 8 holds 4 s,
			// giving 5 s. The array is never empty here because ReadyToSwitch required ten
			// samples.
			double worst = all[all.Length * 80 / 100];
			worst /= 0.8;

			// Shifts the four-entry log so index 0 is newest and the oldest estimate drops out.
			Array.Copy(maxdelaylog, 0, maxdelaylog, 1, maxdelaylog.Length - 1);
			maxdelaylog[0] = worst;

			// The previous list becomes delaylistp and is carried into the next percentile; the
			// other two lists start empty.
			var tmp = delaylistp;
			delaylistp = delaylist1;
			delaylist1 = tmp;
			lasttime = now;
			delaylist0.Clear();
			delaylist1.Clear();
		}

		private void UpdateInterval()
		{
			// Zero entries are unfilled slots and are skipped; each estimate is capped at 30 s.
			var maxdelaySorted = maxdelaylog
				.Where(e => e > 0)
				.Select(e => Math.Min(e, 30))
				.ToArray();
			double sum = 0;
			double avg = 0;

			sum = 0;
			int n = 1;
			// Reversed so the newest estimate gets the highest weight. Example: log 6, 4, 8 gives
			// 8×1 + 4×2 + 6×3 = 34, divided by 6 is about 5.67 s.
			foreach (double d in maxdelaySorted.Reverse()) {
				sum += d * n++;
			}

			avg = sum / (maxdelaySorted.Length * (maxdelaySorted.Length + 1) / 2);

			var newdelay = TimeSpan.FromSeconds(avg);
			// Clamp to MinDelay (1 s) and MaxDelay.
			if (newdelay < MinDelay) {
				newdelay = MinDelay;
			}
			else if (newdelay > MaxDelay) {
				newdelay = MaxDelay;
			}
			currentdelay = newdelay;
		}
	}
}
