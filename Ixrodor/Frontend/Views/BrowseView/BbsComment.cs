/*
 * Shows one board comment as a header row of labels above a panel whose text is painted by hand.
 * Setting Text splits and normalizes the lines. FitHeight then measures them, resizes the control
 * and records RenderingSize, whose width TextArea_Paint uses as its layout width, so FitHeight has
 * to run before the text is painted. Clicks on the header, the labels or the text panel are all
 * raised as this control's Click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Ixrodor.Frontend.Views.BrowseView
{
	public class BbsComment : UserControl {
		/// <summary>
		/// Runs after InitializeComponent so that these fonts replace the ones the designer code
		/// sets on several labels.
		/// </summary>
		public BbsComment() {
			InitializeComponent();
			HeaderPanel.Font = SystemFonts.SmallCaptionFont;
			label2.Font		 = HeaderPanel.Font;
			label4.Font		 = HeaderPanel.Font;
			label6.Font		 = HeaderPanel.Font;
			number.Font		 = HeaderPanel.Font;
			author.Font		 = HeaderPanel.Font;
			hashid.Font		 = HeaderPanel.Font;
			trip.Font		 = HeaderPanel.Font;
			timestamp.Font	 = HeaderPanel.Font;
		}

		/// <summary>
		/// Starts empty, so Text reads as empty and FitHeight takes its empty branch until Text is
		/// set.
		/// </summary>
		string[] lines = new string[0];
		private static readonly string[] LineSplitter = new string[]{Environment.NewLine};
		
		/// <summary>
		/// For example, "", "a  ", "", "b", " " becomes "a", "", "b"; blank lines between text
		/// lines are kept.
		/// </summary>
		private static IEnumerable<string> FormatLines(IEnumerable<string> lines) {
			// trims trailing whitespace and drops empty lines at the start and the end
			return new List<string>(lines).Select(line => line.TrimEnd())
										  .SkipWhile(line => line.Length == 0)
										  .Reverse()
										  .SkipWhile(line => line.Length == 0)
										  .Reverse();
		}

		[System.ComponentModel.DefaultValue("Message Text")]
		public override string Text {
			get {return String.Join(Environment.NewLine, lines);}
			// Splits only on Environment.NewLine, so a bare line feed stays inside one line; a
			// null value throws NullReferenceException.
			set {lines = FormatLines(value.Split(LineSplitter, StringSplitOptions.None)).ToArray();}
		}
		
		Size preferredSize = Size.Empty;
		/// <summary>
		/// Stays Size.Empty until FitHeight runs.
		/// </summary>
		public Size RenderingSize {
			get {return this.preferredSize;}
		}
		
		public string Number {
			get {return this.number.Text;}
			set {this.number.Text = value;}
		}

		public string Author {
			get {return this.author.Text;}
			set {this.author.Text = value;}
		}

		public string Trip {
			get {return this.trip.Text;}
			set {
				this.trip.Text		= value;
				// An empty or null trip hides the label, so it takes no space in the docked
				// header.
				this.trip.Visible	= !String.IsNullOrEmpty(value);
			}
		}

		public DateTime? TimeStamp {
			get {
				// The value is parsed back from the label text with the current culture, so text
				// set by other means must parse or the getter throws FormatException.
				if (String.IsNullOrEmpty(this.timestamp.Text))
					return null;
				return DateTime.Parse(this.timestamp.Text,
										null,
										System.Globalization.DateTimeStyles.AssumeLocal);
			}
			set {
				if (value != null)
					this.timestamp.Text = Utility.Serialize(value.Value.ToLocalTime());
				else 
					this.timestamp.Text = String.Empty;
			}
		}

		public string ID {
			get {return this.hashid.Text;}
			set {this.hashid.Text = value;}
		}

		/// <summary>
		/// Measures the size needed to show the given lines at the given width, header included
		/// </summary>
		public static SizeF MeasureSize(Graphics g, Font font, string[] lines, int clientWidth) {
			string comment = String.Join(Environment.NewLine, lines);
			SizeF size = g.MeasureString(comment, font, clientWidth);
			size.Height += 20;	// add the header height
			return size;
		}
		
		public void FitHeight() {
			// With no lines, the control shrinks so that TextArea keeps only its vertical padding:
			// a Height of 149, a TextArea of 129 and a padding of 0 give a Height of 20, the
			// header alone.
			if (this.lines == null || this.lines.Length == 0) {
				this.Height			+= (this.TextArea.Padding.Vertical - this.TextArea.Height);
				this.preferredSize.Width	= 0;
				this.preferredSize.Height	= this.Height;
				return;
			}

			// With the designer's sizes this is 12 + 3 = 15.
			this.HeaderPanel.Height = this.number.Height +
										this.HeaderPanel.Padding.Vertical;

			string comment = String.Join(Environment.NewLine, lines);
			SizeF size = default(SizeF);
			using (Graphics g = this.CreateGraphics()) {
				// Measured with this.Font and the control's width; TextArea_Paint draws with the
				// same Font, so the measured and painted text agree.
				size = g.MeasureString(comment, this.Font, this.Width);
			}
			// Adjusts by the difference between the needed and current TextArea height: a Height
			// of 149, a TextArea of 129, a measured 45.6 and a padding of 0 give 149 + 45 - 129 =
			// 65.
			this.Height += ((Int32)(size.Height) + this.TextArea.Padding.Vertical) - this.TextArea.Height;
			this.preferredSize.Width = (int)Math.Ceiling(size.Width);
			this.preferredSize.Height = this.Height;
		}

		private void BbsComment_Load(object sender, System.EventArgs e) {	
			this.SetStyle(ControlStyles.Opaque, true);
            this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			// Each label copies BackColor at load time, so a later change to the control's
			// BackColor does not reach them.
			this.label2		.BackColor = this.BackColor;
			this.label4		.BackColor = this.BackColor;
			this.label6		.BackColor = this.BackColor;
			this.number		.BackColor = this.BackColor;
			this.author		.BackColor = this.BackColor;
			this.hashid		.BackColor = this.BackColor;
			this.trip		.BackColor = this.BackColor;
			this.timestamp	.BackColor = this.BackColor;
		}

		private void TextArea_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			System.Drawing.Text.TextRenderingHint hint = e.Graphics.TextRenderingHint;
			// Antialiasing applies to this drawing only; the earlier hint is restored at the end.
			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			float lineheight = this.Font.GetHeight(e.Graphics);
			using (SolidBrush brush = new SolidBrush(this.ForeColor)) {
				// The layout width comes from FitHeight so that wrapping matches the measurement;
				// text more than 1200 pixels down is cut off.
				e.Graphics.DrawString(
					String.Join(Environment.NewLine, lines),
					this.Font,
					brush,
					new RectangleF(0, 0, preferredSize.Width, 1200));
			}
			e.Graphics.TextRenderingHint = hint;
		}

		private void TextArea_Click(object sender, System.EventArgs e) {
			// The designer wires every label, HeaderPanel and TextArea here, so a click anywhere
			// on the comment raises this control's Click.
			this.OnClick(e);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if(disposing && components != null)
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.HeaderPanel = new System.Windows.Forms.Panel();
			this.hashid = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.timestamp = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.trip = new System.Windows.Forms.Label();
			this.author = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.number = new System.Windows.Forms.Label();
			this.TextArea = new System.Windows.Forms.Panel();
			this.HeaderPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// HeaderPanel
			// 
			this.HeaderPanel.BackColor = System.Drawing.Color.Transparent;
			this.HeaderPanel.Controls.Add(this.hashid);
			this.HeaderPanel.Controls.Add(this.label6);
			this.HeaderPanel.Controls.Add(this.timestamp);
			this.HeaderPanel.Controls.Add(this.label4);
			this.HeaderPanel.Controls.Add(this.trip);
			this.HeaderPanel.Controls.Add(this.author);
			this.HeaderPanel.Controls.Add(this.label2);
			this.HeaderPanel.Controls.Add(this.number);
			this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
			this.HeaderPanel.Name = "HeaderPanel";
			this.HeaderPanel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 1);
			this.HeaderPanel.Size = new System.Drawing.Size(346, 20);
			this.HeaderPanel.TabIndex = 0;
			this.HeaderPanel.Click += new System.EventHandler(this.TextArea_Click);
			// 
			// hashid
			// 
			this.hashid.AutoSize = true;
			this.hashid.Dock = System.Windows.Forms.DockStyle.Left;
			this.hashid.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.hashid.ForeColor = System.Drawing.SystemColors.WindowText;
			this.hashid.Location = new System.Drawing.Point(302, 2);
			this.hashid.Margin = new System.Windows.Forms.Padding(0);
			this.hashid.Name = "hashid";
			this.hashid.Size = new System.Drawing.Size(23, 12);
			this.hashid.TabIndex = 6;
			this.hashid.Text = "???";
			this.hashid.UseMnemonic = false;
			this.hashid.Click += new System.EventHandler(this.TextArea_Click);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Dock = System.Windows.Forms.DockStyle.Left;
			this.label6.ForeColor = System.Drawing.SystemColors.GrayText;
			this.label6.Location = new System.Drawing.Point(280, 2);
			this.label6.Margin = new System.Windows.Forms.Padding(3, 0, 1, 0);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(22, 12);
			this.label6.TabIndex = 5;
			this.label6.Text = "ID：";
			this.label6.UseMnemonic = false;
			this.label6.Click += new System.EventHandler(this.TextArea_Click);
			// 
			// timestamp
			// 
			this.timestamp.AutoSize = true;
			this.timestamp.Dock = System.Windows.Forms.DockStyle.Left;
			this.timestamp.ForeColor = System.Drawing.SystemColors.WindowText;
			this.timestamp.Location = new System.Drawing.Point(171, 2);
			this.timestamp.Margin = new System.Windows.Forms.Padding(0);
			this.timestamp.Name = "timestamp";
			this.timestamp.Size = new System.Drawing.Size(109, 12);
			this.timestamp.TabIndex = 4;
			this.timestamp.Text = "2008/09/22 23:48:46";
			this.timestamp.UseMnemonic = false;
			this.timestamp.Click += new System.EventHandler(this.TextArea_Click);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Dock = System.Windows.Forms.DockStyle.Left;
			this.label4.ForeColor = System.Drawing.SystemColors.GrayText;
			this.label4.Location = new System.Drawing.Point(160, 2);
			this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(11, 12);
			this.label4.TabIndex = 3;
			this.label4.Text = "：";
			this.label4.UseMnemonic = false;
			this.label4.Click += new System.EventHandler(this.TextArea_Click);
			// 
			// trip
			// 
			this.trip.AutoSize = true;
			this.trip.Dock = System.Windows.Forms.DockStyle.Left;
			this.trip.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.trip.ForeColor = System.Drawing.Color.ForestGreen;
			this.trip.Location = new System.Drawing.Point(118, 2);
			this.trip.Margin = new System.Windows.Forms.Padding(0);
			this.trip.Name = "trip";
			this.trip.Size = new System.Drawing.Size(42, 12);
			this.trip.TabIndex = 7;
			this.trip.Text = "◆TRIP";
			this.trip.UseMnemonic = false;
			this.trip.Visible = false;
			this.trip.Click += new System.EventHandler(this.TextArea_Click);
			// 
			// author
			// 
			this.author.AutoSize = true;
			this.author.Dock = System.Windows.Forms.DockStyle.Left;
			this.author.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.author.ForeColor = System.Drawing.Color.ForestGreen;
			this.author.Location = new System.Drawing.Point(61, 2);
			this.author.Margin = new System.Windows.Forms.Padding(0);
			this.author.Name = "author";
			this.author.Size = new System.Drawing.Size(57, 12);
			this.author.TabIndex = 2;
			this.author.Text = "ななしさん";
			this.author.UseMnemonic = false;
			this.author.Click += new System.EventHandler(this.TextArea_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Dock = System.Windows.Forms.DockStyle.Left;
			this.label2.ForeColor = System.Drawing.SystemColors.GrayText;
			this.label2.Location = new System.Drawing.Point(26, 2);
			this.label2.Margin = new System.Windows.Forms.Padding(3, 0, 1, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(35, 12);
			this.label2.TabIndex = 1;
			this.label2.Text = "名前：";
			this.label2.UseMnemonic = false;
			this.label2.Click += new System.EventHandler(this.TextArea_Click);
			// 
			// number
			// 
			this.number.AutoSize = true;
			this.number.Dock = System.Windows.Forms.DockStyle.Left;
			this.number.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.number.ForeColor = System.Drawing.Color.Blue;
			this.number.Location = new System.Drawing.Point(0, 2);
			this.number.Name = "number";
			this.number.Size = new System.Drawing.Size(26, 12);
			this.number.TabIndex = 0;
			this.number.Text = "666";
			this.number.UseMnemonic = false;
			this.number.Click += new System.EventHandler(this.TextArea_Click);
			// 
			// TextArea
			// 
			this.TextArea.AutoSize = true;
			this.TextArea.BackColor = System.Drawing.Color.Transparent;
			this.TextArea.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TextArea.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.TextArea.Location = new System.Drawing.Point(0, 20);
			this.TextArea.Name = "TextArea";
			this.TextArea.Size = new System.Drawing.Size(346, 129);
			this.TextArea.TabIndex = 1;
			this.TextArea.Paint += new System.Windows.Forms.PaintEventHandler(this.TextArea_Paint);
			this.TextArea.Click += new System.EventHandler(this.TextArea_Click);
			// 
			// BbsComment
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.TextArea);
			this.Controls.Add(this.HeaderPanel);
			this.Name = "BbsComment";
			this.Size = new System.Drawing.Size(346, 149);
			this.Load += new System.EventHandler(this.BbsComment_Load);
			this.HeaderPanel.ResumeLayout(false);
			this.HeaderPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel HeaderPanel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label number;
		private System.Windows.Forms.Label hashid;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label timestamp;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label author;
		private System.Windows.Forms.Panel TextArea;
		private System.Windows.Forms.Label trip;
	}
}
