/*
 * Runs a background loop that rereads a board's thread menu and, whenever it differs from the
 * previous read, drops terminated articles, applies the filters and ranks the rest into keep
 * candidates offered to subscribers. Start launches the loop, Migrate cuts its current wait short,
 * and disposal joins it along with the wait handle it sleeps on. Sleeps between reads come from a
 * queue of intervals, defaulting to 60 seconds when the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ixrodor.Providers
{
	public sealed class ThreadTracer : DisposableImpl
	{

		// スレッドメニュー検索の処理を行うオブジェクトです。
		private readonly Board board;
		/// <summary>
		/// フィルター検索の処理を行うオブジェクトです。
		/// </summary>
		private readonly FilterStrategy[] filters;

		/// <summary>
		/// 検索結果をランキングの処理を行うオブジェクトです。
		/// </summary>
		private readonly RankingStrategy ranker;

		/// <summary>
		/// スレッド取捨の処理を行います。
		/// </summary>
		private readonly Thread threadKeep;

		/// <summary>
		/// 現在のスレッドキープの候補スレッドメニューと前回のスレッドメニューを比較した結果を表します。
		/// 真の場合スレッドメニューの更新中を暗示しています。(誤検知を含みます。)
		/// </summary>
		private bool migrating;
		/// <summary>
		/// スレッドキープの候補を表わします。
		/// </summary>
		private MonitoringArticle[] candidates;

		/// <summary>
		/// スレッドキープの移行をトリガーするイベントです。
		/// </summary>
		public event TraceHandler OnChangeCandidates;

		/// <summary>
		/// Occurs when a read of the thread menu timed out, with how many did in a row.
		/// </summary>
		public event TimeoutHandler<Board> OnMenuTimeout;

		/// <summary>
		/// Counts consecutive timed-out menu reads; reset once a read gets a response.
		/// </summary>
		private int chainMenuTimeout;

		/// <summary>
		/// スレッド取捨の通知を待機するイベントハンドラです。
		/// </summary>
		private readonly EventWaitHandle signalMigrate = Chronos.CreateAutoResetEvent(false);

		public ThreadTracer(Board board, FilterStrategy filter, RankingStrategy ranker)
		{
			this.board = board;
			this.filters = new FilterStrategy[] { filter };
			this.ranker = ranker;
			this.threadKeep = Chronos.CreateThread(this.DoKeepThread);
		}

		protected override void DisposeImpl() { threadKeep.JoinSafely(signalMigrate, this); }

		/// <summary>
		/// 現在のスレッドキープの候補スレッドメニューと前回のスレッドメニューを比較した結果を取得します。
		/// 真の場合スレッドメニューの更新中を暗示しています。(誤検知を含みます。)
		/// </summary>
		public bool Migrating { get { return this.migrating; } }

		public void Start() { threadKeep.Start(); }

		private void DoKeepThread()
		{
			Thread.CurrentThread.Name = "2CH:DoKeepThread";
			Thread.CurrentThread.IsBackground = true;
			// The first five waits are 10, 10, 10, 15 and 15 seconds; later changes or errors
			// queue more.
			Queue<TimeSpan> retryWaits = new Queue<TimeSpan>();
			retryWaits.Enqueue(TimeSpan.FromSeconds(10));
			retryWaits.Enqueue(TimeSpan.FromSeconds(10));
			retryWaits.Enqueue(TimeSpan.FromSeconds(10));
			retryWaits.Enqueue(TimeSpan.FromSeconds(15));
			retryWaits.Enqueue(TimeSpan.FromSeconds(15));
			MonitoringArticle[] prev = null;
			while (!this.Disposed)
			{
				// Cleared only after a full successful pass, so it stays true during a read and
				// after a failed one.
				migrating = true;
				try
				{
					ArticleMenu menu;
					BoardSnapshot visit;
					// Retries at once until the menu has a response; a timeout increments the
					// chain count only when an OnMenuTimeout handler is attached.
					do
					{
						visit = ((SnapshotContainer<BoardSnapshot>)board).CreateSnapshot();
						menu = visit.Menu;
						var web = menu.Error as System.Net.WebException;
						if ((menu.Error is TimeoutException || web != null && web.Status == System.Net.WebExceptionStatus.Timeout) && OnMenuTimeout != null)
							OnMenuTimeout(board, ++chainMenuTimeout);
					} while (!menu.HasResponse);
					chainMenuTimeout = 0;
					MonitoringArticle[] next = menu.Select(item => new MonitoringArticle(item, board.Service.FindArticle(item.Key))).ToArray();
					// The first pass only records prev; candidates are recomputed when the menu's
					// order or membership changes, compared by Info.
					if (prev != null && !prev.SequenceEqual(next, new ArticleComparator()))
					{
						bool updated = this.KeepThread(prev, next);
						if (updated)
						{
							// An accepted update queues follow-up waits of 15, 15 and 30 seconds.
							retryWaits.Enqueue(TimeSpan.FromSeconds(15));
							retryWaits.Enqueue(TimeSpan.FromSeconds(15));
							retryWaits.Enqueue(TimeSpan.FromSeconds(30));
						}
					}
					prev = next;
					migrating = false;
				}
				catch (TimeoutException) { retryWaits.Enqueue(TimeSpan.FromSeconds(5)); }
				catch (System.Net.WebException) { retryWaits.Enqueue(TimeSpan.FromSeconds(5)); }
				catch (System.Net.Sockets.SocketException) { retryWaits.Enqueue(TimeSpan.FromSeconds(10)); }
				catch (Exception) { retryWaits.Enqueue(TimeSpan.FromSeconds(15)); }
				// Each failure has queued one extra wait: 5 seconds for timeouts and web errors,
				// 10 for socket errors, 15 otherwise. Migrate ends the wait early; a disposed
				// handle or an interrupt exits the loop.
				try
				{
					if(retryWaits.Count>0)
						this.signalMigrate.WaitOne(retryWaits.Dequeue());
					else
						this.signalMigrate.WaitOne(TimeSpan.FromSeconds(60));
				}
				catch (ObjectDisposedException ex) { break; }
				catch (ThreadInterruptedException ex) { break; }
			}
		}
		private bool KeepThread(MonitoringArticle[] prev, MonitoringArticle[] next)
		{
			// Terminated articles are dropped before filtering, then each filter wraps the
			// previous result in turn.
			IEnumerable<MonitoringArticle> result = next.Where(item => !item.IsTerminated(board.Service));

			foreach (var filter in filters)
				result = filter.FilterArticles(result);

			// Only surviving articles are ranked, with the previous and current full menus passed
			// alongside.
			this.candidates = ranker.RankArticles(result.ToArray(), prev, next).ToArray();

			// Without subscribers the candidates are still stored, but the update counts as
			// rejected.
			if (this.OnChangeCandidates == null) return false;

			return this.OnChangeCandidates(this.candidates);
		}

		/// <summary>
		/// スレッドキープの移行イベントハンドラを呼び出すきっかけを作ります。
		/// </summary>
		public void Migrate() { try { lock (this) { if (this.Disposed) return; this.signalMigrate.Set(); } } catch (ObjectDisposedException) { } }

		public void ReportStatus(Dictionary<string, string> dict)
		{
		}

		private class ArticleComparator : IEqualityComparer<MonitoringArticle>
		{
			public bool Equals(MonitoringArticle x, MonitoringArticle y)
			{
				return x.Info == y.Info;
			}

			public int GetHashCode(MonitoringArticle obj)
			{
				return obj.Info.GetHashCode();
			}
		}

		/// <summary>
		/// 候補が更新された場合のイベントのハンドラです。
		/// 引数が真のとき更新を適用、偽のとき更新を無視します。
		/// </summary>
		public delegate bool TraceHandler(MonitoringArticle[] candidates);

	}
}
