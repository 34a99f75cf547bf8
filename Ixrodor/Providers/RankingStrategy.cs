/*
 * Base for strategies that order target articles using previous and next article snapshots.
 */
namespace Ixrodor.Providers
{
    public abstract class RankingStrategy
    {
        #region Public Method
        public abstract MonitoringArticle[] RankArticles(MonitoringArticle[] targets, MonitoringArticle[] prev, MonitoringArticle[] next);
        #endregion
    }
}
