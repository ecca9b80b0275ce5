using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonConfirmerUI;
using Definition;
using Xunit;
using static Definition.Enums;
using SQLite = Core.BaseDAO.DBType;

namespace MarkKun3.Tests
{
    // CommonConfirmerUI's confirming screens as the program opens them, over two sheets of data unit 100 read as
    // the read button does (the shipped layout set up for the unit, then FormReading, which saves the
    // images through SheetSaveDirectoryPathCreatorForScoring): sheet 1 read 番号 0001, 問1 "1" and a
    // double mark in 問2, sheet 2 read 番号 0009, "2" and "4" and 問5 blank; the rest read 1, 科目 数学. The name list of
    // subject 10 holds 番号 0001 (山田); test 100 asks 問1 = 1 and 問2 = 3, 5 points each. All of it
    // in the one data file, as the program keeps it.
    // The correction form reads RootSaveDirectoryPath (its string conversion patterns), and its
    // windows must not show while another class's tests wait for theirs: run apart.
    [Collection("RootSaveDirectoryPath")]
    public class ConfirmerUITests : IDisposable
    {
        static readonly string outDir = Path.GetDirectoryName(typeof(ConfirmerUITests).Assembly.Location);
        readonly string dir = Path.Combine(Path.GetTempPath(), "confirmerui_" + Guid.NewGuid().ToString("N"));
        readonly string scanned, sheetInfo;
        static readonly string[] Types = { ShippedSheet.Type };

