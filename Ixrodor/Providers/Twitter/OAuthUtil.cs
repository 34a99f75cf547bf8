/*
 * Provides the OAuth building blocks: percent-encoding, timestamp and nonce values, form encoding
 * of parameter lists, the signature base string and the HMAC-SHA1 signature. GenerateSignature
 * chains the others. It form-encodes the parameters, wraps them into the base string with the
 * method and URL, then hashes that with a key made from both secrets.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

#endregion

namespace Ixrodor.Providers.Twitter {
    public static class OAuthUtil {
        #region UrlEncode

        /// <summary>
        /// Letters, digits and '-', '.', '_', '~' stay as they are. Every other ASCII char becomes
        /// '%' plus two uppercase hex digits, so ' ' becomes "%20" and '&amp;' becomes "%26".
        /// Non-ASCII chars go through Uri.EscapeDataString, with a surrogate pair escaped as one
        /// unit so its UTF-8 bytes come out whole. A null value throws at value.Length.
        /// </summary>
        public static string UrlEncode(string value) {
            var result = new StringBuilder();

            for (var i = 0; i < value.Length; i++) {
                var symbol = value[i];
                if (symbol == '-' || symbol == '.' || symbol == '_' || symbol == '~')
                    result.Append(symbol);
                else if ('a' <= symbol && symbol <= 'z' || 'A' <= symbol && symbol <= 'Z' || '0' <= symbol && symbol <= '9')
                    result.Append(symbol);
                else if (symbol < 128) {
                    // http://oauth.net/core/1.0a/#anchor13
                    result.Append('%');
                    result.Append(((int)symbol).ToString("X2"));
                }
                else if (char.IsHighSurrogate(symbol) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                    result.Append(Uri.EscapeDataString(value.Substring(i++, 2)));
                else
                    result.Append(Uri.EscapeDataString(symbol.ToString()));
            }

            return result.ToString();
        }

        #endregion

        #region GenerateTimeStamp

        public static string GenerateTimeStamp() {
            // Seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional seconds
            // to a whole number.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        #endregion

        #region GenerateNonce

        public static string GenerateNonce(Random rng) {
            var buffer = new byte[4];
            using (var generator = RandomNumberGenerator.Create())
                generator.GetBytes(buffer);
            // The remainder lies in 0..9876598, so the returned nonce is a decimal number from
            // 123400 to 9999998.
            var offset = BitConverter.ToUInt32(buffer, 0) % (uint)(9999999 - 123400);
            return (123400 + offset).ToString();
        }

        #endregion

        #region GetUrlEncodedString

        /// <summary>
        /// Keys are written as given and only values are encoded, in enumeration order with no
        /// sorting here. The trailing '&amp;' is cut, and an empty list yields an empty string.
        /// </summary>
        public static string GetUrlEncodedString(IEnumerable<KeyValuePair<string, string>> parameters) {
            var result = new StringBuilder();
            foreach (var pair in parameters) {
                result.Append(pair.Key);
                result.Append('=');
                result.Append(UrlEncode(pair.Value));
                result.Append('&');
            }

            if (result.Length == 0)
                return string.Empty;

            result.Length -= 1;

            return result.ToString();
        }

        #endregion

        #region GetSignatureBaseString

        public static string GetSignatureBaseString(string method, string url, IEnumerable<KeyValuePair<string, string>> parameters) {
            var result = new StringBuilder();

            result.Append(method);          // http://oauth.net/core/1.0a/#anchor15
            result.Append('&');

            result.Append(UrlEncode(url));  // http://oauth.net/core/1.0a/#anchor16
            result.Append('&');

            // The parameter string is encoded a second time, so a value "a b" becomes "a%20b" and
            // then "a%2520b" in the base string.
            result.Append(UrlEncode(GetUrlEncodedString(parameters)));

            return result.ToString();
        }

        #endregion

        #region GenerateSignature

        public static string GenerateSignature(string consumerSecret, string tokenSecret, string httpMethod, string url, IEnumerable<KeyValuePair<string, string>> parameters) {
            // A null token secret becomes empty, so the key still ends in '&', as in "cs&" for
            // consumer secret "cs".
            if (string.IsNullOrEmpty(tokenSecret))
                tokenSecret = string.Empty;

            var baseString = GetSignatureBaseString(httpMethod, url, parameters);
            var key = string.Concat(UrlEncode(consumerSecret), '&', UrlEncode(tokenSecret));

            // ASCII suffices for both the key and the base string, because UrlEncode output holds
            // only ASCII characters.
            var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key));
            var buffer = Encoding.ASCII.GetBytes(baseString);
            var hash = hmac.ComputeHash(buffer);

            return Convert.ToBase64String(hash);
        }

        #endregion
    }
}
