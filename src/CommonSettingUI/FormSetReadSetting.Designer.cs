namespace CommonSettingUI
{
    partial class FormSetReadSetting
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.grpReadMethod = new System.Windows.Forms.GroupBox();
            this.rbtnTwainScanner = new System.Windows.Forms.RadioButton();
            this.rbtnJpegFile = new System.Windows.Forms.RadioButton();
            this.rbtnScanSnap = new System.Windows.Forms.RadioButton();
            this.grpScanSnap = new System.Windows.Forms.GroupBox();
            this.rbtnAutoScan = new System.Windows.Forms.RadioButton();
            this.rbtnScanSettingOnly = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.txtWatchDirectoryPath = new System.Windows.Forms.TextBox();
            this.btnWatchDirectory = new System.Windows.Forms.Button();
            this.grpReadError = new System.Windows.Forms.GroupBox();
            this.rbtnErrorStop = new System.Windows.Forms.RadioButton();
            this.rbtnErrorSkip = new System.Windows.Forms.RadioButton();
            this.chkMultiImage = new System.Windows.Forms.CheckBox();
            this.chkRotatesImage = new System.Windows.Forms.CheckBox();
            this.chkUsesImageAligner = new System.Windows.Forms.CheckBox();
            this.chkReadPdfFile = new System.Windows.Forms.CheckBox();
            this.chkReadZipFile = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.trbSensitivity = new System.Windows.Forms.TrackBar();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpReadMethod.SuspendLayout();
            this.grpScanSnap.SuspendLayout();
            this.grpReadError.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trbSensitivity)).BeginInit();
            this.SuspendLayout();
            // 
            // grpReadMethod
            // 
            this.grpReadMethod.Controls.Add(this.rbtnScanSnap);
            this.grpReadMethod.Controls.Add(this.rbtnJpegFile);
            this.grpReadMethod.Controls.Add(this.rbtnTwainScanner);
            this.grpReadMethod.Location = new System.Drawing.Point(12, 12);
            this.grpReadMethod.Name = "grpReadMethod";
            this.grpReadMethod.Size = new System.Drawing.Size(400, 92);
            this.grpReadMethod.TabIndex = 0;
            this.grpReadMethod.TabStop = false;
            this.grpReadMethod.Text = "画像の読み込み方法";
            // 
            // rbtnTwainScanner
            // 
            this.rbtnTwainScanner.AutoSize = true;
            this.rbtnTwainScanner.Checked = true;
            this.rbtnTwainScanner.Location = new System.Drawing.Point(16, 20);
            this.rbtnTwainScanner.Name = "rbtnTwainScanner";
            this.rbtnTwainScanner.Size = new System.Drawing.Size(150, 16);
            this.rbtnTwainScanner.TabIndex = 0;
            this.rbtnTwainScanner.TabStop = true;
            this.rbtnTwainScanner.Text = "TWAINスキャナで読み取る";
            this.rbtnTwainScanner.UseVisualStyleBackColor = true;
            this.rbtnTwainScanner.CheckedChanged += new System.EventHandler(this.rbtnReadMethod_CheckedChanged);
            // 
            // rbtnJpegFile
            // 
            this.rbtnJpegFile.AutoSize = true;
            this.rbtnJpegFile.Location = new System.Drawing.Point(16, 43);
            this.rbtnJpegFile.Name = "rbtnJpegFile";
            this.rbtnJpegFile.Size = new System.Drawing.Size(138, 16);
            this.rbtnJpegFile.TabIndex = 1;
            this.rbtnJpegFile.Text = "画像ファイルを読み取る";
            this.rbtnJpegFile.UseVisualStyleBackColor = true;
            this.rbtnJpegFile.CheckedChanged += new System.EventHandler(this.rbtnReadMethod_CheckedChanged);
            // 
            // rbtnScanSnap
            // 
            this.rbtnScanSnap.AutoSize = true;
            this.rbtnScanSnap.Location = new System.Drawing.Point(16, 66);
            this.rbtnScanSnap.Name = "rbtnScanSnap";
            this.rbtnScanSnap.Size = new System.Drawing.Size(118, 16);
            this.rbtnScanSnap.TabIndex = 2;
            this.rbtnScanSnap.Text = "ScanSnapと連携する";
            this.rbtnScanSnap.UseVisualStyleBackColor = true;
            this.rbtnScanSnap.CheckedChanged += new System.EventHandler(this.rbtnReadMethod_CheckedChanged);
            // 
            // grpScanSnap
            // 
            this.grpScanSnap.Controls.Add(this.rbtnScanSettingOnly);
            this.grpScanSnap.Controls.Add(this.rbtnAutoScan);
            this.grpScanSnap.Location = new System.Drawing.Point(12, 110);
            this.grpScanSnap.Name = "grpScanSnap";
            this.grpScanSnap.Size = new System.Drawing.Size(400, 46);
            this.grpScanSnap.TabIndex = 1;
            this.grpScanSnap.TabStop = false;
            this.grpScanSnap.Text = "ScanSnap連携";
            // 
            // rbtnAutoScan
            // 
            this.rbtnAutoScan.AutoSize = true;
            this.rbtnAutoScan.Checked = true;
            this.rbtnAutoScan.Location = new System.Drawing.Point(16, 20);
            this.rbtnAutoScan.Name = "rbtnAutoScan";
            this.rbtnAutoScan.Size = new System.Drawing.Size(87, 16);
            this.rbtnAutoScan.TabIndex = 0;
            this.rbtnAutoScan.TabStop = true;
            this.rbtnAutoScan.Text = "自動スキャン";
            this.rbtnAutoScan.UseVisualStyleBackColor = true;
            // 
            // rbtnScanSettingOnly
            // 
            this.rbtnScanSettingOnly.AutoSize = true;
            this.rbtnScanSettingOnly.Location = new System.Drawing.Point(130, 20);
            this.rbtnScanSettingOnly.Name = "rbtnScanSettingOnly";
            this.rbtnScanSettingOnly.Size = new System.Drawing.Size(113, 16);
            this.rbtnScanSettingOnly.TabIndex = 1;
            this.rbtnScanSettingOnly.Text = "スキャン設定のみ";
            this.rbtnScanSettingOnly.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 162);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(137, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "監視フォルダ（画像の保存先）";
            // 
            // txtWatchDirectoryPath
            // 
            this.txtWatchDirectoryPath.Location = new System.Drawing.Point(28, 180);
            this.txtWatchDirectoryPath.Name = "txtWatchDirectoryPath";
            this.txtWatchDirectoryPath.Size = new System.Drawing.Size(290, 19);
            this.txtWatchDirectoryPath.TabIndex = 3;
            // 
            // btnWatchDirectory
            // 
            this.btnWatchDirectory.Location = new System.Drawing.Point(324, 178);
            this.btnWatchDirectory.Name = "btnWatchDirectory";
            this.btnWatchDirectory.Size = new System.Drawing.Size(75, 23);
            this.btnWatchDirectory.TabIndex = 4;
            this.btnWatchDirectory.Text = "参照...";
            this.btnWatchDirectory.UseVisualStyleBackColor = true;
            this.btnWatchDirectory.Click += new System.EventHandler(this.btnWatchDirectory_Click);
            // 
            // grpReadError
            // 
            this.grpReadError.Controls.Add(this.rbtnErrorSkip);
            this.grpReadError.Controls.Add(this.rbtnErrorStop);
            this.grpReadError.Location = new System.Drawing.Point(12, 214);
            this.grpReadError.Name = "grpReadError";
            this.grpReadError.Size = new System.Drawing.Size(400, 70);
            this.grpReadError.TabIndex = 5;
            this.grpReadError.TabStop = false;
            this.grpReadError.Text = "読み取りエラーのとき";
            // 
            // rbtnErrorStop
            // 
            this.rbtnErrorStop.AutoSize = true;
            this.rbtnErrorStop.Checked = true;
            this.rbtnErrorStop.Location = new System.Drawing.Point(16, 20);
            this.rbtnErrorStop.Name = "rbtnErrorStop";
            this.rbtnErrorStop.Size = new System.Drawing.Size(140, 16);
            this.rbtnErrorStop.TabIndex = 0;
            this.rbtnErrorStop.TabStop = true;
            this.rbtnErrorStop.Text = "読み取りを一時停止する";
            this.rbtnErrorStop.UseVisualStyleBackColor = true;
            // 
            // rbtnErrorSkip
            // 
            this.rbtnErrorSkip.AutoSize = true;
            this.rbtnErrorSkip.Location = new System.Drawing.Point(16, 43);
            this.rbtnErrorSkip.Name = "rbtnErrorSkip";
            this.rbtnErrorSkip.Size = new System.Drawing.Size(224, 16);
            this.rbtnErrorSkip.TabIndex = 1;
            this.rbtnErrorSkip.Text = "エラーの画像を飛ばして読み取りを続ける";
            this.rbtnErrorSkip.UseVisualStyleBackColor = true;
            // 
            // chkMultiImage
            // 
            this.chkMultiImage.AutoSize = true;
            this.chkMultiImage.Location = new System.Drawing.Point(24, 294);
            this.chkMultiImage.Name = "chkMultiImage";
            this.chkMultiImage.Size = new System.Drawing.Size(132, 16);
            this.chkMultiImage.TabIndex = 6;
            this.chkMultiImage.Text = "複数の画像を表示する";
            this.chkMultiImage.UseVisualStyleBackColor = true;
            // 
            // chkRotatesImage
            // 
            this.chkRotatesImage.AutoSize = true;
            this.chkRotatesImage.Location = new System.Drawing.Point(24, 316);
            this.chkRotatesImage.Name = "chkRotatesImage";
            this.chkRotatesImage.Size = new System.Drawing.Size(132, 16);
            this.chkRotatesImage.TabIndex = 7;
            this.chkRotatesImage.Text = "画像の向きを補正する";
            this.chkRotatesImage.UseVisualStyleBackColor = true;
            // 
            // chkUsesImageAligner
            // 
            this.chkUsesImageAligner.AutoSize = true;
            this.chkUsesImageAligner.Location = new System.Drawing.Point(24, 338);
            this.chkUsesImageAligner.Name = "chkUsesImageAligner";
            this.chkUsesImageAligner.Size = new System.Drawing.Size(132, 16);
            this.chkUsesImageAligner.TabIndex = 8;
            this.chkUsesImageAligner.Text = "画像の位置を補正する";
            this.chkUsesImageAligner.UseVisualStyleBackColor = true;
            // 
            // chkReadPdfFile
            // 
            this.chkReadPdfFile.AutoSize = true;
            this.chkReadPdfFile.Location = new System.Drawing.Point(24, 360);
            this.chkReadPdfFile.Name = "chkReadPdfFile";
            this.chkReadPdfFile.Size = new System.Drawing.Size(132, 16);
            this.chkReadPdfFile.TabIndex = 9;
            this.chkReadPdfFile.Text = "PDFファイルを読み取る";
            this.chkReadPdfFile.UseVisualStyleBackColor = true;
            // 
            // chkReadZipFile
            // 
            this.chkReadZipFile.AutoSize = true;
            this.chkReadZipFile.Location = new System.Drawing.Point(24, 382);
            this.chkReadZipFile.Name = "chkReadZipFile";
            this.chkReadZipFile.Size = new System.Drawing.Size(132, 16);
            this.chkReadZipFile.TabIndex = 10;
            this.chkReadZipFile.Text = "ZIPファイルを読み取る";
            this.chkReadZipFile.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 414);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 12);
            this.label2.TabIndex = 11;
            this.label2.Text = "検知感度";
            // 
            // trbSensitivity
            // 
            this.trbSensitivity.Location = new System.Drawing.Point(90, 404);
            this.trbSensitivity.Maximum = 5;
            this.trbSensitivity.Minimum = -5;
            this.trbSensitivity.Name = "trbSensitivity";
            this.trbSensitivity.Size = new System.Drawing.Size(322, 45);
            this.trbSensitivity.TabIndex = 12;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(256, 458);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 13;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(337, 458);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FormSetReadSetting
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(424, 493);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.trbSensitivity);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.chkReadZipFile);
            this.Controls.Add(this.chkReadPdfFile);
            this.Controls.Add(this.chkUsesImageAligner);
            this.Controls.Add(this.chkRotatesImage);
            this.Controls.Add(this.chkMultiImage);
            this.Controls.Add(this.grpReadError);
            this.Controls.Add(this.btnWatchDirectory);
            this.Controls.Add(this.txtWatchDirectoryPath);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.grpScanSnap);
            this.Controls.Add(this.grpReadMethod);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSetReadSetting";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "読み取り設定";
            this.grpReadMethod.ResumeLayout(false);
            this.grpReadMethod.PerformLayout();
            this.grpScanSnap.ResumeLayout(false);
            this.grpScanSnap.PerformLayout();
            this.grpReadError.ResumeLayout(false);
            this.grpReadError.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trbSensitivity)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox grpReadMethod;
        private System.Windows.Forms.RadioButton rbtnTwainScanner;
        private System.Windows.Forms.RadioButton rbtnJpegFile;
        private System.Windows.Forms.RadioButton rbtnScanSnap;
        private System.Windows.Forms.GroupBox grpScanSnap;
        private System.Windows.Forms.RadioButton rbtnAutoScan;
        private System.Windows.Forms.RadioButton rbtnScanSettingOnly;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtWatchDirectoryPath;
        private System.Windows.Forms.Button btnWatchDirectory;
        private System.Windows.Forms.GroupBox grpReadError;
        private System.Windows.Forms.RadioButton rbtnErrorStop;
        private System.Windows.Forms.RadioButton rbtnErrorSkip;
        private System.Windows.Forms.CheckBox chkMultiImage;
        private System.Windows.Forms.CheckBox chkRotatesImage;
        private System.Windows.Forms.CheckBox chkUsesImageAligner;
        private System.Windows.Forms.CheckBox chkReadPdfFile;
        private System.Windows.Forms.CheckBox chkReadZipFile;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TrackBar trbSensitivity;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
