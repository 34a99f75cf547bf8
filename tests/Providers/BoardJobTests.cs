/*
 * Tests for 2ch and Shitaraba board menus, thread lists, thread readers and posting. Each test
 * writes the server-side files through the shared StandInServer fixture, with the encoding each
 * site uses. It then goes from a URL through Service.ParseUrl to a board or an article, and checks
 * what the reader or the menu returns. Tests in the StandInServer collection run one at a time, so
 * each file written stays in place until that test is done.
 */
using System;
using System.Linq;
using Ixrodor.Providers;
using Xunit;

namespace Ixrodor.Tests.Providers
{
	/// <summary>
	/// Joining the StandInServer collection lets every test class in it share one server instance,
	/// given through the constructor.
	/// </summary>
	[Collection(StandInServer.Collection)]
	public class BoardJobTests
	{
		readonly StandInServer server;

		public BoardJobTests(StandInServer server)
		{
			this.server = server;
		}

		/// <summary>
		/// Unwraps the board from ParseUrl. b.Value throws InvalidOperationException when the URL
		/// yields no board, so callers must pass board or thread URLs.
		/// </summary>
		static Service Parse(string url, out BoardDesc board, out ArticleDesc? article)
		{
			BoardDesc? b;
			var service = Service.ParseUrl(url, out b, out article);
			board = b.Value;
			return service;
		}

		[Fact]
		public void NichannelMenuComesFromBbsmenu()
		{
			// Of these links, the top-page link, the repeated NHK link, the off-site link and the
			// link after the closing font tag are all expected to be dropped. Single() then
			// requires exactly one board to remain.
			server.Write("menu.2ch.net/bbsmenu.html", "<HTML><B>案内</B><font size=2><A HREF=http://www.2ch.net/>トップ</A><BR>" +
				"<B>実況ch</B><BR><A HREF=http://live23.2ch.net/livenhk/>番組ch(NHK)</A><BR><A HREF=http://live23.2ch.net/livenhk/>番組ch(NHK)</A><BR>" +
				"<B>外部</B><BR><A HREF=http://example.org/x/>外</A></font><B>後</B><A HREF=http://live24.2ch.net/weekly/>後</A></HTML>", "shift_jis");
			var board = Provider.Providers.Single(p => p.Title == "2ch").CreateBoardMenu().Single();
			Assert.Equal("番組ch(NHK)", board.Title);
			Assert.Equal("実況ch", board.Group);
			Assert.Equal("http://live23.2ch.net/livenhk/", board.Desc.WebEntityUrl.ToString());
			Assert.Equal("番組ch(NHK)", board.GetBoard().Title);
		}

		[Fact]
		public void ThreadListComesFromSubjectTxt()
		{
			// The entity "&amp;" must be decoded, and the count in parentheses comes off the
			// title. The line after the blank line is expected to be left out of the list, so only
			// two threads appear.
			server.Write("live23.2ch.net/livenhk/subject.txt", "1300000000.dat<>実況スレ &amp; その2 (12)\n1300000100.dat<>次スレ (1)\n\n1300000200.dat<>空行の後 (1)\n", "shift_jis");
			BoardDesc b;
			ArticleDesc? a;
			var menu = Parse("http://live23.2ch.net/livenhk/", out b, out a).GetBoard(b).CreateSnapshot().Menu;
			Assert.True(menu.HasResponse);
			Assert.Equal(new[] { "実況スレ & その2", "次スレ" }, menu.Select(i => i.Title));
			var first = menu.First();
			Assert.Equal(new ArticleKey("2ch.net", "livenhk", "1300000000"), first.Key);
			Assert.Equal(12, first.CommentCount);
			// The expected date is the thread number 1300000000 read as seconds since 1970.
			Assert.Equal(new DateTime(2011, 3, 13, 7, 6, 40), first.CreationDate);
			Assert.Equal("http://live23.2ch.net/livenhk/1300000000", first.Desc.WebEntityUrl.ToString());

			// No subject.txt exists for this board, so the menu is expected to report no response
			// rather than throw.
			Assert.False(Parse("http://live23.2ch.net/nosuch/", out b, out a).GetBoard(b).CreateSnapshot().Menu.HasResponse);
		}

