using System;
using System.Net.Sockets;

namespace Ixrodor.Providers.P2P
{
	/// <summary>
	/// Delegate signature of <see cref="Ixrodor.Providers.P2P.Listener.Connected" />.
	/// </summary>
	/// <param name="connection" type="System.Net.Sockets.TcpClient">オープン済みのソケットです。</param>
	/// <param name="protocol" type="System.Version">アプリケーションのプロトコルバージョンです。</param>
	/// <param name="program" type="System.Version">アプリケーションのプログラムバージョンです。</param>
	/// <param name="peerId" type="System.Guid">このアプリケーション（ホスト）のGUIDです。</param>
	/// <seealso cref="Ixrodor.Providers.P2P.Listener.Connected" />
	public delegate void ConnectionHandler(TcpClient connection, Version protocol, Version program, Guid peerId);
}
