using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonSettingUI;
using Core;
using Definition;
using Xunit;
using static Definition.Enums;

namespace MarkKun3.Tests
{
	// 012's setting forms as the program makes them, driven through their own handlers.
	public class CommonSettingUITests : IDisposable
	{
		private static readonly string components = Path.Combine(Path.GetDirectoryName(typeof(CommonSettingUITests).Assembly.Location), "Components");
		private readonly string dir = Path.Combine(Path.GetTempPath(), "settingui_" + Guid.NewGuid().ToString("N"));
		private readonly bool hadUserConfig = File.Exists(ConfigControler.GetUserConfigFilePath());

		// The program makes the user settings file at its start (the read setting's thresholds go there).
		public CommonSettingUITests()
		{
			Directory.CreateDirectory(dir);
			ConfigControler.CreateUserConfigFile();
		}

		public void Dispose()
		{
			if (!hadUserConfig) File.Delete(ConfigControler.GetUserConfigFilePath());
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

		private static T Get<T>(object form, string field) =>
			(T)form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

		// Runs a private handler of the form; the first window it opens (a dialog, or a message box)
		// is handed to onWindow from a timer while the handler waits on it.
		private static void Run(Form form, string handler, Action<Form> onWindow)
		{
			bool handled = false;
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
				if (handled || open == null) return;
				handled = true;
				onWindow(open);
			};
			timer.Start();
			try
			{
				form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
			}
			finally
			{
				timer.Dispose();
			}
		}

		// Runs a private click handler; returns the text of the message box it showed (closed at
		// once; Mono's message box is a form holding its text in msgbox_text), or null.
		private static string Click(Form form, string handler)
		{
			string shown = null;
			Run(form, handler, box =>
			{
				shown = Get<string>(box, "msgbox_text");
				box.Close();
			});
			return shown;
		}

		// The read-setting form as the new-folder dialog opens it: the chosen settings are saved to
		// READSETTING.SSDATA; ScanSnap without its image folder is refused and nothing is saved.
		[Fact]
		public void ReadSetting_SavedByOK_AndScanSnapWithoutFolderRefused()
		{
			string readSetting = Db("READSETTING.SSDATA");
			using (var form = new FormSetReadSetting(readSetting, BaseDAO.DBType.SQLite, false))
			{
				Get<RadioButton>(form, "rbtnJpegFile").Checked = true;
				Get<RadioButton>(form, "rbtnErrorSkip").Checked = true;
				Get<CheckBox>(form, "chkMultiImage").Checked = true;
				Assert.Null(Click(form, "btnOK_Click"));
				Assert.Equal(DialogResult.OK, form.DialogResult);
			}
			var saved = new CommonSettingIF.CommonSettingIF(readSetting, BaseDAO.DBType.SQLite);
			Assert.False(saved.GetUsesTwainScanner());
			Assert.False(saved.GetConnectScanSnap());
			Assert.Equal(ReadErrorProcessing.skip, saved.GetReadErrorProcessing());
			Assert.Equal(ReadImageMode.multiImage, saved.GetReadTargetMode());

			using (var form = new FormSetReadSetting(readSetting, BaseDAO.DBType.SQLite, false))
			{
				Assert.True(Get<RadioButton>(form, "rbtnJpegFile").Checked);
				Get<RadioButton>(form, "rbtnScanSnap").Checked = true;
				Get<TextBox>(form, "txtWatchDirectoryPath").Text = " ";
				Assert.Equal("ScanSnapの画像の保存先フォルダを指定してください。", Click(form, "btnOK_Click"));
				Assert.NotEqual(DialogResult.OK, form.DialogResult);
			}
			Assert.False(new CommonSettingIF.CommonSettingIF(readSetting, BaseDAO.DBType.SQLite).GetConnectScanSnap());
		}
	
		// The detection sensitivity set in the read-setting form: the form opens again with it, and the
		// mark thresholds the reader uses follow it, the same when it is saved again unchanged.
		[Fact]
		public void ReadSetting_Sensitivity_ReadBack_ThresholdsFollowIt()
		{
			string readSetting = Db("READSETTING.SSDATA");
			using (var form = new FormSetReadSetting(readSetting, BaseDAO.DBType.SQLite, false))
			{
				Get<TrackBar>(form, "trbSensitivity").Value = 2;
				Assert.Null(Click(form, "btnOK_Click"));
			}
			using (var form = new FormSetReadSetting(readSetting, BaseDAO.DBType.SQLite, false))
			{
				Assert.Equal(2, Get<TrackBar>(form, "trbSensitivity").Value);
				Assert.Null(Click(form, "btnOK_Click"));
			}
			Assert.Equal("12", ConfigControler.GetUserConfigValue("ThresholdOval"));
		}
	
