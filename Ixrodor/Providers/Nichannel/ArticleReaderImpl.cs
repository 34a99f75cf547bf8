/*
 * Dat reader that hands fetching to an HttpGrowContent page, which keeps what it has already
 * downloaded. Reset clears that page and disposal releases it.
 */
using System;
using System.IO.Compression;
using System.Text;

namespace Ixrodor.Providers.Nichannel
{
	internal class ArticleReaderImpl : DatArticleReader
	{
		static readonly char[] UrlSeparator = { '/' };
		private readonly HttpGrowContent page;

		public ArticleReaderImpl(Uri datUrl, Encoding encoding, bool gzip = false, string userAgent = null)
		{
			page = new HttpGrowContent(datUrl, gzip, userAgent);
		}

		protected override void DisposeImpl()
		{
			Utility.DisposeIfNotNull(page);
		}

		protected override Encoding Encoding
		{
			get { return Encoding.GetEncoding("Shift_JIS"); }
		}

		protected override void ResetReaderStatus()
		{
			page.Reset();
		}

		protected override void RetrieveData<T>(int skipCount, HttpWebResponseHandler<T> handler, T state)
		{
			// skipCount is not passed on; -1 goes to the page, which decides the range itself.
			page.RetrieveData(-1, handler, state);
		}
	}
}
