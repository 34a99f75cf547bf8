/*
 * Describes one status object and its entities block, with each field name matching the JSON key
 * exactly. Members typed object keep whatever value was parsed, without fixing its type. Only
 * text, created_at, id_str, id, retweeted, user and entities carry concrete types.
 */
#region Using Directives

using System.Web.Script.Serialization;

#endregion

namespace Ixrodor.Providers.Twitter.Json {
    public class TwitterStatusInfo {
        public string text;
        public string created_at;
        public object truncated;
        public string id_str;
        public object favorited;
        public object source;
        public object in_reply_to_status_id_str;
        public object geo;
        public TwitterEntitiesInfo entities;
        public object contributors;
        public object retweet_count;
        public object in_reply_to_screen_name;
        public object in_reply_to_status_id;
        public object in_reply_to_user_id_str;
        public object place;
        public bool retweeted;
        public TwitterUserInfo user;
        public long id;
        public object coordinates;
        public object in_reply_to_user_id;
    }
    /// <summary>
    /// Holds the three entity arrays a status carries: links, hashtags and user mentions.
    /// </summary>
    public class TwitterEntitiesInfo {
        public TwitterUrlEntity[] urls;
        public TwitterHashtagEntity[] hashtags;
        public TwitterUserMentionEntity[] user_mentions;
    }
}