		// A conversion pattern made through the column-value convert window's own button: the
		// dictionary dialog refuses an empty name and a source value of another length; what it
		// returns is saved as the input mapping of the column.
		[Fact]
		public void ColumnValueDictionary_MadeThroughTheConvertWindow_IsSavedAsTheMapping()
		{
			using (var convert = new FormSetColumnValueConvert(dir, new[] { "番号" }))
			{
				convert.GetType().GetMethod("FormSetColumnValueConvert_Load", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(convert, new object[] { convert, EventArgs.Empty });
				var refusals = new string[3];
				Run(convert, "btnCreateDictionary_Click", dialog =>
				{
					var items = (DataTable)Get<DataGridView>(dialog, "dgvDictionaryItems").DataSource;
					items.Rows.Add("A", "1");
					items.Rows.Add("BB", "2");
					refusals[0] = Click((Form)dialog, "btnOK_Click");
					Get<TextBox>(dialog, "txtPatternName").Text = "記号";
					refusals[1] = Click((Form)dialog, "btnOK_Click");
					items.Rows[1]["beforeValue"] = "B";
					refusals[2] = Click((Form)dialog, "btnOK_Click");
				});
				Assert.Equal(new[] { "パターン名を入力してください。", "変換前の値は1文字で入力してください。", null }, refusals);

				DataRow pattern = ((DataTable)Get<DataGridView>(convert, "dgvDictionary").DataSource).Rows.Cast<DataRow>().Single();
				Assert.Equal(new object[] { "記号", 1, "A→1、B→2" }, pattern.ItemArray);
				((DataTable)Get<DataGridView>(convert, "dgvConvertSetting").DataSource).Rows.Add("番号", 2, 2, "記号");
				Assert.Null(Click(convert, "btnSave_Click"));
			}
			DataTable mapping = XControler.XMLToDataTable(Path.Combine(dir, "StringComvertMapping.sssetting"));
			Assert.Equal(new[] { "番号 2 2 A 1", "番号 2 2 B 2" }, mapping.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
		}
	
		// The group dialog as the mark-error window opens it, on a read answer group of two marks:
		// a mark turned off and the column renamed go into the read data; a first row without a
		// column name is refused and changes nothing.
		[Fact]
		public void GroupSetting_MarkUseAndColumnName_GoIntoTheReadData()
		{
			string sheetInfo = Db("SHEETINFO.SSDATA", ShippedSheet.Remove.Concat(new[] { "INSERT INTO Sheet VALUES (1, 'T1', 'm', 'c', 1, 1)", "INSERT INTO OptionValue VALUES (1, 65536, 1, 'SHEET_APP', '1')",
				"INSERT INTO SheetPage VALUES (1, 1, 'True', 'A4', 210, 297, 0, 'P1', 1, 1)",
				"INSERT INTO MarkCategory VALUES (1, 'q1', '問1', 1, 0, 1, '', '', 0, '', 'FALSE', 'FALSE', '#000000', 'G', 2, '回答')",
				"INSERT INTO MarkArea VALUES (1, 1, 'a', 'a', 1, 'False', 0)",
				"INSERT INTO Part VALUES (1, 0, 40, 40, 30, 20, 0, 0, 120, 80)", "INSERT INTO Map_MarkCategory_Part VALUES (1, 1, 1)",
				"INSERT INTO MarkUnit VALUES (1, 1, 10, 10, 4, 4, '1', 'False', 1, 0)", "INSERT INTO MarkUnit VALUES (2, 1, 20, 10, 4, 4, '2', 'False', 2, 0)" }).ToArray());
			var sheet = SheetInfoEntity.CreateSheetInfoEntity(sheetInfo, Path.Combine(dir, "sheet"), dir, new[] { "T1" }, BaseDAO.DBType.SQLite);
			var scanned = ScannedDataEntity.CreateScannedDataEntity(Db("SCANNEDDATABOOK.SSDATA",
				"INSERT INTO ScannedDataPage (scannedDataPageID, sheetID, sheetType, identifierValue, pageNumber) VALUES (1, 1, 'T1', 'P1', 1)",
				"INSERT INTO Groups (groupID, scannedDataPageID, sheetID, displayName, markCategoryDisplayName, markGroupName, markGroupType, orderNumber) VALUES (1, 1, 1, '問1', '問1', 'G', 2, 1)",
				"INSERT INTO MarkCategory (markCategoryID, groupID, sheetPageID, displayName, readType, orderNumber, markGroupName, markGroupType) VALUES (1, 1, 1, '問1', 0, 1, 'G', 2)"), BaseDAO.DBType.SQLite);

			using (var form = new FormGroupSetting(scanned, sheet, new MarkErrorSettingEntity()))
			{
				var table = (DataTable)Get<DataGridView>(form, "dgvGroup").DataSource;
				Assert.Equal(new object[] { "問1", "問1", true, true, true }, table.Rows.Cast<DataRow>().Single().ItemArray);
				table.Rows[0]["2"] = false;
				table.Rows[0]["columnName"] = "";
				Assert.Equal("先頭の選択欄の列名を入力してください。", Click(form, "btnOK_Click"));
				Assert.True(scanned.GetIsUsed(Enums.Attribute.MarkUnit, 2));

				table.Rows[0]["columnName"] = "設問1";
				Assert.Null(Click(form, "btnOK_Click"));
				Assert.Equal(DialogResult.OK, form.DialogResult);
			}
			Assert.False(scanned.GetIsUsed(Enums.Attribute.MarkUnit, 2));
			Assert.True(scanned.GetIsUsed(Enums.Attribute.MarkUnit, 1));
			Assert.Equal("設問1", scanned.GetGroups().Single()["displayName"]);
		}
	
		// The mark-count dialog as the answer tab opens it: a lower count above the upper one lifts
		// the upper one, and OK returns the range.
		[Fact]
		public void MarkCount_RangeKeptInOrder_ReturnedByOK()
		{
			using (var form = new FormMarkCountSetting())
			{
				Get<NumericUpDown>(form, "nudMarkCountMin").Value = 3;
				Assert.Null(Click(form, "btnOK_Click"));
				Assert.Equal(new[] { 3, 3 }, new[] { form.MinMarkCount, form.MaxMarkCount });
			}
		}
	}
}
