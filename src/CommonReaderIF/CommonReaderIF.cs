/*
 * Wraps one ReadingManager that a constructor creates and forwards every instance call to it.
 * These calls cover starting and stopping reading, success counts and read errors, frameless sheet
 * results, and watch folder, ScanSnap and TWAIN state. readingManager is assigned only in the
 * constructors, so every instance method depends on construction having completed. The static
 * CheckScanSnapManager and CheckCanUseTwain forward to ReadingManager's statics and need no
 * instance. WriteIni combines the static ScanSnap Manager check with the instance write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using CommonReaderBL;
using Core;
using Definition;
using static Definition.Enums;

namespace CommonReaderIF
{
    /// <summary>
    /// 読取処理のInterface
    /// </summary>
    public class CommonReaderIF
    {
        /// <summary> 読取マネージャ </summary>
        private ReadingManager readingManager;
        /// <summary>
        /// 幅狭調査票でRead対象となった帳票種類の配列
        /// </summary>
        private List<string> FrameLessSheetRead;

        /// <summary>
        /// Constructor without a parent data unit. All three databases default to SQLite, and a
        /// readCountLimit of 0 is passed on unchanged. The trailing null fills ReadingManager's
        /// final parameter.
        /// </summary>
        public CommonReaderIF(
            string connStringScannedData,
            string connStringReadSetting,
            string connStringSheetInfo,
            string customSheetDirectoryPath,
            string currentSaveDirectoryPath,
            Action<int, int> countUpDelegate, Action stopReadingAction,
            Form readingForm,
            SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator,
            Action<bool> setStartStopButtonEnableAction, Action<string> showScanSnapAlert,
            BaseDAO.DBType scannedDataDbType = BaseDAO.DBType.SQLite,
            BaseDAO.DBType readSettingDbType = BaseDAO.DBType.SQLite,
            BaseDAO.DBType sheetInfoDbType = BaseDAO.DBType.SQLite,
            int readCountLimit = 0,
            readSheettype sheetReadingMode = readSheettype.normal)
        {
            readingManager = new ReadingManager(connStringScannedData, connStringReadSetting, connStringSheetInfo,
                customSheetDirectoryPath, currentSaveDirectoryPath, countUpDelegate, stopReadingAction, readingForm, sheetSaveDirectoryPathCreator, setStartStopButtonEnableAction, showScanSnapAlert,
                scannedDataDbType, readSettingDbType, sheetInfoDbType, readCountLimit, sheetReadingMode, null);
        }

        /// <summary>
        /// Constructor for data belonging to a parent data unit; unlike the first constructor, the
        /// three database types have no defaults and must be supplied, and download-sheet mode,
        /// download data and frameless settings can also be passed.
        /// </summary>
        public CommonReaderIF(
            string connStringScannedData, long parentDataUnitID,
            string connStringReadSetting,
            string connStringSheetInfo,
            string customSheetDirectoryPath,
            string currentSaveDirectoryPath,
            Action<int, int> countUpDelegate, Action stopReadingAction,
            Form readingForm,
            SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator,
            Action<bool> setStartStopButtonEnableAction, Action<string> showScanSnapAlert,
            BaseDAO.DBType scannedDataDbType,
            BaseDAO.DBType readSettingDbType,
            BaseDAO.DBType sheetInfoDbType,
            int readCountLimit = 0,
            readSheettype sheetReadingMode = readSheettype.normal,
            readSheettype_DownloadSheet sheetReadingMode_DownloadSheet = readSheettype_DownloadSheet.normal,
            DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = null,
            Boolean isFrameLess = false,
            List<string> FrameLessSheetRead = null)
        {
            // parentDataUnitID goes right after the scanned-data connection string, and the same
            // null fills the slot before the download-sheet arguments as in the first constructor.
            readingManager = new ReadingManager(
            connStringScannedData, parentDataUnitID, connStringReadSetting, connStringSheetInfo,
                customSheetDirectoryPath, currentSaveDirectoryPath,
                countUpDelegate, stopReadingAction, readingForm, sheetSaveDirectoryPathCreator, setStartStopButtonEnableAction, showScanSnapAlert,
                scannedDataDbType, readSettingDbType, sheetInfoDbType,
                readCountLimit, sheetReadingMode, null, sheetReadingMode_DownloadSheet, downloadDataEntity_GGLCLSRM, isFrameLess, FrameLessSheetRead);
        }
		
		/// <summary>
        /// 読取を開始
        /// </summary>
        public void ReadingStart(int totalSuccessCount)
        {
            // The caller's totalSuccessCount is forwarded unchanged; what it means for the run is
            // decided by ReadingManager.
            readingManager.ReadingStart(totalSuccessCount);
        }

        /// <summary>
        /// 読取を停止
        /// </summary>
        public void ReadingStop()
        {
            readingManager.ReadingStop();
        }

        /// <summary>
        /// 読取が実行中かどうかを取得する
        /// </summary>
		public bool CheckTaskRunning()
        {
            // Reports the state of the ReadingManager held by this instance, so it reflects only
            // reading started through this object.
            return readingManager.CheckTaskRunning();
        }

        /// <summary>
        /// 幅狭調査票でRead対象となった帳票種類の配列を取得する
        /// </summary>
        /// <returns>幅狭調査票でRead対象となった帳票種類の配列</returns>
        public List<string> GetFrameLessSheetRead()
        {
            // Returns ReadingManager's FrameLessSheetRead property rather than anything held in
            // this class.
            return readingManager.FrameLessSheetRead;
        }

        /// <summary>
        /// 幅狭調査票の面情報を取得する
        /// </summary>
        /// <returns>幅狭調査票の面情報</returns>
        public int GetFrameLessSheetSide()
        {
            // Side information comes from ReadingManager's FrameLessSheetSide property as an int.
            return readingManager.FrameLessSheetSide;
        }
		
		/// <summary>
        /// 帳票毎にSuccessした数を取得する
        /// </summary>
        /// <returns>帳票毎にSuccessした数</returns>
        public Dictionary<string, int> GetsuccessCountBySheetType()
        {
			// Keys are sheet types and values their success counts, as built by ReadingManager.
			return readingManager.GetsuccessCountBySheetType();
        }
		
		/// <summary>
        /// グループで成功した読取数を取得する
        /// </summary>
        /// <returns>成功した読取数</returns>
        public int GetSuccessCountByGroup()
        {
			// Unlike GetsuccessCountBySheetType, this is one total for the group rather than a
			// count per sheet type.
			return readingManager.GetSuccessCountByGroup();
		}

        /// <summary>
        /// グループでの取り込みエラーを取得する
        /// </summary>
        /// <returns>取り込みエラー</returns>
        public DataRow[] GetReadErrorsByGroup()
        {
            return readingManager.GetReadErrorsByGroup();
        }
		
        /// <summary>
        /// TWAIN連携を終了する
        /// </summary>
		public void TwainClose()
        {
            readingManager.TwainClose();
        }

        /// <summary>
        /// 指定フォルダにイメージファイルが存在するか
        /// </summary>
		public bool ExistImageFileInWatchFolder()
        {
            return readingManager.ExistImageFileInWatchFolder();
        }

        /// <summary>
        /// Returns the watch folder path as ReadingManager reports it.
        /// </summary>
        public string GetWatchFolderPath()
        {
            return readingManager.GetWatchFolderPath();
        }

        /// <summary>
        /// ScanSnap Managerの状態を確認する
        /// </summary>s
        public static bool CheckScanSnapManager()
        {
            // Static, so the ScanSnap Manager state can be checked before any instance exists;
            // WriteIni also relies on it.
            return ReadingManager.CheckScanSnapManager();
        }

        /// <summary>
        /// ScanSnapトリガーの状態を取得する
        /// </summary>s
        public bool GetConnectScanSnap()
        {
            return readingManager.GetConnectScanSnap();
        }

        /// <summary>
        /// iniファイルを書き換える
        /// </summary>
        public void WriteIni()
        {
            // The ini file is rewritten only when the ScanSnap Manager check passes; otherwise the
            // call does nothing and reports nothing to the caller.
            var ret = CheckScanSnapManager();
            if (ret)
            {
                readingManager.WriteIni();
            }
        }

        /// <summary>
        /// エラーイメージ格納用フォルダのパスを取得する
        /// </summary>s
        public string GetErrorImageFolder()
        {
            return readingManager.GetErrorImageFolder();
        }

        /// <summary>
        /// TWAINが使用可能か
        /// </summary>s
        public bool CheckCanUseTwain()
        {
            // Instance form asks the ReadingManager built at construction.
            return readingManager.CheckCanUseTwain();
        }
        /// <summary>
        /// Static form needs no instance: it passes the read-setting and sheet-info connection
        /// strings, the custom sheet directory and the sheet types to check straight to
        /// ReadingManager's static check.
        /// </summary>
        public static bool CheckCanUseTwain(
            string connStringReadSetting,
            string connStringSheetInfo,
            string customSheetDirectoryPath,
            IEnumerable<string> sheetTypes)
        {
            return ReadingManager.CheckCanUseTwain(connStringReadSetting, connStringSheetInfo, customSheetDirectoryPath, sheetTypes);
        }

        /// <summary>
        /// 表イメージの表反情報を取得する
        /// </summary>s
        public int GetSheetSideCount()
        {
            // Value comes from ReadingManager's SheetSideCount property.
            return readingManager.SheetSideCount;
        }
    }
}
