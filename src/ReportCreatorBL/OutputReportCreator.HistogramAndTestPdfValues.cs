/*
 * Builds one examinee's test report: it draws a score-rate histogram with a star marker to a PNG
 * file, then lays out a header, scores, summary values, category rates, chart images and
 * per-question tables on a PdfCreator. setPdfValue_Test works from a one-row copy of the examinee
 * table. Before each reportItemCreator lookup it overwrites a key column of that row (ExamineeId,
 * ExamineePropertyName, categoryItemName, QuestionNumber), so each key must be set before its
 * query. Summary choice values are cached in summaryTestDt per test id, and chart images are read
 * from graphDirPath by namelistId plus a graph name field.
 */
using ReportCreatorBL;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using System.IO;
using Definition;
using System;
using PdfDealer;
using QuestionSettingBL;
using System.Windows.Forms;

namespace ReportCreatorBL {
    public partial class OutputReportCreator : IDisposable {

        /// <summary>
        /// 得点率の度数分布グラフを作成します。　作成した画像はpngファイルとして保存されます
        /// </summary>
        /// <param name="graphFilePath_ScoreRate">度数分布グラフ作成先</param>
        /// <param name="frequencyList">度数分布リスト</param>
        /// <param name="scorRate">生徒の得点率</param>
        private void CreateChartImage_Histogram_SubjectScoreRate(string graphFilePath_ScoreRate, List<double> frequencyList, double scorRate) {

            // The image is 672 by 216 pixels. It has one chart area, "Default", which holds two
            // series: the frequency columns and a star series that marks the examinee's band.
            Chart chart_subjectScoreRate = new Chart();
            chart_subjectScoreRate.Width = 672;
            chart_subjectScoreRate.Height = 216;
            chart_subjectScoreRate.BorderlineDashStyle = ChartDashStyle.Solid;

            //ChartAreaを設定する。
            chart_subjectScoreRate.ChartAreas.Add("Default");
            chart_subjectScoreRate.BorderlineDashStyle = ChartDashStyle.Solid;
            // Draws a solid black outline around the whole image.
            chart_subjectScoreRate.BorderlineColor = System.Drawing.Color.Black;

            // Docked left with stacked text, this title serves as the Y-axis label.
            chart_subjectScoreRate.Titles.Add("人数割合"); //y軸のタイトルを付加
            chart_subjectScoreRate.Titles[0].Docking = Docking.Left;
            chart_subjectScoreRate.Titles[0].TextOrientation = TextOrientation.Stacked;
            chart_subjectScoreRate.Titles[0].Font = new System.Drawing.Font(string.Empty, 7, System.Drawing.FontStyle.Regular);

            //Defaultのプロパティーを設定する。
            ChartArea chartArea_Default = chart_subjectScoreRate.ChartAreas["Default"];
            ////Plot面のボーダー
            chartArea_Default.BorderDashStyle = ChartDashStyle.Solid;
            //Plot面の上下左右のマージン、高さ、幅。
            //上下左右にマージンを設けたい場合は、高さと幅に100未満の値を与える。
            //下 = Y + Height
            //右 = X + Width
            //上下左右をピッタリくっつける場合は高さ幅ともに100にする
            chartArea_Default.Position.Height = 92;
            // Position values are percentages of the chart, so X 5 + Width 92 = 97 leaves 5% on
            // the left and 3% on the right; Y works the same way vertically.
            chartArea_Default.Position.Width = 92;
            chartArea_Default.Position.Y = 5;
            chartArea_Default.Position.X = 5;

            //軸設定
            Axis chartArea_Default_AxisY = chart_subjectScoreRate.ChartAreas["Default"].AxisY; //Y座標
            // frequencyList values are fractions of examinees (0.0 to 1.0), which the "0%" label
            // format shows as percentages.
            chartArea_Default_AxisY.Minimum = 0;

            // Adds 0.05 of headroom above the tallest bar and rounds up to the next tenth.
            // Example: a max of 0.23 gives 0.28 × 10 = 2.8, ceiling 3, giving 0.3. Max() throws on
            // an empty list, so frequencyList must have entries.
            double intervalTmp = Math.Ceiling((frequencyList.Max() + 0.05) * 10) / 10;
            // A maximum between 0.95 and 1.0 (for example 0.97 or 1.0) rounds to 1.1, and the axis
            // is held at 1.0 so it never goes past 100%.
            if (intervalTmp == 1.1) {
                chartArea_Default_AxisY.Maximum = 1.0;
            } else {
                // The axis top is never below 0.5, so a small distribution still uses a 0–50%
                // scale. Example: max 0.23 → 0.3 → raised to 0.5.
                chartArea_Default_AxisY.Maximum = (intervalTmp > 0.5) ? intervalTmp : 0.5;
            }

            // Grid lines and labels every 10 percentage points.
            chartArea_Default_AxisY.Interval = 0.1;

            chartArea_Default_AxisY.Enabled = AxisEnabled.True; //軸ラベル表示
            chartArea_Default_AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Solid; //目盛線を表示
            chartArea_Default_AxisY.MajorGrid.IntervalType = DateTimeIntervalType.NotSet;
            chartArea_Default_AxisY.MajorTickMark.TickMarkStyle = TickMarkStyle.None; //軸の目盛を表示
            chartArea_Default_AxisY.LabelStyle.Format = "0%";
            chartArea_Default_AxisY.TextOrientation = TextOrientation.Stacked;
            chartArea_Default_AxisY.LabelAutoFitMaxFontSize = 7;

            Axis chartArea_Default_AxisX = chart_subjectScoreRate.ChartAreas["Default"].AxisX; //X座標
            chartArea_Default_AxisX.Title = "得点率";
            chartArea_Default_AxisX.TitleFont = new System.Drawing.Font(string.Empty, 7, System.Drawing.FontStyle.Regular);
            chartArea_Default_AxisX.Enabled = AxisEnabled.True; //軸ラベル表示
            chartArea_Default_AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Solid; //目盛線を表示
            chartArea_Default_AxisX.MajorTickMark.TickMarkStyle = TickMarkStyle.None; //軸の目盛を表示
            chartArea_Default_AxisX.LabelAutoFitMaxFontSize = 7;
            chartArea_Default_AxisX.Minimum = 0;
            // The X axis runs from 0 to 10, one unit per 10% band. Bars are placed at the
            // midpoints 0.5 to 9.5 (below), and the 0.5 label offset centres each label under its
            // bar.
            chartArea_Default_AxisX.Maximum = 10;
            chartArea_Default_AxisX.Interval = 1;
            chartArea_Default_AxisX.LabelStyle.IntervalOffset = 0.5;

            // グラフ系列1 Seriesを追加する。
            chart_subjectScoreRate.Series.Add("度数");
            Series seriesFrequency = chart_subjectScoreRate.Series["度数"];
            seriesFrequency.ChartArea = "Default";
            seriesFrequency.ChartType = SeriesChartType.Column;
            seriesFrequency.YValueType = ChartValueType.Double;
            seriesFrequency.LabelFormat = "#0.0";
            seriesFrequency.Color = System.Drawing.ColorTranslator.FromHtml("0x5B9BD5");
            seriesFrequency.BorderColor = System.Drawing.Color.Black;
            seriesFrequency.BorderWidth = 1;
            seriesFrequency.XValueType = ChartValueType.Double;
            seriesFrequency.BorderDashStyle = ChartDashStyle.Solid;
            // A PointWidth of 1.0 makes adjacent columns touch, as in a histogram.
            seriesFrequency.SetCustomProperty("PointWidth", "1.0");

            // There is one label per 10% band. frequencyList is expected to hold ten values in the
            // same order, from the lowest band to the highest.
            string[] tmp = new string[] { "～10％", "～20％", "～30％", "～40％", "～50％", "～60％", "～70％", "～80％", "～90％", "～100％" };
            // The string X values bound here are replaced at once by the numeric midpoints. More
            // than ten points would index past xValues and throw IndexOutOfRangeException.
            seriesFrequency.Points.DataBindXY(tmp, frequencyList.ToArray());

            double[] xValues = new double[] { 0.5, 1.5, 2.5, 3.5, 4.5, 5.5, 6.5, 7.5, 8.5, 9.5 };
            for (int i = 0; i < seriesFrequency.Points.Count; i++) {

                seriesFrequency.Points[i].XValue = xValues[i];
            }

            //自分の位置
            chart_subjectScoreRate.Series.Add("自分");
            Series seriesStar = chart_subjectScoreRate.Series["自分"];
            seriesStar.ChartArea = "Default";
            seriesStar.ChartType = SeriesChartType.Point;
            seriesStar.YValueType = ChartValueType.Double;
            seriesStar.MarkerStyle = MarkerStyle.Star5;
            seriesStar.MarkerSize = 10;
            seriesStar.LabelFormat = "#0.0";
            seriesStar.Color = System.Drawing.Color.Red;
            seriesStar.BorderColor = System.Drawing.Color.Red;
            seriesStar.XValueType = ChartValueType.Double;
            seriesStar.MarkerStep = 1;
            // All ten star points sit at the same height (tallest bar minus 0.05). Markers are
            // then hidden on every point except the examinee's band.
            seriesStar.Points.DataBindY(GetStarYValueList(frequencyList));
            // Band index 0–9 for the examinee's rate. It uses the same ordering as the bars, so
            // the star lands above the matching column.
            int xIndex = GetStarRangeIndex(scorRate);

            for (int i = 0; i < seriesStar.Points.Count; i++) {
                seriesStar.Points[i].XValue = xValues[i];
                // A marker size of 0 hides the star on the other bands while keeping ten points
                // aligned with the columns.
                if (i != xIndex) {
                    seriesStar.Points[i].MarkerSize = 0;
                }
            }

            //グラフ保存用
            MemoryStream memoryStream = new MemoryStream();
            // Writes the chart straight to the given path as a PNG.
            chart_subjectScoreRate.SaveImage(graphFilePath_ScoreRate, ChartImageFormat.Png);

        }

