/*
 * Base for a site provider: it decides whether a URL belongs to its domain, and it downloads and
 * parses the site's board menu. RetrieveBoardList fetches BbsTableUrl, decodes it with Encoding
 * and hands the text to ParseBoardTableContent, which subclasses point at one of the two shared
 * parsers here. Parse2chStyleBoardTable reads an HTML menu, cutting out the table with the
 * subclass's TableStartingText and TableClosingText. ParseCommonBoardList reads tab-separated
 * lines. The base parser members throw NotSupportedException, so a subclass that sets BbsTableUrl
 * must also override the parser it needs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace Ixrodor.Providers.BBS
{
    abstract class BoardProviderImpl : BoardProvider
    {
        public abstract string DomainName { get; }
        public abstract Encoding Encoding { get; }

        public virtual string BbsTableUrl
        {
            get { return null; }
        }

        /// <summary>
        /// Prefixing both sides with a dot matches the domain itself and its subdomains, but not a
        /// host that merely ends with the same letters. The board name is the first path segment:
        /// the path /board/ splits into empty, board, empty.
        /// </summary>
        public override BoardInfo? ParseUri(Uri uri, string title)
        {
            if (("." + uri.Host.ToLower()).EndsWith("." + this.DomainName) == false)
            {
                return null;
            }

            return new BoardInfo(this, title, uri.AbsolutePath.Split('/')[1], uri);
        }

        public override BoardInfo[] RetrieveBoardList()
        {
            // Providers without a menu URL report no boards.
            if (this.BbsTableUrl == null)
            {
                return new BoardInfo[0];
            }

            string contentType;
            var responseBytes = Utility.QueryUrl(this.BbsTableUrl, out contentType);
            var responseString = this.Encoding.GetString(responseBytes);

            return this.ParseBoardTableContent(responseString);
        }

        protected virtual BoardInfo[] ParseBoardTableContent(string text)
        {
            throw new NotSupportedException();
        }

        protected BoardInfo[] Parse2chStyleBoardTable(string html)
        {
            var result = new List<BoardInfo>();

            int pos = html.IndexOf(this.TableStartingText);
            if (pos < 0)
            {
                throw new FormatException();
            }

            int endpos = html.IndexOf(this.TableClosingText, pos);
            if (endpos < 0)
            {
                throw new FormatException();
            }

            // Keeps the text from the start marker up to four characters past the start of the
            // closing marker.
            html = html.Substring(pos, endpos + 4 - pos);

            var groups = reGroup.Matches(html);
            var categories = reCategoryName.Matches(html);
            var hrefs = reCategoryHref.Matches(html);

            // Names and links are paired by position. Unequal counts would misalign the pairs, so
            // the table is rejected.
            if (categories.Count != hrefs.Count)
            {
                throw new FormatException();
            }

            for (int i = 0; i < categories.Count && i < hrefs.Count; i++)
            {
                string href, catname;
                string grpname = null;

                href = hrefs[i].Groups["href"].Value.Trim('"');
                catname = categories[i].Groups["catname"].Value.Trim();

                // This scans from the last heading back to the first and stops at the first
                // match, so the heading kept is the nearest one that precedes the link.
                for (int j = groups.Count - 1; j >= 0; j--)
                {
                    var groupMatch = groups[j];
                    if (groupMatch.Index < categories[i].Index)
                    {
                        grpname = groupMatch.Groups["grpname"].Value;
                        break;
                    }
                }

                if (grpname != null)
                {
                    var u = new Uri(href);
                    var parts = u.AbsolutePath.Split('/');
                    // Only links whose path has at least one segment are kept: /board/ splits into
                    // three parts and passes, while a bare / splits into two and is dropped. Links
                    // that come before any heading are also dropped.
                    if (parts.Length > 2)
                    {
                        result.Add(new BoardInfo(
                            this, catname, grpname, u));
                    }
                }
            }

            return result.ToArray();
        }

        protected virtual string TableStartingText
        {
            get { throw new NotSupportedException(); }
        }

        protected virtual string TableClosingText
        {
            get { throw new NotSupportedException(); }
        }

        private static readonly Regex reGroup = new Regex(@"【<B>(?<grpname>[^<]+)</B>】");
        private static readonly Regex reCategoryName = new Regex(@">(?<catname>[^<]+)</A");
        private static readonly Regex reCategoryHref = new Regex(@"<A HREF=(?<href>[^ >]+)");

        /// <summary>
        /// Each line is tab separated. A line with a non-empty first field starts a new group.
        /// Otherwise fields 1, 2 and 3 are host, board path and title, so an empty field, host,
        /// board and Title give a board titled Title in the current group. Lines before any group
        /// use the fallback group name. Reading stops at the first empty line, and a line with too
        /// few fields throws IndexOutOfRangeException.
        /// </summary>
        protected BoardInfo[] ParseCommonBoardList(string html)
        {
            var result = new List<BoardInfo>();

            var reader = new StringReader(html);
            string group = "不明";
            string line;
            while (string.IsNullOrEmpty(line = reader.ReadLine()) == false)
            {
                var values = line.Split('\t');
                if (values[0].Length > 0)
                {
                    group = values[0];
                }
                else
                {
                    var u = new Uri(string.Format("http://{0}/{1}", values[1], values[2]));
                    // Unlike ParseUri, this is a plain suffix check without a leading dot.
                    if (u.Host.EndsWith(this.DomainName))
                    {
                        result.Add(new BoardInfo(this, values[3], group, u));
                    }
                }
            }

            return result.ToArray();
        }
    }
}
