/*
 * Stores the live chat mode to start in as an XML attribute; a file without it keeps Overlay.
 */
using System.Xml.Serialization;

namespace Ixrodor.Frontend.Configuration.Settings {
    /// <summary>
    /// メインウィンドウ：実況を始める時のライブチャットの表示方法
    /// </summary>
    public class MainWindow {
        public MainWindow() {
            LiveChatMode = LiveChatMode.Overlay;
        }

        [XmlAttribute("liveChatMode")]
        public LiveChatMode LiveChatMode { get; set; }
    }
}
