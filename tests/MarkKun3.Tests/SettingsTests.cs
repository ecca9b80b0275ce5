using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CommonSettingIF;
using Core;
using Definition;
using Xunit;
using static Definition.Enums;

namespace MarkKun3.Tests
{
	// These tests point the user setting RootSaveDirectoryPath at their own folder, which other
	// tests read: they run alone.
	[CollectionDefinition("RootSaveDirectoryPath", DisableParallelization = true)]
	public class RootSaveDirectoryCollection { }

	[Collection("RootSaveDirectoryPath")]
	public class SettingsTests : IDisposable
	{
		private static readonly string components = Path.Combine(Path.GetDirectoryName(typeof(SettingsTests).Assembly.Location), "Components");
		private readonly string dir = Path.Combine(Path.GetTempPath(), "settings_" + Guid.NewGuid().ToString("N"));
		private readonly string oldRoot;
		private readonly bool hadUserConfig = File.Exists(ConfigControler.GetUserConfigFilePath());

		public SettingsTests()
		{
			Directory.CreateDirectory(dir);
			ConfigControler.CreateUserConfigFile();
			oldRoot = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", null);
			ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", dir);
		}

		public void Dispose()
		{
			if (!hadUserConfig) File.Delete(ConfigControler.GetUserConfigFilePath());
			else if (oldRoot != null) ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", oldRoot);
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		// A copy of a template the build ships, with the rows given run on it.
		private string Db(string template, params string[] sql)
		{
			string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".SSDATA");
			File.Copy(Path.Combine(components, template), path);
			using (var conn = new SQLiteConnection("Data Source=" + path))
			{
				conn.Open();
				foreach (string s in sql)
					using (var cmd = new SQLiteCommand(s, conn)) cmd.ExecuteNonQuery();
			}
			return "Data Source=" + path + ";Cache=Shared;PRAGMA journal_mode=WAL;";
		}

		// A one-page base sheet T1 (sheet 1, page 5) with four adjust points, a page option, a
		// number column, and a
		// scanned correct-answer image of it whose points lie where the layout puts them.
		private void BaseSheet(out string sheetInfo, out string scanned)
		{
			var points = new List<string>();
			var imagePoints = new List<string>();
			double[][] corners = { new[] { 10.0, 10.0 }, new[] { 190.0, 10.0 }, new[] { 10.0, 280.0 }, new[] { 190.0, 280.0 } };
			for (int i = 0; i < 4; i++)
			{
				points.Add($"INSERT INTO AdjustPoint VALUES ({i + 1}, {corners[i][0]}, {corners[i][1]}, 4, 4)");
				points.Add($"INSERT INTO Map_SheetPage_AdjustPoint VALUES (5, {i + 1})");
				imagePoints.Add($"INSERT INTO ImageAdjustPoint VALUES ({i + 1}, 1, {i + 1}, {corners[i][0]}, {corners[i][1]}, 4, 4)");
			}
			sheetInfo = Db("SHEETINFO.SSDATA", new[] {
				"INSERT INTO Sheet VALUES (1, 'T1', 'm', 'c', 1, 1)",
				"INSERT INTO SheetPage VALUES (5, 1, 'True', 'A4', 210, 297, 0, 'P1', 1, 1)",
				"INSERT INTO Identifier VALUES (1, 0, 0, 0, 10, 10, 0, 0)",
				"INSERT INTO MarkCategory VALUES (1, 'number', '番号', 5, 0, 1, '', '', 0, '', 'FALSE', 'FALSE', '#000000', '番号', 1, '')",
				"INSERT INTO MarkArea VALUES (1, 1, 'a', 'a', 1, 'False', 0)",
				"INSERT INTO MarkUnit VALUES (1, 1, 50, 50, 4, 4, '1', 'False', 1, 2)",
				"INSERT INTO Part VALUES (1, 0, 40, 40, 30, 20, 0, 0, 120, 80)",
				"INSERT INTO Map_MarkCategory_Part VALUES (1, 1, 1)",
				"INSERT INTO OptionValue VALUES (1, 65536, 1, 'SHEET_APP', '1')",
				"INSERT INTO OptionValue VALUES (2, 262144, 5, 'turnSheetPageAngle', '270')",
			}.Concat(points).ToArray());
			scanned = Db("SCANNEDDATABOOK.SSDATA", new[] {
				"INSERT INTO ImageFile VALUES (1, 1, 1, 1, 'a.jpg', 'a.jpg', 'P1', 0, 8, 0, 'False')",
				"INSERT INTO OptionValue VALUES (1, 32, 1, 'ParentDataUnitID', '1')",
				"INSERT INTO OptionValue VALUES (2, 32, 1, 'isAnswer', 'True')",
			}.Concat(imagePoints).ToArray());
		}

		// 041 through 037 as the free-format window saves: the new sheet file holds the base page
		// and one free-description question, and is read back as a sheet through SheetInfoSchema.xsd.
		[Fact]
		public void FreeFormatSheet_IsWrittenAndReadBackAsASheet()
		{
			BaseSheet(out string sheetInfo, out string scanned);
			string customSheets = Path.Combine(dir, "CustomSetting", "sheet");
			var ff = new DigiRakuFreeFormatIF.IF(sheetInfo, customSheets, new[] { "T1" }, BaseDAO.DBType.SQLite, scanned, 1, false);
			DataTable questions = ff.createQuestionSettingDt();
			ff.addRow_QuestionDt(ref questions, 1, "問1", 30, 40, 50, 20, 1, "");

			Assert.Equal("", ff.checkOutputSetting("exam", new List<string>(), questions));
			ff.OutputCustomFreeSheetInfo("exam", questions, new List<string>(), new List<long> { 0 });
			Assert.Equal("T1_exam", ff.newSheetType());
			Assert.True(File.Exists(Path.Combine(dir, "FreeFormat", "T1_exam.sssetting")));

			SheetInfoEntity sheet = SheetInfoEntity.CreateSheetInfoEntity(sheetInfo, customSheets, new[] { "T1_exam" }, BaseDAO.DBType.SQLite);
			DataRow page = sheet.GetSheetPages((int)sheet.GetSheet("T1_exam").Field<long>("ID")).Single();
			DataRow question = sheet.GetMarkCategories((int)page.Field<long>("ID")).Single(r => r.Field<long>("markGroupType") != (long)MarkGroupType.number);
			Assert.Equal("問1", question.Field<string>("displayName"));
			Assert.Equal((long)MarkGroupType.freeField, question.Field<long>("markGroupType"));
			DataRow unit = sheet.GetMarkUnits((int)sheet.GetMarkAreas((int)question.Field<long>("ID")).Single().Field<long>("ID")).Single();
			Assert.Equal(new[] { 30.0, 40.0, 50.0, 20.0 }, new[] { "x", "y", "width", "height" }.Select(c => Math.Round(unit.Field<double>(c), 3)));
			// The page's own option goes with it onto the new page.
			Assert.Equal(new[] { "270" }, sheet.GetOptionValue(Enums.Attribute.SheetPage, (int)page.Field<long>("ID"), "turnSheetPageAngle"));
		}
	}
}
