/*
 * Defines message types and an immutable message record whose three constructors fill different
 * subsets of fields, leaving the rest null.
 */
using System;

namespace Ixrodor
{
	public enum MessageType
	{
		Report,
		Warning,
		
		Retrieved,
		Broadcasted,
	}

	public delegate void MessageHandler(Message msg);

	public class Message
	{
		public readonly MessageType Type;
		public readonly object Source;
		public readonly string Scope;
		public readonly string Token;
		public readonly string[] Body;
		public readonly DateTime ServerTime;

		public readonly string Author;
		public readonly string Mail;
		public readonly string Id;

		public Message(MessageType type, object source, string scope, string token, DateTime st, string author, string mail, string id, params string[] body)
		{
			this.Type = type;
			this.Source = source;
			this.Scope = scope;
			this.Token = token;
			this.Author = author;
			this.Mail = mail;
			this.Id = id;
			this.Body = body;
			this.ServerTime = st;
		}

		public Message(MessageType type, object source, string scope, string token, DateTime st, params string[] body)
		{
			this.Type = type;
			this.Source = source;
			this.Scope = scope;
			this.Token = token;
			this.Body = body;
			this.ServerTime = st;
		}

		/// <summary>
		/// Stamps ServerTime with the local clock; Source, Scope, Token, Author, Mail and Id stay
		/// null.
		/// </summary>
		public Message(MessageType type, params string[] body)
		{
			this.Type = type;
			this.Body = body;
			this.ServerTime = DateTime.Now;
		}

		/// <summary>
		/// Hashes Token and Scope joined by "@"; null parts become empty, so a message with neither
		/// hashes as "@". Equals is not overridden here, so equality stays by reference.
		/// </summary>
		public override int GetHashCode()
		{
			return (Token + "@" + Scope).GetHashCode();
		}
	}
}
