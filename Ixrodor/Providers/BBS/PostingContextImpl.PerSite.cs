/*
 * Holds the form fields for one post to a thread and sends them. The constructor fills the fields
 * the posting CGI expects from the article and the caller's name, mail and message. PostMessage
 * encodes the fields, sends them through ArticleImpl.PostMessageInternal and returns the reply
 * HTML. The reply's input tags are merged back into the fields, so a second PostMessage call also
 * sends any fields the reply supplied.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Web;
using System.IO;

namespace Ixrodor.Providers.BBS
{
    sealed class PostingContextImpl : PostingContext
    {
        private readonly ArticleImpl article;
        public readonly string Author;
        public readonly string MailTo;
        public readonly string Message;

        private readonly Dictionary<string, string> formdata = new Dictionary<string, string>();

        internal PostingContextImpl(ArticleImpl article, string author, string mailto, string msg)
        {
            this.article = article;
            this.Author = author;
            this.MailTo = mailto;
            this.Message = msg;

            formdata["bbs"] = article.Board.BoardName;
            formdata["key"] = article.Key.Number;
            // Whole seconds since the Unix epoch, computed from DateTime.Now, so the local time
            // offset is included rather than UTC.
            formdata["time"] = ((long)DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            formdata["submit"] = "書き込む";
            formdata["FROM"] = author;
            formdata["mail"] = mailto;
            formdata["MESSAGE"] = msg;
        }

        [Obsolete]
        public Article Article { get { return this.article; } }

        private static readonly Regex reInupt = new Regex(@"<input (?<attr>[^>]+)>", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

        public bool ContainsKey(string name)
        {
            return this.formdata.ContainsKey(name);
        }

        /// <summary>
        /// Keys are written as they are, and values are URL-encoded as Shift_JIS, joined with
        /// &amp;. Field order follows the dictionary's enumeration.
        /// </summary>
        private string GetQueryString()
        {
            var sb = new StringBuilder();
            foreach (var item in formdata)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.AppendFormat("{0}={1}", item.Key, HttpUtility.UrlEncode(item.Value, Encoding.GetEncoding("shift_jis")));
            }
            return sb.ToString();
        }

        private void UpdateFormData(string name, string data)
        {
            this.formdata[name] = data;
        }

        /// <summary>
        /// Attributes are split on single spaces, so only space-free name=value tokens are read.
        /// Attribute names are lower-cased, quotes are trimmed from the name and the value, and the
        /// value is HTML-decoded. A matching field name replaces the existing entry.
        /// </summary>
        private void UpdateFromHtml(string html)
        {
            foreach (Match match in reInupt.Matches(html))
            {
                if (match.Groups["attr"].Success)
                {
                    var attrs = new Dictionary<string, string>();
                    foreach (var attr in match.Groups["attr"].Value.Trim().Split(' '))
                    {
                        int pos = attr.IndexOf('=');
                        if (pos >= 0)
                        {
                            string attrname = attr.Substring(0, pos);
                            string attrvalue = attr.Substring(pos + 1);

                            attrs[attrname.ToLower()] = attrvalue;
                        }
                    }

                    // Input tags without a name or value attribute are skipped.
                    if (attrs.ContainsKey("name") && attrs.ContainsKey("value"))
                        formdata[attrs["name"].Trim('"')] =
                            HttpUtility.HtmlDecode(
                            attrs["value"].Trim('"'));
                }
            }
        }

        public string PostMessage()
        {
            byte[] data = Encoding.GetEncoding("shift_jis").GetBytes(GetQueryString());
            var response = article.PostMessageInternal(data);

            try
            {
                var responseStream = response.GetResponseStream();
                StreamReader responseReader = new StreamReader(responseStream, Encoding.GetEncoding("shift_jis"));
                
                string responseText = responseReader.ReadToEnd();
                // Runs before returning, so the fields reflect the reply even though the caller
                // only receives the text.
                this.UpdateFromHtml(responseText);

                return responseText;
            }
            finally
            {
                // The response from PostMessageInternal is owned here and is closed even when
                // reading fails.
                response.Close();
            }
        }
    }
}
