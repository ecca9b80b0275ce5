/*
 * Adds, edits, moves and deletes data units and their options held in a DataunitEntity, and
 * answers whether a unit's settings may still change or whether a move is allowed. The entity's
 * KeyDt holds one row per unit, and its ID and ParentID columns form a tree. Its OptionDt holds
 * option rows, each tied to a unit by its ParentID. Each mutating method first changes these
 * shared tables and then hands them to a DAO created by the entity, with new IDs taken as the
 * DAO's current maximum plus one. The Changeable methods and GetAlert_MoveDataunit only read,
 * combining the entity's tree with namelist, question setting and scanned data queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using CommonXDAO;
using static Core.BaseDAO;
using Definition;

namespace DataunitBL
{
    /// <summary>
    /// Holds no state of its own; every public member is static and works on the DataunitEntity
    /// passed in, while the private DataTableEqual is an instance method.
    /// </summary>
    public class DataunitManager
    {
        /// <summary>
        /// データユニットを追加する
        /// </summary>
        /// <param name="addDataset">追加するデータセット</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        /// <returns>追加したデータのデータユニットのID</returns>
        public static long AddDataunit(DataSet addDataset, ref DataunitEntity dataunitEntity)
        {
            // The order matters: IDs are written into the input dataset first, the new unit ID is
            // read back from that same row, and then the rows are copied into the entity and both
            // tables are saved through one DAO. The caller's dataset is changed as well, so it
            // ends up holding the assigned IDs.
            using (DataUnitDAO dao = dataunitEntity.CreateDao())
            {
                insertNewIdToDataset(ref addDataset, dao);
                DataTable keyDt = addDataset.Tables[DataunitEntity.GetTableName_KeyTable()];
                // The ID is parsed from its string form, so the column's exact numeric type does
                // not matter here.
                long newId = long.Parse(keyDt.Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
                addDataunitToEntity(addDataset, ref dataunitEntity);
                updateDB(dao, dataunitEntity);
                return newId;
            }
        }

        /// <summary>
        /// 追加時のdataunitのID取得
        /// </summary>
        /// <param name="dataunitEntity"></param>
        /// <returns></returns>
        #region 追加・編集時の採番
        public static long getMaxID_DataUnit(ref DataunitEntity dataunitEntity)
        {
            // Returns the next unit ID as a max-plus-one read, e.g. 57 when the highest stored ID
            // is 56; this method writes nothing itself.
            using (DataUnitDAO dao = dataunitEntity.CreateDao())
            {
                return dao.GetMaxIDDataUnit() + 1;
            }
        }

        /// <summary>
        /// 追加時のdataunit_optionのID取得
        /// </summary>
        /// <param name="dataunitEntity"></param>
        /// <returns></returns>
        public static long getMaxID_DataUnitOption(ref DataunitEntity dataunitEntity)
        {
            using (DataUnitDAO dao = dataunitEntity.CreateDao())
            {
                // Same max-plus-one rule for option IDs, e.g. 41 when the highest stored option ID
                // is 40.
                return dao.GetMaxIDDataunitOption() + 1;
            }
        }
        #endregion
        /// <summary>
        /// データに新しいIDを挿入する
        /// </summary>
        /// <param name="addDataset">データセット</param>
        /// <param name="dao">データアクセスオブジェクト</param>
        private static void insertNewIdToDataset(ref DataSet addDataset, DataUnitDAO dao)
        {
            // Only the first row of the key table receives an ID; any further key rows are left as
            // they are.
            DataTable keyDt = addDataset.Tables[DataunitEntity.GetTableName_KeyTable()];
            DataTable optionDt = addDataset.Tables[DataunitEntity.GetTableName_OptionTable()];
            //データユニットIDに値を挿入
            long dataUnitId = dao.GetMaxIDDataUnit() + 1;
            keyDt.Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()] = dataUnitId;
            //データユニットオプションIDに値を挿入
            long dataUnitOptionId = dao.GetMaxIDDataunitOption() + 1;
            // Option rows take consecutive IDs from a single starting value, and each one points
            // at the new unit. For example, with a highest stored option ID of 40, a new unit ID
            // of 12 and three option rows, the rows become 41, 42 and 43, each with ParentID 12.
            foreach (DataRow row in optionDt.Rows)
            {
                row[DataunitEntity.GetColumnName_OptionTable_ID()] = dataUnitOptionId;
                row[DataunitEntity.GetColumnName_OptionTable_ParentID()] = dataUnitId;
                dataUnitOptionId++;
            }
        }

        /// <summary>
        /// データユニットエンティティにデータユニットを追加
        /// </summary>
        /// <param name="addDataset">データセット</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        private static void addDataunitToEntity(DataSet addDataset, ref DataunitEntity dataunitEntity)
        {
            DataTable keyDt = addDataset.Tables[DataunitEntity.GetTableName_KeyTable()];
            DataTable optionDt = addDataset.Tables[DataunitEntity.GetTableName_OptionTable()];

            // Columns are matched by the entity table's column names, so the input may carry extra
            // columns. A column that the input lacks makes the name indexer throw an
            // ArgumentException. New rows are made with NewRow and Rows.Add, so they are in the
            // Added state when handed to the DAO.
            DataRow newKeyDr = dataunitEntity.KeyDt.NewRow();
            foreach (DataColumn dc in dataunitEntity.KeyDt.Columns)
            {
                newKeyDr[dc] = keyDt.Rows[0][dc.ColumnName];
            }
            dataunitEntity.KeyDt.Rows.Add(newKeyDr);

            // Every input option row is appended without matching it against existing rows, which
            // relies on the fresh IDs set by insertNewIdToDataset.
            foreach (DataRow dr in optionDt.Rows)
            {
                DataRow newOptionDr = dataunitEntity.OptionDt.NewRow();
                foreach (DataColumn dc in dataunitEntity.OptionDt.Columns)
                {
                    newOptionDr[dc] = dr[dc.ColumnName];
                }
                dataunitEntity.OptionDt.Rows.Add(newOptionDr);
            }
        }

        /// <summary>
        /// 追加・編集結果をDBに反映する
        /// </summary>
        /// <param name="dao">データアクセスオブジェクト</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        private static void updateDB(DataUnitDAO dao, DataunitEntity dataunitEntity)
        {
            // Shared by every mutating path: it passes the whole KeyDt first and then the whole
            // OptionDt, not just the rows the caller touched.
            dao.UpdateDataUnit(dataunitEntity.KeyDt);
            dao.UpdateDataunitOption(dataunitEntity.OptionDt);
        }

        /// <summary>
        /// データユニットを編集する
        /// </summary>
        /// <param name="editDataset">データセット</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        public static void EditDataunit(DataSet editDataset, ref DataunitEntity dataunitEntity)
        {
            // The entity is changed before the DAO is opened; if editDataunitToEntity throws,
            // nothing is passed to the DAO, but the entity may already hold part of the edit.
            editDataunitToEntity(editDataset, ref dataunitEntity);
            using (DataUnitDAO dao = dataunitEntity.CreateDao())
            {
                updateDB(dao, dataunitEntity);
            }
        }

        /// <summary>
        /// データユニットエンティティのデータユニットを編集
        /// </summary>
        /// <param name="editDataset">データセット</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        private static void editDataunitToEntity(DataSet editDataset, ref DataunitEntity dataunitEntity)
        {
            DataTable keyDt = editDataset.Tables[DataunitEntity.GetTableName_KeyTable()];
            DataTable optionDt = editDataset.Tables[DataunitEntity.GetTableName_OptionTable()];

            // The ID is unboxed straight to long, so the input column must hold a long. Any other
            // type throws InvalidCastException, unlike the string parse used in AddDataunit.
            long dataunitId = (long)keyDt.Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()];
            // Select with a filter returns only current rows, so a deleted unit is not found. The
            // unit must exist in KeyDt; otherwise editKeyDrArr[0] throws IndexOutOfRangeException.
            DataRow[] editKeyDrArr = dataunitEntity.KeyDt.Select(
                "[" + DataunitEntity.GetColumnName_KeyTable_ID() + "] = " + dataunitId.ToString());
            // データユニットキーのデータ更新
            foreach (DataColumn dc in dataunitEntity.KeyDt.Columns)
            {
                editKeyDrArr[0][dc] = keyDt.Rows[0][dc.ColumnName];
            }

            // Options are matched by their own ID, not by ParentID. Input options that are absent
            // from the entity are appended with the IDs they already carry, and entity options
            // missing from the input are left untouched.
            foreach (DataRow dr in optionDt.Rows)
            {
                long optionId = (long)dr[DataunitEntity.GetColumnName_OptionTable_ID()];
                // データユニットオプションのオプションIDで検索
                DataRow[] editRows = dataunitEntity.OptionDt.Select(
                    "[" + DataunitEntity.GetColumnName_OptionTable_ID() + "] = " + optionId.ToString());
                // データユニットオプションのデータ更新
                if (editRows.Length != 0)
                {
                    foreach (DataColumn dc in dataunitEntity.OptionDt.Columns)
                    {
                        editRows[0][dc] = dr[dc.ColumnName];
                    }
                }
                else
                {
                    // オプションIDで存在しない場合は新規追加
                    DataRow newOptionDr = dataunitEntity.OptionDt.NewRow();
                    foreach (DataColumn dc in dataunitEntity.OptionDt.Columns)
                    {
                        newOptionDr[dc.ColumnName] = dr[dc.ColumnName];
                    }
                    dataunitEntity.OptionDt.Rows.Add(newOptionDr);
                }
            }
        }

        #region オプションの編集、追加
        /// <summary>
        /// オプションの編集、追加
        /// </summary>
        /// <param name="ds">データセット</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        public static void AddAndEditDataUnitOption(DataSet ds, ref DataunitEntity dataunitEntity)
        {
            DataTable optionDt = ds.Tables[DataunitEntity.GetTableName_OptionTable()];
            using (DataUnitDAO dao = dataunitEntity.CreateDao())
            {
                // New option IDs start from a single max-plus-one read and are given only to input
                // rows whose ID is DBNull. For example, with a highest stored ID of 40 and rows
                // [null, 7, null], the nulls become 41 and 42 while row 7 is edited in place.
                long dataUnitOptionId = dao.GetMaxIDDataunitOption() + 1;
                foreach (DataRow dr in optionDt.Rows)
                {
                    if (dr[DataunitEntity.GetColumnName_OptionTable_ID()].Equals(DBNull.Value))
                    {
                        // データユニットオプションIDに値を挿入
                        dr[DataunitEntity.GetColumnName_OptionTable_ID()] = dataUnitOptionId;
                        // The assigned ID is also written back into the caller's row before the
                        // copy, so the caller's dataset and the entity hold the same ID; ParentID
                        // is copied exactly as given.
                        DataRow newOptionDr = dataunitEntity.OptionDt.NewRow();
                        foreach (DataColumn dc in dataunitEntity.OptionDt.Columns)
                        {
                            newOptionDr[dc] = dr[dc.ColumnName];
                        }
                        dataunitEntity.OptionDt.Rows.Add(newOptionDr);
                        dataUnitOptionId++;
                    }
                    else
                    {
                        //キーに使う値の取得
                        long optionId = (long)dr[DataunitEntity.GetColumnName_OptionTable_ID()];
                        // A non-null ID must already exist among the entity's current option rows;
                        // otherwise editRows[0] throws IndexOutOfRangeException and updateDB is
                        // never reached.
                        DataRow[] editRows = dataunitEntity.OptionDt.Select(
                            "[" + DataunitEntity.GetColumnName_OptionTable_ID() + "] = " + optionId.ToString());
                        foreach (DataColumn dc in dataunitEntity.OptionDt.Columns)
                        {
                            editRows[0][dc] = dr[dc.ColumnName];
                        }
                    }
                }
                // Saves once after the loop, so an exception on any input row means nothing from
                // this call is passed to the DAO.
                updateDB(dao, dataunitEntity);
            }
        }
        #endregion

        /// <summary>
        /// データユニットを削除する
        /// </summary>
        /// <param name="dataunitId">消す対象のデータユニットID</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        public static void RemoveDataunitById(long dataunitId, ref DataunitEntity dataunitEntity)
        {
            // Rows are only marked deleted in the entity at first; the whole subtree is then
            // handed to the DAO in a single updateDB call.
            removeDataUnitFromEntity(dataunitId, ref dataunitEntity);
            using (DataUnitDAO dao = dataunitEntity.CreateDao())
            {
                updateDB(dao, dataunitEntity);
            }
        }

        /// <summary>
        /// データユニットをデータユニットエンティティから削除する
        /// </summary>
        /// <param name="dataunitId">消す対象のデータユニットID</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        private static void removeDataUnitFromEntity(long dataunitId, ref DataunitEntity dataunitEntity)
        {
            //子データユニットを削除
            removeDataunitChildFromEntity(dataunitId, ref dataunitEntity);

            //削除対象のデータユニットを削除
            for (int i = dataunitEntity.KeyDt.Rows.Count - 1; i >= 0; i--)
            {
                // Iterates backwards because Delete on a row in the Added state removes it from
                // the collection at once, which would shift the indexes that are still to be
                // visited.
                DataRow row = dataunitEntity.KeyDt.Rows[i];
                // Rows already marked Deleted are skipped because reading their current values
                // throws DeletedRowInaccessibleException.
                if (row.RowState == DataRowState.Deleted) continue;
                // The ID is unboxed, so every live row's ID must hold a long value.
                if (dataunitId != (long)row[DataunitEntity.GetColumnName_KeyTable_ID()]) continue;
                dataunitEntity.KeyDt.Rows[i].Delete();

                //対象のデータユニットのオプションを削除
                removeOptionFromEntity(dataunitId, ref dataunitEntity);
                // Stops at the first match, so only one row with this ID is deleted; its options
                // are removed with it through removeOptionFromEntity.
                break;
            }
        }

        /// <summary>
        /// データユニットの子のデータユニットをデータユニットエンティティから削除する
        /// </summary>
        /// <param name="dataunitId">親データユニットのID</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        private static void removeDataunitChildFromEntity(long dataunitId, ref DataunitEntity dataunitEntity)
        {
            // データテーブルから検索させる
            for (int i = dataunitEntity.KeyDt.Rows.Count - 1; i >= 0; i--)
            {
                // Depth first, through mutual recursion with removeDataUnitFromEntity. For unit 3
                // with child 5 and grandchild 8, unit 8 and its options are marked first, then 5,
                // then 3 back in the caller. This loop finds only direct children; deeper levels
                // come from the recursion.
                DataRow row = dataunitEntity.KeyDt.Rows[i];
                if (row.RowState == DataRowState.Deleted) continue;
                // ParentID is unboxed to long, so every live row's ParentID must hold a long
                // value.
                if (dataunitId != (long)row[DataunitEntity.GetColumnName_KeyTable_ParentID()]) continue;
                long childDataunitId = (long)row[DataunitEntity.GetColumnName_KeyTable_ID()];
                removeDataUnitFromEntity(childDataunitId, ref dataunitEntity);
            }
        }

        /// <summary>
        /// データユニットオプションをデータユニットエンティティから削除する
        /// </summary>
        /// <param name="parentId">親データユニットのID</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        private static void removeOptionFromEntity(long parentId, ref DataunitEntity dataunitEntity)
        {
            // Marks every live option row whose ParentID is the given unit. Like the key loops, it
            // runs backwards and skips rows already Deleted.
            for (int i = dataunitEntity.OptionDt.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = dataunitEntity.OptionDt.Rows[i];
                if (row.RowState == DataRowState.Deleted) continue;
                if (parentId != (long)row[DataunitEntity.GetColumnName_OptionTable_ParentID()]) continue;
                dataunitEntity.OptionDt.Rows[i].Delete();
            }
        }

        //キー方式が変更可能かどうか
        public static bool ChangeableExamKeytype(long examId, DataunitEntity dataunitEntity, string connectionString_namelist, DBType dbType_namelist,
            string connectionString_questionSetting, DBType dbType_questionSetting, string connectionString_scannedData, DBType dbType_scannedData)
        {
            //変更不可の処理

            //名簿登録の中にデータが入っている場合
            if (NamelistEntity.ExistsNamelistProperty(connectionString_namelist, examId, dbType_namelist))
            {
                // Returns false as soon as the namelist already holds properties for the exam. The
                // examinee check and the scan of children run only when this check passes.
                return false;
            }
            //名簿登録の中にデータが入っている場合
            if (NamelistEntity.ExistsExaminee(connectionString_namelist, examId, dbType_namelist))
            {
                return false;
            }

            //科目、テストを持っていた場合
            List<long> dataunitChildList = dataunitEntity.GetChildDataunitIdList(examId);
            // Only direct children are checked, by their type name text, so a test or subject
            // deeper in the tree does not block the change here. An exam with no such children may
            // change its key type.
            foreach (long dataunitChildId in dataunitChildList)
            {
                if (dataunitEntity.GetDataunitTypeName(dataunitChildId) == "テスト")
                    return false;
                if (dataunitEntity.GetDataunitTypeName(dataunitChildId) == "科目")
                    return false;
            }

            return true;

        }

        //受験番号桁数
        public static bool ChangeableExamNumberDigit(long examId, DataunitEntity dataunitEntity, string connectionString_namelist, DBType dbType_namelist,
            string connectionString_questionSetting, DBType dbType_questionSetting, string connectionString_scannedData, DBType dbType_scannedData)
        {
            //名簿に受験者が登録されているとダメ
            if (NamelistEntity.ExistsExaminee(connectionString_namelist, examId, dbType_namelist))
            {
                // Any examinee or namelist property on the exam blocks a change of the number
                // digit count, and so does an examinee registered under the exam's children.
                return false;
            }
            if (NamelistEntity.ExistsNamelistProperty(connectionString_namelist, examId, dbType_namelist))
            {
                return false;
            }

            // The stopwatch times only the children query and writes the elapsed time to the
            // console; an early false return skips that output.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            //名簿に受験者が登録されているデータユニットがいると更新不可
            if (NamelistEntity.ExistsExaminee_Children(connectionString_namelist, examId, dbType_namelist))
            {
                return false;
            }
            sw.Stop();
            Console.WriteLine("名簿登録の時間 : " + sw.Elapsed.ToString());

            return true;

        }

        //テスト用紙タイプ
        public static bool ChangeableTestSheetType(long testId, DataunitEntity dataunitEntity, string connectionString_namelist, DBType dbType_namelist,
            string connectionString_questionSetting, DBType dbType_questionSetting, string connectionString_scannedData, DBType dbType_scannedData)
        {
            //試験を省いて、名簿登録の中にデータが入っている場合
            if (!TestIsExamChild(testId, dataunitEntity))
            {
                // The namelist checks on the test itself run only when none of its ancestors is
                // typed as an exam. When it sits under one, only the question setting and scan
                // checks can block the change.
                if (NamelistEntity.ExistsExaminee(connectionString_namelist, testId, dbType_namelist)) return false;
                if (NamelistEntity.ExistsNamelistProperty(connectionString_namelist, testId, dbType_namelist)) return false;
            }

            //質問用紙設定に登録されている場合
            if (Definition.QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting
                (connectionString_questionSetting, testId, dbType_questionSetting))
            {
                // Question settings registered for the test block the change wherever the test
                // sits in the tree.
                return false;
            }

            //テスト配下にあるスキャンシートがすでに読取完了している場合
            if (ScannedDataEntityUseDataUnit.GetExistReadSheet(connectionString_scannedData, testId, dbType_scannedData))
            {
                // A scan sheet under the test that has already been read also blocks the change.
                // The checks run in this order and stop at the first one that blocks.
                return false;
            }

            return true;

        }

        //テスト桁数
        public static bool ChangeableTestNumber(long testId, DataunitEntity dataunitEntity, string connectionString_namelist, DBType dbType_namelist,
          string connectionString_scannedData, DBType dbType_scannedData)
        {
            //試験を省いて、名簿登録の中にデータが入っている場合
            if (!TestIsExamChild(testId, dataunitEntity))
            {
                // Same rules as ChangeableTestSheetType, without the question setting check.
                if (NamelistEntity.ExistsExaminee(connectionString_namelist, testId, dbType_namelist)) return false;
                if (NamelistEntity.ExistsNamelistProperty(connectionString_namelist, testId, dbType_namelist)) return false;
            }

            //テスト配下にあるスキャンシートがすでに読取完了している場合
            if (ScannedDataEntityUseDataUnit.GetExistReadSheet(connectionString_scannedData, testId, dbType_scannedData))
            {
                return false;
            }

            return true;

        }

        private static bool TestIsExamChild(long testId, DataunitEntity dataunitEntity)
        {
            // Walks up the tree: each step reads the current row's ParentID and asks for that
            // parent's type name, returning true at the first ancestor named as an exam. The
            // test's own type is never checked. For example, test 9 under unit 4 under exam 2
            // checks 4 first, then looks up row 4, reads parent 2 and returns true.
            var dataunitRows = dataunitEntity.KeyDt.Select(DataunitEntity.GetColumnName_KeyTable_ID() + " = " + testId.ToString());
            while (dataunitRows.Length > 0)
            {
                long parentId = long.Parse(dataunitRows[0][DataunitEntity.GetColumnName_KeyTable_ParentID()].ToString());
                string typeName = dataunitEntity.GetDataunitTypeName(parentId);
                if (typeName == "試験")
                {
                    return true;
                }
                else
                {
                    // When no row carries the parent ID, as at the top of the tree, Select returns
                    // nothing and the loop ends with false.
                    dataunitRows = dataunitEntity.KeyDt.Select(DataunitEntity.GetColumnName_KeyTable_ID() + " = " + parentId.ToString());
                }
            }
            return false;
        }

        /// <summary>
        /// データユニットの関係（親子）を指定された関係に更新する<br/>
        /// データベースは更新し、データセットは更新しない
        /// </summary>
        /// <param name="parentDataunitID">親になるID</param>
        /// <param name="targetDataunitID">子になるID</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        public static void ResetParent(long parentDataunitID, long targetDataunitID, ref DataunitEntity dataunitEntity)
        {
            // Exactly one live row must carry the target ID; zero or several matches throw
            // ArgumentOutOfRangeException before anything is saved. The new parent ID itself is
            // not checked against the tree.
            DataRow[] dataunitRows = dataunitEntity.KeyDt.Select(DataunitEntity.GetColumnName_KeyTable_ID() + " = " + targetDataunitID.ToString());
            //指定されたtargetIDが1つでない時は、例外を投げる
            if (dataunitRows.Length == 1)
            {
                // The parent change is written into the entity's own KeyDt row, so the in-memory
                // table reflects it as well as the database.
                dataunitRows[0][DataunitEntity.GetColumnName_KeyTable_ParentID()] = parentDataunitID;
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }

            using (DataUnitDAO dao = dataunitEntity.CreateDao())
            {
                // Only KeyDt is passed to the DAO; option rows are not involved in a parent
                // change.
                dao.UpdateDataUnit(dataunitEntity.KeyDt);
            }
        }

        /// <summary>
        /// Returns an empty string when moving dataunitID under targetDataunitID is allowed, and
        /// otherwise a message to show. The checks run in a fixed order and the first one that
        /// fails decides: same unit, same current parent, target ID at most 1, descendants, then
        /// type rules.
        /// </summary>
        public static string GetAlert_MoveDataunit(long dataunitID, long targetDataunitID, DataunitEntity dataunitEntity)
        {
            //移動対象と同じidは移動できない
            if (dataunitID == targetDataunitID)
            {
                return "移動対象を正しく選択してください。";
            }

            //同じ階層には移動できないよう、対策する
            long oldParentDataunitID = dataunitEntity.GetParentDataunitID(dataunitID);
            // Moving a unit under its current parent would change nothing, so it is refused with
            // the same message.
            if (oldParentDataunitID == targetDataunitID)
            {
                return "移動対象を正しく選択してください。";
            }

            //ルート階層より上には移動できないよう対策する
            if (targetDataunitID <= 1) return "";

            //移動対象の、子フォルダ・孫フォルダには移動できない
            List<long> childList = dataunitEntity.GetAllChildDataunitIdList(dataunitID);
            // A target ID of 1 or below has already returned empty at this point, so such moves
            // skip the descendant and type checks. The descendant list covers all levels, so a
            // move under any child or grandchild is refused.
            if (childList.Contains(targetDataunitID))
            {
                return "子/孫フォルダには移動できません。";
            }

            //移動元と移動先の、種類コード取得
            DataunitType srcDataunitType = dataunitEntity.GetDataunitType(dataunitID);
            // A destination of type_minus1 is allowed for every source type, and the switch is
            // skipped.
            DataunitType dstDataunitType = dataunitEntity.GetDataunitType(targetDataunitID);
            if (dstDataunitType == DataunitType.type_minus1) return "";

            //移動元の種類コードに対応した移動アルゴリズムを作成する
            switch (srcDataunitType)
            {
                // Sources of type_minus1 and type3 share one rule: they cannot go under type3,
                // type2 or type5 units. The message is built from the destination type's display
                // name.
                case DataunitType.type_minus1://ルート
                case DataunitType.type3://テスト
                    if (dstDataunitType == DataunitType.type3 ||
                        dstDataunitType == DataunitType.type2 ||
                        dstDataunitType == DataunitType.type5)
                    {
                        DataunitTypeNames dataunitTypeNames = DataunitTypeNames.getInstance();
                        string typeName = dataunitTypeNames.GetTypeName(dstDataunitType);
                        return typeName + "の下には配置できません。";
                    }
                    break;
                case DataunitType.type2://科目
                case DataunitType.type5://総合
                    // Sources of type2 and type5 cannot go under type2 or type5. Beyond that, the
                    // destination must match the source in three settings before the move is
                    // accepted. Source types not listed fall through the switch and are allowed.
                    if (dstDataunitType == DataunitType.type2 ||
                        dstDataunitType == DataunitType.type5)
                    {
                        DataunitTypeNames dataunitTypeNames = DataunitTypeNames.getInstance();
                        string typeName = dataunitTypeNames.GetTypeName(dstDataunitType);
                        return typeName + "の下には配置できません。";
                    }
                    //番号欄数が異なる場合移動不可
                    string numberTypeSrc = dataunitEntity.GetOptionValue(dataunitID, "numberType");
                    // The option values are compared with string inequality, so for example "8"
                    // and "08" count as different.
                    string numberTypeDst = dataunitEntity.GetOptionValue(targetDataunitID, "numberType");
                    if (numberTypeSrc != numberTypeDst)
                    {
                        return "番号欄の形式・番号欄の桁数が異なる試験には移動できません。";
                    }
                    //番号欄桁数が異なる場合移動不可
                    string numberDigitSrc = dataunitEntity.GetOptionValue(dataunitID, "number_digit");
                    string numberDigitDst = dataunitEntity.GetOptionValue(targetDataunitID, "number_digit");
                    if (numberDigitSrc != numberDigitDst)
                    {
                        return "番号欄の形式・番号欄の桁数が異なる試験には移動できません。";
                    }
                    //文字認識詳細設定コードを返還するデータテーブルが一致しない場合移動はできない
                    //nmsScannedDataEntityを作成し他階層を含めて丸ごと取得する方法を選択
                    ScannedDataEntityUseDataUnit srcNmsScannedData = new ScannedDataEntityUseDataUnit(dataunitEntity.ConnectionString, dataunitID, DBType.SQLite);
                    // Both entities are built with DBType.SQLite and the DataunitEntity's
                    // connection string, whatever database the Changeable methods are given.
                    DataTable srcDt = CommonSettingBL.StringConvertSettingBL.GetStringConvertSettingTable(srcNmsScannedData);
                    ScannedDataEntityUseDataUnit dstNmsScannedData = new ScannedDataEntityUseDataUnit(dataunitEntity.ConnectionString, targetDataunitID, DBType.SQLite);
                    DataTable dstDt = CommonSettingBL.StringConvertSettingBL.GetStringConvertSettingTable(dstNmsScannedData);
                    // DataRowComparer compares rows pairwise by column values, so both tables need
                    // the same row count and equal rows in the same positions. The same rows in a
                    // different order count as a mismatch.
                    if (!srcDt.AsEnumerable().SequenceEqual(dstDt.AsEnumerable(), DataRowComparer.Default))
                    {
                        return "番号欄の形式・番号欄の桁数が異なる試験には移動できません。";
                    }
                    break;
            }
            return "";
        }
        private bool DataTableEqual(DataTable table1, DataTable table2)
        {
            // Same row-by-row comparison as in GetAlert_MoveDataunit: equal row counts and equal
            // values in matching positions give true.
            return table1.AsEnumerable().SequenceEqual(table2.AsEnumerable(), DataRowComparer.Default);
        }


        /// <summary>
        /// データユニットそのものの移動
        /// </summary>
        /// <param name="dataunitID">移動するデータユニットID</param>
        /// <param name="targetDataunitID">移動先のデータユニットID</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        public static void MoveDataunit(long dataunitID, long targetDataunitID, ref DataunitEntity dataunitEntity)
        {
            // The view's filter uses CurrentRows, so deleted rows are ignored, and dv1[0] throws
            // if no live row has dataunitID. None of the checks in GetAlert_MoveDataunit run here.
            using (DataView dv1 = new DataView(dataunitEntity.KeyDt, "[" + DataunitEntity.GetColumnName_KeyTable_ID() + "] = " + dataunitID.ToString(), null, DataViewRowState.CurrentRows))
            {
                dv1[0][DataunitEntity.GetColumnName_KeyTable_ParentID()] = targetDataunitID;
            }

            using (DataUnitDAO dao = dataunitEntity.CreateDao())
            {
                // As in ResetParent, only KeyDt is handed to the DAO.
                dao.UpdateDataUnit(dataunitEntity.KeyDt);
            }

        }

        //ランナーテーブル作成可能可否
        public static bool ChangeableRunnnerTable(long examId, DataunitEntity dataunitEntity, string connectionString_scannedData, DBType dbType_scannedData)
        {
            // Returns false if any direct child carries the test type name; deeper descendants are
            // not examined.
            List<long> dataunitChildList = dataunitEntity.GetChildDataunitIdList(examId);
            foreach (long dataunitChildId in dataunitChildList)
            {
                if (dataunitEntity.GetDataunitTypeName(dataunitChildId) == "テスト")
                    return false;
            }

            return true;
        }

        /// <summary>
        /// データユニットオプションから枠ズレ情報を削除する
        /// </summary>
        /// <param name="dataunitId">対象データユニットID</param>
        /// <param name="dataUnitOptionNameList">枠ズレ調整のトリガとなるデータユニットオプション項目名リスト</param>
        /// <param name="dataunitEntity">データユニットエンティティ</param>
        public static void DeleteDataUnitOptionFrameLessInfo(long dataunitId, List<string> dataUnitOptionNameList, ref DataunitEntity dataunitEntity)
        {
            // All of the work is done by the DAO for the given unit and option names. The entity's
            // in-memory OptionDt is not changed by this call, so the rows it holds are not updated
            // here.
            using (DataUnitDAO dao = dataunitEntity.CreateDao())
            {
                dao.DeleteDataUnitOptionFrameLessInfo(dataunitId, dataUnitOptionNameList);
            }

        }
    }
}
