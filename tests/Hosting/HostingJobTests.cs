/*
 * Drives the hosting program's control window through its named controls and checks that starting
 * a board's node lists it, opens its port, records it in the settings and the log database, and
 * updates its counters as a peer connects. Each test runs its body through Ui, which closes every
 * open form afterwards and rethrows on the calling thread any exception the body raised. Until
 * pumps window messages while polling a condition. The constructor replaces Program.Settings and
 * Program.Database before each test and takes a fresh port, and Dispose turns
 * DataManager.AcceptAllReplies back off and removes the working folder.
 */
extern alias hosting;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Providers;
using Ixrodor.Providers.P2P;
using Ixrodor.Tests.Providers;
using Ixrodor.Tests.Viewer;
using Xunit;

namespace Ixrodor.Tests.Hosting
{
	using Program = hosting::Ixrodor.Program;
	using ControlForm = hosting::Ixrodor.ControlForm;
	using Database = hosting::Ixrodor.Database;
	using Settings = hosting::Ixrodor.Configuration.Settings;

	/// <summary>
	/// The hosting program's ControlForm in a temporary working folder (settings.xml and hosting.db
	/// are kept there), with the stand-in server as the P2P lobby.
	/// </summary>
	[Collection(StandInServer.Collection)]
	public class HostingJobTests : IDisposable
	{
		/// <summary>
		/// Board address typed into the URI box; the tests expect the resulting row's first column
		/// to read livenhk.
		/// </summary>
		const string Nhk = "NHK: http://live23.2ch.net/livenhk/";
		/// <summary>
		/// The tests check hosting.db and settings-1.xml by relative path, so they rely on this
		/// folder being the working folder.
		/// </summary>
		readonly WorkingFolder folder = new WorkingFolder();
		/// <summary>
		/// xUnit makes one instance per test, so each test's node listens on its own free port.
		/// </summary>
		readonly int port;

		public HostingJobTests(StandInServer server)
		{
			// Fresh settings and a database made with false, so state from an earlier test does
			// not carry over; the logging test swaps in one made with true.
			Program.Settings = new Settings();
			Program.Database = new Database(false);
			port = StandInServer.FreePort();
		}

		public void Dispose()
		{
			// Static flag, switched off so later tests in the collection do not inherit it.
			DataManager.AcceptAllReplies = false;
			folder.Dispose();
		}

		/// <summary>
		/// Runs a test's windows on a thread of their own, which closes them (and so stops their
		/// nodes) at the end.
		/// </summary>
		static void Ui(Action body)
		{
			// Kept here because an exception on the worker thread would not reach xUnit; it is
			// rethrown after the join with ExceptionDispatchInfo, which keeps its original stack
			// trace.
			Exception error = null;
			var ui = new Thread(() =>
			{
				try
				{
					body();
				}
				catch (Exception e)
				{
					error = e;
				}
				// Runs whether the body passed or failed, so nodes started by a failing test still
				// stop before the next test runs.
				foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
					form.Close();
			});
			ui.Start();
			// A body that hangs past 60 seconds fails the test here instead of blocking the run.
			Assert.True(ui.Join(TimeSpan.FromSeconds(60)));
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}

		static void Until(Func<bool> done)
		{
			var watch = Stopwatch.StartNew();
			// Pumps messages on the window thread between checks, so the form's events and counter
			// updates can run while the test waits; gives up after 20 seconds, checking every 20
			// ms.
			while (!done())
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20));
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		static ControlForm Open()
		{
			var form = new ControlForm();
			form.Show();
			return form;
		}

		static ListView List(ControlForm form)
		{
			// The true argument makes Find search nested controls; indexing [0] throws if no
			// control named nodelist exists.
			return (ListView)form.Controls.Find("nodelist", true)[0];
		}

