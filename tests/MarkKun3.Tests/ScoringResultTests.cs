using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Core;
using Definition;
using Xunit;

namespace MarkKun3.Tests
{
	// A small scored test: test 2 (sheet T1) read for three students (番号 1..3) with questions
	// 問1 (correct 1, 5 points), 問2 (correct 2, 5 points) and 問3 (not counted, 0 points), in
	// exam 3 (前期), which holds the students' name list.
	public class ScoredTestFixture : IDisposable
	{
		static readonly string components = Path.Combine(Path.GetDirectoryName(typeof(ScoredTestFixture).Assembly.Location), "Components");
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "scored_" + Guid.NewGuid().ToString("N"));
		public readonly string Scanned, SheetInfo;
		public const long TestID = 2, ExamID = 3;

		public ScoredTestFixture()
		{
			Directory.CreateDirectory(Dir);
			var q = new[] { "問1", "問2", "問3" };
			SheetInfo = Db("SHEETINFO.SSDATA", new[] {
				"INSERT INTO Sheet VALUES (1, 'T1', 'm', 'c', 1, 1)", "INSERT INTO SheetPage VALUES (1, 1, 'True', 'A4', 210, 297, 0, 'P1', 1, 1)",
				"INSERT INTO MarkCategory VALUES (1, '番号', '番号', 1, 0, 1, '', '', 0, '', 'FALSE', 'FALSE', '#000000', '番号', 1, '')",
				"INSERT INTO OptionValue VALUES (1, 65536, 1, 'SHEET_APP', '1')",
				"INSERT INTO Part VALUES (1, 0, 40, 40, 30, 20, 0, 0, 120, 80)", "INSERT INTO Map_MarkCategory_Part VALUES (1, 1, 1)",
			}.Concat(q.SelectMany((n, i) => new[] {
				$"INSERT INTO MarkCategory VALUES ({i + 2}, '{n}', '{n}', 1, 0, {i + 2}, '', '', 0, '', 'FALSE', 'FALSE', '#000000', '{n}', 2, '')",
				$"INSERT INTO MarkArea VALUES ({i + 2}, {i + 2}, 'a', 'a', 1, 'False', 0)",
			})).Concat(q.SelectMany((n, i) => new[] { 1, 2, 3 }.Select(v =>
				$"INSERT INTO MarkUnit VALUES ({i * 3 + v}, {i + 2}, {v * 10}, {i * 10 + 50}, 4, 4, '{v}', 'False', {v}, 2)"))).ToArray());

			var marks = new[] { new[] { "1", "1", "2", "1" }, new[] { "2", "1", "1", "" }, new[] { "3", "2", "", "" } };
			var sql = new List<string> {
				"INSERT INTO DATAUNIT VALUES (1, 0, 'フォルダ', 0, 0)", "INSERT INTO DATAUNIT VALUES (2, 3, '小テスト', 3, 0)", "INSERT INTO DATAUNIT VALUES (3, 1, '前期', 1, 0)",
				"INSERT INTO DATAUNITOPTION VALUES (1, 2, 'sheetType', 'T1')", "INSERT INTO DATAUNITOPTION VALUES (2, 2, 'startDate', '2024/04/01')", "INSERT INTO DATAUNITOPTION VALUES (3, 3, 'startDate', '2024/04/01')", "INSERT INTO DATAUNITOPTION VALUES (4, 3, 'endDate', '2024/04/01')",
				"INSERT INTO ScannedDataPage VALUES (1, 1, 'T1', 'P1', 1, 1, 210, 297, 0)",
				"INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (16, 1, 'ParentDataUnitID', '2')",
				"INSERT INTO NAMELISTPROPERTY VALUES (1, 3, 1, '番号', 'True', 1, 1, 'False', '', '')",
				"INSERT INTO NAMELISTPROPERTY VALUES (2, 3, 1, '氏名', 'False', 0, 0, 'False', '', '')",
			};
			var groups = new[] { "番号" }.Concat(q).ToArray();
			for (int g = 0; g < groups.Length; g++)
			{
				sql.Add($"INSERT INTO Groups VALUES ({g + 1}, 1, 1, '{groups[g]}', '{groups[g]}', '{groups[g]}', {(g == 0 ? 1 : 2)}, 0, 0, NULL, {g + 1}, '{g == 0}')");
				sql.Add($"INSERT INTO MarkCategory (markCategoryID, groupID, sheetPageID, markCategoryName, displayName, readType, orderNumber, markGroupType) VALUES ({g + 1}, {g + 1}, 1, '{groups[g]}', '{groups[g]}', 0, {g + 1}, {(g == 0 ? 1 : 2)})");
			}
			for (int s = 1; s <= 3; s++)
			{
				sql.Add($"INSERT INTO ImageFile VALUES ({s}, {s}, 1, 1, '{s}.jpg', '{s}.jpg', 'P1', 0, 1, 0, 'False')");
				sql.Add($"INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (32, {s}, 'ParentDataUnitID', '2')");
				for (int g = 0; g < 4; g++) sql.Add($"INSERT INTO ScannedDataCell VALUES ({s}, {g + 1}, '{marks[s - 1][g]}', 0)");
				sql.Add($"INSERT INTO NAMELIST VALUES ({s}, 3, 'True')");
				sql.Add($"INSERT INTO NAMELISTATTRIBUTE VALUES ({s * 2 - 1}, 3, {s}, 1, '{s}')");
				sql.Add($"INSERT INTO NAMELISTATTRIBUTE VALUES ({s * 2}, 3, {s}, 2, '生徒{s}')");
			}
			for (int i = 0; i < q.Length; i++)
				sql.Add($"INSERT INTO QUESTIONTABLE VALUES ({i + 1}, 2, NULL, NULL, '{q[i]}', '{i + 1}', {i + 1}, 1, {(i < 2 ? 0 : 11)}, '{i + 1}', {(i < 2 ? 5 : 0)}, 0, 'False')");
			Scanned = Db("SCANNEDDATABOOK.SSDATA", sql.ToArray());
		}

