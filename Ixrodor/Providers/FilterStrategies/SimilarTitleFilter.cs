/*
 * Narrows a set of articles to those whose titles resemble a given title. Both titles are stripped
 * of brackets, digits, punctuation and some fixed words, then passed through
 * FilterUtility.NormalizeText. Similarity is the product of the bigram scores in both directions
 * and a penalty for keywords found in only one title. Articles are ordered by score, and the
 * cut-off comes from the best article still below 95% of the service's comment limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixrodor.Providers.FilterStrategies
{
    class SimilarTitleFilter : FilterStrategy
    {
        private static string NormalizeText(string s)
        {
            var sb = new System.Text.StringBuilder(s);
            for (int i = 0; i < sb.Length; i++)
            {
                var c = sb[i];
                switch (c)
                {
                    // These characters become spaces, which are all removed after the loop;
                    // dropping digits makes titles that differ only by a number, such as "Part 3"
                    // and "Part 4", compare equal.
                    case '・': case '（': case '）':
                    case '〔': case '〕': case '［': case '］':
                    case '｛': case '｝':
                    case '『': case '』': case '「': case '」':
                    case '【': case '】': case '＜': case '＞':
                    case '〈': case '〉': case '《': case '》':
                    case '◆': case '◇': case '★': case '☆':
                    case '０': case '１': case '２': case '３':
                    case '４': case '５': case '６': case '７':
                    case '８': case '９':
                    case '0': case '1': case '2': case '3':
                    case '4': case '5': case '6': case '7':
                    case '8': case '9':
                        sb[i] = ' ';
                        continue;
                    case '…': case '‥':
                        sb[i] = ' ';
                        continue;
                    case '第': case '話':
                        sb[i] = ' ';
                        continue;
                    case '－': case '＿': case '＝': case '＋':
                    case '＊': case '；': case '？': case '！':
                    case '〜': case '＼':
                    case '｜': case '、': case '：':
                    case '，': case '．': case '／':
                    case '＃':
                    case '＄': case '％':
                    case '\u3000': case '〒': case '〓':
                        sb[i] = ' ';
                        continue;
                }

                if (c >= 'A' && c <= 'Z')
                {
                    sb[i] = (char)(c - 'A' + 'a');
                    continue;
                }
            }

            sb.Replace(" ", "").Replace("\u3000", "");

            // This runs after the ASCII lowering above but before the width conversion, so only
            // ASCII "part" in any case is removed; e.g. "【雑談】Part12" becomes "雑談" before the final
            // normalization.
            sb.Replace("part", "");

            sb.Replace("修正", "");

            return FilterUtility.NormalizeText(sb.ToString());
        }
        

        readonly Service service;
        readonly string original;
        public SimilarTitleFilter(Service service, string original)
        {
            this.service = service;
            this.original = original;
        }

        public override IEnumerable<MonitoringArticle> FilterArticles(IEnumerable<MonitoringArticle> next)
        {
            var title = NormalizeText(this.original);
            var list = next
                .Select(a => new { reference = a, similarity = calcCrossSimilarity(title, NormalizeText(a.Title)) })
                .OrderByDescending(item => item.similarity)
                .ToList();
            // With fewer than two articles there is nothing to compare, and the list is returned
            // without a cut.
            if (list.Count >= 2)
            {
                var th = 0.0;
                // Integer arithmetic: a limit of 1000 gives 950.
                var redzone = service.CommentCountLimit * 95 / 100;
                var item = list.FirstOrDefault(item2 => item2.reference.LastCommentNumber < redzone);
                if (item != null)
                {
                    // The threshold is 81% of the score of the best article below that mark; if no
                    // article qualifies it stays 0, and only scores below zero are removed.
                    th = item.similarity * 0.9 * 0.9;
                }
                list.RemoveAll(x => x.similarity < th);
            }
            // The result keeps the descending similarity order.
            return list.Select(x => x.reference);
        }

        private static double calcSimilarity(string original, string value)
        {
            return calcNgramSimilarity(original, value) * getSpecialFactor(original, value);
        }

        private static double calcCrossSimilarity(string s1, string s2)
        {
            return calcNgramSimilarity(s1, s2) * calcNgramSimilarity(s2, s1) * getSpecialFactor(s1, s2);
        }

        /// <summary>
        /// Counts the bigrams of original that are found in value, subtracts for each the shift
        /// between their first positions divided by value's length, and divides by the bigram
        /// count. E.g. "abc" against "xabc": both bigrams match, each shifted by 1 of 4, giving (2
        /// - 0.5) / 2 = 0.75. An original shorter than two characters scores 0.
        /// </summary>
        private static double calcNgramSimilarity(string original, string value)
        {
            int matchcount = 0;
            double posdiff = 0.0;
            foreach (var ch in ToNgram(original, 2))
            {
                int pos1 = value.IndexOf(ch);
                if (pos1 >= 0)
                {
                    matchcount++;
                    int pos2 = original.IndexOf(ch);
                    posdiff += Math.Abs(pos1 - pos2) / (double)value.Length;
                }
            }
            return (matchcount - posdiff) / Math.Max(1, original.Length - 1);
        }

        /// <summary>
        /// Each keyword that appears in exactly one of the two strings multiplies the score by 0.8;
        /// with all five mismatched the factor is 0.8^5 ≈ 0.33.
        /// </summary>
        private static double getSpecialFactor(string original, string value)
        {
            double rate = 1.0;

            rate *= getFactorIfExistKeyword(original, value, "酒");
            rate *= getFactorIfExistKeyword(original, value, "専用");
            rate *= getFactorIfExistKeyword(original, value, "雑談");

            rate *= getFactorIfExistKeyword(original, value, "またーり");

            rate *= getFactorIfExistKeyword(original, value, "ｓａｇｅ");


            return rate;
        }

        private static double getFactorIfExistKeyword(string s1, string s2, string keyword)
        {
            var c1 = s1.Contains(keyword);
            var c2 = s2.Contains(keyword);
            if (c1 != c2)
            {
                return 0.8;
            }
            return 1.0;
        }

        /// <summary>
        /// Yields nothing when s is shorter than n.
        /// </summary>
        private static IEnumerable<string> ToNgram(string s, int n)
        {
            for (int i = 0; i <= s.Length - n; i++)
            {
                yield return s.Substring(i, n);
            }
        }
    }
}
