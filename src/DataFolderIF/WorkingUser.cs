/*
 * Wraps the DataFolderBL.WorkingUser business calls for the working-state tables, so that callers
 * pass only a connection string and a database type. Each method opens its own ScannedDataDAO (or
 * ScorerDAO) in a using block, makes one or a few business-layer calls, and disposes the DAO
 * before returning. Most removal methods first ask whether a matching row exists and only then
 * remove it. The Check methods ask whether another user is working on a test or data unit; if one
 * is, they show a blocking message box and return false, otherwise true. Several of them skip the
 * query and return true when the license is not registered, and no state is kept between calls.
 */
using Core;
using CommonXDAO;
using DataFolderBL;
using DigiRakuCore;
using Definition;
using static Definition.Enums;
using Definition.License;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DBType = Core.BaseDAO.DBType;


#region ユーザー情報テーブル管理機能（クラス：DataFolderIF.WorkingUser）


namespace DataFolderIF
{
	/// <summary>
	/// ユーザー情報テーブル管理機能
	/// </summary>
	public class WorkingUser
	{
		/// <summary>
		/// 作業状態テーブルのデータテーブルを取得する。（表示用に加工）
		/// </summary>
		/// <param name="connectionString">データベースへの接続文字列</param>
		/// <param name="dbType">データベースタイプ</param>
		/// <param name="userLicense">ユーザーライセンス</param>
		/// <returns>作業状態テーブルのデータテーブル</returns>
		public static DataTable GetWorkingUserDtForDisplay(string connectionString, DBType dbType, License userLicense)
		{
			// Stays null only if the business call throws; it is assigned inside the using block
			// so the DAO is disposed before the table is returned.
			DataTable resultDt = null;

			using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
			{
				// The display shaping and de-duplication are done by the _Distinct business-layer
				// method; this wrapper only supplies the DAO and the license.
				resultDt = DataFolderBL.WorkingUser.GetWorkingUserDtForDisplay_Distinct(scannedDao, userLicense);
			}

			return resultDt;
		}

		/// <summary>
		/// 作業状態をクリアする
		/// </summary>
		/// <param name="connectionString">データベースへの接続文字列</param>
		/// <param name="dbType">データベースタイプ</param>
		/// <param name="licenseCode">ライセンスコード</param>
		public static void RemoveWorkingState(string connectionString, DBType dbType, string licenseCode)
		{
			// Builds a License from the code and delegates, so the registered-license check below
			// applies to both overloads in the same way.
			License license = new License(licenseCode);
			RemoveWorkingState(connectionString, dbType, license);
		}

		/// <summary>
		/// 作業状態をクリアする
		/// </summary>
		/// <param name="connectionString">データベースへの接続文字列</param>
		/// <param name="dbType">データベースタイプ</param>
		/// <param name="userLicense">ユーザーライセンス</param>
		public static void RemoveWorkingState(string connectionString, DBType dbType, License userLicense)
		{
			// userLicense must be non-null here; an unregistered license returns at once without
			// opening a DAO.
			if (userLicense.IsRegistedLicense)
			{
				using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
				{
					// Removal runs only when the existence check finds a row for this license.
					if (DataFolderBL.WorkingUser.ExistsWorkingUser(scannedDao, userLicense))
					{
						DataFolderBL.WorkingUser.RemoveWorkingUser(scannedDao, userLicense);
					}
				}
			}
		}

		// 20200727 add PP対応
		/// <summary>
		/// 作業状態をクリアする
		/// </summary>
		/// <param name="connectionString">データベースへの接続文字列</param>
		/// <param name="dbType">データベースタイプ</param>
		/// <param name="dataFolderUserId">ユーザID</param>
		public static void RemoveWorkingState_PP(string connectionString, DBType dbType, long dataFolderUserId)
		{
			// Keyed by user ID alone, with no license registration check, unlike the License
			// overloads.
			using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
			{

				// The existence check is the ID-based _PP variant, and the removal is the long
				// overload of RemoveWorkingUser.
				if (DataFolderBL.WorkingUser.ExistsWorkingUser_PP(scannedDao, dataFolderUserId))
				{
					DataFolderBL.WorkingUser.RemoveWorkingUser(scannedDao, dataFolderUserId);
				}
			}
		}
		// 20200504 add オンライン状態もクリア
		/// <summary>
		/// オンラインの作業状態をクリアする
		/// </summary>
		/// <param name="connectionString">データベースへの接続文字列</param>
		/// <param name="dbType">データベースタイプ</param>
		/// <param name="licenseCode">ライセンスコード</param>
		public static void RemoveOnlineWorkingState(string connectionString, DBType dbType, string licenseCode)
		{
			// Builds a License from the code and delegates to the License overload, so the null
			// and registration checks apply.
			License license = new License(licenseCode);
			RemoveOnlineWorkingState(connectionString, dbType, license);
		}

