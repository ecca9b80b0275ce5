/*
 * Dialog that edits one question category, meaning its name and its ordered list of item names,
 * and writes the result into the shared QuestionSettingEntity tables. Existing items are put into
 * the list when the window loads. Each one is a CategoryItemListBoxItem that remembers its ID and
 * loaded name. The user can add, delete, rename and drag-reorder entries. The entity tables are
 * written only in btnOk_Click, which validates every name, edits or adds the category, then
 * deletes, renames, inserts and reorders item rows and rewrites matching values in the display
 * table. Cancel closes with DialogResult false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Definition.QuestionSetting;
using QuestionSettingIF;

namespace QuestionSettingUI {
    /// <summary>
    /// 文言設定ウィンドウ
    /// </summary>
    public partial class CategoryItemWindow : Window {

        /// <summary>
        /// Shared settings data; this window writes to its tables only from btnOk_Click, after
        /// every validation check has passed.
        /// </summary>
        private QuestionSettingEntity questionSettingEntity;
        /// <summary>
        /// Item rows of the category being edited, as loaded by the second constructor and empty
        /// for a new category. SetControls builds the list from these rows, and btnOk_Click uses a
        /// non-zero count to choose between reconciling existing rows and adding all items as new
        /// rows.
        /// </summary>
        private List<DataRow> tempDataRowList;
        /// <summary>
        /// Category name at open time; an empty value means a new category. btnOk_Click uses it to
        /// choose between editing and adding the category, and to find existing item rows by their
        /// old category name.
        /// </summary>
        private string originalCategoryName = "";

        /// <summary>
        /// 文言設定ウィンドウ
        /// </summary>
        /// <param name="questionSettingEntity">定型文設定データ</param>
        public CategoryItemWindow(QuestionSettingEntity questionSettingEntity) {
            InitializeComponent();

            this.questionSettingEntity = questionSettingEntity;
            // An empty list means SetControls adds nothing and OK takes the path that inserts
            // every item as a new row.
            tempDataRowList = new List<DataRow>();
        }

        /// <summary>
        /// 文言設定ウィンドウ
        /// </summary>
        /// <param name="questionSettingEntity">定型文設定データ</param>
        public CategoryItemWindow(QuestionSettingEntity questionSettingEntity, string questionCategoryName) {
            InitializeComponent();

            this.questionSettingEntity = questionSettingEntity;

            // Loads the existing item rows for this parent and category name; the list box itself
            // is filled from these rows later, in Window_Loaded.
            tempDataRowList = questionSettingEntity.GetDataRowsFromQuestionCategoryItemMaster(
                questionSettingEntity.ParentID, questionCategoryName);            
            originalCategoryName = questionCategoryName;
            tbxCategoryName.Text = questionCategoryName;
        }

        /// <summary>
        /// マウス移動時のイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void ListBoxItem_MouseMove(object sender, MouseEventArgs e) {

            // A drag starts only while the left button is held, and not at all while any item's
            // text box has focus, so mouse drags inside a box being edited stay with that text
            // box.
            if (e.LeftButton == MouseButtonState.Pressed) {
                foreach (CategoryItemListBoxItem item in listBox1.Items) {
                    if (item.ChildTextBox.IsFocused) {
                        return;
                    }
                }

                CategoryItemListBoxItem lbtem = sender as CategoryItemListBoxItem;
                if (lbtem == null) {
                    return;
                }
                // The item itself is the drag data, so ListBoxItem_DragEnter can pull it back out
                // by its type and move it.
                DragDrop.DoDragDrop(lbtem, lbtem, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// ドラッグイベント時のイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void ListBoxItem_DragEnter(object sender, DragEventArgs e) {

            // Data of any other type is ignored, so only entries dragged from this list are moved.
            CategoryItemListBoxItem itemData = e.Data.GetData(typeof(CategoryItemListBoxItem)) as CategoryItemListBoxItem;
            if (itemData == null) {
                return;
            }

            ItemCollection itemCollection = listBox1.Items;

            // The target index is read before the dragged item is removed. Example: with A, B, C,
            // dragging A onto C gives index 2, removal leaves B, C, and the insert gives B, C, A;
            // dragging C onto A gives index 0 and C, A, B. Entering the dragged item itself
            // removes and reinserts it at the same index.
            int newIndex = itemCollection.IndexOf(sender as ListBoxItem);
            
            itemCollection.Remove(itemData);
            itemCollection.Insert(newIndex, itemData);

            // Keeps the moved entry selected so the selection follows it.
            itemData.IsSelected = true;
        }
        
        /// <summary>
        /// コントロールを初期化
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e) {

            SetControls();
        }
        
        /// <summary>
        /// コントロールを設定する
        /// </summary>
        private void SetControls() {
            if(tempDataRowList.Count > 0){
                for (int i = 0; i < tempDataRowList.Count; i++) {
                    DataRow dr = tempDataRowList[i];
                    // Each row becomes a registered entry holding its master ID and loaded name,
                    // in row order; long.Parse throws if the ID column does not hold an integer.
                    AddListBoxItem(
                        long.Parse(dr["QUESTIONCATEGORYITEMMASTERID"].ToString()),
                        dr["QUESTIONCATEGORYITEMNAME"].ToString());
                }
            }
        }

        /// <summary>
        /// 削除するボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnDelete_Click(object sender, RoutedEventArgs e) {
            // SelectedIndex is -1 when nothing is selected, so the click then does nothing.
            int index = listBox1.SelectedIndex;
            if (index >= 0) {
                removeListBoxItem(index);
            }
        }

        /// <summary>
        /// 文言設定項目ListBoxItemを削除する
        /// </summary>
        /// <param name="itemIndex">削除するアイテムのインデックス数</param>
        private void removeListBoxItem(int itemIndex) {

            // After removal the selection moves to the entry now at the same index, or to the new
            // last entry when the removed one was last; an emptied list selects nothing. Example:
            // removing index 2 of three entries selects index 1, and removing index 0 selects the
            // former second entry.
            listBox1.Items.RemoveAt(itemIndex);

            if (listBox1.Items.Count > itemIndex) {
                selectListBoxItem(itemIndex);
            } else if (listBox1.Items.Count > 0) {
                selectListBoxItem(itemIndex - 1);
            }
        }

        /// <summary>
        /// 文言設定項目ListBoxItemをフォーカスを設定する
        /// </summary>
        /// <param name="itemIndex">指定位置</param>
        private void selectListBoxItem(int itemIndex) {
            (listBox1.Items[itemIndex] as ListBoxItem).IsSelected = true;
            (listBox1.Items[itemIndex] as ListBoxItem).Focus();
        }

        /// <summary>
        /// 設定項目が登録されているかチェックする
        /// </summary>
        /// <param name="itemName">設定項目</param>
        /// <returns>設定項目が登録されているか</returns>
        private bool IsRegistedItem(string itemName) {
            // Compares trimmed text with ordinal, case-sensitive string equality, so names that
            // differ only in surrounding spaces count as the same.
            foreach (CategoryItemListBoxItem item in listBox1.Items) {
                string categoryItemName = item.ChildTextBox.Text.Trim();
                if (itemName == categoryItemName) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 新規設定項目を作成する
        /// </summary>
        /// <returns>新規設定項目</returns>
        private string createNewCategoryItemName() {
            // Builds the first unused name made of this prefix plus a counter that starts at 1.
            // With 分類項目1 and 分類項目2 in the list it returns 分類項目3; with only 分類項目2 it returns 分類項目1.
            string tempName = "分類項目";
            int i = 1;
            string newItemName = tempName + i.ToString();

            while (IsRegistedItem(newItemName)) {
                i++;
                newItemName = tempName + i.ToString();
            }
            return newItemName;
        }

        /// <summary>
        /// 追加するボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            
            TextBox childTextBox = new TextBox();
            childTextBox.Text = createNewCategoryItemName();
            childTextBox.HorizontalContentAlignment = HorizontalAlignment.Center;
            childTextBox.VerticalContentAlignment = VerticalAlignment.Center;
            childTextBox.Margin = new Thickness(2);
            childTextBox.BorderThickness = new Thickness(0);
            // Selecting all the text once the box loads lets typing replace the generated name at
            // once.
            childTextBox.Loaded += (sender1, e1) => ((TextBox)sender1).SelectAll();

            // The TextBox-only constructor makes an unregistered entry (ID 0, empty original
            // name), so OK inserts it as a new master row.
            CategoryItemListBoxItem listBoxItem = new CategoryItemListBoxItem(childTextBox);
            listBoxItem.Margin = new Thickness(5);
            listBoxItem.AllowDrop = true;
            listBoxItem.HorizontalContentAlignment = HorizontalAlignment.Center;
            listBoxItem.VerticalContentAlignment = VerticalAlignment.Center;
            listBoxItem.BorderBrush = Brushes.LightGreen;
            listBoxItem.BorderThickness = new Thickness(2);
            // This later assignment replaces the Center set above, so the item content stretches
            // vertically.
            listBoxItem.VerticalContentAlignment = VerticalAlignment.Stretch;
            listBoxItem.Height = 30;
            // Each entry carries AllowDrop and the drag handlers itself, so reordering is driven
            // per entry and not by the list box.
            listBoxItem.MouseMove += new MouseEventHandler(ListBoxItem_MouseMove);
            listBoxItem.DragEnter += new DragEventHandler(ListBoxItem_DragEnter);
            listBoxItem.Content = childTextBox;

            listBox1.Items.Add(listBoxItem);
        }

        /// <summary>
        /// 項目を追加する
        /// </summary>
        /// <param name="id">識別ID</param>
        /// <param name="itemName">テキスト</param>
        private void AddListBoxItem(long id, string itemName) {

            TextBox childTextBox = new TextBox();
            childTextBox.Text = itemName;
            childTextBox.HorizontalContentAlignment = HorizontalAlignment.Center;
            childTextBox.VerticalContentAlignment = VerticalAlignment.Center;
            childTextBox.Margin = new Thickness(2);
            childTextBox.BorderThickness = new Thickness(0);
            childTextBox.Loaded += (sender, e) => ((TextBox)sender).SelectAll();

            // The registered constructor keeps the ID and the loaded name; OK matches master rows
            // by that loaded name, not by the current text, so renamed entries can still be found.
            CategoryItemListBoxItem listBoxItem = new CategoryItemListBoxItem(id, childTextBox, itemName);
            listBoxItem.Margin = new Thickness(5);
            listBoxItem.AllowDrop = true;
            listBoxItem.HorizontalContentAlignment = HorizontalAlignment.Center;
            listBoxItem.VerticalContentAlignment = VerticalAlignment.Center;
            listBoxItem.BorderBrush = Brushes.LightGreen;
            listBoxItem.BorderThickness = new Thickness(2);
            listBoxItem.VerticalContentAlignment = VerticalAlignment.Stretch;
            listBoxItem.Height = 30;
            listBoxItem.MouseMove += new MouseEventHandler(ListBoxItem_MouseMove);
            listBoxItem.DragEnter += new DragEventHandler(ListBoxItem_DragEnter);
            listBoxItem.Content = childTextBox;

            listBox1.Items.Add(listBoxItem);
        }

        /// <summary>
        /// OKボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnOk_Click(object sender, RoutedEventArgs e) {
            try {

                long parentID = questionSettingEntity.ParentID;

                //元分類ID
                long orgCategoryID = -1;
                // The ID is looked up under the old name, before EditQuestionCategory runs. For a
                // new category it stays -1, and new item rows are written with that value.
                if(originalCategoryName.Length > 0){
                    orgCategoryID = questionSettingEntity.GetCategoryID(originalCategoryName);
                }

                //新分類名
                string newCategoryName = tbxCategoryName.Text.Trim();
                // Each check below shows a message and returns before any table is touched, so the
                // dialog stays open for correction.
                if (newCategoryName.Length < 1) {
                    System.Windows.MessageBox.Show(
                        "分類名を入力してください。" + "\r\n" + "登録できません。",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                        , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                
                //新分類名の重複チェック
                if( originalCategoryName != newCategoryName &&
                    questionSettingEntity.CheckExistsQuestionCategoryName(parentID, newCategoryName)){
                    System.Windows.MessageBox.Show(
                        "分類名が重複しています。" + "\r\n" + "登録できません。",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                        , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                DataTable titleTable = QuestionSettingWindow.GetUnusableTitleNameTable();
                // Single quotes are doubled to escape them inside the DataView filter literal, so
                // a name that contains a quote is compared as text and does not break the
                // expression.
                using (DataView dv = new DataView(titleTable, "titleName = '" + newCategoryName.Replace("'", "''") + "'", null, DataViewRowState.CurrentRows)) {
                    if (dv.Count > 0) {
                        System.Windows.MessageBox.Show(
                               "この分類名は使用できません。",
                               Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                               , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }

                //特殊文字チェック
                if(Core.SpecialCharacterChecker.ExistSpecialCharacter(newCategoryName)){
                    System.Windows.MessageBox.Show(
                        "分類名には次の文字は使用できません。" + Environment.NewLine + "( ) { } [ ] < > \" ' , . / ; : ^ ~ = * + - $ & % ! ? ¥ @",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                        , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                List<string> itemNameList = new List<string>();

                // Item names are validated trimmed and in list order; the first empty or repeated
                // name (case-sensitive) stops the save.
                foreach (CategoryItemListBoxItem item in listBox1.Items) {
                    string itemName = item.ChildTextBox.Text.Trim();
                    if (itemName.Length < 1) {
                        System.Windows.MessageBox.Show(
                            "分類項目名を入力してください。" + "\r\n" + "登録できません。",
                            Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                            , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    //分類項目名の重複チェック
                    if (itemNameList.Contains(itemName)) {
                        System.Windows.MessageBox.Show(
                            "分類項目名が重複しています。" + "\r\n" + "登録できません。",
                            Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                            , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    itemNameList.Add(itemName);
                }

                //-分類を編集する-
                if (originalCategoryName.Length > 0) {
                    // The entity is passed by ref, so the call may replace the object this window
                    // holds.
                    QuestionSettingManager.EditQuestionCategory(
                        originalCategoryName,
                        newCategoryName,
                        ref questionSettingEntity);
                } else { //-新規の分類を追加する-
                    QuestionSettingManager.AddQuestionCategory(
                        newCategoryName,
                        questionSettingEntity.ParentID,
                        ref questionSettingEntity);
                }


                // A non-empty loaded list means existing item rows must be reconciled; otherwise
                // the else branch inserts every list entry as a new row.
                if (tempDataRowList.Count > 0) {
               
                    //元分類を削除
                    for (int i = questionSettingEntity.QuestionCategoryItemMaster.Rows.Count - 1; i >= 0; i--) {
                        DataRow orgDr = questionSettingEntity.QuestionCategoryItemMaster.Rows[i];

                        if(orgDr.RowState != DataRowState.Deleted &&
                            long.Parse(orgDr["PARENTID"].ToString()) == parentID &&
                            orgDr["QUESTIONCATEGORYNAME"].ToString() == originalCategoryName){

                                string itemName =  orgDr["QUESTIONCATEGORYITEMNAME"].ToString();
                                bool hit = false;

                                //ユーザは単独で削除出来ないので、ここで削除する
                                foreach (CategoryItemListBoxItem item in listBox1.Items) {
                                    // A row is kept when some entry still has it as its loaded
                                    // name, even if that entry was renamed; only rows whose entry
                                    // was removed from the list are deleted here.
                                    if (item.OriginalItemName == itemName) {
                                        hit = true;
                                        break;
                                    }                         
                                }

                                if(!hit){

                                    //②-分類が使用されている定型文設定データがあれば使用していた箇所を空白の至へ
                                    foreach (DataRow questionSettingDr in questionSettingEntity.DisplayQuestionSettingDt.Rows) {
                                        // Phrase columns are keyed by category name; here the new
                                        // name is used, as in the rename loop below.
                                        if (questionSettingDr[newCategoryName].ToString() == itemName ) {
                                            questionSettingDr[newCategoryName] = "";
                                        }
                                    }

                                    //③-該当データを削除する
                                    orgDr.Delete();
                                }
                        }
                    }

                    // These lists record master rows and display rows already rewritten, so each
                    // is changed at most once even when one entry's new name equals another
                    // entry's old name.
                    List<DataRow> questionCategoryItemMasterEditDataList = new List<DataRow>();
                    List<DataRow> questionSettingCategoryItemEditDataList = new List<DataRow>();

                    for (int listBoxIdx = 0; listBoxIdx < listBox1.Items.Count; listBoxIdx++) {
                        CategoryItemListBoxItem item = listBox1.Items[listBoxIdx] as CategoryItemListBoxItem;

                        string itemName = item.ChildTextBox.Text.Trim();
                        long categoryItemID = item.CategoryItemID;


                        if (item.IsRegisted) {
                            //-変更項目-
                            string orgCategoryItemName = item.OriginalItemName;

                            // Finds the first live row of the old category whose item name is this
                            // entry's loaded name and which has not been edited yet. Example: when
                            // X and Y are swapped, the first entry renames row X to Y; the second
                            // entry then skips that row and renames the original Y row to X.
                            // Display values get the same one-time protection.
                            foreach (DataRow dr in questionSettingEntity.QuestionCategoryItemMaster.Rows) {
                                if (dr.RowState != DataRowState.Deleted &&
                                    !questionCategoryItemMasterEditDataList.Contains(dr) &&
                                    dr["QUESTIONCATEGORYNAME"].ToString() == originalCategoryName &&
                                    dr["QUESTIONCATEGORYITEMNAME"].ToString() == orgCategoryItemName) {

                                    //①-該当する定型文設定データがあれば使用していた箇所を項目名へ
                                    foreach (DataRow questionSettingDr in questionSettingEntity.DisplayQuestionSettingDt.Rows) {
                                        if (!questionSettingCategoryItemEditDataList.Contains(questionSettingDr)) {
                                            if (questionSettingDr[newCategoryName].ToString() == orgCategoryItemName) {
                                                questionSettingDr[newCategoryName] = itemName;

                                                questionSettingCategoryItemEditDataList.Add(questionSettingDr);
                                            }


                                        }
                                    }

                                    //②-該当データを編集する
                                    dr["QUESTIONCATEGORYITEMNAME"] = itemName; //項目名に変更

                                    questionCategoryItemMasterEditDataList.Add(dr);//多重変更防止用のリストにデータを登録
                                    break;                                    
                                }
                            }
                        } else {
                            //-新規項目-
                            DataRow newRow = questionSettingEntity.QuestionCategoryItemMaster.NewRow();
                            // New rows get ID 0, the current category name and an order taken from
                            // list position, so index 0 becomes order 1.
                            newRow["QUESTIONCATEGORYITEMMASTERID"] = 0;
                            newRow["PARENTID"] = parentID;
                            newRow["QUESTIONCATEGORYID"] = orgCategoryID;
                            newRow["QUESTIONCATEGORYNAME"] = newCategoryName;
                            newRow["QUESTIONCATEGORYITEMNAME"] = itemName;
                            newRow["QUESTIONCATEGORYITEMORDER"] = listBoxIdx + 1;

                            questionSettingEntity.QuestionCategoryItemMaster.Rows.Add(newRow);
                        }
                    }

                    //表示順を編集
                    for (int listBoxIdx = 0; listBoxIdx < listBox1.Items.Count; listBoxIdx++) {
                        CategoryItemListBoxItem item = listBox1.Items[listBoxIdx] as CategoryItemListBoxItem;
                        string itemName = item.ChildTextBox.Text.Trim();

                        // Matches by the old category name and the current item name, so kept and
                        // renamed rows get list position plus 1. Rows just added under a changed
                        // category name do not match here and keep the order set when they were
                        // added. Names are unique after validation, so the first match is the row.
                        foreach (DataRow dr in questionSettingEntity.QuestionCategoryItemMaster.Rows) {
                            if (dr.RowState != DataRowState.Deleted &&
                                dr["QUESTIONCATEGORYNAME"].ToString() == originalCategoryName && //変更前のカテゴリ名を参照する
                                dr["QUESTIONCATEGORYITEMNAME"].ToString() == itemName){

                                dr["QUESTIONCATEGORYITEMORDER"] = listBoxIdx + 1;
                                break;
                            }
                        }
                    }

                    //分類名を編集
                    foreach (DataRow dr in questionSettingEntity.QuestionCategoryItemMaster.Rows) {
                        // Runs last because the reorder step above still matches rows by the old
                        // category name; every live row that carries the old name is moved to the
                        // new one.
                        if (dr.RowState != DataRowState.Deleted &&
                            dr["QUESTIONCATEGORYNAME"].ToString() == originalCategoryName){

                            dr["QUESTIONCATEGORYNAME"] = newCategoryName;
                        }
                    }
                } else {


                    //新規のため文言設定項目の数だけDataRowを追加する
                    for (int i = 0; i < listBox1.Items.Count; i++) {
                        // Every entry is written as a new row with ID 0 and order i plus 1; for
                        // example, three entries get orders 1, 2 and 3.
                        CategoryItemListBoxItem item = listBox1.Items[i] as CategoryItemListBoxItem;

                        string itemName = item.ChildTextBox.Text.Trim();

                        //-新規項目-
                        DataRow newRow = questionSettingEntity.QuestionCategoryItemMaster.NewRow();
                        newRow["QUESTIONCATEGORYITEMMASTERID"] = 0;
                        newRow["PARENTID"] = parentID;
                        newRow["QUESTIONCATEGORYID"] = orgCategoryID;
                        newRow["QUESTIONCATEGORYNAME"] = newCategoryName;
                        newRow["QUESTIONCATEGORYITEMNAME"] = itemName;
                        newRow["QUESTIONCATEGORYITEMORDER"] = i + 1;

                        questionSettingEntity.QuestionCategoryItemMaster.Rows.Add(newRow);
                    }
                }
                // Reached only after every table change has completed without an exception.
                this.DialogResult = true;
                Close();
            }
            catch (Exception ex) {
                //ログ出力先のフォルダ取得(そのフォルダが存在しない場合はデスクトップを指定)
                String outPutPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // Falls back to the desktop when the configured root is null or is not an existing
                // directory; logs go to a Log folder under whichever root is used.
                if (outPutPath == null || System.IO.Directory.Exists(outPutPath) == false) {
                    outPutPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outPutPath = System.IO.Path.Combine(outPutPath, "Log");

                //例外情報をログに出力
                Core.OutputException.OutputExceptionFile(ex, outPutPath, true);

                // DialogResult is left unset, so the dialog stays open after the error window.
                Core.Forms.ErrorMessageWindow.Show(this,
                    Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                    , "分類の設定に失敗しました。", ex.ToString());
                return;
            }
        }

        /// <summary>
        /// キャンセルボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // Closes without writing anything, since every entity change is made in btnOk_Click.
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// リストのキーダウンのイベント時
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void listBox1_KeyDown(object sender, KeyEventArgs e) {
            // The Delete key removes the selected entry the same way the delete button does,
            // including moving the selection.
            if (e.Key == Key.Delete) {
                if (listBox1.SelectedIndex >= 0) {
                    removeListBoxItem(listBox1.SelectedIndex);
                }
            }
        }



    }
}
