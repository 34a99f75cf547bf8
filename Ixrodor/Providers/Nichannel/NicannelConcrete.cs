/*
 * Turns board and thread URLs on accepted hosts into descriptors, and builds request URLs from the
 * host, board name and article name that ParseUrl recovers from a descriptor's web URL.
 * ParseUrlImpl, GetWebPageUrlImpl, ReadComment and CreateArticleReaderImpl depend on that parse,
 * while the posting and referer URLs split the path themselves. Reading goes through
 * ArticleReaderImpl, comment typing and extraction through NichannelUtil, and posting through
 * PostingSessionImpl. The provider class fetches an HTML board menu and pulls groups and boards
 * out of it with two regular expressions.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Ixrodor.Providers.Nichannel
{
	[Export(typeof(Service))]
	class BbsServiceImpl : BbsService
	{
		public override int CommentCountLimit
		{
			get { return 1000; }
		}

		public override string Domain
		{
			get { return "2ch.net"; }
		}

		public override Encoding Encoding
		{
			get { return Encoding.GetEncoding("Shift_JIS"); }
		}

		protected override bool ParseUrlImpl(Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc)
		{
			// Only subdomains pass: the host must end with "." plus Domain or with ".bbspink.com",
			// so the bare Domain itself is rejected.
			if (!location.Host.EndsWith("." + Domain)
				&& !location.Host.EndsWith(".bbspink.com")) {
				bdesc = null;
				adesc = null;
				return false;
			}

			string host, boardName, articleName;
			ParseUrl(location, out host, out boardName, out articleName);

			// ParseUrl sets host and boardName to null exactly when it returns false, so this
			// check rejects the same paths.
			if (host == null || boardName == null) {
				bdesc = null;
				adesc = null;
				return false;
			}

			bdesc = new BoardDesc(new BoardKey(Domain, boardName), host, boardName);
			// A board URL with no article part still returns true, with a null article descriptor.
			if (articleName == null) {
				adesc = null;
			} else {
				adesc = new ArticleDesc(new ArticleKey(Domain, boardName, articleName), host, boardName, articleName);
			}

			return true;
		}

		private bool ParseUrl(Uri location, out string host, out string boardName, out string articleName)
		{
			var relpath = location.AbsolutePath.Trim('/');

			var path = relpath.Split('/');
			// The segment count picks the layout: one is a board, two a board plus whatever
			// follows as the article name, four or five the read.cgi form with board at index 2
			// and article at index 3; a fifth segment such as "l50" is dropped.
			switch (path.Length) {
			case 1:
				// http://hogemoge.net/board/
				boardName = path[0];
				articleName = null;
				break;
			case 2:
				// http://hogemoge.net/board/l50
				// http://hogemoge.net/board/1-100
				boardName = path[0];
				articleName = path[1];
				break;
			case 4:
				// http://hogemoge.net/test/read.cgi/board/1193414209
				boardName = path[2];
				articleName = path[3];
				break;
			case 5:
				// http://hogemoge.net/test/read.cgi/board/1193414209/l50
				boardName = path[2];
				articleName = path[3];
				break;
			default:
				host = null;
				boardName = null;
				articleName = null;
				return false;
			}
			
			// GetRunningHost returns the host unchanged, so on success host is always
			// location.Host.
			host = GetRunningHost(location.Host, boardName);
			return true;
		}

		protected override Uri GetWebPageUrlImpl(ArticleDesc adesc)
		{
			string host, boardName, articleName;
			if(ParseUrl(adesc.WebEntityUrl, out host, out boardName, out articleName)) {
				// Rebuilds the read.cgi page URL with a trailing slash; null when the web URL does
				// not parse.
				return new Uri(string.Format("http://{0}/test/read.cgi/{1}/{2}/", host, boardName, articleName));
			}
			return null;
		}

		private static string GetRunningHost(string host, string board)
		{
			return host;
		}

		protected override string GetArticleMenuUrl(BoardDesc desc)
		{
			return string.Format("http://{0}/{1}/subject.txt", desc.WebEntityUrl.Host, 
				desc.Name);
		}

		protected override bool ReadComment<T>(ArticleDesc desc, Int32? first, Int32? last, Int32? count, CommentArchiveHandler<T> handler, T state)
		{
			string host, boardName, articleName;
			if (!ParseUrl(desc.WebEntityUrl, out host, out boardName, out articleName)) {
				throw new ArgumentException("URL is invalid: " + desc.WebEntityUrl);
			}
		

			var builder = new StringBuilder();
			builder.AppendFormat("http://{0}/test/read.cgi/{1}/{2}/", host, boardName, articleName);
			// A count takes precedence and gives "l50" for 50; otherwise first and last surround a
			// dash with missing ends left empty, so first 10 and no last gives "10-", and neither
			// gives "-".
			if (count.HasValue) {
				builder.Append('l').Append(count.Value);
			} else {
				if (first.HasValue) {
					builder.Append(first.Value);
				}
				builder.Append('-');
				if (last.HasValue) {
					builder.Append(last.Value);
				}
			}
		


			var asyncResult = NetUtility.QueryUrl<T>(
				builder.ToString(),
				new HttpWebContentsHandler<T>(delegate(HttpWebResponse result, byte[] data, Exception error, T st) {
					// The callback ignores the response and bytes and passes null with the error
					// and state to handler.
					handler(null, error, st);
				}),
				state
			);
			// True when NetUtility.QueryUrl returned a non-null result.
			return (asyncResult != null);
		}

		protected override ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime)
		{
			string host, boardName, articleName;
			if(!ParseUrl(desc.WebEntityUrl, out host, out boardName, out articleName)) {
				throw new ArgumentException(desc.WebEntityUrl.ToString());
			}

			string target;
			string useragent = null;
			bool moritapo = false;
			// Sources are chosen in order: when MoritapoUtil.AuthorizedForReading is set, the
			// offlaw.cgi URL with the URL-encoded session id, its user agent and the moritapo
			// flag; else, for realtime, the raw dat file; else a fixed r.so host taking host,
			// board and article as path parts.
			if (MoritapoUtil.AuthorizedForReading) {
				var sid = HttpUtility.UrlEncode(MoritapoUtil.DefaultSessionId);
				target = string.Format("http://{0}/test/offlaw.cgi/{1}/{2}/?raw=0.0&sid={3}", host, boardName, articleName, sid);
				useragent = MoritapoUtil.DefaultUserAgent;
				moritapo = true;
			} else if (realtime) {
				target = string.Format("http://{0}/{1}/dat/{2}.dat", host, boardName, articleName);
			} else {
				target = string.Format("http://bg20.2ch.net/test/r.so/{0}/{1}/{2}/", host, boardName, articleName);
			}

			return new ArticleReaderImpl(new Uri(target), this.Encoding, moritapo, useragent);
		}

		protected override CommentType CheckCommentTypeImpl(int number, string[] body, string[] data)
		{
			return NichannelUtil.CheckCommentType(number, data[0], data[1], data[2], false);
		}

		protected override CommentContents ExtractCommentContentsImpl(ArticleKey articleKey, Comment comment)
		{
			return NichannelUtil.ExtractCommentContents(comment);
		}

		// override of AbstractBbsService
		protected sealed override PostingSession CreatePostingSessionImpl(ArticleDesc desc, string author, string mailto, string[] body)
		{
			var path = desc.WebEntityUrl.AbsolutePath.Trim('/');
			var seg = path.Split('/');

			var postingUrl = GetPostingUrl(desc);
			var refererUrl = GetRefererUrlForPosting(desc);

			return new PostingSessionImpl(desc, postingUrl, refererUrl, seg[0], seg[1], author, mailto, body);
		}

		protected string GetPostingUrl(ArticleDesc desc)
		{
			return string.Format("http://{0}/test/bbs.cgi?guid=ON", desc.WebEntityUrl.Host);
		}

		protected string GetRefererUrlForPosting(ArticleDesc desc)
		{
			var path = desc.WebEntityUrl.AbsolutePath.Trim('/');
			var seg = path.Split('/');

			return string.Format("http://{0}/test/read.cgi/{1}/{2}/", desc.WebEntityUrl.Host, seg[0], seg[1]);
		}
	}
		
	[Export(typeof(Provider))]
	class BbsProviderImpl : BbsProvider
	{
		private static readonly Regex reGroup = new Regex(
			@"<B>(?<grpname>[^<]+)</B>",
			RegexOptions.ExplicitCapture);

		private static readonly Regex reCategory = new Regex(
			@"<A HREF=(?<href>[^ >]+)>(?<name>[^<]+)</(A|a)>",
			RegexOptions.ExplicitCapture);

		public override string Title
		{
			get { return "2ch"; }
		}

		public override Encoding Encoding
		{
			get { return Encoding.GetEncoding("Shift_JIS"); }
		}

		protected override string[] BbsTableUrl
		{
			get {
				// An appSettings entry "2chbbsmenu" replaces both default menu URLs with a single
				// one.
				var sp = System.Configuration.ConfigurationSettings.AppSettings["2chbbsmenu"];
				return (sp != null) ? new string[]{ sp }
					: new string[] {
						"http://menu.2ch.net/bbsmenu.html",
						"http://mirror.menuhost.example/2chmenu.html"
					};
			}
		}

		public override string ToString()
		{
			return "2ch.net";
		}

		protected override BoardInfo[] ParseBoardTableContent(string text)
		{
			// The parser is configured to start at "<A HREF=http" and close at "</font>"; reGroup
			// captures bold group names, and reCategory captures an unquoted href and the link
			// text, closing with either "</A>" or "</a>".
			var parser = new HtmlBoardMenuParser() {
				TableStartingText = "<A HREF=http",
				TableClosingText = "</font>",

				GroupHtmlExpression = reGroup,
				BoardHtmlExpression = reCategory,
			};

			return parser.Parse(text);
		}
	}
}
