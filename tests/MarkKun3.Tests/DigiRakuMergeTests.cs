using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Definition;
using DigiRakuIF;
using Tag = DigiRakuCore.ScoringTagColors.ScoringTagColorEnum;
using Xunit;

namespace MarkKun3.Tests
{
	// Test 2 read for one student (番号 1) with two written answers Q1, Q2 (記述採点), both given to
	// the scorers 田中 and 佐藤 (sub users, licence serials A1111 and B2222) in a data file made from
	// the SCANNEDDATABOOK template.
	public class DigiRakuMergeTests : IDisposable
	{
		static readonly string components = Path.Combine(Path.GetDirectoryName(typeof(DigiRakuMergeTests).Assembly.Location), "Components");
		readonly string dir = Path.Combine(Path.GetTempPath(), "digimerge_" + Guid.NewGuid().ToString("N"));
		readonly string cs;
		const long TestID = 2;

		public DigiRakuMergeTests()
		{
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, "SCANNEDDATABOOK.SSDATA");
			File.Copy(Path.Combine(components, "SCANNEDDATABOOK.SSDATA"), path);
			cs = "Data Source=" + path + ";Cache=Shared;PRAGMA journal_mode=WAL;";
			Exec("INSERT INTO DATAUNIT VALUES (1, 0, 'フォルダ', 0, 0), (2, 1, '記述テスト', 3, 0)",
				"INSERT INTO ScannedDataPage VALUES (1, 1, 'T1', 'P1', 1, 1, 210, 297, 0)",
				"INSERT INTO ImageFile VALUES (1, 1, 1, 1, '1.jpg', '1.jpg', 'P1', 0, 1, 0, 'False')",
				"INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (16, 1, 'ParentDataUnitID', '2'), (32, 1, 'ParentDataUnitID', '2')",
				"INSERT INTO Groups (groupID, scannedDataPageID, sheetID, displayName, markGroupType, orderNumber, isKey) VALUES (1, 1, 1, '番号', 1, 1, 'True'), (2, 1, 1, 'Q1', 2, 2, 'False'), (3, 1, 1, 'Q2', 2, 3, 'False')",
				"INSERT INTO ScannedDataCell VALUES (1, 1, '1', 0), (1, 2, '', 0), (1, 3, '', 0)",
				"INSERT INTO QUESTIONTABLE VALUES (1, 2, NULL, NULL, 'Q1', '1', 1, 1, 16, '', 5, 0, 'False'), (2, 2, NULL, NULL, 'Q2', '2', 2, 1, 16, '', 5, 0, 'False')",
				"INSERT INTO DATAFOLDERUSER VALUES (1, '管理者', '', 0, 'False'), (2, '田中', 'SCORERA1111', 1, 'False'), (3, '佐藤', 'SCORERB2222', 1, 'False')");
		}

