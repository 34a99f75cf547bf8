namespace Ixrodor
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using Ixrodor.Providers;

	/// <summary>
	/// Defines a delay handler.
	/// </summary>
	/// <param name="scheduler">Invoker.</param>
	/// <param name="measuringDelay">Delay measured from the comments' arrival.</param>
	/// <param name="schedulingDelay">Delay the comments are shown with.</param>
	public delegate void DelayHandler(DataScheduler scheduler, TimeSpan measuringDelay, TimeSpan schedulingDelay);

	/// <summary>
	/// Represents a command scheduler.
	/// </summary>
	public class DataScheduler : DisposableImpl
	{
		readonly DataManager manager;
		readonly Thread threadPost;
		readonly EventWaitHandle signalReceive = Chronos.CreateAutoResetEvent(false);
		readonly List<QueuedItem> queue = new List<QueuedItem>();

		MessageFilter onEnqueue;
		MessageHandler onSchedule;
		DelayHandler onUpdateDelayPrep;
		DelayHandler onUpdateDelayDone;

		/// <summary>
		/// Occurs when a message has enqueued.
		/// </summary>
		public event MessageFilter OnEnqueue {
			add { onEnqueue += value; }
			remove { onEnqueue -= value; }
		}

		/// <summary>
		/// Occurs when receiving a message scheduled.
		/// </summary>
		public event MessageHandler OnSchedule {
			add { onSchedule += value; }
			remove { onSchedule -= value; }
		}

		/// <summary>
		/// Occurs when an optimal delay will be updated.
		/// </summary>
		public event DelayHandler OnUpdateDelayPrep {
			add { onUpdateDelayPrep += value; }
			remove { onUpdateDelayPrep -= value; }
		}

		/// <summary>
		/// Occurs when an optimal delay was updated.
		/// </summary>
		public event DelayHandler OnUpdateDelayDone {
			add { onUpdateDelayDone += value; }
			remove { onUpdateDelayDone -= value; }
		}

		/// <summary>
		/// Gets the maximum of delay.
		/// </summary>
		public static readonly TimeSpan MaxDelay = ThreadManager.InitialDuration;

		readonly OptimalInterval interval = new OptimalIntervalImpl1();

		// The delay kept by SetManualDelay; null follows the measured one.
		TimeSpan? fixedDelay;

		/// <summary>
		/// Gets the current delay.
		/// </summary>
		public TimeSpan CurrentDelay { get { return fixedDelay ?? interval.Current; } }

		/// <summary>
		/// Gets whether the delay is kept at a fixed value instead of following the measured one.
		/// </summary>
		public bool ManualDelay { get { return fixedDelay.HasValue; } }

		/// <summary>
		/// Keeps the delay at a fixed value, or with null follows the measured delay again.
		/// </summary>
		public void SetManualDelay(TimeSpan? delay)
		{
			FireUpdateDelayPrep();
			fixedDelay = delay;
			FireUpdateDelayDone();
			signalReceive.Set();
		}

		/// <summary>
		/// Gets or sets whether comments later than the delay allows are scheduled as well.
		/// </summary>
		public bool ScheduleAllComments { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Nicort.DataScheduler"/> class.
		/// </summary>
		/// <param name="manager">Target manager.</param>
		public DataScheduler(DataManager manager) {
			this.manager = manager;
			this.manager.OnReceiveMessage += manager_OnReceive;

			threadPost = Chronos.CreateThread(DoPostComment);
		}

		/// <summary>
		/// Performs tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		protected override void DisposeImpl()
		{
			manager.OnReceiveMessage -= manager_OnReceive;
			// Set the signal before joining so the post thread leaves any wait and sees Disposed;
			// the handle is closed only after the thread has ended.
			signalReceive.Set();
			threadPost.JoinSafely();
			signalReceive.Close();
		}

		private TimeSpan RetrieveInterval
		{
			get {
				if (manager.ChannelManager != null) {
					return manager.ChannelManager.Duration;
				}
				return MaxDelay;
			}
		}

		/// <summary>
		/// Raises the <see cref="Nicort.DataScheduler"/> of UpdateDelayPrep event.
		/// </summary>
		private void FireUpdateDelayPrep()
		{
			if (onUpdateDelayPrep != null) {
				onUpdateDelayPrep(this, interval.Current, CurrentDelay);
			}
		}

		/// <summary>
		/// Raises the <see cref="Nicort.DataScheduler"/> of UpdateDelayDone event.
		/// </summary>
		private void FireUpdateDelayDone()
		{
			if (onUpdateDelayDone != null) {
				onUpdateDelayDone(this, interval.Current, CurrentDelay);
			}
		}

		/// <summary>
		/// Raises the OnSchedule event.
		/// </summary>
		private void FireSchedule(Message msg)
		{
			if (onSchedule != null) {
				onSchedule(msg);
			}
		}

		private void manager_OnReceive(Message msg)
		{
			// Only Notice and Warning are timed and delayed; every other type goes straight to
			// OnSchedule without entering the queue.
			switch (msg.Type) {
			case MessageType.Notice:
			case MessageType.Warning:
				break;
			default:
				FireSchedule(msg);
				return;
			}

			var now = Chronos.Now;
			// Arrival lag: how long after its adjusted local post time the comment reached us.
			// Example: posted 10:00:03, now 10:00:08 gives 5 s.
			var delay = now - manager.GetLocalTime(msg);
			// Update ignores samples above the retrieve interval, so such lags leave the delay
			// unchanged.
			var updated = interval.Update(delay, RetrieveInterval);
			if (updated) {
				FireUpdateDelayDone();
			}

			double currentDelay = CurrentDelay.TotalSeconds;
			var worstDelay = RetrieveInterval.TotalSeconds;
			// A comment older than both the poll interval and the current delay would already be
			// past due (example: worst 10 s, current 4 s, lag 12 s), unless all comments are
			// scheduled. The filter is told so and decides; without one it is dropped.
			bool isSlowMessage = delay.TotalSeconds > Math.Max(worstDelay, currentDelay) && !ScheduleAllComments;
			if (isSlowMessage && onEnqueue == null) {
				return;
			}

			var localTime = manager.GetLocalTime(msg);
			// A filter may replace the message or set it to null to discard it; a replacement is
			// queued with the original local time.
			if (onEnqueue != null) {
				onEnqueue(ref msg, isSlowMessage);
				if (msg == null) {
					return;
				}
			}

			lock (queue) {
				var item = new QueuedItem(msg, localTime);
				queue.Add(item);
			}
			// Wakes the post thread so it recomputes its wait with the new item included.
			signalReceive.Set();
		}

		/// <summary>
		/// Ordered by local time only, so Sort puts the oldest comment first.
		/// </summary>
		struct QueuedItem : IComparable<QueuedItem>
		{
			public readonly Message Message;
			public readonly DateTime Time;

			public QueuedItem(Message msg, DateTime time) {
				Message = msg;
				Time = time;
			}

			public int CompareTo(QueuedItem other)
			{
				return Time.CompareTo(other.Time);
			}
		}

		/// <summary>
		/// Starts the thread that delivers scheduled messages.
		/// </summary>
		public void Start()
		{
			threadPost.Start();
		}

		/// <summary>
		/// Starts the thread that delivers scheduled messages.
		/// </summary>
		public void PrepareAndStartOrError()
		{
			Start();
		}

		/// <summary>
		/// Stops delivering and releases the thread without waiting for it.
		/// </summary>
		public void ShutdownAsync()
		{
			ThreadPool.QueueUserWorkItem(state => Dispose());
		}

		/// <summary>
		/// Delivers queued messages once their delay has elapsed (main loop).
		/// </summary>
		private void DoPostComment()
		{
			Thread.CurrentThread.Name = "SCHED:DoPostComment";
			Thread.CurrentThread.IsBackground = true;

			var localQueue = new List<QueuedItem>();

			while (!Disposed) {
				// The unlocked count is only a hint; copy and clear happen together under the
				// lock, so nothing added meanwhile is lost.
				if (queue.Count > 0) {
					lock (queue) {
						localQueue.AddRange(queue);
						queue.Clear();
					}
					localQueue.Sort();
				}

				while (localQueue.Count > 0) {
					var item = localQueue[0];
					// Due time is local time plus the current delay, read on each pass so a
					// changed delay also applies to items already queued.
					if (item.Time + CurrentDelay <= Chronos.Now) {
						localQueue.RemoveAt(0);
						FireSchedule(item.Message);
						continue;
					}
					break;
				}

				// Nothing pending: sleep until an enqueue or dispose sets the signal.
				if (localQueue.Count == 0) {
					signalReceive.WaitOne();
				}
				else {
					// Wait until the head item is due; an arrival or dispose ends the wait early.
					// If the time is already reached the loop retries at once.
					var next = localQueue[0].Time + CurrentDelay - Chronos.Now;
					if (next > TimeSpan.Zero) {
						signalReceive.WaitOne(next, true);
					}
				}
			}
		}
	}
}
