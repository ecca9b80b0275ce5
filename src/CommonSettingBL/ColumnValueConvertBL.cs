/*
 * Builds lookup tables that pair a target column with old-to-new replacement values. Each row of
 * the convert-setting table names a dictionary and a column, and every before/after pair in that
 * dictionary becomes one output row tagged with that column name. The input variant takes its
 * dictionaries as named tables of a DataSet and also copies each setting's start and end
 * positions. The output variant loads each dictionary through
 * OutputConvertSettingBL.GetPatternTable from a directory. A separate helper lists the distinct
 * display names of number-type mark groups.
 */
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace CommonSettingBL
{
    public class ColumnValueConvertBL
    {
        /// <summary>
        /// 入力時用補正対象定義テーブルを作成します。
        /// </summary>
        /// <returns>入力時用補正対象定義テーブル</returns>
        public static DataTable CreateInputMappingTable(DataTable columnValueDictionaryTable, DataSet columnValueDictionaryValueTable, DataTable convertSettingTable)
        {
            // The row count is the sum of dictionary sizes over all settings; for example, two
            // settings whose dictionaries hold 3 and 4 pairs give 7 rows, with rows from the same
            // setting sharing columnName, start and end.
            var tableForReference = new DataTable();
            tableForReference.TableName = "OutputMapping";

            tableForReference.Columns.Add("columnName", typeof(string));
            tableForReference.Columns.Add("start", typeof(int));
            tableForReference.Columns.Add("end", typeof(int));
            tableForReference.Columns.Add("oldValue", typeof(string));
            tableForReference.Columns.Add("newValue", typeof(string));

            //補正対象定義分
            foreach (DataRow saveSettingRow in convertSettingTable.Rows)
            {
                var dictionaryName = saveSettingRow.Field<string>("dictionaryName");
                // The dictionary is looked up by table name in the DataSet; a setting whose pattern
                // was deleted finds no table and adds no rows.
                DataTable pattern = columnValueDictionaryValueTable.Tables[dictionaryName];
                if (pattern == null) continue;
                //パターンファイル数分
                foreach (DataRow row in pattern.Rows)
                {
                    var newRow = tableForReference.NewRow();
                    //パターンファイル設定分作成

                    //補正辞書にヘッダー設定がついているか次第で列名が変わる（柔軟性を上げるなら順序基準で列を判定する）
                    newRow.SetField("columnName", saveSettingRow.Field<string>("columnName"));
                    // Field<object> turns a DBNull cell into null, and Convert.ToInt32(null) gives
                    // 0, so a blank start or end becomes 0; a numeric string such as "3" is
                    // parsed.
                    newRow.SetField("start", Convert.ToInt32(saveSettingRow.Field<object>("start")));
                    newRow.SetField("end", Convert.ToInt32(saveSettingRow.Field<object>("end")));
                    // The dictionary table must have beforeValue and afterValue columns, or Field
                    // throws ArgumentException.
                    newRow.SetField("oldValue", row.Field<string>("beforeValue"));
                    newRow.SetField("newValue", row.Field<string>("afterValue"));

                    tableForReference.Rows.Add(newRow);
                }
            }

            return tableForReference;
        }
        /// <summary>
        /// 出力時用補正対象定義テーブルを作成します。
        /// </summary>
        /// <param name="convertSettingTable"></param>
        /// <returns></returns>
        public static DataTable CreateOutputMappingTable(DataTable columnValueDictionaryTable, DataTable convertSettingTable, string patternFileDirectoryPath)
        {
            var tableForReference = new DataTable();
            tableForReference.TableName = "OutputMapping";
            tableForReference.Columns.Add("columnName", typeof(string));
            tableForReference.Columns.Add("oldValue", typeof(string));
            tableForReference.Columns.Add("newValue", typeof(string));

            //補正対象定義分
            foreach (DataRow saveSettingRow in convertSettingTable.Rows)
            {
                var dictionaryName = saveSettingRow.Field<string>("dictionaryName");
                // GetPatternTable is called once per setting row, even when two settings name the
                // same dictionary.
                DataTable pattern = OutputConvertSettingBL.GetPatternTable(patternFileDirectoryPath, dictionaryName);
                //パターンファイル数分
                foreach (DataRow row in pattern.Rows)
                {
                    var newRow = tableForReference.NewRow();
                    //パターンファイル設定分作成

                    //補正辞書にヘッダー設定がついているか次第で列名が変わる（柔軟性を上げるなら順序基準で列を判定する）
                    newRow.SetField("columnName", saveSettingRow.Field<string>("columnName"));
                    // Unlike the input table, no start or end positions are carried here.
                    newRow.SetField("oldValue", row.Field<string>("beforeValue"));
                    newRow.SetField("newValue", row.Field<string>("afterValue"));

                    tableForReference.Rows.Add(newRow);
                }
            }
            return tableForReference;
        }
        /// <summary>
        /// 列挙型のマーク群の列名を重複なく一列に返します
        /// </summary>
        /// <returns></returns>
        public static string[] GetNumberColumnNames(ScannedDataEntity scannedDataEntity)
        {
            // Rows come back in the order GetGroups returns them, and that order decides the
            // output order.
            var targetRows = scannedDataEntity.GetGroups(Enums.MarkGroupType.number);
            var columns = new List<string>();

            foreach (var row in targetRows)
            {
                var displayName = row.Field<string>("displayName");
                // Only the first occurrence of each display name is kept; groups named A, B, A
                // give the array [A, B].
                if (!columns.Contains(displayName))
                {
                    columns.Add(displayName);
                }
            }
            return columns.ToArray();
        }

    }
}
