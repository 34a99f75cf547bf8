using System;
using System.Net;

namespace Ixrodor.Providers.P2P
{
	/// <summary>
	/// <see cref="Ixrodor.Providers.P2P.SessionHandler">Ixrodor.Providers.P2P.SessionHandler</see> デリゲートの引数として渡され、利用者が情報を参照し、利用者がパケットをサーバーに向かって送るのに使われるインターフェイスです。
	/// </summary>
	/// <seealso cref="Ixrodor.Providers.P2P.SessionHandler" />
	public interface ISession
	{
		/// <summary>セッション単位でユニークな番号</summary>
		long SessionId { get; }

		/// <summary>サーバー側：真、クライアント側：偽</summary>
		bool Passive { get; }

		/// <summary>アプリケーションの P2P プロトコルのバージョン番号</summary>
		Version ProtocolVersion { get; }

		/// <summary>相手側アプリケーションのプログラムのバージョン番号</summary>
		Version ProgramVersion { get; }

		/// <summary>相手のアプリケーションに割り振られたGUID</summary>
		Guid PeerId { get; }

		/// <summary>接続済みの遠端の IP アドレスとポート番号</summary>
		IPEndPoint RemoteEndPoint { get; }

		/// <summary>コマンドを相手に非同期で送信します</summary>
		void SendAsync(string command, params string[] args);
	}
}
