/*
 * Provides the settings and data-folder operations for reading. An instance wraps one
 * ReadSettingDealer built from a connection string and a database type; nearly every instance
 * getter and setter passes straight through to it. Static members read transaction summaries, set
 * a read title, create a data folder seeded with a scanned-data file and ScannedDataInfo.xml, and
 * rename a folder. SaveSetting and the two startup routines tie together the ScanSnap install
 * checks, the registry check and write (IF.RunProcess), the ScanSnap setting file, and a
 * user-config flag that keeps the startup dialog to a single showing.
 */
using System;
using System.Collections.Generic;
using Core;
using Definition;
using CommonSettingBL;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Reflection;
using SSCore;
using ScanSnapConnectorBL;
using SSRegistryWriter;


namespace CommonSettingIF
{
    public class CommonSettingIF
    {
        /// <summary>
        /// This is the fixed name the copied file gets in every new data folder. With a sheet type
        /// and "_" in front, it is also the name of a custom source file.
        /// </summary>
        private const string targetScannedDataFilename = "SCANNEDDATABOOK.SSDATA";

        /// <summary>
        /// All setting reads and writes in this class go through this one dealer. Values set
        /// through it are written out where the dealer's SaveSetting is called, either in
        /// SaveSetting or in the startup routines below.
        /// </summary>
        private ReadSettingDealer readSettingDealer;

        public CommonSettingIF(string connStringReadSetting, BaseDAO.DBType targetDB)
        {
            // The dealer is created once, so every later call on this instance uses the same
            // connection string and database type.
            this.readSettingDealer = new ReadSettingDealer(connStringReadSetting, targetDB);
        }

        public static DataTable GetTransactionSummary(string rootFolder)
        { 
            // This is a static pass-through and needs no instance or connection.
            return TransactionSettings.GetTransactionSummary(rootFolder);
        }

        public static void SetReadDataTitle(string ReadTitle, string TitlePath)
        {
            TransactionSettings.SetReadDataTitle(ReadTitle, TitlePath);
        }

        public static string CreateNewDataFolder(string rootSaveDirectoryPath, string title, string[] selectedSheetTypes)
        {
            // The title is turned into a safe folder name before being joined to the root. The
            // path is then replaced by whatever CreateFolder returns, and that value is used for
            // the copies and returned.
            string path = Path.Combine(rootSaveDirectoryPath, Normalization.ToSafetyName(title));
            FileControler control = new FileControler();
            path = control.CreateFolder(path);
            //フォルダ作成が成功しているときのみファイルをコピーする
            if (Directory.Exists(path))
            {
                //ScannedDataBook.ssdataファイルをコピーする
                PutDbFiles(path, title, selectedSheetTypes);
                //dataフォルダにはxmlファイルもおく
                PutXmlFiles(path, title, selectedSheetTypes);
            }
            // The path is returned even when the folder check failed and no files were copied.
            return path;
        }

        public static void RenameFolderName(string directoryPath, string editTitle)
        { 
            string title = editTitle;
            FileControler control = new FileControler();
            // EditFolder's result is used directly as the destination of Directory.Move. The move
            // throws if that destination already exists.
            title = control.EditFolder(title);
            //フォルダ名を変更する
            System.IO.Directory.Move(directoryPath, title);
        }
        

        #region private

        /// <summary>
        /// ScannedDataBook.ssdataファイルをコピーする
        /// ユーザー設定フォルダのCustomSetting\StringConvertPattern下に
        /// シートタイプ_ScannedDataBook.ssdataが存在する場合はコピー
        /// 存在しない場合は既定のScannedDataBook.ssdataファイルをコピーする
        /// </summary>
        /// <param name="targetDirectoryPath">データディレクトリ</param>
        /// <param name="title">データタイトル</param>
        /// <param name="sheetTypes">シートタイプの配列</param>
        private static void PutDbFiles(string targetDirectoryPath, string title, string[] sheetTypes)
        {
            // Sheet types are tried in array order and the first one with a custom file wins.
            // Example: for {"A","B"} with only "B_SCANNEDDATABOOK.SSDATA" present, B's file is
            // copied. If none exists, the default file is copied.
            bool copyCustom = false;
            //シートタイプ_ScannedDataBook.ssdataファイルから優先してコピーを試みる
            //もし存在すればコピーする。
            foreach (string type in sheetTypes)
            {
                //コピーするファイル
                string sourceFileName = Path.Combine(Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "CustomSetting", "StringConvertPattern"), type + "_" + targetScannedDataFilename);
                //コピー
                if (File.Exists(sourceFileName))
                {
                    // File.Copy is called without overwrite, so it throws IOException if the data
                    // folder already holds the file.
                    File.Copy(sourceFileName, Path.Combine(targetDirectoryPath, targetScannedDataFilename));
                    copyCustom = true;
                    // Only one custom file is copied, because each copy writes to the same target
                    // name.
                    break;
                }
            }

            //カスタム設定ファイルをコピーしていないとき、既定の設定ファイルをコピーする
            if (!copyCustom)
            {
                //コピー元のパス
                string defaultExecPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The default file is taken from a Components folder next to the executing
                // assembly. A missing file there makes File.Copy throw.
                string defaultFilesPath = Path.Combine(defaultExecPath, "Components");
                string sourceFileName = Path.Combine(defaultFilesPath, targetScannedDataFilename);
                //コピー
                File.Copy(sourceFileName, Path.Combine(targetDirectoryPath, targetScannedDataFilename));

            }
        }

