/*
 * Provider for the chat-channel domain. It reads a Shift_JIS, tab-separated board menu through
 * ParseCommonBoardList and makes a ChatChannel BoardExt for each board info.
 */
using System.Text;

namespace Ixrodor.Providers.BBS.ChatChannel
{
    class BoardProviderExt : BoardProviderImpl
    {
        public override string DomainName
        {
            get
            {
                return "cha2.net";
            }
        }

        public override string BbsTableUrl
        {
            get { return "http://cha2.jp/browser/2channel.brd"; }
        }

        public override Encoding Encoding
        {
            get { return Encoding.GetEncoding("shift_jis"); }
        }

        protected override BoardInfo[] ParseBoardTableContent(string text)
        {
            return this.ParseCommonBoardList(text);
        }

        public override Board GetBoard(BoardInfo info)
        {
            return new BoardExt(info);
        }
    }
}
