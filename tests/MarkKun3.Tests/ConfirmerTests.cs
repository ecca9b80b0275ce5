using System;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using CommonConfirmerBL;
using Definition;
using Xunit;
using static Definition.Enums;
using SC = CommonConfirmerIF.ScoringConfirmerIF;

namespace MarkKun3.Tests
{
    // Two read sheets of layout T1 (answers Q1, Q2; one choice each) in the SQLite files made from the
    // templates: sheet 1 read "1" and blank, sheet 2 read "2" and "1|3" (two marks).
    public class ConfirmerTests : IDisposable
    {
        static readonly string outDir = Path.GetDirectoryName(typeof(ConfirmerTests).Assembly.Location);
        readonly string dir = Path.Combine(Path.GetTempPath(), "confirmer_" + Guid.NewGuid().ToString("N"));
        readonly string scanned, sheetInfo;
        const string MarkCategory = "INSERT INTO MarkCategory (ID, markCategoryName, displayName, sheetPageID, readType, orderNumber, markFormat, correctType, markGroupType) VALUES ";
        const string Groups = "INSERT INTO Groups (groupID, scannedDataPageID, sheetID, displayName, markGroupType, readType, correctType, orderNumber, isKey) VALUES ";
        const string Category = "INSERT INTO MarkCategory (markCategoryID, groupID, sheetPageID, markCategoryName, displayName, readType, orderNumber, markFormat, correctType, markGroupType) VALUES ";

