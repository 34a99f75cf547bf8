/*
 * Delays comments and delivers them in time order to a ReceiveMessage receptor from one background
 * thread. QueueMessage drops any board/thread/number key it has already seen. It stamps each new
 * body with its comment time plus DURATION, adds it to the shared queue under a lock and signals
 * the event. The worker drains that queue into a private list, sends every item that is already
 * due, then sleeps until the next due time or a new signal. InterruptMessage skips the queue and
 * sends system lines at once. The worker stops once disposal or the receptor makes Ready false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ixrodor
{
    internal class DataManager : IDisposable
    {
        /// <summary>
        /// Used both as the display delay here and as the poll interval of DataProvider's readers;
        /// a comment stamped 12:00:00 becomes due at 12:00:10.
        /// </summary>
        public static TimeSpan DURATION = TimeSpan.FromSeconds(10);

        private readonly ReceiveMessage receptor;
        private readonly AutoResetEvent receiveComment = new AutoResetEvent(false);
        private readonly List<QueuedItem> queue = new List<QueuedItem>();
        /// <summary>
        /// Holds keys such as "news/123/5" once queued, so the same comment read on a later poll is
        /// not queued twice.
        /// </summary>
        private readonly Dictionary<string, DateTime> cache = new Dictionary<string, DateTime>();
        private readonly Thread threadPost;
        private bool disposed = false;

        /// <summary>
        /// Ordering by due time lets List.Sort put the earliest deliverable item at index 0, which
        /// the worker relies on.
        /// </summary>
        private struct QueuedItem : IComparable<QueuedItem>
        {
            public DateTime Time;
            public string[] Body;

            public QueuedItem(DateTime time, string[] body)
            {
                this.Time = time;
                this.Body = body;
            }

            public int CompareTo(QueuedItem other)
            {
                return this.Time.CompareTo(other.Time);
            }
        }

        public DataManager(ReceiveMessage receptor)
        {
            this.receptor = receptor;
            this.threadPost = new Thread(DoPostComment);
            this.threadPost.Name = "Post comments to the overlay form";
            this.threadPost.IsBackground = true;
            this.threadPost.Start();
        }

        /// <summary>
        /// Setting disposed first makes Ready false, Set wakes a worker blocked in WaitOne so it
        /// can see that, and Join waits for it to end.
        /// </summary>
        public void Dispose()
        {
            this.disposed = true;
            this.threadPost.Abort();
            this.receiveComment.Set();
            this.threadPost.Join();
        }

        public bool Ready
        {
            get { return !this.disposed && this.receptor.ReadyToReceive; }
        }

        public void InterruptMessage(string line)
        {
            if (this.disposed)
            {
                return;
            }

            this.receptor.Receive(MessageType.System, line);
        }
        public void QueueMessage(string board, string thread, string number, DateTime time, string[] body)
        {
            if (this.disposed)
            {
                return;
            }

            string key = board + "/" + thread + "/" + number;
            if (!this.cache.ContainsKey(key))
            {
                this.cache[key] = DateTime.Now;

                lock (this.queue)
                {
                    // The stored time is the due time, not the comment time.
                    this.queue.Add(new QueuedItem(time.Add(DURATION), body));
                    this.queue.Sort();
                    this.receiveComment.Set();
                }
            }
        }

        private void DoPostComment()
        {
            List<QueuedItem> locallist = new List<QueuedItem>();

            while (this.Ready)
            {
                // Copying then clearing under the lock means Receive runs outside the lock, so
                // QueueMessage is not blocked during delivery.
                if (this.queue.Count > 0)
                {
                    lock (this.queue)
                    {
                        locallist.AddRange(this.queue);
                        this.queue.Clear();
                    }
                    // Re-sorting merges newly drained items with ones still waiting from earlier
                    // passes.
                    locallist.Sort();
                }

                // Because the list is sorted, delivery stops at the first item not yet due.
                while (locallist.Count > 0)
                {
                    var front = locallist[0];
                    if (front.Time <= DateTime.Now)
                    {
                        locallist.RemoveAt(0);
                        this.receptor.Receive(MessageType.Normal, front.Body);
                    } else
                    {
                        break;
                    }
                }

                if (locallist.Count == 0)
                {
                    // With nothing pending, waits until QueueMessage or Dispose sets the event.
                    this.receiveComment.WaitOne();
                } else
                {
                    // If the front item is due in 4 s, waits up to 4 s; an earlier new item wakes
                    // it sooner, and a non-positive wait loops straight away.
                    TimeSpan wait = locallist[0].Time - DateTime.Now;
                    if (wait > TimeSpan.Zero)
                    {
                        this.receiveComment.WaitOne(wait, true);
                    }
                }
            }
        }
    }
}
