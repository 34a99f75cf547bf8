/*
 * Board-list provider exported through MEF that fetches a single Shift_JIS board table and turns
 * its text into BoardInfo entries.
 */
using System.ComponentModel.Composition;
using System.Text;

namespace Ixrodor.Providers.ChatChannel
{
	[Export(typeof(Provider))]
	class BbsProviderImpl : BbsProvider
	{
		public override string Title {
            get { return "ChatCh"; }
        }
		
		public override Encoding Encoding {
			get {
				return Encoding.GetEncoding("Shift_JIS");
			}
		}

		protected override string[] BbsTableUrl {
			get {
				return new string[] { "http://cha2.jp/browser/myboard.brd" };
			}
		}
		
		public override string ToString() {
			return "cha2.net";
		}
		
		/// <summary>
		/// Parsing is left entirely to TextBoardMenuParser, so the boards offered are exactly what
		/// it extracts from the table text.
		/// </summary>
		protected override BoardInfo[] ParseBoardTableContent(string text)
		{
			TextBoardMenuParser parser = new TextBoardMenuParser();
			return parser.Parse(text);
		}
	}
}
