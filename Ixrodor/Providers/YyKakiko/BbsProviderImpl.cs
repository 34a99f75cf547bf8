/*
 * Exported through MEF as a Provider, this gives the BbsProvider overrides a menu URL and
 * Shift_JIS encoding, and turns menu HTML into boards with HtmlBoardMenuParser and two regexes.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel.Composition;

namespace Ixrodor.Providers.YyKakiko
{
	[Export(typeof(Provider))]
	class BbsProviderImpl : BbsProvider
	{
		#region Basic Data
		protected override string[] BbsTableUrl
		{
			get { return new [] {"http://menu.yy.60.kg/"}; }
		}

		public override string Title
		{
			get { return "yyかきこ"; }
		}

		public override System.Text.Encoding Encoding
		{
			get {return System.Text.Encoding.GetEncoding("Shift_JIS");}
		}

		public override string ToString()
		{
			return "yy.kakiko.com";
		}
		#endregion // Basic Data

		#region Menu Loader

		/// <summary>
		/// Matches bold text that ends in a closing anchor, so "&lt;b&gt;News&lt;/a&gt;&lt;/b&gt;"
		/// captures grpname "News".
		/// </summary>
		static readonly Regex reGroup = new Regex("<b>(?<grpname>[^<]+)</a></b>");
		/// <summary>
		/// Captures each link's href and text; link text that contains "&lt;" is not matched.
		/// </summary>
		static readonly Regex reCategory = new Regex("<a href=\"(?<href>[^\"]+)\">(?<name>[^<]+)</a>");

		protected override BoardInfo[] ParseBoardTableContent(string text)
		{
			return new HtmlBoardMenuParser
			       	{
			       		GroupHtmlExpression = reGroup,
			       		BoardHtmlExpression = reCategory
			       	}.Parse(text);
		}
		#endregion // Menu Loader

	}
}
