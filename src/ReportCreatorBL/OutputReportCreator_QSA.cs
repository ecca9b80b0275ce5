/*
 * Builds an Excel answer-rate report, by question and by choice, for each test under a dataunit,
 * and optionally sends it to Google Classroom or Microsoft Teams. createQSAReport_Exam walks the
 * child dataunits and calls createQSAReport_Test once for each, on its own copy of the template.
 * createQSAReport_Test fills a hidden "tmp" template sheet first, then clones it through setValue
 * into a whole-test sheet, one sheet per year/class and one per property value, and finally
 * deletes the template sheet. setValue lays out the rows in groups of three per question and uses
 * getDecimalValue to type each cell. The shared reportItemCreator must have setParentDataunitId
 * set before its queries run.
 */
using Core;
using Definition;
using Definition.QuestionSetting;
using OfficeOpenXml;
using OfficeOpenXml.DataValidation;
using OfficeOpenXml.Style;
using QuestionSettingBL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ReportCreatorBL
{
    class OutputReportCreator_QSA
    {
        /// <summary>
        /// Supplies every query the report uses. createQSAReport_Exam sets its setParentDataunitId
        /// before each test, so later calls read that test's data.
        /// </summary>
        public ReportItemCreator reportItemCreator;

        long DataUnitId;
        string DataunitName;
        public string outPutFileName;
        public string customSheetInfoDirectoryPath;
        public string ExamName = "";
        DataunitEntity dataUnitEntity;
        DataTable ExamineeDt;
        string connectionString_Master;
        SheetInfoEntity sheetInfoEntity;
        Core.BaseDAO.DBType dbType_Master;
        Dictionary<long, string> directoryPathDictionary;
        string connectionString_SheetInfo;
        Core.BaseDAO.DBType dbType_SheetInfo;

        /// <summary>
        /// Sheet name for the whole-test sheet, which setValue cloned from the template.
        /// </summary>
        const string workSheetName_all = "全体";
        /// <summary>
        /// Name of the template sheet in the input workbook. Every output sheet is copied from it,
        /// and it is deleted before saving.
        /// </summary>
        const string workSheetName_tmp = "tmp";
        /// <summary>
        /// Chooses which answer-rate query setValue runs and which label it writes at A2.
        /// </summary>
        public enum Enum_CorrectType
        {
            all = 1,
            property = 2,
            yearClass = 3,
        }
        
        public Dictionary<string, string> TestFolderDict;
        
        public string AppDispName;
        public GoogleApiCore.ReportUploader Uploader;
        public ReportUploadEntity UploaderEntity;
        /// <summary>
        /// Starts empty and is passed to Uploader.isUploadReport_all, which receives it when a
        /// Google Classroom upload is made.
        /// </summary>
        public List<Task> UploadTaskList;
        
        public OutputReportCreator_QSA(
            ReportItemCreator reportItemCreator,
            long DataUnitId,
            string DataunitName,
            string outPutFileName,
            string customSheetInfoDirectoryPath,
            DataunitEntity dataUnitEntity,
            DataTable ExamineeDt, 
            string connectionString_Master,
            SheetInfoEntity sheetInfoEntity,
            Core.BaseDAO.DBType dbType_Master,
            Dictionary<long, string> directoryPathDictionary,
            string connectionString_SheetInfo,
            Core.BaseDAO.DBType dbType_SheetInfo,
            Dictionary<string, string> testFolderDict,
            string AppDispName,
            GoogleApiCore.ReportUploader Uploader,
            ReportUploadEntity UploaderEntity)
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
        /// Returns true only when at least one test was processed and every processed test
        /// succeeded. It returns false when every dataunit is skipped, and stops at the first
        /// failure.
        /// </summary>
        public bool createQSAReport_Exam(string tmpFileName, string outputFileDir, string choiceXmlPass)
        {
            bool result = false;

            // create
            List<long> dataunitIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(DataUnitId, dataUnitEntity);
            List<string> testFolderList = new List<string>();
            foreach(long dataunitId in dataunitIdList)
            {       
                // Because && binds tighter than ||, a dataunit with a scan count of zero or less
                // is always skipped. Otherwise it is skipped only when it has no registered
                // question setting and the parent's 科目 option is not 自己採点シート.
                int scanCount = ScannedDataEntityUseDataUnit.GetReadCount(connectionString_Master, dataunitId, Core.BaseDAO.DBType.SQLite);

                if (scanCount <= 0 || !QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, dataunitId, Core.BaseDAO.DBType.SQLite)
                    && !("自己採点シート" == dataUnitEntity.GetOptionValue(DataUnitId, "科目").ToString()))
                {
                    continue;
                }
                
                // createQSAReport_Test deletes the template file it receives in its finally block,
                // so each test gets a fresh temp copy and the caller's template survives.
                string tmpFileName_copy = Path.GetTempFileName();
                File.Copy(tmpFileName, tmpFileName_copy, true);

                // Must come before GetTestName and the report queries, which read the dataunit
                // from this shared state.
                reportItemCreator.setParentDataunitId = dataunitId;
                string testName = reportItemCreator.GetTestName(dataunitId);
                testName = Normalization.ToSafetyNameWithoutBackQuart(testName);
                string testFolderName = Path.Combine(outputFileDir, testName);
                // Duplicate test names would otherwise share one folder. testFolderList records
                // the names already used so that editSameFolderName can pick a distinct one.
                testFolderName = Normalization.editSameFolderName(testFolderName, testFolderName, testFolderList, 2);
                testFolderList.Add(testFolderName);   
                if (!Directory.Exists(testFolderName))
                {
                    Directory.CreateDirectory(testFolderName);
                }
                result = createQSAReport_Test(tmpFileName_copy, testFolderName, dataunitId, ReportUploadDefs.uploadTypeEnum.none, choiceXmlPass);
                if (!result)
                {
                    break;
                }
            }
      
            return result;
        }     

        /// <summary>
        /// Writes the file "&lt;test name&gt;_問題別選択肢別解答率表.xlsx" into outputFileDir, then uploads it
        /// according to upTypeEnum. Returns false when no examinee attended or when any step
        /// throws. Exceptions are logged, not rethrown, and the template file is deleted in every
        /// case.
        /// </summary>
        public bool createQSAReport_Test(string tmpFileName, string outputFileDir, long dataunitId, ReportUploadDefs.uploadTypeEnum upTypeEnum, string choiceXmlPass)
        {
            bool result = false;
            // These three lookups run outside the try. If they throw, nothing is logged and the
            // finally block does not run, so the temp template is left in place.
            string sheetNum = dataUnitEntity.getSheetNum(dataunitId);
            DataRow sheetInfo = sheetInfoEntity.GetSheet(sheetNum);
            string[] questionIdArray = sheetInfoEntity.GetOptionValueOrderByOptionValueID(Enums.Attribute.QUESTIONTABLE, (int)sheetInfo.Field<long>("ID"), "bigQuestion");
            string questionNameType = dataUnitEntity.GetOptionValue(dataunitId, "questionNameType");

                        
            try
            {
                List<long> examineeIdList = reportItemCreator.GetExamineeIdList_Attending();
                // The early return still goes through the finally block, so the template file is
                // deleted even when no report is written.
                if (examineeIdList.Count == 0)
                {
                    return result;
                }
                // Seeded with the template and whole-test names so that no generated year/class or
                // property sheet name can collide with them.
                List<string> workSheetNameList = new List<string>();
                workSheetNameList.Add(workSheetName_tmp);
                workSheetNameList.Add(workSheetName_all);
                // One-row filter table naming the test as テスト1. Copies of it are extended with
                // year/class or property columns to narrow the later queries.
                DataTable testDt = new DataTable();
                testDt.Columns.Add("テスト");
                testDt.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                DataRow dr = testDt.NewRow();
                dr["テスト"] = "テスト1";
                testDt.Rows.Add(dr);
                List<string> ExamineeKeyPropertyNameList = reportItemCreator.GetExamineeKeyPropertyNameList();
                decimal pointAllocationTest = reportItemCreator.GetPointAllocation_Test(testDt);

                FileInfo fileInfo = new FileInfo(tmpFileName);
                string testNameStr = reportItemCreator.GetTestName(dataunitId);
                string outputFilePass_ForPackage = Normalization.ToSafetyNameWithoutBackQuart(testNameStr);
                // Square brackets become parentheses in the file name, for example "模試[A]" becomes
                // "模試(A)".
                outputFilePass_ForPackage = outputFilePass_ForPackage.Replace("[", "(");
                outputFilePass_ForPackage = outputFilePass_ForPackage.Replace("]", ")");
                outputFilePass_ForPackage = Path.Combine(outputFileDir, outputFilePass_ForPackage + "_問題別選択肢別解答率表.xlsx");
                using (ExcelPackage ep = new ExcelPackage(fileInfo))
                {

                    // Must run before any setValue call, because each output sheet is cloned from
                    // the template and inherits the title and date written here.
                    setTmpValue(ep, testDt, workSheetName_tmp, testNameStr, dataunitId);
                    setValue(ep, testDt, workSheetName_all, Enum_CorrectType.all);
                                        
                    // Copied after the row was added, so the row holds テスト1 and only the two new
                    // year and class cells change inside the loop.
                    DataTable yearClassDt = testDt.Copy();
                    yearClassDt.Columns.Add(ReportItemCreator.GetColumnName_YearValue());
                    yearClassDt.Columns.Add(ReportItemCreator.GetColumnName_ClassValue());

                    DataTable yearClassValueDt = reportItemCreator.GetYearClassValueCount();
                    if(yearClassValueDt != null && yearClassValueDt.Rows.Count > 0)
                    {
                        List<string> yearClassList = new List<string>();
                        // Indexing [2] needs at least three key property names. With fewer, it
                        // throws, and the catch below logs it.
                        yearClassList.Add(ExamineeKeyPropertyNameList[2]);
                        foreach (DataRow r in yearClassValueDt.Rows)
                        {
                            // Builds the sheet name from the row, for example Year 1 and Class 2
                            // give "1年2組". The same string is written to A2 by setValue.
                            string yearClassValue = r["Year"].ToString() + "年" + r["Class"].ToString() + "組";

                            yearClassDt.Rows[0][ReportItemCreator.GetColumnName_YearValue()] = r["Year"].ToString();
                            yearClassDt.Rows[0][ReportItemCreator.GetColumnName_ClassValue()] = r["Class"].ToString();
                            List<long> examineeIdList_YearClass = reportItemCreator.GetExamineeIdList_Attending_OrderByScore_YearClass(yearClassDt);

                            string worksheetName_YearClass = yearClassValue;
                            worksheetName_YearClass = Normalization.ToSafetyNameExcelWorkSheet(worksheetName_YearClass);
                            // Keeps sheet names unique when two year/class values map to the same
                            // safe name.
                            worksheetName_YearClass = Normalization.editSameWorkSheetName(worksheetName_YearClass, worksheetName_YearClass, workSheetNameList, 2);
                            workSheetNameList.Add(worksheetName_YearClass);

                            setValue(ep, yearClassDt, worksheetName_YearClass, Enum_CorrectType.yearClass);
                        }
                    }

                    DataSet choiceInputInfo = new DataSet();
                    // choiceXmlPass is an XML file whose contents decide which property numbers
                    // get sheets.
                    choiceInputInfo.ReadXml(choiceXmlPass);

                    List<int> propertyNumList = OutputReportCreator.GetPropertyNumList(choiceInputInfo);
                    foreach(int num in propertyNumList){

                        // Filter for one property number. Its single row is rewritten for each
                        // property value, for example 属性3 with 属性値1, 属性値2 and so on, up to
                        // propertyCount.
                        DataTable propertyDt = new DataTable();
                        propertyDt.Columns.Add("テスト");
                        propertyDt.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                        propertyDt.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                        dr = propertyDt.NewRow();
                        dr["テスト"] = "テスト1";
                        dr[ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + num.ToString();
                        propertyDt.Rows.Add(dr);
                        int propertyCount = reportItemCreator.GetPropertyValueCount(propertyDt);

                        DataTable propertyValueCountDt = testDt.Copy();
                        propertyValueCountDt.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                        propertyValueCountDt.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + num.ToString();
                        for (int j = 0; j < propertyCount; j++)
                        {

                            // Both tables get the same value. propertyDt is used for the name and
                            // label lookups here, and propertyValueCountDt is passed to setValue
                            // for the query.
                            propertyDt.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (j + 1).ToString();
                            propertyValueCountDt.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (j + 1).ToString();
                            string namelistPropertyName = reportItemCreator.GetNamelistPropertyName(propertyDt);
                            string sheetNamePropertyValue = reportItemCreator.GetPropertyValue(propertyDt);
                            string worksheetName_Property = namelistPropertyName + "（" + sheetNamePropertyValue + "）";                            
                            string worksheetName_Property_Package = namelistPropertyName + "（" + sheetNamePropertyValue + "）";       
                            worksheetName_Property = Normalization.ToSafetyNameExcelWorkSheet(worksheetName_Property);
                            worksheetName_Property = Normalization.editSameWorkSheetName(worksheetName_Property, worksheetName_Property, workSheetNameList, 2);
                            workSheetNameList.Add(worksheetName_Property);

                            setValue(ep, propertyValueCountDt, worksheetName_Property, Enum_CorrectType.property);
                        }

                    }
                    
                    // The template sheet is removed only after every clone has been made from it.
                    ep.Workbook.Worksheets.Delete(workSheetName_tmp);
                    ep.Workbook.Worksheets[1].Select();

                    FileInfo fi = new FileInfo(outputFilePass_ForPackage);
                    ep.SaveAs(fi);
                }

                // upload
                if (upTypeEnum == ReportUploadDefs.uploadTypeEnum.googleClassroom
                    && TestFolderDict != null)
                {
                    // Throws KeyNotFoundException when the dictionary lacks 全体成績資料. The catch logs
                    // it, and the report file already saved stays on disk.
                    string folderName = TestFolderDict["全体成績資料"];
                    // The Drive folder name is the start date in yyyy年M月d日 form, then a space,
                    // then the test name, for example "2021年4月5日 模試".
                    string targetDriveFolderID = Uploader.GetDriveFolderID(
                        DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年M月d日") + " " + reportItemCreator.GetTestName(dataunitId),
                        folderName);
                    Uploader.isUploadReport_all(outputFilePass_ForPackage, targetDriveFolderID, UploadTaskList, "0");
                }
                else if (upTypeEnum == ReportUploadDefs.uploadTypeEnum.microsoftTeams)
                {
                    //같은 폴더에 upload라는 폴더 만들고 거기에 파일을 복사함.
                    //업로드 폴더 내 모든 파일은 팀즈에서 제출할 수 있도록 함.
                    string copyDir = Path.Combine(outputFileDir, "upload");
                    if (!Directory.Exists(copyDir))
                    {
                        Directory.CreateDirectory(copyDir);
                    }
                    string copyFile = Path.Combine(copyDir, Path.GetFileName(outputFilePass_ForPackage));
                    // File.Copy replaces a file of the same name already in the upload folder.
                    File.Copy(outputFilePass_ForPackage, copyFile, true);
                    
                    EnumerableRowCollection<DataRow> submissionDataRow = UploaderEntity.getSubmissionDataRow_teacher();
                    foreach (DataRow dataRow in submissionDataRow)
                    {
                        // One upload is requested per teacher submission row, each using that
                        // row's driveId and itemId. An empty set of rows uploads nothing, but the
                        // result is still true.
                        Uploader.GetUploadFileTaskList_Teams(
                            copyFile,
                            dataRow.Field<string>("driveId"),
                            dataRow.Field<string>("itemId"),
                            Path.GetFileName(copyFile),
                            "",
                            "",
                            ""
                            );
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                // Logs go to a Log subfolder of the configured root save directory, or of the
                // Desktop when that setting is null or names a folder that does not exist.
                string DirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (DirectoryPath == null || !Directory.Exists(DirectoryPath))
                {
                    DirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                DirectoryPath = Path.Combine(DirectoryPath, "Log");
                OutputException.OutputExceptionFile(ex, DirectoryPath, true);
            }
            finally
            {
                if (File.Exists(tmpFileName))
                {
                    File.Delete(tmpFileName);
                }
            }

            return result;
        }
        

        /// <summary>
        /// Only the template sheet is touched: the test name goes to I1 and the start date to N3.
        /// The dt argument is not read. Throws when the workbook has no sheet with the given name.
        /// </summary>
        private void  setTmpValue(ExcelPackage xlsPackage, DataTable dt, string workSheetName, string testName, long dataunitId)
        {
            ExcelWorksheet xlsWorkSheet = null;
            xlsWorkSheet = xlsPackage.Workbook.Worksheets[workSheetName];

            xlsWorkSheet.Cells[1, 9].Value = testName;
            // The month and day are zero-padded here, for example 2021年04月05日, unlike the unpadded
            // form used for the Drive folder name.
            xlsWorkSheet.Cells[3, 14].Value = "実施日：" + DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年MM月dd日");
            xlsWorkSheet.View.SelectedRange = "A1";
            xlsWorkSheet.DefaultRowHeight = 14;
        }

        /// <summary>
        /// Clones the template into a new sheet named workSheetName, fetches the answer-rate table
        /// for cType, and writes it from row 5 down. Row 0 of the table is skipped. The remaining
        /// rows come in groups of three per question: the first row of each group gets the block
        /// borders, the shrink-to-fit style and a "0.0" format on its third row. An unlisted cType
        /// leaves correctTable null and throws.
        /// </summary>
        private void setValue(ExcelPackage xlsPackage, DataTable dt, string workSheetName, Enum_CorrectType cType)
        {
            ExcelWorksheet xlsWorkSheet_tmp = xlsPackage.Workbook.Worksheets[workSheetName_tmp];
            // Add throws when a sheet of that name already exists, which is why callers make every
            // name unique first.
            ExcelWorksheet xlsWorkSheet = xlsPackage.Workbook.Worksheets.Add(workSheetName, xlsWorkSheet_tmp);

            ExcelRange tmpRange;

            DataTable correctTable = null;

            switch (cType)
            {
                case Enum_CorrectType.all:
                    correctTable = reportItemCreator.GetAnswerRateByQuestionAndChoice_Test(dt);
                    break;

                case Enum_CorrectType.property:
                    string namelistPropertyName = reportItemCreator.GetNamelistPropertyName(dt);
                    string sheetNamePropertyValue = reportItemCreator.GetPropertyValue(dt);
                    // Labels the sheet at A2 with the property and its value, for example 性別（男）,
                    // in the same form as the sheet name.
                    xlsWorkSheet.Cells[2, 1].Value = namelistPropertyName + "（" + sheetNamePropertyValue + "）";
                    correctTable = reportItemCreator.GetAnswerRateByQuestionAndChoice_TestxProperty(dt);
                    break;

                case Enum_CorrectType.yearClass:
                    xlsWorkSheet.Cells[2, 1].Value = workSheetName;
                    correctTable = reportItemCreator.GetAnswerRateByQuestionAndChoice_TestxYearClass(dt);
                    break;
            }
            
            // rowNum_Sum keeps the first row of the current three-row group, which the
            // conditional-format formulas point at.
            int rowNum = 5;
            int rowNum_Sum = 5;
            int flg = 0;
            for (int i = 1; i < correctTable.Rows.Count; i++)
            {
                DataRow dr = correctTable.Rows[i];
                tmpRange = xlsWorkSheet.Cells[rowNum, 1, rowNum, 2];
                tmpRange.Merge = true;

                tmpRange = xlsWorkSheet.Cells[rowNum, 3, rowNum, 4];
                tmpRange.Merge = true;

                // For table rows 1, 4, 7 and so on, (i - 1) % 3 is 0, so each group starts at
                // worksheet rows 5, 8, 11 and so on. The i == 1 test adds nothing beyond the
                // modulo.
                if (i == 1 || (i - 1) % 3 == 0)
                {
                    tmpRange = xlsWorkSheet.Cells[rowNum, 1, rowNum, 17];
                    tmpRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;

                    // Borders span rowNum to rowNum + 2, so each group's frame covers its three
                    // rows, with thin lines around columns A–E and P–Q and hair lines in G–N.
                    tmpRange = xlsWorkSheet.Cells[rowNum, 1, rowNum + 2, 5];
                    tmpRange.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    tmpRange.Style.Border.Right.Style = ExcelBorderStyle.Thin;

                    tmpRange = xlsWorkSheet.Cells[rowNum, 16, rowNum + 2, 17];
                    tmpRange.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    tmpRange.Style.Border.Right.Style = ExcelBorderStyle.Thin;

                    tmpRange = xlsWorkSheet.Cells[rowNum, 7, rowNum + 2, 14];
                    tmpRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    tmpRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                    tmpRange = xlsWorkSheet.Cells[rowNum, 1, rowNum + 2, 17];
                    tmpRange.Style.Border.BorderAround(ExcelBorderStyle.Thin);

                    rowNum_Sum = rowNum;

                    //正解設問の選択肢
                    xlsWorkSheet.Cells[rowNum, 3, rowNum, 17].Style.ShrinkToFit = true;

                    //正解率
                    xlsWorkSheet.Cells[rowNum + 2, 5, rowNum + 2, 17].Style.Numberformat.Format = "0.0";

                }
                string rangeStr = "F" + (rowNum).ToString() + ":" + "O" + (rowNum).ToString();
                ExcelAddress ea = new ExcelAddress(rangeStr);
                // Each row's F:O cells turn bold red when column R in the group's first row holds
                // the text True. For example, row 6 tests R5.
                var rule = xlsWorkSheet.ConditionalFormatting.AddExpression(ea);
                rule.Style.Font.Color.Color = System.Drawing.Color.Red;
                rule.Style.Font.Bold = true;
                rule.Formula = "IF(R" + (rowNum_Sum).ToString() + "=\"True\" , TRUE)";

                xlsWorkSheet.Cells[rowNum, 1].Value = dr[0];
                xlsWorkSheet.Cells[rowNum, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                xlsWorkSheet.Cells[rowNum, 3].Value = dr[1];
                xlsWorkSheet.Cells[rowNum, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;


                // On a group's first row, column E gets the raw text, so it is not turned into a
                // number. On the other two rows it is typed by getDecimalValue.
                if ((i - 1) % 3 == 0)
                {
                    xlsWorkSheet.Cells[rowNum, 5].Value =  dr[2].ToString();
                    xlsWorkSheet.Cells[rowNum, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                }
                else
                {
                    getDecimalValue(dr[2].ToString(), xlsWorkSheet.Cells[rowNum, 5]);
                }
                // Copies table columns 3 to 24, 22 values in all, into worksheet columns F to AA.
                // The table must have at least 25 columns, or dr[j] throws.
                int j = 3;
                int y = 6;
                while (j < 22 + 3)
                {
                    getDecimalValue(dr[j].ToString(), xlsWorkSheet.Cells[rowNum, y]);
                    j++;
                    y++;
                }
                rowNum++;
            }

            xlsWorkSheet.DefaultRowHeight = 14;

        }



        /// <summary>
        /// Writes str into the cell as a decimal only when it parses and has no leading zero other
        /// than "0.". For example, "12.5" and "0.5" become numbers, while "05" and "0" stay text.
        /// Numbers are right-aligned, "-" is centered, and any other text is right-aligned. The
        /// return value is the parsed number, or 0 when parsing fails, even when the cell was given
        /// text.
        /// </summary>
        public decimal getDecimalValue(string str, ExcelRange tmpRange)
        {
            decimal num = default(decimal);
            if (decimal.TryParse(str, out num) && (str.StartsWith("0") == false || str.StartsWith("0.") == true))
            {
                tmpRange.Value = num;
                tmpRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            }
            else
            {
                tmpRange.Value = str;
                if (str == "-")
                {
                    tmpRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                }
                else
                {
                    tmpRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                }
            }
            return num;
        }

    }
}
