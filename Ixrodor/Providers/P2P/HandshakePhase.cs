/*
 * Names the stages of the application-layer handshake as an enumeration.
 */
namespace Ixrodor.Providers.P2P
{
	/// <summary>
	/// アプリケーション層でのハンドシェイクの各段階です。
	/// </summary>
	public enum HandshakePhase
	{
		/// <summary>
		/// Values count up from zero, so reordering members changes them.
		/// </summary>
		ExchangeProtocolVersion,

		EstablishSession,

		ExchangeProgramVersion,

		ExchangePeerId,

		Engage
	}
}
