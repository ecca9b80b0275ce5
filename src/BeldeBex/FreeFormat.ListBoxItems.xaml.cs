using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Core;
using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;
using Input = System.Windows;
using Microsoft.VisualBasic;

namespace BeldeBex
{
    /// <summary>
    /// FreeFormat.xaml の相互作用ロジック
    /// </summary>
    public partial class FreeFormat : Window
    {
        /// <summary>
        /// 並び替え
        /// </summary>
        /// <param name="groupSource"></param>
        /// <param name="sourceDtIndex"></param>
        /// <param name="sourceItemName"></param>
        /// <param name="tmpListBoxItemList"></param>
        /// <param name="addDr"></param>
        /// <param name="addCreateRectangle"></param>
        /// <param name="addRecSettingItem"></param>
        /// <param name="createRectList"></param>
        /// <param name="addCategoryNameList"></param>
        /// <param name="sourceIndex"></param>
        /// <param name="destIndex"></param>
        private void reSortListBoxItem(ListBoxItem groupSource, int sourceDtIndex, string sourceItemName, List<ListBoxItem> tmpListBoxItemList, 
            List<DataRow> addDr, List<createRectangle> addCreateRectangle,
            List<CharacterRecognitionSettingWindow.CharRecSettingItem> addRecSettingItem, List<createRectangle> createRectList , List<string> addCategoryNameList, int sourceIndex, int destIndex)
        {
            // Moves a group's fields, rows, rectangles and settings to a new list position. This
            // is the same list object as categoryNameListSD[selectionPageNumber], so tmpIndex has
            // to be worked out here, before the inserts below shift its contents.
            List<string> tmpCategoryNameList2 = categoryNameListSD[selectionPageNumber];
            int tmpIndex = 0;

            var destRows = questionGroupOwnerDt.AsEnumerable().Where(r => Convert.ToInt32(r["LISTNUMBER"]) == destIndex).ToArray();
            if (sourceIndex > destIndex)
            {                
                if (destRows.Length != 0)
                {
                    // IndexOf gives -1 for a missing name; in this branch it is clamped to 0, so
                    // the insert lands at the top.
                    tmpIndex = tmpCategoryNameList2.IndexOf(sourceItemName);
                    if (tmpIndex < 0)
                    {
                        tmpIndex = 0;
                    }
                }                
                else
                {
                    tmpIndex = tmpCategoryNameList2.IndexOf(sourceItemName);
                }
                // When moving up, the rows that sat at destIndex are pushed down by the number of
                // moved rows. For example, destIndex 2 with three moved rows gives LISTNUMBER 5.
                destRows.ToList().ForEach(listNum => listNum["LISTNUMBER"] = destIndex + addDr.Count);
            }
            else
            {
                if (destRows.Length != 0)
                {
                    // When moving down past a group, the insert goes after all of that group's
                    // rows, hence the offset by its row count.
                    tmpIndex = tmpCategoryNameList2.IndexOf(sourceItemName) + destRows.Length;
                }                
                else
                {
                    // When moving down past a single field, the insert goes one position after it.
                    tmpIndex = tmpCategoryNameList2.IndexOf(sourceItemName) + 1;
                }
                // When moving down, the rows that sat at destIndex take over the source position.
                destRows.ToList().ForEach(listNum => listNum["LISTNUMBER"] = sourceIndex);
            }

            for (int j = 0; j < tmpListBoxItemList.Count; j++)
            {
                if (tmpIndex < listBox1.Items.Count)
                {
                    listBox1.Items.Insert(tmpIndex + j, tmpListBoxItemList[j]);
                }
                else
                {
                    listBox1.Items.Add(tmpListBoxItemList[j]);
                }
            }
            listBox1.UpdateLayout();
           
            for (int i = 0; i < (groupSource.Content as StackPanel).Children.Count; i++)
            {
                // The display table row is the page offset plus the list position plus the child
                // position. With sourceDtIndex 10, tmpIndex 3 and the second child (i = 1), the
                // row is 14.
                int dr = sourceDtIndex +  tmpIndex + i;
                int id = tmpIndex + i;
                string questionName = ((((groupSource.Content as StackPanel).Children[i]) as ListBoxItem).Content as TextBox).Text;
                var row = questionGroupOwnerDt.AsEnumerable().Where(r => r.Field<string>("QUESTIONNAME") == questionName)
                    .FirstOrDefault();
                if(row != null)
                {
                    // Every child of the moved group gets the group's list position. Only the
                    // first row with a matching name is updated, so a second row with the same
                    // name keeps its old number.
                    row["LISTNUMBER"] = tmpIndex;
                }
                if (addCategoryNameList.Count > i)
                {
                    if (categoryNameListSD[selectionPageNumber].Count > id)
                    {
                        categoryNameListSD[selectionPageNumber].Insert(id, addCategoryNameList[i]);
                    }
                    else
                    {
                        categoryNameListSD[selectionPageNumber].Add(addCategoryNameList[i]);
                    }
                }
            
                // Insert when the position is inside the table and append when it is at or past
                // the end, so the table stays parallel to the list box.
                if (displayQuestionSettingDt.Rows.Count > dr)
                {
                    displayQuestionSettingDt.Rows.InsertAt(addDr[i], dr);
                }
                else
                {
                    displayQuestionSettingDt.Rows.Add(addDr[i]);
                }

                if (createRectList.Count > id)
                {
                    createRectList.Insert(id, addCreateRectangle[i]);
                }
                else
                {
                    createRectList.Add(addCreateRectangle[i]);
                }

                // Recognition settings are inserted only for moved fields that have one. Fields at
                // or past addRecSettingItem.Count are skipped.
                if (addRecSettingItem.Count > i)
                {
                    if (charRecSettingList.Count > id)
                    {
                        charRecSettingList.Insert(id, addRecSettingItem[i]);
                    }
                    else
                    {
                        charRecSettingList.Add(addRecSettingItem[i]);
                    }
                }
                // The dictionary entry is set to the list passed in, so after the loop it points
                // at createRectList.
                createRectListSD[selectionPageNumber] = createRectList;
            }
        }

