/*
 * Handles the question-setting side of the FreeFormat window: the character-recognition dialog for
 * the selected answer area, automatic answer-area recognition on the current sheet page image,
 * deleting and unsetting question settings, importing question names from a file, and the
 * area-order, auto-adjust and sort dialogs. Most handlers share per-page dictionaries keyed by a
 * 1-based page number (createRectListSD, categoryNameListSD), the selected index
 * auto_selectedIndex and the charRecSettingList collection, and page numbers come from the
 * zero-based Tab1.SelectedIndex plus one. Automatic recognition runs only when readCount is zero
 * and chkAutoSetupAnswer is checked, and checkAutoSetupAnsDel asks the user before existing areas
 * are replaced. Grouped rows are found through questionGroupOwnerDt, whose LISTNUMBER column gives
 * the listBox1 row that holds a StackPanel of CategoryItemListBoxItem children.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Core;
using Core.Forms;
using Definition;
using Definition.QuestionSetting;
using static Definition.Enums;
using static Definition.ImportEntity;
using CharacterRecognitionSettingWindow;
using DigiRakuFreeFormatIF;
using ImporterUI;

namespace BeldeBex
{
    /// <summary>
    /// FreeFormat.xaml の相互作用ロジック
    /// </summary>
    public partial class FreeFormat : Window
    {
        /// <summary>
        /// Opens the character-recognition setting dialog for the selected answer area. On OK it
        /// either appends a new entry to charRecSettingList or replaces the existing entry for the
        /// same page and index, and it colours the item MediumPurple when the saved recognition
        /// type is nonzero.
        /// </summary>
        private void btnQuestionSetting_Click(object sender, RoutedEventArgs e)
        {
            // The value is copied before the group branch can overwrite auto_selectedIndex, so the
            // range check uses the selection as it stood when the button was pressed.
            int selected_index = auto_selectedIndex;
            if (0 <= selected_index && selected_index < listBox1.Items.Count)
            {
                try
                {
                    // Tabs are zero-based while the page dictionaries are keyed from 1, so tab 0
                    // is page 1.
                    long pageNumber = Tab1.SelectedIndex + 1;
                    // isSelectedGroup is not changed below and is passed unchanged to
                    // CharacterRecognitionSettingWindowSelectListBoxItem in both branches.
                    var isSelectedGroup = true;
                    var questionName = "";

                    CategoryItemListBoxItem lbItem = null;
                    // In group mode the answer index comes from selectAnswerIndex, and the list
                    // box row is found through the group table instead of by position.
                    if (mem_ucSheetPage.CheckGroup())
                    {
                        auto_selectedIndex = selectAnswerIndex;

                        // For example, on page 2 with selectAnswerIndex 3, the question name is
                        // the fourth entry of categoryNameListSD[2].
                        questionName = categoryNameListSD[Convert.ToInt32(pageNumber)][auto_selectedIndex];

                        //設問名から設定順を算出する
                        DataRow dr = questionGroupOwnerDt.AsEnumerable().Where(r => r.Field<string>("QUESTIONNAME") == questionName).FirstOrDefault();
                        // LISTNUMBER is the listBox1 row that holds the group's StackPanel. If no
                        // row matches the name, dr is null and the resulting exception is handled
                        // by the catch block below.
                        int listnumber = int.Parse(dr["LISTNUMBER"].ToString());
                        StackPanel itemStackPanel = (this.listBox1.Items[listnumber] as ListBoxItem).Content as StackPanel;

                        // The loop does not stop at the first match, so when two children carry
                        // the same text, the last one becomes lbItem.
                        for (int i = 0; i < itemStackPanel.Children.Count; i++)
                        {
                            if (questionName == ((itemStackPanel.Children[i] as CategoryItemListBoxItem).Content as TextBox).Text)
                            {
                                lbItem = (CategoryItemListBoxItem)itemStackPanel.Children[i];
                                lbItem.IsSelected = true; //単一解除した際、どっちで解除されているのか判定する処理を行っているので必要な処理として追記
                            }
                        }
                    }
                    else
                    {
                        // Outside group mode each list box row is itself a
                        // CategoryItemListBoxItem, and its child text box holds the question name.
                        lbItem = listBox1.Items[auto_selectedIndex] as CategoryItemListBoxItem;
                        questionName = lbItem.ChildTextBox.Text;
                    }

                    // DefaultIfEmpty(null).First() yields null when no setting exists for this
                    // page and index, and that null selects the branch that creates a new setting
                    // below.
                    var charRecSetting = charRecSettingList
                        .Where(val => val.TargetIndex == auto_selectedIndex)
                        .Where(val => val.PageNumber == pageNumber)
                        .DefaultIfEmpty(null).First();

                    var sheetPage = ((Tab1.SelectedItem as TabItem).Content as ucSheetPage);

                    // The rectangle drawn on the canvas for this area; its tmpRect supplies both
                    // the zoomed rectangle and the millimetre rectangle passed to the dialog.
                    var ucCreateRectangle = createRectListSD[Tab1.SelectedIndex + 1][auto_selectedIndex];

                    var zoomRect = mem_ucSheetPage.RectangleToRect(ucCreateRectangle.tmpRect);

                    // The canvas position and size are converted from pixels to millimetres. X and
                    // Width use the horizontal conversion and Y and Height use the vertical one,
                    // because the two axes are scaled separately.
                    var mmRect = new Rect();
                    mmRect.X = mem_ucSheetPage.PixToMmeterX(Canvas.GetLeft(ucCreateRectangle.tmpRect));
                    mmRect.Y = mem_ucSheetPage.PixToMmeterY(Canvas.GetTop(ucCreateRectangle.tmpRect));
                    mmRect.Width = mem_ucSheetPage.PixToMmeterX(ucCreateRectangle.tmpRect.Width);
                    mmRect.Height = mem_ucSheetPage.PixToMmeterY(ucCreateRectangle.tmpRect.Height);

                    //グループ一時保存されてしまうので退避させる
                    if (mem_ucSheetPage.CheckGroup())
                    {
                        ListBoxItem gItem = lbItem;
                        selectListBoxItem(gItem);
                    }

                    // Both branches open the same dialog. They differ only in whether the existing
                    // setting is passed in, and in whether the result is appended or written over
                    // the old entry.
                    if (charRecSetting == null)
                    {
                        CharacterRecognitionSettingWindowSelectListBoxItem(isSelectedGroup, zoomRect);

                        CharacterRecognitionSettingWindow.CharacterRecognitionSettingWindow charRecSettingWindow
                            = new CharacterRecognitionSettingWindow.CharacterRecognitionSettingWindow(
                                pageNumber, auto_selectedIndex, sheetPage.ImageFilePath, mmRect, questionName, (int)mem_ucSheetPage.SheetPage_Angle, null);
                        charRecSettingWindow.Owner = this;
                        charRecSettingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        // ShowDialog returns a nullable bool, and the cast takes true as the user
                        // confirming the dialog.
                        if ((bool)charRecSettingWindow.ShowDialog())
                        {
                            // Once the list changes, charRecSettingDecision re-evaluates whether
                            // the unset button is enabled for the current selection.
                            charRecSettingList.Add(charRecSettingWindow.CharRecSetting);
                            charRecSettingDecision();
                            if (charRecSettingWindow.CharRecSetting.CharacterRecognitionType != 0)
                            {
                                /// <summary>
                                /// 文字認識設定後の色変更追加
                                /// </summary>
                                lbItem.BorderBrush = Brushes.MediumPurple;
                            }
                        }
                        // In group mode the group rectangle is rebuilt around the area after the
                        // dialog closes, whether or not the user confirmed.
                        if (mem_ucSheetPage.CheckGroup())
                        {
                            mem_ucSheetPage.GetCreateRectangleInAutoSelectedIndex(zoomRect);
                            mem_ucSheetPage.SetGroupRect();
                        }
                    }
                    else
                    {
                        CharacterRecognitionSettingWindowSelectListBoxItem(isSelectedGroup, zoomRect);

                        CharacterRecognitionSettingWindow.CharacterRecognitionSettingWindow charRecSettingWindow
                            = new CharacterRecognitionSettingWindow.CharacterRecognitionSettingWindow(
                                pageNumber, auto_selectedIndex, sheetPage.ImageFilePath, mmRect, questionName, (int)mem_ucSheetPage.SheetPage_Angle, charRecSetting);
                        charRecSettingWindow.Owner = this;
                        charRecSettingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        if ((bool)charRecSettingWindow.ShowDialog())
                        {
                            // The entry is replaced in place so its position in the list is kept;
                            // IndexOf finds the same object the earlier query returned.
                            charRecSettingList[charRecSettingList.IndexOf(charRecSetting)] = charRecSettingWindow.CharRecSetting;
                            charRecSettingDecision();
                            if (charRecSettingWindow.CharRecSetting.CharacterRecognitionType != 0)
                            {
                                /// <summary>
                                /// 文字認識設定後の色変更追加
                                /// </summary>
                                lbItem.BorderBrush = Brushes.MediumPurple;


                            }
                        }
                        if (mem_ucSheetPage.CheckGroup())
                        {
                            mem_ucSheetPage.GetCreateRectangleInAutoSelectedIndex(zoomRect);
                            mem_ucSheetPage.SetGroupRect();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception log goes to a Log folder under the configured save root, or
                    // under the desktop when that setting is missing or the directory does not
                    // exist.
                    string logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                    if (logPath == null || !Directory.Exists(logPath))
                        logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                    logPath = Path.Combine(logPath, "Log");
                    OutputException.OutputExceptionFile(ex, logPath);

                    // After the log is written, the full exception text is also shown to the user.
                    ErrorMessageWindow.Show(this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                        "選択設問設定画面の表示に失敗しました。",
                        ex.ToString());

                }

            }
            else
            {
                // Reached when the remembered index is negative or past the end of listBox1.
                System.Windows.MessageBox.Show("設問を選択してください", this.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, System.Windows.MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// Runs automatic answer-area recognition on the current tab's page image, after confirming
        /// deletion of any existing areas, and then refreshes the total score text.
        /// </summary>
        private void btnAutoSetupAnswer_Click(object sender, RoutedEventArgs e)
        {
            int selectIndex = this.Tab1.SelectedIndex;

            if (this.chkAutoSetupAnswer.IsChecked == true)  //自動設問設定がチェックされていたら
            {
                // If the user cancels the deletion prompt, the handler returns at once and the
                // score total is not refreshed.
                if (!checkAutoSetupAnsDel(selectIndex))
                {
                    return;
                }
            }

            string filePath = getImageSourceFilePathToTargetSheetPageNumber((Tab1.SelectedIndex + 1));

            // Recognition runs only when readCount is zero, the auto setup box is checked and the
            // page's image path is non-empty and exists on disk. In every other case only the
            // score total below is updated.
            if (readCount == 0 && chkAutoSetupAnswer.IsChecked == true)
            {
                if (filePath.Length > 0 && System.IO.File.Exists(filePath))
                {
                    // mem_ucSheetPage is switched to the current tab's page control first, because
                    // every page call that follows goes through it.
                    mem_ucSheetPage = mem_ucSheetPageList[this.Tab1.SelectedIndex];

                    //前回欄のセット
                    this.nudAttendancePercent.Value = GetDisplayTableOfLastSD() + 1;

                    //関連付けされた画像取得
                    mem_ucSheetPage.setImgSource(filePath, ImageControler.getImageAngle(Path.GetFullPath(filePath)));
                    // Keeps the form-level angle in step with the page control once its image and
                    // the angle read from the file are set.
                    sheetPage_Angle = mem_ucSheetPageList[this.Tab1.SelectedIndex].SheetPage_Angle;

                    //現在の設問追加をすべてクリア
                    deleatQuestionSettingAll();

                    // Computed after the existing settings are cleared, and passed to
                    // autoSetAnserErea together with the file path and the question-name column.
                    double judgeInkDroopOut = getSheetPageAnswerAreaMaxScale();

                    //回答欄枠認識処理の外部呼出し
                    mem_ucSheetPage.autoSetAnserErea(filePath, judgeInkDroopOut,
                        QuestionSettingEntity.GetColumnName_displayTable_QuestionName());

                    // After recognition the counter becomes one past the row count of
                    // displayQuestionSettingDt; for example, 12 recognised rows give 13.
                    this.nudAttendancePercent.Value = displayQuestionSettingDt.Rows.Count + 1;
                }
            }

            //得点配分を取得
            tbxSumScore.Text = getPointAllocation();
        }

        /// <summary>
        /// Returns the database ID of the page numbered pageNumber within the sheet of the given
        /// type, or 0 when no page matches. Sheet and page IDs are read as long and narrowed to
        /// int.
        /// </summary>
        private int getSheetPageID(string sheetType, int pageNumber)
        {
            int output = 0;

            DataRow sheetInfo = sheetInfoEntity.GetSheet(sheetType);
            long sheetID = sheetInfo.Field<long>("ID");
            DataRow[] sheetPages = sheetInfoEntity.GetSheetPages((int)sheetID);

            foreach (DataRow page in sheetPages)
            {
                // Null rows in the returned array are skipped rather than compared.
                if (page != null && page.Field<long>("pageNumber") == pageNumber)
                {
                    output = (int)page.Field<long>("ID");
                    break;
                }
            }

            return output;
        }

        //回答欄認識処理呼出し処理。
        private void reset(int selectedIndex)
        {
            // Repeats the recognition sequence of btnAutoSetupAnswer_Click without the deletion
            // prompt or the score refresh. The image path still comes from Tab1.SelectedIndex,
            // while the starting counter uses the page given by selectedIndex.
            string filePath = getImageSourceFilePathToTargetSheetPageNumber((Tab1.SelectedIndex + 1));


            if (readCount == 0 && chkAutoSetupAnswer.IsChecked == true)
            {
                if (filePath.Length > 0 && System.IO.File.Exists(filePath))
                {
                    mem_ucSheetPage = mem_ucSheetPageList[this.Tab1.SelectedIndex];

                    // selectedIndex is zero-based, so index 0 reads the last entry of page 1.
                    int retPageNumber = selectedIndex + 1;
                    //前回欄のセット
                    this.nudAttendancePercent.Value = GetDisplayTableOfLastSD(retPageNumber) + 1;

                    //関連付けされた画像取得
                    mem_ucSheetPage.setImgSource(filePath, ImageControler.getImageAngle(Path.GetFullPath(filePath)));
                    sheetPage_Angle = mem_ucSheetPageList[this.Tab1.SelectedIndex].SheetPage_Angle;

                    //現在の設問追加をすべてクリア
                    deleatQuestionSettingAll();

                    double judgeInkDroopOut = getSheetPageAnswerAreaMaxScale();

                    //回答欄枠認識処理の外部呼出し
                    mem_ucSheetPage.autoSetAnserErea(filePath, judgeInkDroopOut,
                        QuestionSettingEntity.GetColumnName_displayTable_QuestionName());

                    this.nudAttendancePercent.Value = displayQuestionSettingDt.Rows.Count + 1;
                }
            }
        }

        /// <summary>
        /// 優先回答欄認識（始点を左上、右下に変更する処理）
        /// </summary>
        /// <returns></returns>
        private bool getStartPosition()
        {
            // True only when the upper-left start position radio button is checked; an unchecked
            // or indeterminate state gives false.
            if (rbStartPositionUpLeft.IsChecked == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 自動回答欄認識の削除確認
        /// </summary>
        /// <returns></returns>
        private bool checkAutoSetupAnsDel(int iSelectIndex = -1)
        {
            // Returns true without asking when no areas exist; otherwise it returns true only if
            // the user presses OK.
            bool exist = isExistItem(iSelectIndex);
            if (exist == false)
            {
                return true;
            }
            else
            {
                MessageBoxResult dr = System.Windows.MessageBox.Show("現在の設問設定は削除されます。\r\nそれでもよろしいですか？", "確認",
                    System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning);
                if (dr == System.Windows.MessageBoxResult.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 設問設定の存在チェック
        /// </summary>
        /// <returns></returns>
        private bool isExistItem(int iSelectIndex = -1)
        {
            bool exist = false;

            // -1 checks every page for at least one rectangle. Any other value checks only page
            // iSelectIndex + 1 (tab 2 checks page 3), and a page missing from the dictionary
            // counts as empty.
            if (iSelectIndex == -1)
            {
                foreach (List<createRectangle> rectList in createRectListSD.Values)
                {
                    if (rectList.Count > 0)
                    {
                        exist = true;
                        break;
                    }
                }
            }
            else
            {
                int pageNumber = (int)(iSelectIndex + 1);
                if (createRectListSD.ContainsKey(pageNumber))
                {
                    if (createRectListSD[pageNumber].Count > 0)
                    {
                        exist = true;
                    }
                }
            }

            return exist;
        }
        /// <summary>
        /// Clears all question settings after confirmation. The check covers only the current tab's
        /// page, so nothing is asked when that page has no areas.
        /// </summary>
        private void btnDeleteAnswer_Click(object sender, RoutedEventArgs e)
        {
            int selectIndex = this.Tab1.SelectedIndex;
            if (checkAutoSetupAnsDel(selectIndex))
            {
                deleatQuestionSettingAll();
            }
        }

        /// <summary>
        /// 選択設問解除ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuestionUnset_Click(object sender, RoutedEventArgs e)
        {
            // -1 means no answer area is selected, so the user is told to pick one and nothing
            // else runs.
            if (auto_selectedIndex == -1)
            {
                System.Windows.MessageBox.Show("解除する設問を選択してください。", this.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, System.Windows.MessageBoxResult.OK);
                return;
            }

            // A single-question row restores its own border to LightGreen. A group row is handled
            // in the else branch, where every child in the group is reset instead.
            CategoryItemListBoxItem lbItem = this.listBox1.Items[auto_selectedIndex] as CategoryItemListBoxItem;
            if (lbItem != null)
            {
                //文字認識設定後の色変更解除
                lbItem.BorderBrush = Brushes.LightGreen;

                for (int i = this.charRecSettingList.Count - 1; i >= 0; i--)
                {
                    CharacterRecognitionSettingWindow.CharRecSettingItem charRec = charRecSettingList[i];
                    if (charRec.TargetIndex == auto_selectedIndex && charRec.PageNumber == selectionPageNumber)
                    {
                    }
                }

            }
            else
            {
                // The as cast above yields null for group rows, which are plain ListBoxItems whose
                // content is a StackPanel of question items.
                ListBoxItem listBoxItem = this.listBox1.Items[auto_selectedIndex] as ListBoxItem;
                StackPanel itemStackPanel = listBoxItem.Content as StackPanel;
                //設問名と列番号から設問過程名を算出する
                var groupDrs = questionGroupOwnerDt.AsEnumerable()
                    .Where(r => Convert.ToInt32(r["LISTNUMBER"]) == auto_selectedIndex).ToArray();

                // The foreach casts each child, so every child of a group panel must be a
                // CategoryItemListBoxItem.
                foreach (CategoryItemListBoxItem cate in itemStackPanel.Children)
                {
                    //文字認識設定後の色変更解除
                    cate.BorderBrush = Brushes.LightGreen;
                }

                for (int groupCnt = 0; groupCnt < groupDrs.Length; groupCnt++)
                {
                    CharRecSettingItem charRecSettingItem = charRecSettingList.AsEnumerable()
                        .Where(charRec => charRec.QuestionName == groupDrs[groupCnt]["QUESTIONNAME"].ToString()).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// 文字認識ボタンの有効無効判定用
        /// </summary>
        private void charRecSettingDecision()
        {
            // Enables btnQuestionUnset only when some setting matches auto_selectedIndex on
            // selectionPageNumber. The page here is selectionPageNumber, not the tab index used in
            // btnQuestionSetting_Click.
            bool charRecSettingState = false;
            CategoryItemListBoxItem lbItem = this.listBox1.Items[auto_selectedIndex] as CategoryItemListBoxItem;
            for (int i = 0; i < this.charRecSettingList.Count; i++)
            {
                CharacterRecognitionSettingWindow.CharRecSettingItem charRec = charRecSettingList[i];
                if (charRec.TargetIndex == auto_selectedIndex && charRec.PageNumber == selectionPageNumber)
                {
                    charRecSettingState = true;
                    btnQuestionUnset.IsEnabled = true;
                }
            }

            if (charRecSettingState == false)
            {
                btnQuestionUnset.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same check keyed on GroupAuto_selectedIndex; it stops at the first match.
        /// </summary>
        private void GroupCharRecSettingDecision()
        {
            bool charRecSettingState = false;
            for (int i = 0; i < charRecSettingList.Count; i++)
            {
                CharacterRecognitionSettingWindow.CharRecSettingItem charRec = charRecSettingList[i];
                if (charRec.TargetIndex == GroupAuto_selectedIndex && charRec.PageNumber == selectionPageNumber)
                {
                    charRecSettingState = true;
                    btnQuestionUnset.IsEnabled = true;

                    break;
                }
            }

            if (charRecSettingState == false)
            {
                btnQuestionUnset.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opens the import dialog only while the question-recognition wizard step is active.
        /// Otherwise a message names that step, using ⑤ in frameless mode and ① otherwise.
        /// </summary>
        protected virtual void MenuItem_ImportQuestionName_Click(object sender, RoutedEventArgs e)
        {
            if (nowSelectedFrameLessWizrd != FreeFormatTabEnum.QuestionRec)
            {
                System.Windows.MessageBox.Show(this
                    , "画面の右側にある「" + (isFrameLess ? "⑤" : "①") + "添削解答欄を設定する」を選択してから\r\n操作をしてください。"
                    , ConfigControler.GetAppConfigValue("ApplicationDisplayName")
                    , System.Windows.MessageBoxButton.OK
                    , System.Windows.MessageBoxImage.Information);
            }
            else
            {
                CallImportUI(ImportFileWindow.ImportFileType.both);
            }
        }

        /// <summary>
        /// Shows the file import dialog for question names and rejects the whole import if
        /// checkNotUseString reports any disallowed text. Otherwise it writes the imported names
        /// over the existing ones, page by page in order.
        /// </summary>
        private void CallImportUI(ImportFileWindow.ImportFileType importFileType)
        {

            //取込項目一覧作成
            List<ImportItem> importList = GetImportList();

            //取込画面起動
            ImportFileWindow importFileWindow = new ImportFileWindow(importList, false, true, false, false, importFileType, isFrameLess, ImportFileWindow.ImportAlert.questionSetting);
            importFileWindow.Owner = this;
            importFileWindow.Icon = Icon;
            bool? dr = importFileWindow.ShowDialog();
            // Both conditions must hold: the user confirmed the dialog and it produced an import
            // entity.
            if ((bool)dr == true && importFileWindow.importEntity != null)
            {
                //文言を精査する。
                List<string> notUseMessages = checkNotUseString(importFileWindow);

                if (notUseMessages.Count > 0)
                {
                    System.Windows.MessageBox.Show(this
                        , "設定名に不適切な文言が含まれています。"
                        + System.Environment.NewLine + System.Environment.NewLine
                        + "設問名に次の特殊文字（空欄）は使用できません。( ) { } [ ] < > \" \' , . / ; : ^ ~ = * + - $ & % ! ? ¥ @"
                        + System.Environment.NewLine
                        + string.Join(System.Environment.NewLine, notUseMessages)
                        , ConfigControler.GetAppConfigValue("ApplicationDisplayName")
                        , System.Windows.MessageBoxButton.OK
                        , System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    // befor and after bound a running range of import rows across pages, with each
                    // page taking as many rows as it has names. If after exceeds the last row
                    // index, it is capped at the row count. Example: pages with 3 and 4 names and
                    // 5 imported rows give rows 0 to 2 to page 1 and rows 3 to 4 to page 2, so
                    // page 2's last two names stay unchanged.
                    int befor = 0;
                    int after = 0;

                    for (int pCnt = 0; pCnt < this.sheetPageCount; pCnt++)
                    {
                        List<string> checkResText = this.categoryNameListSD[pCnt + 1];

                        after += checkResText.Count();

                        if (after > importFileWindow.importDt.Rows.Count - 1)
                        {
                            after = importFileWindow.importDt.Rows.Count;
                        }
                        int QNcnt1 = 0;
                        for (int cnt1 = befor; cnt1 < after; cnt1++)
                        {
                            // QNcnt1 indexes within the page's name list while cnt1 indexes the
                            // import table. The old name is kept so importChangeQuestionName can
                            // map it to the new one at the same page and position.
                            string qN1 = checkResText[QNcnt1];
                            checkResText[QNcnt1] = importFileWindow.importDt.Rows[cnt1].Field<string>("設問名");
                            importChangeQuestionName(checkResText[QNcnt1].ToString(), qN1, (pCnt + 1), QNcnt1);

                            QNcnt1++;
                        }
                        befor = after;
                    }

                    // After every page is renamed, the tab view is refreshed, the rectangle labels
                    // are updated from the question-name column, and isEditFlag marks the form as
                    // edited.
                    changeSelectionTabItem();

                    mem_ucSheetPage.chgTmpRectListTextBlock(QuestionSettingEntity.GetColumnName_displayTable_QuestionName(), "");
                    isEditFlag = true;
                }
            }
        }

        /// <summary>
        /// Defines a single import column, 設問名, that is locked, used as the key and checked for
        /// duplicates, with digit and format checks turned off.
        /// </summary>
        private List<ImportItem> GetImportList()
        {
            List<ImportItem> importList = new List<ImportItem>();

            ImportItem importItem;

            importItem = new ImportItem();
            importItem.importItemName = "設問名";
            importItem.lockedImportItemName = true;
            importItem.targetColumnName = "";
            importItem.checkDigit = false;
            importItem.checkFormat = false;
            importItem.key = true;
            importItem.checkDuplication = true;
            importItem.insert0 = false;
            importList.Add(importItem);
            return importList;
        }

        /// <summary>
        /// Uses the same wizard-step guard as the import menu, then opens the area-order settings.
        /// </summary>
        protected virtual void MenuItem_SetRotateAngle_Click(object sender, RoutedEventArgs e)
        {
            if (nowSelectedFrameLessWizrd != FreeFormatTabEnum.QuestionRec)
            {
                System.Windows.MessageBox.Show(this
                    , "画面の右側にある「" + (isFrameLess ? "⑤" : "①") + "添削解答欄を設定する」を選択してから\r\n操作をしてください。"
                    , ConfigControler.GetAppConfigValue("ApplicationDisplayName")
                    , System.Windows.MessageBoxButton.OK
                    , System.Windows.MessageBoxImage.Information);
            }
            else
            {
                CallSettingAreaOrderWindow();
            }
        }

        /// <summary>
        /// Shows the area-order dialog seeded from the saved portrait and landscape orders. On OK,
        /// and when auto setup applies, it offers to rerun recognition on the current tab through
        /// reset.
        /// </summary>
        private void CallSettingAreaOrderWindow()
        {
            SettingAreaOrderWindow settingAreaOrderWindow = new SettingAreaOrderWindow(
                (settingAreaOrder)Properties.Settings.Default.AreaOrder_Portrait,
                (settingAreaOrder)Properties.Settings.Default.AreaOrder_LandScape,
                isDigiRakuQuestionnaire
            );

            settingAreaOrderWindow.Owner = this;
            settingAreaOrderWindow.Icon = Icon;
            bool? dr = settingAreaOrderWindow.ShowDialog();
            if (dr == true)
            {
                if (readCount == 0 && chkAutoSetupAnswer.IsChecked == true)
                {
                    string msg = null;
                    int selectIndex = this.Tab1.SelectedIndex;
                    // With no arguments, isExistItem looks at every page. If areas exist, the
                    // rerun is offered only when the dialog reports a change, and the prompt warns
                    // that current settings will be deleted; if none exist, it is offered whenever
                    // the current page's image file is found.
                    if (isExistItem())  //画面上に設問枠が表示されているか
                    {
                        if (settingAreaOrderWindow.isChanged)
                        {  //保存ボタン使用時自動認識を実行するか
                            msg = "設定した認識順で自動認識を実行しますか？" + Environment.NewLine
                                + "現在の設問設定は削除されます。\r\nそれでもよろしいですか？";
                            MessageBoxResult dr2 = MessageBox.Show(msg, "確認", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                            if (dr2 == MessageBoxResult.Yes)
                            {
                                reset(selectIndex);
                            }
                        }
                    }
                    else
                    {
                        string filePath = getImageSourceFilePathToTargetSheetPageNumber((Tab1.SelectedIndex + 1));
                        if (filePath.Length > 0 && System.IO.File.Exists(filePath))
                        {
                            msg = "設定した認識順で自動認識を実行しますか？";
                            MessageBoxResult dr2 = MessageBox.Show(msg, "確認", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                            if (dr2 == MessageBoxResult.Yes)
                            {
                                reset(selectIndex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the answer-area auto-adjust dialog modally; its result is not used here.
        /// </summary>
        protected virtual void MenuItem_SetAnswerAreaAutoAdjust_Click(object sender, RoutedEventArgs e)
        {
            AnswerAreaAutoAdjustWindow answerAreaAutoAdjustWindow = new AnswerAreaAutoAdjustWindow();
            answerAreaAutoAdjustWindow.Owner = this;
            answerAreaAutoAdjustWindow.ShowDialog();
        }

        /// <summary>
        /// Sorts the list box by the order chosen in SortAreaWindow. If the current page has group
        /// rows, the user must confirm first and all groups are removed before sorting; the first
        /// item is then selected.
        /// </summary>
        private void btnSortAreaOrder_Click(object sender, RoutedEventArgs e)
        {
            if (listBox1.Items.Count > 0)
            {
                SortAreaWindow sortArea = new SortAreaWindow(false);
                sortArea.Owner = this;
                sortArea.Icon = Icon;
                var sortWindow = sortArea.ShowDialog();
                if ((bool)sortWindow)
                {
                    //グループが設定されているか
                    var dt = questionGroupOwnerDt.AsEnumerable()
                .Where(x => x["PAGENUMBER"].ToString() == selectionPageNumber.ToString()).Select(x => x);
                    if (dt.Any())
                    {
                        var messege = "並び替えを実行するとグループ設定が解除されます。" + Environment.NewLine + "実行してもよろしいですか。";

                        if (System.Windows.MessageBox.Show(messege, "確認", MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == MessageBoxResult.No) return;
                        UnSetGroupAll();
                    }
                    SortListBox(sortArea.SelectedAreaOrder);
                    selectListBoxItem(listBox1.Items[0] as ListBoxItem);
                }
            }
        }
    }
}
