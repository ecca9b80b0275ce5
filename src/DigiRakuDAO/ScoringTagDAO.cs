/*
 * Stores scoring tags for one parent data unit as rows of an OptionValue table in SQLite. Each tag
 * is one row named ScoringTag, and its file name, column name, licence number, color and parent
 * unit ID are child rows whose targetID points at that tag row. SaveScoringTag reads the row
 * states of an edited DataTable and hands Added, Deleted and Modified rows to batch insert,
 * logical-delete and update methods. Each of those builds one multi-statement query from templates
 * read through XControler. New IDs are counted up from the table's current maximum, and the IDs of
 * newly created tags are collected in InsertScoringTagIDList.
 */
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Core;
using Attribute = Definition.Enums.Attribute;

namespace DigiRakuDAO
{
    /// <summary>
    /// 採点タグのDAOクラス
    /// </summary>
    public class ScoringTagDAO : BaseDAO
    {
        #region 定数
        /// <summary>
        /// 目印とするテーブル名(ScoringTag)
        /// </summary>
        public const string NAME_SCORINGTAG = "ScoringTag";

        /// <summary>
        /// 目印とするカラム名(ScoringTagID)
        /// </summary>
        public const string NAME_SCORINGTAG_ID = "ScoringTagID";

        /// <summary>
        /// 目印とするカラム名(FileName)
        /// </summary>
        public const string NAME_FILE_NAME = "FileName";

        /// <summary>
        /// 目印とするカラム名(ColumnName)
        /// </summary>
        public const string NAME_COLUMN_NAME = "ColumnName";

        /// <summary>
        /// 目印とするカラム名(LisenceNumber)
        /// </summary>
        public const string NAME_LISENCE_NUMBER = "LisenceNumber";

        /// <summary>
        /// 目印とするカラム名(Color)
        /// </summary>
        public const string NAME_COLOR = "Color";

        /// <summary>
        ///OptionValueテーブルのカラム名(optionValueID)
        /// </summary>
        private const string COLUMNNAMES_OPTIONVALUE_ID = "optionValueID";

        /// <summary>
        ///OptionValueテーブルのカラム名(optionName)
        /// </summary>
        private const string COLUMNNAMES_OPTIONNAME = "optionName";
        #endregion

        #region メンバ変数
        /// <summary>
        /// 親単位
        /// </summary>
        private long parentDataUnit;

