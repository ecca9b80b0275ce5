using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Definition;
using Xunit;
using DBType = Core.BaseDAO.DBType;

namespace MarkKun3.Tests
{
	/// <summary>
	/// Data units, name lists and scanned data of a unit, each on a copy of the SQLite template a data
	/// folder starts from.
	/// </summary>
	public class DataunitAndNamelistTests
	{
		private static readonly string outDir = Path.GetDirectoryName(typeof(DataunitAndNamelistTests).Assembly.Location);

		private static string NewDb()
		{
			var db = Path.Combine(Path.GetTempPath(), "du_" + Guid.NewGuid().ToString("N") + ".SSDATA");
			File.Copy(Path.Combine(outDir, "Components", "SCANNEDDATABOOK.SSDATA"), db);
			return "Data Source=" + db + ";Cache=Shared;PRAGMA journal_mode=WAL;";
		}

		private static void Exec(string conn, string sql)
		{
			using (var c = new SQLiteConnection(conn)) { c.Open(); using (var cmd = new SQLiteCommand(sql, c)) cmd.ExecuteNonQuery(); }
		}

		private static long Count(string conn, string sql)
		{
			using (var c = new SQLiteConnection(conn)) { c.Open(); using (var cmd = new SQLiteCommand(sql, c)) return (long)cmd.ExecuteScalar(); }
		}

		// ---- data units ----

		// A unit as the program's windows make it: a key row with ID 0 and one option row per setting.
		internal static long AddUnit(ref DataunitEntity entity, long parentId, DataunitType type, string name, params string[] options)
		{
			DataSet ds = entity.GetDataunitDs(-1);
			ds.Tables["DATAUNIT"].Rows.Add(0L, parentId, name, (long)type);
			for (int i = 0; i < options.Length; i += 2) ds.Tables["DATAUNITOPTION"].Rows.Add(null, parentId, options[i], options[i + 1]);
			DataunitIF.DataunitManager.AddDataunit(ds, ref entity);
			return (long)ds.Tables["DATAUNIT"].Rows[0]["DATAUNITID"];
		}

		private static Dictionary<string, string> Options(DataunitEntity entity, long id) =>
			entity.GetDataunitDs(id).Tables["DATAUNITOPTION"].AsEnumerable().ToDictionary(r => r["DATAUNITOPTIONNAME"].ToString(), r => r["DATAUNITOPTIONTYPE"].ToString());

		// A folder, an exam in it and a test in the exam, made through the IF the windows call, are
		// stored with new IDs, their types and their options, and read back by a new entity.
		[Fact]
		public void DataunitIF_MakesUnitsStoredWithTheirOptions()
		{
			string conn = NewDb();
			var entity = new DataunitEntity(conn, DBType.SQLite);
			long folder = AddUnit(ref entity, 0, DataunitType.type0, "2024年度");
			long exam = AddUnit(ref entity, folder, DataunitType.type1, "前期中間", "numberType", "1", "number_digit", "4");
			long test = AddUnit(ref entity, exam, DataunitType.type3, "数学", "sheetType", "SN-0401");

			var stored = new DataunitEntity(conn, DBType.SQLite);
			Assert.Equal(new long[] { 1, 2, 3 }, new[] { folder, exam, test });
			Assert.Equal(new[] { "2024年度", "前期中間", "数学" }, new[] { folder, exam, test }.Select(stored.GetDataunitName));
			Assert.Equal(new[] { DataunitType.type0, DataunitType.type1, DataunitType.type3 }, new[] { folder, exam, test }.Select(stored.GetDataunitType).ToArray());
			Assert.Equal(new Dictionary<string, string> { ["numberType"] = "1", ["number_digit"] = "4" }, Options(stored, exam));
			Assert.Equal("SN-0401", stored.GetOptionValue(test, "sheetType"));
		}

