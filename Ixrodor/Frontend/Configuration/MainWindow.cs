/*
 * Stores the main window's position and size as XML attributes, with int.MaxValue in every field
 * meaning nothing has been saved yet.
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
	[XmlType("mainwindow")]
	public class MainWindow
	{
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
		/// An unsaved X or Y falls back to 64, while an unsaved width or height keeps the caller's
		/// value. With all defaults, (0,0,800,600) becomes (64,64,800,600).
		/// </summary>
		public Rectangle GetProperBounds(Rectangle rectangle)
		{
			if (X != int.MaxValue) rectangle.X = X; else rectangle.X = 64;
			if (Y != int.MaxValue) rectangle.Y = Y; else rectangle.Y = 64;
			if (W != int.MaxValue) rectangle.Width = W;
			if (H != int.MaxValue) rectangle.Height = H;
			return rectangle;
		}
		
		[XmlAttribute("x")]
		public int X = int.MaxValue;
		[XmlAttribute("y")]
		public int Y = int.MaxValue;
		[XmlAttribute("width")]
		public int W = int.MaxValue;
		[XmlAttribute("height")]
		public int H = int.MaxValue;
	}
}