        /// <summary>
        /// XMLファイルをパスに書き出す
        /// </summary>
        /// <param name="targetDirectoryPath">データディレクトリ</param>
        /// <param name="title">データタイトル</param>
        /// <param name="selectedSheetTypes">シートタイプの配列</param>
        private static void PutXmlFiles(string targetDirectoryPath, string title, string[] selectedSheetTypes)
        {
            //ScannedDataInfo.xml
            //書き出し先のパス
            string targetFileName = Path.Combine(targetDirectoryPath, "ScannedDataInfo.xml");
            //コピーするDataTableを作成
            DataTable tempTable = new DataTable("ScannedDataInfo");
            // The table holds a single row. sheetType is the selected types joined with ", ",
            // creationTime is the local current time in the yyyy/MM/dd HH:mm:ss pattern, and
            // sheetCount starts at 0.
            tempTable.Columns.Add("title", typeof(string));
            tempTable.Columns.Add("sheetType", typeof(string));
            tempTable.Columns.Add("creationTime", typeof(string));
            tempTable.Columns.Add("sheetCount", typeof(int));
            DataRow newRow = tempTable.NewRow();
            newRow.SetField("title", title);
            newRow.SetField("sheetType", StringControler.ConcatStrings(", ", selectedSheetTypes));
            newRow.SetField("creationTime", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            newRow.SetField<int>("sheetCount", 0);
            tempTable.Rows.Add(newRow);
            //書き出し
            XControler.DatatableToXML(tempTable, targetFileName);
        }
        #endregion

        /// <summary>
        /// Checks the ScanSnap prerequisites before saving anything. It returns false without
        /// saving when ScanSnap linking is on but the manager is not installed, the selected mode
        /// is not supported, or the registry write is cancelled. Otherwise it switches the scan
        /// setting file to match the scan method, saves through the dealer, and returns true.
        /// </summary>
        public bool SaveSetting()
        {
            //SS対応   スキャン方式で見た目と保存内容を変える
            if (this.readSettingDealer.GetConnectScanSnap())
            {
                // The install check comes before the mode checks, so a missing manager is reported
                // even if the mode itself would be supported.
                if (!ScanSnapInfoGetter.CheckInstalledScanSnapManager())
                {
                    //ScanSnap Home（Manager）がインストールされていない場合
                    MessageBox.Show(
                        "「ScanSnap Home（Manager）」のインストール情報が見つかりません。" + Environment.NewLine +
                        "ScanSnap連携を有効にするには「ScanSnap Home（Manager）」のインストールが必要です。" +
                            Environment.NewLine +
                        "「ScanSnap Home（Manager）」をインストール後、再度お試し下さい。",
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                // The mode is read from values already set on the dealer, so
                // SetConnectScanSnapMode must be called before SaveSetting for the new mode to be
                // checked.
                switch (this.readSettingDealer.GetConnectScanSnapMode())
                {
                    case Definition.Enums.ConnectScanSnapMode.autoScan:
                        //ScanSnap Managerが自動スキャン未対応の場合は、対応バージョンにアップデートを促すダイアログを表示
                        if (!ScanSnapInfoGetter.GetSupportedAutoScan())
                        {
                            MessageBox.Show(
                                "インストールされている「ScanSnap Manager」はScanSnap連携（自動スキャン）未対応バージョンです。" + Environment.NewLine +
                                "ScanSnap連携（自動スキャン）を利用するには最新の「ScanSnap Manager」をインストールして下さい。",
                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                        break;
                    case Definition.Enums.ConnectScanSnapMode.scanSettingOnly:
                        //レジストリに設定ファイルへのパスを書き込む機能が未対応の場合は、対応バージョンにアップデートを促すダイアログを表示
                        if (!ScanSnapInfoGetter.GetSupportedAutoScanSettingOnly())
                        {
                            MessageBox.Show(
                                "インストールされている「ScanSnap Manager」はScanSnap連携（スキャン設定のみ）未対応バージョンです。" + Environment.NewLine +
                                "ScanSnap連携（スキャン設定のみ）を利用するには最新の「ScanSnap Manager」をインストールして下さい。",
                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                        break;
                    default:
                        // Any mode other than the two handled cases throws instead of saving.
                        throw new ArgumentOutOfRangeException();
                }

                //自動スキャン設定を行う場合は、
                //自分自身のexeファイルのパスをもとに、自分自身のスキャン方法を確認する。
                string path = Assembly.GetEntryAssembly().Location;
                // The registry check is done for the entry executable's path. IF.RunProcess runs
                // only when that check reports the entry has not been written.
                bool writeFlag = SSRegistryKey.CheckWroteRegistry(path);

                //レジストリに書き込まれていない場合、書き込み実行
                if (!writeFlag)
                {
                    bool result = IF.RunProcess();
                    //書き込みが中断された場合は、trueは返さない。
                    if (!result)
                    {
                        // A cancelled or failed write stops here, so neither the setting file nor
                        // the dealer's settings are updated.
                        return false;
                    }
                }
                //ScanSnapHomeの設定ファイルが使えなくなったので、ScanSnap Managerの設定ファイルを更新してスキャン設定を切り替える
                ScanSettingFile.SetAutoScanSettingFile();
            }
            //TWAINスキャン移行
            else
            {
                //ScanSnap Managerの設定ファイルを削除してスキャン設定を切り替える
                ScanSettingFile.DeleteAutoScanSettingFile();
            }
            // Both branches reach this point: the linked branch after the setting file is updated,
            // and the TWAIN branch after it is deleted. It is the only save in this method.
            this.readSettingDealer.SaveSetting();
            return true;
        }

        /// <summary>
        /// 作業フォルダのフォルダパスを取得する
        /// </summary>
        /// <returns>作業フォルダのフォルダパス</returns>
        public string GetTemporaryFolderPath()
        {
            return this.readSettingDealer.GetTemporaryFolderPath();
        }
        /// <summary>
        /// TWAINスキャナを使用するか（画像読み込み方法をTWAINスキャンにするか）を取得する
        /// </summary>
        /// <returns>TWAINスキャナを使用するか</returns>
        public bool GetUsesTwainScanner()
        {
            // Both startup routines read this value first. When it is true, they skip every
            // ScanSnap dialog.
            return this.readSettingDealer.GetUsesTwainScanner();
        }
        /// <summary>
        /// JPEGファイル読取を使用するかを取得する
        /// </summary>
        /// <returns>JPEGファイル読取を使用するか</returns>
        public bool GetUsesJpegFileReading()
        {
            return this.readSettingDealer.GetUsesJpegFileReading();
        }
        /// <summary>
        /// ScanSnapスキャナ連携を行っているか（ファイル監視機能を行うか）を取得する
        /// </summary>
        /// <returns>ScanSnap連携を行っているか</returns>
        public bool GetConnectScanSnap()
        {
            // SaveSetting branches on this value, choosing between updating and deleting the
            // ScanSnap setting file.
            return this.readSettingDealer.GetConnectScanSnap();
        }
        /// <summary>
        /// ScanSnapスキャナ連携が自動スキャンか、スキャン設定のみかを取得する
        /// </summary>
        /// <returns>ScanSnap連携が自動スキャンか、スキャン設定のみか</returns>
        public bool GetAutoScan()
        {
            Enums.ConnectScanSnapMode connectScanSnapMode = this.readSettingDealer.GetConnectScanSnapMode();
            // The two modes map to a bool: true only for autoScan, and false for scanSettingOnly.
            return connectScanSnapMode == Enums.ConnectScanSnapMode.autoScan;
        }
        /// <summary>
        /// MainForm読込時に「スキャナ選択」ウィンドウを開くか（行うか）取得する
        /// </summary>
        /// <returns>MainForm読込時に「スキャナ選択」ウィンドウを開くか（行うか）</returns>
        public bool GetSelectSourceOnLoadFormReading()
        {
            return this.readSettingDealer.GetSelectSourceOnLoadFormReading();
        }
        /// <summary>
        /// 監視対象フォルダのフォルダパスを取得する
        /// </summary>
        /// <returns>監視対象フォルダのフォルダパス</returns>
        public string GetWatchDirectoryPath()
        {
            return this.readSettingDealer.GetWatchDirectoryPath();
        }
        /// <summary>
        /// 監視対象フォルダのサブフォルダに対応するかを選択する設定を使用するか（設定項目を表示するか）を取得する
        /// </summary>
        /// <returns>監視対象フォルダのサブフォルダに対応するかを選択する設定を使用するか</returns>
        public bool GetUsesSearchesSubfolderSetting()
        {
            return this.readSettingDealer.GetUsesSearchesSubfolderSetting();
        }
        /// <summary>
        /// 監視対象フォルダのサブフォルダに対応するかどうかを取得する
        /// </summary>
        public bool GetSearchesSubfolder()
        {
            return this.readSettingDealer.GetSearchesSubfolder();
        }
        /// <summary>
        /// 補正した画像を表示フォルダ以外に保存する設定を使用するかを取得する
        /// </summary>
        /// <returns>補正した画像を表示フォルダ以外に保存する設定を使用するか</returns>
        public bool GetUsesSaveDirectoryPath()
        {
            return this.readSettingDealer.GetUsesSaveDirectoryPath();
        }
        /// <summary>
        /// 画像補正を行うかを取得する
        /// </summary>
        /// <returns>画像補正を行うか</returns>
        public bool GetRotatesImage()
        {
            return this.readSettingDealer.GetRotatesImage();
        }
        /// <summary>
        /// 画像ファイルを読み取りの画像ファイル名に変更するかどうかを取得する
        /// </summary>
        /// <returns>画像ファイルを読み取りの画像ファイル名に変更するか</returns>
        public bool GetChangesJpgFileName()
        {
            return this.readSettingDealer.GetChangesJpgFileName();
        }
        /// <summary>
        /// 読み取り対象モード（表示された最初の画像を対象にするか、ファイル名順で表示された最初の画像を対象にするか、複数画像を表示するか）を取得する
        /// </summary>
        /// <returns>読み取り対象モード（表示された最初の画像を対象にするか、ファイル名順で表示された最初の画像を対象にするか、複数画像を表示するか）</returns>
        public Enums.ReadImageMode GetReadTargetMode()
        {
            return this.readSettingDealer.GetReadTargetMode();
        }
        /// <summary>
        /// 表示画像適用フォルダディレクトリ名を取得する
        /// </summary>
        /// <returns>表示画像適用フォルダディレクトリ名</returns>
        public string GetDirectoryNameDisplayImage()
        {
            return this.readSettingDealer.GetDirectoryNameDisplayImage();
        }
        /// <summary>
        /// 読取対象画像表示フォルダディレクトリを取得する
        /// </summary>
        /// <returns>読取対象画像表示フォルダディレクトリ</returns>
        public string GetDirectoryNameReadImage()
        {
            return this.readSettingDealer.GetDirectoryNameReadImage();
        }

        public DataTable getSegmentSetting()
        {
            // Returns the dealer's segment table as a DataTable. It pairs with setSegmentSettingDt
            // for writing.
            return this.readSettingDealer.GetSegmentSetting();
        }


        /// <summary>
        /// 印の外の黒色を除去するかどうかを取得する
        /// </summary>
        /// <returns>印の外の黒色を除去するかどうか</returns>
        public bool GetRemoveEdgeBlack()
        {
            return this.readSettingDealer.GetRemoveEdgeBlack();
        }
        /// <summary>
        /// トレース範囲対角線最大長を取得する
        /// </summary>
        /// <returns>トレース範囲対角線最大長</returns>
        public int GetRebRange()
        {
            // The value is returned as stored. No range check is done here.
            return this.readSettingDealer.GetRebRange();
        }
        /// <summary>
        /// 画像位置補正を行うかを取得する
        /// </summary>
        /// <returns>画像位置補正を行うか</returns>
        public bool GetUsesImageAligner()
        {
            return this.readSettingDealer.GetUsesImageAligner();
        }
        /// <summary>
        /// 終了時ダイアログを表示するかを取得する
        /// </summary>
        /// <returns>終了時ダイアログを表示するか</returns>
        public bool GetShowsExitDialog()
        {
            return this.readSettingDealer.GetShowsExitDialog();
        }
        /// <summary>
        /// 終了時ダイアログの表示回数区切り設定を取得する
        /// </summary>
        /// <returns>終了時ダイアログの表示回数区切り設定</returns>
        public int GetExitDialogSpan()
        {
            return this.readSettingDealer.GetExitDialogSpan();
        }
        /// <summary>
        /// 画像位置補正のどの程度許容するかを取得する
        /// </summary>
        /// <returns>画像位置補正のどの程度許容するか</returns>
        public int GetSensitivity()
        {
            return this.readSettingDealer.GetSensitivity();
        }
        /// <summary>
        /// ファイル読み取り中にエラーが発生した場合の処理モード（スルーしてファイル読取を続行するか、一時停止するか）を取得する
        /// </summary>
        /// <returns>ファイル読み取り中にエラーが発生した場合の処理モード（スルーしてファイル読取を続行するか、一時停止するか）</returns>
        public Enums.ReadErrorProcessing GetReadErrorProcessing()
        {
            return this.readSettingDealer.GetReadErrorProcessing();
        }
        /// <summary>
        /// ファイル読取の時に読み取る画像ファイル拡張子を取得する
        /// </summary>
        /// <returns>ファイル読取の時に読み取る画像ファイル拡張子</returns>
        public string[] GetImageFileExtension()
        {
            // The array comes straight from the dealer. This class neither copies nor validates
            // it.
            return this.readSettingDealer.GetImageFileExtension();
        }
        /// <summary>
        /// 画像ファイルの並べ替え条件を取得する
        /// </summary>
        /// <returns>画像ファイルの並べ替え条件</returns>
        public Enums.ImageFilesSortItem[] GetImageFilesSortItems()
        {
            return this.readSettingDealer.GetImageFilesSortItems();
        }

        /// <summary>
        /// ファイルの上書きを許容するかを取得する
        /// </summary>
        /// <returns>ファイルの上書きを許容するか</returns>
        public bool GetAllowOverwriteImageFile()
        {
            return this.readSettingDealer.GetAllowOverwriteImageFile();
        }

        /// <summary>
        /// ZIPファイルの読取ファイルを取得する
        /// </summary>
        /// <returns>ZIPファイルの読取ファイル</returns>
        public bool GetReadZipFile()
        {
            return this.readSettingDealer.GetReadZipFile();
        }

        /// <summary>
        /// PDFファイルの読取ファイルを取得する
        /// </summary>
        /// <returns>PDFファイルの読取ファイル</returns>
        public bool GetReadPdfFile()
        {
            return this.readSettingDealer.GetReadPdfFile();
        }

        /// <summary>
        /// 作業フォルダのフォルダパスを設定する。
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetTemporaryFolderPath(string value)
        {
            // Like the other setters in this class, this only hands the value to the dealer and
            // does not call SaveSetting.
            this.readSettingDealer.SetTemporaryFolderPath(value);
        }
        /// <summary>
        /// TWAINスキャナを使用するか（画像読み込み方法をTWAINスキャンにするか）を設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetUsesTwainScanner(bool value)
        {
            this.readSettingDealer.SetUsesTwainScanner(value);
        }
        /// <summary>
        /// MainForm読込時に「スキャナ選択」ウィンドウを開くか（行うか）を設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetSelectSourceOnLoadFormReading(bool value)
        {
            this.readSettingDealer.SetSelectSourceOnLoadFormReading(value);
        }
        /// <summary>
        /// ScanSnapスキャナ連携を行っているか（ファイル監視機能を行うか）を設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetConnectScanSnap(bool value)
        {
            this.readSettingDealer.SetConnectScanSnap(value);
        }
        /// <summary>
        /// ScanSnapスキャナ連携が自動スキャンか、スキャン設定のみかを設定する
        /// </summary>
        /// <param name="autoScan">ScanSnap連携が自動スキャンか、スキャン設定のみか</param>
        public void SetConnectScanSnapMode(bool autoScan)
        {
            // true maps to autoScan and false to scanSettingOnly, which is the reverse of the
            // mapping in GetAutoScan.
            Enums.ConnectScanSnapMode connectScanSnapMode = Enums.ConnectScanSnapMode.autoScan;
            if (!autoScan)
            {
                connectScanSnapMode = Enums.ConnectScanSnapMode.scanSettingOnly;
            }

            this.readSettingDealer.SetConnectScanSnapMode(connectScanSnapMode);
        }
        /// <summary>
        /// 監視対象フォルダのフォルダパスを設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetWatchDirectoryPath(string value)
        {
            this.readSettingDealer.SetWatchDirectoryPath(value);
        }
        /// <summary>
        /// 監視対象フォルダのサブフォルダに対応するかを選択する設定を使用するか（設定項目を表示するか）を設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetUsesSearchesSubfolderSetting(bool value)
        {
            this.readSettingDealer.SetUsesSearchesSubfolderSetting(value);
        }
        /// <summary>
        /// 監視対象フォルダにあるサブフォルダを検索するか
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetSearchesSubfolder(bool value)
        {
            this.readSettingDealer.SetSearchesSubfolder(value);
        }
        /// <summary>
        /// 画像補正を行うかを設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetRotatesImage(bool value)
        {
            this.readSettingDealer.SetRotatesImage(value);
        }
        /// <summary>
        /// 画像ファイルを読み取りの画像ファイル名に変更するかどうかを設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetChangesJpgFileName(bool value)
        {
            this.readSettingDealer.SetChangesJpgFileName(value);
        }
        /// <summary>
        /// 読み取り対象モード（表示された最初の画像を対象にするか、ファイル名順で表示された最初の画像を対象にするか、複数画像を表示するか）を設定する
        /// </summary>
        /// <param name="value">読み取り対象モード（表示された最初の画像を対象にするか、ファイル名順で表示された最初の画像を対象にするか、複数画像を表示するか）</param>
        public void SetReadTargetMode(Enums.ReadImageMode value)
        {
            this.readSettingDealer.SetReadTargetMode(value);
        }
        /// <summary>
        /// 表示画像適用フォルダディレクトリ名を設定する
        /// </summary>
        /// <param name="value">表示画像適用フォルダディレクトリ名</param>
        public void SetDirectoryNameDisplayImage(string value)
        {
            this.readSettingDealer.SetDirectoryNameDisplayImage(value);
        }
        /// <summary>
        /// 読取対象画像表示フォルダディレクトリを設定する
        /// </summary>
        /// <param name="value">読取対象画像表示フォルダディレクトリ</param>
        public void SetDirectoryNameReadImage(string value)
        {
            this.readSettingDealer.SetDirectoryNameReadImage(value);
        }
        /// <summary>
        /// 印の外の黒色を除去するかを設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetRemoveEdgeBlack(bool value)
        {
            this.readSettingDealer.SetRemoveEdgeBlack(value);
        }
        /// <summary>
        /// トレース範囲対角線最大長を設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetRebRange(int value)
        {
            this.readSettingDealer.SetRebRange(value);
        }
        /// <summary>
        /// 終了時ダイアログを表示するかを設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetShowsExitDialog(bool value)
        {
            this.readSettingDealer.SetShowsExitDialog(value);
        }
        /// <summary>
        /// 終了時ダイアログの表示回数区切り設定を設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetExitDialogSpan(int value)
        {
            this.readSettingDealer.SetExitDialogSpan(value);
        }
        /// <summary>
        /// 画像位置補正のどの程度許容するかを設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetSensitivity(int value)
        {
            this.readSettingDealer.SetSensitivity(value);
        }
        /// <summary>
        /// 画像位置補正を行うかを設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetImageAligner(bool value)
        {
            // This writes the same setting that GetUsesImageAligner reads, even though the method
            // names differ.
            this.readSettingDealer.SetUsesImageAligner(value);
        }
        /// <summary>
        /// ファイル読み取り中にエラーが発生した場合の処理モード（スルーしてファイル読取を続行するか、一時停止するか）を設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetReadErrorProcessing(Enums.ReadErrorProcessing value)
        {
            this.readSettingDealer.SetReadErrorProcessing(value);
        }
        /// <summary>
        /// ファイル読取の時に読み取る画像ファイル拡張子を設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetImageFileExtension(string[] value)
        {
            this.readSettingDealer.SetImageFileExtension(value);
        }
        /// <summary>
        /// 画像ファイルの並べ替え条件を設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetImageFilesSortItems(IEnumerable<Enums.ImageFilesSortItem> value)
        {
            // Any IEnumerable is accepted. Whether it is enumerated now or later depends on the
            // dealer.
            this.readSettingDealer.SetImageFilesSortItems(value);
        }

        public void setSegmentSettingDt(DataTable segmentSettingDt) 
        {
            // This replaces the segment setting read by getSegmentSetting with the given table.
            this.readSettingDealer.setSegmentSettingDt(segmentSettingDt);
        }
       

        /// <summary>
        /// ファイルの上書きを許容するかを設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetAllowOverwriteImageFile(bool value)
        {
            this.readSettingDealer.SetAllowOverwriteImageFile(value);
        }

        /// <summary>
        /// ZIPファイルの読取ファイルを設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetReadZipFile(bool value)
        {
            this.readSettingDealer.SetReadZipFile(value);
        }

        /// <summary>
        /// PDFファイルの読取ファイルを設定する
        /// </summary>
        /// <param name="value">設定する値</param>
        public void SetReadPdfFile(bool value)
        {
            this.readSettingDealer.SetReadPdfFile(value);
        }

        /// <summary>
        /// 自動スキャン設定ダイアログを表示し、自動スキャン設定に変更するかの確認を行う
        /// ユーザーがダイアログで「表示しない」を選択するまで1回のみダイアログを表示する
        /// </summary>
        /// <param name="parentApplicationDisplayName">親アプリケーションの表示名</param>
        /// <param name="parentWindow">親ウィンドウ</param>
        public void SetScanSnapHomeOnAppLoading(string parentApplicationDisplayName, IWin32Window parentWindow)
        {
            // When ScanSnap Home is installed, every branch leaves the stored mode as autoScan.
            // Otherwise control passes to the Manager-based routine, SetAutoScanOnAppLoading.
            if (ScanSnapInfoGetter.CheckInstalledScanSnapHome())
            {
                //TWAINスキャナを使用する場合は連携方法を自動スキャンにして保存するのみ
                if (this.readSettingDealer.GetUsesTwainScanner())
                {
                    // TWAIN users only get the mode switched and saved. The ScanSnap link flag is
                    // left as it is and no dialog is shown.
                    this.readSettingDealer.SetConnectScanSnapMode(Definition.Enums.ConnectScanSnapMode.autoScan);
                    this.readSettingDealer.SaveSetting();
                }
                else
                {
                    //初回起動時以外
                    if (this.readSettingDealer.GetConnectScanSnap())
                    {
                        //スキャン設定のみの場合は、自動スキャンに切り替える
                        if (!this.GetAutoScan())
                        {
                            // The new mode is saved before the dialog appears. On later starts the
                            // !GetAutoScan() test fails, so this dialog is not shown again even
                            // though it is not gated by the user-config flag.
                            this.readSettingDealer.SetConnectScanSnapMode(Definition.Enums.ConnectScanSnapMode.autoScan);
                            this.readSettingDealer.SaveSetting();

                            //案内ダイアログを表示し、自動スキャン設定に変更するかの確認
                            string path = Assembly.GetEntryAssembly().Location;
                            string assyName = Path.GetFileNameWithoutExtension(path);
                            string userConfigAppPath = ConfigControler.GetUserConfigFilePath(assyName);
                            FormScanSnapHome form = new FormScanSnapHome();
                            // OK keeps the link on. Any other result turns the link off and saves
                            // again. The confirmation flag is written in both cases.
                            if (form.ShowDialog(parentWindow) == DialogResult.OK)
                            {
                                //ダイアログを1回表示したことをユーザー設定ファイルに書き込む
                                ConfigControler.SetUserConfigValue(userConfigAppPath, Defs.userConfigKey_confirmedSetAutoSettingOnLoading, "true");
                            }
                            else
                            {
                                this.readSettingDealer.SetConnectScanSnap(false);
                                this.readSettingDealer.SaveSetting();
                                //ダイアログを1回表示したことをユーザー設定ファイルに書き込む
                                ConfigControler.SetUserConfigValue(userConfigAppPath, Defs.userConfigKey_confirmedSetAutoSettingOnLoading, "true");
                            }
                        }
                    }
                    else
                    {
                        // The link is not yet on: the mode is saved as autoScan first, and the
                        // dialog below is gated by the user-config flag.
                        this.readSettingDealer.SetConnectScanSnapMode(Definition.Enums.ConnectScanSnapMode.autoScan);
                        this.readSettingDealer.SaveSetting();

                        //案内ダイアログを表示し、自動スキャン設定に変更するかの確認
                        //初回起動時のみ開かれる処理であることから
                        //レジストリに書き込まれていない場合でも書き込んでよいかの確認をする。
                        string path = Assembly.GetEntryAssembly().Location;
                        string assyName = Path.GetFileNameWithoutExtension(path);
                        string userConfigAppPath = ConfigControler.GetUserConfigFilePath(assyName);

                        // Boolean.Parse throws FormatException for stored text other than "true"
                        // or "false" (case-insensitive).
                        bool confirmed = Boolean.Parse(ConfigControler.GetUserConfigValue(userConfigAppPath, Defs.userConfigKey_confirmedSetAutoSettingOnLoading, "false"));
                        //一度ダイアログを表示しているならば、終了
                        if (confirmed) return;

                        using (FormInformation form = new FormInformation())
                        {
                            DialogResult dialogResult = form.ShowDialog(parentWindow);

                            //ダイアログを1回表示したことをユーザー設定ファイルに書き込む
                            ConfigControler.SetUserConfigValue(userConfigAppPath, Defs.userConfigKey_confirmedSetAutoSettingOnLoading, "true");
                            if (dialogResult == DialogResult.OK)
                            {
                                // Only a successful registry write updates the setting file and
                                // turns the link on. On failure or cancel the link stays off and
                                // the method returns.
                                bool result = IF.RunProcess();
                                //自動スキャン設定を起動時から行う場合はレジストリに書き込まれていない可能性が高いので
                                //ここで書き込んで、以降レジストリに書き込まれていないという状態を防ぐ。
                                //書き込みが中断された場合は、trueは返さない。

                                if (result)
                                {
                                    //レジストリに書き込むファイルが移動するようになったため
                                    //設定ファイルを更新
                                    ScanSettingFile.SetAutoScanSettingFile();
                                    this.readSettingDealer.SetConnectScanSnap(true);
                                    this.readSettingDealer.SaveSetting();
                                }
                                else
                                {
                                    //書き込みに失敗した場合は自動スキャン設定にしない。（レジストリに書き込まれていないため）
                                    return;
                                }
                            }
                            else
                            {
                                //自動スキャン設定にしない。
                                return;
                            }

                        }//usingの終わり
                    }
                }
            }
            else
            {
                // Without ScanSnap Home, the older routine does its own TWAIN, flag, registry and
                // support checks.
                this.SetAutoScanOnAppLoading(parentApplicationDisplayName, parentWindow);
            }
        }

        /// <summary>
        /// 自動スキャン設定ダイアログを表示し、自動スキャン設定に変更するかの確認を行う
        /// ユーザーがダイアログで「表示しない」を選択するまで1回のみダイアログを表示する
        /// </summary>
        /// <param name="parentApplicationDisplayName">親アプリケーションの表示名</param>
        /// <param name="parentWindow">親ウィンドウ</param>
        public void SetAutoScanOnAppLoading(string parentApplicationDisplayName, IWin32Window parentWindow)
        {
            //TWAINスキャナを使用する場合は何もしない
            bool result = this.readSettingDealer.GetUsesTwainScanner();
            // TWAIN users return before any check is made and before the flag is written.
            if (result)
            {
                return;
            }

            //案内ダイアログを表示し、自動スキャン設定に変更するかの確認
            //初回起動時のみ開かれる処理であることから
            //レジストリに書き込まれていない場合でも書き込んでよいかの確認をする。
            string path = Assembly.GetEntryAssembly().Location;
            string assyName = Path.GetFileNameWithoutExtension(path);
            string userConfigAppPath = ConfigControler.GetUserConfigFilePath(assyName);

            // The flag, the registry check and the auto-scan support check each return early
            // without writing the flag. A start that stops at one of them therefore checks again
            // on the next start.
            bool confirmed = Boolean.Parse(ConfigControler.GetUserConfigValue(userConfigAppPath, Defs.userConfigKey_confirmedSetAutoSettingOnLoading, "false"));
            //一度ダイアログを表示しているならば、終了
            if (confirmed)
            {
                return;
            }

            //すでにレジストリに書き込まれているならば、終了
            //自分自身のexeファイルのパスをもとに、自分自身のスキャン方法を確認する。
            bool writeFlag = SSRegistryKey.CheckWroteRegistry(path);
            // If the registry entry already exists there is nothing to set up, so the dialog is
            // not offered.
            if (writeFlag)
            {
                return;
            }

            //ScanSnap Managerが自動スキャン未対応の場合は終了
            bool supportedFlag = ScanSnapInfoGetter.GetSupportedAutoScan();
            if (!supportedFlag)
            {
                return;
            }

            using (FormInformation form = new FormInformation())
            {
                // The flag is written right after the dialog closes, before its result is checked,
                // so the dialog is shown at most once.
                DialogResult dialogResult = form.ShowDialog(parentWindow);

                //ダイアログを1回表示したことをユーザー設定ファイルに書き込む
                ConfigControler.SetUserConfigValue(userConfigAppPath, Defs.userConfigKey_confirmedSetAutoSettingOnLoading, "true");
                if(dialogResult == DialogResult.OK)
                {
                    result = IF.RunProcess();
                    //自動スキャン設定を起動時から行う場合はレジストリに書き込まれていない可能性が高いので
                    //ここで書き込んで、以降レジストリに書き込まれていないという状態を防ぐ。
                    //書き込みが中断された場合は、trueは返さない。

                    if(result)
                    {
                        //レジストリに書き込むファイルが移動するようになったため
                        //設定ファイルを更新
                        ScanSettingFile.SetAutoScanSettingFile();
                        this.readSettingDealer.SetConnectScanSnap(true);
                        // The mode is set here together with the link flag, because nothing
                        // earlier in this method sets it. SetScanSnapHomeOnAppLoading, by
                        // contrast, saves the mode before its dialog.
                        this.readSettingDealer.SetConnectScanSnapMode(Definition.Enums.ConnectScanSnapMode.autoScan);
                        this.readSettingDealer.SaveSetting();
                    }
                    else{
                        //書き込みに失敗した場合は自動スキャン設定にしない。（レジストリに書き込まれていないため）
                        return;
                    }
                }
                else
                {
                    //自動スキャン設定にしない。
                    return;
                }

            }//usingの終わり
        }

        /// <summary>
        /// ScanSnap Homeがインストールされているか確認し、結果を返す
        /// </summary>
        public bool CheckInstalledScanSnapHome()
        {
            // This is a static check exposed as an instance method. It is the same test that
            // decides which startup routine runs.
            return ScanSnapInfoGetter.CheckInstalledScanSnapHome();
        }

        /// <summary>
        /// 画像ファイルの並べ替え条件設定を使用するか（設定項目を表示するか）を取得する
        /// </summary>
        public bool GetUsesImgFileSortSetting()
        {
            return this.readSettingDealer.GetUsesImgFileSortSetting();
        }

        /// <summary>
        /// 画像ファイルを読み取りの画像ファイル名に変更するかどうかの設定を使用するか（設定項目を表示するか）を取得する
        /// </summary>
        public bool GetUsesJpgFileNameSetting()
        {
            return this.readSettingDealer.GetUsesJpgFileNameSetting();
        }

        /// <summary>
        /// 複数画像モードを使用するか（設定項目を表示するか）を取得する
        /// </summary>
        public bool GetUsesMultiImage()
        {
            return this.readSettingDealer.GetUsesMultiImage();
        }

        /// <summary>
        /// 枠外除去を行うかの設定を使用するか（設定項目を表示するか）を取得する
        /// </summary>
        public bool GetUsesRemoveEdgeBlackSetting()
        {
            return this.readSettingDealer.GetUsesRemoveEdgeBlackSetting();
        }

        /// <summary>
        /// 枠内画像抽出を行うかの設定を使用するか（設定項目を表示するか）を取得する
        /// </summary>
        public bool GetUsesSegmentSetting()
        {
            return this.readSettingDealer.GetUsesSegmentSetting();
        }

        /// <summary>
        /// OMR画像位置の許容度設定を使用するか（設定項目を表示するか）を取得する
        /// </summary>
        public bool GetUsesImageAlignerSetting()
        {
            return this.readSettingDealer.GetUsesImageAlignerSetting();
        }

        /// <summary>
        /// 終了時ダイアログ設定を使用するか（設定項目を表示するか）を取得する
        /// </summary>
        public bool GetUsesExitDialogSetting()
        {
            return this.readSettingDealer.GetUsesExitDialogSetting();
        }

        /// <summary>
        /// 画面上のキャリブレーションを使用するか（設定項目を表示するか）を取得する
        /// </summary>
        public bool GetUsesCalibration()
        {
            return this.readSettingDealer.GetUsesCalibration();
        }


        /// <summary>
        /// 画像ファイルの並べ替え条件設定を使用するか（設定項目を表示するか）を設定する
        /// </summary>
        public void SetUsesImgFileSortSetting(bool value)
        {
            this.readSettingDealer.SetUsesImgFileSortSetting(value);
        }

        /// <summary>
        /// 画像ファイルを読み取りの画像ファイル名に変更するかどうかの設定を使用するか（設定項目を表示するか）を設定する
        /// </summary>
        public void SetUsesChangesJpgFileName(bool value)
        {
            // This writes the setting that GetUsesJpgFileNameSetting reads, even though the method
            // names differ.
            this.readSettingDealer.SetUsesChangesJpgFileName(value);
        }

        /// <summary>
        /// 複数画像モードを使用するか（設定項目を表示するか）を設定する
        /// </summary>
        public void SetUsesMultiImage(bool value)
        {
            this.readSettingDealer.SetUsesMultiImage(value);
        }

        /// <summary>
        /// 枠外除去を行うかの設定を使用するか（設定項目を表示するか）を設定する
        /// </summary>
        public void SetUsesRemoveEdgeBlackSetting(bool value)
        {
            this.readSettingDealer.SetUsesRemoveEdgeBlackSetting(value);
        }

        /// <summary>
        /// 枠内画像抽出を行うかの設定を使用するか（設定項目を表示するか）を設定する
        /// </summary>
        public void SetUsesSegmentSetting(bool value)
        {
            this.readSettingDealer.SetUsesSegmentSetting(value);
        }

        /// <summary>
        /// 終了時ダイアログ設定を使用するか（設定項目を表示するか）を設定する
        /// </summary>
        public void SetUsesExitDialogSetting(bool value)
        {
            this.readSettingDealer.SetUsesExitDialogSetting(value);
        }

        /// <summary>
        /// 画面上のキャリブレーションを使用するか（設定項目を表示するか）を設定する
        /// </summary>
        public void SetUsesCalibration(bool value)
        {
            // This is the last of the display-flag setters. As with the others, the value is saved
            // only where the dealer's SaveSetting is called.
            this.readSettingDealer.SetUsesCalibration(value);
        }

    }

}
