/*
 * Runs an Amazon item search from the window's text box and category list. It shows the results in
 * the embedded frame. A click builds a keyword request URL, shows the activity indicator and
 * passes a callback to the fetch helper. The callback either reports no hits or opens a product
 * list page that shares this window's DataManager. The text box clears its initial text on first
 * focus.
 */
using System;
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Input; 
using System.Windows.Media.Animation; 
using Nicort.Advertise.Amazon;
using Nicort.Advertise.Amazon.DataModel;

namespace Ixrodor.Frontend.Views.Affiliate {
    /// <summary>
    /// SearchWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchWindow : Window {
        /// <summary>Amazonクライアントを取得します。</summary>
        private readonly AmazonClient amazon = new AmazonClient ("YOUR_ACCESS_KEY_ID", "YOUR_SECRET_ACCESS_KEY");
        /// <summary>マネージャを取得します。</summary>
        private readonly DataManager manager;

        /// <summary>SearchWindow を作成します。</summary>
        public SearchWindow (DataManager manager) {
            // This DataManager is passed on to every product list page opened from this window.
            this.manager = manager;
            InitializeComponent ();
        }

        /// <summary>実行ボタンが押されたとき発生します。</summary>
        private void Button_Click (object sender, RoutedEventArgs e) {
            // 全角スペースは半角スペースにする
            var keywords = searchText.Text.Replace ("　", " ");
           
            // 検索インデックスの選択
            var index = (SearchIndex) Enum.Parse (typeof (SearchIndex), searchIndexList.Text, true);

            // 商品検索のパラメータ
            var isp = ItemSearchParameters.CreateForKeywords (keywords);

            // URLの作成
            var url = amazon.CreateUrlForItemSearch (index, ItemSearchResponseGroup.Deep, isp);

            // 商品検索開始
            searchActivity.Visibility = Visibility.Visible;
            // Both paths in the callback collapse the activity indicator, so any new return path
            // must hide it too.
            AmazonUtility.FetchItemSearchResponse (url, (response) => {
                // 商品が見つからないのでキャンセル
                if (response == null || response.Items == null || response.Items.TotalResults == 0) {
                    this.searchActivity.Visibility = Visibility.Collapsed;
                    // The window is the message box owner, so the box stays in front of this
                    // search window.
                    MessageBox.Show (this, "商品が見つかりませんでした。", "検索結果", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // 商品一覧画面に遷移
                this.contentFrame.Navigate (new ProductListPage (manager, keywords, response.Items.ItemCollection));
                this.searchActivity.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>テキストボックスにフォーカスが当たったとき発生します。</summary>
        private void searchText_GotKeyboardFocus (object sender, KeyboardFocusChangedEventArgs e) {
            // Removes the initial text, then sets the normal window text color.
            searchText.Text = "";
            searchText.Foreground = SystemColors.WindowTextBrush;
            // Unsubscribing makes the clearing run only on the first focus, so typed text survives
            // later refocus. From then on, each focus selects all the text.
            searchText.GotKeyboardFocus -= searchText_GotKeyboardFocus;

            // テキストボックスにフォーカスが当たったときは自動で全選択する
            searchText.GotKeyboardFocus += (__, _) => searchText.SelectAll ();
        }
    }
}
