/*
 * A StreamWriter fixed to Shift JIS encoding, whose WriteLine simply calls the base.
 */
using System.Text;
using System.IO;

namespace Ixrodor
{
	public sealed class NetworkWriter : StreamWriter
	{
		public NetworkWriter(Stream stream) : base(stream, Encoding.GetEncoding("shift_jis")) { }

		public override void WriteLine(string line)
		{
			base.WriteLine(line);
		}
	}
}
