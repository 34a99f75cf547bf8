/*
 * Immutable record of one parsed post, linked to its Article; GetMessage turns it into a Message
 * whose scope is the article's "board/key" and whose number is the comment number as text.
 */
using System;

namespace Ixrodor
{
    public class Comment
    {
        public readonly int CommentNo;
        public readonly Article Article;
        public readonly string Author;
        public readonly string Mail;
        public readonly string ID;
        /// <summary>
        /// One entry per non-empty body line split at &lt;br&gt;.
        /// </summary>
        public readonly string[] Body;
        public readonly DateTime ServerTime;

        public Comment(Article article, int no, string author, string mail, DateTime date, string id, string[] body)
        {
            this.Article = article;
            this.CommentNo = no;
            this.Author = author;
            this.Mail = mail;
            this.ServerTime = date;
            this.ID = id;
            this.Body = body;
        }

        public Message GetMessage(MessageType type, object source)
        {
            return new Message(type, source,
                this.Article.Scope, this.CommentNo.ToString(),
                this.ServerTime,
                this.Author, this.Mail, this.ID,
                this.Body);
        }
    }
}
