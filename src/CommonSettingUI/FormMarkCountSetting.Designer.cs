namespace CommonSettingUI
{
    partial class FormMarkCountSetting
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
            this.nudMarkCountMin = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.nudMarkCountMax = new System.Windows.Forms.NumericUpDown();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudMarkCountMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMarkCountMax)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "マーク数";
            // 
            // nudMarkCountMin
            // 
            this.nudMarkCountMin.Location = new System.Drawing.Point(76, 18);
            this.nudMarkCountMin.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudMarkCountMin.Name = "nudMarkCountMin";
            this.nudMarkCountMin.Size = new System.Drawing.Size(47, 19);
            this.nudMarkCountMin.TabIndex = 1;
            this.nudMarkCountMin.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudMarkCountMin.ValueChanged += new System.EventHandler(this.nudMarkCountMin_ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(131, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(17, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "～";
            // 
            // nudMarkCountMax
            // 
            this.nudMarkCountMax.Location = new System.Drawing.Point(156, 18);
            this.nudMarkCountMax.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudMarkCountMax.Name = "nudMarkCountMax";
            this.nudMarkCountMax.Size = new System.Drawing.Size(47, 19);
            this.nudMarkCountMax.TabIndex = 3;
            this.nudMarkCountMax.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudMarkCountMax.ValueChanged += new System.EventHandler(this.nudMarkCountMax_ValueChanged);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(66, 56);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(147, 56);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FormMarkCountSetting
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(234, 91);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.nudMarkCountMax);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.nudMarkCountMin);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormMarkCountSetting";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "マーク数の指定";
            ((System.ComponentModel.ISupportInitialize)(this.nudMarkCountMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMarkCountMax)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown nudMarkCountMin;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown nudMarkCountMax;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
