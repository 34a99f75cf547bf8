/*
 * Twitter settings: Track starts as a hashtag, Follow and Locations start empty, and Languages
 * starts null. AccessInfo has no storage of its own and goes straight through to TwitterService.
 */
using System;
using Ixrodor.Providers.Twitter;

namespace Ixrodor.Frontend.Configuration.Settings
{
	public class Twitter
	{
		public Twitter()
		{
			Track = "#nicovideo";
			Follow = String.Empty;
			Locations = String.Empty;
		}

		public OAuthAccessInfo AccessInfo
		{
			// Both get and set act on TwitterService.AccessInfo, so every Twitter instance reads
			// and changes the same value.
			get { return TwitterService.AccessInfo; }
			set { TwitterService.AccessInfo = value; }
		}

		public string Track { get; set; }
		public string Follow { get; set; }
        public string Locations { get; set; }
        public string Languages { get; set; }
    }
}
