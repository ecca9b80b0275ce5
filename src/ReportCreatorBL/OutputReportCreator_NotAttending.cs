/*
 * Builds an Excel list of the examinees who did not sit each test, filling a template workbook and
 * optionally handing the result to a Google Classroom or Teams upload.
 * createNotAttendingReport_Exam walks the exam's child data units, skips tests without reads or
 * usable settings, gives each remaining test its own temp copy of the template and its own folder,
 * and calls createNotAttendingReport_Test, stopping at the first failure.
 * createNotAttendingReport_Test builds a one-row scratch DataTable, has setValue write the header
 * and one row per non-attending examinee, saves the workbook and then uploads it.
 * reportItemCreator is the shared state: the exam loop points it at each test before the per-test
 * call, and it answers every name and examinee lookup.
 */
using Core;
using Definition;
using GoogleApiCore;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ReportCreatorBL
{
    /// <summary>
    /// 未受験者レポート出力
    /// </summary>
    class OutputReportCreator_NotAttending
    {
        /// <summary>
        /// Supplies test names, examinee id lists and examinee lookups;
        /// createNotAttendingReport_Exam repoints it at each test through setParentDataunitId
        /// before building that test's report.
        /// </summary>
        public ReportItemCreator reportItemCreator;//レポート項目作成
        private Int64 DataUnitId = 0;//データ単位ID
        private string DataunitName;//データ単位名

        public string outPutFileName;//出力ファイル名
        public string ExamName = "";

        public string customSheetInfoDirectoryPath;
       
        private DataunitEntity dataUnitEntity;//データ単位Entity
        private DataTable ExamineeDt;//受験者属性Dt

        private string connectionString_Master;//マスターDB接続文字列
        private SheetInfoEntity sheetInfoEntity;//シート情報Entity
        private Core.BaseDAO.DBType dbType_Master;//マスターDBデータベース種類
        private Dictionary<long, string> directoryPathDictionary;//パスディクショナリ

        private string connectionString_SheetInfo;
        private Core.BaseDAO.DBType dbType_SheetInfo;//シート情報DBデータベース種類

        /// <summary>
        /// The template must contain a worksheet with this name, because setValue looks the target
        /// sheet up by it.
        /// </summary>
        private const string workSheetName_all = "全体";//全体シート名

        //for Teams
        public Dictionary<string, string> TestFolderDict; // key:フォルダ名　value:フォルダID
        public string AppDispName;//CAMS ver.名
        public ReportUploader Uploader;//レポートアップローダ 2022/11/06
        public ReportUploadEntity UploaderEntity;//2022/11/06
        /// <summary>
        /// Starts empty for each instance and is passed to Uploader.isUploadReport_all on the
        /// Google Classroom path.
        /// </summary>
        public List<Task> UploadTaskList;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="reportItemCreator">レポート項目作成</param>
        /// <param name="DataUnitId">データ単位ID</param>
        /// <param name="DataunitName">データ単位名</param>
        /// <param name="outPutFileName">出力ファイル名</param>
        /// <param name="dataUnitEntity">データ単位Entity</param>
        /// <param name="connectionString_Master">マスターDB接続文字列</param>
        /// <param name="dbType_Master">マスターDBデータベース種類</param>
        /// <param name="directoryPathDictionary">パスディクショナリ</param>
        public OutputReportCreator_NotAttending
            (
                ReportItemCreator reportItemCreator
                , Int64 DataUnitId
                , string DataunitName
                , string outPutFileName
                , string customSheetInfoDirectoryPath
                , DataunitEntity dataUnitEntity
                , DataTable ExamineeDt
                , string connectionString_Master
                , SheetInfoEntity sheetInfoEntity
                , Core.BaseDAO.DBType dbType_Master
                , Dictionary<Int64, string> directoryPathDictionary
                , string connectionString_SheetInfo
                , Core.BaseDAO.DBType dbType_SheetInfo
                , Dictionary<string, string> testFolderDict
                , string AppDispName
                , ReportUploader Uploader
                , ReportUploadEntity UploaderEntity
            )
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

            this.TestFolderDict = testFolderDict;
            this.AppDispName = AppDispName;
            this.Uploader = Uploader;
            this.UploaderEntity = UploaderEntity;
            this.UploadTaskList = new List<Task>();
        }

        /// <summary>
        /// 未受験者レポート作成
        /// </summary>
        /// <returns></returns>
        public bool createNotAttendingReport_Exam(string tmpFileName, string outputFileDir)
        {
            // Stays false when there are no child tests or every test is skipped; otherwise it
            // holds the result of the last test processed.
            bool ret = false;
            List<Int64> testIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(this.DataUnitId, this.dataUnitEntity);
            var folder_list = new List<string>();
            foreach (long testId in testIdList)
            {
                int readCount = ScannedDataEntityUseDataUnit.GetReadCount(this.connectionString_Master, testId, Core.BaseDAO.DBType.SQLite);
                // A test is skipped when it has no reads, or when it has no registered question
                // setting and the exam's "科目" option is not "自己採点シート". The option is read from
                // this.DataUnitId, so it gives the same answer for every test in the loop.
                if (readCount < 1 || !(Definition.QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(this.connectionString_Master, testId, Core.BaseDAO.DBType.SQLite)
                    || this.dataUnitEntity.GetOptionValue(this.DataUnitId, "科目").ToString() == "自己採点シート"))
                {
                    continue;
                }
                // Each test needs its own copy because createNotAttendingReport_Test deletes the
                // file it is given in its finally block. Passing tmpFileName directly would delete
                // the template after the first test.
                string newFilename = Path.GetTempFileName();
                File.Copy(tmpFileName, newFilename, true);
                // Must happen before GetTestName and the per-test call, so that reportItemCreator
                // answers for this test.
                this.reportItemCreator.setParentDataunitId = testId;
                string outputDirBase = this.reportItemCreator.GetTestName(testId);
                outputDirBase = Normalization.ToSafetyNameWithoutBackQuart(outputDirBase);
                string outputDir = Path.Combine(outputFileDir, outputDirBase);
                // folder_list holds the folders already chosen in this call, so two tests whose
                // sanitized names match are given distinct folders instead of sharing one.
                outputDir = Normalization.editSameFolderName(outputDir, outputDir, folder_list, 2);
                folder_list.Add(outputDir);
                if (!Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }
                ret = this.createNotAttendingReport_Test(newFilename, outputDir, testId, ReportUploadDefs.uploadTypeEnum.none);
                // The first failed test ends the loop, so later tests get no report and the method
                // returns false.
                if (!ret)
                {
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 未受験者レポート作成(テスト単位)
        /// </summary>
        /// <returns></returns>
        public bool createNotAttendingReport_Test(string tmpFileName, string outputFileDir, long dataunitId, ReportUploadDefs.uploadTypeEnum upTypeEnum)
        {
            bool ret = false;

            string testSheetNum = this.dataUnitEntity.getSheetNum(dataunitId);
            DataRow sheetRow = this.sheetInfoEntity.GetSheet(testSheetNum);

            try
            {
                // When nobody attended, the method returns false without writing a file; the
                // finally block still deletes the temp copy.
                List<long> attendStudentIdList = reportItemCreator.GetExamineeIdList_Attending();

                if (attendStudentIdList.Count == 0)
                {
                    // 受験者がいない場合は終了
                    return ret;
                }

                // Scratch table used as a lookup key: it has exactly one row, whose examinee-id
                // cell setValue overwrites for each examinee before asking reportItemCreator for
                // that examinee's values.
                DataTable gis_dt = new DataTable();
                gis_dt.Columns.Add("テスト");
                gis_dt.Columns.Add(ReportItemCreator.GetColumnName_ExamineeId());
                gis_dt.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                DataRow gis_row = gis_dt.NewRow();
                gis_row["テスト"] = "テスト1";
                gis_row[ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性1";
                gis_dt.Rows.Add(gis_row);

                FileInfo newFile = new FileInfo(tmpFileName);

                string testName = reportItemCreator.GetTestName(dataunitId);
                string outputName = Core.Normalization.ToSafetyNameWithoutBackQuart(testName);
                // Square brackets left by sanitizing become parentheses, e.g. "数学[前期]" becomes
                // "数学(前期)".
                outputName = outputName.Replace("[", "(");
                outputName = outputName.Replace("]", ")");

                string outFilePath = Path.Combine(outputFileDir, outputName + "_未受験者一覧.xlsx");

                // The package is opened on the temp copy and written with SaveAs to outFilePath,
                // so the copy is only a source and is deleted afterwards.
                using (ExcelPackage xlsPackage = new ExcelPackage(newFile))
                {
                    setValue(xlsPackage, gis_dt, OutputReportCreator_NotAttending.workSheetName_all, testName, dataunitId);
                    xlsPackage.Workbook.Worksheets[1].Select();

                    FileInfo outputFile = new FileInfo(outFilePath);
                    xlsPackage.SaveAs(outputFile);
                }
                // The Google path needs TestFolderDict to hold the key "全体成績資料". If the key is
                // missing, the KeyNotFoundException is caught below and the method returns false,
                // even though the workbook has already been saved.
                if (upTypeEnum == ReportUploadDefs.uploadTypeEnum.googleClassroom && TestFolderDict != null)
                {
                    // 全体成績資料フォルダ配下に全体レポートをアップロード
                    string indivFolderID = TestFolderDict["全体成績資料"];
                    // The Drive folder name is the test's startDate with month and day not
                    // zero-padded, then a space, then the test name. This differs from the
                    // zero-padded date written into the sheet.
                    string parent_id = this.Uploader.GetDriveFolderID(
                            DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年M月d日") + " " + reportItemCreator.GetTestName(dataunitId),
                            indivFolderID);
                    Uploader.isUploadReport_all(outFilePath, parent_id, UploadTaskList, "0");
                }
                else if (upTypeEnum == ReportUploadDefs.uploadTypeEnum.microsoftTeams)
                {
                    // Teamsファイル個別添付
                    string up_dir_path = Path.Combine(outputFileDir, "upload");
                    // The report is copied into an "upload" subfolder of the test's output folder,
                    // and that copy is the file passed to the Teams calls.
                    if (!System.IO.Directory.Exists(up_dir_path))
                    {
                        System.IO.Directory.CreateDirectory(up_dir_path);
                    }
                    string up_file_path = Path.Combine(up_dir_path, Path.GetFileName(outFilePath));
                    // File.Copy replaces a file of the same name already in the upload folder.
                    System.IO.File.Copy(outFilePath, up_file_path, true);

                    // Each teacher submission row supplies its own driveId and itemId, and the
                    // file is handed to Uploader once per row. With no rows nothing is attached,
                    // and the method still returns true.
                    EnumerableRowCollection<DataRow> submissions = UploaderEntity.getSubmissionDataRow_teacher();
                    // アップロードを個別タスク(教員)単位で実施 
                    // 親タスク(課題)配下に登録 Classroom_API
                    // 親の子タスク(教員)単位の課題(配布資料)に添付 Teams_API
                    foreach (DataRow item in submissions)
                    {
                        Uploader.GetUploadFileTaskList_Teams(up_file_path, item.Field<string>("driveId"), item.Field<string>("itemId"), Path.GetFileName(up_file_path), "", "", "");
                    }
                }
                // Reached only when saving and any upload calls finished without throwing.
                ret = true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. Logs go to a "Log" folder under the
                // configured RootSaveDirectoryPath, or under the Desktop when that setting is
                // missing or the directory does not exist.
                string logBaseDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logBaseDir is null || !Directory.Exists(logBaseDir))
                {
                    logBaseDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logBaseDir = Path.Combine(logBaseDir, "Log");
                OutputException.OutputExceptionFile(ex, logBaseDir, true);

            }
            finally
            {
                // Runs on every exit, including the early return when nobody attended, so no temp
                // copy is left behind.
                if (File.Exists(tmpFileName))
                    File.Delete(tmpFileName);
            }

            return ret;
        }

        private void setValue(ExcelPackage xlsPackage, DataTable dt, string workSheetName, string testName, long dataunitId)
        {
            ExcelWorksheet target_ws = null;
            target_ws = xlsPackage.Workbook.Worksheets[workSheetName];

            // Cell B1 receives the test name and B3 the start date with zero-padded month and day.
            target_ws.Cells[1, 2].Value = testName;

            target_ws.Cells[3, 2].Value = "実施日：" + DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年MM月dd日");

            // Google Classroom の名簿を使用している場合はメールアドレス見出しを出力
            if (this.reportItemCreator.downloadDataEntity_GGLCLSRM != null &&
                this.reportItemCreator.downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                // Cell A4 is the first column's header; when the Google Classroom roster is in
                // use, the header becomes a mail-address label.
                target_ws.Cells[4, 1].Value = "メールアドレス";
            }

            // Data rows start at row 5, directly under the header row 4, and come out in the order
            // of this list.
            List<long> examineeIdList_NoAttend = reportItemCreator.GetExamineeIdList_NoAttending();

            //未受験者
            int attResultDetail_Rownum = 5;
            // size_x is the number of table columns: 2 (key and name), or 3 when property values
            // exist. The header fill and every border range use it.
            int size_x = 2;
            int propertyValueCount = reportItemCreator.GetPropertyValueCount(dt);
            if (propertyValueCount > 0)
            {
                size_x = 3;
                target_ws.Cells[4, 3].Value = reportItemCreator.GetNamelistPropertyName(dt);
                target_ws.Cells[4, 3].Style.Border.BorderAround(ExcelBorderStyle.Thin);
            }

            foreach (var examineeId in examineeIdList_NoAttend)
            {
                // Reuses the scratch row as the lookup key. Each examinee's key, name and property
                // are read only after their id has been written here.
                dt.Rows[0][ReportItemCreator.GetColumnName_ExamineeId()] = examineeId;

                target_ws.Cells[attResultDetail_Rownum, 1].Value = reportItemCreator.GetExamineeKeyValueString(dt);
                target_ws.Cells[attResultDetail_Rownum, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                target_ws.Cells[attResultDetail_Rownum, 1].Style.ShrinkToFit = true;

                target_ws.Cells[attResultDetail_Rownum, 2].Value = reportItemCreator.GetExamineeName(dt);
                target_ws.Cells[attResultDetail_Rownum, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                target_ws.Cells[attResultDetail_Rownum, 2].Style.ShrinkToFit = true;

                if (size_x == 3)
                {
                    // The property name is rewritten on every pass so that the lookup always uses
                    // "属性1".
                    dt.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性1";
                    target_ws.Cells[attResultDetail_Rownum, 3].Value = reportItemCreator.GetExamineePropertyValue(dt);
                    target_ws.Cells[attResultDetail_Rownum, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    target_ws.Cells[attResultDetail_Rownum, 3].Style.ShrinkToFit = true;
                }

                // Draws a divider every fifth examinee: (row + 1) % 5 == 0 holds for rows 9, 14,
                // 19 and so on, which are the 5th, 10th and 15th examinees.
                if (attResultDetail_Rownum > 5 && (attResultDetail_Rownum + 1) % 5 == 0)
                {
                    var range_noBreak = target_ws.Cells[attResultDetail_Rownum, 1, attResultDetail_Rownum, size_x];
                    range_noBreak.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                }
                attResultDetail_Rownum++;
            }

            // Fills the header row with light gray across size_x columns.
            target_ws.Cells[4, 1, 4, size_x].Style.Fill.PatternType = ExcelFillStyle.Solid;
            target_ws.Cells[4, 1, 4, size_x].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));

            // Left and right borders run from the header down to the last data row. With no
            // non-attending examinees, attResultDetail_Rownum - 1 is 4, so only the header row
            // gets them.
            var range = target_ws.Cells[4, 1, attResultDetail_Rownum - 1, size_x];
            range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
            range.Style.Border.Right.Style = ExcelBorderStyle.Thin;

            // Closes the table with a bottom border on its last row; with no data rows, that is
            // the header row.
            range = target_ws.Cells[attResultDetail_Rownum - 1, 1, attResultDetail_Rownum - 1, size_x];
            range.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

            // Resets the sheet's selection to A1.
            target_ws.View.SelectedRange = "A1";
        }
    }
}
