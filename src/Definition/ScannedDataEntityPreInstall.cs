/*
 * Supplies the data set for the initial-settings edit screen. After the base constructor runs, it
 * reloads the scanned data set through the pre-install query with an empty serial number. It then
 * refreshes max ids, string conversion settings and the correct-answer image file, and rebuilds
 * the cell dictionaries from the new set.
 */
using System.Windows.Forms;
using Core;
using static Core.BaseDAO;
using Core.Exceptions;
using CommonXDAO;

namespace Definition
{
    /// <summary>
    /// 初期設定を提供します
    /// 初期設定編集画面用
    /// </summary>
    public class ScannedDataEntityPreInstall : ScannedDataEntityUseDataUnit
    {
        public ScannedDataEntityPreInstall(string scannedDataConnectionString, long parentDataUnitID,
            DBType targetDBType)
            :base(scannedDataConnectionString, parentDataUnitID, targetDBType, true, false, false)
        {
            connectionString = scannedDataConnectionString;
            this.targetDBType = targetDBType;
            using (CommonXDAO.ScannedDataDAO DAO = new CommonXDAO.ScannedDataDAO(scannedDataConnectionString, targetDBType, false))
            {
                // Overwrites whatever the base constructor assigned to scannedDataSet, so the max
                // ids and dictionaries below come from the pre-install data.
                scannedDataSet = DAO.GetScannedDataSetPreInstall(parentDataUnitID, "", true, true);
                maxIdNumbers = GetMaxIdNumbers(scannedDataSet, DAO);
                StringConvertSettingTable =
                    DAO.GetStringConvertSettingByParentDataUnitID(parentDataUnitID);
                correctAnswerImageFile =
                    DAO.GetCorrctAnswerImageFileByParentDataUnitID(parentDataUnitID);
            }

            // 辞書作成
            CreateScannedDataCellDictionaryAndOriginalCellValueDictionary(scannedDataSet);
            // Assigned only after the dictionaries are built.
            this.parentDataUnitID = parentDataUnitID;

        }
    }
}
