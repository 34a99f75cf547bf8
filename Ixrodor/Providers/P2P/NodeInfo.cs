/*
 * Holds one known peer endpoint, its last update time in UTC and a failure flag, and converts it
 * to and from the "endpoint%time" text exchanged with peers. Equality and hashing use the endpoint
 * alone.
 */
using System;
using System.Net;

namespace Ixrodor.Providers.P2P {
	/// <summary>
	/// 既知のノードに関する情報を保持するエントリ。
	/// </summary>
	internal class NodeInfo : IComparable<NodeInfo> {
		public readonly IPEndPoint EndPoint;
		public DateTime UpdatedTime;
		public bool Failed;
		public NodeInfo(IPEndPoint endpoint, DateTime time) {
			// Only UTC is accepted, so every stored UpdatedTime is UTC; Parse converts the time
			// before calling here.
			if(time.Kind != DateTimeKind.Utc) throw new ArgumentException();
			this.EndPoint = endpoint;
			this.UpdatedTime = time;
		}
		public NodeInfo(IPEndPoint endpoint) {
			this.EndPoint = endpoint;
			this.UpdatedTime = Chronos.UtcNow;
		}
		public override bool Equals(object obj) {
			return EndPoint.Equals(((NodeInfo)obj).EndPoint);
		}
		public override int GetHashCode() {
			return EndPoint.GetHashCode();
		}
		public override string ToString() {
			return NetUtility.Serialize(EndPoint) + "%" + Utility.Serialize(UpdatedTime.ToLocalTime());
		}
		public string Serialize(PeerSession session) {
			var time = this.UpdatedTime;
			// Peers below VersionToUseUtc expect local time, and Parse reverses this conversion
			// for them.
			if(session.ProtocolVersion < Protocol.VersionToUseUtc) time = time.ToLocalTime();
			return NetUtility.Serialize(EndPoint) + "%" + Utility.Serialize(time);
		}

		public int CompareTo(NodeInfo other) {
			// The arguments are swapped, so newer entries sort first.
			return other.UpdatedTime.CompareTo(UpdatedTime);
		}
		public static NodeInfo Parse(string text, Version protocolVersion) {
			// The last '%' separates the time; text without one gets the current time.
			var pos = text.LastIndexOf('%');
			if(pos < 0) return new NodeInfo(NetUtility.GetEndPoint(text, false), Chronos.UtcNow);
			var time = Utility.GetDateTime(text.Substring(pos + 1));
			if(protocolVersion >= Protocol.VersionToUseUtc) time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
			else time = DateTime.SpecifyKind(time, DateTimeKind.Local).ToUniversalTime();
			return new NodeInfo(NetUtility.GetEndPoint(text.Substring(0, pos), false), time);
		}
	}
}
