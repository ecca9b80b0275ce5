/*
 * Conversion patterns are kept as ".sssetting" XML files, each holding a DataSet with a
 * "PatternTable" of pattern content and a one-row "PropertyTable" of Details and IsPreSet, written
 * together with the schema so reading restores the column types. SavePatternTable builds that
 * DataSet from a caller's table and writes it. GetPatternListTable reads every such file directly
 * in a directory into a list of name, details and preset flag. Listed names come from file names
 * through Normalization.NameRestoration, while saving, loading and deleting turn a name into a
 * file name through Normalization.ToSafetyName.
 */
using Core;
using System;
using System.Data;
using System.IO;

namespace CommonSettingBL
{
    /// <summary>
    /// パターンファイルに関するロジックを実装。
    /// </summary>
    public class OutputConvertSettingBL
    {
        /// <summary>
        /// The writer and the reader share these table names; a file whose tables are named
        /// otherwise yields null when looked up by them.
        /// </summary>
        private const string protertyTableName = "PropertyTable";
        private const string patternTableName = "PatternTable";

        /// <summary>
        /// 変換パターンファイルから、一覧テーブルを作成して取得。
        /// </summary>
        /// <param name="patternFileDirectoryPath">変換パターンファイルのパス</param>
        /// <returns></returns>
        public static DataTable GetPatternListTable(string patternFileDirectoryPath)
        {
            // ディレクトリ直下のファイルを取得。
            var filePathList = FileControler.GetFiles(patternFileDirectoryPath, "sssetting", SearchOption.TopDirectoryOnly);

            // データテーブルを用意
            var expTable = new DataTable();
            expTable.TableName = "PatternListTable";
            expTable.Columns.Add("PatternName", typeof(string));
            expTable.Columns.Add("Details", typeof(string));
            expTable.Columns.Add("IsPreSet", typeof(bool));

            // ファイルから変換パターンを取得。
            foreach (var filePath in filePathList)
            {
                // ファイルからデータセット化して取得。
                DataSet expSet = GetDataSetFromPatternFile(filePath);

                // Relies on the single row that CreatePropertyTable writes; a file without this
                // table or row throws here, and the whole listing fails rather than skipping that
                // file.
                var propTable = expSet.Tables[protertyTableName];
                var propTableRow = propTable.Rows[0];

                var patternTable = expSet.Tables[patternTableName];

                var row = expTable.NewRow();

                // ファイルから名前を取得。
                string patternName = Normalization.NameRestoration(Path.GetFileNameWithoutExtension(filePath));

                // プロパティから、詳細を取得。
                var details = propTableRow.Field<string>("Details");

                // プロパティから、初期設定（削除時使用するパターンかどうか）を取得。
                var isPreSet = Convert.ToBoolean(propTableRow.Field<object>("IsPreSet"));

                // セットした情報を一覧に追加。
                row.SetField<string>("PatternName", patternName);
                row.SetField<string>("Details", details);
                // Details may be null. IsPreSet went through Convert.ToBoolean on an object, so a
                // DBNull cell, which Field<object> returns as null, lists as false.
                row.SetField<bool>("IsPreSet", isPreSet);
                expTable.Rows.Add(row);
            }

            return expTable;
        }

        /// <summary>
        /// 変換パターンファイルからデータセットを取得。
        /// </summary>
        /// <param name="patternFilePath"></param>
        /// <returns></returns>
        private static DataSet GetDataSetFromPatternFile(string patternFilePath)
        {
            // ReadSchema uses the inline schema that WriteSchema put in the file, so IsPreSet
            // comes back typed as bool rather than as text.
            var expSet = new DataSet();
            // 第2引数で、スキーマの読み込みを指定。
            expSet.ReadXml(patternFilePath, XmlReadMode.ReadSchema);

            return expSet;
        }

