/*
 * Holds a process-wide login session for a remote read and post service, plus the flags that say
 * whether it is used. UpdateSessionId calls AcquireSessionId, which posts ID and PW as an ASCII
 * form, reads the first reply chunk and expects a SESSION-ID= line. Both static session fields are
 * replaced together, so a failed login clears them and Authorized turns false.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Ixrodor.Providers
{
	public static class MoritapoUtil
	{
		public static bool UseToRead = false;
		public static bool UseToPost = false;
		private static string currentSessionId = null;
		private static string currentUserAgent = null;

		public static bool Authorized { get { return DefaultSessionId != null && DefaultUserAgent != null; } }
		public static bool AuthorizedForReading { get { return Authorized && UseToRead; } }
		public static bool AuthorizedForPosting { get { return Authorized && UseToPost; } }
		public static string DefaultSessionId { get { return currentSessionId; } }
		public static string DefaultUserAgent { get { return currentUserAgent; } }

		public static void UpdateSessionId(string id, string password)
		{
			currentSessionId = AcquireSessionId(id, password, out currentUserAgent);
		}

		public static string AcquireSessionId(string id, string password, out string userAgent)
		{
			// Write post-body
			var postform = new FormDataBuilder(Encoding.ASCII);
			postform.Append("ID", id);
			postform.Append("PW", password);

			var request = (HttpWebRequest)WebRequest.Create("https://2chv.tora3.net/futen.cgi");
			request.Method = "POST";
			request.UserAgent = "User-Agent: DOLIB/1.00";
			var x2chua = "Nicort/" + Ixrodor.Utility.ProgramVersion;
			request.Headers["X-2ch-UA"] = x2chua;
			var requestStream = request.GetRequestStream();
			postform.WriteTo(requestStream);
			requestStream.Flush();

			// A failing GetResponse throws to the caller; only errors while reading the reply are
			// logged and turned into a null result.
			var response = request.GetResponse();
			
			try
			{
				var stream = response.GetResponseStream();
				
				byte[] buffer = new byte[2048];
				int count = stream.Read(buffer, 0, buffer.Length);
				var line = Encoding.ASCII.GetString(buffer, 0, count)
					.TrimEnd('\r', '\n');
				if (!line.StartsWith("SESSION-ID="))
					throw new ApplicationException(line);
				// After the prefix the value is URL-decoded; the part before the first colon is
				// the agent name, or ERROR for a rejected login, which returns null without
				// logging.
				line = HttpUtility.UrlDecode(line.Substring("SESSION-ID=".Length));

				int colonPos = line.IndexOf(':');
				if (colonPos < 0)
					throw new ApplicationException(line);

				var resUagent = line.Substring(0, colonPos);
				if (resUagent == "ERROR")
				{
					userAgent = null;
					return null;
				}

				Console.WriteLine("2ch UserAgent: {0}", resUagent);
				// The user agent joins the server's agent with the X-2ch-UA value: agent A gives
				// "A (X)", where X is that header value.
				userAgent = resUagent + " (" + x2chua + ")";
				// The session ID returned is the whole decoded value, with the agent prefix and
				// colon included.
				return line;
			}
			catch (Exception ex)
			{
				Console.WriteLine("2CHV: {0}", ex.ToString());
				userAgent = null;
				return null;
			}
			finally
			{
				response.Close();
			}
		}
	}
}
