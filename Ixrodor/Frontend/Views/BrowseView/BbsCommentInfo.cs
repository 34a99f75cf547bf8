/*
 * Holds a read-only copy of one comment's fields, filled from a Message, from CommentContents, or
 * from just a number and body lines. The last form leaves every other field at its default: null
 * references, a null Time and the default CommentType.
 */
using System;
using Ixrodor.Providers;


namespace Ixrodor.Frontend.Views.BrowseView {
	public sealed class BbsCommentInfo
	{
		public readonly Comment				Source;
		public readonly int					Number;
		public readonly string[]			Body;
		public readonly CommentType			Type;
		public readonly string				Author;
		public readonly string				Mail;
		public readonly string				Trip;
		public readonly string				Hash;
		public readonly string				BeId;
		public readonly DateTime?			Time;
		
		public BbsCommentInfo(Message message) {
			this.Source			= message.Source;
			this.Number			= message.Number;
			this.Body			= message.Body;
			// Type comes from message.Source, so a Message with a null Source throws here.
			this.Type			= message.Source.Type;
			this.Author			= message.Author;
			this.Mail			= message.Mail;
			this.Trip			= message.Trip;	
			this.Hash			= message.Hash;
			this.BeId			= message.BeId;
			this.Time			= message.Time;
		}

		public BbsCommentInfo(CommentContents contents) {
			this.Source			= contents.Source;
			this.Number			= contents.Number;
			this.Body			= contents.Body;
			this.Type			= contents.Type;
			this.Author			= contents.Author;
			this.Mail			= contents.Mail;
			this.Trip			= contents.Trip;
			this.Hash			= contents.Hash;
			this.BeId			= contents.BeId;
			this.Time			= contents.Time;
		}

		/// <summary>
		/// params allows new BbsCommentInfo(3, "a", "b"); zero is accepted, a negative number
		/// throws, and the array is stored as given.
		/// </summary>
		public BbsCommentInfo(int number, params string[] body)
		{
			if (number < 0)
				throw new ArgumentException();
			if (body == null)
				throw new ArgumentNullException("body");
			
			this.Number		= number;
			this.Body		= body;
		}
	}
}
