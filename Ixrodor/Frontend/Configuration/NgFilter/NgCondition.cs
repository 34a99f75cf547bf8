using System;
using System.Xml.Serialization;

namespace Ixrodor.Frontend.Configuration.NgFilter
{
	/// <summary>
	/// What a filter looks at: the poster's ID (hash) or the comment's text.
	/// </summary>
	public enum NgTarget
	{
		Hash,
		Body,
	}

	/// <summary>
	/// What a filter does with a comment it matches (labels in NgActionItem).
	/// </summary>
	public enum NgAction
	{
		Accept,
		RemoveText,
		ReplaceText,
		IgnoreComment,
		ReplaceComment,
	}

	/// <summary>
	/// How the expression is matched; Plain is the text itself.
	/// </summary>
	public enum NgExpressionType
	{
		Plain,
	}

	/// <summary>
	/// One NG filter: for the live chat modes in ChatMode, a comment whose Target matches
	/// Expression gets Action. UpdateUtcTime is when it was made (ID filters expire the next day).
	/// </summary>
	[XmlType("filter")]
	public class NgCondition
	{
		public NgCondition()
		{
			UpdateUtcTime = Chronos.UtcNow;
		}

		[XmlAttribute("mode")]
		public LiveChatMode ChatMode { get; set; }

		[XmlAttribute("target")]
		public NgTarget Target { get; set; }

		[XmlAttribute("action")]
		public NgAction Action { get; set; }

		[XmlAttribute("expression")]
		public string Expression { get; set; }

		[XmlAttribute("type")]
		public NgExpressionType ExpressionType { get; set; }

		/// <summary>
		/// The text put in by ReplaceText and ReplaceComment.
		/// </summary>
		[XmlAttribute("replacement")]
		public string Replacement { get; set; }

		[XmlAttribute("updated")]
		public DateTime UpdateUtcTime { get; set; }

		/// <summary>
		/// Applies the filter; false stops the later filters (the comment was accepted or dropped,
		/// and a dropped one is set to null).
		/// </summary>
		public bool Process(LiveChatMode mode, ref Message message)
		{
			if ((ChatMode & mode) == 0 || string.IsNullOrEmpty(Expression))
				return true;
			// An ID matches whole; a text matches where it occurs in a line.
			bool match = Target == NgTarget.Hash
				? message.Hash == Expression
				: Array.Exists(message.Body, line => line.Contains(Expression));
			if (!match)
				return true;
			switch (Action)
			{
				case NgAction.Accept:
					return false;
				case NgAction.IgnoreComment:
					message = null;
					return false;
				case NgAction.ReplaceComment:
					message.Body = new[] { Replacement ?? "" };
					return true;
				default:
					// RemoveText and ReplaceText
					string text = Action == NgAction.ReplaceText ? Replacement ?? "" : "";
					message.Body = Array.ConvertAll(message.Body, line => line.Replace(Expression, text));
					return true;
			}
		}
	}
}
