/*
 * A background thread repeatedly refreshes the board's article list and keeps a small set of
 * monitored threads pointed at the articles gaining comments fastest. Each pass drops monitors
 * whose thread has terminated or left the board. It then ranks articles by comment growth since
 * the previous snapshot, reloads monitors whose rank improved, and adds at most one new article,
 * evicting the worst-ranked monitor when the set is full. Start launches the loop, and disposal
 * wakes and joins it. Waits between passes are 3, 5, 5, 10, 10 and 20 seconds, then 30 seconds
 * each, and GiveChanceToUpdate cuts the current wait short.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;


namespace Ixrodor {
	/// <summary>
	/// Volatile スレッドに読み込みスレッドが変動的に対応することを追跡
	/// </summary>
	public class ThreadTracer : DisposableImpl {

		public static readonly TimeSpan Duration = TimeSpan.FromSeconds(20);

		/// <summary>
		/// 同時に監視するスレッドの最大数
		/// </summary>
		public const int MAX_MONITORING_COUNT = 2;
		private readonly ThreadManager manager;
		private readonly Thread threadKeep;
		/// <summary>
		/// Wakes the keep thread early; set by disposal and by GiveChanceToUpdate.
		/// </summary>
		private readonly AutoResetEvent signalReload = new AutoResetEvent(false);
		/// <summary>
		/// Counters are incremented with Interlocked and published through ReportStatus.
		/// </summary>
		private int perf_thread_dropped;
		private int perf_thread_switch;

		#region " コンストラクタ、デストラクタ "

		public ThreadTracer(ThreadManager manager) {
			this.manager = manager;
			threadKeep = new Thread(DoKeepThread);
		}
		/// <summary>
		/// The signal is set before joining so the keep thread stops waiting at once, and the event
		/// is closed only after that thread has exited.
		/// </summary>
		protected override void DisposeImpl() {
			signalReload.Set();
			threadKeep.JoinSafely();
			signalReload.Close();
		}

		#endregion



		/// <summary>
		/// 非同期処理を開始
		/// </summary>
		public void Start() {
			threadKeep.Start();
		}

		private TimeSpan timeDifference = TimeSpan.Zero;

		private void DoKeepThread() {

			Thread.CurrentThread.Name = "2CH:DoKeepThread";
			Thread.CurrentThread.IsBackground = true;

			Dictionary<string, ArticleInfo> prev = null;
			Queue<int> time = new Queue<int>();
			time.Enqueue(3); // 3sec
			time.Enqueue(5); // 5sec
			time.Enqueue(5); // 5sec
			time.Enqueue(10);
			time.Enqueue(10);
			time.Enqueue(20);

			while (!Disposed) {
				try {
					// The returned snapshot becomes the baseline for the next pass; if the call
					// throws, prev keeps its older value.
					prev = DoKeepThreadInternal(prev);
				}
				catch { // 何か起こっても絶対落ちない対策
				}
				signalReload.WaitOne(TimeSpan.FromSeconds(time.Count > 0 ? time.Dequeue(): 30), true);
			}
		}
		/// <summary>
		/// The first pass only stores a snapshot, because velocity needs two snapshots to compare.
		/// </summary>
		private Dictionary<string, ArticleInfo> DoKeepThreadInternal(Dictionary<string, ArticleInfo> prev) {

			Dictionary<string, ArticleInfo> next = null;
			{ // update articles info.
				// Up to ten attempts are made; a WebException retries, and other exceptions
				// propagate to the outer loop.
				for (int i = 0; i < 10; i++) {
					try {
						manager.Board.UpdateArticleList();
						next = manager.Board.Articles.ToDictionary(e => e.Key);
					} catch (WebException) {
						continue;
					}
					break;
				}
				if (next == null)
					throw new IOException();

				if (prev == null)
					return next;
			}

			// 終了したスレッド、板から消えたスレッドの monitor を除く

			List<string> dropped = new List<string>();
			{
				var monitsors = manager.GetMonitorList();
				// Dropped keys are recorded so MaintainMonitoringThreads does not rejoin them in
				// the same pass.
				foreach (var monitor in monitsors.Where(e => e.IsTerminated || !next.ContainsKey(e.Article.Key))) {
					Interlocked.Increment(ref perf_thread_dropped);
					dropped.Add(monitor.Article.Key);
					manager.RemoveArticle(monitor, "over");
				}
			}

			// The list is read again after the removals so it no longer contains dropped monitors.
			var monitors = manager.GetMonitorList();
			var velocity = GetArticleVelocity(prev, next);
			var ordered = UpdateArticleRank(velocity);

			MaintainMonitoringThreads(monitors, ordered, dropped);

			return next;
		}

		/// <summary>
		/// Velocity is the comment gain, e.g. 120 to 150 gives 30, while articles new to the board
		/// get -1.
		/// </summary>
		private Dictionary<ArticleInfo, int> GetArticleVelocity(Dictionary<string, ArticleInfo> prev, Dictionary<string, ArticleInfo> next) {
			Dictionary<ArticleInfo, int> velocity = new Dictionary<ArticleInfo, int>();
			foreach (var key in next.Keys) {
				if (prev.ContainsKey(key))
					velocity[next[key]] = next[key].CommentCount - prev[key].CommentCount;
				else
					velocity[next[key]] = -1;
			}
			return velocity;
		}
		private ArticleInfo[] UpdateArticleRank(Dictionary<ArticleInfo, int> velocity) {

			List<ArticleInfo> ordered = velocity.Keys.ToList();
			// The comparison is negated, so the highest velocity comes first.
			ordered.Sort((e1, e2) => - velocity[e1].CompareTo(velocity[e2]));

			Dictionary<ArticleInfo, int> rank = new Dictionary<ArticleInfo, int>();
			// Tied velocities share a rank and the next distinct velocity takes its index, e.g.
			// velocities 30, 30, 12 give ranks 0, 0, 2.
			rank[ordered[0]] = 0;
			for (int i = 1; i < ordered.Count; i++) {
				int previous_rank = rank[ordered[i - 1]];
				if (velocity[ordered[i]] == velocity[ordered[i - 1]]) {
					rank[ordered[i]] = previous_rank;
				}
				else {
					rank[ordered[i]] = i;
				}
			}

			// monitor 中スレッドのランクの更新
			foreach (var monitor in manager.GetMonitorList()) {
				int rank_updated;
				if (rank.TryGetValue(monitor.Article.ArticleInfo, out rank_updated)) {
					int rank_old = monitor.Rank;
					monitor.Rank = rank_updated;
					// A lower rank number is better, so only an improvement triggers an immediate
					// reload.
					if (rank_updated < rank_old) // rank 良くなった場合
						monitor.Reload();
				}
			}

			return ordered.ToArray();
		}

		private void MaintainMonitoringThreads(ThreadMonitor[] monitors, ArticleInfo[] ordered, ICollection<string> dropped) {

			// After sorting, monitors[0] is the best-ranked and the last element is the eviction
			// candidate.
			Array.Sort(monitors, (e1, e2) => e1.Rank.CompareTo(e2.Rank));
			bool drop_and_next = false;
			if (monitors.Length < MAX_MONITORING_COUNT) {
				drop_and_next = true;
			}
			else {
				int min_rank = monitors[0].Rank;
				int max_rank = monitors[monitors.Length - 1].Rank;
				// A full set is kept while a monitor holds rank 0 and none ranks 16 or worse.
				drop_and_next = min_rank > 0 || max_rank >= 16;
				if (!drop_and_next) {
					return;
				}
				Interlocked.Increment(ref perf_thread_switch);
			}

			// Candidates must have fewer than 980 comments and must be neither monitored nor
			// dropped this pass; only the best one is joined because of the break.
			foreach (var article in ordered.Where(e => e.CommentCount < 980 && ! monitors.Select(x => x.Article.ArticleInfo).Contains(e) && ! dropped.Contains(e.Key))) {
				if (monitors.Length >= MAX_MONITORING_COUNT) {
					var monitor = monitors[monitors.Length - 1];
					manager.RemoveArticle(monitor, "drop");
				}
				manager.JoinArticle(article);
				
				break;
			}
		}

		private string GetNumberTextWithSuffix(int n) {
			if ((n % 100 == 11) || (n % 100 == 12) || (n % 100 == 13))
				return n + "th";
			switch (n % 10) {
				case 1:
					return n + "st";
				case 2:
					return n + "nd";
				case 3:
					return n + "rd";
				default:
					return n + "th";
			}
		}

		/// <summary>
		/// 内部処理待ち時間を次回に持ち越さずに処理を行う
		/// </summary>
		internal void GiveChanceToUpdate() {
			signalReload.Set();
		}

		public void ReportStatus(Dictionary<string, string> dict) {
			dict["2ch:dropped"] = perf_thread_dropped.ToString();
			dict["2ch:switched"] = perf_thread_switch.ToString();
		}

	}
}
