/*
 * Board type for the chat-channel provider. It strips a cgi-bin/ prefix from the reported board
 * name and creates Nichannel article objects for its threads.
 */
using System;

namespace Ixrodor.Providers.BBS.ChatChannel
{
    class BoardExt : BoardImpl
    {
        public BoardExt(BoardInfo info)
            : base(info)
        { }

        public override string BoardName
        {
            get
            {
                string name = base.BoardName;
                // For example, cgi-bin/foo becomes foo. SubjectUrl is built from BasePath, which
                // still holds the unstripped name.
                if (name.StartsWith("cgi-bin/"))
                {
                    return name.Substring(8);
                }
                else
                {
                    return name;
                }
            }
        }       

        public override Uri SubjectUrl
        {
            get { return new Uri("http://" + this.HostName + "/" + this.BasePath + "/" + "subject.txt"); }
        }

        protected override Article CreateArticle(ArticleInfo article)
        {
            return new Nichannel.ArticleExt(this, article);
        }
    }
}
