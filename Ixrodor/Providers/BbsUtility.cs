using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ixrodor.Providers
{
	/// <summary>
	/// Rules on comment bodies (lines already HTML-decoded) shared by the views.
	/// </summary>
	public static class BbsUtility
	{
		/// <summary>
		/// "&gt;&gt;12", "&gt;&gt;1-3,5", and the "&gt;&gt;5なら" of a bet.
		/// </summary>
		private static readonly Regex reAnchor = new Regex(@">>\d+(-\d+)?(,\d+(-\d+)?)*(なら)?", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

		/// <summary>
		/// Characters that text art is drawn with: box lines, blocks and the faces' parts.
		/// </summary>
		private static readonly Regex reDrawn = new Regex(@"[\u2500-\u259F∀Дд´｀ﾟ゜⊂⊃∩∪ヽﾉ丿彡ミ＿￣|｜]|[ \u3000]{2}", RegexOptions.Compiled);

		public static string RemoveAnchors(string line)
		{
			return reAnchor.Replace(line, "");
		}

		public static string RemoveUrls(string line)
		{
			// http, https, and the "ttp://" boards write to keep links from being followed.
			return NetUtility.urlPattern.Replace(line, "");
		}

		/// <summary>
		/// True when at least half of the lines with text are drawn (hold art characters or
		/// spaces set two in a row to line things up).
		/// </summary>
		public static bool IsAsciiArt(string[] body)
		{
			var lines = body.Where(line => line.Trim().Length > 0).ToArray();
			if (lines.Length == 0)
				return false;
			return lines.Count(line => reDrawn.IsMatch(line)) * 2 >= lines.Length;
		}
	}
}