        /// <summary>
        /// オンラインの作業状態をクリアする
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        /// <param name="userLicense">ユーザーライセンス</param>
        public static void RemoveOnlineWorkingState(string connectionString, DBType dbType, License userLicense)
		{
			// A null license and an unregistered license both lead to no action.
			if (userLicense != null && userLicense.IsRegistedLicense)
			{
				// A LicenseForPP is identified by its Authority.UserID, so that branch uses the
				// ID-based business calls; any other license uses the license-based calls.
				if (userLicense is LicenseForPP)
				{
					// The is test above guarantees the as cast yields a LicenseForPP, so Authority
					// is read from a non-null object.
					long userID = (userLicense as LicenseForPP).Authority.UserID;
					using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
					{
						if (DataFolderBL.WorkingUser.ExistsWorkingUser_PP(scannedDao, userID))
						{
							DataFolderBL.WorkingUser.RemoveOnlineWorkingUser(scannedDao, userID);
						}
					}
				}
				else
				{
					// Non-LicenseForPP branch: both the existence check and the removal take the
					// license object itself.
					using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
					{
						if (DataFolderBL.WorkingUser.ExistsWorkingUser(scannedDao, userLicense))
						{
							DataFolderBL.WorkingUser.RemoveOnlineWorkingUser(scannedDao, userLicense);
						}
					}
				}
			}
		}

		// 20200617 optアップ対応
		/// <summary>
		/// オンラインの作業状態をクリアする
		/// </summary>
		/// <param name="connectionString">データベースへの接続文字列</param>
		/// <param name="dbType">データベースタイプ</param>
		/// <param name="userID">ユーザーID</param>
		public static void RemoveOnlineWorkingState(string connectionString, DBType dbType, long userID)
		{
			// Overload for callers that hold only a user ID; there is no license check, and the
			// existence check is not scoped to a data unit.
			using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
			{
				if (DataFolderBL.WorkingUser.ExistsWorkingUser_PP(scannedDao, userID))
				{
					DataFolderBL.WorkingUser.RemoveOnlineWorkingUser(scannedDao, userID);
				}
			}
		}

		// 20200617 optアップ対応
		/// <summary>
		/// オンラインの作業状態をクリアする（画面起動時の[採点対象選択]から［採点者別採点結果確認］で作成されるテーブルの対応）
		/// </summary>
		/// <param name="connectionString">データベースへの接続文字列</param>
		/// <param name="dbType">データベースタイプ</param>
		/// <param name="userID">ユーザーID</param>
		public static void RemoveOnlineWorkingStateSeleteScorer(string connectionString, DBType dbType, long userID, long dataUnitId)
		{
			// The existence check is scoped to both the user and the data unit, but the removal is
			// passed only userID, so dataUnitId decides only whether the removal runs.
			using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
			{
				if (DataFolderBL.WorkingUser.ExistsWorkingUserOnline_PP(scannedDao, userID, dataUnitId))
				{
					DataFolderBL.WorkingUser.RemoveOnlineWorkingUser2(scannedDao, userID);
				}
			}
		}

