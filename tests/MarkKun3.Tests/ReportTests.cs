using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Core;
using System.Text;
using System.Text.RegularExpressions;
using Definition;
using iTextSharp.text.pdf;
using Definition.QuestionSetting;
using ReportCreatorBL;
using Xunit;

namespace MarkKun3.Tests
{
    // The reports keep their exam-group file under RootSaveDirectoryPath, pointed here at the test's folder.
    [Collection("RootSaveDirectoryPath")]
    public class ReportTests : IClassFixture<ScoredTestFixture>, IDisposable
    {
        readonly ScoredTestFixture f;
        readonly string oldRoot;
        public ReportTests(ScoredTestFixture f)
        {
            this.f = f;
            ConfigControler.CreateUserConfigFile();
            oldRoot = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", f.Dir);
        }
        public void Dispose() => ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", oldRoot);

        // The standard reports as the output window lists and makes them: the shipped settings
        // of the unit's data unit type (OutputFilesGetterIF.GetFiles_Standard), the chosen
        // examinees (of the unit's name list) and options two folders above the custom sheet
        // folder, for an exam also the subject-group file the window writes there, then each zip
        // unpacked to its temp folder with the window's password and made through
        // CreateReportIF.CreateReport into one output folder (only the report labelled
        // <paramref name="only"/> when given). Returns the listed reports' labels.
        string[] MakeShippedReports(string output, long unit = ScoredTestFixture.TestID, string only = null, bool made = true)
        {
            var units = new DataunitEntity(f.Scanned, BaseDAO.DBType.SQLite);
            string type = units.GetDataunitTypeName(unit);
            long namelist = DataunitEntity.GetNamelistParentIDForCorrectData(unit, units, f.Scanned, BaseDAO.DBType.SQLite);
            var names = new NamelistEntity(f.Scanned, namelist, (DataTable)null, BaseDAO.DBType.SQLite).DisplayNamelistDt.Copy();
            names.Columns.Add("checkCol");
            foreach (DataRow r in names.Rows) r["checkCol"] = true;
            names.WriteXml(Path.Combine(f.Dir, "outPutsetting.xml"), XmlWriteMode.WriteSchema, true);
            var choice = new DataSet();
            var items = new Dictionary<string, string[]> {
                { "choiceOutPut", new[] { "平均点", "受験者数", "最高点", "最低点" } }, { "choiceGraphOutPut", new[] { "グラフ出力" } }, { "choicePrintOutPut", new[] { "成績表結合", "両面印刷" } },
                { "choiceCategoryOutPut", new[] { "分類項目別得点" } }, { "ScoringResultBinarization", new[] { "濃度調整画像の設定を適用する" } },
                { "choiceTotalScoringFrameOutPut", new[] { "合計得点の得点枠を出力する" } }, { "choiceCategoryScoringFrameOutPut", new[] { "分類項目別の得点枠を出力する" } } };
            foreach (var t in items)
            {
                var dt = choice.Tables.Add(t.Key); dt.Columns.Add("checkCol"); dt.Columns.Add("itemName");
                foreach (string item in t.Value) dt.Rows.Add(t.Key != "choiceGraphOutPut", item);
            }
            string choiceXml = Path.Combine(f.Dir, "choiceOutPutsetting.xml");
            choice.WriteXml(choiceXml);
            if (type == "試験")
            {
                var groups = new CommonConfirmerUI.subjectGroupMethodsUI(Path.Combine(f.Dir, "outputSettingMrk.xmsl"), Path.Combine(f.Dir, "outputSettingMrk.xssd"), units, f.Scanned, f.Sheet, unit, false, false);
                groups.getKamokudt(unit, null); groups.resetSubjectGroupDt(); groups.resetExamTypeDt(); groups.resetOldExam(); groups.resetOutPutDt(); groups.saveXml();
            }

            Directory.CreateDirectory(output);
            var labels = new List<string>();
            foreach (string zip in ReportCreatorIF.OutputFilesGetterIF.GetFiles_Standard(type))
            {
                string name = Path.GetFileNameWithoutExtension(zip);
                labels.Add(Regex.Replace(name, @"^r\d{2}" + type + "_", ""));
                if (only != null && labels.Last() != only) continue;
                string temp = ReportCreatorIF.CreateReportIF.CreateZipTempDirectory(name.Replace("・", ""));
                ZipFileManager.ZipFileManager.OpenZip(zip, temp, "Mrk3");
                Assert.True(made == ReportCreatorIF.CreateReportIF.CreateReport(f.Scanned, unit, f.Sheet, units, BaseDAO.DBType.SQLite,
                    new Dictionary<long, string> { { ScoredTestFixture.TestID, f.Dir }, { ScoredTestFixture.Test2ID, f.Dir } }, unit, Path.Combine(temp, name + ".xml"), temp, f.SheetInfo, BaseDAO.DBType.SQLite,
                    Path.Combine(f.Dir, "CustomSetting", "sheet"), choiceXml, "app", null, null, null, new System.Drawing.Point(0, 0), null, false, output), labels.Last());
                Directory.Delete(temp, true);
            }
            return labels.ToArray();
        }

