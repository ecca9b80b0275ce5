/*
 * Imports a zipped answer-and-scoring package (.zisp) into the current test, and rolls the test
 * back if the import fails. The import runs as a chain of FormLoadingRing background delegates,
 * and each stage returns flags, counts and datasets to the UI thread through captured locals. The
 * UI thread checks these between stages and can stop the import with a warning before anything is
 * overwritten. The stages are: back up the current state into a per-run TEMP\imp_<timestamp>
 * folder; unzip and locate the sheet-type folder; check license and grader rules; then rewrite the
 * question data and save it. On an exception, the catch block restores the sheet type, the
 * settings file, the backed-up question datasets and the image file names, and the finally block
 * clears old import temp folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using ZipFileManager;
using CommonXDAO;
using Core;
using CommonSettingIF;
using Core.Forms;
using Definition.QuestionSetting;
using Definition;
using Definition.License;
using Definition.License.Enums;
using Microsoft.Win32;
using QuestionSettingIF;

namespace QuestionSettingUI
{
    /// <summary>
    /// QuestionSettingWindow.xaml に対する相互作用ロジック
    /// (入出カイベント）
    /// </summary>
    public partial class QuestionSettingWindow
    {
        #region インポート

        /// <summary>
        /// Every local the background delegates fill is declared before the try, so the catch and
        /// finally blocks can still reach the backups and temp paths made before the failure.
        /// </summary>
        private void MenuItemImportEntry_Click(object sender, RoutedEventArgs e)
        {
            // dsDispBackup is a copy of the in-memory entity as it is displayed. dsBackup is built
            // from a freshly constructed entity that reads the database. The catch writes dsBackup
            // to the database first, then loads dsDispBackup back into the screen.
            DataSet dsDispBackup = null;
            DataSet dsBackup = null;
            IEnumerable<DataRow> imageFileDrArray = null;
            // sheetType can be replaced by the package's sheet type in the non-free-format branch,
            // so the original value is kept here for the catch to restore.
            var sBkSheetType = sheetType;
            var sCopyFilePath = "";
            var sUnzipFolderPath = "";
            var rootSaveDirectoryPath = "";
            // sTempFolder stays "" until the first loader runs; the catch relies on that to tell
            // whether a settings backup can exist.
            var sTempFolder = "";

            try
            {
                bool bOfdRet = false;

                bool? dresult = false;
                string importDirectory = ConfigControler.GetUserConfigValue("ImportDirectory");
                // An unset, empty or missing remembered import folder falls back to the user's
                // Documents folder.
                if (importDirectory == null || importDirectory.Length == 0 || !Directory.Exists(importDirectory))
                {
                    importDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    FileName = "",
                    InitialDirectory = importDirectory,
                    Filter = "インポートファイル(*.zisp)|*.zisp",
                    FilterIndex = 0,
                    Title = "インポートファイルを選択してください。",
                    CheckPathExists = true
                };

                dresult = openFileDialog.ShowDialog();

                // Deleting the pre-scorer setting is only recorded here and done much later, after
                // every check has passed, so an import that stops at a warning leaves that setting
                // in place. Answering No ends the import before any backup or temp folder is made.
                bool bPreScorerDelete = false;
                if (dresult == true)
                {
                    using (var sd = new ScorerDAO(connectionString))
                    {
                        //採点予定者設定が存在
                        if (sd.CheckPreScorerSetting(parentId))
                        {
                            System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(@"正解配点が変更されています。
採点者設定を削除してもよろしいでしょうか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
                            switch (dr)
                            {
                                case System.Windows.Forms.DialogResult.Yes:
                                    bPreScorerDelete = true;
                                    break;
                                case System.Windows.Forms.DialogResult.No:
                                    return;
                            }
                        }
                    }

                    string sSettingFilePath = "";

                    // First loader: makes TEMP and a per-run subfolder named "imp_" plus a
                    // 14-digit yyyyMMddHHmmss stamp. deleteTmpSubFolder later parses that stamp
                    // back, so the name format must not change.
                    using (FormLoadingRing loadWindow = new FormLoadingRing(delegate (object sender2, DoWorkEventArgs e2)
                    {
                        rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                        sTempFolder = Path.Combine(rootSaveDirectoryPath, "TEMP");
                        if (!Directory.Exists(sTempFolder))
                        {
                            Directory.CreateDirectory(sTempFolder);
                        }

                        sTempFolder = Path.Combine(sTempFolder, "imp_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                        if (!Directory.Exists(sTempFolder))
                        {
                            Directory.CreateDirectory(sTempFolder);
                        }

                        //バックアップ作成
                        dsDispBackup = questionSettingEntity.getdatasetCopy();
                        QuestionSettingEntity qBackup = null;
                        // The backup entity uses the with-scorer type when withScorer is set or
                        // the display name matches either of the two listed names, so the backup
                        // has the same table layout as the live entity.
                        if (withScorer || ConfigControler.GetAppConfigValue("ApplicationDisplayName") == "デジらく採点" || ConfigControler.GetAppConfigValue("ApplicationDisplayName") == "デジらく採点2")
                        {
                            qBackup = new QuestionSettingEntityWithScorer(connectionString, parentId,
                                sheetInfoEntity, sBkSheetType, BaseDAO.DBType.SQLite);
                        }
                        else
                        {
                            qBackup = new QuestionSettingEntity(connectionString, parentId,
                                sheetInfoEntity, sBkSheetType, BaseDAO.DBType.SQLite);
                        }
                        dsBackup = ((QuestionSettingEntity)qBackup).getdatasetCopy();

                        ScannedDataEntity scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connectionString, parentId, BaseDAO.DBType.SQLite, true, false, false);
                        // The correct-answer image rows are kept so the catch can write back each
                        // fileName and originalFileName by imageFileOrderNumber.
                        imageFileDrArray = ((ScannedDataEntityUseDataUnit)scannedDataEntity).GetCorrectAnswerImageFileNames();

                        string sSettingFileFolder = Path.Combine(rootSaveDirectoryPath, "FreeFormat");
                        if (!Directory.Exists(sSettingFileFolder))
                        {
                            Directory.CreateDirectory(sSettingFileFolder);
                        }

                        // The live .sssetting for this sheet type is copied into the run folder
                        // only if it exists. File.Delete on a missing target does not throw, so
                        // the delete before the copy just clears the way.
                        sSettingFilePath = Path.Combine(sSettingFileFolder, sheetType + ".sssetting");
                        var sBkSettingFilePath = Path.Combine(sTempFolder, sheetType + ".sssetting");
                        if (File.Exists(sSettingFilePath))
                        {
                            File.Delete(sBkSettingFilePath);
                            File.Copy(sSettingFilePath, sBkSettingFilePath);
                        }
                    }))
                    {
                        loadWindow.ShowDialog();
                    }

                    // This check comes after the backup stage, so returning here still lets the
                    // finally block remove the run folder just made.
                    if (readSheetCount > 0)
                    {
                        MessageBox.Show(this, "テストに解答シートが読み込まれている場合は\nインポートして登録を実行できません。",
                            ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        return;
                    }

                    bool bUnzip = true;
                    bool bSheetTypeCheck = false;
                    string sSheetTypeFolder = "";
                    string sSheetType = "";
                    bool isFreeFormat = true;
                    // Second loader: its own try/catch turns any unzip or lookup failure into
                    // bUnzip = false and a logged error. The user then gets a warning instead of
                    // the outer rollback.
                    using (FormLoadingRing loadWindow = new FormLoadingRing(delegate (object sender2, DoWorkEventArgs e2)
                    {
                        try
                        {
                            ConfigControler.SetUserConfigValue("ImportDirectory", Path.GetDirectoryName(openFileDialog.FileName));

                            // The chosen file is copied into the run folder with a .zip extension
                            // and unpacked into a folder of the same base name. The original file
                            // is never changed.
                            sCopyFilePath = Path.Combine(sTempFolder, Path.GetFileNameWithoutExtension(openFileDialog.FileName) + ".zip");
                            File.Delete(sCopyFilePath);
                            File.Copy(openFileDialog.FileName, sCopyFilePath);

                            sUnzipFolderPath = Path.Combine(sTempFolder, Path.GetFileNameWithoutExtension(openFileDialog.FileName));

                            ZipFileManager.ZipFileManager.OpenZipEncoding(sCopyFilePath, sUnzipFolderPath, ZIP_ENCODE_NAME, "");

                            // The sheet's ID decides isFreeFormat, and both together give
                            // sSheetType, the folder name the package has to contain.
                            DataRow dr = sheetInfoEntity.GetSheet(sheetType);
                            var ID = dr.Field<long>("ID");
                            isFreeFormat = getFreeFormat(ID);

                            sSheetType = getSheetType(ID, isFreeFormat);

                            // The search covers every nesting level, and the first directory whose
                            // name equals sSheetType wins. If none matches, bSheetTypeCheck stays
                            // false and the import is refused.
                            string[] sSubFolders = Directory.GetDirectories(sUnzipFolderPath, "*", SearchOption.AllDirectories);
                            foreach (var sSubFolder in sSubFolders)
                            {
                                var sFolderName = Path.GetFileName(sSubFolder);
                                if (sFolderName == sSheetType)
                                {
                                    bSheetTypeCheck = true;
                                    sSheetTypeFolder = sSubFolder;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            bUnzip = false;
                            string errorLogFolder = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                            if (errorLogFolder == null || !Directory.Exists(errorLogFolder))
                            {
                                errorLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                            }
                            errorLogFolder = Path.Combine(errorLogFolder, "Log");
                            OutputException.OutputExceptionFile(ex, errorLogFolder);
                        }
                    }))
                    {
                        loadWindow.ShowDialog();
                    }

                    if (bUnzip == false)
                    {
                        MessageBox.Show(this, "インポートファイルを展開できませんでした。\nインポートして登録を実行できません。",
                            ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        return;
                    }

                    if (bSheetTypeCheck == false)
                    {
                        MessageBox.Show(this, "テストとインポートデータのシート型番が異なる場合は\nインポートして登録を実行できません。",
                            ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        return;
                    }

                    AppEdition appEdition = AppEdition.free;
                    int iGraderCnt = 0;
                    int iAdditionalPointsCnt = 0;
                    bool bRegisteredGraders = true;
                    DataSet dsAnswerScoringInfo = null;
                    Dictionary<string, string> dicGrader = new Dictionary<string, string>();
                    int iQuestionDtCnt = 0;

                    // Third loader: the packaged .info file is renamed to .xlsx so the xlsx reader
                    // can open it. Any older .xlsx is deleted first because File.Move throws when
                    // the destination exists.
                    using (FormLoadingRing loadWindow = new FormLoadingRing(delegate (object sender2, DoWorkEventArgs e2)
                    {
                        //正解配点用ファイル名をファイル変更
                        File.Delete(Path.Combine(sUnzipFolderPath, "正解配点情報.xlsx"));
                        File.Move(Path.Combine(sUnzipFolderPath, "正解配点情報.info"), Path.Combine(sUnzipFolderPath, "正解配点情報.xlsx"));

                        string fileName = Path.Combine(sUnzipFolderPath, "正解配点情報.xlsx");
                        using (FileContentsGetter_Xlsx fgx = new FileContentsGetter_Xlsx(fileName))
                        {
                            dsAnswerScoringInfo = fgx.GetFileContents_FirstRowTittle(fileName);
                        }
                        GC.WaitForPendingFinalizers();
                        GC.Collect();

                        DataTable dtDisplay = null;

                        // The display table is optional; without it, both the free-license checks
                        // and the grader registration check are skipped, since their counts keep
                        // their defaults.
                        if (dsAnswerScoringInfo.Tables.Contains(QuestionSettingEntity.GetTableName_displayTable()))
                        {
                            dtDisplay = dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_displayTable()];
                        }

                        appEdition = Definition.License.License.GetLicense().AppEdition;
                        // getGraderList throws for any application name other than the digital-scoring
                        // editions' names, so this step fails on other builds and the exception goes to
                        // the outer catch.
                        dicGrader = getGraderList();

                        if (dtDisplay != null)
                        {
                            // On the free edition only rows are counted: rows naming a grader, and
                            // rows whose scoring-type text is "17" or "18". Either count above
                            // zero refuses the import later.
                            if (appEdition == AppEdition.free)
                            {
                                var selctedGraders = dtDisplay.AsEnumerable().Where(row => row.Field<string>("採点者") != null);
                                iGraderCnt = selctedGraders.Count();
                                var selectedDifferences = dtDisplay.AsEnumerable().Where(row => row.Field<string>("採点タイプ") == "17" || row.Field<string>("採点タイプ") == "18");
                                iAdditionalPointsCnt = selectedDifferences.Count();
                            }
                            else
                            {
                                // On other editions each distinct grader value in the package must
                                // be a key of dicGrader. The first one missing clears
                                // bRegisteredGraders and stops the loop. Keys are license codes or
                                // user IDs depending on the application name.
                                List<string> graderNames = dtDisplay.AsEnumerable().Where(r => r.Field<string>("採点者") != null).Select(row => row.Field<string>("採点者")).Distinct().ToList();

                                foreach (string graderName in graderNames)
                                {
                                    if (!dicGrader.ContainsKey(graderName))
                                    {
                                        bRegisteredGraders = false;
                                        break;
                                    }
                                }
                            }
                        }

                        // The current question row count is read so the user can be asked before
                        // existing answer-scoring data is replaced.
                        DataTable questiondt = questionSettingEntity.QuestionDt;
                        iQuestionDtCnt = questiondt.Rows.Count;
                    }))
                    {
                        loadWindow.ShowDialog();
                    }

                    // The grader check is made before the scoring-type check, so a package that
                    // fails both shows only the grader warning.
                    if (appEdition == AppEdition.free)
                    {
                        if (iGraderCnt > 0)
                        {
                            MessageBox.Show(this, "採点者を含むデータは無料ライセンスの環境に\nインポートして登録を実行できません。",
                                ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);

                            return;
                        }

                        if (iAdditionalPointsCnt > 0)
                        {
                            MessageBox.Show(this, "加点方式、減点方式を含むデータは無料ライセンスの環境に\nインポートして登録を実行できません。",
                                ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);


                            return;
                        }
                    }
                    else
                    {
                        if (bRegisteredGraders == false)
                        {
                            MessageBox.Show(this, "登録されていない採点者を含むデータの場合は\nインポートして登録を実行できません。",
                                ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);

                            return;
                        }
                    }

                    // No is the default button, so dismissing the prompt by default keeps the
                    // existing data.
                    if (iQuestionDtCnt > 0)
                    {
                        MessageBoxResult result = MessageBoxResult.No;

                        result = MessageBox.Show(this, "既に登録されている正解配点情報があります。\n削除してもよろしいですか？",
                            ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning,
                            MessageBoxResult.No);

                        if (result == MessageBoxResult.No)
                        {
                            return;
                        }
                    }

                    // Each ImageFile row's fileName must exist as a file in the matched sheet-type
                    // folder. Rows in a table without a fileName column are skipped. Every missing
                    // name is gathered and shown comma-separated in one warning.
                    if (dsAnswerScoringInfo != null && dsAnswerScoringInfo.Tables.Contains("ImageFile") && dsAnswerScoringInfo.Tables["ImageFile"] != null)
                    {
                        List<string> fileNameError = new List<string>();
                        foreach (DataRow dr in dsAnswerScoringInfo.Tables["ImageFile"].Rows)
                        {
                            if (dr.Table.Columns.Contains("fileName"))
                            {
                                if (!File.Exists(Path.Combine(sSheetTypeFolder, dr.Field<string>("fileName"))))
                                {
                                    fileNameError.Add(dr.Field<string>("fileName"));
                                }
                            }
                        }
                        if (fileNameError.Count > 0)
                        {
                            MessageBox.Show(this, string.Format("正解シートが見つからないのでインポートして登録を実行できません。\nファイル名：{0}", string.Join(", ", fileNameError)),
                            ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                            return;
                        }
                    }

                    // The pre-scorer setting is checked again before deletion, and this is the
                    // first change made to stored data in the import.
                    if (bPreScorerDelete)
                    {
                        using (var sd = new ScorerDAO(connectionString))
                        {
                            //採点予定者設定が存在
                            if (sd.CheckPreScorerSetting(parentId))
                            {
                                sd.DeletePreScorerTableDataUnitID(parentId);
                            }
                        }
                    }

                    // Final loader: it resets the scanned-data defaults for the current sheet
                    // type, then copies the answer sheets and loads the scoring info before the
                    // layout-specific branch.
                    using (FormLoadingRing loadWindow = new FormLoadingRing(delegate (object sender2, DoWorkEventArgs e2)
                    {
                        string[] sheetTypes = new string[] { sheetType };
                        // Scoredata登録の初期化とテンプレート登録
                        ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(sheetTypes, connectionString, parentId, sheetInfoEntity.connectionString, customSheetDirectoryPath, BaseDAO.DBType.SQLite, BaseDAO.DBType.SQLite, false);

                        bool bFreeFormat = false;
                        ////フリーフォーマットフォルダ内確認
                        bFreeFormat = Directory.EnumerateFiles(sSheetTypeFolder).Any();

                        copyAnswerSheet(sSheetTypeFolder, dsAnswerScoringInfo);

                        setAnswerScoringInfo(dsAnswerScoringInfo, dicGrader);

                        if (bFreeFormat)
                        {
                            setFreeFormatInfo(dsAnswerScoringInfo, isFreeFormat);

                            importGroupSetting();
                        }
                        else
                        {
                            // Non-free-format path: the live settings file is removed and
                            // sheetType switches to the package's sheet type. The data unit,
                            // scanned-data entity and sheet info are then rebuilt for that type.
                            // The catch undoes this switch from sBkSheetType.
                            File.Delete(sSettingFilePath);
                            sheetType = sSheetType;
                            //フリーフォーマットの取り込み
                            DigiRakuFreeFormatIF.IF digiRakuFF = new DigiRakuFreeFormatIF.IF(
                                sheetInfoEntity.connectionString,
                                customSheetDirectoryPath,
                                new string[] { sheetType },
                                BaseDAO.DBType.SQLite,
                                connectionString,
                                parentId,
                                isFrameLess);

                            settingDataUnitDs(sheetType);

                            string[] writeSheetTypearray = new string[] { sheetType };

                            digiRakuFF.reSetScannedDataEntity(writeSheetTypearray);

                            sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoEntity.connectionString, customSheetDirectoryPath, writeSheetTypearray, BaseDAO.DBType.SQLite);
                        }

                        // The conversion fills dispQuestionNumberList; any question numbers it
                        // returns have their scoring type reset to normal just below.
                        List<int> dispQuestionNumberList = new List<int>();

                        //セクションフォームのため、修正
                        QuestionSettingManager.ConvertQuestionSettingEntityToFreeFormat(
                                    ref questionSettingEntity, ref sheetInfoEntity, sheetType, questionSettingEntity.DisplayQuestionSettingDt, ref dispQuestionNumberList, isDigiRakuQuestionnaire,
                                    questionSettingEntity.QuestionTableGroupOwner);

                        if (dispQuestionNumberList.Count > 0)
                        {
                            CancelScoringType(dispQuestionNumberList, QuestionSettingEntity.ScoringTypeEnum.normal);
                        }

                        // The stored question, category, category item and item master rows for
                        // this parent are deleted before importGroupSetting runs again. In the
                        // free-format branch that call has already been made once above.
                        using (var q = new Question(connectionString, BaseDAO.DBType.SQLite))
                        {
                            q.DeleteQUESTION(QuestionSettingEntity.GetColumnName_QUESTIONTABLE_PARENTID() + " = " + parentId);

                            q.DeleteQUESTIONCATEGORY(QuestionSettingEntity.GetColumnName_QuestionCategory_Parent() + " = " + parentId);
                            q.DeleteQUESTIONCATEGORYITEM(QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_PARENTID() + " = " + parentId);
                            q.DeleteQUESTIONCATEGORYITEMMASTER("PARENTID = " + parentId);
                        }

                        importGroupSetting();

                        // bOfdRet is set only when the delegate reaches its last line, and only
                        // then does the save and refresh below run.
                        bOfdRet = true;
                    }))
                    {
                        loadWindow.ShowDialog();
                    }

                    if (bOfdRet == true)
                    {
                        // maxDisplayIndex restarts at 0, or at 1 when withScorer is set, before
                        // the save.
                        maxDisplayIndex = 0;
                        if (withScorer)
                        {
                            maxDisplayIndex++;
                        }
                        // If saving fails, an exception is thrown so the catch block
                        // restores the backup.
                        if (!saveQuestionSetting(true))
                        {
                            throw new InvalidOperationException("正解配点情報の保存に失敗しました。");
                        }
                        // isEdited is cleared only after a successful save. The entity and screen
                        // are then rebuilt from the saved data.
                        isEdited = false;

                        createQuestionSettingEntity();

                        refreshDisp();

                        // The sheet is looked up again because sheetType may have changed. For a
                        // non-free-format sheet, the read-sheet button is shown only when the
                        // stored source image file exists under the Image folder.
                        DataRow dr = sheetInfoEntity.GetSheet(sheetType);
                        var ID = (long)dr["ID"];

                        if (getFreeFormat(ID) == false)
                        {
                            string strImagFile = QuestionSettingEntity.GetImageSourceFileName(connectionString, parentId);
                            string strImagFilePath = Path.Combine(Path.Combine(currentSaveDirecrotyPath, "Image"), strImagFile);
                            if (File.Exists(strImagFilePath))
                            {
                                btnDisplayReadSheet.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnDisplayReadSheet.Visibility = Visibility.Collapsed;
                            }
                        }

                        MessageBox.Show(this, "インポートが完了しました。",
                            ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under RootSaveDirectoryPath\Log, or Desktop\Log when that
                // setting is unset or the folder is missing.
                string errorLogFolder = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (errorLogFolder == null || !Directory.Exists(errorLogFolder))
                {
                    errorLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                errorLogFolder = Path.Combine(errorLogFolder, "Log");
                OutputException.OutputExceptionFile(ex, errorLogFolder);

                // The sheet type is restored first, so the data unit and sheet info below are
                // rebuilt for the sheet as it was before the import.
                sheetType = sBkSheetType;

                settingDataUnitDs(sheetType);
                sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoEntity.connectionString, customSheetDirectoryPath, new string[] { sBkSheetType }, BaseDAO.DBType.SQLite);

                // Here sBkSettingFilePath is the live settings path and sSettingFilePath is the
                // copy in the run folder. The copy is written back over the live file only if the
                // first loader made one. If no copy was made, the live file is left as it is.
                var sBkSettingFilePath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath"), "FreeFormat", sBkSheetType + ".sssetting");
                var sSettingFilePath = "";
                if (sTempFolder != "")
                {
                    sSettingFilePath = Path.Combine(sTempFolder, sBkSheetType + ".sssetting");
                }
                if (sSettingFilePath != "" && File.Exists(sSettingFilePath))
                {
                    File.Delete(sBkSettingFilePath);
                    File.Copy(sSettingFilePath, sBkSettingFilePath);
                }

                // The database backup is deep-copied and loaded into the entity. All question
                // tables for this parent are cleared, along with the scorer table for the two
                // listed application names. The backup is then saved back, so the stored data
                // matches the pre-import state.
                if (dsBackup != null)
                {
                    DataSet dsNew = convDataSet(dsBackup);

                    ((QuestionSettingEntity)questionSettingEntity).setRecoveryData(dsNew);

                    sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoEntity.connectionString, customSheetDirectoryPath, new string[] { sBkSheetType }, BaseDAO.DBType.SQLite);
                    using (Question q = new Question(connectionString, BaseDAO.DBType.SQLite))
                    {
                        q.DeleteQUESTION(QuestionSettingEntity.GetColumnName_QUESTIONTABLE_PARENTID() + " = " + parentId);
                        q.DeleteQUESTIONCATEGORY(QuestionSettingEntity.GetColumnName_QuestionCategory_Parent() + " = " + parentId);
                        q.DeleteQUESTIONCATEGORYITEM(QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_PARENTID() + " = " + parentId);
                        q.DeleteQUESTIONCATEGORYITEMMASTER("PARENTID = " + parentId);

                        switch (ConfigControler.GetAppConfigValue("ApplicationDisplayName"))
                        {
                            case "デジらく採点":
                            case "デジらく採点2":
                                q.DeleteQUESTIONSCORER(QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_PARENTID() + " = " + parentId);
                                break;
                        }
                    }

                    QuestionSettingManager.SaveQuestionSetting(ref questionSettingEntity, parentId, true);

                    createQuestionSettingEntity();
                }
                // Image names are written back row by row, matched on imageFileOrderNumber,
                // undoing any renaming done by copyAnswerSheet.
                if (imageFileDrArray != null)
                {
                    if (imageFileDrArray.Count() > 0)
                    {
                        using (ScannedDataDAO scannedDataDao = new ScannedDataDAO(connectionString, BaseDAO.DBType.SQLite))
                        {
                            foreach (DataRow dr in imageFileDrArray)
                            {
                                scannedDataDao.UpdateImageFileName(dr.Field<string>("fileName"), dr.Field<long>("imageFileOrderNumber"));

                                scannedDataDao.UpdateImageOriginalFileName(dr.Field<string>("originalFileName"), dr.Field<long>("imageFileOrderNumber"));

                            }
                        }
                    }
                }

                // The display backup is applied last, so the screen shows the in-memory state from
                // before the import, including edits that were never saved.
                if (dsDispBackup != null)
                {
                    DataSet dsNew = convDataSet(dsDispBackup);
                    ((QuestionSettingEntity)questionSettingEntity).setRecoveryData(dsNew);

                    sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoEntity.connectionString, customSheetDirectoryPath, new string[] { sBkSheetType }, BaseDAO.DBType.SQLite);

                    refreshDisp();
                }

                // The full exception text is passed to the error window along with the failure
                // message.
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "正解配点情報のインポートして登録に失敗しました。", ex.ToString());
            }
            finally
            {
                // Cleanup runs on every path, including early returns. Its own try/catch keeps a
                // cleanup failure from replacing the import's outcome.
                try
                {
                    // TEMPフォルダのサブフォルダ削除処理（昨日以前生成で処理実行日が含まれているもの）
                    rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                    var sTempPath = Path.Combine(rootSaveDirectoryPath, "TEMP");

                    // Passing this run's folder makes sure it is removed whatever its age, while
                    // other imp_ folders go only once they are more than a day old.
                    deleteTmpSubFolder(sTempPath, sTempFolder, "imp_*");

                    if (null != dsDispBackup)
                    {
                        dsDispBackup.Dispose();
                    }

                    if (null != dsBackup)
                    {
                        dsBackup.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // エラーログ出力処理
                    string errorLogFolder = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                    if (errorLogFolder == null || !Directory.Exists(errorLogFolder))
                    {
                        errorLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    errorLogFolder = Path.Combine(errorLogFolder, "Log");
                    OutputException.OutputExceptionFile(ex, errorLogFolder);
                }
            }
        }

        /// <summary>
        /// 親フォルダ内の指定した日以前作成のサブフォルダを削除する
        /// </summary>
        /// <param name="sTempPath">親フォルダパス</param>
        /// <param name="sCreateFolder">今回作成したフォルダパス</param>
        /// <param name="searchPattern">親フォルダをLIKE検索するためのシェルパターン</param>
        private void deleteTmpSubFolder(string sTempPath, string sCreateFolder, string searchPattern)
        {
            // A missing parent folder means there is nothing to delete.
            if (Directory.Exists(sTempPath))
            {
                // Only direct children matching the pattern are checked, so other TEMP folders are
                // left alone.
                string[] directoryList = Directory.GetDirectories(sTempPath, searchPattern, SearchOption.TopDirectoryOnly);

                foreach (string d in directoryList)
                {
                    try
                    {
                        string dirName = Path.GetFileName(d);

                        string[] databaseNameSplit = dirName.Split('_');
                        // The text after the first underscore must be a 14-digit yyyyMMddHHmmss
                        // stamp. A name without an underscore or with a bad stamp throws, and the
                        // catch logs it and moves on to the next folder.
                        string createdDateTimeString = databaseNameSplit[1];

                        DateTime deleteTarget = DateTime.Now;
                        deleteTarget = deleteTarget.AddDays(-1);

                        // A folder is deleted when its stamp is earlier than now minus one day, or
                        // when its path equals the run folder passed in. For example, a folder
                        // stamped 25 hours ago is deleted, and one stamped 2 hours ago is kept
                        // unless it is this run's folder.
                        if ((deleteTarget.CompareTo(DateTime.ParseExact(createdDateTimeString, "yyyyMMddHHmmss", null)) > 0) || sCreateFolder == d)
                        {
                            Directory.Delete(d, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // エラーログ出力処理
                        string errorLogFolder = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                        if (errorLogFolder == null || !Directory.Exists(errorLogFolder))
                        {
                            errorLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        errorLogFolder = Path.Combine(errorLogFolder, "Log");
                        OutputException.OutputExceptionFile(ex, errorLogFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the grader lookup from the data-folder user table, choosing the key format by the
        /// configured application name. The first two listed names key by license code, and the
        /// third keys by user ID.
        /// </summary>
        private Dictionary<string, string> getGraderList()
        {
            Dictionary<string, string> dicGrader;

            using (ScannedDataDAO sd = new ScannedDataDAO(connectionString, BaseDAO.DBType.SQLite, false))
            {
                DataTable userDt = sd.GetDataFolderUserDt();
                switch (ConfigControler.GetAppConfigValue("ApplicationDisplayName"))
                {
                    case "デジらく採点":
                    case "デジらく採点2":
                        getGraderList_DGRK(userDt, out dicGrader);
                        break;
                    case "デジらく採点2 普通紙対応版":
                        getGraderList_DGRKPP(userDt, out dicGrader);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return dicGrader;
        }

        /// <summary>
        /// Only rows whose ISDELETED text is exactly "False" and whose user level is 1 are kept. A
        /// license code seen twice makes Dictionary.Add throw.
        /// </summary>
        private void getGraderList_DGRK(DataTable userDt, out Dictionary<string, string> dicGrader)
        {
            //採点者一覧取得
            dicGrader = new Dictionary<string, string>();
            foreach (DataRow dr in userDt.Rows)
            {
                //ネットワークモードではDELETED=null、ローカルモードではDELETED=""とNULLのデータがあるので、かならずも文字列の比較をする
                if (dr.Field<string>("ISDELETED") == "False" && dr.Field<long>("DATAFOLDERUSERLEVEL") == 1)
                {
                    dicGrader.Add(dr.Field<string>("DATAFOLDERUSERLICENSECODE"), dr.Field<string>("DATAFOLDERUSERNAME"));
                }
            }
        }

        /// <summary>
        /// Uses the same filter as the license-code version, but the key is the numeric user ID as
        /// text, e.g. 42 becomes "42". A grader value from the package must match that text
        /// exactly.
        /// </summary>
        private void getGraderList_DGRKPP(DataTable userDt, out Dictionary<string, string> dicGrader)
        {
            //採点者一覧取得
            dicGrader = new Dictionary<string, string>();
            foreach (DataRow dr in userDt.Rows)
            {
                //ネットワークモードではDELETED=null、ローカルモードではDELETED=""とNULLのデータがあるので、かならずも文字列の比較をする
                if (dr.Field<string>("ISDELETED") == "False" && dr.Field<long>("DATAFOLDERUSERLEVEL") == 1)
                {
                    dicGrader.Add(dr.Field<long>("DATAFOLDERUSERID").ToString(), dr.Field<string>("DATAFOLDERUSERNAME"));
                }
            }
        }

        /// <summary>
        /// Copies each table's schema with Clone and then copies values column by column into new
        /// rows. The rows in the result are therefore all in the Added state, whatever state the
        /// source rows were in. Only tables are copied; any relations defined on the source DataSet
        /// are not carried over.
        /// </summary>
        private DataSet convDataSet(DataSet dsBackup)
        {
            DataSet dsNew = new DataSet();

            foreach (DataTable dt in dsBackup.Tables)
            {
                DataTable newdt = dt.Clone();
                foreach (DataRow dr in dt.Rows)
                {
                    DataRow newdr = newdt.NewRow();
                    for (int ncol = 0; ncol < dt.Columns.Count; ncol++)
                    {
                        newdr[dt.Columns[ncol].ColumnName] = dr[dt.Columns[ncol].ColumnName];
                    }
                    newdt.Rows.Add(newdr);
                }
                dsNew.Tables.Add(newdt);
            }

            return dsNew;
        }

        #endregion
    }
}
