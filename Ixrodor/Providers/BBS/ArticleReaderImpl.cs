/*
 * Reads a thread's dat text incrementally and turns each new line into a Comment through the
 * subclass's ParseComment. Each GetNewComments call asks the HttpGrowContent for data and passes
 * any Date header to the article as a clock difference. It then numbers lines with a running
 * counter, hands the parsed batch to ArticleImpl.ReceiveComments and returns the batch. Reset
 * rewinds both the content fetcher and the counter, so the next call starts again from comment 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Ixrodor.Providers.BBS
{
    abstract class ArticleReaderImpl : ArticleReader
    {
        public ArticleReaderImpl(ArticleImpl article, Encoding encoding)
        {
            this.article = article;
            this.encoding = encoding;
            this.DatPage = new HttpGrowContent(this.article.DatUri);
        }

        public override Article Article
        {
            get
            {
                return this.article;
            }
        }

        public Encoding Encoding
        {
            get
            {
                return this.encoding;
            }
        }

        public override void Reset()
        {
            this.DatPage.Reset();
            this.ReadCount = 0;
        }

        /// <summary>
        /// Returns an empty array when no response is available. Reading stops at the first empty
        /// line or at the end of the stream.
        /// </summary>
        public override Comment[] GetNewComments()
        {
            var response = DatPage.RetrieveData();
            if (response == null)
            {
                return new Comment[0];
            }

            try
            {
                if (response.Headers[HttpResponseHeader.Date] != null)
                {
                    var serverDate = DateTime.Parse(response.Headers[HttpResponseHeader.Date]);
                    // Positive when the local clock is ahead of the server. The article keeps only
                    // the smallest value it has seen.
                    this.article.UpdateServerToLocalTimeInterval(DateTime.Now - serverDate);
                }

                var stream = response.GetResponseStream();
                var result = new List<Comment>();

                TextReader reader = new StreamReader(stream, this.encoding);
                string line;
                while (string.IsNullOrEmpty(line = reader.ReadLine()) == false)
                {
                    // ReadCount is the number of lines consumed so far. The first line after Reset
                    // gets 1, and later calls continue the sequence. The marker line also uses up
                    // a number.
                    int index = Interlocked.Increment(ref this.ReadCount);
                    var comm = this.ParseComment(index, line);
                    // The end-of-thread marker sets the flag and ends the loop. The marker itself
                    // is not added, and the comments parsed before it are still delivered.
                    if (comm.IsOver1000)
                    {
                        this.article.over1000 = true;
                        break;
                    }
                    result.Add(comm);
                }

                this.article.ReceiveComments(result);

                return result.ToArray();
            }
            catch (WebException ex)
            {
                // When an error response is present, the original is closed and replaced by it
                // so that finally closes it.
                var errorResponse = ex.Response as HttpWebResponse;
                if (errorResponse != null)
                {
                    response.Close();
                    response = errorResponse;
                }
                var status = ex.Status;
                // A timeout is rethrown as TimeoutException wrapping the original. Other
                // WebExceptions are logged with their status, plus the HTTP code when there is
                // one, and then rethrown unchanged.
                if (status == WebExceptionStatus.Timeout)
                {
                    System.Console.WriteLine("Timeout: [{0}] {1}", article.Key.Number, article.Title);
                    throw new System.TimeoutException("通信がタイムアウトしました", ex);
                }
                else
                {
                    if (errorResponse != null)
                    {
                        System.Console.WriteLine("[HTTP] {0}: {1} {2}", status, (int)errorResponse.StatusCode, errorResponse.StatusDescription);
                    }
                    else
                    {
                        System.Console.WriteLine("[HTTP] {0}", status);
                    }
                    throw;
                }
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// Builds a Comment from one dat line with its 1-based number. It may return
        /// Comment.Over1000 to signal that the thread is full.
        /// </summary>
        protected abstract Comment ParseComment(int number, string line);

        protected readonly ArticleImpl article;
        private readonly HttpGrowContent DatPage;
        private readonly Encoding encoding;
        private int ReadCount;
    }
}
