/*
 * Runs the overlay window and its right-click menu, keeping the menu, the saved overlay
 * preferences and the live animation objects in step. The constructor reads
 * Program.Preferences.OverlayWindow into the menu checks, builds the font-size list, then creates
 * the animator, director and tracker in an order the property setters depend on. Click handlers
 * write a choice into the preferences or into the active LiveStyleSettings, and where needed also
 * push it into the scheduler, animator or director. DropDownOpening handlers re-check sub-items
 * each time a submenu opens by comparing each item's Tag string with the current value's ToString.
 * Closing saves the window bounds and disposes the director, animator and tracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using Ixrodor.Overlay;
using Ixrodor.Frontend.Configuration.Settings.LiveStyles;


using LayeredForm = Ixrodor.Overlay.LayeredForm;
using AttachNotify = Ixrodor.Frontend.Visualets.AttachNotify;

using ConfigurationManager = System.Configuration.ConfigurationManager;


namespace Ixrodor.Frontend.Views.OverlayView
{
	public class OverlayForm : LayeredForm
	{

		#region Menu Intercepts


		/// <summary>
		/// The components container owns contextMenu and overlaySettings, so disposing it releases
		/// both before the base form is disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) components.Dispose();
			base.Dispose(disposing);
		}


		/// <summary>
		/// Many items carry a Tag string that a shared handler parses, so a Tag must stay parseable
		/// for its handler. Items held only in locals are reachable only through the menu tree. The
		/// font-size submenu starts with a placeholder label and a separator, and the constructor
		/// appends the sizes after them.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.NicoStyleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.BubbleStyleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ChangeFontSizeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.AlwaysTopMostMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ShowImageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ShowAsciiArtMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ShowDelayTimeMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.ShowMonitoringArticlesMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.ShowAllCommentMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.overlaySettings = new System.Windows.Forms.BindingSource(this.components);
			System.Windows.Forms.ToolStripMenuItem menuClose;
			System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
			System.Windows.Forms.ToolStripMenuItem ステータスToolStripMenuItem;
			System.Windows.Forms.ToolStripMenuItem DumpP2pStatusMenuItem;
			System.Windows.Forms.ToolStripMenuItem DumpDataManagerMenuItem;
			System.Windows.Forms.ToolStripMenuItem Dump2chStatusMenuItem;
			System.Windows.Forms.ToolStripMenuItem コメント間の空白を加減ToolStripMenuItem;
			System.Windows.Forms.ToolStripMenuItem 密度を低くToolStripMenuItem;
			System.Windows.Forms.ToolStripMenuItem 密度を高くToolStripMenuItem;
			System.Windows.Forms.ToolStripMenuItem ConstraintMenuItem;
			System.Windows.Forms.ToolStripMenuItem Constraint2MenuItem;
			System.Windows.Forms.ToolStripMenuItem Constraint1MenuItem;
			System.Windows.Forms.ToolStripMenuItem Constraint0MenuItem;
			System.Windows.Forms.ToolStripMenuItem FrameRateMenuItem;
			System.Windows.Forms.ToolStripMenuItem fPS1ToolStripMenuItem;
			System.Windows.Forms.ToolStripMenuItem fPS5ToolStripMenuItem;
			System.Windows.Forms.ToolStripMenuItem fPS10ToolStripMenuItem;
			System.Windows.Forms.ToolStripMenuItem fPS20ToolStripMenuItem;
			System.Windows.Forms.ToolStripMenuItem fPS20ToolStripMenuItem1;
			System.Windows.Forms.ToolStripMenuItem fPS30ToolStripMenuItem;
			System.Windows.Forms.ToolStripMenuItem fPS60ToolStripMenuItem;
			System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
			System.Windows.Forms.ToolStripMenuItem FpsUnlimitedMenuItem;
			System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
			System.Windows.Forms.ToolStripMenuItem SpinWaitMenuItem;
			System.Windows.Forms.ToolStripMenuItem Spin0MenuItem;
			System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
			System.Windows.Forms.ToolStripMenuItem Spin3MenuItem;
			System.Windows.Forms.ToolStripMenuItem Spin5MenuItem;
			System.Windows.Forms.ToolStripMenuItem Spin10MenuItem;
			System.Windows.Forms.ToolStripMenuItem Spin20MenuItem;
			System.Windows.Forms.ToolStripMenuItem PassingTimeMenuItem;
			System.Windows.Forms.ToolStripMenuItem SpeedDownMenuItem;
			System.Windows.Forms.ToolStripMenuItem SpeedUpMenuItem;
			System.Windows.Forms.ToolStripSeparator toolStripMenuItem7;
			System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
			System.Windows.Forms.ToolStripMenuItem toolStripMenuItem10;
			System.Windows.Forms.ToolStripMenuItem toolStripMenuItem11;
			System.Windows.Forms.ToolStripMenuItem toolStripMenuItem12;
			System.Windows.Forms.ToolStripMenuItem toolStripMenuItem13;
			System.Windows.Forms.ToolStripMenuItem toolStripMenuItem14;
			System.Windows.Forms.ToolStripMenuItem toolStripMenuItem15;
			System.Windows.Forms.ToolStripMenuItem CurrentFontSizeToolStripMenuItem;
			System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
			System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
			System.Windows.Forms.ToolStripMenuItem ViewStyleMenuItem;
			System.Windows.Forms.ToolStripMenuItem OpenPostingFormMenuItem;
			System.Windows.Forms.ToolStripSeparator toolStripMenuItem8;
			menuClose = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			ステータスToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			DumpP2pStatusMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			DumpDataManagerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			Dump2chStatusMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			コメント間の空白を加減ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			密度を低くToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			密度を高くToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			ConstraintMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			Constraint2MenuItem = new System.Windows.Forms.ToolStripMenuItem();
			Constraint1MenuItem = new System.Windows.Forms.ToolStripMenuItem();
			Constraint0MenuItem = new System.Windows.Forms.ToolStripMenuItem();
			FrameRateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			fPS1ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			fPS5ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			fPS10ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			fPS20ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			fPS20ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			fPS30ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			fPS60ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			FpsUnlimitedMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			SpinWaitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			Spin0MenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
			Spin3MenuItem = new System.Windows.Forms.ToolStripMenuItem();
			Spin5MenuItem = new System.Windows.Forms.ToolStripMenuItem();
			Spin10MenuItem = new System.Windows.Forms.ToolStripMenuItem();
			Spin20MenuItem = new System.Windows.Forms.ToolStripMenuItem();
			PassingTimeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			SpeedDownMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			SpeedUpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
			toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem13 = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem14 = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem15 = new System.Windows.Forms.ToolStripMenuItem();
			CurrentFontSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
			toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
			ViewStyleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			OpenPostingFormMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
			this.contextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.overlaySettings)).BeginInit();
			this.SuspendLayout();
			this.ChangeFontSizeMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            CurrentFontSizeToolStripMenuItem,
            toolStripMenuItem6});
			this.ChangeFontSizeMenuItem.Name = "ChangeFontSizeMenuItem";
			this.ChangeFontSizeMenuItem.Size = new System.Drawing.Size(220, 22);
			this.ChangeFontSizeMenuItem.Text = "フォントサイズを変更";
			this.ChangeFontSizeMenuItem.DropDownOpening += new System.EventHandler(this.ChangeFontSizeMenuItem_DropDownOpening);
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            menuClose,
            OpenPostingFormMenuItem,
            this.AlwaysTopMostMenuItem,
            toolStripMenuItem4,
            this.ShowImageMenuItem,
            this.ShowAsciiArtMenuItem,
            this.ShowDelayTimeMenu,
            this.ShowMonitoringArticlesMenu,
            this.ShowAllCommentMenu,
            toolStripMenuItem1,
            this.ChangeFontSizeMenuItem,
            PassingTimeMenuItem,
            ConstraintMenuItem,
            コメント間の空白を加減ToolStripMenuItem,
            FrameRateMenuItem,
            toolStripMenuItem8,
            ViewStyleMenuItem,
            ステータスToolStripMenuItem});
			this.contextMenu.Name = "contextMenuStrip1";
			this.contextMenu.Size = new System.Drawing.Size(221, 374);
			// 
			// menuClose
			// 
			menuClose.Name = "menuClose";
			menuClose.Size = new System.Drawing.Size(220, 22);
			menuClose.Text = "閉じる";
			menuClose.Click += new System.EventHandler(this.menuClose_Click);
			// 
			// toolStripMenuItem1
			// 
			toolStripMenuItem1.Name = "toolStripMenuItem1";
			toolStripMenuItem1.Size = new System.Drawing.Size(217, 6);
			// 
			// AlwaysTopMostMenuItem
			// 
			this.AlwaysTopMostMenuItem.CheckOnClick = true;
			this.AlwaysTopMostMenuItem.Name = "AlwaysTopMostMenuItem";
			this.AlwaysTopMostMenuItem.Size = new System.Drawing.Size(220, 22);
			this.AlwaysTopMostMenuItem.Text = "常に最前面に割り込む";
			this.AlwaysTopMostMenuItem.Click += new System.EventHandler(this.AlwaysTopMostMenuItem_Click);
			// 
			// ShowImageMenuItem
			// 
			this.ShowImageMenuItem.CheckOnClick = true;
			this.ShowImageMenuItem.Name = "ShowImageMenuItem";
			this.ShowImageMenuItem.Size = new System.Drawing.Size(220, 22);
			this.ShowImageMenuItem.Text = "URL画像を表示";
			this.ShowImageMenuItem.Click += new System.EventHandler(this.ShowImageMenuItem_Click);
			// 
			// ShowAsciiArtMenuItem
			// 
			this.ShowAsciiArtMenuItem.CheckOnClick = true;
			this.ShowAsciiArtMenuItem.Name = "ShowAsciiArtMenuItem";
			this.ShowAsciiArtMenuItem.Size = new System.Drawing.Size(220, 22);
			this.ShowAsciiArtMenuItem.Text = "AAを背景に表示";
			this.ShowAsciiArtMenuItem.Click += new System.EventHandler(this.ShowAsciiArtMenuItem_Click);
			// 
			// ShowDelayTimeMenu
			// 
			this.ShowDelayTimeMenu.CheckOnClick = true;
			this.ShowDelayTimeMenu.Name = "ShowDelayTimeMenu";
			this.ShowDelayTimeMenu.Size = new System.Drawing.Size(220, 22);
			this.ShowDelayTimeMenu.Text = "遅延時間を表示";
			this.ShowDelayTimeMenu.Click += new System.EventHandler(ShowDelayTimeMenu_Click);
			// 
			// ShowMonitoringArticlesMenu
			// 
			this.ShowMonitoringArticlesMenu.CheckOnClick = true;
			this.ShowMonitoringArticlesMenu.Name = "ShowMonitoringArticlesMenu";
			this.ShowMonitoringArticlesMenu.Size = new System.Drawing.Size(220, 22);
			this.ShowMonitoringArticlesMenu.Text = "取得中のスレを表示";
			this.ShowMonitoringArticlesMenu.Click += new System.EventHandler(ShowMonitoringArticlesMenu_Click);
			// 
			// ShowAllCommentMenu
			// 
			this.ShowAllCommentMenu.CheckOnClick = true;
			this.ShowAllCommentMenu.Name = "ShowAllCommentMenu";
			this.ShowAllCommentMenu.Size = new System.Drawing.Size(220, 22);
			this.ShowAllCommentMenu.Text = "P2P受信レスを強制表示";
			this.ShowAllCommentMenu.Click += new System.EventHandler(ShowAllCommentMenu_Click);
			// 
			// ステータスToolStripMenuItem
			// 
			ステータスToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            DumpP2pStatusMenuItem,
            DumpDataManagerMenuItem,
            Dump2chStatusMenuItem});
			ステータスToolStripMenuItem.Name = "ステータスToolStripMenuItem";
			ステータスToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			ステータスToolStripMenuItem.Text = "ステータス";
			// 
			// DumpP2pStatusMenuItem
			// 
			DumpP2pStatusMenuItem.Name = "DumpP2pStatusMenuItem";
			DumpP2pStatusMenuItem.Size = new System.Drawing.Size(172, 22);
			DumpP2pStatusMenuItem.Tag = "PeerToPeerNetwork";
			DumpP2pStatusMenuItem.Text = "P2Pネットワーク";
			DumpP2pStatusMenuItem.Click += new System.EventHandler(DumpStatusMenuItem_Click);
			// 
			// DumpDataManagerMenuItem
			// 
			DumpDataManagerMenuItem.Name = "DumpDataManagerMenuItem";
			DumpDataManagerMenuItem.Size = new System.Drawing.Size(172, 22);
			DumpDataManagerMenuItem.Tag = "DataManager";
			DumpDataManagerMenuItem.Text = "データマネージャ";
			DumpDataManagerMenuItem.Click += new System.EventHandler(DumpStatusMenuItem_Click);
			// 
			// Dump2chStatusMenuItem
			// 
			Dump2chStatusMenuItem.Name = "Dump2chStatusMenuItem";
			Dump2chStatusMenuItem.Size = new System.Drawing.Size(172, 22);
			Dump2chStatusMenuItem.Tag = "Channel2";
			Dump2chStatusMenuItem.Text = "２ちゃんねる";
			Dump2chStatusMenuItem.Click += new System.EventHandler(DumpStatusMenuItem_Click);
			// 
			// コメント間の空白を加減ToolStripMenuItem
			// 
			コメント間の空白を加減ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            密度を低くToolStripMenuItem,
            密度を高くToolStripMenuItem});
			コメント間の空白を加減ToolStripMenuItem.Name = "コメント間の空白を加減ToolStripMenuItem";
			コメント間の空白を加減ToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			コメント間の空白を加減ToolStripMenuItem.Text = "コメントの間隔を加減";
			// 
			// 密度を低くToolStripMenuItem
			// 
			密度を低くToolStripMenuItem.Name = "密度を低くToolStripMenuItem";
			密度を低くToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
			密度を低くToolStripMenuItem.Tag = "+8";
			密度を低くToolStripMenuItem.Text = "間隔を広く";
			密度を低くToolStripMenuItem.Click += new System.EventHandler(ChangeDensityMenuItem_Click);
			// 
			// 密度を高くToolStripMenuItem
			// 
			密度を高くToolStripMenuItem.Name = "密度を高くToolStripMenuItem";
			密度を高くToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
			密度を高くToolStripMenuItem.Tag = "-8";
			密度を高くToolStripMenuItem.Text = "間隔を狭く";
			密度を高くToolStripMenuItem.Click += new System.EventHandler(ChangeDensityMenuItem_Click);
			// 
			// ConstraintMenuItem
			// 
			ConstraintMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Constraint2MenuItem,
            Constraint1MenuItem,
            Constraint0MenuItem});
			ConstraintMenuItem.Name = "ConstraintMenuItem";
			ConstraintMenuItem.Size = new System.Drawing.Size(220, 22);
			ConstraintMenuItem.Text = "レスの表示数を制御";
			ConstraintMenuItem.DropDownOpening += new System.EventHandler(ConstraintMenuItem_DropDownOpening);
			// 
			// Constraint2MenuItem
			// 
			Constraint2MenuItem.Name = "Constraint2MenuItem";
			Constraint2MenuItem.Size = new System.Drawing.Size(208, 22);
			Constraint2MenuItem.Tag = "Liminary";
			Constraint2MenuItem.Text = "溢れたレスは全て破棄";
			Constraint2MenuItem.Click += new System.EventHandler(ConstraintMenuItem_Click);
			// 
			// Constraint1MenuItem
			// 
			Constraint1MenuItem.Checked = true;
			Constraint1MenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			Constraint1MenuItem.Name = "Constraint1MenuItem";
			Constraint1MenuItem.Size = new System.Drawing.Size(208, 22);
			Constraint1MenuItem.Tag = "Readable";
			Constraint1MenuItem.Text = "読めるくらいまでは許容";
			Constraint1MenuItem.Click += new System.EventHandler(ConstraintMenuItem_Click);
			// 
			// Constraint0MenuItem
			// 
			Constraint0MenuItem.Name = "Constraint0MenuItem";
			Constraint0MenuItem.Size = new System.Drawing.Size(208, 22);
			Constraint0MenuItem.Tag = "Permissive";
			Constraint0MenuItem.Text = "無制限";
			Constraint0MenuItem.Click += new System.EventHandler(ConstraintMenuItem_Click);
			// 
			// FrameRateMenuItem
			// 
			FrameRateMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            fPS1ToolStripMenuItem,
            fPS5ToolStripMenuItem,
            fPS10ToolStripMenuItem,
            fPS20ToolStripMenuItem,
            fPS20ToolStripMenuItem1,
            fPS30ToolStripMenuItem,
            fPS60ToolStripMenuItem,
            toolStripSeparator1,
            FpsUnlimitedMenuItem,
            toolStripMenuItem2,
            SpinWaitMenuItem});
			FrameRateMenuItem.Name = "FrameRateMenuItem";
			FrameRateMenuItem.Size = new System.Drawing.Size(220, 22);
			FrameRateMenuItem.Text = "フレームレートを調整";
			FrameRateMenuItem.DropDownOpening += new System.EventHandler(FrameRateMenuItem_DropDownOpening);
			// 
			// fPS1ToolStripMenuItem
			// 
			fPS1ToolStripMenuItem.Name = "fPS1ToolStripMenuItem";
			fPS1ToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
			fPS1ToolStripMenuItem.Tag = "1";
			fPS1ToolStripMenuItem.Text = "FPS = 1";
			fPS1ToolStripMenuItem.Click += new System.EventHandler(FrameRateMenuItem_Click);
			// 
			// fPS5ToolStripMenuItem
			// 
			fPS5ToolStripMenuItem.Name = "fPS5ToolStripMenuItem";
			fPS5ToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
			fPS5ToolStripMenuItem.Tag = "5";
			fPS5ToolStripMenuItem.Text = "FPS = 5";
			fPS5ToolStripMenuItem.Click += new System.EventHandler(FrameRateMenuItem_Click);
			// 
			// fPS10ToolStripMenuItem
			// 
			fPS10ToolStripMenuItem.Name = "fPS10ToolStripMenuItem";
			fPS10ToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
			fPS10ToolStripMenuItem.Tag = "10";
			fPS10ToolStripMenuItem.Text = "FPS = 10";
			fPS10ToolStripMenuItem.Click += new System.EventHandler(FrameRateMenuItem_Click);
			// 
			// fPS20ToolStripMenuItem
			// 
			fPS20ToolStripMenuItem.Name = "fPS20ToolStripMenuItem";
			fPS20ToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
			fPS20ToolStripMenuItem.Tag = "15";
			fPS20ToolStripMenuItem.Text = "FPS = 15";
			fPS20ToolStripMenuItem.Click += new System.EventHandler(FrameRateMenuItem_Click);
			// 
			// fPS20ToolStripMenuItem1
			// 
			fPS20ToolStripMenuItem1.Name = "fPS20ToolStripMenuItem1";
			fPS20ToolStripMenuItem1.Size = new System.Drawing.Size(206, 22);
			fPS20ToolStripMenuItem1.Tag = "20";
			fPS20ToolStripMenuItem1.Text = "FPS = 20";
			fPS20ToolStripMenuItem1.Click += new System.EventHandler(FrameRateMenuItem_Click);
			// 
			// fPS30ToolStripMenuItem
			// 
			fPS30ToolStripMenuItem.Name = "fPS30ToolStripMenuItem";
			fPS30ToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
			fPS30ToolStripMenuItem.Tag = "30";
			fPS30ToolStripMenuItem.Text = "FPS = 30";
			fPS30ToolStripMenuItem.Click += new System.EventHandler(FrameRateMenuItem_Click);
			// 
			// fPS60ToolStripMenuItem
			// 
			fPS60ToolStripMenuItem.Name = "fPS60ToolStripMenuItem";
			fPS60ToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
			fPS60ToolStripMenuItem.Tag = "60";
			fPS60ToolStripMenuItem.Text = "FPS = 60";
			fPS60ToolStripMenuItem.Click += new System.EventHandler(FrameRateMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size(203, 6);
			// 
			// FpsUnlimitedMenuItem
			// 
			FpsUnlimitedMenuItem.Name = "FpsUnlimitedMenuItem";
			FpsUnlimitedMenuItem.Size = new System.Drawing.Size(206, 22);
			FpsUnlimitedMenuItem.Tag = "0";
			FpsUnlimitedMenuItem.Text = "FPS制限なし（開発用）";
			FpsUnlimitedMenuItem.Click += new System.EventHandler(FrameRateMenuItem_Click);
			// 
			// toolStripMenuItem2
			// 
			toolStripMenuItem2.Name = "toolStripMenuItem2";
			toolStripMenuItem2.Size = new System.Drawing.Size(203, 6);
			// 
			// SpinWaitMenuItem
			// 
			SpinWaitMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Spin0MenuItem,
            toolStripMenuItem5,
            Spin3MenuItem,
            Spin5MenuItem,
            Spin10MenuItem,
            Spin20MenuItem});
			SpinWaitMenuItem.Name = "SpinWaitMenuItem";
			SpinWaitMenuItem.Size = new System.Drawing.Size(206, 22);
			SpinWaitMenuItem.Text = "コマ落ち対策";
			SpinWaitMenuItem.DropDownOpening += new System.EventHandler(SpinWaitMenuItem_DropDownOpening);
			// 
			// Spin0MenuItem
			// 
			Spin0MenuItem.Name = "Spin0MenuItem";
			Spin0MenuItem.Size = new System.Drawing.Size(176, 22);
			Spin0MenuItem.Tag = "0";
			Spin0MenuItem.Text = "無効";
			Spin0MenuItem.Click += new System.EventHandler(SpinWaitMenuItem_Click);
			// 
			// toolStripMenuItem5
			// 
			toolStripMenuItem5.Name = "toolStripMenuItem5";
			toolStripMenuItem5.Size = new System.Drawing.Size(173, 6);
			// 
			// Spin3MenuItem
			// 
			Spin3MenuItem.Name = "Spin3MenuItem";
			Spin3MenuItem.Size = new System.Drawing.Size(176, 22);
			Spin3MenuItem.Tag = "3";
			Spin3MenuItem.Text = "3 ms （中負荷）";
			Spin3MenuItem.Click += new System.EventHandler(SpinWaitMenuItem_Click);
			// 
			// Spin5MenuItem
			// 
			Spin5MenuItem.Name = "Spin5MenuItem";
			Spin5MenuItem.Size = new System.Drawing.Size(176, 22);
			Spin5MenuItem.Tag = "5";
			Spin5MenuItem.Text = "5 ms （高負荷）";
			Spin5MenuItem.Click += new System.EventHandler(SpinWaitMenuItem_Click);
			// 
			// Spin10MenuItem
			// 
			Spin10MenuItem.Name = "Spin10MenuItem";
			Spin10MenuItem.Size = new System.Drawing.Size(176, 22);
			Spin10MenuItem.Tag = "10";
			Spin10MenuItem.Text = "10 ms （超負荷）";
			Spin10MenuItem.Click += new System.EventHandler(SpinWaitMenuItem_Click);
			// 
			// Spin20MenuItem
			// 
			Spin20MenuItem.Name = "Spin20MenuItem";
			Spin20MenuItem.Size = new System.Drawing.Size(176, 22);
			Spin20MenuItem.Tag = "20";
			Spin20MenuItem.Text = "20 ms （劇負荷）";
			Spin20MenuItem.Click += new System.EventHandler(SpinWaitMenuItem_Click);
			// 
			// PassingTimeMenuItem
			// 
			PassingTimeMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            SpeedDownMenuItem,
            SpeedUpMenuItem,
            toolStripMenuItem7,
            toolStripMenuItem9,
            toolStripMenuItem10,
            toolStripMenuItem11,
            toolStripMenuItem12,
            toolStripMenuItem13,
            toolStripMenuItem14,
            toolStripMenuItem15});
			PassingTimeMenuItem.Name = "PassingTimeMenuItem";
			PassingTimeMenuItem.Size = new System.Drawing.Size(220, 22);
			PassingTimeMenuItem.Text = "レスの表示時間を調整";
			PassingTimeMenuItem.DropDownOpening += new System.EventHandler(PassingTimeMenuItem_DropDownOpening);
			// 
			// SpeedDownMenuItem
			// 
			SpeedDownMenuItem.Name = "SpeedDownMenuItem";
			SpeedDownMenuItem.Size = new System.Drawing.Size(134, 22);
			SpeedDownMenuItem.Tag = "+0.5";
			SpeedDownMenuItem.Text = "0.5 秒長く";
			SpeedDownMenuItem.Click += new System.EventHandler(SpeedMenuItem_Click);
			// 
			// SpeedUpMenuItem
			// 
			SpeedUpMenuItem.Name = "SpeedUpMenuItem";
			SpeedUpMenuItem.Size = new System.Drawing.Size(134, 22);
			SpeedUpMenuItem.Tag = "-0.5";
			SpeedUpMenuItem.Text = "0.5 秒短く";
			SpeedUpMenuItem.Click += new System.EventHandler(SpeedMenuItem_Click);
			// 
			// toolStripMenuItem7
			// 
			toolStripMenuItem7.Name = "toolStripMenuItem7";
			toolStripMenuItem7.Size = new System.Drawing.Size(131, 6);
			// 
			// toolStripMenuItem9
			// 
			toolStripMenuItem9.Name = "toolStripMenuItem9";
			toolStripMenuItem9.Size = new System.Drawing.Size(134, 22);
			toolStripMenuItem9.Tag = "3";
			toolStripMenuItem9.Text = "3 秒";
			toolStripMenuItem9.Click += new System.EventHandler(SpeedMenuItem_Click);
			// 
			// toolStripMenuItem10
			// 
			toolStripMenuItem10.Name = "toolStripMenuItem10";
			toolStripMenuItem10.Size = new System.Drawing.Size(134, 22);
			toolStripMenuItem10.Tag = "4";
			toolStripMenuItem10.Text = "4 秒";
			toolStripMenuItem10.Click += new System.EventHandler(SpeedMenuItem_Click);
			// 
			// toolStripMenuItem11
			// 
			toolStripMenuItem11.Name = "toolStripMenuItem11";
			toolStripMenuItem11.Size = new System.Drawing.Size(134, 22);
			toolStripMenuItem11.Tag = "5";
			toolStripMenuItem11.Text = "5 秒";
			toolStripMenuItem11.Click += new System.EventHandler(SpeedMenuItem_Click);
			// 
			// toolStripMenuItem12
			// 
			toolStripMenuItem12.Name = "toolStripMenuItem12";
			toolStripMenuItem12.Size = new System.Drawing.Size(134, 22);
			toolStripMenuItem12.Tag = "6";
			toolStripMenuItem12.Text = "6 秒";
			toolStripMenuItem12.Click += new System.EventHandler(SpeedMenuItem_Click);
			// 
			// toolStripMenuItem13
			// 
			toolStripMenuItem13.Name = "toolStripMenuItem13";
			toolStripMenuItem13.Size = new System.Drawing.Size(134, 22);
			toolStripMenuItem13.Tag = "7";
			toolStripMenuItem13.Text = "7 秒";
			toolStripMenuItem13.Click += new System.EventHandler(SpeedMenuItem_Click);
			// 
			// toolStripMenuItem14
			// 
			toolStripMenuItem14.Name = "toolStripMenuItem14";
			toolStripMenuItem14.Size = new System.Drawing.Size(134, 22);
			toolStripMenuItem14.Tag = "8";
			toolStripMenuItem14.Text = "8 秒";
			toolStripMenuItem14.Click += new System.EventHandler(SpeedMenuItem_Click);
			// 
			// toolStripMenuItem15
			// 
			toolStripMenuItem15.Name = "toolStripMenuItem15";
			toolStripMenuItem15.Size = new System.Drawing.Size(134, 22);
			toolStripMenuItem15.Tag = "10";
			toolStripMenuItem15.Text = "10 秒";
			toolStripMenuItem15.Click += new System.EventHandler(SpeedMenuItem_Click);
			// 
			// CurrentFontSizeToolStripMenuItem
			// 
			CurrentFontSizeToolStripMenuItem.Name = "CurrentFontSizeToolStripMenuItem";
			CurrentFontSizeToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
			CurrentFontSizeToolStripMenuItem.Text = "(current font size)";
			// 
			// toolStripMenuItem6
			// 
			toolStripMenuItem6.Name = "toolStripMenuItem6";
			toolStripMenuItem6.Size = new System.Drawing.Size(178, 6);
			// 
			// toolStripMenuItem4
			// 
			toolStripMenuItem4.Name = "toolStripMenuItem4";
			toolStripMenuItem4.Size = new System.Drawing.Size(217, 6);
			// 
			// ViewStyleMenuItem
			// 
			ViewStyleMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            NicoStyleMenuItem,
            BubbleStyleMenuItem});
			ViewStyleMenuItem.Name = "ViewStyleMenuItem";
			ViewStyleMenuItem.Size = new System.Drawing.Size(220, 22);
			ViewStyleMenuItem.Text = "スタイル";
			ViewStyleMenuItem.DropDownOpening += new System.EventHandler(ViewStyleMenuItem_DropDownOpening);
			// 
			// NicoStyleMenuItem
			// 
			NicoStyleMenuItem.Name = "NicoStyleMenuItem";
			NicoStyleMenuItem.Size = new System.Drawing.Size(124, 22);
			NicoStyleMenuItem.Tag = "Nico";
			NicoStyleMenuItem.Text = "ニコニコ";
			NicoStyleMenuItem.Click += new System.EventHandler(ViewStyleMenuItem_Click);
			// 
			// BubbleStyleMenuItem
			// 
			BubbleStyleMenuItem.Name = "BubbleStyleMenuItem";
			BubbleStyleMenuItem.Size = new System.Drawing.Size(124, 22);
			BubbleStyleMenuItem.Tag = "Bubble";
			BubbleStyleMenuItem.Text = "バブル";
			BubbleStyleMenuItem.Click += new System.EventHandler(ViewStyleMenuItem_Click);
			// 
			// OpenPostingFormMenuItem
			// 
			OpenPostingFormMenuItem.Name = "OpenPostingFormMenuItem";
			OpenPostingFormMenuItem.Size = new System.Drawing.Size(220, 22);
			OpenPostingFormMenuItem.Text = "書き込みウインドウを開く";
			OpenPostingFormMenuItem.Click += new System.EventHandler(OpenPostingFormMenuItem_Click);
			// 
			// toolStripMenuItem8
			// 
			toolStripMenuItem8.Name = "toolStripMenuItem8";
			toolStripMenuItem8.Size = new System.Drawing.Size(217, 6);
			// 
			// OverlayForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.ContextMenuStrip = this.contextMenu;
			this.Name = "OverlayForm";
			this.Load += new System.EventHandler(this.OverlayForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OverlayForm_FormClosing);
			this.contextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.overlaySettings)).EndInit();
			this.ResumeLayout(false);

		}


		private IContainer components;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem NicoStyleMenuItem;
		private ToolStripMenuItem BubbleStyleMenuItem;
		private ToolStripMenuItem AlwaysTopMostMenuItem;
		private ToolStripMenuItem ShowImageMenuItem;
		private BindingSource overlaySettings;
		private ToolStripMenuItem ChangeFontSizeMenuItem;
		private ToolStripMenuItem ShowAsciiArtMenuItem;
		private ToolStripMenuItem ShowAllCommentMenu;
		private ToolStripMenuItem ShowDelayTimeMenu;
		private ToolStripMenuItem ShowMonitoringArticlesMenu;

		/// <summary>
		/// Each read goes through Program.Preferences, so it reflects whatever OverlayWindow object
		/// is current at that moment.
		/// </summary>
		private static Ixrodor.Frontend.Configuration.Settings.OverlayWindow Settings
		{
			get { return Program.Preferences.OverlayWindow; }
		}

		#endregion


		#region Overlay ViewStyle


		public OverlayForm(DataManager manager, DataScheduler scheduler, Ixrodor.Visualite.Visualet motherlet)
			: base(motherlet)
		{

			this.manager = manager;
			this.scheduler = scheduler;


			// The menu items exist only after this call, so the Checked assignments below must
			// follow it.
			this.InitializeComponent();


			this.AlwaysTopMostMenuItem.Checked = Settings.AlwaysOnTop;
			this.ShowImageMenuItem.Checked = Program.Preferences.OverlayWindow.ShowImage;
			this.ShowAsciiArtMenuItem.Checked = Program.Preferences.OverlayWindow.ShowAsciiArt;
			this.ShowDelayTimeMenu.Checked = Program.Preferences.OverlayWindow.DrawCommentDelay;
			this.ShowAllCommentMenu.Checked = Program.Preferences.OverlayWindow.ShowAllComments;
			this.ShowMonitoringArticlesMenu.Checked = Program.Preferences.OverlayWindow.ShowMonitoringArticles;


			// A missing or empty FontSizeList setting falls back to the built-in list. Blank
			// entries are skipped, so "8,,12" yields two items. An item starts checked when its
			// trimmed text equals Settings.Font.Size.ToString(), e.g. size 12 gives "12".
			string fontSizeList = ConfigurationManager.AppSettings["FontSizeList"];
			if (fontSizeList == null || fontSizeList.Length == 0)
				fontSizeList = "8,10,12,14,16,24,28,32,36,40,44,48,56,64,72,80";
			foreach(string sizeString in fontSizeList.Split(','))
			{
				string trimed = sizeString.Trim();
				if (trimed.Length <= 0)
					continue;

				ToolStripMenuItem itemFontSize = new ToolStripMenuItem(trimed + " pt");
				itemFontSize.Click += this.ChangeFontSizeMenuItem_Click;
				itemFontSize.Tag = trimed;
				if (Settings.Font.Size.ToString() == trimed)
					itemFontSize.Checked = true;
				this.ChangeFontSizeMenuItem.DropDownItems.Add(itemFontSize);
			}


			this.scheduler.ScheduleAllComments = Program.Preferences.OverlayWindow.ShowAllComments;

			{
				// The director must exist before ViewStyle is assigned, because the setter calls
				// director.SetViewStyle.
				Ixrodor.Gfx.Device device = Program.Preferences.CreateProperGfxDevice();
				this.animator = new OverlayAnimator(this, device, motherlet);
				this.director = new AnimationDirector(this.manager, this.scheduler, this, this.animator);

				// Initialize current ViewStyle
				this.ViewStyle = Settings.ViewStyle;			// Create StyleSettings

				// The tracker must exist before AlwaysOnTop is assigned, because that setter
				// enables it.
				this.tracker = new OverlayTracker(this);
				this.tracker.Attached += new WindowAttachHandler(tracker_Attached);

				this.AlwaysOnTop = Settings.AlwaysOnTop;
			}
		}


		/// <summary>
		/// GetProperBounds receives the current bounds and returns the bounds to use when restoring
		/// the saved position.
		/// </summary>
		private void OverlayForm_Load(object sender, EventArgs e)
		{
			this.DesktopBounds = Settings.Position.GetProperBounds(DesktopBounds);
		}


		private void OverlayForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Bounds are saved only in the Normal state, so a minimized or maximized size never
			// overwrites the stored position.
			if (WindowState == FormWindowState.Normal)
				Settings.Position.Bounds = DesktopBounds;
			this.director.Dispose();
			this.animator.Dispose();
			this.tracker.Dispose();
		}


		/// <summary>
		/// The getter reports the tracker's state rather than the stored preference. The setter
		/// updates both.
		/// </summary>
		public bool AlwaysOnTop
		{
			get { return this.tracker.Enabled; }
			set
			{
				Settings.AlwaysOnTop = value;
				this.tracker.Enabled = value;
			}
		}


		/// <summary>
		/// Only Nico and Bubble are handled. Nico selects NicoStyle and Bubble selects FlowStyle.
		/// Any other value returns early, leaving StyleSettings, the preference and the director
		/// unchanged.
		/// </summary>
		public Ixrodor.Frontend.ViewStyle ViewStyle
		{
			get { return Settings.ViewStyle; }
			set
			{
				switch (value)
				{
					case Ixrodor.Frontend.ViewStyle.Nico:
						this.StyleSettings = Settings.NicoStyle;
						break;

					case Ixrodor.Frontend.ViewStyle.Bubble:
						this.StyleSettings = Settings.FlowStyle;
						break;

					default:
						return;
				}

				Settings.ViewStyle = value;
				this.director.SetViewStyle(value);
			}
		}


		/// <summary>
		/// Queues one AttachNotify on each of the four edges under the animator's mother visualet,
		/// all at AttachNotify priority.
		/// </summary>
		private void tracker_Attached(OverlayTracker tracker)
		{
			Ixrodor.Visualite.Visualet visualet = animator.Motherlet;		// mother visualet
			visualet.EnqueueChild(AnimationDirector.VisualetPriority.AttachNotify, new AttachNotify(AnchorStyles.Left));
			visualet.EnqueueChild(AnimationDirector.VisualetPriority.AttachNotify, new AttachNotify(AnchorStyles.Right));
			visualet.EnqueueChild(AnimationDirector.VisualetPriority.AttachNotify, new AttachNotify(AnchorStyles.Top));
			visualet.EnqueueChild(AnimationDirector.VisualetPriority.AttachNotify, new AttachNotify(AnchorStyles.Bottom));
		}


		private void menuClose_Click(object sender, EventArgs e)
		{
			Hide();
			Close();
		}


		/// <summary>
		/// A Tag starting with + or - is an offset and any other Tag is an absolute size. For
		/// example, size 12 with "+8" becomes 20. Results outside 4 to 128 are ignored. The new
		/// size goes to the director, not directly to Settings.
		/// </summary>
		private void ChangeFontSizeMenuItem_Click(object sender, EventArgs e)
		{
			string tag = ((ToolStripMenuItem)sender).Tag.ToString();
			float size = Settings.Font.Size;

			if (tag.StartsWith("+") || tag.StartsWith("-"))
				size += int.Parse(tag);
			else
				size = int.Parse(tag);

			if (size < 4 || size > 128)
				return;

			this.director.FontSize = (int)size;
		}


		/// <summary>
		/// The Tag is "+8" or "-8", and that amount is added to the active style's Distance.
		/// </summary>
		private void ChangeDensityMenuItem_Click(object sender, EventArgs e)
		{
			int delta = int.Parse(((ToolStripMenuItem)sender).Tag.ToString());
			this.StyleSettings.Distance += delta;
		}


		/// <summary>
		/// The director fills the dictionary, and the entries are listed sorted by key, one "key =
		/// value" per line. All three status items share this handler, which does not read the
		/// sender's Tag.
		/// </summary>
		private void DumpStatusMenuItem_Click(object sender, EventArgs e)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			this.director.DumpStatus(dictionary);

			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			foreach (KeyValuePair<string, string> pair in System.Linq.Enumerable.OrderBy<KeyValuePair<string, string>, string>(dictionary, delegate(KeyValuePair<string, string> entry) { return entry.Key; }))
			{
				builder.AppendFormat("{0} = {1}", pair.Key, pair.Value);
				builder.AppendLine();
			}
			MessageBox.Show(this, builder.ToString(), "ステータス", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}


		private void ViewStyleMenuItem_Click(object sender, EventArgs e)
		{
			string tag = ((ToolStripMenuItem)sender).Tag.ToString();

			// The Tag must name a ViewStyle member exactly, otherwise Enum.Parse throws.
			ViewStyle level = (ViewStyle)Enum.Parse(typeof(ViewStyle), tag);
			this.ViewStyle = level;
		}


		private void ConstraintMenuItem_Click(object sender, EventArgs e)
		{
			string tag = ((ToolStripMenuItem)sender).Tag.ToString();
			// The Tag must name a ConstraintLevel member. The choice is stored only in Settings.
			ConstraintLevel level = (ConstraintLevel)Enum.Parse(typeof(ConstraintLevel), tag);
			Settings.ConstraintLevel = level;
		}


		private void ShowImageMenuItem_Click(object sender, EventArgs e)
		{
			Program.Preferences.OverlayWindow.ShowImage = this.ShowImageMenuItem.Checked;
		}


		private void ShowAsciiArtMenuItem_Click(object sender, EventArgs e)
		{
			Program.Preferences.OverlayWindow.ShowAsciiArt = this.ShowAsciiArtMenuItem.Checked;
		}


		private void ShowDelayTimeMenu_Click(object sender, EventArgs e)
		{
			Program.Preferences.OverlayWindow.DrawCommentDelay = this.ShowDelayTimeMenu.Checked;
		}


		/// <summary>
		/// This toggle also goes to the scheduler at once. The other display toggles only update
		/// the preferences.
		/// </summary>
		private void ShowAllCommentMenu_Click(object sender, EventArgs e)
		{
			Program.Preferences.OverlayWindow.ShowAllComments = this.ShowAllCommentMenu.Checked;
			this.scheduler.ScheduleAllComments = Program.Preferences.OverlayWindow.ShowAllComments;
		}


		private void ShowMonitoringArticlesMenu_Click(object sender, EventArgs e)
		{
			Program.Preferences.OverlayWindow.ShowMonitoringArticles = this.ShowMonitoringArticlesMenu.Checked;
		}


		private void AlwaysTopMostMenuItem_Click(object sender, EventArgs e)
		{
			// CheckOnClick has already flipped Checked by the time Click fires, so the new state
			// is read from the item.
			AlwaysOnTop = AlwaysTopMostMenuItem.Checked;
		}


		private void SpeedMenuItem_Click(object sender, EventArgs e)
		{
			// A Tag below 1 is treated as an offset and anything else as absolute seconds. "+0.5"
			// turns 4 into 4.5, while "3" sets 3.
			double delta = double.Parse(((ToolStripMenuItem)sender).Tag.ToString());
			if (delta < 1)
				this.StyleSettings.PassingTime += delta;
			else
				this.StyleSettings.PassingTime = delta;
		}


		private void FrameRateMenuItem_Click(object sender, EventArgs e)
		{
			// A Tag of "0" comes from the unlimited item. The rate is stored in the style and also
			// applied to the running animator.
			int delta = int.Parse(((ToolStripMenuItem)sender).Tag.ToString());
			this.StyleSettings.FrameRate = delta;
			this.animator.FrameRate = delta;
		}


		private void SpinWaitMenuItem_Click(object sender, EventArgs e)
		{
			// The millisecond value is stored in the style and applied to the animator's
			// SpinSlice.
			int delta = int.Parse(((ToolStripMenuItem)sender).Tag.ToString());
			this.StyleSettings.Spinning = delta;
			this.animator.SpinSlice = delta;
		}


		/// <summary>
		/// The `as` cast skips separators, and items without a Tag, such as the nested spin-wait
		/// submenu, keep their check state.
		/// </summary>
		private void FrameRateMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			ToolStripMenuItem parentMenu = (ToolStripMenuItem)sender;
			string currentValue = this.StyleSettings.FrameRate.ToString();
			foreach(ToolStripItem menu in parentMenu.DropDownItems)
			{
				ToolStripMenuItem sub = menu as ToolStripMenuItem;
				if (sub != null && sub.Tag != null)
				{
					sub.Checked = (sub.Tag.ToString() == currentValue);
				}
			}
		}


		private void SpinWaitMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			ToolStripMenuItem parentMenu = (ToolStripMenuItem)sender;
			string currentValue = this.StyleSettings.Spinning.ToString();
			foreach(ToolStripItem menu in parentMenu.DropDownItems)
			{
				ToolStripMenuItem sub = menu as ToolStripMenuItem;
				if (sub != null && sub.Tag != null)
				{
					sub.Checked = (sub.Tag.ToString() == currentValue);
				}
			}
		}


		private void ViewStyleMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			ToolStripMenuItem parentMenu = (ToolStripMenuItem)sender;
			string currentValue = Settings.ViewStyle.ToString();
			foreach(ToolStripItem menu in parentMenu.DropDownItems)
			{
				ToolStripMenuItem sub = menu as ToolStripMenuItem;
				if (sub != null && sub.Tag != null)
				{
					sub.Checked = (sub.Tag.ToString() == currentValue);
				}
			}
		}


		private void ConstraintMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			ToolStripMenuItem parentMenu = (ToolStripMenuItem)sender;
			string currentValue = Settings.ConstraintLevel.ToString();
			foreach(ToolStripItem menu in parentMenu.DropDownItems)
			{
				ToolStripMenuItem sub = menu as ToolStripMenuItem;
				if (sub != null && sub.Tag != null)
				{
					sub.Checked = (sub.Tag.ToString() == currentValue);
				}
			}
		}


		private void ChangeFontSizeMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			ToolStripMenuItem parentMenu = (ToolStripMenuItem)sender;
			// Index 0 is the placeholder label added in InitializeComponent, and its text is
			// rewritten to show the current size.
			parentMenu.DropDownItems[0].Text = "現在 " + Settings.Font.Size + "pt です";

			string currentValue = Settings.Font.Size.ToString();
			foreach(ToolStripMenuItem menu in System.Linq.Enumerable.OfType<ToolStripMenuItem>(parentMenu.DropDownItems))
			{
				if (menu != null && menu.Tag != null)
				{
					menu.Checked = (menu.Tag.ToString() == currentValue);
				}
			}
		}


		private void PassingTimeMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			ToolStripMenuItem parentMenu = (ToolStripMenuItem)sender;
			// Items are checked only when the Tag text equals PassingTime.ToString(). After a +0.5
			// step to 4.5, no absolute item matches, so none is checked.
			string currentValue = this.StyleSettings.PassingTime.ToString();
			foreach (ToolStripMenuItem menu in System.Linq.Enumerable.OfType<ToolStripMenuItem>(parentMenu.DropDownItems))
			{
				if (menu != null && menu.Tag != null)
				{
					menu.Checked = (menu.Tag.ToString() == currentValue);
				}
			}
		}


		#endregion			// Menu Finished
		

		#region private data members


		/// <summary>
		/// All of these are assigned once in the constructor.
		/// </summary>
		private readonly DataManager manager;
		private readonly DataScheduler scheduler;
		private readonly OverlayTracker tracker;
		private readonly OverlayAnimator animator;
		private readonly AnimationDirector director;

		/// <summary>
		/// Null whenever no posting window is open. It is set on opening and cleared by the Closed
		/// handler.
		/// </summary>
		private PostingForm postingForm;

		#endregion


		#region current style Settings


		/// <summary>
		/// Points at the NicoStyle or FlowStyle settings object chosen by the ViewStyle setter. The
		/// density, speed, frame-rate and spin handlers modify that object.
		/// </summary>
		private Ixrodor.Frontend.Configuration.Settings.LiveStyles.LiveStyleSettings StyleSettings;



		#endregion


		private void OpenPostingFormMenuItem_Click(object sender, EventArgs e)
		{
			// At most one posting window exists at a time, and a second click does nothing while
			// it is open. Show(this) makes the overlay its owner.
			if (this.postingForm != null)
				return;

			this.postingForm = new PostingForm(this.manager.ChannelManager);
			this.postingForm.Closed += new EventHandler(this.postingForm_Closed);
			this.postingForm.Show(this);
		}

		private void postingForm_Closed(object sender, EventArgs e)
		{
			this.postingForm = null;
		}
	}
}
