/*
 * Builds file names and folders for saved images, and removes old date folders. A name comes from
 * the last image-like name in the URL, or else from the host and a timestamp with an .img
 * extension, and SupplyProperExtension can later correct the extension from the image format. Save
 * and GetStoreFilePath both go through PrepareStoreDirectory, which creates a folder under the
 * preference root nested by date, board and article as the preferences choose. DeleteExpiredImages
 * collects date-named folders older than the holding period, optionally asks the user, and then
 * deletes or recycles them on a BackgroundWorker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.VisualBasic.FileIO;  // using 参照アセンブリ Microsoft.VisualBasic
using Ixrodor.Providers;

namespace Ixrodor.Frontend
{
	/// <summary>
	/// 保存された画像データを管理する機能を提供します。
	/// </summary>
	public static class ImageFileManager
	{
		static ImageFileManager()
		{
			// Distinct is needed because ToDictionary throws on duplicate keys, and these sources
			// share characters such as the directory separator.
			var invalidChars = 
				new[] { 
					Path.VolumeSeparatorChar, 
					Path.DirectorySeparatorChar, 
					Path.AltDirectorySeparatorChar 
				}.Concat(Path.GetInvalidFileNameChars())
				.Concat(Path.GetInvalidPathChars())
				.Distinct();
			InvalidPathChars = invalidChars.ToDictionary(ch => ch);

			// Matches a run of word characters and -+!#()[] followed by a known image extension,
			// anywhere in the text and ignoring case.
			reFileName = new Regex(@"[-+!#\(\)\[\]\w]+\.(bmp|png|gif|tif|jpe?g|emf|wmf)", RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}

		/// <summary>
		/// 画像の保存先となるルートディレクトリのパスを取得します。
		/// </summary>
		private static string RootPath
		{
			get
			{
				return Path.GetFullPath(Program.Preferences.SaveImagePath);
			}
		}

		/// <summary>
		/// 指定された URL からファイル名を抜き出します。
		/// </summary>
		/// <param name="url">ファイル名を抜き出す URL を指定します。</param>
		/// <returns>URL から抜き出されたファイル名を返します。</returns>
		public static string ExtractFileNameFromUrl(Uri url)
		{
			// Used only when no image-like name is found; a query string stays part of it.
			string fileName1 = Path.GetFileName(url.PathAndQuery);
			var matches = reFileName.Matches(url.PathAndQuery);
			if (matches.Count > 0)
			{
				// The last match wins, so for /view?f=a.jpg&t=b.png the name is b.png.
				fileName1 = matches[matches.Count - 1].Value;
			}
			else if (fileName1.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				// A name such as show?id=3 contains '?', so it becomes
				// host-yyyyMMdd-HHmmss-ffff.img.
				fileName1 = string.Format("{0}-{1:yyyyMMdd-HHmmss-ffff}.{2}",
					url.Host,
					Chronos.Now,
					"img"); // 画像タイプが不明なので拡張子は img とする
			}
			return fileName1;
		}

		/// <summary>
		/// 指定されたファイル名の拡張子を、指定された画像タイプに対応する拡張子に変更して返します。
		/// </summary>
		/// <param name="fileName">拡張子を変更するファイル名を指定します。</param>
		/// <param name="imgGuid">ファイルの拡張子を決定するための画像タイプを指定します。</param>
		/// <returns>指定されたファイル名の拡張子を、指定された画像タイプに対応する拡張子に変更した文字列を返します。</returns>
		public static string SupplyProperExtension(string fileName, Guid imgGuid)
		{
			// An unknown GUID leaves the name unchanged. Otherwise Path.ChangeExtension replaces
			// the last extension, so a.img with the PNG GUID becomes a.png.
			string extension = null;
			if (imgGuid == System.Drawing.Imaging.ImageFormat.Bmp.Guid) extension = "bmp";
			else if (imgGuid == System.Drawing.Imaging.ImageFormat.Emf.Guid) extension = "emf";
			else if (imgGuid == System.Drawing.Imaging.ImageFormat.Exif.Guid) extension = "exif";
			else if (imgGuid == System.Drawing.Imaging.ImageFormat.Gif.Guid) extension = "gif";
			else if (imgGuid == System.Drawing.Imaging.ImageFormat.Icon.Guid) extension = "ico";
			else if (imgGuid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid) extension = "jpg";
			else if (imgGuid == System.Drawing.Imaging.ImageFormat.Png.Guid) extension = "png";
			else if (imgGuid == System.Drawing.Imaging.ImageFormat.Tiff.Guid) extension = "tif";
			else if (imgGuid == System.Drawing.Imaging.ImageFormat.Wmf.Guid) extension = "wmf";
			if (extension == null)
				return fileName;
			else
				return Path.ChangeExtension(fileName, extension);
		}

		/// <summary>
		/// Whether the file name the URL holds ends in an image extension.
		/// </summary>
		public static bool HasImageFileExtension(Uri url)
		{
			// A fallback name ends in .img, which is not on the list, so such URLs return false.
			return IsImageFileExtension(Path.GetExtension(ExtractFileNameFromUrl(url)));
		}

		/// <summary>
		/// 画像ファイルとして認識され得る拡張子かどうかを判定します。
		/// </summary>
		/// <param name="extension">判定対象となる拡張子文字列を指定します。ピリオドで始まらなければなりません。</param>
		/// <returns>指定された拡張子が画像ファイルとして認識され得るなら true、さもなくば false を返します。</returns>
		public static bool IsImageFileExtension(string extension)
		{
			// The argument must include the leading period; "jpg" without it returns false. ".wmf"
			// is not accepted here although the URL pattern and SupplyProperExtension know it.
			switch (extension.ToLower())
			{
			case ".jpeg":
			case ".jpg":
			case ".png":
			case ".bmp":
			case ".gif":
			case ".tif":
			case ".emf":
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// 画像保存先のファイルパスを取得します。
		/// </summary>
		/// <param name="board">画像を投稿された掲示板の情報が記録された Board オブジェクトを指定します。</param>
		/// <param name="article">画像が投稿された記事の情報が記録された Article オブジェクトを指定します。</param>
		/// <param name="filename">保存するファイル名を指定します。(拡張子含む)</param>
		/// <returns>指定されたファイル名で保存される場合のファイルの完全パスを返します。</returns>
		public static string GetStoreFilePath(Board board, Article article, string filename)
		{
			// Creates the target directory as a side effect, even when nothing is written.
			return Path.Combine(PrepareStoreDirectory(board, article), filename);
		}

		/// <summary>
		/// 指定された画像ファイルをロードします。
		/// </summary>
		/// <param name="filePath">画像ファイルの完全パスを指定します。</param>
		/// <returns>画像ファイルの中身のバイト配列を返します。</returns>
		public static byte[] ReadCacheFile(string filePath)
		{
			// A missing, empty or unreadable file gives null, so callers only need to test for
			// null.
			if (!File.Exists(filePath))
				return null;

			try
			{
				var data = File.ReadAllBytes(filePath);
				if (data == null || data.Length == 0)
					return null;
				return data;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// 画像データを保存先のディレクトリにファイルとして保存します。
		/// </summary>
		/// <param name="board">画像を投稿された掲示板の情報が記録された Board オブジェクトを指定します。</param>
		/// <param name="article">画像が投稿された記事の情報が記録された Article オブジェクトを指定します。</param>
		/// <param name="filename">保存するファイル名を指定します。(拡張子含む)</param>
		/// <param name="data">画像の中身を格納したバイト配列を指定します。</param>
		public static void Save(Board board, Article article, string filename, byte[] data)
		{
			string directory = PrepareStoreDirectory(board, article);
			// FileMode.Create overwrites an existing file of the same name.
			using (var fs = new FileStream(Path.Combine(directory, filename), FileMode.Create, FileAccess.Write))
			{
				fs.Write(data, 0, data.Length);
				fs.Flush();
			}
		}

		public static void DeleteExpiredImages(IWin32Window owner)
		{
			if (!Program.Preferences.DeleteExpiredImages)
				return;
			// A negative holding period turns the cleanup off.
			if (Program.Preferences.DaysToHoldSavedImages < 0)
				return;

			// With 7 days the cutoff is now minus seven days. Folder names parse to midnight, so a
			// folder dated seven days back is already older than the cutoff. Only date folders
			// directly under the root are examined.
			var threshold = Chronos.Now.AddDays(-Program.Preferences.DaysToHoldSavedImages);
			var obsoleteDirs = EnumContainers().Where(dir => GetDateOfContainer(dir) < threshold).ToArray();
			if (obsoleteDirs.Length == 0)
				return;

			// The dialog defaults to Cancel, and any answer other than OK stops before anything is
			// deleted.
			if (!Program.Preferences.AllowToDeleteImagesWithoutConfirm)
			{
				string message = 
					string.Format("保存から{1}日間経過した画像フォルダが{0}日分あります。" + Environment.NewLine, 
					              obsoleteDirs.Length, Program.Preferences.DaysToHoldSavedImages);
				message += 
					string.Format("これら画像フォルダを{0}よろしいですか？" + Environment.NewLine, 
					              Program.Preferences.DeleteImagesCompletely ? "完全に削除して" : "ごみ箱に移して");
				message +=
					"※設定を変更すると、この機能の動作をカスタマイズできます。";

				if (MessageBox.Show(owner,
				                    message,
				                    "画像フォルダの削除確認",
				                    MessageBoxButtons.OKCancel,
				                    MessageBoxIcon.Warning,
				                    MessageBoxDefaultButton.Button2) != DialogResult.OK)
				{
					// キャンセルされたのでおしまいです～_
					return;
				}
			}

			// Deletion runs on a background worker, so this method returns before any folder is
			// removed.
			var worker = new BackgroundWorker();
			worker.DoWork += worker_DoWork;
			worker.RunWorkerAsync(obsoleteDirs);
		}

		private static void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			var worker = (BackgroundWorker)sender;
			// ReportProgress throws unless WorkerReportsProgress is true, so the flag is set
			// before the loop.
			worker.WorkerReportsProgress = true;
			var subjectDirs = (string[])e.Argument;
			for (int i = 0; i < subjectDirs.Length; i++)
			{
				if (Program.Preferences.DeleteImagesCompletely)
				{
					Directory.Delete(subjectDirs[i], true);
				}
				else
				{
					// Recycling shows the shell's dialogs; a cancel there is ignored instead of
					// thrown, so the loop goes on.
					FileSystem.DeleteDirectory(subjectDirs[i],
					                           UIOption.AllDialogs,
					                           RecycleOption.SendToRecycleBin,
					                           UICancelOption.DoNothing);
				}
				// Progress is the percentage of folders processed: with 3 folders it reports 33,
				// 66 and 100.
				worker.ReportProgress(100 * (i + 1) / subjectDirs.Length);
			}
		}

		/// <summary>
		/// 画像が保存されるディレクトリを作成し、そのパスを返します。
		/// </summary>
		/// <param name="board">画像を投稿された掲示板の情報が記録された Board オブジェクトを指定します。</param>
		/// <param name="article">画像が投稿された記事の情報が記録された Article オブジェクトを指定します。</param>
		/// <returns>作成されたディレクトリの完全パスを返します。</returns>
		internal static string PrepareStoreDirectory(Board board, Article article)
		{
			// The date comes from GetPerceptiveDateTime, so an image saved shortly after midnight
			// still goes into the previous day's folder.
			string directory = GetContainerPath(GetPerceptiveDateTime(),
			                                    board,
			                                    article);
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			return directory;
		}

		/// <summary>
		/// 掲示板の情報から、画像を格納するディレクトリの完全パスを作成して返します。
		/// </summary>
		/// <param name="time">画像が投稿された時刻を表す DateTime オブジェクトを指定します。</param>
		/// <param name="board">掲示板の情報が記録された Board オブジェクトを指定します。</param>
		/// <param name="article">記事の情報が記録された Article オブジェクトを指定します。</param>
		/// <returns>画像を格納するディレクトリの完全パスを返します。</returns>
		private static string GetContainerPath(DateTime time, Board board, Article article)
		{
			// With all three groupings on, a path looks like root\yyyy-MM-dd\board\key title. Only
			// the title is sanitized, and a missing board or article key gives _unknown_.
			string baseout = RootPath;
			if (Program.Preferences.GroupImagesByDate)
			{
				baseout = Path.Combine(baseout, time.ToString("yyyy-MM-dd"));
			}
			if (Program.Preferences.GroupImagesByBoard)
			{
				if (board == null || string.IsNullOrEmpty(board.Name))
				{
					baseout = Path.Combine(baseout, "_unknown_");
				}
				else
				{
					baseout = Path.Combine(baseout, board.Name);
				}
			}
			if (Program.Preferences.GroupImagesByArticle)
			{
				if (article == null || string.IsNullOrEmpty(article.Key.Name))
				{
					baseout = Path.Combine(baseout, "_unknown_");
				}
				else
				{
					baseout = Path.Combine(baseout, article.Key.Name);
					string title = (article.Title ?? string.Empty).Trim();
					if (!string.IsNullOrEmpty(title))
					{
						title = SanitizePathName(title);
						baseout += " " + title;
					}
				}
			}
			return baseout;
		}

		static string SanitizePathName(string pathName)
		{
			// Each invalid character becomes '-', so a/b becomes a-b.
			var sb = new StringBuilder(pathName.Length);
			foreach (char ch in pathName)
			{
				if (!InvalidPathChars.ContainsKey(ch))
				{
					sb.Append(ch);
				}
				else
				{
					sb.Append('-');
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// 現在時刻から4.5時間戻した時刻を返します。
		/// </summary>
		/// <returns>戻された時刻を返します。</returns>
		private static DateTime GetPerceptiveDateTime()
		{
			// For example, 03:00 maps to 22:30 of the day before, so the day boundary falls at
			// 04:30.
			return Chronos.Now.AddHours(-4.5);
		}

		/// <summary>
		/// 日付ごとの画像フォルダのパスから、その日付を取得して返します。
		/// </summary>
		/// <returns>フォルダ名が表す日付を返します。</returns>
		private static DateTime GetDateOfContainer(string path)
		{
			// A null provider means the current culture; a name that is not exactly yyyy-MM-dd
			// makes ParseExact throw.
			return DateTime.ParseExact(Path.GetFileNameWithoutExtension(path),
				"yyyy-MM-dd",
				null);
		}

		private static string[] EnumContainers()
		{
			// A missing root yields no folders instead of an exception.
			if (!Directory.Exists(RootPath))
				return new string[0];
			else
				return Directory.GetDirectories(RootPath, "????-??-??");
		}

		/// <summary>
		/// Used as a set in which each key maps to itself.
		/// </summary>
		private static readonly IDictionary<char,char> InvalidPathChars;
		/// <summary>
		/// Assigned once, in the static constructor.
		/// </summary>
		private static Regex reFileName;
	}
}
