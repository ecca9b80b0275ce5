namespace CommonConfirmerUI
{
    partial class UcNamelist
    {
        /// <summary> 
        /// 必要なデザイナ変数です。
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

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.gbxSearchNameList = new System.Windows.Forms.GroupBox();
            this.cbkAttendanceStutas = new System.Windows.Forms.CheckBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.tbxFilter = new System.Windows.Forms.TextBox();
            this.dgvNameList = new System.Windows.Forms.DataGridView();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.chkAddToNameList = new System.Windows.Forms.CheckBox();
            this.gbxSearchNameList.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvNameList)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxSearchNameList
            // 
            this.gbxSearchNameList.Controls.Add(this.cbkAttendanceStutas);
            this.gbxSearchNameList.Controls.Add(this.lblDescription);
            this.gbxSearchNameList.Controls.Add(this.tbxFilter);
            this.gbxSearchNameList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxSearchNameList.Location = new System.Drawing.Point(3, 150);
            this.gbxSearchNameList.Name = "gbxSearchNameList";
            this.gbxSearchNameList.Size = new System.Drawing.Size(213, 80);
            this.gbxSearchNameList.TabIndex = 1;
            this.gbxSearchNameList.TabStop = false;
            this.gbxSearchNameList.Text = "検索";
            // 
            // cbkAttendanceStutas
            // 
            this.cbkAttendanceStutas.AutoSize = true;
            this.cbkAttendanceStutas.Checked = true;
            this.cbkAttendanceStutas.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbkAttendanceStutas.Location = new System.Drawing.Point(6, 57);
            this.cbkAttendanceStutas.Name = "cbkAttendanceStutas";
            this.cbkAttendanceStutas.Size = new System.Drawing.Size(112, 16);
            this.cbkAttendanceStutas.TabIndex = 2;
            this.cbkAttendanceStutas.Text = "出席者も表示する";
            this.cbkAttendanceStutas.UseVisualStyleBackColor = true;
            this.cbkAttendanceStutas.CheckedChanged += new System.EventHandler(this.cbkAttendanceStutas_CheckedChanged);
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Location = new System.Drawing.Point(4, 15);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(121, 12);
            this.lblDescription.TabIndex = 1;
            this.lblDescription.Text = "氏名を入力してください。";
            // 
            // tbxFilter
            // 
            this.tbxFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxFilter.Location = new System.Drawing.Point(6, 32);
            this.tbxFilter.Name = "tbxFilter";
            this.tbxFilter.Size = new System.Drawing.Size(201, 19);
            this.tbxFilter.TabIndex = 0;
            this.tbxFilter.TextChanged += new System.EventHandler(this.tbxFilter_TextChanged);
            // 
            // dgvNameList
            // 
            this.dgvNameList.AllowUserToAddRows = false;
            this.dgvNameList.AllowUserToDeleteRows = false;
            this.dgvNameList.AllowUserToResizeRows = false;
            this.dgvNameList.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.dgvNameList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvNameList.Location = new System.Drawing.Point(3, 3);
            this.dgvNameList.MultiSelect = false;
            this.dgvNameList.Name = "dgvNameList";
            this.dgvNameList.ReadOnly = true;
            this.dgvNameList.RowHeadersVisible = false;
            this.dgvNameList.RowTemplate.Height = 21;
            this.dgvNameList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvNameList.Size = new System.Drawing.Size(213, 141);
            this.dgvNameList.TabIndex = 2;
            this.dgvNameList.TabStop = false;
            this.dgvNameList.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvNameList_CellDoubleClick);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.dgvNameList, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.gbxSearchNameList, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.chkAddToNameList, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 86F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 29F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(219, 262);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // chkAddToNameList
            // 
            this.chkAddToNameList.AutoSize = true;
            this.chkAddToNameList.Location = new System.Drawing.Point(3, 236);
            this.chkAddToNameList.Name = "chkAddToNameList";
            this.chkAddToNameList.Size = new System.Drawing.Size(169, 16);
            this.chkAddToNameList.TabIndex = 3;
            this.chkAddToNameList.Text = "名簿不一致の場合、追加する";
            this.chkAddToNameList.UseVisualStyleBackColor = true;
            this.chkAddToNameList.CheckedChanged += new System.EventHandler(this.chkAddToNameList_CheckedChanged);
            // 
            // UcNamelist
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "UcNamelist";
            this.Size = new System.Drawing.Size(219, 262);
            this.Load += new System.EventHandler(this.UcNamelist_Load);
            this.gbxSearchNameList.ResumeLayout(false);
            this.gbxSearchNameList.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvNameList)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        internal System.Windows.Forms.GroupBox gbxSearchNameList;
        internal System.Windows.Forms.Label lblDescription;
        internal System.Windows.Forms.TextBox tbxFilter;
        internal System.Windows.Forms.DataGridView dgvNameList;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        protected System.Windows.Forms.CheckBox chkAddToNameList;
        private System.Windows.Forms.CheckBox cbkAttendanceStutas;
    }
}
