/*
 * Reads and writes check states kept as one-row tables inside a DataSet stored as XML, with one
 * table per output choice. IsChecked falls back to the given default whenever the file, table,
 * row, column or value is missing or cannot be parsed. Save loads the existing file first, updates
 * or creates only the named tables, and rewrites the whole file with its schema.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace DigitalScoring
{
    /// <summary>
    /// 出力設定ファイル（choiceOutPutsetting.xml）の出力項目のチェック状態を読み書きする。
    /// 項目ごとに1つの表（列 checkCol と itemName、1行）で、帳票出力画面と同じ表を使う。
    /// 書くときはファイルにある他の表をそのまま残す。
    /// </summary>
    internal static class OutputChoiceSetting
    {
        /// <summary>分類項目別得点</summary>
        internal const string TABLE_CATEGORY = "choiceCategoryOutPut";
        /// <summary>答案用紙の二値化（濃度調整画像の設定を適用する）</summary>
        internal const string TABLE_BINARIZATION = "ScoringResultBinarization";
        /// <summary>合計得点の得点枠</summary>
        internal const string TABLE_TOTAL_SCORING_FRAME = "choiceTotalScoringFrameOutPut";
        /// <summary>分類項目別の得点枠</summary>
        internal const string TABLE_CATEGORY_SCORING_FRAME = "choiceCategoryScoringFrameOutPut";

        /// <summary>
        /// 指定した表のチェック状態を返す。ファイルや表が無いときは defaultValue。
        /// </summary>
        internal static bool IsChecked(string xmlFilePath, string tableName, bool defaultValue)
        {
            if (string.IsNullOrEmpty(xmlFilePath) || !File.Exists(xmlFilePath))
            {
                return defaultValue;
            }
            using (var ds = new DataSet())
            {
                // The whole file is loaded even to read a single table.
                ds.ReadXml(xmlFilePath);
                if (!ds.Tables.Contains(tableName) || ds.Tables[tableName].Rows.Count == 0 || !ds.Tables[tableName].Columns.Contains("checkCol"))
                {
                    return defaultValue;
                }
                bool value;
                // Values are stored as text such as "True"; anything bool.TryParse rejects gives
                // the default.
                return bool.TryParse(ds.Tables[tableName].Rows[0]["checkCol"].ToString(), out value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// 表名ごとに（項目名, チェック状態）を書き込む。ファイルのフォルダが無いときは書かない。
        /// </summary>
        internal static void Save(string xmlFilePath, IDictionary<string, KeyValuePair<string, bool>> choices)
        {
            // A missing folder is not created, and nothing is written.
            if (string.IsNullOrEmpty(xmlFilePath) || !Directory.Exists(Path.GetDirectoryName(xmlFilePath)))
            {
                return;
            }
            using (var ds = new DataSet())
            {
                if (File.Exists(xmlFilePath))
                {
                    ds.ReadXml(xmlFilePath);
                }
                foreach (var choice in choices)
                {
                    // Missing tables and columns are added, so the first save creates the
                    // structure that IsChecked reads.
                    DataTable table = ds.Tables.Contains(choice.Key) ? ds.Tables[choice.Key] : ds.Tables.Add(choice.Key);
                    if (!table.Columns.Contains("checkCol")) table.Columns.Add("checkCol");
                    if (!table.Columns.Contains("itemName")) table.Columns.Add("itemName");
                    // Only row 0 is used, and an existing row is overwritten in place.
                    if (table.Rows.Count == 0) table.Rows.Add(table.NewRow());
                    DataRow row = table.Rows[0];
                    // bool.ToString writes "True" or "False", which IsChecked parses back.
                    row["checkCol"] = choice.Value.Value.ToString();
                    row["itemName"] = choice.Value.Key;
                }
                // The inline schema lets the next ReadXml rebuild the tables and columns even when
                // a value is empty.
                ds.WriteXml(xmlFilePath, XmlWriteMode.WriteSchema);
            }
        }
    }
}
