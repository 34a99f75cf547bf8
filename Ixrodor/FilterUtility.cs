/*
 * Normalizes Japanese text and filters a sequence with a small search language of keywords and
 * operators. FilterCollection runs the filter words and each string from the selector through one
 * normalizer. It then folds the per-item substring matches left to right into a single result,
 * with no operator precedence. NormalizeText is such a normalizer, unifying case, width and kana
 * variants; the shorter overload only lower-cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic;

namespace Ixrodor
{
    /// <summary>
    /// フィルタリング用関数群
    /// </summary>
    public static class FilterUtility
    {
        /// <summary>
        /// テキストを正規化します。具体的には小文字・全角・ひらがなに変換し、かなの表記ゆれを揃えます。
        /// </summary>
        /// <param name="s"></param>
        /// <returns>正規化されたテキスト</returns>
        public static string NormalizeText(string s)
        {
            // After this conversion katakana arrives as hiragana, so the loop below only has to
            // handle hiragana.
            s = Strings.StrConv(s, VbStrConv.Lowercase | VbStrConv.Wide | VbStrConv.Hiragana, 0);

            StringBuilder sb = null;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if ('ぁ' <= c && c <= '゜')
                {
                    // ((c + 1) | 1) - 1 rounds odd code points up to even: small ぁ U+3041 becomes
                    // あ U+3042, while あ stays as it is.
                    if ('ぁ' <= c && c <= 'お') { c = (char)((((c + 1) | 1) - 1) + 0); }
                    else if ('が' <= c && c <= 'ご') { c = (char)((((c + 1) | 1) - 1) - 1); }
                    else if ('ざ' <= c && c <= 'ぞ') { c = (char)((((c + 1) | 1) - 1) - 1); }
                    else if ('だ' <= c && c <= 'ぢ') { c = (char)((((c + 1) | 1) - 1) - 1); }
                    else if ('つ' <= c && c <= 'ど') { c = (char)((((c - 'つ') / 2) * 2) + 'つ'); }
                    else if ('は' <= c && c <= 'ぽ') { c = (char)((((c - 'は') / 3) * 3) + 'は'); }
                    else if ('ゃ' <= c && c <= 'よ') { c = (char)((((c + 1) | 1) - 1) + 0); }
                    else
                    {
                        switch (c)
                        {
                            case 'ゔ': c = 'う'; break;
                            case 'ゕ': c = 'か'; break;
                            case 'ゖ': c = 'け'; break;

                            case '゛':
                            case '゜':
                                // The marks become a space instead of being removed, so indexes in
                                // s and sb stay aligned.
                                c = '\u0020';
                                break;

                            default:
                                continue;
                        }
                    }

                    if (c != s[i])
                    {
                        if (sb == null) { sb = new StringBuilder(s); }
                        sb[i] = c;
                    }
                }
            }

            return sb != null ? sb.ToString() : s;
        }
        /// <summary>
        /// Filterの内容に従いIEnumerable&lt;T&gt;を絞り込んで結果を返します。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filterText">Filterの内容</param>
        /// <param name="list">絞り込む対象</param>
        /// <param name="normalizer">テキストの正規化メソッド</param>
        /// <param name="selector">比較するIEnumerableを返す関数</param>
        /// <returns></returns>
        public static IEnumerable<T> FilterCollection<T>(string filterText, IEnumerable<T> list, Func<string, string> normalizer, Func<T, string[]> selector)
        {
            // AND/OR in any case are upper-cased for the switch below, and a leading ! or - is
            // kept out of the normalizer. Because this method is an iterator, the split only runs
            // when enumeration starts.
            var words = filterText
                .Split('\t', '\u0020', '\u3000')
                .Where(t => t.Length > 0)
                .Select(t => IsFilterBinaryOperator(t)
                    ? t.ToUpper() : (
                        IsFilterUnaryOperator(t[0])
                             ? t[0] + normalizer(t.Substring(1))
                             : normalizer(t)))
                .ToArray();

            foreach (var item in list)
            {
                // next_and starts true so the first keyword is ANDed with ok = true, that is,
                // taken as it is.
                bool ok, next_and, next_or, not;
                not = false;
                next_and = true;
                next_or = false;
                ok = true;
                var titles = selector(item).Where(val => !string.IsNullOrEmpty(val)).Select(val => normalizer(val)).ToArray();
                foreach (var t in words)
                {
                    // Operator words are only recognised while no operator is pending; as the
                    // first word or right after AND, "AND" is searched as a keyword.
                    if (!next_and && !next_or)
                    {
                        switch (t)
                        {
                            case "AND": next_and = true; break;
                            case "OR": next_or = true; break;
                            case "-": next_and = true; not = true; break;
                        }
                        if (next_and || next_or)
                        {
                            // This continue is outside the try, so the operator just set is not
                            // reset and carries over to the next word.
                            continue;
                        }
                    }
                    var keyword = t;
                    if (t.Length >= 2)
                    {
                        switch (t[0])
                        {
                            case '!':
                                not = !not;
                                keyword = t.Substring(1);
                                break;
                            case '-':
                                if (!next_and && !next_or)
                                {
                                    next_and = true;
                                }
                                not = !not;
                                keyword = t.Substring(1);
                                break;
                        }
                    }
                    // Keywords without an operator between them are ORed: "a b -c" evaluates as (a
                    // OR b) AND NOT c.
                    if (!next_and && !next_or)
                    {
                        next_or = true;
                    }
                    try
                    {
                        // AND with ok false or OR with ok true cannot change ok, so the test is
                        // skipped; the finally block still resets the state.
                        if (next_and && !ok) { continue; }
                        if (next_or && ok) { continue; }

                        // True when the keyword occurs in any title, or when it is negated and
                        // occurs in none.
                        var res = (not != titles.Any(val => val.Contains(keyword)));
                        if (next_and) { ok &= res; }
                        if (next_or) { ok |= res; }
                    }
                    finally
                    {
                        not = false;
                        next_and = false;
                        next_or = false;
                    }
                }
                if (ok)
                {
                    yield return item;
                }
            }
        }
    
        private static bool IsFilterBinaryOperator(string s)
        {
            if(string.Equals(s, "and", StringComparison.OrdinalIgnoreCase)) { return true; }
            if(string.Equals(s, "or", StringComparison.OrdinalIgnoreCase)) { return true; }
            return false;
        }

        private static bool IsFilterUnaryOperator(char ch)
        {
            switch(ch)
            {
                case '!':
                case '-':
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Filterの内容に従いIEnumerable&lt;T&gt;を絞り込んで結果を返します。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filterText">Filterの内容</param>
        /// <param name="list">絞り込む対象</param>
        /// <param name="selector">比較するIEnumerableを返す関数</param>
        /// <returns></returns>
        public static IEnumerable<T> FilterCollection<T>(string filterText, IEnumerable<T> list, Func<T, string[]> selector)
        {
            return FilterCollection(filterText, list, text => text.ToLower(), selector);
        }
    }
}
