/*
 * Tests for the parsing layer. They cover ArticleKey and BoardKey text forms, how Service.ParseUrl
 * turns 2ch and Shitaraba URLs into board and thread descriptions, how one dat line becomes a
 * Comment and CommentContents, how a thread ends, and the body helpers in BbsUtility. Most checks
 * call static parsers directly. ThreadsEndOnceAtTheClosingLineOrTheLimit registers comments on
 * articles that the service keeps.
 */
using System;
using System.Linq;
using Ixrodor.Providers;
using Xunit;

namespace Ixrodor.Tests.Providers
{
	public class KeyAndUrlTests
	{
		[Fact]
		public void KeysRoundTripThroughTheirText()
		{
			// The ".cgi" suffix is dropped from the key, so the text form ends in the bare number
			// and parses back to an equal key.
			var key = new ArticleKey("jbbs.livedoor.jp", "game/1234", "1300000000.cgi");
			Assert.Equal("http://jbbs.livedoor.jp/game/1234/1300000000", key.ToString());
			Assert.Equal(key, ArticleKey.Parse(key.ToString()));
			// ".dat" is likewise ignored, so both spellings give equal keys.
			Assert.Equal(new ArticleKey("2ch.net", "livenhk", "1300000000"), new ArticleKey("2ch.net", "livenhk", "1300000000.dat"));
			Assert.True(ArticleKey.Invalid.IsInvalid);
			// A board URL has no thread number, so parsing it as an ArticleKey throws.
			Assert.Throws<FormatException>(() => ArticleKey.Parse("http://2ch.net/livenhk/"));
			Assert.Equal(new BoardKey("2ch.net", "livenhk"), BoardKey.Parse("http://2ch.net/livenhk"));
		}

		[Fact]
		public void ThreadUrlsGiveTheKeysOfTheThreadList()
		{
			BoardDesc? b;
			ArticleDesc? a;
			// The trailing "l50" view suffix is ignored. The board URL keeps the server host,
			// while the key uses the domain "2ch.net".
			var nichannel = Service.ParseUrl("http://hayabusa.2ch.net/test/read.cgi/livenhk/1300000000/l50", out b, out a);
			Assert.Equal("2ch.net", nichannel.Domain);
			Assert.Equal("http://hayabusa.2ch.net/livenhk/", b.Value.WebEntityUrl.ToString());
			Assert.Equal(new ArticleKey("2ch.net", "livenhk", "1300000000"), a.Value.Key);
			// Parsing the thread's own web URL gives back the same service object and the same
			// key.
			Assert.Same(nichannel, Service.ParseUrl(a.Value.WebEntityUrl.ToString(), out b, out a));
			Assert.Equal(new ArticleKey("2ch.net", "livenhk", "1300000000"), a.Value.Key);

			// Shitaraba boards span two path segments ("game/1234"), and both go into the board
			// key.
			var shitaraba = Service.ParseUrl("http://jbbs.livedoor.jp/bbs/read.cgi/game/1234/1300000000/", out b, out a);
			Assert.Equal("jbbs.livedoor.jp", shitaraba.Domain);
			Assert.Equal(new BoardKey("jbbs.livedoor.jp", "game/1234"), b.Value.Key);
			Assert.Equal(new ArticleKey("jbbs.livedoor.jp", "game/1234", "1300000000"), a.Value.Key);

			// An unknown host gives no service and leaves the board unset.
			Assert.Null(Service.ParseUrl("http://example.org/livenhk/", out b, out a));
			Assert.False(b.HasValue);
		}
	}

	public class DatLineTests
	{
		static readonly DateTime Response = new DateTime(2026, 12, 13, 0, 0, 0, DateTimeKind.Utc);

		[Fact]
		public void LinesGiveBodyTimeAndFields()
		{
			// The name field holds HTML around the trip, and the date field adds ID and BE parts.
			// The body uses <br>, entities and a link tag.
			var c = NichannelUtil.ParseCommentLine(Response, 1,
				"名無し </b>◆Trip12<b><>sage<>2026/12/13(日) 21:00:01.50 ID:AbCd1234 BE:55<> 一行目 <br> &gt;&gt;2 <a href=\"../test/read.cgi/x/1/2\">&gt;&gt;3</a> <>スレタイ &amp; 実況",
				CommentType.OptionalMask, true, false);
			// <br> splits the body into lines, tags are stripped, entities are decoded and each
			// line is trimmed, so the link text survives as ">>3".
			Assert.Equal(new[] { "一行目", ">>2 >>3" }, c.Body);
			// The dat time 21:00:01.50 is expected nine hours earlier in UTC, at 12:00:01.5.
			Assert.Equal(new DateTime(2026, 12, 13, 12, 0, 1, 500, DateTimeKind.Utc), c.Time);
			Assert.Equal(CommentType.Normal | CommentType.OptionalMask, c.Type);
			var contents = NichannelUtil.ExtractCommentContents(c);
			Assert.Equal("名無し", contents.Author);
			Assert.Equal("◆Trip12", contents.Trip);
			Assert.Equal("sage", contents.Mail);
			Assert.Equal("AbCd1234", contents.Hash);
			Assert.Equal("55", contents.BeId);
			Assert.Equal("スレタイ & 実況", contents.Title);
			// Each anchor in the line gives its own range, starting at 2 and 3.
			Assert.Equal(new[] { 2, 3 }, NichannelUtil.MatchAnchorRange(c.Body[1]).Select(r => r.StartNumber));
			// A list of pointers ends at its last one, not at an earlier range's end.
			var last = NichannelUtil.MatchAnchorRange(">>1-3,5").Single();
			Assert.Equal(new[] { 5, 5 }, new[] { last.StartNumber, last.LastNumber });
		}

