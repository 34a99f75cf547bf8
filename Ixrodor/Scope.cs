namespace Ixrodor
{
    using System;

    /// <summary>
    /// A scope is a place in which a message is stored. Some people call it a thread, a channel,
    /// messages stored in a scope are ordered so that one comes before or after another.
    /// </summary>
    public static class Scope
    {
        /// <summary>
        /// Convert a scope string into a Uri object.
        /// </summary>
        /// <param name="scope">The scope string</param>
        /// <returns>The Uri object</returns>
        public static System.Uri ToUri(string scope)
        {
            if (scope == null)
            {
                return null;
            }
            // Exactly one slash is required, so "board/thread" is the only accepted shape; "a",
            // "a/b/c" and "" are all rejected.
            var term = scope.Split('/');
            if (term.Length != 2)
            {
                throw new FormatException();
            }
            return new System.Uri("2ch://*.2ch.net/" + term[0] + "/dat/" + term[1]);
        }

        /// <summary>
        /// Convert a Uri object into a scope string.
        /// </summary>
        /// <param name="uri">The Uri object</param>
        /// <returns>The scope string</returns>
        public static string ToScope(this System.Uri uri)
        {
            if (uri == null)
            {
                return null;
            }
            // AbsolutePath starts with a slash, so "/board/dat/123" splits into "", "board",
            // "dat", "123".
            var term = uri.AbsolutePath.Split('/');
            if (term.Length != 4)
            {
                throw new FormatException();
            }
            // The first piece must be empty, which holds only when the path begins with a slash.
            if (term[0].Length > 0)
            {
                throw new FormatException();
            }
            if (term[2] != "dat")
            {
                throw new FormatException();
            }
            // The "dat" segment is dropped, so ToScope reverses ToUri: "board/123" round-trips.
            return term[1] + "/" + term[3];
        }
    }
}
