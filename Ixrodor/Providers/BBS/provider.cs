/*
 * BoardImpl represents one board: it carries its BoardInfo, a cookie container shared by every
 * post made through its articles, and the thread list read from the board's subject.txt.
 * UpdateArticleList rebuilds that list, swaps it in whole under a lock, and then raises a change
 * notification. GetArticle wraps a list entry in a fresh ArticleImpl. BoardEntry is a plain pair
 * of fields serialized as XML attributes.
 */
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Web;

namespace Ixrodor.Providers.BBS
{
    using System.Collections.Generic;

    /// <summary>Article の格納機構と、それを使って書き込むための情報の包括。</summary>
    /// <see cref="Article"/>
    internal class BoardImpl : Board
    {
        public readonly BoardInfo BoardInfo;
        public readonly CookieContainer Cookies = new CookieContainer();
        /// <summary>
        /// Matches a subject line made of a key, "&lt;&gt;", a title and a count in trailing
        /// parentheses. The greedy title leaves only the last parenthesised group for the count,
        /// e.g. "123&lt;&gt;Foo (bar) (45)" gives title "Foo (bar) " and count 45.
        /// </summary>
        Regex reSubject = new Regex(@"^(?<tkey>[^<]+)<>(?<title>.+)\((?<num>[0-9]+)\)$");

        public BoardImpl(BoardInfo boardinfo)
        {
            this.BoardInfo = boardinfo;
        }

        /// <summary>スレッド一覧に表示するためのタイトル。</summary>
        public override string Title
        {
            get { return this.BoardInfo.Title; }
        }

        public string HostName
        {
            get { return this.BoardInfo.HostName; }
        }

        /// <summary>板を表すための2chのファンクション上の名。</summary>
        public override string BoardName
        {
            get { return this.BoardInfo.BoardName; }
        }

        volatile ArticleInfo[] articles = new ArticleInfo[0];
        
        /// <summary>スレッド一覧。</summary>
        public override ArticleInfo[] Articles
        {
            get
            {
                lock (this)
                {
                    return this.articles;
                }
            }
        }

        /// <summary>
        /// <see cref="Articles"/> に示されているスレッド一覧を更新する。
        /// </summary>
        public override void UpdateArticleList()
        {
            List<ArticleInfo> list = new List<ArticleInfo>();
            string url = "http://" + this.HostName + "/" + this.BoardName + "/subject.txt";
            WebRequest wr = WebRequest.Create(url);
            wr.Timeout = 3000;
            // A WebException leaves the previous list in place and raises no notification.
            try
            {
                WebResponse response = wr.GetResponse();
                using (Stream responseStream = response.GetResponseStream())
                {
                    Encoding encoding = Encoding.GetEncoding("shift_jis");
                    TextReader textReader = new StreamReader(responseStream, encoding);
                    string line;
                    // Reading ends at the first empty line; lines the pattern does not match are
                    // skipped.
                    while (!string.IsNullOrEmpty(line = textReader.ReadLine()))
                    {
                        Match match = reSubject.Match(line);
                        if (match.Success)
                        {
                            ArticleKey tkey = ArticleKey.Parse(match.Groups["tkey"].Value);
                            string title = match.Groups["title"].Value;
                            string num = match.Groups["num"].Value;
                            list.Add(new ArticleInfo(tkey, title, int.Parse(num)));
                        }
                    }
                }
                response.Close();

                lock (this)
                {
                    // The new array replaces the old one in a single assignment, so readers of
                    // Articles see either the full old list or the full new one.
                    articles = list.ToArray();
                }
                this.OnPropertyChanged("Articles");
            }
            catch (WebException)
            {
            }
        }

        public override Article GetArticle(ArticleInfo article)
        {
            // Each call returns a new ArticleImpl, so read offsets and counts are not shared with
            // earlier instances for the same thread.
            return new ArticleImpl(this, article);
        }
    }

    /// <summary>板の一覧。</summary>
    [XmlType]
    internal class BoardEntry
    {
        [XmlAttribute]
        public string title;
        [XmlAttribute]
        public string uri;
    }
}
