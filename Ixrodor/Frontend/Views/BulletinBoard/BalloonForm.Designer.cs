namespace Ixrodor.Frontend.Views.BulletinBoard {
    partial class BalloonForm {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.PictureBox imagePencil;
            System.Windows.Forms.ToolStripMenuItem menuExit;
            System.Windows.Forms.ToolStripMenuItem 表示位置ToolStripMenuItem;
            System.Windows.Forms.ToolStripMenuItem menuSetPositionToLT;
            System.Windows.Forms.ToolStripMenuItem menuSetPositionToLB;
            System.Windows.Forms.ToolStripMenuItem menuSetPositionToRT;
            System.Windows.Forms.ToolStripMenuItem menuSetPositionToRB;
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
            System.Windows.Forms.ToolStripMenuItem menuSetDelayTime;
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
            System.Windows.Forms.ToolTip toolTip1;
            System.Windows.Forms.PictureBox imageSettings;
            System.Windows.Forms.ToolStripMenuItem フォントToolStripMenuItem;
            System.Windows.Forms.ToolStripMenuItem menuConfigFont;
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
            System.Windows.Forms.ToolStripMenuItem ptToolStripMenuItem8;
            System.Windows.Forms.ToolStripMenuItem ptToolStripMenuItem7;
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
            System.Windows.Forms.ToolStripMenuItem ptToolStripMenuItem;
            System.Windows.Forms.ToolStripMenuItem ptToolStripMenuItem1;
            System.Windows.Forms.ToolStripMenuItem ptToolStripMenuItem2;
            System.Windows.Forms.ToolStripMenuItem ptToolStripMenuItem3;
            System.Windows.Forms.ToolStripMenuItem ptToolStripMenuItem4;
            System.Windows.Forms.ToolStripMenuItem ptToolStripMenuItem5;
            System.Windows.Forms.ToolStripMenuItem ptToolStripMenuItem6;
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
            System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
            System.Windows.Forms.ToolStripMenuItem ウインドウ色ToolStripMenuItem;
            System.Windows.Forms.ToolStripMenuItem menuChangeBorderColor;
            System.Windows.Forms.ToolStripMenuItem menuChangeBackgroundColor;
            System.Windows.Forms.ToolStripMenuItem menuAdvertise;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BalloonForm));
            this.imageClose = new System.Windows.Forms.PictureBox();
            this.trayContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuSimpleMode = new System.Windows.Forms.ToolStripMenuItem();
            this.menuColorful = new System.Windows.Forms.ToolStripMenuItem();
            this.menuShowImage = new System.Windows.Forms.ToolStripMenuItem();
            this.menuKeepVisible = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSelectMonitor = new System.Windows.Forms.ToolStripMenuItem();
            this.menuCurrentMonitor = new System.Windows.Forms.ToolStripMenuItem();
            this.menuChangeNewArrivalColor = new System.Windows.Forms.ToolStripMenuItem();
            this.imagePin = new System.Windows.Forms.PictureBox();
            this.title1 = new System.Windows.Forms.Label();
            this.timerQueue = new System.Windows.Forms.Timer(this.components);
            this.timerFade = new System.Windows.Forms.Timer(this.components);
            this.timerWait = new System.Windows.Forms.Timer(this.components);
            this.fontMain = new System.Windows.Forms.FontDialog();
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.timerKeep = new System.Windows.Forms.Timer(this.components);
            this.browser = new BbsControl();
            this.title2 = new System.Windows.Forms.Label();
            this.colorBorder = new System.Windows.Forms.ColorDialog();
            this.colorNewArrival = new System.Windows.Forms.ColorDialog();
            this.menuSoundEnabled = new System.Windows.Forms.ToolStripMenuItem();
            imagePencil = new System.Windows.Forms.PictureBox();
            menuExit = new System.Windows.Forms.ToolStripMenuItem();
            表示位置ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            menuSetPositionToLT = new System.Windows.Forms.ToolStripMenuItem();
            menuSetPositionToLB = new System.Windows.Forms.ToolStripMenuItem();
            menuSetPositionToRT = new System.Windows.Forms.ToolStripMenuItem();
            menuSetPositionToRB = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            menuSetDelayTime = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            imageSettings = new System.Windows.Forms.PictureBox();
            フォントToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            menuConfigFont = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            ptToolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            ptToolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            ptToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ptToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            ptToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            ptToolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            ptToolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            ptToolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            ptToolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            ウインドウ色ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            menuChangeBorderColor = new System.Windows.Forms.ToolStripMenuItem();
            menuChangeBackgroundColor = new System.Windows.Forms.ToolStripMenuItem();
            menuAdvertise = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(imagePencil)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(imageSettings)).BeginInit();
            this.trayContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imagePin)).BeginInit();
            this.SuspendLayout();
            // 
            // imagePencil
            // 
            imagePencil.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            imagePencil.Image = global::Ixrodor.Frontend.Properties.Resources._1279959490_pencil;
            imagePencil.Location = new System.Drawing.Point(186, 10);
            imagePencil.Name = "imagePencil";
            imagePencil.Size = new System.Drawing.Size(16, 16);
            imagePencil.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            imagePencil.TabIndex = 16;
            imagePencil.TabStop = false;
            toolTip1.SetToolTip(imagePencil, "書き込みウインドウを開きます。");
            imagePencil.Click += new System.EventHandler(this.imagePencil_Click);
            // 
            // menuExit
            // 
            menuExit.Name = "menuExit";
            menuExit.Size = new System.Drawing.Size(172, 22);
            menuExit.Text = "実況を終了";
            menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // 表示位置ToolStripMenuItem
            // 
            表示位置ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            menuSetPositionToLT,
            menuSetPositionToLB,
            menuSetPositionToRT,
            menuSetPositionToRB});
            表示位置ToolStripMenuItem.Name = "表示位置ToolStripMenuItem";
            表示位置ToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            表示位置ToolStripMenuItem.Text = "表示位置";
            // 
            // menuSetPositionToLT
            // 
            menuSetPositionToLT.Name = "menuSetPositionToLT";
            menuSetPositionToLT.Size = new System.Drawing.Size(100, 22);
            menuSetPositionToLT.Tag = "TopLeft";
            menuSetPositionToLT.Text = "左上";
            menuSetPositionToLT.Click += new System.EventHandler(this.menuSetPosition_Click);
            // 
            // menuSetPositionToLB
            // 
            menuSetPositionToLB.Name = "menuSetPositionToLB";
            menuSetPositionToLB.Size = new System.Drawing.Size(100, 22);
            menuSetPositionToLB.Tag = "BottomLeft";
            menuSetPositionToLB.Text = "左下";
            menuSetPositionToLB.Click += new System.EventHandler(this.menuSetPosition_Click);
            // 
            // menuSetPositionToRT
            // 
            menuSetPositionToRT.Name = "menuSetPositionToRT";
            menuSetPositionToRT.Size = new System.Drawing.Size(100, 22);
            menuSetPositionToRT.Tag = "TopRight";
            menuSetPositionToRT.Text = "右上";
            menuSetPositionToRT.Click += new System.EventHandler(this.menuSetPosition_Click);
            // 
            // menuSetPositionToRB
            // 
            menuSetPositionToRB.Name = "menuSetPositionToRB";
            menuSetPositionToRB.Size = new System.Drawing.Size(100, 22);
            menuSetPositionToRB.Tag = "BottomRight";
            menuSetPositionToRB.Text = "右下";
            menuSetPositionToRB.Click += new System.EventHandler(this.menuSetPosition_Click);
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new System.Drawing.Size(169, 6);
            // 
            // menuSetDelayTime
            // 
            menuSetDelayTime.Name = "menuSetDelayTime";
            menuSetDelayTime.Size = new System.Drawing.Size(172, 22);
            menuSetDelayTime.Text = "遅延時間を設定";
            menuSetDelayTime.Click += new System.EventHandler(this.menuSetDelayTime_Click);
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new System.Drawing.Size(185, 6);
            // 
            // imageClose
            // 
            this.imageClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.imageClose.Image = global::Ixrodor.Frontend.Properties.Resources.Close;
            this.imageClose.Location = new System.Drawing.Point(258, 10);
            this.imageClose.Name = "imageClose";
            this.imageClose.Size = new System.Drawing.Size(16, 16);
            this.imageClose.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imageClose.TabIndex = 15;
            this.imageClose.TabStop = false;
            toolTip1.SetToolTip(this.imageClose, "左クリックでサイレント、右ダブルクリックで終了します。");
            this.imageClose.MouseClick += new System.Windows.Forms.MouseEventHandler(this.imageClose_MouseClick);
            this.imageClose.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.imageClose_MouseDoubleClick);
            // 
            // imageSettings
            // 
            imageSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            imageSettings.ContextMenuStrip = this.trayContextMenu;
            imageSettings.Image = global::Ixrodor.Frontend.Properties.Resources._1281367962_preferences_system;
            imageSettings.Location = new System.Drawing.Point(234, 10);
            imageSettings.Name = "imageSettings";
            imageSettings.Size = new System.Drawing.Size(16, 16);
            imageSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            imageSettings.TabIndex = 18;
            imageSettings.TabStop = false;
            toolTip1.SetToolTip(imageSettings, "メニューを開きます。");
            imageSettings.MouseDown += new System.Windows.Forms.MouseEventHandler(this.imageSettings_MouseDown);
            // 
            // trayContextMenu
            // 
            this.trayContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            フォントToolStripMenuItem,
            this.menuSimpleMode,
            this.menuColorful,
            this.menuShowImage,
            toolStripMenuItem6,
            this.menuSoundEnabled,
            this.menuKeepVisible,
            menuSetDelayTime,
            toolStripMenuItem3,
            表示位置ToolStripMenuItem,
            this.menuSelectMonitor,
            ウインドウ色ToolStripMenuItem,
            toolStripMenuItem1,
            menuAdvertise,
            menuExit});
            this.trayContextMenu.Name = "contextMenuStrip1";
            this.trayContextMenu.Size = new System.Drawing.Size(173, 308);
            // 
            // フォントToolStripMenuItem
            // 
            フォントToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            menuConfigFont,
            toolStripMenuItem5,
            ptToolStripMenuItem8,
            ptToolStripMenuItem7,
            toolStripMenuItem7,
            ptToolStripMenuItem,
            ptToolStripMenuItem1,
            ptToolStripMenuItem2,
            ptToolStripMenuItem3,
            ptToolStripMenuItem4,
            ptToolStripMenuItem5,
            ptToolStripMenuItem6});
            フォントToolStripMenuItem.Name = "フォントToolStripMenuItem";
            フォントToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            フォントToolStripMenuItem.Text = "フォント";
            // 
            // menuConfigFont
            // 
            menuConfigFont.Name = "menuConfigFont";
            menuConfigFont.Size = new System.Drawing.Size(160, 22);
            menuConfigFont.Text = "フォントを変更";
            menuConfigFont.Click += new System.EventHandler(this.menuConfigFont_Click);
            // 
            // toolStripMenuItem5
            // 
            toolStripMenuItem5.Name = "toolStripMenuItem5";
            toolStripMenuItem5.Size = new System.Drawing.Size(157, 6);
            // 
            // ptToolStripMenuItem8
            // 
            ptToolStripMenuItem8.Name = "ptToolStripMenuItem8";
            ptToolStripMenuItem8.Size = new System.Drawing.Size(160, 22);
            ptToolStripMenuItem8.Text = "8 pt";
            ptToolStripMenuItem8.Click += new System.EventHandler(this.menuSetFontSize_Click);
            // 
            // ptToolStripMenuItem7
            // 
            ptToolStripMenuItem7.Name = "ptToolStripMenuItem7";
            ptToolStripMenuItem7.Size = new System.Drawing.Size(160, 22);
            ptToolStripMenuItem7.Text = "9 pt";
            ptToolStripMenuItem7.Click += new System.EventHandler(this.menuSetFontSize_Click);
            // 
            // toolStripMenuItem7
            // 
            toolStripMenuItem7.Name = "toolStripMenuItem7";
            toolStripMenuItem7.Size = new System.Drawing.Size(160, 22);
            toolStripMenuItem7.Text = "10 pt";
            toolStripMenuItem7.Click += new System.EventHandler(this.menuSetFontSize_Click);
            // 
            // ptToolStripMenuItem
            // 
            ptToolStripMenuItem.Name = "ptToolStripMenuItem";
            ptToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            ptToolStripMenuItem.Text = "11 pt";
            ptToolStripMenuItem.Click += new System.EventHandler(this.menuSetFontSize_Click);
            // 
            // ptToolStripMenuItem1
            // 
            ptToolStripMenuItem1.Name = "ptToolStripMenuItem1";
            ptToolStripMenuItem1.Size = new System.Drawing.Size(160, 22);
            ptToolStripMenuItem1.Text = "12 pt";
            ptToolStripMenuItem1.Click += new System.EventHandler(this.menuSetFontSize_Click);
            // 
            // ptToolStripMenuItem2
            // 
            ptToolStripMenuItem2.Name = "ptToolStripMenuItem2";
            ptToolStripMenuItem2.Size = new System.Drawing.Size(160, 22);
            ptToolStripMenuItem2.Text = "14 pt";
            ptToolStripMenuItem2.Click += new System.EventHandler(this.menuSetFontSize_Click);
            // 
            // ptToolStripMenuItem3
            // 
            ptToolStripMenuItem3.Name = "ptToolStripMenuItem3";
            ptToolStripMenuItem3.Size = new System.Drawing.Size(160, 22);
            ptToolStripMenuItem3.Text = "16 pt";
            ptToolStripMenuItem3.Click += new System.EventHandler(this.menuSetFontSize_Click);
            // 
            // ptToolStripMenuItem4
            // 
            ptToolStripMenuItem4.Name = "ptToolStripMenuItem4";
            ptToolStripMenuItem4.Size = new System.Drawing.Size(160, 22);
            ptToolStripMenuItem4.Text = "20 pt";
            ptToolStripMenuItem4.Click += new System.EventHandler(this.menuSetFontSize_Click);
            // 
            // ptToolStripMenuItem5
            // 
            ptToolStripMenuItem5.Name = "ptToolStripMenuItem5";
            ptToolStripMenuItem5.Size = new System.Drawing.Size(160, 22);
            ptToolStripMenuItem5.Text = "24 pt";
            ptToolStripMenuItem5.Click += new System.EventHandler(this.menuSetFontSize_Click);
            // 
            // ptToolStripMenuItem6
            // 
            ptToolStripMenuItem6.Name = "ptToolStripMenuItem6";
            ptToolStripMenuItem6.Size = new System.Drawing.Size(160, 22);
            ptToolStripMenuItem6.Text = "32 pt";
            ptToolStripMenuItem6.Click += new System.EventHandler(this.menuSetFontSize_Click);
            // 
            // menuSimpleMode
            // 
            this.menuSimpleMode.CheckOnClick = true;
            this.menuSimpleMode.Name = "menuSimpleMode";
            this.menuSimpleMode.Size = new System.Drawing.Size(172, 22);
            this.menuSimpleMode.Text = "シンプルモード";
            this.menuSimpleMode.Click += new System.EventHandler(this.menuSimpleMode_Click);
            // 
            // menuColorful
            // 
            this.menuColorful.CheckOnClick = true;
            this.menuColorful.Name = "menuColorful";
            this.menuColorful.Size = new System.Drawing.Size(172, 22);
            this.menuColorful.Text = "カラフルにする";
            this.menuColorful.Click += new System.EventHandler(this.menuColorful_Click);
            // 
            // menuShowImage
            // 
            this.menuShowImage.CheckOnClick = true;
            this.menuShowImage.Name = "menuShowImage";
            this.menuShowImage.Size = new System.Drawing.Size(172, 22);
            this.menuShowImage.Text = "URL画像を表示";
            this.menuShowImage.Click += new System.EventHandler(this.menuShowImage_Click);
            // 
            // toolStripMenuItem6
            // 
            toolStripMenuItem6.Name = "toolStripMenuItem6";
            toolStripMenuItem6.Size = new System.Drawing.Size(169, 6);
            // 
            // menuKeepVisible
            // 
            this.menuKeepVisible.CheckOnClick = true;
            this.menuKeepVisible.Name = "menuKeepVisible";
            this.menuKeepVisible.Size = new System.Drawing.Size(172, 22);
            this.menuKeepVisible.Text = "自動で消さない";
            this.menuKeepVisible.Click += new System.EventHandler(this.menuKeepVisible_Click);
            // 
            // toolStripMenuItem3
            // 
            toolStripMenuItem3.Name = "toolStripMenuItem3";
            toolStripMenuItem3.Size = new System.Drawing.Size(169, 6);
            // 
            // menuSelectMonitor
            // 
            this.menuSelectMonitor.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuCurrentMonitor,
            toolStripMenuItem2});
            this.menuSelectMonitor.Name = "menuSelectMonitor";
            this.menuSelectMonitor.Size = new System.Drawing.Size(172, 22);
            this.menuSelectMonitor.Text = "表示モニター";
            this.menuSelectMonitor.DropDownOpening += new System.EventHandler(this.menuSelectMonitor_DropDownOpening);
            this.menuSelectMonitor.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuSelectMonitor_DropDownItemClicked);
            // 
            // menuCurrentMonitor
            // 
            this.menuCurrentMonitor.Enabled = false;
            this.menuCurrentMonitor.Name = "menuCurrentMonitor";
            this.menuCurrentMonitor.Size = new System.Drawing.Size(188, 22);
            this.menuCurrentMonitor.Text = "<current monitor>";
            // 
            // ウインドウ色ToolStripMenuItem
            // 
            ウインドウ色ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            menuChangeBorderColor,
            menuChangeBackgroundColor,
            this.menuChangeNewArrivalColor});
            ウインドウ色ToolStripMenuItem.Name = "ウインドウ色ToolStripMenuItem";
            ウインドウ色ToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            ウインドウ色ToolStripMenuItem.Text = "ウインドウ色";
            // 
            // menuChangeBorderColor
            // 
            menuChangeBorderColor.Name = "menuChangeBorderColor";
            menuChangeBorderColor.Size = new System.Drawing.Size(112, 22);
            menuChangeBorderColor.Text = "境界色";
            menuChangeBorderColor.Click += new System.EventHandler(this.menuChangeBorderColor_Click);
            // 
            // menuChangeBackgroundColor
            // 
            menuChangeBackgroundColor.Name = "menuChangeBackgroundColor";
            menuChangeBackgroundColor.Size = new System.Drawing.Size(112, 22);
            menuChangeBackgroundColor.Text = "背景色";
            menuChangeBackgroundColor.Click += new System.EventHandler(this.menuChangeBackgroundColor_Click);
            // 
            // menuChangeNewArrivalColor
            // 
            this.menuChangeNewArrivalColor.Name = "menuChangeNewArrivalColor";
            this.menuChangeNewArrivalColor.Size = new System.Drawing.Size(112, 22);
            this.menuChangeNewArrivalColor.Text = "新着色";
            this.menuChangeNewArrivalColor.Click += new System.EventHandler(this.menuChangeNewArrivalColor_Click);
            // 
            // menuAdvertise
            // 
            menuAdvertise.Name = "menuAdvertise";
            menuAdvertise.Size = new System.Drawing.Size(172, 22);
            menuAdvertise.Text = "関連商品を紹介";
            menuAdvertise.Click += new System.EventHandler(this.menuAdvertise_Click);
            // 
            // imagePin
            // 
            this.imagePin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.imagePin.ErrorImage = global::Ixrodor.Frontend.Properties.Resources._1281452750_pin_gray;
            this.imagePin.Image = global::Ixrodor.Frontend.Properties.Resources._1281452750_pin_green;
            this.imagePin.InitialImage = global::Ixrodor.Frontend.Properties.Resources._1281452750_pin_green;
            this.imagePin.Location = new System.Drawing.Point(210, 10);
            this.imagePin.Name = "imagePin";
            this.imagePin.Size = new System.Drawing.Size(16, 16);
            this.imagePin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imagePin.TabIndex = 19;
            this.imagePin.TabStop = false;
            toolTip1.SetToolTip(this.imagePin, "前面表示を切り替えます。");
            this.imagePin.Click += new System.EventHandler(this.imagePin_Click);
            // 
            // title1
            // 
            this.title1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.title1.AutoSize = true;
            this.title1.BackColor = System.Drawing.Color.Transparent;
            this.title1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.title1.Location = new System.Drawing.Point(12, 12);
            this.title1.MaximumSize = new System.Drawing.Size(0, 36);
            this.title1.Name = "title1";
            this.title1.Size = new System.Drawing.Size(101, 12);
            this.title1.TabIndex = 12;
            this.title1.Text = "ロードしています…\r\n";
            this.title1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // timerQueue
            // 
            this.timerQueue.Tick += new System.EventHandler(this.timerQueue_Tick);
            // 
            // timerFade
            // 
            this.timerFade.Interval = 20;
            this.timerFade.Tick += new System.EventHandler(this.timerFade_Tick);
            // 
            // timerWait
            // 
            this.timerWait.Interval = 5000;
            this.timerWait.Tick += new System.EventHandler(this.timerWait_Tick);
            // 
            // fontMain
            // 
            this.fontMain.AllowVerticalFonts = false;
            this.fontMain.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fontMain.FontMustExist = true;
            this.fontMain.ScriptsOnly = true;
            this.fontMain.ShowEffects = false;
            // 
            // trayIcon
            // 
            this.trayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.trayIcon.BalloonTipTitle = "お知らせ";
            this.trayIcon.ContextMenuStrip = this.trayContextMenu;
            this.trayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("trayIcon.Icon")));
            this.trayIcon.Text = "Nicort バルーン";
            this.trayIcon.Visible = true;
            this.trayIcon.BalloonTipClicked += new System.EventHandler(this.trayIcon_BalloonTipClicked);
            this.trayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.trayIcon_MouseClick);
            // 
            // timerKeep
            // 
            this.timerKeep.Interval = 500;
            this.timerKeep.Tick += new System.EventHandler(this.timerKeep_Tick);
            // 
            // browser
            // 
            this.browser.AllowNavigation = false;
            this.browser.AllowWebBrowserDrop = false;
            this.browser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.browser.AutoScroll = true;
            this.browser.ContextBoard = null;
            this.browser.ImageHeightInPixel = 96;
            this.browser.Location = new System.Drawing.Point(3, 34);
            this.browser.MinimumSize = new System.Drawing.Size(20, 20);
            this.browser.Name = "browser";
            this.browser.ScriptErrorsSuppressed = true;
            this.browser.ShowImage = true;
            this.browser.SimpleMode = false;
            this.browser.Size = new System.Drawing.Size(278, 59);
            this.browser.TabIndex = 0;
            this.browser.WebBrowserShortcutsEnabled = false;
            // 
            // title2
            // 
            this.title2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.title2.AutoSize = true;
            this.title2.BackColor = System.Drawing.Color.Transparent;
            this.title2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.title2.ForeColor = System.Drawing.SystemColors.GrayText;
            this.title2.Location = new System.Drawing.Point(12, 100);
            this.title2.MaximumSize = new System.Drawing.Size(0, 36);
            this.title2.Name = "title2";
            this.title2.Size = new System.Drawing.Size(101, 12);
            this.title2.TabIndex = 17;
            this.title2.Text = "ロードしています…\r\n";
            this.title2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // colorBorder
            // 
            this.colorBorder.AnyColor = true;
            this.colorBorder.Color = System.Drawing.Color.Orange;
            this.colorBorder.FullOpen = true;
            // 
            // colorNewArrival
            // 
            this.colorNewArrival.AnyColor = true;
            this.colorNewArrival.Color = System.Drawing.Color.LemonChiffon;
            this.colorNewArrival.FullOpen = true;
            // 
            // menuSoundEnabled
            // 
            this.menuSoundEnabled.CheckOnClick = true;
            this.menuSoundEnabled.Name = "menuSoundEnabled";
            this.menuSoundEnabled.Size = new System.Drawing.Size(172, 22);
            this.menuSoundEnabled.Text = "新着で音を鳴らす";
            this.menuSoundEnabled.Click += new System.EventHandler(this.menuSoundEnabled_Click);
            // 
            // BalloonForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Ivory;
            this.ClientSize = new System.Drawing.Size(284, 120);
            this.Controls.Add(this.imagePin);
            this.Controls.Add(imageSettings);
            this.Controls.Add(this.title2);
            this.Controls.Add(imagePencil);
            this.Controls.Add(this.imageClose);
            this.Controls.Add(this.title1);
            this.Controls.Add(this.browser);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(160, 120);
            this.Name = "BalloonForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "BalloonForm";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BalloonForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BalloonForm_FormClosed);
            this.Load += new System.EventHandler(this.BalloonForm_Load);
            this.ResizeBegin += new System.EventHandler(this.BalloonForm_ResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.BalloonForm_ResizeEnd);
            this.TextChanged += new System.EventHandler(this.BalloonForm_TextChanged);
            this.VisibleChanged += new System.EventHandler(this.BalloonForm_VisibleChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BalloonForm_Paint);
            this.Resize += new System.EventHandler(this.BalloonForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(imagePencil)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(imageSettings)).EndInit();
            this.trayContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imagePin)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private BbsControl browser;
        private System.Windows.Forms.Label title1;
        private System.Windows.Forms.PictureBox imageClose;
        private System.Windows.Forms.Timer timerQueue;
        private System.Windows.Forms.Timer timerFade;
        private System.Windows.Forms.Timer timerWait;
        private System.Windows.Forms.FontDialog fontMain;
        private System.Windows.Forms.NotifyIcon trayIcon;
        private System.Windows.Forms.ContextMenuStrip trayContextMenu;
        private System.Windows.Forms.Timer timerKeep;
        private System.Windows.Forms.ToolStripMenuItem menuSelectMonitor;
        private System.Windows.Forms.ToolStripMenuItem menuCurrentMonitor;
        private System.Windows.Forms.Label title2;
        private System.Windows.Forms.ToolStripMenuItem menuShowImage;
        private System.Windows.Forms.ToolStripMenuItem menuSimpleMode;
        private System.Windows.Forms.PictureBox imagePin;
        private System.Windows.Forms.ColorDialog colorBorder;
        private System.Windows.Forms.ColorDialog colorNewArrival;
        private System.Windows.Forms.ToolStripMenuItem menuChangeNewArrivalColor;
        private System.Windows.Forms.ToolStripMenuItem menuColorful;
        private System.Windows.Forms.ToolStripMenuItem menuKeepVisible;
        private System.Windows.Forms.ToolStripMenuItem menuSoundEnabled;
    }
}
