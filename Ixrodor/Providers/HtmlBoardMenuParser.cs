/*
 * Extracts a board list from menu HTML by matching group headings and board links with
 * caller-supplied regular expressions, which must expose groups named grpname, href and name. When
 * set and found, the start and closing texts first cut the HTML down to the table; each board is
 * then filed under the last heading that starts before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Ixrodor.Providers
{
	public class HtmlBoardMenuParser
	{
		public string TableStartingText { get; set; }
		public string TableClosingText { get; set; }
		
		public Regex GroupHtmlExpression { get; set; }
		public Regex BoardHtmlExpression { get; set; }
		
		public BoardInfo[] Parse(string html)
		{
			List<BoardInfo> bis = new List<BoardInfo>();
			int s;
			if (TableStartingText != null) {
				s = html.IndexOf(TableStartingText);
				if (s >= 0) {
					html = html.Substring(s);
				}			
			}
			int e;
			if (TableClosingText != null) {
				// The closing text is searched after the start cut, so an occurrence before the
				// table start is ignored.
				e = html.IndexOf(TableClosingText);
				if (e >= 0) {
					html = html.Substring(0, e);
				}
			}
			 
			MatchCollection grps = GroupHtmlExpression.Matches(html);
			MatchCollection bds = BoardHtmlExpression.Matches(html);
			for (int i = 0; i < bds.Count; i++) {
				string grpname = null;
				string url = bds[i].Groups["href"].Value.Trim('"');
				string boardname = HttpUtility.HtmlDecode(bds[i].Groups["name"].Value.Trim());
				for (int j = grps.Count - 1; j >= 0; j--) {
					Match grp = grps[j];
					if (grp.Index < bds[i].Index) {
						grpname = HttpUtility.HtmlDecode(grp.Groups["grpname"].Value.Trim());
						break;
					}
				}
				// Boards before the first heading, and links that no Service parses, are dropped.
				if (grpname != null) {
					BoardDesc? bdesc;
					ArticleDesc? adesc;
					Service service = Service.ParseUrl(url, out bdesc, out adesc);
					if (service != null) {
						bis.Add(new BoardInfo(service, bdesc.Value, boardname, grpname));
					}
				}
			}
			
			return bis.Distinct().ToArray();
		}
	}
}
