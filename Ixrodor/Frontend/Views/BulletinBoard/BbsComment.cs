/*
 * A bulletin-board comment control: a header row of labels (number, name, optional trip,
 * timestamp, ID) sits above a panel whose body text this code paints itself. Setting Text splits
 * and tidies the lines, FitHeight measures them at the control's width and resizes the control,
 * and the paint handler draws within the width FitHeight recorded. Clicks on any header label, the
 * header or the body are raised as this control's own Click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Gdi = System.Drawing;
using Forms = System.Windows.Forms;

namespace Ixrodor.Frontend.Views.BulletinBoard
{
	public partial class BbsComment : UserControl
	{
		public BbsComment()
		{
			InitializeComponent();
			// Every header label takes the system small caption font, replacing the fonts set in
			// InitializeComponent.
			HeaderPanel.Font = SystemFonts.SmallCaptionFont;
			label2.Font = HeaderPanel.Font;
			label4.Font = HeaderPanel.Font;
			label6.Font = HeaderPanel.Font;
			number.Font = HeaderPanel.Font;
			author.Font = HeaderPanel.Font;
			hashid.Font = HeaderPanel.Font;
			trip.Font = HeaderPanel.Font;
			timestamp.Font = HeaderPanel.Font;
		}

		private static readonly string[] LineSplitter = new[] { Environment.NewLine };

		private string[] lines;
		private Size preferredSize = Size.Empty;

		[DefaultValue("Message Text")]
		public override string Text
		{
			// A null value throws here, because Split is called on it.
			set { lines = FormatLines(value.Split(LineSplitter, StringSplitOptions.None)).ToArray(); }
			get { return lines == null ? string.Empty : string.Join(Environment.NewLine, lines); }
		}

		/// <summary>
		/// Trims trailing whitespace from each line, then drops blank lines at the start and end
		/// while keeping inner ones; for example, "", "a  ", "", "b", "" becomes "a", "", "b".
		/// </summary>
		private static IEnumerable<string> FormatLines(IEnumerable<string> lines)
		{
			return lines.Select(line => line.TrimEnd())
				.SkipWhile(line => line.Length == 0)
				.Reverse()
				.SkipWhile(line => line.Length == 0)
				.Reverse();
		}

		public Size RenderingSize { get { return preferredSize; } }

		public string Number	 { get { return number.Text; } set { number.Text = value; } }
		public string Author	 { get { return author.Text; } set { author.Text = value; } }
		/// <summary>
		/// The trip label is shown only when a non-empty value is set.
		/// </summary>
		public string Trip		 { get { return trip.Text; } set { trip.Text = value; trip.Visible = !string.IsNullOrEmpty(value); } }

		public DateTime? TimeStamp
		{
			get
			{
				// Parses the displayed text back; an empty label yields null.
				return string.IsNullOrEmpty(timestamp.Text)
					? null as DateTime?
					: DateTime.Parse(timestamp.Text, null, System.Globalization.DateTimeStyles.AssumeLocal);
			}

			set
			{
				// Values are shown in local time, matching AssumeLocal when read back.
				if (value.HasValue) timestamp.Text = Utility.Serialize(value.Value.ToLocalTime());
				else timestamp.Text = string.Empty;
			}
		}

		public string ID { get { return hashid.Text; } set { hashid.Text = value; } }


		public static SizeF MeasureSize(Gdi.Graphics g, Font font, string[] lines, int clientWidth)
		{
			var textArea = string.Join(Environment.NewLine, lines);
			var size = g.MeasureString(textArea, font, clientWidth);
			size.Height += 20;
			return size;
		}

		public void FitHeight()
		{
			// With no lines, the body shrinks to its vertical padding and the width is reported as
			// 0.
			if (lines == null || lines.Length == 0)
			{
				this.Height += TextArea.Padding.Vertical - TextArea.Height;
				preferredSize.Width = 0;
				preferredSize.Height = this.Height;
				return;
			}

			HeaderPanel.Height = number.Height + HeaderPanel.Padding.Vertical;

			var textArea = string.Join(Environment.NewLine, lines);
			SizeF size;
			using (var g = this.CreateGraphics()) size = g.MeasureString(textArea, this.Font, this.Width);
			// TextArea fills the space below the header, so changing the control's height by the
			// difference sets the body to the measured height plus padding; for example, a
			// 149-high control with a 129-high body and text measuring 36 becomes 56 high.
			this.Height += (int)size.Height + TextArea.Padding.Vertical - TextArea.Height;
			preferredSize.Width = (int)Math.Ceiling(size.Width);
			preferredSize.Height = this.Height;
		}

		private void BbsComment_Load(object sender, EventArgs e)
		{
			this.SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			label2.BackColor = this.BackColor;
			label4.BackColor = this.BackColor;
			label6.BackColor = this.BackColor;
			number.BackColor = this.BackColor;
			author.BackColor = this.BackColor;
			hashid.BackColor = this.BackColor;
			trip.BackColor = this.BackColor;
			timestamp.BackColor = this.BackColor;
		}

		private void TextArea_Paint(object sender, PaintEventArgs e)
		{
			// アンチエイリアスで文字を描画する。
			TextRenderingHint last = e.Graphics.TextRenderingHint;
			e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

			var height = this.Font.GetHeight(e.Graphics);
			if (lines != null)
			{
				using (var brush = new SolidBrush(this.ForeColor))
				{
					// テキスト本文
					e.Graphics.DrawString(
						string.Join(Environment.NewLine, lines),
						this.Font,
						brush,
						new RectangleF(0, 0, preferredSize.Width, 1200));
				}
			}

			e.Graphics.TextRenderingHint = last;
		}

		private void TextArea_Click(object sender, EventArgs e)
		{
			this.OnClick(e);
		}
	}
}
