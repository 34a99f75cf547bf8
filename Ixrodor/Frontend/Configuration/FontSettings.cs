/*
 * Holds a font as its name, point size and style, saved as XML attributes, and turns it into
 * either a GDI+ Font or a Gfx TextFormat. Import copies the three values from another settings
 * object or from a Font. The Font property builds a new Font on every read and imports on every
 * write.
 */
namespace Ixrodor.Frontend.Configuration {
    using System.Drawing;
    using System.Xml.Serialization;
    using Ixrodor.Gfx;

    /// <summary>
    /// 書体名・大きさ（ポイント）・スタイルの組。GDI+ のフォントにも Gfx のテキストフォーマットにもなる。
    /// </summary>
    public class FontSettings {
        public FontSettings() {
        }

        public FontSettings(string name, float size, FontStyle style) {
            this.Name = name;
            this.Size = size;
            this.Style = style;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("size")]
        public float Size { get; set; }

        [XmlAttribute("style")]
        public FontStyle Style { get; set; }

        [XmlIgnore]
        public Font Font {
            // Each read creates a new Font that the caller owns; Name is passed as it is here,
            // with no fallback to a default font as in CreateFont.
            get { return new Font(this.Name, this.Size, this.Style); }
            set { this.Import(value); }
        }

        public void Import(FontSettings value) {
            this.Name = value.Name;
            this.Size = value.Size;
            this.Style = value.Style;
        }

        public void Import(Font value) {
            this.Name = value.Name;
            // SizeInPoints rather than Size, so a Font made in another unit is still stored in
            // points, which is the unit the three-argument Font constructor in the getter expects.
            this.Size = value.SizeInPoints;
            this.Style = value.Style;
        }

        /// <summary>
        /// 書体名が無ければ defaultFont の書体で作る。
        /// </summary>
        public Font CreateFont(Font defaultFont) {
            return new Font(string.IsNullOrEmpty(this.Name) ? defaultFont.Name : this.Name, this.Size, this.Style);
        }

        /// <summary>
        /// 太字のスタイルは Bold の太さになる。書体名が無ければ defaultFont の書体で作る。
        /// </summary>
        public TextFormat CreateFont(Device device, TextFormat defaultFont) {
            return device.CreateTextFormat(
                string.IsNullOrEmpty(this.Name) ? defaultFont.FamilyName : this.Name,
                (this.Style & FontStyle.Bold) != 0 ? FontWeight.Bold : FontWeight.Normal,
                this.Size);
        }
    }
}
