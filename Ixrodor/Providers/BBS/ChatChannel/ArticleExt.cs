/*
 * Thread type for the chat-channel provider. It fixes the thread's location id, dat URL and
 * posting CGI URL at construction from the board and the key, and it reads comments with the
 * Nichannel provider's parser.
 */
using System;
using System.Text;

namespace Ixrodor.Providers.BBS.ChatChannel
{
    class ArticleExt : ArticleImpl
    {
        private readonly Uri locationId;
        private readonly string datUrl;
        private readonly string cgiUrl;

        public ArticleExt(BoardImpl board, ArticleInfo info) : base(board, info)
        {
            // The whole key is formatted here, whereas the Nichannel version uses Key.Number.
            this.locationId = new Uri("http://cha2.net/" + this.board.BoardName + "/" + this.Key);
            this.datUrl = this.board.GetUrl("/dat/" + this.Key);
            this.cgiUrl = "http://" + this.board.HostName + "/test/bbs.cgi?guid=ON";
        }

        public override Uri LocationId
        {
            get { return locationId; }
        }

        public override string DatUri
        {
            get { return this.datUrl; }
        }

        public override string CgiUri
        {
            get { return this.cgiUrl; }
        }

        public override ArticleReader CreateReader()
        {
            return new Nichannel.ArticleReaderExt(this, this.board.Encoding);
        }
    }
}
