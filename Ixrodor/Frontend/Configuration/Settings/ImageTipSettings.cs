/*
 * Image tip settings stored in XML: transparency as an attribute and maximum size as an element,
 * defaulting to 480 by 360.
 */
using System.Drawing;
using System.Xml.Serialization;

namespace Ixrodor.Frontend.Configuration.Settings
{
	public class ImageTipSettings
	{
		public ImageTipSettings()
		{
		}

		[XmlAttribute("transparency")]
		public float Transparency { get; set; }

		[XmlElement("maximumSize")]
		public Size MaximumSize = new Size(480, 360);
	}
}
