/*
 * Settings for the balloon window, saved as XML: the screen corner it appears in, its size, its
 * colours as RGB integers, whether it stays in front, and how long and how opaque it shows. The
 * serializer runs the constructor first and then sets only the attributes present, so a file
 * missing one keeps the value set here.
 */
using System.Drawing;
using System.Xml.Serialization;

namespace Ixrodor.Frontend.Configuration.Settings {
    /// <summary>
    /// バルーンを出す画面の隅（メニューの Tag に名前で入っている）
    /// </summary>
    public enum BalloonPosition {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }

    /// <summary>
    /// バルーンウィンドウ（既定値はデザイナーの色と大きさ）
    /// </summary>
    public class BalloonWindow : LiveWindow {
        public BalloonWindow() {
            Position = BalloonPosition.BottomRight;
            WindowWidth = 284;
            WindowHeight = 120;
            // Colours go through ToRgb so that they match the integer form in which these
            // properties are saved.
            BorderColor = Color.Orange.ToRgb();
            BackgroundColor = Color.Ivory.ToRgb();
            NewArrivalColor = Color.LemonChiffon.ToRgb();
            AlwaysInFront = true;
            // Five seconds, the unit of PopupTime.
            PopupTime = 5;
            Opacity = 1.0;
        }

        /// <summary>
        /// A field created inline, so a new object always has browser settings; the serializer
        /// fills it from the browser element.
        /// </summary>
        [XmlElement("browser")]
        public BrowserSettings Browser = new BrowserSettings();

        [XmlAttribute("position")]
        public BalloonPosition Position { get; set; }

        [XmlAttribute("width")]
        public int WindowWidth { get; set; }

        [XmlAttribute("height")]
        public int WindowHeight { get; set; }

        /// <summary>
        /// 色は RGB の整数で保存する。
        /// </summary>
        [XmlAttribute("borderColor")]
        public int BorderColor { get; set; }

        [XmlAttribute("backgroundColor")]
        public int BackgroundColor { get; set; }

        [XmlAttribute("newArrivalColor")]
        public int NewArrivalColor { get; set; }

        [XmlAttribute("alwaysInFront")]
        public bool AlwaysInFront { get; set; }

        /// <summary>
        /// バルーンを出しておく秒数
        /// </summary>
        [XmlAttribute("popupTime")]
        public int PopupTime { get; set; }

        [XmlAttribute("opacity")]
        public double Opacity { get; set; }
    }
}
