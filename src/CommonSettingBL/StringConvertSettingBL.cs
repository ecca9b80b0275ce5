/*
 * Manages string conversion patterns and their assignment to scanned data. Each pattern is an
 * .sssetting XML file named after the pattern, holding a PatternTable of conversions and a one-row
 * PropertyTable of metadata. Saving writes the schema into the file and loading reads it back, so
 * column types survive the round trip. GetPatternListTable summarizes every file in a directory as
 * one row per pattern. The settings that link patterns to scanned data units go either through a
 * ScannedDataEntity or through ScannedDataDAO on a SQLite store, where CheckPatternUsed counts
 * references by pattern name.
 */
using CommonXDAO;
using Core;
using Definition;
using System;
using System.Data;
using System.IO;

namespace CommonSettingBL
{
    /// <summary>
    /// 文字列変換設定画面に関わるビジネスロジック
    /// </summary>
    public class StringConvertSettingBL
    {
        /// <summary>
        /// 変換パターンのプロパティテーブル名
        /// </summary>
        private const string protertyTableName = "PropertyTable";
        /// <summary>
        /// 変換パターンのパターンテーブル名
        /// </summary>
        private const string patternTableName = "PatternTable";

        /// <summary>
        /// 指定したパス中にある、設定ファイル(.sssetting)から、
        /// 変換パターン名、変換前文字数、説明、標準設定パターン判別、ユーザー設定パターン判別
        /// で構成されたデータテーブルを返す
        /// </summary>
        /// <returns></returns>
        public static DataTable GetPatternListTable(string patternFileDirectoryPath)
        {
            // Only the top directory of patternFileDirectoryPath is searched.
            var patternFiles = FileControler.GetFiles(patternFileDirectoryPath, "sssetting", SearchOption.TopDirectoryOnly);


            System.Data.DataTable patternListTable = new DataTable();
            patternListTable.TableName = "PatternListTable";
            patternListTable.Columns.Add("PatternName", typeof(string));
            patternListTable.Columns.Add("BeforeValueLength", typeof(int));
            patternListTable.Columns.Add("Details", typeof(string));
            patternListTable.Columns.Add("IsPreSet", typeof(bool));
            patternListTable.Columns.Add("IsCustomSet", typeof(bool));
            
            // Each file found adds one row, built from the first row of its PropertyTable. A file
            // whose PropertyTable has no rows makes Rows[0] fail.
            foreach (var patternFile in patternFiles)
            {
                DataSet dataSetFromPetternFile = GetDataSetFromPatternFile(patternFile);
                DataTable patternTable = dataSetFromPetternFile.Tables[protertyTableName];

                var patternTableRow = patternTable.Rows[0];
                DataTable patternTable2 = dataSetFromPetternFile.Tables[patternTableName];
                var dataRow = patternListTable.NewRow();
                // The name comes from the file name, not from the file's contents.
                // SavePatternTable writes that file name through Normalization.ToSafetyName, and
                // here it is read back through Normalization.NameRestoration.
                string patternName = Normalization.NameRestoration(Path.GetFileNameWithoutExtension(patternFile));
                // The value is read as object and then converted, so it is accepted whether the
                // stored column holds an int, a long or a string of digits.
                int beforeValueLength = Convert.ToInt32(patternTableRow.Field<object>("BeforeValueLength"));
                string details = patternTableRow.Field<string>("Details");
                bool isPreSet = Convert.ToBoolean(patternTableRow.Field<object>("IsPreSet"));
                //PatternTable.sssettingについては全ソフトでIsCustomSetがつまる設定
                bool isCustomSet = false;

                // Files whose PropertyTable has no IsCustomSet column count as not custom.
                // CreatePropertyTable never writes that column, so files saved by this class read
                // as false.
                if (patternTable.Columns.Contains("IsCustomSet"))
                {
                    isCustomSet = Convert.ToBoolean(patternTableRow.Field<object>("IsCustomSet"));
                }

                dataRow.SetField("PatternName", patternName);
                dataRow.SetField("BeforeValueLength", beforeValueLength);
                dataRow.SetField("Details", details);
                dataRow.SetField("IsPreSet", isPreSet);
                dataRow.SetField("IsCustomSet", isCustomSet);
                patternListTable.Rows.Add(dataRow);
            }
            return patternListTable;
        }

