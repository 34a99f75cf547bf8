using System.Xml.Serialization;

namespace Ixrodor.Frontend.Configuration.Settings.LiveStyles
{
	/// <summary>
	/// The flowing (ニコニコ) style; without MultiLine a comment's lines are run into one.
	/// </summary>
	public class NicoStyleSettings : LiveStyleSettings
	{
		public NicoStyleSettings()
			: base()
		{
		}

		[XmlAttribute("multiLine")]
		public bool MultiLine { get; set; }
	}
}
