/*
 * Represents one board: its host and name, a cookie container shared by posts to its threads, and
 * its thread list. UpdateArticleList downloads subject.txt and parses each line into an
 * ArticleInfo. It then swaps the new list in under lock(this), the same lock the Articles getter
 * takes, and calls OnPropertyChanged. Until the first successful update, the list holds a single
 * placeholder entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Net;
using System.IO;
using System.Net.Cache;
using System.Security;
using System.Text.RegularExpressions;

namespace Ixrodor
{
    public class Board : NotifyPropertyChangedImpl
    {
        public readonly BoardInfo BoardInfo;
        public readonly CookieContainer Cookies = new CookieContainer();

        List<ArticleInfo> articles = new List<ArticleInfo>();
        /// <summary>
        /// For "123.dat&lt;&gt;Topic (45)", tkey is "123.dat", title is "Topic " with its trailing
        /// space, and num is "45".
        /// </summary>
        Regex reSubject = new Regex("^(?<tkey>[^<]+)<>(?<title>.+)\\((?<num>[0-9]+)\\)$");

        public Board(BoardInfo boardinfo)
        {
            this.BoardInfo = boardinfo; ;
            // Placeholder with an empty key, shown until the first successful download replaces
            // it.
            this.articles.Add(new ArticleInfo("", "NOW LOADING", 0));
        }

        public string Title
        {
            get { return this.BoardInfo.title; }
        }

        public string HostName
        {
            get { return this.BoardInfo.hostname; }
        }

        public string BoardName
        {
            get { return this.BoardInfo.boardname; }
        }

        public ArticleInfo[] Articles
        {
            get
            {
                // Returns a copy, so callers can enumerate it while an update replaces the list.
                lock (this) return this.articles.ToArray();
            }
        }

        public void UpdateArticleList()
        {
            List<ArticleInfo> list = new List<ArticleInfo>();
			string url = "http://" + this.HostName + "/" + this.BoardName + "/subject.txt";
            WebRequest request = WebRequest.Create(url);
            request.Timeout = 3000;

                try
                {
                    WebResponse response = request.GetResponse();
                    using (Stream stream = response.GetResponseStream())
                    {
                        Encoding sjis = Encoding.GetEncoding("shift_jis");
                        TextReader reader = new StreamReader(stream, sjis);

                        string line;
                        // Reading ends at end of stream or at the first empty line; lines that do
                        // not match are skipped.
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        {
                            Match m = reSubject.Match(line);
                            if (m.Success)
                            {
                                string tkey = m.Groups["tkey"].Value;
                                string title = m.Groups["title"].Value;
                                string num = m.Groups["num"].Value;

                                ArticleInfo ovk = new ArticleInfo(
                                    tkey,
                                    title,
                                    int.Parse(num
                                             ));

                                list.Add(ovk);
                            }
                        }
                    }
                    response.Close();

                    // The list is replaced only after the whole file has been read, so readers see
                    // either the old list or the new one.
                    lock (this)
                    {
                        this.articles.Clear();
                        this.articles.AddRange(list);
                    }
                    this.OnPropertyChanged("Articles");
                }
                catch (WebException)
                {
					// On a network error the previous list, placeholder included, is kept and no
					// change is reported.
					return;
                }
        }
    }
}