        public ConfirmerTests()
        {
            Directory.CreateDirectory(dir);
            scanned = Copy("SCANNEDDATABOOK");
            sheetInfo = Copy("SHEETINFO");
            Exec(sheetInfo, ShippedSheet.Remove);
            // The layout belongs to this program's sheets (SHEET_APP 1 in application.config).
            Exec(sheetInfo, "INSERT INTO Sheet VALUES (1, 'T1', '', '', 1, 1)", "INSERT INTO OptionValue VALUES (1, 65536, 1, 'SHEET_APP', '1')",
                "INSERT INTO SheetPage (ID, sheetID, identifier, pageNumber, width, height) VALUES (1, 1, 'P1', 1, 210, 297)",
                MarkCategory +
                "(1, 'Q1', 'Q1', 1, 0, 1, '', 0, 2), (2, 'Q2', 'Q2', 1, 0, 2, '', 0, 2)",
                "INSERT INTO Part (ID, angle, X, Y, width, height) VALUES (1, 0, 10, 10, 30, 5), (2, 0, 10, 20, 30, 5)",
                "INSERT INTO Map_MarkCategory_Part VALUES (1, 1, 1), (2, 2, 1)");
            Exec(scanned, "INSERT INTO ScannedDataPage VALUES (1, 1, 'T1', 'P1', 1, 1, 210, 297, 0)",
                "INSERT INTO ImageFile (imageFileOrderNumber, sheetOrderNumber, scannedDataPageID, pageNumber, fileName, identifierValue, readErrorType, sheetImageType) VALUES (1, 1, 1, 1, 'a.jpg', 'P1', 0, 1), (2, 2, 1, 1, 'b.jpg', 'P1', 0, 1)",
                Groups + "(1, 1, 1, 'Q1', 2, 0, 0, 1, 'False'), (2, 1, 1, 'Q2', 2, 0, 0, 2, 'False')",
                Category +
                "(1, 1, 1, 'Q1', 'Q1', 0, 1, '', 0, 2), (2, 2, 1, 'Q2', 'Q2', 0, 2, '', 0, 2)",
                "INSERT INTO ScannedDataCell VALUES (1, 1, '1', 0), (1, 2, '', 0), (2, 1, '2', 0), (2, 2, '1|3', 0)");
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

        ScannedDataEntity Scanned() => new ScannedDataEntity(Cs(scanned), Core.BaseDAO.DBType.SQLite);
        SheetInfoEntity Sheet() => SheetInfoEntity.CreateSheetInfoEntity(Cs(sheetInfo), dir, dir, new[] { "T1" }, Core.BaseDAO.DBType.SQLite);

        // 004's job: the blank read of sheet 1 is a no-mark error; typed in, it is saved to the scanned
        // data and no longer counted, and the cell is marked corrected.
        [Fact]
        public void ReadErrorCorrectedThroughCorrectingManager_IsStoredAndNoLongerCounted()
        {
            var manager = new CorrectingManager(dir, Scanned(), Sheet(), new[] { "T1" });
            DataTable grid = manager.GetDisplayScannedDataTable();
            Assert.Equal(2, manager.GetTotalErrorCount());
            Assert.Equal(ErrorJudgeType.noMarkError, manager.GetMarkErrorJudgeType(manager.GetCellError(1, "Q2").MarkErrorNumber)[0].Item2);

            manager.ChangeCellValue("3", grid, 1, "Q2", "3");
            manager.ReCreateMarkErrorTable(grid);
            manager.UpdateScannedData();

            Assert.Equal(1, manager.GetTotalErrorCount());
            Assert.Equal(ErrorJudgeType.multiMarkError, manager.GetMarkErrorJudgeType(manager.GetCellError(2, "Q2").MarkErrorNumber)[0].Item2);
            DataRow stored = Scanned().GetScannedDataCell(1, "Q2");
            Assert.Equal("3", stored["cellValue"]);
            Assert.Equal((long)CorrectStateType.corrected_saved, stored["cellState"]);
        }

        // 005's job, as the confirming window calls it: the grid shows the corrected value, and the
        // cell colours follow the cell's state (unedited error, corrected error, corrected, confirmed).
        [Fact]
        public void ConfirmerShowsCorrectedValueThroughCommonConfirmerIF()
        {
            var confirmer = new CommonConfirmerIF.CommonConfirmerIF(dir, Scanned(), Sheet(), new[] { "T1" });
            DataTable grid = confirmer.GetGrid();
            DataRow noMark = confirmer.GetErrorCountTable().AsEnumerable()
                .Single(r => r.Field<long>("markErrorType") == confirmer.GetCellError(1, "Q2").MarkErrorNumber);
            Assert.Equal(noMark.Field<Color>("cellColor"), confirmer.GetCellColor(grid, 1, "Q2"));
            Assert.Equal(Color.White, confirmer.GetCellColor(grid, 1, "Q1"));

            confirmer.ChangeCellValue("3", grid, 1, "Q2", "3");
            Assert.Equal("3", confirmer.GetGrid().Select("sheetOrderNumber = 1")[0]["Q2"]);
            Assert.Equal(noMark.Field<Color>("cellColorChecked"), confirmer.GetCellColor(grid, 1, "Q2"));
            confirmer.ReCreateMarkErrorTable(grid);
            Assert.Null(confirmer.GetCellError(1, "Q2"));
            Assert.Equal(Color.FromArgb(173, 216, 230), confirmer.GetCellColor(grid, 1, "Q2"));

            // Confirming an unedited cell keeps its value and marks it confirmed; a corrected one stays corrected.
            confirmer.ChangeToConfirmed(grid, 1, "Q1");
            confirmer.ChangeToConfirmed(grid, 1, "Q2");
            Assert.Equal(CorrectStateType.confirmed, confirmer.GetScannedDataEntity().GetCorrectState(1, "Q1"));
            Assert.Equal(CorrectStateType.corrected, confirmer.GetScannedDataEntity().GetCorrectState(1, "Q2"));
            Assert.Equal(Color.White, confirmer.GetCellColor(grid, 1, "Q1"));
        }

        // The scored form: a key column 番号 on the sheet (sheet 1 reads 1, sheet 2 reads 9), the
        // name list of subject 10 (番号 1 is 山田) and the questions of test 100 (Q1 answer 1, Q2
        // answer 3, 5 points each), all in the one data file as the program keeps them.
        SC Scoring()
        {
            Exec(sheetInfo, MarkCategory + "(3, '番号', '番号', 1, 0, 0, '', 0, 1)",
                "INSERT INTO Part (ID, angle, X, Y, width, height) VALUES (3, 0, 10, 0, 30, 5)", "INSERT INTO Map_MarkCategory_Part VALUES (3, 3, 1)");
            Exec(scanned, Groups + "(3, 1, 1, '番号', 1, 0, 0, 0, 'True')",
                Category + "(3, 3, 1, '番号', '番号', 0, 0, '', 0, 1)",
                "INSERT INTO ScannedDataCell VALUES (1, 3, '1', 0), (2, 3, '9', 0)",
                "INSERT INTO DATAUNIT VALUES (10, 0, '数学', 5, 0), (100, 10, '第1回', 6, 0)",
                "INSERT INTO NAMELISTPROPERTY VALUES (1, 10, 0, '番号', 'True', 1, 2, 'False', 'False', ''), (2, 10, 1, '氏名', 'False', 0, 0, 'False', 'False', '')",
                "INSERT INTO NAMELIST VALUES (1, 10, NULL)", "INSERT INTO NAMELISTATTRIBUTE VALUES (1, 10, 1, 1, '1'), (2, 10, 1, 2, '山田')",
                "INSERT INTO QUESTIONTABLE (QUESTIONID, PARENTID, QUESTIONNAME, LISTNUMBER, SCORINGTYPE, CORRECT, SCORE, SCOREDOWN) VALUES (1, 100, 'Q1', 1, 0, '1', 5, 0), (2, 100, 'Q2', 2, 0, '3', 5, 0)");
            return new SC(dir, Scanned(), Sheet(), new[] { "T1" }, 100, 10, Cs(scanned), Cs(scanned), Core.BaseDAO.DBType.SQLite, false);
        }

        // A correction through the scoring confirmer: the row carries the examinee's name and score,
        // and the score follows the corrected answer; an examinee missing from the name list is found.
        [Fact]
        public void ScoringConfirmer_RescoresCorrectedAnswerAndFindsExamineeMissingFromNameList()
        {
            var confirmer = Scoring();
            DataTable grid = confirmer.GetGrid();
            DataRow sheet1 = grid.Select("sheetOrderNumber = 1")[0];
            Assert.Equal("山田", sheet1[SC.GetShimeiColumnName()]);
            Assert.Equal(5m, Convert.ToDecimal(sheet1[SC.GetScoreColumnName()]));

            confirmer.ChangeCellValue("3", grid, 1, "Q2", "3");
            confirmer.UpdateScore(ref sheet1);
            Assert.Equal(10m, Convert.ToDecimal(sheet1[SC.GetScoreColumnName()]));
            Assert.Equal(5m, confirmer.getScore(grid, 1, "Q2"));

            Assert.False(confirmer.CheckNotExistNameListError(sheet1));
            Assert.True(confirmer.CheckNotExistNameListError(grid.Select("sheetOrderNumber = 2")[0]));
        }
    }
}
