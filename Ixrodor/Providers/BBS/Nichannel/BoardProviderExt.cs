/*
 * Nichannel provider. It downloads an HTML board menu in Shift_JIS and parses it with
 * Parse2chStyleBoardTable, bounding the table by the first link tag and the first closing font tag
 * after it. Each board info yields a Nichannel BoardExt.
 */
using System.Text;

namespace Ixrodor.Providers.BBS.Nichannel
{
    class BoardProviderExt : BoardProviderImpl
    {
        public override string DomainName
        {
            get
            {
                return "2ch.net";
            }
        }

        public override string BbsTableUrl
        {
            get { return "http://menu.2ch.net/bbstable.html"; }
        }

        public override Encoding Encoding
        {
            get { return Encoding.GetEncoding("shift_jis"); }
        }

        protected override BoardInfo[] ParseBoardTableContent(string text)
        {
            return this.Parse2chStyleBoardTable(text);
        }

        protected override string TableStartingText
        {
            get { return @"<A HREF"; }
        }

        protected override string TableClosingText
        {
            get { return @"</font>"; }
        }

        public override Board GetBoard(BoardInfo info)
        {
            return new BoardExt(info);
        }
    }
}
