/*
 * Turns tab-separated menu text into BoardInfo entries: a line with a non-empty first column names
 * the current group, and later lines with an empty first column and at least four columns become
 * boards in that group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixrodor.Providers
{
	public class TextBoardMenuParser
	{
		public BoardInfo[] Parse(string text)
		{
			List<BoardInfo> results = new List<BoardInfo>();
			StringReader reader = new StringReader(text);
			string groupName = "不明";
			string line;
			// Reading stops at the first empty line, not only at end of text.
			while (!string.IsNullOrEmpty(line = reader.ReadLine()))
			{
				var columns = line.Split('\t');
				if (columns[0].Length > 0)
				{
					groupName = columns[0];
				}
				else if (columns.Length>3)
				{
					string specimen = string.Format("http://{0}/{1}", columns[1], columns[2]);
					BoardDesc? uboardDesc;
					ArticleDesc? uarticleDesc;
					var serv = Service.ParseUrl(specimen, out uboardDesc, out uarticleDesc);
					if(serv!=null)
					{
						results.Add(new BoardInfo(serv, uboardDesc.Value, columns[3], groupName));
					}
				}
			}
			return results.ToArray();

		}
	}
}
