/*
 * Builds Excel workbooks of per-examinee right/wrong tables (正誤表) and SP charts from a template
 * with EPPlus, one workbook per test, and can queue the result for upload to Google Drive or
 * Microsoft Teams. createErrataSPReport_Exam walks the child data units of an exam, skips unscored
 * ones, gives each a template copy and its own folder, and calls createErrataSPReport_Test. That
 * method fills sheets per year/class, per examinee property value and for the whole group through
 * setErrata and setSPChart, reorders the sheets, writes the answer-column sheet and saves. The
 * shared ReportItemCreator carries state between calls: setParentDataunitId must be set before its
 * queries run, and the one-row DataTables handed to it are overwritten in place with the current
 * examinee ID. Failures inside a test are logged to a Log folder and reported as false rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Core;
using Definition;
using Definition.QuestionSetting;
using GoogleApiCore;

namespace ReportCreatorBL
{
    /// <summary>
    /// Holds the inputs for one report run; the fields set in the constructor are read by both
    /// report methods, and UploadTaskList keeps growing across every createErrataSPReport_Test call
    /// made on the same instance.
    /// </summary>
    class OutputReportCreator_ErrataSP
    {
        #region プロパティ変数
        /// <summary>
        /// ReportItemCreator プロパティ
        /// </summary>
        public ReportItemCreator reportItemCreator;

        /// <summary>
        /// TestName プロパティ
        /// </summary>
        private string DataunitName;

        /// <summary>
        /// OutPutFileName プロパティ
        /// </summary>
        public string outPutFileName;

        /// <summary>
        /// CustomSheetInfoDirectoryPath プロパティ
        /// </summary>
        public string customSheetInfoDirectoryPath;

        /// <summary>
        /// DataunitEntity プロパティ
        /// </summary>
        private DataunitEntity dataUnitEntity;

        /// <summary>
        /// ExamineeDt プロパティ
        /// </summary>
        private DataTable ExamineeDt;

        /// <summary>
        /// ConnectionString_Master プロパティ
        /// </summary>
        private string connectionString_Master;

        /// <summary>
        /// SheetInfoEntity プロパティ
        /// </summary>
        private SheetInfoEntity sheetInfoEntity;

        /// <summary>
        /// dbType_Master プロパティ
        /// </summary>
        private BaseDAO.DBType dbType_Master;

        /// <summary>
        /// DirectoryPathDictionary プロパティ
        /// </summary>
        private Dictionary<long, string> directoryPathDictionary;

        /// <summary>
        /// ConnectionString_SheetInfo プロパティ
        /// </summary>
        private string connectionString_SheetInfo;

        /// <summary>
        /// dbType_SheetInfo プロパティ
        /// </summary>
        private BaseDAO.DBType dbType_SheetInfo;

        /// <summary>
        /// 正誤表シート名
        /// </summary>
        private const string workSheetName_Errata = "正誤表（全体）";

        /// <summary>
        /// SP表シート名
        /// </summary>
        private const string workSheetName_SP = "SP表（全体）";
        #endregion

        #region テスト成績資料アップロード用
        /// <summary>
        /// googleDrive大フォルダ名とID
        /// </summary>
        public Dictionary<string, string> TestFolderDict;
        
        /// <summary>
        /// アプリ名前
        /// </summary>
        public string AppDispName;
        /// <summary>
        /// アップローダー
        /// </summary>
        public ReportUploader Uploader;
        
        /// <summary>
        /// アップローダー情報
        /// </summary>
        public ReportUploadEntity UploaderEntity;

        /// <summary>
        /// テスト名
        /// </summary>
        public string ExamName = "";
        /// <summary>
        /// Receives the Google Drive upload tasks queued by createErrataSPReport_Test; they are
        /// appended but never awaited inside this class, so the owner of the instance decides when
        /// they are waited on.
        /// </summary>
        public List<Task> UploadTaskList;
        #endregion

        #region public メソッド

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="reportItemCreator"></param>
        /// <param name="DataunitName"></param>
        /// <param name="outPutFileName"></param>
        /// <param name="customSheetInfoDirectoryPath"></param>
        /// <param name="dataUnitEntity"></param>
        /// <param name="ExamineeDt"></param>
        /// <param name="connectionString_Master"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <param name="dbType_Master"></param>
        /// <param name="directoryPathDictionary"></param>
        /// <param name="connectionString_SheetInfo"></param>
        /// <param name="dbType_SheetInfo"></param>
        /// <param name="testFolderDict"></param>
        /// <param name="AppDispName"></param>
        /// <param name="Uploader"></param>
        /// <param name="UploaderEntity"></param>
        public OutputReportCreator_ErrataSP(ReportItemCreator reportItemCreator, string DataunitName, string outPutFileName, string customSheetInfoDirectoryPath, DataunitEntity dataUnitEntity, DataTable ExamineeDt, string connectionString_Master, SheetInfoEntity sheetInfoEntity, BaseDAO.DBType dbType_Master, Dictionary<long, string> directoryPathDictionary, string connectionString_SheetInfo, BaseDAO.DBType dbType_SheetInfo, Dictionary<string, string> testFolderDict, string AppDispName, ReportUploader Uploader, ReportUploadEntity UploaderEntity)
        {
            // Every argument is stored as given with no null checks; reportItemCreator,
            // dataUnitEntity and sheetInfoEntity are dereferenced by the report methods, while
            // TestFolderDict may be null because the Google upload branch tests for it, and
            // Uploader and UploaderEntity are only touched on the upload paths.
            this.reportItemCreator = reportItemCreator;
            this.DataunitName = DataunitName;
            this.outPutFileName = outPutFileName;
            this.customSheetInfoDirectoryPath = customSheetInfoDirectoryPath;
            this.dataUnitEntity = dataUnitEntity;
            this.ExamineeDt = ExamineeDt;
            this.connectionString_Master = connectionString_Master;
            this.sheetInfoEntity = sheetInfoEntity;
            this.dbType_Master = dbType_Master;
            this.directoryPathDictionary = directoryPathDictionary;
            this.connectionString_SheetInfo = connectionString_SheetInfo;
            this.dbType_SheetInfo = dbType_SheetInfo;

            this.TestFolderDict = testFolderDict;
            this.AppDispName = AppDispName;
            this.Uploader = Uploader;
            this.UploaderEntity = UploaderEntity;
            // Starts empty so the AddRange in the Google upload branch never runs against null.
            UploadTaskList = new List<Task>();
        }

        #endregion

        #region カテゴリー別自己採点比較文章作成抜粋

        /// <summary>
        /// テストフォルダを作成(全体成績資料)
        /// </summary>
        /// <param name="tmpFileName">テンプレートファイルパス</param>
        /// <param name="outputFileDir">出力フォルダパス</param>
        /// <param name="dataUnitID_exam"></param>
        /// <param name="choiceXmlPass"></param>
        /// <returns></returns>
        public bool createErrataSPReport_Exam(string tmpFileName, string outputFileDir, long dataUnitID_exam, string choiceXmlPass)
        {
            // b only keeps the result of the last test handled, so anyFailed is needed to remember
            // an earlier failure; when every child is skipped, b stays false and the method
            // returns false.
            bool b = false;
            bool anyFailed = false;
            
            // Each child ID returned here is handled on its own; a failure in one does not stop
            // the loop.
            List<long> idList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(dataUnitID_exam, dataUnitEntity);
            List<string> dirPathList = new List<string>();
            foreach (long dataunitId in idList)
            {
                // 採点済みでない場合
                if (ScannedDataEntityUseDataUnit.GetReadCount(connectionString_Master, dataunitId, BaseDAO.DBType.SQLite) < 1
                    || !(QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, dataunitId, BaseDAO.DBType.SQLite)
                    || dataUnitEntity.GetOptionValue(dataUnitID_exam, "科目").ToString() == "自己採点シート"))
                {
                    // A child is skipped when its read count is below 1, or when it has no
                    // registered question setting and the 科目 option is not 自己採点シート. The 科目 option
                    // is read from dataUnitID_exam, not from the child, so that part gives the
                    // same answer for every child. Both lookups pass BaseDAO.DBType.SQLite
                    // explicitly.
                    continue;
                }

                // Each test gets its own temporary copy because createErrataSPReport_Test deletes
                // the file it is given in its finally block; passing tmpFileName straight through
                // would remove the template after the first test. The overwrite flag is needed
                // because GetTempFileName has already created an empty file at that path.
                string tempfile = Path.GetTempFileName();
                File.Copy(tmpFileName, tempfile, true);

                //テストのフォルダを作成
                reportItemCreator.setParentDataunitId = dataunitId;
                // setParentDataunitId is assigned just above, before GetTestName and before
                // createErrataSPReport_Test; the later creator calls such as
                // GetExamineeIdList_Attending receive no test ID, so the creator has to be pointed
                // at this unit first.
                String testName = reportItemCreator.GetTestName(dataunitId);
                // The test name becomes a folder name, so it is normalized before being combined
                // with outputFileDir.
                testName = Normalization.ToSafetyNameWithoutBackQuart(testName);
                string testDir = Path.Combine(outputFileDir, testName);
                // dirPathList holds the folders already chosen in this run and is handed to the
                // helper so that two tests with the same normalized name are given distinct
                // folders; the chosen path is then recorded for the following iterations.
                testDir = Normalization.editSameFolderName(testDir, testDir, dirPathList, 2);
                //保存先のフォルダが無かったら作成する
                dirPathList.Add(testDir);
                // An existing folder is reused as it is; CreateDirectory also creates any missing
                // parent folders of outputFileDir.
                if (!Directory.Exists(testDir))
                {
                    Directory.CreateDirectory(testDir);
                }

                // uploadTypeEnum.none is passed, so the exam-level run only writes files and never
                // enters either upload branch.
                b = createErrataSPReport_Test(tempfile, testDir, dataunitId, ReportUploadDefs.uploadTypeEnum.none, choiceXmlPass);
                // A test that fails or has no attending examinees is recorded, and the remaining
                // tests are still processed; true only if every processed test succeeded.
                if (!b)
                {
                    anyFailed = true;
                }
            }

            // Example: three tests returning true, false, true leave b true but anyFailed true, so
            // false is returned.
            return b && !anyFailed;
        }

        /// <summary>
        /// 正誤表作成
        /// </summary>
        /// <param name="tmpFileName">テンプレートファイルパス</param>
        /// <param name="outputFileDir">出力フォルダパス</param>
        /// <param name="dataunitId"></param>
        /// <param name="upTypeEnum">アップロード種別</param>
        /// <param name="choiceXmlPass"></param>
        /// <returns></returns>
        public bool createErrataSPReport_Test(string tmpFileName, string outputFileDir, long dataunitId, ReportUploadDefs.uploadTypeEnum upTypeEnum, string choiceXmlPass)
        {
            // b becomes true only as the last step of the try block, so an early return or any
            // exception leaves the result false.
            bool b = false;
            // The unit's sheet number selects its sheet-info row, whose ID keys the bigQuestion
            // option values; each value is a range string such as 1-5 that getBigQuestionNum
            // parses. These lookups sit before the try, so an exception here reaches the caller
            // directly and skips both the logging and the temp-file deletion.
            string sheetNum = dataUnitEntity.getSheetNum(dataunitId);
            DataRow r_sheet = sheetInfoEntity.GetSheet(sheetNum);
            string[] bigQuestionRange = sheetInfoEntity.GetOptionValueOrderByOptionValueID(Definition.Enums.Attribute.QUESTIONTABLE, (int)r_sheet.Field<long>("ID"), "bigQuestion");
            // A value of "1" makes setErrata and setSPChart print question labels in katakana; any
            // other value prints numbers.
            string questionNameType = dataUnitEntity.GetOptionValue(dataunitId, "questionNameType");

            try
            {
                #region 生徒データ抽出
                // With no attending examinees there is no report; returning here still runs the
                // finally block, so the template copy is deleted.
                List<long> ExamineeIdList = reportItemCreator.GetExamineeIdList_Attending();
                if (ExamineeIdList.Count == 0)
                {
                    return b;
                }

                // One-row parameter table handed to the creator's query methods. Its ExamineeId
                // cell is overwritten per examinee inside setErrata and setSPChart, so this single
                // instance is mutated throughout the method and carries the last examinee's ID
                // from one sheet to the next.
                DataTable dataUnitEntity_dtOneRow = new DataTable();
                dataUnitEntity_dtOneRow.Columns.Add("テスト");
                dataUnitEntity_dtOneRow.Columns.Add("ExamineeId");

                dataUnitEntity_dtOneRow.Columns.Add("テスト属性名称");
                dataUnitEntity_dtOneRow.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());

                DataRow dataUnitEntity_rowOneRow = dataUnitEntity_dtOneRow.NewRow();
                dataUnitEntity_rowOneRow["テスト"] = "テスト1";
                dataUnitEntity_rowOneRow["ExamineeId"] = "GetExamineeId";
                dataUnitEntity_rowOneRow["テスト属性名称"] = "startDate";

                dataUnitEntity_dtOneRow.Rows.Add(dataUnitEntity_rowOneRow);

                #region 属性
                // Second one-row table for property queries; its property-name cell is set to 属性n
                // and its property-value cell to 属性値m by the loops below before each query.
                DataTable dataUnitEntity_dtOneRow2 = new DataTable();
                dataUnitEntity_dtOneRow2.Columns.Add("テスト");
                dataUnitEntity_dtOneRow2.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                dataUnitEntity_dtOneRow2.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());

                dataUnitEntity_rowOneRow = dataUnitEntity_dtOneRow2.NewRow();
                dataUnitEntity_rowOneRow["テスト"] = "テスト1";
                dataUnitEntity_rowOneRow[ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性1";

                dataUnitEntity_dtOneRow2.Rows.Add(dataUnitEntity_rowOneRow);
                #endregion

                // The list is read by position: index 2 feeds the class sheets, and its length
                // decides how many key-property columns setErrata and setSPChart keep.
                var pNameList = reportItemCreator.GetExamineeKeyPropertyNameList(); // テストの属性が氏名別ならばid、氏名別でないならば属性名を返す

                #endregion   

                // 正誤表の作成
                FileInfo fi = new FileInfo(tmpFileName);

                String testName = reportItemCreator.GetTestName(dataunitId);
                testName = Normalization.ToSafetyNameWithoutBackQuart(testName);
                // Square brackets are replaced with parentheses after normalization, e.g. 期末[数学]
                // becomes 期末(数学) in the file name.
                testName = testName.Replace("[", "(");
                testName = testName.Replace("]", ")");

               // The report is written as <outputFileDir>/<testName>_正誤表(SP表).xlsx; this same path
               // is later copied for upload.
               string newTestFilePass = Path.Combine(outputFileDir, testName + "_正誤表(SP表).xlsx");

                // The package is opened on the temporary template copy and written out with SaveAs
                // under the new name.
                using (var xlsPackage = new ExcelPackage(fi))
                {
                    // idList collects every sheet name created in this workbook, seeded with 全体,
                    // so editSameWorkSheetName can keep a class or property sheet from reusing a
                    // taken name; dt_idList and sp_idList keep creation order for the move step.
                    List<string> idList = new List<string> { "全体" }; // シート関連付けを防ぐ
                    List<string> dt_idList = new List<string>(); // 正誤表
                    List<string> sp_idList = new List<string>(); // SP表

                    // A copy, so the year and class columns added next exist only on the
                    // class-filter table and never on the shared dataUnitEntity_dtOneRow.
                    var dataUnitEntity_dtOneRow3 = dataUnitEntity_dtOneRow.Copy();

                    dataUnitEntity_dtOneRow3.Columns.Add(ReportItemCreator.GetColumnName_YearValue());  // 00年
                    dataUnitEntity_dtOneRow3.Columns.Add(ReportItemCreator.GetColumnName_ClassValue());  // 0組

                    // Built once from the whole-group table and reused for every errata sheet,
                    // class and property ones included, so all errata sheets share the same
                    // question columns; SP sheets fetch their own list per group.
                    var questionNumberList = reportItemCreator.GetQuestionNumberListForErrata(dataUnitEntity_dtOneRow); // 大問分け時の過不足解消のため。

                    // Null or an empty table means no year/class breakdown, and all class sheets
                    // are skipped.
                    DataTable yearClassValueCount = reportItemCreator.GetYearClassValueCount();

                    // 00年0組ごとの正誤表
                    if (yearClassValueCount != null && yearClassValueCount.Rows.Count > 0)
                    {
                        // Class sheets list only the third key property, which requires pNameList
                        // to hold at least three entries; with fewer, the index throws, the catch
                        // below logs it and the test returns false.
                        var pName_YearClass_List = new List<string> { pNameList[2] };
                        foreach (DataRow dr in yearClassValueCount.Rows)
                        {
                            // Example: Year 2 and Class 3 give the label 2年3組, producing the sheet
                            // titles 正誤表（2年3組） and SP表（2年3組）.
                            var yearClassValue = dr["Year"].ToString() + "年" + dr["Class"].ToString() + "組";

                            // Row 0 of the class table is rewritten on each pass, so every query
                            // in this iteration is filtered to the current year and class.
                            dataUnitEntity_dtOneRow3.Rows[0][ReportItemCreator.GetColumnName_YearValue()] = dr["Year"].ToString();
                            dataUnitEntity_dtOneRow3.Rows[0][ReportItemCreator.GetColumnName_ClassValue()] = dr["Class"].ToString();

                            var ExamineeIdList_YearClass = reportItemCreator.GetExamineeIdList_Attending_YearClass(dataUnitEntity_dtOneRow3);

                            string currentTestSheetName = "正誤表（" + yearClassValue + "）";
                            currentTestSheetName = Normalization.ToSafetyNameExcelWorkSheet(currentTestSheetName);
                            // The name is made Excel-safe, de-duplicated against idList and
                            // recorded before the sheet exists; setErrata then creates the sheet
                            // under exactly this name, which the move step looks up later.
                            currentTestSheetName = Normalization.editSameWorkSheetName(currentTestSheetName, currentTestSheetName, idList, 2);
                            idList.Add(currentTestSheetName);
                            dt_idList.Add(currentTestSheetName);
                            // The errata sheet uses the class's attending list in query order,
                            // while the SP sheet below uses a separate list ordered by
                            // correct-answer count and its own question list.
                            setErrata(xlsPackage, dataUnitEntity_dtOneRow, ExamineeIdList_YearClass, currentTestSheetName, yearClassValue, pName_YearClass_List, questionNumberList, bigQuestionRange, dataUnitEntity_dtOneRow3, Enum_CorrectType_SP.yearClass, dataunitId, questionNameType);

                            var ExamineeIdList_YearClass_OrderByCorrectQuestionCount = reportItemCreator.GetExamineeIdList_OrderByCorrectQuestionCount_YearClass(dataUnitEntity_dtOneRow3);
                            var questionNumberList_YearClass = reportItemCreator.GetQuestionNumberListForSP_YearClass(dataUnitEntity_dtOneRow3);

                            string currentTestSheetName_SP = "SP表（" + yearClassValue + "）";
                            currentTestSheetName_SP = Normalization.ToSafetyNameExcelWorkSheet(currentTestSheetName_SP);
                            currentTestSheetName_SP = Normalization.editSameWorkSheetName(currentTestSheetName_SP, currentTestSheetName_SP, idList, 2);
                            idList.Add(currentTestSheetName_SP);
                            sp_idList.Add(currentTestSheetName_SP);

                            setSPChart(xlsPackage, dataUnitEntity_dtOneRow, ExamineeIdList_YearClass_OrderByCorrectQuestionCount, currentTestSheetName_SP, yearClassValue, pNameList, questionNumberList_YearClass, dataUnitEntity_dtOneRow3, Enum_CorrectType_SP.yearClass, bigQuestionRange, dataunitId, questionNameType);
                        }
                    }

                    // 属性ごとの正誤表
                    DataSet propertyChoiceSetting_Ds = new DataSet();
                    // choiceXmlPass must name a readable DataSet XML file; a missing or malformed
                    // file throws inside the try and ends this test with false.
                    propertyChoiceSetting_Ds.ReadXml(choiceXmlPass);

                    // Only the property numbers selected in the XML are processed; each number n
                    // is turned into the name 属性n for the queries.
                    var propertyNumList = OutputReportCreator.GetPropertyNumList(propertyChoiceSetting_Ds);
                    foreach (int n in propertyNumList)
                    {
                        dataUnitEntity_dtOneRow2.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + n.ToString(); // 属性１

                        // The count decides which values are visited: count 3 produces sheets for
                        // 属性値1, 属性値2 and 属性値3, and count 0 produces none for this property.
                        var propertyValue_count = reportItemCreator.GetPropertyValueCount(dataUnitEntity_dtOneRow2);

                        // A fresh copy per property carrying ExamineeId plus the property name and
                        // value columns; setErrata and setSPChart receive it as dt_errata for the
                        // property-filtered rank and count queries.
                        var ExamineeDt2 = dataUnitEntity_dtOneRow.Copy();
                        ExamineeDt2.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                        ExamineeDt2.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + n.ToString();

                        for (int i = 0; i < propertyValue_count; i++)
                        {
                            // Both tables receive the same 属性値 label so the filter table and the
                            // rank/count table agree on the current value.
                            dataUnitEntity_dtOneRow2.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (i + 1).ToString();
                            ExamineeDt2.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (i + 1).ToString();

                            var ExamineeIdList_Property = reportItemCreator.GetExamineeIdList_Attending_Property(dataUnitEntity_dtOneRow2);

                            // Name and value are fetched with the same filter table, e.g. name 部活
                            // and value 野球 give the sheet title 正誤表（部活（野球）） and the sheet heading
                            // 部活（野球）.
                            string namelistPropertyName = reportItemCreator.GetNamelistPropertyName(dataUnitEntity_dtOneRow2);
                            string propertyValue   = reportItemCreator.GetPropertyValue(dataUnitEntity_dtOneRow2);

                            string testSheetName = "正誤表（" + namelistPropertyName + "（" + propertyValue + "））";

                            string pName_Property = namelistPropertyName + "（" + propertyValue + "）";

                            testSheetName = Normalization.ToSafetyNameExcelWorkSheet(testSheetName);
                            testSheetName = Normalization.editSameWorkSheetName(testSheetName, testSheetName, idList, 2);
                            idList.Add(testSheetName);
                            dt_idList.Add(testSheetName);
                            // Unlike the class sheets, property sheets show every key property
                            // from pNameList.
                            setErrata(xlsPackage, dataUnitEntity_dtOneRow, ExamineeIdList_Property, testSheetName, pName_Property, pNameList, questionNumberList, bigQuestionRange, ExamineeDt2, Enum_CorrectType_SP.property, dataunitId, questionNameType);

                            var ExamineeIdList_Property_OrderByCorrectQuestionCount = reportItemCreator.GetExamineeIdList_OrderByCorrectQuestionCount_Property(dataUnitEntity_dtOneRow2);
                            var questionNumberList_Property = reportItemCreator.GetQuestionNumberListForSP_Property(dataUnitEntity_dtOneRow2);

                            string testSheetName_SP = "SP表（" + namelistPropertyName + "（" + propertyValue + "））";
                            testSheetName_SP = Normalization.ToSafetyNameExcelWorkSheet(testSheetName_SP);
                            testSheetName_SP = Normalization.editSameWorkSheetName(testSheetName_SP, testSheetName_SP, idList, 2);
                            idList.Add(testSheetName_SP);
                            setSPChart(xlsPackage, dataUnitEntity_dtOneRow, ExamineeIdList_Property_OrderByCorrectQuestionCount, testSheetName_SP, pName_Property, pNameList, questionNumberList_Property, ExamineeDt2, Enum_CorrectType_SP.property, bigQuestionRange, dataunitId, questionNameType);
                            // The SP name is recorded after setSPChart here; only the order within
                            // sp_idList matters for the move step.
                            sp_idList.Add(testSheetName_SP);
                        }
                    }

                    // （テスト）全体
                    #region 全体に関することを記入していく。
                    setErrata(xlsPackage, dataUnitEntity_dtOneRow, ExamineeIdList, workSheetName_Errata, "全体", pNameList, questionNumberList, bigQuestionRange, dataUnitEntity_dtOneRow, Enum_CorrectType_SP.all, dataunitId, questionNameType);
                    #endregion

                    #region SP表
                    // The whole-group errata sheet (just above) and SP sheet are filled last on
                    // purpose: every class and property sheet was created by copying the template
                    // sheets 正誤表（全体） and SP表（全体）, and filling those first would copy whole-group
                    // data into every group sheet.
                    var questionNumberList_SP = reportItemCreator.GetQuestionNumberListForSP(dataUnitEntity_dtOneRow);
                    var ExamineeIdList_OrderByCorrectQuestionCount = reportItemCreator.GetExamineeIdList_OrderByCorrectQuestionCount(dataUnitEntity_dtOneRow);
                    setSPChart(xlsPackage, dataUnitEntity_dtOneRow, ExamineeIdList_OrderByCorrectQuestionCount, workSheetName_SP, "全体", pNameList, questionNumberList_SP, dataUnitEntity_dtOneRow, Enum_CorrectType_SP.all, bigQuestionRange, dataunitId, questionNameType);
                    #endregion

                    #region シートの移動
                    // Each errata copy is moved behind the previous one, starting right after
                    // 正誤表（全体）; e.g. two class sheets end up as 正誤表（全体）, then the first class, then
                    // the second, regardless of where Add placed them among the SP copies.
                    for (int i = 0; i < dt_idList.Count(); i++)
                    {
                        if (i == 0)
                        {
                            xlsPackage.Workbook.Worksheets.MoveAfter(dt_idList[i], workSheetName_Errata);
                        }
                        else
                        {
                            xlsPackage.Workbook.Worksheets.MoveAfter(dt_idList[i], dt_idList[i - 1]);
                        }
                    }

                    // The same ordering is applied to the SP copies, anchored after SP表（全体）.
                    for (int i = 0; i < sp_idList.Count(); i++)
                    {
                        if (i == 0)
                        {
                            xlsPackage.Workbook.Worksheets.MoveAfter(sp_idList[i], workSheetName_SP);
                        }
                        else
                        {
                            xlsPackage.Workbook.Worksheets.MoveAfter(sp_idList[i], sp_idList[i - 1]);
                        }
                    }
                    #endregion

                    // The template must contain a sheet named 解答欄番号; it receives the whole-group
                    // question list.
                    setQuestionNameTable(xlsPackage, "解答欄番号", questionNumberList, dataunitId);

                    // Selecting the sheet at collection index 1 makes it the active tab when the
                    // saved file is opened.
                    xlsPackage.Workbook.Worksheets[1].Select();
                    FileInfo file_newinfo = new FileInfo(newTestFilePass);
                    xlsPackage.SaveAs(file_newinfo);
                }

                #region 書き込み出来た正誤表のアップロード

                // 全体成績資料
                if (upTypeEnum == ReportUploadDefs.uploadTypeEnum.googleClassroom && TestFolderDict != null)
                {
                    // The saved report is copied into an upload subfolder and the copy is what
                    // gets uploaded; the overwrite flag replaces a copy left by an earlier run.
                    string tempfolder = Path.Combine(outputFileDir, "upload");
                    if (!Directory.Exists(tempfolder))
                    {
                        Directory.CreateDirectory(tempfolder);
                    }
                    // TestFolderDict must contain the key 全体成績資料 or the indexer throws and the
                    // test reports false. The destination folder name is the start date formatted
                    // yyyy年M月d日 (month and day without leading zeros), a space, and the test name
                    // as returned, not the normalized file name.
                    var exID = TestFolderDict["全体成績資料"];
                    var teID = Uploader.GetDriveFolderID(DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年M月d日") + " " + reportItemCreator.GetTestName(dataunitId), exID);
                    //添付書類のアップロード
                    string from = Path.Combine(tempfolder, Path.GetFileName(newTestFilePass));
                    File.Copy(newTestFilePass, from, true);
                    // The tasks are only appended to UploadTaskList; the method returns true
                    // without waiting for them.
                    UploadTaskList.AddRange(Uploader.GetUploadFileTaskList(from, teID, "0", "", ""));
                }
                else if (upTypeEnum == ReportUploadDefs.uploadTypeEnum.microsoftTeams)
                {
                    string tempfolder = Path.Combine(outputFileDir, "upload");
                    if (!Directory.Exists(tempfolder))
                    {
                        Directory.CreateDirectory(tempfolder);
                    }
                    string from = Path.Combine(tempfolder, Path.GetFileName(newTestFilePass));
                    File.Copy(newTestFilePass, from, true);

                    // One upload per teacher submission row, addressed by that row's driveId and
                    // itemId columns and using the upload copy's file name.
                    var submissionList = UploaderEntity.getSubmissionDataRow_teacher();
                    foreach (DataRow dr in submissionList)
                    {
                        Uploader.GetUploadFileTaskList_Teams(from, dr.Field<string>("driveId"), dr.Field<string>("itemId"), Path.GetFileName(from), "", "", ""); // 出力ﾌｫﾙﾀﾞごとにアップロード
                    }
                }
                #endregion アップロード

                b = true;
            }
            catch (Exception e)
            {
                // Exceptions are logged instead of rethrown: the log goes to a Log folder under
                // the configured RootSaveDirectoryPath, or under the Desktop when that setting is
                // null or names a missing directory, and b stays false.
                var exportPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (exportPath == null || !Directory.Exists(exportPath))
                {
                    exportPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                exportPath = Path.Combine(exportPath, "Log");
                OutputException.OutputExceptionFile(e, exportPath, true);
            }
            finally
            {
                // Runs on every exit from the try, the early return included, so the file passed
                // as tmpFileName is removed whenever the try was entered; callers must pass a
                // disposable copy, never the template itself.
                if (File.Exists(tmpFileName))
                {
                    File.Delete(tmpFileName);
                }
            }
            return b;
        }
        /// <summary>
        /// 大問の数字をセルに記入する
        /// </summary>
        /// <param name="workSheet"></param>
        /// <param name="qNum"></param>
        /// <param name="bigQuestionRange"></param>
        /// <param name="rIdx"></param>
        /// <param name="cIdx"></param>
        private void setBigQuestionCell(ExcelWorksheet workSheet, int qNum, string[] bigQuestionRange, int rIdx, int cIdx)
        {
            // Writes the 1-based position of the first range containing qNum into cell (rIdx,
            // cIdx) with the メイリオ font and hair borders on all four sides; nothing is written when
            // the array is null or empty or no range matches.
            if (bigQuestionRange != null && bigQuestionRange.Length > 0)
            {
                // 設問番号が大問の範囲（Min-Max）に入っているか判定
                for (int i = 0; i < bigQuestionRange.Length; i++)
                {
                    // 設問範囲（設問の開始番号と終了番号）
                    var questionRange = bigQuestionRange[i].Split('-');

                    int qRangeMin = 0;
                    int qRangeMax = 0;

                    if (questionRange.Length == 2 && int.TryParse(questionRange[0], out qRangeMin) && int.TryParse(questionRange[1], out qRangeMax))
                    {
                        if (qRangeMin <= qNum && qNum <= qRangeMax)
                        {
                            // 大問xの記載
                            workSheet.Cells[rIdx, cIdx].Value = i + 1;
                            workSheet.Cells[rIdx, cIdx].Style.Font.Name = "メイリオ";
                            workSheet.Cells[rIdx, cIdx].Style.Border.Top.Style = ExcelBorderStyle.Hair;
                            workSheet.Cells[rIdx, cIdx].Style.Border.Left.Style = ExcelBorderStyle.Hair;
                            workSheet.Cells[rIdx, cIdx].Style.Border.Right.Style = ExcelBorderStyle.Hair;
                            workSheet.Cells[rIdx, cIdx].Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                            // break keeps the first matching range when ranges overlap.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 大問の値を取得する
        /// </summary>
        /// <param name="qNum"></param>
        /// <param name="bigQuestionRange"></param>
        /// <returns></returns>
        private int getBigQuestionNum(int qNum, string[] bigQuestionRange)
        {
            // Same matching rule as setBigQuestionCell but returns the position: ranges ["1-5",
            // "6-10"] with qNum 7 give 2, while qNum 11, a null array or an empty array give -1,
            // which callers treat as no big question.
            if (bigQuestionRange != null && bigQuestionRange.Length > 0)
            {
                // 設問番号が大問の範囲（Min-Max）に入っているか判定
                for (int i = 0; i < bigQuestionRange.Length; i++)
                {
                    // 設問範囲（設問の開始番号と終了番号）
                    var questionRange = bigQuestionRange[i].Split('-');

                    int qRangeMin = 0;
                    int qRangeMax = 0;

                    if (questionRange.Length == 2 && int.TryParse(questionRange[0], out qRangeMin) && int.TryParse(questionRange[1], out qRangeMax))
                    {
                        if (qRangeMin <= qNum && qNum <= qRangeMax)
                        {
                            return i + 1;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// 正誤表の作成
        /// </summary>
        /// <param name="xlsPackage"></param>
        /// <param name="dt"></param>
        /// <param name="ExamineeIdList"></param>
        /// <param name="workSheetName"></param>
        /// <param name="titleStr"></param>
        /// <param name="pNameList"></param>
        /// <param name="questionNumberList"></param>
        /// <param name="bigQuestionRange"></param>
        /// <param name="dt_errata"></param>
        /// <param name="cType"></param>
        /// <param name="dataUnitId"></param>
        /// <param name="questionNameTypeOptionName"></param>
        private void setErrata(ExcelPackage xlsPackage, DataTable dt, List<long> ExamineeIdList, String workSheetName, String titleStr, List<string> pNameList, List<string> questionNumberList, string[] bigQuestionRange, DataTable dt_errata, Enum_CorrectType_SP cType, long dataUnitId, string questionNameTypeOptionName)
        {
            // Layout used throughout: columns 1-3 key properties, 4 name, 5 score, 6 rank, 7
            // onward one per question; row 1 test name, row 3 title and big-question numbers, row
            // 4 question labels, rows 6 to 5 + N examinees and row 6 + N the correct-answer
            // counts, N being the examinee count.
            ExcelWorksheet workSheet = null;

            // Only the whole-group sheet is filled in place; any other name is added as a copy of
            // the template errata sheet, so the template sheet must still be unfilled when group
            // sheets are created.
            if (workSheetName == workSheetName_Errata)
            {
                workSheet = xlsPackage.Workbook.Worksheets[workSheetName];
            }
            else
            {
                ExcelWorksheet sourceSheet = xlsPackage.Workbook.Worksheets[workSheetName_Errata];
                workSheet = xlsPackage.Workbook.Worksheets.Add(workSheetName, sourceSheet);

                for (int idx = 1; idx <= 5; idx++)
                {
                    // Rows 1-5 of each copy are made 4 points taller than the source rows; the
                    // whole-group sheet keeps the template heights.
                    workSheet.Row(idx).Height = sourceSheet.Row(idx).Height + 4;
                }

                sourceSheet = null;
            }

            // 対象年+組の記載
            workSheet.Cells[3, 1].Value = titleStr;

            // テスト名
            var testName = reportItemCreator.GetTestName(dataUnitId);
            workSheet.Cells[1, 4].Value = testName;

            // 大問範囲の記載
            if (bigQuestionRange != null && bigQuestionRange.Length > 0)
            {
                workSheet.Cells[3, 4].Value = "大問番号";
                // Row 3, columns 4 to 7 get hair borders, covering the 大問番号 label cell up to the
                // first question column.
                workSheet.Cells[3, 4, 3, 4 + 3].Style.Border.Left.Style = ExcelBorderStyle.Hair;
                workSheet.Cells[3, 4, 3, 4 + 3].Style.Border.Right.Style = ExcelBorderStyle.Hair;
                workSheet.Cells[3, 4, 3, 4 + 3].Style.Border.Top.Style = ExcelBorderStyle.Hair;
                workSheet.Cells[3, 4, 3, 4 + 3].Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
            }

            // The loop merges consecutive questions of the same big question into one row-3 cell.
            // d_startColumnIndex advances on every iteration, so inside the loop it equals 7 + i,
            // and d_tempStartColumnIndex remembers where the current big question began.
            int d_lastBigQestionNum = -1;
            int d_startColumnIndex = 7;
            int d_tempStartColumnIndex = 7;

            for (int i = 0; i < questionNumberList.Count(); i++)
                {
                var questionNum = questionNumberList[i];

                workSheet.Cells[4 /* 4行は大問の行間で固定 */, 7 + i].Style.Font.Size = 9; // フォントサイズ数値調整
                workSheet.Cells[4 /* 4行は大問の行間で固定 */, 7 + i].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Cells[4 /* 4行は大問の行間で固定 */, 7 + i].Style.ShrinkToFit = true; // 縮小して表示する

                int d_questionNum = 0;
                if (int.TryParse(questionNum, out d_questionNum))
                {
                    var bigQNum = getBigQuestionNum(d_questionNum, bigQuestionRange);
                    if (bigQNum != -1)
                    {
                        if (d_lastBigQestionNum == -1)
                        {
                            d_lastBigQestionNum = bigQNum;
                            d_tempStartColumnIndex = 7 + i;
                        }
                        else if (d_lastBigQestionNum != bigQNum)
                        {
                            // 大問の設定
                            workSheet.Cells[3, d_tempStartColumnIndex].Value = d_lastBigQestionNum;
                            workSheet.Cells[3, d_tempStartColumnIndex].Style.Font.Name = "メイリオ";
                            workSheet.Cells[3, d_tempStartColumnIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            workSheet.Cells[3, d_tempStartColumnIndex].Style.Font.Size = 9; // フォントサイズ数値調整

                            // On a change of big question, the previous group is closed up to
                            // column 7 + i - 1. Example: questions 1-4 with ranges ["1-2", "3-4"]:
                            // at i = 2 the value 1 is written into G3, G3:H3 is merged and the
                            // next group starts at column 9.
                            ExcelRange r = workSheet.Cells[OutputData_ElectionManager.changeNumberToAlphabet(d_tempStartColumnIndex) + 3.ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(d_startColumnIndex - 1) + 3.ToString()];
                            r.Merge = true;
                            r.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                            r.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                            r.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                            r.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;

                            // 次の箇所のため、保管
                            d_lastBigQestionNum = bigQNum;
                            d_tempStartColumnIndex = 7 + i;
                        }

                        // 最後の大問だった場合は、セルの結合を行う
                        if (i == questionNumberList.Count() - 1)
                        {
                            // 大問の設定
                            workSheet.Cells[3, d_tempStartColumnIndex].Value = d_lastBigQestionNum;
                            // For the last question the open group is closed including the current
                            // column; continuing the example, at i = 3 the value 2 goes into I3
                            // and I3:J3 is merged. This happens only when the last question is
                            // numeric and inside a range.
                            workSheet.Cells[3, d_tempStartColumnIndex].Style.Font.Name = "メイリオ";
                            workSheet.Cells[3, d_tempStartColumnIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            workSheet.Cells[3, d_tempStartColumnIndex].Style.Font.Size = 9; // フォントサイズ数値調整

                            ExcelRange r = workSheet.Cells[OutputData_ElectionManager.changeNumberToAlphabet(d_tempStartColumnIndex) + 3.ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(d_startColumnIndex) + 3.ToString()];
                            r.Merge = true;
                            r.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                            r.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                            r.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                            r.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                        }

                        // 設問番号を算用数字に変換
                        int d_resetQuestionNumber = QuestionNameConverter.resetQuestionNumber_Katakana(d_questionNum);
                        // Labels pass through resetQuestionNumber_Katakana first; with
                        // questionNameType "1" the result is shown through
                        // ConvertNumberToKatakana, otherwise as the number itself.
                        if (questionNameTypeOptionName == "1")
                        {
                            workSheet.Cells[4, 7 + i].Value = QuestionNameConverter.ConvertNumberToKatakana(d_resetQuestionNumber.ToString());
                        }
                        else
                        {
                            workSheet.Cells[4, 7 + i].Value = d_resetQuestionNumber;
                        }
                    }
                    else
                    {
                        // Numeric questions outside every range keep their raw label; labels that
                        // are not integers receive the row-4 styling above but no value.
                        workSheet.Cells[4, 7 + i].Value = questionNum;
                    }
                }

                d_startColumnIndex++;
            }

            // Parameter table with only テスト and ExamineeId, used for the whole-group rank; its
            // ExamineeId starts at 0 and is overwritten before each use.
            DataTable totalExamineeDt = new DataTable();
            totalExamineeDt.Columns.Add("テスト");
            totalExamineeDt.Columns.Add("ExamineeId");

            var dr_total = totalExamineeDt.NewRow();
            dr_total[0] = "テスト1";
            dr_total[1] = 0;

            totalExamineeDt.Rows.Add(dr_total);

            // A copy, so that writing each key-property name into it does not disturb dt, which
            // the name, score and errata queries read.
            var ExamineeDt2 = dt.Copy();

            DataTable propertyDt = null;
            int rowIndex = 6;

            #region 生徒ごと処理
            foreach (var idValue in ExamineeIdList)
            {
                // IDs are narrowed from long to int by cast, and the same value is written into
                // every parameter table before any query for this row.
                var examineeId = (int)idValue;

                dt.Rows[0]["ExamineeId"] = examineeId;

                totalExamineeDt.Rows[0]["ExamineeId"] = examineeId;

                ExamineeDt2.Rows[0]["ExamineeId"] = examineeId;

                var columnIndex = 1;

                // Key property values fill columns 1 onward in pNameList order; with three names
                // they end at column 3, which is why columnIndex is then set to 4 rather than
                // continuing.
                foreach (var pName in pNameList)
                {
                    ExamineeDt2.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = pName;

                    workSheet.Cells[rowIndex, columnIndex].Value = reportItemCreator.GetExamineePropertyValue(ExamineeDt2);
                    workSheet.Cells[rowIndex, columnIndex].Style.ShrinkToFit = true; // 縮小して表示する
                    workSheet.Cells[rowIndex, columnIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                    columnIndex++;
                }

                columnIndex = 4;

                workSheet.Cells[rowIndex, columnIndex].Value = reportItemCreator.GetExamineeName(dt);
                workSheet.Cells[rowIndex, columnIndex].Style.ShrinkToFit = true; // 縮小して表示する
                workSheet.Cells[rowIndex, columnIndex].Style.Font.Size = 11; // フォントサイズ数値調整
                workSheet.Column(columnIndex).Width = 17.50;

                columnIndex++;

                workSheet.Cells[rowIndex, columnIndex].Value = reportItemCreator.GetExamineeScore_Test(dt);
                workSheet.Cells[rowIndex, columnIndex].Style.ShrinkToFit = true; // 縮小して表示する
                workSheet.Cells[rowIndex, columnIndex].Style.Font.Size = 11; // フォントサイズ数値調整
                workSheet.Column(columnIndex).Width = 8.75;

                columnIndex++;

                // Whole-group ranks come from the ID-only table; property and class ranks come
                // from a fresh copy of dt_errata carrying the filter plus this examinee. int.Parse
                // requires the creator to return a plain integer string, otherwise setErrata
                // throws.
                switch (cType)
                {
                    case Enum_CorrectType_SP.all:
                        workSheet.Cells[rowIndex, columnIndex].Value = int.Parse(reportItemCreator.GetExamineeRank_Test(totalExamineeDt));
                        break;
                    case Enum_CorrectType_SP.property:
                        propertyDt = dt_errata.Copy();
                        propertyDt.Rows[0]["ExamineeId"] = examineeId;
                        workSheet.Cells[rowIndex, columnIndex].Value = int.Parse(reportItemCreator.GetExamineeRank_Test(propertyDt));
                        break;
                    case Enum_CorrectType_SP.yearClass:
                        propertyDt = dt_errata.Copy();
                        propertyDt.Rows[0]["ExamineeId"] = examineeId;
                        workSheet.Cells[rowIndex, columnIndex].Value = int.Parse(reportItemCreator.GetExamineeRank_Test_YearClass(propertyDt));
                        break;
                }
                
                workSheet.Cells[rowIndex, columnIndex].Style.ShrinkToFit = true; // 縮小して表示する
                workSheet.Cells[rowIndex, columnIndex].Style.Font.Size = 11; // フォントサイズ数値調整
                workSheet.Column(columnIndex).Width = 8.75;

                columnIndex++;

                // Values are written from column 7 in list order and are expected to line up with
                // questionNumberList.
                var errataValueList = reportItemCreator.GetErrataValueListForErrata(dt);
                for (int i = 0; i < errataValueList.Count(); i++)
                {
                    workSheet.Cells[rowIndex, columnIndex + i].Value = errataValueList[i];
                }

                // rowIndex starts at 6, so this rules off every row number divisible by 5: rows
                // 10, 15, 20, i.e. under the 5th, 10th and 15th examinee, from column A to the
                // last question column 6 + Q.
                if (rowIndex > 0 && (rowIndex % 5 == 0))
                {
                    var yokobono2 = workSheet.Cells["A" + rowIndex.ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6 + questionNumberList.Count()) + rowIndex.ToString()];
                    yokobono2.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                }

                rowIndex++;
            }
            #endregion

            #region 番号説明と記載日を記入
            // The date is placed in row 2 above the last question column, e.g. column 26 for 20
            // questions; the start date is parsed with DateTime.Parse and printed with two-digit
            // month and day.
            workSheet.Cells[2, 6 + questionNumberList.Count()].Value = "実施日：" + DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataUnitId, "startDate")).ToString("yyyy年MM月dd日");
            workSheet.Cells[2, 6 + questionNumberList.Count()].Style.ShrinkToFit = false;
            workSheet.Cells[2, 6 + questionNumberList.Count()].Style.Font.Bold = false;
            workSheet.Cells[2, 6 + questionNumberList.Count()].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

            // Covers column 7 to the last question column from row 6 through row 6 + N, so both
            // the examinee rows and the count row below them are restyled.
            var bairitsu = workSheet.Cells[OutputData_ElectionManager.changeNumberToAlphabet(7) + 6.ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6 + questionNumberList.Count()) + (6 + ExamineeIdList.Count()).ToString()];
            bairitsu.Style.Font.Size = 9; // フォントサイズ数値調整
            bairitsu.Style.ShrinkToFit = true;
            bairitsu.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            #endregion

            List<string> seigolist = null;
            // Per-question correct counts come from the query matching the sheet kind, each
            // filtered through dt_errata.
            switch (cType)
            {
                case Enum_CorrectType_SP.all:
                    seigolist = reportItemCreator.GetCorrectAnswerCountListForErrata(dt_errata);
                    break;
                case Enum_CorrectType_SP.property:
                    seigolist = reportItemCreator.GetCorrectAnswerCountListForErrata_Property(dt_errata);
                    break;
                case Enum_CorrectType_SP.yearClass:
                    seigolist = reportItemCreator.GetCorrectAnswerCountListForErrata_YearClass(dt_errata);
                    break;
            }

            #region 下部表の作成
            // The count row 6 + N sits directly under the last examinee row 5 + N; e.g. 30
            // examinees put it in row 36.
            workSheet.Cells[6 + ExamineeIdList.Count(), 5].Value = "正解者数";
            workSheet.Cells[6 + ExamineeIdList.Count(), 5].Style.Font.Size = 11; // フォントサイズ数値調整
            workSheet.Cells[6 + ExamineeIdList.Count(), 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            int gyousu = 7;

            foreach (var seigo in seigolist)
            {
                workSheet.Cells[6 + ExamineeIdList.Count(), gyousu].Value = seigo;
                gyousu++;
            }

            // kakunin1 borders header rows 4-5, kakunin2 the sides of the examinee block (skipped
            // when N is 0 because the range would run from row 6 back to row 5), kakunin3 the
            // count row from column 5, and kakunin4 the underside of the last examinee row.
            var kakunin1 = workSheet.Cells["A" + 4.ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6 + questionNumberList.Count()) + "5"];
            kakunin1.Style.Border.Left.Style = ExcelBorderStyle.Hair;
            kakunin1.Style.Border.Right.Style = ExcelBorderStyle.Hair;
            kakunin1.Style.Border.Top.Style = ExcelBorderStyle.Hair;
            kakunin1.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;

            if (ExamineeIdList.Count > 0)
            {
                var kakunin2 = workSheet.Cells["A" + 6.ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6 + questionNumberList.Count()) + (5 + ExamineeIdList.Count()).ToString()];
                kakunin2.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                kakunin2.Style.Border.Right.Style = ExcelBorderStyle.Hair;
            }

            var kakunin3 = workSheet.Cells[OutputData_ElectionManager.changeNumberToAlphabet(5) + (6 + ExamineeIdList.Count()).ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6 + questionNumberList.Count()) + (6 + ExamineeIdList.Count()).ToString()];
            kakunin3.Style.Border.Left.Style = ExcelBorderStyle.Hair;
            kakunin3.Style.Border.Right.Style = ExcelBorderStyle.Hair;
            kakunin3.Style.Border.Top.Style = ExcelBorderStyle.Hair;
            kakunin3.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;

            var kakunin4 = workSheet.Cells["A" + (5 + ExamineeIdList.Count()).ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6 + questionNumberList.Count()) + (5 + ExamineeIdList.Count()).ToString()];
            kakunin4.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;

            // Columns 5 and 6 of the count row are merged so the 正解者数 label spans the score and
            // rank columns.
            var hanare = workSheet.Cells[OutputData_ElectionManager.changeNumberToAlphabet(5) + (6 + ExamineeIdList.Count()).ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6) + (6 + ExamineeIdList.Count()).ToString()]; // youso5-6
            hanare.Merge = true;
            #endregion

            #region 対象年＋組の対応と一部名列の幅調整
            // Everything above assumes three key columns; with fewer, spare columns are deleted
            // now and EPPlus shifts all later columns left. Two keys drop column 3 and one key
            // drops columns 3 and 2, and the remaining key columns are widened to the same total
            // of 26.25 (2 × 13.125 or 1 × 26.25). Other counts leave the layout as is.
            if (pNameList.Count == 3)
            {
                workSheet.Cells[4, 1].Value = pNameList[0];
                workSheet.Cells[4, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Cells[4, 2].Value = pNameList[1];
                workSheet.Cells[4, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Cells[4, 3].Value = pNameList[2];
                workSheet.Cells[4, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            }
            else if (pNameList.Count == 2)
            {
                workSheet.Cells[4, 1].Value = pNameList[0];
                workSheet.Cells[4, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Column(1).Width = 13.125; // 1.03倍

                workSheet.Cells[4, 2].Value = pNameList[1];
                workSheet.Cells[4, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Column(2).Width = 13.125; // 1.03倍

                workSheet.DeleteColumn(3);
                workSheet.Cells[3, 2].Style.Border.Right.Style = ExcelBorderStyle.Hair;
            }
            else if (pNameList.Count == 1)
            {
                workSheet.Cells[4, 1].Value = pNameList[0];
                workSheet.Cells[4, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Column(1).Width = 26.25; // 1.03倍

                workSheet.DeleteColumn(3);
                workSheet.DeleteColumn(2);
                workSheet.Cells[3, 1].Style.Border.Right.Style = ExcelBorderStyle.Hair;
            }
            else
            {
                // 今のところ想定パターンが無い・・・
            }
            #endregion

            // Each filled sheet opens with A1 selected.
            workSheet.View.SelectedRange = "A1";
        }

        /// <summary>
        /// SP表の作成
        /// </summary>
        /// <param name="xlsPackage"></param>
        /// <param name="dt"></param>
        /// <param name="ExamineeIdList_SP"></param>
        /// <param name="workSheetName"></param>
        /// <param name="titleStr"></param>
        /// <param name="pNameList"></param>
        /// <param name="questionNumberList_SP"></param>
        /// <param name="dt_errata"></param>
        /// <param name="cType_SP"></param>
        /// <param name="bigQuestionRange"></param>
        /// <param name="dataUnitId"></param>
        /// <param name="questionNameTypeOptionName"></param>
        private void setSPChart(ExcelPackage xlsPackage, DataTable dt, List<long> ExamineeIdList_SP, String workSheetName, String titleStr, List<string> pNameList, List<string> questionNumberList_SP, DataTable dt_errata, Enum_CorrectType_SP cType_SP, string[] bigQuestionRange, long dataUnitId, string questionNameTypeOptionName)
        {
            // Same layout as setErrata plus a totals column 7 + Q holding each examinee's
            // correct-answer count, Q being the question count. The marker lines drawn below
            // follow the order of ExamineeIdList_SP, which callers fetch from the creator's
            // correct-count ordering.
            ExcelWorksheet workSheet = null;

            // As in setErrata, only the whole-group SP sheet is filled in place; other names are
            // added as copies of the still-unfilled template SP sheet with rows 1-5 made 4 points
            // taller.
            if (workSheetName == workSheetName_SP)
            {
                workSheet = xlsPackage.Workbook.Worksheets[workSheetName];
            }
            else
            {
                ExcelWorksheet sourceSheet = xlsPackage.Workbook.Worksheets[workSheetName_SP];
                workSheet = xlsPackage.Workbook.Worksheets.Add(workSheetName, sourceSheet);

                for (int idx = 1; idx <= 5; idx++)
                {
                    workSheet.Row(idx).Height = sourceSheet.Row(idx).Height + 4;
                }

                sourceSheet = null;
            }

            // 対象年+組の記載
            workSheet.Cells[3, 1].Value = titleStr;

            // テスト名
            var testName = reportItemCreator.GetTestName(dataUnitId);
            workSheet.Cells[1, 4].Value = testName;

            // 大問範囲の記載
            if (bigQuestionRange != null && bigQuestionRange.Length > 0)
            {
                workSheet.Cells[3, 4].Value = "大問番号";
                workSheet.Cells[3, 4, 3, 4 + 3].Style.Border.Left.Style = ExcelBorderStyle.Hair;
                workSheet.Cells[3, 4, 3, 4 + 3].Style.Border.Right.Style = ExcelBorderStyle.Hair;
                workSheet.Cells[3, 4, 3, 4 + 3].Style.Border.Top.Style = ExcelBorderStyle.Hair;
                workSheet.Cells[3, 4, 3, 4 + 3].Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
            }

            // Row 4 over the question columns 7 to 6 + Q gets an outline; row 5 below is outlined
            // one column further to take in the 正答数 header at 7 + Q.
            var yokoContent = workSheet.Cells[OutputData_ElectionManager.changeNumberToAlphabet(7) + "4" + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6 + (questionNumberList_SP.Count())) + "4"];
            yokoContent.Style.Border.BorderAround(ExcelBorderStyle.Hair);

            // Skipped for an empty list because these ranges would end at row 5, above their start
            // at row 6.
            if (ExamineeIdList_SP.Count > 0)
            {
                var yokobono1 = workSheet.Cells["A" + 6.ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6) + (5 + ExamineeIdList_SP.Count()).ToString()];
                yokobono1.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                yokobono1.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                var lastColumnLetter = OutputData_ElectionManager.changeNumberToAlphabet(7 + (questionNumberList_SP.Count()));
                var yokobono = workSheet.Cells[lastColumnLetter + "6" + ":" + lastColumnLetter + (5 + ExamineeIdList_SP.Count()).ToString()];
                yokobono.Style.Border.BorderAround(ExcelBorderStyle.Hair);
            }

            var miman = workSheet.Cells[OutputData_ElectionManager.changeNumberToAlphabet(7) + "5" + ":" + OutputData_ElectionManager.changeNumberToAlphabet(7 + (questionNumberList_SP.Count())) + "5"];
            miman.Style.Border.BorderAround(ExcelBorderStyle.Hair);

            // Outlines the count row 6 + N from column 6 to the last question column.
            var shikaku = workSheet.Cells[OutputData_ElectionManager.changeNumberToAlphabet(6) + (6 + ExamineeIdList_SP.Count()).ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6 + (questionNumberList_SP.Count())) + (6 + ExamineeIdList_SP.Count()).ToString()];
            shikaku.Style.Border.BorderAround(ExcelBorderStyle.Hair);

            var kakunin1 = workSheet.Cells["A" + (5 + ExamineeIdList_SP.Count()).ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6 + (questionNumberList_SP.Count())) + (5 + ExamineeIdList_SP.Count()).ToString()];
            kakunin1.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;

            var totalExamineeDt = new DataTable();
            totalExamineeDt.Columns.Add("テスト");
            totalExamineeDt.Columns.Add("ExamineeId");

            var dr_total = totalExamineeDt.NewRow();
            dr_total[0] = "テスト1";
            dr_total[1] = 0;

            totalExamineeDt.Rows.Add(dr_total);

            var ExamineeDt2 = dt.Copy();

            // One counter is added per question in the header loop below, so index q matches the
            // q-th errata value of each examinee.
            List<int> correctAnswerCountList = new List<int>();

            #region 試験問題がある列に罫線を引く
            int d_startQnumIndex = 7;
            // Hair grid over rows 4-5 from column 7 through 7 + Q, which includes the totals
            // column.
            workSheet.Cells[4, d_startQnumIndex, 5, d_startQnumIndex + questionNumberList_SP.Count()].Style.Border.Left.Style = ExcelBorderStyle.Hair;
            workSheet.Cells[4, d_startQnumIndex, 5, d_startQnumIndex + questionNumberList_SP.Count()].Style.Border.Right.Style = ExcelBorderStyle.Hair;
            workSheet.Cells[4, d_startQnumIndex, 5, d_startQnumIndex + questionNumberList_SP.Count()].Style.Border.Top.Style = ExcelBorderStyle.Hair;
            workSheet.Cells[4, d_startQnumIndex, 5, d_startQnumIndex + questionNumberList_SP.Count()].Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
            #endregion

            // Unlike setErrata, each numeric question writes its big-question number into its own
            // bordered row-3 cell with no merging; label text follows the same katakana and
            // raw-label rules.
            foreach (var questionNum in questionNumberList_SP)
            {
                workSheet.Cells[4 /* 4行は大問の行間で固定 */, d_startQnumIndex].Style.Font.Size = 9; // フォントサイズ数値調整
                workSheet.Cells[4 /* 4行は大問の行間で固定 */, d_startQnumIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Cells[4 /* 4行は大問の行間で固定 */, d_startQnumIndex].Style.ShrinkToFit = true; // 縮小して表示する
                correctAnswerCountList.Add(0);

                int d_questionNum = 0;
                if (int.TryParse(questionNum, out d_questionNum))
                {
                    var bigQNum = getBigQuestionNum(d_questionNum, bigQuestionRange);
                    if (bigQNum != -1)
                    {
                        // 大問の設定
                        workSheet.Cells[3, d_startQnumIndex].Value = bigQNum;
                        workSheet.Cells[3, d_startQnumIndex].Style.Font.Name = "メイリオ";
                        workSheet.Cells[3, d_startQnumIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Cells[3, d_startQnumIndex].Style.Font.Size = 9; // フォントサイズ数値調整
                        workSheet.Cells[3, d_startQnumIndex].Style.Border.Left.Style = ExcelBorderStyle.Hair;
                        workSheet.Cells[3, d_startQnumIndex].Style.Border.Right.Style = ExcelBorderStyle.Hair;
                        workSheet.Cells[3, d_startQnumIndex].Style.Border.Top.Style = ExcelBorderStyle.Hair;
                        workSheet.Cells[3, d_startQnumIndex].Style.Border.Bottom.Style = ExcelBorderStyle.Hair;

                        // 設問番号を算用数字に変換
                        int d_resetQuestionNumber = QuestionNameConverter.resetQuestionNumber_Katakana(d_questionNum);
                        if (questionNameTypeOptionName == "1")
                        {
                            workSheet.Cells[4, d_startQnumIndex].Value = QuestionNameConverter.ConvertNumberToKatakana(d_resetQuestionNumber.ToString());
                        }
                        else
                        {
                            workSheet.Cells[4, d_startQnumIndex].Value = d_resetQuestionNumber;
                        }
                    }
                    else
                    {
                        workSheet.Cells[4, d_startQnumIndex].Value = questionNum;
                    }
                }

                d_startQnumIndex++;
            }

            DataTable propertyDt = null;
            int rowIndex = 6;

            #region 生徒ごとの集計
            foreach (var idValue in ExamineeIdList_SP)
            {
                var examineeId = (int)idValue;

                dt.Rows[0]["ExamineeId"] = examineeId;
                totalExamineeDt.Rows[0]["ExamineeId"] = examineeId;
                ExamineeDt2.Rows[0]["ExamineeId"] = examineeId;
                // dt_errata is overwritten too because the SP errata queries below read it; for
                // the whole-group sheet it is the same table as dt.
                dt_errata.Rows[0]["ExamineeId"] = examineeId;

                var columnIndex = 1;

                foreach (var pName in pNameList)
                {
                    ExamineeDt2.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = pName;

                    workSheet.Cells[rowIndex, columnIndex].Value = reportItemCreator.GetExamineePropertyValue(ExamineeDt2);
                    workSheet.Cells[rowIndex, columnIndex].Style.ShrinkToFit = true; // 縮小して表示する
                    workSheet.Cells[rowIndex, columnIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                    columnIndex++;
                }

                columnIndex = 4;

                workSheet.Cells[rowIndex, columnIndex].Value = reportItemCreator.GetExamineeName(dt);
                workSheet.Cells[rowIndex, columnIndex].Style.ShrinkToFit = true; // 縮小して表示する
                workSheet.Cells[rowIndex, columnIndex].Style.Font.Size = 11; // フォントサイズ数値調整
                workSheet.Column(columnIndex).Width = 17.50;

                columnIndex++;

                workSheet.Cells[rowIndex, columnIndex].Value = reportItemCreator.GetExamineeScore_Test(dt);
                workSheet.Cells[rowIndex, columnIndex].Style.ShrinkToFit = true; // 縮小して表示する
                workSheet.Cells[rowIndex, columnIndex].Style.Font.Size = 11; // フォントサイズ数値調整
                workSheet.Column(columnIndex).Width = 8.75;

                columnIndex++;

                switch (cType_SP)
                {
                    case Enum_CorrectType_SP.all:
                        workSheet.Cells[rowIndex, columnIndex].Value = int.Parse(reportItemCreator.GetExamineeRank_Test(totalExamineeDt));
                        break;
                    case Enum_CorrectType_SP.property:
                        propertyDt = dt_errata.Copy();
                        propertyDt.Rows[0]["ExamineeId"] = examineeId;
                        workSheet.Cells[rowIndex, columnIndex].Value = int.Parse(reportItemCreator.GetExamineeRank_Test(propertyDt));
                        break;
                    case Enum_CorrectType_SP.yearClass:
                        propertyDt = dt_errata.Copy();
                        propertyDt.Rows[0]["ExamineeId"] = examineeId;
                        workSheet.Cells[rowIndex, columnIndex].Value = int.Parse(reportItemCreator.GetExamineeRank_Test_YearClass(propertyDt));
                        break;
                }

                workSheet.Cells[rowIndex, columnIndex].Style.ShrinkToFit = true; // 縮小して表示する
                workSheet.Cells[rowIndex, columnIndex].Style.Font.Size = 11; // フォントサイズ数値調整
                workSheet.Column(columnIndex).Width = 8.75;

                columnIndex++;

                #region 正誤取得処理
                List<string> errataValueListForSP = null;
                // The examinee's SP row is filtered the same way as the rank: by property, by
                // class, or over the whole group.
                if (cType_SP == Enum_CorrectType_SP.property)
                {
                    errataValueListForSP = reportItemCreator.GetErrataValueListForSP_Property(dt_errata);
                }
                else if (cType_SP == Enum_CorrectType_SP.yearClass)
                {
                    errataValueListForSP = reportItemCreator.GetErrataValueListForSP_YearClass(dt_errata);
                }
                else if (cType_SP == Enum_CorrectType_SP.all)
                {
                    errataValueListForSP = reportItemCreator.GetErrataValueListForSP(dt_errata);
                }

                #region 正誤記入及び縦合計記入
                var totalCorrectAnswerCount = 0;
                // Values are written from column 7; a cell counts as correct only when it equals
                // the string ○ exactly, and each hit raises both the row total and that question's
                // counter. Indexing correctAnswerCountList by q requires the errata list to be no
                // longer than the question list.
                for (int q = 0; q < errataValueListForSP.Count(); q++)
                {
                    workSheet.Cells[rowIndex, columnIndex + q].Value = errataValueListForSP[q];

                    if (errataValueListForSP[q] == "○")
                    {
                        totalCorrectAnswerCount++;
                        correctAnswerCountList[q]++;
                    }
                }

                workSheet.Cells[rowIndex, 7 + questionNumberList_SP.Count()].Value = totalCorrectAnswerCount;
                workSheet.Cells[rowIndex, 7 + questionNumberList_SP.Count()].Style.Font.Size = 11; // フォントサイズ数値調整

                // A thin blue right border at column 6 + total marks where the examinee's count
                // ends: 3 correct puts it on column 9, the third question column, and 0 correct on
                // the rank column 6. With rows in score order these marks form a stepped line down
                // the sheet.
                workSheet.Cells[rowIndex, 6 + totalCorrectAnswerCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                workSheet.Cells[rowIndex, 6 + totalCorrectAnswerCount].Style.Border.Right.Color.SetColor(Color.Blue);
                #endregion

                if (rowIndex > 0 && (rowIndex % 5 == 0))
                {
                    // The fifth-row rule reaches column 7 + Q here, one further than in setErrata,
                    // so it also underlines the totals column.
                    var yokobono2 = workSheet.Cells["A" + rowIndex.ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(7 + questionNumberList_SP.Count()) + rowIndex.ToString()];
                    yokobono2.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                }

                #endregion

                rowIndex++;
            }
            #endregion

            var bairitsu = workSheet.Cells[OutputData_ElectionManager.changeNumberToAlphabet(7) + 6.ToString() + ":" + OutputData_ElectionManager.changeNumberToAlphabet(6 + questionNumberList_SP.Count()) + (6 + ExamineeIdList_SP.Count()).ToString()];
            bairitsu.Style.Font.Size = 9; // フォントサイズ数値調整
            bairitsu.Style.ShrinkToFit = true;
            bairitsu.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            #region 下部表に正答数を記入
            // shofu is the totals column 7 + Q; its row-5 header gets borders and the column is
            // auto-fitted.
            var shofu = 7 + questionNumberList_SP.Count();

            workSheet.Cells[5, shofu].Value = "正答数";
            workSheet.Cells[5, shofu].Style.Font.Size = 11; // フォントサイズ数値調整
            workSheet.Cells[5, shofu].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            workSheet.Cells[5, shofu].Style.Border.Left.Style = ExcelBorderStyle.Hair;
            workSheet.Cells[5, shofu].Style.Border.Top.Style = ExcelBorderStyle.Hair;
            workSheet.Cells[5, shofu].Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
            workSheet.Cells[5, shofu].Style.Border.Right.Style = ExcelBorderStyle.Hair;
            workSheet.Column(shofu).AutoFit();
            #endregion

            #region 番号説明と記載日を記入
            // The date sits above the totals column 7 + Q here, not above the last question column
            // as in setErrata.
            workSheet.Cells[2, 7 + (questionNumberList_SP.Count())].Value = "実施日：" + DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataUnitId, "startDate")).ToString("yyyy年MM月dd日");
            workSheet.Cells[2, 7 + (questionNumberList_SP.Count())].Style.ShrinkToFit = false;
            workSheet.Cells[2, 7 + (questionNumberList_SP.Count())].Style.Font.Bold = false;
            workSheet.Cells[2, 7 + (questionNumberList_SP.Count())].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            #endregion
            #region 実施者数及び表記載
            workSheet.Cells[6 + ExamineeIdList_SP.Count(), 5].Value = "正解者数";
            workSheet.Cells[6 + ExamineeIdList_SP.Count(), 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            // Merges columns 5 and 6 of the count row 6 + N under the 正解者数 label and outlines
            // them.
            var hanare = workSheet.Cells[6 + ExamineeIdList_SP.Count(), 5, 6 + ExamineeIdList_SP.Count(), 5 + 1];
            hanare.Merge = true;
            hanare.Style.Border.BorderAround(ExcelBorderStyle.Hair);

            int gyousu = 7;

            foreach (var correctAnswerCount in correctAnswerCountList)
            {
                workSheet.Cells[6 + ExamineeIdList_SP.Count(), gyousu].Value = correctAnswerCount;
                workSheet.Cells[6 + ExamineeIdList_SP.Count(), gyousu].Style.ShrinkToFit = true; // 縮小して表示する
                workSheet.Cells[6 + ExamineeIdList_SP.Count(), gyousu].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                // A thin red bottom border at row 5 + count marks, for each question, how many
                // examinees answered correctly counted from the top: 4 correct underlines row 9,
                // the 4th examinee row, and 0 correct underlines header row 5.
                workSheet.Cells[5 + correctAnswerCount, gyousu].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                workSheet.Cells[5 + correctAnswerCount, gyousu].Style.Border.Bottom.Color.SetColor(Color.Red);

                gyousu++;
            }
            #endregion


            // Same key-column reduction as in setErrata; it has to stay last because DeleteColumn
            // shifts every column written above, the blue and red markers included.
            if (pNameList.Count == 3)
            {
                workSheet.Cells[4, 1].Value = pNameList[0];
                workSheet.Cells[4, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Cells[4, 2].Value = pNameList[1];
                workSheet.Cells[4, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Cells[4, 3].Value = pNameList[2];
                workSheet.Cells[4, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            }
            else if (pNameList.Count == 2)
            {
                workSheet.Cells[4, 1].Value = pNameList[0];
                workSheet.Cells[4, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Column(1).Width = 13.125; // 1.03倍

                workSheet.Cells[4, 2].Value = pNameList[1];
                workSheet.Cells[4, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Column(2).Width = 13.125; // 1.03倍

                workSheet.DeleteColumn(3);
                workSheet.Cells[3, 2].Style.Border.Right.Style = ExcelBorderStyle.Hair;
            }
            else if (pNameList.Count == 1)
            {
                workSheet.Cells[4, 1].Value = pNameList[0];
                workSheet.Cells[4, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                workSheet.Column(1).Width = 26.25; // 1.03倍

                workSheet.DeleteColumn(3);
                workSheet.DeleteColumn(2);
                workSheet.Cells[3, 1].Style.Border.Right.Style = ExcelBorderStyle.Hair;
            }
            else
            {
                // 今のところ想定パターンが無い・・・
            }

            workSheet.View.SelectedRange = "A1";
        }

        /// <summary>
        /// 試験問題番号記入
        /// </summary>
        /// <param name="xlsPackage"></param>
        /// <param name="workSheetName"></param>
        /// <param name="questionNumberList"></param>
        /// <param name="testID"></param>
        private void setQuestionNameTable(ExcelPackage xlsPackage, String workSheetName, List<string> questionNumberList, long testID)
        {
            // The named sheet must exist in the template. Question settings for testID are fetched
            // through the creator's result-data factory and turned into one DataSet per question
            // setting, each giving one row of this sheet.
            ExcelWorksheet workSheet = xlsPackage.Workbook.Worksheets[workSheetName];

            QuestionSettingEntity questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID, reportItemCreator.GetResultDataFactory_All().GetQuestionSettingEntityList(testID));
            List<DataSet> outputQuestionSettingDsList = (new QuestionSettingDsListGetter()).GetQuestionSettingDsList_WithoutABCScoring(questionSettingEntity.DisplayQuestionSettingDt, questionSettingEntity.GetQuestionCategoryNameList());
            // A running index into questionNumberList: each setting advances it by the row count
            // of its question-name table, so a setting spanning three answer columns consumes
            // three numbers. Name-table counts 1, 3, 1 read indexes 0, 1 and 4, so the list needs
            // more entries than the sum of all counts before the last setting.
            int qNumForNameDt = 0;

            for (int i = 0; i < outputQuestionSettingDsList.Count; i++)
            {
                string qNum = questionNumberList[qNumForNameDt];
                DataSet outputQuestionSettingDs = outputQuestionSettingDsList[i];
                string correctAnswerText = getCorrectAnswer(outputQuestionSettingDs);
                QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(outputQuestionSettingDs);

                // Row 2 + i holds the answer-column number, the display name built from the
                // question-name table, and the scoring type combined with the correct-answer text.
                workSheet.Cells[2 + i, 1].Value = qNum;
                workSheet.Cells[2 + i, 2].Value = QuestionDisplayNumberCreator.GetDisplayName(QuestionSettingDsListGetter.GetQuestionNameDt(outputQuestionSettingDs));
                workSheet.Cells[2 + i, 3].Value = ScoringTypeName.GetScoringTypeNameForReportItem2(scoringType, correctAnswerText);

                qNumForNameDt += QuestionSettingDsListGetter.GetQuestionNameDt(outputQuestionSettingDs).Rows.Count;
            }
        }

        /// <summary>
        /// 問題ごとの正答を取得する
        /// </summary>
        /// <param name="questionDs"></param>
        /// <returns></returns>
        private string getCorrectAnswer(DataSet questionDs)
        {
            // Every case except the fixed-text ones reads row 0 or every row of the correct-answer
            // table, so an empty table throws out of the report.
            QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(questionDs);
            DataTable correctAnswerDt = QuestionSettingDsListGetter.GetCorrectAnswerDt(questionDs);

            switch (scoringType)
            {
                // 択一
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    // Single-choice and Skip both show the first row's correctAnswer0 cell as is.
                    return correctAnswerDt.Rows[0]["correctAnswer0"].ToString();

                // 全員正解 選択肢なし
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                    return "全員正解";

                // 解答者全員
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                    return "解答者全員正解";

                // 空欄
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                    return "空欄正解";

                // 数値記入
                case QuestionSettingEntity.ScoringTypeEnum.numMark:
                    // Numeric entry concatenates every column of row 0 with no separator, e.g.
                    // cells 1, 2 and 5 give 125.
                    string suujiCorrectAnswer = "";
                    for (int i = 0; i < correctAnswerDt.Columns.Count; i++)
                    {
                        suujiCorrectAnswer += correctAnswerDt.Rows[0][i].ToString();
                    }

                    return suujiCorrectAnswer;

                // 多肢
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                    // Each row's correctAnswer0 has the comma and pipe delimiters removed and the
                    // rows are concatenated with no separator.
                    string tashiCorrectAnswer = "";
                    for (int i = 0; i < correctAnswerDt.Rows.Count; i++)
                    {
                        tashiCorrectAnswer += correctAnswerDt.Rows[i]["correctAnswer0"].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                    }

                    return tashiCorrectAnswer;

                // 複数択一
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:

                    // Same as the previous case, except a row that is empty after stripping is
                    // replaced by ReportItemCreator.AllCorrectAnswerString().
                    string fukusuuTakuitsuCorrectAnswer = "";
                    for (int i = 0; i < correctAnswerDt.Rows.Count; i++)
                    {
                        string tempAnswer = correctAnswerDt.Rows[i]["correctAnswer0"].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                        if (tempAnswer == "") { tempAnswer = ReportItemCreator.AllCorrectAnswerString(); }

                        fukusuuTakuitsuCorrectAnswer += tempAnswer;
                    }

                    return fukusuuTakuitsuCorrectAnswer;

                // 複数列
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:

                    // Each column of row 0 is stripped of both delimiters, and the results are
                    // joined with the comma delimiter placed only between entries.
                    string multiColumnCorrectAnswer = "";
                    for (int i = 0; i < correctAnswerDt.Columns.Count; i++)
                    {
                        if (multiColumnCorrectAnswer.Length > 0)
                        {
                            multiColumnCorrectAnswer += QuestionSettingEntity.GetDelimiter_Comma();
                        }

                        multiColumnCorrectAnswer += correctAnswerDt.Rows[0][i].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                    }

                    return multiColumnCorrectAnswer;

                // マーク数
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:

                    // Walks column by column and, within a column, row by row, joining every cell
                    // with the comma delimiter; with two rows and two columns the order is (row 0,
                    // col 0), (row 1, col 0), (row 0, col 1), (row 1, col 1).
                    string markSuuCorrectAnswer = "";
                    for (int i = 0; i < correctAnswerDt.Columns.Count; i++)
                    {
                        for (int j = 0; j < correctAnswerDt.Rows.Count; j++)
                        {
                            if (markSuuCorrectAnswer.Length > 0)
                            {
                                markSuuCorrectAnswer += QuestionSettingEntity.GetDelimiter_Comma();
                            }

                            markSuuCorrectAnswer += correctAnswerDt.Rows[j][i].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                        }
                    }

                    return markSuuCorrectAnswer;

                // その他または配点のみ
                case QuestionSettingEntity.ScoringTypeEnum.markScore:

                    // Score-only questions show the first cell, or - when that cell is empty.
                    string correctAnswer = correctAnswerDt.Rows[0][0].ToString();
                    if (correctAnswer == "") { correctAnswer = "-"; }

                    return correctAnswer;

                // 無採点
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:

                    return "-";
            }

            // A scoring type not listed above throws ArgumentOutOfRangeException, which aborts
            // setQuestionNameTable and, through the catch in createErrataSPReport_Test, ends that
            // test with false before the workbook is saved.
            throw new ArgumentOutOfRangeException();
        }

        #endregion

        #region 正誤・配点・SPの列挙型

        /// <summary>
        /// 正誤・配点・SPの列挙型
        /// </summary>
        public enum Enum_CorrectType_SP
        {
            /// <summary>
            /// Chooses the queries in setErrata and setSPChart: all uses the unfiltered rank,
            /// errata and count queries, property the property-filtered ones, and yearClass the
            /// class-filtered ones.
            /// </summary>
            all = 1,
            property = 2,
            yearClass = 3
        }

        #endregion

        #endregion

    }
}
