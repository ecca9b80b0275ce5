/*
 * Runs a sheet-reading session. Image files are taken from a watch folder, which a TWAIN scanner
 * or the ScanSnapConnectorBL scanning thread fills, or into which downloaded files are moved. Each
 * file is moved to a temporary folder, read through SheetPageReader, and its successes and errors
 * are tallied before the ScannedDataEntity is written back to the database. The constructors load
 * the scanned-data, read-setting and sheet-info entities. ReadingStart then runs Reading or
 * Reading_DownloadSheet on a Task. ReadingStop cancels that task, waits for it, frees the
 * image-alignment copies and reports any exception the worker stored. PDF and ZIP inputs are
 * expanded into timestamped subfolders that stand in for the watch folder until they are empty.
 * The worker reaches the form only through Invoke and BeginInvoke callbacks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Definition;
using Core;
using IOPath = System.IO.Path;
using WinFile = System.IO.File;
using ExtenFile = Core.FileControler;
using System.Threading.Tasks;
using System.Threading;
using System.Reflection;
using Microsoft.VisualBasic;
using System.Security.Policy;
using CommonXDAO;
using System.Diagnostics;
using PdfDealer;
using ZipFileManager;
using Tesseract;
using Microsoft.VisualBasic.FileIO;
using System.Security.AccessControl;
using System.Security.Principal;
using DigiRakuIF;
using ImageAligner;
using Core.Forms;
using System.ComponentModel;



namespace CommonReaderBL
{
    /// <summary>
    /// One instance belongs to one reading form. Each ReadingStart call replaces
    /// successCountBySheetType, readErrors, tokenSource, task and ssThreadManager, so the results
    /// of a session must be read through GetSuccessCountByGroup and GetReadErrorsByGroup before the
    /// next start.
    /// </summary>
    public class ReadingManager
    {
        public static Stopwatch stopwatch1 = new Stopwatch();
        /// <summary>
        /// 画像補正用のクラス
        /// </summary>
        public class ImageAlignerInfo
        {
            public string FilePath { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public float HorizontalDpi { get; set; }
            public float VerticalDpi { get; set; }
            /// <summary>
            /// Built from the same path as FilePath. ReadingStop disposes this aligner before it
            /// deletes FilePath, so nothing may keep using the aligner after a stop.
            /// </summary>
            public ImageAligner.ImageAligner ImageAligner { get; set; }
        }

        /// <summary>
        /// 補正用画像の情報のクラス
        /// </summary>
        public class ImageHelper
        {
            /// <summary>
            /// 画像情報の取得
            /// </summary>
            /// <param name="imagePath">画像のパス</param>
            /// <returns>ImageAlignerInfoインスタンス</returns>
            public static ImageAlignerInfo GetImageInfo(string imagePath)
            {
                // The Image is used only to read size and DPI and is disposed when the using block
                // ends, before ReadingStop later deletes the file. The ImageAligner is constructed
                // from the path, not from this Image object. Image.FromFile throws for a missing
                // or unreadable file, and that exception reaches the worker's catch through
                // PreparationImageAligner.
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(imagePath))
                {
                    if (image != null)
                    {
                        byte[] imgByte;
                        uint imgFormat;
                        int width, height;
                        float horizontalDpi, verticalDpi;
                        // Only width, height and the two DPI values go into the result. The byte
                        // and format outputs are required by the call and then dropped.
                        ImageControler.GetImageProperty(image, out imgByte, out imgFormat, out width, out height, out horizontalDpi, out verticalDpi);

                        return new ImageAlignerInfo()
                        {
                            FilePath = imagePath,
                            Width = width,
                            Height = height,
                            HorizontalDpi = horizontalDpi,
                            VerticalDpi = verticalDpi,
                            ImageAligner = new ImageAligner.ImageAligner(imagePath)
                        };
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Null unless the second constructor ran with isFrameLess true, which sets it to an empty
        /// list. FrameLessReadSheetAfterControl later points it at the entity's own list, so both
        /// names share one list after a reading session.
        /// </summary>
        public List<string> FrameLessSheetRead;
        /// <summary>
        /// Stays 0 until FrameLessReadSheetAfterControl runs. It then becomes 2 when
        /// sheetInfoEntity.GetScanningSide() returns 0, and 1 for any other value.
        /// </summary>
        public int FrameLessSheetSide;

        /// <summary>
        /// Set once in each constructor from GetSheetSideCountMax. It is handed to the ScanSnap
        /// thread manager and to the scan-setting writer in ReadingStart.
        /// </summary>
        public int SheetSideCount { get { return sheetSideCount; }}
        /// <summary>
        /// Only the second constructor can set this. When it is true, readSheetData keeps per-read
        /// errors out of readErrors, and FrameLessReadSheetAfterControl runs after the reading
        /// loop.
        /// </summary>
        public bool isFrameLess = false;
        // フレームレスシート調査用

        private Task task;
        /// <summary>
        /// Replaced on every ReadingStart. The worker also cancels it itself when an auto-scan or
        /// download session ends. ReadingStop's Cancel may therefore hit a source that is already
        /// cancelled, and that second Cancel has no further effect.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Every call in this class posts it through BeginInvoke with 0 as the first argument and
        /// an error count as the second. SheetPageReader also receives it and may call it with
        /// other values.
        /// </summary>
        private Action<int, int> countUpMethod;
        private Action stopReadingMethod;
        private Form readingForm;
        /// <summary>
        /// Written only by the workers' catch blocks and read by ReadingStop once the task has
        /// stopped running. ReadingStart clears it, so an error from one session is never reported
        /// for the next.
        /// </summary>
        private Exception exceptionInThread;
        private string currentSaveDirectoryPath;
        private ScannedDataEntity scannedDataEntity;
        private ReadSettingEntity readSettingEntity;
        private SheetInfoEntity sheetInfoEntity;
        /// <summary>
        /// Kept so the worker can build a UseMonochromeImageEntity against the same scanned-data
        /// database.
        /// </summary>
        private string connStringScannedData;
        /// <summary>
        /// Null until the first ReadingStart. GetSuccessCountByGroup and CheckReadCountLimit
        /// enumerate it without a null check, so they must not be called before a start.
        /// </summary>
        private Dictionary<string, int> successCountBySheetType;
        /// <summary>
        /// Collects failed image rows across the whole session: per-read errors from readSheetData,
        /// PDF and ZIP container errors, and incomplete sheets added after the loop.
        /// GetReadErrorsByGroup returns an empty array while it is still null.
        /// </summary>
        private List<DataRow> readErrors;
        /// <summary>
        /// Stays null unless TwainInitialize runs. While it is non-null, the reading loop condition
        /// stays true after cancellation, so the loop ends only through the empty-folder check or
        /// through a false result from readSheetData.
        /// </summary>
        private Twain twain;

        /// <summary>
        /// Created in every ReadingStart whatever the scanner mode, so the loops and readSheetData
        /// can always query IsScannning without a null check.
        /// </summary>
        private ScanSnapConnectorBL.ScanningThreadManager ssThreadManager;

        /// <summary>
        /// Supplies the save folders for PDF and ZIP containers and is passed on to SheetPageReader
        /// for ordinary images. GetErrorImageFolder uses it as well.
        /// </summary>
        private SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator;

        /// <summary>
        /// 0, the UNLIMITED value, turns the limit check in readSheetData off. Any other value is
        /// compared with the earlier total plus this session's successes.
        /// </summary>
        private int ReadCountLimit;
        private const int UNLIMITED = 0;
        /// <summary>
        /// Built only for frameless sheets in normal reading mode, and null otherwise. The list is
        /// passed to ReadOneSheetPage for every image, and its copied files exist only until
        /// ReadingStop deletes them.
        /// </summary>
        private List<ImageAlignerInfo> imageAlignerInfoList;    //ReadingStopで削除する画像情報
        /// <summary>
        /// Successes counted before this session, supplied by the caller of ReadingStart and added
        /// to the session sum in CheckReadCountLimit.
        /// </summary>
        private int TotalSuccessCount;
        private bool hasErrorFlag = false;
        // パターン・クオリティ設定の「スキャナ配信・記述式」設置に伴って作成した変数
        private Definition.Enums.readSheettype sheetReadingMode;   // 読み取り項目の判定用
        /// <summary>
        /// Chooses which worker ReadingStart starts. The first constructor never assigns it, so
        /// there it keeps the enum's zero value.
        /// </summary>
        private Definition.Enums.readSheettype_DownloadSheet sheetReadingMode_DownloadSheet;
        /// <summary>
        /// Source of downloaded file paths and completion flags for Reading_DownloadSheet, which
        /// uses it without a null check. It must be supplied whenever the download-sheet mode is
        /// used.
        /// </summary>
        private DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM;
        private Action<bool> setStartStopButtonEnableAction;
        private int sheetSideCount;
        private IDictionary<string, string> setValueDict;
        /// <summary>
        /// Receives ScanningManager.ScanSnapAlert on the form thread at the end of an auto-scan
        /// session.
        /// </summary>
        private Action<string> showScanSnapAlert;

        /// <summary>
        /// フォーム読み取り処理
        /// </summary>
        /// <param name="connStringScannedData"></param>
        /// <param name="connStringReadSetting"></param>
        /// <param name="connStringSheetInfo"></param>
        /// <param name="customSheetDirectoryPath">シート枠情報、こ画像のカスタムディレクトリパス</param>
        /// <param name="currentSaveDirectoryPath"></param>
        /// <param name="countUpAction"></param>
        /// <param name="stopReadingAction"></param>
        /// <param name="readingForm"></param>
        public ReadingManager
        (
            string connStringScannedData,
            string connStringReadSetting,
            string connStringSheetInfo,
            string customSheetDirectoryPath,
            string currentSaveDirectoryPath,
            Action<int, int> countUpAction,
            Action stopReadingAction,
            Form readingForm,
            SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator,
            Action<bool> setStartStopButtonEnableAction,
            Action<string> showScanSnapAlert,
            BaseDAO.DBType scannedDataDbType,
            BaseDAO.DBType readSettingDbType,
            BaseDAO.DBType sheetInfoDbType,
            int readCountLimit = UNLIMITED,
            Definition.Enums.readSheettype sheetReadingMode = 0,
            IDictionary<string, string> setValueDict = null
        )
        {
            // Only stores callbacks and loads entities. No thread, scanner or folder watch starts
            // before ReadingStart.
            this.countUpMethod = countUpAction;
            this.stopReadingMethod = stopReadingAction;
            this.readingForm = readingForm;
            this.ReadCountLimit = readCountLimit;
            this.sheetReadingMode = sheetReadingMode;
            this.setStartStopButtonEnableAction = setStartStopButtonEnableAction;

            this.exceptionInThread = null;
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;


            PrePareForReading prePareForReading = new PrePareForReading();
            // Fills the three entity fields through out parameters. It has to run before
            // CheckWatchDirectoryPath and GetSheetSideCountMax below, because both read those
            // fields.
            prePareForReading.PrePareReading(out this.scannedDataEntity, out this.readSettingEntity, out this.sheetInfoEntity, connStringScannedData, connStringReadSetting, connStringSheetInfo, customSheetDirectoryPath, scannedDataDbType, readSettingDbType, sheetInfoDbType);

            this.connStringScannedData = connStringScannedData;
            this.twain = null;

            this.sheetSaveDirectoryPathCreator = sheetSaveDirectoryPathCreator;

            // May replace the configured watch path with a default one and always writes the
            // result back into readSettingEntity, which every later call to GetWatchDirectoryPath
            // then reads.
            CheckWatchDirectoryPath(readSettingEntity);

            this.setValueDict = setValueDict;

            this.sheetSideCount = sheetInfoEntity.GetSheetSideCountMax();
            this.showScanSnapAlert = showScanSnapAlert;
        }

        /// <summary>
        /// シート単位読み取り処理
        /// </summary>
        /// <param name="connStringScannedData"></param>
        /// <param name="connStringReadSetting"></param>
        /// <param name="connStringSheetInfo"></param>
        /// <param name="customSheetDirectoryPath">シート枠情報、こ画像のカスタムディレクトリパス</param>
        /// <param name="currentSaveDirectoryPath"></param>
        /// <param name="countUpAction"></param>
        /// <param name="stopReadingAction"></param>
        /// <param name="readingForm"></param>
        public ReadingManager
        (
            string connStringScannedData,
            long parentDataUnitID,
            string connStringReadSetting,
            string connStringSheetInfo,
            string customSheetDirectoryPath,
            string currentSaveDirectoryPath,
            Action<int, int> countUpAction,
            Action stopReadingAction,
            Form readingForm,
            SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator,
            Action<bool> setStartStopButtonEnableAction,
            Action<string> showScanSnapAlert,
            BaseDAO.DBType scannedDataDbType,
            BaseDAO.DBType readSettingDbType,
            BaseDAO.DBType sheetInfoDbType,
            int readCountLimit = UNLIMITED,
            Definition.Enums.readSheettype sheetReadingMode = 0,
            IDictionary<string, string> setValueDict = null,
            Definition.Enums.readSheettype_DownloadSheet sheetReadingMode_DownloadSheet = 0,
            DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = null,
            bool isFrameLess = false,
            List<string> FrameLessSheetRead = null
        )
        {
            // Assigned first so that the frameless block at the end, and the reading loops later,
            // see the flag.
            this.isFrameLess = isFrameLess;

            this.countUpMethod = countUpAction;
            this.stopReadingMethod = stopReadingAction;
            this.readingForm = readingForm;
            this.ReadCountLimit = readCountLimit;
            this.sheetReadingMode = sheetReadingMode;
            this.sheetReadingMode_DownloadSheet = sheetReadingMode_DownloadSheet;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
            this.setStartStopButtonEnableAction = setStartStopButtonEnableAction;

            this.exceptionInThread = null;
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;


            PrePareForReading prePareForReading = new PrePareForReading();
            // This overload also receives the parent data unit ID and the frameless flag, which
            // the first constructor never passes.
            prePareForReading.PrePareReading(out this.scannedDataEntity, parentDataUnitID, out this.readSettingEntity, out this.sheetInfoEntity, connStringScannedData, connStringReadSetting, connStringSheetInfo, customSheetDirectoryPath, scannedDataDbType, readSettingDbType, sheetInfoDbType, isFrameLess);

            this.connStringScannedData = connStringScannedData;
            this.twain = null;

            this.sheetSaveDirectoryPathCreator = sheetSaveDirectoryPathCreator;

            CheckWatchDirectoryPath(readSettingEntity);

            this.setValueDict = setValueDict;

            this.sheetSideCount = sheetInfoEntity.GetSheetSideCountMax();
            this.showScanSnapAlert = showScanSnapAlert;

            // The entity gets the flag and an empty list, and the reading loops append each read
            // image's file name to that list. This class's own list starts empty and is replaced
            // after the loop.
            if (this.isFrameLess)
            {
                scannedDataEntity.isFrameLess = this.isFrameLess;
                scannedDataEntity.FrameLessSheetRead = new List<string>();
                this.FrameLessSheetRead = new List<string>();
            }
        }

        /// <summary>
        /// Substitutes a default only when the configured path is exactly the empty string, because
        /// Directory.Exists returns false for that value. A null path, or a non-empty path that
        /// does not exist, is written back unchanged.
        /// </summary>
        protected void CheckWatchDirectoryPath(ReadSettingEntity readSettingEntity)
        {
            var watchDirectoryPath = readSettingEntity.GetWatchDirectoryPath();

            if (!Directory.Exists(watchDirectoryPath) && watchDirectoryPath == "")
            {
                /*（注意）
                 * ユーザー端末で、アカウント名に日本語等が含まれていると
                 * シート読み取りのディレクトリパスを設定する際の処理でエラーが発生する
                 * 
                 * それは、Path.Combineで、パスを連結しているが、
                 * そもそも、ディレクトリ名、ファイル名に使用できない文字を使って
                 * 文字列連結しようとしているので、当然そんなパスは使用出来ない、とエラーが解決するのだが。
                 * ただ、原因がなんであれ、使えないものは使えないのでエラーを予防する処理はしておく
                 * 
                 * シート読み取りフォームを開いた時はまだwatchDirectoryPathとsaveDirectoryPathは
                 * 以下の書き方で正しく取得できるが、シート読み取り開始ボタン押下後は取得できない、
                 * というか空で帰ってくるようだ
                 * 
                 * なので、シート読み取りフォームを開いた時点でこのメソッドで、パスが設定仕切られてなければ
                 * default値を与えておく
                 */
                watchDirectoryPath = CreateDefaultWatchDirectoryPath();
                var saveDirectorypath = CreateDefaultWatchDirectoryPath();
            }


            // Runs whether or not a default was chosen, so the entity always holds the path this
            // method last decided on.
            readSettingEntity.SetWatchDirectoryPath(watchDirectoryPath);
        }

        /// <summary>
        /// ドキュメントフォルダ直下に読み取り元となる準備中画像の監視フォルダを作成する
        /// </summary>
        /// <returns></returns>
        private string CreateDefaultWatchDirectoryPath()
        {
            //ドキュメントフォルダのディレクトリパスを取得する
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // SpecialFolder.Personal resolves to the user's Documents folder, so the result is the
            // ScanTmp folder inside Documents.
            string watchDirectoryPath = IOPath.Combine(desktopPath, "ScanTmp");
            // CreateDirectory would also succeed on an existing folder; the check only skips that
            // call.
            if (!Directory.Exists(watchDirectoryPath))
            {
                Directory.CreateDirectory(watchDirectoryPath);
            }
            return watchDirectoryPath;
        }

        /// <summary>
        /// 読み取り 開始
        /// </summary>
        /// <param name="totalSuccessCount"></param>
        public void ReadingStart(int totalSuccessCount)
        {
            // Resets the per-session tallies before any worker starts, so counts from a previous
            // session never leak into this one.
            this.TotalSuccessCount = totalSuccessCount;
            successCountBySheetType = new Dictionary<string, int>();
            readErrors = new List<DataRow>();

            exceptionInThread = null;

            ScanSnapConnectorBL.ScanSnapSetting ss;
            // The setting's label and interface version feed both the thread manager and the
            // setting writer below.
            ScanSnapConnectorBL.ScanSnapSettingCreator.CreateScanSnapSetting(out ss);

            // The class-name string comes from the form's title through ClassNameGetter. The
            // manager is created even when ScanSnap is not used, so the workers can read
            // IsScannning in every mode.
            ssThreadManager = new ScanSnapConnectorBL.ScanningThreadManager(readSettingEntity.GetWatchDirectoryPath(), ss.label, new ClassNameGetter().GetClassName(readingForm.Text), sheetSideCount, ss.ifVersion);

            // The ScanSnap branch applies only when TWAIN is off and ScanSnap is connected.
            // autoScan disables the start/stop button, which the worker re-enables when it
            // finishes. scanSettingOnly writes a setting that names this executable's path. Any
            // other mode throws before a task is started, so no worker runs for that call.
            if (
                    (readSettingEntity.GetUsesTwainScanner() == false)
                    && (readSettingEntity.GetConnectScanSnap() == true)
                )
            {
                switch (readSettingEntity.GetConnectScanSnapMode())
                {
                    case Definition.Enums.ConnectScanSnapMode.autoScan:
                        setStartStopButtonEnableAction(false);
                        break;
                    case Definition.Enums.ConnectScanSnapMode.scanSettingOnly:
                        ScanSnapConnectorBL.ScanSettingWriter scanSettingWriter = new ScanSnapConnectorBL.ScanSettingWriter();
                        scanSettingWriter.WriteSetting(readSettingEntity.GetWatchDirectoryPath(), ss.label, Assembly.GetEntryAssembly().Location, new ClassNameGetter().GetClassName(readingForm.Text), sheetSideCount, ss.ifVersion);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // パターン・クオリティ設定の「スキャナ配信・記述式」設置に伴って作成した判定
            switch (sheetReadingMode_DownloadSheet)
            {
                // The worker is started before TwainInitialize so it is already polling the watch
                // folder when scanning begins. TwainInitialize runs on the calling thread and may
                // show dialogs. Its stop callback goes through BeginInvoke so that it reaches the
                // form thread.
                case Definition.Enums.readSheettype_DownloadSheet.normal:
                    tokenSource = new CancellationTokenSource();
                    task = Task.Factory.StartNew(() => Reading(tokenSource.Token));
                    if (readSettingEntity.GetUsesTwainScanner() == true)
                    {
                        // なんかスキャンに使えるスキャナを選択してシート読み取りを開始する
                        TwainInitialize(readingForm, () => { readingForm.BeginInvoke(stopReadingMethod); });
                    }
                    break;
                //ダウンロードしたシートのデータを取得する
                case Definition.Enums.readSheettype_DownloadSheet.GoogleClassroomSheet:
                    setStartStopButtonEnableAction(false);      //スキャナ配信・選択式、スキャナ配信・記述式の読み取り、は自動繰り返しとなるので、スタート・ストップボタンを無効化しておく
                    tokenSource = new CancellationTokenSource();
                    task = Task.Factory.StartNew(() => Reading_DownloadSheet(tokenSource.Token));
                    break;
            }
        }

        /// <summary>
        /// 読み取り 停止
        /// </summary>
        public void ReadingStop()
        {
            // Cancel only sets the token. Each worker still finishes the file it holds and cleans
            // up before it leaves its loop.
            tokenSource.Cancel();

            // Waits in 100 ms slices and pumps messages between them. The worker may be blocked in
            // readingForm.Invoke showing the loading dialog, or may have posted BeginInvoke calls.
            // A plain blocking Wait on this thread would leave those calls unserviced.
            while (true)
            {
                task.Wait(100);
                // Any status other than Running ends the wait, including Faulted and Canceled.
                if (task.Status != TaskStatus.Running)
                {
                    break;
                }

                Application.DoEvents();
            }
            readingForm.Enabled = true;

            if (task.Exception != null)
            {
                // Both workers catch their own exceptions, so this mostly reports failures from
                // code after their try blocks. Examples are the ScanSnap alert posting and
                // insertImageFileRow. It is rethrown as the task's AggregateException.
                throw task.Exception;
            }

            // Each aligner is disposed before its copied image is deleted. A failed delete is
            // logged and skipped so that the remaining entries are still processed.
            if (imageAlignerInfoList != null)
            {
                //リソースの解放
                foreach (ImageAlignerInfo imageAlignerInfo in imageAlignerInfoList)
                {
                    imageAlignerInfo.ImageAligner.Dispose();

                    if (!string.IsNullOrEmpty(imageAlignerInfo.FilePath))
                    {
                        //作成していた画像を削除
                        if (WinFile.Exists(imageAlignerInfo.FilePath))
                        {
                            try
                            {
                                WinFile.Delete(imageAlignerInfo.FilePath);
                            }
                            catch (Exception ex)
                            {
                                // Log folder rule: RootSaveDirectoryPath from user config, or the
                                // Desktop when that value is null or not an existing folder, with
                                // Log appended. For example, an unset value that does not exist as
                                // a folder gives the Log folder on the Desktop.
                                string saveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                                if (saveDirectoryPath == null || !Directory.Exists(saveDirectoryPath))
                                {
                                    saveDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                }
                                saveDirectoryPath = IOPath.Combine(saveDirectoryPath, "Log");
                                OutputException.OutputExceptionFile(ex, saveDirectoryPath, true);
                            }
                        }
                    }
                }
                // Clearing and nulling the list makes the next session build a fresh list in
                // PreparationImageAligner.
                imageAlignerInfoList.Clear();
                imageAlignerInfoList = null;
            }

            // The worker's exception is logged under the same folder rule and then shown to the
            // user. This happens only after the aligner cleanup, so the files are deleted even
            // when reading failed.
            if (exceptionInThread != null)
            {
                string saveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (saveDirectoryPath == null || !Directory.Exists(saveDirectoryPath))
                {
                    saveDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDirectoryPath = IOPath.Combine(saveDirectoryPath, "Log");
                OutputException.OutputExceptionFile(exceptionInThread, saveDirectoryPath, true);
                ShowReadingError();
            }
        }

        // The error window is WPF: in its own method, ReadingStop itself names no WPF type (a runtime
        // without WPF, such as Mono, then still runs the stop and fails only here).
        private void ShowReadingError()
        {
            ErrorMessageWindow.Show(readingForm, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "シート読み取りに失敗しました。", exceptionInThread.ToString());
        }

        /// <summary>
        /// Returns false before the first start. Only the Running status counts, so a task that has
        /// been created but is not yet running also reports false.
        /// </summary>
        public bool CheckTaskRunning()
        {
            if (task == null)
            {
                return false;
            }
            return task.Status == TaskStatus.Running;
        }

        //  スキャンスナップの自動読み取りチェック
        private bool checkScanSnapAutoScan(ReadSettingEntity entity)
        {
            // True only when TWAIN is off, ScanSnap is connected and the mode is autoScan, the
            // same case in which ReadingStart disabled the start/stop button. Only the first test
            // reads the parameter; the other two read the field.
            return !entity.GetUsesTwainScanner()
                && readSettingEntity.GetConnectScanSnap()
                && readSettingEntity.GetConnectScanSnapMode() == Definition.Enums.ConnectScanSnapMode.autoScan;
        }

        //画像補正準備
        private List<ImageAlignerInfo> PreparationImageAligner()
        {
            // Requires scannedDataEntity to be a ScannedDataEntityUseDataUnit. Otherwise the
            // as-cast yields null and the next call throws, which ends the session through the
            // worker's catch.
            List<DataRow> sheetPages = null;
            var extractor = new ExtenFile();
            sheetPages = ((scannedDataEntity as ScannedDataEntityUseDataUnit).GetCorrectAnswerImageFileNames()).ToList();
            List<string> fileNames = new List<string>();
            string saveDirectory = null;
            if (sheetPages != null)
            {
                //ソースファイルのパスを取得
                foreach (DataRow sheetPage in sheetPages)
                {
                    // The correct-answer images are located with the scoring layout
                    // (SheetSaveDirectoryPathCreatorForScoring with NoError and the Image file
                    // type), not with the creator passed to the constructor.
                    SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator = new SheetSaveDirectoryPathCreatorForScoring();

                    saveDirectory = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(sheetPage, currentSaveDirectoryPath, scannedDataEntity, Definition.Enums.ReadErrorType.NoError, SheetSaveDirectoryPathCreator.FileType.Image);

                    // The source path is the page's saved folder joined with its fileName column.
                    var sourcePath = IOPath.Combine(saveDirectory, sheetPage.Field<string>("fileName"));
                    //画像ファイルをテンポラリフォルダにコピー
                    var DestFilePath = extractor.CopyAnswerFile(sourcePath);

                    fileNames.Add(DestFilePath);
                }
            }
            // With no answer pages the method returns null. ReadOneSheetPage then receives null,
            // and ReadingStop skips its cleanup.
            if (fileNames.Count != 0)
            {
                //画像のイメージ情報を取得
                List<ImageAlignerInfo> imageAlignerInfoList = new List<ImageAlignerInfo>();
                foreach (string fileName in fileNames)
                {
                    // One ImageAlignerInfo per copied file, in the order of the page rows.
                    imageAlignerInfoList.Add(ImageHelper.GetImageInfo(fileName));
                }
                return imageAlignerInfoList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// メインの読み取り処理
        /// </summary>
        /// <param name="ct"></param>
        //監視フォルダに入っている画像をすべて読み込む
        private void Reading(CancellationToken ct)
        {
            // Main worker for scanner and watch-folder input. It loops over images until the
            // session ends, handles PDF and ZIP containers by descending into extraction folders,
            // and reads each image through readSheetData. After the loop it removes leftover
            // extraction folders, adds incomplete sheets to the errors and saves the entity to the
            // database.
            var watchDirectoryPath = "";
            var temporaryFolderPath = "";
            // Refreshed by readSheetData after each read to whether any sheet is still missing
            // pages. While true, the loop keeps taking files from the folder after cancellation
            // and stops only once the folder is empty.
            Boolean tmpExistNotEnoughSheet = false;

            // Declared outside the try so the catch can move the file that was being processed
            // back to its source folder.
            DataRow imageFileRow = null;

            try
            {
                watchDirectoryPath = readSettingEntity.GetWatchDirectoryPath();
                // The DPI comes from user config, then app config, then 150. A value that is not a
                // number makes Convert.ToInt32 throw, which is caught below and ends the session.
                var pdfToJpg_DpiSetting = Convert.ToInt32(ConfigControler.GetUserConfigValue("PdfToJpg_DpiSetting", ConfigControler.GetAppConfigValue("PdfToJpg_DpiSetting", "150")));
                temporaryFolderPath = readSettingEntity.GetTemporaryFolderPath();

                // Clears subfolders that earlier sessions left in the temporary folder, such as
                // extraction folders, before new ones are created.
                DeleteFilesIfExists(watchDirectoryPath, temporaryFolderPath);

                //スキャンスナップの監視スレッドを開始
                if (checkScanSnapAutoScan(readSettingEntity))
                {
                    // Started before the loop because the loop ends an auto-scan session as soon
                    // as the folder is empty and IsScannning is false.
                    ssThreadManager.StartScan();
                }

                var imageFileGetter = new ImageFileGetter();

                #region 画像補正準備
                // Alignment references are prepared only for frameless sheets in normal reading
                // mode. Other modes pass a null list to ReadOneSheetPage.
                if (scannedDataEntity.isFrameLess && sheetReadingMode == Definition.Enums.readSheettype.normal)
                {
                    imageAlignerInfoList = PreparationImageAligner();
                }
                #endregion

                // savedDirList is a stack of folders to return to, and fileNameList holds the
                // matching container names. For example, watch folder W holds a.zip: W is pushed,
                // the loop moves to extraction folder T1 and fileNameList becomes [a.zip]. If T1
                // holds b.pdf, T1 is pushed, the loop moves to T2 and fileNameList becomes [a.zip,
                // a_b.pdf].
                List<string> savedDirList = new List<string>();
                List<string> fileNameList = new List<string>();
                UseMonochromeImageEntity useMonochromeImageEntity = null;
                // A monochrome table exists only for data-unit entities. It is updated after the
                // main database save.
                if (scannedDataEntity is ScannedDataEntityUseDataUnit)
                {
                    // 単色化処理に使うテーブルを作成する
                    useMonochromeImageEntity = new UseMonochromeImageEntity(connStringScannedData, (scannedDataEntity as ScannedDataEntityUseDataUnit).parentDataUnitID);
                }
                // The loop runs while the session is not cancelled, TWAIN is open, a sheet is
                // incomplete, or ScanSnap is still scanning. It also runs while any extraction
                // folder remains, so nested folders are drained before it can exit.
                while ((!ct.IsCancellationRequested || twain != null || tmpExistNotEnoughSheet || ssThreadManager.IsScannning) || savedDirList.Count > 0)
                {
                    // The entity is passed by ref, so the getter may replace the instance this
                    // manager holds. An empty result means no image is ready in the current
                    // folder.
                    var imageFilePath = imageFileGetter.GetImageFile(ref scannedDataEntity, readSettingEntity, watchDirectoryPath);
                    if (string.IsNullOrEmpty(imageFilePath))
                    {
                        // An empty extraction folder is deleted and the parent folder resumes,
                        // popping both stacks. In the example above, an empty T2 is deleted,
                        // reading continues in T1, and fileNameList returns to [a.zip]. This check
                        // comes before the cancellation check, so extraction folders are emptied
                        // and removed first.
                        if (savedDirList.Count > 0)
                        {
                            FileControler.RemoveAttribute_Readonly(watchDirectoryPath);
                            DeleteDirectory(watchDirectoryPath);
                            watchDirectoryPath = savedDirList.Last<string>();
                            savedDirList.Remove(watchDirectoryPath);
                            fileNameList.RemoveAt(fileNameList.Count - 1);
                            continue;
                        }
                        else if (ct.IsCancellationRequested)
                        {
                            break;
                        }

                        else if (checkScanSnapAutoScan(readSettingEntity) && !ssThreadManager.IsScannning)
                        {
                            tokenSource.Cancel();
                            readingForm.BeginInvoke(stopReadingMethod); // ボタンの有効無効を切り替える
                            break;
                        }
                        // Nothing to read yet and no reason to stop, so the folder is polled
                        // again.
                        continue;
                    }

                    imageFileRow = imageFileGetter.GetImageFileRow(imageFilePath, readSettingEntity, ref scannedDataEntity, watchDirectoryPath);

                    // Clearing the read-only attribute lets the move and the later deletes act on
                    // the file.
                    FileControler.RemoveAttribute_Readonly(imageFilePath);

                    //ソースイメージ種別（link同項目）
                    switch (this.sheetReadingMode)
                    {
                        //パターン選択
                        case Definition.Enums.readSheettype.AnswerSheet:
                        case Definition.Enums.readSheettype.ansAndScoreSheets:
                            imageFileRow.SetField<long>("sheetImageType", imageFileRow.Field<long>("sheetImageType") | 4L);
                            break;
                        //区画選択
                        case Definition.Enums.readSheettype.freeFormatCorrectSheet:
                            imageFileRow.SetField<long>("sheetImageType", imageFileRow.Field<long>("sheetImageType") | 4L | 8L);
                            break;
                    }

                    // Captured before MoveImageFile, which takes the row by ref. The PDF/ZIP
                    // branch writes it back, and ReadOneSheetPage receives it.
                    int imageFileOrderNumber = (int)imageFileRow.Field<long>("imageFileOrderNumber");

                    //退避フォルダ移動＆リネーム
                    var allowOverwriteImageFile = readSettingEntity.GetAllowOverwriteImageFile();

                    try
                    {

                        // Moves and renames the file from the current folder into the temporary
                        // folder, so the file the row names now lives there. A
                        // FileNotFoundException is rethrown to the outer handler, which stores it
                        // and ends the session.
                        SheetPageReader.MoveImageFile(ref imageFileRow, watchDirectoryPath, temporaryFolderPath, allowOverwriteImageFile, "");
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw ex;
                    }

                    // These settings are re-read for every image, so a config change takes effect
                    // at the next file. A DebugMode value that cannot be parsed leaves isDebugMode
                    // false.
                    bool isDebugMode = false;
                    string debugModeValue = ConfigControler.GetUserConfigOrApplicationConfigValue("DebugMode", "false");
                    bool.TryParse(debugModeValue, out isDebugMode);
                    bool useCoefficientOfExtension = ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("UseCoefficientOfExtension", true);
                    bool rotateImageIfNotFoundIdentifier = ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("RotateImageIfNotFoundIdentifier", true);

                    // The row is added before reading so that GetSheetPage_Target and
                    // SheetPageReader can find it in the entity.
                    scannedDataEntity.AddImageFileRow(imageFileRow);

                    SheetPageReader sheetPageReader;

                    //画像ファイル種別で読み方をわける
                    switch (GetExtensionLowercase(imageFilePath))
                    {
                        //PDF・ZIPなら画像に変換・展開してから
                        case ".pdf":
                        case ".zip":
                            // The current folder is pushed before the switch, so the empty-folder
                            // branch can return to it once the extraction folder is drained.
                            savedDirList.Add(watchDirectoryPath);
                            var extractor = new FileControler();
                            var SubFolael = System.DateTime.Now;
                            // The extraction folder is named from the current time with one-second
                            // resolution and lives inside the temporary folder. It becomes the
                            // folder the loop polls next.
                            watchDirectoryPath = extractor.CreateFolder(IOPath.Combine(temporaryFolderPath, SubFolael.ToString("yyyyMMdd_HHmmss")));

                            // After MoveImageFile, the container file sits in the temporary folder
                            // under the row's new fileName.
                            var filePath = IOPath.Combine(temporaryFolderPath, imageFileRow.Field<string>("fileName"));

                            // Conversion runs inside FormLoadingRing, which is shown modally on
                            // the form thread through Invoke. This worker thread stays blocked in
                            // Invoke until the dialog closes, so the expanded images exist before
                            // the next poll.
                            System.ComponentModel.DoWorkEventHandler doWork = (sender, e) =>
                            {
                                switch (GetExtensionLowercase(imageFilePath))
                                {
                                    case ".pdf":
                                        PdfConverter.GSConvertToJpgFiles(filePath, watchDirectoryPath, pdfToJpg_DpiSetting);
                                        break;
                                    case ".zip":
                                        ZipFileManagerSeven.OpenZip(filePath, watchDirectoryPath, "");
                                        break;
                                }
                            };

                            imageFileRow.SetField<long>("imageFileOrderNumber", imageFileOrderNumber);
                            // Overwrites the whole value, including any bits the mode switch above
                            // added, so the container row carries only this marker.
                            imageFileRow["sheetImageType"] = 16L; // PDF・ZIP

                            try
                            {
                                bool finished_pdf = false;
                                readingForm.Invoke(new Action(() =>
                                {
                                    using (var frmLoading = new Core.FormLoadingRing(doWork, null))
                                    {
                                        frmLoading.ShowDialog(readingForm);
                                        finished_pdf = true;
                                    }
                                }));

                                while (!finished_pdf)
                                {

                                }


                            }
                            catch (Exception ex)
                            {
                                var saveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                                if (saveDirectoryPath == null || !Directory.Exists(saveDirectoryPath))
                                {
                                    saveDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                }
                                saveDirectoryPath = IOPath.Combine(saveDirectoryPath, "Log");
                                OutputException.OutputExceptionFile(ex, saveDirectoryPath, true);

                                switch (GetExtensionLowercase(imageFilePath))
                                {
                                    case ".pdf":
                                        imageFileRow["readErrorType"] = 128L; // PDFエラー
                                        break;
                                    case ".zip":
                                        imageFileRow["readErrorType"] = 64L; // ZIPエラー
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // The container itself is not read as a sheet. An empty reader is
                            // still needed by the identifier check that follows.
                            sheetPageReader = SheetPageReader.NewSheetPageReader();

                            // Names chain through nesting: with [a.zip] on the stack, an inner
                            // b.pdf is recorded as a_b.pdf. The top-level container keeps its
                            // plain name.
                            if (fileNameList.Count > 0)
                            {
                                fileNameList.Add(IOPath.GetFileNameWithoutExtension(fileNameList.Last<string>()) + "_" + IOPath.GetFileName(imageFilePath));
                            }
                            else
                            {
                                fileNameList.Add(IOPath.GetFileName(imageFilePath));
                            }
                            break;

                        default:
                            // Only the most recent container name is checked. If it is a ZIP, the
                            // extracted image in the temporary folder is renamed with the ZIP's
                            // base name as a prefix, so 001.jpg from a.zip becomes a_001.jpg.
                            // Images from a PDF folder, or straight from the watch folder, keep
                            // their names.
                            if (fileNameList.Count > 0)
                            {
                                var fileName = fileNameList.Last<string>();
                                if (GetExtensionLowercase(fileName) == ".zip")
                                {
                                    var renemer = new FileControler();
                                    var renamed = IOPath.Combine(temporaryFolderPath, imageFileRow.Field<string>("fileName"));

                                    var Path = IOPath.GetDirectoryName(renamed);
                                    var Filname = IOPath.GetFileName(renamed);
                                    var nextFileName = renemer.MoveFile(renamed, Path, IOPath.GetFileNameWithoutExtension(fileName) + "_" + Filname, false);
                                    imageFileRow["fileName"] = IOPath.GetFileName(nextFileName);
                                }

                            }

                            // Identifies the page and fills the row before the sheet data is read.
                            // The returned reader is reused for the actual reading in
                            // readSheetData.
                            sheetPageReader = SheetPageReader.ReadOneSheetPage(imageFileRow, watchDirectoryPath, temporaryFolderPath, imageFileOrderNumber, scannedDataEntity, readSettingEntity, sheetInfoEntity, isDebugMode, rotateImageIfNotFoundIdentifier, useCoefficientOfExtension, imageAlignerInfoList);
                            break;
                    }

                    // Sheetの読み取り
                    var imageFileRows = scannedDataEntity.GetSheetPage_Target(imageFileRow.Field<string>("identifierValue"));
                    // For this identifier with several target page rows, one scanned image is read
                    // once for each target from index 1 up. With three targets: i=1 reads the
                    // original row against target 1 and copies its file to X; i=2 makes a new row
                    // named X, copies the adjust points and reads it against target 2. Target 0 is
                    // never read. Only the first read counts successes and errors.
                    if (imageFileRow.Field<string>("identifierValue") == "10111001010100000001" && imageFileRows.Length > 1)
                    {
                        string fileName_multi = "";
                        bool isFirstSheet = true;
                        var baseImageFileOrderNumber_multi = imageFileRow.Field<long>("imageFileOrderNumber");

                        // The sheet type of the original row's scanned data page is passed to
                        // every read as the base sheet type.
                        string sheetType = scannedDataEntity.GetScannedDataPage((int)imageFileRow.Field<long>("scannedDataPageID")).Field<string>("sheetType");
                        bool breakFlg = false;

                        for (int i = 1; i < imageFileRows.Length; i++)
                        {
                            // 読み取った結果をイメージファイルリストに書き込み
                            if (i > 1)
                            {
                                // Each later target gets its own image row. Most fields are copied
                                // from the previous row, with a fresh image-file order number and
                                // sheet order number.
                                var newImageFileRow = scannedDataEntity.GetNewImageFileRow(); // 新しい行を取得
                                int viewImageFileOrderNumber_m = scannedDataEntity.GenerateImageFileOrderNumber();
                                newImageFileRow.SetField<long>("imageFileOrderNumber", viewImageFileOrderNumber_m);  // 対象テーブルの行を更新
                                newImageFileRow.SetField<long>("scannedDataPageID", imageFileRow.Field<long>("scannedDataPageID"));
                                newImageFileRow.SetField<long>("sheetOrderNumber", scannedDataEntity.GenerateSheetOrderNumber());
                                newImageFileRow.SetField<long>("pageNumber", imageFileRow.Field<long>("pageNumber"));
                                newImageFileRow.SetField<string>("identifierValue", imageFileRow.Field<string>("identifierValue"));
                                newImageFileRow.SetField<long>("readImageMode", imageFileRow.Field<long>("readImageMode"));
                                newImageFileRow.SetField<long>("readErrorType", imageFileRow.Field<long>("readErrorType"));
                                newImageFileRow.SetField<string>("originalFileName", imageFileRow.Field<string>("originalFileName"));
                                newImageFileRow.SetField<string>("fileName", fileName_multi);
                                newImageFileRow.SetField<long>("sheetImageType", imageFileRow.Field<long>("sheetImageType"));

                                imageFileRow = newImageFileRow;
                                scannedDataEntity.AddImageFileRow(imageFileRow);

                                isFirstSheet = false;

                                //ImageAdjustPointをコピー
                                foreach (var imageAdjustPoint in scannedDataEntity.GetImageAdjustPoint((int)baseImageFileOrderNumber_multi))
                                {
                                    var newImageAdjustPoint = scannedDataEntity.GetNewAdjustPointRow();
                                    newImageAdjustPoint.SetField<long>("imageFileOrderNumber", viewImageFileOrderNumber_m);  // 対象テーブルの行を更新
                                    newImageAdjustPoint.SetField<long>("adjustPointID", imageAdjustPoint.Field<long>("adjustPointID"));
                                    newImageAdjustPoint.SetField<double>("X", imageAdjustPoint.Field<double>("X"));
                                    newImageAdjustPoint.SetField<double>("Y", imageAdjustPoint.Field<double>("Y"));
                                    scannedDataEntity.AddAdjustPointRow(newImageAdjustPoint);
                                }
                            }

                            // 次のシート用に画像ファイルをコピーしておく。最後のシートではコピーしない。
                            if (i < imageFileRows.Length - 1)
                            {
                                // A copy is made only when another target follows. The copy's name
                                // becomes the fileName of the row built in the next pass, so each
                                // row owns a separate file.
                                FileControler extractor = new FileControler();
                                fileName_multi = IOPath.GetFileName(extractor.CopyFile(IOPath.Combine(temporaryFolderPath, imageFileRow.Field<string>("fileName")), temporaryFolderPath, false));
                            }

                            // 登録した行のkeyを入れる
                            imageFileRow.SetField<long>("scannedDataPageID", Convert.ToInt32(imageFileRows[i]["scannedDataPageID"]));

                            // 読み取る
                            if (!readSheetData(sheetPageReader, imageFileRow, watchDirectoryPath, temporaryFolderPath, out Dictionary<string, int> tmpSuccessCountBySheetType, out DataRow[] tmpReadErrors, ct, isDebugMode, rotateImageIfNotFoundIdentifier, useCoefficientOfExtension,
                                isFirstSheet, ref tmpExistNotEnoughSheet, sheetType, useMonochromeImageEntity))
                            {
                                breakFlg = true;
                                break;
                            }
                        }
                        // A false result from readSheetData leaves the whole reading loop, not
                        // just this target loop.
                        if (breakFlg)
                            break;

                    }
                    else
                    {
                        // Container rows reach this point right after expansion. The container
                        // file is moved from the temporary folder to its save folder, and a failed
                        // conversion is counted as one error. continue skips readSheetData, so the
                        // container is never read as a sheet.
                        switch (GetExtensionLowercase(imageFilePath))
                        {
                            case ".pdf":
                                string destRootFolder_pdf;
                                Definition.Enums.ReadErrorType nowRtype_pdf = (Definition.Enums.ReadErrorType)imageFileRow.Field<long>("readErrorType");
                                destRootFolder_pdf = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(imageFileRow, currentSaveDirectoryPath, scannedDataEntity, nowRtype_pdf, SheetSaveDirectoryPathCreator.FileType.PDF);

                                var allowOverwriteImageFile_pdf = readSettingEntity.GetAllowOverwriteImageFile();
                                //リネームした画像を番号フォルダに格納
                                SheetPageReader.MoveImageFile(ref imageFileRow, temporaryFolderPath, destRootFolder_pdf, allowOverwriteImageFile_pdf, "");

                                //読み取り結果集計
                                if (nowRtype_pdf != Definition.Enums.ReadErrorType.NoError)
                                {
                                    readErrors.Add(imageFileRow);
                                    readingForm.BeginInvoke(countUpMethod, 0, 1);
                                }
                                continue;
                            case ".zip":
                                string destRootFolder_zip;
                                Definition.Enums.ReadErrorType nowRtype_zip = (Definition.Enums.ReadErrorType)imageFileRow.Field<long>("readErrorType");
                                // ZIP containers are filed under the Zip file type, PDFs under
                                // the PDF file type.
                                destRootFolder_zip = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(imageFileRow, currentSaveDirectoryPath, scannedDataEntity, nowRtype_zip, SheetSaveDirectoryPathCreator.FileType.Zip);

                                var allowOverwriteImageFile_zip = readSettingEntity.GetAllowOverwriteImageFile();
                                //リネームした画像を番号フォルダに格納
                                SheetPageReader.MoveImageFile(ref imageFileRow, temporaryFolderPath, destRootFolder_zip, allowOverwriteImageFile_zip, "");

                                //読み取り結果集計
                                if (nowRtype_zip != Definition.Enums.ReadErrorType.NoError)
                                {
                                    readErrors.Add(imageFileRow);
                                    readingForm.BeginInvoke(countUpMethod, 0, 1);
                                }
                                continue;
                        }

                        //再読み込みの処理が不要そうだったので、シート開きなおさずそのまま処理
                        if (!readSheetData(sheetPageReader, imageFileRow, watchDirectoryPath, temporaryFolderPath, out Dictionary<string, int> tmpSuccessCountBySheetType, out DataRow[] tmpReadErrors, ct, isDebugMode, rotateImageIfNotFoundIdentifier, useCoefficientOfExtension, true, ref tmpExistNotEnoughSheet,
                        "", useMonochromeImageEntity))
                        {
                            // Even on a stop the frameless list records this file, and the
                            // not-enough flag is cleared before the loop ends.
                            if (scannedDataEntity.isFrameLess)
                            {
                                scannedDataEntity.FrameLessSheetRead.Add(imageFileRow["fileName"].ToString());
                                scannedDataEntity.isExistNotEnoughSheet = false;
                            }

                            break;
                        }

                        // After a normal read the file is recorded, and the entity's flag mirrors
                        // the result that readSheetData just returned.
                        if (scannedDataEntity.isFrameLess)
                        {
                            scannedDataEntity.FrameLessSheetRead.Add(imageFileRow["fileName"].ToString());
                            scannedDataEntity.isExistNotEnoughSheet = tmpExistNotEnoughSheet;
                        }
                    }
                    sheetPageReader = null;
                    GC.Collect(); // 対象フォームを移動していたのだけど、ウィンドウの一番後ろにイメージファイルが残ってしまっていた、ゴミ箱に入りすぎたため残っていたようだったので
                    //　ガベージコレクションする処理を入れてみることにした、用済みは直ぐに処理する。
                } // end while()


                //  zipやpdfで生成した一時フォルダを削除する
                while (savedDirList.Count > 0)
                {
                    // Drains extraction folders left by an early break, deleting each one with its
                    // contents and popping back. With stack [W, T1] and current T2: T2 and then T1
                    // are deleted, and watchDirectoryPath ends as W, which is itself never
                    // deleted.
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(watchDirectoryPath, DeleteDirectoryOption.DeleteAllContents);

                    watchDirectoryPath = savedDirList.Last<string>();
                    savedDirList.Remove(watchDirectoryPath);
                }



                //読み取り結果集計
                this.readErrors.AddRange(CheckNotEnoughPageSheet(scannedDataEntity, true));

                //フレームレスシートの読み取りコードを制御する処理。 決められているコードでなければError行に加えるようにして、制御する。
                #region
                if (isFrameLess)
                {
                    // Runs after incomplete sheets have joined readErrors, so their file names are
                    // also dropped from the frameless list.
                    FrameLessReadSheetAfterControl();

                }

                #endregion

                //読み取り結果をDBに保存
                scannedDataEntity.UpdateDataBase();
                // The monochrome table is saved only after the main entity save has succeeded. A
                // failed main save skips it through the catch.
                if (useMonochromeImageEntity != null)
                {
                    useMonochromeImageEntity.Update();
                }
            }
            catch (Exception ex)
            {
                //スレッド内でスローされた例外はスレッド外の呼び出し元に伝播しないので保持しておく
                this.exceptionInThread = ex;

                try
                {
                    // When the token is already cancelled, the form has been told to stop, either
                    // by the form itself or by this worker, so the stop is not posted twice.
                    if (!ct.IsCancellationRequested)
                    {
                        readingForm.BeginInvoke(stopReadingMethod); //ボタンの有効無効を切り替える
                    }
                    // The image being processed is moved back under its original name, so it is
                    // picked up again next session. watchDirectoryPath may be an extraction folder
                    // at this point. A failed move is ignored.
                    if (imageFileRow != null)
                    {
                        var imageFilePath = IOPath.Combine(temporaryFolderPath, imageFileRow.Field<string>("fileName"));
                        if (WinFile.Exists(imageFilePath))
                        {
                            var origFilePath = IOPath.Combine(watchDirectoryPath, imageFileRow.Field<string>("originalFileName"));
                            try
                            {
                                //移動させた画像を元のフォルダに戻しておく
                                WinFile.Move(imageFilePath, origFilePath);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch (Exception ex2)
                {
                    // A failure while notifying or restoring is combined with the original
                    // exception, so ReadingStop logs and shows both.
                    this.exceptionInThread = new AggregateException(ex, ex2);
                }
            }

            //スキャンスナップのアラート表示とボタンの有効化
            if (checkScanSnapAutoScan(readSettingEntity))
            {
                // Runs after success and after failure alike. The static alert is cleared once
                // posted so it is shown only once.
                if (!string.IsNullOrEmpty(ScanSnapConnectorBL.ScanningManager.ScanSnapAlert))
                {
                    readingForm.BeginInvoke(showScanSnapAlert, ScanSnapConnectorBL.ScanningManager.ScanSnapAlert);
                    ScanSnapConnectorBL.ScanningManager.ScanSnapAlert = null;
                }
                // Re-enables the button that ReadingStart disabled for auto-scan.
                readingForm.BeginInvoke(setStartStopButtonEnableAction, true); //ボタンの有効無効を切り替える
            }
        }

        //temp directory を削除する
        private void DeleteFilesIfExists(string watchDirectoryPath, string temporaryFolderPath)
        {
            // A temporary folder that does not exist needs no cleanup.
            if (!Directory.Exists(temporaryFolderPath))
            {
                return;
            }

            // Only subdirectories are removed. Files directly inside the temporary folder stay.
            string[] savedDirectory = Directory.GetDirectories(temporaryFolderPath);
            if (savedDirectory.Length != 0)
            {
                // The try wraps the whole loop, so the first failure stops the remaining deletes.
                // It is logged, and reading goes ahead anyway.
                try
                {
                    foreach (string f in savedDirectory)
                    {
                        FileControler.RemoveAttribute_Readonly(f);
                        Directory.Delete(f, true);
                    }
                }
                catch (Exception ex)
                {
                    string saveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (saveDirectoryPath == null || !Directory.Exists(saveDirectoryPath))
                    {
                        saveDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    saveDirectoryPath = IOPath.Combine(saveDirectoryPath, "Log");
                    OutputException.OutputExceptionFile(ex, "フォルダの削除中にエラーが発生しましたが、処理を続行しました。\r\n" + ex.ToString(), saveDirectoryPath);
                }
            }
        }

        //指定したフォルダを削除する（失敗時はリトライする）
        private void DeleteDirectory(string watchDirectoryPath)
        {
            // Up to five attempts with 1000 ms between them and no pause after the last, so at
            // most about 4 s are spent waiting. Only the first failure is logged. If every attempt
            // fails, the folder is left in place and the caller continues.
            int NUMBER_OF_RETRIES = 5;
            int TIME_BETWEEN_RETRIES = 1000;
            if (Directory.Exists(watchDirectoryPath))
            {

                for (int i = 1; i <= NUMBER_OF_RETRIES; ++i)
                {
                    try
                    {
                        Directory.Delete(watchDirectoryPath, true);
                    }
                    catch (Exception ex)
                    {
                        if (i != NUMBER_OF_RETRIES)
                        {
                            System.Threading.Thread.Sleep(TIME_BETWEEN_RETRIES);
                        }
                        if (i == 1)
                        {
                            var saveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                            if (saveDirectoryPath == null || !Directory.Exists(saveDirectoryPath))
                            {
                                saveDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                            }
                            saveDirectoryPath = IOPath.Combine(saveDirectoryPath, "Log");
                            OutputException.OutputExceptionFile(ex, "フォルダの削除中にエラーが発生しましたが、処理を続行しました。\r\n" + ex.ToString(), saveDirectoryPath);
                        }
                        continue;
                    }
                    break;
                }
            }
        }
        private void Reading_DownloadSheet(CancellationToken ct)
        {
            // Worker for the download-sheet mode. It follows Reading's flow, but each downloaded
            // file is moved into the watch folder before it is read, the download entity learns
            // each file's image-file order number, and download rows are inserted after the loop.
            var watchDirectoryPath = string.Empty;
            var temporaryFolderPath = string.Empty;

            DataRow imageFileRow = null;

            try
            {
                watchDirectoryPath = readSettingEntity.GetWatchDirectoryPath();
                var pdfToJpg_DpiSetting = Convert.ToInt32(ConfigControler.GetUserConfigValue("PdfToJpg_DpiSetting", ConfigControler.GetAppConfigValue("PdfToJpg_DpiSetting", "150")));
                temporaryFolderPath = readSettingEntity.GetTemporaryFolderPath();
                DeleteFilesIfExists(watchDirectoryPath, temporaryFolderPath);

                //スキャンスナップの監視スレッドを開始
                if (checkScanSnapAutoScan(readSettingEntity))
                {
                    ssThreadManager.StartScan();
                }

                var imageFileGetter = new ImageFileGetter();

                #region 画像補正準備
                if (scannedDataEntity.isFrameLess && sheetReadingMode == Definition.Enums.readSheettype.normal)
                {
                    imageAlignerInfoList = PreparationImageAligner();
                }
                #endregion

                // Starts true, unlike in Reading. readSheetData overwrites it after each read, and
                // it affects only whether the loop may continue after cancellation.
                var tmpExistNotEnoughSheet = true;
                List<string> savedDirList = new List<string>();
                List<string> fileNameList = new List<string>();

                UseMonochromeImageEntity useMonochromeImageEntity = null;
                if (scannedDataEntity is ScannedDataEntityUseDataUnit)
                {
                    // 単色化処理に使うテーブルを作成する
                    useMonochromeImageEntity = new UseMonochromeImageEntity(connStringScannedData, (scannedDataEntity as ScannedDataEntityUseDataUnit).parentDataUnitID);
                }

                string thisFileName = "";
                string imageFileName = "";
                // Makes sure that the self-cancel and the form's stop are posted only once,
                // however many passes see the completion flags.
                bool doCancelWatchFolder = true;

                while ((!ct.IsCancellationRequested || twain != null || tmpExistNotEnoughSheet || ssThreadManager.IsScannning) || savedDirList.Count > 0)
                {
                    // Once the download entity reports both completion and downloaded images, its
                    // save folder is deleted if present and the session cancels itself. Files
                    // already moved into the watch folder are still read until it is empty.
                    if (downloadDataEntity_GGLCLSRM.isCompleted_DownloadSheet && downloadDataEntity_GGLCLSRM.isExistDownloadImage())
                    {
                        //存在している場合は削除
                        if (Directory.Exists(downloadDataEntity_GGLCLSRM.saveFileDirectory))
                        {
                            FileControler.RemoveAttribute_Readonly(downloadDataEntity_GGLCLSRM.saveFileDirectory);
                            DeleteDirectory(downloadDataEntity_GGLCLSRM.saveFileDirectory);
                        }
                        if (doCancelWatchFolder)
                        {
                            tokenSource.Cancel();
                            readingForm.BeginInvoke(stopReadingMethod); // ボタンの有効無効を切り替える
                            doCancelWatchFolder = false;
                        }
                    }

                    var imageFilePath = "";

                    //監視フォルダを読み取る場合は、ダウンロードした画像を監視フォルダに移動してから取得する
                    if (watchDirectoryPath == readSettingEntity.GetWatchDirectoryPath())
                    {
                        // Takes the next downloaded file only while the original watch folder is
                        // current. Inside an extraction folder the ordinary getter is used
                        // instead.
                        thisFileName = "";
                        thisFileName = downloadDataEntity_GGLCLSRM.getDownloadFilePath_FromGetFiles();

                        imageFileName = IOPath.GetFileName(thisFileName);
                        // The download is moved into the watch folder and marked complete before
                        // it is read. File.Move throws when a file of that name already exists
                        // there, and the outer catch then ends the session.
                        if (WinFile.Exists(thisFileName))
                        {
                            string wDir = readSettingEntity.GetWatchDirectoryPath();
                            string addWatchingFilePath = IOPath.Combine(wDir, imageFileName);

                            // 監視フォルダへ移動
                            WinFile.Move(thisFileName, addWatchingFilePath);
                            downloadDataEntity_GGLCLSRM.isCompleteFileNameList.Add(imageFileName);
                            // The download-specific getter is aimed at the moved file's path
                            // rather than at whatever file the folder holds first.
                            imageFilePath = imageFileGetter.GetImageFile_downloadSheet(ref scannedDataEntity, readSettingEntity, addWatchingFilePath);
                        }
                    }
                    else
                    {
                        // Extracted images from a PDF or ZIP are taken from the extraction folder
                        // exactly as Reading does.
                        imageFilePath = imageFileGetter.GetImageFile(ref scannedDataEntity, readSettingEntity, watchDirectoryPath);
                    }
                    // The same empty-folder handling as in Reading: return to the parent folder,
                    // stop on cancellation, or end a finished auto-scan.
                    if (string.IsNullOrEmpty(imageFilePath))
                    {
                        if (savedDirList.Count > 0)
                        {
                            FileControler.RemoveAttribute_Readonly(watchDirectoryPath);
                            DeleteDirectory(watchDirectoryPath);
                            watchDirectoryPath = savedDirList.Last<string>();
                            savedDirList.Remove(watchDirectoryPath);
                            fileNameList.RemoveAt(fileNameList.Count - 1);
                            continue;
                        }
                        else if (ct.IsCancellationRequested)
                        {
                            break;
                        }

                        else if (checkScanSnapAutoScan(readSettingEntity) && !ssThreadManager.IsScannning)
                        {
                            tokenSource.Cancel();
                            readingForm.BeginInvoke(stopReadingMethod); // ボタンの有効無効を切り替える
                            break;
                        }
                        continue;
                    }

                    imageFileRow = imageFileGetter.GetImageFileRow(imageFilePath, readSettingEntity, ref scannedDataEntity, watchDirectoryPath);

                    //ソースイメージ種別（link同項目）
                    switch (sheetReadingMode)
                    {
                        //パターン選択
                        case Definition.Enums.readSheettype.AnswerSheet:
                        case Definition.Enums.readSheettype.ansAndScoreSheets:
                            imageFileRow.SetField<long>("sheetImageType", imageFileRow.Field<long>("sheetImageType") | 4L);
                            break;
                        //区画選択
                        case Definition.Enums.readSheettype.freeFormatCorrectSheet:
                            imageFileRow.SetField<long>("sheetImageType", imageFileRow.Field<long>("sheetImageType") | 4L | 8L);
                            break;
                    }

                    int imageFileOrderNumber = (int)imageFileRow.Field<long>("imageFileOrderNumber");
                    //退避フォルダ移動＆リネーム

                    var allowOverwriteImageFile = readSettingEntity.GetAllowOverwriteImageFile();

                    try
                    {
                        // The same move and rename into the temporary folder, with a missing file
                        // ending the session.
                        SheetPageReader.MoveImageFile(ref imageFileRow, watchDirectoryPath, temporaryFolderPath, allowOverwriteImageFile, "");
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw ex;
                    }

                    bool isDebugMode = false;
                    string debugModeValue = ConfigControler.GetUserConfigOrApplicationConfigValue("DebugMode", "false");
                    bool.TryParse(debugModeValue, out isDebugMode);

                    bool useCoefficientOfExtension = ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("UseCoefficientOfExtension", true);
                    bool rotateImageIfNotFoundIdentifier = ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("RotateImageIfNotFoundIdentifier", true);


                    scannedDataEntity.AddImageFileRow(imageFileRow);

                    SheetPageReader sheetPageReader;

                    //画像ファイル種別で読み方をわける
                    switch (GetExtensionLowercase(imageFilePath))
                    {
                        //PDF・ZIPなら画像に変換・展開してから
                        case ".pdf":
                        case ".zip":
                            // The same container expansion as in Reading, into a timestamped
                            // extraction folder that the loop polls next.
                            savedDirList.Add(watchDirectoryPath);
                            var extractor = new FileControler();
                            var SubFolael = System.DateTime.Now;
                            watchDirectoryPath = extractor.CreateFolder(IOPath.Combine(temporaryFolderPath, SubFolael.ToString("yyyyMMdd_HHmmss")));

                            var filePath = IOPath.Combine(temporaryFolderPath, imageFileRow.Field<string>("fileName"));

                            System.ComponentModel.DoWorkEventHandler doWork = (sender, e) =>
                            {
                                switch (GetExtensionLowercase(imageFilePath))
                                {
                                    case ".pdf":
                                        PdfConverter.GSConvertToJpgFiles(filePath, watchDirectoryPath, pdfToJpg_DpiSetting);
                                        break;
                                    case ".zip":
                                        ZipFileManagerSeven.OpenZip(filePath, watchDirectoryPath, "");
                                        break;
                                }
                            };

                            imageFileRow.SetField<long>("imageFileOrderNumber", imageFileOrderNumber);
                            imageFileRow["sheetImageType"] = 16L; // PDF・ZIP

                            try
                            {
                                bool finished_pdf = false;
                                // This thread blocks in Invoke until the loading dialog closes, so
                                // the expanded images exist before the next poll.
                                readingForm.Invoke(new Action(() =>
                                {
                                    using (var frmLoading = new Core.FormLoadingRing(doWork, null))
                                    {
                                        frmLoading.ShowDialog(readingForm);
                                        finished_pdf = true;
                                    }
                                }));
                                while (!finished_pdf)
                                {
                                }
                            }
                            catch (Exception ex)
                            {
                                var saveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                                if (saveDirectoryPath == null || !Directory.Exists(saveDirectoryPath))
                                {
                                    saveDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                }
                                saveDirectoryPath = IOPath.Combine(saveDirectoryPath, "Log");
                                OutputException.OutputExceptionFile(ex, saveDirectoryPath, true);

                                switch (GetExtensionLowercase(imageFilePath))
                                {
                                    case ".pdf":
                                        imageFileRow["readErrorType"] = 128L; // PDFエラー
                                        break;
                                    case ".zip":
                                        imageFileRow["readErrorType"] = 64L; // ZIPエラー
                                        break;
                                    default:
                                        break;
                                }
                            }

                            sheetPageReader = SheetPageReader.NewSheetPageReader();

                            // The same chained container naming as in Reading.
                            if (fileNameList.Count > 0)
                            {
                                fileNameList.Add(IOPath.GetFileNameWithoutExtension(fileNameList.Last<string>()) + "_" + IOPath.GetFileName(imageFilePath));
                            }
                            else
                            {
                                fileNameList.Add(IOPath.GetFileName(imageFilePath));
                            }
                            break;

                        default:
                            // The same ZIP-prefix rename as in Reading.
                            if (fileNameList.Count > 0)
                            {
                                var fileName = fileNameList.Last<string>();
                                if (GetExtensionLowercase(fileName) == ".zip")
                                {
                                    var renemer = new FileControler();
                                    var renamed = IOPath.Combine(temporaryFolderPath, imageFileRow.Field<string>("fileName"));

                                    var Path = IOPath.GetDirectoryName(renamed);
                                    var Filname = IOPath.GetFileName(renamed);
                                    var nextFileName = renemer.MoveFile(renamed, Path, IOPath.GetFileNameWithoutExtension(fileName) + "_" + Filname, false);
                                    imageFileRow["fileName"] = IOPath.GetFileName(nextFileName);
                                }

                            }
                            sheetPageReader = SheetPageReader.ReadOneSheetPage(imageFileRow, watchDirectoryPath, temporaryFolderPath, imageFileOrderNumber, scannedDataEntity, readSettingEntity, sheetInfoEntity, isDebugMode, rotateImageIfNotFoundIdentifier, useCoefficientOfExtension,
                            imageAlignerInfoList);

                            // A row with no scanned data page is reported to the download entity
                            // with order number -1. Every other row is reported with its real
                            // order number, under the downloaded file's name.
                            if (imageFileRow.Field<long>("scannedDataPageID") == 0)
                            {
                                downloadDataEntity_GGLCLSRM.setImageFielOrderNumber(-1, imageFileName);
                            }
                            //登録はするけどscanedDataPageはnullのままでよい
                            else
                            {
                                downloadDataEntity_GGLCLSRM.setImageFielOrderNumber(imageFileOrderNumber, imageFileName);
                            }
                            break;
                    }

                    var imageFileRows = scannedDataEntity.GetSheetPage_Target(imageFileRow.Field<string>("identifierValue"));
                    // The same multi-target reading as in Reading, with one copied image per
                    // additional target.
                    if (imageFileRow.Field<string>("identifierValue") == "10111001010100000001" && imageFileRows.Length > 1)
                    {
                        string fileName_multi = "";
                        bool isFirstSheet = true;
                        var baseImageFileOrderNumber_multi = imageFileRow.Field<long>("imageFileOrderNumber");

                        string sheetType = scannedDataEntity.GetScannedDataPage((int)imageFileRow.Field<long>("scannedDataPageID")).Field<string>("sheetType");
                        bool breakFlg = false;

                        for (int i = 1; i < imageFileRows.Length; i++)
                        {
                            // 読み取った結果をイメージファイルリストに書き込み
                            if (i > 1)
                            {
                                var newImageFileRow = scannedDataEntity.GetNewImageFileRow(); // 新しい行を取得
                                int viewImageFileOrderNumber_m = scannedDataEntity.GenerateImageFileOrderNumber();
                                newImageFileRow.SetField<long>("imageFileOrderNumber", viewImageFileOrderNumber_m);  // 対象テーブルの行を更新
                                newImageFileRow.SetField<long>("scannedDataPageID", imageFileRow.Field<long>("scannedDataPageID"));
                                newImageFileRow.SetField<long>("sheetOrderNumber", scannedDataEntity.GenerateSheetOrderNumber());
                                newImageFileRow.SetField<long>("pageNumber", imageFileRow.Field<long>("pageNumber"));
                                newImageFileRow.SetField<string>("identifierValue", imageFileRow.Field<string>("identifierValue"));
                                newImageFileRow.SetField<long>("readImageMode", imageFileRow.Field<long>("readImageMode"));
                                newImageFileRow.SetField<long>("readErrorType", imageFileRow.Field<long>("readErrorType"));
                                newImageFileRow.SetField<string>("originalFileName", imageFileRow.Field<string>("originalFileName"));
                                newImageFileRow.SetField<string>("fileName", fileName_multi);
                                newImageFileRow.SetField<long>("sheetImageType", imageFileRow.Field<long>("sheetImageType"));

                                imageFileRow = newImageFileRow;
                                scannedDataEntity.AddImageFileRow(imageFileRow);

                                isFirstSheet = false;

                                //ImageAdjustPointをコピー
                                foreach (var imageAdjustPoint in scannedDataEntity.GetImageAdjustPoint((int)baseImageFileOrderNumber_multi))
                                {
                                    var newImageAdjustPoint = scannedDataEntity.GetNewAdjustPointRow();
                                    newImageAdjustPoint.SetField<long>("imageFileOrderNumber", viewImageFileOrderNumber_m);  // 対象テーブルの行を更新
                                    newImageAdjustPoint.SetField<long>("adjustPointID", imageAdjustPoint.Field<long>("adjustPointID"));
                                    newImageAdjustPoint.SetField<double>("X", imageAdjustPoint.Field<double>("X"));
                                    newImageAdjustPoint.SetField<double>("Y", imageAdjustPoint.Field<double>("Y"));
                                    scannedDataEntity.AddAdjustPointRow(newImageAdjustPoint);
                                }
                            }

                            // 次のシート用に画像ファイルをコピーしておく。最後のシートではコピーしない。
                            if (i < imageFileRows.Length - 1)
                            {
                                FileControler extractor = new FileControler();
                                fileName_multi = IOPath.GetFileName(extractor.CopyFile(IOPath.Combine(temporaryFolderPath, imageFileRow.Field<string>("fileName")), temporaryFolderPath, false));
                            }

                            // 登録した行のkeyを入れる
                            imageFileRow.SetField<long>("scannedDataPageID", Convert.ToInt32(imageFileRows[i]["scannedDataPageID"]));

                            // 読み取る
                            if (!readSheetData(sheetPageReader, imageFileRow, watchDirectoryPath, temporaryFolderPath, out Dictionary<string, int> tmpSuccessCountBySheetType, out DataRow[] tmpReadErrors, ct, isDebugMode, rotateImageIfNotFoundIdentifier, useCoefficientOfExtension,
                                isFirstSheet, ref tmpExistNotEnoughSheet, sheetType, useMonochromeImageEntity))
                            {
                                breakFlg = true;
                                break;
                            }
                        }
                        if (breakFlg)
                            break;

                    }
                    else
                    {
                        // Containers are filed under their save folders and skip sheet reading, as
                        // in Reading.
                        switch (GetExtensionLowercase(imageFilePath))
                        {
                            //PDF・ZIPは元ファイルを保存フォルダに格納する
                            case ".pdf":
                                string destRootFolder_pdf;
                                Definition.Enums.ReadErrorType nowRtype_pdf = (Definition.Enums.ReadErrorType)imageFileRow.Field<long>("readErrorType");
                                destRootFolder_pdf = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(imageFileRow, currentSaveDirectoryPath, scannedDataEntity, nowRtype_pdf, SheetSaveDirectoryPathCreator.FileType.PDF);

                                var allowOverwriteImageFile_pdf = readSettingEntity.GetAllowOverwriteImageFile();

                                //リネームした画像を番号フォルダに格納
                                SheetPageReader.MoveImageFile(ref imageFileRow, temporaryFolderPath, destRootFolder_pdf, allowOverwriteImageFile_pdf, "");

                                if (nowRtype_pdf != Definition.Enums.ReadErrorType.NoError)
                                {
                                    readErrors.Add(imageFileRow);
                                    readingForm.BeginInvoke(countUpMethod, 0, 1);
                                }
                                continue;
                            case ".zip":
                                string destRootFolder_zip;
                                Definition.Enums.ReadErrorType nowRtype_zip = (Definition.Enums.ReadErrorType)imageFileRow.Field<long>("readErrorType");
                                destRootFolder_zip = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(imageFileRow, currentSaveDirectoryPath, scannedDataEntity, nowRtype_zip, SheetSaveDirectoryPathCreator.FileType.Zip);

                                var allowOverwriteImageFile_zip = readSettingEntity.GetAllowOverwriteImageFile();

                                //リネームした画像を番号フォルダに格納
                                SheetPageReader.MoveImageFile(ref imageFileRow, temporaryFolderPath, destRootFolder_zip, allowOverwriteImageFile_zip, "");

                                if (nowRtype_zip != Definition.Enums.ReadErrorType.NoError)
                                {
                                    readErrors.Add(imageFileRow);
                                    readingForm.BeginInvoke(countUpMethod, 0, 1);
                                }
                                continue;
                        }

                        //再読み込みの処理が不要そうだったので、シート開きなおさずそのまま処理
                        if (!readSheetData(sheetPageReader, imageFileRow, watchDirectoryPath, temporaryFolderPath, out Dictionary<string, int> tmpSuccessCountBySheetType, out DataRow[] tmpReadErrors, ct, isDebugMode, rotateImageIfNotFoundIdentifier, useCoefficientOfExtension, true, ref tmpExistNotEnoughSheet,
                        "", useMonochromeImageEntity))
                        {
                            // The same frameless bookkeeping on a stop as in Reading.
                            if (scannedDataEntity.isFrameLess)
                            {
                                scannedDataEntity.FrameLessSheetRead.Add(imageFileRow["fileName"].ToString());
                                scannedDataEntity.isExistNotEnoughSheet = false;
                            }

                            break;
                        }

                        if (scannedDataEntity.isFrameLess)
                        {
                            scannedDataEntity.FrameLessSheetRead.Add(imageFileRow["fileName"].ToString());
                            scannedDataEntity.isExistNotEnoughSheet = tmpExistNotEnoughSheet;
                        }
                    }

                    sheetPageReader = null;
                    GC.Collect(); // 対象フォームを移動していたのだけど、ウィンドウの一番後ろにイメージファイルが残ってしまっていた、ゴミ箱に入りすぎたため残っていたようだったので
                                  //　ガベージコレクションする処理を入れてみることにした、用済みは直ぐに処理する
                }


                //  zipやpdfで生成した一時フォルダを削除する
                while (savedDirList.Count > 0)
                {
                    // This cleanup clears the read-only attribute and uses the retrying
                    // DeleteDirectory, unlike the contents delete in Reading.
                    FileControler.RemoveAttribute_Readonly(watchDirectoryPath);
                    DeleteDirectory(watchDirectoryPath);
                    watchDirectoryPath = savedDirList.Last<string>();
                    savedDirList.Remove(watchDirectoryPath);
                }

                //読み取り結果集計
                this.readErrors.AddRange(CheckNotEnoughPageSheet(scannedDataEntity, true));

                //フレームレスシートの読み取りコードを制御する処理。 決められているコードでなければError行に加えるようにして、制御する。
                #region
                if (isFrameLess)
                {
                    FrameLessReadSheetAfterControl();

                }


                #endregion


                //読み取り結果をDBに保存
                scannedDataEntity.UpdateDataBase();
                if (useMonochromeImageEntity != null)
                {
                    useMonochromeImageEntity.Update();
                }

            }
            catch (Exception ex)
            {
                //スレッド内でスローされた例外はスレッド外の呼び出し元に伝播しないので保持しておく
                this.exceptionInThread = ex;

                try
                {
                    if (!ct.IsCancellationRequested)
                    {
                        readingForm.BeginInvoke(stopReadingMethod); //ボタンの有効無効を切り替える
                    }
                    if (imageFileRow != null)
                    {
                        var imageFilePath = IOPath.Combine(temporaryFolderPath, imageFileRow.Field<string>("fileName"));
                        if (WinFile.Exists(imageFilePath))
                        {
                            var origFilePath = IOPath.Combine(watchDirectoryPath, imageFileRow.Field<string>("originalFileName"));
                            try
                            {
                                //移動させた画像を元のフォルダに戻しておく
                                WinFile.Move(imageFilePath, origFilePath);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch (Exception ex2)
                {
                    this.exceptionInThread = new AggregateException(ex, ex2);
                }
            } //try-catch

            // Called after the try/catch, so downloaded rows are inserted even when reading
            // failed. An exception thrown here is not caught in the worker and reaches ReadingStop
            // through task.Exception.
            downloadDataEntity_GGLCLSRM.insertImageFileRow(); //ダウンロードデータのimageFileRow登録

            //スキャンスナップのアラート表示とボタンの有効化
            if (checkScanSnapAutoScan(readSettingEntity))
            {
                if (!string.IsNullOrEmpty(ScanSnapConnectorBL.ScanningManager.ScanSnapAlert))
                {
                    readingForm.BeginInvoke(showScanSnapAlert, ScanSnapConnectorBL.ScanningManager.ScanSnapAlert);
                    ScanSnapConnectorBL.ScanningManager.ScanSnapAlert = null;
                }
                readingForm.BeginInvoke(setStartStopButtonEnableAction, true); //ボタンの有効無効を切り替える
            }
        }



        /// <summary>
        /// Reads one image row and updates the session tallies. It returns false to end the reading
        /// loop, after the user stops on the back-side warning or once the read limit is reached,
        /// and true otherwise. existNotEnoughSheet is refreshed on every path that returns true.
        /// </summary>
        private bool readSheetData(SheetPageReader sheetPageReader, DataRow imageFileRow, string watchDirectoryPath, string temporaryFolderPath, out Dictionary<string, int> tmpSuccessCountBySheetType, out DataRow[] tmpReadErrors, CancellationToken ct, bool isDebugMode, bool rotateImageIfNotFoundIdentifier, bool useCoefficientOfExtension, bool CountSuccsessCount, ref bool existNotEnoughSheet, string baseSheetType, UseMonochromeImageEntity useMonochromeImageEntity, bool isQuestionnaire = false)
        {
            // The reader records its results in the row and the entity and reports this read's
            // successes and errors through the two out values.
            sheetPageReader.ReadSheetPage(imageFileRow, watchDirectoryPath, temporaryFolderPath, currentSaveDirectoryPath, scannedDataEntity, readSettingEntity, sheetInfoEntity, out tmpSuccessCountBySheetType, out tmpReadErrors, this.countUpMethod, this.readingForm, ct, sheetSaveDirectoryPathCreator, isDebugMode, rotateImageIfNotFoundIdentifier, useCoefficientOfExtension, CountSuccsessCount, baseSheetType, useMonochromeImageEntity, isQuestionnaire);

            // Sheets other than the last that are missing pages are marked PageError, and their
            // count is posted to the form.
            var readErrorPageSheet = CheckNotEnoughPageSheet(scannedDataEntity, false);
            //集計
            readingForm.BeginInvoke(countUpMethod, 0, readErrorPageSheet.Count());
            // After cancellation no more pages can arrive, so the last sheet is checked too. The
            // larger set is posted to the form, replaces the earlier set, and is later added to
            // readErrors.
            if (ct.IsCancellationRequested && readErrorPageSheet.Count() > 0)
            {
                readErrorPageSheet = CheckNotEnoughPageSheet(scannedDataEntity, true);
                readingForm.BeginInvoke(countUpMethod, 0, readErrorPageSheet.Count());
            }
            // Only the first read of a multi-target image passes true here, so one image adds its
            // successes and errors once. In frameless mode the errors are left out of readErrors.
            if (CountSuccsessCount)
            {
                AddSuccessCount(ref successCountBySheetType, tmpSuccessCountBySheetType);
                if(!isFrameLess)
                {
                    readErrors.AddRange(readErrorPageSheet);
                    readErrors.AddRange(tmpReadErrors);
                }
            }

            // A page-2 PageError on a two-page, two-sided sheet suggests the paper was fed back
            // side first. Answering Yes stops reading and opens the current folder with
            // Process.Start.
            if (CheckBackSideFirst(imageFileRow, scannedDataEntity, sheetInfoEntity))
            {
                var result = MessageBox.Show("裏面の画像が表面よりも先に読み取られました。" +
                    "\n裏表逆にセットされている可能性があります。" +
                    "\n\n読み取りを停止しますか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                if (result == DialogResult.Yes)
                {
                    readingForm.BeginInvoke(stopReadingMethod);

                    Process.Start(watchDirectoryPath);
                    return false;
                }

            }

            //最大読取数判定
            if (this.ReadCountLimit != UNLIMITED)
            {
                if (CheckReadCountLimit())
                {
                    if (twain == null)
                    {
                        readingForm.BeginInvoke(stopReadingMethod);
                    }
                    while (ssThreadManager.IsScannning)
                    {
                        Thread.Sleep(1000);
                    }

                    return false;
                }
            }

            //デバッグ用画像を保存して表示
            if (isDebugMode)
            {
                // The debug image is saved under the debugImg folder of the save directory, using
                // the image file's own name.
                var debugImageDirectoryPath = IOPath.Combine(currentSaveDirectoryPath, "debugImg", imageFileRow.Field<string>("fileName"));
                DebugImageCreator.debugImageCreator.SaveImage(debugImageDirectoryPath);
                DebugImageCreator.debugImageCreator.ShowImage();
            }

            //シートが足りてないものがあるか
            existNotEnoughSheet = scannedDataEntity.GetNotEnoughPageSheet(true).Any();
            return true;
        }

        /// <summary>
        /// Merges counts per sheet type. {A:2} merged with {A:1, B:3} gives {A:3, B:3}. A null
        /// addCount throws.
        /// </summary>
        private void AddSuccessCount(ref Dictionary<string, int> successCount, Dictionary<string, int> addCount)
        {
            foreach (var sheetType in addCount.Keys)
            {
                if (successCount.ContainsKey(sheetType))
                {
                    successCount[sheetType] = successCount[sheetType] + addCount[sheetType];
                }
                else
                {
                    successCount.Add(sheetType, addCount[sheetType]);
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so later reads in the same session change what
        /// the caller sees. It is null before the first ReadingStart.
        /// </summary>
        public Dictionary<string, int> GetsuccessCountBySheetType()
        {
            return successCountBySheetType;
        }

        public int GetSuccessCountByGroup()
        {
            // Sum of all per-type counts, 0 for an empty dictionary. It throws before the first
            // ReadingStart, while the dictionary is still null.
            var result = successCountBySheetType.AsEnumerable().Select(val => { return val.Value; }).Sum();
            return result;
        }

        public DataRow[] GetReadErrorsByGroup()
        {
            if (readErrors == null)
            {
                return new DataRow[0];
            }
            return readErrors.ToArray();
        }

        /// <summary>
        /// True once earlier successes plus this session's successes reach the limit. With the
        /// limit at 0 (UNLIMITED) it is always true, which is why readSheetData checks for
        /// UNLIMITED before calling it.
        /// </summary>
        public bool CheckReadCountLimit()
        {
            int tmpCount = 0;
            foreach (var sheetType in successCountBySheetType.Keys)
            {
                tmpCount += successCountBySheetType[sheetType];
            }
            return this.ReadCountLimit <= this.TotalSuccessCount + tmpCount;
        }

        /// <summary>
        /// 最終ページのシートが足りてないものを収集
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <returns></returns>
        private IEnumerable<DataRow> CheckNotEnoughPageSheet(ScannedDataEntity scannedDataEntity, bool includeLastSheet)
        {
            // Marks every returned row PageError and returns the same sequence. With
            // includeLastSheet false, a sheet that may still receive pages is not yet counted.
            var readErrorPageSheet = scannedDataEntity.GetNotEnoughPageSheet(includeLastSheet);

            //シートが足りてないのをエラー扱いにする
            foreach (var row in readErrorPageSheet)
            {
                row.SetField<long>("readErrorType", (long)Definition.Enums.ReadErrorType.PageError);
            }

            return readErrorPageSheet;
        }

        //監視フォルダ内に画像ファイルがあるかどうか
        public bool ExistImageFileInWatchFolder()
        {
            // Searches only the top level of the watch folder, one extension at a time, and stops
            // at the first match. A missing folder makes Directory.GetFiles throw.
            var watchDirectoryPath = readSettingEntity.GetWatchDirectoryPath();
            var imageFileExtension = readSettingEntity.GetImageFileExtension();

            foreach (var extention in imageFileExtension)
            {
                var wildcard = "*" + extention;
                var filePaths = Directory.GetFiles(watchDirectoryPath, wildcard);
                if (filePaths.Count() > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 監視フォルダのパスを返す
        /// </summary>
        /// <returns></returns>
        public string GetWatchFolderPath()
        {
            return readSettingEntity.GetWatchDirectoryPath();
        }

        /// <summary>
        /// スキャンスナップと連携するならtrueを返す
        /// </summary>
        /// <returns></returns>
        public bool GetConnectScanSnap()
        {
            return readSettingEntity.GetConnectScanSnap();
        }

        /// <summary>
        /// スキャンスナップの機能を動かすためのiniファイルを書き込む
        /// </summary>
        public void WriteIni()
        {
            // The ini gets the current process's main window title, the watch folder path and the
            // scanning side from the sheet info.
            var process = Process.GetCurrentProcess();
            string processName = process.MainWindowTitle;
            string DesktopPath = GetWatchFolderPath();
            int sidecount = sheetInfoEntity.GetScanningSide();
            ReWriteIni.reWriteini(processName, DesktopPath, sidecount);
        }

        public string GetErrorImageFolder()
        {
            // The error-image folder is derived from the save directory given to the constructor.
            return sheetSaveDirectoryPathCreator.CreateErrorImageFileDirectoryPath(currentSaveDirectoryPath);
        }

        #region Twainスキャナー関連
        /// <summary>
        /// Twainの初期化
        /// </summary>
        private void TwainInitialize(Form parentForm, Action CallReadersStopWatchingProcessEvent)
        {
            // Runs on the thread that called ReadingStart, while the worker task is already
            // polling. The window handle from the parent form is passed to Init.
            var showDialogValue = readSettingEntity.GetSelectSourceOnLoadFormReading();
            string dp = readSettingEntity.GetWatchDirectoryPath();

            this.twain = new Twain(parentForm, dp);
            this.twain.Init(parentForm.Handle);

            // The callback passed by ReadingStart forwards to the form's stop method through
            // BeginInvoke.
            this.twain.CallReadersStopWatchingProcessEvent += CallReadersStopWatchingProcessEvent;

            if (showDialogValue == true)
            {
                //スキャナ選択画面を表示する
                var result = TwainSelectSource();
            }
            //選択したスキャナの情報を取得する
            NsTwainReturnCode res = this.twain.GetDataSourceDetails();
            if (res != NsTwainReturnCode.rc_OK)
            {
                MessageBox.Show("スキャナが見つかりません" + "\r\n" + "Error : " + res, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                readingForm.BeginInvoke(stopReadingMethod);
                return;
            }

            //スキャンを開始し、失敗したら読み取りを停止する
            if (!this.TwainStartScan())
            {
                readingForm.BeginInvoke(stopReadingMethod);
            }
        }

        private bool TwainSelectSource()
        {
            // Cancel is treated like OK: the source details are read either way, so cancelling the
            // dialog keeps the source that was already selected. FailToSlectDataSource returns
            // false without a message.
            NsTwainReturnCode res = this.twain.SelectDataSource();
            if (res == NsTwainReturnCode.rc_Cancel || res == NsTwainReturnCode.rc_OK)
            {
                //選択したスキャナの情報を取得する
                res = this.twain.GetDataSourceDetails();
                if (res != NsTwainReturnCode.rc_Cancel && res != NsTwainReturnCode.rc_OK)
                {
                    MessageBox.Show("スキャナが見つかりません" + "\r\n" + "Error : " + res, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
            }
            else
            {
                if (NsTwainReturnCode.FailToSlectDataSource != res)
                {
                    MessageBox.Show("スキャナが見つかりません" + "\r\n" + "Error : " + res, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                return false;
            }
            return true;
        }

        private bool TwainStartScan()
        {
            try
            {
                // The page size comes from the first page's width alone, which fits because
                // CheckCanUseTwain rejects sheets whose page widths differ. A width of 210.0
                // truncates to 210 and gives 0. A width matching no case also leaves 0.
                var savedSheetInfo = sheetInfoEntity.GetSheets();
                var savedSheetPages = savedSheetInfo.SelectMany(r => sheetInfoEntity.GetSheetPages(Convert.ToInt32(r.Field<object>("ID"))));
                var showUi = false;
                // First() throws when no sheet has pages. The catch closes TWAIN and rethrows.
                var savedSheetPageFirst = savedSheetPages.First();
                var pageSize = 0;
                switch ((int)savedSheetPageFirst.Field<double>("width"))
                {
                    case 210:
                        pageSize = 0; //A4
                        break;
                    case 148:
                        pageSize = 1; //A5
                        break;
                    case 182:
                        pageSize = 2; //B5
                        break;
                    case 55:
                        pageSize = 3; //名刺
                        break;
                    case 257:
                        pageSize = 4; //B4
                        break;
                    case 105:
                        pageSize = 5; //はがき
                        break;
                    case 297:
                        pageSize = 6; //A3
                        break;
                }

                var use2Paper = false;
                // Duplex is requested when any sheet has more than one side, so single-sided
                // sheets mixed with a two-sided one are also scanned as duplex.
                if (savedSheetInfo.Max(r => Convert.ToInt64(r.Field<object>("sheetSideCount"))) > 1)
                {
                    use2Paper = true;
                }

                var result = new NsTwSettings(showUi, pageSize, use2Paper);
                this.twain.SetTwainSetting(result);

                var res2 = this.twain.StartScanning(true);
                if (res2 == NsTwainReturnCode.rc_OK)
                {
                    return true;
                }
            }
            catch
            {
                // TWAIN is closed before the exception leaves, so a failed start does not leave
                // the source open.
                this.twain.TwainCloseAll();
                throw;
            }
            return false;
        }

        public void TwainClose()
        {
            // Requires TwainInitialize to have run; twain is null otherwise.
            this.twain.TwainCloseAll();
        }
        #endregion





        /// <summary>
        /// Twain使えるかチェック
        /// </summary>
        /// <returns></returns>
        public bool CheckCanUseTwain()
        {
            return CheckCanUseTwain(readSettingEntity, sheetInfoEntity);
        }

        /// <summary>
        /// Twain使えるかチェック
        /// </summary>
        /// <param name="connStringReadSetting"></param>
        /// <param name="connStringSheetInfo"></param>
        /// <param name="customSheetDirectoryPath">シート枠情報、こ画像のカスタムディレクトリパス</param>
        /// <param name="sheetTypes"></param>
        /// <returns></returns>
        public static bool CheckCanUseTwain(string connStringReadSetting, string connStringSheetInfo, string customSheetDirectoryPath, IEnumerable<string> sheetTypes)
        {
            // The entities are always opened as SQLite here, unlike the constructors, which take a
            // database type for each source.
            var readSettingEntity = ReadSettingEntity.CreateReadSettingEntity(connStringReadSetting, BaseDAO.DBType.SQLite);
            var sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetDirectoryPath, sheetTypes, BaseDAO.DBType.SQLite);
            return CheckCanUseTwain(readSettingEntity, sheetInfoEntity);
        }

        /// <summary>
        /// Twain使えるかチェック
        /// </summary>
        /// <param name="readSettingEntity"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <returns></returns>
        private static bool CheckCanUseTwain(ReadSettingEntity readSettingEntity, SheetInfoEntity sheetInfoEntity)
        {
            // Returns false only when TWAIN is enabled and the sheet pages differ in width. For
            // example, widths 210, 210 and 297 give false. No pages, or TWAIN turned off, give
            // true.
            if (readSettingEntity.GetUsesTwainScanner())
            {
                var savedSheetInfo = sheetInfoEntity.GetSheets();
                var savedSheetPages = savedSheetInfo.SelectMany(r => sheetInfoEntity.GetSheetPages(Convert.ToInt32(r.Field<object>("ID"))));

                if (savedSheetPages.Any())
                {
                    var pageWidth_First = Convert.ToDouble(savedSheetPages.First().Field<object>("width"));
                    if (savedSheetPages.Any(r => Convert.ToDouble(r.Field<object>("width")) != pageWidth_First))
                    {
                        //シートのページ(面)でスキャナ設定（用紙サイズ）が異なるシートがあるため、Twain使用不可とする
                        return false;
                    }
                    else
                    {
                        //シートのページ(面)でスキャナ設定（用紙サイズ）が同一のため、Twain使用可とする
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 裏から先に読み取られていないかチェックする
        /// </summary>
        /// <param name="targetImageFileRow"></param>
        /// <param name="scannedDataEntity"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <returns></returns>
        private static bool CheckBackSideFirst(DataRow targetImageFileRow, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // Both values go through Convert, so either integer width stored in the row works.
            var readErrorType = (Definition.Enums.ReadErrorType)Convert.ToInt32(targetImageFileRow.Field<object>("readErrorType"));
            var pageNumber = Convert.ToInt64(targetImageFileRow.Field<object>("pageNumber"));

            if (readErrorType == Definition.Enums.ReadErrorType.PageError && pageNumber == 2)
            {
                //取得したシート用紙種別ページ
                var scannedDataPageID = Convert.ToInt32(targetImageFileRow.Field<object>("scannedDataPageID"));
                var scannedDataPage = scannedDataEntity.GetScannedDataPage(scannedDataPageID);

                //取得したシート用紙種別ページからシート種別情報のシートを取得
                var sheetType = scannedDataPage.Field<string>("sheetType");
                var sheet = sheetInfoEntity.GetSheet(sheetType);

                var sheetPageCount = Convert.ToInt64(sheet.Field<object>("sheetPageCount"));
                var sheetSideCount = Convert.ToInt64(sheet.Field<object>("sheetSideCount"));

                //シートの用紙サイズが表裏同じで、裏が2ページ目として保存されてたら"裏から先に読み込まれている"と判定
                if (sheetPageCount == 2 && sheetSideCount == 2)
                {
                    return true;
                }
            }
            return false;
        }

        #region スキャンスナップ利用者確認
        public static bool CheckScanSnapManager()
        {
            // The key is opened read-only under LocalMachine. Its existence alone gives true; no
            // value inside it is read.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PFU\ScanSnap Extension\ScanetSoftware", false))
            {
                // スキャンスナップ利用者の場合は取得できる
                if (key != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        #region 拡張子を小文字で取得
        private static string GetExtensionLowercase(string filePath)
        {
            // Lets the extension switches match case-insensitively, so .PDF and .Zip take the same
            // branches as .pdf and .zip.
            return Strings.StrConv(IOPath.GetExtension(filePath), VbStrConv.Lowercase);
        }
        #endregion



        /// <summary>
        /// フレームレスシート読み取り後の制御
        /// Error行のファイルからフレームレスで読み取っているページ表を削除する
        /// </summary>
        private void FrameLessReadSheetAfterControl()
        {
            // The side value is stored for callers to read after the session.
            if (sheetInfoEntity.GetScanningSide() == 0)
            {
                FrameLessSheetSide = 2;
            }
            else
            {
                FrameLessSheetSide = 1;
            }


            // Each error row removes one matching file name (List.Remove drops only the first
            // occurrence), so only error-free frameless reads remain.
            foreach (var element in readErrors)
            {
                scannedDataEntity.FrameLessSheetRead.Remove(element["fileName"].ToString());
            }

            // Assigns the entity's list itself, not a copy, before the entity's frameless lock
            // table rows are deleted.
            FrameLessSheetRead = scannedDataEntity.FrameLessSheetRead;
            scannedDataEntity.DeleteFrameLessLockSheetImageFileAllDt();
        }
    }
}
