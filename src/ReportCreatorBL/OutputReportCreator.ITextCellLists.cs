/*
 * Builds the flat lists of ItextCell objects that PdfCreator turns into table grids for extracted
 * reports: choice-question score-rate rows, per-exam-type result tables, a twelve-row category
 * summary, and correct/incorrect answer sheets split into blocks. Each builder creates an empty
 * list, appends cells in sequence through pdfCreator.addItextCellList, and returns it. Methods
 * that return lists of lists give one inner list per exam type or per block. Values come from
 * reportItemCreator, which reads a copy of the caller's DataTable; the first row of the copy is
 * rewritten with a key (exam type, category or question number) before each lookup, so the
 * caller's table is left unchanged. createITextCellList_Errata picks a layout from the sheet name
 * and hands off to the two block builders and three header builders below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Definition;
using PdfDealer;

namespace ReportCreatorBL
{
    public partial class OutputReportCreator : IDisposable
    {
        /// <summary>
        /// 択一用用抽出帳票の作成。得点率、全体平均用。
        /// </summary>
        /// <param name="pdfCreator"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<ItextCell> createITextCellList_Selection(PdfCreator pdfCreator, DataTable dt, List<String> ChoiceOutputRows)
        {
            List<ItextCell> itextCellList = new List<ItextCell>();

            // Each requested row name becomes one green label cell, in list order. An empty list
            // adds no labels, and only the trailing array call below runs, with an empty array.
            foreach (string outputRow in ChoiceOutputRows)
            {
                switch (outputRow)
                {
                    // The two score-rate keys are swapped for two-line labels. They differ from
                    // the default branch in three numeric arguments (4 and 8 instead of 5 and 9,
                    // then 8 instead of 5). Any other name is printed exactly as given.
                    case "得点率自分":
                        pdfCreator.addItextCellList(ref itextCellList, "得点率\n自分",
                            7, 1, 4, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 8, cellColor_green, 15, 1, 1);
                        break;
                    case "得点率全体平均":
                        pdfCreator.addItextCellList(ref itextCellList, "得点率\n全体平均",
                            7, 1, 4, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 8, cellColor_green, 15, 1, 1);
                        break;
                    default:
                        pdfCreator.addItextCellList(ref itextCellList, outputRow,
                            7, 1, 5, 9, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15, 1, 1);
                        break;
                }
            }

            // The same names are passed a second time as one array, with a white background and
            // trailing arguments 0, 0 instead of 1, 1, so the green labels are followed by white
            // cells built from the names.
            pdfCreator.addItextCellList(ref itextCellList, ChoiceOutputRows.ToArray(),
                7, 1, 5, 9, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 15, 0, 0);

            return itextCellList;
        }

        /// <summary>
        /// 択一用用抽出帳票の作成。得点率、全体平均用。
        /// </summary>
        /// <param name="pdfCreator"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<ItextCell> createITextCellList_Selection_Exam(PdfCreator pdfCreator, DataTable dt, List<String> ChoiceOutputRows)
        {
            List<ItextCell> itextCellList = new List<ItextCell>();

            foreach (string outputRow in ChoiceOutputRows)
            {
                switch (outputRow)
                {
                    // Same label substitution as createITextCellList_Selection, but the first
                    // numeric argument is 8 instead of 7, and the default branch uses 6 where the
                    // other method uses 5.
                    case "得点率自分":
                        pdfCreator.addItextCellList(ref itextCellList, "得点率\n自分",
                            8, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 8, cellColor_green, 15, 1, 1);
                        break;
                    case "得点率全体平均":
                        pdfCreator.addItextCellList(ref itextCellList, "得点率\n全体平均",
                            8, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 8, cellColor_green, 15, 1, 1);
                        break;
                    default:
                        pdfCreator.addItextCellList(ref itextCellList, outputRow,
                            8, 1, 5, 9, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_green, 15, 1, 1);
                        break;
                }
            }

            // After the labels, each of the 12 exam-type slots gets one blank white cell per
            // requested row at the lower height 3.7. With three rows that is 12 × 3 = 36 blank
            // calls after the three labels.
            for (int jukenTypeCnt = 1; jukenTypeCnt <= 12; jukenTypeCnt++) //最大12受験型
            {
                foreach (string outputRow in ChoiceOutputRows)
                {
                    pdfCreator.addItextCellList(ref itextCellList, "",
                        3.7f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_white, 15, 1, 1);
                }
            }
            return itextCellList;
        }

        /// <summary>
        /// 自由記述用抽出帳票の作成。得点、平均点用。
        /// </summary>
        /// <param name="pdfCreator"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<List<ItextCell>> createITextCellList_JukenType_Exam(PdfCreator pdfCreator, DataTable dt)
        {
            // One inner list per exam type that has a name, so the result holds zero to four
            // lists.
            List<List<ItextCell>> itextCellListList = new List<List<ItextCell>>();

            // Eight header labels built once and copied to the front of every inner list below.
            List<ItextCell> itextCellList_Result = new List<ItextCell>();
            pdfCreator.addItextCellList(ref itextCellList_Result,
                new String[] { "受験型名・教科名", "加重", "満点", "得点", "平均点", "得点率", "偏差値", "順位" },
                3.6f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15);

            // Work on a copy so writing the lookup key does not alter the caller's table. Rows[0]
            // requires at least one row, and the examTypeName column must exist.
            DataTable dtData = dt.Copy();

            //最大4つの受験型
            for (int jukenType = 1; jukenType <= 4; jukenType++)
            {
                // Keys run 受験型1 to 受験型4, and getExamTypeName reads the key from the copy's first
                // row.
                dtData.Rows[0]["examTypeName"] = "受験型" + jukenType.ToString();
                String jukentypeName = reportItemCreator.getExamTypeName(dtData);

                //1つ目以降の受験型であれば改行する。
                if (jukentypeName.Length > 0)
                {
                    List<ItextCell> onejukenTypeItextCellList = new List<ItextCell>();

                    // Header cells go first, so each exam type's table carries its own copy of the
                    // label row.
                    onejukenTypeItextCellList.AddRange(itextCellList_Result);

                    // Underline flag: 1 for the first of the seven data rows only.
                    int underLine = 1;

                    // Seven rows, each one green blank followed by a seven-element array of white
                    // blanks, giving eight entries per row to match the eight header labels.
                    for (int i = 0; i < 7; i++)
                    {
                        pdfCreator.addItextCellList(ref onejukenTypeItextCellList,
                            "", 3.6f, 1, 5, 8, ItextFont.FontFamily.msgothic, underLine, "0, 0, 0", 5, cellColor_green, 15, 1, 1);

                        pdfCreator.addItextCellList(ref onejukenTypeItextCellList,
                            new string[] { "", "", "", "", "", "", "" },
                            3.6f, 1, 5, 8, ItextFont.FontFamily.msgothic, underLine, "0, 0, 0", 5, cellColor_white, 15);
                        // Cleared after the first pass, so only the first data row is drawn with
                        // underline 1.
                        if (i == 0) underLine = 0;
                    }
                    
                    itextCellListList.Add(onejukenTypeItextCellList);
                }
            }
            return itextCellListList;
        }
        
        /// <summary>
        /// 分野別集計
        /// </summary>
        /// <param name="pdfCreator"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<ItextCell> createITextCellList_Category(PdfCreator pdfCreator, DataTable dt, out List<decimal> PointAllocateionList)
        {
            List<ItextCell> itextCellList = new List<ItextCell>();

            // Title cell, white, with 0 in the argument that the other cells set to 15.
            pdfCreator.addItextCellList(ref itextCellList,
                "分野別結果",
                5f, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 8, cellColor_white, 0, 1, 7);

            // Column labels: the category-name label, then three score labels, then two score-rate
            // labels with the smaller size arguments also used for rate labels in
            // createITextCellList_Selection.
            pdfCreator.addItextCellList(ref itextCellList,
                "分野名", 7f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15, 1, 2);

            pdfCreator.addItextCellList(ref itextCellList,
                new String[] { "配点", "得点", "平均点" },
                7, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15);

            pdfCreator.addItextCellList(ref itextCellList,
                new String[] { "得点率\n自分", "得点率\n全体平均" },
                7, 1, 4, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 8, cellColor_green, 15);
            
            // Copy so that setting categoryItemName on row 0 leaves the caller's table intact; the
            // table needs at least one row.
            DataTable dtData = dt.Copy();

            // Twelve circled numerals, indexed by categoryCnt - 1; a thirteenth category would be
            // out of range, which the loop bound prevents.
            String[] categoryNumString = new string[] { "①", "②", "③", "④", "⑤", "⑥", "⑦", "⑧", "⑨", "⑩", "⑪", "⑫" };
            float itemNameHeight = 3.5f;
            // Gets one entry per named category only. With gaps, entry positions do not match
            // category numbers: if category 2 is empty, category 3's allocation sits at index 1.
            PointAllocateionList = new List<decimal>();

            // Every one of the twelve rows starts with its numeral cell, named or not, so the
            // numbering column is always full.
            for (int categoryCnt = 1; categoryCnt <= 12; categoryCnt++)//最大12分野
            {
                var num = categoryNumString[categoryCnt - 1];

                pdfCreator.addItextCellList(ref itextCellList, num, itemNameHeight, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5,
                    cellColor_green, 15, 1, 1);

                // Keys run 1_1 to 1_12 in the copy's first row before each lookup.
                dtData.Rows[0]["categoryItemName"] = "1_" + categoryCnt.ToString();
                String categoryName = reportItemCreator.GetCategoryItemName(dtData);

                // A non-empty name fills the row with values; an empty name fills it with blanks.
                if (categoryName.Length > 0)
                {
                    //科目名を80%にするか否かの判定
                    float size = pdfCreator.getAdjustmentFontSize(categoryName, 36f, 7f,
                        ItextFont.FontFamily.msgothic, 0, "0, 0, 0");

                    pdfCreator.addItextCellList(ref itextCellList, categoryName, itemNameHeight, 1, 5, size, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5,
                        cellColor_green, 15, 1, 1);

                    // Printed with decimal ToString, so 10 prints as "10" and 2.5 as "2.5",
                    // without fixed decimals.
                    decimal pointAllocation = reportItemCreator.GetPointAllocation_Category(dtData);
                    PointAllocateionList.Add(pointAllocation);

                    pdfCreator.addItextCellList(ref itextCellList, pointAllocation.ToString(), itemNameHeight, 1, 5, 7, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5,
                        cellColor_white, 15, 1, 1);

                    // A single space leaves the own-score cell visually empty while keeping its
                    // position in the row.
                    pdfCreator.addItextCellList(ref itextCellList, " ", itemNameHeight, 1, 5, 7, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5,
                        cellColor_white, 15, 1, 1);

                    // Printed with one decimal, rounding halves away from zero: 7.25 becomes "7.3"
                    // and 6 becomes "6.0".
                    decimal average = reportItemCreator.GetAverage_Category(dtData);

                    pdfCreator.addItextCellList(ref itextCellList, Math.Round(average, 1, MidpointRounding.AwayFromZero).ToString("0.0"), itemNameHeight, 1, 5, 7, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5,
                        cellColor_white, 15, 1, 1);

                    pdfCreator.addItextCellList(ref itextCellList, " ", itemNameHeight, 1, 5, 7, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5,
                        cellColor_white, 15, 1, 1);

                    // The rate uses the unrounded average. For average 6.666 and allocation 10,
                    // the rate is 66.66 and prints "66.7%". An allocation of zero or below skips
                    // the division and prints "0.0%".
                    decimal rate = 0.0m;
                    if (pointAllocation > 0)
                    {
                        rate = average / pointAllocation * 100;
                    }

                    pdfCreator.addItextCellList(ref itextCellList, Math.Round(rate, 1, MidpointRounding.AwayFromZero).ToString("0.0") + "%",
                        itemNameHeight, 1, 5, 7, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 15, 1, 1);
                }
                else
                {
                    // An empty category gets a green blank in the name position plus five white
                    // blanks. Both branches therefore add seven cells per row, keeping the twelve
                    // rows aligned.
                    pdfCreator.addItextCellList(ref itextCellList, "", itemNameHeight, 1, 5, 7, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5,
                        cellColor_green, 15, 1, 1);

                    for(int i=0; i < 5; i++)
                    {
                        pdfCreator.addItextCellList(ref itextCellList, "", itemNameHeight, 1, 5, 7, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5,
                            cellColor_white, 15, 1, 1);
                    }
                }
            }

            return itextCellList;
        }

        /// <summary>
        /// 正誤表〇X用帳票のItextCell
        /// </summary>
        /// <param name="pdfCreator"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<List<ItextCell>> createITextCellList_Errata(PdfCreator pdfCreator, DataTable dt, String sheetName, Boolean choiceReportSimpleOutput, Boolean bSeparatePages)
        {
            // Stays null for sheets with no layout (SN-0417, SN-0381), so callers receive null
            // rather than an empty list.
            List<List<ItextCell>> ret = null;
            List<ItextCell> header = null;

            switch (sheetName)
            {
                // Six blocks of 30 questions with no shared header. Numbering restarts at 1 in
                // each block, kana suffixes are added, and each block builds a large-question
                // header whose index 2 cell shows the block number.
                case "SN-0088"://ビジネス実務検定
                case "SN-0017"://実用数学技術検定試験
                    ret = createITextCellList_Errata_Q100(pdfCreator, dt, null, 6, 30, true, true, 2);
                    break;

                // Shared header, four blocks of 25, numbered continuously from 1 to 100 because
                // numbering is not reset.
                case "SN-0430"://日本数学検定準２級
                case "SN-0416"://身近な問題解決のための数学検定
                case "SN-0087"://聞いて身につくマーケティング力検定
                case "SN-0019"://実用入門数学検定
                case "SN-0018"://実用独立数学検定
                    header = createITextCellList_header(pdfCreator);
                    ret = createITextCellList_Errata_Q100(pdfCreator, dt, header, 4, 25);
                    break;

                // One block of 30 questions under the shared header.
                case "SN-0431"://数学検定全級
                case "SN-0431L"://数学検定論述編
                case "SN-0431R"://数学検定記述編
                    header = createITextCellList_header(pdfCreator);
                    ret = createITextCellList_Errata_Q100(pdfCreator, dt, header, 1, 30);
                    break;

                // Eight blocks of 25, numbering restarted per block, no kana, and a large-question
                // header carrying the block number.
                case "SN-0450"://IT機能検定試験
                case "SN-0432": //統計検定
                    ret = createITextCellList_Errata_Q100(pdfCreator, dt, null, 8, 25, true, false, 2);
                    break;

                // No cells are built for these sheets; the method returns null.
                case "SN-0417": //パソコン技術検定試験
                case "SN-0381": //パソコン技術検定試験…ヴァーチャル１０回
                    break;

                default:

                    //分野が100問以下だったら4、101問以上だったら8の2行×8ブロックのレイアウトにする。
                    var count = sheetInfoEntity.getMarkCategoryRowsCountinSheetType(sheetName);

                    // The full layout is used only when neither simple output nor separate pages
                    // is requested.
                    if (!choiceReportSimpleOutput && !bSeparatePages)
                    {
                        header = createITextCellList_header(pdfCreator);

                        // A category row count of 100 gives 4 blocks of 25 (100 question rows);
                        // 101 gives 8 blocks (200 question rows).
                        if (count < 101)
                        {
                            ret = createITextCellList_Errata_Q100(pdfCreator, dt, header, 4, 25);
                        }
                        else
                        {
                            ret = createITextCellList_Errata_Q100(pdfCreator, dt, header, 8, 25);
                        }
                    }
                    else
                    {
                        // Simple or separate-page output uses the header with a scoring-type
                        // column and four blocks of 50 through the seven-cell row builder.
                        header = createITextCellList_header2(pdfCreator);

                        ret = createITextCellList_Errata_Q100_2(pdfCreator, dt, header, 4, 50);
                    }

                    break;
            }
            return ret;
        }

        /// <summary>
        /// 正誤表〇X用帳票の列ヘッダー作成
        /// </summary>
        /// <param name="pdfCreator"></param>
        /// <returns></returns>
        private List<ItextCell> createITextCellList_header(PdfCreator pdfCreator)
        {
            // The labels correspond, in order, to the six cells each question row adds in
            // createITextCellList_Errata_Q100: number, category, correct answer, answer,
            // allocation, rate.
            List<ItextCell> header = new List<ItextCell>();
            pdfCreator.addItextCellList(ref header,
                "解答\n番号",
                6.9f, 1, 5, 5, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15, 1, 1);

            pdfCreator.addItextCellList(ref header,
                new String[] { "分\n野", "正\n解", "解\n答", "配\n点" },
                6.9f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_green, 3);

            pdfCreator.addItextCellList(ref header,
                "正\n答\n率",
                6.9f, 1, 5, 5, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 11, 1, 1);

            return header;
        }

        /// <summary>
        /// 正誤表〇X用帳票の列ヘッダー作成
        /// </summary>
        /// <param name="pdfCreator"></param>
        /// <returns></returns>
        private List<ItextCell> createITextCellList_header2(PdfCreator pdfCreator)
        {
            // Same as createITextCellList_header, plus a 採点種別 label after the answer-column label.
            // It matches the extra white cell that createITextCellList_Errata_Q100_2 adds after
            // the question number.
            List<ItextCell> header = new List<ItextCell>();
            pdfCreator.addItextCellList(ref header,
                "解答欄",
                6.9f, 1, 5, 5, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15, 1, 1);

            pdfCreator.addItextCellList(ref header,
                "採点種別",
                6.9f, 1, 5, 5, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15, 1, 1);

            pdfCreator.addItextCellList(ref header,
                new String[] { "分\n野", "正\n解", "解\n答", "配\n点" },
                6.9f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_green, 3);

            pdfCreator.addItextCellList(ref header,
                "正\n答\n率",
                6.9f, 1, 5, 5, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 11, 1, 1);

            return header;
        }

        /// <summary>
        /// 正誤表〇X用帳票の列ヘッダー作成(大問番号付き)
        /// </summary>
        /// <param name="pdfCreator"></param>
        /// <returns></returns>
        private List<ItextCell> createITextCellList_headerAndLargeQuestion(PdfCreator pdfCreator)
        {
            // Built fresh for every block by the block builders, because they overwrite the text
            // of one cell with the block number. The "1" cell is the one replaced when index 2 is
            // used.
            List<ItextCell> header = new List<ItextCell>();
            pdfCreator.addItextCellList(ref header,
                "得\n点",
                6.9f, 1, 5, 5, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15, 1, 1);

            pdfCreator.addItextCellList(ref header,
                "0",
                6.9f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15, 1, 5);
            pdfCreator.addItextCellList(ref header,
                "1",
                6.9f, 1, 5, 5, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15, 1, 1);

            pdfCreator.addItextCellList(ref header,
                new String[] { "分\n野", "正\n解", "解\n答", "配\n点" },
                6.9f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_green, 3);

            pdfCreator.addItextCellList(ref header,
                "正\n答\n率",
                6.9f, 1, 5, 5, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 11, 1, 1);

            return header;
        }

        /// <summary>
        /// 正誤表〇X用帳票のItextCellを作成する。
        /// </summary>
        /// <param name="pdfCreator"></param>
        /// <param name="dt"></param>
        /// <param name="ItextCellList_header"></param>
        /// <param name="ListCount">ブロック数</param>
        /// <param name="questionCount_toColumn">１ページ内に問番号が表示される数</param>
        /// <param name="IsResetQuestionNum">１ページに問番号を表示して欲しい場合True</param>
        /// <returns></returns>
        private List<List<ItextCell>> createITextCellList_Errata_Q100(PdfCreator pdfCreator, DataTable dt, List<ItextCell> ItextCellList_header, int ListCount, int questionCount_toColumn, Boolean IsResetQuestionNum = false, Boolean IsAddKana = false, int LargeQuestionNumberIdx = -1)
        {
            // One inner list per block.
            List<List<ItextCell>> listlist = new List<List<ItextCell>>();

            // The copy's QuestionNumber starts at 0 and is incremented before each lookup, so the
            // first lookup uses 1. It is never reset between blocks.
            DataTable dtData = dt.Copy();
            dtData.Rows[0]["QuestionNumber"] = 0;

            // The displayed question number. It continues across blocks unless IsResetQuestionNum
            // resets it after each block.
            int Character = 1;  //文字
            float CharacterSize = 6f;
            //ブロック数
            for (int blockCount = 0; blockCount < ListCount; blockCount++)
            {
                List<ItextCell> itextCellList = new List<ItextCell>();

                // Only the first block gets the 正誤表 title.
                if (blockCount == 0)
                {
                    pdfCreator.addItextCellList(ref itextCellList,
                                                                "正誤表",
                                                                4f, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 7, cellColor_white, 0, 1, 6);
                }

                // In large-question mode the passed header is replaced for each block, and the
                // cell at LargeQuestionNumberIdx gets the 1-based block number (block 0 shows 1).
                // Otherwise ItextCellList_header must not be null, since List.AddRange throws
                // ArgumentNullException on null.
                if (LargeQuestionNumberIdx > 0)
                {
                    ItextCellList_header = createITextCellList_headerAndLargeQuestion(pdfCreator);
                    ItextCellList_header[LargeQuestionNumberIdx].setTextToCell("" + (blockCount + 1));
                }

                itextCellList.AddRange(ItextCellList_header);
                //1ブロック内の1行の問数

                for (int questionCount = 1; questionCount <= questionCount_toColumn; questionCount++)
                {
                    //　ブロックによって違うレイアウト
                    int ExtraIndex = 0;

                    // Every fifth row (5, 10, 15 and so on) sets ExtraIndex to 2. On this row's
                    // number cell that turns 12 into 14 and 2 into 0; on the other cells it turns
                    // 0 into 2, 8 into 10 and 2 into 0. The guard questionCount > 0 always holds,
                    // since the loop starts at 1.
                    if (questionCount > 0 && questionCount % 5 == 0)
                    {
                        ExtraIndex = 2;
                    }

                    String questionString = Character.ToString();

                    // The suffix is read at Character - 1. With numbering reset per block this
                    // index runs from 0 to questionCount_toColumn - 1, for example 0 to 29 for six
                    // blocks of 30. The number's font size drops from 6 to 4.
                    if (IsAddKana)
                    {         //5文字まで有効
                        questionString += kanaStrArray[Character - 1];
                        CharacterSize = 4f;
                    }

                    pdfCreator.addItextCellList(ref itextCellList,
                                                questionString, 3.6f, 1, 5, CharacterSize, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green,
                                                12 + ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);
        


                    // The lookup key is the running question number, not the displayed one. In six
                    // reset blocks of 30, the first row of block 2 displays "1" but looks up
                    // question 31.
                    dtData.Rows[0]["QuestionNumber"] = int.Parse(dtData.Rows[0]["QuestionNumber"].ToString()) + 1;
                    // Only the category slot is filled, shown as a circled numeral when it is 1 to
                    // 12; the other two slots are empty strings.
                    String[] column_data = new String[3] { GetCategoryNum(reportItemCreator.GetQuestionCategoryNumberForIndividualReport(dtData)), "", "" };
                    pdfCreator.addItextCellList(ref itextCellList,
                                                column_data[0], 3.6f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    pdfCreator.addItextCellList(ref itextCellList,
                                                column_data[1], 3.6f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    pdfCreator.addItextCellList(ref itextCellList,
                                                column_data[2], 3.6f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    // column_data[2] is used again here, so this cell is also empty.
                    pdfCreator.addItextCellList(ref itextCellList,
                                                column_data[2], 3.6f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    // The last cell per row is blank, with 8 added to ExtraIndex.
                    pdfCreator.addItextCellList(ref itextCellList,
                                                "", 3.6f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                ExtraIndex + 8, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    Character++;

           
                   
                }

                listlist.Add(itextCellList);
                
                // The reset happens after the block is stored, so the next block's rows start
                // again at 1.
                if (IsResetQuestionNum) Character = 1;
            }
            return listlist;
        }

        /// <summary>
        /// 正誤表〇X用帳票のItextCellを作成する。
        /// </summary>
        /// <param name="pdfCreator"></param>
        /// <param name="dt"></param>
        /// <param name="ItextCellList_header"></param>
        /// <param name="ListCount">ブロック数</param>
        /// <param name="questionCount_toColumn">１ページ内に問番号が表示される数</param>
        /// <param name="IsResetQuestionNum">１ページに問番号を表示して欲しい場合True</param>
        /// <returns></returns>
        private List<List<ItextCell>> createITextCellList_Errata_Q100_2(PdfCreator pdfCreator, DataTable dt, List<ItextCell> ItextCellList_header, int ListCount, int questionCount_toColumn, Boolean IsResetQuestionNum = false, Boolean IsAddKana = false, int LargeQuestionNumberIdx = -1)
        {
            // Same block structure as createITextCellList_Errata_Q100, but each question row has
            // seven cells to match createITextCellList_header2.
            List<List<ItextCell>> listlist = new List<List<ItextCell>>();

            DataTable dtData = dt.Copy();
            dtData.Rows[0]["QuestionNumber"] = 0;

            int Character = 1;  //文字
            float CharacterSize = 6f;
            //ブロック数
            for (int blockCount = 0; blockCount < ListCount; blockCount++)
            {
                List<ItextCell> itextCellList = new List<ItextCell>();

                if (blockCount == 0)
                {
                    // The title cell's last argument is 7 here instead of 6.
                    pdfCreator.addItextCellList(ref itextCellList,
                                                                "正誤表",
                                                                4f, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 7, cellColor_white, 0, 1, 7);
                }

                if (LargeQuestionNumberIdx > 0)
                {
                    ItextCellList_header = createITextCellList_headerAndLargeQuestion(pdfCreator);
                    ItextCellList_header[LargeQuestionNumberIdx].setTextToCell("" + (blockCount + 1));
                }

                itextCellList.AddRange(ItextCellList_header);

                //1ブロック内の1行の問数

                for (int questionCount = 1; questionCount <= questionCount_toColumn; questionCount++)
                {
                    //　ブロックによって違うレイアウト
                    int ExtraIndex = 0;

                    if (questionCount > 0 && questionCount % 5 == 0)
                    {
                        ExtraIndex = 2;
                    }

                    String questionString = Character.ToString();

                    if (IsAddKana)
                    {         //5文字まで有効
                        questionString += kanaStrArray[Character - 1];
                        CharacterSize = 4f;
                    }

                    pdfCreator.addItextCellList(ref itextCellList,
                                                questionString, 3.6f, 1, 5, CharacterSize, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green,
                                                12 + ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    dtData.Rows[0]["QuestionNumber"] = int.Parse(dtData.Rows[0]["QuestionNumber"].ToString()) + 1;
                    // Nine slots, of which only index 2 (the category) is filled. Indices 0 and 3
                    // to 6 are printed as empty cells, and 1, 7 and 8 are not read.
                    String[] column_data = new String[9] { "", "", GetCategoryNum(reportItemCreator.GetQuestionCategoryNumberForIndividualReport(dtData)), "", "", "", "", "", "" };

                    // The extra cell under the scoring-type column takes CharacterSize and 12 +
                    // ExtraIndex, like the number cell. The default path passes no IsAddKana, so
                    // its size stays 6.
                    pdfCreator.addItextCellList(ref itextCellList,
                                                column_data[0], 3.6f, 1, 5, CharacterSize, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                12 + ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);
                    pdfCreator.addItextCellList(ref itextCellList,
                                                column_data[2], 3.6f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    pdfCreator.addItextCellList(ref itextCellList,
                                                column_data[3], 3.6f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    pdfCreator.addItextCellList(ref itextCellList,
                                                column_data[4], 3.6f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    pdfCreator.addItextCellList(ref itextCellList,
                                                column_data[5], 3.6f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                ExtraIndex, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    // Final blank cell per row, with 8 added to ExtraIndex, as in the six-cell
                    // builder.
                    pdfCreator.addItextCellList(ref itextCellList,
                                                column_data[6], 3.6f, 1, 5, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white,
                                                ExtraIndex + 8, 1, 1, 0, 0, 0, 0, 2 - ExtraIndex);

                    Character++;
                }

                listlist.Add(itextCellList);

                if (IsResetQuestionNum) Character = 1;
            }

            return listlist;
        }

        /// <summary>
        /// Maps the strings "1" to "12" to circled numerals. Any other value is returned unchanged:
        /// "13" stays "13" and "" stays "". A null string matches no case, so null is returned.
        /// </summary>
        private String GetCategoryNum(String value)
        {
            var DispTarget = value;

            switch (value)
            {
                case "1":
                    DispTarget = "①";
                    break;
                case "2":
                    DispTarget = "②";
                    break;
                case "3":
                    DispTarget = "③";
                    break;
                case "4":
                    DispTarget = "④";
                    break;
                case "5":
                    DispTarget = "⑤";
                    break;
                case "6":
                    DispTarget = "⑥";
                    break;
                case "7":
                    DispTarget = "⑦";
                    break;
                case "8":
                    DispTarget = "⑧";
                    break;
                case "9":
                    DispTarget = "⑨";
                    break;
                case "10":
                    DispTarget = "⑩";
                    break;
                case "11":
                    DispTarget = "⑪";
                    break;
                case "12":
                    DispTarget = "⑫";
                    break;
            }

            return DispTarget;
        }
    }
}
