namespace Ixrodor.Providers.P2P
{
	/// <summary>
	/// <see cref="Ixrodor.Providers.P2P.PacketTransceiver.Established" />イベントのデリゲート方の署名です。
	/// </summary>
	/// <param name="session" type="Ixrodor.Providers.P2P.ISession">
	/// 呼ばれた時点で、ハンドシェイクが完了した接続済み状態のセッションです。
	/// </param>
	/// <seealso cref="Ixrodor.Providers.P2P.PacketTransceiver.Established" />
	public delegate void SessionHandler(ISession session);
}
