/*
 * Mirrors the user object a status refers to, with each field name copying its JSON key one to
 * one. @protected uses the verbatim prefix so that the C# keyword can serve as a field name. Only
 * verified, url, screen_name, created_at, id_str, description, lang, name and id have concrete
 * types. Every other field is object and keeps whatever value was parsed.
 */
#region Using Directives

using System.Web.Script.Serialization;

#endregion

namespace Ixrodor.Providers.Twitter.Json {
    public class TwitterUserInfo {
        public bool verified;
        public string url;
        public string screen_name;
        public string created_at;
        public object profile_link_color;
        public object show_all_inline_media;
        public object follow_request_sent;
        public object geo_enabled;
        public object profile_sidebar_border_color;
        public string id_str;
        public string description;
        public string lang;
        public object profile_use_background_image;
        public object following;
        public object profile_background_color;
        public object listed_count;
        public object notifications;
        public object profile_background_image_url;
        public object followers_count;
        public object statuses_count;
        public object friends_count;
        public object @protected;
        public object location;
        public object profile_text_color;
        public string name;
        public object contributors_enabled;
        public object favourites_count;
        public object profile_sidebar_fill_color;
        public object profile_image_url;
        public long id;
        public object is_translator;
        public object profile_background_tile;
        public object time_zone;
        public object utc_offset;
    }
}
