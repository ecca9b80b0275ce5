using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Core;
using Definition;
using Xunit;
using static Definition.Enums;

namespace MarkKun3.Tests
{
	// MarkKun3's windows' own logic: the publisher-test data (NorderoSetting), the combined-result checks
	// (CombineTest) and the Classroom submissions a test took in (DownloadDataEntity_GGLCLSRM).
	[Collection("RootSaveDirectoryPath")]
	public class MainWindowsLogicTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "mainwin_" + Guid.NewGuid().ToString("N"));
		private readonly string oldRoot;
		private readonly bool hadUserConfig = File.Exists(ConfigControler.GetUserConfigFilePath());

		public MainWindowsLogicTests()
		{
			Directory.CreateDirectory(Path.Combine(dir, "Nordero"));
			ConfigControler.CreateUserConfigFile();
			oldRoot = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", null);
			ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", dir);
		}

		public void Dispose()
		{
			SQLiteConnection.ClearAllPools();
			if (!hadUserConfig) File.Delete(ConfigControler.GetUserConfigFilePath());
			else if (oldRoot != null) ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", oldRoot);
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		// The data's settings XML and the server's info text are read by key; a version is older
		// part by part as numbers, and the update notice names the server's newer version.
		[Fact]
		public void PublisherDataVersionsAreComparedPartByPart()
		{
			var setting = new NorderoSetting();
			File.WriteAllText(setting.rootSaveElderaXmlFile, "<nordero><version>1.2</version><year>2023</year></nordero>");
			File.WriteAllText(setting.rootSaveNorderoTextFile, "version=1.10\r\nfileName=data.zisp\r\n");

			Assert.Equal("2023", setting.GetValueFromSettingFile(setting.rootSaveElderaXmlFile, "year"));
			Assert.Equal("data.zisp", setting.GetValueFromSettingFile(setting.rootSaveNorderoTextFile, "fileName"));
			Assert.True(setting.CompairVersionString("1.2".Split('.'), "1.10".Split('.')));
			Assert.False(setting.CompairVersionString("2.0".Split('.'), "1.9".Split('.')));
			Assert.False(setting.CompairVersionString("1.2".Split('.'), "1.2".Split('.')));
			Assert.Contains("1.10", setting.updateMessage(setting.rootSaveElderaXmlFile, setting.rootSaveNorderoTextFile));

			File.WriteAllText(setting.rootSaveNorderoTextFile, "version=1.2\r\n");
			Assert.Equal("", setting.updateMessage(setting.rootSaveElderaXmlFile, setting.rootSaveNorderoTextFile));
		}

		// A publisher test chosen by subject, grade and round takes the sheet type of that round's
		// questions in the test tree; its options carry the test's own sheet type (with the creation
		// time) and what was chosen.
		[Fact]
		public void PublisherTestTakesItsRoundsSheetTypeAndChoices()
		{
			var setting = new NorderoSetting();
			File.WriteAllText(setting.rootSaveElderaXmlFile,
				"<nordero><subject name=\"数学\"><grade number=\"3\"><times>1,2</times></grade><score/></subject></nordero>");
			File.WriteAllText(setting.rootSaveTestsXmlFile,
				"<tests><folder type=\"subject\" name=\"数学\"><folder type=\"grade\" name=\"3\">"
				+ "<test times=\"1\"><questions sheetType=\"SN-PFLA4S\"/></test>"
				+ "<test times=\"2\"><questions sheetType=\"SN-PFLA3D\"/></test>"
				+ "</folder></folder></tests>");

			setting.CreateNorderoSetting(5, "2023年度", PriderenSubject.math, "", "3年生", "100", "1");
			Hashtable ht = setting.CreatePropertyHt("2023年度", PriderenSubject.math, "3年生", "2", "100", "", "", "20240401090000");

			Assert.Equal("SN-PFLA3D", setting.GetSheetType());
			Assert.Equal("数学　3年生　第2回", setting.GetNorderoTestName());
			Assert.Equal("SN-PFLA3D_20240401090000", ht["sheetType"]);
			Assert.Equal("2", ht["PriderenSubject"]);
			Assert.Equal("1", ht["PriderenSubjectTimes"]);
			Assert.Equal("100", ht["PriderenSubjectScore"]);
			Assert.False(ht.ContainsKey("PriderenSubjectPublisher"));
		}

		// Output of combined results is held back by counted number-field errors (mark count, roster,
		// duplicate number) only; unscored cells do not hold it back but ask for confirmation.
		[Fact]
		public void CombinedOutputIsHeldBackOnlyByCountedNumberErrors()
		{
			var errors = new DataTable();
			errors.Columns.Add("judgeType", typeof(ErrorJudgeType));
			errors.Columns.Add("errorTypeName", typeof(string));
			errors.Columns.Add("errorCount", typeof(int));
			errors.Rows.Add(ErrorJudgeType.multiMarkError, "複数マーク", 2);
			errors.Rows.Add(ErrorJudgeType.noMarkError, "マークなし", 0);
			errors.Rows.Add(ErrorJudgeType.duplicationError, "重複", 3);
			errors.Rows.Add(ErrorJudgeType.nameListError, "名簿不一致", 1);
			errors.Rows.Add(ErrorJudgeType.markRangeError, "範囲外", 1);
			var check = new CombineTest();

			Assert.False(check.Output_UngradedErrorCheck(errors));
			errors.Rows.Add(ErrorJudgeType.notScoring, "未採点", 1);
			Assert.Equal("複数マーク" + Environment.NewLine + "重複" + Environment.NewLine + "名簿不一致" + Environment.NewLine, check.Output_NumberErrorCheck(errors));
			Assert.True(check.Output_UngradedErrorCheck(errors));
		}

		// The Classroom duplicate check lists the students who handed in more than one taken-in
		// sheet, named from the roster before the download; a removed test leaves no download rows.
		[Fact]
		public void StudentsWithSeveralSubmittedSheetsAreFound()
		{
			string db = Path.Combine(dir, "SCANNEDDATABOOK.SSDATA");
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(MainWindowsLogicTests).Assembly.Location), "Components", "SCANNEDDATABOOK.SSDATA"), db);
			string conn = "Data Source=" + db + ";Cache=Shared;PRAGMA journal_mode=WAL;";
			using (var c = new SQLiteConnection("Data Source=" + db + ";Pooling=False"))
			{
				c.Open();
				using (var cmd = new SQLiteCommand("INSERT INTO DownLoadFile (DATAUNITID, DOWNLOADFILENAME, ImageFileOrderNumber, STUDENTID, STUDENTNAME) VALUES "
					+ "(7, 'a1', 1, 'A', '青木'), (7, 'a2', 2, 'A', '青木'), (7, 'b1', 3, 'B', '馬場'), (7, 'c1', -1, 'C', '千葉'), (7, 'c2', 4, 'C', '千葉')", c))
				{
					cmd.ExecuteNonQuery();
				}
			}
			var entity = new DownloadDataEntity_GGLCLSRM(conn, BaseDAO.DBType.SQLite, 7);

			var duplicates = entity.getDuplicationStudentSubmission();
			Assert.Equal(new[] { "A" }, duplicates.Keys);
			Assert.Equal(2, duplicates["A"].Count);
			Assert.Equal("青木", entity.getShimei_FromStudentID("A"));
			entity.studentDt = new DataTable();
			entity.studentDt.Columns.Add("氏名");
			entity.studentDt.Columns.Add("StudentId");
			entity.studentDt.Rows.Add("青木 花子", "A");
			Assert.Equal("青木 花子", entity.getShimei_FromStudentID("A"));

			entity.DeleteDownLoadFile_DataUnitID(7);
			Assert.Empty(new DownloadDataEntity_GGLCLSRM(conn, BaseDAO.DBType.SQLite, 7).DownloadDataTable.Rows);
		}
	}
}
