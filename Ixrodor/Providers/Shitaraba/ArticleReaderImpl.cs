/*
 * Dat reader for a site whose reader script takes the starting comment number as a path suffix, so
 * each fetch asks only for comments after skipCount. It keeps no state of its own. Its lines carry
 * a leading field that ParseComment removes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Cache;
using System.Text;

namespace Ixrodor.Providers.Shitaraba
{
	internal class ArticleReaderImpl : DatArticleReader
	{
		private readonly string requestUrl;

		public ArticleReaderImpl(Uri datUrl, Encoding encoding)
		{
			requestUrl = datUrl.AbsoluteUri.TrimEnd('/') + "/";
		}

		protected override void DisposeImpl()
		{
		}

		protected override Encoding Encoding
		{
			get { return Encoding.GetEncoding("euc-jp"); }
		}

		protected override void ResetReaderStatus()
		{
		}

		protected override void RetrieveData<T>(int skipCount, HttpWebResponseHandler<T> handler, T state)
		{
			// With skipCount 10 the request ends in /11-, asking for comment 11 onward.
			var request = (HttpWebRequest)WebRequest.Create(requestUrl + (skipCount + 1) + "-");
			request.UserAgent = "Monazilla/1.00";
			request.ReadWriteTimeout = 3000;
			request.Timeout = 5000;
			request.KeepAlive = true;
			try
			{
				// If the runtime does not support a cache policy, the request goes ahead without
				// one.
				request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Reload);
			}
			catch (NotImplementedException)
			{
			}
			request.BeginGetResponse(ar =>
			{
				try
				{
					var response = (HttpWebResponse)request.EndGetResponse(ar);
					handler(response, null, (T)ar.AsyncState);
				}
				catch (Exception ex)
				{
					handler(null, ex, (T)ar.AsyncState);
				}
			}, state);
		}

		protected override Comment ParseComment(DateTime responseUtcTime, int number, string entry, bool incremental)
		{
			// Drops the first field, up to and including the first <>, before the shared parser
			// sees the line.
			int i = entry.IndexOf("<>");
			entry = entry.Substring(i + 2);
			return NichannelUtil.ParseCommentLine(responseUtcTime, number, entry, CommentType.OptionalMask, incremental, true);
		}
	}
}
