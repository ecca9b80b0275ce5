namespace CommonConfirmerUI {
    partial class FormErrorCount {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.DgvErrorPattern = new System.Windows.Forms.DataGridView();
            this.dgvcIsChecked = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dgvcErrorTypeName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvcErrorCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.DgvErrorPattern)).BeginInit();
            this.SuspendLayout();
            // 
            // DgvErrorPattern
            // 
            this.DgvErrorPattern.AllowUserToAddRows = false;
            this.DgvErrorPattern.AllowUserToDeleteRows = false;
            this.DgvErrorPattern.AllowUserToResizeRows = false;
            this.DgvErrorPattern.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.DgvErrorPattern.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DgvErrorPattern.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvcIsChecked,
            this.dgvcErrorTypeName,
            this.dgvcErrorCount});
            this.DgvErrorPattern.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DgvErrorPattern.Location = new System.Drawing.Point(0, 0);
            this.DgvErrorPattern.Name = "DgvErrorPattern";
            this.DgvErrorPattern.RowHeadersVisible = false;
            this.DgvErrorPattern.RowTemplate.Height = 21;
            this.DgvErrorPattern.Size = new System.Drawing.Size(514, 162);
            this.DgvErrorPattern.TabIndex = 13;
            // 
            // dgvcIsChecked
            // 
            this.dgvcIsChecked.DataPropertyName = "IsChecked";
            this.dgvcIsChecked.FillWeight = 32F;
            this.dgvcIsChecked.HeaderText = "";
            this.dgvcIsChecked.Name = "dgvcIsChecked";
            this.dgvcIsChecked.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvcIsChecked.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // dgvcErrorTypeName
            // 
            this.dgvcErrorTypeName.DataPropertyName = "ErrorTypeName";
            this.dgvcErrorTypeName.FillWeight = 402F;
            this.dgvcErrorTypeName.HeaderText = "エラー種類";
            this.dgvcErrorTypeName.Name = "dgvcErrorTypeName";
            this.dgvcErrorTypeName.ReadOnly = true;
            // 
            // dgvcErrorCount
            // 
            this.dgvcErrorCount.DataPropertyName = "ErrorCount";
            this.dgvcErrorCount.FillWeight = 402F;
            this.dgvcErrorCount.HeaderText = "件数";
            this.dgvcErrorCount.Name = "dgvcErrorCount";
            this.dgvcErrorCount.ReadOnly = true;
            // 
            // FormErrorCount
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(514, 162);
            this.Controls.Add(this.DgvErrorPattern);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormErrorCount";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "エラー件数";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormErrorCount_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.DgvErrorPattern)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.DataGridView DgvErrorPattern;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dgvcIsChecked;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcErrorTypeName;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvcErrorCount;
    }
}
