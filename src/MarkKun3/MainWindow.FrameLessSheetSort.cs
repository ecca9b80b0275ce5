/*
 * Extends the main window with lookups over the loaded test tree, subject import from a file, the
 * frameless sheet-sorting workflow and switching to administrator data, plus cursor and
 * drag-adorner helpers. The tree lookups start from the top-folder node in testDataList and walk
 * down by level: date, then subject, then coursework. FrameLessSheetSort follows a fixed order: a
 * license gate, an online merge, marking the working state as sheet reading, building the
 * entities, opening the modal sort form, and then restoring the working state to waiting. Most
 * catch blocks write the exception to a Log folder under the configured save root, falling back to
 * the desktop, and then show an error window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommonXDAO;
using Core;
using Core.Forms;
using DigiRakuCore;
using DigiRakuUI;
using WD=System.Windows.Documents ;
using WI = System.Windows.Input;
using WM = System.Windows.Media;
using WS = System.Windows.Shapes;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.Forms.DataFormats;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;

/// <summary>
/// [名前空間]　MarkKun
/// [機能    ]　マークくん３のメインウィンドウであるMainWindowを所持する名前空間
/// </summary>
namespace MarkKun3
{
    /// <summary>
    /// [クラス  ]　MainWindow
    /// [機能    ]　分野ごとに紐づいている試験データを格納したリストを保持するクラス
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 科目取得関連


        /// <summary>
        /// Returns the node whose id matches among the nodes at the depth implied by dataunitType,
        /// or null when nothing matches or the type is not one of the four handled. Every branch
        /// except the top-folder one dereferences the top folder's children, so those branches need
        /// a top-folder node in testDataList.
        /// </summary>
        public TestData getTargetTestData(long dataUnitID, TestData.EnumTestType dataunitType)
        {
            TestData datetimeData = null;

            TestData topFolderYearData = getTargetTestData_att_topFolder();

            // Subject nodes sit two levels below the top folder (top folder → date → subject), so
            // this branch scans the grandchildren.
            if (dataunitType == TestData.EnumTestType.att_subject)
            {
                foreach (TestData dateTimeData in topFolderYearData.children)
                {
                    foreach (TestData testData in dateTimeData.children)
                    {
                        if (testData.id == dataUnitID)
                        {
                            datetimeData = testData;
                            // This break leaves only the inner loop. The outer loop keeps scanning
                            // the remaining dates, so if the same id appears under several dates,
                            // the last match is returned.
                            break;
                        }
                    }
                }

            }
            else if (dataunitType == TestData.EnumTestType.att_coursework)
            {
                // Coursework sits one level deeper than subjects (date → subject → coursework),
                // hence three nested loops. Each break again exits only the innermost loop.
                foreach (TestData dateTimeData in topFolderYearData.children)
                {
                    foreach (TestData subjectData in dateTimeData.children)
                    {
                        foreach (TestData testData in subjectData.children)
                        {
                            if (testData.id == dataUnitID)
                            {
                                datetimeData = testData;
                                break;
                            }
                        }
                    }
                }

            }
            else if (dataunitType == TestData.EnumTestType.att_year)
            {
                foreach (TestData dateTimeData in topFolderYearData.children)
                {
                    // This branch compares against the selectDataUnitID_Year field, not the
                    // dataUnitID argument, so the year returned is always the currently selected
                    // one.
                    if (dateTimeData.id == selectDataUnitID_Year)
                    {
                        datetimeData = dateTimeData;
                        break;
                    }
                }
            }
            else if (dataunitType == TestData.EnumTestType.att_topFolder)
            {
                // Repeats the top-folder search already stored in topFolderYearData. Both calls
                // return the first att_topFolder entry in testDataList.
                datetimeData = getTargetTestData_att_topFolder();
            }
            return datetimeData;
        }

        /// <summary>
        /// Linear scan of the top-level list for the first node typed att_topFolder. Returns null
        /// if there is none.
        /// </summary>
        public TestData getTargetTestData_att_topFolder()
        {
            TestData topFolderData = null;
            foreach (TestData td in testDataList)
            {
                if (td.testType == TestData.EnumTestType.att_topFolder)
                {
                    topFolderData = td;
                    break;
                }
            }
            return topFolderData;
        }
        /// <summary>
        /// Searches only the top level of testDataList for the node matching the selected year id,
        /// not the top folder's children. Returns null when it is absent.
        /// </summary>
        public TestData getTargetTestData_att_topYear()
        {
            TestData topFolderYearData = null;
            foreach (TestData td in testDataList)
            {
                if (td.id == selectDataUnitID_Year)
                {
                    topFolderYearData = td;
                    break;
                }
            }
            return topFolderYearData;
        }
        #endregion 科目取得関連


        //科目作成（ファイルから）
        private void MenuItemCreateSubjectFromExcel_Click(object sender, RoutedEventArgs e)
        {
            // Passing this lets the static worker reach the window's entities, connection strings
            // and panels.
            CallcreateSubject_FromFile(this);
        }

        //科目作成（ファイルから）
        public static void CallcreateSubject_FromFile(MainWindow w)
        {

            // newData is a static member of MainWindow. The DataSet read here is what
            // ImportAttSubject imports into.
            DataSet ds = w.dataunitEntity.GetDataunitDs(newData);
            Definition.AttendanceEntity attendanceEntity = Definition.AttendanceEntity.CreateAttendanceEntity(w.settingConnectionString, Core.BaseDAO.DBType.SQLite);

            //科目のDGを更新する日付リスト
            List<long> yearIdList = new List<long>();


            // The DataSet and both entities are passed in, and the selected year is the import
            // target. A false result skips every refresh below.
            bool importFlag = MainModel.ImportAttSubject(w.selectDataUnitID_Year, w, ds, w.dataunitEntity, attendanceEntity, yearIdList);
            if (importFlag)
            {
                // The delegate runs as the loading ring's DoWork handler while the ring dialog is
                // shown. It rebuilds the data-unit entity first so that the DataSet and the tree
                // are reloaded from the freshly imported database instead of a stale entity.
                using (FormLoadingRing f = new FormLoadingRing(delegate (object sender2, DoWorkEventArgs e2)
                {
                    w.dataunitEntity = new Definition.DataunitEntity(w.settingConnectionString, Core.BaseDAO.DBType.SQLite);
                    ds = w.dataunitEntity.GetDataunitDs(newData);
                    // ツリービューにココの最新データを反映
                    w.testDataList = new MainModel().GetTestDataTreeView(w.dataunitEntity);

                }))
                {
                    // Centers the ring over the window. For example, with the window's top-left at
                    // screen (100, 50), a width of 800 and a ring width of 200, X = 100 + 400 −
                    // 100 = 400.
                    Point pos = w.PointToScreen(new Point(0, 0));
                    f.Location = new System.Drawing.Point((int)(pos.X + w.Width / 2 - f.Width / 2), (int)(pos.Y + w.Height / 2 - f.Height / 2));
                    f.ShowDialog();
                }

                // The subject grid and its row filter are refreshed only after the ring closes, so
                // they read the rebuilt testDataList and entity. The current day, hour and text
                // filters are reapplied.
                w.ucSubjectTable.setDataSource(w.selectDataUnitID_Year);
                w.changevisibleRowChildren(w, w.selectDataUnitID_Year, w.ucSbjFillterPanel.checkList_Days, w.ucSbjFillterPanel.checkList_Hour, w.ucSbjFillterPanel.tbxSubjectFillter.Text);

                TestData targetTestData = null;
                //科目一覧から「科目作成」を押す時は、年度を取得する。他はウィンドウ左のツリー物から取得する。
                if (w.ucTvData == null)
                {
                    // Without the tree panel, the selected year node is looked up. The dataUnitID
                    // argument does not affect the att_year branch.
                    targetTestData = w.getTargetTestData(w.selectDataUnitID_Year, TestData.EnumTestType.att_year);
                }
                else
                {
                    targetTestData = w.ucTvData.tvData.SelectedItem as TestData;
                }
            }


        }


        // メンテナンス
        private void MenuItem_Maintenance_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the maintenance model is logged and reported instead of
            // propagating out of the menu handler.
            try
            {
                MainModel.MenuItem_Maintenance_Click(this);
            }
            catch (Exception ex)
            {
                // The log goes to <save root>\Log. If the configured root is null or missing on
                // disk, the desktop is used instead.
                string outputDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (outputDir == null || !Directory.Exists(outputDir)) {
                    outputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                outputDir = Path.Combine(outputDir, "Log");
                //ダイアログの表示
                OutputException.OutputExceptionFile(ex, outputDir, true);
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "メンテナンスウィンドウの表示に失敗しました。", ex.ToString());
            }
        }

        // [概要] オンラインルートデータフォルダの存在を確認して、有れば取り込みを行います。
        // [制限] 次    ：なし
        // 前    ：存在する採点データファイルがオンライン採点で生成されたものであること。
        // [機能説明]
        // 1. オンラインルートデータフォルダが存在するか確認
        // 2. 採点データファイルがオンライン採点で付与されているファイル名かを確認
        // 3. 1～2がtrueの場合、取得分の採点データファイルを取り込んだのちにオンラインルートデータフォルダを削除
        private static void onlineMergDataCheckAndMerge(long dataUnitID, MainWindow w)
        {
            // Runs the whole check inside the loading ring's worker delegate, so the user sees a
            // progress ring until every candidate user is processed.
            using (FormLoadingRing f = new FormLoadingRing(delegate (object sender2, DoWorkEventArgs e2)
            {
                long testID = dataUnitID;

                //オンラインで採点する可能性のあるユーザリストを抽出
                System.Data.DataRow[] drs = DataFolderIF.WorkingUserForDigitalScoring.CheckExistsOnlineScoringGradedWorkingUserForDataUnitID_PP(w.settingConnectionString, Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), testID);
                // The rows list users who may have graded this test online. With no rows, nothing
                // is merged.
                if (drs.Count() > 0)
                {
                    foreach (System.Data.DataRow dr in drs)
                    {
                        //ユーザID（7桁文字列に変換　"0000001"など）
                        string dataunitUserID = Convert.ToInt64(dr["DATAFOLDERUSERID"]).ToString("0000000");
                        //オンラインマージ
                        //オンラインルートデータフォルダが存在するか確認
                        string existsZippPath = DigiRakuIF.OnlineDistributedScoringIF.MergeFileCheckToMerge(testID, dataunitUserID, w.rootSaveDirectoryPath, w);
                        // A non-null path means a merge file was found for this user and test.
                        // Only in that case is the online working flag cleared and the file
                        // removed.
                        if (existsZippPath != null)
                        {
                            //採点画面起動中フラグ解除
                            DataFolderIF.WorkingUser.RemoveOnlineWorkingStateUserOneTest(
                                     w.SettingConnectionString,
                                     Core.BaseDAO.DBType.SQLite,
                                     Convert.ToInt64(dr["DATAFOLDERUSERID"]), //採点者ID
                                     testID //テストID
                                     );
                            // A failed delete is swallowed, so one locked file does not stop the
                            // remaining users from being processed.
                            try
                            {
                                //本体フォルダにデータを移動させたのでマージフォルダを削除
                                System.IO.File.Delete(existsZippPath);
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }))
            {
                f.ShowDialog();
            }
        }

        /// <summary>
        /// 用紙枠なし仕分けウィンドウを表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void FrameLessSheetSort_Click(object sender, RoutedEventArgs e)
        {
            // Delegates to the static worker, which can also be called with another window
            // instance.
            FrameLessSheetSort(this);
        }

        /// <summary>
        /// 枠なし化仕分けウィンドウの表示
        /// </summary>
        /// <param name="w"></param>
        public static void FrameLessSheetSort(MainWindow w)
        {
            TestData testData = null;
            // The coursework id comes from the attendance panel when there is no tree panel, and
            // from the tree's selected item otherwise. testData.id is read just below without a
            // null check.
            if (w.ucTvData == null)
            {
                testData = w.getTargetTestData(w.ucAttPanel.getSelectionDataUnitID_Work(), TestData.EnumTestType.att_coursework);
            }
            else
            {
                testData = w.ucTvData.tvData.SelectedItem as TestData;
            }

            var directoryPathSetting = w.settingConnectionString;
            var dataUnitID = testData.id;

            var scDAOReadSetting = w.readSettingConnectionString;
            var scDAOSheetInfo = w.sheetInfoConnectionString;
            var sScoringCoordinateStackChannelCondition = w.customSheetDirectoryPath;
            // GetSheetTypes expands the stored SheetType option into the list of sheet types. The
            // using block disposes the reader right after.
            string currentsheetType = w.dataunitEntity.GetOptionValue(dataUnitID, "SheetType");

            string[] sheetTypes;
            using (var multiSheetType = new Definition.MultiSheetType_Reading())
            {
                sheetTypes = multiSheetType.GetSheetTypes(currentsheetType);
            }
            Definition.SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator = new Definition.SheetSaveDirectoryPathCreatorForScoring();

            //初回起動時など、記録されている値を取得できない場合は、ドキュメントフォルダを選択
            string inputDir = Core.ConfigControler.GetUserConfigValue("ImportDirectory", "");
            // Empty, null or no-longer-existing import folders fall back to the user's Documents
            // folder.
            if (inputDir == null || inputDir.Length == 0 || !Directory.Exists(inputDir))
            {
                inputDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            //終了時フォルダを表示できるディレクトリで開く
            string outputDir = DirectoryPathGetter.GetCurrentSaveDirectoryPath(dataUnitID);
            // The per-test save folder is created up front if missing, so the sort form can write
            // into it.
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }

            //選択したテストに登録されている全ての設定用紙を取得
            string strSheetType = w.dataunitEntity.GetOptionValue(testData.id, "sheetType");

            string[] drawFormType;
            // Sheet type SN-0431 is drawn with the form type SN-0431R. Every other type is used as
            // stored.
            if (strSheetType == "SN-0431")
            {
                drawFormType = new string[] { "SN-0431R" };
            }
            else
            {
                drawFormType = new string[] { strSheetType };
            }

            Definition.License.License license = Definition.License.License.GetLicense();
            // With a registered license, the working-user check must pass or the window is not
            // opened. The early return happens before the merge and before any state change, so
            // nothing needs undoing.
            if (license.IsRegistedLicense)
            {
                //枠なし化仕分けウィンドウ表示中に編集中フラグを立てる
                //採点中状態ではない場合は再採点画面は表示させない
                if (!DataFolderIF.WorkingUser.CheckFrameLessSheetSort(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), dataUnitID)) { return; }
            }
            //オンラインマージの確認
            onlineMergDataCheckAndMerge(testData.id, w);

            //作業フラグ更新
            DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), Definition.Enums.WorkingState.sheetReading, dataUnitID);

            var sheetInfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, drawFormType, Core.BaseDAO.DBType.SQLite);
            var scannedDataEntity = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(directoryPathSetting, dataUnitID, Core.BaseDAO.DBType.SQLite, true, true, false);

            List<long> groupIdList = new List<long>();

            //フレームワーク用の変数。配点入力で使用するのでデータユニットのエンティティを使用した方がよいが、ピロリ菌移植版ですでに実装されている配点入力から触らない
            //ユニットタイプを確認

            if (w.dataunitEntity.GetDataunitType(dataUnitID) == Definition.DataunitType.type1)
            {
                //設定用紙の指定がない場合は、そのグループ配下のデータユニット全ての読み取りデータも対象
                List<long> childTestList = w.dataunitEntity.GetChildDataunitIdList(dataUnitID);
                foreach (long childTestID in childTestList)
                {
                    groupIdList.Add(childTestID);
                }
            }
            else if (w.dataunitEntity.GetDataunitType(dataUnitID) == Definition.DataunitType.type2)
            {
                //親であるグループを取得
                long parentGroupID = w.dataunitEntity.GetParentDataunitID(dataUnitID);
                List<long> childTestList = w.dataunitEntity.GetChildDataunitIdList(parentGroupID);
                groupIdList.Add(parentGroupID);
                //childTestListに親を指定しているパターンは存在しないはずだが、2023-01-06時点ではグループに同じデータユニットIDが指定されているケースがあるためデバッグ用に排除する。
                foreach (long i in childTestList)
                {
                    // Skips this unit's own id, since a group can list the same data unit it
                    // belongs to.
                    if (dataUnitID != i)
                    {
                        groupIdList.Add(i);
                    }
                }
            }

            System.Data.DataTable dt = GetNamelistBasePropertiesDt(w, testData);
            var dataUnitImageFileDrs = scannedDataEntity.GetStudentImageFilesListDrs();
            var lnDt = scannedDataEntity.getImageFileDt();

            int side = sheetInfoEntity.GetScanningSide();
            // Collapses the sheet's scanning side into a page count: 2 for double-sided, 1 for
            // anything else.
            if (side == (int)ScanningSideType.DOUBLE)
            {
                side = 2;
            }
            else
            {
                side = 1;
            }




            //Googleクラスルームのデータが有効の場合はチェックする
            Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = CheckGoogleClassRoomForFrameLess(w, testData);


            // The modal form receives the scanned data, the page count, the image rows, the
            // name-list table, the group ids and the optional Classroom data, and blocks until it
            // is closed.
            DigiRakuUI.FormFrameLessSheetSort formFrameLessSheetSort = new DigiRakuUI.FormFrameLessSheetSort(dataUnitID, scannedDataEntity, side, dataUnitImageFileDrs, dt, w.dataunitEntity, testData.parentID, w, sheetInfoEntity, groupIdList, downloadDataEntity_GGLCLSRM);
            formFrameLessSheetSort.Owner = w;
            formFrameLessSheetSort.ShowDialog();

            //枠なし化仕分けウィンドウ表示終了後は編集中フラグを戻す
            DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), Definition.Enums.WorkingState.waitingMainWindow, dataUnitID);

            // Refreshes the test's displayed status after the sort form's changes.
            w.SetStatusOfTest(testData);


        }

        /// <summary>
        /// 用紙を枠なしにする前に、重複と名簿がないかチェック
        /// </summary>
        /// <param name="w"></param>
        /// <param name="test"></param>
        /// <param name="downloadDataEntity_GGLCLSRM"></param>
        /// <returns></returns>
        public static bool CheckDuplicationGoogleClassRoom(MainWindow w, TestData test, Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            //重複は登録不可
            var isDup = false;
            // Duplicate detection also fills the Classroom entity through the out argument,
            // replacing the value passed in. That replacement is what the roster check below
            // inspects.
            try
            {
                isDup = w.isExistDuplicationSutudentSubmissionID(test.id, out downloadDataEntity_GGLCLSRM, w);
            }
            catch (Exception ex)
            {
                //ダイアログの表示
                string outputDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (outputDir == null || !Directory.Exists(outputDir))
                {
                    outputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                outputDir = Path.Combine(outputDir, "Log");
                //ダイアログの表示
                OutputException.OutputExceptionFile(ex, outputDir, true);

                // After logging and reporting, the Google account is reset. isDup stays false, so
                // the method goes on to the roster check.
                Core.Forms.ErrorMessageWindow.Show((System.Windows.Window)w, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());

                w.SetAccount_Await();
            }


            // Returns true to mean "do not register": either the same student submitted more than
            // one sheet, or the roster is missing. The warning is shown before returning.
            if (isDup)
            {
                MessageBox.Show("同じ生徒から読み取られたシートがあります。" + Environment.NewLine + "重複したシートの削除を行ってください", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return true;
            }

            //名簿の取得に失敗している場合は登録不可
            if (downloadDataEntity_GGLCLSRM != null &&
                downloadDataEntity_GGLCLSRM.studentDt == null)
            {
                MessageBox.Show("GoogleClassroomの名簿の取得に失敗しました。" + Environment.NewLine + "Googleアカウントの情報を確認してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

                return true;
            }



            // Reached only when isDup is false, so this always returns false.
            return isDup;
        }

        /// <summary>
        /// 用紙を枠なしにする前に、GoogleClassroomの名簿を取得しているかチェック
        /// </summary>
        /// <param name="w"></param>
        /// <param name="test"></param>
        /// <returns></returns>
        public static Definition.DownloadDataEntity_GGLCLSRM CheckGoogleClassRoomForFrameLess(MainWindow w, TestData test)
        {
            // Stays null if the lookup throws or Classroom has no setting for this test.
            Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = null;

            try
            {
                downloadDataEntity_GGLCLSRM = w.isExistGoogleClassroomSeeeting(test.id, w);
            }
            catch (Exception ex)
            {
                //ダイアログの表示

                string outputDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (outputDir == null || !Directory.Exists(outputDir))
                {
                    outputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                outputDir = Path.Combine(outputDir, "Log");
                //ダイアログの表示
                OutputException.OutputExceptionFile(ex, outputDir, true);

                Core.Forms.ErrorMessageWindow.Show((System.Windows.Window)w, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());

                // On failure the Google account is reset and null is returned. Unlike the normal
                // no-Classroom path, the local name list is not registered here.
                w.SetAccount_Await();
                return null;
            }
            // Registers the name list from the local data when Classroom is absent, or when the
            // test is not set to use the Classroom roster.
            if (downloadDataEntity_GGLCLSRM == null ||
                !downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                MainWindow.RegistNamelistProperties(test, w);
            }

            return downloadDataEntity_GGLCLSRM;
        }

        /// <summary>
        /// [処理概要] 管理者用データに切り替える
        /// </summary>
        private void ImageDataSwitching_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only OK switches. Cancel leaves every setting untouched.
            MessageBoxResult res = MessageBox.Show("管理者用データに切り替えてもよろしいでしょうか。",
                ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                MessageBoxButton.OKCancel, MessageBoxImage.Information);
            if (res == MessageBoxResult.OK)
            {
                try
                {
                    // The admin path becomes the active save root and is then cleared, so it is no
                    // longer offered once the switch has been made.
                    string rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("AdminRootSaveDirectoryPath", "");

                    this.rootSaveDirectoryPath = rootSaveDirectoryPath;
                    ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", rootSaveDirectoryPath);
                    ConfigControler.SetUserConfigValue("AdminRootSaveDirectoryPath", null);

                    // 管理者用に切り替えたのでクローズ
                    DigitalScoringMainWindowModel.OnlineOrOffline = "";
                    DigitalScoringMainWindowModel.isScreenChanged = false;
                    settingConnectionString = MainModel.SetScannedDataConnectionString(rootSaveDirectoryPath);
                    using (var client = new UserInfoDAO(settingConnectionString))
                    {

                        // The default authority is used unless a PP license finds
                        // offline-distributed scoring data, which switches to that user's id and
                        // name and labels the session offline.
                        UserAuthority userAuthority = new UserAuthority(true, 0, "");
                        if (LicenseForPP.IsLicenseForPP())
                        {
                            //オフラインテスト配布採点CMAの場合
                            if (client.ExistOfflineDistributedScoringDataInfo())
                            {
                                long Userid = client.GetOfflineDistributedScoringUserID();
                                string UserName = client.GetOfflineDistributedScoringUserName();
                                userAuthority = new UserAuthority(false, Userid, UserName);
                                DigitalScoringMainWindowModel.OnlineOrOffline = "オフライン";
                            }
                            Definition.UserInfo userInfo = LicenseForPP.GetLicense().UserInfo;
                            DigiRakuCore.LicenseForPP.SetUserInfo(userInfo, userAuthority);
                        }
                        else
                        {
                            //データ切り替え非表示
                            grid0.RowDefinitions[1].Height = new GridLength(0);
                        }

                        tblAuthority.Text = LicenseForPP.GetAuthorityInfoText(userAuthority);
                        tblAuthority.Margin = new Thickness(12, 5, 0, 0);
                        // Hides the switch icon and rebuilds the window against the admin data.
                        // Since the admin path was just cleared, switching cannot be repeated.
                        imgDataSwitching.Visibility = Visibility.Collapsed;
                        SetUpWindow();
                    }

                }
                catch (Exception ex)
                {
                    // Logs under the save root's Log folder, or the desktop's. By this point the
                    // root may already hold the admin path written above.
                    string outputDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (outputDir == null || !Directory.Exists(outputDir))
                    {
                        outputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }

                    outputDir = Path.Combine(outputDir, "Log");
                    //ダイアログの表示
                    OutputException.OutputExceptionFile(ex, outputDir, true);
                    Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "管理者用データへの変更に失敗しました。", ex.ToString());
                }
            }
        
        }

        // InitializeComponent is generated from MainWindow.xaml (the view builds the menu, the panels and their handlers).

        /// <summary>
        /// [概要] メニュー項目を生成して親に追加する
        /// </summary>
        private static System.Windows.Controls.MenuItem AddMenuItem(ItemsControl parent, RoutedEventHandler click)
        {
            // Creates an empty item and attaches the handler only when one is given, so a null
            // click yields an item with no handler. The item is appended to the parent's Items and
            // returned for further setup.
            System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
            if (click != null)
            {
                item.Click += click;
            }
            parent.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Reads the mouse position through user32 rather than WPF, converted into the client
        /// coordinates of the window that hosts the given visual.
        /// </summary>
        public static class CursorInfo
        {
            /// <summary>
            /// Field layout matches the Win32 POINT of two 32-bit values, which GetCursorPos and
            /// ScreenToClient fill in place.
            /// </summary>
            private struct POINT
            {
                public uint X; // マウスカーソルのＸ座標
                public uint Y; // マウスカーソルのＹ座標
            }
            [DllImport("user32.dll")]
            private static extern void GetCursorPos(out POINT pt);
            [DllImport("user32.dll")]
            private static extern int ScreenToClient(IntPtr hwnd, ref POINT pt);

            public static Point GetNowPosition(Visual v)
            {
                POINT p;
                GetCursorPos(out p); // マウスカーソルの現在位置取得
                // The visual's presentation source must be an HwndSource to supply the window
                // handle for the screen-to-client conversion.
                System.Windows.Interop.HwndSource source =
                System.Windows.PresentationSource.FromVisual(v) as System.Windows.Interop.HwndSource;
                IntPtr m_handle = source.Handle;
                ScreenToClient(m_handle, ref p); // スクリーン座標をクライアント座標に変換

                return new Point(p.X, p.Y);
            }
        }

        /// <summary>
        /// Draws a translucent copy of a dragged element in its adorner layer, placed by LeftOffset
        /// and TopOffset relative to the point where the drag started.
        /// </summary>
        private class DragAdorner : Adorner
        {
            /// <summary>
            /// The single visual child. It is set only by the four-argument constructor, either to
            /// a brush-filled rectangle or to an empty one.
            /// </summary>
            protected UIElement _child;
            /// <summary>
            /// The grab point inside the element. It is subtracted from the offsets so that the
            /// copy stays under the cursor where it was picked up.
            /// </summary>
            protected double XCenter;
            protected double YCenter;

            public DragAdorner(UIElement owner)
                : base(owner)
            {
            }

            public DragAdorner(UIElement owner, UIElement adornElement, double opacity, Point dragPos) : base(owner)
            {
                // For a tree item, only the header row is copied, not its expanded children.
                UIElement element = GetTreeViewItemHeader(adornElement);
                if (element != null)
                {
                    VisualBrush elementBrush = new VisualBrush(element);
                    elementBrush.Opacity = opacity;
                    // The rectangle takes the element's descendant bounds, and a VisualBrush of
                    // the element at the given opacity paints it.
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(element);
                    WS.Rectangle rect = new WS.Rectangle();
                    rect.Width = bounds.Width;
                    rect.Height = bounds.Height;
                    XCenter = dragPos.X;
                    YCenter = dragPos.Y;
                    rect.Fill = elementBrush;
                    _child = rect;
                }
                else
                {
                    _child = new WS.Rectangle();
                }
            }



            private UIElement GetTreeViewItemHeader(UIElement element)
            {
                TreeViewItem item = element as TreeViewItem;
                if (item != null)
                {
                    // Looks up PART_Header in the item's template. If the template has no such
                    // part, the whole item is used. A non-tree element is returned unchanged.
                    UIElement header = item.Template.FindName("PART_Header", item) as UIElement;
                    return header ?? item;
                }
                return element;
            }

            private double _leftOffset;
            public double LeftOffset
            {
                get { return _leftOffset; }
                set
                {
                    // For example, a cursor X of 200 with a grab point of 30 stores 170, so the
                    // copy's left edge sits 30 pixels left of the cursor.
                    _leftOffset = value - XCenter;
                    UpdatePosition();
                }
            }

            private double _topOffset;
            public double TopOffset
            {
                get { return _topOffset; }
                set
                {
                    _topOffset = value - YCenter;
                    UpdatePosition();
                }
            }

            private void UpdatePosition()
            {
                // Asking the layer to update re-runs GetDesiredTransform, so the new offsets take
                // effect. Before the adorner is added to a layer this does nothing.
                AdornerLayer adorner = this.Parent as AdornerLayer;
                if (adorner != null)
                {
                    adorner.Update(this.AdornedElement);
                }
            }

            /// <summary>
            /// The index is ignored, because there is exactly one child.
            /// </summary>
            protected override Visual GetVisualChild(int index)
            {
                return _child;
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            /// <summary>
            /// Lays out the copy at its own desired size, not the size offered by the layer.
            /// </summary>
            protected override Size MeasureOverride(Size finalSize)
            {
                _child.Measure(finalSize);
                return _child.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // The child is placed at the origin, and all movement comes from the transform
                // below.
                _child.Arrange(new Rect(_child.DesiredSize));
                return finalSize;
            }

            public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
            {
                // Appends a translation by the stored offsets after the base transform, which
                // moves the copy without re-running layout.
                GeneralTransformGroup result = new GeneralTransformGroup();
                result.Children.Add(base.GetDesiredTransform(transform));
                result.Children.Add(new TranslateTransform(_leftOffset, _topOffset));
                return result;
            }
        }

        private void MenuItemSetDataunitVisiblity_Click(object sender, RoutedEventArgs e)
        {
            // Passes the window's entity, tree list and tree panel to the model, which handles
            // data-unit visibility.
            MainModel.MenuItemSetDataunitVisiblity_Click(this, dataunitEntity, testDataList, ucTvData);
        }

    }
}
