namespace Ixrodor
{
	using System;
	using Ixrodor.Providers;

	/// <summary>
	/// Represents the kind of a message passed from the providers to the data manager.
	/// </summary>
	public enum MessageType
	{
		/// <summary>
		/// A thread was joined.
		/// </summary>
		Join,
		/// <summary>
		/// A thread was left.
		/// </summary>
		Leave,
		/// <summary>
		/// A comment relayed by a peer; the data manager registers it on its article.
		/// </summary>
		Warning,
		/// <summary>
		/// A comment read from the board by this node.
		/// </summary>
		Notice,
	}

	/// <summary>
	/// Defines a message handler.
	/// </summary>
	/// <param name="msg">Message.</param>
	public delegate void MessageHandler(Message msg);

	/// <summary>
	/// Represents a comment of a thread on its way to the views, with the fields its service reads
	/// out of it. The views may rewrite the body and mark the message.
	/// </summary>
	public class Message
	{
		public readonly MessageType Type;
		public readonly ArticleKey ArticleKey;
		public readonly Comment Source;
		public readonly int Number;
		public readonly string Author;
		public readonly string Repl;
		public readonly string Trip;
		public readonly string Mail;
		public readonly string Hash;
		public readonly string BeId;
		public readonly DateTime? Time;

		/// <summary>
		/// Gets or sets the body lines.
		/// </summary>
		public string[] Body { get; set; }

		/// <summary>
		/// Gets or sets whether the message was posted by the user.
		/// </summary>
		public bool MyComment { get; set; }

		/// <summary>
		/// Gets or sets whether the message points to a comment of the user.
		/// </summary>
		public bool ReplyToMe { get; set; }

		/// <summary>
		/// Gets or sets whether the message is shown in the condensed (small) font.
		/// </summary>
		public bool Condence { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Message"/> class.
		/// </summary>
		/// <param name="type">Kind of the message.</param>
		/// <param name="articleKey">Key of the article.</param>
		/// <param name="contents">Contents of the comment.</param>
		public Message(MessageType type, ArticleKey articleKey, CommentContents contents)
		{
			this.Type = type;
			this.ArticleKey = articleKey;
			this.Source = contents.Source;
			this.Number = contents.Number;
			this.Body = contents.Body;
			this.Author = contents.Author;
			this.Repl = contents.Repl;
			this.Trip = contents.Trip;
			this.Mail = contents.Mail;
			this.Hash = contents.Hash;
			this.BeId = contents.BeId;
			this.Time = contents.Time;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Message"/> class of a comment read from
		/// the board.
		/// </summary>
		public Message(ArticleKey articleKey, CommentContents contents)
			: this(MessageType.Notice, articleKey, contents)
		{
		}

		/// <summary>
		/// Gets the comment.
		/// </summary>
		public Comment Comment { get { return Source; } }

		/// <summary>
		/// Gets the time of the comment on the server's clock (UTC).
		/// </summary>
		public DateTime ServerTime { get { return Source.Time; } }

		/// <summary>
		/// One comment gives one hash, whether it came from the board or from a peer.
		/// </summary>
		public override int GetHashCode()
		{
			return (Number + "@" + ArticleKey).GetHashCode();
		}
	}
}
