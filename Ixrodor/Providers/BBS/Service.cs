using System;
using System.Text.RegularExpressions;

namespace Ixrodor.Providers.BBS
{
	public struct UriInfo
	{
		/// <summary>
		/// The board is the last path segment before an optional numeric thread segment; it may not
		/// contain dots, nor be all digits and '-'.
		/// </summary>
		static readonly Regex re = new Regex(@"//(?<host>[^/]+)(/.+)*/(?<board>[^/\.]*[^/\.0-9-][^/\.]*)(/(?<thread>[0-9]+))?");

		public readonly string Host;
		public readonly string Board;
		public readonly string Thread;

		UriInfo(string host, string board, string thread)
		{
			this.Host = host;
			this.Board = board;
			this.Thread = thread;
		}

		public static UriInfo Parse(string uri)
		{
			Match m = re.Match(uri);
			if (!m.Success)
				throw new FormatException();
			// A missing thread segment gives an empty string, not null.
			return new UriInfo(m.Groups["host"].Value, m.Groups["board"].Value, m.Groups["thread"].Value);
		}
	}

	public static class Service
	{
		static readonly BoardProviderImpl boardprovider = new BoardProviderImpl();

		public static BoardProvider BoardProvider
		{
			get { return boardprovider; }
		}

		/// <summary>
		/// 指定されたホストに BBS がインストールされている前提で、強制的に BoardImpl を作る。
		/// </summary>
		/// <param name="host">777.example.com など</param>
		/// <param name="name">板の名</param>
		public static Board CreateBoardDirectly(string host, string name)
		{
			return new BoardImpl(new BoardInfo(host, name));
		}
	}
}
