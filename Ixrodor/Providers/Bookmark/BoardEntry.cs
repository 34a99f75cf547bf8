/*
 * Serializes one board as an XML "board" element whose title and url fields become attributes.
 */
using System.Xml.Serialization;

namespace Ixrodor.Providers.Bookmark
{
	[XmlType("board")]
	public class BoardEntry
	{
		[XmlAttribute]
		public string title;
		[XmlAttribute]
		public string url;
	}
}
