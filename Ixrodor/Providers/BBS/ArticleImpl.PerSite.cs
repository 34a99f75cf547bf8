/*
 * Holds one thread's shared state: its key and title from the listing, the comments received so
 * far, the end-of-thread flag and the smallest observed server-to-local clock difference. Readers
 * push parsed comments in through ReceiveComments and clock readings through
 * UpdateServerToLocalTimeInterval. Consumers read the same list through CommentCount, GetComments
 * and the indexer. Posting goes through a PostingContextImpl built by CreatePostingContext, which
 * sends its encoded form through PostMessageInternal using the board's shared cookie container.
 * Subclasses supply DatUri and CgiUri, which fix where comments are read from and where posts are
 * sent.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Ixrodor.Providers.BBS
{
    abstract class ArticleImpl : Article
    {
        protected readonly BoardImpl board;
        private readonly ArticleInfo info;
        private readonly List<Comment> comments = new List<Comment>();

        /// <summary>
        /// Set by ReceiveComments or directly by a reader when an end-of-thread marker appears. It
        /// is volatile so that IsTerminated callers see a value written on another thread without
        /// taking the comments lock.
        /// </summary>
        internal volatile bool over1000;
        /// <summary>
        /// Null until the first reading, so ServerToLocalTime reports zero until a response
        /// carrying a Date header has been read.
        /// </summary>
        private TimeSpan? serverToLocalTime = null;

        public ArticleImpl(BoardImpl board, ArticleInfo ai)
        {
            this.board = board;
            this.info = ai;
        }

        public override Board Board
        {
            get { return this.board; }
        }

        public override ArticleKey Key
        {
            get { return this.info.Key; }
        }

        public override string Title
        {
            get { return this.info.Title; }
        }

        public override bool IsTerminated
        {
            get { return over1000; }
        }

        public override TimeSpan ServerToLocalTime
        {
            get { return this.serverToLocalTime ?? TimeSpan.Zero; }
        }

        public override int CommentCount
        {
            get { return comments.Count; }
        }

        public override Comment[] GetComments()
        {
            return Utility.ToArrayLocked(comments);
        }

        public override Comment this[int index]
        {
            get
            {
                Comment result;
                // Taken so that an indexed read cannot overlap ReceiveComments appending to the
                // list under the same lock.
                lock (this.comments)
                {
                    result = comments[index];
                }
                return result;
            }
        }

        /// <summary>
        /// Appends in arrival order. A marker comment only sets over1000 and is never stored, so
        /// CommentCount counts real posts only.
        /// </summary>
        internal void ReceiveComments(IList<Comment> comments)
        {
            lock (this.comments)
            {
                foreach (var item in comments)
                {
                    if (item.IsOver1000)
                    {
                        this.over1000 = true;
                    }
                    else
                    {
                        this.comments.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the smallest difference seen. Readings of 3 s and then 1.5 s leave 1.5 s, and a
        /// later 2 s reading is ignored.
        /// </summary>
        internal void UpdateServerToLocalTimeInterval(TimeSpan dt)
        {
            if (serverToLocalTime == null || dt < serverToLocalTime)
            {
                this.serverToLocalTime = dt;
            }
        }

        /// <summary>
        /// Sends an already encoded form body as a POST to CgiUri, with a 5000 ms limit for
        /// connecting and for stream I/O. Cookies returned by the server are merged into the
        /// board's container, so later posts to any thread of the same board send them. The caller
        /// owns the returned response and must close it.
        /// </summary>
        internal HttpWebResponse PostMessageInternal(byte[] data)
        {
            var request = (HttpWebRequest)HttpWebRequest.Create(this.CgiUri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            request.UserAgent = UserAgent;
            // The Referer is the dat location with index.html appended.
            request.Referer = this.DatUri + "index.html";
            request.Timeout = 5000;
            request.ReadWriteTimeout = request.Timeout;
            request.CookieContainer = this.board.Cookies;

            request.GetRequestStream().Write(data, 0, data.Length);
            request.GetRequestStream().Flush();
            request.GetRequestStream().Close();

            var result = (HttpWebResponse)request.GetResponse();

            this.board.Cookies.Add(result.Cookies);

            return result;
        }

        public override PostingContext CreatePostingContext(string author, string mail, string body)
        {
            return new PostingContextImpl(this, author, mail, body);
        }

        public abstract string DatUri { get; }
        public abstract string CgiUri { get; }
        private static readonly string UserAgent = "Monazilla/1.00";
    }
}
