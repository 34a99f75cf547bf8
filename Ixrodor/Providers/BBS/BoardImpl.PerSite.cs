/*
 * Base for a board. It holds the board's listing info, chooses the text encoding from the host,
 * keeps the cookie container shared by all posts on the board, and fetches the thread list.
 * QueryArticleListImpl downloads the subclass's SubjectUrl and turns each line matching reSubject
 * into an ArticleInfo.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;

namespace Ixrodor.Providers.BBS
{
    abstract class BoardImpl : Board
    {
        private readonly BoardInfo info;
        private readonly Encoding encoding;
        internal readonly CookieContainer Cookies = new CookieContainer();

        public BoardImpl(BoardInfo info)
        {
            this.info = info;
            // Only that exact host is read as EUC-JP. Every other host uses Shift_JIS.
            if (this.HostName == "jbbs.livedoor.jp")
            {
                this.encoding = Encoding.GetEncoding("euc-jp");
            }
            else
            {
                this.encoding = Encoding.GetEncoding("shift_jis");
            }
        }

        public override string Title
        {
            get { return this.info.Title; }
        }

        public string HostName
        {
            get { return this.info.HostName; }
        }

        public override string BoardName
        {
            get { return this.info.BoardName; }
        }

        /// <summary>
        /// Returns the same value as the base BoardName. A subclass that overrides BoardName
        /// therefore does not change URLs built from BasePath.
        /// </summary>
        public string BasePath
        {
            get { return this.info.BoardName; }
        }

        /// <summary>
        /// Joins the scheme, host, board path and the given relative path with slashes.
        /// </summary>
        public string GetUrl(string relativePath)
        {
            return "http://" + this.HostName + "/" + this.BasePath + "/" + relativePath;
        }

        public Encoding Encoding
        {
            get { return this.encoding; }
        }

        public abstract Uri SubjectUrl { get; }

        /// <summary>
        /// Returns null on any WebException, including the 3000 ms timeout, rather than an empty
        /// array. Only matching lines are kept, and index counts matched lines from 0, so it
        /// records each thread's position in the listing.
        /// </summary>
        protected override ArticleInfo[] QueryArticleListImpl()
        {
            var req = WebRequest.Create(this.SubjectUrl);
            req.Timeout = 3000;

            try
            {
                var result = new List<ArticleInfo>();
                var response = req.GetResponse();
                using (var responseStream = response.GetResponseStream())
                {
                    TextReader reader = new StreamReader(responseStream, this.encoding);

                    int index = 0;
                    string line;
                    // Reading stops at the first empty line.
                    while (string.IsNullOrEmpty(line = reader.ReadLine()) == false)
                    {
                        var match = reSubject.Match(line);
                        if (match.Success)
                        {
                            var key = ArticleKey.Parse(match.Groups["tkey"].Value);
                            var title = match.Groups["title"].Value.TrimEnd(); // trailing whitespaces are could sequence such as "<>" (when title is empty).
                            string res_count = match.Groups["num"].Value;

                            result.Add(new ArticleInfo(key, index++, title, int.Parse(res_count)));
                        }
                    }
                }
                response.Close();

                return result.ToArray();
            }
            // 落としたサーバ(mimizunetwork)が未だにあって，帰らない場合がある
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>
        /// A line such as 123.dat&lt;&gt;Some title (45) yields tkey 123.dat, title "Some title "
        /// and num 45. The title group is greedy, so a title containing parentheses keeps
        /// everything except the last pair.
        /// </summary>
        private static readonly Regex reSubject = new Regex(@"^(?<tkey>[^<]+)(,|<>)(?<title>.+)\((?<num>[0-9]+)\)$");
    }
}
