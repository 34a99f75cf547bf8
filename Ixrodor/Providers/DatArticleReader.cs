/*
 * Reads a thread's comments from a dat-style text resource and tracks how many lines have been
 * read, so repeat calls only add new comments. GetNewCommentsImpl asks the subclass's RetrieveData
 * for a response after readCount lines, gunzips it when needed and parses each line with
 * ParseComment into a CommentArchive. When the server answers 206 Partial Content, the first line
 * must be empty; any other first line resets the reader and throws. Reset clears readCount and the
 * subclass's own fetch state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

namespace Ixrodor.Providers
{
	internal abstract class DatArticleReader : ArticleReaderBase
	{
		private int readCount = 0;

		protected abstract Encoding Encoding { get; }

		public DatArticleReader()
		{
		}

		public sealed override void Reset()
		{
			readCount = 0;
			ResetReaderStatus();
		}

		protected abstract void ResetReaderStatus();

		public sealed override void GetNewCommentsImpl<T>(CommentArchiveHandler<T> handler, T _state)
		{
			RetrieveData(readCount, (HttpWebResponse response, Exception error, T state) =>
			{
				CommentArchive ret = new CommentArchive();
				// ResponseTime is the local clock; ServerTime is set only when a Date header
				// exists, and comment times use the server's value when present.
				ret.ResponseTime = Chronos.UtcNow;
				// A null response is reported as an empty archive together with the fetch error,
				// so the handler sees the failure itself.
				if (response == null)
				{
					handler(ret, error, state);
					return;
				}

				try
				{
					DateTime responseTime;
					if (response.Headers[HttpResponseHeader.Date] != null)
					{
						var text = response.Headers[HttpResponseHeader.Date];
						responseTime = DateTime.Parse(text, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
						ret.ServerTime = responseTime;
					}
					else
					{
						responseTime = ret.ResponseTime.Value;
					}

					var incremental = response.StatusCode == HttpStatusCode.PartialContent;
					var stream = response.GetResponseStream();
					// A gzip body is fully decompressed into memory first, so the reader below
					// always works on plain text.
					var useGzip = (response.ContentEncoding ?? string.Empty).Contains("gzip");
					
					MemoryStream ms = null;
					if (useGzip)
					{
						ms = new MemoryStream();
						using (var zs = new GZipStream(stream, CompressionMode.Decompress))
							zs.CopyTo(ms);
						ms.Position = 0;
						stream = ms;
					}

					var reader = new StreamReader(stream, Encoding);
					// lastLine starts true only for partial content and marks the first line as
					// the overlap line that must be empty.
					var lastLine = incremental;
					for (string line; (line = reader.ReadLine()) != null; )
					{
						if (lastLine)
						{
							if (line.Length > 0)
							{
								Reset();
								// Should restart reading.
								throw new WebException(
									"差分コンテンツが不正です。", WebExceptionStatus.ReceiveFailure);
							}
							lastLine = false;
						}
						else
						{
							// readCount advances even when a line fails to parse, so comment
							// numbers stay aligned with line positions; bad lines are logged and
							// skipped.
							var number = ++readCount;

							Comment c;
							try
							{
								c = ParseComment(responseTime, number, line, incremental);
								ret.Add(c);
							}
							catch (FormatException)
							{
								Console.WriteLine("PARSE ERROR [{0}]: {1}", number, line);
							}
							catch (Exception ex)
							{
								Console.WriteLine("PARSE ERROR [{0}]: {1}", number, line);
								Console.Write(ex);
							}
						}
					}
					
					handler(ret, null, state);
				}
				finally
				{
					response.Close();
				}
			}, _state);
		}

		protected abstract void RetrieveData<T>(int skipCount, HttpWebResponseHandler<T> handler, T state);

		// Might throw WebException.
		protected HttpWebResponse RetrieveData(int skipCount)
		{
			HttpWebResponse ret = null;
			Exception ex = null;
			using (var signal = new ManualResetEvent(false))
			{
				RetrieveData(skipCount, (result, error, state) =>
				{
					ret = result;
					ex = error;
					signal.Set();
				}, 0);
				signal.WaitOne();
			}
			if (ex != null)
				throw ex;
			return ret;
		}

		/// <summary>
		/// The default passes the line straight to NichannelUtil; subclasses override it to strip
		/// site-specific leading fields.
		/// </summary>
		protected virtual Comment ParseComment(DateTime responseUtcTime, int number, string entry, bool incremental)
		{
			return NichannelUtil.ParseCommentLine(responseUtcTime, number, entry, CommentType.OptionalMask, incremental, false);
		}
	}
}
