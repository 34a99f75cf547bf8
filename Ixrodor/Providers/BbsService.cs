/*
 * Loads a board's thread list from a line-based subject listing and builds comment header fields
 * for posting. CreateArticleMenuImpl sends an asynchronous GET to the subclass's listing URL and
 * reloads rather than using a cached copy. It decodes the body with Encoding and matches each line
 * against reSubject, which splits out file name, title and the trailing count in parentheses. The
 * callback passes the handler the threads gathered so far, the server's Date time if it parsed,
 * and any exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Ixrodor.Providers
{
	internal abstract class BbsService : Service
	{
		public abstract Encoding Encoding { get; }

		private static readonly Regex reSubject = new Regex(
			@"^(?<file>[^<]+)(,|<>)(?<title>.+)\((?<num>[0-9]+)\)$",
			RegexOptions.Compiled | RegexOptions.ExplicitCapture
		);

		protected abstract string GetArticleMenuUrl(BoardDesc desc);

		protected sealed override void CreateArticleMenuImpl(BoardDesc desc, ArticleMenuHandlerRaw handler)
		{
			var request = (HttpWebRequest)WebRequest.Create(GetArticleMenuUrl(desc));
			request.AllowAutoRedirect = true;
			request.Timeout = 10 * 1000;
			request.ReadWriteTimeout = 3000;
			request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Reload);
			request.BeginGetResponse(ar =>
			{
				List<ArticleInfo> ret = new List<ArticleInfo>();
				DateTime? responseTime = null;
				Exception error = null;

				try
				{
					var response = (HttpWebResponse)request.EndGetResponse(ar);
					try
					{
						if (!string.IsNullOrEmpty(response.Headers[HttpResponseHeader.Date]))
						{
							try
							{
								responseTime = DateTime.Parse(response.Headers[HttpResponseHeader.Date], null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
							}
							catch
							{
								Console.WriteLine("FAILED PAESING FOR DATETIME: {0}", response.Headers[HttpRequestHeader.Date]);
							}
						}

						Dictionary<ArticleKey, int> relation = new Dictionary<ArticleKey,int>();
						using (var stream = response.GetResponseStream())
						{
							StreamReader reader = new StreamReader(stream, Encoding);
							string line;
							// Reading stops at the first empty line or end of stream, so rows
							// after a blank line are ignored.
							while (!string.IsNullOrEmpty(line = reader.ReadLine()))
							{
								var m = reSubject.Match(line);
								if (m.Success)
								{
									var key = new ArticleKey(Domain, desc.Name, m.Groups["file"].Value);
									// Only the first row for a given file name is kept; relation
									// maps each key to its index in ret.
									if (!relation.ContainsKey(key))
									{
										var adesc = new ArticleDesc(key, desc.WebEntityUrl.Host, desc.Name, key.Name);
										string title = HttpUtility.HtmlDecode(m.Groups["title"].Value.TrimEnd());
										// A count that does not fit an int throws here and lands
										// in the outer catch, so the rows read so far go to the
										// handler with that error.
										int num = int.Parse(m.Groups["num"].Value);
										relation[key] = ret.Count;

										int utc;
										DateTime? creationTime = null;
										// A numeric file name is taken as Unix epoch seconds; for
										// example 86400 gives a time one day after the epoch.
										if (int.TryParse(adesc.Key.Name, out utc))
											creationTime = new DateTime(1970, 1, 1).AddSeconds(utc);

										ret.Add(new ArticleInfo(this, adesc, title, num, creationTime));
									}
								}
							}
						}
					}
					finally
					{
						response.Close();
					}
				}
				catch (Exception ex)
				{
					error = ex;
				}

				handler(ret.ToArray(), responseTime, error);
			}, null);
		}

		/// <summary>
		/// Returns three header fields: name plus trip, mail (empty when null), and the time with a
		/// millisecond fraction plus an ID suffix. For example author "a", trip "x" and hash "h"
		/// give "a &lt;/b&gt;x &lt;b&gt;", and the third field ends in " ID:h".
		/// </summary>
		protected override string[] BuildCommentDataImpl(int number, DateTime time, string[] body, string author, string trip, string mail, string hash)
		{
			if (!string.IsNullOrEmpty(trip))
			{
				trip = string.Format("</b>{0} <b>", trip);
				if (!string.IsNullOrEmpty(author))
					trip = " " + trip;
			}
			if (!string.IsNullOrEmpty(hash))
				hash = string.Format(" ID:{0}", hash);
			return new string[]{
				string.Format("{0}{1}", author, trip),
				mail ?? string.Empty,
				string.Format("{0}{1}", time.ToString("yyyy/MM/dd HH:mm:ss.FFF"), hash)
			};
		}
	}
}
