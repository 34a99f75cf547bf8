// Stand-in for the board servers: 2ch-style bbs.cgi posting (Shift_JIS; 2ch, cha2, Jikkyo, YyKakiko,
// LiveRacing under their path prefixes) and read.cgi, Shitaraba's write.cgi and rawmode.cgi (EUC-JP).
// Threads are dat files of the data folder, <host>[/prefix]/<board>/dat/<key>.dat, one line a comment
// (name<>mail<>date ID:xxx<>body<>title, the title on line 1 only); a post appends a line and updates the
// count in the board's subject.txt. Trips and IDs are this stand-in's own hashes.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace Ixrodor.Stubs
{
	static class Boards
	{
		static readonly System.Collections.Generic.Dictionary<string, DateTime> LastPosts = new System.Collections.Generic.Dictionary<string, DateTime>();

		/// <summary>
		/// Posts a comment. The field names are the site's (dirField is Shitaraba's DIR, null on 2ch-style
		/// boards, whose board folder lies under the path before /test/bbs.cgi).
		/// </summary>
		public static void Post(Request req, Encoding enc, NameValueCollection form, string dirField, string bbsField, string keyField, string nameField, string mailField)
		{
			var board = (dirField != null ? form[dirField] + "/" : "") + form[bbsField];
			var prefix = dirField != null ? "" : req.Path.Substring(0, req.Path.Length - "/test/bbs.cgi".Length);
			var dir = StubServer.LocalPath(req.Host, prefix + "/" + board);
			var key = form[keyField] ?? "";
			var dat = dir == null || key.Length == 0 || key.Contains("/") ? null : Path.Combine(Path.Combine(dir, "dat"), key + ".dat");
			var message = (form["MESSAGE"] ?? "").Replace("\r\n", "\n").TrimEnd();
			lock (StubServer.FileLock)
			{
				var lines = dat == null ? null : ReadLines(dat, enc);
				if (lines == null)
				{
					Page(req, enc, "ＥＲＲＯＲ！", "ＥＲＲＯＲ：該当するスレッドは存在しません。", "error");
					return;
				}
				if (message.Length == 0)
				{
					Page(req, enc, "ＥＲＲＯＲ！", "ＥＲＲＯＲ：本文がありません！", "error");
					return;
				}
				var last = lines.Length == 0 ? new string[0] : lines[lines.Length - 1].Split(new[] { "<>" }, StringSplitOptions.None);
				if (last.Length > 2 && last[2].StartsWith("Over ") && last[2].EndsWith(" Thread"))
				{
					Page(req, enc, "ＥＲＲＯＲ！", "ＥＲＲＯＲ：このスレッドは書き込み数の上限を超えています。", "error");
					return;
				}
				// BBS_SAMBATIME=N in the board's SETTING.TXT: one post an address every N seconds.
				var setting = ReadLines(Path.Combine(dir, "SETTING.TXT"), enc) ?? new string[0];
				var samba = setting.Where(l => l.StartsWith("BBS_SAMBATIME=")).Select(l => int.Parse(l.Substring(14))).FirstOrDefault();
				var poster = req.Remote.Address + " " + dir;
				DateTime lastPost;
				if (LastPosts.TryGetValue(poster, out lastPost) && DateTime.UtcNow < lastPost.AddSeconds(samba))
				{
					Page(req, enc, "ＥＲＲＯＲ！", "ＥＲＲＯＲ：連続投稿ですか？？ " + samba + "秒たたないと書けません。", "error");
					return;
				}
				LastPosts[poster] = DateTime.UtcNow;
				var now = DateTime.UtcNow.AddHours(9);
				var date = string.Format("{0:yyyy/MM/dd}({1}) {0:HH:mm:ss.ff} ID:{2}", now, "日月火水木金土"[(int)now.DayOfWeek],
					Hash(req.Remote.Address + now.ToString("yyyyMMdd") + board, 8));
				var mail = HttpUtility.HtmlEncode(form[mailField] ?? "");
				var body = " " + string.Join(" <br> ", message.Split('\n').Select(l => HttpUtility.HtmlEncode(l))) + " ";
				var title = lines.Length == 0 ? HttpUtility.HtmlEncode(form["subject"] ?? "") : "";
				var line = string.Join("<>", Name(form[nameField], setting), mail, date, body, title) + "\n";
				using (var fs = new FileStream(dat, FileMode.Append))
				{
					var bytes = enc.GetBytes(line);
					fs.Write(bytes, 0, bytes.Length);
				}
				UpdateSubject(Path.Combine(dir, "subject.txt"), key, lines.Length + 1, !mail.Contains("sage"), enc);
			}
			Page(req, enc, "書きこみました。", "書きこみが終わりました。<br><br>画面を切り替えるまでしばらくお待ち下さい。", "true");
		}

		/// <summary>The name field: the board's BBS_NONAME_NAME (SETTING.TXT) when empty, "name#key" as a trip.</summary>
		static string Name(string from, string[] setting)
		{
			from = (from ?? "").Replace("◆", "◇");
			var i = from.IndexOf('#');
			var name = HttpUtility.HtmlEncode(i < 0 ? from : from.Substring(0, i));
			if (name.Length == 0)
			{
				name = setting.Where(l => l.StartsWith("BBS_NONAME_NAME=")).Select(l => l.Substring(16).TrimEnd('\r')).FirstOrDefault() ?? "名無しさん";
			}
			return i < 0 ? name : name + " </b>◆" + Hash(from.Substring(i + 1), 10) + " <b>";
		}

		static string Hash(string text, int length)
		{
			using (var sha = SHA1.Create())
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Substring(0, length);
		}

		/// <summary>Sets the thread's count in subject.txt ("key.dat&lt;&gt;title (n)" or "key.cgi,title(n)") and moves it up unless sage.</summary>
		static void UpdateSubject(string file, string key, int count, bool age, Encoding enc)
		{
			var lines = (ReadLines(file, enc) ?? new string[0]).ToList();
			int i = lines.FindIndex(l => l.StartsWith(key + ".dat<>") || l.StartsWith(key + ".cgi,"));
			if (i < 0)
				return;
			var line = lines[i].Substring(0, lines[i].LastIndexOf('(')) + "(" + count + ")";
			lines.RemoveAt(i);
			lines.Insert(age ? 0 : i, line);
			File.WriteAllBytes(file, enc.GetBytes(string.Join("\n", lines) + "\n"));
		}

		/// <summary>The lines of a file, the last newline not making an empty line; null when it is missing.</summary>
		static string[] ReadLines(string file, Encoding enc)
		{
			if (file == null || !File.Exists(file))
				return null;
			var text = enc.GetString(File.ReadAllBytes(file));
			return text.Length == 0 ? new string[0] : text.TrimEnd('\n').Split('\n');
		}

		static void Page(Request req, Encoding enc, string title, string message, string x)
		{
			var html = string.Format("<html><head><title>{0}</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset={1}\"></head>\n<!-- 2ch_X:{2} -->\n<body>{3}</body></html>\n",
				title, enc.WebName, x, message);
			req.Send(200, "text/html; charset=" + enc.WebName, html, enc);
		}

		/// <summary>Shitaraba: /bbs/rawmode.cgi/dir/num/key/range gives "number&lt;&gt;" + the dat line.</summary>
		public static void RawMode(Request req)
		{
			var seg = req.Path.Substring("/bbs/rawmode.cgi/".Length).Trim('/').Split('/');
			Lines(req, seg.Length < 3 ? null : string.Format("/{0}/{1}/dat/{2}.dat", seg[0], seg[1], seg[2]),
				seg.Length > 3 ? seg[3] : "", StubServer.EucJp, true);
		}

		/// <summary>2ch-style read.cgi: [prefix]/test/read.cgi/board/key/range gives the dat lines asked for.</summary>
		public static void ReadCgi(Request req)
		{
			var t = req.Path.IndexOf("/test/read.cgi/");
			var seg = req.Path.Substring(t + "/test/read.cgi/".Length).Trim('/').Split('/');
			Lines(req, seg.Length < 2 ? null : string.Format("{0}/{1}/dat/{2}.dat", req.Path.Substring(0, t), seg[0], seg[1]),
				seg.Length > 2 ? seg[2] : "", StubServer.ShiftJis, false);
		}

		/// <summary>Serves lines of a dat picked by "n", "n-", "n-m", "-m", "lN" (the last N) or "" (all).</summary>
		static void Lines(Request req, string path, string range, Encoding enc, bool numbered)
		{
			string[] lines;
			lock (StubServer.FileLock)
				lines = path == null ? null : ReadLines(StubServer.LocalPath(req.Host, path), enc);
			if (lines == null)
			{
				req.Send(404, "text/plain", Encoding.ASCII.GetBytes("Not Found"));
				return;
			}
			int from = 1, to = lines.Length, n;
			var p = range.Split('-');
			if (range.StartsWith("l") && int.TryParse(range.Substring(1), out n))
				from = Math.Max(1, lines.Length - n + 1);
			else if (int.TryParse(p[0], out n))
				from = n;
			if (p.Length == 1 && p[0].Length > 0 && !range.StartsWith("l"))
				to = Math.Min(from, to);
			else if (p.Length > 1 && int.TryParse(p[1], out n))
				to = Math.Min(n, to);
			var text = new StringBuilder();
			for (int i = Math.Max(from, 1); i <= to; i++)
				text.Append(numbered ? i + "<>" : "").Append(lines[i - 1]).Append('\n');
			req.Send(200, "text/plain; charset=" + enc.WebName, text.ToString(), enc);
		}
	}
}
