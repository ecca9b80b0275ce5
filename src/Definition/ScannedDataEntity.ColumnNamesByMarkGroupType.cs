/*
 * Part of ScannedDataEntity that answers lookups used by screen display and number settings. It
 * finds a column's minimum mark digit count, either from the loaded mark error settings or from
 * the error definition tables in the data set. It also builds ordered, de-duplicated lists of
 * group display names, filtered by mark group type bit flags, and short wrappers pick the flag
 * combinations. Data unit options are read through a DAO that is opened and disposed on each call.
 * Cached display cells can be removed, and a unit value collection can be rebuilt from the
 * database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Definition
{
    /// <summary>
    /// 画面表示で使用する解答用紙情報データクラス
    /// </summary>
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        /// <summary>
        /// 各マークの「最低マーク桁数」エラーの有無を判定するために、最低マーク桁数（MinDigit）を求める
        /// 画像ビューワーで利用
        /// </summary>
        public int GetMinDigit(string columnName)
        {
            // The loaded error setting object takes precedence when present, and the data set
            // tables are used only when it is null.
            if (markErrorSettingEntity != null)
            {
                // Collects every error number that the definition classes as a digit error, so any
                // of them can mark a setting as a minimum-digit rule.
                var digitErrNums = markErrorSettingEntity.markErrorDifinitionEntity.GetMarkErrorNumbers(Enums.ErrorJudgeType.markDigitError);
                var list = markErrorSettingEntity.GetMarkErrorSettings(columnName);
                // If the column has several settings with digit error numbers, only the first in
                // list order is used.
                var markErrorSetting = list.FirstOrDefault(val => digitErrNums.Contains(val.MarkErrorNumber));
                if (markErrorSetting != null)
                {
                    // The option text goes through int.Parse, so a missing or non-numeric value
                    // throws instead of defaulting.
                    return int.Parse(markErrorSetting.GetOptionValue("MinMarkDigit"));
                }
                else
                {
                    // Zero means the column has no digit error setting, so no minimum digit count
                    // applies.
                    return 0;
                }
            }
            else
            {
                //１：対象マーク名のグループ情報を取得
                DataRow groupRow = GetGroups(columnName).First();
                //２：マークグループIDを使用して、マークエラー定義情報を取得
                DataRow errorRow = GetMarkErrorDefinition(Convert.ToInt32(groupRow.Field<object>("groupID")), Enums.TargetTable.group);
                //３：エラーオプション値を取得
                Hashtable optionValueHashtable = GetErrorOptionValueHashtable(Convert.ToInt32(errorRow.Field<object>("columnErrorID")));
                //４：最低マーク桁数を返す
                return Convert.ToInt32(optionValueHashtable["minMarkDigit"]);

            }
        }

        /// <summary>
        /// 指定されたマークグループ種別に該当するすべての解答欄マーク列列名を返す
        /// </summary>
        /// <param name="markGroupType"></param>
        /// <returns></returns>
        public IEnumerable<string> GetColumnNamesByMarkGroupType(Enums.MarkGroupType markGroupType, Enums.MarkGroupType withoutMarkGroupType = Enums.MarkGroupType.none)
        {
            var ds = scannedDataSet;
            // Pairs each Groups row with its MarkCategory rows by groupID and drops groups that
            // have none. It reads the type only from the first category and keeps a group when
            // that type shares a bit with markGroupType but none with withoutMarkGroupType. It
            // then joins the group's ScannedDataPage row and keeps it only if at least one
            // ImageFile row has that page ID. Results are ordered by orderNumber, then page ID,
            // then group ID.
            var distinct = (
                from c in ds.Tables["Groups"].AsEnumerable()
                    .GroupJoin(ds.Tables["MarkCategory"].AsEnumerable(),
                        gp => gp.Field<long>("groupID"),
                        category => category.Field<long>("groupID"),
                        (gp, categories) => new { gp = gp, categories = categories })
                    .Where(c => c.categories.Count() > 0)
                    .Where(c => (Convert.ToInt64(c.categories.First().Field<object>("markGroupType")) & (long)markGroupType) != 0)
                    .Where(c => (Convert.ToInt64(c.categories.First().Field<object>("markGroupType")) & (long)withoutMarkGroupType) == 0)
                    .Join(ds.Tables["ScannedDataPage"].AsEnumerable(),
                        c => c.gp.Field<long>("scannedDataPageID"),
                        scannedDataPage => scannedDataPage.Field<long>("scannedDataPageID"),
                        (c, scannedDataPage) => new { c, scannedDataPage })
                    .Where(c => ds.Tables["ImageFile"].AsEnumerable().Count(imageFile => imageFile.Field<long>("scannedDataPageID") == c.scannedDataPage.Field<long>("scannedDataPageID")) > 0)
                orderby c.c.gp.Field<long>("orderNumber"), c.scannedDataPage.Field<long>("scannedDataPageID"), c.c.gp.Field<long>("groupID")
                select c.c.gp.Field<string>("displayName")
                    );
            // Distinct merges groups that share a display name, such as one name on two pages, and
            // ToArray takes a snapshot so later table edits do not change the result.
            return distinct.Distinct().ToArray();
            }

        /// <summary>
        /// Same query as GetColumnNamesByMarkGroupType without the ImageFile check, so groups on
        /// pages that have no image rows are also returned.
        /// </summary>
        public IEnumerable<string> GetColumnNamesByMarkGroupType_noRead(Enums.MarkGroupType markGroupType, Enums.MarkGroupType withoutMarkGroupType = Enums.MarkGroupType.none)
        {
            var ds = scannedDataSet;
            var distinct = (
                from c in ds.Tables["Groups"].AsEnumerable()
                    .GroupJoin(ds.Tables["MarkCategory"].AsEnumerable(),
                        gp => gp.Field<long>("groupID"),
                        category => category.Field<long>("groupID"),
                        (gp, categories) => new { gp = gp, categories = categories })
                    .Where(c => c.categories.Count() > 0)
                    .Where(c => (Convert.ToInt64(c.categories.First().Field<object>("markGroupType")) & (long)markGroupType) != 0)
                    .Where(c => (Convert.ToInt64(c.categories.First().Field<object>("markGroupType")) & (long)withoutMarkGroupType) == 0)
                    .Join(ds.Tables["ScannedDataPage"].AsEnumerable(),
                        c => c.gp.Field<long>("scannedDataPageID"),
                        scannedDataPage => scannedDataPage.Field<long>("scannedDataPageID"),
                        (c, scannedDataPage) => new { c, scannedDataPage })
                orderby c.c.gp.Field<long>("orderNumber"), c.scannedDataPage.Field<long>("scannedDataPageID"), c.c.gp.Field<long>("groupID")
                select c.c.gp.Field<string>("displayName")
                    );

            // Duplicate display names are merged and the result is copied to an array, as in the
            // image-filtered version.
            return distinct.Distinct().ToArray();
        }

        /// <summary>
        /// Same filters, image check and ordering as GetColumnNamesByMarkGroupType, with the image
        /// match written as a block lambda, so both return the same names for the same arguments.
        /// </summary>
        public IEnumerable<string> GetColumnNamesByMarkGroupTypeAns(Enums.MarkGroupType markGroupType, Enums.MarkGroupType withoutMarkGroupType = Enums.MarkGroupType.none)
        {
            var ds = scannedDataSet;
            var distinct = (
                from c in ds.Tables["Groups"].AsEnumerable()
                    .GroupJoin(ds.Tables["MarkCategory"].AsEnumerable(),
                        gp => gp.Field<long>("groupID"),
                        category => category.Field<long>("groupID"),
                        (gp, categories) => new { gp = gp, categories = categories })
                    .Where(c => c.categories.Count() > 0)
                    .Where(c => (Convert.ToInt64(c.categories.First().Field<object>("markGroupType")) & (long)markGroupType) != 0)
                    .Where(c => (Convert.ToInt64(c.categories.First().Field<object>("markGroupType")) & (long)withoutMarkGroupType) == 0)
                    .Join(ds.Tables["ScannedDataPage"].AsEnumerable(),
                        c => c.gp.Field<long>("scannedDataPageID"),
                        scannedDataPage => scannedDataPage.Field<long>("scannedDataPageID"),
                        (c, scannedDataPage) => new { c, scannedDataPage })
                    .Where(c => ds.Tables["ImageFile"].AsEnumerable().Count(imageFile =>
                    {
                        // A page passes when any ImageFile row carries its scannedDataPageID.
                        return imageFile.Field<long>("scannedDataPageID") == c.scannedDataPage.Field<long>("scannedDataPageID");
                    }) > 0)
                orderby c.c.gp.Field<long>("orderNumber"), c.scannedDataPage.Field<long>("scannedDataPageID"), c.c.gp.Field<long>("groupID")
                select c.c.gp.Field<string>("displayName")
                    );
            return distinct.Distinct().ToArray();
        }

        /// <summary>
        /// Xml形式でScannedDataSetを書き出す
        /// </summary>
        /// <param name="xmlFilePath">XMLの書き出しパス</param>
        public void WriteXml_ScannedDataSet(string xmlFilePath, XmlWriteMode xmlWriteMode)
        {
            // Writes every table of the data set to the given path, and the XmlWriteMode chooses
            // whether the schema or a diffgram is included.
            scannedDataSet.WriteXml(xmlFilePath, xmlWriteMode);
        }

        #region IGettableNumberSetting メンバ

        /// <summary>
        /// 「数字」マークの欄のマーク列名リストを取得
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetNumberMarkColumnNames()
        {
            // Only number groups on pages that have image rows are returned.
            return GetColumnNamesByMarkGroupType(Enums.MarkGroupType.number);
        }

        public IEnumerable<string> GetNumberMarkColumnNames_noRead()
        {
            // Number groups are returned whether or not their page has image rows.
            return GetColumnNamesByMarkGroupType_noRead(Enums.MarkGroupType.number);
        }
        /// <summary>
        /// 「数字」「記号＋数字」マークの欄のマーク列名リストを取得
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetNumMarkColumnNames()
        {
            // The numMark flag selects number and symbol-plus-number groups on pages that have
            // images.
            return GetColumnNamesByMarkGroupType(Enums.MarkGroupType.numMark);
        }

        /// <summary>
        /// 記述解答の「数字」「記号＋数字」「解答番号」欄のマーク列名リストを取得
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetNumMarkAndScoreMarkColumnNames()
        {
            // With the two flags combined, a group qualifies when its category type shares a bit
            // with either flag.
            return GetColumnNamesByMarkGroupType(Enums.MarkGroupType.numMark | Enums.MarkGroupType.scoreMarkAdd);
        }

        /// <summary>
        /// 得点計算式マークで利用していない「数字」「記号＋数字」「解答番号」欄のマーク列名リストを取得
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetNumMarkAndScoreMarkColumnNamesForQuestionMarkDelete()
        {
            // A category whose type carries scoreMarkAdd bits passes the first filter but fails
            // the exclusion filter, so only the numMark groups without those bits remain.
            return GetColumnNamesByMarkGroupType(Enums.MarkGroupType.numMark | Enums.MarkGroupType.scoreMarkAdd, Enums.MarkGroupType.scoreMarkAdd);
        }

        /// <summary>
        /// 「得点自動換算マーク」欄のマーク列名リストを取得
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetScoreMarkColumnNamesForQuestionMarkDelete()
        {
            // Only the scoreMark flag is checked, with no exclusion type.
            return GetColumnNamesByMarkGroupType(Enums.MarkGroupType.scoreMark);
        }

        #endregion IGettableNumberSetting メンバ

        /// <summary>
        /// dataUnitのオプションリストを取得
        /// </summary>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public DataTable GetDataUnitOptionDt(long parentID)
        {
            // The DAO is created for this call and disposed when the using block ends, and the
            // returned DataTable is still used after that. The filter text is built from a long,
            // so it holds only digits and an optional minus sign.
            using (CommonXDAO.ScannedDataDAO dao = new CommonXDAO.ScannedDataDAO(connectionString, targetDBType, false))
            {
                return dao.GetDataunitOption("DATAUNITID = " + parentID);
            }
        }
        /// <summary>
        /// dataUnitの指定オプションの値を取得
        /// </summary>
        /// <param name="parentID"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string GetDataUnitOptionValue(long parentID, string columnName)
        {
            // The empty string is the result when there is no table, no rows, or no option with
            // the requested name.
            string resultStr = "";

            DataTable unitTable;
            using (CommonXDAO.ScannedDataDAO dao = new CommonXDAO.ScannedDataDAO(connectionString, targetDBType, false))
            {
                unitTable = dao.GetDataunitOption("DATAUNITID = " + parentID);
            }
            if (unitTable != null && unitTable.Rows.Count > 0)
            {
                // Option names are compared with ==, which is exact and case-sensitive, and the
                // rows keep their table order.
                DataRow[] dataRows = unitTable.AsEnumerable().Select(row => new { row = row, optionName = row.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) })
                                                             .Where(c => c.optionName == columnName)
                                                             .Select(c => c.row)
                                                             .ToArray();
                // If an option name appears more than once, the value from the first matching row
                // is used.
                if (dataRows.Count() > 0)
                {
                    // A DBNull value becomes an empty string through ToString.
                    resultStr = dataRows[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                }
            }

            return resultStr;
        }

        /// <summary>
        /// 「数字」「記号＋数字」マークの欄のマーク列名リストを取得
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetNumMarkColumnNamesAns()
        {
            // Returns the same numMark list as GetNumMarkColumnNames, built through the
            // block-lambda query.
            return GetColumnNamesByMarkGroupTypeAns(Enums.MarkGroupType.numMark);
        }

        /// <summary>
        /// 指定した表示テーブルのセル情報を削除する
        /// </summary>
        /// <param name="sheetOrderNumber">シート番号</param>
        /// <param name="displayColumnName">表示カラム名</param>
        public void RemoveDisplayTableCell(int sheetOrderNumber, string displayColumnName)
        {
            // Tuple compares its items, so a new tuple with the same sheet number and column name
            // finds the stored entry.
            var key = new Tuple<int, String>(sheetOrderNumber, displayColumnName);

            // A missing key leaves the cell dictionary unchanged.
            if (scannedDataCellDict.ContainsKey(key))
            {
                scannedDataCellDict.Remove(key);
            }
        }

        /// <summary>
        /// Works on the entity passed in, which need not be this instance. It uses the given
        /// connection string but this instance's targetDBType.
        /// </summary>
        public void createUnitValueCollection(ref ScannedDataEntity scannedDataEntity, string scannedDataConnectionString, long parentDataUnitID)
        {
            using (CommonXDAO.ScannedDataDAO scannedDataDao = new CommonXDAO.ScannedDataDAO(scannedDataConnectionString, targetDBType, false))
            {
                // The previous collection is replaced before loading, so if LoadFromDB throws, the
                // entity no longer holds its old values.
                scannedDataEntity.unitValueColle = new UnitValueCollection();
                scannedDataEntity.unitValueColle.LoadFromDB(scannedDataDao, parentDataUnitID);
            }
        }

    }
}
