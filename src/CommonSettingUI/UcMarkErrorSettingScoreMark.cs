/*
 * A WinForms user control that edits blank-mark error settings for score-mark columns, either in
 * one batch or column by column. SetValueEntityToControl reads the columns returned for the
 * scoreMark and answer group types, builds a per-column table kept in answerErrorSettingTable, and
 * sets the radio buttons from the existing settings. SetValueControlToEntity writes the choices
 * back, using either the shared batch choice or the table rows, which the details dialog may have
 * replaced. It then sets a format error on each column. The radio buttons only switch which
 * controls are enabled, through SetReadingModeEnable.
 */
using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CommonSettingUI
{
	/// <summary>
	/// 空欄エラー設定(設問単位)
	/// </summary>
	public class UcMarkErrorSettingScoreMark : UserControl, ISetScannedDataEntity
	{
		/// <summary>
		/// Per-column settings with the columns ColumnName, NoMarkError, MaxValue, MinCount and
		/// MaxCount. It stays null until SetValueEntityToControl finds at least one column, and
		/// while it is null the details button and the per-column write-back do nothing.
		/// </summary>
		private DataTable answerErrorSettingTable;

		public UcMarkErrorSettingScoreMark()
		{
			InitializeComponent();
			// テーブル初期化
			this.answerErrorSettingTable = null;
		}

		/// <summary>
		/// 各種マークエラー設定 読み込み時処理
		/// </summary>
		private void UcMarkErrorSettingAnswer_Load(object sender, EventArgs e)
		{
			// With the designer defaults (radioButton1 checked), this leaves the batch group
			// enabled and the details button disabled.
			SetReadingModeEnable();
		}

		private void SetReadingModeEnable()
		{
			// Per-column mode (radioButton2) locks the batch choice and opens the details button;
			// batch mode does the reverse.
			if (radioButton2.Checked == true)
			{
				groupBox1.Enabled = false;
				btnDetails.Enabled = true;
			}
			else
			{
				groupBox1.Enabled = true;
				btnDetails.Enabled = false;
			}
		}

		public bool GetUseNoMarkError()
		{
			return rbtnUseNoMarkErrorCheck.Checked;
		}

		public void SetUseNoMarkError(bool noMarkErrorIsCheck)
		{
			// Both buttons are set so that the pair always matches the argument.
			this.rbtnUseNoMarkErrorCheck.Checked = noMarkErrorIsCheck;
			this.rbtnNotUseNoMarkErrorCheck.Checked = !noMarkErrorIsCheck;
		}

		/// <summary>
		/// Definition.ScannedDataEntityから各種マークエラー設定のユーザーコントロールへマッピングを行います.
		/// </summary>
		/// <param name="scannedDataEntity"></param>
		/// <param name="markErrorSettingEntity"></param>
		public void SetValueEntityToControl(ScannedDataEntity scannedDataEntity, MarkErrorSettingEntity markErrorSettingEntity, SheetInfoEntity sheetInfoEntity)
		{
			// マークエラー設定定義情報
			MarkErrorDifinitionEntity markErrorDifinitionEntity = markErrorSettingEntity.markErrorDifinitionEntity;

			var scoreMarkColumnNames = scannedDataEntity.GetColumnNamesByMarkGroupType(MarkGroupType.scoreMark, MarkGroupType.answer);
			// With no matching columns nothing is changed: the table and the radio states stay as
			// they were.
			if (scoreMarkColumnNames.Count() > 0)
			{
				//セットされた設定と、設定可能な項目が異なっていいる場合があるので、定義情報から、セット可能な設定情報に絞り込む
				Dictionary<string, IEnumerable<MarkErrorSetting>> enabledSettingsDic = new Dictionary<string, IEnumerable<MarkErrorSetting>>();
				foreach (string columnName in scoreMarkColumnNames)
				{

					var devinedSettingList = markErrorSettingEntity.GetMarkErrorSettings(columnName);
					// Dictionary.Add throws if a column name appears twice in the list.
					enabledSettingsDic.Add(columnName, devinedSettingList);
				}
				//空欄チェックエラー番号
				var noMarkErrorNumbers = markErrorDifinitionEntity.GetMarkErrorNumbers(ErrorJudgeType.noMarkError);
				//全対象項目から空欄設定 抜き出す
				var noMarkErrorSetting = enabledSettingsDic.Values.SelectMany(val1 => val1.Where(val2 => noMarkErrorNumbers.Contains(val2.MarkErrorNumber)));
				//エラー設定情報から必要列情報取得
				DataTable dt = new DataTable();
				dt.Columns.Add("ColumnName", typeof(string));
				dt.Columns.Add("NoMarkError", typeof(bool));
				dt.Columns.Add("MaxValue", typeof(int));
				dt.Columns.Add("MinCount", typeof(int));
				dt.Columns.Add("MaxCount", typeof(int));

				foreach (var columnName in scoreMarkColumnNames)
				{

					var dr = dt.NewRow();
					dt.Rows.Add(dr);
					dr.SetField<string>("ColumnName", columnName);
					//空欄チェック
					var noMarkItem = noMarkErrorSetting.FirstOrDefault(val => val.TargetColumNames.Contains(columnName));
					if (noMarkItem != null)
					{
						dr.SetField<bool>("NoMarkError", true);
					}
					else
					{
						dr.SetField<bool>("NoMarkError", false);
					}
					//何位読み取り (固定値)
					dr.SetField<int>("MaxValue", 99);
					//読み取り桁数 (固定)
					dr.SetField<int>("MinCount", 1);
					dr.SetField<int>("MaxCount", 1);
				}
				//エラー設定値をフィールド変数へセット
				this.answerErrorSettingTable = dt;

				// The batch radio state comes from the first column alone: "use" is checked if any
				// of its settings has a number whose judge type is noMarkError.
				var firstColumn = scoreMarkColumnNames.First();
				var useErrorSettingInfo = markErrorSettingEntity.GetMarkErrorSettings(firstColumn);
				//空欄チェック
				bool hasUseErrorSetting = useErrorSettingInfo.Any(setting =>
(markErrorDifinitionEntity.GetErrorJudgeType(setting.MarkErrorNumber) == ErrorJudgeType.noMarkError)
);
				if (hasUseErrorSetting == true)
				{
					rbtnUseNoMarkErrorCheck.Checked = true;
				}
				else
				{
					rbtnNotUseNoMarkErrorCheck.Checked = true;
				}

				// Any row that differs from row 0 selects per-column mode. For example, three
				// columns with NoMarkError true, false, true select radioButton2, while all true
				// or all false select radioButton1.
				if (dt.AsEnumerable().Any(r =>
							((Boolean)r["NoMarkError"] != (Boolean)dt.Rows[0]["NoMarkError"]) ||
							((int)r["MinCount"] != (int)dt.Rows[0]["MinCount"]) ||
							((int)r["MaxCount"] != (int)dt.Rows[0]["MaxCount"])))
				{
					radioButton2.Checked = true;
				}
				else
				{
					radioButton1.Checked = true;
				}
			}
		}

		/// <summary>
		/// 各種マークエラー設定のユーザーコントロールからDefinition.ScannedDataEntityへマッピングを行います.
		/// </summary>
		/// <param name="scannedDataEntity">パラメータ</param>
		public void SetValueControlToEntity(ref ScannedDataEntity scannedDataEntity, MarkErrorSettingEntity markErrorSettingEntity)
		{
			IEnumerable<string> scoreMarkColumnName = scannedDataEntity.GetColumnNamesByMarkGroupType(MarkGroupType.scoreMark, MarkGroupType.answer);

			// In batch mode only "use" writes anything; "not use" adds no setting here. Per-column
			// mode writes only the rows set to true.
			if (radioButton1.Checked)
			{
				// 一括設定
				if (rbtnUseNoMarkErrorCheck.Checked == true)
				{
					foreach (var columnName in scoreMarkColumnName)
					{
						markErrorSettingEntity.SetNoMarkError(columnName, true, "採点欄空欄マークエラー");
					}
				}
			}
			else if (this.answerErrorSettingTable != null)
			{
				// 個別設定
				foreach (DataRow dr in this.answerErrorSettingTable.Rows)
				{
					string targetColumnName = dr.Field<string>("ColumnName");
					//空欄チェック有り
					bool checkNoMark = dr.Field<bool>("NoMarkError");
					if (checkNoMark)
					{
						markErrorSettingEntity.SetNoMarkError(targetColumnName, checkNoMark, "採点欄空欄マークエラー");
					}
				}
			}

			// This step runs in both modes. Each column takes the groupID of its first group row,
			// looks up that mark category, and passes its markFormat on.
			foreach (var columnName in scoreMarkColumnName)
			{
				DataRow groupRow = scannedDataEntity.GetGroups(columnName).FirstOrDefault();
				if (groupRow != null)
				{
					DataRow group = scannedDataEntity.GetMarkCategory(Convert.ToInt32(groupRow.Field<object>("groupID"))).FirstOrDefault();
					if (group != null)
					{
						markErrorSettingEntity.SetFormatError(columnName, group.Field<string>("markFormat"), "採点欄マークエラー");
					}
				}

			}
		}

		/// <summary>
		/// 空欄エラー設定(設問単位)ウィンドウ表示
		/// </summary>
		private void btnDetails_Click(object sender, EventArgs e)
		{
			// 前提:対象の列はScannedDataにまとめて設定される
			if (this.answerErrorSettingTable != null)
			{
				// The dialog edits the current table. On a true result its dTable replaces the
				// field; otherwise the previous table is kept.
				WindowAnswerErrorSetting dlg = new WindowAnswerErrorSetting(GetParentIcon(this), this.answerErrorSettingTable, true, false);
				if (dlg.ShowDialog() == true)
				{
					this.answerErrorSettingTable = dlg.dTable;
				}
			}
		}

		//親のIconを取得する
		private Icon GetParentIcon(Control control)
		{
			// Recurses up the Parent chain and returns the Icon of the first Form it reaches.
			if (control is Form)
				return (control as Form).Icon;
			return GetParentIcon(control.Parent);
		}

		/// <summary>
		/// Both radioButton1 and radioButton2 use this handler, so either toggle refreshes the
		/// enabled states.
		/// </summary>
		private void radioButton_CheckedChanged(object sender, EventArgs e)
		{
			SetReadingModeEnable();
		}

		/// <summary>
		/// すべてのアンマネージ リソースを解放します。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です</param>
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
		/// デザイナー サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディターで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rbtnNotUseNoMarkErrorCheck = new System.Windows.Forms.RadioButton();
			this.rbtnUseNoMarkErrorCheck = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.btnDetails = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.rbtnNotUseNoMarkErrorCheck);
			this.groupBox1.Controls.Add(this.rbtnUseNoMarkErrorCheck);
			this.groupBox1.Location = new System.Drawing.Point(11, 30);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(388, 102);
			this.groupBox1.TabIndex = 13;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "空欄エラー";
			// 
			// rbtnNotUseNoMarkErrorCheck
			// 
			this.rbtnNotUseNoMarkErrorCheck.AutoSize = true;
			this.rbtnNotUseNoMarkErrorCheck.Location = new System.Drawing.Point(19, 64);
			this.rbtnNotUseNoMarkErrorCheck.Name = "rbtnNotUseNoMarkErrorCheck";
			this.rbtnNotUseNoMarkErrorCheck.Size = new System.Drawing.Size(120, 16);
			this.rbtnNotUseNoMarkErrorCheck.TabIndex = 1;
			this.rbtnNotUseNoMarkErrorCheck.Text = "空欄をエラーとしない";
			this.rbtnNotUseNoMarkErrorCheck.UseVisualStyleBackColor = true;
			// 
			// rbtnUseNoMarkErrorCheck
			// 
			this.rbtnUseNoMarkErrorCheck.AutoSize = true;
			this.rbtnUseNoMarkErrorCheck.Checked = true;
			this.rbtnUseNoMarkErrorCheck.Location = new System.Drawing.Point(19, 30);
			this.rbtnUseNoMarkErrorCheck.Name = "rbtnUseNoMarkErrorCheck";
			this.rbtnUseNoMarkErrorCheck.Size = new System.Drawing.Size(110, 16);
			this.rbtnUseNoMarkErrorCheck.TabIndex = 0;
			this.rbtnUseNoMarkErrorCheck.TabStop = true;
			this.rbtnUseNoMarkErrorCheck.Text = "空欄をエラーとする";
			this.rbtnUseNoMarkErrorCheck.UseVisualStyleBackColor = true;
			// 
			// radioButton2
			// 
			this.radioButton2.AutoSize = true;
			this.radioButton2.Location = new System.Drawing.Point(3, 148);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(111, 16);
			this.radioButton2.TabIndex = 17;
			this.radioButton2.TabStop = true;
			this.radioButton2.Text = "設問毎に設定する";
			this.radioButton2.UseVisualStyleBackColor = true;
			this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// radioButton1
			// 
			this.radioButton1.AutoSize = true;
			this.radioButton1.Checked = true;
			this.radioButton1.Location = new System.Drawing.Point(3, 8);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(100, 16);
			this.radioButton1.TabIndex = 16;
			this.radioButton1.TabStop = true;
			this.radioButton1.Text = "一括で設定する";
			this.radioButton1.UseVisualStyleBackColor = true;
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// btnDetails
			// 
			this.btnDetails.Location = new System.Drawing.Point(11, 170);
			this.btnDetails.Name = "btnDetails";
			this.btnDetails.Size = new System.Drawing.Size(103, 30);
			this.btnDetails.TabIndex = 15;
			this.btnDetails.Text = "エラー条件設定";
			this.btnDetails.UseVisualStyleBackColor = true;
			this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
			// 
			// UcMarkErrorSettingScoreMark
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.radioButton2);
			this.Controls.Add(this.radioButton1);
			this.Controls.Add(this.btnDetails);
			this.Name = "UcMarkErrorSettingScoreMark";
			this.Size = new System.Drawing.Size(402, 375);
			this.Load += new System.EventHandler(this.UcMarkErrorSettingAnswer_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

		#endregion

        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox1;
        private RadioButton rbtnNotUseNoMarkErrorCheck;
        private RadioButton rbtnUseNoMarkErrorCheck;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private Button btnDetails; 
    }
}
