/*
 * Loads string-conversion patterns from a pattern folder and keeps conversion rules (column, start
 * digit, pattern name) that apply those patterns to digits of scanned numbers. The constructor
 * reads the pattern list and each pattern's before/after table, then fills each list row's Details
 * text. It also creates empty rule tables for number, gradeClassNumber and customize. Rule tables
 * are later replaced from the scanned-data database or the user config, checked against the digit
 * limits of UcNumber controls, and written back to the database, the config or the pattern files.
 * GetRegexTable turns one column's rules into start digit, before-value length and a regex of the
 * pattern's after-values, using the separate table loaded by SetStringSettingDataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace MarkKun3
{
    public class NumberConverter
    {
        /// <summary>
        /// Built from the user's RootSaveDirectoryPath and the configured pattern folder name;
        /// SaveOfPatternList deletes and rewrites files here.
        /// </summary>
        private string patternSettingDirectoryPath;
        /// <summary>
        /// Pattern list with at least PatternName, Details and an int BeforeValueLength column;
        /// pattern lookups in this class all go through it.
        /// </summary>
        public DataTable patternListDt { get { return _patternListDt; } }
        DataTable _patternListDt;
        /// <summary>
        /// Holds one table per pattern, named by the pattern name, with BeforeValue and AfterValue
        /// columns.
        /// </summary>
        public DataSet patternDs { get { return _patternDs; } }
        DataSet _patternDs;
        /// <summary>
        /// Holds one rule table per number type, found by the type's enum name rather than by
        /// position.
        /// </summary>
        public DataSet stringConvertSettingDs { get { return _stringConvertSettingDs; } }//データ保持用テーブルセット
        DataSet _stringConvertSettingDs;//データ保持用テーブルセット
        /// <summary>
        /// Separate rule table read only by GetRegexTable; it stays null until
        /// SetStringSettingDataTable is called.
        /// </summary>
        public DataTable stringConvertSettingDt { get { return _stringConvertSettingDt; } }//データ保持用テーブルセット
        DataTable _stringConvertSettingDt;//データ保持用テーブルセット

        /// <summary>
        /// Set by SetScannedDataEntity (also through GetStringConvertSettingTable), and required by
        /// Save(numberType).
        /// </summary>
        Definition.ScannedDataEntity scannedDataEntity;

        public NumberConverter()
        {
            // パターン設定フォルダパス取得
            patternSettingDirectoryPath = System.IO.Path.Combine(Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath"), Core.ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName"));

            // 初期化処理
            _patternListDt = CommonSettingIF.StringConvertSettingIF.GetPatternListTable(patternSettingDirectoryPath);

            // パターン設定ファイルおよびパターン一覧ファイルの取得
            _patternDs = new DataSet();
            foreach (System.Data.DataRow patternNameRow in _patternListDt.Rows)
            {
                // The pattern name is used both as the file key and as the table name in
                // _patternDs.
                string patternName = patternNameRow["PatternName"].ToString();

                DataTable patternTable = CommonSettingIF.StringConvertSettingIF.GetPatternTable(patternSettingDirectoryPath, patternName);
                // Renaming makes GetPatternTable able to find the table by pattern name.
                patternTable.TableName = patternName;

                // tableの削除
                patternTable.DataSet.Tables.Remove(patternTable);

                // The table must first leave its original DataSet, because a DataTable that
                // belongs to one DataSet cannot be added to another.
                _patternDs.Tables.Add(patternTable);
            }

            #region パターン詳細
            // Runs after _patternDs is filled, since each Details text is built from the pattern
            // tables loaded above.
            SetPaternListDetails();
            #endregion

            // 読み込み設定テーブルセット初期化
            _stringConvertSettingDs = new DataSet();
            // All three rule columns are strings, so StartDigit is parsed with int.Parse wherever
            // it is used as a number.
            DataTable stringConvertSettingTable_number = new DataTable();
            stringConvertSettingTable_number.Columns.Add("ColumnName", typeof(string));
            stringConvertSettingTable_number.Columns.Add("StartDigit", typeof(string));
            stringConvertSettingTable_number.Columns.Add("PatternName", typeof(string));
            stringConvertSettingTable_number.TableName = MainModel.numberType.number.ToString();
            _stringConvertSettingDs.Tables.Add(stringConvertSettingTable_number);
            // Clone copies only the columns, so each number type starts with an empty table of the
            // same shape.
            DataTable stringConvertSettingTable_gradeClassNumber = stringConvertSettingTable_number.Clone();
            stringConvertSettingTable_gradeClassNumber.TableName = MainModel.numberType.gradeClassNumber.ToString();
            _stringConvertSettingDs.Tables.Add(stringConvertSettingTable_gradeClassNumber);
            DataTable stringConvertSettingTable_customize = stringConvertSettingTable_number.Clone();
            stringConvertSettingTable_customize.TableName = MainModel.numberType.customize.ToString();
            _stringConvertSettingDs.Tables.Add(stringConvertSettingTable_customize);
        }

        #region 文字列変換設定関連の処理

        #region DataSet関連
        /// <summary>
        /// 文字列変換設定テーブルをデータセットに格納する
        /// </summary>
        public void SetStringConvertSettingDataset(long dataUnitID, string connStringScannedData, MainModel.numberType numberType)
        {
            // Replaces the rule table of one number type with rules loaded from the database; the
            // other tables are left as they are.
            for (int i = 0; i < _stringConvertSettingDs.Tables.Count; i++)
            {
                DataTable dt = _stringConvertSettingDs.Tables[i];
                if (dt.TableName == numberType.ToString())
                {
                    // The replacement is appended at the end of the set, which changes table
                    // order; lookups elsewhere go by name.
                    _stringConvertSettingDs.Tables.Remove(dt.TableName);
                    DataTable dataunitsetDt = GetStringConvertSettingTable(dataUnitID, connStringScannedData);
                    // Rows are copied into a schema-only clone, so the table added here belongs to
                    // no other DataSet.
                    DataTable RštringConvertSettingTable_number = dataunitsetDt.Clone();
                    RštringConvertSettingTable_number.TableName = numberType.ToString();

                    foreach (DataRow row in dataunitsetDt.Rows)
                    {
                        DataRow newRow = RštringConvertSettingTable_number.NewRow();
                        foreach (DataColumn column in dataunitsetDt.Columns)
                        {
                            newRow[column.ColumnName] = row[column]; // 各カラムの値をコピー
                        }
                        RštringConvertSettingTable_number.Rows.Add(newRow); // 新しい行を挿入した dt に追加
                    }

                    _stringConvertSettingDs.Tables.Add(RštringConvertSettingTable_number);

                }
            }

        }

        /// <summary>
        /// 文字列変換設定テーブルをデータセットに格納する
        /// </summary>
        public void SetStringConvertSettingDataset_ischildren(long dataUnitID, string connStringScannedData, MainModel.numberType numberType)
        {

            // Iterates backwards so removing tables does not shift indexes still to be visited;
            // afterwards the set holds only the one table added below.
            for (int i = _stringConvertSettingDs.Tables.Count - 1; i >= 0; i--)
            {
                DataTable dt = _stringConvertSettingDs.Tables[i];
                _stringConvertSettingDs.Tables.Remove(dt.TableName);
            }
            // Unlike GetStringConvertSettingTable, this path neither sets scannedDataEntity nor
            // drops rules that name unknown patterns.
            DataTable dataunitsetDt = GetStringConvertSettingTable_NotEntity(dataUnitID, connStringScannedData);
            dataunitsetDt.TableName = numberType.ToString();
            _stringConvertSettingDs.Tables.Add(dataunitsetDt);

        }


        /// <summary>
        /// 文字列変換設定テーブルをデータセットに格納する
        /// </summary>
        public void SetStringSettingDataTable(long dataUnitID, string connStringScannedData)
        {
            // Must be called before GetRegexTable, which reads this table.
            _stringConvertSettingDt = GetStringConvertSettingTable_NotEntity(dataUnitID, connStringScannedData);
        }
        #endregion

        #region 文字列変換設定テーブル取得
        /// <summary>
        /// 文字列変換設定一覧テーブルを取得する。
        /// </summary>
        /// <returns></returns>
        public DataTable GetStringConvertSettingTable(long dataUnitID, string connStringScannedData)
        {
            // 読み込みデータエンティティの取得
            SetScannedDataEntity(dataUnitID, connStringScannedData, false);
            // Loading the entity first also makes it available to a later Save(numberType).
            DataTable returnDt = CommonSettingIF.StringConvertSettingIF.GetStringConvertSettingTable(scannedDataEntity);

            // Walks backwards so row indexes stay valid while rows are marked deleted.
            for (int i = returnDt.Rows.Count - 1; i >= 0; i--)
            {
                string patternName = returnDt.Rows[i]["PatternName"].ToString();

                // パターン一覧に存在しないパターンを設定しているものを削除する
                if (CheckContainsPattern(patternName) == false)
                {
                    // Delete only marks a loaded row, so readers below skip rows whose RowState is
                    // Deleted.
                    returnDt.Rows[i].Delete();
                }
            }

            return returnDt;
        }

        /// <summary>
        /// 文字列変換設定一覧テーブルを取得する。
        /// </summary>
        /// <returns></returns>
        public DataTable GetStringConvertSettingTable_NotEntity(long dataUnitID, string connStringScannedData)
        {

            // Returns the database rows as they are, with no check against the pattern list.
            DataTable returnDt = Definition.ScannedDataEntity.getStringConvertSetting_query(connStringScannedData, Core.BaseDAO.DBType.SQLite, dataUnitID);

            return returnDt;
        }
        #endregion

        #region パターン詳細
        private void SetPaternListDetails()
        {
            foreach (DataRow patternListRow in patternListDt.Rows)
            {
                // An unknown pattern yields an empty table, giving an empty Details string.
                DataTable patternTable = GetPatternTable(patternListRow["PatternName"].ToString());
                // 詳細
                patternListRow["Details"] = GetPatterDetails(patternTable);
            }

        }

        /// <summary>
        /// パターンテーブルを基に詳細文を取得する
        /// </summary>
        /// <param name="patternDt"></param>
        /// <returns></returns>
        public string GetPatterDetails(DataTable patternDt)
        {
            string returnStr = "";

            // Rows "1"→"A" and "2"→"B" give "1→A,2→B".
            for (int i = 0; i < patternDt.Rows.Count; i++)
            {
                if (i > 0)
                {
                    returnStr += ",";
                }

                returnStr += patternDt.Rows[i]["BeforeValue"].ToString() + "→" + patternDt.Rows[i]["AfterValue"].ToString();
            }

            return returnStr;
        }
        #endregion

        /// <summary>
        /// 指定されたパターン名がパターン一覧テーブルに存在するかの有無。
        /// </summary>
        /// <param name="patternName"></param>
        /// <returns></returns>
        public bool CheckContainsPattern(string patternName)
        {
            // パターン一覧ファイルの取得
            foreach (DataRow patternListRow in patternListDt.Rows)
            {
                // Exact, case-sensitive comparison of pattern names.
                if (patternListRow["PatternName"].ToString() == patternName)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetScannedDataEntity(long dataUnitID, string connStringScannedData, bool createUnitValueCollection = true)
        {
            // createUnitValueCollection is false when only the settings are needed, as in
            // GetStringConvertSettingTable.
            scannedDataEntity = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, dataUnitID, Core.BaseDAO.DBType.SQLite, createUnitValueCollection, false, false);
        }
        #endregion

        #region 数値変換タブISCHECK
        /// <summary>
        /// 文字列変換設定の桁のチェック
        /// </summary>
        /// <returns></returns>
        public string CheckConvertNumberDigit(MainModel.numberType numberType, List<UcNumber> ucMultiList)
        {
            // Checks each control's rules and returns the first error message found, or an empty
            // string when all pass or the list is empty.
            DataTable stringConvertSettingTable = _stringConvertSettingDs.Tables[numberType.ToString()];
            foreach (UcNumber ucNumber in ucMultiList)
            {
                // 文字列変換を行った後の桁数を求める。
                int newMaxDigit = ucNumber.numericUpDown.Value;

                // 指定されたカラムに対して変換処理を行ったものだけを取得する。
                DataView dv = new DataView(stringConvertSettingTable, "ColumnName = '" + ucNumber.gbxNumber.Header + "'", "StartDigit", DataViewRowState.CurrentRows);

                // The view filters on the control's header text and keeps only current rows, so
                // deleted rules are left out.
                DataTable dt = dv.ToTable();

                // Each rule widens the number by its pattern length minus one: a value of 3 with
                // one two-character pattern gives 4. A pattern missing from the list returns -1
                // and so subtracts 2.
                int maxDigit = ucNumber.numericUpDown.Value;//最小値は選択されているものになるから
                foreach (DataRow row in dt.Rows)
                {
                    string patternName = row.Field<string>("PatternName");
                    maxDigit += GetBeforeValueLength(patternName) - 1;

                }
                // The widened length may not exceed the control's Maximum.
                if (ucNumber.numericUpDown.Maximum < maxDigit)
                {
                    return ucNumber.gbxNumber.Header + @"：設定可能な桁数を超えています。";
                }

                foreach (DataRow row in dt.Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        string patternName = row.Field<string>("PatternName");
                        int beforeValueLength = GetBeforeValueLength(patternName);

                        if (beforeValueLength > 0)
                        {
                            // A rule must end within the widened length: with maxDigit 4, a start
                            // digit of 4 and a length of 2 reach digit 5, which fails.
                            int startDigit = int.Parse(row.Field<string>("StartDigit"));

                            if (maxDigit < startDigit + beforeValueLength - 1)
                            {
                                return ucNumber.gbxNumber.Header + @"：開始桁数が設定された桁数を超えています。";
                            }

                            newMaxDigit = newMaxDigit + beforeValueLength - 1;
                        }
                    }
                }
            }

            // An empty string is the success result.
            return "";
        }
        #endregion



        #region Config
        /// <summary>
        /// ファイルに設定を保存する
        /// </summary>
        public void Save(MainModel.numberType numberType)
        {
            // Pattern files are rewritten before the rules are saved through scannedDataEntity,
            // which must already be set.
            SaveOfPatternList();
            for (int i = 0; i < _stringConvertSettingDs.Tables.Count; i++)
            {
                DataTable dt = _stringConvertSettingDs.Tables[i];
                if (dt.TableName == numberType.ToString())
                {
                    CommonSettingIF.StringConvertSettingIF.SaveStringConvertSettingTable(scannedDataEntity, dt);
                    scannedDataEntity.UpdateDataBase();
                }
            }
        }

        /// <summary>
        /// ファイルに設定を保存する
        /// </summary>
        public void Save(long dataUnitID, MainModel.numberType numberType, string connStringScannedData)
        {
            // Same as Save(numberType), but the rules are saved by data unit ID and connection
            // string, without the entity.
            SaveOfPatternList();
            for (int i = 0; i < _stringConvertSettingDs.Tables.Count; i++)
            {
                DataTable dt = _stringConvertSettingDs.Tables[i];
                if (dt.TableName == numberType.ToString())
                {
                    CommonSettingIF.StringConvertSettingIF.SaveStringConvertSettingTable(dataUnitID, connStringScannedData, dt);
                }
            }
        }


        /// <summary>
        /// ファイルに設定を保存する
        /// </summary>
        public void SaveForConfig(MainModel.numberType numberType)
        {
            // Serializes the chosen table as ColumnName\StartDigit\PatternName entries joined by
            // '|', e.g. "A\1\P|B\3\Q"; no rows give an empty string.
            string numberConvertSetting = "";
            for (int i = 0; i < _stringConvertSettingDs.Tables.Count; i++)
            {
                DataTable dt = _stringConvertSettingDs.Tables[i];
                if (dt.TableName == numberType.ToString())
                {
                    // DefaultView shows current rows only, so rows marked deleted are not written.
                    DataView dv = dt.DefaultView;

                    foreach (DataRowView dataRowView in dv)
                    {
                        if (numberConvertSetting.Length > 0)
                        {
                            numberConvertSetting += @"|";
                        }

                        numberConvertSetting += dataRowView["ColumnName"].ToString();
                        numberConvertSetting += @"\";
                        numberConvertSetting += dataRowView["StartDigit"].ToString();
                        numberConvertSetting += @"\";
                        numberConvertSetting += dataRowView["PatternName"].ToString();
                    }
                }

            }

            // Stored under the same key that SetStringConvertSettingDtOfCinfigFile reads.
            Core.ConfigControler.SetUserConfigValue("numberConvertSetting", numberConvertSetting);
        }

        /// <summary>
        /// 保存情報を取得する
        /// </summary>
        public void SetStringConvertSettingDatasetForConfig(MainModel.numberType numberType)
        {

            for (int i = 0; i < _stringConvertSettingDs.Tables.Count; i++)
            {
                DataTable dt = _stringConvertSettingDs.Tables[i];
                if (dt.TableName == numberType.ToString())
                {
                    // Clearing first keeps the rows loaded from config from adding to older rows.
                    dt.Clear();
                    SetStringConvertSettingDtOfCinfigFile(dt);

                }
            }

        }


        /// <summary>
        /// クラス.config設定項目にあらかじめ格納されている文字列変換設定情報を取得する。
        /// </summary>
        /// <param name="stringConvertSettingDt">文字列変換設定テーブル</param>
        public void SetStringConvertSettingDtOfCinfigFile(DataTable stringConvertSettingDt)
        {
            string stringConvertSetting = Core.ConfigControler.GetUserConfigValue("numberConvertSetting");

            // An empty setting leaves the table empty.
            if (stringConvertSetting.Length > 0)
            {
                string[] setting = stringConvertSetting.Split('|');
                foreach (string settingStr in setting)
                {
                    // Each entry is expected to have three backslash-separated parts: column,
                    // start digit, pattern name.
                    string[] setting2 = settingStr.Split('\\');

                    // Entries naming a pattern missing from the list are skipped.
                    if (CheckContainsPattern(setting2[2]) == true)//パターンが無ければ設定しない
                    {
                        DataRow setting_number = stringConvertSettingDt.NewRow();
                        setting_number["ColumnName"] = setting2[0];
                        setting_number["StartDigit"] = setting2[1];
                        setting_number["PatternName"] = setting2[2];

                        stringConvertSettingDt.Rows.Add(setting_number);
                    }
                }
            }
        }



        /// <summary>
        /// パターン一覧テーブルの内容を保存する
        /// </summary>
        public void SaveOfPatternList()
        {

            // パターン一覧ファイルの取得
            string[] fileList = System.IO.Directory.GetFiles(patternSettingDirectoryPath, "*", System.IO.SearchOption.AllDirectories);
            // Every file under the pattern folder, including subfolders, is deleted except
            // "英数変換.sssetting", so patterns no longer in _patternDs lose their files.
            foreach (string fileName in fileList)
            {
                string fileNameStr = System.IO.Path.GetFileName(fileName);

                // 既存ファイルの削除
                if (fileNameStr != "英数変換.sssetting")
                {
                    System.IO.File.Delete(fileName);
                }
            }

            foreach (DataTable patternTable in _patternDs.Tables)
            {
                // The "英数変換" pattern is never rewritten, matching the file kept above.
                if (patternTable.TableName != "英数変換")
                {
                    CommonSettingIF.StringConvertSettingIF.SavePatternTable(patternSettingDirectoryPath, patternTable.TableName, patternTable, "");
                }
            }
        }

        public NumberConverter Copy()
        {
            // The constructor re-reads the pattern files, and its tables are then replaced with
            // copies of this instance's data.
            NumberConverter copyInstance = new NumberConverter();
            copyInstance._patternListDt = this._patternListDt.Copy();
            copyInstance._patternDs = this._patternDs.Copy();
            copyInstance._stringConvertSettingDs = this._stringConvertSettingDs.Copy();
            // The entity is shared, not copied, while _stringConvertSettingDt is not carried over
            // and stays null in the copy.
            copyInstance.scannedDataEntity = this.scannedDataEntity;

            return copyInstance;
        }
        #endregion

        /// <summary>
        /// タグデータ
        /// </summary>
        /// <returns></returns>
        public DataTable GetNumberTypeDt(List<UcNumber> ucNumberList)
        {



            DataTable dt = new DataTable();
            dt.Columns.Add("numberTypeName", typeof(string));
            dt.Columns.Add("digit", typeof(int));


            foreach (UcNumber ucNumber in ucNumberList)
            {
                DataRow row = dt.NewRow();
                row["numberTypeName"] = ucNumber.gbxNumber.Header;
                // Each row pairs a control's header with its Maximum as the digit count.
                row["digit"] = (int)ucNumber.numericUpDown.Maximum;

                dt.Rows.Add(row);
            }

            return dt;
        }


        #region 数値変換
        public DataTable GetRegexTable(string numberName)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("StartDigit", typeof(int));
            dt.Columns.Add("BeforeValueLength", typeof(int));
            dt.Columns.Add("regex", typeof(string));

            // Only current rules whose ColumnName equals numberName are used.
            var rows =
    (from row in _stringConvertSettingDt.AsEnumerable()
     where row.RowState != DataRowState.Deleted
     select new { row, columnName = row.Field<string>("ColumnName") }
    into c
where c.columnName == numberName
    orderby "StartDigit"
    select c.row).ToArray<DataRow>();

            foreach (DataRow row in rows)
            {
                DataRow newRow = dt.NewRow();
                string patternName = row.Field<string>("PatternName");
                int beforeValueLength = GetBeforeValueLength(patternName);
                // Rules whose pattern is not in the list get -1 and are left out of the result.
                if (beforeValueLength > 0)
                {
                    // The string StartDigit is stored into an int column, which the DataTable
                    // converts on assignment.
                    newRow["StartDigit"] = row.Field<string>("StartDigit");
                    newRow["BeforeValueLength"] = beforeValueLength;
                    // The regex is built from the pattern's AfterValue column.
                    newRow["regex"] = GetRegex(GetPatternTable(patternName));

                    dt.Rows.Add(newRow);
                }
            }

            return dt;
        }

        private int GetBeforeValueLength(string patternName)
        {
            foreach (DataRow row in _patternListDt.Rows)
            {
                if (row.Field<string>("PatternName") == patternName)
                {
                    return row.Field<int>("BeforeValueLength");
                }
            }


            // -1 marks a pattern not found in the list.
            return -1;
        }

        private DataTable GetPatternTable(string patternName)
        {
            foreach (DataTable row in _patternDs.Tables)
            {
                if (row.TableName == patternName)
                {
                    return row;
                }
            }

            // A missing pattern yields an empty table rather than null, so callers get an empty
            // regex or empty details.
            return new DataTable();
        }

        private string GetRegex(DataTable dt)
        {
            // AfterValues "A", "B" and "+" give "A|B|\+".
            string returnStr = "";
            foreach (DataRow row in dt.Rows)
            {
                if (returnStr.Length > 0)
                {
                    returnStr += @"|";
                }

                returnStr += SetEscapeString(row.Field<string>("AfterValue"));
            }

            return returnStr;
        }

        private string SetEscapeString(string value)
        {
            // Only values that are exactly one of these characters get a leading backslash; longer
            // strings are returned unchanged.
            switch (value)
            {
                case @"/":
                case @"\":
                case @"*":
                case @"+":

                case @"-":

                case @".":

                case @"?":

                case @"$":

                case @"(":

                case @")":

                case @"[":

                case @"]":

                case @"{":

                case @"}":

                case @"^":
                case @"|":
                    value = @"\" + value;
                    break;

                default:
                    break;
            }

            return value;
        }
        #endregion
    }
}
