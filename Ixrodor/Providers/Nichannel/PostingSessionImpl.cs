/*
 * Holds the form fields for one post to a thread and sends them as a URL-encoded POST. The
 * constructor fills bbs, key, time, submit, FROM, mail and MESSAGE, plus sid when the posting URL
 * contains "2ch.net" and MoritapoUtil.AuthorizedForPosting is set. PostMessageImpl encodes the
 * fields, sends them with the cookies of an HttpPostingContext, and copies name and value pairs of
 * input tags in the response back into the fields, so a later post on the same session sends them
 * too.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Ixrodor.Providers.Nichannel
{
	class PostingSessionImpl : PostingSession
	{
        private readonly ArticleDesc articleDesc;

        public System.Text.Encoding Encoding { get; set; }
        public readonly String PostingUrl;
        public readonly String RefererUrl;
        private String author;
        private String trip;
        private readonly String mail;
        private readonly String[] body;

        private readonly System.Collections.Generic.Dictionary<String, String> formdata 
            = new System.Collections.Generic.Dictionary<String, String>();


        private static readonly Regex reInput = new Regex(
            @"<input (?<attr>[^>]+)>",
            RegexOptions.IgnoreCase
            | RegexOptions.ExplicitCapture
            | RegexOptions.IgnorePatternWhitespace
        );
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);
        private static readonly String[] FieldOrder = new String[] { 
            "submit", "FROM", "mail", "MESSAGE",
            "bbs", "key", "time"
        };

        internal PostingSessionImpl(ArticleDesc adesc, String postingUrl, String refererUrl, String bbsName, String bbsKey,
			String author, String mailto, String[] msg)
		{
            this.articleDesc = adesc;
            this.PostingUrl = postingUrl;
            this.RefererUrl = refererUrl;

			this.Encoding = Encoding.GetEncoding("Shift_JIS");

			// Only the text before the first '#' becomes Author, while the FROM field below still
			// gets the full author string.
			var tripSeparatorIndex = author.IndexOf('#');
			if (tripSeparatorIndex < 0) {
				this.author = author;
				this.trip = string.Empty;
			} else {
				this.author = author.Substring(0, tripSeparatorIndex);
				this.trip = null;
			}

			// An empty name becomes null, so Author is never an empty string.
			if (string.IsNullOrEmpty(this.author)) {
				this.author = null;
			}
			
			this.mail = mailto;
            this.body = msg;

            formdata["bbs"] = bbsName;
            formdata["key"] = bbsKey;
            // time is whole Unix seconds for ten minutes before Chronos.UtcNow: if UtcNow were
            // 1,000 seconds past the epoch, time would be "400".
            TimeSpan ts = Chronos.UtcNow - TimeSpan.FromMinutes(10) - UnixEpoch;
            formdata["time"] = ((Int64)ts.TotalSeconds).ToString();
            formdata["submit"] = "書き込む";
            formdata["FROM"] = author;
            formdata["mail"] = mailto;
            formdata["MESSAGE"] = String.Join("\r\n", body);

			if (PostingUrl.Contains("2ch.net") && MoritapoUtil.AuthorizedForPosting) {
                formdata["sid"] = MoritapoUtil.DefaultSessionId;
                // The readonly UserAgent can be set here because field initializers run before the
                // constructor body, so this value replaces the default.
                UserAgent = MoritapoUtil.DefaultUserAgent;
            }
        }
		public override ArticleDesc ArticleDesc
		{
			get{return this.articleDesc;}
		}

        public override String Author
        {
            get { return author; }
        }

		public override String Trip
		{
			get{return this.trip;}
		}

        public override String Mail
        {
            get { return mail; }
        }

        public override String[] Body
        {
            get { return body; }
        }

        public String this[String key]
		{
			get{ 
				// Reading a missing key throws KeyNotFoundException; setting adds or replaces a
				// field.
				return formdata[key];
			}
			set{
				formdata[key] = value;
			}
		}

		public void ChangeFieldName(String bef, String aft)
		{
			// Reading bef throws KeyNotFoundException when it is absent; an existing aft value is
			// overwritten.
			formdata[aft] = formdata[bef];
			formdata.Remove(bef);
		}

		#region Http
        public readonly string UserAgent = "Monazilla/1.00";

		protected override string PostMessageImpl(PostingContext _context, TimeSpan timeout, IWebProxy proxy)
		{
            var context = _context as HttpPostingContext;
            // The query string is turned into bytes with this.Encoding, and that byte count
            // becomes ContentLength.
            var data = this.Encoding.GetBytes(GetQueryString(context));
            var request = CreateRequest(data, context, timeout, proxy);

            // Errors while sending or from GetResponse reach the caller; only errors while reading
            // the response are written to the console and give a null return, and the response is
            // closed either way.
            var response = request.GetResponse() as HttpWebResponse;
			try {
                var responseStream = response.GetResponseStream();
                var responseReader = new System.IO.StreamReader(responseStream, this.Encoding);
                String responseText = responseReader.ReadToEnd();
                // Fields found in the response are merged before returning, so the next post
                // includes them.
                UpdateFromHtml(responseText, context);
                return responseText;
            }
            catch (Exception e) {
                Console.WriteLine(e);
                return null;
            }
            finally {
                response.Close();
            }
        }

        private String GetQueryString(HttpPostingContext context)
        {
            var builder = new FormDataBuilder(Encoding);

            builder.Append(formdata);

            return builder.ToString();
        }
        private void UpdateFromHtml(String html, HttpPostingContext context)
        {
            // Each input tag with both a name and a value attribute sets a field: quotes are
            // trimmed and the value is HTML-decoded, so value="a&amp;b" stores "a&b".
            foreach (Match mt in reInput.Matches(html)) {
                if (!mt.Groups["attr"].Success) {
                    continue;
                }

                var attributes = new System.Collections.Generic.Dictionary<String, String>();
                String attr = mt.Groups["attr"].Value.Trim();
                // Attribute pairs are split on spaces, so a quoted value that contains a space
                // gets cut. A tag without name or value is skipped.
                foreach (String pair in attr.Split(' ')) {
                    int i = pair.IndexOf('=');
                    if (i < 0)
                        continue;

                    var field = pair.Substring(0, i);
                    var value = pair.Substring(i + 1);

                    // Attribute names are lower-cased so NAME and Name match; a later duplicate
                    // wins.
                    attributes[field.ToLower()] = value;
                }

                String name, rawValue;
                if (!attributes.TryGetValue("name", out name) || !attributes.TryGetValue("value", out rawValue))
                    continue;
                name = name.Trim('"');
                var value2 = HttpUtility.HtmlDecode(rawValue.Trim('"'));

                formdata[name] = value2;
            }
        }

        private HttpWebRequest CreateRequest(byte[] data, HttpPostingContext context, TimeSpan timeout, IWebProxy proxy)
        {
            var request = (HttpWebRequest)WebRequest.Create(PostingUrl);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = UserAgent;
            request.ContentLength = data.Length;
            request.Referer = RefererUrl;
            request.KeepAlive = false;
            // The timeout becomes whole milliseconds for both Timeout and ReadWriteTimeout, so 30
            // seconds gives 30000.
            request.Timeout = (Int32)timeout.TotalMilliseconds;
            request.ReadWriteTimeout = request.Timeout;
            // Redirects are not followed, so a redirect response comes back to PostMessageImpl as
            // it is.
            request.AllowAutoRedirect = false;
            request.CookieContainer = context.Cookies;

            if (proxy != null) {
                request.Proxy = proxy;
            }

            // The body is written and the stream closed before returning, so the caller only has
            // to read the response.
            var s = request.GetRequestStream();
            s.Write(data, 0, data.Length);
            s.Flush();
            s.Close();
            return request;
        }
		#endregion
	}
}
