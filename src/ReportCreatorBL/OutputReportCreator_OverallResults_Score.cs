/*
 * Builds an Excel workbook of overall results for one data unit from a template. It writes one
 * sheet for the whole roster, one per distinct year/class combination and one per examinee
 * property value, then saves the workbook under a name chosen by the output type.
 * createOverallResults_Common drives the run: it reads the roster, cuts it into subsets and hands
 * each subset to setSheet, which computes scores per test and per exam type, summary statistics
 * and, for rank or deviation output, the transformed values before drawing the grid. The 全体 sheet
 * must be built first, because setSheet stores its statistics in shukeiDtAll and every later sheet
 * prints them as a second summary block. getKajyu turns weight text into a multiplier, the two
 * getPropertynamelistdt overloads filter the roster, repStr cleans sheet names and setRange writes
 * the header table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Linq;
using Definition;
using QuestionSetting = Definition.QuestionSetting;
using Core;
using System.Text.RegularExpressions;

namespace ReportCreatorBL
{
    /// <summary>
    /// Holds the settings passed to the constructor plus two pieces of state shared across sheets,
    /// shukeiDtAll and fName_testName; each call of createOverallResults_Common sets both again
    /// before using them.
    /// </summary>
    class OutputReportCreator_OverallResults_Score
    {
        /// <summary>
        /// Selects which value setSheet writes into the result cells, which title goes in A1 and
        /// which file name suffix is used.
        /// </summary>
        public enum Enum_OutputType
        {
            Score = 1, Rank = 2, Deviation = 3, Score_Self = 4, Rank_Self = 5, Deviation_Self = 6
        }
        //
        public enum Enum_SheetType
        {
            /// <summary>
            /// Tells setSheet which roster subset a sheet holds: all rows, one year/class
            /// combination or one property value. It picks the summary label, whether the
            /// whole-population block is added and how the key columns are laid out.
            /// </summary>
            all = 1, YearClass = 2, Property = 3
        }
        //
        public ReportItemCreator reportItemCreator;
        //
        private Int64 DataUnitId;
        private string DataunitName;
        public string ExamName = "";
        //
        public string outPutFileName;
        //
        public string customSheetInfoDirectoryPath;
        //
        private DataunitEntity dataUnitEntity;
        private DataTable ExamineeDt;
        private string connectionString_Master;
        private SheetInfoEntity sheetInfoEntity;
        private BaseDAO.DBType dbType_Master;
        private Dictionary<Int64, string> directoryPathDictionary;
        private string connectionString_SheetInfo;
        private BaseDAO.DBType dbType_SheetInfo;
        private ResultDataFactory_All resultDataFactory_All;

        /// <summary>
        /// Summary table of the 全体 sheet (rows: mean, maximum, minimum, standard deviation, count).
        /// setSheet sets it when sheetType is all, and every later year/class or property sheet
        /// reads it, so it stays null until the 全体 sheet has been built.
        /// </summary>
        private DataTable shukeiDtAll;

        /// <summary>
        /// Test name for the data unit; it is set before any sheet is built so setSheet prints it
        /// unaltered in G1, and it is cleaned only afterwards for use in the output file name.
        /// </summary>
        private string fName_testName;

        /// <summary>
        /// Only stores the collaborators and connection settings; nothing is loaded or checked
        /// here, so the first use of each happens inside createOverallResults_Common or setSheet.
        /// </summary>
        public OutputReportCreator_OverallResults_Score(ReportItemCreator reportItemCreator,
            Int64 DataUnitId, string DataunitName, string outPutFileName, string customSheetInfoDirectoryPath,
            DataunitEntity dataUnitEntity, DataTable ExamineeDt, string connectionString_Master, SheetInfoEntity sheetInfoEntity,
            BaseDAO.DBType dbType_Master, Dictionary<Int64, string> directoryPathDictionary,
            string connectionString_SheetInfo, BaseDAO.DBType dbType_SheetInfo, ResultDataFactory_All resultDataFactory_All)
        {
            this.reportItemCreator = reportItemCreator;

            this.DataUnitId = DataUnitId;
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
            this.resultDataFactory_All = resultDataFactory_All;
            //
            this.fName_testName = "";
        }
        /// <summary>
        /// Opens the template at tmpFileName, fills it and saves it as a new file in outputFileDir,
        /// returning true only after the save completes. An empty roster returns false without
        /// writing a file. Any exception is logged and becomes false. The template file is deleted
        /// in every case, so the caller hands that file over.
        /// </summary>
        public bool createOverallResults_Common(string tmpFileName, string outputFileDir, Int64 dataunitId, Enum_OutputType OutputType, string choiceXmlPass)
        {
            bool successFlag = false;

            try
            {
                //ダミーのテスト
                DataTable pstDt_dum = new DataTable();
                // pstDt_dum and DataDt_dum are one-row request tables: reportItemCreator methods
                // read the test, property name and property value from them, and the loops below
                // rewrite their cells to ask about each attribute and value in turn.
                pstDt_dum.Columns.Add("テスト");
                pstDt_dum.Columns.Add("ExamineeId");
                pstDt_dum.Columns.Add("テスト属性名称");
                pstDt_dum.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                DataRow dummyRow = pstDt_dum.NewRow();
                dummyRow["テスト"] = "テスト1";
                dummyRow["ExamineeId"] = "GetExamineeId";
                dummyRow["テスト属性名称"] = "startDate";
                pstDt_dum.Rows.Add(dummyRow);
                //
                DataTable DataDt_dum = new DataTable();
                DataDt_dum.Columns.Add("テスト");
                DataDt_dum.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                DataDt_dum.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                dummyRow = DataDt_dum.NewRow();
                dummyRow["テスト"] = "テスト1";
                DataDt_dum.Rows.Add(dummyRow);
                //
                var examKyokaList = reportItemCreator.GetExamineeKeyPropertyNameList();

                //excelファイルの操作
                FileInfo tmpInfo = new FileInfo(tmpFileName);

                // The package keeps the template open until this using block ends, which happens
                // before the finally block deletes the template file.
                using (var xlsPackage = new ExcelPackage(tmpInfo))
                {
                    DataTable dtx = resultDataFactory_All.GetNamelistEntity(this.DataUnitId).DisplayNamelistDt;
                    // With no roster rows nothing is written; the return leaves the using block
                    // and still passes through finally, so the template is removed.
                    if (dtx.Rows.Count == 0) { return successFlag; }
                    // setSheet adds a column per test to the table it is given. Working on a copy
                    // keeps dtx free of those columns, so later subsets cut from dtx do not
                    // already contain them and the Columns.Add calls in setSheet do not clash.
                    DataTable Dt = dtx.Copy();
                    //
                    Enum_SheetType sheetType = Enum_SheetType.all;
                    // Read before the first setSheet call, because setSheet prints this field in
                    // the title row of each sheet.
                    fName_testName = reportItemCreator.GetTestName(dataunitId);
                    // The 全体 sheet goes first: this call stores shukeiDtAll, which the year/class
                    // and property sheets below print as their whole-population block.
                    setSheet(xlsPackage, pstDt_dum, "全体", "全体", Dt, OutputType, sheetType);
                    List<String> yeraClassList = new List<string>();
                    DataSet xml = new DataSet();
                    xml.ReadXml(choiceXmlPass);
                    // The choice XML supplies the attribute numbers that get their own sheets, in
                    // the order GetPropertyNumList returns them.
                    List<int> AttributeNumList = OutputReportCreator.GetPropertyNumList(xml);
                    List<String> propertyNameList = new List<string>();
                    List<String> propertyValueList = new List<string>();
                    //
                    DataTable yeardt_X = new DataTable();
                    // Year/class sheets need a 番号 column. The distinct combinations come from
                    // whichever of 年 and クラス exist, e.g. rows (1,A), (1,A), (2,B) give two
                    // combinations. If 番号 is missing, or neither 年 nor クラス exists, yeardt_X stays
                    // an empty table and no year/class sheet is made.
                    if (dtx.Columns.Contains("年") && dtx.Columns.Contains("クラス") && dtx.Columns.Contains("番号"))
                    {
                        yeardt_X = dtx.AsDataView().ToTable(true, "年", "クラス");
                    }
                    else if (dtx.Columns.Contains("年") && dtx.Columns.Contains("番号"))
                    {
                        yeardt_X = dtx.AsDataView().ToTable(true, "年");
                    }
                    else if (dtx.Columns.Contains("クラス") && dtx.Columns.Contains("番号"))
                    {
                        yeardt_X = dtx.AsDataView().ToTable(true, "クラス");
                    }
                    foreach (DataRow row in yeardt_X.Rows)
                    {
                        // The label is the year text plus 年 followed by the class text plus 組,
                        // e.g. 1 and A give 1年A組; getPropertynamelistdt rebuilds the same string
                        // for every roster row to pick the matching rows.
                        string PropertyValue = "";
                        if (dtx.Columns.Contains("年"))
                        {
                            PropertyValue += row["年"].ToString() + "年";
                        }
                        if (dtx.Columns.Contains("クラス"))
                        {
                            PropertyValue += row["クラス"].ToString() + "組";
                        }
                        // The sheet name is the label with characters Excel rejects replaced.
                        // Filtering still uses the unaltered label, because that is what
                        // getPropertynamelistdt compares against.
                        string PropertyValue2 = repStr(PropertyValue);
                        // Combinations that clean to the same name, or to an empty string, produce
                        // at most one sheet.
                        if (!yeraClassList.Contains(PropertyValue2) && PropertyValue2 != "")
                        {
                            yeraClassList.Add(PropertyValue2);
                            Dt = getPropertynamelistdt(PropertyValue, dtx);
                            sheetType = Enum_SheetType.YearClass;
                            setSheet(xlsPackage, pstDt_dum, PropertyValue2, PropertyValue2, Dt, OutputType, sheetType);
                        }
                    }
                    // For each attribute number DataDt_dum is reused as a query: the property name
                    // is set to 属性 plus the number, the count of values is requested, and then
                    // each value slot from 属性値1 up to that count is looked up.
                    foreach (int AttributeNum in AttributeNumList)
                    {
                        DataDt_dum.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + AttributeNum.ToString();
                        int TestExamineePropertyValueListDt = reportItemCreator.GetPropertyValueCount(DataDt_dum);
                        DataTable pstDt_dum_cp = pstDt_dum.Copy();
                        pstDt_dum_cp.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                        pstDt_dum_cp.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + AttributeNum.ToString();
                        for (int i = 0; i < TestExamineePropertyValueListDt; i++)
                        {
                            DataDt_dum.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (i + 1).ToString();
                            var namelistPropertyValue = reportItemCreator.GetPropertyValue(DataDt_dum);
                            var namelistPropertyName = reportItemCreator.GetNamelistPropertyName(DataDt_dum);
                            // Value slots that resolve to an empty string are skipped.
                            if (namelistPropertyValue != "")
                            {
                                string PropertyValue = namelistPropertyName + "（" + namelistPropertyValue + "）";
                                // The sheet name joins property name and value as name（value） and
                                // is made safe for Excel; if nothing is left after that, no sheet
                                // is made.
                                string workSheetName = Normalization.ToSafetyNameExcelWorkSheet(PropertyValue);
                                if (!propertyValueList.Contains(PropertyValue) && workSheetName != "")
                                {
                                    // Duplicates are detected on the unaltered name（value） text,
                                    // while a clash of cleaned sheet names is handed to
                                    // editSameWorkSheetName together with the names already used;
                                    // the returned name is what later reordering refers to.
                                    workSheetName = Normalization.editSameWorkSheetName(workSheetName, workSheetName, propertyNameList, 2);
                                    propertyNameList.Add(workSheetName);
                                    propertyValueList.Add(PropertyValue);
                                    // The property subset keeps the rows whose column named
                                    // namelistPropertyName equals the value; the label printed on
                                    // that sheet is the value alone.
                                    Dt = getPropertynamelistdt(namelistPropertyName, namelistPropertyValue, dtx);
                                    sheetType = Enum_SheetType.Property;
                                    setSheet(xlsPackage, pstDt_dum, workSheetName, namelistPropertyValue, Dt, OutputType, sheetType);
                                }
                            }
                        }
                    }
                    //
                    for (int i = 0; i < propertyNameList.Count(); i++)
                    {
                        // Reordering runs in two passes that each start right after 全体: first the
                        // property sheets, then the year/class sheets, which pushes the property
                        // sheets behind them. With year/class sheets Y1, Y2 and property sheets
                        // P1, P2 the final order is 全体, Y1, Y2, P1, P2.
                        if (i == 0)
                        {
                            xlsPackage.Workbook.Worksheets.MoveAfter(propertyNameList[i], "全体");
                        }
                        else
                        {
                            xlsPackage.Workbook.Worksheets.MoveAfter(propertyNameList[i], propertyNameList[i - 1]);
                        }
                    }
                    for (int i = 0; i < yeraClassList.Count(); i++)
                    {
                        if (i == 0)
                        {
                            xlsPackage.Workbook.Worksheets.MoveAfter(yeraClassList[i], "全体");
                        }
                        else
                        {
                            xlsPackage.Workbook.Worksheets.MoveAfter(yeraClassList[i], yeraClassList[i - 1]);
                        }
                    }
                    //
                    var sheet = xlsPackage.Workbook.Worksheets[1];
                    // The sheet at index 1 of the worksheet collection is selected so the workbook
                    // opens on it.
                    sheet.Select();
                    //
                    fName_testName = Normalization.ToSafetyNameWithoutBackQuart(fName_testName);
                    // The test name now becomes part of a file name, so it is cleaned here, after
                    // every sheet has already printed the original text.
                    fName_testName = fName_testName.Replace("[", "(");
                    fName_testName = fName_testName.Replace("]", ")");
                    //
                    string outputFilePath = "";
                    // The file name suffix depends on the output type, so score, rank and
                    // deviation reports can sit side by side in the same directory.
                    switch (OutputType)
                    {
                        case Enum_OutputType.Score:
                            outputFilePath = Path.Combine(outputFileDir, fName_testName + "_得点総合成績表.xlsx");
                            break;
                        case Enum_OutputType.Rank:
                            outputFilePath = Path.Combine(outputFileDir, fName_testName + "_順位総合成績表.xlsx");
                            break;
                        case Enum_OutputType.Deviation:
                            outputFilePath = Path.Combine(outputFileDir, fName_testName + "_偏差値総合成績表.xlsx");
                            break;
                    }
                    FileInfo outputExcel_Info = new FileInfo(outputFilePath);
                    // SaveAs writes the filled package to the new path; the template file is
                    // removed later in finally.
                    xlsPackage.SaveAs(outputExcel_Info);
                }
                //
                successFlag = true;

            }
            catch (Exception e)
            {
                // Errors are logged in a Log folder under the configured root save directory, or
                // under the desktop when that setting is null or names a folder that does not
                // exist; the method then returns false.
                string logDirPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDirPath == null || !Directory.Exists(logDirPath))
                {
                    logDirPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDirPath = Path.Combine(logDirPath, "Log");
                OutputException.OutputExceptionFile(e, logDirPath, true);
            }
            finally
            {
                // Runs on success, on the early return and on failure alike.
                if (File.Exists(tmpFileName)) { File.Delete(tmpFileName); }
            }

            return successFlag;
        }

        /// <summary>
        /// Builds one worksheet for the roster subset pstDt. It adds a column per registered test
        /// and per exam type to pstDt, fills in the scores, computes five summary rows into
        /// shukeiDt, writes headers, roster columns and borders, transforms the scores for rank or
        /// deviation output and finally deletes unused key columns. Every cell address here refers
        /// to the layout before columns 2 and 3 are deleted at the end.
        /// </summary>
        private void setSheet(ExcelPackage xlsPackage, DataTable dt, string workSheetName, string PropertyValue,
            DataTable pstDt, Enum_OutputType OutputType, Enum_SheetType sheetType)
        {
            ExcelWorksheet workSheet = null;
            //新規ワークシートの作成
            if (workSheetName == "全体")
            {
                // The 全体 sheet is taken from the template as it stands; every other sheet is a
                // copy of the template sheet named tmp, added under the new name.
                workSheet = xlsPackage.Workbook.Worksheets[workSheetName];
            }
            else
            { //現在のワークシート構成の右側に新規ワークシートを作成する.
                var sheet = xlsPackage.Workbook.Worksheets["tmp"];
                workSheet = xlsPackage.Workbook.Worksheets.Add(workSheetName, sheet);
                // Rows 1 and 2 of the copy are set 1.5 lower than the same rows in the tmp sheet.
                for (int i = 1; i <= 2; i++)
                {
                    workSheet.Row(i).Height = sheet.Row(i).Height - 1.5;
                }
                sheet = null;
            }

            // Each outPutPattern row whose unitID matches this data unit describes one output
            // column. The same filter and the same test-versus-exam-type choice are repeated in
            // the header loop and in the rank and deviation loops below, so all of them must stay
            // in step or the columns will not line up.
            DataTable outPutPattern = reportItemCreator.getOutPutPatternDt();
            List<string> testIdList = new List<string>();
            List<string> examIdList = new List<string>();
            DataSet examTypeds = reportItemCreator.examTypeds;
            foreach (DataRow outPutPatternRow in outPutPattern.Rows)
            {//テストID->
                if (outPutPatternRow["unitID"].ToString() == DataUnitId.ToString())
                {
                    // A row becomes a test column only when its テストID is present and
                    // QuestionSettingEntity reports a registered question setting for it;
                    // otherwise a non-empty 受験型ID makes it an exam-type column, and rows with
                    // neither are ignored.
                    if (!string.IsNullOrEmpty(outPutPatternRow["テストID"].ToString()) && QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, long.Parse(outPutPatternRow["テストID"].ToString()), BaseDAO.DBType.SQLite))
                    {
                        Int64 testId = Int64.Parse(outPutPatternRow["テストID"].ToString());
                        // The column is added to the subset table itself and named by the test ID;
                        // a second pattern row with the same ID makes this Add throw, which ends
                        // the report with false.
                        pstDt.Columns.Add(testId.ToString());//カラム追加
                        testIdList.Add(testId.ToString());

                        DataTable testScoreDataTable = resultDataFactory_All.GetTestScoreDataTable(testId);

                        // Without a score table every row of this column shows -.
                        if (testScoreDataTable == null)
                        {//データなし（全員を”-”で設定）
                            foreach (DataRow pstDtRow in pstDt.Rows)
                            {
                                pstDtRow[testId.ToString()] = "-";
                            }
                        }
                        else
                        {//テストデータあり（受験データのある人：得点、それ以外：”-”で設定）
                            foreach (DataRow pstDtRow in pstDt.Rows)
                            {
                                // Each roster row is matched by its namelist ID; a score is copied
                                // only when the score table has a row for that ID and its
                                // existsExamineeData reads True, otherwise the cell gets -.
                                long examineeId = long.Parse(pstDtRow[NamelistEntity.GetColumnName_attribute_NAMELISTID()].ToString());
                                DataRow[] testScoreDataRow = testScoreDataTable.Select(NamelistEntity.GetColumnName_attribute_NAMELISTID() + " = " + examineeId.ToString());
                                if (testScoreDataRow.Length > 0 && testScoreDataRow[0]["existsExamineeData"].ToString() == "True")
                                {
                                    pstDtRow[testId.ToString()] = testScoreDataRow[0]["得点"];
                                }
                                else
                                {
                                    pstDtRow[testId.ToString()] = "-";
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(outPutPatternRow["受験型ID"].ToString()))
                    {
                        // Exam-type column, named by the exam-type ID plus exam; examTypedsRows
                        // lists the subject rows of that exam type for this unit.
                        String testId = outPutPatternRow["受験型ID"].ToString();
                        pstDt.Columns.Add(testId + "exam");//カラム追加
                        examIdList.Add(testId + "exam");
                        DataRow[] examTypedsRows = examTypeds.Tables["tableName_examType"].Select("unitID ='" + DataUnitId.ToString() + "' AND 受験型ID = '" + testId + "'");
                        // setExamNum returns the table used from here on, and the attending list
                        // is taken from it; rows whose ID is not in that list get -.
                        pstDt = reportItemCreator.setExamNum(pstDt, long.Parse(testId));
                        //
                        long[] examineeIdListForCheck = reportItemCreator.GetExamineeIdList_Attending_Exam(pstDt);
                        //
                        foreach (DataRow pstDtRow in pstDt.Rows)
                        {
                            long examineeId = long.Parse(pstDtRow[NamelistEntity.GetColumnName_attribute_NAMELISTID()].ToString());
                            if (!examineeIdListForCheck.Contains(examineeId))
                            {
                                pstDtRow[testId + "exam"] = "-";
                            }
                            else
                            {
                                // score adds up the weighted result of each subject row;
                                // noAttFlag, once set by any row, turns the whole cell into -.
                                decimal score = 0;
                                bool noAttFlag = false;
                                foreach (DataRow examTypedsRow in examTypedsRows)
                                {
                                    // 選択数 decides how many tests of a group count: text containing
                                    // 文 is passed on as is and leaves sentakusu at 1, 必須 also
                                    // gives 1, and any other value must parse as an integer, e.g.
                                    // 2 adds the two highest test results.
                                    int sentakusu = 1;
                                    string kokugoSentakusu = "";
                                    if (examTypedsRow["選択数"].ToString().Contains("文"))
                                    {
                                        kokugoSentakusu = examTypedsRow["選択数"].ToString();
                                    }
                                    else if (examTypedsRow["選択数"].ToString() != "必須")
                                    {
                                        sentakusu = int.Parse(examTypedsRow["選択数"].ToString());
                                    }
                                    string kyokaGroupId = examTypedsRow["教科グループID"].ToString();
                                    // getKokugoKtyokaScore is asked first; its reply NoAtt, a
                                    // number, or - selects one of the three branches below.
                                    string kokugoKyokaScore = reportItemCreator.getKokugoKtyokaScore(kyokaGroupId, examineeId, sentakusu, kokugoSentakusu);
                                    if (kokugoKyokaScore == "NoAtt")
                                    {//欠席者扱い
                                        noAttFlag = true;
                                        break;
                                    }
                                    else if (kokugoKyokaScore != "-")
                                    {
                                        // A numeric reply is multiplied by the row's 加重 through
                                        // getKajyu, e.g. 40 with 加重 1/2 adds 20.
                                        score += decimal.Parse(kokugoKyokaScore) * this.getKajyu(examTypedsRow["加重"].ToString());
                                    }
                                    else
                                    {
                                        // With the reply -, the score is computed here from the
                                        // comma-separated tests in 教科グループID, or from the row's own
                                        // テストID when the group ID is empty.
                                        if (kyokaGroupId == "")
                                        {
                                            kyokaGroupId = examTypedsRow["テストID"].ToString();
                                        }
                                        string[] kyokaGroupIds = kyokaGroupId.Split(',');
                                        // One slot per listed test; slots of skipped tests stay 0.
                                        // tmpKyokaScore and tmpManten keep running totals across
                                        // the loop for tests that together fill one full-mark
                                        // column.
                                        decimal[] kyokaGroupScores = new decimal[kyokaGroupIds.Length];//1つの列で複数テストを満点加算する場合用
                                        decimal tmpKyokaScore = 0;//1つの列で複数テストを満点加算する場合用
                                        decimal tmpManten = 0;//1つの列で複数テストを満点加算する場合用

                                        for (int i = 0; i < kyokaGroupIds.Length; i++)
                                        {
                                            bool tijyo_lower_100000 = false;//教科が満点加算のテストかどうか
                                            long examTestId = long.Parse(kyokaGroupIds[i].ToString());
                                            DataTable testScoreDataTable = resultDataFactory_All.GetTestScoreDataTable(examTestId);
                                            DataTable testFirstAnsDataTable = resultDataFactory_All.GetfirstAnsDataTable(examTestId);
                                            // A test with no score table is skipped and keeps 0 in
                                            // its slot.
                                            if (testScoreDataTable == null)
                                            {
                                                continue;
                                            }

                                            decimal tmpScore = 0;//1つの列で複数テストを満点加算する場合用
                                            decimal testScore = 0;
                                            using (var scoreDv = new DataView(
                                            testScoreDataTable,
                                            "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(),
                                            "",
                                            DataViewRowState.CurrentRows))
                                            {
                                                // The examinee must have exactly one row with data
                                                // in this test's score table; otherwise the test is
                                                // skipped and its slot stays 0.
                                                if (scoreDv.Count != 1 || scoreDv[0]["existsExamineeData"].ToString() == "False")
                                                {
                                                    continue;
                                                }
                                                string testScoreForStr = scoreDv[0][TestScoreDtCreator.GetColumnNameScore()].ToString();
                                                // A score that does not parse leaves testScore at 0.
                                                Decimal.TryParse(testScoreForStr, out testScore);
                                            }
                                            //
                                            if (testFirstAnsDataTable != null)
                                            {
                                                using (var dv = new DataView(
                                                testFirstAnsDataTable,
                                                "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(),
                                                "",
                                                DataViewRowState.CurrentRows))
                                                {
                                                    // A first-answered test gets 100000 added to its
                                                    // weighted score, so the descending sort below puts
                                                    // it ahead of every unmarked test whatever the
                                                    // scores are.
                                                    if (dv.Count == 1 && dv[0]["isFirstAns"].ToString() == "1")
                                                    {
                                                        tmpScore += testScore * getKajyu(examTypedsRow["加重"].ToString()) + 100000;
                                                        tijyo_lower_100000 = true;
                                                    }
                                                }
                                                //
                                            }
                                            // Unmarked tests add only their weighted score.
                                            if (!tijyo_lower_100000)
                                            {
                                                tmpScore += testScore * getKajyu(examTypedsRow["加重"].ToString());
                                            }
                                            // The subject-group row matching this group ID and
                                            // name decides how full marks are handled.
                                            DataRow[] kyokaGroupsRows = examTypeds.Tables["tableName_subjectGroup"].Select("unitID ='" + DataUnitId.ToString() + "' AND 教科グループID = '" + kyokaGroupId + "' AND 教科グループ名 = '" + examTypedsRow["教科グループ名"].ToString() + "'");
                                            if (kyokaGroupsRows.Length != 0)
                                            {
                                                DataRow[] examRows = examTypeds.Tables["tableName_exam"].Select("unitID ='" + DataUnitId.ToString() + "' AND ID = '" + kyokaGroupIds[i] + "'");
                                                decimal manten = decimal.Parse(examTypedsRow["点数"].ToString());
                                                // When the row's 点数 divided by sentakusu differs
                                                // from the single test's 点数 and 満点の処理の方法 is False,
                                                // several tests fill one column: their weighted
                                                // points are summed until they reach that share, and
                                                // only then is the summed score stored. E.g. 点数 100,
                                                // sentakusu 1, weight 1, two tests of 50: after the
                                                // first 50≠100 and nothing is stored; after the
                                                // second 100=100 and slot 1 gets both scores while
                                                // slot 0 stays 0.
                                                if (manten / sentakusu != decimal.Parse(examRows[0]["点数"].ToString()) && kyokaGroupsRows[0]["満点の処理の方法"].ToString() == bool.FalseString)
                                                {//異なる教科の問題が同じ列に並べまとめて計算されている場合、満点の処理は思考の分類毎に行う
                                                    tmpKyokaScore += decimal.Parse(examRows[0]["点数"].ToString()) * getKajyu(examTypedsRow["加重"].ToString());
                                                    tmpManten += tmpScore;
                                                    if (manten / sentakusu == tmpKyokaScore)
                                                    {
                                                        kyokaGroupScores[i] = tmpManten;
                                                        tmpManten = 0;
                                                        tmpKyokaScore = 0;
                                                    }
                                                }
                                                else
                                                {
                                                    // Otherwise each test fills its own slot.
                                                    kyokaGroupScores[i] = tmpScore;
                                                }
                                            }
                                            else
                                            {
                                                kyokaGroupScores[i] = tmpScore;
                                            }
                                        }

                                        // Sorting then reversing orders the slots from highest to
                                        // lowest, so the loop below adds the sentakusu largest
                                        // ones.
                                        Array.Sort(kyokaGroupScores);
                                        Array.Reverse(kyokaGroupScores);
                                        decimal testScoreSum = 0;
                                        for (int i = 0; i < sentakusu; i++)
                                        {
                                            testScoreSum += kyokaGroupScores[i];
                                        }
                                        // Removes the 100000 marker once for each marked score in
                                        // the sum, stopping as soon as the remainder is below
                                        // 100000. E.g. sentakusu 1, a marked test at 60 (100060)
                                        // and an unmarked test at 80: the top slot is 100060, one
                                        // subtraction leaves 60, so the first-answered test is
                                        // used instead of the higher 80.
                                        for (int i = 0; i < kyokaGroupIds.Length; i++)
                                        {
                                            if (testScoreSum >= 100000)
                                            {
                                                testScoreSum -= 100000;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                        score += testScoreSum;
                                    }
                                }
                                // The total is written as text; a NoAtt reply from any subject row
                                // shows - instead.
                                pstDtRow[testId + "exam"] = noAttFlag ? "-" : score.ToString();
                            }
                        }
                    }//受験型IDがある場合
                }
            }//テストIDがnullでない（＝回答データからの計算の場合）

            //集計データ＋α用データテーブル作成
            DataTable shukeiDt = new DataTable();
            // shukeiDt has five rows (mean, maximum, minimum, standard deviation, count) and one
            // column per test column followed by one per exam-type column; every later table and
            // the sheet itself follow this column order.
            for (int i = 0; i < 5; i++)
            {
                shukeiDt.Rows.Add();
            }
            for (int i = 0; i < testIdList.Count; i++)
            {
                shukeiDt.Columns.Add(testIdList[i]);
            }
            for (int i = 0; i < examIdList.Count; i++)
            {
                shukeiDt.Columns.Add(examIdList[i]);
            }
            for (int i = 0; i < shukeiDt.Columns.Count; i++)
            {
                // Columns named examDum get no statistics.
                if (shukeiDt.Columns[i].ColumnName != "examDum")
                {//平均、最高、最低、標準偏差
                    // Only numeric cells count; blank and - cells are left out of the sum, the
                    // extremes and the count. E.g. 70, 80, -, 90 give mean 80, maximum 90, minimum
                    // 70 and count 3.
                    double sum = 0;
                    double max = 0;
                    double min = double.MaxValue;
                    double testNobidoSum = 0;
                    foreach (DataRow pstRow in pstDt.Rows)
                    {
                        string scoreStr = pstRow[shukeiDt.Columns[i].ColumnName].ToString();
                        if (scoreStr != "" && scoreStr != "-")
                        {
                            double score = double.Parse(scoreStr);
                            sum += score;
                            if (max < score)
                            {
                                max = score;
                            }
                            if (min > score)
                            {
                                min = score;
                            }
                            testNobidoSum += 1;
                        }
                    }
                    double heikin = 0;
                    if (testNobidoSum != 0)
                    {
                        heikin = sum / testNobidoSum;
                    }
                    shukeiDt.Rows[0][i] = heikin;
                    shukeiDt.Rows[1][i] = max;
                    // With no numeric cell the minimum is written as 0 instead of double.MaxValue,
                    // and the mean stays 0.
                    if (min == double.MaxValue)
                    {
                        min = 0;
                    }
                    shukeiDt.Rows[2][i] = min;
                    //標準偏差
                    double hensa = 0;
                    // Population standard deviation, divided by the count and not by count minus
                    // one; for 70, 80, 90 it is sqrt(200/3), about 8.16.
                    double hensa2 = 0;
                    foreach (DataRow pstRow in pstDt.Rows)
                    {
                        string scoreStr = pstRow[shukeiDt.Columns[i].ColumnName].ToString();
                        if (scoreStr != "" && scoreStr != "-")
                        {
                            double score = double.Parse(scoreStr);
                            hensa2 += (heikin - score) * (heikin - score);
                        }
                    }
                    if (testNobidoSum != 0)
                    {
                        hensa = Math.Sqrt(hensa2 / testNobidoSum);
                    }
                    shukeiDt.Rows[3][i] = hensa;
                    shukeiDt.Rows[4][i] = testNobidoSum;
                }
            }
            // Only the 全体 sheet stores its table for reuse; later sheets print it in their second
            // summary block.
            if (sheetType == Enum_SheetType.all)
            {
                shukeiDtAll = shukeiDt;
            }

            // The title text in A1 follows the output type.
            switch (OutputType)
            {
                case Enum_OutputType.Score:
                    workSheet.Cells[1, 1].Value = "得点総合成績表";
                    break;
                case Enum_OutputType.Rank:
                    workSheet.Cells[1, 1].Value = "順位総合成績表";
                    break;
                case Enum_OutputType.Deviation:
                    workSheet.Cells[1, 1].Value = "偏差値総合成績表";
                    break;
            }
            workSheet.Cells[1, 1].Style.Font.Bold = true;
            workSheet.Cells[1, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            // The test name spans G1:L1 and shrinks to fit.
            workSheet.Cells[1, 7].Value = fName_testName;
            workSheet.Cells[1, 7].Style.Font.Bold = true;
            workSheet.Cells[1, 7].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            workSheet.Cells[1, 7, 1, 12].Merge = true;
            workSheet.Cells[1, 7, 1, 12].Style.ShrinkToFit = true;
            //
            workSheet.Cells[3, 1].Value = PropertyValue;
            // The subset label sits in A3, merged down to D4.
            workSheet.Cells[3, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            workSheet.Cells[3, 1, 4, 4].Merge = true;
            //
            int test = 5;//テスト部分の行
            // The date range starts in column 5 unless there are more than six result columns, in
            // which case it starts at the column count minus one, and spans six columns; e.g. 8
            // result columns put it in columns 7 to 12.
            if (shukeiDt.Columns.Count > 6)
            {
                test = shukeiDt.Columns.Count - 1;
            }
            // Start and end dates come from the data unit's test properties; text that
            // DateTime.Parse cannot read raises an exception, which ends the whole report with
            // false.
            string Datestart = DateTime.Parse(reportItemCreator.GetTestPropertyValue(this.DataUnitId, "startDate")).ToString("yyyy年MM月dd日");
            string DateEnd = DateTime.Parse(reportItemCreator.GetTestPropertyValue(this.DataUnitId, "endDate")).ToString("yyyy年MM月dd日");
            workSheet.Cells[2, test].Value = "実施日：" + Datestart + "～" + DateEnd;
            workSheet.Cells[2, test].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
            workSheet.Cells[2, test, 2, test + 5].Merge = true;
            //テスト部分の書き込み
            for (int i = 0; i < shukeiDt.Rows.Count; i++)
            {
                for (int k = 0; k < shukeiDt.Columns.Count; k++)
                {
                    // Summary values go directly below the roster: for n roster rows they start at
                    // row 7+n, from column 5 on.
                    workSheet.Cells[7 + pstDt.Rows.Count + i, 5 + k].Value = shukeiDt.Rows[i][k];
                    workSheet.Cells[7 + pstDt.Rows.Count + i, 5 + k].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                    if (shukeiDt.Rows[i][k].ToString() != "" && shukeiDt.Rows[i][k].ToString() != "-")
                    {
                        //数可化
                        workSheet.Cells[7 + pstDt.Rows.Count + i, 5 + k].Value = double.Parse(shukeiDt.Rows[i][k].ToString());
                        // Numeric cells get one decimal when the column is an exam type or the row
                        // is the mean (0) or standard deviation (3), but never on the count row,
                        // which the check against Rows.Count−1 leaves out.
                        if (shukeiDt.Columns[k].ColumnName.Contains("exam") || i == 0 || i == 3)
                        {
                            if (shukeiDt.Rows[i][k].ToString() != "" && shukeiDt.Rows[i][k].ToString() != "-" && i < shukeiDt.Rows.Count - 1)
                            {
                                //指定フォーマット
                                workSheet.Cells[7 + pstDt.Rows.Count + i, 5 + k].Style.Numberformat.Format = "0.0";
                            }
                        }
                    }
                }
            }
            //追加分のテスト部分の書き込み
            if (!(sheetType == Enum_SheetType.all))
            {
                // On subset sheets the 全体 statistics follow five rows lower, from row 12+n; this
                // reads shukeiDtAll, so the 全体 sheet must have been built already.
                for (int i = 0; i < shukeiDtAll.Rows.Count; i++)
                {
                    for (int k = 0; k < shukeiDtAll.Columns.Count; k++)
                    {
                        workSheet.Cells[12 + pstDt.Rows.Count + i, 5 + k].Value = shukeiDtAll.Rows[i][k];
                        workSheet.Cells[12 + pstDt.Rows.Count + i, 5 + k].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                        if (shukeiDtAll.Rows[i][k].ToString() != "" && shukeiDtAll.Rows[i][k].ToString() != "-")
                        {
                            //数可化
                            workSheet.Cells[12 + pstDt.Rows.Count + i, 5 + k].Value = double.Parse(shukeiDtAll.Rows[i][k].ToString());
                            if (shukeiDtAll.Columns[k].ColumnName.Contains("exam") || i == 0 || i == 3)
                            {
                                if (shukeiDtAll.Rows[i][k].ToString() != "" && shukeiDtAll.Rows[i][k].ToString() != "-" && i < shukeiDtAll.Rows.Count - 1)
                                {
                                    //指定フォーマット
                                    workSheet.Cells[12 + pstDt.Rows.Count + i, 5 + k].Style.Numberformat.Format = "0.0";
                                }
                            }
                        }
                    }
                }
            }
            // Columns A to C of the summary block are merged for the label and column D names each
            // statistic.
            workSheet.Cells[7 + pstDt.Rows.Count, 1, 11 + pstDt.Rows.Count, 3].Merge = true;
            string summaryLabel = "";
            // Property sheets label the block with the value itself, year/class sheets with クラス,
            // the 全体 sheet with 全体.
            if (sheetType == Enum_SheetType.Property)
            {
                summaryLabel = PropertyValue;
            }
            else if (sheetType == Enum_SheetType.YearClass)
            {
                summaryLabel = "クラス";
            }
            else if (sheetType == Enum_SheetType.all)
            {
                summaryLabel = "全体";
            }
            workSheet.Cells[7 + pstDt.Rows.Count, 1].Value = summaryLabel;
            workSheet.Cells[7 + pstDt.Rows.Count, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            workSheet.Cells[7 + pstDt.Rows.Count, 4].Value = "平均点";
            workSheet.Cells[7 + pstDt.Rows.Count, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            workSheet.Cells[8 + pstDt.Rows.Count, 4].Value = "最高点";
            workSheet.Cells[8 + pstDt.Rows.Count, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            workSheet.Cells[9 + pstDt.Rows.Count, 4].Value = "最低点";
            workSheet.Cells[9 + pstDt.Rows.Count, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            workSheet.Cells[10 + pstDt.Rows.Count, 4].Value = "標準偏差";
            workSheet.Cells[10 + pstDt.Rows.Count, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            workSheet.Cells[11 + pstDt.Rows.Count, 4].Value = "受験者数";
            workSheet.Cells[11 + pstDt.Rows.Count, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            //
            var range = workSheet.Cells[7 + pstDt.Rows.Count, 1, 11 + pstDt.Rows.Count, 4];
            range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
            range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
            range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
            range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
            range.Style.Border.BorderAround(ExcelBorderStyle.Thin);
            //
            int sentouBun_x = 0;
            // sentouBun_x is the row offset of the extra 全体 block: 5 on subset sheets and 0 on the
            // 全体 sheet, where the border ranges below then cover only the single summary block.
            if (!(sheetType == Enum_SheetType.all))
            {
                sentouBun_x = 5;
                summaryLabel = "全体";
                workSheet.Cells[sentouBun_x + 7 + pstDt.Rows.Count, 1, sentouBun_x + 11 + pstDt.Rows.Count, 3].Merge = true;
                workSheet.Cells[sentouBun_x + 7 + pstDt.Rows.Count, 1].Value = summaryLabel;
                workSheet.Cells[sentouBun_x + 7 + pstDt.Rows.Count, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                workSheet.Cells[sentouBun_x + 7 + pstDt.Rows.Count, 4].Value = "平均点";
                workSheet.Cells[sentouBun_x + 7 + pstDt.Rows.Count, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                workSheet.Cells[sentouBun_x + 8 + pstDt.Rows.Count, 4].Value = "最高点";
                workSheet.Cells[sentouBun_x + 8 + pstDt.Rows.Count, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                workSheet.Cells[sentouBun_x + 9 + pstDt.Rows.Count, 4].Value = "最低点";
                workSheet.Cells[sentouBun_x + 9 + pstDt.Rows.Count, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                workSheet.Cells[sentouBun_x + 10 + pstDt.Rows.Count, 4].Value = "標準偏差";
                workSheet.Cells[sentouBun_x + 10 + pstDt.Rows.Count, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                workSheet.Cells[sentouBun_x + 11 + pstDt.Rows.Count, 4].Value = "受験者数";
                workSheet.Cells[sentouBun_x + 11 + pstDt.Rows.Count, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                //
                range = workSheet.Cells[sentouBun_x + 7 + pstDt.Rows.Count, 1, sentouBun_x + 11 + pstDt.Rows.Count, 4];
                range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                range.Style.Border.BorderAround(ExcelBorderStyle.Thin);
            }
            //用紙1行目書き込み
            int examNoAtt2 = 0;
            // ikazi_dt has the same columns as shukeiDt and four header rows (group, the 科目、受験型
            // text twice, full marks); it is written at rows 3 to 6 from column 5.
            DataTable ikazi_dt = shukeiDt.Clone();
            ikazi_dt.Rows.Add();
            ikazi_dt.Rows.Add();
            ikazi_dt.Rows.Add();
            ikazi_dt.Rows.Add();
            foreach (DataRow outPutPatternRow in outPutPattern.Rows)
            {
                if (outPutPatternRow["unitID"].ToString() == DataUnitId.ToString())
                {
                    // Same column choice as in the score loop, so each header lands above the
                    // column created there.
                    if (!string.IsNullOrEmpty(outPutPatternRow["テストID"].ToString()) && QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, long.Parse(outPutPatternRow["テストID"].ToString()), BaseDAO.DBType.SQLite))
                    {
                        ikazi_dt.Rows[0][outPutPatternRow["テストID"].ToString()] = outPutPatternRow["グループ"];
                        ikazi_dt.Rows[1][outPutPatternRow["テストID"].ToString()] = outPutPatternRow["科目、受験型"];
                        ikazi_dt.Rows[2][outPutPatternRow["テストID"].ToString()] = outPutPatternRow["科目、受験型"];
                        ikazi_dt.Rows[3][outPutPatternRow["テストID"].ToString()] = outPutPatternRow["満点"];
                        // examNoAtt2 counts the output columns and sets how far right the
                        // separator lines in the roster reach.
                        examNoAtt2++;
                    }
                    else if (!string.IsNullOrEmpty(outPutPatternRow["受験型ID"].ToString()))
                    {
                        // Exam-type columns get the fixed group text 受験型, which the border loop
                        // below uses to draw them with thin side lines.
                        ikazi_dt.Rows[0][outPutPatternRow["受験型ID"].ToString() + "exam"] = "受験型";
                        ikazi_dt.Rows[1][outPutPatternRow["受験型ID"].ToString() + "exam"] = outPutPatternRow["科目、受験型"];
                        ikazi_dt.Rows[2][outPutPatternRow["受験型ID"].ToString() + "exam"] = outPutPatternRow["科目、受験型"];
                        ikazi_dt.Rows[3][outPutPatternRow["受験型ID"].ToString() + "exam"] = outPutPatternRow["満点"];
                        examNoAtt2++;
                    }//受験型IDがある場合
                }
            }

            // Rows 1 and 2 of ikazi_dt hold the same text, so merging sheet rows 4 and 5 of each
            // column below leaves a single name cell.
            setRange(ikazi_dt, 3, 5, workSheet);//「グループ」、「科目、受験型」の部分に記入
            for (int k = 0; k < ikazi_dt.Columns.Count; k++)
            {//内枠
                // Test columns get hairline sides and exam-type columns thin ones, from the header
                // down to the last summary row.
                if (ikazi_dt.Rows[0][k].ToString() != "受験型")
                {
                    range = workSheet.Cells[3, 5 + k, 3, 5 + k];
                    range.Style.Border.Top.Style = ExcelBorderStyle.Thin;
                    range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                    //
                    range = workSheet.Cells[4, 5 + k, 5, 5 + k];
                    range.Style.Border.Top.Style = ExcelBorderStyle.None;
                    range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                    workSheet.Cells[4, 5 + k, 5, 5 + k].Merge = true;
                    //
                    range = workSheet.Cells[6, 5 + k, 6, 5 + k];
                    range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                    //
                    range = workSheet.Cells[7, 5 + k, 11 + pstDt.Rows.Count, 5 + k];
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                    range = workSheet.Cells[7 + pstDt.Rows.Count, 5 + k, sentouBun_x + 11 + pstDt.Rows.Count, 5 + k];
                    range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                }
                else
                {
                    range = workSheet.Cells[3, 5 + k, 3, 5 + k];
                    range.Style.Border.Top.Style = ExcelBorderStyle.Thin;
                    range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                    //
                    range = workSheet.Cells[4, 5 + k, 5, 5 + k];
                    range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                    workSheet.Cells[4, 5 + k, 5, 5 + k].Merge = true;
                    //
                    range = workSheet.Cells[6, 5 + k, 6, 5 + k];
                    range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                    range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                    //
                    range = workSheet.Cells[7, 5 + k, 11 + pstDt.Rows.Count, 5 + k];
                    range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Thin;

                    range = workSheet.Cells[7 + pstDt.Rows.Count, 5 + k, sentouBun_x + 11 + pstDt.Rows.Count, 5 + k];
                    range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                }
                // Header names longer than 15 characters are set in 6-point type.
                if (workSheet.Cells[4, 5 + k].Text.Length > 15)
                {
                    workSheet.Cells[4, 5 + k].Style.Font.Size = 6;
                }
                // The last column gets a thin right edge and the first a thin left edge along its
                // whole height.
                if (k == ikazi_dt.Columns.Count - 1)
                {
                    range = workSheet.Cells[3, 5 + k, sentouBun_x + 11 + pstDt.Rows.Count, 5 + k];
                    range.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                }
                else if (k == 0)
                {
                    range = workSheet.Cells[3, 5 + k, sentouBun_x + 11 + pstDt.Rows.Count, 5 + k];
                    range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                }
            }//追加分のテスト部の枠線
            // A thin box around the value area of each summary block; on the 全体 sheet both ranges
            // are the same.
            range = workSheet.Cells[7 + pstDt.Rows.Count, 5, 11 + pstDt.Rows.Count, 4 + ikazi_dt.Columns.Count];
            range.Style.Border.BorderAround(ExcelBorderStyle.Thin);
            range = workSheet.Cells[sentouBun_x + 7 + pstDt.Rows.Count, 5, sentouBun_x + 11 + pstDt.Rows.Count, 4 + ikazi_dt.Columns.Count];
            range.Style.Border.BorderAround(ExcelBorderStyle.Thin);

            List<String> yearClass = reportItemCreator.GetExamineeKeyPropertyNameList();
            workSheet.Cells[7, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            // Key columns follow the number of key property names: with one key, or on a
            // year/class sheet, a single wide column A holds the key; with two or three keys each
            // gets its own narrow column.
            if (yearClass.Count == 1 || sheetType == Enum_SheetType.YearClass)
            {
                if (sheetType == Enum_SheetType.YearClass)
                {
                    workSheet.Cells[5, 1].Value = "番号";
                }
                else
                {
                    workSheet.Cells[5, 1].Value = yearClass[0];
                }
                //名簿表示
                for (int j = 0; j < pstDt.Rows.Count; j++)
                {
                    workSheet.Cells[7 + j, 1].Value = pstDt.Rows[j][yearClass[0]].ToString();
                    // On year/class sheets the key value is replaced by 番号, or left blank when the
                    // subset has no 番号 column.
                    if (sheetType == Enum_SheetType.YearClass)
                    {
                        if (pstDt.Columns.Contains("番号"))
                        {
                            workSheet.Cells[7 + j, 1].Value = pstDt.Rows[j]["番号"].ToString();
                        }
                        else
                        {
                            workSheet.Cells[7 + j, 1].Value = "";
                        }
                    }
                    workSheet.Cells[7 + j, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    workSheet.Column(1).Width = 16.5;
                    //名前表示
                    workSheet.Cells[7 + j, 4].Value = pstDt.Rows[j]["氏名"].ToString();
                    workSheet.Cells[7 + j, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    //罫線
                    range = workSheet.Cells[7 + j, 1, 7 + j, 1];//内部
                    range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                    range = workSheet.Cells[7 + j, 2, 7 + j, 2];//内部
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                    range = workSheet.Cells[7 + j, 5, 7 + j, 5];//内部
                    range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    //5の倍数のとき、その下に罫線をひく
                    if ((j + 1) % 5 == 0 || j == pstDt.Rows.Count - 1)
                    {
                        // A hairline goes under every fifth roster row and under the last one,
                        // across the key, name and result columns.
                        range = workSheet.Cells[7 + j, 1, 7 + j, 4 + examNoAtt2];//外部
                        range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    }
                }
            }
            else if (yearClass.Count == 2)
            {
                workSheet.Cells[5, 1].Value = yearClass[0];
                workSheet.Cells[5, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                workSheet.Cells[5, 2].Value = yearClass[1];
                workSheet.Cells[5, 2].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                //名簿表示displayDt
                for (int j = 0; j < pstDt.Rows.Count; j++)
                {
                    workSheet.Cells[7 + j, 1].Value = pstDt.Rows[j][yearClass[0]].ToString();
                    workSheet.Cells[7 + j, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    workSheet.Column(1).Width = 8.25;
                    workSheet.Cells[7 + j, 2].Value = pstDt.Rows[j][yearClass[1]].ToString();
                    workSheet.Cells[7 + j, 2].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    workSheet.Column(2).Width = 8.25;
                    //名前表示
                    workSheet.Cells[7 + j, 4].Value = pstDt.Rows[j]["氏名"].ToString();
                    workSheet.Cells[7 + j, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    //罫線
                    range = workSheet.Cells[7 + j, 1, 7 + j, 3];
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                    range = workSheet.Cells[7 + j, 4, 7 + j, 4];
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                    range = workSheet.Cells[7 + j, 1, 7 + j, 1];
                    range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    //5の倍数のとき、その下に罫線をひく
                    if ((j + 1) % 5 == 0 || j == pstDt.Rows.Count - 1)
                    {
                        range = workSheet.Cells[7 + j, 1, 7 + j, 4 + examNoAtt2];
                        range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    }
                }
            }
            else if (yearClass.Count == 3)
            {
                workSheet.Cells[5, 1].Value = yearClass[0];
                workSheet.Cells[5, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                workSheet.Cells[5, 2].Value = yearClass[1];
                workSheet.Cells[5, 2].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                workSheet.Cells[5, 3].Value = yearClass[2];
                workSheet.Cells[5, 3].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                //名簿表示
                //名前表示
                for (int j = 0; j < pstDt.Rows.Count; j++)
                {
                    workSheet.Cells[7 + j, 1].Value = pstDt.Rows[j][yearClass[0]].ToString();
                    workSheet.Cells[7 + j, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    workSheet.Cells[7 + j, 2].Value = pstDt.Rows[j][yearClass[1]].ToString();
                    workSheet.Cells[7 + j, 2].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    workSheet.Cells[7 + j, 3].Value = pstDt.Rows[j][yearClass[2]].ToString();
                    workSheet.Cells[7 + j, 3].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    workSheet.Cells[7 + j, 4].Value = pstDt.Rows[j]["氏名"].ToString();
                    workSheet.Cells[7 + j, 4].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    range = workSheet.Cells[7 + j, 1, 7 + j, 3];
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                    range = workSheet.Cells[7 + j, 4, 7 + j, 4];
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                    range = workSheet.Cells[7 + j, 1, 7 + j, 1];
                    range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    workSheet.Column(1).Width = 5.5;
                    workSheet.Column(2).Width = 5.5;
                    workSheet.Column(3).Width = 5.5;
                    //5の倍数のとき、その下に罫線をひく
                    if ((j + 1) % 5 == 0 || j == pstDt.Rows.Count - 1)
                    {
                        range = workSheet.Cells[7 + j, 1, 7 + j, 4 + examNoAtt2];
                        range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    }
                }
            }

            // this_Dt holds the values shown in the result cells: for Score the subset table
            // itself, for Rank and Deviation a copy whose score columns are replaced.
            DataTable this_Dt = new DataTable();
            switch (OutputType)
            {
                case Enum_OutputType.Score:
                    this_Dt = pstDt;
                    break;
                case Enum_OutputType.Rank:
                    this_Dt = pstDt.Copy();
                    foreach (DataRow outPutPatternRow in outPutPattern.Rows)
                    {
                        if (outPutPatternRow["unitID"].ToString() == DataUnitId.ToString())
                        {
                            string testName = "";
                            if (!string.IsNullOrEmpty(outPutPatternRow["テストID"].ToString()) && QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, long.Parse(outPutPatternRow["テストID"].ToString()), BaseDAO.DBType.SQLite))
                            {
                                testName = outPutPatternRow["テストID"].ToString();
                            }
                            else if (!string.IsNullOrEmpty(outPutPatternRow["受験型ID"].ToString()))
                            {
                                testName = outPutPatternRow["受験型ID"].ToString() + "exam";
                            }
                            if (testName != "")
                            {
                                // Rank is 1 plus the number of rows in pstDt with a strictly
                                // higher score, so ties share a rank: 90, 80, 80, 70 give 1, 2, 2,
                                // 4. The comparison reads pstDt rather than this_Dt, because
                                // this_Dt already holds ranks for the rows done earlier;
                                // non-numeric cells get -.
                                for (int j = 0; j < this_Dt.Rows.Count; j++)
                                {
                                    string score = this_Dt.Rows[j][testName].ToString();
                                    double tenStr = 0;
                                    if (double.TryParse(score, out tenStr))
                                    {
                                        int ikou = 1;
                                        for (int k = 0; k < pstDt.Rows.Count; k++)
                                        {
                                            string score2 = pstDt.Rows[k][testName].ToString();
                                            double tenStr2 = 0;
                                            if (double.TryParse(score2, out tenStr2) && tenStr < tenStr2)
                                            {
                                                ikou += 1;
                                            }
                                        }
                                        this_Dt.Rows[j][testName] = ikou.ToString();
                                    }
                                    else
                                    {
                                        this_Dt.Rows[j][testName] = "-";
                                    }
                                }
                            }
                        }
                    }//順位
                    break;
                case Enum_OutputType.Deviation:
                    this_Dt = pstDt.Copy();
                    foreach (DataRow outPutPatternRow in outPutPattern.Rows)
                    {
                        if (outPutPatternRow["unitID"].ToString() == DataUnitId.ToString())
                        {
                            string testName = "";
                            if (!string.IsNullOrEmpty(outPutPatternRow["テストID"].ToString()) && QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, long.Parse(outPutPatternRow["テストID"].ToString()), BaseDAO.DBType.SQLite))
                            {
                                testName = outPutPatternRow["テストID"].ToString();
                            }
                            else if (!string.IsNullOrEmpty(outPutPatternRow["受験型ID"].ToString()))
                            {
                                testName = outPutPatternRow["受験型ID"].ToString() + "exam";
                            }
                            if (testName != "")
                            {
                                // Deviation uses this sheet's own mean and standard deviation from
                                // shukeiDt, so a subset sheet is scored within the subset. A score
                                // becomes (score − mean) / sd × 10 + 50; with mean 60 and sd 10,
                                // 75 gives 65. A zero sd, or a score equal to the mean, gives 50.
                                double hensa = 0;
                                double.TryParse(shukeiDt.Rows[3][testName].ToString(), out hensa);
                                double heikin = 0;
                                double.TryParse(shukeiDt.Rows[0][testName].ToString(), out heikin);
                                for (int j = 0; j < this_Dt.Rows.Count; j++)
                                {
                                    string score = this_Dt.Rows[j][testName].ToString();
                                    double tenStr = 0;
                                    if (double.TryParse(score, out tenStr))
                                    {
                                        if (hensa == 0)
                                        {
                                            this_Dt.Rows[j][testName] = 50;
                                        }
                                        else
                                        {
                                            double diffFromMean = tenStr - heikin;
                                            if (diffFromMean == 0)
                                            {
                                                this_Dt.Rows[j][testName] = 50;
                                            }
                                            else
                                                this_Dt.Rows[j][testName] = diffFromMean / hensa * 10 + 50;
                                        }
                                    }
                                    else
                                    {
                                        this_Dt.Rows[j][testName] = "-";
                                    }
                                }
                            }
                        }
                    }//偏差値
                    break;
            }
            // Columns that shukeiDt lacks, such as names and keys, are dropped, and the rest are
            // put in shukeiDt's order, so result column k lines up with header and summary column
            // 5+k.
            List<DataColumn> removeCols = new List<DataColumn>();
            foreach (DataColumn russCol in this_Dt.Columns)
            {
                if (!shukeiDt.Columns.Contains(russCol.ColumnName)) { removeCols.Add(russCol); }
            }
            foreach (DataColumn removeCol in removeCols)
            {
                this_Dt.Columns.Remove(removeCol);
            }
            int colOrdinal = 0;
            foreach (DataColumn shukeiCol in shukeiDt.Columns)
            {
                if (this_Dt.Columns.Contains(shukeiCol.ColumnName)) { this_Dt.Columns[shukeiCol.ColumnName].SetOrdinal(colOrdinal++); }
            }
            //数値
            for (int j = 0; j < this_Dt.Rows.Count; j++)
            {
                for (int k = 0; k < this_Dt.Columns.Count; k++)
                {
                    workSheet.Cells[7 + j, 5 + k].Value = this_Dt.Rows[j][k];
                    // Numeric text is written as a number; deviation values, and exam-type values
                    // unless they are ranks, are shown with one decimal.
                    if (this_Dt.Rows[j][k].ToString() != "" && this_Dt.Rows[j][k].ToString() != "-")
                    {
                        //数可化
                        workSheet.Cells[7 + j, 5 + k].Value = double.Parse(this_Dt.Rows[j][k].ToString());
                        //指定フォーマット
                        if (OutputType == Enum_OutputType.Deviation || (this_Dt.Columns[k].ColumnName.Contains("exam") && OutputType != Enum_OutputType.Rank))
                        {
                            workSheet.Cells[7 + j, 5 + k].Style.Numberformat.Format = "0.0";
                        }
                    }
                    workSheet.Cells[7 + j, 5 + k].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                }
            }
            //セルの結合
            string str = "";
            // Consecutive header columns with the same group text in row 3 are merged and centred:
            // groups A, A, B merge columns 5 and 6 and leave column 7 on its own.
            int cou = 0;
            for (int i = 0; i < ikazi_dt.Columns.Count; i++)
            {
                if (i != 0 && str == ikazi_dt.Rows[0][i].ToString())
                {
                    cou++;
                    workSheet.Cells[3, 5 + i - cou, 3, 5 + i].Merge = true;
                    workSheet.Cells[3, 5 + i - cou, 3, 5 + i].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                }
                else
                {
                    workSheet.Cells[3, 5 + i, 3, 5 + i].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    cou = 0;
                }
                str = ikazi_dt.Rows[0][i].ToString();
            }
            //年組番号削除
            if ((sheetType == Enum_SheetType.YearClass) || (yearClass.Count == 1))
            {
                // Unused key columns are removed last, after every cell address above has been
                // used. Column 3 goes before column 2 so the second call still refers to the
                // original column 2.
                workSheet.DeleteColumn(3);
                workSheet.DeleteColumn(2);
            }
            else if (yearClass.Count == 2)
            {
                workSheet.DeleteColumn(3);
            }
            else if (yearClass.Count == 3)
            {
                //何もしない
            }
            workSheet.View.SelectedRange = "A1";
        }

        /// <summary>
        /// Turns 加重 text into a multiplier. Every character other than digits, dots and slashes is
        /// removed; a single a/b becomes a ÷ b, e.g. 3/2 gives 1.5. Text with slashes that does not
        /// split into exactly two parts gives 1, text that is empty after removal gives 1, and
        /// anything else is parsed as a decimal, e.g. x2 gives 2.
        /// </summary>
        public decimal getKajyu(string kajuStr)
        {
            decimal returnStr = 0;
            Regex regex = new Regex(@"[^0-9./]");
            string str2 = regex.Replace(kajuStr, "");
            if (kajuStr.Contains("/"))
            {
                string[] tmpStr = str2.Split('/');
                if (tmpStr.Length == 2)
                {
                    returnStr = decimal.Parse(tmpStr[0]) / decimal.Parse(tmpStr[1]);
                }
                else
                {
                    returnStr = 1;
                }
            }
            else
            {
                if (str2.Length == 0)
                {
                    returnStr = 1;
                }
                else
                {
                    returnStr = decimal.Parse(str2);
                }
            }
            return returnStr;
        }

        /// <summary>
        /// Returns a copy of the roster holding only the rows whose 年/組 label, built the same way
        /// as in createOverallResults_Common, equals PropertyValue. Rows are collected first and
        /// removed afterwards, because removing from Rows while enumerating it raises an exception;
        /// the input table is not changed.
        /// </summary>
        public DataTable getPropertynamelistdt(string PropertyValue, DataTable namelistdt)
        {
            //namelistdtの読み込み
            DataTable dt = namelistdt.Copy();
            //val１回目で選択された値以外のものを配列に格納
            List<DataRow> delrow = new List<DataRow>();
            foreach (DataRow row in dt.Rows)
            {
                string PropertyValue2 = "";
                if (namelistdt.Columns.Contains("年"))
                {
                    PropertyValue2 += row["年"].ToString() + "年";
                }
                if (namelistdt.Columns.Contains("クラス"))
                {
                    PropertyValue2 += row["クラス"].ToString() + "組";
                }
                if (PropertyValue2 != PropertyValue)
                {
                    delrow.Add(row);
                }
            }
            //配列の値をパターンに格納
            foreach (DataRow row in delrow)
            {
                dt.Rows.Remove(row);
            }
            return dt;
        }

        /// <summary>
        /// Same filtering by a single column: keeps the rows whose ProperyName column, as text,
        /// equals PropertyValue; that column must exist in the roster.
        /// </summary>
        public DataTable getPropertynamelistdt(string ProperyName, string PropertyValue, DataTable namelistdt)
        {
            //namelistdtの読み込み
            DataTable dt = namelistdt.Copy();
            //val１回目で選択された値以外のものを配列に格納
            List<DataRow> delrow = new List<DataRow>();
            foreach (DataRow row in dt.Rows)
            {
                if (row[ProperyName].ToString() != PropertyValue)
                {
                    delrow.Add(row);
                }
            }
            //配列の値をパターンに格納
            foreach (DataRow row in delrow)
            {
                dt.Rows.Remove(row);
            }
            return dt;
        }
        //
        public string repStr(string str)
        {
            //Excelシ―ト名に使えない文字列
            str = str.Replace(':', '_');
            // Square brackets become round ones rather than _, the same mapping applied to the
            // test name for the file name; the length of the name is not limited here.
            str = str.Replace('\\', '_');
            str = str.Replace('/', '_');
            str = str.Replace('?', '_');
            str = str.Replace('*', '_');
            str = str.Replace('[', '(');
            str = str.Replace(']', ')');
            return str;
        }

        /// <summary>
        /// Writes dt cell by cell from row r and column c as text; only row 3 of exam-type columns
        /// (full marks) is turned into a number with one decimal, so test columns keep their full
        /// marks as text.
        /// </summary>
        public void setRange(DataTable dt, int r, int c, ExcelWorksheet workSheet)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                for (int k = 0; k < dt.Columns.Count; k++)
                {
                    workSheet.Cells[r + i, c + k].Value = dt.Rows[i][k].ToString();
                    if (dt.Columns[k].ColumnName.Contains("exam") && i == 3)
                    {
                        if (dt.Rows[i][k].ToString() != "" && dt.Rows[i][k].ToString() != "-")
                        {
                            //数可化
                            workSheet.Cells[r + i, c + k].Value = double.Parse(dt.Rows[i][k].ToString());
                            //指定フォーマット
                            workSheet.Cells[r + i, c + k].Style.Numberformat.Format = "0.0";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The public wrappers differ only in the output type they pass to
        /// createOverallResults_Common.
        /// </summary>
        public bool createOverallResults_Score_Exam(string tmpFileName, string outputFileDir, Int64 dataunitId, string choiceXmlPass)
        {
            return this.createOverallResults_Common(tmpFileName, outputFileDir, dataunitId, Enum_OutputType.Score, choiceXmlPass);
        }
        public bool createOverallResults_Rank_Exam(string tmpFileName, string outputFileDir, Int64 dataunitId, string choiceXmlPass)
        {
            return this.createOverallResults_Common(tmpFileName, outputFileDir, dataunitId, Enum_OutputType.Rank, choiceXmlPass);
        }
        public bool createOverallResults_Deviation_Exam(string tmpFileName, string outputFileDir, Int64 dataunitId, string choiceXmlPass)
        {
            return this.createOverallResults_Common(tmpFileName, outputFileDir, dataunitId, Enum_OutputType.Deviation, choiceXmlPass);
        }
        public bool createOverallResults_Score_Self_Test(string tmpFileName, string outputFileDir, Int64 dataunitId, string choiceXmlPass)
        {
            return this.createOverallResults_Common(tmpFileName, outputFileDir, dataunitId, Enum_OutputType.Score_Self, choiceXmlPass);
        }
    }
}
