/*
 * Fills an Excel template with one examinee's data at a time and exports each filled state as a
 * PDF, in two passes. The first pass writes figures for four exam types through the current
 * reportItemCreator and exports the 試験表紙 sheet. Unless one-page output is requested, the second
 * pass builds a new ReportItemCreator for each readable child data unit and exports a per-test
 * sheet for each examinee. Every lookup receives a one-row DataTable whose columns are changed
 * between calls to pick the item asked for. Only examinees checked in outPutsetting.xml get files,
 * and the finally block ends Excel and deletes the template file.
 */
using Core;
using Definition;
using PdfDealer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace ReportCreatorBL
{
    /// <summary>
    /// 帳票作成クラス
    /// </summary>
    public partial class OutputReportCreator : IDisposable
    {
        /// <summary>
        /// ExcelReportCreatorExc出力
        /// </summary>
        private void createPersonalReport_Exam(string tmpFileName, string outputFileDir, Boolean isOutPutOnePage)
        {
            // The ExcelDealer is disposed when this block ends, after the finally block below has
            // already closed the book and quit the Excel application.
            using (ExcelDealer excel = new ExcelDealer())
            {
                try
                {
                    // Excel has to be running before OpenExcelFile is called further down; the
                    // finally block pairs this start with CloseExcelBook and QuitExcelApplication
                    // even when a later step throws.
                    excel.StartupExcelProcess(false, false);

                    //定数
                    string dataString = DateTime.Now.ToString("yyMMddHHmmss");

                    // items is the 2-D block handed to SetValueToExcelRange, and its shape sets
                    // how many cells each write covers, so it is reallocated whenever the next
                    // block has a different size.
                    object[,] items = new object[1, 1];

                    //仮データ作成
                    DataTable kariData = new DataTable();
                    // kariData is a one-row parameter table. Every ReportItemCreator lookup below
                    // receives a copy of it, and single columns of row 0 (property name, choice
                    // index, category item, exam type, band limits, question number, examinee id)
                    // are rewritten to pick what each call returns. The columns are created
                    // without a type, so they hold strings, and the int values assigned later are
                    // stored as text.
                    kariData.Columns.Add("テスト");
                    kariData.Columns.Add("テスト属性名称");
                    kariData.Columns.Add("ExamineePropertyName");
                    kariData.Columns.Add("categoryName");
                    kariData.Columns.Add("categoryItemName");
                    kariData.Columns.Add("ExamineeId");
                    kariData.Columns.Add("ChoiceOutPut");
                    kariData.Columns.Add("examTypeName");
                    kariData.Columns.Add("OldExamNum");
                    kariData.Columns.Add("max");
                    kariData.Columns.Add("maxSign");
                    kariData.Columns.Add("min");
                    kariData.Columns.Add("minSign");
                    kariData.Columns.Add("QuestionNumber");

                    // These values are the defaults that every copy starts from; for example
                    // maxSign "<=" is never changed below, so the upper bound of each score band
                    // stays inclusive.
                    DataRow kariDataRow1 = kariData.NewRow();
                    kariDataRow1["テスト"] = "テスト1";
                    kariDataRow1["テスト属性名称"] = "startDate";

                    kariDataRow1["ExamineePropertyName"] = "属性1";
                    kariDataRow1["categoryName"] = "分類1";
                    kariDataRow1["categoryItemName"] = "categoryItem1";

                    kariDataRow1["ExamineeId"] = "GetExamineeId";
                    kariDataRow1["ChoiceOutPut"] = "0";
                    kariDataRow1["examTypeName"] = "受験型1";
                    kariDataRow1["OldExamNum"] = "1";

                    kariDataRow1["max"] = "10";
                    kariDataRow1["maxSign"] = "<=";
                    kariDataRow1["min"] = "0";
                    kariDataRow1["minSign"] = ">";

                    kariDataRow1["QuestionNumber"] = "questionNumberItem2";
                    kariData.Rows.Add(kariDataRow1);

                    // The examinee ids for the first pass come from the reportItemCreator field as
                    // it stands when this method starts; the second pass replaces that field for
                    // each data unit and fetches its own id list.
                    List<long> idList = reportItemCreator.GetExamineeTestIdList_Attending();

                    //Excelを開く
                    excel.OpenExcelFile(tmpFileName);
                    // Declared here and filled just before the examinee loop; the second pass
                    // reuses the same table to filter its examinees.
                    DataTable jikosaitenTable;//2018/3/9　追加

                    //テスト
                    items[0, 0] = reportItemCreator.GetExamName(kariData);
                    // All values go to the DATA sheet, and the two numbers after the sheet name
                    // give where in that sheet the block lands.
                    excel.SetValueToExcelRange(items, "DATA", 254, 2); //test名

                    items[0, 0] = reportItemCreator.GetTestPropertyValue(kariData);
                    excel.SetValueToExcelRange(items, "DATA", 5, 9);//テスト属性値

                    items[0, 0] = reportItemCreator.GetSchoolName(kariData);
                    excel.SetValueToExcelRange(items, "DATA", 5, 11);//学校名

                    // forwardKariData is a working copy, so the edits to ExamineePropertyName and
                    // ChoiceOutPut below leave kariData at its defaults for the copies made later.
                    DataTable forwardKariData = kariData.Copy();
                    items = new object[1, 5];
                    // The same lookup is called five times, with ExamineePropertyName switched
                    // from 属性1 to 属性5, to give the five property headings as one 1×5 row.
                    items[0, 0] = reportItemCreator.GetNamelistPropertyName(forwardKariData);//属性名称1
                    forwardKariData.Rows[0]["ExamineePropertyName"] = "属性2";
                    items[0, 1] = reportItemCreator.GetNamelistPropertyName(forwardKariData);//属性名称2
                    forwardKariData.Rows[0]["ExamineePropertyName"] = "属性3";
                    items[0, 2] = reportItemCreator.GetNamelistPropertyName(forwardKariData);//属性名称3
                    forwardKariData.Rows[0]["ExamineePropertyName"] = "属性4";
                    items[0, 3] = reportItemCreator.GetNamelistPropertyName(forwardKariData);//属性名称4
                    forwardKariData.Rows[0]["ExamineePropertyName"] = "属性5";
                    items[0, 4] = reportItemCreator.GetNamelistPropertyName(forwardKariData);//属性名称5
                    excel.SetValueToExcelRange(items, "DATA", 5, 3);


                    // ChoiceOutPut is set to 0 through 7 in turn, and the eight names form a 1×8
                    // row, so choice index i lands in the i-th cell of that row.
                    items = new object[1, 8];
                    for (int i = 0; i < 8; i++)
                    {
                        forwardKariData.Rows[0]["ChoiceOutPut"] = (i).ToString();
                        items[0, (i)] = reportItemCreator.getChoiceOutPutName_Exam(forwardKariData);
                    }
                    excel.SetValueToExcelRange(items, "DATA", 255, 7);



                    jikosaitenTable = new DataTable();
                    // The settings file sits two directory levels above
                    // customSheetInfoDirectoryPath. For C:\a\b\c the two GetDirectoryName calls
                    // give C:\a, so the file read is C:\a\outPutsetting.xml.
                    jikosaitenTable.ReadXml(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetInfoDirectoryPath)), "outPutsetting.xml"));

                    foreach (long id in idList)
                    {
                        string examIneeName = "";

                        // An examinee is reported only if a row has checkCol 'true' and a
                        // NAMELISTID equal to this id; with no such row the examinee gets no PDF.
                        DataRow[] drs = jikosaitenTable.Select("checkCol = 'true' AND NAMELISTID = '" + id.ToString() + "'");
                        if (drs.Length == 0)
                        {
                            continue;
                        }



                        // A fresh copy for each examinee resets every column edited for the
                        // previous examinee, and ExamineeId then selects whose data all the
                        // following lookups return.
                        forwardKariData = kariData.Copy();
                        forwardKariData.Rows[0]["ExamineeId"] = id;

                        items = new object[1, 1];
                        // The kind of self-scoring sheet read for this examinee goes to 255, 6,
                        // next to the choice-name row written at 255, 7.
                        items[0, 0] = reportItemCreator.isReadJikosaitenSheet_exam(forwardKariData);
                        excel.SetValueToExcelRange(items, "DATA", 255, 6);

                        items = new object[1, 2];
                        items[0, 0] = reportItemCreator.GetExamineeKeyValueString(forwardKariData);
                        // The key string is fetched a second time and kept as examIneeName, which
                        // later becomes part of the PDF file name.
                        examIneeName = reportItemCreator.GetExamineeKeyValueString(forwardKariData);
                        items[0, 1] = reportItemCreator.GetExamineeName(forwardKariData);
                        excel.SetValueToExcelRange(items, "DATA", 5, 1);

                        //属性値
                        items = new object[1, 5];
                        // The property values are read in the same 属性1 to 属性5 order as the
                        // headings written at 5, 3, so each value in the row written at 6, 3 lines
                        // up under its heading.
                        forwardKariData.Rows[0]["ExamineePropertyName"] = "属性1";
                        items[0, 0] = reportItemCreator.GetExamineePropertyValue(forwardKariData);//属性値1
                        forwardKariData.Rows[0]["ExamineePropertyName"] = "属性2";
                        items[0, 1] = reportItemCreator.GetExamineePropertyValue(forwardKariData);//属性値2
                        forwardKariData.Rows[0]["ExamineePropertyName"] = "属性3";
                        items[0, 2] = reportItemCreator.GetExamineePropertyValue(forwardKariData);//属性値3
                        forwardKariData.Rows[0]["ExamineePropertyName"] = "属性4";
                        items[0, 3] = reportItemCreator.GetExamineePropertyValue(forwardKariData);//属性値4
                        forwardKariData.Rows[0]["ExamineePropertyName"] = "属性5";
                        items[0, 4] = reportItemCreator.GetExamineePropertyValue(forwardKariData);//属性値5
                        excel.SetValueToExcelRange(items, "DATA", 6, 3);

                        // The counter on reportItemCreator is cleared before this examinee's
                        // subject lookups, so a value left by the previous examinee does not carry
                        // over.
                        reportItemCreator.kokugoKamokuCount = 0;

                        //①科目

                        object[,] subjects = new object[12, 1];

                        // Twelve category items, categoryItem1 to categoryItem12, give the twelve
                        // rows of the subject block; the row for item k is index k - 1.
                        for (int KamokItemCount = 1; KamokItemCount < 13; KamokItemCount++)
                        {
                            // This has to be set again on every pass, right before
                            // getTestGroupName, because the inner loops below leave
                            // categoryItemName at categoryItem12.
                            forwardKariData.Rows[0]["categoryItemName"] = "categoryItem" + KamokItemCount.ToString();

                            //科目名称
                            subjects[KamokItemCount - 1, 0] = reportItemCreator.getTestGroupName(forwardKariData, -100L);//CategoryItemName


                            // Each of the inner loops that follow walks all twelve items itself
                            // and fills the same 12×1 array. That array is written to the next
                            // column of the block starting at 256, 3, giving test name,
                            // allocation, score and self-scored score in four side-by-side
                            // columns.
                            items = new object[12, 1];

                            //①test名称
                            for (int KamokColCount = 1; KamokColCount < 13; KamokColCount++)
                            {
                                forwardKariData.Rows[0]["categoryItemName"] = "categoryItem" + KamokColCount.ToString();
                                items[KamokColCount - 1, 0] = reportItemCreator.GetTestsName(forwardKariData, -100L);
                            }
                            excel.SetValueToExcelRange(items, "DATA", 256, 3);

                            //配点
                            for (int KamokColCount = 1; KamokColCount < 13; KamokColCount++)
                            {
                                forwardKariData.Rows[0]["categoryItemName"] = "categoryItem" + KamokColCount.ToString();
                                items[KamokColCount - 1, 0] = reportItemCreator.GetPointAllocation_Tests(forwardKariData, -100L);       //配点
                            }
                            excel.SetValueToExcelRange(items, "DATA", 256, 4);

                            //得点
                            for (int KamokColCount = 1; KamokColCount < 13; KamokColCount++)
                            {
                                forwardKariData.Rows[0]["categoryItemName"] = "categoryItem" + KamokColCount.ToString();
                                items[KamokColCount - 1, 0] = reportItemCreator.GetExamineeScore_Tests(forwardKariData, -100L);       //得点
                            }
                            excel.SetValueToExcelRange(items, "DATA", 256, 5);

                            //自己採点得点
                            for (int KamokColCount = 1; KamokColCount < 13; KamokColCount++)
                            {
                                forwardKariData.Rows[0]["categoryItemName"] = "categoryItem" + KamokColCount.ToString();
                                items[KamokColCount - 1, 0] = reportItemCreator.GetJikoSaitenScore(forwardKariData);
                            }
                            excel.SetValueToExcelRange(items, "DATA", 256, 6);

                            // The choice block is 12 rows by 8 columns, with the row being the
                            // category item minus one and the column the ChoiceOutPut index. Item
                            // 3 with choice 5 therefore lands at items[2, 5], to the right of the
                            // four columns written above.
                            items = new object[12, 8];

                            //選択肢①
                            for (int KamokColCount = 0; KamokColCount < 8; KamokColCount++)
                            {
                                for (int KamokCol = 1; KamokCol < 13; KamokCol++)
                                {
                                    forwardKariData.Rows[0]["ChoiceOutPut"] = (KamokColCount).ToString();
                                    forwardKariData.Rows[0]["categoryItemName"] = "categoryItem" + KamokCol.ToString();

                                    items[KamokCol - 1, KamokColCount] = reportItemCreator.getChoiceOutPut_Exam(forwardKariData, -100L);
                                }
                            }
                            excel.SetValueToExcelRange(items, "DATA", 256, 7);
                        } // for
                        // The subject names are collected across the outer loop and written once,
                        // after it, as the leftmost column of the block at row 256.
                        excel.SetValueToExcelRange(subjects, "DATA", 256, 2);

                        items = new object[1, 1];

                        // The four exam types use header rows 271, 280, 289 and 298, nine rows
                        // apart. Each header gets the type name at position 2 here and its average
                        // at position 6 below, with examTypeName switched before every call.
                        forwardKariData.Rows[0]["examTypeName"] = "受験型1";
                        //受験型名称
                        items[0, 0] = reportItemCreator.getExamTypeName(forwardKariData);
                        excel.SetValueToExcelRange(items, "DATA", 271, 2);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型2";
                        items[0, 0] = reportItemCreator.getExamTypeName(forwardKariData);
                        excel.SetValueToExcelRange(items, "DATA", 280, 2);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型3";
                        items[0, 0] = reportItemCreator.getExamTypeName(forwardKariData);
                        excel.SetValueToExcelRange(items, "DATA", 289, 2);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型4";
                        items[0, 0] = reportItemCreator.getExamTypeName(forwardKariData);
                        excel.SetValueToExcelRange(items, "DATA", 298, 2);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型1";
                        items[0, 0] = reportItemCreator.ExamAve_kojinChohyo(forwardKariData);//得点
                        excel.SetValueToExcelRange(items, "DATA", 271, 6);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型2";
                        items[0, 0] = reportItemCreator.ExamAve_kojinChohyo(forwardKariData);//得点
                        excel.SetValueToExcelRange(items, "DATA", 280, 6);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型3";
                        items[0, 0] = reportItemCreator.ExamAve_kojinChohyo(forwardKariData);//得点
                        excel.SetValueToExcelRange(items, "DATA", 289, 6);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型4";
                        items[0, 0] = reportItemCreator.ExamAve_kojinChohyo(forwardKariData);//得点
                        excel.SetValueToExcelRange(items, "DATA", 298, 6);

                        items = new object[1, 3];

                        forwardKariData.Rows[0]["examTypeName"] = "受験型1";
                        items[0, 0] = reportItemCreator.ExamDev_kojinChohyo(forwardKariData);//偏差値
                        items[0, 1] = reportItemCreator.GetExamRank_Tests_kojinChohyo(forwardKariData);//順位
                        // Deviation, rank and examinee count form one 1×3 row for each exam type.
                        // When the attending-id list is null, the count cell is set to an empty
                        // string instead of 0; otherwise it holds the array length. The list is
                        // fetched once for the null check and again for Length.
                        if ((reportItemCreator.GetExamineeIdList_Attending_Exam_kojinChohyo(forwardKariData)) != null)//受験者数
                        {
                            items[0, 2] = (reportItemCreator.GetExamineeIdList_Attending_Exam_kojinChohyo(forwardKariData)).Length;
                        }
                        else
                        {
                            items[0, 2] = "";
                        }
                        excel.SetValueToExcelRange(items, "DATA", 271, 9);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型2";
                        items[0, 0] = reportItemCreator.ExamDev_kojinChohyo(forwardKariData);//偏差値
                        items[0, 1] = reportItemCreator.GetExamRank_Tests_kojinChohyo(forwardKariData);//順位
                        if ((reportItemCreator.GetExamineeIdList_Attending_Exam_kojinChohyo(forwardKariData)) != null)//受験者数
                        {
                            items[0, 2] = (reportItemCreator.GetExamineeIdList_Attending_Exam_kojinChohyo(forwardKariData)).Length;
                        }
                        else
                        {
                            items[0, 2] = "";
                        }
                        excel.SetValueToExcelRange(items, "DATA", 280, 9);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型3";
                        items[0, 0] = reportItemCreator.ExamDev_kojinChohyo(forwardKariData);//偏差値
                        items[0, 1] = reportItemCreator.GetExamRank_Tests_kojinChohyo(forwardKariData);//順位
                        if ((reportItemCreator.GetExamineeIdList_Attending_Exam_kojinChohyo(forwardKariData)) != null)//受験者数
                        {
                            items[0, 2] = (reportItemCreator.GetExamineeIdList_Attending_Exam_kojinChohyo(forwardKariData)).Length;
                        }
                        else
                        {
                            items[0, 2] = "";
                        }
                        excel.SetValueToExcelRange(items, "DATA", 289, 9);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型4";
                        items[0, 0] = reportItemCreator.ExamDev_kojinChohyo(forwardKariData);//偏差値
                        items[0, 1] = reportItemCreator.GetExamRank_Tests_kojinChohyo(forwardKariData);//順位
                        if ((reportItemCreator.GetExamineeIdList_Attending_Exam_kojinChohyo(forwardKariData)) != null)//受験者数
                        {
                            items[0, 2] = (reportItemCreator.GetExamineeIdList_Attending_Exam_kojinChohyo(forwardKariData)).Length;
                        }
                        else
                        {
                            items[0, 2] = "";
                        }
                        excel.SetValueToExcelRange(items, "DATA", 298, 9);

                        // A 6×4 block for each exam type holds subject name, weight, full score
                        // and the examinee's score for categoryItem1 to categoryItem6, written one
                        // row below that type's header row. The array is reused for all four
                        // types, and all 24 of its cells are rewritten for each type, so no value
                        // from the previous type remains.
                        items = new object[6, 4];

                        //受験型１
                        forwardKariData.Rows[0]["examTypeName"] = "受験型1";
                        for (int rowIndex = 0; rowIndex < 6; rowIndex++)
                        {
                            forwardKariData.Rows[0]["categoryItemName"] = "categoryItem" + (rowIndex + 1).ToString();
                            items[rowIndex, 0] = reportItemCreator.getSubjectName(forwardKariData);//科目名
                            items[rowIndex, 1] = (reportItemCreator.getKajyu(forwardKariData));//傾斜
                            items[rowIndex, 2] = (reportItemCreator.getMaxScore(forwardKariData));//満点
                            items[rowIndex, 3] = reportItemCreator.GetExamineeScore_Kyouka(forwardKariData);//成績
                        }
                        excel.SetValueToExcelRange(items, "DATA", 272, 2);

                        //受験型２
                        forwardKariData.Rows[0]["examTypeName"] = "受験型2";
                        for (int rowIndex = 0; rowIndex < 6; rowIndex++)
                        {
                            forwardKariData.Rows[0]["categoryItemName"] = "categoryItem" + (rowIndex + 1).ToString();
                            items[rowIndex, 0] = reportItemCreator.getSubjectName(forwardKariData);
                            items[rowIndex, 1] = (reportItemCreator.getKajyu(forwardKariData));
                            items[rowIndex, 2] = (reportItemCreator.getMaxScore(forwardKariData));
                            items[rowIndex, 3] = reportItemCreator.GetExamineeScore_Kyouka(forwardKariData);
                        }
                        excel.SetValueToExcelRange(items, "DATA", 281, 2);

                        //受験型３
                        forwardKariData.Rows[0]["examTypeName"] = "受験型3";
                        for (int rowIndex = 0; rowIndex < 6; rowIndex++)
                        {
                            forwardKariData.Rows[0]["categoryItemName"] = "categoryItem" + (rowIndex + 1).ToString();
                            items[rowIndex, 0] = reportItemCreator.getSubjectName(forwardKariData);
                            items[rowIndex, 1] = (reportItemCreator.getKajyu(forwardKariData));
                            items[rowIndex, 2] = (reportItemCreator.getMaxScore(forwardKariData));
                            items[rowIndex, 3] = reportItemCreator.GetExamineeScore_Kyouka(forwardKariData);
                        }
                        excel.SetValueToExcelRange(items, "DATA", 290, 2);

                        //受験型４
                        forwardKariData.Rows[0]["examTypeName"] = "受験型4";
                        for (int rowIndex = 0; rowIndex < 6; rowIndex++)
                        {
                            forwardKariData.Rows[0]["categoryItemName"] = "categoryItem" + (rowIndex + 1).ToString();
                            items[rowIndex, 0] = reportItemCreator.getSubjectName(forwardKariData);
                            items[rowIndex, 1] = (reportItemCreator.getKajyu(forwardKariData));
                            items[rowIndex, 2] = (reportItemCreator.getMaxScore(forwardKariData));
                            items[rowIndex, 3] = reportItemCreator.GetExamineeScore_Kyouka(forwardKariData);
                        }
                        excel.SetValueToExcelRange(items, "DATA", 299, 2);


                        // The 2×4 block holds the score percentage in row 0 and the average in row
                        // 1 for four past exams. OldExamNum is 4 - kyoukaHanni, so the columns run
                        // 4, 3, 2, 1 from left to right, and exam types 1 to 4 go to rows 310,
                        // 312, 314 and 316.
                        items = new object[2, 4];
                        forwardKariData.Rows[0]["examTypeName"] = "受験型1";

                        for (int kyoukaHanni = 0; kyoukaHanni < 4; kyoukaHanni++)
                        {
                            forwardKariData.Rows[0]["OldExamNum"] = (4 - kyoukaHanni);

                            items[0, kyoukaHanni] = reportItemCreator.getExamTypeScorePercentage(forwardKariData);//得点
                            items[1, kyoukaHanni] = reportItemCreator.getExamTypeScorePercentage_ave(forwardKariData);//平均
                        }
                        excel.SetValueToExcelRange(items, "DATA", 310, 2);


                        forwardKariData.Rows[0]["examTypeName"] = "受験型2";
                        for (int kyoukaHanni = 0; kyoukaHanni < 4; kyoukaHanni++)
                        {
                            forwardKariData.Rows[0]["OldExamNum"] = (4 - kyoukaHanni);

                            items[0, kyoukaHanni] = reportItemCreator.getExamTypeScorePercentage(forwardKariData);//得点
                            items[1, kyoukaHanni] = reportItemCreator.getExamTypeScorePercentage_ave(forwardKariData);//平均
                        }
                        excel.SetValueToExcelRange(items, "DATA", 312, 2);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型3";
                        for (int kyoukaHanni = 0; kyoukaHanni < 4; kyoukaHanni++)
                        {
                            forwardKariData.Rows[0]["OldExamNum"] = (4 - kyoukaHanni);

                            items[0, kyoukaHanni] = reportItemCreator.getExamTypeScorePercentage(forwardKariData);//得点
                            items[1, kyoukaHanni] = reportItemCreator.getExamTypeScorePercentage_ave(forwardKariData);//平均
                        }
                        excel.SetValueToExcelRange(items, "DATA", 314, 2);

                        forwardKariData.Rows[0]["examTypeName"] = "受験型4";
                        for (int kyoukaHanni = 0; kyoukaHanni < 4; kyoukaHanni++)
                        {
                            forwardKariData.Rows[0]["OldExamNum"] = (4 - kyoukaHanni);

                            items[0, kyoukaHanni] = reportItemCreator.getExamTypeScorePercentage(forwardKariData);//得点
                            items[1, kyoukaHanni] = reportItemCreator.getExamTypeScorePercentage_ave(forwardKariData);//平均
                        }
                        excel.SetValueToExcelRange(items, "DATA", 316, 2);

                        // When reportItemCreator has no old exam ids, the rows given by 309, 9 are
                        // hidden only while this PDF is exported and shown again right after, so
                        // the next examinee starts from the same layout.
                        if (reportItemCreator.oldExamIDs == null)
                        {
                            excel.HiddenRow(309, 9, "DATA");
                        }


                        string pdfFileName = "";

                        // In one-page mode the file goes into a subfolder named by the
                        // yyMMddHHmmss timestamp taken at the start plus 個人成績表, as key_個人成績表.pdf.
                        // Otherwise it goes straight into outputFileDir; for example, key A001
                        // gives 0_A001_個人成績表sa.pdf.
                        if (isOutPutOnePage)
                        {
                            pdfFileName = Path.Combine(dataString + "個人成績表", (examIneeName) + "_個人成績表.pdf");
                        }
                        else
                        {
                            pdfFileName = "0_" + examIneeName + "_個人成績表sa.pdf";
                        }

                        string pdfFilePath = Path.Combine(outputFileDir, pdfFileName);
                        string pdfDir = Path.GetDirectoryName(pdfFilePath);
                        // The directory is created only when there is one to name. If
                        // outputFileDir is empty and the file name has no folder part,
                        // GetDirectoryName returns an empty string, which CreateDirectory would
                        // reject.
                        if (pdfDir.Length > 0 && (!Directory.Exists(pdfDir)))
                        {
                            Directory.CreateDirectory(pdfDir);
                        }
                        // Only the 試験表紙 sheet is exported, although every value above was written
                        // to DATA.
                        excel.ExportPDF(pdfFilePath, "試験表紙");

                        if (reportItemCreator.oldExamIDs == null)
                        {
                            excel.showRow(309, 9, "DATA");
                        }


                    }//foreach(long id in idList)

                    // In one-page mode the method stops after the first pass, and the finally
                    // block still closes Excel and deletes the template file.
                    if (isOutPutOnePage)
                    {
                        return;
                    }

                    // The second pass works on the child data units of DataUnitId, as returned by
                    // GetChildDataunitIdList_removeJikosaiten.
                    List<long> dataUnitIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(DataUnitId, dataUnitEntity);


                    //仮データ作成
                    forwardKariData = kariData.Copy();

                    // One working copy, made just before this loop, serves every data unit and
                    // every examinee of the second pass, so column edits persist between
                    // iterations. Each block therefore sets the columns it varies before its
                    // lookups, and ExamineeId is overwritten for each examinee.
                    foreach (long dataUnitId in dataUnitIdList)
                    {
                        // Data units whose read count in the SQLite master database is below 1 are
                        // skipped entirely and produce no PDFs.
                        int workCount = ScannedDataEntityUseDataUnit.GetReadCount(connectionString_Master, dataUnitId, Core.BaseDAO.DBType.SQLite);
                        if (workCount < 1)
                        {
                            continue;//読込可否１が付いていない
                        }

                        // The reportItemCreator field is replaced for each data unit, so every
                        // lookup and every oldExamIDs check that follows refers to this unit.
                        // After the loop the field is left holding the last creator built.
                        reportItemCreator = new ReportItemCreator(
                            connectionString_Master,
                            dataUnitId,
                            this.sheetInfoEntity,
                            dbType_Master,
                            directoryPathDictionary,
                            connectionString_SheetInfo,
                            dbType_SheetInfo,
                            customSheetInfoDirectoryPath,
                            DataUnitId,
                            dataUnitEntity,
                            null);
                        //テスト
                        items = new object[1, 1];
                        // The test-level values (name, allocation, average) are written once per
                        // data unit, before the examinee loop, and stay on the sheet for every
                        // examinee of that unit.
                        items[0, 0] = reportItemCreator.GetTestName(forwardKariData);
                        excel.SetValueToExcelRange(items, "DATA", 9, 1);//テスト名

                        items[0, 0] = (reportItemCreator.GetPointAllocation_Test(forwardKariData));
                        excel.SetValueToExcelRange(items, "DATA", 9, 2);

                        items[0, 0] = (reportItemCreator.GetAverage_Test(forwardKariData));
                        excel.SetValueToExcelRange(items, "DATA", 5, 13);


                        items = new object[1, 8];
                        for (int i = 0; i < 8; i++)
                        {
                            forwardKariData.Rows[0]["ChoiceOutPut"] = (i).ToString();
                            // The eight choice names go to the row at 8, 5, and each examinee's
                            // eight choice values are later written at 9, 5, directly beneath
                            // them.
                            items[0, (i)] = reportItemCreator.getChoiceOutPutName(forwardKariData);
                        }
                        excel.SetValueToExcelRange(items, "DATA", 8, 5);



                        //科目
                        items = new object[12, 4];

                        // Category items here are keyed 1_1 to 1_12. The third cell of each row is
                        // set to empty because that column, at position 5, is filled per examinee
                        // with the category score at 12, 5. The average lands at position 6.
                        for (int colIndex = 1; colIndex <= 12; colIndex++)
                        {
                            forwardKariData.Rows[0]["categoryItemName"] = "1_" + colIndex.ToString();
                            items[colIndex - 1, 0] = reportItemCreator.GetCategoryItemName(forwardKariData);//大問名
                            items[colIndex - 1, 1] = (reportItemCreator.GetPointAllocation_Category(forwardKariData));//配点
                            items[colIndex - 1, 2] = "";
                            items[colIndex - 1, 3] = (reportItemCreator.GetAverage_Category(forwardKariData));//平均
                        }
                        excel.SetValueToExcelRange(items, "DATA", 12, 3);



                        //得点率10段階ごとの人数割合

                        items = new object[1, 10];
                        // These are ten score-rate bands of width 10. With maxSign left at <=, the
                        // first band is 0 <= x <= 10, and the later bands run from 10 < x <= 20 up
                        // to 90 < x <= 100; for colIndex 3, min is 30 and max is 40.
                        int upperValue = 10;
                        int lowerValue = 0;

                        // minSign is set back to >= for each data unit, because the previous
                        // unit's loop left it at >.
                        forwardKariData.Rows[0]["minSign"] = ">=";
                        for (int colIndex = 0; colIndex < 10; colIndex++)
                        {
                            forwardKariData.Rows[0]["max"] = upperValue + (colIndex * 10);
                            forwardKariData.Rows[0]["min"] = lowerValue + (colIndex * 10);
                            items[0, (colIndex)] = reportItemCreator.GetScoreRateFrequencyPercentage_Test(forwardKariData);
                            forwardKariData.Rows[0]["minSign"] = ">";
                        }
                        excel.SetValueToExcelRange(items, "DATA", 34, 2);


                        items = new object[1, 4];
                        for (int kyoukaHanni = 0; kyoukaHanni < 4; kyoukaHanni++)
                        {
                            // The past-exam averages for OldExamNum 4 down to 1 are each divided
                            // by 100 and written to the row at 31, 2. Each examinee's own past
                            // scores, scaled the same way, go to the row at 30, 2 above it.
                            forwardKariData.Rows[0]["OldExamNum"] = (4 - kyoukaHanni);
                            //成績推移表
                            items[0, kyoukaHanni] = (reportItemCreator.oldKamokuAve(forwardKariData) / 100);

                        }
                        excel.SetValueToExcelRange(items, "DATA", 31, 2);



                        // The category numbers for questions 1 to 200 are written once per data
                        // unit as the column at 45, 2, to the left of the per-examinee answer
                        // columns that start at 45, 3.
                        items = new object[200, 1];
                        for (int colIndex = 1; colIndex <= 200; colIndex++)
                        {
                            forwardKariData.Rows[0]["QuestionNumber"] = (colIndex);
                            items[colIndex - 1, 0] = reportItemCreator.GetQuestionCategoryNumberForIndividualReport(forwardKariData);
                        }
                        excel.SetValueToExcelRange(items, "DATA", 45, 2);



                        // This replaces the first pass's id list with the attending examinees of
                        // the current data unit.
                        idList = reportItemCreator.GetExamineeTestIdList_Attending(dataUnitId);
                        foreach (long id in idList)
                        {
                            string examIneeName = "";

                            // The same outPutsetting.xml selection as in the first pass decides
                            // which examinees of this unit get a PDF.
                            DataRow[] drs = jikosaitenTable.Select("checkCol = 'true' AND NAMELISTID = '" + id.ToString() + "'");
                            if (drs.Length == 0)
                            {
                                continue;
                            }



                            // Only ExamineeId is changed for each examinee; the other columns keep
                            // whatever the previous examinee or block left in them.
                            forwardKariData.Rows[0]["ExamineeId"] = id;

                            items = new object[1, 2];
                            items[0, 0] = reportItemCreator.GetExamineeKeyValueString(forwardKariData);
                            examIneeName = reportItemCreator.GetExamineeKeyValueString(forwardKariData);
                            items[0, 1] = reportItemCreator.GetExamineeName(forwardKariData);
                            excel.SetValueToExcelRange(items, "DATA", 5, 1);




                            //得点データ作成
                            items = new object[1, 1];
                            // The examinee's test score goes to 9, 3, to the right of the test
                            // name and allocation written at 9, 1 and 9, 2.
                            items[0, 0] = (reportItemCreator.GetExamineeScore_Test(forwardKariData));
                            excel.SetValueToExcelRange(items, "DATA", 9, 3);//得点

                            //属性値作成
                            items = new object[1, 5];
                            forwardKariData.Rows[0]["ExamineePropertyName"] = "属性1";
                            items[0, 0] = reportItemCreator.GetExamineePropertyValue(forwardKariData);//属性値1
                            forwardKariData.Rows[0]["ExamineePropertyName"] = "属性2";
                            items[0, 1] = reportItemCreator.GetExamineePropertyValue(forwardKariData);//属性値2
                            forwardKariData.Rows[0]["ExamineePropertyName"] = "属性3";
                            items[0, 2] = reportItemCreator.GetExamineePropertyValue(forwardKariData);//属性値3
                            forwardKariData.Rows[0]["ExamineePropertyName"] = "属性4";
                            items[0, 3] = reportItemCreator.GetExamineePropertyValue(forwardKariData);//属性値4
                            forwardKariData.Rows[0]["ExamineePropertyName"] = "属性5";
                            items[0, 4] = reportItemCreator.GetExamineePropertyValue(forwardKariData);//属性値5
                            excel.SetValueToExcelRange(items, "DATA", 6, 3);


                            items = new object[2, 1];
                            // The self-scoring sheet kind and the self-scored score form a 2×1
                            // column at 8, 4, filling two vertically adjacent cells.
                            items[0, 0] = reportItemCreator.isReadJikosaitenSheet_test(forwardKariData);//読み込んだ自己採点シートの種類
                            items[1, 0] = reportItemCreator.GetJikoSaitenScore_test(forwardKariData);//自己採点得点
                            excel.SetValueToExcelRange(items, "DATA", 8, 4);


                            items = new object[1, 8];
                            //選択肢セル
                            for (int CellChoiseOutPut = 0; CellChoiseOutPut < 8; CellChoiseOutPut++)
                            {
                                forwardKariData.Rows[0]["ChoiceOutPut"] = (CellChoiseOutPut).ToString();
                                items[0, (CellChoiseOutPut)] = reportItemCreator.getChoiceOutPut(forwardKariData);
                            }
                            excel.SetValueToExcelRange(items, "DATA", 9, 5);


                            items = new object[12, 1];
                            for (int colIndex = 1; colIndex <= 12; colIndex++)
                            {
                                forwardKariData.Rows[0]["categoryItemName"] = "1_" + colIndex.ToString();
                                items[colIndex - 1, 0] = (reportItemCreator.GetExamineeScore_Category(forwardKariData));//得点
                            }
                            excel.SetValueToExcelRange(items, "DATA", 12, 5);


                            //大問ごとの得点（偏差値）
                            items = new object[12, 1];
                            for (int colIndex = 1; colIndex <= 12; colIndex++)
                            {
                                forwardKariData.Rows[0]["categoryItemName"] = "1_" + colIndex.ToString();
                                // The category deviations form a second 12-row column at 12, 9, on
                                // the same rows as the category scores at 12, 5.
                                items[colIndex - 1, 0] = (reportItemCreator.GetExamineeDeviation_Category(forwardKariData));
                            }
                            excel.SetValueToExcelRange(items, "DATA", 12, 9);


                            items = new object[1, 4];
                            for (int kyoukaHanni = 0; kyoukaHanni < 4; kyoukaHanni++)
                            {
                                forwardKariData.Rows[0]["OldExamNum"] = (4 - kyoukaHanni);
                                //成績推移表
                                items[0, kyoukaHanni] = (reportItemCreator.oldKamokuScore(forwardKariData) / 100);

                            }
                            excel.SetValueToExcelRange(items, "DATA", 30, 2);



                            //選択肢
                            items = new object[200, 5];
                            // For each question from 1 to 200, five values (correct answer,
                            // examinee answer, allocation, correct rate, points) fill one row of a
                            // 200×5 block at 45, 3. The fill colours for answer and correct rate
                            // follow as a 200×2 block at 45, 8, right beside it.
                            for (int colIndex = 1; colIndex <= 200; colIndex++)
                            {
                                forwardKariData.Rows[0]["QuestionNumber"] = (colIndex);
                                items[colIndex - 1, 0] = reportItemCreator.GetCorrectAnswerForIndividualReport2(forwardKariData);//正解'
                                items[colIndex - 1, 1] = reportItemCreator.GetExamineeAnswerForIndividualReport(forwardKariData);//解答
                                items[colIndex - 1, 2] = reportItemCreator.GetAnswerPointForIndividualReport2(forwardKariData);//配点
                                items[colIndex - 1, 3] = reportItemCreator.GetCorrectAnswerRateForIndividualReport(forwardKariData);//正答率
                                items[colIndex - 1, 4] = reportItemCreator.GetPointForIndividualReport(forwardKariData);//得点
                            }
                            excel.SetValueToExcelRange(items, "DATA", 45, 3);

                            items = new object[200, 2];
                            for (int colIndex = 1; colIndex <= 200; colIndex++)
                            {
                                forwardKariData.Rows[0]["QuestionNumber"] = (colIndex);
                                items[colIndex - 1, 0] = reportItemCreator.GetDrawBackColorForIndividualReport_Answer(forwardKariData);//塗りつぶし色：解答
                                items[colIndex - 1, 1] = reportItemCreator.GetDrawBackColorForIndividualReport_CorrectAnswerRate(forwardKariData);//塗りつぶし色正答率
                            }
                            excel.SetValueToExcelRange(items, "DATA", 45, 8);



                            string pdfFileName = "";

                            // Second-pass files are named by data unit id and key; for example,
                            // data unit 12 with key A001 gives 12_A001_個人成績表sa.pdf. First-pass
                            // files use the prefix 0_ instead.
                            pdfFileName = dataUnitId.ToString() + "_" + examIneeName + "_個人成績表sa.pdf";


                            string pdfFilePath = Path.Combine(outputFileDir, pdfFileName);
                            string pdfDir = Path.GetDirectoryName(pdfFilePath);
                            if (pdfDir.Length > 0 && (!Directory.Exists(pdfDir)))
                            {
                                Directory.CreateDirectory(pdfDir);
                            }

                            string sheetType = "";
                            string workSheetType = dataUnitEntity.getSheetNum(dataUnitId);//シートタイプ
                            // The data unit's sheet number picks which template sheet is exported,
                            // and several numbers share one sheet name. Two of the listed numbers
                            // throw InvalidOperationException, which ends the whole run through
                            // the finally block; PDFs already exported stay on disk.
                            switch (workSheetType)
                            {
                                case "SN-0088":
                                case "SN-0017":
                                    sheetType = "SN-0088";
                                    break;
                                case "SN-0430":
                                case "SN-0416":
                                case "SN-0087":
                                case "SN-0019":
                                case "SN-0018":
                                    sheetType = "SN-0430_センターシート以外(100問)";
                                    break;
                                case "SN-0431":
                                case "SN-0431L":
                                case "SN-0431R":
                                    sheetType = "SN-0431";
                                    break;
                                case "SN-0450":
                                case "SN-0432":
                                    sheetType = "SN-0450";
                                    break;
                                case "SN-0417":
                                case "SN-0381":
                                    throw new InvalidOperationException("自己採点シートです");
                                default:
                                    // Sheet numbers not listed are sorted by their mark-category
                                    // row count. Up to 100 uses the 100-question sheet, 101 to 200
                                    // the 200-question sheet, and 201 or more throws; for example,
                                    // 150 rows gives センターシート以外(200問).
                                    int questionCount = sheetInfoEntity.getMarkCategoryRowsCountinSheetType(workSheetType);
                                    if (questionCount < 101)
                                    {
                                        sheetType = "SN-0430_センターシート以外(100問)";
                                    }
                                    else if (questionCount < 201)
                                    {
                                        sheetType = "センターシート以外(200問)";
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("201問以上のマークシートです");
                                    }

                                    break;
                            }

                            // Without old exam ids, the trend label at 29, 1 is blanked and the
                            // rows given by 29, 3 are hidden for this export. Both are restored
                            // after ExportPDF, with the label set to the fixed text 成績推移表.
                            if (reportItemCreator.oldExamIDs == null)
                            {
                                items = new object[1, 1];
                                items[0, 0] = "";
                                excel.SetValueToExcelRange(items, "DATA", 29, 1);

                                excel.HiddenRow(29, 3, "DATA");
                            }

                            //大問名を取得
                            forwardKariData.Rows[0]["categoryItemName"] = "1_1";
                            // The category names 1_1 and 1_3 decide which rows to hide. An empty
                            // 1_1 gives 10, otherwise an empty 1_3 gives 11, otherwise 0; for
                            // instance, a unit with names for 1_1 and 1_2 but none for 1_3 gives
                            // 11.
                            string testPointAllocationA = reportItemCreator.GetCategoryItemName(forwardKariData);
                            forwardKariData.Rows[0]["categoryItemName"] = "1_3";
                            string testPointAllocationC = reportItemCreator.GetCategoryItemName(forwardKariData);

                            int testPointAllocation = 0;
                            if (testPointAllocationA == "")
                                testPointAllocation = 10;
                            else if (testPointAllocationC == "")
                                testPointAllocation = 11;

                            // Case 10 hides rows on the exported sheet itself, named by sheetType,
                            // while the other cases hide rows on DATA. Whatever is hidden here is
                            // shown again with the same arguments after the export.
                            if (testPointAllocation == 10)
                            {
                                excel.HiddenRow(11, 16, sheetType);
                            }
                            else if (testPointAllocation == 11)
                            {
                                excel.HiddenRow(11, 13, "DATA");
                            }
                            else
                            {
                                excel.HiddenRow(25, 3, "DATA");
                            }

                            // The PDF is exported from the sheet chosen by the sheet-number
                            // switch, with the hidden rows above in effect.
                            excel.ExportPDF(pdfFilePath, sheetType);



                            // The hiding is undone after the export because the next examinee of
                            // this unit, and the next unit, reuse the same open workbook.
                            if (reportItemCreator.oldExamIDs == null)
                            {
                                items = new object[1, 1];
                                items[0, 0] = "成績推移表";
                                excel.SetValueToExcelRange(items, "DATA", 29, 1);

                                excel.showRow(29, 3, "DATA");
                            }

                            if (testPointAllocation == 10)
                            {
                                excel.showRow(11, 16, sheetType);
                            }
                            else if (testPointAllocation == 11)
                            {
                                excel.showRow(11, 13, "DATA");
                            }
                            else
                            {
                                excel.showRow(25, 3, "DATA");
                            }




                        }//foreach(long id in idList)
                    }//foreach( long dataUnitId in dataUnitIdList )


                    // When one-page output is requested, the method ends here without calling
                    // pdfadd.
                    if (isOutPutOnePage)
                    {
                        return;
                    }

                    // pdfadd receives the output folder once the PDFs of both passes have been
                    // written.
                    pdfadd(outputFileDir);


                }
                finally
                {
                    // Closing the book and quitting Excel run on normal completion, on the early
                    // returns and on any exception, ending the Excel session started above.
                    excel.CloseExcelBook();
                    excel.QuitExcelApplication();

                    // The file at tmpFileName is deleted after use, so callers must pass a file
                    // this method is free to remove.
                    if (File.Exists(tmpFileName))
                    {
                        File.Delete(tmpFileName);
                    }
                }
            }
        }//ExcelReportCreatorExc出力
        

    }//OutputReportCreator
}//ReportCreatorBL