        /// <summary>
        /// 変換パターンファイルからデータセットを返す
        /// </summary>
        /// <param name="patternFilePath"></param>
        /// <returns></returns>
        private static DataSet GetDataSetFromPatternFile(string patternFilePath)
        {
            var dataSetFromPatternFile = new System.Data.DataSet();
            // ReadSchema applies the inline schema written by SavePatternTable, which keeps typed
            // columns such as the int BeforeValueLength and the bool IsPreSet.
            dataSetFromPatternFile.ReadXml(patternFilePath, System.Data.XmlReadMode.ReadSchema);
            return dataSetFromPatternFile;
        }

        /// <summary>
        /// 変換パターンが保存されているファイルのあるディレクトリのパス、
        /// 変換パターン名を指定して、変換パターン用テーブルを取得する
        /// </summary>
        /// <param name="patternFileDirectoryPath"></param>
        /// <param name="patternName"></param>
        /// <returns></returns>
        public static DataTable GetPatternTable(string patternFileDirectoryPath, string patternName)
        {
            // The path is built the same way SavePatternTable builds it, so a pattern name finds
            // the file that was saved under that name.
            string patternFileName = Normalization.ToSafetyName(patternName) + ".sssetting";
            string patternFilePath = Path.Combine(patternFileDirectoryPath, patternFileName);

            if (File.Exists(patternFilePath))
            {
                DataSet dataSetFromPatternFile = GetDataSetFromPatternFile(patternFilePath);
                // The returned table still belongs to the loaded DataSet; to add it to another
                // DataSet it would first need a Copy, as SavePatternTable does.
                return dataSetFromPatternFile.Tables[patternTableName];
            }
            else
            {
                // A missing file raises ArgumentException rather than returning null or an empty
                // table.
                throw new ArgumentException("変換パターンファイルが見つかりません");
            }
        }

