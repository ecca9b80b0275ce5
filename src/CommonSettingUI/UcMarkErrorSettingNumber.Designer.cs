namespace CommonSettingUI
{
    partial class UcMarkErrorSettingNumber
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
        /// デザイナー サポートに必要なメソッドです。
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbtnUseDigitErrorCheck = new System.Windows.Forms.RadioButton();
            this.dgvDigit = new System.Windows.Forms.DataGridView();
            this.dgvcColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcMinDigit = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dgvcMaxDigit = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dgvcGroupID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rbtnNotUseDigitErrorCheck = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbtnNotUseDuplicationErrorCheck = new System.Windows.Forms.RadioButton();
            this.rbtnUseDuplicationErrorCheck = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDigit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Location = new System.Drawing.Point(7, 6);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.groupBox1.Size = new System.Drawing.Size(966, 278);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "桁数";
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.rbtnUseDigitErrorCheck);
            this.panel1.Controls.Add(this.dgvDigit);
            this.panel1.Controls.Add(this.rbtnNotUseDigitErrorCheck);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.numericUpDown1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(7, 30);
            this.panel1.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(952, 242);
            this.panel1.TabIndex = 5;
            // 
            // rbtnUseDigitErrorCheck
            // 
            this.rbtnUseDigitErrorCheck.AutoSize = true;
            this.rbtnUseDigitErrorCheck.Checked = true;
            this.rbtnUseDigitErrorCheck.Location = new System.Drawing.Point(28, 42);
            this.rbtnUseDigitErrorCheck.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.rbtnUseDigitErrorCheck.Name = "rbtnUseDigitErrorCheck";
            this.rbtnUseDigitErrorCheck.Size = new System.Drawing.Size(248, 28);
            this.rbtnUseDigitErrorCheck.TabIndex = 0;
            this.rbtnUseDigitErrorCheck.TabStop = true;
            this.rbtnUseDigitErrorCheck.Text = "桁数エラーを検出する";
            this.rbtnUseDigitErrorCheck.UseVisualStyleBackColor = true;
            // 
            // dgvDigit
            // 
            this.dgvDigit.AllowUserToAddRows = false;
            this.dgvDigit.AllowUserToDeleteRows = false;
            this.dgvDigit.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvDigit.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            this.dgvDigit.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDigit.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvcColumnName,
            this.dgvcMinDigit,
            this.dgvcMaxDigit,
            this.dgvcGroupID});
            this.dgvDigit.Location = new System.Drawing.Point(416, 8);
            this.dgvDigit.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.dgvDigit.Name = "dgvDigit";
            this.dgvDigit.RowHeadersVisible = false;
            this.dgvDigit.RowTemplate.Height = 21;
            this.dgvDigit.Size = new System.Drawing.Size(531, 206);
            this.dgvDigit.TabIndex = 4;
            this.dgvDigit.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvDigit_CellEnter);
            this.dgvDigit.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvDigit_DataError);
            // 
            // dgvcColumnName
            // 
            this.dgvcColumnName.HeaderText = "列名";
            this.dgvcColumnName.Name = "dgvcColumnName";
            this.dgvcColumnName.ReadOnly = true;
            // 
            // dgvcMinDigit
            // 
            this.dgvcMinDigit.HeaderText = "下限桁数";
            this.dgvcMinDigit.Name = "dgvcMinDigit";
            // 
            // dgvcMaxDigit
            // 
            this.dgvcMaxDigit.HeaderText = "上限桁数";
            this.dgvcMaxDigit.Name = "dgvcMaxDigit";
            // 
            // dgvcGroupID
            // 
            this.dgvcGroupID.HeaderText = "GroupID";
            this.dgvcGroupID.Name = "dgvcGroupID";
            this.dgvcGroupID.Visible = false;
            // 
            // rbtnNotUseDigitErrorCheck
            // 
            this.rbtnNotUseDigitErrorCheck.AutoSize = true;
            this.rbtnNotUseDigitErrorCheck.Location = new System.Drawing.Point(28, 110);
            this.rbtnNotUseDigitErrorCheck.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.rbtnNotUseDigitErrorCheck.Name = "rbtnNotUseDigitErrorCheck";
            this.rbtnNotUseDigitErrorCheck.Size = new System.Drawing.Size(268, 28);
            this.rbtnNotUseDigitErrorCheck.TabIndex = 1;
            this.rbtnNotUseDigitErrorCheck.Text = "桁数エラーを検出しない";
            this.rbtnNotUseDigitErrorCheck.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(24, 182);
            this.label1.Margin = new System.Windows.Forms.Padding(7, 0, 7, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 24);
            this.label1.TabIndex = 3;
            this.label1.Text = "桁数";
            this.label1.Visible = false;
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(100, 178);
            this.numericUpDown1.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.numericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(126, 31);
            this.numericUpDown1.TabIndex = 2;
            this.numericUpDown1.Value = new decimal(new int[] {
            11,
            0,
            0,
            0});
            this.numericUpDown1.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.rbtnNotUseDuplicationErrorCheck);
            this.groupBox2.Controls.Add(this.rbtnUseDuplicationErrorCheck);
            this.groupBox2.Location = new System.Drawing.Point(7, 296);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.groupBox2.Size = new System.Drawing.Size(966, 204);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "重複";
            // 
            // rbtnNotUseDuplicationErrorCheck
            // 
            this.rbtnNotUseDuplicationErrorCheck.AutoSize = true;
            this.rbtnNotUseDuplicationErrorCheck.Location = new System.Drawing.Point(35, 128);
            this.rbtnNotUseDuplicationErrorCheck.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.rbtnNotUseDuplicationErrorCheck.Name = "rbtnNotUseDuplicationErrorCheck";
            this.rbtnNotUseDuplicationErrorCheck.Size = new System.Drawing.Size(147, 28);
            this.rbtnNotUseDuplicationErrorCheck.TabIndex = 1;
            this.rbtnNotUseDuplicationErrorCheck.Text = "検出しない";
            this.rbtnNotUseDuplicationErrorCheck.UseVisualStyleBackColor = true;
            // 
            // rbtnUseDuplicationErrorCheck
            // 
            this.rbtnUseDuplicationErrorCheck.AutoSize = true;
            this.rbtnUseDuplicationErrorCheck.Checked = true;
            this.rbtnUseDuplicationErrorCheck.Location = new System.Drawing.Point(35, 60);
            this.rbtnUseDuplicationErrorCheck.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.rbtnUseDuplicationErrorCheck.Name = "rbtnUseDuplicationErrorCheck";
            this.rbtnUseDuplicationErrorCheck.Size = new System.Drawing.Size(127, 28);
            this.rbtnUseDuplicationErrorCheck.TabIndex = 0;
            this.rbtnUseDuplicationErrorCheck.TabStop = true;
            this.rbtnUseDuplicationErrorCheck.Text = "検出する";
            this.rbtnUseDuplicationErrorCheck.UseVisualStyleBackColor = true;
            // 
            // UcMarkErrorSettingNumber
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.Name = "UcMarkErrorSettingNumber";
            this.Size = new System.Drawing.Size(979, 508);
            this.groupBox1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDigit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.RadioButton rbtnNotUseDigitErrorCheck;
        private System.Windows.Forms.RadioButton rbtnUseDigitErrorCheck;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rbtnNotUseDuplicationErrorCheck;
        private System.Windows.Forms.RadioButton rbtnUseDuplicationErrorCheck;
        private System.Windows.Forms.DataGridView dgvDigit;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcColumnName;
        private System.Windows.Forms.DataGridViewComboBoxColumn dgvcMinDigit;
        private System.Windows.Forms.DataGridViewComboBoxColumn dgvcMaxDigit;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcGroupID;
        private System.Windows.Forms.Panel panel1;
    }
}
