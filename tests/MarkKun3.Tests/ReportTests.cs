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

        // A report as the output window makes one: its definition folder (argument.xml naming the
        // built-in creator, the settings naming the method and template), the chosen examinees and
        // options two folders above the custom sheet folder, then CreateReportIF.CreateReport.
        string MakeReport(string method, string template, Action<string> makeTemplate = null)
        {
            string dir = Path.Combine(f.Dir, method), output = Path.Combine(dir, "out");
            Directory.CreateDirectory(output);
            File.WriteAllText(Path.Combine(dir, "argument.xml"), "<NewDataSet><outPutFileTypes><outPutFileType>useOutPutCs</outPutFileType></outPutFileTypes></NewDataSet>");
            File.WriteAllText(Path.Combine(dir, "試験帳票テンプレート.xml"), $"<Setting><Header><TemplateFileName>{template}</TemplateFileName><OutputFileMethod>{method}</OutputFileMethod></Header></Setting>");
            makeTemplate?.Invoke(Path.Combine(dir, template));

            var names = new NamelistEntity(f.Scanned, ScoredTestFixture.TestID, (DataTable)null, BaseDAO.DBType.SQLite).DisplayNamelistDt.Copy();
            names.Columns.Add("checkCol");
            foreach (DataRow r in names.Rows) r["checkCol"] = true;
            names.WriteXml(Path.Combine(f.Dir, "outPutsetting.xml"), XmlWriteMode.WriteSchema, true);
            var choice = new DataSet();
            foreach (var t in new[] { "choiceOutPut", "choiceGraphOutPut", "choicePrintOutPut" }) { var dt = choice.Tables.Add(t); dt.Columns.Add("checkCol"); dt.Columns.Add("itemName"); }
            foreach (var item in new[] { "平均点", "受験者数", "最高点", "最低点" }) choice.Tables["choiceOutPut"].Rows.Add("True", item);
            choice.Tables["choiceGraphOutPut"].Rows.Add("False", "グラフ出力");
            choice.Tables["choicePrintOutPut"].Rows.Add("True", "印刷");
            string choiceXml = Path.Combine(f.Dir, "choiceOutPutsetting.xml");
            choice.WriteXml(choiceXml);

            var units = new DataunitEntity(f.Scanned, BaseDAO.DBType.SQLite);
            Assert.True(ReportCreatorIF.CreateReportIF.CreateReport(f.Scanned, ScoredTestFixture.TestID, f.Sheet, units, BaseDAO.DBType.SQLite,
                new Dictionary<long, string> { { ScoredTestFixture.TestID, f.Dir } }, ScoredTestFixture.TestID, "", dir, f.SheetInfo, BaseDAO.DBType.SQLite,
                Path.Combine(f.Dir, "CustomSetting", "sheet"), choiceXml, "app", null, null, null, new System.Drawing.Point(0, 0), null, false, output));
            return output;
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
        // under both names.
        static void WindowsFont()
        {
            const string font = "/usr/share/fonts/truetype/wqy/wqy-microhei.ttc", name = @"c:\windows\fonts\msgothic.ttc";
            Assert.True(File.Exists(font), "the PDF reports need a Japanese font: " + font);
            if (File.Exists(name)) return;
            Directory.CreateDirectory("c:/windows/fonts");
            symlink(font, "c:/windows/fonts/msgothic.ttc");
            symlink(font, name);
        }

        // 056 through CreateReportIF as the output window calls it, on a scored test of three
        // students (10, 5 and 0 points of 10): the results list (xlsx) holds the summary and each
        // student's score, rate, rank and standard score; the individual report (PDF) has a page a
        // student with the name, full marks and score, and the test's average, count, top and bottom.
        [Fact]
        public void ResultsListAndIndividualReportOfAScoredTest()
        {
            string list = MakeReport("createResultsList_Test", "list.xlsx", path =>
            {
                using (var p = new OfficeOpenXml.ExcelPackage())
                {
                    p.Workbook.Worksheets.Add("全体"); p.Workbook.Worksheets.Add("tmp");
                    p.SaveAs(new FileInfo(path));
                }
            });
            using (var p = new OfficeOpenXml.ExcelPackage(new FileInfo(Path.Combine(list, "小テスト_成績一覧表.xlsx"))))
            {
                var ws = p.Workbook.Worksheets["全体"];
                string Row(int r, params int[] cols) => string.Join(" ", cols.Select(c => Convert.ToString(ws.Cells[r, c].Value is double d ? Math.Round(d, 1) : ws.Cells[r, c].Value)));
                Assert.Equal("全体 3 5 0.5 10 0", Row(8, 1, 2, 3, 4, 6, 7));
                Assert.Equal(new[] { "1 生徒1 10 1 1 62.2", "2 生徒2 5 0.5 2 50", "3 生徒3 0 0 3 37.8" }, new[] { 12, 13, 14 }.Select(r => Row(r, 1, 2, 4, 5, 6, 7)));
            }

            WindowsFont();
            string person = MakeReport("createPersonalReport_Test", "IsNotExists");
            var reader = new PdfReader(Path.Combine(person, "小テスト_個人成績表.pdf"));
            Assert.Equal(3, reader.NumberOfPages);
            foreach (var (page, score) in new[] { (1, 10), (2, 5), (3, 0) })
                Assert.Equal($"2024年4月1日{page}番 氏名 : 生徒{page}科目名満点得点小テスト10{score}平均点受験者数最高点最低点5.03100", PageText(reader, page));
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
