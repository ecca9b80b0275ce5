/*
 * Merges the namelist entities into one DataTable of examinees with no duplicate keys. First,
 * every entity's Id, Parent and property columns are combined into the table. Then each entity's
 * display rows are added, but a row is skipped when a row with the same values in the caller's key
 * properties already exists. Property columns carry a trailing "p", which the two static helpers
 * add and remove.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Definition;

namespace ReportCreatorBL
{
    public class ExamineeDtCreator
    {
        /// <summary>
        /// All columns must exist before any rows are added, because the key filters and the row
        /// copies use columns that may come from any entity; a row from an entity without a given
        /// column leaves it DBNull.
        /// </summary>
        public DataTable CreateExamineeDt(List<NamelistEntity> namelistEntityList, List<string> namelistsKeyPropertyNameList)
        {
            //パラメータがnamelistEntityList
            var examineeDt = new DataTable();

            foreach (var namelistEntity in namelistEntityList)
            {
                AddColumnsForExamineeDt(ref examineeDt, namelistEntity);
            }
            foreach (var namelistEntity in namelistEntityList)
            {
                AddRowsForExamineeDt(ref examineeDt, namelistEntity, namelistsKeyPropertyNameList);
            }
            return examineeDt;
        }

        /// <summary>
        /// Id and Parent take their type from the first entity that has them. A property name seen
        /// again in a later entity reuses the existing column, keeping the type set first.
        /// </summary>
        private void AddColumnsForExamineeDt(ref DataTable examineeDt, NamelistEntity namelistEntity)
        {
            if (!examineeDt.Columns.Contains(NamelistEntity.GetColumnName_displayDt_Id()))
            {
                examineeDt.Columns.Add(NamelistEntity.GetColumnName_displayDt_Id(), namelistEntity.DisplayNamelistDt.Columns[NamelistEntity.GetColumnName_displayDt_Id()].DataType);
            }
            if (!examineeDt.Columns.Contains(NamelistEntity.GetColumnName_displayDt_Parent()))
            {
                examineeDt.Columns.Add(NamelistEntity.GetColumnName_displayDt_Parent(), namelistEntity.DisplayNamelistDt.Columns[NamelistEntity.GetColumnName_displayDt_Parent()].DataType);
            }

            if (namelistEntity.PropertyDt != null)
            {
                foreach (DataRow rowProperty in namelistEntity.PropertyDt.Rows)
                {
                    string propertyName = rowProperty[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
                    var propertyColumnName = GetPropertyColumnName(propertyName);

                    if (!examineeDt.Columns.Contains(propertyColumnName))
                    {
                        var dataType = "";
                        // The stored type code is parsed as a long: numeric maps to Int64, text
                        // maps to String, and any other value throws ArgumentOutOfRangeException.
                        switch ((NamelistEntity.NamelistPropertyType)long.Parse(rowProperty[NamelistEntity.GetColumnName_property_propertyType()].ToString()))
                        {
                            case NamelistEntity.NamelistPropertyType.numeric: dataType = "System.Int64"; break;
                            case NamelistEntity.NamelistPropertyType.text: dataType = "System.String"; break;
                            default: throw new ArgumentOutOfRangeException();
                        }
                        examineeDt.Columns.Add(propertyColumnName, Type.GetType(dataType));
                    }
                }
            }
        }

        private void AddRowsForExamineeDt(ref DataTable examineeDt, NamelistEntity namelistEntity, List<string> namelistsKeyPropertyNameList)
        {
            // Case sensitivity is on while filtering, so key values such as "abc" and "ABC" count
            // as different examinees. It is switched off again before returning.
            examineeDt.CaseSensitive = true;
            if (namelistEntity.DisplayNamelistDt != null)
            {
                var propertyNameList = namelistEntity.GetPropertyNameList();

                //全てのrowを走査してExamineeDtを作成
                foreach (DataRow row in namelistEntity.DisplayNamelistDt.Rows)
                {
                    string filterString = "";

                    // With keys code and name and row values A1 and O'Neil, the filter becomes:
                    // codep = 'A1' AND namep = 'O''Neil'. Quotes are doubled to escape them in the
                    // expression. An empty key list gives an empty filter, and Select then returns
                    // every row, so only the first row overall gets added.
                    foreach (string keyPropertyName in namelistsKeyPropertyNameList)
                    {
                        if (filterString.Length > 0)
                        {
                            filterString += " AND ";
                        }

                        var keyPropertyColumnName = GetPropertyColumnName(keyPropertyName);

                        // The value is read from the display row by the raw property name and
                        // compared with the suffixed column in the examinee table.
                        filterString += keyPropertyColumnName + " = '" + row[keyPropertyName].ToString().Replace("'", "''") + "'";
                    }
                    
                    DataRow[] foundRow = examineeDt.Select(filterString);

                    //ExamineeDtに名簿のレコードが存在しなかったらExamineeDtに行を追加
                    if (foundRow.Length == 0)
                    {
                        DataRow newRow = examineeDt.NewRow();

                        var columnName = NamelistEntity.GetColumnName_displayDt_Id();
                        newRow[columnName] = row[columnName];

                        columnName = NamelistEntity.GetColumnName_displayDt_Parent();
                        newRow[columnName] = row[columnName];

                        //プロパティ列をExamineeDtに追加
                        foreach (var propertyName in propertyNameList)
                        {
                            //rowに列が存在しなかったら飛ばす
                            if (namelistEntity.DisplayNamelistDt.Columns.Contains(propertyName))
                            {
                                var propertyColumnName = GetPropertyColumnName(propertyName);
                                newRow[propertyColumnName] = row[propertyName];
                            }
                        }

                        examineeDt.Rows.Add(newRow);
                    }
                }
            }
            examineeDt.CaseSensitive = false;
        }

        public static string GetPropertyColumnName(string propertyName)
        {
            // For example, "age" becomes "agep".
            return propertyName + "p";
        }
        
        public static string GetPropertyName(string columnName)
        {
            // Removes exactly one trailing "p", so "agep" returns "age"; a name without it is
            // returned unchanged.
            return columnName.EndsWith("p") ? columnName.Substring(0, columnName.Length - 1) : columnName;
        }
    }
}
