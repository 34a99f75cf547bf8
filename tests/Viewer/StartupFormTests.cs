/*
 * Checks that StartupForm opens at the saved window bounds and fills each bookmarked board's row
 * with its first thread title and comment count from the StandInServer fixture's subject.txt. The
 * form runs its own message loop on an STA thread. A timer polls the list until the thread column
 * is filled, copies the row and closes the form, which ends the loop and lets the test thread
 * join.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Frontend.Configuration;
using Ixrodor.Tests.Providers;
using Xunit;

namespace Ixrodor.Tests.Viewer
{
	[Collection(StandInServer.Collection)]
	public class StartupFormTests
	{
		readonly StandInServer server;

		public StartupFormTests(StandInServer server)
		{
			this.server = server;
		}

		[Fact]
		public void BoardListShowsEachBoardsTopThreadWhereTheWindowWasLeft()
		{
			using (new WorkingFolder())
			{
				server.Write("live23.2ch.net/livenhk/subject.txt", "1300000000.dat<>実況スレ (12)\n1300000100.dat<>次スレ (1)\n", "shift_jis");
				// StartupForm reads boardlist.xml from the working folder that WorkingFolder
				// switched to.
				File.WriteAllText("boardlist.xml", "<bookmark><board title=\"番組ch(NHK)\" url=\"http://live23.2ch.net/livenhk/\" /></bookmark>");
				Program.Preferences = new Preferences();
				Program.Preferences.MainWindowPref.Bounds = new Rectangle(120, 90, 700, 500);
				string[] row = null;
				var bounds = Rectangle.Empty;
				var ui = new Thread(() =>
				{
					var form = new StartupForm();
					// Bounds are taken right after construction, before the form is shown.
					bounds = form.DesktopBounds;
					var list = form.Controls.OfType<ListView>().Single();
					var timer = new System.Windows.Forms.Timer { Interval = 100 };
					timer.Tick += (sender, e) =>
					{
						var item = list.Items.Cast<ListViewItem>().First(i => i.Text == "livenhk");
						// The thread column stays empty until the subject.txt download finishes,
						// so the tick returns and waits for the next one.
						if (item.SubItems[3].Text.Length == 0)
							return;
						row = item.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(4).Select(s => s.Text).ToArray();
						timer.Stop();
						form.Close();
					};
					timer.Start();
					Application.Run(form);
				});
				ui.SetApartmentState(ApartmentState.STA);
				ui.Start();
				// row and bounds are read only after the UI thread has ended. The 30-second bound
				// keeps a hung form from stalling the run.
				Assert.True(ui.Join(TimeSpan.FromSeconds(30)));
				Assert.Equal(new[] { "livenhk", "番組ch(NHK)", "実況スレ", "12" }, row);
				Assert.Equal(new Rectangle(120, 90, 700, 500), bounds);
			}
		}
	}
}
