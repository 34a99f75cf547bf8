using System;
using System.IO;
using System.Net;
using System.Text;

namespace Ixrodor
{
	/// <summary>
	/// The lobby and the stream helpers of the P2P network.
	/// </summary>
	public static partial class NetUtility
	{
		/// <summary>
		/// Asks the lobby's cginame with args (joined with "&amp;" as given, so callers URL-encode
		/// them) in the query, or with post in the body of a form POST. Returns the text inside
		/// &lt;nicort:response&gt; when the answer holds it, else the whole answer; null on any
		/// failure.
		/// </summary>
		public static string QueryOfficialServer(string cginame, bool post, params string[] args)
		{
			try
			{
				string query = string.Join("&", args);
				string url = Utility.LobbyUri + cginame;
				string r;
				if (post)
				{
					using (var client = new WebClient())
					{
						client.Encoding = Encoding.UTF8;
						client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
						r = client.UploadString(url, query);
					}
				}
				else
				{
					string mime;
					byte[] data = Utility.QueryUrl(url + (args.Length == 0 ? "" : "?" + query), out mime);
					if (data == null)
						return null;
					r = Encoding.UTF8.GetString(data);
				}

				string tag = "<nicort:response>";
				int j = r.IndexOf(tag);

				// When the response is wrapped in nicort:response tags only the inner text is
				// kept; a missing closing tag makes Substring throw, which returns null.
				if (j >= 0)
				{
					j += tag.Length;
					int k = r.IndexOf("</nicort:response>", j);
					r = r.Substring(j, k - j);
				}

				return r;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Asks the lobby for the caller's public address; null when the lobby is unreachable.
		/// </summary>
		public static IPAddress GetGlobalAddress()
		{
			return Utility.GetGlobalAddress();
		}

		public static string Serialize(IPEndPoint endpoint)
		{
			return Utility.Serialize(endpoint);
		}

		public static IPEndPoint GetEndPoint(string ep, bool querydns)
		{
			return Utility.GetEndPoint(ep, querydns);
		}

		public static void WriteIntAsNetworkOrder(this Stream stream, int value)
		{
			stream.WriteInt(value);
		}

		/// <summary>
		/// Reads a big-endian int; -1 when the stream ends first.
		/// </summary>
		public static int ReadIntAsNetworkOrder(this Stream stream)
		{
			byte[] b = stream.ReadBytes(4);
			if (b == null)
				return -1;
			return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(b, 0));
		}
	}
}
