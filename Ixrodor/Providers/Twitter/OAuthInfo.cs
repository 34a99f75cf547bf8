/*
 * Turns form-encoded token responses from the OAuth flow into small value structs, and also
 * declares the user-mention entity read from status JSON. Both factories parse the text with
 * HttpUtility.ParseQueryString and copy named keys. A key that is absent from the text leaves its
 * field null.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Web;

#endregion

namespace Ixrodor.Providers.Twitter {
    public struct OAuthRequestInfo {
        public string RequestUrl;
        public string RequestToken;
        public string RequestTokenSecret;

        /// <summary>
        /// The whole response text becomes the query of RequestUrl: authorizeUrl "X" with text
        /// "oauth_token=a&amp;oauth_token_secret=b" gives
        /// "X?oauth_token=a&amp;oauth_token_secret=b", while the token fields get "a" and "b".
        /// </summary>
        public static OAuthRequestInfo FromUrlEncodedString(string encodedText, string authorizeUrl) {
            var qvc = HttpUtility.ParseQueryString(encodedText);

            return new OAuthRequestInfo {
                RequestUrl = authorizeUrl + '?' + encodedText,
                RequestToken = qvc["oauth_token"],
                RequestTokenSecret = qvc["oauth_token_secret"],
            };
        }
    }
    public struct OAuthAccessInfo {
        public string UserId;
        public string ScreenName;
        public string AccessToken;
        public string AccessTokenSecret;

        /// <summary>
        /// Unlike the request info, this also reads user_id and screen_name; AccessToken and
        /// AccessTokenSecret are the values TwitterClient signs its calls with.
        /// </summary>
        public static OAuthAccessInfo FromUrlEncodedString(string encodedText) {
            var qvc = HttpUtility.ParseQueryString(encodedText);

            return new OAuthAccessInfo {
                UserId = qvc["user_id"],
                ScreenName = qvc["screen_name"],
                AccessToken = qvc["oauth_token"],
                AccessTokenSecret = qvc["oauth_token_secret"],
            };
        }
    }
}

namespace Ixrodor.Providers.Twitter.Json {
    public class TwitterUserMentionEntity {
        public string screen_name;
        public int[] indices;
        public string id_str;
        public string name;
        public long id;
    }
}
