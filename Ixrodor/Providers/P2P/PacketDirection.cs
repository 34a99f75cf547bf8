namespace Ixrodor.Providers.P2P
{
	/// <summary>
	/// パケットの通信方向のコードです。
	/// </summary>
	public enum PacketDirection
	{
		/// <summary>発信方向</summary>
		Outgoing,

		/// <summary>着信方向</summary>
		Incoming
	}
}
