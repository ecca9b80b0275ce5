namespace CommonReaderUI
{
    partial class UcReadResultPanel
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblGroupName = new System.Windows.Forms.Label();
            this.tvReadResult = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // lblGroupName
            // 
            this.lblGroupName.AutoSize = true;
            this.lblGroupName.Font = new System.Drawing.Font("MS UI Gothic", 14.25F);
            this.lblGroupName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.lblGroupName.Location = new System.Drawing.Point(3, 6);
            this.lblGroupName.Name = "lblGroupName";
            this.lblGroupName.Size = new System.Drawing.Size(180, 19);
            this.lblGroupName.TabIndex = 0;
            this.lblGroupName.Text = "読み取り結果";
            // 
            // tvReadResult
            // 
            this.tvReadResult.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvReadResult.Font = new System.Drawing.Font("MS UI Gothic", 12F);
            this.tvReadResult.Location = new System.Drawing.Point(3, 34);
            this.tvReadResult.Name = "tvReadResult";
            this.tvReadResult.Size = new System.Drawing.Size(554, 277);
            this.tvReadResult.TabIndex = 1;
            // 
            // UcReadResultPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tvReadResult);
            this.Controls.Add(this.lblGroupName);
            this.Name = "UcReadResultPanel";
            this.Size = new System.Drawing.Size(560, 314);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblGroupName;
        private System.Windows.Forms.TreeView tvReadResult;
    }
}
