using System;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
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
    // 006's confirming screens as the program opens them, over two read sheets of data unit 100
    // (layout T1: key column 番号, answers Q1 and Q2 written in): sheet 1 read 番号 1, "1" and blank,
    // sheet 2 read 番号 9, "2" and "4". The name list of subject 10 holds 番号 1 (山田); test 100
    // asks Q1 = 1 and Q2 = 3, 5 points each. All of it in the one data file, as the program keeps it.
    // The correction form reads RootSaveDirectoryPath (its string conversion patterns), and its
    // windows must not show while another class's tests wait for theirs: run apart.
    [Collection("RootSaveDirectoryPath")]
    public class ConfirmerUITests : IDisposable
    {
        static readonly string outDir = Path.GetDirectoryName(typeof(ConfirmerUITests).Assembly.Location);
        readonly string dir = Path.Combine(Path.GetTempPath(), "confirmerui_" + Guid.NewGuid().ToString("N"));
        readonly string scanned, sheetInfo;

        public ConfirmerUITests()
        {
            Directory.CreateDirectory(dir);
            scanned = Copy("SCANNEDDATABOOK");
            sheetInfo = Copy("SHEETINFO");
            Exec(sheetInfo, ShippedSheet.Remove);
            Exec(sheetInfo, "INSERT INTO Sheet VALUES (1, 'T1', '', '', 1, 1)", "INSERT INTO OptionValue VALUES (1, 65536, 1, 'SHEET_APP', '1')",
                "INSERT INTO SheetPage (ID, sheetID, width, height, sheetAngle, identifier, pageNumber) VALUES (1, 1, 210, 297, 0, 'P1', 1)",
                "INSERT INTO MarkCategory (ID, markCategoryName, displayName, sheetPageID, readType, orderNumber, markFormat, correctType, markGroupType) VALUES (1, '番号', '番号', 1, 0, 0, '', 1, 1), (2, 'Q1', 'Q1', 1, 0, 1, '', 1, 2), (3, 'Q2', 'Q2', 1, 0, 2, '', 1, 2)",
                "INSERT INTO Part VALUES (1, 0, 10, 0, 30, 5, 0, 0, 120, 20), (2, 0, 10, 10, 30, 5, 0, 0, 120, 20), (3, 0, 10, 20, 30, 5, 0, 0, 120, 20)",
                "INSERT INTO Map_MarkCategory_Part VALUES (1, 1, 1), (2, 2, 1), (3, 3, 1)",
                "INSERT INTO AdjustPoint VALUES (1, 5, 5, 0, 0), (2, 205, 5, 0, 0), (3, 5, 292, 0, 0), (4, 205, 292, 0, 0)",
                "INSERT INTO Map_SheetPage_AdjustPoint VALUES (1, 1), (1, 2), (1, 3), (1, 4)");
            Exec(scanned, "INSERT INTO ScannedDataPage VALUES (1, 1, 'T1', 'P1', 1, 1, 210, 297, 0)",
                "INSERT INTO ImageFile (imageFileOrderNumber, sheetOrderNumber, scannedDataPageID, pageNumber, fileName, identifierValue, readErrorType, sheetImageType) VALUES (1, 1, 1, 1, 'a.png', 'P1', 0, 1), (2, 2, 1, 1, 'b.png', 'P1', 0, 1)",
                "INSERT INTO ImageAdjustPoint (imageFileOrderNumber, adjustPointID, X, Y) VALUES (1, 1, 10, 10), (1, 2, 390, 10), (1, 3, 10, 550), (1, 4, 390, 550), (2, 1, 10, 10), (2, 2, 390, 10), (2, 3, 10, 550), (2, 4, 390, 550)",
                "INSERT INTO CorrectGroup VALUES (1, 1, 1, '番号', 0, 'True'), (2, 1, 1, 'Q1', 1, 'False'), (3, 1, 1, 'Q2', 2, 'False')",
                "INSERT INTO Groups (groupID, scannedDataPageID, sheetID, displayName, markGroupType, readType, correctType, correctGroupID, orderNumber, isKey) VALUES (1, 1, 1, '番号', 1, 0, 1, 1, 0, 'True'), (2, 1, 1, 'Q1', 2, 0, 1, 2, 1, 'False'), (3, 1, 1, 'Q2', 2, 0, 1, 3, 2, 'False')",
                "INSERT INTO MarkCategory (markCategoryID, groupID, sheetPageID, markCategoryName, displayName, readType, orderNumber, markFormat, correctType, markGroupType) VALUES (1, 1, 1, '番号', '番号', 0, 0, '', 1, 1), (2, 2, 1, 'Q1', 'Q1', 0, 1, '', 1, 2), (3, 3, 1, 'Q2', 'Q2', 0, 2, '', 1, 2)",
                "INSERT INTO ScannedDataCell VALUES (1, 1, '1', 0), (1, 2, '1', 0), (1, 3, '', 0), (2, 1, '9', 0), (2, 2, '2', 0), (2, 3, '4', 0)",
                // the rows belong to data unit 100: the page (16), the images (32) and the correct groups (64)
                "INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (16, 1, 'ParentDataUnitID', '100'), (32, 1, 'ParentDataUnitID', '100'), (32, 2, 'ParentDataUnitID', '100'), (64, 1, 'ParentDataUnitID', '100'), (64, 2, 'ParentDataUnitID', '100'), (64, 3, 'ParentDataUnitID', '100')",
                "INSERT INTO DATAUNIT VALUES (10, 0, '数学', 5, 0), (100, 10, '第1回', 6, 0)",
                "INSERT INTO NAMELISTPROPERTY VALUES (1, 10, 0, '番号', 'True', 1, 2, 'False', 'False', ''), (2, 10, 1, '氏名', 'False', 0, 0, 'False', 'False', '')",
                "INSERT INTO NAMELIST VALUES (1, 10, NULL)", "INSERT INTO NAMELISTATTRIBUTE VALUES (1, 10, 1, 1, '1'), (2, 10, 1, 2, '山田')",
                "INSERT INTO QUESTIONTABLE (QUESTIONID, PARENTID, QUESTIONNAME, LISTNUMBER, SCORINGTYPE, CORRECT, SCORE, SCOREDOWN) VALUES (1, 100, 'Q1', 1, 0, '1', 5, 0), (2, 100, 'Q2', 2, 0, '3', 5, 0)");
            // the sheet images, where the confirmer (T1) and the scoring confirmer (Image) look for them
            foreach (var folder in new[] { "T1", "Image" })
            {
                Directory.CreateDirectory(Path.Combine(dir, folder));
                foreach (var name in new[] { "a.png", "b.png" })
                    using (var bitmap = new Bitmap(400, 560))
                        bitmap.Save(Path.Combine(dir, folder, name), System.Drawing.Imaging.ImageFormat.Png);
            }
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
            using (var form = new FormCorrecting(100, "第1回", Cs(scanned), Cs(sheetInfo), "", dir, new[] { "T1" }, dir, readSheettype.ansAndScoreSheets, SQLite.SQLite, SQLite.SQLite))
            {
                form.Show();
                var grid = Get<DataGridView>(form, "dgvScannedData");
                Assert.Equal(2, grid.Rows.Count);

                Correct(form, 2, "番号", "2");
                Assert.Equal("2", Row(grid, 2).Cells["番号"].Value);

                Invoke(form, "btnCommit_Click", form, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            Assert.Equal("2", ScannedDataEntityUseDataUnit.CreateScannedDataEntity(Cs(scanned), 100, SQLite.SQLite).GetScannedDataCell(2, "番号")["cellValue"]);
        }

        // The data check as the main window opens it (CorrectData: the test, its sheet type, the read
        // sheet type normal) over the examinees' sheets, sheet 1 reading a double mark in Q2: the next
        // error is that cell; the answer corrected there is saved on commit and the score follows it.
        [Fact]
        public void DataCheck_DoubleMarkCorrectedAtTheNextError_IsSavedAndScored()
        {
            Exec(scanned, "UPDATE ScannedDataCell SET cellValue = '3|4' WHERE imageFileOrderNumber = 1 AND groupID = 3");
            Func<decimal> score = () => Convert.ToDecimal(ScoringResultIF.DisplayDtCreatorIF.CreateDisplayDt(100, 10, SheetInfoEntity.CreateSheetInfoEntity(Cs(sheetInfo), dir, new[] { "T1" }, SQLite.SQLite),
                "T1", Cs(scanned), SQLite.SQLite, dir, Cs(scanned), SQLite.SQLite, Cs(scanned), SQLite.SQLite, "0|0|1", null).Select("氏名 = '山田'")[0]["得点"]);
            Assert.Equal(5m, score());
            using (var form = new FormCorrecting(100, "第1回", Cs(scanned), Cs(sheetInfo), "", dir, new[] { "T1" }, dir, readSheettype.normal, SQLite.SQLite, SQLite.SQLite))
            {
                form.Show();
                var grid = Get<DataGridView>(form, "dgvScannedData");
                Invoke(form, "btnNextError_Click", form, EventArgs.Empty);
                Assert.Equal(Row(grid, 1).Cells["Q2"], grid.CurrentCell);

                Correct(form, 1, "Q2", "3");
                Invoke(form, "btnCommit_Click", form, EventArgs.Empty);
            }
            Assert.Equal("3", ScannedDataEntityUseDataUnit.CreateScannedDataEntity(Cs(scanned), 100, SQLite.SQLite).GetScannedDataCell(1, "Q2")["cellValue"]);
            Assert.Equal(10m, score());
        }

        // The scoring confirmer as the digital-scoring window opens it: the examinee is named from
        // the name list and scored; a blank answer typed in rescores the row, an answer emptied is
        // refused as a blank (no-mark) error and scores nothing, and the commit saves both.
        [Fact]
        public void Scoring_CorrectionRescoresAndEmptyAnswerIsABlankError()
        {
            using (var form = new FormCorrectingForDigitalScoring(100, "第1回", Cs(scanned), Cs(sheetInfo), "", dir, new[] { "T1" }, dir, new System.Collections.Generic.List<long>(),
                SQLite.SQLite, SQLite.SQLite, 10, Cs(scanned), Cs(scanned), SQLite.SQLite, true, null, null, false, false))
            {
                form.Show();
                var grid = Get<DataGridView>(form, "dgvScannedData");
                var confirmer = Get<CommonConfirmerIF.CommonConfirmerIF>(form, "commonConfirmerIF");
                string score = CommonConfirmerIF.ScoringConfirmerIF.GetScoreColumnName();
                Assert.Equal("山田", Row(grid, 1).Cells[CommonConfirmerIF.ScoringConfirmerIF.GetShimeiColumnName()].Value);
                Assert.Equal(5m, Convert.ToDecimal(Row(grid, 1).Cells[score].Value));

                Correct(form, 1, "Q2", "3");
                Assert.Equal("3", Row(grid, 1).Cells["Q2"].Value);
                Assert.Equal(10m, Convert.ToDecimal(Row(grid, 1).Cells[score].Value));
                Assert.Null(confirmer.GetCellError(1, "Q2"));

                Correct(form, 1, "Q1", "");
                Assert.Equal(ErrorJudgeType.noMarkError, confirmer.GetMarkErrorJudgeType(confirmer.GetCellError(1, "Q1").MarkErrorNumber)[0].Item2);
                Assert.Equal(5m, Convert.ToDecimal(Row(grid, 1).Cells[score].Value));

                Invoke(form, "btnCommit_Click", form, EventArgs.Empty);
            }
            var saved = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(Cs(scanned), 100, SQLite.SQLite);
            Assert.Equal("3", saved.GetScannedDataCell(1, "Q2")["cellValue"]);
            Assert.Equal("", saved.GetScannedDataCell(1, "Q1")["cellValue"]);
        }
    }
}
