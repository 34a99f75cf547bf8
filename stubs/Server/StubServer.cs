// Stand-in for the outside web servers the programs talk to (2ch-style boards, Shitaraba, the other board
// sites, the P2P lobby, the account server, version.txt, Twitter) and for the SSTP receiver. It answers on
// 127.0.0.1 as an HTTP proxy (requests carry absolute URIs and the code's hostnames stay as they are) and
// also takes plain requests by their Host header. It serves what the data folder holds, stores what is
// posted and has no canned answers.
//   mono Ixrodor.Stubs.exe --port 8080 --data DIR [--sstp 9801]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace Ixrodor.Stubs
{
	/// <summary>One HTTP request as it came in.</summary>
	class Request
	{
		public string Method, Host, Path, Query;
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public byte[] Body = new byte[0];
		public IPEndPoint Remote;
		public Stream Stream;

		public string Header(string name)
		{
			string v;
			return Headers.TryGetValue(name, out v) ? v : null;
		}

		/// <summary>Query and form fields together, percent-decoded with the site's encoding.</summary>
		public NameValueCollection Form(Encoding enc)
		{
			var form = HttpUtility.ParseQueryString(Query.TrimStart('?'), enc);
			form.Add(HttpUtility.ParseQueryString(enc.GetString(Body), enc));
			return form;
		}

		public void Send(int status, string contentType, byte[] body, params string[] headers)
		{
			var head = new StringBuilder();
			head.AppendFormat("HTTP/1.1 {0} {1}\r\nDate: {2:r}\r\nConnection: close\r\n", status, StubServer.Reason(status), DateTime.UtcNow);
			if (contentType != null)
				head.AppendFormat("Content-Type: {0}\r\n", contentType);
			head.AppendFormat("Content-Length: {0}\r\n", body.Length);
			foreach (var h in headers)
				head.Append(h).Append("\r\n");
			var bytes = Encoding.ASCII.GetBytes(head.Append("\r\n").ToString());
			Stream.Write(bytes, 0, bytes.Length);
			if (Method != "HEAD")
				Stream.Write(body, 0, body.Length);
		}

		public void Send(int status, string contentType, string body, Encoding enc)
		{
			Send(status, contentType, enc.GetBytes(body));
		}
	}

	static partial class StubServer
	{
		public static string Data;
		public static readonly object FileLock = new object();
		public static readonly Encoding ShiftJis = Encoding.GetEncoding("Shift_JIS");
		public static readonly Encoding EucJp = Encoding.GetEncoding("euc-jp");

		static void Main(string[] args)
		{
			int port = 8080, sstp = 0;
			Data = Directory.GetCurrentDirectory();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
				case "--port": port = int.Parse(args[i + 1]); break;
				case "--data": Data = Path.GetFullPath(args[i + 1]); break;
				case "--sstp": sstp = int.Parse(args[i + 1]); break;
				default: Console.Error.WriteLine("usage: Ixrodor.Stubs.exe --port 8080 --data DIR [--sstp 9801]"); return;
				}
			}
			Twitter.Load();
			if (sstp > 0)
				Listen(sstp, Sstp);
			Console.WriteLine("stand-in server on 127.0.0.1:{0}, data {1}{2}", port, Data, sstp > 0 ? ", SSTP on " + sstp : "");
			Listen(port, Serve).Join();
		}

		static Thread Listen(int port, Action<TcpClient> handler)
		{
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			var thread = new Thread(() =>
			{
				while (true)
				{
					var client = listener.AcceptTcpClient();
					new Thread(() => handler(client)) { IsBackground = true }.Start();
				}
			});
			thread.Start();
			return thread;
		}

		/// <summary>The SSTP receiver: appends each request to sstp.txt in the data folder, then says OK.</summary>
		static void Sstp(TcpClient client)
		{
			using (client)
			{
				var stream = client.GetStream();
				var text = ShiftJis.GetString(ReadHead(stream));
				lock (FileLock)
					File.AppendAllText(System.IO.Path.Combine(Data, "sstp.txt"), text, new UTF8Encoding(false));
				var ok = Encoding.ASCII.GetBytes("SSTP/1.4 200 OK\r\n\r\n");
				stream.Write(ok, 0, ok.Length);
			}
		}

		/// <summary>Reads up to and including the blank line that ends the head.</summary>
		static byte[] ReadHead(Stream stream)
		{
			var head = new List<byte>();
			for (int b; (b = stream.ReadByte()) >= 0; )
			{
				head.Add((byte)b);
				int n = head.Count;
				if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
					break;
			}
			return head.ToArray();
		}

		static void Serve(TcpClient client)
		{
			var req = new Request { Remote = (IPEndPoint)client.Client.RemoteEndPoint, Stream = client.GetStream() };
			try
			{
				var lines = Encoding.ASCII.GetString(ReadHead(req.Stream)).Split(new[] { "\r\n" }, StringSplitOptions.None);
				var first = lines[0].Split(' ');
				if (first.Length < 3)
					return;
				foreach (var line in lines.Skip(1).Where(l => l.Contains(':')))
					req.Headers[line.Substring(0, line.IndexOf(':')).Trim()] = line.Substring(line.IndexOf(':') + 1).Trim();
				req.Method = first[0];
				var target = first[1];
				if (target.StartsWith("http://"))
				{
					var uri = new Uri(target);
					req.Host = uri.Host;
					target = uri.PathAndQuery;
				}
				else
				{
					req.Host = (req.Header("Host") ?? "localhost").Split(':')[0];
				}
				req.Host = req.Host.ToLowerInvariant();
				int q = target.IndexOf('?');
				req.Path = q < 0 ? target : target.Substring(0, q);
				req.Query = q < 0 ? "" : target.Substring(q);
				if (req.Header("Expect") == "100-continue")
					req.Stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
				int length = int.Parse(req.Header("Content-Length") ?? "0");
				req.Body = new byte[length];
				for (int read = 0, n; read < length && (n = req.Stream.Read(req.Body, read, length - read)) > 0; )
					read += n;
				Console.WriteLine("{0} http://{1}{2}{3}", req.Method, req.Host, req.Path, req.Query);
				Dispatch(req);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				try { req.Send(500, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); } catch { }
			}
			finally
			{
				client.Close();
			}
		}

		static void Dispatch(Request req)
		{
			var path = req.Path;
			if (req.Method == "CONNECT")
				req.Send(501, "text/plain", Encoding.ASCII.GetBytes("HTTPS is not served here"));
			else if (path.EndsWith("/auth.php"))
				req.Send(403, "text/plain", new byte[0]);	// the account server always refuses
			else if (path.EndsWith("/p2p.php"))
				Lobby(req);
			else if (req.Host == "twitter.com" || req.Host.EndsWith(".twitter.com"))
				Twitter.Serve(req);
			else if (path.StartsWith("/bbs/rawmode.cgi/"))
				Boards.RawMode(req);
			else if (path.StartsWith("/bbs/write.cgi"))
				Boards.Post(req, EucJp, req.Form(EucJp), "DIR", "BBS", "KEY", "NAME", "MAIL");
			else if (path.EndsWith("/test/bbs.cgi"))
				Boards.Post(req, ShiftJis, req.Form(ShiftJis), null, "bbs", "key", "FROM", "mail");
			else if (path.Contains("/test/read.cgi/"))
				Boards.ReadCgi(req);
			else if (path.StartsWith("/test/r.so/"))
			{
				// bg20's r.so/{host}/{board}/{key}/ reads the same dat as {host}/{board}/dat/{key}.dat
				var seg = path.Substring("/test/r.so/".Length).Trim('/').Split('/');
				req.Host = seg[0];
				req.Path = string.Format("/{0}/dat/{1}.dat", seg[1], seg[2]);
				ServeFile(req);
			}
			else
				ServeFile(req);
		}

		/// <summary>Maps a host and path under the data folder; null for a path that climbs out.</summary>
		public static string LocalPath(string host, string path)
		{
			path = Uri.UnescapeDataString(path);
			if (path.EndsWith("/"))
				path += "index.html";
			if (host.Contains("..") || host.Contains("/") || path.Split('/').Any(s => s == ".."))
				return null;
			return System.IO.Path.Combine(Data, host) + path.Replace('/', System.IO.Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// A file of the data folder as it is, with ETag / If-None-Match, Last-Modified / If-Modified-Since,
		/// "Range: bytes=N-" (206 with the rest, 416 from the end on) and gzip when the caller accepts it.
		/// </summary>
		static void ServeFile(Request req)
		{
			var file = LocalPath(req.Host, req.Path);
			byte[] data;
			DateTime modified;
			lock (FileLock)
			{
				if (file == null || !File.Exists(file))
				{
					req.Send(404, "text/plain", Encoding.ASCII.GetBytes("Not Found"));
					return;
				}
				data = File.ReadAllBytes(file);
				modified = File.GetLastWriteTimeUtc(file);
			}
			// If-Modified-Since is held against the whole-precision time, so a change within the second of
			// the last reply is never taken for no change.
			var etag = string.Format("\"{0:x}-{1:x}\"", data.Length, modified.Ticks);
			var validators = new[] { "ETag: " + etag, "Last-Modified: " + modified.ToString("r"), "Accept-Ranges: bytes" };
			var type = ContentType(file);
			var inm = req.Header("If-None-Match");
			DateTime since;
			if (inm != null ? inm.Split(',').Select(t => t.Trim().Replace("W/", "")).Contains(etag)
				: DateTime.TryParse(req.Header("If-Modified-Since") ?? "", CultureInfo.InvariantCulture,
					DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out since) && modified <= since)
			{
				req.Send(304, null, new byte[0], validators);
				return;
			}
			int status = 200;
			var headers = validators.ToList();
			var range = req.Header("Range");
			if (range != null && range.StartsWith("bytes=") && range.EndsWith("-") && !range.Contains(","))
			{
				var start = long.Parse(range.Substring(6, range.Length - 7));
				if (start >= data.Length)
				{
					req.Send(416, null, new byte[0], "Content-Range: bytes */" + data.Length);
					return;
				}
				headers.Add(string.Format("Content-Range: bytes {0}-{1}/{2}", start, data.Length - 1, data.Length));
				data = data.Skip((int)start).ToArray();
				status = 206;
			}
			if ((req.Header("Accept-Encoding") ?? "").Contains("gzip"))
			{
				var ms = new MemoryStream();
				using (var gz = new GZipStream(ms, CompressionMode.Compress))
					gz.Write(data, 0, data.Length);
				data = ms.ToArray();
				headers.Add("Content-Encoding: gzip");
			}
			req.Send(status, type, data, headers.ToArray());
		}

		static readonly Dictionary<string, string> types = new Dictionary<string, string> {
			{ ".html", "text/html" }, { ".htm", "text/html" }, { ".xml", "text/xml" }, { ".json", "application/json" },
			{ ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" } };

		static string ContentType(string file)
		{
			string type;
			return types.TryGetValue(System.IO.Path.GetExtension(file).ToLowerInvariant(), out type) ? type : "text/plain";
		}

		static readonly Dictionary<int, string> reasons = new Dictionary<int, string> {
			{ 200, "OK" }, { 206, "Partial Content" }, { 304, "Not Modified" }, { 400, "Bad Request" }, { 401, "Unauthorized" }, { 403, "Forbidden" },
			{ 404, "Not Found" }, { 406, "Not Acceptable" }, { 416, "Requested Range Not Satisfiable" }, { 501, "Not Implemented" } };

		public static string Reason(int status)
		{
			string reason;
			return reasons.TryGetValue(status, out reason) ? reason : "Internal Server Error";
		}
	}
}
