/*
 * Parses one dat line into a Comment. Fields are separated by <> and are the name, the mail, the
 * date with an optional ID, and the body. The body is split on <br>, and each line is trimmed and
 * stripped of links before HTML decoding. The date field is parsed into a post time. A line that
 * fails here but carries an end-of-thread sign becomes Comment.Over1000.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Ixrodor.Providers.BBS.Nichannel
{
    class ArticleReaderExt : ArticleReaderImpl
    {
        public ArticleReaderExt(ArticleImpl article, Encoding encoding)
            : base(article, encoding)
        { }

        protected override Comment ParseComment(int number, string line)
        {
            string[] fields = reEntry.Split(line);
            // This check sits before the try, so a short line always throws instead of being
            // tested for the end marker.
            if (fields.Length < 4)
            {
                throw new FormatException("フィールドが不足しています: " + line);
            }

            string body = fields[3];
            // Empty pieces are dropped, so blank lines inside a post are lost.
            var bodyLines = body.Split(new[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);
            var msg = bodyLines
                .Select(e=>e.TrimEnd('\r', '\n', '　', ' ', '\t'))
                .Select(e=>HttpUtility.HtmlDecode(reAnchor.Replace(e, "$1")))
                .ToArray();

            try
            {
                var match = reDateTime.Match(fields[2]);
                if (match.Success == false)
                {
                    throw new FormatException(fields[2]);
                }

                // The date field holds year/month/day, a one-character weekday in parentheses,
                // hours:minutes:seconds with optional hundredths, and an optional ID. Only the
                // date and time parts reach ParseExact.
                string dateTimeText = match.Groups["date"].Value + " " + match.Groups["time"].Value;
                var postDt = DateTime.ParseExact(dateTimeText, "yyyy/MM/dd HH:mm:ss.FF", CultureInfo.InvariantCulture); // time = "HH:mm:ss.FF"
                string authorName = fields[0];
                string authorTrip = null;

                // A name ending in <b> carries a trip: foo </b>XYZ<b> gives the trip XYZ and the
                // name foo.
                if (authorName.EndsWith("<b>"))
                {
                    int tripStart = authorName.LastIndexOf("</b>");
                    authorTrip = authorName.Substring(tripStart + 4);
                    authorTrip = authorTrip.Substring(0, authorTrip.Length - 3).Trim();
                    
                    authorName = authorName.Substring(0, tripStart).TrimEnd();
                }

                var comm = new Comment(
                    this.article.LocationId,
                    number,
                    authorName,
                    authorTrip,
                    fields[1],
                    match.Groups["id"].Value, // user id
                    msg,
                    postDt);
                
                return comm;
            }
            catch
            {
                if (fields[2].ToLower().Contains("ｏｖｅｒ"))
                {
                    return Comment.Over1000;
                }

                if (fields[2].ToLower().Contains("over"))
                {
                    return Comment.Over1000;
                }

                if (fields[3].Contains("もう書け"))
                {
                    return Comment.Over1000;
                }

                throw;
            }
        }

        private static readonly Regex reEntry = new Regex("<>");
        private static readonly Regex reAnchor = new Regex(@"<a href=[^>]+>(?<text>[^<]+)</a>");
        private static readonly Regex reDateTime = new Regex(@"(?<date>\d{4}/\d{2}/\d{2})\(.\) (?<time>\d{2}:\d{2}:\d{2}(\.\d{2})?)( ID:(?<id>[^ <]+))?");
    }
}
