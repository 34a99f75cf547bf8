// Stand-in for Twitter: OAuth request_token / authorize / access_token (tokens it hands out are kept in
// twitter.com/tokens.txt of the data folder), statuses/update (the status is kept in
// twitter.com/statuses.txt and delivered) and the statuses/filter stream, which stays open and gets each
// posted status whose text matches its track phrases, one JSON object a line. Its accounts are Japanese
// (user lang "ja").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace Ixrodor.Stubs
{
	/// <summary>
	/// Runs a small OAuth token exchange and status service on one token table, which is kept in
	/// memory and saved to tokens.txt. Request_token issues a request token. The authorize page
	/// gives that token a screen name and a PIN, and access_token swaps the token and its PIN for
	/// an access token. An update is appended to statuses.txt and written to each open filter
	/// stream whose phrases or followed ids it matches.
	/// </summary>
	static class Twitter
	{
		class Token { public string Kind, Value, Secret, ScreenName, Verifier; }
		class Listener { public Request Request; public string[][] Phrases; public string[] Follow; }

		static readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();
		static readonly List<Listener> listeners = new List<Listener>();
		static readonly string[] OAuthFields = { "oauth_consumer_key", "oauth_nonce", "oauth_signature", "oauth_signature_method", "oauth_timestamp", "oauth_version" };
		static long lastId;

		static string TokenFile { get { return Path.Combine(Path.Combine(StubServer.Data, "twitter.com"), "tokens.txt"); } }

		/// <summary>tokens.txt: one token a line, "kind token secret screen_name verifier" separated by tabs.</summary>
		public static void Load()
		{
			if (File.Exists(TokenFile))
				foreach (var f in File.ReadAllLines(TokenFile).Select(l => l.Split('\t')).Where(f => f.Length >= 5))
					tokens[f[1]] = new Token { Kind = f[0], Value = f[1], Secret = f[2], ScreenName = f[3], Verifier = f[4] };
		}

		static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(TokenFile));
			File.WriteAllLines(TokenFile, tokens.Values.Select(t => string.Join("\t", t.Kind, t.Value, t.Secret, t.ScreenName, t.Verifier)));
		}

		static string NewToken(int bytes)
		{
			var b = new byte[bytes];
			using (var rng = RandomNumberGenerator.Create())
				rng.GetBytes(b);
			return string.Concat(b.Select(x => x.ToString("x2")));
		}

		public static void Serve(Request req)
		{
			var form = req.Form(Encoding.UTF8);
			Token token = null;
			lock (tokens)
			{
				if (form["oauth_token"] != null)
					tokens.TryGetValue(form["oauth_token"], out token);
				if (req.Path == "/oauth/authorize")
				{
					// The sign-in page: asks for the account name, then shows the PIN to give the program.
					if (token == null || token.Kind != "request")
						req.Send(401, "text/plain", Encoding.ASCII.GetBytes("invalid request token"));
					else if (string.IsNullOrEmpty(form["screen_name"]))
						req.Send(200, "text/html; charset=utf-8", "<html><body><form action=\"/oauth/authorize\"><input type=\"hidden\" name=\"oauth_token\" value=\"" + token.Value
							+ "\">screen_name: <input name=\"screen_name\"><input type=\"submit\" value=\"Authorize\"></form></body></html>", Encoding.UTF8);
					else
					{
						token.ScreenName = form["screen_name"];
						token.Verifier = new Random().Next(1000000, 9999999).ToString();
						Save();
						req.Send(200, "text/html; charset=utf-8", "<html><body>PIN: <code id=\"oauth_pin\">" + token.Verifier + "</code></body></html>", Encoding.UTF8);
					}
					return;
				}
				// This checks only that the OAuth fields are present in the query or the form.
				// Unlike Twitter, it verifies no signature, timestamp or nonce, and it does not
				// read fields sent in an Authorization header, so a request signed that way gets
				// 401 here.
				var missing = OAuthFields.Where(f => string.IsNullOrEmpty(form[f])).ToArray();
				if (missing.Length > 0)
				{
					req.Send(401, "text/plain", Encoding.ASCII.GetBytes("missing " + string.Join(", ", missing)));
					return;
				}
				if (req.Path == "/oauth/request_token" || req.Path == "/oauth/access_token")
				{
					var issued = new Token { Kind = "request", Value = NewToken(16), Secret = NewToken(20), ScreenName = "", Verifier = "" };
					if (req.Path == "/oauth/access_token")
					{
						if (token == null || token.Kind != "request" || token.Verifier == "" || token.Verifier != form["oauth_verifier"])
						{
							req.Send(401, "text/plain", Encoding.ASCII.GetBytes("invalid request token or verifier"));
							return;
						}
						tokens.Remove(token.Value);
						issued.Kind = "access";
						issued.ScreenName = token.ScreenName;
					}
					tokens[issued.Value] = issued;
					Save();
					var answer = "oauth_token=" + issued.Value + "&oauth_token_secret=" + issued.Secret
						+ (issued.Kind == "access" ? "&user_id=" + UserId(issued.ScreenName) + "&screen_name=" + Uri.EscapeDataString(issued.ScreenName) : "&oauth_callback_confirmed=true");
					req.Send(200, "text/plain", Encoding.ASCII.GetBytes(answer));
					return;
				}
			}
			if (token == null || token.Kind != "access")
				req.Send(401, "text/plain", Encoding.ASCII.GetBytes("invalid access token"));
			else if (req.Path == "/1/statuses/filter.json")
				Filter(req, form["track"], form["follow"], form["locations"]);
			else if (req.Path.EndsWith("/statuses/update.xml") || req.Path.EndsWith("/statuses/update.json"))
				Update(req, token, form["status"]);
			else
				req.Send(404, "text/plain", Encoding.ASCII.GetBytes("Not Found"));
		}

		/// <summary>
		/// The id is a hash of the screen name, so the same name gets the same id every time,
		/// whereas Twitter assigns its own ids.
		/// </summary>
		static long UserId(string screenName)
		{
			using (var sha = SHA1.Create())
				return BitConverter.ToUInt32(sha.ComputeHash(Encoding.UTF8.GetBytes(screenName)), 0);
		}

		/// <summary>
		/// The stream: open until the caller leaves, a blank keep-alive line every 30 seconds. It gets the
		/// statuses that hold every word of a track phrase or come from a followed user id; the statuses
		/// here carry no place, so locations match none.
		/// </summary>
		static void Filter(Request req, string track, string follow, string locations)
		{
			var phrases = (track ?? "").Split(',')
				.Select(p => p.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				.Where(p => p.Length > 0).ToArray();
			if (phrases.Length == 0 && string.IsNullOrEmpty(follow) && string.IsNullOrEmpty(locations))
			{
				req.Send(406, "text/plain", Encoding.ASCII.GetBytes("no track, follow or locations given"));
				return;
			}
			var listener = new Listener { Request = req, Phrases = phrases, Follow = (follow ?? "").Split(',') };
			try
			{
				Write(listener, "HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nConnection: close\r\n\r\n");
				lock (listeners)
					listeners.Add(listener);
				while (true)
				{
					Thread.Sleep(30000);
					Write(listener, "\r\n");
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				lock (listeners)
					listeners.Remove(listener);
			}
		}

		static void Write(Listener listener, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			lock (listener)
			{
				listener.Request.Stream.Write(bytes, 0, bytes.Length);
				listener.Request.Stream.Flush();
			}
		}

		static void Update(Request req, Token token, string text)
		{
			// Only an empty status is refused here. Unlike Twitter, neither the length of the
			// status nor a repeat of the previous one is checked.
			if (string.IsNullOrEmpty(text))
			{
				req.Send(403, "text/plain", Encoding.ASCII.GetBytes("status is missing"));
				return;
			}
			var now = DateTime.UtcNow;
			long id;
			lock (listeners)
				id = lastId = Math.Max(lastId + 1, (now.Ticks - 621355968000000000) / 10000);
			var created = now.ToString("ddd MMM dd HH:mm:ss +0000 yyyy", CultureInfo.InvariantCulture);
			var userId = UserId(token.ScreenName);
			var encoded = text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
			var status = new Dictionary<string, object> {
				{ "id", id }, { "id_str", id.ToString() }, { "text", encoded }, { "created_at", created }, { "truncated", false }, { "retweeted", false },
				{ "user", new Dictionary<string, object> { { "id", userId }, { "id_str", userId.ToString() }, { "screen_name", token.ScreenName },
					{ "name", token.ScreenName }, { "lang", "ja" }, { "url", null } } },
				{ "entities", new Dictionary<string, object> { { "urls", new object[0] }, { "user_mentions", new object[0] },
					{ "hashtags", Regex.Matches(encoded, @"(?<![0-9A-Za-z_&])#(\w+)").Cast<Match>().Select(m => new Dictionary<string, object> {
						{ "text", m.Groups[1].Value }, { "indices", new[] { m.Index, m.Index + m.Length } } }).ToArray() } } },
			};
			var json = new JavaScriptSerializer().Serialize(status);
			lock (StubServer.FileLock)
				File.AppendAllText(Path.Combine(Path.GetDirectoryName(TokenFile), "statuses.txt"), json + "\n", new UTF8Encoding(false));
			var lower = text.ToLowerInvariant();
			Listener[] open;
			lock (listeners)
				open = listeners.ToArray();
			foreach (var l in open.Where(l => l.Phrases.Any(p => p.All(lower.Contains)) || l.Follow.Contains(userId.ToString())))
			{
				try { Write(l, json + "\r\n"); }
				catch (IOException) { }
			}
			if (req.Path.EndsWith(".json"))
				req.Send(200, "application/json; charset=utf-8", json, Encoding.UTF8);
			else
				req.Send(200, "text/xml; charset=utf-8", string.Format(
					"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<status><created_at>{0}</created_at><id>{1}</id><text>{2}</text><user><id>{3}</id><name>{4}</name><screen_name>{4}</screen_name><lang>ja</lang></user></status>\n",
					created, id, SecurityElement.Escape(text), userId, SecurityElement.Escape(token.ScreenName)), Encoding.UTF8);
		}
	}
}
