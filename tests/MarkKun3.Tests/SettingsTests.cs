using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CommonSettingIF;
using CustomSettingBL;
using CustomSettingIF;
using Core;
using Definition;
using Definition.QuestionSetting;
using Xunit;
using static Definition.Enums;

namespace MarkKun3.Tests
{
	// The tests point the user setting RootSaveDirectoryPath, which other tests read, at their own folder.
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

		// A copy of a template the build ships, with the given rows in it.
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

		// Base sheet T1 (sheet 1, page 5): a number column, a page option, four adjust points, and
		// its scanned correct-answer image (data unit 1; type 13, read + correct answer + free-format
		// correct, as the reader stores one) with the points found where the layout has them (an
		// image's adjust points are the marks' centres).
		private void BaseSheet(out string sheetInfo, out string scanned)
		{
			var xy = new[] { "10, 10", "190, 10", "10, 280", "190, 280" };
			sheetInfo = Db("SHEETINFO.SSDATA", ShippedSheet.Remove.Concat(new[] {
				"INSERT INTO Sheet VALUES (1, 'T1', 'm', 'c', 1, 1)", "INSERT INTO SheetPage VALUES (5, 1, 'True', 'A4', 210, 297, 0, 'P1', 1, 1)",
				"INSERT INTO Identifier VALUES (1, 0, 0, 0, 10, 10, 0, 0)",
				"INSERT INTO MarkCategory VALUES (1, 'number', '番号', 5, 0, 1, '', '', 0, '', 'FALSE', 'FALSE', '#000000', '番号', 1, '')",
				"INSERT INTO MarkArea VALUES (1, 1, 'a', 'a', 1, 'False', 0)", "INSERT INTO MarkUnit VALUES (1, 1, 50, 50, 4, 4, '1', 'False', 1, 2)",
				"INSERT INTO Part VALUES (1, 0, 40, 40, 30, 20, 0, 0, 120, 80)", "INSERT INTO Map_MarkCategory_Part VALUES (1, 1, 1)",
				"INSERT INTO OptionValue VALUES (1, 65536, 1, 'SHEET_APP', '1')", "INSERT INTO OptionValue VALUES (2, 262144, 5, 'turnSheetPageAngle', '270')",
			}).Concat(xy.Select((p, i) => $"INSERT INTO AdjustPoint VALUES ({i + 1}, {p}, 4, 4)"))
			 .Concat(xy.Select((p, i) => $"INSERT INTO Map_SheetPage_AdjustPoint VALUES (5, {i + 1})")).ToArray());
			scanned = Db("SCANNEDDATABOOK.SSDATA", new[] {
				"INSERT INTO ImageFile VALUES (1, 1, 1, 1, 'a.jpg', 'a.jpg', 'P1', 0, 13, 0, 'False')", "INSERT INTO OptionValue VALUES (1, 32, 1, 'ParentDataUnitID', '1')",
			}.Concat(new[] { "12, 12", "192, 12", "12, 282", "192, 282" }.Select((c, i) => $"INSERT INTO ImageAdjustPoint VALUES ({i + 1}, 1, {i + 1}, {c})")).ToArray());
		}

