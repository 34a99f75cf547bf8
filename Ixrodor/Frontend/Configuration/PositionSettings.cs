/*
 * Stores a saved window rectangle and merges it into a rectangle the caller supplies, then pulls
 * the result back if it misses the working area of the screen it maps to. int.MaxValue in X, Y, W
 * or H means "not saved", so each field overrides the caller's value only once it has been set.
 * The Rect overload lets WPF-style bounds share the same logic.
 */
namespace Ixrodor.Frontend.Configuration {
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Drawing = System.Drawing;
    using Windows = System.Windows;

    public class PositionSettings {
        /// <summary>
        /// Private, so never serialized; after deserialization through the parameterless
        /// constructor these stay 640x480 and are used only when a window is moved back on screen.
        /// </summary>
        private readonly int defaultWidth = 640;
        private readonly int defaultHeight = 480;

        public PositionSettings() {
        }

        public PositionSettings(int defaultWidth, int defaultHeight) {
            this.defaultWidth = defaultWidth;
            this.defaultHeight = defaultHeight;
        }

        [XmlIgnore]
        public Rectangle Bounds {
            // Write-only; it sets all four fields at once, so afterwards every one counts as
            // saved.
            set {
                this.X = value.X;
                this.Y = value.Y;
                this.W = value.Width;
                this.H = value.Height;
            }
        }

        [XmlAttribute("x")]
        public int X = int.MaxValue;

        [XmlAttribute("y")]
        public int Y = int.MaxValue;

        [XmlAttribute("width")]
        public int W = int.MaxValue;

        [XmlAttribute("height")]
        public int H = int.MaxValue;

        /// <summary>
        /// Example: with only X saved as 100 and a caller rectangle (0,0,800,600), the merge gives
        /// (100,0,800,600).
        /// </summary>
        public Rectangle GetProperBounds(Rectangle rectangle) {
            if (this.X != int.MaxValue) {
                rectangle.X = this.X;
            }
            if (this.Y != int.MaxValue) {
                rectangle.Y = this.Y;
            }
            if (this.W != int.MaxValue) {
                rectangle.Width = this.W;
            }
            if (this.H != int.MaxValue) {
                rectangle.Height = this.H;
            }

            // 矩形座標が表示領域外に出ていないかチェック
            var screen = Screen.FromRectangle(rectangle);
            if (screen != null) {
                var workingArea = screen.WorkingArea;
                // With no overlap at all, the window moves to the working area's top-left corner
                // at the default size; a partial overlap is left as it is.
                if (!workingArea.IntersectsWith(rectangle)) {
                    rectangle = workingArea;
                    rectangle.Width = this.defaultWidth;
                    rectangle.Height = this.defaultHeight;
                }
            }
            return rectangle;
        }

        public Windows::Rect GetProperBounds(Windows::Rect rectangle) {
            // The casts truncate, so a Rect at X 10.7 comes back at 10; the result always holds
            // whole numbers.
            var rect = new Drawing::Rectangle((int) rectangle.X, (int) rectangle.Y, (int) rectangle.Width, (int) rectangle.Height);
            rect = this.GetProperBounds(rect);
            rectangle.X = rect.X;
            rectangle.Y = rect.Y;
            rectangle.Width = rect.Width;
            rectangle.Height = rect.Height;
            return rectangle;
        }
    }
}
