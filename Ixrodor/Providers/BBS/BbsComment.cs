/*
 * A user control that shows one post: header labels for number, author, trip, timestamp and ID,
 * plus a body panel whose text is drawn by hand in TextArea_Paint. Setting Text, loading the
 * control and changing its font all call FitHeight, which resizes the control so the body panel
 * fits the text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Linq;

namespace Ixrodor.Providers.BBS
{
	public partial class BbsComment : UserControl
	{
		string text;

		public BbsComment()
		{
			this.InitializeComponent();
			// Replaces the fonts the designer set on every header label with the system small
			// caption font.
			this.HeaderPanel.Font = SystemFonts.SmallCaptionFont;
			this.label2.Font = this.HeaderPanel.Font;
			this.label4.Font = this.HeaderPanel.Font;
			this.label6.Font = this.HeaderPanel.Font;
			this.number.Font = this.HeaderPanel.Font;
			this.author.Font = this.HeaderPanel.Font;
			this.hashid.Font = this.HeaderPanel.Font;
			this.trip.Font = this.HeaderPanel.Font;
			this.timestamp.Font = this.HeaderPanel.Font;
		}

		[DefaultValue("Message Text")]
		public override string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
				this.FitHeight();
			}
		}

		public string Number
		{
			get
			{
				return this.number.Text;
			}
			set
			{
				this.number.Text = value;
			}
		}

		public string Author
		{
			get
			{
				return this.author.Text;
			}
			set
			{
				this.author.Text = value;
			}
		}

		public string Trip
		{
			get
			{
				return this.trip.Text;
			}
			set
			{
				this.trip.Text = value;
				// The trip label is hidden when there is no trip.
				this.trip.Visible = !string.IsNullOrEmpty(value);
			}
		}

		public DateTime TimeStamp
		{
			get
			{
				// Parses the label text back, so this only works for text that DateTime.Parse
				// accepts.
				return DateTime.Parse(this.timestamp.Text);
			}
			set
			{
				this.timestamp.Text = Utility.Serialize(value);
			}
		}

		public string ID
		{
			get
			{
				return this.hashid.Text;
			}
			set
			{
				this.hashid.Text = value;
			}
		}


		void FitHeight()
		{
			if (this.text != null)
			{
				this.HeaderPanel.Height = this.number.Height + this.HeaderPanel.Padding.Vertical;
				string[] lines = this.text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
				float w = 0;
				using(Graphics g = this.CreateGraphics())
				{
					g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
					foreach (string i in lines.Reverse().SkipWhile(pred => pred.Length == 0).Reverse())
					{
						SizeF s2 = g.MeasureString(i, Font);
						w = Math.Max(w, s2.Width);
					}
				}
				var ps = TextArea.Padding;
				// Body height is the line count times the font height; e.g. three lines at a
				// 12-pixel font need 36 pixels.
				Size s = new Size((int)Math.Ceiling(w), lines.Length * this.Font.Height);
				// Grows or shrinks the whole control by the gap between the needed and the current
				// body height, plus the body's vertical padding, leaving the header as it is.
				// Example: a 123-pixel body that needs 36 pixels, with no padding, shrinks the
				// control by 87.
				this.Height = this.Height + (s.Height + ps.Vertical - this.TextArea.Height);
			}
		}

		private void BbsComment_Load(object sender, EventArgs e)
		{
			this.FitHeight();
		}

		private void BbsComment_FontChanged(object sender, EventArgs e)
		{
			this.FitHeight();
		}

		private void TextArea_Paint(object sender, PaintEventArgs e)
		{
			if (this.text == null)
				return;
			e.Graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
			int h = 0;
			string[] lines = this.text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
			using (Brush b = new SolidBrush(this.ForeColor))
			{
				// Trailing empty lines are skipped; each remaining line is drawn one font height
				// below the previous one.
				foreach (string i in lines.Reverse().SkipWhile(pred => pred.Length == 0).Reverse())
				{
					e.Graphics.DrawString(i, this.Font, b, 0, h);
					h += this.Font.Height;
				}
			}
		}
	}
}
