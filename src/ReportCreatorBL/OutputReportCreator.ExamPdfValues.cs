/*
 * Lays out one examinee's exam report page in a PDF. It draws a header with the exam name, the
 * examinee's key, name and property values, and places the caller's date table. When tests exist,
 * it adds a subject grid of 12 rows, an optional self-grading column, optional columns of chosen
 * statistics and an optional score-rate chart. Then it adds one table per exam type, with
 * per-subject scores and totals. Every lookup goes through a copy of the input table whose first
 * row is rewritten with the current key (examinee, property, category, exam type) before each
 * reportItemCreator call. pointY_Title is pushed down after each section so the next one is placed
 * below it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ReportCreatorBL
{
    public partial class OutputReportCreator : IDisposable
    {
        /// <summary>
        /// The BD, Selection and JukenType cell lists arrive as prebuilt templates, and this method
        /// fills them by fixed index offsets. Their sizes must match the layouts used below, or the
        /// index writes fail. dt must have at least one row.
        /// </summary>
        private void setPdfValue_Exam(
    System.Data.DataTable dt,
    long namelistId,
    string examineeKeyValueStr,
    string examName,
    PdfDealer.PdfCreator pdfCreator,
    List<string> getChoiceOutputRows,
    List<PdfDealer.ItextCell> itextCellList_BD,
    List<PdfDealer.ItextCell> itextCellList_Selection,
    List<PdfDealer.ItextCell> itextCellList_Date,
    List<string> NamelistPropertyNameList,
    string graphDirPath,
    bool isCreateChartImage,
    System.Data.DataTable summaryTestDt)
        {
            List<PdfDealer.ItextCell> itextCellList = new List<PdfDealer.ItextCell>();
            pdfCreator.addItextCellList(ref itextCellList, examName, 6, 0, 5, 10, PdfDealer.ItextFont.FontFamily.hgpgothic, 0, "0, 0, 0", 5, cellColor_white, 0, 1, 1, 0, 0, 0, 0, 0);

            // Row 0 of this copy is used as a mutable query key throughout. Copying keeps those
            // writes off the caller's dt, which may be reused for other examinees.
            System.Data.DataTable dt因子資格等 = dt.Copy();
            // Every later lookup reads the examinee from this column, so it must be set before the
            // name query on the next line.
            dt因子資格等.Rows[0]["ExamineeId"] = namelistId;
            string resultStr = examineeKeyValueStr + " 氏名 : " + reportItemCreator.GetExamineeName(dt因子資格等);

            string propNameValue = "";
            for (int propCounter = 0; propCounter < NamelistPropertyNameList.Count; propCounter++)
            {
                // Properties are keyed "属性1", "属性2", and so on, by position in
                // NamelistPropertyNameList. The key is rewritten before each value lookup.
                dt因子資格等.Rows[0]["ExamineePropertyName"] = ("属性" + (propCounter + 1).ToString());
                propNameValue += NamelistPropertyNameList[propCounter] + " " + reportItemCreator.GetExamineePropertyValue(dt因子資格等) + "  ";
            }

            // fontSize is recomputed for each string from the text itself and then reused for the
            // cell added next, so it must be reassigned before every use.
            float fontSize = pdfCreator.getAdjustmentFontSize(resultStr, 170, 10, PdfDealer.ItextFont.FontFamily.hgpgothic, 0, "0, 0, 0");
            pdfCreator.addItextCellList(ref itextCellList, resultStr, 5.8f, 0, 5, fontSize, PdfDealer.ItextFont.FontFamily.hgpgothic, 4, "0, 0, 0", 5, cellColor_white, 0, 1, 1, 0, 0, 0, 0, 0);
            // The property row is left out only when the text equals this exact blank literal. Any
            // other text, including an empty string from an empty name list, still adds a row.
            if (propNameValue != "               ")
            {
                fontSize = pdfCreator.getAdjustmentFontSize(propNameValue, 170, 10, PdfDealer.ItextFont.FontFamily.hgpgothic, 0, "0, 0, 0");
                pdfCreator.addItextCellList(ref itextCellList, propNameValue, 5.8f, 0, 5, fontSize, PdfDealer.ItextFont.FontFamily.hgpgothic, 4, "0, 0, 0", 5, cellColor_white, 0, 1, 1, 0, 0, 0, 0, 0);
            }

            pdfCreator.SetPdfPTable_iTextCellList(itextCellList, pdfCreator, 6, 13, 170, new float[] { 100 }, 0);

            pdfCreator.SetPdfPTable_iTextCellList(itextCellList_Date, pdfCreator, 141, 13, 64, new float[] { 100 }, 0);

            float pointY_row = 81.2f;
            float pointY_Title = 30.7f;
            // The first 5 BD cells form the header row. Each subject row writes cellNum+1 to
            // cellNum+4 and leaves cellNum itself as the template has it. Row 0 uses cells 6–9 and
            // row 11 uses cells 61–64, so the BD list needs at least 65 cells.
            int cellNum = 5;

            int testCount = this.reportItemCreator.getTestCount_onlyTest();
            // The whole subject section, including the chart, is drawn only when this count is
            // positive. Otherwise pointY_Title stays at 30.7 and the exam-type tables start right
            // below the header.
            if (this.reportItemCreator.getTestCount_onlyTest() > 0)
            {
                //科目別結果
                itextCellList = new List<PdfDealer.ItextCell>();
                pdfCreator.addItextCellList(ref itextCellList, "教科・科目別結果", 5, 0, 5, 8f, PdfDealer.ItextFont.FontFamily.hgpgothic, 0, "0, 0, 0", 5, cellColor_white, 0, 1, 1, 0, 0, 0, 0, 0);
                pdfCreator.SetPdfPTable_iTextCellList(itextCellList, pdfCreator, 6, 30.7f, 30, new float[] { 1 }, 0);

                // Position i of this array is paired with categoryItem i+1 in the loops below.
                long[] testIdArray = this.reportItemCreator.GetExamineeAttendance_Tests(dt因子資格等);
                //開始及び縦位置
                int maxNum = 12;
                float pointY_hyou = 6;
                List<decimal?> otherData_ScoreList = new List<decimal?>();
                {
                    // Always 12 rows, whatever the array length, so the template grid is always
                    // fully overwritten.
                    for (int categoryCounter = 0; categoryCounter < maxNum; categoryCounter++)
                    {
                        // Positions beyond testIdArray are queried with -100 as the id.
                        long thisTestId = -100;
                        if (testIdArray.Length > categoryCounter)
                        {
                            thisTestId = testIdArray[categoryCounter];
                        }

                        dt因子資格等.Rows[0]["categoryItemName"] = ("categoryItem" + (categoryCounter + 1).ToString());
                        string categoryItemName = this.reportItemCreator.GetTestsName(dt因子資格等, thisTestId);
                        // An empty name blanks the row and stores null. This keeps
                        // otherData_ScoreList at exactly 12 entries, aligned with category
                        // numbers.
                        if (categoryItemName.Length > 0)
                        {
                            string testGroupName = this.reportItemCreator.getTestGroupName(dt因子資格等, thisTestId);
                            fontSize = pdfCreator.getAdjustmentFontSize(testGroupName, 18.4f, 8, PdfDealer.ItextFont.FontFamily.hgpgothic, 0, "0, 0, 0");
                            // The phrase font size is set before the text, so the new text is
                            // shown at the size fitted to it.
                            itextCellList_BD[(cellNum+1)].cell.Phrase.Font.Size = fontSize;
                            itextCellList_BD[(cellNum + 1)].setTextToCell(testGroupName.ToString());

                            fontSize = pdfCreator.getAdjustmentFontSize(categoryItemName, 27.8f, 8, PdfDealer.ItextFont.FontFamily.hgpgothic, 0, "0, 0, 0");
                            itextCellList_BD[(cellNum + 2)].cell.Phrase.Font.Size = fontSize;
                            itextCellList_BD[(cellNum + 2)].setTextToCell(categoryItemName.ToString());

                            // Allocation and score are printed with plain decimal ToString,
                            // unrounded, unlike the exam-type cells further down.
                            decimal maxScore = this.reportItemCreator.GetPointAllocation_Tests(dt因子資格等, thisTestId);
                            itextCellList_BD[(cellNum + 3)].setTextToCell(maxScore.ToString());

                            decimal categoryTestResult = this.reportItemCreator.GetExamineeScore_Tests(dt因子資格等, thisTestId);
                            itextCellList_BD[(cellNum + 4)].setTextToCell(categoryTestResult.ToString());

                            // Index i here means categoryItem i+1; rows without a name hold null.
                            otherData_ScoreList.Add(categoryTestResult);
                        }
                        else
                        {
                            itextCellList_BD[(cellNum + 1)].setTextToCell("");
                            itextCellList_BD[(cellNum + 2)].setTextToCell("");
                            itextCellList_BD[(cellNum + 3)].setTextToCell("");
                            itextCellList_BD[(cellNum + 4)].setTextToCell("");
                            otherData_ScoreList.Add(null);
                        }
                        cellNum = (cellNum + 5);
                    }

                }

                // The grid starts 5 units below the "教科・科目別結果" heading, at 35.7.
                pointY_Title = pointY_Title + 5;
                pdfCreator.SetPdfPTable_iTextCellList(itextCellList_BD, pdfCreator, pointY_hyou, pointY_Title, pointY_row, new float[] { 5, 18.6f, 28, 14.8f, 14.8f }, 0);
                // The next column is placed at 6 + 81.2 = 87.2.
                pointY_hyou = pointY_hyou + pointY_row;

                // "-" means there is no self-grading sheet, so the column is left out and
                // pointY_hyou does not move.
                string jikosaitenFlag = reportItemCreator.isReadJikosaitenSheet_exam(dt因子資格等);
                if (jikosaitenFlag != "-")
                {
                    List<PdfDealer.ItextCell> thisItextCellList = new List<PdfDealer.ItextCell>();
                    pdfCreator.addItextCellList(ref thisItextCellList, "自己採点", 8, 1, 5, 8, PdfDealer.ItextFont.FontFamily.hgpgothic, 0, "0, 0, 0",
                        6, cellColor_green, 15, 1, 1, 0, 0, 0, 0, 0);

                    // 12 matches the grid rows, so each self-graded cell lines up beside its
                    // subject row.
                    for (int categoryCounter = 1; categoryCounter <= 12; categoryCounter++)
                    {
                        dt因子資格等.Rows[0]["categoryItemName"] = ("categoryItem" + categoryCounter.ToString());
                        int category_cellColor = cellColor_white;
                        string categoryItem = reportItemCreator.GetJikoSaitenScore(dt因子資格等);

                        if (otherData_ScoreList.Count >= categoryCounter && otherData_ScoreList[categoryCounter - 1].HasValue)
                        {
                            // The comparison is on text: the decimal score's ToString against the
                            // self-graded string. A cell turns red whenever the two texts differ.
                            // Categories without a collected score are never marked.
                            if (otherData_ScoreList[categoryCounter - 1].ToString() != categoryItem)
                            {
                                // For example, a stored score of 80.0 prints as "80.0", so a
                                // self-graded "80" is still marked red.
                                category_cellColor = cellColor_red;
                            }
                        }
                        pdfCreator.addItextCellList(ref thisItextCellList, categoryItem, 3.7f, 1, 5, 8f, PdfDealer.ItextFont.FontFamily.hgpgothic, 0, "0, 0, 0",
                            6, category_cellColor, 15, 1, 1, 0, 0, 0, 0, 0);

                    }

                    pdfCreator.SetPdfPTable_iTextCellList(thisItextCellList, pdfCreator, pointY_hyou, pointY_Title, 14.8f, new float[] { 1 }, 0);
                    // With self-grading, the statistics columns start at 87.2 + 14.8 = 102;
                    // without it, they start at 87.2.
                    pointY_hyou = pointY_hyou + 14.8f;
                }

                //科目別
                List <float> otherData_FontHeiList = new List<float>();
                pointY_row = 0;
                if (getChoiceOutputRows.Any())
                {
                    // The first Count cells of the Selection list are column headers. Then come 12
                    // rows of Count cells. With 3 outputs, row k uses cells 3+3k to 5+3k, and the
                    // list needs 39 cells.
                    cellNum = getChoiceOutputRows.Count();
                    for (int categoryCounter = 0; categoryCounter < 12; categoryCounter++)
                    {
                        long thisTestId = -100;
                        if (testIdArray.Length > categoryCounter)
                        {
                            // Unlike the first loop, only positive ids are taken here; zero or
                            // negative ids stay at -100.
                            if (testIdArray[categoryCounter] > 0)
                            {
                                thisTestId = testIdArray[categoryCounter];
                            }
                        }

                        dt因子資格等.Rows[0]["categoryItemName"] = ("categoryItem" + (categoryCounter + 1).ToString());

                        for (int otherCounter = 0; otherCounter < getChoiceOutputRows.Count(); otherCounter++)
                        {
                            string categoryOutput = "";
                            // Subjects without a score get blank cells, so
                            // the grid stays filled to 12 rows.
                            if (categoryCounter < otherData_ScoreList.Count && otherData_ScoreList[categoryCounter].HasValue)
                            {
                                categoryOutput = reportItemCreator.getChoiceOutPut_Exam(dt因子資格等, getChoiceOutputRows[otherCounter], thisTestId);

                                switch (getChoiceOutputRows[otherCounter])
                                {
                                    case "平均点":
                                    case "偏差値":
                                        double doubOutput = 0;
                                        // Mean and deviation are rounded to one decimal, half away
                                        // from zero: "52.25" gives "52.3". If the text does not
                                        // parse, TryParse leaves 0, so the cell shows "0.0".
                                        if (double.TryParse(categoryOutput, out doubOutput))
                                        {
                                            doubOutput = Math.Round(doubOutput, 1, MidpointRounding.AwayFromZero);
                                        }
                                        categoryOutput = doubOutput.ToString("0.0");
                                        break;

                                    case "得点率自分":
                                    case "得点率全体平均":
                                        double doubOutput2 = 0;
                                        // Rates are treated as fractions: "0.8125" becomes 81.25,
                                        // rounds to 81.3 and shows "81.3%". Text that does not
                                        // parse shows "0.0%".
                                        if (double.TryParse(categoryOutput, out doubOutput2))
                                        {
                                            doubOutput2 = Math.Round(doubOutput2 * 100, 1, MidpointRounding.AwayFromZero);
                                        }
                                        categoryOutput = doubOutput2.ToString("0.0") + "%";
                                        break;
                                    // Other chosen outputs are shown exactly as returned.
                                    default:
                                        break;
                                }
                            }
                            itextCellList_Selection[cellNum].setTextToCell(categoryOutput);
                            cellNum = cellNum + 1;
                        }
                    }

                    for (int counter = 0; counter < getChoiceOutputRows.Count(); counter++)
                    {
                        otherData_FontHeiList.Add(1);
                        pointY_row = pointY_row + 14.8f;
                    }
                    // Each column weight is 1, so the columns share the total width equally: 3
                    // outputs give a width of 44.4.
                    pdfCreator.SetPdfPTable_iTextCellList(itextCellList_Selection, pdfCreator, pointY_hyou, pointY_Title, pointY_row, otherData_FontHeiList.ToArray(), 0);
                }
                // The fixed 58.4 step moves past the grid whether or not the self-grading or
                // statistics columns were drawn.
                pointY_Title = pointY_Title + 58.4f;

                if (isCreateChartImage)
                {
                    //科目別得点率
                    itextCellList = new List<PdfDealer.ItextCell>();
                    pdfCreator.addItextCellList(ref itextCellList, "科目別得点率", 5, 0, 5, 8f, PdfDealer.ItextFont.FontFamily.hgpgothic, 0, "0, 0, 0", 5, -1, 0, 1, 1, 0, 0, 0, 0, 0);
                    pdfCreator.SetPdfPTable_iTextCellList(itextCellList, pdfCreator, 6, pointY_Title, 80, new float[] { 100 }, 0);
                    pointY_Title = pointY_Title + 5;

                    // The chart is read from graphDirPath under the examinee id, e.g.
                    // "1234_ScoreRate.png", so the image must already be there.
                    pdfCreator.SetImage(Path.Combine(graphDirPath, namelistId.ToString() + "_ScoreRate.png"), 195, 35.4f, 6, pointY_Title);

                    pointY_Title = pointY_Title + 38.4f;
                }
            }

            // pointY_row now holds the width passed to each exam-type table.
            pointY_row = 118.7f;
            // Returns one template cell list per exam type. The list at index i is filled for the
            // key "受験型i+1".
            List<List<PdfDealer.ItextCell>> itextCellList_JukenType_list = createITextCellList_JukenType_Exam(pdfCreator, dt因子資格等);
            if (itextCellList_JukenType_list.Any())
            {
                itextCellList = new List<PdfDealer.ItextCell>();
                pdfCreator.addItextCellList(ref itextCellList, "受験型別結果", 5, 0, 5, 8f, PdfDealer.ItextFont.FontFamily.hgpgothic, 0, "0, 0, 0", 5, cellColor_white, 0, 1, 1, 0, 0, 0, 0, 0);

                pdfCreator.SetPdfPTable_iTextCellList(itextCellList, pdfCreator, 6, pointY_Title, 50, new float[] { 1 }, 0);

                pointY_Title = pointY_Title + 5;

                for (int typeCounter = 0; typeCounter < itextCellList_JukenType_list.Count; typeCounter++)
                {
                    dt因子資格等.Rows[0]["examTypeName"] = ("受験型" + (typeCounter + 1).ToString());
                    List<PdfDealer.ItextCell> thisItextCellList2 = itextCellList_JukenType_list[typeCounter];

                    string testPatternName = reportItemCreator.getExamTypeName(dt因子資格等);

                    // A type with an empty name is still drawn from its unfilled template, but
                    // gets no chart. The position still advances by 36.
                    if (testPatternName.Length > 0)
                    {
                        decimal kyogakuHaitenKei;
                        decimal kyogakuMaxHaitenKei;
                        kyogakuHaitenKei = 0;
                        kyogakuMaxHaitenKei = 0;

                        // Cells 0–15 are the header row and the total row of the 8-column table.
                        // Subject rows start at 16 with 8 cells each, so 6 rows reach cell 63.
                        cellNum = 16;
                        //受験型名ののセル位置が固定
                        
                        for (int categoryCounter = 0; categoryCounter < 6; categoryCounter++)
                        {
                            dt因子資格等.Rows[0]["categoryItemName"] = ("categoryItem" + (categoryCounter + 1).ToString());
                            string testPatternCategoryTestGroupName = reportItemCreator.getSubjectName(dt因子資格等);
                            if (testPatternCategoryTestGroupName.Length > 0)
                            {
                                //大科目名　科目型名が小さくセット
                                fontSize = pdfCreator.getAdjustmentFontSize(testPatternCategoryTestGroupName, 36.1f, 8, PdfDealer.ItextFont.FontFamily.hgpgothic, 1, "0, 0, 0");
                                thisItextCellList2[cellNum].cell.Phrase.Font.Size = fontSize;
                                thisItextCellList2[cellNum].setTextToCell(testPatternCategoryTestGroupName);

                                //配点
                                string outputKajyu = reportItemCreator.getKajyu(dt因子資格等).ToString("0.##");
                                thisItextCellList2[cellNum + 1].setTextToCell(outputKajyu);

                                //満点
                                decimal maxScore = reportItemCreator.getMaxScore(dt因子資格等);
                                // The maximum is added to the total unrounded; only the displayed
                                // value is rounded.
                                kyogakuMaxHaitenKei = kyogakuMaxHaitenKei + maxScore;
                                thisItextCellList2[cellNum + 2].setTextToCell(Math.Round(maxScore, 1, MidpointRounding.AwayFromZero).ToString("0.0"));

                                //得点
                                string testPatternCategoryTestGroupResult = reportItemCreator.GetExamineeScore_Kyouka(dt因子資格等);
                                decimal kyogakuHaiten;
                                kyogakuHaiten = 0;
                                // If the score text does not parse, kyogakuHaiten stays 0. The raw
                                // text is shown, nothing is added to the total, and the rate below
                                // becomes 0.0.
                                if (decimal.TryParse(testPatternCategoryTestGroupResult, out kyogakuHaiten))
                                {
                                    //科目型得点計で集計するために四捨五入をしない
                                    kyogakuHaitenKei = kyogakuHaitenKei + kyogakuHaiten;
                                    // The total has already taken the unrounded score. So 45.25
                                    // and 30.25 display as 45.3 and 30.3, while the type total in
                                    // cell 11 is built from 75.5.
                                    testPatternCategoryTestGroupResult = Math.Round(kyogakuHaiten, 1, MidpointRounding.AwayFromZero).ToString("0.0");
                                }
                                thisItextCellList2[cellNum + 3].setTextToCell(testPatternCategoryTestGroupResult);

                                //偏差値
                                thisItextCellList2[cellNum + 4].setTextToCell("-");

                                //得点率
                                decimal testTypeHaiten_rate = 0;
                                if (maxScore > 0)
                                {
                                    // For example, 37.5 out of 80 gives 46.875, which rounds to
                                    // 46.9.
                                    testTypeHaiten_rate = Math.Round((kyogakuHaiten / maxScore) * 100, 1, MidpointRounding.AwayFromZero);
                                }
                                thisItextCellList2[cellNum + 5].setTextToCell(testTypeHaiten_rate.ToString("0.0"));

                                thisItextCellList2[cellNum + 6].setTextToCell("-");
                                thisItextCellList2[cellNum + 7].setTextToCell("-");
                            }
                            // cellNum advances even for an empty category, so each later category
                            // keeps its fixed row.
                            cellNum = cellNum + 8;
                        }

                        //科目型名　小さくセット
                        fontSize = pdfCreator.getAdjustmentFontSize(testPatternName, 36.1f, 8, PdfDealer.ItextFont.FontFamily.hgpgothic, 1, "0, 0, 0");
                        // Cell 8 is the first cell of the total row and holds the type name. Cell
                        // 9 is not written here.
                        thisItextCellList2[8].cell.Phrase.Font.Size = fontSize;
                        thisItextCellList2[8].setTextToCell(testPatternName);

                        //受験型満点計
                        thisItextCellList2[10].setTextToCell(Math.Round(kyogakuMaxHaitenKei, 1, MidpointRounding.AwayFromZero).ToString("0.0"));

                        //受験型得点計
                        thisItextCellList2[11].setTextToCell(kyogakuHaitenKei.ToString("0.0"));

                        //平均点
                        string aveKensya = reportItemCreator.ExamAve_kojinChohyo(dt因子資格等);
                        decimal aveKensyaKei;
                        aveKensyaKei = 0;
                        // The average is rounded to one decimal when it parses; otherwise the
                        // returned text is shown as is.
                        if (decimal.TryParse(aveKensya, out aveKensyaKei))
                        {
                            aveKensya = Math.Round(aveKensyaKei, 1, MidpointRounding.AwayFromZero).ToString("0.0");
                        }
                        thisItextCellList2[12].setTextToCell(aveKensya);

                        //得点率
                        decimal testPatternTotalHaiten_rate;
                        testPatternTotalHaiten_rate = 0;
                        // Without a positive total maximum, the rate stays 0.0 instead of dividing
                        // by zero.
                        if (kyogakuMaxHaitenKei > 0)
                        {
                            testPatternTotalHaiten_rate = Math.Round((kyogakuHaitenKei / kyogakuMaxHaitenKei) * 100, 1, MidpointRounding.AwayFromZero);
                        }
                        thisItextCellList2[13].setTextToCell(testPatternTotalHaiten_rate.ToString("0.0"));

                        //偏差値
                        string deviation = reportItemCreator.ExamDev_kojinChohyo(dt因子資格等);
                        decimal deviationValue;
                        deviationValue = 0;
                        if (decimal.TryParse(deviation, out deviationValue))
                        {
                            deviation = Math.Round(deviationValue, 1, MidpointRounding.AwayFromZero).ToString("0.0");
                        }
                        thisItextCellList2[14].setTextToCell(deviation);

                        //順位
                        string myRankText = reportItemCreator.GetExamRank_Tests_kojinChohyo(dt因子資格等);
                        // The rank is shown against the number of attending examinees, e.g. "3 /
                        // 120". When the list is null, only the rank is shown.
                        long[] attendExameeList = reportItemCreator.GetExamineeIdList_Attending_Exam_kojinChohyo(dt因子資格等);

                        if (attendExameeList != null)
                        {
                            thisItextCellList2[15].setTextToCell(myRankText + " / " + attendExameeList.Length.ToString());
                        }
                        else
                        {
                            thisItextCellList2[15].setTextToCell(myRankText);
                        }
                    }

                    // The 8 weights match the 8 cells per row that the fill loop above assumes.
                    pdfCreator.SetPdfPTable_iTextCellList(thisItextCellList2, pdfCreator, 6, pointY_Title, pointY_row, new float[] { 36, 11.3f, 11.3f, 11.3f, 11.3f, 11.3f, 11.3f, 15.1f }, 0);

                    if (testPatternName.Length > 0 & isCreateChartImage)
                    {
                        // Each type's chart is read as "<id>_<type number>_ScoreRate.png", e.g.
                        // "1234_2_ScoreRate.png", and placed beside its table.
                        pdfCreator.SetImage(Path.Combine(graphDirPath, namelistId.ToString() + "_" + (typeCounter + 1).ToString() + "_ScoreRate.png"), 80, 32, 126.5f, pointY_Title);
                    }
                    // Each exam-type block takes a fixed 36 units of height.
                    pointY_Title = pointY_Title + 36;
                }
            }
        }
    }
}
