/*
 * Dialog that creates or edits one question category under a parent ID, along with its ordered
 * list of named items. It writes the result straight into three DataTables that the caller passes
 * in and keeps. The edit constructor takes a snapshot of the category's existing item rows, and
 * Window_Loaded turns each one into an editable list entry. The add button appends entries with
 * generated names, and drag-and-drop reorders them. The OK handler checks the category name and
 * the item names, updates the category tables through FreeFormat, then deletes, renames, inserts
 * and renumbers item rows, and blanks or rewrites item values held in the display settings table.
 * No table is written before every check has passed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BeldeBex
{
    /// <summary>
    /// CategoryItemWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CategoryItemWindow : Window
    {
        #region クラスメンバー
        /// <summary>
        /// 親情報。
        /// </summary>
        private long parentID = -1;
        /// <summary>
        /// 表示設問項目設定用データテーブル
        /// </summary>
        private DataTable displayQuestionSettingDt;
        /// <summary>
        /// 設問分類用データテーブル
        /// </summary>
        private DataTable questionCategoryDt;
        /// <summary>
        /// 設問分類項目用データテーブル
        /// </summary>
        private DataTable questionCategoryItem;
        /// <summary>
        /// 分類項目DataRow一時保管用リスト
        /// </summary>
        private List<DataRow> tempDataRowList;
        /// <summary>
        /// 編集前分類名
        /// </summary>
        private string originalCategoryName = "";
        #endregion

        #region コンストラクタ

        /// <summary>
        /// カテゴリー新規追加。
        /// </summary>
        /// <param name="parentID"></param>
        /// <param name="displayQuestionSettingDt"></param>
        /// <param name="questionCategoryDt"></param>
        /// <param name="questionCategoryItem"></param>
        public CategoryItemWindow(long parentID, DataTable displayQuestionSettingDt, DataTable questionCategoryDt, DataTable questionCategoryItem)
        {
            InitializeComponent();

            this.parentID = parentID;
            // The tables are kept by reference and changed in place by btnOk_Click, so the caller
            // sees the edits without any copy-back.
            this.displayQuestionSettingDt = displayQuestionSettingDt;
            this.questionCategoryDt = questionCategoryDt;
            this.questionCategoryItem = questionCategoryItem;
            // An empty list together with the empty originalCategoryName sends btnOk_Click down
            // its add path.
            this.tempDataRowList = new List<DataRow>();
        }

        /// <summary>
        /// カテゴリー編集。
        /// </summary>
        /// <param name="parentID"></param>
        /// <param name="displayQuestionSettingDt"></param>
        /// <param name="questionCategoryDt"></param>
        /// <param name="questionCategoryItem"></param>
        /// <param name="questionCategoryName"></param>
        public CategoryItemWindow(long parentID, DataTable displayQuestionSettingDt, DataTable questionCategoryDt, DataTable questionCategoryItem, string questionCategoryName)
        {
            InitializeComponent();

            this.parentID = parentID;
            this.displayQuestionSettingDt = displayQuestionSettingDt;
            this.questionCategoryDt = questionCategoryDt;
            this.questionCategoryItem = questionCategoryItem;
            // Takes one snapshot of the category's item rows, sorted by item order. SetControls
            // builds the list from it, and btnOk_Click uses its count to choose between the edit
            // and add paths.
            tempDataRowList = GetDataRowsFromQuestionCategoryItemMaster(parentID, questionCategoryName);

            // Kept apart from the text box so btnOk_Click can still find the category row and its
            // item rows by the old name after the user types a new one.
            this.originalCategoryName = questionCategoryName;
            this.tbxCategoryName.Text = questionCategoryName;
        }

        /// <summary>
        /// Returns the item rows whose PARENTID and QUESTIONCATEGORYNAME match, ordered by
        /// QUESTIONCATEGORYITEMORDER. Single quotes in the name are doubled so the filter stays a
        /// valid string literal, e.g. A'B becomes 'A''B'. A null name is treated as empty.
        /// </summary>
        private List<DataRow> GetDataRowsFromQuestionCategoryItemMaster(long parentID, string categoryName)
        {
            List<DataRow> retList = new List<DataRow>();

            using (DataView dv = new DataView(
                    questionCategoryItem,
                    "PARENTID = " + parentID.ToString() + "AND QUESTIONCATEGORYNAME = '" + (categoryName ?? "").Replace("'", "''") + "'",
                    "QUESTIONCATEGORYITEMORDER",
                    DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    if (drv.Row.RowState == DataRowState.Deleted) continue;
                    retList.Add(drv.Row);
                }
            }

            return retList;
        }
        #endregion

        #region コントロールイベント

        /// <summary>
        /// リストボックス項目のマウスムーブイベントハンドラ。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxItem_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // マウス移動時にドラッグソースであるリストボックスアイテムを取得する。
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // 各アイテムの編集中に項目入れ替えしないようにする。
                foreach (CategoryItemListBoxItem item in listBox1.Items)
                {
                    // A focused item text box means the user is typing or selecting text, and
                    // starting a drag then would take over that mouse gesture, so the handler
                    // returns.
                    if (item.ChildTextBox.IsFocused) return;
                }

                CategoryItemListBoxItem targetItem = sender as CategoryItemListBoxItem;
                if (targetItem == null)
                {
                    return;
                }
                // The entry is both the drag source and the payload, and ListBoxItem_DragEnter
                // reads it back by its type. DoDragDrop does not return until the drag ends.
                DragDrop.DoDragDrop(targetItem, targetItem, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// リストボックス項目のドラッグエンターイベントハンドラ。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxItem_DragEnter(object sender, DragEventArgs e)
        {
            // Drags that carry anything other than a list entry are ignored.
            CategoryItemListBoxItem sourceItem = e.Data.GetData(typeof(CategoryItemListBoxItem)) as CategoryItemListBoxItem;
            if (sourceItem == null)
            {
                return;
            }

            // ドラッグされてきたアイテムの入替先アイテムのインデックスを取得する
            ItemCollection items = listBox1.Items;
            // Reorders live as the drag passes over entries: the source is removed and re-inserted
            // at the hovered entry's index. With [A, B, C], dragging A over C gives index 2;
            // removal leaves [B, C] and insertion yields [B, C, A]. Dragging C over A gives index
            // 0 and [C, A, B]. Hovering over the source itself puts it back where it was.
            int sourceIndex = items.IndexOf(sender as ListBoxItem);

            // ドラッグ元アイテムを一度削除し、入替先の位置に挿入する
            items.Remove(sourceItem);
            items.Insert(sourceIndex, sourceItem);

            // 入れ替わったアイテムを選択する
            sourceItem.IsSelected = true;

        }

        /// <summary>
        /// ウインドウロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetControls();
        }

        /// <summary>
        /// 既存の分類項目をリストボックスに設定する。
        /// </summary>
        private void SetControls()
        {
            if (tempDataRowList.Count > 0)
            {
                for (int i = 0; i < tempDataRowList.Count; i++)
                {
                    DataRow dr = tempDataRowList[i];
                    // Each snapshot row becomes an entry carrying its master ID and stored name,
                    // in the snapshot's sort order.
                    AddListBoxItem(
                        long.Parse(dr["QUESTIONCATEGORYITEMMASTERID"].ToString()),
                        dr["QUESTIONCATEGORYITEMNAME"].ToString());
                }
            }
        }

        /// <summary>
        /// OKボタン押下イベントハンドラ。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                long categoryID = -1;
                // A non-empty original name means edit mode. The lookup throws
                // ArgumentOutOfRangeException when no live category row has that name, which lands
                // in the catch block below. In add mode the ID stays -1, and the new item rows are
                // stored with it.
                if (originalCategoryName.Length > 0)
                {
                    categoryID = GetCategoryID(originalCategoryName);
                }

                string categoryName = this.tbxCategoryName.Text.Trim();
                // A name made only of blanks is empty after trimming and is refused.
                if (categoryName.Length < 1)
                {
                    MessageBox.Show("分類名を入力してください。\r\n登録できません。",
                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                , MessageBoxButton.OK
                                , MessageBoxImage.Information);
                    return;
                }

                // 新規追加、または、既存分類名を変更した場合のみ、重複をチェック。
                if (originalCategoryName != categoryName && CheckExistsQuestionCategoryName(parentID, categoryName))
                {
                    // Skipping the check for an unchanged name keeps the category's own row from
                    // counting as a duplicate of itself.
                    MessageBox.Show("分類名が重複しています。\r\n登録できません。",
                                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                    , MessageBoxButton.OK
                                    , MessageBoxImage.Information);
                    return;
                }

                // 使用できない分類名のチェック。
                DataTable dt = GetUnusableTitleNameTable();
                // Looks for an exact match of the trimmed name in the reserved-name table, with
                // quotes doubled for the filter expression.
                using (DataView dv = new DataView(dt, "titleName = '" + categoryName.Replace("'", "''") + "'", null, DataViewRowState.CurrentRows))
                {
                    if (dv.Count > 0)
                    {
                        MessageBox.Show("この分類名は使用できません。\r\n登録できません。",
                                            ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                            , MessageBoxButton.OK
                                            , MessageBoxImage.Information);
                        return;
                    }
                }

                if (Core.SpecialCharacterChecker.ExistSpecialCharacter(categoryName))
                {
                    MessageBox.Show("分類名には次の文字は使用できません。" + System.Environment.NewLine + "( ) { } [ ] < > \" ' , . / ; : ^ ~ = * + - $ & % ! ? ¥ @",
                                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                                , MessageBoxButton.OK
                                                , MessageBoxImage.Information);
                    return;
                }


                // 分類項目名のチェック
                List<string> strList = new List<string>();
                // Entries are checked in list order by their trimmed text. The first empty or
                // repeated name stops the whole save. List.Contains compares ordinally, so names
                // differing only in letter case are both accepted.
                foreach (CategoryItemListBoxItem item in listBox1.Items)
                {
                    string itemName = item.ChildTextBox.Text.Trim();
                    if (itemName.Length < 1)
                    {
                        MessageBox.Show("分類項目名を入力してください。\r\n登録できません。",
                                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                        , MessageBoxButton.OK
                                        , MessageBoxImage.Information);
                        return;
                    }
                    else if (strList.Contains(itemName))
                    {
                        MessageBox.Show("分類項目名が重複しています。\r\n登録できません。",
                                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                        , MessageBoxButton.OK
                                        , MessageBoxImage.Information);
                        return;
                    }
                    strList.Add(itemName);
                }

                // 設問分類用データテーブルの値設定。
                if (originalCategoryName.Length > 0)
                {

                    // The category tables are updated before any item row, and in edit mode the
                    // old name identifies what to change.
                    FreeFormat.EditQuestionCategory(originalCategoryName, categoryName, displayQuestionSettingDt, questionCategoryDt);
                }
                else
                {

                    FreeFormat.AddQuestionCategory(categoryName, parentID, displayQuestionSettingDt, questionCategoryDt);
                }

                // 編集の場合、不要行の削除処理、分類名書き換え。
                if (tempDataRowList.Count > 0)
                {
                    // 削除された分類項目名に紐づいている設問に設定されている値を空に書き換え。
                    for (int i = this.questionCategoryItem.Rows.Count - 1; i >= 0; i--)
                    {
                        // Walking the rows from the end matters: Delete on a row added in this
                        // session removes it from Rows at once, which would shift the indices
                        // still to be visited in a forward loop.
                        DataRow dr = this.questionCategoryItem.Rows[i];
                        if (dr.RowState == DataRowState.Deleted) continue;

                        if (long.Parse(dr["PARENTID"].ToString()) == parentID && dr["QUESTIONCATEGORYNAME"].ToString() == originalCategoryName)
                        { // カテゴリー名、PARENTIDが一致
                            string itemName = dr["QUESTIONCATEGORYITEMNAME"].ToString();
                            bool isRemain = false;
                            foreach (CategoryItemListBoxItem item in listBox1.Items)
                            {
                                // Rows are matched against each entry's OriginalItemName rather
                                // than its current text, so renaming an entry does not by itself
                                // drop its row.
                                if (item.OriginalItemName == itemName)
                                {
                                    isRemain = true;
                                    break;
                                }
                            }

                            // 削除された分類項目名に紐づく設問に入力された値を削除する。
                            if (isRemain == false)
                            {
                                foreach (DataRow displayQuestionSettingDr in displayQuestionSettingDt.Rows)
                                {
                                    // The display settings column is looked up by the new category
                                    // name. Every cell holding the removed item's name is blanked
                                    // before the item row is deleted.
                                    if (displayQuestionSettingDr[categoryName].ToString() == itemName)
                                    {
                                        displayQuestionSettingDr[categoryName] = "";
                                    }
                                }
                                dr.Delete();
                            }
                        }
                    }

                    // 分類項目名を置換
                    List<DataRow> changedCategoryItemDr = new List<DataRow>();
                    List<DataRow> changedDisplayQuestionSettingDr = new List<DataRow>();
                    for (int i = 0; i < listBox1.Items.Count; i++)
                    {
                        CategoryItemListBoxItem item = listBox1.Items[i] as CategoryItemListBoxItem;
                        string itemName = item.ChildTextBox.Text.Trim();
                        long itemID = item.CategoryItemID;
                        if (item.IsRegisted)
                        { // 既存の分類項目名は置換を行う。
                            string originItemName = item.OriginalItemName;
                            foreach (DataRow dr in this.questionCategoryItem.Rows)
                            {
                                if (dr.RowState == DataRowState.Deleted) continue;
                                // Each item row and each settings row is renamed at most once.
                                // Without these lists a swap would undo itself: renaming X to Y
                                // and Y to X would first turn the X row into Y, and the second
                                // entry, looking for Y, would then find that same row and turn it
                                // back into X.
                                if (changedCategoryItemDr.Contains(dr)) continue;
                                if (long.Parse(dr["PARENTID"].ToString()) == parentID && dr["QUESTIONCATEGORYNAME"].ToString() == originalCategoryName && dr["QUESTIONCATEGORYITEMNAME"].ToString() == originItemName)
                                {
                                    // 同じ項目名を使用している設問も一緒に変更する
                                    foreach (DataRow displayQuestionSettingDr in displayQuestionSettingDt.Rows)
                                    {
                                        if (changedDisplayQuestionSettingDr.Contains(displayQuestionSettingDr)) continue;
                                        if (displayQuestionSettingDr[categoryName].ToString() == originItemName)
                                        {
                                            // Settings cells holding the old item name get the new
                                            // name, so questions keep pointing at the renamed
                                            // item.
                                            displayQuestionSettingDr[categoryName] = itemName;

                                            changedDisplayQuestionSettingDr.Add(displayQuestionSettingDr);
                                        }
                                    }

                                    dr["QUESTIONCATEGORYITEMNAME"] = itemName;
                                    changedCategoryItemDr.Add(dr);
                                    // Only the first matching row is renamed, and the search for
                                    // this entry ends.
                                    break;
                                }
                            }
                        }
                        else
                        { // 新設の分類項目を新規に設定。
                            // Entries created in this dialog get master ID 0, the category ID
                            // found above and an order taken from their list position, e.g. the
                            // third entry gets 3.
                            DataRow dr = this.questionCategoryItem.NewRow();
                            dr["QUESTIONCATEGORYITEMMASTERID"] = 0;
                            dr["PARENTID"] = parentID;
                            dr["QUESTIONCATEGORYID"] = categoryID;
                            dr["QUESTIONCATEGORYNAME"] = categoryName;
                            dr["QUESTIONCATEGORYITEMNAME"] = itemName;
                            dr["QUESTIONCATEGORYITEMORDER"] = i + 1;
                            this.questionCategoryItem.Rows.Add(dr);
                        }
                    }

                    // 分類項目順序の書き換え
                    for (int i = 0; i < listBox1.Items.Count; i++)
                    {
                        CategoryItemListBoxItem item = listBox1.Items[i] as CategoryItemListBoxItem;
                        string itemName = item.ChildTextBox.Text.Trim();
                        foreach (DataRow dr in this.questionCategoryItem.Rows)
                        {
                            if (dr.RowState == DataRowState.Deleted) continue;
                            // Rows are matched by their current item name, just written by the
                            // rename step, and by the old category name, which is only replaced in
                            // the last step. New rows stored under a changed category name do not
                            // match here and keep the order they got at insertion, which is the
                            // same list position.
                            if (long.Parse(dr["PARENTID"].ToString()) == parentID && dr["QUESTIONCATEGORYNAME"].ToString() == originalCategoryName && dr["QUESTIONCATEGORYITEMNAME"].ToString() == itemName)
                            {
                                dr["QUESTIONCATEGORYITEMORDER"] = i + 1;
                                break;
                            }
                        }
                    }

                    // 分類名置換
                    foreach (DataRow dr in this.questionCategoryItem.Rows)
                    {
                        if (dr.RowState == DataRowState.Deleted) continue;
                        // Runs last because every earlier step finds rows by originalCategoryName.
                        if (long.Parse(dr["PARENTID"].ToString()) == parentID && dr["QUESTIONCATEGORYNAME"].ToString() == originalCategoryName)
                        {
                            dr["QUESTIONCATEGORYNAME"] = categoryName;
                        }
                    }
                }
                else
                {
                    // 分類項目の新規追加
                    for (int i = 0; i < listBox1.Items.Count; i++)
                    {
                        // This add path is also taken when an edited category had no item rows at
                        // opening. Every entry becomes a new row numbered from 1 by its list
                        // position.
                        CategoryItemListBoxItem item = listBox1.Items[i] as CategoryItemListBoxItem;
                        string itemName = item.ChildTextBox.Text.Trim();
                        DataRow dr = this.questionCategoryItem.NewRow();
                        dr["QUESTIONCATEGORYITEMMASTERID"] = 0;
                        dr["PARENTID"] = parentID;
                        dr["QUESTIONCATEGORYID"] = categoryID;
                        dr["QUESTIONCATEGORYNAME"] = categoryName;
                        dr["QUESTIONCATEGORYITEMNAME"] = itemName;
                        dr["QUESTIONCATEGORYITEMORDER"] = i + 1;
                        this.questionCategoryItem.Rows.Add(dr);
                    }
                }

                // DialogResult and FreeFormat.isEditFlag are set only after every table change has
                // gone through.
                DialogResult = true;
                FreeFormat.isEditFlag = true;
                this.Close();
            }
            catch (Exception ex)
            {
                //出来る限り、Desktopは避ける
                //ローカルフォルダの設定
                string rootPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // When the configured root is null or does not exist, the log folder falls back to
                // the desktop, and the exception file goes into a Log subfolder there. The dialog
                // stays open after the error message.
                if (rootPath == null || Directory.Exists(rootPath) == false)
                {
                    rootPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                rootPath = System.IO.Path.Combine(rootPath, "Log");
                //例外の記述ファイルを作成する
                OutputException.OutputExceptionFile(ex, rootPath, true);

                Core.Forms.ErrorMessageWindow.Show(
                    this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "分類の設定に失敗しました。",
                    ex.ToString());
            }
        }

        /// <summary>
        /// 使用できない分類名のテーブルを返します。
        /// </summary>
        /// <returns></returns>
        public static DataTable GetUnusableTitleNameTable()
        {
            // 使用不可文字列対処
            DataTable dt = new DataTable();
            // Builds a fresh one-column table of reserved category names on each call. btnOk_Click
            // filters it with a DataView on titleName.
            dt.TableName = "unusableTitleName";
            dt.Columns.Add("titleName", typeof(string));

            string[] arr = new string[]
            {
                "設問",
                "正解",
                "配点",
                "減点",
                "採点者",
                "設 問",
                "グループ設定",
                "選択肢",
                "QUESTIONID",
                "PARENTID"
            };

            foreach (string colname in arr)
            {
                DataRow dr = dt.NewRow();
                dr["titleName"] = colname;
                dt.Rows.Add(dr);
            }

            return dt;
        }

        /// <summary>
        /// キャンセルボタン押下イベントハンドラ。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 追加ボタン押下イベントハンドラ。リストの末尾にアイテム追加。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            TextBox itemText = new TextBox();
            // The default name is the first numbered name not already shown in the list.
            itemText.Text = createNewCategoryItemName();
            // ListBoxItemというコントロールじゃ編集しにくいのでTextboxを用意。
            // どこをクリックしても編集に入れるようにContas。
            itemText.HorizontalContentAlignment = HorizontalAlignment.Center;
            itemText.VerticalContentAlignment = VerticalAlignment.Center;
            itemText.Margin = new Thickness(2);
            itemText.BorderThickness = new Thickness(0);
            // Selecting all text once the box has loaded lets the user replace the default name
            // just by typing.
            itemText.Loaded += new RoutedEventHandler((sender1, e1) =>
            {
                TextBox itemText1 = sender1 as TextBox;
                itemText1.SelectAll();
            });

            // Unlike AddListBoxItem, no ID and no stored name are passed for an entry created
            // here.
            CategoryItemListBoxItem item = new CategoryItemListBoxItem(itemText);
            item.Margin = new Thickness(5);
            item.AllowDrop = true; // ドラッグ＆ドロップ。
            item.HorizontalContentAlignment = HorizontalAlignment.Center;
            item.VerticalContentAlignment = VerticalAlignment.Center;
            item.BorderBrush = Brushes.LightGreen;
            item.BorderThickness = new Thickness(2);
            item.VerticalContentAlignment = VerticalAlignment.Stretch;
            item.Height = 30;
            // Every entry handles its own MouseMove and DragEnter, so any entry can be both the
            // source and the target of a reorder drag.
            item.MouseMove += new MouseEventHandler(ListBoxItem_MouseMove); // ドラッグ＆ドロップ。
            item.DragEnter += new DragEventHandler(ListBoxItem_DragEnter);  // ドラッグ＆ドロップ。
            item.Content = itemText;

            listBox1.Items.Add(item);
        }

        /// <summary>
        /// Same layout as btnAdd_Click, but for a loaded row: besides the text box, the entry is
        /// given the row's master ID and stored name.
        /// </summary>
        private void AddListBoxItem(long id, string itemName)
        {
            TextBox itemText = new TextBox();
            itemText.Text = itemName;
            // ListBoxItemというコントロールじゃ編集しにくいのでTextboxを用意。
            // どこをクリックしても編集に入れるようにContas。
            itemText.HorizontalContentAlignment = HorizontalAlignment.Center;
            itemText.VerticalContentAlignment = VerticalAlignment.Center;
            itemText.Margin = new Thickness(2);
            itemText.BorderThickness = new Thickness(0);
            itemText.Loaded += new RoutedEventHandler((sender, e) =>
            {
                TextBox itemText1 = sender as TextBox;
                itemText1.SelectAll();
            });

            CategoryItemListBoxItem item = new CategoryItemListBoxItem(id, itemText, itemName);
            item.Margin = new Thickness(5);
            item.AllowDrop = true; // ドラッグ＆ドロップ。
            item.HorizontalContentAlignment = HorizontalAlignment.Center;
            item.VerticalContentAlignment = VerticalAlignment.Center;
            item.BorderBrush = Brushes.LightGreen;
            item.BorderThickness = new Thickness(2);
            item.VerticalContentAlignment = VerticalAlignment.Stretch;
            item.Height = 30;
            item.MouseMove += new MouseEventHandler(ListBoxItem_MouseMove); // ドラッグ＆ドロップ。
            item.DragEnter += new DragEventHandler(ListBoxItem_DragEnter);  // ドラッグ＆ドロップ。
            item.Content = itemText;

            listBox1.Items.Add(item);
        }

        /// <summary>
        /// 削除ボタン押下イベントハンドラ。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // 削除対象アイテムの選択をチェック。
            int indexOfItem = listBox1.SelectedIndex;
            if (indexOfItem < 0)
            {
                return; // 削除対象アイテムが選択されていない。
            }

            // 削除対象アイテムの削除。
            removeListBoxItem(indexOfItem);
        }

        /// <summary>
        /// リストボックスのアイテムを削除。
        /// </summary>
        /// <param name="itemIndex"></param>
        private void removeListBoxItem(int itemIndex)
        {
            // After removal the entry now at the same index is selected, or the new last entry
            // when the removed one was last. With three entries, removing index 2 leaves two, so
            // index 1 is selected. Removing the only entry selects nothing.
            listBox1.Items.RemoveAt(itemIndex);
            // 次の行にフォーカスを当てる。
            if (listBox1.Items.Count > itemIndex)
            {
                selectListBoxItem(itemIndex); // 次の行にフォーカス
            }
            else if (listBox1.Items.Count > 0)
            {
                selectListBoxItem(itemIndex - 1); // 消した行が最後だった場合は新しい最後にフォーカス
            }
        }

        /// <summary>
        /// リストボックスのアイテム選択
        /// </summary>
        /// <param name="itemIndex"></param>
        private void selectListBoxItem(int itemIndex)
        {
            (listBox1.Items[itemIndex] as ListBoxItem).IsSelected = true;
            (listBox1.Items[itemIndex] as ListBoxItem).Focus();
        }

        /// <summary>
        /// 分類項目名が登録済みかどうかをチェック。
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        private bool IsRegistedItem(string itemName)
        {
            // Compares against the trimmed text now in each box, so an entry the user renamed no
            // longer holds its old name.
            foreach (CategoryItemListBoxItem item in listBox1.Items)
            {
                // テキストボックスから取ってくる必要がある部分。
                string checkItemName = item.ChildTextBox.Text.Trim();

                if (itemName == checkItemName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 分類項目名を作成。
        /// </summary>
        /// <returns></returns>
        private string createNewCategoryItemName()
        {
            string itemBaseName = "分類項目";
            int i = 1;
            string itemName = itemBaseName + i.ToString();
            // Counts up from 1 until the name is free. With 分類項目1 and 分類項目3 shown, it returns
            // 分類項目2.
            while (IsRegistedItem(itemName))
            {
                i += 1;
                itemName = itemBaseName + i.ToString();
            }
            return itemName;
        }

        private void listBox1_KeyDown(object sender, KeyEventArgs e)
        {

        }

        #endregion

        #region 各クラスメソッド
        /// <summary>
        /// 分類名からカテゴリID取得。
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        private long GetCategoryID(string categoryName)
        {
            // Searches by name only, ignoring the parent ID, and returns the first live row's ID.
            // When nothing matches, it throws ArgumentOutOfRangeException.
            foreach (DataRow dr in questionCategoryDt.Rows)
            {
                if (dr.RowState == DataRowState.Deleted) continue;

                string name = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString();
                if (name == categoryName)
                {
                    return long.Parse(dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_QuestionCategory_Id()].ToString());
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// 設問分類名が既に存在するかチェック。
        /// </summary>
        /// <param name="parentID"></param>
        /// <param name="questionCategoryName"></param>
        /// <returns></returns>
        public bool CheckExistsQuestionCategoryName(long parentID, string questionCategoryName)
        {
            // True when a current row under parentID already has this exact name. Quotes are
            // doubled for the filter expression.
            using (DataView dv = new DataView(questionCategoryDt,
                "PARENTID = " + parentID.ToString() + "AND QUESTIONCATEGORYNAME = '" + questionCategoryName.Replace("'","''") + "'",
                null,
                DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    if (drv.Row.RowState == DataRowState.Deleted) continue;
                    return true;
                }
                return false;
            }
        }
        #endregion
    }
}
