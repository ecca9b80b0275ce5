using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using static Core.BaseDAO;
using Definition;
using NamelistEntity = Definition.NamelistEntity;

namespace NamelistIF
{
	/// <summary>
	/// Static pass-through facade: each member forwards unchanged to the method of the same name in
	/// NamelistBL.NamelistManager, adding no validation, defaults or exception handling, so null
	/// and empty inputs reach the business layer as given.
	/// </summary>
	public class NamelistManager
    {
		#region アラート文言取得

		/// <summary>
		/// データ登録期間の登録でエラーが発生しないかの確認アラートを取得する
		/// </summary>
		/// <param name="examineeID"></param>
		/// <param name="examineeDictionary"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		/// <returns></returns>
		public static string GetAlert_RegistExaminee(long examineeID, Dictionary<string, string> examineeDictionary, NamelistEntity namelistEntity)
        {
            return NamelistBL.NamelistManager.GetAlert_RegistExaminee(examineeID, examineeDictionary, namelistEntity);
        }

		/// <summary>
		/// データ登録期間の登録でエラーが発生しないかの確認アラートを取得する
		/// </summary>
		/// <param name="examineeDictionary"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		/// <returns></returns>
		public static string GetAlert_RegistExaminee(Dictionary<string, string> examineeDictionary, NamelistEntity namelistEntity)
		{
			// Passes 0 as the examinee ID, so this overload is the add-case variant of the
			// three-argument one; callers editing an existing examinee must use that overload with
			// the real ID instead.
			return NamelistBL.NamelistManager.GetAlert_RegistExaminee(0, examineeDictionary, namelistEntity);
		}

		/// <summary>
		/// データ登録期間の書式整形でエラーが発生しないかの確認アラートを取得する
		/// </summary>
		/// <param name="examineeDictionary"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		/// <returns></returns>
		public static string GetAlert_RegistExamineeToFormat(Dictionary<string, string> examineeDictionary, NamelistEntity namelistEntity)
		{
			return NamelistBL.NamelistManager.GetAlert_RegistExamineeToFormat(examineeDictionary, namelistEntity);
		}

		/// <summary>
		/// ファイルインポート時の上書き確認アラートを取得する
		/// </summary>
		/// <param name="importNamelistDt"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		/// <returns></returns>
		public static string GetOverwriteAlert_ImportFile(DataTable importNamelistDt, NamelistEntity namelistEntity)
        {
            // Only produces the overwrite message; the import itself happens in
            // ImportNamelistFromFile, where the overwrites flag carries the user's answer.
            return NamelistBL.NamelistManager.GetOverwriteAlert_ImportFile(importNamelistDt, namelistEntity);
        }

        #endregion

        #region アウトプットファイル出力
		/// <summary>
		/// アウトプットファイルを出力する
		/// </summary>
		/// <param name="namelistEntity">名簿エンティティ</param>
		/// <param name="filePath">ファイルパス</param>
        public static void OutputFile(NamelistEntity namelistEntity, string filePath)
        {
            NamelistBL.NamelistManager.OutputFile(namelistEntity, filePath);
        }
        #endregion

        #region 空のプロパティTable
		/// <summary>
		/// 空のプロパティTableを取得する
		/// </summary>
		/// <param name="connectionString">DB接続文字列</param>
		/// <param name="dbType">DBタイプ</param>
		/// <returns></returns>
		public static DataTable GetEmptyPropertyDt(string connectionString, DBType dbType)
        {
            return NamelistBL.NamelistManager.GetEmptyPropertyDt(connectionString, dbType);
        }
		#endregion

		#region 受験者の登録、修正、削除
		/// <summary>
		/// 受験者を追加する
		/// </summary>
		/// <param name="examineeDictionary"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		public static void AddExaminee(Dictionary<string, string> examineeDictionary, ref NamelistEntity namelistEntity)
        {
            // namelistEntity is passed by ref, so the business layer may replace the caller's
            // entity reference, not only change its contents; callers should reread their variable
            // after the call.
            NamelistBL.NamelistManager.AddExaminee(examineeDictionary, ref namelistEntity);
        }
        /// <summary>
        /// 受験者を編集する
        /// </summary>
        /// <param name="examineeID">受験者ID</param>
        /// <param name="examineeDictionary"></param>
        /// <param name="namelistEntity">名簿エンティティ</param>
        public static void EditExaminee(long examineeID, Dictionary<string, string> examineeDictionary, ref NamelistEntity namelistEntity)
        {
            NamelistBL.NamelistManager.EditExaminee(examineeID, examineeDictionary, ref namelistEntity);
        }
		/// <summary>
		/// 受験者を削除する
		/// </summary>
		/// <param name="examineeID"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		public static void RemoveExaminee(long examineeID, ref NamelistEntity namelistEntity)
		{
			// Single-ID and list overloads are separate business-layer calls; the facade does not
			// loop the single form over a list, so their behaviour on duplicate or missing IDs is
			// whatever each business method does.
			NamelistBL.NamelistManager.RemoveExaminee(examineeID, ref namelistEntity);
		}
		/// <summary>
		/// 受験者を削除する
		/// </summary>
		/// <param name="examineeIdList"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		public static void RemoveExaminee(List<long> examineeIdList, ref NamelistEntity namelistEntity)
		{
			NamelistBL.NamelistManager.RemoveExaminee(examineeIdList, ref namelistEntity);
		}
		#endregion

