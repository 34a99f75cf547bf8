/*
 * Maps URLs on one exact host to board and article descriptors and derives the subject-list, dat,
 * posting and referer URLs, all under a "livebbs" path prefix. Reading and posting are handed to
 * the Nichannel ArticleReaderImpl and PostingSessionImpl, and comment typing and extraction to
 * NichannelUtil, so the comment format is shared with that provider. The provider class lists one
 * board-table URL and parses it with TextBoardMenuParser.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;

namespace Ixrodor.Providers.LiveRacing
{
	[Export(typeof(Service))]
	class BbsServiceImpl : BbsService
	{
		public override string Domain
		{
			get { return "live-racing.net"; }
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
			// The host must equal Domain exactly, so subdomains are rejected here.
			if (location.Host != Domain) {
				bdesc = null;
				adesc = null;
				return false;
			}

			// Leading and trailing slashes are trimmed before splitting, so "/livebbs/rikuh/"
			// yields the two segments "livebbs" and "rikuh".
			var relpath = location.AbsolutePath.Trim('/');

			var path = relpath.Split('/');
			switch (path.Length) {
				case 2:
				case 3:
					// /livebbs/rikuh
					// /livebbs/rikuh/
					bdesc = new BoardDesc(new BoardKey(Domain, path[1]), location.Host, path[1]);
					adesc = null;
					return true;

				// With five or six segments, segment 3 is the board and segment 4 the article key;
				// for example "/test/read.cgi/livebbs/abc/123" gives board "abc" and article
				// "123".
				case 5:
				case 6:
					// /test/read.cgi/livebbs/01553443803/
					// /test/read.cgi/livebbs/01553443803
					bdesc = new BoardDesc(new BoardKey(Domain, path[3]), location.Host, path[3]);
					adesc = new ArticleDesc(new ArticleKey(Domain, path[3], path[4]), location.Host, path[3], path[4]);
					return true;

				default:
					bdesc = null;
					adesc = null;
					return false;
			}
		}

		protected override string GetArticleMenuUrl(BoardDesc desc)
		{
			return string.Format("http://{0}/livebbs/{1}/subject.txt", desc.WebEntityUrl.Host, 
				desc.Name);
		}

		protected override ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime)
		{
			// The dat URL takes the first two segments of the key's permanent URL path: a path
			// that trims to "abc/123" becomes "/livebbs/abc/dat/123.dat" on the descriptor's host.
			var path = desc.Key.PermanentUrl.AbsolutePath.Trim('/');
			var seg = path.Split('/');
			var url = new Uri(string.Format("http://{0}/livebbs/{1}/dat/{2}.dat", desc.WebEntityUrl.Host, seg[0], seg[1]));
			
			return new Nichannel.ArticleReaderImpl(url, this.Encoding, false, null);
		}

		protected override CommentType CheckCommentTypeImpl(int number, string[] body, string[] data)
		{
			// data holds the name, mail and attribute fields at indexes 0 to 2, as laid out by
			// NichannelUtil.ParseCommentLine; the shitaraba flag is passed as false.
			return NichannelUtil.CheckCommentType(number, data[0], data[1], data[2], false);
		}

		protected override CommentContents ExtractCommentContentsImpl(ArticleKey articleKey, Comment comment)
		{
			return NichannelUtil.ExtractCommentContents(comment);
		}

		protected override PostingSession CreatePostingSessionImpl(ArticleDesc desc, string author, string mailto, string[] body)
		{
			// The first two segments of the web URL path become the bbs and key form fields, so
			// that path needs at least two segments.
			var path = desc.WebEntityUrl.AbsolutePath.Trim('/');
			var seg = path.Split('/');

			var postingUrl = GetPostingUrl(desc);
			var refererUrl = GetRefererUrlForPosting(desc);

			return new Nichannel.PostingSessionImpl(desc, postingUrl, refererUrl, seg[0], seg[1], author, mailto, body);
		}

		protected string GetPostingUrl(ArticleDesc desc)
		{
			return string.Format("http://{0}/livebbs/test/bbs.cgi", desc.WebEntityUrl.Host);
		}

		protected string GetRefererUrlForPosting(ArticleDesc desc)
		{
			var path = desc.WebEntityUrl.AbsolutePath.Trim('/');
			var seg = path.Split('/');
			
			return string.Format("http://{0}/livebbs/test/read.cgi/{1}/{2}/", desc.WebEntityUrl.Host, seg[0], seg[1]);
		}
	}

	[Export(typeof(Provider))]
	class BbsProviderImpl : BbsProvider
	{
		public override string Title
		{
			get { return "LiveRacing"; }
		}

		public override Encoding Encoding
		{
			get { return Encoding.GetEncoding("Shift_JIS"); }
		}

		protected override string[] BbsTableUrl
		{
			get { return new string[]{
				"http://api.menuhost.example/menu/live-racing.brd",
			}; }
		}

		public override string ToString()
		{
			return "live-racing.net";
		}

		protected override BoardInfo[] ParseBoardTableContent(string text)
		{
			var parser = new TextBoardMenuParser();
			return parser.Parse(text);
		}
	}

}
