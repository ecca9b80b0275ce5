/*
 * Builds one personal score report per examinee of a data unit, by two routes. PersonReport_Test
 * fills one EPPlus workbook from an Excel template, saves it once per examinee, then has Excel
 * convert every top-level .xlsx in the output folder to PDF and delete the workbooks.
 * PersonReport_Test_iText draws the test-wide figures onto an intermediate PDF and exports two
 * chart images per examinee from an Excel copy of the template. It then overlays each examinee's
 * figures, question grid and images on that page. All figures come from the shared
 * ReportItemCreator, queried through one-row DataTables naming "テスト1", a category "分類1_n" or a
 * property "属性n".
 */
using Core;
using Definition;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using PdfDealer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace ReportCreatorBL
{
    /// <summary>
    /// 個人成績表を作成するクラス
    /// </summary>
    class ReportCreator_PersonReport
    {
        /// <summary>
        /// 共通帳票作成クラスオブジェクト
        /// </summary>
        private ReportItemCreator reportItemCreator;

        /// <summary>
        /// データユニットID
        /// </summary>
        private long DataUnitId;

        /// <summary>
        /// データユニット名
        /// </summary>
        private string DataunitName;

        /// <summary>
        /// 出力ファイル名
        /// </summary>
        public string outPutFileName;

        /// <summary>
        /// カスタムシート情報ディレクトリパス
        /// </summary>
        public string customSheetInfoDirectoryPath;

        /// <summary>
        /// シート名
        /// </summary>
        public string sheetName;

        /// <summary>
        /// 問数
        /// </summary>
        public int qesnum;

        /// <summary>
        /// 帳票作成用エンティティ
        /// </summary>
        Definition.ReportEntity rEntity;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_reportItemCreator">共通の帳票項目データ作成クラス</param>
        /// <param name="_DataUnitId">データユニットID</param>
        /// <param name="_DataunitName">データユニット名</param>
        /// <param name="_outPutFileName">出力ファイル名</param>
        /// <param name="_customSheetInfoDirectoryPath">シートカスタマイズ情報ディレクトリパス</param>
        /// <param name="_sheetName">シート名</param>
        /// <param name="_qesnum">問数</param>
        public ReportCreator_PersonReport(ReportItemCreator _reportItemCreator,
            long _DataUnitId, string _DataunitName, string _outPutFileName, 
            string _customSheetInfoDirectoryPath, string _sheetName, int _qesnum)
        {
            // Only stores the arguments. DataUnitId is later handed to the item creator for
            // test-level lookups, and DataunitName becomes part of every output file name, so both
            // must be set before either report route runs.
            this.reportItemCreator = _reportItemCreator;
            this.DataUnitId = _DataUnitId;
            this.DataunitName = _DataunitName;
            this.outPutFileName = _outPutFileName;
            this.customSheetInfoDirectoryPath = _customSheetInfoDirectoryPath;
            this.sheetName = _sheetName;
            this.qesnum = _qesnum;
        }

        /// <summary>
        /// 個人成績表作成
        /// </summary>
        /// <param name="xCon">XControler</param>
        /// <param name="templateFileDir">テンプレートファイル格納フォルダパス</param>
        /// <param name="outputFileDir">出力先フォルダパス</param>
        /// <param name="templateFileName">テンプレートファイル名</param>
        /// <param name="namelistIdList">生徒IDリスト</param>
        public void PersonReport_Test(XControler xCon, string templateFileDir, string outputFileDir, string templateFileName, List<long> namelistIdList)
        {
            // The template is read from templateFileDir and is never written back; every result is
            // saved under outputFileDir instead.
            string templateFilaPath = Path.Combine(templateFileDir, templateFileName);
            FileInfo templateFile = new FileInfo(templateFilaPath);

            // One package is opened for the whole run and reused for every examinee. Each pass
            // overwrites the same cells and saves a copy, so every examinee's file must write the
            // full set of cells or stale values from the previous examinee would remain.
            using (ExcelPackage package = new ExcelPackage(templateFile))
            {
                // Works only on the worksheet at index 1 of the template; any other sheets are
                // saved unchanged into each output workbook.
                ExcelWorksheet sheet = package.Workbook.Worksheets[1];

                // テスト名
                string testName = reportItemCreator.GetTestName(DataUnitId);
                // Test name, data registration date, school name and the test-wide totals below
                // are the same for every examinee, so they are written once before the examinee
                // loop. DateTime.Parse throws FormatException if the "startDate" property is not a
                // parseable date, which stops the whole run.
                sheet.Cells[1, 61].Value = testName;

                // データ登録日
                sheet.Cells[2, 47].Value = DateTime.Parse(reportItemCreator.GetTestPropertyValue(DataUnitId, "startDate"));

                // 学校名
                sheet.Cells[1, 41].Value = reportItemCreator.getSchoolName();

                // A one-row table whose single "テスト" column holds "テスト1"; it is the lookup
                // argument for the test-wide total points, average and examinee count written into
                // row 4 and row 5.
                DataTable dtTest = new DataTable();
                dtTest.Columns.Add("テスト");
                var row = dtTest.NewRow();
                row[0] = "テスト1";
                dtTest.Rows.Add(row);

                // 配点
                sheet.Cells[5, 30].Value = reportItemCreator.GetPointAllocation_Test(dtTest);

                // 平均点
                sheet.Cells[4, 42].Value = reportItemCreator.GetAverage_Test(dtTest);

                // 受験者数
                sheet.Cells[5, 52].Value = reportItemCreator.GetExamineeCount_Test(dtTest);

                // One table and one row serve all five property-name lookups. The row value is
                // rewritten in place before each call, from "属性1" to "属性5", and the result goes to
                // row 6 at columns 1, 11, 21, 31 and 41.
                DataTable dtPropertyName = new DataTable();
                dtPropertyName.Columns.Add("ExamineePropertyName");
                var rowName = dtPropertyName.NewRow();
                rowName[0] = "属性1";
                dtPropertyName.Rows.Add(rowName);

                // 属性1
                sheet.Cells[6, 1].Value = reportItemCreator.GetNamelistPropertyName(dtPropertyName);

                // Rewriting the existing row instead of adding another keeps the table at exactly
                // one row for the next lookup.
                dtPropertyName.Rows[0][0] = "属性2";
                // 属性2
                sheet.Cells[6, 11].Value = reportItemCreator.GetNamelistPropertyName(dtPropertyName);

                dtPropertyName.Rows[0][0] = "属性3";
                // 属性3
                sheet.Cells[6, 21].Value = reportItemCreator.GetNamelistPropertyName(dtPropertyName);

                dtPropertyName.Rows[0][0] = "属性4";
                // 属性4
                sheet.Cells[6, 31].Value = reportItemCreator.GetNamelistPropertyName(dtPropertyName);

                dtPropertyName.Rows[0][0] = "属性5";
                // 属性5
                sheet.Cells[6, 41].Value = reportItemCreator.GetNamelistPropertyName(dtPropertyName);

                // ここからSheeetの内容
                foreach (long namelistId in namelistIdList)
                {
                    // A fresh one-row table per examinee carries the namelist ID as "ExamineeId"
                    // for the key and name lookups.
                    DataTable dtExamineeId = new DataTable();
                    dtExamineeId.Columns.Add("ExamineeId");
                    var rowID = dtExamineeId.NewRow();
                    rowID[0] = namelistId;
                    dtExamineeId.Rows.Add(rowID);

                    // 受験者番号
                    string ExamineeKeyValueString = reportItemCreator.GetExamineeKeyValueString(dtExamineeId);
                    // The examinee key string is also kept for the output file name built at the
                    // end of this pass.
                    sheet.Cells[4, 1].Value = ExamineeKeyValueString;

                    // 氏名
                    sheet.Cells[4, 12].Value = reportItemCreator.GetExamineeName(dtExamineeId);

                    // Combines the test name and the examinee ID so the score, score rate,
                    // deviation and rank in row 4 are looked up for this examinee only.
                    DataTable dtTest1 = new DataTable();
                    dtTest1.Columns.Add("テスト");
                    dtTest1.Columns.Add("ExamineeId");
                    var rowTest1 = dtTest1.NewRow();
                    rowTest1[0] = "テスト1";
                    rowTest1[1] = namelistId;
                    dtTest1.Rows.Add(rowTest1);

                    // 得点
                    sheet.Cells[4, 24].Value = reportItemCreator.GetExamineeScore_Test(dtTest1);

                    // 得点率
                    sheet.Cells[4, 32].Value = reportItemCreator.GetExamineeScoreRate_Test(dtTest1);

                    // 偏差値
                    sheet.Cells[4, 37].Value = reportItemCreator.GetExamineeDeviation_Test(dtTest1);

                    // 順位
                    sheet.Cells[4, 47].Value = reportItemCreator.GetExamineeRank_Test(dtTest1);

                    // Pairs the examinee ID with a property name; column 1 is rewritten from "属性1"
                    // to "属性5" so row 7 receives this examinee's values under the names written in
                    // row 6.
                    DataTable dtExaPropName = new DataTable();
                    dtExaPropName.Columns.Add("ExamineeId");
                    dtExaPropName.Columns.Add("ExamineePropertyName");

                    DataRow exapropnameRow = dtExaPropName.NewRow();
                    exapropnameRow[0] = namelistId;
                    exapropnameRow[1] = "属性1";
                    dtExaPropName.Rows.Add(exapropnameRow);

                    // 受験者属性1
                    sheet.Cells[7, 1].Value = reportItemCreator.GetExamineePropertyValue(dtExaPropName);

                    dtExaPropName.Rows[0][1] = "属性2";
                    // 受験者属性2
                    sheet.Cells[7, 11].Value = reportItemCreator.GetExamineePropertyValue(dtExaPropName);

                    dtExaPropName.Rows[0][1] = "属性3";
                    // 受験者属性3
                    sheet.Cells[7, 21].Value = reportItemCreator.GetExamineePropertyValue(dtExaPropName);

                    dtExaPropName.Rows[0][1] = "属性4";
                    // 受験者属性4
                    sheet.Cells[7, 31].Value = reportItemCreator.GetExamineePropertyValue(dtExaPropName);

                    dtExaPropName.Rows[0][1] = "属性5";
                    // 受験者属性5
                    sheet.Cells[7, 41].Value = reportItemCreator.GetExamineePropertyValue(dtExaPropName);

                    // 分類のセットここから
                    int row_cnt = 13;

                    // dtCategory identifies a category item for test-wide figures (name, allotted
                    // points, average), while dtExaCategory adds the examinee ID for the
                    // examinee's own score and deviation; both start with the placeholder item
                    // "分類1_" and are rewritten in the loop.
                    DataTable dtCategory = new DataTable();
                    dtCategory.Columns.Add("テスト");
                    dtCategory.Columns.Add("categoryName");
                    dtCategory.Columns.Add("categoryItemName");
                    var categoryRow = dtCategory.NewRow();
                    categoryRow[0] = "テスト1";
                    categoryRow[1] = "分類1";
                    categoryRow[2] = "分類1_";
                    dtCategory.Rows.Add(categoryRow);

                    DataTable dtExaCategory = new DataTable();
                    dtExaCategory.Columns.Add("テスト");
                    dtExaCategory.Columns.Add("ExamineeId");
                    dtExaCategory.Columns.Add("categoryName");
                    dtExaCategory.Columns.Add("categoryItemName");
                    var exacategoryRow = dtExaCategory.NewRow();
                    exacategoryRow[0] = "テスト1";
                    exacategoryRow[1] = namelistId;
                    exacategoryRow[2] = "分類1";
                    exacategoryRow[3] = "分類1_";
                    dtExaCategory.Rows.Add(exacategoryRow);

                    // 分類1_1..N
                    for (int iLoop = 1; iLoop <= 12; iLoop++)
                    {
                        // Both tables are set to the same item before any lookup, so on pass 3
                        // every call in this iteration refers to "分類1_3".
                        dtCategory.Rows[0][2] = "分類1_" + iLoop;
                        dtExaCategory.Rows[0][3] = "分類1_" + iLoop;

                        // 分類項目名
                        sheet.Cells[row_cnt, 2].Value = reportItemCreator.GetCategoryItemName(dtCategory);

                        // 分類毎得点
                        sheet.Cells[row_cnt, 41].Value = reportItemCreator.GetExamineeScore_Category(dtExaCategory);

                        // 分類毎配点
                        sheet.Cells[row_cnt, 42].Value = reportItemCreator.GetPointAllocation_Category(dtCategory);

                        // 平均得点
                        sheet.Cells[row_cnt, 43].Value = reportItemCreator.GetAverage_Category_SameFolder_SameTestName(dtCategory);

                        // 偏差値
                        sheet.Cells[row_cnt, 44].Value = reportItemCreator.GetExamineeDeviation_Category_SameFolder_SameTestName(dtExaCategory);

                        // Twelve passes starting at 13 fill rows 13 to 24; name goes to column 2
                        // and score, points, average and deviation to columns 41 to 44.
                        row_cnt += 1;
                    }
                    // 分類のセットここまで

                    // 得点分布のセットここから
                    row_cnt = 11;

                    // The single row carries the test name plus the band limits and their
                    // comparison signs; columns 1 to 4 are rewritten on every pass of the band
                    // loop.
                    DataTable dtScoreRate = new DataTable();
                    dtScoreRate.Columns.Add("テスト");
                    dtScoreRate.Columns.Add("max");
                    dtScoreRate.Columns.Add("maxSign");
                    dtScoreRate.Columns.Add("min");
                    dtScoreRate.Columns.Add("minSign");
                    var scoreRange = dtScoreRate.NewRow();
                    scoreRange[0] = "テスト1";
                    dtScoreRate.Rows.Add(scoreRange);

                    // The bands are 0–10, 10–20, … 90–100 in percent. The first band uses min >=
                    // and max <=; later bands use min > and max <=.
                    int max = 10;
                    int min = 0;
                    string maxSign = "<=";
                    string minSign = ">=";
                    // 帳票出力時は0～100%で行う
                    for (int i = 0; i < 10; i++)
                    {
                        // On pass i = 3 the row holds max 40 "<=" and min 30 ">", so the frequency
                        // for scores above 30 up to 40 percent is written to row 14.
                        dtScoreRate.Rows[0][1] = max;
                        dtScoreRate.Rows[0][2] = maxSign;
                        dtScoreRate.Rows[0][3] = min;
                        dtScoreRate.Rows[0][4] = minSign;

                        // 得点帯ごとの人数の割合
                        sheet.Cells[row_cnt, 61].Value = reportItemCreator.GetScoreRateFrequencyPercentage_Test(dtScoreRate);
                        // Ten passes starting at row 11 fill rows 11 to 20 of column 61.
                        row_cnt += 1;

                        // Both bounds move up by 10. After the first band the lower bound is
                        // exclusive, so an edge value belongs to the lower band only.
                        max = max + 10;
                        min = min + 10;
                        maxSign = "<=";
                        minSign = ">";
                    }
                    // 得点分布のセットここまで

                    // 問ごとのセットここから
                    int colCnt = 43;
                    // Questions 1 to 150 are laid out in three blocks of 50. Each block takes four
                    // rows from colCnt (field, correct answer, examinee answer, correct-answer
                    // rate) with question values in columns 4 to 53 and the two colour flags in
                    // columns 61 to 110.
                    int colPosition = 4;
                    int colValPosi = 61;
                    // 1..150
                    for (int i = 1; i < 151; i++)
                    {
                        // 分野
                        sheet.Cells[colCnt, colPosition].Value = reportItemCreator.GetQuestionCategoryNumberForIndividualReport(DataUnitId, i, "分類1");

                        // 正解
                        sheet.Cells[colCnt + 1, colPosition].Value = reportItemCreator.GetCorrectAnswerForIndividualReport(DataUnitId, i, namelistId);

                        // 解答
                        sheet.Cells[colCnt + 2, colPosition].Value = reportItemCreator.GetExamineeAnswerForIndividualReport(DataUnitId, i, namelistId);

                        // 正答率
                        string correctAnswerRate = reportItemCreator.GetCorrectAnswerRateForIndividualReport(DataUnitId, i, namelistId);
                        // A rate that parses as a double is stored as a number so Excel can format
                        // it; anything else, such as a blank or marker string, is stored as text
                        // unchanged.
                        double d = 0;
                        if (double.TryParse(correctAnswerRate, out d))
                        {
                            sheet.Cells[colCnt + 3, colPosition].Value = d;
                        }
                        else
                        {
                            sheet.Cells[colCnt + 3, colPosition].Value = correctAnswerRate;
                        }

                        // 解答セル色
                        sheet.Cells[colCnt + 2, colValPosi].Value = reportItemCreator.GetDrawBackColorForIndividualReport_Answer(DataUnitId, i, namelistId);
                        // 正答率セル色
                        sheet.Cells[colCnt + 3, colValPosi].Value = reportItemCreator.GetDrawBackColorForIndividualReport_CorrectAnswerRate(DataUnitId, i, namelistId);

                        // After questions 50 and 100 the block moves down six rows and both column
                        // counters restart. Question 51 therefore goes to row 49, column 4, with
                        // its flags at column 61.
                        if (i % 50 == 0)
                        {
                            colCnt += 6;
                            colPosition = 4;
                            colValPosi = 61;
                        }
                        else
                        {
                            colPosition += 1;
                            colValPosi += 1;
                        }
                    }
                    // 問ごとのセットここまで

                    // 罫線部の背景色を変更する
                    // 得点帯
                    sheet.Cells[11, 36, 24, 36].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    // Rows 11 to 24 of column 36 get a solid light grey fill, RGB 242,242,242; it
                    // is reapplied on every pass, which leaves the same style.
                    sheet.Cells[11, 36, 24, 36].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));

                    // ファイルを出力する
                    string path = ExamineeKeyValueString + "_" + this.DataunitName.Replace('_', '＿') + "_結合前個人成績表s.xlsx";
                    // Brackets become parentheses and colons are removed, and underscores in the
                    // data unit name become full-width underscores. Key "A01" with unit "math_1"
                    // gives "A01_math＿1_結合前個人成績表s.xlsx". Two examinees with the same key string
                    // would write to the same file.
                    path = path.Replace("[", "(");
                    path = path.Replace("]", ")");
                    path = path.Replace(":", "");

                    // SaveAs writes a copy of the package in its current state and the loop then
                    // keeps editing the same package for the next examinee.
                    string outPutFilePath = Path.Combine(outputFileDir, path);
                    FileInfo outPutFile = new FileInfo(outPutFilePath);
                    package.SaveAs(outPutFile);
                }
            }

            // PDFへ変換処理
            convertXlsxToPDF(outputFileDir);
        }

        /// <summary>
        /// グラフのないテンプレートのPDFを作成する
        /// </summary>
        /// <param name="saveFileDir">保存先ファイルパス</param>
        /// <param name="templateFilePath">テンプレートファイルパス</param>
        private string CreatePDF_TemplateFile(string saveFileDir, string templateFilePath)
        {
            // Renders the test-wide header values onto page 1 of the PDF template and returns the
            // path of that new PDF, which CreatePDF later imports as the background for every
            // examinee.
            string pageFormat = "A4縦";
            List<int> pageAddList = new List<int>();
            pageAddList.Add(1);

            PdfCreator pdfCreator = new PdfCreator();

            // The file name is built only from the current time, so it lands in saveFileDir next
            // to the examinee PDFs until PersonReport_Test_iText deletes it.
            string fileName = Path.Combine(saveFileDir, DateTime.Now.ToString("yyyyMMddHHmmssmmm") + ".pdf");
            pdfCreator.OpenDocument(fileName, pageFormat, 0, 0, 0, 0);

            pdfCreator.ReadTempFile(templateFilePath);
            foreach (int item in pageAddList)
            {
                // With pageAddList holding only page 1, IndexOf is 0 and no extra page is started;
                // later entries would each begin a new page before their import.
                if (pageAddList.IndexOf(item) > 0)
                {
                    pdfCreator.NewPage();
                }
                pdfCreator.ImportedPage(item);

                SetPdf_Template(pdfCreator, item);
            }

            // The document is disposed before the path is returned, because the caller reads this
            // file as a template right afterwards and deletes it when the run ends.
            pdfCreator.Dispose();

            // 一時ファイル作成
            string tempFilePath = fileName;

            return tempFilePath;
        }

        /// <summary>
        /// PDFを作成する
        /// </summary>
        /// <param name="saveFilePath">保存先</param>
        /// <param name="templateFilePath">テンプレートパス</param>
        /// <param name="graphImageFolderPath">グラフ画像フォルダパス</param>
        private void CreatePDF(long namelistId, string saveFilePath, string templateFilePath, string graphImageFolderPath)
        {
            // Produces one examinee's PDF at saveFilePath by importing page 1 of the intermediate
            // PDF, so the test-wide header is shared, and adding that examinee's values, question
            // grid and chart images from graphImageFolderPath over it.
            string pageFormat = "A4縦";
            List<int> pageAddList = new List<int>();
            pageAddList.Add(1);

            PdfCreator pdfCreator = new PdfCreator();
            pdfCreator.OpenDocument(saveFilePath, pageFormat, 0, 0, 0, 0);

            pdfCreator.ReadTempFile(templateFilePath);
            foreach (int item in pageAddList)
            {
                if (pageAddList.IndexOf(item) > 0)
                {
                    pdfCreator.NewPage();
                }
                pdfCreator.ImportedPage(item);
                SetPdf(pdfCreator, item, namelistId, graphImageFolderPath);
            }

            pdfCreator.Dispose();
        }

        /// <summary>
        /// PDFを作成する
        /// </summary>
        /// <param name="pdfCreator">PdfCreatorクラス</param>
        /// <param name="page">ページ</param>
        public void SetPdf_Template(PdfCreator pdfCreator, int page)
        {
            // Passed as the last argument of each SetPdfPTable call, where it binds to the locY
            // parameter; since every y here is above zero, the y value is used instead.
            float locX = 0f;

            string testName = reportItemCreator.GetTestName(DataUnitId);

            // テスト名
            SetPdfPTable(testName + "　個人成績表", pdfCreator, 6.5f, 4.3f, 140f, 9f, 0, 5, 10f, ItextFont.FontFamily.msgothic, 1, "0, 0, 0", 16f, locX);
            // 学校名
            SetPdfPTable(reportItemCreator.getSchoolName(), pdfCreator, 150f, 5f, 50f, 4f, 1, 6, 10f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);
            // データ登録日
            SetPdfPTable(DateTime.Parse(reportItemCreator.GetTestPropertyValue(DataUnitId, "startDate")).ToString("yyyy年M月d日"), pdfCreator, 172f, 10f, 25f, 4f, 2, 6, 10f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);

            DataTable dtTest = new DataTable();
            dtTest.Columns.Add("テスト");
            var row = dtTest.NewRow();
            row[0] = "テスト1";
            dtTest.Rows.Add(row);
            // 配点
            decimal totalPoint = reportItemCreator.GetPointAllocation_Test(dtTest);
            // The total points appear twice: once next to the header score and once on the summary
            // line at y 55 beside the category table.
            SetPdfPTable("/ " + totalPoint.ToString(), pdfCreator, 112f, 25f, 6f, 3f, 1, 6, 8f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);
            SetPdfPTable("/" + totalPoint.ToString(), pdfCreator, 77f, 55f, 7f, 3f, 1, 6, 8f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);

            // 平均点
            decimal average = reportItemCreator.GetAverage_Test(dtTest);
            SetPdfPTable(Math.Round(average, 1).ToString("0.0"), pdfCreator, 155f, 20.5f, 16.5f, 8f, 1, 5, 18f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 10F, locX);
            // Math.Round on a decimal rounds half to even, so an average of 63.25 shows as "63.2".
            // The average rate divides by totalPoint; a total of 100 and average 63.25 gives
            // "63.2%", and a total of zero raises DivideByZeroException.
            SetPdfPTable(Math.Round(average, 1).ToString("0.0"), pdfCreator, 84.5f, 54, 13f, 3f, 1, 6, 11f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);

            // 受験者数
            SetPdfPTable(reportItemCreator.GetExamineeCount_Test(dtTest).ToString(), pdfCreator, 190f, 26f, 5f, 3f, 1, 5, 8f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);

            // 平均点率
            SetPdfPTable((Math.Round(average / totalPoint * 100, 1).ToString("0.0") + "%"), pdfCreator, 134f, 54, 12.5f, 3f, 1, 6, 11f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);

            // Same reuse of one row as the Excel route; the names go to y 30 at x 6, 46, 81, 116
            // and 151, matching the examinee values drawn 4.5 units lower in SetPdf.
            DataTable dtPropertyName = new DataTable();
            dtPropertyName.Columns.Add("ExamineePropertyName");
            var rowName = dtPropertyName.NewRow();
            rowName[0] = "属性1";
            dtPropertyName.Rows.Add(rowName);

            // 属性1
            SetPdfPTable(reportItemCreator.GetNamelistPropertyName(dtPropertyName), pdfCreator, 6f, 30f, 40f, 3f, 1, 6, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

            dtPropertyName.Rows[0][0] = "属性2";
            // 属性2
            SetPdfPTable(reportItemCreator.GetNamelistPropertyName(dtPropertyName), pdfCreator, 46f, 30f, 35f, 3f, 1, 6, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

            dtPropertyName.Rows[0][0] = "属性3";
            // 属性3
            SetPdfPTable(reportItemCreator.GetNamelistPropertyName(dtPropertyName), pdfCreator, 81f, 30f, 35f, 3f, 1, 6, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

            dtPropertyName.Rows[0][0] = "属性4";
            // 属性4
            SetPdfPTable(reportItemCreator.GetNamelistPropertyName(dtPropertyName), pdfCreator, 116f, 30f, 35f, 3f, 1, 6, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

            dtPropertyName.Rows[0][0] = "属性5";
            // 属性5
            SetPdfPTable(reportItemCreator.GetNamelistPropertyName(dtPropertyName), pdfCreator, 151f, 30f, 35f, 3f, 1, 6, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);
        }

        /// <summary>
        /// PDFを作成する
        /// </summary>
        /// <param name="pdfCreator">PdfCreatorクラス</param>
        /// <param name="page">ページ</param>
        public void SetPdf(PdfCreator pdfCreator, int page, long namelistId, string graphDirPath)
        {
            // Draws everything specific to one examinee on the already imported page: header
            // values, properties, category table, question grid, two chart images and a star over
            // the score-rate band. examineeScoreRate is computed here and reused for the star
            // position.
            float locX = 0f;

            DataTable dtExamineeId = new DataTable();
            dtExamineeId.Columns.Add("ExamineeId");
            var rowID = dtExamineeId.NewRow();
            rowID[0] = namelistId;
            dtExamineeId.Rows.Add(rowID);
            // 受験者番号
            string ExamineeKeyValueString = reportItemCreator.GetExamineeKeyValueString(dtExamineeId);
            // The key is the first item in the header row at y 20.5, followed by the name, score,
            // rate, deviation and rank further right.
            SetPdfPTable(ExamineeKeyValueString, pdfCreator, 7f, 20.5f, 41f, 8f, 1, 5, 12f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 10F, locX);

            // 氏名
            SetPdfPTable(reportItemCreator.GetExamineeName(dtExamineeId), pdfCreator, 50f, 20.5f, 40f, 8f, 1, 5, 12f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 10F, locX);

            DataTable dtTest1 = new DataTable();
            dtTest1.Columns.Add("テスト");
            dtTest1.Columns.Add("ExamineeId");
            var rowTest1 = dtTest1.NewRow();
            rowTest1[0] = "テスト1";
            rowTest1[1] = namelistId;
            dtTest1.Rows.Add(rowTest1);
            // 得点
            decimal examineeScore = reportItemCreator.GetExamineeScore_Test(dtTest1);
            // The score is drawn right-aligned twice, large in the header and small on the summary
            // line at y 54, where it sits left of the "/total" drawn by SetPdf_Template.
            SetPdfPTable(examineeScore.ToString(), pdfCreator, 91f, 20.5f, 17f, 8f, 2, 5, 18f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 10F, locX);
            SetPdfPTable(examineeScore.ToString(), pdfCreator, 67f, 54, 10f, 3f, 2, 6, 10f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);

            // 得点率
            double examineeScoreRate = reportItemCreator.GetExamineeScoreRate_Test(dtTest1) * 100;
            // The looked-up rate is multiplied by 100 before display; a returned 0.734 becomes
            // 73.4 and is printed as "73.4%" in both places.
            SetPdfPTable(Math.Round(examineeScoreRate, 1).ToString("0.0") + "%", pdfCreator, 120f, 20.5f, 16f, 8f, 1, 5, 18f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 10F, locX);
            SetPdfPTable(Math.Round(examineeScoreRate, 1).ToString("0.0") + "%", pdfCreator, 119f, 54, 13f, 3f, 1, 6, 11f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);

            // 偏差値
            decimal examineeDeviation = reportItemCreator.GetExamineeDeviation_Test(dtTest1);
            // Rounded to one decimal with half-to-even decimal rounding, so 52.35 prints as "52.4"
            // and 52.25 as "52.2".
            SetPdfPTable(Math.Round(examineeDeviation, 1).ToString("0.0"), pdfCreator, 137f, 20.5f, 16f, 8f, 1, 5, 18f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 10F, locX);
            SetPdfPTable(Math.Round(examineeDeviation, 1).ToString("0.0"), pdfCreator, 99f, 54, 13f, 3f, 1, 6, 11f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);

            // 順位
            SetPdfPTable(reportItemCreator.GetExamineeRank_Test(dtTest1).ToString(), pdfCreator, 173f, 20.5f, 14f, 8f, 1, 5, 18f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 10F, locX);

            // The row is rewritten from "属性1" to "属性5" so each value lands under the property name
            // drawn at the same x by SetPdf_Template.
            DataTable dtExaPropName = new DataTable();
            dtExaPropName.Columns.Add("ExamineeId");
            dtExaPropName.Columns.Add("ExamineePropertyName");

            DataRow exapropnameRow = dtExaPropName.NewRow();
            exapropnameRow[0] = namelistId;
            exapropnameRow[1] = "属性1";
            dtExaPropName.Rows.Add(exapropnameRow);
            // 受験者属性1
            SetPdfPTable(reportItemCreator.GetExamineePropertyValue(dtExaPropName), pdfCreator, 6f, 34.5f, 40f, 3f, 1, 6, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

            dtExaPropName.Rows[0][1] = "属性2";
            // 受験者属性2
            SetPdfPTable(reportItemCreator.GetExamineePropertyValue(dtExaPropName), pdfCreator, 46f, 34.5f, 35f, 3f, 1, 6, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

            dtExaPropName.Rows[0][1] = "属性3";
            // 受験者属性3
            SetPdfPTable(reportItemCreator.GetExamineePropertyValue(dtExaPropName), pdfCreator, 81f, 34.5f, 35f, 3f, 1, 6, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

            dtExaPropName.Rows[0][1] = "属性4";
            // 受験者属性4
            SetPdfPTable(reportItemCreator.GetExamineePropertyValue(dtExaPropName), pdfCreator, 116f, 34.5f, 35f, 3f, 1, 6, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

            dtExaPropName.Rows[0][1] = "属性5";
            // 受験者属性5
            SetPdfPTable(reportItemCreator.GetExamineePropertyValue(dtExaPropName), pdfCreator, 151f, 34.5f, 35f, 3f, 1, 6, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

            // 分類のセットここから
            DataTable dtCategory = new DataTable();
            // Same two lookup tables as the Excel route: dtCategory for test-wide category figures
            // and dtExaCategory with the examinee ID for the examinee's own figures.
            dtCategory.Columns.Add("テスト");
            dtCategory.Columns.Add("categoryName");
            dtCategory.Columns.Add("categoryItemName");
            var categoryRow = dtCategory.NewRow();
            categoryRow[0] = "テスト1";
            categoryRow[1] = "分類1";
            categoryRow[2] = "分類1_";
            dtCategory.Rows.Add(categoryRow);

            DataTable dtExaCategory = new DataTable();
            dtExaCategory.Columns.Add("テスト");
            dtExaCategory.Columns.Add("ExamineeId");
            dtExaCategory.Columns.Add("categoryName");
            dtExaCategory.Columns.Add("categoryItemName");
            var exacategoryRow = dtExaCategory.NewRow();
            exacategoryRow[0] = "テスト1";
            exacategoryRow[1] = namelistId;
            exacategoryRow[2] = "分類1";
            exacategoryRow[3] = "分類1_";

            dtExaCategory.Rows.Add(exacategoryRow);

            // Y座標の初期値
            float locY = 59.3f;

            // 12..18(現在12まで)
            for (int i = 1; i <= 12; i++)
            {
                // Both tables are switched to the same item before its allotted points are read,
                // so the skip test and all drawing in this pass use one category.
                dtCategory.Rows[0][2] = "分類1_" + i;
                dtExaCategory.Rows[0][3] = "分類1_" + i;

                // 分類の配点を取得する。
                decimal totalPointCategory = reportItemCreator.GetPointAllocation_Category(dtCategory);

                // 配点が0の場合はスキップする。
                if (totalPointCategory <= 0)
                {
                    // Categories with no allotted points are left out and locY does not advance,
                    // so the next category moves up. If item 3 is skipped, item 4 is drawn at 59.3
                    // + 2 × 4.82 = 68.94. The skip also keeps the two divisions below away from
                    // zero.
                    continue;
                }

                // 受験者の得点を取得する。
                decimal examineeScoreCategory = reportItemCreator.GetExamineeScore_Category(dtExaCategory);

                // 配点
                SetPdfPTable("/" + totalPointCategory.ToString(), pdfCreator,  77f, locY + 1, 7f,  3f, 1, 6, 8f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);
                // 分類名
                SetPdfPTable(reportItemCreator.GetCategoryItemName(dtCategory), pdfCreator, 12.5f, locY, 53f, 3f, 1, 6, 10f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);
                // 得点
                SetPdfPTable(examineeScoreCategory.ToString(), pdfCreator, 67f, locY, 10f,  3f, 2, 6, 11f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

                // 平均得点
                decimal averageCategory = reportItemCreator.GetAverage_Category_SameFolder_SameTestName(dtCategory);
                // Average and deviation are rounded to one decimal; the score is drawn as
                // returned.
                SetPdfPTable(Math.Round(averageCategory, 1).ToString("0.0"), pdfCreator, 84.5f, locY, 12.5f, 3f, 1, 6, 11f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

                // 偏差値
                decimal deviationCategory = reportItemCreator.GetExamineeDeviation_Category_SameFolder_SameTestName(dtExaCategory);
                // Score rate divides by the category's points, so 7 of 10 prints "70.0%"; the
                // average rate uses the same divisor.
                SetPdfPTable(Math.Round(deviationCategory, 1).ToString("0.0"), pdfCreator, 99f, locY, 13f, 3f, 1, 6, 11f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

                // 得点率
                SetPdfPTable(Math.Round(examineeScoreCategory / totalPointCategory * 100, 1).ToString("0.0") + "%", pdfCreator, 119f, locY, 13f, 3f, 1, 6, 11f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 0F, locX);

                // 平均点率
                SetPdfPTable(Math.Round(averageCategory / totalPointCategory * 100, 1).ToString("0.0") + "%", pdfCreator, 134f, locY, 12.5f, 3f, 1, 6, 11f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 1F, locX);
                // Y座標を更新する
                locY = locY + 4.82f;
            }
            // 分類のセットここまで

            // Y座標の初期値
            locY = 198.5f;

            // Each list starts with its row label and collects one string per question; after
            // every 50 questions they form a five-row table with 51 columns: label plus 50
            // questions.
            List<string> checkGroup1List = new List<string>();
            checkGroup1List.Add("問");
            List<string> checkGroup2List = new List<string>();
            checkGroup2List.Add("分野");
            List<string> checkGroup3List = new List<string>();
            checkGroup3List.Add("正解");
            List<string> examineeAnswerList = new List<string>();
            examineeAnswerList.Add("解答");
            List<string> correctAnswerRateList = new List<string>();
            correctAnswerRateList.Add("正答率");
            Dictionary<int, bool> redColorDicAnswer = new Dictionary<int, bool>();
            Dictionary<int, bool> redColorDicCorrectAnswerRate = new Dictionary<int, bool>();

            // 問のセットここから
            // PDFの各列幅を調整する
            float[] columnWidths = { 2.2f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 
                              1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 
                              1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 
                              1f, 1f, 1f, 1f, 1f, 1f, 1f};

            // 1..150
            for (int i = 1; i < 151; i++)
            {
                // Question numbers are numbered continuously, so the second block starts at "51".
                checkGroup1List.Add((i).ToString());

                // 分野
                checkGroup2List.Add(reportItemCreator.GetQuestionCategoryNumberForIndividualReport(DataUnitId, i, "分類1"));
                // 正解
                checkGroup3List.Add(reportItemCreator.GetCorrectAnswerForIndividualReport(DataUnitId, i, namelistId));
                // 解答
                examineeAnswerList.Add(reportItemCreator.GetExamineeAnswerForIndividualReport(DataUnitId, i, namelistId));
                // 正答率
                string correctAnswerRate = reportItemCreator.GetCorrectAnswerRateForIndividualReport(DataUnitId, i, namelistId);
                // Numeric rates are rounded to whole numbers with half-to-even rounding, 62.5
                // giving "62" and 63.5 giving "64"; non-numeric text is kept as is.
                double d = 0;
                if (double.TryParse(correctAnswerRate, out d))
                {
                    correctAnswerRateList.Add(Math.Round(d, 0).ToString());
                }
                else
                {
                    correctAnswerRateList.Add(correctAnswerRate);
                }

                bool redAnswer = reportItemCreator.GetDrawBackColorForIndividualReport_Answer(DataUnitId, i, namelistId);
                if (redAnswer == true)
                {
                    // Only questions flagged true are stored, keyed by question number; the answer
                    // row uses these keys to pick a red background.
                    redColorDicAnswer.Add(i, true);
                }
                bool redCorrectAnswerRate = reportItemCreator.GetDrawBackColorForIndividualReport_CorrectAnswerRate(DataUnitId, i, namelistId);
                if (redCorrectAnswerRate == true)
                {
                    redColorDicCorrectAnswerRate.Add(i, true);
                }
                // At 50, 100 and 150 the collected block is drawn; the loop ends at 150, so every
                // question lands in exactly one block.
                if (i % 50 == 0)
                {
                    List<ItextCell> checkGroupList = new List<ItextCell>();
                    foreach (string str in checkGroup1List)
                    {
                        // Labels of three or more characters shrink to size 5 so question numbers
                        // 100 to 150 fit the unit-width columns; "問" and two-digit numbers stay at
                        // 8.
                        int fontSize1 = 8;
                        if (str.Length >= 3)
                        {
                            fontSize1 = 5;
                        }
                        createItextCellList(ref checkGroupList, str, 4.8f, 1, 5, fontSize1, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor: 0xCAFF9A);
                    }
                    foreach (string str in checkGroup2List)
                    {
                        createItextCellList(ref checkGroupList, str, 4.8f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor: 0xFFFFFF);
                    }
                    for (int j = 0; j < checkGroup3List.Count; j++)
                    {
                        createItextCellList(ref checkGroupList, checkGroup3List[j], 4.8f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor: 0xFFFFFF);
                    }
                    for (int j = 0; j < examineeAnswerList.Count; j++)
                    {
                        int answerCellColor = 16777215;
                        // j is the position in the list, with 0 the label. Adding i − 50 maps it
                        // to a question number: with i = 100, j = 1 looks up question 51. 16777215
                        // is 0xFFFFFF, the white used for unflagged cells.
                        if (redColorDicAnswer.Keys.Contains(j + i - 50))
                        {
                            answerCellColor = 0xFF7C80;
                        }
                        createItextCellList(ref checkGroupList, examineeAnswerList[j], 4.8f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor: answerCellColor);
                    }
                    for (int j = 0; j < correctAnswerRateList.Count; j++)
                    {
                        int rateFontSize = 8;
                        // The label "正答率" is itself three characters, so it is tested first to get
                        // size 7 rather than the size 5 meant for values such as "100".
                        if (correctAnswerRateList[j] == "正答率")
                        {
                            rateFontSize = 7;
                        }
                        else if (correctAnswerRateList[j].Length >= 3)
                        {
                            rateFontSize = 5;
                        }
                        createItextCellList(ref checkGroupList, correctAnswerRateList[j], 4.8f, 1, 5, rateFontSize, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor: 0xFFFFFF);
                    }

                    // columnWidths holds 51 relative widths, a wider 2.2 for the label column and
                    // 1 for each question, matching the 51 cells added per row; the table spans
                    // 184 units from x 12.
                    SetPdfPTable(checkGroupList, pdfCreator, 12f, locY, 184f, columnWidths);

                    // The three blocks are drawn at y 198.5, 227.5 and 256.5.
                    locY += 29;

                    // Fresh lists with their labels and empty flag dictionaries start the next
                    // block, so keys from an earlier block cannot colour cells in the next one.
                    checkGroup1List = new List<string>();
                    checkGroup1List.Add("問");
                    checkGroup2List = new List<string>();
                    checkGroup2List.Add("分野");
                    checkGroup3List = new List<string>();
                    checkGroup3List.Add("正解");
                    examineeAnswerList = new List<string>();
                    examineeAnswerList.Add("解答");
                    correctAnswerRateList = new List<string>();
                    correctAnswerRateList.Add("正答率");
                    redColorDicAnswer = new Dictionary<int, bool>();
                    redColorDicCorrectAnswerRate = new Dictionary<int, bool>();
                }
            }
            // 問のセットここまで

            #region グラフ
            // 正答率
            pdfCreator.SetImage(Path.Combine(graphDirPath, namelistId.ToString() + "_chart3.png"), 50f, 72.5f, 148f, 44f);
            // 得点帯分布
            pdfCreator.SetImage(Path.Combine(graphDirPath, namelistId.ToString() + "_chart2.png"), 193f, 64f, 6f, 126f);

            // The star starts at x 153.9, the first score-rate band, and moves one band width,
            // 3.82, per 10 percent. A rate of 73.4 matches the 70 to 80 branch, giving 153.9 + 7 ×
            // 3.82 = 180.64.
            float locX2 = 153.9f;

            #region Barチャート
            // The star cell is exactly one band wide. Rates of 10 or less, and any rate outside 0
            // to 100, match no branch and stay on the first band.
            float barHeight = 3.82f;
            // 得点率の表示
            if (10 < examineeScoreRate && examineeScoreRate <= 20)
            {
                locX2 = locX2 + barHeight * 1;
            }
            else if (20 < examineeScoreRate && examineeScoreRate <= 30)
            {
                locX2 = locX2 + barHeight * 2;
            }
            else if (30 < examineeScoreRate && examineeScoreRate <= 40)
            {
                locX2 = locX2 + barHeight * 3;
            }
            else if (40 < examineeScoreRate && examineeScoreRate <= 50)
            {
                locX2 = locX2 + barHeight * 4;
            }
            else if (50 < examineeScoreRate && examineeScoreRate <= 60)
            {
                locX2 = locX2 + barHeight * 5;
            }
            else if (60 < examineeScoreRate && examineeScoreRate <= 70)
            {
                locX2 = locX2 + barHeight * 6;
            }
            else if (70 < examineeScoreRate && examineeScoreRate <= 80)
            {
                locX2 = locX2 + barHeight * 7;
            }
            else if (80 < examineeScoreRate && examineeScoreRate <= 90)
            {
                locX2 = locX2 + barHeight * 8;
            }
            else if (90 < examineeScoreRate && examineeScoreRate <= 100)
            {
                locX2 = locX2 + barHeight * 9;
            }
            // Drawn last in red at y 75.3, so it sits on top of the score-band chart image placed
            // just before.
            SetPdfPTable("★", pdfCreator, locX2, 75.3f, barHeight, 4f, 1, 5, 10f, ItextFont.FontFamily.msgothic, 0, "255, 0, 0", 0F, locX);
            #endregion 
            #endregion
        }

        /// <summary>
        /// 指定条件でiTextのPDFTable(PdfPTable)オブジェクトをPDFに作成する。
        /// </summary>
        /// <param name="itext">PDFTablの要素の値</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標(定位置の場合は0を指定)</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="hAlign">水平方向の配置(0:左揃え、1:中央寄せ、2:右揃え)</param>
        /// <param name="vAlign">垂直方向の配置</param>
        /// <param name="fontSize">文字サイズ</param>
        /// <param name="fontFamily">フォントファミリ</param>
        /// <param name="fontStyle">フォントスタイル</param>
        /// <param name="fontColor">フォントの色</param>
        /// <param name="leading">行間</param>
        /// <param name="locY">現在の配置のY座標</param>
        private float SetPdfPTable(string itext, PdfCreator pdfCreator,
         float x, float y, float width, float height, int hAlign, int vAlign, float fontSize, ItextFont.FontFamily fontFamily
            , int fontStyle, string fontColor, float leading, float locY = 0f)
        {
            // A positive y is used as the absolute position; otherwise y is subtracted from the
            // passed locY. With locY 0 and y −5, the table is drawn at 5.
            if (y > 0)
            {
                locY = y;
            }
            else
            {
                locY -= y;
            }

            // The first font only serves the size query: pdfCreator returns a size for the text
            // within width, and the font is rebuilt with that size before the cell is made.
            ItextFont itextFont = new ItextFont(fontSize, fontFamily, fontStyle, fontColor);

            //指定エリアに値が収まるフォントサイズを取得する。
            float fSize = pdfCreator.getFontSize(itext, itextFont.font, width);
            itextFont = new ItextFont(fSize, fontFamily, fontStyle, fontColor);

            List<ItextCell> itextCellList = new List<ItextCell>();
            // A one-cell table at relative width 100. The -1 and null sit where
            // createItextCellList passes a background colour and a border.
            itextCellList.Add(new ItextCell(itext, itextFont, height, 0, hAlign, vAlign, 1, 1, 0f, leading, -1, null, 0));

            return pdfCreator.SetPdfPTable(new float[] { 100 }, itextCellList, width, x, locY);
        }

        /// <summary>
        /// セルリストを生成し、返却する。
        /// </summary>
        /// <param name="itextCellList">セルリスト</param>
        /// <param name="value">値</param>
        /// <param name="height">高さ</param>
        /// <param name="hAlign">水平配置</param>
        /// <param name="vAlign">垂直配置</param>
        /// <param name="fontSize">サイズ</param>
        /// <param name="fontFamily">フォントファミリ</param>
        /// <param name="fontStyle">フォントスタイル</param>
        /// <param name="fontColor">フォントの色</param>
        /// <param name="leading">行間</param>
        /// <param name="cellColor">セルの背景色</param>
        private void createItextCellList(ref List<ItextCell> itextCellList, string value, float height, int hAlign, int vAlign
            , float fontSize, ItextFont.FontFamily fontFamily, int fontStyle, string fontColor, float leading, int cellColor)
        {
            // Every grid cell gets a 0.05 border on all four sides. The new cell is appended to
            // the caller's list object, so cells of a block accumulate in call order, row by row.
            ItextFont itextFont = new ItextFont(fontSize, fontFamily, fontStyle, fontColor);
            ItextBorder itextBorder = new ItextBorder(0.05f, 0.05f, 0.05f, 0.05f, 0, 0, 0, 0);
            List<ItextCell> itextCellListNew = itextCellList;
            string value2 = value;
            ItextFont itextFont2 = itextFont;
            int hAlign2 = hAlign;
            int vAlign2 = vAlign;
            float leading2 = leading;
            ItextBorder itextBorder2 = itextBorder;
            int cellColor2 = cellColor;
            // The second row-span-like values 1 and 1 and the trailing 0 match those of the
            // single-cell tables, so grid cells differ from them only by background colour and
            // border.
            itextCellListNew.Add(new ItextCell(value2, itextFont2, height, 0, hAlign2, vAlign2, 1, 1, 0f, leading2, cellColor2, itextBorder2, 0));
        }

        /// <summary>
        /// 指定条件でiTextのPDFTable(PdfPTable)オブジェクトをPDFに作成する。
        /// </summary>
        /// <param name="itextCellList">セルリスト</param>
        /// <param name="pdfCreator">PdfCreatorクラス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標(定位置の場合は0を指定)</param>
        /// <param name="width">幅</param>
        /// <param name="relativeWidths">各列の相対幅</param>
        /// <param name="locY">現在の配置のY座標</param>
        private void SetPdfPTable(List<ItextCell> itextCellList, PdfCreator pdfCreator,
         float x, float y, float width, float[] relativeWidths, float locY = 0f)
        {
            // Same positioning rule as the text overload; here the result of
            // pdfCreator.SetPdfPTable is not returned.
            if (y > 0)
            {
                locY = y;
            }
            else
            {
                locY -= y;
            }
            pdfCreator.SetPdfPTable(relativeWidths, itextCellList, width, x, locY);
        }

        /// <summary>
        /// 個人成績表作成
        /// </summary>
        /// <param name="xCon">XControler</param>
        /// <param name="templateFileDir">テンプレートファイル格納フォルダパス</param>
        /// <param name="outputFileDir">出力先フォルダパス</param>
        /// <param name="templateExcelFileName">Excelテンプレートファイル名</param>
        /// <param name="templatePdfFileName">PDFテンプレートファイル名</param>
        /// <param name="namelistIdList">生徒IDリスト</param>
        public void PersonReport_Test_iText(XControler xCon, string templateFileDir, string outputFileDir,
            string templateExcelFileName, string templatePdfFileName, List<long> namelistIdList)
        {
            // The PDF template and the Excel template must both sit in templateFileDir; the Excel
            // one is only used to produce chart images.
            string templateExcelFilaPath = Path.Combine(templateFileDir, templateExcelFileName);
            string templatePdfFilaPath = Path.Combine(templateFileDir, templatePdfFileName);

            string pdfFilePath = "";
            // Chart images go to a "graph" folder under the output folder. The finally block
            // deletes this folder with its contents whether it was created here or already
            // existed.
            string tempFolderPath = Path.Combine(outputFileDir, "graph");
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }
            try
            {
                // Order matters: the intermediate PDF and all chart images must exist before the
                // loop, because CreatePDF imports the former and SetPdf places the latter for each
                // examinee.
                pdfFilePath = CreatePDF_TemplateFile(outputFileDir, templatePdfFilaPath);
                createExcelChartImage(tempFolderPath, templateExcelFilaPath, namelistIdList);
                foreach (long namelistId in namelistIdList)
                {
                    DataTable dtExamineeId = new DataTable();
                    dtExamineeId.Columns.Add("ExamineeId");
                    var rowID = dtExamineeId.NewRow();
                    rowID[0] = namelistId;
                    dtExamineeId.Rows.Add(rowID);
                    // 受験者番号
                    string ExamineeKeyValueString = reportItemCreator.GetExamineeKeyValueString(dtExamineeId);

                    // ファイルを出力する
                    string path = ExamineeKeyValueString + "_" + this.DataunitName.Replace('_', '＿') + "_結合前個人成績表s.pdf";
                    // Same name rules as the Excel route but with a .pdf extension, so key "A01"
                    // with unit "math_1" yields "A01_math＿1_結合前個人成績表s.pdf".
                    path = path.Replace("[", "(");
                    path = path.Replace("]", ")");
                    path = path.Replace(":", "");
                    string outPutFilePath = Path.Combine(outputFileDir, path);

                    // Each examinee's PDF reads the shared intermediate PDF and that examinee's
                    // two PNG files from the graph folder.
                    CreatePDF(namelistId, outPutFilePath, pdfFilePath, tempFolderPath);
                }
            }
            finally
            {
                // Runs on success or failure. If the intermediate PDF was never made, pdfFilePath
                // is still "" and File.Exists returns false, so nothing is deleted.
                if (File.Exists(pdfFilePath))
                {
                    File.Delete(pdfFilePath);
                }
                if (Directory.Exists(tempFolderPath))
                {
                    Directory.Delete(tempFolderPath, true);
                }
            }
        }

        /// <summary>
        /// Excelのグラフ画像を作成する。
        /// </summary>
        /// <param name="graphImageFolderPath">グラフ画像作成先フォルダ</param>
        /// <param name="templateExcelFilaPath">Excelテンプレートファイルパス</param>
        /// <param name="namelistIdList">生徒IDリスト</param>
        private void createExcelChartImage(string graphImageFolderPath, string templateExcelFilaPath, List<long> namelistIdList)
        {
            // Writes two PNG chart images per examinee by filling an Excel copy of the template
            // with that examinee's data and exporting two charts from it through Excel.
            string tempSheetPath = Path.Combine(graphImageFolderPath, "graph.tmp");

            ExcelDealer excelDealer = new ExcelDealer();
            try
            {
                // Excel is started before the copy is opened; the finally block quits it even if a
                // later step throws.
                excelDealer.StartupExcelProcess(false, false);
                // コピー先に指定したファイルが既に存在していたら、常に上書きする。
                File.Copy(templateExcelFilaPath, tempSheetPath, true);
                // 元になるExcelファイル処理
                excelDealer.OpenExcelFile(tempSheetPath);

                // Chart "グラフ 2" is saved as "<id>_chart2.png" and "グラフ 3" as "<id>_chart3.png";
                // SetPdf places chart3 at the top-left area and chart2 as the narrow band chart at
                // x 193.
                string chartNameAnswerChart = "グラフ 2";
                string chartNameDeviationRangeScore = "グラフ 3";
                string answerChartName = "_chart2.png";
                string deviationChartName = "_chart3.png";

                #region 共通で使用する情報
                // Total points and average are fetched once, while the ExamineeId column is still
                // unset. The average is divided by the total to give a fraction: average 63 of 100
                // gives 0.63. A zero total raises DivideByZeroException before any chart is made.
                DataTable dtTest = new DataTable();
                dtTest.Columns.Add("テスト");
                dtTest.Columns.Add("ExamineeId");
                var row = dtTest.NewRow();
                row[0] = "テスト1";
                dtTest.Rows.Add(row);
                decimal totalPoint = reportItemCreator.GetPointAllocation_Test(dtTest);
                decimal average = reportItemCreator.GetAverage_Test(dtTest) / totalPoint;
                #endregion

                // 該当生徒IDごと
                foreach (long namelistId in namelistIdList)
                {
                    // Setting ExamineeId on the shared row before the rate lookup makes dtTest
                    // refer to the current examinee for barChartArray[0, 0].
                    row[1] = namelistId;

                    DataTable dtCategory = new DataTable();
                    dtCategory.Columns.Add("テスト");
                    dtCategory.Columns.Add("categoryName");
                    dtCategory.Columns.Add("categoryItemName");
                    var categoryRow = dtCategory.NewRow();
                    categoryRow[0] = "テスト1";
                    categoryRow[1] = "分類1";
                    categoryRow[2] = "分類1_";
                    dtCategory.Rows.Add(categoryRow);

                    DataTable dtExaCategory = new DataTable();
                    dtExaCategory.Columns.Add("テスト");
                    dtExaCategory.Columns.Add("ExamineeId");
                    dtExaCategory.Columns.Add("categoryName");
                    dtExaCategory.Columns.Add("categoryItemName");
                    var exacategoryRow = dtExaCategory.NewRow();
                    exacategoryRow[0] = "テスト1";
                    exacategoryRow[1] = namelistId;
                    exacategoryRow[2] = "分類1";
                    exacategoryRow[3] = "分類1_";
                    dtExaCategory.Rows.Add(exacategoryRow);

                    //分類情報
                    object[,] barChartIndexArray = new object[12, 1];
                    // barChartArray row 0 holds the whole-test values and rows 1 to 12 the
                    // categories; column 0 takes the examinee's rate and column 4 the average
                    // rate. Other columns stay null.
                    object[,] barChartArray = new object[13, 8];

                    // 学年平均
                    barChartArray[0, 0] = reportItemCreator.GetExamineeScoreRate_Test(dtTest);
                    // Both whole-test values are fractions of the total, matching the category
                    // values computed below.
                    barChartArray[0, 4] = average;

                    // 分類1_1..N
                    for (int iLoop = 1; iLoop <= 12; iLoop++)
                    {
                        dtCategory.Rows[0][2] = "分類1_" + iLoop;
                        dtExaCategory.Rows[0][3] = "分類1_" + iLoop;

                        // 分類項目名
                        // Echart1
                        barChartIndexArray[iLoop - 1, 0] = reportItemCreator.GetCategoryItemName(dtCategory);

                        // 分類の配点を取得する。
                        decimal totalPointCategory = reportItemCreator.GetPointAllocation_Category(dtCategory);

                        // A category with no allotted points keeps null in both columns, avoiding
                        // division by zero; its name is still written to the index array.
                        if (totalPointCategory > 0)
                        {
                            // Echart2
                            barChartArray[iLoop, 0] = reportItemCreator.GetExamineeScore_Category(dtExaCategory) / totalPointCategory;
                            // Echart3
                            barChartArray[iLoop, 4] = reportItemCreator.GetAverage_Category_SameFolder_SameTestName(dtCategory) / totalPointCategory;
                        }
                    }
                    // 分類のセットここまで

                    // 得点分布のセットここから
                    // Echart4
                    DataTable dtScoreRate = new DataTable();
                    dtScoreRate.Columns.Add("テスト");
                    dtScoreRate.Columns.Add("max");
                    dtScoreRate.Columns.Add("maxSign");
                    dtScoreRate.Columns.Add("min");
                    dtScoreRate.Columns.Add("minSign");
                    var scoreRange = dtScoreRate.NewRow();
                    scoreRange[0] = "テスト1";
                    dtScoreRate.Rows.Add(scoreRange);

                    // Same ten bands and signs as the Excel route, collected into an array instead
                    // of written cell by cell.
                    int max = 10;
                    int min = 0;
                    string maxSign = "<=";
                    string minSign = ">=";
                    // 帳票出力時は0～100%で行う
                    object[,] scoreRateFrequencyPercentageArray = new object[10, 1];
                    for (int i = 0; i < 10; i++)
                    {
                        dtScoreRate.Rows[0][1] = max;
                        dtScoreRate.Rows[0][2] = maxSign;
                        dtScoreRate.Rows[0][3] = min;
                        dtScoreRate.Rows[0][4] = minSign;

                        // 得点帯ごとの人数の割合
                        scoreRateFrequencyPercentageArray[i, 0] = reportItemCreator.GetScoreRateFrequencyPercentage_Test(dtScoreRate);

                        max = max + 10;
                        min = min + 10;
                        maxSign = "<=";
                        minSign = ">";
                    }
                    // 得点分布のセットここまで

                    excelDealer.SetValueToExcelRange(barChartIndexArray, "", 13, 2);
                    // The blocks land on the same cells that PersonReport_Test fills: names at
                    // rows 13 to 24, column 2; rates from row 12, column 32 with averages in
                    // column 36; band frequencies at rows 11 to 20, column 61.
                    excelDealer.SetValueToExcelRange(barChartArray, "", 12, 32);
                    excelDealer.SetValueToExcelRange(scoreRateFrequencyPercentageArray, "", 11, 61);

                    // 1つ目の画像出力
                    string fileName1 = Path.Combine(graphImageFolderPath, namelistId.ToString() + answerChartName);
                    // Retries up to ten times with 100 ms pauses. Success sets ii to 10 so the
                    // loop ends. After the tenth failure the export is called once more inside the
                    // catch block, and any exception from that call leaves the method.
                    int ii = 0;
                    while (ii < 10)
                    {
                        try
                        {
                            excelDealer.ExportChartImage(fileName1, 1, chartNameAnswerChart, "単科試験");
                            ii = 10;
                        }
                        catch (Exception)
                        {
                            Thread.Sleep(100);
                            if (ii == 9)
                            {
                                excelDealer.ExportChartImage(fileName1, 1, chartNameAnswerChart, "単科試験");
                            }
                        }
                        ii = ii + 1;
                    }

                    // 2つ目の画像出力
                    string fileName2 = Path.Combine(graphImageFolderPath, namelistId.ToString() + deviationChartName);
                    // Same retry pattern for the second chart image, with the counter reset first.
                    ii = 0;
                    while (ii < 10)
                    {
                        try
                        {
                            excelDealer.ExportChartImage(fileName2, 1, chartNameDeviationRangeScore, "単科試験");
                            ii = 10;
                        }
                        catch (Exception)
                        {
                            Thread.Sleep(100);
                            if (ii == 9)
                            {
                                excelDealer.ExportChartImage(fileName2, 1, chartNameDeviationRangeScore, "単科試験");
                            }
                        }
                        ii = ii + 1;
                    }
                }
            }
            finally
            {
                // Quitting Excel here runs after every examinee or after a failure; graph.tmp
                // itself is left for the caller's folder deletion.
                excelDealer.QuitExcelApplication();
            }
        }

        /// <summary>
        /// 指定ディレクトリのExcelファイルをＰＤＦに変換
        /// </summary>
        /// <param name="outputFileDir">出力ディレクトリパス</param>
        private void convertXlsxToPDF(string outputFileDir)
        {
            // Converts every .xlsx directly inside outputFileDir, not only those saved by this
            // run, and deletes each converted workbook.
            string[] file = System.IO.Directory.GetFiles(outputFileDir,
                                                            "*.xlsx",
                                                            System.IO.SearchOption.TopDirectoryOnly);
            if (file.Any())
            {
                string tempFilePath = "";
                // Excel is started only when at least one workbook exists.
                using (ExcelDealer excelDealer = new ExcelDealer())
                {
                    try
                    {
                        // Excelプロセスの初期化
                        excelDealer.StartupExcelProcess(false, false);
                        foreach (string sPath in file)
                        {
                            // Keeps the current path so the finally block can delete the last
                            // workbook if an exception interrupts the loop.
                            tempFilePath = sPath;
                            if (File.Exists(sPath) && IsFileLocked(sPath) == false)
                            {
                                // 元になるExcelファイル処理
                                excelDealer.OpenExcelFile(sPath);
                                // The regex replaces only a trailing ".xlsx", so "A01_x.xlsx" is
                                // exported as "A01_x.pdf" in the same folder.
                                string strRegexPath = Regex.Replace(sPath, ".xlsx$", ".pdf");
                                // ＰＤＦへ変換
                                excelDealer.ExportPDF(strRegexPath, "");
                                // ファイルを閉じるなどの InterOp使用後の処理
                                excelDealer.CloseExcelBook();
                            }

                            // The lock test is repeated after closing the book, so a workbook
                            // still held open is kept rather than deleted.
                            if (File.Exists(sPath) && IsFileLocked(sPath) == false)
                            {
                                // 通常ファイルを削除
                                File.Delete(tempFilePath);
                            }
                        }
                    }
                    finally
                    {
                        // Closes any open book and quits Excel on every exit path, then removes
                        // the last workbook touched if it still exists.
                        excelDealer.CloseExcelBook();
                        excelDealer.QuitExcelApplication();

                        // 使用していたファイルを削除する。
                        if (File.Exists(tempFilePath))
                        {
                            File.Delete(tempFilePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Excelファイルが開かれているかどうかを調べる。
        /// </summary>
        /// <param name="path">ファイルパス</param>
        public bool IsFileLocked(string path)
        {
            // Reports a file as locked when it cannot be opened for exclusive read-write access.
            // Any exception counts, so a missing or access-denied file also returns true.
            FileStream fs = null;
            try
            {
                // FileShare.None fails if any other handle, such as Excel's, is open; when the
                // open succeeds the stream is closed in finally and false is returned.
                fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch
            {
                //ファイルが開かれている場合はIOExceptionが発生する
                return true;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return false;
        }
    }
}
