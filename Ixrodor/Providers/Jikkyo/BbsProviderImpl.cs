/*
 * Board-list provider that downloads an HTML menu in Shift_JIS and parses the whole page with
 * HtmlBoardMenuParser using the two patterns below.
 */
using System.ComponentModel.Composition;
using System.Text;
using System.Text.RegularExpressions;

namespace Ixrodor.Providers.Jikkyo
{
	[Export(typeof(Provider))]
	class BbsProviderImpl : BbsProvider
	{
		/// <summary>
		/// Headings are bold text between BR tags, and boards are anchors whose href may be quoted
		/// or unquoted; matching is case-sensitive, so only uppercase tags match.
		/// </summary>
		static readonly Regex reGroup = new Regex(@"<BR><B>(?<grpname>[^<]+)</B><BR>");
		static readonly Regex reCategory = new Regex(@"<A HREF=(?<href>[^>]+)>(?<name>[^<]+)</A>");

		protected override string[] BbsTableUrl {
			get {
				return new string[] { "http://jikkyo.org/menu.html" };
			}
		}
		
		public override string Title {
            get { return "Jikkyo"; }
        }
		
		public override Encoding Encoding {
			get {
				return Encoding.GetEncoding("Shift_JIS");
			}
		}
		
		public override string ToString() {
			return "jikkyo.org";
		}
		
		protected override BoardInfo[] ParseBoardTableContent(string text)
		{						
			var parser = new HtmlBoardMenuParser() { GroupHtmlExpression = reGroup, BoardHtmlExpression = reCategory };
			return parser.Parse(text);
		}
	}
}