		#region プロパティの追加、修正、削除
		/// <summary>
		/// プロパティを追加する
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		public static void AddNamelistProperty(string propertyName, ref NamelistEntity namelistEntity)
		{
			NamelistBL.NamelistManager.AddNamelistProperty(propertyName, ref namelistEntity);
		}
		/// <summary>
		/// プロパティを追加する
		/// </summary>
		/// <param name="propertyNameList"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		public static void AddNamelistProperty(List<string> propertyNameList, ref NamelistEntity namelistEntity)
		{
			NamelistBL.NamelistManager.AddNamelistProperty(propertyNameList, ref namelistEntity);
		}
		/// <summary>
		/// プロパティを編集する
		/// </summary>
		/// <param name="propertyDictionary"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		public static void EditNamelistProperty(Dictionary<long, string> propertyDictionary, ref NamelistEntity namelistEntity)
		{
			NamelistBL.NamelistManager.EditNamelistProperty(propertyDictionary, ref namelistEntity);
		}
		/// <summary>
		/// プロパティを削除する
		/// </summary>
		/// <param name="namelistPropertyIDList"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		public static void RemoveNamelistProperty(List<long> namelistPropertyIDList, ref NamelistEntity namelistEntity)
		{
			NamelistBL.NamelistManager.RemoveNamelistProperty(namelistPropertyIDList, ref namelistEntity);
		}
		#endregion

		#region 名簿の削除
		/// <summary>
		/// 名簿を削除する
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="dbType"></param>
		/// <param name="parentID"></param>
		public static void RemoveName(string connectionString, DBType dbType, long parentID)
        {
            // The public name RemoveName differs from the business-layer RemoveNamelist it calls;
            // renaming either side does not update the other.
            NamelistBL.NamelistManager.RemoveNamelist(connectionString, dbType, parentID);
        }
		#endregion

		#region プロパティ名称の登録
		/// <summary>
		/// 登録されていないプロパティ名称を登録する
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		public static void RegistUnregisteredProperties(string connectionString, ref NamelistEntity namelistEntity)
		{
			// Takes a connection string and the entity by ref, so registering names can both touch
			// the database and replace the caller's entity.
			NamelistBL.NamelistManager.RegistUnregisteredProperties(connectionString, ref namelistEntity);
		}
		#endregion

		#region 対象のRowを取得する
		/// <summary>
		/// 対象のRowを取得する
		/// </summary>
		/// <param name="examineeDictionary"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		/// <returns></returns>
		public static DataRow[] GetTargetRow(Dictionary<string, string> examineeDictionary, NamelistEntity namelistEntity)
		{
			return NamelistBL.NamelistManager.GetTargetRow(examineeDictionary, namelistEntity);
		}
		#endregion

		#region ファイルからのインポート
		/// <summary>
		/// ファイルから名簿をインポートする
		/// </summary>
		/// <param name="addNamelistItemDt"></param>
		/// <param name="overwrites"></param>
		/// <param name="namelistEntity">名簿エンティティ</param>
		public static void ImportNamelistFromFile(DataTable addNamelistItemDt, bool overwrites, ref NamelistEntity namelistEntity, DataTable propertyDt=null)
        {
            // propertyDt defaults to null and is forwarded as is, so whatever the business layer
            // does without a property table applies when callers omit it.
            NamelistBL.NamelistManager.ImportNamelistFromFile(addNamelistItemDt, overwrites, ref namelistEntity,propertyDt);
        }
		#endregion

		#region CheckEmptyProperty
		/// <summary>
		///　プロパティが空のチェック
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public static bool CheckExistsEmptyProperty(DataTable table)
		{
			// Returns the business layer's result unchanged; which value means an empty name
			// exists is defined there, not here.
			return NamelistBL.NamelistManager.CheckExistsEmptyProperty(table);
		}
		#endregion
		#region CheckInvalidCharPropertyName
		/// <summary>
		/// プロパティ名に使用禁止文字が含まれているかチェック
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public static bool CheckInvalidCharPropertyName(DataTable table)
		{
			return NamelistBL.NamelistManager.CheckInvalidCharPropertyName(table);
		}
		#endregion

		#region CheckDuplicationPropertyName
		/// <summary>
		/// プロパティ名の重複チェック
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public static bool CheckDuplicationPropertyName(DataTable table)
		{
			return NamelistBL.NamelistManager.CheckDuplicationPropertyName(table);
		}
		#endregion

		#region TrimBlankFromPropertyName
		/// <summary>
		/// 空白をTrim
		/// </summary>
		/// <param name="table"></param>
		public static void TrimBlankFromPropertyName(ref DataTable table)
		{
			// table is passed by ref, so the caller's variable may end up pointing at a different
			// DataTable after the call.
			NamelistBL.NamelistManager.TrimBlankFromPropertyName(ref table);
		}
		#endregion
	}
}
