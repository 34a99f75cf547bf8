/*
 * Builds and sends the signed requests of the OAuth 1.0 token handshake. OAuthParameters gathers
 * protocol parameters in a dictionary whose keys stay sorted and match case-insensitively. Its
 * factory methods build on one another, each adding one parameter to the defaults. OAuthConsumer
 * derives the request-token, access-token and authorize URLs from one base. It signs a parameter
 * set with OAuthSignature, sends it through RequestForResponse and parses the url-encoded reply.
 * The order is GetRequestToken first, then GetAccessToken with the returned request info and the
 * verifier obtained at the authorize URL.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Ixrodor.Providers.Twitter
{
    public class OAuthParameters
    {
        /// <summary>
        /// Shared by every instance and every thread; System.Random isn't thread-safe, so nonce
        /// generation locks on it.
        /// </summary>
        private static readonly Random rng = new Random();
        /// <summary>
        /// Setting a key again replaces its value rather than adding a second entry, so a later
        /// factory step can overwrite an earlier one.
        /// </summary>
        protected readonly SortedDictionary<String, String> dict = new SortedDictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Reachable only through CreateDefault, so every factory method starts from an empty set.
        /// </summary>
        private OAuthParameters()
        {
        }

        /// <summary>
        /// Holds just oauth_token, without version, signature method, timestamp, nonce or consumer
        /// key.
        /// </summary>
        public OAuthParameters(String accessToken)
        {
            this.dict["oauth_token"] = accessToken;
        }

        /// <summary>
        /// Copies the entries into a new dictionary, so later changes to either instance don't
        /// affect the other.
        /// </summary>
        protected OAuthParameters(OAuthParameters original)
        {
            this.dict = new SortedDictionary<string, string>(original.dict);
        }

        /// <summary>
        /// Base of all factory methods; each call produces a new timestamp and a new nonce.
        /// </summary>
        private static OAuthParameters CreateDefault()
        {
            var param = new OAuthParameters();
            param.dict["oauth_version"] = "1.0";
            param.dict["oauth_signature_method"] = "HMAC-SHA1";
            param.dict["oauth_timestamp"] = OAuthUtil.GenerateTimeStamp();
            lock (rng)
                param.dict["oauth_nonce"] = OAuthUtil.GenerateNonce(rng);
            return param;
        }

        /// <summary>
        /// Request-token step: the defaults plus the consumer key, with no token yet.
        /// </summary>
        public static OAuthParameters CreateForRequestToken(String consumerKey)
        {
            var param = CreateDefault();
            param.dict["oauth_consumer_key"] = consumerKey;
            return param;
        }

        /// <summary>
        /// Adds oauth_token on top of the request-token set.
        /// </summary>
        public static OAuthParameters Create(String consumerKey, String accessToken)
        {
            var param = CreateForRequestToken(consumerKey);
            param.dict["oauth_token"] = accessToken;
            return param;
        }

        /// <summary>
        /// Access-token step: adds the PIN as oauth_verifier to the token set.
        /// </summary>
        public static OAuthParameters CreateForAccessToken(String consumerKey, String accessToken, String pin)
        {
            var param = Create(consumerKey, accessToken);
            param.dict["oauth_verifier"] = pin;
            return param;
        }

        /// <summary>
        /// Reading a name that was never set throws KeyNotFoundException, as the dictionary indexer
        /// does.
        /// </summary>
        public String this[String name]
        {
            get { return this.dict[name]; }
            set { this.dict[name] = value; }
        }

        public String ToUrlEncodedString() { return OAuthUtil.GetUrlEncodedString(this.dict); }
        public String ToSignatureBaseString(String method, String url) { return OAuthUtil.GetSignatureBaseString(method, url, this.dict); }
        public String GetSignature(String consumerSecret, String accessTokenSecret, String httpMethod, String url)
        { return OAuthUtil.GenerateSignature(consumerSecret, accessTokenSecret, httpMethod, url, this.dict); }
    }

    public class OAuthConsumer
    {
        private readonly String requestTokenUrl;
        private readonly String accessTokenUrl;
        private readonly String authorizeUrl;
        private readonly String consumerKey;
        private readonly String consumerSecret;

        /// <summary>
        /// Trailing slashes are trimmed first, so a base with or without a final '/' gives the same
        /// endpoints; a base ending in /oauth/ yields /oauth/request_token.
        /// </summary>
        public OAuthConsumer(String baseUrl, String consumerKey, String consumerSecret)
        {
            baseUrl = baseUrl.TrimEnd('/');
            this.requestTokenUrl = baseUrl + "/request_token";
            this.accessTokenUrl = baseUrl + "/access_token";
            this.authorizeUrl = baseUrl + "/authorize";
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
        }

        public String ConsumerKey { get { return this.consumerKey; } }
        public String ConsumerSecret { get { return this.consumerSecret; } }

        /// <summary>
        /// First handshake step: signs a GET to the request-token URL with the consumer secret
        /// alone, since no token secret exists yet. The reply is wrapped together with the
        /// authorize URL.
        /// </summary>
        public OAuthRequestInfo GetRequestToken()
        {
            var parameters = OAuthParameters.CreateForRequestToken(this.consumerKey);
            var signature = OAuthSignature.Sign(parameters, this.consumerSecret, "GET", this.requestTokenUrl);
            var r = RequestForString(parameters, signature);
            return OAuthRequestInfo.FromUrlEncodedString(r, this.authorizeUrl);
        }

        /// <summary>
        /// Second step: sends the request token and PIN, signing with both the consumer secret and
        /// the request-token secret from the first step.
        /// </summary>
        public OAuthAccessInfo GetAccessToken(OAuthRequestInfo requestInfo, String pin)
        {
            var parameters = OAuthParameters.CreateForAccessToken(this.consumerKey, requestInfo.RequestToken, pin);
            var signature = OAuthSignature.Sign(parameters, this.consumerSecret, requestInfo.RequestTokenSecret, "GET", this.accessTokenUrl);
            var r = RequestForString(parameters, signature);
            return OAuthAccessInfo.FromUrlEncodedString(r);
        }

        /// <summary>
        /// Picks the transport by the HTTP method recorded in the signature: GET puts everything in
        /// the URL and POST sends the query string as a form body. HTTP error statuses surface as
        /// WebException from GetResponse.
        /// </summary>
        public static HttpWebResponse RequestForResponse(OAuthParameters parameters, OAuthSignature signature)
        {
            switch (signature.Method)
            {
                case "GET":
                    {
                        var url = new Uri(signature.ToRequestableUrl());
                        var r = WebRequest.CreateDefault(url);
                        return (HttpWebResponse)r.GetResponse();
                    }

                case "POST":
                    {
                        var content = Encoding.ASCII.GetBytes(signature.ToQueryString());
                        var r = (HttpWebRequest)WebRequest.CreateDefault(new Uri(signature.Url));
                        // Without this, the client sends Expect: 100-continue and waits for the
                        // server before writing the body.
                        r.ServicePoint.Expect100Continue = false;
                        r.Method = "POST";
                        r.ContentType = "application/x-www-form-urlencoded";
                        // The length must be set before the request stream is opened.
                        r.ContentLength = content.Length;
                        // Ten seconds, in milliseconds.
                        r.Timeout = 10000;
                        r.Expect = String.Empty;
                        var s = r.GetRequestStream();
                        Utility.WriteBytes(s, content);
                        s.Flush();
                        s.Close();
                        return (HttpWebResponse)r.GetResponse();
                    }
            }
            // Reached for any method other than GET or POST.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Reads the whole body as UTF-8; the finally block closes the response even if reading
        /// throws.
        /// </summary>
        public static String RequestForString(OAuthParameters parameters, OAuthSignature signature)
        {
            var res = RequestForResponse(parameters, signature);
            try
            {
                using (var s = res.GetResponseStream())
                using (var sr = new System.IO.StreamReader(s, Encoding.UTF8))
                    return sr.ReadToEnd();
            }
            finally
            {
                res.Close();
            }
        }
    }
}
