using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Frontend;
using Ixrodor.Frontend.Configuration;
using Ixrodor.Frontend.Views.OverlayGdi;
using Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners;
using Ixrodor.Tests.Data;
using Ixrodor.Tests.Providers;
using Ixrodor.Visualite;
using Xunit;

namespace Ixrodor.Tests.Overlay
{
	/// <summary>
	/// The overlay window following thread 1500000000 of a board on the stand-in server, opened by
	/// the start window's CreateLiveWindow, on its own UI thread, with the comment delay fixed at one
	/// second.
	/// </summary>
	sealed class OverlayRun : IDisposable
	{
		public const string Key = "1500000000";
		public readonly Live Live;
		public readonly OverlayForm Form;
		readonly StandInServer server;
		readonly Thread ui;

		public OverlayRun(StandInServer server, string board, Action<Preferences> configure = null)
		{
			this.server = server;
			Live = new Live(server, board, Key + ".dat<>実況 (1)\n");
			Live.Post(Key, Live.Line("1", 60));
			Program.Preferences = new Preferences();
			if (configure != null)
				configure(Program.Preferences);
			OverlayForm form = null;
			var ready = new ManualResetEvent(false);
			ui = new Thread(() =>
			{
				var manager = new DataManager(Live.Board);
				var info = Live.Info(Key);
				manager.PrepareFetch(info);
				manager.ChannelManager.Duration = TimeSpan.FromSeconds(5);
				manager.PreparePeer(Guid.NewGuid());
				form = (OverlayForm)typeof(StartupForm).GetMethod("CreateLiveWindow", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { manager });
				form.DataScheduler.SetManualDelay(TimeSpan.FromSeconds(1));
				// A comment read a poll after it is posted can come later than the delay allows and be
				// dropped as late; the tests' comments are all shown, whenever the poll falls.
				form.DataScheduler.ScheduleAllComments = true;
				manager.StartFetch(info.GetArticle());
				form.Shown += (s, e) => ready.Set();
				Application.Run(form);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			Assert.True(ready.WaitOne(TimeSpan.FromSeconds(30)));
			Form = form;
		}

		/// <summary>
		/// Adds a comment by poster id to the thread, posted now.
		/// </summary>
		public void Post(string id, params string[] lines)
		{
			server.Write("live23.2ch.net/" + Live.Name + "/dat/" + Key + ".dat", string.Format("名無し<><>{0:yyyy/MM/dd}(日) {0:HH:mm:ss.ff} ID:{1}<> {2} <>\n",
				DateTime.UtcNow.AddHours(9), id, string.Join(" <br> ", lines)), "shift_jis", true);
		}

		public T Get<T>(string field)
		{
			return Field<T>(Form, field);
		}

		/// <summary>
		/// A private field of a window or control.
		/// </summary>
		internal static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		public void Do(Action action)
		{
			Form.Invoke(action);
		}

		/// <summary>
		/// The overlay's one visualet of that type.
		/// </summary>
		public T Child<T>()
		{
			return ChildrenOf<T>(Form.Motherlet).Single();
		}

		/// <summary>
		/// The children of that type (read while the animator's thread may change them: retried).
		/// </summary>
		public static T[] ChildrenOf<T>(Visualet parent)
		{
			for (;;)
				try
				{
					return parent.Children.OfType<T>().ToArray();
				}
				catch (InvalidOperationException)
				{
				}
		}

		/// <summary>
		/// Clicks the main menu's item of that text (searched through the submenus).
		/// </summary>
		public void Click(string text)
		{
			Do(() => Items(Get<ContextMenuStrip>("contextMenu").Items).First(i => i.Text == text).PerformClick());
		}

		static IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items)
		{
			foreach (var item in items.OfType<ToolStripMenuItem>())
			{
				yield return item;
				foreach (var child in Items(item.DropDownItems))
					yield return child;
			}
		}

		/// <summary>
		/// The live designer drawing the comments now.
		/// </summary>
		public LiveDesigner Designer
		{
			get { return ChildrenOf<LiveDesigner>(Form.Motherlet).LastOrDefault(); }
		}

		/// <summary>
		/// The comment on the window whose first line starts with body, or null.
		/// </summary>
		public LiveMessage Comment(string body)
		{
			var designer = Designer;
			if (designer == null)
				return null;
			var window = (Visualet)typeof(FlowDesigner).GetField("virtwnd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(designer);
			return ChildrenOf<LiveMessage>(window).FirstOrDefault(m => m.Tag != null && m.Tag.Body[0].StartsWith(body));
		}

		public void Dispose()
		{
			if (Form.IsHandleCreated)
				Do(() => Form.Close());
			Assert.True(ui.Join(TimeSpan.FromSeconds(30)));
		}
	}
}
