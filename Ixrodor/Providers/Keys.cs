using System;

namespace Ixrodor.Providers
{
	/// <summary>
	/// Names a board by its service's domain and the board name, whatever host serves it; written
	/// as "http://domain/name/".
	/// </summary>
	public struct BoardKey
	{
		public readonly string Domain;
		public readonly string Name;

		public BoardKey(string domain, string name)
		{
			this.Domain = domain;
			this.Name = name;
		}

		public BoardKey(Service service, string name)
			: this(service.Domain, name)
		{
		}

		public Uri PermanentUrl { get { return new Uri(ToString()); } }

		/// <summary>
		/// Reads "http://domain/name/"; the name may hold slashes (e.g. "game/1234").
		/// </summary>
		public static BoardKey Parse(string s)
		{
			var uri = new Uri(s);
			return new BoardKey(uri.Host, uri.AbsolutePath.Trim('/'));
		}

		public static bool operator ==(BoardKey a, BoardKey b) { return a.Domain == b.Domain && a.Name == b.Name; }
		public static bool operator !=(BoardKey a, BoardKey b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is BoardKey && this == (BoardKey)obj; }
		public override int GetHashCode() { return (Domain ?? "").GetHashCode() ^ (Name ?? "").GetHashCode(); }
		public override string ToString() { return string.Format("http://{0}/{1}/", Domain, Name); }
	}

	/// <summary>
	/// Names a thread by domain, board and thread name; written as "http://domain/board/name",
	/// which Parse reads back.
	/// </summary>
	public struct ArticleKey
	{
		public static readonly ArticleKey Invalid = new ArticleKey();

		public readonly string Domain;
		public readonly string Board;
		public readonly string Name;

		/// <summary>
		/// A thread file name keeps only its key: "1234567890.dat" and "1234567890.cgi" (as
		/// subject.txt lists them) both give "1234567890".
		/// </summary>
		public ArticleKey(string domain, string board, string name)
		{
			if (name != null && (name.EndsWith(".dat") || name.EndsWith(".cgi")))
				name = name.Substring(0, name.Length - 4);
			this.Domain = domain;
			this.Board = board;
			this.Name = name;
		}

		public ArticleKey(BoardKey board, string name)
			: this(board.Domain, board.Name, name)
		{
		}

		public bool IsInvalid { get { return Domain == null; } }

		/// <summary>
		/// The path is board then name, so a board with a slash gives three segments.
		/// </summary>
		public Uri PermanentUrl { get { return new Uri(ToString()); } }

		/// <summary>
		/// Reads what ToString writes: the last segment is the name, the ones between host and it
		/// the board.
		/// </summary>
		public static ArticleKey Parse(string s)
		{
			const string scheme = "http://";
			if (!s.StartsWith(scheme))
				throw new FormatException(s);
			s = s.Substring(scheme.Length);
			int i = s.IndexOf('/');
			int j = s.LastIndexOf('/');
			if (i <= 0 || j <= i + 1 || j == s.Length - 1)
				throw new FormatException(s);
			return new ArticleKey(s.Substring(0, i), s.Substring(i + 1, j - i - 1), s.Substring(j + 1));
		}

		public static bool operator ==(ArticleKey a, ArticleKey b) { return a.Domain == b.Domain && a.Board == b.Board && a.Name == b.Name; }
		public static bool operator !=(ArticleKey a, ArticleKey b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is ArticleKey && this == (ArticleKey)obj; }
		public override int GetHashCode() { return (Domain ?? "").GetHashCode() ^ (Board ?? "").GetHashCode() ^ (Name ?? "").GetHashCode(); }
		public override string ToString() { return string.Format("http://{0}/{1}/{2}", Domain, Board, Name); }
	}

	/// <summary>
	/// Where a board is served: its key, host and name; its page is "http://host/name/".
	/// </summary>
	public struct BoardDesc
	{
		public readonly BoardKey Key;
		public readonly string Host;
		public readonly string Name;

		public BoardDesc(BoardKey key, string host, string name)
		{
			this.Key = key;
			this.Host = host;
			this.Name = name;
		}

		public Uri WebEntityUrl { get { return new Uri(string.Format("http://{0}/{1}/", Host, Name)); } }
	}

	/// <summary>
	/// Where a thread is served: its key, host, board and name; its address is
	/// "http://host/board/name", and the name may carry a query (Twitter's "filter?track=...").
	/// </summary>
	public struct ArticleDesc
	{
		public readonly ArticleKey Key;
		public readonly string Host;
		public readonly string Board;
		public readonly string Name;

		public ArticleDesc(ArticleKey key, string host, string board, string name)
		{
			this.Key = key;
			this.Host = host;
			this.Board = board;
			this.Name = name;
		}

		public Uri WebEntityUrl { get { return new Uri(string.Format("http://{0}/{1}/{2}", Host, Board, Name)); } }
	}
}
