/*
 * Thread type for the Nichannel provider. The location id, dat URL and posting CGI URL are built
 * once in the constructor from the board's name and host and the thread key, and CreateReader
 * pairs the thread with an ArticleReaderExt using the board's encoding.
 */
using System;
using System.Text;

namespace Ixrodor.Providers.BBS.Nichannel
{
    class ArticleExt : ArticleImpl
    {
        private readonly Uri locationId;
        private readonly string datUrl;
        private readonly string cgiUrl;

        public ArticleExt(BoardImpl board, ArticleInfo info) : base(board, info)
        {
            this.locationId = new Uri(string.Format("http://2ch.net/{0}/{1}", this.board.BoardName, this.Key.Number));
            this.datUrl = this.board.GetUrl("/dat/" + this.Key);
            // Posting goes to a fixed CGI on the board's host, not under the board path.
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
            return new ArticleReaderExt(this, this.board.Encoding);
        }
    }
}