		// GalviNex's through DigiRakuFreeFormatIF's as the free-format window saves: an area may not take the name of one of
		// the base sheet's mark categories (the list the window builds from each page: every
		// category but the free fields); the new sheet file holds the base page and one
		// free-description question, and is read back as a sheet through SheetInfoSchema.xsd.
		[Fact]
		public void FreeFormatSheet_IsWrittenAndReadBackAsASheet()
		{
			BaseSheet(out string sheetInfo, out string scanned);
			string customSheets = Path.Combine(dir, "CustomSetting", "sheet");
			var ff = new DigiRakuFreeFormatIF.IF(sheetInfo, customSheets, new[] { "T1" }, BaseDAO.DBType.SQLite, scanned, 1, false);
			List<string> marks = ff.getFreeFormatCategoryDrArray(1)
				.Where(r => Convert.ToInt64(r["markGroupType"]) != (long)MarkGroupType.FreeDescriptive).Select(r => r["displayName"].ToString()).ToList();
			DataTable questions = ff.createQuestionSettingDt();
			ff.addRow_QuestionDt(ref questions, 1, "番号", 30, 40, 50, 20, 1, "");
			Assert.Contains("マークシートで使用されているため設定できません。\r\n番号", ff.checkOutputSetting("exam", marks, questions));
			questions.Rows[0]["category_displayCategoryName"] = "問1";

			Assert.Equal("", ff.checkOutputSetting("exam", marks, questions));
			ff.OutputCustomFreeSheetInfo("exam", questions, marks, new List<long> { 0 });
			Assert.Equal("T1_exam", ff.newSheetType());

			SheetInfoEntity sheet = SheetInfoEntity.CreateSheetInfoEntity(sheetInfo, customSheets, new[] { "T1_exam" }, BaseDAO.DBType.SQLite);
			DataRow page = sheet.GetSheetPages((int)sheet.GetSheet("T1_exam").Field<long>("ID")).Single();
			DataRow question = sheet.GetMarkCategories((int)page.Field<long>("ID")).Single(r => r.Field<long>("markGroupType") != (long)MarkGroupType.number);
			Assert.Equal("問1", question.Field<string>("displayName"));
			Assert.Equal((long)MarkGroupType.FreeDescriptive, question.Field<long>("markGroupType"));
			DataRow unit = sheet.GetMarkUnits((int)sheet.GetMarkAreas((int)question.Field<long>("ID")).Single().Field<long>("ID")).Single();
			Assert.Equal(new[] { 30.0, 40.0, 50.0, 20.0 }, new[] { "x", "y", "width", "height" }.Select(c => Math.Round(unit.Field<double>(c), 3)));
			// The page's own option goes with it onto the new page.
			Assert.Equal(new[] { "270" }, sheet.GetOptionValue(Enums.Attribute.SheetPage, (int)page.Field<long>("ID"), "turnSheetPageAngle"));
		}

		// The parts of a page by type, as the free-format sheet is made from them: on page 1 of the
		// shipped sheet, part 1 a normal part and part 2 the total score; each is found under its
		// own type only.
		[Fact]
		public void SheetParts_OfAPageAndType_AreFoundByTheirOwnOptions()
		{
			string sheetInfo = Db("SHEETINFO.SSDATA", "INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES " +
				"(1024, 1, 'parentSheetPageID', '1'), (1024, 1, 'partType', '0'), (1024, 2, 'parentSheetPageID', '1'), (1024, 2, 'partType', '1')");
			var sheet = SheetInfoEntity.CreateSheetInfoEntity(sheetInfo, Path.Combine(dir, "sheet"), new[] { ShippedSheet.Type }, BaseDAO.DBType.SQLite);
			Assert.Equal(new[] { 1L }, sheet.GetParts(1, PartTypeEnum.Normal).Select(p => p.Field<long>("ID")));
			Assert.Equal(new[] { 2L }, sheet.GetTotalScorePart(1).Select(p => p.Field<long>("ID")));
		}

		// A free-format sheet from a custom-settings package (CustomSetting/sheet/A4-5Q-F.sssetting as
		// SheetInfoEntity.WriteXml writes it: A4-5Q's rows, freeFormat TRUE) on a new user's test: the
		// answer sheet read as the question-setting window's ReadSheet reads it, two written-answer
		// areas 記述1 and 記述2 saved as BeldeBex's FreeFormat saves them, then taken in as the window's
		// SettingFreeformat does (the conversion, the save, the test's sheetType, the reload): the
		// window's sheet holds the new sheet with the two areas, the test's questions hold them, scored
		// by hand (no scoring type cancelled), and the test is on the new sheet.
		[Fact]
		public void FreeFormatAreasOnAPackagedFreeFormatSheet_AreTakenIn_AndTheTestIsOnTheNewSheet()
		{
			const string type = "A4-5Q-F";
			string customSheets = CustomSettingIF.CustomSettingDirectory.GetCustomSheetDirectoryPath(), watch = Path.Combine(dir, "watch");
			Directory.CreateDirectory(customSheets);
			Directory.CreateDirectory(watch);
			string sheetInfo = ShippedSheet.Copy(dir, "SHEETINFO"), scanned = ShippedSheet.Copy(dir, "SCANNEDDATABOOK"), readSetting = ShippedSheet.ReadSetting(dir, watch);
			var package = SheetInfoEntity.CreateSheetInfoEntity(sheetInfo, customSheets, new[] { ShippedSheet.Type }, BaseDAO.DBType.SQLite);
			DataRow sheetRow = package.GetSheet(ShippedSheet.Type);
			package.GetOptionValueRows(Enums.Attribute.Sheet, (int)sheetRow.Field<long>("ID")).Single(r => r.Field<string>("optionName") == "freeFormat")["optionValue"] = "TRUE";
			sheetRow["type"] = type;
			package.WriteXml(Path.Combine(customSheets, type + ".sssetting"));

			var units = new DataunitEntity(scanned, BaseDAO.DBType.SQLite);
			long test = DataunitAndNamelistTests.AddUnit(ref units, 0, DataunitType.type3, "小テスト", "sheetType", type);
			ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(new[] { type }, scanned, test, sheetInfo, customSheets, BaseDAO.DBType.SQLite, BaseDAO.DBType.SQLite, false);
			ShippedSheet.Draw(sheetInfo, Path.Combine(dir, "answer.jpg"), "0000", "1", "2", "3", "4", "1");
			using (var form = new CommonReaderUI.FormReading(scanned, test, readSetting, sheetInfo, customSheets, "正解配点シート読み取り", Path.Combine(dir, "save"), new SheetSaveDirectoryPathCreatorForScoring(),
				BaseDAO.DBType.SQLite, BaseDAO.DBType.SQLite, BaseDAO.DBType.SQLite, 1, readSheettype.ansAndScoreSheets, readSheettype_DownloadSheet.normal, null, false, null, false))
			{
				form.Show();
				File.Copy(Path.Combine(dir, "answer.jpg"), Path.Combine(dir, "answer.part"));
				File.Move(Path.Combine(dir, "answer.part"), Path.Combine(form.GetWatchFolderPath(), "answer.jpg"));
				var until = DateTime.Now.AddSeconds(60);
				while (form.Visible && DateTime.Now < until) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(20); }
				Assert.Equal(1, form.totalSuccessCount);
			}

