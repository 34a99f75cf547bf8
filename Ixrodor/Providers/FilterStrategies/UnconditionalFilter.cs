/*
 * A filter strategy that lets every article through: FilterArticles returns the input sequence
 * itself, unchanged and unsorted.
 */
using System.Collections.Generic;

namespace Ixrodor.Providers.FilterStrategies
{
    class UnconditionalFilter : FilterStrategy
    {
        public UnconditionalFilter()
        {

        }

        #region Public instance methods
        public override IEnumerable<MonitoringArticle> FilterArticles(IEnumerable<MonitoringArticle> next)
        {
            return next;
        }
        #endregion
    }
}
