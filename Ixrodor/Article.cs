/*
 * Downloads one thread's dat file over HTTP, parses it into numbered Comment objects, and posts
 * replies to the board's bbs.cgi. After the first download, GetComments has GetResponse send a
 * ranged request that starts at lastsize, so each call receives only bytes appended since the
 * previous one. GetResponse moves lastsize forward from the Content-Range header or from the full
 * length. readcount numbers comments across calls and restarts at 1 whenever a full response
 * arrives or Reset is called. Once the 1000-comment marker line is seen, over1000 stays set and
 * later GetComments calls throw OverflowException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Web;
using System.Threading;

namespace Ixrodor
{
    public class Article : NotifyPropertyChangedImpl
    {
    	/// <summary>
    	/// Sent as the User-Agent on both the dat download and the post.
    	/// </summary>
    	public static readonly string UserAgent = "Monazilla/1.00";
        /// <summary>
        /// Parses a Content-Range value such as "bytes 900-1199/1200": p0 is the first byte
        /// returned, p1 the last, length the total size.
        /// </summary>
        private static Regex reRange = new Regex(@"bytes\s+(?:(?<p0>\d*)-(?<p1>\d*)|\*)/(?:(?<length>\d+)|\*)");
        /// <summary>
        /// Field separator of a dat line; splitting on it gives author, mail, date/ID field and
        /// body in that order.
        /// </summary>
        private static readonly Regex reEntry = new Regex("<>");
        /// <summary>
        /// Reads the date, the time with optional hundredths and an optional ID from the third
        /// field; the parentheses are matched with any single character between them, which is
        /// ignored.
        /// </summary>
        private static readonly Regex reDateTime = new Regex(
            @"(?<date>\d{4}/\d{2}/\d{2})\(.\) (?<time>\d{2}:\d{2}:\d{2}(\.\d{2})?)( ID:(?<id>[^ <]+))?");
        /// <summary>
        /// The named group is the only group, so it is group 1, and Replace with "$1" keeps the
        /// link text while dropping the tag.
        /// </summary>
        private static readonly Regex reAnchor = new Regex(
            @"<a href=[^>]+>(?<text>[^<]+)</a>");

        public readonly Board Board;
        public readonly ArticleInfo ArticleInfo;

        /// <summary>
        /// Local clock minus the server's Date header, refreshed on every fetch; ThreadMonitor
        /// passes it on to ThreadManager.SynchronizeTime.
        /// </summary>
        public TimeSpan ServerToLocalTime = TimeSpan.Zero;
        /// <summary>
        /// Set by GetComments when the 1000 marker line is read; volatile so reads on other threads
        /// see the change.
        /// </summary>
        private volatile bool over1000;
        /// <summary>
        /// Number given to the most recent comment; it is changed only through Interlocked so it
        /// stays consistent with Reset.
        /// </summary>
        private int readcount = 0;
        /// <summary>
        /// Byte offset already received from the dat file; the next differential request starts
        /// here.
        /// </summary>
        private long lastsize = 0;

        public Article(Board board, ArticleInfo ai)
        {
            this.Board = board;
            this.ArticleInfo = ai;
        }

        public string Key
        {
            get { return this.ArticleInfo.Key; }
        }

        public string Title
        {
            get { return this.ArticleInfo.Title; }
        }

        public int CommentCount
        {
            get { return this.ArticleInfo.CommentCount; }
        }
        /// <summary>
        /// Key is appended unchanged here, while PostMessage strips a trailing ".dat" before
        /// sending the key field.
        /// </summary>
        public string DatUri
        {
            get { return "http://" + this.Board.HostName + "/" + this.Board.BoardName + "/dat/" + this.Key; }
        }
        public string CgiUri
        {
            get { return "http://" + this.Board.HostName + "/test/bbs.cgi"; }
        }

        /// <summary>
        /// A "board/key" identifier that ThreadManager uses to match messages and monitors.
        /// </summary>
        public string Scope
        {
            get { return Board.BoardName + "/" + this.Key; }
        }

        public bool IsOver1000
        {
            get { return over1000; }
        }

        private HttpWebRequest GetRequest(bool differencial)
        {
            HttpWebRequest request = null;

            request = WebRequest.Create (this.DatUri) as HttpWebRequest;
            request.ReadWriteTimeout = 3000;
            request.Timeout = 5000;
            request.KeepAlive = false;
            request.UserAgent = Article.UserAgent;
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Reload);

            if (differencial)
            {
                // Requests from the stored offset to the end; with lastsize 900 the header becomes
                // Range: bytes=900-.
                request.AddRange((int)Interlocked.Read(ref lastsize));
            }

            request.Headers.Add("Pragma", "no-cache");
            request.Headers.Add("Cache-Control", "no-cache");

            return request;
        }

        /// <summary>
        /// The response is returned still open after lastsize and readcount are updated; the caller
        /// must close it.
        /// </summary>
        private HttpWebResponse GetResponse(bool differencial)
        {
            // Captured before the request so that the start of the returned range can be checked
            // against the offset this fetch asked for.
            long oldsize = Interlocked.Read(ref lastsize);
            HttpWebRequest request = GetRequest(differencial);
            
            try
            {
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();

				if (response.Headers[HttpResponseHeader.Date] != null)
				{
				    DateTime serverTime = DateTime.Parse(
				        response.Headers[HttpResponseHeader.Date]);
				    // Example: a local time of 12:00:05 and a server time of 12:00:00 give +5
				    // seconds.
				    this.ServerToLocalTime = DateTime.Now - serverTime;
				}

				if (response.StatusCode == HttpStatusCode.PartialContent)
				{
				    // A partial reply to a request that asked for no range is rejected.
				    if (!differencial)
				        throw new InvalidDataException("意図しない部分データが返されました。");

				    Match match = reRange.Match("" + response.Headers[HttpResponseHeader.ContentRange]);
				    if (match.Success)
				    {
                        long start = long.Parse(match.Groups["p0"].Value);
                        long end = long.Parse(match.Groups["p1"].Value);
                        long current = long.Parse(match.Groups["length"].Value);

                        // The next request starts one byte past the last one received: for bytes
                        // 900-1199/1200, lastsize becomes 1200.
                        Interlocked.Exchange(ref this.lastsize, end + 1);
				        // A range that does not begin at the requested offset means the file no
				        // longer matches what was read. This WebException has no protocol status,
				        // so ThreadMonitor only logs it, and lastsize has already moved to the new
				        // end.
				        if (oldsize != long.Parse(match.Groups["p0"].Value))
				        {
                            throw new WebException("スレッドが改変されました。(416)");
				        }
				    }
				    else
				    {
				        // Without a parsable Content-Range header, the body length is added to the
				        // old offset.
				        Interlocked.Add(ref this.lastsize, response.ContentLength);
				    }
				}
				else
				{
				    // A full reply holds the whole file, so numbering restarts and the offset
				    // becomes the file length; this also covers a server that ignored the Range
				    // header.
				    Interlocked.Exchange(ref this.readcount, 0);
				    Interlocked.Exchange(ref this.lastsize, response.ContentLength);
				}

				return response;
            }
            catch (WebException)
            {
                throw;
            }
        }

        /// <summary>
        /// Makes the next GetComments download the whole file and number comments from 1 again;
        /// ThreadMonitor calls it after an HTTP error status.
        /// </summary>
        public void Reset()
        {
            Interlocked.Exchange(ref this.readcount, 0);
            Interlocked.Exchange(ref this.lastsize, 0);
        }

        /// <summary>
        /// Returns only comments appended since the previous call, numbered by incrementing
        /// readcount: a first call with three comments gives 1 to 3, and a next call with two gives
        /// 4 and 5.
        /// </summary>
        public Comment[] GetComments()
        {
            if (this.over1000)
                    throw new OverflowException("コメント数が1000を超えました。");

            List<Comment> comments = new List<Comment>();
            WebResponse response = this.GetResponse(true);

            if (response == null)
                    return new Comment[0];

            try
            {
                using (Stream stream = response.GetResponseStream())
                {
                    Encoding sjis = Encoding.GetEncoding("shift_jis");
                    TextReader reader = new StreamReader(stream, sjis);

                    string line;                    
                    // Stops at end of stream, at the first empty line, or as soon as the 1000
                    // marker has been seen.
                    while (!over1000 && !string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                        string[] part = reEntry.Split(line);
                        // Lines with fewer than four fields are skipped and use up no comment
                        // number.
                        if (part.Length >= 4)
                        {
                            string body = part[3];
                            // Each "<br>" starts a new body line; lines that are empty after
                            // trimming are dropped, then anchors are reduced to their text and
                            // HTML entities are decoded.
                            string[] keys = body.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);
                            string[] lines = keys
                                .Select(e => e.Trim('\r', '\n', '\u3000', ' ', '\t'))
                                .Where(e => e.Length > 0)
                                .Select(e => HttpUtility.HtmlDecode(reAnchor.Replace(e, "$1")))
                                .ToArray();

                            // The closing line carries "1000 thread" in its date field, in any
                            // letter case; that line is not returned as a comment.
                            if (part[2].ToLower().Contains("1000 thread"))
                            {
                                over1000 = true;
                            }
                            else
                            {
                                Match m = reDateTime.Match(part[2]);
                                // The fraction pattern is optional, so times with or without
                                // hundredths both parse; a line that does not match keeps its
                                // number with a default date.
                                DateTime datetime;
                                DateTime.TryParseExact(
                                    m.Groups["date"].Value + " " + m.Groups["time"].Value,
                                    "yyyy/MM/dd HH:mm:ss.FF",
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    System.Globalization.DateTimeStyles.None,
                                    out datetime);

                                // The ID is an empty string when the line has none.
                                comments.Add(new Comment(
                                    this,
                                    Interlocked.Increment(ref this.readcount),
                                    part[0],
                                    part[1],
                                    datetime,
                                    m.Groups["id"].Value,
                                    lines));
                            }
                        }
                    }
                }
            }
            finally
            {
                // Closed in finally so the connection is released even if parsing throws.
                response.Close();
            }
            return comments.ToArray();
        }

        /// <summary>
        /// Builds a form body for bbs.cgi and returns the reply page decoded as Shift_JIS.
        /// </summary>
        public string PostMessage(string author, string mail, string body)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("bbs={0}", Board.BoardName);
            sb.AppendFormat("&key={0}", HttpUtility.HtmlEncode(!Key.EndsWith(".dat") ? Key : Key.Substring(0, Key.Length - 4)));
            sb.AppendFormat("&time={0}", "1212078035");
            sb.AppendFormat("&submit={0}", HttpUtility.HtmlEncode("書き込む"));
            // Free text is percent-encoded from Shift_JIS bytes.
            sb.AppendFormat("&FROM={0}", HttpUtility.UrlEncode(author, Encoding.GetEncoding("shift_jis")));
            sb.AppendFormat("&mail={0}", HttpUtility.UrlEncode(mail, Encoding.GetEncoding("shift_jis")));
            sb.AppendFormat("&MESSAGE={0}", HttpUtility.UrlEncode(body, Encoding.GetEncoding("shift_jis")));
            sb.AppendFormat("&subject={0}", "");
            sb.AppendFormat("&hana={0}", "mogera");

            // The whole string is converted to Shift_JIS, so any character the earlier steps did
            // not escape is sent in that encoding.
            byte[] data = Encoding.GetEncoding("shift_jis").GetBytes(sb.ToString());
            HttpWebResponse response = this.PostMessageInternal(data);

            try
            {
                // Cookies from the reply go into the board's shared container, which
                // PostMessageInternal attaches to later posts.
                this.Board.Cookies.Add(response.Cookies);

                using (Stream stream = response.GetResponseStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("shift_jis"));
                    return reader.ReadToEnd();
                }
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// ContentLength is set to the byte count before the body is written, and the request is
        /// sent by GetResponse.
        /// </summary>
        private HttpWebResponse PostMessageInternal(byte[] data)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.CgiUri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            request.UserAgent = Article.UserAgent;
            request.Referer = this.DatUri + "index.html";
            request.Timeout = 5000;
            request.ReadWriteTimeout = request.Timeout;
            request.CookieContainer = this.Board.Cookies;

            request.GetRequestStream().Write(data, 0, data.Length);
            request.GetRequestStream().Flush();
            request.GetRequestStream().Close();

            return (HttpWebResponse)request.GetResponse();
        }
    }
}
