using System;
using System.Collections.Generic;

namespace Ixrodor.Providers
{
	/// <summary>
	/// One kind bit, then the reader's source bits (OptionalMask) and Obsoleted.
	/// </summary>
	[Flags]
	public enum CommentType
	{
		/// <summary>A comment written on a board.</summary>
		Normal = 0x0001,
		/// <summary>A made-up comment (Demonstration).</summary>
		General = 0x0002,
		/// <summary>A one-line post (Twitter).</summary>
		Text = 0x0004,
		/// <summary>A post of several lines (Twitter).</summary>
		MultiLine = 0x0008,
		/// <summary>A comment the board deleted ("あぼーん").</summary>
		Aborn = 0x0010,
		/// <summary>The line that closes a full thread ("Over 1000 Thread").</summary>
		TERM_OVER1000 = 0x0020,
		/// <summary>Shitaraba's closing comment of a deleted thread.</summary>
		ShitarabaDele = 0x0040,
		/// <summary>Shitaraba's closing comment of an archived thread.</summary>
		ShitarabaArchive = 0x0080,
		/// <summary>A reader's report of a failure.</summary>
		Error = 0x0100,
		/// <summary>The program's own notice.</summary>
		System = 0x0200,

		/// <summary>Bits a reader sets on what it read from its source.</summary>
		OptionalMask = 0xFF0000,
		/// <summary>Read with the whole thread rather than as new.</summary>
		Obsoleted = 0x1000000,
	}

	public static class CommentTypeExtensions
	{
		/// <summary>
		/// True for comments somebody wrote, false for deletions, closing lines, errors and
		/// notices.
		/// </summary>
		public static bool IsWritten(this CommentType type)
		{
			return (type & (CommentType.Normal | CommentType.General | CommentType.Text | CommentType.MultiLine)) != 0;
		}

		/// <summary>
		/// True for a comment read with the whole thread (when it was joined) rather than as new.
		/// </summary>
		public static bool IsFirstRetrieve(this CommentType type)
		{
			return (type & CommentType.Obsoleted) != 0;
		}

		/// <summary>
		/// True for a comment that no board reader marked with its source bits: one a peer made.
		/// </summary>
		public static bool FromPeerNetwork(this CommentType type)
		{
			return (type & CommentType.OptionalMask) == 0;
		}
	}

	/// <summary>
	/// A comment as its service stores it: body lines plus the service's own data fields (for the
	/// 2ch family: name, mail, date/ID, and the title on the first comment).
	/// </summary>
	public class Comment
	{
		public Comment(int number, DateTime time, string[] body, string[] data, CommentType type)
		{
			this.Number = number;
			this.Time = time;
			this.Body = body;
			this.Data = data;
			this.Type = type;
		}

		public int Number { get; private set; }
		public DateTime Time { get; private set; }
		public string[] Body { get; private set; }
		public string[] Data { get; private set; }
		public CommentType Type { get; private set; }
	}

	/// <summary>
	/// The comments one read brought, with the times of the request, the response and the
	/// server's clock.
	/// </summary>
	public class CommentArchive : List<Comment>
	{
		public DateTime? RequestTime { get; set; }
		public DateTime? ResponseTime { get; set; }
		public DateTime? ServerTime { get; set; }
		public bool ServerClockChanged { get; set; }
	}

	/// <summary>
	/// A comment's fields as the service reads them out of its data.
	/// </summary>
	public class CommentContents
	{
		public CommentContents(Comment source, string author, string repl, string trip, string mail, string hash, string beid, DateTime? time, string title)
		{
			this.Source = source;
			this.Author = author;
			this.Repl = repl;
			this.Trip = trip;
			this.Mail = mail;
			this.Hash = hash;
			this.BeId = beid;
			this.Time = time;
			this.Title = title;
		}

		/// <summary>
		/// Author, mail (a link) and hash (the writer's ID) only.
		/// </summary>
		public CommentContents(Comment source, string author, string mail, string hash, DateTime? time)
			: this(source, author, null, null, mail, hash, null, time, null)
		{
		}

		public Comment Source { get; private set; }
		public int Number { get { return Source.Number; } }
		public string[] Body { get { return Source.Body; } }
		public CommentType Type { get { return Source.Type; } }
		public string Author { get; private set; }
		public string Repl { get; private set; }
		public string Trip { get; private set; }
		public string Mail { get; private set; }
		public string Hash { get; private set; }
		public string BeId { get; private set; }
		public DateTime? Time { get; private set; }
		public string Title { get; private set; }
	}

	/// <summary>
	/// The comment numbers an anchor points at, both ends included.
	/// </summary>
	public struct CommentRange
	{
		public int StartNumber;
		public int LastNumber;

		/// <summary>
		/// As an anchor writes it: "5" or "5-7".
		/// </summary>
		public override string ToString()
		{
			return StartNumber == LastNumber ? StartNumber.ToString() : StartNumber + "-" + LastNumber;
		}
	}
}