        // The text shown on a page (its content and the forms it draws): the glyph codes of the
        // shown strings (two bytes each, Identity-H) read through the fonts' ToUnicode maps.
        static string PageText(PdfReader reader, int page)
        {
            var map = new Dictionary<int, string>();
            var text = new StringBuilder();
            void Show(PdfObject o)
            {
                byte[] b = (o as PdfString)?.GetOriginalBytes() ?? new byte[0];
                for (int i = 0; i + 1 < b.Length; i += 2) text.Append(map.TryGetValue(b[i] << 8 | b[i + 1], out var c) ? c : "");
            }
            void Walk(PdfDictionary resources, byte[] content)
            {
                var fonts = resources?.GetAsDict(PdfName.Font);
                foreach (var key in fonts?.Keys ?? new PdfName[0])
                    if (PdfReader.GetPdfObject(fonts.GetAsDict(key).Get(PdfName.Tounicode)) is PrStream cmap)
                        foreach (Match m in Regex.Matches(Encoding.ASCII.GetString(PdfReader.GetStreamBytes(cmap)), "<([0-9A-Fa-f]{4})><([0-9A-Fa-f]{4})><([0-9A-Fa-f]+)>"))
                            for (int g = Convert.ToInt32(m.Groups[1].Value, 16), u = Convert.ToInt32(m.Groups[3].Value, 16); g <= Convert.ToInt32(m.Groups[2].Value, 16); g++, u++)
                                map[g] = char.ConvertFromUtf32(u);
                var parser = new PdfContentParser(new PrTokeniser(content));
                var operands = new List<PdfObject>();
                while (parser.Parse(operands).Count > 0)
                    switch (operands[operands.Count - 1].ToString())
                    {
                        case "Tj": case "'": case "\"": Show(operands[operands.Count - 2]); break;
                        case "TJ": foreach (var o in ((PdfArray)operands[0]).ArrayList) Show(o); break;
                        case "Do":
                            if (PdfReader.GetPdfObject(resources.GetAsDict(PdfName.Xobject)?.Get((PdfName)operands[0])) is PrStream form && PdfName.Form.Equals(form.GetAsName(PdfName.Subtype)))
                                Walk(form.GetAsDict(PdfName.Resources), PdfReader.GetStreamBytes(form));
                            break;
                    }
            }
            Walk(reader.GetPageN(page).GetAsDict(PdfName.Resources), reader.GetPageContent(page));
            return text.ToString();
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        static extern int symlink(string target, string link);

        // The reports name their fonts by Windows paths (c:\windows\fonts\msgothic.ttc), which Mono
        // takes as relative to the working folder: checked by that literal name, opened with "/"
        // for "\". A Japanese TrueType collection of this machine (fonts-wqy-microhei) is linked
        // under both names, and as the exam reports' C:\Windows\Fonts\HGRGM.TTC.
        static void WindowsFont()
        {
            const string font = "/usr/share/fonts/truetype/wqy/wqy-microhei.ttc";
            Assert.True(File.Exists(font), "the PDF reports need a Japanese font: " + font);
            foreach (string name in new[] { @"c:\windows\fonts\msgothic.ttc", @"C:\Windows\Fonts\HGRGM.TTC" })
            {
                if (File.Exists(name)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(name.Replace('\\', '/')));
                symlink(font, name.Replace('\\', '/'));
                symlink(font, name);
            }
        }

        // The values in a range of a written workbook's sheet, row by row, numbers to one decimal,
        // empty cells left out.
        static string Cells(string file, string sheet, string range)
        {
            using (var p = new OfficeOpenXml.ExcelPackage(new FileInfo(file)))
            {
                var ws = p.Workbook.Worksheets[sheet];
                var a = new OfficeOpenXml.ExcelAddress(range);
                var values = from r in Enumerable.Range(a.Start.Row, a.Rows)
                             from c in Enumerable.Range(a.Start.Column, a.Columns)
                             let v = ws.Cells[r, c].Value
                             select Convert.ToString(v is double d ? Math.Round(d, 1) : v);
                return string.Join(" ", values.Where(v => v != ""));
            }
        }

        // ReportCreatorBL's as the output window lists and makes the standard reports of a scored test of three
        // students (10, 5 and 0 points of 10: 問1 right for the first two, 問2 right for the
        // first and left blank by the third), each from its shipped setting. The workbooks hold
        // the counts, averages, rates, ranks, bands and marks of those scores and list nobody
        // as absent; the individual report (PDF) has a page a student with the name, full marks
        // and score, and the test's average, count, top and bottom; the scoring-result PDF has a
        // page a student, marked by the student's number and name.
        [Fact]
        public void ShippedReportsOfAScoredTest()
        {
            WindowsFont();
            // The students' sheet images (ImageFile 1.jpg … 3.jpg) the scoring-result PDF shows: PNG
            // data under those names, as libgdiplus writes JPEGs without the resolution the PDF reads.
            string images = Path.Combine(f.Dir, ConfigControler.GetAppConfigValue("CurrentSaveDirectoryName", ""), ScoredTestFixture.TestID.ToString(), "Image");
            Directory.CreateDirectory(images);
            for (int s = 1; s <= 3; s++)
                using (var sheet = new System.Drawing.Bitmap(210, 297))
                {
                    sheet.SetResolution(100, 100);
                    sheet.Save(Path.Combine(images, s + ".jpg"), System.Drawing.Imaging.ImageFormat.Png);
                }
            string output = Path.Combine(f.Dir, "out");
            Assert.Equal(new[] { "個人成績表", "成績一覧表", "成績概要", "得点度数分布表", "問題別正答率・識別指数表", "問題別選択肢別解答率表", "正誤表・SP表", "未受験者一覧", "採点結果PDF" },
                MakeShippedReports(output));

            string Book(string report) => Path.Combine(output, "小テスト_" + report + ".xlsx");
            Assert.Equal("全体 3 5 0.5 4.1 10 0", Cells(Book("成績一覧表"), "全体", "A8:G8"));
            Assert.Equal("0001 生徒1 10 1 1 62.2 0002 生徒2 5 0.5 2 50 0003 生徒3 0 0 3 37.8", Cells(Book("成績一覧表"), "全体", "A12:G14"));
            Assert.Equal("全体 3 5 0.5 4.1 10 0", Cells(Book("成績概要"), "成績概要", "B8:H8"));
            Assert.Equal("3 5 10 0 4.1", Cells(Book("得点度数分布表"), "全体", "C4:G4"));
            Assert.Equal("5～ 2 0～ 1", Cells(Book("得点度数分布表"), "全体", "A9:B10"));
            Assert.Equal("問1 完全一致 2 66.7 1 33.3 0 0 1 問2 完全一致 1 33.3 1 33.3 1 33.3 1", Cells(Book("問題別正答率・識別指数表"), "全体", "A8:K9"));
            Assert.Equal("人数 2 2 1 0 0", Cells(Book("問題別選択肢別解答率表"), "全体", "C6:Q6"));
            Assert.Equal("人数 1 1 1 1 0", Cells(Book("問題別選択肢別解答率表"), "全体", "C9:Q9"));
            Assert.Equal("0001 生徒1 10 1 ○ ○ 0002 生徒2 5 2 ○ × 0003 生徒3 0 3 × × 正解者数 2 1", Cells(Book("正誤表(SP表)"), "正誤表（全体）", "A6:F9"));
            Assert.Equal("小テスト", Cells(Book("未受験者一覧"), "全体", "A1:C9").Split(' ')[0]);
            Assert.Equal("", Cells(Book("未受験者一覧"), "全体", "A4:C9"));

            var reader = new PdfReader(Path.Combine(output, "小テスト_個人成績表.pdf"));
            Assert.Equal(3, reader.NumberOfPages);
            foreach (var (page, score) in new[] { (1, 10), (2, 5), (3, 0) })
                Assert.Equal($"2024年4月1日000{page}番 氏名 : 生徒{page}科目名満点得点小テスト10{score}平均点受験者数最高点最低点5.03100", PageText(reader, page));
            var scoring = new PdfReader(Path.Combine(output, "小テスト_採点結果.pdf"));
            Assert.Equal(3, scoring.NumberOfPages);
            Assert.Equal(new[] { "0001 生徒1", "0002 生徒2", "0003 生徒3" }, SimpleBookmark.GetBookmark(scoring).Select(b => b["Title"]));
        }

        // The exam (試験) over the scored test, its reports listed and made as the output window
        // does for an exam: the exam's own reports over its tests (the students' scores, ranks
        // and deviations in the overall tables; a cover page a student with the test's score),
        // and the test's reports in a folder of its own.
        [Fact]
        public void ShippedReportsOfAnExam()
        {
            // The program starts from its own folder: the personal report's blank page is Components/nullPage.pdf there.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(ReportTests).Assembly.Location));
            WindowsFont();
            string output = Path.Combine(f.Dir, "exam");
            Assert.Equal(new[] { "個人成績表", "個人成績表表紙のみ", "成績一覧表", "成績概要", "得点度数分布表", "問題別正答率・識別指数表", "問題別選択肢別解答率表", "正誤表・SP表", "未受験者一覧", "得点総合成績表", "順位総合成績表", "偏差値総合成績表" },
                MakeShippedReports(output, ScoredTestFixture.ExamID));

            Assert.Equal("0001 生徒1 10 0002 生徒2 5 0003 生徒3 0", Cells(Path.Combine(output, "前期_得点総合成績表.xlsx"), "全体", "A7:C9"));
            Assert.Equal("1 2 3", Cells(Path.Combine(output, "前期_順位総合成績表.xlsx"), "全体", "C7:C9"));
            Assert.Equal("62.2 50 37.8", Cells(Path.Combine(output, "前期_偏差値総合成績表.xlsx"), "全体", "C7:C9"));
            Assert.Equal("0001 生徒1 10 1 1 62.2 0002 生徒2 5 0.5 2 50 0003 生徒3 0 0 3 37.8", Cells(Path.Combine(output, "小テスト", "小テスト_成績一覧表.xlsx"), "全体", "A12:G14"));
            var covers = new PdfReader(Path.Combine(output, "前期_個人成績表表紙のみ.pdf"));
            // Student 1's cover and two tests, a blank page to print double-sided, then the others' cover and test.
            var personal = new PdfReader(Path.Combine(output, "前期_個人成績表.pdf"));
            Assert.Equal(8, personal.NumberOfPages);
            Assert.Equal("", PageText(personal, 4));
            foreach (var (page, score) in new[] { (1, 10), (2, 5), (3, 0) })
                Assert.Contains($"番 氏名 : 生徒{page}2024年4月1日教科・科目別結果教科名科目名配点得点①小テスト小テスト10{score}", PageText(covers, page));
        }

        // A test made inside an exam with the exam's own テスト作成 is a subject (教科): the output
        // window lists the test's reports for it, and its results list holds its one student's score.
        [Fact]
        public void ShippedReportsOfATestMadeInsideAnExam()
        {
            string output = Path.Combine(f.Dir, "subject");
            Assert.Equal(new[] { "個人成績表", "成績一覧表", "成績概要", "得点度数分布表", "問題別正答率・識別指数表", "問題別選択肢別解答率表", "正誤表・SP表", "未受験者一覧", "採点結果PDF" },
                MakeShippedReports(output, ScoredTestFixture.Test2ID, "成績一覧表"));
            Assert.Equal("0001 生徒1 0 0 1 50", Cells(Path.Combine(output, "小テスト2_成績一覧表.xlsx"), "全体", "A12:G14"));
        }

        // The exam's right/wrong (SP) report when its first test (小テスト) has nobody attending (its
        // sheets read with numbers not in the name list): that test fails, and the next test
        // (小テスト2, student 1) still gets its report in its own folder.
        [Fact]
        public void ExamSPReportGoesOnPastATestWithoutAttendees()
        {
            void Numbers(string prefix)
            {
                for (int s = 1; s <= 3; s++)
                    Sql($"UPDATE ScannedDataCell SET cellValue = '{prefix}{s}' WHERE imageFileOrderNumber = {s} AND groupID = 1");
            }
            string output = Path.Combine(f.Dir, "examSP");
            Numbers("009");
            try { MakeShippedReports(output, ScoredTestFixture.ExamID, "正誤表・SP表", false); }
            finally { Numbers("000"); }
            Assert.True(File.Exists(Path.Combine(output, "小テスト2", "小テスト2_正誤表(SP表).xlsx")));
        }

        // A custom report's discrimination index of 問1 (a template cell's method, called as the
        // report does through OutputReport): of the three students the upper quarter (rank ≤ 0.75)
        // is empty and the lower (rank ≥ 2.25) is student 3, who got 問1 wrong, so 0 - 0 = 0; a
        // wrong answer in the lower quarter leaves that student uncounted, as in the upper one.
        [Fact]
        public void CustomReport_DiscriminationIndexWithAWrongAnswerInTheLowerQuarter()
        {
            var units = new DataunitEntity(f.Scanned, BaseDAO.DBType.SQLite);
            using (var report = new OutputReport(f.Scanned, ScoredTestFixture.TestID, f.Sheet, BaseDAO.DBType.SQLite, new Dictionary<long, string> { { ScoredTestFixture.TestID, f.Dir } },
                ScoredTestFixture.TestID, f.SheetInfo, BaseDAO.DBType.SQLite, Path.Combine(f.Dir, "CustomSetting", "sheet"), ScoredTestFixture.TestID, units, null))
            {
                var argument = Argument(("テスト", "テスト1"), ("QuestionNumber", "1"));
                Assert.Equal("0", report.callUpTargetMethod("GetDiscriminationIndex_Test_SameFolder_SameTestName", new object[] { argument }));
            }
        }

        // A custom exam report's standard deviation over both its tests (two argument rows,
        // テスト1 and テスト2): the students' totals 10 + 0, 5 and 0 around the summed average 5
        // give sqrt(50 / 3) ≈ 4.1, each examinee's id written into every row.
        [Fact]
        public void CustomReport_StandardDeviationOverTwoTests()
        {
            var units = new DataunitEntity(f.Scanned, BaseDAO.DBType.SQLite);
            using (var report = new OutputReport(f.Scanned, ScoredTestFixture.ExamID, f.Sheet, BaseDAO.DBType.SQLite, new Dictionary<long, string> { { ScoredTestFixture.TestID, f.Dir }, { ScoredTestFixture.Test2ID, f.Dir } },
                ScoredTestFixture.ExamID, f.SheetInfo, BaseDAO.DBType.SQLite, Path.Combine(f.Dir, "CustomSetting", "sheet"), ScoredTestFixture.ExamID, units, null))
            {
                var argument = new DataTable();
                argument.Columns.Add("テスト");
                argument.Rows.Add("テスト1");
                argument.Rows.Add("テスト2");
                Assert.Equal(4.1, Math.Round((double)report.callUpTargetMethod("GetStandardDiviation_Test", new object[] { argument }), 1));
            }
        }

        // A custom report's S list (right/wrong marks in SP order) of 小テスト2 for student 2, who
        // has no sheet there: empty, as the errata list of that student, not an index error.
        [Fact]
        public void CustomReport_SPListOfAStudentWithoutData()
        {
            var units = new DataunitEntity(f.Scanned, BaseDAO.DBType.SQLite);
            using (var report = new OutputReport(f.Scanned, ScoredTestFixture.Test2ID, f.Sheet, BaseDAO.DBType.SQLite, new Dictionary<long, string> { { ScoredTestFixture.Test2ID, f.Dir } },
                ScoredTestFixture.Test2ID, f.SheetInfo, BaseDAO.DBType.SQLite, Path.Combine(f.Dir, "CustomSetting", "sheet"), ScoredTestFixture.Test2ID, units, null))
            {
                var argument = Argument(("テスト", "テスト1"), ("ExamineeId", "2"));
                Assert.Empty((List<string>)report.callUpTargetMethod("GetErrataValueListForSP", new object[] { argument }));
            }
        }

        // The individual report's answer cell of a multiple-mark question (複数マークの合算, 完全一致半点)
        // for an examinee not on 小テスト2's roster (as when an exam's tests keep name lists of
        // their own), so without mark and errata rows there: the question's correct answer, as
        // GetCorrectAnswerForIndividualReport2 shows it.
        [Fact]
        public void CustomReport_MultipleMarkAnswerOfAStudentWithoutData()
        {
            void Type(int type) => Sql($"UPDATE QUESTIONTABLE SET SCORINGTYPE = {type} WHERE QUESTIONID = 6");
            var units = new DataunitEntity(f.Scanned, BaseDAO.DBType.SQLite);
            Type(7);
            try
            {
                using (var report = new OutputReport(f.Scanned, ScoredTestFixture.Test2ID, f.Sheet, BaseDAO.DBType.SQLite, new Dictionary<long, string> { { ScoredTestFixture.Test2ID, f.Dir } },
                    ScoredTestFixture.Test2ID, f.SheetInfo, BaseDAO.DBType.SQLite, Path.Combine(f.Dir, "CustomSetting", "sheet"), ScoredTestFixture.Test2ID, units, null))
                {
                    var argument = Argument(("テスト", "テスト1"), ("QuestionNumber", "1"), ("ExamineeId", "4"));
                    Assert.Equal(report.callUpTargetMethod("GetCorrectAnswerForIndividualReport2", new object[] { argument }), report.callUpTargetMethod("GetCorrectAnswerForIndividualReport", new object[] { argument }));
                }
            }
            finally { Type(0); }
        }

        // The read sheets under a folder whose one child, the exam 前期, has none of its own: its
        // tests' sheets (小テスト and 小テスト2) all the same.
        [Fact]
        public void ReadSheetsUnderAUnitWithoutItsOwn()
        {
            using (var factory = new ResultDataFactory(f.Scanned, 1, f.Sheet, BaseDAO.DBType.SQLite, new Dictionary<long, string>(), null))
                Assert.Equal(new[] { ScoredTestFixture.TestID, ScoredTestFixture.Test2ID }, factory.GetScannedDataEntityList().Select(s => s.parentDataUnitID).OrderBy(id => id));
        }

        // The lowest score of a year and class when the name list's keys are not 年/組/番号 (here
        // 番号 alone): 0, as the highest score gives, not decimal.MaxValue.
        [Fact]
        public void MinimumScoreOfAYearClassWithoutYearClassKeys()
        {
            using (var items = Items(ScoredTestFixture.TestID))
            {
                var argument = Argument(("テスト", "テスト1"), ("YearValue", "1"), ("ClassValue", "1"));
                Assert.Equal(0m, items.GetMaximumScore_TestxYearClass(argument));
                Assert.Equal(0m, items.GetMinimumScore_TestxYearClass(argument));
            }
        }

        // The individual report's cells of 問1 for an examinee without mark and errata rows in 小テスト
        // (not on its roster): no answer; not correct, so the answer is coloured, and as 2 of 3 got
        // it right, the correct rate too.
        [Fact]
        public void CustomReport_AnswerCellsOfAStudentWithoutData()
        {
            using (var items = Items(ScoredTestFixture.TestID))
            {
                var argument = Argument(("テスト", "テスト1"), ("QuestionNumber", "1"), ("ExamineeId", "4"));
                Assert.Equal("", items.GetExamineeAnswerForIndividualReport(argument));
                Assert.Equal("True", items.GetDrawBackColorForIndividualReport_Answer(argument));
                Assert.Equal("True", items.GetDrawBackColorForIndividualReport_CorrectAnswerRate(argument));
            }
        }

        // The SP lists of 小テスト when 問1 is unused (its scoring type reset to none), which the
        // counts and values leave out: 問2 alone, with its number, right once, student 1's ○.
        [Fact]
        public void CustomReport_SPListsWithAnUnusedQuestion()
        {
            Sql("UPDATE QUESTIONTABLE SET SCORINGTYPE = -1 WHERE QUESTIONID = 1");
            try
            {
                using (var items = Items(ScoredTestFixture.TestID))
                {
                    var argument = Argument(("テスト", "テスト1"), ("ExamineeId", "1"));
                    Assert.Equal(new[] { "2" }, items.GetQuestionNumberListForSP(argument));
                    Assert.Equal(new[] { "○" }, items.GetErrataValueListForSP(argument));
                }
            }
            finally { Sql("UPDATE QUESTIONTABLE SET SCORINGTYPE = 0 WHERE QUESTIONID = 1"); }
        }

        ReportItemCreator Items(long unit) => new ReportItemCreator(f.Scanned, unit, f.Sheet, BaseDAO.DBType.SQLite, new Dictionary<long, string> { { unit, f.Dir } },
            f.SheetInfo, BaseDAO.DBType.SQLite, Path.Combine(f.Dir, "CustomSetting", "sheet"), unit, new DataunitEntity(f.Scanned, BaseDAO.DBType.SQLite), null);

        // A report method's argument: one row of the named columns.
        static DataTable Argument(params (string column, string value)[] cells)
        {
            var argument = new DataTable();
            foreach (var c in cells) argument.Columns.Add(c.column);
            argument.Rows.Add(cells.Select(c => (object)c.value).ToArray());
            return argument;
        }

        // Changes the fixture's read data in place; a test puts it back before it ends.
        void Sql(string statement)
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection(f.Scanned.Split(';')[0]))
            {
                conn.Open();
                using (var cmd = new System.Data.SQLite.SQLiteCommand(statement, conn)) cmd.ExecuteNonQuery();
            }
        }

