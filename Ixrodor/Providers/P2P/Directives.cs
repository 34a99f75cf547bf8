namespace Ixrodor.Providers.P2P
{
	/// <summary>
	/// 指示のコードです。
	/// </summary>
	public enum Directives
	{
		/// <summary>
		/// Only directive code defined; its value 0 is also the enum's default.
		/// </summary>
		BoostFrequentcy = 0,
	}
}
