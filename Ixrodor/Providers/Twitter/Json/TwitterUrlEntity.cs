/*
 * Deserialized tweet URL entity: shown link, expanded link and its text span.
 */
namespace Ixrodor.Providers.Twitter.Json
{
    public class TwitterUrlEntity
    {
        public string url;
        public string display_url;
        public int[] indices;
        public string expanded_url;
    }
}