        static readonly string Exists = ResultDatasetCreator.GetColumnName_ExistsExamineeData();

        // The report settings name attributes as 属性1, 属性2 … : the name-list columns after 氏名
        // (key properties and 氏名 come first); 属性値n is the n-th value of that attribute.
        [Fact]
        public void ArgumentConverter_NumberedAttributesAndValues()
        {
            var examinee = new DataTable();
            foreach (var c in new[] { "ID", "PARENTID", "番号p", "氏名p", "性別p", "組p" }) examinee.Columns.Add(c);
            var none = new List<Definition.NamelistEntity>();

            Assert.Equal("性別", ArgumentConverter.ConvertNamelistProperty("属性1", none, examinee));
            Assert.Equal("組", ArgumentConverter.ConvertNamelistProperty("属性2", none, examinee));
            Assert.Equal("", ArgumentConverter.ConvertNamelistProperty("属性3", none, examinee));
            Assert.Equal("組", ArgumentConverter.ConvertNamelistProperty("組", none, examinee));
            Assert.Equal("", ArgumentConverter.ConvertNamelistProperty("住所", none, examinee));

            var values = new Dictionary<string, List<string>> { { "組", new List<string> { "A組", "B組" } } };
            Assert.Equal("B組", ArgumentConverter.ConvertNamelistPropertyValue("属性値2", "組", values));
            Assert.Equal("", ArgumentConverter.ConvertNamelistPropertyValue("属性値3", "組", values));
            Assert.Equal("A組", ArgumentConverter.ConvertNamelistPropertyValue("A組", "組", values));
        }

