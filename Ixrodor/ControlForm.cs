/*
 * Runs one peer node per hosting site, and each node is shown as a ControlData row. The
 * constructor restarts every saved site and drops from the settings any site that fails. The start
 * button adds a site from the combo box and port box, the context menu stops the selected rows,
 * and closing the form disposes them all. Minimizing hides the window from the taskbar, and
 * double-clicking the tray icon restores it.
 */
namespace Ixrodor
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	
	using Ixrodor.Providers;

	public class ControlForm
		: Form
	{
		private System.ComponentModel.IContainer components;

		// Constructors

		public ControlForm()
		{
			InitializeComponent();

			// Replaces the placeholder text with the first preset.
			this.uribox.SelectedIndex = 0;

			// A node follows no thread of its own, so every comment of its board is taken in.
			DataManager.AcceptAllReplies = true;

			// A copy is enumerated because a failing site is removed from the list inside the
			// loop.
			foreach (var bbs in Program.Settings.SiteList
														.ToArray())
				try
				{
					this.AddItem(bbs);
				}
				catch
				{
					Program.Settings.SiteList.Remove(bbs);
				}
		}
		
		// Overrides
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}
		
		// Methods

		#region Windows Form Designer generated code

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlForm));
			this.panel1 = new System.Windows.Forms.Panel();
			this.portnum = new System.Windows.Forms.NumericUpDown();
			this.uribox = new System.Windows.Forms.ComboBox();
			this.startbutton = new System.Windows.Forms.Button();
			this.nodelist = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.StopPeerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.portnum)).BeginInit();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.portnum);
			this.panel1.Controls.Add(this.uribox);
			this.panel1.Controls.Add(this.startbutton);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(552, 44);
			this.panel1.TabIndex = 0;
			// 
			// portnum
			// 
			this.portnum.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.portnum.Location = new System.Drawing.Point(383, 12);
			this.portnum.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
			this.portnum.Minimum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
			this.portnum.Name = "portnum";
			this.portnum.Size = new System.Drawing.Size(76, 19);
			this.portnum.TabIndex = 7;
			this.portnum.Value = new decimal(new int[] {
            38151,
            0,
            0,
            0});
			// 
			// uribox
			// 
			this.uribox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.uribox.FormattingEnabled = true;
			this.uribox.Items.AddRange(new object[] {
            "NHK: http://live23.2ch.net/livenhk/",
            "教育: http://live23.2ch.net/liveetv/",
            "日テレ: http://live23.2ch.net/liventv/",
            "TBS: http://live23.2ch.net/livetbs/",
            "フジ: http://live23.2ch.net/livecx/",
            "朝日: http://live23.2ch.net/liveanb/",
            "テレ東: http://live23.2ch.net/livetx/",
            "TVK,MX,etc: http://live24.2ch.net/weekly/"});
			this.uribox.Location = new System.Drawing.Point(12, 12);
			this.uribox.Name = "uribox";
			this.uribox.Size = new System.Drawing.Size(365, 20);
			this.uribox.TabIndex = 4;
			this.uribox.Text = "select peering category or input";
			// 
			// startbutton
			// 
			this.startbutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.startbutton.Location = new System.Drawing.Point(465, 12);
			this.startbutton.Name = "startbutton";
			this.startbutton.Size = new System.Drawing.Size(75, 20);
			this.startbutton.TabIndex = 3;
			this.startbutton.Text = "開始";
			this.startbutton.UseVisualStyleBackColor = true;
			this.startbutton.Click += new System.EventHandler(this.startbutton_Click);
			// 
			// nodelist
			// 
			this.nodelist.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7,
            this.columnHeader8,
            this.columnHeader9});
			this.nodelist.ContextMenuStrip = this.contextMenuStrip1;
			this.nodelist.Dock = System.Windows.Forms.DockStyle.Fill;
			this.nodelist.FullRowSelect = true;
			this.nodelist.GridLines = true;
			this.nodelist.Location = new System.Drawing.Point(0, 44);
			this.nodelist.Name = "nodelist";
			this.nodelist.Size = new System.Drawing.Size(552, 229);
			this.nodelist.TabIndex = 1;
			this.nodelist.UseCompatibleStateImageBehavior = false;
			this.nodelist.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "カテゴリ";
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "ポート";
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "受信レス数";
			this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "受信回数";
			this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "キャッシュヒット";
			this.columnHeader5.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "接続受理";
			this.columnHeader6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "接続要求";
			this.columnHeader7.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "正常切断";
			this.columnHeader8.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// columnHeader9
			// 
			this.columnHeader9.Text = "異常切断";
			this.columnHeader9.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StopPeerMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(101, 26);
			// 
			// StopPeerMenuItem
			// 
			this.StopPeerMenuItem.Name = "StopPeerMenuItem";
			this.StopPeerMenuItem.Size = new System.Drawing.Size(100, 22);
			this.StopPeerMenuItem.Text = "停止";
			this.StopPeerMenuItem.Click += new System.EventHandler(this.StopPeerMenuItem_Click);
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Text = "Nicortサーバ";
			this.notifyIcon1.Visible = true;
			this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
			// 
			// ControlForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(552, 273);
			this.Controls.Add(this.nodelist);
			this.Controls.Add(this.panel1);
			this.Name = "ControlForm";
			this.Text = "Nicort ホスティング";
			this.Deactivate += new System.EventHandler(this.ControlForm_Deactivate);
			this.Activated += new System.EventHandler(this.ControlForm_Activated);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ControlForm_FormClosed);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.portnum)).EndInit();
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ListView nodelist;
		private System.Windows.Forms.ComboBox uribox;
		private System.Windows.Forms.Button startbutton;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ColumnHeader columnHeader8;
		private System.Windows.Forms.NumericUpDown portnum;
		private System.Windows.Forms.ColumnHeader columnHeader9;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem StopPeerMenuItem;
		public System.Windows.Forms.NotifyIcon notifyIcon1;


		// Events

		private void ControlForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			foreach (ControlData item in this.nodelist.Items)
				item.Dispose();
			
			this.nodelist.Items.Clear();
		}

		private void AddItem(HostingSite site)
		{
			// A preset reads "label: URI"; the URI is its last word.
			BoardDesc?		desc;
			ArticleDesc?	article;
			// With no space, LastIndexOf gives -1 and the substring starts at 0, so a typed URI is
			// used whole.
			var service		= Service.ParseUrl(site.Uri.Substring(site.Uri.LastIndexOf(' ') + 1), out desc, out article);
			if (service == null)
				throw new FormatException();
			var board		= service.GetBoard(desc.Value);
			var manager		= new DataManager(board);
			try
			{
				// The peer is prepared before the row is built, as the row reads its listening
				// port and subscribes to its events. Those handlers are in place before peering
				// starts.
				manager.PreparePeer(Guid.NewGuid(), site.Port);
				var cdata			= new ControlData(this, manager, site);
				manager.StartPeering();
				manager.StartToCollaborate();
				this.nodelist.Items.Add(cdata);
				Program.Database.Setup(manager);
				cdata.UpdateStatus();
			}
			catch
			{
				// The manager is released and the error is passed on. The caller either drops the
				// saved site or shows a message.
				manager.Dispose();
				throw;
			}
		}

		private void startbutton_Click(object sender, EventArgs e)
		{
			if (this.uribox.Text.Trim().Length == 0)
				return;
			
			try
			{
				var port	= (int) this.portnum.Value;
				var site	= new HostingSite(this.uribox.Text, port);
				
				this.AddItem(site);
				
				// The site is saved only after its node has started.
				Program.Settings.SiteList.Add(site);

				try
				{
					// Steps to the next preset and port. With typed text SelectedIndex is -1, so
					// it moves to 0. Going past the last preset or the 60000 port maximum throws,
					// and the text is cleared instead.
					this.uribox.SelectedIndex++;
					this.portnum.Value++;
				}
				catch
				{
					this.uribox.Text	= "";
				}
			}
			catch (Exception x)
			{
				MessageBox.Show(this, x.Message, "エラー");
			}
		}

		private void StopPeerMenuItem_Click(object sender, EventArgs e)
		{
			foreach (ControlData item in this.nodelist.SelectedItems)
			{
				try
				{
					// Dispose errors are ignored so the row is still removed.
					item.Dispose();
				}
				catch
				{
				}

				this.nodelist.Items.Remove(item);
			}
		}

		private void ControlForm_Activated(object sender, EventArgs e)
		{
			if (this.WindowState != FormWindowState.Minimized)
			{
				ShowInTaskbar = true;
			}
		}

		private void ControlForm_Deactivate(object sender, EventArgs e)
		{
			if (this.WindowState == FormWindowState.Minimized)
			{
				ShowInTaskbar = false;
			}
		}

		private void notifyIcon1_DoubleClick(object sender, EventArgs e)
		{
			if (this.WindowState == FormWindowState.Minimized)
			{
				this.WindowState	= FormWindowState.Normal;
				ShowInTaskbar = true;
			}
		}
	}
}
