/*
 * Loads or builds mark-error settings for one save directory of scanned sheets, turns the scanned
 * data into a display table, and checks each non-deleted row against each configured error.
 * Failing cells are kept in markErrorTypeDict under (sheetOrderNumber, column display name), and
 * per-type tallies go into errorCountTable. The constructor sets these up in a fixed order:
 * settings (also attached to scannedDataEntity), display table, count table, error map, then
 * custom output files. Later calls read the map and the tallies to color cells, list errors and
 * build image panels, and ReCreateMarkErrorTable rebuilds both after edits. Free-part images can
 * also be exported into Word documents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Core;
using Definition;
using static Definition.Enums;
using Microsoft.VisualBasic;


namespace CommonConfirmerBL
{
    /// <summary>
    /// 読込結果を確認するクラス
    /// </summary>
    public class CorrectingManager
    {
        #region 変数
        /// <summary>
        /// 配列だけでデータベースの情報を丸々保持したデータ
        /// </summary>
        protected ScannedDataEntity scannedDataEntity;

        /// <summary>
        /// 帳票情報
        /// </summary>
        protected SheetInfoEntity sheetInfoEntity;

        /// <summary>
        /// エラーの種類を格納したテーブル
        /// </summary>
        protected Dictionary<Tuple<int, string>, MarkErrorSetting> markErrorTypeDict;

        /// <summary>
        /// 重複エラーリスト
        /// エラーの重複判定に使用する列は決まっているのでtargetColumn列は必要ない
        /// </summary>
        protected DataTable duplicationErrorTable;

        /// <summary>
        /// 検出されたエラーの総数
        /// </summary>
        protected DataTable errorCountTable;

        /// <summary>
        /// Created empty on the first GetGroupSetting call; later calls return the same instance.
        /// </summary>
        protected DataTable groupSettingTable;

        /// <summary>
        /// データベースのカラム名
        /// </summary>
        protected IList<string> columnDisplayNames;

        /// <summary>
        /// キーの表示名
        /// </summary>
        protected IList<string> keyColumnDisplayNames;

        /// <summary>
        /// 表示用に加工済みのデータテーブル
        /// </summary>
        protected DataTable displayScannedDataTable;

        /// <summary>
        /// 現在表示中の読込シートの保存先ディレクトリパス
        /// </summary>
        protected string currentSaveDirectoryPath;

        /// <summary>
        /// ScannedData.mdbのパス
        /// </summary>
        protected string connStringScannedData;

        /// <summary>
        /// Built by the constructor through CreateMarkErrorSettingEntity and also assigned to
        /// scannedDataEntity, so both hold one settings object. The markErrorDifinitionEntity
        /// property reads through it, so it has to be set before CreateErrorCountTable runs.
        /// </summary>
        protected Definition.MarkErrorSettingEntity markErrorSettingEntity;

        /// <summary>
        /// Timers created anew on each GetNoMarkImages call. They add up time across its loop and
        /// are printed to the console when it finishes.
        /// </summary>
        private Stopwatch sw1;
        private Stopwatch sw2;
        private Stopwatch sw3;

        /// <summary>
        /// Dereferences markErrorSettingEntity on every read. It therefore throws
        /// NullReferenceException while that field is still null, as it is after the protected
        /// parameterless constructor.
        /// </summary>
        protected MarkErrorDifinitionEntity markErrorDifinitionEntity { get { return markErrorSettingEntity.markErrorDifinitionEntity; } }

        /// <summary>
        /// 読取シートが使用している設定ファイルを格納するためのパス
        /// </summary>
        public IEnumerable<string> useSheetTypes { get; protected set; }
        #endregion 変数

        /// <summary>
        /// ユーザーが確認を行った未読取位置のリスト
        /// </summary>
        public List<Tuple<int, string>> UserCheckedNomarkAreas { get; set; }

        /// <summary>
        /// Leaves every field null. A derived class using it must set the settings, display table,
        /// count table, column name lists and error map itself before calling members that read
        /// them.
        /// </summary>
        protected CorrectingManager()
        {
        }

        /// <summary>
        /// ImageManagerの代わりに表示用に加工済みのDataTableを持っておく。表示順変更時の混乱を避けるため。
        /// </summary>
        /// <param name="currentSaveDirectoryPath"></param>
        /// <param name="scannedDataEntity"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <param name="sheetTypes"></param>
        public CorrectingManager(string currentSaveDirectoryPath,
            ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<string> sheetTypes)
        {
            // Milliseconds since construction began are printed at labelled checkpoints, so the
            // cost of each stage shows on the console.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            Console.WriteLine("2-0:" + sw.ElapsedMilliseconds.ToString());

            // The sheet types are kept for callers. They also decide which custom setting folders
            // are copied during settings creation and at the end of construction.
            useSheetTypes = sheetTypes;
            this.scannedDataEntity = scannedDataEntity;
            this.sheetInfoEntity = sheetInfoEntity;
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;

            Console.WriteLine("2-1:" + sw.ElapsedMilliseconds.ToString());

            //markErrorSettingEntityを作成
            markErrorSettingEntity = CreateMarkErrorSettingEntity(this.currentSaveDirectoryPath, this.scannedDataEntity, sheetTypes);
            // The scanned data entity gets the very same settings object, so changes made through
            // either reference are seen by both.
            this.scannedDataEntity.markErrorSettingEntity = this.markErrorSettingEntity;

            Console.WriteLine("2-2:" + sw.ElapsedMilliseconds.ToString());

            // Besides returning the table, this fills columnDisplayNames and keyColumnDisplayNames
            // through out parameters. GetMarkErrors sorts by the first list, and ChangeCellValue
            // and UpdateKeyValue use the second.
            displayScannedDataTable = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable(this.scannedDataEntity, this.currentSaveDirectoryPath,
                out columnDisplayNames, out keyColumnDisplayNames);

            // Column visibility from the sheet definition is applied only when at least one row
            // exists; an empty table keeps its default visibility.
            if (displayScannedDataTable.Rows.Count > 0)
            {
                DisplayScannedDataTableCreator.SetColumnVisibleBySheetInfo(ref displayScannedDataTable, this.sheetInfoEntity);

                Console.WriteLine("2-3:" + sw.ElapsedMilliseconds.ToString());

            }

            // The count table must exist before the error map. CreateErrorTable copies it,
            // recounts on the copy and writes the counts back row by row into this same table.
            errorCountTable = CreateErrorCountTable(sheetTypes, markErrorDifinitionEntity);
            markErrorTypeDict = CreateErrorTable(displayScannedDataTable, ref errorCountTable);
            Console.WriteLine("2-4:" + sw.ElapsedMilliseconds.ToString());

            // Runs last and copies only files that are not already in the save directory, so
            // output mapping files already there are kept.
            PutCustomOutputMappingFiles(sheetTypes, currentSaveDirectoryPath);
        }

        /// <summary>
        /// <see cref="ScannedDataEntity"/>の実体を返す。
        /// </summary>
        /// <returns>
        /// <see cref="ScannedDataEntity"/>実体。
        /// </returns>
        public ScannedDataEntity GetScannedDataEntity()
        {
            // Returns the held instance itself, so changes a caller makes through it are seen by
            // this manager as well.
            return scannedDataEntity;
        }

        public SheetInfoEntity GetSheetInfoEntity()
        {
            return sheetInfoEntity;
        }

        public IList<string> GetKeyColumnDisplayNames()
        {
            return keyColumnDisplayNames;
        }

        /// <summary>
        /// Opens a separate ScannedDataEntity over the given connection string with the SQLite
        /// backend; the scannedDataEntity field is left as it is.
        /// </summary>
        protected ScannedDataEntity GetScannedDataEntityFromDB(string connectionStringScannedData)
        {
            return new Definition.ScannedDataEntity(
                connectionStringScannedData, Core.BaseDAO.DBType.SQLite);
        }

        /// <summary>
        /// Settings already in the save directory take precedence. Otherwise, when at least one
        /// sheet was read, each sheet type's files in the user config folder
        /// CustomSetting/markErrorSetting/&lt;sheet type&gt; are copied in, overwriting same-named
        /// files, and loading is retried after each sheet type; the first successful load is
        /// returned. If none succeeds, defaults are built from the scanned data and saved as XML,
        /// so the next construction takes the first branch. With zero sheets an empty, unsaved
        /// entity is returned.
        /// </summary>
        protected MarkErrorSettingEntity CreateMarkErrorSettingEntity(string currentDirectoryPath,
            ScannedDataEntity scannedDataEntity, IEnumerable<string> sheetTypes)
        {
            //markErrorSettingEntityのインスタンスを作る
            MarkErrorSettingEntity markErrorSettingEntity = new MarkErrorSettingEntity();

            //保存先ディレクトリにある設定xmlファイルから値を読み込む
            bool b = markErrorSettingEntity.LoadFromXml(currentDirectoryPath);

            //markErrorSetting.xmlがあったらReturn
            if (b)
            {
                // Returning here skips the custom-setting copy entirely, so files in the user
                // config folder do not refresh a settings file that already exists.
                return markErrorSettingEntity;
            }

            //読取シートがある場合のみ設定を作る
            if (scannedDataEntity.GetSheetCount() > 0)
            {
                // Because loading is retried inside the loop, sheet types earlier in sheetTypes
                // win. Once their copied files give a loadable settings file, later sheet types
                // are neither copied nor consulted.
                foreach (string item in sheetTypes)
                {
                    string customsettingMarkErrorSettingPath = Path.Combine(Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "CustomSetting", "markErrorSetting"), item);
                    if (Directory.Exists(customsettingMarkErrorSettingPath))
                    {
                        IEnumerable<string> csfiles = Directory.GetFiles(customsettingMarkErrorSettingPath);

                        foreach (string file in csfiles)
                        {
                            // A file with the same name already in the save directory is
                            // overwritten.
                            File.Copy(file, Path.Combine(currentDirectoryPath, Path.GetFileName(file)), true);
                        }
                    }

                    //エラー設定が存在するかを改めて判定
                    b = markErrorSettingEntity.LoadFromXml(currentDirectoryPath);
                    if (b)
                    {
                        return markErrorSettingEntity;
                    }
                }

                //xmlファイルがなかった場合はデフォルト値を作る
                SetDefaultSetting(ref markErrorSettingEntity, scannedDataEntity);

                markErrorSettingEntity.SaveToXml(currentDirectoryPath);
            }

            return markErrorSettingEntity;
        }

        /// <summary>
        /// Builds default settings in three steps. Columns whose group type matches 0x0201 or
        /// numMark get digit and format errors chosen by read type. Key columns get one shared
        /// duplication error. Then every column from GetColumnDisplayNames(false) gets errors
        /// chosen by its mark group type and read type. For each column only the first group row
        /// and that group's first mark category row are used, and columns lacking either are
        /// skipped.
        /// </summary>
        private void SetDefaultSetting(ref Definition.MarkErrorSettingEntity markErrorSettingEntity, Definition.ScannedDataEntity scannedDataEntity)
        {
            //groupset_marktypeが0x0201:513と0x0080:128の場合は
            //カラム名を列挙する
            IEnumerable<string> columnNames = scannedDataEntity.GetColumnNamesByMarkGroupType((MarkGroupType)0x0201, MarkGroupType.numMark);
            foreach (string columnName in columnNames)
            {
                //カラムごとにgroup一行を取得
                DataRow groupRow = scannedDataEntity.GetGroups(columnName).FirstOrDefault();
                if (groupRow != null)
                {
                    DataRow markCategoryRow = scannedDataEntity.GetMarkCategory(Convert.ToInt32(groupRow.Field<object>("groupID"))).FirstOrDefault();
                    if (markCategoryRow != null)
                    {
                        // The read type decides where the digit limits come from: barcode and QR
                        // lengths come from the sheet definition, and everything else from the
                        // mark categories.
                        ReadType readType = (ReadType)Convert.ToInt64(markCategoryRow.Field<object>("readType"));
                        switch (readType)
                        {
                            //バーコードの場合、設定された長さから開始文字と終了文字列の長さを引く
                            case ReadType.barcode_NW7:
                            case ReadType.barcode_CODE39:
                            case ReadType.barcode_CODE39_checkDigit:
                                DataRow markCategoryBarcodeNW7Row = sheetInfoEntity.GetMarkCategoryBarcodeNW7(Convert.ToInt32(markCategoryRow["markCategoryID"]));
                                // A null decordedStringLength counts as 0, which selects the
                                // open-ended branch below.
                                int maxDigitForBarcode = Convert.ToInt32(markCategoryBarcodeNW7Row["decordedStringLength"] == DBNull.Value ? 0 : Convert.ToInt32(markCategoryBarcodeNW7Row["decordedStringLength"]));
                                if (maxDigitForBarcode > 0)
                                {
                                    string startString = string.IsNullOrEmpty(markCategoryBarcodeNW7Row.Field<string>("startString")) ? "" : markCategoryBarcodeNW7Row.Field<object>("startString").ToString();
                                    string endString = string.IsNullOrEmpty(markCategoryBarcodeNW7Row.Field<string>("endString")) ? "" : markCategoryBarcodeNW7Row.Field<object>("endString").ToString();
                                    // The start and end strings are part of the stored length but
                                    // not of the value, so they are subtracted. A length of 10
                                    // with one-character start and end strings gives exactly 8
                                    // digits, because min and max are set equal.
                                    maxDigitForBarcode = maxDigitForBarcode - startString.Length - endString.Length;
                                    int minDigit = maxDigitForBarcode;
                                    int maxDigit = maxDigitForBarcode;

                                    markErrorSettingEntity.SetMarkDigitError(columnName, minDigit, maxDigit, "桁数エラー");
                                }
                                else
                                {
                                    // A maximum of -1 turns off the upper bound in
                                    // CheckMarkDigitError. With a minimum of 1, only a value
                                    // holding nothing but question marks, or nothing at all,
                                    // fails.
                                    int minDigit = 1;
                                    int maxDigit = -1;
                                    markErrorSettingEntity.SetMarkDigitError(columnName, minDigit, maxDigit, "桁数エラー");

                                }
                                break;

                            case ReadType.qrcode:
                                DataRow markCategoryQRcodeRow = sheetInfoEntity.GetMarkCategoryQRcode(Convert.ToInt32(markCategoryRow["markCategoryID"]));
                                // Same null handling as in the barcode case. A QR length of 20
                                // allows 1 to 20 characters rather than an exact count.
                                int maxDigitForQRcode = Convert.ToInt32(markCategoryQRcodeRow["decodedStringLength"] == DBNull.Value ? 0 : Convert.ToInt32(markCategoryQRcodeRow["decodedStringLength"]));
                                if (maxDigitForQRcode > 0)
                                {
                                    int minDigit = 1;
                                    int maxDigit = maxDigitForQRcode;

                                    markErrorSettingEntity.SetMarkDigitError(columnName, minDigit, maxDigit, "桁数エラー");
                                }
                                else
                                {
                                    int minDigit = 1;
                                    int maxDigit = -1;
                                    markErrorSettingEntity.SetMarkDigitError(columnName, minDigit, maxDigit, "桁数エラー");

                                }
                                break;

                            default:
                                //グループとカテゴリからマークの最大桁数を取得
                                int maxMarkDigit = GetMaxDigit(columnName, scannedDataEntity);
                                //最小桁数を取得
                                int minMarkDigit = GetMinDigit(columnName, scannedDataEntity);
                                //読み取り値が最小桁数より小さいか、または最大桁数より大きかったら桁数エラーを発生させる
                                markErrorSettingEntity.SetMarkDigitError(columnName, minMarkDigit, maxMarkDigit, "桁数エラー");
                                break;
                        }


                        //マーク書式
                        markErrorSettingEntity.SetFormatError(columnName, markCategoryRow.Field<string>("markFormat"), "フォーマットエラー");

                        // When the raw readType value equals 4, the column also gets a
                        // multi-selection error, which CheckMultiSelectionForDigitalMark tests.
                        if (Convert.ToInt32(markCategoryRow.Field<object>("readType")) == 4)
                        {
                            markErrorSettingEntity.SetDigitalMarkMultiSelectionError(columnName, true, "複数候補エラー");
                        }
                    }
                }
            }

            //重複エラーはキー列を対象にする
            IEnumerable<string> duplicatedColumnNames = scannedDataEntity.GetColumnDisplayNames(true);
            // All key columns go into one duplication setting. A duplicate key therefore flags
            // every key column of the row, and with no key columns no duplication error is set.
            if (duplicatedColumnNames.Count() > 0)
            {
                markErrorSettingEntity.SetDuplicationError(duplicatedColumnNames, true, "重複エラー");
            }

            // These two names carry over between loop iterations. Each follow-up setting therefore
            // refers to the most recent scoring column and the most recent column containing 合否
            // met earlier in the column order. With the order [scoring column, 合否 column, 入学
            // column] the 入学 setting gets both names; if the 入学 column came first, it would get
            // two empty strings.
            string factorMarkcolumnName = "";
            string factorColumnName = "";

            IEnumerable<string> columnNames1 = scannedDataEntity.GetColumnDisplayNames(false);
            foreach (string columnName in columnNames1)
            {
                //カラム名からgroup一行
                DataRow groupRow = scannedDataEntity.GetGroups(columnName).FirstOrDefault();
                if (groupRow != null)
                {
                    DataRow markCategoryRow = scannedDataEntity.GetMarkCategory(Convert.ToInt32(groupRow.Field<object>("groupID"))).FirstOrDefault();
                    if (markCategoryRow != null)
                    {
                        MarkGroupType markGroupType = (MarkGroupType)Convert.ToInt64(markCategoryRow.Field<object>("markGroupType"));
                        ReadType readType = ((ReadType)Convert.ToInt64(markCategoryRow.Field<object>("readType")));
                        // The message bit is tested before numMark, so a column with both bits is
                        // treated as a message column.
                        if ((markGroupType & MarkGroupType.message) == MarkGroupType.message)
                        {
                            if ((markGroupType & MarkGroupType.scoring) == MarkGroupType.scoring)
                            {
                                factorMarkcolumnName = columnName;
                                int maxDigit = GetMaxDigit(columnName, scannedDataEntity);
                                int minDigit = GetMinDigit(columnName, scannedDataEntity);

                                markErrorSettingEntity.SetFutureCourseMarkError0(columnName, "進路希望欄マークエラー", factorMarkcolumnName, minDigit, maxDigit);
                            }
                            else
                            {
                                // A column containing 合否 still gets a setting below:
                                // SetFutureCourseMarkError1, unless its name also contains 入学.
                                if (columnName.Contains("合否"))
                                {
                                    factorColumnName = columnName;
                                }

                                if (columnName.Contains("入学"))
                                {
                                    markErrorSettingEntity.SetFutureCourseMarkError2(columnName, "進路希望欄マークエラー", factorMarkcolumnName, factorColumnName);
                                }
                                else
                                {
                                    markErrorSettingEntity.SetFutureCourseMarkError1(columnName, "進路希望欄マークエラー", factorMarkcolumnName);
                                }

                            }
                        }
                        else if ((markGroupType & MarkGroupType.numMark) == MarkGroupType.numMark)
                        {
                            // Only textBox and checkBox correct types are handled. Any other type
                            // throws NotImplementedException, which propagates out of the
                            // constructor while defaults are being built.
                            CorrectType correctType = sheetInfoEntity.GetMarkCategoryCorrectType(columnName);
                            switch (correctType)
                            {
                                case CorrectType.textBox:
                                    string parentColumnName = sheetInfoEntity.GetParentColumnNameForFreeField(columnName);
                                    markErrorSettingEntity.SetBlankFreeField(columnName, parentColumnName, true, "記述欄未入力エラー");

                                    break;

                                case CorrectType.checkBox:
                                    break;

                                default:
                                    throw new NotImplementedException();

                            }
                        }
                        else
                        {
                            // Columns read by tesseract get a blank check and a format check with
                            // their own labels; all other read types get blank and multiple-mark
                            // checks.
                            if (readType == ReadType.tesseract)
                            {
                                //空欄エラー
                                markErrorSettingEntity.SetNoMarkError(columnName, true, "採点マーク空欄エラー");
                                //フォーマットエラー
                                markErrorSettingEntity.SetFormatError(columnName, markCategoryRow.Field<string>("markFormat"), "採点マークエラー");
                            }
                            else
                            {
                                //空欄エラー
                                markErrorSettingEntity.SetNoMarkError(columnName, true, "空欄エラー");
                                //マルチエラー
                                markErrorSettingEntity.SetMultiMarkError(columnName, true, "マルチマークエラー");
                            }
                        }

                    }

                }
            }
        }

        /// <summary>
        /// 最大桁数を取ってくる
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private int GetMaxDigit(string columnName, Definition.ScannedDataEntity scannedDataEntity)
        {
            // For each group of the column, the maximum digits of its mark categories are summed,
            // and the largest group sum is returned; a column with no groups gives 0. Groups whose
            // categories allow 2+1 and 4 digits give max(3, 4) = 4.
            List<int> lst = new List<int>();

            var groups = scannedDataEntity.GetGroups(columnName);
            foreach (DataRow group in groups)
            {
                var markCategories = scannedDataEntity.GetMarkCategory(Convert.ToInt32(group.Field<object>("groupID")));
                int digit = 0;
                foreach (DataRow markCategory in markCategories)
                {
                    digit += scannedDataEntity.GetMaxDigit(Convert.ToInt32(markCategory.Field<object>("markCategoryID")));
                }

                lst.Add(digit);
            }

            return lst.DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// 最小桁数を取ってくる
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private int GetMinDigit(string columnName, Definition.ScannedDataEntity scannedDataEntity)
        {
            // Uses the same per-group sums as GetMaxDigit, built from minimum digits, but returns
            // the smallest sum. Groups summing to 3 and 1 give 1, and no groups gives 0.
            List<int> lst = new List<int>();

            var groups = scannedDataEntity.GetGroups(columnName);
            foreach (DataRow group in groups)
            {
                var markCategories = scannedDataEntity.GetMarkCategory(Convert.ToInt32(group.Field<object>("groupID")));
                int digit = 0;
                foreach (DataRow markCategory in markCategories)
                {
                    digit += scannedDataEntity.GetMinDigit(Convert.ToInt32(markCategory.Field<object>("markCategoryID")));
                }

                lst.Add(digit);
            }

            return lst.DefaultIfEmpty(0).Min();
        }

        /// <summary>
        /// 出席管理のチェック
        /// </summary>
        public DataTable checkAttendanceAndRemoveRow(Definition.ScannedDataEntity scannedDataEntity, DataTable displayDatatable, attendanceSetting target, XControler xControlerAttendanceSetting)
        {
            // Without an attendance settings document the table is returned unchanged.
            if (xControlerAttendanceSetting == null)
            {
                return displayDatatable;
            }

            // rowNumber renumbers only the rows that are kept. With three rows where the second is
            // removed, the first row and the former third row get 1 and 2.
            int rowNumber = 1;
            bool removeFlag = false;
            for (int i = 0; i < displayDatatable.Rows.Count; i++)
            {

                DataRow dr = displayDatatable.Rows[i];
                // For each row, the groups of its sheet are checked. Only groups whose first mark
                // category is a mark area are examined, and within them only categories carrying a
                // checkAttribute option.
                int sheetOrderNumber = Convert.ToInt32(dr.Field<object>("sheetOrderNumber"));
                Dictionary<DataRow, string> localCellValue = scannedDataEntity.GetCellValue(sheetOrderNumber);
                foreach (DataRow localGroupCategoryRow in localCellValue.Keys)
                {
                    DataRow[] markCategory = scannedDataEntity.GetMarkCategory((int)localGroupCategoryRow.Field<long>("groupID"));
                    if (markCategory.Count() > 0 && (int)ReadType.markArea == (int)(markCategory.First().Field<long>("readType")))
                    {
                        for (int j = 0; j < markCategory.Length; j++)
                        {
                            int iMarkCategory = (int)markCategory[j].Field<long>("markCategoryID");
                            string[] checkValues = scannedDataEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, iMarkCategory, "checkAttribute");
                            if (checkValues.Count() > 0)
                            {
                                string localCellCheckName = markCategory[j].Field<string>("displayName");
                                // The cell text is converted to narrow characters under Japanese
                                // locale 1041, so a full-width digit becomes half-width before the
                                // single-digit test below.
                                string checkColumnValue = Strings.StrConv(dr.Field<string>(localCellCheckName), Microsoft.VisualBasic.VbStrConv.Narrow, 1041);
                                if (checkColumnValue.Length > 0 && checkColumnValue != "" && System.Text.RegularExpressions.Regex.IsMatch(checkColumnValue, @"^[\d]$"))
                                {
                                    // The node looked up is named attendance_ plus the digit. Its
                                    // child named after target decides: the text disallow removes
                                    // the row.
                                    var tempBarcodeTemplateNode = xControlerAttendanceSetting.getTargetSingleNode("attendance_" + checkColumnValue);
                                    if (tempBarcodeTemplateNode != null)
                                    {
                                        string temp = tempBarcodeTemplateNode.SelectSingleNode(target.ToString()).FirstChild.Value;
                                        if (temp == "disallow")
                                        {
                                            removeFlag = true;
                                            // This break leaves only the category loop. The check
                                            // below then removes the row and leaves the group
                                            // loop.
                                            break;
                                        }
                                    }

                                }
                            }
                        }

                        if (removeFlag)
                        {
                            displayDatatable.Rows.RemoveAt(i);
                            // Decrementing i keeps the next row, which has moved down into index
                            // i, from being skipped.
                            i--;
                            break;
                        }
                    }
                }

                // A removed row is skipped here because the flag is still set, so no field is
                // written to the detached row.
                if (!removeFlag)
                {
                    dr.SetField<int>("rowNumber", rowNumber);
                    rowNumber++;

                }
                // Reset so the next row starts unflagged.
                removeFlag = false;
            }

            return displayDatatable;
        }


        /// <summary>
        /// 編集用DataTableの取得
        /// </summary>
        /// <returns></returns>
        public DataTable GetDisplayScannedDataTable()
        {
            return displayScannedDataTable;
        }

        /// <summary>
        /// エラーの集計テーブルを返す
        /// </summary>
        /// <returns></returns>
        public DataTable GetErrorCountTable()
        {
            return errorCountTable;
        }

        /// <summary>
        /// すべてのエラー件数の合計
        /// </summary>
        /// <returns></returns>
        public int GetTotalErrorCount()
        {
            // Sums errorCount over every row of the count table, including rows whose isChecked is
            // false.
            EnumerableRowCollection<DataRow> query = errorCountTable.AsEnumerable().Select(row => row);

            int count = 0;
            foreach (DataRow row in query)
            {
                count += Convert.ToInt32(row.Field<object>("errorCount"));
            }

            return count;
        }

        private CorrectStateType GetCorrectState(int sheetOrderNumber, string columnDisplayName)
        {
            return scannedDataEntity.GetCorrectState(sheetOrderNumber, columnDisplayName);
        }


        #region エラーチェック

        /// <summary>
        /// 読込シートデータからエラー格納テーブルを作成
        /// ・検証対象カラム数　2000カラム程度
        /// ・レコード数　200シート程度
        /// ・検証項目　10種類程度
        /// 
        /// </summary>
        /// <param name="displayScannedDataTable"></param>
        /// <param name="errorCountTable"></param>
        /// <returns></returns>
        protected virtual Dictionary<Tuple<int, string>, MarkErrorSetting> CreateErrorTable(DataTable displayScannedDataTable, ref DataTable errorCountTable)
        {
            // Counting runs on a copy whose counts are reset to 0, so totals are recomputed from
            // nothing and reach errorCountTable only at the end. The copy keeps row order, which
            // the index-by-index write-back depends on.
            DataTable workErrorCountTable = errorCountTable.Copy();
            ResetErrorCount(ref workErrorCountTable);
            //キーは 読込シートの通し番号とカラム表示名のタプル
            Dictionary<Tuple<int, string>, MarkErrorSetting> markErrorTable = new Dictionary<Tuple<int, string>, MarkErrorSetting>();

            #region 重複エラー

            // Duplicate keys are collected once for the whole table and passed to every CheckError
            // call, rather than regrouped for each row.
            string[] duplicationErrorKeyValues = CreateDuplicationErrorKeyValues(displayScannedDataTable);

            #endregion 重複エラー

            #region エラー種類ごとに全シートをチェック
            IEnumerable<MarkErrorSetting> markErrorSettings = markErrorSettingEntity.GetMarkErrorSettings();

            // Settings are tried in the order GetMarkErrorSettings returns them. A setting is
            // skipped for a row once any of its target columns already holds a nonzero error, so
            // the earliest matching setting wins. If blank and multiple-mark errors both cover
            // column A and the blank error is found first, the multiple-mark check never runs for
            // A in that row.
            for (int rowIndex = 0; rowIndex < displayScannedDataTable.Rows.Count; rowIndex++)
            {
                DataRow targetRow = displayScannedDataTable.Rows[rowIndex];
                // Rows marked deleted in the table but not yet accepted are skipped and get no
                // entries.
                if (targetRow.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                int sheetOrderNumber = Convert.ToInt32(targetRow.Field<object>("sheetOrderNumber"));

                foreach (MarkErrorSetting markErrorSetting in markErrorSettings)
                {
                    IEnumerable<string> targetColumnNames = markErrorSetting.TargetColumNames;

                    //対象カラムに既にエラーが付いているかをチェックする
                    bool alreadyErrored = false;

                    foreach (string colName in targetColumnNames)
                    {
                        Tuple<int, string> key = new Tuple<int, string>(sheetOrderNumber, colName);
                        if (markErrorTable.ContainsKey(key))
                        {
                            if (markErrorTable[key].MarkErrorNumber != 0)
                            {
                                alreadyErrored = true;
                                break;
                            }
                        }
                    }

                    if (alreadyErrored)
                    {
                        continue;
                    }

                    //新規ならチェックを行う
                    IEnumerable<MarkErrorSetting> settings = CheckError(displayScannedDataTable, rowIndex, markErrorSetting,
                        duplicationErrorKeyValues, markErrorSettingEntity);

                    //エラーが見つかった場合
                    foreach (MarkErrorSetting markErrorSettingObj in settings)
                    {
                        // The count goes up once per found setting, not once per column: a setting
                        // covering three columns adds 1.
                        AddErrorCount(ref workErrorCountTable, markErrorSettingObj.MarkErrorNumber);
                        //見つかったエラーを登録
                        foreach (string colName in markErrorSettingObj.TargetColumNames)
                        {
                            Tuple<int, string> key = new Tuple<int, string>(sheetOrderNumber, colName);
                            // Every target column of the found setting is registered, so each of
                            // those cells reports the same setting.
                            markErrorTable.Add(key, markErrorSettingObj);
                        }
                    }
                }
            }

            //エラーカウントを書き戻す
            for (int i = 0; i < errorCountTable.Rows.Count; i++)
            {
                // Counts are copied back by row index into the existing table, so its other
                // columns, such as isChecked, keep their values.
                errorCountTable.Rows[i]["errorCount"] = workErrorCountTable.Rows[i]["errorCount"];
            }

            return markErrorTable;
            #endregion
        }

        /// <summary>
        /// 未採点LIST用エラーカウントとエラーLISTの作成
        /// </summary>
        /// <param name="displayScannedDataTable"></param>
        public void ReCreateMarkErrorTable(DataTable displayScannedDataTable)
        {
            // Call this after cells change. The error map is replaced and the counts are
            // recomputed, so colors and error lists match the current values.
            markErrorTypeDict = CreateErrorTable(displayScannedDataTable, ref errorCountTable);
        }

        protected virtual string GetImageDirectoryPath(DataRow imageFileRow)
        {
            // Virtual so derived managers can store images elsewhere. This version asks the
            // scoring path creator for the image directory with no read error.
            var saveDirectoryPathCreator = new SheetSaveDirectoryPathCreatorForScoring();
            return saveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(
                imageFileRow,
                currentSaveDirectoryPath,
                scannedDataEntity, ReadErrorType.NoError, SheetSaveDirectoryPathCreator.FileType.Image);
        }

        /// <summary>
        /// エラー数カウントを加算する
        /// ・addCountの値によってエラー数をカウントする数が違うので引数に入れてる
        /// </summary>
        /// <param name="errorCountTable"></param>
        /// <param name="errorType"></param>
        /// <param name="addCount"></param>
        protected void AddErrorCount(ref DataTable errorCountTable, long errorType,
            int addCount = 1)
        {
            // Adds addCount to each count row whose markErrorType equals errorType exactly, not by
            // bit overlap. UpdateMarkError passes -1 to take one away.
            List<string> errorTypeNameList = new List<string>();

            //error種類と一致
            var rows = errorCountTable.AsEnumerable().Where(row => row.Field<long>("markErrorType") == errorType);
            foreach (var row in rows)
            {
                row.SetField("errorCount", Convert.ToInt32(row.Field<object>("errorCount")) + addCount);
            }

            //errortypeNameリストと一致
            var rows1 = errorCountTable.AsEnumerable().Where(row => errorTypeNameList.Contains(row.Field<string>("errorTypeName")));
            foreach (DataRow row in rows1)
            {
                row.SetField("errorCount", Convert.ToInt32(row.Field<object>("errorCount")) + addCount);
            }
        }

        /// <summary>
        ///  エラー集計テーブルを作る
        /// </summary>
        /// <param name="sheetTypes"></param>
        /// <param name="markErrorDifinitionEntity"></param>
        /// <returns></returns>
        protected DataTable CreateErrorCountTable(IEnumerable<string> sheetTypes, MarkErrorDifinitionEntity markErrorDifinitionEntity)
        {
            //エラーテーブルを作る
            DataTable errorTable = markErrorDifinitionEntity.GetMarkErrorInfoTable();
            // The definition's error info table gets two columns: isChecked, starting true for
            // every error type, and errorCount, starting at 0.
            errorTable.Columns.Add("isChecked", typeof(bool));
            errorTable.Columns.Add("errorCount", typeof(int));

            foreach (DataRow row in errorTable.Rows)
            {
                row.SetField<string>(
                    "isChecked", true.ToString());
                row.SetField<int>("errorCount", 0);
            }

            return errorTable;
        }


        /// <summary>
        /// errorCountTableに入ってるすべてのエラーのカウントを0に戻す
        /// </summary>
        /// <param name="targetErrorCountTable"></param>
        protected void ResetErrorCount(ref DataTable targetErrorCountTable)
        {
            foreach (DataRow row in targetErrorCountTable.Rows)
            {
                row.SetField<int>("errorCount", 0);
            }
        }

        /// <summary>
        /// セルの色を返す
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="sheetOrderNumber"></param>
        /// <param name="columnDisplayName"></param>
        /// <returns></returns>
        public Color GetCellColor(DataTable sourceTable, int sheetOrderNumber, string columnDisplayName)
        {
            // A cell whose state is notFind is gray, whatever error is recorded for it.
            CorrectStateType correctState =
                scannedDataEntity.GetCorrectState(sheetOrderNumber, columnDisplayName);

            if (correctState == CorrectStateType.notFind)
            {
                return Color.LightGray;
            }

            MarkErrorSetting markError = GetCellError(sheetOrderNumber, columnDisplayName);
            // A cell with no map entry counts as error 0, so it is colored by its correction state
            // alone.
            long errorType = (markError == null) ? 0 : markError.MarkErrorNumber;
            var markGroupType = sheetInfoEntity.GetMarkGroupType(columnDisplayName);

            return GetColor(errorType, correctState, markGroupType);
        }

        /// <summary>
        /// 結果画面タブにセルの色を返す
        /// </summary>
        /// <param name="errorType"></param>
        /// <param name="correctState"></param>
        /// <returns></returns>
        private Color GetColor(long errorType, CorrectStateType correctState, MarkGroupType markGroupType)
        {
            // Without an error, white is the default. RGB 173,216,230 marks a corrected cell, and
            // marks a confirmed cell only in a digitalScoring group.
            if (errorType == 0)
            {
                switch (correctState)
                {
                    case CorrectStateType.notChanged:
                        return Color.White;

                    case CorrectStateType.confirmed:
                        if ((markGroupType & MarkGroupType.digitalScoring) == MarkGroupType.digitalScoring)
                        {
                            return Color.FromArgb(173, 216, 230);
                        }
                        else
                        {
                            return Color.White;
                        }

                    case CorrectStateType.corrected:
                        return Color.FromArgb(173, 216, 230);
                }

                return Color.White;
            }
            else
            {
                //errorCountTableから対象のエラーを取得
                IEnumerable<DataRow> errorTypes =
                    errorCountTable.AsEnumerable().Where(row => (int)row.Field<long>("markErrorType") == errorType);

                //該当するエラーがあれば色を返す
                if (errorTypes.Count() > 0)
                {
                    // With an error, its count row supplies the colors while its isChecked flag is
                    // on: cellColor while unedited, cellColorChecked once confirmed or corrected.
                    // When the flag is off the cell looks error-free and only a corrected cell is
                    // colored. An error number with no count row gives white.
                    DataRow markErrorRow = errorTypes.First();
                    if (Convert.ToBoolean(markErrorRow.Field<object>("isChecked")))
                    {
                        switch (correctState)
                        {
                            case CorrectStateType.notChanged:
                                return markErrorRow.Field<Color>("cellColor");

                            case CorrectStateType.confirmed:
                            case CorrectStateType.corrected:
                                return markErrorRow.Field<Color>("cellColorChecked");
                        }
                    }
                    else
                    {
                        //そのエラーがチェックされていない場合
                        switch (correctState)
                        {
                            case CorrectStateType.notChanged:
                            case CorrectStateType.confirmed:
                                return Color.White;

                            case CorrectStateType.corrected:
                                return Color.FromArgb(173, 216, 230);
                        }
                    }
                }
            }

            return Color.White;
        }

        /// <summary>
        /// Returns the error recorded for the cell, or null when there is none. An entry may still
        /// carry error number 0 after UpdateMarkError, and color and list code treat that as no
        /// error.
        /// </summary>
        public MarkErrorSetting GetCellError(int sheetOrderNumber, string columnDisplayName)
        {
            Tuple<int, string> key1 = new Tuple<int, string>(sheetOrderNumber, columnDisplayName);
            if (markErrorTypeDict.ContainsKey(key1))
            {
                return markErrorTypeDict[key1];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The row and column indexes are resolved against the table passed in. The lookup
        /// therefore follows that table's current row and column order, not the display table's.
        /// </summary>
        public object GetCellProparty(string propertyName, DataTable displayTable, int rowIndex, int columnIndex)
        {
            int sheetOrderNumber = Convert.ToInt32(displayTable.Rows[rowIndex]["sheetOrderNumber"]);
            string columnDisplayName = displayTable.Columns[columnIndex].ColumnName;

            return scannedDataEntity.GetCellProparty(propertyName, sheetOrderNumber, columnDisplayName);
        }

        /// <summary>
        /// エラーチェック
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="rowIndex"></param>
        /// <param name="markErrorSetting"></param>
        /// <param name="duplicationErrorKeyValues"></param>
        /// <param name="markErrorSettingEntity"></param>
        /// <returns></returns>
        protected virtual IEnumerable<MarkErrorSetting> CheckError(DataTable sourceTable, int rowIndex,
            MarkErrorSetting markErrorSetting, string[] duplicationErrorKeyValues, MarkErrorSettingEntity markErrorSettingEntity)
        {
            // The judge type comes from the error definition for the setting's number. At most one
            // setting is returned: the first failing check returns immediately, and an empty list
            // means no error.
            var judgeType = markErrorDifinitionEntity.GetErrorJudgeType(markErrorSetting.MarkErrorNumber);
            IEnumerable<string> columnNames = markErrorSetting.TargetColumNames;
            var result = new List<MarkErrorSetting>();

            switch (judgeType)
            {
                //マーク単独で判定できるエラーをチェック
                case ErrorJudgeType.noMarkError:
                case ErrorJudgeType.multiMarkError:
                case ErrorJudgeType.markCountError:
                case ErrorJudgeType.markDigitError:
                case ErrorJudgeType.markRangeError:
                case ErrorJudgeType.markFormatError:
                case ErrorJudgeType.multiSelectionForDigitalMark:
                case ErrorJudgeType.matchValueError:
                case ErrorJudgeType.markDigitErrorForDescriptionType:   //記述欄用
                    // Columns absent from the table are skipped. A column that is present but has
                    // no stored cell ends the whole check with no error, leaving later columns
                    // unchecked.
                    foreach (string colName in columnNames)
                    {
                        if (!sourceTable.Columns.Contains(colName))
                        {
                            continue;
                        }
                        // decodedValue is the text shown in the table and cellValue is the raw
                        // stored value. Digit and format checks use the first; the other checks
                        // use the second.
                        string decodedValue = sourceTable.Rows[rowIndex][colName].ToString();
                        int sheetOrderNumber = int.Parse(sourceTable.Rows[rowIndex]["sheetOrderNumber"].ToString());
                        DataRow cell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, colName);
                        if (cell == null)
                        {
                            //SQLで作った列名はdataRowには入ってないからreturn
                            return result;
                        }
                        string cellValue = cell.Field<string>("cellValue");
                        CorrectType correctType = sheetInfoEntity.GetMarkCategoryCorrectType(colName);

                        switch (judgeType)
                        {
                            //空欄チェック
                            case ErrorJudgeType.noMarkError:
                                if (CheckNoMarkError(cellValue, correctType))
                                {
                                    result.Add(markErrorSetting);
                                    return result;
                                }
                                break;

                            //複数マークチェック
                            case ErrorJudgeType.multiMarkError:
                                if (CheckMultiMarkError(cellValue))
                                {
                                    result.Add(markErrorSetting);
                                    return result;
                                }
                                break;

                            //マーク数チェック
                            case ErrorJudgeType.markCountError:
                                // The option strings are parsed with int.Parse, which throws
                                // FormatException on non-numeric text. The same holds for the
                                // digit and range limits below.
                                int minMarkCount = int.Parse(markErrorSetting.GetOptionValue("MinMarkCount"));
                                int maxMarkCount = int.Parse(markErrorSetting.GetOptionValue("MaxMarkCount"));
                                if (CheckMarkCountError(cellValue, minMarkCount, maxMarkCount))
                                {
                                    result.Add(markErrorSetting);
                                    return result;
                                }
                                break;

                            //マーク桁チェック
                            case ErrorJudgeType.markDigitError:
                                int minMarkDigit = int.Parse(markErrorSetting.GetOptionValue("MinMarkDigit"));
                                int maxMarkDigit = int.Parse(markErrorSetting.GetOptionValue("MaxMarkDigit"));
                                if (CheckMarkDigitError(decodedValue, minMarkDigit, maxMarkDigit))
                                {
                                    result.Add(markErrorSetting);
                                    return result;
                                }
                                break;

                            case ErrorJudgeType.markDigitErrorForDescriptionType:
                                int minMarkDigit1 = int.Parse(markErrorSetting.GetOptionValue("MinMarkDigit"));
                                int maxMarkDigit1 = int.Parse(markErrorSetting.GetOptionValue("MaxMarkDigit"));
                                if (CheckMarkDigitErrorForDescriptionType(decodedValue, minMarkDigit1, maxMarkDigit1))
                                {
                                    result.Add(markErrorSetting);
                                    return result;
                                }
                                break;

                            //マーク範囲チェック
                            case ErrorJudgeType.markRangeError:
                                int minMarkRange = int.Parse(markErrorSetting.GetOptionValue("MinMarkRange"));
                                int maxMarkRange = int.Parse(markErrorSetting.GetOptionValue("MaxMarkRange"));
                                if (CheckMarkRangeError(cellValue, minMarkRange, maxMarkRange))
                                {
                                    result.Add(markErrorSetting);
                                    return result;
                                }
                                break;

                            //マークの書式エラー
                            case ErrorJudgeType.markFormatError:
                                // A value failing the pattern gets a second chance. It is decoded
                                // through StringConvertor, using the configured pattern directory
                                // and the entity's convert setting, and only a value failing both
                                // tests is an error. With pattern ^\d+$, a shown value that the
                                // converter turns into digits passes.
                                string regexPattern = markErrorSetting.GetOptionValue("RegexPattern");
                                if (CheckMarkFormatError(decodedValue, regexPattern))
                                {
                                    string stringConverterDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath",""),
                                    ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
                                    StringConvertor convertor =
                                        new StringConvertor(stringConverterDirectoryPath,
                                        scannedDataEntity.GetStringConvertSetting());
                                    string encodeValue = convertor.Decode(decodedValue, colName);

                                    if (CheckMarkFormatError(encodeValue, regexPattern))
                                    {
                                        result.Add(markErrorSetting);
                                        return result;
                                    }
                                }
                                break;

                            //マークマッチ値チェック
                            case ErrorJudgeType.matchValueError:
                                string matchValue;
                                try
                                {
                                    matchValue = markErrorSetting.GetOptionValue("MatchValue");
                                }
                                catch (NullReferenceException)
                                {
                                    // A NullReferenceException from the option lookup falls back
                                    // to an empty match value, so any non-empty cell then fails.
                                    matchValue = "";
                                }
                                //matchValueと読取値が一致しない場合
                                if (CheckMatchValueError(cellValue, matchValue))
                                {
                                    result.Add(markErrorSetting);
                                    return result;
                                }
                                break;

                            case ErrorJudgeType.multiSelectionForDigitalMark:
                                if (CheckMultiSelectionForDigitalMark(cellValue))
                                {
                                    result.Add(markErrorSetting);
                                    return result;
                                }
                                break;
                            default:
                                continue;
                        }
                    }
                    break;

                //重複エラー
                case ErrorJudgeType.duplicationError:
                    DataRow row = sourceTable.Rows[rowIndex];
                    // The row's key is an error only if CreateDuplicationErrorKeyValues found it
                    // in two or more rows.
                    if (JudgeDuplicationError(row, duplicationErrorKeyValues))
                    {
                        result.Add(markErrorSetting);
                        return result;
                    }
                    break;

                //ある他の列の値によって、指定の列にマークが書かれていないかいるかをチェックする
                case ErrorJudgeType.markErrorRequirement:
                    // The target column's shown text is compared with the configured value, and a
                    // missing column counts as no match. The branch taken picks
                    // RequirementMarkErrorID_True or _False; if that ID is not configured, there
                    // is no error.
                    string targetColName = markErrorSetting.GetOptionValue("RequirementTargetColumnName");
                    string targetValue = markErrorSetting.GetOptionValue("RequirementTargetValue");

                    long requirementErrorID;
                    if (sourceTable.Columns.Contains(targetColName) ? sourceTable.Rows[rowIndex][targetColName].ToString() == targetValue : false)
                    {
                        if (markErrorSetting.ContainsOptionKey("RequirementMarkErrorID_True"))
                        {
                            requirementErrorID = Convert.ToInt64(markErrorSetting.GetOptionValue("RequirementMarkErrorID_True"));
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (markErrorSetting.ContainsOptionKey("RequirementMarkErrorID_False"))
                        {
                            requirementErrorID = Convert.ToInt64(markErrorSetting.GetOptionValue("RequirementMarkErrorID_False"));
                        }
                        else
                        {
                            break;
                        }
                    }

                    MarkErrorSetting requirementError = markErrorSettingEntity.GetMarkErrorSetting(requirementErrorID);
                    // The referenced error is rerun on this setting's target columns with the
                    // referenced number and options. If it fails, this requirement setting itself
                    // is recorded, so its own number is what gets counted and colored.
                    MarkErrorSetting tempError = new MarkErrorSetting(markErrorSetting.TargetColumNames, requirementError.MarkErrorNumber, requirementError.optionValues);

                    //新たに作ったMarkErrorSettingでチェックし、エラーがあれば元の設定を結果に入れる
                    if (CheckError(sourceTable, rowIndex, tempError, duplicationErrorKeyValues, markErrorSettingEntity).Any())
                    {
                        result.Add(markErrorSetting);
                        return result;
                    }

                    break;

                case ErrorJudgeType.markErrorRequirement2:
                    // Same selection as markErrorRequirement, but on failure the temporary setting
                    // is returned. The referenced error's number is then what gets counted and
                    // shown for the cell.
                    var requirementTargetColumnName = markErrorSetting.GetOptionValue("RequirementTargetColumnName");
                    var requirementTargetValue = markErrorSetting.GetOptionValue("RequirementTargetValue");

                    long requirementErrorID2;
                    if (sourceTable.Columns.Contains(requirementTargetColumnName) ? sourceTable.Rows[rowIndex][requirementTargetColumnName].ToString() == requirementTargetValue : false)
                    {
                        if (markErrorSetting.ContainsOptionKey("RequirementMarkErrorID_True"))
                        {
                            requirementErrorID2 = Convert.ToInt64(markErrorSetting.GetOptionValue("RequirementMarkErrorID_True"));
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (markErrorSetting.ContainsOptionKey("RequirementMarkErrorID_False"))
                        {
                            requirementErrorID2 = Convert.ToInt64(markErrorSetting.GetOptionValue("RequirementMarkErrorID_False"));
                        }
                        else
                        {
                            break;
                        }
                    }

                    MarkErrorSetting requirementError2 = markErrorSettingEntity.GetMarkErrorSetting(requirementErrorID2);
                    MarkErrorSetting tempError2 = new MarkErrorSetting(markErrorSetting.TargetColumNames, requirementError2.MarkErrorNumber, requirementError2.optionValues);

                    //新たに作ったMarkErrorSettingでチェックし、エラーがあればそれを結果に入れる
                    if (CheckError(sourceTable, rowIndex, tempError2, duplicationErrorKeyValues, markErrorSettingEntity).Any())
                    {
                        result.Add(tempError2);
                        return result;
                    }
                    break;

                case ErrorJudgeType.blankFreeField:
                    // Columns are looked up as in the single-mark checks: absent columns are
                    // skipped, and a missing stored cell ends the check without error.
                    foreach (var colName in columnNames)
                    {
                        if (!sourceTable.Columns.Contains(colName))
                        {
                            continue;
                        }
                        string decodedValue1 = sourceTable.Rows[rowIndex][colName].ToString();
                        int sheetOrderNumber1 = int.Parse(sourceTable.Rows[rowIndex]["sheetOrderNumber"].ToString());
                        DataRow cell1 = scannedDataEntity.GetScannedDataCell(sheetOrderNumber1, colName);
                        if (cell1 == null)
                        {
                            //SQLで作った列名はdataRowには入ってないからreturn
                            return result;
                        }
                        var cellValue = cell1.Field<string>("cellValue");
                        CorrectType correctType = sheetInfoEntity.GetMarkCategoryCorrectType(colName);

                        // NoMark2 only tests cells still unedited (notChanged). Any corrected
                        // cell passes even if it is blank.
                        var cellState = (CorrectStateType)Convert.ToInt64(cell1["cellState"]);
                        if (cellState == CorrectStateType.notChanged)
                        {
                            if (CheckNoMarkError(cellValue, correctType))
                            {
                                result.Add(markErrorSetting);
                                return result;
                            }
                        }
                    }
                    break;
            }


            return result;
        }

        protected string[] CreateDuplicationErrorKeyValues(DataTable displayScannedDataTable)
        {
            // Keys shared by at least two non-deleted rows. Rows with keys A, B, A give [A].
            IEnumerable<string> dupulicatedKeys = displayScannedDataTable.AsEnumerable().Where(
                row => row.RowState != DataRowState.Deleted).GroupBy(
                row => row.Field<string>("key")).Where(g => g.Count() >= 2).Select(g => g.Key);
            return dupulicatedKeys.ToArray();
        }

        /// <summary>
        /// errorCountTableから
        /// 指定されたエラー種類を満たしているTYPEを配列にして返す
        /// </summary>
        /// <param name="markErrorType"></param>
        /// <returns></returns>
        public Tuple<long, ErrorJudgeType>[] GetMarkErrorJudgeType(long markErrorType)
        {
            // The argument is read as a bit set. Each count row whose type shares a bit with it is
            // returned with its judge type, in table order. With 6, rows of types 2 and 4 match;
            // zero or a negative value gives an empty array.
            if (markErrorType > 0)
            {
                DataTable markErrorTable = errorCountTable;
                var rows = markErrorTable.AsEnumerable().Where(
                    row => (markErrorType & row.Field<long>("markErrorType")) != 0).OrderBy(
                    row => markErrorTable.Rows.IndexOf(row));

                var lst = new List<Tuple<long, ErrorJudgeType>>();

                foreach (DataRow row in rows)
                {
                    var item = new Tuple<long, ErrorJudgeType>(
                        row.Field<long>("markErrorType"),
                        row.Field<ErrorJudgeType>("judgeType"));
                    lst.Add(item);
                }
                return lst.ToArray();
            }
            else
            {
                return new Tuple<long, ErrorJudgeType>[0];
            }
        }

        /// <summary>
        /// 未採点エラーをチェック
        /// </summary>
        /// <param name="cellValue"></param>
        /// <param name="correctType"></param>
        /// <returns></returns>
        protected bool CheckNoMarkError(string cellValue, CorrectType correctType)
        {
            // null is blank for every correct type. For a textBox, question marks in both widths
            // are removed first, so "?" alone counts as blank there but not for other types.
            if (cellValue == null)
            {
                return true;
            }
            if (correctType == CorrectType.textBox)
            {
                cellValue = cellValue.Replace("？", "").Replace("?", "");
            }
            return cellValue.Length == 0;
        }

        /// <summary>
        /// 複数マークエラーをチェック
        /// </summary>
        /// <param name="cellValue"></param>
        /// <returns></returns>
        protected bool CheckMultiMarkError(string cellValue)
        {
            // Half- and full-width vertical bars and asterisks all count as a multiple mark.
            return cellValue.Contains('|') || cellValue.Contains('｜') || cellValue.Contains('*') || cellValue.Contains('＊');
        }


        protected bool CheckMarkCountError(string cellValue, int minMarkCount, int maxMarkCount)
        {
            // An empty value is not a mark count error; blanks are left to the blank check.
            if (string.IsNullOrEmpty(cellValue))
            {
                return false;
            }
            int markCount = 0;
            // The count is the number of pieces split on either bar width, so "1|3|5" gives 3 and
            // "2" gives 1. Both limits are inclusive: with limits 1 to 2, "1|3|5" fails.
            var splitedValue = cellValue.Split('|', '｜');
            markCount = splitedValue.Length;
            return markCount < minMarkCount || maxMarkCount < markCount;
        }

        protected bool CheckMarkDigitError(string cellValue, int minMarkDigit, int maxMarkDigit)
        {

            // Question marks in both widths are not counted, so "12?4" has 3 digits and fails a
            // minimum of 4. A negative maximum disables the upper bound, which is what the -1
            // defaults rely on.
            int digit = cellValue.Replace("？", "").Replace("?", "").Length;

            if (digit < minMarkDigit)
            {
                return true;
            }
            else if (maxMarkDigit < digit && 0 <= maxMarkDigit)
            {
                return true;
            }
            return false;
        }

        protected bool CheckMarkDigitErrorForDescriptionType(string cellValue, int minMarkDigit, int maxMarkDigit)
        {


            // Unlike CheckMarkDigitError, every character counts, question marks included, so
            // "12?4" has 4 digits.
            int digit = cellValue.Length;

            if (digit < minMarkDigit)
            {
                return true;
            }
            else if (maxMarkDigit < digit && 0 <= maxMarkDigit)
            {
                return true;
            }
            return false;
        }
        protected bool CheckMarkRangeError(string cellValue, int minMarkRange, int maxMarkRange)
        {
            int value;
            // The limits are inclusive: with 1 to 5, both 1 and 5 pass and 6 fails.
            if (int.TryParse(cellValue, out value))
            {
                return value < minMarkRange || maxMarkRange < value;
            }
            else
            {
                // A value that is not an integer is flagged as a range error.
                return true;
            }
        }

        protected bool CheckKanaConversionError(string cellValue)
        {
            // Returns true when the value contains no ASCII letter: "123" gives true and "a1"
            // gives false.
            bool isMatch = Regex.IsMatch(cellValue, "[A-Za-z]+");
            return !isMatch;
        }

        protected bool CheckMarkFormatError(string cellValue, string regexPattern)
        {
            // An empty value is no format error; blanks are judged by the blank check.
            if (string.IsNullOrEmpty(cellValue))
            {
                return false;
            }
            //読取値を正規表現に当てはめて合致していなければtrue
            bool isMatch = Regex.IsMatch(cellValue, regexPattern);
            // Regex.IsMatch accepts a match anywhere in the value unless the pattern is anchored,
            // so the pattern \d accepts "a1".
            return !isMatch;
        }
        protected bool CheckMatchValueError(string cellValue, string matchValue)
        {
            // Exact ordinal comparison, so differences in case or character width count as
            // mismatches.
            return cellValue != matchValue;
        }

        protected bool CheckMultiSelectionForDigitalMark(string cellvalue)
        {
            // Both parentheses must appear somewhere in the value, as in "(1,2)". One alone is no
            // error.
            if (cellvalue.Contains("(") && cellvalue.Contains(")"))
            {
                return true;
            }
            else
                return false;
        }

        protected bool JudgeDuplicationError(DataRow targetRow, string[] duplicationErrorKeyValues)
        {
            string key = targetRow.Field<string>("key");
            // A key that is empty or made only of '-' characters never counts as a duplicate.
            if (string.IsNullOrEmpty(key.Replace("-", "")))
            {
                return false;//全部nullは重複エラーにしない
            }
            return duplicationErrorKeyValues.Contains(key);
        }

        /// <summary>
        /// Returns the sheet numbers of every non-deleted row sharing the key of the given sheet,
        /// that sheet included, ordered by rowNumber. First throws InvalidOperationException when
        /// no non-deleted row has that sheet number.
        /// </summary>
        public int[] GetDuplicationRowSheetOrderNumber(DataTable displayTable, int sheetOrderNumber)
        {
            //対象行のキー
            IEnumerable<string> keys = displayTable.AsEnumerable()
             .Where(row => row.RowState != DataRowState.Deleted)
             .Where(row => Convert.ToInt32(row.Field<object>("sheetOrderNumber")) == sheetOrderNumber)
             .Select(row => row.Field<string>("key"));
            string key = keys.First();
            //キーが一致する行
            IEnumerable<int> desSheetOrderNumbers = displayTable.AsEnumerable()
               .Where(row => row.RowState != DataRowState.Deleted)
               .Where(row => row.Field<string>("key") == key)
               .OrderBy(row => Convert.ToInt32(row.Field<object>("rowNumber")))
               .Select(row => Convert.ToInt32(row.Field<object>("sheetOrderNumber")));
            return desSheetOrderNumbers.ToArray();
        }

        /// <summary>
        /// セルの値を修正する
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="sourceTable"></param>
        /// <param name="sheetOrderNumber"></param>
        /// <param name="columnDisplayName"></param>
        /// <param name="newDecodeValue">デコードされた読取値</param>
        public virtual void ChangeCellValue(string newValue, DataTable sourceTable, int sheetOrderNumber,
            string columnDisplayName, string newDecodeValue)
        {
            DataRow scannedDataCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnDisplayName);
            int groupID = (int)scannedDataCell.Field<long>("groupID");
            ReadType rederType = scannedDataEntity.GetReadType(groupID);
            CellValueConverter convertor = CellValueConverterFactory.NewCellValueConverter(rederType);
            string convertedValue = convertor.CellValueConvert(newValue);

            string filter = "sheetOrderNumber = " + sheetOrderNumber.ToString();

            // The display row is found by sheetOrderNumber; indexing [0] throws when no row
            // matches.
            DataRow row = sourceTable.Select(filter)[0];
            // The table shows newValue while the entity stores newDecodeValue below, so the two
            // can differ. The error map and counts are not rechecked here; ReCreateMarkErrorTable
            // does that.
            row.SetField<string>(columnDisplayName, newValue);


            //キーだったら重複チェックのためのキー用列にセット
            if (keyColumnDisplayNames != null && keyColumnDisplayNames.Contains(columnDisplayName))
            {
                // Editing a key column recomputes the row's key column, which
                // CreateDuplicationErrorKeyValues groups on.
                DisplayScannedDataTableCreator.SetKeyValue(ref row, scannedDataEntity, keyColumnDisplayNames);
            }

            scannedDataEntity.SetCellValue(columnDisplayName, sheetOrderNumber, newDecodeValue);
        }
        public void ChangeToConfirmed(DataTable sourceTable, int sheetOrderNumber, string columnDisplayName)
        {
            DataRow scannedDataCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnDisplayName);
            // Only an unedited cell becomes confirmed. A corrected cell keeps its state, so
            // confirming never turns a correction back into a mere confirmation.
            CorrectStateType state = (CorrectStateType)scannedDataCell.Field<long>("cellState");

            //データベース書き換え
            if (state == CorrectStateType.notChanged)
            {
                scannedDataEntity.SetCellState(columnDisplayName, sheetOrderNumber, CorrectStateType.confirmed);
            }
        }

        /// <summary>
        /// Moves one count from the old error type to the new one and replaces the map entry; error
        /// number 0 means no error and is never counted. Replacing error 2 with a 0 setting lowers
        /// type 2 by one and leaves an entry that GetColor treats as no error.
        /// </summary>
        protected void UpdateMarkError(MarkErrorSetting newMarkError, int sheetOrderNumber, string columnDisplayName)
        {
            MarkErrorSetting oldMarkError = GetCellError(sheetOrderNumber, columnDisplayName);
            if (oldMarkError != null && oldMarkError.MarkErrorNumber != 0)
            {
                AddErrorCount(ref errorCountTable, oldMarkError.MarkErrorNumber, -1);
            }
            if (newMarkError.MarkErrorNumber != 0)
            {
                AddErrorCount(ref errorCountTable, newMarkError.MarkErrorNumber, 1);
            }
            SetMarkError(newMarkError, sheetOrderNumber, columnDisplayName);

        }

        /// <summary>
        /// Inserts or replaces the entry, so an existing key does not cause a throw.
        /// </summary>
        private void SetMarkError(MarkErrorSetting newMarkErrorSetting, int sheetOrderNumber, string columnName)
        {
            Tuple<int, string> key = new Tuple<int, string>(sheetOrderNumber, columnName);
            if (markErrorTypeDict.ContainsKey(key))
            {
                markErrorTypeDict[key] = newMarkErrorSetting;
            }
            else
            {
                markErrorTypeDict.Add(key, newMarkErrorSetting);
            }

        }

        /// <summary>
        /// PicturePanelに表示する未採点画像を取得する
        /// </summary>
        /// <param name="checkCheckedError"></param>
        /// <param name="errorPatternTable"></param>
        /// <param name="pictureBoxDoubleClickEvent"></param>
        /// <param name="readSheetType"></param>
        /// <returns></returns>
        public IEnumerable<PicturePanelItemBase> GetNoMarkImages(
            bool checkCheckedError, DataTable errorPatternTable, EventHandler pictureBoxDoubleClickEvent, Definition.Enums.readSheettype readSheetType)
        {
            sw1 = new Stopwatch();
            sw2 = new Stopwatch();
            sw3 = new Stopwatch();
            // Both flags are OR-ed bit sets of checked error types whose judge type overlaps the
            // blank or the requirement check. A cell is included when its error number shares any
            // bit with them.
            long checkErrorTypeFlag = GetCheckErrorTypeFromErrorCountTable(errorPatternTable, ErrorJudgeType.noMarkError);
            long checkErrorTypeFlag1 = GetCheckErrorTypeFromErrorCountTable(errorPatternTable, ErrorJudgeType.markErrorRequirement);
            IEnumerable<MarkErrorCell> markErrortypeDataRows = GetMarkErrorRows(checkErrorTypeFlag | checkErrorTypeFlag1);

            var dt = new DataTable();
            dt.Columns.Add("maxJudgeValue", typeof(double));
            dt.Columns.Add("picturePanelItem", typeof(PicturePanelItem));

            foreach (MarkErrorCell markErrorTypeDataRow in markErrortypeDataRows)
            {
                DataRow scannedDataCell = scannedDataEntity.GetScannedDataCell(
                    markErrorTypeDataRow.SheetOrderNumber, markErrorTypeDataRow.ColumnName);
                int imageFileOrderNumber = (int)scannedDataCell.Field<long>("imageFileOrderNumber");
                int groupID = (int)scannedDataCell.Field<long>("groupID");

                if (!checkCheckedError)
                {//チェック画面以外は信頼済み以外のみ出力
                    // Outside the check screen, cells whose state is not 0 are left out.
                    if (scannedDataCell.Field<long>("cellState") != 0)
                    {

                        continue;
                    }
                }

                DataRow imageFileRow = scannedDataEntity.GetImageFile(imageFileOrderNumber);
                int scannedDataPageID = (int)imageFileRow.Field<long>("scannedDataPageID");
                DataRow scannedDataPageRow = scannedDataEntity.GetScannedDataPage(scannedDataPageID);
                int angle = (int)scannedDataPageRow.Field<long>("angle");
                string sheetType = scannedDataPageRow.Field<string>("sheetType");
                // Image rows with an empty file name give no panel; the state filter above has
                // already run.
                if (imageFileRow.Field<string>("fileName") == "")
                {
                    continue;
                }
                string imageFilePath =
                    Path.Combine(
                    GetImageDirectoryPath(imageFileRow),
                    imageFileRow.Field<string>("fileName"));

                sw1.Start();
                double maxJudgeValue = 0;// 軽量化でスルー
                sw1.Stop();

                sw2.Start();
                // The panel is built from the parts of the group's mark categories, at most one
                // part per category.
                DataRow[] parts = GetParts(groupID);
                sw2.Stop();

                DataRow[] adjustPoints = scannedDataEntity.GetImageAdjustPoint(imageFileOrderNumber);
                DataRow sheetRow = sheetInfoEntity.GetSheet(scannedDataPageRow.Field<string>("sheetType"));
                DataRow[] orginalAdjustPoints = sheetInfoEntity.GetAdjustPoint(imageFileRow.Field<string>("identifierValue"), sheetRow.Field<long>("ID"));
                DataRow pageRow = sheetInfoEntity.GetSheetPage(scannedDataPageRow.Field<string>("identifierValue"));
                float pageWidth = Convert.ToSingle(pageRow.Field<object>("width"));
                float pageHeight = Convert.ToSingle(pageRow.Field<object>("height"));

                // The adjuster is built from the definition's adjust points, those stored for this
                // image and the page size, so part rectangles can be placed on the scanned
                // picture.
                LocationAdjuster adjuster =
                    LocationAdjuster.NewLocationAdjuster(orginalAdjustPoints, adjustPoints, pageWidth, pageHeight, scannedDataEntity.isFrameLess);
                sw3.Start();
                PicturePanelItem item = new PicturePanelItem(
                    markErrorTypeDataRow.SheetOrderNumber, markErrorTypeDataRow.ColumnName, imageFilePath,
                    parts, angle, adjuster, pictureBoxDoubleClickEvent, scannedDataEntity.isFrameLess);
                sw3.Stop();
                var row1 = dt.NewRow();
                row1.SetField<double>("maxJudgeValue", maxJudgeValue);
                row1.SetField<PicturePanelItem>("picturePanelItem", item);
                dt.Rows.Add(row1);
            }


            // Every maxJudgeValue is 0, so this stable ordering keeps the order in which cells
            // came from the error map.
            IEnumerable<PicturePanelItem> src =
                from row in dt.AsEnumerable()
                orderby row.Field<double>("maxJudgeValue") descending
                select row.Field<PicturePanelItem>("picturePanelItem");

            Console.WriteLine("sw1 " + sw1.Elapsed.ToString(@"mm\:ss\.fff"));
            Console.WriteLine("sw2 " + sw2.Elapsed.ToString(@"mm\:ss\.fff"));
            Console.WriteLine("sw3 " + sw3.Elapsed.ToString(@"mm\:ss\.fff"));

            return src.ToArray();
        }

        /// <summary>
        /// 勤怠用チェック画面の画像を取得する
        /// </summary>
        /// <param name="checkCheckedError"></param>
        /// <param name="errorPatternTable"></param>
        /// <param name="pictureBoxDoubleClickEvent"></param>
        /// <returns></returns>
        public IEnumerable<PicturePanelItemBase> GetNoMarkImagesForKintai(
            bool checkCheckedError, DataTable errorPatternTable, EventHandler pictureBoxDoubleClickEvent)
        {
            // Only checked error types with a blank-check judge type are gathered here.
            long checkErrorTypeFlag = GetCheckErrorTypeFromErrorCountTable(errorPatternTable, ErrorJudgeType.noMarkError);
            IEnumerable<MarkErrorCell> markErrortypeDataRows = GetMarkErrorRows(checkErrorTypeFlag);



            // Holds groupID + sheetOrderNumber * 10000 for every group already bundled: sheet 3
            // with group 12 gives 30012. The key stays distinct only while group IDs are below
            // 10000.
            var sameGroupJoined = new List<int>();


            List<PicturePanelItemBase> result = new List<PicturePanelItemBase>();


            foreach (var markErrortypeDataRow in markErrortypeDataRows)
            {
                int sheetOrderNumber = markErrortypeDataRow.SheetOrderNumber;
                string columnName = markErrortypeDataRow.ColumnName;

                DataRow scannedDataCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                int imageFileOrderNumber = (int)scannedDataCell.Field<long>("imageFileOrderNumber");
                int groupID = (int)scannedDataCell.Field<long>("groupID");

                if (sameGroupJoined.Contains(groupID + sheetOrderNumber * 10000))
                {
                    //何もしない
                }
                else
                {

                    DataRow imageFileRow = scannedDataEntity.GetImageFile(imageFileOrderNumber);
                    int scannedDataPageID = (int)imageFileRow.Field<long>("scannedDataPageID");
                    DataRow scannedDataPageRow = scannedDataEntity.GetScannedDataPage(scannedDataPageID);
                    int angle = (int)scannedDataPageRow.Field<long>("angle");
                    string sheetType = scannedDataPageRow.Field<string>("sheetType");
                    string imageFilePath =
                        Path.Combine(
                        GetImageDirectoryPath(imageFileRow),
                        imageFileRow.Field<string>("fileName"));

                    // This state filter applies only to the cell that starts a bundle. Cells whose
                    // group was already bundled are skipped above, whatever their state.
                    if (!checkCheckedError)
                    {//チェック画面以外は信頼済み以外のみ出力
                        if (scannedDataCell.Field<long>("cellState") != 0)
                        {

                            continue;
                        }
                    }


                    // Each correct group with an error yields one panel item that bundles every
                    // group in it, all taken from the same page image.
                    DataRow[] groups = scannedDataEntity.GetGroupsInSameCorrectGroup(groupID);
                    DataRow[] adjustPoints = scannedDataEntity.GetImageAdjustPoint(imageFileOrderNumber);
                    DataRow sheetRow = sheetInfoEntity.GetSheet(scannedDataPageRow.Field<string>("sheetType"));
                    DataRow[] orginalAdjustPoints = sheetInfoEntity.GetAdjustPoint(imageFileRow.Field<string>("identifierValue"), sheetRow.Field<long>("ID"));
                    DataRow pageRow = sheetInfoEntity.GetSheetPage(scannedDataPageRow.Field<string>("identifierValue"));
                    float pageWidth = Convert.ToSingle(pageRow.Field<object>("width"));
                    float pageHeight = Convert.ToSingle(pageRow.Field<object>("height"));

                    LocationAdjuster adjuster =
                            LocationAdjuster.NewLocationAdjuster(orginalAdjustPoints, adjustPoints, pageWidth, pageHeight, scannedDataEntity.isFrameLess);

                    //同じ採点グループの画像をまとめる

                    var group_result = new List<PicturePanelItemBase>();

                    // Each group in the correct group becomes one item built from this same image
                    // and adjuster, and every one of those group IDs is marked as done for this
                    // sheet.
                    foreach (DataRow group in groups)
                    {
                        int gp_id = (int)group.Field<long>("groupID");
                        sameGroupJoined.Add(gp_id + sheetOrderNumber * 10000);
                        string diplay_name = group.Field<string>("displayName");
                        DataRow[] parts = GetParts(gp_id);

                        PicturePanelItemBase item = new PicturePanelItem(
                            sheetOrderNumber, diplay_name, imageFilePath,
                            parts, angle, adjuster, pictureBoxDoubleClickEvent, scannedDataEntity.isFrameLess);

                        group_result.Add(item);
                    }

                    var kintaiPanelItem = new PicturePanelItemForKintai(group_result);

                    result.Add(kintaiPanelItem);
                }
            }

            return result;
        }

        /// <summary>
        /// エラーカウントテーブルから指定した種類のエラーが対象だったすべてのエラーを足して返す
        /// </summary>
        /// <param name="errorCountTable"></param>
        /// <param name="judgeErrorType"></param>
        /// <returns></returns>
        private int GetCheckErrorTypeFromErrorCountTable(DataTable errorCountTable,
            ErrorJudgeType judgeErrorType = ErrorJudgeType.allError)
        {
            // Collects checked count rows whose judgeType shares a bit with judgeErrorType and ORs
            // their markErrorType values. Checked types 1 and 4 with a matching judge type give 5;
            // an unchecked type adds nothing.
            var onlyTargetErrorRow = errorCountTable.AsEnumerable()
                .Where(
                row => Convert.ToBoolean(row.Field<object>("isChecked")) &&
                (Convert.ToInt32(row.Field<object>("judgeType")) & (int)judgeErrorType) != 0);
            int checkErrorTypeFlag = 0;
            foreach (DataRow row in onlyTargetErrorRow)
            {
                checkErrorTypeFlag |= (int)row.Field<long>("markErrorType");
            }
            return checkErrorTypeFlag;
        }

        /// <summary>
        /// 指定したエラー種類のマークエラーのセルを持ってくる
        /// </summary>
        /// <param name="checkErrorType"></param>
        /// <returns></returns>
        private IEnumerable<MarkErrorCell> GetMarkErrorRows(long checkErrorType)
        {
            // Keeps map entries whose error number shares a bit with checkErrorType, in the map's
            // enumeration order.
            List<MarkErrorCell> cells = new List<MarkErrorCell>();
            foreach (Tuple<int, string> cellAddress in markErrorTypeDict.Keys)
            {
                long markErrorType = markErrorTypeDict[cellAddress].MarkErrorNumber;
                if ((markErrorType & checkErrorType) != 0)
                {
                    cells.Add(new MarkErrorCell(cellAddress.Item1, cellAddress.Item2, markErrorType));
                }
            }
            return cells;
        }

        private int GetGroupID(int sheetOrderNumber, string columnName)
        {
            DataRow scannedDataCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
            return Convert.ToInt32(scannedDataCell.Field<object>("groupID"));
        }


        public double GetMaxJudgeValue(int groupID, int sheetOrderNumber, Definition.Enums.readSheettype readSheetType)
        {
            return scannedDataEntity.GetMaxJudgeValue(groupID, sheetOrderNumber, readSheetType);
        }

        /// <summary>
        /// PicturePanelに表示する画像1枚に含まれる部分情報を取得する
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        private DataRow[] GetParts(int groupID)
        {
            // Takes the first part of each mark category of the group; categories without parts
            // contribute nothing.
            DataRow[] caterories = scannedDataEntity.GetMarkCategory(groupID);
            List<DataRow> list = new List<DataRow>();

            foreach (DataRow row in caterories)
            {
                int markCategoryID = (int)row.Field<long>("markCategoryID");
                IList<DataRow> parts = sheetInfoEntity.GetParts(markCategoryID);

                if (parts.Count > 0)
                {
                    list.Add(parts.First());
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// 未採点表示のピクチャボックスイベントからセル情報を取得する
        /// </summary>
        /// <param name="picBox"></param>
        /// <param name="sheetOrderNumber"></param>
        /// <param name="columnName"></param>
        public void GetIndexFromImageForNoMark(
            PictureBox picBox, out int sheetOrderNumber, out string columnName)
        {
            // Only a PictureBoxWithTable carries the cell address. Any other picture box yields
            // sheet 0 and an empty column name.
            if (picBox is PictureBoxWithTable)
            {
                PictureBoxWithTable pictureBoxWithTable = (PictureBoxWithTable)picBox;
                sheetOrderNumber = Convert.ToInt32(pictureBoxWithTable.GetValue("sheetOrderNumber"));
                columnName = (string)pictureBoxWithTable.GetValue("columnName");
            }
            else
            {
                sheetOrderNumber = 0;
                columnName = string.Empty;
            }
        }



        /// <summary>
        /// 読込結果データベースの書き換えを行う
        /// </summary>
        public void UpdateScannedData()
        {
            scannedDataEntity.UpdateDataBase();
        }



        /// <summary>
        /// ScannedDataInfo.xmlのシート件数を更新する
        /// </summary>
        public void UpdateSheetCount()
        {
            // Only the first row of ScannedDataInfo.xml is read. The file is rewritten only when
            // its sheetCount differs from the entity's count.
            string workScannedDataInfoPath = Path.Combine(
            currentSaveDirectoryPath, "ScannedDataInfo.xml");

            DataTable workScannedDataInfoTable = XControler.XMLToDataTable(workScannedDataInfoPath);

            DataRow row = workScannedDataInfoTable.Rows[0];

            //データベースからシート件数を取得
            int currentSheetCount = scannedDataEntity.GetSheetCount();

            //記録されている件数と違う場合は件数を書き換える
            if (currentSheetCount != Convert.ToInt32(row.Field<object>("sheetCount")))
            {
                row.SetField<int>("sheetCount", currentSheetCount);
                XControler.DatatableToXML(workScannedDataInfoTable, workScannedDataInfoPath);
            }

        }

        public int GetSheetCount()
        {
            return scannedDataEntity.GetSheetCount();
        }

        /// <summary>
        /// Reads ScannedDataInfo.xml in the current save directory through XControler. The overload
        /// below instead reads into a fixed five-column schema and returns null for a missing file.
        /// </summary>
        public DataTable GetScannedDataInfo()
        {
            string scannedDataInfoFilePath = Path.Combine(
                currentSaveDirectoryPath, "ScannedDataInfo.xml");
            return XControler.XMLToDataTable(scannedDataInfoFilePath);
        }

        //読み込み画面用
        public DataTable GetScannedDataInfo(string scannedDataInfoPath)
        {
            // The schema is fixed before ReadXml so values load with these column types. A missing
            // file returns null rather than an empty table.
            DataTable tmp = new DataTable();
            tmp.TableName = ("ScannedDataInfo");
            tmp.Columns.Add("title", typeof(string));
            tmp.Columns.Add("sheetType", typeof(string));
            tmp.Columns.Add("creationTime", typeof(string));
            tmp.Columns.Add("sheetCount", typeof(int));
            tmp.Columns.Add("folderPath", typeof(string));
            if (File.Exists(scannedDataInfoPath))
            {
                tmp.ReadXml(scannedDataInfoPath);
                return tmp;
            }

            return null;
        }

        /// <summary>
        /// 特定の読取シートを論理削除
        /// </summary>
        /// <param name="sheetOrderNumber"></param>
        public void LogicalDelete(int sheetOrderNumber)
        {
            scannedDataEntity.LogicalDelete(sheetOrderNumber);
        }

        /// <summary>
        /// シートイメージファイルの行を返す
        /// 印刷のために呼ばれる
        /// </summary>
        /// <param name="sheetOrderNumber"></param>
        /// <returns></returns>
        public DataRow[] GetImageFiles(int sheetOrderNumber)
        {
            return scannedDataEntity.GetImageFileRows(sheetOrderNumber);
        }

        /// <summary>
        /// シートイメージファイルのパスを返す
        /// </summary>
        /// <param name="imageFile"></param>
        /// <param name="currentSaveFileDirectory"></param>
        /// <returns></returns>
        public string GetSheetImageFilePath(DataRow imageFile, string currentSaveFileDirectory)
        {
            // The path is built from the save directory, then the page's sheetType folder, then
            // the file name.
            string fileName = imageFile.Field<string>("fileName");
            DataRow scannedDataPage = scannedDataEntity.GetScannedDataPage((int)imageFile.Field<long>("scannedDataPageID"));
            string sheetType = scannedDataPage.Field<string>("sheetType");

            return Path.Combine(Path.Combine(currentSaveDirectoryPath, sheetType), fileName);
        }

        public Tuple<int, string>[] GetMarkErrors(bool checkCheckedError,
            DataTable errorPatternTable, ErrorJudgeType judgeErrorType)
        {
            // Joining with columnDisplayNames keeps only entries whose column is in that list, and
            // lets them be sorted by sheet number, then by column position. Entries (2,B), (1,C),
            // (1,A) with columns A, B, C come out as (1,A), (1,C), (2,B).
            long checkErrorTypeFlag = GetCheckErrorTypeFromErrorCountTable(errorPatternTable, judgeErrorType);
            List<Tuple<int, string>> result = new List<Tuple<int, string>>();

            //カラムの順番でソートしたいので、カラム名のリストと結合している
            IEnumerable<KeyValuePair<Tuple<int, string>, MarkErrorSetting>> temp = markErrorTypeDict.Join(columnDisplayNames,
                markErrorNum => markErrorNum.Key.Item2,
                columnDisplayName => columnDisplayName,
                (markErrorNum, columnDisplayName) => new { markErrorNum, columnDisplayName })
                .OrderBy(g => g.markErrorNum.Key.Item1)
                .ThenBy(g => columnDisplayNames.IndexOf(g.columnDisplayName))
                //Joinで作った匿名クラスから元の要素に戻す
                .Select(g => g.markErrorNum);

            foreach (KeyValuePair<Tuple<int, string>, MarkErrorSetting> markErrorNum in temp)
            {
                if ((checkErrorTypeFlag & markErrorNum.Value.MarkErrorNumber) != 0)
                {
                    int sheetOrderNumber = markErrorNum.Key.Item1;
                    string columnName = markErrorNum.Key.Item2;
                    Tuple<int, string> tag = new Tuple<int, string>(sheetOrderNumber, columnName);
                    if (!checkCheckedError)
                    {//チェック画面以外は信頼済み以外のみ出力
                        // The stored cellState is unboxed as long, so it has to be held as a long
                        // value. Outside the check screen only notChanged cells are listed.
                        CorrectStateType cellState = (CorrectStateType)(long)scannedDataEntity.GetCellProparty("cellState", sheetOrderNumber, columnName);
                        if (cellState != CorrectStateType.notChanged)
                        {

                            continue;
                        }
                    }

                    result.Add(tag);
                }
            }
            return result.ToArray();
        }

        public int GetMarkAreaCountInGroup(int groupID)
        {
            int result = 0;

            // Sums the mark areas of every mark category in the group.
            DataRow[] markCategories = scannedDataEntity.GetMarkCategory(groupID);

            foreach (DataRow markCategory in markCategories)
            {
                result += sheetInfoEntity.GetMarkAreasInMarkCategory((int)markCategory.Field<long>("markCategoryID")).Length;
            }

            return result;
        }

        /// <summary>
        /// 記述欄に余計に入っている「？」をなくす
        /// </summary>
        /// <param name="sourceValue"></param>
        /// <returns></returns>
        public string RemoveNoMarkValueString(string sourceValue)
        {
            // Removes question marks of both widths.
            return sourceValue.Replace("?", "").Replace("？", "");
        }

        /// <summary>
        /// キーを再計算しセット
        /// </summary>
        /// <param name="targetRow"></param>
        public void UpdateKeyValue(ref DataRow targetRow)
        {
            // Recomputes the key from keyColumnDisplayNames, which the constructor filled.
            DisplayScannedDataTableCreator.SetKeyValue(ref targetRow, scannedDataEntity, keyColumnDisplayNames);
        }

        /// <summary>
        /// 数値から？をなくす
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="sheetOrderNumber"></param>
        public virtual void RemoveQuestionMarkFromNumber(DataRow dataRow, long sheetOrderNumber)
        {
            // 数値（数値だけを表す文字列）から「？」を消す。
            DisplayScannedDataTableCreator.RemoveQuestionMarkFromNumber(dataRow, (IGettableNumberSetting)scannedDataEntity, scannedDataEntity, sheetOrderNumber);

        }

        /// <summary>
        /// エラー名称を返す
        /// </summary>
        /// <param name="markErrorNumber"></param>
        /// <returns></returns>
        public string GetMarkErrorName(long markErrorNumber)
        {
            return markErrorDifinitionEntity.GetMarkErrorName(markErrorNumber);
        }

        /// <summary>
        /// Returns false at the first free-part .docx in outputDirectoryPath that cannot be
        /// written, using the same part names that OutputFreePartImage writes. Returns true when
        /// every file can be written or when there are no free parts.
        /// </summary>
        public bool CheckOutputableFreePartImage(string outputDirectoryPath)
        {
            IEnumerable<DataRow> scannedDataPageRows = scannedDataEntity.GetScannedDataPages();
            foreach (DataRow scannedDataPageRow in scannedDataPageRows)
            {
                DataRow sheetPageRow = sheetInfoEntity.GetSheetPage(scannedDataPageRow.Field<string>("identifierValue"));
                //紙面定義id
                int sheetPageID = Convert.ToInt32(sheetPageRow.Field<object>("ID"));
                IEnumerable<DataRow> partRows = sheetInfoEntity.GetParts(sheetPageID, PartTypeEnum.freePart);


                foreach (DataRow partRow in partRows)
                {
                    int partInfoID = Convert.ToInt32(partRow.Field<object>("ID"));

                    string diplayName = sheetInfoEntity.GetPartName(partInfoID);

                    //出力用ファイルパス　部分情報名
                    string outputfilePath = Path.Combine(outputDirectoryPath, diplayName + ".docx");
                    if (!Core.FileControler.CheckFileWritable(outputfilePath))
                    {
                        return false;//開かれたままなので書き込めない
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 端数画像を出力する
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="outputDirectoryPath"></param>
        /// <param name="ownerForm"></param>
        public void OutputFreePartImage(DataTable sourceTable, string outputDirectoryPath, IWin32Window ownerForm)
        {
            // The work runs inside the FormLoadingRing delegate while the dialog is shown modally.
            // For each scanned page and each free part of its page definition, one Word document
            // named after the part is created. It holds the part name in 10.5 pt, then one picture
            // for each image of each non-deleted source row that belongs to that page.
            IEnumerable<DataRow> scannedDataPageRows = scannedDataEntity.GetScannedDataPages();

            using (var loadDialog = new FormLoadingRing(
                (sender, e) =>
            {
                scannedDataEntity.GetScannedDataPages();
                //読取済み用紙
                foreach (DataRow scannedDataPageRow in scannedDataPageRows)
                {
                    DataRow sheetPageRow = sheetInfoEntity.GetSheetPage(scannedDataPageRow.Field<string>("identifierValue"));
                    //紙面定義id
                    int sheetPageID = Convert.ToInt32(sheetPageRow.Field<object>("ID"));
                    //紙面定義に紐づく部分情報一覧
                    IEnumerable<DataRow> partRows = sheetInfoEntity.GetParts(sheetPageID, PartTypeEnum.freePart);
                    foreach (DataRow partRow in partRows)
                    {
                        //端数部分情報(部分情報名)
                        int partInfoID = Convert.ToInt32(partRow.Field<object>("ID"));

                        string diplayName = sheetInfoEntity.GetPartName(partInfoID);
                        //出力用ファイルパス
                        string outputfilePath = Path.Combine(outputDirectoryPath, diplayName + ".docx");

                        using (var dealer = new WordDealer())
                        {
                            try
                            {
                                dealer.StartupWordProcess(false);

                                dealer.WriteText(diplayName, 10.5f);
                                dealer.TypeParagraph();

                                foreach (DataRow sourceRow in sourceTable.Rows)
                                {
                                    if (sourceRow.RowState == DataRowState.Deleted)
                                    {
                                        continue;
                                    }
                                    int sheetOrderNumber = Convert.ToInt32(sourceRow.Field<object>("sheetOrderNumber"));
                                    IEnumerable<DataRow> imageFileRows = scannedDataEntity.GetImageFileRows(sheetOrderNumber);



                                    foreach (DataRow imageFileRow in imageFileRows)
                                    {

                                        // Only images belonging to the scanned page being
                                        // processed are added to this part's document.
                                        if (Convert.ToInt32(scannedDataPageRow.Field<object>("scannedDataPageID")) == Convert.ToInt32(imageFileRow.Field<object>("scannedDataPageID")))
                                        {
                                            int imageFileOrderNumber = Convert.ToInt32(imageFileRow.Field<object>("imageFileOrderNumber"));
                                            string imageStorageDirectoryPath = GetImageDirectoryPath(imageFileRow);

                                            string outputimageFilePath = Path.Combine(imageStorageDirectoryPath, imageFileRow.Field<string>("fileName"));

                                            IEnumerable<DataRow> orginalAdjustPoints = sheetInfoEntity.GetAdjustPoint(sheetPageID);
                                            //画像の位置調整点
                                            IEnumerable<DataRow> adjustPoints = scannedDataEntity.GetImageAdjustPoint(imageFileOrderNumber);
                                            //紙面の幅
                                            float pageWidth = Convert.ToSingle(sheetPageRow.Field<object>("width"));
                                            //紙面の高さ
                                            float pageHeight = Convert.ToSingle(sheetPageRow.Field<object>("height"));


                                            LocationAdjuster adjuster =
                                            LocationAdjuster.NewLocationAdjuster(orginalAdjustPoints, adjustPoints, pageWidth, pageHeight, scannedDataEntity.isFrameLess);



                                            float partWidth = float.Parse(partRow.Field<object>("width").ToString());
                                            float partHeight = float.Parse(partRow.Field<object>("height").ToString());

                                            // The adjuster moves the part rectangle from the
                                            // definition onto the scanned image. Only its adjusted
                                            // position is used below; the width and height stay as
                                            // defined.
                                            RectangleF p = adjuster.Adjust(new RectangleF(
                                                Convert.ToSingle(partRow.Field<object>("X")),
                                                Convert.ToSingle(partRow.Field<object>("Y")),
                                                partWidth,
                                                partHeight));

                                            float partLocationX = p.X;
                                            float partLocationY = p.Y;

                                            //画像の上下左右の余白をwordで使用している書式に合わせる。
                                            float bottomMargin = partLocationY;                                         //下マージン
                                            // Margins are measured from the adjusted position to
                                            // the page edges. On a 595 by 842 page, a 200 by 50
                                            // part at (100, 200) gives bottom 200, top 592, left
                                            // 100 and right 295.
                                            float topMargin = pageHeight - (partLocationY + partHeight);       //上マージン

                                            float leftMargin = partLocationX;                                           //左マージン
                                            float rightMargin = pageWidth - (partLocationX + partWidth);               //右マージン


                                            float picHeight = 140;
                                            // The first size passed to AddPicture is fixed at 140
                                            // points, and the other is scaled by the same ratio.
                                            // The 200 by 50 part gives 140/200 = 0.7 and a second
                                            // size of 35.
                                            float magnification = picHeight / partWidth;

                                            float height = partHeight * magnification;

                                            dealer.AddPicture(outputimageFilePath, picHeight, height,
                                                bottomMargin, topMargin, leftMargin, rightMargin, WordDealer.WordUnit.Point);
                                            dealer.TypeParagraph();
                                        }

                                    }
                                }

                                //保存
                                dealer.SaveDoc(outputfilePath);

                                //ファイルの終了
                                dealer.CloseDoc();
                            }
                            finally
                            {
                                // Word is quit even when building or saving the document throws.
                                dealer.QuitWordApplication();
                            }
                        }
                    }
                }
            }, null))
            {
                loadDialog.ShowDialog(ownerForm);
            }
        }

        /// <summary>
        /// 一つでも端数部分情報があったらtrue,なかったらfalse
        /// 
        /// </summary>
        /// <returns></returns>
        public bool ExistFreePart()
        {
            // Returns true at the first scanned page whose page definition has any free part.
            // Returns false when none do or when there are no pages.
            IEnumerable<DataRow> scannedDataPageRows = scannedDataEntity.GetScannedDataPages();
            scannedDataEntity.GetScannedDataPages();


            bool result = false;

            foreach (DataRow scannedDataPageRow in scannedDataPageRows)
            {
                //識別番号から紙面定義
                DataRow sheetPageRow = sheetInfoEntity.GetSheetPage(scannedDataPageRow.Field<string>("identifierValue"));
                //紙面番号
                int sheetPageID = Convert.ToInt32(sheetPageRow.Field<object>("ID"));
                //紙面定義に紐づく部分情報一覧
                IEnumerable<DataRow> partRows = sheetInfoEntity.GetParts(sheetPageID, PartTypeEnum.freePart);
                if (partRows.Any())
                {
                    //端数部分情報があったらtrue
                    return true;
                }
            }

            return result;
        }

        /// <summary>
        /// シートの全ての紙面にフリーコメント設定されているか
        /// </summary>
        /// <returns></returns>
        public bool ExistFreeComment()
        {
            // True only when every scanned page's sheet has a freeComment option value equal to
            // TRUE in upper case. The first page without one returns false, and no pages gives
            // false. The option is looked up by the page row's sheetID.
            IEnumerable<DataRow> scannedDataPageRows = scannedDataEntity.GetScannedDataPages();
            scannedDataEntity.GetScannedDataPages();

            bool result = false;

            foreach (DataRow scannedDataPageRow in scannedDataPageRows)
            {
                //識別番号から紙面定義
                DataRow sheetPageRow = sheetInfoEntity.GetSheetPage(scannedDataPageRow.Field<string>("identifierValue"));
                //シート番号
                int sheetPageID = Convert.ToInt32(sheetPageRow.Field<object>("sheetID"));
                //シートIDからフリーコメント情報取得
                IEnumerable<string> freeCommentValue = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.freeFormat, sheetPageID, "freeComment");
                //falseがあったら終了
                if (freeCommentValue.Contains("TRUE"))
                {
                    result = true;
                }
                else
                {
                    return false;
                }
            }

            return result;
        }

        public void PutCustomOutputMappingFiles(IEnumerable<string> sheetTypes, string currentDirectoryPath)
        {
            // For each sheet type, files in the user config folder
            // CustomSetting/outputConvertSetting/<sheet type> are copied only when no file of that
            // name exists yet. The first sheet type providing a name therefore wins, unlike the
            // overwriting copy in CreateMarkErrorSettingEntity.
            foreach (string sheetType in sheetTypes)
            {
                string customsettingOutputConvertSettingPath = Path.Combine(Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "CustomSetting", "outputConvertSetting"), sheetType);
                if (Directory.Exists(customsettingOutputConvertSettingPath))
                {
                    //データフォルダにコピー対象と同じファイル名がある場合はスキップする
                    IEnumerable<string> csoutputfiles = Directory.GetFiles(customsettingOutputConvertSettingPath);
                    foreach (string file in csoutputfiles)
                    {
                        string filepath = Path.Combine(currentDirectoryPath, Path.GetFileName(file));
                        if (!File.Exists(filepath))
                        {
                            File.Copy(file, filepath);
                        }
                    }
                }
            }
        }

        public DataTable GetGroupSetting()
        {
            if (groupSettingTable == null)
            {
                groupSettingTable = new DataTable();
            }
            return groupSettingTable;
        }
        #endregion

        /// <summary>
        /// マークエラーのある画像を探すための構造体
        /// </summary>
        private struct MarkErrorCell
        {
            /// <summary>
            /// 読取シートの通し番号
            /// </summary>
            public int SheetOrderNumber { get; set; }

            /// <summary>
            /// カラム名
            /// </summary>
            public string ColumnName { get; set; }

            /// <summary>
            /// エラーID
            /// </summary>
            public long MarkErrorType { get; set; }

            /// <summary>
            /// Built by GetMarkErrorRows from a map key and its error number. MarkErrorType keeps
            /// the full number, not just the bits that matched.
            /// </summary>
            public MarkErrorCell(int sheetOrderNumber, string columnName, long markErrorType)
            {
                this.SheetOrderNumber = sheetOrderNumber;
                this.ColumnName = columnName;
                this.MarkErrorType = markErrorType;
            }
        }

    }
}
