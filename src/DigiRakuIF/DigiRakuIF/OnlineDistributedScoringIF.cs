/*
 * Collects online distributed scoring results and writes the CSV of question settings used online,
 * forwarding to OnlineDistributedScoringBL. MergeFileCheckToMerge chains two steps: it first asks
 * the business layer for the file to collect, then imports it only if one was found.
 */
using DigiRakuBL;
using System.Windows;

namespace DigiRakuIF
{
    public class OnlineDistributedScoringIF
    {
        #region 採点結果回収

        /// <summary>
        /// DBへの問題設定のコピー(採点者ID=>0のレコードが追加される）
        /// </summary>
        /// <param name="importFilePathList">.dsorファイルのパスがフルパスでコンテナに入ったもの。今回はひとつしか入っていないが、ループで回す</param>
        /// <param name="rootSaveDirectoryPath">ルートディレクトリパス</param>
        /// <param name="owner">親ウィンドウ</param>
        /// <param name="dataUnitID">ScannedData_0xxxのデータのDataUnitID</param>
        public static bool OnlineImportResult(string importFilePathList, string rootSaveDirectoryPath, Window owner, long dataUnitID)
        {
            // The parameter named importFilePathList holds one path string, not a list, and is
            // forwarded as is.
            return OnlineDistributedScoringBL.OnLineImportResult(importFilePathList, rootSaveDirectoryPath, owner, dataUnitID);
        }

        /// <summary>
        /// 回収したファイルにゴミが含まれていないかチェック
        /// </summary>
        /// <param name="dataUnitID">ScannedData_0xの「DataUnitID」</param>
        /// <param name="dataFolderUserID">管理者ID</param>
        /// <param name="rootSaveDirectoryPath">ルートディレクトリパス</param>
        /// <param name="w"></param>
        /// <returns>インポートファイルのパスがフルパスでコンテナに入ったもの。今回はひとつしか入っていないが、ループで回す。Closeされた場合nullを返す</returns>
        public static string MergeFileCheckToMerge(long dataUnitID, string dataFolderUserID, string rootSaveDirectoryPath, Window w)
        {
            // A null return means there is nothing importable for this data unit and
            // administrator, and the import step is skipped.
            string filePath = OnlineDistributedScoringBL.GetMergeFileCheck(dataUnitID, dataFolderUserID, rootSaveDirectoryPath);

            //回収する件数が0Byte未満、または鍵付ファイルが存在する場合→出力不可
            if (filePath != null)
            {
                // The window w becomes the owner for the import.
                if (!OnlineImportResult(filePath, rootSaveDirectoryPath, w, dataUnitID))
                {
                    // A failed or closed import also returns null, so a caller cannot tell it
                    // apart from the nothing-to-import case.
                    return null;
                }
            }

            // Reached with the checked path after a successful import, or with null when the check
            // found nothing; e.g. path X and an import returning true give X.
            return filePath;
        }

        #endregion 採点結果回収

        /// <summary>
        /// オンライン配布採点機能に使用するCSVファイルを出力します。<br/>
        /// オンライン配布採点で使用する問題設定情報を記載します。
        /// </summary>
        /// <param name="connectionString"></param>
        public static void CreateOnlineData(string connectionString)
        {
            // The connection string is passed straight through; nothing is returned.
            OnlineDistributedScoringBL.CreateOnlineData(connectionString);
        }
    }
}
