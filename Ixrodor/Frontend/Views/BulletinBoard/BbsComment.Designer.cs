using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ixrodor.Frontend.Views.BulletinBoard
{
	partial class BbsComment
	{
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private IContainer components;

		/// <summary> 
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード

		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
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

		private Panel HeaderPanel;
		private Label label2;
		private Label number;
		private Label hashid;
		private Label label6;
		private Label timestamp;
		private Label label4;
		private Label author;
		private Panel TextArea;
		private Label trip;
	}
}
