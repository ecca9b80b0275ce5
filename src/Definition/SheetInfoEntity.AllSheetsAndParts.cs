/*
 * Answers queries over the sheet-definition tables held by this partial class: sheet, sheet page,
 * mark category, mark area, mark unit, part, option value and link-table rows. Mark categories are
 * reached from a sheet through its pages, and categories reach their units through mark areas.
 * Parts are found either through the Map_MarkCategory_Part link table or through OptionValue rows
 * whose targetID is the part ID. Two static methods build a sheet list from custom setting files
 * plus standard sheets read through a DAO. SetPartAngle writes into shared Part rows, so later
 * readers of the angle column see its result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using CommonXDAO;

using Core;

namespace Definition
{
    public partial class SheetInfoEntity
    {
        /// <summary>
        /// Builds one output row per mark category that has the answer or scoring bit, across every
        /// page of the sheet with the given type. Choices joins the markValue of every unit under
        /// every area of that category. For example, areas holding units "1","2" and "3" with
        /// delimiter "," give "1,2,3".
        /// </summary>
        public DataTable GetMarkCategoryAndChoicesDt(string sheetType, string choicesDelimiter)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(columnName_MarkCategoryAndChoicesDt_MarkCategoryName);
            dataTable.Columns.Add(columnName_MarkCategoryAndChoicesDt_MarkGroupType);
            dataTable.Columns.Add(columnName_MarkCategoryAndChoicesDt_Choices);

            // Apostrophes are doubled so the type stays a literal inside the filter expression,
            // and null is treated as empty; a sheet of that type must exist, since only the first
            // match is read.
            var targetSheetRow = sheet.Select("[type] = '" + (sheetType ?? string.Empty).Replace("'", "''") + "'");
            var targetSheetpageRow = sheetPage.Select(string.Format("[sheetID] = " + ((long)targetSheetRow[0]["ID"])));
            for (int j = 0; j < targetSheetpageRow.Length; j++)
            {
                long targetSheetPageID = (long)targetSheetpageRow[j]["ID"];

                DataRow[] markCategoryRows = markCategory.Select(string.Format("[sheetPageID] = " + targetSheetPageID));
                for (int i = 0; i < markCategoryRows.Length; i++)
                {
                    DataRow markCategoryRow = markCategoryRows[i];
                    // The value is read through ToString and parsed, so any numeric column type
                    // works; it is a bit set of MarkGroupType flags.
                    int markGroupType = int.Parse(markCategoryRow["markGroupType"].ToString());

                    //////計算用のマークグループ///////
                    bool isCalcMarkGroup = (markGroupType & (int)Enums.MarkGroupType.answer) == (int)Enums.MarkGroupType.answer
                                            || (markGroupType & (int)Enums.MarkGroupType.scoring) == (int)Enums.MarkGroupType.scoring;

                    // Only the two bits are tested and other bits are ignored, so a value
                    // combining answer with freeField still qualifies.
                    if (isCalcMarkGroup)
                    {
                        long markCategoryID = (long)markCategoryRow["ID"];
                        string markCategoryName = markCategoryRow["displayName"].ToString();
                        string choices = "";
                        DataRow[] markAreaRows = markArea.Select(string.Format("[markCategoryId] = " + markCategoryID));
                        for (int i2 = 0; i2 < markAreaRows.Length; i2++)
                        {
                            DataRow markAreaRow = markAreaRows[i2];
                            long markAreaID = (long)markAreaRow["ID"];
                            DataRow[] markUnitRows = markUnit.Select(string.Format("[markAreaId] = " + markAreaID));

                            for (int j2 = 0; j2 < markUnitRows.Length; j2++)
                            {
                                // The delimiter goes before every value but the first, so there is
                                // never a leading or trailing delimiter; an empty markValue still
                                // adds a delimiter.
                                if (choices.Length > 0) choices += choicesDelimiter;
                                DataRow markUnitRow = markUnitRows[j2];
                                choices += markUnitRow["markValue"].ToString();
                            }
                        }

                        DataRow sourceLine = dataTable.NewRow();
                        sourceLine[columnName_MarkCategoryAndChoicesDt_MarkCategoryName] = markCategoryName;
                        sourceLine[columnName_MarkCategoryAndChoicesDt_Choices] = choices;
                        // The group type is copied from the source row as stored, not from the
                        // parsed int.
                        sourceLine[columnName_MarkCategoryAndChoicesDt_MarkGroupType] = markCategoryRow["markGroupType"];
                        dataTable.Rows.Add(sourceLine);
                    }
                }
            }

            return dataTable;
        }

        /// <summary>
        /// 総合得点部品を取得する
        /// </summary>
        /// <param name="targetSheetPageID"></param>
        /// <returns></returns>
        public IEnumerable<DataRow> GetTotalScorePart(int targetSheetPageID)
        {
            // Shortcut for GetParts with the TotalScore part type.
            return GetParts(targetSheetPageID, Enums.PartTypeEnum.TotalScore);
        }

        /// <summary>
        /// 指定条件の部品を取得する
        /// </summary>
        /// <param name="targetSheetPageID"></param>
        /// <param name="targetPartType"></param>
        public IEnumerable<DataRow> GetParts(int targetSheetPageID, Enums.PartTypeEnum targetPartType)
        {
            // A part is linked to its page and to its type by two separate OptionValue rows
            // (parentSheetPageID and partType) on the same targetID. Only parts that have both rows
            // are returned. Both are compared as text, so the page id and the enum's integer must
            // match the stored strings exactly.
            var joinedSheetPAgeAndOptionValueAndPart =
                   from optParentSheetPageID
                      in sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                      .Where(r => r.Field<long>("attribute") == (long)Enums.Attribute.Part)
                      .Where(r => r.Field<string>("optionName") == "parentSheetPageID")
                      .Where(r => r.Field<string>("optionValue") == targetSheetPageID.ToString())
                   join optPartType
                      in sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                      .Where(r => r.Field<long>("attribute") == (long)Enums.Attribute.Part)
                      .Where(r => r.Field<string>("optionName") == "partType")
                      .Where(r => r.Field<string>("optionValue") == ((int)targetPartType).ToString())
                   on optParentSheetPageID.Field<long>("targetID") equals optPartType.Field<long>("targetID")
                   join part
                      in sheetInfoDataSet.Tables["Part"].AsEnumerable()
                   on optParentSheetPageID.Field<long>("targetID") equals part.Field<long>("ID")
                   select part;
            // The query is deferred, so it is evaluated on each enumeration against the tables as
            // they are at that time.
            return joinedSheetPAgeAndOptionValueAndPart;
        }

        /// <summary>
        /// 指定条件の部品を取得する
        /// </summary>
        /// <param name="markCatagoryID"></param>
        /// <returns></returns>
        public DataRow[] GetParts(int markCatagoryID)
        {
            // Returns the parts linked to the category, ordered by the link row's orderNumber;
            // Convert.ToInt64 accepts whatever numeric or string type that column holds. A part
            // linked twice appears twice.
            var query = from parts in this.sheetInfoDataSet.Tables["Part"].AsEnumerable()
                        join map in this.sheetInfoDataSet.Tables["Map_MarkCategory_Part"].AsEnumerable()
                        on parts.Field<long>("ID") equals map.Field<long>("partID")
                        where map.Field<long>("markCategoryID") == markCatagoryID
                        orderby Convert.ToInt64(map.Field<object>("orderNumber"))
                        select parts;

            return query.ToArray();
        }

        /// <summary>
        /// 指定条件の部品を取得する
        /// </summary>
        /// <param name="markCatagoryID"></param>
        /// <returns></returns>
        public DataRow[] GetDataRows(int markCatagoryID)
        {
            // Runs the same query as GetParts(int), so both return the same rows in the same
            // order.
            var query = from parts in this.sheetInfoDataSet.Tables["Part"].AsEnumerable()
                        join map in this.sheetInfoDataSet.Tables["Map_MarkCategory_Part"].AsEnumerable()
                        on parts.Field<long>("ID") equals map.Field<long>("partID")
                        where map.Field<long>("markCategoryID") == markCatagoryID
                        orderby Convert.ToInt64(map.Field<object>("orderNumber"))
                        select parts;

            return query.ToArray();
        }

        /// <summary>
        /// 全部の帳票情報を取る
        /// </summary>
        /// <param name="connStringSheetInfo"></param>
        /// <param name="customSheetDirectoryPath"></param>
        /// <returns></returns>
        public static DataRow[] GetAllSheets(string connStringSheetInfo, string customSheetDirectoryPath, BaseDAO.DBType targetDB = BaseDAO.DBType.SQLite, List<string> ignoreClassNamePartList = null)
        {
            // Custom sheets come first, then standard ones; each group is sorted on its own and
            // the two are not merged or deduplicated.
            List<DataRow> sheetRowList = new List<DataRow>();
            sheetRowList.AddRange(getAllCustomSheets(customSheetDirectoryPath));
            sheetRowList.AddRange(getAllStandardSheets(connStringSheetInfo, targetDB));

            return sheetRowList.ToArray();
        }
        /// <summary>
        /// 標準帳票の情報を取る
        /// </summary>
        /// <param name="connStringSheetInfo"></param>
        /// <param name="targetDB"></param>
        /// <returns></returns>
        private static DataRow[] getAllStandardSheets(string connStringSheetInfo, BaseDAO.DBType targetDB)
        {
            DataTable sheetDataTable;
            // The DAO is disposed right after the read; the returned table remains usable after
            // that.
            using (SheetInfoDAO sheetInfoDao = new SheetInfoDAO(connStringSheetInfo, targetDB))
            {
                sheetDataTable = sheetInfoDao.GetAllSheetsAndJoinOption();
            }

            // Standard sheets are ordered by numeric ID.
            var query = from row in sheetDataTable.AsEnumerable() orderby row.Field<long>("ID") select row;

            return query.ToArray();
        }
        /// <summary>
        /// カスタム帳票の情報を取る
        /// </summary>
        /// <param name="customSheetDirectoryPath"></param>
        /// <returns></returns>
        private static DataRow[] getAllCustomSheets(string customSheetDirectoryPath)
        {
            // The schema is loaded before any file so that every file's rows go into the same
            // typed tables; only files ending in .sssetting directly inside the directory are
            // read, and all their Sheet rows are merged then sorted by type string.
            string xdbXSDFileName = SettingFilesPath.GetSheetInfoSchemaFilePath();
            string[] sheetSettingFilePaths = FileControler.GetFiles(customSheetDirectoryPath, ".sssetting", System.IO.SearchOption.TopDirectoryOnly);
            DataSet ds = new DataSet();
            ds.ReadXmlSchema(xdbXSDFileName);
            foreach (string sheetSettingFile in sheetSettingFilePaths)
            {
                XControler.XMLToDataSet(ref ds, sheetSettingFile);
            }
            var query = from row in ds.Tables["Sheet"].AsEnumerable() orderby row.Field<string>("type") select row;
            return query.ToArray();

        }

        /// <summary>
        /// 部品名取得
        /// </summary>
        public string GetPartName(int partID)
        {
            var opt = GetOptionValue(Enums.Attribute.Part, partID, "partName");
            // Returns the first partName option, or null when the part has none.
            return opt.FirstOrDefault();
        }

        /// <summary>
        /// 最大桁数取得
        /// </summary>
        /// <param name="markCategoryID"></param>
        /// <returns></returns>
        public int GetMaxDigit(long markCategoryID)
        {
            // For each area of the category, takes the longest markValue among its units and sums
            // over the areas; a null markValue counts as 0. For example, two areas each holding
            // units "0" to "9" give 1+1 = 2. Each area must have at least one unit, since Max over
            // an empty sequence throws.
            return markArea.AsEnumerable()
                  .Where(r => Convert.ToInt64(r.Field<object>("markCategoryId")) == markCategoryID)
                  .Select(areaRow => markUnit.AsEnumerable()
                     .Where(unitRow => Convert.ToInt64(unitRow.Field<object>("markAreaId")) == Convert.ToInt64(areaRow.Field<object>("ID")))
                     .Select(r => r.Field<object>("markValue") == null ? 0 : r.Field<string>("markValue").Length).Max()).Sum();
        }

        /// <summary>
        /// 最小桁数取得
        /// </summary>
        /// <param name="markCategoryID"></param>
        /// <returns></returns>
        public int GetMinDigit(long markCategoryID)
        {
            // The long ID is narrowed to int for the lookup.
            Enums.MarkGroupType markGroupType = GetMarkGroupType((int)markCategoryID);
    
            // A left-aligned category always reports a minimum of 1, whatever its areas hold.
            if ((markGroupType & Enums.MarkGroupType.alignedLeft) == Enums.MarkGroupType.alignedLeft)
            {
                return 1;
            }

            // Same walk as GetMaxDigit but with the shortest value per area. For example, areas
            // with units {"1","10"} and {"0".."9"} give 1+1 = 2.
            return markArea.AsEnumerable()
                .Where(r => Convert.ToInt64(r.Field<object>("markCategoryId")) == markCategoryID)
                .Select(areaRow => markUnit.AsEnumerable()
                    .Where(unitRow => Convert.ToInt64(unitRow.Field<object>("markAreaId")) == Convert.ToInt64(areaRow.Field<object>("ID")))
                    .Select(r => r.Field<object>("markValue") == null ? 0 : r.Field<string>("markValue").Length).Min()).Sum();
        }

        /// <summary>
        /// フリー入力欄を取得する
        /// </summary>
        public DataRow[] GetFreeFieldMarkCategories()
        {
            // Returns every category whose group type has the freeField bit, in ID order;
            // Field<long> requires the column to be typed long.
            var query = markCategory.AsEnumerable()
                        .Where(row => (row.Field<long>("markGroupType") & (long)Enums.MarkGroupType.freeField) == (long)Enums.MarkGroupType.freeField)
                        .OrderBy(row => row.Field<long>("ID"));

            return query.ToArray();
        }

        /// <summary>
        /// 自校採点シートかどうか
        /// </summary>
        /// <param name="sheetType"></param>
        /// <returns></returns>
        public static bool IsJikosaitennSheet(string sheetType)
        {
            // Only "SN-0417" returns true; null and every other value fall through to false.
            switch(sheetType)
            {
                case "SN-0417": // マークデータ付き自校採点HT4.0.6（平成29年4月改版）

                    return true;

                default:

                    break;
            }

            return false;
        }

        /// <summary>
        /// 表裏の最大
        /// </summary>
        public int GetSheetSideCountMax()
        {
            // Starting at 1 means the result is at least 1, even for an empty table.
            int sheetSideCountMax = 1;//表だけの場合は１
            foreach(DataRow row in this.sheet.Rows)
            {
                // Parsing the text form accepts any numeric column type.
                int sheetSideCount = int.Parse(row["sheetSideCount"].ToString());
                if(sheetSideCount > sheetSideCountMax)
                {
                    sheetSideCountMax = sheetSideCount;
                }
            }
            return sheetSideCountMax;
        }

        /// <summary>
        /// 帳票が持っている部品のAngleを部品のAngeleに渡す
        /// </summary>
        private void SetPartAngle(IList<string> targetSheetTypes)
        {
            // For each sheet whose type is in the list, walks page, category, link row and part,
            // and sets the part's angle to its page's sheetAngle as text. A part reached from
            // several pages keeps the angle written last.
            foreach(DataRow sheetRow in this.sheetInfoDataSet.Tables["Sheet"].Rows)
            {
                string sheetType = sheetRow["type"].ToString();
                if(targetSheetTypes.Contains(sheetType))
                {
                    long sheetID = Convert.ToInt64(sheetRow["ID"]);
                    //部品につく角度は帳票の持っている角度にしておく。
                    var query =
                            from sheetPageRow
                                in this.sheetInfoDataSet.Tables["SheetPage"].AsEnumerable()
                                   .Where(sheetPageRow => Convert.ToInt64(sheetPageRow["sheetID"]) == sheetID)
                            join categoryRow
                                in this.sheetInfoDataSet.Tables["MarkCategory"].AsEnumerable()
                            on Convert.ToInt64(sheetPageRow["ID"]) equals Convert.ToInt64(categoryRow["sheetPageID"])
                            join mapRow
                                in this.sheetInfoDataSet.Tables["Map_MarkCategory_Part"].AsEnumerable()
                            on Convert.ToInt64(categoryRow["ID"]) equals Convert.ToInt64(mapRow["markCategoryID"])
                            join partRow
                                in this.sheetInfoDataSet.Tables["Part"].AsEnumerable()
                            on Convert.ToInt64(mapRow["partID"]) equals Convert.ToInt64(partRow["ID"])
                            select new { sheetAngle = sheetPageRow["sheetAngle"].ToString(), part = partRow };

                    // The joins run lazily during this loop; only the angle column is written, and
                    // it is not a join key, so the enumeration is not disturbed.
                    foreach(var pair in query)
                    {
                        pair.part["angle"] = pair.sheetAngle;
                    }
                }
            }
        }

        /// <summary>
        /// 個人情報部品を取得する
        /// </summary>
        /// <param name="sheetTypes">シートタイプ</param>
        /// <returns></returns>
        public DataRow[] GetPersonalInfoPartRows(string sheetTypes)
        {
            // A part qualifies if it has any isPersonalInfo option row, whatever that row's value
            // is; the sheet type must match exactly.
            var query = (
                            from sheetRow
                                in this.sheetInfoDataSet.Tables["Sheet"].AsEnumerable()
                                   .Where(sheetRow => sheetRow["type"].ToString() == sheetTypes)
                            join sheetPageRow
                                in this.sheetInfoDataSet.Tables["SheetPage"].AsEnumerable()
                            on Convert.ToInt64(sheetRow["ID"]) equals Convert.ToInt64(sheetPageRow["sheetID"])
                            join categoryRow
                                in this.sheetInfoDataSet.Tables["MarkCategory"].AsEnumerable()
                            on Convert.ToInt64(sheetPageRow["ID"]) equals Convert.ToInt64(categoryRow["sheetPageID"])
                            join mapRow
                                in this.sheetInfoDataSet.Tables["Map_MarkCategory_Part"].AsEnumerable()
                            on Convert.ToInt64(categoryRow["ID"]) equals Convert.ToInt64(mapRow["markCategoryID"])
                            join partRow
                                in this.sheetInfoDataSet.Tables["Part"].AsEnumerable()
                            on Convert.ToInt64(mapRow["partID"]) equals Convert.ToInt64(partRow["ID"])
                            join optionRow in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                                  .Where(r => Convert.ToInt64(r["attribute"]) == (long)Enums.Attribute.Part 
                                           && r["optionName"].ToString() == "isPersonalInfo")
                            on Convert.ToInt64(partRow["ID"]) equals Convert.ToInt64(optionRow["targetID"])
                            select partRow
                           );

            // Distinct drops repeats that arise when a part is linked to several categories or has
            // several isPersonalInfo rows; DataRow equality is by reference, so it removes only
            // the same row object.
            return query.Distinct().ToArray();
        }


        /// <summary>
        /// 指定されたマークカテゴリの部品の中にスコアリング統計が割り当てられているものがあるかを返す
        /// </summary>
        /// <returns></returns>
        public bool getMarkCategory_isMarkGroupScoringType()
        {
            // Checks every category in the table, not a particular one, with the same
            // answer-or-scoring bit test as GetMarkCategoryAndChoicesDt.
            bool result = false;

            var query = markCategory.AsEnumerable()
                        .Where(c => (c.Field<long>("markGroupType") & (long)Enums.MarkGroupType.answer) == (long)Enums.MarkGroupType.answer
                                 || (c.Field<long>("markGroupType") & (long)Enums.MarkGroupType.scoring) == (long)Enums.MarkGroupType.scoring);

            if (query.Any()) result = true;

            return result;
        }

        /// <summary>
        /// Returns, as strings, the comment-category IDs linked to the given question category; the
        /// argument is parsed with Int32.Parse, so non-numeric text throws FormatException.
        /// </summary>
        public string[] getMarkCategoryDescription(string markCategoryID)
        {

            var query = markCategoryDescription.AsEnumerable()
                             .Where(r => r.Field<long>("markCategoryID_question") == Int32.Parse(markCategoryID))
                             .Select(r => r.Field<long>("markCategoryID_comment").ToString());

            return query.ToArray();
        }

        public DataRow getCategoryScoreArea(string sheetPageID)
        {
            // The ID goes into the filter unquoted, so it must be numeric text; the first matching
            // row is returned, and at least one must exist.
            var filter = "sheetPAgeID = " + sheetPageID.ToString();
            return categorySocreArea.Select(filter)[0];
        }
    }
}
