/*
 * Handles the sheet-page tabs and list boxes of the free-format window: switching tabs, rotating
 * the page image, copying question settings from another test, keeping rectangle and list box
 * selection in step, and opening the character recognition setting dialog. Most methods share form
 * state: selectionPageNumber (1-based, while Tab1.SelectedIndex is 0-based), mem_ucSheetPage and
 * mem_ucSheetPageList for the page controls, and createRectListSD and categoryNameListSD, whose
 * entries are looked up by page number. Rectangle indexes in createRectListSD line up with
 * positions in listBox1 and with TargetIndex in charRecSettingList. saveTabItem writes to the
 * entry for the current selectionPageNumber, so it captures the outgoing page only if it runs
 * before changeSelectionTabItem moves selectionPageNumber to the new tab.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using OpenCvSharp;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Size = System.Drawing.Size;
using Definition;
using CharacterRecognitionSettingWindow;
using static Definition.Enums;
using Core;
using static Core.BaseDAO;
using System.Windows.Media;
using DigiRakuFreeFormatIF;
using BeldeBex;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Window = System.Windows.Window;
using Core.Forms;
using Definition.QuestionSetting;
using System.Collections.Concurrent;
using Microsoft.VisualBasic.Devices;

namespace BeldeBex
{
    public partial class FreeFormat : Window
    {
        #region 2024年以降の解答欄保存

        /// <summary>
        /// TabItemの表示切り替え時で、前回のTabItemの情報を保存する
        /// </summary>
        private void saveTabItem()
        {
            // -1 means no page has been chosen yet. The upper check rejects a page number above
            // categoryNameListSD.Count, so nothing is saved in that case or in any wizard step
            // other than the answer-area step.
            if (selectionPageNumber > -1 &&
               categoryNameListSD != null &&
               !(selectionPageNumber > categoryNameListSD.Count))//念の為、ページ数上限値チェック
            {
                // Only the answer-area step keeps question names in listBox1. In every other step
                // the stored names for the page are left as they are.
                if (nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec)
                {
                    // The stored list is cleared and refilled in place, so the object held in
                    // categoryNameListSD is reused. Its order becomes list box order, and later
                    // code relies on that when it reads categoryNameListSD[page][index].
                    List<string> nameList = categoryNameListSD[selectionPageNumber];
                    nameList.Clear();

                    // Each entry is cast to ListBoxItem as it is read, so this loop assumes
                    // listBox1 holds only ListBoxItem objects.
                    foreach (ListBoxItem item in listBox1.Items)
                    {
                        TextBox nameItem = new TextBox();
                        // リストボックスのアイテムの確認
                        // アイテムがStackPanelである場合と、TextBoxである場合のみ読み込み、束ねている時は、子のTextBoxにNameを保存する
                        switch (item.Content)
                        {
                            // A bundled group is a StackPanel of child ListBoxItems, each wrapping
                            // a TextBox. Every child adds its own name in child order, so a group
                            // of three children adds three entries where a single item adds one.
                            case StackPanel stp:
                                foreach (ListBoxItem item2 in stp.Children)
                                {
                                    nameItem = (TextBox)item2.Content;
                                    nameList.Add(nameItem.Text);
                                }
                                break;

                            // Content of any type other than StackPanel or TextBox falls through
                            // the switch and adds no name.
                            case TextBox tbx:
                                nameItem = (TextBox)item.Content;
                                nameList.Add(nameItem.Text);
                                break;
                        }
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// タブの選択切替時、選択したシートページの情報を表示し、
        /// 文字認識を設定した設問を色付けする
        /// </summary>
        private void changeSelectionTabItem()
        {
            // Tab indexes are 0-based and sheet pages are 1-based, so tab 0 is page 1. The image
            // path is looked up before the range check below.
            int nowTabIndex = Tab1.SelectedIndex;
            string imageSourceFilePath = getImageSourceFilePathToTargetSheetPageNumber(nowTabIndex + 1);

            // The tab switch is applied only when the index is in range and the page image file
            // exists. Otherwise the current page, angle and list box stay as they were.
            if (nowTabIndex > -1
                && nowTabIndex < mem_ucSheetPageList.Count
                && imageSourceFilePath.Length > 0
                && File.Exists(imageSourceFilePath))
            {

                // The outgoing page is reset before mem_ucSheetPage is replaced. The group reset
                // runs first, and only when _inGroup is set.
                if (mem_ucSheetPage != null)
                {
                    if (mem_ucSheetPage._inGroup)
                    {
                        mem_ucSheetPage.AllResetGroupTangle();
                    }
                    mem_ucSheetPage.ResetTangle();
                }

                // These three values change together. selectionPageNumber is tab index + 1, and
                // the angle and the page control come from the same list entry.
                selectionPageNumber = nowTabIndex + 1;
                sheetPage_Angle = mem_ucSheetPageList[nowTabIndex].SheetPage_Angle;
                mem_ucSheetPage = mem_ucSheetPageList[nowTabIndex];

                // categoryGroup is cleared first, so a page opened with nothing chosen in
                // cmbCategoryGroup gets null rather than the previous page's group.
                mem_ucSheetPage.categoryGroup = null;
                if (cmbCategoryGroup.SelectedValue != null)
                {
                    mem_ucSheetPage.categoryGroup = (cmbCategoryGroup.SelectedValue as DataRowView)["QUESTIONCATEGORYNAME"].ToString();
                }
                UpdateCmbCategoryItemDataContext();


                #region 表裏表示だった場合、既存の座標を読み込む

                // On frameless sheets in the answer-area step, the page's working rectangle list
                // is replaced by the rectangles stored for this page number under the answer-area
                // key. Other steps keep the current createRectList.
                if (isFrameLess && categoryNameListSD != null && (mem_ucSheetPage != null))
                {
                    switch (nowSelectedFrameLessWizrd)
                    {
                        case FreeFormatTabEnum.QuestionRec:
                            mem_ucSheetPage.createRectList = mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles[nowTabIndex + 1];
                            break;
                    }
                }

                // The list box is rebuilt for the new page number after the rectangles are in
                // place, so it shows this page's items.
                setlbx_createRectItems_TargetSheetPage(nowTabIndex + 1);

                #endregion

                // The highlighting pass runs only once the window has loaded. It checks every
                // setting whose recognition type is not None against every visible list box item.
                if (this.IsLoaded == true &&
                        charRecSettingList != null)
                {
                    foreach (CharRecSettingItem val in charRecSettingList)
                    {
                        if (val.CharacterRecognitionType != CharacterRecognition.CharacterRecognitionTypeEnum.None)
                        {
                            for (int i = 0; i < listBox1.Items.Count; i++)
                            {
                                // This is an exact type comparison, so only plain ListBoxItem
                                // group containers take this branch. Derived item types such as
                                // CategoryItemListBoxItem go to the else branch.
                                if (listBox1.Items[i].GetType() == typeof(ListBoxItem))
                                {
                                    if ((listBox1.Items[i] as ListBoxItem).Visibility != Visibility.Collapsed)
                                    {
                                        StackPanel listBoxItem = (listBox1.Items[i] as ListBoxItem).Content as StackPanel;
                                        // The children are copied into an ArrayList, and the loop
                                        // runs over that copy rather than the live Children
                                        // collection.
                                        System.Collections.ArrayList array = new System.Collections.ArrayList(listBoxItem.Children);

                                        foreach (ListBoxItem item2 in array)
                                        {
                                            string text = (item2.Content as TextBox).Text;
                                            if (text == val.QuestionName && selectionPageNumber == val.PageNumber)//選択しているページ番号が合致することが必須
                                            {
                                                item2.BorderBrush = Brushes.MediumPurple;
                                                // The break stops at the first child whose text
                                                // matches. If a group holds two children with the
                                                // same name, only the first one is coloured.
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    CategoryItemListBoxItem item = (CategoryItemListBoxItem)listBox1.Items[i];
                                    // Plain items are matched by position rather than by name. For
                                    // example, a setting with TargetIndex 3 and PageNumber 2
                                    // colours listBox1.Items[3] only while page 2 is selected.
                                    if (i == val.TargetIndex && selectionPageNumber == val.PageNumber)
                                    {
                                        if (item.Visibility != Visibility.Collapsed)
                                        {
                                            item.BorderBrush = Brushes.MediumPurple;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 回転ボタンをクリックしたとき、対象Tabの画像を回転させる処理
        /// </summary>
        private void btnTurnSheetPage_Click(object sender, RoutedEventArgs e)
        {
            //タブコントロールに表示されている画像を180度回転する
            turnSheetPage();
        }

        /// <summary>
        /// 右回転ボタンをクリックしたとき、対象Tabの画像を右に回転させる処理
        /// </summary>
        private void btnTurnSheetPage_Right_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same guards and re-read rules as the 180-degree handler. Only the rotation
            // step differs.
            turnSheetPage_Right();
        }

        /// <summary>
        /// シートページを回転する
        /// </summary>
        private void turnSheetPage()
        {
            //選択されているシートのTabIndex
            int nowTabIndex = Tab1.SelectedIndex;

            // With automatic answer setup on, rotating is refused outside the answer-area step
            // until the first frameless sheet has been read. The message names step ⑤ on frameless
            // sheets and ① otherwise, and the method returns before anything changes.
            if (isFrameLessFirstSheetRead == false &&
                chkAutoSetupAnswer.IsChecked == true &&
                nowSelectedFrameLessWizrd != FreeFormatTabEnum.QuestionRec
            )
            {
                MessageBox.Show(this, "解答欄自動設定が有効になっているため\r\n画面の右側にある「"
                    + (isFrameLess ? "⑤" : "①") + "添削解答欄を設定する」を選択してから\r\n操作をしてください。"
                    , ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // 解答欄自動設定がON　且つ　「添削解答欄」 の場合
            if (nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec)
            {
                // 解答欄を全て解除するかどうかの確認処理
                if (chkAutoSetupAnswer.IsChecked == true)
                {
                    // When checkAutoSetupAnsDel returns false, the rotation is abandoned before
                    // the page control or any flag is touched.
                    if (!checkAutoSetupAnsDel(nowTabIndex))
                    {
                        return;
                    }
                }
            }

            if (nowTabIndex > -1 && nowTabIndex < mem_ucSheetPageList.Count)
            {
                mem_ucSheetPage = mem_ucSheetPageList[nowTabIndex];
                // The page control rotates itself by 180 degrees.
                mem_ucSheetPage.setSheetPage_turn180(); //描画されている座標を更新する
                // isTurned is set only when rotating outside the answer-area step.
                if (nowSelectedFrameLessWizrd != FreeFormatTabEnum.QuestionRec)
                {
                    isTurned = true;
                }

                #region 解答欄読込設定

                // 初回表示時は解答欄読み取りを行わない、解答欄自動設定がOFFの場合は解答欄読み取りを行わない
                if (readCount == 0 &&
                    chkAutoSetupAnswer.IsChecked == true &&
                    nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec
                    )
                {
                    // Answer areas are re-detected from the image only when readCount is 0,
                    // automatic setup is on and the step is the answer-area step. Any other
                    // combination falls through to the else branch.
                    string imageSourceFilePath = getImageSourceFilePathToTargetSheetPageNumber(nowTabIndex + 1);
                    if (imageSourceFilePath.Length > 0 && File.Exists(imageSourceFilePath))
                    {
                        // For page 1 of a two-page sheet, the next number comes from the
                        // first-page row offset. For any other page it comes from
                        // GetDisplayTableOfLastSD for that page number. In both cases it is the
                        // value + 1.
                        if ((nowTabIndex + 1 == 1) && (sheetPageCount == 2))
                        {
                            // 2ページ使うシートの場合で、1ページ目の場合は次のTabの表示番号を取得するのと同じようにする為
                            nudAttendancePercent.Value = displayTableRowIndex_FirstPage + 1;
                        }
                        else
                        {
                            // 2ページ目までのIndexを取得し、次に作成するRectの表示番号を作成する
                            nudAttendancePercent.Value = GetDisplayTableOfLastSD(nowTabIndex + 1) + 1;
                        }

                        // The image is reloaded at the angle read from the file, and
                        // sheetPage_Angle is then re-read from the page control.
                        // deleatQuestionSettingAll runs before autoSetAnserErea, so detection
                        // comes after the clearing rather than being undone by it.
                        mem_ucSheetPage.setImgSource(imageSourceFilePath, ImageControler.getImageAngle(Path.GetFullPath(imageSourceFilePath)));
                        sheetPage_Angle = mem_ucSheetPageList[Tab1.SelectedIndex].SheetPage_Angle;
                        deleatQuestionSettingAll();
                        //短解答欄・記述問題の2種類の座標情報をViewModel上に保存
                        double maxScale = getSheetPageAnswerAreaMaxScale();
                        // The detected areas are labelled using the question-name column of the
                        // display table, and maxScale limits their size.
                        mem_ucSheetPage.autoSetAnserErea(imageSourceFilePath, maxScale, QuestionSettingEntity.GetColumnName_displayTable_QuestionName());

                        //最終的に自動で出力された最終の番号が表示されるようにする
                        nudAttendancePercent.Value = displayQuestionSettingDt.Rows.Count + 1;
                    }
                }
                else
                {
                    // Without a re-read, only the text blocks are moved. The image is not reloaded
                    // and no settings are removed.
                    mem_ucSheetPage.moveRectangleTextBlock();
                }

                #endregion


                //テキストボックスに点数をセットしなおす処理
                tbxSumScore.Text = getPointAllocation();

                // isEditFlag is set after every rotation that passes the guards, even when no
                // areas were re-detected.
                isEditFlag = true;
            }
        }

        /// <summary>
        /// 右回転ボタンをクリックしたとき、対象Tabの画像を右に90度回転させる処理
        /// </summary>
        private void turnSheetPage_Right()
        {
            //選択されているシートのTabIndex
            int nowTabIndex = Tab1.SelectedIndex;

            // Same refusal rule as the 180-degree rotation: with automatic setup on and the first
            // frameless sheet unread, nothing happens outside the answer-area step.
            if (isFrameLessFirstSheetRead == false &&
                chkAutoSetupAnswer.IsChecked == true &&
                nowSelectedFrameLessWizrd != FreeFormatTabEnum.QuestionRec
            )
            {
                MessageBox.Show(this, "解答欄自動設定が有効になっているため\r\n画面の右側にある「"
                    + (isFrameLess ? "⑤" : "①") + "添削解答欄を設定する」を選択してから\r\n操作をしてください。"
                    , ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // 解答欄自動設定がON　且つ　「添削解答欄」 の場合
            if (nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec)
            {
                // 解答欄を全て解除するかどうかの確認処理
                if (chkAutoSetupAnswer.IsChecked == true)
                {
                    // A false answer from the confirmation stops the 90-degree rotation before the
                    // page changes.
                    if (!checkAutoSetupAnsDel(nowTabIndex))
                    {
                        return;
                    }
                }
            }

            if (nowTabIndex > -1 && nowTabIndex < mem_ucSheetPageList.Count)
            {
                mem_ucSheetPage = mem_ucSheetPageList[nowTabIndex];
                // The page control rotates itself a quarter turn to the right and updates the
                // drawn coordinates.
                mem_ucSheetPage.setSheetPage_turn90(); //描画されている座標を更新する
                if (nowSelectedFrameLessWizrd != FreeFormatTabEnum.QuestionRec)
                {
                    isTurned = true;
                }

                #region 解答欄読込設定

                // 初回表示時は解答欄読み取りを行わない、解答欄自動設定がOFFの場合は解答欄読み取りを行わない
                if (readCount == 0 &&
                    chkAutoSetupAnswer.IsChecked == true &&
                    nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec)
                {
                    // The re-detection branch matches turnSheetPage: it runs only with readCount
                    // 0, automatic setup on and the answer-area step.
                    string imageSourceFilePath = getImageSourceFilePathToTargetSheetPageNumber(nowTabIndex + 1);
                    if (imageSourceFilePath.Length > 0 && File.Exists(imageSourceFilePath))
                    {
                        if ((nowTabIndex + 1 == 1) && (sheetPageCount == 2))
                        {
                            // 2ページ使うシートの場合で、1ページ目の場合は次のTabの表示番号を取得するのと同じようにする為
                            nudAttendancePercent.Value = displayTableRowIndex_FirstPage + 1;
                        }
                        else
                        {
                            // 2ページ目までのIndexを取得し、次に作成するRectの表示番号を作成する
                            nudAttendancePercent.Value = GetDisplayTableOfLastSD(nowTabIndex + 1) + 1;
                        }
                        // The image is reloaded, the angle is re-read, settings are cleared, and
                        // areas are then re-detected in that order, as in the 180-degree version.
                        mem_ucSheetPage.setImgSource(imageSourceFilePath, ImageControler.getImageAngle(Path.GetFullPath(imageSourceFilePath)));
                        sheetPage_Angle = mem_ucSheetPageList[Tab1.SelectedIndex].SheetPage_Angle;
                        deleatQuestionSettingAll();
                        //短解答欄・記述問題の2種類の座標情報をViewModel上に保存
                        double maxScale = getSheetPageAnswerAreaMaxScale();
                        mem_ucSheetPage.autoSetAnserErea(imageSourceFilePath, maxScale, QuestionSettingEntity.GetColumnName_displayTable_QuestionName());

                        //最終的に自動で出力された最終の番号が表示されるようにする
                        nudAttendancePercent.Value = displayQuestionSettingDt.Rows.Count + 1;
                    }
                }
                else
                {
                    // Without re-detection, only the rectangle text blocks are moved to follow the
                    // rotation.
                    mem_ucSheetPage.moveRectangleTextBlock();
                }
                #endregion


                //テキストボックスに点数をセットしなおす処理
                tbxSumScore.Text = getPointAllocation();

                // Marks the form as edited once the quarter turn has been applied.
                isEditFlag = true;
            }
        }

        /// <summary>
        /// 別のテストから設問をコピーするボタンを押したとき
        /// </summary>
        private void btnAnotherTest_Click(object sender, RoutedEventArgs e)
        {
            // Copying from another test is offered only in the answer-area step. Other steps get
            // the message and return.
            if (nowSelectedFrameLessWizrd != FreeFormatTabEnum.QuestionRec)
            {
                MessageBox.Show(this, "画面の右側にある「"
                + (isFrameLess ? "⑤" : "①") + "添削解答欄を設定する」を選択してから\r\n操作をしてください。"
                , ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // 解答欄を全て解除するかどうかの確認処理
            if (checkAutoSetupAnsDel(-1) == false)
            {
                return;
            }

            // Candidate tests are looked for in a FreeFormat folder under the configured root save
            // directory.
            string projectresourceDirectory = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "FreeFormat");

            //別テストからコピーする時に選択を実施していただく対象一覧
            IEnumerable<string> projectTests = digiRakuFreeFormatIf.getCustomFreeFormatFileNamesSameSheetType(projectresourceDirectory, sheetTypes.First()).Select(path => Path.GetFileNameWithoutExtension(path));
            var selectCopyTestWindow = new SelectCopyTestWindow(projectTests, mem_DataUnitEntity);

            //ウィンドウに対して選択を行っていただく
            if (selectCopyTestWindow.ShowDialog() == true)
            {
                // Each tab is selected in turn before deleatQuestionSettingAll runs, so that call
                // happens once for every page with that page's tab selected.
                for (int i = 0; i < sheetPageCount; i++)
                {
                    //タブコントロールで選択されているタブ情報と選択タブを更新する。
                    Tab1.SelectedIndex = i;
                    deleatQuestionSettingAll();
                }

                //選択した対象の別テストで読み変える
                string[] copySheetTypes = new string[] { selectCopyTestWindow.SelectedSheetType };
                string customFreeFormatSheetConfigPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "CustomSetting", "sheet");
                // The interface for the copy source is built for the single sheet type chosen in
                // the dialog.
                var ifCopy = new DigiRakuFreeFormatIF.IF(connectionString, customFreeFormatSheetConfigPath, copySheetTypes, SheetInfoSettingDBType, ConnStringScannedData, parentId, isFrameLess);

                // Every page's rectangle list is emptied in place, keeping the list objects held
                // in createRectListSD.
                foreach (List<createRectangle> createList in createRectListSD.Values)
                {
                    createList.Clear();
                }
                // Numbering restarts at 1 and the first tab is selected before the display table,
                // category names and owner rows are rebuilt from the copy source, in that order.
                nudAttendancePercent.Value = 1;
                Tab1.SelectedIndex = 0;
                setDisplayQuestionSettingDt(ifCopy);        //表示用データテーブルの作り直し
                setlbx_categoryNameListSD(ifCopy);          //カテゴリ名を作成する
                setQuestionTableOwnerDt(ifCopy, selectCopyTestWindow.copySourceDataunitId);  //別の項目から読変えた際のオーダナ－IDを変更する

                // For each page, the tab is selected, rectangles are loaded into that page's
                // control, and the list box is rebuilt. The text-block call goes through
                // mem_ucSheetPage, which is expected to be page i after the tab change.
                for (int i = 0; i < mem_ucSheetPageList.Count; i++)
                {
                    //対象のページ情報を表示し直す
                    Tab1.SelectedIndex = i;
                    ucSheetPage ucSheetP = mem_ucSheetPageList[i];
                    ucSheetP.setTmpRectListItems(ifCopy);
                    mem_ucSheetPage.setTmpRectListTextBlock(QuestionSettingEntity.GetColumnName_displayTable_QuestionName());
                    setlbx_createRectItems_TargetSheetPage(i + 1);
                }

                // The window ends on the first tab after the copy.
                Tab1.SelectedIndex = 0;
            }
        }
        #region LBX便利機能

        /// <summary>
        /// 自動選択しているListBoxのアイテムの選択を解除する
        /// </summary>
        public void event_removeListBoxSelectedItem(object sender, EventArgs e)
        {
            // Only the item at auto_selectedIndex is removed from the selection. The cast and the
            // index expect a ListBoxItem at a valid position.
            var delSelectItems = (ListBoxItem)listBox1.Items[auto_selectedIndex];
            listBox1.SelectedItems.Remove(delSelectItems);
        }

        /// <summary>
        ///     表示LBX並び替え後、シートページに表示番号の開始位置と文字認識の設定を渡す
        /// </summary>
        public void event_reSortListBox(object sender, EventArgs e)
        {
            // After a re-sort, the page receives its starting display number for the current page
            // and the form's recognition settings, which it uses to renumber and colour its items.
            mem_ucSheetPage.displayTableRowIndex_FirstPage = GetDisplayTableOffsetSD(selectionPageNumber);
            mem_ucSheetPage.charRecSettingList = charRecSettingList;
        }

        /// <summary>
        ///   グループ項目を含む選択中の設問の長方形を選択し、対応するLBXのアイテムを選択する
        /// </summary>
        public void event_seletedGroupItem(object sender, EventArgs e)
        {
            bool tangleFlag = true;
            // While a group is being formed, the count covers the group's children plus the other
            // list items, each less one. For example, 3 children and 10 items give 2 + 9 = 11.
            // Without grouping, both group indexes follow auto_selectedIndex and the count is the
            // plain item count.
            int itemListCount = mem_ucSheetPage.stpInLbxItems.Children.Count - 1 + (listBox1.Items.Count - 1);
            if (mem_ucSheetPage._isSetGroup == false)
            {
                GroupAuto_selectedIndex = auto_selectedIndex;
                GroupStpChild_selectedIndex = auto_selectedIndex;
                itemListCount = listBox1.Items.Count;
            }

            // tangleFlag turns false once a sheet has been read or while in the answer-area step.
            if (readCount > 0 || nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec)
            {
                tangleFlag = false;
            }

            // The rectangle is looked up by index on the current page, and its own pageNumber,
            // minus 1, picks the page control.
            var areaRectList = createRectListSD[selectionPageNumber];
            createRectangle createRect = areaRectList[GroupStpChild_selectedIndex];
            mem_ucSheetPage = mem_ucSheetPageList[createRect.pageNumber - 1];

            try
            {
                //番号標示の為、要素数を調べる
                int markQuestionNonbreCount = 0;
                //カウント：前ページ
                for (int i = 1; i < selectionPageNumber; i++)
                {
                    // Adds up the rectangles on every earlier page. For example, on page 3 with 4
                    // and 5 rectangles on pages 1 and 2, the offset is 9, and it is added to
                    // GetMarkQuestionCount for the displayed number.
                    markQuestionNonbreCount += createRectListSD[i].Count();
                }

                //長方形内の文字認識を行う設問ならば文字認識を行い、文字を表示する
                mem_ucSheetPage.selectRectangleForRectangleList(GroupStpChild_selectedIndex, tangleFlag, true,
                    GetMarkQuestionCount() + markQuestionNonbreCount);

                // The bounds check comes after the rectangle has already been selected on the
                // page. It only guards the list box selection that follows.
                if (GroupStpChild_selectedIndex >= 0 && itemListCount > GroupStpChild_selectedIndex)
                {
                    switch (mem_ucSheetPage._isSetGroup)
                    {
                        // While grouping, the group's first child is selected, and the parent item
                        // in listBox1 is also forced to stay selected.
                        case true:
                            //束ねる対象の最初の項目を選択する
                            setSelectGroup((ListBoxItem)(mem_ucSheetPage.stpInLbxItems.Children[0]));
                            //その時、親項目をリストより指定し、選択状態で固定する
                            ((ListBoxItem)listBox1.Items[GroupAuto_selectedIndex]).IsSelected = true;
                            break;
                        default:
                            setSelectGroup((ListBoxItem)listBox1.Items[GroupAuto_selectedIndex]);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including an out-of-range index above, ends the handler with no
                // message and no log.
                return;
            }
        }
        /// <summary>
        /// Acts only in the answer-area step. It selects, scrolls to and focuses the given item,
        /// then runs the recognition check for groups.
        /// </summary>
        private void setSelectGroup(ListBoxItem selectLbxItem)
        {
            if (nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec)
            {
                ListBoxItem listBoxItem = selectLbxItem;
                listBoxItem.SetValue(Selector.IsSelectedProperty, true);
                //スクロールを操作する対象を括り対象の指定したIndexまで移動
                listBox1.ScrollIntoView(listBoxItem);
                //括り対象のIndexのItemにフォーカスを当てる
                listBoxItem.Focus();
                //指定LBXが選択されたとき、選ばれた設問の文字認識を行う
                GroupCharRecSettingDecision();
            }
        }

        /// <summary>
        /// Selecting a rectangle on the page selects the matching list box item. Only the
        /// answer-area step uses listBox1 and counts rectangles on earlier pages.
        /// </summary>
        public void event_seletedItem(object sender, EventArgs e)
        {
            if (nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec ||
                nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec)
            {
                bool tangleFlag = true;

                if (readCount > 0 || nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec)
                {
                    tangleFlag = false;
                }

                var areaRectList = createRectListSD[selectionPageNumber];
                //番号標示の為、要素数を調べる
                int allMarkQuestionCount = 0;
                //カウント：前ページ
                for (int i = 1; i < selectionPageNumber; i++)
                {
                    // This is the same earlier-page count as in the group handler, so the
                    // displayed number continues across pages.
                    allMarkQuestionCount += createRectListSD[i].Count();
                }
                createRectangle createRect = areaRectList[auto_selectedIndex];
                mem_ucSheetPage = mem_ucSheetPageList[createRect.pageNumber - 1];

                mem_ucSheetPage.selectRectangleForRectangleList(auto_selectedIndex, tangleFlag, true, GetMarkQuestionCount() + allMarkQuestionCount);

                // The list box is moved only when auto_selectedIndex is a valid position. Then the
                // item is scrolled into view and focused, and its recognition setting is checked.
                if (auto_selectedIndex >= 0 && listBox1.Items.Count > auto_selectedIndex)
                {
                    listBox1.SelectedIndex = auto_selectedIndex;
                    listBox1.ScrollIntoView(listBox1.SelectedItem);//スクロールを操作する対象を括り対象の指定したIndexまで移動
                    ((ListBoxItem)listBox1.SelectedItem).Focus();       //括り対象のIndexのItemにフォーカスを当てる
                    charRecSettingDecision();                        //指定LBXが選択されたとき、選ばれた設問の文字認識を行う
                }
            }
            else if (isFrameLess)
            {
                // On frameless sheets in the other steps, the rectangle list and list box are
                // chosen from the current wizard step.
                bool tangleFlag = true;
                if (readCount > 0 || nowSelectedFrameLessWizrd == FreeFormatTabEnum.QuestionRec)
                {
                    tangleFlag = false;
                }

                List<createRectangle> areaRectList = new List<createRectangle>();
                ListBox tempLbx = new ListBox();
                switch (nowSelectedFrameLessWizrd)
                {
                    case FreeFormatTabEnum.NumberRec:
                        areaRectList = mem_ucSheetPage.FrameLessAndSheetManageRecList["①番号欄を設定する"].CreateRectangles[selectionPageNumber];
                        tempLbx = ucFrameLessNumber.listBoxFrameLess;
                        break;
                    case FreeFormatTabEnum.NameRec:
                        areaRectList = mem_ucSheetPage.FrameLessAndSheetManageRecList["②氏名欄を設定する"].CreateRectangles[selectionPageNumber];
                        tempLbx = ucFrameLessName.listBoxFrameLess;
                        break;
                    case FreeFormatTabEnum.ScoreRec:
                        areaRectList = mem_ucSheetPage.FrameLessAndSheetManageRecList["③合計得点欄を設定する"].CreateRectangles[selectionPageNumber];
                        tempLbx = ucFrameLessScore.listBoxFrameLess;
                        break;
                    case FreeFormatTabEnum.CategoryRec:
                        areaRectList = mem_ucSheetPage.FrameLessAndSheetManageRecList["④分類項目得点欄を設定する"].CreateRectangles[selectionPageNumber];
                        tempLbx = ucFrameLessCategory.listBoxFrameLess;
                        break;
                }
                // The step lists come from mem_ucSheetPage for the current page number, and the
                // marker count here leaves out earlier pages.
                createRectangle createRect = areaRectList[auto_selectedIndex];
                mem_ucSheetPage = mem_ucSheetPageList[createRect.pageNumber - 1];
                // The rectangle and the step's list box are selected only when the index falls
                // inside that list box.
                if (auto_selectedIndex >= 0 && tempLbx.Items.Count > auto_selectedIndex)
                {
                    mem_ucSheetPage.selectRectangleForRectangleList(auto_selectedIndex, tangleFlag, true, GetMarkQuestionCount());
                    tempLbx.SelectedIndex = auto_selectedIndex;
                }
            }
        }


        /// <summary>
        ///     LBXの選択を解除する
        /// </summary>
        public void event_seletedItemsClear(object sender, EventArgs e)
        {
            // Only the list box of the current frameless step is cleared. In any other step,
            // including the answer-area step, nothing is unselected.
            switch (nowSelectedFrameLessWizrd)
            {
                case FreeFormatTabEnum.NumberRec:
                    ucFrameLessNumber.listBoxFrameLess.UnselectAll();
                    break;
                case FreeFormatTabEnum.NameRec:
                    ucFrameLessName.listBoxFrameLess.UnselectAll();
                    break;
                case FreeFormatTabEnum.ScoreRec:
                    ucFrameLessScore.listBoxFrameLess.UnselectAll();
                    break;
                case FreeFormatTabEnum.CategoryRec:
                    ucFrameLessCategory.listBoxFrameLess.UnselectAll();
                    break;
            }
        }

        #endregion
        #region 文字認識設定

        /// <summary>
        ///  文字認識の設定ボタンをクリックしたとき、
        ///  対象の設問要素を探し、その帯の画像を読込み画像表示領域に渡し、サイドバーへ表示する
        /// </summary>
        public void event_CharacterRecognitionSettingWindow_Open(object sender, EventArgs e)
        {
            //添削解答欄の設定中以外は処理しない
            if (nowSelectedFrameLessWizrd != FreeFormatTabEnum.QuestionRec)
            {
                // The dialog belongs only to the answer-area step. Other steps ignore the button.
                return;
            }

            // With no valid selection, the user is asked to pick a question instead.
            if (0 <= auto_selectedIndex && auto_selectedIndex < listBox1.Items.Count)
            {
                try
                {
                    //選択しているシートのページ
                    long pageNumber = Tab1.SelectedIndex + 1;
                    bool is_Selected = true;
                    string categoryName = "";
                    CategoryItemListBoxItem categoryListBoxItem = null;
                    //選択している設問の文字認識設定
                    CharRecSettingItem charRecItem;

                    //グループ項目を選択している場合、子項目を取得する
                    if (mem_ucSheetPage.CheckGroup(false))
                    {
                        // In a group, auto_selectedIndex is overwritten with the child index, and
                        // that change stays after the handler ends. The child's name is looked up
                        // for the page, its group row gives the parent's list position through
                        // LISTNUMBER, and every child with that text is selected. The last match
                        // is the one kept for colouring.
                        auto_selectedIndex = auto_selectedGroupChildIndex;
                        categoryName = categoryNameListSD[(int)pageNumber][auto_selectedIndex];
                        var selectRow = getSelectGroupRow(categoryName);
                        int i = int.Parse(selectRow["LISTNUMBER"].ToString());

                        ListBoxItem listBoxItem = listBox1.Items[i] as ListBoxItem;
                        StackPanel stpChildLbxItems = listBoxItem.Content as StackPanel;
                        for (int j = 0; j < stpChildLbxItems.Children.Count; j++)
                        {
                            if (categoryName == (((stpChildLbxItems.Children[j] as ListBoxItem).Content) as TextBox).Text)
                            {
                                categoryListBoxItem = (CategoryItemListBoxItem)stpChildLbxItems.Children[j];
                                categoryListBoxItem.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        // A single item is read straight from listBox1, and its name comes from
                        // its own text box.
                        categoryListBoxItem = listBox1.Items[auto_selectedIndex] as CategoryItemListBoxItem;
                        categoryName = categoryListBoxItem.ChildTextBox.Text;
                    }

                    // 選択している設問のpage番号かつindex番号のlistに対して、「文字認識の設定ボタン」を押したとき、nullかどうかチェック
                    charRecItem = charRecSettingList.Where(val => val.TargetIndex == auto_selectedIndex)
                                                    .Where(val => val.PageNumber == pageNumber)
                                                    .DefaultIfEmpty(null)
                                                    .First();

                    // The image path is taken from the selected tab's own page control, while the
                    // geometry below comes from mem_ucSheetPage.
                    ucSheetPage ucSheetP = (Tab1.SelectedItem as TabItem).Content as ucSheetPage;
                    // originalRect keeps pixel coordinates for list box selection and grouping.
                    // rectangle_rect converts the canvas position and size to millimetres, using
                    // the X conversion for X and Width and the Y conversion for Y and Height.
                    createRectangle rect = createRectListSD[Tab1.SelectedIndex + 1][auto_selectedIndex];
                    Rect originalRect = mem_ucSheetPage.RectangleToRect(rect.tmpRect);
                    Rect rectangle_rect = new Rect();

                    rectangle_rect.X = mem_ucSheetPage.PixToMmeterX(Canvas.GetLeft(rect.tmpRect));
                    rectangle_rect.Y = mem_ucSheetPage.PixToMmeterY(Canvas.GetTop(rect.tmpRect));
                    rectangle_rect.Width = mem_ucSheetPage.PixToMmeterX(rect.tmpRect.Width);
                    rectangle_rect.Height = mem_ucSheetPage.PixToMmeterY(rect.tmpRect.Height);


                    // charRecItem is null when no setting matches both this TargetIndex and this
                    // page number, since DefaultIfEmpty(null).First() yields null on no match. A
                    // new setting is then created, and an existing one is edited otherwise.
                    if (charRecItem == null)
                    {
                        //リストボックスの文字列選択
                        CharacterRecognitionSettingWindowSelectListBoxItem(is_Selected, originalRect);

                        CharacterRecognitionSettingWindow.CharacterRecognitionSettingWindow charRecSetting = new CharacterRecognitionSettingWindow.CharacterRecognitionSettingWindow(pageNumber, auto_selectedIndex, ucSheetP.ImageFilePath
                         , rectangle_rect, categoryName, (int)mem_ucSheetPage.SheetPage_Angle);
                        charRecSetting.Owner = (System.Windows.Window)this;
                        charRecSetting.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (charRecSetting.ShowDialog() == true)//ここの処理無しだと文字認識設定画面を触らないとLBX内の座標が更新されない
                        {
                            // The new setting is added only when the dialog returns true.
                            // Cancelling leaves charRecSettingList unchanged.
                            charRecSettingList.Add(charRecSetting.CharRecSetting);
                            charRecSettingDecision();

                            //読取ができる、CharacterRecognitionType.NotRecognizeじゃないとき
                            if (charRecSetting.CharRecSetting.CharacterRecognitionType != CharacterRecognition.CharacterRecognitionTypeEnum.None)
                            {
                                //文字認識している項目の色付け
                                categoryListBoxItem.BorderBrush = Brushes.MediumPurple;
                            }
                        }
                        //グループを括る処理
                        if (mem_ucSheetPage.CheckGroup(false))
                        {
                            // The group is re-bundled whether the dialog was confirmed or
                            // cancelled.
                            mem_ucSheetPage.GetCreateRectangleInAutoSelectedIndex(originalRect);
                            mem_ucSheetPage.SetGroupRect();
                        }

                    }
                    else
                    {
                        //リストボックスの文字列選択
                        CharacterRecognitionSettingWindowSelectListBoxItem(is_Selected, originalRect);

                        // The existing setting is passed in so the dialog opens with its current
                        // values.
                        CharacterRecognitionSettingWindow.CharacterRecognitionSettingWindow charRecSetting = new CharacterRecognitionSettingWindow.CharacterRecognitionSettingWindow(pageNumber, auto_selectedIndex, ucSheetP.ImageFilePath
                         , rectangle_rect, categoryName, (int)mem_ucSheetPage.SheetPage_Angle, charRecItem);
                        charRecSetting.Owner = (System.Windows.Window)this;

                        charRecSetting.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (charRecSetting.ShowDialog() == true)//ここの処理無しだと文字認識設定画面を触らないとLBX内の座標が更新されない
                        {
                            // The edited setting replaces the old one at the same position, so
                            // list order and indexes stay the same.
                            charRecSettingList[charRecSettingList.IndexOf(charRecItem)] = charRecSetting.CharRecSetting;
                            charRecSettingDecision();

                            //読取ができる、CharacterRecognitionType.NotRecognizeじゃないとき
                            if (charRecSetting.CharRecSetting.CharacterRecognitionType != CharacterRecognition.CharacterRecognitionTypeEnum.None)
                            {
                                //文字認識している項目の色付け
                                categoryListBoxItem.BorderBrush = Brushes.MediumPurple;
                            }
                        }
                        //グループを括る処理
                        if (mem_ucSheetPage.CheckGroup(false))
                        {
                            // As in the new-setting branch, the group is re-bundled regardless of
                            // the dialog result.
                            mem_ucSheetPage.GetCreateRectangleInAutoSelectedIndex(originalRect);
                            mem_ucSheetPage.SetGroupRect();
                        }

                    }
                }
                catch (Exception ex)
                {
                    // The log folder is the configured root save directory, or the desktop when
                    // that value is null or the folder does not exist. A Log subfolder is added in
                    // both cases.
                    string logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (logPath is null || !Directory.Exists(logPath))
                    {
                        logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    logPath = Path.Combine(logPath, "Log");

                    // The exception is written to the log file before the error window shows the
                    // full exception text.
                    OutputException.OutputExceptionFile(ex, logPath, true);
                    ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "選択設問設定画面の表示に失敗しました。", ex.ToString());
                }
            }
            else
            {
                // Shown when auto_selectedIndex is negative or not below the list box item count.
                MessageBox.Show("設問を選択してください", this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
        }
            #endregion
    }
}
