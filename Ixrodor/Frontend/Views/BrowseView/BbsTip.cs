/*
 * Shows a set of comments in a borderless pop-up placed just above and to the left of the mouse
 * cursor. On Load the window is filled with the comments, resized to fit the rendered content, and
 * then kept inside the working area of its screen.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ixrodor.Providers;
using Ixrodor.Frontend.Configuration;

namespace Ixrodor.Frontend.Views.BrowseView
{
	public partial class BbsTip : Form
	{
		private readonly ArticleKey articleKey;
		private readonly BbsCommentInfo[] comments;

		public BbsTip(ArticleKey articleKey, BbsCommentInfo[] comments)
			: base()
		{
			this.articleKey = articleKey;
			this.comments = comments;

			InitializeComponent();
			// The -12 offset puts the cursor inside the window's top-left corner.
			this.Location = Cursor.Position + new Size(-12, -12);
			this.bbsControl1.Document.BackColor = SystemColors.Info;
		}

		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				this.bbsControl1.Font = base.Font;
			}
		}

		private void BbsTip_Load(object sender, EventArgs e)
		{
			foreach (var comment in comments)
				bbsControl1.AppendMessage(articleKey, comment, SystemColors.WindowText, false, false);

			// The content's scroll size is enlarged by the difference between the window size and
			// the control's client size, which covers the panel border.
			Size = bbsControl1.Document.Body.ScrollRectangle.Size + (Size - bbsControl1.ClientRectangle.Size);

			var rc = this.Bounds;
			var screen = Screen.FromRectangle(this.Bounds);
			rc.Width = Math.Min(rc.Width, screen.WorkingArea.Width);
			rc.Height = Math.Min(rc.Height, screen.WorkingArea.Height);
			rc.X = Math.Max(rc.X, screen.WorkingArea.X);
			rc.Y = Math.Max(rc.Y, screen.WorkingArea.Y);

			// Shifting by the overhang keeps the right edge inside the working area. With an area
			// right of 1920, X of 1800 and width of 300, X moves back 180 to 1620. Widths were
			// clamped first, so this never pushes the left edge out.
			rc.X -= rc.Right - Math.Min(rc.Right, screen.WorkingArea.Right);
			rc.Y -= rc.Bottom - Math.Min(rc.Bottom, screen.WorkingArea.Bottom);

			this.Bounds = rc;
		}
	}
}
