namespace Ixrodor.Frontend {
    partial class BbsForm {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true、破棄しない場合は false です。</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BbsForm));
			System.Windows.Forms.StatusStrip statusStrip1;
			System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
			System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
			System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
			System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
			System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
			System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
			System.Windows.Forms.ToolStripButton MainFontButton;
			this.DelayTimeLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.TopMostButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.AutoScrollButton = new System.Windows.Forms.ToolStripButton();
			this.ColorfulButton = new System.Windows.Forms.ToolStripButton();
			MainFontButton = new System.Windows.Forms.ToolStripButton();
			this.canvas = new System.Windows.Forms.Panel();
			this.scrollbar = new System.Windows.Forms.VScrollBar();
			this.fontMain = new System.Windows.Forms.FontDialog();
			this.MarqueePanel = new System.Windows.Forms.Panel();
			this.MarqueeTimer = new System.Windows.Forms.Timer(this.components);
			statusStrip1 = new System.Windows.Forms.StatusStrip();
			toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
			toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			statusStrip1.SuspendLayout();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripStatusLabel1,
            this.DelayTimeLabel,
            toolStripStatusLabel3});
			statusStrip1.Location = new System.Drawing.Point(0, 440);
			statusStrip1.Name = "statusStrip1";
			statusStrip1.Size = new System.Drawing.Size(567, 23);
			statusStrip1.TabIndex = 2;
			statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			toolStripStatusLabel1.Size = new System.Drawing.Size(56, 18);
			toolStripStatusLabel1.Text = "遅延時間";
			// 
			// DelayTimeLabel
			// 
			this.DelayTimeLabel.Name = "DelayTimeLabel";
			this.DelayTimeLabel.Size = new System.Drawing.Size(22, 18);
			this.DelayTimeLabel.Text = "20";
			// 
			// toolStripStatusLabel3
			// 
			toolStripStatusLabel3.Name = "toolStripStatusLabel3";
			toolStripStatusLabel3.Size = new System.Drawing.Size(20, 18);
			toolStripStatusLabel3.Text = "秒";
			// 
			// TopMostButton
			// 
			this.TopMostButton.Checked = true;
			this.TopMostButton.CheckOnClick = true;
			this.TopMostButton.CheckState = System.Windows.Forms.CheckState.Checked;
			this.TopMostButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.TopMostButton.Image = ((System.Drawing.Image)(resources.GetObject("TopMostButton.Image")));
			this.TopMostButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.TopMostButton.Name = "TopMostButton";
			this.TopMostButton.Size = new System.Drawing.Size(60, 22);
			this.TopMostButton.Text = "前面表示";
			this.TopMostButton.CheckedChanged += new System.EventHandler(this.TopMostButton_CheckedChanged);
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// toolStripSeparator2
			// 
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// toolStripContainer1
			// 
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.Controls.Add(this.canvas);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.scrollbar);
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(567, 398);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.RightToolStripPanelVisible = false;
			this.toolStripContainer1.Size = new System.Drawing.Size(567, 423);
			this.toolStripContainer1.TabIndex = 6;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// toolStripContainer1.TopToolStripPanel
			// 
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
			// 
			// toolStrip1
			// 
			this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TopMostButton,
            toolStripSeparator2,
            this.AutoScrollButton,
            toolStripSeparator4,
            this.ColorfulButton,
            toolStripSeparator1,
            MainFontButton,
            toolStripSeparator3});
			this.toolStrip1.Location = new System.Drawing.Point(3, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(300, 25);
			this.toolStrip1.TabIndex = 0;
			// 
			// AutoScrollButton
			// 
			this.AutoScrollButton.Checked = true;
			this.AutoScrollButton.CheckOnClick = true;
			this.AutoScrollButton.CheckState = System.Windows.Forms.CheckState.Checked;
			this.AutoScrollButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.AutoScrollButton.Image = ((System.Drawing.Image)(resources.GetObject("AutoScrollButton.Image")));
			this.AutoScrollButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.AutoScrollButton.Name = "AutoScrollButton";
			this.AutoScrollButton.Size = new System.Drawing.Size(108, 22);
			this.AutoScrollButton.Text = "オートスクロール";
			this.AutoScrollButton.Click += new System.EventHandler(this.AutoScrollButton_Click);
			// 
			// ColorfulButton
			// 
			this.ColorfulButton.CheckOnClick = true;
			this.ColorfulButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.ColorfulButton.Image = ((System.Drawing.Image)(resources.GetObject("ColorfulButton.Image")));
			this.ColorfulButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ColorfulButton.Name = "ColorfulButton";
			this.ColorfulButton.Size = new System.Drawing.Size(60, 22);
			this.ColorfulButton.Text = "カラフル";
			// 
			// MainFontButton
			// 
			MainFontButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			MainFontButton.Image = ((System.Drawing.Image)(resources.GetObject("MainFontButton.Image")));
			MainFontButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			MainFontButton.Name = "MainFontButton";
			MainFontButton.Size = new System.Drawing.Size(36, 22);
			MainFontButton.Text = "本文";
			MainFontButton.Click += new System.EventHandler(this.MainFontButton_Click);
			// 
			// canvas
			// 
			this.canvas.BackColor = System.Drawing.Color.White;
			this.canvas.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.canvas.Dock = System.Windows.Forms.DockStyle.Fill;
			this.canvas.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 10F);
			this.canvas.Location = new System.Drawing.Point(0, 0);
			this.canvas.Name = "canvas";
			this.canvas.Size = new System.Drawing.Size(551, 398);
			this.canvas.TabIndex = 8;
			this.canvas.Resize += new System.EventHandler(this.canvas_Resize);
			// 
			// scrollbar
			// 
			this.scrollbar.Dock = System.Windows.Forms.DockStyle.Right;
			this.scrollbar.LargeChange = 32;
			this.scrollbar.Location = new System.Drawing.Point(551, 0);
			this.scrollbar.Name = "scrollbar";
			this.scrollbar.Size = new System.Drawing.Size(16, 398);
			this.scrollbar.SmallChange = 24;
			this.scrollbar.TabIndex = 5;
			this.scrollbar.ValueChanged += new System.EventHandler(this.scrollbar_ValueChanged);
			this.scrollbar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrollbar_Scroll);
			// 
			// fontMain
			// 
			this.fontMain.Font = new System.Drawing.Font("IPA UIゴシック", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			// 
			// toolStripSeparator3
			// 
			toolStripSeparator3.Name = "toolStripSeparator3";
			toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
			// 
			// toolStripSeparator4
			// 
			toolStripSeparator4.Name = "toolStripSeparator4";
			toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
			// 
			// MarqueePanel
			// 
			this.MarqueePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.MarqueePanel.Location = new System.Drawing.Point(0, 423);
			this.MarqueePanel.Name = "MarqueePanel";
			this.MarqueePanel.Padding = new System.Windows.Forms.Padding(3, 1, 3, 1);
			this.MarqueePanel.Size = new System.Drawing.Size(567, 17);
			this.MarqueePanel.TabIndex = 9;
			this.MarqueePanel.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.StackPanel_ControlAdded);
			// 
			// MarqueeTimer
			// 
			this.MarqueeTimer.Enabled = true;
			this.MarqueeTimer.Tick += new System.EventHandler(this.MarqueeTimer_Tick);
			// 
			// BbsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(567, 463);
			this.Controls.Add(this.toolStripContainer1);
			this.Controls.Add(this.MarqueePanel);
			this.Controls.Add(statusStrip1);
			this.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "BbsForm";
			this.Text = "BbsWindow";
			this.TopMost = true;
			this.Shown += new System.EventHandler(this.BbsForm_Shown);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BbsForm_FormClosed);
			statusStrip1.ResumeLayout(false);
			statusStrip1.PerformLayout();
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.PerformLayout();
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton TopMostButton;
        private System.Windows.Forms.VScrollBar scrollbar;
        private System.Windows.Forms.ToolStripStatusLabel DelayTimeLabel;
        private System.Windows.Forms.ToolStripButton AutoScrollButton;
        private System.Windows.Forms.ToolStripButton ColorfulButton;
        private System.Windows.Forms.Panel canvas;
        private System.Windows.Forms.FontDialog fontMain;
        private System.Windows.Forms.Panel MarqueePanel;
        private System.Windows.Forms.Timer MarqueeTimer;
    }
}
