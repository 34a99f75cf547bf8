/*
 * Keeps the most recently constructed preference window in a static field, which is set before its
 * XAML components load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Ixrodor.Frontend {
	/// <summary>
	/// PreferenceWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class PreferenceWindow : Window {
		public static Window Current;

		public PreferenceWindow() {
			Current = this;
			this.InitializeComponent();
		}
	}
}
