/*
 * Reads and edits the in-memory scannedDataSet for frameless sheets, and reaches the database
 * through ScannedDataDAO only to create, delete or number FrameLessLockSheet records. Logical
 * deletion writes IsUsed rows with isUsed "False" against a sheet's image files, and GetSheetCount
 * then leaves those pages out. FrameLessLockSheet is changed in three ways: rows are cleared and
 * rebuilt from a caller table, rows are added one at a time, or a single row is swapped at its old
 * position. The IndividualCellValue edits change the matching rows and then call UpdateDataBase,
 * even when no row matched. The read helpers join ImageFile, ScannedDataCell, Groups, IsUsed and
 * OptionValue to build key values, the sheet count and per-mark threshold dictionaries.
 */
using CommonXDAO;
using Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Definition
{
    /// <summary>
    /// Memory保持するすべての情報を管理する
    /// </summary>
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        #region コンストラクタ
        #region 公開メソッド

        #region 枠なし

        /// <summary>
        /// DataRow AddIsUsedRowForFrameLess DataRowを追加する
        /// </summary>
        /// <param name="newRow"></param>
        public virtual void AddIsUsedRowForFrameLess(DataRow newRow, long dataUnitID)
        {
            // Only targetID is compared, not attribute, so any existing IsUsed row for the same
            // target causes the new row to be dropped, and no ParentDataUnitID option value is
            // written for it.
            var query =
                from r in scannedDataSet.Tables["IsUsed"].AsEnumerable()
                where r.Field<long>("targetID") == newRow.Field<long>("targetID")
                select r;

            // When a row for this target already exists, the call does nothing, so its stored
            // isUsed value is not overwritten.
            if (!query.Any())
            {
                // newRow must be detached and shaped for the IsUsed table, as rows from
                // GetNewIsUsedRow are; a row that already belongs to a table makes Rows.Add throw.
                scannedDataSet.Tables["IsUsed"].Rows.Add(newRow);
                //検索一覧へ反映するため
                SetOptionValue(Enums.Attribute.IsUsed, (int)newRow.Field<long>("isUsedID"), "ParentDataUnitID", dataUnitID.ToString());
            }
        }

        /// <summary>
        /// データロック情報DataRow配列を返す
        /// </summary>
        /// <param name="sheetOrderNumber"></param>
        /// <returns></returns>
        public DataRow[] GetFrameLessLockSheetImageFileAllRows(int sheetOrderNumber)
        {
            // The DBNull test has to run before Field<long>, because Field<long> on a DBNull value
            // throws InvalidCastException; rows with no sheetOrderNumber are skipped. If the
            // FrameLessLockSheetImageFileAll table has been removed, Tables[...] returns null and
            // this query throws.
            IEnumerable<DataRow> query =
                from imgFile in scannedDataSet.Tables["FrameLessLockSheetImageFileAll"].AsEnumerable()
                where imgFile["sheetOrderNumber"] != DBNull.Value
                where imgFile.Field<long>("sheetOrderNumber") == sheetOrderNumber
                select imgFile;

            // ToArray takes a snapshot, so callers can add rows to other tables while they walk
            // the result.
            return query.ToArray();
        }

        /// <summary>
        /// 枠なしScannedDataCellテーブルの新規DataRowを作成して返します。
        /// </summary>
        /// <returns></returns>
        public DataRow CreateFrameLessScannedDataCell()
        {
            // The row is detached and only carries the table schema; the caller fills it and adds
            // it to ScannedDataCell.
            return scannedDataSet.Tables["ScannedDataCell"].NewRow();
        }

        /// <summary>
        /// 枠なしの論理削除
        /// </summary>
        public void LogicalDeleteForFrameLess(int sheetOrderNumber, long dataUnitID)
        {
            // For every image file of the sheet, an IsUsed row is built with attribute ImageFile,
            // targetID set to the image file's order number and isUsed set to "False".
            // GetSheetCount then stops counting that page.
            DataRow[] drs = GetFrameLessLockSheetImageFileAllRows(sheetOrderNumber);
            foreach (DataRow dr in drs)
            {
                // A new ID is taken for each image even when AddIsUsedRowForFrameLess later drops
                // the row because the target already has one.
                var newIsUsedID = this.GenerateIsUsedID();
                DataRow newDr = GetNewIsUsedRow();
                newDr.SetField("isUsedID", (long)newIsUsedID);
                newDr.SetField("attribute", (long)Enums.Attribute.ImageFile);
                newDr.SetField("targetID", dr.Field<long>("imageFileOrderNumber"));
                // isUsed is stored as the text "False", and readers turn it back into a bool with
                // bool.Parse.
                newDr.SetField("isUsed", false.ToString());

                // dataUnitID is passed through so that the new IsUsed row is tied to its data unit
                // by a ParentDataUnitID option value.
                this.AddIsUsedRowForFrameLess(newDr, dataUnitID);
            }
        }


        /// <summary>
        /// 枠なしLockSheetの作成
        /// </summary>
        protected static void CreateFreamLessLockSheet(string connectionString, Core.BaseDAO.DBType targetDBType)
        {
            //まだDBがないので、直でAdapterを扱う
            using (var dao = new ScannedDataDAO(connectionString, targetDBType, false))
            {
                // The method is static and takes the connection settings as parameters, so it does
                // not rely on any instance state.
                dao.CreateTableFrameLessLockSheet();
            }
        }

        /// <summary>
        /// 現状の枠なしLockSheetを返す
        /// </summary>
        /// <returns></returns>
        public DataTable GetFrameLessLockSheet()
        {
            // Copy returns a separate table with the same schema and data, so edits to it do not
            // reach scannedDataSet. Changes go back in through
            // DeleteFrameLessLockSheetAndAddDataTable or ModifyFrameLessLockSheetDr.
            return scannedDataSet.Tables["FrameLessLockSheet"].Copy();
        }

        /// <summary>
        /// 次の枠なしLockSheetIDを返す
        /// </summary>
        /// <returns></returns>
        public virtual int GetFrameLessLockSheetID()
        {
            // The connection uses the instance's connectionString and targetDBType, and the
            // in-memory FrameLessLockSheet table is not looked at.
            using (var dao = new ScannedDataDAO(this.connectionString, this.targetDBType, false))
            {
                // The next ID is the database maximum plus one; for example, a maximum of 41 gives
                // 42.
                return dao.GetFrameLessLockSheetMaxIdNumber() + 1;
            }
        }

        /// <summary>
        /// DataTable FrameLessLockSheetの削除
        /// </summary>
        public virtual void DeleteFrameLessLockSheet(string connectionString, long dataUnitID)
        {
            // The connection string comes from the parameter, while the database type comes from
            // the instance.
            using (var dao = new ScannedDataDAO(connectionString, this.targetDBType, false))
            {
                // The database rows for dataUnitID are deleted explicitly first, because the
                // in-memory Clear below does not mark any rows as Deleted.
                dao.DeleteFrameLessLockSheet(dataUnitID);
            }
            // Clear empties the whole in-memory table, including rows of other data units.
            scannedDataSet.Tables["FrameLessLockSheet"].Clear();
        }

        /// <summary>
        /// DataTable FrameLessLockSheetの削除後に渡されたデータを加える
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dataUnitID"></param>
        /// <param name="addTable"></param>
        public virtual void DeleteFrameLessLockSheetAndAddDataTable(string connectionString, long dataUnitID, DataTable addTable)
        {
            using (var dao = new ScannedDataDAO(connectionString, this.targetDBType, false))
            {
                dao.DeleteFrameLessLockSheet(dataUnitID);
            }
            scannedDataSet.Tables["FrameLessLockSheet"].Clear();

            // Each row of addTable becomes a new Added row. Copying goes by column name, so every
            // column of addTable must exist in FrameLessLockSheet or the indexer throws. Columns
            // found only in FrameLessLockSheet keep their default values.
            foreach (DataRow addDr in addTable.Rows)
            {
                DataRow dr = scannedDataSet.Tables["FrameLessLockSheet"].NewRow();
                foreach (DataColumn col in addTable.Columns)
                {
                    dr[col.ColumnName] = addDr[col.ColumnName];
                }
                scannedDataSet.Tables["FrameLessLockSheet"].Rows.Add(dr);
            }
        }

        /// <summary>
        /// 枠なし 現在のImageFileに、FrameLessLockSheetImageFileAllのDataTableを合併させ、FrameLessLockSheetImageFileAllをRemoveする
        /// </summary>
        public void DeleteFrameLessLockSheetMergeImageFileAllDt()
        {
            // When the FrameLessLockSheetImageFileAll table is missing, ImageFile is left as it
            // is.
            if (scannedDataSet.Tables.Contains("FrameLessLockSheetImageFileAll"))
            {
                // ImageFile is cleared first, so after the merge it holds exactly the rows of
                // FrameLessLockSheetImageFileAll.
                scannedDataSet.Tables["ImageFile"].Clear();
                scannedDataSet.Tables["ImageFile"].Merge(scannedDataSet.Tables["FrameLessLockSheetImageFileAll"]);
                // The merge has to finish before this Remove. Once the table is gone,
                // GetFrameLessLockSheetImageFileAllRows and LogicalDeleteForFrameLess can no
                // longer read it.
                scannedDataSet.Tables.Remove("FrameLessLockSheetImageFileAll");
            }
        }
        /// <summary>
        /// Drops the FrameLessLockSheetImageFileAll table without merging, so ImageFile stays as it
        /// is; nothing happens if the table does not exist.
        /// </summary>
        public void DeleteFrameLessLockSheetImageFileAllDt()
        {
            if (scannedDataSet.Tables.Contains("FrameLessLockSheetImageFileAll"))
            {
                scannedDataSet.Tables.Remove("FrameLessLockSheetImageFileAll");
            }
        }

        /// <summary>
        /// 枠なしFrameLessLockSheeet DataTable の移動(ソート)に対応する行を修正する
        /// </summary>
        /// <param name="dr"></param>
        public void ModifyFrameLessLockSheetDr(DataRow dr)
        {
            // ID
            var beforeMoveDr = scannedDataSet.Tables["FrameLessLockSheet"].AsEnumerable().Where(r => r.Field<long>("ID") == dr.Field<long>("ID")).FirstOrDefault();
            // The position is read before the row is removed, so that the rebuilt row can be put
            // back at the same index and the table order stays the same.
            var index = scannedDataSet.Tables["FrameLessLockSheet"].Rows.IndexOf(beforeMoveDr);

            // A row whose ID matches dr must exist, since the index and the removal depend on it.
            scannedDataSet.Tables["FrameLessLockSheet"].Rows.Remove(beforeMoveDr);

            // The row is replaced rather than edited in place, so the new row's state is Added. dr
            // must have every column of the table.
            beforeMoveDr = scannedDataSet.Tables["FrameLessLockSheet"].NewRow();
            foreach (DataColumn col in scannedDataSet.Tables["FrameLessLockSheet"].Columns)
            {
                beforeMoveDr[col.ColumnName] = dr[col.ColumnName];
            }
            // InsertAt puts the copy back at the remembered index; for example, a row found at
            // index 3 is reinserted at index 3.
            scannedDataSet.Tables["FrameLessLockSheet"].Rows.InsertAt(beforeMoveDr, index);
        }

        /// <summary>
        /// 枠なしMapFrameLessPart DataRow追加(DataRow追加時にFreeFormatTabEnum追加)
        /// </summary>
        public void SetMapFrameLessPart(DataTable mapFrameLessPartDt, DataRow[] gradeClassNumberDrs, long DataUnitId)
        {
            // IDs run on from the stored maximum. With maxIdNumbers["MapFrameLessPart"] at 10 and
            // three input rows, the new IDs are 11, 12 and 13. This method reads maxIdNumbers but
            // does not change it.
            int maxId = maxIdNumbers["MapFrameLessPart"] + 1;

            foreach (DataRow dr in mapFrameLessPartDt.Rows)
            {
                string category_displayCategoryName = dr.Field<string>("category_displayCategoryName");

                DataRow newDr = scannedDataSet.Tables["MapFrameLessPart"].NewRow();
                newDr["ID"] = maxId;
                newDr["PARENTID"] = DataUnitId;
                newDr["partID"] = dr["partID"];
                newDr["areaIsFaceSide"] = dr["areaIsFaceSide"];
                // The four numbered display labels map to NumberRec, NameRec, ScoreRec and
                // CategoryRec in that order. Any other name leaves FreeFormatTabEnum at its column
                // default.
                switch (category_displayCategoryName)
                {
                    case "①番号欄を設定する":
                        newDr["FreeFormatTabEnum"] = Enums.FreeFormatTabEnum.NumberRec;
                        break;
                    case "②氏名欄を設定する":
                        newDr["FreeFormatTabEnum"] = Enums.FreeFormatTabEnum.NameRec;
                        break;
                    case "③合計得点欄を設定する":
                        newDr["FreeFormatTabEnum"] = Enums.FreeFormatTabEnum.ScoreRec;
                        break;
                    case "④分類項目得点欄を設定する":
                        newDr["FreeFormatTabEnum"] = Enums.FreeFormatTabEnum.CategoryRec;
                        break;
                }
                scannedDataSet.Tables["MapFrameLessPart"].Rows.Add(newDr);
                // The ID goes up for each input row, including rows whose category matched no
                // case.
                maxId++;
            }
        }

        /// <summary>
        /// 枠なしCategoryScore DataTableを取得
        /// </summary>
        /// <returns></returns>
        public DataTable GetCategoryScoreDt()
        {
            // Unlike GetFrameLessLockSheet, this returns the live table, so changes the caller
            // makes go straight into scannedDataSet.
            return scannedDataSet.Tables["CategoryScore"];
        }

        /// <summary>
        /// 枠なしCategoryScore DataRowを取得
        /// </summary>
        /// <returns></returns>
        public DataRow GetCategoryScore(int orderNumber)
        {
            var cst = from categoryScore in scannedDataSet.Tables["CategoryScore"].AsEnumerable()
                      where categoryScore.Field<long>("orderNumber") == orderNumber
                      select categoryScore;

            // First throws InvalidOperationException when no row has this orderNumber. When
            // several rows match, the first in table order is returned.
            return cst.First();
        }

        #endregion 枠なし

        #region フリーフォーマットファイル用

        /// <summary>
        /// 枠なしLockSheet DataRow 一行追加
        /// </summary>
        public void AddFrameLessLockSheet(int maxId, long dataUnitID, int number, long frontImageFileOrderNumber, long backImageFileOrderNumber, string frontFileName, string backFileName, bool isDeleted, bool isLocked)
        {
            // The caller supplies maxId, for example from GetFrameLessLockSheetID, and nothing
            // here checks it for duplicates.
            DataRow lockSheetDr = scannedDataSet.Tables["FrameLessLockSheet"].NewRow();
            lockSheetDr["ID"] = maxId;
            lockSheetDr["DATAUNITID"] = dataUnitID;
            lockSheetDr["displayNumber"] = number;
            // The same number is written to both displayNumber and NAMELISTID.
            lockSheetDr["NAMELISTID"] = number;
            lockSheetDr["frontImageFileOrderNumber"] = frontImageFileOrderNumber;
            lockSheetDr["frontFileName"] = frontFileName;
            lockSheetDr["backImageFileOrderNumber"] = backImageFileOrderNumber;
            lockSheetDr["backFileName"] = backFileName;
            lockSheetDr["isLocked"] = isLocked;
            lockSheetDr["isDeleted"] = isDeleted;

            scannedDataSet.Tables["FrameLessLockSheet"].Rows.Add(lockSheetDr);
        }

        public void ChangeImageFileInfo(long imageFileOrderNumber, string originalFileName, string fileName)
        {
        }
        #endregion

        #region 記述欄

        /// <summary>
        /// 元画像中の対象セルの値を取得する
        /// </summary>
        /// <param name="displayColumnName"></param>
        /// <param name="sheetOrderNumber"></param>
        /// <returns>登録されていない場合は空文字</returns>
        protected string GetOriginalCellValue(string displayColumnName, int sheetOrderNumber)
        {
            // Tuple keys compare by value, so a new tuple with the same sheet number and column
            // name finds the stored entry.
            var key = new Tuple<int, string>(sheetOrderNumber, displayColumnName);
            if (originalCellValueDict.ContainsKey(key))
            {
                return originalCellValueDict[key];
            }
            else
            {
                // An unregistered cell gives an empty string, so callers such as
                // GetNewCorrectState compare against "".
                return "";
            }
        }

        /// <summary>
        /// 枠なし
        /// </summary>
        public void SetIndividualCellValueRow(long oldImageFileOrderNumber, long newImageFileOrderNumber)
        {
            // Every row of the old image file is moved to the new order number, across all groups.
            var rows = scannedDataSet.Tables["IndividualCellValue"].AsEnumerable().Where(row => row.Field<long>("imageFileOrderNumber") == oldImageFileOrderNumber);
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    row["imageFileOrderNumber"] = newImageFileOrderNumber;
                }
            }

            // The database update runs even when no row matched.
            UpdateDataBase();
        }

        /// <summary>
        /// IndividualCellValueを上書きする
        /// </summary>
        /// <param name="imageFileOrderNumber"></param>
        /// <param name="cellValue"></param>
        /// <param name="cellState"></param>
        public void SetRotateImageIndividualCellValue(long imageFileOrderNumber, long groupID, string cellValue, int cellState)
        {
            // Only rows that match both the image file and the group are overwritten. "false" is
            // written in lower case here and "False" elsewhere; bool.Parse accepts both.
            var rows = scannedDataSet.Tables["IndividualCellValue"].AsEnumerable().Where(row => row.Field<long>("imageFileOrderNumber") == imageFileOrderNumber && row.Field<long>("groupID") == groupID);
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    row["cellValue"] = cellValue;
                    row["cellState"] = cellState;
                    row["merged"] = "false";
                    row["adopted"] = "false";
                }
            }

            UpdateDataBase();
        }

        /// <summary>
        /// imageFileOrderNumberのIndividualCellValueに該当する値をクリアする
        /// </summary>
        /// <param name="imageFileOrderNumber"></param>
        public void DeleteIndividualCellValue(long imageFileOrderNumber)
        {
            // Resets every group of the image file: the value becomes empty and the state becomes
            // notChanged.
            var rows = scannedDataSet.Tables["IndividualCellValue"].AsEnumerable().Where(row => row.Field<long>("imageFileOrderNumber") == imageFileOrderNumber);
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    row["cellValue"] = "";
                    row["cellState"] = Enums.CorrectStateType.notChanged;
                    row["merged"] = "False";
                    row["adopted"] = "False";
                }
            }

            UpdateDataBase();
        }

        /// <summary>
        /// IndividualCellValueをReadする
        /// </summary>
        /// <param name="imageFileOrderNumber"></param>
        public DataRow[] GetReScanImageIndividualCellValue(long imageFileOrderNumber, long groupID)
        {
            // The result is returned as an array snapshot; changing its rows still changes the
            // table, because they are the same DataRow objects.
            var rows = scannedDataSet.Tables["IndividualCellValue"].AsEnumerable().Where(row => row.Field<long>("imageFileOrderNumber") == imageFileOrderNumber && row.Field<long>("groupID") == groupID);
            return rows.ToArray();
        }

        /// <summary>
        /// 書き換える正誤ステータスを返す
        /// </summary>
        /// <param name="newCellValue"></param>
        /// <param name="originalCellValue"></param>
        /// <param name="oldCorrectType"></param>
        /// <returns></returns>
        protected Enums.CorrectStateType GetNewCorrectState(string newCellValue, string originalCellValue, Enums.CorrectStateType oldCorrectType)
        {
            // For notChanged, confirmed and corrected, the new value is compared with the
            // original. With an original of "A", a new value of "A" gives confirmed and "B" gives
            // corrected. corrected_saved and any other state are kept as they are.
            switch (oldCorrectType)
            {
                case Enums.CorrectStateType.notChanged:
                case Enums.CorrectStateType.confirmed:
                case Enums.CorrectStateType.corrected:
                    if (newCellValue == originalCellValue)
                        return Enums.CorrectStateType.confirmed;
                    else
                        return Enums.CorrectStateType.corrected;

                case Enums.CorrectStateType.corrected_saved:
                    return oldCorrectType;
            }
            return oldCorrectType;
        }

        /// <summary>
        /// 該当用紙のKeyValueを取得します
        /// </summary>
        /// <param name="sheetOrderNumber"></param>
        /// <returns></returns>
        public string GetKeyValue(int sheetOrderNumber)
        {
            // Only NoError image files of the sheet are used, joined to their cells and then to
            // groups whose isKey text parses as true. bool.Parse throws on any isKey value other
            // than true or false.
            var retRows = from imgFile in scannedDataSet.Tables["ImageFile"].AsEnumerable().Where(imgFile => imgFile.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError && imgFile.Field<long>("sheetOrderNumber") == sheetOrderNumber)
                          join cell in scannedDataSet.Tables["ScannedDataCell"].AsEnumerable() on imgFile.Field<long>("imageFileOrderNumber") equals cell.Field<long>("imageFileOrderNumber")
                          join gr in scannedDataSet.Tables["Groups"].AsEnumerable() on cell.Field<long>("groupID") equals gr.Field<long>("groupID")
                          where bool.Parse(gr.Field<string>("isKey")) == true
                          select new { order = gr.Field<long>("orderNumber"), cell };

            string retVal = string.Empty;

            // Key cells are joined in group orderNumber order with no separator; groups ordered 1
            // and 2 holding "12" and "34" give "1234". When nothing matches, the result is the
            // empty string.
            foreach (var retRow in retRows.OrderBy(c => c.order).Select(c => c.cell))
            {
                retVal += retRow.Field<string>("cellValue");
            }

            return retVal;
        }

        /// <summary>
        /// 総ページ数を返します
        /// </summary>
        /// <returns></returns>
        public int GetSheetCount()
        {
            //総ページ数、OCR対象グループの作成
            var hashListMax = from imgFile in (from imgFile in scannedDataSet.Tables["ImageFile"].AsEnumerable() where imgFile.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError && imgFile.Field<long>("sheetImageType") == (int)Enums.sheetImageType.read && imgFile.Field<long>("pageNumber") == 1 select imgFile)
                              join sub in (from isUsed in scannedDataSet.Tables["IsUsed"].AsEnumerable().Where(isUsed => isUsed.Field<long>("attribute") == (int)Enums.Attribute.ImageFile) select isUsed)
                                  on imgFile.Field<long>("imageFileOrderNumber") equals sub.Field<long>("targetID")
                                  into g
                              from sub in g.DefaultIfEmpty()
                              where sub == null || bool.Parse(sub.Field<string>("isUsed")) == true
                              select new { imgFile };

            // Counts NoError read images whose pageNumber is 1, so each sheet is counted once. The
            // left join keeps an image that has no ImageFile IsUsed row or whose row reads true,
            // so logically deleted pages drop out. An image with several matching IsUsed rows
            // would be counted once for each row.
            return hashListMax.Count();
        }

        /// <summary>
        /// Thresholds sit two levels deep in OptionValue: a parent row tied to the image file, then
        /// OptionValue child rows whose targetID is the parent's optionValueID. Each child's
        /// optionName is parsed as an int to give the MarkUnitType and its optionValue as a double.
        /// Dictionary.Add throws if the same type appears twice, and int.Parse throws on a
        /// non-numeric optionName.
        /// </summary>
        public Dictionary<Enums.MarkUnitType, double> GetThreshold(int imageFileOrderNumber)
        {
            //OptionValueに書き込まれている閾値情報の取得
            var retRows = from row1 in scannedDataSet.Tables["OptionValue"].AsEnumerable().Where(row1 => row1.Field<long>("attribute") == (long)Enums.Attribute.ImageFile).Where(row1 => row1.Field<long>("targetID") == imageFileOrderNumber)
                          join row2 in scannedDataSet.Tables["OptionValue"].AsEnumerable()
                          on row1.Field<long>("optionValueID") equals row2.Field<long>("targetID")
                          select new { row1, row2 };

            var retRowsFilter = from c in retRows.Where(c => c.row2.Field<long>("attribute") == (int)Enums.Attribute.OptionValue)
                                select c.row2;

            Dictionary<Enums.MarkUnitType, double> thresholdValues = new Dictionary<Enums.MarkUnitType, double>();

            foreach (var retRow in retRowsFilter)
            {
                thresholdValues.Add((Enums.MarkUnitType)int.Parse(retRow.Field<string>("optionName")), double.Parse(retRow.Field<string>("optionValue")));
            }

            return thresholdValues;
        }
        /// <summary>
        /// Parents that have a child named licenseCode are left out, only one-digit option names
        /// are kept, and for each mark type the first value met wins, so repeated types across
        /// images do not throw.
        /// </summary>
        public Dictionary<Enums.MarkUnitType, double> GetThreshold(IEnumerable<int> imageFileOrderNumbers)
        {
            var retRows2 = scannedDataSet.Tables["OptionValue"].AsEnumerable().Where(row1 => row1.Field<long>("attribute") == (long)Enums.Attribute.OptionValue).Where(row1 => row1.Field<string>("optionName") == "licenseCode");

            // The query is deferred, so retRows2 is evaluated again for each parent row tested
            // below.
            var licenseCodeParentIDs = retRows2.Select(row1 => row1.Field<long>("targetID"));
            //OptionValueに書き込まれている閾値情報の取得
            var retRows = from row1 in scannedDataSet.Tables["OptionValue"].AsEnumerable().Where(row1 => row1.Field<long>("attribute") == (long)Enums.Attribute.ImageFile).Where(row1 => imageFileOrderNumbers.Contains((int)row1.Field<long>("targetID"))).Where(row1 => !licenseCodeParentIDs.Contains(row1.Field<long>("optionValueID")))
                          join row2 in scannedDataSet.Tables["OptionValue"].AsEnumerable()
                          on row1.Field<long>("optionValueID") equals row2.Field<long>("targetID")
                          select new { row1, row2 };

            // The "^[0-9]$" filter lets through only names that int.Parse accepts as a single
            // digit, 0 to 9.
            var retRowsFilter = from c in retRows.Where(c => c.row2.Field<long>("attribute") == (int)Enums.Attribute.OptionValue
            && System.Text.RegularExpressions.Regex.IsMatch(c.row2.Field<string>("optionName"), "^[0-9]$"))
                                select c.row2;

            Dictionary<Enums.MarkUnitType, double> thresholdValues = new Dictionary<Enums.MarkUnitType, double>();

            foreach (var retRow in retRowsFilter)
            {
                var type = (Enums.MarkUnitType)int.Parse(retRow.Field<string>("optionName"));

                if (!thresholdValues.ContainsKey(type))
                {
                    thresholdValues.Add(type, double.Parse(retRow.Field<string>("optionValue")));
                }
            }

            return thresholdValues;
        }
        #endregion
        #endregion
        #endregion
    }
}
