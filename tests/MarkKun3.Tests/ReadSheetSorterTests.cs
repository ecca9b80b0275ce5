using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Core;
using Definition;
using ReadSheetSorter;
using Xunit;
using DBType = Core.BaseDAO.DBType;

namespace MarkKun3.Tests
{
	// ReadSheetSorter, the read-data sorter: exam 1 with subject tests 2 (国語, 科目 "1") and 3 (数学, 科目 "2"), sheet
	// type T1, one page per unit (page ID = unit ID) with a key column 番号 and a 科目 column. The exam
	// holds sheet 1 (0101, subject 1, image a.jpg with its threshold rows and a mark unit's value with
	// its option) and sheet 2 (0102, subject 9); test 2 holds sheet 1 (0103, subject 1). The
	// automatic sort matches a sheet's 科目 cell to a test's 科目. The exam's page has the
	// duplicate-number check on its key's correct group.
	[Collection("RootSaveDirectoryPath")]
	public class ReadSheetSorterTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "sorter_" + Guid.NewGuid().ToString("N"));
		private readonly string conn;
		private readonly string oldRoot;
		private readonly bool hadUserConfig = File.Exists(ConfigControler.GetUserConfigFilePath());

		public ReadSheetSorterTests()
		{
			Directory.CreateDirectory(dir);
			ConfigControler.CreateUserConfigFile();
			oldRoot = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", null);
			ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", dir);

			string db = Path.Combine(dir, "SCANNEDDATABOOK.SSDATA");
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ReadSheetSorterTests).Assembly.Location), "Components", "SCANNEDDATABOOK.SSDATA"), db);
			conn = "Data Source=" + db + ";Cache=Shared;PRAGMA journal_mode=WAL;";
			var sql = new List<string> {
				"INSERT INTO DATAUNIT VALUES (1, 0, '期末', 1, 0), (2, 1, '国語', 3, 0), (3, 1, '数学', 3, 0)",
				"INSERT INTO DATAUNITOPTION (DATAUNITID, DATAUNITOPTIONNAME, DATAUNITOPTIONTYPE) VALUES (2, '科目', '1'), (2, 'sheetType', 'T1'), (3, '科目', '2'), (3, 'sheetType', 'T1')",
				"INSERT INTO ImageFile VALUES (1, 1, 1, 1, 'a.jpg', 'a.jpg', '1', 0, 1, 0, 'True'), (2, 2, 1, 1, 'b.jpg', 'b.jpg', '9', 0, 1, 0, 'True'), (3, 1, 2, 1, 'c.jpg', 'c.jpg', '1', 0, 1, 0, 'True')",
				"INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (32, 1, 'ParentDataUnitID', '1'), (32, 2, 'ParentDataUnitID', '1'), (32, 3, 'ParentDataUnitID', '2')",
				// image 1's threshold row (100) with its mark-unit value (102), each with its unit
				"INSERT INTO OptionValue VALUES (100, 32, 1, 'threshold', ''), (101, 256, 100, 'ParentDataUnitID', '1'), (102, 256, 100, '2', '0.5'), (103, 256, 102, 'ParentDataUnitID', '1')",
				// image 1's unit value 1 with its option (104); page 1's duplicate-number check on correct group 1
				"INSERT INTO UnitValue VALUES (1, 11, 1, 1, 1, 0, 0, '1', 0.9)",
				"INSERT INTO OptionValue VALUES (104, 512, 1, 'FindPeakFlag', 'True'), (105, 256, 104, 'ParentDataUnitID', '1')",
				"INSERT INTO ColumnError VALUES (1, 1, 1, 1, 0, 1, 32768)",
				"INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (2048, 1, 'ParentDataUnitID', '1')",
				"INSERT INTO ScannedDataCell VALUES (1, 11, '0101', 0), (1, 12, '1', 0), (2, 11, '0102', 0), (2, 12, '9', 0), (3, 21, '0103', 0), (3, 22, '1', 0)",
			};
			for (int p = 1; p <= 3; p++)
			{
				sql.Add($"INSERT INTO ScannedDataPage VALUES ({p}, 1, 'T1', '1', 1, 1, 210, 297, 0)");
				sql.Add($"INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (16, {p}, 'ParentDataUnitID', '{p}')");
				sql.Add($"INSERT INTO Groups (groupID, scannedDataPageID, sheetID, displayName, markGroupType, readType, correctType, correctGroupID, orderNumber, isKey) VALUES ({p}1, {p}, 1, '番号', 1, 0, 0, {p}, 1, 'True'), ({p}2, {p}, 1, '科目', 1, 0, 0, NULL, 2, 'False')");
				sql.Add($"INSERT INTO MarkCategory (markCategoryID, groupID, sheetPageID, markCategoryName, displayName, readType, orderNumber, correctType, markGroupType) VALUES ({p}1, {p}1, 1, '番号', '番号', 0, 1, 0, 1), ({p}2, {p}2, 1, '科目', '科目', 0, 2, 0, 1)");
			}
			using (var c = new SQLiteConnection("Data Source=" + db + ";Pooling=False"))
			{
				c.Open();
				foreach (string s in sql) using (var cmd = new SQLiteCommand(s, c)) cmd.ExecuteNonQuery();
			}
			Directory.CreateDirectory(ImageDir(1));
			File.WriteAllText(Path.Combine(ImageDir(1), "a.jpg"), "a");
		}

		public void Dispose()
		{
			SQLiteConnection.ClearAllPools();
			if (!hadUserConfig) File.Delete(ConfigControler.GetUserConfigFilePath());
			else if (oldRoot != null) ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", oldRoot);
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		private string ImageDir(long unit) => Path.Combine(dir, "CurrentData", unit.ToString(), "Image");

		private static object[][] Rows(TestSort sort) => sort.displayDt.AsEnumerable().Select(r => r.ItemArray).ToArray();

		// The units named by the ParentDataUnitID rows of the option targets chosen, in row order.
		private string Units(string targets)
		{
			using (var c = new SQLiteConnection(conn))
			using (var cmd = new SQLiteCommand("SELECT group_concat(optionValue) FROM (SELECT optionValue FROM OptionValue WHERE optionName = 'ParentDataUnitID' AND (" + targets + ") ORDER BY optionValueID)", c))
			{
				c.Open();
				return (string)cmd.ExecuteScalar();
			}
		}

		// The sorter window's lists: per sheet type, the exam's sheets first, then each subject test's
		// (by its name), each a row of the key item and subject with the sheet number last;
		// the exam's images are found under its save folder.
		[Fact]
		public void SorterListsTheExamAndEachSubjectTestWithTheirSheets()
		{
			var sorter = new ReadDataSorter().GetReadSheetSorter(1, new DataunitEntity(conn, DBType.SQLite), conn);

			Assert.Equal(new[] { "T1" }, sorter.sheetList);
			Assert.Equal(0, sorter.GetSelectSheetTypeIndex());
			List<TestSort> lists = sorter.sheetSortDictionary["T1"];
			Assert.Equal(new[] { "期末", "国語", "数学" }, lists.Select(t => t.testName));
			Assert.Equal(new[] { true, false, false }, lists.Select(t => t.isExam));
			Assert.Equal(new[] { "", "1", "2" }, lists.Select(t => t.subjectMark));
			Assert.Equal(new[] { "番号", "科目", "sheetOrderNumber" }, lists[0].displayDt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
			Assert.Equal(new[] { new object[] { "0101", "1", 1L }, new object[] { "0102", "9", 2L } }, Rows(lists[0]));
			Assert.Equal(new[] { new object[] { "0103", "1", 1L } }, Rows(lists[1]));
			Assert.Empty(Rows(lists[2]));
			Assert.Equal(new[] { Path.Combine(ImageDir(1), "a.jpg") }, lists[0].GetImageFileList(0));
		}

		// A move as the sorter window makes it: the sheet takes the destination's subject, leaves the
		// exam for the test with its cells on the test's page, its image and threshold rows go to the
		// test, and its image file moves to the test's folder.
		[Fact]
		public void MovedSheetLeavesTheExamForTheTestWithItsImageAndThreshold()
		{
			var units = new DataunitEntity(conn, DBType.SQLite);
			var sorter = new ReadDataSorter().GetReadSheetSorter(1, units, conn);
			TestSort src = sorter.sheetSortDictionary["T1"][0], dest = sorter.sheetSortDictionary["T1"][1];

			DataTable optionTable = src.scannedDataEntity.GetOptionValueTable();
			var images = src.scannedDataEntity.GetImageFileRows(1).Select(r => r.Field<long>("imageFileOrderNumber")).ToList();
			src.scannedDataEntity.SetCellValue("科目", 1, dest.subjectMark);
			Assert.True(sorter.ChangeReadData(images, 1, 2, src.scannedDataEntity, dest.scannedDataEntity, ref optionTable));
			src.scannedDataEntity.UpdateDataBase();
			src.scannedDataEntity.UpdateDataBaseOfDataTable(optionTable);

			Assert.Equal(new[] { new object[] { "0102", "9", 2L } }, Rows(new TestSort(1, conn, units, new[] { "T1" })));
			Assert.Equal(new[] { new object[] { "0103", "1", 1L }, new object[] { "0101", "1", 2L } }, Rows(new TestSort(2, conn, units, dest.stringConvertSettingTable, dest.subjectMark)));
			Assert.Equal("2,2,2", Units("(attribute = 32 AND targetID = 1) OR (attribute = 256 AND targetID IN (100, 102))"));
			Assert.True(File.Exists(Path.Combine(ImageDir(2), "a.jpg")));
			Assert.False(File.Exists(Path.Combine(ImageDir(1), "a.jpg")));
		}

		// The automatic sort as the main window runs it after reading: the exam's sheet of subject 1
		// goes to 国語 with its image, its threshold rows and its unit value's option, the sheet of no
		// test's subject stays with the exam, each test takes the exam page's duplicate-number check,
		// and the sort window's lists open on them.
		[Fact]
		public void AutomaticSort_SendsTheSheetToTheTestOfItsSubject_TheSortWindowOpensOnIt()
		{
			var units = AutomaticSort();

			List<TestSort> lists = new ReadDataSorter().GetReadSheetSorter(1, units, conn).sheetSortDictionary["T1"];
			Assert.Equal(new[] { new object[] { "0102", "9", 2L } }, Rows(lists[0]));
			Assert.Equal(new[] { new object[] { "0103", "1", 1L }, new object[] { "0101", "1", 2L } }, Rows(lists[1]));
			Assert.Empty(Rows(lists[2]));
			Assert.True(File.Exists(Path.Combine(ImageDir(2), "a.jpg")));
			Assert.Equal("2,2,2,2", Units("(attribute = 32 AND targetID = 1) OR (attribute = 256 AND targetID IN (100, 102, 104))"));
			Assert.Equal("1,2,3", Units("attribute = 2048 AND targetID = 1"));
		}

		// Removing a test after the automatic sort, as the main window's delete button does: the
		// exam's page, which the exam and both tests now hold, stays with its check for the exam
		// and the other test, and so do their sheets with their cells.
		[Fact]
		public void AfterTheAutomaticSort_RemovingATestLeavesTheExamsAndTheOtherTestsSheets()
		{
			var units = AutomaticSort();
			new DataunitRemover().RemoveDataunit(conn, 3, DBType.SQLite, ref units);

			List<TestSort> lists = new ReadDataSorter().GetReadSheetSorter(1, units, conn).sheetSortDictionary["T1"];
			Assert.Equal(new[] { "期末", "国語" }, lists.Select(t => t.testName));
			Assert.Equal(new[] { new object[] { "0102", "9", 2L } }, Rows(lists[0]));
			Assert.Equal(new[] { new object[] { "0103", "1", 1L }, new object[] { "0101", "1", 2L } }, Rows(lists[1]));
			Assert.Equal("1,2", Units("attribute = 16 AND targetID = 1"));
			Assert.Equal("1,2", Units("attribute = 2048 AND targetID = 1"));
		}

		// The automatic sort as the main window runs it after reading.
		private DataunitEntity AutomaticSort()
		{
			var units = new DataunitEntity(conn, DBType.SQLite);
			string sheetInfo = Path.Combine(dir, "SHEETINFO.SSDATA");
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ReadSheetSorterTests).Assembly.Location), "Components", "SHEETINFO.SSDATA"), sheetInfo);
			new ReadDataSorter().StartSortReadSheet_NotCopy(1, units, conn, "Data Source=" + sheetInfo, Path.Combine(dir, "custom"), "");
			return units;
		}

		// The same on the shipped sheet, from the start: an exam of two tests of A4-5Q, each given a
		// subject of the sheet's list as the test window offers and stores it; three sheets marked
		// with their subjects, read on the exam as its read-all button does; the automatic sort sends
		// each to its subject's test, and the sort window's lists name the exam and the tests.
		[Fact]
		public void AutomaticSort_ShippedSheetReadOnTheExam_SendsEachSheetToItsSubjectsTest()
		{
			string custom = Path.Combine(dir, "custom"), watch = Path.Combine(dir, "watch");
			Directory.CreateDirectory(watch);
			string readSetting = ShippedSheet.ReadSetting(dir, watch), sheetInfo = ShippedSheet.Copy(dir, "SHEETINFO");
			var app = (Enums.SHEET_APP)int.Parse(ConfigControler.GetAppConfigValue("SHEET_APP", ""));
			string[] subjects = CommonSettingIF.SelectScannedDataIF.GetCustomSheetsAndUseSheets(sheetInfo, custom, DBType.SQLite, app).Single()["kamokuType"].ToString().Split(',');
			var units = new DataunitEntity(conn, DBType.SQLite);
			long exam = DataunitAndNamelistTests.AddUnit(ref units, 0, DataunitType.type1, "実力");
			foreach (string subject in subjects.Take(2)) DataunitAndNamelistTests.AddUnit(ref units, exam, DataunitType.type3, subject, "sheetType", ShippedSheet.Type, "科目", subject);
			ShippedSheet.Draw(sheetInfo, Path.Combine(dir, "1.jpg"), "0001", "1", "", "", "", "", subjects[0]);
			ShippedSheet.Draw(sheetInfo, Path.Combine(dir, "2.jpg"), "0002", "2", "", "", "", "", subjects[1]);
			ShippedSheet.Draw(sheetInfo, Path.Combine(dir, "3.jpg"), "0003", "3", "", "", "", "", subjects[0]);

			string save = DirectoryPathGetter.GetCurrentSaveDirectoryPath(exam);
			Directory.CreateDirectory(save);
			CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(new[] { ShippedSheet.Type }, conn, exam, sheetInfo, custom, DBType.SQLite, DBType.SQLite, false);
			using (var form = ReaderUITests.Read(new CommonReaderUI.FormReading(conn, exam, readSetting, sheetInfo, custom, "実力", save, new SheetSaveDirectoryPathCreatorForScoring(),
				DBType.SQLite, DBType.SQLite, DBType.SQLite), dir, 1, "1.jpg", "2.jpg", "3.jpg"))
			{
				Assert.Equal(3, form.totalSuccessCount);
				((System.Windows.Forms.Button)form.Controls.Find("btnExit", true)[0]).PerformClick();
			}
			new ReadDataSorter().StartSortReadSheet_NotCopy(exam, units, conn, sheetInfo, custom, "");

			List<TestSort> lists = new ReadDataSorter().GetReadSheetSorter(exam, units, conn).sheetSortDictionary[ShippedSheet.Type];
			Assert.Equal(new[] { "実力", subjects[0], subjects[1] }, lists.Select(t => t.testName));
			Assert.Empty(Rows(lists[0]));
			Assert.Equal(new[] { new object[] { "0001", subjects[0], 1L }, new object[] { "0003", subjects[0], 2L } }, Rows(lists[1]));
			Assert.Equal(new[] { new object[] { "0002", subjects[1], 1L } }, Rows(lists[2]));
		}
	}
}