        /// <summary>
        /// Returns ten identical Y values equal to the largest frequency minus 0.05. Example: a max
        /// of 0.4 gives ten values of 0.35. An empty list makes Max() throw.
        /// </summary>
        private double[] GetStarYValueList(List<double> frequencyList) {
            List<double> yValueList = new List<double>();

            double yValue = frequencyList.Max() - 0.05;
            for (int i = 0; i < 10; i++) {
                yValueList.Add(yValue);
            }

            return yValueList.ToArray();
        }

        /// <summary>
        /// scorRate is on a 0–100 scale. Band i/10 covers (i, i+10], and only the first band also
        /// includes 0. Examples: 35 → band 3, 40 → band 3 (an exact multiple goes to the lower
        /// band), 0 → band 0. Negative values and values above 100 fall through to 0.
        /// </summary>
        private int GetStarRangeIndex(double scorRate) {
            int range = 10;
            for (int i = 0; i < 100; i += range) {
                // The first band is closed at 0, so a rate of exactly 0 is counted instead of
                // falling through.
                if (i == 0 && i <= scorRate && i + range >= scorRate) {
                    return i / 10;
                } else if (i < scorRate && i + range >= scorRate) {
                    return i / 10;
                }
            }

            // Out-of-range rates place the star on the first band.
            return 0;
        }


