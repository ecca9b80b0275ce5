/*
 * Static business logic for an examinee roster held in a NamelistEntity. The roster has four
 * tables: a property table that defines the roster's columns, a namelist table with one row per
 * examinee, an attribute table with one value per examinee and property, and a display table that
 * lays those values out with one column per property. The GetAlert methods build alert text from
 * PropertyValueAlertGetter, DuplicationAlertGetter and OverwriteAlertGetter, and an empty string
 * means nothing was found. The changing methods edit the in-memory tables first, then open a
 * NameList DAO and push the changed tables. New IDs start at the DAO's current maximum plus one
 * and are counted up locally. Key values go through KeyValueNarrowConvertor before adding, editing
 * or importing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Definition;
using System.IO;
using CommonXDAO;
using Core;
using NamelistBL.AlertGetter;
using static Core.BaseDAO;

namespace NamelistBL
{
    /// <summary>
    /// Holds no fields, so every call works only on the NamelistEntity, tables and connection
    /// settings passed to it.
    /// </summary>
    public class NamelistManager
    {
        /// <summary>
        /// 新規登録時のアラートを返す
        /// </summary>
        /// <param name="examineeID"></param>
        /// <param name="examineeDictionary"></param>
        /// <param name="namelistEntity"></param>
        /// <returns></returns>
        public static string GetAlert_RegistExaminee(long examineeID, Dictionary<string, string> examineeDictionary, NamelistEntity namelistEntity)
        {
            // Each property row is checked in turn, and every message is collected. Only a fully
            // clean input goes on to the duplicate check, which then decides the whole result.
            // This list holds the base property names from BasePropertiesDt, and it decides which
            // properties get the second special-character check.
            List<string> basePropertyList = new List<string>();
            foreach(DataRow dr in namelistEntity.BasePropertiesDt.Rows)
            {
                basePropertyList.Add(dr["propertyName"].ToString());
            }

            string ret = "";
            for (int i = 0; i < namelistEntity.PropertyDt.Rows.Count; i++)
            {
                DataRow row = namelistEntity.PropertyDt.Rows[i];
                string propertyName = row[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
                // The dictionary indexer throws KeyNotFoundException when a property in PropertyDt
                // has no entry, so callers must supply a value for every property.
                // GetAlert_RegistExamineeToFormat skips missing entries instead.
                string propertyValue = examineeDictionary[propertyName];

                PropertyValueAlertGetter getter = new PropertyValueAlertGetter(row);
                string alert = getter.GetAlert(propertyValue);

                if (alert.Length == 0)
                {
                    // 基本項目ではない場合、2回目の入力判定を行う。
                    if (basePropertyList.Contains(propertyName) == false)// 基本項目ではない
                    {
                        // This second check runs only when the first check returned nothing, so
                        // each property contributes at most one message.
                        alert = new PropertyValueAlertGetter(row).GetSpecialCharacterAlert(propertyValue);
                    }
                }

                if (alert.Length > 0)
                {
                    // Messages are separated by a newline with none before the first. For example,
                    // alerts "A" and "B" become "A", newline, "B".
                    if (ret.Length > 0) ret += Environment.NewLine;
                    ret += alert;
                }
            }

            // アラートがない場合、重複チェックを行う。
            if (ret.Length == 0)
            {
                // The duplicate check result replaces ret outright, so its text is returned
                // without the header. examineeID is passed through to the getter together with the
                // normalized key values.
                List<string> keyValueList = NamelistEntity.GetKeyValueList(examineeDictionary, namelistEntity);
                ret = new DuplicationAlertGetter().GetAlert(keyValueList, examineeID, namelistEntity);
            }
            else
            {
                // The fixed header and a blank line are put in front only when at least one
                // property produced an alert.
                ret = "以下の情報が不正です。" + Environment.NewLine + Environment.NewLine + ret;
            }

            return ret;
        }

        /// <summary>
        /// 新規登録時のアラートを返す(帳票登録用)
        /// </summary>
        /// <param name="examineeDictionary"></param>
        /// <param name="namelistEntity"></param>
        /// <returns></returns>
        public static string GetAlert_RegistExamineeToFormat(Dictionary<string, string> examineeDictionary, NamelistEntity namelistEntity)
        {
            // Same per-property check as GetAlert_RegistExaminee, but properties missing from the
            // dictionary are skipped. There is no special-character pass and no duplicate check.
            string ret = "";
            for (int i = 0; i < namelistEntity.PropertyDt.Rows.Count; i++)
            {
                DataRow row = namelistEntity.PropertyDt.Rows[i];
                string propertyName = row[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
                if (examineeDictionary.ContainsKey(propertyName))
                {
                    string propertyValue = examineeDictionary[propertyName];

                    PropertyValueAlertGetter getter = new PropertyValueAlertGetter(row);
                    string alert = getter.GetAlert(propertyValue);

                    if (alert.Length > 0)
                    {
                        if (ret.Length > 0) ret += Environment.NewLine;
                        ret += alert;
                    }
                }
            }

            // An empty result is returned unchanged, and only a non-empty result gets the header.
            if (ret.Length == 0)
            {
            }
            else
            {
                ret = "以下の情報が不正です。" + Environment.NewLine + Environment.NewLine + ret;
            }

            return ret;
        }

        /// <summary>
        /// ファイルからの読込時における上書きアラートを返す
        /// </summary>
        /// <param name="importNamelistDt"></param>
        /// <param name="namelistEntity"></param>
        /// <returns></returns>
        public static string GetOverwriteAlert_ImportFile(DataTable importNamelistDt, NamelistEntity namelistEntity)
        {
            // キー項目を文字列に変換する。（全角→半角、小文字→大文字）
            KeyValueNarrowConvertor.ConvertDt(ref importNamelistDt, namelistEntity);// 受験者List

            // 重複している受験者のアラート文を生成して返す
            string keyValueText = new OverwriteAlertGetter().GetAlert(namelistEntity, importNamelistDt);
            // The header here uses literal "\n" breaks, while the registration alerts use
            // Environment.NewLine. importNamelistDt was normalized in place by ConvertDt just
            // above, before OverwriteAlertGetter compared it with the roster.
            if (keyValueText.Length > 0) keyValueText = "以下の情報は既に登録されています。\n上書きしてもよろしいですか。\n\n" + keyValueText;
            return keyValueText;
        }

        /// <summary>
        /// ファイルの出力
        /// </summary>
        /// <param name="namelistEntity"></param>
        /// <param name="filePath"></param>
        public static void OutputFile(NamelistEntity namelistEntity, string filePath)
        {
            // Works on a copy without the ID columns, so the entity's DisplayNamelistDt keeps its
            // schema.
            DataTable outputBaseDt = CreateOutputDt(namelistEntity);

            // The copy is disposed once writing ends, whichever branch ran.
            using (DataTable outputDt = outputBaseDt)
            {
                // The match is on the exact extension string and is case-sensitive. A path ending
                // in ".CSV" or with no extension reaches the default branch and throws
                // ArgumentOutOfRangeException.
                switch (Path.GetExtension(filePath))
                {
                    case ".csv":
                        // CSV出力
                        OutputData.OutputCSV(filePath, outputDt, ",", true);
                        break;
                    // ".xls" and ".xlsx" go through the same OutputExcel call with identical
                    // arguments.
                    case ".xls":
                        OutputData.OutputExcel(filePath, outputDt, null, true);
                        break;
                    case ".xlsx":
                        OutputData.OutputExcel(filePath, outputDt, null, true);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private static DataTable CreateOutputDt(NamelistEntity namelistEntity)
        {
            // DataTable.Copy duplicates both schema and rows, so removing columns below leaves the
            // source table untouched.
            DataTable outputDt = namelistEntity.DisplayNamelistDt.Copy();
            // Columns.Remove throws ArgumentException if the display table has no column with this
            // name, so DisplayNamelistDt must carry both ID columns.
            outputDt.Columns.Remove(NamelistEntity.GetColumnName_namelist_NAMELISTID());
            outputDt.Columns.Remove(NamelistEntity.GetColumnName_namelist_PARENTID());

            return outputDt;
        }

        /// <summary>
        /// プロパティのみのテーブルを生成し、返す
        /// </summary>
        /// <returns></returns>
        public static DataTable GetEmptyPropertyDt(string connectionString, DBType dbType)
        {
            DataTable propertyDt = null;
            using (NameList dao = new NameList(connectionString, dbType))
            {
                // Filters on parent ID -1, so the result has the property table's columns and
                // holds rows only if some property is stored under parent -1.
                propertyDt = dao.GetNAMELISTPROPERTY(NamelistEntity.GetColumnName_property_PARENTID() + " = -1");
            }
            return propertyDt;
        }

        /// <summary>
        /// Registers one examinee. Properties get IDs first, then the new examinee gets its
        /// namelist row, display row and one attribute per property. The namelist and attribute
        /// tables are pushed in that order.
        /// </summary>
        public static void AddExaminee(Dictionary<string, string> examineeDictionary, ref NamelistEntity namelistEntity)
        {
            // キー項目を文字列に変換する。（全角→半角、小文字→大文字）
            KeyValueNarrowConvertor.ConvertExamineeDictionary(ref examineeDictionary, namelistEntity);

            // Properties are given IDs before anything else, because the loop further down casts
            // each PROPERTYID to long and would fail on DBNull.
            using (NameList dao = new NameList(namelistEntity.ConnectionString, namelistEntity.DbType))
            {
                // 未登録だったプロパティの登録
                registUnregisteredProperties(dao, ref namelistEntity);

                // ID
                long namelistMaxID = dao.GetMaxIDNameList();
                // The new examinee ID is the stored maximum plus one. For example, a maximum of 41
                // gives 42.
                long maxID = namelistMaxID + 1;

                // DisplayNamelistの更新
                DataRow drDisplayNamelistDisplayNamelist = namelistEntity.DisplayNamelistDt.NewRow();
                // The display row gets the new ID and the roster's parent ID. It then takes every
                // dictionary value whose key matches a column name, and other columns keep their
                // defaults.
                drDisplayNamelistDisplayNamelist[NamelistEntity.GetColumnName_displayDt_Id()] = maxID;
                drDisplayNamelistDisplayNamelist[NamelistEntity.GetColumnName_displayDt_Parent()] = namelistEntity.ParentID;

                foreach (DataColumn colName in namelistEntity.DisplayNamelistDt.Columns)
                {
                    string name = colName.ColumnName;
                    if (examineeDictionary.ContainsKey(name))
                    {
                        drDisplayNamelistDisplayNamelist[name] = examineeDictionary[name];
                    }
                }

                namelistEntity.DisplayNamelistDt.Rows.Add(drDisplayNamelistDisplayNamelist);

                // Namelistへの反映
                namelistEntity.AddRow_NamelistDt(maxID, namelistEntity.ParentID);

                // 属性情報の更新
                long attributeMaxID = dao.GetMaxIDAttribute();
                // Attribute IDs run consecutively from the stored maximum plus one. For example, a
                // maximum of 100 with three properties gives 101, 102 and 103.
                long id = attributeMaxID + 1;
                for (int i = 0; i < namelistEntity.PropertyDt.Rows.Count; i++)
                {
                    DataRow row = namelistEntity.PropertyDt.Rows[i];
                    string propertyName = row[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
                    long propertyID = (long)row[NamelistEntity.GetColumnName_property_PROPERTYID()];

                    // Needs a dictionary entry for every property, otherwise the indexer throws
                    // KeyNotFoundException.
                    namelistEntity.AddRow_AttributeDt(id, maxID, propertyID, examineeDictionary[propertyName]);

                    id++;
                }

                // データベースの更新
                dao.UpdateNAMELIST(namelistEntity.NamelistDt);
                // The attribute rows reference the examinee ID whose namelist row was pushed just
                // before.
                dao.UpdateNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
            }
        }

        public static void RegistUnregisteredProperties(string connectionString, ref NamelistEntity namelistEntity)
        {
            // 未登録だったプロパティの登録
            using (NameList dao = new NameList(namelistEntity.ConnectionString, namelistEntity.DbType))
            {
                // Opens a DAO from the entity's own ConnectionString and DbType, then delegates to
                // the private overload.
                registUnregisteredProperties(dao, ref namelistEntity);
            }
        }

        /// <summary>
        /// Gives every property row whose ID is DBNull a fresh ID. IDs count up from the stored
        /// maximum, so a maximum of 7 with two unnumbered rows gives 8 and 9. The property table is
        /// pushed only when at least one ID was assigned.
        /// </summary>
        private static void registUnregisteredProperties(NameList dao, ref NamelistEntity namelistEntity)
        {
            bool isExecuteUpdate = false;

            long propertyMaxID = dao.GetMaxIDProperty();
            long propertyId = propertyMaxID + 1;
            foreach (DataRow row in namelistEntity.PropertyDt.Rows)
            {
                if (row[NamelistEntity.GetColumnName_property_PROPERTYID()] is DBNull)
                {
                    isExecuteUpdate = true;
                    row[NamelistEntity.GetColumnName_property_PROPERTYID()] = propertyId;
                    propertyId++;
                }
            }

            // Skips the database round trip when every property already had an ID.
            if (isExecuteUpdate == true)
            {
                dao.UpdateNAMELISTPROPERTY(namelistEntity.PropertyDt);
            }
        }

        /// <summary>
        /// 受験者の編集
        /// </summary>
        /// <param name="examineeID"></param>
        /// <param name="examineeDictionary"></param>
        /// <param name="namelistEntity"></param>
        public static void EditExaminee(long examineeID, Dictionary<string, string> examineeDictionary, ref NamelistEntity namelistEntity)
        {
            // キー項目を文字列に変換する。（全角→半角、小文字→大文字）
            KeyValueNarrowConvertor.ConvertExamineeDictionary(ref examineeDictionary, namelistEntity);

            // Select returns an empty array when the examinee is not in the display table, and
            // indexing [0] then throws IndexOutOfRangeException.
            DataRow displayNamelistDr = namelistEntity.DisplayNamelistDt.Select(NamelistEntity.GetColumnName_displayDt_Id() + " = " + examineeID.ToString())[0];

            for (int i = 0; i < namelistEntity.PropertyDt.Rows.Count; i++)
            {
                DataRow row = namelistEntity.PropertyDt.Rows[i];
                string propertyName = row[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
                long propertyId = (long)row[NamelistEntity.GetColumnName_property_PROPERTYID()];

                // Looks up the single attribute row for this examinee and property. The filter is
                // built from the two numeric IDs.
                DataRow[] attributeDr = namelistEntity.AttributeDt.Select(
                    NamelistEntity.GetColumnName_attribute_NAMELISTID() + " = " + examineeID.ToString()
                    + " AND " + NamelistEntity.GetColumnName_attribute_NAMELISTPROPERTYID() + " = " + propertyId.ToString());

                if (examineeDictionary.ContainsKey(propertyName))
                {
                    // Throws IndexOutOfRangeException if the examinee has no attribute row for
                    // this property.
                    attributeDr[0][NamelistEntity.GetColumnName_attribute_VALUE()] = examineeDictionary[propertyName];
                    displayNamelistDr[propertyName] = examineeDictionary[propertyName];
                }
                else
                {
                    // A property missing from the dictionary blanks only the display cell, and the
                    // stored attribute value stays as it was.
                    displayNamelistDr[propertyName] = "";
                }
            }

            using (NameList dao = new NameList(namelistEntity.ConnectionString, namelistEntity.DbType))
            {
                // Only AttributeDt is saved, and the display table changes exist in memory only.
                dao.UpdateNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
            }
        }

        /// <summary>
        /// 受験者の削除
        /// </summary>
        /// <param name="examineeID"></param>
        /// <param name="namelistEntity"></param>
        public static void RemoveExaminee(long examineeID, ref NamelistEntity namelistEntity)
        {
            // DataRow.Delete marks loaded rows as Deleted instead of removing them, so the DAO
            // delete calls below still receive them in the tables. Rows still in the Added state
            // vanish at once.
            DataRow[] namelistDrs = namelistEntity.NamelistDt.Select(NamelistEntity.GetColumnName_namelist_NAMELISTID() + " = " + examineeID.ToString());
            foreach (DataRow dr in namelistDrs)
            {
                dr.Delete();
            }

            DataRow[] attributeDrs = namelistEntity.AttributeDt.Select(NamelistEntity.GetColumnName_attribute_NAMELISTID() + " = " + examineeID.ToString());
            foreach (DataRow dr in attributeDrs)
            {
                dr.Delete();
            }

            using (NameList dao = new NameList(namelistEntity.ConnectionString, namelistEntity.DbType))
            {
                dao.DeleteNAMELIST(namelistEntity.NamelistDt);
                dao.DeleteNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
            }

            // Display rows are removed outright after the database calls, since this table is not
            // saved through the DAO.
            DataRow[] drs = namelistEntity.DisplayNamelistDt.Select(NamelistEntity.GetColumnName_displayDt_Id() + " = " + examineeID.ToString());
            foreach(DataRow dr in drs)
            {
                namelistEntity.DisplayNamelistDt.Rows.Remove(dr);
            }
        }

        /// <summary>
        /// 受験者の削除(複数)
        /// </summary>
        /// <param name="examineeIdList"></param>
        /// <param name="namelistEntity"></param>
        public static void RemoveExaminee(List<long> examineeIdList, ref NamelistEntity namelistEntity)
        {
            // Marks namelist and attribute rows for every ID first, so one DAO session deletes
            // them all together. An empty list still opens the DAO and passes the unchanged
            // tables.
            foreach (var examineeId in examineeIdList)
            {
                DataRow[] namelistDrs =  namelistEntity.NamelistDt.Select(NamelistEntity.GetColumnName_namelist_NAMELISTID() + " = " + examineeId.ToString());
                foreach(DataRow dr in namelistDrs)
                {
                    dr.Delete();
                }

                DataRow[] attributeDrs = namelistEntity.AttributeDt.Select(NamelistEntity.GetColumnName_attribute_NAMELISTID() + " = " + examineeId.ToString());
                foreach (DataRow dr in attributeDrs)
                {
                    dr.Delete();
                }
            }

            using (NameList dao = new NameList(namelistEntity.ConnectionString, namelistEntity.DbType))
            {
                dao.DeleteNAMELIST(namelistEntity.NamelistDt);
                dao.DeleteNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
            }

            // Display rows are dropped per ID once the database deletes have been issued.
            foreach (var examineeId in examineeIdList)
            {
                DataRow[] drs = namelistEntity.DisplayNamelistDt.Select(NamelistEntity.GetColumnName_displayDt_Id() + " = " + examineeId.ToString());
                foreach (DataRow dr in drs)
                {
                    namelistEntity.DisplayNamelistDt.Rows.Remove(dr);
                }
            }
        }

        /// <summary>
        /// プロパティ設定。プロパティ名が空の行があるかどうかチェックする
        /// </summary>
        /// <returns></returns>
        public static bool CheckExistsEmptyProperty(DataTable table)
        {
            foreach (DataRow dr in table.Rows)
            {
                // A DBNull cell turns into an empty string through ToString, so a missing name
                // also counts as empty.
                string propertyName = dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString().Trim();

                if (propertyName == null || propertyName.Length == 0)
                {
                    // Stops at the first empty name found.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// プロパティ設定。プロパティ名に特殊文字を含んでいないかチェックする。
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static bool CheckInvalidCharPropertyName(DataTable table)
        {
            foreach (DataRow dr in table.Rows)
            {
                string propertyName = dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString().Trim();

                // Returns true as soon as one trimmed name fails SpecialCharacterChecker. An empty
                // table returns false.
                if (SpecialCharacterChecker.ExistSpecialCharacter(propertyName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// プロパティ設定。入力された名前に重複がないかチェックする。
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static bool CheckDuplicationPropertyName(DataTable table)
        {
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Reads the column by the literal name "propertyName" instead of through the
                // NamelistEntity accessor.
                string propertyNameTmp = table.Rows[i]["propertyName"].ToString().Trim();

                // Single quotes are doubled for the filter expression, so O'Neil becomes
                // 'O''Neil'. The filter compares against stored values, so names that differ only
                // by outer spaces match only after TrimBlankFromPropertyName has run. CurrentRows
                // leaves deleted rows out of the count.
                using (DataView dataView = new DataView(table, "propertyName = '" + propertyNameTmp.Replace("'", "''") + "'", "", DataViewRowState.CurrentRows))
                {
                    // A count above one means another current row shares this name.
                    if (dataView.Count > 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// プロパティ設定。プロパティ名の左右のスペースを削除する。
        /// </summary>
        /// <param name="table"></param>
        public static void TrimBlankFromPropertyName(ref DataTable table)
        {
            foreach (DataRow dr in table.Rows)
            {
                // Writes each trimmed name back into the same cell. A DBNull cell becomes an empty
                // string.
                dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString().Trim();
            }
        }

        /// <summary>
        /// プロパティ設定。プロパティを保存するときのアラート文を返す。
        /// </summary>
        /// <param name="propertyDt"></param>
        /// <param name="namelistEntity"></param>
        /// <returns></returns>
        public static string GetAlert_RegistProperty(DataTable propertyDt, NamelistEntity namelistEntity)
        {
            foreach (DataRow dr in propertyDt.Rows)
            {
                long propertyID = 0;
                if (dr[NamelistEntity.GetColumnName_property_PROPERTYID()] is DBNull == false)
                {
                    long.TryParse(dr[NamelistEntity.GetColumnName_property_PROPERTYID()].ToString(), out propertyID);
                }
                string propertyName = dr[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
            }
            // Returns an empty string for any input.
            return "";
        }

        /// <summary>
        /// プロパティ・受験者の追加
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="namelistEntity"></param>
        public static void AddNamelistProperty(string propertyName, ref NamelistEntity namelistEntity)
        {
            using (NameList dao = new NameList(namelistEntity.ConnectionString, namelistEntity.DbType))
            {
                // Adds one property, gives every existing examinee an empty value for it, and adds
                // a display column for it. The property table and attribute table are then pushed.
                // The new property ID is the stored maximum plus one.
                long propMaxIndex = dao.GetMaxIDProperty();
                long propertyID = propMaxIndex + 1;

                DataRow propertyDr = namelistEntity.PropertyDt.NewRow();
                propertyDr[NamelistEntity.GetColumnName_property_PROPERTYID()] = propertyID;
                propertyDr[NamelistEntity.GetColumnName_property_PARENTID()] = namelistEntity.ParentID;
                // Flag columns receive the string "False" from bool.ToString, and the digit limits
                // default to 0.
                propertyDr[NamelistEntity.GetColumnName_property_checkDigit()] = false.ToString();
                propertyDr[NamelistEntity.GetColumnName_property_checkFormat()] = false.ToString();
                propertyDr[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
                propertyDr[NamelistEntity.GetColumnName_property_maximumDigit()] = 0;
                propertyDr[NamelistEntity.GetColumnName_property_format()] = "";
                propertyDr[NamelistEntity.GetColumnName_property_ISKEY()] = false.ToString();
                propertyDr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = propertyName;
                propertyDr[NamelistEntity.GetColumnName_property_propertyType()] = 1; // 入力項目
                namelistEntity.PropertyDt.Rows.Add(propertyDr);

                // 属性情報の更新
                long attrMaxIndex = dao.GetMaxIDAttribute();
                long attributeID = attrMaxIndex + 1;
                // Each existing examinee gets an empty attribute with consecutive IDs. For
                // example, an attribute maximum of 50 with three examinees gives 51, 52 and 53.
                foreach (DataRow namelistDr in namelistEntity.NamelistDt.Rows)
                {
                    long namelistID = (long)namelistDr[NamelistEntity.GetColumnName_namelist_NAMELISTID()];
                    namelistEntity.AddRow_AttributeDt(attributeID, namelistID, propertyID, "");
                    attributeID++;
                }

                // displayNamelistに列を追加
                if (namelistEntity.DisplayNamelistDt.Columns.Contains(propertyName) == false)
                {
                    // Adding only when absent avoids the DuplicateNameException that Columns.Add
                    // throws for an existing name.
                    namelistEntity.DisplayNamelistDt.Columns.Add(propertyName);
                }

                // データベースの更新
                dao.UpdateNAMELISTPROPERTY(namelistEntity.PropertyDt);
                // Property rows are pushed before the attribute rows that refer to their IDs.
                dao.UpdateNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
            }
        }

        /// <summary>
        /// プロパティ・受験者の追加
        /// </summary>
        /// <param name="propertyNameList"></param>
        /// <param name="namelistEntity"></param>
        public static void AddNamelistProperty(List<string> propertyNameList, ref NamelistEntity namelistEntity)
        {
            using (NameList dao = new NameList(namelistEntity.ConnectionString, namelistEntity.DbType))
            {
                // Both maxima are read once and then counted up locally, so IDs stay distinct
                // across the whole list. For example, with property maximum 9, attribute maximum
                // 20 and two examinees, names X and Y give X=10 with attributes 21 and 22, and
                // Y=11 with attributes 23 and 24.
                long propMaxIndex = dao.GetMaxIDProperty();
                long propertyID = propMaxIndex + 1;

                long attrMaxIndex = dao.GetMaxIDAttribute();
                long attributeID = attrMaxIndex + 1;

                for (int i = 0; i < propertyNameList.Count; i++)
                {
                    string propertyName = propertyNameList[i];
                    DataRow propertyDr = namelistEntity.PropertyDt.NewRow();
                    propertyDr[NamelistEntity.GetColumnName_property_PROPERTYID()] = propertyID;
                    propertyDr[NamelistEntity.GetColumnName_property_PARENTID()] = namelistEntity.ParentID;
                    propertyDr[NamelistEntity.GetColumnName_property_checkDigit()] = false.ToString();
                    propertyDr[NamelistEntity.GetColumnName_property_checkFormat()] = false.ToString();
                    propertyDr[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
                    propertyDr[NamelistEntity.GetColumnName_property_maximumDigit()] = 0;
                    propertyDr[NamelistEntity.GetColumnName_property_format()] = "";
                    propertyDr[NamelistEntity.GetColumnName_property_ISKEY()] = false.ToString();
                    propertyDr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = propertyName;
                    propertyDr[NamelistEntity.GetColumnName_property_propertyType()] = 1; // 入力項目
                    namelistEntity.PropertyDt.Rows.Add(propertyDr);

                    // 属性情報の更新
                    foreach (DataRow namelistDr in namelistEntity.NamelistDt.Rows)
                    {
                        long namelistID = (long)namelistDr[NamelistEntity.GetColumnName_namelist_NAMELISTID()];
                        namelistEntity.AddRow_AttributeDt(attributeID, namelistID, propertyID, "");
                        attributeID++;
                    }

                    // displayNamelistに列を追加
                    if (namelistEntity.DisplayNamelistDt.Columns.Contains(propertyName) == false)
                    {
                        namelistEntity.DisplayNamelistDt.Columns.Add(propertyName);
                    }

                    // Incremented once per name, after that name's attributes are written.
                    propertyID++;
                }

                // データベースの更新
                dao.UpdateNAMELISTPROPERTY(namelistEntity.PropertyDt);
                dao.UpdateNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
            }
        }

        /// <summary>
        /// プロパティの編集
        /// </summary>
        /// <param name="propertyDictionary"></param>
        /// <param name="namelistEntity"></param>
        public static void EditNamelistProperty(Dictionary<long, string> propertyDictionary, ref NamelistEntity namelistEntity)
        {
            foreach (long propertyID in propertyDictionary.Keys)
            {
                // Each dictionary key is a property ID and each value is the new name. If an ID is
                // not found, Select returns nothing and [0] throws.
                DataRow[] propertyDr = namelistEntity.PropertyDt.Select(NamelistEntity.GetColumnName_property_PROPERTYID() + " = " + propertyID.ToString());

                string oldPropertyName = propertyDr[0][NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
                string newPropertyName = propertyDictionary[propertyID];

                propertyDr[0][NamelistEntity.GetColumnName_property_PROPERTYNAME()] = newPropertyName;

                // Columns[oldPropertyName] is null when the display table lacks that column, and
                // renaming onto a name already in use throws DuplicateNameException. Renamed
                // properties are saved, but the display table is changed only in memory.
                namelistEntity.DisplayNamelistDt.Columns[oldPropertyName].ColumnName = newPropertyName;
            }

            using (NameList dao = new NameList(namelistEntity.ConnectionString, namelistEntity.DbType))
            {
                dao.UpdateNAMELISTPROPERTY(namelistEntity.PropertyDt);
            }
        }

        /// <summary>
        /// プロパティ・受験者の削除
        /// </summary>
        /// <param name="namelistPropertyIDList"></param>
        /// <param name="namelistEntity"></param>
        public static void RemoveNamelistProperty(List<long> namelistPropertyIDList, ref NamelistEntity namelistEntity)
        {
            // For each ID, this removes the display column, marks the property's attributes as
            // deleted, and then deletes the property row. Both tables are pushed once at the end.
            using (NameList dao = new NameList(namelistEntity.ConnectionString, namelistEntity.DbType))
            {
                foreach (long namelistPropertyId in namelistPropertyIDList)
                {
                    // プロパティのテーブルからプロパティを削除
                    DataRow[] propertyDr = namelistEntity.PropertyDt.Select(NamelistEntity.GetColumnName_property_PROPERTYID() + " = " + namelistPropertyId.ToString());
                    // The name is read before the row is deleted, because a deleted row's current
                    // values can no longer be read.
                    string propertyName = propertyDr[0][NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();

                    // displayNamelistDtから列を削除
                    namelistEntity.DisplayNamelistDt.Columns.Remove(propertyName);

                    // 属性テーブルから属性を削除
                    DataRow[] attributeDr = namelistEntity.AttributeDt.Select(NamelistEntity.GetColumnName_attribute_NAMELISTPROPERTYID() + " = " + namelistPropertyId.ToString());
                    // Every attribute of this property is marked deleted across all examinees.
                    foreach (DataRow dr in attributeDr)
                    {
                        dr.Delete();
                    }

                    propertyDr[0].Delete();
                }

                // データベースの更新
                dao.UpdateNAMELISTPROPERTY(namelistEntity.PropertyDt);
                // Attributes are saved after properties, within the same DAO session.
                dao.UpdateNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
            }
        }

        /// <summary>
        /// 指定されたファイルから受験者名簿を登録、上書きする。
        /// </summary>
        /// <param name="addNamelistItemDt"></param>
        /// <param name="overwrites"></param>
        /// <param name="namelistEntity"></param>
        /// <param name="propertyDt"></param>
        public static void ImportNamelistFromFile(DataTable addNamelistItemDt, bool overwrites, ref NamelistEntity namelistEntity, DataTable propertyDt = null)
        {
            // キー項目を文字列に変換する。（全角→半角、小文字→大文字）
            KeyValueNarrowConvertor.ConvertDt(ref addNamelistItemDt, namelistEntity);

            // Import steps: first give unnumbered properties IDs, then align the property set with
            // the file. After that, add file rows whose key values match no display row, or
            // overwrite the first match when overwrites is true. Finally push the namelist and
            // attribute tables.
            using (NameList dao = new NameList(namelistEntity.ConnectionString, namelistEntity.DbType))
            {
                // 未登録だったプロパティの登録
                registUnregisteredProperties(dao, ref namelistEntity);

                // プロパティの追加
                if (propertyDt == null)
                {
                    // Without a property table, every file column whose name contains the fixed
                    // marker text and is not yet a property becomes a new property. Otherwise the
                    // roster's properties are renamed, removed or added to match propertyDt.
                    addNamelistPropertyFromFile(dao, addNamelistItemDt, ref namelistEntity);
                }
                else
                {
                    registNamelitPropertyFromFile(propertyDt, ref namelistEntity, dao, ref addNamelistItemDt);
                }

                // ID
                long namelistMaxID = dao.GetMaxIDNameList();
                // Examinee and attribute IDs are read after the property helpers have pushed their
                // attributes, so the new IDs start above those.
                long maxID = namelistMaxID + 1;
                long attributeMaxID = dao.GetMaxIDAttribute();
                long attributeID = attributeMaxID + 1;

                foreach (DataRow importItemDr in addNamelistItemDt.Rows)
                {
                    // キー項目の名前と値のリスト
                    List<string> keyValueList = NamelistEntity.GetKeyValueList(importItemDr, namelistEntity);

                    // 受験者の候補
                    DataRow[] candidateDr = namelistEntity.SelectDataRowsFromDisplayNamelistDtByKeyValueList(keyValueList);
                    // 受験者リストに登録されていなければ
                    if (candidateDr.Length == 0)
                    {
                        // The file row matched no existing examinee, so it gets a new namelist row
                        // with the current maxID.
                        namelistEntity.AddRow_NamelistDt(maxID, namelistEntity.ParentID);

                        // ID
                        importItemDr[NamelistEntity.GetColumnName_displayDt_Id()] = maxID;
                        // The ID and parent are written back into the file row, so
                        // addNamelistItemDt must have both display ID columns.
                        importItemDr[NamelistEntity.GetColumnName_displayDt_Parent()] = namelistEntity.ParentID;

                        // DisplayNamelistの更新
                        DataRow drDisplayNamelistDisplayNamelist = namelistEntity.DisplayNamelistDt.NewRow();

                        // Display columns the file lacks are set to an empty string.
                        foreach (DataColumn colDisplayNamelist in namelistEntity.DisplayNamelistDt.Columns)
                        {
                            if (addNamelistItemDt.Columns.Contains(colDisplayNamelist.ColumnName) == true)
                            {
                                drDisplayNamelistDisplayNamelist[colDisplayNamelist] = importItemDr[colDisplayNamelist.ColumnName];
                            }
                            else
                            {
                                drDisplayNamelistDisplayNamelist[colDisplayNamelist] = "";
                            }
                        }

                        namelistEntity.DisplayNamelistDt.Rows.Add(drDisplayNamelistDisplayNamelist);

                        // 属性情報の更新
                        foreach (DataRow propertyDr in namelistEntity.PropertyDt.Rows)
                        {
                            long propID = (long)propertyDr[NamelistEntity.GetColumnName_property_PROPERTYID()];
                            string name = propertyDr[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString().Trim();
                            // Properties that have no column in the file get an empty attribute
                            // value.
                            if (addNamelistItemDt.Columns.Contains(name))
                            {
                                namelistEntity.AddRow_AttributeDt(attributeID, maxID, propID, importItemDr[name]);
                            }
                            else
                            {
                                namelistEntity.AddRow_AttributeDt(attributeID, maxID, propID, "");
                            }

                            attributeID++;
                        }

                        // One ID per added row. For example, a stored maximum of 200 with three
                        // new file rows gives 201, 202 and 203.
                        maxID++;
                    }
                    else// 受験者リストに登録されていたら
                    {
                        // When overwrites is false, matched examinees are left untouched and the
                        // row is skipped.
                        if(overwrites == true)// 上書き
                        {
                            // Only the first matching display row is updated, even if several
                            // match.
                            long namelistId = (long)candidateDr[0][NamelistEntity.GetColumnName_displayDt_Id()];
                            // 属性情報の更新
                            foreach (DataRow propertyDr in namelistEntity.PropertyDt.Rows)
                            {
                                long propID = (long)propertyDr[NamelistEntity.GetColumnName_property_PROPERTYID()];
                                string name = propertyDr[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString().Trim();

                                // Values here are trimmed, and properties missing from the file
                                // overwrite the old value with an empty string. New rows above
                                // store file values untrimmed.
                                string value = "";
                                if (addNamelistItemDt.Columns.Contains(name))
                                {
                                    value = importItemDr[name].ToString().Trim();
                                }

                                // 受験者の属性情報を編集する
                                DataRow attributeDr = namelistEntity.AttributeDt.AsEnumerable().Where(d => d.Field<long>(NamelistEntity.GetColumnName_attribute_NAMELISTID()) == namelistId
                                && d.Field<long>(NamelistEntity.GetColumnName_attribute_NAMELISTPROPERTYID()) == propID).FirstOrDefault();
                                // If no attribute row exists for the pair, only the display cell
                                // below is changed.
                                if (attributeDr != null)
                                {
                                    attributeDr[NamelistEntity.GetColumnName_attribute_VALUE()] = value;
                                }

                                // DisplayNamelistDtを編集する
                                candidateDr[0][name] = value;
                            }
                        }
                    }
                }

                // データベースの更新
                dao.UpdateNAMELIST(namelistEntity.NamelistDt);
                // The property table was already pushed by the helper calls, so only the namelist
                // and attribute tables are saved here.
                dao.UpdateNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
            }
        }

        /// <summary>
        /// The first row of importPropertyDt maps existing property names, used as its column
        /// names, to the names wanted after import. Marker-named columns in that row supply names
        /// for new properties.
        /// </summary>
        private static void registNamelitPropertyFromFile(DataTable importPropertyDt, ref NamelistEntity namelistEntity, NameList dao, ref DataTable addNamelistItemDt)
        {
            // Rows[0] throws when importPropertyDt has no rows.
            DataRow propertyDr = importPropertyDt.Rows[0];
            Dictionary<string, string> updatedPropertyName = new Dictionary<string, string>();
            int serialNumber = 0;

            // 古いプロパティの削除・名前の変更
            for (int i = namelistEntity.PropertyDt.Rows.Count - 1; i >= 0; i--)
            {
                // Runs backwards because Delete removes rows in the Added state from the
                // collection at once. Going backwards keeps the indices of unvisited rows valid.
                DataRow row = namelistEntity.PropertyDt.Rows[i];
                string oldPropertyName = row[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();

                if (importPropertyDt.Columns.Contains(oldPropertyName))
                {
                    // The trimmed value under the old name in the mapping row is the name this
                    // property should carry after import.
                    string newPropertyName = propertyDr[oldPropertyName].ToString().Trim();

                    if (oldPropertyName != newPropertyName)
                    {
                        // Renames go through unused numeric names first, so swaps do not collide.
                        // For example, with A→B and B→A, B is first renamed to "0" and A to "1",
                        // and the loop below then renames "0" to A and "1" to B. serialNumber is
                        // never reset, and the while loop skips numbers already used as column
                        // names, including ones assigned earlier in this loop.
                        while (namelistEntity.DisplayNamelistDt.Columns.Contains(serialNumber.ToString()))
                        {
                            serialNumber++;
                        }

                        row[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = newPropertyName;
                        // The display table and the import table must both have a column named
                        // oldPropertyName, otherwise Columns[...] is null and the rename throws.
                        namelistEntity.DisplayNamelistDt.Columns[oldPropertyName].ColumnName = serialNumber.ToString();
                        addNamelistItemDt.Columns[oldPropertyName].ColumnName = serialNumber.ToString();
                        updatedPropertyName.Add(serialNumber.ToString(), newPropertyName);
                    }
                }
                else
                {
                    // 属性テーブルから属性を削除
                    DataRow[] attributeDr = namelistEntity.AttributeDt.Select(NamelistEntity.GetColumnName_attribute_NAMELISTPROPERTYID() + " = " + row[NamelistEntity.GetColumnName_property_PROPERTYID()].ToString());
                    // A property with no column in importPropertyDt is removed: its attributes,
                    // its row and its display column.
                    foreach (DataRow dr in attributeDr)
                    {
                        dr.Delete();
                    }

                    row.Delete();
                    // Columns.Remove throws ArgumentException if the display table has no column
                    // with this name.
                    namelistEntity.DisplayNamelistDt.Columns.Remove(oldPropertyName);
                }
            }

            foreach (string s in updatedPropertyName.Keys)
            {
                // Second pass: each temporary numeric column gets its final property name in both
                // tables.
                namelistEntity.DisplayNamelistDt.Columns[s].ColumnName = updatedPropertyName[s];
                addNamelistItemDt.Columns[s].ColumnName = updatedPropertyName[s];
            }

            // The maxima come from the database, since the deletions above have not been pushed
            // yet.
            long propMaxIndex = dao.GetMaxIDProperty();
            long propertyID = propMaxIndex + 1;
            long attrMaxIndex = dao.GetMaxIDAttribute();
            long attributeID = attrMaxIndex + 1;

            // 新しいプロパティの登録
            foreach (DataColumn colPropertyDr in importPropertyDt.Columns)
            {
                string name = colPropertyDr.ColumnName;
                // Only mapping columns whose name contains the fixed marker text can introduce new
                // properties, and only when their trimmed value is non-empty.
                if(name.Contains("属性"))
                {
                    string newPropertyName = propertyDr[name].ToString().Trim();

                    if (newPropertyName.Length > 0)
                    {
                        // 新しい列名が名簿に存在していなければ、追加する
                        if (namelistEntity.CheckExistsProperty(newPropertyName) == false)
                        {
                            // Only names that CheckExistsProperty reports as absent get a row
                            // here. New rows take the same defaults as AddNamelistProperty, with
                            // type 1 and the flags set to "False".
                            DataRow insertPropertyDr = namelistEntity.PropertyDt.NewRow();
                            insertPropertyDr[NamelistEntity.GetColumnName_property_PROPERTYID()] = propertyID;
                            insertPropertyDr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = newPropertyName;
                            insertPropertyDr[NamelistEntity.GetColumnName_property_PARENTID()] = namelistEntity.ParentID;
                            insertPropertyDr[NamelistEntity.GetColumnName_property_propertyType()] = 1;
                            insertPropertyDr[NamelistEntity.GetColumnName_property_ISKEY()] = false.ToString();
                            insertPropertyDr[NamelistEntity.GetColumnName_property_checkDigit()] = false.ToString();
                            insertPropertyDr[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
                            insertPropertyDr[NamelistEntity.GetColumnName_property_maximumDigit()] = 0;
                            insertPropertyDr[NamelistEntity.GetColumnName_property_checkFormat()] = false.ToString();
                            insertPropertyDr[NamelistEntity.GetColumnName_property_format()] = "";

                            namelistEntity.PropertyDt.Rows.Add(insertPropertyDr);
                            namelistEntity.DisplayNamelistDt.Columns.Add(newPropertyName, typeof(string));
                            // The import column is renamed from its marker name to the new
                            // property name, so the import loop finds the values under that name.
                            addNamelistItemDt.Columns[name].ColumnName = newPropertyName;

                            // 属性情報の更新
                            foreach (DataRow namelistDr in namelistEntity.NamelistDt.Rows)
                            {
                                // Attributes are created only for examinees already in NamelistDt.
                                // New examinees from the file get theirs in the import loop.
                                long namelistID = (long)namelistDr[NamelistEntity.GetColumnName_namelist_NAMELISTID()];
                                namelistEntity.AddRow_AttributeDt(attributeID, namelistID, propertyID, "");
                                attributeID++;
                            }

                            propertyID++;
                        }
                    }
                }
            }

            // Pushes the property changes, including deletions, before the attributes that refer
            // to them.
            dao.UpdateNAMELISTPROPERTY(namelistEntity.PropertyDt);
            dao.UpdateNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
        }

        private static void addNamelistPropertyFromFile(NameList dao, DataTable addNamelistItemDt, ref NamelistEntity namelistEntity)
        {
            // Every import column whose name contains the fixed marker text and is not yet a
            // property becomes a new property, named after the column itself. Other unknown
            // columns are ignored here.
            long propMaxIndex = dao.GetMaxIDProperty();
            long propertyID = propMaxIndex + 1;
            long attrMaxIndex = dao.GetMaxIDAttribute();
            long attributeID = attrMaxIndex + 1;

            foreach (DataColumn dc in addNamelistItemDt.Columns)
            {
                string propertyName = dc.ColumnName;
                if (propertyName.Contains("属性"))
                {
                    // 入力されたプロパティが名簿に存在していなければ、追加する
                    if (namelistEntity.CheckExistsProperty(propertyName) == false)
                    {
                        DataRow propertyDr = namelistEntity.PropertyDt.NewRow();
                        propertyDr[NamelistEntity.GetColumnName_property_PROPERTYID()] = propertyID;
                        propertyDr[NamelistEntity.GetColumnName_property_PROPERTYNAME()] = propertyName;
                        propertyDr[NamelistEntity.GetColumnName_property_PARENTID()] = namelistEntity.ParentID;
                        propertyDr[NamelistEntity.GetColumnName_property_propertyType()] = 1;
                        propertyDr[NamelistEntity.GetColumnName_property_ISKEY()] = false.ToString();
                        propertyDr[NamelistEntity.GetColumnName_property_checkDigit()] = false.ToString();
                        propertyDr[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
                        propertyDr[NamelistEntity.GetColumnName_property_maximumDigit()] = 0;
                        propertyDr[NamelistEntity.GetColumnName_property_checkFormat()] = false.ToString();
                        propertyDr[NamelistEntity.GetColumnName_property_format()] = "";

                        namelistEntity.PropertyDt.Rows.Add(propertyDr);
                        // The display column is added as a string column so file values can be
                        // copied into it.
                        namelistEntity.DisplayNamelistDt.Columns.Add(propertyName, typeof(string));

                        // 属性情報の更新
                        foreach (DataRow namelistDr in namelistEntity.NamelistDt.Rows)
                        {
                            long namelistID = (long)namelistDr[NamelistEntity.GetColumnName_namelist_NAMELISTID()];
                            // Existing examinees get an empty value for each new property, with
                            // consecutive attribute IDs.
                            namelistEntity.AddRow_AttributeDt(attributeID, namelistID, propertyID, "");
                            attributeID++;
                        }

                        propertyID++;
                    }
                }
            }

            // The property table is pushed before the attribute table.
            dao.UpdateNAMELISTPROPERTY(namelistEntity.PropertyDt);
            dao.UpdateNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
        }

        /// <summary>
        /// 名簿情報の削除
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        /// <param name="parentID"></param>
        public static void RemoveNamelist(string connectionString, DBType dbType, long parentID)
        {
            using (NameList dao = new NameList(connectionString, dbType))
            {
                // Deletes all namelist, attribute and property rows under the given parent ID. The
                // same parent-ID column name from the namelist accessor is used in the filter for
                // all three tables.
                dao.DeleteNAMELIST(NamelistEntity.GetColumnName_namelist_PARENTID() + " = " + parentID.ToString());
                dao.DeleteNAMELISTATTRIBUTE(NamelistEntity.GetColumnName_namelist_PARENTID() + " = " + parentID.ToString());
                dao.DeleteNAMELISTPROPERTY(NamelistEntity.GetColumnName_namelist_PARENTID() + " = " + parentID.ToString());
            }
        }

        public static DataRow[] GetTargetRow(Dictionary<string, string> examineeDictionary, NamelistEntity namelistEntity)
        {
            // Unlike AddExaminee, the dictionary does not go through KeyValueNarrowConvertor
            // before its key values are looked up.
            List<string> keyValueList = NamelistEntity.GetKeyValueList(examineeDictionary, namelistEntity);
            // Returns every display row that matches the key values, or an empty array when none
            // match.
            DataRow[] ret = namelistEntity.SelectDataRowsFromDisplayNamelistDtByKeyValueList(keyValueList);

            return ret;
        }
    }
}
