namespace Ixrodor.Frontend.Views.BrowseView
{
	partial class BbsTip
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.bbsControl1 = new BbsControl();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.bbsControl1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(360, 64);
			this.panel1.TabIndex = 1;
			// 
			// bbsControl1
			// 
			this.bbsControl1.AllowNavigation = false;
			this.bbsControl1.AllowWebBrowserDrop = false;
			this.bbsControl1.AutoScroll = false;
			this.bbsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bbsControl1.Location = new System.Drawing.Point(0, 0);
			this.bbsControl1.Name = "bbsControl1";
			this.bbsControl1.ScriptErrorsSuppressed = true;
			this.bbsControl1.Size = new System.Drawing.Size(358, 62);
			this.bbsControl1.TabIndex = 0;
			this.bbsControl1.WebBrowserShortcutsEnabled = false;
			// 
			// BbsTip
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(360, 64);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximumSize = new System.Drawing.Size(800, 800);
			this.MinimumSize = new System.Drawing.Size(80, 40);
			this.Name = "BbsTip";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "BbsTip";
			this.Load += new System.EventHandler(this.BbsTip_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private BbsControl bbsControl1;
		private System.Windows.Forms.Panel panel1;
	}
}
