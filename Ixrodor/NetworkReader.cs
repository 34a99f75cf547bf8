using System.Text;
using System.IO;

namespace Ixrodor
{
	public sealed class NetworkReader : StreamReader
	{
		/// <summary>
		/// Lines are decoded as Shift-JIS; ReadLine returns null at end of stream.
		/// </summary>
		public NetworkReader(Stream stream) : base(stream, Encoding.GetEncoding("shift_jis")) { }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// Reads byte by byte up to the line's end and no further, so a poll of the socket still
		/// sees the next packet (a buffered read would leave it unseen in the buffer).
		/// </summary>
		public override string ReadLine()
		{
			var line = new MemoryStream();
			int b;
			while ((b = BaseStream.ReadByte()) >= 0 && b != '\n')
				line.WriteByte((byte)b);
			if (b < 0 && line.Length == 0)
				return null;
			string s = CurrentEncoding.GetString(line.GetBuffer(), 0, (int)line.Length);
			return s.TrimEnd('\r');
		}
	}
}
