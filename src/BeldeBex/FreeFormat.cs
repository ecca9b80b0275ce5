/*
 * Groups and ungroups question items in listBox1 and keeps several position-indexed stores in step
 * with the list: displayQuestionSettingDt rows, the sheet page's createRectList, the per-page name
 * lists in categoryNameListSD, and charRecSettingList. Grouping pulls the data of each selected
 * item out of every store, then reinserts it at consecutive positions starting from the first
 * selected item's index. The items themselves are replaced by one list item holding a StackPanel,
 * plus collapsed placeholders, so later list positions still match the stores. Ungrouping uses the
 * questionGroupOwnerDt rows that share a GROUPOWNERID to rebuild plain items at the same
 * positions. Other methods load group rows from SQLite, rename a question in each store, find the
 * group that covers auto_selectedIndex, screen imported names, and check a new answer area before
 * an ordering dialog.
 */
#pragma warning disable 1591

namespace BeldeBex
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Media;
    
    
    /// <summary>
    /// FreeFormat
    /// </summary>
    public partial class FreeFormat : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// グループを再配置
        /// </summary>
        /// <param name="groupOwnerID"></param>
        public void reLoadGroupSetting(long groupOwnerID)
        {
            // Grouping needs at least two selected items; with zero or one selected the method
            // does nothing.
            if (this.listBox1.SelectedItems.Count > 1)
            {
                // SelectedItems is copied into a snapshot because items are removed from listBox1
                // in the loop below, which would change the live selection while it is being
                // walked.
                System.Collections.ArrayList lbxItemSelectedList = new System.Collections.ArrayList(this.listBox1.SelectedItems);
                // GroupCreateRectList is replaced with a new list that collects the removed
                // rectangles in snapshot order, so the reinsert loop can read them back by the
                // same index i.
                this.mem_ucSheetPage.GroupCreateRectList = new System.Collections.Generic.List<createRectangle>();
                // These lists hold the removed table rows, names and recognition settings. The
                // rows and names are read back by index i, so their order must follow the
                // snapshot.
                System.Collections.Generic.List<System.Data.DataRow> displayQuestionSettingDataRows = new System.Collections.Generic.List<System.Data.DataRow>();
                System.Collections.Generic.List<string> cateNamelist = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<CharacterRecognitionSettingWindow.CharRecSettingItem> charRecSettingItems = new System.Collections.Generic.List<CharacterRecognitionSettingWindow.CharRecSettingItem>();
                this.event_reSortListBox(this, EventArgs.Empty);
                //content用のcomputedListBoxItemを作る
                ListBoxItem lbx = this.createGroupListBoxItem();

                //じゃあStakckPanelどんなん作ろ
                StackPanel sp = new StackPanel();
                sp.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                sp.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

                //順番の指定はじめー
                this.mem_ucSheetPage.OwnerIndex = this.listBox1.Items.IndexOf(lbxItemSelectedList[0]);

                // First pass: each selected item's data is taken out of every store, and the item
                // is removed from listBox1.
                for (int i = 0; i < lbxItemSelectedList.Count; i++)
                {
                    //リストボックスアイテムの取得
                    ListBoxItem lbxItem = (ListBoxItem)lbxItemSelectedList[i];
                    //インデックス取得
                    int srcListIdx = this.listBox1.Items.IndexOf(lbxItem);
                    //comunted配下のtbxが空の場合はスルー
                    if (lbxItem.Content != null)
                    {
                        //データテーブルの座標
                        System.Data.DataRow oldDr = this.displayQuestionSettingDt.AsEnumerable().Where(r => r.Field<string>("設問") == ((System.Windows.Controls.TextBox)lbxItem.Content).Text).FirstOrDefault();
                        // The row that matches the item text (the first match if names repeat) is
                        // copied column by column into a new detached row. InsertAt places that
                        // row again at the group position later in this method.
                        System.Data.DataRow newDr = this.displayQuestionSettingDt.NewRow();
                        foreach (System.Data.DataColumn col in this.displayQuestionSettingDt.Columns)
                        {
                            newDr[col.ColumnName] = oldDr[col.ColumnName];
                        }
                        displayQuestionSettingDataRows.Add(newDr);
                        // Removing the old row shrinks the table, so the page offsets used for
                        // reinsertion refer only to the rows that remain.
                        this.displayQuestionSettingDt.Rows.Remove(oldDr);

                        //createRectangleの移し替え
                        if (this.mem_ucSheetPage.createRectList.Count > 0)
                        {
                            // Rectangles are looked up by list position, so createRectList must be
                            // in the same order as listBox1.
                            createRectangle cr = this.mem_ucSheetPage.createRectList[srcListIdx];
                            this.mem_ucSheetPage.GroupCreateRectList.Add(cr);
                            this.mem_ucSheetPage.createRectList.Remove(cr);
                        }

                        //categoryNameListの取得(削除)
                        if (this.categoryNameListSD.Count > 0)
                        {
                            // categoryNameListSD is keyed by the 1-based page number. The name is
                            // removed by value, and List.Remove drops only the first equal entry.
                            System.Collections.Generic.List<string> crnl = categoryNameListSD[this.selectionPageNumber];
                            string cat = ((System.Windows.Controls.TextBox)lbxItem.Content).Text;
                            cateNamelist.Add(cat);
                            crnl.Remove(cat);
                        }

                        // Removing the item shifts every later item up by one, which keeps the
                        // srcListIdx of later items in step with the shortened createRectList.
                        this.listBox1.Items.Remove(lbxItem);

                    }
                }

                //CharacterRecognitionSettingWindowのリスト修正
                for (int i = 0; i < lbxItemSelectedList.Count; i++)
                {
                    // For each selected item, the first recognition setting with the same question
                    // name is moved out. The break stops the search, so at most one setting is
                    // moved per item.
                    for (int j = 0; j < this.charRecSettingList.Count; j++)
                    {
                        if (this.charRecSettingList[j].QuestionName == ((System.Windows.Controls.TextBox)(lbxItemSelectedList[i] as ListBoxItem).Content).Text)
                        {
                            charRecSettingItems.Add(this.charRecSettingList[j]);
                            this.charRecSettingList.Remove(this.charRecSettingList[j]);
                            break;
                        }
                    }
                }

                // Second pass: member i goes back at OwnerIndex + i in every store, so the group
                // ends up contiguous. For example, OwnerIndex 2 with three members gives positions
                // 2, 3 and 4.
                for (int i = 0; i < lbxItemSelectedList.Count; i++)
                {
                    ListBoxItem lbxItem = (ListBoxItem)lbxItemSelectedList[i];
                    System.Windows.Controls.TextBox tbx = (System.Windows.Controls.TextBox)lbxItem.Content;
                    // The item name is built from the current time in the format hour, minute, day
                    // and fractional seconds.
                    lbxItem.Name = "lbx" + DateTime.Now.ToString("HHmmddfffff");
                    lbxItem.IsSelected = true;
                    lbxItem.Content = tbx;

                    //挿入場所の取得
                    this.mem_ucSheetPage.InsertIndex = this.mem_ucSheetPage.OwnerIndex + i;
                    // Members after the first are added to the StackPanel here; the first is
                    // placed at child 0 after the loop.
                    if (i > 0)
                    {
                        sp.Children.Add(lbxItem);
                    }


                    if (i < lbxItemSelectedList.Count)
                    {
                        this.event_reSortListBox(this, EventArgs.Empty);

                        //ここで挿入するindex
                        this.mem_ucSheetPage.NowIndex = this.mem_ucSheetPage.InsertIndex;

                        // cateNamelist is read by position, so it must hold one name per snapshot
                        // entry in snapshot order.
                        this.mem_ucSheetPage.QuestionName = cateNamelist[i];

                        //createRectの移し替え
                        if (this.mem_ucSheetPage.createRectList.Count > 0)
                        {
                            // While createRectList still has entries, the rectangle is inserted at
                            // the member's position. If every rectangle belonged to the group, the
                            // list is empty, and the else branch appends instead.
                            this.mem_ucSheetPage.createRectList.Insert(this.mem_ucSheetPage.InsertIndex, this.mem_ucSheetPage.GroupCreateRectList[i]);
                        }
                        else if (this.mem_ucSheetPage.GroupCreateRectList.Count > 0)
                        {
                            this.mem_ucSheetPage.createRectList.Add(this.mem_ucSheetPage.GroupCreateRectList[i]);
                        }

                        //categoryNameListの移し替え
                        this.categoryNameListSD[this.selectionPageNumber].Insert(this.mem_ucSheetPage.InsertIndex, this.mem_ucSheetPage.QuestionName);


                        //DataRowのコピー
                        int targetIndex = this.GetDisplayTableOffsetSD(this.selectionPageNumber) + this.mem_ucSheetPage.InsertIndex;
                        // displayQuestionSettingDt holds the rows of all pages, so the page offset
                        // is added to the position. For example, an offset of 10 and an
                        // InsertIndex of 3 give row 13.
                        this.displayQuestionSettingDt.Rows.InsertAt(displayQuestionSettingDataRows[i], targetIndex);

                        // The position starts as an index within the current page; the loop below
                        // turns it into an index across pages.
                        int csrlWIdx = this.mem_ucSheetPage.InsertIndex;
                        if (this.selectionPageNumber != 1)
                        {
                            // The recognition list runs across pages, so on pages after the first,
                            // the name counts of all earlier pages are added. For example, page 2 with
                            // 5 names on page 1 and InsertIndex 3 gives 8.
                            for (int p = 1; p < this.selectionPageNumber; p++)
                            {
                                csrlWIdx += categoryNameListSD[p].Count;
                            }
                        }

                        //CharacterRecognitionSettingWindowのリスト修正
                        if (charRecSettingItems.Count > 0)
                        {
                            // The setting is found by this item's own text rather than by i,
                            // because charRecSettingItems was filled in setting-list order, not
                            // snapshot order.
                            CharacterRecognitionSettingWindow.CharRecSettingItem csrli = charRecSettingItems.AsEnumerable().Where(r => r.QuestionName == tbx.Text).FirstOrDefault();
                            if (csrli != null)
                            {
                                // List.Insert accepts an index up to Count and throws beyond it,
                                // so a larger index appends the setting instead.
                                if (csrlWIdx > this.charRecSettingList.Count)
                                {
                                    this.charRecSettingList.Add(csrli);
                                }
                                else
                                {
                                    this.charRecSettingList.Insert(csrlWIdx, csrli);
                                }
                                
                            }
                        }
                    }

                }


                (lbxItemSelectedList[0] as ListBoxItem).IsSelected = true;
                // The first snapshot item becomes child 0 of the panel; event_UnSetGroup reads
                // that child to find the group's question name.
                sp.Children.Insert(0, (lbxItemSelectedList[0] as ListBoxItem));
                lbx.Content = sp;
                lbx.IsSelected = true;
                lbx.VerticalContentAlignment = VerticalAlignment.Stretch;
                lbx.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                lbx.Margin = new System.Windows.Thickness(5, 5, 5, 5);
                // The group item takes the owner position that the removed members vacated.
                this.listBox1.Items.Insert(this.mem_ucSheetPage.OwnerIndex, lbx);

                // One collapsed placeholder is inserted for each member after the first. An
                // n-member group then still fills n positions, so the items after it keep the
                // indexes the stores use.
                for (int i = 0; i < sp.Children.Count-1; i++)
                {
                    TextBox tbx = new System.Windows.Controls.TextBox();
                    CategoryItemListBoxItem lbxComputedItem = new CategoryItemListBoxItem(tbx);
                    lbxComputedItem.Visibility = Visibility.Collapsed;
                    int insertIndex = this.mem_ucSheetPage.OwnerIndex+1;
                    this.listBox1.Items.Insert(insertIndex, lbxComputedItem);


                }
                if (this.charRecSettingList.Count > 0)
                {
                    // The TargetIndex values are renumbered because settings have been removed and
                    // inserted above.
                    this.reSetCharRecSettingListIndex();
                }
            }

        }

        /// <summary>
        /// Renumbers TargetIndex from 0 within each run of settings with the same PageNumber,
        /// restarting at 0 when the page changes. For example, pages 1,1,2,2,2 get 0,1,0,1,2. A
        /// page that appears again after another page starts over at 0.
        /// </summary>
        public void reSetCharRecSettingListIndex()
        {
            if (this.charRecSettingList.Count > 0)
            {
                // The counter is seeded with the first entry's page so that the first entry gets 0
                // without a reset.
                long cPage = this.charRecSettingList[0].PageNumber;
                long tIndex = 0;

                for (int i = 0; i < this.charRecSettingList.Count; i++)
                {
                    //これまでに設定しているページ数との違いを判定
                    if (this.charRecSettingList[i].PageNumber != cPage)
                    {
                        cPage = this.charRecSettingList[i].PageNumber;
                        //0リセット
                        tIndex = 0;
                    }

                    //indexを代入
                    this.charRecSettingList[i].TargetIndex = tIndex;

                    //代入したので、インクリメント（ページが異なるか最後まで回し終わるまで）
                    tIndex++;
                }
            }
        }


        /// <summary>
        /// グループ設定の解除（一つ削除）
        /// </summary>
        public void UnSetGroupSetting(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any exception from ungrouping is logged and reported here instead of propagating to
            // the WPF event caller.
            try
            {
                this.UnSetGroup();
            }
            catch (Exception ex)
            {
                string rootPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // The log goes under the configured root folder, or under the desktop when the
                // setting is missing or the folder does not exist.
                if ((rootPath == null) || (!System.IO.Directory.Exists(rootPath)))
                {
                    rootPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }

                rootPath = System.IO.Path.Combine(rootPath, "Log");
                Core.OutputException.OutputExceptionFile(ex, rootPath, true);

                // The message text is shown alongside the full exception text in the error window.
                Core.Forms.ErrorMessageWindow.Show(System.Windows.Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "グループ解除に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// グループ設定の解除（一つ削除）
        /// </summary>
        public void UnSetGroup()
        {
            // Passes this window as the sender with empty arguments, so ungrouping works the same
            // from code as from a click.
            event_UnSetGroup(this, EventArgs.Empty);
        }

        /// <summary>
        /// グループ設定の解除（全て削除）
        /// </summary>
        public void UnSetGroupAll()
        {
            // Removes every group row of the current page, reloads the list from the page's names
            // so that no groups remain, and marks items that have recognition settings.
            if (this.questionGroupOwnerDt != null)
            {
                // ページ番号が同一なら
                System.Collections.Generic.List<int> resultRows = (from x in this.questionGroupOwnerDt.AsEnumerable()
                              where x["PAGENUMBER"].ToString() == this.selectionPageNumber.ToString()
                              orderby this.questionGroupOwnerDt.Rows.IndexOf(x) descending
                              select this.questionGroupOwnerDt.Rows.IndexOf(x)).ToList();

                // resultRowsがNullでも0でもなければ
                if ((resultRows != null) && (resultRows.Any()))
                {
                    foreach (int rowIndex in resultRows)
                    {
                        this.questionGroupOwnerDt.Rows[rowIndex].Delete();
                    }
                }

                // AcceptChanges commits the deletions, removing rows that are still marked Deleted
                // from the table.
                this.questionGroupOwnerDt.AcceptChanges();
            }

            if (this.saveDisplayQuestionSettingDt != null)
            {
                this.saveDisplayQuestionSettingDt.Clear();
            }

            // mem_ucSheetPageList is zero-based, while selectionPageNumber starts at 1.
            ucSheetPage targetSheet = this.mem_ucSheetPageList[this.selectionPageNumber - 1];
            if (targetSheet.GroupCreateRectList != null)
            {
                targetSheet.GroupCreateRectList.Clear();
            }
            // The list is rebuilt from scratch, one plain item per name on the page, which drops
            // group items and placeholders alike.
            this.listBox1.Items.Clear();

            //カテゴリー項目の読み込み
            System.Collections.Generic.List<string> categoryPageNameList = this.categoryNameListSD[this.selectionPageNumber];
            foreach (string categoryPageName in categoryPageNameList)
            {
                this.setLbxListToCategoryItemListBoxItem(categoryPageName);
            }

            // An item gets a MediumPurple border when a setting on this page has a recognition
            // type other than None and a TargetIndex equal to the item's position. The cast
            // expects every item to be a CategoryItemListBoxItem.
            for (int i = 0; i < this.listBox1.Items.Count; i++)
            {
                foreach (CharacterRecognitionSettingWindow.CharRecSettingItem p in charRecSettingList)
                {
                    if (p.CharacterRecognitionType != Core.CharacterRecognition.CharacterRecognitionTypeEnum.None && p.PageNumber == this.selectionPageNumber && p.TargetIndex == i)
                    {
                        CategoryItemListBoxItem lbx = (CategoryItemListBoxItem)this.listBox1.Items[i];
                        lbx.BorderBrush = System.Windows.Media.Brushes.MediumPurple;
                    }
                }
            }

        }


        /// <summary>
        /// Ungroups the selected group item, which must hold a StackPanel whose child 0 carries the
        /// group's first question name.
        /// </summary>
        public void event_UnSetGroup(object sender, EventArgs e)
        {
            string questionName = "";
            CategoryItemListBoxItem SGlbx = ((this.listBox1.SelectedItems[0] as ListBoxItem).Content as StackPanel).Children[0] as CategoryItemListBoxItem;
            System.Windows.Controls.TextBox SGtbx = SGlbx.Content as System.Windows.Controls.TextBox;
            questionName = SGtbx.Text;

            // The owner id comes from the first row with that name. If no row has the name,
            // FirstOrDefault yields 0, and the next query looks for rows whose owner id is 0.
            long groupOwnerID = (from r in this.questionGroupOwnerDt.AsEnumerable()
                                 where r.Field<string>("QUESTIONNAME") == questionName
                                 select r.Field<long>("GROUPOWNERID")).FirstOrDefault();

            System.Data.DataRow[] targetRows = (from r in this.questionGroupOwnerDt.AsEnumerable()
                                       where r.Field<long>("GROUPOWNERID") == groupOwnerID
                                       select r).ToArray();
            if (targetRows.Length > 0)
            {
                isEditFlag = true;
                // LISTNUMBER of the group's first row is the list position of the group item.
                auto_selectedIndex = Convert.ToInt32(targetRows[0]["LISTNUMBER"]);
                System.Collections.ArrayList lbxItemSelectedList = new System.Collections.ArrayList(this.listBox1.SelectedItems);
                this.reAddCategoryItem = new System.Collections.Generic.List<CategoryItemListBoxItem>();
                StackPanel sp = (lbxItemSelectedList[0] as ListBoxItem).Content as StackPanel;

                for (int i = 0; i < sp.Children.Count; i++)
                {
                    this.reAddCategoryItem.Add((CategoryItemListBoxItem)sp.Children[i]);
                }

                // An n-member group occupies positions auto_selectedIndex through
                // auto_selectedIndex + n - 1. Placeholders are removed from the highest index
                // down, so no removal shifts another. For example, position 4 with 3 members
                // removes 6, then 5, then the group item at 4.
                int lastGroupIndex = auto_selectedIndex + (sp.Children.Count - 1);
                for (int i = lastGroupIndex; i > auto_selectedIndex; i--)
                {
                    this.listBox1.Items.RemoveAt(i);

                }
                this.listBox1.Items.RemoveAt(auto_selectedIndex);

                // Each member is rebuilt as a new item with a copy of its text and the same
                // handlers as other list items, then inserted at the group position plus its
                // offset. This restores one plain item per position.
                for (int i = 0; i < this.reAddCategoryItem.Count; i++)
                {
                    this.listBox1.Items.Remove(this.reAddCategoryItem[i]);
                    string txt = (this.reAddCategoryItem[i].Content as System.Windows.Controls.TextBox).Text;
                    System.Windows.Controls.TextBox tbx = new System.Windows.Controls.TextBox();
                    tbx.Text = txt;
                    tbx.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    tbx.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    tbx.Margin = new System.Windows.Thickness(2);
                    tbx.BorderThickness = new System.Windows.Thickness(0);
                    // On load, the text box selects all of its text so typing replaces the name.
                    tbx.Loaded += (sender1, e1) => (sender1 as System.Windows.Controls.TextBox).SelectAll();
                    tbx.TextChanged += this.tbx_TextChanged;
                    tbx.KeyDown += this.tbxSettingName_KeyDown;
                    CategoryItemListBoxItem lbxComputedItem = new CategoryItemListBoxItem(tbx);
                    lbxComputedItem.Margin = new System.Windows.Thickness(2);
                    lbxComputedItem.AllowDrop = true;
                    lbxComputedItem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    lbxComputedItem.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    lbxComputedItem.BorderBrush = System.Windows.Media.Brushes.LightGreen;
                    lbxComputedItem.BorderThickness = new System.Windows.Thickness(2);
                    lbxComputedItem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                    lbxComputedItem.Height = 30;
                    lbxComputedItem.MouseMove += this.ListBoxItem_MouseMove;
                    lbxComputedItem.DragEnter += this.ListBoxItem_DragEnter;
                    lbxComputedItem.Content = tbx;
                    lbxComputedItem.MouseUp += this.listBox1_PreviewMouseLeftButtonUp;
                    lbxComputedItem.PreviewMouseLeftButtonDown += this.listBox1_PreviewMouseLeftButtonDown;
                    lbxComputedItem.PreviewMouseRightButtonDown += this.listBox1_MouseRightButtonDown;
                    lbxComputedItem.KeyDown += this.listBoxItem_KeyDown;
                    lbxComputedItem.KeyUp += this.listBoxItem_KeyUp;

                    //今回の場合は(auto_selectedIndex)をいれる
                    int insertIndex = auto_selectedIndex + i;
                    this.listBox1.Items.Insert(insertIndex, lbxComputedItem);
                }
                // The group's rows are dropped only after the list has been rebuilt, using the
                // array captured before the changes.
                foreach (System.Data.DataRow dr in targetRows)
                {
                    this.questionGroupOwnerDt.Rows.Remove(dr);
                }
                // Group mode on the sheet page is cleared and its group rectangles reset before
                // the selection is cleared and the tab view refreshed.
                this.mem_ucSheetPage._inGroup = false;
                this.mem_ucSheetPage.AllResetGroupTangle();
                this.listBox1.SelectedIndex = -1;
                auto_selectedIndex = -1;
                this.changeSelectionTabItem();
            }
        }

        /// <summary>
        /// Outside group mode, selects the list item at auto_selectedIndex. In group mode, the
        /// sheet page selects by the same index instead, and the flag is turned off when readCount
        /// is positive or the SectionRec tab is active.
        /// </summary>
        public void CharacterRecognitionSettingWindowSelectListBoxItem(bool isFrameClick, Rect tmpRect)
        {

            if (this.mem_ucSheetPage._inGroup == false)
            {
                this.selectListBoxItem((ListBoxItem)this.listBox1.Items[auto_selectedIndex], isFrameClick);
            }
            else
            {
                bool REFlag = true;
                if (this.readCount > 0 || nowSelectedFrameLessWizrd == Definition.Enums.FreeFormatTabEnum.SectionRec)
                {
                    REFlag = false;
                }
                this.mem_ucSheetPage.selectRectangleForRectangleList(FreeFormat.auto_selectedIndex ,REFlag, isFrameClick, this.GetMarkQuestionCount());
            }
        }

        /// <summary>
        /// Copies the stored group rows for parentID into questionGroupOwnerDt, giving them new
        /// consecutive GROUPIDs and sets the edit flag even when no rows are found.
        /// </summary>
        public void setQuestionTableOwnerDt(DigiRakuFreeFormatIF.IF freeFormatIF, long parentID)
        {
            using (CommonXDAO.Question qDao = new CommonXDAO.Question(this.ConnStringScannedData, Core.BaseDAO.DBType.SQLite))
            {
                System.Data.DataTable dt = qDao.GetQUESTIONTABLEGROUPOWNER(parentID.ToString());

                int gOwnerId = -1;
                //問題がデータベースにあれば読む
                if (dt.Rows.Count > 0)
                {
                    int pLItem = -1;
                    int pPage = -1;
                    // New ids continue from the sheet page's last group id, with one id per loaded
                    // row.
                    long newGownId = this.mem_ucSheetPage.GetLastGroupID(false);
                    long LoopCount = 0;
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        System.Data.DataRow nR = this.questionGroupOwnerDt.NewRow();
                        nR["GROUPID"] = newGownId + LoopCount;
                        if (gOwnerId == -1)
                        {
                            gOwnerId = int.Parse(nR["GROUPID"].ToString());
                        }
                        else
                        {
                            // A new owner starts whenever LISTNUMBER or PAGENUMBER differs from
                            // the previous row, so each run of adjacent rows shares the GROUPID of
                            // its first row. For example, starting at 10, rows at (list 2, page
                            // 1), (2, 1), (5, 1) get owners 10, 10 and 12.
                            if (pLItem != int.Parse(r["LISTNUMBER"].ToString()) || pPage != int.Parse(r["PAGENUMBER"].ToString()))
                            {
                                gOwnerId = int.Parse(nR["GROUPID"].ToString());
                            }
                        }
                        string qName = r["QUESTIONNAME"].ToString();
                        nR["GROUPOWNERID"] = gOwnerId;
                        nR["PARENTID"] = this.parentId;
                        nR["QUESTIONNAME"] = qName;
                        nR["QUESTIONID"] = this.mem_ucSheetPage.GetQuestionID(qName);
                        nR["LISTNUMBER"] = r["LISTNUMBER"];
                        nR["PAGENUMBER"] = r["PAGENUMBER"];
                        this.questionGroupOwnerDt.Rows.Add(nR);
                        pLItem = int.Parse(nR["LISTNUMBER"].ToString());
                        pPage = int.Parse(nR["PAGENUMBER"].ToString());
                        LoopCount++;
                    }
                }
            }

            // 編集フラグを起動する
            isEditFlag = true;
        }

        /// <summary>
        /// 設問名の変更内容保存
        /// </summary>
        /// <param name="newQuestinName">新しい設問名</param>
        /// <param name="oldQuestionName">元の設問名</param>
        /// <param name="sheetIndex">シートページ番号</param>
        /// <param name="lIndx">リスト内の位置</param>
        public void importChangeQuestionName(string newQuestinName, string oldQuestionName, int sheetIndex, int lIndx)
        {
            //DisplayQuestionSettingDtの更新
            int displayTableOffsetSD = this.GetDisplayTableOffsetSD(sheetIndex);
            // The row index is the page's offset in displayQuestionSettingDt plus the position
            // within the page.
            int targetIndex = displayTableOffsetSD + lIndx;
            this.displayQuestionSettingDt.Rows[targetIndex]["設問"] = newQuestinName;

            //charRecSettingListの更新
            foreach (CharacterRecognitionSettingWindow.CharRecSettingItem csrlItem in this.charRecSettingList)
            {
                // Only the first setting on that page with the old name is renamed.
                if (csrlItem.PageNumber == sheetIndex && csrlItem.QuestionName == oldQuestionName)
                {
                    csrlItem.QuestionName = newQuestinName;
                    break;
                }
            }

            //questionGroupOwnerDtの更新
            if (this.questionGroupOwnerDt.Rows.Count > 0)
            {
                // Group rows are renamed only when they exist and the list position lies within
                // the group found for the old name.
                System.Data.DataRow[] groupDrs = (from r in this.questionGroupOwnerDt.AsEnumerable()
                                      where r.Field<string>("QUESTIONNAME") == oldQuestionName
                                      select r).ToArray();

                //該当データがだったら続行
                if (groupDrs.Count() > 0)
                {
                    //仮に同じ問題が全部ドインデックスにあるか調べる
                    long count = (from r in this.questionGroupOwnerDt.AsEnumerable()
                                  where r.Field<long>("LISTNUMBER") == groupDrs[0].Field<long>("LISTNUMBER")
                                  select r).Count();
                    // The group spans from its LISTNUMBER for as many rows as share that number.
                    // For example, LISTNUMBER 3 with 2 rows gives 5, so a position of 4 is renamed
                    // and 6 is not.
                    long lastIndex = groupDrs[0].Field<long>("LISTNUMBER") + count;
                    if (lastIndex > lIndx)
                    {
                        foreach (System.Data.DataRow dr in groupDrs)
                        {
                            // The row at the same index in the sheet page's own group table is
                            // renamed, alongside the window's row.
                            int index = this.mem_ucSheetPage.questionGroupOwnerDt.Rows.IndexOf(dr);
                            this.mem_ucSheetPage.questionGroupOwnerDt.Rows[index]["QUESTIONNAME"] = newQuestinName;
                            dr["QUESTIONNAME"] = newQuestinName;
                        }
                    }

                }

            }

        }


        /// <summary>
        /// global変数からData.Rowを絞り込み
        /// </summary>
        /// <param name="questionName"></param>
        /// <returns></returns>
        public System.Data.DataRow getSelectGroupRow(string questionName)
        {
            // Returns the first row of the group containing auto_selectedIndex, or null when no
            // row has the name or no span contains it.
            System.Data.DataRow[] targetRows = (from r in this.questionGroupOwnerDt.AsEnumerable()
                                  where r.Field<string>("QUESTIONNAME") == questionName
                                  select r).ToArray();

            if (targetRows.Length != 0)
            {
                foreach (System.Data.DataRow r in targetRows)
                {
                    // A group's span runs from its LISTNUMBER across one position per row sharing
                    // that number. For example, 4 with 3 rows covers positions 4 to 6.
                    int startNumber = Convert.ToInt32(r["LISTNUMBER"]);
                    System.Data.DataRow[] gR = (from r1 in this.questionGroupOwnerDt.AsEnumerable()
                                                where Convert.ToInt32(r1["LISTNUMBER"]) == startNumber
                                                select r1).ToArray();
                    int lastNumber = Convert.ToInt32(r["LISTNUMBER"]) + (gR.Length - 1);

                    if (auto_selectedIndex >= startNumber && auto_selectedIndex <= lastNumber)
                    {
                        return gR[0];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same span search as getSelectGroupRow, but returns all rows of the matching group, or
        /// null.
        /// </summary>
        public System.Data.DataRow[] getGroupRows(string questionName)
        {
            System.Data.DataRow[] targetRows = (from r in this.questionGroupOwnerDt.AsEnumerable()
                                                where r.Field<string>("QUESTIONNAME") == questionName
                                                select r).ToArray();

            if (targetRows.Length != 0)
            {
                foreach (System.Data.DataRow r in targetRows)
                {
                    int startNumber = Convert.ToInt32(r["LISTNUMBER"]);
                    System.Data.DataRow[] gR = (from r1 in this.questionGroupOwnerDt.AsEnumerable()
                                                where Convert.ToInt32(r1["LISTNUMBER"]) == startNumber
                                                select r1).ToArray();
                    int lastNumber = Convert.ToInt32(r["LISTNUMBER"]) + (gR.Length - 1);

                    if (auto_selectedIndex >= startNumber && auto_selectedIndex <= lastNumber)
                    {
                        return gR;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Pairs each page's names, in page order, with consecutive import rows and returns the 設問名
        /// values that are blank or contain special characters.
        /// </summary>
        public System.Collections.Generic.List<string> checkNotUseString(ImporterUI.ImportFileWindow window)
        {
            System.Collections.Generic.List<string> notUseList = new System.Collections.Generic.List<string>();
            //iはshhetページ位置,dtRowはimportの行位置
            int shtPageIndex = 0;
            // dtRowIndex marks the end of the current page's range of import rows. For example,
            // pages with 3 and 2 names map to rows 0 to 2 and then 3 to 4.
            int dtRowIndex = 0;
            for (int i = 0; i < this.sheetPageCount; i++)
            {
                //指定ページの問題一覧
                System.Collections.Generic.List<string> qNameList = this.categoryNameListSD[i + 1];
                int tmpQNameCount = qNameList.Count();
                dtRowIndex += tmpQNameCount;
                // When the range would pass the last import row, it is capped at the row count, so
                // the loop stops at the final row.
                if (dtRowIndex > window.importDt.Rows.Count - 1)
                {
                    //handling arrays outbound
                    dtRowIndex = window.importDt.Rows.Count;
                }
                
                
                //framelessの処理でNameがなくなったら全てスルーされてインデックス違反になる
                int ckIndx = 0;
                for (int j = shtPageIndex; j < dtRowIndex; j++)
                {
                    //指定行の問題文
                    string qName = qNameList[ckIndx];
                    //Excelの問題文
                    string excelName = window.importDt.Rows[j].Field<string>("設問名");
                    //指定行の問題文が特殊文字使ってたらキャンセル
                    if (Core.SpecialCharacterChecker.ExistSpecialCharacter(excelName))
                    {
                        // Names with special characters and blank names are both collected, and
                        // the caller receives only these values.
                        notUseList.Add(excelName);
                    }
                    else if (excelName.Trim() == "")
                    {
                        notUseList.Add(excelName);
                    }
                    ckIndx++;
                }
                shtPageIndex += tmpQNameCount;
            }
            return notUseList;
        }

        /// <summary>
        /// Returns the first setting that matches the name, TargetIndex and page, or null when none
        /// does.
        /// </summary>
        private CharacterRecognitionSettingWindow.CharRecSettingItem getCharRecSettingItem(string oldTxt, int tIdx, int pageNumber)
        {
            return charRecSettingList.AsEnumerable().Where(item => item.QuestionName == oldTxt && item.TargetIndex == tIdx && item.PageNumber == pageNumber).FirstOrDefault();
        }

        /// <summary>
        /// Checks the selected rectangle on the current page as a new answer area, then lets the
        /// user choose an order, and applies the area only if the dialog is confirmed.
        /// </summary>
        public void event_SortAndSearch(object sender, EventArgs e)
        {
            try
            {
                System.Collections.Generic.List<createRectangle> createRectangleList = this.createRectListSD[this.selectionPageNumber];
                createRectangle tmpRect = createRectangleList[FreeFormat.auto_selectedIndex];
                System.Windows.Rect newAnserErea = this.mem_ucSheetPage.RectangleToRect(tmpRect.tmpRect);

                // シートページ上で（×）認識結果に ALERT(msgstr2) を表示して処理を終止
                double maxScale = this.getSheetPageAnswerAreaMaxScale();
                // The area must contain an answer field at the page's maximum scale; otherwise a
                // warning is shown and nothing changes.
                if (!this.mem_ucSheetPage.checkExistsAnserErea(newAnserErea, maxScale))
                {
                    System.Windows.Forms.MessageBox.Show("範囲内には解答欄が見つかりません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }
                else
                {
                    // The new area is checked against every other rectangle on the page, skipping
                    // its own entry. WPF Rect.IntersectsWith also counts touching edges as
                    // overlap.
                    for (int i = 0; i < createRectangleList.Count; i++)
                    {
                        if (i == FreeFormat.auto_selectedIndex)
                        {
                            continue;
                        }
                        else
                        {
                            createRectangle tmpRect2 = createRectangleList[i];
                            System.Windows.Rect oldAnserErea = this.mem_ucSheetPage.RectangleToRect(tmpRect2.tmpRect);

                            // シートページ上で（×）認識結果に ALERT ( msgstr3 ) を表示して処理を継続
                            if (newAnserErea.IntersectsWith(oldAnserErea))
                            {
                                System.Windows.Forms.MessageBox.Show("設定済みの添削解答欄が範囲内に含まれています。\r\n" +
                        "範囲内には設定済みの添削解答欄が含まれないようにしてください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                                return;
                            }
                        }
                    }
                }
                //解答欄に認識欄が見つかった時で認識欄に被らなかったらここまで来る

                SortAreaWindow w = new SortAreaWindow(true);
                w.Owner = this;
                w.Icon = this.Icon;
                w.Title = "添削解答欄設定";
                // ShowDialog returns true only when the dialog reports success, so closing or
                // cancelling leaves the settings as they were.
                bool? result = w.ShowDialog();

                if (result == true)
                {
                    // The existing question setting is deleted before the new area is applied with
                    // the chosen order.
                    this.deleatQuestionSetting();
                    this.mem_ucSheetPage.manualSetAnserErea(newAnserErea, w.SelectedAreaOrder, maxScale);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under the configured root folder, or the desktop as a
                // fallback, and then shown in the error window.
                string rootPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if ((rootPath == null) || (!System.IO.Directory.Exists(rootPath)))
                {
                    rootPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }

                rootPath = System.IO.Path.Combine(rootPath, "Log");

                Core.OutputException.OutputExceptionFile(ex, rootPath, true);

                Core.Forms.ErrorMessageWindow.Show(System.Windows.Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "添削解答欄設定に失敗しました。" , ex.ToString());
            }
        }

    }
}