		// Moving a unit: the alert comes back and nothing moves when the target is the unit itself,
		// one of its children or a test, or for a subject an exam with another number column;
		// otherwise the new parent is stored. Removing a unit takes its children and their options
		// with it.
		[Fact]
		public void DataunitIF_MovesOnlyWhereAllowedAndRemovesWithChildren()
		{
			string conn = NewDb();
			var entity = new DataunitEntity(conn, DBType.SQLite);
			long top = AddUnit(ref entity, 0, DataunitType.type_minus1, "top");
			long folderA = AddUnit(ref entity, top, DataunitType.type0, "A");
			long folderB = AddUnit(ref entity, top, DataunitType.type0, "B");
			long test1 = AddUnit(ref entity, folderA, DataunitType.type3, "t1", "sheetType", "SN-0401");
			long test2 = AddUnit(ref entity, folderB, DataunitType.type3, "t2", "sheetType", "SN-0401");

			Assert.Equal("移動対象を正しく選択してください。", DataunitIF.DataunitManager.MoveDataunit(folderA, folderA, ref entity));
			Assert.Equal("子/孫フォルダには移動できません。", DataunitIF.DataunitManager.MoveDataunit(folderA, test1, ref entity));
			Assert.Equal("テストの下には配置できません。", DataunitIF.DataunitManager.MoveDataunit(test1, test2, ref entity));
			Assert.Equal("", DataunitIF.DataunitManager.MoveDataunit(test1, folderB, ref entity));
			Assert.Equal(new[] { test1, test2 }, new DataunitEntity(conn, DBType.SQLite).GetChildDataunitIdList(folderB));

			// A subject moves only to an exam whose number column has the same form and digits.
			// (A subject carries the number column of the exam it was made in.)
			string[] digits4 = { "numberType", "1", "number_digit", "4" };
			long exam4 = AddUnit(ref entity, top, DataunitType.type1, "e4", digits4);
			long exam5 = AddUnit(ref entity, top, DataunitType.type1, "e5", "numberType", "1", "number_digit", "5");
			long exam4b = AddUnit(ref entity, top, DataunitType.type1, "e4b", digits4);
			long subject = AddUnit(ref entity, exam4, DataunitType.type2, "国語", digits4);
			Assert.Equal("番号欄の形式・番号欄の桁数が異なる試験には移動できません。", DataunitIF.DataunitManager.MoveDataunit(subject, exam5, ref entity));
			Assert.Equal("", DataunitIF.DataunitManager.MoveDataunit(subject, exam4b, ref entity));
			Assert.Equal(exam4b, new DataunitEntity(conn, DBType.SQLite).GetParentDataunitID(subject));

			DataunitIF.DataunitManager.RemoveDataunitById(folderB, ref entity);
			var stored = new DataunitEntity(conn, DBType.SQLite);
			Assert.Equal(new[] { top, folderA, exam4, exam5, exam4b, subject }, stored.KeyDt.AsEnumerable().Select(r => (long)r["DATAUNITID"]));
			Assert.Empty(Options(stored, test1));
			Assert.Equal(2, Options(stored, subject).Count);
		}

		// The number digits of a test may change while nothing stands on them: a test on its own
		// not while it has a name list, a test in an exam whatever its own list (the exam's list is
		// the one it uses), and neither once a sheet has been read for it.
		[Fact]
		public void DataunitIF_TestNumberChangeableUntilItsListOrReadSheetsStandOnIt()
		{
			string conn = NewDb();
			var entity = new DataunitEntity(conn, DBType.SQLite);
			long exam = AddUnit(ref entity, 0, DataunitType.type1, "前期中間");
			long inExam = AddUnit(ref entity, exam, DataunitType.type3, "数学");
			long alone = AddUnit(ref entity, 0, DataunitType.type3, "小テスト");
			NewList(conn, inExam);
			NewList(conn, alone);
			Func<long, bool> changeable = id => DataunitIF.DataunitManager.ChangeableTestNumber(id, entity, conn, DBType.SQLite, conn, DBType.SQLite);

			Assert.True(changeable(inExam));
			Assert.False(changeable(alone));
			Exec(conn, $"INSERT INTO ImageFile (imageFileOrderNumber) VALUES (1); INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (32, 1, 'ParentDataUnitID', '{inExam}');");
			Assert.False(changeable(inExam));
		}

