/*
 * One hosted site, saved as XML attributes of a site element: its URI, port and cumulative
 * counters. The two live session counts are not saved, since they count open sessions that
 * disconnects decrement.
 */
namespace Ixrodor
{
	using System;
	using System.Net.Sockets;
	using System.Xml.Serialization;

	using Ixrodor.Providers.P2P;

	[XmlType]
	public class HostingSite
	{
		/// <summary>
		/// Needed by XmlSerializer.
		/// </summary>
		public HostingSite ()
		{
		}

		public HostingSite (string uri, int port)
		{
			this.Uri	= uri;
			this.Port	= port;
		}

		[XmlAttribute]
		public string Uri;

		[XmlAttribute]
		public int Port;

		[XmlAttribute]
		public long RecvMsgCount;

		[XmlAttribute]
		public long RecvCmdCount;

		[XmlIgnore]
		public long SessionConnected;
		
		[XmlIgnore]
		public long SessionAccepted;
		
		[XmlAttribute]
		public long SessionShutdown;

		[XmlAttribute]
		public long SessionDisconnected;

		[XmlAttribute]
		public long CacheHit;
	}
}