			// The window, as the main window opens it on the test.
			DataSet dataunitDs = units.GetDataunitDs(test);
			SheetInfoEntity sheet = SheetInfoEntity.CreateSheetInfoEntity(sheetInfo, customSheets, new[] { type }, BaseDAO.DBType.SQLite);
			var setting = new QuestionSettingEntity(scanned, test, sheet, type, QuestionSettingEntity.DBType);

			// BeldeBex's FreeFormat: each area drawn adds its question row, then the save writes the new sheet.
			var ff = new DigiRakuFreeFormatIF.IF(sheet.connectionString, customSheets, new[] { type }, BaseDAO.DBType.SQLite, scanned, test, false);
			DataTable display = setting.DisplayQuestionSettingDt.Copy(), areas = ff.createQuestionSettingDt();
			List<string> marks = ff.getFreeFormatCategoryDrArray(1).Where(r => Convert.ToInt64(r["markGroupType"]) != (long)MarkGroupType.FreeDescriptive).Select(r => r["displayName"].ToString()).ToList();
			foreach (string name in new[] { "記述1", "記述2" })
			{
				display.Rows.Add(0L, test, name, null, null, "0,0", null, (int)QuestionSettingEntity.ScoringTypeEnum.judgeByUser);
				ff.addRow_QuestionDt(ref areas, areas.Rows.Count + 1, name, 20, 200 + 30 * areas.Rows.Count, 100, 20, 1, name);
			}
			Assert.Equal("", ff.checkOutputSetting("kijutsu", marks, areas));
			ff.OutputCustomFreeSheetInfo("kijutsu", areas, marks, new List<long> { 0 });
			string newType = ff.newSheetType();
			ff.reSetScannedDataEntity(new[] { newType });
			Assert.True(File.Exists(Path.Combine(dir, "FreeFormat", newType + ".sssetting")));

			// SettingFreeformat: the window's sheet entity made for the new sheet, the conversion and
			// the save, the test's sheetType as settingDataUnitDs stores it, then the window's entity
			// made again.
			sheet = SheetInfoEntity.CreateSheetInfoEntity(sheetInfo, customSheets, new[] { newType }, BaseDAO.DBType.SQLite);
			var cancel = new List<int>();
			QuestionSettingIF.QuestionSettingManager.ConvertQuestionSettingEntityToFreeFormat(ref setting, ref sheet, newType, display, ref cancel, false, setting.QuestionTableGroupOwner.Copy());
			Assert.Empty(cancel);
			QuestionSettingIF.QuestionSettingManager.SaveQuestionSetting(ref setting, test, false);
			dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Single(r => r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "sheetType")[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = newType;
			DataunitIF.DataunitManager.AddAndEditOption(dataunitDs, ref units);
			setting = new QuestionSettingEntity(scanned, test, sheet, newType, QuestionSettingEntity.DBType);

			Assert.Equal(new[] { "記述1", "記述2" }, sheet.GetFreeFieldMarkCategories().Select(r => r["displayName"].ToString()));
			Assert.Equal(new[] { "問1", "問2", "問3", "問4", "問5", "記述1", "記述2" }, setting.QuestionDt.AsEnumerable().Select(r => r["QUESTIONNAME"].ToString()));
			Assert.All(setting.DisplayQuestionSettingDt.AsEnumerable().Skip(5), r => Assert.Equal(((int)QuestionSettingEntity.ScoringTypeEnum.judgeByUser).ToString(), r[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()]));
			Assert.Equal(newType, new DataunitEntity(scanned, BaseDAO.DBType.SQLite).GetOptionValue(test, "sheetType"));
			SQLiteConnection.ClearAllPools();
		}

