namespace CommonSettingUI
{
    partial class FormSetColumnValueDictionary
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
            this.label1 = new System.Windows.Forms.Label();
            this.txtPatternName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.nudBeforeValueLength = new System.Windows.Forms.NumericUpDown();
            this.dgvDictionaryItems = new System.Windows.Forms.DataGridView();
            this.dgvcBeforeValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcAfterValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudBeforeValueLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDictionaryItems)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "パターン名";
            // 
            // txtPatternName
            // 
            this.txtPatternName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPatternName.Location = new System.Drawing.Point(110, 12);
            this.txtPatternName.MaxLength = 50;
            this.txtPatternName.Name = "txtPatternName";
            this.txtPatternName.Size = new System.Drawing.Size(262, 19);
            this.txtPatternName.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(92, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "変換前の文字数";
            // 
            // nudBeforeValueLength
            // 
            this.nudBeforeValueLength.Location = new System.Drawing.Point(110, 40);
            this.nudBeforeValueLength.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.nudBeforeValueLength.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudBeforeValueLength.Name = "nudBeforeValueLength";
            this.nudBeforeValueLength.Size = new System.Drawing.Size(47, 19);
            this.nudBeforeValueLength.TabIndex = 3;
            this.nudBeforeValueLength.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // dgvDictionaryItems
            // 
            this.dgvDictionaryItems.AllowUserToResizeRows = false;
            this.dgvDictionaryItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvDictionaryItems.AutoGenerateColumns = false;
            this.dgvDictionaryItems.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvDictionaryItems.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDictionaryItems.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvcBeforeValue,
            this.dgvcAfterValue});
            this.dgvDictionaryItems.Location = new System.Drawing.Point(14, 68);
            this.dgvDictionaryItems.Name = "dgvDictionaryItems";
            this.dgvDictionaryItems.RowTemplate.Height = 21;
            this.dgvDictionaryItems.Size = new System.Drawing.Size(358, 220);
            this.dgvDictionaryItems.TabIndex = 4;
            // 
            // dgvcBeforeValue
            // 
            this.dgvcBeforeValue.DataPropertyName = "beforeValue";
            this.dgvcBeforeValue.HeaderText = "変換前";
            this.dgvcBeforeValue.Name = "dgvcBeforeValue";
            // 
            // dgvcAfterValue
            // 
            this.dgvcAfterValue.DataPropertyName = "afterValue";
            this.dgvcAfterValue.HeaderText = "変換後";
            this.dgvcAfterValue.Name = "dgvcAfterValue";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(216, 298);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(297, 298);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FormSetColumnValueDictionary
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 333);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.dgvDictionaryItems);
            this.Controls.Add(this.nudBeforeValueLength);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtPatternName);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSetColumnValueDictionary";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "変換パターン";
            ((System.ComponentModel.ISupportInitialize)(this.nudBeforeValueLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDictionaryItems)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtPatternName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown nudBeforeValueLength;
        private System.Windows.Forms.DataGridView dgvDictionaryItems;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcBeforeValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcAfterValue;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
