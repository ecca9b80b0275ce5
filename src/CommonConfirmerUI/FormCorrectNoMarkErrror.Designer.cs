namespace CommonConfirmerUI {
    partial class FormCorrectNoMarkErrror {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCorrectNoMarkErrror));
            this.btnNext = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnPrev = new System.Windows.Forms.Button();
            this.tbxRemainderCount = new System.Windows.Forms.TextBox();
            this.lblNoMarkErrorCount = new System.Windows.Forms.Label();
            this.btnCheckedAndClose = new System.Windows.Forms.Button();
            this.ucImagePanel1 = new UcImagePanel();
            this.SuspendLayout();
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.BackColor = System.Drawing.SystemColors.Control;
            this.btnNext.Location = new System.Drawing.Point(402, 526);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 1;
            this.btnNext.Text = "次へ";
            this.btnNext.UseVisualStyleBackColor = false;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnExit
            // 
            this.btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExit.BackColor = System.Drawing.SystemColors.Control;
            this.btnExit.Location = new System.Drawing.Point(697, 526);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(75, 23);
            this.btnExit.TabIndex = 2;
            this.btnExit.Text = "閉じる";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnPrev
            // 
            this.btnPrev.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPrev.BackColor = System.Drawing.SystemColors.Control;
            this.btnPrev.Location = new System.Drawing.Point(307, 526);
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.Size = new System.Drawing.Size(75, 23);
            this.btnPrev.TabIndex = 3;
            this.btnPrev.Text = "前へ";
            this.btnPrev.UseVisualStyleBackColor = false;
            this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
            // 
            // tbxRemainderCount
            // 
            this.tbxRemainderCount.Enabled = false;
            this.tbxRemainderCount.Location = new System.Drawing.Point(115, 7);
            this.tbxRemainderCount.Name = "tbxRemainderCount";
            this.tbxRemainderCount.Size = new System.Drawing.Size(100, 19);
            this.tbxRemainderCount.TabIndex = 11;
            this.tbxRemainderCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblNoMarkErrorCount
            // 
            this.lblNoMarkErrorCount.AutoSize = true;
            this.lblNoMarkErrorCount.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblNoMarkErrorCount.Location = new System.Drawing.Point(12, 9);
            this.lblNoMarkErrorCount.Name = "lblNoMarkErrorCount";
            this.lblNoMarkErrorCount.Size = new System.Drawing.Size(97, 13);
            this.lblNoMarkErrorCount.TabIndex = 10;
            this.lblNoMarkErrorCount.Text = "残り空欄エラー数";
            // 
            // btnCheckedAndClose
            // 
            this.btnCheckedAndClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCheckedAndClose.BackColor = System.Drawing.SystemColors.Control;
            this.btnCheckedAndClose.Location = new System.Drawing.Point(522, 526);
            this.btnCheckedAndClose.Name = "btnCheckedAndClose";
            this.btnCheckedAndClose.Size = new System.Drawing.Size(169, 23);
            this.btnCheckedAndClose.TabIndex = 12;
            this.btnCheckedAndClose.Text = "表示した空欄を確認済みにする";
            this.btnCheckedAndClose.UseVisualStyleBackColor = false;
            this.btnCheckedAndClose.Click += new System.EventHandler(this.btnCheckedAndClose_Click);
            // 
            // ucImagePanel1
            // 
            this.ucImagePanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ucImagePanel1.BackColor = System.Drawing.Color.White;
            this.ucImagePanel1.Location = new System.Drawing.Point(12, 32);
            this.ucImagePanel1.Name = "ucImagePanel1";
            this.ucImagePanel1.Size = new System.Drawing.Size(760, 488);
            this.ucImagePanel1.TabIndex = 0;
            // 
            // FormCorrectNoMarkErrror
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.btnCheckedAndClose);
            this.Controls.Add(this.tbxRemainderCount);
            this.Controls.Add(this.lblNoMarkErrorCount);
            this.Controls.Add(this.btnPrev);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.ucImagePanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(508, 208);
            this.Name = "FormCorrectNoMarkErrror";
            this.Text = "空欄まとめて確認";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormCorrectNoMarkErrror_FormClosed);
            this.Load += new System.EventHandler(this.FormCorrectNoMarkErrror_Load);
            this.SizeChanged += new System.EventHandler(this.FormCorrectNoMarkErrror_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private UcImagePanel ucImagePanel1;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnPrev;
        internal System.Windows.Forms.TextBox tbxRemainderCount;
        internal System.Windows.Forms.Label lblNoMarkErrorCount;
        private System.Windows.Forms.Button btnCheckedAndClose;
    }
}
