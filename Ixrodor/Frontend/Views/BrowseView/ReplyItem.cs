/*
 * Pairs one comment with its vertical position and height, and turns it into a BbsComment control
 * whose Tag points back to the item so the control can reach its data.
 */
using System;
using System.Windows.Forms;
using Nicort.Data;
using Ixrodor.Frontend.Configuration;

namespace Ixrodor.Frontend.Views.BrowseView
{
	class ReplyItem
	{
		public BbsCommentInfo Message;
		public int Position;
		public int Height;

		public BbsComment CreateControl(Service service)
		{
			var comment = new BbsComment();
			comment.Number = Message.Number.ToString();
			comment.Author = Message.Author;
			comment.Trip = Message.Trip;
			comment.ID = Message.Hash;
			comment.TimeStamp = Message.Time;
			// The body lines are joined with the platform newline.
			comment.Text = String.Join(Environment.NewLine, Message.Body);
			comment.Tag = this;
			return comment;
		}
	}
}
