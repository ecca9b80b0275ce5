/*
 * Builds Excel workbooks of per-question correct rates and discrimination indices from a template
 * workbook, one workbook per subject. createQADReport_Exam walks the child subjects of DataUnitId,
 * skips those without read sheets or question settings, and gives each a uniquely named folder and
 * its own copy of the template before calling createQADReport_Test. createQADReport_Test fills the
 * template's "tmp" sheet with overall statistics, clones it through setValue into an overall
 * sheet, one sheet per year and class and one per attribute value, then removes "tmp", saves the
 * workbook and can hand the file to an uploader. All figures come from reportItemCreator, whose
 * selected subject (setParentDataunitId) is state these calls share. getIntValue and
 * getDecimalValue write each figure as a number when it parses and as centred text otherwise.
 */
using Core;
using static Core.BaseDAO;
using Definition;
using Definition.QuestionSetting;
using GoogleApiCore;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using PdfDealer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ReportCreatorBL
{
    class OutputReportCreator_QAD
    {
        /// <summary>
        /// Source of every count, average, score and per-question table written here; its results
        /// depend on the subject set through setParentDataunitId.
        /// </summary>
        public ReportItemCreator reportItemCreator;

        private long DataUnitId;

        private string DataunitName;

        public string outPutFileName;

        public string customSheetInfoDirectoryPath;

        /// <summary>
        /// Supplies the child subject list, each subject's sheet number and subject options.
        /// </summary>
        private DataunitEntity dataUnitEntity;

        private DataTable ExamineeDt;

        private string connectionString_Master;

        /// <summary>
        /// Looked up by sheet number to find the sheet row whose ID selects the "bigQuestion"
        /// option values.
        /// </summary>
        private SheetInfoEntity sheetInfoEntity;

        private DBType dbType_Master;

        private Dictionary<long, string> directoryPathDictionary;

        private string connectionString_SheetInfo;

        private DBType dbType_SheetInfo;

        public string ExamName = "";

        /// <summary>
        /// Name of the overall sheet, also written as its label in A2 and as the group label in B4
        /// of the template, so every cloned sheet shows it in row 4.
        /// </summary>
        private const string workSheetName_all = "全体";

        /// <summary>
        /// Name of the template sheet that must already exist in the template workbook; setValue
        /// clones it and it is deleted before saving.
        /// </summary>
        private const string workSheetName_tmp = "tmp";

        /// <summary>
        /// Only stores its arguments; UploadTaskList is created once per instance, so upload tasks
        /// from every createQADReport_Test call on this object collect in the same list.
        /// </summary>
        public OutputReportCreator_QAD(ReportItemCreator reportItemCreator, long DataUnitId, string DataunitName, string outPutFileName, string customSheetInfoDirectoryPath, DataunitEntity dataUnitEntity, DataTable ExamineeDt, string connectionString_Master, SheetInfoEntity sheetInfoEntity, DBType dbType_Master, Dictionary<long, string> directoryPathDictionary, string connectionString_SheetInfo, DBType dbType_SheetInfo, Dictionary<string, string> testFolderDict, string AppDispName,ReportUploader Uploader,ReportUploadEntity UploaderEntity)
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
            UploadTaskList = new List<Task>();
        }

        // 科目ごとにフォルダを作成し、その下に成績情報を出力
        public bool createQADReport_Exam(string tmpFileName, string outputFileDir, string choiceXmlPass)
        {
            // Stays false when no subject passes the checks below, so an exam with nothing scored
            // reports false.
            bool retBool = false;

            // 科目リスト取得
            List<long> dataunitIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(DataUnitId, dataUnitEntity);
            // 名称重複チェック用
            List<string> testNameList = new List<string>();

            // 科目ごとに処理
            foreach (long dataunitId in dataunitIdList)
            {
                // 採点済みか
                int countRead = ScannedDataEntityUseDataUnit.GetReadCount(connectionString_Master, dataunitId, DBType.SQLite);
                // 問題を解答しているか
                if (countRead < 1 || (!QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, dataunitId, DBType.SQLite) && dataUnitEntity.GetOptionValue(DataUnitId, "科目").ToString() != "自己採点シート"))
                {
                    // A subject is skipped when no sheet has been read, or when no question
                    // setting is registered and the "科目" option of the parent DataUnitId is not
                    // "自己採点シート".
                    continue;
                }
                // GetTempFileName creates an empty file, so the copy below must overwrite it; each
                // subject gets its own copy because createQADReport_Test deletes the file it is
                // given in its finally block.
                string localTmpFileName = System.IO.Path.GetTempFileName();
                File.Copy(tmpFileName, localTmpFileName, true);

                // Must be set before GetTestName and before createQADReport_Test, whose
                // reportItemCreator queries take no subject id and read this selection instead.
                reportItemCreator.setParentDataunitId = dataunitId;

                // 科目名
                string testName = reportItemCreator.GetTestName(dataunitId);
                // The subject name becomes a folder name, so characters invalid in paths are
                // normalised first.
                testName = Normalization.ToSafetyNameWithoutBackQuart(testName);
                string localOutputFileDir = Path.Combine(outputFileDir, testName);

                // Compared against folders already used in this loop so two subjects with the same
                // name get distinct folders; the resulting full path is what gets recorded.
                localOutputFileDir = Normalization.editSameFolderName(localOutputFileDir, localOutputFileDir, testNameList, 2);
                testNameList.Add(localOutputFileDir);

                if (!Directory.Exists(localOutputFileDir))
                {
                    Directory.CreateDirectory(localOutputFileDir);
                }

                // Per-subject output is never uploaded here (uploadTypeEnum.none).
                retBool = createQADReport_Test(localTmpFileName, localOutputFileDir, dataunitId, ReportUploadDefs.uploadTypeEnum.none, choiceXmlPass);
                if (!retBool)
                {
                    // The first subject that fails, including one with no attending examinees,
                    // stops the loop and makes the whole call return false.
                    break;
                }
            }
            return retBool;
        }
        /// <summary>
        /// Produces one workbook for dataunitId under outputFileDir, returning true after saving
        /// (and uploading, if asked) and false on no attendees or any exception; tmpFileName is
        /// deleted on every path.
        /// </summary>
        public bool createQADReport_Test(string tmpFileName, string outputFileDir, long dataunitId,ReportUploadDefs.uploadTypeEnum upTypeEnum,string choiceXmlPass)
        {
            bool retBool = false;
            // The subject's sheet number leads to its sheet definition, whose ID picks the
            // "bigQuestion" option values passed on to setValue.
            string sheetNum = dataUnitEntity.getSheetNum(dataunitId);
            DataRow sheetInfoRow = sheetInfoEntity.GetSheet(sheetNum);
            var bigQuestionRange = sheetInfoEntity.GetOptionValueOrderByOptionValueID(Definition.Enums.Attribute.QUESTIONTABLE, (int)sheetInfoRow.Field<long>("ID"), "bigQuestion");
            var questionNameTypeOptionName = dataUnitEntity.GetOptionValue(dataunitId, "questionNameType");
            try
            {
                // Returns before anything is written when nobody attended; the finally block still
                // deletes tmpFileName.
                List<long> examineeIdlist = reportItemCreator.GetExamineeIdList_Attending();
                // 生徒がいない場合は何もせず処理を終える
                if (examineeIdlist.Count == 0)
                {
                    return retBool;
                }

                // One-row selector table passed to reportItemCreator getters: test "テスト1" with the
                // property-name column left empty.
                DataTable dt = new DataTable();
                dt.Columns.Add("テスト");
                dt.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                DataRow dr = dt.NewRow();
                dr["テスト"] = "テスト1";
                dt.Rows.Add(dr);

                // Selector for attribute lookups; its property name and value cells are rewritten
                // for each attribute and value in the loops below.
                DataTable dt_Y = new DataTable();
                dt_Y.Columns.Add("テスト");
                dt_Y.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                dt_Y.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                dr = dt_Y.NewRow();
                dr["テスト"] = "テスト1";
                dr[ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性1";
                dt_Y.Rows.Add(dr);

                List<string> namelistNameList = reportItemCreator.GetExamineeKeyPropertyNameList();

                decimal pointAllocation = reportItemCreator.GetPointAllocation_Test(dt);

                FileInfo tmpFile = new FileInfo(tmpFileName);

                string testName= reportItemCreator.GetTestName(dataunitId);
                // The test name becomes part of the file name, e.g. "[数学]" turns into "(数学)" after
                // the bracket replacement.
                string fileName = Normalization.ToSafetyNameWithoutBackQuart(testName);
                fileName = fileName.Replace("[", "(");
                fileName = fileName.Replace("]", ")");                
                string outPutFilePath = Path.Combine(outputFileDir, fileName + "_問題別正答率・識別指数表.xlsx");

                // Opens the template copy, but SaveAs writes to outPutFilePath, so the template
                // copy is only read and is removed afterwards.
                using (ExcelPackage xlsPackage = new ExcelPackage(tmpFile))
                {
                    List<string> workSheetNamelist = new List<string>();

                    // 全体データ準備
                    workSheetNamelist.Add(workSheetName_tmp);
                    workSheetNamelist.Add(workSheetName_all);

                    // Must run before any setValue call, because each setValue clones "tmp"; the
                    // header values written here appear on every resulting sheet.
                    setTmpValue(xlsPackage, dt, workSheetName_tmp, testName, dataunitId);
                    setValue(xlsPackage, dt, workSheetName_all, OutputReportCreator_QAD.Enum_CorrectType.all, bigQuestionRange, questionNameTypeOptionName);

                    // 学年クラスのデータ取得

                    DataTable dt_YC = dt.Copy();
                    dt_YC.Columns.Add(ReportItemCreator.GetColumnName_YearValue());
                    dt_YC.Columns.Add(ReportItemCreator.GetColumnName_ClassValue());

                    DataTable dtyearclass = reportItemCreator.GetYearClassValueCount();

                    if (dtyearclass != null && dtyearclass.Rows.Count > 0)
                    {
                        List<string> prefixWSNameList = new List<string>();
                        prefixWSNameList.Add(namelistNameList[2]);
                        foreach (DataRow ycdtr in dtyearclass.Rows)
                        {
                            // Sheet name from the year and class counts, e.g. Year "2" and Class
                            // "3" give "2年3組".
                            string wsName = ycdtr["Year"].ToString() + "年" + ycdtr["Class"].ToString() + "組";

                            dt_YC.Rows[0][ReportItemCreator.GetColumnName_YearValue()] = ycdtr["Year"].ToString();
                            dt_YC.Rows[0][ReportItemCreator.GetColumnName_ClassValue()] = ycdtr["Class"].ToString();

                            List<long> examineeIdList = reportItemCreator.GetExamineeIdList_Attending_OrderByScore_YearClass(dt_YC);

                            string tmpWorkSheetName = wsName;
                            tmpWorkSheetName = Normalization.ToSafetyNameExcelWorkSheet(tmpWorkSheetName);
                            // Checked against every sheet name already added so a duplicate name
                            // is changed before Worksheets.Add; the list must receive each new
                            // name, as the next line does.
                            tmpWorkSheetName = Normalization.editSameWorkSheetName(tmpWorkSheetName, tmpWorkSheetName, workSheetNamelist, 2);
                            workSheetNamelist.Add(tmpWorkSheetName);
                            setValue(xlsPackage, dt_YC, tmpWorkSheetName, OutputReportCreator_QAD.Enum_CorrectType.yearClass, bigQuestionRange, questionNameTypeOptionName);
                        }
                    }
                    // 属性データ取得

                    DataSet ds_questioncsv = new DataSet();
                    // The attribute list comes from the XML file at choiceXmlPass; a missing or
                    // unreadable file throws and ends in the catch block.
                    ds_questioncsv.ReadXml(choiceXmlPass);//ファイルの読み込み
                    // ファイルを取得した属性リストを作成
                    var propertyNumList = OutputReportCreator.GetPropertyNumList(ds_questioncsv);

                    foreach (int tmpAttributeNumber in propertyNumList)
                    {
                        // Attributes are addressed by number, e.g. attribute 2 becomes "属性2" in
                        // the selector.
                        dt_Y.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + tmpAttributeNumber.ToString();

                        // Number of values this attribute has; the inner loop makes one sheet per
                        // value, so an attribute with 3 values yields sheets for "属性値1" to "属性値3",
                        // and a count of 0 yields none.
                        int propertyValueCount = reportItemCreator.GetPropertyValueCount(dt_Y);

                        // Fresh copy of the base selector per attribute, with an added
                        // property-value column set per value below.
                        DataTable dt_P = dt.Copy();
                        dt_P.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                        dt_P.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + tmpAttributeNumber.ToString();

                        for (int j = 0; j < propertyValueCount; j++)
                        {
                            dt_Y.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (j + 1).ToString();
                            dt_P.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (j + 1).ToString();

                            string namelistPropertyName = reportItemCreator.GetNamelistPropertyName(dt_Y);
                            string propertyValue = reportItemCreator.GetPropertyValue(dt_Y);
                            // Display name is the name-list property name followed by its value in
                            // full-width parentheses, e.g. "A" and "B" give "A（B）".
                            string tmpWorkSheetName = namelistPropertyName + "（" + propertyValue + "）";
                            string prefixWSName = namelistPropertyName + "（" + propertyValue + "）";

                            tmpWorkSheetName = Normalization.ToSafetyNameExcelWorkSheet(tmpWorkSheetName);
                            tmpWorkSheetName = Normalization.editSameWorkSheetName(tmpWorkSheetName, tmpWorkSheetName, workSheetNamelist, 2);
                            workSheetNamelist.Add(tmpWorkSheetName);
                            setValue(xlsPackage, dt_P, tmpWorkSheetName, OutputReportCreator_QAD.Enum_CorrectType.property, bigQuestionRange, questionNameTypeOptionName);
                        }
                    }

                    // The template sheet is removed only after every clone has been made from it.
                    xlsPackage.Workbook.Worksheets.Delete(workSheetName_tmp);
                    // Selects the sheet at position 1 of the remaining collection so the saved
                    // workbook opens on it.
                    xlsPackage.Workbook.Worksheets[1].Select();

                    FileInfo outPutFile = new FileInfo(outPutFilePath);

                    xlsPackage.SaveAs(outPutFile);
                }
                if (upTypeEnum == ReportUploadDefs.uploadTypeEnum.googleClassroom && this.TestFolderDict != null)
                {
                    // 科目の全体資料フォルダ
                    var allfolderid = TestFolderDict["全体成績資料"];
                    // Drive folder named by the subject's start date (unpadded month and day) and
                    // test name, looked up beneath the "全体成績資料" folder; a missing key or
                    // unparsable date throws and is caught below.
                    var eachfolderid = this.Uploader.GetDriveFolderID(DateTime.Parse(this.reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年M月d日") + " " + this.reportItemCreator.GetTestName(dataunitId), allfolderid);
                    // Receives UploadTaskList, the list shared by all calls on this instance.
                    Uploader.isUploadReport_all(outPutFilePath, eachfolderid, UploadTaskList, "0");
                }
                else if (upTypeEnum == ReportUploadDefs.uploadTypeEnum.microsoftTeams)
                {
                    // DriveFolderがないときローカルフォルダにコピー
                    string rootCopyDir = System.IO.Path.Combine(outputFileDir, "upload");
                    if (!System.IO.Directory.Exists(rootCopyDir))
                    {
                        System.IO.Directory.CreateDirectory(rootCopyDir);
                    }
                    // Copied into an "upload" subfolder beside the workbook; the copy, not the
                    // original, is what is handed to the Teams upload.
                    var copyDir = System.IO.Path.Combine(rootCopyDir, System.IO.Path.GetFileName(outPutFilePath));   
                    // File.Copy replaces a file of the same name already in "upload".
                    System.IO.File.Copy(outPutFilePath, copyDir, true);


                    // One upload call is made per teacher submission row, each addressed by that
                    // row's driveId and itemId.
                    var submissionRow = this.UploaderEntity.getSubmissionDataRow_teacher();
                    foreach (DataRow item in submissionRow)
                    {
                        this.Uploader.GetUploadFileTaskList_Teams(copyDir, item.Field<string>("driveId"), item.Field<string>("itemId"), System.IO.Path.GetFileName(copyDir), "", "", "");
                    }
                }
                retBool = true;
                return retBool;
            }
            catch (Exception ex)
            {
                // ログフォルダは絶対パス
                string rootLogDirectory = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // Falls back to the desktop when the configured root is absent or does not exist,
                // then logs under its "Log" subfolder.
                if (rootLogDirectory == null || !Directory.Exists(rootLogDirectory))
                {
                    rootLogDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                rootLogDirectory = Path.Combine(rootLogDirectory, "Log");

                OutputException.OutputExceptionFile(ex, rootLogDirectory, true);
                return retBool;
            }
            finally
            {
                // Runs after every return above as well as after exceptions, so the template copy
                // never outlives the call.
                if (File.Exists(tmpFileName))
                {
                    File.Delete(tmpFileName);
                }
            }
        }

        /// <summary>
        /// Writes the header shared by every sheet onto the template sheet: test name in I1, start
        /// date in I2, and in row 4 the overall label, examinee count, average, maximum, minimum
        /// and standard deviation for the selector dt.
        /// </summary>
        private void setTmpValue(ExcelPackage xlsPackage, DataTable dt, string workSheetName, string testName, long dataunitId)
        {
            ExcelWorksheet xlsSheet = null;
            // Returns null when the template has no sheet of that name, and the next line then
            // throws.
            xlsSheet = xlsPackage.Workbook.Worksheets[workSheetName];

            xlsSheet.Cells[1, 9].Value = testName;

            xlsSheet.Cells[4, 2].Value = OutputReportCreator_QAD.workSheetName_all;
            xlsSheet.Cells[4, 4].Value = reportItemCreator.GetExamineeCount_Test(dt);
            xlsSheet.Cells[4, 5].Value = reportItemCreator.GetAverage_Test(dt);
            xlsSheet.Cells[4, 7].Value = reportItemCreator.GetMaximumScore_Test(dt);
            xlsSheet.Cells[4, 9].Value = reportItemCreator.GetMinimumScore_Test(dt);
            xlsSheet.Cells[4, 11].Value = reportItemCreator.GetStandardDiviation_Test(dt);

            // Date is zero-padded here, unlike the folder name used for uploads.
            xlsSheet.Cells[2, 9].Value = "実施日：" + DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年MM月dd日");

            // Light grey fill (242, 242, 242) on B3:L3 and A7:L7.
            xlsSheet.Cells[3, 2, 3, 12].Style.Fill.PatternType = ExcelFillStyle.Solid;
            xlsSheet.Cells[3, 2, 3, 12].Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.FromArgb(242, 242, 242));

            xlsSheet.Cells[7, 1, 7, 12].Style.Fill.PatternType = ExcelFillStyle.Solid;
            xlsSheet.Cells[7, 1, 7, 12].Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.FromArgb(242, 242, 242));

            // Clones inherit the template's A1 selection, row height and fills.
            xlsSheet.View.SelectedRange = "A1";

            xlsSheet.DefaultRowHeight = 14;
        }

        /// <summary>
        /// Adds a sheet named workSheetName cloned from "tmp", so it keeps the overall row 4, then
        /// writes the group's own statistics in row 5 and one row per question from row 8, all
        /// depending on cType.
        /// </summary>
        private void setValue(ExcelPackage xlsPackage, DataTable dt, string workSheetName, OutputReportCreator_QAD.Enum_CorrectType cType, string[] bigQuestionRange, string questionNameTypeOptionName)
        {
            // 内容ひな型作成済みのシートをコピー
            ExcelWorksheet xlsSheet_tmp = xlsPackage.Workbook.Worksheets[OutputReportCreator_QAD.workSheetName_tmp];
            ExcelWorksheet xlsSheet = xlsPackage.Workbook.Worksheets.Add(workSheetName, xlsSheet_tmp);

            ExcelRange xlsRange;

            DataTable dtCorrect = null;

            switch (cType)
            {
                case OutputReportCreator_QAD.Enum_CorrectType.all:
                    xlsSheet.Cells[2, 1].Value = OutputReportCreator_QAD.workSheetName_all;

                    // The overall sheet has no separate group, so the borders of row 5 are cleared
                    // and only the overall figures in row 4 remain visible.
                    xlsRange = xlsSheet.Cells[5, 2, 5, 12];
                    xlsRange.Style.Border.Left.Style = ExcelBorderStyle.None;
                    xlsRange.Style.Border.Right.Style = ExcelBorderStyle.None;
                    xlsRange.Style.Border.Top.Style = ExcelBorderStyle.None;
                    xlsRange.Style.Border.Bottom.Style = ExcelBorderStyle.None;

                    dtCorrect = reportItemCreator.GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Test(dt);


                    break;
                case OutputReportCreator_QAD.Enum_CorrectType.property:
                    string namelistPropertyName = reportItemCreator.GetNamelistPropertyName(dt);
                    string propertyValue = reportItemCreator.GetPropertyValue(dt);
                    xlsSheet.Cells[2, 1].Value = namelistPropertyName + "（" + propertyValue + "）";

                    xlsSheet.Cells[5, 2].Value = propertyValue;
                    xlsSheet.Cells[5, 4].Value = reportItemCreator.GetExamineeCount_TestxPropertyValue(dt);
                    xlsSheet.Cells[5, 5].Value = reportItemCreator.GetAverage_TestPropertyValue(dt);
                    xlsSheet.Cells[5, 7].Value = reportItemCreator.GetMaximumScore_TestxPropertyValue(dt);
                    xlsSheet.Cells[5, 9].Value = reportItemCreator.GetMinimumScore_TestxPropertyValue(dt);
                    xlsSheet.Cells[5, 11].Value = reportItemCreator.GetStandardDiviation_TestxPropertyValue(dt);

                    dtCorrect = reportItemCreator.GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_TestxPropertyValue(dt);

                    break;
                case OutputReportCreator_QAD.Enum_CorrectType.yearClass:
                    // For year and class sheets the sheet name itself serves as the label in A2
                    // and B5.
                    xlsSheet.Cells[2, 1].Value = workSheetName;

                    xlsSheet.Cells[5, 2].Value = workSheetName;
                    xlsSheet.Cells[5, 4].Value = reportItemCreator.GetExamineeCount_Attending_YearClass(dt);
                    xlsSheet.Cells[5, 5].Value = reportItemCreator.GetAverage_TestYearClass(dt);
                    xlsSheet.Cells[5, 7].Value = reportItemCreator.GetMaximumScore_TestxYearClass(dt);
                    xlsSheet.Cells[5, 9].Value = reportItemCreator.GetMinimumScore_TestxYearClass(dt);
                    xlsSheet.Cells[5, 11].Value = reportItemCreator.GetStandardDiviation_TestxYearClass(dt);

                    dtCorrect = reportItemCreator.GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_TestxYearClass(dt);

                    break;
            }


            // Question rows start at sheet row 8, below the grey header row 7; row j of dtCorrect
            // lands on sheet row 7 + j because row 0 is skipped.
            int pHeader = 8;
            int mergeStartPHeader = 0;
            bool mergeFlag = false;
            // 問別ごとの正答率
            for (int j = 1; j < dtCorrect.Rows.Count; j++)
            {
                DataRow drCorrect = dtCorrect.Rows[j];

                // A blank mark number starts or continues a run of rows whose A:B cells are merged
                // into one block; a non-blank one closes any open run and merges A:B of its own
                // row.
                var chekData = drCorrect["マーク欄番号"].ToString();
                if (!mergeFlag)
                {
                    if (chekData == "")
                    {
                        // Trace: mark numbers "1", "", "", "2" merge A8:B8, then open a run at row
                        // 9, and on reaching "2" at row 11 merge A9:B10 and A11:B11.
                        mergeStartPHeader = pHeader;
                        mergeFlag = true;
                    }
                    else
                    {
                        xlsRange = xlsSheet.Cells[pHeader, 1, pHeader, 2];
                        xlsRange.Merge = true;
                    }
                }
                else
                {
                    if (chekData == "")
                    {
                        mergeFlag = true;
                    }
                    else
                    {
                        mergeFlag = false;
                        xlsRange = xlsSheet.Cells[mergeStartPHeader, 1, pHeader - 1, 2];
                        xlsRange.Merge = true;
                        xlsRange = xlsSheet.Cells[pHeader, 1, pHeader, 2];
                        xlsRange.Merge = true;
                    }
                }
                // If the table ends inside a blank run, the run is merged through the current row
                // because no later row will close it.
                if (j == dtCorrect.Rows.Count - 1 && mergeFlag)
                {
                    xlsRange = xlsSheet.Cells[mergeStartPHeader, 1, pHeader, 2];
                    xlsRange.Merge = true;
                }   

                xlsRange = xlsSheet.Cells[pHeader, 3, pHeader, 4];
                xlsRange.Merge = true;

                xlsRange = xlsSheet.Cells[pHeader, 11, pHeader, 12];
                xlsRange.Merge = true;

                xlsSheet.Cells[pHeader, 1].Value = chekData;
                xlsSheet.Cells[pHeader, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                xlsSheet.Cells[pHeader, 1].Style.ShrinkToFit = true;
                xlsSheet.Cells[pHeader, 3].Value = drCorrect["採点種別"];
                xlsSheet.Cells[pHeader, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                xlsSheet.Cells[pHeader, 3].Style.ShrinkToFit = true;

                getIntValue(drCorrect["正答数"].ToString(), xlsSheet.Cells[pHeader, 5]);
                getDecimalValue(drCorrect["正答率"].ToString(), xlsSheet.Cells[pHeader, 6]);
                // The literal "%" in the format does not scale the value, so a rate of 62.5 is
                // shown as 62.5%.
                xlsSheet.Cells[pHeader, 6].Style.Numberformat.Format = "0.0\"%\"";

                getIntValue(drCorrect["誤答数"].ToString(), xlsSheet.Cells[pHeader, 7]);
                getDecimalValue(drCorrect["誤答率"].ToString(), xlsSheet.Cells[pHeader, 8]);
                xlsSheet.Cells[pHeader, 8].Style.Numberformat.Format = "0.0\"%\"";

                getIntValue(drCorrect["無答数"].ToString(), xlsSheet.Cells[pHeader, 9]);
                getDecimalValue(drCorrect["無答率"].ToString(), xlsSheet.Cells[pHeader, 10]);
                xlsSheet.Cells[pHeader, 10].Style.Numberformat.Format = "0.0\"%\"";

                getDecimalValue(drCorrect["識別指数"].ToString(), xlsSheet.Cells[pHeader, 11]);
                // Discrimination index is displayed with three decimals.
                xlsSheet.Cells[pHeader, 11].Style.Numberformat.Format = "0.000";

                pHeader++;
            }

            // Thin borders over every written question row: with 11 rows in dtCorrect, rows 8 to
            // 17 (10 rows) are framed, matching the skipped row 0.
            xlsRange = xlsSheet.Cells[8, 1, 8 + dtCorrect.Rows.Count - 2, 12];
            xlsRange.Style.Border.Left.Style = ExcelBorderStyle.Thin;
            xlsRange.Style.Border.Right.Style = ExcelBorderStyle.Thin;
            xlsRange.Style.Border.Top.Style = ExcelBorderStyle.Thin;
            xlsRange.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;

            xlsSheet.DefaultRowHeight = 14;
        }

        /// <summary>
        /// Writes str as an integer aligned right when Int32.TryParse accepts it; any other text,
        /// including an empty string, is written unchanged and centred.
        /// </summary>
        public void getIntValue(string str, ExcelRange tmpRange)
        {
            int intValue = 0;
            if (Int32.TryParse(str, out intValue))
            {
                tmpRange.Value = intValue;
                tmpRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            }
            else
            {
                tmpRange.Value = str;
                tmpRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// Same as getIntValue but for decimals; returns the parsed value, or 0 when parsing fails,
        /// though callers here ignore the return value.
        /// </summary>
        public decimal getDecimalValue(string str, ExcelRange tmpRange)
        {
            decimal decimalValue = 0;
            if (Decimal.TryParse(str, out decimalValue))
            {
                tmpRange.Value = decimalValue;
                tmpRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            }
            else
            {
                tmpRange.Value = str;
                tmpRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            }
            return decimalValue;
        }
        /// <summary>
        /// 問題別正答率・識別指数表で使用する正答率の計算の際の列挙型
        /// </summary>
        public enum Enum_CorrectType { all = 1, property = 2, yearClass = 3 }
        /// <summary>
        /// Tests
        /// </summary>
        public Dictionary<string, string> TestFolderDict;
        /// <summary>
        /// アプリ保存フォルダ名
        /// </summary>
        public string AppDispName;

        /// <summary>
        /// Uploaderクラス
        /// </summary>
        public ReportUploader Uploader;
        /// <summary>
        /// Uploder用Entityクラス
        /// </summary>
        public ReportUploadEntity UploaderEntity;
        /// <summary>
        /// EachOperationのタスクリスト
        /// </summary>
        public List<Task> UploadTaskList;
    }


}
