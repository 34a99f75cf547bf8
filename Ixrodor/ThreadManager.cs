/*
 * Coordinates polling of the threads on one board. JoinArticle creates an Article with a
 * ThreadMonitor, which polls on its own thread, and adds the monitor to monitorlist under
 * lock(monitorlist). The monitors call back into RelayMessage, PostSystemMessage and
 * SynchronizeTime, which raise this class's events, and into RemoveArticle when a thread is
 * finished. Duration is the shared polling interval that every monitor reads. Unless manualtrace
 * is set, a ThreadTracer is created and is started after the first article is joined.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixrodor
{
    public class ThreadManager : DisposableImpl
    {
        public static readonly TimeSpan InitialDuration = TimeSpan.FromSeconds(20);

        readonly Board board;
        readonly ThreadTracer tracer;

        public event ArticleHandler OnJoinArticle;
        public event ArticleHandler OnDropArticle;
        public event MessageHandler OnReceive;
        public event SynchronizeTimeHandler OnSyncTime;

        readonly List<ThreadMonitor> monitorlist =
            new List<ThreadMonitor>();
        TimeSpan timeDifference = TimeSpan.Zero;
        /// <summary>
        /// Guarded by lock(this), separately from monitorlist.
        /// </summary>
        TimeSpan duration = InitialDuration;

        public ThreadManager(Board board, bool manualtrace)
        {
            this.board = board;

            if (!manualtrace)
            {
                tracer = new ThreadTracer(this);
            }
        }

        protected override void DisposeImpl()
        {
            if (tracer != null)
            {
                tracer.Dispose();
            }
            foreach (ThreadMonitor ovk in monitorlist.ToArrayLocked())
            {
                ovk.Dispose();
            }
        }

        public Board Board
        {
            get { return board; }
        }

        public TimeSpan Duration
        {
            get { lock (this) { return duration; } }
            // Setting it wakes every monitor, which fetches at once and then waits using the new
            // interval.
            set
            {
                lock (this) { duration = value; }

                foreach (ThreadMonitor ovk in monitorlist.ToArrayLocked())
                {
                    ovk.Reload();
                }
            }
        }
        /// <summary>
        /// Joins the given article first, then starts the tracer if there is one.
        /// </summary>
        public void Start(ArticleInfo article)
        {
            this.JoinArticle(article);
            if (tracer != null)
            {
                tracer.Start();
            }
        }

        private void FireJoinArticleEvent(Article article)
        {
            if (OnJoinArticle != null)
                this.OnJoinArticle(article);
        }

        private void FireDropArticleEvent(Article article)
        {
            if (OnDropArticle != null)
                this.OnDropArticle(article);
        }

        internal ThreadMonitor[] GetMonitorList()
        {
            return monitorlist.ToArrayLocked();
        }

        internal void JoinArticle(ArticleInfo ai)
        {
            Article ovk = new Article(this.board, ai);
            lock (monitorlist)
            {
                // The monitor's thread starts in its constructor, before the join event fires.
                monitorlist.Add(new ThreadMonitor(this, ovk));
            }
            this.FireJoinArticleEvent(ovk);
        }

        internal void RemoveArticle(ThreadMonitor ovf, string reason)
        {
            // Acts only if the monitor was still listed, so a repeated call for the same monitor
            // posts and disposes nothing; with reason "over" the message reads "<OVER: title>".
            if (monitorlist.RemoveLocked(ovf))
            {
                this.PostSystemMessage("<" + reason.ToUpper() + ": " + ovf.Article.Title + ">");
                this.FireDropArticleEvent(ovf.Article);
                ovf.Dispose();
            }
        }

        internal void PostSystemMessage(params string[] body)
        {
            Message msg = new Message(MessageType.System, body);
            if (OnReceive != null)
                OnReceive(msg);
        }

        internal void SynchronizeTime(string scope, TimeSpan serverToLocal)
        {
            if (OnSyncTime != null)
                OnSyncTime(scope, serverToLocal);
        }

        internal void RelayMessage(ThreadMonitor sender, Comment comment)
        {
            if (OnReceive != null)
            {
                Message msg = comment.GetMessage(MessageType.Comment, sender);
                this.OnReceive(msg);
            }
        }

        internal void GiveChanceToUpdate()
        {
            if (tracer != null)
            {
                tracer.GiveChanceToUpdate();
            }
        }

        /// <summary>
        /// Forwards timing feedback to every monitor whose article scope matches; ThreadMonitor
        /// uses it to shift its next poll.
        /// </summary>
        public void GiveFeedbackTiming(string scope)
        {
            foreach (ThreadMonitor monitor in monitorlist.ToArray())
            {
                if (monitor.Article.Scope == scope)
                    monitor.GiveFeedbackTiming();
            }
        }
        /// <summary>
        /// Posts to the first monitor in the list, which is the earliest joined one still present;
        /// the lock covers only choosing the article, not the network call.
        /// </summary>
        public string PostMessage(string author, string mail, string body)
        {
            Article article;
            string res;
            lock (monitorlist)
            {
                if (monitorlist.Count == 0)
                    throw new InvalidOperationException("スレッドをモニタしていません。");

                article = monitorlist[0].Article;
            }
            
            res = article.PostMessage(author, mail, body);

            return res;
        }

        /// <summary>
        /// Adds one entry per monitor, keyed "2ch:#1", "2ch:#2" and so on in list order, then lets
        /// the tracer add its own entries.
        /// </summary>
        public void ReportStatus(Dictionary<string, string> dict)
        {
            int count = 0;
            foreach (ThreadMonitor monitor in monitorlist.ToArrayLocked())
            {
                count++;
                dict["2ch:#" + count] = monitor.Article.Title;
            }

            if (tracer != null)
            {
                tracer.ReportStatus(dict);
            }
        }

        public bool IsMonitoringTarget(Message msg)
        {
            lock (monitorlist)
            {
                for (int i = 0; i < monitorlist.Count; i++)
                    if (monitorlist[i].Article.Scope == msg.Scope)
                        return true;
            }
            return false;
        }
    }
}
