/*
 * Reorders and groups the question entries in listBox1 for the current sheet page, keeping several
 * parallel collections in step: the per-page rectangle list, the per-page category-name list, the
 * display-question table, the character-recognition setting list and the group-owner table.
 * Grouping moves the selected entries into a bordered group item whose StackPanel holds the
 * members. It also adds one collapsed placeholder per extra member, so listBox1 indexes still
 * match the per-question lists. SortListBox takes apart each visible group, reorders everything by
 * the sorted start points and then rebuilds the groups by calling SetGroup once per recorded
 * group. groupDelete drops a group's rows and closes the LISTNUMBER gap, and the context-menu
 * methods enable the group or ungroup entries to match the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Core;
using Core.Forms;

using CharacterRecognitionSettingWindow;



using System.Windows.Media.Animation;
using System.Dynamic;

namespace BeldeBex
{
    public partial class FreeFormat : Window
    {
        #region SettingPageEvent

        /// <summary>
        /// Sorts the current page's entries by the start points computed from each rectangle, the
        /// sheet angle and the given area order, and rebuilds groups afterwards; marks the form as
        /// edited.
        /// </summary>
        private void SortListBox(settingAreaOrder settingAreaOrder)
        {
            // Start points are collected in the same order as the rectangles, so index l links a
            // point, its rectangle, its category name and its list box entry throughout this
            // method.
            List<System.Windows.Point> startPointList = new List<System.Windows.Point>();
            List<createRectangle> createRectList = new List<createRectangle>();
            foreach (createRectangle cRect in createRectListSD[selectionPageNumber])
            {
                createRectList.Add(cRect);
                // The value 5 is passed through to the point calculation as given.
                startPointList.Add(findRectangle.RectToPoint(cRect.tmpRect, sheetPage_Angle, 5, settingAreaOrder));
            }
            List<string> categoryNameList = new List<string>();
            // The category list is read through Tab1.SelectedIndex + 1 while rectangles use
            // selectionPageNumber; the index pairing holds only while both name the same page in
            // the same order.
            foreach (string categoryName in categoryNameListSD[this.Tab1.SelectedIndex + 1])
            {
                categoryNameList.Add(categoryName);
            }

            // These two lists run in parallel: each position holds either a plain category entry
            // or a former group member, with null in the other list.
            List<CategoryItemListBoxItem> ciLbxItemList = new List<CategoryItemListBoxItem>();
            List<ListBoxItem> lbxItemList = new List<ListBoxItem>();

            // Remembers each group's members so the same groups can be recreated after sorting.
            List<List<ListBoxItem>> groupItemList = new List<List<ListBoxItem>>();
            List<ListBoxItem> groupList = new List<ListBoxItem>();

            List<System.Windows.Point> studentsPoint;

            ArrayList objList;
            int charRecOffset;

            for (int l = 0; l < listBox1.Items.Count; l++)
            {
                // An exact ListBoxItem type marks a group item; every other entry is treated as a
                // CategoryItemListBoxItem.
                if (listBox1.Items[l].GetType() == typeof(ListBoxItem))
                {
                    if ((listBox1.Items[l] as ListBoxItem).Visibility == Visibility.Collapsed)
                        continue;

                    groupList = new List<ListBoxItem>();
                    StackPanel groupStp = (listBox1.Items[l] as ListBoxItem).Content as StackPanel;
                    // The children are copied first because they are removed from the panel inside
                    // the loop, which would break direct enumeration.
                    ArrayList childList = new ArrayList(groupStp.Children);
                    foreach (ListBoxItem child in childList)
                    {
                        lbxItemList.Add(child);
                        ciLbxItemList.Add(null);
                        groupList.Add(child);
                        // Detaching the member from the group panel lets it be added to listBox1
                        // on its own below.
                        groupStp.Children.Remove(child);
                    }
                    groupItemList.Add(groupList);
                }
                else
                {
                    // Collapsed entries are the placeholders that pad out a group, so they get no
                    // slot; each group member already took one.
                    if ((listBox1.Items[l] as CategoryItemListBoxItem).Visibility == Visibility.Collapsed)
                    {
                        continue;
                    }
                    else
                    {
                        ciLbxItemList.Add((listBox1.Items[l] as CategoryItemListBoxItem));
                        lbxItemList.Add(null);
                    }
                }
            }
            // All three collections are emptied and refilled from the copies in sorted order.
            createRectListSD[selectionPageNumber].Clear();
            categoryNameListSD[this.Tab1.SelectedIndex + 1].Clear();
            listBox1.Items.Clear();

            studentsPoint = ucSheetPage.getMarginSortPoint2(startPointList, sheetPage_Angle, settingAreaOrder, settingAreaOrder);

            foreach (System.Windows.Point point in studentsPoint)
            {
                // Every index whose start point equals the sorted point is added, so the lists
                // come back in sorted order.
                for (int l = 0; l < startPointList.Count; l++)
                {
                    if (point == startPointList[l])
                    {
                        createRectListSD[selectionPageNumber].Add(createRectList[l]);
                        categoryNameListSD[this.Tab1.SelectedIndex + 1].Add(categoryNameList[l]);

                        //ListBoxItem Set
                        if (ciLbxItemList[l] == null)
                        {
                            // A former group member goes back into listBox1 as a standalone entry,
                            // and its group rows are dropped because the group is recreated later.
                            if (lbxItemList[l] != null)
                            {
                                listBox1.Items.Add(lbxItemList[l]);
                                TextBox groupStp = lbxItemList[l].Content as TextBox;

                                try
                                {
                                    // Finds the rows for this question on this page, then joins on
                                    // GROUPOWNERID to collect every row of the same group, members
                                    // included.
                                    DataRow[] groupDr = questionGroupOwnerDt.AsEnumerable()
                                        .Where(r => r.Field<string>("QUESTIONNAME") == groupStp.Text && Convert.ToInt32(r["PAGENUMBER"]) == selectionPageNumber)
                                        .Join(
                                            questionGroupOwnerDt.AsEnumerable(),
                                            r => r.Field<long>("GROUPOWNERID"),
                                            r2 => r2.Field<long>("GROUPOWNERID"),
                                            (r, r2) => r2
                                            ).ToArray();

                                    // Removing an already removed row throws; the empty catch
                                    // below ignores such failures and any lookup errors.
                                    foreach(DataRow dr in groupDr)
                                    {
                                        questionGroupOwnerDt.Rows.Remove(dr);
                                    }
                                }
                                catch (System.Exception) { }
                            }
                        }
                        else
                        {
                            listBox1.Items.Add(ciLbxItemList[l]);
                        }
                    }
                }
            }

            //CharRecSetting Set
            objList = new ArrayList(charRecSettingList);
            // The settings of earlier pages come first in charRecSettingList, so this page's block
            // starts after them; for page 3 with 4 settings on page 1 and 2 on page 2 the offset
            // is 6.
            charRecOffset = 0;
            for (int l = 1; l < selectionPageNumber; l++)
            {
                charRecOffset += charRecSettingList.Where(x => x.PageNumber == l).Count();
            }

            // objList is a snapshot, so scanning it is unaffected by the remove and insert below;
            // each name moves its first matching setting of this page to the next slot of the
            // page's block.
            for (int i = 0; i < categoryNameListSD[selectionPageNumber].Count; i++)
            {
                for (int z = 0; z < objList.Count; z++)
                {
                    CharRecSettingItem charRec = objList[z] as CharRecSettingItem;
                    if (charRec.QuestionName == categoryNameListSD[selectionPageNumber][i].ToString()
                        && charRec.PageNumber == selectionPageNumber)
                    {
                        charRecSettingList.Remove(charRec);
                        charRecSettingList.Insert(charRecOffset, charRec);
                        charRecOffset++;
                        break;
                    }
                }
            }

            if (charRecSettingList.Count > 0)
            {
                // Renumbers the settings after the reorder; skipped when the list is empty.
                reSetCharRecSettingListIndex();
            }

            listBox1.SelectedItems.Clear();
            // Reselecting a recorded group's members and calling SetGroup rebuilds that group at
            // its new position, one group at a time.
            for (int i = 0; i < groupItemList.Count; i++)
            {
                for (int l = 0; l < groupItemList[i].Count; l++)
                {
                    listBox1.SelectedItems.Add(groupItemList[i][l]);
                }

                SetGroup();

                // Clears the selection flags that SetGroup set on the members inside the new
                // group's panel before the next group is built.
                for (int l = 0; l < listBox1.SelectedItems.Count; l++)
                {
                    ListBoxItem lbxItem = (ListBoxItem)listBox1.SelectedItems[l];
                    StackPanel stp = (StackPanel)lbxItem.Content;
                    foreach (CategoryItemListBoxItem ciLbxItem in stp.Children)
                    {
                        ciLbxItem.IsSelected = false;
                    }
                }
                listBox1.SelectedItems.Clear();
            }

            // After all groups are rebuilt, every recorded member is added to the selection again.
            for (int l = 0; l < groupItemList.Count; l++)
            {
                for (int i = 0; i < groupItemList[l].Count; i++)
                {
                    listBox1.SelectedItems.Add(groupItemList[l][i]);
                }
            }

            isEditFlag = true;
        }

        /// <summary>
        /// Removes every group-owner row of the group holding questionName and shifts later groups
        /// on the same page up to close the gap.
        /// </summary>
        private void groupDelete(string questionName)
        {
            // FirstOrDefault gives 0 when no row has this question name, so nothing is changed for
            // an ungrouped question.
            Int64 groupOwnerID = questionGroupOwnerDt.AsEnumerable().Where(r => r.Field<string>("QUESTIONNAME") == questionName).Select(r => r.Field<Int64>("GROUPOWNERID")).FirstOrDefault();

            if (groupOwnerID != 0)
            {
                Int64 pageNumber = questionGroupOwnerDt.AsEnumerable().Where(r => r.Field<string>("QUESTIONNAME") == questionName).Select(r => r.Field<Int64>("PAGENUMBER")).FirstOrDefault();

                DataRow[] deleteGroupRow = questionGroupOwnerDt.AsEnumerable().Where(r => r.Field<Int64>("GROUPOWNERID") == groupOwnerID).ToArray();
                int deleteRowListNumber = 0;
                // All rows of one group carry the same LISTNUMBER, so the value kept from the last
                // removed row is the group's list position.
                foreach (DataRow delGroup in deleteGroupRow)
                {
                    deleteRowListNumber = Convert.ToInt32(delGroup["LISTNUMBER"]);
                    questionGroupOwnerDt.Rows.Remove(delGroup);
                }
                for (int i = 0; i < questionGroupOwnerDt.Rows.Count; i++)
                {
                    if (Convert.ToInt64(questionGroupOwnerDt.Rows[i]["PAGENUMBER"]) == pageNumber)
                    {
                        int groupRowListNumber = Convert.ToInt32(questionGroupOwnerDt.Rows[i]["LISTNUMBER"]);
                        // Example: deleting a 3-row group at LISTNUMBER 2 moves a group at
                        // LISTNUMBER 5 on the same page to 2; rows on other pages are left alone.
                        if (groupRowListNumber > deleteRowListNumber)
                        {
                            questionGroupOwnerDt.Rows[i]["LISTNUMBER"] = groupRowListNumber - deleteGroupRow.Count();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the list box context menu to the entry at auto_selectedIndex and enables the
        /// group or ungroup entry to match the selection; any failure, such as a bad index or cast,
        /// is ignored.
        /// </summary>
        public void SetContextMenu(bool isGroup)
        {
            try
            {
                ListBoxItem selectLbxItem = (ListBoxItem)listBox1.Items[auto_selectedIndex];
                selectLbxItem.ContextMenu = cMenu_ListBox;

                // A group entry can only be ungrouped; a single selection allows neither action;
                // two or more selected entries allow grouping.
                if (isGroup)
                {
                    SetContextMenu(selectLbxItem, ucSheetPage.GroupContextMenuEnum.unSet);
                    return;
                }
                else if (listBox1.SelectedItems.Count <= 1 && !isGroup)
                {
                    SetContextMenu(selectLbxItem, ucSheetPage.GroupContextMenuEnum.allReSet);
                    return;
                }
                else
                {
                    SetContextMenu(selectLbxItem, ucSheetPage.GroupContextMenuEnum.onSet);
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// グループ設定
        /// </summary>
        /// <param name="selectedLbxItem"></param>
        /// <param name="groupContextMenuEnum"></param>
        public void SetContextMenu(ListBoxItem selectedLbxItem, ucSheetPage.GroupContextMenuEnum groupContextMenuEnum)
        {
            // The menu must hold the group-set MenuItem at position 1 and the group-unset MenuItem
            // at position 2.
            MenuItem menuItem_GroupSet = selectedLbxItem.ContextMenu.Items[1] as MenuItem;
            MenuItem menuItem_GroupUnset = selectedLbxItem.ContextMenu.Items[2] as MenuItem;
            switch (groupContextMenuEnum)
            {
                case ucSheetPage.GroupContextMenuEnum.allReSet:
                    menuItem_GroupSet.IsEnabled = false;
                    menuItem_GroupUnset.IsEnabled = false;
                    break;
                case ucSheetPage.GroupContextMenuEnum.unSet:
                    menuItem_GroupSet.IsEnabled = false;
                    menuItem_GroupUnset.IsEnabled = true;
                    break;
                case ucSheetPage.GroupContextMenuEnum.onSet:
                    menuItem_GroupSet.IsEnabled = true;
                    menuItem_GroupUnset.IsEnabled = false;
                    break;
                // Any other value leaves both menu entries as they were.
                default:
                    break;
            }
        }

        /// <summary>
        /// Menu handler for grouping; unlike SetGroup, it catches failures, writes them to a log
        /// and reports them to the user.
        /// </summary>
        public void SetGroupSetting(object sender, RoutedEventArgs e)
        {
            try
            {
                SetGroup();
            }
            catch (System.Exception ex)
            {
                // The log goes into a Log folder under the configured save root, or under the
                // desktop when that setting is missing or the folder does not exist.
                String logDirPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                if ((logDirPath == null) || (System.IO.Directory.Exists(logDirPath) == false))
                {
                    logDirPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDirPath = System.IO.Path.Combine(logDirPath, "Log");
                OutputException.OutputExceptionFile(ex, logDirPath, true);
                ErrorMessageWindow.Show(Window.GetWindow(this),
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "グループ設定に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// グループ設定
        /// </summary>
        public void SetGroup()
        {
            // Calls the grouping logic directly, so exceptions reach the caller; SortListBox
            // relies on this path.
            event_SetGroup(this, EventArgs.Empty);
        }

        /// <summary>
        /// グループ設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void event_SetGroup(object sender, EventArgs e)
        {
            // The new group's id is fetched up front; members get ids counting up from it, and all
            // of them share it as owner id.
            long groupOwnerId = mem_ucSheetPage.GetLastGroupID(true);
            mem_ucSheetPage.QuestionName = null;

            // Grouping needs at least two selected entries; otherwise nothing changes.
            if (listBox1.SelectedItems.Count > 1)
            {
                // A snapshot of the selection is needed because entries are removed from listBox1
                // below, which changes SelectedItems.
                var sectedItems = new ArrayList(listBox1.SelectedItems);

                for (int i = 0; i < listBox1.SelectedItems.Count; i++)
                {
                    TextBox tbx = (listBox1.SelectedItems[i] as ListBoxItem).Content as TextBox;

                    // Duplicate names, compared after trimming, cancel the whole operation before
                    // any collection is touched.
                    for (int z = i + 1; z < listBox1.SelectedItems.Count; z++)
                    {
                        TextBox nextTbx = (listBox1.SelectedItems[z] as ListBoxItem).Content as TextBox;

                        if (tbx.Text.Trim() == nextTbx.Text.Trim())
                        {
                            MessageBox.Show(this, "重複する設問名が存在します。\r\nグループ設定をキャンセルします。",
                            ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                }

                // Holds the members' rectangles in selection order until they are reinserted side
                // by side.
                mem_ucSheetPage.GroupCreateRectList = new List<createRectangle>();
                List<DataRow> displayQuestionSettingDr_removeList = new List<DataRow>();
                List<string> categoryNameList_removeList = new List<string>();

                List<CharRecSettingItem> charRecSettingList_removeList = new List<CharRecSettingItem>();

                event_reSortListBox(this, EventArgs.Empty);
                isEditFlag = true;

                ListBoxItem lbxItem_NewGroup = createGroupListBoxItem();

                StackPanel stpNewGroup = new StackPanel();
                stpNewGroup.HorizontalAlignment = HorizontalAlignment.Stretch;
                stpNewGroup.VerticalAlignment = VerticalAlignment.Stretch;

                // The first selected entry becomes the group's owner; its index is then lowered
                // once for each selected entry that sits before it when removed.
                mem_ucSheetPage.OwnerIndex = listBox1.Items.IndexOf(sectedItems[0]);
                int ownerIndex = mem_ucSheetPage.OwnerIndex;

                for (int i = 0; i < sectedItems.Count; i++)
                {
                    //情報Get
                    ListBoxItem lbxItem = (ListBoxItem)sectedItems[i];
                    int listBoxIndex = listBox1.Items.IndexOf(lbxItem);
                    // Example: with the owner at index 4 and entries at 1 and 2 also selected, the
                    // index ends at 2, where the owner lands once those two are gone.
                    if (listBoxIndex < mem_ucSheetPage.OwnerIndex)
                    {
                        mem_ucSheetPage.OwnerIndex--;
                    }

                    //DisplayQuestionDt
                    DataRow questionDr = displayQuestionSettingDt.AsEnumerable().Where(r => r.Field<String>("設問") == ((TextBox)lbxItem.Content).Text).FirstOrDefault();
                    // A full copy of the question's display row is kept so it can be reinserted at
                    // the group position after the original is removed.
                    DataRow newdr = displayQuestionSettingDt.NewRow();

                    foreach (DataColumn col in displayQuestionSettingDt.Columns)
                    {
                        newdr[col.ColumnName] = questionDr[col.ColumnName];
                    }

                    displayQuestionSettingDr_removeList.Add(newdr);
                    displayQuestionSettingDt.Rows.Remove(questionDr);

                    //Rectangle, list
                    createRectangle cRectangle = mem_ucSheetPage.createRectList[listBoxIndex];

                    mem_ucSheetPage.GroupCreateRectList.Add(cRectangle);
                    mem_ucSheetPage.createRectList.Remove(cRectangle);

                    listBox1.Items.Remove(lbxItem);
                }

                for (int i = 0; i < sectedItems.Count; i++)
                {
                    string questionName = ((sectedItems[i] as ListBoxItem).Content as TextBox).Text;
                    
                    //qustionName
                    if (categoryNameListSD.Count > 0)
                    {
                        // Only names found on this page are stored, so categoryNameList_removeList
                        // can be shorter than the selection; the Count > i checks below handle
                        // that.
                        if (categoryNameListSD[selectionPageNumber].Contains(questionName))
                        {
                            List<string> q_remove = categoryNameListSD[selectionPageNumber];
                            categoryNameList_removeList.Add(questionName);

                            q_remove.Remove(questionName);
                        }
                            
                    }

                    //Char Set
                    if (charRecSettingList.Count > 0)
                    {
                        // Moves the first setting with this question name, from any page, into the
                        // holding list.
                        for (int z = 0; z < charRecSettingList.Count; z++)
                        {
                            if (charRecSettingList[z].QuestionName == questionName)
                            {
                                charRecSettingList_removeList.Add(charRecSettingList[z]);
                                charRecSettingList.Remove(charRecSettingList[z]);
                                break;
                            }
                        }
                    }
                }

                //addListBoxItem
                for (int i = 0; i < sectedItems.Count; i++)
                {
                    ListBoxItem gListBoxItem = (ListBoxItem)sectedItems[i];
                    TextBox gTbx = (TextBox)gListBoxItem.Content;
                    // Gives the entry a new name built from the current time.
                    gListBoxItem.Name = "lbx" + DateTime.Now.ToString("HHmmddfffff");
                    gListBoxItem.IsSelected = true;

                    gListBoxItem.Content = gTbx;

                    mem_ucSheetPage.QuestionName = gTbx.Text;

                    // Each member gets a group-owner row; all rows share the owner id and the
                    // owner's list position.
                    DataRow gDr = questionGroupOwnerDt.NewRow();
                    gDr["GROUPID"] = groupOwnerId + i;
                    gDr["GROUPOWNERID"] = groupOwnerId;
                    gDr["PARENTID"] = parentId;
                    gDr["QUESTIONNAME"] = gTbx.Text;
                    gDr["QUESTIONID"] = mem_ucSheetPage.GetQuestionID(gTbx.Text);
                    gDr["LISTNUMBER"] = mem_ucSheetPage.OwnerIndex;
                    gDr["PAGENUMBER"] = selectionPageNumber;
                    questionGroupOwnerDt.Rows.Add(gDr);

                    mem_ucSheetPage.InsertIndex = mem_ucSheetPage.OwnerIndex + i;

                    // Members after the first go into the group panel now; the owner is placed at
                    // its head after the loop.
                    if (i > 0)
                    {
                        stpNewGroup.Children.Add(gListBoxItem);
                        stpNewGroup.UpdateLayout();
                    }                    

                    if (i < sectedItems.Count)
                    {
                        event_reSortListBox(this, EventArgs.Empty);

                        mem_ucSheetPage.NowIndex = mem_ucSheetPage.InsertIndex;

                        if (categoryNameList_removeList.Count > i)
                        {
                            mem_ucSheetPage.QuestionName = categoryNameList_removeList[i];
                        }

                        // Appends instead of inserting only when the insert position lies past the
                        // end of the list.
                        if (mem_ucSheetPage.createRectList.Count < mem_ucSheetPage.InsertIndex)
                        {
                            mem_ucSheetPage.createRectList.Add(mem_ucSheetPage.GroupCreateRectList[i]);
                        }
                        else
                        {
                            mem_ucSheetPage.createRectList.Insert(mem_ucSheetPage.InsertIndex, mem_ucSheetPage.GroupCreateRectList[i]);
                        }

                        // Removing the name first keeps it from being listed twice once it is
                        // inserted at the group position.
                        if (categoryNameListSD[selectionPageNumber].Contains(mem_ucSheetPage.QuestionName))
                        {
                            categoryNameListSD[selectionPageNumber].Remove(mem_ucSheetPage.QuestionName);
                        }

                        if (mem_ucSheetPage.QuestionName != null)
                        {
                            if (categoryNameListSD[selectionPageNumber].Count < mem_ucSheetPage.InsertIndex)
                            {
                                categoryNameListSD[selectionPageNumber].Add(mem_ucSheetPage.QuestionName);
                            }
                            else
                            {
                                categoryNameListSD[selectionPageNumber].Insert(mem_ucSheetPage.InsertIndex, mem_ucSheetPage.QuestionName);
                            }
                        }

                        // The display table holds every page, so the page's starting row offset is
                        // added to the position within the page.
                        int displayQuestionOffset = GetDisplayTableOffsetSD(selectionPageNumber) + mem_ucSheetPage.InsertIndex;
                        displayQuestionSettingDt.Rows.InsertAt(displayQuestionSettingDr_removeList[i], displayQuestionOffset);

                        //CharRecSetting Set
                        int charRecOffset = mem_ucSheetPage.InsertIndex;
                        // On pages after the first, the offset adds the settings of all earlier
                        // pages.
                        for (int p = 1; p < selectionPageNumber; p++)
                            charRecOffset += charRecSettingList.Where(x => x.PageNumber == p).Count();

                        if (charRecSettingList_removeList.Count > i)
                        {
                            if (charRecSettingList.Count < charRecOffset)
                            {
                                charRecSettingList.Add(charRecSettingList_removeList[i]);
                            }
                            else
                            {
                                charRecSettingList.Insert(charRecOffset, charRecSettingList_removeList[i]);
                            }
                        }

                    }
                }

                // The owner entry goes first in the group panel, so the group shows its members in
                // selection order.
                listBox1.Items.Remove(sectedItems[0] as ListBoxItem);
                (sectedItems[0] as ListBoxItem).IsSelected = true;
                stpNewGroup.Children.Insert(0, sectedItems[0] as ListBoxItem);

                lbxItem_NewGroup.Content = stpNewGroup;
                lbxItem_NewGroup.IsSelected = true;
                lbxItem_NewGroup.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                lbxItem_NewGroup.VerticalContentAlignment = VerticalAlignment.Stretch;

                lbxItem_NewGroup.Margin = new Thickness(5, 5, 5, 5);

                // The group item takes the owner's position in listBox1, or is appended when that
                // index is past the end.
                if (listBox1.Items.Count < mem_ucSheetPage.OwnerIndex)
                {
                    listBox1.Items.Add(lbxItem_NewGroup);
                }
                else
                {
                    listBox1.Items.Insert(mem_ucSheetPage.OwnerIndex, lbxItem_NewGroup);
                }

                // One collapsed placeholder per extra member follows the group item, so a group of
                // three takes three listBox1 indexes, matching the rectangle and name lists;
                // SortListBox skips these placeholders.
                for (int i = 0; i < (stpNewGroup.Children.Count - 1); i++)
                {
                    TextBox dummyTbx = new TextBox();
                    CategoryItemListBoxItem ciLbxItem = new CategoryItemListBoxItem(dummyTbx);

                    int index = mem_ucSheetPage.OwnerIndex + 1;
                    if (listBox1.Items.Count < index)
                    {
                        listBox1.Items.Add(ciLbxItem);
                    }
                    else
                    {
                        listBox1.Items.Insert(index, ciLbxItem);
                    }
                    ciLbxItem.Visibility = Visibility.Collapsed;
                }

                // Renumbers the character-recognition settings after members were moved; skipped
                // when there are none.
                if (charRecSettingList.Count > 0)
                {
                    reSetCharRecSettingListIndex();
                }

                // Each group on this page gets a LISTNUMBER equal to the position of its first
                // row's question name in the page's category list.
                DataTable dt = questionGroupOwnerDt.DefaultView.ToTable(true, new string[] { "GROUPOWNERID", "LISTNUMBER" });
                foreach (DataRow dr in dt.Rows)
                {
                    DataRow[] drArray = questionGroupOwnerDt.AsEnumerable().Where(r => r["GROUPOWNERID"].ToString() == dr["GROUPOWNERID"].ToString()).ToArray();

                    // Rows are fetched by comparing the owner id as text; groups whose first row
                    // is on another page keep their numbers.
                    if (selectionPageNumber == Convert.ToInt32(drArray[0]["PAGENUMBER"]))
                    {
                        // IndexOf gives -1 when the name is not in the page's list, and that value
                        // is stored as it is.
                        int newIndex = categoryNameListSD[selectionPageNumber].IndexOf(drArray[0]["QUESTIONNAME"].ToString());
                        drArray.ToList().ForEach(listNum => listNum["LISTNUMBER"] = newIndex);
                    }
                }

                // Points the selection indexes at the new group so that SetContextMenu(bool) works
                // on the group entry.
                selectAnswerIndex = mem_ucSheetPage.OwnerIndex;
                auto_selectedIndex = mem_ucSheetPage.OwnerIndex;
            }
        }

        /// <summary>
        /// Builds the group container: a light green border marks it, and it takes part in drag and
        /// drop, mouse selection, the right-click menu and key handling like other entries.
        /// </summary>
        private ListBoxItem createGroupListBoxItem()
        {
            ListBoxItem lbxItem_NewGroup = new ListBoxItem();

            lbxItem_NewGroup.BorderBrush = Brushes.LightGreen;
            lbxItem_NewGroup.BorderThickness = new Thickness(2);

            lbxItem_NewGroup.AllowDrop = true;
            lbxItem_NewGroup.VerticalContentAlignment = VerticalAlignment.Stretch;

            lbxItem_NewGroup.MouseMove += new MouseEventHandler(GroupListBoxItem_MouseMove);
            lbxItem_NewGroup.DragEnter += new DragEventHandler(ListBoxItem_DragEnter);
            // The group's MouseUp is wired to the list box's left-button-up preview handler.
            lbxItem_NewGroup.MouseUp += new MouseButtonEventHandler(listBox1_PreviewMouseLeftButtonUp);
            lbxItem_NewGroup.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(listBox1_PreviewMouseLeftButtonDown);

            lbxItem_NewGroup.PreviewMouseRightButtonDown += listBox1_MouseRightButtonDown;
            lbxItem_NewGroup.KeyUp += listBoxItem_KeyUp;

            return lbxItem_NewGroup;
        }
        #endregion
    }
}
