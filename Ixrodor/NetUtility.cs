using System;
using System.IO;
using System.Net;
using Ixrodor.Providers;

namespace Ixrodor
{
	public delegate void Lambda();

	/// <summary>
	/// Network helpers of the providers and the viewer.
	/// </summary>
	public static partial class NetUtility
	{
		internal static readonly System.Text.RegularExpressions.Regex urlPattern = new System.Text.RegularExpressions.Regex(@"h?ttps?://[-_.!~*'()a-zA-Z0-9;/?:@&=+$,%#]+");

		/// <summary>
		/// The URLs written in text; one written without its leading h ("ttp://") gets it back.
		/// </summary>
		public static string[] FindUrl(string text)
		{
			var urls = new System.Collections.Generic.List<string>();
			foreach (System.Text.RegularExpressions.Match m in urlPattern.Matches(text))
				urls.Add(SupplyUrlScheme(m.Value));
			return urls.ToArray();
		}

		/// <summary>
		/// The URLs written in text, as matches (with their place in it), leading h or not.
		/// </summary>
		public static System.Text.RegularExpressions.MatchCollection MatchUrl(string text)
		{
			return urlPattern.Matches(text);
		}

		/// <summary>
		/// A URL written without its leading h ("ttp://") gets it back.
		/// </summary>
		public static string SupplyUrlScheme(string url)
		{
			return url.StartsWith("h") ? url : "h" + url;
		}

		/// <summary>
		/// Starts a GET of url and calls handler once with the whole body, or with null contents
		/// and the error; returns null when the request could not be made.
		/// </summary>
		public static IAsyncResult QueryUrl<T>(string url, HttpWebContentsHandler<T> handler, T state)
		{
			HttpWebRequest request;
			try
			{
				request = (HttpWebRequest)WebRequest.Create(url);
			}
			catch (Exception ex)
			{
				Console.WriteLine("QueryUrl: {0}", ex.Message);
				return null;
			}
			request.Timeout = 10 * 1000;
			request.ReadWriteTimeout = 3000;
			return request.BeginGetResponse(ar =>
			{
				HttpWebResponse response = null;
				byte[] contents = null;
				Exception error = null;
				try
				{
					response = (HttpWebResponse)request.EndGetResponse(ar);
					using (var stream = response.GetResponseStream())
					using (var ms = new MemoryStream())
					{
						stream.CopyTo(ms);
						contents = ms.ToArray();
					}
				}
				catch (Exception ex)
				{
					error = ex;
				}
				finally
				{
					if (response != null)
						response.Close();
				}
				handler(response, contents, error, state);
			}, null);
		}
	}
}
