/*
 * Pairs an article's menu information with an optional loaded article object; when that object is
 * present its last comment number and termination state are used, otherwise both come from the
 * menu's comment count.
 */
using System;

namespace Ixrodor.Providers
{
	using Ixrodor.Providers;

	public struct MonitoringArticle
	{
		public readonly ArticleInfo Info;
		public readonly Article Entity;

		public MonitoringArticle(ArticleInfo info, Article entity)
		{
			this.Info = info;
			this.Entity = entity;
		}
		public ArticleKey Key { get { return Info.Key; } }
		public string Title { get { return Info.Title; } }
		public int CommentCount { get { return Info.CommentCount; } }
		public int LastCommentNumber { get { if (Entity != null) return Entity.LastCommentNumber; else return Info.CommentCount; } }
		public DateTime? CreationDate { get { return Info.CreationDate; } }
		/// <summary>
		/// For example, with no loaded article, a menu count of 1000 against a limit of 1000 counts
		/// as terminated.
		/// </summary>
		public bool IsTerminated(Service service) { if (Entity != null) return Entity.IsTerminated; else return Info.CommentCount >= service.CommentCountLimit; }
		/// <summary>
		/// Equality and hashing look only at Info, ignoring Entity.
		/// </summary>
		public override bool Equals(object obj) { MonitoringArticle o = (MonitoringArticle)obj; return this.Info == o.Info; }
		public override int GetHashCode() { return this.Info.GetHashCode(); }
		public Article GetArticle() { if (Entity != null) return Entity; else return this.Info.GetArticle(); }
	}
}
