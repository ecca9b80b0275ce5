/*
 * Builds arrays of sheet definition rows for the sheet selection screen from two sources: sheet
 * tables read through SheetInfoDAO, and .sssetting files in a given directory. GetAllCustomSheets
 * produces the file-based rows. It loads every file into one DataSet built from the sheet-info
 * schema, then writes derived mark-group and kamokuType values into each Sheet row. The public
 * entry points concatenate these sources in a fixed order. GetAllSheets and GetFreeFormatSheets
 * also read the FreeFormat folder under the RootSaveDirectoryPath user setting. Each method
 * creates and disposes its own DAO, so the calls share no state.
 */
using CommonXDAO;
using Core;
using static Core.BaseDAO;
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace CommonSettingBL
{
    /// <summary>
    /// 設定データ選択画面に関わるビジネスロジック
    /// </summary>
    public class SelectScannedDataBL
    {
        /// <summary>
        /// データベースからすべて様式情報を取得して、指定した様式ディレクトリパスから様式ファイルを取得する
        /// 制限はしない
        /// </summary>
        /// <param name="connStringSheetInfo"></param>
        /// <param name="customSheetDirectoryPath"></param>
        /// <returns></returns>
        public static DataRow[] GetAllSheets(string connStringSheetInfo, string customSheetDirectoryPath, DBType targetDB)
        {
            // The result holds rows from customSheetDirectoryPath first, then database standard
            // sheets, then the FreeFormat files. Each block is sorted on its own, and the combined
            // array is not re-sorted.
            List<DataRow> dataRowList = new List<DataRow>();
            dataRowList.AddRange(GetAllCustomSheets(customSheetDirectoryPath));
            dataRowList.AddRange(GetAllStandardSheets(connStringSheetInfo, targetDB));
            // If RootSaveDirectoryPath is unset, the default empty string makes Path.Combine
            // return the relative path "FreeFormat".
            var globalUserSheetDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "FreeFormat");
            dataRowList.AddRange(GetAllCustomSheets(globalUserSheetDirectoryPath)); ;
            return dataRowList.ToArray();
        }
        /// <summary>
        /// 指定した様式ディレクトリパスから様式ファイルを取得して、
        /// データベースからSHEET_APPが束縛に準ずる様式情報を取得する
        /// </summary>
        /// <param name="connStringSheetInfo"></param>
        /// <param name="customSheetDirectoryPath"></param>
        /// <param name="sheetApp"></param>
        /// <returns></returns>
        public static DataRow[] GetCustomSheetsAndUseSheets(string connStringSheetInfo, string customSheetDirectoryPath, DBType targetDB, Enums.SHEET_APP sheetApp)
        {
            // Unlike GetAllSheets, the database rows here are filtered by sheetApp through
            // getUseSheets, and the FreeFormat folder is not read.
            List<DataRow> dataRowList = new List<DataRow>();
            dataRowList.AddRange(GetAllCustomSheets(customSheetDirectoryPath));
            dataRowList.AddRange(getUseSheets(connStringSheetInfo, targetDB, sheetApp));
            return dataRowList.ToArray();
        }

        public static DataRow[] GetFreeFormatSheets()
        {
            List<DataRow> dataRowList = new List<DataRow>();
            // Uses the same FreeFormat lookup as GetAllSheets, but returns those rows alone,
            // without database or other custom rows.
            var globalUserSheetDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "FreeFormat");
            dataRowList.AddRange(GetAllCustomSheets(globalUserSheetDirectoryPath)); ;
            return dataRowList.ToArray();
        }
        /// <summary>
        /// データベースからすべての標準様式を取得する
        /// </summary>
        /// <param name="connStringSheetInfo"></param>
        /// <returns></returns>
        public static DataRow[] GetAllStandardSheets(string connStringSheetInfo, DBType targetDB)
        {
            DataTable sheetTable;
            // The DAO is disposed before sorting; the sort runs on the in-memory DataTable that
            // the DAO returned.
            using (SheetInfoDAO sheetInfoDAO = new SheetInfoDAO(connStringSheetInfo, targetDB))
            {
                sheetTable = sheetInfoDAO.GetSheetsForSelectSheet();
            }

            // The type column must come back as a 64-bit integer for Field<long> to read it.
            var orderedRows = sheetTable.AsEnumerable().OrderBy(row => row.Field<long>("type"));
            return orderedRows.ToArray();
        }

        /// <summary>
        /// データベースからSHEET_APPが束縛に準ずる標準様式を取得する
        /// </summary>
        /// <param name="connStringSheetInfo"></param>
        /// <param name="sheetApp"></param>
        /// <returns></returns>
        private static DataRow[] getUseSheets(string connStringSheetInfo, DBType targetDB, Enums.SHEET_APP sheetApp)
        {
            DataTable sheetTable;
            using (SheetInfoDAO sheetInfoDAO = new SheetInfoDAO(connStringSheetInfo, targetDB))
            {
                sheetTable = sheetInfoDAO.GetSheetsJoinSheet_APPAndMarkGroup_AndScoringSheet();
            }
            // Attributeの制限
            for (int i = sheetTable.Rows.Count - 1; i >= 0; i--)
            {
                // Indexes are walked from the end, so removing the current row never shifts a row
                // that is still to be visited.
                var tableRow = sheetTable.Rows[i];
                // SHEET_APP is treated as a bit set; NULL and the text 未定 both count as 0, meaning
                // no bits are set.
                var attribute = tableRow["SHEET_APP"] == DBNull.Value || tableRow["SHEET_APP"].ToString().Trim() == "未定" ? 0 : Convert.ToInt64(tableRow["SHEET_APP"]);
                // A row survives only when every bit of sheetApp is present in its attribute. With
                // sheetApp 2, attribute 3 gives 3 & 2 = 2 and is kept, while attribute 1 gives 0
                // and is removed. An attribute of 0 is removed unless sheetApp is itself 0.
                if ((attribute & (long)sheetApp) != (long)sheetApp)
                {
                    sheetTable.Rows.Remove(tableRow);
                }
            }

            // Here type is read as a string, so rows sort in text order; for example, "10" comes
            // before "2".
            var orderedRows = sheetTable.AsEnumerable().OrderBy(row => row.Field<string>("type"));
            return orderedRows.ToArray();
        }

        /// <summary>
        /// 得点式であるかどうかわからない、様式定義ファイル(カスタム様式定義ファイル)を取得する
        /// </summary>
        /// <param name="customSheetDirectoryPath"></param>
        /// <returns></returns>
        public static DataRow[] GetAllCustomSheets(string customSheetDirectoryPath)
        {
            var sheetInfoSchemaFilePath = SettingFilesPath.GetSheetInfoSchemaFilePath();

            // Only the top level of customSheetDirectoryPath is searched.
            string[] customSheetfilePaths = FileControler.GetFiles(customSheetDirectoryPath, ".sssetting", SearchOption.TopDirectoryOnly);

            DataSet sheetInfoDataSet = new DataSet();
            sheetInfoDataSet.ReadXmlSchema(sheetInfoSchemaFilePath);
            // These three columns are added without a type, so DataColumn makes them strings, and
            // the long values assigned below are stored as text.
            sheetInfoDataSet.Tables["sheet"].Columns.Add("MarkGroupType");
            sheetInfoDataSet.Tables["sheet"].Columns.Add("markGroupType_scoring");
            sheetInfoDataSet.Tables["sheet"].Columns.Add("kamokuType");

            // The same data set is passed for every file, so whatever each call loads collects in
            // the tables that the joins below read.
            foreach (string filePath in customSheetfilePaths)
            {
                XControler.XMLToDataSet(ref sheetInfoDataSet, filePath);
            }

            // Joins Sheet to SheetPage to MarkCategory by ID and keeps categories whose
            // markGroupType is exactly answer or exactly scoring. A sheet with no such category
            // keeps its markGroupType unchanged.
            var values = (from sheetRow in sheetInfoDataSet.Tables["Sheet"].AsEnumerable()
                          join sheetPageRow in sheetInfoDataSet.Tables["SheetPage"].AsEnumerable()
                          on sheetRow["ID"] equals sheetPageRow["sheetID"]
                          select new { sheetRow, sheetPageRow }
                    into r
                          join MarkCategoryRow in sheetInfoDataSet.Tables["MarkCategory"].AsEnumerable()
                          on r.sheetPageRow["ID"] equals MarkCategoryRow["sheetPageID"]
                          select new { r.sheetPageRow, r.sheetRow, MarkCategoryRow }
                    into r
                          where Convert.ToInt64(r.MarkCategoryRow["markGroupType"]) == (long)Enums.MarkGroupType.answer
                          || Convert.ToInt64(r.MarkCategoryRow["markGroupType"]) == (long)Enums.MarkGroupType.scoring
                          select new { sheetrow = r.sheetRow, groupType = Convert.ToInt64(r.MarkCategoryRow["markGroupType"]) }
                    );

            // データIDの中からDefinition.Enums.MarkGroupType.answer」と「Definition.Enums.MarkGroupType.scoring」を取得して、様式定義ファイルにそれを追加する
            foreach (var value in values)
            {
                // A sheet can match several categories, and each match overwrites the column, so
                // the last pair enumerated decides the stored value.
                value.sheetrow["markGroupType"] = value.groupType;
            }

            // Uses the same joins, but the test here is bitwise: any markGroupType with the
            // scoring bit set matches, including values that combine scoring with other bits,
            // which the exact test above rejects.
            var valuesScoring = (from sheetRow in sheetInfoDataSet.Tables["Sheet"].AsEnumerable()
                                 join sheetPageRow in sheetInfoDataSet.Tables["SheetPage"].AsEnumerable()
                                 on sheetRow["ID"] equals sheetPageRow["sheetID"]
                                 select new { sheetRow, sheetPageRow }
                    into r
                                 join MarkCategoryRow in sheetInfoDataSet.Tables["MarkCategory"].AsEnumerable()
                                 on r.sheetPageRow["ID"] equals MarkCategoryRow["sheetPageID"]
                                 select new { r.sheetPageRow, r.sheetRow, MarkCategoryRow }
                    into r
                                 where ((Enums.MarkGroupType)r.MarkCategoryRow["markGroupType"] & Enums.MarkGroupType.scoring) == Enums.MarkGroupType.scoring
                                 select new { sheetrow = r.sheetRow, groupType = Convert.ToInt64(r.MarkCategoryRow["markGroupType"]) }
                    );

            // データIDの中から採点であるグループを取得して、様式定義ファイルにそれを追加する
            foreach (var value in valuesScoring)
            {
                // Sheets with no matching category leave markGroupType_scoring as DBNull.
                value.sheetrow["markGroupType_scoring"] = value.groupType;
            }

            // kamokuType is taken from OptionValue rows whose targetID is a sheet ID. The row must
            // carry the Sheet attribute and be named "kamokuType".
            var valuesOptonValue = (from sheetRow in sheetInfoDataSet.Tables["Sheet"].AsEnumerable()
                                    join optionValueRow in sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                                    on sheetRow["ID"] equals optionValueRow["targetID"]
                                    select new { sheetRow, optionValueRow }
                    into r
                                    where Convert.ToInt64(r.optionValueRow["attribute"]) == (long)Enums.Attribute.Sheet
                                    && r.optionValueRow["optionName"].ToString() == "kamokuType"
                                    select new { sheetrow = r.sheetRow, kamokuType = r.optionValueRow["optionValue"].ToString() }
                    );

            // データIDの中から科目区分を取得して、様式定義ファイルにそれを追加する
            foreach (var value in valuesOptonValue)
            {
                // When several matching OptionValue rows share a sheet ID, the last one enumerated
                // wins; sheets with none keep kamokuType as DBNull.
                value.sheetrow["kamokuType"] = value.kamokuType;
            }

            // The returned rows stay attached to this local data set's Sheet table and are ordered
            // by type as text. Sheets without mark data are returned too.
            var orderedRows = sheetInfoDataSet.Tables["Sheet"].AsEnumerable().OrderBy(row => row.Field<string>("type"));
            return orderedRows.ToArray();
        }
    }
}
