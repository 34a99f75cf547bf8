/*
 * Holds each received message back until its local time plus a delay has passed, then republishes
 * it through OnSchedule. The receive handler stamps each message with a due time, adds it to a
 * sorted shared queue and signals the posting thread. For comment and retransmission messages, it
 * also records how late they arrived to set a target delay. The posting thread moves queued items
 * into a private buffer, fires the due ones in time order, then waits for the next due time or a
 * new arrival. Start must run before anything is posted, and UpdateDelay eases CurrentDelay toward
 * the target.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Linq;

namespace Ixrodor
{
	class DataScheduler : DisposableImpl
	{
		public event MessageHandler OnSchedule;

		public static readonly TimeSpan MaxDelay = ThreadManager.Duration;
		public static readonly TimeSpan MinDelay = TimeSpan.FromSeconds(1);
		public TimeSpan CurrentDelay = MaxDelay;
		public TimeSpan TargetDelay = MaxDelay;

		readonly DataManager manager;
		readonly AutoResetEvent signalReceive = new AutoResetEvent(false);
		readonly List<QueuedItem> queue = new List<QueuedItem>();
		/// <summary>
		/// Keeps at most 256 latency samples, in seconds; their average sets TargetDelay.
		/// </summary>
		readonly Queue<double> delaylog = new Queue<double>();

		readonly Thread threadPost;

		public DataScheduler(DataManager manager)
		{
			this.manager = manager;
			this.manager.OnReceive += manager_OnReceive;
			threadPost = new Thread(DoPostComment);
		}

		protected override void DisposeImpl()
		{
			// Set wakes the posting thread from WaitOne before Join waits for it to end.
			if (threadPost.ThreadState != System.Threading.ThreadState.Unstarted)
			{
				signalReceive.Set();
				threadPost.Join();
			}
			signalReceive.Close();
		}

		private void manager_OnReceive(Message msg)
		{
			// The due time uses CurrentDelay as it is on arrival, so later delay changes do not
			// move items already queued.
			var queueditem = new QueuedItem(msg, manager.GetLocalTime(msg) + CurrentDelay);
			lock (queue)
			{
				queue.Add(queueditem);
				queue.Sort();
			}
			signalReceive.Set();

			if (MessageType.Comment == msg.Type || MessageType.Retransmission == msg.Type)
			{
				lock (delaylog)
				{
					if (delaylog.Count >= 256)
					{
						delaylog.Dequeue();
					}
					delaylog.Enqueue((DateTime.Now - manager.GetLocalTime(msg)).TotalSeconds);
					// The target is twice the mean latency, clamped to MinDelay and MaxDelay; a
					// mean of 1.5 s gives 3 s.
					TargetDelay = TimeSpan.FromSeconds(delaylog.Average() * 2);
					if (TargetDelay < MinDelay)
					{
						TargetDelay = MinDelay;
					}
					else if (TargetDelay > MaxDelay)
					{
						TargetDelay = MaxDelay;
					}
				}
			}
		}

		public void Start()
		{
			threadPost.Start();
			(new Thread(DoFrequentlyPost)).Start(this);
		}

		private void DoFrequentlyPost(object arg)
		{
			Thread.CurrentThread.Name = "Scheduler Frequently Worker";
			Thread.CurrentThread.IsBackground = true;

			while (!manager.Disposed)
			{
				// Reports the current delay once every 60 seconds until the manager is disposed.
				OnSchedule(new Message(MessageType.Information, "<" + CurrentDelay.TotalSeconds.ToString("0.0") + "s delay>"));
				Thread.Sleep(TimeSpan.FromSeconds(60));
			}
		}

		private void DoPostComment()
		{
			Thread.CurrentThread.Name = "Post Comments to OverlayForm";
			Thread.CurrentThread.IsBackground = true;

			var buffer = new List<QueuedItem>();
			while (!Disposed)
			{
				if (queue.Count > 0)
				{
					lock (queue)
					{
						buffer.AddRange(queue);
						queue.Clear();
					}
					buffer.Sort();
				}

				// The buffer is sorted, so stopping at the first item not yet due leaves only
				// later items behind.
				while (buffer.Count > 0)
				{
					var item = buffer[0];
					if (item.Time <= DateTime.Now)
					{
						buffer.RemoveAt(0);
						OnSchedule(item.Message);
					}
					else
					{
						break;
					}
				}

				// With nothing pending, it waits for an arrival; otherwise it wakes at the
				// earliest due time or on an arrival, whichever comes first.
				if (buffer.Count == 0)
				{
					signalReceive.WaitOne();
				}
				else
				{
					var waitfor = buffer[0].Time - DateTime.Now;
					if (waitfor > TimeSpan.Zero)
					{
						signalReceive.WaitOne(waitfor, true);
					}
				}
			}
		}

		public TimeSpan UpdateDelay(out TimeSpan td)
		{
			TimeSpan d;
			lock (delaylog)
			{
				d = TargetDelay - CurrentDelay;
				td = TargetDelay;
				// Each call closes 1/64 of the gap: a current delay of 10 s with a target of 74 s
				// becomes 11 s.
				return CurrentDelay += TimeSpan.FromSeconds(d.TotalSeconds / 64);
			}
		}

		struct QueuedItem : IComparable<QueuedItem>
		{
			public Message Message;
			public DateTime Time;
			public QueuedItem(Message msg, DateTime time)
			{
				Message = msg;
				Time = time;
			}

			/// <summary>
			/// Orders items only by due time, so Sort puts the earliest first.
			/// </summary>
			public int CompareTo(QueuedItem other)
			{
				return Time.CompareTo(other.Time);
			}
		}
	}
}
