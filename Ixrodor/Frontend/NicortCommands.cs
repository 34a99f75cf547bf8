/*
 * Defines the routed commands that the WPF menus bind to: reloading settings, reconnecting,
 * starting, switching services, opening the settings and NG settings, and viewing activity info.
 */
using System.Windows.Input;

namespace Ixrodor.Frontend
{
	/// <summary>WPFメニュー用のコマンドを定義するクラス</summary>
	public static class NicortCommands
	{
		/// <summary>
		/// A plain RoutedCommand with no display text. Reload, below, reuses WPF's built-in Refresh
		/// command with its standard text and key gesture.
		/// </summary>
		public static readonly RoutedCommand ReloadSettings = new RoutedCommand("再読込", typeof(NicortCommands));

		/// <summary>放送に再接続</summary>
		public static readonly RoutedUICommand Reload = NavigationCommands.Refresh;
		/// <summary>開始</summary>
		public static readonly RoutedUICommand Start = new RoutedUICommand("開始", "Start", typeof(NicortCommands));
		/// <summary>サービス切り替え(TwitterとNicoの切り替え)</summary>
		public static readonly RoutedUICommand SwitchService = new RoutedUICommand("Twitter開始", "SwitchService", typeof(NicortCommands));

		/// <summary>設定</summary>
		public static readonly RoutedUICommand ConfigSettings = new RoutedUICommand("設定", "Config", typeof(NicortCommands));
		/// <summary>NG設定</summary>
		public static readonly RoutedUICommand ConfigNgFilter = new RoutedUICommand("NG設定", "ConfigNg", typeof(NicortCommands));

		/// <summary>勢い参照</summary>
		public static readonly RoutedUICommand ViewExternalActivityInfo = new RoutedUICommand("勢い参照", "ViewExtAct", typeof(NicortCommands));
	}
}
