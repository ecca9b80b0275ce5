/*
 * Builds, edits and saves the per-page list of free-descriptive questions in the free-format sheet
 * window, keeping several parallel structures in step: the page-to-names dictionary
 * categoryNameListSD, the rows of displayQuestionSettingDt, the group rows in questionGroupOwnerDt
 * (addressed by PAGENUMBER and LISTNUMBER), the character-recognition settings in
 * charRecSettingList (addressed by page and TargetIndex), and each sheet page's rectangles. The
 * name dictionary must be built before the recognition settings are matched against it, and both
 * before a page is listed in listBox1. Adding, deleting, renaming and dragging update the names,
 * rows, group positions, rectangles and settings together, then re-render the list where needed.
 * Saving converts rectangle positions to millimetres and either writes a new sheet definition
 * before reading or updates the existing one after reading, then stores the recognition settings
 * and snapshots the tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CharacterRecognitionSettingWindow;
using Core;
using Core.Forms;
using Definition;
using Definition.QuestionSetting;
using static Definition.Enums;

namespace BeldeBex
{
    /// <summary>
    /// FreeFormat.xaml の相互作用ロジック(ページごとの一覧の作成、設問の削除、並び替えのドラッグ、保存)
    /// </summary>
    public partial class FreeFormat : Window
    {
        #region シートページと一覧

        /// <summary>
        /// pageNumberページ目の正解シート画像のパスを返します(取り込み済みの画像が無ければ空文字)。
        /// </summary>
        private string getImageSourceFilePathToTargetSheetPageNumber(int pageNumber)
        {
            // The `as` cast yields null for any other entity type, and then no image can be looked
            // up, so an empty path is returned.
            var scannedDataEntity = this.digiRakuFreeFormatIf.getScannedDataEntity() as ScannedDataEntityUseDataUnit;
            if (scannedDataEntity == null)
            {
                return "";
            }
            DataRow[] rows;
            try
            {
                // ToArray runs the enumeration inside the try, so an InvalidOperationException
                // raised while the rows are produced is caught here and not later at
                // FirstOrDefault.
                rows = scannedDataEntity.GetCorrectAnswerImageFileNames().ToArray();
            }
            catch (InvalidOperationException)
            {
                // 読み取り済みの正解シート画像が無い
                return "";
            }
            // Convert.ToInt32 accepts the page number whether the column stores it as int, long or
            // string; when several rows share a page number, the first one wins.
            var row = rows.FirstOrDefault(r => Convert.ToInt32(r["pageNumber"]) == pageNumber);
            if (row == null)
            {
                return "";
            }
            // The result is the save directory, then an "Image" subfolder, then the file name
            // taken from the matched row.
            return Path.Combine(this.currentSaveDirecrotyPath, "Image", row.Field<string>("fileName"));
        }

        /// <summary>シートページを画面左のタブに加えます。</summary>
        private void setTabItems(string imageSourceFilePath, int pageNumber, ucSheetPage sheetPage)
        {
            // For page 2 the header reads "2ページ"; the tooltip shows the source image path, which
            // is empty when no scanned image exists.
            var tabItem = new TabItem { Header = pageNumber + "ページ", Content = sheetPage, ToolTip = imageSourceFilePath };
            this.Tab1.Items.Add(tabItem);
        }

        /// <summary>縦向き以外(90・270度)のシートはtrueを返します。</summary>
        private bool checkSheetIsDuplex(int sheetAngle)
        {
            // For example 0 and 180 give false, 90 and 270 give true, and -90 also gives true
            // because -90 % 180 is -90.
            return sheetAngle % 180 != 0;
        }

        /// <summary>ページごとの設問名を、シート設定の自由記述の分類から作ります。</summary>
        private void setlbx_categoryNameListSD(DigiRakuFreeFormatIF.IF freeFormatIF)
        {
            // The dictionary is replaced on each call, so any earlier in-memory name edits are
            // dropped; keys run from 1 to sheetPageCount and names keep the order of the category
            // rows.
            this.categoryNameListSD = new SortedDictionary<int, List<string>>();
            for (int i = 0; i < this.sheetPageCount; i++)
            {
                int pageNumber = i + 1;
                var names = freeFormatIF.getFreeFormatCategoryDrArray(pageNumber)
                    .Where(r => Convert.ToInt64(r["markGroupType"]) == (long)MarkGroupType.FreeDescriptive)
                    .Select(r => r["displayName"].ToString())
                    .ToList();
                this.categoryNameListSD.Add(pageNumber, names);
            }
            // The current sheet page holds its own reference to the dictionary, so it has to be
            // pointed at the new instance or it would keep reading the replaced one.
            if (this.mem_ucSheetPage != null)
            {
                this.mem_ucSheetPage.categoryNameListSD = this.categoryNameListSD;
            }
        }

        /// <summary>保存されている文字認識の設定を読み込み、設問名からページと位置を求めます。</summary>
        private void setlbx_charRecSettingList(DigiRakuFreeFormatIF.IF freeFormatIF)
        {
            this.charRecSettingList = new List<CharRecSettingItem>();
            List<CharacterRecognition.CharacterRecognitionSetting> settings;
            // The DAO is disposed before matching starts; the matching below works only on the
            // returned list.
            using (var dao = new CommonXDAO.CharacterRecognitionDAO(this.ConnStringScannedData, BaseDAO.DBType.SQLite))
            {
                settings = dao.GetCharacterRecognitionSetting(this.parentId);
            }
            foreach (var setting in settings)
            {
                // SortedDictionary enumerates pages in ascending order, so a name that appears on
                // several pages is assigned to the lowest page number, at its first position
                // there; for example "Q3" found at index 1 of page 2 becomes PageNumber 2,
                // TargetIndex 1.
                foreach (var page in this.categoryNameListSD)
                {
                    int index = page.Value.IndexOf(setting.QuestionName);
                    if (index >= 0)
                    {
                        this.charRecSettingList.Add(new CharRecSettingItem
                        {
                            QuestionName = setting.QuestionName,
                            PageNumber = page.Key,
                            TargetIndex = index,
                            CharacterRecognitionType = setting.CharacterRecognitionType,
                            CorrectAnswer = setting.CorrectAnswer,
                        });
                        // The break keeps each stored setting to at most one item; settings whose
                        // name appears on no page are not carried over.
                        break;
                    }
                }
            }
        }

        /// <summary>別のテストの設問名で、表示用の設問行を作り直します。</summary>
        private void setDisplayQuestionSettingDt(DigiRakuFreeFormatIF.IF freeFormatIF)
        {
            // Rows are appended to displayQuestionSettingDt without clearing it, one row per
            // free-descriptive category in page order.
            string nameColumn = QuestionSettingEntity.GetColumnName_displayTable_QuestionName();
            for (int i = 0; i < this.sheetPageCount; i++)
            {
                foreach (DataRow category in freeFormatIF.getFreeFormatCategoryDrArray(i + 1)
                    .Where(r => Convert.ToInt64(r["markGroupType"]) == (long)MarkGroupType.FreeDescriptive))
                {
                    var row = this.displayQuestionSettingDt.NewRow();
                    row[nameColumn] = category["displayName"].ToString();
                    // Each default value is written only when its column exists, so the method
                    // works with table layouts that lack any of these columns.
                    if (this.displayQuestionSettingDt.Columns.Contains(QuestionSettingEntity.GetColumnName_displayTable_Parent()))
                    {
                        row[QuestionSettingEntity.GetColumnName_displayTable_Parent()] = this.parentId;
                    }
                    if (this.displayQuestionSettingDt.Columns.Contains(QuestionSettingEntity.GetColumnName_displayTable_Score()))
                    {
                        // The score is stored as the string "0,0".
                        row[QuestionSettingEntity.GetColumnName_displayTable_Score()] = "0,0";
                    }
                    if (this.displayQuestionSettingDt.Columns.Contains(QuestionSettingEntity.GetColumnName_displayTable_ScoringType()))
                    {
                        // A questionnaire gets the questionnaire free-word scoring type; otherwise
                        // scoring is left to the user.
                        row[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)(this.isDigiRakuQuestionnaire
                            ? QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord : QuestionSettingEntity.ScoringTypeEnum.judgeByUser);
                    }
                    this.displayQuestionSettingDt.Rows.Add(row);
                }
            }
        }

        /// <summary>前のページまでに並ぶ、自由記述以外の設問の数(表示用の設問行で最初のページの設問より前の行数)</summary>
        private int GetMarkQuestionCount()
        {
            // This returns only the stored first-page offset; the per-page offsets used elsewhere
            // come from GetDisplayTableOffsetSD.
            return this.displayTableRowIndex_FirstPage;
        }

        /// <summary>pageNumberページ目の設問を一覧(listBox1)に並べます。グループはまとめて表示します。</summary>
        private void setlbx_createRectItems_TargetSheetPage(int pageNumber)
        {
            // Page numbers are 1-based, so valid values run from 1 to the number of sheet pages;
            // anything else leaves the list untouched.
            if (this.mem_ucSheetPageList == null || pageNumber < 1 || pageNumber > this.mem_ucSheetPageList.Count)
            {
                return;
            }
            // The selected page becomes the current one and receives the shared name dictionary,
            // the recognition settings and this page's row offset in the display table.
            this.mem_ucSheetPage = this.mem_ucSheetPageList[pageNumber - 1];
            this.mem_ucSheetPage.categoryNameListSD = this.categoryNameListSD;
            this.mem_ucSheetPage.charRecSettingList = this.charRecSettingList;
            this.mem_ucSheetPage.displayTableRowIndex_FirstPage = this.GetDisplayTableOffsetSD(pageNumber);
            // The list is rebuilt from scratch on each call, which is how deletions and group
            // changes get reflected.
            this.listBox1.Items.Clear();
            if (this.categoryNameListSD == null || !this.categoryNameListSD.ContainsKey(pageNumber))
            {
                return;
            }
            // One item is added per name in order, so before grouping each list index equals the
            // name's index on the page.
            foreach (string name in this.categoryNameListSD[pageNumber])
            {
                this.setLbxListToCategoryItemListBoxItem(name);
            }

            // グループ(LISTNUMBERの位置から行数分)をまとめて、残りの位置は非表示の項目で埋めます
            var groups = this.questionGroupOwnerDt.AsEnumerable()
                .Where(r => r.RowState != DataRowState.Deleted && Convert.ToInt32(r["PAGENUMBER"]) == pageNumber)
                .GroupBy(r => Convert.ToInt32(r["LISTNUMBER"]))
                .OrderBy(g => g.Key);
            // Worked example: three rows with LISTNUMBER 2 give start 2 and count 3; items 2, 3
            // and 4 move into one panel, the group item is inserted at 2, and two collapsed
            // placeholders fill 3 and 4, so the item count and all later indices stay aligned with
            // the name list.
            foreach (var group in groups)
            {
                int start = group.Key;
                int count = group.Count();
                // A group that would run past the end of the list, or has a negative start, is
                // left ungrouped.
                if (start < 0 || start + count > this.listBox1.Items.Count)
                {
                    continue;
                }
                var members = new List<ListBoxItem>();
                for (int i = 0; i < count; i++)
                {
                    members.Add((ListBoxItem)this.listBox1.Items[start + i]);
                }
                var stackPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
                for (int i = 0; i < count; i++)
                {
                    // Removing at the same index each time works because every removal shifts the
                    // next member down into that position.
                    this.listBox1.Items.RemoveAt(start);
                }
                foreach (var member in members)
                {
                    stackPanel.Children.Add(member);
                }
                var groupItem = this.createGroupListBoxItem();
                groupItem.Content = stackPanel;
                groupItem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                groupItem.Margin = new Thickness(5);
                this.listBox1.Items.Insert(start, groupItem);
                // count - 1 placeholders are needed because the single group item already occupies
                // the start position; they carry no event handlers and are never shown.
                for (int i = 1; i < count; i++)
                {
                    var placeholder = new CategoryItemListBoxItem(new TextBox()) { Visibility = Visibility.Collapsed };
                    this.listBox1.Items.Insert(start + 1, placeholder);
                }
            }
        }

        /// <summary>設問名を編集できる項目を一覧の最後に加えます。</summary>
        private void setLbxListToCategoryItemListBoxItem(string categoryName)
        {
            TextBox tbx = new TextBox();
            tbx.Text = categoryName;
            tbx.HorizontalContentAlignment = HorizontalAlignment.Center;
            tbx.VerticalContentAlignment = VerticalAlignment.Center;
            tbx.Margin = new Thickness(2);
            tbx.BorderThickness = new Thickness(0);
            // The name becomes read-only only when the sheets have already been read and this is a
            // questionnaire; otherwise names stay editable.
            tbx.IsReadOnly = this.readCount > 0 && this.isDigiRakuQuestionnaire;
            // Handlers for renaming, Enter navigation, drag reordering, selection and Delete are
            // attached here, so items created any other way lack them.
            tbx.TextChanged += this.tbx_TextChanged;
            tbx.KeyDown += this.tbxSettingName_KeyDown;
            CategoryItemListBoxItem item = new CategoryItemListBoxItem(tbx);
            item.Margin = new Thickness(2);
            item.AllowDrop = true;
            item.HorizontalContentAlignment = HorizontalAlignment.Center;
            item.BorderBrush = Brushes.LightGreen;
            item.BorderThickness = new Thickness(2);
            item.VerticalContentAlignment = VerticalAlignment.Stretch;
            item.Height = 30;
            item.Content = tbx;
            item.MouseMove += this.ListBoxItem_MouseMove;
            item.DragEnter += this.ListBoxItem_DragEnter;
            item.MouseUp += this.listBox1_PreviewMouseLeftButtonUp;
            item.PreviewMouseLeftButtonDown += this.listBox1_PreviewMouseLeftButtonDown;
            item.PreviewMouseRightButtonDown += this.listBox1_MouseRightButtonDown;
            item.KeyDown += this.listBoxItem_KeyDown;
            item.KeyUp += this.listBoxItem_KeyUp;
            this.listBox1.Items.Add(item);
        }

        /// <summary>分類グループで選んだ分類の項目を、分類項目のコンボボックスに並べます。</summary>
        private void UpdateCmbCategoryItemDataContext()
        {
            // With nothing selected the category name is null; no row's ToString() result equals
            // null, so the table ends up empty.
            string categoryName = (this.cmbCategoryGroup.SelectedValue as DataRowView)?["QUESTIONCATEGORYNAME"].ToString();
            // Clone copies only the schema, and matching rows are then imported one by one.
            DataTable items = this.questionCategoryItemMaster.Clone();
            foreach (DataRow row in this.questionCategoryItemMaster.Rows)
            {
                // Deleted rows are skipped because reading a field of a deleted DataRow throws.
                if (row.RowState != DataRowState.Deleted && row["QUESTIONCATEGORYNAME"].ToString() == categoryName)
                {
                    items.ImportRow(row);
                }
            }
            if (items.Columns.Contains("QUESTIONCATEGORYITEMORDER"))
            {
                // Sorting through DefaultView and ToTable produces a new table already in
                // ascending item order.
                items.DefaultView.Sort = "QUESTIONCATEGORYITEMORDER ASC";
                items = items.DefaultView.ToTable();
            }
            // The field and the combo box's data context both refer to the same filtered table.
            this.cmbCategoryItemDataContext = items;
            this.cmbCategoryName.DataContext = items;
        }

        /// <summary>枠なしの4つの一覧を空にします。</summary>
        private void clearLbxItemForFrameLess()
        {
            this.ucFrameLessNumber.listBoxFrameLess.Items.Clear();
            this.ucFrameLessName.listBoxFrameLess.Items.Clear();
            this.ucFrameLessScore.listBoxFrameLess.Items.Clear();
            this.ucFrameLessCategory.listBoxFrameLess.Items.Clear();
        }

        #endregion

        #region 枠の追加・削除

        /// <summary>シートページで枠が作られたとき、一覧に設問(枠なしの手順なら欄の名前)を加えます。</summary>
        private void event_addLbxItem(object sender, EventArgs e)
        {
            // When the event does not come from a sheet page, the currently shown page is used.
            var sheetPage = sender as ucSheetPage ?? this.mem_ucSheetPage;
            switch (nowSelectedFrameLessWizrd)
            {
                case FreeFormatTabEnum.NumberRec:
                case FreeFormatTabEnum.NameRec:
                case FreeFormatTabEnum.ScoreRec:
                case FreeFormatTabEnum.CategoryRec:
                    // In frame-less mode on any of the four field tabs, a new frame only rebuilds
                    // the frame-less lists and never adds a question.
                    if (this.isFrameLess)
                    {
                        this.clearLbxItemForFrameLess();
                        this.frameLessListBoxItemAdd();
                        isEditFlag = true;
                        return;
                    }
                    break;
            }

            // IndexOf returns -1 for a page that is not in the list, giving page 0, which the
            // following check rejects.
            int pageNumber = this.mem_ucSheetPageList.IndexOf(sheetPage) + 1;
            if (pageNumber < 1 || !this.categoryNameListSD.ContainsKey(pageNumber))
            {
                return;
            }
            List<string> names = this.categoryNameListSD[pageNumber];
            // The insert position is clamped to the end; for example NowIndex 7 with 5 names
            // inserts at index 5.
            int index = Math.Min(sheetPage.NowIndex, names.Count);
            names.Insert(index, sheetPage.QuestionName);
            if (pageNumber == this.selectionPageNumber)
            {
                // The visible list gains an item only when the frame was made on the page that is
                // currently shown.
                this.setLbxListToCategoryItemListBoxItem(sheetPage.QuestionName);
            }
            this.nudAttendancePercent.Value = this.displayQuestionSettingDt.Rows.Count + 1;
            this.tbxSumScore.Text = this.getPointAllocation();
            isEditFlag = true;
        }

        /// <summary>シートページでDeleteキーが押されたとき、選択中の枠を削除します。</summary>
        private void event_rectangleDeleate(object sender, KeyEventArgs e)
        {
            // Nothing is deleted once sheets have been read or while no item is selected.
            if (this.readCount > 0 || auto_selectedIndex < 0)
            {
                return;
            }
            if (this.isFrameLess)
            {
                ListBox frameLessListBox = null;
                switch (nowSelectedFrameLessWizrd)
                {
                    case FreeFormatTabEnum.NumberRec: frameLessListBox = this.ucFrameLessNumber.listBoxFrameLess; break;
                    case FreeFormatTabEnum.NameRec: frameLessListBox = this.ucFrameLessName.listBoxFrameLess; break;
                    case FreeFormatTabEnum.ScoreRec: frameLessListBox = this.ucFrameLessScore.listBoxFrameLess; break;
                    case FreeFormatTabEnum.CategoryRec: frameLessListBox = this.ucFrameLessCategory.listBoxFrameLess; break;
                }
                // For the four frame-less tabs the matching list item is selected and its Delete
                // handling is reused with the same key event; other tabs fall through to question
                // deletion.
                if (frameLessListBox != null)
                {
                    if (auto_selectedIndex < frameLessListBox.Items.Count)
                    {
                        frameLessListBox.SelectedIndex = auto_selectedIndex;
                        this.ListBoxFrameLess_KeyDown(frameLessListBox, e);
                    }
                    // Returning even when the index is out of range keeps frame-less mode from
                    // ever deleting a question through these tabs.
                    return;
                }
            }
            this.deleatQuestionSetting();
        }

        /// <summary>枠の有効・無効が変わったとき、無効な枠を薄く表示します。</summary>
        private void event_IsEnabledChanged_Rectangle(object sender, DependencyPropertyChangedEventArgs e)
        {
            var rectangle = sender as System.Windows.Shapes.Rectangle;
            if (rectangle != null)
            {
                // Enabled rectangles are drawn fully opaque and disabled ones at half opacity.
                rectangle.Opacity = (bool)e.NewValue ? 1.0 : 0.5;
            }
        }

        /// <summary>シートページの表示が準備できたとき、左上から表示します。</summary>
        private void SViewer_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ScrollViewer)?.ScrollToHome();
        }

        /// <summary>選択中の設問(auto_selectedIndex)を、枠・表示用の行・設問名・文字認識の設定とともに削除します。</summary>
        private void deleatQuestionSetting()
        {
            // The selection index is checked against the page's rectangle list, because the
            // rectangle at that index is removed.
            int index = auto_selectedIndex;
            if (this.mem_ucSheetPage == null || index < 0 || index >= this.mem_ucSheetPage.createRectList.Count)
            {
                return;
            }
            // グループの設問は、先にグループを解除します
            if (this.questionGroupOwnerDt.AsEnumerable().Any(r => r.RowState != DataRowState.Deleted
                && Convert.ToInt32(r["PAGENUMBER"]) == this.selectionPageNumber && Convert.ToInt32(r["LISTNUMBER"]) == index))
            {
                MessageBox.Show(this, "グループを解除してから削除してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            List<string> names = this.categoryNameListSD[this.selectionPageNumber];
            // When the index is past the end of the name list, only the rectangle is removed.
            string name = index < names.Count ? names[index] : null;

            this.mem_ucSheetPage.removeRectangle(this.mem_ucSheetPage.createRectList[index]);
            if (name != null)
            {
                names.RemoveAt(index);
                string nameColumn = QuestionSettingEntity.GetColumnName_displayTable_QuestionName();
                // The display row is found by name, so when two questions share a name only the
                // first matching row is removed.
                var row = this.displayQuestionSettingDt.AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted && r[nameColumn].ToString() == name);
                if (row != null)
                {
                    this.displayQuestionSettingDt.Rows.Remove(row);
                }
                // Recognition settings are matched by page and name and every match is removed.
                this.charRecSettingList.RemoveAll(c => c.PageNumber == this.selectionPageNumber && c.QuestionName == name);
            }
            // 後ろのグループの位置を詰めます
            foreach (DataRow row in this.questionGroupOwnerDt.Rows)
            {
                if (row.RowState != DataRowState.Deleted && Convert.ToInt32(row["PAGENUMBER"]) == this.selectionPageNumber && Convert.ToInt32(row["LISTNUMBER"]) > index)
                {
                    row["LISTNUMBER"] = Convert.ToInt32(row["LISTNUMBER"]) - 1;
                }
            }
            // Remaining recognition settings are re-indexed only when any are left.
            if (this.charRecSettingList.Count > 0)
            {
                this.reSetCharRecSettingListIndex();
            }
            // The selection is cleared before the list is rebuilt, so groups and placeholders are
            // recreated at their shifted positions.
            auto_selectedIndex = -1;
            this.setlbx_createRectItems_TargetSheetPage(this.selectionPageNumber);
            this.mem_ucSheetPage.chgTmpRectListTextBlock(QuestionSettingEntity.GetColumnName_displayTable_QuestionName(), "");
            // The numeric control is set to the display row count plus one, and the total score is
            // recalculated.
            this.nudAttendancePercent.Value = this.displayQuestionSettingDt.Rows.Count + 1;
            this.tbxSumScore.Text = this.getPointAllocation();
            isEditFlag = true;
        }

        /// <summary>選択中のページの設問をすべて削除します。</summary>
        private void deleatQuestionSettingAll()
        {
            // The method does nothing without a current page or a name list for the selected page.
            if (this.mem_ucSheetPage == null || this.categoryNameListSD == null || !this.categoryNameListSD.ContainsKey(this.selectionPageNumber))
            {
                return;
            }
            // Groups are released and group rectangles reset before the questions go, so no group
            // row refers to a removed position.
            this.UnSetGroupAll();
            this.mem_ucSheetPage.AllResetGroupTangle();
            List<string> names = this.categoryNameListSD[this.selectionPageNumber];
            string nameColumn = QuestionSettingEntity.GetColumnName_displayTable_QuestionName();
            // Display rows are matched by name; as in single deletion, only the first row with a
            // given name is removed.
            foreach (string name in names)
            {
                var row = this.displayQuestionSettingDt.AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted && r[nameColumn].ToString() == name);
                if (row != null)
                {
                    this.displayQuestionSettingDt.Rows.Remove(row);
                }
            }
            this.charRecSettingList.RemoveAll(c => c.PageNumber == this.selectionPageNumber);
            // A copy is iterated so the loop is unaffected if removeRectangle alters
            // createRectList.
            foreach (var createRect in this.mem_ucSheetPage.createRectList.ToList())
            {
                this.mem_ucSheetPage.removeRectangle(createRect);
            }
            // The names and the visible list are cleared directly instead of rebuilding the list.
            names.Clear();
            this.listBox1.Items.Clear();
            auto_selectedIndex = -1;
            if (this.charRecSettingList.Count > 0)
            {
                this.reSetCharRecSettingListIndex();
            }
            this.tbxSumScore.Text = this.getPointAllocation();
            isEditFlag = true;
        }

        /// <summary>枠なし: 選択中のページの分類項目得点欄をすべて削除します。</summary>
        private void deleatQuestionSettingAll_FrameLess()
        {
            // Both dictionary lookups throw KeyNotFoundException when the section key or the page
            // number is absent.
            var categoryRects = this.mem_ucSheetPage.FrameLessAndSheetManageRecList["④分類項目得点欄を設定する"].CreateRectangles[this.selectionPageNumber];
            foreach (var createRect in categoryRects.ToList())
            {
                // Each entry's rectangle is taken off the page first, then the page's entry list
                // is emptied.
                this.mem_ucSheetPage.removeRectangle(createRect.tmpRect);
            }
            categoryRects.Clear();
            isEditFlag = true;
        }

        #endregion

        #region 一覧の編集

        /// <summary>一覧で設問名を書き換えたとき、表示用の行・設問名の一覧・枠の文字・文字認識の設定を合わせます。</summary>
        private void tbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tbx = sender as TextBox;
            if (tbx == null || this.categoryNameListSD == null || !this.categoryNameListSD.ContainsKey(this.selectionPageNumber))
            {
                return;
            }
            // listIndexOf counts group children at their group position plus offset, which matches
            // the name index because placeholders hold the remaining slots.
            int index = this.listIndexOf(tbx);
            List<string> names = this.categoryNameListSD[this.selectionPageNumber];
            if (index < 0 || index >= names.Count)
            {
                return;
            }
            string oldName = names[index];
            string newName = tbx.Text;
            // Unchanged text ends the handler here, so nothing is marked as edited.
            if (oldName == newName)
            {
                return;
            }
            names[index] = newName;
            string nameColumn = QuestionSettingEntity.GetColumnName_displayTable_QuestionName();
            // The display row is the page's offset plus the name index; for example offset 10 and
            // index 2 write row 12, and rows past the end are skipped.
            int rowIndex = this.GetDisplayTableOffsetSD(this.selectionPageNumber) + index;
            if (rowIndex < this.displayQuestionSettingDt.Rows.Count)
            {
                this.displayQuestionSettingDt.Rows[rowIndex][nameColumn] = newName;
            }
            // All group rows on this page that carry the old name are renamed.
            foreach (DataRow row in this.questionGroupOwnerDt.Rows)
            {
                if (row.RowState != DataRowState.Deleted && row["QUESTIONNAME"].ToString() == oldName && Convert.ToInt32(row["PAGENUMBER"]) == this.selectionPageNumber)
                {
                    row["QUESTIONNAME"] = newName;
                }
            }
            // The recognition setting is looked up by its old name, position and page before it is
            // renamed.
            var setting = this.getCharRecSettingItem(oldName, index, this.selectionPageNumber);
            if (setting != null)
            {
                setting.QuestionName = newName;
            }
            this.mem_ucSheetPage.chgTmpRectListTextBlock(index, nameColumn, newName, false);
            isEditFlag = true;
        }

        /// <summary>一覧の中で、このテキストボックスの設問が何番目か(グループの子はグループの位置+子の位置)を返します。</summary>
        private int listIndexOf(TextBox tbx)
        {
            // For a group at position i, child j is reported as i + j; for example the second
            // child of a group at 2 is index 3.
            for (int i = 0; i < this.listBox1.Items.Count; i++)
            {
                var item = this.listBox1.Items[i] as ListBoxItem;
                if (item == null) continue;
                if (item.Content == tbx) return i;
                var stackPanel = item.Content as StackPanel;
                if (stackPanel == null) continue;
                for (int j = 0; j < stackPanel.Children.Count; j++)
                {
                    if ((stackPanel.Children[j] as ListBoxItem)?.Content == tbx) return i + j;
                }
            }
            return -1;
        }

        /// <summary>Enterキーで次の入力欄に移ります。</summary>
        private void tbxSettingName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                (sender as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // Marking the key handled stops Enter from being processed further after focus
                // moves.
                e.Handled = true;
            }
        }

        /// <summary>一覧の項目でDeleteキーを押すと、その設問を削除します(読み取り前のみ)。</summary>
        private void listBoxItem_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete typed inside the name box is left for text editing; for an item nested in a
            // group panel IndexOf gives -1, and the deletion then does nothing.
            if (e.Key == Key.Delete && this.readCount == 0 && !(e.OriginalSource is TextBox))
            {
                auto_selectedIndex = this.listBox1.Items.IndexOf(sender);
                this.deleatQuestionSetting();
                e.Handled = true;
            }
        }

        /// <summary>上下キーで選択が移ったとき、その設問の枠を選択します。</summary>
        private void listBoxItem_KeyUp(object sender, KeyEventArgs e)
        {
            // Selection is synced on key release so it reflects the item the arrow key has already
            // moved to.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                var item = this.listBox1.SelectedItem as ListBoxItem;
                if (item != null)
                {
                    this.selectListBoxItem(item);
                }
            }
        }

        /// <summary>項目をドラッグして並び替えを始めます。</summary>
        private void ListBoxItem_MouseMove(object sender, MouseEventArgs e)
        {
            var item = sender as ListBoxItem;
            // Dragging starts only with the left button down, before any reading, and not from
            // inside the text box, so text can still be selected; DoDragDrop blocks until the drop
            // ends.
            if (item != null && e.LeftButton == MouseButtonState.Pressed && this.readCount == 0 && !(e.OriginalSource is TextBox))
            {
                this.selectItemIndex = this.listBox1.Items.IndexOf(item);
                DragDrop.DoDragDrop(item, item, DragDropEffects.Move);
            }
        }

        /// <summary>グループの項目は、まとめて動かせないためドラッグしません(選択のみ)。</summary>
        private void GroupListBoxItem_MouseMove(object sender, MouseEventArgs e)
        {
            // Setting -1 makes DragEnter ignore any drag while the mouse is over a group item.
            this.selectItemIndex = -1;
        }

        /// <summary>ドラッグ中の設問を、入った項目の位置に移します(枠・設問名・表示用の行も同じ順にします)。</summary>
        private void ListBoxItem_DragEnter(object sender, DragEventArgs e)
        {
            // Only data of the CategoryItemListBoxItem type is accepted; anything else yields null
            // and is ignored.
            var source = e.Data.GetData(typeof(CategoryItemListBoxItem)) as ListBoxItem;
            var target = sender as ListBoxItem;
            if (source == null || target == null || source == target || this.selectItemIndex < 0)
            {
                return;
            }
            int from = this.listBox1.Items.IndexOf(source);
            int to = this.listBox1.Items.IndexOf(target);
            // Collapsed placeholders and non-question items cannot be drop targets.
            if (from < 0 || to < 0 || !(target is CategoryItemListBoxItem) || target.Visibility == Visibility.Collapsed)
            {
                return;
            }
            // Any group row on the page disables drag reordering for the whole page.
            bool hasGroup = this.questionGroupOwnerDt.AsEnumerable().Any(r => r.RowState != DataRowState.Deleted && Convert.ToInt32(r["PAGENUMBER"]) == this.selectionPageNumber);
            if (hasGroup)
            {
                // グループの位置がずれるため、グループのあるページでは並び替えボタンを使います
                return;
            }
            // Both indices are stored before moveRectangleList is called.
            this.selectItemIndex = from;
            this.toMoveItemIndex = to;
            int offset = this.GetDisplayTableOffsetSD(this.selectionPageNumber);
            this.moveRectangleList();
            // The values are copied into a new row, the original is removed, and the copy is
            // inserted at the target; for example offset 3, from 1, to 4 moves row 4 to row 7.
            var row = this.displayQuestionSettingDt.Rows[offset + from];
            var copy = this.displayQuestionSettingDt.NewRow();
            copy.ItemArray = row.ItemArray;
            this.displayQuestionSettingDt.Rows.Remove(row);
            this.displayQuestionSettingDt.Rows.InsertAt(copy, offset + to);
            this.listBox1.Items.Remove(source);
            this.listBox1.Items.Insert(to, source);
            // Each recognition setting on the page takes its TargetIndex from the position of its
            // name in the page's name list.
            foreach (var setting in this.charRecSettingList.Where(c => c.PageNumber == this.selectionPageNumber))
            {
                setting.TargetIndex = this.categoryNameListSD[this.selectionPageNumber].IndexOf(setting.QuestionName);
            }
            this.mem_ucSheetPage.chgTmpRectListTextBlock(QuestionSettingEntity.GetColumnName_displayTable_QuestionName(), "");
            // The moved item's new position becomes the drag source index, so continued dragging
            // keeps working from there.
            this.selectItemIndex = to;
        }

        #endregion

        #region ボタン

        /// <summary>選択中の設問を削除します。</summary>
        private void btnQuestionDeleate_Click(object sender, RoutedEventArgs e)
        {
            // The selection is checked against the visible list here; deleatQuestionSetting then
            // checks it again against the rectangle list.
            if (auto_selectedIndex < 0 || auto_selectedIndex >= this.listBox1.Items.Count)
            {
                MessageBox.Show("削除する設問を選択してください。", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            this.deleatQuestionSetting();
        }

        /// <summary>画面を最大化と元の大きさで切り替えます。</summary>
        private void btnReSizeWindowSize_Click(object sender, RoutedEventArgs e)
        {
            // The flag tracks the current state, so each click switches between maximized and
            // normal size.
            displayImageExpandingFlag = !displayImageExpandingFlag;
            this.WindowState = displayImageExpandingFlag ? WindowState.Maximized : WindowState.Normal;
        }

        /// <summary>
        /// 設定を保存します。読み取り前は設定名で自由様式のシート設定を書き出し(新しいシートの種類になります)、
        /// 読み取り後は設問名の変更だけを書き込みます。文字認識の設定も保存します。
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The tab contents are saved before anything is read from them.
                this.saveTabItem();
                string settingName = this.tbxSettingName.Text.Trim();
                // A setting name is required only before reading, because only then is a new sheet
                // definition written under that name.
                if (this.readCount == 0 && settingName.Length == 0)
                {
                    MessageBox.Show(this, "設定名を入力してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                string errorMessage = "";
                // The frame-less check fills errorMessage, which is shown as the reason for
                // stopping.
                if (this.isFrameLess && !this.checkFrameLessSaveItem(ref errorMessage))
                {
                    MessageBox.Show(this, errorMessage, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // 解答欄(mm)の一覧
                DataTable questionDt = this.digiRakuFreeFormatIf.createQuestionSettingDt();
                this.printMarkCategoryDisplayNameList = new List<string>();
                // The row id starts at 1 and keeps counting across pages, so ids are unique over
                // the whole sheet.
                long idx = 1;
                // oldNameIndex runs over all pages in the same order as the rectangles, pairing
                // each one with its earlier name; past the end of that list, the current name is
                // used as the old name.
                int oldNameIndex = 0;
                foreach (var page in this.createRectListSD)
                {
                    List<string> names = this.categoryNameListSD[page.Key];
                    ucSheetPage sheetPage = this.mem_ucSheetPageList[page.Key - 1];
                    // Names of all categories that are not free-descriptive are collected across
                    // every page.
                    this.printMarkCategoryDisplayNameList.AddRange(this.digiRakuFreeFormatIf.getFreeFormatCategoryDrArray(page.Key)
                        .Where(r => Convert.ToInt64(r["markGroupType"]) != (long)MarkGroupType.FreeDescriptive).Select(r => r["displayName"].ToString()));
                    for (int i = 0; i < page.Value.Count; i++)
                    {
                        var rectangle = page.Value[i].tmpRect;
                        // A rectangle without a matching name is saved with an empty name.
                        string name = i < names.Count ? names[i] : "";
                        string oldName = oldNameIndex < this.oldCategoryNameList.Count ? this.oldCategoryNameList[oldNameIndex] : name;
                        oldNameIndex++;
                        // Position and size are converted from pixels to millimetres with the
                        // page's own converters before the row is added.
                        this.digiRakuFreeFormatIf.addRow_QuestionDt(ref questionDt, idx, name,
                            sheetPage.PixToMmeterX(Canvas.GetLeft(rectangle)), sheetPage.PixToMmeterY(Canvas.GetTop(rectangle)),
                            sheetPage.PixToMmeterX(rectangle.Width), sheetPage.PixToMmeterY(rectangle.Height), page.Key, oldName);
                        idx++;
                    }
                }
                // One angle is taken per sheet page, in page order.
                List<long> sheetPageAngleList = this.mem_ucSheetPageList.Select(p => p.SheetPage_Angle).ToList();

                if (this.isFrameLess)
                {
                    // The four frame-less sections go into a single table, which is kept both on
                    // the window and on the interface object.
                    DataTable frameLessDataTable = this.digiRakuFreeFormatIf.createQuestionSettingDt();
                    this.createFrameLessSheetInfo(FreeFormatTabEnum.NumberRec, ref frameLessDataTable, "①番号欄を設定する");
                    this.createFrameLessSheetInfo(FreeFormatTabEnum.NameRec, ref frameLessDataTable, "②氏名欄を設定する");
                    this.createFrameLessSheetInfo(FreeFormatTabEnum.ScoreRec, ref frameLessDataTable, "③合計得点欄を設定する");
                    this.createFrameLessSheetInfo(FreeFormatTabEnum.CategoryRec, ref frameLessDataTable, "④分類項目得点欄を設定する");
                    this.frameLessDt = frameLessDataTable;
                    this.digiRakuFreeFormatIf.isFrameLess = true;
                    this.digiRakuFreeFormatIf.FrameLessDt = frameLessDataTable;
                }

                if (this.readCount == 0)
                {
                    // An empty check message means the definition passed; any text is shown and
                    // the save stops.
                    string checkMessage = this.digiRakuFreeFormatIf.checkOutputSetting(settingName, this.printMarkCategoryDisplayNameList, questionDt);
                    if (checkMessage.Length > 0)
                    {
                        MessageBox.Show(this, checkMessage, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    this.digiRakuFreeFormatIf.OutputCustomFreeSheetInfo(settingName, questionDt, this.printMarkCategoryDisplayNameList, sheetPageAngleList);
                    // An empty sheet type after writing is reported as an unsuitable setting name,
                    // and the window stays open.
                    this.newSheetType = this.digiRakuFreeFormatIf.newSheetType();
                    if (string.IsNullOrEmpty(this.newSheetType))
                    {
                        MessageBox.Show(this, "設定名に不適切な文言が含まれています。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // The scanned-data entity is reset to the new sheet type, and the change flag
                    // records that a new type was created.
                    this.digiRakuFreeFormatIf.reSetScannedDataEntity(new string[] { this.newSheetType });
                    this.isCangeFlag = true;
                }
                else
                {
                    // After reading, the existing definition is updated with the current rows,
                    // names and angles, and group names are refreshed from the question rows.
                    this.digiRakuFreeFormatIf.UpdateCustomFreeSheetInfo(questionDt, this.printMarkCategoryDisplayNameList, sheetPageAngleList, this.sheetTypes);
                    this.digiRakuFreeFormatIf.updateGroupName(questionDt);
                }

                using (var dao = new CommonXDAO.CharacterRecognitionDAO(this.ConnStringScannedData, BaseDAO.DBType.SQLite))
                {
                    // Every setting is written with 0 as its first constructor argument, together
                    // with its name, type and correct answer.
                    dao.SetCharacterRecognitionSetting(this.parentId, this.charRecSettingList.Select(c =>
                        new CharacterRecognition.CharacterRecognitionSetting(0, c.QuestionName, c.CharacterRecognitionType, c.CorrectAnswer)));
                }

                // Copies are taken so that these saved snapshots do not change with later edits to
                // the working tables.
                this.saveDisplayQuestionSettingDt = this.displayQuestionSettingDt.Copy();
                this.saveQuestionGroupOwnerDt = this.questionGroupOwnerDt.Copy();
                // Setting saved and clearing the edit flag lets Window_Closing skip its prompt
                // when Close runs next.
                this.saved = true;
                isEditFlag = false;
                this.Close();
            }
            catch (Exception ex)
            {
                // The log goes to a Log folder under the configured root directory, or under the
                // desktop when that directory is missing.
                string logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logPath == null || !Directory.Exists(logPath))
                {
                    logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logPath = Path.Combine(logPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "設定の保存に失敗しました。", ex.ToString());
            }
        }

        /// <summary>保存していない変更があるときは、閉じてよいか確かめます。</summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The prompt appears only when there are edits and no successful save has happened.
            if (!this.saved && isEditFlag)
            {
                var result = MessageBox.Show(this, "変更が保存されていません。閉じてもよろしいですか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                {
                    // Cancelling the close keeps the window open with the edits intact.
                    e.Cancel = true;
                    return;
                }
            }
            // The manual window is closed together with this one.
            this.windowFreeFormatManual?.Close();
            isEditFlag = false;
        }

        #endregion
    }
}
