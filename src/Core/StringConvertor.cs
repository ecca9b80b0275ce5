/*
 * Rewrites fixed-position substrings of column values by using pattern tables loaded from files.
 * The setting table lists, for each ColumnName, a StartDigit (1-based) and a PatternName. The
 * constructor loads one PatternTable for each distinct non-empty PatternName. Encode replaces
 * BeforeValue with AfterValue at each configured position, working from the highest StartDigit
 * down, and restores any leading '?' run afterwards. Decode replaces AfterValue with BeforeValue
 * in ascending StartDigit order. Within one setting row, only the first pattern row that matches
 * is applied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Core
{
    /// <summary>
    /// 変換表に基づいて文字列を変換する機能を提供します。
    /// </summary>
    public class StringConvertor
    {
        #region Private Field

        /// <summary>
        /// プロパティテーブルのテーブル名を表す定数です。
        /// </summary>
        private const string protertyTableName = "PropertyTable";

        /// <summary>
        /// パターンテーブルのテーブル名を表す定数です。
        /// </summary>
        private const string patternTableName = "PatternTable";

        /// <summary>
        /// 文字列変換パターン名をキーにして文字列を変換するためのパターンデータテーブルを取得するディクショナリです。
        /// </summary>
        private Dictionary<string, DataTable> patternDataSetDictionary;

        /// <summary>
        /// 文字列変換情報を格納したデータテーブルです。
        /// </summary>
        private DataTable stringConvertSettingTable;

        #endregion Private Field

        #region Construct

        /// <summary>
        /// データテーブルからファイルパスを取得し、文字列変換を行うための変換パターンをディクショナリにします。
        /// </summary>
        /// <param name="patternFileDirectoryPath">パターンファイルが置かれているディレクトリのパス</param>
        /// <param name="stringConvertSettingTable">文字列変換情報を格納したデータテーブル</param>
        public StringConvertor(string patternFileDirectoryPath, DataTable stringConvertSettingTable)
        {
            // The setting table is kept by reference. Rows added later with new pattern names have
            // no loaded table, and the dictionary lookup in Encode or Decode would throw for them.
            this.stringConvertSettingTable = stringConvertSettingTable;
            patternDataSetDictionary = CreatePatternTableDictionary(patternFileDirectoryPath, stringConvertSettingTable);
        }
        private Dictionary<string, DataTable> CreatePatternTableDictionary(string patternFileDirectoryPath, DataTable stringConvertSettingTable)
        {
             // Duplicates collapse to one load per name, and null or empty names are never loaded.
             IEnumerable<string> patternNameList = (from r in stringConvertSettingTable.AsEnumerable() select r.Field<string>("PatternName"))
                    .Distinct().Where(str => (!string.IsNullOrEmpty(str)));

            Dictionary<string, DataTable> patternDataSetDictionary = new Dictionary<string, DataTable>();
            foreach (string name in patternNameList)
            {
                // The file name is built from the normalised pattern name plus ".sssetting", but
                // the dictionary key stays the raw name that Encode and Decode look up.
                string fileName = Normalization.ToSafetyName(name) + ".sssetting";
                string absorytePath = Path.Combine(patternFileDirectoryPath, fileName);
                // A single missing pattern file makes the whole constructor throw, so an instance
                // always holds a table for each listed name.
                if(File.Exists(absorytePath))
                {
                    DataSet ds = new DataSet();
                    ds.ReadXml(absorytePath, System.Data.XmlReadMode.ReadSchema);
                    DataTable table = ds.Tables[patternTableName];        
                    // Dictionary.Add cannot see a duplicate here, because Distinct already removed
                    // repeated names.
                    patternDataSetDictionary.Add(name, table);
                }
                else
                {
                    throw new ArgumentException("変換パターンファイルが見つかりません");
                }
            }
            return patternDataSetDictionary;
        }

        #endregion Construct
        #region Method

        public string Encode(string srcString, string columnName)
        {
            // A leading run of '?' is removed before matching, so StartDigit positions count from
            // the first other character.
            string str = srcString.TrimStart('?');
            // For example, "??12AB5" gives str "12AB5" and a count of 2.
            int keyStartPosition = srcString.Length - str.Length;
            //存在している行から対象カラム名が一致しているもののみ抽出、開始桁を基準に降順に並び替え
            IEnumerable<DataRow> rowList = from row in
                                               stringConvertSettingTable.AsEnumerable()
                                           where (row.Field<string>("ColumnName") == columnName)
                                           orderby int.Parse(row.Field<string>("StartDigit")) descending
                                           select row;
            foreach (DataRow row in rowList)
            {
                int startPosition = int.Parse(row.Field<string>("StartDigit"));
                string patternName = row.Field<string>("PatternName");
                // Rows whose PatternName is empty were never loaded, so they are skipped here.
                if (string.IsNullOrEmpty(patternName)) continue;
                // Every non-empty name is present, because the constructor loaded or rejected each
                // one.
                DataTable convertPatternTable = patternDataSetDictionary[patternName];

                foreach (DataRow patternRow in convertPatternTable.Rows)
                {
                    string frontString = patternRow.Field<string>("BeforeValue");
                    string afterString = patternRow.Field<string>("AfterValue");
                    // StartDigit is 1-based. For example, a StartDigit of "3" with BeforeValue
                    // "AB" and AfterValue "X" turns "12AB5" into "12X5". A non-numeric StartDigit
                    // throws in int.Parse.
                    int start = startPosition - 1;

                    //条件に当てはまらなければ次のパターンへ進む
                    if (start + frontString.Length > str.Length) continue;
                    //変換文字を取り出し、変換
                    string convertStr = str.Substring(start, frontString.Length);

                    if (convertStr == frontString)
                    {
                        //文字削除
                        str = str.Remove(start, frontString.Length);
                        //文字挿入
                        str = str.Insert(start, afterString);
                        // Only the first matching pattern row applies at this position. Later rows
                        // are not tried against the replaced text.
                        break;
                    }
                }
            }
            //キーの長さ分先頭に"?"を挿入　データ復号時に削除
            for (int i = 0; i < keyStartPosition; i++)
            {
                str = str.Insert(0, "?");
            }

            return str;
        }

        /// <summary>
        /// Applies the same rewrite as the string overload to every string-typed column of the
        /// table, in place.
        /// </summary>
        public void Encode(ref DataTable srcTable)
        {
            foreach(DataColumn column in srcTable.Columns)
            {
                // Columns of other data types are left untouched, even when the setting table
                // names them.
                if(column.DataType == typeof(string))
                {
                    //存在している行から対象カラム名が一致しているもののみ抽出、開始桁を基準に降順に並び替え
                    IEnumerable<DataRow> rowList = from row in
                                               stringConvertSettingTable.AsEnumerable()
                                           where (row.Field<string>("ColumnName") == column.ColumnName)
                                           orderby int.Parse(row.Field<string>("StartDigit")) descending
                                           select row;
                    // rowList is a deferred query, so it is evaluated again for every data row.
                    foreach (DataRow srcRow in srcTable.Rows)
                    {
                        // A DBNull cell yields "" here and is written back as an empty string.
                        string dataValue = srcRow[column].ToString();
                        string str = dataValue.TrimStart('?');
                        int keyStartPosition = dataValue.Length - str.Length;
                        foreach (DataRow row in rowList)
                        {
                            int startPosition = int.Parse(row.Field<string>("StartDigit"));
                            string patternName = row.Field<string>("PatternName");
                            if (string.IsNullOrEmpty(patternName)) continue;
                            DataTable convertPatternTable = patternDataSetDictionary[patternName];
                            foreach (DataRow patternRow in convertPatternTable.Rows)
                            {
                                string frontString = patternRow.Field<string>("BeforeValue");
                                string afterString = patternRow.Field<string>("AfterValue");
                                int start = startPosition - 1;

                                //条件に当てはまらなければ次のパターンへ進む
                                if (start + frontString.Length > str.Length) continue;
                                //変換文字を取り出し、変換
                                string convertStr = str.Substring(start, frontString.Length);

                                if (convertStr == frontString)
                                {
                                    //文字削除
                                    str = str.Remove(start, frontString.Length);
                                    //文字挿入
                                    str = str.Insert(start, afterString);
                                    break;
                                }
                            }
                        }
                        //キーの長さ分先頭に"?"を挿入　データ復号時に削除
                        for (int i = 0; i < keyStartPosition; i++)
                        {
                            str = str.Insert(0, "?");
                        }
                        srcRow[column] = str;
                    }
                }
            }
        }

        /// <summary>
        /// Decode works on srcString as given, with no '?' run removed. Positions therefore count
        /// from the first character of the input.
        /// </summary>
        public string Decode(string srcString, string columnName)
        {
            string str = srcString;
            //存在している行から対象カラム名が一致しているもののみ抽出、開始桁を基準に昇順に並び替え
            IEnumerable<DataRow> rowList = from row in
                                               stringConvertSettingTable.AsEnumerable()
                                           where (row.Field<string>("ColumnName") == columnName)
                                           orderby int.Parse(row.Field<string>("StartDigit")) ascending
                                           select row;
            foreach (DataRow row in rowList)
            {
                int startPosition = int.Parse(row.Field<string>("StartDigit"));
                string patternName = row.Field<string>("PatternName");
                if (string.IsNullOrEmpty(patternName)) continue;
                DataTable convertPattern = patternDataSetDictionary[patternName];

                foreach (DataRow patternRow in convertPattern.Rows)
                {
                    string afterString = patternRow.Field<string>("AfterValue");
                    string frontString = patternRow.Field<string>("BeforeValue");
                    int start = startPosition - 1;
                    //条件に当てはまらなければ次のパターンへ進む
                    if (start + afterString.Length - 1 >= str.Length) continue;
                    //変換文字を取り出し、変換
                    string convertStr = str.Substring(start, afterString.Length);

                    if (convertStr == afterString)
                    {
                        //文字削除
                        str = str.Remove(start, afterString.Length);
                        //文字挿入
                        str = str.Insert(start, frontString);
                        break;
                    }
                }
            }
            return str;
        }

        #endregion Method
    }
}
