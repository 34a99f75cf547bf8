/*
 * Service for one fixed host whose boards are named by a category and number pair, using EUC-JP
 * text. ParseUrlImpl joins those two segments into the board name, CreateArticleReaderImpl reads
 * through the rawmode script, and CreatePostingSessionImpl reuses the Nichannel posting session
 * with renamed form fields and an added DIR field.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;

namespace Ixrodor.Providers.Shitaraba
{
	[Export(typeof(Service))]
	class BbsServiceImpl : BbsService
	{
		public override string Domain {
			get {
				return "jbbs.livedoor.jp";
			}
		}

		public override int CommentCountLimit {
			get {
				return 1000;
			}
		}

		public override Encoding Encoding {
			get {
				return Encoding.GetEncoding("euc-jp");
			}
		}
		
		protected override bool ParseUrlImpl(Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc)
		{
			// The host must equal Domain exactly, so subdomains are rejected.
			if (location.Host != Domain) {
				bdesc = null;
				adesc = null;
				return false;
			}
			
			string[] parts = location.AbsolutePath.Trim('/').Split('/');
			switch (parts.Length) {
			case 2:	// board url
				// Example: /anime/1234/ gives the board name anime/1234.
				var stPath = parts[0] + "/" + parts[1];
				bdesc = new BoardDesc(new BoardKey(Domain, stPath), location.Host, stPath);
				adesc = null;
				return true;
			case 5:
			case 6:	// article url
				// Example: /bbs/read.cgi/anime/1234/5678/ has five segments, giving board
				// anime/1234 and article 5678; a sixth segment is accepted and ignored.
				var tpath = parts[2] + "/" + parts[3];				
				bdesc = new BoardDesc(new BoardKey(Domain, tpath), location.Host, tpath);
				adesc = new ArticleDesc(new ArticleKey(Domain, tpath, parts[4]), location.Host, tpath, parts[4]);
				return true;
			default:
				bdesc = null;
				adesc = null;
				return false;
			}
		}
		
		protected override string GetArticleMenuUrl(BoardDesc desc) {
			return string.Format("http://{0}/{1}/subject.txt", desc.WebEntityUrl.Host, desc.Name);
		}
		
		protected override ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime)
		{
			// Expects the permanent URL path to hold category, number and article id in its first
			// three segments.
			string[] parts = desc.Key.PermanentUrl.AbsolutePath.Trim('/').Split('/');
			string urlString = string.Format("http://{0}/bbs/rawmode.cgi/{1}/{2}/{3}/",
			                                 desc.WebEntityUrl.Host, parts[0], parts[1], parts[2]);

			Uri url = new Uri(urlString);
			return new ArticleReaderImpl(url, this.Encoding);
		}		
		
		protected override CommentType CheckCommentTypeImpl(int number, string[] body, string[] data) {
			return NichannelUtil.CheckCommentType(number, data[0], data[1], data[2], true);
		}

		protected override CommentContents ExtractCommentContentsImpl(ArticleKey articleKey, Comment comment)
		{
			return NichannelUtil.ExtractCommentContents(comment);
		}
		
		
		protected override PostingSession CreatePostingSessionImpl(ArticleDesc desc, string author, string mailto, string[] body)
		{
			// Segment 0 goes into the DIR field and segments 1 and 2 are passed as board and
			// article id, so the web path needs at least three segments.
			var parts = desc.WebEntityUrl.AbsolutePath.Trim('/').Split('/');
			string postingUrl = GetPostingUrl(desc);
			string refererUrl = GetRefererUrlForPosting(desc);
			
			var session = new Ixrodor.Providers.Nichannel.PostingSessionImpl(desc, postingUrl, refererUrl, parts[1], parts[2], author, mailto, body);
			session.Encoding = this.Encoding;
			session["DIR"] = parts[0];
			session.ChangeFieldName("bbs", "BBS");
			session.ChangeFieldName("key", "KEY");
			session.ChangeFieldName("time", "TIME");
			session.ChangeFieldName("FROM", "NAME");
			session.ChangeFieldName("mail", "MAIL");
			return session;
		}

		/// <summary>
		/// The posting address is fixed and does not depend on desc.
		/// </summary>
		protected string GetPostingUrl(ArticleDesc desc) {			
			return "http://jbbs.livedoor.jp/bbs/write.cgi/";
		}

		protected string GetRefererUrlForPosting(ArticleDesc desc) {
			var parts = desc.WebEntityUrl.AbsolutePath.Trim('/').Split('/');
			return string.Format("http://{0}/bbs/read.cgi/{1}/{2}/{3}/",
			                     desc.WebEntityUrl.Host, parts[0], parts[1], parts[2]);
		}
	}
}