        /// <summary>
        /// 矩形順序並び替え
        /// </summary>
        private void moveRectangleList()
        {
            // -1 means none; nothing moves without both a selected item and a target.
            if (selectItemIndex == -1)
            {
                return;
            }

            if (toMoveItemIndex == -1)
            {
                return;
            }
            List<createRectangle> cl = createRectListSD[selectionPageNumber];
            var item = cl[selectItemIndex];
            cl.Remove(item);
            // The insert index counts positions after the removal. A B C D with selectItemIndex 0
            // and toMoveItemIndex 2 becomes B C A D. The name list below is moved the same way so
            // both lists stay parallel.
            cl.Insert(toMoveItemIndex, item);
            
            //categoryNameListも合わせて修正する
            List<string> nameList = categoryNameListSD[Tab1.SelectedIndex + 1];
            string nameItem = nameList[selectItemIndex];
            nameList.Remove(nameItem);
            nameList.Insert(toMoveItemIndex, nameItem);
            isEditFlag = true;
            // Reset so that a repeated call returns early until a new target is chosen.
            toMoveItemIndex = -1;
        }

        private void listBox1_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Right-button releases are left to the right-click handler.
            if (e.ChangedButton == MouseButton.Right)
            {
                return;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                e.Handled = true;
                return;
            }
            else
            {
                if (e.ChangedButton == MouseButton.Right)
                {   
                    return;

                }
                ListBoxItem item = sender as ListBoxItem;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {

                    // With -1 the item is looked up by name, so dataRows is non-empty only for
                    // fields that already belong to a group.
                    var dataRows = getDataRows(item, -1);

                    bool addGroup = mem_ucSheetPage.CheckAddGroup();
                    if (mem_ucSheetPage._inGroup == true && dataRows.Length != 0)
                    {
                        multiSelecte(item);
                        
                    }
                    else if (mem_ucSheetPage._inGroup == true && dataRows.Length == 0 && addGroup)
                    {
                        mem_ucSheetPage.AllResetGroupTangle();
                        mem_ucSheetPage.SetGroupRect();

                    }
                    else if(mem_ucSheetPage._inGroupListboxItemTbxSeleted == false && (!listBox1.SelectedItems.Contains(item)))
                    {
                        // A Ctrl-click on a field that is no longer selected drops its temporary
                        // group frame at the position recorded on mouse down.
                        mem_ucSheetPage.ResetGroupTangleLine(mem_ucSheetPage.tmpGroupRect[ListBoxSeletedItemIndex]);
                        mem_ucSheetPage.tmpGroupRect.RemoveAt(ListBoxSeletedItemIndex);
                        
                    }
                    else
                    {
                        item.IsSelected = true;
                    }

                }
                else
                {

                    if (mem_ucSheetPage._inGroup == true)
                    {
                    
                        // Keep the current selection before the group frames are redrawn.
                        auto_selectedIndex = listBox1.SelectedIndex;
                        multiSelecte(item);
                    }
                  
                }
            }
        }

