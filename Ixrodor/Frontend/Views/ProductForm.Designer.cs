namespace Ixrodor.Frontend.Views
{
    partial class ProductForm
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.keywords = new System.Windows.Forms.TextBox();
            this.thumbnailImage = new System.Windows.Forms.PictureBox();
            this.status = new System.Windows.Forms.ToolStripStatusLabel();
            this.searchResult = new System.Windows.Forms.DataGridView();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.asin = new System.Windows.Forms.TextBox();
            this.lookupButton = new System.Windows.Forms.Button();
            this.searchIndexList = new System.Windows.Forms.ComboBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.advertiseButton = new System.Windows.Forms.Button();
            this.searchButton = new System.Windows.Forms.Button();
            this.detailPanel = new System.Windows.Forms.Panel();
            this.thumbnailImagePanel = new System.Windows.Forms.Panel();
            System.Windows.Forms.StatusStrip statusStrip1 = new System.Windows.Forms.StatusStrip();
            System.Windows.Forms.TabControl tabControl1 = new System.Windows.Forms.TabControl();
            System.Windows.Forms.SplitContainer splitContainer2 = new System.Windows.Forms.SplitContainer();
            System.Windows.Forms.Panel panel1 = new System.Windows.Forms.Panel();
            statusStrip1.SuspendLayout();
            tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchResult)).BeginInit();
            splitContainer2.Panel1.SuspendLayout();
            splitContainer2.Panel2.SuspendLayout();
            splitContainer2.SuspendLayout();
            this.detailPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.thumbnailImage)).BeginInit();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.status});
            statusStrip1.Location = new System.Drawing.Point(0, 580);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new System.Drawing.Size(964, 23);
            statusStrip1.TabIndex = 7;
            statusStrip1.Text = "statusStrip1";
            // 
            // status
            // 
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(236, 18);
            this.status.Text = "キーワードを入力して検索してください。";
            // 
            // tabControl1
            // 
            tabControl1.Alignment = System.Windows.Forms.TabAlignment.Left;
            tabControl1.Controls.Add(this.tabPage1);
            tabControl1.Controls.Add(this.tabPage2);
            tabControl1.Controls.Add(this.tabPage3);
            tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Multiline = true;
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(908, 200);
            tabControl1.TabIndex = 8;
            // 
            // keywords
            // 
            this.keywords.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.keywords.Font = new System.Drawing.Font("MS UI Gothic", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.keywords.Location = new System.Drawing.Point(157, 6);
            this.keywords.Name = "keywords";
            this.keywords.Size = new System.Drawing.Size(452, 21);
            this.keywords.TabIndex = 0;
            this.keywords.Text = "ラブプラス";
            this.keywords.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keywords_KeyDown);
            this.keywords.Enter += new System.EventHandler(this.keywords_Enter);
            // 
            // thumbnailImage
            // 
            this.thumbnailImage.BackColor = System.Drawing.Color.Black;
            this.thumbnailImage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.thumbnailImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.thumbnailImage.Location = new System.Drawing.Point(127, 0);
            this.thumbnailImage.Name = "thumbnailImage";
            this.thumbnailImage.Size = new System.Drawing.Size(781, 376);
            this.thumbnailImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.thumbnailImage.TabIndex = 3;
            this.thumbnailImage.TabStop = false;
            this.thumbnailImage.Click += new System.EventHandler(this.thumbnailImage_Click);
            // 
            // searchResult
            // 
            this.searchResult.AllowUserToAddRows = false;
            this.searchResult.AllowUserToDeleteRows = false;
            this.searchResult.AllowUserToResizeRows = false;
            this.searchResult.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.searchResult.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.searchResult.Location = new System.Drawing.Point(6, 33);
            this.searchResult.Name = "searchResult";
            this.searchResult.ReadOnly = true;
            this.searchResult.RowHeadersVisible = false;
            this.searchResult.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.searchResult.RowTemplate.Height = 21;
            this.searchResult.Size = new System.Drawing.Size(870, 153);
            this.searchResult.TabIndex = 7;
            this.searchResult.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.searchResult_RowEnter);
            this.searchResult.ColumnAdded += new System.Windows.Forms.DataGridViewColumnEventHandler(this.searchResult_ColumnAdded);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.asin);
            this.tabPage1.Controls.Add(this.lookupButton);
            this.tabPage1.Controls.Add(this.searchIndexList);
            this.tabPage1.Controls.Add(this.searchResult);
            this.tabPage1.Controls.Add(this.keywords);
            this.tabPage1.Controls.Add(this.searchButton);
            this.tabPage1.Location = new System.Drawing.Point(22, 4);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(882, 192);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "検索";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // asin
            // 
            this.asin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.asin.Font = new System.Drawing.Font("MS UI Gothic", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.asin.Location = new System.Drawing.Point(696, 6);
            this.asin.Name = "asin";
            this.asin.Size = new System.Drawing.Size(99, 21);
            this.asin.TabIndex = 10;
            // 
            // lookupButton
            // 
            this.lookupButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lookupButton.Location = new System.Drawing.Point(801, 5);
            this.lookupButton.Name = "lookupButton";
            this.lookupButton.Size = new System.Drawing.Size(75, 23);
            this.lookupButton.TabIndex = 9;
            this.lookupButton.Text = "ASIN";
            this.lookupButton.UseVisualStyleBackColor = true;
            this.lookupButton.Click += new System.EventHandler(this.lookupButton_Click);
            // 
            // searchIndexList
            // 
            this.searchIndexList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.searchIndexList.Font = new System.Drawing.Font("MS UI Gothic", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.searchIndexList.FormattingEnabled = true;
            this.searchIndexList.Items.AddRange(new object[] {
            "Blended",
            "All",
            "Apparel",
            "Automotive",
            "Baby",
            "Beauty",
            "Books",
            "Classical",
            "DVD",
            "Electronics",
            "ForeignBooks",
            "Grocery",
            "HealthPersonalCare",
            "Hobbies",
            "HomeImprovement",
            "Jewelry",
            "Kitchen",
            "Music",
            "MusicTracks",
            "OfficeProducts",
            "Shoes",
            "Software",
            "SportingGoods",
            "Toys",
            "VHS",
            "Video",
            "VideoGames",
            "Watches"});
            this.searchIndexList.Location = new System.Drawing.Point(6, 6);
            this.searchIndexList.Name = "searchIndexList";
            this.searchIndexList.Size = new System.Drawing.Size(145, 21);
            this.searchIndexList.TabIndex = 8;
            // 
            // tabPage2
            // 
            this.tabPage2.Location = new System.Drawing.Point(22, 4);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(882, 192);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "履歴";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Location = new System.Drawing.Point(22, 4);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(882, 192);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "マーク";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // splitContainer2
            // 
            splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            splitContainer2.Location = new System.Drawing.Point(0, 0);
            splitContainer2.Name = "splitContainer2";
            splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            splitContainer2.Panel1.Controls.Add(tabControl1);
            // 
            // splitContainer2.Panel2
            // 
            splitContainer2.Panel2.Controls.Add(this.detailPanel);
            splitContainer2.Panel2.Controls.Add(this.webBrowser);
            splitContainer2.Size = new System.Drawing.Size(908, 580);
            splitContainer2.SplitterDistance = 200;
            splitContainer2.TabIndex = 10;
            // 
            // webBrowser
            // 
            this.webBrowser.AllowWebBrowserDrop = false;
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.Margin = new System.Windows.Forms.Padding(3, 3, 12, 3);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.Size = new System.Drawing.Size(908, 376);
            this.webBrowser.TabIndex = 4;
            this.webBrowser.Visible = false;
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            this.webBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            this.webBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.Color.MistyRose;
            panel1.Controls.Add(this.advertiseButton);
            panel1.Dock = System.Windows.Forms.DockStyle.Right;
            panel1.Location = new System.Drawing.Point(908, 0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(56, 580);
            panel1.TabIndex = 6;
            // 
            // advertiseButton
            // 
            this.advertiseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.advertiseButton.AutoEllipsis = true;
            this.advertiseButton.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.advertiseButton.ForeColor = System.Drawing.Color.MediumVioletRed;
            this.advertiseButton.Location = new System.Drawing.Point(12, 3);
            this.advertiseButton.Margin = new System.Windows.Forms.Padding(12, 3, 3, 3);
            this.advertiseButton.Name = "advertiseButton";
            this.advertiseButton.Size = new System.Drawing.Size(41, 574);
            this.advertiseButton.TabIndex = 5;
            this.advertiseButton.Text = "商\r\n品\r\nを\r\n紹\r\n介\r\nす\r\nる";
            this.advertiseButton.UseVisualStyleBackColor = true;
            this.advertiseButton.Visible = false;
            this.advertiseButton.Click += new System.EventHandler(this.advertiseButton_Click);
            // 
            // searchButton
            // 
            this.searchButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.searchButton.Location = new System.Drawing.Point(615, 5);
            this.searchButton.Name = "searchButton";
            this.searchButton.Size = new System.Drawing.Size(75, 23);
            this.searchButton.TabIndex = 5;
            this.searchButton.Text = "検索";
            this.searchButton.UseVisualStyleBackColor = true;
            this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
            // 
            // detailPanel
            // 
            this.detailPanel.Controls.Add(this.thumbnailImage);
            this.detailPanel.Controls.Add(this.thumbnailImagePanel);
            this.detailPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.detailPanel.Location = new System.Drawing.Point(0, 0);
            this.detailPanel.Name = "detailPanel";
            this.detailPanel.Size = new System.Drawing.Size(908, 376);
            this.detailPanel.TabIndex = 5;
            // 
            // thumbnailImagePanel
            // 
            this.thumbnailImagePanel.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.thumbnailImagePanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.thumbnailImagePanel.Location = new System.Drawing.Point(0, 0);
            this.thumbnailImagePanel.Name = "thumbnailImagePanel";
            this.thumbnailImagePanel.Size = new System.Drawing.Size(127, 376);
            this.thumbnailImagePanel.TabIndex = 9;
            // 
            // ProductForm
            // 
            this.AcceptButton = this.searchButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(964, 603);
            this.Controls.Add(splitContainer2);
            this.Controls.Add(panel1);
            this.Controls.Add(statusStrip1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ProductForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "商品検索ウインドウ";
            this.Load += new System.EventHandler(this.ProductForm_Load);
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchResult)).EndInit();
            splitContainer2.Panel1.ResumeLayout(false);
            splitContainer2.Panel2.ResumeLayout(false);
            splitContainer2.ResumeLayout(false);
            this.detailPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.thumbnailImage)).EndInit();
            panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox keywords;
        private System.Windows.Forms.PictureBox thumbnailImage;
        private System.Windows.Forms.ToolStripStatusLabel status;
        private System.Windows.Forms.DataGridView searchResult;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.Button advertiseButton;
        private System.Windows.Forms.Button searchButton;
        private System.Windows.Forms.Panel detailPanel;
        private System.Windows.Forms.Panel thumbnailImagePanel;
        private System.Windows.Forms.ComboBox searchIndexList;
        private System.Windows.Forms.TextBox asin;
        private System.Windows.Forms.Button lookupButton;
    }
}
