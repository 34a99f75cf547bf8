/*
 * Keeps distinct values with timestamps in a linked list, newest toward the head as Add inserts
 * them, plus a dictionary from each value to its node so lookups and removals need no scan. A
 * background thread, started by every public constructor, drops tail entries whose time plus the
 * duration has passed, and otherwise sleeps until the tail is due, for at most ten minutes. Add
 * wakes it through a shared event when a value is new; disposal sets that event, joins the thread
 * and closes the event. List and dictionary changes are made under a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace Ixrodor
{
	public class CacheList<T> : DisposableImpl
	{
		readonly Thread cleaner;
		readonly AutoResetEvent signal = new AutoResetEvent(false);
		readonly int maxsize = -1;
		readonly TimeSpan duration = TimeSpan.FromDays(365);

		readonly LinkedList<CacheEntry> list = new LinkedList<CacheEntry>();
		readonly Dictionary<T, LinkedListNode<CacheEntry>> dict = new Dictionary<T, LinkedListNode<CacheEntry>>();

		readonly string name = "CACHE:CLEN";

		/// <summary>
		/// Creates the cleaner but does not start it; each public constructor starts it only after
		/// setting its fields, so the thread reads the final name and duration.
		/// </summary>
		CacheList()
		{
			this.cleaner = new Thread(DoClean);
		}

		public CacheList(int maxsize, string name)
			: this()
		{
			this.maxsize = maxsize;
			this.name = name;
			cleaner.Start();
		}

		public CacheList(TimeSpan duration, string name)
			: this(duration, -1, name)
		{
		}

		public CacheList(TimeSpan duration, int maxsize, string name)
			: this()
		{
			this.duration = duration;
			this.maxsize = maxsize;
			this.name = name;
			cleaner.Start();
		}

		public CacheList(int maxsize)
			: this()
		{
			this.maxsize = maxsize;
			cleaner.Start();
		}

		public CacheList(TimeSpan duration)
			: this()
		{
			this.duration = duration;
			cleaner.Start();
		}

		protected override void DisposeImpl()
		{
			signal.Set();
			cleaner.JoinSafely();
			signal.Close();
		}

		void DoClean()
		{
			// The thread names itself and becomes a background thread, so it does not keep the
			// process alive.
			Thread.CurrentThread.Name = name;
			Thread.CurrentThread.IsBackground = true;

			while (!Disposed)
			{
				// This wait is kept when no entry remains, since nothing is then due.
				TimeSpan wt = TimeSpan.FromMinutes(5);
				while (list.Count > 0)
				{
					LinkedListNode<CacheEntry> e;
					lock (this)
					{
						e = list.Last;
						if (e == null)
							break;
						// Example: with a 30 second duration, an entry stamped 20 seconds ago is
						// kept and the wait becomes about 10 seconds; one stamped 40 seconds ago
						// is removed and the next tail entry is checked.
						if (e.Value.Time + duration < DateTime.Now)
						{
							dict.Remove(e.Value.Value);
							list.RemoveLast();
							continue;
						}
						else
						{
							wt = e.Value.Time + duration - DateTime.Now;
							break;
						}
					}
				}
				// A wait of exactly zero skips the sleep, and the scan runs again at once.
				if (wt>TimeSpan.Zero)
				{
					if (wt > TimeSpan.FromMinutes(10))
						wt = TimeSpan.FromMinutes(10);
					// Returns early when Add or disposal sets the signal; after disposal the outer
					// loop sees Disposed and ends.
					signal.WaitOne(wt, true);
				}
			}
		}

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		/// <summary>
		/// Returns whether the value is present, and moves its entry to the head with its original
		/// time unchanged.
		/// </summary>
		public bool Search(T value)
		{
			lock (this)
			{
				LinkedListNode<CacheEntry> e;
				if (!dict.TryGetValue(value, out e))
					return false;
				dict[value] = list.AddFirst(e.Value);
				list.Remove(e);
				return true;
			}
		}

		/// <summary>
		/// Returns true only for a value not yet present. A present value with a time not later
		/// than the stored one is left alone and gives false; one with a later time is moved to its
		/// new place and also gives false.
		/// </summary>
		public bool Add(T value, DateTime time)
		{
			lock (this)
			{
				LinkedListNode<CacheEntry> e;
				bool r;
				if (r = dict.TryGetValue(value, out e))
				{
					if (e.Value.Time >= time)
						return false;
					list.Remove(e);
				}

				CacheEntry ce = new CacheEntry(value, time);

				if (list.Count == 0)
					e = list.AddFirst(ce);
				else
				{
					// Walks from the head to the first entry older than the new time and inserts
					// before it. Example: times 10:05, 10:00 and a new 10:03 give 10:05, 10:03,
					// 10:00; an equal time goes after the entries already holding it.
					e = list.First;
					do
					{
						if (e.Value.Time < time)
							break;
						else
							e = e.Next;
					} while (e != null);
					if (e != null)
						e = list.AddBefore(e, ce);
					else
						e = list.AddLast(ce);
				}
				dict[value] = e;
				// The cleaner is woken once the new value is in the list, so it can time its
				// expiry.
				if (!r)
					signal.Set();
				return !r;
			}
		}

		public bool Add(T value)
		{
			return Add(value, DateTime.Now);
		}

		/// <summary>
		/// Takes out the newest item that match accepts.
		/// </summary>
		public bool PopLatest(Predicate<T> match, out T value)
		{
			lock (this)
			{
				// Scans from the head, so the first accepted value is the most recently placed
				// one; match runs while the lock is held.
				for (LinkedListNode<CacheEntry> n = list.First; n != null; n = n.Next)
					if (match(n.Value.Value))
					{
						value = n.Value.Value;
						dict.Remove(value);
						list.Remove(n);
						return true;
					}
			}
			value = default(T);
			return false;
		}

		public void Remove(T value)
		{
			lock (this)
			{
				LinkedListNode<CacheEntry> e;
				if (dict.TryGetValue(value, out e))
				{
					dict.Remove(value);
					list.Remove(e);
				}
			}
		}

		public DateTime GetLastUpdatedTime(T value)
		{
			return dict[value].Value.Time;
		}

		public T[] ToArray(int limit)
		{
			// A zero or negative limit gives an empty array; otherwise at most limit values, taken
			// from the head.
			T[] r = new T[Math.Max(0, Math.Min(limit, list.Count))];
			lock (this)
			{
				int i = 0;
				LinkedListNode<CacheEntry> n = list.First;
				while (n != null && i < r.Length)
				{
					r[i++] = n.Value.Value;
					n = n.Next;
				}
			}
			return r;
		}

		public T[] ToArray()
		{
			lock (this)
			{
				T[] r = new T[list.Count];
				int i = 0;
				for (LinkedListNode<CacheEntry> n = list.First; n != null; n = n.Next)
					r[i++] = n.Value.Value;
				return r;
			}
		}

		/// <summary>
		/// A struct, so Search copies it into the new head node.
		/// </summary>
		struct CacheEntry
		{
			public T Value;
			public DateTime Time;

			public CacheEntry(T value, DateTime time)
			{
				Value = value;
				Time = time;
			}
		}
	}
}