		// Copying an exam: the copy stands beside the source under a new ID with the new name and
		// dates, keeps its other settings but not its codes, and its tests and name lists are
		// copied under new IDs; the source is left as it was.
		[Fact]
		public void CopierIF_CopiesAnExamWithItsSettingsTestsAndNamelistUnderNewIds()
		{
			string conn = NewDb();
			var entity = new DataunitEntity(conn, DBType.SQLite);
			long folder = AddUnit(ref entity, 0, DataunitType.type0, "2024年度");
			long exam = AddUnit(ref entity, folder, DataunitType.type1, "前期中間", "numberType", "1", "number_digit", "4",
				"startDate", "2024/05/01 00:00:00", "endDate", "2024/05/02 00:00:00", "qExamCode", "E1");
			long test = AddUnit(ref entity, exam, DataunitType.type3, "数学", "sheetType", "SN-0401", "qCode", "Q1");
			var names = NewList(conn, exam);
			NamelistIF.NamelistManager.ImportNamelistFromFile(ImportRows("0001", "山田"), false, ref names);

			DateTime start = new DateTime(2025, 5, 1), end = new DateTime(2025, 5, 2);
			long copy = DataunitIF.CopierIF.CopyExam(ref entity, exam, "前期中間(コピー)", start, end, true, true, false, false,
				conn, DBType.SQLite, conn, DBType.SQLite, false, Path.GetTempPath(), false);

			var stored = new DataunitEntity(conn, DBType.SQLite);
			Assert.NotEqual(exam, copy);
			Assert.Equal(folder, stored.GetParentDataunitID(copy));
			Assert.Equal("前期中間(コピー)", stored.GetDataunitName(copy));
			Assert.Equal(new Dictionary<string, string> { ["numberType"] = "1", ["number_digit"] = "4", ["startDate"] = start.ToString(), ["endDate"] = end.ToString() },
				Options(stored, copy));
			long copiedTest = Assert.Single(stored.GetChildDataunitIdList(copy));
			Assert.NotEqual(test, copiedTest);
			Assert.Equal(new[] { "数学", "SN-0401" }, new[] { stored.GetDataunitName(copiedTest), stored.GetOptionValue(copiedTest, "sheetType") });
			Assert.Equal("", stored.GetOptionValue(copiedTest, "qCode"));
			Assert.Equal("山田", Assert.Single(new NamelistEntity(conn, copy, (DataTable)null, DBType.SQLite).DisplayNamelistDt.AsEnumerable())["氏名"]);
			Assert.Equal("E1", stored.GetOptionValue(exam, "qExamCode"));
			Assert.Equal(new[] { test }, stored.GetChildDataunitIdList(exam));
		}

