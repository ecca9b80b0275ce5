using System;
using System.IO;
using System.Text;
using CommonXDAO;
using DataFolderBL;
using Definition;
using LicenseBL;
using Xunit;
using static Core.BaseDAO;
using static Definition.Enums;

namespace MarkKun3.Tests
{
	public class DataFolderAndLicenseTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "datafolder_" + Guid.NewGuid().ToString("N"));
		private readonly string cs;

		public DataFolderAndLicenseTests()
		{
			Directory.CreateDirectory(dir);
			cs = "Data Source=" + Path.Combine(dir, "SCANNEDDATABOOK.SSDATA") + ";Cache=Shared;PRAGMA journal_mode=WAL;";
		}

		// The DAO reads its SQL from ScannedDataQuery.sssetting beside the program: the data folder
		// tests wait until the build puts it there.
		public sealed class DataFolderFactAttribute : FactAttribute
		{
			public DataFolderFactAttribute()
			{
				if (!File.Exists(Path.Combine(Path.GetDirectoryName(typeof(ScannedDataDAO).Assembly.Location), "ScannedDataQuery.sssetting")))
					Skip = "ScannedDataQuery.sssetting is not beside the program";
			}
		}

		// The user tables and working-state tables of a data folder's SCANNEDDATABOOK, made as the
		// data folder window makes them.
		private void CreateTables()
		{
			DataFolderUserEntity.CreateDbTable(cs, DBType.SQLite);
			using (var dao = new ScannedDataDAO(cs, DBType.SQLite))
			{
				dao.CreateTableWORKINGUSER();
				dao.CreateTableWORKINGUSERONLINE();
			}
		}

		public void Dispose()
		{
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		private DataFolderUserEntity Entity() => DataFolderUserEntity.GetDataFolderUserEntity(cs, DBType.SQLite);

		[DataFolderFact]
		public void GraderRegisteredInTheDataFolderIsFoundAgainAndItsWorkingStateChanges()
		{
			CreateTables();
			long id = Entity().AddSubuser("採点者A", "grader-code");
			var entity = Entity();
			Assert.False(UserRegister.CheckRegistableSubuserName_Duplication("採点者A", entity));
			Assert.False(UserRegister.CheckRegistableLicenseCode_Duplication("grader-code", entity));
			Assert.True(UserRegister.CheckRegistableSubuserName_Duplication("採点者B", entity));

			var unregistered = new Definition.License.License("");
			using (var dao = new ScannedDataDAO(cs, DBType.SQLite))
			{
				Assert.Equal(id, dao.GetDataFolderUserID("grader-code"));
				WorkingUser.InsertWorkingUser(dao, id, WorkingState.sheetReading, 7);
				Assert.True(WorkingUser.CheckExistsWorkingUser_PP(dao, id, 7, WorkingState.sheetReading));
				Assert.Equal("シート読み取り中", WorkingUser.GetWorkingUserDtForDisplay(dao, unregistered).Rows[0]["作業内容"]);

				WorkingUser.UpdateWorkingUser(dao, id, WorkingState.scoring, 7);
				Assert.False(WorkingUser.CheckExistsWorkingUser_PP(dao, id, 7, WorkingState.sheetReading));
				Assert.True(WorkingUser.CheckExistsWorkingUser(dao, "grader-code", 7, WorkingState.scoring));
				Assert.Equal("採点中", WorkingUser.GetWorkingUserDtForDisplay(dao, unregistered).Rows[0]["作業内容"]);

				// Ending the work marks the row deleted (state -1, shown as ended) rather than removing it.
				WorkingUser.RemoveWorkingUser(dao, id);
				Assert.False(WorkingUser.ExistsWorkingUser_PP(dao, id));
				Assert.Equal("終了", WorkingUser.GetWorkingUserDtForDisplay(dao, unregistered).Rows[0]["作業内容"]);
			}
		}

		// Clearing a grader's online work keeps its offline scoring: the two are told apart by state.
		[DataFolderFact]
		public void ClearingOnlineWorkKeepsOfflineScoring()
		{
			CreateTables();
			long id = Entity().AddSubuser("採点者A", "grader-code");
			using (var dao = new ScannedDataDAO(cs, DBType.SQLite))
			{
				WorkingUser.InsertWorkingUser(dao, id, WorkingState.offlineScoring, 3);
				WorkingUser.InsertWorkingUser(dao, id, WorkingState.scoring, 4);
				Assert.True(WorkingUserForDigitalScoring.CheckExistsScoringWorkingUser_PP(dao, id, 4));

				WorkingUser.RemoveOnlineWorkingUser(dao, id);
				Assert.False(WorkingUserForDigitalScoring.CheckExistsScoringWorkingUser_PP(dao, id, 4));
				Assert.True(WorkingUserForDigitalScoring.CheckExistsOfflineScoringWorkingUser_PP(dao, id, 3));
				Assert.True(WorkingUserForDigitalScoring.CheckExistsScoringWorkingUser_PP(dao, id, 3));
			}
		}

		// Without a licence only a data folder that no administrator owns may be opened; the
		// administrator's own code can't be registered as a grader.
		[DataFolderFact]
		public void DataFolderOwnedByAnAdministratorIsRefusedWithoutALicence()
		{
			CreateTables();
			Assert.Equal(Accessibility.AccessiblityEnum.noAlert, new Accessibility(Entity()).CheckAccessible_NoLicense());

			Entity().AddAdministrator("admin-code");
			var entity = Entity();
			Assert.Equal(Accessibility.AccessiblityEnum.ProductOrTrialData, new Accessibility(entity).CheckAccessible_NoLicense());
			Assert.False(UserRegister.CheckRegistableLicenseCode_MatchAdministrator("admin-code", entity));
			Assert.True(UserRegister.CheckRegistableLicenseCode_MatchAdministrator("grader-code", entity));
		}

		[Theory]
		[InlineData("")]
		[InlineData("S6S6S6S6S6S6")]
		[InlineData("IOIOIOIOIOIOI")]
		[InlineData("S6S6S6S6S6S6S")]
		public void LicenceCodeOfWrongLengthUnknownCharactersOrWrongCheckDigitsIsRefused(string code)
		{
			Assert.False(LicenseCodeErrorChecker.CheckRegistable(code));
		}

		[Fact]
		public void LicenceFileMissingGarbledOrWithAWrongSumIsRefused()
		{
			Assert.ThrowsAny<IOException>(() => LicenseFileChecker.GetLicenseFileContents(Path.Combine(dir, "none.lic")));

			var garbled = Path.Combine(dir, "garbled.lic");
			File.WriteAllText(garbled, "a,b\r\nc,d\r\n");
			Assert.Null(LicenseFileChecker.GetLicenseFileContents(garbled));

			var wrongSum = Path.Combine(dir, "wrongsum.lic");
			File.WriteAllText(wrongSum, " CODE ,会社,0123456789abcdef0123456789abcdef", Encoding.GetEncoding("Shift_JIS"));
			string[] fields = LicenseFileChecker.GetLicenseFileContents(wrongSum);
			Assert.Equal(new[] { "CODE", "会社", "0123456789abcdef0123456789abcdef", "", "" }, fields);
			Assert.False(LicenseFileChecker.CheckSum(fields[0], fields[1], fields[2], fields[3], fields[4]));
		}
	}
}
