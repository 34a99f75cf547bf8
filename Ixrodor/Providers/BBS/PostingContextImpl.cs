/*
 * Holds the form fields for posting to one thread and sends them through
 * ArticleImpl.PostMessageInternal. PostMessage URL-encodes the fields in Shift_JIS, posts them,
 * and then copies every input with both a name and a value from the response page back into the
 * fields. Calling PostMessage again on the same instance therefore resends those picked-up fields
 * along with the message.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;
using System.Web;
using System.IO;
using System.Text;
using System.Linq;

namespace Ixrodor.Providers.BBS
{
	/// <summary>Article の格納機構と、Postに成功したレスとを合わせて、次回書き込みに必要な情報をまとめて保管する。</summary>
	/// <see cref="Article"/>
	sealed class PostingContextImpl : PostingContext
	{
		readonly ArticleImpl article;
		Dictionary<string, string> formdata = new Dictionary<string, string>();

		public readonly string Author;
		public readonly string MailTo;
		public readonly string Message;

		internal PostingContextImpl(ArticleImpl article, string author, string mailto, string msg)
		{
			this.article = article;
			this.Author = author;
			this.MailTo = mailto;
			this.Message = msg;

			this.formdata["bbs"] = article.Board.BoardName;
			this.formdata["key"] = article.Key.Number;
			// Whole seconds since the Unix epoch, counted from DateTime.Now.
			this.formdata["time"] = ((long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
			this.formdata["submit"] = "書き込む";
			this.formdata["FROM"] = author;
			this.formdata["mail"] = mailto;
			this.formdata["MESSAGE"] = msg;
		}

		[Obsolete]
		public Article Article { get { return article; } }

		#region 外部向け操作
		/// <summary>
		/// Lets callers check whether a field, such as one taken from a response page, is present.
		/// </summary>
		public bool ContainsKey(string name)
		{
			return this.formdata.ContainsKey(name);
		}
		#endregion

		string GetQueryString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> kv in this.formdata)
			{
				if (sb.Length > 0)
					sb.Append('&');
				// Keys are written as they are; only values are URL-encoded in Shift_JIS, and
				// fields go out in dictionary enumeration order.
				sb.AppendFormat("{0}={1}", kv.Key, HttpUtility.UrlEncode(kv.Value, Encoding.GetEncoding("shift_jis")));
			}
			return sb.ToString();
		}

		static readonly Regex reInupt = new Regex(@"<input (?<attr>[^>]+)>",
			RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

		void UpdateFormData(string name, string data)
		{
			this.formdata[name] = data;
		}

		void UpdateFromHtml(string html)
		{
			foreach (Match m in reInupt.Matches(html))
			{
				if (m.Groups["attr"].Success)
				{
					Dictionary<string, string> dic = new Dictionary<string, string>();
					// Attributes are split on single spaces and their names are lower-cased. A
					// field picked up here overwrites any field of the same name, including the
					// author, mail and message fields.
					string[] attrs = m.Groups["attr"].Value.Trim().Split(' ');
					foreach (string attr in attrs)
					{
						int ix = attr.IndexOf('=');
						if (ix >= 0)
						{
							string key = attr.Substring(0, ix), value = attr.Substring(ix + 1);
							dic[key.ToLower()] = value;
						}
					}
					// Input tags lacking a name or a value attribute are skipped.
					if (dic.ContainsKey("name") && dic.ContainsKey("value"))
						this.formdata[dic["name"].Trim('"')] = HttpUtility.HtmlDecode(dic["value"].Trim('"'));
				}
			}
		}

		/// <summary>
		/// 投稿する。
		/// </summary>
		/// <returns>投稿に対するサーバの返答。</returns>
		/// <seealso cref="ArticleImpl.PostMessageInternal"/>
		public string PostMessage()
		{
			// The query string is already percent-encoded, so this Shift_JIS conversion only turns
			// it into bytes.
			byte[] a = Encoding.GetEncoding("shift_jis").GetBytes(GetQueryString());
			HttpWebResponse wr = article.PostMessageInternal(a);
			try
			{
				Stream s = wr.GetResponseStream();
				try
				{
					StreamReader sr = new StreamReader(s, Encoding.GetEncoding("shift_jis"));
					string outputHtml = sr.ReadToEnd();
					this.UpdateFromHtml(outputHtml);
					return outputHtml;
				}
				finally
				{
					s.Close();
				}
			}
			finally
			{
				wr.Close();
			}
		}
	}
}
