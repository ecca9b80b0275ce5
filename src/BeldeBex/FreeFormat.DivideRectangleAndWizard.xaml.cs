/*
 * Handles the frameless-sheet wizard on this window: it splits a selected category-score rectangle
 * into equal parts, moves the wizard from step to step, and swaps which set of rectangles is drawn
 * on the sheet canvas. Rectangles are kept in FrameLessAndSheetManageRecList, keyed by section
 * name and then by page number, and selectionPageNumber picks the page. On a step change or tab
 * click, nowSelectedRecDelete first removes the rectangles of the tab recorded in the static
 * oldFramelessTabIndex. Then reCreateRec draws the new tab's rectangles, and only after that is
 * the static index updated. Cancelling clears the current step's rectangles on every page and
 * returns to the question step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;

using Core;

using Core;
using System.Windows.Input;
using static BeldeBex.FreeFormat;
using static System.Net.Mime.MediaTypeNames;
using DefQs = Definition.QuestionSetting.QuestionSettingEntity;

namespace BeldeBex
{
    /// <summary>
    /// FreeFormatXaml.xaml の相互作用ロジック
    /// </summary>
    public partial class FreeFormat : Window
    {
        #region イベント
        /// <summary>
        /// Splits the selected category rectangle on the current page. The split is refused when
        /// five or more exist across all pages. Otherwise a default direction is chosen, the divide
        /// dialog is shown, and a full list of geometries is built with the selected rectangle
        /// replaced in place by its pieces. All frameless settings are then deleted and every
        /// geometry is re-added through addRectangle_Category, so the order of that list becomes
        /// the new order of the rectangles.
        /// </summary>
        public void event_DivideRectangle(object sender, EventArgs e)
        {

            // Total number of category rectangles already set. It drives both the limit check and
            // the remaining count passed to the dialog.
            int totalRectCount = 0;
            int i = 1;
            // Values of the sorted dictionary come back in key order, and i runs from 1 beside
            // them. The n-th value therefore contributes the count of its own category list for
            // page n.
            foreach (SortedDictionary<string, FrameLessRec> frameLessDic in this.frameLessCreateRectListSD.Values)
            {
                totalRectCount += frameLessDic["④分類項目得点欄を設定する"].CreateRectangles[i].Count;
                i += 1;
            }

            // At a total of 5 or more, the warning is shown and nothing is split. Every total that
            // reaches the dialog is therefore at most 4.
            if (totalRectCount >= 5)
            {
                System.Windows.MessageBox.Show("分類項目得点欄は最大５個まで登録可能です。",
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
       MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Per-page dictionary of the category section's rectangles for the sheet page now
            // shown.
            var currentPageCreateRectanglesDic = this.mem_ucSheetPage.FrameLessAndSheetManageRecList["④分類項目得点欄を設定する"].CreateRectangles;

            //現在参照中のシートページの作成矩形
            var currentPageCreateRectangles = currentPageCreateRectanglesDic[this.selectionPageNumber];

            //残りの枠設定可能数(6-設定済みの枠数)
            int remainingRectCount = 6 - totalRectCount;

            // auto_selectedIndex must be a valid index into the current page's list; it names the
            // rectangle to be split.
            var createRect = currentPageCreateRectangles[auto_selectedIndex];

            //自動追加で分割される前の矩形の座標を取得しておく
            var rectBefore = this.mem_ucSheetPage.RectangleToRect(createRect.tmpRect);

            #region 枠線分割方向

            //分割方向を回転角度から求める ↓=縦, →=横として取る
            var frameLessCategoryDirection = FrameLessCategoryDirection.toBottom;
            // Picks the default direction so that the longer side is divided. At 0 or 180 degrees,
            // toRight stacks pieces vertically and toBottom places them side by side. At ±90 or
            // ±270 degrees the effect is the other way round. For example, a 100-wide by 300-tall
            // rectangle at 0 degrees gets toRight and is cut into stacked strips. A square is not
            // taller than wide, so it keeps the first choice.
            switch (this.mem_ucSheetPage.SheetPage_Angle)
            {
                case 270:
                case 90:
                case -270:
                case -90:
                    frameLessCategoryDirection = FrameLessCategoryDirection.toRight;
                    if (rectBefore.Height > rectBefore.Width)
                    {
                        frameLessCategoryDirection = FrameLessCategoryDirection.toBottom;
                    }
                    break;

                default:
                    if (rectBefore.Height > rectBefore.Width)
                    {
                        frameLessCategoryDirection = FrameLessCategoryDirection.toRight;
                    }
                    break;
            }
            #endregion

            // The dialog receives the default direction, the remaining count, and the geometry
            // before splitting. The user may change the direction, which is read back on OK.
            var windowDivide = new WindowFreeFormatDivideRectangle(this, frameLessCategoryDirection, remainingRectCount, rectBefore, this.mem_ucSheetPage);
            // ShowDialog returns a nullable bool, so only an explicit OK continues; a cancel or
            // close leaves every rectangle unchanged.
            if (true == windowDivide.ShowDialog())
            {
                // Number of pieces; it is both the loop count and the divisor for the piece size.
                int devideCount = windowDivide.nudDivide.Value;
                frameLessCategoryDirection = windowDivide.frameLessCategoryDirection;

                // Receives one geometry per resulting rectangle in final order: the pieces at the
                // selected position and the unchanged geometries elsewhere.
                var ra = new List<Rect>();

                // Walks the page's rectangles in their current order, so the unselected ones keep
                // their relative positions in the rebuilt list.
                for (int i2 = 0; i2 < currentPageCreateRectangles.Count; i2++)
                {
                    if (i2 == auto_selectedIndex)
                    {
                        var rect = currentPageCreateRectangles[auto_selectedIndex];
                        var rect_geometry = this.mem_ucSheetPage.RectangleToRect(rect.tmpRect);

                        #region 現在の画像の回転角度と分割方向から設けた方向情報に応じて分割方向を決定

                        // The rotation angle decides which side each direction divides and whether
                        // pieces are added first-to-last or last-to-first. For example, at 90
                        // degrees with toBottom, 3 pieces and height 90, pieces are added at Y+60,
                        // Y+30 and then Y+0.
                        switch (this.mem_ucSheetPage.SheetPage_Angle)
                        {
                            case 90:
                            case -270:
                                // 90度の場合
                                switch (frameLessCategoryDirection)
                                {
                                    case FrameLessCategoryDirection.toRight:
                                        for (int x = 0; x < devideCount; x++)
                                        {
                                            var rect_geometry2 = new Rect();

                                            // Equal slices along X. For example, width 300 with 3
                                            // pieces gives widths of 100 at X, X+100 and X+200.
                                            rect_geometry2.Width = rect_geometry.Width / devideCount;
                                            rect_geometry2.Height = rect_geometry.Height;
                                            rect_geometry2.X = rect_geometry.X + (rect_geometry2.Width * x);
                                            rect_geometry2.Y = rect_geometry.Y;
                                            ra.Add(rect_geometry2);
                                        }
                                        break;
                                    case FrameLessCategoryDirection.toBottom:
                                        // Reverse loop, so the piece with the largest Y offset is
                                        // added to the list first.
                                        for (int x = (devideCount - 1); 0 <= x; x--)
                                        {
                                            var rect_geometry2 = new Rect();
                                            rect_geometry2.Width = rect_geometry.Width;
                                            rect_geometry2.Height = rect_geometry.Height / devideCount;
                                            rect_geometry2.X = rect_geometry.X;
                                            rect_geometry2.Y = rect_geometry.Y + (rect_geometry2.Height * x);
                                            ra.Add(rect_geometry2);
                                        }
                                        break;
                                }
                                break;
                            // At 180 degrees every piece is added in reverse. toRight cuts the
                            // height and toBottom cuts the width, the same sides as at 0 degrees.
                            case 180:
                            case -180:
                                // 180度の場合
                                for (int x = (devideCount - 1); 0 <= x; x--)
                                {
                                    var rect_geometry2 = new Rect();
                                    switch (frameLessCategoryDirection)
                                    {
                                        case FrameLessCategoryDirection.toRight:
                                            rect_geometry2.Width = rect_geometry.Width;
                                            rect_geometry2.Height = rect_geometry.Height / devideCount;
                                            rect_geometry2.X = rect_geometry.X;
                                            rect_geometry2.Y = rect_geometry.Y + (rect_geometry2.Height * x);
                                            break;

                                        case FrameLessCategoryDirection.toBottom:
                                            rect_geometry2.Width = rect_geometry.Width / devideCount;
                                            rect_geometry2.Height = rect_geometry.Height;
                                            rect_geometry2.X = rect_geometry.X + (rect_geometry2.Width * x);
                                            rect_geometry2.Y = rect_geometry.Y;
                                            break;
                                    }
                                    ra.Add(rect_geometry2);
                                }
                                break;
                            // At 270 degrees toRight cuts the width and adds pieces in reverse,
                            // while toBottom cuts the height and adds them in forward order. This
                            // is the mirror of the 90-degree case.
                            case 270:
                            case -90:
                                // 270度の場合
                                switch (frameLessCategoryDirection)
                                {
                                    case FrameLessCategoryDirection.toRight:
                                        for (int x = (devideCount - 1); 0 <= x; x--)
                                        {
                                            var rR = new Rect();
                                            rR.Width = rect_geometry.Width / devideCount;
                                            rR.Height = rect_geometry.Height;
                                            rR.X = rect_geometry.X + (rR.Width * x);
                                            rR.Y = rect_geometry.Y;
                                            ra.Add(rR);
                                        }
                                        break;

                                    case FrameLessCategoryDirection.toBottom:
                                        for (int x = 0; x < devideCount; x++)
                                        {
                                            var rR = new Rect();
                                            rR.Width = rect_geometry.Width;
                                            rR.Height = rect_geometry.Height / devideCount;
                                            rR.X = rect_geometry.X;
                                            rR.Y = rect_geometry.Y + (rR.Height * x);
                                            ra.Add(rR);
                                        }
                                        break;
                                }
                                break;
                            // Covers 0 degrees and any angle not listed above. Pieces are added in
                            // forward order, with toRight cutting the height and toBottom cutting
                            // the width.
                            default:
                                // その他の場合
                                for (int x = 0; x < devideCount; x++)
                                {
                                    var rR = new Rect();
                                    switch (frameLessCategoryDirection)
                                    {
                                        case FrameLessCategoryDirection.toRight:
                                            rR.Width = rect_geometry.Width;
                                            rR.Height = rect_geometry.Height / devideCount;
                                            rR.X = rect_geometry.X;
                                            rR.Y = rect_geometry.Y + (rR.Height * x);
                                            break;

                                        case FrameLessCategoryDirection.toBottom:
                                            rR.Width = rect_geometry.Width / devideCount;
                                            rR.Height = rect_geometry.Height;
                                            rR.X = rect_geometry.X + (rR.Width * x);
                                            rR.Y = rect_geometry.Y;
                                            break;
                                    }
                                    ra.Add(rR);
                                }
                                break;
                        }
                        #endregion
                        // Skips the add below, so the original undivided geometry of the selected
                        // rectangle is not kept.
                        continue;
                    }

                    var createRectRef = currentPageCreateRectangles[i2];
                    // Unselected rectangles carry over with their current geometry unchanged.
                    var tmpRectGeometry = this.mem_ucSheetPage.RectangleToRect(createRectRef.tmpRect);

                    ra.Add(tmpRectGeometry);
                }

                // All frameless settings and list entries are removed before re-adding. ra holds
                // Rect values, which are structs, so the geometries survive even if the source
                // lists are emptied here.
                deleatQuestionSettingAll_FrameLess();
                this.ucFrameLessCategory.listBoxFrameLess.Items.Clear();
                foreach (var ra1 in ra)
                {
                    // Each geometry, pieces included, becomes a new category rectangle in list
                    // order.
                    mem_ucSheetPage.addRectangle_Category(ra1);
                }
            }
        }

        /// <summary>
        /// Sets the sheet page's _isSetChara flag for the selected question. The flag is first
        /// reset to false. The question name comes from categoryNameListSD for the page shown in
        /// Tab1 (index + 1), at auto_selectedIndex. The flag becomes true only when the first
        /// character-recognition setting with that name has a non-empty CorrectAnswer. When no
        /// setting matches, the flag stays false.
        /// </summary>
        public void event_IsSetCharactor(object sender, EventArgs e)
        {
            this.mem_ucSheetPage._isSetChara = false;

            long pageNumber = Tab1.SelectedIndex + 1;

            string questionName = this.categoryNameListSD[(int)pageNumber][auto_selectedIndex];
            // Deferred LINQ query: Any and First each run it over charRecSettingList, and only the
            // first match is ever examined.
            var correctAnswers = from val in this.charRecSettingList
                                 where val.QuestionName == questionName
                                 select val.CorrectAnswer;

            if (correctAnswers.Any())
            {
                if (correctAnswers.First().ToString() == "")
                {
                    //IsSetCharaラベル値 
                    this.mem_ucSheetPage._isSetChara = false;
                }
                else
                {
                    //IsSetCharaラベル値 
                    this.mem_ucSheetPage._isSetChara = true;
                }
            }
        }

        /// <summary>
        /// Reads the answer-area scale option for the first sheet type's page that matches the
        /// selected tab. Only the first value is used, and it is parsed with double.Parse, which
        /// throws on text that is not a number. When the option has no values, 0.8 is returned.
        /// </summary>
        public double getSheetPageAnswerAreaMaxScale()
        {
            var sheetID = getSheetPageID(this.sheetTypes[0], Tab1.SelectedIndex + 1);

            //枠線内の文言取得
            var values = this.sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, sheetID, "sheetPageAnswerAreaMaxScale");

            double result = 0.8;
            if (values.Any())
            {
                result = double.Parse(values.First());
            }
            return result;
        }

        public void event_FrameLessRectangleAdd(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds a new FrameLessRec carrying tabIndex and tabRecName. It has one new list per page
        /// key of recListSd, and each list holds new createRectangle entries with only tmpRect and
        /// pageNumber set. Because tmpRect is a canvas element, the new entries refer to the same
        /// shapes as the source. Other fields of the source entries are not carried over.
        /// </summary>
        public FrameLessRec copySortedDictionary(string key, SortedDictionary<int, List<createRectangle>> recListSd, int tabIndex, string tabRecName)
        {
            var recList = new List<createRectangle>();
            var frameLessRec = new FrameLessRec();
            frameLessRec.TabInex = tabIndex;
            frameLessRec.TabRecName = tabRecName;
            foreach (var dic in recListSd)
            {
                // A fresh list for each page, so pages never share a list in the result.
                recList = new List<createRectangle>();
                foreach (var cRec in dic.Value)
                {
                    var createRec = new createRectangle
                    {
                        tmpRect = cRec.tmpRect,
                        pageNumber = cRec.pageNumber
                    };
                    recList.Add(createRec);
                }
                frameLessRec.CreateRectangles.Add(dic.Key, recList);
            }

            return frameLessRec;
        }


        #endregion

        #region メソッド

        /// <summary>
        /// 枠なし操作マニュアル表示
        /// </summary>
        /// <param name="FreeFormatTabEnum"></param>
        /// <param name="message"></param>
        /// <param name="isCorrectSheetReading"></param>
        private void checkWizardHelp(FreeFormatTabEnum FreeFormatTabEnum, string message, bool isCorrectSheetReading)
        {
            // The manual window is shown only while the IsShowManual user setting is false, which
            // is also its default. It opens modeless, and the field keeps only the latest window.
            bool isShowManual = ConfigControler.GetUserConfigValue<bool>("IsShowManual", false);
            if (!isShowManual)
            {
                this.windowFreeFormatManual = new WindowFreeFormatManual(this, FreeFormatTabEnum, isCorrectSheetReading);
                this.windowFreeFormatManual.Show();
            }
        }

        /// <summary>
        /// 枠なしウィザードスタート
        /// </summary>
        /// <param name="FreeFormatTabEnum"></param>
        /// <param name="isCorrectSheetReading"></param>
        public void sheetSettingWizard(FreeFormatTabEnum FreeFormatTabEnum, bool isCorrectSheetReading)
        {
            // Each field step enables its own tab and disables the previous step's, giving the
            // sequence Question, Number, Name, Score, Category. The question steps re-enable every
            // tab. The oldFramelessTabIndex values must match the TabIndex numbers that
            // reCreateRec and nowSelectedRecDelete switch on, which are the tabs' TabIndex values:
            // (int)FreeFormatTabEnum of the tab's step.
            switch (FreeFormatTabEnum)
            {
                case FreeFormatTabEnum.ScoreRec:

                    // The four field steps set this flag to true; the two question steps set it to
                    // false.
                    this.isFrameLessFirstSheetRead = true;

                    #region ウィザード

                    #region 指定欄

                    this.ucFrameLessScore.tbxTutorial.Text = "合計得点欄を指定してください。\r\n\r\n" +
                        " 答案シート上をドラッグ\r\nまたは、枠を調整してください。\r\n\r\n\r\n削除：Deleteキー";

                    #endregion
                    #endregion

                    this.tabItemScore.IsEnabled = true;

                    this.tabItemName.IsEnabled = false;

                    this.tbcAll.SelectedItem = this.tabItemScore;

                    // Order matters here. The delete uses the previous step's index, reCreateRec
                    // then draws this step's rectangles, and only afterwards is
                    // oldFramelessTabIndex moved to this step.
                    this.nowSelectedRecDelete();
                    this.reCreateRec(this.tabItemScore);
                    this.mem_ucSheetPage.SetNowSelectedFrameLessWizrd(FreeFormatTabEnum);
                    FreeFormat.nowSelectedFrameLessWizrd = FreeFormatTabEnum;
                    FreeFormat.oldFramelessTabIndex = (int)FreeFormatTabEnum.ScoreRec;

                    break;

                case FreeFormatTabEnum.NumberRec:

                    this.isFrameLessFirstSheetRead = true;

                    #region ウィザード

                    #region 指定欄

                    this.ucFrameLessNumber.tbxTutorial.Text = "番号記述欄を指定してください。\r\n\r\n" +
                        " 答案シート上をドラッグ\r\nまたは、枠を調整してください。\r\n\r\n\r\n削除：Deleteキー";

                    #endregion
                    #endregion

                    this.tabItemNumber.IsEnabled = true;

                    this.tabItemQuestion.IsEnabled = false;

                    this.tbcAll.SelectedItem = this.tabItemNumber;

                    this.nowSelectedRecDelete();
                    this.reCreateRec(this.tabItemNumber);
                    this.mem_ucSheetPage.SetNowSelectedFrameLessWizrd(FreeFormatTabEnum);
                    FreeFormat.nowSelectedFrameLessWizrd = FreeFormatTabEnum;
                    FreeFormat.oldFramelessTabIndex = (int)FreeFormatTabEnum.NumberRec;

                    // Of all the steps, only the number step offers the manual window.
                    this.checkWizardHelp(FreeFormatTabEnum, "番号", isCorrectSheetReading);

                    break;

                case FreeFormatTabEnum.NameRec:
                    this.isFrameLessFirstSheetRead = true;
                    #region ウィザード

                    #region 指定欄

                    this.ucFrameLessName.tbxTutorial.Text = "氏名記述欄を指定してください。\r\n\r\n" +
                        " 答案シート上をドラッグ\r\nまたは、枠を調整してください。\r\n\r\n\r\n削除：Deleteキー";

                    #endregion
                    #endregion

                    this.tabItemName.IsEnabled = true;

                    this.tabItemNumber.IsEnabled = false;

                    this.tbcAll.SelectedItem = this.tabItemName;

                    this.nowSelectedRecDelete();
                    this.reCreateRec(this.tabItemName);
                    this.mem_ucSheetPage.SetNowSelectedFrameLessWizrd(FreeFormatTabEnum);
                    FreeFormat.nowSelectedFrameLessWizrd = FreeFormatTabEnum;
                    FreeFormat.oldFramelessTabIndex = (int)FreeFormatTabEnum.NameRec;

                    break;

                case FreeFormatTabEnum.CategoryRec:

                    this.isFrameLessFirstSheetRead = true;

                    #region ウィザード

                    #region 指定欄

                    this.ucFrameLessCategory.tbxTutorial.Text = "分類項目得点欄を指定してください。\r\n\r\n" +
                        " 答案シート上をドラッグ\r\nまたは、枠を調整してください。\r\n\r\n\r\n削除：Deleteキー";

                    #endregion

                    #endregion

                    this.tabItemCategory.IsEnabled = true;

                    this.tabItemScore.IsEnabled = false;

                    this.tbcAll.SelectedItem = this.tabItemCategory;

                    this.nowSelectedRecDelete();
                    this.reCreateRec(this.tabItemCategory);
                    this.mem_ucSheetPage.SetNowSelectedFrameLessWizrd(FreeFormatTabEnum);
                    FreeFormat.nowSelectedFrameLessWizrd = FreeFormatTabEnum;
                    FreeFormat.oldFramelessTabIndex = (int)FreeFormatTabEnum.CategoryRec;

                    break;

                case FreeFormatTabEnum.QuestionRec:

                    // Returning to the question step unlocks all tabs, undoing the
                    // one-tab-at-a-time locking of the field steps.
                    this.isFrameLessFirstSheetRead = false;

                    foreach (TabItem item in this.tbcAll.Items)
                    {
                        item.IsEnabled = true;
                    }

                    this.tbcAll.SelectedItem = this.tabItemQuestion;

                    this.nowSelectedRecDelete();
                    this.reCreateRec(this.tabItemQuestion);
                    this.mem_ucSheetPage.SetNowSelectedFrameLessWizrd(FreeFormatTabEnum);
                    FreeFormat.nowSelectedFrameLessWizrd = FreeFormatTabEnum;
                    FreeFormat.oldFramelessTabIndex = (int)FreeFormatTabEnum.QuestionRec;

                    //問題領域検出の列数値がページごとで異なるので対応 (暫定対置)
                    if (isTurned)
                    {
                        // When isTurned is set, each page is selected in turn so SetAnserErea can
                        // re-run detection for it. The original tab selection is then restored and
                        // the flag is cleared so this runs once.
                        var tmpNum = this.Tab1.SelectedIndex;
                        // 枠なし回転時の合計得点一時保存に失敗するのを修正
                        for (int i = 0; i < this.sheetPageCount; i++)
                        {
                            this.Tab1.SelectedIndex = i;
                            this.SetAnserErea(i);
                        }
                        this.Tab1.SelectedIndex = tmpNum;
                        isTurned = false;
                    }

                    break;

                case FreeFormatTabEnum.SectionRec:

                    this.isFrameLessFirstSheetRead = false;

                    foreach (TabItem item in this.tbcAll.Items)
                    {
                        item.IsEnabled = true;
                    }

                    // The section step shows the question tab, so reCreateRec takes its
                    // QuestionRec branch. The lines after it then overwrite the wizard state with
                    // SectionRec.
                    this.tbcAll.SelectedItem = this.tabItemQuestion;

                    this.nowSelectedRecDelete();
                    this.reCreateRec(this.tabItemQuestion);
                    this.mem_ucSheetPage.SetNowSelectedFrameLessWizrd(FreeFormatTabEnum);
                    FreeFormat.nowSelectedFrameLessWizrd = FreeFormatTabEnum;
                    FreeFormat.oldFramelessTabIndex = (int)FreeFormatTabEnum.SectionRec;

                    //問題領域検出の列数値がページごとで異なるので対応 (暫定対置)
                    if (isTurned)
                    {

                        // nowSelectedFrameLessWizrd was just set to SectionRec, so SetAnserErea's
                        // QuestionRec guard fails here. This loop then only cycles the tab
                        // selection and clears isTurned.
                        var tmpNum = this.Tab1.SelectedIndex;
                        // 枠なし回転時の合計得点一時保存に失敗するのを修正
                        for (int i = 0; i < this.sheetPageCount; i++)
                        {
                            this.Tab1.SelectedIndex = i;
                            this.SetAnserErea(i);
                        }
                        this.Tab1.SelectedIndex = tmpNum;
                        isTurned = false;
                    }

                    break;
            }
        }
        /// <summary>
        /// 回答欄自動検出
        /// </summary>
        /// <param name="selectedIndex"></param>
        private void SetAnserErea(int selectedIndex)
        {
            // Auto-detection runs only before any sheet has been read, while the auto-setup box is
            // checked, and during the question step.
            if (this.readCount == 0 && this.chkAutoSetupAnswer.IsChecked == true
                   && nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec)
            {
                //最初に読み取ったシートを項目記入対象のシートとする
                var path = getImageSourceFilePathToTargetSheetPageNumber(selectedIndex + 1);

                // The image path for the page must be non-empty and exist on disk; otherwise
                // nothing changes.
                if (path.Length > 0 && File.Exists(path))
                {

                    //項目記入対象のシートが複数ある場合は改頁後の先頭から
                    if (selectedIndex + 1 == 1 && this.sheetPageCount == 2)
                    {
                        this.nudAttendancePercent.Value = this.displayTableRowIndex_FirstPage + 1;
                    }
                    else
                    {
                        this.nudAttendancePercent.Value = this.GetDisplayTableOfLastSD(selectedIndex + 1) + 1;
                    }


                    // The image is loaded with its own stored angle, and the page angle is then
                    // taken from that page's entry in mem_ucSheetPageList.
                    this.mem_ucSheetPage.setImgSource(path, ImageControler.getImageAngle(Path.GetFullPath(path)));
                    this.sheetPage_Angle = this.mem_ucSheetPageList[selectedIndex].SheetPage_Angle;


                    // Existing question settings are removed before detection. The numeric value
                    // then becomes the display table's row count + 1, so it points one past the
                    // rows found.
                    this.deleatQuestionSettingAll();
                    double percentage = this.getSheetPageAnswerAreaMaxScale();
                    this.mem_ucSheetPage.autoSetAnserErea(path, percentage, DefQs.GetColumnName_displayTable_QuestionName());

                    nudAttendancePercent.Value = this.displayQuestionSettingDt.Rows.Count + 1;
                }
            }
        }
        /// <summary>
        /// Keeps the static wizard step and the sheet page's tab enum in step; reCreateRec relies
        /// on this before drawing.
        /// </summary>
        private void setNowSelectedFrameLessWizrd(FreeFormatTabEnum FreeFormatTabEnum)
        {
            nowSelectedFrameLessWizrd = FreeFormatTabEnum;

            mem_ucSheetPage.nowSelectedTabEnum = FreeFormatTabEnum;
        }

        /// <summary>
        /// TabItemxXクリック後、現在指定している番号記述欄・合計得点欄・氏名記述欄を削除し
        /// 現在押下してタブの番号記述欄・合計得点欄・氏名記述欄を表示
        /// 「番号記述欄」→「合計得点欄」→「氏名記述欄」切り替えで矩形表示するための対応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbcAll_SelectionChanged_1(object sender, MouseButtonEventArgs e)
        {

            // Runs only when the clicked tab differs from the tab last recorded, so clicking the
            // tab already shown does nothing. The old tab's rectangles are removed, the new tab's
            // are drawn and the list box is rebuilt. The recorded index is updated even when no
            // sheet page exists.
            var tabItem = sender as TabItem;

            if (null != tabItem && tabItem.TabIndex != oldFramelessTabIndex)
            {
                if (null != this.mem_ucSheetPage)
                {
                    nowSelectedRecDelete();

                    this.reCreateRec(tabItem);

                    this.clearLbxItemForFrameLess();
                    this.frameLessListBoxItemAdd();
                }

                oldFramelessTabIndex = tabItem.TabIndex;
            }
        }
        /// <summary>
        /// 枠なし：リセボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void frameLessResetButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 枠なし：設定枠賃以内削除
        /// </summary>
        public void frameLessRecAllDelete()
        {
            // The static index is pointed at 1 through Count in turn so nowSelectedRecDelete
            // clears each tab's list, then it is restored. QuestionRec and SectionRec share one
            // list, and any index past the enum's values only reaches ResetTangle.
            var oldFramelessTabIndex = FreeFormat.oldFramelessTabIndex;
            for (int i = 0; i < this.mem_ucSheetPage.FrameLessAndSheetManageRecList.Count; i++)
            {
                FreeFormat.oldFramelessTabIndex = (i + 1);
                this.nowSelectedRecDelete();
            }
            FreeFormat.oldFramelessTabIndex = oldFramelessTabIndex;
        }

        /// <summary>
        /// 未ウィザードで設定した枠を削除
        /// </summary>
        public void nowSelectedRecDelete()
        {
            // Removes from the canvas the current page's rectangles for the tab named by
            // oldFramelessTabIndex. Each rectangle is removed through the sheet page of its own
            // pageNumber, which is 1-based, hence the -1. The loops run backwards, and the Count
            // check skips indexes left past the end if the list shrinks during removal.
            List<createRectangle> createRectList;
            ucSheetPage ucsp;
            switch (oldFramelessTabIndex)
            {
                case (int)FreeFormatTabEnum.QuestionRec:
                case (int)FreeFormatTabEnum.SectionRec:
                    // Before removal, the question section entry is pointed at createRectListSD,
                    // so both refer to the same dictionary; reCreateRec does the reverse
                    // assignment.
                    this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles = this.createRectListSD;
                    createRectList = this.createRectListSD[this.selectionPageNumber];
                    for (int i = (createRectList.Count - 1); 0 <= i; i--)
                    {
                        if (createRectList.Count > i)
                        {
                            var tmpRect = createRectList[i];
                            ucsp = this.mem_ucSheetPageList[tmpRect.pageNumber - 1];
                            // The question lists pass the whole entry to removeRectangle; the
                            // other sections pass only its tmpRect shape.
                            ucsp.removeRectangle(tmpRect);
                        }
                    }
                    break;
                case (int)FreeFormatTabEnum.ScoreRec:
                    createRectList = this.mem_ucSheetPage.createRecListScoreSD[this.selectionPageNumber];
                    for (int i = (createRectList.Count - 1); 0 <= i; i--)
                    {
                        if (createRectList.Count > i)
                        {
                            var tmpRect = createRectList[i];
                            ucsp = this.mem_ucSheetPageList[tmpRect.pageNumber - 1];
                            ucsp.removeRectangle(tmpRect.tmpRect);
                        }
                    }
                    break;

                case (int)FreeFormatTabEnum.NumberRec:
                    createRectList = this.mem_ucSheetPage.createRecListNumberSD[this.selectionPageNumber];
                    for (int i = (createRectList.Count - 1); 0 <= i; i--)
                    {
                        if (createRectList.Count > i)
                        {
                            var tmpRect = createRectList[i];
                            ucsp = this.mem_ucSheetPageList[tmpRect.pageNumber - 1];
                            ucsp.removeRectangle(tmpRect.tmpRect);
                        }
                    }
                    break;
                case (int)FreeFormatTabEnum.NameRec:
                    createRectList = this.mem_ucSheetPage.createRecListNameSD[this.selectionPageNumber];
                    for (int i = (createRectList.Count - 1); 0 <= i; i--)
                    {
                        if (createRectList.Count > i)
                        {
                            var tmpRect = createRectList[i];
                            ucsp = this.mem_ucSheetPageList[tmpRect.pageNumber - 1];
                            ucsp.removeRectangle(tmpRect.tmpRect);
                        }
                    }
                    break;
                case (int)FreeFormatTabEnum.CategoryRec:
                    createRectList = this.mem_ucSheetPage.createRecListCategorySD[this.selectionPageNumber];
                    for (int i = (createRectList.Count - 1); 0 <= i; i--)
                    {
                        if (createRectList.Count > i)
                        {
                            var tmpRect = createRectList[i];
                            ucsp = this.mem_ucSheetPageList[tmpRect.pageNumber - 1];
                            ucsp.removeRectangle(tmpRect.tmpRect);
                        }
                    }
                    break;
            }
            // ResetTangle runs for every index, including values that match no case.
            this.mem_ucSheetPage.ResetTangle();
        }

        /// <summary>
        /// 枠ありウィザードの枠を表示
        /// </summary>
        /// <param name="tabItem"></param>
        private void reCreateRec(TabItem tabItem)
        {
            // Draws the rectangles of the section that matches the tab's TabIndex for the current
            // page, and makes that list the sheet page's createRectList. Each branch also sets the
            // wizard step to match. The field branches add their shapes without checking the
            // canvas first, so the previous tab's shapes must already have been removed by
            // nowSelectedRecDelete.
            switch (tabItem.TabIndex)
            {
                case (int)FreeFormatTabEnum.QuestionRec:
                    //一時変数に退避
                    var oldSelectedWizard = nowSelectedFrameLessWizrd;

                    //②添削解答欄を一時的に片付ける
                    setNowSelectedFrameLessWizrd(FreeFormatTabEnum.QuestionRec);

                    if (this.isFrameLess)
                    {
                        // In frameless mode the form's dictionary is pointed at the question
                        // section's dictionary, so later edits through either are seen by both.
                        this.createRectListSD = this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles;
                    }
                    foreach (createRectangle cRect in this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles[this.selectionPageNumber])
                    {
                        // WPF does not allow the same element to be added twice to a panel's
                        // children. The check keeps repeat visits from re-adding shapes, together
                        // with their label text blocks.
                        if (!this.mem_ucSheetPage.canvas1.Children.Contains(cRect.tmpRect))
                        {
                            this.mem_ucSheetPage.canvas1.Children.Add(cRect.tmpRect);
                            this.mem_ucSheetPage.canvas1.Children.Add(cRect.tmpTextBlock);
                        }
                    }
                    this.mem_ucSheetPage.createRectList = this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles[this.selectionPageNumber];
                    // Question labels use the question-name column with an empty value; the
                    // section step below uses the score column with "0,0" instead.
                    this.mem_ucSheetPage.chgTmpRectListTextBlock(DefQs.GetColumnName_displayTable_QuestionName(), "");

                    if (oldSelectedWizard != FreeFormatTabEnum.QuestionRec)
                    {
                        this.setlbx_createRectItems_TargetSheetPage(selectionPageNumber);

                        //枠なし回転の分類項目が設定されているか確認
                        foreach (var val in charRecSettingList)
                        {
                            // Settings with a character-recognition type of zero are skipped; only
                            // the rest are marked.
                            if ((ulong)val.CharacterRecognitionType == 0) continue;

                            for (int i = 0; i < listBox1.Items.Count; i++)
                            {
                                // Category items are matched by list position against TargetIndex.
                                // Plain items are expected to hold a StackPanel of ListBoxItems
                                // with TextBox content, matched by text against QuestionName.
                                // Either kind is marked only on the setting's own page.
                                if (listBox1.Items[i].GetType() == typeof(CategoryItemListBoxItem))
                                {
                                    CategoryItemListBoxItem CategoryItemLBI = (CategoryItemListBoxItem)listBox1.Items[i];
                                    //インデックスと問題番号が一致すれば紫枠を付ける。

                                    if (i == val.TargetIndex)
                                    {
                                        if (selectionPageNumber == val.PageNumber)
                                        {
                                            CategoryItemLBI.BorderBrush = System.Windows.Media.Brushes.MediumPurple;
                                        }
                                    }
                                }
                                else if (listBox1.Items[i].GetType() == typeof(ListBoxItem))
                                {
                                    StackPanel stackPanel = ((ListBoxItem)listBox1.Items[i]).Content as StackPanel;
                                    for (int j = 0; j < stackPanel.Children.Count; j++)
                                    {
                                        string rawBlockText = ((TextBox)(stackPanel.Children[j] as ListBoxItem).Content).Text;
                                        if (selectionPageNumber == val.PageNumber)
                                        {
                                            if (val.QuestionName == rawBlockText)
                                            {
                                                ((ListBoxItem)(stackPanel.Children[j])).BorderBrush = System.Windows.Media.Brushes.MediumPurple;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }


                    break;

                case (int)FreeFormatTabEnum.ScoreRec:
                    //③合計得点欄を設定する
                    setNowSelectedFrameLessWizrd(FreeFormatTabEnum.ScoreRec);

                    foreach (createRectangle rectangle in this.mem_ucSheetPage.FrameLessAndSheetManageRecList["③合計得点欄を設定する"].CreateRectangles[this.selectionPageNumber])
                    {
                        this.mem_ucSheetPage.canvas1.Children.Add(rectangle.tmpRect);
                    }

                    this.mem_ucSheetPage.createRectList = this.mem_ucSheetPage.FrameLessAndSheetManageRecList["③合計得点欄を設定する"].CreateRectangles[this.selectionPageNumber];

                    break;

                case (int)FreeFormatTabEnum.NumberRec:
                    //①番号記述欄を設定する
                    setNowSelectedFrameLessWizrd(FreeFormatTabEnum.NumberRec);

                    // Section keys are numbered by the sheet's layout rather than by the wizard's
                    // step order: number ①, name ②, total score ③ and category ④. The cancel
                    // handler uses the same keys.
                    foreach (createRectangle rectangle in this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①番号欄を設定する"].CreateRectangles[this.selectionPageNumber])
                    {
                        this.mem_ucSheetPage.canvas1.Children.Add(rectangle.tmpRect);
                    }
                    this.mem_ucSheetPage.createRectList = this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①番号欄を設定する"].CreateRectangles[this.selectionPageNumber];
                    break;

                case (int)FreeFormatTabEnum.NameRec:
                    //②氏名欄を設定する
                    setNowSelectedFrameLessWizrd(FreeFormatTabEnum.NameRec);

                    foreach (createRectangle rectangle in this.mem_ucSheetPage.FrameLessAndSheetManageRecList["②氏名欄を設定する"].CreateRectangles[this.selectionPageNumber])
                    {
                        this.mem_ucSheetPage.canvas1.Children.Add(rectangle.tmpRect);
                    }
                    this.mem_ucSheetPage.createRectList = this.mem_ucSheetPage.FrameLessAndSheetManageRecList["②氏名欄を設定する"].CreateRectangles[this.selectionPageNumber];
                    break;

                case (int)FreeFormatTabEnum.CategoryRec:
                    //④分類項目得点欄を設定する
                    setNowSelectedFrameLessWizrd(FreeFormatTabEnum.CategoryRec);

                    foreach (createRectangle rectangle in this.mem_ucSheetPage.FrameLessAndSheetManageRecList["④分類項目得点欄を設定する"].CreateRectangles[this.selectionPageNumber])
                    {
                        this.mem_ucSheetPage.canvas1.Children.Add(rectangle.tmpRect);
                    }
                    this.mem_ucSheetPage.createRectList = this.mem_ucSheetPage.FrameLessAndSheetManageRecList["④分類項目得点欄を設定する"].CreateRectangles[this.selectionPageNumber];
                    break;

                case (int)FreeFormatTabEnum.SectionRec:
                    //②添削解答欄を設定する
                    setNowSelectedFrameLessWizrd(FreeFormatTabEnum.SectionRec);

                    if (this.isFrameLess)
                    {
                        this.createRectListSD = this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles;
                    }
                    foreach (createRectangle cRect in this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles[this.selectionPageNumber])
                    {
                        if (!this.mem_ucSheetPage.canvas1.Children.Contains(cRect.tmpRect))
                        {
                            this.mem_ucSheetPage.canvas1.Children.Add(cRect.tmpRect);
                            this.mem_ucSheetPage.canvas1.Children.Add(cRect.tmpTextBlock);
                        }
                    }
                    this.mem_ucSheetPage.createRectList = this.mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles[this.selectionPageNumber];
                    this.mem_ucSheetPage.chgTmpRectListTextBlock(DefQs.GetColumnName_displayTable_Score(), "0,0");
                    // The first category group is selected whenever any exist, so the section step
                    // always starts from a group.
                    if (this.cmbCategoryGroup.Items.Count > 0)
                    {
                        this.cmbCategoryGroup.SelectedIndex = 0;
                    }

                    break;
            }
        }
        #endregion

        /// <summary>
        /// 枠なしウィザードのキャンセルボタンを押されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcFrameLessWizard_ClickCancelButton(object sender, RoutedEventArgs e)
        {

            // Hides the Next and Cancel buttons on all four field controls and removes the shapes
            // shown for the current tab. It then empties, on every page, the list of the step
            // being cancelled and returns the wizard to the question step. The question and
            // section steps match no case below, so their rectangles are kept.
            this.ucFrameLessCategory.btnNumberNext.Visibility = Visibility.Collapsed;
            this.ucFrameLessName.btnNumberNext.Visibility = Visibility.Collapsed;
            this.ucFrameLessNumber.btnNumberNext.Visibility = Visibility.Collapsed;
            this.ucFrameLessScore.btnNumberNext.Visibility = Visibility.Collapsed;

            this.ucFrameLessCategory.btnNumberCancel.Visibility = Visibility.Collapsed;
            this.ucFrameLessName.btnNumberCancel.Visibility = Visibility.Collapsed;
            this.ucFrameLessNumber.btnNumberCancel.Visibility = Visibility.Collapsed;
            this.ucFrameLessScore.btnNumberCancel.Visibility = Visibility.Collapsed;

            this.nowSelectedRecDelete();

            for (int i = 0; i < sheetPageCount; i++)
            {
                var pageNumber = i + 1; //ページ数

                switch (nowSelectedFrameLessWizrd)
                {
                    case FreeFormatTabEnum.CategoryRec:
                        // Each page has its own section dictionary, and within it only the list
                        // under that same page number is cleared. Pages without that key are
                        // skipped.
                        if (this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["④分類項目得点欄を設定する"].CreateRectangles.ContainsKey(pageNumber))
                        {
                            // Shapes are removed from their canvases before the list is cleared;
                            // the reverse order would leave them on screen with nothing referring
                            // to them.
                            CanCelWizard(this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["④分類項目得点欄を設定する"].CreateRectangles[pageNumber]);
                            this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["④分類項目得点欄を設定する"].CreateRectangles[pageNumber].Clear();
                        }
                        break;

                    case FreeFormatTabEnum.NumberRec:
                        if (this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["①番号欄を設定する"].CreateRectangles.ContainsKey(pageNumber))
                        {
                            CanCelWizard(this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["①番号欄を設定する"].CreateRectangles[pageNumber]);
                            this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["①番号欄を設定する"].CreateRectangles[pageNumber].Clear();
                        }
                        break;

                    case FreeFormatTabEnum.NameRec:
                        if (this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["②氏名欄を設定する"].CreateRectangles.ContainsKey(pageNumber))
                        {
                            CanCelWizard(this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["②氏名欄を設定する"].CreateRectangles[pageNumber]);
                            this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["②氏名欄を設定する"].CreateRectangles[pageNumber].Clear();
                        }
                        break;

                    case FreeFormatTabEnum.ScoreRec:
                        if (this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["③合計得点欄を設定する"].CreateRectangles.ContainsKey(pageNumber))
                        {
                            CanCelWizard(this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["③合計得点欄を設定する"].CreateRectangles[pageNumber]);
                            this.mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["③合計得点欄を設定する"].CreateRectangles[pageNumber].Clear();
                        }
                        break;
                }
            }

            // Cancelling always ends at the question step, with isCorrectSheetReading passed as
            // true.
            this.sheetSettingWizard(FreeFormatTabEnum.QuestionRec, true);
        }

        /// <summary>
        /// Removes each entry's rectangle from the sheet page of its own 1-based pageNumber,
        /// walking backwards. The list itself is left for the caller to clear.
        /// </summary>
        private void CanCelWizard(List<createRectangle> createRectList)
        {
            for (int i = (createRectList.Count - 1); 0 <= i; i--)
            {
                if (createRectList.Count > i)
                {
                    var tmpRect = createRectList[i];
                    var ucsp = this.mem_ucSheetPageList[tmpRect.pageNumber - 1];
                    ucsp.removeRectangle(tmpRect);
                }
            }
        }
    }
}
