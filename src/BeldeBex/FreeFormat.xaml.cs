/*
 * Backs a window where rectangles are drawn on sheet page images and tied to rows of a question
 * setting table. The constructor stores the connection strings and sheet types, builds the IF
 * object that reads sheet info, copies the question setting tables and decides which controls
 * show. Window_Loaded then builds one ucSheetPage per sheet page, wires its events back to this
 * window, and fills the list box, category combo boxes and score total. Per-page state is held in
 * SortedDictionaries keyed by page number, and the GetDisplayTable helpers turn per-page category
 * name counts into row ranges of displayQuestionSettingDt. Window_Loaded relies on sheetPageCount,
 * the copied tables and isFrameLess, which the constructor sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DigiRakuFreeFormatIF;
using System.Data;
using CommonXDAO;
using Core;
using Definition;
using Definition.QuestionSetting;
using DigiRakuCore;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace BeldeBex
{
    public partial class FreeFormat : Window
    {
        private WindowFreeFormatManual windowFreeFormatManual;

        /// <summary>
        /// Static, so one value is shared by every FreeFormat window rather than held per instance.
        /// </summary>
        public static createRectangle SeletedImage;
        SheetInfoEntity sheetInfoEntity;
        IF digiRakuFreeFormatIf;
        string connectionString;
        string[] sheetTypes;
        long parentId;
        string connStringReadSetting;
        string currentSaveDirecrotyPath;
        BaseDAO.DBType SheetInfoSettingDBType;
        public string ConnStringScannedData;

        /// <summary>
        /// Overwritten with each page's angle while Window_Loaded walks the pages, then reset to
        /// the first page's angle once the loop ends.
        /// </summary>
        long sheetPage_Angle = 0;
        private double sheetPage_Width;
        private double sheetPage_Height;

        /// <summary>
        /// Page count read from the IF object in the constructor; Window_Loaded builds pages 1
        /// through this value, so zero gives a window with no pages.
        /// </summary>
        long sheetPageCount = 0;
        DataTable questionCategoryItemMaster;
        private bool isCangeFlag = false;
        public string NewSheetType
        {
            get
            {
                return newSheetType;
            }
        }
        string newSheetType;
        public bool IsCangeSheetTypeFlag
        {
            get
            {
                return isCangeFlag;
            }
        }

        public DataTable SaveDisplayQuestionSetting
        {
            get
            {
                return saveDisplayQuestionSettingDt;
            }
        }

        public DataTable SaveQuestionGroupOwnerSetting
        {
            get
            {
                return saveQuestionGroupOwnerDt;
            }
        }

        public DataTable QuestionCategory
        {
            get
            {
                return questionCategoryDt;
            }
        }

        public DataTable QuestionCategoryItem
        {
            get
            {
                return questionCategoryItemMaster;
            }
        }

        public bool saved = false;

        private ucSheetPage mem_ucSheetPage;
        private List<ucSheetPage> mem_ucSheetPageList;
        private ucTextBox mem_ucTextBox;

        public DataSet mem_DataUnitDs;
        public DataunitEntity mem_DataUnitEntity;

        private bool isLoaded = false;
        public bool isVertical = true;
        private int questionNumber = 1;
        private int selectionPageNumber = 0;

        private List<string> printMarkCategoryDisplayNameList = new List<string>();
        /// <summary>
        /// Five default names that the constructor may overwrite in frameless mode with up to five
        /// item names of the first question category.
        /// </summary>
        private List<string> categoryNameList { get; set; } = new List<string> { "分類項目得点1", "分類項目得点2", "分類項目得点3", "分類項目得点4", "分類項目得点5" };
        private int selectItemIndex = -1;
        private int toMoveItemIndex = -1;

        private bool isFrameLess = false;
        private bool isFrameLessFirstSheetRead = false;
        QuestionSettingEntity questionSettingEntity;
        public DataTable displayQuestionSettingDt;
        public DataTable questionGroupOwnerDt;
        public DataTable questionCategoryDt;
        DataTable saveDisplayQuestionSettingDt;
        DataTable saveQuestionGroupOwnerDt;
        DataTable cmbCategoryItemDataContext;
        public int cmbEdit_SelectIndex { get; set; }
        /// <summary>
        /// Maps a page number to its rectangle list. The same List object is handed to that page's
        /// ucSheetPage, so rectangles added by the page appear here as well.
        /// </summary>
        SortedDictionary<int, List<createRectangle>> createRectListSD;
        /// <summary>
        /// Page number to the category names on that page. Sorted keys give the page order that the
        /// offset helpers below depend on.
        /// </summary>
        SortedDictionary<int, List<string>> categoryNameListSD;
        SortedDictionary<int, SortedDictionary<string, FrameLessRec>> frameLessCreateRectListSD;

        /// <summary>
        /// Filled in Window_Loaded from the IF object; a value above zero makes the window lock
        /// most editing controls.
        /// </summary>
        int readCount;
        int formReadingReadCount;
        /// <summary>
        /// Snapshot of every category name across all pages, taken in Window_Loaded only when
        /// readCount is above zero.
        /// </summary>
        List<string> oldCategoryNameList;
        /// <summary>
        /// Returns the first row of displayQuestionSettingDt that belongs to pageNumber. It starts
        /// at displayTableRowIndex_FirstPage and adds the name counts of every page that sorts
        /// before it. Example: start 3, page 1 with 2 names, page 2 with 4 names; page 2 gives 3 +
        /// 2 = 5. A page number that is not a key sums all pages.
        /// </summary>
        private int GetDisplayTableOffsetSD(int pageNumber)
        {
            var offset = displayTableRowIndex_FirstPage;
            foreach (var page in this.categoryNameListSD.Keys)
            {
                if (page == pageNumber)
                {
                    break;
                }
                offset += this.categoryNameListSD[page].Count;
            }
            return offset;
        }

        /// <summary>
        /// Returns the row just past pageNumber's block, so the block spans from
        /// GetDisplayTableOffsetSD up to but not including this value. With the same example (start
        /// 3, counts 2 and 4), page 2 gives 3 + 2 + 4 = 9, and page 1 gives 5.
        /// </summary>
        private int GetDisplayTableOfLastSD(int pageNumber)
        {
            var ret = displayTableRowIndex_FirstPage;
            foreach (var page in this.categoryNameListSD.Keys)
            {
                ret += this.categoryNameListSD[page].Count;
                if (page == pageNumber)
                {
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Row just past the last page's block: the start row plus the name counts of all pages;
        /// with the example counts, 3 + 2 + 4 = 9.
        /// </summary>
        private int GetDisplayTableOfLastSD()
        {
            var ret = displayTableRowIndex_FirstPage;
            foreach (var page in this.categoryNameListSD.Keys)
            {
                ret += this.categoryNameListSD[page].Count;
            }
            return ret;
        }

        List<CharacterRecognitionSettingWindow.CharRecSettingItem> charRecSettingList;
        /// <summary>
        /// Static, so this list is shared across instances of the window.
        /// </summary>
        public static List<CharacterRecognitionSettingWindow.CharRecSettingItem> GroupCharRecSettingList;
        ContextMenu cMenu_ListBox;
        public List<CategoryItemListBoxItem> reAddCategoryItem;
        bool groupItemAdd;
        /// <summary>
        /// Row index in displayQuestionSettingDt where page one's category names begin.
        /// Window_Loaded sets it, and every offset helper above adds to it.
        /// </summary>
        private int displayTableRowIndex_FirstPage;
        bool isDigiRakuQuestionnaire;
        DataTable frameLessDt;
        int categoryScoreCount;

        public bool isTurned = false;

        /// <summary>
        /// Stores the arguments, opens the IF object on the sheet directory, and sets button
        /// visibility and vertical or duplex layout from the sheet types. It copies the four
        /// question setting tables from the passed entity, builds a separate entity for this
        /// window, and in frameless mode replaces the default category item names. SheetTypes must
        /// hold at least one entry because element 0 is read.
        /// </summary>
        public FreeFormat(string ConnectionString, string[] SheetTypes, long ParentId, string ConnStringReadSetting, string CurrentSaveDirecrotyPath, BaseDAO.DBType sheetInfoSettingDBType, string connStringScannedData, DataSet dataunitDs, DataunitEntity dataunmitEntity, QuestionSettingEntity questionSettingEntity, bool isDigiRakuQuestionnaire, bool isFrameLess, bool withScorer)
        {
            InitializeComponent();
            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            connectionString = ConnectionString;
            sheetTypes = SheetTypes;
            parentId = ParentId;
            connStringReadSetting = ConnStringReadSetting;
            currentSaveDirecrotyPath = CurrentSaveDirecrotyPath;
            SheetInfoSettingDBType = sheetInfoSettingDBType;
            ConnStringScannedData = connStringScannedData;

            displayImageExpandingFlag = true;

            // Sheet files are looked up under the configured root save directory, in
            // CustomSetting\sheet. An empty or missing setting leaves the relative path
            // CustomSetting\sheet, because Path.Combine skips the empty first part.
            var sheetDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""),"CustomSetting","sheet");

            this.digiRakuFreeFormatIf = new IF(connectionString, sheetDirectoryPath, SheetTypes, SheetInfoSettingDBType, ConnStringScannedData, ParentId, isFrameLess);
            this.sheetInfoEntity = this.digiRakuFreeFormatIf.getSheetInfoEntity();

            // Hidden by default; the loop below may make the right-turn button visible, but
            // nothing in it hides it again.
            this.btnTurnSheetPage_Right.Visibility = Visibility.Collapsed;
            this.tbkStartPosition.Visibility = Visibility.Collapsed;
            this.rbStartPositionUpRight.Visibility = Visibility.Collapsed;
            this.rbStartPositionUpLeft.Visibility = Visibility.Collapsed;
            nowSelectedFrameLessWizrd = Definition.Enums.FreeFormatTabEnum.QuestionRec;
            // Frameless mode always shows the button and stops scanning. Otherwise any sheet type
            // whose first 7 characters or first 8 characters match a listed prefix shows it. The
            // break statements inside the switches leave only the switch, so scanning goes on to
            // the next sheet type.
            foreach (var sheetType in SheetTypes)
            {
                if (isFrameLess)
                {
                    this.btnTurnSheetPage_Right.Visibility = Visibility.Visible;
                    break;
                }
                // The length check keeps Substring(0, 7) from throwing on shorter sheet type
                // strings; the 8-character check below does the same job.
                if (sheetType.Length >= 7)
                {
                    switch (sheetType.Substring(0, 7))
                    {
                        case "SN-0467":
                        case "SN-0468":
                        case "SN-0469":
                        case "SN-0470":
                        case "SN-0471":
                        case "SN-0472":
                        case "SN-0488":
                        case "SN-0489":
                        case "SN-0496":
                        case "SN-0497":
                        case "SN-0606":
                        case "SN-0607":
                        case "SN-0612":
                        case "SN-0613":
                        case "SN-0616":
                        case "SN-0617":
                        case "SN-0628":
                        case "SN-0629":
                        case "SN-0632":
                        case "SN-0633":
                        case "SN-0650":
                        case "SN-0651":
                        case "SN-0652":
                        case "SN-0653":
                            this.btnTurnSheetPage_Right.Visibility = Visibility.Visible;
                            break;
                    }
                }
                if (sheetType.Length >= 8)
                {
                    switch (sheetType.Substring(0, 8))
                    {
                        case "SN-P0467":
                        case "SN-P0468":
                        case "SN-P0469":
                        case "SN-P0470":
                        case "SN-P0471":
                        case "SN-P0472":
                        case "SN-P0488":
                        case "SN-P0489":
                        case "SN-P0496":
                        case "SN-P0497":
                        case "SN-P0606":
                        case "SN-P0607":
                        case "SN-P0612":
                        case "SN-P0613":
                        case "SN-P0616":
                        case "SN-P0617":
                        case "SN-P0628":
                        case "SN-P0629":
                        case "SN-P0632":
                        case "SN-P0633":
                        case "SN-P0650":
                        case "SN-P0651":
                        case "SN-P0652":
                        case "SN-P0653":
                            this.btnTurnSheetPage_Right.Visibility = Visibility.Visible;
                            break;
                    }
                }
            }

            // If the first angle listed for any sheet type passes checkSheetIsDuplex, isVertical
            // becomes false. Sheet types with a null or empty angle list are skipped.
            foreach (var sheetType in SheetTypes)
            {
                var angleList = this.sheetInfoEntity.getSheetAngleFromSheetType(sheetType);
                if (angleList != null && angleList.Count > 0)
                {
                    int tmpSheetAngle = angleList.First();
                    if (checkSheetIsDuplex(tmpSheetAngle))
                    {
                        isVertical = false;
                    }
                }
            }






            this.sheetPageCount = this.digiRakuFreeFormatIf.getSheetPageCount();

            this.mem_DataUnitDs = dataunitDs;
            this.mem_DataUnitEntity = dataunmitEntity;

            // These tables come from the questionSettingEntity parameter, which hides the field of
            // the same name. DataTable.Copy gives this window its own structure and rows, so edits
            // here do not touch the caller's tables until they are read back through the Save
            // properties.
            this.displayQuestionSettingDt = questionSettingEntity.DisplayQuestionSettingDt.Copy();
            // DataTable.CaseSensitive controls string comparison in Select, filter and sort, so
            // question names that differ only in letter case stay distinct.
            this.displayQuestionSettingDt.CaseSensitive = true;       // Case Sensitive

            this.questionGroupOwnerDt = questionSettingEntity.QuestionTableGroupOwner.Copy();

            this.questionCategoryDt = questionSettingEntity.QuestionCategoryDt.Copy();

            this.questionCategoryItemMaster = questionSettingEntity.QuestionCategoryItemMaster.Copy();

            // This reduces to: use the scorer entity when withScorer is true, or when the
            // ApplicationDisplayName setting equals any of the three listed names; otherwise use
            // the plain entity. Either way the field, not the parameter, is set, and it is built
            // from sheetTypes[0].
            if (!(!withScorer
                && !(ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点")
                && !(ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2"))
                || (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版"))
            {
                this.questionSettingEntity = new QuestionSettingEntityWithScorer(ConnStringScannedData, parentId, this.sheetInfoEntity, this.sheetTypes[0], SheetInfoSettingDBType);
            }
            else
            {
                this.questionSettingEntity = new QuestionSettingEntity(ConnStringScannedData, parentId, this.sheetInfoEntity, this.sheetTypes[0], SheetInfoSettingDBType);
            }

            this.tbxSubjectName.Text = "設問";

            // Stored before the frameless branch below and read throughout Window_Loaded to decide
            // which tabs and frameless rectangles are built.
            this.isFrameLess = isFrameLess;
            if (isFrameLess)
            {
                // This local hides the categoryNameList property; the loop reads item names of the
                // parameter entity's first category and writes into the property through
                // this.categoryNameList.
                var categoryNameList = questionSettingEntity.GetQuestionCategoryNameList();
                if (categoryNameList.Any())
                {
                    var categoryName = categoryNameList[0];
                    var categoryItemNameList = questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);
                    // At most five entries are replaced, matching the five defaults, and each name
                    // is cut to its first 10 characters. A category with fewer than five items
                    // leaves the remaining defaults unchanged.
                    for (int i = 0; i < categoryItemNameList.Count && i < 5; i++)
                    {
                        var categoryItemName = categoryItemNameList[i];
                        if (categoryItemName.Length > 10)
                        {
                            categoryItemName = categoryItemName.Substring(0, 10);
                        }
                        this.categoryNameList[i] = categoryItemName;
                    }
                }
            }
        }

        /// <summary>
        /// 読み込み処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts on the CategoryRec tab. The loop below may collapse that tab when frameless
            // mode or the license check does not apply.
            tbcAll.SelectedIndex = (int)Definition.Enums.FreeFormatTabEnum.CategoryRec;
            this.createRectListSD = new SortedDictionary<int, List<createRectangle>>();
            this.frameLessCreateRectListSD = new SortedDictionary<int, SortedDictionary<string, FrameLessRec>>();
            isEditFlag = false;
            this.WindowState = System.Windows.WindowState.Maximized;

            mem_ucSheetPageList = new List<ucSheetPage>();

            bool printMarkFlag = true;

            oldCategoryNameList = new List<string>();

            chkAutoSetupAnswer.IsChecked = true;

            // Builds page i + 1. The IF object is queried with one-based page numbers, and each
            // page gets its own empty rectangle list, which is shared with createRectListSD under
            // the same number.
            for (int i = 0; i < this.sheetPageCount; i++)
            {

                Tab1.Background = new SolidColorBrush(Colors.Gray) { Opacity = 0.4 };
                string imageSourceFilePath = getImageSourceFilePathToTargetSheetPageNumber(i + 1);


                List<createRectangle> createRectTmpList = new List<createRectangle>();

                sheetPage_Angle = this.digiRakuFreeFormatIf.getSheetPage_sheetAngle(i + 1);
                int sheetAngleOfSetting = this.digiRakuFreeFormatIf.getOptionValue_turnSheetPageAngle(i + 1);

                this.sheetPage_Width = this.digiRakuFreeFormatIf.getSheetPage_width(i + 1);
                this.sheetPage_Height = this.digiRakuFreeFormatIf.getSheetPage_height(i + 1);

                // The new page takes the shared table copies, listBox1 and the empty rectangle
                // list, and raises events for rectangle add, delete, select, grouping, sorting and
                // dividing. The subscriptions below route all of them back to this window.
                var sheetPage = new ucSheetPage(this.sheetPage_Width, this.sheetPage_Height, this.sheetPage_Angle, createRectTmpList, this.mem_ucTextBox, this.displayQuestionSettingDt, (i + 1), sheetAngleOfSetting, this.questionGroupOwnerDt, this.listBox1, this.parentId, this.isDigiRakuQuestionnaire, this.isFrameLess);
                sheetPage.event_rectangleAdd += new EventHandler(event_addLbxItem);
                sheetPage.event_rectangleDeleate += new KeyEventHandler(event_rectangleDeleate);
                sheetPage.event_rectangSelected += new EventHandler(event_seletedItem);
                sheetPage.event_seletedItemsClear += new EventHandler(event_seletedItemsClear);
                sheetPage.event_rectangDoubleClick += new EventHandler(event_CharacterRecognitionSettingWindow_Open);
                sheetPage.event_rectangleGroupSelected += new EventHandler(event_seletedGroupItem);
                sheetPage.event_removeListBoxSelectedItem += new EventHandler(event_removeListBoxSelectedItem);
                sheetPage.event_reSortListBox += new EventHandler(event_reSortListBox);
                sheetPage.event_UnSetGroup += new EventHandler(event_UnSetGroup);
                sheetPage.event_SetGroup += new EventHandler(event_SetGroup);
                sheetPage.sViewer.Loaded += SViewer_Loaded;
                sheetPage.ConnStringScannedData = this.ConnStringScannedData;
                sheetPage.event_SortAndSearch += new EventHandler(event_SortAndSearch);
                sheetPage.event_CheckSetChara += new EventHandler(event_IsSetCharactor);
                sheetPage.event_DivideRectangle += new EventHandler(event_DivideRectangle);
                // Builds one FrameLessRec per tab, keyed by its header or by the replacement name
                // set here, and adds it to the page's FrameLessAndSheetManageRecList. Score,
                // Number, Name and Category tabs stay visible only in frameless mode with the
                // license check passing and the page's matching list non-null; otherwise they are
                // collapsed. A tab index outside the listed cases throws.
                foreach (TabItem item in this.tbcAll.Items)
                {
                    FrameLessRec frameLessRec = new FrameLessRec();
                    frameLessRec.TabInex = item.TabIndex;
                    frameLessRec.TabRecName = item.Header.ToString();
                    frameLessRec.CreateRectangles = new SortedDictionary<int, List<createRectangle>>();
                    switch (item.TabIndex)
                    {
                        case (int)Definition.Enums.FreeFormatTabEnum.QuestionRec:
                            if (LicenseForPP.IsLicenseForPP())
                            {
                                if (sheetPage.createRecListQuestionSD != null)
                                {
                                    frameLessRec.TabRecName = "④添削解答欄";
                                    frameLessRec.CreateRectangles.CopyTo(sheetPage.createRecListQuestionSD.ToArray(), 0);
                                }
                            }
                            break;
                        case (int)Definition.Enums.FreeFormatTabEnum.ScoreRec:
                            if (this.isFrameLess && LicenseForPP.IsLicenseForPP() && sheetPage.createRecListScoreSD != null)
                            {
                                frameLessRec.CreateRectangles.CopyTo(sheetPage.createRecListScoreSD.ToArray(), 0);
                            }
                            else
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                            break;
                        case (int)Definition.Enums.FreeFormatTabEnum.NumberRec:
                            if (this.isFrameLess && LicenseForPP.IsLicenseForPP() && sheetPage.createRecListNumberSD != null)
                            {
                                frameLessRec.CreateRectangles.CopyTo(sheetPage.createRecListNumberSD.ToArray(), 0);
                            }
                            else
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                            break;
                        case (int)Definition.Enums.FreeFormatTabEnum.NameRec:
                            if (this.isFrameLess && LicenseForPP.IsLicenseForPP() && sheetPage.createRecListNameSD != null)
                            {
                                frameLessRec.CreateRectangles.CopyTo(sheetPage.createRecListNameSD.ToArray(), 0);
                            }
                            else
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                            break;
                        case (int)Definition.Enums.FreeFormatTabEnum.CategoryRec:
                            if (this.isFrameLess && LicenseForPP.IsLicenseForPP() && sheetPage.createRecListScoreSD != null)
                            {
                                frameLessRec.CreateRectangles.CopyTo(sheetPage.createRecListScoreSD.ToArray(), 0);
                            }
                            else
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                            break;
                        case (int)Definition.Enums.FreeFormatTabEnum.SectionRec:
                            if (LicenseForPP.IsLicenseForPP())
                            {
                                if (sheetPage.createRecListSectionSD != null)
                                {
                                    frameLessRec.TabRecName = "⑤配点・分類を設定する";
                                    frameLessRec.CreateRectangles.CopyTo(sheetPage.createRecListSectionSD.ToArray(), 0);
                                }
                            }
                            break;
                        default:
                            throw new Exception("存在しないTabInexです。");
                    }
                    sheetPage.FrameLessAndSheetManageRecList.Add(frameLessRec.TabRecName, frameLessRec);
                }
                mem_ucSheetPageList.Add(sheetPage);

                // Registers the same list object the page received, so later code can reach a
                // page's rectangles either through createRectListSD or through the page.
                createRectListSD.Add(i + 1, createRectTmpList);

                setTabItems(imageSourceFilePath, i + 1, sheetPage);

                //分類の格納
                setlbx_categoryNameListSD(this.digiRakuFreeFormatIf);
                setlbx_charRecSettingList(this.digiRakuFreeFormatIf);

                // Finds the first page, in key order, that has any category names and takes its
                // first name. It then scans every row of displayQuestionSettingDt for a matching
                // question name; since the scan does not stop, the last matching row wins. Only
                // that first non-empty page is checked.
                displayTableRowIndex_FirstPage = -1;
                foreach (var pageNumber in categoryNameListSD.Keys)
                {
                    if (categoryNameListSD[pageNumber].Count > 0)
                    {
                        var first_sd = categoryNameListSD[pageNumber][0].ToString();
                        for (int j = 0; j < displayQuestionSettingDt.Rows.Count; j++)
                        {
                            if (first_sd == displayQuestionSettingDt.Rows[j][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString())
                            {
                                displayTableRowIndex_FirstPage = j;
                            }
                        }
                        break;
                    }
                }

                // With no match the start row is set to the table's row count, so a page's block
                // begins after all existing rows. Example: 12 rows and no match give a start of
                // 12.
                if (displayTableRowIndex_FirstPage < 0)
                {
                    displayTableRowIndex_FirstPage = displayQuestionSettingDt.Rows.Count;
                }


                // With an image present, the page's rectangles are registered under the ①添削解答欄
                // record, the image is shown with the angle ImageControler reports, saved
                // rectangles are loaded, and the category combo boxes and score total are filled.
                if (imageSourceFilePath.Length > 0 && File.Exists(imageSourceFilePath))
                {
                    isFrameLessFirstSheetRead = false;
                    // The key must match the TabRecName of a record added in the tab loop above,
                    // because that is where the page's records come from.
                    sheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles.Add(i + 1, createRectListSD[i + 1]);
                    if (this.isFrameLess)
                    {
                        createFrameLessRectListSD(ref sheetPage, i + 1);
                    }
                    //画像表示
                    sheetPage.setImgSource(imageSourceFilePath, ImageControler.getImageAngle(System.IO.Path.GetFullPath(imageSourceFilePath)));

                    isEditFlag = false;
                    sheetPage.setTmpRectListItems(this.digiRakuFreeFormatIf);

                    setlbx_createRectItems_TargetSheetPage(1);
                    // Dereferences mem_ucSheetPage, so it must already be non-null here, after the
                    // calls above.
                    sheetPage.categoryNameListSD = this.mem_ucSheetPage.categoryNameListSD;

                    sheetPage.setTmpRectListTextBlock(QuestionSettingEntity.GetColumnName_displayTable_QuestionName());

                    // The category group combo binds to the copied questionCategoryDt, and the
                    // item combo binds to cmbCategoryItemDataContext, which
                    // UpdateCmbCategoryItemDataContext fills just before it is read.
                    this.cmbCategoryGroup.DataContext = this.questionCategoryDt;
                    cmbCategoryGroup.DisplayMemberPath = this.questionCategoryDt.Columns["QUESTIONCATEGORYNAME"].ToString();

                    UpdateCmbCategoryItemDataContext();

                    this.cmbCategoryName.DataContext = this.cmbCategoryItemDataContext;
                    cmbCategoryName.DisplayMemberPath = this.cmbCategoryItemDataContext.Columns["QUESTIONCATEGORYITEMNAME"].ToString();

                    this.tbxSumScore.Text = getPointAllocation();

                    createRectTmpList = this.createRectListSD[1];
                    // Every rectangle in the list gets an IsEnabledChanged handler, so its enabled
                    // state is tracked through event_IsEnabledChanged_Rectangle.
                    foreach (var item in createRectTmpList)
                    {
                        item.tmpRect.IsEnabledChanged += event_IsEnabledChanged_Rectangle;
                    }
                    sheetPage.setImageAngle(this.sheetPage_Angle);
                    if (this.isFrameLess)
                    {
                        setNumberAndNameAndScoreRect(ref sheetPage, i + 1);
                    }


                }
                else
                {
                    // With no image, the rectangles are still registered, but the wizard controls
                    // are set up and the turn, resize, auto setup, delete and import controls are
                    // disabled, because they have no image to work on.
                    sheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles.Add(i + 1, createRectListSD[i + 1]);


                    setWizardController();
                    printMarkFlag = false;
                    btnTurnSheetPage.IsEnabled = false;
                    btnTurnSheetPage_Right.IsEnabled = false;
                    btnReSizeWindowSize.IsEnabled = false;
                    btnAnotherTest.IsEnabled = false;
                    btnAutoSetupAnswer.IsEnabled = false;
                    btnDeleteAnswer.IsEnabled = false;
                    MenuItemImportQuestionName.IsEnabled = false;
                }
                if (this.isFrameLess && isFrameLessFirstSheetRead)
                {
                    createFrameLessRectListSD(ref sheetPage, i + 1);
                }
            }
            selectionPageNumber = 1;
            if (mem_ucSheetPageList.Count > 0)
            {
                // Restores the first page's angle, since the loop leaves the last page's angle in
                // the field. Guarded because a sheet page count of zero creates no pages.
                sheetPage_Angle = mem_ucSheetPageList[0].SheetPage_Angle;
            }


            this.readCount = this.digiRakuFreeFormatIf.getReadCount();
            // A read count above zero locks setting name, sheet selection and rectangle editing,
            // but leaves saving and the list box enabled. It also copies every page's category
            // names into oldCategoryNameList in page order.
            if (this.readCount > 0)
            {
                // isReadSheet is accessed through the type name, so it is static and this setting
                // affects every ucSheetPage.
                ucSheetPage.isReadSheet = true;
                this.cmbSelectSheet.IsEnabled = false;
                this.btnSave.IsEnabled = true;
                this.tbxSettingName.IsEnabled = false;
                this.listBox1.IsEnabled = true;

                btnQuestionDeleate.IsEnabled = false;
                btnTurnSheetPage.IsEnabled = false;
                btnTurnSheetPage_Right.IsEnabled = false;
                btnAnotherTest.IsEnabled = false;
                btnAutoSetupAnswer.IsEnabled = false;
                btnDeleteAnswer.IsEnabled = false;
                btnSortAreaOrder.IsEnabled = false;

                foreach (var categoryList in this.categoryNameListSD.Values)
                {
                    foreach (var categoryName in categoryList)
                    {
                        this.oldCategoryNameList.Add(categoryName);
                    }
                }


            }
            else
            {
                ucSheetPage.isReadSheet = false;
            }

            // Marks list entries that have a recognition type other than None with a MediumPurple
            // border, only for page selectionPageNumber (1 here). Plain entries match by list
            // index against TargetIndex. Grouped entries hold a StackPanel of child ListBoxItems
            // whose TextBox text is compared with QuestionName.
            foreach (var tmp in charRecSettingList)
            {
                //1つ以上のチェックが入っていたら着色
                if (tmp.CharacterRecognitionType != CharacterRecognition.CharacterRecognitionTypeEnum.None)
                {
                    for (int i = 0; i < listBox1.Items.Count; i++)
                    {
                        if (listBox1.Items[i].GetType() == typeof(CategoryItemListBoxItem))
                        {
                            CategoryItemListBoxItem item = (CategoryItemListBoxItem)listBox1.Items[i];
                            if (i == tmp.TargetIndex && this.selectionPageNumber == tmp.PageNumber)
                            {
                                item.BorderBrush = Brushes.MediumPurple;
                            }
                        }
                        else if (listBox1.Items[i].GetType() == typeof(ListBoxItem))
                        {
                            StackPanel stacklbxItem = ((ListBoxItem)(listBox1.Items[i])).Content as StackPanel;
                            for (int j = 0; j < stacklbxItem.Children.Count; j++)
                            {
                                var textBox = (((TextBox)(stacklbxItem.Children[j] as ListBoxItem).Content).Text);
                                if (this.selectionPageNumber == tmp.PageNumber && tmp.QuestionName == textBox)
                                {
                                    ((ListBoxItem)(stacklbxItem.Children[j])).BorderBrush = Brushes.MediumPurple;
                                }
                            }
                        }
                    }
                }
            }

            // The paste menu item is always added. The group set and unset items are added only
            // when no sheets have been read and questionnaire mode is off, and they start
            // disabled.
            cMenu_ListBox = new ContextMenu();

            MenuItem menuItem = new MenuItem();
            menuItem.Header = "設問名の貼り付け";
            menuItem.Click += setCategoryNameToClipBoard;
            cMenu_ListBox.Items.Add(menuItem);

            if ((this.readCount == 0) && !this.isDigiRakuQuestionnaire)
            {
                menuItem = new MenuItem();
                menuItem.Header = "グループ設定";
                menuItem.IsEnabled = false;
                menuItem.Click += SetGroupSetting;
                cMenu_ListBox.Items.Add(menuItem);

                menuItem = new MenuItem();
                menuItem.Header = "グループ解除";
                menuItem.IsEnabled = false;
                menuItem.Click += UnSetGroupSetting;
                cMenu_ListBox.Items.Add(menuItem);
            }
            this.listBox1.SelectionMode = SelectionMode.Extended;

            // Questionnaire mode hides the section tab and the other-test button, and changes the
            // window title and several labels.
            if (this.isDigiRakuQuestionnaire)
            {
                this.btnAnotherTest.Visibility = Visibility.Hidden;

                this.Title = "記述解答欄設定画面";

                this.btnAutoSetupAnswer.Content = "記述解答欄再設定";

                this.MenuItemSetRotateAngle.Header = "記述解答欄自動認識設定(_A)";

                this.tabItemSection.Visibility = Visibility.Hidden;

                this.tabItemQuestion.Header = "添削解答欄";
            }
            nowSelectedFrameLessWizrd = Definition.Enums.FreeFormatTabEnum.QuestionRec;
            // Frameless mode shows the manual icons and renumbers the question and section tab
            // headers. It then rebuilds mem_ucSheetPage's ①添削解答欄 record so that it holds the
            // rectangle list of every page in createRectListSD, not just its own page's entry.
            if (this.isFrameLess)
            {
                this.imgManual.Visibility = Visibility.Visible;
                this.imgManual.ToolTip = "添削解答欄の設定操作説明を表示";

                this.ucFrameLessNumber.imgManual.ToolTip = "番号欄の設定操作説明を表示";
                this.ucFrameLessName.imgManual.ToolTip = "氏名欄の設定操作説明を表示";
                this.ucFrameLessScore.imgManual.ToolTip = "合計得点欄の設定操作説明を表示";
                this.ucFrameLessCategory.imgManual.ToolTip = "分類項目得点欄の設定操作説明を表示";

                this.tabItemQuestion.Header = "⑤添削解答欄を設定する";
                this.tabItemSection.Header = "⑥配点・分類を設定する";
                setFrameLessControl();
                if (this.createRectListSD != null && this.mem_ucSheetPage != null)
                {
                    this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles = new SortedDictionary<int, List<createRectangle>>();
                    foreach (var item in this.createRectListSD)
                    {
                        this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles.Add(item.Key, item.Value);
                    }
                }
            }
            oldFramelessTabIndex = (int)Definition.Enums.FreeFormatTabEnum.QuestionRec;
            // Set only after all setup has run, so anything reading isLoaded sees true only once
            // loading has finished.
            isLoaded = true;
        }
    }
}