		// CommonSettingBL's as the number-convert window saves: a pattern and the data unit's convert setting,
		// read back, change what the convert applies to that column only, and to that data unit only.
		[Fact]
		public void StringConvertSetting_SavedAndReadBack_ChangesTheConvert()
		{
			string patterns = Path.Combine(dir, "StringConvertPattern");
			Directory.CreateDirectory(patterns);
			var pattern = new DataTable { Columns = { "BeforeValue", "AfterValue" } };
			pattern.Rows.Add("A", "1");
			pattern.Rows.Add("B", "2");
			StringConvertSettingIF.SavePatternTable(patterns, "組/記号", pattern, "");
			Assert.Equal("組/記号", StringConvertSettingIF.GetPatternListTable(patterns).Rows[0]["PatternName"]);

			string scanned = Db("SCANNEDDATABOOK.SSDATA");
			var entity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(scanned, 1, BaseDAO.DBType.SQLite);
			DataTable setting = StringConvertSettingIF.GetStringConvertSettingTable(entity);
			setting.Rows.Add("番号", "2", "組/記号");
			StringConvertSettingIF.SaveStringConvertSettingTable(entity, setting);
			entity.UpdateDataBase();

			var again = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(scanned, 1, BaseDAO.DBType.SQLite, false);
			var convertor = new StringConvertor(patterns, StringConvertSettingIF.GetStringConvertSettingTable(again));
			Assert.Equal("123", convertor.Encode("1B3", "番号"));
			Assert.Equal("1B3", convertor.Encode("1B3", "氏名"));
			Assert.Empty(StringConvertSettingIF.GetStringConvertSettingTable(ScannedDataEntityUseDataUnit.CreateScannedDataEntity(scanned, 2, BaseDAO.DBType.SQLite, false)).Rows);
		}

		// A convert setting row left without a pattern converts nothing; the column's other rows
		// still apply, for one value and for the confirmer's whole table.
		[Fact]
		public void StringConvertSetting_RowWithoutPattern_IsPassedOver()
		{
			string patterns = Path.Combine(dir, "StringConvertPattern");
			Directory.CreateDirectory(patterns);
			var pattern = new DataTable { Columns = { "BeforeValue", "AfterValue" } };
			pattern.Rows.Add("B", "2");
			StringConvertSettingIF.SavePatternTable(patterns, "記号", pattern, "");

			var entity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(Db("SCANNEDDATABOOK.SSDATA"), 1, BaseDAO.DBType.SQLite);
			DataTable setting = StringConvertSettingIF.GetStringConvertSettingTable(entity);
			setting.Rows.Add("番号", "1", "");
			setting.Rows.Add("番号", "2", "記号");
			var convertor = new StringConvertor(patterns, setting);
			Assert.Equal("1234", convertor.Encode("1B34", "番号"));

			var display = new DataTable { Columns = { "番号" } };
			display.Rows.Add("1B34");
			convertor.Encode(ref display);
			Assert.Equal("1234", display.Rows[0]["番号"]);
		}

