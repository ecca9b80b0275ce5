/*
 * Edits how blank answers and mark counts count as errors for answer and digital-scoring columns,
 * either as one setting for all columns or per question. SetValueEntityToControl loads the stored
 * error settings into a per-column DataTable and into the shared controls, and picks per-question
 * mode when the rows differ. SetValueControlToEntity writes back from the shared controls or from
 * that table. The table is the state the methods share: SetValueEntityToControl builds it, the
 * details dialog replaces it, and saving reads it. SetReadingModeEnable runs after every mode,
 * radio or checkbox change so that only the inputs for the chosen mode stay enabled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CommonSettingUI
{
    public partial class UcMarkErrorSettingAnswer : UserControl, ISetScannedDataEntity
    {
        /// <summary>
        /// Holds one row per answer column (ColumnName, NoMarkError, MaxValue, MinCount, MaxCount);
        /// while it is null, the details button and the per-question save do nothing.
        /// </summary>
        DataTable answerErrorSettingTable;
        public UcMarkErrorSettingAnswer()
        {
            InitializeComponent();

            //エラーが無いように設定初期化
            answerErrorSettingTable = null;
        }

        private void UcMarkErrorSettingAnswer_Load(object sender, EventArgs e)
        {
            // The designer leaves chkMarkCountError enabled even though single selection is
            // checked, so the enabled state is recomputed once the control loads.
            SetReadingModeEnable();
        }

        private void btnMarkCountSetting_Click(object sender, EventArgs e)
        {
            var frm = new FormMarkCountSetting();
            frm.ShowDialog(this);
        }

        private void tbtnSingleMark_CheckedChanged(object sender, EventArgs e)
        {
            SetReadingModeEnable();
        }

        private void rbtnMultiMark_CheckedChanged(object sender, EventArgs e)
        {
            SetReadingModeEnable();
        }

        private void chkMarkCountError_CheckedChanged(object sender, EventArgs e)
        {
            SetReadingModeEnable();
        }

        private void SetReadingModeEnable()
        {
            // In per-question mode the shared groups are locked and only the details dialog edits
            // settings; in shared mode the dialog button is disabled.
            if (radioButton2.Checked)
            {
                groupBox1.Enabled = false;
                groupBox2.Enabled = false;
                btnDetails.Enabled = true;
            }
            else
            {
                groupBox1.Enabled = true;
                groupBox2.Enabled = true;
                // The mark-count checkbox applies only to multiple selection. With multiple
                // selection and the box checked, both spin boxes are enabled; switching back to
                // single selection disables them even though the box keeps its checked state.
                chkMarkCountError.Enabled = rbtnMultiMark.Checked;
                bool enabled = chkMarkCountError.Enabled && chkMarkCountError.Checked;
                nudMarkCountMin.Enabled = enabled;
                nudMarkCountMax.Enabled = enabled;
                btnDetails.Enabled = false;
            }

        }

        /// <summary>
        /// 空欄エラー検出をチェックをしているか取得
        /// </summary>
        /// <returns></returns>
        public bool GetUseNoMarkError()
        {
            // In the designer both blank-error radios share groupBox1, so reading one button is
            // enough to know the choice.
            return rbtnUseNoMarkErrorCheck.Checked;
        }

        /// <summary>
        /// 空欄エラー検出の有無を設定
        /// </summary>
        public void SetUseNoMarkError(bool noMarkErrorIsCheck)
        {
            // Both buttons are set so that passing false also checks the opposite option rather
            // than leaving the group with no choice.
            rbtnUseNoMarkErrorCheck.Checked = noMarkErrorIsCheck;
            rbtnNotUseNoMarkErrorCheck.Checked = !noMarkErrorIsCheck;
        }

        /// <summary>
        /// 複数選択エラー検出をチェックをしているか取得
        /// </summary>
        public bool GetUseMultiMarkError()
        {
            // Single selection is the mode that treats several filled marks as an error, so the
            // single-mark radio is what this returns.
            return rbtnSingleMark.Checked;
        }

        /// <summary>
        /// 合計マークが範囲内であるか取得
        /// </summary>
        public bool GetMarkCountError(out int maxCount, out int minCount)
        {
            maxCount = (int)nudMarkCountMax.Value;
            minCount = (int)nudMarkCountMin.Value;
            // Returns the checkbox state even while the checkbox is disabled, and both counts are
            // read whether or not they apply.
            return chkMarkCountError.Checked;
        }

        /// <summary>
        /// 複数選択エラー検出の有無を設定
        /// </summary>
        public void SetUseMultiMarkError(bool multiMarkErrorIsCheck)
        {
            // Checking one radio in groupBox2 fires its CheckedChanged handler, which refreshes
            // which controls are enabled.
            rbtnSingleMark.Checked = multiMarkErrorIsCheck;
            rbtnMultiMark.Checked = !multiMarkErrorIsCheck;
        }

        /// <summary>
        /// マーク数エラーの有無を設定
        /// </summary>
        public void SetUseMarkCountError(bool markCountErrorIsCheck)
        {
            chkMarkCountError.Checked = markCountErrorIsCheck;
        }

        #region ISetScannedDataEntity

        public void SetValueEntityToControl(Definition.ScannedDataEntity scannedDataEntity, Definition.MarkErrorSettingEntity markErrorSettingEntity, Definition.SheetInfoEntity sheetInfoEntity)
        {
            Definition.MarkErrorDifinitionEntity markErrorDifinitionEntity = markErrorSettingEntity.markErrorDifinitionEntity;
            // Columns of the answer and digital-scoring mark groups are the only ones this control
            // reads or writes.
            var columnNames = scannedDataEntity.GetColumnNamesByMarkGroupType(
              Definition.Enums.MarkGroupType.answer,
              Definition.Enums.MarkGroupType.digitalScoring
              );

            // With no such columns nothing changes, including answerErrorSettingTable, which keeps
            // whatever table it held before.
            if (0 < columnNames.Count())
            {
                //解答判定カラムに紐づくエラー
                var errorDic = new Dictionary<string, IEnumerable<Definition.MarkErrorSetting>>();
                foreach (var colName in columnNames)
                {
                    var errorSettings = markErrorSettingEntity.GetMarkErrorSettings(colName);
                    errorDic.Add(colName, errorSettings);
                }

                //解答カラムのエラー一覧を作成
                var noMarkErrorNumbers = markErrorDifinitionEntity.GetMarkErrorNumbers(Definition.Enums.ErrorJudgeType.noMarkError);
                var markCountErrorNumbers = markErrorDifinitionEntity.GetMarkErrorNumbers(Definition.Enums.ErrorJudgeType.markCountError);
                // These queries are deferred, so the filter runs again for every FirstOrDefault
                // call in the row loop below.
                var allNoMarkErrors = errorDic.Values.SelectMany(val1 => val1.Where(val2 => noMarkErrorNumbers.Contains(val2.MarkErrorNumber)));
                var allMarkCountErrors = errorDic.Values.SelectMany(val1 => val1.Where(val2 => markCountErrorNumbers.Contains(val2.MarkErrorNumber)));

                var dt = new DataTable();
                dt.Columns.Add("ColumnName", typeof(string));
                dt.Columns.Add("NoMarkError", typeof(bool));
                dt.Columns.Add("MaxValue", typeof(int));
                dt.Columns.Add("MinCount", typeof(int));
                dt.Columns.Add("MaxCount", typeof(int));

                foreach (var columnName in columnNames)
                {
                    //行作成
                    var row = dt.NewRow();
                    dt.Rows.Add(row);

                    //列追加
                    row.SetField<string>("ColumnName", columnName);
                    // Every row gets the same MaxValue of 99.
                    row.SetField<int>("MaxValue", 99);

                    //空欄確認
                    var noMarkError = allNoMarkErrors.FirstOrDefault(val => val.TargetColumNames.Contains(columnName));
                    if (noMarkError != null)
                    {
                        row.SetField<bool>("NoMarkError", true);
                    }
                    else
                    {
                        row.SetField<bool>("NoMarkError", false);
                    }

                    //マークカウントを確認
                    var markCountErrorSetting = allMarkCountErrors.FirstOrDefault(val => val.TargetColumNames.Contains(columnName));
                    if (markCountErrorSetting != null)
                    {
                        // A column's count range comes from the first mark-count setting that
                        // targets it; without one the range defaults to 1..1.
                        row.SetField<int>("MinCount", Convert.ToInt32(markCountErrorSetting.GetOptionValue("MinMarkCount")));
                        row.SetField<int>("MaxCount", Convert.ToInt32(markCountErrorSetting.GetOptionValue("MaxMarkCount")));
                    }
                    else
                    {
                        //マークカウントエラーが無いときは1固定
                        row.SetField<int>("MinCount", 1);
                        row.SetField<int>("MaxCount", 1);
                    }
                }
                answerErrorSettingTable = dt;

                //エラー設定を取得
                var firstColumnName = columnNames.First();
                // Which blank-error radio gets checked, and the shared mode options below, come
                // only from the first column's settings.
                var columnErrorSettingList = markErrorSettingEntity.GetMarkErrorSettings(firstColumnName);

                //空欄エラー存在
                bool noMarkErrorExists = columnErrorSettingList.Any(setting => markErrorDifinitionEntity.GetErrorJudgeType(setting.MarkErrorNumber) == Definition.Enums.ErrorJudgeType.noMarkError);
                if (noMarkErrorExists)
                {
                    rbtnUseNoMarkErrorCheck.Checked = true;
                }
                else
                {
                    rbtnNotUseNoMarkErrorCheck.Checked = true;
                }

                //問別設定の必要性を確認
                if (dt.AsEnumerable().Any(r =>
                   (bool)r["NoMarkError"] != (bool)dt.Rows[0]["NoMarkError"] ||
                   (int)r["MinCount"] != (int)dt.Rows[0]["MinCount"] ||
                   (int)r["MaxCount"] != (int)dt.Rows[0]["MaxCount"]))
                {
                    //問別に設定したほうがよい場合
                    radioButton2.Checked = true;
                }
                else
                {
                    //一括設定
                    radioButton1.Checked = true;

                    //複数マークエラー存在
                    bool multiMarkErrorExists = columnErrorSettingList.Any(setting => markErrorDifinitionEntity.GetErrorJudgeType(setting.MarkErrorNumber) == Definition.Enums.ErrorJudgeType.multiMarkError);
                    // A multi-mark error means single selection, and it takes precedence over any
                    // mark-count setting on the first column.
                    if (multiMarkErrorExists)
                    {
                        rbtnSingleMark.Checked = true;
                        rbtnMultiMark.Checked = false;
                        chkMarkCountError.Checked = false;
                    }
                    else
                    {
                        //マーク数エラー存在
                        var markCountErrorSetting = columnErrorSettingList.FirstOrDefault(setting => markErrorDifinitionEntity.GetErrorJudgeType(setting.MarkErrorNumber) == Definition.Enums.ErrorJudgeType.markCountError);
                        if (markCountErrorSetting == null)
                        {
                            //マーク数指定なし
                            rbtnSingleMark.Checked = false;
                            rbtnMultiMark.Checked = true;
                            chkMarkCountError.Checked = false;
                        }
                        else
                        {
                            //複数個まで可能
                            rbtnSingleMark.Checked = false;
                            rbtnMultiMark.Checked = true;
                            chkMarkCountError.Checked = true;

                            int min = Convert.ToInt32(markCountErrorSetting.GetOptionValue("MinMarkCount"));
                            int max = Convert.ToInt32(markCountErrorSetting.GetOptionValue("MaxMarkCount"));
                            // Min is set before max. For a stored range of 3..5 over the defaults
                            // 2..2, setting min to 3 first pushes max to 3 through the
                            // ValueChanged handler, then max becomes 5. Values above the spin
                            // boxes' default Maximum of 100 make the assignment throw.
                            nudMarkCountMin.Value = min;
                            nudMarkCountMax.Value = max;
                        }
                    }
                }
            }
        }

        public void SetValueControlToEntity(ref Definition.ScannedDataEntity scannedDataEntity, Definition.MarkErrorSettingEntity markErrorSettingEntity)
        {
            // In shared mode, options that are switched off write nothing. For example, multiple
            // selection with the count box unchecked sets no multi-mark or count error on any
            // column.
            var columnNames = scannedDataEntity.GetColumnNamesByMarkGroupType(
              Definition.Enums.MarkGroupType.answer,
              Definition.Enums.MarkGroupType.digitalScoring
              );

            //エラー設定
            if (radioButton1.Checked)
            {
                //空欄エラー設定
                if (rbtnUseNoMarkErrorCheck.Checked)
                {
                    foreach (var columnName in columnNames)
                    {
                        markErrorSettingEntity.SetNoMarkError(columnName, true, "空欄エラー");
                    }
                }

                //複数選択エラー設定
                if (rbtnSingleMark.Checked)
                {
                    foreach (var columnName in columnNames)
                    {
                        markErrorSettingEntity.SetMultiMarkError(columnName, true, "マルチマークエラー");
                    }
                }
                else if (rbtnMultiMark.Checked)
                {
                    if (chkMarkCountError.Checked)
                    {
                        int min = (int)nudMarkCountMin.Value;
                        int max = (int)nudMarkCountMax.Value;

                        foreach (var columnName in columnNames)
                        {
                            // Each column gets the same min and max, read once from the spin boxes
                            // before the loop.
                            markErrorSettingEntity.SetMarkCountError(columnName, min, max, "選択数不一致エラー");
                        }
                    }
                }
            }
            else if (answerErrorSettingTable != null)
            {
                // This uses answerErrorSettingTable as built by SetValueEntityToControl, and writes
                // nothing when it was never built. A blank error is written only when true, but a mark
                // count error is written for every row, including the 1..1 default.
                foreach (DataRow row in answerErrorSettingTable.Rows)
                {
                    //空欄エラー設定
                    string columnName = row.Field<string>("ColumnName");
                    bool noMarkError = row.Field<bool>("NoMarkError");
                    int minCount = row.Field<int>("MinCount");
                    int maxCount = row.Field<int>("MaxCount");

                    if (noMarkError)
                    {
                        markErrorSettingEntity.SetNoMarkError(columnName, noMarkError, "空欄エラー");
                    }

                    //マーク数エラー設定
                    markErrorSettingEntity.SetMarkCountError(columnName, minCount, maxCount, "選択数不一致エラー");
                }
            }
        }
        #endregion ISetScannedDataEntity

        private void nudMarkCountMin_ValueChanged(object sender, EventArgs e)
        {
            // This keeps min at or below max by raising max. Setting min to 5 while max is 2 makes
            // max 5; the other handler then fires, sees 5 ≥ 5, and stops.
            if (nudMarkCountMax.Value < nudMarkCountMin.Value)
            {
                nudMarkCountMax.Value = nudMarkCountMin.Value;
            }
        }

        private void nudMarkCountMax_ValueChanged(object sender, EventArgs e)
        {
            // This lowers min to match instead. Setting max to 1 while min is 2 makes min 1.
            if (nudMarkCountMax.Value < nudMarkCountMin.Value)
            {
                nudMarkCountMin.Value = nudMarkCountMax.Value;
            }
        }

        private void btnDetails_Click(object sender, EventArgs e)
        {
            if(answerErrorSettingTable!=null)
            {
                // The dialog edits the shared per-column table and is parented with the icon of
                // the enclosing form.
                var winAns = new WindowAnswerErrorSetting(GetParentIcon(this), answerErrorSettingTable, true, true);
                // ShowDialog returns a nullable bool here, so only an explicit true replaces the
                // table; a false or null result keeps the previous table unchanged.
                if (winAns.ShowDialog() == true)
                {
                    answerErrorSettingTable = winAns.dTable;
                }
            }
        }

        private Icon GetParentIcon(Control control)
        {
            // This walks up the Parent chain until it reaches a Form, so the control has to be
            // hosted inside a Form when the details button is clicked.
            if(control is Form)
            {
                return (control as Form).Icon;
            }
            else
            {
                return GetParentIcon(control.Parent);
            }
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // radioButton1 and radioButton2 both sit directly on this control, so each toggle
            // fires this handler for both buttons and runs the refresh twice with the same result.
            SetReadingModeEnable();
        }
    }
}
