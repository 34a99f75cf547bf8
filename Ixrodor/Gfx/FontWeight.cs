namespace Ixrodor.Gfx
{
	/// <summary>
	/// フォントウェイトを表す列挙型です。
	/// </summary>
	public enum FontWeight : int
	{
		/// <summary> 極細。 </summary>
		Thin = 100,

		/// <summary> 特細。 </summary>
		ExtraLight = 200,

		/// <summary> 細字。 </summary>
		Light = 300,

		/// <summary> 標準。 </summary>
		Normal = 400,

		/// <summary> 標準 (Normal の別名)。 </summary>
		Regular = 400,

		/// <summary> 中字。 </summary>
		Medium = 500,

		/// <summary> やや太字。 </summary>
		SemiBold = 600,

		/// <summary> 太字。 </summary>
		Bold = 700,

		/// <summary> 特太。 </summary>
		ExtraBold = 800,

		/// <summary> 極太。 </summary>
		Black = 900,

		/// <summary> 超極太。 </summary>
		ExtraBlack = 950,
	}
}
