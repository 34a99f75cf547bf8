/*
 * Defines XML-serialized settings: a read interval, browser display options, a browser window,
 * image view transparency, live chat notification switches and a shared NG filter list.
 * BrowseWindow extends LiveWindow and owns a PositionSettings and a BrowserSettings, and its
 * obsolete Colorful property forwards into the nested browser settings. NgSettings keeps its
 * filters in an array that is replaced on each change. It prunes hash filters from earlier days
 * and applies the filters to each message in array order.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using Ixrodor.Frontend.Configuration.Settings;
using Ixrodor.Frontend.Configuration.NgFilter;
using Ixrodor.Frontend.Configuration;

namespace Ixrodor.Frontend.Configuration.Settings {
    /// <summary>
    /// ２ちゃんねる通信設定
    /// </summary>
    public class BbsComm {
        /// <summary>
        /// レス読み込みの最小間隔（秒）
        /// </summary>
        public int MinRetrieveInterval {
            get { return minRetrieveInterval; }
            set { minRetrieveInterval = value; }
        }
        private int minRetrieveInterval = 10;
    }

    /// <summary>
    /// ブラウザー設定
    /// </summary>
    public class BrowserSettings {
        /// <summary>
        /// 娯楽モード（参加者一覧を表示し、コメントに色を付ける）
        /// </summary>
        [XmlAttribute("colorful")]
        public bool Colorful { get; set; }

        /// <summary>
        /// 画像を表示
        /// </summary>
        [XmlAttribute("showImage")]
        public bool ShowImage { get; set; }

        /// <summary>
        /// スピードモード（混雑を避ける）
        /// </summary>
        [XmlAttribute("simpleMode")]
        public bool SimpleMode { get; set; }

        /// <summary>
        /// The field initializer gives each BrowserSettings its own FontSettings, which Import
        /// later updates in place.
        /// </summary>
        [XmlElement("font")]
        public FontSettings Font = new FontSettings("ＭＳ Ｐゴシック", 12.0f, FontStyle.Regular);

        /// <summary>
        /// 変更できない情報
        /// </summary>
        [XmlIgnore]
        public int ImageHeightInPixel { get; set; }

        /// <summary>
        /// ImageHeightInPixel is ignored by XML, so the 120 set here stays unless code or Import
        /// changes it.
        /// </summary>
        public BrowserSettings() {
            ShowImage = true;
            ImageHeightInPixel = 120;
        }

        /// <summary>
        /// Copies values into this instance, and into the existing Font through its own Import,
        /// instead of replacing objects. Code holding references to this object or its Font
        /// therefore sees the new values.
        /// </summary>
        public void Import(BrowserSettings value) {
            Colorful = value.Colorful;
            ShowImage = value.ShowImage;
            SimpleMode = value.SimpleMode;
            ImageHeightInPixel = value.ImageHeightInPixel;
            Font.Import(value.Font);
        }
    }

    /// <summary>
    /// ブラウザーウィンドウ
    /// </summary>
    public class BrowseWindow : LiveWindow {
        /// <summary>
        /// 常に最前面に表示
        /// </summary>
        [XmlAttribute("alwaysInFront")]
        public bool AlwaysInFront { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        [XmlElement("position")]
        public PositionSettings Position = new PositionSettings();

        /// <summary>
        /// ブラウザー
        /// </summary>
        [XmlElement("browser")]
        public BrowserSettings Browser = new BrowserSettings();

        public BrowseWindow() {
            AlwaysInFront = true;
        }

        /// <summary>
        /// Stores nothing of its own and forwards a colorful attribute on the window element into
        /// Browser.Colorful.
        /// </summary>
        [Obsolete]
        [XmlAttribute("colorful")]
        public bool Colorful { get { return Browser.Colorful; } set { Browser.Colorful = value; } }
    }

    public class ImageViewSettings {
        [XmlAttribute("transparency")]
        public float Transparency { get; set; }

        [XmlElement("position")]
        public PositionSettings Position = new PositionSettings();
    }

    /// <summary>
    /// ライブチャットウィンドウ
    /// </summary>
    [XmlType("livewindow")]
    public class LiveWindow : NotifyPropertyChangedImpl {
        /// <summary>
        /// Only subclasses can construct it. The default sound path keeps %WINDIR% as literal,
        /// unexpanded text.
        /// </summary>
        protected LiveWindow() {
            NotifySoundFilePath = "%WINDIR%\\Media\\notify.wav";
        }

        [XmlAttribute]
        public bool BouyomichanEnabled {
            get;
            set;
        }

        [XmlAttribute]
        public bool SstpEnabled {
            get;
            set;
        }

        public string NotifySoundFilePath {
            get;
            set;
        }
        public bool NotifySoundEnabled {
            get;
            set;
        }
    }

    /// <summary>
    /// ＮＧ共有設定
    /// </summary>
    [XmlType]
    public class NgSettings {
        /// <summary>
        /// フィルター
        /// </summary>
        [XmlArray("filters")]
        public NgCondition[] Filters {
            get { return filters; }
            set { filters = value; }
        }
        private NgCondition[] filters = new NgCondition[0];

        /// <summary>
        /// フィルタを追加する。
        /// </summary>
        /// <param name="cond"></param>
        private void AddCondition(NgCondition cond) {
            // Array.Resize allocates a larger copy rather than growing the array in place, so an
            // array previously returned by Filters keeps its old contents. The field is swapped
            // only after the new slot is filled.
            NgCondition[] newSet = filters;
            Array.Resize(ref newSet, filters.Length + 1);
            newSet[newSet.Length - 1] = cond;
            filters = newSet;
        }

        /// <summary>
        /// ＩＤ＋番組＋コメントを無効化
        /// </summary>
        /// <param name="id"></param>
        /// <param name="mode"></param>
        public void AddNgId(string id, LiveChatMode mode) {
            // Matches the Hash target against the given ID as plain text and ignores matching
            // comments in the given chat mode.
            NgCondition cond = new NgCondition();
            cond.ChatMode = mode;
            cond.Target = NgTarget.Hash;
            cond.Action = NgAction.IgnoreComment;
            cond.Expression = id;
            cond.ExpressionType = NgExpressionType.Plain;
            AddCondition(cond);
        }

        /// <summary>
        /// 指定した言葉を含むコメントを無効化
        /// </summary>
        /// <param name="s"></param>
        /// <param name="mode"></param>
        public void AddNgWord(string s, LiveChatMode mode) {
            // Built like AddNgId but matches the comment body.
            NgCondition cond = new NgCondition();
            cond.ChatMode = mode;
            cond.Target = NgTarget.Body;
            cond.Action = NgAction.IgnoreComment;
            cond.Expression = s;
            cond.ExpressionType = NgExpressionType.Plain;
            AddCondition(cond);
        }

        /// <summary>
        /// NGコメントの異なる日に登録されたフィルターを削除
        /// </summary>
        public void RemoveObsoleteFilters() {
            // The current time and each filter's UpdateUtcTime are both shifted 9 hours before
            // taking the date, and only Hash-target filters from an earlier shifted date are
            // removed. Example: at 16:00 UTC the shifted date has already rolled over, so a Hash
            // filter updated at 14:00 UTC on the same UTC day is removed.
            DateTime jst = Chronos.UtcNow.AddHours(9);
            DateTime today = jst.Date;
            filters = (from f in filters where (f.Target != NgTarget.Hash || f.UpdateUtcTime.AddHours(9).Date >= today) select f).ToArray();
        }

        /// <summary>
        /// メッセージにＮＧフィルターを適用
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="message"></param>
        public void ProcessMessage(LiveChatMode mode, ref Message message) {
            if (filters.Length == 0) {
                return;
            }
            // Conditions run in array order, and each may change message through the ref
            // parameter. The first condition that returns false stops the loop, so later
            // conditions never see that message.
            foreach (NgCondition cond in this.filters) {
                if (!cond.Process(mode, ref message)) {
                    break;
                }
            }
        }
    }
}
