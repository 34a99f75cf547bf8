/*
 * Splits one dat line on "<>" into name, mail, date/ID and body fields, then builds a Comment from
 * them or returns the Over1000 marker.
 */
using System;
using System.Text.RegularExpressions;
using Ixrodor.Providers.BBS;
using System.Web;
using System.Linq;

namespace Ixrodor.Providers.BBS
{
	internal static class CommentExt
	{
		static readonly Regex reEntry = new Regex(@"<>");
		static readonly Regex reAnchor = new Regex(@"<a href=[^>]+>(?<text>[^<]+)</a>");
		static readonly Regex reDateTime = new Regex(@"(?<date>\d{4}/\d{2}/\d{2})\(.\) (?<time>\d{2}:\d{2}:\d{2}(\.\d{2})?)( ID:(?<id>[^ <]+))?");

		/// <summary>
		/// <see cref="ArticleImpl"/>より抽出された、書き込みの生データを内部形式に変換する。
		/// </summary>
		/// <param name="article">対応するスレッド。主に書き込みの Uri の構築に必要。</param>
		/// <param name="number">当該の書き込みのスレッド上での番号。1, 2, 3, ...</param>
		/// <param name="entry">[source]&lt;&gt;[author]&lt;&gt;[mail]&lt;&gt;... のように、&lt;&gt;で各フィールドを区切ったテキストデータ。</param>
		internal static Comment Parse(ArticleImpl article, int number, string entry)
		{
			string[] fields = reEntry.Split(entry);
			if (fields.Length < 4)
				throw new FormatException("フィールドが不足しています: " + entry);

			// Body lines are split on <br>, then trailing ASCII and full-width spaces are trimmed,
			// anchor tags are reduced to their text, and HTML entities are decoded.
			string[] lines = fields[3].Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries)
				.Select(e => e.TrimEnd('\r', '\n', '　', ' ', '\t'))
				.Select(e => HttpUtility.HtmlDecode(reAnchor.Replace(e, "$1")))
				.ToArray();

			if (fields[2].ToLower().Contains("1000 thread"))
				return Comment.Over1000;

			Match m = reDateTime.Match(fields[2]);

			// The FF fraction is optional, so times with and without hundredths both parse; when
			// nothing matches, the timestamp is DateTime.MinValue and the ID is empty.
			DateTime timestamp = m.Success ? DateTime.ParseExact(m.Groups["date"].Value + " " + m.Groups["time"].Value, "yyyy/MM/dd HH:mm:ss.FF", System.Globalization.CultureInfo.InvariantCulture) : DateTime.MinValue;

			string displayname = fields[0];
			string trip = null;
			// Example: "Name </b>◆abc <b>" gives trip "◆abc" and display name "Name".
			if (displayname.EndsWith("<b>"))
			{
				int l = displayname.LastIndexOf("</b>");
				trip = displayname.Substring(l + 4);
				trip = trip.Substring(0, trip.Length - 3).Trim();
				displayname = displayname.Substring(0, l).TrimEnd();
			}
			return new Comment(article.Uri, number, displayname, trip, fields[1], m.Groups["id"].Value, lines, timestamp);
		}
	}
}
