/*
 * Builds score frequency distribution workbooks from an Excel template, one workbook per test, and
 * can hand the saved file to Google Drive or Teams upload helpers. createFrequencyReport_Exam
 * walks the child tests of one data unit, copies the template to a fresh temp file for each, and
 * calls createFrequencyReport_Test, which fills a whole-population sheet, then copies a template
 * sheet once per year/class and once per examinee property value. Every statistic comes from the
 * shared reportItemCreator, whose parent data unit must be set to the test before its queries run.
 * The helpers in the chart region edit the chart XML directly, finding nodes by fixed paths and
 * child positions in the template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Drawing;
using System.Xml;
using OfficeOpenXml.Drawing.Chart;
using Definition;
using GoogleApiCore;
using Core;
using System.Windows.Forms.DataVisualization.Charting;
using Definition.QuestionSetting;
using System.Threading.Tasks;

namespace ReportCreatorBL
{
    /// <summary>
    /// Holds its connection data, entities and upload settings for one run; the score-band loops in
    /// this class all use the same pAllocation and diffValue, so every sheet gets matching rows
    /// starting at row 9.
    /// </summary>
    class OutputReportCreator_Frequency
    {
        /// <summary>
        /// Every count, average and frequency goes through this object, so its setParentDataunitId
        /// must point at the test being written before any sheet is filled.
        /// </summary>
        public ReportItemCreator reportItemCreator;
        long DataUnitId;
        string DataunitName;
        public string outPutFileName;//=試験名
        public string customSheetInfoDirectoryPath;//=出力フォルダのパス
        public string ExamName = ""; // EZYボタンの処理を追加
        DataunitEntity dataUnitEntity;
        DataTable ExamineeDt;
        string connectionString_Master;
        SheetInfoEntity sheetInfoEntity;
        Core.BaseDAO.DBType dbType_Master;
        Dictionary<long, string> directoryPathDictionary;
        string connectionString_SheetInfo;
        Core.BaseDAO.DBType dbType_SheetInfo;
        /// <summary>
        /// These names must match the sheets in the template file; the name of the whole-population
        /// sheet also appears inside the formulas written to the template sheets.
        /// </summary>
        private const string workSheetName_all = "全体";
        private const string workSheetName_tmp = "tmp";
        private const string workSheetName_tmp2 = "tmp (2)";

        // アップロード用パラメータ
        public Dictionary<string, string> TestFolderDict;
        public string AppDispName;       // TeamsのOAuth認証に使用する表示
        /// <summary>
        /// Used only when createFrequencyReport_Test gets a Google Classroom or Teams upload type.
        /// </summary>
        public ReportUploader Uploader;
        public ReportUploadEntity UploaderEntity;
        /// <summary>
        /// Starts empty in the constructor and is handed to the Google Drive upload call, which can
        /// add tasks to it; the caller waits on it, not this class.
        /// </summary>
        public List<Task> UploadTaskList;

        // アップロード用パラメータの追加と、「自己採点シート」帳票出力をしない場合の対応
        public OutputReportCreator_Frequency(ReportItemCreator reportItemCreator, long DataUnitId, string DataunitName, string outPutFileName, string customSheetInfoDirectoryPath, DataunitEntity dataUnitEntity, DataTable ExamineeDt, string connectionString_Master, SheetInfoEntity sheetInfoEntity, Core.BaseDAO.DBType dbType_Master, Dictionary<long, string> directoryPathDictionary, string connectionString_SheetInfo, Core.BaseDAO.DBType dbType_SheetInfo, Dictionary<string, string> testFolderDict, string AppDispName, ReportUploader Uploader, ReportUploadEntity UploaderEntity)
        {
            // Only stores the arguments; no file, database or upload work happens until a report
            // method is called.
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
            this.TestFolderDict = testFolderDict;
            this.AppDispName = AppDispName;
            this.Uploader = Uploader;
            this.UploaderEntity = UploaderEntity;
            this.UploadTaskList = new List<Task>();
        }

        /// <summary>
        /// setValue_PropertyOrYearClass handles property and yearClass; any other value leaves row
        /// 5 and column B as they were copied from the template sheet.
        /// </summary>
        public enum Enum_CorrectType
        {
            all = 1,
            property = 2,
            yearClass = 3
        }

        #region 得点度数分布表出力

        /// <summary>
        /// Writes one workbook per child test into its own subfolder of outputFileDir. Returns
        /// false when no child test passes the filters, and stops at the first test that fails,
        /// returning that false.
        /// </summary>
        public bool createFrequencyReport_Exam(string tmpFileName, string outputFileDir, int diffValue, string choiceXmlPass)
        {
            var retResult = false;

            // The child list leaves out self-scoring sheet units, so those are never reported
            // here.
            var testDataunitIdList = this.dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(this.DataUnitId, this.dataUnitEntity);

            // Folder names already used in this run, so two tests whose names become the same safe
            // name still get separate folders.
            List<string> usedOutputFileDirNameList = new List<string>();
            foreach (var testDataunitId in testDataunitIdList)
            {
                // データなしは読み込まない。
                var count = ScannedDataEntityUseDataUnit.GetReadCount(this.connectionString_Master, testDataunitId, Core.BaseDAO.DBType.SQLite);
                // Tests with no scanned sheets are skipped before any file work.
                if (count < 1) continue;

                // 自己採点シート以外で模範解答がないテストは、帳票出力しない
                if (!Definition.QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, testDataunitId, Core.BaseDAO.DBType.SQLite) &&
                    (dataUnitEntity.GetOptionValue(DataUnitId, "科目").ToString() != "自己採点シート"))
                {
                    // The subject check reads the option of the parent unit (DataUnitId), not of
                    // the child, so one subject value decides for every child test.
                    continue;
                }

                // GetTempFileName creates an empty file, which is why the copy below has to allow
                // overwriting.
                var tmpFileName_Test = Path.GetTempFileName();

                // createFrequencyReport_Test deletes the file it is given, so each test gets its
                // own copy and the template at tmpFileName is left untouched.
                File.Copy(tmpFileName, tmpFileName_Test, true);
                // Points the shared creator at this test; every query made by
                // createFrequencyReport_Test depends on this being set first.
                this.reportItemCreator.setParentDataunitId = testDataunitId;
                var testName = this.reportItemCreator.GetTestName(testDataunitId);
                testName = Normalization.ToSafetyNameWithoutBackQuart(testName);                
                var outputFileDir_Test = System.IO.Path.Combine(outputFileDir, testName);                
                // Gives the folder a new name when the same path is already in
                // usedOutputFileDirNameList.
                outputFileDir_Test = Normalization.editSameFolderName(outputFileDir_Test, outputFileDir_Test, usedOutputFileDirNameList, 2); // 採点者における同名のフォルダ作成エラーの対策

                usedOutputFileDirNameList.Add(outputFileDir_Test);
                if (!Directory.Exists(outputFileDir_Test))
                {
                    Directory.CreateDirectory(outputFileDir_Test);
                }
                // No upload is done from this path, because the upload type is always none.
                retResult = createFrequencyReport_Test(tmpFileName_Test, outputFileDir_Test, testDataunitId, diffValue, ReportUploadDefs.uploadTypeEnum.none, choiceXmlPass);
                if (!retResult)
                {
                    break;
                }
            }

            return retResult;
        }

        /// <summary>
        /// Fills the template at tmpFileName for one test and saves it as "&lt;test
        /// name&gt;_得点度数分布表.xlsx" in outputFileDir, then uploads it if asked. Returns true only
        /// when every step succeeds. Any exception is written to a log folder and gives false. The
        /// temp file is deleted in all cases, including the early return when nobody attended.
        /// </summary>
        public bool createFrequencyReport_Test(string tmpFileName, string outputFileDir, long dataunitId, int diffValue, ReportUploadDefs.uploadTypeEnum upTypeEnum, string choiceXmlPass)
        {
            var retResult = false;
            // These two values are not read later in this method.
            var sheetNum = this.dataUnitEntity.getSheetNum(dataunitId);
            var sheetInfoRow = this.sheetInfoEntity.GetSheet(sheetNum);

            try
            {
                List<long> attendingExamineeIdList = this.reportItemCreator.GetExamineeIdList_Attending();
                if (attendingExamineeIdList.Count == 0)
                {
                    // With no attending examinees nothing is written and the method returns false;
                    // the finally block still deletes the temp file.
                    return retResult;
                }

                // One-row condition table passed as the filter to the creator queries; the test
                // key is a fixed label, and the property name column is filled later for each
                // property.
                DataTable condition1Dt = new DataTable();
                condition1Dt.Columns.Add("テスト");
                condition1Dt.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                DataRow dr = condition1Dt.NewRow();
                dr["テスト"] = "テスト1";
                condition1Dt.Rows.Add(dr);

                //得点分布用
                DataTable condition1Dt_property = new DataTable();
                // Second condition table used to look up property names and values; its property
                // name and value cells are rewritten inside the loops below.
                condition1Dt_property.Columns.Add("テスト");
                condition1Dt_property.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                condition1Dt_property.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                dr = condition1Dt_property.NewRow();
                dr["テスト"] = "テスト1";
                dr[ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性1";
                condition1Dt_property.Rows.Add(dr);

                // The list is indexed at [2] further down, so it must have at least three entries
                // whenever year/class rows exist, or the lookup throws and the catch returns
                // false.
                List<string> propertyNameList = this.reportItemCreator.GetExamineeKeyPropertyNameList();

                // Full marks for the test; this sets the top score band and which template sheet
                // is used.
                decimal pAllocation = this.reportItemCreator.GetPointAllocation_Test(condition1Dt);
                string testName = this.reportItemCreator.GetTestName(dataunitId);

                // 使用不可(「\ / : * ? " < > | 」)文字の置換
                string safetyTestName = Normalization.ToSafetyNameWithoutBackQuart(testName);
                // Square brackets are replaced with parentheses as well, on top of the safe-name
                // step.
                safetyTestName = safetyTestName.Replace("[", "(");
                safetyTestName = safetyTestName.Replace("]", ")");                
                // ファイル名作成
                var outputFilePath = System.IO.Path.Combine(outputFileDir, safetyTestName + "_得点度数分布表.xlsx");

                // The package works on the temp copy; the result is saved under a new name with
                // SaveAs, so the temp copy itself is not changed.
                FileInfo fi = new FileInfo(tmpFileName);
                //一時ファイルを開く
                using (ExcelPackage xlsPackage = new ExcelPackage(fi))
                {
                    // Sheet names already taken; new year/class and property sheets are renamed to
                    // avoid these.
                    var exceptWorkSheetName = new List<string>(); // 各クラス・各属性テストの変更ワークシートの除外するテスト名
                    // Adds year and class columns that are filled for each row of
                    // yearClassValueCountDt.
                    var condition1Dt_score = condition1Dt.Copy();
                    condition1Dt_score.Columns.Add(ReportItemCreator.GetColumnName_YearValue());
                    condition1Dt_score.Columns.Add(ReportItemCreator.GetColumnName_ClassValue());
                    List<string> questionNoList = this.reportItemCreator.GetQuestionNumberListForErrata(condition1Dt);
                    // 満点が1なら、さらに変更ワークシートで表示
                    string workSheetName = workSheetName_tmp;
                    // A test worth one point uses the second template sheet, and the band width is
                    // not changed.
                    if (pAllocation == 1)
                    {
                        workSheetName = workSheetName_tmp2;
                    }
                    // 満点がdiffValue以下なら、diffValue/2で得点範囲を設定
                    else if (pAllocation <= diffValue)
                    {
                        // Halves the band width when full marks are at most diffValue; for example
                        // full marks 10 with diffValue 10 gives width 5, so the bands are 5–10 and
                        // 0–5. Integer division: diffValue 1 becomes 0, and the band loops then
                        // never end.
                        diffValue /= 2;
                        workSheetName = workSheetName_tmp;
                    }
                    // The template sheet is filled before any copies are made, so each copy gets
                    // its band labels, formulas, borders and resized chart.
                    setTmpValue(xlsPackage, condition1Dt, workSheetName, testName, diffValue, pAllocation, dataunitId);
                    exceptWorkSheetName.Add(workSheetName);
                    // The whole-population sheet must use the same diffValue as the template,
                    // because the template's column D formulas read the same row numbers from it.
                    setAllValue(xlsPackage, condition1Dt, workSheetName_all, testName, diffValue, pAllocation, dataunitId);
                    exceptWorkSheetName.Add(workSheetName_all);

                    // Each row is one year/class pair and gets its own copied sheet.
                    DataTable yearClassValueCountDt = this.reportItemCreator.GetYearClassValueCount();
                    if (null != yearClassValueCountDt && yearClassValueCountDt.Rows.Count > 0)
                    {
                        List<string> yearClassNameNList = new List<string>();
                        yearClassNameNList.Add(propertyNameList[2]);
                        foreach (DataRow row in yearClassValueCountDt.Rows)
                        {
                            string yearClassDispName = row["Year"].ToString() + "年" + row["Class"].ToString() + "組";

                            // Only row 0 of the condition copy is overwritten on each pass, so
                            // each year/class is queried with a fresh filter.
                            condition1Dt_score.Rows[0][ReportItemCreator.GetColumnName_YearValue()] = row["Year"].ToString();
                            condition1Dt_score.Rows[0][ReportItemCreator.GetColumnName_ClassValue()] = row["Class"].ToString();
                            List<long> scoredRecordExamineeIdList = this.reportItemCreator.GetExamineeIdList_Attending_OrderByScore_YearClass(condition1Dt_score);

                            var resultWorkSheetName_yearClass = yearClassDispName;
                             resultWorkSheetName_yearClass = Normalization.ToSafetyNameExcelWorkSheet(resultWorkSheetName_yearClass);
                            // When the name is already taken, editSameWorkSheetName builds a
                            // different one; it is then added to the list so later sheets avoid it
                            // too.
                            resultWorkSheetName_yearClass = Normalization.editSameWorkSheetName(resultWorkSheetName_yearClass, resultWorkSheetName_yearClass, exceptWorkSheetName, 2);
                            exceptWorkSheetName.Add(resultWorkSheetName_yearClass);
                            // Copies the chosen template sheet and fills the class's counts into
                            // row 5 and its frequencies into column B.
                            setValue_PropertyOrYearClass(xlsPackage, condition1Dt_score, resultWorkSheetName_yearClass, diffValue, pAllocation, Enum_CorrectType.yearClass, workSheetName);
                        }
                    }

                    DataSet ds = new DataSet();
                    // The XML file at choiceXmlPass gives the property numbers that get a sheet
                    // each.
                    ds.ReadXml(choiceXmlPass);
                    // Each number es picks the property key "属性" + es used in the filters below.
                    List<int> eslist = OutputReportCreator.GetPropertyNumList(ds);

                    foreach (int es in eslist)
                    {
                        // The lookup table and the score table are both set to the same property
                        // key so the title and the statistics refer to the same property.
                        condition1Dt_property.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + es.ToString();
                        // The number of values this property has; the values are then addressed as
                        // "属性値1" to "属性値N".
                        int propertyValueCount = this.reportItemCreator.GetPropertyValueCount(condition1Dt_property);

                        DataTable condition1Dt_score_property = condition1Dt.Copy();
                        condition1Dt_score_property.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                        condition1Dt_score_property.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + es.ToString();
                        // For a property with three values this runs with "属性値1", "属性値2" and
                        // "属性値3", making three sheets.
                        for (int j = 0; j < propertyValueCount; j++)
                        {
                            // Both tables are set to the same value key, because one gives the
                            // sheet title and the other the statistics.
                            condition1Dt_property.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (j + 1).ToString();
                            condition1Dt_score_property.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (j + 1).ToString();

                            var propertyNameTitle = this.reportItemCreator.GetNamelistPropertyName(condition1Dt_property);
                            var propertyValueTitle = this.reportItemCreator.GetPropertyValue(condition1Dt_property);
                            string propertyAndTitle = propertyNameTitle + "（" + propertyValueTitle + "）";
                            // The sheet name is "<property name>（<value>）" and is then made valid
                            // for Excel and unique.
                            string resultWorkSheetName_property = propertyNameTitle + "（" + propertyValueTitle + "）"; // 属性+属性値の表現

                            resultWorkSheetName_property = Normalization.ToSafetyNameExcelWorkSheet(resultWorkSheetName_property);
                            resultWorkSheetName_property = Normalization.editSameWorkSheetName(resultWorkSheetName_property, resultWorkSheetName_property, exceptWorkSheetName, 2);
                            exceptWorkSheetName.Add(resultWorkSheetName_property);
                            // Property sheets are copied from the same template sheet as the
                            // year/class sheets.
                            setValue_PropertyOrYearClass(xlsPackage, condition1Dt_score_property, resultWorkSheetName_property, diffValue, pAllocation, Enum_CorrectType.property, workSheetName);
                        }
                    }
                    //一時ワークシート削除
                    xlsPackage.Workbook.Worksheets.Delete(workSheetName_tmp);
                    // Both template sheets are deleted even though only one was filled; the copies
                    // keep their own cells, and their formulas that reference the whole-population
                    // sheet stay valid because that sheet is kept.
                    xlsPackage.Workbook.Worksheets.Delete(workSheetName_tmp2);
                    // Selects the sheet at index 1 of those left after the deletions, so the file
                    // opens on it.
                    xlsPackage.Workbook.Worksheets[1].Select();
                    FileInfo newFile = new FileInfo(outputFilePath);
                    // Written to outputFilePath; an existing file of the same name is replaced by
                    // SaveAs.
                    xlsPackage.SaveAs(newFile);
                }

                // 今回の帳票出力におけるGoogleドライブへアップロードする処理を行う
                if (upTypeEnum == ReportUploadDefs.uploadTypeEnum.googleClassroom && TestFolderDict != null)
                {
                    // The folder map must have this key, or the lookup throws and the catch
                    // returns false.
                    var ResultFolderID = TestFolderDict["全体成績資料"];
                    // The target subfolder is named from the test start date in "yyyy年M月d日" form,
                    // a space and the test name, inside the results folder.
                    var averateFolderID = this.Uploader.GetDriveFolderID(DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年M月d日") + " " + reportItemCreator.GetTestName(dataunitId), ResultFolderID);
                    // The upload is only queued on UploadTaskList; this method does not wait for
                    // it.
                    this.Uploader.isUploadReport_all(outputFilePath, averateFolderID, this.UploadTaskList, "0");
                }
                else if(upTypeEnum == ReportUploadDefs.uploadTypeEnum.microsoftTeams)
                {
                    // Teams uploads read from a separate "upload" subfolder next to the saved
                    // workbook.
                    var uploadDir = Path.Combine(outputFileDir, "upload"); // teamsへアップロードするためのディレクトリ
                    if (!Directory.Exists(uploadDir))
                        Directory.CreateDirectory(uploadDir);

                    var teamsuploadPath = Path.Combine(uploadDir, Path.GetFileName(outputFilePath));
                    // The copy overwrites an existing file of the same name in "upload", so
                    // rerunning into the same output folder replaces it.
                    File.Copy(outputFilePath, teamsuploadPath, true);

                    // One upload is requested for each teacher submission row, using that row's
                    // driveId and itemId.
                    var upDataRow = UploaderEntity.getSubmissionDataRow_teacher();
                    foreach (var dr_sub in upDataRow)
                    {
                        this.Uploader.GetUploadFileTaskList_Teams(teamsuploadPath, dr_sub.Field<string>("driveId"), dr_sub.Field<string>("itemId"), Path.GetFileName(teamsuploadPath));
                    }
                }

                // Only reached when saving and any upload setup finished without throwing.
                retResult = true;
            }
            catch (Exception ex)
            {
                // Logs go to "Log" under the configured save root, or under the Desktop when that
                // root is missing or not an existing folder.
                var outputExceptionDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (outputExceptionDir == null || !Directory.Exists(outputExceptionDir))
                {
                    outputExceptionDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputExceptionDir = Path.Combine(outputExceptionDir, "Log");

                // The exception is logged and not rethrown; the caller sees only false.
                Core.OutputException.OutputExceptionFile(ex, outputExceptionDir, true);
            }
            finally
            {
                if (File.Exists(tmpFileName))
                {
                    // Runs on every path, so callers must pass a copy they no longer need, as
                    // createFrequencyReport_Exam does.
                    File.Delete(tmpFileName);//一時ファイルを消す
                }
            }

            return retResult;
        }

        /// <summary>
        /// Fills the whole-population sheet: first the shared layout and summary via setTmpValue,
        /// then one frequency count per score band into column B starting at row 9.
        /// </summary>
        private void setAllValue(
            ExcelPackage xlsPackage,
            DataTable dt,
            string workSheetName,
            string testName,
            int diffValue,
            decimal pAllocation,
            long dataunitId)
        {
            ExcelWorksheet worksheet1 = null;
            // The copy gets band columns max, min and the two comparison signs that
            // GetFrequencyCount_Test reads as its band filter.
            var dt_score = dt.Copy();
            dt_score.Columns.Add("max");
            dt_score.Columns.Add("min");
            dt_score.Columns.Add("maxSign");
            dt_score.Columns.Add("minSign");
            // Writes labels, formulas and the chart layout first; the counts below overwrite the
            // zero placeholders in column B.
            setTmpValue(xlsPackage, dt, workSheetName, testName, diffValue,pAllocation, dataunitId);

            worksheet1 = xlsPackage.Workbook.Worksheets[workSheetName];
            // Bands start at row 9, the same first row setTmpValue uses.
            int range = 9;
            // Only the top band uses "<=" on its upper bound, so full marks are counted there.
            dt_score.Rows[0]["maxSign"] = "<=";
            dt_score.Rows[0]["minSign"] = ">=";
            // Walks down from full marks in steps of diffValue; full marks 25 and diffValue 10
            // give bands 15–25, 5–15 and 0–5 in rows 9, 10 and 11. pAllocation is cast to int, so
            // 9.5 starts at 9.
            for (var i = (int)pAllocation; i > 0; i = i - diffValue)
            {
                dt_score.Rows[0]["max"] = i;
                // The lowest band is cut off at zero, so a score can't fall below it.
                int min = i - diffValue;
                if (min < 0)
                    min = 0;
                dt_score.Rows[0]["min"] = min;
                //2,7
                ((ExcelRangeBase)worksheet1.Cells[range, 2]).Value = this.reportItemCreator.GetFrequencyCount_Test(dt_score);
                // From the second band on the upper bound is strict, so a score on a boundary,
                // such as 15, is counted only in the higher band.
                dt_score.Rows[0]["maxSign"] = "<";
                range++;
            }
        }

        /// <summary>
        /// Fills the shared layout of a sheet: summary statistics in row 4, test name and date at
        /// the top, one labelled row per score band from row 9, the percentage formulas, borders
        /// and the hidden column F values, then sizes the chart to the number of bands.
        /// </summary>
        private void setTmpValue(
            ExcelPackage xlsPackage,
            DataTable dt,
            string workSheetName,
            string testName,
            int diffValue,
            decimal pAllocation,
            long dataunitId)
        {
            ExcelWorksheet worksheet1 = null;
            // The name must exist in the template; the chart code below also expects the sheet to
            // hold a bar chart as its first drawing.
            worksheet1 = xlsPackage.Workbook.Worksheets[workSheetName];
            ((ExcelRangeBase)worksheet1.Cells[4, 3]).Value = this.reportItemCreator.GetExamineeCount_Test(dt);
            ((ExcelRangeBase)worksheet1.Cells[4, 4]).Value = this.reportItemCreator.GetAverage_Test(dt);
            ((ExcelRangeBase)worksheet1.Cells[4, 5]).Value = this.reportItemCreator.GetMaximumScore_Test(dt);
            ((ExcelRangeBase)worksheet1.Cells[4, 6]).Value = this.reportItemCreator.GetMinimumScore_Test(dt);
            ((ExcelRangeBase)worksheet1.Cells[4, 7]).Value = this.reportItemCreator.GetStandardDiviation_Test(dt);
            ((ExcelRangeBase)worksheet1.Cells[2, 11]).Value = "実施日：" + DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年MM月dd日");
            ((ExcelRangeBase)worksheet1.Cells[1, 8]).Value = testName;
            // Template sheets have one more bordered column, D, for the whole-population
            // percentage.
            int rightLastCol = 3;
            if (workSheetName == workSheetName_tmp || workSheetName == workSheetName_tmp2)
            {
                rightLastCol = 4;
            }
            else if (workSheetName == workSheetName_all)
            {
                rightLastCol = 3;
            }
            // range is the next row to write and rangeCount the number of bands; both are used
            // after the loop to size the chart.
            int range = 9;
            int rangeCount = 0;

            // Column F gets 0.5, 1.5, 2.5 and so on in white text; on copied sheets these become
            // the y values of the scatter series, so each point sits in the middle of its band.
            double rowHeightValue = 0.5;
            for (var i = (int)pAllocation; i > 0; i = i - diffValue)
            {
                // The column A label is the band's lower bound followed by "～", for example "15～".
                int min = i - diffValue;
                if (min < 0)
                    min = 0;
                ((ExcelRangeBase)worksheet1.Cells[range, 1]).Value = min.ToString() + "～";
                ((ExcelRangeBase)worksheet1.Cells[range, 1]).Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                ((ExcelRangeBase)worksheet1.Cells[range, 2]).Value = 0; // excelへの設定処理時間短縮のため
                // On template sheets column C divides by C5, where copies write the group's
                // examinee count, and column D shows the same row from the whole-population sheet.
                // On that sheet column C divides by its own count in C4.
                if (workSheetName == workSheetName_tmp || workSheetName == workSheetName_tmp2)
                {
                    ((ExcelRangeBase)worksheet1.Cells[range, 3]).Formula = "IFERROR(B" + range.ToString() + "/$C$5, 0)";
                    ((ExcelRangeBase)worksheet1.Cells[range, 4]).Formula = "=全体!C" + range.ToString();
                    // 能動的なもののみ設定 // excelへの設定処理時間短縮のため
                    ((ExcelRangeBase)worksheet1.Cells[range, 3]).Style.Numberformat.Format = "0.0%";
                    ((ExcelRangeBase)worksheet1.Cells[range, 4]).Style.Numberformat.Format = "0.0%";
                }
                else if (workSheetName == workSheetName_all)
                {
                    ((ExcelRangeBase)worksheet1.Cells[range, 3]).Formula = "IFERROR(B" + range.ToString() + "/$C$4, 0)";
                    // 能動的なもののみ設定 // excelへの設定処理時間短縮のため
                    ((ExcelRangeBase)worksheet1.Cells[range, 3]).Style.Numberformat.Format = "0.0%";
                }

                ((ExcelRangeBase)worksheet1.Cells[range, 6]).Value = rowHeightValue;
                ((ExcelRangeBase)worksheet1.Cells[range, 6]).Style.Font.Color.SetColor(Color.FromArgb(255, 255, 255));
                // Rises by one per band, matching the band's row offset from row 9.
                rowHeightValue++;

                //セルの枠線
                var rng = worksheet1.Cells[range, 1, range, rightLastCol];
                // Borders are drawn from column A to rightLastCol for each band row.
                rng.Style.Border.Top.Style = ExcelBorderStyle.Thin;
                rng.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                rng.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                rng.Style.Border.Right.Style = ExcelBorderStyle.Thin;

                range++;
                rangeCount++;
            }

            // Casts the first drawing to a bar chart; the template must have one there.
            ExcelBarChart chart = (ExcelBarChart)worksheet1.Drawings[0];            
            if (workSheetName == workSheetName_tmp || workSheetName == workSheetName_tmp2)
            {
                // Passes the band count to SetPlotAreaMax on template sheets, so copied charts
                // match their number of rows.
                SetPlotAreaMax(chart, rangeCount.ToString());
            }
            else if (workSheetName == workSheetName_all)
            {
                // The whole-population chart plots band labels from column A and percentages from
                // column C, for rows 9 to the last band row.
                chart.Series[0].XSeries = workSheetName + "!$A$9:$A$" + (range - 1).ToString();
                chart.Series[0].Series = workSheetName + "!$C$9:$C$" + (range - 1).ToString();
            }

            // Height is 20 points for each row after row 4; for 10 bands range ends at 19, giving
            // 20 × 15 = 300.
            var chartHeightValue = 20 * (range - 4);
            // ワークシートのグラフの高さ設定
            worksheet1.Drawings[0].SetSize(450, chartHeightValue);
            // Fixed offsets are turned into fractions of the chart height; with height 300 the
            // plot area starts at 62/300 ≈ 0.21 and is 200/300 ≈ 0.67 high.
            var plotareayAreaLayoutYvalue = 62.0/ chartHeightValue;
            var plotareayAreaLayoutHvalue = (20 * rangeCount) / (double)chartHeightValue;
            // The x and width fractions are fixed; only y and height follow the band count.
            SetPlotAreaSize(chart, "4.2533369826097941E-2", plotareayAreaLayoutYvalue.ToString(), "0.857", plotareayAreaLayoutHvalue.ToString());
            var plotareayTitleLayoutXvalue = 30.0/ chartHeightValue;
            // The axis title position uses the fraction 30 / chart height.
            SetPlotAreaTitle(chart, "0.45235768375842972", plotareayTitleLayoutXvalue.ToString());

            //3行目				
            var rng3 = worksheet1.Cells[3, 1, 3, 7];
            // Fills the header row 3 across columns A to G, and row 8 up to rightLastCol, in light
            // gray.
            rng3.Style.Fill.PatternType = ExcelFillStyle.Solid;
            rng3.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
            //8行目
            var rng8 = worksheet1.Cells[8, 1, 8, rightLastCol];
            rng8.Style.Fill.PatternType = ExcelFillStyle.Solid;
            rng8.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
            //A列
            var rnga = worksheet1.Cells[9, 1, range - 1, 1];
            rnga.Style.Fill.PatternType = ExcelFillStyle.Solid;
            rnga.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
            // Puts the cursor at A1 so the copies and the saved file open at the top.
            worksheet1.View.SelectedRange = "A1";
            worksheet1.DefaultRowHeight = 14;
        }

        /// <summary>
        /// Copies the template sheet under a new name, writes the group's summary into row 5 and
        /// its band counts into column B, then points the copied chart at the new sheet.
        /// </summary>
        private void setValue_PropertyOrYearClass(ExcelPackage xlsPackage, DataTable dt, string workSheetName, int diffValue, decimal pAllocation, Enum_CorrectType enum_cType, string tmpWorkSheetName)
        {
            ExcelWorksheet worksheet1 = null;
            // Band filter columns are added to a copy, so the caller's condition table keeps only
            // its group keys.
            DataTable dt_score = dt.Copy();
            dt_score.Columns.Add("max");
            dt_score.Columns.Add("min");
            dt_score.Columns.Add("maxSign");
            dt_score.Columns.Add("minSign");
            // The template must already be filled by setTmpValue, because the copy takes its
            // formulas, labels and chart.
            ExcelWorksheet wsTmp = xlsPackage.Workbook.Worksheets[tmpWorkSheetName];
            // Adding with a source sheet copies its cells and drawings, so the new sheet starts
            // with the template chart.
            worksheet1 = xlsPackage.Workbook.Worksheets.Add(workSheetName, wsTmp);
            // Row 5 holds the group's summary and is what column C's percentage formulas divide
            // by.
            switch (enum_cType)
            {
                case Enum_CorrectType.property:
                    worksheet1.Cells[5, 1].Value = this.reportItemCreator.GetPropertyValue(dt);
                    worksheet1.Cells[5, 3].Value = this.reportItemCreator.GetExamineeCount_TestxPropertyValue(dt);
                    worksheet1.Cells[5, 4].Value = this.reportItemCreator.GetAverage_TestPropertyValue(dt);
                    worksheet1.Cells[5, 5].Value = this.reportItemCreator.GetMaximumScore_TestxPropertyValue(dt);
                    worksheet1.Cells[5, 6].Value = this.reportItemCreator.GetMinimumScore_TestxPropertyValue(dt);
                    worksheet1.Cells[5, 7].Value = this.reportItemCreator.GetStandardDiviation_TestxPropertyValue(dt);
                    break;
                case Enum_CorrectType.yearClass:
                    // For year/class sheets the label in A5 is the sheet name itself.
                    worksheet1.Cells[5, 1].Value = workSheetName;
                    worksheet1.Cells[5, 3].Value = this.reportItemCreator.GetExamineeCount_Attending_YearClass(dt);
                    worksheet1.Cells[5, 4].Value = this.reportItemCreator.GetAverage_TestYearClass(dt);
                    worksheet1.Cells[5, 5].Value = this.reportItemCreator.GetMaximumScore_TestxYearClass(dt);
                    worksheet1.Cells[5, 6].Value = this.reportItemCreator.GetMinimumScore_TestxYearClass(dt);
                    worksheet1.Cells[5, 7].Value = this.reportItemCreator.GetStandardDiviation_TestxYearClass(dt);
                    break;
            }
            // Starts at row 9 and uses the same band steps as setTmpValue, so counts line up with
            // the copied labels.
            int range = 9;
            dt_score.Rows[0]["maxSign"] = "<=";
            dt_score.Rows[0]["minSign"] = ">=";
            // Same descending bands as setAllValue: the top band includes full marks and the lower
            // bands exclude their upper bound.
            for (var i = (int)pAllocation; i > 0; i = i - diffValue)
            {
                dt_score.Rows[0]["max"] = i;
                int min = i - diffValue;
                if (min < 0)
                    min = 0;
                dt_score.Rows[0]["min"] = min;
                switch (enum_cType)
                {
                    case Enum_CorrectType.property:
                        ((ExcelRangeBase)worksheet1.Cells[range, 2]).Value = this.reportItemCreator.GetFrequencyCount_TestxPropertyValue(dt_score);
                        break;
                    case Enum_CorrectType.yearClass:
                        ((ExcelRangeBase)worksheet1.Cells[range, 2]).Value = this.reportItemCreator.GetFrequencyCount_TestxYearClass(dt_score);
                        break;
                }
                range++;
                // After the first pass every band uses "<" as its upper bound.
                dt_score.Rows[0]["maxSign"] = "<";
            }
            ExcelBarChart chart = (ExcelBarChart)worksheet1.Drawings[0];
            // The bar series takes the whole-population sheet name as its header and plots column
            // D, the whole-population percentages, against the band labels.
            chart.Series[0].Header = workSheetName_all;
            // The sheet name is quoted in these formula references because generated names can
            // hold spaces or parentheses.
            chart.Series[0].XSeries = "'" + workSheetName + "'!$A$9:$A$" + (range - 1).ToString();
            chart.Series[0].Series = "'" + workSheetName + "'!$D$9:$D$" + (range - 1).ToString();
            // The scatter series in the template gets its title from C8, x values from column C,
            // the group's percentages, and y values from column F, the band midpoints written by
            // setTmpValue.
            SetChartSeries(chart, "'" + workSheetName + "'!$C$8", "'" + workSheetName + "'!$C$9:$C$" + (range - 1).ToString(), "'" + workSheetName + "'!$F$9:$F$" + (range - 1).ToString());
        }
        #endregion

        #region グラフ操作
        /// <summary>
        /// Overwrites the manual layout of the plot area; the values are fractions of the chart
        /// size passed as text.
        /// </summary>
        private static void SetPlotAreaSize(ExcelChart chart, string x, string y, string w, string h)
        {
            XmlDocument xml = chart.ChartXml;
            // The drawing namespace "a" is looked up from the package, and "c" is taken from the
            // chart document's root so XPath can use both prefixes.
            string ns = chart.WorkSheet.Drawings.NameSpaceManager.LookupNamespace("a");
            string defaultNS = xml.DocumentElement.NamespaceURI;
            XmlNamespaceManager ns2 = new XmlNamespaceManager(xml.NameTable);
            ns2.AddNamespace("a", ns);
            ns2.AddNamespace("c", defaultNS);
            // Finds the plot area's manualLayout node.
            XmlNode plotArea = chart.ChartXml.SelectSingleNode("c:chartSpace/c:chart/c:plotArea/c:layout/c:manualLayout", ns2);
            // A chart without a manual layout is left unchanged.
            if (plotArea == null) return;

            XmlNodeList list = plotArea.ChildNodes;
            // Child positions 3 to 6 get x, y, w and h in that order; this depends on the child
            // order in the template's layout node.
            list[3].Attributes[0].Value = x;
            list[4].Attributes[0].Value = y;
            list[5].Attributes[0].Value = w;
            list[6].Attributes[0].Value = h;
        }
        /// <summary>
        /// Moves the value axis title by writing into its manual layout; does nothing when that
        /// layout is missing.
        /// </summary>
        private static void SetPlotAreaTitle(ExcelChart chart, string x, string y)
        {
            XmlDocument xml = chart.ChartXml;
            string ns = chart.WorkSheet.Drawings.NameSpaceManager.LookupNamespace("a");
            string defaultNS = xml.DocumentElement.NamespaceURI;
            XmlNamespaceManager ns2 = new XmlNamespaceManager(xml.NameTable);
            ns2.AddNamespace("a", ns);
            ns2.AddNamespace("c", defaultNS);
            // Finds the manual layout of the value axis title.
            XmlNode plotArea = chart.ChartXml.SelectSingleNode("c:chartSpace/c:chart/c:plotArea/c:valAx/c:title/c:layout/c:manualLayout", ns2);
            if (plotArea == null) return;
            XmlNodeList list = plotArea.ChildNodes;
            // Child positions 2 and 3 receive the two values, in that order.
            list[2].Attributes[0].Value = x;
            list[3].Attributes[0].Value = y;

        }
        /// <summary>
        /// Changes the formulas of the first scatter series: title, x values and y values. Stops at
        /// the first missing node, so later parts are left as they were.
        /// </summary>
        private static void SetChartSeries(ExcelChart chart, string titleStr, string xVal, string yVal)
        {
            XmlDocument xml = chart.ChartXml;
            string ns = chart.WorkSheet.Drawings.NameSpaceManager.LookupNamespace("a");
            string defaultNS = xml.DocumentElement.NamespaceURI;
            XmlNamespaceManager ns2 = new XmlNamespaceManager(xml.NameTable);
            ns2.AddNamespace("a", ns);
            ns2.AddNamespace("c", defaultNS);
            // Finds the formula cell of the series title.
            XmlNode plotArea = chart.ChartXml.SelectSingleNode("c:chartSpace/c:chart/c:plotArea/c:scatterChart/c:ser/c:tx/c:strRef/c:f", ns2);
            // If the chart has no scatter series with a title reference, nothing is changed.
            if (plotArea == null) return;
            plotArea.InnerText = titleStr;
            plotArea = chart.ChartXml.SelectSingleNode("c:chartSpace/c:chart/c:plotArea/c:scatterChart/c:ser/c:xVal/c:numRef/c:f", ns2);
            if (plotArea == null) return;
            plotArea.InnerText = xVal;
            plotArea = chart.ChartXml.SelectSingleNode("c:chartSpace/c:chart/c:plotArea/c:scatterChart/c:ser/c:yVal/c:numRef/c:f", ns2);
            if (plotArea == null) return;
            plotArea.InnerText = yVal;
        }
        /// <summary>
        /// Writes max into the first attribute of a node found by fixed child positions under the
        /// plot area: the sixth child, then its second child, then that node's second child.
        /// </summary>
        private static void SetPlotAreaMax(ExcelChart chart, string max)
        {
            XmlDocument xml = chart.ChartXml;
            string ns = chart.WorkSheet.Drawings.NameSpaceManager.LookupNamespace("a");
            string defaultNS = xml.DocumentElement.NamespaceURI;
            XmlNamespaceManager ns2 = new XmlNamespaceManager(xml.NameTable);
            ns2.AddNamespace("a", ns);
            ns2.AddNamespace("c", defaultNS);
            // Finds the plot area node; if it is missing nothing is changed.
            XmlNode plotArea = chart.ChartXml.SelectSingleNode("c:chartSpace/c:chart/c:plotArea", ns2);
            if (plotArea == null) return;
            //barChartにはtitleがない
            XmlNodeList list = plotArea.ChildNodes;
            // Unlike the methods above, a missing child here throws instead of returning.
            XmlNode list5 = list[5];
            XmlNode lc = list5.ChildNodes[1];
            XmlNode targetNode = lc.ChildNodes[1];
            // The value is passed as text, for example the band count "10".
            targetNode.Attributes[0].Value = max;
        }

        /// <summary>
        /// Replaces the line properties of the line-chart series whose index is serieNumber with a
        /// solid fill of the given color, keeping the old line width when one was set.
        /// </summary>
        private static void SetLineColor(ExcelChart chart, System.Drawing.Color color, int serieNumber)
        {
            XmlDocument xml = chart.ChartXml;
            string NSA = chart.WorkSheet.Drawings.NameSpaceManager.LookupNamespace("a");
            string defaultNS = xml.DocumentElement.NamespaceURI;
            XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);

            ns.AddNamespace("a", NSA);
            ns.AddNamespace("c", defaultNS);

            // Picks the series by its c:idx value, not by its position; if none matches, nothing
            // changes.
            XmlNode spPr = chart.ChartXml.SelectSingleNode($"c:chartSpace/c:chart/c:plotArea/c:lineChart/c:ser[c:idx[@val='{serieNumber}']]/c:spPr/a:ln", ns);
            if (spPr == null)
                return;

            // "-9999" marks that the old line had no width attribute.
            string width = "-9999";
            XmlElement lineElement = (XmlElement)spPr;
            if (lineElement.HasAttribute("w"))
                width = lineElement.GetAttribute("w");
            XmlNode parent = spPr.ParentNode;
            // The old line element is removed, and the new one is added as the last child of the
            // same parent.
            parent.RemoveChild(spPr);

            var chartLine = chart.Series[serieNumber];
            var cnt = chartLine.Series.Length;
            XmlNode srgbClr = xml.CreateNode(XmlNodeType.Element, "a:srgbClr", NSA);
            XmlAttribute att = xml.CreateAttribute("val");
            // Color as six hex digits, red then green then blue; a color of 255, 128, 0 gives
            // "FF8000".
            att.Value = $"{color.R:X2}{color.G:X2}{color.B:X2}";
            srgbClr.Attributes.Append(att);

            XmlNode solidFill = xml.CreateNode(XmlNodeType.Element, "a:solidFill", NSA);
            solidFill.AppendChild(srgbClr);

            XmlNode ln = xml.CreateNode(XmlNodeType.Element, "a:ln", NSA);
            // The width attribute is written only if the old line had one.
            if (width != "-9999")
            {
                att = xml.CreateAttribute("w");
                att.Value = width;
                ln.Attributes.Append(att);
            }
            ln.AppendChild(solidFill);

            // The rebuilt line has only the solid fill and the width; any other settings of the
            // old line are dropped.
            parent.AppendChild(ln);

        }
        #endregion
    }
}
