/*
 * Sends signed calls for one user to the home timeline, status update, and streaming filter and
 * sample endpoints. Each public method builds an OAuthParameters set holding the consumer key and
 * access token, then adds its own fields. A shared helper then optionally switches the URL to
 * HTTPS, signs with both secrets and hands the request to OAuthConsumer. Timeline and tweet calls
 * return the response body as a string. Stream calls return the open HttpWebResponse, which the
 * caller reads and disposes.
 */
#region Using Directives

using System;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

#endregion

namespace Ixrodor.Providers.Twitter {
    public class TwitterClient {
        private const string TIMELINE_URL = "http://twitter.com/statuses/home_timeline.xml";
        private const string UPDATE_URL = "http://twitter.com/statuses/update.xml";
        private const string STATUS_FILTER_URL = "http://stream.twitter.com/1/statuses/filter.json";
        private const string STATUS_SAMPLE_URL = "http://stream.twitter.com/1/statuses/sample.xml";

        /// <summary>
        /// Turning off Expect100Continue on these service points lets POST bodies go out without
        /// first waiting for a 100 Continue reply; the timeline URL is used only with GET and is
        /// not listed.
        /// </summary>
        static TwitterClient() {
            // ASP.NET runtime constrains Expect100Continue initial value = true :-(
            ServicePointManager.FindServicePoint(new Uri(UPDATE_URL)).Expect100Continue = false;
            ServicePointManager.FindServicePoint(new Uri(STATUS_FILTER_URL)).Expect100Continue = false;
            ServicePointManager.FindServicePoint(new Uri(STATUS_SAMPLE_URL)).Expect100Continue = false;
        }

        /// <summary>
        /// Static, so it switches the scheme for every client at once.
        /// </summary>
        public static bool UseHttpsProtocol;

        private readonly OAuthConsumer consumer;
        private readonly OAuthAccessInfo accessInfo;

        public TwitterClient(OAuthConsumer consumer, OAuthAccessInfo accessInfo) {
            this.consumer = consumer;
            this.accessInfo = accessInfo;
        }

        #region Timeline

        public string RetrieveTimeline(int count) {
            var p = OAuthParameters.Create(consumer.ConsumerKey, accessInfo.AccessToken);
            // Extra fields such as count must be set before Request, since the signature covers
            // only the parameters present when Sign runs.
            p["count"] = count.ToString();

            return Request(TIMELINE_URL, "GET", p);
        }

        #endregion

        #region TweetStatus

        public string TweetStatus(string status) {
            var p = OAuthParameters.Create(consumer.ConsumerKey, accessInfo.AccessToken);
            p["status"] = status;

            return Request(UPDATE_URL, "POST", p);
        }

        #endregion

        #region Stream

        public HttpWebResponse ListenFilteredStatus(string track, string follow, string location) {
            var p = OAuthParameters.Create(consumer.ConsumerKey, accessInfo.AccessToken);
            // Empty arguments are left out entirely rather than sent as empty values.
            if (!string.IsNullOrEmpty(track)) // comma seprated list of phrases which will be used to determine what Tweets will be delivered on the stream.
                p["track"] = track;
            if (!string.IsNullOrEmpty(follow)) // Specifies the users, by ID, to receive public tweets from.
                p["follow"] = follow;
            if (!string.IsNullOrEmpty(location)) // Specifies a set of bounding boxes to track.
                p["locations"] = location;

            // The response is returned open for streaming; the caller owns it and must dispose it.
            return RequestForResponse(STATUS_FILTER_URL, "POST", p);
        }

        public HttpWebResponse ListenSampledStatus() {
            var p = OAuthParameters.Create(consumer.ConsumerKey, accessInfo.AccessToken);

            return RequestForResponse(STATUS_SAMPLE_URL, "POST", p);
        }

        #endregion

        #region Common

        private string Request(string url, string method, OAuthParameters parameters) {
            // The rewrite must come before signing, because the URL is part of the signature base
            // string. The leading "http" is replaced by "https" and everything from "://" on is
            // kept.
            if (UseHttpsProtocol && url.StartsWith("http:"))
                url = "https" + url.Substring(4);

            var os = OAuthSignature.Sign(parameters, consumer.ConsumerSecret, accessInfo.AccessTokenSecret, method, url);

            // RequestForString gets the same parameters that were signed, so the sent fields match
            // the signature.
            return OAuthConsumer.RequestForString(parameters, os);
        }

        private HttpWebResponse RequestForResponse(string url, string method, OAuthParameters parameters) {
            if (UseHttpsProtocol && url.StartsWith("http:"))
                url = "https" + url.Substring(4);

            var os = OAuthSignature.Sign(parameters, consumer.ConsumerSecret, accessInfo.AccessTokenSecret, method, url);

            return OAuthConsumer.RequestForResponse(parameters, os);
        }

        #endregion
    }
}
