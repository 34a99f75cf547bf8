/*
 * Loads a table of MD5 hashes with comments from a Shift-JIS text file once, when the class is
 * first used. It then answers whether the MD5 of a byte array matches an entry, returning that
 * entry's comment or null. Records are keyed by their signature, which compares hash bytes and
 * caches a hash code. A missing file or a malformed line ends loading quietly, keeping the records
 * read so far.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Linq;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
	internal struct NgFileRecord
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
			var o = (NgFileRecord)obj;
			// Equality ignores the comment and compares hash bytes only, which agrees with
			// GetHashCode.
			return Utility.AreEqual(Signature.Hash, o.Signature.Hash);
		}
		
		public override int GetHashCode()
		{
			return Signature.GetHashCode();
		}
		
		public static NgFileRecord ParseLine(string line)
		{
			// The first 27 characters are the base32-hex hash, index 27 must be '*', and the rest
			// is the comment; anything else throws FormatException.
			if (line.Length < 28 || line[27] != '*') {
				throw new FormatException();
			}
			byte[] signature = Base32.FromBase32HexString(line.Substring(0, 27));
			return new NgFileRecord(signature, line.Substring(28));
		}
	}
	
	internal struct NgFileSignature
	{
		public readonly byte[] Hash;
		private readonly int hashCode;
		
		public NgFileSignature(byte[] md5hash)
		{
			this.Hash = md5hash;
			this.hashCode = 0;
			// XORs the four 32-bit words at offsets 0, 4, 8 and 12, so the hash must hold at least
			// 16 bytes.
			hashCode ^= BitConverter.ToInt32(this.Hash, 0);
			hashCode ^= BitConverter.ToInt32(this.Hash, 4);
			hashCode ^= BitConverter.ToInt32(this.Hash, 8);
			hashCode ^= BitConverter.ToInt32(this.Hash, 12);
		}
		
		public override bool Equals(object obj)
		{
			var o = (NgFileSignature)obj;
			return Utility.AreEqual(Hash, o.Hash);
		}
		
		public override int GetHashCode()
		{
			return hashCode;
		}
		
		public override string ToString()
		{
			return string.Join("-", Hash.Select(octet => octet.ToString("X2")).ToArray());
		}
	}
	
	public class NgFilesDatabase
	{
		private static readonly Dictionary<NgFileSignature, NgFileRecord> records;
		private static readonly MD5CryptoServiceProvider md5;
		
		static NgFilesDatabase()
		{
			records = new Dictionary<NgFileSignature, NgFileRecord>();
			md5 = new MD5CryptoServiceProvider();
			try {
				string filename = "NGFiles.txt";
				if (!File.Exists(filename)) {
					filename = "NGFiles.Default.txt";
				}
				using (var reader = new StreamReader(filename, Encoding.GetEncoding("shift_jis"))) {
					string buffer;
					// Reading stops at the first empty line, not only at end of file.
					while (!string.IsNullOrEmpty(buffer = reader.ReadLine())) {
						var record = NgFileRecord.ParseLine(buffer);
						// When a signature repeats, the later line replaces the earlier one.
						records[record.Signature] = record;
					}
				}
			} catch (IOException) {
				// non-fatal
			} catch (FormatException) {
				// non-fatal
			}
		}
		
		public static int RecordCount {get {return records.Count;}}
		
		public string IsMatch(byte[] data)
		{
			// With an empty table, this returns null without hashing.
			if (records.Count == 0) {
				return null;
			}
			// The downloads call this side by side; one MD5 instance hashes one input at a time.
			byte[] hash;
			lock (md5) {
				hash = md5.ComputeHash(data);
			}
			var signature = new NgFileSignature(hash);
			NgFileRecord record;
			if (records.TryGetValue(signature, out record)) {
				return record.Comment;
			} else {
				return null;
			}
		}
	}
}
