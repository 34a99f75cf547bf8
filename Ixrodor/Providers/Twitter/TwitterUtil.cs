/*
 * Creates an OAuth consumer for Twitter's oauth endpoints from the given key and secret.
 */
using System;
using System.Web;

namespace Ixrodor.Providers.Twitter
{
	public static class TwitterUtil
	{
		public static OAuthConsumer CreateConsumer(String consumerKey, String consumerSecret)
		{
			return new OAuthConsumer("http://twitter.com/oauth", consumerKey, consumerSecret);
		}
	}
}
