namespace Core
{
    partial class FormCheckNewerVersion
    {
        /// <summary>
        /// 必要なデザイナー变数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を、破棄しない場合は false を指定します。</param>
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
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容をコード エディターで
        /// 変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.cbxDisplayForm = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.rTbxMessage = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // cbxDisplayForm
            // 
            this.cbxDisplayForm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbxDisplayForm.AutoSize = true;
            this.cbxDisplayForm.Checked = true;
            this.cbxDisplayForm.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxDisplayForm.Location = new System.Drawing.Point(13, 256);
            this.cbxDisplayForm.Name = "cbxDisplayForm";
            this.cbxDisplayForm.Size = new System.Drawing.Size(225, 16);
            this.cbxDisplayForm.TabIndex = 5;
            this.cbxDisplayForm.Text = "最新バージョン確認をソフト起動時に行なう";
            this.cbxDisplayForm.UseVisualStyleBackColor = true;
            this.cbxDisplayForm.Visible = false;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BackColor = System.Drawing.SystemColors.Control;
            this.btnOk.Location = new System.Drawing.Point(276, 256);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(100, 33);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = false;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // rTbxMessage
            // 
            this.rTbxMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rTbxMessage.BackColor = System.Drawing.Color.White;
            this.rTbxMessage.Location = new System.Drawing.Point(13, 11);
            this.rTbxMessage.Name = "rTbxMessage";
            this.rTbxMessage.ReadOnly = true;
            this.rTbxMessage.Size = new System.Drawing.Size(363, 234);
            this.rTbxMessage.TabIndex = 3;
            this.rTbxMessage.TabStop = false;
            this.rTbxMessage.Text = "";
            this.rTbxMessage.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.rTbxMessage_LinkClicked);
            // 
            // FormCheckNewerVersion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(389, 299);
            this.Controls.Add(this.cbxDisplayForm);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.rTbxMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(448, 440);
            this.MinimumSize = new System.Drawing.Size(405, 338);
            this.Name = "FormCheckNewerVersion";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "バージョン確認";
            this.Load += new System.EventHandler(this.FormCheckNewerVersion_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        internal System.Windows.Forms.CheckBox cbxDisplayForm;
        internal System.Windows.Forms.Button btnOk;
        internal System.Windows.Forms.RichTextBox rTbxMessage;


    }
}
