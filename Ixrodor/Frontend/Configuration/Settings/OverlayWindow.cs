/*
 * Settings for the overlay window, saved as XML attributes and nested elements. They cover window
 * placement, layout style, font and edge drawing, what content is shown, ASCII art and image
 * display, and mouse transparency. The constructor sets the defaults that a file lacking an
 * attribute keeps. Colours are saved through the FontColorArgb and FontEdgeColorArgb wrappers,
 * while the serializer skips the Color properties themselves. PostingWindow holds only its own
 * position.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Xml.Serialization;
using Ixrodor.Frontend.Configuration.Settings.LiveStyles;

namespace Ixrodor.Frontend.Configuration.Settings {
    /// <summary>
    /// オーバーレイウインドウ
    /// </summary>
    public class OverlayWindow : LiveWindow {
        /// <summary>
        /// Properties not set here, such as Transparency, WindowAttach, ShowAllComments, ViewStyle
        /// and TransparentMouse, start at their type defaults (0, false, or the first enum member,
        /// Nico). With Transparency at 0, CurrentBlendingAlpha starts at 1.
        /// </summary>
        public OverlayWindow() {
            AlwaysOnTop = true;
            ConstraintLevel = ConstraintLevel.Readable;
            FontColor = Color.White;
            FontEdgeColor = Color.Black;
            FontEdged = true;
            // Ten percent of the font size: the default 24-point font gets an edge 2.4 points
            // wide.
            FontEdgeOffset = 10;
            TextRenderingHint = TextRenderingHint.AntiAlias;
            RenderingSmoothingMode = SmoothingMode.AntiAlias;
            RenderingPixelOffsetMode = PixelOffsetMode.HighQuality;
            ShowImage = true;
            ShowAsciiArt = true;
            DrawCommentDelay = true;
            ShowMonitoringArticles = true;
            MaxNumberOfLines = 5;
            RemoveAnchors = true;
            RemoveBlankLines = true;
            BlinkOnSwitchingArticle = true;
            ShowCitationComment = true;
            ShowAnchorsWith = true;
            SupressAnchorsInSimilars = true;
            LimitOfQueuedAsciiArt = 3;
            TimeToShowAsciiArt = 10;
            AsciiArtBackgroundEnabled = true;
            // Fifty percent, so the ASCII art background is half opaque.
            AsciiArtBackgroundAlpha = 50;
            HideControlBoxWhenCursorFarAway = true;
            // An empty string rather than null, so a new object lists no applications.
            TransparentMouseApps = "";
        }

        // ウインドウ

        [XmlAttribute("alwaysOnTop")]
        public bool AlwaysOnTop { get; set; }

        [XmlAttribute("windowAttach")]
        public bool WindowAttach { get; set; }

        /// <summary>
        /// Position, PostingWindow, NicoStyle and FlowStyle are fields created inline, so a new
        /// object always holds them; the serializer fills each from its element.
        /// </summary>
        [XmlElement("position")]
        public PositionSettings Position = new PositionSettings();

        [XmlElement("postingWindow")]
        public PostingWindow PostingWindow = new PostingWindow();

        // スタイル

        [XmlAttribute("viewStyle")]
        public ViewStyle ViewStyle { get; set; }

        [XmlAttribute("constraintLevel")]
        public ConstraintLevel ConstraintLevel { get; set; }

        [XmlAttribute("nonoverlappedLayout")]
        public bool NonoverlappedLayout { get; set; }

        [XmlAttribute("layoutFromBottom")]
        public bool LayoutFromBottom { get; set; }

        [XmlElement("nicoStyle")]
        public NicoStyleSettings NicoStyle = new NicoStyleSettings();

        [XmlElement("flowStyle")]
        public FlowStyleSettings FlowStyle = new FlowStyleSettings();

        // フォントと描画

        [XmlElement("font")]
        public FontSettings Font = new FontSettings("ＭＳ Ｐゴシック", 24.0f, FontStyle.Bold);

        /// <summary>
        /// The serializer skips this property; FontColorArgb saves and restores it.
        /// </summary>
        [XmlIgnore]
        public Color FontColor { get; set; }

        [XmlIgnore]
        public Color FontEdgeColor { get; set; }

        /// <summary>
        /// 色は ARGB の整数で保存する。
        /// </summary>
        [XmlAttribute("fontColor")]
        public int FontColorArgb {
            // ToArgb includes alpha, so Color.White saves as -1 (0xFFFFFFFF read as a signed int),
            // and FromArgb reads it back with the same ARGB value.
            get { return FontColor.ToArgb(); }
            set { FontColor = Color.FromArgb(value); }
        }

        [XmlAttribute("fontEdgeColor")]
        public int FontEdgeColorArgb {
            get { return FontEdgeColor.ToArgb(); }
            // Like FontColorArgb, this keeps alpha, so Color.Black is saved as -16777216
            // (0xFF000000).
            set { FontEdgeColor = Color.FromArgb(value); }
        }

        [XmlAttribute("fontEdged")]
        public bool FontEdged { get; set; }

        /// <summary>
        /// 縁取りの幅（フォントの大きさに対する％）
        /// </summary>
        [XmlAttribute("fontEdgeOffset")]
        public float FontEdgeOffset { get; set; }

        /// <summary>
        /// These GDI+ drawing options are saved by their enum member names.
        /// </summary>
        [XmlAttribute("textRenderingHint")]
        public TextRenderingHint TextRenderingHint { get; set; }

        [XmlAttribute("smoothingMode")]
        public SmoothingMode RenderingSmoothingMode { get; set; }

        [XmlAttribute("pixelOffsetMode")]
        public PixelOffsetMode RenderingPixelOffsetMode { get; set; }

        /// <summary>
        /// 透明度（％）
        /// </summary>
        [XmlAttribute("transparency")]
        public int Transparency { get; set; }

        /// <summary>
        /// 透明度から求めた不透明度（0～1）
        /// </summary>
        [XmlIgnore]
        public float CurrentBlendingAlpha {
            // Transparency 30 gives 1 − 0.3 = 0.7. Nothing clamps the value here, so 120 would
            // give −0.2.
            get { return 1.0f - Transparency / 100.0f; }
        }

        // 表示する内容

        [XmlAttribute("showImage")]
        public bool ShowImage { get; set; }

        [XmlAttribute("showAsciiArt")]
        public bool ShowAsciiArt { get; set; }

        [XmlAttribute("drawCommentDelay")]
        public bool DrawCommentDelay { get; set; }

        [XmlAttribute("showAllComments")]
        public bool ShowAllComments { get; set; }

        [XmlAttribute("showMonitoringArticles")]
        public bool ShowMonitoringArticles { get; set; }

        [XmlAttribute("maxNumberOfLines")]
        public int MaxNumberOfLines { get; set; }

        [XmlAttribute("removeAnchors")]
        public bool RemoveAnchors { get; set; }

        [XmlAttribute("removeBlankLines")]
        public bool RemoveBlankLines { get; set; }

        [XmlAttribute("blinkOnSwitchingArticle")]
        public bool BlinkOnSwitchingArticle { get; set; }

        [XmlAttribute("showCitationComment")]
        public bool ShowCitationComment { get; set; }

        [XmlAttribute("showAnchorsWith")]
        public bool ShowAnchorsWith { get; set; }

        [XmlAttribute("supressAnchorsInSimilars")]
        public bool SupressAnchorsInSimilars { get; set; }

        // ＡＡと画像

        [XmlAttribute("limitOfQueuedAsciiArt")]
        public int LimitOfQueuedAsciiArt { get; set; }

        /// <summary>
        /// ＡＡを表示する秒数
        /// </summary>
        [XmlAttribute("timeToShowAsciiArt")]
        public double TimeToShowAsciiArt { get; set; }

        [XmlAttribute("asciiArtBackgroundEnabled")]
        public bool AsciiArtBackgroundEnabled { get; set; }

        /// <summary>
        /// ＡＡの背景の不透明度（％）
        /// </summary>
        [XmlAttribute("asciiArtBackgroundAlpha")]
        public int AsciiArtBackgroundAlpha { get; set; }

        [XmlAttribute("asciiArtBlackGlyph")]
        public bool AsciiArtBlackGlyph { get; set; }

        /// <summary>
        /// By default ASCII art is centred and images sit at the top right.
        /// </summary>
        [XmlElement("asciiArtAlignment")]
        public AlignmentSetting AsciiArtAlignment = new AlignmentSetting(ContentAlignment.MiddleCenter);

        [XmlElement("imageAlignment")]
        public AlignmentSetting ImageAlignment = new AlignmentSetting(ContentAlignment.TopRight);

        [XmlAttribute("useFloatingImageView")]
        public bool UseFloatingImageView { get; set; }

        // マウス

        [XmlAttribute("hideControlBoxWhenCursorFarAway")]
        public bool HideControlBoxWhenCursorFarAway { get; set; }

        [XmlAttribute("transparentMouse")]
        public bool TransparentMouse { get; set; }

        [XmlAttribute("transparentMouseAuto")]
        public bool TransparentMouseAuto { get; set; }

        /// <summary>
        /// 前面に来るとマウスの自動透過を切るアプリ（実行ファイル名を ; で区切る）
        /// </summary>
        [XmlAttribute("transparentMouseApps")]
        public string TransparentMouseApps { get; set; }

        [XmlAttribute("transparentMouseGuideClicked")]
        public bool TransparentMouseGuideClicked { get; set; }
    }

    /// <summary>
    /// 書き込みウインドウ
    /// </summary>
    public class PostingWindow {
        /// <summary>
        /// The posting window keeps a position of its own, separate from the overlay's Position.
        /// </summary>
        [XmlElement("position")]
        public PositionSettings Position = new PositionSettings();
    }
}
