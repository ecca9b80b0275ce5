namespace DigiRakuUI
{
    partial class FormCommentHistory
    {
        /// <summary>
        /// 必要なデザイナー変数
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.DataGridView dgCommentHistory;
        private System.Windows.Forms.Button btnCommentDel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.DataGridViewTextBoxColumn updateDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn directionVal;
        private System.Windows.Forms.DataGridViewImageColumn direction;
        private System.Windows.Forms.DataGridViewTextBoxColumn size;
        private System.Windows.Forms.DataGridViewTextBoxColumn text;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 画面部品の初期化
        /// </summary>
        private void InitializeComponent()
        {
            this.dgCommentHistory = new System.Windows.Forms.DataGridView();
            this.updateDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.directionVal = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.direction = new System.Windows.Forms.DataGridViewImageColumn();
            this.size = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.text = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnCommentDel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgCommentHistory)).BeginInit();
            this.SuspendLayout();
            // 
            // dgCommentHistory
            // 
            this.dgCommentHistory.AllowUserToAddRows = false;
            this.dgCommentHistory.AllowUserToDeleteRows = false;
            this.dgCommentHistory.AllowUserToResizeRows = false;
            this.dgCommentHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgCommentHistory.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgCommentHistory.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgCommentHistory.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.updateDate,
            this.directionVal,
            this.direction,
            this.size,
            this.text});
            this.dgCommentHistory.Location = new System.Drawing.Point(21, 65);
            this.dgCommentHistory.MinimumSize = new System.Drawing.Size(294, 228);
            this.dgCommentHistory.MultiSelect = false;
            this.dgCommentHistory.Name = "dgCommentHistory";
            this.dgCommentHistory.ReadOnly = true;
            this.dgCommentHistory.RowHeadersVisible = false;
            this.dgCommentHistory.RowTemplate.Height = 21;
            this.dgCommentHistory.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgCommentHistory.Size = new System.Drawing.Size(294, 228);
            this.dgCommentHistory.TabIndex = 0;
            // 
            // updateDate
            // 
            this.updateDate.HeaderText = "更新日時";
            this.updateDate.Name = "updateDate";
            this.updateDate.ReadOnly = true;
            this.updateDate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.updateDate.Visible = false;
            // 
            // directionVal
            // 
            this.directionVal.HeaderText = "方向(値)";
            this.directionVal.Name = "directionVal";
            this.directionVal.ReadOnly = true;
            this.directionVal.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.directionVal.Visible = false;
            // 
            // direction
            // 
            this.direction.HeaderText = "方向";
            this.direction.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Zoom;
            this.direction.Name = "direction";
            this.direction.ReadOnly = true;
            this.direction.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.direction.Width = 35;
            // 
            // size
            // 
            this.size.HeaderText = "サイズ";
            this.size.Name = "size";
            this.size.ReadOnly = true;
            this.size.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.size.Width = 40;
            // 
            // text
            // 
            this.text.HeaderText = "テキスト";
            this.text.Name = "text";
            this.text.ReadOnly = true;
            this.text.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.text.Width = 47;
            // 
            // btnCommentDel
            // 
            this.btnCommentDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCommentDel.Location = new System.Drawing.Point(175, 18);
            this.btnCommentDel.MaximumSize = new System.Drawing.Size(140, 31);
            this.btnCommentDel.MinimumSize = new System.Drawing.Size(140, 31);
            this.btnCommentDel.Name = "btnCommentDel";
            this.btnCommentDel.Size = new System.Drawing.Size(140, 31);
            this.btnCommentDel.TabIndex = 1;
            this.btnCommentDel.Text = "選択コメント削除";
            this.btnCommentDel.UseVisualStyleBackColor = true;
            this.btnCommentDel.Click += new System.EventHandler(this.btnCommentDel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(21, 307);
            this.btnOK.MaximumSize = new System.Drawing.Size(110, 33);
            this.btnOK.MinimumSize = new System.Drawing.Size(110, 33);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(110, 33);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(209, 307);
            this.btnCancel.MaximumSize = new System.Drawing.Size(106, 33);
            this.btnCancel.MinimumSize = new System.Drawing.Size(106, 33);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(106, 33);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FormCommentHistory
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(340, 364);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCommentDel);
            this.Controls.Add(this.dgCommentHistory);
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(356, 403);
            this.Name = "FormCommentHistory";
            this.ShowIcon = false;
            this.Text = "コメント履歴";
            this.Load += new System.EventHandler(this.FormCommentHistory_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgCommentHistory)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
