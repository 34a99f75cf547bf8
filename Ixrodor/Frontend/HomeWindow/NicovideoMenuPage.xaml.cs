/*
 * Lists the boards of the "nicovideo" provider and opens a live chat for the chosen one. A
 * double-click raises the Start command with the preferred chat mode. The handler rebuilds a URL
 * from the board key, resolves its service, and passes the board and its first article to the main
 * window.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Nicort.Bbs;

namespace Ixrodor.Frontend.HomeWindow
{
	/// <summary>
	/// NicovideoMenuPage.xaml の相互作用ロジック
	/// </summary>
	public partial class NicovideoMenuPage : Page
	{
		private readonly MainWindow main = Application.Current.MainWindow as MainWindow;

		public NicovideoMenuPage()
		{
			InitializeComponent();

			foreach (var info in Provider.Providers.SingleOrDefault(p => p.Title == "nicovideo").CreateBoardMenu())
			{
				var board = info.GetBoard();
				boardlist.Items.Add(new BoardViewItem(board));
			}
		}

		private void boardlist_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The preferred mode travels as the command parameter, and boardlist is the target.
			NicortCommands.Start.Execute(Program.Preferences.MainWindow.LiveChatMode, boardlist);
		}

		private void Command_Start_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;

			var viewitem = (BoardViewItem)boardlist.SelectedItem;
			if (viewitem == null)
				return;
			// The parameter's text must name a LiveChatMode member, or Enum.Parse throws.
			var mode = (LiveChatMode)System.Enum.Parse(typeof(LiveChatMode), e.Parameter.ToString());

			var url = "http://nicovideo.jp/jk/{0}";
			var service = Service.ParseUrl(string.Format(url, viewitem.Board.Desc.Key.Name), out BoardDesc? desc, out ArticleDesc? _);
			if (service == null || desc == null)
			{
				MessageBox.Show("Nicovideo 内部サービスの取得に失敗しました。", "エラー");
				return;
			}

			var board = service.GetBoard(desc.Value);
			var menu = service.CreateArticleMenu(desc.Value);
			if (board == null || !menu.Any())
			{
				MessageBox.Show("Nicovideo 内部スレッドの取得に失敗しました。", "エラー");
				return;
			}

			// Only the menu's first article is used, and its title is replaced before the chat
			// starts.
			var article = menu.First().GetArticle();
			article.Title = "ニコニコ実況 " + board.Title;

			main.StartLiveChat(board, article, mode);
		}
	}
}
