/*
 * Polls one article for new comments on its own background thread until the article ends, the
 * reader returns null, an exception escapes or the monitor is disposed. Each round is bracketed by
 * the manager's retrieve-prep and retrieve-done calls, and every received comment is handed to the
 * manager. Between rounds the thread waits on an auto-reset event for the manager's Duration.
 * Retrieve wakes it for an immediate fetch, and Reschedule wakes it to pick a randomized wait.
 * Start must be called for polling to begin.
 */
using System;
using System.Net;
using System.Threading;

namespace Ixrodor.Providers
{
    class ThreadMonitor : DisposableImpl
    {
        #region Private
        readonly ThreadManager manager;
        readonly Article article;
        readonly Thread thread;
        /// <summary>
        /// These flags are set from other threads by Retrieve and Reschedule and read by the
        /// polling loop, hence volatile.
        /// </summary>
        volatile bool retrieveRequested = false;
        volatile bool rescheduleRequested = false;
        readonly EventWaitHandle signal = Chronos.CreateAutoResetEvent(false);
        #endregion

        #region Public Field
        public volatile int Rank = 1;
        #endregion

        #region Public Event
        public event TimeoutHandler<ThreadMonitor> OnTimeout;
        #endregion

        #region Public Constructor
        public ThreadMonitor(ThreadManager manager, Article article)
        {
            this.manager = manager;
            this.article = article;
            this.thread = Chronos.CreateThread(DoReadComment);
        }
        #endregion

        #region Public Method
        public void Start()
        {
            thread.Start();
        }
        #endregion

        #region Protected Method
        protected override void DisposeImpl()
        {
            Utility.JoinSafely(thread, signal, this);
        }
        #endregion

        #region Public Method
        public override string ToString()
        {
            string str;
            // Any failure reading the key falls back to "(N/A)", so ToString itself does not
            // throw.
            try { str = article.Key.ToString(); } catch { str = "(N/A)"; }
            return str;
        }
        #endregion

        #region Public Property
        public Article Article { get { return article; } }
        #endregion

        #region Private Property
        TimeSpan Duration { get { return manager.Duration; } }
        #endregion

        #region Private Method
        void DoReadComment()
        {
            Thread.CurrentThread.Name = "2CH:RECV:" + article.Key;
            Thread.CurrentThread.IsBackground = true;

            Console.WriteLine(article.Key);

            // Exceptions not handled inside the loop, for example from the reader or the manager,
            // are logged and end the thread instead of escaping it.
            try
            {
                DoReadCommentInternal();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unhandled Exception in DoReadComment()");
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Static, so one count of consecutive timeouts is shared by every monitor; a success
        /// anywhere resets it and reports 0 through OnTimeout.
        /// </summary>
        static int timeoutcnt;

        void DoReadCommentInternal()
        {
            var random = new System.Random(Chronos.Now.GetHashCode() ^ this.GetHashCode());

            using (var reader = article.CreateReader())
            {
                // Makes the first pass fetch at once instead of waiting one Duration.
                retrieveRequested = true;

                while (!Disposed && !article.IsTerminated)
                {
                    if (retrieveRequested)
                    {
                        retrieveRequested = false;
                        manager.FireRetrievePrep(article);
                        try
                        {
                            try
                            {
                                var comments = reader.GetNewComments();
                                // A null result ends polling for this article.
                                if (comments == null) { break; }
                                foreach (var item in comments)
                                {
                                    manager.FireReceiveMessage(this, item);
                                }
                                if (Interlocked.Exchange(ref timeoutcnt, 0) > 0)
                                {
                                    if (OnTimeout != null) { OnTimeout(this, 0); }
                                }
                            }
                            catch (TimeoutException)
                            {
                                var timecnt = Interlocked.Increment(ref timeoutcnt);
                                if (OnTimeout != null) { OnTimeout(this, timecnt); }
                            }
                            catch (WebException ex)
                            {
                                // For these statuses the reader is kept as it is; any other web
                                // error resets it before the next round.
                                switch (ex.Status)
                                {
                                    case WebExceptionStatus.Success:
                                    case WebExceptionStatus.NameResolutionFailure:
                                    case WebExceptionStatus.ConnectFailure:
                                    case WebExceptionStatus.Timeout:
                                    case WebExceptionStatus.ProxyNameResolutionFailure:
                                        break;
                                    default:
                                        reader.Reset();
                                        break;
                                }
                            }
                        }
                        finally
                        {
                            // Runs even when an exception escapes, so every prep notification is
                            // followed by a done notification.
                            manager.FireRetrieveDone(article);
                        }

                        if (article.IsTerminated) { break; }
                    }
                    var duration = Duration;
                    var nextRetrieveTime = Chronos.UtcNow + duration;
                    if (rescheduleRequested)
                    {
                        rescheduleRequested = false;
                        // The offset lies in [-0.5, 0.5) × Duration: with 60 seconds, the next
                        // fetch falls 30 to 90 seconds from now.
                        var factor = (random.NextDouble() - 0.5) * duration.TotalSeconds;
                        nextRetrieveTime += TimeSpan.FromSeconds(factor);
                    }
                    var timeout = nextRetrieveTime - Chronos.UtcNow;
                    if (timeout <= TimeSpan.Zero)
                    {
                        // When the time has already passed, a pending signal is cleared and the
                        // fetch happens on the next pass.
                        signal.Reset();
                        retrieveRequested = true;
                    }
                    else
                    {
                        // True means Retrieve or Reschedule signalled; only Retrieve also sets
                        // retrieveRequested, so after Reschedule the loop just computes a new
                        // randomized wait. A timeout starts a regular fetch.
                        var flag = signal.WaitOne(timeout);
                        if (!flag)
                        {
                            retrieveRequested = true;
                        }
                    }
                }
            }
        }
        #endregion

        #region Public Method
        public void Retrieve()
        {
            // The flag is set before signalling so the woken loop already sees it; the Disposed
            // check under lock(this) keeps Set from running after disposal.
            retrieveRequested = true;
            lock(this)
            {
                if (Disposed) { return; }
                signal.Set();
            }
        }

        public void Reschedule()
        {
            rescheduleRequested = true;
            lock(this)
            {
                if (Disposed) { return; }
                signal.Set();
            }
        }
        #endregion
    }
}
