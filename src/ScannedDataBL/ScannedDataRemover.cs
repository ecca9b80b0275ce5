/*
 * Deletes a scanned item's database rows, then its folder on disk; a folder-delete failure is
 * written to a log file instead of being thrown.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net.NetworkInformation;
using Core;
using static Core.BaseDAO;
using Definition;
namespace ScannedDataBL
{
	public class ScannedDataRemover
	{

		#region method
		/// <summary>
		/// スキャンデータを完全に削除する
		/// </summary>
		public static void RemoveScannedDataUseDataunit(string connectionString, long parentID, DBType dbType,string directoryPath)
		{
            // Runs outside the try, so a database error propagates before any folder is touched.
            ScannedDataEntityUseDataUnit.DeleteData(connectionString, parentID, dbType);

			//フォルダもろとも削除する
			try
            {
                // Deletes recursively; a missing folder is skipped without error.
                if (Directory.Exists(directoryPath)) Directory.Delete(directoryPath,true);
			}catch(Exception e)
			{
				//保存ディレクトリは取得
                var saveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				//まだ、空白でかつ、現実にディレクトリがなかったらデスクトップにバックアップ
                if(saveDirectoryPath == null || !Directory.Exists(saveDirectoryPath))
                {
                    saveDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                //保存ディレクトリをもとに、そこに削除失敗のログを作る
                var logFolderPath = Path.Combine(saveDirectoryPath, "Log");
                // Swallows the exception after logging, so the caller gets no signal that the
                // folder remains.
                OutputException.OutputExceptionFile(e, logFolderPath, true);


			}
}
		#endregion
	}
}
