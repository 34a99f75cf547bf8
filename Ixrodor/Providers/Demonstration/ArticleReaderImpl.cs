/*
 * Demo reader whose background thread makes a canned comment about every second until the reader
 * is disposed. Each comment goes into a shared list, and GetNewCommentsImpl passes what
 * Utility.FlushLocked returns for that list to the handler in one archive. The body is picked from
 * the clock, so output varies without a random generator.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixrodor.Providers.Demonstration
{
	class ArticleReaderImpl : ArticleReaderBase
	{
		/// <summary>
		/// Line separator for splitting bodies; it follows the platform newline.
		/// </summary>
		private static readonly string[] CRLF = new string[] { Environment.NewLine };

		private readonly Thread thread;
		/// <summary>
		/// The worker adds to this list only while holding its lock.
		/// </summary>
		private readonly List<Comment> queue = new List<Comment>();

		/// <summary>
		/// Picks one of ten bodies from the current millisecond modulo 10; Millisecond is 0 to 999,
		/// so the default branch is never reached. Example: at 123 ms, 123 % 10 = 3 selects case 3.
		/// </summary>
		private static string selectBody()
		{
			DateTime now = Chronos.UtcNow;
			switch (now.Millisecond % 10) {
			case 0:
				return "ｷﾀ━━━━━━(ﾟ∀ﾟ)━━━━━━ !!!!!";
			case 1:
				return "いい最終回だった";
			case 2:
				return "ｗｋｔｋ";
			case 3:
				return "Nicortは２ちゃんねる（その他）での実況スレのレスを透過ウインドウ上にニコニコ動画のコメントのように流すことができるソフトです。";
			case 4:
				return "ｷﾀ━━━ヽ( ﾟ∀ﾟ)人(ﾟ∀ﾟ )ﾒ( ﾟ∀ﾟ)人(ﾟ∀ﾟ )ﾒ( ﾟ∀ﾟ)人(ﾟ∀ﾟ )ﾉ━━━!!!!";
			case 5:
				return "オブジェクト指向って関数とかサブルーチンと何が違うの？";
			case 6:
				return "(・∀・)ﾁｬｯﾁｬｯﾁｬｯﾁｬｯ♪";
			case 7:
				return "ゴジラキタ━━━━━━（゜∀゜）━━━━━━ !!!!! ";
			case 8:
				return "\r\n┏━━━━━━━━━━━━━━━━━━━━━━━━━┓\r\n┃\u3000\u3000 ┌───────────────┐ \u3000 \u3000 \u3000 \u3000 \u3000 \u3000 ┃\r\n┃\u3000\u3000 │ .右のAAのｽﾞﾚない環境が標準モナ.｜ \u3000 \u3000 \u3000 \u3000 \u3000 \u3000 ┃\r\n┃\u3000\u3000 └──y────────────‐┘ \u3000 \u3000 \u3000 \u3000 \u3000 \u3000 ┃\r\n┃\u3000 ∧＿∧\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000| \u3000 \u3000\u2002|＼|／\u3000|\u3000\u3000\u3000\u3000\u3000｜\u2002\u3000\u3000｜ \u3000 ┃\r\n┃\u3000（\u3000´∀｀）\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000 |\u2009∧\u2009∧\u2009\u2009|/⌒ヽ、| ∧＿∧\u2002| ∧∧ |\u3000\u3000 ┃\r\n┃\u3000（\u3000\u3000 \u3000 つ\u3000\u3000\u3000 \u3000 \u3000 \u3000 |(,,ﾟДﾟ)||,,ﾟ Θﾟ）|（； ´Д｀）|(=ﾟωﾟ)|\u3000\u3000 ┃\r\n┗━━━━━━━━━━━━━━━━━━━━━━━━━┛\r\n\u3000\u3000\u3000|\u3000 |\u3000\u3000\u3000\u3000 \u3000\u3000 \u3000\u3000\u3000\u3000\u3000\u3000\u3000ｺｿｯ|\u3000 |\r\n\u3000\u3000\u3000|\u3000 |∧_∧\u3000ｼﾞｰ\u3000\u3000\u3000\u3000 \u3000\u3000 ∧_/.|\u3000 | \u3000＿＿\r\n\u3000\u3000\u3000|＿|´◛ω◛`) \u3000\u3000\u3000 \u3000\u3000\u3000\u3000.(´◛ω|＿| .[lШШl]\r\n\u3000\u3000\u3000|\u3000 | ｏ【◎】\u3000\u3000 \u3000\u3000 \u3000\u3000 \u3000\u3000(\u3000 o|\u3000 | (´◛ω◛｀) ｼﾞｰ\r\n\u3000\u3000\u3000|￣|―ｕ'\u3000 \u3000\u3000 \u3000\u3000 \u3000 \u3000\u3000\u3000 ｀ｕ. |￣|｜| | | | |\r\n\u3000\u3000\u3000\"\"\"\"\"\"\"\"\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\"\"\"\"\"\"\"\"\"\"\"\"\"\"\"\"\r\n\u3000 \u3000 \u3000 \u3000\u3000┏━┯━━━━━━━━━━━━━━━━━━━━━━━┓\r\n\u3000\u3000┏━━┻━┥\u3000\u3000\u3000\u3000\u3000\u3000\u3000_,,..\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000 \u3000 \u3000┃\r\n\u3000\u3000┠────┤\u3000⊂⊃\u3000\u3000／,' 3~~＼ ⊂.⊃ \u3000 \u3000 \u3000 \u3000 \u3000 \u3000 \u3000 \u3000 \u3000 \u3000 \u3000\u3000\u3000┃\r\n\u3000\u3000┗━━┳━┥..............,,,,傘傘傘::::::::傘傘傘............. \u3000 \u3000 \u3000 おてもと \u3000 \u3000 \u3000┃\r\n\u3000 \u3000 \u3000 \u3000\u3000┗━┷━━━━━━━━━━━━━━━━━━━━━━━┛\r\n\u3000 \u3000 \u3000 \u3000\u3000┏━┯━━━━━━━━━━━━━━━━━━━━━━━┓\r\n\u3000\u3000┏━━┻━┥\u3000\u3000\u3000\u3000\u3000\u3000(⌒-⌒) \u3000\u3000\u3000\u3000\u3000お食事処\u3000仔熊庵\u3000\u3000\u3000 \u3000 \u3000 ┃\r\n\u3000\u3000┠────┤\u3000⊂⊃\u3000\u3000(･(ｪ)･\u3000)\u3000⊂⊃\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000 \u3000 \u3000\u3000 \u3000 ┃\r\n\u3000\u3000┗━━┳━┥..............,,,,傘傘傘::::::::傘傘傘............. \u3000 \u3000 \u3000 おてもと \u3000 \u3000 \u3000┃\r\n\u3000 \u3000 \u3000 \u3000\u3000┗━┷━━━━━━━━━━━━━━━━━━━━━━━┛";
			case 9:
				return "地方で東京並に電車走らせる環境作るのっていくらぐらい初期投資必要なの？2兆円ぐらい？";
			default:
				return "";
			}
		}

		public ArticleReaderImpl()
		{
			thread = new Thread(() => {
				// Numbers start at 1 because of the pre-increment and rise by one per comment.
				int number = 0;
				// Disposed is checked once per cycle, so after disposal the loop ends within about
				// one sleep, which fits inside the 2 s join in DisposeImpl.
				while (!Disposed) {
					Chronos.Sleep(1001);
					// StringSplitOptions.None keeps empty entries, so the multi-line body, which
					// begins with CR LF, starts with an empty line wherever that is the newline.
					string[] body = selectBody().Split(CRLF, StringSplitOptions.None);
					DateTime time = Chronos.UtcNow;
					// The data field holds only the creation time as a string.
					Comment comment = new Comment(++number, time, body, new string[] { time.ToString() }, CommentType.General);
					lock (queue) {
						queue.Add(comment);
					}
				}
			});
			thread.Start();
		}

		protected override void DisposeImpl()
		{
			// The wait is bounded to 2 s, so disposal returns even if the worker has not finished.
			thread.Join(2000);
		}

		public override void Reset()
		{
			throw new NotSupportedException();
		}

		public override void GetNewCommentsImpl<T>(CommentArchiveHandler<T> handler, T state)
		{
			CommentArchive archive = new CommentArchive();
			// Request, response and server times are one instant, since the comments are produced
			// locally.
			archive.ServerTime = archive.ResponseTime = archive.RequestTime = Chronos.UtcNow;
			archive.AddRange(Utility.FlushLocked(queue));
			handler(archive, null, state);
		}
	}
}
