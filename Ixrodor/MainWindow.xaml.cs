/*
 * A WPF startup window that lists boards read from boardlist.xml and starts live chats on them.
 * Each BoardViewItem fetches its board's article list on a pool thread and raises change
 * notifications, so its row moves from "NOW LOADING" to the top article or "(NOT FOUND)". A
 * background check compares the entry assembly's version with version text from the official
 * server and shows the versionstate label when they differ. The board panel and the thread panel
 * take turns being visible, and threadlist.Tag carries the board whose articles are shown.
 * Starting a chat opens an overlay or BBS-style form and minimizes this window.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows.Threading;
using Path=System.IO.Path;
using System.Security.Cryptography;
using Ixrodor.Configuration;

namespace Ixrodor
{
	public partial class MainWindow : Window, IStartupForm
	{
		/// <summary>
		/// Set in the constructor, so it holds the most recently constructed window.
		/// </summary>
		public static Window Current;

		System.Windows.Forms.Form OverlayForm;

		public MainWindow()
		{
			Current = this;

			InitializeComponent();

			var boardlist = Ixrodor.Configuration.BoardList.Read();

			UseMeCab.IsChecked = Program.Preferences.LiveWindowPref.UseMeCab;
			foreach (var boardentry in boardlist.boardList) {
				var vv = new Uri(boardentry.uri);
				var boardPage = vv.AbsolutePath.Trim('/');
				var board = new Board(new BoardInfo(boardentry.title, vv.Host, boardPage));
				var item = new BoardViewItem(board);
				// The "this." is required here because the local boardlist declared above hides
				// the list control of the same name.
				this.boardlist.Items.Add(item);
			}

			// The version check runs on a pool thread, and versionstate is changed only through
			// its Dispatcher. If the server text is null or not a valid version, nothing is shown.
			// An older local build shows the label with its existing content, and a newer one
			// relabels it.
			ThreadPool.QueueUserWorkItem(
				delegate
				{
					var v = Utility.QueryOfficialServer("version.txt");
					System.Version s;
					if (v != null && System.Version.TryParse(v, out s)) {
						var c = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
						if (c < s) {
							versionstate.Dispatcher.Invoke(DispatcherPriority.Normal,
								new System.Windows.Forms.MethodInvoker(() => versionstate.Visibility = Visibility.Visible));
						}
						else if (c > s) {
							versionstate.Dispatcher.Invoke(DispatcherPriority.Normal,
								new System.Windows.Forms.MethodInvoker(() =>
								{
									versionstate.Content = "Preliminary Version";
									versionstate.Visibility = Visibility.Visible;
								}));
						}
					}
				});

			// Starts the first load of every board's top article.
			ReloadBoardListButton_Click(null, null);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			// Ends the WinForms message loop and closes its forms, so overlay forms opened from
			// here do not outlive this window.
			System.Windows.Forms.Application.Exit();
		}

		private void BoardButton_Click(object sender, RoutedEventArgs e)
		{
			var button = (FrameworkElement)e.OriginalSource;
			// The clicked element's DataContext must be the BoardViewItem of its row, or this cast
			// throws.
			var item = (BoardViewItem)button.DataContext;
			var board = item.Board;

			// The list is fetched here only if it has never been filled. If it is still empty
			// afterwards, an error is shown. Otherwise the top article opens in automatic mode
			// (manualmode false).
			if (board.Articles.Length == 0) {
				board.UpdateArticleList();
				if (board.Articles.Length == 0) {
					MessageBox.Show("スレ一覧の取得に失敗しました。");
					return;
				}
			}
			StartLiveChat(board, board.Articles[0], false);
		}

		private void ArticleButton_Click(object sender, RoutedEventArgs e)
		{
			var button = (FrameworkElement)e.OriginalSource;
			var item = (BoardViewItem)button.DataContext;
			boardpanel.Visibility = Visibility.Collapsed;
			threadpanel.Visibility = Visibility.Visible;
			// ReloadArticleListButton_Click reads the board back from this Tag.
			threadlist.Tag = item.Board;
			ReloadArticleListButton_Click(null, null);
		}

		private void BackToBoardListButton_Click(object sender, RoutedEventArgs e)
		{
			threadpanel.Visibility = Visibility.Collapsed;
			boardpanel.Visibility = Visibility.Visible;
			ReloadBoardListButton_Click(null, null);
		}

		/// <summary>
		/// Does nothing while the window is disabled. An InvalidOperationException from Show is
		/// swallowed. Whichever panel is visible is then refreshed.
		/// </summary>
		public void RestoreState()
		{
			if (!IsEnabled) {
				return;
			}

			WindowState = WindowState.Normal;

			try {
				this.Show();
				if (boardpanel.Visibility == Visibility.Visible) {
					ReloadBoardListButton_Click(null, null);
				}
				else {
					ReloadArticleListButton_Click(null, null);
				}
			} catch (InvalidOperationException) {
			}
		}

		private void boardlist_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			BoardButton_Click(sender, e);
		}

		private void threadlist_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var button = (FrameworkElement)e.OriginalSource;
			var item = (ArticleViewItem)button.DataContext;
			// Manual mode is used whenever automatic tracing is unchecked.
			StartLiveChat(item.Board, item.Article, !automatictrace.IsChecked.GetValueOrDefault());
		}

		void StartLiveChat(Board board, ArticleInfo article, bool manualmode)
		{
			var manager = new DataManager(board, manualmode, ShowAllReplies.IsChecked.GetValueOrDefault());
			System.Windows.Forms.Form form = null;
			// In manual mode the form closes when the channel manager drops the article. The
			// lambda captures the local form, which is assigned below, so it sees the form created
			// here.
			if (manualmode)
				manager.ChannelManager.OnDropArticle += dropped => CloseOverlay(form);

			if (!BbsStyleWindow.IsChecked.GetValueOrDefault()) {
				this.OverlayForm = form = new OverlayForm(this, manager, article);
			}
			else {
				this.OverlayForm = form = new BbsForm(this, manager, article);
			}
			this.OverlayForm.Show();

			WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Can be called from a thread other than the form's: Invoke moves the close onto the
		/// form's thread. IsDisposed is checked again inside because the form may close in between.
		/// Exceptions for a disposed form or a missing handle are ignored.
		/// </summary>
		void CloseOverlay(System.Windows.Forms.Form form)
		{
			if (form == null || form.IsDisposed) {
				return;
			}
			try {
				form.Invoke(
					new System.Windows.Forms.MethodInvoker(
						() => {
							if (!form.IsDisposed) {
								form.Close();
							}
						}));
			} catch (ObjectDisposedException) {
			} catch (InvalidOperationException) {
			}
		}

		private void ReloadBoardListButton_Click(object sender, RoutedEventArgs e)
		{
			// Each board gets its own pool work item, with the item passed as state, so boards
			// load concurrently. Rows update through property notifications.
			foreach (BoardViewItem item in boardlist.Items) {
				ThreadPool.QueueUserWorkItem(
					(state) => ((BoardViewItem)state).UpdateArticleList(),
					item);
			}
		}

		private void ReloadArticleListButton_Click(object sender, RoutedEventArgs e)
		{
			// Needs threadlist.Tag to hold a Board. The fetch runs synchronously on the UI thread,
			// and then the rows are rebuilt from board.Articles.
			var board = (Board)threadlist.Tag;
			board.UpdateArticleList();
			threadlist.Items.Clear();
			foreach (var a in board.Articles) {
				threadlist.Items.Add(new ArticleViewItem(board, a));
			}
		}

		private void UseMeCab_Checked(object sender, RoutedEventArgs e)
		{
			Program.Preferences.LiveWindowPref.UseMeCab = true;
		}

		private void UseMeCab_Unchecked(object sender, RoutedEventArgs e)
		{
			Program.Preferences.LiveWindowPref.UseMeCab = false;
		}
	}

	/// <summary>
	/// Row model for one board. nowloading starts true, so the row reads "NOW LOADING" in gray
	/// until its first update finishes. The field is volatile because a pool thread writes it while
	/// bindings read it.
	/// </summary>
	public class BoardViewItem : NotifyPropertyChangedImpl
	{
		readonly Board board;
		volatile bool nowloading = true;

		public System.Windows.Media.Brush ForegroundBrush {
			get {
				if (this.nowloading) {
					return SystemColors.GrayTextBrush;
				}
				else {
					return SystemColors.WindowTextBrush;
				}
			}
		}

		public BoardViewItem(Board board)
		{
			this.board = board;
		}

		public Board Board
		{
			get { return this.board; }
		}

		public string TopArticle
		{
			get {
				var articles = board.Articles;
				if (nowloading || articles == null) {
					return "NOW LOADING";
				}
				else if (articles.Length == 0) {
					return "(NOT FOUND)";
				}
				else {
					return string.Format("{0} ({1})", articles[0].Title, articles[0].CommentCount);
				}
			}
		}

		/// <summary>
		/// Runs on a pool thread. The flag is raised and announced before the fetch and cleared and
		/// announced after it, so bindings re-read TopArticle and ForegroundBrush both times.
		/// </summary>
		public void UpdateArticleList()
		{
			this.nowloading = true;
			this.OnPropertyChanged("TopArticle");
			this.OnPropertyChanged("ForegroundBrush");
			this.board.UpdateArticleList();
			this.nowloading = false;
			this.OnPropertyChanged("TopArticle");
			this.OnPropertyChanged("ForegroundBrush");
		}
	}

	/// <summary>
	/// Pairs an article with its board, so a double-click can start a chat without looking the
	/// board up.
	/// </summary>
	public class ArticleViewItem
	{
		readonly Board board;
		readonly ArticleInfo article;

		public ArticleViewItem(Board board, ArticleInfo article)
		{
			this.board = board;
			this.article = article;
		}

		public Board Board
		{
			get { return this.board; }
		}

		public ArticleInfo Article
		{
			get { return this.article; }
		}
	}
}
