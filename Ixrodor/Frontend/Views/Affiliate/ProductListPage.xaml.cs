/*
 * Shows the items from one keyword search as the page's data context. A left click on an item's
 * panel opens that item's detail page, passing along the same DataManager.
 */
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Input; 
using System.Windows.Media.Animation; 
using Nicort.Advertise.Amazon.DataModel;
using Ixrodor.Frontend.Properties;

namespace Ixrodor.Frontend.Views.Affiliate {
    /// <summary>
    /// ProductListPage.xaml の相互作用ロジック
    /// </summary>
    public partial class ProductListPage : System.Windows.Controls.Page {
        private DataManager manager;
        /// <summary>ProductListPage を作成します。</summary>
        public ProductListPage (DataManager manager, string keyword, Item [] items) {
            this.manager = manager;

            InitializeComponent ();
            // The page's XAML bindings read the item array through this DataContext.
            this.DataContext = items;
            this.Title = "検索: " + keyword;
        }

        /// <summary>スタックパネルがクリックされたとき発生します。</summary>
        private void StackPanel_MouseDown (object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Right and middle clicks are ignored.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;

            // クリックされたアイテム
            var item = (Item) ((FrameworkElement) e.Source).DataContext;

            // 遷移先のページ
            var page = new ProductInfoPage (manager, item);
            // The detail page opens in the frame that hosts this list page.
            this.NavigationService.Navigate (page);
        }
    }
}
