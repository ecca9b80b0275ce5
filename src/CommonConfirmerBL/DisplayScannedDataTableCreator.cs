/*
 * Builds System.Data tables that show OCR-read answer-sheet values in a grid, with one row per
 * scanned sheet or per name-list entry, plus helpers that strip '?' characters from digit fields
 * and build row keys. Each builder follows the same pipeline. It adds the visible columns first,
 * then hidden bookkeeping columns whose ExtendedProperties carry "Visible" set to the text
 * "False". It then copies every stored cell through a CellValueConverter, picked from the read
 * type of the first mark category of the cell's group, and post-processes the whole table.
 * Post-processing keeps a fixed order: StringConvertor.Encode, then '?' trimming, then name and
 * score filling through Namelist, QuestionSetting or the Google Classroom download data, then
 * SetKeyValue, and last the two inserted correct-answer and point-allocation rows. Because
 * SetKeyValue runs after Encode and trimming, keys carry the final display text. All members are
 * static and the class shares no mutable state.
 */
using Core;
using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Data;

namespace CommonConfirmerBL
{
    /// <summary>
    /// Only static members and constants, so no instance is ever needed; the public KEY_DELIMITER
    /// lets other code match the key format that SetKeyValue writes.
    /// </summary>
    public class DisplayScannedDataTableCreator
    {
        /// <summary>
        /// Header text of the attendance column that CreateDisplayAttendanceValue adds and fills,
        /// either from a questionnaire mark or with a present/absent word; it is exposed through
        /// GetColumnName_col_Attendance.
        /// </summary>
        const string col_Attendance = "出欠";

        /// <summary>
        /// Separator written after every key column value by SetKeyValue; with key values 3 and 12
        /// and the leading "-" seed, the stored key becomes "-3-12-".
        /// </summary>
        public const string KEY_DELIMITER = "-";

        /// <summary>
        ///解答シートOCRデータを基に、表示用のテーブルを作成して返す。
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <returns></returns>
        public static DataTable CreateDisplayScannedDataTable(ScannedDataEntity scannedDataEntity, string currentSaveDirectoryPath, out IList<string> columnDisplayNames, out IList<string> keyColumnDisplayNames)
        {
            // Visible columns are only the ones the entity reports as used. The key list keeps the
            // entity's key display names in their own order, filtered down to that used set, so a
            // key column that is not used neither appears in the table nor takes part in the key
            // text.
            IList<string> tempColumnDisplayNames = scannedDataEntity.GetUsedColumnDisplayNames();
            List<string> tempKeyColumnDisplayNames = new List<string>();
            tempKeyColumnDisplayNames.AddRange(scannedDataEntity.GetColumnDisplayNames(true).Where(val => tempColumnDisplayNames.Contains(val)));
            // The out lists are the very lists used below: columnDisplayNames drives column
            // creation and keyColumnDisplayNames drives SetKeyValue at the end.
            columnDisplayNames = tempColumnDisplayNames;
            keyColumnDisplayNames = tempKeyColumnDisplayNames;
            DataTable displayScannedDataTable = new DataTable();

            foreach (var columnDisplayName in columnDisplayNames)
            {
                // Every display column is typed string because converted OCR text, including any
                // '?' characters, is stored as is and only trimmed later.
                displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
            }
            // Bookkeeping columns go after the display columns. rowNumber is the 1-based position,
            // sheetOrderNumber ties the row back to its scanned sheet and is read by the '?'
            // trimming, and key receives the joined key text.
            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));

