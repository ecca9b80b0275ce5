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
    // Two read sheets of the shipped layout in the SQLite files made from the templates, set up as
    // the program does (ScannedDataDefaultValueSetterIF): sheet 1 read 番号 0001, 問2 blank, sheet 2
    // read 番号 0009, 問1 "2" and 問2 "1|3" (two marks); every other question reads 1.
    public class ConfirmerTests : IDisposable
    {
        static readonly string outDir = Path.GetDirectoryName(typeof(ConfirmerTests).Assembly.Location);
        readonly string dir = Path.Combine(Path.GetTempPath(), "confirmer_" + Guid.NewGuid().ToString("N"));
        readonly string scanned, sheetInfo;
        static readonly string[] Types = { ShippedSheet.Type };

        public ConfirmerTests()
        {
            Directory.CreateDirectory(dir);
            scanned = Copy("SCANNEDDATABOOK");
            sheetInfo = Copy("SHEETINFO");
            CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValue(Types, Cs(scanned), Cs(sheetInfo), dir, Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite);
            // The groups stand in the sheet's order: 番号 is group 1, 問q group q + 1.
            Exec(scanned, "INSERT INTO ImageFile (imageFileOrderNumber, sheetOrderNumber, scannedDataPageID, pageNumber, fileName, identifierValue, readErrorType, sheetImageType) VALUES (1, 1, 1, 1, 'a.jpg', '1101', 0, 1), (2, 2, 1, 1, 'b.jpg', '1101', 0, 1)",
                "INSERT INTO ScannedDataCell VALUES (1, 1, '0001', 0), (1, 2, '1', 0), (1, 3, '', 0), (1, 4, '1', 0), (1, 5, '1', 0), (1, 6, '1', 0)",
                "INSERT INTO ScannedDataCell VALUES (2, 1, '0009', 0), (2, 2, '2', 0), (2, 3, '1|3', 0), (2, 4, '1', 0), (2, 5, '1', 0), (2, 6, '1', 0)");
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
        SheetInfoEntity Sheet() => SheetInfoEntity.CreateSheetInfoEntity(Cs(sheetInfo), dir, dir, Types, Core.BaseDAO.DBType.SQLite);

        // CommonConfirmerBL's job: the blank read of sheet 1 is a no-mark error; typed in, it is saved to the scanned
        // data and no longer counted, and the cell is marked corrected.
        [Fact]
        public void ReadErrorCorrectedThroughCorrectingManager_IsStoredAndNoLongerCounted()
        {
            var manager = new CorrectingManager(dir, Scanned(), Sheet(), Types);
            DataTable grid = manager.GetDisplayScannedDataTable();
            Assert.Equal(2, manager.GetTotalErrorCount());
            Assert.Equal(ErrorJudgeType.noMarkError, manager.GetMarkErrorJudgeType(manager.GetCellError(1, "問2").MarkErrorNumber)[0].Item2);

            manager.ChangeCellValue("3", grid, 1, "問2", "3");
            manager.ReCreateMarkErrorTable(grid);
            manager.UpdateScannedData();

            Assert.Equal(1, manager.GetTotalErrorCount());
            Assert.Equal(ErrorJudgeType.multiMarkError, manager.GetMarkErrorJudgeType(manager.GetCellError(2, "問2").MarkErrorNumber)[0].Item2);
            DataRow stored = Scanned().GetScannedDataCell(1, "問2");
            Assert.Equal("3", stored["cellValue"]);
            Assert.Equal((long)CorrectStateType.corrected_saved, stored["cellState"]);
        }

        // A custom range rule (1 to 5) on 問2: the double mark "1|3" of sheet 2 is no number and is
        // flagged as out of range instead of ending the error pass.
        [Fact]
        public void RangeRuleOnDoubleMark_FlagsTheCell()
        {
            var setting = new MarkErrorSettingEntity();
            setting.LoadFromXml(dir);
            setting.SetMarkRangeError("問2", 1, 5, "範囲外");
            setting.SaveToXml(dir);

            var manager = new CorrectingManager(dir, Scanned(), Sheet(), Types);
            Assert.Contains(manager.GetMarkErrorJudgeType(manager.GetCellError(2, "問2").MarkErrorNumber), t => t.Item2 == ErrorJudgeType.markRangeError);
        }

        // CommonConfirmerIF's job, as the confirming window calls it: the grid shows the corrected value, and the
        // cell colours follow the cell's state (unedited error, corrected error, corrected, confirmed).
        [Fact]
        public void ConfirmerShowsCorrectedValueThroughCommonConfirmerIF()
        {
            var confirmer = new CommonConfirmerIF.CommonConfirmerIF(dir, Scanned(), Sheet(), Types);
            DataTable grid = confirmer.GetGrid();
            DataRow noMark = confirmer.GetErrorCountTable().AsEnumerable()
                .Single(r => r.Field<long>("markErrorType") == confirmer.GetCellError(1, "問2").MarkErrorNumber);
            Assert.Equal(noMark.Field<Color>("cellColor"), confirmer.GetCellColor(grid, 1, "問2"));
            Assert.Equal(Color.White, confirmer.GetCellColor(grid, 1, "問1"));

            confirmer.ChangeCellValue("3", grid, 1, "問2", "3");
            Assert.Equal("3", confirmer.GetGrid().Select("sheetOrderNumber = 1")[0]["問2"]);
            Assert.Equal(noMark.Field<Color>("cellColorChecked"), confirmer.GetCellColor(grid, 1, "問2"));
            confirmer.ReCreateMarkErrorTable(grid);
            Assert.Null(confirmer.GetCellError(1, "問2"));
            Assert.Equal(Color.FromArgb(173, 216, 230), confirmer.GetCellColor(grid, 1, "問2"));

            // Confirming an unedited cell keeps its value and marks it confirmed; a corrected one stays corrected.
            confirmer.ChangeToConfirmed(grid, 1, "問1");
            confirmer.ChangeToConfirmed(grid, 1, "問2");
            Assert.Equal(CorrectStateType.confirmed, confirmer.GetScannedDataEntity().GetCorrectState(1, "問1"));
            Assert.Equal(CorrectStateType.corrected, confirmer.GetScannedDataEntity().GetCorrectState(1, "問2"));
            Assert.Equal(Color.White, confirmer.GetCellColor(grid, 1, "問1"));
        }

        // The scored form: the key column 番号 (sheet 1 reads 0001, sheet 2 reads 0009), the name list
        // of subject 10 (番号 0001 is 山田) and the questions of test 100 (問1 answer 1, 問2 answer 3,
        // 5 points each), all in the one data file as the program keeps them.
        SC Scoring()
        {
            Exec(scanned, "INSERT INTO DATAUNIT VALUES (10, 0, '数学', 5, 0), (100, 10, '第1回', 6, 0)",
                "INSERT INTO NAMELISTPROPERTY VALUES (1, 10, 0, '番号', 'True', 4, 4, 'False', 'False', ''), (2, 10, 1, '氏名', 'False', 0, 0, 'False', 'False', '')",
                "INSERT INTO NAMELIST VALUES (1, 10, NULL)", "INSERT INTO NAMELISTATTRIBUTE VALUES (1, 10, 1, 1, '0001'), (2, 10, 1, 2, '山田')",
                "INSERT INTO QUESTIONTABLE (QUESTIONID, PARENTID, QUESTIONNAME, LISTNUMBER, SCORINGTYPE, CORRECT, SCORE, SCOREDOWN) VALUES (1, 100, '問1', 1, 0, '1', 5, 0), (2, 100, '問2', 2, 0, '3', 5, 0)");
            return new SC(dir, Scanned(), Sheet(), Types, 100, 10, Cs(scanned), Cs(scanned), Core.BaseDAO.DBType.SQLite, false);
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

            confirmer.ChangeCellValue("3", grid, 1, "問2", "3");
            confirmer.UpdateScore(ref sheet1);
            Assert.Equal(10m, Convert.ToDecimal(sheet1[SC.GetScoreColumnName()]));
            Assert.Equal(5m, confirmer.getScore(grid, 1, "問2"));

            Assert.False(confirmer.CheckNotExistNameListError(sheet1));
            Assert.True(confirmer.CheckNotExistNameListError(grid.Select("sheetOrderNumber = 2")[0]));
        }
    }
}
