/*
 * Orders articles by how many comments they gained between two snapshots. GetArticleVelocity
 * compares the comment counts of the prev and next snapshots by key. UpdateArticleRank then sorts
 * the targets by that gain, fastest first, with older creation dates breaking ties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixrodor.Providers.RankingStrategies
{
    class ActivityRanking : RankingStrategy
    {
        public ActivityRanking()
        {

        }

        #region Public Method
        public override MonitoringArticle[] RankArticles(MonitoringArticle[] targets, MonitoringArticle[] prev, MonitoringArticle[] next)
        {
            // Returning early also keeps items[0] below from failing on an empty list.
            if(targets.Length == 0) { return targets; }

            var velocity = GetArticleVelocity(prev, next);
            return UpdateArticleRank(targets, velocity);
        }
        #endregion

        #region Private Method
        Dictionary<ArticleKey, int> GetArticleVelocity(MonitoringArticle[] _prev, MonitoringArticle[] _next)
        {
            // ToDictionary throws on duplicate keys, so each snapshot must hold any article at
            // most once.
            var prev = _prev.ToDictionary(item => item.Key);
            var next = _next.ToDictionary(item => item.Key);
            var velocity = new Dictionary<ArticleKey, int>();
            foreach(var key in next.Keys)
            {
                // An article missing from prev counts all of its comments: 40 comments with no
                // earlier entry gives 40, while 100 then 130 gives 30.
                if (prev.ContainsKey(key))
                {
                    var next_article = next[key];
                    var value = next_article.CommentCount - prev[key].CommentCount;
                    velocity[next[key].Key] = value;
                }
                else { velocity[next[key].Key] = next[key].CommentCount; }
            }

            return velocity;
        }

        MonitoringArticle[] UpdateArticleRank(MonitoringArticle[] targets, Dictionary<ArticleKey, int> velocity)
        {
            var items = targets.ToList();
            items.Sort((e1, e2) =>
            {
                int res;
                // Negated to sort by descending gain; every target's key must be in velocity, that
                // is in next, or the lookup throws.
                res = -velocity[e1.Key].CompareTo(velocity[e2.Key]);
                if (res != 0) { return res; }

                // Ties: the earlier creation date comes first, and articles with a date come
                // before those without one.
                if (e1.CreationDate != null && e2.CreationDate != null)
                {
                    return e1.CreationDate.Value.CompareTo(e2.CreationDate.Value);
                }
                else if (e1.CreationDate == null && e2.CreationDate == null)
                {
                    return 0;
                }
                else if (e1.CreationDate != null && e2.CreationDate == null)
                {
                    return -1;
                }
                else if (e1.CreationDate == null && e2.CreationDate != null)
                {
                    return 1;
                }
                return 0;
            });

            var actual_rank = new Dictionary<MonitoringArticle, int>();
            actual_rank[items[0]] = 0;
            for (int i = 1; i < items.Count; i++)
            {
                var old_rank = actual_rank[items[i - 1]];
                if (velocity[items[i].Key] == velocity[items[i - 1].Key])
                {
                    actual_rank[items[i]] = old_rank;
                }
                else
                {
                    actual_rank[items[i]] = i;
                }
            }

            return items.ToArray();
        }
        #endregion
    }
}
