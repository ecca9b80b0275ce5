/*
 * Creates one personal score report PDF for each examinee who is both checked in the grid and
 * listed as attending. Each PDF has an exam-level first page. Unless only the cover is requested,
 * it then gets one page for every child data unit that the examinee attended and that has scanned
 * reads and registered question settings. Cell lists that do not depend on the examinee are built
 * once per run, or once per data unit and cached by data-unit id, so every examinee reuses them.
 * An XML options file read into a DataSet controls page separation, blank-page insertion and a
 * final merge. Chart images go into a temporary graph folder that is removed at the end, and the
 * method returns true only if the whole run finishes without an exception.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using Core;
using Definition;
using PdfDealer;
using Microsoft.VisualBasic.FileIO;
using System.Drawing;
using System.Resources;

namespace ReportCreatorBL
{
    public partial class OutputReportCreator : IDisposable
    {
        /// <summary>
        /// outputFileDir is the base folder, and a subfolder named after the report mode is created
        /// inside it. choiceXmlPass is the path of the XML options file. isOutPutOnePage limits
        /// each PDF to its first page. loadingRingLocation positions the progress window.
        /// </summary>
        private bool createPersonalReport_Exam_iText(string outputFileDir, string choiceXmlPass, bool isOutPutOnePage, System.Drawing.Point loadingRingLocation)
        {
            // Keeps the caller's base folder before outputFileDir is reassigned below, because
            // mergeReport at the end writes relative to this base folder rather than the mode
            // subfolder.
            var returnValue = outputFileDir;

            //個人成績表
            string pdfName_Personal = "";
            // The chosen name serves as both the subfolder name and a segment of every PDF file
            // name, so full reports and cover-only reports never share a folder.
            if (isOutPutOnePage == false)
            {
                //個人成績表の時
                pdfName_Personal = "個人成績表";
            }
            else
            {
                //個人成績表表紙のみの時
                pdfName_Personal = "個人成績表表紙のみ";
            }

            outputFileDir = System.IO.Path.Combine(outputFileDir, pdfName_Personal);

            if (!System.IO.Directory.Exists(outputFileDir))
            {
                Directory.CreateDirectory(outputFileDir);
            }

            // The path is computed even when charts are off, because the finally block deletes any
            // folder at this path regardless of whether this run created it.
            string graphDir = System.IO.Path.Combine(outputFileDir, "graph");
            
            // The sanitized name is used only in file names; the header cells read the test name
            // through their own calls.
            string testName = Core.Normalization.ToSafetyNameWithoutBackQuart(reportItemCreator.GetTestName(DataUnitId));

            PdfCreator pdf = null;
            bool returnbool = false;

            // The window is disposed by the using block, and the finally block inside also closes
            // it, so it disappears on success, on exception and on the early return.
            using (ProgressWindow progress = new ProgressWindow())
            {
                try
                {
                    List<long> ExamineeIdList = reportItemCreator.GetExamineeTestIdList_Attending();
                    // idList is the intersection of grid rows whose checkCol text is "True" and
                    // the attending ids, in grid row order; for example, checked ids 3, 5 and 7
                    // with attending ids 5, 7 and 9 give 5 and 7.
                    List<long> idList = ExamineeDt.AsEnumerable().Where(r => r["checkCol"].ToString() == "True" && ExamineeIdList.Contains(r.Field<long>("NAMELISTID"))).Select(r => r.Field<long>("NAMELISTID")).ToList();
                    if (idList.Count == 0)
                    {
                        // Returning from inside try still runs the finally block, so the window
                        // closes and no PDF is written, but the mode subfolder created above
                        // remains.
                        return returnbool;
                    }

                    // Centers the window horizontally on the ring's X and places its top half a
                    // window height below the ring's Y.
                    progress.Left = loadingRingLocation.X - progress.Width * 0.5;
                    progress.Top = loadingRingLocation.Y + progress.Height * 0.5;
                    progress.Title = "個人成績表出力";
                    // Value is incremented once per examinee at the end of the loop, so it reaches
                    // Maximum exactly when the last PDF is finished.
                    progress.Maximum = idList.Count;
                    progress.Value = 0;
                    progress.Show();
                    // Pumps pending UI messages so the window paints before the long loop starts;
                    // the same call after each examinee keeps it updating.
                    DoEvents();

                    // A single creator is shared by all examinees; each iteration opens its own
                    // document on it and disposes it before the next one is opened.
                    pdf = new PdfDealer.PdfCreator();

                    bool isOutPutChartImage = reportItemCreator.getIsOutputChartImage();
                    string testName2 = reportItemCreator.GetTestName(DataUnitId);
                    // Builds a one-row parameter table whose cells are fixed lookup keys for the
                    // report-item methods. Later copies change a single column (the attribute name
                    // or ExamineeId) and keep every other key.
                    DataTable selectedOptionPanelTalbe = new DataTable();
                    selectedOptionPanelTalbe.Columns.Add("テスト");
                    selectedOptionPanelTalbe.Columns.Add("テスト属性名称");
                    selectedOptionPanelTalbe.Columns.Add("ExamineePropertyName");
                    selectedOptionPanelTalbe.Columns.Add("categoryName");
                    selectedOptionPanelTalbe.Columns.Add("categoryItemName");
                    selectedOptionPanelTalbe.Columns.Add("ExamineeId");
                    selectedOptionPanelTalbe.Columns.Add("ChoiceOutPut");
                    selectedOptionPanelTalbe.Columns.Add("examTypeName");
                    selectedOptionPanelTalbe.Columns.Add("OldExamNum");
                    selectedOptionPanelTalbe.Columns.Add("max");
                    selectedOptionPanelTalbe.Columns.Add("maxSign");
                    selectedOptionPanelTalbe.Columns.Add("min");
                    selectedOptionPanelTalbe.Columns.Add("minSign");
                    selectedOptionPanelTalbe.Columns.Add("QuestionNumber");

                    DataRow row = selectedOptionPanelTalbe.NewRow();
                    row["テスト"] = "テスト1";
                    row["テスト属性名称"] = "startDate";
                    row["ExamineePropertyName"] = "属性1";
                    row["categoryName"] = "分類1";
                    row["categoryItemName"] = "categoryItem1";
                    row["ExamineeId"] = "GetExamineeId";
                    row["ChoiceOutPut"] = "0";
                    row["examTypeName"] = "受験型1";
                    row["OldExamNum"] = "1";
                    row["max"] = "10";
                    row["maxSign"] = "<=";
                    row["min"] = "0";
                    row["minSign"] = ">";
                    row["QuestionNumber"] = "questionNumberItem2";
                    selectedOptionPanelTalbe.Rows.Add(row);

                    // Exam-level charts are rendered once for all examinees in idList, before any
                    // PDF is opened, so setPdfValue_Exam can read them from graphDir.
                    if (isOutPutChartImage)
                    {

                        if (!System.IO.Directory.Exists(graphDir))
                        {
                            Directory.CreateDirectory(graphDir);
                        }

                        //チャート画像を作成
                        createExcelChartImage_Exam(graphDir, idList, selectedOptionPanelTalbe);
                    }

                    // These cells, the selection cells and branch4ItextCellList are the same for
                    // every examinee and are passed unchanged to each first page.
                    List<ItextCell> branch1ItextCellList = createITextCellList_BreakDown_Exam(pdf, selectedOptionPanelTalbe);
                    // Two selection lists exist: this one, fetched with a single-item array, feeds
                    // the exam page, and the one fetched with null below feeds the per-unit pages
                    // and the statistic columns.
                    List<string> choiceOutputRow = reportItemCreator.getChoiceOutputRowCorrection_isTrue(new string[] { "受験者数" });
                    List<ItextCell> choiceReportItextCellList = createITextCellList_Selection_Exam(pdf, selectedOptionPanelTalbe, choiceOutputRow);

                    List<ItextCell> branch4ItextCellList = new List<ItextCell>();

                    string tantousyokanNameTemp = reportItemCreator.GetSchoolName(selectedOptionPanelTalbe);

                    // The school-name cell's font size is computed by getAdjustmentFontSize from
                    // the text itself, while the start-date cell below uses a fixed size of 8.
                    var tantousyokanNameCellSizeTemp = pdf.getAdjustmentFontSize(tantousyokanNameTemp, 64, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");
                    pdf.addItextCellList(
                                        ref branch4ItextCellList
                                        , tantousyokanNameTemp
                                        , 3.5f //横幅（ｃｍ）
                                        , 2
                                        , 6 //文字数
                                        , tantousyokanNameCellSizeTemp
                                        , ItextFont.FontFamily.msgothic
                                        , 0
                                        , "0, 0, 0"
                                        , 5 //余白（文字左右）
                                        , cellColor_white
                                        , 0
                                        , 1
                                        , 1
                                        , 0f
                                        , 0f
                                        , 0f
                                        , 0f
                                        , 0
                                        );

                    // DateTime.Parse throws if the stored start date is not parseable; the outer
                    // catch then logs the error and the whole run returns false. The output has no
                    // zero padding on month or day.
                    pdf.addItextCellList(
                                        ref branch4ItextCellList
                                        , DateTime.Parse(reportItemCreator.GetTestPropertyValue(DataUnitId, "startDate")).ToString("yyyy年M月d日")
                                        , 3.5f //横幅（ｃｍ）
                                        , 2
                                        , 6 //文字数
                                        , 8
                                        , ItextFont.FontFamily.msgothic
                                        , 0
                                        , "0, 0, 0"
                                        , 5 //余白（文字左右）
                                        , cellColor_white
                                        , 0
                                        , 1
                                        , 1
                                        , 0f
                                        , 0f
                                        , 0f
                                        , 0f
                                        , 0
                                        );

                    DataTable propertyDt = selectedOptionPanelTalbe.Copy();
                    List<string> propertyNameList = new List<string>() { };

                    // Resolves the names of 属性1 through 属性5 in that order, so propertyNameList
                    // always holds five entries, indexed from 0 for 属性1.
                    for (int i = 1; i <= 5; i++)
                    {
                        propertyDt.Rows[0]["ExamineePropertyName"] = "属性" + i.ToString();
                        propertyNameList.Add(reportItemCreator.GetNamelistPropertyName(propertyDt));
                    }

                    // Each id returned here can become one extra page per examinee, in the order
                    // the list gives.
                    List<long> otherDataunitIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(DataUnitId, dataUnitEntity);

                    ExamName = reportItemCreator.GetExamName(selectedOptionPanelTalbe);

                    // These caches are keyed by data-unit id and filled the first time any
                    // examinee attends that unit. Their contents are built from the examinee-free
                    // parameter table, which is why later examinees can reuse them.
                    Dictionary<long, string> isExist_ImageFilePath = new Dictionary<long, string>() { };
                    Dictionary<long, List<long>> parentIdBuf_Attend = new Dictionary<long, List<long>>() { };
                    Dictionary<long, List<ItextCell>> parentIdBuf_Breakdown = new Dictionary<long, List<ItextCell>>() { };
                    Dictionary<long, List<decimal>> parentIdBuf_TotalAverage = new Dictionary<long, List<decimal>>() { };
                    Dictionary<long, List<ItextCell>> parentIdBuf_Category = new Dictionary<long, List<ItextCell>>() { };
                    Dictionary<long, List<List<ItextCell>>> parentIdBuf_ErrataList = new Dictionary<long, List<List<ItextCell>>>() { };
                    List<string> choiceInfoName = reportItemCreator.getChoiceOutputRowCorrection_isTrue(null);
                    List<ItextCell> choiceInforItextCell = createITextCellList_Selection(pdf, selectedOptionPanelTalbe, choiceInfoName);
                    // Besides DataunitID and 満点, only those of the five listed statistics that
                    // appear in choiceInfoName become columns, in choiceInfoName order; the table
                    // goes to both page writers.
                    DataTable NokishuimageDt = new DataTable();
                    NokishuimageDt.Columns.Add("DataunitID", Type.GetType("System.Int64"));
                    NokishuimageDt.Columns.Add("満点", Type.GetType("System.String"));
                    foreach (string choiceInfoName_Temp in choiceInfoName)
                    {
                        switch (choiceInfoName_Temp)
                        {
                            case "平均点":
                            case "得点率全体平均":
                            case "受験者数":
                            case "最高点":
                            case "最低点":
                                NokishuimageDt.Columns.Add(choiceInfoName_Temp, Type.GetType("System.String"));
                                break;
                        }
                    }

                    List<ItextCell> correctionItextCellList = new List<ItextCell>();
                    // The legend rows depend on the configured application display name: a match
                    // gives four rows that include the ○×△ answer marks, and any other name gives
                    // three rows.
                    if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点")
                    {
                        //文言を変更する
                        pdf.addItextCellList(ref correctionItextCellList, "正解…　＊：解答者全員正解　　＃：全員正解　　Ｎ：空欄正解　　　　‐:記述欄", 3f, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor_white, 0, 1, 1, 0f, 0f, 0f, 0f, 0);
                        pdf.addItextCellList(ref correctionItextCellList, "配点…　（　）：順不同全一致　　｛　｝：部分一致　　〈　〉：連続一致　　[　]：連続一致OR", 3f, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor_white, 0, 1, 1, 0f, 0f, 0f, 0f, 0);
                        pdf.addItextCellList(ref correctionItextCellList, "解答…　Ｍ：複数マーク　　Ｎ：ノーマーク　　‐：大問未選択　　　　○：正解　　×：不正解　　△：部分正解　　　　誤答は色が付きます。", 3f, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor_white, 0, 1, 1, 0f, 0f, 0f, 0f, 0);
                        pdf.addItextCellList(ref correctionItextCellList, "正答率… 誤答でかつ正答率が50.0%以上の場合、色が付きます。", 3f, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor_white, 0, 1, 1, 0f, 0f, 0f, 0f, 0);

                    }
                    else
                    {
                        pdf.addItextCellList(ref correctionItextCellList, "正解…　＊：解答者全員正解　　＃：全員正解　　Ｎ：空欄正解　　　　  　　配点…　（　）：順不同全一致　　｛　｝：部分一致　　〈　〉：連続一致　　[　]：連続一致OR", 3f, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor_white, 0, 1, 1, 0f, 0f, 0f, 0f, 0);
                        pdf.addItextCellList(ref correctionItextCellList, "解答…　Ｍ：複数マーク　　Ｎ：ノーマーク  ‐：大問未選択　　　　誤答は色が付きます。", 3f, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor_white, 0, 1, 1, 0f, 0f, 0f, 0f, 0);
                        pdf.addItextCellList(ref correctionItextCellList, "正答率… 誤答でかつ正答率が50.0%以上の場合、色が付きます。", 3f, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5f, cellColor_white, 0, 1, 1, 0f, 0f, 0f, 0f, 0);

                    }

                    Dictionary<long, List<long>> parentIdBuf_Namelist = new Dictionary<long, List<long>>();

                    DataSet nullPageDataset = new DataSet();
                    // ReadXml throws if the file is missing or malformed, which ends the run
                    // through the catch block and returns false.
                    nullPageDataset.ReadXml(choiceXmlPass);

                    foreach (long studentId in idList)
                    {
                        // The id is narrowed to int for the calls below and widened back to long
                        // for the attendance check.
                        int examineeID = (int)studentId;
                        // The inner loop points the parent unit at child units, so it must be
                        // reset here. Otherwise the name and key lookups below would run against
                        // the last child unit of the previous examinee.
                        reportItemCreator.setParentDataunitId = DataUnitId;

                        DataTable nameListDt = selectedOptionPanelTalbe.Copy();
                        nameListDt.Rows[0]["ExamineeId"] = examineeID;

                        var examineeUniqueInfo = reportItemCreator.GetExamineeKeyValueString(nameListDt);

                        // The name pattern is testName_mode_key_examineeName.pdf, with the
                        // examinee name sanitized the same way as the test name.
                        var pdfFileName = testName + "_" + pdfName_Personal + "_" + examineeUniqueInfo + "_" + Normalization.ToSafetyNameWithoutBackQuart(reportItemCreator.GetExamineeName(nameListDt)) + ".pdf";
                        //生徒情報を書き出し
                        var pdfDir = System.IO.Path.Combine(outputFileDir, pdfFileName);

                        // Never overwrites an existing file: the first clash adds " (2)" before
                        // .pdf, the next " (3)", and so on until a free name is found.
                        var count = 2;
                        while (System.IO.File.Exists(pdfDir))
                        {
                            pdfDir = System.IO.Path.Combine(outputFileDir, testName + "_" + pdfName_Personal + "_" + examineeUniqueInfo + "_" + Normalization.ToSafetyNameWithoutBackQuart(reportItemCreator.GetExamineeName(nameListDt)) + " (" + count + ")" + ".pdf");
                            count++;
                        }

                        pdf.OpenDocument(pdfDir, "A4縦", 0, 0, 0, 0);
                        pdf.NewCreate();
                        pdf.NewPage();

                        setPdfValue_Exam(selectedOptionPanelTalbe, examineeID, examineeUniqueInfo, ExamName, pdf, choiceOutputRow, branch1ItextCellList, choiceReportItextCellList, branch4ItextCellList, propertyNameList, graphDir, isOutPutChartImage, NokishuimageDt);

                        bool isSeparateSheetOutput = true;
                        bool isSeparateScoreOutput = true;
                        //修正誤答区分
                        if (nullPageDataset.Tables.Contains("choiceReportSimpleOutput"))
                        {
                            if (nullPageDataset.Tables["choiceReportSimpleOutput"].Rows.Count > 0)
                            {
                                if (nullPageDataset.Tables["choiceReportSimpleOutput"].Rows[0]["checkCol"].ToString() == STATE_SEPARATE_PAGES)
                                {
                                    isSeparateSheetOutput = false;
                                    isSeparateScoreOutput = false;
                                }
                                else
                                {
                                    isSeparateSheetOutput = bool.Parse(nullPageDataset.Tables["choiceReportSimpleOutput"].Rows[0]["checkCol"].ToString());
                                }
                            }
                        }

                        // In cover-only mode the unit loop is skipped, so each PDF holds just the
                        // exam page.
                        if (!isOutPutOnePage)
                        {
                            // Requires a choicePrintOutput table with at least two rows: row 1
                            // controls the blank page inserted after the exam page, and row 0
                            // controls the merge at the end.
                            bool notInsertNullPage = System.Convert.ToBoolean(nullPageDataset.Tables["choicePrintOutput"].Rows[1]["checkCol"].ToString());

                            if (!isSeparateSheetOutput && !isSeparateScoreOutput && notInsertNullPage)//チェックボックスの状態で確認
                            {
                                // The blank page is read from a Components folder under the
                                // process's current working directory, not under the output
                                // folder.
                                string nullPagePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Components"), "nullPage.pdf");

                                pdf.ImportFile(nullPagePath);
                            }

                            // One copy is shared by all units and examinees; it is only read,
                            // which keeps the cached cell lists consistent.
                            DataTable dispDt = selectedOptionPanelTalbe.Copy();
                            foreach (long dataunitId in otherDataunitIdList)
                            {
                                //読み込みがないものは除外
                                if (Definition.ScannedDataEntityUseDataUnit.GetReadCount(connectionString_Master, dataunitId, Core.BaseDAO.DBType.SQLite) < 1 || !Definition.QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, dataunitId, Core.BaseDAO.DBType.SQLite))
                                {
                                    continue;
                                }

                                // The per-unit builders and page writer below read this parent
                                // unit, so it must be set before any of them run.
                                reportItemCreator.setParentDataunitId = dataunitId;

                                List<long> parentIdBuf_Attend_Temp = null;
                                // Each unit's attendance list is fetched once and reused for every
                                // later examinee.
                                if (!(parentIdBuf_Attend.Keys.Contains(dataunitId)))
                                {
                                    parentIdBuf_Attend.Add(dataunitId, reportItemCreator.GetExamineeIdList_Attending());
                                }
                                else
                                {
                                }
                                parentIdBuf_Attend_Temp = parentIdBuf_Attend[dataunitId];

                                // Examinees absent from this unit get no page for it; the unit is
                                // simply left out of their PDF.
                                if (parentIdBuf_Attend_Temp.Contains((long)examineeID))
                                {
                                    //出席者ならば
                                    string sheetNum = dataUnitEntity.getSheetNum(dataunitId);
                                    string testName2_Child = reportItemCreator.GetTestName(dataunitId);

                                    if (!(parentIdBuf_Breakdown.Keys.Contains(dataunitId)))
                                    {
                                        List<ItextCell> breakdownItextCellList = createITextCellList_BreakDown(pdf, dispDt, testName2_Child);

                                        parentIdBuf_Breakdown.Add(dataunitId, breakdownItextCellList);

                                    }
                                    if (!(parentIdBuf_Category.Keys.Contains(dataunitId)))
                                    {
                                        // The total averages and the category cells are added
                                        // together, so whenever a unit is in parentIdBuf_Category
                                        // it is also in parentIdBuf_TotalAverage.
                                        List<decimal> totalAverageList = null;
                                        List<ItextCell> categoryItextCellList = createITextCellList_Category(pdf, dispDt, out totalAverageList);

                                        parentIdBuf_TotalAverage.Add(dataunitId, totalAverageList);
                                        parentIdBuf_Category.Add(dataunitId, categoryItextCellList);

                                    }
                                    if (!(parentIdBuf_ErrataList.Keys.Contains(dataunitId)))
                                    {
                                        // The separation flags passed here come from the same
                                        // options DataSet for every examinee, so the cached errata
                                        // layout matches each later examinee's flags.
                                        List<List<ItextCell>> errataItextCellListList = createITextCellList_Errata(pdf, dispDt, sheetNum, isSeparateSheetOutput, isSeparateScoreOutput);

                                        parentIdBuf_ErrataList.Add(dataunitId, errataItextCellListList);

                                    }

                                    string imageFileDir = "";
                                    bool isExistOldKamokuData = true;
                                    if (isOutPutChartImage)
                                    {
                                        // Each unit's charts are rendered once, for every examinee
                                        // in idList, into graph/<dataunitId>, and later examinees
                                        // reuse that folder.
                                        if (isExist_ImageFilePath.Keys.Contains(dataunitId))
                                        {
                                            imageFileDir = isExist_ImageFilePath[dataunitId];
                                            isExistOldKamokuData = reportItemCreator.isExistOldKamkuData();
                                        }
                                        else
                                        {
                                            imageFileDir = System.IO.Path.Combine(graphDir, dataunitId.ToString());
                                            if (!System.IO.Directory.Exists(imageFileDir))
                                            {
                                                Directory.CreateDirectory(imageFileDir);
                                            }
                                            //チャート画像を作成

                                            bool pageflg = false;
                                            if (parentIdBuf_TotalAverage.Keys.Contains(dataunitId))
                                            {
                                                // Unit charts use the page flag only when the unit
                                                // has at least one total-average entry.
                                                if (parentIdBuf_TotalAverage[dataunitId].Any())
                                                {// 教科点グラフの有無
                                                    pageflg = true;
                                                }
                                            }

                                            // Taken here when the chart is first built; examinees
                                            // that reuse the cached folder read it again above.
                                            isExistOldKamokuData = reportItemCreator.isExistOldKamkuData();

                                            createExcelChartImage_Test(imageFileDir, idList, selectedOptionPanelTalbe, pageflg, isExistOldKamokuData);

                                            isExist_ImageFilePath.Add(dataunitId, imageFileDir);
                                        }
                                    }

                                    // Each attended unit starts on a new page, after the exam page
                                    // and any blank page, in the order of otherDataunitIdList.
                                    pdf.NewPage();
                                    setPdfValue_Test(selectedOptionPanelTalbe, examineeID, sheetNum, pdf, choiceInfoName, parentIdBuf_Breakdown[dataunitId], choiceInforItextCell, branch4ItextCellList, parentIdBuf_Category[dataunitId], parentIdBuf_TotalAverage[dataunitId], parentIdBuf_ErrataList[dataunitId], correctionItextCellList, propertyNameList, imageFileDir, isOutPutChartImage, isExistOldKamokuData, NokishuimageDt, dataunitId, isSeparateSheetOutput, isSeparateScoreOutput);
                                }
                            }
                        }

                        // Ends this examinee's document before the next OpenDocument. If an
                        // exception leaves the loop early, the finally block disposes the creator
                        // instead.
                        pdf.Dispose();
                        progress.Value++;
                        DoEvents();
                    }

                    // Merging runs only after every examinee's PDF has been written, and it works
                    // from the base folder and the mode name.
                    if (nullPageDataset.Tables["choicePrintOutput"].Rows[0]["checkCol"].ToString() == "True")
                    {
                        string nullPagePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Components"), "nullPage.pdf");

                        mergeReport(nullPageDataset, testName, returnValue, pdfName_Personal, nullPagePath);
                    }

                    // Set only after all examinees and the optional merge have completed, so any
                    // exception leaves the result false.
                    returnbool = true;
                }
                catch (Exception ex)
                {
                    //失敗
                    var logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    // When the configured root folder is unset or missing, logs go to a Log folder
                    // on the user's desktop.
                    if (logDir == null || !System.IO.Directory.Exists(logDir))
                    {
                        logDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }

                    logDir = System.IO.Path.Combine(logDir, "Log");

                    Core.OutputException.OutputExceptionFile(ex, logDir, true);
                }
                finally
                {
                    // Runs on success, after an exception and after the early return for an empty
                    // idList alike.
                    if (progress != null)
                    {
                        progress.Closable = true;
                        progress.Close();
                    }
                    if (pdf != null)
                    {
                        pdf.Dispose();
                    }
                    // The recursive delete removes the exam charts and every per-unit chart
                    // folder, so no images remain next to the PDFs.
                    if (System.IO.Directory.Exists(graphDir))
                    {
                        System.IO.Directory.Delete(graphDir, true);
                    }
                }
            }

            // False when no examinee qualified or when any step threw; true only after a complete
            // run.
            return returnbool;
        }

    }
}
