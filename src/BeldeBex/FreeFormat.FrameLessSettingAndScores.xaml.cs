/*
 * Runs the frameless setup wizard of the free-format window and the score and category buttons of
 * the question settings. The wizard steps through the number, name, total-score and category tabs.
 * The user's rectangles for each page are kept in dictionaries keyed by page number and by the
 * tab's label text. They can be turned into DataTable rows in millimetres, or reloaded from saved
 * parts and drawn as fixed red outlines. The label strings are shared keys between
 * FrameLessAndSheetManageRecList, frameLessCreateRectListSD, the tab headers and
 * addRow_frameLessDt, so all four must match character for character. Score and category buttons
 * write into the rows of displayQuestionSettingDt that belong to the rectangles selected in
 * tmpGroupRect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CommonXDAO;
using Core;
using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;
using System.Data.SqlClient;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Data.Common;

namespace BeldeBex
{
    public partial class FreeFormat : Window
    {
        /// <summary>
        /// Moves the wizard one step on from oldFramelessTabIndex, in the order number, name,
        /// score, category, question; any other index does nothing. The index is compared against
        /// the enum cast to int, so the enum values must equal the tab indexes stored there.
        /// </summary>
        private void UcFrameLessWizard_ClickNextButton(object sender, RoutedEventArgs e)
        {
            switch (oldFramelessTabIndex)
            {
                case (int)FreeFormatTabEnum.NumberRec:
                    sheetSettingWizard(FreeFormatTabEnum.NameRec, true);
                    break;
                case (int)FreeFormatTabEnum.NameRec:
                    sheetSettingWizard(FreeFormatTabEnum.ScoreRec, true);
                    break;
                case (int)FreeFormatTabEnum.ScoreRec:
                    sheetSettingWizard(FreeFormatTabEnum.CategoryRec, true);
                    break;
                case (int)FreeFormatTabEnum.CategoryRec:
                    // Only the step out of the category tab hides Next and Cancel on all four
                    // frameless controls, undoing what setWizardController showed.
                    ucFrameLessCategory.btnNumberNext.Visibility = Visibility.Collapsed;
                    ucFrameLessName.btnNumberNext.Visibility     = Visibility.Collapsed;
                    ucFrameLessNumber.btnNumberNext.Visibility   = Visibility.Collapsed;
                    ucFrameLessScore.btnNumberNext.Visibility    = Visibility.Collapsed;
                    
                    ucFrameLessCategory.btnNumberCancel.Visibility = Visibility.Collapsed;
                    ucFrameLessName.btnNumberCancel.Visibility     = Visibility.Collapsed;
                    ucFrameLessNumber.btnNumberCancel.Visibility   = Visibility.Collapsed;
                    ucFrameLessScore.btnNumberCancel.Visibility    = Visibility.Collapsed;
                    sheetSettingWizard(FreeFormatTabEnum.QuestionRec, true);
                    break;
            }
        }

        /// <summary>
        /// フレームレスのボタンの処理
        /// </summary>
        private void setWizardController()
        {
            // Puts the window into wizard mode: it sets isFrameLessFirstSheetRead, disables five
            // tab items so their headers cannot be clicked, and shows Next and Cancel on each of
            // the four frameless controls.
            isFrameLessFirstSheetRead = true;
            tabItemCategory.IsEnabled = false;
            tabItemName.IsEnabled     = false;
            tabItemNumber.IsEnabled   = false;
            tabItemScore.IsEnabled    = false;
            tabItemSection.IsEnabled = false;
            ucFrameLessCategory.btnNumberNext.Visibility = Visibility.Visible;
            ucFrameLessName.btnNumberNext.Visibility     = Visibility.Visible;
            ucFrameLessNumber.btnNumberNext.Visibility   = Visibility.Visible;
            ucFrameLessScore.btnNumberNext.Visibility    = Visibility.Visible;
            
            ucFrameLessCategory.btnNumberCancel.Visibility = Visibility.Visible;
            ucFrameLessName.btnNumberCancel.Visibility     = Visibility.Visible;
            ucFrameLessNumber.btnNumberCancel.Visibility   = Visibility.Visible;
            ucFrameLessScore.btnNumberCancel.Visibility    = Visibility.Visible;
        }

        /// <summary>
        /// sheetInfoEntityにフレームレスの番号欄・氏名欄・合計得点欄の作成した行情報を追加
        /// </summary>
        /// <param name="FreeFormatTabEnum">タブ番号・氏名・得点</param>
        /// <param name="frameLessDt">フレームレスのDataTable(pageNumber,isFrameLessFirstSheetRead,0,Xmm,Ymm,Widthmm,Heightmm)</param>
        /// <param name="keyName">ラベル名(合計得点欄、氏名欄、番号欄)</param>
        private void createFrameLessSheetInfo(FreeFormatTabEnum FreeFormatTabEnum,ref System.Data.DataTable frameLessDt,string keyName)
        {
            // Walks pages 1 to Count, so the keys of frameLessCreateRectListSD are expected to run
            // from 1 with no gaps; a missing page number throws KeyNotFoundException. For each
            // page it takes the rectangles stored under keyName and appends one row per rectangle
            // through addRow_frameLessDt.
            for (int i = 0; i < mem_ucSheetPage.frameLessCreateRectListSD.Count; i++)
            {
                int pageNumber = i + 1;
                // The inner CreateRectangles dictionary is also keyed by page number, because
                // createFrameLessRectListSD stores each page's lists under that page's own number.
                SortedDictionary<int,List<createRectangle>> oneSheetGroup = mem_ucSheetPage.frameLessCreateRectListSD[pageNumber][keyName].CreateRectangles;
                for (int j = 0; j < oneSheetGroup.Count; j++)
                {
                    List<createRectangle> frameLessMAChmea = oneSheetGroup[pageNumber];
                    for (int k = 0; k < frameLessMAChmea.Count; k++)
                    {
                        // The row index is recomputed from Rows.Count on every call, so if
                        // addRow_QuestionDt appends a row, a table that starts with 3 rows gets
                        // indexes 4, 5, 6 and so on.
                        addRow_frameLessDt(keyName,frameLessMAChmea[k],ref frameLessDt, frameLessDt.Rows.Count+1);
                    }
                }
            }
        }

        /// <summary>
        /// データテーブルにユーザーが追加した作成枠と一致する行情報を追加します。
        /// </summary>
        /// <param name="displayCategoryName">表示するタブ名（合計得点欄など）</param>
        /// <param name="createRect">一つの作成枠</param>
        /// <param name="frameLessDt">追加するデータテーブル</param>
        /// <param name="idx">データテーブルの何行目に追加するか</param>
        private void addRow_frameLessDt(string displayCategoryName,createRectangle createRect,ref System.Data.DataTable frameLessDt,long idx)
        {
            // Converts one rectangle's canvas position and size from pixels to millimetres. X and
            // width use the X conversion, and Y and height use the Y conversion. It then picks an
            // Options string by matching the label and hands everything to
            // digiRakuFreeFormatIf.addRow_QuestionDt at row idx.
            createRectangle _createRect = createRect;
            System.Windows.Shapes.Rectangle _tmpRect = _createRect.tmpRect;
            long _pageNumber = _createRect.pageNumber;
            // Canvas.GetLeft and Canvas.GetTop return NaN for an element whose position was never
            // set, and that NaN would go straight into the mm values.
            double block_X      = mem_ucSheetPage.PixToMmeterX(Canvas.GetLeft(_tmpRect));
            double block_Y      = mem_ucSheetPage.PixToMmeterY(Canvas.GetTop(_tmpRect));
            double block_Width  = mem_ucSheetPage.PixToMmeterX(_tmpRect.Width);
            double block_Height = mem_ucSheetPage.PixToMmeterY(_tmpRect.Height);
            // None of the three labels below matches the category label, so category rows keep an
            // empty options string.
            string options      = "";
            if (displayCategoryName == "①番号欄を設定する")
            {
                // The column count is the current size of CreateRecListNumber; for example, 8
                // rectangles give "Options=3,SpecificationCol=8".
                options = "Options=3,SpecificationCol=" + mem_ucSheetPage.CreateRecListNumber.Count;//読み方と列をセット
            }
            if(displayCategoryName == "③合計得点欄を設定する")
            {
                options = "Options=3";//左上から下へ読む指定
            }
            if (displayCategoryName == "②氏名欄を設定する")
            {
                // Uses the same form as the number field, with the count taken from
                // CreateRecListName.
                options = "Options=3,SpecificationCol=" + mem_ucSheetPage.CreateRecListName.Count;//左上から下へ読む、読む個数を指定
            }

            digiRakuFreeFormatIf.addRow_QuestionDt(ref frameLessDt, idx, displayCategoryName, block_X, block_Y, block_Width, block_Height, _pageNumber, options);
        }

        /// <summary>
        /// キーボードから遮蔽枠のListBoxを削除します。
        /// </summary>
        private void ListBoxFrameLess_KeyDown(object sender,KeyEventArgs e)
        {
            // Delete works only while readCount is 0. In frameless mode it removes the selected
            // rectangle from the current page's list for the active wizard tab and from the sheet
            // page, and then removes the list entry.
            if (e.Key == Key.Delete)
            {
                if (readCount == 0)
                {
                    ListBox listBox = sender as ListBox;
                    var deleteItem = listBox.SelectedItem;
                    if(deleteItem != null)
                    {
                        // The list box index is used both as the position in the page's rectangle
                        // list and as the argument to removeRectangle, so list items must stay in
                        // the same order as the rectangles.
                        int idx = listBox.SelectedIndex;
                        if (isFrameLess)
                        {
                            // Any other wizard value, such as the section tab, removes nothing
                            // from the sheet page; only the list box entry further down is
                            // removed.
                            switch (nowSelectedFrameLessWizrd)
                            {
                                case FreeFormatTabEnum.NameRec:
                                    mem_ucSheetPage.FrameLessAndSheetManageRecList["②氏名欄を設定する"].CreateRectangles[selectionPageNumber].RemoveAt(idx);//mmなどのDataTableをmem_ucSheetPage.xxx.remove()したのと同じ
                                    mem_ucSheetPage.removeRectangle(idx);
                                    break;
                                case FreeFormatTabEnum.NumberRec:
                                    mem_ucSheetPage.FrameLessAndSheetManageRecList["①番号欄を設定する"].CreateRectangles[selectionPageNumber].RemoveAt(idx);
                                    mem_ucSheetPage.removeRectangle(idx);
                                    break;
                                case FreeFormatTabEnum.ScoreRec:
                                    mem_ucSheetPage.FrameLessAndSheetManageRecList["③合計得点欄を設定する"].CreateRectangles[selectionPageNumber].RemoveAt(idx);
                                    mem_ucSheetPage.removeRectangle(idx);
                                    break;
                                case FreeFormatTabEnum.CategoryRec:
                                    mem_ucSheetPage.FrameLessAndSheetManageRecList["④分類項目得点欄を設定する"].CreateRectangles[selectionPageNumber].RemoveAt(idx);
                                    mem_ucSheetPage.removeRectangle(idx);
                                    break;
                            }
                        }
                        // Outside frameless mode this is the only removal. Inside it, the entry is
                        // removed after the rectangle, so the list and the rectangle list shrink
                        // together.
                        listBox.Items.Remove(deleteItem);
                    }
                }
            }
        }

        /// <summary>
        /// フレームレスのユーザーコントロールの1アイテムを初期化します
        /// </summary>
        private void setFrameLessControl()
        {
            // Sets the tutorial text of the four frameless controls and attaches the same Delete
            // and selection handlers to each list box. Only the category list box also gets the
            // right-click divide handler. Calling this a second time would subscribe every handler
            // again, and each would then fire twice.
            ucFrameLessScore.tbxTutorial.Text = "合計得点欄を指定してください。\r\n\r\n 答案シート上をドラッグ\r\nまたは、枠を調整してください。\r\n\r\n\r\n削除：Deleteキー";
            ucFrameLessNumber.tbxTutorial.Text = "番号記述欄を指定してください。\r\n\r\n 答案シート上をドラッグ\r\nまたは、枠を調整してください。\r\n\r\n\r\n削除：Deleteキー";
            ucFrameLessName.tbxTutorial.Text = "氏名記述欄を指定してください。\r\n\r\n 答案シート上をドラッグ\r\nまたは、枠を調整してください。\r\n\r\n\r\n削除：Deleteキー";
            ucFrameLessCategory.tbxTutorial.Text = "分類項目得点欄を指定してください。\r\n\r\n 答案シート上をドラッグ\r\nまたは、枠を調整してください。\r\n\r\n\r\n削除：Deleteキー";
            
            ucFrameLessScore.listBoxFrameLess.KeyDown += ListBoxFrameLess_KeyDown;
            ucFrameLessScore.listBoxFrameLess.PreviewMouseLeftButtonUp += framelessListBox_PreviewMouseLeftButtonUp;

            ucFrameLessNumber.listBoxFrameLess.KeyDown += ListBoxFrameLess_KeyDown;
            ucFrameLessNumber.listBoxFrameLess.PreviewMouseLeftButtonUp += framelessListBox_PreviewMouseLeftButtonUp;

            ucFrameLessName.listBoxFrameLess.KeyDown += ListBoxFrameLess_KeyDown;
            ucFrameLessName.listBoxFrameLess.PreviewMouseLeftButtonUp += framelessListBox_PreviewMouseLeftButtonUp;

            ucFrameLessCategory.listBoxFrameLess.KeyDown += ListBoxFrameLess_KeyDown;
            ucFrameLessCategory.listBoxFrameLess.PreviewMouseLeftButtonUp += framelessListBox_PreviewMouseLeftButtonUp;
            ucFrameLessCategory.listBoxFrameLess.PreviewMouseRightButtonUp += categoryListBoxFrameless_PreviewMouseRightButtonUp;
        }

        /// <summary>
        /// ListBoxで選択された番号を手がかりに、選択された作成矩形を見つけ出し色変更
        /// </summary>
        private void framelessListBox_PreviewMouseLeftButtonUp(object sender,MouseButtonEventArgs e)
        {
            // With either Shift key down, the click is marked handled and no rectangle is
            // selected. Otherwise the list index picks the rectangle on the sheet page, and any
            // exception from that selection is caught and ignored.
            if(System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                e.Handled = true;
            }
            else
            {
                ListBox listBox = sender as ListBox;
                if (listBox != null)
                {
                    try
                    {
                        // WPF gives SelectedIndex -1 when nothing is selected, and that value is
                        // stored and passed on unchanged.
                        auto_selectedIndex = listBox.SelectedIndex;
                        bool addSelectionRectangleFlag = true;
                        // The add-selection flag passed to the sheet page is true only while
                        // readCount is 0, so after reading the click does not add to the
                        // selection.
                        if (readCount > 0)
                        {
                            addSelectionRectangleFlag = false;
                        }

                        mem_ucSheetPage.selectRectangleForRectangleList(auto_selectedIndex, addSelectionRectangleFlag, true,GetMarkQuestionCount());
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 分類項目をListBoxから右クリックで設定枠を分割
        /// </summary>
        private void categoryListBoxFrameless_PreviewMouseRightButtonUp(object sender,MouseButtonEventArgs e)
        {
            try
            {
                // Runs the left-click logic first, so a right-click also selects the rectangle for
                // the item. A new context menu holding a single divide item then replaces any
                // earlier one, but only when readCount is 0 and the form is not a questionnaire.
                // Otherwise the previous menu is left as it was.
                framelessListBox_PreviewMouseLeftButtonUp(sender, e);

                if (readCount == 0)
                {
                    if (!isDigiRakuQuestionnaire)
                    {
                        MenuItem divideMenuItem = new MenuItem();
                        divideMenuItem.Header = "分割";
                        divideMenuItem.Visibility = Visibility.Visible;
                        divideMenuItem.IsEnabled = true;
                        divideMenuItem.Click += event_DivideRectangle;
                        ucFrameLessCategory.listBoxFrameLess.ContextMenu = new ContextMenu();
                        ucFrameLessCategory.listBoxFrameLess.ContextMenu.Items.Add(divideMenuItem);
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// フレームレス帳票で遮蔽枠の右上のヘルプボタンを押してチュートリアルを表示する
        /// </summary>
        private void ucFrameLessNumber_ClickHelpButton(object sender,RoutedEventArgs e)
        {
            // Each click builds a new manual window for the current wizard tab; the field holds
            // only the latest window.
            windowFreeFormatManual = new WindowFreeFormatManual(this, nowSelectedFrameLessWizrd, false);
            windowFreeFormatManual.Show();
        }

        private void imgManual_MouseLeave(object sender, MouseEventArgs e)
        {
            // The help image returns to 20 by 20 when the mouse leaves. If sender is not an Image,
            // the cast gives null and the size assignment throws NullReferenceException.
            Image image = sender as Image;
            image.Width = 20;
            image.Height = 20;
        }

        private void imgManual_MouseEnter(object sender, MouseEventArgs e)
        {
            // The help image grows to 25 by 25 while the mouse is over it, as the counterpart of
            // the leave handler.
            Image image = sender as Image;
            image.Width = 25;
            image.Height = 25;
        }

        /// <summary>
        /// フレームレスで読み取った答案の写真1枚分の枠をフレームレスCreateRect辞書に保存
        /// </summary>
        private void createFrameLessRectListSD(ref ucSheetPage tmpUcSheetPage,int pageNumber)
        {
            // Registers one page's four rectangle lists under pageNumber, first in the per-kind
            // dictionaries and then under each label in FrameLessAndSheetManageRecList.
            // Dictionary.Add and SortedDictionary.Add throw ArgumentException on a key that
            // already exists, so each page number can be registered only once per dictionary.
            tmpUcSheetPage.createRecListNumberSD.Add(pageNumber, tmpUcSheetPage.createRecListNumber);
            tmpUcSheetPage.createRecListNameSD.Add(pageNumber, tmpUcSheetPage.createRecListName);
            tmpUcSheetPage.createRecListScoreSD.Add(pageNumber, tmpUcSheetPage.createRecListScore);
            tmpUcSheetPage.createRecListCategorySD.Add(pageNumber, tmpUcSheetPage.createRecListCategory);

            //1つの答案ページ(基本的には1枚の写真)の4種類の作成枠をFrameLessAndSheetManageRecListに代入します
            tmpUcSheetPage.FrameLessAndSheetManageRecList["①番号欄を設定する"].CreateRectangles.Add(pageNumber, tmpUcSheetPage.createRecListNumber);
            // Uses the same label keys that addRow_frameLessDt, ListBoxFrameLess_KeyDown and
            // checkFrameLessSaveItem look up, so a change to any label has to be made in every one
            // of these places.
            tmpUcSheetPage.FrameLessAndSheetManageRecList["②氏名欄を設定する"].CreateRectangles.Add(pageNumber, tmpUcSheetPage.createRecListName);
            tmpUcSheetPage.FrameLessAndSheetManageRecList["③合計得点欄を設定する"].CreateRectangles.Add(pageNumber, tmpUcSheetPage.createRecListScore);
            tmpUcSheetPage.FrameLessAndSheetManageRecList["④分類項目得点欄を設定する"].CreateRectangles.Add(pageNumber, tmpUcSheetPage.createRecListCategory);

            //答案ページ1枚分の情報を保存したFrameLessAndSheetManageRecListを辞書に追加します
            frameLessCreateRectListSD.Add(pageNumber, tmpUcSheetPage.FrameLessAndSheetManageRecList);

            //ページ数ごとの4種類の作成枠をまとめた作成枠リストを管理する辞書を作る
            tmpUcSheetPage.frameLessCreateRectListSD = frameLessCreateRectListSD;
        }

        /// <summary>
        /// 番号欄・合計得点欄が入った枠を正の位置に表示
        /// 氏名欄は暫定的
        /// </summary>
        private void setNumberAndNameAndScoreRect(ref ucSheetPage tmpUcSheetPage, int pageNumbe)
        {
            // Reloads the saved parts for one page. For each tab header it maps the label to an
            // index from 1 to 4 and a wizard enum value. It then takes the first mapping row whose
            // FreeFormatTabEnum equals that index and whose areaIsFaceSide equals the page. An
            // empty mapping table draws nothing.
            DataTable mapFrameLessPartDt = digiRakuFreeFormatIf.getMapFrameLessDt();
            if (mapFrameLessPartDt.Rows.Count > 0)
            {
                foreach (TabItem items in tbcAll.Items)
                {
                    // A header that matches no case keeps these defaults, index 1 and NumberRec,
                    // and is handled like the number tab.
                    int freeFormatTapIndex = 1;
                    FreeFormatTabEnum tmpNowSelectedFrameLessWizrd = FreeFormatTabEnum.NumberRec;
                    switch (items.Header)
                    {
                        case "①番号欄を設定する":
                            freeFormatTapIndex = 1;
                            tmpNowSelectedFrameLessWizrd = FreeFormatTabEnum.NumberRec;
                            break;
                        case "②氏名欄を設定する":
                            freeFormatTapIndex = 2;
                            tmpNowSelectedFrameLessWizrd = FreeFormatTabEnum.NameRec;
                            break;
                        case "③合計得点欄を設定する":
                            freeFormatTapIndex = 3;
                            tmpNowSelectedFrameLessWizrd = FreeFormatTabEnum.ScoreRec;
                            break;
                        case "④分類項目得点欄を設定する":
                            freeFormatTapIndex = 4;
                            tmpNowSelectedFrameLessWizrd = FreeFormatTabEnum.CategoryRec;
                            setNumberAndNameAndScoreRect_CategoryRec(ref tmpUcSheetPage, mapFrameLessPartDt, freeFormatTapIndex, pageNumbe);
                            // The category tab is handed to its own method, which handles every
                            // matching row rather than the first, and continue skips the
                            // single-row path below.
                            continue;
                        case "①添削解答欄":
                        case "②配点・分類を設定する":
                            continue;
                    }

                    // Field<long> needs both columns to hold Int64 values and throws
                    // InvalidCastException otherwise. FirstOrDefault gives null when the page has
                    // no saved part of this kind.
                    var pageDr = mapFrameLessPartDt.AsEnumerable().Where(r => r.Field<long>("FreeFormatTabEnum") == freeFormatTapIndex && r.Field<long>("areaIsFaceSide") == pageNumbe).FirstOrDefault();
                    if (pageDr != null) //遮蔽枠情報を保存してたら
                    {
                        int partId = (int)pageDr.Field<long>("partID");

                        //パーツ情報を読み込む
                        System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle();
                        DataRow frameLessgradeClassNumbePartDr = digiRakuFreeFormatIf.getFrameLessgradeClassNumbePartDr(1, partId);

                        double x = frameLessgradeClassNumbePartDr.Field<double>("X");
                        double y = frameLessgradeClassNumbePartDr.Field<double>("Y");
                        double width = frameLessgradeClassNumbePartDr.Field<double>("width");
                        double height = frameLessgradeClassNumbePartDr.Field<double>("height");

                        // The part's X, Y, width and height are passed by ref together with the
                        // image size converted to int, and the rectangle uses whatever values
                        // CheckAndIncludeInImage leaves. Convert.ToInt32 rounds to the nearest
                        // even number, so a width of 1240.5 becomes 1240.
                        ImageControler.CheckAndIncludeInImage(ref x, ref y, ref width, ref height, Convert.ToInt32(tmpUcSheetPage.img.Width), Convert.ToInt32(tmpUcSheetPage.img.Height));

                        rect.Cursor = System.Windows.Input.Cursors.SizeAll;
                        rect.Width = width;
                        rect.Height = height;
                        rect.Opacity = 1.0; rect.Fill = new SolidColorBrush(Colors.Transparent);
                        // A transparent fill with a fully opaque 2-pixel red stroke shows only the
                        // outline over the sheet image.
                        SolidColorBrush tmpSolidColorBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                        tmpSolidColorBrush.Opacity = 1;
                        rect.Stroke = tmpSolidColorBrush;
                        rect.StrokeThickness = 2.0;
                        System.Windows.Controls.Canvas.SetLeft(rect, x);
                        System.Windows.Controls.Canvas.SetTop(rect, y);
                        rect.IsEnabled = false;//マウス操作不可能。クリックを通す

                        rect.ClearValue(AdornedBy.TemplateProperty);//クリックしても枠の下に青い四角が出ないようにする

                        createRectangle createRect = new createRectangle();
                        createRect.pageNumber = pageNumbe;
                        createRect.tmpRect = rect;

                        FreeFormatTabEnum tmpNumbeNameScore = FreeFormatTabEnum.NumberRec;
                        // The wizard value the user is on is saved here and restored below.
                        // Meanwhile it is switched to the kind being loaded, so
                        // setFrameLessTmpRectListItems runs while nowSelectedFrameLessWizrd names
                        // that kind.
                        tmpNumbeNameScore = nowSelectedFrameLessWizrd;//今操作中のタブを退避
                        switch (tmpNowSelectedFrameLessWizrd)
                        {
                            case FreeFormatTabEnum.ScoreRec:
                                nowSelectedFrameLessWizrd = FreeFormatTabEnum.ScoreRec;
                                tmpUcSheetPage.setFrameLessTmpRectListItems(digiRakuFreeFormatIf, partId, frameLessgradeClassNumbePartDr);
                                break;
                            case FreeFormatTabEnum.NumberRec:
                                nowSelectedFrameLessWizrd = FreeFormatTabEnum.NumberRec;
                                tmpUcSheetPage.setFrameLessTmpRectListItems(digiRakuFreeFormatIf, partId, frameLessgradeClassNumbePartDr);
                                break;
                            case FreeFormatTabEnum.NameRec:
                                nowSelectedFrameLessWizrd = FreeFormatTabEnum.NameRec;
                                tmpUcSheetPage.setFrameLessTmpRectListItems(digiRakuFreeFormatIf, partId, frameLessgradeClassNumbePartDr);
                                break;
                            case FreeFormatTabEnum.CategoryRec:
                                break;
                        }
                        nowSelectedFrameLessWizrd = tmpNumbeNameScore;//元のタブに戻す
                    }
                }
            }
        }
        private void setNumberAndNameAndScoreRect_CategoryRec(ref ucSheetPage tmpUcSheetPage, System.Data.DataTable mapFrameLessPartDt, int freeFormatTapIndex, int pageNumbe)
        {
            // Unlike the single-row path, every matching row is loaded, so one page can have
            // several category rectangles. Each part is read through sheetInfoEntity.GetPart
            // instead of digiRakuFreeFormatIf.
            var pageDr = mapFrameLessPartDt.AsEnumerable().Where(r => r.Field<long>("FreeFormatTabEnum") == freeFormatTapIndex && r.Field<long>("areaIsFaceSide") == pageNumbe);
            if (pageDr.Any())//遮蔽枠情報を保存してたら
            {
                foreach(DataRow drr in pageDr)
                {
                    int partId = (int)drr.Field<long>("partID");
                    Rectangle rect = new Rectangle();
                    DataRow frameLessgradeClassNumbePartDr = sheetInfoEntity.GetPart(partId);

                    double x = frameLessgradeClassNumbePartDr.Field<double>("X");
                    double y = frameLessgradeClassNumbePartDr.Field<double>("Y");
                    double width = frameLessgradeClassNumbePartDr.Field<double>("width");
                    double height = frameLessgradeClassNumbePartDr.Field<double>("height");

                    ImageControler.CheckAndIncludeInImage(ref x, ref y, ref width, ref height, Convert.ToInt32(tmpUcSheetPage.img.Width), Convert.ToInt32(tmpUcSheetPage.img.Height));

                    rect.Cursor = System.Windows.Input.Cursors.SizeAll;
                    rect.Width = width;
                    rect.Height = height;
                    rect.Opacity = 1.0; rect.Fill = new SolidColorBrush(Colors.Transparent);
                    SolidColorBrush tmpSolidColorBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                    tmpSolidColorBrush.Opacity = 1;
                    rect.Stroke = tmpSolidColorBrush;
                    rect.StrokeThickness = 2.0;
                    System.Windows.Controls.Canvas.SetLeft(rect, x);
                    System.Windows.Controls.Canvas.SetTop(rect, y);
                    rect.IsEnabled = false;//マウス操作不可能。クリックを通す

                    rect.ClearValue(AdornedBy.TemplateProperty);//クリックしても枠の下に青い四角が出ないようにする

                    createRectangle createRect = new createRectangle();
                    createRect.pageNumber = pageNumbe;
                    createRect.tmpRect = rect;

                    FreeFormatTabEnum tmpNumbeNameScore = FreeFormatTabEnum.NumberRec;
                    tmpNumbeNameScore = nowSelectedFrameLessWizrd;//今操作するタブ FreeFormatTabEnum(1,2,3,4)
                    // The wizard value is switched to CategoryRec around each part and restored
                    // afterwards, just as in the single-row path.
                    nowSelectedFrameLessWizrd = FreeFormatTabEnum.CategoryRec;
                    tmpUcSheetPage.setFrameLessTmpRectListItems(digiRakuFreeFormatIf, partId, frameLessgradeClassNumbePartDr);
                    nowSelectedFrameLessWizrd = tmpNumbeNameScore;

                }
            }
        }

        /// <summary>
        /// 保存する前にエラーチェック
        /// </summary>
        private bool checkFrameLessSaveItem(ref string errorMessage)
        {
            // Counts the pages from 1 to sheetPageCount that have at least one number, name or
            // score rectangle. Each kind with no such page adds a line to errorMessage and makes
            // the result false. For example, with 3 pages where only page 2 has a name rectangle,
            // nameCount is 1 and the name check passes. Category rectangles are not checked. A
            // page missing from the dictionary throws.
            int numberCount = 0;
            int nameCount = 0;
            int scoreCount = 0;
            bool result = true;
            for(int i = 0; i < sheetPageCount; i++)
            {
                int pageNumber = i + 1;
                if (mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["①番号欄を設定する"].CreateRectangles[pageNumber].Count > 0)
                {
                    numberCount++;
                }
                if (mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["②氏名欄を設定する"].CreateRectangles[pageNumber].Count > 0)
                {
                    nameCount++;
                }
                if (mem_ucSheetPage.frameLessCreateRectListSD[pageNumber]["③合計得点欄を設定する"].CreateRectangles[pageNumber].Count > 0)
                {
                    scoreCount++;
                }
            }

            if (numberCount == 0)
            {
                // Lines are appended after any text the caller already put in errorMessage, each
                // ending in CRLF, so several failures show up as one line each.
                errorMessage = errorMessage + "番号欄は答案一つに1個以上の設定が必要です。\r\n";
                result = false;
            }
            if(nameCount == 0)
            {
                errorMessage = errorMessage + "氏名欄は答案一つに1個以上の設定が必要です。\r\n";
                result = false;
            }
            if(scoreCount == 0)
            {
                errorMessage = errorMessage + "合計得点欄は答案一つに1個の設定が必要です。\r\n";
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 科目名TextBoxは処理なしですが。
        /// </summary>
        private void TbxSubjectName_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 分類項目得点欄のListBoxに作成枠の名前を追加します
        /// </summary>
        private void RenameListbox_FrameLessCategory()
        {
            // Appends one list name per category rectangle on the page given by Tab1.SelectedIndex
            // + 1. Names are taken from categoryNameList at tabCount plus the current item count.
            // When selectionPageNumber is 2, tabCount is page 1's category count, so numbering
            // continues: with 3 rectangles on page 1, an empty list and 2 rectangles on page 2,
            // the indexes are 3 and 4. More rectangles than names throws
            // ArgumentOutOfRangeException.
            int tabCount = 0;
            string tmpName = "";

            if (selectionPageNumber == 2)
            {
                tabCount = frameLessCreateRectListSD[1]["④分類項目得点欄を設定する"].CreateRectangles[1].Count;
            }
            for (int i = 0; i < mem_ucSheetPage.FrameLessAndSheetManageRecList["④分類項目得点欄を設定する"].CreateRectangles[Tab1.SelectedIndex + 1].Count; i++)
            {
                tmpName = categoryNameList[tabCount + ucFrameLessCategory.listBoxFrameLess.Items.Count];//名前の連番を計算
                ucFrameLessCategory.listBoxFrameLess.Items.Add(tmpName);//listboxにnameを追加
            }
        }

        /// <summary>
        /// 分類グループを変更　つまり分類グループが分類A,分類Bあったら分類Aから分類Bに変えたら科目名で分類する項目も変わる
        /// </summary>
        private void cmbCategoryGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The group is cleared first, so a null selection leaves categoryGroup null. After
            // that the item list is refreshed, the rectangle labels are redrawn with "0,0" and the
            // group selection is reset.
            mem_ucSheetPage.categoryGroup = null;
            if (cmbCategoryGroup.SelectedValue != null)
            {
                mem_ucSheetPage.categoryGroup = (cmbCategoryGroup.SelectedValue as DataRowView)["QUESTIONCATEGORYNAME"].ToString();
            }

            UpdateCmbCategoryItemDataContext();
            mem_ucSheetPage.chgTmpRectListTextBlock(Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_Score(), "0,0");
            mem_ucSheetPage.AllResetGroupTangle();
        }

        private void setQuestionSettingScore(string scoreValue, int decision)
        {
            // Writes one half of the "correct,partial" score pair for each created rectangle found
            // in tmpGroupRect, where decision 0 is the correct score and 1 the partial score.
            // Nothing happens when no rectangle is grouped. The total score text is recalculated
            // after the loop.
            if (mem_ucSheetPage.tmpGroupRect.Count > 0)
            {
                for (int i = 0; i < mem_ucSheetPage.createRectList.Count; i++)
                {
                    foreach (System.Windows.Shapes.Rectangle rect in mem_ucSheetPage.tmpGroupRect)
                    {
                        if (mem_ucSheetPage.createRectList[i].tmpRect == rect)
                        {
                            // The scoring type is read from the row the score below is written
                            // to, at the page's offset plus i. Rows of the three listed Task2
                            // types are left unchanged by these buttons.
                            int rowIdx = GetDisplayTableOffsetSD(selectionPageNumber) + i;
                            Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType = (Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum)int.Parse(displayQuestionSettingDt.Rows[rowIdx][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                            if (scoringType != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal &&
                                scoringType != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal &&
                                scoringType != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal)
                            {
                                // The stored score is split on the comma. With fewer than two
                                // parts, the array is grown to two and both are set to "0", so a
                                // stored "5" becomes "0,0" before the new value is written.
                                string[] tmpStr = displayQuestionSettingDt.Rows[rowIdx][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString().Split(Convert.ToChar(Definition.QuestionSetting.QuestionSettingEntity.GetDelimiter_Comma()));
                                if (tmpStr.Count() < 2)
                                {
                                    Array.Resize(ref tmpStr, 2);
                                    tmpStr[0] = "0";
                                    tmpStr[1] = "0";
                                }
                                decimal tmpDecimal = 0;
                                // An empty or unparsable value gives 0, because TryParse sets its
                                // out value to 0 when it fails.
                                if (scoreValue.Length > 0)
                                {
                                    decimal.TryParse(scoreValue, out tmpDecimal);
                                }
                                tmpStr[decision] = tmpDecimal.ToString();
                                // With correct 2 and partial 3 the result is "2,0"; with correct 2
                                // and partial 1 it stays "2,1". Setting correct to 0 zeroes any
                                // partial of 0 or more.
                                tmpStr = checkPartialScore(tmpStr);
                                displayQuestionSettingDt.Rows[rowIdx][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_Score()] = tmpStr[0] + Definition.QuestionSetting.QuestionSettingEntity.GetDelimiter_Comma() + tmpStr[1];
                                mem_ucSheetPage.chgTmpRectListTextBlock(i, Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_Score(), "0,0", false);
                            }
                        }
                    }
                }
                tbxSumScore.Text = getPointAllocation();
            }
        }

        private string[] checkPartialScore(string[] scores)
        {
            // Changes the array in place and returns the same array, so it needs at least two
            // elements. Unparsable entries count as 0 only for the comparison; their original text
            // stays in scores[0] or, when partial is below correct, in scores[1].
            decimal correct = 0;
            decimal partial = 0;
            decimal.TryParse(scores[0], out correct);
            decimal.TryParse(scores[1], out partial);
            if(partial >= correct)
            {
                scores[1] = "0";
            }
            return scores;
        }

        private void Button_Click_Score_Correct(object sender, RoutedEventArgs e)
        {
            // The button's own caption is the score; for example, a button showing "5" sets the
            // correct score to 5.
            string value = ((Button)sender).Content.ToString();
            setQuestionSettingScore(value, 0);//小問の正答得点
        }

        private void Button_Click_Score_Partial(object sender, RoutedEventArgs e)
        {
            string value = ((Button)sender).Content.ToString();
            // Works like the correct-score button but writes slot 1, the partial score.
            setQuestionSettingScore(value, 1);//小問の部分点
        }

        private void Button_Click_Set_Category(object sender, RoutedEventArgs e)
        {
            // Does nothing until a category group is chosen. If the typed item name is not already
            // among the group's items, it is added with the group's id and name, and the list is
            // refreshed. The trimmed text, which may be empty, is then written to the group's
            // column for each selected rectangle's row.
            if (string.IsNullOrEmpty(mem_ucSheetPage.categoryGroup))
            {
                return;
            }
            string categoryValue = cmbCategoryName.Text.Trim();
            if (categoryValue != "")
            {
                bool isItem = false;
                foreach (DataRow dr in cmbCategoryItemDataContext.Rows)
                {
                    // The match uses string ==, which is an ordinal, case-sensitive comparison, so
                    // "Grammar" and "grammar" are treated as different items.
                    if (dr["QUESTIONCATEGORYITEMNAME"].ToString() == categoryValue)
                    {
                        isItem = true;
                        break;
                    }
                }
                if (!isItem)
                {
                    long categoryId = long.Parse((cmbCategoryGroup.SelectedValue as DataRowView)["QUESTIONCATEGORYID"].ToString());
                    string categoryName = (cmbCategoryGroup.SelectedValue as DataRowView)["QUESTIONCATEGORYNAME"].ToString();
                    addQuestionCategoryItem(categoryId, categoryName, categoryValue);

                    UpdateCmbCategoryItemDataContext();
                    mem_ucSheetPage.chgTmpRectListTextBlock(QuestionSettingEntity.GetColumnName_displayTable_Score(), "0,0");

                }
            }
            if (mem_ucSheetPage.tmpGroupRect.Count > 0)
            {
                for (int i = 0; i < mem_ucSheetPage.createRectList.Count; i++)
                {
                    foreach (System.Windows.Shapes.Rectangle rect in mem_ucSheetPage.tmpGroupRect)
                    {
                        if (mem_ucSheetPage.createRectList[i].tmpRect == rect)
                        {
                            // The column is named by the group name itself, so
                            // displayQuestionSettingDt needs a column for each category group
                            // name. The row is the page's offset plus the rectangle's index in
                            // createRectList.
                            displayQuestionSettingDt.Rows[GetDisplayTableOffsetSD(selectionPageNumber) + i][mem_ucSheetPage.categoryGroup] = categoryValue;
                            mem_ucSheetPage.chgTmpRectListTextBlock(i, Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_Score(), "0,0", false);
                        }
                    }
                }
            }
        }

        private void Button_Click_Score_Correct_Any(object sender, RoutedEventArgs e)
        {
            // An empty box is filled with "0" and nothing is applied. The check uses the untrimmed
            // length, so a box holding only spaces passes, its trimmed value is empty, and
            // setQuestionSettingScore writes 0.
            string value = ((TextBox)Score_Correct_Any_Value).Text.Trim();
            if (((TextBox)Score_Correct_Any_Value).Text.Length == 0)
            {
                ((TextBox)Score_Correct_Any_Value).Text = "0";
                return;
            }
            setQuestionSettingScore(value, 0);//小問の正答得点
        }

        private void Button_Click_Score_Partial_Any(object sender, RoutedEventArgs e)
        {
            // Uses the same empty-box rule as the correct-score box, but writes slot 1, the
            // partial score.
            string value = ((TextBox)Score_Partial_Any_Value).Text.Trim();
            if (((TextBox)Score_Partial_Any_Value).Text.Length == 0)
            {
                ((TextBox)Score_Partial_Any_Value).Text = "0";
                return;
            }
            setQuestionSettingScore(value, 1);//小問の部分点
        }

        private void btnAddCategory_Click(object sender, RoutedEventArgs e)
        {
            // Opens the category window as a modal dialog owned by this window. Only when it
            // returns true are the item list reloaded, the group combo rebound and set to its last
            // group, and isEditFlag set.
            CategoryItemWindow categoryItemWindow = new CategoryItemWindow(questionSettingEntity.ParentID,displayQuestionSettingDt,questionCategoryDt,questionCategoryItemMaster);
            categoryItemWindow.Owner = this;
            categoryItemWindow.Icon = Icon;
            if (categoryItemWindow.ShowDialog() == true)
            {
                UpdateCmbCategoryItemDataContext(); 
                // Setting DataContext to null before assigning the same table forces WPF to
                // rebind, since assigning the same reference again raises no change. When the
                // combo is empty, Count - 1 is -1, which clears the selection.
                cmbCategoryGroup.DataContext = null;
                cmbCategoryGroup.DataContext = questionCategoryDt;
                cmbCategoryGroup.SelectedIndex = cmbCategoryGroup.Items.Count - 1;
                //設定情報が変更されたことを記録
                isEditFlag = true;
            }
        }
    }
}
