/*
 * Keeps a working copy of a name list's display table and checks rows from elsewhere against it by
 * key columns. It also fills name, id or attribute values into those rows, appends new name-list
 * rows, and writes rows that have no id yet to the database. The main NamelistEntity supplies the
 * display table, the property definitions (PropertyDt) and the parent id. The optional extra
 * entities are read only when a row is appended. The normal order is construct, match or fill
 * rows, append unmatched rows with AddToNameList, then call UpdataNameListToDB to give them ids
 * and persist them. The name column used by SetShimei is held in static state, so one setting
 * applies to every instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Definition;

using Core;
using System.Collections;
using System.Windows.Forms;

using Microsoft.VisualBasic;

using System.Windows;
using System.Data.Common;

using CommonXDAO;

namespace CommonConfirmerBL
{
    /// <summary>
    /// Serves both as a lookup for matching rows and as the source of number-column digit limits
    /// through IGettableNumberSetting.
    /// </summary>
    public class Namelist : IDisposable, IGettableNumberSetting
    {
        /// <summary>
        /// 限定氏名の初期値
        /// </summary>
        private const string DEFAULT_SHIMEI_COLUMN_NAME = "氏名";

        /// <summary>
        /// 限定氏名の列名
        /// </summary>
        /// <remarks>アンケート実施システムなら自由記入に変える</remarks>
        private static string shimeiColumnName = DEFAULT_SHIMEI_COLUMN_NAME;

        /// <summary>
        /// 正解配点の列名
        /// </summary>
        private const string correctAnsColumnName = "正解配点";

        /// <summary>
        /// Main entity whose display table, PropertyDt, ParentID and connection data every method
        /// reads; it is disposed together with this object.
        /// </summary>
        public NamelistEntity namelistEntity { get; private set; }

        /// <summary>
        /// データベースの値を配置するための複数の名簿エンティティのリスト。
        /// </summary>
        /// <remarks>
        /// 設定の呼び出しインスタンスでメソッドを実装したので、
        /// Namelistクラスに新しくパブリックプロパティを作った。
        /// </remarks>
        public List<NamelistEntity> namelistEntitys { get; private set; }

        /// <summary>
        /// 名簿候補用DataTable
        /// </summary>
        private DataTable confirmingDt;

        /// <summary>
        /// Hands out the working table itself, not a copy, so callers see rows added by
        /// AddToNameList and ids written back by UpdataNameListToDB.
        /// </summary>
        public DataTable ConfirmingNamelistDt
        {
            get { return this.confirmingDt; }
        }

        /// <summary>
        /// Read once at construction; every match filter and AddToNameList index rows by these
        /// names, so each key column must exist both in the working table and in any row passed in.
        /// </summary>
        public List<string> keyColumnNameList { get; private set; }

        /// <summary>
        /// Guards Dispose(bool) so a second call does nothing.
        /// </summary>
        private bool disposed = false;


        /// <summary>
        /// namelistEntitys stays null with this constructor; AddToNameList then treats it as an
        /// empty list.
        /// </summary>
        public Namelist(string connectionString, long parentID, BaseDAO.DBType dbType)
        {
            namelistEntity = new NamelistEntity(connectionString, parentID, (DataTable)null, dbType);
            // Copying keeps rows added here out of the entity's own display table until
            // UpdataNameListToDB writes them.
            confirmingDt = namelistEntity.DisplayNamelistDt.Copy();
            keyColumnNameList = namelistEntity.GetKeyPropertyNameList();
        }

        /// <summary>
        /// Also loads one extra entity per id in ExamDataunitIds; AddToNameList uses only those
        /// extra entities to fill the non-key columns of appended rows.
        /// </summary>
        public Namelist(string connectionString, long parentID, BaseDAO.DBType dbType,List<long> ExamDataunitIds)
        {
            namelistEntity = new NamelistEntity(connectionString, parentID, (DataTable)null, dbType);
            confirmingDt = namelistEntity.DisplayNamelistDt.Copy();
            keyColumnNameList = namelistEntity.GetKeyPropertyNameList();
            List<NamelistEntity> list = new List<NamelistEntity>();
            foreach (long id in ExamDataunitIds)
            {
                // This local shadows the property of the same name, so the property keeps the
                // entity built from parentID.
                NamelistEntity namelistEntity = new NamelistEntity(connectionString, id, (DataTable)null, dbType);
                list.Add(namelistEntity);
            }
            namelistEntitys = list;
        }

        /// <summary>
        /// ChildrenIDList is passed on to the entity; no extra entities are loaded, so
        /// namelistEntitys is null.
        /// </summary>
        public Namelist(string connectionString, long parentID, List<long> ChildrenIDList, BaseDAO.DBType dbType)
        {
            namelistEntity = new NamelistEntity(connectionString, parentID, null, dbType, ChildrenIDList);
            confirmingDt = namelistEntity.DisplayNamelistDt.Copy();
            keyColumnNameList = namelistEntity.GetKeyPropertyNameList();
        }

        /// <summary>
        /// Takes an entity that is already loaded, so no connection string is needed here.
        /// </summary>
        public Namelist(NamelistEntity_GoogleClassroom namelistEntity_GoogleClassroom)
        {
            namelistEntity = namelistEntity_GoogleClassroom;
            confirmingDt = namelistEntity.DisplayNamelistDt.Copy();
            keyColumnNameList = namelistEntity.GetKeyPropertyNameList();
        }


        /// <summary>
        /// DataRowに保持している列名の値を返す
        /// </summary>
        private string GetPropertyValue(DataRow datarow, string propertyName)
        {
            // Stays empty unless exactly one row matches; both no match and a duplicated key give
            // "".
            string ret = "";
            using (DataView selectedDv = this.SelectedDv(datarow))
            {
                if (selectedDv.Count == 1)
                {
                    ret = selectedDv[0][propertyName].ToString();
                }
            }

            return ret;
        }

        private long GetNamelistId(DataRow datarow)
        {
            // Gives 0 when the keys match no row or more than one row.
            long ret = 0;
            using (DataView selectedDv = this.SelectedDv(datarow))
            {
                if (selectedDv.Count == 1)
                {
                    // An empty id cell converts to "", so long.Parse would throw a
                    // FormatException.
                    ret = long.Parse(selectedDv[0][NamelistEntity.GetColumnName_displayDt_Id()].ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// 限定氏名の列名を返す
        /// </summary>
        public static string GetShimeiColumnName()
        {
            return shimeiColumnName;
        }

        /// <summary>
        /// 限定氏名の列名をセットする
        /// </summary>
        public static void SetShimeiColumnName(string value)
        {
            // Static, so the new name affects every instance and also what GetPropertyColumnName
            // keeps unsuffixed.
            shimeiColumnName = value;
        }

        /// <summary>
        /// 正解配点の列名を返す
        /// </summary>
        public static string GetCorrectAnsColumnName()
        {
            return correctAnsColumnName;
        }

        /// <summary>
        /// 名簿に存在する項目名称を返す
        /// </summary>
        public List<string> GetPropertyNamelist()
        {
            return namelistEntity.GetPropertyNameList();
        }

        public void SetShimei(ref DataRow dr)
        {
            // Copies the matched row's value for the current name column into the column of the
            // same name in dr.
            this.SetPropertyValue(ref dr, shimeiColumnName);
        }

        /// <summary>
        /// DataRowに引数のpropertyNameの値を設定する
        /// </summary>
        public void SetPropertyValue(ref DataRow datarow,string propertyName)
        {
            // The id column is written as a long taken from the matched row; every other property
            // is copied as a string.
            if(propertyName == NamelistEntity.GetColumnName_displayDt_Id())
            {
                datarow[propertyName] = this.GetNamelistId(datarow);
            }
            else
            {
                // For example, the property "クラス", which is neither a key nor the name column, is
                // written to the column "クラス（属性）" of datarow.
                string columName = this.GetPropertyColumnName(propertyName);
                datarow[columName] = this.GetPropertyValue(datarow, propertyName);
            }
        }

        /// <summary>
        /// 名簿の列名を返す
        /// </summary>
        public string GetPropertyColumnName(string propertyName)
        {
            List<string> keyList = namelistEntity.GetKeyPropertyNameList();
            // Key columns, the current name column and the id column keep their own names; every
            // other property gets the attribute suffix.
            if (keyList.Contains(propertyName) || propertyName == GetShimeiColumnName() || propertyName == NamelistEntity.GetColumnName_displayDt_Id())
            {
                return propertyName;
            }
            else
            {
                return propertyName + "（属性）";
            }
        }

        public bool CheckContainsNamelistOnlyOne(DataRow dr)
        {
            // True only for exactly one match; a key value that appears twice in the working table
            // returns false.
            bool ret = false;
            using (DataView selectedDv = this.SelectedDv(dr))
            {
                if (selectedDv.Count == 1)
                {
                    ret = true;
                }
            }

            return ret;
        }

        public bool CheckContainsNamelist(DataRow dr)
        {
            bool ret = false;
            using (DataView selectedDv = this.SelectedDv(dr))
            {
                // True for one or more matches, so duplicated key values still count as contained.
                if (!(selectedDv.Count < 1))
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// 引数のDataRowのキー項目で絞り込んだ名簿ビューを返す
        /// </summary>
        private DataView SelectedDv(DataRow dr)
        {
            // 全項目の条件部分を作る
            string filter = "";
            // For keys 学籍番号 and 組 with values 123 and A, the filter becomes "[学籍番号] = '123' AND
            // [組] = 'A'". Single quotes in values are doubled. Every value is compared as a quoted
            // string, and an empty key list gives an empty filter that matches every row.
            foreach (string columnName in keyColumnNameList)
            {
                if (filter.Length > 0) filter += " AND ";
                filter = filter + "[" + columnName + "] = '" + dr[columnName].ToString().Replace("'", "''") + "'";
            }

            // CurrentRows leaves deleted rows out. The caller owns the returned view, and each
            // caller here disposes it with a using block.
            return new DataView(confirmingDt, filter, "", DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// 名簿に行を追加する
        /// </summary>
        public void AddToNameList(DataRow dataRow)
        {
            // The new row is not part of the table until Rows.Add at the end, so a failure part
            // way through leaves the table unchanged.
            DataRow insertRow = confirmingDt.NewRow();

            //キー項目をOCR項目の値を連結して、辞書に格納
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (string columnName in keyColumnNameList)
            {
                insertRow[columnName] = dataRow[columnName];
                // Dictionary.Add throws if the same key column name appears twice in
                // keyColumnNameList.
                dic.Add(columnName, dataRow[columnName].ToString());
            }

            //List<DataRow[]>にキー項目一致データを格納し、insertRowにセットする。
            List<DataRow[]> alldrs = new List<DataRow[]>();
            foreach (var namelistentity in this.namelistEntitys ?? new List<NamelistEntity>())
            {
                // Turns the key values into the key value list for that entity, which is then used
                // to pick matching rows from its display table.
                List<string> propertyname = NamelistEntity.GetKeyValueList(dic, namelistentity);
                alldrs.Add(namelistentity.SelectDataRowsFromDisplayNamelistDtByKeyValueList(propertyname) );
            }
            foreach (DataColumn column in confirmingDt.Columns)
            {
                // The id and parent columns are left at the table's defaults, so
                // UpdataNameListToDB, which selects rows whose id is DBNull or at most 0, can pick
                // the row up as new.
                if (!keyColumnNameList.Contains(column.ColumnName) 
                    && column.ColumnName != NamelistEntity.GetColumnName_displayDt_Id()
                    && column.ColumnName != NamelistEntity.GetColumnName_displayDt_Parent())
                {
                    // With no extra entities, or none with a match, each non-key column ends up as
                    // an empty string.
                    insertRow[column] = "";

                    foreach (var drs in alldrs)
                    {
                        // Entities are checked in list order, so a later entity that has a match
                        // and the column overwrites the value set by an earlier one.
                        if (drs.Length != 0 && drs[0].Table.Columns.Contains(column.ColumnName))
                        {
                            insertRow[column] = drs[0][column.ColumnName];
                        }
                    }

                }
            }
            this.confirmingDt.Rows.Add(insertRow);
        }


        /// <summary>
        /// 名簿確認ソフト用設定情報を開発用設定情報へ変換する
        /// </summary>
        public void ConvertMarkErrorSetting(string questionName, IGetSetMarkErrorSetting iMarkErrorSetting)
        {
            // Looks up the property definition row whose property name equals questionName.
            string filter = NamelistEntity.GetColumnName_property_PROPERTYNAME() + " = '" + questionName.Replace("'", "''") + "'";
            DataRow[] rs = namelistEntity.PropertyDt.Select(filter);

            // The question must match exactly one property row; no match or several matches throw.
            if (rs.Length == 1)
            {
                // The digit-range check is set only when the stored flag is true, using the stored
                // minimum and maximum digit counts.
                bool checkDigit = bool.Parse(rs[0][NamelistEntity.GetColumnName_property_checkDigit()].ToString());
                if (checkDigit)
                {
                    int minDigit = int.Parse(rs[0][NamelistEntity.GetColumnName_property_minimumDigit()].ToString());
                    int maxDigit = int.Parse(rs[0][NamelistEntity.GetColumnName_property_maximumDigit()].ToString());
                    iMarkErrorSetting.SetMarkDigitError(questionName, minDigit, maxDigit, "桁数エラー");
                }
                bool checkFormat = Convert.ToBoolean(rs[0][NamelistEntity.GetColumnName_property_checkFormat()]);
                if (checkFormat)
                {
                    string format = rs[0][NamelistEntity.GetColumnName_property_format()].ToString();
                    iMarkErrorSetting.SetFormatError(questionName, format, "フォーマットエラー");
                }

                // The name-list mismatch check is always turned on, using keyColumnNameList as the
                // columns to compare.
                bool checkNameList = true;
                string nameListError = MarkErrorDisplayName.MarkErrorTypeToString(Definition.Enums.ErrorJudgeType.nameListError);
                iMarkErrorSetting.SetNameListError(keyColumnNameList, checkNameList, nameListError);

                string appName = Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
                // The duplicate check is turned off only when the configured display name equals
                // this string; an empty or missing setting leaves it on.
                bool isApply = (appName != "授業アンケート実施ソフト");
                iMarkErrorSetting.SetDuplicationError(keyColumnNameList, isApply, "重複エラー");

            }
            else
            {
                throw new Exception("対象のマークカテゴリは使用しません。");
            }
        }


        /// <summary>
        /// Voting variant: there is no digit check, the format check is combined with the no-mark
        /// check, and the name-list and duplicate checks are always on with voting-specific
        /// messages.
        /// </summary>
        public void ConvertMarkErrorSetting_electionManager(string questionName, IGetSetMarkErrorSetting iMarkErrorSetting)
        {
            string filter = NamelistEntity.GetColumnName_property_PROPERTYNAME() + " = '" + questionName.Replace("'", "''") + "'";
            DataRow[] rs = namelistEntity.PropertyDt.Select(filter);

            if (rs.Length == 1)
            {
                bool checkFormat = Convert.ToBoolean(rs[0][NamelistEntity.GetColumnName_property_checkFormat()]);

                if (checkFormat)
                {
                    string format = rs[0][NamelistEntity.GetColumnName_property_format()].ToString();
                    iMarkErrorSetting.SetFormatAndNoMarkError(questionName, format, "投票者番号エラー");
                }

                bool checkNameList = true;
                iMarkErrorSetting.SetNameListError(keyColumnNameList, checkNameList, "投票者名簿不一致エラー");

                bool isApply = true;
                iMarkErrorSetting.SetDuplicationError(keyColumnNameList, isApply, "投票者番号重複エラー");
            }
            else
            {
                throw new Exception("対象のマークカテゴリは使用しません。");
            }
        }


        public bool UpdataNameListToDB()
        {
            //新しい名簿ID、属性IDを取得するため。
            long newIdOfNamelistDt = -1;
            long newIdOfAttributeDt = -1;
            using (NameList namelistDao = new NameList(this.namelistEntity.ConnectionString, this.namelistEntity.DbType))
            {
                // New ids start at the current maximum plus one and are taken only once. For
                // example, a name-list maximum of 41 gives ids 42, 43 and so on to the new rows,
                // one each.
                newIdOfNamelistDt = namelistDao.GetMaxIDNameList() + 1;
                // Attribute ids go up once per property per new row. With an attribute maximum of
                // 99, two new rows and three properties, the ids used are 100 to 105.
                newIdOfAttributeDt = namelistDao.GetMaxIDAttribute() + 1;

                string columnName_displayDt_Id = NamelistEntity.GetColumnName_displayDt_Id();
                string columnName_DisplayDt_Parent = NamelistEntity.GetColumnName_displayDt_Parent();
                // The query runs lazily inside the foreach and selects working rows whose id is
                // DBNull or 0 or less, that is, rows added by AddToNameList.
                IEnumerable<DataRow> rows =
                    from row in confirmingDt.AsEnumerable()
                    where row[columnName_displayDt_Id] == DBNull.Value || (long)row[columnName_displayDt_Id] <= 0
                    select row;

                foreach (DataRow rowWithNoID in rows)
                {

                    namelistEntity.AddRow_NamelistDt(newIdOfNamelistDt, namelistEntity.ParentID);

                    // Adds one attribute row for every defined property, so the working table must
                    // have a column named after each property.
                    for (int i = 0; i < namelistEntity.PropertyDt.Rows.Count; i++)
                    {
                        DataRow prorow = namelistEntity.PropertyDt.Rows[i];

                        string propertyName = prorow[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
                        long propertyid =(long)prorow[NamelistEntity.GetColumnName_property_PROPERTYID()];
                        namelistEntity.AddRow_AttributeDt(
                             newIdOfAttributeDt,
                            newIdOfNamelistDt,
                            propertyid,
                            rowWithNoID[propertyName]);
                        newIdOfAttributeDt++;
                    }

                    // The inserts run inside the loop, once per new row, and pass the entity's
                    // whole name-list and attribute tables.
                    namelistDao.InsertNAMELIST(namelistEntity.NamelistDt);
                    namelistDao.InsertNAMELISTATTRIBUTE(namelistEntity.AttributeDt);
                    // Writing the new id and parent back keeps the row from being picked up again
                    // by a later call.
                    rowWithNoID[columnName_displayDt_Id] = newIdOfNamelistDt;
                    rowWithNoID[columnName_DisplayDt_Parent] = namelistEntity.ParentID;
                    newIdOfNamelistDt++;
                }
            }
            
            // Returns true whenever no exception was thrown; a database failure surfaces as an
            // exception, not as false.
            return true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // When disposing is false, only the flag is set and the managed tables are not
            // touched.
            if (disposing)
            {
                namelistEntity.Dispose();
                confirmingDt.Dispose();
            }

            disposed = true;
        }

        public IEnumerable<string> GetNumberColumnNames()
        {
            // The number columns that get digit settings are the name-list key columns.
            return this.keyColumnNameList;
        }

        public int GetMaxDigit(string columnName)
        {
            string PropertyName = NamelistEntity.GetColumnName_property_PROPERTYNAME();
            IEnumerable<DataRow> rows = 
                from r in this.namelistEntity.PropertyDt.AsEnumerable()
                where r.Field<string>(PropertyName) == columnName
                select r;

            // Throws if no property row has this name, and int.Parse throws if the stored maximum
            // is empty or not numeric.
            return int.Parse(rows.First()[NamelistEntity.GetColumnName_property_maximumDigit()].ToString());
        }

        public int GetMinDigit(string columnName)
        {
            string PropertyName = NamelistEntity.GetColumnName_property_PROPERTYNAME();
            IEnumerable<DataRow> rows =
                from r in this.namelistEntity.PropertyDt.AsEnumerable()
                where r.Field<string>(PropertyName) == columnName
                select r;

            // Has the same failure cases as GetMaxDigit, but reads the stored minimum digit count.
            return int.Parse(rows.First()[NamelistEntity.GetColumnName_property_minimumDigit()].ToString());
        }

        public bool CheckContainsNamelistProperty(string properyName)
        {
            string filter = NamelistEntity.GetColumnName_property_PROPERTYNAME() + " = '" + properyName.Replace("'", "''") + "'";
            DataRow[] rs = namelistEntity.PropertyDt.Select(filter);

            // True only when exactly one property definition has this name.
            return rs.Count() == 1;
        }
    }
}