        /// <summary>
        /// 指定したパターンのパターン内容テーブルを取得する。
        /// </summary>
        /// <param name="patternFileDirectoryPath"></param>
        /// <param name="patternName"></param>
        /// <returns></returns>
        public static DataTable GetPatternTable(string patternFileDirectoryPath, string patternName)
        {
            // Uses the same name-to-file rule as SavePatternTable, so a name saved there is found
            // here.
            string fileName = Normalization.ToSafetyName(patternName) + ".sssetting";
            string filePath = Path.Combine(patternFileDirectoryPath, fileName);

            if (File.Exists(filePath))
            {
                var patterDs = GetDataSetFromPatternFile(filePath);
                return patterDs.Tables[patternTableName];
            }
            else
            {
                // A missing file throws instead of returning null, so callers must catch
                // ArgumentException or check the list first.
                throw new ArgumentException("変換パターンファイルが見つかりません");
            }
        }

        /// <summary>
        /// パターンファイル内容テーブルを保存する。
        /// </summary>
        /// <param name="patternFileDirectoryPath">パターンファイルを保存ディレクトリのパス</param>
        /// <param name="patternName"></param>
        /// <param name="patternTable"></param>
        /// <param name="details"></param>
        public static void SavePatternTable(string patternFileDirectoryPath, string patternName, DataTable patternTable, string details)
        {
            // ファイル保存処理

            // パスの安全化。
            patternName = Normalization.ToSafetyName(patternName);

            // 保存先ディレクトリが無ければ作成する。
            if (!Directory.Exists(patternFileDirectoryPath))
            {
                // CreateDirectory also creates any missing parent directories.
                Directory.CreateDirectory(patternFileDirectoryPath);
            }

            var patternFilePath = Path.Combine(patternFileDirectoryPath, patternName + ".sssetting");

            // ユーザーによって保存したファイルなので、削除時使用パターンではない。
            bool isPreSet = false;

            // プロパティテーブル作成
            var propTable = CreatePropertyTable(patternName, details, isPreSet);

            // パターンファイルの内容テーブル
            var patternTableForSave = patternTable.Copy();
            // The copy leaves the caller's table and its name untouched, and it can join the new
            // DataSet even if the original already belongs to another one. Renaming it lets
            // GetPatternTable find it whatever the caller named it.
            patternTableForSave.TableName = patternTableName;

            // パターンデータセットを作成
            var patternDataSet = new DataSet();
            patternDataSet.Tables.Add(patternTableForSave);
            // IsPreSet is always false here, so every pattern saved through this method lists as
            // not preset.
            patternDataSet.Tables.Add(CreatePropertyTable(patternName, details, isPreSet));

            // Writing to the path replaces any existing file of the same name, so saving under an
            // existing name overwrites that pattern.
            patternDataSet.WriteXml(patternFilePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// プロパティテーブルを作成。
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="details"></param>
        /// <param name="isPreSet"></param>
        /// <returns></returns>
        private static DataTable CreatePropertyTable(string patternName, string details, bool isPreSet)
        {
            // Holds exactly one row; GetPatternListTable reads only Rows[0].
            var propTable = new DataTable();
            propTable.TableName = protertyTableName;
            propTable.Columns.Add("Details", typeof(string));
            propTable.Columns.Add("IsPreSet", typeof(bool));

            var row = propTable.NewRow();

            row.SetField<string>("Details", details);
            row.SetField<bool>("IsPreSet", isPreSet);

            propTable.Rows.Add(row);

            return propTable;
        }

        /// <summary>
        /// 変換パターンファイルを削除する
        /// </summary>
        /// <param name="patternFileDirectoryPath"></param>
        /// <param name="patternName"></param>
        public static void DeletePattern(string patternFileDirectoryPath, string patternName)
        {
            string fileName = Normalization.ToSafetyName(patternName) + ".sssetting";
            string filePath = Path.Combine(patternFileDirectoryPath, fileName);

            // Unlike GetPatternTable, a missing file is silently ignored, so deleting twice does
            // not fail.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }
}
