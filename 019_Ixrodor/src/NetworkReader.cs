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

		public override string ReadLine()
		{
			string s = base.ReadLine();
			return s;
		}
	}
}