        private void multiSelecte(ListBoxItem item)
        {            
                mem_ucSheetPage._inGroup = true;
                mem_ucSheetPage.AllResetGroupTangle();
                mem_ucSheetPage.SetGroupRect();            
        }

        private DataRow[] getDataRows( ListBoxItem item, int selectedIndex)
        {
            TextBox tbx;

            if(item.Content.GetType() == typeof(StackPanel))
            {
                // For a group item this also puts the sheet page into group mode and sets
                // auto_selectedIndex to selectedIndex. When called with -1, it stays -1 unless a
                // matching row is found below.
                mem_ucSheetPage._inGroup = true;
                ListBoxItem cli = (item.Content as StackPanel).Children[0] as ListBoxItem;
                tbx = (TextBox)cli.Content;
                auto_selectedIndex = selectedIndex;
            }
            else
            {
                tbx = (TextBox)item.Content;
            }                    

            // The result is never null: an empty array means the item is not in a group. Below 0
            // rows are matched by the item's text, using the first child for a group; otherwise
            // they are matched by list position and text.
            if (selectedIndex <0 )
            {
                var groupRows = questionGroupOwnerDt.AsEnumerable().Where(r => r["QUESTIONNAME"].ToString() == tbx.Text).ToArray();
                if (groupRows == null || groupRows.Length == 0)
                {
                    List<DataRow> rt = new List<DataRow>();
                    return rt.ToArray();
                }
                else
                {
                    // All rows of a group share LISTNUMBER, so the first row gives the group's
                    // list position.
                    auto_selectedIndex = Convert.ToInt32(groupRows[0]["LISTNUMBER"]);
                    return groupRows;
                }
            }
            else
            {
                int ownerListIndex = 0;
                var groupRows = questionGroupOwnerDt.AsEnumerable().Where(r => Convert.ToInt32(r["LISTNUMBER"]) == selectedIndex).FirstOrDefault();

                if (groupRows == null)
                {
                    List<DataRow> rt = new List<DataRow>();
                    return rt.ToArray();
                }
                else
                {
                    ownerListIndex = Convert.ToInt32(groupRows["LISTNUMBER"]);
                    // The join on GROUPOWNERID returns every row that shares the matched row's
                    // owner id, which is the whole group and not only the clicked row. Field<long>
                    // needs the column to hold Int64 values; otherwise it throws
                    // InvalidCastException.
                    return  questionGroupOwnerDt.AsEnumerable().Where(r => r.Field<string>("QUESTIONNAME") == tbx.Text && 
                        Convert.ToInt32(r["LISTNUMBER"]) == ownerListIndex).Join(questionGroupOwnerDt.AsEnumerable(), r => r.Field<long>("GROUPOWNERID"),
                     r2 => r2.Field<long>("GROUPOWNERID"), (r, r2) => { return r2; }).ToArray();

                }
            }
        }

