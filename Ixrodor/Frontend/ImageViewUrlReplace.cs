/*
 * Rewrites tooltip image URLs and derives a referer for each one, using rules loaded once from a
 * tab-separated text file. The constructor fills an ordered rule list. Replace applies the first
 * rule, in file order, whose pattern matches. Default builds one shared instance lazily, on first
 * access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
namespace Ixrodor.Frontend
{
	// ツールチップに出す画像の画像URLを置換する
	// 画像インポートプログラムがあらゆるサイトに対応しきれないので…
	public class ImageViewUrlReplace
	{
		private readonly List<ImageViewUrlItem> list = new List<ImageViewUrlItem>();
		public ImageViewUrlReplace(string filePath, Encoding encoding)
		{
			Load(filePath, encoding);
		}

		// 置換文字列を.NETの正規表現向けに置き換える
		static string ConvertRegexForDotNet(string pattern)
		{
			// .NETでは$1を${1}と書く必要がある
			pattern = Regex.Replace(pattern, @"$\d", @"$\{${1}}");
			pattern = Regex.Replace(pattern, @"$&", @"$\{0}");
			return pattern;
		}

		/// <summary>
		/// A usable line holds a pattern, a URL replacement and an optional referer replacement,
		/// separated by tabs; lines with fewer than two cells are skipped. A missing file adds
		/// nothing and returns 0; otherwise the number of rules added is returned.
		/// </summary>
		protected virtual int Load(string filePath, Encoding encoding)
		{
			if (File.Exists(filePath) == false) { return 0; }
			int itemCount = 0;
			using (StreamReader sr = new StreamReader(filePath, encoding))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					// Blank lines and lines starting with ;, ' or // are treated as comments.
					if (line.IsBlank()) { continue; }
					if (line.StartsWith(";")) { continue; }
					if (line.StartsWith("'")) { continue; }
					if (line.StartsWith("//")) { continue; }
					string[] cells = line.Split('\t');
					if (cells.Length >= 2)
					{
						string pattern = ConvertRegexForDotNet(cells[0]);
						string urlReplacement = ConvertRegexForDotNet(cells[1]);
						string refererReplacement = null;
						if (cells.Length >= 3)
						{
							refererReplacement = ConvertRegexForDotNet(cells[2]);
						}
						ImageViewUrlItem item = new ImageViewUrlItem
							(
							  pattern, urlReplacement, refererReplacement
							);
						list.Add(item);
						itemCount++;
					}
				}
			}
			return itemCount;
		}

		/// <summary>
		/// Both replacements must run on the original URL, so the referer is built before url is
		/// overwritten. Without a referer column, the match is replaced by an empty string. When no
		/// rule matches, url stays as it is, referer equals it and false is returned.
		/// </summary>
		public bool Replace(ref string url, out string referer)
		{
			foreach (ImageViewUrlItem item in list)
			{
				if (item.Pattern.IsMatch(url))
				{
					referer = item.Pattern.Replace(url, item.Referer ?? "");
					url = item.Pattern.Replace(url, item.Replacement);
					return true;
				}
			}
			referer = url;
			return false;
		}

		public static readonly Lazy<ImageViewUrlReplace> Default = new Lazy<ImageViewUrlReplace>
		(
			() =>
			{
				return new ImageViewUrlReplace("", Encoding.GetEncoding("shift_jis"));
			}
		);

		private class ImageViewUrlItem
		{
			public readonly Regex Pattern;
			public readonly string Replacement;
			public readonly string Referer;
			public ImageViewUrlItem(string pattern, string urlReplacement, string refererReplacement)
			{
				// Patterns match regardless of letter case.
				Pattern = new Regex(pattern, RegexOptions.IgnoreCase);
				Replacement = urlReplacement;
				Referer = refererReplacement;
			}
		}
	}
}