        // Correct and wrong counts of a two-cell question from the errata table: all cells True is
        // right, all False is wrong, some True is partly right (counted by the dictionary); rows
        // without scanned data, with a blank cell or a partial mark ("Neither") count nowhere.
        [Fact]
        public void CorrectAnswerCount_RightWrongAndPartial()
        {
            var errata = new DataTable();
            errata.Columns.Add("ID", typeof(long));
            errata.Columns.Add("1");
            errata.Columns.Add("2");
            errata.Columns.Add(Exists, typeof(bool));
            errata.Rows.Add(1L, "True", "True", true);
            errata.Rows.Add(2L, "False", "False", true);
            errata.Rows.Add(3L, "True", "False", true);
            errata.Rows.Add(4L, "True", "", true);
            errata.Rows.Add(5L, "True", "Neither", true);
            errata.Rows.Add(6L, "True", "True", false);
            var cells = new List<string> { "1", "2" };
            var type = QuestionSettingEntity.ScoringTypeEnum.normal;

            Assert.Equal(1, CorrectAnswerCount.GetCorrectAnswerCount(errata, cells, true, type));
            Assert.Equal(1, CorrectAnswerCount.GetCorrectAnswerCount(errata, cells, false, type));
            var byRight = CorrectAnswerCount.GetCorrectCountDictionary(errata, cells);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { byRight[0], byRight[1], byRight[2] });
        }
    }
}
