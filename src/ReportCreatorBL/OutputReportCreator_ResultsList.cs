/*
 * Builds a per-test Excel results list (成績一覧表) from a template workbook with EPPlus, then
 * optionally passes the saved file to a Google Drive or Teams uploader. createResultsList_Test
 * opens the template and adds one sheet per year-class group and one per property value, each
 * copied from the "tmp" sheet. It then fills the existing "全体" sheet, saves, and deletes the
 * template path it was given. createResultsList_Exam repeats this for each qualifying child data
 * unit, giving each run its own temporary copy of the template. setSheet and setTitle share the
 * rowCount field as a row cursor, so setTitle only works when called from setSheet after rowCount
 * has been set to 4.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.IO;

using Core;
using static Core.BaseDAO;
using System.Text.RegularExpressions;
using Definition;

using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Drawing;

using System.Windows.Controls;
using Definition.QuestionSetting;

using GoogleApiCore;

#endregion

namespace ReportCreatorBL
{
    /// <summary>
    /// Holds the inputs for one report run. Every statistic, name and rank comes from the shared
    /// ReportItemCreator. The methods below only arrange those values on worksheets and compute
    /// score rates from them.
    /// </summary>
    internal class OutputReportCreator_ResultsList
    {

        /// <summary>
        /// Chooses the layout setSheet builds. With all, the sheet has only whole-test columns.
        /// With property and yearClass, setSheet adds a subgroup summary row 9 and two extra
        /// per-student columns for rank and deviation inside the group, which moves the student
        /// header and the student rows down by one row.
        /// </summary>
        public enum Enum_CorrectType {
            all = 1,        //分類・設問正答率
            property,        //属性分類別・設問正答率
            yearClass            //年クラス分類別・設問正答率
        }

        public string ExamName = "";

        /// <summary>
        /// Does every database lookup for the report. Its query methods read parameter values from
        /// row 0 of the DataTables passed in. createResultsList_Exam sets setParentDataunitId on
        /// this same instance before each test, so one instance serves several tests in turn.
        /// </summary>
        public ReportItemCreator reportItemCreator;

        private long DataUnitId;
        private String DataunitName;
        /// <summary>
        /// The local variable of the same name in createResultsList_Test shadows this field, so
        /// building a report leaves this value unchanged.
        /// </summary>
        public String outPutFileName;
        public string customSheetInfoDirectoryPath;
        /// <summary>
        /// createResultsList_Exam uses this entity to list the child data units of DataUnitId and
        /// to read the parent's "科目" option.
        /// </summary>
        private DataunitEntity dataUnitEntity;
        private DataTable ExamineeDt;
        /// <summary>
        /// Row cursor shared by setSheet and setTitle. setSheet sets it to 4, setTitle writes its
        /// header rows relative to it and leaves it at 8, and setSheet then writes the summary row
        /// there before moving it to the first student row.
        /// </summary>
        private int rowCount;
        /// <summary>
        /// createResultsList_Exam passes this connection string to the read-count and
        /// question-setting checks. Both of those calls pass BaseDAO.DBType.SQLite as the database
        /// type.
        /// </summary>
        private string connectionString_Master;
        private SheetInfoEntity sheetInfoEntity;
        private BaseDAO.DBType dbType_Master;
        private Dictionary<long, string> directoryPathDictionary;
        private string connectionString_SheetInfo;
        private BaseDAO.DBType dbType_SheetInfo;
        /// <summary>
        /// Maps folder labels to Drive folder IDs. The Google Classroom branch reads the "全体成績資料"
        /// entry as the parent folder and skips the upload entirely when the dictionary is null.
        /// </summary>
        public Dictionary<string,string> TestFolderDict;
        public string AppDispName;
        /// <summary>
        /// In the Google Classroom branch this resolves the dated test folder and uploads the
        /// workbook. In the Teams branch it sends the copied file to each teacher target.
        /// </summary>
        public ReportUploader Uploader;
        /// <summary>
        /// Supplies the teacher rows, with driveId and itemId columns, that the Teams branch
        /// uploads to.
        /// </summary>
        public ReportUploadEntity UploaderEntity;
        /// <summary>
        /// Created empty in the constructor and handed to Uploader.isUploadReport_all in the Google
        /// Classroom branch.
        /// </summary>
        public List<System.Threading.Tasks.Task> UploadTaskList;

        /// <summary>
        /// Only stores its arguments and does no validation. A null dependency therefore shows up
        /// later, at its first use. A null reportItemCreator, for example, fails inside
        /// createResultsList_Test's try block, where the exception is logged and the method returns
        /// false.
        /// </summary>
        public OutputReportCreator_ResultsList(ReportItemCreator reportItemCreator, long DataUnitId, string DataunitName, string outPutFileName, string customSheetInfoDirectoryPath, DataunitEntity dataUnitEntity, DataTable ExamineeDt, string connectionString_Master, SheetInfoEntity sheetInfoEntity, BaseDAO.DBType dbType_Master, Dictionary<long,string> directoryPathDictionary, string connectionString_SheetInfo, BaseDAO.DBType dbType_SheetInfo, Dictionary<string,string> testFolderDict, string AppDispName, ReportUploader Uploader, ReportUploadEntity UploaderEntity)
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

            // The upload task list is the only member this constructor creates itself, so it
            // starts out non-null even when no upload happens.
            this.UploadTaskList = new List<System.Threading.Tasks.Task>();
        }

        /// <summary>
        /// Builds and saves one test's results list and then uploads it for Google Classroom or
        /// Teams; passing none skips both upload branches. Returns true after a successful save and
        /// upload, and also when nobody attended. Returns false when any exception was caught and
        /// logged. The finally block deletes tmpFileName on every path, so callers must pass a
        /// disposable copy of the template. choiceXmlPass is an XML file read into a DataSet for
        /// the output options.
        /// </summary>
        public bool createResultsList_Test(string tmpFileName, string outputFileDir, long dataunitId, ReportUploadDefs.uploadTypeEnum upTypeEnum, string choiceXmlPass)
        {
            bool ret = false;

            try
            {
                // One-row parameter record for ReportItemCreator queries. The test, ExamineeId,
                // property-name and category values are placeholders. setSheet overwrites
                // categoryName, categoryItemName and ExamineeId on row 0 before each lookup, and
                // only row 0 is touched. The property-name column stays unset here and is filled
                // only in copies such as namelistdt2 and setSheet's dt_wLocal.
                DataTable namelistdt = new DataTable();
                namelistdt.Columns.Add("テスト");
                namelistdt.Columns.Add("ExamineeId");
                namelistdt.Columns.Add("テスト属性名称");
                namelistdt.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                namelistdt.Columns.Add("categoryName");
                namelistdt.Columns.Add("categoryItemName");
                DataRow dr = namelistdt.NewRow();
                dr["テスト"] = "テスト1";
                dr["ExamineeId"] = "GetExamineeId";
                dr["テスト属性名称"] = "startDate";
                dr["categoryName"] = "分類1";
                dr["categoryItemName"] = "分類1_1";

                namelistdt.Rows.Add(dr);

                // Parameter record for the property-sheet loop. Row 0's property name and property
                // value are rewritten for each property and each value, and then passed to the
                // count, ID, name and value queries.
                DataTable allpnamelistdt = new DataTable();
                allpnamelistdt.Columns.Add("テスト");
                allpnamelistdt.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                allpnamelistdt.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                allpnamelistdt.Columns.Add("categoryName");
                allpnamelistdt.Columns.Add("categoryItemName");
                dr = allpnamelistdt.NewRow();
                dr["テスト"] = "テスト1";
                dr[ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性1";
                dr["categoryName"] = "分類1";
                dr["categoryItemName"] = "分類1_1";

                allpnamelistdt.Rows.Add(dr);

                //単票プロパティ項目
                List<string> namelistPnamelist = reportItemCreator.GetExamineeKeyPropertyNameList();

                //受験者ID取得
                List<long> examineeIdList = reportItemCreator.GetExamineeIdList_Attending();
                
                // With no attending examinees, the method returns true without creating a
                // workbook. The finally block still deletes tmpFileName, so a true result does not
                // mean an output file exists.
                if (examineeIdList.Count == 0)
                {
                    //受験者IDが存在しない
                    return true;
                }

                FileInfo srcFile = new FileInfo(tmpFileName);
                // The data unit's test name becomes the output file name after it is made
                // file-safe. Square brackets are then turned into parentheses, so "[A]" becomes
                // "(A)". The file is written as TestName + "_成績一覧表.xlsx" in outputFileDir.
                string TestName = reportItemCreator.GetTestName(dataunitId);
                TestName = Normalization.ToSafetyNameWithoutBackQuart(TestName);
                TestName = TestName.Replace("[", "(");
                TestName = TestName.Replace("]", ")");
                string outPutFileName = Path.Combine(outputFileDir, TestName+"_成績一覧表.xlsx");

                // The package is opened on the template file and disposed when this block ends.
                // That happens before the finally block deletes the same path.
                using (ExcelPackage xlsPackage = new ExcelPackage(srcFile))
                {

                    /*テスト内処理開始*/

                    DataSet dset = new DataSet();
                    // A missing or malformed choice XML file throws here. The catch block logs it
                    // and the method returns false before any sheet is built.
                    dset.ReadXml(choiceXmlPass);

                    // グレース点を反映するか否かのフラグ
                    bool isReflectionGrace = false;
                    // The flag comes from the "Chk" column of the first row of
                    // "choiceResultListOutput". A missing table or an empty one leaves it false.
                    // Convert.ToBoolean accepts "True" or "False" text, and other text throws
                    // FormatException, which ends in a false result. The flag only decides which
                    // examinee-ID query feeds each sheet below.
                    if (dset.Tables.Contains("choiceResultListOutput") && dset.Tables["choiceResultListOutput"].Rows.Count > 0)
                    {
                        isReflectionGrace = Convert.ToBoolean(dset.Tables["choiceResultListOutput"].Rows[0]["Chk"]);
                    }
                    
                    // カテゴリ分類リスト
                    List<int> categoryNumList = OutputReportCreator.GetCategoryNumList(dset);

                    /* sheet名用リスト */
                    List<string> SheetNamelist = new List<string>();
                    // The list is seeded with "全体" so that editSameWorkSheetName sees the overall
                    // sheet's name as taken when naming the year-class and property sheets.
                    SheetNamelist.Add("全体");

                    /* 全体成績作成 */
                    DataTable allnamelistdt = namelistdt.Copy();
                    // A copy of namelistdt extended with year and class columns. For each group,
                    // its row 0 receives the group's Year and Class. It is then passed both to the
                    // ID query and to setSheet as dt_cType, so setSheet also writes each student's
                    // ExamineeId into it.
                    allnamelistdt.Columns.Add(ReportItemCreator.GetColumnName_YearValue());
                    allnamelistdt.Columns.Add(ReportItemCreator.GetColumnName_ClassValue());

                    /* 正答率javascript用問題形式設問リスト */
                    List<string> CollectPropertyNameList = reportItemCreator.GetQuestionNumberListForErrata(namelistdt);

                    /* 正答率javascript用年クラス別集計 */

                    DataTable yearClassDt = reportItemCreator.GetYearClassValueCount();
                    // Year-class sheets are made only when GetYearClassValueCount returns rows. A
                    // null or empty result produces none.
                    if (yearClassDt != null && yearClassDt.Rows.Count > 0)
                    {
                        List<string> yearclassshn = new List<string>(); 
                        // One-entry header list holding the third key property name, used as the
                        // column-1 header on year-class sheets. Index 2 needs at least three key
                        // property names. With fewer, ArgumentOutOfRangeException is thrown,
                        // caught below, and the method returns false; this can only happen when
                        // year-class rows exist.
                        yearclassshn.Add(namelistPnamelist[2]);

                        foreach (DataRow dr_yearClassDt in yearClassDt.Rows)
                        {
                            // Label for the group. For example, Year "2" and Class "3" give
                            // "2年3組". The label is used for the sheet name and for the subgroup
                            // summary row.
                            string pVal = dr_yearClassDt["Year"].ToString() + "年" + dr_yearClassDt["Class"].ToString() + "組";

                            allnamelistdt.Rows[0][ReportItemCreator.GetColumnName_YearValue()] = dr_yearClassDt["Year"].ToString();
                            allnamelistdt.Rows[0][ReportItemCreator.GetColumnName_ClassValue()] = dr_yearClassDt["Class"].ToString();

                            // Picks the group's ID list according to the grace flag read from the
                            // choice XML. The chosen list sets how many student rows setSheet
                            // writes and where the last border falls.
                            List<long> examineeIdList2;
                            if (isReflectionGrace)
                            {
                                //グレース点を反映する

                                //受験者ID取得（欠席含む）
                                examineeIdList2 = reportItemCreator.GetExamineeIdList_YearClass(allnamelistdt);
                            }
                            else
                            {
                                //グレース点を反映しない

                                //受験者ID取得（欠席を除く）
                                examineeIdList2 = reportItemCreator.GetExamineeIdList_Attending_YearClass(allnamelistdt);
                            }

                            string wsheetname = pVal;
                            // The label is made valid as a worksheet name, deduplicated against
                            // the names used so far, and recorded so that later year-class and
                            // property sheets avoid it. The same string is passed as both base and
                            // candidate, and the 2 is passed as is.
                            wsheetname = Normalization.ToSafetyNameExcelWorkSheet(wsheetname);
                            wsheetname = Normalization.editSameWorkSheetName(wsheetname, wsheetname, SheetNamelist, 2);
                            SheetNamelist.Add(wsheetname);
                            // namelistdt is passed as dt, for whole-test figures and the category
                            // header counts. allnamelistdt is passed as dt_cType, for the group
                            // summary, group rank, group deviation and group category figures.
                            setSheet(xlsPackage, namelistdt, examineeIdList2, wsheetname, yearclassshn, CollectPropertyNameList, OutputReportCreator_ResultsList.Enum_CorrectType.yearClass,allnamelistdt, dataunitId, pVal, categoryNumList);

                        }
                    }

                    /* 属性毎別シート作成 */
                    List<int> propertyNumList = OutputReportCreator.GetPropertyNumList(dset);

                    // Each configured property number becomes "属性" + pNo on allpnamelistdt.
                    // GetPropertyValueCount then decides how many value sheets follow. A count of
                    // 3 yields values "属性値1" through "属性値3", and a count of 0 yields no sheet for
                    // that property.
                    foreach (int pNo in propertyNumList)
                    {
                        allpnamelistdt.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + pNo.ToString();

                        int PropertyCount = reportItemCreator.GetPropertyValueCount(allpnamelistdt);

                        // A fresh copy per property, extended with a property-value column. Its
                        // property name is fixed for this property, and its value is rewritten for
                        // each value below. It is passed to setSheet as dt_cType.
                        DataTable namelistdt2 = namelistdt.Copy();
                        namelistdt2.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                        namelistdt2.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + pNo.ToString();

                        for (int i = 0; i < PropertyCount; i++)
                        {
                            // The same value label is written to both records. The ID query and
                            // the display-name lookups read allpnamelistdt, while setSheet's group
                            // statistics read namelistdt2.
                            allpnamelistdt.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (i + 1).ToString();
                            namelistdt2.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (i + 1).ToString();
                            
                            //受験者ID取得
                            List<long> examineeIdList2;
                            // Picks the property-value group's ID list according to the grace
                            // flag, as in the year-class loop.
                            if (isReflectionGrace)
                            {
                                //グレース点を反映する

                                //受験者ID取得（欠席含む）
                                examineeIdList2 = reportItemCreator.GetExamineeIdList_Property(allpnamelistdt);
                            }
                            else
                            {
                                //グレース点を反映しない

                                //受験者ID取得（欠席を除く）
                                examineeIdList2 = reportItemCreator.GetExamineeIdList_Attending_Property(allpnamelistdt);
                            }

                            string pName = reportItemCreator.GetNamelistPropertyName(allpnamelistdt);
                            string pVal = reportItemCreator.GetPropertyValue(allpnamelistdt);
                            // Sheet name built from the displayed property name and value with
                            // full-width parentheses. A name P and a value V give "P（V）", which is
                            // then sanitized and deduplicated like the year-class names.
                            string wsheetname = pName+"（"+pVal+"）";
                            wsheetname = Normalization.ToSafetyNameExcelWorkSheet(wsheetname);
                            wsheetname = Normalization.editSameWorkSheetName(wsheetname, wsheetname, SheetNamelist, 2);
                            SheetNamelist.Add(wsheetname);
                            // The full key property list is passed as the leading per-student
                            // columns. pVal becomes the label of the subgroup summary row.
                            setSheet(xlsPackage, namelistdt, examineeIdList2, wsheetname, namelistPnamelist, CollectPropertyNameList, OutputReportCreator_ResultsList.Enum_CorrectType.property, namelistdt2, dataunitId, pVal, categoryNumList);

                            SheetNamelist.Add(wsheetname);
                        }
                    }

                    // For the overall sheet, the grace flag swaps the attending-only list fetched
                    // at the start for GetExamineeIdList. Without the flag, the attending list
                    // stays.
                    if (isReflectionGrace)
                    {
                        //グレース点を反映する

                        //受験者ID取得（欠席含む）
                        examineeIdList = reportItemCreator.GetExamineeIdList();
                    }

                    // The overall sheet is filled last, and setSheet edits the template's existing
                    // "全体" sheet instead of copying "tmp". Passing all selects the layout without
                    // subgroup columns and, through the sheet name, the -2 column offset.
                    setSheet(xlsPackage,namelistdt,examineeIdList,"全体",namelistPnamelist,CollectPropertyNameList,OutputReportCreator_ResultsList.Enum_CorrectType.all,namelistdt,dataunitId,"", categoryNumList);

                    // Marks the worksheet at index 1 of the collection as selected in the saved
                    // workbook.
                    xlsPackage.Workbook.Worksheets[1].Select();

                    //保存
                    FileInfo outFile = new FileInfo(outPutFileName);
                    // Writes the finished workbook to the output path. The template file on disk
                    // is not modified and is deleted in the finally block.
                    xlsPackage.SaveAs(outFile);

                }

                /*テスト内処理終了*/
                if (upTypeEnum == ReportUploadDefs.uploadTypeEnum.googleClassroom)
                {
                    //アップロード
                    if (this.TestFolderDict != null)
                    {
                        // The parent Drive folder comes from the "全体成績資料" entry. A missing key
                        // throws KeyNotFoundException, and the method returns false even though
                        // the workbook is already saved.
                        string parentDirId = this.TestFolderDict["全体成績資料"];
                        // The Drive folder name is the test start date formatted "yyyy年M月d日"
                        // (unpadded, so month 4 day 5 shows as 4月5日, unlike the padded sheet
                        // header), a space, and the test name. An unparseable start date throws
                        // FormatException and ends in a false result after the save.
                        string dirId = Uploader.GetDriveFolderID(DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年M月d日") + " " + reportItemCreator.GetTestName(dataunitId), parentDirId);

                        // Uploads the saved workbook into that folder, passing the shared task
                        // list and the string "0" as given.
                        Uploader.isUploadReport_all(outPutFileName, dirId, UploadTaskList, "0");

                    }
                }
                else if(upTypeEnum == ReportUploadDefs.uploadTypeEnum.microsoftTeams)
                {
                    //このレポートは教員のみが閲覧できるためアップロードは教員のみを対象にする
                    string tempTeamsDir = System.IO.Path.Combine(outputFileDir, "upload");
                    // The Teams copy goes into an "upload" subfolder of outputFileDir, which is
                    // created on first use.
                    if (!System.IO.Directory.Exists(tempTeamsDir))
                    {
                        System.IO.Directory.CreateDirectory(tempTeamsDir);
                    }

                    string copyFile = Path.Combine(tempTeamsDir, System.IO.Path.GetFileName(outPutFileName));
                    // File.Copy replaces a file of that name already in the upload folder.
                    System.IO.File.Copy(outPutFileName, copyFile, true);
                    // Only the teacher rows from UploaderEntity are used. Each row's driveId and
                    // itemId decide where the copy is sent, and the three trailing empty strings
                    // are passed as is.
                    EnumerableRowCollection<DataRow> knStdList = UploaderEntity.getSubmissionDataRow_teacher();
                    foreach (DataRow teacherRow in knStdList)
                    {
                        this.Uploader.GetUploadFileTaskList_Teams(copyFile, teacherRow.Field<string>("driveId"), teacherRow.Field<string>("itemId"), Path.GetFileName(copyFile),"","", "");
                    }
                }
                // Set only after the save and the chosen upload branch have both finished without
                // an exception.
                ret = true;
            }
            catch (Exception e)
            {
                // Error path. The log folder is the configured RootSaveDirectoryPath when it
                // exists, and the Desktop otherwise, with a "Log" subfolder appended. The
                // exception is written there and not rethrown, so the caller sees only false.
                String outputRootDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (outputRootDirectoryPath == null || !Directory.Exists(outputRootDirectoryPath))
                {
                    outputRootDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                outputRootDirectoryPath = Path.Combine(outputRootDirectoryPath, "Log");

                Core.OutputException.OutputExceptionFile(e, outputRootDirectoryPath, true);

            }
            finally
            {
                // Runs on every path, including success, a caught exception and the early return
                // when nobody attended. It removes the template path the caller supplied.
                if (File.Exists(tmpFileName))
                {
                    File.Delete(tmpFileName);
                }
            }

            return ret;
        }

        /// <summary>
        /// Fills one worksheet. Rows 1 to 3 hold the titles, rows 4 to 7 hold setTitle's headers,
        /// and row 8 holds the whole-test summary. Row 9 holds the subgroup summary, except on all.
        /// The student header uses rows 10 and 11 on all, or 11 and 12 otherwise, and students
        /// follow. Student columns are: key properties 1 to 3, name 4 and 5, whole-test score,
        /// rate, rank and deviation 6 to 9, group rank and deviation 10 and 11 on non-all sheets,
        /// then three columns per category item. The method mutates row 0 of dt and dt_cType.
        /// </summary>
        private void setSheet(ExcelPackage xlsPackage,DataTable dt, List<long> ExamineeIdList, string workSheetName, List<string> pNameList, List<string> questionNumberList, Enum_CorrectType cType,DataTable dt_cType,long dataUnitId,string propertyValue, List<int> categoryNumList)
        {
            ExcelWorksheet workSheet = null;
            int offset = 0;

            // The overall sheet already exists in the template. Its offset of -2 moves the summary
            // and category columns two places left, because that sheet has no group rank or
            // deviation columns. The first category column becomes 12 - 2 = 10, right after
            // deviation column 9.
            if (workSheetName == "全体")
            {
                workSheet = xlsPackage.Workbook.Worksheets[workSheetName];
                offset = -2;
            }
            else
            {
                // Every other sheet is a copy of the "tmp" template, added under the given name.
                // Rows 1 and 2 are then set 1.5 points lower than the template's row heights.
                ExcelWorksheet templateWorkSheet = xlsPackage.Workbook.Worksheets["tmp"];
                workSheet = xlsPackage.Workbook.Worksheets.Add(workSheetName, templateWorkSheet);
                for (int r = 1; r <= 2; r++)
                {
                    workSheet.Row(r).Height = templateWorkSheet.Row(r).Height - 1.5;
                }
                templateWorkSheet = null;
            }

            // setTitle reads this value as the category-group row, writes rows 5 to 7 below it,
            // and then advances the cursor to 8.
            rowCount = 4;

            int titleRowNum = rowCount;
            List<int> DeleteWsList = new List<int>();
            // The test name is read from the dataUnitId argument and placed in row 1, column 5.
            // The sheet name goes in row 2 of the same column.
            string ExamName1 = reportItemCreator.GetTestName(dataUnitId);
            workSheet.Cells[1, 5].Value = ExamName1;
            workSheet.Cells[1, 5].Style.Font.Bold = true;
            workSheet.Cells[1, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            workSheet.Cells[2, 5].Value = workSheetName;
            workSheet.Cells[2, 5].Style.Font.Bold = true;
            workSheet.Cells[2, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            /* ヘッダ作成 */
            setTitle(xlsPackage,dt,"全体", workSheet,workSheetName, categoryNumList);
            /* テストの総合設定 */
            workSheet.Cells[rowCount, 4 + offset].Value = "全体";
            // setTitle has just moved rowCount to 8, so these writes and the category averages
            // below land on the whole-test summary row, under the header labels in row 7.
            workSheet.Cells[rowCount, 4 + offset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            workSheet.Cells[rowCount, 6 + offset].Value = reportItemCreator.GetExamineeCount_Test(dt);
            decimal Average = reportItemCreator.GetAverage_Test(dt);
            workSheet.Cells[rowCount, 7 + offset].Value = Average;
            workSheet.Cells[rowCount, 7 + offset].Style.Numberformat.Format = "0.0";
            decimal PointAllocation = reportItemCreator.GetPointAllocation_Test(dt);
            // The rate is average divided by allocation. For example, 72.5 / 100 = 0.725, shown as
            // 72.5% by "0.0%". The check avoids the DivideByZeroException that decimal division by
            // zero throws, and a zero average writes the same 0 anyway.
            if (Average != 0 && PointAllocation != 0)
            {
                workSheet.Cells[rowCount, 8 + offset].Value = Average / PointAllocation;
            }
            else
            {
                workSheet.Cells[rowCount, 8 + offset].Value = 0;
            }
            workSheet.Cells[rowCount, 8 + offset].Style.Numberformat.Format = "0.0%";
            workSheet.Cells[rowCount, 9 + offset].Value = reportItemCreator.GetStandardDiviation_Test(dt);
            workSheet.Cells[rowCount, 9 + offset].Style.Numberformat.Format = "0.0";
            workSheet.Cells[rowCount, 10 + offset].Value = reportItemCreator.GetMaximumScore_Test(dt);
            workSheet.Cells[rowCount, 11 + offset].Value = reportItemCreator.GetMinimumScore_Test(dt);

            var totalRange = workSheet.Cells[rowCount, 4 + offset, rowCount, 11 + offset];
            totalRange.Style.Border.Top.Style = ExcelBorderStyle.Hair;
            totalRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
            totalRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
            totalRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;

            /* 分類毎作成 */
            int rownum = 10;
            // rownum is the row for the category item names in the student header, 10 by default
            // and moved to 11 below on subgroup sheets. width counts category items, and the
            // borders later span width * 3 columns. cateWidth is the column offset of the current
            // category and grows by 3 per item. With categories of 2 and 3 items, the first uses
            // columns 12 to 17, cateWidth becomes 6, and the second uses columns 18 to 26.
            int width = 0;
            int cateWidth = 0;

            foreach (int curCategoryNum in categoryNumList)
            {
                // The category name is written onto row 0 of dt, the shared namelistdt, before its
                // item count is requested. Later loops overwrite this cell again, so no value
                // carries over between sheets unread.
                dt.Rows[0]["categoryName"] = "分類" + curCategoryNum.ToString();
                int CategoryItemCount = reportItemCreator.GetCategoryItemCount(dt);
                // A category with zero items adds no columns, and its first column is not
                // recorded.
                if (CategoryItemCount > 0)
                {
                    width += CategoryItemCount;
                    // Records the first column of each category block. After the students are
                    // written, these columns get a double left border that separates the blocks.
                    DeleteWsList.Add(cateWidth + 12 + offset);
                    for (int j = 0; j < CategoryItemCount; j++)
                    {
                        int CategoryItemVal = j + 1;
                        // Each item works on a copy of dt_cType, so setting the category and item
                        // names does not disturb dt_cType. On the overall sheet dt_cType is
                        // namelistdt itself. Items are numbered from 1, so j = 0 queries "分類N_1".
                        DataTable dt2 = dt_cType.Copy();
                        dt2.Rows[0]["categoryName"] = "分類" + curCategoryNum.ToString();
                        dt2.Rows[0]["categoryItemName"] = "分類" + curCategoryNum.ToString() + "_" + CategoryItemVal.ToString();
                        /* 分類の総合設定 */
                        
                        decimal PointAverage = reportItemCreator.GetAverage_Category(dt2);
                        // Each item has three summary cells: average, rate and standard deviation.
                        // They sit at cateWidth + j * 3 + 12 + offset and the next two columns.
                        workSheet.Cells[rowCount, cateWidth + j * 3 + 12 + offset].Value = PointAverage;
                        workSheet.Cells[rowCount, cateWidth + j * 3 + 12 + offset].Style.Numberformat.Format = "0.0";
                        decimal pointAllo = reportItemCreator.GetPointAllocation_Category(dt2);
                        if (PointAverage != 0 && pointAllo != 0)
                        {
                            workSheet.Cells[rowCount, cateWidth + j * 3 + 13 + offset].Value = PointAverage / pointAllo;
                        }
                        else
                        {
                            workSheet.Cells[rowCount, cateWidth + j * 3 + 13 + offset].Value = 0;
                        }
                        workSheet.Cells[rowCount, cateWidth + j * 3 + 13 + offset].Style.Numberformat.Format = "0.0%";
                        workSheet.Cells[rowCount, cateWidth + j * 3 + 14 + offset].Value = reportItemCreator.GetStandardDiviation_Category(dt2);
                        workSheet.Cells[rowCount, cateWidth + j * 3 + 14 + offset].Style.Numberformat.Format = "0.0";

                        totalRange = workSheet.Cells[rowCount, cateWidth + j * 3 + 12 + offset, rowCount, cateWidth + j * 3 + 14 + offset];
                        totalRange.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                        totalRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                        totalRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                        totalRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                        // On subgroup sheets, the group's category figures go in row 9. These
                        // cells omit offset, which is zero on any sheet except "全体". rownum then
                        // moves to 11 so the student header sits below that extra row.
                        switch (cType)
                        {
                            case Enum_CorrectType.all:
                            //　全体の場合は切り離し
                                break;
                            case Enum_CorrectType.property:
                                decimal PointAverage_Property = reportItemCreator.GetAverage_CategoryxExamineeProperty(dt2);
                                workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 12].Value = PointAverage_Property;
                                workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 12].Style.Numberformat.Format = "0.0";
                                // The group rate divides by the category's own allocation,
                                // pointAllo. For example, 8 / 10 shows as 80.0%.
                                if (PointAverage_Property != 0 && pointAllo != 0)
                                {
                                    workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 13].Value = PointAverage_Property / pointAllo;
                                }
                                else
                                {
                                    workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 13].Value = 0;
                                }
                                workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 13].Style.Numberformat.Format = "0.0%";
                                workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 14].Value = reportItemCreator.GetStandardDiviation_CategoryxPropertyValue(dt2);
                                workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 14].Style.Numberformat.Format = "0.0";

                                totalRange = workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 12, rowCount + 1, cateWidth + j * 3 + 14];
                                totalRange.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                                totalRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                                totalRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                                totalRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                                // 見出し用の列数を繰り下げ
                                rownum = 11;
                                break;
                            case Enum_CorrectType.yearClass:
                                decimal PointAverage_YearClass = reportItemCreator.GetAverage_CategoryxPropertyValue_TestYearClass(dt2);
                                workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 12].Value = PointAverage_YearClass;
                                workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 12].Style.Numberformat.Format = "0.0";
                                if (PointAverage_YearClass != 0 && pointAllo != 0)
                                {
                                    workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 13].Value = PointAverage_YearClass / pointAllo;
                                }
                                else
                                {
                                    workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 13].Value = 0;
                                }
                                workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 13].Style.Numberformat.Format = "0.0%";
                                workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 14].Value = reportItemCreator.GetStandardDiviation_CategoryxPropertyValue_TestYearClass(dt2);
                                workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 14].Style.Numberformat.Format = "0.0";

                                totalRange = workSheet.Cells[rowCount + 1, cateWidth + j * 3 + 12, rowCount + 1, cateWidth + j * 3 + 14];
                                totalRange.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                                totalRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                                totalRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                                totalRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                                // 見出し用の列数を繰り下げ
                                rownum = 11;
                                break;
                        }

                        /* 分類のヘッダ作成 */
                        workSheet.Cells[rownum, 12 + offset + cateWidth + j * 3].Value = reportItemCreator.GetCategoryItemName(dt2);
                        // The item name sits in row rownum and is merged across its three columns
                        // below. ShrinkToFit on the next line applies to the item's average cell
                        // in the summary row.
                        workSheet.Cells[rownum, 12 + offset + cateWidth + j * 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Cells[rowCount, 12 + offset + cateWidth + j * 3].Style.ShrinkToFit = true;
                        //得点
                        workSheet.Cells[rownum + 1, 12 + offset + cateWidth + j * 3].Value = "得点";
                        // Row rownum + 1 labels the three per-student columns for this item, in
                        // the same order the student loop writes them.
                        workSheet.Cells[rownum + 1, 12 + offset + cateWidth + j * 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        //得点率
                        workSheet.Cells[rownum + 1, 13 + offset + cateWidth + j * 3].Value = "得点率";
                        workSheet.Cells[rownum + 1, 13 + offset + cateWidth + j * 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        //偏差値
                        workSheet.Cells[rownum + 1, 14 + offset + cateWidth + j * 3].Value = "偏差値";
                        workSheet.Cells[rownum + 1, 14 + offset + cateWidth + j * 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        //マージ
                        workSheet.Cells[rownum, 12 + offset + cateWidth + j * 3, rownum, 14 + offset + cateWidth + j * 3].Merge = true;

                        // Hair borders box the two header rows of this item's three columns.
                        totalRange = workSheet.Cells[rownum, 12 + offset + cateWidth + j * 3, rownum + 1, 14 + offset + cateWidth + j * 3];
                        totalRange.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                        totalRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                        totalRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                        totalRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                        // Fills both header rows grey from column 1 to the end of the current
                        // category. The end column is 11 + offset + cateWidth + CategoryItemCount
                        // * 3, so 2 items with offset 0 and cateWidth 0 end at column 17. Later
                        // categories repaint from column 1, so the last pass covers the whole
                        // header width.
                        workSheet.Cells[rownum, 1, rownum + 1, 11 + offset + cateWidth + CategoryItemCount * 3].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        workSheet.Cells[rownum, 1, rownum + 1, 11 + offset + cateWidth + CategoryItemCount * 3].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                        
                    }
                    // Moves the start of the next category block three columns per item in this
                    // category.
                    cateWidth += CategoryItemCount * 3;
                }

            }
 
            // Finishes the summary area for the sheet type. Every branch also draws vertical hair
            // borders over the student block, reaching width * 3 + 9 columns on all and width * 3
            // + 11 on subgroup sheets.
            switch (cType)
            {
                case Enum_CorrectType.all:
                    // Vertical borders from header row 11 down to row ExamineeIdList.Count + 11.
                    // With 30 students that is rows 11 to 41, since students occupy rows 12 to 41.
                    totalRange = workSheet.Cells[11, 1, ExamineeIdList.Count + 10 + 1, (width) * 3 + 9];
                    totalRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    totalRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                    break;
                case Enum_CorrectType.property:
                    // Group summary in row 9, labelled with propertyValue. The rate divides the
                    // group average by the whole-test allocation PointAllocation. For example, an
                    // average of 60 with 80 points gives 75.0%.
                    workSheet.Cells[rowCount + 1, 4].Value = propertyValue;
                    workSheet.Cells[rowCount + 1, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    workSheet.Cells[rowCount + 1, 6].Value = reportItemCreator.GetExamineeCount_TestxPropertyValue(dt_cType);
                    decimal average = reportItemCreator.GetAverage_TestPropertyValue(dt_cType);
                    workSheet.Cells[rowCount + 1, 7].Value = average;
                    workSheet.Cells[rowCount + 1, 7].Style.Numberformat.Format = "0.0";
                    if (average != 0 && PointAllocation != 0)
                    {
                        workSheet.Cells[rowCount + 1, 8].Value = average / PointAllocation;
                    }
                    else
                    {
                        workSheet.Cells[rowCount + 1, 8].Value = 0;
                    }
                    workSheet.Cells[rowCount + 1, 8].Style.Numberformat.Format = "0.0%";
                    workSheet.Cells[rowCount + 1, 9].Value = reportItemCreator.GetStandardDiviation_TestxPropertyValue(dt_cType);
                    workSheet.Cells[rowCount + 1, 9].Style.Numberformat.Format = "0.0";
                    workSheet.Cells[rowCount + 1, 10].Value = reportItemCreator.GetMaximumScore_TestxPropertyValue(dt_cType);
                    workSheet.Cells[rowCount + 1, 11].Value = reportItemCreator.GetMinimumScore_TestxPropertyValue(dt_cType);

                    totalRange = workSheet.Cells[rowCount + 1, 4, rowCount + 1, 11];
                    totalRange.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                    totalRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    totalRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    totalRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;


                    // On subgroup sheets the students start one row lower. With 30 students, the
                    // borders run from row 12 to row 42, covering students in rows 13 to 42.
                    totalRange = workSheet.Cells[12, 1, ExamineeIdList.Count + 11 + 1, (width) * 3 + 11];
                    totalRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    totalRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                    break;
                // Same summary as the property branch, but with the year-class statistics.
                // propertyValue here is the "Y年C組" label built by the caller.
                case Enum_CorrectType.yearClass:
                    workSheet.Cells[rowCount + 1, 4].Value = propertyValue;
                    workSheet.Cells[rowCount + 1, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    workSheet.Cells[rowCount + 1, 6].Value = reportItemCreator.GetExamineeCount_TestxYearClass(dt_cType);
                    decimal average_2 = reportItemCreator.GetAverage_TestYearClass(dt_cType);
                    workSheet.Cells[rowCount + 1, 7].Value = average_2;
                    workSheet.Cells[rowCount + 1, 7].Style.Numberformat.Format = "0.0";
                    if (average_2 != 0 && PointAllocation != 0)
                    {
                        workSheet.Cells[rowCount + 1, 8].Value = average_2 / PointAllocation;
                    }
                    else
                    {
                        workSheet.Cells[rowCount + 1, 8].Value = 0;
                    }
                    workSheet.Cells[rowCount + 1, 8].Style.Numberformat.Format = "0.0%";
                    workSheet.Cells[rowCount + 1, 9].Value = reportItemCreator.GetStandardDiviation_TestxYearClass(dt_cType);
                    workSheet.Cells[rowCount + 1, 9].Style.Numberformat.Format = "0.0";
                    workSheet.Cells[rowCount + 1, 10].Value = reportItemCreator.GetMaximumScore_TestxYearClass(dt_cType);
                    workSheet.Cells[rowCount + 1, 11].Value = reportItemCreator.GetMinimumScore_TestxYearClass(dt_cType);

                    totalRange = workSheet.Cells[rowCount + 1, 4, rowCount + 1, 11];
                    totalRange.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                    totalRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    totalRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    totalRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;


                    totalRange = workSheet.Cells[12, 1, ExamineeIdList.Count + 11 + 1, (width) * 3 + 11];
                    totalRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    totalRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                    break;
            }

            // Row 3 shows the start date, zero-padded "yyyy年MM月dd日", merged across columns 5 to 9.
            // An unparseable date throws out of setSheet and ends in createResultsList_Test's
            // catch block.
            workSheet.Cells[3, 5].Value = "実施日：" + DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataUnitId, "startDate")).ToString("yyyy年MM月dd日");
            workSheet.Cells[3, 5].Style.Font.Bold = true;
            workSheet.Cells[3, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            workSheet.Cells[3, 5, 3, 9].Merge = true;
            rowCount++;

            // A minimal record holding only the test and ExamineeId, used for the whole-test rank.
            // It carries no category or property values.
            DataTable dt2local = new DataTable();
            dt2local.Columns.Add("テスト");
            dt2local.Columns.Add("ExamineeId");
            DataRow dr2local = dt2local.NewRow();
            dr2local[0] = "テスト1";
            dr2local[1] = 0;
            dt2local.Rows.Add(dr2local);

            // A copy of dt taken after the category loops, so it keeps their last category values.
            // For each student and each key property, the property name on this copy is rewritten
            // to fetch that property's value.
            DataTable dt_wLocal = dt.Copy();
            // Both values come from changeNumberToAlphabet for the column positions just after the
            // key property columns.
            string ji_1 = Core.OutputData_ElectionManager.changeNumberToAlphabet(pNameList.Count+1);
            string ji_2 = Core.OutputData_ElectionManager.changeNumberToAlphabet(pNameList.Count + 2);

            // Students start at row 12. The subgroup branches add one more row because their
            // header occupies rows 11 and 12.
            rowCount = 11 + 1;

            int colIndex = 1;
            // For absentees, the score, rate and deviation cells are left blank. A rank is still
            // written whenever the returned rank text parses as an integer.
            List<long> examineeId_NoAttend = reportItemCreator.GetExamineeIdList_NoAttending();

            switch (cType)
            {
                case Enum_CorrectType.all:
                    /* 受験者のリストを一行ずつ作成 */
                    foreach (var id in ExamineeIdList)
                    {
                        // The ID is written into every parameter record the lookups read, so each
                        // query in this iteration refers to the current student.
                        int Idint = (int)id;
                        /* 欠席者 */
                        bool Is_NoAttendStudent = examineeId_NoAttend.Contains((long)Idint);

                        /* 弾き残しに引っかからないように、Idを代入しておく */
                        dt.Rows[0]["ExamineeId"] = Idint;
                        dt2local.Rows[0]["ExamineeId"] = Idint;
                        dt_wLocal.Rows[0]["ExamineeId"] = Idint;

                        /* 番号 */
                        colIndex = 1;
                        // One leading column per key property name, so three names fill columns 1
                        // to 3. colIndex is then reset to 4 whatever the count, and unused columns
                        // are removed after the loop.
                        foreach (var pname in pNameList)
                        {
                            dt_wLocal.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = pname;
                            workSheet.Cells[rowCount, colIndex].Value = reportItemCreator.GetExamineePropertyValue(dt_wLocal);
                            workSheet.Cells[rowCount, colIndex].Style.ShrinkToFit = true;
                            workSheet.Cells[rowCount, colIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            colIndex++;
                        }
                        colIndex = 4;

                        /* 生徒氏名 */
                        workSheet.Cells[rowCount, colIndex].Value = reportItemCreator.GetExamineeName(dt);
                        // The name spans columns 4 and 5. The score follows in column 6 and the
                        // rate in column 7.
                        workSheet.Cells[rowCount, colIndex, rowCount, colIndex + 1].Merge = true;
                        workSheet.Cells[rowCount, colIndex, rowCount, colIndex + 1].Style.ShrinkToFit = true;
                        colIndex++;
                        colIndex++;
                        /* 得点 */
                        decimal center = reportItemCreator.GetExamineeScore_Test(dt);
                        // Only attendees get a numeric score. The rate below is score divided by
                        // the whole-test allocation; for example, 45 / 60 = 0.75, shown as 75.0%.
                        if (Is_NoAttendStudent == false)
                        {
                            workSheet.Cells[rowCount, colIndex].Value = center;
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        colIndex++;
                        /* 得点率 */
                        if (Is_NoAttendStudent == false)
                        {
                            if (center != 0 && PointAllocation != 0)
                            {
                                workSheet.Cells[rowCount, colIndex].Value = center / PointAllocation;
                            }
                            else
                            {
                                workSheet.Cells[rowCount, colIndex].Value = 0;
                            }
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0%";
                        colIndex++;
                        /* 順位 テスト内　 */
                        int examRank = 0;

                        // When the rank text does not parse as an integer, the cell is left blank,
                        // and this also applies to absentees.
                        bool rs = int.TryParse(reportItemCreator.GetExamineeRank_Test(dt2local), out examRank);
                        if (rs == true)
                        {
                            // 値が有る場合
                            workSheet.Cells[rowCount, colIndex].Value = examRank;
                        }
                        else
                        {
                            // 値が無い場合
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        colIndex++;
                        /* 偏差値 */
                        decimal Deviation = reportItemCreator.GetExamineeDeviation_Test(dt);
                        if (Is_NoAttendStudent == false)
                        {
                            workSheet.Cells[rowCount, colIndex].Value = Deviation;
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0";
                        colIndex++;
                        /* 分類 */
                        foreach (int curCategoryNum in categoryNumList)
                        {
                            // Category triples start at column 10, in the same order as the header
                            // loop. They line up with the headers when GetCategoryItemCount
                            // returns the same counts for dt here.
                            dt.Rows[0]["categoryName"] = "分類" + curCategoryNum.ToString();
                            int CategoryItemCount = reportItemCreator.GetCategoryItemCount(dt);
                            for (int j = 0; j < CategoryItemCount; j++)
                            {
                                int CategoryItemVal = j + 1;
                                // On the overall sheet, category lookups copy dt, because dt_cType
                                // is that same table there.
                                DataTable dt2 = dt.Copy();
                                dt2.Rows[0]["categoryName"] = "分類" + curCategoryNum.ToString();
                                dt2.Rows[0]["categoryItemName"] = "分類" + curCategoryNum.ToString() + "_" + CategoryItemVal.ToString();

                                /* 得点 */
                                decimal CenterScore = reportItemCreator.GetExamineeScore_Category(dt2);
                                if (Is_NoAttendStudent == false)
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = CenterScore;
                                }
                                else
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = "";
                                }
                                colIndex++;
                                /* 得点率 */
                                decimal pointAllo = reportItemCreator.GetPointAllocation_Category(dt2);
                                if (Is_NoAttendStudent == false)
                                {
                                    if (CenterScore != 0 && pointAllo != 0)
                                    {
                                        workSheet.Cells[rowCount, colIndex].Value = CenterScore / pointAllo;
                                    }
                                    else
                                    {
                                        workSheet.Cells[rowCount, colIndex].Value = 0;
                                    }
                                }
                                else
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = "";
                                }
                                workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0%";
                                colIndex++;
                                /* 偏差値 */
                                decimal CategoryDeviation = reportItemCreator.GetExamineeDeviation_Category(dt2);
                                if (Is_NoAttendStudent == false)
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = CategoryDeviation;
                                }
                                else
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = "";
                                }
                                workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0";
                                colIndex++;
                            }
                        }

                        /* 一つの生徒の次に-を入力 */
                        if ((rowCount >= 16 && (rowCount % 5) == 1) || (ExamineeIdList.Last() == long.Parse(Idint.ToString())))
                        {
                            // Reached every fifth student and on the row of the list's last ID.
                            // Students start at row 12, so rows 16, 21, 26 and so on satisfy
                            // rowCount % 5 == 1. With 12 students, the hair borders fall under
                            // rows 16, 21 and 23.
                            var modifiedRange = workSheet.Cells[rowCount, 1, rowCount, (width) * 3 + 9];
                            modifiedRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                        }

                        rowCount++;
                    }

                    // Draws the double block separators over the header rows 4 to 8 and over rows
                    // 10 to the last student row. This happens before any column deletion, so the
                    // borders move with their cells.
                    foreach (int i in DeleteWsList)
                    {
                        totalRange = workSheet.Cells[4, i, 8, i];
                        totalRange.Style.Border.Left.Style = ExcelBorderStyle.Double;
                        totalRange = workSheet.Cells[10, i, rowCount - 1, i];
                        totalRange.Style.Border.Left.Style = ExcelBorderStyle.Double;
                    }

                    // Header labels in row 10 match the number of key properties. Three names fill
                    // columns 1 to 3 and need no deletion. With zero, or more than three, no
                    // labels are written and no columns are removed.
                    if (pNameList.Count == 3)
                    {
                        workSheet.Cells[10, 1].Value = pNameList[0];
                        workSheet.Cells[10, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Cells[10, 2].Value = pNameList[1];
                        workSheet.Cells[10, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Cells[10, 3].Value = pNameList[2];
                        workSheet.Cells[10, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        var modifiedRange = workSheet.Cells[10, 1, 11, (width) * 3 + 9];
                        modifiedRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        modifiedRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                    }
                    else if (pNameList.Count == 2)
                    {
                        workSheet.Cells[10, 1].Value = pNameList[0];
                        workSheet.Cells[10, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        // Two key properties use two 9.1875-wide columns. Deleting column 3 moves
                        // everything to its right one column left, which is why the fill range
                        // ends one column earlier.
                        workSheet.Column(1).Width = 9.1875;
                        workSheet.Cells[10, 2].Value = pNameList[1];
                        workSheet.Cells[10, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Column(2).Width = 9.1875;
                        workSheet.DeleteColumn(3);
                        workSheet.Cells[10, 2].Style.Border.Right.Style = ExcelBorderStyle.Hair;
                        var modifiedRange = workSheet.Cells[10, 1, 11, (width) * 3 + 9 - 1];
                        modifiedRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        modifiedRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                    }
                    else if (pNameList.Count == 1)
                    {
                        workSheet.Cells[10, 1].Value = pNameList[0];
                        workSheet.Cells[10, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        // One key property gets a single column 18.375 wide, twice the 9.1875 used
                        // above.
                        workSheet.Column(1).Width = 18.375;
                        // Column 3 is removed before column 2. Deleting 2 first would turn the
                        // original column 3 into 2, and DeleteColumn(3) would then remove the
                        // original column 4.
                        workSheet.DeleteColumn(3);
                        workSheet.DeleteColumn(2);
                        workSheet.Cells[10, 1].Style.Border.Right.Style = ExcelBorderStyle.Hair;
                        // The "全体" label was written at column 2 (4 + offset) and is removed with
                        // column 2. It is written again at column 1, with the row-7 header fill
                        // and the borders of rows 7 and 8 restored there. The fill range ends two
                        // columns earlier for the two deleted columns.
                        workSheet.Cells[8, 1].Value = "全体";                    //全体
                        workSheet.Cells[8, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Cells[7, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        workSheet.Cells[7, 1].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                        var modifiedRange = workSheet.Cells[7, 1, 8, 1];
                        modifiedRange.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                        modifiedRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                        modifiedRange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                        modifiedRange.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                        modifiedRange = workSheet.Cells[10, 1, 11, (width) * 3 + 9 - 2];
                        modifiedRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        modifiedRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                    }
                    break;
                case Enum_CorrectType.property:
                    // Subgroup sheets start students at row 13, below the header in rows 11 and
                    // 12.
                    rowCount++;
                    /* 受験者のリストを一行ずつ作成 */
                    foreach (var id in ExamineeIdList)
                    {
                        int Idint = (int)id;

                        /* 欠席者 */
                        bool Is_NoAttendStudent = examineeId_NoAttend.Contains((long)Idint);

                        /* 弾き残しに引っかからないように、Idを代入しておく */
                        dt.Rows[0]["ExamineeId"] = Idint;
                        dt2local.Rows[0]["ExamineeId"] = Idint;
                        dt_wLocal.Rows[0]["ExamineeId"] = Idint;
                        // dt_cType also gets the ID, so the group rank, group deviation and group
                        // category lookups see the current student together with the group fields.
                        dt_cType.Rows[0]["ExamineeId"] = Idint;

                        /* 番号 */
                        colIndex = 1;
                        // The leading key property columns are filled as on the overall sheet, so
                        // the same deletions after the loop apply.
                        foreach (var pname in pNameList)
                        {
                            dt_wLocal.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = pname;
                            workSheet.Cells[rowCount, colIndex].Value = reportItemCreator.GetExamineePropertyValue(dt_wLocal);
                            workSheet.Cells[rowCount, colIndex].Style.ShrinkToFit = true;
                            workSheet.Cells[rowCount, colIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            colIndex++;
                        }
                        colIndex = 4;

                        /* 生徒氏名 */
                        workSheet.Cells[rowCount, colIndex].Value = reportItemCreator.GetExamineeName(dt);
                        workSheet.Cells[rowCount, colIndex, rowCount, colIndex + 1].Merge = true;
                        colIndex++;
                        colIndex++;
                        /* 得点 */
                        decimal center = reportItemCreator.GetExamineeScore_Test(dt);
                        if (Is_NoAttendStudent == false)
                        {
                            workSheet.Cells[rowCount, colIndex].Value = center;
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        colIndex++;
                        /* 得点率 */
                        if (Is_NoAttendStudent == false)
                        {
                            if (center != 0 && PointAllocation != 0)
                            {
                                workSheet.Cells[rowCount, colIndex].Value = center / PointAllocation;
                            }
                            else
                            {
                                workSheet.Cells[rowCount, colIndex].Value = 0;
                            }
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0%";
                        colIndex++;
                        /* 順位 テスト内　 */

                        int examRank = 0;

                        // Whole-test rank, from the minimal record.
                        bool rs = int.TryParse(reportItemCreator.GetExamineeRank_Test(dt2local), out examRank);
                        if (rs == true)
                        {
                            // 値が有る場合
                            workSheet.Cells[rowCount, colIndex].Value = examRank;
                        }
                        else
                        {
                            // 値が無い場合
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        colIndex++;
                        /* 偏差値 */
                        decimal Deviation = reportItemCreator.GetExamineeDeviation_Test(dt);
                        if (Is_NoAttendStudent == false)
                        {
                            workSheet.Cells[rowCount, colIndex].Value = Deviation;
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0";
                        colIndex++;
                        /* 順位 テスト＋属性内　*/
                        rs = int.TryParse(reportItemCreator.GetExamineeRank_Test(dt_cType), out examRank);
                        // The rank inside the property group comes from the same rank method, but
                        // with dt_cType, which carries the property name and value. It goes in
                        // column 10, and the group deviation in column 11.
                        if (rs == true)
                        {
                            // 値が有る場合
                            workSheet.Cells[rowCount, colIndex].Value = examRank;
                        }
                        else
                        {
                            // 値が無い場合
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        colIndex++;
                        /* 偏差値 テスト＋属性毎　*/
                        decimal DeviationPropertyName = reportItemCreator.GetExamineeDeviation_Test_Property(dt_cType);
                        if (Is_NoAttendStudent == false)
                        {
                            workSheet.Cells[rowCount, colIndex].Value = DeviationPropertyName;
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0";
                        colIndex++;

                        /* 分類 */
                        foreach (int curCategoryNum in categoryNumList)
                        {
                            dt.Rows[0]["categoryName"] = "分類" + curCategoryNum.ToString();
                            int CategoryItemCount = reportItemCreator.GetCategoryItemCount(dt);
                            for (int j = 0; j < CategoryItemCount; j++)
                            {
                                int CategoryItemVal = j + 1;
                                // Category lookups copy dt_cType, so the category figures carry
                                // the property filter along with the category fields.
                                DataTable dt2 = dt_cType.Copy();
                                dt2.Rows[0]["categoryName"] = "分類" + curCategoryNum.ToString();
                                dt2.Rows[0]["categoryItemName"] = "分類" + curCategoryNum.ToString() + "_" + CategoryItemVal.ToString();

                                /* 得点 */
                                decimal CenterScore = reportItemCreator.GetExamineeScore_Category(dt2);
                                if (Is_NoAttendStudent == false)
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = CenterScore;
                                }
                                else
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = "";
                                }
                                colIndex++;
                                /* 得点率 */
                                decimal pointAllo = reportItemCreator.GetPointAllocation_Category(dt2);
                                if (Is_NoAttendStudent == false)
                                {
                                    if (CenterScore != 0 && pointAllo != 0)
                                    {
                                        workSheet.Cells[rowCount, colIndex].Value = CenterScore / pointAllo;
                                    }
                                    else
                                    {
                                        workSheet.Cells[rowCount, colIndex].Value = 0;
                                    }
                                }
                                else
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = "";
                                }
                                workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0%";
                                colIndex++;
                                /* 偏差値 */
                                decimal CategoryDeviation = reportItemCreator.GetExamineeDeviation_Category(dt2);
                                if (Is_NoAttendStudent == false)
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = CategoryDeviation;
                                }
                                else
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = "";
                                }
                                workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0";
                                colIndex++;
                            }
                        }

                        /* 一つの生徒の次に-を入力 */
                        if ((rowCount >= 17 && (rowCount - 11) % 5 == 1) || (ExamineeIdList.Last() == long.Parse(Idint.ToString())))
                        {
                            // Students start at row 13, so (rowCount - 11) % 5 == 1 first holds at
                            // row 17 after five students, then at rows 22, 27 and so on, plus the
                            // row of the last ID.
                            var modifiedRange = workSheet.Cells[rowCount, 1, rowCount, (width) * 3 + 11];
                            modifiedRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                        }

                        rowCount++;
                    }

                    foreach (int i in DeleteWsList)
                    {
                        // The block separators here also cover subgroup summary row 9, and the
                        // student part starts at header row 11.
                        totalRange = workSheet.Cells[4, i, 9, i];
                        totalRange.Style.Border.Left.Style = ExcelBorderStyle.Double;
                        totalRange = workSheet.Cells[11, i, rowCount - 1, i];
                        totalRange.Style.Border.Left.Style = ExcelBorderStyle.Double;
                    }

                    // Same label and deletion rules as the overall sheet, one row lower. The fill
                    // covers rows 11 and 12 up to column width * 3 + 11, minus one column per
                    // deleted column.
                    if (pNameList.Count == 3)
                    {
                        workSheet.Cells[11, 1].Value = pNameList[0];
                        workSheet.Cells[11, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Cells[11, 2].Value = pNameList[1];
                        workSheet.Cells[11, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Cells[11, 3].Value = pNameList[2];
                        workSheet.Cells[11, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        var modifiedRange = workSheet.Cells[11, 1, 12, (width) * 3 + 11];
                        modifiedRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        modifiedRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                    }
                    else if (pNameList.Count == 2)
                    {
                        workSheet.Cells[11, 1].Value = pNameList[0];
                        workSheet.Cells[11, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Column(1).Width = 9.1875;
                        workSheet.Cells[11, 2].Value = pNameList[1];
                        workSheet.Cells[11, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Column(2).Width = 9.1875;
                        workSheet.DeleteColumn(3);
                        workSheet.Cells[11, 2].Style.Border.Right.Style = ExcelBorderStyle.Hair;
                        var modifiedRange = workSheet.Cells[11, 1, 12, (width) * 3 + 11 - 1];
                        modifiedRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        modifiedRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                    }
                    else if (pNameList.Count == 1)
                    {
                        workSheet.Cells[11, 1].Value = pNameList[0];
                        workSheet.Cells[11, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Column(1).Width = 18.375;
                        workSheet.DeleteColumn(3);
                        workSheet.DeleteColumn(2);
                        workSheet.Cells[11, 1].Style.Border.Right.Style = ExcelBorderStyle.Hair;
                        var modifiedRange = workSheet.Cells[11, 1, 12, (width) * 3 + 11 - 2];
                        modifiedRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        modifiedRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                    }
                    break;
                case Enum_CorrectType.yearClass:
                    // Students start at row 13, as on property sheets.
                    rowCount++;
                    /* 受験者のリストを一行ずつ作成 */
                    foreach (var id in ExamineeIdList)
                    {
                        int Idint = (int)id;

                        /* 欠席者 */
                        bool Is_NoAttendStudent = examineeId_NoAttend.Contains((long)Idint);

                        /* 弾き残しに引っかからないように、Idを代入しておく */
                        dt.Rows[0]["ExamineeId"] = Idint;
                        dt2local.Rows[0]["ExamineeId"] = Idint;

                        dt_wLocal.Rows[0]["ExamineeId"] = Idint;
                        dt_cType.Rows[0]["ExamineeId"] = Idint;

                        /* 番号 */
                        colIndex = 1;
                        // Only the "番号" property value is written, in column 1. Columns 2 and 3
                        // stay empty and are removed after the loop.
                        dt_wLocal.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "番号";
                        workSheet.Cells[rowCount, colIndex].Value = reportItemCreator.GetExamineePropertyValue(dt_wLocal);
                        workSheet.Cells[rowCount, colIndex].Style.ShrinkToFit = true;
                        workSheet.Cells[rowCount, colIndex].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                        colIndex = 4;

                        /* 生徒氏名 */
                        workSheet.Cells[rowCount, colIndex].Value = reportItemCreator.GetExamineeName(dt);
                        workSheet.Cells[rowCount, colIndex, rowCount, colIndex + 1].Merge = true;
                        colIndex++;
                        colIndex++;
                        /* 得点 */
                        decimal center = reportItemCreator.GetExamineeScore_Test(dt);
                        if (Is_NoAttendStudent == false)
                        {
                            workSheet.Cells[rowCount, colIndex].Value = center;
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        colIndex++;
                        /* 得点率 */
                        if (Is_NoAttendStudent == false)
                        {
                            if (center != 0 && PointAllocation != 0)
                            {
                                workSheet.Cells[rowCount, colIndex].Value = center / PointAllocation;
                            }
                            else
                            {
                                workSheet.Cells[rowCount, colIndex].Value = 0;
                            }
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0%";
                        colIndex++;
                        /* 順位 テスト内　*/

                        int examRank = 0;
                        bool rs;
                        rs = int.TryParse(reportItemCreator.GetExamineeRank_Test(dt2local), out examRank);
                        if (rs == true)
                        {
                            // 値が有る場合
                            workSheet.Cells[rowCount, colIndex].Value = examRank;
                        }
                        else
                        {
                            // 値が無い場合
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        colIndex++;
                        /* 偏差値 */
                        decimal Deviation = reportItemCreator.GetExamineeDeviation_Test(dt);
                        if (Is_NoAttendStudent == false)
                        {
                            workSheet.Cells[rowCount, colIndex].Value = Deviation;
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0";
                        colIndex++;
                        /* 順位 テスト＋年クラス内　*/
                        rs = int.TryParse(reportItemCreator.GetExamineeRank_Test_YearClass(dt_cType), out examRank);
                        // The rank inside the year-class group has its own method, reading the
                        // Year and Class on dt_cType. The year-class deviation follows in column
                        // 11.
                        if (rs == true)
                        {
                            // 値が有る場合
                            workSheet.Cells[rowCount, colIndex].Value = examRank;
                        }
                        else
                        {
                            // 値が無い場合
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        colIndex++;
                        /* 偏差値 テスト＋年クラス毎　*/
                        decimal DeviationYearClass = reportItemCreator.GetExamineeDeviation_Test_YearClass(dt_cType);
                        if (Is_NoAttendStudent == false)
                        {
                            workSheet.Cells[rowCount, colIndex].Value = DeviationYearClass;
                        }
                        else
                        {
                            workSheet.Cells[rowCount, colIndex].Value = "";
                        }
                        workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0";
                        colIndex++;

                        /* 分類 */
                        foreach (int curCategoryNum in categoryNumList)
                        {
                            dt.Rows[0]["categoryName"] = "分類" + curCategoryNum.ToString();
                            int CategoryItemCount = reportItemCreator.GetCategoryItemCount(dt);
                            for (int j = 0; j < CategoryItemCount; j++)
                            {
                                int CategoryItemVal = j + 1;
                                // Category lookups copy dt_cType, so the category figures carry
                                // the year and class.
                                DataTable dt2 = dt_cType.Copy();
                                dt2.Rows[0]["categoryName"] = "分類" + curCategoryNum.ToString();
                                dt2.Rows[0]["categoryItemName"] = "分類" + curCategoryNum.ToString() + "_" + CategoryItemVal.ToString();

                                /* 得点 */
                                decimal CenterScore = reportItemCreator.GetExamineeScore_Category(dt2);
                                if (Is_NoAttendStudent == false)
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = CenterScore;
                                }
                                else
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = "";
                                }
                                colIndex++;
                                /* 得点率 */
                                decimal pointAllo = reportItemCreator.GetPointAllocation_Category(dt2);
                                if (Is_NoAttendStudent == false)
                                {
                                    if (CenterScore != 0 && pointAllo != 0)
                                    {
                                        workSheet.Cells[rowCount, colIndex].Value = CenterScore / pointAllo;
                                    }
                                    else
                                    {
                                        workSheet.Cells[rowCount, colIndex].Value = 0;
                                    }
                                }
                                else
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = "";
                                }
                                workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0%";
                                colIndex++;
                                /* 偏差値 */
                                decimal CategoryDeviation = reportItemCreator.GetExamineeDeviation_Category(dt2);
                                if (Is_NoAttendStudent == false)
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = CategoryDeviation;
                                }
                                else
                                {
                                    workSheet.Cells[rowCount, colIndex].Value = "";
                                }
                                workSheet.Cells[rowCount, colIndex].Style.Numberformat.Format = "0.0";
                                colIndex++;
                            }
                        }

                        /* 一つの生徒の次に-を入力 */
                        if ((rowCount >= 17 && (rowCount - 11) % 5 == 1) || (ExamineeIdList.Last() == long.Parse(Idint.ToString())))
                        {
                            // Same five-row border rhythm as property sheets, starting at row 17.
                            var modifiedRange = workSheet.Cells[rowCount, 1, rowCount, (width) * 3 + 11];
                            modifiedRange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                        }

                        rowCount++;
                    }

                    // Draws the double separators for year-class sheets before the two columns
                    // below are deleted.
                    foreach (int i in DeleteWsList)
                    {
                        totalRange = workSheet.Cells[4, i, 9, i];
                        totalRange.Style.Border.Left.Style = ExcelBorderStyle.Double;
                        totalRange = workSheet.Cells[11, i, rowCount - 1, i];
                        totalRange.Style.Border.Left.Style = ExcelBorderStyle.Double;
                    }

                   
                        // Written at column 10, above the group rank column, before the deletions.
                        // After columns 3 and 2 are removed it sits at column 8.
                        workSheet.Cells[11, 10].Value = "クラス内";


                        // pNameList here is the one-entry list from the caller, so its single name
                        // heads column 1. Columns 3 and then 2 are removed regardless of the
                        // list's length, and the fill ends two columns earlier.
                        workSheet.Cells[11, 1].Value = pNameList[0];
                        workSheet.Cells[11, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Column(1).Width = 18.375;
                        workSheet.DeleteColumn(3);
                        workSheet.DeleteColumn(2);
                        workSheet.Cells[11, 1].Style.Border.Right.Style = ExcelBorderStyle.Hair;
                        
                        var modifiedRange2 = workSheet.Cells[11, 1, 12, (width) * 3 + 11 - 2];
                    
                        modifiedRange2.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        modifiedRange2.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));

                    break;
            }
            // Resets the selection to A1 so each saved sheet opens at its top-left corner.
            workSheet.View.SelectedRange = "A1";
        } //End Create Sheet

        /// <summary>
        /// タイトル欄へ入力
        /// </summary>
        /// <param name="dt">設定リスト</param>
        /// <param name="titleName">シート名</param>
        /// <param name="workSheet">作成シート</param>
        /// <param name="sheetName">作成ワークシート名称</param>
        private void setTitle(ExcelPackage xlsPackage, DataTable dt,string titleName, ExcelWorksheet workSheet, string sheetName, List<int> categoryNumList)
        {
            // Writes the header block between the titles and the summary row, and expects rowCount
            // at 4. Rows 5 to 7 hold "総合", the total allocation, and the labels 人数 through 最低点.
            // Each category gets its name in row 4, item names in row 5, allocations in row 6 and
            // labels in row 7. The offset is chosen from sheetName, and titleName is not read.
            // rowCount is left at 8 for setSheet.
            int setOffset = 0;
            if (sheetName == "全体")
            {
                setOffset = -2;
            }
            // With offset 0, "総合" spans columns 7 to 11 in row 5. The "配点" label sits in column 7
            // of row 6, and the total allocation is merged across columns 8 to 11.
            workSheet.Cells[rowCount + 1, 7 + setOffset].Value = "総合";
            workSheet.Cells[rowCount + 1, 7 + setOffset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            workSheet.Cells[rowCount + 2, 7 + setOffset].Value = "配点";
            workSheet.Cells[rowCount + 2, 7 + setOffset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            workSheet.Cells[rowCount + 2, 8 + setOffset].Value = reportItemCreator.GetPointAllocation_Test(dt);
            workSheet.Cells[rowCount + 2, 8 + setOffset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            // Row 7 labels columns 6 to 11 (4 to 9 on "全体"), the same columns setSheet fills in
            // summary row 8.
            workSheet.Cells[rowCount + 3, 6 + setOffset].Value = "人数";
            workSheet.Cells[rowCount + 3, 6 + setOffset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            workSheet.Cells[rowCount + 3, 7 + setOffset].Value = "平均点";
            workSheet.Cells[rowCount + 3, 7 + setOffset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            workSheet.Cells[rowCount + 3, 8 + setOffset].Value = "得点率";
            workSheet.Cells[rowCount + 3, 8 + setOffset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            workSheet.Cells[rowCount + 3, 9 + setOffset].Value = "標準偏差";
            workSheet.Cells[rowCount + 3, 9 + setOffset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            workSheet.Cells[rowCount + 3, 10 + setOffset].Value = "最高点";
            workSheet.Cells[rowCount + 3, 10 + setOffset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            workSheet.Cells[rowCount + 3, 11 + setOffset].Value = "最低点";
            workSheet.Cells[rowCount + 3, 11 + setOffset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            workSheet.Cells[rowCount + 1, 7 + setOffset, rowCount + 1, 11 + setOffset].Merge = true;
            workSheet.Cells[rowCount + 2, 8 + setOffset, rowCount + 2, 11 + setOffset].Merge = true;


            workSheet.Cells[rowCount + 1, 7 + setOffset].Style.Fill.PatternType = ExcelFillStyle.Solid;
            workSheet.Cells[rowCount + 1, 7 + setOffset].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
            workSheet.Cells[rowCount + 2, 7 + setOffset].Style.Fill.PatternType = ExcelFillStyle.Solid;
            workSheet.Cells[rowCount + 2, 7 + setOffset].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
            workSheet.Cells[rowCount + 3, 4 + setOffset, rowCount + 3, 11 + setOffset].Style.Fill.PatternType = ExcelFillStyle.Solid;
            workSheet.Cells[rowCount + 3, 4 + setOffset, rowCount + 3, 11 + setOffset].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));


            var cellrange = workSheet.Cells[rowCount + 1, 7 + setOffset, rowCount + 2, 11 + setOffset];
            cellrange.Style.Border.Top.Style = ExcelBorderStyle.Hair;
            cellrange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
            cellrange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
            cellrange.Style.Border.Right.Style = ExcelBorderStyle.Hair;

            cellrange = workSheet.Cells[rowCount + 3, 5 + setOffset, rowCount + 3, 11 + setOffset];
            cellrange.Style.Border.Top.Style = ExcelBorderStyle.Hair;
            cellrange.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
            cellrange.Style.Border.Left.Style = ExcelBorderStyle.Hair;
            cellrange.Style.Border.Right.Style = ExcelBorderStyle.Hair;

            // Here width counts columns, three per item, unlike setSheet's width, which counts
            // items. With blocks of 2 and 3 items, the second block starts at 12 + 6 = 18.
            int width = 0;
            foreach (int curCategoryNum in categoryNumList)
            {
                dt.Rows[0]["categoryName"] = "分類" + curCategoryNum.ToString();
                // Categories without items get no header block, matching setSheet, which skips
                // them too.
                int CategoryItemCount = reportItemCreator.GetCategoryItemCount(dt);
                if (CategoryItemCount > 0)
                {
                    workSheet.Cells[rowCount, width + 12 + setOffset].Value = reportItemCreator.GetCategoryName(dt);
                    workSheet.Cells[rowCount, width + 12 + setOffset].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    // The category name is merged across its whole block: for 2 items at offset 0
                    // and width 0, from column 12 to 14 + 3 = 17.
                    workSheet.Cells[rowCount, width + 12 + setOffset, rowCount, width + 14 + setOffset + (CategoryItemCount - 1) * 3].Merge = true;
                    workSheet.Cells[rowCount, width + 12 + setOffset, rowCount, width + 13 + setOffset + (CategoryItemCount - 1) * 3].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    workSheet.Cells[rowCount, width + 12 + setOffset, rowCount, width + 13 + setOffset + (CategoryItemCount - 1) * 3].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));

                    for (int j = 0; j < CategoryItemCount; j++)
                    {
                        int CategoryItemVal = j + 1;
                        // A per-item copy of dt, so the item fields are set without disturbing
                        // dt's category name, which the count above depends on.
                        DataTable dt2 = dt.Copy();
                        dt2.Rows[0]["categoryName"] = "分類" + curCategoryNum.ToString();
                        dt2.Rows[0]["categoryItemName"] = "分類" + curCategoryNum.ToString() + "_" + CategoryItemVal.ToString();
                        workSheet.Cells[rowCount + 1, width + 12 + setOffset + j * 3].Value = reportItemCreator.GetCategoryItemName(dt2);
                        workSheet.Cells[rowCount + 1, width + 12 + setOffset + j * 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Cells[rowCount + 1, width + 12 + setOffset + j * 3].Style.ShrinkToFit = true;

                        workSheet.Cells[rowCount + 2, width + 12 + setOffset + j * 3].Value = "配点";
                        workSheet.Cells[rowCount + 2, width + 12 + setOffset + j * 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        // The item's allocation is merged across the second and third columns of
                        // its triple. The "配点" label occupies the first column.
                        workSheet.Cells[rowCount + 2, width + 13 + setOffset + j * 3].Value = reportItemCreator.GetPointAllocation_Category(dt2);
                        workSheet.Cells[rowCount + 2, width + 13 + setOffset + j * 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                        workSheet.Cells[rowCount + 3, width + 12 + setOffset + j * 3].Value = "平均点";
                        workSheet.Cells[rowCount + 3, width + 12 + setOffset + j * 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Cells[rowCount + 3, width + 13 + setOffset + j * 3].Value = "得点率";
                        workSheet.Cells[rowCount + 3, width + 13 + setOffset + j * 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        workSheet.Cells[rowCount + 3, width + 14 + setOffset + j * 3].Value = "標準偏差";
                        workSheet.Cells[rowCount + 3, width + 14 + setOffset + j * 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                        workSheet.Cells[rowCount + 1, width + 12 + setOffset + j * 3, rowCount + 1, width + 14 + setOffset + j * 3].Merge = true;
                        workSheet.Cells[rowCount + 2, width + 13 + setOffset + j * 3, rowCount + 2, width + 14 + setOffset + j * 3].Merge = true;


                        workSheet.Cells[rowCount + 1, width + 12 + setOffset + j * 3, rowCount + 1, width + 13 + setOffset + j * 3].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        workSheet.Cells[rowCount + 1, width + 12 + setOffset + j * 3, rowCount + 1, width + 13 + setOffset + j * 3].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                        workSheet.Cells[rowCount + 2, width + 12 + setOffset + j * 3].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        workSheet.Cells[rowCount + 2, width + 12 + setOffset + j * 3].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                        workSheet.Cells[rowCount + 3, width + 12 + setOffset + j * 3, rowCount + 3, width + 14 + setOffset + j * 3].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        workSheet.Cells[rowCount + 3, width + 12 + setOffset + j * 3, rowCount + 3, width + 14 + setOffset + j * 3].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                        // Each item's triple gets hair borders over rows 4 to 7. The next
                        // statement then draws a double left border on the block's first column to
                        // separate categories.
                        var cellrange2 = workSheet.Cells[rowCount, width + 12 + setOffset + j * 3, rowCount + 3, width + 14 + setOffset + j * 3];
                        cellrange2.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                        cellrange2.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                        cellrange2.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                        cellrange2.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                    }
                    var cellrange4 = workSheet.Cells[rowCount, width + 12 + setOffset, rowCount + 3, width + 12 + setOffset];
                    cellrange4.Style.Border.Left.Style = ExcelBorderStyle.Double;
                    width += CategoryItemCount * 3;
                }

            }

            // Leaves the cursor at 8, the row setSheet uses for the whole-test summary.
            rowCount = rowCount + 4;

        } //End Set Title Sheet

        /// <summary>
        /// Parses a weight string into a decimal. Characters other than digits, '.' and '/' are
        /// stripped first. "a/b" gives a divided by b, so "2/3" gives 0.666…. More than one slash
        /// gives 1. No slash and nothing left gives 1, and otherwise the text is parsed as a
        /// number, so "1.5x" gives 1.5. "1.2.3" throws FormatException and "1/0" throws
        /// DivideByZeroException.
        /// </summary>
        public decimal getKajyu(string kajuStr)
        {
            decimal kajyu;

            kajyu = 0;

            Regex r = new Regex("[^0-9./]");

            string str = r.Replace(kajuStr, "");

            // The slash test reads the original string, and the split uses the stripped one. The
            // two agree because stripping keeps every '/'.
            if (kajuStr.Contains("/"))
            { 
                string[] strs = str.Split('/');

                if (strs.Length == 2)
                {
                    kajyu = decimal.Parse(strs[0]) / decimal.Parse(strs[1]);
                }
                else
                {
                    kajyu = 1;
                }
            }
            else
            {
                if (str.Length == 0)
                {
                    kajyu = 1;
                }
                else
                {
                    kajyu = decimal.Parse(str);
                }
            }

            return kajyu;
        }

        /// <summary>
        /// 属性名とリストを渡して属性IDを持つデータテーブルを返す
        /// </summary>
        /// <param name="PropertyValue"></param>
        /// <param name="namelistdt"></param>
        /// <returns></returns>
        public DataTable getPropertynamelistdt(String PropertyValue, DataTable namelistdt)
        {
            // Returns a filtered copy of namelistdt and leaves the input unchanged. Each row's "年"
            // and "クラス" values, where those columns exist, are joined as "Y年" + "C組", for example
            // "2年3組". Rows whose joined text differs from PropertyValue are dropped. Removal
            // happens after the loop because changing DataRowCollection while foreach enumerates
            // it throws InvalidOperationException.
            DataTable template = namelistdt.Copy();

            List<DataRow> removeRow = new List<DataRow>();

            foreach (DataRow dr in template.Rows)
            {
                string a = "";
                if (namelistdt.Columns.Contains("年"))
                {
                    a = a + dr["年"].ToString() + "年";
                }
                if (namelistdt.Columns.Contains("クラス"))
                {
                    a = a + dr["クラス"].ToString() + "組";
                }

                if (a != PropertyValue)
                {
                    removeRow.Add(dr);
                }
            }

            foreach (DataRow dr in removeRow)
            {
                template.Rows.Remove(dr);
            }

            return template;

        }
        /// <summary>
        /// 属性名とリストを渡して属性IDを持つデータテーブルを返す
        /// 2014/11/01追加
        /// </summary>
        /// <param name="ProperyName"></param>
        /// <param name="PropertyValue"></param>
        /// <param name="namelistdt"></param>
        /// <returns></returns>
        public DataTable getPropertynamelistdt(String ProperyName, String PropertyValue, DataTable namelistdt)
        {
            // Keeps the rows whose ProperyName column text equals PropertyValue, working on a
            // copy. A column name missing from the table throws ArgumentException from the row
            // indexer. Rows are collected first and removed afterwards, for the same enumeration
            // reason as the overload above.
            DataTable template = namelistdt.Copy();

            List<DataRow> removeRow = new List<DataRow>();

            foreach (DataRow dr in template.Rows)
            {
                if (dr[ProperyName].ToString() != PropertyValue)
                {
                    removeRow.Add(dr);
                }
            }

            foreach (DataRow dr in removeRow)
            {
                template.Rows.Remove(dr);
            }

            return template;

        }
        /// <summary>
        /// Replaces the characters Excel forbids in worksheet names. ':', '\', '/', '?' and '*'
        /// become '_', and brackets become parentheses, so "A/B[1]" becomes "A_B(1)". The length is
        /// not changed.
        /// </summary>
        public string repStr(string str)
        {
            str = str.Replace(':', '_');
            str = str.Replace('\\', '_');
            str = str.Replace('/', '_');
            str = str.Replace('?', '_');
            str = str.Replace('*', '_');
            str = str.Replace('[', '(');
            str = str.Replace(']', ')');

            return str;
        }

        /// <summary>
        /// Copies a DataTable into the sheet with its first cell at row r, column c. Every value is
        /// written through ToString, so numbers land as text cells rather than numeric ones.
        /// </summary>
        public void setRange(DataTable dt, int r, int c, ExcelWorksheet workSheet)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    workSheet.Cells[r + i, c + j].Value = dt.Rows[i][j].ToString();
                }
            }
        }

        /// <summary>
        /// Builds one results list per child data unit, each in its own subfolder, with uploads
        /// disabled. Units with no read scans are skipped. Units without a registered question
        /// setting are skipped too, unless the parent's "科目" option is "自己採点シート". The loop stops at
        /// the first false result. The return value is the last result, so it is false when no unit
        /// is processed.
        /// </summary>
        public bool createResultsList_Exam(string tmpFileName, string outputFileDir, string choiceXmlPass)
        {
            bool ret = false;
            List<Int64> dataunitIdList = this.dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(this.DataUnitId, this.dataUnitEntity);

            List<String> nowHaveFolderList = new List<string>();

            foreach (long _dataunitId in dataunitIdList)
            {
                // A unit with no read count is skipped without touching ret, so skipped units
                // cannot turn a failure into success.
                int cnt = ScannedDataEntityUseDataUnit.GetReadCount(this.connectionString_Master, _dataunitId, BaseDAO.DBType.SQLite);
                if (cnt < 1) continue;

                // The exemption reads the option of DataUnitId, the parent, not _dataunitId. It
                // therefore applies to every child alike or to none.
                if(! QuestionSettingEntity.CheckRegistedQuestionSetting(this.connectionString_Master, _dataunitId, BaseDAO.DBType.SQLite) && !("自己採点シート" == dataUnitEntity.GetOptionValue(DataUnitId, "科目").ToString()))
                {
                    continue;
                }

                // Must come before createResultsList_Test, whose ReportItemCreator queries depend
                // on this parent ID.
                this.reportItemCreator.setParentDataunitId = _dataunitId;

                // createResultsList_Test deletes whatever template path it receives. Each test
                // therefore gets a fresh temporary copy, and the caller's template survives for
                // the next iteration. GetTempFileName already creates an empty file, so the copy
                // must overwrite it.
                string _tmpFileName = System.IO.Path.GetTempFileName();

                File.Copy(tmpFileName, _tmpFileName, true);

                string TestName = reportItemCreator.GetTestName(_dataunitId);
                TestName = Normalization.ToSafetyNameWithoutBackQuart(TestName);

                // The output folder is named after the test and checked against the folders
                // already chosen in this run. Duplicate names go through editSameFolderName before
                // the folder is created.
                string _outputFileDir = Path.Combine(outputFileDir, TestName);
                _outputFileDir = Normalization.editSameFolderName(_outputFileDir, _outputFileDir, nowHaveFolderList, 2);

                nowHaveFolderList.Add(_outputFileDir);

                if (!Directory.Exists(_outputFileDir))
                {
                    Directory.CreateDirectory(_outputFileDir);
                }
                // Uploads are disabled here, so only the workbook is written into the per-test
                // folder.
                ret = createResultsList_Test(_tmpFileName, _outputFileDir, _dataunitId, ReportUploadDefs.uploadTypeEnum.none, choiceXmlPass);
                // Repeats the cleanup that createResultsList_Test's finally block already performs
                // on this temporary path.
                if (File.Exists(_tmpFileName))
                {
                    File.Delete(_tmpFileName);
                }
                // After the first failure, the remaining units are not built. The failure's
                // exception was already logged by createResultsList_Test.
                if (!ret)
                {
                    break;
                }
            }
            return ret;

        }
    }
}
