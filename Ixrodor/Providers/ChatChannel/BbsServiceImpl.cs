/*
 * Service for one chat board host that reuses the shared subject-listing and dat-reading code,
 * with every URL placed under a cgi-bin segment. ParseUrlImpl maps page URLs to board and thread
 * descriptors. The reader and posting methods rebuild URLs from path segments of the thread's
 * URLs. Comment type checks and content extraction are handed to NichannelUtil.
 */
using System;
using System.Text;

namespace Ixrodor.Providers.ChatChannel
{
	[System.ComponentModel.Composition.Export(typeof(Service))]
	internal class BbsServiceImpl : BbsService
	{
		public override string Domain
		{
			get { return "cha2.net"; }
		}

		public override int CommentCountLimit
		{
			get { return 5000; }
		}

		public override Encoding Encoding
		{
			get { return Encoding.GetEncoding("shift_jis"); }
		}

		protected override bool ParseUrlImpl(Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc)
		{
			if (location.Host != Domain)
			{
				bdesc = null;
				adesc = null;
				return false;
			}

			// The first path segment is skipped: boards take the second segment, threads the
			// fourth and fifth. For example a/news gives board news, and a/test/read.cgi/news/123
			// gives board news and thread 123.
			var elems = location.AbsolutePath.Trim('/').Split('/');
			switch (elems.Length)
			{
			case 2: // bbsname/
			case 3: // bbsname/index.html
				bdesc = new BoardDesc(new BoardKey(Domain, elems[1]), location.Host, elems[1]);
				adesc = null;
				return true;
			case 5: // bbsname/test/read.cgi/boardname/threadname/
			case 6: // bbsname/test/read.cgi/boardname/threadname/lastno/
				bdesc = new BoardDesc(new BoardKey(Domain, elems[3]), location.Host, elems[3]);
				adesc = new ArticleDesc(new ArticleKey(Domain, elems[3], elems[4]), location.Host, elems[3], elems[4]);
				return true;
			default:
				bdesc = null;
				adesc = null;
				return false;
			}
		}

		protected override string GetArticleMenuUrl(BoardDesc desc)
		{
			return string.Format("http://{0}/cgi-bin/{1}/subject.txt", desc.WebEntityUrl.Host, desc.Name);
		}

		protected override ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime)
		{
			// The first two segments of the permanent URL path fill the dat URL; segments news and
			// 123 give /cgi-bin/news/dat/123.dat on the thread's host.
			var elems = desc.Key.PermanentUrl.AbsolutePath.Trim('/').Split('/');
			var datUrl = new Uri(string.Format("http://{0}/cgi-bin/{1}/dat/{2}.dat", desc.WebEntityUrl.Host, elems[0], elems[1]));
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
			// Posting goes to a fixed script on the thread's host, whatever the board.
			return string.Format("http://{0}/cgi-bin/test/bbs.cgi", desc.WebEntityUrl.Host);
		}

		protected string GetRefererUrlForPosting(ArticleDesc desc)
		{
			var elems = desc.WebEntityUrl.AbsolutePath.Trim('/').Split('/');
			return string.Format("http://{0}/cgi-bin/test/read.cgi/{1}/{2}/", desc.WebEntityUrl.Host, elems[0], elems[1]);
		}
	}
}
