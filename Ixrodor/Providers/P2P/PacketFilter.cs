namespace Ixrodor.Providers.P2P
{
	/// <summary>
	/// 着信パケットを検閲するデリゲートの署名型です。
	/// この処理はソケットの着信スレッドをブロックしないように終了を待ってはいけません。
	/// </summary>
	/// <param name="session" type="Ixrodor.Providers.P2P.ISession">接続済みのセッションです。</param>
	/// <param name="transactionId" type="System.Int32">トランザクションIDです。レスポンスならリクエストの値が戻されます。</param>
	/// <param name="command" type="System.String">アプリケーションコマンド</param>
	/// <param name="lines" type="System.String[]">ひとつのパケット内の複数行データ</param>
	/// <seealso cref="Ixrodor.Providers.P2P.PacketTransceiver.PacketFilter" />
	public delegate void PacketFilter(ISession session, int transactionId, string command, string[] lines);
}
