using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixrodor.Providers
{
	/// <summary>
	/// One board of a provider's board menu, under its group heading (null when none).
	/// </summary>
	public struct BoardInfo
	{
		public readonly Service Service;
		public readonly BoardDesc Desc;
		public readonly string Title;
		public readonly string Group;

		public BoardInfo(Service service, BoardDesc desc, string title, string group = null)
		{
			this.Service = service;
			this.Desc = desc;
			this.Title = title;
			this.Group = group;
		}

		public BoardKey Key { get { return Desc.Key; } }

		/// <summary>
		/// The service's board for this entry, titled from the menu.
		/// </summary>
		public Board GetBoard()
		{
			var board = Service.GetBoard(Desc);
			if (board.Title == null)
				board.Title = Title;
			return board;
		}
	}

	/// <summary>
	/// One thread of a board's thread list, as the list told it.
	/// </summary>
	public struct ArticleInfo
	{
		public readonly Service Service;
		public readonly ArticleDesc Desc;
		public readonly string Title;
		public readonly int CommentCount;
		public readonly DateTime? CreationDate;

		public ArticleInfo(Service service, ArticleDesc desc, string title, int commentCount, DateTime? creationDate)
		{
			this.Service = service;
			this.Desc = desc;
			this.Title = title;
			this.CommentCount = commentCount;
			this.CreationDate = creationDate;
		}

		public ArticleKey Key { get { return Desc.Key; } }

		/// <summary>
		/// The service's article for this thread, titled from the list when it has no title yet.
		/// </summary>
		public Article GetArticle()
		{
			var article = Service.GetArticle(Desc);
			if (article.Title == null)
				article.Title = Title;
			return article;
		}

		public static bool operator ==(ArticleInfo a, ArticleInfo b)
		{
			return a.Key == b.Key && a.Title == b.Title && a.CommentCount == b.CommentCount && a.CreationDate == b.CreationDate;
		}
		public static bool operator !=(ArticleInfo a, ArticleInfo b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is ArticleInfo && this == (ArticleInfo)obj; }
		public override int GetHashCode() { return Key.GetHashCode() ^ CommentCount; }
	}

	/// <summary>
	/// A board's thread list as one read gave it; HasResponse is false when the read failed.
	/// </summary>
	public class ArticleMenu : IEnumerable<ArticleInfo>
	{
		readonly ArticleInfo[] articles;

		public ArticleMenu(ArticleInfo[] articles, Exception error)
		{
			this.articles = articles ?? new ArticleInfo[0];
			this.Error = error;
		}

		public Exception Error { get; private set; }
		public bool HasResponse { get { return Error == null; } }

		public IEnumerator<ArticleInfo> GetEnumerator() { return ((IEnumerable<ArticleInfo>)articles).GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return articles.GetEnumerator(); }
	}

	/// <summary>
	/// Something that can tell its current state as a value, read at one moment.
	/// </summary>
	public interface SnapshotContainer<T>
	{
		T CreateSnapshot();
	}

	/// <summary>
	/// A board's state at one moment: its thread list.
	/// </summary>
	public class BoardSnapshot
	{
		public BoardSnapshot(ArticleMenu menu)
		{
			this.Menu = menu;
		}

		public ArticleMenu Menu { get; private set; }
	}
}
