/*
 * Loads answer data for sheets from a table of text values and records it in ScannedDataEntity as
 * if each data row were a scanned sheet. The table comes either from a Shift_JIS CSV file whose
 * first row holds the column titles, or from a DataTable whose column names are the titles. For
 * every data row and every page up to sheetPage, the code adds an image-file row with blank file
 * fields and stores mark thresholds taken from configuration. It also writes one cell value per
 * group, matched to a column by the group's display name, and creates a unit value with a zero
 * judge value for each mark unit of that group. Column titles are first turned from katakana into
 * numbers when the sheet's questionNameType option asks for it. Everything is collected in the
 * entity and written by a single UpdateDataBase call after the last row; GetThreshold is the
 * helper both readers share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Definition;
using System.IO;
using Core;
using System.Windows.Forms;
using System.Data;
using static Definition.Enums;

namespace CommonReaderBL
{
    /// <summary>
    /// CSVファイルを解析し、提出物にマッピングするクラス
    /// </summary>
    public class CsvFileReader
    {
        /// <summary>
        /// csvの各行データを取得します
        /// </summary>
        /// <param name="csvFilePath"></param>
        public virtual void ReadCsvFile(Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity,
            string csvFilePath, int sheetPage, string[] sheetTypeList)
        {
            //必要な情報を入れるDataTable準備
            DataTable dt = new DataTable();
            // The file is decoded as Shift_JIS, so its column titles must be stored in that
            // encoding to compare equal to the groups' display names below.
            FileContentsGetter_Csv reader = new FileContentsGetter_Csv(csvFilePath, Encoding.GetEncoding("shift_jis"));

            // The empty table created above is replaced by the reader's result, and its row 0 is
            // used only as the title row, never as data.
            dt = reader.GetFileContents();

            // The reader is released before any processing; everything after this works only on
            // dt.
            reader.Dispose();

            // A table with no rows records nothing and skips UpdateDataBase, while a file holding
            // only the title row passes this check but adds no sheets because the row loop starts
            // at 1.
            if (dt.Rows.Count > 0)
            {

                //文字列変換ロジックの読込
                int sheetOrderNumber = scannedDataEntity.GenerateSheetOrderNumber();

                // Unit value IDs are counted locally from one past the current maximum and go up
                // by one for every unit created in this call, e.g. a maximum of 40 gives 41, 42,
                // 43 and so on across all rows and pages.
                long unitValueID = scannedDataEntity.GetMaxUnitValueID() + 1;

                string StringConvertPatternDirPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""),
                                                                        ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
                // sc is used only to decode the column titled 番号.
                var sc = new StringConvertor(StringConvertPatternDirPath, scannedDataEntity.GetStringConvertSetting());

                //設問名がカタカナだったら数値に変換する2021/9/28追加
                string sheetType = sheetTypeList[0];
                // Only the first entry of sheetTypeList is used; its sheet row supplies the ID
                // under which the questionNameType option is looked up.
                DataRow resultTemp = sheetInfoEntity.GetSheet(sheetType);

                long sheetId = resultTemp.Field<long>("ID");
                string[] colValue = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, (int)sheetId, "questionNameType");
                // When the option has no value, titles are compared exactly as read from the file.
                if (colValue.Length > 0)
                {
                    // Only the first option value is parsed, and int.Parse throws if it is not
                    // numeric.
                    if (int.Parse(colValue[0]) == (int)Definition.QuestionSetting.QuestionNameConverter.QuestionNameTypeEnum.Katakana)
                    {
                        foreach (DataColumn col in dt.Columns)
                        {
                            // Only the title cells in row 0 are converted, and empty titles are
                            // skipped; data rows and DataColumn names are left unchanged.
                            if (dt.Rows[0][col.ColumnName] != null && dt.Rows[0][col.ColumnName].ToString().Length>0 )
                            {
                                dt.Rows[0][col.ColumnName] = Definition.QuestionSetting.QuestionNameConverter.ConvertQuestionNameKatakanaToNumber(dt.Rows[0][col.ColumnName].ToString());
                            }
                        }
                    }
                }
                //項目名を取りだす
                //1行目は項目名

                //値を収納
                //0行目はスキップ
                for (int row = 1; row < dt.Rows.Count; row++)
                {
                    //sheetTypeの数だけ、ループ
                    for (int pageCount = 1; pageCount <= sheetPage; pageCount++)
                    {
                        //imageFilesに1レコードの読取画像情報保存用の行作成
                        DataRow imageFilesRow = scannedDataEntity.GetNewImageFileRow();

                        // Pages are chosen by position, so page 1 uses index 0 and page 2 uses
                        // index 1, which means sheetPage must not exceed the number of rows
                        // GetSheetPage returns.
                        DataRow[] pagedt = scannedDataEntity.GetSheetPage();
                        DataRow pagedr = pagedt[pageCount-1];
                        // When there is more than one page row and the row at this position has
                        // sheet type "SN-0431", the following row is used instead; e.g. with rows
                        // [SN-0431, X], page 1 takes its scannedDataPageID from X.
                        if (pagedt.Length > 1 && pagedt[pageCount - 1]["sheetType"].ToString() == "SN-0431")
                        {
                            pagedr = pagedt[pageCount];
                        }
                        // This ID links the image-file row to its page and also decides which
                        // groups are filled for it below.
                        int scannedDataPageID = Convert.ToInt32(pagedr["scannedDataPageID"]);

                        // Each page of each data row gets its own image-file order number, which
                        // later keys the thresholds, cell values and unit values created for that
                        // page.
                        int imageFileOrderNumber = scannedDataEntity.GenerateImageFileOrderNumber();
                        imageFilesRow.SetField<long>("imageFileOrderNumber", (long)imageFileOrderNumber);

                        imageFilesRow.SetField<long>("scannedDataPageID", (long)scannedDataPageID);

                        // All pages of one data row share this sheet order number, because it
                        // advances only after the page loop ends.
                        imageFilesRow.SetField<long>("sheetOrderNumber", (long)sheetOrderNumber);

                        imageFilesRow.SetField<long>("pageNumber", (long)pageCount);

                        // No image lies behind these rows, so the identifier and both file names
                        // are blank, mode and error type are zero, and sheetImageType is set to 1.
                        imageFilesRow.SetField<string>("identifierValue", "");

                        imageFilesRow.SetField<long>("readImageMode", 0);

                        imageFilesRow.SetField<long>("readErrorType", 0);

                        imageFilesRow.SetField<long>("sheetImageType", 1);

                        imageFilesRow.SetField<string>("originalFileName", "");

                        imageFilesRow.SetField<string>("fileName", "");


                        //imageFilesに1レコードの読取画像情報保存
                        scannedDataEntity.AddImageFileRow(imageFilesRow);

                        // The identifier passed here is the blank value set above, so every page
                        // of every row asks GetThreshold for the same identifier.
                        Dictionary<MarkUnitType, double> thresholds = GetThreshold(imageFilesRow.Field<string>("identifierValue"), sheetInfoEntity);
                        // Thresholds are stored per page under this page's image-file order
                        // number.
                        scannedDataEntity.SetThreshold(
                            (int)imageFilesRow.Field<long>("imageFileOrderNumber"),
                            thresholds);

                        // Only groups of the chosen page are filled, so each page records only the
                        // columns whose titles match its own groups.
                        DataRow[] groups = scannedDataEntity.GetGroups(scannedDataPageID);

                        foreach (DataRow r in groups)
                        {
                            // Groupに設定された問い名で、列名タイトルから該当するセル値を取得
                            string displayName = r.Field<string>("displayName");
                            // When no column title equals the display name, this empty string is
                            // what gets stored for the group.
                            string CellValue = "";
                            // Columns are scanned left to right and the first matching title wins,
                            // so a later column with the same title is never read.
                            for (int col_i = 0; col_i < dt.Columns.Count; col_i++) 
                            {
                                if (dt.Rows[0][col_i].ToString() == displayName)
                                {
                                    // This compares the row 0 title, not the DataColumn name, so
                                    // the code-table decode runs when the column title is
                                    // "番号".
                                    if ("番号" == dt.Rows[0][col_i].ToString())
                                    {
                                        // The 番号 column is passed through the string-convert
                                        // patterns instead of being stored as raw text.
                                        CellValue = sc.Decode(dt.Rows[row][col_i].ToString(), "番号");
                                    }
                                    else
                                    {
                                        // Any other column is stored as its raw text, except that
                                        // hyphens are normalised as follows.
                                        CellValue = dt.Rows[row][col_i].ToString();
                                        //氏名のハイフンを別の文字に変換する
                                        if (CellValue.Contains("－") || CellValue.Contains("-") || CellValue.Contains("‐"))
                                        {
                                            // Only the first mark category registered under this
                                            // display name is searched, and First throws when
                                            // there is none.
                                            long[] detailIds = sheetInfoEntity.getMarkCategoryIDs(displayName);
                                            DataRow[] armas = sheetInfoEntity.GetMarkAreas(int.Parse(detailIds.First().ToString()));
                                            string new_mark = "";
                                            // Areas are searched in order; in each one the first
                                            // unit whose mark value is one of the three hyphen
                                            // forms supplies the replacement, and the first area
                                            // that has such a unit ends the search.
                                            foreach (DataRow area in armas)
                                            {
                                                DataRow[] units = sheetInfoEntity.GetMarkUnits(int.Parse(area["ID"].ToString()));
                                                foreach (DataRow unit in units)
                                                {
                                                    string markValue = unit["markValue"].ToString();

                                                    if (markValue == "－" || markValue == "-" || markValue == "‐")
                                                    {
                                                        new_mark = markValue;
                                                        break;
                                                    }
                                                }
                                                // If no unit uses a hyphen form, the cell keeps its
                                                // original characters. Example: "12-3" with a unit
                                                // mark value "－" becomes "12－3", since all three
                                                // forms are replaced by that one.
                                                if(new_mark != "")
                                                {
                                                    CellValue = CellValue.Replace("‐", new_mark);
                                                    CellValue = CellValue.Replace("-", new_mark);
                                                    CellValue = CellValue.Replace("－", new_mark);
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Leaves the column scan once the first matching title has
                                    // been handled.
                                    break;
                                }
                            }

                            // Read back from the image-file row, so it equals the sheet order
                            // number of the current data row.
                            int sheetOrderNumber2 = System.Convert.ToInt32(imageFilesRow.Field<object>("sheetOrderNumber"));
                            int groupId = (int)r.Field<long>("groupID");
                            // Runs for every group, matched or not, so each group on the page
                            // receives a cell value even when it is empty.
                            scannedDataEntity.SetOrAddCellValue(displayName, sheetOrderNumber2, CellValue, groupId, imageFileOrderNumber, false );
                        }


                        // This second pass ignores the CSV contents: it creates a unit value for
                        // every mark unit under every mark category of every group on this page.
                        foreach (DataRow r in groups)
                        {
                            DataRow[] markcategories = scannedDataEntity.GetMarkCategory((int)r.Field<long>("groupID"));

                            foreach (DataRow markcatrow in markcategories)
                            {
                                int markCategoryID = (int)markcatrow.Field<long>("markCategoryID");
                                DataRow[] armas = sheetInfoEntity.GetMarkAreas(markCategoryID);

                                foreach (DataRow armarow in armas)
                                {
                                    int markAreaID = (int)armarow.Field<long>("ID");
                                    DataRow[] units = sheetInfoEntity.GetMarkUnits(markAreaID);

                                    foreach (DataRow unitrow in units)
                                    {
                                        int markUnitID = (int)unitrow.Field<long>("ID");
                                        //UnitValue作成。imageFileOrderNumber与える
                                        Definition.UnitValue uv = new UnitValue();
                                        // Takes the next ID from the local counter and advances
                                        // it, so IDs stay consecutive across all rows and pages of
                                        // this call.
                                        uv.UnitValueID = unitValueID++;
                                        uv.ImageFileOrderNumber = (long)imageFileOrderNumber;
                                        uv.MarkCategoryID = (long)markCategoryID;
                                        uv.MarkAreaID = armarow.Field<long>("ID");
                                        uv.MarkAreaValueType = armarow.Field<long>("valueType");
                                        uv.MarkUnitID = (long)markUnitID;
                                        uv.UnitType = unitrow.Field<long>("type");
                                        uv.MarkValue = unitrow.Field<string>("markValue");
                                        // With no image to measure, the judge value starts at
                                        // zero.
                                        uv.JudgeValue = 0d;
                                        scannedDataEntity.AddUnitValue(uv);
                                    }
                                }
                            }
                        }
                    }

                    //ここでsheetOrderNumber追加（インクリメント）する。
                    sheetOrderNumber++;

                }

                // Changes built up in the entity over all rows are written with this one call.
                scannedDataEntity.UpdateDataBase();
            }
        }

        /// <summary>
        /// Maps each mark unit type found on the page chosen by identifierValue to its threshold
        /// from user or application configuration.
        /// </summary>
        protected Dictionary<MarkUnitType, double> GetThreshold(string identifierValue, SheetInfoEntity sheetInfoEntity)
        {
            DataRow[] markUnitRows = sheetInfoEntity.GetMarkUnitsInSheetPage(identifierValue);

            // Distinct keeps each type once, so the Add calls below never meet a duplicate key.
            var types = markUnitRows.AsEnumerable().Select(row => (MarkUnitType)row.Field<long>("type")).Distinct();

            Dictionary<MarkUnitType, double> rtn = new Dictionary<MarkUnitType, double>();

            foreach (MarkUnitType type in types)
            {
                // Types other than oval, check and digital get no entry in the map.
                switch (type)
                {
                    case MarkUnitType.oval:
                        // The setting defaults to the text of zero and is read with double.Parse
                        // in the current culture, so a non-numeric setting throws.
                        double ovalThreshold = double.Parse(ConfigControler.GetUserConfigOrApplicationConfigValue(
                            ConfigKey.ThresholdOval, 0d.ToString()));
                        rtn.Add(MarkUnitType.oval, ovalThreshold);

                        break;
                    case MarkUnitType.check:
                        double checkThreshold = double.Parse(ConfigControler.GetUserConfigOrApplicationConfigValue(
                            ConfigKey.ThresholdCheck, 0d.ToString()));
                        rtn.Add(MarkUnitType.check, checkThreshold);

                        break;
                    case MarkUnitType.digital:
                        double mojiThreshold = double.Parse(ConfigControler.GetUserConfigOrApplicationConfigValue(
                            ConfigKey.ThresholdDigital, 0d.ToString()));
                        rtn.Add(MarkUnitType.digital, mojiThreshold);

                        break;


                }


            }

            // The map is empty when the page has no mark units.
            return rtn;
        }

        /// <summary>
        /// DataTableにて値が設定されているデータを解析し、提出物にマッピングする処理
        /// </summary>
        public virtual void ReadDt(Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity,
            DataTable dt, int sheetPage, string sheetType)
        {
            // Unlike ReadCsvFile, the titles here are the DataColumn names and data starts at row
            // 0.
            if (dt.Rows.Count > 0)
            {

                //文字列変換ロジックの読込
                int sheetOrderNumber = scannedDataEntity.GenerateSheetOrderNumber();

                long unitValueID = scannedDataEntity.GetMaxUnitValueID() + 1;

                string StringConvertPatternDirPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""),
                                                                        ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
                var sc = new StringConvertor(StringConvertPatternDirPath, scannedDataEntity.GetStringConvertSetting());

                //設問名がカタカナだったら数値に変換する2021/9/28追加
                DataRow resultTemp = sheetInfoEntity.GetSheet(sheetType);

                // The sheet type comes directly from the caller, and its ID selects the
                // questionNameType option.
                long sheetId = resultTemp.Field<long>("ID");
                string[] colValue = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, (int)sheetId, "questionNameType");
                if (colValue.Length > 0)
                {
                    if (int.Parse(colValue[0]) == (int)Definition.QuestionSetting.QuestionNameConverter.QuestionNameTypeEnum.Katakana)
                    {
                        foreach (DataColumn col in dt.Columns)
                        {
                            // Columns of the caller's table are renamed in place, so the caller
                            // sees the converted names afterwards, and the converted names must
                            // stay unique because DataColumnCollection rejects duplicate names.
                            if (col.ColumnName != null && col.ColumnName.ToString().Length > 0)
                            {
                                col.ColumnName = Definition.QuestionSetting.QuestionNameConverter.ConvertQuestionNameKatakanaToNumber(col.ColumnName.ToString());
                            }
                        }
                    }
                }
                //値を収納
                for (int row = 0; row < dt.Rows.Count; row++)
                {
                    //sheetTypeの数だけ、ループ
                    for (int pageCount = 1; pageCount <= sheetPage; pageCount++)
                    {
                        //imageFilesに1レコードの読取画像情報保存用の行作成
                        DataRow imageFilesRow = scannedDataEntity.GetNewImageFileRow();

                        // Page selection, order numbers and blank image fields follow the same
                        // rules as in ReadCsvFile.
                        DataRow[] pagedt = scannedDataEntity.GetSheetPage();
                        DataRow pagedr = pagedt[pageCount-1];
                        if (pagedt.Length > 1 && pagedt[pageCount - 1]["sheetType"].ToString() == "SN-0431")
                        {
                            pagedr = pagedt[pageCount];
                        }
                        int scannedDataPageID = Convert.ToInt32(pagedr["scannedDataPageID"]);

                        int imageFileOrderNumber = scannedDataEntity.GenerateImageFileOrderNumber();
                        imageFilesRow.SetField<long>("imageFileOrderNumber", (long)imageFileOrderNumber);

                        imageFilesRow.SetField<long>("scannedDataPageID", (long)scannedDataPageID);

                        imageFilesRow.SetField<long>("sheetOrderNumber", (long)sheetOrderNumber);

                        imageFilesRow.SetField<long>("pageNumber", (long)pageCount);

                        imageFilesRow.SetField<string>("identifierValue", "");

                        imageFilesRow.SetField<long>("readImageMode", 0);

                        imageFilesRow.SetField<long>("readErrorType", 0);

                        imageFilesRow.SetField<long>("sheetImageType", 1);

                        imageFilesRow.SetField<string>("originalFileName", "");

                        imageFilesRow.SetField<string>("fileName", "");


                        //imageFilesに1レコードの読取画像情報保存
                        scannedDataEntity.AddImageFileRow(imageFilesRow);

                        // As in ReadCsvFile, the blank identifier just set is what selects the
                        // thresholds.
                        Dictionary<MarkUnitType, double> thresholds = GetThreshold(imageFilesRow.Field<string>("identifierValue"), sheetInfoEntity);
                        scannedDataEntity.SetThreshold(
                            (int)imageFilesRow.Field<long>("imageFileOrderNumber"),
                            thresholds);

                        DataRow[] groups = scannedDataEntity.GetGroups(scannedDataPageID);

                        foreach (DataRow r in groups)
                        {
                            // Groupに設定された問い名で、列名タイトルから該当するセル値を取得
                            string displayName = r.Field<string>("displayName");
                            string CellValue = "";
                            for (int col_i = 0; col_i < dt.Columns.Count; col_i++)
                            {
                                // Compares against the column name itself, because this table
                                // carries no title row.
                                if (dt.Columns[col_i].ColumnName == displayName)
                                {
                                    if ("番号" == dt.Columns[col_i].ColumnName)
                                    {
                                        // The 番号 column is decoded through the string-convert
                                        // patterns; all other columns are kept as raw text.
                                        CellValue = sc.Decode(dt.Rows[row][col_i].ToString(), "番号");
                                    }
                                    else
                                    {
                                        CellValue = dt.Rows[row][col_i].ToString();
                                        if (CellValue.Contains("－") || CellValue.Contains("-") || CellValue.Contains("‐"))
                                        {
                                            //氏名のハイフンを別の文字に変換する
                                            long[] detailIds = sheetInfoEntity.getMarkCategoryIDs(displayName);
                                            // Hyphens are normalised the same way as in
                                            // ReadCsvFile, using the first mark category for this
                                            // display name.
                                            DataRow[] armas = sheetInfoEntity.GetMarkAreas(int.Parse(detailIds.First().ToString()));
                                            string new_mark = "";
                                            foreach (DataRow area in armas)
                                            {
                                                DataRow[] units = sheetInfoEntity.GetMarkUnits(int.Parse(area["ID"].ToString()));
                                                foreach (DataRow unit in units)
                                                {
                                                    string markValue = unit["markValue"].ToString();

                                                    if (markValue == "－" || markValue == "-" || markValue == "‐")
                                                    {
                                                        new_mark = markValue;
                                                        break;
                                                    }
                                                }
                                                // When no unit of any area uses a hyphen form, the
                                                // value keeps its original hyphens.
                                                if (new_mark != "")
                                                {


                                                    CellValue = CellValue.Replace("‐", new_mark);
                                                    CellValue = CellValue.Replace("-", new_mark);
                                                    CellValue = CellValue.Replace("－", new_mark);
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Stops at the first column whose name matches.
                                    break;
                                }
                            }

                            int sheetOrderNumber2 = System.Convert.ToInt32(imageFilesRow.Field<object>("sheetOrderNumber"));
                            int groupId = (int)r.Field<long>("groupID");
                            // Every group on the page receives a value, empty when no column
                            // matched.
                            scannedDataEntity.SetOrAddCellValue(displayName, sheetOrderNumber2, CellValue, groupId, imageFileOrderNumber, false);
                        }


                        // Creates zero-judged unit values for all mark units of the page's groups,
                        // whatever the table contains.
                        foreach (DataRow r in groups)
                        {
                            DataRow[] markcategories = scannedDataEntity.GetMarkCategory((int)r.Field<long>("groupID"));

                            foreach (DataRow markcatrow in markcategories)
                            {
                                int markCategoryID = (int)markcatrow.Field<long>("markCategoryID");
                                DataRow[] armas = sheetInfoEntity.GetMarkAreas(markCategoryID);

                                foreach (DataRow armarow in armas)
                                {
                                    int markAreaID = (int)armarow.Field<long>("ID");
                                    DataRow[] units = sheetInfoEntity.GetMarkUnits(markAreaID);

                                    foreach (DataRow unitrow in units)
                                    {
                                        int markUnitID = (int)unitrow.Field<long>("ID");
                                        //UnitValue作成。imageFileOrderNumber与える
                                        Definition.UnitValue uv = new UnitValue();
                                        // Shares one counter across all rows and pages of this
                                        // call.
                                        uv.UnitValueID = unitValueID++;
                                        uv.ImageFileOrderNumber = (long)imageFileOrderNumber;
                                        uv.MarkCategoryID = (long)markCategoryID;
                                        uv.MarkAreaID = armarow.Field<long>("ID");
                                        uv.MarkAreaValueType = armarow.Field<long>("valueType");
                                        uv.MarkUnitID = (long)markUnitID;
                                        uv.UnitType = unitrow.Field<long>("type");
                                        uv.MarkValue = unitrow.Field<string>("markValue");
                                        uv.JudgeValue = 0d;
                                        scannedDataEntity.AddUnitValue(uv);
                                    }
                                }
                            }
                        }
                    }
                    //ここでsheetOrderNumber追加（インクリメント）する。
                    sheetOrderNumber++;

                }

                // All rows and pages are written together here.
                scannedDataEntity.UpdateDataBase();
            }

            // This message appears after every call, even when the table was empty and nothing was
            // recorded.
            MessageBox.Show("csvファイルを読み取りました", "読み取り完了", MessageBoxButtons.OK);
        }


    }
}
