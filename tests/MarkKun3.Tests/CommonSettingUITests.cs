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
	// CommonSettingUI's setting forms as the program makes them, driven through their own handlers.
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

		// The read-setting form as the new-folder dialog opens it: the chosen settings, with the watch
		// folder set for image-file reading, are saved to READSETTING.SSDATA; ScanSnap without its
		// image folder is refused and nothing is saved.
		[Fact]
		public void ReadSetting_SavedByOK_AndScanSnapWithoutFolderRefused()
		{
			string readSetting = Db("READSETTING.SSDATA");
			using (var form = new FormSetReadSetting(readSetting, BaseDAO.DBType.SQLite, false))
			{
				Get<RadioButton>(form, "rbtnJpegFile").Checked = true;
				Get<RadioButton>(form, "rbtnErrorSkip").Checked = true;
				Get<CheckBox>(form, "chkMultiImage").Checked = true;
				var folder = Get<TextBox>(form, "txtWatchDirectoryPath");
				Assert.True(folder.Enabled);
				folder.Text = dir;
				Assert.Null(Click(form, "btnOK_Click"));
				Assert.Equal(DialogResult.OK, form.DialogResult);
			}
			var saved = new CommonSettingIF.CommonSettingIF(readSetting, BaseDAO.DBType.SQLite);
			Assert.False(saved.GetUsesTwainScanner());
			Assert.False(saved.GetConnectScanSnap());
			Assert.Equal(ReadErrorProcessing.skip, saved.GetReadErrorProcessing());
			Assert.Equal(ReadImageMode.multiImage, saved.GetReadTargetMode());
			Assert.Equal(dir, saved.GetWatchDirectoryPath());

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
	
		// The group dialog as the mark-error window opens it, on the answer group (回答) of the
		// shipped sheet set up for reading: a mark of 問1 turned off and its column renamed go into
		// the read data and are shown when the dialog opens again; a first row without a column
		// name is refused and changes nothing.
		[Fact]
		public void GroupSetting_MarkUseAndColumnName_GoIntoTheReadData()
		{
			string sheetInfo = Db("SHEETINFO.SSDATA"), scannedData = Db("SCANNEDDATABOOK.SSDATA");
			CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValue(new[] { ShippedSheet.Type }, scannedData, sheetInfo, Path.Combine(dir, "sheet"), BaseDAO.DBType.SQLite, BaseDAO.DBType.SQLite);
			var sheet = SheetInfoEntity.CreateSheetInfoEntity(sheetInfo, Path.Combine(dir, "sheet"), dir, new[] { ShippedSheet.Type }, BaseDAO.DBType.SQLite);
			var scanned = ScannedDataEntity.CreateScannedDataEntity(scannedData, BaseDAO.DBType.SQLite);

			using (var form = new FormGroupSetting(scanned, sheet, new MarkErrorSettingEntity()))
			{
				Get<ComboBox>(form, "cmbMarkGroup").SelectedItem = "回答";
				var table = (DataTable)Get<DataGridView>(form, "dgvGroup").DataSource;
				Assert.Equal(new object[] { "問1", "問1", true, true, true, true, true }, table.Rows[0].ItemArray);
				table.Rows[0]["2"] = false;
				table.Rows[0]["columnName"] = "";
				Assert.Equal("先頭の選択欄の列名を入力してください。", Click(form, "btnOK_Click"));
				Assert.True(scanned.GetIsUsed(Enums.Attribute.MarkUnit, 42));

				table.Rows[0]["columnName"] = "設問1";
				Assert.Null(Click(form, "btnOK_Click"));
				Assert.Equal(DialogResult.OK, form.DialogResult);
			}
			// Opened again, the dialog shows the group's name, and OK keeps it; 問2 joins 設問1.
			using (var form = new FormGroupSetting(scanned, sheet, new MarkErrorSettingEntity()))
			{
				Get<ComboBox>(form, "cmbMarkGroup").SelectedItem = "回答";
				var table = (DataTable)Get<DataGridView>(form, "dgvGroup").DataSource;
				Assert.Equal("設問1", table.Rows[0]["columnName"]);
				table.Rows[1]["columnName"] = "";
				table.Rows[1]["categoryIsUsed"] = false;
				Assert.Null(Click(form, "btnOK_Click"));
			}
			// 問2, joined to 設問1 and turned off, is shown off the next time.
			using (var form = new FormGroupSetting(scanned, sheet, new MarkErrorSettingEntity()))
			{
				Get<ComboBox>(form, "cmbMarkGroup").SelectedItem = "回答";
				var table = (DataTable)Get<DataGridView>(form, "dgvGroup").DataSource;
				Assert.Equal(new object[] { "", "問2", false }, table.Rows[1].ItemArray.Take(3));
			}
			// 問1's choices 1..4 are the shipped units 41..44.
			Assert.False(scanned.GetIsUsed(Enums.Attribute.MarkUnit, 42));
			Assert.True(scanned.GetIsUsed(Enums.Attribute.MarkUnit, 41));
			Assert.Equal(new[] { "番号", "設問1", "問2", "問3", "問4", "問5", "科目" }, scanned.GetGroups().Select(g => g["displayName"]));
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
