/*
 * Polls one article on a dedicated background thread until it is disposed or the article reaches
 * 1000 comments. Each cycle fetches new comments and relays to the manager those stamped at or
 * after the newest time already seen. It then sleeps on signalReload for the manager's Duration,
 * corrected for fetch time or for feedback timing. Reload and Dispose set the event to cut the
 * sleep short; Dispose then joins the thread before closing the event.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Web;

namespace Ixrodor
{
    class ThreadMonitor : DisposableImpl
    {
        readonly ThreadManager manager;
        readonly Article article;
        readonly Thread thread;
        private readonly AutoResetEvent signalReload = new AutoResetEvent(false);
        /// <summary>
        /// Written by GiveFeedbackTiming and used up once per cycle by the poll loop.
        /// </summary>
        volatile bool feedbacked;
        DateTime firstfeedback;
        DateTime lastfeedback;

        public volatile int Rank = 1;

        public ThreadMonitor(ThreadManager manager, Article article)
        {
            this.manager = manager;
            this.article = article;

            thread = new Thread(DoReadComment);
            thread.Start();
        }

        protected override void DisposeImpl()
        {
            Console.WriteLine("Disposing ThreadMonitor");
            // Wakes a pending wait so the loop can see Disposed and exit before the event is
            // closed.
            signalReload.Set();
            thread.JoinSafely();
            signalReload.Close();
        }

        public override string ToString()
        {
            try { return article.Key; }
            catch { return "(N/A)"; }
        }

        public Article Article
        {
            get { return article; }
        }

        public bool IsTerminated
        {
            get { return (thread.ThreadState & ThreadState.Stopped) != 0 || article.IsOver1000; }
        }

        public TimeSpan Duration
        {
            get { return manager.Duration;}
        }

        private void PostSystemMessage(string message)
        {
            manager.PostSystemMessage(message);
        }

        private void DoReadComment()
        {
            Thread.CurrentThread.Name = "2CH:RECV:" + article.Key;
            Thread.CurrentThread.IsBackground = true;
            Console.WriteLine(Article.DatUri);

            try
            {
                PostSystemMessage("<JOIN: " + article.Title + ">");
                DoReadCommentInternal();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private void DoReadCommentInternal()
        {
            // Starting 1.2 intervals in the past makes the first fetch relay only recent comments:
            // with 20 s, those stamped within the last 24 s. A comment whose date did not parse
            // carries the default date and is never relayed.
            DateTime lastComment = DateTime.Now.AddSeconds(
                -Duration.TotalSeconds * 1.2);
            // Set after an HTTP error status forces a full re-download, so the repeated comments
            // move lastComment forward without being relayed again.
            bool refresh = false;

            while (!Disposed)
            {
                DateTime startTime = DateTime.Now;
                // Held fixed for the whole fetch, so every comment in one batch that shares the
                // newest timestamp is relayed.
                DateTime threshold = lastComment;

                try
                {
                    bool needsync = true;
                    foreach (Comment comment in article.GetComments())
                    {
                        if (comment.ServerTime >= threshold)
                        {
                            if (lastComment < comment.ServerTime)
                                lastComment = comment.ServerTime;

                            // The time offset is sent at most once per fetch, and only when some
                            // comment passes the threshold.
                            if (needsync)
                            {
                                manager.SynchronizeTime(
                                    article.Scope,
                                    article.ServerToLocalTime);
                                needsync = false;
                            }

                            if (!refresh)
                                manager.RelayMessage(this, comment);
                        }
                    }
                    refresh = false;
                }
                catch (OverflowException)
                {
                }
                catch (WebException e)
                {
                    if (e.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse response = (HttpWebResponse)e.Response;
                        Console.WriteLine("ProtocolError: {0}", response.StatusDescription);
                        
                        article.Reset();
                        refresh = true;
                    }
                    else
                    {
                        Console.WriteLine("WebException: {0}", e.Message);
                    }
                }

                if (article.IsOver1000)
                {
                    Console.WriteLine("detected over1000: {0}", article.Title);
                    manager.RemoveArticle(this, "over");
                    manager.GiveChanceToUpdate();
                    break;
                }

                TimeSpan regularInterval = Duration;
                // The negative elapsed time of this fetch keeps cycles one Duration apart: a 2 s
                // fetch with a 20 s interval gives an 18 s wait.
                TimeSpan delta = startTime - DateTime.Now;

                // Feedback replaces the elapsed-time correction. If the time since the last
                // feedback exceeds the first feedback's offset from one interval before this fetch
                // began, the wait shrinks by an eighth of the former; otherwise it grows by an
                // eighth of the latter. Example: interval 20 s, start t=100, feedback at t=95 and
                // t=99, now t=102 gives expected 15 s and actual 3 s, so the wait is 21.875 s.
                if (feedbacked)
                {
                    // The thrown exception ends polling through the catch in DoReadComment.
                    if (firstfeedback > lastfeedback)
                        throw new Exception();

                    TimeSpan expected = firstfeedback - (startTime - regularInterval);
                    TimeSpan actual = DateTime.Now - lastfeedback;
                    if (actual > expected)
                        delta = -TimeSpan.FromSeconds(actual.TotalSeconds / 8);
                    else
                        delta = +TimeSpan.FromSeconds(expected.TotalSeconds / 8);

                    // MaxValue marks the pair as used; the next GiveFeedbackTiming resets both
                    // times.
                    firstfeedback = DateTime.MaxValue;
                    Console.WriteLine("{0} <-> {1}", actual, expected);
                    feedbacked = false;
                }

                // Corrections larger than half the interval are discarded, so the wait stays
                // between 0.5 and 1.5 intervals.
                if (Math.Abs(delta.TotalSeconds) > regularInterval.TotalSeconds / 2)
                    delta = TimeSpan.Zero;
                // Returns early when Reload or Dispose sets the auto-reset event.
                signalReload.WaitOne(regularInterval + delta, true);
            }
            Console.WriteLine("Exit DoReadCommentInternal()");
        }

        /// <summary>
        /// The first call since the last cycle sets both times; later calls move only lastfeedback.
        /// </summary>
        public void GiveFeedbackTiming()
        {
            if (!feedbacked)
            {
                firstfeedback = lastfeedback = DateTime.Now;
                feedbacked = true;
            }
            else
                lastfeedback = DateTime.Now;
        }

        public void Reload()
        {
            signalReload.Set();
        }

    }
}
