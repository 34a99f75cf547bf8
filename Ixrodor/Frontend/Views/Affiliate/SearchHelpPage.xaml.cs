/*
 * A page whose only logic is loading its XAML-defined content; it takes no arguments and holds no
 * state.
 */
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Media.Animation; 
using Ixrodor.Frontend.Properties;

namespace Ixrodor.Frontend.Views.Affiliate {
    /// <summary>
    /// SearchHelpPage.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchHelpPage : System.Windows.Controls.Page {
        /// <summary>SearchHelpPage を作成します。</summary>
        public SearchHelpPage () {
            InitializeComponent ();
        }
    }
}
