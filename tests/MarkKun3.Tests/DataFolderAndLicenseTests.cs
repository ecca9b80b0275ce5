/*
 * Runs the data folder's grader registration, working-state and licence checks against a real
 * SQLite SCANNEDDATABOOK file. Each test gets its own temporary folder; the constructor makes the
 * user tables and both working-user tables there, and every DAO and entity connects through the
 * one connection string. Entity() reads the users back from the database, so tests call it again
 * after adding a user.
 */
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

		// The user tables and working-state tables of a data folder's SCANNEDDATABOOK, made as the
		// data folder window makes them.
		public DataFolderAndLicenseTests()
		{
			Directory.CreateDirectory(dir);
			cs = "Data Source=" + Path.Combine(dir, "SCANNEDDATABOOK.SSDATA") + ";Cache=Shared;PRAGMA journal_mode=WAL;";
			// The user tables come first; ScannedDataDAO then adds the working-user tables and is
			// disposed straight after.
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

		[Fact]
		public void GraderRegisteredInTheDataFolderIsFoundAgainAndItsWorkingStateChanges()
		{
			// AddSubuser returns the new user's ID, which the working-state calls below use as the
			// user key.
			long id = Entity().AddSubuser("採点者A", "grader-code");
			var entity = Entity();
			// These checks return false when the name or code is already taken, and true when it
			// can still be registered.
			Assert.False(UserRegister.CheckRegistableSubuserName_Duplication("採点者A", entity));
			Assert.False(UserRegister.CheckRegistableLicenseCode_Duplication("grader-code", entity));
			Assert.True(UserRegister.CheckRegistableSubuserName_Duplication("採点者B", entity));

			var unregistered = new Definition.License.License("");
			using (var dao = new ScannedDataDAO(cs, DBType.SQLite))
			{
				// Looking the grader up by licence code gives the same ID that AddSubuser
				// returned.
				Assert.Equal(id, dao.GetDataFolderUserID("grader-code"));
				WorkingUser.InsertWorkingUser(dao, id, WorkingState.sheetReading, 7);
				Assert.True(WorkingUser.CheckExistsWorkingUser_PP(dao, id, 7, WorkingState.sheetReading));
				Assert.Equal("シート読み取り中", WorkingUser.GetWorkingUserDtForDisplay(dao, unregistered).Rows[0]["作業内容"]);

				// The update replaces the state: the old state is no longer found, and the new one
				// is found both by ID and by licence code.
				WorkingUser.UpdateWorkingUser(dao, id, WorkingState.scoring, 7);
				Assert.False(WorkingUser.CheckExistsWorkingUser_PP(dao, id, 7, WorkingState.sheetReading));
				Assert.True(WorkingUser.CheckExistsWorkingUser(dao, "grader-code", 7, WorkingState.scoring));
				Assert.Equal("採点中", WorkingUser.GetWorkingUserDtForDisplay(dao, unregistered).Rows[0]["作業内容"]);

				// Ending the work marks the row deleted (state -1, shown as ended) rather than removing it.
				WorkingUser.RemoveWorkingUser(dao, id);
				// The existence check no longer finds the user, yet the display table still holds
				// its row.
				Assert.False(WorkingUser.ExistsWorkingUser_PP(dao, id));
				Assert.Equal("終了", WorkingUser.GetWorkingUserDtForDisplay(dao, unregistered).Rows[0]["作業内容"]);
			}
		}

		// Clearing a grader's online work keeps its offline scoring: the two are told apart by state.
		[Fact]
		public void ClearingOnlineWorkKeepsOfflineScoring()
		{
			long id = Entity().AddSubuser("採点者A", "grader-code");
			using (var dao = new ScannedDataDAO(cs, DBType.SQLite))
			{
				// One user gets two rows: offline scoring under 3 and online scoring under 4.
				WorkingUser.InsertWorkingUser(dao, id, WorkingState.offlineScoring, 3);
				WorkingUser.InsertWorkingUser(dao, id, WorkingState.scoring, 4);
				Assert.True(WorkingUserForDigitalScoring.CheckExistsScoringWorkingUser_PP(dao, id, 4));

				// Only the online row goes; the offline row under 3 still satisfies both the
				// offline check and the plain scoring check.
				WorkingUser.RemoveOnlineWorkingUser(dao, id);
				Assert.False(WorkingUserForDigitalScoring.CheckExistsScoringWorkingUser_PP(dao, id, 4));
				Assert.True(WorkingUserForDigitalScoring.CheckExistsOfflineScoringWorkingUser_PP(dao, id, 3));
				Assert.True(WorkingUserForDigitalScoring.CheckExistsScoringWorkingUser_PP(dao, id, 3));
			}
		}

		// Without a licence only a data folder that no administrator owns may be opened; the
		// administrator's own code can't be registered as a grader.
		[Fact]
		public void DataFolderOwnedByAnAdministratorIsRefusedWithoutALicence()
		{
			// With no administrator the check gives noAlert; once one is added, the same check
			// gives ProductOrTrialData.
			Assert.Equal(Accessibility.AccessiblityEnum.noAlert, new Accessibility(Entity()).CheckAccessible_NoLicense());

			Entity().AddAdministrator("admin-code");
			var entity = Entity();
			Assert.Equal(Accessibility.AccessiblityEnum.ProductOrTrialData, new Accessibility(entity).CheckAccessible_NoLicense());
			// False means the code matches the administrator's own and can't be used for a grader.
			Assert.False(UserRegister.CheckRegistableLicenseCode_MatchAdministrator("admin-code", entity));
			Assert.True(UserRegister.CheckRegistableLicenseCode_MatchAdministrator("grader-code", entity));
		}

		// The grader window checks a new grader through DataFolderIF.UserRegister: a bad licence code
		// is refused with the name checks, and every failure is listed.
		[Fact]
		public void GraderWindowRefusesABadLicenceCodeAndListsEveryFault()
		{
			var entity = Entity();
			entity.AddAdministrator("admin-code");
			entity.AddSubuser("採点者A", "grader-code");
			entity = Entity();

			// This code fails the licence code check, as in the theory below, so the grader is
			// refused even under a new name.
			Assert.False(DataFolderIF.UserRegister.CheckRegistableSubuser("採点者B", "S6S6S6S6S6S6S", entity));
			Assert.Equal("ライセンスコードが不正です。", DataFolderIF.UserRegister.GetRegistSubuserAlert("採点者B", "S6S6S6S6S6S6S", entity));
			// An empty name with an already registered code yields three alerts joined by \r\n, in
			// this order: the name, the bad licence code, then the duplicate code.
			Assert.Equal("採点者名が入力されていません。\r\nライセンスコードが不正です。\r\n既に同一のライセンスコードが登録されています。",
				DataFolderIF.UserRegister.GetRegistSubuserAlert("", "grader-code", entity));
			string alert = DataFolderIF.UserRegister.GetRegistSubuserAlert("採点者A", "admin-code", entity);
			Assert.StartsWith("既に同一の採点者名が登録されています。", alert);
			Assert.EndsWith("データの管理者は採点者として登録できません。", alert);
			// The _PP variants check only the name: a new name passes, and a name containing '/'
			// gets the forbidden-character alert.
			Assert.True(DataFolderIF.UserRegister.CheckRegistableSubuser_PP("採点者B", entity));
			Assert.StartsWith("採点者名には次の文字は使用できません。", DataFolderIF.UserRegister.GetRegistSubuserAlert_PP("採点者/B", entity));
		}

		// Working state through DataFolderIF: an unregistered licence writes none; a known user's
		// online merge (as DigiRakuBL's merge of distributed scoring sets it) is found, then ended.
		[Fact]
		public void WorkingStateIsWrittenOnlyBehindTheLicenceAndAMergeIsFoundUntilItEnds()
		{
			long id = Entity().AddSubuser("採点者A", "grader-code");
			var unregistered = new Definition.License.License("");
			// Under an unregistered licence no working-state row is written, so the user's scoring
			// check finds nothing.
			DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(cs, DBType.SQLite, unregistered, WorkingState.scoring, 7);
			Assert.False(DataFolderIF.WorkingUserForDigitalScoring.CheckExistsScoringWorkingUser_PP(cs, DBType.SQLite, id, 7));

			// The merge is set by user ID, with no licence, and the merge check returns one entry
			// for 7 and none for 8.
			DataFolderIF.WorkingUserForDigitalScoring.UpdateOnlineSetUserIDWorkingState(cs, DBType.SQLite, id, WorkingStateOnline.onlineMerging, 7);
			Assert.Single(DataFolderIF.WorkingUserForDigitalScoring.CheckExistsOnlineScoringMerging_PP(cs, DBType.SQLite, unregistered, 7));
			Assert.Empty(DataFolderIF.WorkingUserForDigitalScoring.CheckExistsOnlineScoringMerging_PP(cs, DBType.SQLite, unregistered, 8));

			// Setting exit ends the merge, so the same check comes back empty.
			DataFolderIF.WorkingUserForDigitalScoring.UpdateOnlineSetUserIDWorkingState(cs, DBType.SQLite, id, WorkingStateOnline.exit, 7);
			Assert.Empty(DataFolderIF.WorkingUserForDigitalScoring.CheckExistsOnlineScoringMerging_PP(cs, DBType.SQLite, unregistered, 7));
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

		// A code whose check digits pass is matched to the application of the display name: one
		// made up for no edition is refused.
		[Fact]
		public void MadeUpLicenceCodeWithPassingCheckDigitsIsRefusedForTheApplication()
		{
			Assert.False(LicenseCodeErrorChecker.CheckRegistable("6666666666666"));
		}

		[Fact]
		public void LicenceFileMissingGarbledOrWithAWrongSumIsRefused()
		{
			// ThrowsAny accepts any IOException subtype, such as the exception for a file that
			// doesn't exist.
			Assert.ThrowsAny<IOException>(() => LicenseFileChecker.GetLicenseFileContents(Path.Combine(dir, "none.lic")));

			var garbled = Path.Combine(dir, "garbled.lic");
			File.WriteAllText(garbled, "a,b\r\nc,d\r\n");
			// Two lines of two fields each give null rather than an exception.
			Assert.Null(LicenseFileChecker.GetLicenseFileContents(garbled));

			var wrongSum = Path.Combine(dir, "wrongsum.lic");
			File.WriteAllText(wrongSum, " CODE ,会社,0123456789abcdef0123456789abcdef", Encoding.GetEncoding("Shift_JIS"));
			string[] fields = LicenseFileChecker.GetLicenseFileContents(wrongSum);
			// The spaces around the code are trimmed, and the three fields are padded to five with
			// empty strings.
			Assert.Equal(new[] { "CODE", "会社", "0123456789abcdef0123456789abcdef", "", "" }, fields);
			// The made-up sum doesn't match the other fields, so CheckSum refuses it.
			Assert.False(LicenseFileChecker.CheckSum(fields[0], fields[1], fields[2], fields[3], fields[4]));
		}
	}
}
