/*
 * Applies position-based string substitutions read from an XML mapping file loaded into a
 * DataTable. Each mapping row gives a columnName, a 1-based inclusive start and end, an oldValue
 * and a newValue. Encode replaces oldValue with newValue when that exact text sits at that
 * position, and Decode puts oldValue back where newValue sits at start. Mappings are selected by
 * columnName, so one file can hold rules for many fields. The table is loaded once in the
 * constructor and shared by every call.
 */
using System.Data;
using System;

namespace Core
{
    /// <summary>
    /// 置換用定義ファイルを使った文字列のエンコード/デコード
    /// </summary>
    public class StringCoder
    {
        //置換用定義ファイル
        private DataTable mappingTable = null;

        #region "Constructor"

        /// <param name="mappingFilePath">置換用定義ファイルのパス</param>
        public StringCoder(string mappingFilePath)
        {

            mappingTable = XControler.XMLToDataTable(mappingFilePath);

        }
        #endregion

        /// <summary>
        /// srcStringを置換する
        /// </summary>
        /// <param name="srcString">エンコード対象の文字列</param>
        /// <param name="columnName">置換用定義ファイルに登録されているカラム名=数量項目名など</param>
        /// <returns>エンコード済みの文字列</returns>
        public string Encode(string srcString, string columnName)
        {
            // Example: start=3, end=5, oldValue CDE and newValue X applied to ABCDEFG give
            // startIndex 2 and length 3, so the result is ABXFG.
            string resultString = srcString;
            // Descending start order applies the rightmost mappings first, so a replacement of a
            // different length does not shift the positions of mappings further left.
            var mappings = from row in mappingTable.AsEnumerable()
                           where row.Field<string>("columnName") == columnName
                           orderby Convert.ToInt32(row.Field<object>("start")) descending
                           select row;
            foreach (var mapping in mappings)
            {
                var start = Convert.ToInt32(mapping.Field<object>("start"));
                var end = Convert.ToInt32(mapping.Field<object>("end"));
                var oldValue = mapping.Field<string>("oldValue");
                var newValue = mapping.Field<string>("newValue");
                var startIndex = start - 1;
                var length = end - start + 1;
                // A mapping whose end lies past the string is skipped here rather than being
                // handed to Substring.
                if (end > srcString.Length) continue;   // Endの方が文字列長を超える場合はスキップ

                // The candidate text is read from the unmodified srcString while edits go to
                // resultString; with right-to-left order and mappings that do not overlap, the two
                // still agree at every position left to check.
                var test = srcString.Substring(startIndex, length);
                if (test == oldValue)
                {
                    resultString = resultString.Remove(startIndex, length);
                    resultString = resultString.Insert(startIndex, newValue);
                }
            }
            return resultString;

        }

        // DataTableの各カラム毎にEncodeする
        public void Encode(ref DataTable srcTable)
        {
            // In-place variant: for each column, the mappings whose columnName equals its
            // ColumnName are applied to every row's value, and the result is written back as a
            // string.
            foreach (DataColumn column in srcTable.Columns)
            {
                // The query is deferred, so it runs again each time a row enumerates it.
                var mappings = from row in mappingTable.AsEnumerable()
                               where row.Field<string>("columnName") == column.ColumnName
                               orderby Convert.ToInt32(row.Field<object>("start")) descending
                               select row;
                foreach (var srcRow in srcTable.Rows)
                {
                    // 元の値を取得
                    if (((DataRow)srcRow)[column] is DBNull) continue;
                    var beforeValue = ((DataRow)srcRow)[column].ToString();
                    // 全てのMappingを突っ込んで置換を行う
                    foreach (var mapping in mappings)
                    {
                        var start = Convert.ToInt32(mapping.Field<object>("start"));
                        var end = Convert.ToInt32(mapping.Field<object>("end"));
                        var oldValue = mapping.Field<string>("oldValue");
                        var newValue = mapping.Field<string>("newValue");
                        var startIndex = start - 1;
                        var length = end - start + 1;
                        if (end > beforeValue.Length) continue;   // Endの方が文字列長を超える場合はスキップ

                        // Unlike the single-string Encode, this comparison reads beforeValue after
                        // earlier mappings have changed it.
                        var compareString = beforeValue.Substring(startIndex, length);
                        if (compareString == oldValue)
                        {
                            beforeValue = beforeValue.Remove(startIndex, length);
                            beforeValue = beforeValue.Insert(startIndex, newValue);
                        }
                    }
                    // 値をセットする
                    ((DataRow)srcRow)[column] = beforeValue;
                }
            }
        }


        /// <summary>
        /// srcStringをマッピングルールの逆で置換する
        /// </summary>
        /// <param name="srcString">デコード対象の文字列</param>
        /// <param name="columnName">置換用定義ファイルに登録されているカラム名=数量項目名など</param>
        /// <returns>デコード済みの文字列</returns>
        public string Decode(string srcString, string columnName)
        {
            string resultString = srcString;

            // Ascending start order restores from left to right. The span checked is newValue's
            // length, since that is what Encode put at start, and end is not read. Example: ABXFG
            // with start=3 and newValue X checks index 2, finds X and gives ABCDEFG again.
            var mappings = from row in mappingTable.AsEnumerable()
                           where row.Field<string>("columnName") == columnName
                           orderby Convert.ToInt32(row.Field<object>("start")) ascending
                           select row;
            foreach (var mapping in mappings)
            {
                var start = Convert.ToInt32(mapping.Field<object>("start"));
                var newValue = mapping.Field<string>("newValue");
                var oldValue = mapping.Field<string>("oldValue");
                var startIndex = start - 1;
                var length = newValue.Length;
                // The mapping is skipped when the span's last index, startIndex + length - 1,
                // falls at or past the end of the current string.
                if ((startIndex + length - 1) >= resultString.Length) continue;   // Endの方が文字列長を超える場合はスキップ
                var test = resultString.Substring(startIndex, length);
                if (test == newValue)
                {
                    resultString = resultString.Remove(startIndex, length);
                    resultString = resultString.Insert(startIndex, oldValue);
                }
            }
            return resultString;
        }
    }
}
