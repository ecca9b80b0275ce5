namespace CommonSettingUI
{
    partial class FormCreateNewFolder
    {
        /// <summary>
        /// 必要なデザイナー変数です。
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

        #region Windows フォーム デザイナーで生成されたコード
        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.txtFolderName = new System.Windows.Forms.TextBox();
            this.btnRemoveSelectedSheet = new System.Windows.Forms.Button();
            this.btnToReading = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnRemoveEverySheet = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.btnDeleteUsedSheetLog = new System.Windows.Forms.Button();
            this.chkOnlyMyUsedSheet = new System.Windows.Forms.CheckBox();
            this.lbxExtractionSheets = new System.Windows.Forms.ListBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtExtractionModel = new System.Windows.Forms.TextBox();
            this.lbxSelectedSheets = new System.Windows.Forms.ListBox();
            this.btnAppendSelectedSheet = new System.Windows.Forms.Button();
            this.btnToSetting = new System.Windows.Forms.Button();
            this.cbxSameSheetTypeNextTime = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(12, 9);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(201, 12);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "タイトル（読み取りデータ名）*30文字以下";
            // 
            // txtFolderName
            // 
            this.txtFolderName.Location = new System.Drawing.Point(14, 24);
            this.txtFolderName.Name = "txtFolderName";
            this.txtFolderName.Size = new System.Drawing.Size(606, 19);
            this.txtFolderName.TabIndex = 1;
            // 
            // btnRemoveSelectedSheet
            // 
            this.btnRemoveSelectedSheet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemoveSelectedSheet.BackColor = System.Drawing.SystemColors.Control;
            this.btnRemoveSelectedSheet.Location = new System.Drawing.Point(294, 335);
            this.btnRemoveSelectedSheet.Name = "btnRemoveSelectedSheet";
            this.btnRemoveSelectedSheet.Size = new System.Drawing.Size(150, 23);
            this.btnRemoveSelectedSheet.TabIndex = 3;
            this.btnRemoveSelectedSheet.Text = "選択したシートを削除";
            this.btnRemoveSelectedSheet.UseVisualStyleBackColor = false;
            this.btnRemoveSelectedSheet.Click += new System.EventHandler(this.btnRemoveSelectedSheet_Click);
            // 
            // btnToReading
            // 
            this.btnToReading.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnToReading.BackColor = System.Drawing.SystemColors.Control;
            this.btnToReading.Location = new System.Drawing.Point(243, 418);
            this.btnToReading.Name = "btnToReading";
            this.btnToReading.Size = new System.Drawing.Size(150, 23);
            this.btnToReading.TabIndex = 4;
            this.btnToReading.Text = "読み取り画面へ";
            this.btnToReading.UseVisualStyleBackColor = false;
            this.btnToReading.Click += new System.EventHandler(this.btnCommit_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
            this.btnCancel.Location = new System.Drawing.Point(545, 418);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.btnRemoveEverySheet);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.groupBox6);
            this.groupBox1.Controls.Add(this.btnRemoveSelectedSheet);
            this.groupBox1.Controls.Add(this.lbxSelectedSheets);
            this.groupBox1.Controls.Add(this.btnAppendSelectedSheet);
            this.groupBox1.Location = new System.Drawing.Point(12, 49);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(608, 363);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "使用シート";
            // 
            // btnRemoveEverySheet
            // 
            this.btnRemoveEverySheet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemoveEverySheet.BackColor = System.Drawing.SystemColors.Control;
            this.btnRemoveEverySheet.Location = new System.Drawing.Point(450, 334);
            this.btnRemoveEverySheet.Name = "btnRemoveEverySheet";
            this.btnRemoveEverySheet.Size = new System.Drawing.Size(150, 23);
            this.btnRemoveEverySheet.TabIndex = 4;
            this.btnRemoveEverySheet.Text = "シートをすべて削除";
            this.btnRemoveEverySheet.UseVisualStyleBackColor = false;
            this.btnRemoveEverySheet.Click += new System.EventHandler(this.btnRemoveEverySheet_Click);
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(295, 240);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(17, 12);
            this.label4.TabIndex = 5;
            this.label4.Text = "↓";
            // 
            // groupBox6
            // 
            this.groupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox6.Controls.Add(this.btnDeleteUsedSheetLog);
            this.groupBox6.Controls.Add(this.chkOnlyMyUsedSheet);
            this.groupBox6.Controls.Add(this.lbxExtractionSheets);
            this.groupBox6.Controls.Add(this.label5);
            this.groupBox6.Controls.Add(this.label3);
            this.groupBox6.Controls.Add(this.txtExtractionModel);
            this.groupBox6.Location = new System.Drawing.Point(6, 18);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(594, 211);
            this.groupBox6.TabIndex = 0;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "（絞り込み）";
            // 
            // btnDeleteUsedSheetLog
            // 
            this.btnDeleteUsedSheetLog.Location = new System.Drawing.Point(153, 54);
            this.btnDeleteUsedSheetLog.Name = "btnDeleteUsedSheetLog";
            this.btnDeleteUsedSheetLog.Size = new System.Drawing.Size(66, 23);
            this.btnDeleteUsedSheetLog.TabIndex = 2;
            this.btnDeleteUsedSheetLog.Text = "履歴削除";
            this.btnDeleteUsedSheetLog.UseVisualStyleBackColor = true;
            this.btnDeleteUsedSheetLog.Click += new System.EventHandler(this.btnDeleteUsedSheetLog_Click);
            // 
            // chkOnlyMyUsedSheet
            // 
            this.chkOnlyMyUsedSheet.AutoSize = true;
            this.chkOnlyMyUsedSheet.Location = new System.Drawing.Point(8, 59);
            this.chkOnlyMyUsedSheet.Name = "chkOnlyMyUsedSheet";
            this.chkOnlyMyUsedSheet.Size = new System.Drawing.Size(139, 16);
            this.chkOnlyMyUsedSheet.TabIndex = 1;
            this.chkOnlyMyUsedSheet.Text = "使用したシートのみ表示";
            this.chkOnlyMyUsedSheet.UseVisualStyleBackColor = true;
            this.chkOnlyMyUsedSheet.CheckedChanged += new System.EventHandler(this.chkOnlyMyUsedSheet_CheckedChanged);
            // 
            // lbxExtractionSheets
            // 
            this.lbxExtractionSheets.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbxExtractionSheets.FormattingEnabled = true;
            this.lbxExtractionSheets.ItemHeight = 12;
            this.lbxExtractionSheets.Location = new System.Drawing.Point(6, 81);
            this.lbxExtractionSheets.Name = "lbxExtractionSheets";
            this.lbxExtractionSheets.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbxExtractionSheets.Size = new System.Drawing.Size(582, 124);
            this.lbxExtractionSheets.TabIndex = 3;
            this.lbxExtractionSheets.DoubleClick += new System.EventHandler(this.btnAppendSelectedSheet_Click);
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(289, 54);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(17, 12);
            this.label5.TabIndex = 32;
            this.label5.Text = "↓";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(86, 12);
            this.label3.TabIndex = 31;
            this.label3.Text = "（型番検索）SN-";
            // 
            // txtExtractionModel
            // 
            this.txtExtractionModel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtExtractionModel.Location = new System.Drawing.Point(98, 24);
            this.txtExtractionModel.Name = "txtExtractionModel";
            this.txtExtractionModel.Size = new System.Drawing.Size(490, 19);
            this.txtExtractionModel.TabIndex = 0;
            this.txtExtractionModel.TextChanged += new System.EventHandler(this.txtExtractionModel_TextChanged);
            // 
            // lbxSelectedSheets
            // 
            this.lbxSelectedSheets.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbxSelectedSheets.FormattingEnabled = true;
            this.lbxSelectedSheets.ItemHeight = 12;
            this.lbxSelectedSheets.Location = new System.Drawing.Point(14, 264);
            this.lbxSelectedSheets.Name = "lbxSelectedSheets";
            this.lbxSelectedSheets.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbxSelectedSheets.Size = new System.Drawing.Size(580, 64);
            this.lbxSelectedSheets.TabIndex = 2;
            this.lbxSelectedSheets.DoubleClick += new System.EventHandler(this.btnRemoveSelectedSheet_Click);
            // 
            // btnAppendSelectedSheet
            // 
            this.btnAppendSelectedSheet.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnAppendSelectedSheet.BackColor = System.Drawing.SystemColors.Control;
            this.btnAppendSelectedSheet.Location = new System.Drawing.Point(318, 235);
            this.btnAppendSelectedSheet.Name = "btnAppendSelectedSheet";
            this.btnAppendSelectedSheet.Size = new System.Drawing.Size(150, 23);
            this.btnAppendSelectedSheet.TabIndex = 1;
            this.btnAppendSelectedSheet.Text = "選択したシートを使用";
            this.btnAppendSelectedSheet.UseVisualStyleBackColor = false;
            this.btnAppendSelectedSheet.Click += new System.EventHandler(this.btnAppendSelectedSheet_Click);
            // 
            // btnToSetting
            // 
            this.btnToSetting.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnToSetting.BackColor = System.Drawing.SystemColors.Control;
            this.btnToSetting.Location = new System.Drawing.Point(87, 418);
            this.btnToSetting.Name = "btnToSetting";
            this.btnToSetting.Size = new System.Drawing.Size(150, 23);
            this.btnToSetting.TabIndex = 3;
            this.btnToSetting.Text = "設定画面へ";
            this.btnToSetting.UseVisualStyleBackColor = false;
            this.btnToSetting.Click += new System.EventHandler(this.btnToSetting_Click);
            // 
            // cbxSameSheetTypeNextTime
            // 
            this.cbxSameSheetTypeNextTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxSameSheetTypeNextTime.AutoSize = true;
            this.cbxSameSheetTypeNextTime.Location = new System.Drawing.Point(399, 417);
            this.cbxSameSheetTypeNextTime.Name = "cbxSameSheetTypeNextTime";
            this.cbxSameSheetTypeNextTime.Size = new System.Drawing.Size(134, 28);
            this.cbxSameSheetTypeNextTime.TabIndex = 5;
            this.cbxSameSheetTypeNextTime.Text = "次の新規読み取り時も\r\n同じシートを使用する。";
            this.cbxSameSheetTypeNextTime.UseVisualStyleBackColor = true;
            // 
            // FormCreateNewFolder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(632, 453);
            this.ControlBox = false;
            this.Controls.Add(this.cbxSameSheetTypeNextTime);
            this.Controls.Add(this.btnToSetting);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnToReading);
            this.Controls.Add(this.txtFolderName);
            this.Controls.Add(this.lblTitle);
            this.Name = "FormCreateNewFolder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "新規読み取り";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCreateNewFolder_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormCreateNewFolder_FormClosed);
            this.Load += new System.EventHandler(this.FormCreateNewFolder_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.TextBox txtFolderName;
        private System.Windows.Forms.Button btnRemoveSelectedSheet;
        private System.Windows.Forms.Button btnToReading;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtExtractionModel;
        private System.Windows.Forms.ListBox lbxSelectedSheets;
        private System.Windows.Forms.Button btnAppendSelectedSheet;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListBox lbxExtractionSheets;
        private System.Windows.Forms.Button btnRemoveEverySheet;
        private System.Windows.Forms.Button btnToSetting;
        private System.Windows.Forms.CheckBox chkOnlyMyUsedSheet;
        private System.Windows.Forms.Button btnDeleteUsedSheetLog;
        private System.Windows.Forms.CheckBox cbxSameSheetTypeNextTime;
    }
}
