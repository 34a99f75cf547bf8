#region Using Directives

using System;
using System.Net;

#endregion

namespace Ixrodor.Providers.Twitter {
    /// <summary>
    /// Posts the body, its lines joined by newlines, as one tweet of the signed-in account; the
    /// author and mail have no place in a tweet. TwitterClient sends through the default proxy.
    /// </summary>
    internal sealed class TwitterPostingSession : PostingSession {
        private readonly ArticleDesc desc;
        private readonly string author;
        private readonly string mail;
        private readonly string[] body;

        public TwitterPostingSession(ArticleDesc desc, string author, string mail, string[] body) {
            this.desc = desc;
            this.author = author;
            this.mail = mail;
            this.body = body;
        }

        public override ArticleDesc ArticleDesc { get { return desc; } }
        public override string Author { get { return author; } }
        public override string Trip { get { return null; } }
        public override string Mail { get { return mail; } }
        public override string[] Body { get { return body; } }

        /// <summary>
        /// Returns Twitter's answer (the posted status) behind the bbs.cgi mark of a post that went
        /// through, which the posting windows read; null when no account is signed in.
        /// </summary>
        protected override string PostMessageImpl(PostingContext context, TimeSpan timeout, IWebProxy proxy) {
            var client = TwitterService.CreateClient();
            if (client == null)
                return null;

            return "<!-- 2ch_X:true -->" + client.TweetStatus(string.Join("\n", body));
        }
    }
}
