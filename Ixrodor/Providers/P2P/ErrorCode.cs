namespace Ixrodor.Providers.P2P
{
	/// <summary>
	/// 自ホストが接続を拒否するときの理由コードです。
	/// </summary>
	public enum ErrorCode : byte
	{
		/// <summary>接続数が満杯です。</summary>
		FULL_CONNECTED = 0,

		/// <summary>ハンドシェイク失敗時、メジャーバージョンが異なったので失敗する。</summary>
		REJECT_MAJOR = 1,

		/// <summary>ハンドシェイク失敗時、マイナーバージョンが異なったので失敗する。</summary>
		REJECT_MINOR = 2,
	}
}