		[Fact]
		public void ClosingDeletedAndWholeReadLinesAreTyped()
		{
			Assert.Equal(CommentType.TERM_OVER1000 | CommentType.Obsoleted,
				NichannelUtil.ParseCommentLine(Response, 1001, "１００１<><>Over 1000 Thread<>このスレッドは１０００を超えました。<>", 0, false, false).Type);
			// A line whose fields all read "あぼーん" is typed Aborn only, with no other flags.
			Assert.Equal(CommentType.Aborn, NichannelUtil.ParseCommentLine(Response, 5, "あぼーん<>あぼーん<>あぼーん<>あぼーん<>", 0, true, false).Type);
			Assert.Equal(CommentType.ShitarabaArchive, NichannelUtil.CheckCommentType(1000, "n", "", "2026/12/13", true));
			// A line with only three fields is rejected with FormatException.
			Assert.Throws<FormatException>(() => NichannelUtil.ParseCommentLine(Response, 1, "a<>b<>c", 0, true, false));
		}

		[Fact]
		public void ThreadsEndOnceAtTheClosingLineOrTheLimit()
		{
			BoardDesc? b;
			ArticleDesc? a;
			var service = Service.ParseUrl("http://hayabusa.2ch.net/test/read.cgi/livenhk/1300000001/", out b, out a);
			var article = service.GetArticle(a.Value);
			// GetArticle registers the article, so a search by key finds the same instance.
			Assert.Same(article, Service.SearchArticle(a.Value.Key));
			int ended = 0;
			article.OnTerminated += x => ended++;
			// Comment 999 is still below the limit, so the thread stays open.
			article.RegisterComment(new Comment(999, Response, new[] { "x" }, null, CommentType.Normal));
			Assert.False(article.IsTerminated);
			article.RegisterComment(new Comment(1000, Response, new[] { "x" }, null, CommentType.Normal));
			article.RegisterComment(new Comment(1001, Response, new[] { "x" }, null, CommentType.TERM_OVER1000));
			Assert.True(article.IsTerminated);
			// The handler counts calls. Reaching 1000 and then the closing line must fire
			// OnTerminated exactly once.
			Assert.Equal(1, ended);
			Assert.Equal(1001, article.LastCommentNumber);

			var other = service.GetArticle(new ArticleDesc(new ArticleKey("2ch.net", "livenhk", "1300000002"), "hayabusa.2ch.net", "livenhk", "1300000002"));
			// A closing-typed comment ends a thread whatever its number, here 7.
			other.RegisterComment(new Comment(7, Response, new[] { "x" }, null, CommentType.TERM_OVER1000 | CommentType.OptionalMask));
			Assert.True(other.IsTerminated);
		}

		[Fact]
		public void OnlyWrittenCommentsCountAsWritten()
		{
			// Obsoleted and OptionalMask don't change whether a comment counts as written. Aborn,
			// closing and System comments never count.
			Assert.True((CommentType.Normal | CommentType.OptionalMask | CommentType.Obsoleted).IsWritten());
			Assert.True(CommentType.General.IsWritten());
			Assert.False((CommentType.Aborn | CommentType.OptionalMask).IsWritten());
			Assert.False(CommentType.TERM_OVER1000.IsWritten());
			Assert.False(CommentType.System.IsWritten());
		}
	}

	public class BodyRuleTests
	{
		[Fact]
		public void AnchorsUrlsAndArtAreFound()
		{
			// Anchors, including the range list ">>1-3,5", are removed. Surrounding text and
			// spaces are kept, leaving "同意 ".
			Assert.Equal("同意 ", BbsUtility.RemoveAnchors(">>12同意 >>1-3,5"));
			Assert.Equal("見て   だ", BbsUtility.RemoveUrls("見て ttp://example.org/a?b=1 https://x.jp/ だ"));
			Assert.True(BbsUtility.IsAsciiArt(new[] { "　 ∧＿∧", "　（　´∀｀）", "　（　　　　）", "これ" }));
			Assert.False(BbsUtility.IsAsciiArt(new[] { "きたー", "いい最終回だった", "ｗｋｔｋ" }));
		}
	}
}
