/*
 * Nichannel board type. Its thread list comes from subject.txt under the board path, computed
 * once, and each listed thread becomes a Nichannel ArticleExt.
 */
using System;

namespace Ixrodor.Providers.BBS.Nichannel
{
    class BoardExt : BoardImpl
    {
        private readonly Uri subjectUrl;

        public BoardExt(BoardInfo info) : base(info)
        {
            this.subjectUrl = new Uri(this.GetUrl("subject.txt"));
        }

        public override Uri SubjectUrl
        {
            get
            {
                return this.subjectUrl;
            }
        }

        protected override Article CreateArticle(ArticleInfo article)
        {
            return new ArticleExt(this, article);
        }
    }
}
