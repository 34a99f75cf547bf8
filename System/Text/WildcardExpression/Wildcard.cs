/*
 * Wildcard patterns are turned into .NET regular expressions and used through a Regex subclass.
 * The constructor rewrites the pattern token by token with the static evaluator, passes the result
 * to the base Regex, and keeps the original text for ToString. The static helpers mirror Regex's
 * static API, building a new Wildcard on every call.
 */
namespace System.Text.WildcardExpression
{
    using System.Text.RegularExpressions;
    
    public class Wildcard : Regex
    {
        private readonly string wcPattern;
        /// <summary>
        /// Tokens are tried left to right: star, question mark, a bracketed set containing no
        /// closing bracket, then any single character. An unclosed '[' therefore falls through to
        /// the last branch and is escaped.
        /// </summary>
        private static readonly string WildcardPattern = "\\*|\\?|\\[[^\\]]*\\]|.";
        private static readonly MatchEvaluator matchEvaluator = new MatchEvaluator(WildCardMatchEvaluator);

        /// <summary>
        /// For example, "a*b?" becomes "a.*b." with no anchors added. A search can therefore match
        /// anywhere in the input, so "a*" matches inside "xab".
        /// </summary>
        private static string WildCardMatchEvaluator(Match m)
        {

            switch (m.Value)
            {
                case "?":
                    return ".";
                case "*":
                    return ".*";

            }
            // A bracketed set of one or more characters is kept as a regex character class.
            if (m.Value.Length > 2 && m.Value[0] == '[')
            {
                return m.Value;
            }
            return Regex.Escape(m.Value);
        }

        public Wildcard(string pattern) : this(pattern, RegexOptions.ExplicitCapture)
        {
        }

        public Wildcard(string pattern, RegexOptions options) : 
            base(Regex.Replace(pattern, WildcardPattern, matchEvaluator), options | RegexOptions.ExplicitCapture)
        {
            // The untranslated pattern is kept so that ToString can return it.
            wcPattern = pattern;
        }

        /// <summary>
        /// Each wildcard metacharacter is wrapped in a one-character set, so the output matches
        /// the input text literally when used as a wildcard pattern.
        /// </summary>
        public static string Escape(string str)
        {
            // For example, "a*[" becomes "a[*][[]". The evaluator then keeps each three-character
            // set as a regex class, so the text matches literally.
            return Regex.Replace(str, "[*?\\[]", "[$0]");
        }

        public static bool IsMatch(string input, string pattern)
        {
            // Each static helper translates and compiles the pattern again on every call.
            return IsMatch(input, pattern, RegexOptions.None);
        }

        public static bool IsMatch(string input, string pattern, RegexOptions options)
        {
            return new Wildcard(pattern, options).IsMatch(input);
        }

        public static Match Match(string input, string pattern)
        {
            return new Wildcard(pattern).Match(input);
        }

        public static Match Match(string input, string pattern, RegexOptions options)
        {
            return new Wildcard(pattern, options).Match(input);
        }

        public static MatchCollection Matches(string input, string pattern)
        {
            return new Wildcard(pattern).Matches(input);
        }

        public static MatchCollection Matches(string input, string pattern, RegexOptions options)
        {
            return new Wildcard(pattern, options).Matches(input);
        }

        public static string Replace(string input, string pattern, MatchEvaluator evaluator)
        {
            return new Wildcard(pattern).Replace(input, evaluator);
        }

        public static string Replace(string input, string pattern, string replacement)
        {
            return new Wildcard(pattern).Replace(input, replacement);
        }

        public static string Replace(string input, string pattern, MatchEvaluator evaluator, RegexOptions options)
        {
            return new Wildcard(pattern, options).Replace(input, evaluator);
        }

        public static string Replace(string input, string pattern, string replacement, RegexOptions options)
        {
            return new Wildcard(pattern, options).Replace(input, replacement);
        }

        public static string[] Split(string input, string pattern)
        {
            return new Wildcard(pattern).Split(input);
        }

        public static string[] Split(string input, string pattern, RegexOptions options)
        {
            return new Wildcard(pattern, options).Split(input);
        }

        public override string ToString()
        {
            // Returns the wildcard text as given, not the generated regex.
            return wcPattern;
        }

        public static string Unescape(string str)
        {
            // Delegates to Regex.Unescape, which turns regex escapes such as \* back into plain
            // characters.
            return Regex.Unescape(str);
        }
        
    }
}
