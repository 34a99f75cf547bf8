/*
 * Immutable value for one entry in a board's thread list: its key, its title and its comment
 * count.
 */
namespace Ixrodor
{
    public struct ArticleInfo
    {
        public readonly string key;
        public readonly string title;
        public readonly int commentcount;

        public ArticleInfo(string key, string title, int count)
        {
            this.key = key;
            this.title = title;
            this.commentcount = count;
        }

        /// <summary>
        /// Equality uses only Key and Title, so the same thread with a changed comment count
        /// compares equal; hashing on Key alone stays consistent with that.
        /// </summary>
        public override bool Equals(object obj)
        {
            ArticleInfo ci = (ArticleInfo)obj;
            return this.Key == ci.Key && this.Title == ci.Title;
        }

        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        public string Key
        {
            get { return key; }
        }

        public string Title
        {
            get { return title; }
        }

        public int CommentCount
        {
            get { return commentcount; }
        }
    }
}