		[Fact]
		public void ThreadCommentsThenOnlyTheNewOnes()
		{
			const string dat = "live23.2ch.net/livenhk/dat/1300000300.dat";
			server.Write(dat, "名無し<><>2026/12/13(日) 21:00:00.00 ID:a<> 一 <>スレ\n名無し<><>2026/12/13(日) 21:00:01.00 ID:b<> 二 <>\n", "shift_jis");
			BoardDesc b;
			ArticleDesc? a;
			var article = Parse("http://live23.2ch.net/test/read.cgi/livenhk/1300000300/", out b, out a).GetArticle(a.Value);
			using (var reader = article.CreateReader())
			{
				var all = reader.GetNewComments();
				Assert.Equal(new[] { "一", "二" }, all.Select(c => c.Body[0]));
				// Comments already in the dat at the first read come back flagged Obsoleted.
				Assert.True(all.All(c => (c.Type & CommentType.Obsoleted) != 0));
				// With the file unchanged, a second read returns nothing new.
				Assert.Empty(reader.GetNewComments());

				// Appending makes the reader fetch only the added comment, numbered 3 and typed as
				// a normal live comment.
				server.Write(dat, "名無し<><>2026/12/13(日) 21:00:02.00 ID:c<> 三 <>\n", "shift_jis", true);
				var news = reader.GetNewComments();
				Assert.Equal(3, news.Single().Number);
				Assert.Equal(CommentType.Normal | CommentType.OptionalMask, news[0].Type);
				Assert.Equal(3, article.LastCommentNumber);

				// A dat that shrank is an error, and the reader reads it again from the start.
				server.Write(dat, "名無し<><>2026/12/13(日) 21:00:00.00 ID:a<> 一 <>スレ\n", "shift_jis");
				// After the dat shrinks, GetNewComments throws WebException. Reset is needed
				// before the reader will read again, and it then starts from comment 1.
				Assert.Throws<System.Net.WebException>(() => reader.GetNewComments());
				reader.Reset();
				Assert.Equal("一", reader.GetNewComments().Single().Body[0]);
			}
		}

		[Fact]
		public void NichannelPostIsReadBack()
		{
			server.Write("live23.2ch.net/livenhk/dat/1300000400.dat", "名無し<><>2026/12/13(日) 21:00:00.00 ID:a<> 一 <>スレ\n", "shift_jis");
			BoardDesc b;
			ArticleDesc? a;
			var service = Parse("http://live23.2ch.net/test/read.cgi/livenhk/1300000400/", out b, out a);
			using (var reader = service.GetArticle(a.Value).CreateReader())
			{
				// Reads the existing comment first, so the posted one is the only new comment
				// afterwards.
				reader.GetNewComments();
				// The name carries "#secret" as a trip key. The read-back comment is expected to
				// split it into the bare name and a trip beginning with ◆.
				var page = service.CreatePostingSession(a.Value, "名無し#secret", "sage", new[] { "書きこみ", "二行目" })
					.PostMessage(new HttpPostingContext(), TimeSpan.FromSeconds(10), null);
				Assert.Contains("<!-- 2ch_X:true -->", page);
				var posted = reader.GetNewComments().Single();
				Assert.Equal(new[] { "書きこみ", "二行目" }, posted.Body);
				var contents = service.ExtractCommentContents(a.Value.Key, posted);
				Assert.Equal("名無し", contents.Author);
				Assert.StartsWith("◆", contents.Trip);
				Assert.Equal("sage", contents.Mail);
			}
		}

		[Fact]
		public void ShitarabaThreadIsListedReadAndPostedTo()
		{
			// Shitaraba lists threads with ".cgi," instead of ".dat<>" and uses EUC-JP.
			server.Write("jbbs.livedoor.jp/game/1234/subject.txt", "1300000500.cgi,したらばスレ(1)\n", "euc-jp");
			server.Write("jbbs.livedoor.jp/game/1234/dat/1300000500.dat", "名無し<><>2026/12/13(日) 21:00:00.00 ID:a<> 一 <>したらばスレ\n", "euc-jp");
			BoardDesc b;
			ArticleDesc? a;
			var service = Parse("http://jbbs.livedoor.jp/game/1234/", out b, out a);
			// The thread list comes from the service directly, not from a board snapshot.
			var info = service.CreateArticleMenu(b).Single();
			Assert.Equal("したらばスレ", info.Title);
			var article = info.GetArticle();
			using (var reader = article.CreateReader())
			{
				Assert.Equal("一", reader.GetNewComments().Single().Body[0]);
				var page = service.CreatePostingSession(article.Desc, "", "", new[] { "したらば書きこみ" })
					.PostMessage(new HttpPostingContext(), TimeSpan.FromSeconds(10), null);
				Assert.Contains("<!-- 2ch_X:true -->", page);
				var posted = reader.GetNewComments().Single();
				// The post is numbered 2 because it follows the dat's single comment.
				Assert.Equal(2, posted.Number);
				Assert.Equal("したらば書きこみ", posted.Body[0]);
			}
		}
	}
}
