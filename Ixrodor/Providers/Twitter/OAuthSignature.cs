/*
 * Pairs a set of OAuth parameters with the signature computed over them, the HTTP method and the
 * URL, and renders the result as a signed query string or a full URL. Instances come only from the
 * two Sign factories, because the constructor is private. The signature therefore reflects the
 * parameters as they stood when Sign was called.
 */
#region Using Directives

using System.Linq;

#endregion

namespace Ixrodor.Providers.Twitter {
    #region OAuthSignature

    public sealed class OAuthSignature {
        private readonly OAuthParameters source;
        private readonly string url;
        private readonly string method;
        private string signature;

        private OAuthSignature(OAuthParameters source, string url, string method, string signature) {
            this.source = source;
            this.url = url;
            this.method = method;
            this.signature = signature;
        }

        #region Sign

        /// <summary>
        /// Signs with a null token secret, unlike the overload below, which passes the access token
        /// secret.
        /// </summary>
        public static OAuthSignature Sign(OAuthParameters source, string consumerSecret, string httpMethod, string url) {
            var signature = source.GetSignature(consumerSecret, null, httpMethod, url);
            return new OAuthSignature(source, url, httpMethod, signature);
        }
        public static OAuthSignature Sign(OAuthParameters source, string consumerSecret, string accessTokenSecret, string httpMethod, string url) {
            var signature = source.GetSignature(consumerSecret, accessTokenSecret, httpMethod, url);
            return new OAuthSignature(source, url, httpMethod, signature);
        }

        #endregion

        #region Properties

        public OAuthParameters Source {
            get { return source; }
        }
        public string Url {
            get { return url; }
        }
        public string Method {
            get { return method; }
        }

        #endregion

        #region ToString

        /// <summary>
        /// Joins the URL and the query with '?', so url should not already carry a query of its
        /// own.
        /// </summary>
        public string ToRequestableUrl() {
            return string.Concat(url, "?", ToQueryString());
        }
        /// <summary>
        /// The signature goes last and is URL-encoded, because Base64 text can hold '+', '/' and
        /// '='. With no other parameters the result is just "oauth_signature=..." with no leading
        /// '&amp;'.
        /// </summary>
        public string ToQueryString() {
            var q = source.ToUrlEncodedString();
            if (!string.IsNullOrEmpty(q)) q += '&';
            q += "oauth_signature=" + OAuthUtil.UrlEncode(signature);

            return q;
        }

        #endregion
    }

    #endregion
}
