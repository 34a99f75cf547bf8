using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;

namespace Ixrodor.Providers
{
	/// <summary>
	/// A site that serves boards and threads ([Export(typeof(Service))]); it reads URLs, thread
	/// lists and comments, and posts. The services and providers of this assembly are found
	/// through MEF on first use.
	/// </summary>
	public abstract class Service
	{
		#region Registry
		class Registry
		{
			[ImportMany]
			public Service[] Services = null;
			[ImportMany]
			public Provider[] Providers = null;
		}

		static Registry registry;

		static Registry Parts
		{
			get
			{
				lock (typeof(Registry))
				{
					if (registry == null)
					{
						var parts = new Registry();
						using (var container = new CompositionContainer(new AssemblyCatalog(typeof(Service).Assembly)))
							container.ComposeParts(parts);
						registry = parts;
					}
					return registry;
				}
			}
		}

		internal static IEnumerable<Provider> AllProviders { get { return Parts.Providers; } }

		static IEnumerable<Service> Services { get { return Parts.Services; } }
		#endregion

		readonly Dictionary<BoardKey, Board> boards = new Dictionary<BoardKey, Board>();
		readonly Dictionary<ArticleKey, Article> articles = new Dictionary<ArticleKey, Article>();

		#region Site properties
		public abstract string Domain { get; }

		/// <summary>
		/// The number of comments a thread holds at most; the thread ends on reaching it.
		/// </summary>
		public virtual int CommentCountLimit { get { return int.MaxValue; } }
		public virtual bool NeedScheduling { get { return true; } }
		public virtual int MaximumReadParallelism { get { return 2; } }
		public virtual TimeSpan MinimumReadInterval { get { return TimeSpan.FromSeconds(5); } }
		public virtual TimeSpan MaximumReadInterval { get { return TimeSpan.FromSeconds(20); } }
		#endregion

		#region Site rules
		protected abstract bool ParseUrlImpl(Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc);
		protected abstract void CreateArticleMenuImpl(BoardDesc desc, ArticleMenuHandlerRaw handler);
		protected abstract ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime);
		protected virtual ArticleReader CreateArticleReaderImpl(Stream stream) { throw new NotSupportedException(); }
		protected abstract CommentType CheckCommentTypeImpl(int number, string[] body, string[] data);
		protected abstract CommentContents ExtractCommentContentsImpl(ArticleKey articleKey, Comment comment);
		protected abstract PostingSession CreatePostingSessionImpl(ArticleDesc desc, string author, string mailto, string[] body);

		/// <summary>
		/// The data fields of a comment written here; none unless the site says.
		/// </summary>
		protected virtual string[] BuildCommentDataImpl(int number, DateTime time, string[] body, string author, string trip, string mail, string hash)
		{
			return new string[0];
		}

		protected virtual Uri GetWebPageUrlImpl(ArticleDesc desc)
		{
			return desc.WebEntityUrl;
		}

		/// <summary>
		/// Asks the site for a range of comments; false when the site has no such request.
		/// </summary>
		protected virtual bool ReadComment<T>(ArticleDesc desc, int? first, int? last, int? count, CommentArchiveHandler<T> handler, T state)
		{
			return false;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// The service that claims the URL, with its board and (for a thread URL) thread; null when
		/// none does.
		/// </summary>
		public static Service ParseUrl(string url, out BoardDesc? bdesc, out ArticleDesc? adesc)
		{
			Uri location;
			if (Uri.TryCreate(url, UriKind.Absolute, out location))
				foreach (var service in Services)
					if (service.ParseUrlImpl(location, out bdesc, out adesc))
						return service;
			bdesc = null;
			adesc = null;
			return null;
		}

		/// <summary>
		/// The loaded article of that key in whichever service has it, or null.
		/// </summary>
		public static Article SearchArticle(ArticleKey key)
		{
			return Services
				.Where(s => s.Domain == key.Domain)
				.Select(s => s.FindArticle(key))
				.FirstOrDefault(a => a != null);
		}

		public Article FindArticle(ArticleKey key)
		{
			Article article;
			lock (articles)
				articles.TryGetValue(key, out article);
			return article;
		}

		public Article GetArticle(ArticleDesc desc)
		{
			lock (articles)
			{
				Article article;
				if (!articles.TryGetValue(desc.Key, out article))
					articles.Add(desc.Key, article = new Article(this, desc));
				return article;
			}
		}

		public Board GetBoard(BoardDesc desc)
		{
			lock (boards)
			{
				Board board;
				if (!boards.TryGetValue(desc.Key, out board))
					boards.Add(desc.Key, board = new Board(this, desc));
				return board;
			}
		}

		/// <summary>
		/// Reads the board's thread list and waits for it.
		/// </summary>
		public ArticleMenu CreateArticleMenu(BoardDesc desc)
		{
			ArticleMenu menu = null;
			using (var signal = new ManualResetEvent(false))
			{
				CreateArticleMenuImpl(desc, (articles, responseTime, error) =>
				{
					menu = new ArticleMenu(articles, error);
					signal.Set();
				});
				signal.WaitOne();
			}
			return menu;
		}

		public ArticleReader CreateArticleReader(ArticleDesc desc, bool realtime)
		{
			return CreateArticleReaderImpl(desc, realtime);
		}

		public CommentContents ExtractCommentContents(ArticleKey articleKey, Comment comment)
		{
			return ExtractCommentContentsImpl(articleKey, comment);
		}

		public PostingSession CreatePostingSession(ArticleDesc desc, string author, string mailto, string[] body)
		{
			return CreatePostingSessionImpl(desc, author, mailto, body);
		}
		#endregion
	}
}
