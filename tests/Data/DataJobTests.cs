/*
 * Follows a live thread end to end. The Live helper writes a board's subject list and thread files
 * to the shared server, a DataManager reads them every 5 s, and a DataScheduler releases comments,
 * which are recorded with their time. The tests post backdated comments, poll with Wait, and check
 * what came out, when, and which threads are monitored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixrodor.Providers;
using Ixrodor.Tests.Providers;
using Xunit;
using static Ixrodor.Tests.Data.Live;

namespace Ixrodor.Tests.Data
{
	/// <summary>
	/// Classes in this xUnit collection share one server fixture and do not run in parallel.
	/// </summary>
	[Collection(StandInServer.Collection)]
	public class DataJobTests
	{
		readonly StandInServer server;

		public DataJobTests(StandInServer server)
		{
			this.server = server;
		}

		[Fact]
		public void ThreadCommentsComeOutAtTheirTimesThenTheNewOnes()
		{
			var live = new Live(server, "datafollow", "1500000000.dat<>実況スレ (4)\n");
			// The comment an hour old is expected never to come out. The 14 s and 12 s ones do,
			// followed by one posted after the start.
			live.Post("1500000000", Line("昔", 3600), Line("一", 14), Line("二", 12));
			using (var manager = new DataManager(live.Board))
			using (var scheduler = live.Follow(manager, "1500000000"))
			{
				Assert.True(Wait(() => live.Shown.Count >= 2, 15));
				live.Post("1500000000", Line("三", 10));
				Assert.True(Wait(() => live.Shown.Count >= 3, 20));

				Assert.Equal(new[] { "一", "二", "三" }, live.Bodies());
				foreach (var shown in live.Shown)
				{
					// The local time moves with the server clock's offset, which each read tells to
					// the second.
					var due = manager.GetLocalTime(shown.Item1) + scheduler.CurrentDelay;
					// Each comment is due at its local time plus the scheduler's delay, allowed
					// from 1.5 s early to 2.5 s late.
					Assert.InRange(shown.Item2, due.AddSeconds(-1.5), due.AddSeconds(2.5));
					Assert.Equal(MessageType.Notice, shown.Item1.Type);
				}
			}
		}

		[Fact]
		public void EndedThreadMovesOnToTheNextOfSimilarTitle()
		{
			var live = new Live(server, "datanext", "1500001000.dat<>実況スレ Part1 (1)\n1500001100.dat<>雑談スレ (30)\n1500001200.dat<>実況スレ Part2 (1)\n");
			live.Post("1500001000", Line("一", 3600));
			live.Post("1500001100", Line("雑", 3600));
			live.Post("1500001200", Line("次", 3600));
			using (var manager = new DataManager(live.Board))
			using (live.Follow(manager, "1500001000"))
			{
				var joined = new List<string>();
				// The handler is subscribed after Follow has started on the first thread, so only
				// a later move is recorded.
				manager.ChannelManager.OnJoinArticle += a => { lock (joined) joined.Add(a.Key.Name); };
				live.WaitFirstReads(manager.ChannelManager);

				live.End("1500001000");
				// The ended thread's count reaches 1001. Part2 is the candidate with a similar
				// title; the thread with another title is not.
				live.Subject("1500001000.dat<>実況スレ Part1 (1001)\n1500001100.dat<>雑談スレ (40)\n1500001200.dat<>実況スレ Part2 (2)\n");
				Assert.True(Wait(() => manager.ChannelManager.GetMonitoringArticles().Any(a => a.Key.Name == "1500001200"), 15));
				live.Post("1500001200", Line("次の二", 10));
				Assert.True(Wait(() => live.Shown.Count >= 1, 20));

				Assert.True(Wait(() => manager.ChannelManager.GetMonitoringArticles().Select(a => a.Key.Name).SequenceEqual(new[] { "1500001200" }), 15));
				Assert.Equal(new[] { "1500001200" }, joined);
				// Of Part2's comments only the fresh one comes out, not the one an hour old.
				Assert.Equal("1500001200", live.Shown.Single().Item1.ArticleKey.Name);
			}
		}

		[Fact]
		public void EndedThreadIsDroppedInManualMode()
		{
			var live = new Live(server, "datamanual", "1500002000.dat<>実況スレ Part1 (1)\n1500002100.dat<>実況スレ Part2 (1)\n");
			live.Post("1500002000", Line("一", 3600));
			using (var manager = new DataManager(live.Board))
			using (live.Follow(manager, "1500002000", true))
			{
				Article dropped = null;
				manager.ChannelManager.OnExitArticle += a => dropped = a;
				live.End("1500002000");

				Assert.True(Wait(() => dropped != null, 10));
				Assert.Equal("1500002000", dropped.Key.Name);
				// Follow with manual true calls PrepareFetch without the thread info. The test
				// then expects AutoImmigrate to be off and the ended thread to leave with no
				// replacement.
				Assert.False(manager.ChannelManager.AutoImmigrate);
				Assert.Empty(manager.ChannelManager.GetMonitoringArticles());
			}
		}

		[Fact]
		public void DelayAdaptsToTheThreadWithinTheReadInterval()
		{
			var live = new Live(server, "datadelay", "1500003000.dat<>実況スレ (20)\n");
			// Twelve comments 2 s late, and eight 12 s late: later than the 5 s read interval, so
			// they do not count.
			live.Post("1500003000", Enumerable.Range(0, 20).Select(i => Line("c" + i, i < 12 ? 2 : 12)).ToArray());
			using (var manager = new DataManager(live.Board))
			using (var scheduler = live.Follow(manager, "1500003000", true))
			{
				Assert.Equal(DataScheduler.MaxDelay, scheduler.CurrentDelay);
				// The delay starts at MaxDelay. A fresh comment every 2 s, up to 20 times, gives
				// it reads to adapt to, and the loop stops as soon as the delay moves.
				for (int i = 0; i < 20 && scheduler.CurrentDelay == DataScheduler.MaxDelay; i++)
				{
					live.Post("1500003000", Line("new", 0));
					Thread.Sleep(2000);
				}
				Assert.InRange(scheduler.CurrentDelay.TotalSeconds, 1, 8);
			}
		}
	}
}
