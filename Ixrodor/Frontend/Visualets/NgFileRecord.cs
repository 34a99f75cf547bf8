/*
 * One parsed line of an NG file: a hash signature with its comment, where two records count as
 * equal by hash alone.
 */
using System;

namespace Ixrodor.Frontend.Visualets
{
	/// <summary>NGファイルの1行を表します。</summary>
	struct NgFileRecord
	{
		public readonly NgFileSignature Signature;
		public readonly string Comment;

		public NgFileRecord(byte[] md5hash, string comment)
		{
			this.Signature = new NgFileSignature(md5hash);
			this.Comment = comment;
		}

		public override bool Equals(object obj)
		{
			var rec = (NgFileRecord)obj;
			return Utility.AreEqual(this.Signature.Hash, rec.Signature.Hash);
		}

		public override int GetHashCode()
		{
			return this.Signature.GetHashCode();
		}

		public static NgFileRecord ParseLine(string line)
		{
			// A line needs 27 base32hex characters, a '*' at index 27, then the comment, which may
			// be empty.
			if (line.Length < 28 || line[27] != '*')
				throw new FormatException();

			var bin = Base32.FromBase32HexString(line.Substring(0, 27));
			return new NgFileRecord(bin, line.Substring(28));
		}
	}
}
