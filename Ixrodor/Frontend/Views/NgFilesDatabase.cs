/*
 * Keeps a table of unwanted files keyed by MD5 hash, loaded once from a text file, and reports
 * whether given bytes match an entry. Each line holds a 27-character Base32 hex hash followed by a
 * comment. NgFileRecord parses the line, and NgFileSignature supplies the byte-wise equality and
 * hash code that the dictionary lookup needs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

namespace Ixrodor.Frontend.Views
{
	/// <summary>
	/// NGファイルリストを一元管理するオブジェクト
	/// </summary>
	public static class NgFilesDatabase
	{
		private static readonly Dictionary<NgFileSignature, NgFileRecord> records;
		
		static NgFilesDatabase()
		{
			records = new Dictionary<NgFileSignature,NgFileRecord>();
			md5 = new MD5CryptoServiceProvider();

      // Any error other than a malformed line ends loading silently, keeping the records already
      // added.
      try
      {
        // ファイルが無かったときは同梱されたサンプルファイルをロードする
        string name = "NGFiles.txt";
        // Relative names resolve against the current directory, and the default file is read only
        // when NGFiles.txt is absent.
        if (!File.Exists(name))
        {
          name = "NGFiles.Default.txt";
        }

        // Code page 932 is Shift_JIS.
        using (var reader = new StreamReader(name, Encoding.GetEncoding(932)))
        {
          string line;
          // Loading stops at the first empty line as well as at the end of the file.
          while (!string.IsNullOrEmpty(line = reader.ReadLine()))
          {
            try
            {
              var rec = NgFileRecord.ParseLine(line);
              // When hashes repeat, the first line's record is kept.
              if (!records.ContainsKey(rec.Signature))
                records.Add(rec.Signature, rec);
            }
            catch (FormatException) { ; }
          }
        }
      }
      catch
      {
        // ロードできなくても無視する
      }
		}

    public static int RecordCount
    {
      get
      {
        return records.Count;
      }
    }

		/// <summary>
		/// 所有しているデータベースに、指定したファイルデータのエントリがあるか調べます。
		/// </summary>
		/// <param name="data">調べるファイルの中身のバイト配列を指定します。</param>
		/// <returns>エントリがあればそのコメントを、なければ null を返します。</returns>
		public static string IsMatch(byte[] data)
		{
			// An empty table returns null without hashing.
			if (records.Count == 0)
				return null;

			var md5hash = md5.ComputeHash(data);
			var signature = new NgFileSignature(md5hash);
			NgFileRecord r;
			if (records.TryGetValue(signature, out r))
			{
				return r.Comment;
			}
			return null;
		}

		private static readonly MD5CryptoServiceProvider md5;
	}

	struct NgFileSignature
	{
		public readonly byte[] Hash;
		private readonly int hashCode;

		public NgFileSignature(byte[] md5hash)
		{
			this.Hash = md5hash;
			this.hashCode = 0;
			// XORs the four 32-bit words of the 16-byte MD5; BitConverter throws if the array is
			// shorter than 16 bytes.
			this.hashCode ^= BitConverter.ToInt32(Hash, 0);
			this.hashCode ^= BitConverter.ToInt32(Hash, 4);
			this.hashCode ^= BitConverter.ToInt32(Hash, 8);
			this.hashCode ^= BitConverter.ToInt32(Hash, 12);
		}

		public override bool Equals(object obj)
		{
			var o = (NgFileSignature)obj;
			// Equality compares the hash bytes, so two signatures built from separate arrays with
			// the same content match.
			return Utility.AreEqual(Hash, o.Hash);
		}

		public override int GetHashCode()
		{
			return hashCode;
		}

		public override string ToString()
		{
			return string.Join("-", (from octet in this.Hash
            select octet.ToString ("X2")).ToArray ());
		}
	}

	struct NgFileRecord
	{
		public readonly NgFileSignature Signature;
		public readonly string Comment;
		public readonly bool Marked;

		public NgFileRecord(byte[] md5hash, string comment)
		{
			Signature = new NgFileSignature(md5hash);

			// A leading '*' sets Marked and is dropped from the comment, so "*spam" gives "spam".
			if (comment.StartsWith("*"))
			{
				this.Comment = comment.Substring(1);
				this.Marked = true;
			}
			else
			{
				this.Comment = comment;
				this.Marked = false;
			}
		}

		public override bool Equals(object obj)
		{
			var o = (NgFileRecord)obj;
			return Utility.AreEqual(Signature.Hash, o.Signature.Hash);
		}

		public override int GetHashCode()
		{
			return this.Signature.GetHashCode();
		}

		/// <summary>
		/// 行文字列に記述されたNGファイルレコードのデータを解析して、それを反映したNGファイルレコードを生成して返します。
		/// </summary>
		/// <param name="line">解析する行文字列を指定します。</param>
		/// <returns>生成されたNGファイルレコードを返します。</returns>
		public static NgFileRecord ParseLine(string line)
		{
			// A line shorter than 27 characters throws FormatException, which the loader skips.
			if (line.Length < 27)
				throw new FormatException();

			byte[] hash = Base32.FromBase32HexString(line.Substring(0, 27));
			// The comment starts right at index 27. A separator character there stays in the
			// comment and hides a following '*' from the mark check.
			return new NgFileRecord(hash, line.Substring(27));
		}
	}
}