            // The hide flag is the text form of false ("False"), not a bool.
            // ExtendedProperties.Add throws ArgumentException when the key is already present, so
            // each column can be tagged only once this way.
            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());

            // The sheet order numbers set both how many rows the table gets and their order; an
            // empty array yields a table with columns and no rows.
            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbers();

            foreach (int sheetOrderNumber in sheetOrderNumbers)
            {
                DataRow[] groupRows = scannedDataEntity.GetGroups();

                // Computed before the row is added, so the first sheet gets 1, the second 2 and so
                // on, matching the row's position in the table.
                int rowNumber = displayScannedDataTable.Rows.Count + 1;
                DataRow insertRow1 = displayScannedDataTable.NewRow();
                insertRow1.SetField("rowNumber", rowNumber);
                insertRow1.SetField("sheetOrderNumber", sheetOrderNumber);

                // Maps each cell row of this sheet to its raw text; the cell row carries groupID
                // and displayName, which pick the converter and the target column.
                Dictionary<DataRow, string> cellValueDic = scannedDataEntity.GetCellValue(sheetOrderNumber);
                foreach (DataRow cellRow in cellValueDic.Keys)
                {
                    // Only categories that the entity marks as used for the ImageFile attribute
                    // count. When no category qualifies, the cell is skipped and its column stays
                    // DBNull for this sheet.
                    IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)cellRow.Field<long>("groupID"))
                        .Where(r => scannedDataEntity.GetIsUsed(Enums.Attribute.ImageFile, Convert.ToInt32(r.Field<object>("markCategoryID"))));

                    if (categoryRowCollection.Count() > 0)
                    {
                        // The first remaining category's read type picks the converter, so all
                        // categories of one group are handled with that single read type.
                        Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                        CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);

                        string columnName = cellRow.Field<string>("displayName");
                        string cellValue = cellValueDic[cellRow];
                        cellValue = cellValueConverter.CellValueConvert(cellValue);
                        // The target column comes from the cell's displayName. DataRow's indexer
                        // throws ArgumentException for a name that is not a column, so the
                        // entity's used-column list must cover every cell GetCellValue returns.
                        insertRow1[columnName] = cellValue;
                    }
                }

                displayScannedDataTable.Rows.Add(insertRow1);
            }

            // The pattern folder is the user-level RootSaveDirectoryPath joined with the
            // application-level folder name; each config read passes a fallback for a missing key.
            string stringConvertPatternDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
            StringConvertor stringConvertor = new StringConvertor(stringConvertPatternDirectoryPath, scannedDataEntity.GetStringConvertSetting());
            // Encoding runs over the finished table before trimming and keys, so both of those
            // work on encoded text.
            stringConvertor.Encode(ref displayScannedDataTable);
            // The entity itself acts as the number setting here, supplying the digit limits that
            // decide whether '?' characters are stripped.
            RemoveQuestionMarkFromNumber(displayScannedDataTable, scannedDataEntity, scannedDataEntity);
            // Keys are built last, from key column text that has already been encoded and trimmed.
            SetKeyValue(ref displayScannedDataTable, scannedDataEntity, keyColumnDisplayNames);

            return displayScannedDataTable;
        }

        /// <summary>
        /// Same as the overload above, for callers that need only the table; the column lists are
        /// computed and then dropped.
        /// </summary>
        public static DataTable CreateDisplayScannedDataTable(ScannedDataEntity scannedDataEntity, string currentSaveDirectoryPath)
        {
            IList<string> columnDisplayNames;
            IList<string> keyColumnDisplayNames;
            return CreateDisplayScannedDataTable(scannedDataEntity, currentSaveDirectoryPath, out columnDisplayNames, out keyColumnDisplayNames);
        }

        /// <summary>
        ///解答シートOCRデータを基に、表示用のテーブルを作成して返す。
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <returns></returns>
        public static DataTable CreateDisplayScannedDataTable(ScannedDataEntity scannedDataEntity, string currentSaveDirectoryPath, Namelist nameList, QuestionSetting questionSetting, out IList<string> columnDisplayNames, out IList<string> keyColumnDisplayNames, SheetInfoEntity sheetInfoEntity, bool isDigiRakuQuestionnaire, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool notScoringMode = false)
        {
            // Grading view with two layouts. When the Google Classroom download data reports its
            // name list in use, rows are matched to students through their image files. Otherwise
            // the key columns read from the sheet feed the name list. notScoringMode drops the
            // answer and score columns, and isDigiRakuQuestionnaire drops the score column and the
            // two inserted rows.
            DataTable displayScannedDataTable = new DataTable();

            // Collects the names whose OCR values are copied into each row; it also becomes the
            // columnDisplayNames out list.
            List<string> tempColumnDisplayNames = new List<string>();

            //キーコラムのみの名列は消しておいて、最終的には関数で名前を読み込んで列を結合して表示を作る。
            if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                // The key becomes the hidden Google Classroom user id column. It is not added to
                // tempColumnDisplayNames, so no scanned value is ever copied into it.
                string[] keyColumnNames_google = { "userID_GoogleClassroom" };
                keyColumnDisplayNames = keyColumnNames_google.AsEnumerable().ToList();

                // The name column comes first, followed by hidden columns that the Google branch
                // below fills from the download data and the Classroom name list.
                displayScannedDataTable.Columns.Add(Namelist.GetShimeiColumnName(), typeof(string));

                displayScannedDataTable.Columns.Add(NamelistEntity.GetColumnName_displayDt_Id(), typeof(long));
                // The column is added under GetColumnName_displayDt_Id() but looked up as
                // "namelistID". DataColumnCollection returns null for an unknown name, so the two
                // must be the same text or this line throws NullReferenceException.
                displayScannedDataTable.Columns["namelistID"].ExtendedProperties.Add("Visible", false.ToString());

                displayScannedDataTable.Columns.Add("userID_GoogleClassroom", typeof(string));
                displayScannedDataTable.Columns["userID_GoogleClassroom"].ExtendedProperties.Add("Visible", false.ToString());

                displayScannedDataTable.Columns.Add("メールアドレス", typeof(string));
                displayScannedDataTable.Columns["メールアドレス"].ExtendedProperties.Add("Visible", false.ToString());

                displayScannedDataTable.Columns.Add("CLASSID", typeof(string));
                displayScannedDataTable.Columns["CLASSID"].ExtendedProperties.Add("Visible", false.ToString());
            }
            else
            {
                // Scan key columns lead the table and are copied from the OCR data; the name
                // column after them is filled by SetShimei.
                keyColumnDisplayNames = scannedDataEntity.GetColumnDisplayNames(true);
                tempColumnDisplayNames.AddRange(keyColumnDisplayNames);

                foreach (var keyColumnDisplayName in keyColumnDisplayNames)
                {
                    displayScannedDataTable.Columns.Add(keyColumnDisplayName, typeof(string));
                }

                displayScannedDataTable.Columns.Add(Namelist.GetShimeiColumnName(), typeof(string));
            }


            //表示テーブルに制度を追加
            if (!notScoringMode && ! isDigiRakuQuestionnaire) {
                if (questionSetting.questionSettingEntity.isCreateScoreColumnAndRow) {
                    displayScannedDataTable.Columns.Add(QuestionSetting.GetScoreColumnName(), typeof(string));
                }
            }



            if (!notScoringMode)
            {
                //表示テーブルに固定以外の列を追加
                string[] columnDisplayNames_except = scannedDataEntity.GetColumnDisplayNames(false);
                // Answer names are appended after the key names, so the out list reads keys first,
                // then answers.
                tempColumnDisplayNames.AddRange(columnDisplayNames_except);
                foreach (var columnDisplayName in columnDisplayNames_except)
                {
                    displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
                }
            }
            //    ＡＩ読み取りの結果を表示テーブルに転写
            columnDisplayNames = tempColumnDisplayNames;


            // isAnswerOrAllocation separates scanned rows, set false below, from the two rows
            // QuestionSetting inserts at the end, set true.
            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));
            displayScannedDataTable.Columns.Add("isAnswerOrAllocation", typeof(bool));
            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswerOrAllocation"].ExtendedProperties.Add("Visible", false.ToString());

            // With no key columns there is nothing to match a name against, so the name column is
            // hidden; in the Google layout the key list holds one entry and the column stays
            // visible.
            if (keyColumnDisplayNames.Count == 0)
            {
                displayScannedDataTable.Columns[Namelist.GetShimeiColumnName()].ExtendedProperties.Add("Visible", false.ToString());
            }


            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbers();

            // One row per scanned sheet. Unlike the first overload, each column in
            // tempColumnDisplayNames is fetched by sheet and name, and no ImageFile usage filter
            // is applied to the categories.
            foreach (int sheetOrderNumber in sheetOrderNumbers)
            {
                DataRow[] groupRows = scannedDataEntity.GetGroups();

                int rowNumber = displayScannedDataTable.Rows.Count + 1;
                DataRow insertRow1 = displayScannedDataTable.NewRow();
                insertRow1.SetField("rowNumber", rowNumber);
                insertRow1.SetField("sheetOrderNumber", sheetOrderNumber);

                foreach (string columnName in tempColumnDisplayNames)
                {
                    //ScannedDataCellValue
                    DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                    // A missing cell for this sheet and column, or a group without mark
                    // categories, leaves the cell DBNull.
                    if (scannedDataCellRow != null)
                    {
                        long groupID = scannedDataCellRow.Field<long>("groupID");
                        IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)groupID);
                        if (categoryRowCollection.Count() > 0)
                        {
                            Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                            CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                            string cellValue = scannedDataCellRow.Field<string>("cellValue");
                            cellValue = cellValueConverter.CellValueConvert(cellValue);
                            insertRow1[columnName] = cellValue;
                        }
                    }
                }

                displayScannedDataTable.Rows.Add(insertRow1);
            }

            // Google layout: names, ids and keys come from the download data instead of the scan,
            // and neither Encode nor '?' trimming runs on this table.
            if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                for (int i = 0; i < displayScannedDataTable.Rows.Count; i++)
                {
                    DataRow row = displayScannedDataTable.Rows[i];

                    //画像ファイル名からDownloadDataRowを取得する
                    DataRow[] imageFileRows_sheetorder = scannedDataEntity.GetImageFileRows(row.Field<int>("sheetOrderNumber"), 1);
                    // First() throws InvalidOperationException when the sheet has no image file
                    // row; the first row's imageFileOrderNumber is the link into the download
                    // data, which must return a row for it.
                    DataRow downloadDataRow = downloadDataEntity_GGLCLSRM.getDownloadDataRow_FromImageFIleOrderNumber(imageFileRows_sheetorder.First().Field<long>("imageFileOrderNumber"));

                    //StudentIDから氏名を取得
                    string shimei = downloadDataEntity_GGLCLSRM.getShimei_FromStudentID(downloadDataRow.Field<string>("StudentId"));
                    // The name was looked up by the StudentId of the matched download row.
                    row[Namelist.GetShimeiColumnName()] = shimei;

                    if (downloadDataEntity_GGLCLSRM.NamelistEntity_GoogleClassroom != null)
                    {
                        //名列の情報をDownloadDataRowから取得して、表示用にテーブルに挿入する
                        var namelistRows = ((NamelistEntity)downloadDataEntity_GGLCLSRM.NamelistEntity_GoogleClassroom).DisplayNamelistDt.AsEnumerable()
                            .Where(r =>
                            r["StudentId"].ToString() == downloadDataRow.Field<string>("StudentId")
                            && r["CLASSID"].ToString() == downloadDataRow.Field<string>("ClassID")
                            );

                        // Name-list rows must match on both StudentId and CLASSID, compared as
                        // text. The first match fills the hidden id, mail and class columns; with
                        // no match they stay DBNull.
                        if (namelistRows.Any())
                        {
                            row["namelistID"] = namelistRows.First().Field<long>(NamelistEntity.GetColumnName_displayDt_Id());
                            row["メールアドレス"] = namelistRows.First().Field<string>("メールアドレス");
                            row["CLASSID"] = namelistRows.First().Field<string>("CLASSID");
                        }
                    }

                    //スコアの挿入
                    if (!notScoringMode && !isDigiRakuQuestionnaire) {
                        // Runs after the loop above has filled the answer cells, and only for
                        // scoring runs that are not DigiRaku questionnaires.
                        questionSetting.SetScore(ref row);
                    }

                    //keyの挿入
                    row["key"] = downloadDataRow.Field<string>("StudentSubmissionID");
                    row["userID_GoogleClassroom"] = downloadDataRow.Field<string>("StudentId");

                    row["isAnswerOrAllocation"] = false;

                }
            }
            else {
                // Non-Google layout: encode the table, then trim '?' using the name list's digit
                // settings, before the per-row name and score filling.
                string stringConvertPatternDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
                StringConvertor stringConvertor = new StringConvertor(stringConvertPatternDirectoryPath, scannedDataEntity.GetStringConvertSetting());
                stringConvertor.Encode(ref displayScannedDataTable);
                RemoveQuestionMarkFromNumber(displayScannedDataTable, nameList, scannedDataEntity);

                // Times the per-row loop and writes the elapsed milliseconds to the console; the
                // table does not depend on it.
                Stopwatch sw = new Stopwatch();
                sw.Start();

                for (int i = 0; i < displayScannedDataTable.Rows.Count; i++)
                {
                    DataRow row = displayScannedDataTable.Rows[i];

                    //生徒情報の挿入
                    if (keyColumnDisplayNames.Count > 0)
                    {
                        // The name lookup needs key column values, hence the key-count guard just
                        // above.
                        nameList.SetShimei(ref row);
                    }

                    //スコアの挿入
                    if (!notScoringMode)
                    {
                        // Runs whenever notScoringMode is false; isDigiRakuQuestionnaire is not
                        // checked in this branch.
                        questionSetting.SetScore(ref row);
                    }

                    row["isAnswerOrAllocation"] = false;

                }
                sw.Stop();
                Console.WriteLine("displayScannedDataTable : " + sw.ElapsedMilliseconds);
                //keyカラムの値を設定
                SetKeyValue(ref displayScannedDataTable, scannedDataEntity, keyColumnDisplayNames);
            }

            //正答率とポイント配分を取得して表に挿入
            if (!notScoringMode && !isDigiRakuQuestionnaire)
            {
                // A negative returned index is treated as no inserted rows; otherwise rows index
                // and index + 1 are the correct-answer row and the point-allocation row added by
                // QuestionSetting.
                int insertedRowIndex = questionSetting.InsertCorrectanswerAndPointallocationRowsForDisplayDt(ref displayScannedDataTable);

                if (insertedRowIndex >= 0)
                {

                    // sheetOrderNumber 0 and a true isAnswerOrAllocation set these two rows apart
                    // from the scanned sheets, whose flag was set false above.
                    displayScannedDataTable.Rows[insertedRowIndex]["sheetOrderNumber"] = 0;
                    displayScannedDataTable.Rows[insertedRowIndex + 1]["sheetOrderNumber"] = 0;
                    displayScannedDataTable.Rows[insertedRowIndex]["isAnswerOrAllocation"] = true;
                    displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswerOrAllocation"] = true;

                    // The name cell of both inserted rows shows "-" only when key columns exist.
                    if (keyColumnDisplayNames.Count > 0)
                    {
                        string lastKeyColumn = keyColumnDisplayNames[keyColumnDisplayNames.Count - 1];
                        displayScannedDataTable.Rows[insertedRowIndex][Namelist.GetShimeiColumnName()] = "-";
                        displayScannedDataTable.Rows[insertedRowIndex + 1][Namelist.GetShimeiColumnName()] = "-";
                    }
                }
            }

            return displayScannedDataTable;
        }



        /// <summary>
        /// Google Classroom grading view. No key columns come from the scan; a hidden StudentId
        /// column stands in as the key. Names, submission ids and student ids are looked up in the
        /// download data by image file order number. hiddenExamineeDataFlag drops the name column
        /// and the labels on the inserted rows.
        /// </summary>
        public static DataTable CreateDisplayScannedDataTable_GoogleClassroom(ScannedDataEntity scannedDataEntity, string currentSaveDirectoryPath, QuestionSetting questionSetting, DataFolderUserEntity dataFolderUserEntity, out IList<string> columnDisplayNames, out IList<string> keyColumnDisplayNames, SheetInfoEntity sheetInfoEntity, bool isDigiRakuQuestionnaire, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool notScoringMode = false, bool hiddenExamineeDataFlag = false)
        {
            DataTable displayScannedDataTable = new DataTable();



            //キーコラムのみの名列は消しておいて、最終的には関数で名前を読み込んで列を結合して表示を作る。
            List<string> tempColumnDisplayNames = new List<string>();
            // The reported key is StudentId. Its column is added later with the hidden columns and
            // is not in tempColumnDisplayNames, so no scanned value is copied into it.
            string[] keyColumnNames_google = { "StudentId" };
            keyColumnDisplayNames = keyColumnNames_google.AsEnumerable().ToList();

            if (!hiddenExamineeDataFlag)
            {
                displayScannedDataTable.Columns.Add(Namelist.GetShimeiColumnName(), typeof(string));
            }


            //表示テーブルに制度を追加
            if (!notScoringMode && !isDigiRakuQuestionnaire)
            {
                // Here the score column is typed decimal and does not depend on
                // isCreateScoreColumnAndRow.
                displayScannedDataTable.Columns.Add(QuestionSetting.GetScoreColumnName(), typeof(decimal));
            }



            if (!notScoringMode)
            {
                //表示テーブルに固定以外の列を追加
                string[] columnDisplayNames_except = scannedDataEntity.GetColumnDisplayNames(false);
                tempColumnDisplayNames.AddRange(columnDisplayNames_except);
                foreach (var columnDisplayName in columnDisplayNames_except)
                {
                    displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
                }
            }
            //    ＡＩ読み取りの結果を表示テーブルに転写

            columnDisplayNames = tempColumnDisplayNames;

            //－－表示用DataTableから制度不要の列を削除する
            CorrectingManagerForScoring_GCR.RemoveNotUseColumn(ref columnDisplayNames, ref displayScannedDataTable, questionSetting, sheetInfoEntity, dataFolderUserEntity);

            // The bookkeeping columns and the hidden StudentId are added only after
            // RemoveNotUseColumn has worked on the list and the table, which it receives by
            // reference.
            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));
            displayScannedDataTable.Columns.Add("isAnswerOrAllocation", typeof(bool));

            displayScannedDataTable.Columns.Add("StudentId", typeof(string));


            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswerOrAllocation"].ExtendedProperties.Add("Visible", false.ToString());

            displayScannedDataTable.Columns["StudentId"].ExtendedProperties.Add("Visible", false.ToString());



            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbers();

            foreach (int sheetOrderNumber in sheetOrderNumbers)
            {
                DataRow[] groupRows = scannedDataEntity.GetGroups();

                int rowNumber = displayScannedDataTable.Rows.Count + 1;
                DataRow insertRow1 = displayScannedDataTable.NewRow();
                insertRow1.SetField("rowNumber", rowNumber);
                insertRow1.SetField("sheetOrderNumber", sheetOrderNumber);


                foreach (string columnName in tempColumnDisplayNames)
                {
                    //ScannedDataCellValue
                    DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                    if (scannedDataCellRow != null)
                    {
                        long groupID = scannedDataCellRow.Field<long>("groupID");
                        IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)groupID);
                        if (categoryRowCollection.Count() > 0)
                        {
                            Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                            CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                            string cellValue = scannedDataCellRow.Field<string>("cellValue");
                            cellValue = cellValueConverter.CellValueConvert(cellValue);
                            insertRow1[columnName] = cellValue;
                        }
                    }
                }

                displayScannedDataTable.Rows.Add(insertRow1);
            }

            // At this point every row is a scanned sheet, so each has a sheetOrderNumber from
            // which to find its image file.
            for (int i = 0; i < displayScannedDataTable.Rows.Count; i++)
            {
                DataRow row = displayScannedDataTable.Rows[i];

                //画像ファイル名からDownloadDataRowを取得する
                DataRow[] imageFileRows_sheetorder = scannedDataEntity.GetImageFileRows(row.Field<int>("sheetOrderNumber"), 1);
                // Name, submission id and student id are all read through the first image file
                // row's imageFileOrderNumber, so the sheet must have at least one image file row.
                string shimei = downloadDataEntity_GGLCLSRM.getShimei_FromImageFileOrderNumber(imageFileRows_sheetorder.First().Field<long>("imageFileOrderNumber"));

                if (!hiddenExamineeDataFlag)
                {
                    row[Namelist.GetShimeiColumnName()] = shimei;
                }

                //スコアの挿入
                if (!notScoringMode && !isDigiRakuQuestionnaire)
                {
                    questionSetting.SetScore(ref row);
                }

                //keyの挿入
                row["key"] = downloadDataEntity_GGLCLSRM.getStudentSubmissionID_FromImageFileOrderNumber(imageFileRows_sheetorder.First().Field<long>("imageFileOrderNumber"));
                // Holds the hidden StudentId, which is also the name reported as the key column.
                row["StudentId"] = downloadDataEntity_GGLCLSRM.getStudentID_FromImageFileOrderNumber(imageFileRows_sheetorder.First().Field<long>("imageFileOrderNumber"));

                row["isAnswerOrAllocation"] = false;

            }


            //正答率とポイント配分を取得して表に挿入
            if (!notScoringMode && !isDigiRakuQuestionnaire)
            {
                // This overload passes dataFolderUserEntity, and rows index and index + 1 must
                // exist for the assignments that follow.
                int insertedRowIndex = questionSetting.InsertCorrectanswerAndPointallocationRowsForDisplayDt(ref displayScannedDataTable, dataFolderUserEntity);

                displayScannedDataTable.Rows[insertedRowIndex]["sheetOrderNumber"] = 0;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["sheetOrderNumber"] = 0;
                displayScannedDataTable.Rows[insertedRowIndex]["isAnswerOrAllocation"] = true;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswerOrAllocation"] = true;

                if (!hiddenExamineeDataFlag)
                {
                    if (keyColumnDisplayNames.Count > 0)
                    {
                        string lastKeyColumn = keyColumnDisplayNames[keyColumnDisplayNames.Count - 1];
                        // The last key column here is StudentId, so the correct-answer and score
                        // labels go into that hidden column while the visible name column shows
                        // "-".
                        displayScannedDataTable.Rows[insertedRowIndex][lastKeyColumn] = QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer();
                        displayScannedDataTable.Rows[insertedRowIndex + 1][lastKeyColumn] = QuestionSettingEntity.GetColumnName_displayTable_Score();
                        displayScannedDataTable.Rows[insertedRowIndex][Namelist.GetShimeiColumnName()] = "-";
                        displayScannedDataTable.Rows[insertedRowIndex + 1][Namelist.GetShimeiColumnName()] = "-";
                    }
                    else
                    {
                        displayScannedDataTable.Rows[insertedRowIndex][Namelist.GetShimeiColumnName()] = QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer();
                        displayScannedDataTable.Rows[insertedRowIndex + 1][Namelist.GetShimeiColumnName()] = QuestionSettingEntity.GetColumnName_displayTable_Score();
                    }
                }

            }



            return displayScannedDataTable;
        }




        /// <summary>
        ///解答シートOCRデータを基に、表示用のテーブルを作成して返す。
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <returns></returns>
        public static DataTable CreateDisplayScannedDataTable(ScannedDataEntity scannedDataEntity, string currentSaveDirectoryPath, Namelist nameList, QuestionSetting questionSetting, DataFolderUserEntity dataFolderUserEntity, out IList<string> columnDisplayNames, out IList<string> keyColumnDisplayNames, SheetInfoEntity sheetInfoEntity, bool isDigiRakuQuestionnaire, bool notScoringMode = false, bool hiddenExamineeDataFlag = false)
        {
            // Grading view with optional hiding of examinee data. With hiddenExamineeDataFlag set,
            // no key or name columns are created, the key list is empty, the key column stays
            // DBNull, and neither Encode nor '?' trimming is applied.
            DataTable displayScannedDataTable = new DataTable();

            List<string> tempColumnDisplayNames = new List<string>();



            if (!hiddenExamineeDataFlag)
            {
                //キーコラムのみの名列は消しておいて、最終的には関数で名前を読み込んで列を結合して表示を作る。
                keyColumnDisplayNames = scannedDataEntity.GetColumnDisplayNames(true);
                // Key names go into tempColumnDisplayNames so their scanned values are copied;
                // SetShimei and SetKeyValue later work from those cells.
                tempColumnDisplayNames.AddRange(keyColumnDisplayNames);

                foreach (var keyColumnDisplayName in keyColumnDisplayNames)
                {
                    displayScannedDataTable.Columns.Add(keyColumnDisplayName, typeof(string));
                }

                displayScannedDataTable.Columns.Add(Namelist.GetShimeiColumnName(), typeof(string));
            }
            else
            {
                // Hidden mode reports an empty key list, so callers see no key columns and the
                // label branch near the end is skipped.
                string[] keyColumnNames_google = { };
                keyColumnDisplayNames = keyColumnNames_google.AsEnumerable().ToList();
            }





            //表示テーブルに制度を追加
            if (!notScoringMode && !isDigiRakuQuestionnaire)
            {
                // Typed decimal; the column is added for every scoring, non-questionnaire run,
                // whatever isCreateScoreColumnAndRow says.
                displayScannedDataTable.Columns.Add(QuestionSetting.GetScoreColumnName(), typeof(decimal));
            }



            if (!notScoringMode)
            {
                //表示テーブルに固定以外の列を追加
                string[] columnDisplayNames_except = scannedDataEntity.GetColumnDisplayNames(false);
                tempColumnDisplayNames.AddRange(columnDisplayNames_except);
                foreach (var columnDisplayName in columnDisplayNames_except)
                {
                    displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
                }
            }
            //    ＡＩ読み取りの結果を表示テーブルに転写

            columnDisplayNames = tempColumnDisplayNames;

            //－－表示用DataTableから制度不要の列を削除する
            CorrectingManagerForScoring.RemoveNotUseColumn(ref columnDisplayNames, ref displayScannedDataTable, nameList, questionSetting, sheetInfoEntity, dataFolderUserEntity);

            // The bookkeeping columns are added only after RemoveNotUseColumn, which receives both
            // the list and the table by reference.
            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));
            displayScannedDataTable.Columns.Add("isAnswerOrAllocation", typeof(bool));
            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswerOrAllocation"].ExtendedProperties.Add("Visible", false.ToString());


            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbers();

            foreach (int sheetOrderNumber in sheetOrderNumbers)
            {
                DataRow[] groupRows = scannedDataEntity.GetGroups();

                int rowNumber = displayScannedDataTable.Rows.Count + 1;
                DataRow insertRow1 = displayScannedDataTable.NewRow();
                insertRow1.SetField("rowNumber", rowNumber);
                insertRow1.SetField("sheetOrderNumber", sheetOrderNumber);


                foreach (string columnName in tempColumnDisplayNames)
                {
                    //ScannedDataCellValue
                    DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                    if (scannedDataCellRow != null)
                    {
                        long groupID = scannedDataCellRow.Field<long>("groupID");
                        IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)groupID);
                        if (categoryRowCollection.Count() > 0)
                        {
                            Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                            CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                            string cellValue = scannedDataCellRow.Field<string>("cellValue");
                            cellValue = cellValueConverter.CellValueConvert(cellValue);
                            insertRow1[columnName] = cellValue;
                        }
                    }
                }

                displayScannedDataTable.Rows.Add(insertRow1);
            }

            // Encoding and trimming run only when examinee data is shown; in hidden mode the
            // converted OCR text stays as it is.
            if (!hiddenExamineeDataFlag)
            {
                string stringConvertPatternDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
                StringConvertor stringConvertor = new StringConvertor(stringConvertPatternDirectoryPath, scannedDataEntity.GetStringConvertSetting());
                stringConvertor.Encode(ref displayScannedDataTable);


                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Uses the precomputing variant, which gathers each number column's mark category
                // and digit limits once per call instead of once per row.
                RemoveQuestionMarkFromNumberSpeedUP(displayScannedDataTable, nameList, scannedDataEntity);
                sw.Stop();
            }

            for (int i = 0; i < displayScannedDataTable.Rows.Count; i++)
            {
                DataRow row = displayScannedDataTable.Rows[i];

                // Skipped in hidden mode, where the table has no name column to fill.
                if (!hiddenExamineeDataFlag)
                {
                    nameList.SetShimei(ref row);
                }


                //スコアの挿入
                if (!notScoringMode && !isDigiRakuQuestionnaire)
                {
                    questionSetting.SetScore(ref row);
                }

                row["isAnswerOrAllocation"] = false;
            }

            //keyカラムの値を設定
            if (!hiddenExamineeDataFlag)
            {
                // Keys are joined from the scan key columns; in hidden mode nothing writes the key
                // column, so it stays DBNull.
                SetKeyValue(ref displayScannedDataTable, scannedDataEntity, keyColumnDisplayNames);
            }


            //正答率とポイント配分を取得して表に挿入
            if (!notScoringMode && !isDigiRakuQuestionnaire)
            {
                // Rows index and index + 1 must exist for the marking that follows.
                int insertedRowIndex = questionSetting.InsertCorrectanswerAndPointallocationRowsForDisplayDt(ref displayScannedDataTable, dataFolderUserEntity);

                displayScannedDataTable.Rows[insertedRowIndex]["sheetOrderNumber"] = 0;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["sheetOrderNumber"] = 0;
                displayScannedDataTable.Rows[insertedRowIndex]["isAnswerOrAllocation"] = true;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswerOrAllocation"] = true;

                if (!hiddenExamineeDataFlag)
                {
                    // With key columns, the last one carries the correct-answer and score labels
                    // and the name column shows "-"; without key columns the labels go into the
                    // name column instead.
                    if (keyColumnDisplayNames.Count > 0)
                    {
                        string lastKeyColumn = keyColumnDisplayNames[keyColumnDisplayNames.Count - 1];
                        displayScannedDataTable.Rows[insertedRowIndex][lastKeyColumn] = QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer();
                        displayScannedDataTable.Rows[insertedRowIndex + 1][lastKeyColumn] = QuestionSettingEntity.GetColumnName_displayTable_Score();
                        displayScannedDataTable.Rows[insertedRowIndex][Namelist.GetShimeiColumnName()] = "-";
                        displayScannedDataTable.Rows[insertedRowIndex + 1][Namelist.GetShimeiColumnName()] = "-";
                    }
                    else
                    {
                        displayScannedDataTable.Rows[insertedRowIndex][Namelist.GetShimeiColumnName()] = QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer();
                        displayScannedDataTable.Rows[insertedRowIndex + 1][Namelist.GetShimeiColumnName()] = QuestionSettingEntity.GetColumnName_displayTable_Score();
                    }
                }

            }

            return displayScannedDataTable;
        }







        /// <summary>
        /// Answer-key view. A leading label column is followed by the key columns and then the
        /// digital-scoring answer columns. The rows come from only the last one or two sheets
        /// returned by GetSheetOrderNumbersAns, depending on readSheetType.
        /// </summary>
        public static DataTable CreateDisplayScannedDataTable(ScannedDataEntity scannedDataEntity, string currentSaveDirectoryPath, QuestionSetting questionSetting, out IList<string> columnDisplayNames, out IList<string> keyColumnDisplayNames, readSheettype readSheetType)
        {
            DataTable displayScannedDataTable = new DataTable();

            List<string> tempColumnDisplayNames = new List<string>();
            keyColumnDisplayNames = scannedDataEntity.GetColumnDisplayNames(true);
            tempColumnDisplayNames.AddRange(keyColumnDisplayNames);

            // The label column leads the table and is filled only at the end, with one label for
            // each of the one or two rows.
            displayScannedDataTable.Columns.Add(Namelist.GetCorrectAnsColumnName(), typeof(string));

            foreach (var keyColumnDisplayName in keyColumnDisplayNames)
            {
                displayScannedDataTable.Columns.Add(keyColumnDisplayName, typeof(string));
            }

            // Non-key columns are limited to the digital-scoring mark group type.
            IEnumerable<string> columnDisplayNames_except = scannedDataEntity.GetColumnDisplayNamesAns_MarkGroupType(false, MarkGroupType.digitalScoring);
            tempColumnDisplayNames.AddRange(columnDisplayNames_except);

            foreach (var columnDisplayName in columnDisplayNames_except)
            {
                displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
            }

            columnDisplayNames = tempColumnDisplayNames;


            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));
            displayScannedDataTable.Columns.Add("isAnswerOrAllocation", typeof(bool));
            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswerOrAllocation"].ExtendedProperties.Add("Visible", false.ToString());


            // Answer sheets are taken from the end of this array: j is 2 for ansAndScoreSheets and
            // 1 otherwise.
            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbersAns();
            int j;
            if (readSheetType == readSheettype.ansAndScoreSheets)
            {
                j = 2;
            }
            else
            {
                j = 1;
            }
            // Runs exactly j times, so the table ends with one or two rows.
            for (int i = 0; j > i; i++)
            {
                DataRow[] groupRows = scannedDataEntity.GetGroups();

                int rowNumber = displayScannedDataTable.Rows.Count + 1;
                DataRow insertRow1 = displayScannedDataTable.NewRow();
                insertRow1.SetField("rowNumber", rowNumber);
                // Picks the last j sheets in order; with 5 numbers and j = 2, m is 3 and then 4.
                // Fewer than j numbers would give a negative m and an IndexOutOfRangeException.
                int m = sheetOrderNumbers.Length - j + i;

                insertRow1.SetField("sheetOrderNumber", sheetOrderNumbers[m]);


                foreach (string columnName in tempColumnDisplayNames)
                {
                    //ScannedDataCellValue
                    DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumbers[m], columnName);
                    if (scannedDataCellRow != null)
                    {
                        long groupID = scannedDataCellRow.Field<long>("groupID");
                        IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)groupID);
                        if (categoryRowCollection.Count() > 0)
                        {
                            Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                            CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                            string cellValue = scannedDataCellRow.Field<string>("cellValue");
                            cellValue = cellValueConverter.CellValueConvert(cellValue);
                            insertRow1[columnName] = cellValue;
                        }
                    }
                }

                displayScannedDataTable.Rows.Add(insertRow1);
            }

            string stringConvertPatternDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
            StringConvertor stringConvertor = new StringConvertor(stringConvertPatternDirectoryPath, scannedDataEntity.GetStringConvertSetting());
            stringConvertor.Encode(ref displayScannedDataTable);
            // Trimming here takes its column names and digit limits from the entity itself, not
            // from a name list.
            RemoveQuestionMarkFromNumber_correctSheet(displayScannedDataTable, scannedDataEntity);

            // No QuestionSetting rows are inserted in this view, so every row gets false.
            for (int i2 = 0; i2 < displayScannedDataTable.Rows.Count; i2++)
            {
                DataRow row = displayScannedDataTable.Rows[i2];
                row["isAnswerOrAllocation"] = false;
            }

            SetKeyValue(ref displayScannedDataTable, scannedDataEntity, keyColumnDisplayNames);
            // Row 0 is labelled as the correct answer and, when two sheets were taken, row 1 as
            // the score; the loop above added exactly j rows, so both indexes exist.
            if (j == 2)
            {
                displayScannedDataTable.Rows[0][Namelist.GetCorrectAnsColumnName()] = QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer();
                displayScannedDataTable.Rows[1][Namelist.GetCorrectAnsColumnName()] = QuestionSettingEntity.GetColumnName_displayTable_Score();
            }
            else
            {
                displayScannedDataTable.Rows[0][Namelist.GetCorrectAnsColumnName()] = QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer();
            }

            return displayScannedDataTable;
        }


        /// <summary>
        /// Template table with name-list property and category-score columns. After the scan key
        /// columns it adds a hidden namelistID, one column per non-key name-list property, the
        /// total score, and one decimal score per category item, then the answer columns. Each
        /// sheet's row is filled from the scan, the name list and QuestionSetting.
        /// </summary>
        public static DataTable CreateDisplayScannedDataTable_InsertNamelistPropertyColumnsAndQuestionCategoryColumns(ScannedDataEntity scannedDataEntity, string currentSaveDirectoryPath, Namelist nameList, QuestionSetting questionSetting)
        {
            DataTable displayScannedDataTable = new DataTable();

            List<string> tempColumnDisplayNames = new List<string>();
            // The entity's key columns are marked from the name list's key names before any key
            // display names are read, so the key set follows the name list.
            scannedDataEntity.SetIsKey(nameList.keyColumnNameList);
            IList<string> keyColumnDisplayNames = scannedDataEntity.GetColumnDisplayNames(true);
            tempColumnDisplayNames.AddRange(keyColumnDisplayNames);

            foreach (var keyColumnDisplayName in keyColumnDisplayNames)
            {
                displayScannedDataTable.Columns.Add(keyColumnDisplayName, typeof(string));
            }

            // The name added here must equal "namelistID" for the lookup on the next line to find
            // the column.
            displayScannedDataTable.Columns.Add(NamelistEntity.GetColumnName_displayDt_Id(), typeof(long));
            displayScannedDataTable.Columns["namelistID"].ExtendedProperties.Add("Visible", false.ToString());

            // Only non-key properties get a column, named by GetPropertyColumnName; key properties
            // are left to the scan key columns.
            List<string> keyPropertyNameList = nameList.namelistEntity.GetKeyPropertyNameList();
            List<string> propertyNameList = nameList.namelistEntity.GetPropertyNameList();
            for (int i = 0; i < propertyNameList.Count; i++)
            {
                string propertyName = propertyNameList[i];
                string propertyColumnName = nameList.GetPropertyColumnName(propertyName);
                if (!keyPropertyNameList.Contains(propertyName)) displayScannedDataTable.Columns.Add(propertyColumnName, typeof(string));
            }

            //表示テーブルに制度を追加
            if (questionSetting.questionSettingEntity.isCreateScoreColumnAndRow) {
                // Typed decimal and created only when the question setting asks for a score column
                // and row.
                displayScannedDataTable.Columns.Add(QuestionSetting.GetScoreColumnName(), typeof(decimal));
            }

            // One decimal column per item of every question category, in category-then-item order;
            // SetScore with that category and item is called for each row below.
            List<string> scoreColumnNameList = new List<string>();
            List<string> categoryNameList = questionSetting.questionSettingEntity.GetQuestionCategoryNameList();
            for (int i = 0; i < categoryNameList.Count; i++)
            {
                string categoryName = categoryNameList[i];
                List<string> itemNames = questionSetting.questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);
                for (int j = 0; j < itemNames.Count; j++)
                {
                    string itemName = itemNames[j];
                    string scoreColumnName = QuestionSetting.GetCategoryItemScoreColumnName(categoryName, itemName);
                    scoreColumnNameList.Add(scoreColumnName);
                    displayScannedDataTable.Columns.Add(scoreColumnName, typeof(decimal));
                }
            }



            //表示テーブルに固定以外の列を追加
            string[] columnDisplayNames_except = scannedDataEntity.GetColumnDisplayNames(false);
            tempColumnDisplayNames.AddRange(columnDisplayNames_except);
            foreach (var columnDisplayName in columnDisplayNames_except)
            {
                displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
            }


            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));
            displayScannedDataTable.Columns.Add("isAnswerOrAllocation", typeof(bool));
            // isAnswer separates the two inserted rows: true on the correct-answer row, false on
            // the point-allocation row and on every scanned row.
            displayScannedDataTable.Columns.Add("isAnswer", typeof(bool));
            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswerOrAllocation"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswer"].ExtendedProperties.Add("Visible", false.ToString());


            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbers();

            {
                // Times the fill loop and logs the milliseconds; the table does not depend on it.
                Stopwatch sw = new Stopwatch();
                sw.Start();
                foreach (int sheetOrderNumber in sheetOrderNumbers)
                {
                    DataRow[] groupRows = scannedDataEntity.GetGroups();

                    int rowNumber = displayScannedDataTable.Rows.Count + 1;
                    DataRow insertRow1 = displayScannedDataTable.NewRow();
                    insertRow1.SetField("rowNumber", rowNumber);
                    insertRow1.SetField("sheetOrderNumber", sheetOrderNumber);

                    foreach (string columnName in tempColumnDisplayNames)
                    {
                        //ScannedDataCellValue
                        DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                        if (scannedDataCellRow != null)
                        {
                            long groupID = scannedDataCellRow.Field<long>("groupID");
                            IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)groupID);
                            if (categoryRowCollection.Count() > 0)
                            {
                                Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                                CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                                string cellValue = scannedDataCellRow.Field<string>("cellValue");
                                cellValue = cellValueConverter.CellValueConvert(cellValue);
                                insertRow1[columnName] = cellValue;
                            }
                        }
                    }
                    displayScannedDataTable.Rows.Add(insertRow1);
                }
                sw.Stop();

                Console.WriteLine("テンプレートファイル作成 : " + sw.ElapsedMilliseconds);
            }


            // The table is encoded before trimming and before the per-row filling.
            string stringConvertPatternDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
            StringConvertor stringConvertor = new StringConvertor(stringConvertPatternDirectoryPath, scannedDataEntity.GetStringConvertSetting());
            stringConvertor.Encode(ref displayScannedDataTable);

            Stopwatch sw2 = new Stopwatch();
            sw2.Start();
            // Precomputing '?' trimming with the name list's digit settings, timed separately.
            RemoveQuestionMarkFromNumberSpeedUP(displayScannedDataTable, nameList, scannedDataEntity);
            sw2.Stop();
            Console.WriteLine("テンプレートファイル作成 : " + sw2.ElapsedMilliseconds);

            // For each row, in order: namelistID, then each non-key property, then the total
            // score, then every category item score.
            for (int i = 0; i < displayScannedDataTable.Rows.Count; i++)
            {
                DataRow row = displayScannedDataTable.Rows[i];

                //生徒情報の挿入
                nameList.SetPropertyValue(ref row, NamelistEntity.GetColumnName_displayDt_Id());

                // Walks the same non-key property list that created the columns, so each call has
                // a column to fill.
                foreach (string propertyName in propertyNameList)
                {
                    if (!keyPropertyNameList.Contains(propertyName))
                    {
                        nameList.SetPropertyValue(ref row, propertyName);
                    }
                }

                //スコアの挿入
                questionSetting.SetScore(ref row);

                //分類ごとスコアの挿入
                foreach (var categoryName in categoryNameList)
                {
                    List<string> itemNames = questionSetting.questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);
                    for (int j = 0; j < itemNames.Count; j++)
                    {
                        string itemName = itemNames[j];
                        questionSetting.SetScore(ref row, categoryName, itemName);
                    }
                }


                row["isAnswerOrAllocation"] = false;
                row["isAnswer"] = false;
            }

            // Keys are built before the answer rows are inserted, so those two rows get no key
            // here.
            SetKeyValue(ref displayScannedDataTable, scannedDataEntity, keyColumnDisplayNames);


            //正答率とポイント配分を取得して表に挿入
            int insertedRowIndex = questionSetting.InsertCorrectanswerAndPointallocationRowsForDisplayDt_InsertCategoryScore(ref displayScannedDataTable);

            // A negative index means no rows were inserted; otherwise index and index + 1 are
            // marked.
            if (insertedRowIndex >= 0)
            {

                displayScannedDataTable.Rows[insertedRowIndex]["sheetOrderNumber"] = 0;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["sheetOrderNumber"] = 0;
                displayScannedDataTable.Rows[insertedRowIndex]["isAnswerOrAllocation"] = true;
                // The first inserted row holds the correct answers (isAnswer true) and the second
                // the point allocation (isAnswer false).
                displayScannedDataTable.Rows[insertedRowIndex]["isAnswer"] = true;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswerOrAllocation"] = true;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswer"] = false;

                if (keyColumnDisplayNames.Count > 0)
                {
                    string lastKeyColumn = keyColumnDisplayNames[keyColumnDisplayNames.Count - 1];

                    displayScannedDataTable.Rows[insertedRowIndex][Namelist.GetShimeiColumnName()] = "-";
                    displayScannedDataTable.Rows[insertedRowIndex + 1][Namelist.GetShimeiColumnName()] = "-";
                }
            }

            // Reads the data-unit options for the question setting's parent id. When the first
            // option named 科目 has the type 自己採点シート and a score column exists, that column is
            // hidden.
            DataTable DataUnitOptionDt = scannedDataEntity.GetDataUnitOptionDt(questionSetting.getPearentId());
            DataRow[] row2 = DataUnitOptionDt.Select("DATAUNITOPTIONNAME = '科目'");
            if (row2.Length > 0 && (row2[0]["DATAUNITOPTIONTYPE"].ToString() == "自己採点シート") && displayScannedDataTable.Columns.Contains(QuestionSetting.GetScoreColumnName()))
            {
                displayScannedDataTable.Columns[QuestionSetting.GetScoreColumnName()].ExtendedProperties.Add("Visible", false.ToString());
            }

            return displayScannedDataTable;
        }

        /// <summary>
        /// Google Classroom template. The name column and a hidden user id replace the scan key
        /// columns. Rows come from scanned sheets, with names and user ids looked up in the
        /// download data. No Encode, '?' trimming or SetKeyValue is applied, so the key column
        /// stays DBNull.
        /// </summary>
        public static DataTable CreateDisplayScannedDataTable_InsertNamelistPropertyColumnsAndQuestionCategoryColumns_GoogleClassroom(ScannedDataEntity scannedDataEntity, string currentSaveDirectoryPath, QuestionSetting questionSetting, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            DataTable displayScannedDataTable = new DataTable();

            List<string> tempColumnDisplayNames = new List<string>();

            displayScannedDataTable.Columns.Add(Namelist.GetShimeiColumnName(), typeof(string));

            displayScannedDataTable.Columns.Add(NamelistEntity.GetColumnName_displayDt_Id(), typeof(long));
            displayScannedDataTable.Columns["namelistID"].ExtendedProperties.Add("Visible", false.ToString());

            displayScannedDataTable.Columns.Add("userID_GoogleClassroom", typeof(string));
            displayScannedDataTable.Columns["userID_GoogleClassroom"].ExtendedProperties.Add("Visible", false.ToString());

            //表示テーブルに制度を追加
            if (questionSetting.questionSettingEntity.isCreateScoreColumnAndRow)
            {
                // Created only when the question setting asks for a score column and row.
                displayScannedDataTable.Columns.Add(QuestionSetting.GetScoreColumnName(), typeof(decimal));
            }

            // Category item score columns follow the same category-then-item order as the per-row
            // SetScore calls below.
            List<string> scoreColumnNameList = new List<string>();
            List<string> categoryNameList = questionSetting.questionSettingEntity.GetQuestionCategoryNameList();
            for (int i = 0; i < categoryNameList.Count; i++)
            {
                string categoryName = categoryNameList[i];
                List<string> itemNames = questionSetting.questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);
                for (int j = 0; j < itemNames.Count; j++)
                {
                    string itemName = itemNames[j];
                    string scoreColumnName = QuestionSetting.GetCategoryItemScoreColumnName(categoryName, itemName);
                    scoreColumnNameList.Add(scoreColumnName);
                    displayScannedDataTable.Columns.Add(scoreColumnName, typeof(decimal));
                }
            }



            //表示テーブルに固定以外の列を追加
            string[] columnDisplayNames_except = scannedDataEntity.GetColumnDisplayNames(false);
            tempColumnDisplayNames.AddRange(columnDisplayNames_except);
            foreach (var columnDisplayName in columnDisplayNames_except)
            {
                displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
            }


            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));
            displayScannedDataTable.Columns.Add("isAnswerOrAllocation", typeof(bool));
            displayScannedDataTable.Columns.Add("isAnswer", typeof(bool));
            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswerOrAllocation"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswer"].ExtendedProperties.Add("Visible", false.ToString());


            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbers();

            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                foreach (int sheetOrderNumber in sheetOrderNumbers)
                {
                    DataRow[] groupRows = scannedDataEntity.GetGroups();

                    int rowNumber = displayScannedDataTable.Rows.Count + 1;
                    DataRow insertRow1 = displayScannedDataTable.NewRow();
                    insertRow1.SetField("rowNumber", rowNumber);
                    insertRow1.SetField("sheetOrderNumber", sheetOrderNumber);

                    foreach (string columnName in tempColumnDisplayNames)
                    {
                        //ScannedDataCellValue
                        DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                        if (scannedDataCellRow != null)
                        {
                            long groupID = scannedDataCellRow.Field<long>("groupID");
                            IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)groupID);
                            if (categoryRowCollection.Count() > 0)
                            {
                                Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                                CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                                string cellValue = scannedDataCellRow.Field<string>("cellValue");
                                cellValue = cellValueConverter.CellValueConvert(cellValue);
                                insertRow1[columnName] = cellValue;
                            }
                        }
                    }
                    displayScannedDataTable.Rows.Add(insertRow1);
                }
                sw.Stop();

                Console.WriteLine("テンプレートファイル作成 : " + sw.ElapsedMilliseconds);
            }



            Stopwatch sw2 = new Stopwatch();
            sw2.Start();
            sw2.Stop();
            Console.WriteLine("テンプレートファイル作成 : " + sw2.ElapsedMilliseconds);

            // Every row here comes from a scanned sheet, so each has the sheetOrderNumber needed
            // for the image file lookup.
            for (int i = 0; i < displayScannedDataTable.Rows.Count; i++)
            {
                DataRow row = displayScannedDataTable.Rows[i];

                //画像ファイル名からDownloadDataRowを取得する
                DataRow[] imageFileRows_sheetorder = scannedDataEntity.GetImageFileRows(row.Field<int>("sheetOrderNumber"), 1);
                // Name and user id come from the download data through the first image file row of
                // the sheet, which must exist.
                string shimei = downloadDataEntity_GGLCLSRM.getShimei_FromImageFileOrderNumber(imageFileRows_sheetorder.First().Field<long>("imageFileOrderNumber"));

                row[Namelist.GetShimeiColumnName()] = shimei;
                row["userID_GoogleClassroom"] = downloadDataEntity_GGLCLSRM.getUserid_FromImageFileOrderNumber(imageFileRows_sheetorder.First().Field<long>("imageFileOrderNumber"));

                //スコアの挿入
                questionSetting.SetScore(ref row);

                //分類ごとスコアの挿入

                foreach (var categoryName in categoryNameList)
                {
                    List<string> itemNames = questionSetting.questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);
                    for (int j = 0; j < itemNames.Count; j++)
                    {

                        string itemName = itemNames[j];
                        questionSetting.SetScore(ref row, categoryName, itemName);
                    }
                }


                row["isAnswerOrAllocation"] = false;
                row["isAnswer"] = false;
            }

            //正答率とポイント配分を取得して表に挿入
            int insertedRowIndex = questionSetting.InsertCorrectanswerAndPointallocationRowsForDisplayDt_InsertCategoryScore(ref displayScannedDataTable);

            // A negative index means no rows were inserted; otherwise index and index + 1 are the
            // correct-answer and allocation rows.
            if (insertedRowIndex >= 0)
            {

                displayScannedDataTable.Rows[insertedRowIndex]["sheetOrderNumber"] = 0;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["sheetOrderNumber"] = 0;
                displayScannedDataTable.Rows[insertedRowIndex]["isAnswerOrAllocation"] = true;
                displayScannedDataTable.Rows[insertedRowIndex]["isAnswer"] = true;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswerOrAllocation"] = true;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswer"] = false;

                // The name cells of both inserted rows show "-" without a key-count check, because
                // this layout adds the name column unconditionally.
                displayScannedDataTable.Rows[insertedRowIndex][Namelist.GetShimeiColumnName()] = "-";
                displayScannedDataTable.Rows[insertedRowIndex + 1][Namelist.GetShimeiColumnName()] = "-";

            }

            // Same 科目 / 自己採点シート check as the other template builders; it hides the score column.
            DataTable DataUnitOptionDt = scannedDataEntity.GetDataUnitOptionDt(questionSetting.getPearentId());
            DataRow[] row2 = DataUnitOptionDt.Select("DATAUNITOPTIONNAME = '科目'");
            if (row2.Length > 0 && (row2[0]["DATAUNITOPTIONTYPE"].ToString() == "自己採点シート") && displayScannedDataTable.Columns.Contains(QuestionSetting.GetScoreColumnName()))
            {
                displayScannedDataTable.Columns[QuestionSetting.GetScoreColumnName()].ExtendedProperties.Add("Visible", false.ToString());
            }

            return displayScannedDataTable;
        }

        /// <summary>
        /// 名列データを
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <param name="currentSaveDirectoryPath"></param>
        /// <param name="nameList"></param>
        /// <param name="questionSetting"></param>
        /// <returns></returns>
        public static DataTable CreateDisplayScannedDataTable_NameList(ScannedDataEntity scannedDataEntity, string currentSaveDirectoryPath, Namelist nameList, QuestionSetting questionSetting, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            // Template rows come from the name list rather than from scanned sheets: one row per
            // Google Classroom student or per name-list entry. No SetScore runs, so score cells
            // stay empty, and only the inserted answer rows get computed values.
            DataTable displayScannedDataTable = new DataTable();

            List<string> tempColumnDisplayNames = new List<string>();
            // Key marking from the name list comes first, so GetColumnDisplayNames(true) returns
            // the name list's key columns.
            scannedDataEntity.SetIsKey(nameList.keyColumnNameList);

            IList<string> keyColumnDisplayNames = scannedDataEntity.GetColumnDisplayNames(true);

            // These stay null in the Google layout, whose branch below never reads them.
            List<string> keyPropertyNameList = null;
            List<string> propertyNameList = null;


            // Google layout: the name column and a hidden user id replace the key and property
            // columns.
            if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                displayScannedDataTable.Columns.Add(Namelist.GetShimeiColumnName(), typeof(string));

                displayScannedDataTable.Columns.Add(NamelistEntity.GetColumnName_displayDt_Id(), typeof(long));
                displayScannedDataTable.Columns["namelistID"].ExtendedProperties.Add("Visible", false.ToString());

                displayScannedDataTable.Columns.Add("userID_GoogleClassroom", typeof(string));
                displayScannedDataTable.Columns["userID_GoogleClassroom"].ExtendedProperties.Add("Visible", false.ToString());
            }
            else
            {
                tempColumnDisplayNames.AddRange(keyColumnDisplayNames);

                foreach (var keyColumnDisplayName in keyColumnDisplayNames)
                {
                    displayScannedDataTable.Columns.Add(keyColumnDisplayName, typeof(string));
                }

                displayScannedDataTable.Columns.Add(NamelistEntity.GetColumnName_displayDt_Id(), typeof(long));
                displayScannedDataTable.Columns["namelistID"].ExtendedProperties.Add("Visible", false.ToString());

                keyPropertyNameList = nameList.namelistEntity.GetKeyPropertyNameList();
                propertyNameList = nameList.namelistEntity.GetPropertyNameList();
                for (int i = 0; i < propertyNameList.Count; i++)
                {
                    string propertyName = propertyNameList[i];
                    string propertyColumnName = nameList.GetPropertyColumnName(propertyName);
                    if (!keyPropertyNameList.Contains(propertyName)) displayScannedDataTable.Columns.Add(propertyColumnName, typeof(string));
                }
            }


            //表示テーブルに制度を追加
            if (questionSetting.questionSettingEntity.isCreateScoreColumnAndRow)
            {
                displayScannedDataTable.Columns.Add(QuestionSetting.GetScoreColumnName(), typeof(decimal));
            }

            List<string> scoreColumnNameList = new List<string>();
            List<string> categoryNameList = questionSetting.questionSettingEntity.GetQuestionCategoryNameList();
            for (int i = 0; i < categoryNameList.Count; i++)
            {
                string categoryName = categoryNameList[i];
                List<string> itemNames = questionSetting.questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);
                for (int j = 0; j < itemNames.Count; j++)
                {
                    string itemName = itemNames[j];
                    string scoreColumnName = QuestionSetting.GetCategoryItemScoreColumnName(categoryName, itemName);
                    scoreColumnNameList.Add(scoreColumnName);
                    displayScannedDataTable.Columns.Add(scoreColumnName, typeof(decimal));
                }
            }



            //表示テーブルに固定以外の列を追加
            string[] columnDisplayNames_except = scannedDataEntity.GetColumnDisplayNames(false);
            tempColumnDisplayNames.AddRange(columnDisplayNames_except);
            foreach (var columnDisplayName in columnDisplayNames_except)
            {
                displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
            }


            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));
            displayScannedDataTable.Columns.Add("isAnswerOrAllocation", typeof(bool));
            displayScannedDataTable.Columns.Add("isAnswer", typeof(bool));
            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswerOrAllocation"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswer"].ExtendedProperties.Add("Visible", false.ToString());



            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbers();

            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Google layout: one row per studentDt row, holding its 氏名 and StudentId;
                // rowNumber, sheetOrderNumber and key are not set on these rows.
                if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                {
                    DataTable downloadDataDt = downloadDataEntity_GGLCLSRM.studentDt;
                    for (int i = 0; i < downloadDataDt.Rows.Count; i++)
                    {
                        DataRow rowDownload = downloadDataDt.Rows[i];

                        DataRow row = displayScannedDataTable.NewRow();
                        row[Namelist.GetShimeiColumnName()] = rowDownload.Field<string>("氏名");
                        row["userID_GoogleClassroom"] = rowDownload.Field<string>("StudentId");

                        row["isAnswerOrAllocation"] = false;
                        row["isAnswer"] = false;

                        displayScannedDataTable.Rows.Add(row);
                    }


                }
                else
                {
                    // Name-list layout: one row per ConfirmingNamelistDt row.
                    DataTable namelistDt = nameList.ConfirmingNamelistDt;

                    for (int i = 0; i < namelistDt.Rows.Count; i++)
                    {
                        DataRow rowNamelist = namelistDt.Rows[i];

                        DataRow row = displayScannedDataTable.NewRow();
                        // Copies every property, key ones included, into the column
                        // GetPropertyColumnName names; each such column must exist in the table or
                        // the indexer throws ArgumentException.
                        foreach (string propertyName in propertyNameList)
                        {
                            string columnName = nameList.GetPropertyColumnName(propertyName);
                            row[columnName] = rowNamelist[propertyName];
                        }

                        displayScannedDataTable.Rows.Add(row);
                    }

                    // Second pass over the rows just added, resolving namelistID and the non-key
                    // properties through SetPropertyValue.
                    for (int i = 0; i < displayScannedDataTable.Rows.Count; i++)
                    {
                        DataRow row = displayScannedDataTable.Rows[i];

                        //生徒情報の挿入
                        nameList.SetPropertyValue(ref row, NamelistEntity.GetColumnName_displayDt_Id());


                        foreach (string propertyName in propertyNameList)
                        {
                            if (!keyPropertyNameList.Contains(propertyName))
                            {
                                nameList.SetPropertyValue(ref row, propertyName);
                            }
                        }

                        row["isAnswerOrAllocation"] = false;
                        row["isAnswer"] = false;
                    }

                }

                //正答率とポイント配分を取得して表に挿入
                int insertedRowIndex = questionSetting.InsertCorrectanswerAndPointallocationRowsForDisplayDt_InsertCategoryScore(ref displayScannedDataTable);

                // Runs in both layouts; the inserted rows are marked the same way as in the other
                // template builders.
                if (insertedRowIndex >= 0)
                {

                    displayScannedDataTable.Rows[insertedRowIndex]["sheetOrderNumber"] = 0;
                    displayScannedDataTable.Rows[insertedRowIndex + 1]["sheetOrderNumber"] = 0;
                    displayScannedDataTable.Rows[insertedRowIndex]["isAnswerOrAllocation"] = true;
                    displayScannedDataTable.Rows[insertedRowIndex]["isAnswer"] = true;
                    displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswerOrAllocation"] = true;
                    displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswer"] = false;

                    if (keyColumnDisplayNames.Count > 0)
                    {

                        string lastKeyColumn = keyColumnDisplayNames[keyColumnDisplayNames.Count - 1];
                        displayScannedDataTable.Rows[insertedRowIndex][Namelist.GetShimeiColumnName()] = "-";
                        displayScannedDataTable.Rows[insertedRowIndex + 1][Namelist.GetShimeiColumnName()] = "-";
                    }
                }

                // Same 科目 / 自己採点シート check, applied inside this block after the rows are inserted.
                DataTable DataUnitOptionDt = scannedDataEntity.GetDataUnitOptionDt(questionSetting.getPearentId());
                DataRow[] row2 = DataUnitOptionDt.Select("DATAUNITOPTIONNAME = '科目'");
                if (row2.Length > 0 && (row2[0]["DATAUNITOPTIONTYPE"].ToString() == "自己採点シート") && displayScannedDataTable.Columns.Contains(QuestionSetting.GetScoreColumnName()))
                {
                    displayScannedDataTable.Columns[QuestionSetting.GetScoreColumnName()].ExtendedProperties.Add("Visible", false.ToString());
                }
            }


            return displayScannedDataTable;
        }

        /// <summary>
        /// Scanned-sheet template builder that takes the entity's key columns as already marked,
        /// with no SetIsKey call. It uses the per-row '?' trimming instead of the precomputing one;
        /// the columns and the filling otherwise match the template builder above.
        /// </summary>
        public static DataTable CreateDisplayScannedDataTable_InsertNamelistPropertyColumnsAndQuestionCategoryColumns_correct(ScannedDataEntity scannedDataEntity, string currentSaveDirectoryPath, Namelist nameList, QuestionSetting questionSetting)
        {
            DataTable displayScannedDataTable = new DataTable();

            List<string> tempColumnDisplayNames = new List<string>();
            // Without SetIsKey, the key set is whatever the entity currently has marked.
            IList<string> keyColumnDisplayNames = scannedDataEntity.GetColumnDisplayNames(true);
            tempColumnDisplayNames.AddRange(keyColumnDisplayNames);

            foreach (var keyColumnDisplayName in keyColumnDisplayNames)
            {
                displayScannedDataTable.Columns.Add(keyColumnDisplayName, typeof(string));
            }

            displayScannedDataTable.Columns.Add(NamelistEntity.GetColumnName_displayDt_Id(), typeof(long));
            displayScannedDataTable.Columns["namelistID"].ExtendedProperties.Add("Visible", false.ToString());

            List<string> keyPropertyNameList = nameList.namelistEntity.GetKeyPropertyNameList();
            List<string> propertyNameList = nameList.namelistEntity.GetPropertyNameList();
            for (int i = 0; i < propertyNameList.Count; i++)
            {
                string propertyName = propertyNameList[i];
                string propertyColumnName = nameList.GetPropertyColumnName(propertyName);
                if (!keyPropertyNameList.Contains(propertyName)) displayScannedDataTable.Columns.Add(propertyColumnName, typeof(string));
            }


            //表示テーブルに制度を追加
            if (questionSetting.questionSettingEntity.isCreateScoreColumnAndRow) {
                displayScannedDataTable.Columns.Add(QuestionSetting.GetScoreColumnName(), typeof(decimal));
            }

            List<string> scoreColumnNameList = new List<string>();
            List<string> categoryNameList = questionSetting.questionSettingEntity.GetQuestionCategoryNameList();
            for (int i = 0; i < categoryNameList.Count; i++)
            {
                string categoryName = categoryNameList[i];
                List<string> itemNames = questionSetting.questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);
                for (int j = 0; j < itemNames.Count; j++)
                {
                    string itemName = itemNames[j];
                    string scoreColumnName = QuestionSetting.GetCategoryItemScoreColumnName(categoryName, itemName);
                    scoreColumnNameList.Add(scoreColumnName);
                    displayScannedDataTable.Columns.Add(scoreColumnName, typeof(decimal));
                }
            }



            //表示テーブルに固定以外の列を追加
            string[] columnDisplayNames_except = scannedDataEntity.GetColumnDisplayNames(false);
            tempColumnDisplayNames.AddRange(columnDisplayNames_except);
            foreach (var columnDisplayName in columnDisplayNames_except)
            {
                displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
            }


            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));
            displayScannedDataTable.Columns.Add("isAnswerOrAllocation", typeof(bool));
            displayScannedDataTable.Columns.Add("isAnswer", typeof(bool));
            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswerOrAllocation"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["isAnswer"].ExtendedProperties.Add("Visible", false.ToString());


            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbers();

            foreach (int sheetOrderNumber in sheetOrderNumbers)
            {
                DataRow[] groupRows = scannedDataEntity.GetGroups();

                int rowNumber = displayScannedDataTable.Rows.Count + 1;
                DataRow insertRow1 = displayScannedDataTable.NewRow();
                insertRow1.SetField("rowNumber", rowNumber);
                insertRow1.SetField("sheetOrderNumber", sheetOrderNumber);

                foreach (string columnName in tempColumnDisplayNames)
                {
                    //ScannedDataCellValue
                    DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                    if (scannedDataCellRow != null)
                    {
                        long groupID = scannedDataCellRow.Field<long>("groupID");
                        IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)groupID);
                        if (categoryRowCollection.Count() > 0)
                        {
                            Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                            CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                            string cellValue = scannedDataCellRow.Field<string>("cellValue");
                            cellValue = cellValueConverter.CellValueConvert(cellValue);
                            insertRow1[columnName] = cellValue;
                        }
                    }
                }

                displayScannedDataTable.Rows.Add(insertRow1);
            }

            string stringConvertPatternDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
            StringConvertor stringConvertor = new StringConvertor(stringConvertPatternDirectoryPath, scannedDataEntity.GetStringConvertSetting());
            stringConvertor.Encode(ref displayScannedDataTable);
            // Per-row variant: for each cell, the mark category is found per sheet through
            // GetGroupOnSheet.
            RemoveQuestionMarkFromNumber(displayScannedDataTable, nameList, scannedDataEntity);

            for (int i = 0; i < displayScannedDataTable.Rows.Count; i++)
            {
                DataRow row = displayScannedDataTable.Rows[i];

                //生徒情報の挿入
                nameList.SetPropertyValue(ref row, NamelistEntity.GetColumnName_displayDt_Id());

                foreach (string propertyName in propertyNameList)
                {
                    if (!keyPropertyNameList.Contains(propertyName))
                    {
                        nameList.SetPropertyValue(ref row, propertyName);
                    }
                }

                //スコアの挿入
                questionSetting.SetScore(ref row);

                //分類ごとスコアの挿入
                foreach (var categoryName in categoryNameList)
                {
                    List<string> itemNames = questionSetting.questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);
                    for (int j = 0; j < itemNames.Count; j++)
                    {
                        string itemName = itemNames[j];
                        questionSetting.SetScore(ref row, categoryName, itemName);
                    }
                }


                row["isAnswerOrAllocation"] = false;
                row["isAnswer"] = false;
            }

            SetKeyValue(ref displayScannedDataTable, scannedDataEntity, keyColumnDisplayNames);


            //正答率とポイント配分を取得して表に挿入
            int insertedRowIndex = questionSetting.InsertCorrectanswerAndPointallocationRowsForDisplayDt_InsertCategoryScore(ref displayScannedDataTable);

            if (insertedRowIndex >= 0)
            {

                displayScannedDataTable.Rows[insertedRowIndex]["sheetOrderNumber"] = 0;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["sheetOrderNumber"] = 0;
                displayScannedDataTable.Rows[insertedRowIndex]["isAnswerOrAllocation"] = true;
                displayScannedDataTable.Rows[insertedRowIndex]["isAnswer"] = true;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswerOrAllocation"] = true;
                displayScannedDataTable.Rows[insertedRowIndex + 1]["isAnswer"] = false;

                if (keyColumnDisplayNames.Count > 0)
                {

                    string lastKeyColumn = keyColumnDisplayNames[keyColumnDisplayNames.Count - 1];
                    displayScannedDataTable.Rows[insertedRowIndex][Namelist.GetShimeiColumnName()] = "-";
                    displayScannedDataTable.Rows[insertedRowIndex + 1][Namelist.GetShimeiColumnName()] = "-";
                }
            }

            DataTable DataUnitOptionDt = scannedDataEntity.GetDataUnitOptionDt(questionSetting.getPearentId());
            DataRow[] row2 = DataUnitOptionDt.Select("DATAUNITOPTIONNAME = '科目'");
            if (row2.Length > 0 && (row2[0]["DATAUNITOPTIONTYPE"].ToString() == "自己採点シート") && displayScannedDataTable.Columns.Contains(QuestionSetting.GetScoreColumnName()))
            {
                displayScannedDataTable.Columns[QuestionSetting.GetScoreColumnName()].ExtendedProperties.Add("Visible", false.ToString());
            }

            return displayScannedDataTable;
        }

        public static string GetColumnName_col_Attendance()
        {
            return col_Attendance;
        }



        /// <summary>
        /// Attendance view. It holds the scan key columns, a 出欠 column, hidden bookkeeping and
        /// namelistID columns, and the non-key property columns, filled per sheet. Attendance comes
        /// from the questionnaire columns when the scan has any, and otherwise from whether the
        /// name list matched the row.
        /// </summary>
        public static DataTable CreateDisplayAttendanceValue(ScannedDataEntity scannedDataEntity, Namelist nameList)
        {
            IList<string> columnDisplayNames = scannedDataEntity.GetColumnDisplayNames(true);
            // Questionnaire columns are the ones the entity selects for the digitalScoring and
            // none mark group types; their values are written into the attendance column, not into
            // columns of their own.
            IEnumerable<string> questionnaireColumnNames = scannedDataEntity.GetColumnNamesByMarkGroupType(MarkGroupType.digitalScoring, MarkGroupType.none);

            DataTable displayScannedDataTable = new DataTable();

            foreach (var columnDisplayName in columnDisplayNames)
            {
                displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
            }

            //画像表示用テーブルに、出欠列を追加する。
            displayScannedDataTable.Columns.Add(col_Attendance, typeof(string));

            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));
            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());

            displayScannedDataTable.Columns.Add(NamelistEntity.GetColumnName_displayDt_Id(), typeof(long));
            displayScannedDataTable.Columns["namelistID"].ExtendedProperties.Add("Visible", false.ToString());

            List<string> keyPropertyNameList = nameList.namelistEntity.GetKeyPropertyNameList();
            List<string> propertyNameList = nameList.namelistEntity.GetPropertyNameList();
            for (int i = 0; i < propertyNameList.Count; i++)
            {
                string propertyName = propertyNameList[i];
                string propertyColumnName = nameList.GetPropertyColumnName(propertyName);
                if (!keyPropertyNameList.Contains(propertyName)) displayScannedDataTable.Columns.Add(propertyColumnName, typeof(string));
            }


            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbers();

            foreach (int sheetOrderNumber in sheetOrderNumbers)
            {
                DataRow[] groupRows = scannedDataEntity.GetGroups();

                int rowNumber = displayScannedDataTable.Rows.Count + 1;
                DataRow insertRow1 = displayScannedDataTable.NewRow();

                insertRow1.SetField("rowNumber", rowNumber);
                insertRow1.SetField("sheetOrderNumber", sheetOrderNumber);

                foreach (string columnName in columnDisplayNames)
                {
                    //ScannedDataCellValue
                    DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                    if (scannedDataCellRow != null)
                    {
                        long groupID = scannedDataCellRow.Field<long>("groupID");
                        IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)groupID);
                        if (categoryRowCollection.Count() > 0)
                        {
                            Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                            CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                            string cellValue = scannedDataCellRow.Field<string>("cellValue");
                            cellValue = cellValueConverter.CellValueConvert(cellValue);
                            insertRow1[columnName] = cellValue;
                        }
                    }
                }

                // Each questionnaire cell overwrites the attendance cell, so when several exist
                // the last one with a cell and a category decides; with columns A and B both read,
                // B's value stays.
                foreach (string columnName in questionnaireColumnNames)
                {
                    //ScannedDataCellValue
                    DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                    if (scannedDataCellRow != null)
                    {
                        long groupID = scannedDataCellRow.Field<long>("groupID");
                        IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)groupID);
                        if (categoryRowCollection.Count() > 0)
                        {
                            Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                            CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                            string cellValue = scannedDataCellRow.Field<string>("cellValue");
                            cellValue = cellValueConverter.CellValueConvert(cellValue);
                            insertRow1[col_Attendance] = cellValue;
                        }
                    }
                }

                displayScannedDataTable.Rows.Add(insertRow1);
            }

            string stringConvertPatternDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
            StringConvertor stringConvertor = new StringConvertor(stringConvertPatternDirectoryPath, scannedDataEntity.GetStringConvertSetting());
            stringConvertor.Encode(ref displayScannedDataTable);
            // Trimming uses the name list's digit settings, before the name-list values are looked
            // up per row.
            RemoveQuestionMarkFromNumber(displayScannedDataTable, nameList, scannedDataEntity);

            //名列の情報を挿入。
            for (int i = 0; i < displayScannedDataTable.Rows.Count; i++)
            {
                DataRow row = displayScannedDataTable.Rows[i];
                //生徒情報の挿入
                nameList.SetPropertyValue(ref row, NamelistEntity.GetColumnName_displayDt_Id());

                foreach (string propertyName in propertyNameList)
                {
                    if (!keyPropertyNameList.Contains(propertyName))
                    {
                        nameList.SetPropertyValue(ref row, propertyName);
                    }
                }

                // Without questionnaire columns, attendance follows the name-list match:
                // namelistID 0 gives 欠席, any other id gives 出席. Field<long> throws on DBNull, so
                // SetPropertyValue must have written a number into namelistID.
                if (questionnaireColumnNames.Count() == 0)
                {
                    if (row.Field<long>("namelistID") == 0)
                    {
                        row[col_Attendance] = "欠席";
                    }
                    else
                    {
                        row[col_Attendance] = "出席";
                    }
                }
            }
            // Keys join all scan key columns, as in the other builders.
            SetKeyValue(ref displayScannedDataTable, scannedDataEntity, columnDisplayNames);



            return displayScannedDataTable;
        }

        /// <summary>
        /// Key-number view. Its leading columns are the name-list properties whose ISKEY text is
        /// "True", filled from scanned cells of the same names, and the table is then encoded and
        /// keyed; no '?' trimming runs here.
        /// </summary>
        public static DataTable CreateDisplayNumberValue(ScannedDataEntity scannedDataEntity, NamelistEntity namelistEntity)
        {
            // ISKEY is compared as text against "True", case included; each propertyName becomes a
            // column name and must equal a scanned display name for a value to be copied.
            IList<string> columnDisplayNames = namelistEntity.PropertyDt.AsEnumerable().Where(x => x.Field<string>("ISKEY") == "True").Select((x) => x.Field<string>("propertyName")).ToList();
            IEnumerable<string> questionnaireColumnNames = scannedDataEntity.GetColumnNamesByMarkGroupType(MarkGroupType.digitalScoring, MarkGroupType.none);

            DataTable displayScannedDataTable = new DataTable();

            foreach (var columnDisplayName in columnDisplayNames)
            {
                displayScannedDataTable.Columns.Add(columnDisplayName, typeof(string));
            }


            displayScannedDataTable.Columns.Add("rowNumber", typeof(int));
            displayScannedDataTable.Columns.Add("sheetOrderNumber", typeof(int));
            displayScannedDataTable.Columns.Add("key", typeof(string));
            displayScannedDataTable.Columns["rowNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["sheetOrderNumber"].ExtendedProperties.Add("Visible", false.ToString());
            displayScannedDataTable.Columns["key"].ExtendedProperties.Add("Visible", false.ToString());

            displayScannedDataTable.Columns.Add(NamelistEntity.GetColumnName_displayDt_Id(), typeof(long));
            displayScannedDataTable.Columns["namelistID"].ExtendedProperties.Add("Visible", false.ToString());

            List<string> keyPropertyNameList = namelistEntity.GetKeyPropertyNameList();
            List<string> propertyNameList = namelistEntity.GetPropertyNameList();
            for (int i = 0; i < propertyNameList.Count; i++)
            {
                string propertyName = propertyNameList[i];
                string propertyColumnName = namelistEntity.GetPropertyColumnName(propertyName);
                if (!keyPropertyNameList.Contains(propertyName)) displayScannedDataTable.Columns.Add(propertyColumnName, typeof(string));
            }


            int[] sheetOrderNumbers = scannedDataEntity.GetSheetOrderNumbers();

            foreach (int sheetOrderNumber in sheetOrderNumbers)
            {
                DataRow[] groupRows = scannedDataEntity.GetGroups();

                int rowNumber = displayScannedDataTable.Rows.Count + 1;
                DataRow insertRow1 = displayScannedDataTable.NewRow();

                insertRow1.SetField("rowNumber", rowNumber);
                insertRow1.SetField("sheetOrderNumber", sheetOrderNumber);


                foreach (string columnName in columnDisplayNames)
                {
                    //ScannedDataCellValue
                    DataRow scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                    if (scannedDataCellRow != null)
                    {
                        long groupID = scannedDataCellRow.Field<long>("groupID");
                        IEnumerable<DataRow> categoryRowCollection = scannedDataEntity.GetMarkCategory((int)groupID);
                        if (categoryRowCollection.Count() > 0)
                        {
                            Enums.ReadType readType = (Enums.ReadType)categoryRowCollection.First().Field<long>("readType");
                            CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                            string cellValue = scannedDataCellRow.Field<string>("cellValue");
                            cellValue = cellValueConverter.CellValueConvert(cellValue);
                            insertRow1[columnName] = cellValue;
                        }
                    }
                }

                displayScannedDataTable.Rows.Add(insertRow1);
            }

            string stringConvertPatternDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
            StringConvertor stringConvertor = new StringConvertor(stringConvertPatternDirectoryPath, scannedDataEntity.GetStringConvertSetting());
            stringConvertor.Encode(ref displayScannedDataTable);

            // Keys are joined from the ISKEY property columns, after encoding.
            SetKeyValue(ref displayScannedDataTable, scannedDataEntity, columnDisplayNames);

            return displayScannedDataTable;
        }

        /// <summary>
        /// Trims '?' row by row; a table without a sheetOrderNumber column is left unchanged, since
        /// the per-sheet group lookup needs that number.
        /// </summary>
        public static void RemoveQuestionMarkFromNumber(DataTable displayScannedDataTable, IGettableNumberSetting numSetting, ScannedDataEntity scannedDataEntity)
        {
            if (displayScannedDataTable.Columns.Contains("sheetOrderNumber"))
            {
                foreach (DataRow row in displayScannedDataTable.Rows)
                {
                    // Convert.ToInt64 throws on a DBNull sheetOrderNumber, so every row must carry
                    // one.
                    long sheetOrderNumber = Convert.ToInt64(row["sheetOrderNumber"]);
                    RemoveQuestionMarkFromNumber(row, numSetting, scannedDataEntity, sheetOrderNumber);
                }
            }
        }


        /// <summary>
        /// Gathers, once per call, each number column's first mark category and its minimum and
        /// maximum digits, then reuses them for every row.
        /// </summary>
        public static void RemoveQuestionMarkFromNumberSpeedUP(DataTable displayScannedDataTable, IGettableNumberSetting numSetting, ScannedDataEntity scannedDataEntity)
        {
            if (displayScannedDataTable.Columns.Contains("sheetOrderNumber"))
            {
                IEnumerable<string> numberColumnNames = numSetting.GetNumberColumnNames();

                // Dictionary.Add throws ArgumentException on a repeated column name, so
                // GetNumberColumnNames must not return duplicates.
                Dictionary<string, DataRow> markCategories = new Dictionary<string, DataRow>();
                Dictionary<string, int> minDigtDic = new Dictionary<string, int>();
                Dictionary<string, int> maxDigtDic = new Dictionary<string, int>();
                foreach (string numberColumnName in numberColumnNames)
                {
                    DataRow groupRow = scannedDataEntity.GetGroupByDisplayName(numberColumnName);
                    int groupID = Convert.ToInt32(groupRow["groupID"]);
                    // The category comes from GetGroupByDisplayName rather than a per-sheet
                    // lookup, so the group must exist for each listed number column and must own
                    // at least one category.
                    DataRow row = scannedDataEntity.GetMarkCategory(groupID).First();

                    markCategories.Add(numberColumnName, row);
                    minDigtDic.Add(numberColumnName, numSetting.GetMinDigit(numberColumnName));
                    maxDigtDic.Add(numberColumnName, numSetting.GetMaxDigit(numberColumnName));

                }



                foreach (DataRow row in displayScannedDataTable.Rows)
                {
                    long sheetOrderNumber = Convert.ToInt64(row["sheetOrderNumber"]);
                    // Each row receives the same precomputed dictionaries; only sheetOrderNumber
                    // changes between calls.
                    RemoveQuestionMarkFromNumberSpeedUp(row, numberColumnNames, scannedDataEntity, sheetOrderNumber, markCategories, minDigtDic, maxDigtDic);
                }
            }
        }


        /// <summary>
        /// Answer-key variant: the column names that drive the trimming come only from the entity.
        /// </summary>
        public static void RemoveQuestionMarkFromNumber_correctSheet(DataTable displayScannedDataTable, ScannedDataEntity scannedDataEntity)
        {
            if (displayScannedDataTable.Columns.Contains("sheetOrderNumber"))
            {
                foreach (DataRow row in displayScannedDataTable.Rows)
                {
                    long sheetOrderNumber = Convert.ToInt64(row["sheetOrderNumber"]);
                    RemoveQuestionMarkFromNumber_correctSheet(row, scannedDataEntity, sheetOrderNumber);
                }
            }
        }


        /// <summary>
        /// Number columns from the settings are trimmed with the settings' digit limits. Score mark
        /// columns are then trimmed with the entity's limits, skipping any name that is also a
        /// number column, so no cell is trimmed twice.
        /// </summary>
        public static void RemoveQuestionMarkFromNumber(DataRow dataRow, IGettableNumberSetting numSetting, ScannedDataEntity scannedDataEntity, long sheetOrderNumber)
        {

            IEnumerable<string> numberColumnNames = numSetting.GetNumberColumnNames();

            foreach (string numberColumnName in numberColumnNames)
            {
                // Columns the table lacks are skipped, so the settings may list more number
                // columns than the view shows.
                if (dataRow.Table.Columns.Contains(numberColumnName))
                {
                    int minimumDigit = numSetting.GetMinDigit(numberColumnName);
                    int maximumDigit = numSetting.GetMaxDigit(numberColumnName);
                    RemoveQuestion(dataRow, minimumDigit, maximumDigit, scannedDataEntity, numberColumnName, sheetOrderNumber);
                }
            }

            IEnumerable<string> scoreMarkColumnNames = scannedDataEntity.GetScoreMarkColumnNamesForQuestionMarkDelete();
            foreach (string scoreMarkColumnName in scoreMarkColumnNames)
            {
                // Excludes names already handled as number columns above.
                if (dataRow.Table.Columns.Contains(scoreMarkColumnName) && !numberColumnNames.Contains(scoreMarkColumnName))
                {
                    int minimumDigit = scannedDataEntity.GetMinDigit(scoreMarkColumnName);
                    int maximumDigit = scannedDataEntity.GetMaxDigit(scoreMarkColumnName);
                    RemoveQuestion(dataRow, minimumDigit, maximumDigit, scannedDataEntity, scoreMarkColumnName, sheetOrderNumber);
                }
            }

        }


        /// <summary>
        /// Number columns take their limits and mark category from the caller's dictionaries, keyed
        /// by column name; score mark columns still use the per-sheet lookup.
        /// </summary>
        public static void RemoveQuestionMarkFromNumberSpeedUp(DataRow dataRow, IEnumerable<string> numberColumnNames, ScannedDataEntity scannedDataEntity, long sheetOrderNumber, Dictionary<string, DataRow> markCategoryRows, Dictionary<string, int> minDigtDic, Dictionary<string, int> maxDigtDic)
        {


            foreach (string numberColumnName in numberColumnNames)
            {
                if (dataRow.Table.Columns.Contains(numberColumnName))
                {
                    // The dictionaries are built from the same numberColumnNames, so each indexer
                    // finds its name.
                    RemoveQuestion(dataRow, minDigtDic[numberColumnName], maxDigtDic[numberColumnName], scannedDataEntity, numberColumnName, sheetOrderNumber, markCategoryRows[numberColumnName]);
                }
            }

            IEnumerable<string> scoreMarkColumnNames = scannedDataEntity.GetScoreMarkColumnNamesForQuestionMarkDelete();
            foreach (string scoreMarkColumnName in scoreMarkColumnNames)
            {
                if (dataRow.Table.Columns.Contains(scoreMarkColumnName) && !numberColumnNames.Contains(scoreMarkColumnName))
                {
                    int minimumDigit = scannedDataEntity.GetMinDigit(scoreMarkColumnName);
                    int maximumDigit = scannedDataEntity.GetMaxDigit(scoreMarkColumnName);
                    RemoveQuestion(dataRow, minimumDigit, maximumDigit, scannedDataEntity, scoreMarkColumnName, sheetOrderNumber);
                }
            }

        }




        /// <summary>
        /// Writes back only when the trimmed text differs. DBNull reads as an empty string, and
        /// trimming an empty string leaves it empty, so empty cells are never rewritten.
        /// </summary>
        public static void RemoveQuestion(DataRow dataRow, int minimumDigit, int maximumDigit, ScannedDataEntity scannedDataEntity, string numberColumn, long sheetOrderNumber, DataRow markCategoryRow)
        {
            string sourceValue = dataRow[numberColumn].ToString();

            // The mark group type is read from the given category row and passed on, so the string
            // overload needs no entity lookup.
            string convertValue = RemoveQuestion(sourceValue, minimumDigit, maximumDigit, scannedDataEntity, numberColumn, sheetOrderNumber, markCategoryRow, (MarkGroupType)Convert.ToInt64(markCategoryRow["markGroupType"]));

            if (sourceValue != convertValue)
            {
                dataRow[numberColumn] = convertValue;
            }
        }

        /// <summary>
        /// Only the bits of markGroupType selected by MarkGroupType.page pick the rule. With none,
        /// '?' is trimmed at both ends and the result is kept only when its length fits the digit
        /// limits: "??123?" with limits 3 and 5 gives "123", but with a minimum of 4 the original
        /// text returns. alignedRight and alignedLeft trim one side with no length check, and any
        /// other combination returns the input.
        /// </summary>
        public static string RemoveQuestion(string sourceValue, int minimumDigit, int maximumDigit, ScannedDataEntity scannedDataEntity, string displayColumnName, long sheetOrderNumber, DataRow markCategoryRow, MarkGroupType markGroupType)
        {
            string outputValue = sourceValue;


            switch (markGroupType & MarkGroupType.page)
            {
                case MarkGroupType.none:
                    outputValue = outputValue.Trim(new char[] { '?' });

                    int length = outputValue.Length;
                    // The minimum applies to the trimmed length, and a maximum of 0 or less means
                    // no upper limit, so "12" passes with limits 1 and 0.
                    if (minimumDigit <= length && ((length <= maximumDigit) || maximumDigit <= 0))
                    {
                        return outputValue;
                    }
                    else
                    {
                        return sourceValue;
                    }
                // Right-aligned fields lose only trailing '?': "12??" becomes "12", while "?12?"
                // becomes "?12".
                case MarkGroupType.alignedRight:
                    outputValue = outputValue.TrimEnd(new char[] { '?' });
                    return outputValue;
                // Left-aligned fields lose only leading '?': "??12" becomes "12".
                case MarkGroupType.alignedLeft:
                    outputValue = outputValue.TrimStart(new char[] { '?' });
                    return outputValue;
                // Any other masked value, for example both alignment bits at once, leaves the text
                // as read.
                default:
                    return sourceValue;
            }
        }


        /// <summary>
        /// Score and number mark names come from the entity; names also listed as number mark
        /// columns are left out, and the rest are trimmed with the entity's digit limits.
        /// </summary>
        public static void RemoveQuestionMarkFromNumber_correctSheet(DataRow dataRow, ScannedDataEntity scannedDataEntity, long sheetOrderNumber)
        {
            IEnumerable<string> scoreMarkColumnNames = scannedDataEntity.GetNumMarkAndScoreMarkColumnNamesForQuestionMarkDelete();
            IEnumerable<string> numberMarkColumnNames = scannedDataEntity.GetNumberMarkColumnNames();
            foreach (string scoreMarkColumnName in scoreMarkColumnNames)
            {
                if (dataRow.Table.Columns.Contains(scoreMarkColumnName) && !numberMarkColumnNames.Contains(scoreMarkColumnName))
                {
                    int minimumDigit = scannedDataEntity.GetMinDigit(scoreMarkColumnName);
                    int maximumDigit = scannedDataEntity.GetMaxDigit(scoreMarkColumnName);
                    RemoveQuestion(dataRow, minimumDigit, maximumDigit, scannedDataEntity, scoreMarkColumnName, sheetOrderNumber);
                }
            }
        }

        /// <summary>
        /// Same write-back rule as the overload that takes a category row, but here the string
        /// overload finds the category per sheet.
        /// </summary>
        public static void RemoveQuestion(DataRow dataRow, int minimumDigit, int maximumDigit, ScannedDataEntity scannedDataEntity, string numberColumn, long sheetOrderNumber)
        {
            string sourceValue = dataRow[numberColumn].ToString();

            string convertValue = RemoveQuestion(sourceValue, minimumDigit, maximumDigit, scannedDataEntity, numberColumn, sheetOrderNumber);

            if (sourceValue != convertValue)
            {
                dataRow[numberColumn] = convertValue;
            }
        }

        /// <summary>
        /// Finds the group shown under displayColumnName on this sheet and applies the same rules
        /// as the overload with an explicit mark group type; when the sheet has no such group, the
        /// text returns unchanged.
        /// </summary>
        public static string RemoveQuestion(string sourceValue, int minimumDigit, int maximumDigit, ScannedDataEntity scannedDataEntity, string displayColumnName, long sheetOrderNumber)
        {
            string outputValue = sourceValue;

            DataRow row = scannedDataEntity.GetGroupOnSheet((int)sheetOrderNumber, displayColumnName);
            if (row != null)
            {
                int groupID = Convert.ToInt32(row["groupID"]);
                // First() throws if the group has no mark category, so every group returned by
                // GetGroupOnSheet must own at least one category.
                DataRow markCategoryRow = scannedDataEntity.GetMarkCategory(groupID).First();
                MarkGroupType markGroupType = (MarkGroupType)Convert.ToInt64(markCategoryRow["markGroupType"]);
                switch (markGroupType & MarkGroupType.page)
                {
                    case MarkGroupType.none:
                        outputValue = outputValue.Trim(new char[] { '?' });

                        int length = outputValue.Length;
                        if (minimumDigit <= length && ((length <= maximumDigit) || maximumDigit <= 0))
                        {
                            return outputValue;
                        }
                        else
                        {
                            return sourceValue;
                        }
                    case MarkGroupType.alignedRight:
                        outputValue = outputValue.TrimEnd(new char[] { '?' });
                        return outputValue;
                    case MarkGroupType.alignedLeft:
                        outputValue = outputValue.TrimStart(new char[] { '?' });
                        return outputValue;
                    default:
                        return sourceValue;
                }
            }
            else
            {
                return sourceValue;
            }

        }

        /// <summary>
        /// Rebuilds the key of every row, scanned or inserted, from the given key column names.
        /// </summary>
        public static void SetKeyValue(ref DataTable displayScannedDataTable, ScannedDataEntity scannedDataEntity, IEnumerable<string> keyColumnDisplayNames)
        {

            for (int j = 0; j < displayScannedDataTable.Rows.Count; j++)
            {
                DataRow row = displayScannedDataTable.Rows[j];
                SetKeyValue(ref row, scannedDataEntity, keyColumnDisplayNames);
            }
        }

        /// <summary>
        /// Starts from "-" and appends each key column's text followed by KEY_DELIMITER, in the
        /// order given; DBNull contributes an empty string. Key values 3 and 12 give "-3-12-", and
        /// an empty key list gives "-".
        /// </summary>
        public static void SetKeyValue(ref DataRow targetRow, ScannedDataEntity scannedDataEntity, IEnumerable<string> keyColumnDisplayNames)
        {
            string key = "-";
            foreach (string keyColumnDisplayName in keyColumnDisplayNames)
            {
                // Every name must be a column of the row's table, or the indexer throws
                // ArgumentException.
                key += targetRow[keyColumnDisplayName].ToString();
                key += KEY_DELIMITER;
            }
            if (key.Length > 0) key.Substring(0, key.Length - KEY_DELIMITER.Length);

            // The table must have a string key column; every builder in this class adds one.
            targetRow.SetField<string>("key", key);
        }


        /// <summary>
        /// Hides every digital-scoring column whose correct type includes the text-box bit, walking
        /// the sheet info's sheets, their pages, and each page's mark categories.
        /// </summary>
        public static void SetColumnVisibleBySheetInfo(ref DataTable displayScannedDataTable, SheetInfoEntity sheetInfoEntity)
        {
            //各問ごとのフィールドのColumumを取得
            DataRow[] sheetRows = sheetInfoEntity.GetSheets();
            foreach (DataRow sheetRow in sheetRows)
            {
                // IDs are parsed from their text with int.Parse, which throws FormatException on a
                // non-numeric ID.
                DataRow[] questionRows = sheetInfoEntity.GetSheetPages(int.Parse(sheetRow["ID"].ToString()));
                foreach (var questionRow in questionRows)
                {
                    DataRow[] categoryRows = sheetInfoEntity.GetMarkCategories(int.Parse(questionRow["ID"].ToString()));
                    foreach (DataRow m in categoryRows)
                    {
                        MarkGroupType markGroupType = (MarkGroupType)int.Parse(m["markGroupType"].ToString());
                        // Both tests are bit checks: a category passes when all digitalScoring
                        // bits are set in its markGroupType and all textBox bits in its
                        // correctType.
                        if ((markGroupType & MarkGroupType.digitalScoring) == MarkGroupType.digitalScoring)
                        {
                            //解答欄に適用した上で判別
                            CorrectType correctType = (CorrectType)int.Parse(m["correctType"].ToString());
                            if ((correctType & CorrectType.textBox) == CorrectType.textBox)
                            {
                                // The column named by displayName must exist in the table, because
                                // the column indexer returns null for an unknown name.
                                string columnName = m["displayName"].ToString();

                                // Overwrites an existing Visible entry instead of adding one,
                                // since ExtendedProperties.Add would throw for a key already
                                // present.
                                if (displayScannedDataTable.Columns[columnName].ExtendedProperties.ContainsKey("Visible"))
                                {
                                    displayScannedDataTable.Columns[columnName].ExtendedProperties["Visible"] = false.ToString();
                                }
                                else
                                {
                                    displayScannedDataTable.Columns[columnName].ExtendedProperties.Add("Visible", false.ToString());
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
