/*
 * Keeps one ThreadMonitor per article on a single board. Joining an article creates, subscribes
 * and starts a monitor. Exiting removes and disposes it and, when a tracer exists, asks the tracer
 * to migrate; monitor and article activity is passed on as the manager's events. When a filter or
 * ranker is supplied, a ThreadTracer raises ranked candidate lists, and tracer_OnChangeCandidates
 * drops stale or low-ranked monitors and joins top candidates up to MonitoringThreadCount. The
 * monitor list is guarded by locking the list itself and the scan interval by locking the manager;
 * Start joins the first article and only then starts the tracer. UriInfo separately splits a
 * thread URI into host, board and thread segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixrodor.Providers
{
	#region スレッドマネージャ
	/// <summary>
	/// スレッドの管理機能を提供します。
	/// </summary>
	/// <remarks>
	/// アーティクル記事1つにつき1つのスレッドモニタを作成します。
	/// モニタは記事ごとに独立しています。
	/// 
	/// 候補記事の順位に基づいて、現在スレッドマネージャが監視可能数以上の
	/// モニタを持っている場合は、もっとも順位の低いモニタを切断して、
	/// 代わりに候補になった記事のモニタを作成します。
	/// </remarks>
	public class ThreadManager : DisposableImpl
	{
		#region モニタの操作
		
		private readonly Service service;
		private readonly Board board;
		private readonly ThreadTracer tracer;
		/// <summary>
		/// Backing value of Duration, written only by its setter under lock(this), so it always
		/// holds a value already clamped to the service's read-interval range.
		/// </summary>
		private TimeSpan duration;

		/// <summary>
		/// 読み込み間隔の初期値（遅延の上限）
		/// </summary>
		public static readonly TimeSpan InitialDuration = TimeSpan.FromSeconds(20);

		/// <summary>
		/// 巡回オプションを持たないスレッドマネージャを作成します。スレが終わると切断されます。
		/// </summary>
		/// <param name="board"></param>
		public ThreadManager(Board board)
			: this(board, null, null)
		{
		}

		/// <summary>
		/// ボードを巡回するスレッドマネージャを作成します。記事を指定した場合は同一タイトルの次スレへ移動します。
		/// </summary>
		/// <param name="board"></param>
		/// <param name="bindingArticle"></param>
		public ThreadManager(Board board, ArticleInfo? bindingArticle)
			: this(board, bindingArticle.HasValue
				? (FilterStrategy)new FilterStrategies.SimilarTitleFilter(board.Service, bindingArticle.Value.Title)
				: new FilterStrategies.UnconditionalFilter(), new RankingStrategies.ActivityRanking())
		{
		}
		
		/// <summary>
		/// スレッドマネージャを作成します。
		/// </summary>
		/// <param name="board"></param>
		/// <param name="filter"></param>
		/// <param name="ranker"></param>
		private ThreadManager(Board board, FilterStrategy filter, RankingStrategy ranker)
		{
			service = board.Service;
			this.board = board;
			// Defaults are two monitors and 15 seconds; monitorlist's initializer has already run
			// here, so the Duration setter's reschedule loop walks an empty list.
			MonitoringThreadCount = 2;
			Duration = TimeSpan.FromSeconds(15);
			// The tracer exists only when a filter or ranker is given; without it AutoImmigrate is
			// false, OnMenuTimeout handlers are dropped and exits trigger no migration.
			if (filter != null || ranker != null) {
				tracer = new ThreadTracer(board, filter, ranker);
			}
		}
		/// <summary>
		/// ボードを巡回するオプションを持つスレッドマネージャを作成します。
		/// </summary>
		/// <param name="board"></param>
		/// <returns></returns>
		public static ThreadManager CreateForBoard(Board board)
		{
			FilterStrategies.UnconditionalFilter filter = new Ixrodor.Providers.FilterStrategies.UnconditionalFilter();
			RankingStrategies.ActivityRanking ranker = new Ixrodor.Providers.RankingStrategies.ActivityRanking();
			return new ThreadManager(board, filter, ranker);
		}
		/// <summary>
		/// 巡回オプションを持たないスレッドマネージャを作成します。
		/// </summary>
		/// <param name="board"></param>
		/// <returns></returns>
		public static ThreadManager CreateForArticle(Board board)
		{
			new Ixrodor.Providers.FilterStrategies.UnconditionalFilter();
			new Ixrodor.Providers.RankingStrategies.ActivityRanking();
			// With no strategies the tracer stays null, so this manager follows only the article
			// passed to Start.
			return new ThreadManager(board, null, null);
		}
		/// <summary>
		/// 単一記事の同一タイトル変動を巡回するオプションを持つスレッドマネージャを作成します。
		/// </summary>
		/// <param name="board"></param>
		/// <param name="originalTitle"></param>
		/// <returns></returns>
		public static ThreadManager CreateForArticleSeries(Board board, string originalTitle)
		{
			// The tracer's candidates are limited to threads the filter accepts as similar to
			// originalTitle.
			FilterStrategies.SimilarTitleFilter filter = new Ixrodor.Providers.FilterStrategies.SimilarTitleFilter(board.Service, originalTitle);
			RankingStrategies.ActivityRanking ranker = new Ixrodor.Providers.RankingStrategies.ActivityRanking();
			return new ThreadManager(board, filter, ranker);
		}
		/// <summary>
		/// キーワードフィルタを持つスレッドマネージャを作成します。
		/// </summary>
		/// <param name="board"></param>
		/// <param name="filterExpression"></param>
		/// <returns></returns>
		public static ThreadManager CreateForFilteredArticles(Board board, string filterExpression)
		{
			FilterStrategies.KeywordFilter filter = new Ixrodor.Providers.FilterStrategies.KeywordFilter(filterExpression);
			RankingStrategies.ActivityRanking ranker = new Ixrodor.Providers.RankingStrategies.ActivityRanking();
			return new ThreadManager(board, filter, ranker);
		}

		/// <summary>
		/// モニタリング中のすべてのスレを破棄します。
		/// </summary>
		protected override void DisposeImpl()
		{
			// The tracer is disposed before the monitors; monitors are disposed from a snapshot
			// but stay in the list, and no OnExitArticle is raised.
			Utility.DisposeIfNotNull(tracer);
			foreach (ThreadMonitor monitor in monitorlist.ToArrayLocked()) {
				monitor.Dispose();
			}
		}

		#endregion

		#region 関連機能プロパティ
		
		/// <summary>
		/// 関連するサービス情報を取得します。
		/// </summary>
		public Service Service { get { return service; } }

		/// <summary>
		/// 関連するボード情報を取得します。
		/// </summary>
		public Board Board { get { return board; } }
		#endregion

		#region スレッドモニタ管理
		
		private readonly List<ThreadMonitor> monitorlist = new List<ThreadMonitor>();

		/// <summary>
		/// スレッドをスキャンする間隔
		/// 
		/// この間隔が経過するたびにモニタされているスレッドがチェックされます。
		/// </summary>
		/// <remarks>設定値はサービスの最小～最大読み込み間隔の範囲に丸められます。</remarks>
		public TimeSpan Duration
		{
			get
			{
				lock (this) {
					return duration;
				}
			}
			set
			{
				lock (this) {
					duration = value;
					// A value below MinimumReadInterval is raised to it and one above
					// MaximumReadInterval lowered to it; the maximum is applied second, so it wins
					// if the two overlap.
					if (duration < service.MinimumReadInterval) duration = service.MinimumReadInterval;
					if (duration > service.MaximumReadInterval) duration = service.MaximumReadInterval;
				}
				// Each monitor's Reschedule is called only after the clamped value is stored, and
				// outside lock(this), so a Reschedule that reads Duration sees the new value.
				foreach (ThreadMonitor monitor in monitorlist.ToArrayLocked()) monitor.Reschedule();
			}
		}

		/// <summary>
		/// 初期スレッド数
		/// 
		/// 以後ボードトラッキングオプションが有効の場合はこの数を適切に割って
		/// 指定されたフィルタ戦略に従ってスレッドを管理します。
		/// ボードトラッキングオプションが無効の場合はこの初期接続数の指定は
		/// 何も意味を持ちません。
		/// </summary>
		public int MonitoringThreadCount { get; set; }

		/// <summary>
		/// ボードトラッキングオプションが有効かどうかを取得します。
		/// </summary>
		public bool AutoImmigrate { get { return tracer != null; } }

		/// <summary>
		/// 移動中の場合に true を返します。
		/// </summary>
		public bool Migrating { get { return tracer != null && tracer.Migrating; } }
		#endregion
		
		#region スレッドモニタの管理イベント
		
		/// <summary>
		/// モニタが接続完了したときに発生します。
		/// </summary>
		public event ArticleHandler OnJoinArticle;

		/// <summary>
		/// モニタが切断されたとき（古くなるなど）に発生します。
		/// この記事はもはやこのインスタンスから利用する事はできません。
		/// </summary>
		public event ArticleHandler OnExitArticle;

		/// <summary>
		/// 記事を更新する直前に発生します。
		/// </summary>
		public event ArticleHandler OnRetrievePrep;

		/// <summary>
		/// 記事の更新完了時に発生します。提供する記事の値は最新になっています。
		/// </summary>
		public event ArticleHandler OnRetrieveDone;

		/// <summary>
		/// 記事上でコメントを受信したときに発生します。
		/// </summary>
		public event CommentHandler<Article> OnReceiveComment;

		/// <summary>
		/// 記事上でコメントを受信したときに、そのメッセージとともに発生します。
		/// </summary>
		public event MessageHandler OnReceive;

		/// <summary>
		/// 受信タイムアウトしたときに発生します。
		/// </summary>
		public event TimeoutHandler<Article> OnTimeout;

		/// <summary>
		/// Occurs when reads of the board's thread menu time out (only with automatic moving).
		/// </summary>
		public event TimeoutHandler<Board> OnMenuTimeout {
			// Without a tracer, handlers added here are discarded and never raised.
			add { if (tracer != null) tracer.OnMenuTimeout += value; }
			remove { if (tracer != null) tracer.OnMenuTimeout -= value; }
		}

		/// <summary>
		/// 移動情報が変更されたときに呼び出される。
		/// </summary>
		public event MonitoringStatusHandler OnUpdateMonitoringStatus;

		/// <summary>
		/// 記事更新直前のイベントを発行します。
		/// </summary>
		/// <param name="article"></param>
		internal void FireRetrievePrep(Article article)
		{
			if (OnRetrievePrep != null) OnRetrievePrep(article);
		}

		/// <summary>
		/// 記事更新完了のイベントを発行します。
		/// </summary>
		/// <param name="article"></param>
		internal void FireRetrieveDone(Article article)
		{
			if (OnRetrieveDone != null) OnRetrieveDone(article);
		}

		/// <summary>
		/// コメント受信のイベントを発行します。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="comment"></param>
		internal void FireReceiveMessage(ThreadMonitor sender, Comment comment)
		{
			// OnReceiveComment subscribers get the raw comment; OnReceive subscribers get a
			// Message built from the service's parsed contents.
			if (OnReceiveComment != null) OnReceiveComment(sender.Article, comment);
			if (OnReceive != null) {
				ArticleKey key = sender.Article.Key;
				// When the service returns null, the comment is wrapped as-is with only its own
				// time, so OnReceive still fires for every comment.
				CommentContents contents = service.ExtractCommentContents(key, comment) ?? new CommentContents(comment, null, null, null, comment.Time);
				OnReceive(new Message(key, contents));
			}
		}
		
		#endregion

		#region スレッドモニタの管理ロジック
		
		/// <summary>
		/// 当メソッドは tracer がモニタ候補を新たに検出したときに呼び出されます。
		/// </summary>
		/// <param name="candidates"></param>
		/// <returns></returns>
		private bool tracer_OnChangeCandidates(MonitoringArticle[] candidates)
		{
			// Candidates arrive in rank order, index 0 being the best; joinList collects
			// candidates to start and monitoringList the articles that will remain monitored,
			// which are reported through OnUpdateMonitoringStatus.
			List<MonitoringArticle> joinList = new List<MonitoringArticle>();
			List<Article> monitoringList = new List<Article>();
			{
				// チェックしやすいように正規化。
				ArticleKey[] articleKeys = (from cand in candidates select cand.Key).ToArray();
				
				// 現在モニタ中でドロップするか？
				List<ThreadMonitor> dropped = new List<ThreadMonitor>();
				
				// rankMap gives each monitor its index among the candidates, or -1 when absent, so
				// ordering puts absent monitors first and the lowest-ranked present one last.
				// ExitArticle and JoinArticle run only after this lock is released, so their
				// events are raised outside it.
				lock (monitorlist) {
					// 候補内の順位を記録しておく。
					Dictionary<ThreadMonitor, int> rankMap = (
						from m in monitorlist select m).ToDictionary(m => m, m => Array.IndexOf(articleKeys, m.Article.Key));

					// 順序に準じて並べる。
					ThreadMonitor[] orderedMonitors = (from m in monitorlist orderby rankMap[m] select m).ToArray();
					// Monitor locks are re-entrant, so taking the same lock again is allowed;
					// monitors whose key is no longer a candidate are dropped.
					lock (monitorlist) {
						// キャンセル済みの候補記事はドロップ。
						foreach (ThreadMonitor monitor in from m in monitorlist where !articleKeys.Contains(m.Article.Key) select m) {
							dropped.Add(monitor);
						}
					}
					// Monitors at index 4 or beyond are also dropped; they are all present in
					// candidates, so they never repeat the entries added above.
					dropped.AddRange((from e in rankMap where e.Value >= 4 select e.Key));	// 収穫済み。
					// The lowest-ranked monitor is dropped only when the first ordered monitor's
					// rank is not 0 (it may be -1) and the survivors still fill
					// MonitoringThreadCount. Example with a count of 2 and monitors at ranks 1 and
					// 2: 1 is not 0 and 2 - 0 >= 2, so the rank-2 monitor goes.
					if (orderedMonitors.Length > 0 && rankMap[orderedMonitors[0]] != 0
						&& monitorlist.Count - dropped.Count >= MonitoringThreadCount) {
						// 最下位をドロップする。
						ThreadMonitor leastMonitor = orderedMonitors[orderedMonitors.Length - 1];
						// The least monitor may already be in dropped because it is absent or
						// ranked 4 or more, so it is added once only.
						if (!dropped.Contains(leastMonitor)) {
							dropped.Add(leastMonitor);
						}
					}
					{
						// 候補記事のモニタが確保できていない場合はモニタを確保する
						int joinCount = MonitoringThreadCount - (monitorlist.Count - dropped.Count);
						// Continuing the example: joinCount = 2 - (2 - 1) = 1, and the first
						// candidate not already monitored, rank 0, is chosen. Dropped monitors
						// still appear in map, so they are not rejoined in the same pass.
						if (joinCount > 0) {
							// ToDictionary needs monitor keys to be unique and throws on a
							// duplicate key.
							Dictionary<ArticleKey, ThreadMonitor> map = monitorlist.ToDictionary(m => m.Article.Key);
							joinList.AddRange((from cand in candidates
											   where !map.ContainsKey(cand.Key)
											   select cand).Take(joinCount));
						}
					}
					// Survivors keep their list order; joined articles are appended after them.
					monitoringList.AddRange(from m in monitorlist where !dropped.Contains(m) select m.Article);
				}
				// ドロップ処理
				foreach (ThreadMonitor monitor in dropped) {
					// Each exit removes, disposes and reports the monitor and, with a tracer,
					// calls Migrate.
					ExitArticle(monitor.Article);
				}
				// join 処理
				foreach (var m in joinList) {
					Article target = m.GetArticle();
					JoinArticle(target);
					monitoringList.Add(target);
				}
				if (OnUpdateMonitoringStatus != null) OnUpdateMonitoringStatus(candidates, monitoringList.ToArray());
				// True only when this pass changed the set of monitors.
				return dropped.Count > 0 || joinList.Count > 0;
			}
		}

		#endregion
		
		#region スレッドモニタの管理エントリポイント
		/// <summary>
		/// スレッドの接続情報を認識します。
		/// </summary>
		/// <param name="article"></param>
		/// <returns></returns>
		private ThreadMonitor JoinArticle(Article article)
		{
			// The monitor and both subscriptions are set up before the duplicate check. When this
			// article is already listed, the existing monitor is returned and the new one is
			// neither added nor started.
			ThreadMonitor newcell = new ThreadMonitor(this, article);
			article.OnTerminated += article_OnTerminated;
			newcell.OnTimeout += monitor_OnTimeout;
			lock (monitorlist) {
				foreach (ThreadMonitor monitor in monitorlist) {
					if (monitor.Article == article) {
						return monitor;
					}
				}
				monitorlist.Add(newcell);
			}
			// Start and OnJoinArticle run outside the lock, after the monitor is already visible
			// in the list.
			newcell.Start();
			if (OnJoinArticle != null) OnJoinArticle(article);
			return newcell;
		}
		/// <summary>
		/// スレッドの切断情報を認識します。
		/// </summary>
		/// <param name="article"></param>
		/// <returns></returns>
		private bool ExitArticle(Article article)
		{
			article.OnTerminated -= this.article_OnTerminated;

			List<ThreadMonitor> removed = new List<ThreadMonitor>();
			lock (monitorlist) {
				// Walking from the end lets RemoveAt run without skipping the next element; every
				// monitor with the same key is removed, not just the first.
				for (int i = monitorlist.Count - 1; i >= 0; i--) {
					ThreadMonitor m = monitorlist[i];
					if (m.Article.Key == article.Key) {
						monitorlist.RemoveAt(i);
						m.OnTimeout -= this.monitor_OnTimeout;
						removed.Add(m);
					}
				}
			}
			// With no matching monitor there is no dispose, no OnExitArticle and no migration.
			if (removed.Count == 0) return false;
			foreach (ThreadMonitor m in removed) m.Dispose();

			if (OnExitArticle != null) OnExitArticle(article);

			// With a tracer, any exit, including one reached through article_OnTerminated, asks
			// the tracer to migrate.
			if (tracer != null) {
				tracer.Migrate();
			}
			return true;
		}
		
		/// <summary>
		/// モニタがタイムアウトすると呼ばれます。
		/// </summary>
		/// <param name="monitor"></param>
		/// <param name="chainCount"></param>
		private void monitor_OnTimeout(ThreadMonitor monitor, int chainCount)
		{
			if (OnTimeout != null) OnTimeout(monitor.Article, chainCount);
		}

		/// <summary>
		/// スレッドの終了を検出します。
		/// </summary>
		/// <param name="article"></param>
		void article_OnTerminated(Article article)
		{
			// 終了した
			ExitArticle(article);
		}
		#endregion

		#region 外部メソッド
		/// <summary>
		/// 管理モードを開始します。
		/// </summary>
		/// <param name="article"></param>
		public void Start(Article article)
		{
			// The article is joined before the tracer is hooked and started, so the first
			// candidate list is compared against a list that already holds it.
			JoinArticle(article);
			if (tracer != null) {
				tracer.OnChangeCandidates += tracer_OnChangeCandidates;
				tracer.Start();
			}
		}
		/// <summary>
		/// 監視中のスレッドを列挙します。
		/// </summary>
		/// <returns></returns>
		public Article[] GetMonitoringArticles()
		{
			// Returns a copy, so later joins and exits do not change the returned array.
			return monitorlist.ToArrayLocked(cell => cell.Article);
		}
		/// <summary>
		/// 更新
		/// </summary>
		/// <returns>指定したスレの一部が見つからなかった場合は false を返す。</returns>
		public bool Retrieve(ArticleKey[] targets)
		{
			// Null or empty targets refresh every monitor, and the result is then always true.
			if (targets == null || targets.Length == 0) {
				foreach (ThreadMonitor monitor in monitorlist.ToArrayLocked()) {
					monitor.Retrieve();
				}
				return true;
			} else {
				int count = 0;
				foreach (ArticleKey target in targets) {
					// A fresh snapshot is taken per target, and only the first monitor with that
					// key is refreshed. Example: targets [A, B, A] with only A monitored refresh A
					// twice; count is 2 of 3, so the result is false.
					foreach (ThreadMonitor monitor in monitorlist.ToArrayLocked()) {
						if (monitor.Article.Key == target) {
							monitor.Retrieve();
							++count;
							break;
						}
					}
				}
				return count == targets.Length;
			}
		}
		
		/// <summary>
		/// 書き込みセッションを作成します。
		/// </summary>
		/// <param name="author"></param>
		/// <param name="mailto"></param>
		/// <param name="msg"></param>
		public PostingSession CreatePostingContext(string author, string mailto, string[] msg)
		{
			Article article;
			lock (monitorlist) {
				if (monitorlist.Count == 0) {
					throw new InvalidOperationException("スレッドをモニタしていません。");
				}
				// Joins append and removals keep order, so index 0 is the earliest-joined monitor
				// still present.
				article = monitorlist[0].Article;
			}
			return service.CreatePostingSession(article.Desc, author, mailto, msg);
		}
		/// <summary>
		/// ステータスを受け取る
		/// </summary>
		/// <param name="dict"></param>
		public void ReportStatus(Dictionary<string, string> dict)
		{
			{
				// Entries are numbered from 1 in list order, e.g. the second monitor's title goes
				// under "2ch:#2", overwriting any value already there.
				int k = 0;
				foreach (ThreadMonitor monitor in monitorlist.ToArrayLocked()) {
					++k;
					dict["2ch:#" + k] = monitor.Article.Title;
				}
			}
			if (tracer != null) {
				// The tracer then adds its own entries to the same dictionary.
				tracer.ReportStatus(dict);
			}
		}
		/// <summary>
		/// サーバの時刻を、記事のサーバとの時計のずれを補正したローカル時刻にします。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="serverTime">サーバの時刻 (UTC)</param>
		/// <returns></returns>
		public DateTime GetLocalTime(ArticleKey key, DateTime serverTime)
		{
			Article article = service.FindArticle(key);
			// An unknown key leaves the time uncorrected; otherwise the article's
			// ServerToLocalTime offset is added before conversion.
			if (article != null) serverTime += article.ServerToLocalTime;
			// ToLocalTime treats an Unspecified kind as UTC and returns a Local kind unchanged.
			return serverTime.ToLocalTime();
		}
		/// <summary>
		/// 指定したボードキーのボードを監視中の場合 true を返します。
		/// </summary>
		/// <param name="boardKey"></param>
		/// <returns></returns>
		public bool IsMonitoring(BoardKey boardKey)
		{
			// Only the manager's own board matches.
			return board.Key == boardKey;
		}
		/// <summary>
		/// 指定したアーティクルキーの記事を監視している場合 true を返します。
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool IsMonitoring(ArticleKey key)
		{
			lock (monitorlist) {
				for (int i = 0; i < monitorlist.Count; ++i) {
					if (monitorlist[i].Article.Key == key) {
						return true;
					}
				}
			}
			return false;
		}
		#endregion

		#region モニタの移動ステータスを問う
		/// <summary>
		/// Receives the full candidate list and the articles monitored after a reconciliation pass.
		/// </summary>
		public delegate void MonitoringStatusHandler(MonitoringArticle[] candidates, Article[] monitorings);
		#endregion
	}
	#endregion

	#region UriInfo スレッドのURIから構成文字列を抽出します。
	/// <summary>
	/// Immutable holder whose only source is Parse.
	/// </summary>
	public struct UriInfo
	{
		public readonly string Host;		// 接続するホスト 
		public readonly string Board;
		public readonly string Thread;

		private UriInfo(string host, string board, string thread)
		{
			Host = host;
			Board = board;
			Thread = thread;
		}
		
		public static UriInfo Parse(string uri)
		{
			// Match is not anchored, so text before "//", such as a scheme, is ignored. Example:
			// for "//h/x/board/123" backtracking settles on host "h", the unnamed group taking
			// "/x", board "board" and thread "123"; "123" cannot be the board since it has only
			// digits.
			System.Text.RegularExpressions.Match m = re.Match(uri);
			// Any input without a match throws FormatException instead of returning a partial
			// result.
			if (!m.Success) throw new FormatException();
			return new UriInfo(m.Groups["host"].Value, m.Groups["board"].Value, m.Groups["thread"].Value);
		}

		/// <summary>
		/// The board segment cannot contain dots and is not all digits and '-', and the thread number is optional. When
		/// the thread number is missing, Thread is an empty string.
		/// </summary>
		static readonly System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("//(?<host>[^/]+)(/.+)*/(?<board>[^/\\.]*[^/\\.0-9-][^/\\.]*)(/(?<thread>[0-9]+))?", System.Text.RegularExpressions.RegexOptions.ExplicitCapture | System.Text.RegularExpressions.RegexOptions.Compiled);
	}
	#endregion
}
