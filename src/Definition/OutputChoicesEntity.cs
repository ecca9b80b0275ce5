/*
 * Loads and saves the output choices for one read-data folder, kept as an XML DataSet file with
 * its schema. The file holds a "groups" table that says which groups to output and a one-row
 * "outputValue" table with the strings written for marked and unmarked answers.
 * CreateOutputChoicesEntity is the only way to get an instance. It looks for
 * OutputChoices.sssetting in the folder, copies a user-registered file from the config
 * CustomSetting/outputSetting/<sheet type> folder when that file is absent, and otherwise writes a
 * default file built from the scanned groups. Changes made through the properties stay in memory
 * until Save writes the file back.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Core;

namespace Definition
{
    public class OutputChoicesEntity
    {
        /// <summary>
        /// Everything the properties read and write lives in this DataSet, so the file on disk
        /// changes only when Save runs.
        /// </summary>
        private DataSet ds;

        private string settingFilePath = "";

        /// <summary>
        /// Reading with ReadSchema restores the stored column types, which lets CheckUseColumn cast
        /// the "use" column straight to bool.
        /// </summary>
        private OutputChoicesEntity(string settingFilePath)
        {
            this.settingFilePath = settingFilePath;

            ds = new DataSet();
            ds.ReadXml(this.settingFilePath, XmlReadMode.ReadSchema);
        }

        public DataTable GroupDt
        {
            get
            {
                return ds.Tables["groups"];
            }
            // The replacement table must itself be named "groups", or the getter will not find it
            // again after the swap.
            set
            {
                ds.Tables.Remove("groups");
                ds.Tables.Add(value);
            }
        }

        public string OutputValue_Marked
        {
            get
            {
                // Reads row 0, so the file must hold at least one outputValue row or this throws.
                return ds.Tables["outputValue"].Rows[0]["marked"].ToString();
            }
            set
            {
                ds.Tables["outputValue"].Rows[0]["marked"] = value;
            }
        }

        public string OutputValue_Nomark
        {
            get
            {
                return ds.Tables["outputValue"].Rows[0]["nomark"].ToString();
            }
            set
            {
                ds.Tables["outputValue"].Rows[0]["nomark"] = value;
            }
        }

        public void Save()
        {
            ds.WriteXml(settingFilePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Scans the rows for a groupName equal to the given name and returns the first match's use
        /// flag; a name with no row gives false.
        /// </summary>
        public bool CheckUseColumn(string columnName)
        {
            foreach (DataRow dr in GroupDt.Rows)
            {
                if (dr["groupName"].ToString() == columnName)
                {
                    return (bool)dr["use"];
                }
            }
            return false;
        }

        /// <summary>
        /// 出力するかどうかをチェックする値のエンティティを作成する
        /// </summary>
        /// <param name="readDataFolderPath">読み込みフォルダのパス</param>
        /// <param name="scannedDataEntity">スキャンしたデータのセッ</param>
        /// <returns></returns>
        public static OutputChoicesEntity CreateOutputChoicesEntity(string readDataFolderPath, ScannedDataEntity scannedDataEntity)
        {
            string settingFilePath = GetSettingFilePath(readDataFolderPath);
            if (!File.Exists(settingFilePath))
            {
                setCustomOutputSettingFile(scannedDataEntity, settingFilePath);//出力設定ファイルがコピーされます。
            }

            // Checked again because the copy step only acts when the user has registered a file;
            // if nothing was copied, a default file is built here.
            if (!File.Exists(settingFilePath))
            {


                DataSet tempDs = new DataSet("outputChoices");

                tempDs.Tables.Add(createNewGroupsDt(scannedDataEntity));//各グループの一レコード分のDataSetを取得して、カスタムセッティングにコピーします。

                tempDs.Tables.Add(createNewValueDt());//出力値设定

                // Writing with the schema keeps the column types, which the constructor's
                // ReadSchema read then restores.
                tempDs.WriteXml(settingFilePath, XmlWriteMode.WriteSchema);
            }

            return new OutputChoicesEntity(settingFilePath);
        }

        /// <summary>
        /// ユーザーが登録した出力設定ファイルがある場合、それをコピーします。
        /// </summary>
        /// <param name="destSettingFilePath">出力設定ファイルのコピー先</param>
        private static void setCustomOutputSettingFile(ScannedDataEntity scannedDataEntity, string destSettingFilePath)
        {
            string[] sheetTypes = scannedDataEntity.GetSheetTypes();//この名前で出力設定ファイルの folder 名を判定します。

            // Copies the first file found and stops there, so any further file in the same or a
            // later sheet-type folder is not used.
            foreach (string sheetType in sheetTypes)
            {
                // Builds <user config dir>/CustomSetting/outputSetting/<sheetType>; sheet types
                // are tried in the order GetSheetTypes returns them.
                string sheetConfigFolderPath =Path.Combine(Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "CustomSetting", "outputSetting"), sheetType);
                if (Directory.Exists(sheetConfigFolderPath))//ユーザーが出力設定ファイルを登録しているかどうか
                {
                    IEnumerable<string> settingFilePaths = Directory.GetFiles(sheetConfigFolderPath);
                    foreach (string settingFilePath in settingFilePaths)
                    {
                        // File.Copy without overwrite would throw if the destination existed, but
                        // the caller only gets here after finding it absent.
                        File.Copy(settingFilePath, destSettingFilePath);//出力設定ファイルをコピー先にコピーします。
                        return;
                    }
                }
            }
        }

        private static DataTable createNewGroupsDt(ScannedDataEntity scannedDataEntity)
        {
            DataTable groupsDt = new DataTable("groups");
            groupsDt.Columns.Add("groupID", typeof(Int32));
            groupsDt.Columns.Add("use", typeof(bool));
            groupsDt.Columns.Add("groupName", typeof(string));

            DataRow[] allGroups = getGroups(scannedDataEntity);

            foreach (DataRow row in allGroups)
            {
                DataRow newRow = groupsDt.NewRow();
                groupsDt.Rows.Add(newRow);

                // Goes through Object and Convert because getGroups reads groupID as Int64, while
                // this table stores Int32.
                int groupId = Convert.ToInt32(row.Field<Object>("groupID"));
                string displayName = Convert.ToString(row.Field<Object>("displayName"));

                newRow["groupID"] = groupId;
                // Every group starts unchecked, so a default file outputs no group until the user
                // turns one on.
                newRow["use"] = false;
                newRow["groupName"] = displayName;
            }
            return groupsDt;
        }

        /// <summary>スキャン済の画像データから、グループのデータを取得する。</summary>
        private static DataRow[] getGroups(ScannedDataEntity scannedDataEntity)
        {
            DataRow[] allGroups = scannedDataEntity.GetGroups();

            List<DataRow> useGroups = new List<DataRow>();

            foreach (DataRow row in allGroups)
            {
                int groupId = (int)row.Field<Int64>("groupID");
                IEnumerable<DataRow> markCategories = scannedDataEntity.GetMarkCategory(groupId);

                // Only the first category's markGroupType is tested; any later categories of the
                // group are ignored.
                if (markCategories.Count() > 0 && (markCategories.First().Field<Int64>("markGroupType") & (long)Enums.MarkGroupType.answer) == (long)Enums.MarkGroupType.answer  //マークグループかどうか
                     && ((markCategories.First().Field<Int64>("markGroupType") & (long)Enums.MarkGroupType.scoring) != (long)Enums.MarkGroupType.scoring))
                {
                    useGroups.Add(row);
                }
            }

            return useGroups.ToArray();
        }

        private static DataTable createNewValueDt()
        {
            DataTable valueDt = new DataTable("outputValue");
            valueDt.Columns.Add("marked", typeof(string));
            valueDt.Columns.Add("nomark", typeof(string));

            DataRow newRow = valueDt.NewRow();
            valueDt.Rows.Add(newRow);

            // Defaults are "1" for a marked choice and "0" for an unmarked one.
            newRow["marked"] = "1";
            newRow["nomark"] = "0";
            return valueDt;
        }

        public static string GetSettingFilePath(string readDataFolderPath)
        {
            // The file name is fixed, so each read-data folder has exactly one choices file.
            return Path.Combine(readDataFolderPath, "OutputChoices.sssetting");
        }
    }
}