		// 20200914 BugNo.356 対応 添付画像参照
		/// <summary>
		/// オンラインの作業状態をクリアする（［採点者別採点結果確認］で対象選択画面にて「対象」が選択された時にユーザー単独のテスト作業状態を解除する処理の対応）
		/// </summary>
		/// <param name="connectionString">データベースへの接続文字列</param>
		/// <param name="dbType">データベースタイプ</param>
		/// <param name="userID">ユーザーID</param>
		/// <param name="dataUnitId">テストID</param>
		public static void RemoveOnlineWorkingStateUserOneTest(string connectionString, DBType dbType, long userID, long dataUnitId)
		{
			// Same gate as the previous method, but here the removal also receives dataUnitId, so
			// it is scoped to that single data unit.
			using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
			{
				if (DataFolderBL.WorkingUser.ExistsWorkingUserOnline_PP(scannedDao, userID, dataUnitId))
				{
					DataFolderBL.WorkingUser.RemoveOnlineWorkingUserForUserIDAndDataunitID(scannedDao, userID, dataUnitId);
				}
			}
		}

        /// <summary>
        /// オンラインの作業状態をユーザIDとデータユニットIDから解除する（[採点処理で画像のみ」からの採点者別画面起動でDataunitを全部削除する作業）
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="rootSaveFolderPath">画像一時保存ルートフォルダパス</param>
        /// <param name="dbType">データベースタイプ</param>
		/// <param name="testId">テストID</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        public static void RemoveOnlineWorkingUserForUserIDAndDataunitID(string connectionString, string rootSaveFolderPath, DBType dbType, long testId, Definition.DataunitEntity dataunitEntity)
        {
            // Collects the IDs of the child data units under testId; every ID in the list is
            // processed below.
            List<long> allDataunitIdList = dataunitEntity.GetAllChildDataunitIdList(testId);
            // With no children the list holds just testId, e.g. testId 42 without child units
            // gives [42], so the test itself is still cleared.
            if (allDataunitIdList.Count == 0)
            {
                allDataunitIdList.Add(testId);
            }

			// One DAO is shared by every row removal in the loops below and is disposed once they
			// finish.
			using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
            {
				// For each data unit, the rows of users in an online grading state are fetched
				// through a separate call that takes the connection string and the global license
				// from License.GetLicense(), not the userLicense-style parameters used elsewhere.
				foreach (long item in allDataunitIdList)
				{
					// 20201001 BugNo.333 対応 「[採点者IDの下４桁(0000000あり)]_」で辿れるように対応
					// 20200102 BugNo.500 対応 不正終了で残ってしまたDBのレコードを、次のテスト採点者別採点、画像のみで画像一時保存フォルダを完全に削除する時に画像を削除する作業が残っとったので、対応。
					foreach (DataRow row in WorkingUserForDigitalScoring.CheckExistsOnlineScoringGradedWorkingUserForDataUnitID_PP(connectionString, dbType, Definition.License.License.GetLicense(), item))
					{
						// Each row is handled in its own try, so an error for one user (a bad ID
						// value, a missing folder, a locked file) is swallowed and the loop moves
						// on to the next user.
						try
						{
							// DATAFOLDERUSERID is converted to long; a DBNull or non-numeric value
							// throws and is swallowed by the catch below.
							long userID = Convert.ToInt64(row["DATAFOLDERUSERID"]);

							// The image name prefix is the data unit ID, an underscore and the
							// user ID padded to at least seven digits; e.g. data unit 15 and user
							// 123 give "15_0000123".
							string imgOnlineGradetFileNamePrefix = item.ToString() + "_" + userID.ToString("0000000");
                            // Searches only the top level of rootSaveFolderPath for names starting
                            // with the prefix; FirstOrDefault takes one match, or null when there
                            // is none, so any further matches are left in place.
                            string imgOnlineGradetFileName = Directory.GetFiles(rootSaveFolderPath, imgOnlineGradetFileNamePrefix + "*").FirstOrDefault();

							// 作業状態テーブルから採点者の レコードを一旦削除
							DataFolderBL.WorkingUser.RemoveOnlineWorkingUserForUserIDAndDataunitID(scannedDao, userID, item);

							// 画像ファイルを削除
							if (File.Exists(imgOnlineGradetFileName))
							{
								// Reached only after the row removal above has succeeded;
								// File.Exists returns false for a null path, so when no file
								// matched, nothing is deleted.
								File.Delete(imgOnlineGradetFileName);
							}
						}
						catch (Exception)
						{
						}
					}
				}
            }
        }

