using System;
using System.Net;
using System.Web;
namespace Ixrodor.Providers.P2P {
	/// <summary>
	/// セッションにアクセスすることを抽象化するためのインターフェイス。
	/// Commandモジュールに渡される。
	/// </summary>
	public interface ISession {
		/// <summary>
		/// Peers send program version information in packets only from protocol 1.2
		/// (VersionToSendProgVer) onward.
		/// </summary>
		Version ProtocolVersion { get; }
		Version ProgramVersion { get; }
		/// <summary>
		/// Peers exchange PeerId only from protocol 1.5 (VersionToSendPeerId) onward.
		/// </summary>
		Guid PeerId { get; }
		IPEndPoint RemoteEndPoint { get; }
		/// <summary>
		/// パケットを送信する
		/// 送信には順序が保証される
		/// (Nicortの場合リレースレッド経由で送る場合も保証される)
		/// </summary>
		/// <param name="command">コマンド</param>
		/// <param name="args">引数</param>
		void SendAsync(string command, params string[] args);
	}
}
