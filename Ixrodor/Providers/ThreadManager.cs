/*
 * Keeps a set of 2ch threads under watch and turns their new posts into messages. ThreadManager
 * owns the list of ThreadMonitor objects and raises the join, drop, receive and time-sync events.
 * Each ThreadMonitor runs its own background thread that polls its Article every Duration and
 * relays new comments back through the manager. An optional ThreadTracer thread reloads the
 * board's article list, ranks articles by how many comments they gained since its last pass, and
 * swaps monitors in or out. The monitor list is changed from monitor threads, the tracer thread
 * and callers, so it is read and written under its own lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Runtime.CompilerServices;
using Ixrodor;
using IO = System.IO;
using US = Nicort.Utility;

namespace Ixrodor.Providers {
    // This class monitors status of 2ch thread and receive messages
    internal class ThreadMonitor : DisposableImpl {
        /// <summary>
        /// The owner whose Duration, events and RemoveArticle this monitor uses; the monitor never
        /// holds the list itself.
        /// </summary>
        private readonly ThreadManager manager;
        private readonly Article article;
        private readonly Thread thread;
        /// <summary>
        /// Wakes the polling thread early; set by Reload, Dispose and, through Duration's setter,
        /// by a change of interval.
        /// </summary>
        private readonly AutoResetEvent signalReload = new AutoResetEvent(false);
        /// <summary>
        /// True once a post was reported by GiveFeedbackTiming and not yet folded into the next
        /// sleep calculation.
        /// </summary>
        private volatile bool feedbacked = false;
        private DateTime firstfeedback; // 最初の投稿があった時刻。
        private DateTime lastfeedback;  // 最後に投稿があった時刻。

        /// <summary>
        /// Position of this article in ThreadTracer's velocity ranking, where 0 is the
        /// fastest-growing; written from the tracer thread, read by MaintainMonitoringThreads.
        /// </summary>
        public volatile int Rank = 1;

        public ThreadMonitor(ThreadManager manager, Article article) {
            this.manager = manager;
            this.article = article;
            // The thread starts inside the constructor, so polling begins before
            // ThreadManager.JoinArticle adds this monitor to its list or fires the join event.
            this.thread = new Thread(DoReadComment);
            this.thread.Start();
        }

        #region IDisposable ƒƒ“ƒo

        ///<inheritdoc />
        protected override void DisposeImpl() {
            Console.WriteLine("Disposing ThreadMonitor");
            // Setting the event cuts short any pending wait so the loop can see Disposed and
            // return before the join.
            signalReload.Set();
            US.JoinSafely(thread);
            signalReload.Close();
        }

        #endregion

        public override string ToString() {
            string ret;
            // Falls back to "(N/A)" if reading the article key throws.
            try {
                ret = article.Key.ToString();
            } catch {
                ret = "(N/A)";
            }
            return ret;
        }

        // fields
        public Article Article {
            get { return article; }
        }

        public bool IsTerminated {
            // Counts the monitor as finished when its polling thread has stopped for any reason,
            // including an exception, as well as when the article itself is terminated.
            get { return (thread.ThreadState & ThreadState.Stopped) != 0 || article.IsTerminated; }
        }

        public TimeSpan Duration {
            get { return manager.Duration; }
        }

        // utilities for DoReadComment
        private void PostSystemMessage(string message) {
            manager.PostSystemMessage(message);
        }

        private void DoReadComment() {
            Thread.CurrentThread.Name = "2CH:RECV:" + article.Key;
            Thread.CurrentThread.IsBackground = true;

            Console.WriteLine(article.Uri);

            // Any exception escaping the polling loop is only written to the console and ends this
            // thread, after which IsTerminated reports true.
            try {
                PostSystemMessage("<JOIN: " + article.Title + ">");
                DoReadCommentInternal();
            } catch (Exception e) {
                Console.WriteLine(e.ToString());
            }
        }
        private void DoReadCommentInternal() {
            // Starting cutoff for comment times: with a 20 s Duration it is 24 s before now, so
            // only recent comments are relayed on the first pass.
            DateTime tmin = DateTime.Now.AddSeconds(-Duration.TotalSeconds * 1.2);
            bool everReceivedFailure = false;
            while (!Disposed) {
                DateTime timeBegin = DateTime.Now;
                DateTime tmin_prev = tmin;

                try {
                    bool first = true;
                    foreach (Comment c in article.GetNewComments()) {
                        // Skips comments older than the cutoff as it stood when this pass began,
                        // while tmin moves forward to the newest server time seen for the next
                        // pass.
                        if (c.ServerTime < tmin_prev)
                            continue;
                        if (tmin < c.ServerTime)
                            tmin = c.ServerTime;

                        // Time is synchronized at most once per pass, and only when at least one
                        // comment passed the cutoff.
                        if (first) {
                            manager.SynchronizeTime(article.Uri, article.ServerToLocalTime);
                            first = false;
                        }
                        // After an HTTP protocol error the next pass still advances tmin but
                        // relays nothing; the flag clears once a pass completes without a
                        // WebException.
                        if (!everReceivedFailure)
                            manager.RelayMessage(this, c);
                    }
                    everReceivedFailure = false;
                } catch (WebException webex) {
                    // Only protocol errors set the flag; other WebExceptions are logged and the
                    // loop carries on, while non-web exceptions leave the loop entirely.
                    if (webex.Status == WebExceptionStatus.ProtocolError) {
                        HttpWebResponse response = (HttpWebResponse)webex.Response;
                        Console.WriteLine("ProtocolError: {0}", response.StatusDescription);
                        everReceivedFailure = true;
                    } else {
                        Console.WriteLine("WebException: {0}", webex.Message);
                    }
                }

                // 1000レス打ち。
                if (article.IsTerminated) {
                    Console.WriteLine("detected over1000: {0}", article.Title);
                    manager.RemoveArticle(this, "over");
                    // Give Chance To Update
                    manager.GiveChanceToUpdate();
                    break;
                }

                // 指定時間-実行にかかった時間だけ寝る。
                // ただし、書き込みを検知した場合は、次回巡回時刻を調節する。
                TimeSpan td = Duration;
                // Negative elapsed time, so the wait below becomes Duration minus the time this
                // pass took, e.g. 20 s minus 2 s gives 18 s.
                TimeSpan sleep = timeBegin - DateTime.Now; // 実行にかかった時間
                if (feedbacked) {
                    // lastfeedback is only ever set at or after firstfeedback, and
                    // GiveFeedbackTiming writes both before it sets the flag, so this holds.
                    if (firstfeedback > lastfeedback) {
                        // Thrown outside the inner try, so it reaches DoReadComment's catch and
                        // ends the thread.
                        throw new Exception();
                    }
                    // diff is how far the first post came after the start of the interval that
                    // ended at this pass; last is how long ago the latest post was.
                    TimeSpan diff = firstfeedback - (timeBegin - td);
                    TimeSpan last = DateTime.Now - lastfeedback;
                    // The elapsed-time correction is replaced by an eighth of one of these spans.
                    // With Duration 20 s, diff 24 s and last 3 s the wait grows by 3 s to 23 s;
                    // with last 30 s it shrinks by 3.75 s to 16.25 s.
                    if (last > diff) {
                        sleep = -TimeSpan.FromSeconds(last.TotalSeconds / 8.0);
                    } else {
                        sleep = +TimeSpan.FromSeconds(diff.TotalSeconds / 8.0);
                    }
                    // Reset so the next GiveFeedbackTiming call starts a fresh pair of timestamps.
                    firstfeedback = DateTime.MaxValue;
                    Console.WriteLine("{0} <-> {1}", last, diff);

                    feedbacked = false;
                }
                // Any adjustment larger than half the interval is discarded, e.g. more than 10 s
                // for a 20 s Duration, and the plain interval is used.
                if (Math.Abs(sleep.TotalSeconds) > td.TotalSeconds / 2.0) {
                    sleep = TimeSpan.Zero;
                }

                signalReload.WaitOne(td + sleep, true);
            }

            Console.WriteLine("Exit DoReadCommentInternal()");
        }

        // 投稿した フィードバックタイミングを取る
        public void GiveFeedbackTiming() {
            // The first post after a poll records both timestamps; later posts before the next
            // poll only move lastfeedback.
            if (!feedbacked) {
                firstfeedback = lastfeedback = DateTime.Now;
                feedbacked = true;
            } else {
                lastfeedback = DateTime.Now;
            }
        }
        public void Reload() {
            signalReload.Set();
        }
    }

    // スレッドトレーサ: スレッドを監視し、動的にスレッドモニタを調整する
    internal class ThreadTracer : DisposableImpl {
        // 監視スレッド数の上限
        public const int MAX_MONITORING_COUNT = 2;
        /// <summary>
        /// Static interval that this class itself never reads; DoKeepThread uses its own queue of
        /// waits.
        /// </summary>
        public static readonly TimeSpan Duration = TimeSpan.FromSeconds(20);

        private readonly ThreadManager manager;
        private readonly Thread threadKeep;
        private readonly AutoResetEvent signalReload = new AutoResetEvent(false);

        private TimeSpan timeDifference = TimeSpan.Zero;

        /// <summary>
        /// Counters read by ReportStatus; incremented with Interlocked because callers may read
        /// them from other threads.
        /// </summary>
        private int perf_thread_dropped = 0;
        private int perf_thread_switch = 0;

        public ThreadTracer(ThreadManager manager) {
            this.manager = manager;
            this.threadKeep = new Thread(DoKeepThread);
        }

        protected override void DisposeImpl() {
            signalReload.Set();
            US.JoinSafely(threadKeep);
            signalReload.Close();
        }
        public void Start() {
            threadKeep.Start();
        }

        // keep background thread
        private void DoKeepThread() {
            Thread.CurrentThread.Name = "2CH:DoKeepThread";
            Thread.CurrentThread.IsBackground = true;

            Dictionary<ArticleKey, ArticleInfo> prev = null;

            // Waits in seconds between the first passes, so the ranking settles quickly at start;
            // once the queue is empty every wait is 30 s.
            Queue<int> q = new Queue<int>();
            q.Enqueue(3);
            q.Enqueue(5);
            q.Enqueue(5);
            q.Enqueue(10);
            q.Enqueue(10);
            q.Enqueue(20);

            while (!Disposed) {
                try {
                    // If a pass throws, prev keeps its old value, so the next velocities are
                    // measured against the last successful snapshot.
                    prev = DoKeepThreadInternal(prev);
                } catch (Exception) {
                }

                signalReload.WaitOne(TimeSpan.FromSeconds(q.Count > 0 ? q.Dequeue() : 30), true);
            }
        }
        private Dictionary<ArticleKey, ArticleInfo> DoKeepThreadInternal(Dictionary<ArticleKey, ArticleInfo> prev)
        {
            Dictionary<ArticleKey, ArticleInfo> next = null;

            // Up to ten immediate retries on WebException; if all fail, next stays null and the
            // IOException below ends this pass.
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
                throw new IO.IOException();
            // The first successful pass only records a baseline, since velocity needs two
            // snapshots.
            if (prev == null)
                return next;

            // check dat that not grown way
            List<ArticleKey> dropped = new List<ArticleKey>();
            ThreadMonitor[] l = manager.GetMonitorList();
            // Drops monitors whose article is terminated or has left the board list, and remembers
            // their keys so they are not rejoined in this pass.
            foreach (ThreadMonitor m in l.Where(e => e.IsTerminated || !next.ContainsKey(e.Article.Key))) {
                Interlocked.Increment(ref perf_thread_dropped);

                dropped.Add(m.Article.Key);
                manager.RemoveArticle(m, "over");
            }

            // 各スレッドの今回の投稿数
            l = manager.GetMonitorList();
            Dictionary<ArticleInfo, int> velocity = GetArticleVelocity(prev, next);
            ArticleInfo[] ordered = UpdateArticleRank(velocity);
            MaintainMonitoringThreads(l, ordered, dropped);
            
            return next;
        }
        private Dictionary<ArticleInfo, int> GetArticleVelocity(
            Dictionary<ArticleKey, ArticleInfo> prev,
            Dictionary<ArticleKey, ArticleInfo> next)
        {
            Dictionary<ArticleInfo, int> velocity = new Dictionary<ArticleInfo, int>();
            foreach (ArticleKey gk in next.Keys) {
                if (prev.ContainsKey(gk)) {
                    // Velocity is the number of comments gained since the previous snapshot;
                    // articles new to the list get -1 and so rank below any article that did not
                    // shrink.
                    velocity[next[gk]] = next[gk].CommentCount - prev[gk].CommentCount;
                } else {
                    velocity[next[gk]] = -1;
                }
            }
            return velocity;
        }
        private ArticleInfo[] UpdateArticleRank(
            Dictionary<ArticleInfo, int> velocity)
        {
            List<ArticleInfo> li = velocity.Keys.ToList();
            // Descending order, so the fastest article comes first.
            li.Sort((e1, e2) => { return -velocity[e1].CompareTo(velocity[e2]); });

            Dictionary<ArticleInfo, int> rank = new Dictionary<ArticleInfo, int>();
            // Competition ranking: ties share a rank and the next distinct velocity takes its
            // index, e.g. velocities 9, 9, 4 give ranks 0, 0, 2. An empty board list makes li[0]
            // throw, which DoKeepThread swallows.
            rank[li[0]] = 0;
            for (int i = 1; i < li.Count; i++) {
                int prank = rank[li[i - 1]];
                if (velocity[li[i]] == velocity[li[i - 1]])
                    rank[li[i]] = prank;
                else
                    rank[li[i]] = i;
            }
            foreach (ThreadMonitor th in manager.GetMonitorList()) {
                foreach (KeyValuePair<ArticleInfo, int> pair in rank) {
                    if (pair.Key.Key != th.Article.Key)
                        continue;
                    int prevrank = th.Rank;
                    th.Rank = pair.Value;
                    // A monitor whose rank improved is woken to poll at once; monitors not in the
                    // list keep their old rank.
                    if (pair.Value >= prevrank)
                        break;
                    th.Reload();
                    break;
                }
            }
            return li.ToArray();
        }
        private void MaintainMonitoringThreads(
            ThreadMonitor[] monitors,
            ArticleInfo[] ordered,
            ICollection<ArticleKey> dropped)
        {
            ThreadMonitor[] l = monitors;
            // Sorts the caller's array in place by rank, best first; the last element is the
            // replacement candidate.
            Array.Sort(l, (e1, e2) => { return e1.Rank.CompareTo(e2.Rank); });
            bool cond = false;
            if (l.Length < 2) {
                cond = true;
            } else {
                int rank_of_top = l[0].Rank;
                int rank_of_bottom = l[l.Length - 1].Rank;
                // No change while the best monitor ranks first (0) and the worst is still within
                // rank 15; e.g. ranks 3 and 5 or 0 and 20 both trigger a switch.
                if (rank_of_top <= 0 && rank_of_bottom < 16)
                    return;

                cond = true;

                Interlocked.Increment(ref perf_thread_switch);
            }

            // Takes at most one article, the fastest that is under 980 comments, not already
            // watched and not just dropped.
            foreach (ArticleInfo el in ordered.Where(e =>
                e.CommentCount < 980 &&
                !monitors.Select(x => x.Article.Key).Contains(e.Key) &&
                !dropped.Contains(e.Key)))
            {
                // With two or more monitors the worst-ranked one is dropped to make room; with
                // fewer the count grows by one per pass.
                if (l.Length >= 2) {
                    ThreadMonitor m = l[l.Length - 1];
                    manager.RemoveArticle(m, "drop");
                }
                manager.JoinArticle(el);
                break;
            }
        }

        private string GetNumberTextWithSuffix(int n) {
            // Teens take "th" whatever their last digit, so 112 gives "112th" while 21 gives
            // "21st"; negative n falls to the default "th".
            switch (n % 100) {
            case 11:
            case 12:
            case 13:
                return n + "th";
            }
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
        /// Ends the tracer's current wait early so a pass runs now.
        /// </summary>
        internal void GiveChanceToUpdate() {
            signalReload.Set();
        }

        // 接続状況などの取得
        public void ReportStatus(Dictionary<string, string> dict) {
            dict["2ch:dropped"] = perf_thread_dropped.ToString();
            dict["2ch:switched"] = perf_thread_switch.ToString();
        }

    }

    // 2chのスレッドを管理するクラス
    public class ThreadManager : DisposableImpl {
        public static readonly TimeSpan InitialDuration = TimeSpan.FromSeconds(20);

        private readonly Board board;
        private readonly ThreadTracer tracer;

        public event ArticleHandler OnJoinArticle;
        public event ArticleHandler OnDropArticle;
        public event MessageHandler OnReceive;
        public event SynchronizeTimeHandler OnSyncTime;

        private readonly List<ThreadMonitor> monitorlist = new List<ThreadMonitor>();

        private TimeSpan timeDifference = TimeSpan.Zero;
        private TimeSpan duration = InitialDuration;

        public ThreadManager(Board board, bool manualtrace) {
            this.board = board;
            // With manualtrace no tracer exists, so monitors are never ranked, swapped or replaced
            // automatically.
            this.tracer = (manualtrace ? null : new ThreadTracer(this));
        }

        #region IDisposable ƒƒ“ƒo

        protected override void DisposeImpl() {
            // The tracer is stopped first so it cannot join new monitors while the existing ones
            // are disposed.
            if (tracer != null)
                tracer.Dispose();
            foreach (ThreadMonitor om in Ixrodor.Utility.ToArrayLocked(monitorlist))
                om.Dispose();
        }

        #endregion

        // fields

        public Board Board {
            get { return board; }
        }
        public TimeSpan Duration {
            get {
                TimeSpan result;
                // Locked on this because monitor threads read Duration every pass while other
                // threads may set it.
                lock (this) { result = duration; }
                return result;
            }
            set {
                lock (this) { duration = value; }
                // Wakes every monitor so the new interval applies to the wait after its current
                // one.
                foreach (ThreadMonitor m in Ixrodor.Utility.ToArrayLocked(monitorlist)) {
                    m.Reload();
                }
            }
        }

        // パブリックインタフェース

        public void Start(ArticleInfo article) {
            // The first article is joined before the tracer starts; calling Start a second time
            // would call Thread.Start on the tracer thread again, which Thread.Start rejects.
            JoinArticle(article);

            if (tracer != null)
                tracer.Start();
        }

        // 内部機能

        private void FireJoinArticleEvent(Article article) {
            if (OnJoinArticle != null)
                OnJoinArticle(article);
        }
        private void FireDropArticleEvent(Article article) {
            if (OnDropArticle != null)
                OnDropArticle(article);
        }

        // モニタリングスレッドの取得
        public Article[] GetMonitoringArticles() {
            return Ixrodor.Utility.ToArrayLocked(monitorlist, cell => cell.Article);
        }
        internal ThreadMonitor[] GetMonitorList() {
            return Ixrodor.Utility.ToArrayLocked(monitorlist);
        }

        internal void JoinArticle(ArticleInfo ai) {
            // The monitor is created, and so starts polling, before the join event fires.
            Article article = board.GetArticle(ai);

            lock (monitorlist) 
                monitorlist.Add(new ThreadMonitor(this, article));

            FireJoinArticleEvent(article);
        }
        internal void RemoveArticle(ThreadMonitor ovf, string reason) {
            // Announces, fires the drop event and disposes the monitor only when US.RemoveLocked
            // returns true; reason is shown upper-cased, e.g. "<OVER: title>".
            if (US.RemoveLocked(monitorlist, ovf)) {
                PostSystemMessage("<" + reason.ToUpper() + ": " + ovf.Article.Title + ">");
                FireDropArticleEvent(ovf.Article);
                ovf.Dispose();
            }
        }
        internal void PostSystemMessage(params string[] body) {
            Message msg = new Message(MessageType.System, body);
            if (OnReceive != null)
                OnReceive(msg);
        }
        internal void SynchronizeTime(Uri uri, TimeSpan s2l) {
            if (OnSyncTime != null)
                OnSyncTime(uri, s2l);
        }
        internal void RelayMessage(ThreadMonitor sender, Comment comment) {
            if (OnReceive != null)
                OnReceive(comment.GetMessage(MessageType.Chat, sender));
        }

        // 二度見の使用チャンス、を与える
        internal void GiveChanceToUpdate() {
            if (tracer != null)
                tracer.GiveChanceToUpdate();
        }

        // Feedback
        public void GiveFeedbackTiming(Uri uri) {
            // Every monitor whose article Uri equals the one posted to gets the timing, so each
            // can move its next poll.
            foreach (ThreadMonitor m in monitorlist.ToArray()) {
                if (m.Article.Uri == uri) {
                    m.GiveFeedbackTiming();
                }
            }
        }

        public PostingContext CreatePostingContext(string author, string mailto, string msg) {
            Article a;
            // 今回は監視スレッドがあるやつへpostしまーす。
            lock (monitorlist) {
                if (monitorlist.Count == 0)
                    throw new InvalidOperationException("スレッドをモニタしていません。");
                // Posts go to the earliest-joined monitor still in the list; the context is built
                // outside the lock.
                a = monitorlist[0].Article;
            }
            return a.CreatePostingContext(author, mailto, msg);
        }

        // report status
        public void ReportStatus(Dictionary<string, string> dict) {
            int i = 0;
            // Keys run "2ch:#1", "2ch:#2" and so on in list order; with no tracer the counters are
            // not added.
            foreach (ThreadMonitor m in Ixrodor.Utility.ToArrayLocked(monitorlist)) {
                i++;
                dict["2ch:#" + i] = m.Article.Title;
            }
            if (tracer != null)
                tracer.ReportStatus(dict);
        }
        public bool IsMonitoringTarget(Message msg) {
            lock (monitorlist) {
                for (int i = 0; i < this.monitorlist.Count; i++) {
                    // Matches by Uri equality, so a message is a target if any monitored article
                    // shares its Uri.
                    if (this.monitorlist[i].Article.Uri == msg.Uri)
                        return true;
                }
            }
            return false;
        }
    }

    public delegate void ArticleHandler(Article article);
    /// <summary>
    /// s2l_diff carries the Article.ServerToLocalTime value passed on by SynchronizeTime.
    /// </summary>
    public delegate void SynchronizeTimeHandler(Uri uri, TimeSpan s2l_diff);
}
