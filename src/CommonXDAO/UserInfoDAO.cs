/*
 * Creates and reads user, scorer and password records in an SQLite database through BaseDAO. Each
 * SQL text is looked up in UserInfoQuery.sssetting, beside the assembly, by the calling method's
 * name. The two table-existence checks instead share the key "ExisitTable" and fill in a table
 * name. String arguments are quote-doubled before string.Format, while numeric IDs are formatted
 * directly. Scalars are converted to Boolean, Int64 or String.
 */
using System;
using System.Data.Common;

using System.Reflection;
using System.IO;
using System.Data;

using Core;

namespace CommonXDAO {
	public class UserInfoDAO : BaseDAO {
		private XControler xc;

		/// <summary>
		/// The database type is fixed to SQLite here, unlike SheetInfoDAO, which receives the type
		/// from its caller.
		/// </summary>
		public UserInfoDAO(String connectionString)
			: base(connectionString, BaseDAO.DBType.SQLite) {
			// コントロールファイルを開く
			string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			xc = new XControler(Path.Combine(dir, @"UserInfoQuery.sssetting"));
		}

		/// <summary>
		/// Same guard as SheetInfoDAO: the XControler is released only on an explicit Dispose and
		/// only once, before the base Dispose runs.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (!this.disposed) {
				if (disposing) {
					// ★マネージドリソースの解放処理

					xc.Dispose();
				}

				// ★アンマネージドリソースの解放

				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// SQL文字列リテラル用にシングルクォートをエスケープする
		/// </summary>
		/// <param name="value">値</param>
		/// <returns>エスケープ後の値</returns>
		private static String EscapeQuote(String value) {
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// UserInfoTable新規作成
		/// </summary>
		public void CreateUserInfoTable() {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			base.ExecuteNonQuery(query);
		}

		/// <summary>
		/// UserInfoテーブル存在チェック
		/// </summary>
		/// <returns></returns>
		public Boolean ExistUserInfoTable() {
			// Both existence checks use the shared key "ExisitTable" rather than the method name,
			// and substitute the table name into {0}; that key must exist in the control file
			// exactly as spelled.
			String query = xc.GetStringBy("ExisitTable");
			query = string.Format(query, "USERINFO");
			// A count of 1 or more means the table exists. A null scalar converts to 0 (false),
			// while DBNull throws InvalidCastException.
			return Convert.ToInt32(base.ExecuteScalar(query)) > 0;
		}

		/// <summary>
		/// ScorerInfoTable新規作成
		/// </summary>
		public void CreateScorerInfoTable() {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			base.ExecuteNonQuery(query);
		}

		/// <summary>
		/// ユーザ情報取得
		/// </summary>
		/// <returns></returns>
		public DbDataReader GetUserInfo() {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// The open DbDataReader is handed back to the caller, who owns it and must close it
			// after reading.
			return base.ExecuteReader(query);
		}

		/// <summary>
		/// 登録ユーザ情報取得
		/// </summary>
		/// <returns></returns>
		public DataTable GetScorerInfo() {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			return base.Execute(query);
		}

		/// <summary>
		/// ユーザ情報新規登録
		/// </summary>
		/// <returns></returns>
		public void SetUserInfo(String machineName, String accountName, String firstLaunchTime, String randomNumber) {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// The four values fill {0} to {3} in this order: machineName, accountName,
			// firstLaunchTime, randomNumber. Each is quote-doubled first; firstLaunchTime is taken
			// as already formatted text.
			query = string.Format(query, new Object[] {EscapeQuote(machineName), EscapeQuote(accountName), EscapeQuote(firstLaunchTime), EscapeQuote(randomNumber)});
			base.ExecuteNonQuery(query);
		}

		/// <summary>
		/// ユーザ情報更新登録
		/// </summary>
		/// <returns></returns>
		public void UpdateUserInfo(String machineName, String accountName, String firstLaunchTime, String randomNumber) {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, new Object[] { EscapeQuote(machineName), EscapeQuote(accountName), EscapeQuote(firstLaunchTime), EscapeQuote(randomNumber) });
			base.ExecuteNonQuery(query);
		}

		/// <summary>
		/// 管理者PW設定
		/// </summary>
		/// <returns></returns>
		public void SetPassword_Admin(String password) {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, EscapeQuote(password));
			base.ExecuteNonQuery(query);
		}

		/// <summary>
		/// 採点者PW設定
		/// </summary>
		/// <returns></returns>
		public void SetPassword_Scorer(String password, Int64 userID) {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// The password is escaped and fills {0}; userID is an Int64 and fills {1} as plain
			// digits.
			query = string.Format(query, EscapeQuote(password), userID);
			base.ExecuteNonQuery(query);
		}

		/// <summary>
		/// 管理者PW取得
		/// </summary>
		/// <returns></returns>
		public String GetPassword_Admin() {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// ToString on the scalar throws NullReferenceException when the query returns no row,
			// and yields an empty string when the stored value is DBNull.
			return base.ExecuteScalar(query).ToString();
		}

		/// <summary>
		/// 採点者PW取得
		/// </summary>
		/// <returns></returns>
		public String GetPassword_Scorer(Int64 userID) {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, userID);
			return base.ExecuteScalar(query).ToString();
		}

		/// <summary>
		/// OCRwin4.2Sheetデータチェック
		/// </summary>
		/// <returns></returns>
		public Boolean CanConvertToPP() {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			int count = Convert.ToInt32(base.ExecuteScalar(query));
			// Conversion is allowed only when the count is exactly 0; any matching row blocks it.
			return count == 0;
		}

		/// <summary>
		/// OfflineDistributedScoringDataInfoテーブルの存在チェック
		/// </summary>
		/// <returns></returns>
		public Boolean ExistOfflineDistributedScoringDataInfo() {
			String query = xc.GetStringBy("ExisitTable");
			query = string.Format(query, "OfflineDistributedScoringDataInfo");
			return Convert.ToInt32(base.ExecuteScalar(query)) > 0;
		}

		/// <summary>
		/// 分散採点者IDを取得する
		/// </summary>
		/// <returns></returns>
		public Int64 GetOfflineDistributedScoringUserID() {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// A null scalar converts to 0, so a missing row is indistinguishable from user ID 0.
			return Convert.ToInt64(base.ExecuteScalar(query));
		}

		/// <summary>
		/// 分散採点者名を取得する
		/// </summary>
		/// <returns></returns>
		public String GetOfflineDistributedScoringUserName() {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			return base.ExecuteScalar(query).ToString();
		}

		/// <summary>
		/// 現在のデータユニットが複数あるかどうか
		/// </summary>
		/// <returns></returns>
		public Boolean ExistDataUnit() {
			String query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// True only for two or more data units; for example, a count of 1 gives false.
			return Convert.ToInt32(base.ExecuteScalar(query)) >= 2;
		}
	}
}
