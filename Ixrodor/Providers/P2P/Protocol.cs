using System;

namespace Ixrodor.Providers.P2P {
	/// <summary>
	/// Ixrodor p2p protocol
	/// </summary>
	public static class Protocol {
		/// <summary>
		/// The newest feature threshold, VersionToAdvertiseProduct, is also 1.14, so this build
		/// covers every feature listed below.
		/// </summary>
		public const int VERSION_MAJOR = 1, VERSION_MINOR = 14;
		/// <summary>
		/// System.Version compares Minor as an integer, not as decimal text, so 1.14 ranks above
		/// 1.9 and 1.10. The thresholds below depend on that ordering, where a peer at or above a
		/// threshold gets the feature.
		/// </summary>
		public static Version CurrentVersion = new Version(VERSION_MAJOR, VERSION_MINOR);
		/// <summary>
		/// 必ずclosestピアにパケットが到達するバージョン
		/// </summary>
		public static Version VersionToBoost = new Version(1, 1);
		/// <summary>
		/// パケットにプログラムバージョン情報を含むバージョン
		/// </summary>
		public static Version VersionToSendProgVer = new Version(1, 2);
		/// <summary>
		/// 配信地域と説明をパケットに含むバージョン
		/// </summary>
		public static Version VersionToSendFullFields = new Version(1, 3);
		/// <summary>
		/// 放送局/配信地域に紐付けられた番組情報のキーをStationやの文字列ではなくそれぞれに対応するIntIdにするバージョン
		/// </summary>
		public static Version VersionToUseLocationId = new Version(1, 3);
		/// <summary>
		/// パケット内の各フィールドをエンコード状態に保つバージョン
		/// </summary>
		public static Version VersionToEncodeContents = new Version(1, 4);
		/// <summary>
		/// PeerIdを交換するバージョン
		/// </summary>
		public static Version VersionToSendPeerId = new Version(1, 5);
		/// <summary>
		/// RETRIEVEに対応しているバージョン
		/// </summary>
		public static Version VersionToAcceptRetrieve = new Version(1, 6);
		/// <summary>
		/// SUBSCRIBE_ARTICLEに対応しているバージョン
		/// (送信対象としていた受信者の取りこぼし防止のための修正)
		/// </summary>
		public static Version VersionToSubscribeArticle = new Version(1, 7);
		/// <summary>
		/// 読み捨てる際にCRLFを出力するバグがあったバージョン
		/// </summary>
		public static Version VersionToSendRawDataOld = new Version(1, 8);
		/// <summary>
		/// エンコード/デコードの処理がなされるバージョン
		/// </summary>
		public static Version VersionToSendRawData = new Version(1, 9);
		/// <summary>
		/// UTCによる記録が行われるようになったバージョン
		/// </summary>
		public static Version VersionToUseUtc = new Version(1, 10);
		/// <summary>
		/// 検索に対応するバージョン
		/// </summary>
		public static Version VersionToQuery = new Version(1, 12);
		/// <summary>
		/// 名刺交換に対応するバージョン
		/// </summary>
		public static Version VersionToCrawl = new Version(1, 13);
		/// <summary>
		/// ト書きを広めないバージョン
		/// </summary>
		public static Version VersionToAdvertiseProduct = new Version(1, 14);
	}
}
