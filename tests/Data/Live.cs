using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixrodor.Providers;
using Ixrodor.Tests.Providers;

namespace Ixrodor.Tests.Data
{
	/// <summary>
	/// A 2ch board on the stand-in server (live23.2ch.net/NAME) and what the data layer makes of it.
	/// </summary>
	sealed class Live
	{
		readonly StandInServer server;
		public readonly string Name;
		public readonly Board Board;
		public readonly List<Tuple<Message, DateTime>> Shown = new List<Tuple<Message, DateTime>>();

		public Live(StandInServer server, string name, string subject)
		{
			this.server = server;
			this.Name = name;
			Subject(subject);
			BoardDesc? b;
			ArticleDesc? a;
			Board = Service.ParseUrl("http://live23.2ch.net/" + name + "/", out b, out a).GetBoard(b.Value);
		}

		public void Subject(string text)
		{
			server.Write("live23.2ch.net/" + Name + "/subject.txt", text, "shift_jis");
		}

		/// <summary>
		/// Adds comments to a thread; each line is (body, seconds since it was posted).
		/// </summary>
		public void Post(string key, params Tuple<string, double>[] lines)
		{
			var text = string.Concat(lines.Select(l => string.Format("名無し<><>{0:yyyy/MM/dd}(日) {0:HH:mm:ss.ff} ID:x<> {1} <>スレ\n",
				DateTime.UtcNow.AddHours(9).AddSeconds(-l.Item2), l.Item1)));
			server.Write("live23.2ch.net/" + Name + "/dat/" + key + ".dat", text, "shift_jis", true);
		}

		public void End(string key)
		{
			server.Write("live23.2ch.net/" + Name + "/dat/" + key + ".dat", "１００１<><>Over 1000 Thread<>このスレッドは１０００を超えました。 <>\n", "shift_jis", true);
		}

		public ArticleInfo Info(string key)
		{
			return Board.CreateSnapshot().Menu.Single(i => i.Key.Name == key);
		}

		/// <summary>
		/// A data manager on the board (read every 5 s, the service's least) and its scheduler,
		/// started on the thread; what the scheduler gives out goes to Shown with its time.
		/// </summary>
		public DataScheduler Follow(DataManager manager, string key, bool manual = false)
		{
			var info = Info(key);
			if (manual)
				manager.PrepareFetch();
			else
				manager.PrepareFetch(info);
			manager.ChannelManager.Duration = TimeSpan.FromSeconds(5);
			var scheduler = new DataScheduler(manager);
			scheduler.OnSchedule += msg => { lock (Shown) Shown.Add(Tuple.Create(msg, Chronos.Now)); };
			scheduler.Start();
			Watch(manager.ChannelManager);
			manager.StartFetch(info.GetArticle());
			return scheduler;
		}

		public string[] Bodies()
		{
			lock (Shown)
				return Shown.Select(s => s.Item1.Body[0]).ToArray();
		}

		public static Tuple<string, double> Line(string body, double ago)
		{
			return Tuple.Create(body, ago);
		}

		public static bool Wait(Func<bool> done, double seconds)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!done())
			{
				if (DateTime.UtcNow > end)
					return false;
				Thread.Sleep(100);
			}
			return true;
		}

		readonly ManualResetEvent read = new ManualResetEvent(false);

		public void Watch(ThreadManager manager)
		{
			manager.OnRetrieveDone += a => read.Set();
		}

		/// <summary>
		/// Waits until the first thread read and the tracer's first menu read (Migrating from its
		/// start to its end) are done.
		/// </summary>
		public void WaitFirstReads(ThreadManager manager)
		{
			read.WaitOne(TimeSpan.FromSeconds(10));
			Wait(() => manager.Migrating, 2);
			Wait(() => !manager.Migrating, 10);
		}
	}
}
