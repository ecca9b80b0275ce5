namespace CommonSettingUI
{
    partial class FormSetColumnValueConvert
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
            this.dgvConvertSetting = new System.Windows.Forms.DataGridView();
            this.dgvcColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcStartIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcEndIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcDictionaryName1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvDictionary = new System.Windows.Forms.DataGridView();
            this.dgvcDictionaryName2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcLength = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcDictionaryItems = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnCreateDictionary = new System.Windows.Forms.Button();
            this.btnAddSetting = new System.Windows.Forms.Button();
            this.nudStartIndex = new System.Windows.Forms.NumericUpDown();
            this.btnEditDictionary = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnRetrun = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnDeleteDictionary = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnDeleteSetting = new System.Windows.Forms.Button();
            this.ddlColumnName = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgvConvertSetting)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDictionary)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartIndex)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvConvertSetting
            // 
            this.dgvConvertSetting.AllowUserToAddRows = false;
            this.dgvConvertSetting.AllowUserToResizeRows = false;
            this.dgvConvertSetting.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvConvertSetting.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvConvertSetting.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvConvertSetting.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvcColumnName,
            this.dgvcStartIndex,
            this.dgvcEndIndex,
            this.dgvcDictionaryName1});
            this.dgvConvertSetting.Location = new System.Drawing.Point(6, 18);
            this.dgvConvertSetting.Name = "dgvConvertSetting";
            this.dgvConvertSetting.ReadOnly = true;
            this.dgvConvertSetting.RowHeadersVisible = false;
            this.dgvConvertSetting.RowTemplate.Height = 21;
            this.dgvConvertSetting.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvConvertSetting.Size = new System.Drawing.Size(596, 129);
            this.dgvConvertSetting.TabIndex = 0;
            // 
            // dgvcColumnName
            // 
            this.dgvcColumnName.DataPropertyName = "columnName";
            this.dgvcColumnName.HeaderText = "列名";
            this.dgvcColumnName.Name = "dgvcColumnName";
            this.dgvcColumnName.ReadOnly = true;
            // 
            // dgvcStartIndex
            // 
            this.dgvcStartIndex.DataPropertyName = "start";
            this.dgvcStartIndex.HeaderText = "開始";
            this.dgvcStartIndex.Name = "dgvcStartIndex";
            this.dgvcStartIndex.ReadOnly = true;
            // 
            // dgvcEndIndex
            // 
            this.dgvcEndIndex.DataPropertyName = "end";
            this.dgvcEndIndex.HeaderText = "終了";
            this.dgvcEndIndex.Name = "dgvcEndIndex";
            this.dgvcEndIndex.ReadOnly = true;
            // 
            // dgvcDictionaryName1
            // 
            this.dgvcDictionaryName1.DataPropertyName = "dictionaryName";
            this.dgvcDictionaryName1.HeaderText = "パターン名";
            this.dgvcDictionaryName1.Name = "dgvcDictionaryName1";
            this.dgvcDictionaryName1.ReadOnly = true;
            // 
            // dgvDictionary
            // 
            this.dgvDictionary.AllowUserToAddRows = false;
            this.dgvDictionary.AllowUserToResizeRows = false;
            this.dgvDictionary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvDictionary.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvDictionary.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDictionary.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvcDictionaryName2,
            this.dgvcLength,
            this.dgvcDictionaryItems});
            this.dgvDictionary.Location = new System.Drawing.Point(6, 47);
            this.dgvDictionary.MultiSelect = false;
            this.dgvDictionary.Name = "dgvDictionary";
            this.dgvDictionary.ReadOnly = true;
            this.dgvDictionary.RowHeadersVisible = false;
            this.dgvDictionary.RowTemplate.Height = 21;
            this.dgvDictionary.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvDictionary.Size = new System.Drawing.Size(596, 100);
            this.dgvDictionary.TabIndex = 1;
            // 
            // dgvcDictionaryName2
            // 
            this.dgvcDictionaryName2.DataPropertyName = "dictionaryName";
            this.dgvcDictionaryName2.HeaderText = "パターン名";
            this.dgvcDictionaryName2.Name = "dgvcDictionaryName2";
            this.dgvcDictionaryName2.ReadOnly = true;
            // 
            // dgvcLength
            // 
            this.dgvcLength.DataPropertyName = "beforeValueLength";
            this.dgvcLength.HeaderText = "桁数";
            this.dgvcLength.Name = "dgvcLength";
            this.dgvcLength.ReadOnly = true;
            // 
            // dgvcDictionaryItems
            // 
            this.dgvcDictionaryItems.DataPropertyName = "contents";
            this.dgvcDictionaryItems.HeaderText = "内容";
            this.dgvcDictionaryItems.Name = "dgvcDictionaryItems";
            this.dgvcDictionaryItems.ReadOnly = true;
            // 
            // btnCreateDictionary
            // 
            this.btnCreateDictionary.BackColor = System.Drawing.SystemColors.Control;
            this.btnCreateDictionary.Location = new System.Drawing.Point(6, 18);
            this.btnCreateDictionary.Name = "btnCreateDictionary";
            this.btnCreateDictionary.Size = new System.Drawing.Size(75, 23);
            this.btnCreateDictionary.TabIndex = 2;
            this.btnCreateDictionary.Text = "パターン作成";
            this.btnCreateDictionary.UseVisualStyleBackColor = false;
            this.btnCreateDictionary.Click += new System.EventHandler(this.btnCreateDictionary_Click);
            // 
            // btnAddSetting
            // 
            this.btnAddSetting.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnAddSetting.BackColor = System.Drawing.SystemColors.Control;
            this.btnAddSetting.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnAddSetting.Location = new System.Drawing.Point(344, 201);
            this.btnAddSetting.Name = "btnAddSetting";
            this.btnAddSetting.Size = new System.Drawing.Size(75, 23);
            this.btnAddSetting.TabIndex = 4;
            this.btnAddSetting.Text = "↓ 追加 ↓";
            this.btnAddSetting.UseVisualStyleBackColor = false;
            this.btnAddSetting.Click += new System.EventHandler(this.btnAddSetting_Click);
            // 
            // nudStartIndex
            // 
            this.nudStartIndex.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.nudStartIndex.Location = new System.Drawing.Point(279, 204);
            this.nudStartIndex.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.nudStartIndex.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudStartIndex.Name = "nudStartIndex";
            this.nudStartIndex.Size = new System.Drawing.Size(42, 19);
            this.nudStartIndex.TabIndex = 5;
            this.nudStartIndex.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudStartIndex.ValueChanged += new System.EventHandler(this.nudStartIndex_ValueChanged);
            // 
            // btnEditDictionary
            // 
            this.btnEditDictionary.BackColor = System.Drawing.SystemColors.Control;
            this.btnEditDictionary.Location = new System.Drawing.Point(6, 153);
            this.btnEditDictionary.Name = "btnEditDictionary";
            this.btnEditDictionary.Size = new System.Drawing.Size(75, 23);
            this.btnEditDictionary.TabIndex = 8;
            this.btnEditDictionary.Text = "編集";
            this.btnEditDictionary.UseVisualStyleBackColor = false;
            this.btnEditDictionary.Click += new System.EventHandler(this.btnEditDictionary_Click);
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(232, 205);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 30;
            this.label2.Text = "開始桁";
            // 
            // btnRetrun
            // 
            this.btnRetrun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRetrun.BackColor = System.Drawing.SystemColors.Control;
            this.btnRetrun.Location = new System.Drawing.Point(545, 418);
            this.btnRetrun.Name = "btnRetrun";
            this.btnRetrun.Size = new System.Drawing.Size(75, 23);
            this.btnRetrun.TabIndex = 32;
            this.btnRetrun.Text = "キャンセル";
            this.btnRetrun.UseVisualStyleBackColor = false;
            this.btnRetrun.Click += new System.EventHandler(this.btnRetrun_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.BackColor = System.Drawing.SystemColors.Control;
            this.btnSave.Location = new System.Drawing.Point(464, 418);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 31;
            this.btnSave.Text = "OK";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.btnDeleteDictionary);
            this.groupBox1.Controls.Add(this.button3);
            this.groupBox1.Controls.Add(this.btnEditDictionary);
            this.groupBox1.Controls.Add(this.btnCreateDictionary);
            this.groupBox1.Controls.Add(this.dgvDictionary);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(608, 182);
            this.groupBox1.TabIndex = 33;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "変換パターン一覧";
            // 
            // btnDeleteDictionary
            // 
            this.btnDeleteDictionary.BackColor = System.Drawing.SystemColors.Control;
            this.btnDeleteDictionary.Location = new System.Drawing.Point(87, 153);
            this.btnDeleteDictionary.Name = "btnDeleteDictionary";
            this.btnDeleteDictionary.Size = new System.Drawing.Size(75, 23);
            this.btnDeleteDictionary.TabIndex = 11;
            this.btnDeleteDictionary.Text = "削除";
            this.btnDeleteDictionary.UseVisualStyleBackColor = false;
            this.btnDeleteDictionary.Click += new System.EventHandler(this.btnDeleteDictionary_Click);
            // 
            // button3
            // 
            this.button3.BackColor = System.Drawing.SystemColors.Control;
            this.button3.Location = new System.Drawing.Point(527, 18);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 10;
            this.button3.Text = "インポート";
            this.button3.UseVisualStyleBackColor = false;
            this.button3.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.btnDeleteSetting);
            this.groupBox2.Controls.Add(this.dgvConvertSetting);
            this.groupBox2.Location = new System.Drawing.Point(12, 229);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(608, 182);
            this.groupBox2.TabIndex = 34;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "使用するパターン";
            this.groupBox2.SizeChanged += new System.EventHandler(this.groupBox2_SizeChanged);
            // 
            // btnDeleteSetting
            // 
            this.btnDeleteSetting.BackColor = System.Drawing.SystemColors.Control;
            this.btnDeleteSetting.Location = new System.Drawing.Point(6, 153);
            this.btnDeleteSetting.Name = "btnDeleteSetting";
            this.btnDeleteSetting.Size = new System.Drawing.Size(75, 23);
            this.btnDeleteSetting.TabIndex = 9;
            this.btnDeleteSetting.Text = "削除";
            this.btnDeleteSetting.UseVisualStyleBackColor = false;
            this.btnDeleteSetting.Click += new System.EventHandler(this.btnDeleteSetting_Click);
            // 
            // ddlColumnName
            // 
            this.ddlColumnName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlColumnName.FormattingEnabled = true;
            this.ddlColumnName.Location = new System.Drawing.Point(99, 202);
            this.ddlColumnName.Name = "ddlColumnName";
            this.ddlColumnName.Size = new System.Drawing.Size(121, 20);
            this.ddlColumnName.TabIndex = 37;
            this.ddlColumnName.SelectedIndexChanged += new System.EventHandler(this.ddlColumnName_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(52, 206);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 38;
            this.label1.Text = "対象欄";
            // 
            // FormSetColumnValueConvert
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(632, 453);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ddlColumnName);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnRetrun);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.nudStartIndex);
            this.Controls.Add(this.btnAddSetting);
            this.Name = "FormSetColumnValueConvert";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "入力時文字列変換";
            this.Load += new System.EventHandler(this.FormSetColumnValueConvert_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvConvertSetting)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDictionary)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartIndex)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView dgvConvertSetting;
        private System.Windows.Forms.DataGridView dgvDictionary;
        private System.Windows.Forms.Button btnCreateDictionary;
        private System.Windows.Forms.Button btnAddSetting;
        private System.Windows.Forms.NumericUpDown nudStartIndex;
        private System.Windows.Forms.Button btnEditDictionary;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcDictionaryName2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcLength;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcDictionaryItems;
        private System.Windows.Forms.Button btnRetrun;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnDeleteDictionary;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button btnDeleteSetting;
        private System.Windows.Forms.ComboBox ddlColumnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcColumnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcStartIndex;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcEndIndex;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcDictionaryName1;
        private System.Windows.Forms.Label label1;
    }
}
