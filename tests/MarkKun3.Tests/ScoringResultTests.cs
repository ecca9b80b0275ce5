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
	// A small scored test: test 2 (the shipped sheet, set up as the program does) read for three
	// students (番号 0001..0003) with questions 問1 (correct 1, 5 points), 問2 (correct 2, 5 points)
	// and 問3..問5 (not counted, 0 points), in exam 3 (前期), which holds the students' name list.
	public class ScoredTestFixture : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "scored_" + Guid.NewGuid().ToString("N"));
		public readonly string Scanned, SheetInfo;
		public const long TestID = 2, Test2ID = 4, ExamID = 3;

		public ScoredTestFixture()
		{
			Directory.CreateDirectory(Dir);
			SheetInfo = ShippedSheet.Copy(Dir, "SHEETINFO");
			Scanned = ShippedSheet.Copy(Dir, "SCANNEDDATABOOK");
			Exec("INSERT INTO DATAUNIT VALUES (1, 0, 'フォルダ', 0, 0)", "INSERT INTO DATAUNIT VALUES (2, 3, '小テスト', 3, 0)", "INSERT INTO DATAUNIT VALUES (3, 1, '前期', 1, 0)",
				$"INSERT INTO DATAUNITOPTION VALUES (1, 2, 'sheetType', '{ShippedSheet.Type}')", "INSERT INTO DATAUNITOPTION VALUES (2, 2, 'startDate', '2024/04/01')",
				"INSERT INTO DATAUNITOPTION VALUES (3, 3, 'startDate', '2024/04/01')", "INSERT INTO DATAUNITOPTION VALUES (4, 3, 'endDate', '2024/04/01')");
			CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(new[] { ShippedSheet.Type }, Scanned, TestID, SheetInfo, Path.Combine(Dir, "sheet"), BaseDAO.DBType.SQLite, BaseDAO.DBType.SQLite);

			// 番号 is group 1, 問q group q + 1.
			var marks = new[] { new[] { "0001", "1", "2", "1", "", "" }, new[] { "0002", "1", "1", "", "", "" }, new[] { "0003", "2", "", "", "", "" } };
			var sql = new List<string> {
				"INSERT INTO NAMELISTPROPERTY VALUES (1, 3, 1, '番号', 'True', 4, 4, 'False', '', '')",
				"INSERT INTO NAMELISTPROPERTY VALUES (2, 3, 1, '氏名', 'False', 0, 0, 'False', '', '')",
			};
			for (int s = 1; s <= 3; s++)
			{
				sql.Add($"INSERT INTO ImageFile VALUES ({s}, {s}, 1, 1, '{s}.jpg', '{s}.jpg', '1101', 0, 1, 0, 'False')");
				sql.Add($"INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (32, {s}, 'ParentDataUnitID', '2')");
				for (int g = 0; g < 6; g++) sql.Add($"INSERT INTO ScannedDataCell VALUES ({s}, {g + 1}, '{marks[s - 1][g]}', 0)");
				sql.Add($"INSERT INTO NAMELIST VALUES ({s}, 3, 'True')");
				sql.Add($"INSERT INTO NAMELISTATTRIBUTE VALUES ({s * 2 - 1}, 3, {s}, 1, '000{s}')");
				sql.Add($"INSERT INTO NAMELISTATTRIBUTE VALUES ({s * 2}, 3, {s}, 2, '生徒{s}')");
			}
			for (int i = 0; i < 5; i++)
				sql.Add($"INSERT INTO QUESTIONTABLE VALUES ({i + 1}, 2, NULL, NULL, '問{i + 1}', '{i + 1}', {i + 1}, 1, {(i < 2 ? 0 : 11)}, '{i + 1}', {(i < 2 ? 5 : 0)}, 0, 'False')");
			Exec(sql.ToArray());

			// Test 4 (小テスト2) of the same sheet, made with the exam's own テスト作成 (a subject, 教科),
			// read for student 1 alone, who leaves its one question (問1, 5 points) blank: 0 points.
			// Its 番号 is group 8, 問1 group 9 (test 2's seven, 科目 the last, come first).
			Exec("INSERT INTO DATAUNIT VALUES (4, 3, '小テスト2', 2, 0)", $"INSERT INTO DATAUNITOPTION VALUES (5, 4, 'sheetType', '{ShippedSheet.Type}')", "INSERT INTO DATAUNITOPTION VALUES (6, 4, 'startDate', '2024/04/01')");
			CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(new[] { ShippedSheet.Type }, Scanned, Test2ID, SheetInfo, Path.Combine(Dir, "sheet"), BaseDAO.DBType.SQLite, BaseDAO.DBType.SQLite);
			Exec("INSERT INTO ImageFile VALUES (4, 4, 2, 1, '4.jpg', '4.jpg', '1101', 0, 1, 0, 'False')", "INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (32, 4, 'ParentDataUnitID', '4')",
				"INSERT INTO ScannedDataCell VALUES (4, 8, '0001', 0)", "INSERT INTO ScannedDataCell VALUES (4, 9, '', 0)", "INSERT INTO QUESTIONTABLE VALUES (6, 4, NULL, NULL, '問1', '1', 1, 1, 0, '1', 5, 0, 'False')");
		}

		void Exec(params string[] sql)
		{
			using (var conn = new SQLiteConnection(Scanned.Split(';')[0]))
			{
				conn.Open();
				foreach (string s in sql)
					using (var cmd = new SQLiteCommand(s, conn)) cmd.ExecuteNonQuery();
			}
		}

		public SheetInfoEntity Sheet => SheetInfoEntity.CreateSheetInfoEntity(SheetInfo, Path.Combine(Dir, "sheet"), new[] { ShippedSheet.Type }, BaseDAO.DBType.SQLite);

		public void Dispose()
		{
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}

	public class ScoringResultTests : IClassFixture<ScoredTestFixture>
	{
		readonly ScoredTestFixture f;
		public ScoringResultTests(ScoredTestFixture f) { this.f = f; }

		DataTable Display() => ScoringResultIF.DisplayDtCreatorIF.CreateDisplayDt(ScoredTestFixture.TestID, ScoredTestFixture.ExamID, f.Sheet, ShippedSheet.Type,
			f.Scanned, BaseDAO.DBType.SQLite, f.Dir, f.Scanned, BaseDAO.DBType.SQLite, f.Scanned, BaseDAO.DBType.SQLite, "0|0|1", null);

		// ScoringResultIF's as the scoring-result window asks for its table: the correct-answer and points rows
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

		// ScoringResultBL's drops the questions counted nowhere with 0 points, and the 年/クラス/番号 columns whose
		// digit count is 0 ("年|クラス|番号"), and only those.
		[Fact]
		public void NumberColumnsWithNoDigitsAreDropped()
		{
			var e = new CommonConfirmerBL.QuestionSetting(f.Scanned, ScoredTestFixture.TestID, f.Sheet, ShippedSheet.Type, BaseDAO.DBType.SQLite).questionSettingEntity;
			var dt = new DataTable();
			foreach (var c in new[] { "年", "クラス", "番号", "問1", "問2", "問3", "問4", "問5" }) dt.Columns.Add(c);
			ScoringResultBL.DisplayDtCreator.RemoveNotUseColumn(ref dt, e, "0|2|0");
			Assert.Equal(new[] { "クラス", "問1", "問2" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
		}

		// ScoringResultBL's C4th file (EPPlus): three header rows, the full-marks row, then each student with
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

		// ScoringResultIF's file output picks the writer by extension; CSV carries the column names and rows,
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

		// ReportCreatorIF: a test's customised reports come from its sheet type's folder under the report
		// folder when there is one.
		[Fact]
		public void ReportFolderOfATestFollowsItsSheetType()
		{
			var units = new DataunitEntity(f.Scanned, BaseDAO.DBType.SQLite);
			string custom = Path.Combine(f.Dir, "CustomSetting");
			Assert.Equal(Path.Combine(custom, "report"), ReportCreatorIF.ReportFolderPathGetter.GetReportFolderPath(units, ScoredTestFixture.TestID, custom));
			Directory.CreateDirectory(Path.Combine(custom, "report", ShippedSheet.Type));
			Assert.Equal(Path.Combine(custom, "report", ShippedSheet.Type), ReportCreatorIF.ReportFolderPathGetter.GetReportFolderPath(units, ScoredTestFixture.TestID, custom));
			Assert.Equal(Path.Combine(custom, "report"), ReportCreatorIF.ReportFolderPathGetter.GetReportFolderPath(units, 1, custom));
		}
	}
}