		// Copying an exam whose test uses the sheet a new install ships, as the exam copy window
		// does (with the sheets, categories and questions of its tests), after the test's answers
		// and points were saved as the question-setting window saves them (with its default
		// category 観点): the test is copied with its sheet type, questions and category items.
		[Fact]
		public void CopierIF_CopiesAnExamWhoseTestUsesTheShippedSheet()
		{
			string dir = Path.Combine(Path.GetTempPath(), "du_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string conn = ShippedSheet.Copy(dir, "SCANNEDDATABOOK");
			var entity = new DataunitEntity(conn, DBType.SQLite);
			long exam = AddUnit(ref entity, 0, DataunitType.type1, "前期中間");
			long test = AddUnit(ref entity, exam, DataunitType.type3, "数学", "sheetType", ShippedSheet.Type);
			var sheet = SheetInfoEntity.CreateSheetInfoEntity(ShippedSheet.Copy(dir, "SHEETINFO"), Path.Combine(dir, "sheet"), new[] { ShippedSheet.Type }, DBType.SQLite);
			var setting = new Definition.QuestionSetting.QuestionSettingEntity(conn, test, sheet, ShippedSheet.Type, DBType.SQLite);
			QuestionSettingIF.QuestionSettingManager.AddQuestionCategory("観点", test, ref setting);
			foreach (DataRow row in setting.DisplayQuestionSettingDt.Rows) { row["正解"] = "1"; row["配点"] = "2"; }
			Assert.True(QuestionSettingIF.QuestionSettingManager.CheckRegisterableEntity(setting.DisplayQuestionSettingDt, setting));
			QuestionSettingIF.QuestionSettingManager.SaveQuestionSetting(ref setting, test);

			long copy = DataunitIF.CopierIF.CopyExam(ref entity, exam, "前期中間(コピー)", DateTime.Today, DateTime.Today, true, true, true, true,
				conn, DBType.SQLite, conn, DBType.SQLite, false, dir, sheet, Path.Combine(dir, exam.ToString()), conn, false);

			var stored = new DataunitEntity(conn, DBType.SQLite);
			long copiedTest = Assert.Single(stored.GetChildDataunitIdList(copy));
			Assert.Equal(new[] { "数学", ShippedSheet.Type }, new[] { stored.GetDataunitName(copiedTest), stored.GetOptionValue(copiedTest, "sheetType") });
			var copied = new Definition.QuestionSetting.QuestionSettingEntity(conn, copiedTest, sheet, ShippedSheet.Type, DBType.SQLite);
			Assert.Equal(Enumerable.Repeat("1|2", 5), copied.DisplayQuestionSettingDt.AsEnumerable().Select(r => r["正解"] + "|" + r["配点"]));
			Assert.Equal(new long[] { 5, 5 }, new[] { test, copiedTest }.Select(t => Count(conn, $"SELECT COUNT(*) FROM QUESTIONCATEGORYITEMTABLE WHERE PARENTID = {t}")));
			SQLiteConnection.ClearAllPools();
			Directory.Delete(dir, true);
		}

		// ---- name lists ----

		// The list the program builds for a test: a 4-digit key number and the name (at most 100).
		private static NamelistEntity NewList(string conn, long parentId)
		{
			DataTable baseDt = NamelistIF.NamelistManager.GetEmptyPropertyDt(conn, DBType.SQLite);
			baseDt.Rows.Add(null, parentId, 1L, "番号", "True", 4L, 4L, "True", "True", "^[0-9]+$");
			baseDt.Rows.Add(null, parentId, 1L, "氏名", "False", 0L, 100L, "True", "False", "");
			var entity = new NamelistEntity(conn, parentId, baseDt, DBType.SQLite);
			NamelistIF.NamelistManager.RegistUnregisteredProperties(conn, ref entity);
			return entity;
		}

		private static DataTable ImportRows(params string[] numberAndName)
		{
			var dt = new DataTable();
			dt.Columns.Add("NAMELISTID", typeof(long));
			dt.Columns.Add("PARENTID", typeof(long));
			dt.Columns.Add("番号");
			dt.Columns.Add("氏名");
			for (int i = 0; i < numberAndName.Length; i += 2) dt.Rows.Add(null, null, numberAndName[i], numberAndName[i + 1]);
			return dt;
		}

		private static Dictionary<string, string> Examinee(string number, string name) =>
			new Dictionary<string, string> { ["番号"] = number, ["氏名"] = name };

		// A list read from a file through the window's IF is stored and read back; a second file
		// with a number already there overwrites the name only when asked to.
		[Fact]
		public void NamelistIF_ImportsAListAndOverwritesOnlyWhenAsked()
		{
			string conn = NewDb();
			var entity = NewList(conn, 10);
			NamelistIF.NamelistManager.ImportNamelistFromFile(ImportRows("0001", "山田", "０００２", "佐藤"), false, ref entity);

			var names = new Func<Dictionary<string, string>>(() => new NamelistEntity(conn, 10, (DataTable)null, DBType.SQLite).DisplayNamelistDt
				.AsEnumerable().ToDictionary(r => r["番号"].ToString(), r => r["氏名"].ToString()));
			// The key number is narrowed (full-width digits to half-width) before it is stored.
			Assert.Equal(new Dictionary<string, string> { ["0001"] = "山田", ["0002"] = "佐藤" }, names());

			NamelistIF.NamelistManager.ImportNamelistFromFile(ImportRows("0001", "田中"), false, ref entity);
			Assert.Equal("山田", names()["0001"]);
			NamelistIF.NamelistManager.ImportNamelistFromFile(ImportRows("0001", "田中", "0003", "鈴木"), true, ref entity);
			Assert.Equal(new Dictionary<string, string> { ["0001"] = "田中", ["0002"] = "佐藤", ["0003"] = "鈴木" }, names());
		}

		// Registering an examinee: a number already in the list gives the duplication alert (not
		// for the examinee being edited), a bad value gives its own alert, and a file with a
		// number already there gives the overwrite alert.
		[Fact]
		public void NamelistBL_AlertsForDuplicateNumberBadValueAndOverwrite()
		{
			string conn = NewDb();
			var entity = NewList(conn, 10);
			NamelistBL.NamelistManager.ImportNamelistFromFile(ImportRows("0001", "山田"), false, ref entity);
			long id = (long)entity.DisplayNamelistDt.Rows[0]["NAMELISTID"];

			Assert.Equal("既に登録済みです。", NamelistBL.NamelistManager.GetAlert_RegistExaminee(0, Examinee("0001", "佐藤"), entity));
			Assert.Equal("", NamelistBL.NamelistManager.GetAlert_RegistExaminee(id, Examinee("0001", "山田"), entity));
			Assert.Equal("", NamelistBL.NamelistManager.GetAlert_RegistExaminee(0, Examinee("0002", "佐藤"), entity));

			string digits = NamelistBL.NamelistManager.GetAlert_RegistExaminee(0, Examinee("001", "佐藤"), entity);
			Assert.StartsWith("以下の情報が不正です。", digits);
			Assert.EndsWith("番号 : 桁数不一致", digits);
			Assert.EndsWith("番号 : フォーマット不一致", NamelistBL.NamelistManager.GetAlert_RegistExaminee(0, Examinee("00a1", "佐藤"), entity));
			Assert.EndsWith("氏名 : 登録可能な文字数(100文字)を超えています", NamelistBL.NamelistManager.GetAlert_RegistExaminee(0, Examinee("0002", new string('あ', 101)), entity));

			// Forbidden characters are checked only in properties added beside the base ones.
			NamelistBL.NamelistManager.AddNamelistProperty("部活", ref entity);
			var withClub = Examinee("0002", "佐<藤");
			withClub["部活"] = "<剣道>";
			Assert.Equal("以下の情報が不正です。" + Environment.NewLine + Environment.NewLine + "部活 : 使用不可の文字（ ( ) { } [ ] < > \" ' , / ; : ^ ~ = * + $ & % ! ? ¥ ）が使用されています",
				NamelistBL.NamelistManager.GetAlert_RegistExaminee(0, withClub, entity));

			Assert.Equal("以下の情報は既に登録されています。\n上書きしてもよろしいですか。\n\n番号：0001",
				NamelistBL.NamelistManager.GetOverwriteAlert_ImportFile(ImportRows("０００１", "田中", "0002", "佐藤"), entity));
			Assert.Equal("", NamelistBL.NamelistManager.GetOverwriteAlert_ImportFile(ImportRows("0002", "佐藤"), entity));
		}

		// A list whose key number is not its first property: a number already there is still found
		// as a duplicate, by the number alone.
		[Fact]
		public void NamelistBL_FindsTheDuplicateByTheKeyWhereverItStands()
		{
			string conn = NewDb();
			DataTable baseDt = NamelistIF.NamelistManager.GetEmptyPropertyDt(conn, DBType.SQLite);
			baseDt.Rows.Add(null, 10L, 1L, "氏名", "False", 0L, 100L, "True", "False", "");
			baseDt.Rows.Add(null, 10L, 1L, "番号", "True", 4L, 4L, "True", "True", "^[0-9]+$");
			var entity = new NamelistEntity(conn, 10, baseDt, DBType.SQLite);
			NamelistIF.NamelistManager.RegistUnregisteredProperties(conn, ref entity);
			NamelistIF.NamelistManager.AddExaminee(Examinee("0001", "山田"), ref entity);

			Assert.Equal("既に登録済みです。", NamelistBL.NamelistManager.GetAlert_RegistExaminee(0, Examinee("0001", "佐藤"), entity));
			Assert.Equal("", NamelistBL.NamelistManager.GetAlert_RegistExaminee(0, Examinee("0002", "山田"), entity));
		}

		// A list read over two units that both key on 番号 (as the attendance rate reads its
		// subjects): a student is found by the number alone.
		[Fact]
		public void NamelistOfSeveralUnits_FindsAStudentByTheKey()
		{
			string conn = NewDb();
			foreach (long unit in new[] { 10L, 11L })
			{
				DataTable baseDt = NamelistIF.NamelistManager.GetEmptyPropertyDt(conn, DBType.SQLite);
				baseDt.Rows.Add(null, unit, 1L, "番号", "True", 4L, 4L, "True", "True", "^[0-9]+$");
				baseDt.Rows.Add(null, unit, 1L, "氏名", "False", 0L, 100L, "True", "False", "");
				var entity = new NamelistEntity(conn, unit, baseDt, DBType.SQLite);
				NamelistIF.NamelistManager.RegistUnregisteredProperties(conn, ref entity);
				NamelistIF.NamelistManager.AddExaminee(Examinee("000" + (unit - 9), "生徒" + unit), ref entity);
			}
			var both = new NamelistEntity(conn, 10, null, DBType.SQLite, new List<long> { 10, 11 });

			Assert.Equal("生徒11", Assert.Single(NamelistBL.NamelistManager.GetTargetRow(new Dictionary<string, string> { ["番号"] = "0002" }, both))["氏名"]);
		}

		// Adding a student to an attendance subject's name list, with the properties the main
		// window makes for it from the year's number settings: a number of other digits is refused,
		// a right one is stored.
		[Fact]
		public void AttendanceSubjectNamelist_ChecksTheYearsNumberAndStoresTheStudent()
		{
			string conn = NewDb();
			var entity = new DataunitEntity(conn, DBType.SQLite);
			long year = AddUnit(ref entity, 0, DataunitType.type4, "2024年度", "numberType", "0", "number_digit", "4");
			long subject = AddUnit(ref entity, year, DataunitType.type5, "国語");
			DataTable properties = MarkKun3.MainModel.GetNamelistbaseProperties(entity, subject, year, Path.Combine(outDir, "Components", "MarkKunSetting.xml"), conn, DBType.SQLite);
			var list = new NamelistEntity(conn, subject, properties, DBType.SQLite);

			Assert.EndsWith("番号 : 桁数不一致", NamelistIF.NamelistManager.GetAlert_RegistExaminee(Examinee("001", "佐藤"), list));
			Assert.Equal("", NamelistIF.NamelistManager.GetAlert_RegistExaminee(Examinee("0001", "佐藤"), list));
			NamelistIF.NamelistManager.AddExaminee(Examinee("0001", "佐藤"), ref list);
			Assert.Equal("佐藤", Assert.Single(new NamelistEntity(conn, subject, (DataTable)null, DBType.SQLite).DisplayNamelistDt.AsEnumerable())["氏名"]);
		}

		// ---- scanned data ----

		// Removing a unit's scanned data deletes its pages and images with the rows that tie them to
		// the unit, and its folder; another unit's scanned data stays.
		[Fact]
		public void ScannedDataIF_RemovesTheScannedDataAndFolderOfOneUnit()
		{
			string conn = NewDb();
			foreach (long unit in new long[] { 5, 6 })
			{
				Exec(conn, $"INSERT INTO ScannedDataPage (scannedDataPageID, sheetID) VALUES ({unit}, 1);" +
					$"INSERT INTO ImageFile (imageFileOrderNumber, scannedDataPageID, fileName) VALUES ({unit}, {unit}, 'p{unit}.jpg');" +
					$"INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (16, {unit}, 'ParentDataUnitID', '{unit}');" +
					$"INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (32, {unit}, 'ParentDataUnitID', '{unit}');");
			}
			string folder = Path.Combine(Path.GetTempPath(), "du_" + Guid.NewGuid().ToString("N"), "5");
			Directory.CreateDirectory(Path.Combine(folder, "Image"));
			File.WriteAllText(Path.Combine(folder, "Image", "p5.jpg"), "x");

			ScannedDataIF.ScannedDataRemover.RemoveScannedDataUseDataunit(conn, 5, DBType.SQLite, folder);

			Func<long, long[]> rows = u => new[] { Count(conn, $"SELECT COUNT(*) FROM ScannedDataPage WHERE scannedDataPageID = {u}"),
				Count(conn, $"SELECT COUNT(*) FROM ImageFile WHERE imageFileOrderNumber = {u}"), Count(conn, $"SELECT COUNT(*) FROM OptionValue WHERE optionValue = '{u}'") };
			Assert.False(Directory.Exists(folder));
			Assert.Equal(new long[] { 0, 0, 0 }, rows(5));
			Assert.Equal(new long[] { 1, 1, 2 }, rows(6));
		}
	}
}
