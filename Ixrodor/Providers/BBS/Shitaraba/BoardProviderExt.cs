/*
 * Shitaraba provider. It matches URLs on its domain and decodes text as EUC-JP. With no board menu
 * URL set, its RetrieveBoardList returns an empty array.
 */
using System.Text;

namespace Ixrodor.Providers.BBS.Shitaraba
{
    class BoardProviderExt : BoardProviderImpl
    {
        public override string DomainName
        {
            get
            {
                return "jbbs.livedoor.jp";
            }
        }

        public override Encoding Encoding
        {
            get { return Encoding.GetEncoding("euc-jp"); }
        }

        public override Board GetBoard(BoardInfo info)
        {
            return new BoardExt(info);
        }
    }
}
