/*
 * Holds the live window's XML-serialized settings: view style, feature flags, font size,
 * constraint level, and saved position and size. Bounds copies a rectangle into X/Y/W/H.
 * GetProperBounds overlays the saved values onto a caller's rectangle, where int.MaxValue means
 * "not saved" and leaves the caller's value.
 */
using System.Xml.Serialization;
using DA;
using Ixrodor;
using Ixrodor.Providers.BBS;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;

namespace Ixrodor.Frontend.Configuration
{
	[XmlType("livewindow")]
	public class LiveWindow
	{
		[XmlAttribute("viewstyle")]
		public ViewStyle ViewStyle;
		[XmlAttribute("mecab")]
		public bool UseMeCab;
		[XmlAttribute("colorful")]
		public bool Colorful;
		[XmlAttribute("saveimage")]
		public bool SaveImage;
		
		[XmlIgnore]
		public Rectangle Bounds
		{
			set
			{
				this.X = value.X;
				this.Y = value.Y;
				this.W = value.Width;
				this.H = value.Height;
			}
		}
		/// <summary>
		/// With the defaults (X and Y unsaved, W=640, H=480), the rectangle (10,20,300,200) comes
		/// back as (10,20,640,480).
		/// </summary>
		public Rectangle GetProperBounds(Rectangle rectangle)
		{
			if (X != int.MaxValue) rectangle.X = X;
			if (Y != int.MaxValue) rectangle.Y = Y;
			if (W != int.MaxValue) rectangle.Width = W;
			if (H != int.MaxValue) rectangle.Height = H;
			return rectangle;
		}
		
		/// <summary>
		/// int.MaxValue is the "no value saved" marker that GetProperBounds tests for.
		/// </summary>
		[XmlAttribute("x")]
		public int X = int.MaxValue;
		[XmlAttribute("y")]
		public int Y = int.MaxValue;
		[XmlAttribute("width")]
		public int W = 640;
		[XmlAttribute("height")]
		public int H = 480;
		[XmlAttribute("fontsize")]
		public int FontSize = 24;
		[XmlAttribute("constraintlevel")]
		public ConstraintLevel ConstraintLevel = ConstraintLevel.Readable;
	}
}
