using System;
using System.Net;

namespace Ixrodor.Providers
{
	/// <summary>
	/// What a user's posts share from one post to the next.
	/// </summary>
	public class PostingContext
	{
	}

	/// <summary>
	/// A web board's posting state: its cookies, and the wait between posts the board asked for,
	/// in seconds (0 when none is known).
	/// </summary>
	public class HttpPostingContext : PostingContext
	{
		public HttpPostingContext()
		{
			Reset();
		}

		public CookieContainer Cookies { get; private set; }
		public int MinimumInterval { get; set; }

		public void Reset()
		{
			Cookies = new CookieContainer();
			MinimumInterval = 0;
		}
	}

	/// <summary>
	/// One comment to post to one thread; it may be posted again when the board asks to confirm.
	/// </summary>
	public abstract class PostingSession
	{
		public abstract ArticleDesc ArticleDesc { get; }
		public abstract string Author { get; }
		public abstract string Trip { get; }
		public abstract string Mail { get; }
		public abstract string[] Body { get; }

		protected abstract string PostMessageImpl(PostingContext context, TimeSpan timeout, IWebProxy proxy);

		/// <summary>
		/// Returns the board's answer page, or null when it could not be reached.
		/// </summary>
		public string PostMessage(PostingContext context, TimeSpan timeout, IWebProxy proxy)
		{
			try
			{
				return PostMessageImpl(context, timeout, proxy);
			}
			catch (WebException ex)
			{
				Console.WriteLine(ex);
				return null;
			}
		}
	}
}
