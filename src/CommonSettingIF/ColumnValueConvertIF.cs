/*
 * Builds fixed in-memory DataTables that describe column value conversion: which column range uses
 * which dictionary, each dictionary's description and key length, and its before/after value
 * pairs. There is one alphabet set and one survey set, and the tables link to each other through
 * the dictionaryName text. CreateInputMappingTable joins a conversion setting table with a DataSet
 * of per-dictionary value tables into flat mapping rows. Output mapping and numeric-column lookup
 * are passed on to ColumnValueConvertBL.
 */
using System;
using Core;
using Definition;
using CommonSettingBL;
using System.Data;

namespace CommonSettingIF
{
    public class ColumnValueConvertIF
    {
        /// <summary>
        /// 列値変換設定テーブル
        /// </summary>
        public DataTable GetColumnValueConvertTable()
        {
            // The table holds one hardcoded row: columns 1 to 2 use the alphabet conversion
            // dictionary. That name is the key that links this row to GetDictionaryTable and
            // GetDictionaryValueTable.
            DataTable dt = new DataTable();
            dt.Columns.Add("start", typeof(int));
            dt.Columns.Add("end", typeof(int));
            dt.Columns.Add("dictionaryName", typeof(string));

            DataRow dr = dt.NewRow();
            dr["start"] = 1;
            dr["end"] = 2;
            dr["dictionaryName"] = "アルファベット変換";
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// ディレクトリ名・説明テーブル
        /// </summary>
        public DataTable GetDictionaryTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("dictionaryName", typeof(string));
            dt.Columns.Add("beforeValueLength", typeof(int));
            dt.Columns.Add("contents", typeof(string));

            DataRow dr = dt.NewRow();
            dr["dictionaryName"] = "アルファベット変換";
            // Length 2 matches the two full-width digit keys in GetDictionaryValueTable, such as
            // "１０".
            dr["beforeValueLength"] = 2;
            dr["contents"] = "１０→Ａ、１１→Ｂ、１２→Ｃ、…";
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// ディレクトリ名テーブル
        /// </summary>
        public DataTable GetDictionaryValueTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("dictionaryName", typeof(string));
            dt.Columns.Add("beforeValue", typeof(string));
            dt.Columns.Add("afterValue", typeof(string));

            // Five pairs follow, mapping full-width "１０" to "１４" onto full-width "Ａ" to "Ｅ". Every
            // row repeats the same dictionaryName so it can be filtered back to its dictionary.
            DataRow dr = dt.NewRow();
            dr["dictionaryName"] = "アルファベット変換";
            dr["beforeValue"] = "１０";
            dr["afterValue"] = "Ａ";
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["dictionaryName"] = "アルファベット変換";
            dr["beforeValue"] = "１１";
            dr["afterValue"] = "Ｂ";
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["dictionaryName"] = "アルファベット変換";
            dr["beforeValue"] = "１２";
            dr["afterValue"] = "Ｃ";
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["dictionaryName"] = "アルファベット変換";
            dr["beforeValue"] = "１３";
            dr["afterValue"] = "Ｄ";
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["dictionaryName"] = "アルファベット変換";
            dr["beforeValue"] = "１４";
            dr["afterValue"] = "Ｅ";
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// 入力カテゴリーの最大列を取得する
        /// </summary>
        public int GetCategoryLength()
        {
            //基本列11
            int colNumber = 11;

            // This is a fixed count and is not derived from any table or setting.
            return colNumber;
        }

        /// <summary>
        /// 列値変換設定テーブル
        /// </summary>
        public DataTable GetSurveyColumnValueConvertTable()
        {
            // This is the survey counterpart of GetColumnValueConvertTable, with the same three
            // columns so callers can treat both alike.
            DataTable dt = new DataTable();
            dt.Columns.Add("start", typeof(int));
            dt.Columns.Add("end", typeof(int));
            dt.Columns.Add("dictionaryName", typeof(string));
            DataRow dr = dt.NewRow();
            dr["start"] = 1;
            // The survey dictionary covers columns 1 through 100. Its dictionaryName must match
            // the rows in GetSurveyDictionaryTable and GetSurveyDictionaryValueTable.
            dr["end"] = 100;
            dr["dictionaryName"] = "アンケート用";
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// ディレクトリ名・説明テーブル
        /// </summary>
        public DataTable GetSurveyDictionaryTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("dictionaryName", typeof(string));
            dt.Columns.Add("beforeValueLength", typeof(int));
            dt.Columns.Add("contents", typeof(string));

            DataRow dr = dt.NewRow();
            dr["dictionaryName"] = "アンケート用";
            // beforeValueLength is 2 here, even though the keys in GetSurveyDictionaryValueTable are
            // single half-width digits "1" to "5".
            dr["beforeValueLength"] = 2;
            // The description text lists the same five keys and answers that
            // GetSurveyDictionaryValueTable stores as rows.
            dr["contents"] = "１→そう思う、２→どちらかというとそう思う、３→どちらともいえない、４→どちらかというとそうは思わない、５→そう思わない";
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// ディレクトリ名テーブル
        /// </summary>
        public DataTable GetSurveyDictionaryValueTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("dictionaryName", typeof(string));
            dt.Columns.Add("beforeValue", typeof(string));
            dt.Columns.Add("afterValue", typeof(string));

            // These keys are half-width "1" to "5", unlike the full-width keys of the alphabet
            // dictionary. A value is matched only if it uses the same character width.
            DataRow dr = dt.NewRow();
            dr["dictionaryName"] = "アンケート用";
            dr["beforeValue"] = "1";
            dr["afterValue"] = "そう思う";
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["dictionaryName"] = "アンケート用";
            dr["beforeValue"] = "2";
            dr["afterValue"] = "どちらかというとそう思う";
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["dictionaryName"] = "アンケート用";
            dr["beforeValue"] = "3";
            dr["afterValue"] = "どちらともいえない";
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["dictionaryName"] = "アンケート用";
            dr["beforeValue"] = "4";
            dr["afterValue"] = "どちらかというとそうは思わない";
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["dictionaryName"] = "アンケート用";
            dr["beforeValue"] = "5";
            dr["afterValue"] = "そう思わない";
            dt.Rows.Add(dr);

            return dt;
        }

        /// <summary>
        /// 変換設定からInputMappingテーブルを作成する
        /// </summary>
        public static DataTable CreateInputMappingTable(DataTable columnValueDictionaryTable, DataSet columnValueDictionaryValueTable, DataTable convertSettingTable)
        {
            // The TableName is set to "OutputMapping", so code that looks this result up by name
            // must use that string.
            DataTable dt = new DataTable();
            dt.TableName = "OutputMapping";
            dt.Columns.Add("columnName", typeof(string));
            dt.Columns.Add("start", typeof(int));
            dt.Columns.Add("end", typeof(int));
            dt.Columns.Add("oldValue", typeof(string));
            dt.Columns.Add("newValue", typeof(string));

            // One row is produced for each pair of setting row and dictionary value. Example: one
            // setting row for columns 1 to 100 whose dictionary holds 5 values gives 5 rows, each
            // with the same columnName, start and end and a different oldValue/newValue.
            foreach (DataRow clmn in convertSettingTable.Rows)
            {
                string dctName = clmn.Field<string>("dictionaryName");
                // The dictionaryName picks the DataSet table with the same TableName, so the
                // DataSet's tables must be named after the dictionaries. A name with no matching
                // table yields null here, and the following loop then throws.
                DataTable dctVal = columnValueDictionaryValueTable.Tables[dctName];
                foreach (DataRow val in dctVal.Rows)
                {
                    DataRow newRow = dt.NewRow();
                    newRow.SetField<string>("columnName", clmn.Field<string>("columnName"));
                    // start and end are read as object and converted, so the setting table may
                    // hold them as any convertible numeric type. A DBNull cell comes back as null
                    // and converts to 0.
                    newRow.SetField<int>("start", Convert.ToInt32(clmn.Field<object>("start")));
                    newRow.SetField<int>("end", Convert.ToInt32(clmn.Field<object>("end")));
                    newRow.SetField<string>("oldValue", val.Field<string>("beforeValue"));
                    newRow.SetField<string>("newValue", val.Field<string>("afterValue"));
                    dt.Rows.Add(newRow);
                }
            }
            return dt;
        }

        /// <summary>
        /// 変換設定からマッピングテーブル（出力データの変換）を作成する
        /// </summary>
        public static DataTable CreateOutputMappingTable(DataTable columnValueDictionaryTable, DataTable convertSettingTable, string patternFileDirectoryPath)
        {
            // The mapping is built entirely in ColumnValueConvertBL. patternFileDirectoryPath is
            // passed on unchanged.
            return ColumnValueConvertBL.CreateOutputMappingTable(columnValueDictionaryTable, convertSettingTable, patternFileDirectoryPath);
        }

        /// <summary>
        /// 数値型の入力カラム名を取得する
        /// </summary>
        public static string[] GetNumberColumnNames(ScannedDataEntity scannedDataEntity)
        {
            return ColumnValueConvertBL.GetNumberColumnNames(scannedDataEntity);
        }
    }
}
