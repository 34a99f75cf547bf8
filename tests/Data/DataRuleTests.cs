/*
 * Checks the rules that choose which threads to follow and the order in which comments are
 * released. It drives ThreadManager and DataManager on a board written by the Live helper.
 */
using System;
using System.Linq;
using System.Threading;
using Ixrodor.Providers;
using Ixrodor.Tests.Providers;
using Xunit;
using static Ixrodor.Tests.Data.Live;

namespace Ixrodor.Tests.Data
{
	[Collection(StandInServer.Collection)]
	public class DataRuleTests
	{
		readonly StandInServer server;

		public DataRuleTests(StandInServer server)
		{
			this.server = server;
		}

		[Fact]
		public void CandidatesAreLiveSimilarTitlesByActivity()
		{
			var live = new Live(server, "datarank", "1500010000.dat<>実況スレ Part1 (10)\n1500010100.dat<>実況スレ Part2 (5)\n" +
				"1500010200.dat<>実況スレ Part3 (5)\n1500010300.dat<>雑談スレ (5)\n1500010400.dat<>実況スレ Part0 (1000)\n");
			live.Post("1500010000", Line("一", 3600));
			live.Post("1500010100", Line("二", 3600));
			var info = live.Info("1500010000");
			using (var manager = new ThreadManager(live.Board, info))
			using (var status = new ManualResetEvent(false))
			{
				MonitoringArticle[] candidates = null;
				Article[] monitored = null;
				manager.OnUpdateMonitoringStatus += (c, m) => { candidates = c; monitored = m; status.Set(); };
				live.Watch(manager);
				manager.Start(info.GetArticle());
				live.WaitFirstReads(manager);

				live.Subject("1500010000.dat<>実況スレ Part1 (11)\n1500010100.dat<>実況スレ Part2 (25)\n" +
					"1500010200.dat<>実況スレ Part3 (8)\n1500010300.dat<>雑談スレ (100)\n1500010400.dat<>実況スレ Part0 (1000)\n");
				// Counts grew by 1, 20, 3 and 95, so the candidates rank Part2, Part3, Part1 by
				// growth. The thread with another title is not similar, and Part0 at 1000 comments
				// is left out. The followed thread and the top candidate are monitored.
				Assert.True(status.WaitOne(TimeSpan.FromSeconds(15)));
				Assert.Equal(new[] { "1500010100", "1500010200", "1500010000" }, candidates.Select(c => c.Key.Name));
				Assert.Equal(new[] { "1500010000", "1500010100" }, monitored.Select(a => a.Key.Name));
			}
			// Titles are compared with voiced kana folded to their plain ones.
			Assert.Equal("たちつつててとと", FilterUtility.NormalizeText("だぢつづてでとど"));
		}

		[Fact]
		public void CommentsComeOutInTimeOrderAndLateOnesAreDropped()
		{
			var live = new Live(server, "dataorder", "1500011000.dat<>実況スレ (4)\n");
			// Comments 16, 14 and 12 s old come out oldest first. The 25 s one is expected never
			// to appear, and the half-second sleep gives it time to show if it would.
			live.Post("1500011000", Line("古", 25), Line("一", 12), Line("二", 16), Line("三", 14));
			using (var manager = new DataManager(live.Board))
			using (live.Follow(manager, "1500011000", true))
			{
				Assert.True(Wait(() => live.Shown.Count >= 3, 15));
				Thread.Sleep(500);
				Assert.Equal(new[] { "二", "三", "一" }, live.Bodies());
			}
		}
	}
}
