/*
 * Demo service with one fixed board and one fixed article on its own host, whose readers generate
 * comments locally; reading from a stream and posting are not supported.
 */
using System;
using System.ComponentModel.Composition;

namespace Ixrodor.Providers.Demonstration
{
	[Export(typeof(Service))]
	class BbsServiceImpl : Service
	{
		/// <summary>
		/// These descriptors are returned for every matching URL; the path segment text itself is
		/// never compared.
		/// </summary>
		private readonly BoardDesc myBoardDesc = new BoardDesc(new BoardKey("demo.viewer.example", "demo1"), "localhost", "demo1");
		private readonly ArticleDesc myArticleDesc = new ArticleDesc(new ArticleKey("demo.viewer.example", "demo1", "1"), "localhost", "demo1", "1");
		
		public override string Domain {
			get {
				return "demo.viewer.example";
			}
		}
		
		protected override void CreateArticleMenuImpl(BoardDesc desc, ArticleMenuHandlerRaw handler) {
			handler(new[] { new ArticleInfo(this, myArticleDesc, "デモスレ", 0, null) }, null, null);
		}
				
		protected override bool ParseUrlImpl(Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc)
		{
			if (location.Host != "demo.viewer.example") {
				bdesc = null;
				adesc = null;
				return false;
			}
			
			// Example: /demo1/1 gives two segments and maps to board and article; the root path
			// trims to an empty string that still splits into one segment, so it maps to the
			// board.
			string[] paths = location.AbsolutePath.Trim('/').Split('/');
			switch (paths.Length) {
			case 1:
				bdesc = myBoardDesc;
				adesc = null;
				return true;
			case 2:
				bdesc = myBoardDesc;
				adesc = myArticleDesc;
				return true;
			default:
				bdesc = null;
				adesc = null;
				return false;
			}
		}
		
		protected override ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime) {		
			// Each call starts a new generator thread, which keeps running until that reader is
			// disposed.
			return new ArticleReaderImpl();
		}
				
		protected override ArticleReader CreateArticleReaderImpl(System.IO.Stream stream) {
			throw new NotSupportedException();
		}
		
		protected override CommentType CheckCommentTypeImpl(int number, string[] body, string[] data) {
			return CommentType.General;
		}
		
		protected override CommentContents ExtractCommentContentsImpl(ArticleKey articleKey, Comment comment)
		{
			return new CommentContents(comment, null, null, null, comment.Time);
		}
		
		protected sealed override PostingSession CreatePostingSessionImpl(ArticleDesc desc, string author, string mailto, string[] body)
		{
			throw new NotSupportedException();
		}
	}
	
}