		string Db(string template, params string[] sql)
		{
			string path = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".SSDATA");
			File.Copy(Path.Combine(components, template), path);
			using (var conn = new SQLiteConnection("Data Source=" + path))
			{
				conn.Open();
				foreach (string s in sql)
					using (var cmd = new SQLiteCommand(s, conn)) cmd.ExecuteNonQuery();
			}
			return "Data Source=" + path + ";Cache=Shared;PRAGMA journal_mode=WAL;";
		}

		public SheetInfoEntity Sheet => SheetInfoEntity.CreateSheetInfoEntity(SheetInfo, Path.Combine(Dir, "sheet"), new[] { "T1" }, BaseDAO.DBType.SQLite);

		public void Dispose()
		{
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}

	public class ScoringResultTests : IClassFixture<ScoredTestFixture>
	{
		readonly ScoredTestFixture f;
		public ScoringResultTests(ScoredTestFixture f) { this.f = f; }

		DataTable Display() => ScoringResultIF.DisplayDtCreatorIF.CreateDisplayDt(ScoredTestFixture.TestID, ScoredTestFixture.ExamID, f.Sheet, "T1",
			f.Scanned, BaseDAO.DBType.SQLite, f.Dir, f.Scanned, BaseDAO.DBType.SQLite, f.Scanned, BaseDAO.DBType.SQLite, "0|0|1", null);

		// 033 as the scoring-result window asks for its table: the correct-answer and points rows
		// first, then one row a student with the name from the name list and the score; 問3
		// (counted nowhere, 0 points) is left out.
		[Fact]
		public void ScoringResultTable_ThroughScoringResultIF()
		{
			DataTable dt = Display();
			Assert.False(dt.Columns.Contains("問3"));
			Assert.Equal(new object[] { "1", "2" }, new[] { dt.Rows[0]["問1"], dt.Rows[0]["問2"] });
			Assert.Equal(new object[] { "5", "5" }, new[] { dt.Rows[1]["問1"], dt.Rows[1]["問2"] });
			var students = dt.AsEnumerable().Skip(2).Select(r => r["氏名"] + ":" + r["得点"]);
			Assert.Equal(new[] { "生徒1:10", "生徒2:5", "生徒3:0" }, students);
		}

		// 036 drops the questions counted nowhere with 0 points, and the 年/クラス/番号 columns whose
		// digit count is 0 ("年|クラス|番号"), and only those.
		[Fact]
		public void NumberColumnsWithNoDigitsAreDropped()
		{
			var e = new CommonConfirmerBL.QuestionSetting(f.Scanned, ScoredTestFixture.TestID, f.Sheet, "T1", BaseDAO.DBType.SQLite).questionSettingEntity;
			var dt = new DataTable();
			foreach (var c in new[] { "年", "クラス", "番号", "問1", "問2", "問3" }) dt.Columns.Add(c);
			ScoringResultBL.DisplayDtCreator.RemoveNotUseColumn(ref dt, e, "0|2|0");
			Assert.Equal(new[] { "クラス", "問1", "問2" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
		}

		// 036's C4th file (EPPlus): three header rows, the full-marks row, then each student with
		// year and class written as text ("1年", "2組") and the scores of the chosen category items.
		[Fact]
		public void C4thFileHoldsHeaderFullMarksAndStudents()
		{
			var dt = new DataTable();
			foreach (var c in new[] { "年", "クラス", "番号", "氏名", "観点 - 知識", "観点 - 思考" }) dt.Columns.Add(c);
			dt.Rows.Add("", "", "", "正解", "", "");
			dt.Rows.Add("", "", "", "-", "6", "4");
			dt.Rows.Add("1", "2", "3", "生徒1", "5", "1");
			string path = Path.Combine(f.Dir, "c4th.xlsx");
			new ScoringResultBL.OutputScoringResult_C4th().outputScoringResult(dt, "小テスト", "前期", new List<string> { "知識", "思考" }, true, "2024", "1", new List<string> { "知識", "思考" }, "観点", path);

			using (var p = new OfficeOpenXml.ExcelPackage(new FileInfo(path)))
			{
				var ws = p.Workbook.Worksheets["小テスト"];
				Assert.Equal(new object[] { "前期", "大問2", "思考" }, new[] { ws.Cells[1, 8].Value, ws.Cells[2, 9].Value, ws.Cells[3, 9].Value });
				Assert.Equal(new object[] { "満点", "6", "4" }, new[] { ws.Cells[4, 7].Value, ws.Cells[4, 8].Value, ws.Cells[4, 9].Value });
				Assert.Equal(new object[] { "1年", "2組", "3", "生徒1", "2024", "1", "5", "1" }, Enumerable.Range(2, 8).Select(c => ws.Cells[5, c].Value));
			}
		}

		// 033's file output picks the writer by extension; CSV carries the column names and rows,
		// any other extension is refused before anything is written.
		[Fact]
		public void FileCreatorWritesCsvAndRefusesOtherExtensions()
		{
			var dt = new DataTable();
			dt.Columns.Add("氏名"); dt.Columns.Add("得点");
			dt.Rows.Add("生徒1", "10");
			string csv = Path.Combine(f.Dir, "result.csv");
			ScoringResultIF.FileCreator.OutputFile(dt.Copy(), csv, null);
			Assert.Equal(new[] { "氏名,得点", "生徒1,10" }, File.ReadAllLines(csv, System.Text.Encoding.GetEncoding("Shift_JIS")).Select(l => l.Replace("\"", "")));
			Assert.Throws<ArgumentOutOfRangeException>(() => ScoringResultIF.FileCreator.OutputFile(dt.Copy(), Path.Combine(f.Dir, "result.txt"), null));
			Assert.False(File.Exists(Path.Combine(f.Dir, "result.txt")));
		}

		// 022: a test's customised reports come from its sheet type's folder under the report
		// folder when there is one.
		[Fact]
		public void ReportFolderOfATestFollowsItsSheetType()
		{
			var units = new DataunitEntity(f.Scanned, BaseDAO.DBType.SQLite);
			string custom = Path.Combine(f.Dir, "CustomSetting");
			Assert.Equal(Path.Combine(custom, "report"), ReportCreatorIF.ReportFolderPathGetter.GetReportFolderPath(units, ScoredTestFixture.TestID, custom));
			Directory.CreateDirectory(Path.Combine(custom, "report", "T1"));
			Assert.Equal(Path.Combine(custom, "report", "T1"), ReportCreatorIF.ReportFolderPathGetter.GetReportFolderPath(units, ScoredTestFixture.TestID, custom));
			Assert.Equal(Path.Combine(custom, "report"), ReportCreatorIF.ReportFolderPathGetter.GetReportFolderPath(units, 1, custom));
		}
	}
}