		// CommonSettingBL's error settings as the mark-error window sets them: mark checks stand on the group,
		// the key's duplication check on its correct group, even where the two share an ID.
		[Fact]
		public void ErrorSetting_DuplicationStandsOnTheKeyCorrectGroup()
		{
			string scanned = Db("SCANNEDDATABOOK.SSDATA", "INSERT INTO ScannedDataPage (scannedDataPageID) VALUES (1)",
				"INSERT INTO Groups (groupID, scannedDataPageID, correctGroupID, isKey) VALUES (1, 1, 1, 'True')", "INSERT INTO CorrectGroup (correctGroupID, isKey) VALUES (1, 'True')",
				"INSERT INTO MarkCategory (markCategoryID, groupID, markGroupType) VALUES (1, 1, 0)",
				"INSERT INTO OptionValue VALUES (1, 16, 1, 'ParentDataUnitID', '1')", "INSERT INTO OptionValue VALUES (2, 64, 1, 'ParentDataUnitID', '1')");
			var entity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(scanned, 1, BaseDAO.DBType.SQLite);
			var errors = new ErrorSettingIF(entity);
			errors.SetNoMarkErrorSetting(true);
			Assert.False(errors.GetDuplicationErrorSetting());
			errors.SetDuplicationErrorSetting(true);
			Assert.True(errors.GetDuplicationErrorSetting());
			Assert.Equal((int)ErrorJudgeType.noMarkError, Convert.ToInt32(entity.GetMarkErrorDefinition(1, TargetTable.group)["checkError"]));
			errors.SetDuplicationErrorSetting(false);
			Assert.False(errors.GetDuplicationErrorSetting());
		}

		// A check turned off for a group that has no error definition yet stays off.
		[Fact]
		public void ErrorSetting_TurnedOffOnAGroupWithoutDefinition_StaysOff()
		{
			string scanned = Db("SCANNEDDATABOOK.SSDATA", "INSERT INTO ScannedDataPage (scannedDataPageID) VALUES (1)",
				"INSERT INTO Groups (groupID, scannedDataPageID, correctGroupID, isKey) VALUES (1, 1, 1, 'True')", "INSERT INTO CorrectGroup (correctGroupID, isKey) VALUES (1, 'True')",
				"INSERT INTO OptionValue VALUES (1, 16, 1, 'ParentDataUnitID', '1')", "INSERT INTO OptionValue VALUES (2, 64, 1, 'ParentDataUnitID', '1')");
			var errors = new ErrorSettingIF(ScannedDataEntityUseDataUnit.CreateScannedDataEntity(scanned, 1, BaseDAO.DBType.SQLite));
			errors.SetDuplicationErrorSetting(false);
			Assert.False(errors.GetDuplicationErrorSetting());
		}

		// CommonSettingIF's as the read-setting window saves: the ScanSnap mode "settings only", the error
		// handling and the multi-image mode are stored and read back.
		[Fact]
		public void ReadSetting_SavedThroughCommonSettingIF_IsReadBack()
		{
			string readSetting = Db("READSETTING.SSDATA");
			var setting = new CommonSettingIF.CommonSettingIF(readSetting, BaseDAO.DBType.SQLite);
			Assert.True(setting.GetAutoScan());
			setting.SetConnectScanSnap(false);
			setting.SetConnectScanSnapMode(false);
			setting.SetReadErrorProcessing(ReadErrorProcessing.skip);
			setting.SetReadTargetMode(ReadImageMode.multiImage);
			Assert.True(setting.SaveSetting());

			var again = new CommonSettingIF.CommonSettingIF(readSetting, BaseDAO.DBType.SQLite);
			Assert.False(again.GetAutoScan());
			Assert.False(again.GetConnectScanSnap());
			Assert.Equal(ReadErrorProcessing.skip, again.GetReadErrorProcessing());
			Assert.Equal(ReadImageMode.multiImage, again.GetReadTargetMode());
		}

		// CommonSettingIF's sheet list: custom sheet files (DataSet XML read through SheetInfoSchema.xsd) come
		// first, then the shipped sheets made for this application (SHEET_APP holds its bit), the
		// template's own among them.
		[Fact]
		public void SheetList_HoldsCustomSheetsAndTheSheetsOfThisApplication()
		{
			var apps = new[] { 1, 8, 9 };
			string sheetInfo = Db("SHEETINFO.SSDATA", apps.Select((a, i) => $"INSERT INTO Sheet VALUES ({i + 11}, '1{i + 1}', 'm', 'c', 1, 1)")
				.Concat(apps.Select((a, i) => $"INSERT INTO OptionValue VALUES ({i + 11}, 65536, {i + 11}, 'SHEET_APP', '{a}')")).ToArray());
			string customSheets = Path.Combine(dir, "sheet");
			Directory.CreateDirectory(customSheets);
			var schema = new DataSet();
			schema.ReadXmlSchema(SettingFilesPath.GetSheetInfoSchemaFilePath());
			var custom = new CreateCustomSheetInfoDataSet(schema, false);
			custom.AddSheetPageRow(200000001, "C1", "m", "c", 1, 1);
			custom.AddSheetPageRow(200000001, 200000001, "True", "A4", 210, 297, 0, "P1", 1, 1);
			custom.AddMarkCategoryRow(200000001, "q1", "問1", 200000001, 0, 1, "", 0, "", "FALSE", "FALSE", "#000000", "回答", (long)MarkGroupType.answer);
			custom.WriteXml(Path.Combine(customSheets, "C1.sssetting"));

			DataRow[] sheets = SelectScannedDataIF.GetCustomSheetsAndUseSheets(sheetInfo, customSheets, BaseDAO.DBType.SQLite, SHEET_APP.MARKKUN3);
			Assert.Equal(new[] { "C1", "11", "13", ShippedSheet.Type }, sheets.Select(r => r["type"].ToString()));
			Assert.Equal((long)MarkGroupType.answer, Convert.ToInt64(sheets[0]["markGroupType"]));
		}

