using System.Xml.Serialization;

namespace Ixrodor.Frontend.Configuration.Settings.LiveStyles
{
	/// <summary>
	/// One overlay style's animation: frame rate, spin wait, spacing, passing time and the
	/// animator's buffering switches, each changed from the overlay menu.
	/// </summary>
	public class LiveStyleSettings
	{
		public LiveStyleSettings()
		{
			FrameRate = 30;
			Distance = 50;
			PassingTime = 5.0;
			DoubleBuffering = true;
		}

		[XmlAttribute("frameRate")]
		public int FrameRate { get; set; }

		/// <summary>
		/// The animator's spin slice ("コマ落ち対策"); 0 turns it off.
		/// </summary>
		[XmlAttribute("spinning")]
		public int Spinning { get; set; }

		/// <summary>
		/// Spacing between comments, in percent of the font height.
		/// </summary>
		[XmlAttribute("distance")]
		public int Distance { get; set; }

		/// <summary>
		/// Seconds a comment stays on the screen.
		/// </summary>
		[XmlAttribute("passingTime")]
		public double PassingTime { get; set; }

		[XmlAttribute("vsync")]
		public bool Vsync { get; set; }

		[XmlAttribute("doubleBuffering")]
		public bool DoubleBuffering { get; set; }

		[XmlAttribute("recycleBuffer")]
		public bool RecycleBuffer { get; set; }
	}
}
