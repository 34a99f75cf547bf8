/*
 * Serves in-memory comment sets as a pseudo board on a fixed host, so recorded comments can be
 * replayed through the normal reader path. RegisterDataSet stores a comment array and its start
 * time under a new integer id and returns a URL ending in that id. ParseUrlImpl maps that URL to a
 * board and a single article keyed by the id, and CreateArticleReaderImpl looks the set up and
 * starts a DatArticlePlayer. After ReleaseDataSet, readers for that id can no longer be created.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;

namespace Ixrodor.Providers
{
	[Export(typeof(Service))]
	public class DatService : Service
	{
		/// <summary>
		/// Shared by every instance; seedId only increases, so an id is never handed out twice.
		/// </summary>
		private static readonly Dictionary<int, DatInfo> dict = new Dictionary<int, DatInfo>();
		private static int seedId = 1;
		
		private class DatInfo
		{
			public CommentContents[] Comments;
			public DateTime PlayOrigin;
		}
        
		/// <summary>
		/// Set to the player most recently created by CreateArticleReaderImpl.
		/// </summary>
		public static volatile DatArticlePlayer LastPlayer = null;
				
		public override string Domain {
			get {
				return "dat.viewer.example";
			}
		}

		public override int CommentCountLimit {
			get {
				return int.MaxValue;
			}
		}
		         
		public override bool NeedScheduling {
			get { return false; }
		}
		
		public override int MaximumReadParallelism {
			get { return 1; }
		}

		public override TimeSpan MinimumReadInterval {
			get { return TimeSpan.FromSeconds(2); }
		}
		
		public override TimeSpan MaximumReadInterval {
			get { return TimeSpan.FromSeconds(2); }
		}
		
		public static Uri RegisterDataSet(CommentContents[] comments, DateTime arrival)
		{
			int id = seedId++;
			dict.Add(id, new DatInfo() { Comments = comments, PlayOrigin = arrival });
			// The first registration gets id 1, so its URL path is /1.
			return new Uri("http://dat.viewer.example/" + id);
		}

		public static void ReleaseDataSet(Uri url)
		{
			string[] parts = url.AbsolutePath.Split('/');
			int id = int.Parse(parts.Last());
			dict.Remove(id);
		}
		
		protected override bool ParseUrlImpl(Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc)
		{
			if (location.Host != Domain) {
				bdesc = null;
				adesc = null;
				return false;
			}
			
			string[] parts = location.AbsolutePath.Split('/');
			// The last path segment must be an integer or int.Parse throws; it becomes the board
			// name, and the article is always "0".
			int id = int.Parse(parts.Last());
			
			var bKey = new BoardKey(this, id.ToString());
			var aKey = new ArticleKey(bKey, "0");
			bdesc = new BoardDesc(bKey, Domain, id.ToString());
			adesc = new ArticleDesc(aKey, Domain, id.ToString(), "0");
			return true;
		}
		
		protected override void CreateArticleMenuImpl(BoardDesc desc, ArticleMenuHandlerRaw handler) {
			var titleDesc = new ArticleDesc(new ArticleKey(desc.Key, "0"), Domain, desc.Name, "0");
			handler(new[] { new ArticleInfo(this, titleDesc, "再生スレ", 0, null) }, null, null);
		}
	 
		protected override ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime)
		{
			Article article = GetArticle(desc);

			var parts = desc.WebEntityUrl.AbsolutePath.Trim('/');
			int session = int.Parse(parts.Split('/')[0]);
			
			// An unknown or released id throws KeyNotFoundException here.
			DatInfo info = dict[session];
			// The offset is the time since registration, so a comment recorded 10 s after arrival
			// becomes due 10 s after this reader is created.
			var reader = new DatArticlePlayer(article, info.Comments, Chronos.UtcNow - info.PlayOrigin);
			LastPlayer = reader;
			reader.Play();
			return reader;
		}	 
	 
		protected override ArticleReader CreateArticleReaderImpl(System.IO.Stream stream)
		{
			throw new NotSupportedException();
		}
	 
		protected override CommentContents ExtractCommentContentsImpl(ArticleKey articleKey, Comment comment)
		{
			// Comments without Data get contents whose three middle fields are null and whose time
			// is the comment's own.
			if (comment.Data != null) {
				return NichannelUtil.ExtractCommentContents(comment);
			}
			else {
				return new CommentContents(comment, null, null, null, comment.Time);
			}
		}

		protected override CommentType CheckCommentTypeImpl(int number, string[] body, string[] data) {
			return NichannelUtil.CheckCommentType(number, data[0], data[1], data[2], false);
		}
		
		protected override PostingSession CreatePostingSessionImpl(ArticleDesc desc, string author, string mailto, string[] body)
		{
			return null;
		}
	}
}
