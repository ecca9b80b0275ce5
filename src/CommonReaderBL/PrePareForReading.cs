/*
 * Builds a catalog table describing the scanned-data folders under a path, and sets up the three
 * entities a read needs: scanned data, read settings and sheet info. Both reading overloads follow
 * the same order. The sheet-info entity is built from the sheet types that the scanned-data entity
 * reports, so scanned data must be loaded before sheet info.
 */
using System.IO;
using System.Collections.Generic;
using System.Data;

using Core;
using Definition;

namespace CommonReaderBL
{
    class PrePareForReading
    {
        public PrePareForReading() { }

        public DataTable GetCatalog(string currentPath)
        {
            // Only the immediate subfolders of currentPath are listed. Each one becomes one
            // catalog row.
            string[] dataDirs = FileControler.GetSubFolders(currentPath);
            return CreateScannedDataInfoTable(dataDirs);
        }

        DataTable CreateScannedDataInfoTable(IEnumerable<string> scannedDataDirectoryPaths)
        {
            var table = new DataTable();
            table.Columns.Add("title", typeof(string));
            table.Columns.Add("sheetType", typeof(string));
            table.Columns.Add("creationTime", typeof(string));
            table.Columns.Add("sheetCount", typeof(int));
            // Captions hold the Japanese display labels. The English column names stay the keys
            // that SetField and other code look columns up by.
            table.Columns["title"].Caption = "タイトル";
            table.Columns["sheetType"].Caption = "シート型番";
            table.Columns["creationTime"].Caption = "作成日時";
            table.Columns["sheetCount"].Caption = "読み取り枚数";

            foreach (string dirPath in scannedDataDirectoryPaths)
            {
                var row = table.NewRow();
                DirectoryInfo di = new DirectoryInfo(dirPath);

                // The full directory path is used as the title, not just the folder name.
                row.SetField("title", dirPath);
                // Every row gets the same fixed sheet type text. Nothing is read from the folder's
                // contents.
                row.SetField("sheetType", "SN-XXXX");
                // Year-first, zero-padded 24-hour text, so sorting this string column as text also
                // sorts it by creation time.
                row.SetField("creationTime", di.CreationTime.ToString("yyyy/MM/dd HH:mm:ss"));
                // No sheets are counted here, so every row carries -1 in sheetCount.
                row.SetField("sheetCount", -1L);
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// 読み取り対象のデータフォルダと一致するデータベースデータを呼び出す
        /// 適切な読み取り設定、シート情報のセットアップを行う。
        /// </summary>
        public void PrePareReading(
            out ScannedDataEntity scannedDataEntity, 
            out ReadSettingEntity readSettingEntity, 
            out SheetInfoEntity sheetInfoEntity,
            string connStringScannedData,
            string connStringReadSetting,
            string connStringSheetInfo,
            string customSheetDirectoryPath,
            BaseDAO.DBType scannedDataDBType,
            BaseDAO.DBType readSettingDBType,
            BaseDAO.DBType sheetInfoSettingDBType)
        {
            scannedDataEntity = ScannedDataEntity.CreateScannedDataEntity(connStringScannedData, scannedDataDBType);
            readSettingEntity = ReadSettingEntity.CreateReadSettingEntity(connStringReadSetting, readSettingDBType);
            // Sheet info is loaded only for the sheet types found in the scanned data, which is
            // why this call depends on the entity created above.
            string[] sheetTypes = scannedDataEntity.GetSheetTypes();
            sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetDirectoryPath, sheetTypes, sheetInfoSettingDBType);
        }

        public void PrePareReading(
         out ScannedDataEntity scannedDataEntity,
         long parentDataUnitID,
         out ReadSettingEntity readSettingEntity,
         out SheetInfoEntity sheetInfoEntity,
         string connStringScannedData,
         string connStringReadSetting,
         string connStringSheetInfo,
         string customSheetDirectoryPath,
         BaseDAO.DBType scannedDataDBType,
         BaseDAO.DBType readSettingDBType,
         BaseDAO.DBType sheetInfoSettingDBType,
         bool isFrameLess)
        {
            // Scanned data is loaded for one parent data unit, with a constant true and the
            // frameless flag passed on. Read settings and sheet info are then built exactly as in
            // the other overload.
            scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, parentDataUnitID, scannedDataDBType,true,isFrameLess);
            readSettingEntity = ReadSettingEntity.CreateReadSettingEntity(connStringReadSetting, readSettingDBType);
            string[] sheetTypes = scannedDataEntity.GetSheetTypes();
            sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetDirectoryPath, sheetTypes, sheetInfoSettingDBType);
        }
    }
}
