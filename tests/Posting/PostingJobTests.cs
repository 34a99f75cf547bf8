/*
 * Posts comments through PostingManager's posting window on a thread served by StandInServer and
 * checks how they come back through the DataScheduler: marked as mine, marked as replies to mine,
 * or refused by the board. Join hooks the scheduler's enqueue event so each message is marked by
 * the posting manager and kept in a shared list, which Taken polls under a lock. Ui runs a window
 * thread whose timers run queued actions and record, then close, message boxes, so the test thread
 * drives the posting window only through Ui.Do.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Frontend.Configuration;
using Ixrodor.Frontend.Views;
using Ixrodor.Frontend.Views.OverlayView;
using Ixrodor.Tests.Data;
using Ixrodor.Tests.Providers;
using Xunit;
using static Ixrodor.Tests.Data.Live;

namespace Ixrodor.Tests.Posting
{
	[Collection(StandInServer.Collection)]
	public class PostingJobTests
	{
		readonly StandInServer server;

		public PostingJobTests(StandInServer server)
		{
			this.server = server;
			// A fresh Preferences per test, which TreatAsMyComment and TreatAsReplyToMe read
			// later.
			Program.Preferences = new Preferences();
		}

		/// <summary>
		/// A live window's posting manager as the overlay joins it: each comment its scheduler takes
		/// is marked as mine or as a reply to me, and kept in taken.
		/// </summary>
		static PostingManager Join(DataManager manager, DataScheduler scheduler, List<Message> taken)
		{
			var post = new PostingManager(manager.ChannelManager, scheduler);
			scheduler.OnEnqueue += (ref Message message, bool timeover) =>
			{
				// The handler runs off the test thread, so taken is locked both here and where the
				// test reads it.
				message.MyComment = post.CheckAndRemove(message.ArticleKey, message);
				message.ReplyToMe = post.PointsToPostedComment(message.ArticleKey, message.Body);
				lock (taken)
					taken.Add(message);
			};
			return post;
		}

		static Message Taken(List<Message> taken, string body)
		{
			// Waits up to 20 seconds for a message whose first line is body; Single then fails if
			// two match.
			Assert.True(Wait(() => { lock (taken) return taken.Any(m => m.Body[0] == body); }, 20), body + " not taken");
			lock (taken)
				return taken.Single(m => m.Body[0] == body);
		}

		[Fact]
		public void PostedCommentComesBackAsMine()
		{
			var live = new Live(server, "postmine", "1600000000.dat<>実況スレ (1)\n");
			live.Post("1600000000", Line("一", 3600));
			using (var manager = new DataManager(live.Board))
			using (var scheduler = live.Follow(manager, "1600000000"))
			using (var ui = new Ui())
			{
				var taken = new List<Message>();
				var post = Join(manager, scheduler, taken);
				// Posting starts only after the channel's first reads have finished.
				live.WaitFirstReads(manager.ChannelManager);
				string left = ui.Do(() =>
				{
					post.Show(ui.Owner);
					return ui.Post("書いた");
				});

				// A sent post leaves the body empty.
				Assert.Equal("", left);
				Message mine = Taken(taken, "書いた");
				Assert.True(Program.Preferences.TreatAsMyComment(mine));
				// The opening post is number 1, so the posted comment is number 2.
				Assert.Equal(2, mine.Number);
			}
		}

		[Fact]
		public void ReplyFromTheMenuAnchorsTheCommentAndRepliesToMineAreMarked()
		{
			var live = new Live(server, "postreply", "1600001000.dat<>実況スレ (1)\n");
			live.Post("1600001000", Line("前", 3600));
			using (var manager = new DataManager(live.Board))
			using (var scheduler = live.Follow(manager, "1600001000"))
			using (var ui = new Ui())
			{
				var taken = new List<Message>();
				var post = Join(manager, scheduler, taken);
				live.WaitFirstReads(manager.ChannelManager);
				live.Post("1600001000", Line("一", 0));
				// The new post 2 must be taken before the reply to it is written.
				Message first = Taken(taken, "一");
				ui.Do(() =>
				{
					post.ShowForReply(ui.Owner, first);
					return ui.Post("それな");
				});
				// ShowForReply puts an anchor to the chosen comment's number in the body, so the
				// post comes back as two lines, >>2 and the text.
				Message mine = Taken(taken, ">>2");
				Assert.Equal(new[] { ">>2", "それな" }, mine.Body);
				Assert.True(Program.Preferences.TreatAsMyComment(mine));

				// Escaped as they are in the dat file, these come back as >>2 and >>3; only >>3
				// points at the posted comment, which is number 3.
				live.Post("1600001000", Line("&gt;&gt;2 違う", 0), Line("&gt;&gt;3 おまえ", 0));
				Assert.False(Program.Preferences.TreatAsReplyToMe(Taken(taken, ">>2 違う")));
				Assert.True(Program.Preferences.TreatAsReplyToMe(Taken(taken, ">>3 おまえ")));
			}
		}

		[Fact]
		public void EmptyMessageIsNotSentAndTheBoardsRefusalIsShown()
		{
			var live = new Live(server, "postsamba", "1600002000.dat<>実況スレ (1)\n");
			live.Post("1600002000", Line("一", 3600));
			// BBS_SAMBATIME=60 in the board's settings is what the second quick post below runs
			// into.
			server.Write("live23.2ch.net/postsamba/SETTING.TXT", "BBS_SAMBATIME=60\n", "shift_jis");
			var dat = Path.Combine(server.Data, "live23.2ch.net/postsamba/dat/1600002000.dat");
			using (var manager = new DataManager(live.Board))
			using (live.Follow(manager, "1600002000"))
			using (var ui = new Ui())
			{
				var post = new PostingManager(manager.ChannelManager);
				live.WaitFirstReads(manager.ChannelManager);
				ui.Do(() =>
				{
					post.Show(ui.Owner);
					return ui.Post(" \r\n  \r\n");
				});
				// A body of only spaces and line breaks sends nothing: the dat still has one line
				// and no message box appears.
				Assert.Equal(1, File.ReadAllLines(dat).Length);
				Assert.Empty(ui.Boxes);

				ui.Do(() => ui.Post("一回目"));
				// The second post within 60 seconds is refused: its text stays in the body, a
				// message box shows the refusal, and the dat gains only the first post.
				string left = ui.Do(() => ui.Post("二回目"));

				Assert.Equal("二回目", left);
				Assert.Equal(new[] { "書き込み失敗: 60秒規制です。" }, ui.Boxes);
				Assert.Equal(2, File.ReadAllLines(dat).Length);
				Assert.Equal("False 連投" + Environment.NewLine + "規制中", ui.Do(() =>
				{
					var button = Ui.Find<Button>(ui.Owner.OwnedForms.OfType<PostingForm>().Single(), "postComment");
					return button.Enabled + " " + button.Text;
				}));
			}
		}
	}
	/// <summary>
	/// A window thread with an owner window, as a live window is. One timer runs the test's
	/// actions (on Mono a form shown from Control.Invoke can't be closed), another keeps the
	/// message boxes shown as "caption: text" and closes them.
	/// </summary>
	sealed class Ui : IDisposable
	{
		/// <summary>
		/// Set on the window thread before ready is signalled, so it is in place when the
		/// constructor returns.
		/// </summary>
		public Form Owner;
		public readonly List<string> Boxes = new List<string>();
		readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();
		readonly Thread thread;

		public Ui()
		{
			var ready = new ManualResetEvent(false);
			thread = new Thread(() =>
			{
				Owner = new Form();
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (sender, e) =>
				{
					// Message boxes are found by type name and their text read from a private
					// field; each is recorded and closed so a modal box does not stall the test.
					foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
					{
						var text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						Boxes.Add(box.Text + ": " + text.GetValue(box));
						box.Close();
					}
				};
				var run = new System.Windows.Forms.Timer { Interval = 100 };
				run.Tick += (sender, e) =>
				{
					Action action;
					// At most one queued action runs per 100 ms tick.
					if (actions.TryDequeue(out action))
						action();
				};
				// Both timers start and ready is set once the owner loads, so the constructor
				// returns only after the window thread is pumping messages.
				Owner.Load += (sender, e) => { timer.Start(); run.Start(); ready.Set(); };
				Application.Run(Owner);
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			ready.WaitOne();
		}

		public T Do<T>(Func<T> func)
		{
			var done = new ManualResetEvent(false);
			T result = default(T);
			Exception error = null;
			actions.Enqueue(() =>
			{
				try { result = func(); }
				catch (Exception ex) { error = ex; }
				done.Set();
			});
			// Fails after 30 seconds if the action never ran; an exception from it is thrown again
			// wrapped, with the original as its inner exception.
			Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
			if (error != null)
				throw new Exception("on the window thread", error);
			return result;
		}

		public static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// Types the message at the caret of the open posting window, clicks its post button and
		/// gives back what is left in the body.
		/// </summary>
		public string Post(string text)
		{
			var form = Owner.OwnedForms.OfType<PostingForm>().Single();
			var body = Find<TextBox>(form, "body");
			// SelectedText inserts at the caret and replaces any selection, so text already in the
			// body, such as a reply anchor, stays around it.
			body.SelectedText = text;
			Find<Button>(form, "postComment").PerformClick();
			return body.Text;
		}

		public void Dispose()
		{
			Do(() =>
			{
				// Owned forms close before the owner, and closing the owner ends Application.Run
				// so the join below can finish.
				foreach (var form in Owner.OwnedForms)
					form.Close();
				Owner.Close();
				// Do needs a Func, hence the unused return value.
				return 0;
			});
			thread.Join();
		}
	}
}