		public void Dispose()
		{
			SQLiteConnection.ClearAllPools();
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		void Exec(params string[] sqls)
		{
			using (var conn = new SQLiteConnection(cs.Split(';')[0] + ";Pooling=False"))
			{
				conn.Open();
				foreach (var sql in sqls)
					using (var cmd = new SQLiteCommand(sql, conn)) cmd.ExecuteNonQuery();
			}
		}

		string Scalar(string sql)
		{
			using (var conn = new SQLiteConnection(cs.Split(';')[0] + ";Pooling=False"))
			{
				conn.Open();
				using (var cmd = new SQLiteCommand(sql, conn)) return Convert.ToString(cmd.ExecuteScalar());
			}
		}

		// DigiRakuBL's job as the digital-scoring main window calls it (DigiRakuIF's ScoringMergeIF): the scorers
		// agree on Q1 (○) and disagree on Q2 (○ / ×). Q1 takes the agreed value; Q2 is the one
		// conflict reported and shows both values.
		[Fact]
		public void TwoScorersMerged_AgreedValueAdopted_ConflictReported()
		{
			Exec("INSERT INTO QUESTIONSCORERTABLE (QUESTIONID, DATAUNITID, ORDERNUMBER, SCORERID, SHEETORDERNUMBER) VALUES (1, 2, 1, 2, 1), (1, 2, 2, 3, 1), (2, 2, 1, 2, 1), (2, 2, 2, 3, 1)",
				"INSERT INTO IndividualCellValue VALUES ('A1111', 1, 2, '○', 0, '', 'False', 'False'), ('B2222', 1, 2, '○', 0, '', 'False', 'False'), ('A1111', 1, 3, '○', 0, '', 'False', 'False'), ('B2222', 1, 3, '×', 0, '', 'False', 'False')");
			var scanned = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(cs, TestID, Core.BaseDAO.DBType.SQLite, true, false, false);
			var merge = new ScoringMergeIF(scanned, new ScorerEntity(cs, TestID), null, false);

			Assert.True(merge.ExistMergeError());
			Assert.Empty(merge.GetNotScoringUserNameList());
			DataTable display = merge.GetDisplayTable();
			Assert.Equal(new object[] { "1", "○", "○\n×" }, display.Rows[0].ItemArray);
			Assert.Equal(new[] { Tuple.Create(0, display.Columns.IndexOf("Q2")) }, merge.GetScoringErrors());
			Assert.Equal("○", scanned.GetScannedDataCell(1, "Q1")["cellValue"]);

			// Saved as the merge window saves: the agreed cell is stored and both scorers' Q1 rows
			// are marked merged; the conflicting Q2 rows stay unmerged.
			merge.SaveIndividualCellValue();
			Assert.Equal("○", Scalar("SELECT cellValue FROM ScannedDataCell WHERE groupID = 2"));
			Assert.Equal("True,True", Scalar("SELECT group_concat(merged) FROM IndividualCellValue WHERE groupID = 2"));
			Assert.Equal("False,False", Scalar("SELECT group_concat(merged) FROM IndividualCellValue WHERE groupID = 3"));

			// The administrator settles Q2 with his own ×, as the result-select window records it
			// (a new row of the administrator's table, merged and adopted), and the merge window
			// sets the cell. Saved, the next merge has no error and takes ×.
			DataRow admin = merge.AddNewRowForIndividualCellValueAdminTable("×", 1, "Q2");
			admin["merged"] = true;
			admin["adopted"] = true;
			merge.SetCellValue("Q2", 0, "×");
			merge.SaveIndividualCellValue();
			var again = new ScoringMergeIF(ScannedDataEntityUseDataUnit.CreateScannedDataEntity(cs, TestID, Core.BaseDAO.DBType.SQLite, true, false, false), new ScorerEntity(cs, TestID), null, false);
			Assert.False(again.ExistMergeError());
			Assert.Equal("×", again.GetDisplayTable().Rows[0]["Q2"]);
			Assert.Equal("×", Scalar("SELECT cellValue FROM ScannedDataCell WHERE groupID = 3"));
		}

		// DigiRakuDAO's job: the individual cell value table, made again where a data file has lost it, keeps
		// a value the DAO writes; a scoring tag (blue and red on 1.jpg's Q1 for A1111) is saved and
		// read back by that scorer only, and a changed colour is saved over it (DigiRakuIF's ScoringTagIF, as
		// the hand-writing scoring window uses it).
		[Fact]
		public void ScoringTagAndIndividualCellValue_StoredAndReadBack()
		{
			Exec("DROP TABLE IndividualCellValue");
			using (var dao = new DigiRakuDAO.IndividualCellValueDAO(cs, TestID)) dao.CreateIndividualCellValueTable();
			using (var dao = new CommonXDAO.ScannedDataDAO(cs, Core.BaseDAO.DBType.SQLite, false))
			{
				dao.ExecuteNonQuerys(new[] { dao.MakeQuery_InsertOrReplaceIndividualCellValue("A1111", 1, 2, "it's ○", 0, "", false, false) });
				DataRow row = dao.GetIndividualCellValue2(TestID, "").Rows.Cast<DataRow>().Single();
				Assert.Equal(new object[] { "A1111", "Q1", 1L, "it's ○", "田中" }, new[] { row["userSerialNumber"], row["displayName"], row["sheetOrderNumber"], row["cellValue"], row["DATAFOLDERUSERNAME"] });
			}

			var tag = new ScoringTagIF(cs, "Q1", "A1111", TestID);
			tag.SetScoringTagColor("1.jpg", Tag.blue | Tag.red);
			tag.SaveToDB();
			Assert.Single(tag.GetInsertScoringTagIDList());
			var again = new ScoringTagIF(cs, "Q1", "A1111", TestID);
			Assert.Equal(Tag.blue | Tag.red, again.GetScoringTagColor("1.jpg"));
			Assert.Equal(Tag.none, new ScoringTagIF(cs, "Q1", "B2222", TestID).GetScoringTagColor("1.jpg"));
			again.SetScoringTagColor("1.jpg", Tag.yellow);
			again.SaveToDB();
			Assert.Equal(Tag.yellow, new ScoringTagIF(cs, "Q1", "A1111", TestID).GetScoringTagColor("1.jpg"));
		}

		// CommonXDAO's job as the scorer setting saves it: the rows ScorerEntity.UpdateData writes go in
		// through ScorerDAO (both sub users on Q1 of sheet 1) and are read back through DigiRakuIF's ScorerIF
		// by name and licence code in their order, Q2 unassigned. UpdateData itself refuses read
		// answers under this build's application name: only the digital-scoring editions' names give
		// the administrator's serial, and nothing is written then.
		[Fact]
		public void ScorersAssigned_WrittenAndReadBack()
		{
			var scorerIF = new ScorerIF(cs, TestID);
			DataTable table = scorerIF.GetScorerTable(out var keys);
			Assert.Equal(new[] { "番号" }, keys);
			var list = new ScorerDataList();
			list.AddRange(scorerIF.GetListBoxItem());
			table.Rows[0]["Q1"] = list;
			Assert.Throws<ArgumentOutOfRangeException>(() => scorerIF.UpdateData(table));
			Assert.Equal("0", Scalar("SELECT COUNT(*) FROM QUESTIONSCORERTABLE"));

			using (var queries = new Core.XControler(Path.Combine(Path.GetDirectoryName(typeof(DigiRakuMergeTests).Assembly.Location), "ScorerQuery.sssetting")))
			using (var dao = new CommonXDAO.ScorerDAO(cs))
			{
				dao.ConnectionOpen();
				dao.BeginTransaction();
				dao.DeleteSheetScorer_TransactionNotCommit(TestID);
				dao.ExecuteQueries_TransactionNotCommit(list.Select((s, j) => CommonXDAO.ScorerDAO.MakeInsertScorerQuery(queries, 1, TestID, j + 1, s.DataFolderUserID, 1)).ToList());
				dao.TransactionCommit();
				dao.ConnectionClose();
			}

			DataRow back = new ScorerIF(cs, TestID).GetScorerTable(out _).Rows[0];
			var read = (ScorerDataList)back["Q1"];
			Assert.Equal("田中\r\n佐藤", read.ToString());
			Assert.Equal(new[] { "SCORERA1111", "SCORERB2222" }, read.Select(s => s.LicenseCode));
			Assert.Equal(DBNull.Value, back["Q2"]);
		}

	}
}
