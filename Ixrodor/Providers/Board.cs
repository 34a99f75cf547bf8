using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixrodor.Providers
{
	/// <summary>
	/// A board of a service; one instance per board key (Service.GetBoard).
	/// </summary>
	public class Board : SnapshotContainer<BoardSnapshot>
	{
		internal Board(Service service, BoardDesc desc)
		{
			this.Service = service;
			this.Desc = desc;
		}

		public Service Service { get; private set; }
		public BoardDesc Desc { get; private set; }
		public BoardKey Key { get { return Desc.Key; } }
		public string Name { get { return Desc.Name; } }
		public string Title { get; set; }

		/// <summary>
		/// Reads the thread list now.
		/// </summary>
		public BoardSnapshot CreateSnapshot()
		{
			return new BoardSnapshot(Service.CreateArticleMenu(Desc));
		}

		public override string ToString() { return Title ?? Key.ToString(); }
	}

	/// <summary>
	/// A thread of a service; one instance per article key (Service.GetArticle). It keeps the
	/// comments its readers and peers bring, and ends once the service's comment limit or a
	/// closing comment ("Over 1000 Thread") is reached.
	/// </summary>
	public class Article
	{
		readonly SortedList<int, Comment> comments = new SortedList<int, Comment>();
		bool terminated;

		internal Article(Service service, ArticleDesc desc)
		{
			this.Service = service;
			this.Desc = desc;
		}

		public Service Service { get; private set; }
		public ArticleDesc Desc { get; private set; }
		public ArticleKey Key { get { return Desc.Key; } }
		public string Title { get; set; }

		public event ArticleHandler OnTerminated;
		public event ArticleEventHandler OnUpdatedLastCommentNumber;

		public int LastCommentNumber
		{
			get
			{
				lock (comments)
					return comments.Count == 0 ? 0 : comments.Keys[comments.Count - 1];
			}
		}

		public bool IsTerminated { get { lock (comments) return terminated; } }

		/// <summary>
		/// How far the local clock is ahead of the thread's server, as the last read told.
		/// </summary>
		public TimeSpan ServerToLocalTime { get; internal set; }

		/// <summary>
		/// A reader of the thread's new comments; what its GetNewComments() returns is registered
		/// here.
		/// </summary>
		public ArticleReader CreateReader()
		{
			var reader = Service.CreateArticleReader(Desc, true);
			reader.Article = this;
			return reader;
		}

		public Comment FindComment(int number)
		{
			Comment comment;
			lock (comments)
				comments.TryGetValue(number, out comment);
			return comment;
		}

		/// <summary>
		/// The comments held whose numbers are in range, in order.
		/// </summary>
		public Comment[] GetComments(CommentRange range)
		{
			lock (comments)
				return comments.Where(c => c.Key >= range.StartNumber && c.Key <= range.LastNumber).Select(c => c.Value).ToArray();
		}

		public void RegisterComment(Comment comment)
		{
			RegisterComments(new[] { comment });
		}

		/// <summary>
		/// Keeps the comments by number (a number seen again is replaced), then raises
		/// OnUpdatedLastCommentNumber when the last number grew and OnTerminated once when the
		/// thread has ended.
		/// </summary>
		public void RegisterComments(IEnumerable<Comment> list)
		{
			bool updated = false, ended = false;
			lock (comments)
			{
				int last = comments.Count == 0 ? 0 : comments.Keys[comments.Count - 1];
				foreach (var comment in list)
				{
					comments[comment.Number] = comment;
					if (comment.Number > last)
					{
						last = comment.Number;
						updated = true;
					}
					if (!terminated && ((comment.Type & CommentType.TERM_OVER1000) != 0 || comment.Number >= Service.CommentCountLimit))
						terminated = ended = true;
				}
			}
			if (updated && OnUpdatedLastCommentNumber != null)
				OnUpdatedLastCommentNumber(this);
			if (ended && OnTerminated != null)
				OnTerminated(this);
		}

		public override string ToString() { return Title ?? Key.ToString(); }
	}
}