        /// <summary>
        /// データユニット削除をできるかどうかを返す
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        /// <param name="userLicense">ユーザーライセンス</param>
        /// <param name="dataUnitId">作業状態テーブルを見るときに利用。入れない場合は、-1が入り、プロジェクト内にwhereで条件は入らない(DataUnitIDが全て）</param>
        /// <returns>[false(表示しない)][true(表示)]</returns>
        public static bool CheckDeletableDataunit(string connectionString, DBType dbType, License userLicense, long dataUnitId = -1)
        {
            // Unregistered licenses skip the query and fall through to true.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
                {
                    // A positive dataUnitId scopes the check to that data unit; the default -1, or
                    // 0, checks across all data units.
                    if (dataUnitId > 0)
                    {
                        // 他の採点者作業中は削除不可
                        if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense, dataUnitId))
                        {
                            // The message is shown here before returning false, so callers only
                            // need to act on the result; the title comes from the
                            // ApplicationDisplayName config key.
                            MessageBox.Show("他の採点者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                    }
                    else
                    {
                        // 他の採点者作業中は削除不可
                        if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense))
                        {
                            // Unscoped branch: any other user working on any data unit blocks the
                            // deletion.
                            MessageBox.Show("他の採点者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                    }
                }
            }

            // Reached when the license is unregistered or when no other user was found working.
            return true;
        }

        /// <summary>
        /// マークシート画像のデータユニット削除ができるかどうかを返す。
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        /// <param name="userLicense">ユーザーライセンス</param>
        /// <param name="dataUnitId">作業状態テーブルを見るIDを入れる</param>
        /// <returns>[false(表示しない)][true(表示)]</returns>
        public static bool CheckDeletableMarkSheet(string connectionString, DBType dbType, License userLicense, long dataUnitId)
        {
            // Unlike CheckDeletableDataunit, dataUnitId is always passed to the check, with no
            // test for a positive value.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
                {
                    // 他の採点者作業中は削除不可
                    if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense, dataUnitId))
                    {
                        MessageBox.Show("他の採点者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 採点者を削除できるかどうかを返す
        /// </summary>
        /// <param name="connectionString">データベース</param>
        /// <param name="dbType">データベース種別</param>
        /// <param name="licenseCode">採点者のライセンスコード</param>
        /// <returns></returns>
        public static bool CheckDeletableSubuser(string connectionString, DBType dbType, string licenseCode)
        {
            // No license registration check; this looks only at whether the target scorer's
            // license code has a working row.
            using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
            {
                // 作業中は削除不可
                if (DataFolderBL.WorkingUser.CheckExistsWorkingUser(scannedDao, licenseCode))
                {
                    MessageBox.Show("削除対象の採点者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
            }
            return true;
        }

		// 20200622 Angular対応 
        public static bool CheckDeletableSubuser_PP(string connectionString, DBType dbType, long userID)
        {
            // ID-based variant of CheckDeletableSubuser; it blocks when the target user ID has a
            // working row.
            using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
            {
				// 20200622 Angular対応  [採点者一覧]で作業中は削除不可チェック通す
                if (DataFolderBL.WorkingUser.CheckExistsWorkingUser_PP(scannedDao, userID))
                {
                    MessageBox.Show("削除対象の採点者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 問題番号指定画面を開くことが出来るかどうかを返す
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        /// <param name="userLicense">ユーザーライセンス</param>
        /// <param name="testID">作業状態テーブルを見るIDを入れる</param>
        /// <returns>[false(表示しない)][true(表示)]</returns>
        public static bool CheckCallableQuestionSettingWindow(string connectionString, DBType dbType, License userLicense, long testID)
        {
            // Unregistered licenses return true; otherwise any other user working on testID blocks
            // opening the window.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
                {
                    if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense, testID))
                    {
                        MessageBox.Show("他の採点者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 欠席者復活抽出が出来るかどうかを返す
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        /// <param name="userLicense">ユーザーライセンス</param>
		/// <param name="testID">作業状態テーブルを見るIDを入れる</param>
        /// <returns></returns>
        public static bool CheckStartableReadSheet(string connectionString, DBType dbType, License userLicense, long testID)
        {
            // Same gate as the other test-scoped checks: another user working on testID blocks the
            // extraction.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
                {
                    // 他の採点者作業中抽出は不可
                    if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense, testID))
                    {
                        MessageBox.Show("他の採点者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 読み取り項目の閾値変更機能ができるかどうかを返す
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        /// <param name="userLicense">ユーザーライセンス</param>
		/// <param name="testID">作業状態テーブルを見るIDを入れる</param>
        /// <returns></returns>
        public static bool CheckChangeableReadMarkThreshold(string connectionString, DBType dbType, License userLicense, long testID)
        {
            // Another user working on testID blocks the threshold change; unregistered licenses
            // return true.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
                {
                    // 他の採点者作業中抽出は不可
                    if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense, testID))
                    {
                        MessageBox.Show("他の採点者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// 採点開始できるかどうかを返す
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        /// <param name="userLicense">ユーザーライセンス</param>
        /// <param name="testID">作業状態テーブルを見るIDを入れる</param>
        /// <returns></returns>
        public static bool CheckSubuserStartableScoring(string connectionString, DBType dbType, License userLicense, long testID)
        {
            // The checks below run in a fixed order and the first hit decides both the message and
            // the false result; e.g. when another user is both reading sheets and scoring, the
            // sheet-reading message is the one shown.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
                {
                    // 20200727 update ユーザーで問題を抜いて添付資料の具合にする
                    // 読み取り機能等作業中は作業不可（つまり、他のユーザーが見ている場合と。）
                    if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense, testID, WorkingState.sheetReading))
                    {
                        // First gate: another user in the sheetReading state on this test.
                        MessageBox.Show("管理者がシート読み取り中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return false;
                    }
                    // Second gate: another user in the scoring state on this test.
                    if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense, testID, WorkingState.scoring))
                    {
                        MessageBox.Show("管理者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return false;
                    }
                    // 20200603 add オンラインスコアリング対応
                    if (LicenseForPP.IsLicenseForPP())
                    {
                        // The branch is chosen by the static LicenseForPP.IsLicenseForPP(), not by
                        // testing userLicense itself, and userLicense is then read through an as
                        // cast.
                        long userID = (userLicense as LicenseForPP).Authority.UserID;
                        // This checks the current user's own ID for a sheetReading row on the
                        // test; the two checks above covered only other users.
                        if (DataFolderBL.WorkingUser.CheckExistsWorkingUser_PP(scannedDao, userID, testID, WorkingState.sheetReading))
                        {
                            MessageBox.Show("管理者がシート読み取り中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                        // An offline scoring row for this user on the test blocks online scoring.
                        if (DataFolderBL.WorkingUserForDigitalScoring.CheckExistsOfflineScoringWorkingUser_PP(scannedDao, userID, testID))
                        {
                            MessageBox.Show("オフライン採点中はオンラインでの採点はできません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                    }
                    else
                    {
                        // Non-PP equivalent of the own-user sheetReading check, keyed by the
                        // license code.
                        if (DataFolderBL.WorkingUser.CheckExistsWorkingUser(scannedDao, userLicense.LicenseCode, testID, WorkingState.sheetReading))
                        {
                            MessageBox.Show("管理者がシート読み取り中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                        // Non-PP equivalent of the offline scoring check, keyed by the license
                        // object.
                        if (DataFolderBL.WorkingUserForDigitalScoring.CheckExistsOfflineScoringWorkingUser(scannedDao, userLicense, testID))
                        {
                            MessageBox.Show("オフライン採点中はオンラインでの採点はできません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                    }
                }
            }
            // Reached when the license is unregistered or when every gate above passed.
            return true;
        }

        /// <summary>
        /// 採点開始（採点者選択設定）できるかどうかを返す
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        /// <param name="userLicense">ユーザーライセンス</param>
        /// <param name="testID">作業状態テーブルを見るIDを入れる</param>
        /// <returns></returns>
        public static bool CheckSubuserStartableScoring_PreScorerSetting(string connectionString, DBType dbType, License userLicense, long testID)
        {
            // Only the preScorerSetting state of other users on this test is checked here; sheet
            // reading and scoring states are not checked.
            if (userLicense.IsRegistedLicense)
            {
                using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
                {
                    // 採点処理は管理者の利用状態を見る
                    if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense, testID, WorkingState.preScorerSetting))
                    {
                        // The message names the administrator, although the check covers any other
                        // user in the preScorerSetting state.
                        MessageBox.Show("管理者が操作中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// 作業状態テーブルがなければ作成する
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        public static void CreateDbTable(string connectionString, DBType dbType)
        {
            // Both working-state tables are handled with one DAO: WORKINGUSER first, then
            // WORKINGUSERONLINE.
            using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
            {
                scannedDao.CreateTableWORKINGUSER();
                scannedDao.CreateTableWORKINGUSERONLINE();
            }
        }

        /// <summary>
        /// データユニットの見え方の設定をできるかどうかを返す
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        /// <param name="userLicense">ユーザーライセンス</param>
        /// <returns>[false(表示しない)][true(表示)]</returns>
        public static bool CheckChangeableDataunitVisiblity(string connectionString, DBType dbType, License userLicense)
        {
            // There is no license registration check and no data unit scope, so any other user
            // working anywhere blocks the setting.
            using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
            {
                // 他の採点者作業中は不可
                if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense))
                {
                    MessageBox.Show("他の採点者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                return true;
            }
        }

        // 20220218 add 帳票種別なしの帳票対応
        /// <summary>
        /// シートの並び順を作成できるかどうかを返す
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="dbType">データベースタイプ</param>
        /// <param name="userLicense">ユーザーライセンス</param>
        /// <param name="testID">作業状態テーブルを見るテストIDを入れる</param>
        /// <returns>[false(できない)][true(できる)]</returns>
        public static bool CheckFrameLessSheetSort(string connectionString, DBType dbType, License userLicense, long testID)
        {
            // Scoped to testID, and there is no license registration check, unlike the older
            // test-scoped checks.
            using (ScannedDataDAO scannedDao = new ScannedDataDAO(connectionString, dbType))
            {
                // 他の採点者作業中は不可
                if (DataFolderBL.WorkingUser.CheckExistsWorkingOtherUser(scannedDao, userLicense, testID))
                {
                    MessageBox.Show("他の採点者が作業中です。作業終了までお待ち下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 採点者が追加されていればダイアログを表示し、採点対象IDを含むDataTableを返す
        /// </summary>
        /// <param name="connectionString">データベースへの接続文字列</param>
        /// <param name="userLicenseCode">ユーザーライセンス</param>
        /// <param name="testTable">出力用（採点者件数＞＝１）の採点対象（ユーザー毎にマージしたもの）</param>
        /// <param name="testTable_NotMerge">出力用（採点者件数＝０）の採点対象（ユーザー毎にマージしていないテスト）</param>
        /// <returns>採点者の件数が０件以下だった場合はfalse</returns>
        public static bool CheckScorerAdded(string connectionString, string userLicenseCode, out DataTable testTable, out DataTable testTable_NotMerge)
        {
            // The return value and both out tables come from the business-layer call; the out
            // parameters are assigned through that call's own out arguments.
            bool result = false;

            using (ScorerDAO scoDao = new ScorerDAO(connectionString))
            {
                // The business-layer call decides whether any scorer has been added and fills the
                // merged and non-merged test tables.
                result = DataFolderBL.WorkingUser.CheckScorerAdded(scoDao, userLicenseCode, out testTable, out testTable_NotMerge);
                scoDao.Dispose();
            }

            return result;
        }

		// 20200611 optアップ対応
        public static bool CheckScorerAdded_PP(string connectionString, long userID, out DataTable testTable, out DataTable testTable_NotMerge)
        {
            // ID-based variant of CheckScorerAdded; it passes the user ID instead of the license
            // code.
            bool result = false;

            using (ScorerDAO scoDao = new ScorerDAO(connectionString))
            {
                // The result and both out tables come from the _PP business-layer call, keyed by
                // userID.
                result = DataFolderBL.WorkingUser.CheckScorerAdded_PP(scoDao, userID, out testTable, out testTable_NotMerge);
                scoDao.Dispose();
            }

            return result;
        }
    }
}
#endregion
