namespace SolutionsFrameworkService.ELRITRA.Views
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.ntiSysTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.flpMain = new System.Windows.Forms.TableLayoutPanel();
            this.flpTitleLogo = new System.Windows.Forms.FlowLayoutPanel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.flpOverallStatus = new System.Windows.Forms.FlowLayoutPanel();
            this.lblOverallStatus = new System.Windows.Forms.Label();
            this.lnkDownloads = new System.Windows.Forms.Button();
            this.flpDownloads = new SolutionsFrameworkService.ELRITRA.Resources.Controls.AutoScrollFlowlayoutControl();
            this.tblDownload = new System.Windows.Forms.TableLayoutPanel();
            this.pbrStatus = new SolutionsFrameworkService.ELRITRA.Controls.HPProgressBar();
            this.btnAction = new SolutionsFrameworkService.ELRITRA.Controls.HPButton();
            this.flpStatus = new System.Windows.Forms.TableLayoutPanel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblFileName = new System.Windows.Forms.Label();
            this.tblBottom = new System.Windows.Forms.TableLayoutPanel();
            this.btnInstallAll = new SolutionsFrameworkService.ELRITRA.Controls.HPButton();
            this.tblFeedback = new System.Windows.Forms.TableLayoutPanel();
            this.lblCloseTitle = new System.Windows.Forms.Label();
            this.lblCloseDesp = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.lnkFeedback = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.plFeedback = new System.Windows.Forms.Panel();
            this.tmrRefresh = new System.Windows.Forms.Timer(this.components);
            this.tlpProgress = new System.Windows.Forms.ToolTip(this.components);
            this.tmrRebootProcessor = new System.Windows.Forms.Timer(this.components);
            this.tmrCreateDownloadRequest = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.cmsMain.SuspendLayout();
            this.flpMain.SuspendLayout();
            this.flpTitleLogo.SuspendLayout();
            this.flpOverallStatus.SuspendLayout();
            this.flpDownloads.SuspendLayout();
            this.tblDownload.SuspendLayout();
            this.flpStatus.SuspendLayout();
            this.tblBottom.SuspendLayout();
            this.tblFeedback.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(44, 44);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblTitle.Font = new System.Drawing.Font("HP Simplified", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(54, 0);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(285, 47);
            this.lblTitle.TabIndex = 10;
            this.lblTitle.Text = "Download and Install Assistant";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ntiSysTray
            // 
            this.ntiSysTray.ContextMenuStrip = this.cmsMain;
            this.ntiSysTray.Visible = true;
            this.ntiSysTray.BalloonTipClicked += new System.EventHandler(this.NotifyIcon1_Click);
            this.ntiSysTray.MouseDown += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon1_MouseClick);
            // 
            // cmsMain
            // 
            this.cmsMain.ImageScalingSize = new System.Drawing.Size(18, 18);
            this.cmsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuOpen,
            this.mnuExit});
            this.cmsMain.Name = "cmsMain";
            this.cmsMain.Size = new System.Drawing.Size(113, 52);
            // 
            // mnuOpen
            // 
            this.mnuOpen.Name = "mnuOpen";
            this.mnuOpen.Size = new System.Drawing.Size(112, 24);
            this.mnuOpen.Text = "Open";
            this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Size = new System.Drawing.Size(112, 24);
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // flpMain
            // 
            this.flpMain.AutoSize = true;
            this.flpMain.BackColor = System.Drawing.SystemColors.Window;
            this.flpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 584F));
            this.flpMain.Controls.Add(this.flpTitleLogo, 0, 0);
            this.flpMain.Controls.Add(this.panel3, 0, 1);
            this.flpMain.Controls.Add(this.flpOverallStatus, 0, 2);
            this.flpMain.Controls.Add(this.flpDownloads, 0, 4);
            this.flpMain.Controls.Add(this.tblBottom, 0, 5);
            this.flpMain.Controls.Add(this.tblFeedback, 0, 7);
            this.flpMain.Controls.Add(this.panel1, 0, 3);
            this.flpMain.Controls.Add(this.plFeedback, 0, 6);
            this.flpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpMain.Location = new System.Drawing.Point(0, 0);
            this.flpMain.Margin = new System.Windows.Forms.Padding(0);
            this.flpMain.Name = "flpMain";
            this.flpMain.RowCount = 8;
            this.flpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.flpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.flpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.flpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.flpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.flpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.flpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.flpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.flpMain.Size = new System.Drawing.Size(584, 263);
            this.flpMain.TabIndex = 17;
            // 
            // flpTitleLogo
            // 
            this.flpTitleLogo.AutoSize = true;
            this.flpTitleLogo.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpTitleLogo.Controls.Add(this.pictureBox1);
            this.flpTitleLogo.Controls.Add(this.lblTitle);
            this.flpTitleLogo.Dock = System.Windows.Forms.DockStyle.Top;
            this.flpTitleLogo.Location = new System.Drawing.Point(15, 10);
            this.flpTitleLogo.Margin = new System.Windows.Forms.Padding(15, 10, 3, 3);
            this.flpTitleLogo.Name = "flpTitleLogo";
            this.flpTitleLogo.Size = new System.Drawing.Size(566, 47);
            this.flpTitleLogo.TabIndex = 18;
            this.flpTitleLogo.WrapContents = false;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.DarkGray;
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 70);
            this.panel3.Margin = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(584, 1);
            this.panel3.TabIndex = 22;
            // 
            // flpOverallStatus
            // 
            this.flpOverallStatus.AutoSize = true;
            this.flpOverallStatus.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpOverallStatus.BackColor = System.Drawing.SystemColors.Window;
            this.flpOverallStatus.Controls.Add(this.lblOverallStatus);
            this.flpOverallStatus.Controls.Add(this.lnkDownloads);
            this.flpOverallStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpOverallStatus.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpOverallStatus.Location = new System.Drawing.Point(0, 81);
            this.flpOverallStatus.Margin = new System.Windows.Forms.Padding(0);
            this.flpOverallStatus.Name = "flpOverallStatus";
            this.flpOverallStatus.Size = new System.Drawing.Size(584, 82);
            this.flpOverallStatus.TabIndex = 20;
            this.flpOverallStatus.WrapContents = false;
            // 
            // lblOverallStatus
            // 
            this.lblOverallStatus.AutoSize = true;
            this.lblOverallStatus.Font = new System.Drawing.Font("HP Simplified", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOverallStatus.Location = new System.Drawing.Point(10, 0);
            this.lblOverallStatus.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.lblOverallStatus.MaximumSize = new System.Drawing.Size(571, 0);
            this.lblOverallStatus.Name = "lblOverallStatus";
            this.lblOverallStatus.Size = new System.Drawing.Size(526, 0);
            this.lblOverallStatus.TabIndex = 17;
            this.lblOverallStatus.Text = "Software is downloading.  Once the download has completed, click ‘Install now’ to begin the installation process.";
            this.lblOverallStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lnkDownloads
            // 
            this.lnkDownloads.AutoSize = true;
            this.lnkDownloads.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lnkDownloads.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.lnkDownloads.FlatAppearance.BorderSize = 0;
            this.lnkDownloads.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.lnkDownloads.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.lnkDownloads.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lnkDownloads.Font = new System.Drawing.Font("HP Simplified", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lnkDownloads.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lnkDownloads.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lnkDownloads.Location = new System.Drawing.Point(7, 54);
            this.lnkDownloads.Margin = new System.Windows.Forms.Padding(7, 10, 0, 0);
            this.lnkDownloads.Name = "lnkDownloads";
            this.lnkDownloads.Size = new System.Drawing.Size(161, 28);
            this.lnkDownloads.TabIndex = 18;
            this.lnkDownloads.TabStop = false;
            this.lnkDownloads.Text = " View downloads folder";
            this.lnkDownloads.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.lnkDownloads.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.lnkDownloads.UseVisualStyleBackColor = true;
            this.lnkDownloads.Click += new System.EventHandler(this.lnkDownloads_Click);
            // 
            // flpDownloads
            // 
            this.flpDownloads.AutoScroll = true;
            this.flpDownloads.Controls.Add(this.tblDownload);
            this.flpDownloads.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpDownloads.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpDownloads.Location = new System.Drawing.Point(0, 184);
            this.flpDownloads.Margin = new System.Windows.Forms.Padding(0);
            this.flpDownloads.Name = "flpDownloads";
            this.flpDownloads.Size = new System.Drawing.Size(584, 63);
            this.flpDownloads.TabIndex = 18;
            this.flpDownloads.WrapContents = false;
            this.flpDownloads.Scroll += new System.Windows.Forms.ScrollEventHandler(this.flpDownloads_Scroll);
            this.flpDownloads.Layout += new System.Windows.Forms.LayoutEventHandler(this.flpDownloads_Layout);
            // 
            // tblDownload
            // 
            this.tblDownload.AutoSize = true;
            this.tblDownload.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblDownload.ColumnCount = 2;
            this.tblDownload.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblDownload.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblDownload.Controls.Add(this.pbrStatus, 0, 1);
            this.tblDownload.Controls.Add(this.btnAction, 1, 1);
            this.tblDownload.Controls.Add(this.flpStatus, 0, 0);
            this.tblDownload.Dock = System.Windows.Forms.DockStyle.Top;
            this.tblDownload.Location = new System.Drawing.Point(10, 0);
            this.tblDownload.Margin = new System.Windows.Forms.Padding(10, 0, 20, 10);
            this.tblDownload.Name = "tblDownload";
            this.tblDownload.RowCount = 2;
            this.tblDownload.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblDownload.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblDownload.Size = new System.Drawing.Size(554, 53);
            this.tblDownload.TabIndex = 19;
            // 
            // pbrStatus
            // 
            this.pbrStatus.AutoSize = true;
            this.pbrStatus.BackColor = System.Drawing.Color.White;
            this.pbrStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbrStatus.Location = new System.Drawing.Point(5, 26);
            this.pbrStatus.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.pbrStatus.Maximum = 100;
            this.pbrStatus.Minimum = 0;
            this.pbrStatus.Name = "pbrStatus";
            this.pbrStatus.Size = new System.Drawing.Size(419, 27);
            this.pbrStatus.TabIndex = 10;
            this.pbrStatus.Value = 0;
            // 
            // btnAction
            // 
            this.btnAction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAction.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnAction.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(65)))), ((int)(((byte)(11)))));
            this.btnAction.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnAction.Enabled = false;
            this.btnAction.Font = new System.Drawing.Font("HP Simplified", 9.75F, System.Drawing.FontStyle.Bold);
            this.btnAction.IsLinkButton = false;
            this.btnAction.IsRedButton = true;
            this.btnAction.Location = new System.Drawing.Point(434, 26);
            this.btnAction.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.btnAction.Name = "btnAction";
            this.btnAction.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.btnAction.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.btnAction.Size = new System.Drawing.Size(120, 27);
            this.btnAction.TabIndex = 11;
            this.btnAction.Text = "Install now";
            this.btnAction.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnAction.UseVisualStyleBackColor = false;
            // 
            // flpStatus
            // 
            this.flpStatus.ColumnCount = 2;
            this.flpStatus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.flpStatus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.flpStatus.Controls.Add(this.lblStatus, 0, 0);
            this.flpStatus.Controls.Add(this.lblFileName, 1, 0);
            this.flpStatus.Location = new System.Drawing.Point(3, 3);
            this.flpStatus.Name = "flpStatus";
            this.flpStatus.RowCount = 1;
            this.flpStatus.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.flpStatus.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.flpStatus.Size = new System.Drawing.Size(418, 20);
            this.flpStatus.TabIndex = 13;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblStatus.Font = new System.Drawing.Font("HP Simplified", 9.749999F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblStatus.Location = new System.Drawing.Point(0, 0);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(82, 19);
            this.lblStatus.TabIndex = 12;
            this.lblStatus.Text = "Initializing...";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblFileName
            // 
            this.lblFileName.AutoEllipsis = true;
            this.lblFileName.AutoSize = true;
            this.lblFileName.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblFileName.Font = new System.Drawing.Font("HP Simplified", 9.749999F);
            this.lblFileName.Location = new System.Drawing.Point(82, 0);
            this.lblFileName.Margin = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Size = new System.Drawing.Size(331, 18);
            this.lblFileName.TabIndex = 13;
            this.lblFileName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tblBottom
            // 
            this.tblBottom.AutoSize = true;
            this.tblBottom.BackColor = System.Drawing.SystemColors.Window;
            this.tblBottom.ColumnCount = 3;
            this.tblBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblBottom.Controls.Add(this.btnInstallAll, 1, 0);
            this.tblBottom.Dock = System.Windows.Forms.DockStyle.Top;
            this.tblBottom.Location = new System.Drawing.Point(0, 250);
            this.tblBottom.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.tblBottom.Name = "tblBottom";
            this.tblBottom.RowCount = 1;
            this.tblBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 57F));
            this.tblBottom.Size = new System.Drawing.Size(584, 57);
            this.tblBottom.TabIndex = 18;
            // 
            // btnInstallAll
            // 
            this.btnInstallAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnInstallAll.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnInstallAll.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(65)))), ((int)(((byte)(11)))));
            this.btnInstallAll.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInstallAll.Enabled = false;
            this.btnInstallAll.Font = new System.Drawing.Font("HP Simplified", 9.75F, System.Drawing.FontStyle.Bold);
            this.btnInstallAll.IsLinkButton = false;
            this.btnInstallAll.IsRedButton = true;
            this.btnInstallAll.Location = new System.Drawing.Point(434, 10);
            this.btnInstallAll.Margin = new System.Windows.Forms.Padding(0, 10, 20, 20);
            this.btnInstallAll.MinimumSize = new System.Drawing.Size(130, 0);
            this.btnInstallAll.Name = "btnInstallAll";
            this.btnInstallAll.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.btnInstallAll.Size = new System.Drawing.Size(130, 27);
            this.btnInstallAll.TabIndex = 8;
            this.btnInstallAll.Text = "Install All";
            this.btnInstallAll.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnInstallAll.UseVisualStyleBackColor = false;
            this.btnInstallAll.Visible = false;
            this.btnInstallAll.Click += new System.EventHandler(this.btnInstallAll_Click);
            // 
            // tblFeedback
            // 
            this.tblFeedback.AutoSize = true;
            this.tblFeedback.ColumnCount = 1;
            this.tblFeedback.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblFeedback.Controls.Add(this.lblCloseTitle, 0, 1);
            this.tblFeedback.Controls.Add(this.lblCloseDesp, 0, 3);
            this.tblFeedback.Controls.Add(this.flowLayoutPanel1, 0, 2);
            this.tblFeedback.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblFeedback.Location = new System.Drawing.Point(0, 331);
            this.tblFeedback.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.tblFeedback.Name = "tblFeedback";
            this.tblFeedback.RowCount = 4;
            this.tblFeedback.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblFeedback.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblFeedback.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblFeedback.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblFeedback.Size = new System.Drawing.Size(584, 139);
            this.tblFeedback.TabIndex = 21;
            this.tblFeedback.Visible = false;
            // 
            // lblCloseTitle
            // 
            this.lblCloseTitle.AutoSize = true;
            this.lblCloseTitle.Font = new System.Drawing.Font("HP Simplified", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCloseTitle.Location = new System.Drawing.Point(5, 0);
            this.lblCloseTitle.Margin = new System.Windows.Forms.Padding(5, 0, 3, 0);
            this.lblCloseTitle.Name = "lblCloseTitle";
            this.lblCloseTitle.Size = new System.Drawing.Size(408, 20);
            this.lblCloseTitle.TabIndex = 22;
            this.lblCloseTitle.Text = "You may now close the Contoso Download and Install Assistant.";
            // 
            // lblCloseDesp
            // 
            this.lblCloseDesp.AutoSize = true;
            this.lblCloseDesp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCloseDesp.Font = new System.Drawing.Font("HP Simplified", 9.749999F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCloseDesp.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblCloseDesp.Location = new System.Drawing.Point(5, 93);
            this.lblCloseDesp.Margin = new System.Windows.Forms.Padding(5, 20, 10, 10);
            this.lblCloseDesp.Name = "lblCloseDesp";
            this.lblCloseDesp.Size = new System.Drawing.Size(569, 36);
            this.lblCloseDesp.TabIndex = 23;
            this.lblCloseDesp.Text = "* Contoso Download and Install Assistant can only verify the installers are no longer running.  If you manually cancelled an installation, you can restart the process by choosing Reinstall.";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.lnkFeedback);
            this.flowLayoutPanel1.Controls.Add(this.btnClose);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(276, 40);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 20, 3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(305, 30);
            this.flowLayoutPanel1.TabIndex = 24;
            // 
            // lnkFeedback
            // 
            this.lnkFeedback.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkFeedback.AutoSize = true;
            this.lnkFeedback.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lnkFeedback.FlatAppearance.BorderSize = 0;
            this.lnkFeedback.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.lnkFeedback.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.lnkFeedback.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lnkFeedback.Font = new System.Drawing.Font("HP Simplified", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lnkFeedback.ForeColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.lnkFeedback.Image = global::SolutionsFrameworkService.ELRITRA.Properties.Resources.Feedback;
            this.lnkFeedback.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lnkFeedback.Location = new System.Drawing.Point(0, 0);
            this.lnkFeedback.Margin = new System.Windows.Forms.Padding(0);
            this.lnkFeedback.Name = "lnkFeedback";
            this.lnkFeedback.Size = new System.Drawing.Size(166, 30);
            this.lnkFeedback.TabIndex = 29;
            this.lnkFeedback.TabStop = false;
            this.lnkFeedback.Text = "Provide Feedback";
            this.lnkFeedback.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lnkFeedback.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.lnkFeedback.UseVisualStyleBackColor = true;
            this.lnkFeedback.Click += new System.EventHandler(this.lnkFeedback_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.AutoSize = true;
            this.btnClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.Font = new System.Drawing.Font("HP Simplified", 9.749999F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.ForeColor = System.Drawing.SystemColors.Highlight;
            this.btnClose.Image = global::SolutionsFrameworkService.ELRITRA.Properties.Resources.Close;
            this.btnClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnClose.Location = new System.Drawing.Point(166, 0);
            this.btnClose.Margin = new System.Windows.Forms.Padding(0);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(139, 30);
            this.btnClose.TabIndex = 30;
            this.btnClose.TabStop = false;
            this.btnClose.Text = "Close Window";
            this.btnClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.DarkGray;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 173);
            this.panel1.Margin = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(584, 1);
            this.panel1.TabIndex = 23;
            // 
            // plFeedback
            // 
            this.plFeedback.BackColor = System.Drawing.Color.DarkGray;
            this.plFeedback.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plFeedback.Location = new System.Drawing.Point(0, 317);
            this.plFeedback.Margin = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.plFeedback.Name = "plFeedback";
            this.plFeedback.Size = new System.Drawing.Size(584, 1);
            this.plFeedback.TabIndex = 24;
            this.plFeedback.Visible = false;
            // 
            // tmrRefresh
            // 
            this.tmrRefresh.Tick += new System.EventHandler(this.tmrRefresh_Tick);
            // 
            // tmrRebootProcessor
            // 
            this.tmrRebootProcessor.Tick += new System.EventHandler(this.tmrRebootProcessor_Tick);
            // 
            // tmrCreateDownloadRequest
            // 
            this.tmrCreateDownloadRequest.Tick += new System.EventHandler(this.tmrCreateDownloadRequest_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(584, 263);
            this.Controls.Add(this.flpMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 190);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Contoso Download and Install Assistant";
            this.Activated += new System.EventHandler(this.frmMain_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.cmsMain.ResumeLayout(false);
            this.flpMain.ResumeLayout(false);
            this.flpMain.PerformLayout();
            this.flpTitleLogo.ResumeLayout(false);
            this.flpTitleLogo.PerformLayout();
            this.flpOverallStatus.ResumeLayout(false);
            this.flpOverallStatus.PerformLayout();
            this.flpDownloads.ResumeLayout(false);
            this.flpDownloads.PerformLayout();
            this.tblDownload.ResumeLayout(false);
            this.tblDownload.PerformLayout();
            this.flpStatus.ResumeLayout(false);
            this.flpStatus.PerformLayout();
            this.tblBottom.ResumeLayout(false);
            this.tblFeedback.ResumeLayout(false);
            this.tblFeedback.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblTitle;
        internal System.Windows.Forms.NotifyIcon ntiSysTray;
        private SolutionsFrameworkService.ELRITRA.Controls.HPButton btnInstallAll;
        private System.Windows.Forms.Label lblStatus;
        private SolutionsFrameworkService.ELRITRA.Controls.HPButton btnAction;
        private System.Windows.Forms.TableLayoutPanel flpMain;
        private System.Windows.Forms.FlowLayoutPanel flpTitleLogo;
        private SolutionsFrameworkService.ELRITRA.Resources.Controls.AutoScrollFlowlayoutControl flpDownloads;
        private System.Windows.Forms.TableLayoutPanel tblDownload;
        private SolutionsFrameworkService.ELRITRA.Controls.HPProgressBar pbrStatus;
        private System.Windows.Forms.TableLayoutPanel tblBottom;
        private System.Windows.Forms.TableLayoutPanel flpStatus;
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.ContextMenuStrip cmsMain;
        private System.Windows.Forms.ToolStripMenuItem mnuOpen;
        private System.Windows.Forms.ToolStripMenuItem mnuExit;
        private System.Windows.Forms.Timer tmrRefresh;
        internal System.Windows.Forms.ToolTip tlpProgress;
        private System.Windows.Forms.Timer tmrRebootProcessor;
        private System.Windows.Forms.FlowLayoutPanel flpOverallStatus;
        private System.Windows.Forms.Label lblOverallStatus;
        private System.Windows.Forms.Button lnkDownloads;
        private System.Windows.Forms.TableLayoutPanel tblFeedback;
        private System.Windows.Forms.Label lblCloseTitle;
        private System.Windows.Forms.Label lblCloseDesp;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button lnkFeedback;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel plFeedback;
        private System.Windows.Forms.Timer tmrCreateDownloadRequest;
    }
}