		static void Start(ControlForm form, string uri, int port)
		{
			// Fills the URI and port fields and clicks start the way a user would.
			form.Controls.Find("uribox", true)[0].Text = uri;
			((NumericUpDown)form.Controls.Find("portnum", true)[0]).Value = port;
			((Button)form.Controls.Find("startbutton", true)[0]).PerformClick();
		}

		/// <summary>
		/// A successful loopback TCP connect counts as proof that something listens on port; the
		/// client is disposed at once.
		/// </summary>
		static bool Listening(int port)
		{
			try
			{
				using (new TcpClient("127.0.0.1", port))
					return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		[Fact]
		public void StartsANodeForABoardAndASecondStartExitsAtOnce()
		{
			Ui(() =>
			{
				var form = Open();
				Start(form, Nhk, port);
				// Single fails the test unless exactly one row was added.
				var row = List(form).Items.Cast<ListViewItem>().Single();
				Assert.Equal("livenhk", row.SubItems[0].Text);
				Assert.Equal(port.ToString(), row.SubItems[1].Text);
				Assert.True(Listening(port));
				Assert.Equal(port, Program.Settings.SiteList.Single().Port);

				var exe = Path.Combine(Path.GetDirectoryName(typeof(ControlForm).Assembly.Location), "Ixrodor.Hosting.exe");
				// Both processes run with --log in the working folder, so they share its
				// hosting.db.
				var info = new ProcessStartInfo("mono", "\"" + exe + "\" --log") { UseShellExecute = false, WorkingDirectory = folder.Path };
				using (var first = Process.Start(info))
					try
					{
						// hosting.db is made after the first start has passed the mutex.
						Until(() => File.Exists("hosting.db"));
						// The second process must exit within 10 seconds while the first keeps
						// running.
						using (var second = Process.Start(info))
							Assert.True(second.WaitForExit(10000));
						Assert.False(first.HasExited);
					}
					finally
					{
						// Killed in finally so a failed assertion does not leave the first process
						// running.
						first.Kill();
						first.WaitForExit();
					}
			});
		}

		[Fact]
		public void CountersMoveWhenAPeerConnectsAndCommentsPass()
		{
			Ui(() =>
			{
				var form = Open();
				Start(form, Nhk, port);
				var row = List(form).Items[0];
				// Joins the texts of the columns after name and port; the comment below names the
				// seven values in order.
				Func<string> counters = () => string.Join(" ", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(2).Select(s => s.Text));
				using (var peer = new PeerManager(Guid.NewGuid(), new BoardKey("2ch.net", "livenhk"), -1))
				{
					var established = new ManualResetEventSlim();
					peer.OnEstablishedSession += session => established.Set();
					peer.RegisterNode(new IPEndPoint(IPAddress.Loopback, port), DateTime.UtcNow);
					peer.StartToCollaborate();
					// received comments, received packets, cache hits, accepted, requested, shut down, broken
					Until(() => established.IsSet && counters() == "0 0 0 1 0 0 0");

					var key = new ArticleKey("2ch.net", "livenhk", "1300001000");
					var comment = new Comment(1, DateTime.UtcNow, new[] { "一" }, new[] { "名無し", "" }, CommentType.Normal);
					peer.Broadcast(null, key, comment);
					peer.Broadcast(null, key, comment);
					// The same comment broadcast twice gives 1 received comment, 2 received
					// packets and 1 cache hit: the second copy counts as a hit, not a new comment.
					Until(() => counters() == "1 2 1 1 0 0 0");
				}
				// Disposing the peer ends its session, so accepted drops back to 0 and shut down
				// becomes 1.
				Until(() => counters() == "1 2 1 0 0 1 0");
			});
		}

		[Fact]
		public void StopsANodeFromTheContextMenu()
		{
			Ui(() =>
			{
				var list = List(Open());
				Start((ControlForm)list.FindForm(), Nhk, port);
				// A peer is connected while the node stops.
				using (var peer = new PeerManager(Guid.NewGuid(), new BoardKey("2ch.net", "livenhk"), -1))
				{
					peer.RegisterNode(new IPEndPoint(IPAddress.Loopback, port), DateTime.UtcNow);
					peer.StartToCollaborate();
					// Sub-item 5 is the accepted count, because name and port come first, so this
					// waits for the peer's session.
					Until(() => list.Items[0].SubItems[5].Text == "1");
					list.Items[0].Selected = true;
					// The menu item acts on the selected row, hence the selection first.
					list.ContextMenuStrip.Items["StopPeerMenuItem"].PerformClick();
				}
				// Checked straight after the click, while the port is polled because it may close
				// later.
				Assert.Empty(list.Items);
				Until(() => !Listening(port));
			});
		}

		[Fact]
		public void SitesAreKeptInSettingsAndStartedAgainAtTheNextRun()
		{
			Ui(() =>
			{
				var form = Open();
				Start(form, Nhk, port);
				// Written twice; the second write is expected to leave settings-1.xml beside the
				// current file.
				Assert.True(Program.Settings.Write());
				Assert.True(Program.Settings.Write());
				form.Close();
				Assert.True(File.Exists("settings-1.xml"));
				Until(() => !Listening(port));

				// Reading the settings back and opening a new form must start the recorded site
				// again on the same port without pressing start.
				Program.Settings = Settings.Read();
				form = Open();
				Assert.Equal(port.ToString(), List(form).Items.Cast<ListViewItem>().Single().SubItems[1].Text);
				Assert.True(Listening(port));
			});
		}

		[Fact]
		public void WithLogStartExitAndPeerEventsAreInTheDatabase()
		{
			Ui(() =>
			{
				// Replaced with a database made with true, which this test expects to record
				// events in hosting.db.
				Program.Database = new Database(true);
				var form = Open();
				Start(form, Nhk, port);
				// 127.0.0.1 is left out of the log, so the peer comes from 127.0.0.2.
				using (var client = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
				{
					client.Connect(IPAddress.Loopback, port);
					var stream = client.GetStream();
					// Bytes 1 and 14 are the protocol version as in PeerJobTests.Handshake,
					// followed by four integers in network order and a random 16-byte id.
					stream.Write(new byte[] { 1, 14 }, 0, 2);
					foreach (int v in new[] { 2, 18, 0, 0 })
						stream.WriteIntAsNetworkOrder(v);
					stream.Write(Guid.NewGuid().ToByteArray(), 0, 16);
					// Waits for the node's 34-byte reply: 2 bytes, then two 16-byte values.
					Assert.NotNull(stream.ReadBytes(2 + 16 + 16));
					// A listening port line of -1, which in PeerJobTests ends the handshake with
					// an established session.
					stream.Write(new byte[] { (byte)'-', (byte)'1', (byte)'\n' }, 0, 3);
					Until(() => List(form).Items[0].SubItems[5].Text == "1");
				}
				// Leaving the using block closes the socket; the disconnect must reach the
				// database before it is disposed.
				Until(() => Query("SELECT count(*) FROM DisconnectEvent") == "1");
				Program.Database.Dispose();
				// Read after disposal, since the exit event is expected only once the database is
				// disposed.
				Assert.Equal("start,exit", Query("SELECT group_concat(Message) FROM ProgramEvent"));
				// The connection came in from the peer, so it must be logged as passive.
				Assert.Equal("1", Query("SELECT count(*) FROM ConnectEvent WHERE Passive"));
			});
		}

		static string Query(string sql)
		{
			// Opens hosting.db in the working directory with a new connection per query;
			// ExecuteScalar gives the first column of the first row, which is turned into a
			// string.
			using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=hosting.db"))
			{
				conn.Open();
				using (var cmd = conn.CreateCommand())
				{
					cmd.CommandText = sql;
					return Convert.ToString(cmd.ExecuteScalar());
				}
			}
		}
	}
}
