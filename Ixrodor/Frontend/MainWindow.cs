/*
 * Lists boards, filters them by keywords, shows a board's threads and opens a live chat form,
 * either OverlayForm or BbsForm, for a chosen thread, then minimizes itself. At startup it
 * refreshes the board list on a pool thread and checks the official server for a newer version.
 * Each scroll of the board list restarts a 2-second StableWorker. When scrolling settles, the
 * visible rows' thread lists are fetched on pool threads. BoardViewItem and ArticleViewItem are
 * the row data contexts; BoardViewItem raises property changes around each fetch so its row shows
 * the loading state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System.Linq;
using System.Windows.Threading;
using System.Threading;
using System.Xml.Serialization;
using System.Windows.Controls.Primitives;

namespace Ixrodor.Frontend
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window, IStartupForm
	{
		/// <summary>
		/// Set by the constructor, so it refers to the most recently created instance.
		/// </summary>
		public static Window Current = null;

		/// <summary>
		/// Holds the most recently opened live chat form, overlay or BBS.
		/// </summary>
		private System.Windows.Forms.Form OverlayForm = null;
		/// <summary>
		/// Raises ReloadBoardList after scrolling has been quiet for 2 seconds; disposed in
		/// OnClosed.
		/// </summary>
		private readonly StableWorker refreshinvoker = new StableWorker(TimeSpan.FromMilliseconds(2000));
		/// <summary>
		/// Last scroll event from the board list, which ReloadBoardList uses to find the visible
		/// rows; while it is null, a reload does nothing.
		/// </summary>
		private ScrollChangedEventArgs scrollargs = null;
		
		public MainWindow()
		{
			Current = this;
			/* 前処理 */
			InitializeComponent();
			Configuration.BoardList.Read();
			UseMeCab.IsChecked = Program.Preferences.LiveWindowPref.UseMeCab;
			
			#region 板一覧の取得
			
			// The board list download runs off the UI thread, then the filter is reapplied on the
			// dispatcher so the list view is rebuilt from the new data.
			ThreadPool.QueueUserWorkItem(delegate
			{
				Service.BoardProvider.UpdateBoardList();
				this.Dispatcher.Invoke((Lambda)delegate { boardfilter_TextChanged(null, null); });
			});
			
			#endregion

			#region 裏口バージョンの確認
			
			ThreadPool.QueueUserWorkItem(delegate
				{
					var answer = Utility.QueryOfficialServer("version.txt");
					// A null answer skips the check entirely.
					if (answer != null) {
						Version newestver;
						// A reply that does not parse as a version ends the check silently.
						try {
							newestver = new Version(answer);
						} catch (ArgumentException) {
							return;
						} catch (FormatException) {
							return;
						} catch (OverflowException) {
							return;
						}
						var currentver = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

						// An older running build shows the versionstate label as is. A newer one
						// relabels it "Preliminary Version". Equal versions leave it hidden.
						if (currentver < newestver) {
							versionstate.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
								(System.Windows.Forms.MethodInvoker)delegate {
									versionstate.Visibility = System.Windows.Visibility.Visible;
								});
						} else if (currentver > newestver) {
							versionstate.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
								(System.Windows.Forms.MethodInvoker)delegate {
									versionstate.Content = "Preliminary Version";
									versionstate.Visibility = System.Windows.Visibility.Visible;
								});
						}
					}
				});
			
			#endregion
			
			/* Execution */
			refreshinvoker.ElapseTime += new EventHandler(refreshinvoker_ElapseTime);
			refreshinvoker.Start();
		}

		protected override void OnClosed(EventArgs e)
		{
			// The worker thread is stopped first; Application.Exit then closes the WinForms live
			// chat forms and their message loops.
			refreshinvoker.Dispose();
			base.OnClosed(e);
			System.Windows.Forms.Application.Exit();
		}

		/**
		 * /brd/ もしくは /bbs/ から リアルタイムスレッド開始
		 */
		private void StartLiveChat(RoutedEventArgs e, bool bbsmode)
		{
			// Starts with the board's first thread, fetching the thread list once if it is empty;
			// if it is still empty, it shows an error and returns.
			FrameworkElement it = (FrameworkElement)e.OriginalSource;
			var item = it.DataContext as BoardViewItem;
			if (item == null) return;
			var board = item.Board;
			if (board.Articles.Length == 0) board.UpdateArticleList();
			if (board.Articles.Length == 0) {
				MessageBox.Show("スレ一覧の取得に失敗しました。");
				return;
			}
			// manualmode is false here, so the form follows the board automatically rather than
			// closing when its thread is dropped.
			StartLiveChat(board, board.Articles[0], false, bbsmode);
		}

		private void boardlist_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			StartLiveChat(e, false);
		}

		private void BoardButton_Click(object sender, RoutedEventArgs e)
		{
			StartLiveChat(e, false);
		}

		private void BbsButton_Click(object sender, RoutedEventArgs e)
		{
			StartLiveChat(e, true);
		}

		private void ArticleButton_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement it = (FrameworkElement)e.OriginalSource;
			// The direct cast assumes the button's data context is a BoardViewItem.
			// ReloadArticleListButton_Click reads the board back from threadlist.Tag, so the Tag
			// must be set before that call.
			var item = (BoardViewItem)it.DataContext;
			boardpanel.Visibility = Visibility.Collapsed;
			threadpanel.Visibility = Visibility.Visible;
			threadlist.Tag = item.Board;
			ReloadArticleListButton_Click(null, null);
		}

		private void threadlist_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement it = (FrameworkElement)e.OriginalSource;
			var item = it.DataContext as ArticleViewItem;
			if (item == null) return;
			// With automatic trace unchecked, manualmode is true and the form closes once its
			// thread is dropped.
			StartLiveChat(item.Board, item.Article, !automatictrace.IsChecked.GetValueOrDefault(), false);
		}

		private void BackToBoardListButton_Click(object sender, RoutedEventArgs e)
		{
			threadpanel.Visibility = Visibility.Collapsed;
			boardpanel.Visibility = Visibility.Visible;
			ReloadBoardListButton_Click(null, null);
		}

		public void RestoreState()
		{
			// A disabled window is not restored.
			if (!IsEnabled) return;
			this.WindowState = WindowState.Normal;
			try {
				// WPFのオタンコなせいでこういうエキセントリックなことをしないと、
				// Alt+Tabを用いた切り替え時に、復元されないことがある。
				// しかし、これだけをやるとClosedイベントにコケる。
				Show();
				// After the window is shown again, whichever panel is visible is refreshed.
				if (boardpanel.Visibility == Visibility.Visible) ReloadBoardListButton_Click(null, null);
				else ReloadArticleListButton_Click(null, null);
			} catch (InvalidOperationException) {
			}
		}

		/**
		 * 実況窓を起動する
		 */
		private void StartLiveChat(Board board, ArticleInfo article, bool manualmode, bool bbsmode)
		{
			// The DataManager receives the manual-mode flag and the current ShowAllReplies
			// checkbox state.
			var dm = new DataManager(board, manualmode, ShowAllReplies.IsChecked.GetValueOrDefault());
			System.Windows.Forms.Form form;
			if (!bbsmode) {
				form = new OverlayForm(this, dm, article);
			} else {
				form = new BbsForm(this, dm, article);
			}
			OverlayForm = form;
			// The drop event may be raised off the UI thread, so CloseDroppedForm marshals the
			// close onto the form's thread.
			if (manualmode) dm.ChannelManager.OnDropArticle+=new Providers.ArticleHandler(delegate(Providers.Article dropped) { CloseDroppedForm(form); });
			OverlayForm.Show();
			this.WindowState = WindowState.Minimized;
		}

		private static void CloseDroppedForm(System.Windows.Forms.Form form)
		{
			// Invoke needs a live handle, so forms that are already disposed or have no handle are
			// skipped. A close that races with disposal is swallowed.
			if (form.IsDisposed || !form.IsHandleCreated) return;
			try {
				form.Invoke((System.Windows.Forms.MethodInvoker)delegate {
					if (!form.IsDisposed) form.Close();
				});
			} catch (ObjectDisposedException) {
			} catch (InvalidOperationException) {
			}
		}

		private void ReloadArticleListButton_Click(object sender, RoutedEventArgs e)
		{
			// threadlist.Tag must already hold a Board. The list is fetched synchronously on the
			// UI thread and then rebuilt from scratch.
			var board = (Board)threadlist.Tag;
			board.UpdateArticleList();
			threadlist.Items.Clear();
			foreach (var it in board.Articles) threadlist.Items.Add(new ArticleViewItem(board, it));
		}

		private void UseMeCab_Checked(object sender, RoutedEventArgs e)
		{
			Program.Preferences.LiveWindowPref.UseMeCab = true;
		}

		private void UseMeCab_Unchecked(object sender, RoutedEventArgs e)
		{
			Program.Preferences.LiveWindowPref.UseMeCab = false;
		}

		private void boardlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selection changes before load are ignored; each newly selected row fetches its
			// thread list on its own pool thread.
			if (!IsLoaded || e == null || e.AddedItems == null) return;
			foreach (BoardViewItem it in e.AddedItems) {
				ThreadPool.QueueUserWorkItem(delegate(object state)
				{
					((BoardViewItem)state).UpdateArticleList();
				}, it);
			}
		}

		
		private void boardfilter_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!IsLoaded) return; // 初期化の途中に呼ばれるとコケることがある
			this.nowprocessing.Content = "検索中";
			// Splits on ASCII and full-width spaces, and every keyword must appear
			// case-insensitively in the title, group or URI. For "news tv", a board stays only if
			// both words are found. Empty keywords from doubled spaces match everything, since
			// IndexOf("") is 0.
			var filter = boardfilter.Text.ToLower().Split(' ','　');
			this.boardlist.Items.Clear();
			foreach (var info in Ixrodor.Providers.BBS.Service.BoardProvider.BoardList) {
				bool match = true;
				foreach (var keyword in filter) {
					bool onhit = false;
					onhit |= info.Title.ToLower().IndexOf(keyword) >= 0;
					onhit |= info.Group.ToLower().IndexOf(keyword) >= 0;
					onhit |= info.Uri.AbsoluteUri.ToLower().IndexOf(keyword) >= 0;
					match &= onhit;
				}
				if (!match) continue;
				var board = Ixrodor.Providers.BBS.Service.BoardProvider.GetBoard(info);
				var item = new BoardViewItem(board);
				this.boardlist.Items.Add(item);
			}
			// Shows the match count, e.g. "12件".
			this.nowprocessing.Content = this.boardlist.Items.Count + "件";
		}
		
		private void boardlist_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Each scroll restarts the quiet period and keeps only the latest position.
			refreshinvoker.Reset();
			scrollargs = e;
		}

		private void ReloadBoardList()
		{
			// Also runs on the StableWorker thread, so the items are copied through the dispatcher
			// because they belong to the UI thread.
			var args = scrollargs;
			if (args != null) {
				BoardViewItem[] list = null;
				this.Dispatcher.Invoke((Lambda)delegate { list = boardlist.Items.Cast<BoardViewItem>().ToArray(); });
				// Offsets are treated as item indexes: with VerticalOffset 10 and ViewportHeight
				// 15, index runs while below 26, fetching rows 10 to 25. Indexes outside the list
				// are skipped.
				for (int index = (int)args.VerticalOffset; index < args.VerticalOffset + args.ViewportHeight + 1; ++index) {
					if (! (0 <= index && index < list.Length)) continue;
					ThreadPool.QueueUserWorkItem(delegate(object state) {
						list[(int)state].UpdateArticleList();
					}, index);
				}
			}
		}
		
		private void ReloadBoardListButton_Click(object sender, RoutedEventArgs e)
		{
			ReloadBoardList();
		}
		
		private void refreshinvoker_ElapseTime(object sender, EventArgs e)
		{
			ReloadBoardList();
		}
	}
	
	/**
	 * MainWindow に表示される板一覧の各行に設定される DataContext の型。
	 */
	public class BoardViewItem : NotifyPropertyChangedImpl
	{
		private readonly Board board;
		/// <summary>
		/// The flags are volatile because fetches run on pool threads while bindings read them on
		/// the UI thread.
		/// </summary>
		private volatile bool nowloading = false;
		private volatile bool initial = true;
		
		public BoardViewItem(Board board)
		{
			this.board = board;
		}
		
		public Board Board
		{
			get { return board; }
		}
		
		public System.Windows.Media.Brush ForegroundBrush
		{
			get { return (nowloading ? System.Windows.SystemColors.GrayTextBrush : System.Windows.SystemColors.ControlTextBrush); }
		}
		
		public string TopArticle
		{
			get {
				// Loading takes priority, then "(NO DATA)" before the first fetch, then "(NOT
				// FOUND)" for an empty list; otherwise it shows the first thread's title and
				// comment count.
				if (nowloading) return "(NOW LOADING)";
				if (initial) return "(NO DATA)";
				var a = board.Articles;
				if (a == null || a.Length == 0) return "(NOT FOUND)";
				return string.Format("{0} ({1})", a[0].Title, a[0].CommentCount);
			}
		}
		
		public void UpdateArticleList()
		{
			// Change notices are raised before and after the blocking fetch, so the bound row
			// shows the loading state and then the result; all of this runs on the caller's
			// thread.
			nowloading = true;
			OnPropertyChanged("TopArticle");
			OnPropertyChanged("ForegroundBrush");
			board.UpdateArticleList();
			nowloading = false;
			initial = false;
			OnPropertyChanged("TopArticle");
			OnPropertyChanged("ForegroundBrush");
		}
	}
	
	/// <summary>
	/// Data context of a thread list row, pairing the thread with its board.
	/// </summary>
	public class ArticleViewItem
	{
		private readonly Board board;
		private readonly ArticleInfo article;
		
		public ArticleViewItem(Board board, ArticleInfo article)
		{
			this.board = board;
			this.article = article;
		}
		
		public Board Board
		{
			get { return board; }
		}
		
		public ArticleInfo Article
		{
			get { return article; }
		}
	}
}
