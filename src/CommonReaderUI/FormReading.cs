/*
 * Runs one sheet-reading session in a form that talks to a CommonReaderIF object. Each constructor
 * builds that object through a FormLoadingRing handler and gives it callbacks into this form:
 * CountUpMethod for live counts, StopReading, SetStartStopButtonEnable and ShowScanSnapAlert. On
 * load the form runs its checks and then starts reading by calling the start/stop click handler.
 * Reading is split into groups: StartReading resets the group counters, and StopReading gathers
 * that group's results, shows them in the result panel, adds them to the running totals and may
 * advance the group number. Every path that closes the form must set closableWindow first, because
 * the closing handler cancels any other close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Core;
using Definition;
using CommonReaderIF;
using Microsoft.VisualBasic;

namespace CommonReaderUI
{
    public partial class FormReading : Form
    {
        //インターフェイスクラス。UIとの橋渡し
        private CommonReaderIF.CommonReaderIF commonReaderIF;

        // 終了可能かどうか
        private bool closableWindow = false;
        // true = プロパティウィンドウで画像監視フォルダ の設定を行ったか
        public bool WatchFolderPath = true;

        //総成功件数
        public int totalSuccessCount { get; private set; }
        //総エラー件数
        public int totalErrorCount { get; private set; }

        /// <summary>
        /// 監視フォルダを取得する
        /// </summary>
        /// <returns>監視フォルダパス</returns>
        public string GetWatchFolderPath()
        {
            // Forwards to commonReaderIF, which is assigned inside the constructor's loading
            // handler; the result is used both for the missing-folder check and for the
            // leftover-image alert.
            return commonReaderIF.GetWatchFolderPath();
        }
        //読み取り枠なし対応 Start
        public bool isFrameLess = false;
        /// <summary>
        /// When true, Load skips the leftover-image dialog, and in frameless mode StartReading also
        /// disables the start/stop button.
        /// </summary>
        public bool reScan = false;
        /// <summary>
        /// Only the second constructor creates this list, and only in frameless mode, before it is
        /// handed to CommonReaderIF; StopReading then replaces it with the value from
        /// GetFrameLessSheetRead.
        /// </summary>
        public List<string> FrameLessSheetRead = null;
        /// <summary>
        /// Set to 1 for frameless reading and refreshed from commonReaderIF after each stop.
        /// </summary>
        public int FrameLessSheetSide = 0;
        /// <summary>
        /// Group number shown in lblGroupName; StopReading advances it only when the group that
        /// just finished produced a success or an error row.
        /// </summary>
        private int GroupNo = 1;
        //読み取り制限件数
        private int readCountLimit = 0;


        //エラー画像保存フォルダパス
        private string errorImageDirectoryPath;
        //読み取り枠なし対応 End

        /// <summary>
        /// クラスのインスタンス生成
        /// </summary>
        /// <param name="customSheetDirectoryPath">フォルダ指定のシート定義格納フォルダパス</param>
        /// <param name="title">読み取り場所の表示名</param>
        /// <param name="currentSaveDirecrotyPath">読み取った画像の保存フォルダパス</param>
        /// <param name="sheetSaveDirectoryPathCreator">読み取った画像の保存先フォルダパスを作るメソッドへの参照</param>
        /// <param name="sheetReadingMode">個人別募集シート読み取り区分</param>
        /// <param name="connStringScannedData">接続スキャンされたデータベースへの接続文字列</param>
        /// <param name="connStringReadSetting">Read設定データベースへの接続文字列</param>
        /// <param name="connStringSheetInfo">シート情報データベースへの接続文字列</param>
        /// <param name="scannedDataDbType">Scanデータベースのタイプ (DataBaseの種類)</param>
        /// <param name="readSettingDbType">読み込み設定のデータベースタイプ(DataBaseの種類)</param>
        /// <param name="sheetInfoDbTypes">読み込みシート情報のデータベースタイプ(DataBaseの種類)</param>
        /// <param name="readCountLimit">読み取り制限件数</param>
        public FormReading(
            string connStringScannedData,
            string connStringReadSetting,
            string connStringSheetInfo,
            string customSheetDirectoryPath,
            string title,
            string currentSaveDirecrotyPath,
            SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator,
            BaseDAO.DBType scannedDataDbType = BaseDAO.DBType.SQLite,
            BaseDAO.DBType readSettingDbType = BaseDAO.DBType.SQLite,
            BaseDAO.DBType sheetInfoDbTypes = BaseDAO.DBType.SQLite,
            int readCountLimit = 0,
            Enums.readSheettype sheetReadingMode = Enums.readSheettype.normal
            )
        {
            // Must run first, because the following lines write into txtTitle and splitContainer2,
            // which it creates.
            InitializeComponent();
            // Zero, the default, means no limit, because StopReading only acts when readCountLimit
            // is greater than 0.
            this.readCountLimit = readCountLimit;
            txtTitle.Text = title;


            //全体とグループ間の線の位置を調整
            splitContainer2.SplitterDistance = ((splitContainer2.Width) * 3) / 5;
 

            // Creating commonReaderIF is handed to FormLoadingRing as a handler instead of being
            // run here, and the using block disposes the ring after its modal ShowDialog returns.
            using (FormLoadingRing loading = new FormLoadingRing((sender2, e2) =>
            {
                // インターフェイスクラス生成
                commonReaderIF = new CommonReaderIF.CommonReaderIF(
                     connStringScannedData,
                     connStringReadSetting,
                     connStringSheetInfo,
                     customSheetDirectoryPath,
                     currentSaveDirecrotyPath,
                     new Action<int, int>(CountUpMethod),
                     new Action(StopReading),
                     this,
                     sheetSaveDirectoryPathCreator,
                     new Action<bool>(SetStartStopButtonEnable),
                     new Action<String>(ShowScanSnapAlert),
                     scannedDataDbType,
                     readSettingDbType,
                     sheetInfoDbTypes,
                     readCountLimit,
                     sheetReadingMode
                     );

                // If the watch folder is missing, the counters and the error-image folder are
                // never set, and WatchFolderPath = false lets the caller tell this case apart.
                if (!System.IO.Directory.Exists(commonReaderIF.GetWatchFolderPath()))
                {
                    System.Windows.Forms.MessageBox.Show(
                        "監視フォルダが見つかりません。\n" +
                        "監視フォルダはメインメニューの「ツール」→「読み取り設定」からご確認、変更頂けます。",
                         (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")),
                       MessageBoxButtons.OK, MessageBoxIcon.Information);
                    WatchFolderPath = false;
                    closableWindow = true;
                    // closableWindow is set on the line above so that FormReading_FormClosing does
                    // not cancel this close.
                    this.Close();
                }
                else
                {
                    //グループ番号 = 1
                    GroupNo = 1;

                    //総成功件数
                    totalSuccessCount = 0;
                    //総エラー件数
                    totalErrorCount = 0;

                    //エラー画像保存フォルダパス
                    this.errorImageDirectoryPath = commonReaderIF.GetErrorImageFolder();

                    //エラー画像保存フォルダTextboxセット
                    this.SetErrorImageFolder();
                }

            }, null))
            {
                // Shows the ring modally; the handler above is the only place in this constructor
                // that assigns commonReaderIF.
                loading.ShowDialog(this.Parent);
            }


        }

        //読み取り枠なし対応 Start

        /// <summary>
        /// クラスのインスタンス生成
        /// </summary>
        /// <param name="customSheetDirectoryPath">フォルダ指定のシート定義格納フォルダパス</param>
        /// <param name="title">読み取り場所の表示名</param>
        /// <param name="currentSaveDirecrotyPath">読み取った画像の保存フォルダパス</param>
        /// <param name="sheetSaveDirectoryPathCreator">読み取った画像の保存先フォルダパスを作るメソッドへの参照</param>
        /// <param name="connStringScannedData">接続スキャンされたデータベースへの接続文字列</param>
        /// <param name="connStringReadSetting">Read設定データベースへの接続文字列</param>
        /// <param name="connStringSheetInfo">シート情報データベースへの接続文字列</param>
        /// <param name="scannedDataDbType">Scanデータベースのタイプ (DataBaseの種類)</param>
        /// <param name="readSettingDbType">読み込み設定のデータベースタイプ(DataBaseの種類)</param>
        /// <param name="sheetInfoDbTypes">読み込みシート情報のデータベースタイプ(DataBaseの種類)</param>
        /// <param name="readCountLimit">読み取り制限件数</param>
        public FormReading(
            string connStringScannedData,
            long parentDataUnitID,
            string connStringReadSetting,
            string connStringSheetInfo,
            string customSheetDirectoryPath,
            string title,
            string currentSaveDirecrotyPath,
            SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator,
            BaseDAO.DBType scannedDataDbType,
            BaseDAO.DBType readSettingDbType,
            BaseDAO.DBType sheetInfoDbTypes,
            int readCountLimit = 0,
            Enums.readSheettype sheetReadingMode = Enums.readSheettype.normal,
            Enums.readSheettype_DownloadSheet sheetReadingMode_DownloadSheet = Enums.readSheettype_DownloadSheet.normal,
            DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = null,
            bool isFrameLess = false,
            List<string> FrameLessSheetRead = null,
            bool reScan = false
            )
        {
            // Same sequence as the first constructor, but this one also forwards parentDataUnitID,
            // the download-sheet mode and entity, and the frameless options to CommonReaderIF.
            InitializeComponent();

            // Stored so that StartReading can combine it with reScan.
            this.isFrameLess = isFrameLess;
            this.readCountLimit = readCountLimit;
            txtTitle.Text = title;
            this.reScan = reScan;

            //全体とグループ間の線の位置を調整
            splitContainer2.SplitterDistance = ((splitContainer2.Width) * 3) / 5;

            //読み取り枠なし Start
            if (isFrameLess)
            {
                // The list is created before the interface object is built, so CommonReaderIF
                // receives this instance; when isFrameLess is false the field stays null and null
                // is forwarded.
                this.FrameLessSheetRead = new List<string>();
                // Starting side value for frameless reading; StopReading later overwrites it with
                // GetFrameLessSheetSide.
                this.FrameLessSheetSide = 1;
            }
            //読み取り枠なし End

            using (FormLoadingRing loading = new FormLoadingRing((sender2, e2) =>
            {
                // インターフェイスクラス生成
                commonReaderIF = new CommonReaderIF.CommonReaderIF(
                     connStringScannedData,
                     parentDataUnitID,
                     connStringReadSetting,
                     connStringSheetInfo,
                     customSheetDirectoryPath,
                     currentSaveDirecrotyPath,
                     new Action<int, int>(CountUpMethod),
                     new Action(StopReading),
                     this,
                     sheetSaveDirectoryPathCreator,
                     new Action<bool>(SetStartStopButtonEnable),
                     new Action<String>(ShowScanSnapAlert),
                     scannedDataDbType,
                     readSettingDbType,
                     sheetInfoDbTypes,
                     readCountLimit,
                     sheetReadingMode,
                     sheetReadingMode_DownloadSheet,
                     downloadDataEntity_GGLCLSRM,
                     isFrameLess,
                     FrameLessSheetRead

                     );

                // Same missing-folder handling as the first constructor: show the message, mark
                // the form closable and close it.
                if (!System.IO.Directory.Exists(commonReaderIF.GetWatchFolderPath()))
                {
                    System.Windows.Forms.MessageBox.Show(
                        "監視フォルダが見つかりません。\n" +
                        "監視フォルダはメインメニューの「ツール」→「読み取り設定」からご確認、変更頂けます。",
                        (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    WatchFolderPath = false;
                    closableWindow = true;
                    // Allowed through FormReading_FormClosing because closableWindow was set just
                    // before.
                    this.Close();
                }
                else
                {
                    //グループ番号 = 1
                    GroupNo = 1;

                    //総成功件数
                    totalSuccessCount = 0;
                    //総エラー件数
                    totalErrorCount = 0;

                    //エラー画像保存フォルダパス
                    this.errorImageDirectoryPath = commonReaderIF.GetErrorImageFolder();

                    //エラー画像保存フォルダTextboxセット
                    this.SetErrorImageFolder();
                }

            }, null))
            {
                // Shows the ring; the lambda above contains the only assignment of commonReaderIF
                // in this constructor.
                loading.ShowDialog(this.Parent);
            }
        }

        /// <summary>
        /// フォームロード時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormReading_Load(object sender, EventArgs e)
        {
            // Load passes through three checks in order, TWAIN usability, leftover images and
            // ScanSnap setup; a failed check sets closableWindow and closes before any reading
            // starts.
            if (!commonReaderIF.CheckCanUseTwain())
            {
                MessageBox.Show("TWAIN方式で異なるサイズのシートの混在読み取りはできません。",
                    (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")),
                    MessageBoxButtons.OK, MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);

                // Must come before Close, or the closing handler would cancel it.
                closableWindow = true;
                this.Close();
                return;
            }

            // On a rescan the alert form is created but never shown, so leftover images do not
            // stop the rescan.
            if (commonReaderIF.ExistImageFileInWatchFolder())
            {
                FormShowAlertForExistsJpgFiles alertForm = new FormShowAlertForExistsJpgFiles(commonReaderIF.GetWatchFolderPath(), this.Icon);
                if (this.reScan != true)
                {
                    if (alertForm.ShowDialog(this) == DialogResult.Cancel)
                    {
                        closableWindow = true;
                        this.Close();
                        return;
                    }
                }          
            }


            // When a ScanSnap is connected, writes its scan setting from the watch folder, the
            // entry assembly path, a class name derived from the window title and the sheet side
            // count.
            if (commonReaderIF.GetConnectScanSnap())
            {
                CommonReaderIF.ScanSettingWriter.WriteScanSetting(commonReaderIF.GetWatchFolderPath(), System.Reflection.Assembly.GetEntryAssembly().Location, new Core.ClassNameGetter().GetClassName(this.Text), commonReaderIF.GetSheetSideCount());
            }
            // lblState is still hidden at this point, so the click handler takes its start branch
            // and reading begins as soon as the form loads.
            btnStartStop_Click(btnStartStop, e);
        }

        /// <summary>
        /// スタートストップボタンのEnabledをセットする
        /// </summary>
        /// <param name="value"></param>
        public void SetStartStopButtonEnable(bool value)
        {
            // Handed to CommonReaderIF as a callback so the reader can lock or unlock the
            // start/stop button.
            this.btnStartStop.Enabled = value;
        }

        /// <summary>
        /// 読み取り開始
        /// </summary>
        public void StartReading()
        {
            // 読み取り中表示をする
            lblState.Visible = true;

            // 各種ボタンの制御をする
            btnExit.Enabled = false;
            // Only the caption changes here; btnStartStop_Click chooses start or stop from
            // lblState.Visible, not from this text.
            btnStartStop.Text = "読み取り停止";

            //読み取り枠なし対応 Start
            if(this.isFrameLess && this.reScan)
            {
                // During a frameless rescan the user cannot stop from this button; StopReading can
                // still be reached through the callback given to CommonReaderIF.
                this.btnStartStop.Enabled = false;
            }
            //読み取り枠なし対応 End
            // カウントをセットする
            CountReSet(totalSuccessCount, totalErrorCount, this.GroupNo);

            //読み取り結果入力欄を消す
            splitContainer1.Visible = true;
            // The result panel and splitContainer1 share the same bounds in the designer, so only
            // one of them is visible at a time; here the live counters replace the previous
            // group's result.
            ucReadResultPanel1.Visible = false;

            // 読み取り処理開始
            commonReaderIF.ReadingStart(totalSuccessCount);
        }

        /// <summary>
        /// 読み取り停止
        /// </summary>
        public void StopReading()
        {
            // Makes StopReading do nothing when the form is already stopped, because a stopped
            // form has lblState hidden and btnExit enabled; this matters since it can be called
            // both from the button and from the reader callback.
            if (lblState.Visible == false && btnExit.Enabled == true)
            {
                return;
            }
            // 各種ボタンの制御をする
            lblState.Visible = false;
            // Exit is enabled only while stopped, which the guard above relies on.
            btnExit.Enabled = true;

            // 画面をロック
            this.Enabled = false;

            // The whole form is disabled while ReadingStop runs and results are gathered, so the
            // user cannot click during that time.
            btnStartStop.Text = "処理しています";

            // 読み取り処理終了
            commonReaderIF.ReadingStop();

            //帳票別成功件数を取得
            Dictionary<string, int> SuccessCountBySheetType = commonReaderIF.GetsuccessCountBySheetType();
            // エラー配列を取得
            DataRow[] errorRow = commonReaderIF.GetReadErrorsByGroup();

            // Returns true when errorRow is null, so isErrorRow true means there is no error array
            // to count.
            bool isErrorRow = chkErrorRowIsNotNull(errorRow);

            // Returns true when the dictionary is null, so the summing loop below is skipped.
            bool IsSuccessCountBySheetType = chkSuccessCountBySheetType(SuccessCountBySheetType);

            // Sum of every per-sheet-type count; for example {A: 3, B: 2} gives 5, and a null
            // dictionary leaves it at 0.
            int currentSuccessCount = 0;
            if (IsSuccessCountBySheetType == false)
            {
                foreach (var item in SuccessCountBySheetType.Keys)
                {
                    int value = SuccessCountBySheetType[item];
                    currentSuccessCount += value;
                }
            }
            //読み取り枠なし対応
            FrameLessSheetRead = commonReaderIF.GetFrameLessSheetRead();
            // Frameless state is copied back after every stop so that the caller can read the
            // latest list and side value.
            FrameLessSheetSide = commonReaderIF.GetFrameLessSheetSide();

            // Both null flags are passed along so the panel can tell a null input from an empty
            // one.
            ucReadResultPanel1.setReadResult(GroupNo, currentSuccessCount, SuccessCountBySheetType, errorRow, isErrorRow, IsSuccessCountBySheetType);
            //読み取り結果の設定
            //読み取り結果画面を表示

            ucReadResultPanel1.drawTreeView();
            // From here until the next StartReading, the result panel replaces the counters.
            ucReadResultPanel1.Visible = true;

            // The group number advances only if this group read something; for example, 0
            // successes and an empty error array keep GroupNo, so the next group reuses it.
            if ((IsSuccessCountBySheetType == false && currentSuccessCount > 0) || (isErrorRow == false && errorRow.Length != 0))
            {
                GroupNo++;
            }

            // These totals are what StartReading passes next time to CountReSet and ReadingStart.
            totalSuccessCount += currentSuccessCount;
            // A null error array adds 0; otherwise every returned row counts as one error.
            totalErrorCount += isErrorRow ? 0 : errorRow.Count();

            // Hides the counters while the result panel is visible.
            splitContainer1.Visible = false;
            //読み取り制限件数に達した場合は終了する
            if (readCountLimit > 0 && totalSuccessCount >= readCountLimit)
            {
                // With a limit of 100 and totals of 100 or more, ExitReading is queued through
                // BeginInvoke rather than called directly inside this method, and it can still
                // refuse to close while a task is running.
                this.BeginInvoke(new Action(ExitReading));
            }

            //エラー画像保存フォルダパス取得
            this.SetErrorImageFolder();
            // Restores the start caption, which pairs with lblState being hidden above.
            btnStartStop.Text = "読み取り開始";

            // Processes pending window messages while the form is still disabled, before it is
            // unlocked on the next line.
            Application.DoEvents();

            // 画面をアンロック
            this.Enabled = true;
        }

        /// <summary>
        /// Returns true only for a null dictionary; an empty one gives false.
        /// </summary>
        private bool chkSuccessCountBySheetType(Dictionary<string, int> SuccessCountBySheetType)
        {
            bool IsSuccessCountBySheetType = false;

            if (SuccessCountBySheetType == null)
            {
                IsSuccessCountBySheetType = true;
            }

            return IsSuccessCountBySheetType;
        }

        /// <summary>
        /// Returns true only for a null array; an empty one gives false.
        /// </summary>
        private bool chkErrorRowIsNotNull(DataRow[] errorRow)
        {
            bool isErrorRow = false;

            if (errorRow == null)
            {
                isErrorRow = true;
            }

            return isErrorRow;
        }

        
        /// <summary>
        /// 【オプション】終了ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExit_Click(object sender, EventArgs e)
        {
            // Exit is enabled only while stopped, so answering No calls the click handler with
            // lblState hidden, and reading starts again.
            if (commonReaderIF.ExistImageFileInWatchFolder())
            {
                DialogResult result = MessageBox.Show("まだ読み取っていない画像が残っています。\n" +
                    "読み取り処理を終了しますか？",(ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")), MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                if (result == DialogResult.No)
                {
                    // Restarts reading instead of closing, then returns without reaching
                    // ExitReading.
                    btnStartStop_Click(this.btnStartStop, e);
                    return;
                }
            }

            // Reached when no images are left or the user confirms the exit.
            ExitReading();
        }

        //SD-235 グループ情報、総読み取り枚数が正しく表示されない
        private void ExitReading()
        {
            // Closing is refused while CheckTaskRunning reports a running task; the user has to
            // try again later.
            if (commonReaderIF.CheckTaskRunning())
            {
                MessageBox.Show("データベースを更新中です", (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")), MessageBoxButtons.OK, MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                return;
            }

            // The only close path that needs no error condition, and it must run before Close.
            closableWindow = true;
            this.Close();
        }

        /// <summary>
        /// 読み取り開始・停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStartStop_Click(object sender, EventArgs e)
        {
            // lblState.Visible acts as the running flag: StartReading shows it and StopReading
            // hides it.
            if (lblState.Visible == false)
            {
                // A new group cannot start while CheckTaskRunning reports true; stopping is not
                // blocked by this check.
                if (commonReaderIF.CheckTaskRunning())
                {
                    MessageBox.Show("データベースを更新中です", (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")), MessageBoxButtons.OK, MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return;
                }
                StartReading();
            }
            else
            {
                // StopReading's own guard makes a second stop harmless.
                StopReading();
            }
        }

        /// <summary>
        /// ScanSnapアラートを表示する
        /// </summary>
        /// <param name="alert">アラートの文字列</param>
        public void ShowScanSnapAlert(String alert)
        {
            // Passing this as the owner makes the message box modal to this form.
            MessageBox.Show((IWin32Window)this, alert, (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// カウントをセットする
        /// </summary>
        /// <param name="successCount">成功件数</param>
        /// <param name="errorCount">エラー件数</param>
        public void CountUpMethod(int successCount, int errorCount)
        {
            // Adds the deltas to the number already shown, so the labels must hold plain integers,
            // which CountReSet guarantees; for example, scan "4" and a call with (2, 1) gives 7,
            // normal rises by 2 and error by 1.
            lblScanCount.Text = (int.Parse(lblScanCount.Text) + successCount + errorCount).ToString();
            lblScanCountAll.Text = (int.Parse(lblScanCountAll.Text) + successCount + errorCount).ToString();

            lblNormalCount.Text = (int.Parse(lblNormalCount.Text) + successCount).ToString();
            lblNormalCountAll.Text = (int.Parse(lblNormalCountAll.Text) + successCount).ToString();

            lblErrorCount.Text = (int.Parse(lblErrorCount.Text) + errorCount).ToString();
            lblErrorCountAll.Text = (int.Parse(lblErrorCountAll.Text) + errorCount).ToString();

            // Repaints immediately so the counts update while reading is running.
            this.Refresh();
        }

        /// <summary>
        /// カウントをセットする
        /// </summary>
        /// <param name="totalSuccessCount">成功の総件数</param>
        /// <param name="totalErrorCount">エラー総件数</param>
        /// <param name="groupNumber">グループ番号</param>
        public void CountReSet(int totalSuccessCount, int totalErrorCount, int groupNumber)
        {
            // 件数のカウントをリセットして表示
            lblScanCount.Text = "0";
            // Group labels restart at 0, while the overall labels are seeded from the totals; for
            // example, totals of 10 and 2 show 12 scanned.
            lblScanCountAll.Text = (totalSuccessCount + totalErrorCount).ToString();

            lblNormalCount.Text = "0";
            lblNormalCountAll.Text = totalSuccessCount.ToString();

            lblErrorCount.Text = "0";
            lblErrorCountAll.Text = totalErrorCount.ToString();

            
            // グループカウントを表示
            lblGroupName.Text = "グループ" + Strings.StrConv(groupNumber.ToString(), VbStrConv.Wide, 1041);
            // The group number is converted to full-width digits before it is appended to the
            // label text.
            this.Refresh();
        }

        /// <summary>
        /// 【オプション】エラー画像保存先フォルダを開くボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOpenErrorImageDirectory_Click(object sender, EventArgs e)
        {
            //エラー画像保存先フォルダが存在する場合、フォルダを開く
            if (Directory.Exists(this.tbxErrorImageDirectoryPath.Text))
            {
                // Opens the folder through the shell, and only if the path shown in the text box
                // exists at click time.
                System.Diagnostics.Process.Start(this.tbxErrorImageDirectoryPath.Text);
            }
        }


        /// <summary>
        /// エラー画像保存先フォルダを表示するテキストボックスのに値をセットする
        /// </summary>
        private void SetErrorImageFolder()
        {

            //エラー画像保存先フォルダが存在する場合
            if (Directory.Exists(this.errorImageDirectoryPath))
            {
                //Textboxにセット
                this.tbxErrorImageDirectoryPath.Text = this.errorImageDirectoryPath;
                // The open button is enabled only when the folder exists, and this is checked
                // again after each stop.
                this.btnOpenErrorImageDirectory.Enabled = true;
            }
            else
            {
                //Textboxを空にする
                this.tbxErrorImageDirectoryPath.Text = "";
                // Clears the path and disables the button when the folder is missing.
                this.btnOpenErrorImageDirectory.Enabled = false;
            }

        }

        /// <summary>
        /// フォームクローズ時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormReading_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancels every close attempt, including a system close, unless a code path set
            // closableWindow first; the designer also hides the control box.
            if (closableWindow != true)
            {
                e.Cancel = true;
            }
        }
    }
}
