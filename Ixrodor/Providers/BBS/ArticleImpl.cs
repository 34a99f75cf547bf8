/*
 * Fetches one thread's dat file over HTTP, turns its lines into comments, and posts replies
 * through the board's cgi endpoint. Later fetches resume from the last byte read by sending a
 * Range request. GetNewComments drives the flow: GetResponse builds the request with GetRequest,
 * then updates the shared lastsize and readcount counters from the status code and Content-Range.
 * After that, CommentExt.Parse parses each line of the body. readcount numbers the comments and
 * lastsize marks where the next fetch starts; both are rolled back or zeroed when a fetch fails or
 * the file no longer lines up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Threading;
using Ixrodor.Providers.BBS;
using System.Linq;
using System.Net.Cache;

namespace Ixrodor.Providers.BBS
{
	using System;
	using System.Collections.Generic;

	internal class ArticleImpl : Article
	{
		/// <summary>
		/// Sent as the User-Agent on both dat fetches and posts.
		/// </summary>
		public static readonly string UserAgent = "Monazilla/1.00";

		public readonly BoardImpl Board;
		public readonly ArticleInfo ArticleInfo;
		/// <summary>
		/// Set once the terminal marker comment has been parsed; after that, GetNewComments returns
		/// an empty array without touching the network.
		/// </summary>
		volatile bool over1000;

		/// <summary>
		/// Starts at the count from the thread list and only rises, to the highest comment number
		/// parsed.
		/// </summary>
		int commentcount;
		public ArticleImpl(BoardImpl board, ArticleInfo ai)
		{
			this.Board = board;
			this.ArticleInfo = ai;
			this.commentcount = ai.CommentCount;
		}

		public override ArticleKey Key
		{
			get { return this.ArticleInfo.Key; }
		}

		public override string Title
		{
			get { return this.ArticleInfo.Title; }
		}

		public override int CommentCount
		{
			get { return this.commentcount; }
		}

		public string DatUri
		{
			get { return "http://" + Board.HostName + "/" + Board.BoardName + "/dat/" + Key; }
		}

		public string CgiUri
		{
			get { return "http://" + Board.HostName + "/test/bbs.cgi?guid=ON"; }
		}

		public override Uri Uri
		{
			get { return new Uri(this.DatUri); }
		}

		[Obsolete()]
		public override string Scope
		{
			get { return this.Board.BoardName + "/" + Key; }
		}

		public override bool IsTerminated
		{
			get { return over1000; }
		}

		/// <summary>
		/// Local clock minus the server's Date header, refreshed on every response that carries
		/// one; positive when the local clock runs ahead.
		/// </summary>
		TimeSpan serverToLocalTime = TimeSpan.Zero;
		public override TimeSpan ServerToLocalTime
		{
			get { return serverToLocalTime; }
		}

		/// <summary>
		/// Byte offset the next differential fetch starts from, i.e. the bytes already consumed;
		/// read and written through Interlocked.
		/// </summary>
		long lastsize;
		/// <summary>
		/// Number of comments parsed so far; the next line read gets number readcount + 1.
		/// </summary>
		int readcount;

		/// <summary>
		/// Matches a Content-Range value such as "bytes 1000-1499/1500", capturing the first byte,
		/// the last byte and the total; the "*" forms match without those digits.
		/// </summary>
		static Regex reRange = new Regex(@"bytes\s+(?:(?<p0>\d*)-(?<p1>\d*)|\*)/(?:(?<length>\d+)|\*)");

		HttpWebRequest GetRequest(bool differencial)
		{
			HttpWebRequest rv = null;

			if (rv == null)
			{
				rv = WebRequest.Create(this.DatUri) as HttpWebRequest;
				rv.ReadWriteTimeout = 3000;
				rv.Timeout = 5000;
				rv.KeepAlive = false;
				rv.UserAgent = ArticleImpl.UserAgent;
				try
				{
					rv.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Reload);
				}
				catch (NotImplementedException) { }
			}

			// AddRange with a single offset asks for everything from lastsize to the end, so only
			// bytes appended since the last read come back.
			if (differencial)
				rv.AddRange((int)Interlocked.Read(ref lastsize));
			rv.Headers.Add("Pragma", "no-cache");
			rv.Headers.Add("Cache-Control", "no-cache");

			return rv;
		}
		#region 外部向け操作

		HttpWebResponse GetResponse(bool differencial)
		{
			// Snapshot taken before the request, so the returned range can be checked against the
			// offset that was actually asked for.
			long lastsize = Interlocked.Read(ref this.lastsize);
			HttpWebRequest rqst = this.GetRequest(differencial);
			try
			{
				HttpWebResponse result = (HttpWebResponse)rqst.GetResponse();
				if (result.Headers[HttpResponseHeader.Date] != null)
				{
					DateTime date = DateTime.Parse(result.Headers[HttpResponseHeader.Date]);
					this.serverToLocalTime = DateTime.Now - date;
				}
				
				
				// 206 means the server honoured the Range header; any other success status is
				// treated as the whole file and replaces everything read so far.
				if (result.StatusCode == HttpStatusCode.PartialContent)
				{
					if(!differencial)
						throw new InvalidDataException("意図しない部分データが返されました。");

					Match m = reRange.Match(result.Headers[HttpResponseHeader.ContentRange] ?? "");
					if (m.Success)
					{
						long p0 = long.Parse(m.Groups["p0"].Value);
						long p1 = long.Parse(m.Groups["p1"].Value);
						long length = long.Parse(m.Groups["length"].Value);

						// If the range does not start where the last read ended, the file has
						// changed, so the counters are zeroed and the caller gets an error; the
						// next call refetches from byte 0.
						if(lastsize != long.Parse(m.Groups["p0"].Value))
						{
							this.Reset();
							throw new WebException("スレッドが改変されました。(416)");
						}
						// Example: lastsize 1000 and "bytes 1000-1499/1500" leave lastsize at
						// 1500, the next offset to request.
						Interlocked.Exchange(ref this.lastsize, p1 + 1);
					}
					else
						Interlocked.Add(ref this.lastsize, result.ContentLength);
				}
				else
				{
					// A whole-file response restarts numbering at 1 and sets the offset to the
					// full length just received.
					Interlocked.Exchange(ref this.readcount, 0);
					Interlocked.Exchange(ref this.lastsize, result.ContentLength);
				}

				return result;
			}
			catch (WebException)
			{
				throw;
			}
		}

		public void Reset()
		{
			Interlocked.Exchange(ref this.readcount, 0);
			Interlocked.Exchange(ref this.lastsize, 0);
		}

		List<Comment> comments = new List<Comment>();
		public override Comment[] GetNewComments()
		{
			if (over1000)
				return new Comment[0];

			// Saved so that a timeout while reading the body can undo the counter changes
			// GetResponse has already made.
			long startsize = Interlocked.Read(ref this.lastsize);
			int startcount = this.readcount;
			WebResponse rspns = null;
			List<Comment> result = new List<Comment>();
			try
			{
				rspns = this.GetResponse(true);
				if (rspns == null)
					return new Comment[0];

				using (Stream s = rspns.GetResponseStream())
				{
					try
					{
						Encoding encoding = Encoding.GetEncoding("shift_jis");
						TextReader tr = new StreamReader(s, encoding);
						string l;
						// Stops at end of stream, at the first empty line, or as soon as the
						// terminal marker is seen.
						while (!over1000 && !string.IsNullOrEmpty(l = tr.ReadLine()))
						{
							// The number passed in is positional, taken from readcount, not from
							// the line itself.
							Comment c = CommentExt.Parse(this, this.readcount + 1, l);
							if (!c.IsOver1000)
							{
								Interlocked.Increment(ref this.readcount);
								if (c.Number > this.commentcount)
									this.commentcount = c.Number;
								result.Add(c);
							}
							else
								this.over1000 = true;
						}
					}
					catch (WebException we)
					{
						switch (we.Status)
						{
							case WebExceptionStatus.Timeout:
								Console.WriteLine("Timed out: [{0}] {1}", this.Key.Number, this.Title);
								// lastsize was advanced when the headers arrived, before the body
								// was read. Restoring both counters and dropping the partial
								// results makes the next call request the same bytes again instead
								// of skipping them.
								Interlocked.Exchange(ref this.lastsize, startsize);
								Interlocked.Exchange(ref this.readcount, startcount);
								result.Clear();
								break;
							default: throw;
						}
					}
				}
			}

			catch (WebException we)
			{
				// On an HTTP error status the counters are zeroed, so the next attempt fetches the
				// whole file; other failures leave them as they are and are rethrown.
				if (we.Status == WebExceptionStatus.ProtocolError)
					this.Reset();
				throw;
			}
			finally
			{
				if (rspns != null)
					rspns.Close();
			}

			return result.ToArray();
		}

		/// <summary>
		/// Posts already-encoded form bytes to the board's cgi endpoint and returns the raw
		/// response for the caller to read and close.
		/// </summary>
		internal HttpWebResponse PostMessageInternal(byte[] data)
		{
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(this.CgiUri);
			httpWebRequest.Method = "POST";
			httpWebRequest.ContentType = "application/x-www-form-urlencoded";
			httpWebRequest.ContentLength = data.Length;
			httpWebRequest.UserAgent = ArticleImpl.UserAgent;
			httpWebRequest.Referer = this.DatUri + "index.html";
			httpWebRequest.Timeout = 5000;
			httpWebRequest.ReadWriteTimeout = httpWebRequest.Timeout;
			// The board's cookie container is sent and is then refilled with the response cookies.
			// Cookies set by one post therefore go out with the next post on any thread of the
			// same board.
			httpWebRequest.CookieContainer = this.Board.Cookies;

			//POST送信するデータを書き込む準備
			httpWebRequest.GetRequestStream().Write(data, 0, data.Length);
			httpWebRequest.GetRequestStream().Flush();
			httpWebRequest.GetRequestStream().Close();

			//応答データを受け取る
			HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			this.Board.Cookies.Add(httpWebResponse.Cookies);
			return httpWebResponse;
		}

		public override PostingContext CreatePostingContext(string author, string mail, string body)
		{
			return new PostingContextImpl(this, author, mail, body);
		}

		#endregion
	}
}
