using System;

namespace Ixrodor
{
	/// <summary>
	/// Base32 with the "extended hex" alphabet (RFC 4648: 0-9 then A-V), five bits a character.
	/// </summary>
	public static class Base32
	{
		const string HexAlphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUV";

		/// <summary>
		/// The whole bytes the characters hold; bits left over at the end are dropped. A character
		/// outside the alphabet throws FormatException.
		/// </summary>
		public static byte[] FromBase32HexString(string text)
		{
			var bytes = new byte[text.Length * 5 / 8];
			int buffer = 0, bits = 0, n = 0;
			foreach (var c in text.ToUpperInvariant())
			{
				int v = HexAlphabet.IndexOf(c);
				if (v < 0)
					throw new FormatException();
				buffer = (buffer << 5) | v;
				bits += 5;
				if (bits >= 8)
				{
					bits -= 8;
					bytes[n++] = (byte)(buffer >> bits);
				}
				buffer &= (1 << bits) - 1;
			}
			return bytes;
		}
	}
}
