/*
 * Builds one PDF score report for each selected examinee from an Excel template, using hard-coded
 * sample parameters. A single-row DataTable acts as a query record. Its columns are set to pick a
 * test, category, question or examinee, and each reportItemCreator getter reads that row and
 * returns one value, which ExcelDealer writes into the template's DATA sheet. Values shared by all
 * examinees are written once. Then, for each attending examinee enabled in outPutsetting.xml, the
 * personal blocks are overwritten, layout rows are hidden, one sheet is exported to PDF and the
 * rows are shown again. Excel is shut down and the template file deleted even when an exception
 * escapes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PdfDealer;
using Core;

using System.Linq;

using System.Data;

namespace ReportCreatorBL
{
    public partial class OutputReportCreator : IDisposable
    {
        /// <summary>
        /// テスト用個人成績表作成メソッド
        /// </summary>
        /// <param name="tmpFileName"></param>
        /// <param name="outputFileDir"></param>
        private void createPersonalReport_Test(string tmpFileName, string outputFileDir)
        {
            // The using block disposes excelDealer after the finally block below has already
            // closed the workbook and quit Excel.
            using (var excelDealer = new Core.ExcelDealer())
            {

                try
                {
                    // Excel must be running before OpenExcelFile, and every later ExcelDealer call
                    // relies on the workbook opened below.
                    excelDealer.StartupExcelProcess(false, false);
                    // Every column holds plain text, and the row is a parameter record rather than
                    // report data: the values placed in it decide what each getter call returns.
                    DataTable detailInfo = new DataTable();
                    detailInfo.Columns.Add("テスト");
                    detailInfo.Columns.Add("テスト属性名称");
                    detailInfo.Columns.Add("ExamineePropertyName");
                    detailInfo.Columns.Add("categoryName");
                    detailInfo.Columns.Add("categoryItemName");
                    detailInfo.Columns.Add("ExamineeId");
                    detailInfo.Columns.Add("ChoiceOutPut");
                    detailInfo.Columns.Add("examTypeName");
                    detailInfo.Columns.Add("OldExamNum");
                    detailInfo.Columns.Add("max");
                    detailInfo.Columns.Add("maxSign");
                    detailInfo.Columns.Add("min");
                    detailInfo.Columns.Add("minSign");
                    detailInfo.Columns.Add("QuestionNumber");
                    // These are the starting values. Later code changes single columns of copies
                    // of this row before each getter call, so any column that is not reset keeps
                    // whatever the last section left in it.
                    DataRow test = detailInfo.NewRow();
                    test["テスト"] = "テスト1";
                    test["テスト属性名称"] = "startDate";
                    test["ExamineePropertyName"] = "属性1";
                    test["categoryName"] = "分類1";
                    test["categoryItemName"] = "categoryItem1";
                    test["ExamineeId"] = "GetExamineeId";
                    test["ChoiceOutPut"] = "0";
                    test["examTypeName"] = "受験型1";
                    test["OldExamNum"] = "1";
                    test["max"] = "10";
                    test["maxSign"] = "<=";
                    test["min"] = "0";
                    test["minSign"] = ">";
                    test["QuestionNumber"] = "questionNumberItem2";
                    detailInfo.Rows.Add(test);

                    List<long>testIdList = reportItemCreator.GetExamineeTestIdList_Attending();
                    object[,] cellsObj = new object[1, 1];

                    // The template is opened here, everything below writes into it, and the
                    // finally block closes it.
                    excelDealer.OpenExcelFile(tmpFileName);

                    //テスト名行を非表示にする
                    cellsObj = new object[1, 1];
                    // An empty value is written into the first cell of the test-name rows on DATA
                    // before those rows are hidden.
                    cellsObj[0, 0] = "";
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 29, 1);
                    excelDealer.HiddenRow(29, 3, "DATA");


                    //テスト
                    cellsObj[0, 0] = this.reportItemCreator.GetTestPropertyValue(detailInfo); //test値
                    // The test property and the school name are read from detailInfo itself,
                    // before any copy is made, so they see the original sample values.
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 5, 9);
                    //学校
                    cellsObj[0, 0] = this.reportItemCreator.GetSchoolName(detailInfo);
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 5, 11);

                    //名簿属性
                    DataTable namelistDetail = detailInfo.Copy();
                    cellsObj = new object[1, 5];
                    cellsObj[0, 0] = this.reportItemCreator.GetNamelistPropertyName(namelistDetail);
                    namelistDetail.Rows[0]["ExamineePropertyName"] = "属性2";
                    cellsObj[0, 1] = this.reportItemCreator.GetNamelistPropertyName(namelistDetail);
                    namelistDetail.Rows[0]["ExamineePropertyName"] = "属性3";
                    cellsObj[0, 2] = this.reportItemCreator.GetNamelistPropertyName(namelistDetail);
                    namelistDetail.Rows[0]["ExamineePropertyName"] = "属性4";
                    cellsObj[0, 3] = this.reportItemCreator.GetNamelistPropertyName(namelistDetail);
                    namelistDetail.Rows[0]["ExamineePropertyName"] = "属性5";
                    cellsObj[0, 4] = this.reportItemCreator.GetNamelistPropertyName(namelistDetail);
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 5,3);


                    //出力項目設定取得
                    DataTable dt = new DataTable();

                    // Output settings are read from outPutsetting.xml, two directory levels above
                    // customSheetInfoDirectoryPath. The table is used only later, through its
                    // checkCol and NAMELISTID columns, to choose which examinees get a report.
                    dt.ReadXml(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetInfoDirectoryPath)), "outPutsetting.xml"));
                    
                    //テスト情報(得点分布の最大最小含む)
                    DataTable testDetail = detailInfo.Copy();
                    string testName="";
                    cellsObj = new object[1, 1];
                    cellsObj[0, 0] = this.reportItemCreator.GetTestName(testDetail); //テスト名称
                    testName = this.reportItemCreator.GetTestName(testDetail).Replace('_', '＿');//pdfアップロード時はアンダーバーを置き換えないとファイルが見つからない
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 9, 1);

                    cellsObj[0, 0] = this.reportItemCreator.GetPointAllocation_Test(testDetail); //テスト配点
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 9, 2);

                    cellsObj[0, 0] = this.reportItemCreator.GetAverage_Test(testDetail); //得点平均
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 5, 13);

                    
                    // ChoiceOutPut is set to "0" through "7" to fetch the eight type names for the
                    // header cells, and the column is left at "7" afterwards.
                    cellsObj = new object[1, 8];
                    for (int i = 0; i < 8; i++) {
                        testDetail.Rows[0]["ChoiceOutPut"] = i.ToString();
                        cellsObj[0, i] = this.reportItemCreator.getChoiceOutPutName(testDetail);
                    }
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 8, 5);
                    

                    //分類情報
                    cellsObj = new object[12, 4];
                    for (int i = 1; i <= 12; i++) { //12分類まで

                        testDetail.Rows[0]["categoryItemName"] = "1_" + i.ToString();

                        cellsObj[i - 1, 0] = this.reportItemCreator.GetCategoryItemName(testDetail); //分類項目名称
                        cellsObj[i - 1, 1] = this.reportItemCreator.GetPointAllocation_Category(testDetail);　//分類配点
                        cellsObj[i - 1, 2] = "";
                        cellsObj[i - 1, 3] = this.reportItemCreator.GetAverage_Category(testDetail);             //分類平均点
                    }
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 12, 3);


                    //得点率度数分布
                    cellsObj = new object[1, 10];
                    // These are ten 10-point bands. At i = 0 the query is min >= 0 and max <= 10.
                    // minSign then switches to '>', so i = 1 asks 10 < x <= 20, up to i = 9 for 90
                    // < x <= 100. Only the first band includes its lower bound, so a rate of 0
                    // falls in exactly one band, and maxSign stays "<=" from the starting row.
                    int max = 10;
                    int min = 0;

                    testDetail.Rows[0]["minSign"] = ">=";

                    for (int i = 0; i < 10; i++)
                    {
                        testDetail.Rows[0]["max"] = max + i * 10;
                        testDetail.Rows[0]["min"] = min + i * 10;
                        cellsObj[0, i] = this.reportItemCreator.GetScoreRateFrequencyPercentage_Test(testDetail);

                        testDetail.Rows[0]["minSign"] = ">";
                    }
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 34, 2);

                    //出題意図
                    cellsObj = new object[200, 1];
                    // Question numbers 1 to 200 are looked up one by one, with one array row per
                    // question, so question i lands in array row i - 1.
                    for (int i = 1; i <= 200; i++) {
                        testDetail.Rows[0]["QuestionNumber"] = i;
                        cellsObj[i-1, 0] = this.reportItemCreator.GetQuestionCategoryNumberForIndividualReport(testDetail);
                    }
                    excelDealer.SetValueToExcelRange(cellsObj, "DATA", 45, 2);

                    //受験者ごとの欄出力
                    testIdList = reportItemCreator.GetExamineeIdList_Attending();

                    foreach (long testId in testIdList) {
                        string modelTestName;
                        // Only examinees whose NAMELISTID matches and whose checkCol is 'true' in
                        // the settings table get a report. The ID is inserted as a quoted string
                        // in the filter expression.
                        DataRow[] row = dt.Select("checkCol = 'true' AND NAMELISTID = '"+testId.ToString()+"'");
                        if (row.Length == 0) {
                            continue;
                        }

                        //氏名 
                        testDetail.Rows[0]["ExamineeId"] = testId;
                        cellsObj = new object[1, 2];
                        cellsObj[0, 0] = this.reportItemCreator.GetExamineeKeyValueString(testDetail);
                        // The key value string also becomes the first part of the PDF file name.
                        modelTestName  = this.reportItemCreator.GetExamineeKeyValueString(testDetail);
                        cellsObj[0, 1] = this.reportItemCreator.GetExamineeName(testDetail);
                        excelDealer.SetValueToExcelRange(cellsObj, "DATA", 5, 1);


                        //点数
                        cellsObj = new object[1, 1];
                        cellsObj[0, 0] = this.reportItemCreator.GetExamineeScore_Test(testDetail); //得点
                        excelDealer.SetValueToExcelRange(cellsObj, "DATA", 9, 3);

                        //名簿属性値
                        cellsObj = new object[1, 5];
                        // These are the same five attribute names as the header, now applied to
                        // testDetail, so each value lines up under its header cell. The column
                        // ends as 属性5.
                        testDetail.Rows[0]["ExamineePropertyName"] = "属性1";
                        cellsObj[0, 0] = this.reportItemCreator.GetExamineePropertyValue(testDetail);
                        testDetail.Rows[0]["ExamineePropertyName"] = "属性2";
                        cellsObj[0, 1] = this.reportItemCreator.GetExamineePropertyValue(testDetail);
                        testDetail.Rows[0]["ExamineePropertyName"] = "属性3";
                        cellsObj[0, 2] = this.reportItemCreator.GetExamineePropertyValue(testDetail);
                        testDetail.Rows[0]["ExamineePropertyName"] = "属性4";
                        cellsObj[0, 3] = this.reportItemCreator.GetExamineePropertyValue(testDetail);
                        testDetail.Rows[0]["ExamineePropertyName"] = "属性5";
                        cellsObj[0, 4] = this.reportItemCreator.GetExamineePropertyValue(testDetail);
                        excelDealer.SetValueToExcelRange(cellsObj, "DATA", 6,3);

                        //自己採点シート値
                        cellsObj = new object[2, 1];
                        cellsObj[0, 0] = this.reportItemCreator.isReadJikosaitenSheet_test(testDetail);
                        cellsObj[1, 0] = this.reportItemCreator.GetJikoSaitenScore_test(testDetail);
                        excelDealer.SetValueToExcelRange(cellsObj, "DATA",8,4);
                        //受験した型の出力
                        cellsObj = new object[1, 8];
                        for (int i = 0; i < 8; i++)
                        {
                            testDetail.Rows[0]["ChoiceOutPut"] = i.ToString();
                            cellsObj[0, i] = this.reportItemCreator.getChoiceOutPut(testDetail);
                        }
                        excelDealer.SetValueToExcelRange(cellsObj, "DATA", 9, 5);

                        //分類情報
                        cellsObj = new object[12, 1];
                        // Category scores and deviations are gathered in two passes over the same
                        // twelve keys and written to separate blocks.
                        for (int i = 1; i <= 12; i++)
                        { //12分類まで
                            testDetail.Rows[0]["categoryItemName"] = "1_" + i.ToString();
                            //被験者の得点
                            cellsObj[i - 1, 0] = this.reportItemCreator.GetExamineeScore_Category(testDetail);
                        }
                        excelDealer.SetValueToExcelRange(cellsObj, "DATA", 12, 5);

                        cellsObj = new object[12, 1];
                        for (int i = 1; i <= 12; i++) { //12分類まで
                            testDetail.Rows[0]["categoryItemName"] = "1_" + i.ToString();
                            //被験者の偏差値
                            cellsObj[i - 1, 0] = this.reportItemCreator.GetExamineeDeviation_Category(testDetail);
                        }
                        excelDealer.SetValueToExcelRange(cellsObj, "DATA", 12, 9);
                        
                        //個人成績
                        cellsObj = new object[200, 5];
                        // Each question gets five values: correct answer, examinee answer, answer
                        // point, correct-answer rate and point. QuestionNumber is left at 200
                        // after the loop.
                        for (int i = 1; i <= 200; i++) {
                            testDetail.Rows[0]["QuestionNumber"] = i;
                            cellsObj[i - 1, 0] = this.reportItemCreator.GetCorrectAnswerForIndividualReport2(testDetail);
                            cellsObj[i - 1, 1] = this.reportItemCreator.GetExamineeAnswerForIndividualReport(testDetail);
                            cellsObj[i - 1, 2] = this.reportItemCreator.GetAnswerPointForIndividualReport2(testDetail);
                            cellsObj[i - 1, 3] = this.reportItemCreator.GetCorrectAnswerRateForIndividualReport(testDetail);
                            cellsObj[i - 1, 4] = this.reportItemCreator.GetPointForIndividualReport(testDetail);
                        }
                        excelDealer.SetValueToExcelRange(cellsObj, "DATA", 45, 3);

                        //背景色描画
                        cellsObj = new object[200, 2];
                        // The background-colour values for each question are written as cell data
                        // beside the answer block.
                        for (int i = 1; i <= 200; i++)
                        {
                            testDetail.Rows[0]["QuestionNumber"] = i;
                            cellsObj[i - 1, 0] = this.reportItemCreator.GetDrawBackColorForIndividualReport_Answer(testDetail);
                            cellsObj[i - 1, 1] = this.reportItemCreator.GetDrawBackColorForIndividualReport_CorrectAnswerRate(testDetail);
                        }
                        excelDealer.SetValueToExcelRange(cellsObj, "DATA", 45, 8);

                        //PDF出力
                        string outputFilename = modelTestName + "_" + testName + "_結合前個人成績表s.pdf";
                        string outPdfPath = Path.Combine(outputFileDir, outputFilename);

                        // GetDirectoryName returns an empty string for a bare file name, hence the
                        // Length check before Exists. The directory is created so that ExportPDF
                        // has somewhere to write.
                        string directoryName1 = Path.GetDirectoryName(outPdfPath);
                        if (directoryName1.Length > 0 && !Directory.Exists(directoryName1))
                        {
                            Directory.CreateDirectory(directoryName1);
                        }


                        string pdfsheetName = "";
                        // The sheet number of the current data unit decides which template sheet
                        // is exported, and known numbers map to fixed sheet names.
                        string xmlsheetNumber = this.dataUnitEntity.getSheetNum(this.DataUnitId);

                        switch (xmlsheetNumber)
                        {
                            case "SN-0088":
                            case "SN-0017":
                                pdfsheetName = "SN-0088";
                                break;

                            case "SN-0430":
                            case "SN-0416":
                            case "SN-0087":
                            case "SN-0019":
                            case "SN-0018":
                                pdfsheetName = "SN-0430_センターシート以外(100問)";
                                break;

                            case "SN-0431":
                            case "SN-0431L":
                            case "SN-0431R":
                                pdfsheetName = "SN-0431";
                                break;

                            case "SN-0450":
                            case "SN-0432":
                                pdfsheetName = "SN-0450";
                                break;

                            // Self-scoring sheet numbers throw. The exception leaves the loop, so
                            // no later examinee is exported, but the finally block still shuts
                            // Excel down.
                            case "SN-0417":
                            case "SN-0381":
                                throw new InvalidOperationException("自己採点シートです");

                            default:
                                // Unknown sheet numbers fall back on their mark-row count: 80 rows
                                // pick the 100-question sheet, 150 pick the 200-question sheet,
                                // and 201 or more throw.
                                int cnt = this.sheetInfoEntity.getMarkCategoryRowsCountinSheetType(xmlsheetNumber);

                                if (cnt <= 100)
                                {
                                    pdfsheetName = "SN-0430_センターシート以外(100問)";
                                }
                                else if (cnt <= 200)
                                {
                                    pdfsheetName = "センターシート以外(200問)";
                                }
                                else
                                {
                                    throw new InvalidOperationException("201問以上のマークシートです");
                                }
                                break;
                        }

                        // Categories "1_1" and "1_3" are probed to decide which layout rows to
                        // hide. An empty first name gives 10, otherwise an empty second name gives
                        // 11, otherwise choicedRow stays 0 and the default branch applies.
                        testDetail.Rows[0]["categoryItemName"] = "1_1";
                        string category1 = this.reportItemCreator.GetCategoryItemName(testDetail); //分類項目名称
                        testDetail.Rows[0]["categoryItemName"] = "1_3";
                        string category2 = this.reportItemCreator.GetCategoryItemName(testDetail); //分類項目名称

                        int choicedRow = 0;

                        if (category1 == "")
                        {
                            choicedRow = 10;
                        }
                        else if (category2 == "")
                        {
                            choicedRow = 11;
                        }

                        // Case 10 hides rows on the exported sheet itself, while the other cases
                        // hide rows on DATA.
                        switch (choicedRow)
                        {
                            case 10:
                                excelDealer.HiddenRow(11, 16, pdfsheetName);
                                break;

                            case 11:
                                excelDealer.HiddenRow(11, 13, "DATA");
                                break;

                            default:
                                excelDealer.HiddenRow(25, 3, "DATA");
                                break;
                        }

                        excelDealer.ExportPDF(outPdfPath, pdfsheetName);

                        // This switch mirrors the one before the export and shows the same rows
                        // again, so the next examinee starts from the unhidden layout. The two
                        // switches must be changed together.
                        switch (choicedRow)
                        {
                            case 10:
                                excelDealer.showRow(11, 16, pdfsheetName);
                                break;

                            case 11:
                                excelDealer.showRow(11, 13, "DATA");
                                break;

                            default:
                                excelDealer.showRow(25, 3, "DATA");
                                break;
                        }
                    }
                    // testpdfadd receives the output directory once, after the PDF for every
                    // selected examinee has been written.
                    testpdfadd(outputFileDir);
                }
                finally
                {
                    // This runs on success or on any exception: it closes the workbook, quits
                    // Excel, then deletes the template file at tmpFileName if it still exists.
                    excelDealer.CloseExcelBook();
                    excelDealer.QuitExcelApplication();
                    if (File.Exists(tmpFileName))
                    {
                        File.Delete(tmpFileName);
                    }
                }
            }
        }

    }
}
