/*
 * Shitaraba board type. The thread list is read from subject.txt under the board path, but
 * creating an article throws NotSupportedException.
 */
using System;

namespace Ixrodor.Providers.BBS.Shitaraba
{
    class BoardExt : BoardImpl
    {
        public BoardExt(BoardInfo info)
            : base(info)
        { }

        public override Uri SubjectUrl
        {
            get { return new Uri(this.GetUrl("subject.txt")); }
        }

        protected override Article CreateArticle(ArticleInfo article)
        {
            throw new NotSupportedException();
        }
    }
}
