namespace CommonSettingUI
{
    partial class UcMarkErrorSettingAnswer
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

        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbtnNotUseNoMarkErrorCheck = new System.Windows.Forms.RadioButton();
            this.rbtnUseNoMarkErrorCheck = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkMarkCountError = new System.Windows.Forms.CheckBox();
            this.nudMarkCountMax = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.nudMarkCountMin = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.rbtnMultiMark = new System.Windows.Forms.RadioButton();
            this.rbtnSingleMark = new System.Windows.Forms.RadioButton();
            this.btnDetails = new System.Windows.Forms.Button();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMarkCountMax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMarkCountMin)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.rbtnNotUseNoMarkErrorCheck);
            this.groupBox1.Controls.Add(this.rbtnUseNoMarkErrorCheck);
            this.groupBox1.Location = new System.Drawing.Point(11, 30);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(388, 102);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "空欄エラー";
            // 
            // rbtnNotUseNoMarkErrorCheck
            // 
            this.rbtnNotUseNoMarkErrorCheck.AutoSize = true;
            this.rbtnNotUseNoMarkErrorCheck.Location = new System.Drawing.Point(19, 64);
            this.rbtnNotUseNoMarkErrorCheck.Name = "rbtnNotUseNoMarkErrorCheck";
            this.rbtnNotUseNoMarkErrorCheck.Size = new System.Drawing.Size(120, 16);
            this.rbtnNotUseNoMarkErrorCheck.TabIndex = 1;
            this.rbtnNotUseNoMarkErrorCheck.Text = "空欄をエラーとしない";
            this.rbtnNotUseNoMarkErrorCheck.UseVisualStyleBackColor = true;
            // 
            // rbtnUseNoMarkErrorCheck
            // 
            this.rbtnUseNoMarkErrorCheck.AutoSize = true;
            this.rbtnUseNoMarkErrorCheck.Checked = true;
            this.rbtnUseNoMarkErrorCheck.Location = new System.Drawing.Point(19, 30);
            this.rbtnUseNoMarkErrorCheck.Name = "rbtnUseNoMarkErrorCheck";
            this.rbtnUseNoMarkErrorCheck.Size = new System.Drawing.Size(110, 16);
            this.rbtnUseNoMarkErrorCheck.TabIndex = 0;
            this.rbtnUseNoMarkErrorCheck.TabStop = true;
            this.rbtnUseNoMarkErrorCheck.Text = "空欄をエラーとする";
            this.rbtnUseNoMarkErrorCheck.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.chkMarkCountError);
            this.groupBox2.Controls.Add(this.nudMarkCountMax);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.nudMarkCountMin);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.rbtnMultiMark);
            this.groupBox2.Controls.Add(this.rbtnSingleMark);
            this.groupBox2.Location = new System.Drawing.Point(11, 150);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(388, 140);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "読み取りモード選択";
            // 
            // chkMarkCountError
            // 
            this.chkMarkCountError.AutoSize = true;
            this.chkMarkCountError.Location = new System.Drawing.Point(41, 87);
            this.chkMarkCountError.Name = "chkMarkCountError";
            this.chkMarkCountError.Size = new System.Drawing.Size(115, 16);
            this.chkMarkCountError.TabIndex = 8;
            this.chkMarkCountError.Text = "マーク数を指定する";
            this.chkMarkCountError.UseVisualStyleBackColor = true;
            this.chkMarkCountError.CheckedChanged += new System.EventHandler(this.chkMarkCountError_CheckedChanged);
            // 
            // nudMarkCountMax
            // 
            this.nudMarkCountMax.Enabled = false;
            this.nudMarkCountMax.Location = new System.Drawing.Point(165, 110);
            this.nudMarkCountMax.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudMarkCountMax.Name = "nudMarkCountMax";
            this.nudMarkCountMax.Size = new System.Drawing.Size(47, 19);
            this.nudMarkCountMax.TabIndex = 7;
            this.nudMarkCountMax.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.nudMarkCountMax.ValueChanged += new System.EventHandler(this.nudMarkCountMax_ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(142, 112);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(17, 12);
            this.label2.TabIndex = 6;
            this.label2.Text = "～";
            // 
            // nudMarkCountMin
            // 
            this.nudMarkCountMin.Enabled = false;
            this.nudMarkCountMin.Location = new System.Drawing.Point(89, 110);
            this.nudMarkCountMin.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudMarkCountMin.Name = "nudMarkCountMin";
            this.nudMarkCountMin.Size = new System.Drawing.Size(47, 19);
            this.nudMarkCountMin.TabIndex = 4;
            this.nudMarkCountMin.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.nudMarkCountMin.ValueChanged += new System.EventHandler(this.nudMarkCountMin_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(39, 112);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 12);
            this.label1.TabIndex = 3;
            this.label1.Text = "マーク数";
            // 
            // rbtnMultiMark
            // 
            this.rbtnMultiMark.AutoSize = true;
            this.rbtnMultiMark.Location = new System.Drawing.Point(19, 64);
            this.rbtnMultiMark.Name = "rbtnMultiMark";
            this.rbtnMultiMark.Size = new System.Drawing.Size(276, 16);
            this.rbtnMultiMark.TabIndex = 1;
            this.rbtnMultiMark.Text = "複数選択（マークが複数塗られていてもエラーとしない）";
            this.rbtnMultiMark.UseVisualStyleBackColor = true;
            this.rbtnMultiMark.CheckedChanged += new System.EventHandler(this.rbtnMultiMark_CheckedChanged);
            // 
            // rbtnSingleMark
            // 
            this.rbtnSingleMark.AutoSize = true;
            this.rbtnSingleMark.Checked = true;
            this.rbtnSingleMark.Location = new System.Drawing.Point(19, 30);
            this.rbtnSingleMark.Name = "rbtnSingleMark";
            this.rbtnSingleMark.Size = new System.Drawing.Size(281, 16);
            this.rbtnSingleMark.TabIndex = 0;
            this.rbtnSingleMark.TabStop = true;
            this.rbtnSingleMark.Text = "択一選択（マークが複数塗られている場合エラーとする）";
            this.rbtnSingleMark.UseVisualStyleBackColor = true;
            this.rbtnSingleMark.CheckedChanged += new System.EventHandler(this.tbtnSingleMark_CheckedChanged);
            // 
            // btnDetails
            // 
            this.btnDetails.Location = new System.Drawing.Point(11, 327);
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.Size = new System.Drawing.Size(103, 30);
            this.btnDetails.TabIndex = 9;
            this.btnDetails.Text = "エラー条件設定";
            this.btnDetails.UseVisualStyleBackColor = true;
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(3, 8);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(100, 16);
            this.radioButton1.TabIndex = 11;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "一括で設定する";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(3, 305);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(111, 16);
            this.radioButton2.TabIndex = 12;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "設問毎に設定する";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // UcMarkErrorSettingAnswer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.btnDetails);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "UcMarkErrorSettingAnswer";
            this.Size = new System.Drawing.Size(402, 375);
            this.Load += new System.EventHandler(this.UcMarkErrorSettingAnswer_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMarkCountMax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMarkCountMin)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbtnUseNoMarkErrorCheck;
        private System.Windows.Forms.RadioButton rbtnNotUseNoMarkErrorCheck;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rbtnMultiMark;
        private System.Windows.Forms.RadioButton rbtnSingleMark;
        private System.Windows.Forms.NumericUpDown nudMarkCountMin;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown nudMarkCountMax;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkMarkCountError;
        private System.Windows.Forms.Button btnDetails;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
    }
}
