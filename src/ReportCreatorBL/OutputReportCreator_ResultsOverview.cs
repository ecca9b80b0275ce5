/*
 * Fills the 成績概要 sheet of an Excel workbook with test statistics, saves it under the test's name,
 * and can then hand it to a Google Drive or Teams upload. createResultsOverview_Test writes one
 * overall row, one row per year/class, and one row per value of each examinee property. setTitle
 * draws a header block before each of those sections. The two methods share the rowCount field as
 * a row cursor: setTitle draws at rowCount and moves it down four rows, and data rows are then
 * written at it. createResultsOverview_Exam runs the test routine once per qualifying child data
 * unit, each time on a fresh copy of the workbook.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

using Core;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using PdfDealer;

using Definition;
using Definition.QuestionSetting;
using static Definition.ReportUploadDefs;

using GoogleApiCore;

namespace ReportCreatorBL
{
    /// <summary>
    /// Holds the report context given at construction (query object, data unit, connection
    /// settings, upload targets) plus the row cursor used while building a sheet. One instance can
    /// build several workbooks in turn because each build resets rowCount before drawing.
    /// </summary>
    class OutputReportCreator_ResultsOverview
    {
        /// <summary>
        /// Source of every count, average, allocation and label written to the sheet. Each query
        /// reads its filter values from row 0 of a DataTable passed to it.
        /// </summary>
        public ReportItemCreator reportItemCreator;
        /// <summary>
        /// Parent data unit whose children createResultsOverview_Exam walks. Its 科目 option is also
        /// checked when deciding whether a child without question settings is skipped.
        /// </summary>
        private Int64 DataUnitId;
        private string DataunitName;
        public string outPutFileName;
        public string customSheetInfoDirectoryPath;
        private DataunitEntity dataUnitEntity;
        private DataTable ExamineeDt;
        /// <summary>
        /// Row cursor shared by createResultsOverview_Test and setTitle. It is reset to 4 at the
        /// start of each build, advanced by 4 in setTitle, and advanced by 1 after each data row
        /// and before each later section header.
        /// </summary>
        private int rowCount;
        private string connectionString_Master;
        private SheetInfoEntity sheetInfoEntity;
        private BaseDAO.DBType dbType_Master;
        private Dictionary<Int64, string> directoryPathDictionary;
        private string connectionString_SheetInfo;
        private BaseDAO.DBType dbType_SheetInfo;
        /// <summary>
        /// Folder lookup for the Google Classroom upload. When that upload runs, the dictionary
        /// must contain the key 全体成績資料; otherwise the indexer throws into the catch, and the method
        /// returns false even though the workbook was already saved.
        /// </summary>
        public Dictionary<string, string> TestFolderDict;
        public string AppDispName;

        /// <summary>
        /// Used only after the workbook is saved. For Google Classroom it is asked for a Drive
        /// folder ID and given the file. For Teams it is called once per teacher row.
        /// </summary>
        public ReportUploader Uploader;
        /// <summary>
        /// Supplies the teacher submission rows whose driveId and itemId columns address each Teams
        /// upload.
        /// </summary>
        public ReportUploadEntity UploaderEntity;
        /// <summary>
        /// Starts empty at construction and is handed to isUploadReport_all; nothing in this class
        /// awaits it.
        /// </summary>
        public List<Task> UploadTaskList;

        /// <summary>
        /// Stores every argument as given and creates the empty UploadTaskList. No argument is
        /// checked here, so a null one only surfaces when a build first uses it.
        /// </summary>
        public OutputReportCreator_ResultsOverview(ReportItemCreator reportItemCreator, Int64 DataUnitId, string DataunitName, string outPutFileName, string customSheetInfoDirectoryPath,
            DataunitEntity dataUnitEntity, DataTable ExamineeDt, string connectionString_Master, SheetInfoEntity sheetInfoEntity, BaseDAO.DBType dbType_Master,
            Dictionary<Int64, string> directoryPathDictionary, string connectionString_SheetInfo, BaseDAO.DBType dbType_SheetInfo,
            Dictionary<string, string> testFolderDict, string AppDispName, GoogleApiCore.ReportUploader Uploader, ReportUploadEntity UploaderEntity)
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

        /// <summary>
        /// 成績概要を作成する(テスト)
        /// </summary>
        /// <param name="tmpFileName"></param>
        /// <param name="outputFileDir"></param>
        /// <param name="dataunitId"></param>
        /// <param name="upTypeEnum"></param>
        /// <param name="choiceXmlPass"></param>
        /// <returns></returns>
        public bool createResultsOverview_Test(string tmpFileName, string outputFileDir, Int64 dataunitId, ReportUploadDefs.uploadTypeEnum upTypeEnum, string choiceXmlPass)
        {
            // Stays false unless every step through the upload completes. Any exception is caught
            // below, logged, and leaves it false.
            bool functionReturnValue = false;

            try
            {

                // With no attending examinees, nothing is written and true is returned. The
                // finally block still runs, so tmpFileName is deleted on this path as well.
                List<Int64> ExamineeIdList = reportItemCreator.GetExamineeIdList_Attending();
                if (ExamineeIdList.Count == 0)
                {
                    return true;
                }

                #region 出力設定用データ作成

                // requirement is the one-row filter table the reportItemCreator queries read.
                // setTitle and the category loops overwrite its categoryName cell in place. Each
                // section copies it and adds its own columns (year, class, property value) rather
                // than changing requirement's schema.
                DataTable requirement = new DataTable();
                requirement.Columns.Add("テスト");
                requirement.Columns.Add("ExamineeId");
                requirement.Columns.Add("テスト属性名称");
                // The property-name column header comes from ReportItemCreator, so it matches
                // whatever name the queries look up.
                requirement.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                requirement.Columns.Add("categoryName");
                requirement.Columns.Add("categoryItemName");
                DataRow dRow10 = requirement.NewRow();
                dRow10["テスト"] = "テスト1";
                dRow10["ExamineeId"] = "GetExamineeId";
                dRow10["テスト属性名称"] = "startDate";
                dRow10["categoryName"] = "分類1";
                dRow10["categoryItemName"] = "分類1_1";
                requirement.Rows.Add(dRow10);

                // prehensionPropertyValue is only used to count the values of each examinee
                // property in the property section. Its property-name cell is rewritten there for
                // each 属性N.
                DataTable prehensionPropertyValue = new DataTable();
                prehensionPropertyValue.Columns.Add("テスト");
                prehensionPropertyValue.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyName());
                prehensionPropertyValue.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                prehensionPropertyValue.Columns.Add("categoryName");
                prehensionPropertyValue.Columns.Add("categoryItemName");
                dRow10 = prehensionPropertyValue.NewRow();
                dRow10["テスト"] = "テスト1";
                dRow10[ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性1";
                dRow10["categoryName"] = "分類1";
                dRow10["categoryItemName"] = "分類1_1";
                prehensionPropertyValue.Rows.Add(dRow10);

                List<string> testKeyPropertyNameList = reportItemCreator.GetExamineeKeyPropertyNameList();

                #endregion

                FileInfo newFile = new FileInfo(tmpFileName);

                // The file name uses the sanitized test name with every [ or ] turned into ( or ).
                // For example, if sanitizing leaves A[1], the file becomes A(1)_成績概要.xlsx in
                // outputFileDir. The sheet header below shows the unsanitized name.
                string testName = reportItemCreator.GetTestName(dataunitId);
                testName = Normalization.ToSafetyNameWithoutBackQuart(testName);
                testName = testName.Replace("[", "(");
                testName = testName.Replace("]", ")");
                string outPutFilePath = Path.Combine(outputFileDir, testName + "_成績概要.xlsx");

                // tmpFileName is opened as the starting workbook and must already contain a sheet
                // named 成績概要. Changes are never saved back to it; the result goes to
                // outPutFilePath through SaveAs.
                using (var xlsPackage = new OfficeOpenXml.ExcelPackage(newFile))
                {
                    #region 全体・カテゴリ

                    // The choice XML at choiceXmlPass decides which category numbers (分類N) and
                    // property numbers (属性N) get laid out. A missing or unreadable file throws
                    // into the catch below.
                    DataSet ds = new DataSet();
                    ds.ReadXml(choiceXmlPass);

                    List<int> categoryNumList = OutputReportCreator.GetCategoryNumList(ds);

                    ExcelWorksheet currentWorksheet = null;
                    currentWorksheet = xlsPackage.Workbook.Worksheets["成績概要"];
                    // Reset because the field survives between builds on the same instance.
                    // Starting at 4, setTitle draws the overall header on rows 4–7, and the
                    // overall data row lands on row 8.
                    rowCount = 4;
                    #region テスト名
                    //テスト名
                    string testname = reportItemCreator.GetTestName(dataunitId);
                    // Row 1, column 4 holds the test name. Row 3 receives the test date later,
                    // after the category columns are laid out.
                    currentWorksheet.Cells[1, 4].Value = testname;
                    currentWorksheet.Cells[1, 4].Style.Font.Bold = true;
                    currentWorksheet.Cells[1, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    #endregion
                    // Must run before the overall data row: it draws the header at the current
                    // rowCount and leaves rowCount on the first data row.
                    setTitle(xlsPackage, requirement, "全体", categoryNumList);

                    // Column 2 is the row label; columns 3–8 hold count, average, rate, deviation,
                    // maximum and minimum, matching the labels setTitle puts on the header's last
                    // row.
                    currentWorksheet.Cells[rowCount, 2].Value = "全体";
                    currentWorksheet.Cells[rowCount, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    #region （人数）
                    //人数
                    currentWorksheet.Cells[rowCount, 3].Value = reportItemCreator.GetExamineeCount_Test(requirement);
                    #endregion
                    #region （平均点）
                    //平均点
                    decimal testAverage = reportItemCreator.GetAverage_Test(requirement);
                    currentWorksheet.Cells[rowCount, 4].Value = testAverage;
                    currentWorksheet.Cells[rowCount, 4].Style.Numberformat.Format = "0.0";
                    #endregion
                    #region （得点率）
                    //得点率
                    decimal testAllocation = reportItemCreator.GetPointAllocation_Test(requirement);
                    // The score rate is the average divided by the total allocation, shown as a
                    // percentage: 63.5 / 100 = 0.635 is displayed as 63.5%. Decimal division by
                    // zero throws, so a zero allocation, or a zero average, writes 0 instead.
                    if (testAverage != 0 && testAllocation != 0)
                    {
                        currentWorksheet.Cells[rowCount, 5].Value = testAverage / testAllocation;
                    }
                    else
                    {
                        currentWorksheet.Cells[rowCount, 5].Value = 0;
                    }
                    currentWorksheet.Cells[rowCount, 5].Style.Numberformat.Format = "0.0%";
                    #endregion
                    #region （標準偏差）
                    //標準偏差
                    currentWorksheet.Cells[rowCount, 6].Value = reportItemCreator.GetStandardDiviation_Test(requirement);
                    currentWorksheet.Cells[rowCount, 6].Style.Numberformat.Format = "0.0";
                    #endregion
                    #region （最大値）
                    //最大値
                    currentWorksheet.Cells[rowCount, 7].Value = reportItemCreator.GetMaximumScore_Test(requirement);
                    #endregion
                    #region （最小値）
                    //最小値
                    currentWorksheet.Cells[rowCount, 8].Value = reportItemCreator.GetMinimumScore_Test(requirement);
                    #endregion

                    // Hair border around the label and the six statistics of the overall row
                    // (columns 2–8).
                    ExcelRange range = currentWorksheet.Cells[rowCount, 2, rowCount, 8];
                    range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                    range.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                    #region カテゴリ分類
                    //カテゴリ分類
                    int beforCategoryItemCount = 0;
                    // Category columns start at column 9, three per item: average, rate,
                    // deviation. beforCategoryItemCount is the offset used up by earlier
                    // categories. For example, 分類1 with 2 items fills columns 9–14 and the offset
                    // becomes 6, so 分類2's first item uses columns 15–17. This layout must stay
                    // identical to the one setTitle uses for the headers.
                    foreach (int categoryNum in categoryNumList)
                    {
                        // Rewrites the shared filter in place so GetCategoryItemCount counts the
                        // items of this category. The last category number stays set after the
                        // loop ends.
                        requirement.Rows[0]["categoryName"] = "分類" + categoryNum.ToString();

                        int categoryItemCount = reportItemCreator.GetCategoryItemCount(requirement);
                        // A category with no items takes no columns and leaves the offset
                        // unchanged, matching setTitle, which skips it the same way.
                        if (categoryItemCount > 0)
                        {
                            for (int i = 0; i < categoryItemCount; i++)
                            {
                                int num = i + 1;
                                // Each item gets its own copy of the filter, so setting
                                // categoryItemName does not leak into requirement. For example,
                                // the second item of 分類3 is queried as 分類3_2.
                                DataTable prehensionCategoryPropertyValue = (DataTable)requirement.Copy();
                                prehensionCategoryPropertyValue.Rows[0]["categoryName"] = "分類" + categoryNum.ToString();
                                prehensionCategoryPropertyValue.Rows[0]["categoryItemName"] = "分類" + categoryNum.ToString() + "_" + num.ToString();

                                #region （平均点）
                                //平均点
                                decimal categoryAverage = reportItemCreator.GetAverage_Category(prehensionCategoryPropertyValue);
                                // Item i of a category starts at column 9 + 3i + offset. With
                                // offset 6 and i = 1, the average goes to column 18, the rate to
                                // 19 and the deviation to 20.
                                currentWorksheet.Cells[rowCount, (i * 3) + 9 + beforCategoryItemCount].Value = categoryAverage;
                                currentWorksheet.Cells[rowCount, (i * 3) + 9 + beforCategoryItemCount].Style.Numberformat.Format = "0.0";
                                #endregion
                                #region （得点率）
                                //得点率
                                decimal categoryAllocation = reportItemCreator.GetPointAllocation_Category(prehensionCategoryPropertyValue);
                                // Same zero guard as the overall rate, but using this item's own
                                // allocation.
                                if (categoryAverage != 0 && categoryAllocation != 0)
                                {
                                    currentWorksheet.Cells[rowCount, (i * 3) + 10 + beforCategoryItemCount].Value = categoryAverage / categoryAllocation;
                                }
                                else
                                {
                                    currentWorksheet.Cells[rowCount, (i * 3) + 10 + beforCategoryItemCount].Value = 0;
                                }
                                currentWorksheet.Cells[rowCount, (i * 3) + 10 + beforCategoryItemCount].Style.Numberformat.Format = "0.0%";
                                #endregion
                                #region （標準偏差）
                                //標準偏差
                                currentWorksheet.Cells[rowCount, (i * 3) + 11 + beforCategoryItemCount].Value = reportItemCreator.GetStandardDiviation_Category(prehensionCategoryPropertyValue);
                                currentWorksheet.Cells[rowCount, (i * 3) + 11 + beforCategoryItemCount].Style.Numberformat.Format = "0.0";
                                #endregion

                                range = currentWorksheet.Cells[rowCount, (i * 3) + 9 + beforCategoryItemCount, rowCount, (i * 3) + 11 + beforCategoryItemCount];
                                range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                                range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                                range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                                range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                            }

                            // The first column of each category gets a double left border so
                            // categories read as separate blocks. This runs after the item loop,
                            // so it replaces the hair left edge set there.
                            range = currentWorksheet.Cells[rowCount, 9 + beforCategoryItemCount, rowCount, 9 + beforCategoryItemCount];
                            range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                            range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                            range.Style.Border.Left.Style = ExcelBorderStyle.Double;
                            range.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                            // Moves the offset past this category's three columns per item before
                            // the next category is placed.
                            beforCategoryItemCount += (categoryItemCount * 3);
                        }
                    }
                    #endregion
                    #region 実施日
                    //実施日
                    currentWorksheet.Cells[3, 4].Value = "実施日：" + DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年MM月dd日");
                    // The date is the test's startDate property parsed with DateTime.Parse and
                    // formatted as yyyy年MM月dd日. An unparseable value throws into the catch, and
                    // the build returns false before anything is saved. The cell is merged across
                    // columns 4–8.
                    currentWorksheet.Cells[3, 4].Style.Font.Bold = true;
                    currentWorksheet.Cells[3, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    currentWorksheet.Cells[3, 4, 3, 8].Merge = true;
                    #endregion

                    // Steps past the overall data row. The year/class section then adds one more
                    // row, leaving a blank line before its header.
                    rowCount = rowCount + 1;
                    #endregion

                    #region 年クラス

                    // The year/class section is skipped entirely, header included, when the query
                    // returns null or no rows.
                    DataTable YearClassValueCount = reportItemCreator.GetYearClassValueCount();
                    if (YearClassValueCount != null && YearClassValueCount.Rows.Count > 0)
                    {
                        rowCount = rowCount + 1;
                        setTitle(xlsPackage, requirement, "年クラス", categoryNumList);

                        // Copy of requirement taken after setTitle and extended with year and
                        // class columns, which are overwritten for each group. The per-item copies
                        // below start from this table, so they carry the year/class filter too.
                        DataTable prehensionYearClassPropertyValue = (DataTable)requirement.Copy();
                        prehensionYearClassPropertyValue.Columns.Add(ReportItemCreator.GetColumnName_YearValue());
                        prehensionYearClassPropertyValue.Columns.Add(ReportItemCreator.GetColumnName_ClassValue());

                        for (int i = 0; i < YearClassValueCount.Rows.Count; i++)
                        {
                            // Row label built from the Year and Class columns: Year 2 and Class 3
                            // give 2年3組.
                            string prehensionPropertyValueName = YearClassValueCount.Rows[i]["Year"].ToString() + "年" + YearClassValueCount.Rows[i]["Class"].ToString() + "組";

                            prehensionYearClassPropertyValue.Rows[0][ReportItemCreator.GetColumnName_YearValue()] = YearClassValueCount.Rows[i]["Year"].ToString();
                            prehensionYearClassPropertyValue.Rows[0][ReportItemCreator.GetColumnName_ClassValue()] = YearClassValueCount.Rows[i]["Class"].ToString();

                            currentWorksheet.Cells[rowCount, 2].Value = prehensionPropertyValueName;
                            currentWorksheet.Cells[rowCount, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            #region （人数）
                            //人数
                            currentWorksheet.Cells[rowCount, 3].Value = reportItemCreator.GetExamineeCount_TestxYearClass(prehensionYearClassPropertyValue);
                            #endregion
                            #region （平均点）
                            //平均点
                            decimal testYearClassAverage = reportItemCreator.GetAverage_TestYearClass(prehensionYearClassPropertyValue);
                            currentWorksheet.Cells[rowCount, 4].Value = testYearClassAverage;
                            currentWorksheet.Cells[rowCount, 4].Style.Numberformat.Format = "0.0";
                            #endregion
                            #region （得点率）
                            //得点率
                            if (testYearClassAverage != 0 && testAllocation != 0)
                            {
                                currentWorksheet.Cells[rowCount, 5].Value = testYearClassAverage / testAllocation;
                            }
                            else
                            {
                                currentWorksheet.Cells[rowCount, 5].Value = 0;
                            }
                            currentWorksheet.Cells[rowCount, 5].Style.Numberformat.Format = "0.0%";
                            #endregion
                            #region （標準偏差）
                            //標準偏差
                            currentWorksheet.Cells[rowCount, 6].Value = reportItemCreator.GetStandardDiviation_TestxYearClass(prehensionYearClassPropertyValue);
                            currentWorksheet.Cells[rowCount, 6].Style.Numberformat.Format = "0.0";
                            #endregion
                            #region （最大値）
                            //最大値
                            currentWorksheet.Cells[rowCount, 7].Value = reportItemCreator.GetMaximumScore_TestxYearClass(prehensionYearClassPropertyValue);
                            #endregion
                            #region （最小値）
                            //最小値
                            currentWorksheet.Cells[rowCount, 8].Value = reportItemCreator.GetMinimumScore_TestxYearClass(prehensionYearClassPropertyValue);
                            #endregion

                            // Hair border around columns 2–8 of this group's row, as in the
                            // overall row.
                            range = currentWorksheet.Cells[rowCount, 2, rowCount, 8];
                            range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                            range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                            range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                            range.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                            #region カテゴリ分類
                            //カテゴリ分類
                            beforCategoryItemCount = 0;
                            // Same column layout as the overall row, with the offset reset to 0
                            // for this row. Item counts still come from the shared requirement,
                            // while the values come from the year/class copy.
                            foreach (int categoryNum in categoryNumList)
                            {
                                requirement.Rows[0]["categoryName"] = "分類" + categoryNum.ToString();

                                int categoryItemCount = reportItemCreator.GetCategoryItemCount(requirement);
                                if (categoryItemCount > 0)
                                {
                                    for (int j = 0; j < categoryItemCount; j++)
                                    {
                                        int num = j + 1;
                                        // Starting from the year/class copy means each item's
                                        // figures are limited to both this group and this category
                                        // item.
                                        DataTable prehensionCategoryPropertyValue = (DataTable)prehensionYearClassPropertyValue.Copy();
                                        prehensionCategoryPropertyValue.Rows[0]["categoryName"] = "分類" + categoryNum.ToString();
                                        prehensionCategoryPropertyValue.Rows[0]["categoryItemName"] = "分類" + categoryNum.ToString() + "_" + num.ToString();

                                        #region （平均点）
                                        //平均点
                                        decimal categoryAverage = reportItemCreator.GetAverage_CategoryxPropertyValue_TestYearClass(prehensionCategoryPropertyValue);
                                        currentWorksheet.Cells[rowCount, (j * 3) + 9 + beforCategoryItemCount].Value = categoryAverage;
                                        currentWorksheet.Cells[rowCount, (j * 3) + 9 + beforCategoryItemCount].Style.Numberformat.Format = "0.0";
                                        #endregion
                                        #region （得点率）
                                        //得点率
                                        decimal categoryAllocation = reportItemCreator.GetPointAllocation_Category(prehensionCategoryPropertyValue);
                                        if (categoryAverage != 0 && categoryAllocation != 0)
                                        {
                                            currentWorksheet.Cells[rowCount, (j * 3) + 10 + beforCategoryItemCount].Value = categoryAverage / categoryAllocation;
                                        }
                                        else
                                        {
                                            currentWorksheet.Cells[rowCount, (j * 3) + 10 + beforCategoryItemCount].Value = 0;
                                        }
                                        currentWorksheet.Cells[rowCount, (j * 3) + 10 + beforCategoryItemCount].Style.Numberformat.Format = "0.0%";
                                        #endregion
                                        #region （標準偏差）
                                        //標準偏差
                                        currentWorksheet.Cells[rowCount, (j * 3) + 11 + beforCategoryItemCount].Value = reportItemCreator.GetStandardDiviation_CategoryxPropertyValue_TestYearClass(prehensionCategoryPropertyValue);
                                        currentWorksheet.Cells[rowCount, (j * 3) + 11 + beforCategoryItemCount].Style.Numberformat.Format = "0.0";
                                        #endregion

                                        range = currentWorksheet.Cells[rowCount, (j * 3) + 9 + beforCategoryItemCount, rowCount, (j * 3) + 11 + beforCategoryItemCount];
                                        range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                                        range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                                        range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                                        range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                                    }

                                    range = currentWorksheet.Cells[rowCount, 9 + beforCategoryItemCount, rowCount, 9 + beforCategoryItemCount];
                                    range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                                    range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                                    range.Style.Border.Left.Style = ExcelBorderStyle.Double;
                                    range.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                                    beforCategoryItemCount += (categoryItemCount * 3);
                                }
                            }
                            #endregion

                            // Moves the cursor down so the next group's row follows directly under
                            // this one.
                            rowCount = rowCount + 1;
                        }
                    }
                    #endregion

                    #region 属性分類

                    // Property section: one header block plus a group of rows for each property
                    // number in the choice XML that has at least one value.
                    List<int> propertyNumList = OutputReportCreator.GetPropertyNumList(ds);
                    foreach (int propertyNum in propertyNumList)
                    {
                        prehensionPropertyValue.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + propertyNum.ToString();
                        // Here categoryItemCount is the number of values of property 属性N, not a
                        // category count. When it is zero, the property is skipped with no header.
                        int categoryItemCount = reportItemCreator.GetPropertyValueCount(prehensionPropertyValue);

                        // Filter for this property's rows: requirement plus a property-value
                        // column, with the property name set to 属性N.
                        DataTable prehensionPropertyValueCategory = (DataTable)requirement.Copy();
                        prehensionPropertyValueCategory.Columns.Add(ReportItemCreator.GetColumnName_ExamineePropertyValue());
                        prehensionPropertyValueCategory.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyName()] = "属性" + propertyNum.ToString();

                        if (categoryItemCount > 0)
                        {
                            // The section title is the property's display name, looked up from the
                            // filter rather than the 属性N key.
                            string etPropertyName = reportItemCreator.GetNamelistPropertyName(prehensionPropertyValueCategory);

                            //テスト属性
                            rowCount = rowCount + 1;
                            setTitle(xlsPackage, requirement, etPropertyName, categoryNumList);

                            for (int i = 0; i < categoryItemCount; i++)
                            {
                                // Both filters receive 属性値1, 属性値2, … for value i. Column 2 then
                                // shows the value text looked up for it.
                                prehensionPropertyValue.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (i + 1).ToString();
                                prehensionPropertyValueCategory.Rows[0][ReportItemCreator.GetColumnName_ExamineePropertyValue()] = "属性値" + (i + 1).ToString();

                                currentWorksheet.Cells[rowCount, 2].Value = reportItemCreator.GetPropertyValue(prehensionPropertyValueCategory);
                                currentWorksheet.Cells[rowCount, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                #region （人数）
                                //人数
                                currentWorksheet.Cells[rowCount, 3].Value = reportItemCreator.GetExamineeCount_TestxPropertyValue(prehensionPropertyValueCategory);
                                #endregion
                                #region （平均点）
                                //平均点
                                decimal testPropertyAverage = reportItemCreator.GetAverage_TestPropertyValue(prehensionPropertyValueCategory);
                                currentWorksheet.Cells[rowCount, 4].Value = testPropertyAverage;
                                currentWorksheet.Cells[rowCount, 4].Style.Numberformat.Format = "0.0";
                                #endregion
                                #region （得点率）
                                //得点率
                                if (testPropertyAverage != 0 && testAllocation != 0)
                                {
                                    currentWorksheet.Cells[rowCount, 5].Value = testPropertyAverage / testAllocation;
                                }
                                else
                                {
                                    currentWorksheet.Cells[rowCount, 5].Value = 0;
                                }
                                currentWorksheet.Cells[rowCount, 5].Style.Numberformat.Format = "0.0%";
                                #endregion
                                #region （標準偏差）
                                //標準偏差
                                currentWorksheet.Cells[rowCount, 6].Value = reportItemCreator.GetStandardDiviation_TestxPropertyValue(prehensionPropertyValueCategory);
                                currentWorksheet.Cells[rowCount, 6].Style.Numberformat.Format = "0.0";
                                #endregion
                                #region （最大値）
                                //最大値
                                currentWorksheet.Cells[rowCount, 7].Value = reportItemCreator.GetMaximumScore_TestxPropertyValue(prehensionPropertyValueCategory);
                                #endregion
                                #region （最小値）
                                //最小値
                                currentWorksheet.Cells[rowCount, 8].Value = reportItemCreator.GetMinimumScore_TestxPropertyValue(prehensionPropertyValueCategory);
                                #endregion

                                // Hair border around columns 2–8 of this value's row.
                                range = currentWorksheet.Cells[rowCount, 2, rowCount, 8];
                                range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                                range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                                range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                                range.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                                #region カテゴリ分類
                                //カテゴリ分類
                                beforCategoryItemCount = 0;
                                foreach (int categoryNum in categoryNumList)
                                {
                                    requirement.Rows[0]["categoryName"] = "分類" + categoryNum.ToString();

                                    // categoryItemCount1 keeps the category item count separate
                                    // from the property value count that drives the outer loop.
                                    int categoryItemCount1 = reportItemCreator.GetCategoryItemCount(requirement);
                                    if (categoryItemCount1 > 0)
                                    {
                                        for (int j = 0; j < categoryItemCount1; j++)
                                        {
                                            int num = j + 1;
                                            // Copying the property filter limits each item's
                                            // figures to this property value and this category
                                            // item together.
                                            DataTable prehensionCategoryPropertyValue = (DataTable)prehensionPropertyValueCategory.Copy();
                                            prehensionCategoryPropertyValue.Rows[0]["categoryName"] = "分類" + categoryNum.ToString();
                                            prehensionCategoryPropertyValue.Rows[0]["categoryItemName"] = "分類" + categoryNum.ToString() + "_" + num.ToString();

                                            #region （平均点）
                                            //平均点
                                            decimal categoryAverage = reportItemCreator.GetAverage_CategoryxPropertyValue(prehensionCategoryPropertyValue);
                                            currentWorksheet.Cells[rowCount, (j * 3) + 9 + beforCategoryItemCount].Value = categoryAverage;
                                            currentWorksheet.Cells[rowCount, (j * 3) + 9 + beforCategoryItemCount].Style.Numberformat.Format = "0.0";
                                            #endregion
                                            #region （得点率）
                                            //得点率
                                            decimal categoryAllocation = reportItemCreator.GetPointAllocation_Category(prehensionCategoryPropertyValue);
                                            if (categoryAverage != 0 && categoryAllocation != 0)
                                            {
                                                currentWorksheet.Cells[rowCount, (j * 3) + 10 + beforCategoryItemCount].Value = categoryAverage / categoryAllocation;
                                            }
                                            else
                                            {
                                                currentWorksheet.Cells[rowCount, (j * 3) + 10 + beforCategoryItemCount].Value = 0;
                                            }
                                            currentWorksheet.Cells[rowCount, (j * 3) + 10 + beforCategoryItemCount].Style.Numberformat.Format = "0.0%";
                                            #endregion
                                            #region （標準偏差）
                                            //標準偏差
                                            currentWorksheet.Cells[rowCount, (j * 3) + 11 + beforCategoryItemCount].Value = reportItemCreator.GetStandardDiviation_CategoryxPropertyValue(prehensionCategoryPropertyValue);
                                            currentWorksheet.Cells[rowCount, (j * 3) + 11 + beforCategoryItemCount].Style.Numberformat.Format = "0.0";
                                            #endregion

                                            range = currentWorksheet.Cells[rowCount, (j * 3) + 9 + beforCategoryItemCount, rowCount, (j * 3) + 11 + beforCategoryItemCount];
                                            range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                                            range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                                            range.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                                            range.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                                        }

                                        range = currentWorksheet.Cells[rowCount, 9 + beforCategoryItemCount, rowCount, 9 + beforCategoryItemCount];
                                        range.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                                        range.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                                        range.Style.Border.Left.Style = ExcelBorderStyle.Double;
                                        range.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                                        beforCategoryItemCount += (categoryItemCount1 * 3);
                                    }
                                }
                                #endregion

                                // Moves to the next value's row; the next property adds its own
                                // blank row before its header.
                                rowCount = rowCount + 1;
                            }
                        }
                    }
                    #endregion

                    // Selects the worksheet at index 1 before saving so that sheet is the active
                    // one when the file is opened.
                    xlsPackage.Workbook.Worksheets[1].Select();

                    // SaveAs writes to outPutFilePath and leaves tmpFileName untouched; that file
                    // is removed in finally.
                    FileInfo pathString = new FileInfo(outPutFilePath);
                    xlsPackage.SaveAs(pathString);
                }

                // The Google Classroom upload needs TestFolderDict; when it is null, the Google
                // case does nothing. The Drive folder name is the start date as yyyy年M月d日 (no zero
                // padding), a space, and the unsanitized test name, looked up under the 全体成績資料
                // folder.
                if (upTypeEnum == uploadTypeEnum.googleClassroom && TestFolderDict != null)
                {
                    var parentFolderId = TestFolderDict["全体成績資料"];
                    var driveFolderId = Uploader.GetDriveFolderID(DateTime.Parse(reportItemCreator.GetTestPropertyValue(dataunitId, "startDate")).ToString("yyyy年M月d日") + " " + reportItemCreator.GetTestName(dataunitId), parentFolderId);
                    Uploader.isUploadReport_all(outPutFilePath, driveFolderId, UploadTaskList, "0");
                }
                else if (upTypeEnum == uploadTypeEnum.microsoftTeams)
                {
                    //teamsにファイル配布
                    var outputDir = Path.Combine(outputFileDir, "upload");
                    // Teams: the report is copied, overwriting any existing copy, into an upload
                    // subfolder of outputFileDir that is created on first use. That copy is the
                    // file sent for every teacher row.
                    if (!Directory.Exists(outputDir))
                    {
                        Directory.CreateDirectory(outputDir);
                    }
                    var upOutputPath = Path.Combine(outputDir, Path.GetFileName(outPutFilePath));
                    File.Copy(outPutFilePath, upOutputPath, true);

                    //アップロード先
                    var students = UploaderEntity.getSubmissionDataRow_teacher();
                    // One upload call per teacher submission row, addressed by the row's driveId
                    // and itemId and keeping the report's file name.
                    foreach (var student in students)
                    {
                        Uploader.GetUploadFileTaskList_Teams(upOutputPath, student.Field<string>("driveId"), student.Field<string>("itemId"), Path.GetFileName(upOutputPath), "", "", "" );
                    }
                }

                // Set only after saving and the chosen upload step both return without throwing.
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                // On failure, the exception is written to a Log folder under the configured
                // RootSaveDirectoryPath. If that setting is missing or names no existing
                // directory, the Log folder goes on the Desktop instead. The method then returns
                // false.
                string OutputDirectory = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (OutputDirectory == null || !Directory.Exists(OutputDirectory))
                {
                    OutputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                OutputDirectory = Path.Combine(OutputDirectory, "Log");
                OutputException.OutputExceptionFile(ex, OutputDirectory, true);
            }
            finally
            {
                // Runs on every exit, including the early return for no examinees, so the input
                // workbook is deleted if it still exists. Callers must pass a copy they can afford
                // to lose.
                if (File.Exists(tmpFileName))
                {
                    File.Delete(tmpFileName);
                }
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Draws one four-row section header starting at rowCount: row +0 holds category names; row
        /// +1 holds 総合 and item names; row +2 holds the section title and allocations; row +3 holds
        /// the column labels. It then moves rowCount down by four to the first data row. It also
        /// rewrites dt's categoryName in place, leaving the last category number set.
        /// </summary>
        private void setTitle(ExcelPackage xlsPackage, DataTable dt, string titleName, List<int> categoryNumList)
        {
            ExcelWorksheet currentWorksheet = null;
            currentWorksheet = xlsPackage.Workbook.Worksheets["成績概要"];

            currentWorksheet.Cells[rowCount + 2, 1].Value = titleName;
            currentWorksheet.Cells[rowCount + 2, 1].Style.Font.UnderLine = true;
            currentWorksheet.Cells[rowCount + 2, 1, rowCount + 2, 3].Merge = true;
            currentWorksheet.Cells[rowCount + 1, 4].Value = "総合";
            currentWorksheet.Cells[rowCount + 1, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentWorksheet.Cells[rowCount + 2, 4].Value = "配点";
            currentWorksheet.Cells[rowCount + 2, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            // The total allocation is read from the filter before its categoryName is changed in
            // the loop below.
            currentWorksheet.Cells[rowCount + 2, 5].Value = reportItemCreator.GetPointAllocation_Test(dt);
            currentWorksheet.Cells[rowCount + 2, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentWorksheet.Cells[rowCount + 3, 3].Value = "人数";
            currentWorksheet.Cells[rowCount + 3, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentWorksheet.Cells[rowCount + 3, 4].Value = "平均点";
            currentWorksheet.Cells[rowCount + 3, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentWorksheet.Cells[rowCount + 3, 5].Value = "得点率";
            currentWorksheet.Cells[rowCount + 3, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentWorksheet.Cells[rowCount + 3, 6].Value = "標準偏差";
            currentWorksheet.Cells[rowCount + 3, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentWorksheet.Cells[rowCount + 3, 7].Value = "最高点";
            currentWorksheet.Cells[rowCount + 3, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentWorksheet.Cells[rowCount + 3, 8].Value = "最低点";
            currentWorksheet.Cells[rowCount + 3, 8].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentWorksheet.Cells[rowCount + 1, 4, rowCount + 1, 8].Merge = true;
            currentWorksheet.Cells[rowCount + 2, 5, rowCount + 2, 8].Merge = true;
            #region セルの色指定 白っぽいグレー
            // Light grey fill for the 総合 label, the 配点 label and the whole label row.
            currentWorksheet.Cells[rowCount + 1, 4].Style.Fill.PatternType = ExcelFillStyle.Solid;
            currentWorksheet.Cells[rowCount + 1, 4].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
            currentWorksheet.Cells[rowCount + 2, 4].Style.Fill.PatternType = ExcelFillStyle.Solid;
            currentWorksheet.Cells[rowCount + 2, 4].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
            currentWorksheet.Cells[rowCount + 3, 2, rowCount + 3, 8].Style.Fill.PatternType = ExcelFillStyle.Solid;
            currentWorksheet.Cells[rowCount + 3, 2, rowCount + 3, 8].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
            #endregion
            #region 外枠罫線 細線
            // Hair borders around the 総合/配点 block (rows +1 to +2, columns 4–8) and around the
            // label row (columns 2–8).
            var rangeBorder = currentWorksheet.Cells[rowCount + 1, 4, rowCount + 2, 8];
            rangeBorder.Style.Border.Top.Style = ExcelBorderStyle.Hair;
            rangeBorder.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
            rangeBorder.Style.Border.Left.Style = ExcelBorderStyle.Hair;
            rangeBorder.Style.Border.Right.Style = ExcelBorderStyle.Hair;
            rangeBorder = currentWorksheet.Cells[rowCount + 3, 2, rowCount + 3, 8];
            rangeBorder.Style.Border.Top.Style = ExcelBorderStyle.Hair;
            rangeBorder.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
            rangeBorder.Style.Border.Left.Style = ExcelBorderStyle.Hair;
            rangeBorder.Style.Border.Right.Style = ExcelBorderStyle.Hair;
            #endregion

            #region カテゴリ分類
            // The column offsets here must match those in the data-row loops of
            // createResultsOverview_Test, or values end up under the wrong headers.
            int beforCategoryItemCount = 0;
            foreach (int categoryNum in categoryNumList)
            {
                dt.Rows[0]["categoryName"] = "分類" + categoryNum.ToString();
                int categoryItemCount = reportItemCreator.GetCategoryItemCount(dt);
                if (categoryItemCount > 0)
                {
                    // The category name is merged across all of its item columns. For 2 items at
                    // offset 0, the merge runs from column 9 to 11 + 3 = 14.
                    currentWorksheet.Cells[rowCount, 9 + beforCategoryItemCount].Value = reportItemCreator.GetCategoryName(dt);
                    currentWorksheet.Cells[rowCount, 9 + beforCategoryItemCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    currentWorksheet.Cells[rowCount, 9 + beforCategoryItemCount, rowCount, 11 + (categoryItemCount - 1) * 3 + beforCategoryItemCount].Merge = true;
                    currentWorksheet.Cells[rowCount, 9 + beforCategoryItemCount, rowCount, 10 + (categoryItemCount - 1) * 3 + beforCategoryItemCount].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    currentWorksheet.Cells[rowCount, 9 + beforCategoryItemCount, rowCount, 10 + (categoryItemCount - 1) * 3 + beforCategoryItemCount].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));

                    for (int i = 0; i < categoryItemCount; i++)
                    {
                        int num = i + 1;
                        // A per-item copy keeps categoryItemName out of dt, which is reused for
                        // later categories and by the caller.
                        DataTable prehensionCategoryPropertyValue = dt.Copy();
                        prehensionCategoryPropertyValue.Rows[0]["categoryName"] = "分類" + categoryNum.ToString();
                        prehensionCategoryPropertyValue.Rows[0]["categoryItemName"] = "分類" + categoryNum.ToString() + "_" + num.ToString();

                        // The item name is merged over its three columns on row +1. Row +2 holds
                        // 配点 and the item's allocation merged over the last two columns. Row +3
                        // holds the three statistic labels.
                        currentWorksheet.Cells[rowCount + 1, 9 + i * 3 + beforCategoryItemCount].Value = reportItemCreator.GetCategoryItemName(prehensionCategoryPropertyValue);
                        currentWorksheet.Cells[rowCount + 1, 9 + i * 3 + beforCategoryItemCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        currentWorksheet.Cells[rowCount + 2, 9 + i * 3 + beforCategoryItemCount].Value = "配点";
                        currentWorksheet.Cells[rowCount + 2, 9 + i * 3 + beforCategoryItemCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        currentWorksheet.Cells[rowCount + 2, 10 + i * 3 + beforCategoryItemCount].Value = reportItemCreator.GetPointAllocation_Category(prehensionCategoryPropertyValue);
                        currentWorksheet.Cells[rowCount + 2, 10 + i * 3 + beforCategoryItemCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        currentWorksheet.Cells[rowCount + 3, 9 + i * 3 + beforCategoryItemCount].Value = "平均点";
                        currentWorksheet.Cells[rowCount + 3, 9 + i * 3 + beforCategoryItemCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        currentWorksheet.Cells[rowCount + 3, 10 + i * 3 + beforCategoryItemCount].Value = "得点率";
                        currentWorksheet.Cells[rowCount + 3, 10 + i * 3 + beforCategoryItemCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        currentWorksheet.Cells[rowCount + 3, 11 + i * 3 + beforCategoryItemCount].Value = "標準偏差";
                        currentWorksheet.Cells[rowCount + 3, 11 + i * 3 + beforCategoryItemCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                        currentWorksheet.Cells[rowCount + 1, 9 + i * 3 + beforCategoryItemCount, rowCount + 1, 11 + i * 3 + beforCategoryItemCount].Merge = true;
                        currentWorksheet.Cells[rowCount + 2, 10 + i * 3 + beforCategoryItemCount, rowCount + 2, 11 + i * 3 + beforCategoryItemCount].Merge = true;

                        currentWorksheet.Cells[rowCount + 1, 9 + i * 3 + beforCategoryItemCount, rowCount + 1, 10 + i * 3 + beforCategoryItemCount].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        currentWorksheet.Cells[rowCount + 1, 9 + i * 3 + beforCategoryItemCount, rowCount + 1, 10 + i * 3 + beforCategoryItemCount].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                        currentWorksheet.Cells[rowCount + 2, 9 + i * 3 + beforCategoryItemCount].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        currentWorksheet.Cells[rowCount + 2, 9 + i * 3 + beforCategoryItemCount].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));
                        currentWorksheet.Cells[rowCount + 3, 9 + i * 3 + beforCategoryItemCount, rowCount + 3, 11 + i * 3 + beforCategoryItemCount].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        currentWorksheet.Cells[rowCount + 3, 9 + i * 3 + beforCategoryItemCount, rowCount + 3, 11 + i * 3 + beforCategoryItemCount].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));

                        // Hair box around the item's three columns across all four header rows.
                        var itemBorder = currentWorksheet.Cells[rowCount, 9 + i * 3 + beforCategoryItemCount, rowCount + 3, 11 + i * 3 + beforCategoryItemCount];
                        itemBorder.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                        itemBorder.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                        itemBorder.Style.Border.Left.Style = ExcelBorderStyle.Hair;
                        itemBorder.Style.Border.Right.Style = ExcelBorderStyle.Hair;
                    }

                    // Double left border on the category's first column over the four header rows,
                    // matching the double border drawn on its data rows.
                    rangeBorder = currentWorksheet.Cells[rowCount, 9 + beforCategoryItemCount, rowCount + 3, 9 + beforCategoryItemCount];
                    rangeBorder.Style.Border.Top.Style = ExcelBorderStyle.Hair;
                    rangeBorder.Style.Border.Bottom.Style = ExcelBorderStyle.Hair;
                    rangeBorder.Style.Border.Left.Style = ExcelBorderStyle.Double;
                    rangeBorder.Style.Border.Right.Style = ExcelBorderStyle.Hair;

                    // Moves the offset past this category's three columns per item before the next
                    // category is placed.
                    beforCategoryItemCount += categoryItemCount * 3;
                }
            }
            #endregion

            // Leaves rowCount on the row directly under the label row, where the caller writes the
            // first data row.
            rowCount = rowCount + 4;
        }

        /// <summary>
        /// 成績概要を作成する(模試)
        /// </summary>
        /// <param name="tmpFileName"></param>
        /// <param name="outputFileDir"></param>
        /// <param name="choiceXmlPass"></param>
        /// <returns></returns>
        public bool createResultsOverview_Exam(string tmpFileName, string outputFileDir, string choiceXmlPass)
        {
            // Returns the result of the last child build attempted. It stays false when no child
            // qualifies, and the loop stops at the first child whose build fails, leaving later
            // children unprocessed.
            bool functionReturnValue = false;

            // The list of child units comes from a dataUnitEntity call that takes the parent id;
            // each child that is not skipped is built as its own test.
            List<Int64> childDataunitIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(DataUnitId, dataUnitEntity);
            List<string> entryTestFolder = new List<string>();
            foreach (Int64 childDataunitId in childDataunitIdList)
            {
                //読取実績がないものは除く対応
                int maxReadTime = ScannedDataEntityUseDataUnit.GetReadCount(connectionString_Master, childDataunitId, BaseDAO.DBType.SQLite);
                // A child is skipped when it has never been read (read count below 1), or when it
                // has no registered question setting and the parent unit's 科目 option is not
                // 自己採点シート.
                if (maxReadTime < 1
                    || (!QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, childDataunitId, BaseDAO.DBType.SQLite) && !(("自己採点シート" == dataUnitEntity.GetOptionValue(DataUnitId, "科目").ToString()))))
                {
                    continue;
                }

                // Set to the child before any of the child's queries run, including GetTestName
                // below.
                reportItemCreator.setParentDataunitId = childDataunitId;
                // Each child gets its own temporary copy of the workbook because
                // createResultsOverview_Test deletes the file it receives. Passing tmpFileName
                // directly would leave nothing for the next child.
                string tmpFileNameChild = Path.GetTempFileName();
                File.Copy(tmpFileName, tmpFileNameChild, true);

                string testName = reportItemCreator.GetTestName(childDataunitId);
                testName = Normalization.ToSafetyNameWithoutBackQuart(testName);
                string outputFileTestFolder = Path.Combine(outputFileDir, testName);
                // The folders already taken in this run are passed in, and the chosen path is
                // recorded so later children are checked against it too.
                outputFileTestFolder = Normalization.editSameFolderName(outputFileTestFolder, outputFileTestFolder, entryTestFolder, 2);
                entryTestFolder.Add(outputFileTestFolder);
                if (!Directory.Exists(outputFileTestFolder))
                {
                    Directory.CreateDirectory(outputFileTestFolder);
                }
                // Child builds use uploadTypeEnum.none, so no upload happens for exam children.
                functionReturnValue = createResultsOverview_Test(tmpFileNameChild, outputFileTestFolder, childDataunitId, uploadTypeEnum.none, choiceXmlPass);
                // Removes the child's copy if it still exists after the build.
                if (File.Exists(tmpFileNameChild))
                {
                    File.Delete(tmpFileNameChild);
                }

                if (functionReturnValue == false)
                {
                    break;
                }
            }

            return functionReturnValue;
        }
    }
}
