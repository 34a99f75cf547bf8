/*
 * Parses "<>"-separated thread lines into Comment objects, and later splits a Comment's kept
 * fields into name, replacement text, trip, mail, ID hash, BE id, post time and title.
 * ParseCommentLine splits the body into lines, replaces links and entities, classifies the comment
 * with CheckCommentType and keeps the header fields in Comment.Data, which ExtractCommentContents
 * reads back by index. Reply anchors such as ">>12" or ">>3-5" are matched in text and turned into
 * comment ranges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Ixrodor.Providers
{
    public static class NichannelUtil
    {
        /// <summary>
        /// A pointer is a number optionally followed by a dash and a second number: "12" gives n0
        /// only, "12-15" n0 and n1, and "12-" n0 and ch without n1.
        /// </summary>
        private static readonly Regex rePointer
            = new Regex(@"(?<n0>[0-9]+)(?<ch>-(?<n1>[0-9]+)?)?"
                , RegexOptions.Compiled
                | RegexOptions.ExplicitCapture);
        /// <summary>
        /// An anchor is "&gt;&gt;" or its escaped form "&amp;gt;&amp;gt;" followed by
        /// comma-separated pointers, and such runs may repeat within one match.
        /// </summary>
        private static readonly Regex reAnchor
            = new Regex(@"((&gt;&gt;|>>)(?<exp>" + rePointer + "(," + rePointer + ")*))+"
                , RegexOptions.Compiled
                | RegexOptions.ExplicitCapture);
        
        private static readonly string[] FIELD_SEPARATOR = new string[] { "<>" };
        private static readonly string[] LINE_SEPARATOR_OLD = new string[] { "<br>" };
        private static readonly string[] LINE_SEPARATOR_NEW = new string[] { " <br> " };
        private static readonly Regex reHref = new Regex(@"<a href=[^>]+>(?<text>[^<]+)</a>", RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        /// <summary>
        /// The name field is text without '◆', optionally followed by "&lt;/b&gt;", a trip starting
        /// with '◆', and "&lt;b&gt;"; a field with '◆' anywhere else does not match.
        /// </summary>
        private static readonly Regex reTrip
            = new Regex(@"^((?<body>[^◆]*)(</b>\s*(?<trip>◆[^ <]+)\s*<b>)?)$",
                RegexOptions.Compiled
                | RegexOptions.ExplicitCapture);
        /// <summary>
        /// Each " &lt;/b&gt;…&lt;b&gt; " run counts as replacement text and the text around it as
        /// name parts; any other '&lt;' makes the match fail.
        /// </summary>
        private static readonly Regex reName
            = new Regex(@"^(( </b>(?<repl>[^<]*)<b> )|(?<name>[^<]*))*$",
                RegexOptions.Compiled
                | RegexOptions.ExplicitCapture);
        private static readonly Regex reAttr
            = new Regex(@"(?<date>(\d{2})?\d{2}/\d{2}/\d{2})(\(.\))? (?<time>\d{1,2}:\d{2}(:\d{2}(\.\d+)?)?)( ID:(?<hash>[^ <]+))?( BE:(?<beid>[^ <]+))?",
                RegexOptions.Compiled
                | RegexOptions.ExplicitCapture);
        private static readonly string[] AcceptableDateTimeFormats
            = new string[] { "yyyy/MM/dd H:mm:ss.FFF" };

        private static void ParseNameField(string field, out string name, out string repl, out string trip)
        {
            var mt = reTrip.Match(field);
            if (!mt.Success) {
                name = HttpUtility.HtmlDecode(field);
                repl = null;
                trip = null;
                return;
            }

            trip = HtmlDecodeForCapturedText(mt.Groups["trip"]);
            var body = mt.Groups["body"].Value ?? string.Empty;
            // The single space that separates the name from the trip is removed.
            if (!string.IsNullOrEmpty(trip) && body.EndsWith(" ")) {
                body = body.Substring(0, body.Length - 1);
            }

            var nm = reName.Match(body);
            if (!nm.Success) {
                name = HttpUtility.HtmlDecode(body);
                repl = null;
                return;
            }

            name = string.Empty;
            repl = string.Empty;
            // Non-empty name parts are joined with one space; replacement parts are concatenated
            // with no separator.
            foreach (Capture c in nm.Groups["name"].Captures) {
                if (name.Length > 0 && c.Length > 0) {
                    name += " ";
                }
                name += HttpUtility.HtmlDecode(c.Value);
            }

            foreach (Capture c in nm.Groups["repl"].Captures) {
                repl += HttpUtility.HtmlDecode(c.Value);
            }
        }

        private static void ParseAttributeField(string field, out DateTime? time, out string hash, out string beid)
        {
            var mt = reAttr.Match(field);
            if (!mt.Success) {
                time = null;
                hash = null;
                beid = null;
                return;
            }

            var ts = mt.Groups["date"].Value + " " + mt.Groups["time"].Value;
            // A two-digit year is detected by the slash at index 2 and prefixed with "20", so
            // "yy/MM/dd" becomes "20yy/MM/dd".
            if (ts[2] == '/') ts = "20" + ts;
            try {
                // The format needs seconds, so a time such as "12:34" makes ParseExact throw and
                // time becomes null.
                time = DateTime.ParseExact(ts, AcceptableDateTimeFormats,
                    CultureInfo.InvariantCulture, DateTimeStyles.None);
                // The parsed time is taken as 9 hours ahead of UTC, so 12:00 becomes 03:00 UTC.
                time = DateTime.SpecifyKind(time.Value.AddHours(-9), DateTimeKind.Utc);
            }
            catch (FormatException) {
                time = null;
            }
            
            hash = HtmlDecodeForCapturedText(mt.Groups["hash"]);
            beid = HtmlDecodeForCapturedText(mt.Groups["beid"]);
        }

        public static Comment ParseCommentLine(DateTime responseUtcTime, int number, string entry, CommentType sourceType, bool incremental, bool shitaraba)
        {
            // Field 0 is the name, 1 the mail, 2 the date and ID attributes, 3 the body and, when
            // present, 4 the title; fewer than four fields throws FormatException.
            var entries = entry.Split(FIELD_SEPARATOR, StringSplitOptions.None);
            if (entries.Length < 4) {
                throw new FormatException("Too few number of fields: " + entry);
            }

            string field = entries[3];
            int numberOfNewFormatTerms = CountSubstring(field, LINE_SEPARATOR_NEW[0]);
            int numberOfOldFormatTerms = CountSubstring(field, LINE_SEPARATOR_OLD[0]);

            string[] lines;
            // When every "<br>" is wrapped in single spaces the counts match and the split is on "
            // <br> ", otherwise on bare "<br>": "a <br> b" has counts 1 and 1 and gives "a" and
            // "b"; "a<br>b <br> c" has counts 1 and 2 and gives "a", "b " and " c".
            if (numberOfOldFormatTerms == numberOfNewFormatTerms) {
                lines = field.Split(LINE_SEPARATOR_NEW, StringSplitOptions.None);
            } else {
                lines = field.Split(LINE_SEPARATOR_OLD, StringSplitOptions.None);
            }
            
            // Only the leading space of the first line and the trailing space of the last line are
            // removed.
            var firstLine = lines[0];
            if (firstLine.StartsWith(" ")) {
                lines[0] = firstLine.Substring(1);
            }

            string lastLine = lines[lines.Length - 1];
            if (lastLine.EndsWith(" ")) {
                lines[lines.Length - 1] = lastLine.Substring(0, lastLine.Length - 1);
            }

            for (var i = 0; i < lines.Length; i++) {
                var term = lines[i];
                // Links are replaced by their text, since with explicit capture the only group,
                // text, is group 1; entities are decoded afterwards.
                term = reHref.Replace(term, "$1");
                term = HttpUtility.HtmlDecode(term);
                lines[i] = term;
            }

            var commenttype = CheckCommentType(number, entries[0], entries[1], entries[2], shitaraba);
            // The source type is OR'ed into the classification, and a non-incremental read also
            // marks the comment Obsoleted.
            commenttype |= sourceType;
            if (!incremental) {
                commenttype |= CommentType.Obsoleted;
            }
            
            string hashcode, beid;
            DateTime? devtime;
            ParseAttributeField(entries[2], out devtime, out hashcode, out beid);
            // Without a parsable date the comment takes the response time.
            if (!devtime.HasValue) {
                devtime = responseUtcTime;
            }

            // The body field is left out of Data, so Data holds name, mail and attributes, plus
            // the title at index 3 when a fifth field exists.
            var data = entries.Length > 4
                ? new string[] { entries[0], entries[1], entries[2], entries[4] }
                : new string[] { entries[0], entries[1], entries[2] };
            return new Comment(number, devtime.Value, lines.ToArray(), data, commenttype);
        }

        private static int CountSubstring(string s, string pattern)
        {
            int count = 0;

            int index = 0;
            while ((index = s.IndexOf(pattern, index)) >= 0) {
                count++;
                index += pattern.Length;
            }

            return count;
        }

        public static CommentContents ExtractCommentContents(Comment comment)
        {
            // Null is returned when the comment lacks the three header fields.
            if (comment.Data == null || comment.Data.Length < 3) {
                return null;
            }

            string name, repl, trip;
            ParseNameField(comment.Data[0], out name, out repl, out trip);

            string hash, beid;
            DateTime? nichantime;
            ParseAttributeField(comment.Data[2], out nichantime, out hash, out beid);

            var title = comment.Data.Length < 4 ? null : HttpUtility.HtmlDecode(comment.Data[3]);

            return new CommentContents(comment, name, repl, trip, comment.Data[1], hash, beid, nichantime, title);
        }

        private static string HtmlDecodeForCapturedText(Group g)
        {
            if (!g.Success) {
                return string.Empty;
            }
            return HttpUtility.HtmlDecode(g.Value);
        }

        public static CommentType CheckCommentType(int number, string name, string mail, string attr, bool shitaraba)
        {
            // Only the attribute field's exact text decides whether the line is a thread-over
            // terminator or a deleted comment; with the shitaraba flag, comment 1000 becomes
            // ShitarabaDele or ShitarabaArchive.
            switch (attr) {
                case "Over 1000 Thread":
                case "Over 5000 Thread":
                    return CommentType.TERM_OVER1000;
                case "あぼーん":
                case "＜削除＞":
                    if (shitaraba && number == 1000) {
                        return CommentType.ShitarabaDele;
                    }
                    return CommentType.Aborn;
            }

            if (shitaraba && number == 1000) {
                return CommentType.ShitarabaArchive;
            }

            return CommentType.Normal;
        }


        public static MatchCollection MatchAnchors(string text)
        {
            return reAnchor.Matches(text);
        }
        public static MatchCollection MatchPointings(string text)
        {
            return rePointer.Matches(text);
        }
        public static System.Collections.Generic.IEnumerable<CommentRange> MatchAnchorRange(string text)
        {
            // Each match yields one range from its last pointer, because a group's Value is its
            // last capture, and the index checks make sure n1 or ch belongs to that pointer. For
            // ">>3-5,8" the last n0 is 8 while n1 (5) lies before it, so the range is 8 to 8;
            // ">>4-" gives 4 to int.MaxValue. A number too large for int makes int.Parse throw
            // OverflowException.
            foreach (Match m in reAnchor.Matches(text)) {
                var n0 = int.Parse(m.Groups["n0"].Value);
                CommentRange range;

                range.StartNumber = n0;
                if (m.Groups["n1"].Success && m.Groups["n1"].Index > m.Groups["n0"].Index) {
                    var n1 = int.Parse(m.Groups["n1"].Value);
                    range.LastNumber = n1;
                } else if (m.Groups["ch"].Success && m.Groups["ch"].Index > m.Groups["n0"].Index) {
                    range.LastNumber = int.MaxValue;
                } else {
                    range.LastNumber = n0;
                }

                yield return range;
            }
        }
    }
}
