using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Definition;
using Xunit;
using DBType = Core.BaseDAO.DBType;

namespace MarkKun3.Tests
{
	/// <summary>
	/// The start's data files: the main window sets up its root save directory through
	/// MainModel.SetReadSettingConnectionString and SetScannedDataConnectionString before it builds
	/// the data tree (SetUpWindow) and the scan watch folder (CreateWatchDirectoryPath).
	/// </summary>
	public class MainModelTests
	{
		private static string NewRoot()
		{
			string root = Path.Combine(Path.GetTempPath(), "root_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			return root;
		}

		// A new root gets both files from the templates next to the executable, opened with the
		// connection string the DAOs take: the data-unit table is there and empty (the main window
		// then adds the top folder), and the read settings have their row with no watch folder yet
		// (the main window then sets Documents\ScanTmp).
		[Fact]
		public void NewRootSaveDirectory_GetsBothDataFilesFromTheTemplates()
		{
			string root = NewRoot();

			string readSetting = MainModel.SetReadSettingConnectionString(root);
			string scannedData = MainModel.SetScannedDataConnectionString(root);

			Assert.Equal("Data Source=" + Path.Combine(root, "READSETTING.SSDATA") + ";Cache=Shared;PRAGMA journal_mode=WAL;", readSetting);
			Assert.Equal("Data Source=" + Path.Combine(root, "SCANNEDDATABOOK.SSDATA") + ";Cache=Shared;PRAGMA journal_mode=WAL;", scannedData);
			Assert.Equal(0, new DataunitEntity(scannedData, DBType.SQLite).KeyDt.Rows.Count);
			Assert.True(string.IsNullOrEmpty(ReadSettingEntity.CreateReadSettingEntity(readSetting, DBType.SQLite).GetWatchDirectoryPath()));
		}

		// The next start on the same root keeps what the first wrote: a template is copied only
		// where its file is missing.
		[Fact]
		public void NextStart_KeepsTheDataOfTheRoot()
		{
			string root = NewRoot();
			string scannedData = MainModel.SetScannedDataConnectionString(root);
			string readSetting = MainModel.SetReadSettingConnectionString(root);
			var entity = new DataunitEntity(scannedData, DBType.SQLite);
			DataSet ds = entity.GetDataunitDs(-1);
			ds.Tables["DATAUNIT"].Rows.Add(0L, 0L, "トップ", (long)DataunitType.type_minus1);
			DataunitIF.DataunitManager.AddDataunit(ds, ref entity);
			using (var c = new SQLiteConnection(readSetting))
			{
				c.Open();
				using (var cmd = new SQLiteCommand("UPDATE ReadSetting SET watchDirectoryPath = 'scan'", c)) cmd.ExecuteNonQuery();
			}

			Assert.Equal(scannedData, MainModel.SetScannedDataConnectionString(root));
			Assert.Equal(readSetting, MainModel.SetReadSettingConnectionString(root));
			Assert.Equal("トップ", new DataunitEntity(scannedData, DBType.SQLite).KeyDt.Rows[0]["DATAUNITNAME"]);
			Assert.Equal("scan", ReadSettingEntity.CreateReadSettingEntity(readSetting, DBType.SQLite).GetWatchDirectoryPath());
		}
	}
}