        private void listBox1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Shift-clicks are swallowed, so the list box never does a range selection.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                e.Handled = true;
                return;
            }
            int cnt = 0;
            ListBoxItem LBI = sender as ListBoxItem;
            if (LBI != null)
            {
                try
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (!listBox1.SelectedItems.Contains(LBI))
                        {
                            var dataRows = getDataRows(LBI, -1);
                            if(dataRows.Length != 0)
                            {
                                mem_ucSheetPage._inGroup = true;
                            }
                            else
                            {
                                // tmpGroupRect holds at most five entries. A Ctrl-click that would
                                // add a sixth ungrouped field is refused with a warning.
                                if(mem_ucSheetPage.tmpGroupRect.Count > 4)
                                {
                                    System.Windows.MessageBox.Show("グループ設定上限は最大5個までです。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return;
                                }
                                groupItemAdd = true;
                                LBI.IsSelected = true;
                                selectListBoxItem(LBI, true);
                                mem_ucSheetPage._inGroupListboxItemTbxSeleted = true;
                             }

                        }
                        else
                        {
                            if (listBox1.SelectedItems.Count > 1)
                            {
                                // Records where the clicked item sits within SelectedItems. The
                                // mouse-up handler removes tmpGroupRect at this same position, so
                                // that list has to stay in selection order.
                                foreach (ListBoxItem item in listBox1.SelectedItems)
                                {
                                    if (item == LBI)
                                    {
                                        mem_ucSheetPage._inGroupListboxItemTbxSeleted = false;
                                        ListBoxSeletedItemIndex = cnt;
                                    }
                                    cnt++;
                                }

                            }
                            else
                            {
                                // With only one item selected, its frame highlight is cleared as
                                // well.
                                foreach (ListBoxItem item in listBox1.SelectedItems)
                                {
                                    if (item == LBI)
                                    {
                                        selectListBoxItem(LBI, false);
                                        mem_ucSheetPage._inGroupListboxItemTbxSeleted = false;
                                        ListBoxSeletedItemIndex = cnt;
                                    }
                                    cnt++;
                                }

                            }
                        }

                    }
                    else

                    {
               
                        int selectedIndex = listBox1.Items.IndexOf(LBI);
                        var groupRows = getDataRows(LBI, selectedIndex);
                        if (groupRows.Length != 0)
                        {

                            mem_ucSheetPage.AllResetGroupTangle();

                            // LISTNUMBER is the group's position in listBox1, so the group item
                            // itself is selected even when one of its children was clicked.
                            int index = int.Parse(groupRows[0]["LISTNUMBER"].ToString());
                            auto_selectedIndex = index;
                            mem_ucSheetPage.SetGroupRect();
                            mem_ucSheetPage._inGroup = true;
                            ((ListBoxItem)listBox1.Items[index]).IsSelected = true;
                            listBox1.SelectedIndex = index;

                            //グループの場合、自動的に一番目のアイテムが選択される
                            StackPanel sp = (listBox1.Items[index] as ListBoxItem).Content as StackPanel;


                            for (int i = 0; i < sp.Children.Count; i++)
                            {
                                TextBox spTbx = ((sp.Children[i]) as ListBoxItem).Content as TextBox;

                                ListBoxItem etbx;
                                
                                // e.Source is the element the click came from, and it is matched
                                // by text against each child. With the group at position 3 and its
                                // second child clicked, selectAnswerIndex becomes 4.
                                var source = e.Source;

                                if ((etbx = source as ListBoxItem) != null)
                                {
                                    TextBox sptbx;
                                    if ((sptbx = etbx.Content as TextBox) != null)
                                    {
                                        if (spTbx.Text == sptbx.Text)
                                        {
                                            selectAnswerIndex = i + index;
                                        }
                                        continue;
                                    }

                                    foreach (ListBoxItem group in (etbx.Content as StackPanel).Children)
                                    {
                                        if (spTbx.Text == (group.Content as TextBox).Text)
                                        {
                                            selectAnswerIndex = i + index;

                                            break;
                                        }
                                    }

                                }
                                else
                                {
                                    TextBox sourceTbx;
                                    if ((sourceTbx = source as TextBox) != null && spTbx.Text == sourceTbx.Text)
                                    {
                                        selectAnswerIndex = i + index;
                                    }
                                }

                            }                            
                        }
                        else
                        {
                            int index = listBox1.Items.IndexOf(LBI);
                            TextBox tbx;
                            // Only single fields, whose content is a TextBox, go on from here.
                            if ((tbx = (listBox1.Items[index] as ListBoxItem).Content as TextBox) == null)
                            {
                                return;
                            }
                            mem_ucSheetPage._inGroup = false;
                                selectListBoxItem(LBI,false);
                                mem_ucSheetPage._inGroupListboxItemTbxSeleted = false;

                                //選択したものに合わせてカーソルを最初の位置にする
                                TextBox textCuse = ((listBox1.Items[auto_selectedIndex] as ListBoxItem).Content as TextBox);
                                textCuse.Select(0, 0);                            
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

        }


        /// <summary>
        /// リストにアイテムを選択して、枠を塗りつぶす処理
        /// </summary>
        /// <param name="item"></param>
        private void selectListBoxItem(ListBoxItem item, Boolean isFrameClick = false)
        {
            int selectedIndex = -1;
            for (int i = 0; i < listBox1.Items.Count; i++)
            {
                if (listBox1.Items[i] == item)
                {
                    auto_selectedIndex = i;
                    break;
                }
            }

            // Only single fields reach the rectangle selection. A group item, with StackPanel
            // content, leaves selectedIndex at -1 and nothing happens.
            if (item.Content != null)
            {
                if (item.Content.GetType() == typeof(TextBox))
                {
                    selectedIndex = auto_selectedIndex;
                }
            }


            if (selectedIndex >= 0)
            {
                if (createRectListSD.ContainsKey(selectionPageNumber) && createRectListSD[selectionPageNumber].Count > selectedIndex)
                {
                    bool specialQuestionChange = true;

                    // Special question change is turned off once reading has happened or on the
                    // TOUEILIMIT tab.
                    if (readCount > 0 || nowSelectedFrameLessWizrd == FreeFormatTabEnum.SectionRec)
                    {
                        specialQuestionChange = false;
                    }
                    List<createRectangle> cl = createRectListSD[selectionPageNumber];
                    var item1 = cl[selectedIndex];

                    // pageNumber starts at 1 while the sheet page list starts at 0.
                    mem_ucSheetPage = mem_ucSheetPageList[item1.pageNumber - 1];

                    // A Ctrl frame click keeps group mode and the existing group frames. Any other
                    // click leaves group mode, clears the frames and moves the list selection to
                    // this field.
                    if (isFrameClick && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        mem_ucSheetPage._inGroup = true;
                    }
                    else
                    {
                        mem_ucSheetPage._inGroup = false;
                        mem_ucSheetPage.AllResetGroupTangle();
                        listBox1.SelectedIndex = selectedIndex;
                    }
                   
                    mem_ucSheetPage.AddTmpGroupRect(mem_ucSheetPage.selectRectangleForRectangleList(selectedIndex, specialQuestionChange, isFrameClick,GetMarkQuestionCount()));
                    charRecSettingDecision();

                }
            }
        }

         /// <summary>
        /// リストで選択されているカテゴリのページへ飛ぶ
        /// </summary>
        /// <param name="selectedIndex"></param>
        private void selectListBoxItem_SelctedIndex(int selectedIndex)
        {
            if (selectedIndex < 0)
            {
                return;
            }

            List<createRectangle> cl = createRectListSD[selectionPageNumber];
            var item = cl[selectedIndex];
            mem_ucSheetPage = mem_ucSheetPageList[item.pageNumber - 1];

            // With Ctrl held, the list selection is left as it is.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
            }
            else
            {
                listBox1.SelectedIndex = selectedIndex;
            }
        }



        #region リストボックス メニュー周り
        /// <summary>
        /// 右クリックメニュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBox1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;

            if (item != null)
            {
                int selectedIndex = listBox1.Items.IndexOf(item);

                var groupRows = getDataRows(item, selectedIndex);
                if (groupRows.Length != 0)
                {                
                    int beforeIndex = auto_selectedIndex;

                    int index = int.Parse(groupRows[0]["LISTNUMBER"].ToString());
                    // When a different group is right-clicked, the previous item and its children
                    // are deselected first; auto_selectedIndex still equals beforeIndex at this
                    // point.
                    if (beforeIndex != index)
                    {
                        ((ListBoxItem)listBox1.Items[beforeIndex]).IsSelected = false;
                        StackPanel sptemp = (listBox1.Items[auto_selectedIndex] as ListBoxItem).Content as StackPanel;
                        if ( sptemp != null)
                        {
                            for (int i = 0; i < sptemp.Children.Count; i++)
                            {
                                ListBoxItem lbi = (sptemp.Children[i]) as ListBoxItem;
                                ((ListBoxItem)lbi).IsSelected = false;
                            }
                        }


                        auto_selectedIndex = index;
                    }

                    mem_ucSheetPage.AllResetGroupTangle();
                    mem_ucSheetPage.SetGroupRect();
                   

                    // true shows the group menu; false, below, shows the single-field menu.
                    SetContextMenu(true);
                }
                else
                {
                    if (selectedIndex < 0)
                    {

                        return;
                    }


                    if (auto_selectedIndex >= 0)
                    {

                        int index = listBox1.Items.IndexOf(item);
                        TextBox tbx;
                        if((tbx = (listBox1.Items[index] as ListBoxItem).Content as TextBox) != null)
                        {
                            mem_ucSheetPage._inGroup = false;
                            selectListBoxItem(item, true);
                            mem_ucSheetPage._inGroupListboxItemTbxSeleted = false;

                            //選択したものに合わせてカーソルを最初の位置にする
                            TextBox textCuse = ((listBox1.Items[auto_selectedIndex] as ListBoxItem).Content as TextBox);
                            textCuse.Select(0, 0);
                        }

                        // The clicked position becomes auto_selectedIndex, which is where a paste
                        // from the menu starts.
                        auto_selectedIndex = listBox1.Items.IndexOf(item);


                        SetContextMenu(false);
                    }
                }
            }
        }


        /// <summary>
        /// 範囲指定されたテキストボックスにクリップボードの内容を貼り付ける。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void setCategoryNameToClipBoard(object sender, RoutedEventArgs e)
        {


            //list textbox -> category name / textblock ocr -> ocrAnswerName -> textbox ->ocrAnswerName
            string textdata = "";

                        //クリップボードにデータがあるか確認
            IDataObject data = System.Windows.Clipboard.GetDataObject();
            // Pastes one clipboard line per field, starting at auto_selectedIndex, and a group
            // takes one line per child. Lines split only on CRLF, and empty lines are dropped so
            // they don't use up a field. For example, "A\r\nB\r\nC" pasted at a group of two
            // followed by a single field gives A and B to the children and C to the field. The
            // paste stops when either the lines or the list items run out.
            if (data.GetDataPresent(DataFormats.Text))
            {
                //クリップボードにあるテキストデータを取得
                textdata = (string)data.GetData(DataFormats.Text);           

                //それぞれの区切り文字
                var delimiter = new[] { "\r\n" };            
                //各行をString配列に格納
                var splittedDatas = textdata.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

                int lastListIndex = 0;
                //貼り付けしたい場所から、必要件数があるか
                if (splittedDatas.Length <= listBox1.Items.Count - auto_selectedIndex)
                {
                    lastListIndex = auto_selectedIndex + splittedDatas.Length;
                }
                else if ((splittedDatas.Length > listBox1.Items.Count - auto_selectedIndex))
                {
                    lastListIndex = listBox1.Items.Count;
                }
                int splittedDatasIndex = 0;
                ListBoxItem targetItem = (ListBoxItem)listBox1.Items[auto_selectedIndex];
                TextBox tbx = new TextBox();

                String preName = "";
                for (int i = auto_selectedIndex; i < listBox1.Items.Count; i++)
                { 
                    if (i< listBox1.Items.Count && splittedDatasIndex < splittedDatas.Count())
                    {
                        if(((ListBoxItem)listBox1.Items[i]).Content is StackPanel sp)
                        {
                            // These are the owner rows of the group at position i on this page.
                            // drs[j] is used as the row of the j-th child, so their order must
                            // match the children.
                            var drs = questionGroupOwnerDt.AsEnumerable().Where(r => int.Parse(r["PAGENUMBER"].ToString()) == selectionPageNumber)
                                .Where(r => int.Parse(r["LISTNUMBER"].ToString()) == i).ToArray();
                            for (int j = 0; j < sp.Children.Count; j++)
                            {
                                if (splittedDatasIndex < splittedDatas.Length)
                                {
                                    ListBoxItem group = (ListBoxItem)sp.Children[j] as ListBoxItem;
                                    tbx = (TextBox)group.Content;
                                    preName = tbx.Text;
                                    // The handler is detached while the text is set by code, so
                                    // tbx_TextChanged does not run for the paste; the tables are
                                    // updated directly below.
                                    tbx.TextChanged -= new TextChangedEventHandler(this.tbx_TextChanged);
                                    tbx.Text = splittedDatas[splittedDatasIndex];
                                    tbx.TextChanged += new TextChangedEventHandler(this.tbx_TextChanged);

                                    // Page offset 20, a group at position 4 and its third child
                                    // give row 26.
                                    int dIndex = GetDisplayTableOffsetSD(selectionPageNumber) + i + j;
                                    displayQuestionSettingDt.Rows[dIndex][
                                        QuestionSettingEntity.GetColumnName_displayTable_QuestionName()] =
                                        splittedDatas[splittedDatasIndex];

                                    //枠表示が合計とかになっているので罫線指定された回答欄もコピーを実施しておく
                                    int popGourOwn = mem_ucSheetPage.questionGroupOwnerDt.Rows.IndexOf(drs[j]);
                                    // The sheet page keeps its own owner table, which gets the
                                    // same name.
                                    mem_ucSheetPage.questionGroupOwnerDt.Rows[popGourOwn][
                                        "QUESTIONNAME"] =
                                        splittedDatas[splittedDatasIndex];
                                    drs[j]["QUESTIONNAME"] =
                                        splittedDatas[splittedDatasIndex];
                                    int cListIndex = categoryNameListSD[selectionPageNumber].IndexOf(preName);
                                    // Category names follow list positions, so the name goes to i
                                    // + j.
                                    categoryNameListSD[selectionPageNumber][i + j] = splittedDatas[splittedDatasIndex];
                                    
                                    mem_ucSheetPage.chgTmpRectListTextBlock(i + j, QuestionSettingEntity.GetColumnName_displayTable_QuestionName(), splittedDatas[splittedDatasIndex], false);

                                    // The setting index is the group's list number plus the child
                                    // position.
                                    int index = Convert.ToInt32(drs[j]["LISTNUMBER"]) + j;

                                    // The setting is looked up by preName, the name before this
                                    // paste. preName must be read before the text box is
                                    // overwritten, or the lookup finds nothing.
                                    var setItem = getCharRecSettingItem(preName, index, selectionPageNumber);
                                    if (setItem != null)
                                    {
                                        setItem.QuestionName = splittedDatas[splittedDatasIndex];
                                    }

                                    splittedDatasIndex++;
                                }
                            }
                        }
                        else if(((ListBoxItem)listBox1.Items[i]).Content is TextBox ctb)
                        {
                            // Single fields must be CategoryItemListBoxItem; otherwise the cast
                            // throws.
                            CategoryItemListBoxItem categoryItem = (CategoryItemListBoxItem)listBox1.Items[i];
                            categoryItem.ChildTextBox.TextChanged -= new TextChangedEventHandler(this.tbx_TextChanged);
                            preName = categoryItem.ChildTextBox.Text;
                            categoryItem.ChildTextBox.Text = splittedDatas[splittedDatasIndex];
                            categoryItem.ChildTextBox.TextChanged += new TextChangedEventHandler(this.tbx_TextChanged);

                            int dIndex = GetDisplayTableOffsetSD(selectionPageNumber) + i;
                            displayQuestionSettingDt.Rows[dIndex][
                                QuestionSettingEntity.GetColumnName_displayTable_QuestionName()] = splittedDatas[splittedDatasIndex];

                            categoryNameListSD[selectionPageNumber][i] = splittedDatas[splittedDatasIndex];

                           mem_ucSheetPage.chgTmpRectListTextBlock(i, QuestionSettingEntity.GetColumnName_displayTable_QuestionName(), splittedDatas[splittedDatasIndex], false);

                            var setItem = getCharRecSettingItem(preName, i, selectionPageNumber);
                            if (setItem != null)
                            {
                                setItem.QuestionName = splittedDatas[splittedDatasIndex];
                            }

                            splittedDatasIndex++;                            
                         }
                        
                    }
                    else
                    {
                        break;
                    }
                }
                // The form is marked as edited whenever the clipboard held text, even if no line
                // was pasted.
                isEditFlag = true;
            }
           else{
                //テキストデータがない場合、メッセージ
                System.Windows.MessageBox.Show("コピーしたデータが文字列ではありません。");
            }
        }


        /// <summary>
        /// グループ設定をコピーして貼り付ける
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void setGroupSetting(object sender, RoutedEventArgs e)
        {

            //list textbox -> category name / textblock ocr -> ocrAnswerName -> textbox ->ocrAnswerName
            string textdata = "";

            //クリップボードにデータがあるか確認
            IDataObject data = System.Windows.Clipboard.GetDataObject();
            // Writes clipboard lines into consecutive items from auto_selectedIndex, stopping at
            // the end of the list. With 5 items, a start of 3 and 4 lines, only items 3 and 4 are
            // filled. Every item in that range must be a CategoryItemListBoxItem. The text is set
            // while handlers stay attached, so any TextChanged handler on the box runs for each
            // item.
            if (data.GetDataPresent(DataFormats.Text))
            {
                //クリップボードにあるテキストデータを取得
                textdata = (string)data.GetData(DataFormats.Text);

                //それぞれの区切り文字
                var delimiter = new[] { "\r\n" };
                //各行をString配列に格納
                var splittedDatas = textdata.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

                int lastListIndex = 0;
                //貼り付けしたい場所から、必要件数があるか
                if (splittedDatas.Length <= listBox1.Items.Count - auto_selectedIndex)
                {
                    lastListIndex = auto_selectedIndex + splittedDatas.Length;
                }
                else if ((splittedDatas.Length > listBox1.Items.Count - auto_selectedIndex))
                {
                    lastListIndex = listBox1.Items.Count;
                }

                int splittedDatasIndex = 0;
                for (int i = auto_selectedIndex; i < lastListIndex; i++)
                {
                    CategoryItemListBoxItem  i3 = (CategoryItemListBoxItem)listBox1.Items[i];
                    i3.ChildTextBox.Text = splittedDatas[splittedDatasIndex];
                    splittedDatasIndex++;
                }
            }
            else
            {
                //テキストデータがない場合、メッセージ
                System.Windows.MessageBox.Show("コピーしたデータが文字列ではありません。");
            }
        }
