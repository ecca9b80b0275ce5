namespace CommonConfirmerUI
{
    partial class FormLightAndShade
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用されているリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLightAndShade));
			this.dataGridViewBefore = new System.Windows.Forms.DataGridView();
			this.dataGridViewAfter = new System.Windows.Forms.DataGridView();
			this.trackBarLightAndShade = new System.Windows.Forms.TrackBar();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label = new System.Windows.Forms.Label();
			this.cmbMarkUnitType = new System.Windows.Forms.ComboBox();
			this.tbcSheet = new System.Windows.Forms.TabControl();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lblProcessing = new System.Windows.Forms.Label();
			this.btnFillImage = new System.Windows.Forms.Button();
			this.btnRealSize = new System.Windows.Forms.Button();
			this.nudImageScale = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.cbxOther = new System.Windows.Forms.CheckBox();
			this.cbxReadSheet = new System.Windows.Forms.CheckBox();
			this.btnReSet = new System.Windows.Forms.Button();
			this.tbxThresholdValue = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewBefore)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewAfter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarLightAndShade)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudImageScale)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGridViewBefore
			// 
			this.dataGridViewBefore.AllowUserToAddRows = false;
			this.dataGridViewBefore.AllowUserToDeleteRows = false;
			this.dataGridViewBefore.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridViewBefore.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dataGridViewBefore.Location = new System.Drawing.Point(398, 12);
			this.dataGridViewBefore.Name = "dataGridViewBefore";
			this.dataGridViewBefore.ReadOnly = true;
			this.dataGridViewBefore.RowTemplate.Height = 21;
			this.dataGridViewBefore.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.dataGridViewBefore.Size = new System.Drawing.Size(374, 64);
			this.dataGridViewBefore.TabIndex = 1;
			this.dataGridViewBefore.TabStop = false;
			this.dataGridViewBefore.Scroll += new System.Windows.Forms.ScrollEventHandler(this.dataGridViewBefore_Scroll);
			// 
			// dataGridViewAfter
			// 
			this.dataGridViewAfter.AllowUserToAddRows = false;
			this.dataGridViewAfter.AllowUserToDeleteRows = false;
			this.dataGridViewAfter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridViewAfter.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dataGridViewAfter.Location = new System.Drawing.Point(398, 98);
			this.dataGridViewAfter.Name = "dataGridViewAfter";
			this.dataGridViewAfter.ReadOnly = true;
			this.dataGridViewAfter.RowTemplate.Height = 21;
			this.dataGridViewAfter.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.dataGridViewAfter.Size = new System.Drawing.Size(374, 64);
			this.dataGridViewAfter.TabIndex = 2;
			this.dataGridViewAfter.TabStop = false;
			this.dataGridViewAfter.Scroll += new System.Windows.Forms.ScrollEventHandler(this.dataGridViewAfter_Scroll);
			// 
			// trackBarLightAndShade
			// 
			this.trackBarLightAndShade.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.trackBarLightAndShade.Cursor = System.Windows.Forms.Cursors.Default;
			this.trackBarLightAndShade.LargeChange = 16;
			this.trackBarLightAndShade.Location = new System.Drawing.Point(398, 384);
			this.trackBarLightAndShade.Maximum = 32;
			this.trackBarLightAndShade.Minimum = -32;
			this.trackBarLightAndShade.Name = "trackBarLightAndShade";
			this.trackBarLightAndShade.Size = new System.Drawing.Size(374, 45);
			this.trackBarLightAndShade.SmallChange = 2;
			this.trackBarLightAndShade.TabIndex = 1;
			this.trackBarLightAndShade.TickFrequency = 2;
			this.trackBarLightAndShade.ValueChanged += new System.EventHandler(this.trackBarLightAndShade_ValueChanged);
			this.trackBarLightAndShade.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trackBarLightAndShade_MouseUp);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.BackColor = System.Drawing.SystemColors.Control;
			this.btnOK.Location = new System.Drawing.Point(616, 527);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = false;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancel.Location = new System.Drawing.Point(699, 527);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "キャンセル";
			this.btnCancel.UseVisualStyleBackColor = false;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// label
			// 
			this.label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
			this.label.AutoSize = true;
			this.label.Location = new System.Drawing.Point(576, 81);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(17, 12);
			this.label.TabIndex = 6;
			this.label.Text = "↓";
			// 
			// cmbMarkUnitType
			// 
			this.cmbMarkUnitType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmbMarkUnitType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMarkUnitType.FormattingEnabled = true;
			this.cmbMarkUnitType.Location = new System.Drawing.Point(406, 336);
			this.cmbMarkUnitType.Name = "cmbMarkUnitType";
			this.cmbMarkUnitType.Size = new System.Drawing.Size(121, 20);
			this.cmbMarkUnitType.TabIndex = 2;
			this.cmbMarkUnitType.SelectedIndexChanged += new System.EventHandler(this.cmbMarkUnitType_SelectedIndexChanged);
			// 
			// tbcSheet
			// 
			this.tbcSheet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.tbcSheet.Location = new System.Drawing.Point(12, 46);
			this.tbcSheet.Name = "tbcSheet";
			this.tbcSheet.SelectedIndex = 0;
			this.tbcSheet.Size = new System.Drawing.Size(380, 504);
			this.tbcSheet.TabIndex = 8;
			this.tbcSheet.TabStop = false;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(671, 369);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(92, 12);
			this.label1.TabIndex = 9;
			this.label1.Text = "読み過ぎたとき →";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(404, 369);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(97, 12);
			this.label2.TabIndex = 10;
			this.label2.Text = "← 読めなかったとき";
			// 
			// lblProcessing
			// 
			this.lblProcessing.AutoSize = true;
			this.lblProcessing.Location = new System.Drawing.Point(396, 165);
			this.lblProcessing.Name = "lblProcessing";
			this.lblProcessing.Size = new System.Drawing.Size(82, 12);
			this.lblProcessing.TabIndex = 12;
			this.lblProcessing.Text = "処理しています...";
			this.lblProcessing.Visible = false;
			// 
			// btnFillImage
			// 
			this.btnFillImage.BackColor = System.Drawing.SystemColors.Control;
			this.btnFillImage.Location = new System.Drawing.Point(12, 12);
			this.btnFillImage.Name = "btnFillImage";
			this.btnFillImage.Size = new System.Drawing.Size(75, 23);
			this.btnFillImage.TabIndex = 8;
			this.btnFillImage.Text = "全体表示";
			this.btnFillImage.UseVisualStyleBackColor = false;
			this.btnFillImage.Click += new System.EventHandler(this.btnFillImage_Click);
			// 
			// btnRealSize
			// 
			this.btnRealSize.BackColor = System.Drawing.SystemColors.Control;
			this.btnRealSize.Location = new System.Drawing.Point(93, 12);
			this.btnRealSize.Name = "btnRealSize";
			this.btnRealSize.Size = new System.Drawing.Size(75, 23);
			this.btnRealSize.TabIndex = 9;
			this.btnRealSize.Text = "原寸大";
			this.btnRealSize.UseVisualStyleBackColor = false;
			this.btnRealSize.Click += new System.EventHandler(this.btnRealSize_Click);
			// 
			// nudImageScale
			// 
			this.nudImageScale.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudImageScale.Location = new System.Drawing.Point(177, 15);
			this.nudImageScale.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.nudImageScale.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudImageScale.Name = "nudImageScale";
			this.nudImageScale.Size = new System.Drawing.Size(56, 19);
			this.nudImageScale.TabIndex = 10;
			this.nudImageScale.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.nudImageScale.ValueChanged += new System.EventHandler(this.nudImageScale_ValueChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(239, 17);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(17, 12);
			this.label3.TabIndex = 16;
			this.label3.Text = "％";
			// 
			// cbxOther
			// 
			this.cbxOther.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cbxOther.AutoSize = true;
			this.cbxOther.Location = new System.Drawing.Point(431, 499);
			this.cbxOther.Name = "cbxOther";
			this.cbxOther.Size = new System.Drawing.Size(135, 16);
			this.cbxOther.TabIndex = 4;
			this.cbxOther.Text = "他のシートデータに適用";
			this.cbxOther.UseVisualStyleBackColor = true;
			// 
			// cbxReadSheet
			// 
			this.cbxReadSheet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cbxReadSheet.AutoSize = true;
			this.cbxReadSheet.Location = new System.Drawing.Point(431, 530);
			this.cbxReadSheet.Name = "cbxReadSheet";
			this.cbxReadSheet.Size = new System.Drawing.Size(162, 16);
			this.cbxReadSheet.TabIndex = 5;
			this.cbxReadSheet.Text = "以降のシート読み取りに適用";
			this.cbxReadSheet.UseVisualStyleBackColor = true;
			// 
			// btnReSet
			// 
			this.btnReSet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnReSet.BackColor = System.Drawing.SystemColors.Control;
			this.btnReSet.Location = new System.Drawing.Point(406, 428);
			this.btnReSet.Name = "btnReSet";
			this.btnReSet.Size = new System.Drawing.Size(97, 23);
			this.btnReSet.TabIndex = 3;
			this.btnReSet.Text = "既定値に戻す";
			this.btnReSet.UseVisualStyleBackColor = false;
			this.btnReSet.Click += new System.EventHandler(this.btnReSet_Click);
			// 
			// tbxThresholdValue
			// 
			this.tbxThresholdValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.tbxThresholdValue.Location = new System.Drawing.Point(711, 428);
			this.tbxThresholdValue.Name = "tbxThresholdValue";
			this.tbxThresholdValue.ReadOnly = true;
			this.tbxThresholdValue.Size = new System.Drawing.Size(52, 19);
			this.tbxThresholdValue.TabIndex = 21;
			this.tbxThresholdValue.TabStop = false;
			this.tbxThresholdValue.Text = "0";
			this.tbxThresholdValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// FormLightAndShade
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(784, 562);
			this.Controls.Add(this.tbxThresholdValue);
			this.Controls.Add(this.btnReSet);
			this.Controls.Add(this.cbxReadSheet);
			this.Controls.Add(this.cbxOther);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.nudImageScale);
			this.Controls.Add(this.btnRealSize);
			this.Controls.Add(this.btnFillImage);
			this.Controls.Add(this.lblProcessing);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tbcSheet);
			this.Controls.Add(this.cmbMarkUnitType);
			this.Controls.Add(this.label);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.trackBarLightAndShade);
			this.Controls.Add(this.dataGridViewAfter);
			this.Controls.Add(this.dataGridViewBefore);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(792, 589);
			this.Name = "FormLightAndShade";
			this.Text = "閾値変更";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormLightAndShade_FormClosed);
			this.Load += new System.EventHandler(this.FormLightAndShade_Load);
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewBefore)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewAfter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarLightAndShade)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudImageScale)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView dataGridViewBefore;
        private System.Windows.Forms.DataGridView dataGridViewAfter;
        private System.Windows.Forms.TrackBar trackBarLightAndShade;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.ComboBox cmbMarkUnitType;
        private System.Windows.Forms.TabControl tbcSheet;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblProcessing;
        private System.Windows.Forms.Button btnFillImage;
        private System.Windows.Forms.Button btnRealSize;
        private System.Windows.Forms.NumericUpDown nudImageScale;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.CheckBox cbxOther;
        public System.Windows.Forms.CheckBox cbxReadSheet;
        private System.Windows.Forms.Button btnReSet;
        private System.Windows.Forms.TextBox tbxThresholdValue;
    }
}
