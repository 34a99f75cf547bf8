/*
 * Defines an abstract filter that maps one sequence of monitored articles to another, and a
 * keyword filter that passes its stored expression, the text normalizer and each article's title
 * to FilterUtility.FilterCollection.
 */
using System.Collections.Generic;
using Ixrodor.Providers.FilterStrategies;

namespace Ixrodor.Providers
{
	/// <summary>
	/// 取得スレッドメニューに対する検索フィルターです。
	/// </summary>
	public abstract class FilterStrategy
	{
		/// <summary>
		/// 取得スレッドメニューに対してフィルタを適用したストリームを取得します。
		/// </summary>
		public abstract IEnumerable<MonitoringArticle> FilterArticles(IEnumerable<MonitoringArticle> next);
	}

}

namespace Ixrodor.Providers.FilterStrategies
{
	/// <summary>
	/// 取得スレッドメニューに対するキーワードフィルタを表します。
	/// </summary>
	internal class KeywordFilter : FilterStrategy
	{
		// フィルタ式です。
		private readonly string Expression;

		public KeywordFilter(string filterExpression)
		{
			this.Expression = filterExpression;
		}

		public override IEnumerable<MonitoringArticle> FilterArticles(IEnumerable<MonitoringArticle> next)
		{
			// Titles are the only text matched against the expression.
			return FilterUtility.FilterCollection(Expression, next, FilterUtility.NormalizeText, entry => new string[] { entry.Title });
		}
	}

}
