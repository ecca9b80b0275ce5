namespace CommonReaderUI
{
    partial class FormReading
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormReading));
            this.lblError = new System.Windows.Forms.Label();
            this.Panel2 = new System.Windows.Forms.Panel();
            this.Label7 = new System.Windows.Forms.Label();
            this.Label6 = new System.Windows.Forms.Label();
            this.Label5 = new System.Windows.Forms.Label();
            this.lblScanAll = new System.Windows.Forms.Label();
            this.lblErrorCountAll = new System.Windows.Forms.Label();
            this.lblAll = new System.Windows.Forms.Label();
            this.lblErrorAll = new System.Windows.Forms.Label();
            this.lblScanCountAll = new System.Windows.Forms.Label();
            this.lblNormalCountAll = new System.Windows.Forms.Label();
            this.lblNormalAll = new System.Windows.Forms.Label();
            this.lblNormalCount = new System.Windows.Forms.Label();
            this.lblGroupName = new System.Windows.Forms.Label();
            this.lblGroup = new System.Windows.Forms.Label();
            this.lblScanCount = new System.Windows.Forms.Label();
            this.lblScan = new System.Windows.Forms.Label();
            this.pnlReading = new System.Windows.Forms.Panel();
            this.Label4 = new System.Windows.Forms.Label();
            this.Label3 = new System.Windows.Forms.Label();
            this.Label2 = new System.Windows.Forms.Label();
            this.Label1 = new System.Windows.Forms.Label();
            this.lblNormal = new System.Windows.Forms.Label();
            this.lblErrorCount = new System.Windows.Forms.Label();
            this.pbxSheetDirection = new System.Windows.Forms.PictureBox();
            this.btnStartStop = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.lblState = new System.Windows.Forms.Label();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tbxErrorImageDirectoryPath = new System.Windows.Forms.TextBox();
            this.btnOpenErrorImageDirectory = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.ucReadResultPanel1 = new CommonReaderUI.UcReadResultPanel();
            this.Panel2.SuspendLayout();
            this.pnlReading.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxSheetDirection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblError
            // 
            this.lblError.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblError.AutoSize = true;
            this.lblError.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblError.ForeColor = System.Drawing.Color.Black;
            this.lblError.Location = new System.Drawing.Point(60, 113);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(119, 19);
            this.lblError.TabIndex = 27;
            this.lblError.Text = "読み取りエラー";
            // 
            // Panel2
            // 
            this.Panel2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Panel2.Controls.Add(this.Label7);
            this.Panel2.Controls.Add(this.Label6);
            this.Panel2.Controls.Add(this.Label5);
            this.Panel2.Controls.Add(this.lblScanAll);
            this.Panel2.Controls.Add(this.lblErrorCountAll);
            this.Panel2.Controls.Add(this.lblAll);
            this.Panel2.Controls.Add(this.lblErrorAll);
            this.Panel2.Controls.Add(this.lblScanCountAll);
            this.Panel2.Controls.Add(this.lblNormalCountAll);
            this.Panel2.Controls.Add(this.lblNormalAll);
            this.Panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Panel2.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Panel2.Location = new System.Drawing.Point(0, 0);
            this.Panel2.Name = "Panel2";
            this.Panel2.Size = new System.Drawing.Size(249, 151);
            this.Panel2.TabIndex = 25;
            // 
            // Label7
            // 
            this.Label7.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Label7.AutoSize = true;
            this.Label7.Font = new System.Drawing.Font("MS UI Gothic", 14.25F);
            this.Label7.Location = new System.Drawing.Point(156, 113);
            this.Label7.Name = "Label7";
            this.Label7.Size = new System.Drawing.Size(19, 19);
            this.Label7.TabIndex = 27;
            this.Label7.Text = "：";
            // 
            // Label6
            // 
            this.Label6.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Label6.AutoSize = true;
            this.Label6.Font = new System.Drawing.Font("MS UI Gothic", 14.25F);
            this.Label6.Location = new System.Drawing.Point(156, 82);
            this.Label6.Name = "Label6";
            this.Label6.Size = new System.Drawing.Size(19, 19);
            this.Label6.TabIndex = 26;
            this.Label6.Text = "：";
            // 
            // Label5
            // 
            this.Label5.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Label5.AutoSize = true;
            this.Label5.Font = new System.Drawing.Font("MS UI Gothic", 14.25F);
            this.Label5.Location = new System.Drawing.Point(156, 51);
            this.Label5.Name = "Label5";
            this.Label5.Size = new System.Drawing.Size(19, 19);
            this.Label5.TabIndex = 25;
            this.Label5.Text = "：";
            // 
            // lblScanAll
            // 
            this.lblScanAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblScanAll.AutoSize = true;
            this.lblScanAll.Font = new System.Drawing.Font("MS UI Gothic", 14.25F);
            this.lblScanAll.Location = new System.Drawing.Point(29, 51);
            this.lblScanAll.Name = "lblScanAll";
            this.lblScanAll.Size = new System.Drawing.Size(123, 19);
            this.lblScanAll.TabIndex = 19;
            this.lblScanAll.Text = "画像処理件数";
            // 
            // lblErrorCountAll
            // 
            this.lblErrorCountAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblErrorCountAll.AutoSize = true;
            this.lblErrorCountAll.Font = new System.Drawing.Font("MS UI Gothic", 14.25F);
            this.lblErrorCountAll.ForeColor = System.Drawing.Color.Black;
            this.lblErrorCountAll.Location = new System.Drawing.Point(185, 113);
            this.lblErrorCountAll.Name = "lblErrorCountAll";
            this.lblErrorCountAll.Size = new System.Drawing.Size(19, 19);
            this.lblErrorCountAll.TabIndex = 24;
            this.lblErrorCountAll.Text = "0";
            // 
            // lblAll
            // 
            this.lblAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblAll.AutoSize = true;
            this.lblAll.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lblAll.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.lblAll.Location = new System.Drawing.Point(98, 13);
            this.lblAll.Name = "lblAll";
            this.lblAll.Size = new System.Drawing.Size(58, 24);
            this.lblAll.TabIndex = 18;
            this.lblAll.Text = "全体";
            // 
            // lblErrorAll
            // 
            this.lblErrorAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblErrorAll.AutoSize = true;
            this.lblErrorAll.Font = new System.Drawing.Font("MS UI Gothic", 14.25F);
            this.lblErrorAll.ForeColor = System.Drawing.Color.Black;
            this.lblErrorAll.Location = new System.Drawing.Point(32, 113);
            this.lblErrorAll.Name = "lblErrorAll";
            this.lblErrorAll.Size = new System.Drawing.Size(119, 19);
            this.lblErrorAll.TabIndex = 23;
            this.lblErrorAll.Text = "読み取りエラー";
            // 
            // lblScanCountAll
            // 
            this.lblScanCountAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblScanCountAll.AutoSize = true;
            this.lblScanCountAll.Font = new System.Drawing.Font("MS UI Gothic", 14.25F);
            this.lblScanCountAll.Location = new System.Drawing.Point(185, 51);
            this.lblScanCountAll.Name = "lblScanCountAll";
            this.lblScanCountAll.Size = new System.Drawing.Size(19, 19);
            this.lblScanCountAll.TabIndex = 20;
            this.lblScanCountAll.Text = "0";
            // 
            // lblNormalCountAll
            // 
            this.lblNormalCountAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblNormalCountAll.AutoSize = true;
            this.lblNormalCountAll.Font = new System.Drawing.Font("MS UI Gothic", 14.25F);
            this.lblNormalCountAll.Location = new System.Drawing.Point(185, 82);
            this.lblNormalCountAll.Name = "lblNormalCountAll";
            this.lblNormalCountAll.Size = new System.Drawing.Size(19, 19);
            this.lblNormalCountAll.TabIndex = 22;
            this.lblNormalCountAll.Text = "0";
            // 
            // lblNormalAll
            // 
            this.lblNormalAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblNormalAll.AutoSize = true;
            this.lblNormalAll.Font = new System.Drawing.Font("MS UI Gothic", 14.25F);
            this.lblNormalAll.Location = new System.Drawing.Point(38, 82);
            this.lblNormalAll.Name = "lblNormalAll";
            this.lblNormalAll.Size = new System.Drawing.Size(114, 19);
            this.lblNormalAll.TabIndex = 21;
            this.lblNormalAll.Text = "正常読み取り";
            // 
            // lblNormalCount
            // 
            this.lblNormalCount.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblNormalCount.AutoSize = true;
            this.lblNormalCount.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblNormalCount.Location = new System.Drawing.Point(227, 82);
            this.lblNormalCount.Name = "lblNormalCount";
            this.lblNormalCount.Size = new System.Drawing.Size(19, 19);
            this.lblNormalCount.TabIndex = 28;
            this.lblNormalCount.Text = "0";
            // 
            // lblGroupName
            // 
            this.lblGroupName.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblGroupName.AutoSize = true;
            this.lblGroupName.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lblGroupName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.lblGroupName.Location = new System.Drawing.Point(193, 13);
            this.lblGroupName.Name = "lblGroupName";
            this.lblGroupName.Size = new System.Drawing.Size(102, 24);
            this.lblGroupName.TabIndex = 17;
            this.lblGroupName.Text = "グループ１";
            // 
            // lblGroup
            // 
            this.lblGroup.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblGroup.AutoSize = true;
            this.lblGroup.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lblGroup.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.lblGroup.Location = new System.Drawing.Point(7, 13);
            this.lblGroup.Name = "lblGroup";
            this.lblGroup.Size = new System.Drawing.Size(170, 24);
            this.lblGroup.TabIndex = 16;
            this.lblGroup.Text = "読み取りグループ";
            // 
            // lblScanCount
            // 
            this.lblScanCount.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblScanCount.AutoSize = true;
            this.lblScanCount.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblScanCount.Location = new System.Drawing.Point(227, 51);
            this.lblScanCount.Name = "lblScanCount";
            this.lblScanCount.Size = new System.Drawing.Size(19, 19);
            this.lblScanCount.TabIndex = 6;
            this.lblScanCount.Text = "0";
            // 
            // lblScan
            // 
            this.lblScan.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblScan.AutoSize = true;
            this.lblScan.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblScan.Location = new System.Drawing.Point(56, 51);
            this.lblScan.Name = "lblScan";
            this.lblScan.Size = new System.Drawing.Size(123, 19);
            this.lblScan.TabIndex = 0;
            this.lblScan.Text = "画像処理件数";
            // 
            // pnlReading
            // 
            this.pnlReading.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pnlReading.Controls.Add(this.Label4);
            this.pnlReading.Controls.Add(this.Label3);
            this.pnlReading.Controls.Add(this.Label2);
            this.pnlReading.Controls.Add(this.Label1);
            this.pnlReading.Controls.Add(this.lblNormal);
            this.pnlReading.Controls.Add(this.lblErrorCount);
            this.pnlReading.Controls.Add(this.lblError);
            this.pnlReading.Controls.Add(this.lblNormalCount);
            this.pnlReading.Controls.Add(this.lblGroupName);
            this.pnlReading.Controls.Add(this.lblGroup);
            this.pnlReading.Controls.Add(this.lblScanCount);
            this.pnlReading.Controls.Add(this.lblScan);
            this.pnlReading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlReading.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.pnlReading.Location = new System.Drawing.Point(0, 0);
            this.pnlReading.Name = "pnlReading";
            this.pnlReading.Size = new System.Drawing.Size(306, 151);
            this.pnlReading.TabIndex = 53;
            // 
            // Label4
            // 
            this.Label4.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Label4.AutoSize = true;
            this.Label4.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Label4.Location = new System.Drawing.Point(178, 113);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(19, 19);
            this.Label4.TabIndex = 33;
            this.Label4.Text = "：";
            // 
            // Label3
            // 
            this.Label3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Label3.AutoSize = true;
            this.Label3.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Label3.Location = new System.Drawing.Point(178, 82);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(19, 19);
            this.Label3.TabIndex = 32;
            this.Label3.Text = "：";
            // 
            // Label2
            // 
            this.Label2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Label2.AutoSize = true;
            this.Label2.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Label2.Location = new System.Drawing.Point(178, 51);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(19, 19);
            this.Label2.TabIndex = 31;
            this.Label2.Text = "：";
            // 
            // Label1
            // 
            this.Label1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Label1.AutoSize = true;
            this.Label1.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.Label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.Label1.Location = new System.Drawing.Point(176, 13);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(22, 24);
            this.Label1.TabIndex = 30;
            this.Label1.Text = "：";
            // 
            // lblNormal
            // 
            this.lblNormal.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblNormal.AutoSize = true;
            this.lblNormal.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblNormal.Location = new System.Drawing.Point(65, 82);
            this.lblNormal.Name = "lblNormal";
            this.lblNormal.Size = new System.Drawing.Size(114, 19);
            this.lblNormal.TabIndex = 26;
            this.lblNormal.Text = "正常読み取り";
            // 
            // lblErrorCount
            // 
            this.lblErrorCount.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblErrorCount.AutoSize = true;
            this.lblErrorCount.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblErrorCount.ForeColor = System.Drawing.Color.Black;
            this.lblErrorCount.Location = new System.Drawing.Point(227, 113);
            this.lblErrorCount.Name = "lblErrorCount";
            this.lblErrorCount.Size = new System.Drawing.Size(19, 19);
            this.lblErrorCount.TabIndex = 29;
            this.lblErrorCount.Text = "0";
            // 
            // pbxSheetDirection
            // 
            this.pbxSheetDirection.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pbxSheetDirection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbxSheetDirection.Image = ((System.Drawing.Image)(resources.GetObject("pbxSheetDirection.Image")));
            this.pbxSheetDirection.InitialImage = null;
            this.pbxSheetDirection.Location = new System.Drawing.Point(0, 0);
            this.pbxSheetDirection.Name = "pbxSheetDirection";
            this.pbxSheetDirection.Size = new System.Drawing.Size(558, 158);
            this.pbxSheetDirection.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbxSheetDirection.TabIndex = 63;
            this.pbxSheetDirection.TabStop = false;
            // 
            // btnStartStop
            // 
            this.btnStartStop.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnStartStop.BackColor = System.Drawing.SystemColors.Control;
            this.btnStartStop.Location = new System.Drawing.Point(217, 400);
            this.btnStartStop.Name = "btnStartStop";
            this.btnStartStop.Size = new System.Drawing.Size(150, 30);
            this.btnStartStop.TabIndex = 65;
            this.btnStartStop.Text = "読み取り開始";
            this.btnStartStop.UseVisualStyleBackColor = false;
            this.btnStartStop.Click += new System.EventHandler(this.btnStartStop_Click);
            // 
            // btnExit
            // 
            this.btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExit.BackColor = System.Drawing.SystemColors.Control;
            this.btnExit.Location = new System.Drawing.Point(497, 400);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(75, 30);
            this.btnExit.TabIndex = 66;
            this.btnExit.Text = "閉じる";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // lblState
            // 
            this.lblState.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblState.AutoSize = true;
            this.lblState.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.lblState.Font = new System.Drawing.Font("MS UI Gothic", 18F);
            this.lblState.ForeColor = System.Drawing.Color.Blue;
            this.lblState.Location = new System.Drawing.Point(186, 3);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(187, 24);
            this.lblState.TabIndex = 64;
            this.lblState.Text = "フォルダ読み取り中";
            this.lblState.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblState.Visible = false;
            // 
            // txtTitle
            // 
            this.txtTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTitle.BackColor = System.Drawing.SystemColors.Control;
            this.txtTitle.Location = new System.Drawing.Point(12, 6);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.ReadOnly = true;
            this.txtTitle.Size = new System.Drawing.Size(560, 19);
            this.txtTitle.TabIndex = 67;
            // 
            // label8
            // 
            this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(11, 356);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(115, 12);
            this.label8.TabIndex = 70;
            this.label8.Text = "エラー画像保存フォルダ";
            // 
            // tbxErrorImageDirectoryPath
            // 
            this.tbxErrorImageDirectoryPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxErrorImageDirectoryPath.Location = new System.Drawing.Point(12, 371);
            this.tbxErrorImageDirectoryPath.Name = "tbxErrorImageDirectoryPath";
            this.tbxErrorImageDirectoryPath.ReadOnly = true;
            this.tbxErrorImageDirectoryPath.Size = new System.Drawing.Size(509, 19);
            this.tbxErrorImageDirectoryPath.TabIndex = 71;
            // 
            // btnOpenErrorImageDirectory
            // 
            this.btnOpenErrorImageDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenErrorImageDirectory.BackColor = System.Drawing.SystemColors.Control;
            this.btnOpenErrorImageDirectory.Location = new System.Drawing.Point(527, 371);
            this.btnOpenErrorImageDirectory.Name = "btnOpenErrorImageDirectory";
            this.btnOpenErrorImageDirectory.Size = new System.Drawing.Size(45, 23);
            this.btnOpenErrorImageDirectory.TabIndex = 72;
            this.btnOpenErrorImageDirectory.Text = "開く";
            this.btnOpenErrorImageDirectory.UseVisualStyleBackColor = false;
            this.btnOpenErrorImageDirectory.Click += new System.EventHandler(this.btnOpenErrorImageDirectory_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(12, 31);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.lblState);
            this.splitContainer1.Panel1.Controls.Add(this.pbxSheetDirection);
            this.splitContainer1.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.splitContainer1.Size = new System.Drawing.Size(560, 314);
            this.splitContainer1.SplitterDistance = 160;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 73;
            // 
            // splitContainer2
            // 
            this.splitContainer2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.pnlReading);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.Panel2);
            this.splitContainer2.Size = new System.Drawing.Size(560, 153);
            this.splitContainer2.SplitterDistance = 308;
            this.splitContainer2.SplitterWidth = 1;
            this.splitContainer2.TabIndex = 0;
            // 
            // ucReadResultPanel1
            // 
            this.ucReadResultPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ucReadResultPanel1.BackColor = System.Drawing.Color.White;
            this.ucReadResultPanel1.Location = new System.Drawing.Point(12, 31);
            this.ucReadResultPanel1.Name = "ucReadResultPanel1";
            this.ucReadResultPanel1.Size = new System.Drawing.Size(560, 314);
            this.ucReadResultPanel1.TabIndex = 69;
            this.ucReadResultPanel1.Visible = false;
            // 
            // FormReading
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(584, 442);
            this.ControlBox = false;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btnOpenErrorImageDirectory);
            this.Controls.Add(this.tbxErrorImageDirectoryPath);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.txtTitle);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnStartStop);
            this.Controls.Add(this.ucReadResultPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 480);
            this.Name = "FormReading";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "シート読み取り";
            this.Load += new System.EventHandler(this.FormReading_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormReading_FormClosing);
            this.Panel2.ResumeLayout(false);
            this.Panel2.PerformLayout();
            this.pnlReading.ResumeLayout(false);
            this.pnlReading.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxSheetDirection)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblScan;
        private System.Windows.Forms.Label lblScanCount;
        private System.Windows.Forms.Label lblErrorCount;
        private System.Windows.Forms.Label lblNormalCount;
        private System.Windows.Forms.Label lblNormal;
        private System.Windows.Forms.PictureBox pbxSheetDirection;
        private System.Windows.Forms.Button btnStartStop;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Label lblState;
        private System.Windows.Forms.Label lblGroup;
        private System.Windows.Forms.Label lblGroupName;
        private System.Windows.Forms.Label lblAll;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.Label lblScanCountAll;
        private System.Windows.Forms.Label lblNormalCountAll;
        private System.Windows.Forms.Label lblNormalAll;
        private System.Windows.Forms.Label lblErrorCountAll;
        private System.Windows.Forms.Label lblErrorAll;
        private System.Windows.Forms.Label lblScanAll;
        private UcReadResultPanel ucReadResultPanel1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tbxErrorImageDirectoryPath;
        private System.Windows.Forms.Button btnOpenErrorImageDirectory;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.Label lblError;
        private System.Windows.Forms.Panel Panel2;
        private System.Windows.Forms.Panel pnlReading;
        private System.Windows.Forms.Label Label7;
        private System.Windows.Forms.Label Label6;
        private System.Windows.Forms.Label Label5;
        private System.Windows.Forms.Label Label4;
        private System.Windows.Forms.Label Label3;
        private System.Windows.Forms.Label Label2;
        private System.Windows.Forms.Label Label1;
    }
}
