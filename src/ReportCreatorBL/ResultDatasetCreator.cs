/*
 * Builds one DataSet of result tables for each data unit that has an entry in the directory path
 * dictionary. For each unit it resolves the namelist and the sheet type, then builds a display
 * table of scanned values and drops the columns not in use. From that table it creates mark-value,
 * errata, question-score, test-score, first-answer and per-category score tables, in that order.
 * The order matters because the test-score table reads the question-score table, and the
 * first-answer and category tables read the mark-value table. All tables go into the one returned
 * DataSet, named by a prefix plus the data unit ID. The per-unit display table and category
 * DataSets are disposed in a finally block once that unit is done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

using static Core.BaseDAO;

using CommonConfirmerBL;

using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;


namespace ReportCreatorBL
{
    /// <summary>
    /// 出力用データセットを作成するクラス
    /// </summary>
    public class ResultDatasetCreator
    {
        //テーブル名の接辞辞
        private const string testScoreTableNamePart = "testScore_";
        private const string scoreTableNamePart = "score_";
        private const string categoryScoreTableNamePart = "categoryScore_";
        private const string errataTableNamePart = "errata_";
        /// <summary>
        /// Name of the bool column that marks whether a score row was found for an examinee;
        /// TestScoreDtCreator reads and writes it through GetColumnName_ExistsExamineeData.
        /// </summary>
        private const string columnName_existsExamineeData = "existsExamineeData";
        private const string markValueTableNamePart = "markValue_";
        /// <summary>
        /// Unlike the other prefixes this one has no trailing underscore, so for ID 12 the name is
        /// "firstAnsTable12".
        /// </summary>
        private const string firstAnsDtNamePart = "firstAnsTable";

        /// <summary>
        /// 出力用データセットを作成
        /// </summary>
        /// <param name="scannedDataEntityList">スキャンデータ</param>
        /// <param name="examineeDt">受験者パースDataTable</param>
        /// <param name="namelistsKeyPropertyNameList">受験者情報のキーのプロパティ名リスト</param>
        /// <param name="questionSettingEntityList">設問設定情報エンティティリスト</param>
        /// <param name="directoryPathDictionary">データユニットIDごとのディレクトリパスの辞書</param>
        /// <param name="sheetInfoEntity">シート情報エンティティ</param>
        /// <param name="dataunitEntity">親データユニットの名簿情報</param>
        /// <param name="downloadDataEntity_GGLCLSRM">ダウンロードデータのエンティティ</param>
        /// <returns>結果データセット</returns>
        public DataSet CreateResultDataset(List<ScannedDataEntityUseDataUnit> scannedDataEntityList, DataTable examineeDt, List<string> namelistsKeyPropertyNameList, List<QuestionSettingEntity> questionSettingEntityList, Dictionary<long, string> directoryPathDictionary, SheetInfoEntity sheetInfoEntity, DataunitEntity dataunitEntity, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            // The one DataSet that gathers every unit's tables. DataTableCollection.Add rejects a
            // duplicate table name, so two entries with the same parentDataUnitID make the second
            // unit's first Add throw.
            var resultDataset = new DataSet();

            foreach (var scannedDataEntity in scannedDataEntityList)
            {
                //対象データセンターユニットID
                long targetDataunitId = scannedDataEntity.parentDataUnitID;
                //出力用スキャンデータの参照するディレクトリのデータユニットID
                long scannedDirectPathDataunitId = scannedDataEntity.parentDataUnitID;
                //名簿データとして使用するデータセンターユニットID
                long namelistResolvedDataunitId = DataunitEntity.GetNamelistParentIDForCorrectData(scannedDataEntity.parentDataUnitID, dataunitEntity, dataunitEntity.ConnectionString, DBType.SQLite);

                //ディレクトリパスがない場合
                if (!directoryPathDictionary.ContainsKey(scannedDirectPathDataunitId))
                {
                    //コメント:ディレクトリパスがない場合処理スキップ。
                    continue;
                }

                // Declared outside the try so the finally block can dispose whatever was created
                // before a later step throws.
                DataTable displayScannedDataTable = null;
                List<DataSet> categoryNameList = null;
                try
                {
                    // The namelist is opened with the resolved namelist data unit ID, while
                    // question settings and the directory path use parentDataUnitID directly.
                    var namelistForDisplayScannedData = new Namelist(scannedDataEntity.GetConnectionString(), namelistResolvedDataunitId, DBType.SQLite);
                    var sheetPage = scannedDataEntity.GetSheetPage();
                    // The first sheet page sets the starting sheet type, so GetSheetPage must
                    // return at least one row.
                    var sheetType = sheetPage[0]["sheetType"].ToString();
                    //T_DATAUNITテーブルに記録されたシート種類が「SN-0431」かきはじめ.xlsx・もじとかずのかきとり.xlsxの場合はシート種類を「SN-0431L」にする
                    if (sheetPage.Length > 1)
                    {
                        // With several pages, each page's sheetType is looked up in
                        // sheetInfoEntity and a match overwrites sheetType with that sheet's
                        // "type". The last matching page wins: if pages A and B both match, B's
                        // type is used.
                        foreach (var sheetPageRow in sheetPage)
                        {
                            var washoutSheet = sheetInfoEntity.GetSheet(sheetPageRow["sheetType"].ToString());
                            if (washoutSheet != null)
                            {
                                sheetType = washoutSheet["type"].ToString();
                            }
                        }
                    }
                    // This runs after the page lookup, so a type mapped to "SN-0431" above is also
                    // turned into "SN-0431L".
                    if (sheetType == "SN-0431") sheetType = "SN-0431L";
                    var questionSettingForDisplayScannedData = new QuestionSetting(scannedDataEntity.GetConnectionString(), scannedDataEntity.parentDataUnitID, sheetInfoEntity, sheetType, DBType.SQLite);

                    scannedDataEntity.SetIsKey(namelistsKeyPropertyNameList);  //受験者情報の取得のために必要
                    IList<string> unuseColumnNameIList;
                    IList<string> useColumnNameIList;
                    // The directory lookup cannot miss here, because scannedDirectPathDataunitId
                    // equals parentDataUnitID and the ContainsKey check above skipped units
                    // without a path. The out lists return the unused and used column names for
                    // the removal step that follows.
                    displayScannedDataTable = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable(scannedDataEntity, directoryPathDictionary[scannedDataEntity.parentDataUnitID], namelistForDisplayScannedData, questionSettingForDisplayScannedData, out unuseColumnNameIList, out useColumnNameIList, sheetInfoEntity, false, downloadDataEntity_GGLCLSRM, false);

                    displayScannedDataTable.CaseSensitive = true; //コメント:不要になった各列削除前に設定
                    // Both the column list and the table are passed by ref, so the call may
                    // replace either one; later steps must use the variables after this call.
                    CorrectingManagerForScoring.RemoveNotUseColumn(ref unuseColumnNameIList, ref displayScannedDataTable, namelistForDisplayScannedData, questionSettingForDisplayScannedData, sheetInfoEntity);

                    // Question settings are matched by targetDataunitId, and the question names
                    // and categories drive every score table built below.
                    var questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(targetDataunitId, questionSettingEntityList);
                    var questionNameList = questionSettingEntity.GetQuestionNamelist();
                    // Despite its name this holds one DataSet per category. It is kept in the
                    // outer variable so the finally block can dispose each one.
                    categoryNameList = (new QuestionSettingDsListGetter()).GetQuestionSettingDsList(questionSettingEntity.DisplayQuestionSettingDt, questionSettingEntity.GetQuestionCategoryNameList());
                    var questionCategoryNameList = questionSettingEntity.GetQuestionCategoryNameList();
                    //--------- テーブル作成 ---------
                    //マークデータ
                    var markValueDt = new MarkValueDtCreator().CreateMarkValueDt(examineeDt, displayScannedDataTable, namelistsKeyPropertyNameList);
                    // Example: data unit 12 gives "markValue_12".
                    markValueDt.TableName = CreateMarkValueTableName(targetDataunitId);
                    resultDataset.Tables.Add(markValueDt);
                    //エラータ
                    var errataDt = new ErrataDtCreator().CreateDt(examineeDt, displayScannedDataTable, namelistsKeyPropertyNameList, questionNameList, categoryNameList, questionSettingEntity);
                    errataDt.TableName = CreateErrataTableName(targetDataunitId);
                    resultDataset.Tables.Add(errataDt);
                    //設問得点
                    var questionScoreDt = new QuestionScoreDtCreator().CreateDt(examineeDt, displayScannedDataTable, namelistsKeyPropertyNameList, questionNameList, categoryNameList, questionSettingEntity);
                    // Builds the same "score_" + ID name that CreateScoreTableName returns.
                    questionScoreDt.TableName = scoreTableNamePart + targetDataunitId.ToString();
                    resultDataset.Tables.Add(questionScoreDt);
                    //テスト得点
                    var testScoreDt = new TestScoreDtCreator().CreateDt(examineeDt, namelistsKeyPropertyNameList, questionScoreDt);
                    // Totals are computed from questionScoreDt, so this must run after the
                    // question-score table is built.
                    testScoreDt.TableName = CreateTestScoreTableName(targetDataunitId);
                    resultDataset.Tables.Add(testScoreDt);

                    //boolean型修正変更
                    var firstAnsDt = new firstAnsDtCreator().CreateDt(examineeDt, markValueDt);
                    // Built from markValueDt, so it depends on the mark-value table above.
                    firstAnsDt.TableName = CreateMfirstAnsDtName(targetDataunitId);
                    resultDataset.Tables.Add(firstAnsDt);

                    // One table per category, each built from questionScoreDt and markValueDt. Two
                    // categories with the same name would give the same table name and make the
                    // second Add throw.
                    foreach (var categoryName in questionCategoryNameList)
                    {
                        //カテゴリ得点
                        var categoryScoreDt = new CategoryScoreDtCreator().CreateDt(examineeDt, namelistsKeyPropertyNameList, questionScoreDt, categoryName, questionSettingEntity, markValueDt);
                        categoryScoreDt.TableName = CreateCategoryScoreTableName(targetDataunitId, categoryName);
                        resultDataset.Tables.Add(categoryScoreDt);
                    }
                }
                finally
                {
                    // Only intermediates are disposed here; the tables added to resultDataset stay
                    // alive and belong to the caller through the returned DataSet.
                    if (displayScannedDataTable != null) displayScannedDataTable.Dispose();
                    if (categoryNameList != null)
                    {
                        foreach (var categoryDs in categoryNameList)
                        {
                            if (categoryDs != null) categoryDs.Dispose();
                        }
                    }
                }
            }

            // Returns an empty DataSet when the list is empty or every unit was skipped for
            // lacking a directory path.
            return resultDataset;
        }

        /// <summary>
        /// Variant that reads its units from the database: it walks the child data units of
        /// DataUnitID through one ReportEntity and gets each unit's display table from scanned data
        /// or from a stored copy. Table creation and naming then follow the same sequence as the
        /// overload above.
        /// </summary>
        public DataSet CreateResultDataset(DataTable examineeDt, List<string> namelistsKeyPropertyNameList, List<QuestionSettingEntity> questionSettingEntityList, Dictionary<long, string> directoryPathDictionary, SheetInfoEntity sheetInfoEntity, long DataUnitID, string connectionString)
        {
            var resultDataset = new DataSet();

            // A single ReportEntity serves every query in the loop and is disposed in the outer
            // finally, even when a unit throws.
            ReportEntity report = new ReportEntity(connectionString, DBType.SQLite);
            try
            {
                List<long> DAitemIDList = report.getChildrenDataUnitIdList(DataUnitID);

                foreach (long DAitemID in DAitemIDList)
                {
                    // The code reads row 0 of this table for DATAUNITID and DATAUNITTYPE, both as
                    // long, so each child ID must return at least one row.
                    DataTable DAItem = report.getParentDataUnit(DAitemID);

                    //対象データセンターユニットID
                    long targetDataunitId = DAitemID;
                    //出力用スキャンデータの参照するディレクトリのデータユニットID
                    long scannedDirectPathDataunitId = DAitemID;
                    //名簿データとして使用するデータセンターユニットID
                    long namelistResolvedDataunitId = Convert.ToInt64(DataunitEntity.GetNamelistParentIDForCorrectData(DAitemID, DAItem.Rows[0].Field<long>("DATAUNITID"), report, (DataunitType)DAItem.Rows[0].Field<long>("DATAUNITTYPE")));

                    //ディレクトリパスがない場合
                    if (!directoryPathDictionary.ContainsKey(scannedDirectPathDataunitId))
                    {
                        //コメント:ディレクトリパスがない場合処理スキップ。
                        continue;
                    }

                    // Declared outside the try so the finally block can dispose them if any step
                    // below throws.
                    DataTable displayScannedDataTable = null;
                    List<DataSet> categoryNameList = null;
                    try
                    {
                        Namelist namelistForDisplayScannedData = new Namelist(connectionString, namelistResolvedDataunitId, DBType.SQLite);
                        //T_DATAUNITテーブルに記録されたシート種類が「SN-0431」かきはじめ.xlsx・もじとかずのかきとり.xlsxの場合はシート種類を「SN-0431L」にする
                        var sheetType = report.getSheetType(DAitemID);
                        // Here the sheet type comes straight from the report database, with the
                        // same "SN-0431" to "SN-0431L" mapping as the first overload.
                        if (sheetType == "SN-0431") sheetType = "SN-0431L";
                        QuestionSetting questionSettingForDisplayScannedData = new QuestionSetting(connectionString, DAitemID, sheetInfoEntity, sheetType, DBType.SQLite);

                        IList<string> unuseColumnNameIList;
                        IList<string> useColumnNameIList;

                        //Testのためのストップウォッチ
                        Stopwatch stw = new Stopwatch();
                        // Times only the acquisition of the display table, up to the
                        // Console.WriteLine below.
                        stw.Start();
                        // There are three paths. "SN-0431L" is always rebuilt from scanned data
                        // and never stored. Any other type with no stored display table is built
                        // and then saved. Otherwise the stored table is read back.
                        if (sheetType == "SN-0431L")
                        {
                            Definition.ScannedDataEntity scannedDataEntity = new Definition.ScannedDataEntityUseDataUnit(connectionString, DAitemID, DBType.SQLite, true, false, false);

                            scannedDataEntity.SetIsKey(namelistsKeyPropertyNameList);  //受験者情報の取得のために必要
                            // The directory path is looked up with the parentDataUnitID of the
                            // entity just created for DAitemID, not with DAitemID itself.
                            displayScannedDataTable = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable(scannedDataEntity, directoryPathDictionary[(scannedDataEntity as ScannedDataEntityUseDataUnit).parentDataUnitID], namelistForDisplayScannedData, questionSettingForDisplayScannedData, out unuseColumnNameIList, out useColumnNameIList, sheetInfoEntity, false, null, false);
                        }
                        else if (report.selectDisplayTable(DAitemID) == null)
                        {
                            Definition.ScannedDataEntity scannedDataEntity = new Definition.ScannedDataEntityUseDataUnit(connectionString, DAitemID, DBType.SQLite, true, false, false);
                            scannedDataEntity.SetIsKey(namelistsKeyPropertyNameList);  //受験者情報の取得のために必要
                            displayScannedDataTable = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable(scannedDataEntity, directoryPathDictionary[(scannedDataEntity as ScannedDataEntityUseDataUnit).parentDataUnitID], namelistForDisplayScannedData, questionSettingForDisplayScannedData, out unuseColumnNameIList, out useColumnNameIList, sheetInfoEntity, false, null, false);
                            // Saving the built table means the next call for this unit (if not
                            // "SN-0431L") takes the stored-table branch instead of rebuilding.
                            report.InsertReportValue(scannedDataEntity, DAitemID, displayScannedDataTable);
                        }
                        else
                        {
                            // The names from GetColumnDisplayNames with true come first, then
                            // those with false. Each list is de-duplicated on its own, so a name
                            // found in both appears twice in the combined list.
                            List<string> columnNames = new List<string>();
                            List<string> normalColumns = new List<string>();
                            useColumnNameIList = report.GetColumnDisplayNames(DAitemID, true, sheetType);
                            normalColumns = report.GetColumnDisplayNames(DAitemID, false, sheetType);
                            columnNames.AddRange(useColumnNameIList.Distinct());
                            columnNames.AddRange(normalColumns.Distinct());

                            // The combined list becomes unuseColumnNameIList, which
                            // RemoveNotUseColumn receives below just as on the build paths.
                            unuseColumnNameIList = columnNames;
                            // The stored table is read with the resolved namelist data unit ID,
                            // matching the namelist opened above.
                            displayScannedDataTable = report.getDisplayTable_addCellValue(DAitemID, namelistResolvedDataunitId, sheetType);

                            //Boolean型だった場合に、0-1を〇-◇に直す
                            var ReadTypeDT = report.getMarkCategory_ReadType(DAitemID, (int)ReadType.markArea);

                            // Only runs when the report returns mark-area category rows. Each
                            // listed displayName column is converted cell by cell for every row,
                            // so the stored table must contain every such column.
                            if ((ReadTypeDT != null) && (ReadTypeDT.Rows.Count > 0))
                            {
                                // One converter for ReadType.markArea is created and reused for
                                // all columns and rows.
                                CellValueConverter converter = CellValueConverterFactory.NewCellValueConverter(ReadType.markArea);
                                foreach (DataRow ReadTypeRaw in ReadTypeDT.Rows)
                                {
                                    var columnName = ReadTypeRaw.Field<string>("displayName");
                                    foreach (DataRow rawDT in displayScannedDataTable.Rows)
                                    {
                                        var vlue = rawDT[columnName].ToString();
                                        vlue = converter.CellValueConvert(vlue);
                                        rawDT[columnName] = vlue;
                                    }
                                }
                            }
                            
                        }
                        stw.Stop();
                        // Writes the elapsed milliseconds to the console for every unit.
                        Console.WriteLine("displayScannedDataTable_query : " + stw.ElapsedMilliseconds.ToString());

                        // Runs for all three branches, so stored and freshly built tables go
                        // through the same column removal.
                        CorrectingManagerForScoring.RemoveNotUseColumn(ref unuseColumnNameIList, ref displayScannedDataTable, namelistForDisplayScannedData, questionSettingForDisplayScannedData, sheetInfoEntity);

                        // The settings lookup uses DAitemID, which is also targetDataunitId, so it
                        // matches the table names built below.
                        QuestionSettingEntity questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(DAitemID, questionSettingEntityList);
                        List<string> questionNameList = questionSettingEntity.GetQuestionNamelist();
                        categoryNameList = (new QuestionSettingDsListGetter()).GetQuestionSettingDsList(questionSettingEntity.DisplayQuestionSettingDt, questionSettingEntity.GetQuestionCategoryNameList());

                        List<string> questionCategoryNameList = questionSettingEntity.GetQuestionCategoryNameList();
                        //--------- テーブル作成 ---------
                        //マークデータ
                        DataTable markValueDt = new MarkValueDtCreator().CreateMarkValueDt(examineeDt, displayScannedDataTable, namelistsKeyPropertyNameList);
                        markValueDt.TableName = CreateMarkValueTableName(targetDataunitId);
                        resultDataset.Tables.Add(markValueDt);
                        //エラータ
                        DataTable errataDt = new ErrataDtCreator().CreateDt(examineeDt, displayScannedDataTable, namelistsKeyPropertyNameList, questionNameList, categoryNameList, questionSettingEntity);
                        errataDt.TableName = CreateErrataTableName(targetDataunitId);
                        resultDataset.Tables.Add(errataDt);
                        //設問得点
                        DataTable questionScoreDt = new QuestionScoreDtCreator().CreateDt(examineeDt, displayScannedDataTable, namelistsKeyPropertyNameList, questionNameList, categoryNameList, questionSettingEntity);
                        // Builds the same "score_" + ID name that CreateScoreTableName returns.
                        questionScoreDt.TableName = scoreTableNamePart + targetDataunitId.ToString();
                        resultDataset.Tables.Add(questionScoreDt);

                        //テスト得点
                        DataTable testScoreDt = new TestScoreDtCreator().CreateDt(examineeDt, namelistsKeyPropertyNameList, questionScoreDt);
                        testScoreDt.TableName = CreateTestScoreTableName(targetDataunitId);
                        resultDataset.Tables.Add(testScoreDt);

                        //boolean型修正変更
                        var firstAnsDt = new firstAnsDtCreator().CreateDt(examineeDt, markValueDt);
                        firstAnsDt.TableName = CreateMfirstAnsDtName(targetDataunitId);
                        resultDataset.Tables.Add(firstAnsDt);

                        // Adds one table per category, named with both the data unit ID and the
                        // category name.
                        foreach (var categoryName in questionCategoryNameList)
                        {
                            //カテゴリ得点
                            DataTable categoryScoreDt = new CategoryScoreDtCreator().CreateDt(examineeDt, namelistsKeyPropertyNameList, questionScoreDt, categoryName, questionSettingEntity, markValueDt);
                            categoryScoreDt.TableName = CreateCategoryScoreTableName(targetDataunitId, categoryName);
                            resultDataset.Tables.Add(categoryScoreDt);
                        }
                    }
                    finally
                    {
                        if (displayScannedDataTable != null) displayScannedDataTable.Dispose();
                        if (categoryNameList != null)
                        {
                            foreach (var categoryDs in categoryNameList)
                            {
                                if (categoryDs != null) categoryDs.Dispose();
                            }
                        }
                    }
                }

            }
            finally
            {
                // Runs even when a unit throws, so the report connection is released on failure
                // too.
                report.Dispose();
            }

            // Contains tables only for child units that had a directory path.
            return resultDataset;
        }

        /// <summary>
        /// 出力用データセットを作成
        /// </summary>
        /// <param name="scannedDataEntityList">スキャンデータ</param>
        /// <param name="examineeDt">受験者パースDataTable</param>
        /// <param name="namelistsKeyPropertyNameList">受験者情報のキーのプロパティ名リスト</param>
        /// <param name="questionSettingEntityList">設問設定情報エンティティリスト</param>
        /// <param name="directoryPathDictionary">データユニットIDごとのディレクトリパスの辞書</param>
        /// <param name="sheetInfoEntity">シート情報エンティティ</param>
        /// <param name="dataFolderUserEntity">ユーザー用フォルダ割当情報</param>
        /// <returns>結果データセット</returns>
        public DataSet CreateResultDataset(List<ScannedDataEntityUseDataUnit> scannedDataEntityList, DataTable examineeDt, List<string> namelistsKeyPropertyNameList, List<QuestionSettingEntity> questionSettingEntityList, Dictionary<long, string> directoryPathDictionary, SheetInfoEntity sheetInfoEntity, DataFolderUserEntity dataFolderUserEntity)
        {
            // This variant passes dataFolderUserEntity to both display-table creation and column
            // removal. Unlike the first overload, it opens the namelist with parentDataUnitID
            // unresolved and takes the sheet type from the first page only.
            var resultDataset = new DataSet();

            foreach (var scannedDataEntity in scannedDataEntityList)
            {
                //対象データセンターユニットID
                long targetDataunitId = scannedDataEntity.parentDataUnitID;
                //出力用スキャンデータの参照するディレクトリのデータユニットID
                long scannedDirectPathDataunitId = scannedDataEntity.parentDataUnitID;
                //ディレクトリパスがない場合
                if (!directoryPathDictionary.ContainsKey(scannedDirectPathDataunitId))
                {
                    //コメント:ディレクトリパスがない場合処理スキップ。
                    continue;
                }

                // Declared outside the try so the finally block can dispose them if any step below
                // throws.
                DataTable displayScannedDataTable = null;
                List<DataSet> categoryNameList = null;
                try
                {
                    // No namelist resolution is done here, so the namelist and the question
                    // settings both use parentDataUnitID.
                    var namelistForDisplayScannedData = new Namelist(scannedDataEntity.GetConnectionString(), scannedDataEntity.parentDataUnitID, DBType.SQLite);
                    var sheetPage = scannedDataEntity.GetSheetPage();
                    // Only the first page is used; later pages are never looked up in
                    // sheetInfoEntity.
                    var sheetType = sheetPage[0]["sheetType"].ToString();
                    //T_DATAUNITテーブルに記録されたシート種類が「SN-0431」の場合はシート種類を「SN-0431L」にする
                    if (sheetType == "SN-0431") sheetType = "SN-0431L";
                    var questionSettingForDisplayScannedData = new QuestionSetting(scannedDataEntity.GetConnectionString(), scannedDataEntity.parentDataUnitID, sheetInfoEntity, sheetType, DBType.SQLite);

                    scannedDataEntity.SetIsKey(namelistsKeyPropertyNameList);  //受験者情報の取得のために必要
                    IList<string> unuseColumnNameIList;
                    IList<string> useColumnNameIList;
                    // Passed through as a named local rather than a bare literal; display-table
                    // creation receives it as false.
                    var isExaminee = false;
                    displayScannedDataTable = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable(scannedDataEntity, directoryPathDictionary[scannedDataEntity.parentDataUnitID], namelistForDisplayScannedData, questionSettingForDisplayScannedData, dataFolderUserEntity, out unuseColumnNameIList, out useColumnNameIList, sheetInfoEntity, isExaminee, false, false);

                    // This overload of RemoveNotUseColumn also takes dataFolderUserEntity and may
                    // replace the table and list through ref.
                    CorrectingManagerForScoring.RemoveNotUseColumn(ref unuseColumnNameIList, ref displayScannedDataTable, namelistForDisplayScannedData, questionSettingForDisplayScannedData, sheetInfoEntity, dataFolderUserEntity);

                    var questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(targetDataunitId, questionSettingEntityList);
                    var questionNameList = questionSettingEntity.GetQuestionNamelist();
                    categoryNameList = (new QuestionSettingDsListGetter()).GetQuestionSettingDsList(questionSettingEntity.DisplayQuestionSettingDt, questionSettingEntity.GetQuestionCategoryNameList());
                    var questionCategoryNameList = questionSettingEntity.GetQuestionCategoryNameList();
                    //--------- テーブル作成 ---------
                    //マークデータ
                    var markValueDt = new MarkValueDtCreator().CreateMarkValueDt(examineeDt, displayScannedDataTable, namelistsKeyPropertyNameList);
                    markValueDt.TableName = CreateMarkValueTableName(targetDataunitId);
                    resultDataset.Tables.Add(markValueDt);
                    //エラータ
                    var errataDt = new ErrataDtCreator().CreateDt(examineeDt, displayScannedDataTable, namelistsKeyPropertyNameList, questionNameList, categoryNameList, questionSettingEntity);
                    errataDt.TableName = CreateErrataTableName(targetDataunitId);
                    resultDataset.Tables.Add(errataDt);
                    //設問得点
                    var questionScoreDt = new QuestionScoreDtCreator().CreateDt(examineeDt, displayScannedDataTable, namelistsKeyPropertyNameList, questionNameList, categoryNameList, questionSettingEntity);
                    questionScoreDt.TableName = scoreTableNamePart + targetDataunitId.ToString();
                    resultDataset.Tables.Add(questionScoreDt);
                    //テスト得点
                    var testScoreDt = new TestScoreDtCreator().CreateDt(examineeDt, namelistsKeyPropertyNameList, questionScoreDt);
                    testScoreDt.TableName = CreateTestScoreTableName(targetDataunitId);
                    resultDataset.Tables.Add(testScoreDt);

                    //boolean型修正変更
                    var firstAnsDt = new firstAnsDtCreator().CreateDt(examineeDt, markValueDt);
                    firstAnsDt.TableName = CreateMfirstAnsDtName(targetDataunitId);
                    resultDataset.Tables.Add(firstAnsDt);

                    // Adds one table per category; each needs questionScoreDt and markValueDt
                    // built above.
                    foreach (var categoryName in questionCategoryNameList)
                    {
                        //カテゴリ得点
                        var categoryScoreDt = new CategoryScoreDtCreator().CreateDt(examineeDt, namelistsKeyPropertyNameList, questionScoreDt, categoryName, questionSettingEntity, markValueDt);
                        categoryScoreDt.TableName = CreateCategoryScoreTableName(targetDataunitId, categoryName);
                        resultDataset.Tables.Add(categoryScoreDt);
                    }
                }
                finally
                {
                    if (displayScannedDataTable != null) displayScannedDataTable.Dispose();
                    if (categoryNameList != null)
                    {
                        foreach (var categoryDs in categoryNameList)
                        {
                            if (categoryDs != null) categoryDs.Dispose();
                        }
                    }
                }
            }
            // Returns an empty DataSet when nothing was processed.
            return resultDataset;
        }

        #region テーブル名作成メソッド
        /// <summary>
        /// Example: testId 12 gives "testScore_12".
        /// </summary>
        public static string CreateTestScoreTableName(long testId)
        {
            return testScoreTableNamePart + testId.ToString();
        }

        /// <summary>
        /// Gives the same "score_" + ID name that the CreateResultDataset overloads build inline
        /// for question-score tables.
        /// </summary>
        public static string CreateScoreTableName(long testId)
        {
            return scoreTableNamePart + testId.ToString();
        }

        /// <summary>
        /// Example: data unit 12 and category "A" give "categoryScore_12_A".
        /// </summary>
        public static string CreateCategoryScoreTableName(long dataunitId, string categoryName)
        {
            //===================================================================
            // 仕様の詳細
            // カテゴリ名は別出力データを扱う場合、カテゴリ名が被っても問題ない。
            // 一方でデータユニット名は別テスト・データセンターを区別する必要があるので、データユニットを記載する
            // 仕様の確認
            //===================================================================
            return categoryScoreTableNamePart + dataunitId.ToString() + "_" + categoryName;
        }

        public static string CreateErrataTableName(long testID)
        {
            return errataTableNamePart + testID.ToString();
        }
        #endregion

        #region ColumnName作成関数
        /// <summary>
        /// Lets other classes, such as TestScoreDtCreator, use the existence-flag column name
        /// without access to the private constant.
        /// </summary>
        public static string GetColumnName_ExistsExamineeData()
        {
            return columnName_existsExamineeData;
        }
        public static string CreateMarkValueTableName(long testID)
        {
            return markValueTableNamePart + testID.ToString();
        }
        /// <summary>
        /// Example: testID 12 gives "firstAnsTable12", with no separator.
        /// </summary>
        public static string CreateMfirstAnsDtName(long testID)
        {
            return firstAnsDtNamePart + testID.ToString();
        }
        #endregion
    }
}