		// 027/045 as the program starts and the custom-setting window shows: settings left in the
		// old place (the user setting folder) move under the save folder; a bundled file is not
		// imported over settings already there; a package made for another application is refused,
		// one made for this one (its id is the shipped display name) is not.
		[Fact]
		public void CustomSetting_IsFoundMovedAndCheckedBeforeImport()
		{
			string old = Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "CustomSetting");
			var info = new DataTable("CustomSettingInfo") { Columns = { "version" } };
			info.Rows.Add("1.0.6");
			Directory.CreateDirectory(old);
			info.WriteXml(Path.Combine(old, "CustomSettingInfo.sssetting"), XmlWriteMode.WriteSchema);
			try
			{
				Assert.Equal(Path.Combine(dir, "CustomSetting", "sheet"), CustomSettingIF.CustomSettingDirectory.GetCustomSheetDirectoryPath());
				Assert.False(Directory.Exists(old));
				Assert.Equal("1.0.6", new CustomSettingInfo().Version);
			}
			finally
			{
				foreach (string moved in Directory.GetDirectories(Path.GetDirectoryName(old), "_CustomSetting_*")) Directory.Delete(moved, true);
			}

			File.WriteAllText(Path.Combine(dir, "CustomSetting.sssetting"), "not read");
			new InstalledCustomSettingManager().SetInstalledCustomSetting(dir, dir);
			Assert.Equal("1.0.6", new CustomSettingInfo().Version);

			var importer = new ImporterModel(dir);
			Assert.False(importer.JudgeImportable("a.zip"));
			string package = Path.Combine(dir, "package");
			Directory.CreateDirectory(package);
			info.Columns.Add("appName");
			info.Rows[0]["appName"] = "CommaKun3";
			info.WriteXml(Path.Combine(package, "CustomSettingInfo.sssetting"), XmlWriteMode.WriteSchema);
			Assert.False(importer.JudgeAppAndVersion(package));
			Assert.StartsWith("ファイルを開けません。", importer.errorStr);
			info.Rows[0]["appName"] = "MarkKun3";
			info.WriteXml(Path.Combine(package, "CustomSettingInfo.sssetting"), XmlWriteMode.WriteSchema);
			Assert.True(importer.JudgeAppAndVersion(package));
		}

		// BeldeBex's auto-detecting answer areas on a page shown turned by 90 degrees: the sheet page builds
		// findRectangle with the page image, its size and the display angle; the frame on the
		// portrait image is found on the turned (landscape) image, a 100 x 60 frame as 60 x 100.
		[Fact]
		public void FreeFormatAreaDetection_OnAPageTurned90Degrees_FindsTheFrame()
		{
			string image = Path.Combine(dir, "page.png");
			using (var page = new OpenCvSharp.Mat(300, 200, OpenCvSharp.MatType.CV_8UC3, OpenCvSharp.Scalar.White))
			{
				OpenCvSharp.Cv2.Rectangle(page, new OpenCvSharp.Rect(20, 30, 100, 60), OpenCvSharp.Scalar.Black, 3);
				OpenCvSharp.Cv2.ImWrite(image, page);
			}
			Type finderType = typeof(ConfigControler).Assembly.GetType("BeldeBex.findRectangle");
			object finder = Activator.CreateInstance(finderType, new object[] { image, 200.0, 300.0, 90.0 });
			var rects = (OpenCvSharp.Rect[])finderType.GetProperty("mem_RectArray").GetValue(finder);
			Assert.Contains(rects, r => Math.Abs(r.Width - 62) <= 3 && Math.Abs(r.Height - 102) <= 3);
		}
	}
}