#endregion


         /// <summary>
        /// ReaderTabControlのタブの選択が変更されるたびに呼び出される
        /// 
        /// 
        /// これだけだと、インスタンスの時に該当ページが見れないのでそれらを下のメソッドで返還する。
        /// </summary>
        /// <param name="e"></param>
        private void Tab1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            
            saveTabItem(); 
            changeSelectionTabItem(); // タブ切り後のアクション
            // The sheet page gets the same dictionary object, so later edits here are seen there.
            // The frameless step runs only when both objects exist, which is also why it can use
            // mem_ucSheetPage directly.
            if (categoryNameListSD != null && mem_ucSheetPage != null)
            {
                mem_ucSheetPage.categoryNameListSD = categoryNameListSD;
                frameLessTab1_SelectionChanged(); //332該当ページへ移動する処理
            }

        }

        #region 枠ありの場合

        /// <summary>
        /// 枠なし解答用
        /// 
        /// インスタンスごとにその処理を実行する
        /// </summary>
        private void frameLessTab1_SelectionChanged()
        {

            if (isFrameLess)
            {
                int index = Tab1.SelectedIndex;

                mem_ucSheetPage.nowSelectedTabEnum = nowSelectedFrameLessWizrd;
                mem_ucSheetPage.frameLessCreateRectListSD = frameLessCreateRectListSD;
                mem_ucSheetPage.FrameLessAndSheetManageRecList = frameLessCreateRectListSD[index + 1];

                // The lists are cleared first because frameLessListBoxItemAdd numbers its labels
                // from the current item count.
                clearLbxItemForFrameLess();

                if (mem_ucSheetPage != null && mem_ucSheetPage.createRecListScoreSD.ContainsKey(selectionPageNumber))
                {
                    frameLessRecAllDelete();

                    TabItem selectedTabItem = tbcAll.SelectedItem as TabItem;
                    // The position is cleared before the rectangles are rebuilt, so no earlier
                    // selection carries over to the new tab.
                    auto_selectedIndex = -1;
                    reCreateRec(selectedTabItem);
                    oldFramelessTabIndex = selectedTabItem.TabIndex;

                }
                frameLessListBoxItemAdd();
            }
            else
            {
                // The key checks avoid a KeyNotFoundException when this answer area has no
                // rectangles on the page.
                if (mem_ucSheetPage != null 
                    && mem_ucSheetPage.FrameLessAndSheetManageRecList.ContainsKey("①添削解答欄")
                    && mem_ucSheetPage.FrameLessAndSheetManageRecList["①添削解答欄"].CreateRectangles.ContainsKey(selectionPageNumber))
                {
                    TabItem selectedTabItem = tbcAll.SelectedItem as TabItem;
                    auto_selectedIndex = -1;
                    reCreateRec(selectedTabItem);
                    oldFramelessTabIndex = selectedTabItem.TabIndex;
                }
               
            }
        }

        /// <summary>
        /// リストにアイテムを追加する
        /// </summary>
        private void frameLessListBoxItemAdd()
        {
            int index = Tab1.SelectedIndex;

            String layoutName = "";
            switch (mem_ucSheetPage.nowSelectedTabEnum)
            {
                case FreeFormatTabEnum.NumberRec:

                    // Adds one label per rectangle on this page, numbered from Items.Count + 1. An
                    // empty list with three rectangles gives 番号1, 番号2 and 番号3. The indexer throws
                    // if the page has no entry.
                    for (int i = 0; i < mem_ucSheetPage.FrameLessAndSheetManageRecList["①番号欄を設定する"].CreateRectangles[index + 1].Count; i++)
                    {

                        layoutName = "番号" + (ucFrameLessNumber.listBoxFrameLess.Items.Count + 1).ToString();
                        ucFrameLessNumber.listBoxFrameLess.Items.Add(layoutName);
                    }

                    break;
                case FreeFormatTabEnum.NameRec:

                    for (int i = 0; i < mem_ucSheetPage.FrameLessAndSheetManageRecList["②氏名欄を設定する"].CreateRectangles[index + 1].Count; i++)
                    {
                        layoutName = "氏名" + (ucFrameLessName.listBoxFrameLess.Items.Count + 1).ToString();
                        ucFrameLessName.listBoxFrameLess.Items.Add(layoutName);
                    }

                    break;
                case FreeFormatTabEnum.ScoreRec:

                    for (int i = 0; i < mem_ucSheetPage.FrameLessAndSheetManageRecList["③合計得点欄を設定する"].CreateRectangles[index + 1].Count; i++)
                    {
                        layoutName = "合計得点" + (ucFrameLessScore.listBoxFrameLess.Items.Count + 1).ToString();
                        ucFrameLessScore.listBoxFrameLess.Items.Add(layoutName);
                    }
                    break;

                case FreeFormatTabEnum.CategoryRec:
                    // The category tab renames its items instead of adding new ones.
                    RenameListbox_FrameLessCategory();

                    break;

                default:
                    break;
            }

        }
        #endregion
    }
}
