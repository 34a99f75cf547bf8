/*
 * Tests for the offline providers. The Demo board produces generated comments with nothing to
 * download. DatService replays a registered set of comments against a clock that starts at a
 * chosen time, so only comments dated up to that time are due.
 */
using System;
using System.Linq;
using Ixrodor.Providers;
using Ixrodor.Tests.Data;
using Xunit;

namespace Ixrodor.Tests.Providers
{
	public class OfflineJobTests
	{
		[Fact]
		public void DemonstrationPlaysMadeUpComments()
		{
			var info = Provider.Providers.Single(p => p.Title == "Demo").CreateBoardMenu().Single();
			Assert.Equal("デモ板", info.Title);
			var article = info.GetBoard().CreateSnapshot().Menu.Single().GetArticle();
			Assert.Equal("デモスレ", article.Title);
			using (var reader = article.CreateReader())
			{
				Comment[] comments = null;
				// Demo comments appear over time, so this polls until the reader yields any, with
				// a limit of 5.
				Live.Wait(() => (comments = reader.GetNewComments()).Length > 0, 5);
				Assert.Equal(1, comments[0].Number);
				Assert.True(comments[0].Type.IsWritten());
				// FindComment returns the very instance the reader handed out, not a copy.
				Assert.Same(comments[0], article.FindComment(1));
			}
		}

		[Fact]
		public void DatReplaysADatFileAtItsOwnPace()
		{
			string[] dat = {
				"名無し<><>2026/12/13(日) 21:00:00.00 ID:a<> 最初 <>実況スレ",
				"名無し<><>2026/12/13(日) 21:00:01.00 ID:b<> 一秒後 <>",
				"名無し<><>2026/12/13(日) 22:00:00.00 ID:c<> 一時間後 <>",
			};
			// Each line is parsed as comment i + 1, then reduced to CommentContents, which is what
			// RegisterDataSet takes.
			var comments = dat.Select((line, i) => NichannelUtil.ExtractCommentContents(
				NichannelUtil.ParseCommentLine(DateTime.UtcNow, i + 1, line, CommentType.OptionalMask, true, false))).ToArray();
			// Replay starts at the second comment's time. The first two (21:00:00 and 21:00:01)
			// are due at once, and the third, an hour later, is not.
			var url = DatService.RegisterDataSet(comments, comments[1].Time.Value);
			BoardDesc? b;
			ArticleDesc? a;
			var service = Service.ParseUrl(url.ToString(), out b, out a);
			var article = service.CreateArticleMenu(b.Value).Single().GetArticle();
			using (var reader = article.CreateReader())
			{
				Assert.Equal(new[] { "最初", "一秒後" }, reader.GetNewComments().Select(c => c.Body[0]));
				Assert.Empty(reader.GetNewComments());
				Assert.Equal("実況スレ", service.ExtractCommentContents(article.Key, article.FindComment(1)).Title);
			}
			// Releasing the registered URL frees the data set once the reader is disposed.
			DatService.ReleaseDataSet(url);
		}
	}
}