        public ConfirmerUITests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "watch"));
            scanned = Copy("SCANNEDDATABOOK");
            sheetInfo = Copy("SHEETINFO");
            string readSetting = ShippedSheet.ReadSetting(dir, Path.Combine(dir, "watch"));
            Exec(scanned, "INSERT INTO DATAUNIT VALUES (10, 0, '数学', 5, 0), (100, 10, '第1回', 6, 0)");
            CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(Types, Cs(scanned), 100, Cs(sheetInfo), dir, SQLite.SQLite, SQLite.SQLite, false);
            Exec(scanned, "INSERT INTO NAMELISTPROPERTY VALUES (1, 10, 0, '番号', 'True', 4, 4, 'False', 'False', ''), (2, 10, 1, '氏名', 'False', 0, 0, 'False', 'False', '')",
                "INSERT INTO NAMELIST VALUES (1, 10, NULL)", "INSERT INTO NAMELISTATTRIBUTE VALUES (1, 10, 1, 1, '0001'), (2, 10, 1, 2, '山田')",
                "INSERT INTO QUESTIONTABLE (QUESTIONID, PARENTID, QUESTIONNAME, LISTNUMBER, SCORINGTYPE, CORRECT, SCORE, SCOREDOWN) VALUES (1, 100, '問1', 1, 0, '1', 5, 0), (2, 100, '問2', 2, 0, '3', 5, 0)");
            ShippedSheet.Draw(Cs(sheetInfo), Path.Combine(dir, "1.jpg"), "0001", "1", "3|4", "1", "1", "1", "数学");
            ShippedSheet.Draw(Cs(sheetInfo), Path.Combine(dir, "2.jpg"), "0009", "2", "4", "1", "1", "", "数学");
            using (var form = ReaderUITests.Read(new CommonReaderUI.FormReading(Cs(scanned), 100, readSetting, Cs(sheetInfo), dir, "第1回", dir,
                new SheetSaveDirectoryPathCreatorForScoring(), SQLite.SQLite, SQLite.SQLite, SQLite.SQLite), dir, 1, "1.jpg", "2.jpg"))
                ((Button)form.Controls.Find("btnExit", true)[0]).PerformClick();
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        string Copy(string template)
        {
            string path = Path.Combine(dir, template + ".SSDATA");
            File.Copy(Path.Combine(outDir, "Components", template + ".SSDATA"), path);
            return path;
        }

        static string Cs(string path) => "Data Source=" + path + ";Cache=Shared;PRAGMA journal_mode=WAL;";

        static void Exec(string path, params string[] sqls)
        {
            using (var conn = new SQLiteConnection("Data Source=" + path + ";Pooling=False"))
            {
                conn.Open();
                foreach (var sql in sqls)
                    using (var cmd = new SQLiteCommand(sql, conn)) cmd.ExecuteNonQuery();
            }
        }

        // A private field or handler of the form, or of the form it extends.
        static MemberInfo Member(object form, string name)
        {
            for (var type = form.GetType(); ; type = type.BaseType)
            {
                var member = type.GetMember(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly).FirstOrDefault();
                if (member != null) return member;
            }
        }

        static T Get<T>(object form, string field) => (T)((FieldInfo)Member(form, field)).GetValue(form);

        static void Invoke(object form, string handler, params object[] args) => ((MethodInfo)Member(form, handler)).Invoke(form, args);

        // The grid row of a read sheet (the scoring grid starts with the answer and score rows).
        static DataGridViewRow Row(DataGridView grid, int sheetOrderNumber) =>
            grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToInt32(r.Cells["sheetOrderNumber"].Value) == sheetOrderNumber);

        // Double-clicks a cell of the confirming form's grid; the correction form it opens gets
        // `value` in its text box and its OK pressed, from a timer while the grid waits on it.
        static void Correct(FormCorrecting form, int sheetOrderNumber, string column, string value)
        {
            var grid = Get<DataGridView>(form, "dgvScannedData");
            bool done = false;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<FormCorrectCellValue>().FirstOrDefault(f => f.Visible);
                if (done || dialog == null) return;
                done = true;
                Core.FormControler.GetControlFromChildren<TextBox>(Get<Panel>(dialog, "pnlCorrect")).First().Text = value;
                Invoke(dialog, "btnOK_Click", dialog, EventArgs.Empty);
            };
            timer.Start();
            try { Invoke(form, "dgvScannedData_CellDoubleClick", grid, new DataGridViewCellEventArgs(grid.Columns[column].Index, Row(grid, sheetOrderNumber).Index)); }
            finally { timer.Dispose(); }
        }

        // The confirming form as the question-setting window opens it after reading the answer and
        // score sheets: one row for each, a value corrected through the correction form shows in
        // the grid and is saved to the scanned data when the form is committed.
        [Fact]
        public void AnswerSheets_ValueCorrectedThroughTheCorrectionForm_IsSavedOnCommit()
        {
            Exec(scanned, "UPDATE ImageFile SET sheetImageType = 5");
            using (var form = new FormCorrecting(100, "第1回", Cs(scanned), Cs(sheetInfo), "", dir, Types, dir, readSheettype.ansAndScoreSheets, SQLite.SQLite, SQLite.SQLite))
            {
                form.Show();
                var grid = Get<DataGridView>(form, "dgvScannedData");
                Assert.Equal(2, grid.Rows.Count);

                Correct(form, 2, "番号", "0002");
                Assert.Equal("0002", Row(grid, 2).Cells["番号"].Value);

                Invoke(form, "btnCommit_Click", form, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            Assert.Equal("0002", ScannedDataEntityUseDataUnit.CreateScannedDataEntity(Cs(scanned), 100, SQLite.SQLite).GetScannedDataCell(2, "番号")["cellValue"]);
        }

        // The data check as the main window opens it (CorrectData: the test, its sheet type, the read
        // sheet type normal) over the examinees' sheets: it counts the double mark in 問2 and the blank
        // 問5 (a marked subject is no error); the next error is the double mark; the answer corrected there, over the image the read saved, is saved on
        // commit and the score follows it.
        [Fact]
        public void DataCheck_DoubleMarkCorrectedAtTheNextError_IsSavedAndScored()
        {
            Func<decimal> score = () => Convert.ToDecimal(ScoringResultIF.DisplayDtCreatorIF.CreateDisplayDt(100, 10, SheetInfoEntity.CreateSheetInfoEntity(Cs(sheetInfo), dir, Types, SQLite.SQLite),
                ShippedSheet.Type, Cs(scanned), SQLite.SQLite, dir, Cs(scanned), SQLite.SQLite, Cs(scanned), SQLite.SQLite, "0|0|1", null).Select("氏名 = '山田'")[0]["得点"]);
            Assert.Equal(5m, score());
            using (var form = new FormCorrecting(100, "第1回", Cs(scanned), Cs(sheetInfo), "", dir, Types, dir, readSheettype.normal, SQLite.SQLite, SQLite.SQLite))
            {
                form.Show();
                var grid = Get<DataGridView>(form, "dgvScannedData");
                Assert.Equal("2", Get<TextBox>(form, "tbxErrorCount").Text);
                Invoke(form, "btnNextError_Click", form, EventArgs.Empty);
                Assert.Equal(Row(grid, 1).Cells["問2"], grid.CurrentCell);

                Correct(form, 1, "問2", "3");
                Invoke(form, "btnCommit_Click", form, EventArgs.Empty);
            }
            Assert.Equal("3", ScannedDataEntityUseDataUnit.CreateScannedDataEntity(Cs(scanned), 100, SQLite.SQLite).GetScannedDataCell(1, "問2")["cellValue"]);
            Assert.Equal(10m, score());
        }

        // The data check's 空欄エラー button: the blank 問5 of sheet 2 is shown cut from the image
        // the read saved.
        [Fact]
        public void DataCheck_BlankErrors_ShowTheirImages()
        {
            using (var form = new FormCorrecting(100, "第1回", Cs(scanned), Cs(sheetInfo), "", dir, Types, dir, readSheettype.normal, SQLite.SQLite, SQLite.SQLite))
            {
                form.Show();
                bool shown = false;
                var timer = new Timer { Interval = 50 };
                var until = DateTime.Now.AddSeconds(30);
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<FormCorrectNoMarkErrror>().FirstOrDefault(f => f.Visible);
                    if (dialog == null) return;
                    shown = ((PictureBox)Core.FormControler.GetControlFromChildren<PictureBox>(dialog).First()).Image != null;
                    if (shown || DateTime.Now > until) Invoke(dialog, "btnExit_Click", dialog, EventArgs.Empty);
                };
                timer.Start();
                try { Invoke(form, "btnNoMarkError_Click", form, EventArgs.Empty); }
                finally { timer.Dispose(); }
                Assert.True(shown);
            }
        }

        // The scoring confirmer as the digital-scoring window opens it: the examinee is named from
        // the name list and scored; a double mark corrected rescores the row, an answer emptied is
        // refused as a blank (no-mark) error and scores nothing, and the commit saves both.
        [Fact]
        public void Scoring_CorrectionRescoresAndEmptyAnswerIsABlankError()
        {
            using (var form = new FormCorrectingForDigitalScoring(100, "第1回", Cs(scanned), Cs(sheetInfo), "", dir, Types, dir, new System.Collections.Generic.List<long>(),
                SQLite.SQLite, SQLite.SQLite, 10, Cs(scanned), Cs(scanned), SQLite.SQLite, true, null, null, false, false))
            {
                form.Show();
                var grid = Get<DataGridView>(form, "dgvScannedData");
                var confirmer = Get<CommonConfirmerIF.CommonConfirmerIF>(form, "commonConfirmerIF");
                string score = CommonConfirmerIF.ScoringConfirmerIF.GetScoreColumnName();
                Assert.Equal("山田", Row(grid, 1).Cells[CommonConfirmerIF.ScoringConfirmerIF.GetShimeiColumnName()].Value);
                Assert.Equal(5m, Convert.ToDecimal(Row(grid, 1).Cells[score].Value));

                Correct(form, 1, "問2", "3");
                Assert.Equal("3", Row(grid, 1).Cells["問2"].Value);
                Assert.Equal(10m, Convert.ToDecimal(Row(grid, 1).Cells[score].Value));
                Assert.Null(confirmer.GetCellError(1, "問2"));

                Correct(form, 1, "問1", "");
                Assert.Equal(ErrorJudgeType.noMarkError, confirmer.GetMarkErrorJudgeType(confirmer.GetCellError(1, "問1").MarkErrorNumber)[0].Item2);
                Assert.Equal(5m, Convert.ToDecimal(Row(grid, 1).Cells[score].Value));

                Invoke(form, "btnCommit_Click", form, EventArgs.Empty);
            }
            var saved = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(Cs(scanned), 100, SQLite.SQLite);
            Assert.Equal("3", saved.GetScannedDataCell(1, "問2")["cellValue"]);
            Assert.Equal("", saved.GetScannedDataCell(1, "問1")["cellValue"]);
        }

        // The name list the scoring correction shows (UcNamelist, as CorrectGroupCorrectPanelForScoring
        // builds it): a name typed into its search box with a bracket filters the list instead of
        // throwing.
        [Fact]
        public void NameList_SearchWithBracket_FiltersTheList()
        {
            var names = new DataTable();
            names.Columns.Add("番号", typeof(string));
            names.Columns.Add("氏名", typeof(string));
            names.Rows.Add("0001", "山田[太郎]");
            names.Rows.Add("0002", "佐藤");
            using (var form = new Form())
            {
                var list = new UcNamelist(names, Cs(scanned), null, false);
                form.Controls.Add(list);
                form.Show();
                var grid = (DataGridView)list.Controls.Find("dgvNameList", true)[0];
                ((TextBox)list.Controls.Find("tbxFilter", true)[0]).Text = "田[太";
                Assert.Equal(new[] { "0001" }, grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells["番号"].Value).ToArray());
            }
        }
    }
}
