/*
 * Flow live style settings, adding nothing beyond what the LiveStyleSettings constructor sets.
 */
using System.Xml.Serialization;

namespace Ixrodor.Frontend.Configuration.Settings.LiveStyles
{
	public class FlowStyleSettings : LiveStyleSettings
	{
		public FlowStyleSettings()
			: base()
		{
		}
	}
}
