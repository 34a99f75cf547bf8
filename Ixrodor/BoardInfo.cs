/*
 * Holds a board's identity (title, host, board name) and splits a thread URI into host, board and
 * thread parts.
 */
using System;

using System.Net.Cache;
using System.Security;
using System.Text.RegularExpressions;

namespace Ixrodor
{
    public struct BoardInfo
    {
        public readonly string title;
        public readonly string hostname;
        public readonly string boardname;

        public BoardInfo(string host, string board)
        {
            // The title defaults to "?" when only host and board are given.
            this.title = "?";
            this.hostname = host;
            this.boardname = board;
        }

        public BoardInfo(string title, string host, string board)
        {
            this.title = title;
            this.hostname = host;
            this.boardname = board;
        }
    }
    
     public struct UriInfo
    {
        /// <summary>
        /// The board is the last path segment that has no dot and at least one character other than
        /// a digit or hyphen, optionally followed by a numeric thread segment. For a path ending in
        /// /test/read.cgi/news/123/, board is news and thread is 123; without a thread segment,
        /// Thread is empty.
        /// </summary>
        private static readonly Regex re =
            new Regex(@"//(?<host>[^/]+)(/.+)*/(?<board>[^/\.]*[^/\.0-9-][^/\.]*)(/(?<thread>[0-9]+))?");

        public readonly string Host;
        public readonly string Board;
        public readonly string Thread;

        private UriInfo(string host, string board, string thread)
        {
            Host = host;
            Board = board;
            Thread = thread;
        }

        public static UriInfo Parse(string uri)
        {
            Match m = re.Match(uri);
            if (!m.Success)
                throw new FormatException();
            return new UriInfo(
                m.Groups["host"].Value,
                m.Groups["board"].Value,
                m.Groups["thread"].Value);
        }
    }
}
