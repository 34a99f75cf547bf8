/*
 * Builds a URL-encoded form string of name=value pairs joined by '&', for a query string or a POST
 * body; values are encoded with the Encoding given to the constructor, while names are written
 * unchanged.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Web;
using System.Collections;

namespace Ixrodor
{
	/// <summary>
	/// HTTP GET でのクエリ文字列、POST でのペイロードを作成します。
	/// Append 関数で追加したフィールドはそのまま URL エンコードされます。HTML
	/// エンティティの解釈などは Append 関数の外で行ってください。
	/// </summary>
	public class FormDataBuilder
	{
		public readonly Encoding Encoding;
		private readonly StringBuilder buf = new StringBuilder();

		public FormDataBuilder(Encoding encoding)
		{
			this.Encoding = encoding;
		}

		public override string ToString()
		{
			return buf.ToString();
		}

		public void Append(string name, string value)
		{
			// The '&' goes only between pairs, so the first pair gets none: appending ("a","1")
			// then ("b","x y") gives "a=1&b=x+y".
			if (buf.Length > 0) {
				buf.Append('&');
			}

			buf.AppendFormat("{0}={1}", name,
				HttpUtility.UrlEncode(value, Encoding));
		}

		public void Append(IEnumerable<KeyValuePair<string, string>> collection)
		{
			foreach (var pair in collection) {
				Append(pair.Key, pair.Value);
			}
		}

		public void WriteTo(Stream stream)
		{
			var data = Encoding.UTF8.GetBytes(ToString());
			stream.Write(data, 0, data.Length);
		}
	}
}
