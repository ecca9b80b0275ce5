namespace CommonSettingUI
{
    partial class FormMarkErrorSetting
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabAnswerPage1 = new System.Windows.Forms.TabPage();
            this.ucMarkErrorSettingAnswer1 = new CommonSettingUI.UcMarkErrorSettingAnswer();
            this.tabScoreMarkPage = new System.Windows.Forms.TabPage();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnDetails = new System.Windows.Forms.Button();
            this.btnRetrun = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.ucMarkErrorSettingScoreMark1 = new CommonSettingUI.UcMarkErrorSettingScoreMark();
            this.tabNumberPage1 = new System.Windows.Forms.TabPage();
            this.ucMarkErrorSettingNumber1 = new CommonSettingUI.UcMarkErrorSettingNumber();
            this.tabControl1.SuspendLayout();
            this.tabAnswerPage1.SuspendLayout();
            this.tabScoreMarkPage.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabNumberPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabNumberPage1);
            this.tabControl1.Controls.Add(this.tabAnswerPage1);
            this.tabControl1.Controls.Add(this.tabScoreMarkPage);
            this.tabControl1.Location = new System.Drawing.Point(12, 3);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(608, 409);
            this.tabControl1.TabIndex = 0;
            // 
            // tabAnswerPage1
            // 
            this.tabAnswerPage1.Controls.Add(this.ucMarkErrorSettingAnswer1);
            this.tabAnswerPage1.Location = new System.Drawing.Point(4, 22);
            this.tabAnswerPage1.Name = "tabAnswerPage1";
            this.tabAnswerPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabAnswerPage1.Size = new System.Drawing.Size(600, 383);
            this.tabAnswerPage1.TabIndex = 2;
            this.tabAnswerPage1.Text = "設問欄";
            this.tabAnswerPage1.UseVisualStyleBackColor = true;
            // 
            // ucMarkErrorSettingAnswer1
            // 
            this.ucMarkErrorSettingAnswer1.BackColor = System.Drawing.Color.White;
            this.ucMarkErrorSettingAnswer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucMarkErrorSettingAnswer1.Location = new System.Drawing.Point(3, 3);
            this.ucMarkErrorSettingAnswer1.Name = "ucMarkErrorSettingAnswer1";
            this.ucMarkErrorSettingAnswer1.Size = new System.Drawing.Size(594, 377);
            this.ucMarkErrorSettingAnswer1.TabIndex = 0;
            // 
            // tabScoreMarkPage
            // 
            this.tabScoreMarkPage.Controls.Add(this.ucMarkErrorSettingScoreMark1);
            this.tabScoreMarkPage.Location = new System.Drawing.Point(4, 22);
            this.tabScoreMarkPage.Name = "tabScoreMarkPage";
            this.tabScoreMarkPage.Padding = new System.Windows.Forms.Padding(3);
            this.tabScoreMarkPage.Size = new System.Drawing.Size(600, 383);
            this.tabScoreMarkPage.TabIndex = 3;
            this.tabScoreMarkPage.Text = "採点マーク欄";
            this.tabScoreMarkPage.UseVisualStyleBackColor = true;
            // 
            // comboBox1
            // 
            this.comboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(7, 25);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(595, 20);
            this.comboBox1.TabIndex = 9;
            this.comboBox1.Text = "<前回の設定>";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(7, 51);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 10;
            this.button1.Text = "設定を呼出";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.button1);
            this.groupBox1.Controls.Add(this.comboBox1);
            this.groupBox1.Location = new System.Drawing.Point(12, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(608, 93);
            this.groupBox1.TabIndex = 12;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "過去の設定";
            this.groupBox1.Visible = false;
            // 
            // btnDetails
            // 
            this.btnDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDetails.BackColor = System.Drawing.SystemColors.Control;
            this.btnDetails.Location = new System.Drawing.Point(12, 418);
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.Size = new System.Drawing.Size(75, 23);
            this.btnDetails.TabIndex = 12;
            this.btnDetails.Text = "詳細設定";
            this.btnDetails.UseVisualStyleBackColor = false;
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // btnRetrun
            // 
            this.btnRetrun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRetrun.BackColor = System.Drawing.SystemColors.Control;
            this.btnRetrun.Location = new System.Drawing.Point(545, 418);
            this.btnRetrun.Name = "btnRetrun";
            this.btnRetrun.Size = new System.Drawing.Size(75, 23);
            this.btnRetrun.TabIndex = 34;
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
            this.btnSave.TabIndex = 33;
            this.btnSave.Text = "OK";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // ucMarkErrorSettingScoreMark1
            // 
            this.ucMarkErrorSettingScoreMark1.BackColor = System.Drawing.Color.White;
            this.ucMarkErrorSettingScoreMark1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucMarkErrorSettingScoreMark1.Location = new System.Drawing.Point(3, 3);
            this.ucMarkErrorSettingScoreMark1.Name = "ucMarkErrorSettingScoreMark1";
            this.ucMarkErrorSettingScoreMark1.Size = new System.Drawing.Size(594, 377);
            this.ucMarkErrorSettingScoreMark1.TabIndex = 0;
            // 
            // tabNumberPage1
            // 
            this.tabNumberPage1.Controls.Add(this.ucMarkErrorSettingNumber1);
            this.tabNumberPage1.Location = new System.Drawing.Point(4, 22);
            this.tabNumberPage1.Name = "tabNumberPage1";
            this.tabNumberPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabNumberPage1.Size = new System.Drawing.Size(600, 383);
            this.tabNumberPage1.TabIndex = 1;
            this.tabNumberPage1.Text = "番号欄";
            this.tabNumberPage1.UseVisualStyleBackColor = true;
            // 
            // ucMarkErrorSettingNumber1
            // 
            this.ucMarkErrorSettingNumber1.BackColor = System.Drawing.Color.White;
            this.ucMarkErrorSettingNumber1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucMarkErrorSettingNumber1.Location = new System.Drawing.Point(3, 3);
            this.ucMarkErrorSettingNumber1.Name = "ucMarkErrorSettingNumber1";
            this.ucMarkErrorSettingNumber1.Size = new System.Drawing.Size(594, 377);
            this.ucMarkErrorSettingNumber1.TabIndex = 0;
            // 
            // FormMarkErrorSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(632, 453);
            this.ControlBox = false;
            this.Controls.Add(this.btnRetrun);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnDetails);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.groupBox1);
            this.Name = "FormMarkErrorSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "エラー条件設定";
            this.tabControl1.ResumeLayout(false);
            this.tabAnswerPage1.ResumeLayout(false);
            this.tabScoreMarkPage.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.tabNumberPage1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabNumberPage1;
        private System.Windows.Forms.TabPage tabAnswerPage1;
        private UcMarkErrorSettingNumber ucMarkErrorSettingNumber1;
        private UcMarkErrorSettingAnswer ucMarkErrorSettingAnswer1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnDetails;
        private System.Windows.Forms.Button btnRetrun;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TabPage tabScoreMarkPage;
        private UcMarkErrorSettingScoreMark ucMarkErrorSettingScoreMark1;
    }
}
