/*
 * Defines window settings that are read from and written to XML, along with enums for view style
 * and constraint level. Each window class exposes public fields as XML attributes and uses
 * int.MaxValue to mean "not saved". The write-only Bounds setter records a rectangle for saving.
 * GetProperBounds lays the saved values over a default rectangle supplied by the caller.
 */
using System.Xml.Serialization;
using System.Drawing;

namespace Ixrodor
{
    public enum ConstraintLevel
    {
        Permissive,
        Readable,
        Liminary,
    }
}

namespace Ixrodor.Configuration
{
    public enum ViewStyle
    {
        Nico,
        Flow,
        Map,
    }

    [XmlType("mainwindow")]
    public class MainWindow
    {
        /// <summary>
        /// A value of int.MaxValue means no position was saved, so GetProperBounds keeps its
        /// fallback instead.
        /// </summary>
        [XmlAttribute("x")]
        public int X = int.MaxValue;
        [XmlAttribute("y")]
        public int Y = int.MaxValue;
        [XmlAttribute("width")]
        public int W = int.MaxValue;
        [XmlAttribute("height")]
        public int H = int.MaxValue;

        [XmlIgnore]
        public Rectangle Bounds
        {
            // Only a setter exists, so the bounds are captured for saving and are read back only
            // through GetProperBounds.
            set { X = value.X; Y = value.Y; W = value.Width; H = value.Height; }
        }

        /// <summary>
        /// The rectangle is a struct passed by value, so the caller's copy is untouched. An unset X
        /// or Y falls back to 64 rather than to the default. For example, an unset X with default
        /// (10,10,300,200) yields X 64, Y 10 if Y was saved as 10.
        /// </summary>
        public Rectangle GetProperBounds(Rectangle rectangle)
        {
            if (this.X != int.MaxValue)
            {
                rectangle.X = this.X;
            }
            else
            {
                rectangle.X = 64;
            }

            if (this.Y != int.MaxValue)
            {
                rectangle.Y = this.Y;
            }
            else
            {
                rectangle.Y = 64;
            }

            if (W != int.MaxValue)
            {
                rectangle.Width = this.W;
            }

            if (H != int.MaxValue)
            {
                rectangle.Height = this.H;
            }

            return rectangle;
        }
    }

    [XmlType("livewindow")]
    public class LiveWindow
    {
        [XmlAttribute("x")]
        public int X = int.MaxValue;
        [XmlAttribute("y")]
        public int Y = int.MaxValue;
        /// <summary>
        /// Unlike MainWindow, width and height start at 640×480, so a fresh instance overrides the
        /// caller's default size.
        /// </summary>
        [XmlAttribute("width")]
        public int W = 640;
        [XmlAttribute("height")]
        public int H = 480;

        [XmlAttribute("fontsize")]
        public int FontSize = 24;
        [XmlAttribute("viewstyle")]
        public ViewStyle ViewStyle;
        [XmlAttribute("mecab")]
        public bool UseMeCab;
        [XmlAttribute("constraintlevel")]
        public ConstraintLevel ConstraintLevel = ConstraintLevel.Readable;
        [XmlAttribute("colorful")]
        public bool Colorful;
        [XmlAttribute("saveimage")]
        public bool SaveImage;

        [XmlIgnore]
        public Rectangle Bounds
        {
            set { X = value.X; Y = value.Y; W = value.Width; H = value.Height; }
        }

        /// <summary>
        /// An unset X or Y keeps the passed rectangle's position here, with no 64 fallback.
        /// </summary>
        public Rectangle GetProperBounds(Rectangle rectangle)
        {
            if (X != int.MaxValue)
            {
                rectangle.X = X;
            }

            if (Y != int.MaxValue)
            {
                rectangle.Y = Y;
            }

            if (W != int.MaxValue)
            {
                rectangle.Width = W;
            }

            if (H != int.MaxValue)
            {
                rectangle.Height = H;
            }

            return rectangle;
        }
    }
}
