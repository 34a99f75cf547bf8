using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Ixrodor.Providers
{
	/// <summary>
	/// A web file that grows at its end (a thread's dat): each request asks only for what came
	/// after the part already read.
	/// </summary>
	public class HttpGrowContent : IDisposable
	{
		static readonly Regex reRange = new Regex(@"bytes\s+(?:(?<p0>\d*)-(?<p1>\d*)|\*)/(?:(?<length>\d+)|\*)");
		static readonly string UserAgent = @"Monazilla/1.00";

		readonly Uri url;
		readonly bool gzip;
		readonly string userAgent;
		string etag;
		long size;
		HttpWebRequest pending;

		public long ReadSize
		{
			get
			{
				return Interlocked.Read(ref size);
			}
			set
			{
				Interlocked.Exchange(ref size, value);
			}
		}

		public HttpGrowContent(string url)
			: this(new Uri(url), false, null)
		{
		}

		/// <summary>
		/// gzip asks for a compressed answer; userAgent null sends Monazilla's.
		/// </summary>
		public HttpGrowContent(Uri url, bool gzip, string userAgent)
		{
			this.url = url;
			this.gzip = gzip;
			this.userAgent = userAgent ?? UserAgent;
		}

		/// <summary>
		/// Aborts a request still under way.
		/// </summary>
		public void Dispose()
		{
			var request = Interlocked.Exchange(ref pending, null);
			if (request != null)
				request.Abort();
		}

		public void Reset()
		{
			this.ReadSize = 0;
		}

		/// <summary>
		///   If the specified etag is a weak one (i.e. it is a string prefixed with "W/"),
		///   the method returns a strong version of the etag. (The prefix "W/" is removed.)
		/// </summary>
		private static string getStrongETag(string etag)
		{
			if (etag == null)
				return null;
			// Only the "W/" prefix is dropped, so the stored tag can be sent back in
			// If-None-Match.
			if (etag.StartsWith("W/"))
				return etag.Substring(2);
			return etag;
		}

		/// <summary>
		///   Requests the HTTP resource.  Once some data has been read, only the part
		///   from the last byte read on is requested.
		///   This method returns null only if a condition-GET HTTP request returns 304 Not Modified.
		/// </summary>
		/// <returns>
		///   The response, or null if the resource is not modified.
		/// </returns>
		public HttpWebResponse RetrieveData()
		{
			HttpWebRequest request = this.GetRequestObject();

			HttpWebResponse webResponse;
			try
			{
				webResponse = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				if (e.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse wresp = (HttpWebResponse)e.Response;
					if (wresp.StatusCode == HttpStatusCode.NotModified)
					{
						// A 304 arrives as a ProtocolError WebException; its response must be
						// closed here because null is returned instead.
						wresp.Close();
						return null;
					}
					// Other statuses go on with the exception; its response is closed to free the
					// connection, and its status stays readable.
					wresp.Close();
				}
				throw;
			}
			return Accept(webResponse);
		}

		/// <summary>
		///   Requests the same part without waiting, and calls handler with the response,
		///   or with null when it is not modified, or with null and the error. skipCount is not used:
		///   ReadSize says where to go on. A handler that throws is called again with the error.
		/// </summary>
		public void RetrieveData<T>(int skipCount, HttpWebResponseHandler<T> handler, T state)
		{
			HttpWebRequest request = this.GetRequestObject();
			pending = request;
			request.BeginGetResponse(ar =>
			{
				try
				{
					HttpWebResponse webResponse;
					try
					{
						webResponse = (HttpWebResponse)request.EndGetResponse(ar);
					}
					catch (WebException e)
					{
						if (e.Status == WebExceptionStatus.ProtocolError
							&& ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.NotModified)
						{
							e.Response.Close();
							handler(null, null, state);
							return;
						}
						if (e.Status == WebExceptionStatus.ProtocolError)
							e.Response.Close();
						throw;
					}
					handler(Accept(webResponse), null, state);
				}
				catch (Exception ex)
				{
					handler(null, ex, state);
				}
			}, null);
		}

		/// <summary>
		///   Takes in a response's status and range, and returns it, or null for 304.
		/// </summary>
		private HttpWebResponse Accept(HttpWebResponse webResponse)
		{
			try
			{
				switch (webResponse.StatusCode)
				{
					case HttpStatusCode.OK:
						// A full 200 reply after data was already read means the server ignored
						// the Range header, so appending it would duplicate bytes.
						if (this.ReadSize > 0)
							throw new InvalidDataException("応答が PartialContent ではありません");
						this.etag = getStrongETag(webResponse.Headers[HttpResponseHeader.ETag]);
						// ContentLength is -1 when the header is absent, which the next request
						// treats as nothing read.
						this.ReadSize = webResponse.ContentLength;
						break;

					case HttpStatusCode.NotModified:
						webResponse.Close();
						return null;

					case HttpStatusCode.PartialContent:
						Match range = reRange.Match(webResponse.Headers[HttpResponseHeader.ContentRange] ?? "");
						if (!range.Success)
							throw new InvalidDataException("PartialContent が ContentRange を含んでいません");
						long reqOffset = long.Parse(range.Groups["p0"].Value);
						// Content-Range end is inclusive, so "bytes 100-199/500" gives replyBound
						// 200, the offset to request next. A "*" range leaves the group empty and
						// long.Parse throws.
						long replyBound = long.Parse(range.Groups["p1"].Value) + 1;
						long wholeSize = long.Parse(range.Groups["length"].Value);
						this.etag = getStrongETag(webResponse.Headers[HttpResponseHeader.ETag]);
						this.ReadSize = replyBound;
						break;

					default:
						throw new ApplicationException("予期しない応答です: " + webResponse.StatusCode);
				}
				return webResponse;
			}
			catch
			{
				// The response is closed on any failure here, but on success the caller owns it
				// and must close it.
				webResponse.Close();
				throw;
			}
		}

		private HttpWebRequest GetRequestObject()
		{
			HttpWebRequest request = null;
			if (request == null)
			{
				request = WebRequest.Create(url) as HttpWebRequest;
				request.ReadWriteTimeout = 3000;
				request.Timeout = 5000;
				request.KeepAlive = false;
				request.UserAgent = userAgent;
				try
				{
					// Some runtimes do not implement cache policy, so that failure is ignored.
					request.CachePolicy = new System.Net.Cache.RequestCachePolicy(
						System.Net.Cache.RequestCacheLevel.Reload);
				}
				catch (NotImplementedException)
				{
				}
			}
			// One byte back, the end of the last line read: the answer then starts with an empty line,
			// which tells the reader that the file has only grown.
			if (this.ReadSize > 0)
				request.AddRange(checked((int)this.ReadSize - 1));
			if (this.gzip)
				request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip");
			if (this.etag != null)
				request.Headers.Add(HttpRequestHeader.IfNoneMatch, this.etag);
			request.Headers.Add(HttpRequestHeader.Pragma, @"no-cache");
			request.Headers.Add(HttpRequestHeader.CacheControl, @"no-cache");
			return request;
		}
	}
}
