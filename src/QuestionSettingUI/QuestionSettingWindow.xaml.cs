/*
 * Builds and runs the window where question settings (answers, point allocation, categories,
 * optional scorers) are edited for one parent record. Both constructors store the connection,
 * parentId, sheet info and dataunit data, count the read sheets and create questionSettingEntity.
 * The longer constructor also builds a QuestionSettingWindowModel and, if no settings are
 * registered yet, seeds a default category with three items. Window_Loaded then binds the entity's
 * tables to the grid and combo boxes and adds the optional big-question and scorer controls to
 * stackpanel. It also switches the layout for questionnaire mode and keeps untouched copies of the
 * display and scoring-criteria tables. hasUserHandle becomes true only once loading finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonReaderBL;
using CommonReaderUI;
using CommonSettingIF;
using CommonXDAO;
using Core;
using QuestionSettingIF;
using ImporterUI;
using Microsoft.Win32;
using static Definition.Enums;
using Definition.QuestionSetting;
using Definition;
using Microsoft.VisualBasic.Devices;
using System.Windows.Interop;

namespace QuestionSettingUI
{
    using Attribute = Definition.Enums.Attribute;
    using Color = System.Windows.Media.Color;
    using DataGrid = System.Windows.Controls.DataGrid;
    using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
    using TextBox = System.Windows.Controls.TextBox;
    using Timer = System.Threading.Timer;

    /// <summary>
    /// QuestionSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class QuestionSettingWindow : Window
    {
        /// <summary>
        /// Set only by the longer constructor; a window built with the shorter one keeps false.
        /// </summary>
        bool isFrameLess = false;
        /// <summary>
        /// Filled in Window_Loaded by GetAllaMarkList from the display table, after the grid is
        /// bound.
        /// </summary>
        ObservableCollection<string> AllaMarkList;
        String connectionString = null;
        QuestionSettingEntity questionSettingEntity = null;
        SheetInfoEntity sheetInfoEntity = null;
        String sheetType = null;
        DataunitEntity dataunitEntity = null;
        DataSet dataunitDs = null;
        /// <summary>
        /// Stays -1 until a constructor runs; it is then the key for every entity, category and
        /// read-sheet query.
        /// </summary>
        Int64 parentId = -1;
        System.Windows.Forms.Timer dispatcherTimer = null;
        System.Windows.Forms.Timer updateTimer = null;
        ScoringType scoringType = null;
        /// <summary>
        /// ソート項目を変更するときに使用
        /// </summary>
        DataTable cmbCategoryItemDataContext = null;
        /// <summary>
        /// 場合により、採点者にも変更する
        /// </summary>
        public bool isEdited = false;
        /// <summary>
        /// 採点者にも変更する場合に使用(変更なしの場合)
        /// </summary>
        DataTable defaultDisplayQuestionSettingDt = null;
        /// <summary>
        /// 採点者にも変更する場合に使用(変更なしの場合)
        /// </summary>
        List<DataTable> defaultScoringCriteriaDtList = null;
        /// <summary>
        /// Starts at 0 and is raised once in Window_Loaded when withScorer is set, so it ends as 1
        /// with scorers and 0 without.
        /// </summary>
        int maxDisplayIndex = 0;
        /// <summary>
        /// Fallback of 4 is used only if Window_Loaded finds no grid column whose header text is
        /// 採点者; otherwise it holds that column's index.
        /// </summary>
        int scorerColIndex = 4;
        int selectedIndex = 0;
        /// <summary>
        /// Bound as ItemsSource of dataGridCategoryItemScoreList in the longer constructor, so
        /// Clear and Add in UpdateDataGridCategoryItemScoreList show in that grid at once.
        /// </summary>
        ObservableCollection<CategoryItemData> categoryItemScoreList = new ObservableCollection<CategoryItemData>() { };
        int readSheetCount;
        /// <summary>
        /// Created empty by both constructors, so it is never null after construction.
        /// </summary>
        List<Int64> deleteCellValueQuestionIdList = null;
        bool withScorer = false;
        /// <summary>
        /// Built only by the longer constructor; with the shorter one it stays null.
        /// </summary>
        QuestionSettingWindowModel windowModel = null;
        /// <summary>
        /// Created only when the sheet has bigQuestion option values; otherwise null, which
        /// Window_Loaded checks before changing its height.
        /// </summary>
        UcBigQuestion ucSelectQuestion;
        private string customSheetDirectoryPath;
        /// <summary>
        /// False during construction and while Window_Loaded sets combo selections; set to true as
        /// the last step of Window_Loaded.
        /// </summary>
        bool hasUserHandle = false;
        private string testName = null;
        private DataTable groupSettingCopy = null;
        const string ZIP_ENCODE_NAME = "utf-8";
        /// <summary>
        /// Defaults to true. The longer constructor replaces it with its AddCategoryFlag argument
        /// and also enables or disables grbCategory with the same value.
        /// </summary>
        bool addCategoryFlag = true;
        UcScorerSetting ucScorerSetting;
        public bool saved;
        bool isDisplayReadSheetNotGroup = false;

        /// <summary>
        /// Chooses the questionnaire layout in Window_Loaded: list grid shown, score and category
        /// panels collapsed, and different title and button text.
        /// </summary>
        private bool isDigiRakuQuestionnaire;

        //アンケート設定対象のリスト
        private List<QuestionnaireTableItem> questionnaireTableItemList;

        //読取設定画面への接続文字列格納用
        private string connStringReadSetting;

        //読取設定のファイルパスを格納する
        private string currentSaveDirecrotyPath;

        private readonly object updateTimerLock = new object();

        /// <summary>
        /// The shorter constructor has no try/catch. It does not bind the category score grid,
        /// builds no window model and seeds no default category. withScorer must be assigned before
        /// createQuestionSettingEntity, which reads it together with the connection, parentId,
        /// sheet info and sheet type.
        /// </summary>
        public QuestionSettingWindow(String _connectionString, Int64 _parentId, SheetInfoEntity _sheetInfoEntity, String _sheetType, DataunitEntity dataunitEntity, DataSet dataunitDs, bool withScorer, bool isDigiRakuQuestionnaire)
        {
            InitializeComponent();

            connectionString = _connectionString;
            parentId = _parentId;
            sheetInfoEntity = _sheetInfoEntity;
            sheetType = _sheetType;
            this.dataunitEntity = dataunitEntity;
            this.dataunitDs = dataunitDs;
            deleteCellValueQuestionIdList = new List<Int64>();
            // Uses connectionString and parentId from the lines above, so it must stay after them.
            readSheetCount = GetReadSheetCount(connectionString, parentId, Definition.QuestionSetting.QuestionSettingEntity.DBType);
            this.withScorer = withScorer;

            createQuestionSettingEntity();

            saved = false;

            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
        }

        /// <summary>
        /// 読み取り設定から呼ばれたウィンドウ
        /// </summary>
        /// <param name="_connectionString"></param>
        /// <param name="_parentId"></param>
        /// <param name="_sheetInfoEntity"></param>
        /// <param name="_sheetType"></param>
        /// <param name="dataunitEntity"></param>
        /// <param name="dataunitDs">切り出し設定のデータセット</param>
        /// <param name="withScorer"></param>
        /// <param name="_connStringReadSetting">読み取り設定画面の接続文字列</param>
        /// <param name="_currentSaveDirecrotyPath">読み取り設定画面の保存ファイルパス</param>
        /// <param name="customSheetDirectoryPath"></param>
        /// <param name="AddCategoryFlag"></param>
        /// <param name="ismultiSheet"></param>
        /// <param name="sheetTypeList"></param>
        /// <param name="parentCurrentSaveDirecrotyPath"></param>
        /// <param name="testName"></param>
        /// <param name="isDigiRakuQuestionnaire"></param>
        /// <param name="isFrameLess"></param>
        public QuestionSettingWindow(String _connectionString, Int64 _parentId, SheetInfoEntity _sheetInfoEntity, String _sheetType, DataunitEntity dataunitEntity, DataSet dataunitDs, bool withScorer, String _connStringReadSetting, String _currentSaveDirecrotyPath, string customSheetDirectoryPath, bool AddCategoryFlag, bool ismultiSheet, string[] sheetTypeList, string parentCurrentSaveDirecrotyPath, string testName, bool isDigiRakuQuestionnaire, bool isFrameLess)
        {
            // Any failure while building the window is logged to a file, then the window is closed
            // and the exception is rethrown to the caller.
            try
            {
                InitializeComponent();
                // Bound first, so the collection is already attached before any category selection
                // refills it.
                dataGridCategoryItemScoreList.ItemsSource = categoryItemScoreList;
                connectionString = _connectionString;
                parentId = _parentId;
                sheetInfoEntity = _sheetInfoEntity;
                sheetType = _sheetType;
                this.dataunitEntity = dataunitEntity;
                this.dataunitDs = dataunitDs;
                deleteCellValueQuestionIdList = new List<Int64>();
                readSheetCount = GetReadSheetCount(connectionString, parentId, Definition.QuestionSetting.QuestionSettingEntity.DBType);
                this.withScorer = withScorer;
                this.customSheetDirectoryPath = customSheetDirectoryPath;
                this.connStringReadSetting = _connStringReadSetting;
                this.currentSaveDirecrotyPath = _currentSaveDirecrotyPath;

                // Must run before the default-category block, which reads and updates
                // questionSettingEntity.
                createQuestionSettingEntity();

                // シートの各「問」に対応する値を設定する
                windowModel = new QuestionSettingWindowModel(_connectionString, _connStringReadSetting, _sheetInfoEntity.connectionString, _currentSaveDirecrotyPath, parentId, sheetTypeList, dataunitDs, customSheetDirectoryPath, parentCurrentSaveDirecrotyPath, ismultiSheet);

                grbCategory.IsEnabled = AddCategoryFlag;
                addCategoryFlag = AddCategoryFlag;

                enableReadingSheet();
                this.testName = testName;

                saved = false;

                this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;

                this.isFrameLess = isFrameLess;

                // 設問設定が未登録の場合、既定の観点と観点項目を追加する
                if (!Definition.QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString, parentId, Definition.QuestionSetting.QuestionSettingEntity.DBType))
                {
                    string defaultCategoryName = "観点";
                    if (!questionSettingEntity.CheckExistsQuestionCategoryName(parentId, defaultCategoryName))
                    {
                        Int64 categoryId = -1;
                        string[] defaultItemNames = new string[] { "知技", "思判表", "主" };
                        // The entity is passed by ref, so the call may replace it; the reads below
                        // therefore use the field again rather than an earlier copy.
                        QuestionSettingManager.AddQuestionCategory(defaultCategoryName, parentId, ref questionSettingEntity);
                        // DataTable.Clone copies only the columns, so this creates an empty table
                        // with the master's schema for the sort combo, unless one exists already.
                        if (cmbCategoryItemDataContext == null)
                        {
                            cmbCategoryItemDataContext = questionSettingEntity.QuestionCategoryItemMaster.Clone();
                        }
                        categoryId = questionSettingEntity.GetCategoryID(defaultCategoryName);
                        foreach (string itemName in defaultItemNames)
                        {
                            DataRow newRow = questionSettingEntity.QuestionCategoryItemMaster.NewRow();
                            // New item rows get ID 0 here; the real ID is not assigned in this
                            // window.
                            newRow["QUESTIONCATEGORYITEMMASTERID"] = 0;
                            newRow["PARENTID"] = questionSettingEntity.ParentID;
                            newRow["QUESTIONCATEGORYID"] = categoryId;
                            newRow["QUESTIONCATEGORYNAME"] = defaultCategoryName;
                            newRow["QUESTIONCATEGORYITEMNAME"] = itemName;
                            // The order is the row count plus one, taken before each Add. With an
                            // empty master the three items get 1, 2 and 3; with 2 existing rows
                            // they get 3, 4 and 5.
                            newRow["QUESTIONCATEGORYITEMORDER"] = questionSettingEntity.QuestionCategoryItemMaster.Rows.Count + 1;
                            questionSettingEntity.QuestionCategoryItemMaster.Rows.Add(newRow);
                        }
                    }
                }

                dataGrid.ContextMenu = new ContextMenu();
            }
            catch (Exception ex)
            {
                // The log folder is the configured root save directory when it exists, otherwise
                // the desktop; a "Log" subfolder under either one receives the exception file.
                String logFolder = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logFolder == null || !Directory.Exists(logFolder))
                {
                    logFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logFolder = Path.Combine(logFolder, "Log");
                OutputException.OutputExceptionFile(ex, logFolder, true);
                Close();
                // Rethrowing after Close means the caller still receives the failure and no
                // half-built window stays open.
                throw;
            }
        }

        private void createQuestionSettingEntity()
        {
            // The scorer-capable entity is chosen when withScorer is true or when the app config
            // display name equals one of three fixed values; in all other cases the plain entity
            // is used.
            if (withScorer 
                || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点"
                || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2"
                || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
            {
                questionSettingEntity = new QuestionSettingEntityWithScorer(connectionString, parentId, sheetInfoEntity, sheetType, Definition.QuestionSetting.QuestionSettingEntity.DBType);
            }
            else
            {
                questionSettingEntity = new QuestionSettingEntity(connectionString, parentId, sheetInfoEntity, sheetType, Definition.QuestionSetting.QuestionSettingEntity.DBType);
            }
        }

        /// <summary>
        /// Runs the binding steps in order: grid, mode layout, untouched copies, category combos,
        /// range combos, then the optional user controls. Button states and the scorer column index
        /// come last, because they depend on the controls added before them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            scoringType = new ScoringType();
            dataGrid.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
            if (isDigiRakuQuestionnaire)
            {
                //アンケート画面の場合、一覧形式で情報を表示する
                questionnaireTableItemList = CreateQuestionnaireTableItemList(questionSettingEntity.DisplayQuestionSettingDt);
                dataGrid2.DataContext = questionnaireTableItemList;

                //配点合計、質問名表示形式、配点単位、カテゴリ、問の記述お解答欄設定ボタンを非表示にする
                spnlSumScore.Visibility = Visibility.Collapsed;
                spnlQuestionNameType.Visibility = Visibility.Collapsed;
                gbxScore.Visibility = Visibility.Collapsed;
                grbCategory.Visibility = Visibility.Collapsed;
                gbxQuestionnaireSetting_Mark.Visibility = Visibility.Visible;
                gbxQuestionnaireSetting_Writing.Visibility = Visibility.Visible;
                btnReadSheet.Visibility = Visibility.Collapsed;

                //ツールを非表示にする
                mItemTool.Visibility = Visibility.Collapsed;

                //回答集計メニュー、技術情報メニューを非表示にする
                mItemCorrectAllotInfo.Visibility = Visibility.Collapsed;

                SetQuestionnaireSettingControl();
                Title = testName + "  設問設定";

                //解答欄設定と記述欄が名前が違う
                btnFreeFormat.Content = "記述解答欄設定";
            }
            else
            {
                //一覧は非表示
                dataGrid2.Visibility = Visibility.Hidden;

                //ツール欄は非表示
                mItemTool.Visibility = Visibility.Collapsed;

                Title = testName + "  正解配点登録";
            }

            // DataTable.Copy copies rows as well as schema. This keeps the table as loaded, before
            // any user edit, together with copies of the scoring-criteria tables.
            defaultDisplayQuestionSettingDt = questionSettingEntity.DisplayQuestionSettingDt.Copy();
            defaultScoringCriteriaDtList = questionSettingEntity.GetCopyScoringCriteriaTableList();
            cmbCategoryGroup.DataContext = questionSettingEntity.QuestionCategoryDt;
            cmbCategoryGroup.DisplayMemberPath = questionSettingEntity.QuestionCategoryDt.Columns["QUESTIONCATEGORYNAME"].ToString();
            // Must run before cmbCategoryName is bound, because it creates
            // cmbCategoryItemDataContext if it is missing. If no category is selected yet, the
            // table is left empty.
            UpdateCmbCategoryItemDataContext();
            cmbCategoryName.DataContext = cmbCategoryItemDataContext;
            cmbCategoryName.DisplayMemberPath = cmbCategoryItemDataContext.Columns["QUESTIONCATEGORYITEMNAME"].ToString();
            dataGrid.CanUserAddRows = false;
            AllaMarkList = GetAllaMarkList(questionSettingEntity.DisplayQuestionSettingDt);

            // All four range combos show the question-name column of the display table. Each start
            // combo selects the first row and each end combo the last. With zero rows the end
            // index is -1, which leaves the combo with no selection.
            cmbStartRange1.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
            cmbStartRange1.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            cmbStartRange1.SelectedIndex = 0;

            cmbEndRange1.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
            cmbEndRange1.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            cmbEndRange1.SelectedIndex = questionSettingEntity.DisplayQuestionSettingDt.Rows.Count - 1;

            cmbStartRange2.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
            cmbStartRange2.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            cmbStartRange2.SelectedIndex = 0;

            cmbEndRange2.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
            cmbEndRange2.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            cmbEndRange2.SelectedIndex = questionSettingEntity.DisplayQuestionSettingDt.Rows.Count - 1;

            DataRow sheetRow = sheetInfoEntity.GetSheet(sheetType);
            Int64 sheetId = DataRowExtensions.Field<Int64>(sheetRow, "ID");
            // Big-question option values of this sheet, read in option-value-ID order; the sheet
            // ID comes from the row for sheetType.
            string[] bigQuestionArray = sheetInfoEntity.GetOptionValueOrderByOptionValueID(Attribute.Sheet, (int)sheetId, "bigQuestion");
            if (bigQuestionArray != null && bigQuestionArray.Length > 0)
            {
                ucSelectQuestion = new UcBigQuestion(parentId, bigQuestionArray, dataunitEntity, dataunitDs, this);
                stackpanel.Children.Add(ucSelectQuestion);
            }
            if (withScorer)
            {
                // True when every row's scorer cell is null, empty or whitespace. It is also true
                // for a table with no rows, so an empty sheet hides the scorer column.
                var isEmptyScorer = questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().All(row => string.IsNullOrWhiteSpace(row[QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer()]?.ToString()));
                if (isEmptyScorer)
                {
                    col_scorer.Visibility = Visibility.Collapsed;
                    questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer()].ColumnMapping = MappingType.Hidden;
                }
                // The cast holds because withScorer always makes createQuestionSettingEntity build
                // the scorer variant. The empty-scorer flag is passed so the control starts in the
                // matching state.
                ucScorerSetting = new UcScorerSetting((QuestionSettingEntityWithScorer)questionSettingEntity, this, isEmptyScorer);
                stackpanel.Children.Add(ucScorerSetting);
            }
            else
            {
                col_scorer.Visibility = Visibility.Collapsed;
                questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer()].ColumnMapping = MappingType.Hidden;
            }
            // When question-name-type markers exist, the panel stays visible and the big-question
            // control is made 20 units shorter. Without markers, the panel is collapsed.
            String[] markers = sheetInfoEntity.GetOptionValue(Attribute.Sheet, (int)sheetId, "questionNameType");
            if (markers.Length > 0)
            {
                if (ucSelectQuestion != null)
                {
                    ucSelectQuestion.Height = ucSelectQuestion.Height - 20;
                }
            }
            else
            {
                spnlQuestionNameType.Visibility = Visibility.Collapsed;
            }
            // Called only after the scorer control is added, because SetButtonEnabled reads it as
            // the last child of stackpanel.
            SetButtonEnabled();
            ContentRendered += (s, ea) => { Window_ContentRendered(); };
            if (withScorer)
            {
                maxDisplayIndex++;
            }
            // Compares header text with 採点者 and stops at the first match; scorerColIndex stays 4
            // when no header matches.
            for (int i = 0; i < dataGrid.Columns.Count; i++)
            {
                if (dataGrid.Columns[i].Header.ToString() == "採点者")
                {
                    scorerColIndex = i;
                    break;
                }
            }

            // 初期化完了
            hasUserHandle = true;
        }

        /// <summary>
        /// Whether the settings panel and the import, export, OK and clear buttons are enabled
        /// depends only on whether the display table has rows. With rows, each end-range combo is
        /// also moved back to its last item.
        /// </summary>
        private void SetButtonEnabled()
        {
            if (questionSettingEntity.DisplayQuestionSettingDt.Rows.Count > 0)
            {
                stackpanel.IsEnabled = true;
                cmbEndRange1.SelectedIndex = cmbEndRange1.Items.Count - 1;
                cmbEndRange2.SelectedIndex = cmbEndRange2.Items.Count - 1;
                if (withScorer)
                {
                    // With scorers on, UcScorerSetting is the last control Window_Loaded adds to
                    // stackpanel, so the last child is taken as that control.
                    UcScorerSetting u = stackpanel.Children[stackpanel.Children.Count - 1] as UcScorerSetting;
                    u.cmbEndRange.SelectedIndex = u.cmbEndRange.Items.Count - 1;
                }
                btnImportExcelFile.IsEnabled = true;
                btnExportExcelFile.IsEnabled = true;
                btnOK.IsEnabled = true;
                btnClear.IsEnabled = true;
            }
            else
            {
                stackpanel.IsEnabled = false;
                btnImportExcelFile.IsEnabled = false;
                btnExportExcelFile.IsEnabled = false;
                btnOK.IsEnabled = false;
                btnClear.IsEnabled = false;
            }
        }

        /// <summary>
        /// 観点項目を絞り込む（ソート項目用）
        /// </summary>
        private void UpdateCmbCategoryItemDataContext()
        {
            // The schema clone is created once and reused, and its rows are cleared on every call.
            // It is then filled from the master table, filtered to the selected category name and
            // sorted by item order.
            if (cmbCategoryItemDataContext == null)
            {
                cmbCategoryItemDataContext = questionSettingEntity.QuestionCategoryItemMaster.Clone();
            }
            cmbCategoryItemDataContext.Rows.Clear();
            if (cmbCategoryGroup.SelectedValue != null)
            {
                string selectedCategoryName = (cmbCategoryGroup.SelectedValue as DataRowView)["QUESTIONCATEGORYNAME"].ToString();
                if (!string.IsNullOrEmpty(selectedCategoryName))
                {
                    // Single quotes are doubled for the RowFilter expression. A category named a'b
                    // becomes the filter [QUESTIONCATEGORYNAME] = 'a''b'.
                    using (DataView dv = new DataView(questionSettingEntity.QuestionCategoryItemMaster, "[QUESTIONCATEGORYNAME] = '" + selectedCategoryName.Replace("'", "''") + "'", "QUESTIONCATEGORYITEMORDER", DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView one in dv)
                        {
                            if (one.Row.RowState != DataRowState.Deleted)
                            {
                                // ImportRow copies the master row into the separate combo table,
                                // so changes to the combo's rows do not change the master.
                                cmbCategoryItemDataContext.ImportRow(one.Row);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 観点項目配点のテーブルを更新
        /// </summary>
        private void UpdateDataGridCategoryItemScoreList()
        {
            // Cleared before the early returns, so with no category selected, or no item table
            // yet, the grid shows no rows instead of stale ones.
            categoryItemScoreList.Clear();
            if (cmbCategoryGroup.SelectedValue == null)
            {
                return;
            }
            if (cmbCategoryItemDataContext == null)
            {
                return;
            }
            string categoryName = (cmbCategoryGroup.SelectedValue as DataRowView)["QUESTIONCATEGORYNAME"].ToString();
            foreach (DataRow cmbRow in cmbCategoryItemDataContext.Rows)
            {
                string categoryItemName = cmbRow["QUESTIONCATEGORYITEMNAME"]?.ToString();
                // One grid entry per item currently in the filtered combo table, so the grid
                // follows the same order as the sort combo.
                decimal pointAllocation = questionSettingEntity.GetCategoryItemPointAllocation(categoryName, categoryItemName);
                categoryItemScoreList.Add(new CategoryItemData() { categoryItemName = categoryItemName, pointAllocation = pointAllocation });
            }
        }

        /// <summary>
        /// Searches depth-first and returns the first ScrollViewer it meets. Children that are not
        /// FrameworkElements are skipped without being searched. The result is null when the tree
        /// holds no ScrollViewer.
        /// </summary>
        private ScrollViewer GetScrollViewer(FrameworkElement fe)
        {
            int count = VisualTreeHelper.GetChildrenCount(fe);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(fe, i) as FrameworkElement;
                if (child == null)
                    continue;
                if (child is ScrollViewer)
                    return (ScrollViewer)child;
                ScrollViewer childResult = GetScrollViewer(child);
                if (childResult != null)
                    return childResult;
            }
            return null;
        }

        /// <summary>
        /// On each scroll the grid is redrawn first, and a layout pass is forced on the grid's
        /// scroll viewer before SetAllScoringTypeControl runs, so the scoring-type controls are
        /// placed after the scroll position has been updated.
        /// </summary>
        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DrawingDataGrid();
            ScrollViewer scrollChild = GetScrollViewer(dataGrid);
            scrollChild.UpdateLayout();
            SetAllScoringTypeControl();
        }
    }
}
