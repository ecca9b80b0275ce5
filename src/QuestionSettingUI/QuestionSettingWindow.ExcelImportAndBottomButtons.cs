/*
 * Handles the question-setting window's file import, file export, category assignment and the OK
 * and Cancel buttons. On import, the import window collects a table of settings. Positive
 * 'MatchFull' scores in that table are cut at the first comma, and then the table is converted
 * into questionSettingEntity (or, in questionnaire mode, into questionnaireTableItemList) and the
 * grid and totals are rebuilt. On OK, validation and two confirmation checks must all pass, and
 * the save runs only after them. The save then writes the entity, cell resets, question-name type
 * and data-unit options in that order. Grid redraws and total recalculation are deferred through
 * one-shot WinForms timers with a 1 ms interval, which run on the UI thread after pending
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interop;
using Forms = System.Windows.Forms;
using QuestionSettingIF;
using Definition;
using CommonXDAO;
using static Definition.Enums;
using Core;
using Core.Forms;
using DataunitIF;
using ImporterUI;
using DataFolderIF;
using DigiRakuIF;
using Definition.License;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Definition.QuestionSetting;
using DBType = Core.BaseDAO.DBType;




namespace QuestionSettingUI
{
    /// <summary>
    /// QuestionSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class QuestionSettingWindow : System.Windows.Window
    {
        #region ClickEvent
        /// <summary>
        /// Excelインポートボタン押下時に発生するイベントハンドラ。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnImportExcelFile_Click(object sender, RoutedEventArgs e)
        {
            // Import is refused only when both conditions hold: at least one answer sheet has been
            // read and at least one group-owner row exists. Either condition alone lets the import
            // continue.
            if (readSheetCount > 0 && questionSettingEntity.QuestionTableGroupOwner.Rows.Count > 0)
            {
                string message = "解答シートが読み込まれていて、グループ設定がされている場合は、ファイルインポートができません。";
                MessageBox.Show(message, "確認", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            else
            {
                // importAlert, viewFlag and importEntityList are each set differently in the two
                // branches below. They decide which columns the import window asks for and how it
                // behaves.
                ImportFileWindow.ImportAlert importAlert;

                System.Data.DataTable dispTable = null;
                bool viewFlag;
                List<Definition.ImportEntity.ImportItem> importEntityList;

                // In questionnaire mode, the display table is built from
                // questionnaireTableItemList and the view flag is false. The column list is the
                // fixed six-item list from GetImportList_Questionnaire.
                if (isDigiRakuQuestionnaire)
                {
                    // 表示テーブル作成
                    dispTable = questionSettingEntity.DisplayQuestionSettingDt;
                    SetDisplayTable_DigiRakuQuestionnaire(ref dispTable, questionnaireTableItemList);
                    viewFlag = false;
                    importEntityList = GetImportList_Questionnaire();
                    importAlert = ImportFileWindow.ImportAlert.questionnaire;
                }
                else
                {
                    viewFlag = true;
                    // The format dialog is skipped for the three listed application display names.
                    // It is also skipped when the user setting 'DisplaysImportFileFormatSetting'
                    // holds anything other than "1". The default is "1", so an unset value shows
                    // the dialog.
                    if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") != "デジらく採点" &&
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") != "デジらく採点2" &&
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") != "デジらく採点2 普通紙対応版")
                    {
                        if (Core.ConfigControler.GetUserConfigValue("DisplaysImportFileFormatSetting", "1") == "1")
                        {
                            var importFileFormatSetting = new ImportFileFormatSetting(false);
                            importFileFormatSetting.Owner = this;
                            importFileFormatSetting.Icon = Icon;
                            var dialogresult = importFileFormatSetting.ShowDialog();
                            // Closing the format dialog with a false result aborts before the
                            // import window opens, and nothing in the window is changed.
                            if (dialogresult == false)
                            {
                                return;
                            }
                        }
                    }
                    importAlert = ImportFileWindow.ImportAlert.questionSetting;
                    // GetImportList is called with questionSetting here. Its first branch is
                    // therefore taken, and the first column is the display-table question-name
                    // column rather than '大問' or '設問'.
                    importEntityList = GetImportList(importAlert);
                }

                // Holds a copy of the scorer table (only when withScorer is true) plus the fixed
                // table of reserved title names. Both tables are handed to the import window as
                // one DataSet.
                DataSet unusableTitleNameDs = new DataSet();
                if (withScorer == true)
                {
                    unusableTitleNameDs.Tables.Add(((QuestionSettingEntityWithScorer)questionSettingEntity).ScorerDt.Copy());
                }
                unusableTitleNameDs.Tables.Add(GetUnusableTitleNameTable());

                // The read-sheet count and the group-display flag are copied onto the import
                // window before ShowDialog, so the dialog sees this window's current state.
                ImportFileWindow qsIw = new
                    ImportFileWindow(importEntityList, false, true, true, viewFlag, ImportFileWindow.ImportFileType.excel, isFrameLess, importAlert, sheetInfoEntity, sheetType, unusableTitleNameDs, addCategoryFlag, null);
                qsIw.Owner = this;
                qsIw.Icon = this.Icon;
                qsIw.readSheetCount = this.readSheetCount;
                qsIw.isDisplayReadSheetNotGroup = this.isDisplayReadSheetNotGroup;
                var result = qsIw.ShowDialog();

                // The settings change only when the dialog returns true and it produced an
                // importEntity. A cancelled dialog falls straight through to the dispose and the
                // timer start below.
                if (result == true)
                {
                    if (qsIw.importEntity != null)
                    {
                        // maxDisplayIndex is reset to 0 before the imported rows replace the grid
                        // contents.
                        maxDisplayIndex = 0;

                        System.Data.DataTable dt = qsIw.importDt;

                        // specialScoringPointChanged edits the imported table in place. The table
                        // it returns is the same instance as qsIw.importDt.
                        System.Data.DataTable scoringPointChangedDt = specialScoringPointChanged(dt);

                        if (isDigiRakuQuestionnaire)
                        {
                            QuestionSettingManager.ConvertFileContentsToQuestionnaireTableItems(scoringPointChangedDt, questionnaireTableItemList);
                        }
                        else
                        {
                            // Names are rewritten only when the question-name-type combo has a
                            // selection and the sheet's first 'questionNameType' option value is
                            // "1". In that case, every '設問' value containing "_" is converted in
                            // the table before the table is turned into settings.
                            if (cmbQuestionNameType.SelectedIndex >= 0)
                            {
                                System.Data.DataRow sheet = this.sheetInfoEntity.GetSheet(this.sheetType);
                                long id = sheet.Field<Int64>("ID");
                                string[] val = this.sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, (int)id, "questionNameType");
                                if (val.Length > 0 && val[0] == "1")
                                {
                                    foreach (DataRow dr in scoringPointChangedDt.Rows)
                                    {
                                        string questionName = dr["設問"].ToString();
                                        // カタカナのままだとうまく変換できないのでとりあえず変換する
                                        if (questionName.Contains("_"))
                                        {
                                            questionName = QuestionNameConverter.ConvertQuestionNameKatakanaToNumber(questionName);
                                            dr["設問"] = questionName;
                                        }
                                    }
                                }
                            }
                            // 加点減点が変更した場合に画質情報を削除して、採点状態に戻す(外部ファイル読込時)
                            if (readSheetCount > 0)
                            {
                                // When sheets have been read, each question whose
                                // addition/deduction method differs from the current entity is
                                // returned by ID. The message lists each one by its '設問' name from
                                // the display table, one per line.
                                List<long> diffIdList = QuestionSettingManager.CheckDiffPointAdditionDeduction(scoringPointChangedDt, questionSettingEntity);
                                if (diffIdList.Count > 0)
                                {
                                    string applicationDisplayName = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
                                    string message = "加点・減点方式の変更を行うと未採点の状態になります。\n下記の設問が未採点になりますがよろしいですか？";

                                    foreach (long quesID in diffIdList)
                                    {
                                        message += "\n";
                                        message += questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().First(r => Convert.ToInt64(r["QUESTIONID"]) == quesID).Field<string>("設問");
                                    }
                                    if (MessageBox.Show(message, applicationDisplayName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes)
                                        == MessageBoxResult.No)
                                    {
                                        // Answering No leaves the entity, the grid and
                                        // deleteCellValueQuestionIdList unchanged, and isEdited is
                                        // not set.
                                        return;
                                    }
                                }

                                // The IDs are kept for ClearCellValue during the save. The list
                                // may be empty. Each import appends to the list, so repeated
                                // imports can add the same ID more than once.
                                this.deleteCellValueQuestionIdList.AddRange(diffIdList);
                            }

                            // The converted settings are written into questionSettingEntity by
                            // reference, together with the title table produced by the import
                            // window.
                            QuestionSettingManager.ConvertFileContentsToQuestionSetting(this.sheetInfoEntity, this.sheetType, scoringPointChangedDt, ref questionSettingEntity, qsIw.titleDt);
                            // Setting DataContext to null first makes the grid rebind, even though
                            // the same table instance is assigned again.
                            dataGrid.DataContext = null;
                            dataGrid.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
                            dataGrid.UpdateLayout();
                            //セルの再描画
                            DrawingDataGrid();
                            ScrollViewer scrollViewer = GetScrollViewer(dataGrid);
                            scrollViewer.UpdateLayout();

                            //オブジェクト生成後にコントロールの表示を設定する。採点タイプと表示するコントロールがマップされている想定。
                            SetAllScoringTypeControl();
                            // hasUserHandle is false only while the category combo is rebound and
                            // its index is reset, and it is set back right after. If the combo has
                            // no items, its index stays -1.
                            hasUserHandle = false;
                            cmbCategoryGroup.DataContext = null;
                            cmbCategoryGroup.DataContext = questionSettingEntity.QuestionCategoryDt;
                            if (cmbCategoryGroup.Items.Count > 0) //設問名種類のコンボボックスをセットした後にしないと-1のままスタートする
                            {
                                cmbCategoryGroup.SelectedIndex = 0;
                            }
                            hasUserHandle = true;
                            UpdateCmbCategoryItemDataContext();
                            //記述の場合、項目名称と計のセルが削除の場合があるので再作成
                            UpdateDataGridCategoryItemScoreList();
                            // The total is first taken from the entity's recalculated
                            // PointAllocation. When ucSelectQuestion exists and getScore returns a
                            // non-empty string, that string replaces the total instead.
                            questionSettingEntity.ResetPointAllocation();
                            tbxSumScore.Text = questionSettingEntity.PointAllocation.ToString();

                            if (ucSelectQuestion != null)
                            {
                                ucSelectQuestion.SetScore(questionSettingEntity);
                                ucSelectQuestion.CheckIsBigQuestionChoice();
                                string score = ucSelectQuestion.getScore();
                                if (score != "")
                                {
                                    tbxSumScore.Text = score;
                                }
                            }

                            SetQuestionNameType();
                        }
                        // isEdited is set in both modes after an accepted import.
                        // CheckConvertPreScorerTable later requires it before it compares against
                        // the defaults.
                        isEdited = true;
                    }
                }

                unusableTitleNameDs.Dispose();
                // Reached after both accepted and cancelled imports. It schedules
                // updateTimer_Tick, which repeats the redraw and the total calculation once the
                // queued UI messages have been processed.
                UpdateTimerStart();
            }
        }

        /// <summary>
        /// 配点取一致（updateTimer_Tick）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each UpdateTimerStart produce exactly one tick.
            updateTimer.Stop();

            DrawingDataGrid();
            SetAllScoringTypeControl();
            questionSettingEntity.ResetPointAllocation();

            tbxSumScore.Text = questionSettingEntity.PointAllocation.ToString();

            if (ucSelectQuestion != null)
            {
                ucSelectQuestion.SetScore(questionSettingEntity);
                ucSelectQuestion.CheckIsBigQuestionChoice();
                string score = ucSelectQuestion.getScore();
                if (score != "")
                {
                    tbxSumScore.Text = score;
                }
            }
        }

        /// <summary>
        /// インポートの配点部分に小数点があるかどうかをチェック
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public System.Data.DataTable specialScoringPointChanged(System.Data.DataTable dt)
        {
            // For each row, every column is scanned for '採点タイプ'. In 'MatchFull' rows, the column
            // immediately before it is treated as the score and replaced. Rows of any other
            // scoring type are left unchanged.
            foreach (System.Data.DataRow row in dt.Rows)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (dt.Columns[i].ColumnName == "採点タイプ")
                    {
                        ImportScoringTypeConverter isc = new ImportScoringTypeConverter();
                        QuestionSettingEntity.ScoringTypeEnum scoringType = isc.ConvertToScoringTypeEnum(row[i].ToString());
                        switch (scoringType)
                        {
                            case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                                row[i - 1] = deleteScorePointsAfterComma(row[i-1].ToString());
                                break;
                        }
                    } 
                }
            }
            return dt;
        }

        /// <summary>
        /// 配点部分の小数点以下の部分を消して文字列で返す
        /// </summary>
        /// <param name="scoreText"></param>
        /// <returns></returns>
        public string deleteScorePointsAfterComma(string scoreText)
        {
            // Worked cases: "5" parses as 5, which is above zero and has no comma, so "5" is
            // returned. "0" and "-2" return "0". "" and "abc" fail to parse and return "0".
            double scoreNum;
            string resultScore = scoreText;

            if (double.TryParse(scoreText, out scoreNum))
            {
                if (scoreNum > 0)
                {
                    // For a parsed value above zero, everything from the first comma on is
                    // dropped. When the text has no comma it is returned as is.
                    int indexScore = scoreText.IndexOf(",");
                    if (indexScore != -1)
                    {
                        resultScore = scoreText.Substring(0, indexScore);
                    }
                }                 
                else
                {
                    resultScore = "0";
                }
            }
            else
            {
                resultScore = "0";
            }

            return resultScore;
        }

        #endregion

        /// <summary>
        /// UpdateTimerをスタートさせるためのメソッド。
        /// </summary>
        private void UpdateTimerStart() {
            // The timer is created lazily, so its Tick handler is attached exactly once, however
            // often this method runs.
            InitializeUpdateTimer();
            lock (updateTimerLock) {
                // Stopping before Start makes a countdown that is already running begin again
                // rather than continue.
                if (updateTimer.Enabled) {
                    updateTimer.Stop();
                }
                updateTimer.Start();
            }
        }
        /// <summary>
        /// updateTimerの初期化
        /// </summary>
        private void InitializeUpdateTimer() {
            lock(updateTimerLock) {
                if(updateTimer == null) {
                    // A Forms.Timer raises Tick on the UI thread through the message loop, so the
                    // handler can touch WPF controls. The 1 ms interval makes it fire at the first
                    // chance after the pending messages.
                    updateTimer = new System.Windows.Forms.Timer();
                    updateTimer.Tick += updateTimer_Tick;
                    updateTimer.Interval = 1;
                }
            }
        }
        #region 共通

        /// <summary>
        /// 設問名で利用しない名称テーブルの作成
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataTable GetUnusableTitleNameTable()
        {
            // A new table is built on every call. It has one 'titleName' column and eleven fixed
            // names, including '設問' both with and without a space in the middle.
            System.Data.DataTable dtUnusableTitleName = new System.Data.DataTable();
            dtUnusableTitleName.TableName = "unusableTitleName";
            dtUnusableTitleName.Columns.Add("titleName", typeof(string));
            string[] titleNames = new string[] { "設問", "正解", "配点", "減点", "採点者", "設 問", "グループ設定", "選択肢", "QUESTIONID", "PARENTID", "採点タイプ" };
            foreach (string _titleName in titleNames)
            {
                System.Data.DataRow dr = dtUnusableTitleName.NewRow();
                dr["titleName"] = _titleName;
                dtUnusableTitleName.Rows.Add(dr);
            }
            return dtUnusableTitleName;
        }

        /// <summary>
        /// インポート時に必要な情報を生成する
        /// </summary>
        /// <returns></returns>
        private List<Definition.ImportEntity.ImportItem> GetImportList(ImportFileWindow.ImportAlert importAlert)
        {
            List<Definition.ImportEntity.ImportItem> importList = new List<Definition.ImportEntity.ImportItem>();
            // The questionSetting and questionnaire alerts start the list with the display-table
            // question-name column. Any other alert starts with '設問', preceded by '大問' only when
            // ucSelectQuestion exists.
            if (importAlert == ImportFileWindow.ImportAlert.questionSetting || importAlert == ImportFileWindow.ImportAlert.questionnaire)
            {
                importList.Add(SetImportItem(QuestionSettingEntity.GetColumnName_displayTable_QuestionName(), "", true, true));
            }
            else
            {
                if (ucSelectQuestion != null)
                {
                    importList.Add(SetImportItem("大問", "", true, true));
                }
                importList.Add(SetImportItem("設問", "", true, true));
            }

            // The correct-answer, score and scoring-type columns are always requested, and each
            // one is locked and a key.
            importList.Add(SetImportItem(QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer(), "", true, true));
            importList.Add(SetImportItem(QuestionSettingEntity.GetColumnName_displayTable_Score(), "", true, true));
            importList.Add(SetImportItem(QuestionSettingEntity.GetColumnName_displayTable_ScoringType(), "", true, true));

            //デジらくプレスキャン期待値のインポート時、採点者の項目がなければ項目自体を不要と判断し、採点者をインポート項目から外す。

            if (withScorer == true)
            {
                // The scorer column is added only when the entity has scorers and at least one row
                // holds a non-blank scorer. If every row is blank, or the table has no rows, All
                // returns true and the column is omitted.
                bool isAllEmpty = questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().All(row => string.IsNullOrWhiteSpace(row[QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer()]?.ToString()));
                if (!isAllEmpty)
                {
                    importList.Add(SetImportItem(QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer(), "", true, false));
                }
            }

            // Each category that is not deleted adds an unlocked, non-key item named after the
            // category.
            foreach (DataRow row in questionSettingEntity.QuestionCategoryDt.Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    importList.Add(SetImportItem(row[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString(), "", false, false));
                }
            }
            // The group-setting column is requested only when isDisplayReadSheetNotGroup is false.
            if (!isDisplayReadSheetNotGroup)
            {
                importList.Add(SetImportItem(QuestionSettingEntity.GetColumnName_displayTable_GroupSetting(), "", true, false));
            }

            return importList;
        }

        /// <summary>
        /// インポート時に必要な情報を生成する(デジらくアンケート用)
        /// </summary>
        /// <returns></returns>
        private List<Definition.ImportEntity.ImportItem> GetImportList_Questionnaire()
        {
            // The questionnaire list is fixed at six columns, and each one is locked and a key.
            List<Definition.ImportEntity.ImportItem> importList = new List<Definition.ImportEntity.ImportItem>();
            importList.Add(SetImportItem("設問", "", true, true));
            importList.Add(SetImportItem("タイプ", "", true, true));
            importList.Add(SetImportItem("無回答をエラーにする", "", true, true));
            importList.Add(SetImportItem("選択数下限", "", true, true));
            importList.Add(SetImportItem("選択数上限", "", true, true));
            importList.Add(SetImportItem("文字種類", "", true, true));
            return importList;
        }

        /// <summary>
        /// インポートで必要な情報作成
        /// </summary>
        /// <param name="head"></param>
        /// <param name="format"></param>
        /// <param name="locked"></param>
        /// <param name="isKey"></param>
        /// <returns></returns>
        private Definition.ImportEntity.ImportItem SetImportItem(string head, string format, bool locked, bool isKey)
        {
            // Digit checks, duplicate checks and zero padding are all turned off, and the target
            // column is left empty. checkFormat is assigned only for a non-empty format. Every
            // caller shown passes "", so it is never assigned here.
            Definition.ImportEntity.ImportItem importItem = new Definition.ImportEntity.ImportItem();
            importItem.importItemName = head;
            importItem.lockedImportItemName = locked;
            importItem.targetColumnName = "";
            importItem.checkDigit = false;
            importItem.minimumDigit = 0;
            importItem.maximumDigit = 0;
            if (format.Length > 0)
            {
                importItem.checkFormat = true;
            }
            importItem.format = format;
            importItem.checkDuplication = false;
            importItem.insert0 = false;
            importItem.key = isKey;
            return importItem;
        }
        #endregion

        #region 下部ボタン

        /// <summary>
        /// ボタンOKイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false result means a check failed or the user declined a confirmation, and the
                // window stays open with nothing else changed.
                if (!saveQuestionSetting())
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under 'Log' in RootSaveDirectoryPath, or under 'Log' on
                // the Desktop when that folder is unset or missing. The error text depends on the
                // mode, and the window stays open.
                string folderPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (folderPath == null || !System.IO.Directory.Exists(folderPath))
                {
                    folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                folderPath = Path.Combine(folderPath, "Log");
                OutputException.OutputExceptionFile(ex, folderPath, true);
                if (isDigiRakuQuestionnaire)
                {
                    ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "設問設定の登録に失敗しました。", ex.ToString());
                }
                else
                {
                    ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "正解配点の登録に失敗しました。", ex.ToString());
                }                
                return;                
            }
            // Only a successful save reaches this point. The edit flag, and in questionnaire mode
            // the item change flags, are cleared before closing.
            isEdited = false;
            if (isDigiRakuQuestionnaire)
            {
                QuestionnaireTableItem.ClearChangesFlag(questionnaireTableItemList);
            }
            this.Close();
        }

        /// <summary>
        /// 設問設定情報保存
        /// </summary>
        /// <param name="bMenuItemExportEntry"></param>
        /// <returns></returns>
        private bool saveQuestionSetting(bool bMenuItemExportEntry = false)
        {
            // The questionnaire path only validates and saves. The scorer and scanned-cell checks
            // below apply only to the scoring settings.
            if (isDigiRakuQuestionnaire)
            {
                //入力チェック
                if (!QuestionSettingManager.CheckRegisterableEntity_Questionnaire(questionnaireTableItemList))
                {
                    return false;
                }
                // 設定保存
                QuestionSettingManager.SaveQuestionSetting_forQuestionnaire(ref questionSettingEntity, questionnaireTableItemList, false, parentId, bMenuItemExportEntry);
            }
            else
            {
                // The pending cell edit is committed first so that the value being typed is
                // checked, compared with the defaults and included in the save.
                dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                //入力チェック
                if (!QuestionSettingManager.CheckRegisterableEntity(questionSettingEntity.DisplayQuestionSettingDt, questionSettingEntity)) { return false; }
                //設問設定情報
                if (!CheckConvertPreScorerTable()) { return false; }
                //設問設定情報(外部ファイル読込時)
                if (!CheckChangesDigitalScoringQuestionData()) { return false; }
                // Reached only after all three checks pass. Those checks may already have written
                // to the database (converting or deleting pre-scorer settings, resetting scanned
                // cells) before this save runs.
                QuestionSettingManager.SaveQuestionSetting(ref questionSettingEntity, parentId, bMenuItemExportEntry);

                // 値を0に変更して次回訂正分を保存しない (外部ファイル読込時)
                ClearCellValue();

                // After the settings are saved, the question-name type is stored and the data-unit
                // options are added or edited.
                SaveQuestionNameType();

                DataunitManager.AddAndEditOption(dataunitDs, ref dataunitEntity);

                // When ucSelectQuestion exists, the 'perfectScore' option is set to the current
                // text of tbxSumScore, which is not recalculated here, and the data unit is edited
                // a second time.
                if (ucSelectQuestion != null)
                {
                    ucSelectQuestion.SetScore(questionSettingEntity);
                    ucSelectQuestion.CheckIsBigQuestionChoice();
                    foreach (DataRow dr in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                    {
                        if ((string)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()] == "perfectScore")
                        {
                            dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = tbxSumScore.Text;
                        }
                    }
                    DataunitManager.EditDataunit(dataunitDs, ref dataunitEntity);
                }
            }
            // saved becomes true only on the successful path of either mode.
            saved = true;
            return true;
        }
        /// <summary>
        /// 加点・減点にて、加点時に減点部分に入力された値がある場合は「, 」をつけてインポートしてくるので、
        /// 逆に減点から加点に変わった場合は加点のデータがインポートされて、変な値が残っているので画質情報削除
        /// 設問設定に入っている情報と異なるかチェック。異なる場合に更新メッセージを出して、読込シートがある場合は画質情報を削除する
        /// </summary>
        /// <returns></returns>
        private bool CheckChangesDigitalScoringQuestionData()
        {
            // The check runs only when sheets have been read. It gets the names of questions whose
            // correct answer or scoring type differs from the defaults captured earlier.
            if (readSheetCount > 0)
            {
                List<string> changedQuestionNameList = questionSettingEntity.CheckChangesDigitalScoringQuestionData(defaultDisplayQuestionSettingDt, defaultScoringCriteriaDtList);
                if (changedQuestionNameList.Count > 0)
                {
                    string questions = "";
                    foreach (string questionName in changedQuestionNameList)
                    {
                        questions += $"\r\n{questionName}";
                    }
                    Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show("記述採点の設問の正解または採点タイプが変更されました。\r\n以下の設問を未採点に変更してもよろしいでしょうか。" + questions, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), Forms.MessageBoxButtons.YesNo, Forms.MessageBoxIcon.Exclamation);
                    switch (dr)
                    {
                        case System.Windows.Forms.DialogResult.Yes:
                            // On Yes, each changed question's scanned cell is updated and then its
                            // individual cell values are removed. This happens through one SQLite
                            // Question object that is disposed after the loop.
                            using (Question question = new Question(questionSettingEntity.ConnectionString, DBType.SQLite))
                            {
                                foreach(string questionStr in changedQuestionNameList)
                                {
                                    QuestionSettingEntity.updateScannedDataCell(question, parentId, questionStr);
                                    QuestionSettingEntity.RemoveIndividualCellValue(question, parentId, questionStr);
                                }
                            }
                            break;
                        // Declining returns false, which stops saveQuestionSetting before anything
                        // is saved.
                        case System.Windows.Forms.DialogResult.No:
                        case System.Windows.Forms.DialogResult.Cancel:
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 採点者テーブルにデータがあるかチェック。
        /// データがあって読込済みシートがなければ採点者削除。
        /// 読込済みシートがあれば採点者が持っているデータを
        /// 設問設定に入っている情報に修正して採点者テーブルから削除する。
        /// </summary>
        /// <returns></returns>
        private bool CheckConvertPreScorerTable()
        {
            // In questionnaire mode, the item change flags decide. Otherwise both isEdited and a
            // real difference from the defaults are needed, so an edit that restores the defaults
            // gives false and skips the scorer handling.
            var isEdit = false;
            if (isDigiRakuQuestionnaire)
            {
                isEdit = QuestionnaireTableItem.CheckChangesData(questionnaireTableItemList);
            }
            else
            {
                isEdit = isEdited && questionSettingEntity.CheckChangesData(defaultDisplayQuestionSettingDt, defaultScoringCriteriaDtList);
            }
            if (isEdit == true)
            {
                // With sheets already read, existing pre-scorer rows are converted into the scorer
                // settings using the current entity, and then deleted, without asking.
                if (readSheetCount > 0)
                {
                    using (ScorerDAO scorerDao = new ScorerDAO(connectionString))
                    {

                        System.Data.DataTable preScorerTableDt = scorerDao.GetPreScorerTable(this.parentId.ToString());
                            if (preScorerTableDt.Rows.Count > 0)
                            {
                                // The working state is set to 'questionSetting' before the
                                // conversion, and set back to 'waitingMainWindow' after the
                                // pre-scorer rows are deleted.
                                DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(this.connectionString, DBType.SQLite, License.GetLicense(), WorkingState.questionSetting, this.parentId);
                                DigiRakuIF.ScorerIF scorerIF = new DigiRakuIF.ScorerIF(this.connectionString, this.parentId);
                                DataTable preScoringTableConvert = scorerIF.PreScorerSettingConvertToScorerSetting(this.questionSettingEntity);
                                scorerIF.UpdateData(preScoringTableConvert, null);
                                scorerDao.DeletePreScorerTableDataUnitID(this.parentId);
                                DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(this.connectionString, DBType.SQLite, License.GetLicense(), WorkingState.waitingMainWindow, this.parentId);
                            }
                        scorerDao.Dispose();
                    }
                }
                else
                {
                    // With no sheets read, an existing pre-scorer setting can only be discarded.
                    // Yes deletes it and lets the save continue, and No aborts the save.
                    using (ScorerDAO scorerDao = new ScorerDAO(connectionString))
                    {
                        if (scorerDao.CheckPreScorerSetting(this.parentId))
                        {
                            Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show("正解配点が変更されています。\r\n採点者設定を削除してもよろしいでしょうか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), Forms.MessageBoxButtons.YesNo, Forms.MessageBoxIcon.Exclamation);
                            switch (dr)
                            {
                                case System.Windows.Forms.DialogResult.Yes:
                                    scorerDao.DeletePreScorerTableDataUnitID(this.parentId);
                                    scorerDao.Dispose();
                                    return true;
                                case System.Windows.Forms.DialogResult.No:
                                    scorerDao.Dispose();
                                    return false;
                            }
                        }
                    }
                }
            }
            return true; ;

        }

        /// <summary>
        /// ボタンCancelイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// ボタンシステム設定イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSettingCategory_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no category is selected or the selected category's name is
            // empty.
            if (cmbCategoryGroup.SelectedItem == null) return;
            string sColumnName = (cmbCategoryGroup.SelectedItem as System.Data.DataRowView)["QUESTIONCATEGORYNAME"].ToString();
            if (cmbCategoryGroup.Items.Count == 0 || sColumnName.Length == 0) return;

            // The combo indexes are used directly as row indexes of the display table. If the
            // start index is after the end index they are swapped: start 5 and end 2 update rows 2
            // to 5.
            int iSIndex = cmbStartRange2.SelectedIndex;
            int iEIndex = cmbEndRange2.SelectedIndex;

            if (iSIndex > iEIndex)
            {
                iSIndex = cmbEndRange2.SelectedIndex;
                iEIndex = cmbStartRange2.SelectedIndex;
            }

            string sText = cmbCategoryName.Text.Trim();

            for (int i = iSIndex; i <= iEIndex; i++)
            {
                /* 採点タイプが項目名称時は対象外として処理しないようにする */
                QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum),questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                // Rows whose scoring type is 'markScoreAdd' keep their category cell.
                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.markScoreAdd || scoringType == QuestionSettingEntity.ScoringTypeEnum.markScoreAdd) continue;

                // Empty text writes "" into the category cells, which clears them over the range.
                questionSettingEntity.DisplayQuestionSettingDt.Rows[i][sColumnName] = sText;
            }

            // A master item is added only for non-empty text that is not already in the item list.
            // It gets ID 0 and the next order number: with 3 existing items, its order is 4.
            if (sText != "")
            {
               bool isExist= false;
                foreach (System.Data.DataRow dr in cmbCategoryItemDataContext.Rows)
                {
                    if (dr["QUESTIONCATEGORYITEMNAME"].ToString() == sText)
                    {
                        isExist = true;
                        break;
                    }
                }
                if (!isExist)
                {
                    long cId = long.Parse((cmbCategoryGroup.SelectedValue as System.Data.DataRowView)["QUESTIONCATEGORYID"].ToString());
                    string cName = (cmbCategoryGroup.SelectedValue as System.Data.DataRowView)["QUESTIONCATEGORYNAME"].ToString();
                    System.Data.DataRow newRow = questionSettingEntity.QuestionCategoryItemMaster.NewRow();
                    newRow["QUESTIONCATEGORYITEMMASTERID"] = 0;
                    newRow["PARENTID"] = questionSettingEntity.ParentID;
                    newRow["QUESTIONCATEGORYID"] = cId;
                    newRow["QUESTIONCATEGORYNAME"] = cName;
                    newRow["QUESTIONCATEGORYITEMNAME"] = sText;
                    newRow["QUESTIONCATEGORYITEMORDER"] = cmbCategoryItemDataContext.Rows.Count + 1;
                    questionSettingEntity.QuestionCategoryItemMaster.Rows.Add(newRow);
                    UpdateCmbCategoryItemDataContext();
                }
            }

            // The per-item score list is rebuilt and the window is marked as edited, even when no
            // row changed.
            UpdateDataGridCategoryItemScoreList();
            isEdited = true;
        }

        /// <summary>
        /// 正解配点export
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExportExcelFile_Click(object sender, RoutedEventArgs e)
        {
            // The starting folder is the last export folder when it exists, and the user's
            // Documents folder otherwise.
            string initialDirectory = Core.ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
            if (initialDirectory == null || initialDirectory.Length == 0 || !System.IO.Directory.Exists(initialDirectory))
            {
                initialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            var dlg = new Microsoft.Win32.SaveFileDialog();

            //出力するエクセルファイルのデフォルトファイル名を採点固有IDを入れる
            if (isDigiRakuQuestionnaire)
            {
                // The default file name has a mode-dependent prefix followed by the data unit's
                // name.
                dlg.FileName = $"設問設定_{DataunitEntity.GetDataunitName(parentId, connectionString, DBType.SQLite)}.xlsx";
            }
            else
            {
                dlg.FileName = $"正解配点_{DataunitEntity.GetDataunitName(parentId, connectionString, DBType.SQLite)}.xlsx";
            }
            // ファイル名に採点固有IDに"[]"があれば置換する
            dlg.FileName = dlg.FileName.Replace("[", "(");
            // Square brackets in the default name become parentheses, so a data unit named "A[1]"
            // gives "正解配点_A(1).xlsx". A folder chosen in the dialog can still contain brackets and
            // is rejected below.
            dlg.FileName = dlg.FileName.Replace("]", ")");

            dlg.InitialDirectory = initialDirectory;
            dlg.Filter = "Excelブック(*.xlsx)|*.xlsx|CSVファイル(*.csv)|*.csv";
            dlg.FilterIndex = 0;
            dlg.Title = "名前を付けて保存";
            dlg.RestoreDirectory = true;
            dlg.AddExtension = true;

            // ShowDialog returns true only when the user confirms a file name.
            bool? isResult = dlg.ShowDialog();

            if (isResult == true)
            {
                try
                {
                    string extension = Path.GetExtension(dlg.FileName);
                    // Only the '.xlsx' and '.csv' extensions are accepted. Any other extension
                    // shows a message and cancels the export.
                    if (extension == ".xlsx" || extension == ".csv")
                    {
                        // This check covers the full chosen path, which includes the folder, not
                        // only the default name set above.
                        if (dlg.FileName.Contains("[") || dlg.FileName.Contains("]"))
                        {
                            MessageBox.Show($"ファイルを出力できません。{Environment.NewLine}指定したフォルダパスに次の文字は使用しないでください{Environment.NewLine}[]", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        if (isDigiRakuQuestionnaire)
                        {
                            QuestionSettingManager.OutputFile_Questionnaire(questionnaireTableItemList, dlg.FileName);
                        }
                        else
                        {
                            // テーブル名がQUESTIONNAME_Q/テーブル設定：呼出し条件が読込済みシートのシートタイプ名一致の場合のみ設問名種類を出力する
                            int questionTypeIndex = -1;
                            // questionTypeIndex stays -1 unless the sheet's first
                            // 'questionNameType' option value is "1". In that case the combo's
                            // current index is passed to OutputFile.
                            System.Data.DataRow sheet = this.sheetInfoEntity.GetSheet(this.sheetType);
                            long id = sheet.Field<Int64>("ID");
                            string[] val = this.sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, (int)id, "questionNameType");
                            if (val.Length > 0 && val[0] == "1")
                            {
                                questionTypeIndex = cmbQuestionNameType.SelectedIndex;
                            }
                            QuestionSettingManager.OutputFile(ref questionSettingEntity, dlg.FileName, questionTypeIndex);
                        }
                        // The chosen folder is remembered as 'OutputDirectoryPath', so the next
                        // export starts there.
                        FileInfo fi = new FileInfo(dlg.FileName);
                        ConfigControler.SetUserConfigValue("OutputDirectoryPath", fi.Directory.ToString());
                        Core.Forms.OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。", "正解配点", Path.GetDirectoryName(dlg.FileName), this, dlg.FileName);

                    }
                    else
                    {
                        MessageBox.Show($"拡張子が正しくありません。{Environment.NewLine}.xlsx　か　.csv を指定してください。{Environment.NewLine}ファイルエクスポートをキャンセルします。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                catch (FilePathContainsBlanketException ex)
                {
                    // Bracket-path, IO and overwrite exceptions only show their message. Any other
                    // exception is also logged, following the same folder fallback as the OK
                    // button.
                    MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (FileOverwriteException ex)
                {
                    MessageBox.Show(ex.Message + "\r\n対象のファイルを閉じてから、もう一度お試ししてください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex)
                {
                    string folderPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (folderPath == null || !System.IO.Directory.Exists(folderPath))
                    {
                        folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    }
                    folderPath = Path.Combine(folderPath, "Log");
                    OutputException.OutputExceptionFile(ex, folderPath, true);
                    ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "正解配点出力に失敗しました。", ex.ToString());
                }
            }
        }

        #endregion

        /// <summary>
        /// データグリッド左クリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        { 
            // Each click creates a new timer and replaces the field. The 1 ms interval defers the
            // redraw until the click has finished being processed.
            dispatcherTimer = new Forms.Timer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = 1;
            dispatcherTimer.Start();
        }
        /// <summary>
        /// タイマーティック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the redraw happen once per click.
            dispatcherTimer.Stop();
            //セルの再描画(選択-記述採点 項目名称、プレスキャン時の画像表示)
            DrawingDataGrid();
        }

        /// <summary>
        /// グリッド行生成イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }
    }
}
