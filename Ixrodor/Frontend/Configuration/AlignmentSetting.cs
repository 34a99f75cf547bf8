/*
 * Wraps a System.Drawing.ContentAlignment as a bindable, XML-serializable setting and uses it to
 * place a child box inside a parent box. Assigning Alignment raises change notifications for
 * Alignment itself and for each of the nine AlignmentIs* flags, so anything bound to one grid
 * cell's flag refreshes together. GetLocation turns the value into a top-left offset, and the
 * implicit conversion lets the setting stand wherever a ContentAlignment is expected.
 */
namespace Ixrodor.Frontend.Configuration {
    using System.Drawing;
    using System.Xml.Serialization;

    public class AlignmentSetting : NotifyPropertyChangedImpl {
        /// <summary>
        /// Enum.Parse expects a member name such as "BottomRight", matched case-sensitively; an
        /// unknown name throws instead of falling back to MiddleCenter.
        /// </summary>
        public static AlignmentSetting Parse(string text) {
            return new AlignmentSetting((ContentAlignment) System.Enum.Parse(typeof(ContentAlignment), text));
        }

        /// <summary>
        /// MiddleCenter is the value when the parameterless constructor is used, which is what the
        /// serializer keeps if the align attribute is absent.
        /// </summary>
        private ContentAlignment alignment = ContentAlignment.MiddleCenter;

        public AlignmentSetting() {
        }

        public AlignmentSetting(ContentAlignment value) {
            // Assigns the field directly, so no change notifications are raised here.
            this.alignment = value;
        }

        [XmlAttribute("align")]
        public ContentAlignment Alignment {
            get {
                return this.alignment;
            }

            // Notifications are raised even when the new value equals the old one; the names
            // passed must match the flag property names exactly, since listeners match on the
            // string.
            set {
                this.alignment = value;
                this.OnPropertyChanged("Alignment");
                this.OnPropertyChanged("AlignmentIsTL");
                this.OnPropertyChanged("AlignmentIsTR");
                this.OnPropertyChanged("AlignmentIsTC");
                this.OnPropertyChanged("AlignmentIsML");
                this.OnPropertyChanged("AlignmentIsMR");
                this.OnPropertyChanged("AlignmentIsMC");
                this.OnPropertyChanged("AlignmentIsBL");
                this.OnPropertyChanged("AlignmentIsBR");
                this.OnPropertyChanged("AlignmentIsBC");
            }
        }

        public bool AlignmentIsTL {
            get {
                return this.alignment == ContentAlignment.TopLeft;
            }
        }

        public bool AlignmentIsTR {
            get {
                return this.alignment == ContentAlignment.TopRight;
            }
        }

        public bool AlignmentIsTC {
            get {
                return this.alignment == ContentAlignment.TopCenter;
            }
        }

        public bool AlignmentIsML {
            get {
                return this.alignment == ContentAlignment.MiddleLeft;
            }
        }

        public bool AlignmentIsMR {
            get {
                return this.alignment == ContentAlignment.MiddleRight;
            }
        }

        public bool AlignmentIsMC {
            get {
                return this.alignment == ContentAlignment.MiddleCenter;
            }
        }

        public bool AlignmentIsBL {
            get {
                return this.alignment == ContentAlignment.BottomLeft;
            }
        }

        public bool AlignmentIsBR {
            get {
                return this.alignment == ContentAlignment.BottomRight;
            }
        }

        public bool AlignmentIsBC {
            get {
                return this.alignment == ContentAlignment.BottomCenter;
            }
        }

        /// <summary>
        /// x and y start as the space left over in each axis; the switches then keep the full
        /// amount (bottom/right), halve it (middle/center) or zero it (top/left). Example: parent
        /// 100x50, child 20x10 gives 80 and 40, so MiddleCenter returns (40,20), BottomRight
        /// (80,40), TopLeft (0,0). A child larger than the parent makes the leftover negative and
        /// shifts it up or left.
        /// </summary>
        public PointF GetLocation(SizeF parent, SizeF child) {
            float x = parent.Width - child.Width;
            float y = parent.Height - child.Height;
            switch (this.alignment) {
            case ContentAlignment.TopLeft:
            case ContentAlignment.TopCenter:
            case ContentAlignment.TopRight:
                y = 0;
                break;
            case ContentAlignment.MiddleLeft:
            case ContentAlignment.MiddleCenter:
            case ContentAlignment.MiddleRight:
                y /= 2;
                break;
            }
            // Bottom rows and right columns match no case in either switch and so keep the whole
            // leftover.
            switch (this.alignment) {
            case ContentAlignment.TopLeft:
            case ContentAlignment.MiddleLeft:
            case ContentAlignment.BottomLeft:
                x = 0;
                break;
            case ContentAlignment.TopCenter:
            case ContentAlignment.MiddleCenter:
            case ContentAlignment.BottomCenter:
                x /= 2;
                break;
            }
            return new PointF(x, y);
        }

        public static implicit operator ContentAlignment(AlignmentSetting self) {
            return self.alignment;
        }
    }
}
