/*
 * Holds one hashtag entity from status JSON: its text and indices.
 */
#region Using Directives

using System.Web.Script.Serialization;

#endregion

namespace Ixrodor.Providers.Twitter.Json {
    public class TwitterHashtagEntity {
        public string text;
        public int[] indices;
    }
}
