/*
 * Drives question scoring, setting checks, category ordering and CSV import through the static
 * managers and factories, on entities built in memory instead of loaded from data files. Setting
 * builds the DataSet that a QuestionSettingEntity reads its tables from. Fill then puts that
 * DataSet into the entity's private field, on an object made without running any constructor.
 * SheetInfoEntity is filled the same way, from tables that Table builds out of "name:value"
 * strings. Marks supplies a scanned sheet's marks as one row, keyed by question name. Two tests
 * work on copies of the shipped data files in their own temporary folder and clear the SQLite
 * pools before deleting it.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Definition;
using Definition.QuestionSetting;
using QuestionSettingBL.QuestionScorer;
using QuestionSettingIF;
using Xunit;
using T = Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum;

namespace MarkKun3.Tests
{
    public class QuestionSettingTests
    {
        // The setting's and sheet's tables are set in place of what their loaders read from the data files.
        static QuestionSettingEntity Setting(params object[][] rows)
        {
            var ds = new DataSet();
            var d = ds.Tables.Add(QuestionSettingEntity.GetTableName_displayTable());
            d.Columns.Add("QUESTIONID", typeof(long));
            foreach (var c in new[] { "設問", "選択肢", "正解", "配点", "減点", "採点タイプ", "単元" }) d.Columns.Add(c);
            var cat = ds.Tables.Add(QuestionSettingEntity.GetTableName_QuestionCategory());
            cat.Columns.Add("QUESTIONCATEGORYID", typeof(long)); cat.Columns.Add("PARENTID", typeof(long)); cat.Columns.Add("QUESTIONCATEGORYNAME");
            // The only category, 単元, has id 1 and is its own parent; the scorer's unit filter and
            // CategoryItemOrderEntity name it by this text.
            cat.Rows.Add(1L, 1L, "単元");
            var mc = ds.Tables.Add(QuestionSettingEntity.GetTableName_MarkCategoryTable());
            foreach (var c in new[] { "カテゴリ名", "マークグループタイプ", "選択肢" }) mc.Columns.Add(c);
            var im = ds.Tables.Add("QUESTIONCATEGORYITEMMASTER");
            im.Columns.Add("QUESTIONCATEGORYNAME"); im.Columns.Add("QUESTIONCATEGORYITEMNAME");
            foreach (var r in rows)
            {
                d.Rows.Add((long)d.Rows.Count + 1, r[0], "1|2|3", r[1], r[2], r[3], (int)(T)r[4], r[5]);
                // Each question gets a mark category of group type 2 with the same three choices.
                // Its unit enters the item master only once, so Sheet's units stand as A, B, C in
                // first-use order.
                mc.Rows.Add(r[0], "2", "1|2|3");
                if (!im.AsEnumerable().Any(x => x[1].Equals(r[5]))) im.Rows.Add("単元", r[5]);
            }
            return Fill<QuestionSettingEntity>("dataset", ds);
        }

        /// <summary>
        /// 問3 is a repeat row that gives 問2 a second mark, and 問4 to 問6 have no correct mark.
        /// </summary>
        static readonly object[][] Sheet =
        {
            new object[] { "問1", "1", "5", "2", T.normal, "A" },
            new object[] { "問2", "1", "2", "", T.MatchPartial, "B" },
            new object[] { "問3", "2", "", "", T.repeat, "B" },
            new object[] { "問4", "", "10", "", T.judgeByUser, "C" },
            new object[] { "問5", "", "3", "", T.blankCorrect, "C" },
            new object[] { "問6", "", "5", "", T.markScoreAdd, "C" },
        };

        static DataRow Marks(params string[] marks)
        {
            var t = new DataTable();
            // Columns are named 問1, 問2… in order, matching Sheet's question names, so marks[i] is
            // the mark of question i + 1.
            for (int i = 0; i < marks.Length; i++) t.Columns.Add("問" + (i + 1));
            return t.Rows.Add(marks);
        }

        [Fact]
        public void MarksScoreByEachQuestionsScoringTypeThroughScorerIF()
        {
            var e = Setting(Sheet);
            // 5 (match) + 2 (one of two partial marks) + 4 (△4) + 3 (blank is right) + 3+2 (written points)
            Assert.Equal(19m, ScorerIF.GetScore(Marks("1", "1", "3", "△4", "", "3|2"), e));
            // Filtered to unit B, only 問2 and its repeat 問3 count; marks 1 and 2 match both parts
            // at 2 points each, giving 4.
            Assert.Equal(4m, ScorerIF.GetScore(Marks("1", "1", "2", "○", "", ""), e, "単元", "B"));
            // A wrong mark loses the deduction; blanks score nothing, except where blank is the answer.
            Assert.Equal(-2m, ScorerIF.GetScore(Marks("2", "", "", "×", "1", "x"), e));
            Assert.Equal(3m, ScorerIF.GetScore(Marks("", "", "", "", "", ""), e));
        }

        // 書き込み欄加算 read as the full points and another part: a wrong entry, not 5+3 on a 5-point question.
        [Fact]
        public void MarkScoreAdd_FullPointsWithAnotherPart_ScoresNothing()
        {
            // 3 is the blank-is-right question's; 問6 adds nothing.
            Assert.Equal(3m, ScorerIF.GetScore(Marks("", "", "", "", "", "5|3"), Setting(Sheet)));
        }

        [Fact]
        public void EachScoringTypeGetsItsOwnScorer()
        {
            // The four rows come back as two questions: ds[0] is 問1 with its repeat, and ds[1] is
            // 問3 with its repeat. Both have correct marks 1 then 2 and 6 points.
            var ds = new QuestionSettingDsListGetter().GetQuestionSettingDsList(Setting(
                new object[] { "問1", "1", "6", "", T.MatchConsecution, "A" },
                new object[] { "問2", "2", "", "", T.repeat, "A" },
                new object[] { "問3", "1", "6", "", T.MatchFull, "A" },
                new object[] { "問4", "2", "", "", T.repeat, "A" }).DisplayQuestionSettingDt, new List<string>());
            var marks = new List<string> { "2", "1" };
            // 部分一致AND compares position by position, 完全一致 takes the marks in any order.
            Assert.Equal(0m, IGetScoreFactory.CreateIGetScore(ds[0]).GetScore(ds[0], marks));
            Assert.Equal(6m, IGetScoreFactory.CreateIGetScore(ds[1]).GetScore(ds[1], marks));
            Assert.Equal(new[] { "False", "False" }, IGetErrataFactory.CreateIGetErrata(ds[0]).GetErrata(ds[0], marks));
        }

        [Fact]
        public void SettingCanBeRegisteredAndCategoriesAreNamedThroughIF()
        {
            var e = Setting(Sheet);
            // Sheet passes the register check. A category name gets an alert when it is empty,
            // bracketed, the same as a question name or already added.
            Assert.True(QuestionSettingManager.CheckRegisterableEntity(e.DisplayQuestionSettingDt, e));
            Assert.Equal("分類名が入力されていません。", QuestionSettingManager.GetAlert_AddCategory("", e));
            Assert.NotEqual("", QuestionSettingManager.GetAlert_AddCategory("[a]", e));
            Assert.NotEqual("", QuestionSettingManager.GetAlert_AddCategory("問2", e));
            QuestionSettingManager.AddQuestionCategory("難易度", 1, ref e);
            Assert.NotEqual("", QuestionSettingManager.GetAlert_AddCategory("難易度", e));
        }

        // Partial points at or above full points: the save is refused in a message box naming the
        // question (closed from a timer while the check waits on it).
        [Fact]
        public void PartialPointsAtOrAboveFullPoints_AreRefusedInAMessageBox()
        {
            // Points "5,5" make the partial points equal to the full points, the smallest case
            // that is refused.
            var e = Setting(new object[] { "問1", "1", "5,5", "", T.judgeByUser_MatchPartial, "A" });
            string shown = null;
            // A Windows Forms timer ticks only while this thread pumps messages, which it does
            // inside the check's message box. That lets the tick read the box and click its accept
            // button; without it, the check would wait for a user.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, a) =>
            {
                var box = System.Windows.Forms.Application.OpenForms.OfType<Core.Forms.MessageForm>().FirstOrDefault(f => f.Visible);
                // shown is set only once, so a tick that comes before the box has closed does not
                // read it again.
                if (shown != null || box == null) return;
                shown = box.Controls.OfType<System.Windows.Forms.TextBox>().Single().Text;
                ((System.Windows.Forms.Button)box.AcceptButton).PerformClick();
            };
            // The timer is disposed in finally, so it stops ticking even when the check throws or
            // the assert fails.
            timer.Start();
            try { Assert.False(QuestionSettingManager.CheckRegisterableEntity(e.DisplayQuestionSettingDt, e)); }
            finally { timer.Dispose(); }
            Assert.StartsWith("部分点の配点が正解の配点以上", shown);
            Assert.EndsWith("問1", shown);
        }

        // The questions a combined test lists: a repeat row after an unused question is left out,
        // one after a Skip question is kept.
        [Fact]
        public void UsedQuestionNames_LeaveOutTheRepeatAfterAnUnusedQuestionOnly()
        {
            var ds = new DataSet();
            var q = ds.Tables.Add("QUESTIONTABLE");
            q.Columns.Add("QUESTIONNAME"); q.Columns.Add("SCORINGTYPE", typeof(long));
            q.Rows.Add("問1", (long)T.normal); q.Rows.Add("問2", (long)T.none); q.Rows.Add("問3", (long)T.repeat);
            q.Rows.Add("問4", (long)T.Skip); q.Rows.Add("問5", (long)T.repeat);
            // 問2 (none) and 問4 (Skip) are left out themselves. The repeat 問3 follows none and is
            // dropped, while 問5 follows Skip and is kept.
            Assert.Equal(new[] { "問1", "問5" }, Fill<QuestionSettingEntity>("dataset", ds).GetUsesQuestionNameList());
        }

        // A scoring criterion added with its score cell left empty is saved as the setting window
        // saves it, and reads back with an empty score.
        [Fact]
        public void ScoringCriterionWithAnEmptyScore_IsSavedAndReadBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "qscriteria" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string scanned = ShippedSheet.Copy(dir, "SCANNEDDATABOOK");
            // The added row fills only its text and order number 1; saved under 4, it reads back
            // with an empty score.
            var criteria = Setting(Sheet).GetScoringCriteriaTable(3);
            criteria.Rows.Add(null, "丁寧に書けている", null, "1");
            using (var dao = new CommonXDAO.ScoringCriteriaDAO(scanned))
            {
                dao.SaveScoringCriteria(criteria, 4, false);
                var saved = dao.GetScoringCriteria(4);
                Assert.Equal("丁寧に書けている||1", string.Join("|", saved.Rows[0]["Text"], saved.Rows[0]["Score"], saved.Rows[0]["OrderNumber"]));
            }
            // Releases the pooled SQLite connections, which keep the copied file open and would
            // make the delete fail.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CategoryItemsMoveOneStepThroughIF()
        {
            // The items of 単元 are in order A, B, C. MoveToTop and MoveToBottom take 0-based
            // positions, while GetCategoryItem counts from 1.
            var order = new CategoryItemOrderEntity(Setting(Sheet), "単元");
            // Position 2 (C) moves up one step past B, not to the top: A, C, B.
            QuestionCategoryItemSorter.MoveToTop(ref order, new List<int> { 2 });
            Assert.Equal(new[] { "A", "C", "B" }, Enumerable.Range(1, 3).Select(order.GetCategoryItem));
            // Position 0 (A) moves down one step past C: C, A, B.
            QuestionCategoryItemSorter.MoveToBottom(ref order, new List<int> { 0 });
            Assert.Equal(new[] { "C", "A", "B" }, Enumerable.Range(1, 3).Select(order.GetCategoryItem));
        }

        [Fact]
        public void ImportedFileGivesQuestionsAndScoringTypes()
        {
            var ds = new DataSet();
            // Sheet type S has one page with mark questions 問1 and 問2; 問1's mark values are 1 and
            // 2, 問2's are 1 and 3, and freeFormat is FALSE.
            Table(ds, "Sheet", "ID:1,type:S");
            Table(ds, "SheetPage", "ID:1,sheetID:1");
            Table(ds, "MarkCategory", "ID:1,sheetPageID:1,markGroupType:2,displayName:問1", "ID:2,sheetPageID:1,markGroupType:2,displayName:問2");
            Table(ds, "MarkArea", "ID:1,markCategoryId:1", "ID:2,markCategoryId:2");
            Table(ds, "MarkUnit", "markAreaId:1,markValue:1", "markAreaId:1,markValue:2", "markAreaId:2,markValue:1", "markAreaId:2,markValue:3");
            Table(ds, "OptionValue", "attribute:" + (int)(Enums.Attribute.IsUsed | Enums.Attribute.Sheet) + ",targetID:1,optionName:freeFormat,optionValue:FALSE,optionValueID:1");
            var sheet = Fill<SheetInfoEntity>("sheetInfoDataSet", ds);

            // File columns 1 to 4 are read as question, correct mark, points and scoring type.
            var items = new[] { "設問", "正解", "配点", "採点タイプ" }.Select((n, i) => new ImportEntity.ImportItem { importItemName = n, targetColumnName = (i + 1) + "列目" }).ToList();
            string Alert(string file)
            {
                // The CSV is written in Shift_JIS, loaded, and deleted before the check runs on
                // the loaded contents.
                var path = Path.GetTempFileName() + ".csv";
                File.WriteAllText(path, file, Encoding.GetEncoding("Shift_JIS"));
                using (var import = new ImportEntity())
                {
                    import.UpdateFileContents(path);
                    File.Delete(path);
                    return ImporterIF.Importer.GetAlertString_QuestionSetting(import, items, "CSVファイル", 0, 1, sheet, "S", null, 1, false);
                }
            }
            Assert.Equal("", Alert("問1,2,4,0\n問2,\"1,3\",3,6\n"));
            Assert.Contains("採点タイプに使用できない文字", Alert("問1,2,4,abc\n問2,1,3,0\n"));
            // 問2's mark 9 is not among its mark values 1 and 3.
            Assert.Contains("マーク値", Alert("問1,2,4,0\n問2,\"1,9\",3,6\n"));

            var e = Setting(new object[] { "問1", "", "0", "", T.none, "A" }, new object[] { "問2", "", "0", "", T.none, "A" });
            var file = new DataTable();
            foreach (var c in new[] { "設問", "正解", "配点", "採点タイプ" }) file.Columns.Add(c);
            file.Rows.Add("問1", "2", "4", "0"); file.Rows.Add("問2", "1,3", "3", "6");
            QuestionSettingManager.ConvertFileContentsToQuestionSetting(sheet, "S", file, ref e, null);
            // Converted rows take the file's answer, points and type as the text given, including
            // the comma-joined answer 1,3.
            Assert.Equal(new[] { "2|4|0", "1,3|3|6" }, e.DisplayQuestionSettingDt.AsEnumerable().Select(r => r["正解"] + "|" + r["配点"] + "|" + r["採点タイプ"]));
        }

        // A new user's test of the shipped sheet: a file of answers and points checked as the import
        // window checks it (the importer reads the sheet's freeFormat option) and taken into the
        // test's setting as the question-setting window takes it; a bad file is refused.
        [Fact]
        public void ImportedFileOnATestOfTheShippedSheet_GivesItsAnswersAndPoints()
        {
            string dir = Path.Combine(Path.GetTempPath(), "qsimport" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string scanned = ShippedSheet.Copy(dir, "SCANNEDDATABOOK");
            // The sheet info comes from a copied shipped file, and the test's setting belongs to a
            // new type3 unit added to the copied scanned data.
            var sheet = SheetInfoEntity.CreateSheetInfoEntity(ShippedSheet.Copy(dir, "SHEETINFO"), Path.Combine(dir, "sheet"), new[] { ShippedSheet.Type }, Core.BaseDAO.DBType.SQLite);
            var units = new DataunitEntity(scanned, Core.BaseDAO.DBType.SQLite);
            var e = new QuestionSettingEntity(scanned, DataunitAndNamelistTests.AddUnit(ref units, 0, DataunitType.type3, "小テスト", "sheetType", ShippedSheet.Type), sheet, ShippedSheet.Type, QuestionSettingEntity.DBType);

            var items = new[] { "設問", "正解", "配点", "採点タイプ" }.Select((n, i) => new ImportEntity.ImportItem { importItemName = n, targetColumnName = (i + 1) + "列目" }).ToList();
            DataTable Import(string file, out string alert)
            {
                File.WriteAllText(Path.Combine(dir, "import.csv"), file, Encoding.GetEncoding("Shift_JIS"));
                using (var import = new ImportEntity())
                {
                    import.UpdateFileContents(Path.Combine(dir, "import.csv"));
                    alert = ImporterIF.Importer.GetAlertString_QuestionSetting(import, items, "CSVファイル", 0, 4, sheet, ShippedSheet.Type, null, 1, false);
                    // The same import object gives both the alert and the converted table, so both
                    // come from one read of the file.
                    return import.GetFileContentsDt(items, "CSVファイル", 0, 4);
                }
            }
            var imported = Import("問1,2,4,0\n問2,1,4,0\n問3,3,4,0\n問4,4,4,0\n問5,1,4,0\n", out string good);
            Assert.Equal("", good);
            QuestionSettingManager.ConvertFileContentsToQuestionSetting(sheet, ShippedSheet.Type, imported, ref e, null);
            Assert.Equal(new[] { "問1:2|4", "問2:1|4", "問3:3|4", "問4:4|4", "問5:1|4" }, e.DisplayQuestionSettingDt.AsEnumerable().Select(r => r["設問"] + ":" + r["正解"] + "|" + r["配点"]));
            // Only 問2's scoring type differs from the good file.
            Import("問1,2,4,0\n問2,1,4,abc\n問3,3,4,0\n問4,4,4,0\n問5,1,4,0\n", out string bad);
            Assert.Contains("採点タイプに使用できない文字", bad);
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        static E Fill<E>(string field, DataSet ds)
        {
            // Allocates E without running any constructor, so nothing is read from a data file. If
            // E has no private instance field of that name, GetField returns null and SetValue
            // throws.
            var e = (E)FormatterServices.GetUninitializedObject(typeof(E));
            typeof(E).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(e, ds);
            return e;
        }

        static void Table(DataSet ds, string name, params string[] rows)
        {
            var t = ds.Tables.Add(name);
            foreach (var row in rows)
            {
                // Each row is "name:value" pairs joined by commas, so a value cannot hold a comma,
                // and text after a second colon is dropped.
                var cells = row.Split(',').Select(c => c.Split(':')).ToArray();
                // A column's type is set by the first row that has it: long when its value parses
                // as one, except markValue, which stays text.
                foreach (var c in cells.Where(c => !t.Columns.Contains(c[0])))
                    t.Columns.Add(c[0], long.TryParse(c[1], out _) && c[0] != "markValue" ? typeof(long) : typeof(string));
                var r = t.NewRow();
                foreach (var c in cells) r[c[0]] = c[1];
                t.Rows.Add(r);
            }
        }
    }
}
