/*
 * These tests drive the sheet-reading window much as the program's scanner flow does, each against
 * a fresh data folder under the temp path. The images are dropped into the window's watch folder,
 * and the message loop is pumped until the scan-count label reaches the expected total; the window
 * is then stopped or closed. Each test checks the window's counters, its result tree or its
 * closing, and then the cells that reading stored in the SQLite files. Every test clears the
 * SQLite pools before it deletes its folder, so that no pooled connection keeps the files open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonReaderIF;
using CommonReaderUI;
using Definition;
using Xunit;
using static Definition.Enums;

namespace MarkKun3.Tests
{
    /// <summary>
    /// The tests run the forms on the test thread itself and never start a message loop of their
    /// own; window events are handled only while Application.DoEvents or a dialog's loop is
    /// running.
    /// </summary>
    public class ReaderUITests
    {
        static readonly string outDir = Path.GetDirectoryName(typeof(ReaderUITests).Assembly.Location);

        /// <summary>
        /// A data folder as a new install makes it, set up for reading the shipped sheet as the
        /// program does (ScannedDataDefaultValueSetterIF); sheet.jpg is the scanned sheet (番号 0012,
        /// 問1 marked 2, 問2 blank, 問3 marked 1 and 3), blank.jpg a blank A4 page.
        /// </summary>
        static (string dir, string scanned, string readSetting, string sheetInfo) Folder()
        {
            // The "N" Guid format gives 32 hex digits with no dashes, so every run gets a folder
            // of its own, which the test removes at its end.
            string dir = Path.Combine(Path.GetTempPath(), "readerui" + Guid.NewGuid().ToString("N"));
            string watch = Path.Combine(dir, "watch");
            Directory.CreateDirectory(watch);
            // The custom folder has to exist because SetDefaultValue and FormReading both receive
            // it as the custom-sheet folder.
            Directory.CreateDirectory(Path.Combine(dir, "custom"));
            var scanned = ShippedSheet.Copy(dir, "SCANNEDDATABOOK");
            var readSetting = ShippedSheet.ReadSetting(dir, watch);
            var sheetInfo = ShippedSheet.Copy(dir, "SHEETINFO");
            // The copies of the scanned and sheet-info files have to exist first, because the
            // defaults for the shipped type are written into them.
            CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValue(new[] { ShippedSheet.Type }, scanned, sheetInfo, Path.Combine(dir, "custom"), Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite);

            // After the path, the values follow the order of ShippedSheet.Items; "1|3" stands for
            // the two marks on the fourth item.
            ShippedSheet.Draw(sheetInfo, Path.Combine(dir, "sheet.jpg"), "0012", "2", "", "1|3");
            // Pixels are millimetres × Dpi / 25.4, so the page is A4 at the sheet's resolution; at
            // 200 dpi, for example, 210 mm gives (int)1653.5 = 1653 and 297 mm gives 2338.
            using (var bmp = new Bitmap((int)(210 * ShippedSheet.Dpi / 25.4), (int)(297 * ShippedSheet.Dpi / 25.4)))
            {
                // The page is left plain white with no marks, so reading it fails, and test one
                // expects it in the error count.
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
                ShippedSheet.Jpeg(bmp, Path.Combine(dir, "blank.jpg"));
            }
            return (dir, scanned, readSetting, sheetInfo);
        }

        /// <summary>
        /// Opens the reading window as the program does; the scanner then puts the images in the
        /// watch folder one by one (each of sheetsEach sheets); once all are counted the window is stopped.
        /// </summary>
        static FormReading Read((string dir, string scanned, string readSetting, string sheetInfo) f, params string[] images) => Read(f, 1, images);

        /// <summary>
        /// This builds the window for the shipped sheet type without a data unit, and it saves
        /// under "save" in the test folder.
        /// </summary>
        static FormReading Read((string dir, string scanned, string readSetting, string sheetInfo) f, int sheetsEach, params string[] images) =>
            Read(new FormReading(f.scanned, f.readSetting, f.sheetInfo, Path.Combine(f.dir, "custom"), ShippedSheet.Type, Path.Combine(f.dir, "save"), new SheetSaveDirectoryPathCreator()), f.dir, sheetsEach, images);

        /// <summary>
        /// Each image is awaited before the next is dropped, so a slow read never lets two files
        /// arrive together.
        /// </summary>
        internal static FormReading Read(FormReading form, string dir, int sheetsEach, params string[] images)
        {
            form.Show();
            // lblScanCount shows the sheets processed so far, successes and errors both, and the
            // wait loop compares it with the running total.
            Label processed = (Label)form.Controls.Find("lblScanCount", true)[0];
            for (int i = 0; i < images.Length; i++)
            {
                // Dropped whole (copied beside, then moved in), as a scanner's finished file appears.
                File.Copy(Path.Combine(dir, images[i]), Path.Combine(dir, images[i] + ".part"));
                // The .part copy is made outside the watch folder, and only the move puts the
                // finished file under its real name.
                File.Move(Path.Combine(dir, images[i] + ".part"), Path.Combine(form.GetWatchFolderPath(), images[i]));
                // The 60-second cap stops the loop if the count never reaches its target; the
                // assertions that follow then fail instead of the test hanging.
                var until = DateTime.Now.AddSeconds(60);
                // For image i (counted from 0) the target is (i + 1) × sheetsEach; two
                // single-sheet images wait for "1" and then "2", and one two-page PDF with
                // sheetsEach 2 waits for "2". DoEvents lets the window's handlers run on this
                // thread.
                while (processed.Text != ((i + 1) * sheetsEach).ToString() && DateTime.Now < until) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            }
            ((Button)form.Controls.Find("btnStartStop", true)[0]).PerformClick();
            return form;
        }

        [Fact]
        public void FormReading_ReadsTheSheetInTheWatchFolder_AndShowsTheGroupResult()
        {
            var f = Folder();
            using (var form = Read(f, "sheet.jpg", "blank.jpg"))
            {
                // The marked sheet counts as normal and the blank page as an error, so the labels
                // and the fields agree at one each.
                Assert.Equal("1", form.Controls.Find("lblNormalCount", true)[0].Text);
                Assert.Equal("1", form.Controls.Find("lblErrorCount", true)[0].Text);
                Assert.Equal(1, form.totalSuccessCount);
                Assert.Equal(1, form.totalErrorCount);
                // The group's result: successes by sheet type, and each error image with its cause.
                var tree = (TreeView)form.Controls.Find("tvReadResult", true)[0];
                Assert.True(form.Controls.Find("ucReadResultPanel1", true)[0].Visible);
                Assert.Equal(new[] { "正常読み取り：1件", "読み取りエラー：1件" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(ShippedSheet.Type + "：1件", tree.Nodes[0].Nodes[0].Text);
                Assert.Equal("blank.jpg（補正点取得エラー）", tree.Nodes[1].Nodes[0].Text);
                ((Button)form.Controls.Find("btnExit", true)[0]).PerformClick();
                // Exit is accepted whether it disposes the window or only hides it.
                Assert.True(form.IsDisposed || !form.Visible);
            }

            // What the reader stored in the data folder's file.
            var scanned = ScannedDataEntity.CreateScannedDataEntity(f.scanned, Core.BaseDAO.DBType.SQLite);
            // Row 1 is the first sheet read. The two marks on the fourth item are stored as "*",
            // and the last two items, left undrawn, stay empty.
            Assert.Equal(new[] { "0012", "2", "", "*", "", "" }, ShippedSheet.Items.Select(item => scanned.GetScannedDataCell(1, item)["cellValue"].ToString()));
            // Pooled connections would keep the SQLite file open, and Directory.Delete would then
            // fail.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(f.dir, true);
        }

        // PDF turned on in the read-setting window (Tools menu); a PDF of two scanned sheets, one
        // a page, dropped in the watch folder is read as two sheets, stored in page order.
        [Fact]
        public void FormReading_ReadsThePagesOfAPdf_OncePdfIsTurnedOnInTheReadSetting()
        {
            var f = Folder();
            // The program makes the user settings file at its start; the read setting writes to it.
            bool hadUserConfig = File.Exists(Core.ConfigControler.GetUserConfigFilePath());
            Core.ConfigControler.CreateUserConfigFile();
            using (var setting = new CommonSettingUI.FormSetReadSetting(f.readSetting, Core.BaseDAO.DBType.SQLite, false))
            {
                setting.Show();
                ((CheckBox)setting.Controls.Find("chkReadPdfFile", true)[0]).Checked = true;
                ((Button)setting.Controls.Find("btnOK", true)[0]).PerformClick();
            }
            // PDF units are 1/72 inch, so 210 mm gives about 595.3 and 297 mm about 841.9, an A4
            // page; with zero margins an image can fill it.
            var page = new iTextSharp.text.Rectangle(210 / 25.4f * 72, 297 / 25.4f * 72);
            var pdf = new iTextSharp.text.Document(page, 0, 0, 0, 0);
            iTextSharp.text.pdf.PdfWriter.GetInstance(pdf, new FileStream(Path.Combine(f.dir, "sheets.pdf"), FileMode.Create));
            pdf.Open();
            // Only the number and the first item are drawn on this second sheet.
            ShippedSheet.Draw(f.sheetInfo, Path.Combine(f.dir, "sheet2.jpg"), "0345", "3");
            foreach (string sheet in new[] { "sheet.jpg", "sheet2.jpg" })
            {
                var image = iTextSharp.text.Image.GetInstance(File.ReadAllBytes(Path.Combine(f.dir, sheet)));
                // Each image is scaled to exactly the page size, so every Add fills one page, and
                // the two images give two pages.
                image.ScaleAbsolute(page.Width, page.Height);
                pdf.Add(image);
            }
            pdf.Close();

            // The single PDF yields two sheets, so the wait target is "2" rather than "1".
            using (var form = Read(f, 2, "sheets.pdf"))
            {
                Assert.Equal("2", form.Controls.Find("lblNormalCount", true)[0].Text);
                ((Button)form.Controls.Find("btnExit", true)[0]).PerformClick();
            }
            var scanned = ScannedDataEntity.CreateScannedDataEntity(f.scanned, Core.BaseDAO.DBType.SQLite);
            // Sheet order numbers 1 and 2 hold the first and second page's numbers, which shows
            // the pages are stored in page order.
            Assert.Equal(new[] { "0012", "0345" }, new[] { 1, 2 }.Select(s => scanned.GetScannedDataCell(s, "番号")["cellValue"]));
            if (!hadUserConfig) File.Delete(Core.ConfigControler.GetUserConfigFilePath());
            SQLiteConnection.ClearAllPools();
            Directory.Delete(f.dir, true);
        }

        // A new install: the test window lists the sheet SHEETINFO ships; two tests of it are each
        // set up and read as the read button does (defaults from the sheet, then FormReading on the
        // test), and each keeps its own values.
        [Fact]
        public void FormReading_TwoTestsOfTheShippedSheet_AreEachSetUpAndRead()
        {
            string dir = Path.Combine(Path.GetTempPath(), "readerui" + Guid.NewGuid().ToString("N")), custom = Path.Combine(dir, "custom");
            Directory.CreateDirectory(Path.Combine(dir, "watch"));
            string scanned = ShippedSheet.Copy(dir, "SCANNEDDATABOOK"), readSetting = ShippedSheet.ReadSetting(dir, Path.Combine(dir, "watch")), sheetInfo = ShippedSheet.Copy(dir, "SHEETINFO");
            // The SHEET_APP value from the app config is parsed as an integer and cast to the
            // enum; it selects which sheets the list offers, and Single requires that exactly one
            // is listed.
            var app = (Enums.SHEET_APP)int.Parse(Core.ConfigControler.GetAppConfigValue("SHEET_APP", ""));
            string type = CommonSettingIF.SelectScannedDataIF.GetCustomSheetsAndUseSheets(sheetInfo, custom, Core.BaseDAO.DBType.SQLite, app).Single()["type"].ToString();
            Assert.Equal(ShippedSheet.Type, type);
            var units = new DataunitEntity(scanned, Core.BaseDAO.DBType.SQLite);
            ShippedSheet.Draw(sheetInfo, Path.Combine(dir, "1.jpg"), "0012", "2", "", "1|3", "4", "1");
            ShippedSheet.Draw(sheetInfo, Path.Combine(dir, "2.jpg"), "0345", "3", "3", "3", "3", "3");
            var tests = new long[2];
            for (int t = 0; t < 2; t++)
            {
                // Each pass adds one test unit under parent 0 with the shipped sheet type, and
                // keeps its ID for the reads at the end.
                tests[t] = DataunitAndNamelistTests.AddUnit(ref units, 0, DataunitType.type3, "test" + t, "sheetType", type);
                // The unit's defaults are written before its window reads into it, as the read
                // button does.
                CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(new[] { type }, scanned, tests[t], sheetInfo, custom, Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite, false);
                // Each test saves to a folder of its own ("save0", "save1") and reads only its own
                // image.
                using (var form = Read(new FormReading(scanned, tests[t], readSetting, sheetInfo, custom, "test" + t, Path.Combine(dir, "save" + t), new SheetSaveDirectoryPathCreatorForScoring(),
                    Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite), dir, 1, (t + 1) + ".jpg"))
                {
                    Assert.Equal(1, form.totalSuccessCount);
                    ((Button)form.Controls.Find("btnExit", true)[0]).PerformClick();
                }
            }

            // This reads row 1 of the given test's scanned data, item by item, in
            // ShippedSheet.Items order.
            string[] Values(long test)
            {
                var read = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(scanned, test, Core.BaseDAO.DBType.SQLite);
                return ShippedSheet.Items.Select(item => read.GetScannedDataCell(1, item)["cellValue"].ToString()).ToArray();
            }
            // Test 0 still holds its own sheet's values after test 1 was read, so the second read
            // did not overwrite the first.
            Assert.Equal(new[] { "0012", "2", "", "*", "4", "1" }, Values(tests[0]));
            Assert.Equal(new[] { "0345", "3", "3", "3", "3", "3" }, Values(tests[1]));
            SQLiteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        // The question-setting window's answer-sheet read on a test of the shipped sheet, as its
        // ReadSheet does (the test's defaults, FormReading reading answers and points, one sheet,
        // after which it closes): the window then finds the sheet's image, and the sheet is no
        // examinee's (the window's read count stays 0).
        [Fact]
        public void FormReading_TheAnswerSheetReadAsTheQuestionSettingWindowReadsIt_IsTheTestsAnswerImage_NotARead()
        {
            var f = Folder();
            var units = new DataunitEntity(f.scanned, Core.BaseDAO.DBType.SQLite);
            long test = DataunitAndNamelistTests.AddUnit(ref units, 0, DataunitType.type3, "test", "sheetType", ShippedSheet.Type);
            string save = Path.Combine(f.dir, "save");
            CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(new[] { ShippedSheet.Type }, f.scanned, test, f.sheetInfo, "", Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite, false);
            // In the answer-and-points mode, with a count of 1, the window ends on its own after
            // one sheet.
            using (var form = new FormReading(f.scanned, test, f.readSetting, f.sheetInfo, "", "正解配点シート読み取り", save, new SheetSaveDirectoryPathCreatorForScoring(),
                Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite, 1, readSheettype.ansAndScoreSheets, readSheettype_DownloadSheet.normal, null, false, null, false))
            {
                form.Show();
                File.Copy(Path.Combine(f.dir, "sheet.jpg"), Path.Combine(f.dir, "sheet.part"));
                File.Move(Path.Combine(f.dir, "sheet.part"), Path.Combine(form.GetWatchFolderPath(), "sheet.jpg"));
                var until = DateTime.Now.AddSeconds(60);
                // The loop waits for the window to hide rather than for the count label, since the
                // window closes itself once the sheet is read.
                while (form.Visible && DateTime.Now < until) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                Assert.Equal(1, form.totalSuccessCount);
            }
            string image = Definition.QuestionSetting.QuestionSettingEntity.GetImageSourceFileName(f.scanned, test);
            // The answer sheet's image is kept under the Image folder of the save folder, with the
            // name the question settings record.
            Assert.True(File.Exists(Path.Combine(save, "Image", image)));
            // Both GetReadCount overloads, the one taking a path and the one taking a DAO, report
            // no examinee reads.
            Assert.Equal(0, ScannedDataEntityUseDataUnit.GetReadCount(f.scanned, test, Core.BaseDAO.DBType.SQLite));
            using (var dao = new CommonXDAO.ScannedDataDAO(f.scanned, Core.BaseDAO.DBType.SQLite, false))
                Assert.Equal(0, ScannedDataEntityUseDataUnit.GetReadCount(test, dao));
            SQLiteConnection.ClearAllPools();
            Directory.Delete(f.dir, true);
        }

        [Fact]
        public void FormReading_ImagesLeftInTheWatchFolder_CancelInTheAlertClosesWithoutReading()
        {
            var f = Folder();
            var watch = Path.Combine(f.dir, "watch");
            // The image is already in the watch folder before the window opens, so Show brings up
            // the alert about leftover images.
            File.Copy(Path.Combine(f.dir, "sheet.jpg"), Path.Combine(watch, "sheet.jpg"));
            FormShowAlertForExistsJpgFiles alert = null;
            // Application.Idle fires while the alert's message loop is waiting; the handler clicks
            // Cancel on the first visible alert and keeps that alert so the test can check it
            // appeared.
            EventHandler cancel = (s, e) =>
            {
                var shown = Application.OpenForms.OfType<FormShowAlertForExistsJpgFiles>().FirstOrDefault(a => a.Visible);
                if (shown != null) ((Button)(alert = shown).Controls.Find("btnCancel", true)[0]).PerformClick();
            };
            Application.Idle += cancel;
            try
            {
                using (var form = new FormReading(f.scanned, f.readSetting, f.sheetInfo, Path.Combine(f.dir, "custom"), ShippedSheet.Type, Path.Combine(f.dir, "save"), new SheetSaveDirectoryPathCreator()))
                {
                    form.Show();
                    Assert.NotNull(alert);
                    // Cancelling the alert leaves the reading window hidden before anything is
                    // read.
                    Assert.False(form.Visible);
                }
            }
            finally { Application.Idle -= cancel; }
            // Cancelling leaves the image where it was and stores no image rows.
            Assert.True(File.Exists(Path.Combine(watch, "sheet.jpg")));
            Assert.Empty(ScannedDataEntity.CreateScannedDataEntity(f.scanned, Core.BaseDAO.DBType.SQLite).GetImageFileRows());
            SQLiteConnection.ClearAllPools();
            Directory.Delete(f.dir, true);
        }

        [Fact]
        public void CellValueCreatorIF_RaisedThreshold_AsTheLightAndShadeWindowAsks()
        {
            var f = Folder();
            // One sheet is read first, so that sheet 1 has image rows and thresholds to work from.
            using (var form = Read(f, "sheet.jpg")) ((Button)form.Controls.Find("btnExit", true)[0]).PerformClick();
            var scanned = ScannedDataEntity.CreateScannedDataEntity(f.scanned, Core.BaseDAO.DBType.SQLite);
            var readSetting = ReadSettingEntity.CreateReadSettingEntity(f.readSetting, Core.BaseDAO.DBType.SQLite);
            var imageFiles = scanned.GetImageFileRows(1);
            // The thresholds come per mark-unit type for sheet 1; At copies the dictionary, so
            // each call starts again from the thresholds as read.
            var threshold = CellValueCreatorIF.GetThreshold(new[] { 1 }, scanned);

            // The window adds its slider's value to the oval threshold and asks for the sheet's cells again.
            Dictionary<string, string> At(double tick) => CellValueCreatorIF.CreateCellValue(imageFiles,
                CellValueCreatorIF.setNewThreshold(CellValueCreatorIF.getThresholdValue(tick, threshold[MarkUnitType.oval]), MarkUnitType.oval, new Dictionary<MarkUnitType, double>(threshold)),
                scanned, readSetting, true);
            // A tick of 0 reproduces the stored reading. A very high threshold leaves every item
            // unmarked, while a very low one turns every oval into a mark, so each column shows
            // "*".
            Assert.Equal(new[] { "0012", "2", "", "*", "", "", "" }, At(0).Values);
            Assert.Equal(new[] { "", "", "", "", "", "", "" }, At(100000).Values);
            Assert.Equal(new[] { "****", "*", "*", "*", "*", "*", "*" }, At(-100000).Values);
            SQLiteConnection.ClearAllPools();
            Directory.Delete(f.dir, true);
        }
    }
}