        /// <summary>
        /// クエリDAO
        /// </summary>
        private XControler xc;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionString">接続文字列</param>
        /// <param name="parentDataUnit">親単位</param>
        public ScoringTagDAO(string connectionString,
                             long parentDataUnit)
                            : base(connectionString,
                                   BaseDAO.DBType.SQLite)
        {
            // Used in two places: as the filter value in GetScoringTagTable's query, and as the
            // ParentDataUnitID child value written for each tag that InsertScoringTagRows creates.
            this.parentDataUnit = parentDataUnit;
            // The query templates are loaded from a file in the executing assembly's folder, so
            // that file must ship next to the DLL.
            this.xc = new XControler(Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "ScoringTagQuery.sssetting"
            ));
        }
        #region メソッド
        #region IDisposable Support
        protected override void Dispose(bool disposing)
        {
            // The disposed flag makes a second Dispose call a no-op, so neither xc nor the base
            // resources are released twice.
            if (!disposed)
            {
                // xc is released only on the explicit Dispose path (disposing true), not from a
                // finalizer, where other managed objects may already be gone.
                if (disposing)
                {
                    xc.Dispose();
                }
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>
        /// 採点タグテーブルの取得
        /// </summary>
        /// <param name="columnName">カラム名</param>
        /// <param name="lisenceNumber">免許証番号</param>
        /// <returns>採点タグテーブル</returns>
        public DataTable GetScoringTagTable(string columnName, string lisenceNumber)
        {
            // The template is keyed by this method's name, so renaming the method changes which
            // key is requested.
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Placeholders are filled in order: {0} the column name, {1} the licence number (both
            // with quotes doubled), {2} the parent data unit.
            query = string.Format(query, EscapeQuote(columnName), EscapeQuote(lisenceNumber), this.parentDataUnit.ToString());

            DataTable dataTable = this.Execute(query);
            // The returned table is named ScoringTag so callers can tell it apart by name.
            dataTable.TableName = NAME_SCORINGTAG;
            return dataTable;
        }

        /// <summary>
        /// 登録したScoringTagIDのリスト
        /// </summary>
        public List<long> InsertScoringTagIDList
        {
            // Replaced with a new empty list at the start of each SaveScoringTag call, then filled
            // by InsertScoringTagRows in the order the rows are processed.
            get;
            set;
        }

        /// <summary>
        /// 採点条件の保存
        /// </summary>
        /// <param name="scoringCriteriaTable">採点条件</param>
        public void SaveScoringTag(DataTable scoringCriteriaTable)
        {
            // Resetting here means the list holds only tags created by this save, never those from
            // earlier calls.
            this.InsertScoringTagIDList = new List<long>();

            // 追加
            var insertedRow = from r in scoringCriteriaTable.AsEnumerable()
                           where r.RowState == DataRowState.Added
                           select r;

            // Each Any check skips a step whose row set is empty, so no empty batch query is sent.
            if (insertedRow.Any())
            {
                this.InsertScoringTagRows(insertedRow.ToArray());
            }

            // 削除されたデータ
            var deletedRow = from r in scoringCriteriaTable.AsEnumerable()
                           where r.RowState == DataRowState.Deleted
                           select r;

            if (deletedRow.Any())
            {
                // Deleted rows are passed on, and DeleteScoringTagRows reads their IDs from
                // DataRowVersion.Original, because the current values of a Deleted DataRow cannot
                // be read.
                this.DeleteScoringTagRows(deletedRow.ToArray());
            }

            // 変更されたデータ
            var updateRows = from r in scoringCriteriaTable.AsEnumerable()
                             where r.RowState == DataRowState.Modified
                             select r;

            if (updateRows.Any())
            {
                // Modified rows are updated in place using the ScoringTagID already stored in each
                // row.
                this.UpdateScoringTagRows(updateRows.ToArray());
            }
        }

        /// <summary>
        /// 採点タグ群の登録
        /// </summary>
        /// <param name="rows">登録する行群</param>
        private void InsertScoringTagRows(DataRow[] rows)
        {
            long id = 0;
            // IDs are counted up from the current maximum plus one. Each source row uses six
            // consecutive IDs: one for the tag and five for its children. For example, if the
            // maximum is 10, the first tag gets 11 with children 12–16, and the second tag gets
            // 17.
            int maxID = this.GetMaxIDOptionValue() + 1;
            StringBuilder query = new StringBuilder();
            // This template is fetched by a fixed key rather than by the method's name, because
            // the explicit-ID insert uses its own query.
            string templateQuery = xc.GetStringBy("InsertOptionValueSpecifiedID","");
            foreach (DataRow row in rows)
            {
                // 採点タグ
                id = maxID;
                this.InsertScoringTagIDList.Add(id);
                // The tag row itself is written with attribute 0, targetID 0 and name ScoringTag;
                // id keeps its value so the child rows can point at it.
                query.Append(string.Format(templateQuery,
                                           maxID,
                                           0,
                                           0,
                                           NAME_SCORINGTAG,
                                           ""));
                maxID++;
                // Each child row gets the next ID, attribute OptionValue and targetID id, linking
                // it to the tag row just written.
                query.Append(string.Format(templateQuery,
                                           maxID,
                                           (long)Attribute.OptionValue,
                                           id,
                                           NAME_FILE_NAME,
                                           EscapeQuote(row[NAME_FILE_NAME].ToString())));
                maxID++;
                query.Append(string.Format(templateQuery,
                                           maxID,
                                           (long)Attribute.OptionValue,
                                           id,
                                           NAME_COLUMN_NAME,
                                           EscapeQuote(row[NAME_COLUMN_NAME].ToString())));
                maxID++;
                query.Append(string.Format(templateQuery,
                                           maxID,
                                           (long)Attribute.OptionValue,
                                           id,
                                           NAME_LISENCE_NUMBER,
                                           EscapeQuote(row[NAME_LISENCE_NUMBER].ToString())));
                maxID++;
                query.Append(string.Format(templateQuery,
                                           maxID,
                                           (long)Attribute.OptionValue,
                                           id,
                                           NAME_COLOR,
                                           EscapeQuote(row[NAME_COLOR].ToString())));
                maxID++;
                // The parent unit comes from this DAO's field, not from the row, so every tag
                // inserted here belongs to the unit given to the constructor.
                query.Append(string.Format(templateQuery,
                                           maxID,
                                           (long)Attribute.OptionValue,
                                           id,
                                           "ParentDataUnitID",
                                           this.parentDataUnit.ToString()));
                maxID++;
            }
            // All statements for all rows are sent as one batch; the scalar result is not used.
            this.ExecuteScalar(query.ToString());
        }

        /// <summary>
        /// 採点タグ群の更新
        /// </summary>
        /// <param name="rows">更新する行群</param>
        private void UpdateScoringTagRows(DataRow[] rows)
        {
            StringBuilder query = new StringBuilder();
            // Placeholders in the template: {0} the escaped new value, {1} the tag's ScoringTagID,
            // {2} the option name whose child row is updated.
            string templateQuery = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            foreach (DataRow row in rows)
            {
                query.Append(string.Format(
                    templateQuery,
                    EscapeQuote(row[NAME_FILE_NAME].ToString()),
                    row[NAME_SCORINGTAG_ID],
                    NAME_FILE_NAME));
                query.Append(string.Format(
                    templateQuery,
                    EscapeQuote(row[NAME_COLUMN_NAME].ToString()),
                    row[NAME_SCORINGTAG_ID],
                    NAME_COLUMN_NAME));
                query.Append(string.Format(
                    templateQuery,
                    EscapeQuote(row[NAME_LISENCE_NUMBER].ToString()),
                    row[NAME_SCORINGTAG_ID],
                    NAME_LISENCE_NUMBER));
                query.Append(string.Format(
                    templateQuery,
                    EscapeQuote(row[NAME_COLOR].ToString()),
                    row[NAME_SCORINGTAG_ID],
                    NAME_COLOR));
                // Unlike insertion, the parent unit is taken from the row's ParentDataUnitID
                // column, so the DataTable must contain that column.
                query.Append(string.Format(
                    templateQuery,
                    EscapeQuote(row["ParentDataUnitID"].ToString()),
                    row[NAME_SCORINGTAG_ID],
                    "ParentDataUnitID"));
            }

            // All five updates for every modified row run as one batch.
            this.ExecuteScalar(query.ToString());
        }

        /// <summary>
        /// 採点タグ群の削除
        /// </summary>
        /// <param name="rows">削除する行群</param>
        private void DeleteScoringTagRows(DataRow[] rows)
        {
            // ID群の抽出
            long[] ids = rows.AsEnumerable().
                            Select(x => Convert.ToInt64(x[NAME_SCORINGTAG_ID, DataRowVersion.Original])).
                            ToArray();

            // OptionValueテーブルからtargetIDがScoringTagのIDと一致するものを選択
            using (DataTable optionDt = SelectOptionValues(
                                            Definition.Enums.Attribute.OptionValue, ids))
            {
                //　取得したOptionValueにループ
                LogicalDeleteOptionValue(ids, optionDt);
            }
        }

        /// <summary>
        /// 採点タグ行の単体登録
        /// </summary>
        /// <param name="row">登録する行</param>
        private void InsertScoringTagRow(DataRow row)
        {
            // 採点タグの登録
            long scoringTagID = InsertOptionValue(
                Attribute.none,
                0,
                NAME_SCORINGTAG,
                "");
            // The ID returned by ExecuteInsertQuery for the tag row becomes the targetID of the
            // five child rows inserted below.
            this.InsertScoringTagIDList.Add(scoringTagID);

            // ファイル名の登録
            InsertOptionValue(
                Attribute.OptionValue,
                scoringTagID,
                NAME_FILE_NAME,
                row.Field<string>(NAME_FILE_NAME));

            // カラム名の登録
            InsertOptionValue(
                Attribute.OptionValue,
                scoringTagID,
                NAME_COLUMN_NAME,
                row.Field<string>(NAME_COLUMN_NAME));

            // 免許証番号の登録
            InsertOptionValue(
                Attribute.OptionValue,
                scoringTagID,
                NAME_LISENCE_NUMBER,
                row.Field<string>(NAME_LISENCE_NUMBER));

            // 色の登録
            InsertOptionValue(
                Attribute.OptionValue,
                scoringTagID,
                NAME_COLOR,
                row.Field<string>(NAME_COLOR));

            // 親単位IDの登録
            InsertOptionValue(
                Attribute.OptionValue,
                scoringTagID,
                "ParentDataUnitID",
                this.parentDataUnit.ToString());
        }

        /// <summary>
        /// 採点タグ行の単体更新
        /// </summary>
        /// <param name="row">更新する行</param>
        private void UpdateScoringTagRow(DataRow row)
        {
            // Each child OptionValue of the tag is rewritten with the value from the DataRow
            // column that has the same name as the child's optionName.
            long scoringTagID = Convert.ToInt64(row.Field<object>(NAME_SCORINGTAG_ID));

            // OptionValueテーブルの取得
            using (DataTable optionValueTable = SelectOptionValue(Attribute.OptionValue, scoringTagID))
            {
                // optionValueテーブルの各行に対してループ
                foreach (DataRow optionRow in optionValueTable.Rows)
                {
                    long optionValueID = optionRow.Field<long>(COLUMNNAMES_OPTIONVALUE_ID);
                    string optionName = optionRow.Field<string>(COLUMNNAMES_OPTIONNAME);
                    // This requires every optionName linked to the tag to exist as a column of
                    // row; if one does not, Field throws.
                    string optionValue = row.Field<string>(optionName);

                    // 取得したoptionValueIDと一致する行の値をrowのカラム名...と一致するもので更新
                    UpdateOptionValue(optionValueID, optionValue);
                }
            }
        }

        /// <summary>
        /// 採点タグ行の単体削除
        /// </summary>
        /// <param name="row">削除する行</param>
        private void DeleteScoringTagRow(DataRow row)
        {
            // The Original version is read because a Deleted row's current values are
            // inaccessible. Children are deleted first, then the tag row itself.
            long scoringTagID = Convert.ToInt64(row[NAME_SCORINGTAG_ID, DataRowVersion.Original]);

            // OptionValueテーブルからtargetIDがScoringTagのIDと一致するものを選択
            using (DataTable optionValueTable = SelectOptionValue(Attribute.OptionValue, scoringTagID))
            {
                // 取得したOptionValueにループ
                foreach (DataRow optionRow in optionValueTable.Rows)
                {
                    long optionValueID = optionRow.Field<long>(COLUMNNAMES_OPTIONVALUE_ID);

                    // 論理削除する
                    LogicalDeleteOptionValue(optionValueID);
                }
            }
            // 採点タグ本体のOptionValueを論理削除する
            LogicalDeleteOptionValue(scoringTagID);
        }

        /// <summary>
        /// OptionValueの登録
        /// </summary>
        /// <param name="attribute">属性</param>
        /// <param name="targetID">TargetID</param>
        /// <param name="optionName">OptionName</param>
        /// <param name="optionValue">OptionValue</param>
        /// <returns>OptionValueID</returns>
        private long InsertOptionValue(Attribute attribute,
                                        long targetID,
                                        string optionName,
                                        string optionValue)
        {
            // Single quotes are doubled so the value stays one SQL string literal, e.g. it's
            // becomes it''s.
            optionValue = optionValue.Replace("'", "''");
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, (long)attribute, targetID, optionName, optionValue);

            // The returned ID is what lets InsertScoringTagRow link children to the tag.
            return this.ExecuteInsertQuery(query);
        }

        /// <summary>
        /// OptionValueテーブルの選択
        /// </summary>
        /// <param name="attribute">OptionValueテーブルのattribute</param>
        /// <param name="targetID">OptionValueテーブルのtargetID</param>
        /// <returns>TargetIDとAttributeが一致するOptionValueテーブル</returns>
        private DataTable SelectOptionValue(Attribute attribute, long targetID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Placeholders: {0} the attribute as an integer, {1} the single targetID.
            query = string.Format(query, (int)attribute, targetID);

            return this.Execute(query);
        }

        /// <summary>
        /// OptionValueテーブルの選択
        /// </summary>
        /// <param name="attribute">OptionValueテーブルのattribute</param>
        /// <param name="targetID">OptionValueテーブルのtargetID</param>
        /// <returns>TargetIDとAttributeが一致するOptionValueテーブル</returns>
        private DataTable SelectOptionValues(Attribute attribute, long[] targetID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Builds a comma-separated ID list for the query, e.g. {11, 17} becomes "11,17". The
            // only shown caller passes a non-empty array.
            string targetStr = "";
            foreach (long id in targetID)
            {
                if (targetStr != "") targetStr += ",";
                targetStr += id.ToString();
            }
            query = string.Format(query, (int)attribute, targetStr);

            return this.Execute(query);
        }

        /// <summary>
        /// OptionValueの更新
        /// </summary>
        /// <param name="optionValueID">OptionValueID</param>
        /// <param name="optionValue">OptionValue</param>
        private void UpdateOptionValue(long optionValueID, string optionValue)
        {
            // Quotes are doubled as in InsertOptionValue before {1} is filled with the value; {0}
            // is the row's ID.
            optionValue = optionValue.Replace("'", "''");
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, optionValueID, optionValue);

            this.ExecuteNonQuery(query);
        }


        /// <summary>
        /// OptionValueの削除
        /// </summary>
        /// <param name="optionValueID">OptionValueID</param>
        private void LogicalDeleteOptionValue(long optionValueID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The single placeholder {0} is the ID of the row to delete.
            query = string.Format(query, optionValueID);

            this.ExecuteNonQuery(query);
        }

        /// <summary>
        /// OptionValueの削除
        /// </summary>
        /// <param name="scoringTagIDs">削除するScoringTagID群</param>
        /// <param name="optionDt">ScoringTagに紐づくOptionValueテーブル</param>
        private void LogicalDeleteOptionValue(long[] scoringTagIDs, DataTable optionDt)
        {
            StringBuilder query = new StringBuilder();
            // One template is used for every ID. It is applied first to each tag's own row ID,
            // then to each child row from optionDt, and everything runs as a single batch.
            string queryTemplate = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            // 削除対象のScoringTagを削除
            foreach (long scoringTagID in scoringTagIDs)
            {
                query.Append(string.Format(queryTemplate, scoringTagID));
            }

            // ScoringTagに紐づくOptionValueを削除
            foreach (DataRow optionValue in optionDt.Rows)
            {
                // Child IDs come from the optionValueID column of the table returned by
                // SelectOptionValues.
                long optionValueID = optionValue.Field<long>(COLUMNNAMES_OPTIONVALUE_ID);
                query.Append(string.Format(queryTemplate, optionValueID));
            }

            // クエリの実行
            this.ExecuteNonQuery(query.ToString());
        }

        /// <summary>
        /// OptionValueテーブルの最大IDの取得
        /// </summary>
        /// <returns>OptionValueテーブルの最大ID</returns>
        public int GetMaxIDOptionValue()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            // When the table is empty, a MAX-style scalar comes back as DBNull, whose ToString is
            // an empty string; the method then returns 0, so insertion starts at ID 1.
            string ret = this.ExecuteScalar(query).ToString();

            if (string.IsNullOrEmpty(ret))
            {
                return 0;
            }

            return int.Parse(ret);
        }

        /// <summary>
        /// クエリに埋め込む文字列のシングルクォートをエスケープする
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>エスケープ済みの値</returns>
        private static string EscapeQuote(string value)
        {
            // Null is passed through unchanged, and string.Format writes a null argument as an
            // empty string.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion
    }
}
