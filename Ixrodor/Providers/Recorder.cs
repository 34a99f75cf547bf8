using System;
using System.IO;
using System.Text;

namespace Ixrodor.Providers
{
	/// <summary>
	/// Records the comments of a thread as they arrive: one line each, in the dat form of the 2ch boards
	/// (name&lt;&gt;mail&lt;&gt;date ID&lt;&gt;body&lt;&gt;title, the body's lines joined by " &lt;br&gt; "), appended to
	/// records/DOMAIN/BOARD/KEY.dat under the current folder in UTF-8.
	/// </summary>
	public static class Recorder
	{
		public static string RootPath = "records";

		public static void Record(Service service, BoardKey board, Article article, Comment comment)
		{
			var contents = service.ExtractCommentContents(article.Key, comment);
			var line = string.Join("<>",
				contents.Author, contents.Mail,
				((contents.Time.HasValue ? contents.Time.Value.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss.ff") : "") + (string.IsNullOrEmpty(contents.Hash) ? "" : " ID:" + contents.Hash)).Trim(),
				string.Join(" <br> ", comment.Body),
				comment.Number == 1 ? article.Title : "");
			var path = Path.Combine(RootPath, board.Domain ?? "", board.Name ?? "", article.Key.Name + ".dat");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			lock (typeof(Recorder))
				File.AppendAllText(path, line + "\n", new UTF8Encoding(false));
		}
	}
}
