/*
 * Service for boards under two host suffixes, all keyed by the one Domain. ParseUrlImpl maps a
 * one-segment path to a board, and four or five segments to a thread named by the third and fourth
 * segments. Listing, dat and posting URLs put the board directly under the host. Comment checks
 * and extraction are handed to NichannelUtil, and reading uses the shared dat reader.
 */
using System;
using System.Text;

namespace Ixrodor.Providers.YyKakiko
{
	[System.ComponentModel.Composition.Export(typeof(Service))]
	internal class BbsServiceImpl : BbsService
	{
		public override string Domain
		{
			get { return "yy.kakiko.com"; }
		}

		public override int CommentCountLimit
		{
			get { return 1000; }
		}

		public override Encoding Encoding
		{
			get { return Encoding.GetEncoding("Shift_JIS"); }
		}

		protected override bool ParseUrlImpl(Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc)
		{
			if (!location.Host.EndsWith(".kakiko.com") && !location.Host.EndsWith(".60.kg"))
			{
				bdesc = null;
				adesc = null;
				return false;
			}

			// For example /test/read.cgi/news/123/ splits into test, read.cgi, news and 123,
			// giving board news and thread 123; a path of just news gives board news.
			var elems = location.AbsolutePath.Trim('/').Split('/');
			switch (elems.Length)
			{
			case 1:
				bdesc = new BoardDesc(new BoardKey(Domain, elems[0]), location.Host, elems[0]);
				adesc = null;
				return true;
			case 4:
			case 5:
				bdesc = new BoardDesc(new BoardKey(Domain, elems[2]), location.Host, elems[2]);
				adesc = new ArticleDesc(new ArticleKey(Domain, elems[2], elems[3]), location.Host, elems[2], elems[3]);
				return true;
			default:
				bdesc = null;
				adesc = null;
				return false;
			}
		}

		protected override string GetArticleMenuUrl(BoardDesc desc)
		{
			return string.Format("http://{0}/{1}/subject.txt", desc.WebEntityUrl.Host, desc.Name);
		}

		protected override ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime)
		{
			// The first two permanent-URL path segments become board and thread; news and 123 give
			// /news/dat/123.dat on the thread's host.
			var elems = desc.Key.PermanentUrl.AbsolutePath.Trim('/').Split('/');
			var datUrl = new Uri(string.Format("http://{0}/{1}/dat/{2}.dat", desc.WebEntityUrl.Host, elems[0], elems[1]));
			return new Nichannel.ArticleReaderImpl(datUrl, Encoding);
		}

		protected override CommentType CheckCommentTypeImpl(int number, string[] body, string[] data)
		{
			return NichannelUtil.CheckCommentType(number, data[0], data[1], data[2], false);
		}

		protected override CommentContents ExtractCommentContentsImpl(ArticleKey articleKey, Comment comment)
		{
			return NichannelUtil.ExtractCommentContents(comment);
		}

		protected override PostingSession CreatePostingSessionImpl(
			ArticleDesc desc, string author, string mailto, string[] body)
		{
			// elems[0] and elems[1] of the thread's web path go to the posting session as the same
			// two names used to build the referer URL.
			var elems = desc.WebEntityUrl.AbsolutePath.Trim('/').Split('/');
			var postingTargetUrl = GetPostingUrl(desc);
			var refererUrl = GetRefererUrlForPosting(desc);

			return new Nichannel.PostingSessionImpl(
				desc, postingTargetUrl, refererUrl,
				elems[0], elems[1], author, mailto, body);
		}

		protected string GetPostingUrl(ArticleDesc desc)
		{
			return string.Format("http://{0}/test/bbs.cgi", desc.WebEntityUrl.Host);
		}

		protected string GetRefererUrlForPosting(ArticleDesc desc)
		{
			var elems = desc.WebEntityUrl.AbsolutePath.Trim('/').Split('/');
			return string.Format("http://{0}/test/read.cgi/{1}/{2}/", desc.WebEntityUrl.Host, elems[0], elems[1]);
		}
	}
}