        /// <summary>
        /// Writes one examinee's test page in a fixed order: date, name/property header, total
        /// score, optional self-scoring cell, summary choices, category table and graph, histogram
        /// and progress charts, and finally the per-question tables with the remarks table. A
        /// running y tracks the vertical position.
        /// </summary>
        private void setPdfValue_Test(
                    DataTable dt,
                    long namelistId,
                    string sheetType,
                    PdfCreator pdfCreator,

                    List<string> getChoiceOutputRows,
                    List<ItextCell> itextCellList_BD,
                    List<ItextCell> itextCellList_Selection,
                    List<ItextCell> itextCellList_Date,
                    List<ItextCell> itextCellList_Category,
                    List<decimal> PointAllocationList_category,
                    List<List<ItextCell>> iTextCellList_Errata,

                    List<ItextCell> itextCellList_annotation,
                    List<string> NamelistPropertyNameList,
                    string graphDirPath,
                    bool isCreateChartImage,

                    bool isOutputChart_Passage,
                    DataTable summaryTestDt,
                    long testId,
                    bool choiceReportSimpleOutput,
                    bool bSeparatePages) {

            // 印刷日
            pdfCreator.SetPdfPTable_iTextCellList(itextCellList_Date,
                                pdfCreator, 141, 13, 64, new float[] { 100 }, 0);

            // This list is rebuilt and reused for several one-cell title tables further down.
            List<ItextCell> itextCellList_NamelistAndProperty = new List<ItextCell>();

            // Working on a copy keeps dt unchanged while key columns are overwritten. dt must have
            // at least one row, because row 0 is the key for every lookup.
            DataTable cpDt1 = dt.Copy();
            cpDt1.Rows[0]["ExamineeId"] = namelistId;

            string nameDisplayString = "";

            // 生徒名表示
            //googleクラスルームの場合 ＋ 画面オーダー利用ありの場合
            //生徒名表示を入れない
            if (reportItemCreator.downloadDataEntity_GGLCLSRM != null) {
                // For Google Classroom data with its namelist option set, the key-value prefix is
                // left out and only "氏名 : " plus the name is shown. In every other case the prefix
                // and a space come first.
                if (reportItemCreator.downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom == true) {
                    //氏名表示表示しない
                } else {
                    nameDisplayString = nameDisplayString + reportItemCreator.GetExamineeKeyValueString(cpDt1) + " ";
                }
            } else {
                nameDisplayString = nameDisplayString + reportItemCreator.GetExamineeKeyValueString(cpDt1) + " ";
            }

            // The result looks like "<key> 氏名 : <name>", or just "氏名 : <name>" when the prefix is
            // omitted.
            nameDisplayString = nameDisplayString + "氏名 : " + reportItemCreator.GetExamineeName(cpDt1);


            // 属性表示
            string namelistPropertyKeyValueString = "";
            for (int i = 0; i < NamelistPropertyNameList.Count; i++) {
                // Properties are looked up by position: the i-th name in NamelistPropertyNameList
                // pairs with column key 属性(i+1), so the list order must match the numbering.
                cpDt1.Rows[0]["ExamineePropertyName"] = "属性" + (i + 1);
                namelistPropertyKeyValueString = namelistPropertyKeyValueString + NamelistPropertyNameList[i] + " " + reportItemCreator.GetExamineePropertyValue(cpDt1) + "  ";
            }

            //-------------------
            float x = 8;
            float y = 18;
            float width = 170;

            //-------------------

            float fountSize = pdfCreator.getAdjustmentFontSize(nameDisplayString, 170f, 10f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");
            // The font size comes from getAdjustmentFontSize for this text against the 170-wide
            // header.
            pdfCreator.addItextCellList(ref itextCellList_NamelistAndProperty, nameDisplayString, 5.8f, 0, 5, fountSize, ItextFont.FontFamily.msgothic, 4, "0, 0, 0", 5,
                                        cellColor_white, 0, 1, 1, 0, 0, 0, 0, 0);

            if (namelistPropertyKeyValueString != "               ") {
                fountSize = pdfCreator.getAdjustmentFontSize(namelistPropertyKeyValueString, 170f, 10f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");
                pdfCreator.addItextCellList(ref itextCellList_NamelistAndProperty, namelistPropertyKeyValueString, 5.8f, 0, 5, fountSize, ItextFont.FontFamily.msgothic, 4, "0, 0, 0", 5,
                                                cellColor_white, 0, 1, 1, 0, 0, 0, 0, 0);
            }
            // The header table sits at (8, 18) with width 170. Later sections start at y 32.
            pdfCreator.SetPdfPTable_iTextCellList(itextCellList_NamelistAndProperty,
                pdfCreator, x, y, width, new float[] { 100 }, 0);

            //-------------------

            //得点
            float totalX = x;
            float totalWidth = 70;

            decimal total = reportItemCreator.GetExamineeScore_Test(cpDt1);
            // Cell 5 of the prepared BD cells receives the total score. The other BD cells keep
            // their preset content.
            itextCellList_BD[5].setTextToCell(total.ToString());
            pdfCreator.SetPdfPTable_iTextCellList(itextCellList_BD,
                       pdfCreator, totalX, 32, totalWidth, new float[] { 3, 1, 1 }, 0);
            // Following blocks are placed to the right of the score: 8 + 70 = 78.
            totalX = totalX + totalWidth;

            //----------------------
            //自己採点用　現在、得点のみだが選択肢、記述の追加をてぃとくしている

            string jikosaitenTotal = reportItemCreator.isReadJikosaitenSheet_test(cpDt1);

            // "-" means there is no self-scoring data. Otherwise a 14-wide column is added and
            // totalX moves on to 92.
            if (jikosaitenTotal != "-") {
                List<ItextCell> itextCell_jikosaiten = new List<ItextCell>();

                pdfCreator.addItextCellList(ref itextCell_jikosaiten, "自己採点", 7, 1, 5, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15, 1, 1, 0, 0, 0, 0, 0);
                int color = cellColor_white;
                string jikosaitenScore = reportItemCreator.GetJikoSaitenScore_test(cpDt1);
                // The comparison is on the text of both values. The self-score cell turns red
                // whenever the strings differ, including formatting differences.
                if (total.ToString() != jikosaitenScore) { color = cellColor_red; }
                pdfCreator.addItextCellList(ref itextCell_jikosaiten, jikosaitenScore, 7, 1, 5, 9f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, color, 15, 1, 1, 0, 0, 0, 0, 0);

                pdfCreator.SetPdfPTable_iTextCellList(itextCell_jikosaiten,
                            pdfCreator, totalX, 32, 14, new float[] { 1 }, 0);

                totalX = totalX + 14;
            }
            //-------------------------
            // 選択肢
            List<float> widths = new List<float>();
            float height = 0;

            int selecteCellIdx = 0;
            if (getChoiceOutputRows.Any()) {
                // Values are written from index Count onward (indices Count to 2×Count−1), so
                // itextCellList_Selection must hold at least twice as many cells as requested
                // rows.
                selecteCellIdx = getChoiceOutputRows.Count();

                DataRow findRow = null;
                // Finds any summary row already stored for this test. The id is compared as text.
                var summaryTestFindRows = summaryTestDt.AsEnumerable()
                        .Where(r => summaryTestDt.Rows.Count > 0 && r["DataunitID"].ToString() == testId.ToString());

                DataRow newRow = null;
                //サマリーが作成済みなら選択肢を取得するか確認し
                //不要なら取得処理、必要なら作成したサマリーから値を取得する
                if (summaryTestFindRows != null && summaryTestFindRows.Count() > 0) {
                    findRow = summaryTestFindRows.First();
                } else {
                    //Testのサマリーを作成する
                    //選択肢表示の取得値も作成したデータテーブルに保存する
                    newRow = summaryTestDt.NewRow();
                    newRow["DataunitID"] = testId;
                    summaryTestDt.Rows.Add(newRow);
                }

                for (int i = 0; i < getChoiceOutputRows.Count(); i++) {
                    string choiceScoure = "";
                    // Columns missing from summaryTestDt are never cached and are recomputed for
                    // each examinee.
                    if (findRow != null && summaryTestDt.Columns.Contains(getChoiceOutputRows[i])) {
                        choiceScoure = findRow[getChoiceOutputRows[i]].ToString();
                    } else if (findRow == null && summaryTestDt.Columns.Contains(getChoiceOutputRows[i])) {
                        choiceScoure = reportItemCreator.getChoiceOutPut(cpDt1, getChoiceOutputRows[i]);
                        newRow[getChoiceOutputRows[i]] = choiceScoure;
                    } else {
                        choiceScoure = reportItemCreator.getChoiceOutPut(cpDt1, getChoiceOutputRows[i]);
                    }

                    // Averages and deviation scores are shown to one decimal place, and rates are
                    // multiplied by 100 with a % sign. Example: "0.8234" → "82.3%". Text that does
                    // not parse shows as "0.0" or "0.0%", because TryParse leaves 0.
                    switch (getChoiceOutputRows[i]) {
                        case "平均点":
                        case "偏差値":
                            double scoretmp = 0;
                            if (double.TryParse(choiceScoure, out scoretmp)) {
                                scoretmp = Math.Round(scoretmp, 1, MidpointRounding.AwayFromZero);
                            }

                            choiceScoure = scoretmp.ToString("0.0");
                            break;
                        case "得点率自分":
                        case "得点率全体平均":
                            double scoretmpP = 0;

                            if (double.TryParse(choiceScoure, out scoretmpP)) {
                                scoretmpP = Math.Round((scoretmpP * 100), 1, MidpointRounding.AwayFromZero);
                            }
                            choiceScoure = scoretmpP.ToString("0.0") + "%";
                            break;
                        default:
                            break;
                    }
                    itextCellList_Selection[selecteCellIdx].setTextToCell(choiceScoure);
                    selecteCellIdx++;

                    widths.Add(1);
                    // Each column adds 14 to the table width and gets equal weight. Example: 3
                    // requested rows → width 42.
                    height = height + 14;
                }

                pdfCreator.SetPdfPTable_iTextCellList(itextCellList_Selection,
                            pdfCreator, totalX, 32, height, widths.ToArray(), 0);
                //----------------------
            }
            //-----------
            int idx10_10 = 10;

            // The category section starts at y 49, below the score row at y 32.
            y = 49;

            //分野別得点
            if (PointAllocationList_category.Any()) {

                for (int i = 0; i < PointAllocationList_category.Count; i++) {//■小問
                    decimal QuestionNumberPoint = PointAllocationList_category[i];

                    // The category key is "1_" plus the 1-based index, for example "1_3" for the
                    // third allocation.
                    cpDt1.Rows[0]["categoryItemName"] = "1_" + (i + 1); //categoryItemName

                    decimal categoryPoint = reportItemCreator.GetExamineeScore_Category(cpDt1);
                    itextCellList_Category[idx10_10].setTextToCell(categoryPoint.ToString());

                    decimal percentage = 0;
                    // A zero allocation shows 0.0%, which avoids a decimal DivideByZeroException.
                    if (QuestionNumberPoint > 0) {
                        percentage = (categoryPoint / QuestionNumberPoint) * 100;
                    }
                    // Example: 7 points out of 10 → 70.0%.
                    itextCellList_Category[idx10_10 + 2].setTextToCell(Math.Round(percentage, 1, MidpointRounding.AwayFromZero).ToString("0.0").ToString() + "%");

                    idx10_10 = idx10_10 + 7;
                }

                pdfCreator.SetPdfPTable_iTextCellList(itextCellList_Category,
                                                        pdfCreator, x, y, 111, new float[] { 5, 36, 14, 14, 14, 14, 14 }, 0);
                //※tdd.140 start
                if (isCreateChartImage) {
                    itextCellList_NamelistAndProperty = new List<ItextCell>();
                    pdfCreator.addItextCellList(ref itextCellList_NamelistAndProperty, "分野別得点率グラフ", 5f, 0, 5, 8f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, -1, 0, 1, 1, 0, 0, 0, 0, 0);
                    pdfCreator.SetPdfPTable_iTextCellList(itextCellList_NamelistAndProperty, pdfCreator, 122, y, 80, new float[] { 100 }, 0);
                    // The category graph sits to the right of the 111-wide table (8 + 111 = 119,
                    // plus a gap). Its image is drawn 5 units below its title.
                    pdfCreator.SetImage(System.IO.Path.Combine(graphDirPath, namelistId + graphName_Category), 80f, 49.4f, 122, y + 5);
                }
                // Advances y past the title offset (5) and the 49.4-high image, plus a small gap.
                y = y + 56.4f;
            }

            if (isCreateChartImage) {


                itextCellList_NamelistAndProperty = new List<ItextCell>();
                pdfCreator.addItextCellList(ref itextCellList_NamelistAndProperty, "度数分布表", 5f, 0, 5, 8f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, -1, 0, 1, 1, 0, 0, 0, 0, 0);
                pdfCreator.SetPdfPTable_iTextCellList(itextCellList_NamelistAndProperty, pdfCreator, x, y, 80, new float[] { 100 }, 0);
                // The histogram image is 111.2 × 35.4. It is placed at x 8, 5 units below its
                // title.
                pdfCreator.SetImage(System.IO.Path.Combine(graphDirPath, namelistId + graphName_frequency), 111.2f, 35.4f, x, y + 5);

                //※tdd.140 start
                if (isOutputChart_Passage && File.Exists( System.IO.Path.Combine(graphDirPath, namelistId + graphName_Passage))) {

                    itextCellList_NamelistAndProperty = new List<ItextCell>();
                    pdfCreator.addItextCellList(ref itextCellList_NamelistAndProperty, "成績推移表", 5f, 0, 5, 8f, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, -1, 0, 1, 1, 0, 0, 0, 0, 0);
                    pdfCreator.SetPdfPTable_iTextCellList(itextCellList_NamelistAndProperty, pdfCreator, x + 111.2f + 3, y, 80, new float[] { 100 }, 0);
                    pdfCreator.SetImage( System.IO.Path.Combine(graphDirPath, namelistId + graphName_Passage), 80, 35.4f, x + 111.2f + 3, y + 5);
                }

                // 5 (title offset) + 35.4 (image height) + 3 (gap) = 43.4.
                y = y + 43.4f;

            }

            //-----------

            //エラータ　　大問
            //■大問
            if (!choiceReportSimpleOutput & bSeparatePages) {
                //■個人票
                pdfCreator.NewPage();

                // The sheet type sets the first answer cell index, the number of questions per
                // column, the column gaps, whether each column shows a total, and how far y moves.
                switch (sheetType) {
                    case "SN-0088":
                    case "SN-0017":

                        selecteCellIdx = 11;

                        // dispWidthArray is indexed by column, so it needs at least as many
                        // entries as iTextCellList_Errata has columns.
                        setChart(iTextCellList_Errata, selecteCellIdx, cpDt1, 30, x, y, new float[] { 0, 0, 24.8f, 0, 0, 0 }, pdfCreator, true);

                        y = y + 126.5f;

                        break;

                    case "SN-0430":
                    case "SN-0416":
                    case "SN-0087":
                    case "SN-0019":
                    case "SN-0018":
                        selecteCellIdx = 9;
                        setChart(iTextCellList_Errata, selecteCellIdx, cpDt1, 25, x, y, new float[] { 24.8f, 24.8f, 24.8f, 24.8f }, pdfCreator, false);

                        y = y + 101.9f;
                        break;

                    case "SN-0431":
                    case "SN-0431L":
                    case "SN-0431R":
                        selecteCellIdx = 9;
                        setChart(iTextCellList_Errata, selecteCellIdx, cpDt1, 30, x, y, new float[] { 0 }, pdfCreator, false);

                        y = y + 120;
                        break;

                    case "SN-0450":
                    case "SN-0432":
                        selecteCellIdx = 11;
                        setChart(iTextCellList_Errata, selecteCellIdx, cpDt1, 25, x, y, new float[] { 0, 0, 0, 0, 0, 0, 0, 0 }, pdfCreator, true);

                        y = y + 108;
                        break;
                    case "SN-0417":
                    case "SN-0381":
                        // These sheet types are self-scoring sheets and are rejected here.
                        throw new InvalidOperationException("自己採点シートです");
                    default:
                        //iTextCellList_Errata共通セルのため、忘れないようにセルタイプ毎に変更
                        selecteCellIdx = 11;
                        // The tables are drawn at a fixed y of 32 on the new page. y is set to
                        // 148.8 + 80 = 228.8 only to place the remarks table below them.
                        y = 148.8F;
                        setChart(iTextCellList_Errata, selecteCellIdx, cpDt1, 50, x, 32, new float[] { 0.8f, 0.8f, 0.8f, 0.8f }, pdfCreator, false);
                        y = y + 80;
                        break;
                }

                // The remarks table spans x 9 to 196 (width 187) at the current y.
                x = 9;
                totalWidth = 187;

                //評語
                pdfCreator.SetPdfPTable_iTextCellList(itextCellList_annotation,
                           pdfCreator, x, y, totalWidth, new float[] { 1 }, 0);
            } else if (!choiceReportSimpleOutput && !bSeparatePages) {
                switch (sheetType) {
                    case "SN-0088":
                    case "SN-0017":

                        selecteCellIdx = 11;

                        setChart(iTextCellList_Errata, selecteCellIdx, cpDt1, 30, x, y, new float[] { 0, 0, 24.8f, 0, 0, 0 }, pdfCreator, true);

                        y = y + 126.5f;

                        break;

                    case "SN-0430":
                    case "SN-0416":
                    case "SN-0087":
                    case "SN-0019":
                    case "SN-0018":
                        selecteCellIdx = 9;
                        setChart(iTextCellList_Errata, selecteCellIdx, cpDt1, 25, x, y, new float[] { 24.8f, 24.8f, 24.8f, 24.8f }, pdfCreator, false);

                        y = y + 101.9f;
                        break;

                    case "SN-0431":
                    case "SN-0431L":
                    case "SN-0431R":
                        selecteCellIdx = 9;
                        setChart(iTextCellList_Errata, selecteCellIdx, cpDt1, 30, x, y, new float[] { 0 }, pdfCreator, false);

                        y = y + 120;
                        break;

                    case "SN-0450":
                    case "SN-0432":
                        selecteCellIdx = 11;
                        setChart(iTextCellList_Errata, selecteCellIdx, cpDt1, 25, x, y, new float[] { 0, 0, 0, 0, 0, 0, 0, 0 }, pdfCreator, true);

                        y = y + 108;
                        break;
                    case "SN-0417":
                    case "SN-0381":
                        throw new InvalidOperationException("自己採点シートです");
                    default:
                        //iTextCellList_Errata共通セルのため、忘れないようにセルタイプ毎に変更
                        int item = sheetInfoEntity.getMarkCategoryRowsCountinSheetType(sheetType);
                        if (item < 101) {
                            selecteCellIdx = 9;
                            setChartSimple(iTextCellList_Errata, selecteCellIdx, cpDt1, 25, x, y, new float[] { 24.8f, 24.8f, 24.8f, 24.8f }, pdfCreator, false);
                            y = y + 101.4f;
                        } else {
                            selecteCellIdx = 9;
                            setChartSimple(iTextCellList_Errata, selecteCellIdx, cpDt1, 25, x, y, new float[] {0,0,0,0,0,0,0,0 }, pdfCreator, false);
                            y = y + 101.4f;
                        }
                        break;
                }

                x = 9;
                totalWidth = 187;

                //評語
                pdfCreator.SetPdfPTable_iTextCellList(itextCellList_annotation,
                           pdfCreator, x, y, totalWidth, new float[] { 1 }, 0);
            }
        }

        /// <summary>
        /// 個人票エラータ部分を作成する
        /// </summary>
        /// <param name="iTextCellList_Errata">エラータ印刷項目</param>
        /// <param name="cellIdx">印刷項目の基本開始セルIndex(正誤XXとなっているセルの開始Index)</param>
        /// <param name="CopyDt">copy開始データ</param>
        /// <param name="questionCount">作成エラータの小設問の数</param>
        /// <param name="dispX">エラータ部表示X位置</param>
        /// <param name="dispY">エラータ部表示Y位置</param>
        /// <param name="dispWidthArray">各印刷項目の表示サイズ数値</param>
        /// <param name="pdfCreator">PDF作成クラス</param>
        /// <param name="isLargeQueston">大問の合計点を表示するか</param>
        private void setChart(List<List<ItextCell>> iTextCellList_Errata, int cellIdx, DataTable CopyDt, int questionCount, float dispX, float dispY, float[] dispWidthArray, PdfCreator pdfCreator, bool isLargeQueston=false) {
            // itemNum keeps counting across columns, so column 2 starts at question questionCount
            // + 1.
            int itemNum = 1;
            int errorStartcellIdx = cellIdx;
            // This is the index of the cell that receives a column's total. It is 2 for the first
            // column and 1 for later ones.
            int total = 2;

            for (int j = 0; j < iTextCellList_Errata.Count; j++) {//列
                // Copying the list does not copy the cells, so the setTextToCell calls change the
                // caller's cell objects.
                List<ItextCell> itextCellList_Errata = new List<ItextCell>(iTextCellList_Errata[j]);

                decimal totalPoint = 0;

                for (int i = 0; i < questionCount; i++) {//行

                    // QuestionNumber must be set before every lookup in this row.
                    CopyDt.Rows[0]["QuestionNumber"] = itemNum;

                    //■設問

                    //正答
                    string correctAnswer = reportItemCreator.GetCorrectAnswerForIndividualReport2(CopyDt);

                    //採点基準
                    string categoryName = reportItemCreator.GetQuestionName(CopyDt);

                    float fountSize = pdfCreator.getAdjustmentFontSize(categoryName, 13, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");
                    // Each question uses seven cells around cellIdx: name at −3, scoring type at
                    // −2, correct answer at 0, answer at +1, points at +2 and rate at +3. The font
                    // size is set before the text.
                    itextCellList_Errata[(cellIdx) - 3].cell.Phrase.Font.Size = fountSize;
                    itextCellList_Errata[(cellIdx) - 3].setTextToCell(categoryName);

                    //配点
                    categoryName = reportItemCreator.GetScoringTypeForIndividualReport(CopyDt, correctAnswer);

                    fountSize = pdfCreator.getAdjustmentFontSize(categoryName, 14.5f, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");
                    itextCellList_Errata[(cellIdx) - 2].cell.Phrase.Font.Size = fountSize;
                    itextCellList_Errata[(cellIdx) - 2].setTextToCell(categoryName);

                    //正答
                    categoryName = correctAnswer;

                    fountSize = pdfCreator.getAdjustmentFontSize(categoryName, 3.7f, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");
                    itextCellList_Errata[(cellIdx)].cell.Phrase.Font.Size = fountSize;
                    itextCellList_Errata[(cellIdx)].setTextToCell(categoryName);

                    //解答
                    bool isDrawBackColorForIndividualReport_Answer = bool.Parse(reportItemCreator.GetDrawBackColorForIndividualReport_Answer(CopyDt));

                    //解答
                    string categoryAnswer = reportItemCreator.GetExamineeAnswerForIndividualReport(CopyDt);

                    fountSize = pdfCreator.getAdjustmentFontSize(categoryAnswer, 3.7f, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");
                    itextCellList_Errata[(cellIdx + 1)].cell.Phrase.Font.Size = fountSize;
                    itextCellList_Errata[(cellIdx + 1)].setTextToCell(categoryAnswer);
                    // The red background is skipped when the answer is the "‐" placeholder, even
                    // if the flag is set.
                    if (isDrawBackColorForIndividualReport_Answer == true && categoryAnswer != "‐") {
                        itextCellList_Errata[(cellIdx + 1)].cell.BackgroundColor = new iTextSharp.text.BaseColor(cellColor_red);
                    } else {
                        itextCellList_Errata[(cellIdx + 1)].cell.BackgroundColor = new iTextSharp.text.BaseColor(cellColor_white);
                    }

                    //得点
                    string point = reportItemCreator.GetAnswerPointForIndividualReport2(CopyDt);

                    fountSize = pdfCreator.getAdjustmentFontSize(point, 5f, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");
                    itextCellList_Errata[(cellIdx + 2)].cell.Phrase.Font.Size = fountSize;
                    itextCellList_Errata[(cellIdx + 2)].setTextToCell(point);

                    //正答率
                    bool isDrawBackColorForIndividualReport_CorrectAnswerRate = bool.Parse(reportItemCreator.GetDrawBackColorForIndividualReport_CorrectAnswerRate(CopyDt));
                    // The rate cell is coloured using the same placeholder rule as the answer
                    // cell.
                    if (isDrawBackColorForIndividualReport_CorrectAnswerRate == true && categoryAnswer != "‐") {
                        itextCellList_Errata[(cellIdx + 3)].cell.BackgroundColor = new iTextSharp.text.BaseColor(cellColor_red);
                    } else {
                        itextCellList_Errata[(cellIdx + 3)].cell.BackgroundColor = new iTextSharp.text.BaseColor(cellColor_white);
                    }

                    string correctAnswerRate = reportItemCreator.GetCorrectAnswerRateForIndividualReport(CopyDt);
                    double correctAnswerRateDouble = 0;

                    // A rate that does not parse is shown unchanged.
                    if (double.TryParse(correctAnswerRate, out correctAnswerRateDouble)) {
                        correctAnswerRate = Math.Round(correctAnswerRateDouble, 1, MidpointRounding.AwayFromZero).ToString("0.0");
                    }

                    fountSize = pdfCreator.getAdjustmentFontSize(correctAnswerRate, 5f, 6, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");
                    itextCellList_Errata[(cellIdx + 3)].cell.Phrase.Font.Size = fountSize;
                    itextCellList_Errata[(cellIdx + 3)].setTextToCell(correctAnswerRate);


                    // Only parseable points add to the column total. Other values are skipped.
                    if (isLargeQueston) {
                        decimal totalPointtmp = 0;
                        string errPoint = reportItemCreator.GetPointForIndividualReport(CopyDt);
                        if (decimal.TryParse(errPoint, out totalPointtmp)) {
                            totalPoint += totalPointtmp;
                        }
                    }

                    itemNum++;
                    // The next question starts seven cells later. Example: starting at 11, rows
                    // use 11, 18, 25 and so on.
                    cellIdx = cellIdx + 7;
                }

                if (isLargeQueston) {
                    // The sum for this column goes into its total cell.
                    itextCellList_Errata[total].setTextToCell(totalPoint.ToString());
                }

                // Every column table is 48.2 wide and split by the seven weights.
                float width = 48.2f;

                pdfCreator.SetPdfPTable_iTextCellList(itextCellList_Errata,
                    pdfCreator, dispX, dispY, width, new float[] { 7, 8, 2, 2, 2, 3, 3 }, 0);

                // Example: from x 8 with a gap of 24.8, the next column starts at 8 + 48.2 + 24.8
                // = 81.
                dispX = dispX + width + dispWidthArray[j];
                if (j == 0) {
                    // Columns after the first are shifted down 4 units.
                    dispY = dispY + 4;
                    total--;
                }

                // Later columns restart one cell before the first column's start index, so all
                // their offsets sit one lower than in the first column.
                cellIdx = errorStartcellIdx - 1;
            }

        }
    }
}
