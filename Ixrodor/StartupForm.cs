/*
 * A WinForms startup window that lists the boards from every provider's board menu. Each row shows
 * the board's top article and comment count. The BackgroundWorker threadLoadThreads fills these
 * columns at load and then on each timer tick, every 300000 ms (5 minutes). Double-clicking a row
 * builds a DataManager, opens the live window of the preferred mode, minimizes this form and stops
 * the timer. When the live window closes, RestoreState brings the form back and resumes
 * refreshing. The form's normal-state bounds are saved to the preferences as it moves or resizes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ixrodor.Frontend;
using Ixrodor.Providers;

namespace Ixrodor
{
	public class StartupForm : System.Windows.Forms.Form, IStartupForm
	{
		/// <summary>
		/// The open live window, or null when there is none. RestoreState and FormClosing both
		/// depend on this null check.
		/// </summary>
		ILiveWindow OverlayForm;
		private System.ComponentModel.IContainer components;
		private System.ComponentModel.BackgroundWorker threadLoadThreads;
		private Panel panel2;
		private TextBox textBox1;
		private CheckBox becomeserver;
		private Timer timer1;
		private Panel panel1;
		private ListView threadlist;
		private ColumnHeader columnHeader4;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader2;

		void ApplySetting(ref int field, int value)
		{
		}

		public StartupForm()
		{
			InitializeComponent();

			this.DesktopBounds
				= Program.Preferences.MainWindowPref.GetProperBounds(this.DesktopBounds);

			// The boards of every provider's board menu (the Bookmarks provider gives those of
			// boardlist.xml), read on a pool thread: on Mono a web request begun on the UI thread
			// completes through that thread, which would be waiting here.
			var boardmenu = Task.Run(() => Provider.Providers.SelectMany(ReadBoardMenu).ToArray()).Result;
			// Row layout: SubItems[0] is the board name, [1] the title, [2] the top article's
			// title and [3] its comment count. The worker fills [2] and [3].
			foreach (var boardentry in boardmenu) {
				var item = this.threadlist.Items.Add(boardentry.Desc.Name);
				item.Tag = boardentry.GetBoard();
				item.SubItems.Add(boardentry.Title);
				item.SubItems.Add("");
				item.SubItems.Add("");
				item.SubItems.Add("");
				// A null Tag means no top article has loaded yet, so a double-click fetches one.
				item.SubItems[2].Tag = null;
			}
		}

		/// <summary>
		/// A provider whose board menu cannot be read gives no boards.
		/// </summary>
		static IEnumerable<BoardInfo> ReadBoardMenu(Provider provider)
		{
			try {
				return provider.CreateBoardMenu();
			} catch {
				return new BoardInfo[0];
			}
		}

		private void threadLoadThreads_DoWork(object sender, DoWorkEventArgs e)
		{
			try {
				// The ListView is read and written only through Invoke. The slow snapshot fetch
				// runs on the worker thread. Any exception ends the pass silently.
				for (int i = 0; i < threadlist.Items.Count; i++) {
					ListViewItem item = null;
					// Invoke is synchronous, so the captured i is still the current index when the
					// lambda runs.
					threadlist.Invoke((System.Windows.Forms.MethodInvoker)(
						() => item = this.threadlist.Items[i]));

					var board = (Board)item.Tag;
					var articles = board.CreateSnapshot().Menu;
					threadlist.Invoke(
						(System.Windows.Forms.MethodInvoker)
						  delegate
						  {
							  // A failed read is shown as a timeout, an empty list as not available.
							  if (!articles.HasResponse) {
								  item.SubItems[2].Text = "#TIMEOUT#";
								  item.SubItems[3].Text = "?";
							  }
							  else if (!articles.Any()) {
								  item.SubItems[2].Text = "#N/A#";
								  item.SubItems[3].Text = "?";
							  }
							  else {
								  var top = articles.First();
								  item.SubItems[2].Tag = top;
								  item.SubItems[2].Text = top.Title;
								  item.SubItems[3].Text = top.CommentCount.ToString();
							  }
						  });
				}
			} catch { }
		}

		private void StartupForm_Load(object sender, EventArgs e)
		{
			// The worker reads the list through Invoke, which needs the window's handle.
			this.threadLoadThreads.RunWorkerAsync();
			// Saved images past the days to hold them go at start, when the preferences say so.
			ImageFileManager.DeleteExpiredImages(this);
		}

		private void threadlist_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// LiveWindowPref.Bounds is set from this form's DesktopBounds through GetProperBounds.
			Program.Preferences.LiveWindowPref.Bounds
				= Program.Preferences.LiveWindowPref.GetProperBounds(this.DesktopBounds);

			var board = (Board)threadlist.FocusedItem.Tag;
			ArticleInfo article;

			if (threadlist.FocusedItem.SubItems[2].Tag != null) {
				article = (ArticleInfo)threadlist.FocusedItem.SubItems[2].Tag;
			}
			else {
				// Runs on a pool thread for the same reason as in the constructor. First throws if
				// the menu is empty.
				article = Task.Run(() => board.CreateSnapshot()).Result.Menu.First();
			}

			var manager = new DataManager(board);
			manager.PrepareFetch(article);
			// Only in server mode does the node also listen for peers.
			if (becomeserver.Checked) {
				manager.PreparePeer(Guid.NewGuid(), DataManager.DefaultListenPort);
			}
			else {
				manager.PreparePeer(Guid.NewGuid());
			}
			// The window subscribes to the manager before the comments start to come.
			this.OverlayForm = CreateLiveWindow(manager);
			this.OverlayForm.FormClosed += (s, ev) => RestoreState();
			// Fetching, peering and collaboration start in that order, after the manager is
			// prepared and the window is created.
			manager.StartFetch(article.GetArticle());
			manager.StartPeering();
			manager.StartToCollaborate();
			this.OverlayForm.Show();
			// The timer stays off while a live window is open, and RestoreState turns it back on.
			timer1.Enabled = false;

			WindowState = FormWindowState.Minimized;
		}

		/// <summary>
		/// The live window of the mode chosen in the preferences.
		/// </summary>
		static ILiveWindow CreateLiveWindow(DataManager manager)
		{
			// A mode without a case throws NotSupportedException with the mode in its message.
			var mode = Program.Preferences.MainWindow.LiveChatMode;
			switch (mode) {
			// Overlay: Views.OverlayGdi.OverlayForm, Balloon: Views.BulletinBoard.BalloonForm,
			// Bbs: Views.BrowseView.BbsForm2, each as it is built.
			case LiveChatMode.Overlay: return new Frontend.Views.OverlayGdi.OverlayForm(manager, new Frontend.Views.OverlayGdi.Visualets.Motherlet(manager));
			case LiveChatMode.Balloon: return new Frontend.Views.BulletinBoard.BalloonForm(manager);
			case LiveChatMode.Bbs: return new Frontend.Views.BrowseView.BbsForm2(manager);
			default:
				throw new NotSupportedException("ライブチャットのウインドウ (" + mode + ") がありません。");
			}
		}
		/// <summary>
		/// Acts only while a live window is recorded. It clears the record, refreshes at once
		/// through timer1_Tick, and then restarts the periodic refresh.
		/// </summary>
		public void RestoreState()
		{
			if (OverlayForm != null) {
				WindowState = FormWindowState.Normal;
				OverlayForm = null;
				timer1_Tick(null, null);
				timer1.Enabled = true;
			}
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			try {
				// A refresh is skipped while a pass is still running. Any exception from starting
				// one is ignored.
				if (!this.threadLoadThreads.IsBusy) {
					this.threadLoadThreads.RunWorkerAsync();
				}
			} catch { }
		}


		private void StartupForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			Program.Preferences.LiveWindowPref.Bounds
				= Program.Preferences.LiveWindowPref.GetProperBounds(this.DesktopBounds);
			// The field is cleared before Close, so the FormClosed handler's call to RestoreState
			// finds null and does nothing while this form is closing.
			if (OverlayForm != null) {
				var c = OverlayForm;
				OverlayForm = null;
				c.Close();
			}
		}
		private void StartupForm_Move(object sender, EventArgs e)
		{
			// Wired to both Move and Resize; only normal-state bounds are saved, so minimized or
			// maximized bounds are not remembered. The layout of InitializeComponent (scaled to the
			// system font) resizes the form before the saved bounds are read, and is not saved.
			if (this.IsHandleCreated && WindowState == FormWindowState.Normal) {
				Program.Preferences.MainWindowPref.Bounds = this.DesktopBounds;
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			// components owns timer1, so disposing it also stops the timer.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.Label label1;
			System.Windows.Forms.Label label2;
			this.components = new System.ComponentModel.Container();
			this.threadLoadThreads = new System.ComponentModel.BackgroundWorker();
			this.panel2 = new System.Windows.Forms.Panel();
			this.becomeserver = new System.Windows.Forms.CheckBox();
			label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			label2 = new System.Windows.Forms.Label();
			this.threadlist = new System.Windows.Forms.ListView();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// threadLoadThreads
			// 
			this.threadLoadThreads.DoWork += new System.ComponentModel.DoWorkEventHandler(this.threadLoadThreads_DoWork);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.becomeserver);
			this.panel2.Controls.Add(label1);
			this.panel2.Controls.Add(this.textBox1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 527);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(679, 52);
			this.panel2.TabIndex = 10;
			// 
			// becomeserver
			// 
			this.becomeserver.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.becomeserver.AutoSize = true;
			this.becomeserver.Location = new System.Drawing.Point(542, 24);
			this.becomeserver.Name = "becomeserver";
			this.becomeserver.Size = new System.Drawing.Size(123, 16);
			this.becomeserver.TabIndex = 14;
			this.becomeserver.Text = "サーバとして公開する";
			this.becomeserver.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(10, 7);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(187, 12);
			label1.TabIndex = 13;
			label1.Text = "P2PエントリサーバのURI （変更不可）：";
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.Font = new System.Drawing.Font("Lucida Console", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.textBox1.Location = new System.Drawing.Point(12, 22);
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(516, 19);
			this.textBox1.TabIndex = 12;
			this.textBox1.Text = "http://entry-server.example/nicort/query/";
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 300000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(label2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(679, 37);
			this.panel1.TabIndex = 0;
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(13, 13);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(511, 12);
			label2.TabIndex = 0;
			label2.Text = "実況したい板をダブルクリックしてください。（表示中のスレは参考です。実況中は自動的にスレを選択します。）";
			// 
			// threadlist
			// 
			this.threadlist.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4,
            this.columnHeader1,
            this.columnHeader5,
            this.columnHeader2});
			this.threadlist.Dock = System.Windows.Forms.DockStyle.Fill;
			this.threadlist.Font = new System.Drawing.Font("MS UI Gothic", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.threadlist.FullRowSelect = true;
			this.threadlist.GridLines = true;
			this.threadlist.Location = new System.Drawing.Point(0, 37);
			this.threadlist.Name = "threadlist";
			this.threadlist.Size = new System.Drawing.Size(679, 490);
			this.threadlist.TabIndex = 12;
			this.threadlist.UseCompatibleStateImageBehavior = false;
			this.threadlist.View = System.Windows.Forms.View.Details;
			this.threadlist.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.threadlist_MouseDoubleClick);
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "板名";
			this.columnHeader4.Width = 105;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "タイトル";
			this.columnHeader1.Width = 130;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "代表スレ";
			this.columnHeader5.Width = 364;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "レス数";
			this.columnHeader2.Width = 76;
			// 
			// StartupForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(679, 579);
			this.Controls.Add(this.threadlist);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel2);
			this.Name = "StartupForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Nicort";
			this.Load += new System.EventHandler(this.StartupForm_Load);
			this.Move += new System.EventHandler(this.StartupForm_Move);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StartupForm_FormClosing);
			this.Resize += new System.EventHandler(this.StartupForm_Move);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