        /// <summary>
        /// 変換パターンが保存されているファイルのあるディレクトリのパス、
        /// 変換パターン名を指定して、変換パターン用テーブルを保存する
        /// </summary>
        /// <param name="patternFileDirectoryPath"></param>
        /// <param name="patternName"></param>
        /// <returns></returns>
        public static void SavePatternTable(string patternFileDirectoryPath, string patternName, DataTable patternTable, string details)
        {
            // The sanitized name is used for the file name.
            patternName = Normalization.ToSafetyName(patternName);
            string patternFilePath = Path.Combine(patternFileDirectoryPath, patternName + ".sssetting");
            int beforeValueLength;
            // BeforeValueLength is the length of the first row's BeforeValue; for example, "ABC"
            // gives 3. Other rows are not checked, and an empty table stores 0.
            if (patternTable.Rows.Count > 0)
            {
                beforeValueLength = patternTable.Rows[0].Field<string>("BeforeValue").Length;
            }
            else
            {
                beforeValueLength = 0;
            }
            // Patterns saved here are always marked as not preset.
            bool isPreSet = false;
            CreatePropertyTable(patternName, beforeValueLength, details, isPreSet);

            DataSet dataSetFromPatternFile = new DataSet();
            // Copying leaves the caller's table unchanged, because renaming it or adding it to
            // this DataSet would alter it. Tables.Add also throws if a table already belongs to
            // another DataSet.
            var patternTableCopy = patternTable.Copy();
            patternTableCopy.TableName = patternTableName;
            dataSetFromPatternFile.Tables.Add(patternTableCopy);

            dataSetFromPatternFile.Tables.Add(CreatePropertyTable(patternName, beforeValueLength, details, isPreSet));

            // Writing the schema lets GetDataSetFromPatternFile restore the column types, and an
            // existing file with the same name is replaced.
            dataSetFromPatternFile.WriteXml(patternFilePath, System.Data.XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// プロパティテーブルの作成
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="beforeValueLength"></param>
        /// <param name="details"></param>
        /// <param name="isPreSet"></param>
        /// <returns></returns>
        private static DataTable CreatePropertyTable(string patternName, int beforeValueLength, string details, bool isPreSet)
        {
            // The table holds a single row, and patternName is not written into it; the pattern's
            // name is carried by the file name alone.
            DataTable propertyTable = new DataTable();
            propertyTable.TableName = protertyTableName;
            propertyTable.Columns.Add("BeforeValueLength", typeof(int));
            propertyTable.Columns.Add("Details", typeof(string));
            propertyTable.Columns.Add("IsPreSet", typeof(bool));

            var rowTable = propertyTable.NewRow();

            rowTable.SetField("BeforeValueLength", beforeValueLength);
            rowTable.SetField("Details", details);
            rowTable.SetField("IsPreSet", isPreSet);

            propertyTable.Rows.Add(rowTable);

            return propertyTable;
        }


        /// <summary>
        /// スキャンデータの取りまとめを行うエンティティと
        /// スキャンデータの情報が入ったデータテーブルを渡す
        /// データテーブルにはスキャンデータIDを文字列変換設定する
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <returns></returns>
        public static DataTable GetStringConvertSettingTable(ScannedDataEntity scannedDataEntity)
        {

            // Delegates to the entity; no database is opened here.
            return scannedDataEntity.GetStringConvertSetting();

        }

        /// <summary>
        /// スキャンデータの情報が入ったデータテーブルを渡す
        /// データテーブルにはスキャンデータIDを文字列変換設定する
        /// </summary>
        /// <param name="parentDataUnitID"></param>
        /// <param name="scannedDataConnectionString"></param>
        /// <returns></returns>
        public static DataTable GetStringConvertSettingTable(long parentDataUnitID, string scannedDataConnectionString)
        {
            DataTable stringConvertSettingTable;
            // Opens the scanned-data store as SQLite and disposes the DAO before returning the
            // table it loaded.
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(scannedDataConnectionString, Core.BaseDAO.DBType.SQLite, false))
            {
                stringConvertSettingTable = scannedDataDAO.GetStringConvertSettingByParentDataUnitID(parentDataUnitID);
            }
            return stringConvertSettingTable;
        }

        /// <summary>
        /// スキャンデータの取りまとめを行うエンティティ、
        /// IDが入った変換パターン用のテーブルを渡す
        /// データテーブルにはスキャンデータIDを文字列変換設定する
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <param name="stringConvertSettingTable"></param>
        public static void SaveStringConvertSettingTable(ScannedDataEntity scannedDataEntity, DataTable stringConvertSettingTable)
        {
            // Passes the table to the entity as given.
            scannedDataEntity.SetStringConvertSetting(stringConvertSettingTable);
        }

        /// <summary>
        /// スキャンデータの取りまとめを行うエンティティ、
        /// IDが入った変換パターン用のテーブルを渡す
        /// データテーブルにはスキャンデータIDを文字列変換設定する
        /// </summary>
        /// <param name="parentDataUnitID"></param>
        /// <param name="connStringScannedData"></param>
        /// <param name="stringConvertSettingTable"></param>
        public static void SaveStringConvertSettingTable(long parentDataUnitID, string connStringScannedData, DataTable stringConvertSettingTable)
        {
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connStringScannedData, Core.BaseDAO.DBType.SQLite, false))
            {
                // An empty table deletes every setting of the parent data unit instead of
                // committing nothing, so saving an empty table clears that unit's stored settings.
                if (stringConvertSettingTable.Rows.Count == 0)
                {
                    scannedDataDAO.DeleteStringConvertSettingByParentDataUnitID(parentDataUnitID);
                }
                else
                {
                    scannedDataDAO.CommitStringConvertSetting(stringConvertSettingTable, parentDataUnitID);
                }
            }
        }

        /// <summary>
        /// 変換パターンが変換設定ファイルで使用されているかどうかを返す
        /// もし使用されているのなら、trueを返す
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="connStringScannedData"></param>
        /// <returns></returns>
        public static bool CheckPatternUsed(string patternName, string connStringScannedData)
        {
            using (ScannedDataDAO scannedDataDAO = new ScannedDataDAO(connStringScannedData, Core.BaseDAO.DBType.SQLite, false))
            {
                // Any count above 0 means the pattern is referenced, so the method returns true.
                int count = scannedDataDAO.GetCountStringConvertPatternUsed(patternName);
                return count > 0;
            }
        }
    }
}
