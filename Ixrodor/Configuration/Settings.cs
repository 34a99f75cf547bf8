/*
 * Stores the hosting site list as XML in settings.xml. Read yields an empty Settings on any
 * failure, such as a missing or malformed file. Write saves to a temporary file and keeps up to
 * three older copies.
 */
namespace Ixrodor.Configuration
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;
	using System.Xml.Serialization;
	using System.IO;

	[XmlRoot ("settings")]
	public class Settings
	{
		public static Settings Read()
		{
			XmlSerializer		ser;

			ser	= new XmlSerializer(typeof (Settings));
			try
			{
				using (Stream in_file = new FileStream ("settings.xml", FileMode.Open))
					return (Settings) ser.Deserialize (in_file);
			}
			catch
			{
				return new Settings ();
			}
		}

		public bool Write()
		{
			lock (typeof (Settings))
			{
				XmlSerializer ser;
				ser = new XmlSerializer (typeof(Settings));
				try
				{
					using (Stream ou = new FileStream ("settings-0.xml", FileMode.Create))
						ser.Serialize (ou, this);
					
					// Backups shift down: 2 to 3, 1 to 2, then the current file to 1. File.Move
					// throws on an existing target, so settings-3 is deleted first.
					if (File.Exists ("settings-2.xml"))
					{
						if (File.Exists ("settings-3.xml"))
							File.Delete ("settings-3.xml");
						
						File.Move ("settings-2.xml", "settings-3.xml");
					}

					if (File.Exists ("settings-1.xml"))
						File.Move ("settings-1.xml", "settings-2.xml");
					
					if (File.Exists("settings.xml"))
						File.Move ("settings.xml", "settings-1.xml");
					
					File.Move		("settings-0.xml", "settings.xml");
			
					return true;
				}
				catch
				{
					return false;
				}
			}
		}
		
		[XmlIgnore]
		public readonly List<HostingSite> SiteList
			= new List<HostingSite> ();

		/// <summary>
		/// XmlSerializer cannot set the readonly list, so this array writes it out as site elements
		/// and refills it on read.
		/// </summary>
		[XmlElement ("site")]
		public HostingSite[] xsite
		{
			get
			{
				return this.SiteList.ToArray();
			}

			set
			{
				this.SiteList.Clear();
				this.SiteList.AddRange(value);
			}
		}
	}
}
