/*
 * Downloads the public board table page, decodes it as Shift_JIS, and turns its links into
 * BoardInfo entries, each tagged with the nearest group heading above it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

namespace Ixrodor.Providers.BBS
{
	internal class BoardProviderImpl : BoardProvider
	{
		static readonly string BbsTableUrl = "http://menu.2ch.net/bbstable.html";
		static readonly Regex reGroup = new Regex("【<B>(?<grpname>[^<]+)</B>】");
		static readonly Regex reCategoryName = new Regex(@">(?<catname>[^<]+)</A");
		static readonly Regex reCategoryHref = new Regex(@"<A HREF=(?<href>[^ >]+)");

		protected override BoardInfo[] RetrieveBoardList()
		{
			List<BoardInfo> result = new List<BoardInfo>();
			string redirect;
			string table = Encoding.GetEncoding("shift_jis").GetString(Utility.QueryUrl(BbsTableUrl, out redirect));

			// この HTML ファイルはとんでもない。
			// まず始端・終端を切り落とさないと話にならない。
			int ptr;
			ptr = table.IndexOf("<A HREF");
			if (ptr < 0)
				throw new FormatException();
			int end = table.IndexOf("</font>", ptr);
			if (end < 0)
				throw new FormatException();
			// Cuts the page down to the span from the first link up to the closing font tag, so
			// that links outside the board list are not matched.
			table = table.Substring(ptr, end + 4 - ptr);

			MatchCollection groups = reGroup.Matches(table);
			MatchCollection categories = reCategoryName.Matches(table);
			MatchCollection catenames = reCategoryHref.Matches(table);
			// Names and links are paired by position, so their counts must agree.
			if (categories.Count != catenames.Count)
				throw new FormatException();
			for (int i = 0; i < categories.Count && i < catenames.Count; i++)
			{
				string nb, link, group = null;
				link = catenames[i].Groups["href"].Value.Trim('"');
				nb = categories[i].Groups["catname"].Value.Trim();
				// Walks the group headings backwards to find the last one that starts before this
				// link's name; links that come before any heading are dropped.
				for (ptr = groups.Count - 1; ptr >= 0; ptr--)
				{
					Match g = groups[ptr];
					if (g.Index < categories[i].Index)
					{
						group = g.Groups["grpname"].Value;
						break;
					}
				}
				if (group != null)
				{
					Uri uri = new Uri(link);
					// Keeps only links that have a path segment: "/news/" splits into three parts
					// and is kept, while "/" splits into two and is dropped.
					if (uri.AbsolutePath.Split('/').Length > 2)
						result.Add(new BoardInfo(nb, group, uri));
				}
			}
			return result.ToArray();
		}

		public override Board GetBoard(BoardInfo board)
		{
			return new BoardImpl(board);
		}
	}
}
