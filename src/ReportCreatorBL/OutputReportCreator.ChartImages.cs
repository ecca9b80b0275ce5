/*
 * Builds PNG chart images for each examinee with the WinForms Chart control and saves them under
 * graphImageFolderPath, with file names built from the examinee id. The two entry methods,
 * createExcelChartImage_Exam and createExcelChartImage_Test, copy the input DataTable and write
 * selector values into its first row (ExamineeId, examTypeName, OldExamNum, categoryItemName).
 * They then ask reportItemCreator for scores and averages, turn these into rates, and pass the
 * lists to the chart builders. Each chart builder creates a Chart, configures its axes and two
 * series (平均 and 自分), and saves it. Every query reads whatever was last written into that shared
 * row, so the order of writes before each call decides which data comes back. The y-value lists
 * are reused between charts and cleared between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using static PdfDealer.PdfCreator;

namespace ReportCreatorBL
{
    public partial class OutputReportCreator : IDisposable
    {
        //期間テストのデータを作成
        private void createExcelChartImage_Exam(string graphImageFolderPath, List<long> namelistIdList, System.Data.DataTable dt)
        {

            // The copy lets row 0 be overwritten freely without touching the caller's table. The
            // table must have at least one row and the selector columns used below, because
            // Rows[0] and the column writes fail otherwise.
            System.Data.DataTable dt2 = dt.Copy();

            //棒グラフ作成
            //科目の名前、変数の宣言、ｘ軸
            Dictionary<long, string> kamokuNameList = new Dictionary<long, string>();
            // These caches are filled once per test id and kept across all examinees. The name,
            // allocation and average fetched for the first examinee who sat a test are reused for
            // every later examinee.
            Dictionary<long, decimal> kamokuHaitenList = new Dictionary<long, decimal>();
            // The average is stored as a string and parsed with decimal.Parse when the rate is
            // computed, so a non-numeric value throws FormatException there.
            Dictionary<long, string> nameScoreRateAve = new Dictionary<long, string>();

            // These three lists are shared by the bar chart and the exam-type line charts, and are
            // cleared after each chart so every chart starts empty.
            List<decimal> yValues_average = new List<decimal>();
            List<decimal> yValues_self = new List<decimal>();
            List<string> xValues_test = new List<string>();

            // Five fixed labels, oldest first. They match the four OldExamNum points (4 down to 1)
            // plus the selected exam that the exam-type loop adds.
            string[] xValues2 = { "４回前", "３回前", "２回前", "前回", "今回" };

            //データ作成
            foreach (long namelist in namelistIdList)
            {
                //１人目から順に
                dt2.Rows[0]["ExamineeId"] = namelist;

                //試験IDを取得
                long[] testIdList = reportItemCreator.GetExamineeAttendance_Tests(dt2);

                // At most 12 tests are charted. For example, 15 returned ids give 12 bars, and 7
                // ids give 7.
                int loopEnd = 12;
                if (testIdList.Length < 12)
                {
                    loopEnd = testIdList.Length;
                }

                //科目の名前を取得
                for (int i = 0; i < loopEnd; i++)
                {
                    // Ids of zero or less add no bar, but i still advances. With ids {5, 0, 9},
                    // the bars get the labels for positions 1 and 3.
                    if (testIdList[i] > 0)
                    {
                        if (!kamokuNameList.Keys.Contains(testIdList[i]))
                        {
                            // The Contains check above guards these Add calls, which would throw
                            // on a test id already cached by an earlier examinee.
                            kamokuNameList.Add(testIdList[i], reportItemCreator.GetTestsName(dt2, testIdList[i]));
                            kamokuHaitenList.Add(testIdList[i], reportItemCreator.GetPointAllocation_Tests(dt2, testIdList[i]));

                            nameScoreRateAve.Add(testIdList[i], reportItemCreator.getChoiceOutPut_Exam(dt2, "平均点", testIdList[i]));

                        }

                        // The label comes from the 1-based position in testIdList, not from the
                        // test id itself.
                        xValues_test.Add(GetCategoryNum((i + 1).ToString()));

                        //科目平均の点数
                        yValues_average.Add(decimal.Parse(nameScoreRateAve[testIdList[i]]) / kamokuHaitenList[testIdList[i]]);

                        //生徒の点数（受験者のみ）
                        yValues_self.Add(reportItemCreator.GetExamineeScore_Tests(dt2, testIdList[i]) / kamokuHaitenList[testIdList[i]]);
                    }
                }

                //グラフ画像のパス
                string graphFilePath_ScoreRate_test1 = Path.Combine(graphImageFolderPath, $"{namelist}_ScoreRate.png");

                // The bar chart is saved even when no test passed the filter, in which case both
                // series are empty.
                CreateChartImage_Exam_SubjectScoreRate(yValues_average, yValues_self, xValues_test, graphFilePath_ScoreRate_test1);

                // Clearing here is required because the exam-type loop below appends to the same
                // lists.
                xValues_test.Clear();
                yValues_average.Clear();
                yValues_self.Clear();

                // Up to four exam types are tried, keyed "受験型1" to "受験型4" through the examTypeName
                // column.
                for (int j = 1; j <= 4; j++)
                {
                    dt2.Rows[0]["examTypeName"] = "受験型" + j;

                    string ExamTypeName = reportItemCreator.getExamTypeName(dt2);


                    // An empty type name means that exam type does not apply, so no line chart or
                    // file is produced for this j.
                    if (ExamTypeName.Length > 0)
                    {
                        //試験種別事データ作成
                        for (int i = 0; i < 4; i++)
                        {
                            // i = 0..3 writes OldExamNum 4, 3, 2, 1, giving the four history
                            // points oldest first. The two calls after the loop add the selected
                            // exam (DataUnitId) as the fifth point, matching xValues2.
                            dt2.Rows[0]["OldExamNum"] = 4-i;
                            yValues_self.Add(reportItemCreator.getExamTypeScorePercentage(dt2));
                            yValues_average.Add(reportItemCreator.getExamTypeScorePercentage_ave(dt2));
                        }
                        yValues_self.Add(reportItemCreator.getExamTypeScorePercentage_SelectedExam(dt2, DataUnitId));
                        yValues_average.Add(reportItemCreator.getExamTypeScorePercentage_ave_TargetExam(dt2, DataUnitId));

                        //グラフ画像のパス
                        string graphFilePath_ScoreRate_test = Path.Combine(graphImageFolderPath, $"{namelist}_{j}_ScoreRate.png");

                        // The file name includes j, so each exam type gets its own image per
                        // examinee.
                        CreateChartImage_LineGraph(yValues_average, yValues_self, xValues2, graphFilePath_ScoreRate_test);
                    }
                    // Clearing happens whether or not a chart was drawn, so the next exam type
                    // starts from empty lists.
                    yValues_average.Clear();
                    yValues_self.Clear();
                }

            }
        }

        //期間テスト用のグラフイメージ作成（平均と自分の比較）ポスターカレンダー用
        private void CreateChartImage_Exam_SubjectScoreRate(List<decimal> yValues_average, List<decimal> yValues_self, List<string> xValues, string graphFilePath_ScoreRate)
        {
            // Draws grouped columns of average rate against the examinee's own rate per test. The
            // size comes from millimetres through ConvertMmToPoint, which is imported from
            // PdfCreator.
            Chart chart1 = new Chart();
            chart1.Width = (int)ConvertMmToPoint(390);
            chart1.Height = (int)ConvertMmToPoint(80);


            //タイトル設定
            chart1.Titles.Add("得点率");
            chart1.Titles[0].Alignment = System.Drawing.ContentAlignment.TopLeft;
            chart1.Titles[0].Font = new System.Drawing.Font("", 10, System.Drawing.FontStyle.Regular);




            chart1.Legends.Add("凡例");
            chart1.Legends[0].MaximumAutoSize = 8;


            chart1.ChartAreas.Add("Default");

            chart1.BorderlineDashStyle = ChartDashStyle.Solid;
            chart1.BorderlineWidth = 1;
            chart1.BorderlineColor = System.Drawing.Color.Black;


            var chartarea = chart1.ChartAreas["Default"];
            chartarea.BorderDashStyle = ChartDashStyle.Solid;

            // Y軸
            var axisY = chart1.ChartAreas["Default"].AxisY;
            axisY.Minimum = 0;
            // Values are rates between 0 and 1. The "0%" label format shows them as 0% to 100% in
            // steps of 20%.
            axisY.Maximum = 1;
            axisY.Interval = 0.2;
            axisY.Enabled = AxisEnabled.True;
            axisY.MajorGrid.LineDashStyle = ChartDashStyle.Solid;
            axisY.MajorGrid.IntervalType = DateTimeIntervalType.NotSet;
            axisY.MajorTickMark.TickMarkStyle = TickMarkStyle.None;
            axisY.LabelStyle.Format = "0%";
            axisY.LabelAutoFitMaxFontSize = 10;
            axisY.TextOrientation = TextOrientation.Stacked;

            // X軸
            var axisX = chart1.ChartAreas["Default"].AxisX;
            axisX.Enabled = AxisEnabled.True;
            axisX.LabelAutoFitMaxFontSize = 10;
            axisX.MajorGrid.LineDashStyle = ChartDashStyle.NotSet;
            axisX.MajorTickMark.TickMarkStyle = TickMarkStyle.None;
            axisX.Interval = 1;

            // データ系列
            chart1.Series.Add("平均");
            var series = chart1.Series["平均"];
            series.ChartArea = "Default";
            series.Legend = "凡例";
            series.ChartType = SeriesChartType.Column;
            series.YValueType = ChartValueType.Double;
            series.LabelFormat = "#0.0";
            series.Color = System.Drawing.ColorTranslator.FromHtml("0x9BC2E6");  // #１節に使ったExcelの色　枠線の背景色
            series.BorderColor = System.Drawing.ColorTranslator.FromHtml("0x9BC2E6");  //枠線の背景色
            series.BorderWidth = 1;  //枠の太さ
            series.IsXValueIndexed = true;    //横で並ぶか重なるかtrueで並ぶ
            series.XValueType = ChartValueType.Int32;
            // DataBindXY pairs x and y elements by position, so xValues and yValues_average are
            // expected to have the same length.
            series.Points.DataBindXY(xValues, yValues_average);
            // The average bars are set narrower (0.6) than the examinee's bars (0.8).
            series.SetCustomProperty("PointWidth", "0.6");

            chart1.Series.Add("自分");
            var series2 = chart1.Series["自分"];
            series2.ChartArea = "Default";
            series2.Legend = "凡例";
            series2.ChartType = SeriesChartType.Column;
            series2.YValueType = ChartValueType.Double;
            series2.LabelFormat = "#0.0";
            series2.Color = System.Drawing.ColorTranslator.FromHtml("0x5B9BD5");  // #１節に使ったExcelの色　枠線の背景色
            series2.BorderColor = System.Drawing.ColorTranslator.FromHtml("0x5B9BD5");  //枠線の背景色
            series2.XValueType = ChartValueType.Int32;
            series2.SetCustomProperty("PointWidth", "0.8");
            // Both series share the same x labels, so each test shows its average bar next to the
            // examinee's bar.
            series2.Points.DataBindXY(xValues, yValues_self);

            chart1.SaveImage(graphFilePath_ScoreRate, ChartImageFormat.Png);
        }


        //グラフ画像作成（折れ線グラフ）
        private void CreateChartImage_LineGraph(IEnumerable<decimal> yValues_average, IEnumerable<decimal> yValues_self, IEnumerable<string> xValues, string graphFilePath_ScoreRate)
        {
            // Draws two five-point line series (average and examinee) on a fixed 500 by 200
            // canvas. Both the exam-type history and the passage history use it.
            Chart chart1 = new Chart();
            chart1.Width = 500;
            chart1.Height = 200;

            //凡例
            chart1.Legends.Add("凡例");
            chart1.Legends[0].AutoFitMinFontSize = 12;
            chart1.Legends[0].MaximumAutoSize = 12;
            // Legend and chart-area positions are percentages of the chart size. The legend sits
            // in the top strip, and the plot area starts at 15% down so the two do not overlap.
            chart1.Legends[0].Position.Height = 10;
            chart1.Legends[0].Position.Width = 80;
            chart1.Legends[0].Position.X = 10;
            chart1.Legends[0].Position.Y = 2;

            chart1.BorderlineDashStyle = ChartDashStyle.Solid;


            //以下でグラフの領域を作ります。
            chart1.ChartAreas.Add("Default");
            chart1.BorderlineDashStyle = ChartDashStyle.Solid;
            chart1.BorderlineColor = System.Drawing.Color.Black;
            var chartarea = chart1.ChartAreas["Default"];
            chartarea.BorderDashStyle = ChartDashStyle.Solid;
            chartarea.Position.Y = 15;
            chartarea.Position.X = 0;
            chartarea.Position.Width = 95;
            chartarea.Position.Height = 80;

            // Y軸
            var axisY = chart1.ChartAreas["Default"].AxisY;
            // Rates between 0 and 1 are shown as percentages with only 0%, 50% and 100% labelled.
            axisY.Minimum = 0;
            axisY.Maximum = 1;
            axisY.Interval = 0.5;
            axisY.Enabled = AxisEnabled.True;
            axisY.MajorGrid.LineDashStyle = ChartDashStyle.NotSet;
            axisY.MajorGrid.IntervalType = DateTimeIntervalType.NotSet;
            axisY.MajorTickMark.TickMarkStyle = TickMarkStyle.None;
            axisY.LabelStyle.Format = "0%";
            axisY.TextOrientation = TextOrientation.Stacked;
            axisY.LabelAutoFitMaxFontSize = 8;
            axisY.Title = "得点率";

            // X軸
            var axisX = chart1.ChartAreas["Default"].AxisX;
            axisX.Enabled = AxisEnabled.True;
            axisX.MajorGrid.LineDashStyle = ChartDashStyle.Solid;
            axisX.MajorTickMark.TickMarkStyle = TickMarkStyle.None;
            // The range 0.5 to 5.5 places five points at x = 1..5 with half a step of margin on
            // each side. The axis title is spaced to sit under those five positions.
            axisX.Minimum = 0.5;
            axisX.Maximum = 5.5;
            axisX.MajorGrid.IntervalOffset = 1;
            axisX.LabelStyle.IntervalOffset = 1;
            // The time-order labels are carried by this title text, which is why its spacing is
            // padded by hand.
            axisX.Title = "４回前　　　　　　　 ３回前　　　　　　２回前　　　　　　 前回　　　　　　 今回";



            // データ系列
            chart1.Series.Add("平均");
            var series = chart1.Series["平均"];
            series.ChartArea = "Default";
            series.Legend = "凡例";
            series.ChartType = SeriesChartType.Line;
            series.YValueType = ChartValueType.Double;
            series.LabelFormat = "#0.0";
            series.Color = System.Drawing.ColorTranslator.FromHtml("0xF1A78A");  // #１節に使ったExcelの色　枠線の背景色
            series.BorderColor = System.Drawing.ColorTranslator.FromHtml("0xF1A78A");  //枠線の背景色
            series.BorderWidth = 4;  //枠の太さ
            series.BorderDashStyle = ChartDashStyle.Solid;
            series.MarkerStyle = MarkerStyle.Square;
            series.MarkerSize = 12;
            series.MarkerColor = System.Drawing.ColorTranslator.FromHtml("0xF1A78A");
            // The string x values are bound by position, so yValues_average should hold exactly
            // five entries to line up with the title.
            series.Points.DataBindXY(xValues, yValues_average);

            chart1.Series.Add("自分");
            var series2 = chart1.Series["自分"];
            series2.ChartArea = "Default";
            series2.Legend = "凡例";
            series2.ChartType = SeriesChartType.Line;
            series2.YValueType = ChartValueType.Double;
            series2.LabelFormat = "#0.0";
            series2.Color = System.Drawing.ColorTranslator.FromHtml("0xD26E2A");  // #１節に使ったExcelの色　枠線の背景色
            series2.BorderColor = System.Drawing.ColorTranslator.FromHtml("0xD26E2A");  //枠線の背景色
            series2.BorderWidth = 4;  //枠の太さ
            series2.BorderDashStyle = ChartDashStyle.Solid;
            series2.MarkerStyle = MarkerStyle.Diamond;
            series2.MarkerSize = 12;
            series2.MarkerColor = System.Drawing.ColorTranslator.FromHtml("0xD26E2A");
            series2.Points.DataBindXY(xValues, yValues_self);


            chart1.SaveImage(graphFilePath_ScoreRate, ChartImageFormat.Png);
        }


        /// <summary>
        /// Produces up to three images per examinee. A score-rate histogram is always drawn, a
        /// per-section chart only when isOutputCategoryChart is set, and a five-point history line
        /// chart only when isOutputPassageChart is set.
        /// </summary>
        private void createExcelChartImage_Test(string graphImageFolderPath, List<long> namelistIdList, System.Data.DataTable dt, bool isOutputCategoryChart, bool isOutputPassageChart = false)
        {
            System.Data.DataTable dt2 = dt.Copy();

            // Decides between the radar and column section charts. With sections 1, 2 and 3 named,
            // i = 1 sets false and i = 3 sets true, giving a radar chart. With only sections 1 and
            // 2 named it stays false, giving a column chart.
            bool usingAZURE = false;

            //大問単位正答グラフ作成
            List<(string, decimal, decimal)> categoryStates = new List<(string, decimal, decimal)>();
            List<int> categoryNums = new List<int>();
            // Section names, allocations and averages are read once, before any examinee is
            // selected, and shared by all examinees.
            if (isOutputCategoryChart)
            {
                //大問名を取得
                for (int i = 1; i <= 12; i++)
                {
                    // Sections are addressed as "1_1" to "1_12" through the categoryItemName
                    // column.
                    dt2.Rows[0]["categoryItemName"] = "1_" + i;
                    string categoryItemName = reportItemCreator.GetCategoryItemName(dt2);

                    if (categoryItemName.Length > 0)
                    {
                        // 大問名、大問配点、平均点
                        categoryStates.Add(
                            (categoryItemName, reportItemCreator.GetPointAllocation_Category(dt2),
                                reportItemCreator.GetAverage_Category(dt2)));
                        // categoryNums runs parallel to categoryStates and records which section
                        // number each entry came from.
                        categoryNums.Add(i);

                        //レーダーグラフに変更
                        if (i == 1 && categoryItemName.Length > 0)
                        {
                            usingAZURE = false;

                        }
                        else if (i == 3 && categoryItemName.Length > 0)
                        {
                            usingAZURE = true;
                        }
                    }
                }
            }



            //人数分のグラフを作成
            foreach (long namelist in namelistIdList)
            {
                {
                    //ヒストグラム作成
                    List<double> yValues_frequency = new List<double>();
                    // Ends up holding the value from the last pass of the band loop, and is passed
                    // to the histogram as the examinee's position.
                    double xValue_frequency = 0;


                    //作業用のデータテーブル
                    System.Data.DataTable dt3 = new System.Data.DataTable();

                    // A one-row work table carries the current band's bounds and comparison signs
                    // to GetScoreRateFrequencyPercentage_Test.
                    dt3.Columns.Add("テスト");
                    dt3.Columns.Add("max");
                    dt3.Columns.Add("maxSign");
                    dt3.Columns.Add("min");
                    dt3.Columns.Add("minSign");

                    System.Data.DataRow workRow = dt3.NewRow();
                    workRow[0] = "テスト1";

                    dt3.Rows.Add(workRow);

                    //ループさせた際に増やす数値
                    int intMax = 10;
                    // The first band spans 0 to 10. Each pass moves both bounds up by 10, so ten
                    // passes cover 0 to 100.
                    int intMin = 0;

                    // The first band uses >= so a rate of exactly 0 is counted. Later bands switch
                    // to > so a boundary such as 20 falls only in the band below it.
                    string iSign = "<=";
                    string iSign2 = ">=";

                    //DataBindが配列に対応してい無いのでその対応
                    object[,] work = new object[1, 10];

                    //複数人の場合
                    dt2.Rows[0]["ExamineeId"] = namelist;

                    // Ten bands give ten histogram bars.
                    for (int i = 0; i < 10; i++)
                    {
                        //１０なら　０＜。。。。。≦１０とそれぞれの範囲を設定
                        dt3.Rows[0][1] = intMax;
                        // The sign columns are written on every pass, so the changed lower sign
                        // from the end of the first pass takes effect from the second band on.
                        dt3.Rows[0][2] = iSign;

                        dt3.Rows[0][3] = intMin;
                        dt3.Rows[0][4] = iSign2;

                        //範囲毎の人数
                        work[0, i] = reportItemCreator.GetScoreRateFrequencyPercentage_Test(dt3);

                        // Only the bound variables move up here; dt3 takes them at the top of the
                        // next pass, so the histogram value fetched below still reads the current
                        // band: i = 0 reads 0 <= x <= 10, and the last pass reads 90 < x <= 100.
                        intMax += 10;
                        intMin += 10;

                        iSign = "<=";
                        iSign2 = ">";

                        // This reads the same band as the call stored in work, because dt3 has not
                        // yet taken the new bounds.
                        double retHistogram = reportItemCreator.GetScoreRateFrequencyPercentage_Test(dt3);
                        //ヒストグラムの値を入れる
                        yValues_frequency.Add(retHistogram);

                        // The rate is multiplied by 100 to put it on the same 0–100 scale as the
                        // band bounds. It reads dt2, whose examinee was set before the loop, so
                        // every pass gives the same value.
                        xValue_frequency = reportItemCreator.GetExamineeScoreRate_Test(dt2) *100;


                    }


                    // The suffix is appended directly after the id, so graphName_frequency carries
                    // its own separator and extension.
                    string graphFilePath_ScoreRate_frequency = Path.Combine(graphImageFolderPath, $"{namelist}{graphName_frequency}");
                    CreateChartImage_Histogram_SubjectScoreRate(graphFilePath_ScoreRate_frequency, yValues_frequency, xValue_frequency);

                }
            }



            // Circled numbers label up to 12 sections, picked by the section number (1_<i>).
            string[] xValues = { "①", "②", "③", "④", "⑤", "⑥", "⑦", "⑧", "⑨", "⑩", "⑪", "⑫" };

            List<decimal> yValues_average = new List<decimal>();
            List<decimal> yValues_self = new List<decimal>();
            List<string> xValues2 = new List<string>();
            // Labels for the passage line chart; the line chart itself takes its visible labels
            // from its axis title.
            string[] xValues3 = { "４回前", "３回前", "２回前", "前回", "今回" };

            //人数分のグラフを作成
            foreach (long namelist in namelistIdList)
            {
                //複数人の場合
                dt2.Rows[0]["ExamineeId"] = namelist;

                //初期化
                if (isOutputCategoryChart)
                {
                    //**********棒グラフ作成開始**********
                    yValues_average = new List<decimal>();
                    // Fresh lists per examinee, so one examinee's section chart never holds
                    // another's values.
                    yValues_self = new List<decimal>();
                    xValues2 = new List<string>();



                    //データ設定
                    foreach (var item in categoryStates)
                    {
                        // Maps the entry back to its section number. With sections 1, 2 and 4
                        // named, categoryNums is {1, 2, 4}, so the third entry gets 4.
                        int index = categoryNums[categoryStates.IndexOf(item)];

                        //名前があったら
                        if (item.Item1.Length > 0)
                        {
                            // The key uses the section number recorded in the name loop, so it
                            // matches "1_<i>" even when an earlier section was skipped.
                            dt2.Rows[0]["categoryItemName"] = "1_" + index;
                            // This must follow the key write above, because the score is read for
                            // the section currently in the row.
                            decimal examScore = reportItemCreator.GetExamineeScore_Category(dt2);



                            //0より大きい場合正答率計算
                            if (item.Item2 > 0)
                            {
                                // The rate is points divided by allocation. For example, an
                                // average of 6 out of 10 gives 0.6, and a score of 8 out of 10
                                // gives 0.8.
                                yValues_average.Add(item.Item3 / item.Item2);
                                yValues_self.Add(examScore / item.Item2);
                            }
                            else
                            {
                                // A zero allocation yields 0 for both series instead of dividing
                                // decimals by zero, which would throw.
                                yValues_average.Add(0);
                                yValues_self.Add(0);
                            }



                            // The circled label is picked by section number, so index 4 gives "④",
                            // keeping labels tied to sections even when some are absent.
                            xValues2.Add(xValues[index - 1]);
                        }
                    }


                    //グラフ画像のパス
                    string graphFilePath_ScoreRate_category = Path.Combine(graphImageFolderPath, $"{namelist}{graphName_Category}");
                    // レーダーグラフ

                    if (usingAZURE)
                    {
                        // Radar is chosen only when section 3 had a name, so at least one entry
                        // exists for the radar's Max calls.
                        CreateChartImage_Category_Radar(yValues_average, yValues_self, xValues2, graphFilePath_ScoreRate_category);
                    }
                    else
                    {
                        CreateChartImage_Category_Column(yValues_average, yValues_self, xValues2, graphFilePath_ScoreRate_category);
                    }

                }
                // Cleared even when the section chart is skipped, because the passage chart below
                // appends to the same lists.
                yValues_average.Clear();
                yValues_self.Clear();



                if (isOutputPassageChart)
                {
                    // OldExamNum 4, 3, 2, 1 gives the four past points oldest first, matching the
                    // first four labels of xValues3.
                    for (int j = 0; j < 4; j++)
                    {
                        //通知表用過去問データ
                        dt2.Rows[0]["OldExamNum"] = 4 - j;

                        // Dividing by 100 brings the values onto the 0–1 scale of the line chart's
                        // y axis.
                        yValues_average.Add(reportItemCreator.oldKamokuAve(dt2) / 100);
                        yValues_self.Add(reportItemCreator.oldKamokuScore(dt2) / 100);

                    }

                    // The fifth point is the target test, selected through DataUnitId rather than
                    // OldExamNum.
                    yValues_average.Add(reportItemCreator.oldKamokuAve_TargetTest(dt2, DataUnitId) / 100);
                    yValues_self.Add(reportItemCreator.oldKamokuScore_TargetTestId(dt2, DataUnitId) / 100);

                    // This file goes to the same folder as the histogram and section images, named
                    // from the examinee id plus graphName_Passage.
                    string graphFilePath_ScoreRate_passage = Path.Combine(graphImageFolderPath, $"{namelist}{graphName_Passage}");
                    CreateChartImage_LineGraph(yValues_average, yValues_self, xValues3, graphFilePath_ScoreRate_passage);
                }
            }
        }



        //グラフ画像作成(レーダーチャート)
        private void CreateChartImage_Category_Radar(List<decimal> yValues_average, List<decimal> yValues_self, List<string> xValues, string graphFilePath_ScoreRate)
        {
            //Y軸の最大目盛を設定するための処理 
            List<decimal> yValues_all = new List<decimal>();
            // Both series are merged so the y-axis maximum fits the larger of the two.
            yValues_all.AddRange(yValues_average.ToArray());
            yValues_all.AddRange(yValues_self.ToArray());

            Chart chart1 = new Chart();
            chart1.Width = 486;
            chart1.Height = 294;




            chart1.Legends.Add("凡例");
            chart1.Legends[0].MaximumAutoSize = 8;
            chart1.Legends[0].Position.Height = 20;
            chart1.Legends[0].Position.Width = 20;
            chart1.Legends[0].Position.X = 80;
            chart1.Legends[0].Position.Y = 5;

            chart1.BorderlineDashStyle = ChartDashStyle.Solid;

            chart1.ChartAreas.Add("Default");

            chart1.BorderlineDashStyle = ChartDashStyle.Solid;
            chart1.BorderlineColor = System.Drawing.Color.Black;
            var chartarea = chart1.ChartAreas["Default"];
            chartarea.BorderDashStyle = ChartDashStyle.Solid;

            // Y軸
            var axisY = chart1.ChartAreas["Default"].AxisY;
            axisY.Minimum = 0;
            // The maximum is rounded up to the next tenth. For example, a largest rate of 0.73
            // becomes 7.3, then 8, so the axis tops out at 0.8.
            axisY.Maximum = (double)Math.Ceiling(yValues_all.Max() * 10) / 10;
            // Wider ranges get coarser steps. A maximum of 0.73 gives 0.2 steps, and 0.45 gives
            // 0.1 steps.
            axisY.Interval = (double)yValues_all.Max() > 0.5 ? 0.2 : 0.1;
            axisY.Enabled = AxisEnabled.True;
            axisY.MajorGrid.LineDashStyle = ChartDashStyle.Solid;
            axisY.MajorGrid.IntervalType = DateTimeIntervalType.NotSet;
            axisY.MajorTickMark.TickMarkStyle = TickMarkStyle.None;
            axisY.LabelStyle.Format = "0%";
            axisY.TextOrientation = TextOrientation.Stacked;
            axisY.LabelAutoFitMaxFontSize = 8;

            // X軸
            var axisX = chart1.ChartAreas["Default"].AxisX;
            axisX.Enabled = AxisEnabled.True;
            axisX.MajorGrid.LineDashStyle = ChartDashStyle.NotSet;
            axisX.MajorTickMark.TickMarkStyle = TickMarkStyle.None;
            axisX.LabelAutoFitMaxFontSize = 8;

            // データ系列
            chart1.Series.Add("平均");
            var series = chart1.Series["平均"];
            series.ChartArea = "Default";
            series.Legend = "凡例";
            series.ChartType = SeriesChartType.Radar;
            series.YValueType = ChartValueType.Double;
            series.LabelFormat = "#0.0";
            // The transparent fill leaves only the thick outlines, so both polygons stay visible
            // where they overlap.
            series.Color = System.Drawing.Color.Transparent;  // #１節に使ったExcelの色　枠線の背景色
            series.BorderColor = System.Drawing.ColorTranslator.FromHtml("0x9BC2E6");  //枠線の背景色
            series.BorderWidth = 4;  //枠の太さ
            series.BorderDashStyle = ChartDashStyle.Solid;
            // Each x label becomes one spoke of the radar, in list order.
            series.Points.DataBindXY(xValues, yValues_average);

            chart1.Series.Add("自分");
            var series2 = chart1.Series["自分"];
            series2.ChartArea = "Default";
            series2.Legend = "凡例";
            series2.ChartType = SeriesChartType.Radar;
            series2.YValueType = ChartValueType.Double;
            series2.LabelFormat = "#0.0";
            series2.Color = System.Drawing.Color.Transparent;  // #１節に使ったExcelの色　枠線の背景色
            series2.BorderColor = System.Drawing.ColorTranslator.FromHtml("0x5B9BD5");  //枠線の背景色
            series2.BorderWidth = 4;  //枠の太さ
            series2.BorderDashStyle = ChartDashStyle.Solid;
            series2.Points.DataBindXY(xValues, yValues_self);

            chart1.SaveImage(graphFilePath_ScoreRate, ChartImageFormat.Png);

        }

        //グラフ画像作成（列）
        private void CreateChartImage_Category_Column(List<decimal> yValues_average, List<decimal> yValues_self, List<string> xValues, string graphFilePath_ScoreRate)
        {
            // Unlike the radar chart, this column chart keeps a fixed 0 to 1 axis, so charts for
            // different examinees share one scale.
            Chart chart1 = new Chart();
            chart1.Width = 486;
            chart1.Height = 294;
            chart1.Titles.Add("得点率");
            chart1.Titles[0].Alignment = System.Drawing.ContentAlignment.TopLeft;
            chart1.Titles[0].Font = new System.Drawing.Font("", 10, System.Drawing.FontStyle.Regular);




            chart1.Legends.Add("凡例");
            chart1.Legends[0].MaximumAutoSize = 8;

            // Legend position values are percentages of the chart, placing the legend in a strip
            // along the top right of the title.
            chart1.Legends[0].Position.Height = 10;
            chart1.Legends[0].Position.Width = 50;
            chart1.Legends[0].Position.X = 60;
            chart1.Legends[0].Position.Y = 2;


            chart1.ChartAreas.Add("Default");

            chart1.BorderlineDashStyle = ChartDashStyle.Solid;
            chart1.BorderlineWidth = 1;
            chart1.BorderlineColor = System.Drawing.Color.Black;
            var chartarea = chart1.ChartAreas["Default"];
            chartarea.BorderDashStyle = ChartDashStyle.Solid;

            // Y軸
            var axisY = chart1.ChartAreas["Default"].AxisY;
            axisY.Minimum = 0;
            axisY.Maximum = 1;
            axisY.Interval = 0.2;
            axisY.Enabled = AxisEnabled.True;
            axisY.MajorGrid.LineDashStyle = ChartDashStyle.Solid;
            axisY.MajorGrid.IntervalType = DateTimeIntervalType.NotSet;
            axisY.MajorTickMark.TickMarkStyle = TickMarkStyle.None;
            axisY.LabelStyle.Format = "0%";
            axisY.LabelAutoFitMaxFontSize = 10;
            axisY.TextOrientation = TextOrientation.Stacked;

            // X軸
            var axisX = chart1.ChartAreas["Default"].AxisX;
            axisX.Enabled = AxisEnabled.True;
            axisX.LabelAutoFitMaxFontSize = 10;
            axisX.MajorGrid.LineDashStyle = ChartDashStyle.NotSet;
            axisX.MajorTickMark.TickMarkStyle = TickMarkStyle.None;
            axisX.Interval = 1;

            // データ系列
            chart1.Series.Add("平均");
            var series = chart1.Series["平均"];
            series.ChartArea = "Default";
            series.Legend = "凡例";
            series.ChartType = SeriesChartType.Column;
            series.YValueType = ChartValueType.Double;
            series.LabelFormat = "#0.0";
            series.Color = System.Drawing.ColorTranslator.FromHtml("0x9BC2E6");  // #１節に使ったExcelの色　枠線の背景色
            series.BorderColor = System.Drawing.ColorTranslator.FromHtml("0x9BC2E6");  //枠線の背景色
            series.BorderWidth = 1;  //枠の太さ
            // Indexed x values place the string labels at positions 1..n in list order.
            series.IsXValueIndexed = true;    //横で並ぶか重なるかtrueで並ぶ
            series.XValueType = ChartValueType.Int32;
            series.Points.DataBindXY(xValues, yValues_average);

            chart1.Series.Add("自分");
            var series2 = chart1.Series["自分"];
            series2.ChartArea = "Default";
            series2.Legend = "凡例";
            series2.ChartType = SeriesChartType.Column;
            series2.YValueType = ChartValueType.Double;
            series2.LabelFormat = "#0.0";
            series2.Color = System.Drawing.ColorTranslator.FromHtml("0x5B9BD5");  // #１節に使ったExcelの色　枠線の背景色
            series2.BorderColor = System.Drawing.ColorTranslator.FromHtml("0x5B9BD5");  //枠線の背景色
            series2.XValueType = ChartValueType.Int32;
            // Both series bind to the same labels, so each section shows the average column beside
            // the examinee's column.
            series2.Points.DataBindXY(xValues, yValues_self);

            // The image is written to the path the caller built from the examinee id and
            // graphName_Category.
            chart1.SaveImage(graphFilePath_ScoreRate, ChartImageFormat.Png);
        }
    }
}
