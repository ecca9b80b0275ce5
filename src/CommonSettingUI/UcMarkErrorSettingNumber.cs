/*
 * A WinForms user control that shows, per number-type column, a selectable lower and upper digit
 * limit in dgvDigit, plus on/off radio pairs for the digit and duplication checks.
 * SetValueEntityToControl builds one grid row per column, derives the highest offered digit count
 * from barcode or QR settings or from GetMaxDigit, and preselects stored settings.
 * SetValueControlToEntity reads the rows and radios back into a MarkErrorSettingEntity, adds
 * format and multi-selection errors, and finally calls SetFutureCourseMarkError, which reads the
 * same grid cells. The grid must therefore be filled by SetValueEntityToControl before write-back,
 * and that method appends rows without clearing the grid.
 */
using CommonSettingIF;
using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CommonSettingUI
{
    #region UcMarkErrorSettingNumberクラス
    /// <summary>
    /// UcMarkErrorSettingNumberクラス
    /// </summary>
    public partial class UcMarkErrorSettingNumber : UserControl, ISetScannedDataEntity
    {
        #region メンバ変数
        /// <summary>
        /// Set either by the parameterized constructor or by SetCommonSettingIF.
        /// </summary>
        private CommonSettingIF.CommonSettingIF commonSettingIF;
        #endregion

        #region メソッド
        /// <summary>
        /// CommonSettingIFクラスのインスタンスを設定します。
        /// </summary>
        /// <param name="commonSettingIF">CommonSettingIFクラスのインスタンス</param>
        public void SetCommonSettingIF(CommonSettingIF.CommonSettingIF commonSettingIF)
        {
            this.commonSettingIF = commonSettingIF;
        }
        #endregion

        #region コンストラクタ

        /// <summary>
        /// UcMarkErrorSettingNumberクラスのコンストラクタ
        /// </summary>
        public UcMarkErrorSettingNumber()
        {
            // The designer checks both "use" radio buttons by default; SetValueEntityToControl
            // later resets them.
            InitializeComponent();           
        }
        
        /// <summary>
        /// UcMarkErrorSettingNumberクラスのコンストラクタ
        /// </summary>
        /// <param name="commonSettingIF">CommonSettingIFクラスのインスタンス</param>
        public UcMarkErrorSettingNumber(CommonSettingIF.CommonSettingIF commonSettingIF)
        {
            InitializeComponent();            
            this.commonSettingIF = commonSettingIF;
        }

        #endregion

        #region GetActiveValue
        /// <summary>
        /// 桁数エラーが有効かどうかを取得する。
        /// </summary>
        /// <returns>桁数≠11のエラー判定を行う</returns>
        public bool GetDigitErrorIsCheck()
        {
            // Both digit radio buttons sit in panel1, so they are mutually exclusive and the "use"
            // button alone gives the state.
            return rbtnUseDigitErrorCheck.Checked;
        }
        /// <summary>
        /// 重複エラーが有効かどうかを取得する。
        /// </summary>
        /// <returns></returns>
        public bool GetDuplicationErrorIsCheck()
        {
            return rbtnUseDuplicationErrorCheck.Checked;
        }
        /// <summary>
        /// 桁数エラーで設定する桁数を取得する。
        /// </summary>
        /// <returns></returns>
        public int GetDigitErrorDigit()
        {
            // Reads the hidden numericUpDown1, which the designer sets to 11 with a minimum of 1;
            // the decimal value is truncated to int.
            return (int)numericUpDown1.Value;
        }
        #endregion

        #region SetActiveValue
        /// <summary>
        /// 桁数エラーが有効かどうかを設定する。
        /// </summary>
        /// <param name="digitErrorIsCheck"></param>
        public void SetDigitErrorIsCheck(bool digitErrorIsCheck)
        {
            // Both buttons are set explicitly because unchecking the "use" button alone would
            // leave neither checked when false is passed.
            this.rbtnUseDigitErrorCheck.Checked = digitErrorIsCheck;
            this.rbtnNotUseDigitErrorCheck.Checked = !digitErrorIsCheck;

        }
        /// <summary>
        /// 重複エラーが有効かどうかを設定する。
        /// </summary>
        /// <param name="duplicationErrorIsCheck"></param>
        public void SetDuplicationErrorIsCheck(bool duplicationErrorIsCheck)
        {
            // Same two-sided assignment as the digit pair, for the buttons in groupBox2.
            this.rbtnUseDuplicationErrorCheck.Checked = duplicationErrorIsCheck;
            this.rbtnNotUseDuplicationErrorCheck.Checked = !duplicationErrorIsCheck;
        }
        /// <summary>
        /// 桁数エラーで設定する桁数を設定する。
        /// </summary>
        /// <param name="digit"></param>
        public void SetDigitErrorDigit(int digit)
        {
            // NumericUpDown throws ArgumentOutOfRangeException for a value outside
            // Minimum..Maximum, so digit must lie in 1 up to the default maximum of 100.
            numericUpDown1.Value = digit;
        }
        #endregion

        #region ISetScannedDataInfo

        #region SetSheetInfoEntityToControl
        /// <summary>
        /// SheetInfoEntityクラスの値をコントロールに設定する
        /// </summary>
        /// <param name="scannedDataEntity">ScannedDataEntityクラスのインスタンス</param>
        /// <param name="markErrorSettingEntity">MarkErrorSettingEntityクラスのインスタンス</param>
        public void SetValueEntityToControl(ScannedDataEntity scannedDataEntity, 
                                            MarkErrorSettingEntity markErrorSettingEntity,
                                            SheetInfoEntity sheetInfoEntity)
        {
            // Each name returned here becomes exactly one grid row in the loop below.
            IEnumerable<string> futureCourseDisplayNames = scannedDataEntity.GetColumnNamesByMarkGroupType(MarkGroupType.number,
                                                                                                            MarkGroupType.none);
            // Used to hide the duplication group and to decide which column sets the duplication
            // radios.
            IEnumerable<string> columnDisplayNames = scannedDataEntity.GetColumnDisplayNames(true);
            // Becomes true once the first row whose column is also in columnDisplayNames has set
            // the duplication radios, so later columns cannot change them.
            bool isGouhi = false;

            // Duplication starts as "not used" and turns on only if the deciding column carries a
            // duplication setting.
            rbtnNotUseDuplicationErrorCheck.Checked = true;
            // The digit check likewise starts as "not used" until a column carries a digit setting.
            rbtnNotUseDigitErrorCheck.Checked = true;
            // With no display columns there is nothing to check for duplicates, so that group is
            // hidden.
            if (columnDisplayNames.Count() == 0)
            {
                groupBox2.Visible = false;
            }
            // maxDigit is decided from the first group's first mark category, falling back to
            // GetMaxDigit when either is missing.
            foreach (string columnName in futureCourseDisplayNames)
            {
                int maxDigit;

                // Groupを取得する
                DataRow group = scannedDataEntity.GetGroups(columnName).FirstOrDefault();

                // マーク情報を取得する。
                if (group != null)
                {
                    // マーク分類情報を取得する
                    DataRow markCategory = scannedDataEntity.GetMarkCategory(Convert.ToInt32(group.Field<object>("groupID"))).FirstOrDefault();
                    // The read type picks where the digit count comes from: barcode settings, QR
                    // settings, or summed mark digits.
                    if (markCategory != null)
                    {
                        // タイプを取得する
                        ReadType type = (ReadType)Convert.ToInt64(markCategory.Field<object>("readType"));

                        // 手書きバーコードマークの場合
                        // 桁数を取得する
                        switch (type)
                        {
                            // 手書きバーコードNW7
                            case ReadType.barcode_NW7:
                            // Here digitalMark shares the barcode branch and reads the NW7 barcode
                            // settings; in GetMaxDigit it falls into the default branch instead.
                            case ReadType.digitalMark:
                            // 手書きバーコードMatrix
                            case ReadType.digitalScoring:
                                // 設定情報
                                DataRow markCategoryInfoBarcodeInfo = sheetInfoEntity.GetMarkCategoryBarcodeNW7(Convert.ToInt32(markCategory["markCategoryID"]));
                                // A DBNull length counts as 0, which sends the code to the else
                                // branch and gives maxDigit 0.
                                int decordedStringLength = Convert.ToInt32(markCategoryInfoBarcodeInfo["decordedStringLength"] == DBNull.Value ? 0 :Convert.ToInt32(markCategoryInfoBarcodeInfo["decordedStringLength"]));
                                if (0 < decordedStringLength)
                                {
                                    // Empty or null start and end strings count as length 0 in the
                                    // subtraction below.
                                    string startString = string.IsNullOrEmpty(markCategoryInfoBarcodeInfo.Field<string>("startString")) ? "" : markCategoryInfoBarcodeInfo.Field<object>("startString").ToString();
                                    string endString = string.IsNullOrEmpty(markCategoryInfoBarcodeInfo.Field<string>("endString")) ? "" : markCategoryInfoBarcodeInfo.Field<object>("endString").ToString();

                                    // The start and end strings are removed from the decoded
                                    // length, e.g. length 12 with start "A" and end "B" gives 10;
                                    // a result below 2 adds no entries past "1".
                                    decordedStringLength = decordedStringLength - startString.Length - endString.Length;
                                    maxDigit = decordedStringLength;
                                }
                                else
                                {
                                    // With no decoded length set, the lists offer only "0" and "1"
                                    // (plus the no-limit entry for the upper column).
                                    maxDigit = 0;
                                }
                                break;
                            // QRコード
                            case ReadType.qrcode:
                                // 設定情報
                                DataRow markCategoryInfoBarcodeInfo2 = sheetInfoEntity.GetMarkCategoryQRcode(Convert.ToInt32(markCategory["markCategoryID"]));

                                // The QR length is used as is, with no start or end strings
                                // subtracted; DBNull gives 0.
                                int decordedStringLength2 = Convert.ToInt32(markCategoryInfoBarcodeInfo2["decodedStringLength"] == DBNull.Value ? 0 : Convert.ToInt32(markCategoryInfoBarcodeInfo2["decodedStringLength"]));
                                maxDigit = decordedStringLength2;
                                break;
                            // 上記以外(下限下限はデフォルトの範囲)
                            default:
                                // Other read types take the largest per-group digit sum over all
                                // of the column's groups.
                                maxDigit = GetMaxDigit(columnName, scannedDataEntity, sheetInfoEntity);
                                break;
                        }                        
                    }
                    else
                    {
                        // No mark category for the first group, so all groups are scanned instead.
                        maxDigit = GetMaxDigit(columnName, scannedDataEntity, sheetInfoEntity);
                    }                    
                }
                else
                {
                    // No group found; GetMaxDigit then returns 0 via DefaultIfEmpty.
                    maxDigit = GetMaxDigit(columnName, scannedDataEntity, sheetInfoEntity);
                }
                // DataGridViewの行
                DataGridViewRow dgvRow = this.dgvDigit.Rows[this.dgvDigit.Rows.Add()];
                // Cell lookups use the column Name strings set in the designer.
                dgvRow.Cells[this.dgvcColumnName.Name].Value = columnName;
                dgvRow.Cells[this.dgvcColumnName.Name].ReadOnly = true;

                // The casts hold because dgvcMinDigit and dgvcMaxDigit are
                // DataGridViewComboBoxColumns.
                DataGridViewComboBoxCell dgvMinDigit = (DataGridViewComboBoxCell)dgvRow.Cells[this.dgvcMinDigit.Name];
                DataGridViewComboBoxCell dgvMaxDigit = (DataGridViewComboBoxCell)dgvRow.Cells[this.dgvcMaxDigit.Name];

                // "0" and "1" are always offered, so the loop starts at 2; e.g. maxDigit 5 gives
                // "0" to "5" in both lists.
                dgvMinDigit.Items.Add("0");
                dgvMinDigit.Items.Add("1");

                dgvMaxDigit.Items.Add("0");
                dgvMaxDigit.Items.Add("1");

                for (int i = 2; i <= maxDigit; i++)
                {
                    dgvMinDigit.Items.Add(i.ToString());
                    dgvMaxDigit.Items.Add(i.ToString());
                }

                // The no-limit entry is kept last; later insertions into this list go before it.
                dgvMaxDigit.Items.Add("上限なし");

                // コンボボックスにカラム名に対して、桁数エラー設定されているものを取得する。
                MarkErrorDifinitionEntity markErrorDifinitionEntity = markErrorSettingEntity.markErrorDifinitionEntity;
                // The same settings list is reused at the duplication lookup below.
                IEnumerable<MarkErrorSetting> digitSettings = markErrorSettingEntity.GetMarkErrorSettings(columnName);
                // Only the first setting whose judge type is markDigitError is used.
                MarkErrorSetting digitSetting = digitSettings.FirstOrDefault(setting => markErrorDifinitionEntity.GetErrorJudgeType(setting.MarkErrorNumber) == ErrorJudgeType.markDigitError);
                if (digitSetting != null)
                {

                    // Both digit radio buttons sit in panel1; the digit check shows as on when any
                    // column carries a digit setting.
                    rbtnUseDigitErrorCheck.Checked = true;

                    // Stored values are converted to int and then back to strings, because combo
                    // cell values must match the string items.
                    int minDigit = Convert.ToInt32(digitSetting.GetOptionValue("MinMarkDigit"));

                    // A stored minimum above maxDigit gets the missing entries appended, e.g.
                    // maxDigit 5 and stored 8 add "6", "7" and "8".
                    if (!dgvMinDigit.Items.Contains(minDigit.ToString()))
                    {
                        for (int i = (maxDigit + 1); i <= minDigit; i++)
                        {
                            dgvMinDigit.Items.Add(i.ToString());
                        }
                    }

                    // Setting the value after the items exist lets the cell show it.
                    dgvMinDigit.Value = minDigit.ToString();

                    int digit = Convert.ToInt32(digitSetting.GetOptionValue("MaxMarkDigit"));
                    // A negative stored maximum stands for no upper limit, matching the -1 that
                    // SetValueControlToEntity writes.
                    if (digit < 0)
                    {
                        dgvMaxDigit.Value = "上限なし";
                    }
                    else
                    {
                        // Missing entries are inserted at Count - 1 so the no-limit entry stays
                        // last, e.g. maxDigit 5 and stored 7 give "…5","6","7","上限なし".
                        if (!dgvMaxDigit.Items.Contains(digit.ToString()))
                        {
                            for (int i = (maxDigit + 1); i <= digit; i++)
                            {
                                dgvMaxDigit.Items.Insert(dgvMaxDigit.Items.Count - 1, i.ToString());
                            }
                        }
                        // 比較する。
                        dgvMaxDigit.Value = digit.ToString();
                    }
                }
                else
                {
                    // 未来への橋渡し>グループ内希望>所属コースの場合、コードにより、希望欄判定の桁数の桁数エラーです。
                    MarkErrorSetting digitSetting2 = GetDigitErrorSettingInFutureCourseMarkError(markErrorSettingEntity, columnName);
                    // A digit error reached through a requirement setting is shown the same way as
                    // a direct one.
                    if (digitSetting2 != null)
                    {

                        // Any column with such a linked digit setting turns the digit check on.
                        rbtnUseDigitErrorCheck.Checked = true;

                        // Same conversion and list extension as the direct digit setting above.
                        int minDigit = Convert.ToInt32(digitSetting2.GetOptionValue("MinMarkDigit"));

                        if (!dgvMinDigit.Items.Contains(minDigit.ToString()))
                        {
                            for (int i = (maxDigit + 1); i <= minDigit; i++)
                            {
                                dgvMinDigit.Items.Add(i.ToString());
                            }
                        }

                        dgvMinDigit.Value = minDigit.ToString();

                        // Negative again means no upper limit.
                        int digit = Convert.ToInt32(digitSetting2.GetOptionValue("MaxMarkDigit"));
                        if (digit < 0)
                        {
                            dgvMaxDigit.Value = "上限なし";
                        }
                        else
                        {
                            // Inserted before the last entry to keep the no-limit item at the end.
                            if (!dgvMaxDigit.Items.Contains(digit.ToString()))
                            {
                                for (int i = (maxDigit + 1); i <= digit; i++)
                                {
                                    dgvMaxDigit.Items.Insert(dgvMaxDigit.Items.Count - 1, i.ToString());
                                }
                            }
                            // 比較する。
                            dgvMaxDigit.Value = digit.ToString();
                        }
                    }
                    else
                    {
                        // 桁数エラー設定がない場合、マークに対して、配下の一番大きい桁数に設定する。
                        rbtnNotUseDigitErrorCheck.Checked = !rbtnUseDigitErrorCheck.Checked;
                        // Without any setting both combos preselect maxDigit, e.g. 5 gives min "5"
                        // and max "5"; the line above keeps the check on if an earlier row already
                        // turned it on.
                        dgvMinDigit.Value = maxDigit.ToString();
                        dgvMaxDigit.Value = maxDigit.ToString();
                    }
                }
                // Only the first matching column sets the duplication radios.
                if (isGouhi == false)
                {
                    // Grid rows not in the display-name set never affect the duplication radios.
                    if (columnDisplayNames.Contains(columnName))
                    {
                        // Looks for a duplicationError setting among the column's settings fetched
                        // at the start of this row.
                        MarkErrorSetting duplicationSetting = digitSettings.FirstOrDefault(setting => markErrorDifinitionEntity.GetErrorJudgeType(setting.MarkErrorNumber) == ErrorJudgeType.duplicationError);
                        if (duplicationSetting != null)
                        {
                            rbtnUseDuplicationErrorCheck.Checked = true;
                        }
                        else
                        {
                            rbtnNotUseDuplicationErrorCheck.Checked = true;
                        }
                        // Locks the duplication radios for the remaining columns.
                        isGouhi = true;
                    }
                }
            }
        }

        /// <summary>
        /// 検索されたマーク情報より、配下の一番大きい桁数を取得する。
        /// 手書きバーコードの場合、手書きバーコードの設定より、桁数を取得する。
        /// それ以外の場合、マーク設定より、桁数を取得する。
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="scannedDataEntity">ScannedDataEntityクラスのインスタンス</param>
        /// <param name="sheetInfoEntity">SheetInfoEntityクラスのインスタンス</param>
        /// <returns>検索されたマーク情報より、配下の一番大きい桁数</returns>
        private int GetMaxDigit(string columnName, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // Holds one summed digit count per group; the largest is returned.
            List<int> digitsList = new List<int>();

            // Groupを取得する
            IEnumerable<DataRow> groups = scannedDataEntity.GetGroups(columnName);
            // Each group's categories are added up, e.g. categories of 3 and 4 digits give 7; with
            // another group of 5 the result is 7.
            foreach (DataRow group in groups)
            {
                // 配下のマーク分類情報一覧を取得する
                IEnumerable<DataRow> markCategories = scannedDataEntity.GetMarkCategory(Convert.ToInt32(group.Field<object>("groupID")));
                // Reset per group so sums do not carry over between groups.
                int maxDigit = 0;
                // 配下のマーク項目情報一覧を取得する。
                foreach (DataRow markCategory in markCategories)
                {
                    // マーク項目タイプ
                    ReadType type = (ReadType)Convert.ToInt64(markCategory["readType"]);
                    // 手書きバーコードマークの場合
                    // 桁数を取得する
                    switch (type)
                    {
                        // 手書きバーコードNW7
                        case ReadType.barcode_NW7:
                        // 手書きバーコードMatrix
                        case ReadType.digitalScoring:
                           // NW7 and digitalScoring read the NW7 barcode settings; digitalMark is
                           // summed through the default branch here.
                           DataRow markCategoryInfoBarcodeInfo = sheetInfoEntity.GetMarkCategoryBarcodeNW7(Convert.ToInt32(markCategory["markCategoryID"]));
                            // DBNull counts as 0, and a category with length 0 adds nothing to the
                            // sum.
                            int decordedStringLength = Convert.ToInt32(markCategoryInfoBarcodeInfo["decordedStringLength"] == DBNull.Value ? 0 : Convert.ToInt32(markCategoryInfoBarcodeInfo["decordedStringLength"]));
                            if (0 < decordedStringLength)
                            {
                                string startString = string.IsNullOrEmpty(markCategoryInfoBarcodeInfo.Field<string>("startString")) ? "" : markCategoryInfoBarcodeInfo.Field<object>("startString").ToString();
                                string endString = string.IsNullOrEmpty(markCategoryInfoBarcodeInfo.Field<string>("endString")) ? "" : markCategoryInfoBarcodeInfo.Field<object>("endString").ToString();

                                // Start and end string lengths are subtracted before adding, as in
                                // SetValueEntityToControl.
                                decordedStringLength = decordedStringLength - startString.Length - endString.Length;
                                maxDigit += decordedStringLength;
                            }
                            break;
                        // それ以外の場合、マーク設定より、桁数を取得する。
                        default:
                            // Other read types add the digit count that scannedDataEntity reports
                            // for the category.
                            maxDigit += scannedDataEntity.GetMaxDigit(Convert.ToInt32(markCategory.Field<object>("markCategoryID")));
                            break;
                    }
                }
                digitsList.Add(maxDigit);
            }

            // DefaultIfEmpty makes a column with no groups return 0 instead of throwing on Max.
            return digitsList.DefaultIfEmpty(0).Max();
        }

        #endregion

        #region SetValueControlToEntity
        /// <summary>
        /// コントロールの値をScannedDataEntityクラスに設定する。
        /// </summary>
        /// <param name="scannedDataEntity">ScannedDataEntityクラスのインスタンス</param>
        /// <param name="markErrorSettingEntity">MarkErrorSettingEntityクラスのインスタンス</param>
        public void SetValueControlToEntity(ref ScannedDataEntity scannedDataEntity, MarkErrorSettingEntity markErrorSettingEntity)
        {
            // Columns returned for MarkGroupType.enquete are skipped for digit and format errors
            // here; SetFutureCourseMarkError handles them.
            IEnumerable<string> omitColumnNames = scannedDataEntity.GetColumnNamesByMarkGroupType(MarkGroupType.enquete, MarkGroupType.none);

            // Digit errors are written only when the "use" radio is checked.
            bool digitErrorIsCheck = rbtnUseDigitErrorCheck.Checked;

            if (digitErrorIsCheck)
            {
                foreach (DataGridViewRow dataGridViewRow in this.dgvDigit.Rows)
                {
                    // Every row built by SetValueEntityToControl has its name, min and max cells
                    // filled, so these ToString calls find values.
                    string columnName = dataGridViewRow.Cells[dgvcColumnName.Name].Value.ToString();

                    if (!omitColumnNames.Contains(columnName))
                    {
                        // Combo values are strings, so they are parsed back to int.
                        int minDigit = int.Parse(dataGridViewRow.Cells[dgvcMinDigit.Name].Value.ToString());
                        int maxDigit;

                        if (dataGridViewRow.Cells[dgvcMaxDigit.Name].Value.ToString() == "上限なし")
                        {
                            // The no-limit entry is stored as -1, which SetValueEntityToControl
                            // reads back as no limit.
                            maxDigit = -1;
                        }
                        else
                        {
                            maxDigit = int.Parse(dataGridViewRow.Cells[dgvcMaxDigit.Name].Value.ToString());
                        }
                        // Registers the min/max digit error under the fixed label.
                        markErrorSettingEntity.SetMarkDigitError(columnName, minDigit, maxDigit, "桁数エラー");
                    }
                }
            }
            // 不要な行もあるから、ControlからValueを取得できない。
            IEnumerable<string> digitalMarksColumnNames = scannedDataEntity.GetColumnNamesByMarkGroupType(MarkGroupType.number, MarkGroupType.none);
            // Format errors are registered for these columns whatever the digit radio state.
            foreach (string columnName in digitalMarksColumnNames)
            {
                if (!omitColumnNames.Contains(columnName))
                {
                    // Groupを取得する
                    var group = scannedDataEntity.GetGroups(columnName).FirstOrDefault();
                    // Columns without a group or mark category get no format error.
                    if (group != null)
                    {
                        // マーク分類情報を取得する
                        DataRow row = scannedDataEntity.GetMarkCategory(Convert.ToInt32(group.Field<object>("groupID"))).FirstOrDefault();
                        if (row != null)
                        {
                            // 対象列にフォーマットエラー判定を行うように設定する
                            // フォーマットの設定
                            markErrorSettingEntity.SetFormatError(columnName, row.Field<string>("markFormat"), "フォーマットエラー");
                            // Only digitalMark read types also get the multi-selection error.
                            if (Convert.ToInt32(row.Field<object>("readType")) == (int)ReadType.digitalMark)
                            {
                                // 複数候補エラー
                                markErrorSettingEntity.SetDigitalMarkMultiSelectionError(columnName, true, "複数候補エラー");
                            }
                        }
                    }
                }
            }

            // Same display-name set that decided the duplication radios on load.
            IEnumerable<string> displayNames = scannedDataEntity.GetColumnDisplayNames(true);
            bool isDuplicationErrorActive = this.rbtnUseDuplicationErrorCheck.Checked;
            // The duplication error is set only when checked; nothing is written for "not used".
            if (isDuplicationErrorActive)
            {
                markErrorSettingEntity.SetDuplicationError(displayNames, isDuplicationErrorActive, "重複エラー");
            }
            // Runs last and reads the min and max cells of the same grid rows.
            SetFutureCourseMarkError(ref markErrorSettingEntity, scannedDataEntity, dgvDigit);
        }
        #endregion

        #endregion

        #region dgvDigit_DataError
        /// <summary>
        /// 数値テキストボックス入力時エラートレース回避
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvDigit_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // With this handler attached, the grid raises no default error dialog for invalid
            // combo values.
            e.Cancel = false;
        }
        #endregion

        #region 未来への橋渡し経路希望欄判定桁数桁数エラー対応
        /// <summary>
        /// 未来への橋渡し拡張コード経路希望欄桁数桁数エラーを取得する。
        /// </summary>
        /// <param name="markErrorSettingEntity">MarkErrorSettingEntityクラスのインスタンス</param>
        /// <param name="columnName">列名</param>
        /// <returns>未来への橋渡し拡張コード経路希望欄桁数桁数エラー判定設定</returns>
        private MarkErrorSetting GetDigitErrorSettingInFutureCourseMarkError(MarkErrorSettingEntity markErrorSettingEntity, string columnName)
        {
            // Finds the first setting of either requirement judge type for the column.
            MarkErrorSetting digitSetting = markErrorSettingEntity.GetMarkErrorSettings(columnName)
                .FirstOrDefault(setting => 
                (markErrorSettingEntity.markErrorDifinitionEntity.GetErrorJudgeType(setting.MarkErrorNumber) == ErrorJudgeType.markErrorRequirement) ||
                (markErrorSettingEntity.markErrorDifinitionEntity.GetErrorJudgeType(setting.MarkErrorNumber) == ErrorJudgeType.markErrorRequirement2));
            if (digitSetting != null)
            {
                // 拡張コードで判定する場合
                if (digitSetting.optionValues.ContainsKey("RequirementMarkErrorID_False"))
                {
                    // The ID is converted through its string form.
                    int markErrorID = Convert.ToInt32(digitSetting.optionValues["RequirementMarkErrorID_False"].ToString());
                    MarkErrorSetting markError = markErrorSettingEntity.GetMarkErrorSetting(markErrorID);
                    // The linked setting is returned only if its judge type is markDigitError.
                    if (markErrorSettingEntity.markErrorDifinitionEntity.GetErrorJudgeType(markError.MarkErrorNumber) == ErrorJudgeType.markDigitError)
                    { 
                        return markError;
                    }
                }
            }

            // Null tells SetValueEntityToControl to fall back to the default maxDigit
            // preselection.
            return null;
        }

        /// <summary>
        /// 進路希望フォーマットエラーおよび進路希望欄判定桁数桁数エラー
        /// </summary>
        /// <param name="markErrorSettingEntity"></param>
        /// <param name="scannedDataEntity"></param>
        /// <param name="dgvDigit"></param>
        private void SetFutureCourseMarkError(ref MarkErrorSettingEntity markErrorSettingEntity, ScannedDataEntity scannedDataEntity, DataGridView dgvDigit)
        {
            // colName and bashiName persist across iterations, so a code column and a "合否" column
            // must come before the columns that use them; until then they are empty.
            string colName = "";
            string bashiName = "";

            // false is passed here, unlike the true used for duplication, so this list may differ.
            IEnumerable<string> displayNames = scannedDataEntity.GetColumnDisplayNames(false);
            foreach (string displayName in displayNames)
            {
                // Groupを取得する
                var group = scannedDataEntity.GetGroups(displayName).FirstOrDefault();
                // Columns without a group or mark category are skipped.
                if (group != null)
                {
                    // マーク分類情報を取得する
                    DataRow row = scannedDataEntity.GetMarkCategory(Convert.ToInt32(group.Field<object>("groupID"))).FirstOrDefault();
                    if (row != null)
                    {
                        // The group type is treated as bit flags and tested with &.
                        MarkGroupType markGroupType = (MarkGroupType)Convert.ToInt32(row.Field<object>("markGroupType"));

                        // Only enquete-flagged columns are handled; those also flagged number are
                        // code columns.
                        if ((markGroupType & MarkGroupType.enquete) == MarkGroupType.enquete)
                        {
                            if ((markGroupType & MarkGroupType.number) == MarkGroupType.number)
                            {
                                // 希望コード
                                colName = displayName;

                                // コンボボックスにカラム名に対して、桁数エラー設定されているものを取得する。
                                foreach (DataGridViewRow dgvRow in dgvDigit.Rows)
                                {
                                    // The grid row for this column supplies its min and max; if no
                                    // row matches, no error is set.
                                    if (dgvRow.Cells[dgvcColumnName.Name].Value.ToString() == displayName)
                                    {
                                        int minDigit = Convert.ToInt32(dgvRow.Cells[dgvcMinDigit.Name].Value.ToString());
                                        int maxDigit;

                                        // The no-limit entry becomes -1, as in
                                        // SetValueControlToEntity.
                                        if (dgvRow.Cells[dgvcMaxDigit.Name].Value.ToString() == "上限なし")
                                        {
                                            maxDigit = -1;
                                        }
                                        else
                                        {
                                            maxDigit = Convert.ToInt32(dgvRow.Cells[dgvcMaxDigit.Name].Value.ToString());
                                        }

                                        // The code column passes its own name as both the display
                                        // name and colName.
                                        markErrorSettingEntity.SetFutureCourseMarkError0(displayName, "進路希望欄マークエラー", colName, minDigit, maxDigit);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // 合否ラジオボタン
                                if (displayName.Contains("合否"))
                                {
                                    // Remembered for a later "入学" column.
                                    bashiName = displayName;
                                }

                                // 入学辞退ラジオボタン
                                if (displayName.Contains("入学"))
                                {
                                    // Columns containing "入学" get the variant that also takes the
                                    // remembered "合否" column.
                                    markErrorSettingEntity.SetFutureCourseMarkError2(displayName, "進路希望欄マークエラー", colName, bashiName);
                                }
                                else
                                {
                                    // Other enquete columns are linked only to the latest code
                                    // column.
                                    markErrorSettingEntity.SetFutureCourseMarkError1(displayName, "進路希望欄マークエラー", colName);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region dgvDigit_CellEnter
        /// <summary>
        /// DataGridViewのセル入力フォーカスが当たった場合のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvDigit_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dataGridView = (DataGridView)sender;
            // Column type is checked, so only the two digit combo columns react.
            var cell = dataGridView.Columns[e.ColumnIndex];
            if (cell is DataGridViewComboBoxColumn)
            {
                // F4 opens the combo box dropdown as soon as the cell is entered, saving an extra
                // click.
                SendKeys.Send("{F4}");
            }
        }
        #endregion
    }
    #endregion
}
