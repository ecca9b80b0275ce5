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
			Assert.EndsWith("部活 : 使用不可の文字（ ( ) { } [ ] < > \" ' , / ; : ^ ~ = * + $ & % ! ? ¥ ）が使用されています",
				NamelistBL.NamelistManager.GetAlert_RegistExaminee(0, withClub, entity));

			Assert.Equal("以下の情報は既に登録されています。\n上書きしてもよろしいですか。\n\n番号：0001",
				NamelistBL.NamelistManager.GetOverwriteAlert_ImportFile(ImportRows("０００１", "田中", "0002", "佐藤"), entity));
			Assert.Equal("", NamelistBL.NamelistManager.GetOverwriteAlert_ImportFile(ImportRows("0002", "佐藤"), entity));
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

			Assert.False(Directory.Exists(folder));
			Assert.Equal(new long[] { 0, 0, 0 }, new[] { Count(conn, "SELECT COUNT(*) FROM ScannedDataPage WHERE scannedDataPageID = 5"),
				Count(conn, "SELECT COUNT(*) FROM ImageFile WHERE imageFileOrderNumber = 5"), Count(conn, "SELECT COUNT(*) FROM OptionValue WHERE optionValue = '5'") });
			Assert.Equal(new long[] { 1, 1, 2 }, new[] { Count(conn, "SELECT COUNT(*) FROM ScannedDataPage WHERE scannedDataPageID = 6"),
				Count(conn, "SELECT COUNT(*) FROM ImageFile WHERE imageFileOrderNumber = 6"), Count(conn, "SELECT COUNT(*) FROM OptionValue WHERE optionValue = '6'") });
		}
	}
}
