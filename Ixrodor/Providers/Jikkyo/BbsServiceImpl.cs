/*
 * Service for boards on subdomains of its domain that reuses the Nichannel reader and posting
 * session. ParseUrlImpl turns web URLs into keys under Domain while keeping the actual host for
 * web addresses, and the other methods rebuild the subject.txt, dat, read and post URLs from those
 * descriptors.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;

namespace Ixrodor.Providers.Jikkyo
{
	[Export(typeof(Service))]
	class BbsServiceImpl : BbsService
	{
		public override string Domain {
			get {
				return "jikkyo.org";
			}
		}

		public override int CommentCountLimit {
			get {
				return 1000;
			}
		}
		
		public override Encoding Encoding {
			get {
				return Encoding.GetEncoding("Shift_JIS");
			}
		}		
		
		protected override bool ParseUrlImpl(Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc)
		{
			// Only subdomains match; the bare domain fails the leading-dot suffix test.
			if (!location.Host.EndsWith(".jikkyo.org")) {
				bdesc = null;
				adesc = null;
				return false;
			}
			
			string[] parts = location.AbsolutePath.Trim('/').Split('/');
			switch (parts.Length) {
			case 1: // board url
				bdesc = new BoardDesc(new BoardKey(Domain, parts[0]), location.Host, parts[0]);
				adesc = null;
				return true;
			case 5:
			// Example: /test/read.cgi/news/123/ trims to four segments, giving board news and
			// article 123; a fifth segment is accepted and ignored.
			case 4: // article url
				bdesc = new BoardDesc(new BoardKey(Domain, parts[2]), location.Host, parts[2]);
				adesc = new ArticleDesc(new ArticleKey(Domain, parts[2], parts[3]), location.Host, parts[2], parts[3]);
				return true;
			default:
				bdesc = null;
				adesc = null;
				return false;
			}
		}
		
		protected override string GetArticleMenuUrl(BoardDesc desc) {			
			// For example, board news gives /news/subject.txt on the board's host.
			return string.Format("http://{0}/{1}/subject.txt", desc.WebEntityUrl.Host, desc.Name);
		}
		
		protected override ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime)
		{
			// Expects the permanent URL path to begin with board then article id, which form the
			// dat file path.
			string[] parts = desc.Key.PermanentUrl.AbsolutePath.Trim('/').Split('/');
			string urlString = string.Format("http://{0}/{1}/dat/{2}.dat", desc.WebEntityUrl.Host, parts[0], parts[1]);

			Uri url = new Uri(urlString);
			return new Ixrodor.Providers.Nichannel.ArticleReaderImpl(url, this.Encoding, false, null);
		}
		
		protected override CommentType CheckCommentTypeImpl(int number, string[] body, string[] data) {
			return NichannelUtil.CheckCommentType(number, data[0], data[1], data[2], false);
		}

		protected override CommentContents ExtractCommentContentsImpl(ArticleKey articleKey, Comment comment)
		{
			return NichannelUtil.ExtractCommentContents(comment);
		}
		
		protected override PostingSession CreatePostingSessionImpl(ArticleDesc desc, string author, string mailto, string[] body)
		{
			// Board and article id come from the first two segments of the web URL path, so that
			// path needs at least two.
			string[] parts = desc.WebEntityUrl.AbsolutePath.Trim('/').Split('/');
			string postingUrl = GetPostingUrl(desc);
			string refererUrl = GetRefererUrlForPosting(desc);
						
			return new Ixrodor.Providers.Nichannel.PostingSessionImpl(desc, postingUrl, refererUrl, parts[0], parts[1], author, mailto, body);
		}

		protected string GetPostingUrl(ArticleDesc desc) {
			return string.Format("http://{0}/test/bbs.cgi?guid=ON", desc.WebEntityUrl.Host);
		}

		protected string GetRefererUrlForPosting(ArticleDesc desc) {
			var parts = desc.WebEntityUrl.AbsolutePath.Trim('/').Split('/');
			return string.Format("http://{0}/test/read.cgi/{1}/{2}/",
			                     desc.WebEntityUrl.Host, parts[0], parts[1]);
		}
	}
}
