/*
 * Shows a dialog for editing the mark error settings and saving them as XML under a given
 * directory. The constructor loads the saved settings and passes them to the number, answer and
 * score-mark tab controls through ISetScannedDataEntity. Any tab whose mark group types have no
 * columns in the scanned data is removed. OK builds a new settings entity from the tabs that
 * remain, adds a blank-entry error for each text-box free field, and saves it. The private helpers
 * add digit error rows to the scanned data and read error flags back into the tab controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using Definition;
using static Definition.Enums;
using Core;

namespace CommonSettingUI
{
    /// <summary>
    /// マーク形式エラー設定
    /// </summary>
    public partial class FormMarkErrorSetting : Form
    {
        /// <summary>
        /// Passed by ref to each tab on save, so a tab control may replace this reference before
        /// the free-field step reads it.
        /// </summary>
        ScannedDataEntity scannedDataEntity;
        SheetInfoEntity sheetInfoEntity;
        /// <summary>
        /// Loaded in the constructor and shared with FormGroupSetting; btnSave replaces it with a
        /// new instance before saving.
        /// </summary>
        MarkErrorSettingEntity markErrorSettingEntity;
        /// <summary>
        /// The same directory is used to load the settings in the constructor and to save them in
        /// btnSave.
        /// </summary>
        string currentDirectoryPath;

        /// <summary>
        /// 設定フォーム情報
        /// </summary>
        public DialogResult FormGroupSetting_DialogResult { get; set; }

        /// <summary>
        /// マーク形式エラー設定フォームのインスタンスを初期化します。
        /// </summary>
        /// <param name="icon">アイコン</param>
        /// <param name="scannedDataEntity">スキャンデータ情報</param>
        /// <param name="sheetInfoEntity">帳票情報</param>
        /// <param name="currentDirectoryPath">現在のディレクトリパス</param>
        public FormMarkErrorSetting(Icon icon, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string currentDirectoryPath)
        {
            InitializeComponent();
            this.Icon = icon;
            this.scannedDataEntity = scannedDataEntity;
            this.sheetInfoEntity = sheetInfoEntity;
            this.currentDirectoryPath = currentDirectoryPath;
            // Must be loaded before SetControl, which passes this entity into each tab.
            markErrorSettingEntity = LoadMarkErrorSettingEntity(currentDirectoryPath);

            //各画面に値をセットする
            SetControl(scannedDataEntity, sheetInfoEntity, markErrorSettingEntity);
            // Stays None unless the detail dialog is opened, because only btnDetails_Click changes
            // this property.
            FormGroupSetting_DialogResult = DialogResult.None;
        }

        /// <summary>
        /// 各画面に値をセットする
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <param name="markErrorSettingEntity"></param>
        private void SetControl(ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, MarkErrorSettingEntity markErrorSettingEntity)
        {
            // Each of the three blocks fills a tab only when the scanned data returns at least one
            // column name for its pair of mark group types. Otherwise the tab page is removed.
            if (scannedDataEntity.GetColumnNamesByMarkGroupType(
                MarkGroupType.number, MarkGroupType.scoreMark).Count() > 0)
            {
                ((ISetScannedDataEntity)ucMarkErrorSettingNumber1).SetValueEntityToControl(scannedDataEntity, markErrorSettingEntity, sheetInfoEntity);
            }
            else
            {
                // Removing the page also marks the tab as inactive, because btnSave checks
                // TabPages.Contains to decide which tabs to read.
                tabControl1.TabPages.Remove(tabNumberPage1);
            }

            if (scannedDataEntity.GetColumnNamesByMarkGroupType(
                MarkGroupType.answer, MarkGroupType.digitalScoring).Count() > 0)
            {
                ((ISetScannedDataEntity)ucMarkErrorSettingAnswer1).SetValueEntityToControl(scannedDataEntity, markErrorSettingEntity, sheetInfoEntity);
            }
            else
            {
                tabControl1.TabPages.Remove(tabAnswerPage1);
            }

            if (scannedDataEntity.GetColumnNamesByMarkGroupType(
                MarkGroupType.scoreMark, MarkGroupType.none).Count() > 0)
            {
                ((ISetScannedDataEntity)ucMarkErrorSettingScoreMark1).SetValueEntityToControl(scannedDataEntity, markErrorSettingEntity, sheetInfoEntity);
            }
            else
            {
                tabControl1.TabPages.Remove(tabScoreMarkPage);
            }
        }

        /// <summary>
        /// 保存してあるマーク形式エラー設定情報を取得する
        /// </summary>
        /// <param name="currentDirectoryPath"></param>
        /// <returns></returns>
        private MarkErrorSettingEntity LoadMarkErrorSettingEntity(string currentDirectoryPath)
        {
            // The settings are read into a new entity, so whatever LoadFromXml leaves in it
            // becomes the form's starting state.
            var markErrorSettingEntity = new MarkErrorSettingEntity();
            markErrorSettingEntity.LoadFromXml(currentDirectoryPath);
            return markErrorSettingEntity;
        }

        /// <summary>
        /// 設定フォームを表示する
        /// </summary>
        private void btnDetails_Click(object sender, EventArgs e)
        {
            // The detail form gets the same entity references this form holds. Its dialog result
            // is kept in FormGroupSetting_DialogResult and does not close this form.
            var details = new FormGroupSetting(scannedDataEntity, sheetInfoEntity, markErrorSettingEntity);
            FormGroupSetting_DialogResult = details.ShowDialog(this);
        }

        /// <summary>
        /// 保存
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {

            // Starts from an empty entity, so the saved XML holds only what the remaining tabs and
            // the free-field step below write into it.
            markErrorSettingEntity = new MarkErrorSettingEntity();
            var controls = FormControler.GetControlFromChildren<ISetScannedDataEntity>(tabControl1);

            //各タブごとの値を取得する

            //番号欄
            if (tabControl1.TabPages.Contains(tabNumberPage1))
            {
                ((ISetScannedDataEntity)ucMarkErrorSettingNumber1).SetValueControlToEntity(ref scannedDataEntity, markErrorSettingEntity);
            }
            //設問欄
            if (tabControl1.TabPages.Contains(tabAnswerPage1))
            {
                ((ISetScannedDataEntity)ucMarkErrorSettingAnswer1).SetValueControlToEntity(ref scannedDataEntity,markErrorSettingEntity);
            }
            //採点欄
            if (tabControl1.TabPages.Contains(tabScoreMarkPage))
            {
                ((ISetScannedDataEntity)ucMarkErrorSettingScoreMark1).SetValueControlToEntity(ref scannedDataEntity,markErrorSettingEntity);
            }
            //記述欄
            if (scannedDataEntity.GetColumnNamesByMarkGroupType(
                MarkGroupType.numMark, MarkGroupType.none).Count() > 0)
            {
                // For each column, only the first group row and its first mark category row are
                // used. Columns that have neither are skipped.
                var columnNames = scannedDataEntity.GetColumnDisplayNames(false);
                foreach (var columnName in columnNames)
                {
                    var groupRow = scannedDataEntity.GetGroups(columnName).FirstOrDefault();
                    if (groupRow != null)
                    {
                        // The groupID field is read as object and converted, so any numeric column
                        // type works here.
                        var MarkGroupTypeRow = scannedDataEntity.GetMarkCategory(Convert.ToInt32(groupRow.Field<object>("groupID"))).FirstOrDefault();
                        if (MarkGroupTypeRow != null)
                        {
                            // markGroupType is tested as bit flags, so a category whose value has
                            // the numMark bit together with other bits still matches.
                            var MarkGroupTypeDisplayName = (MarkGroupType)Convert.ToInt64(MarkGroupTypeRow.Field<object>("markGroupType"));
                            var readType = (ReadType)Convert.ToInt64(MarkGroupTypeRow.Field<object>("readType"));
                            if ((MarkGroupTypeDisplayName & MarkGroupType.numMark)
                                == MarkGroupType.numMark)
                            {
                                // A text-box column gets a blank free-field error, enabled, with
                                // its message text. A check-box column adds nothing.
                                switch (sheetInfoEntity.GetMarkCategoryCorrectType(columnName))
                                {
                                    case CorrectType.textBox:
                                        // The error is recorded against both the free-field column
                                        // and the parent column name that the sheet info returns
                                        // for it.
                                        string columnNameForOriginal = sheetInfoEntity.GetParentColumnNameForFreeField(columnName);
                                        markErrorSettingEntity.SetBlankFreeField(columnName, columnNameForOriginal, true,"記述欄未入力エラー");

                                        break;
                                    case CorrectType.checkBox:
                                        break;
                                    default:
                                        // Any correct type other than textBox or checkBox
                                        // throws here. The save then stops before SaveToXml, so
                                        // nothing is written and no DialogResult is set.
                                        throw new NotImplementedException();
                                }
                            }
                        }
                    }
                }
            }
            
            // Reached only if no exception was thrown above. The file in currentDirectoryPath is
            // overwritten with the entity built in this method.
            markErrorSettingEntity.SaveToXml(this.currentDirectoryPath);
            // Setting DialogResult to OK before Close lets the caller of ShowDialog tell a save
            // apart from a cancel.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// 戻る
        /// </summary>
        private void btnRetrun_Click(object sender, EventArgs e)
        {
            // Closes without writing anything. Changes made in the tabs are not saved.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Adds three rows that share one generated ID. The first is a header row for the group,
        /// with targetType 0, orderNumber 1 and checkError set to markDigitError. The other two are
        /// option rows for maxMarkDigit and minMarkDigit. For example, digitMax 8 and digitMin 6
        /// store the option values "8" and "6" as strings.
        /// </summary>
        private void SetDigitError(ref ScannedDataEntity scannedDataEntity, int groupID, int digitMax, int digitMin)
        {

            DataRow errorRow = scannedDataEntity.GetNewColumnErrorRow();
            int ERROR_ID = scannedDataEntity.GenerateColumnErrorID();
            errorRow.SetField<int>("columnErrorID", ERROR_ID);
            errorRow.SetField<int>("targetID", groupID);
            errorRow.SetField<int>("targetType", 0);
            errorRow.SetField<int>("orderNumber", 1);
            errorRow.SetField<int>("checkError", (int)ErrorJudgeType.markDigitError);
            scannedDataEntity.AddColumnErrorRow(errorRow);

            DataRow optionRow = scannedDataEntity.GetNewColumnErrorRow();
            optionRow.SetField<int>("columnErrorID", ERROR_ID);
            optionRow.SetField<string>("optionName", "maxMarkDigit");
            optionRow.SetField<string>("optionValue", digitMax.ToString());
            scannedDataEntity.AddColumnErrorRow(optionRow);

            optionRow = scannedDataEntity.GetNewColumnErrorRow();
            optionRow.SetField<int>("columnErrorID", ERROR_ID);
            optionRow.SetField<string>("optionName", "minMarkDigit");
            optionRow.SetField<string>("optionValue", digitMin.ToString());
            scannedDataEntity.AddColumnErrorRow(optionRow);

        }

        /// <summary>
        /// checkError is read as bit flags. When markDigitError is set, the digit comes from the
        /// maxMarkDigit option under the same columnErrorID. Only that option is read back, and
        /// First throws InvalidOperationException if it is missing.
        /// </summary>
        private void GettDigitError(ScannedDataEntity scannedDataEntity, DataRow columnErrorRow)
        {

            ErrorJudgeType errorJudgeType = (ErrorJudgeType)Convert.ToInt32(columnErrorRow.Field<object>("checkError"));
            if ((errorJudgeType & ErrorJudgeType.markDigitError) == ErrorJudgeType.markDigitError)
            {
                this.ucMarkErrorSettingNumber1.SetDigitErrorIsCheck(true);
                int columnErrorID = Convert.ToInt32(columnErrorRow.Field<object>("columnErrorID"));
                DataRow[] errorOptionValues = scannedDataEntity.GetErrorOptionValues(columnErrorID);
                int digit = errorOptionValues.AsEnumerable().Where(row => row.Field<string>("optionName") == "maxMarkDigit").Select(row => Convert.ToInt32(row.Field<object>("optionValue"))).First();
                this.ucMarkErrorSettingNumber1.SetDigitErrorDigit(digit);
            }else
                this.ucMarkErrorSettingNumber1.SetDigitErrorIsCheck(false);
        }

        /// <summary>
        /// Sets the number tab's duplication check box from the duplicationError bit. Other bits
        /// are ignored.
        /// </summary>
        private void GetDuplicationError(ScannedDataEntity scannedDataEntity, DataRow columnErrorRow)
        {
            ErrorJudgeType errorJudgeType = (ErrorJudgeType)Convert.ToInt32(columnErrorRow.Field<object>("checkError"));
            if ((errorJudgeType & ErrorJudgeType.duplicationError) == ErrorJudgeType.duplicationError)
            {
                this.ucMarkErrorSettingNumber1.SetDuplicationErrorIsCheck(true);
            }else
                this.ucMarkErrorSettingNumber1.SetDuplicationErrorIsCheck(false);
        }

        /// <summary>
        /// Sets the answer tab's no-mark option from the noMarkError bit alone.
        /// </summary>
        private void GetNoMarkError(ScannedDataEntity scannedDataEntity, DataRow columnErrorRow)
        {
            ErrorJudgeType errorJudgeType = (ErrorJudgeType)Convert.ToInt32(columnErrorRow.Field<object>("checkError"));
            if ((errorJudgeType & ErrorJudgeType.noMarkError) == ErrorJudgeType.noMarkError)
            {
                this.ucMarkErrorSettingAnswer1.SetUseNoMarkError(true);
            }else
                this.ucMarkErrorSettingAnswer1.SetUseNoMarkError(false);

        }
        /// <summary>
        /// The mark count flag is applied only when multiMarkError is off. For example, if
        /// checkError has both multiMarkError and markCountError set, only
        /// SetUseMultiMarkError(true) runs, and the mark count setting is left as it was.
        /// </summary>
        private void GetMultiMarkError(ScannedDataEntity scannedDataEntity, DataRow columnErrorRow)
        {
            ErrorJudgeType errorJudgeType = (ErrorJudgeType)Convert.ToInt32(columnErrorRow.Field<object>("checkError"));
         
            // 多重イメージエラーチェック
            if ((errorJudgeType & ErrorJudgeType.multiMarkError) == ErrorJudgeType.multiMarkError)
            {
                this.ucMarkErrorSettingAnswer1.SetUseMultiMarkError(true);
            }else
            {
                // 多重イメージを検出しない場合は、マーク数をチェックれているかどうか
                this.ucMarkErrorSettingAnswer1.SetUseMultiMarkError(false);

                // マーク数エラーチェック
                if ((errorJudgeType & ErrorJudgeType.markCountError) == ErrorJudgeType.markCountError)
                {
                    this.ucMarkErrorSettingAnswer1.SetUseMarkCountError(true);         
                }else
                    this.ucMarkErrorSettingAnswer1.SetUseMarkCountError(false);
            }


        }

    }
}
