/*
 * Handles drag-and-drop moves in the main window's data tree, plus menu and setup handlers for the
 * attendance-management layout. While a drag runs, OnRendering is hooked to
 * CompositionTarget.Rendering. It moves the drag ghost at most every 10 ms and unhooks itself once
 * the left button is up. On drop, treeViewItem_Drop checks the target with IsDropRefused, which
 * uses a child-to-parent map built from the key table. It then moves the item in both the bound
 * collection and the stored data units, rebuilds the tree from dataunitEntity, and restores
 * expansion and selection from a clone taken before the rebuild. The remaining handlers open
 * dialogs and, on a confirmed result, reload settings, tree data or attendance panels, which share
 * testDataList, dataunitEntity and selectDataUnitID_Year.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO;
using System.Data;
using System.Reflection;
using System.Xml.Linq;

using System.Linq;


using System.Xml.Serialization;


using DrawingPoint = System.Drawing.Point;
using Microsoft.Win32;

using NamelistUI;
using Core;
using Definition;
using CommonWpfUI;
using DigiRakuUI;
using DataunitIF;
using QuestionSettingUI;
using ImporterUI;
using CommonReaderUI;
using ReadSheetSorter;
using QuestionSettingIF;
using LicenseUI;
using CustomSettingUI;





namespace MarkKun3
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	/// 


	public partial class MainWindow : Window
	{
		/// <summary>
		/// Walks the realized rows of one tree level in order and selects the first item whose
		/// bottom edge lies below the drop point. Expanded items are searched first, so a deeper
		/// row wins over its parent. parentPos is the parent row's bottom in ucTvData coordinates;
		/// at the top level it stays -1, which skips the distance test. Returns true once something
		/// is selected so every caller up the recursion stops scanning.
		/// </summary>
		protected virtual bool SelectedItem(ObservableCollection<TestData> items, Point dropPos, TreeViewItem parentItem, double parentPos = -1)
    	{
    	    for (int i = 0; i < items.Count; i++)
    	    {
    	        TreeViewItem item;
    	        if (parentItem == null)
    	        {
    	            // The top level takes containers from the TreeView itself, while nested levels
    	            // need the parent TreeViewItem's own generator. A row without a generated
    	            // container yields null and is skipped.
    	            item = ucTvData.tvData.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
    	        }
				else{
					item = parentItem.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
				}
    	        if (item != null)
    	        {
    	            // Converts the row's bottom-left corner through screen space into ucTvData
    	            // coordinates so it compares directly with dropPos.
    	            Point itemPos = ucTvData.PointFromScreen(item.PointToScreen(new Point(0, item.ActualHeight)));
    	            double curH = item.Height;
					TestData itemContent = item.DataContext as TestData;
					if (dropPos.Y < itemPos.Y)
    	            {
    	                if (parentPos > 0)
    	                {
    	                    // Skips this row when an estimate is closer to the drop point than the
    	                    // row's real bottom. The estimate is the parent position minus the row
    	                    // height times (rows remaining plus one). Example: parentPos 100,
    	                    // height 20, three items, i 0 gives 100 - 20*4 = 20.
    	                    if (Math.Abs(parentPos - (item.ActualHeight) * (items.Count - i + 1) - dropPos.Y) < Math.Abs(itemPos.Y - dropPos.Y) )
    						{
								continue;
    	                	}
						}
    	                if (items[i].IsExpanded)
    	                {
    	                    // Recursion passes this row's bottom as the new parentPos. A hit among
    	                    // the children returns before the parent itself is selected.
    	                    if (SelectedItem(items[i].children, dropPos, item, itemPos.Y))
    	                    {
    	                        return true;
    	                    }
    	                }

    	                items[i].IsSelected = true;

    	                return true;}
    	        }
    	    }
    	    return false;
    	}

    	/// <summary>
    	/// Selects the row under dropPos on the assumption that every visible row has the same
    	/// height. count is shared by reference across the recursion and counts rows in display
    	/// order, so the bottom of visited row n is itemHeight * n. Example: itemHeight 20 and
    	/// dropPos.Y 45 selects the third visited row, because 45 &lt; 60. The X test also requires
    	/// the point to lie left of the row's right edge.
    	/// </summary>
    	private bool SelectedDragItem(ref int count, ObservableCollection<TestData> items, Point dropPos, TreeViewItem parentItem, double itemHeight)
    	{
    	    for (int i = 0; i < items.Count; i++)
    	    {
    	        // Incremented before the test, so the first row covers 0 up to itemHeight.
    	        count++;
    	        TreeViewItem item;
    	        if (parentItem == null)
    	        {
    	            item = ucTvData.tvData.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
    	        }
    	        else
    	        {
    	            item = parentItem.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
    	        }
    	        if (item != null)
    	        {
    	            Point itemPos = ucTvData.PointFromScreen(item.PointToScreen(new Point(0, item.ActualWidth)));
    	            double curW = item.ActualWidth;
    	            if (dropPos.Y < itemHeight * count && dropPos.X < curW + itemPos.X)
    	            {
    	                items[i].IsSelected = true;
    	                return true;
    	            }

    	            // Only expanded rows add their children to the count, matching what is shown
    	            // on screen.
    	            if (item.IsExpanded)
    	            {
    	                if (SelectedDragItem(ref count, items[i].children, dropPos, item, itemHeight))
    	                {
    	                    return true;
    	                }
    	            }
    	        }
    	    }
    	    return false;
    	}

    	/// <summary>
    	/// Auto-scrolls the viewer by a fixed 12-pixel step while the cursor is within 50 pixels of
    	/// its top or bottom edge; each call moves at most one step. Cursor Y is measured from
    	/// initialClickPosition, so both bands are relative to that origin.
    	/// </summary>
    	private void HandleScrollDuringDrag(ScrollViewer scrollViewer, Point cursorPosition, Point initialClickPosition)
    	{
    	    if (scrollViewer == null) return;

    	    double maxScrollableHeight = scrollViewer.ExtentHeight - scrollViewer.ViewportHeight;
    	    double scrollAreaTopThreshold = 50; // スクロール開始の閾値（上部）
    	    double scrollAreaBottomThreshold = 50; // スクロール開始の閾値（下部）

    	    // ドラッグ中のカーソル位置をTreeViewItemの座標系に変換
    	    double adjustedCursorY = cursorPosition.Y - initialClickPosition.Y;

    	    const int scrollSpeed = 12; // スクロール速度（ピクセル単位）

    	    // 上部閾値を超えた場合の処理
    	    if (adjustedCursorY < scrollAreaTopThreshold)
    	    {
    	        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollSpeed);
    	    }
    	    // 下部閾値を超えた場合の処理
    	    else if (adjustedCursorY > scrollViewer.ActualHeight - scrollAreaBottomThreshold)
    	    {
    	        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollSpeed);
    	    }
    	}


		/// <summary>
		/// Places the drag ghost so it follows the cursor, subtracting ucTvData's position in the
		/// window so the offsets are in the tree control's coordinates. Example: mouse at (300,200)
		/// and tree at (100,50) gives offsets (200,150). Does nothing while no ghost exists.
		/// </summary>
		private void UpdateDragGhostPosition(Point mousePosition, Point locationOffset)
		{
			if (dragGhost != null)
			{
			    double currentX = mousePosition.X-locationOffset.X;
			    double currentY = mousePosition.Y-locationOffset.Y;

			    dragGhost.LeftOffset = currentX;
			    dragGhost.TopOffset = currentY;
			}
		}

    	/// <summary>
    	/// Per-frame callback during a drag. Ghost updates are throttled to one per 10 ms through
    	/// lastUpdateTime, so frames in between only run the button check below.
    	/// </summary>
    	private void OnRendering(object sender, EventArgs e)
    	{
				DateTime currentTime = DateTime.Now;
				if ((currentTime - lastUpdateTime).TotalMilliseconds >= 10)
				{
					lastUpdateTime = currentTime;

			        // The cursor position comes from CursorInfo relative to this window. The
			        // tree's origin is converted through screen space into the same window
			        // coordinates.
			        Point currentPosition = CursorInfo.GetNowPosition(this);
			        Point dragControlLocation = this.PointFromScreen(ucTvData.PointToScreen(new Point(0, 0)));


			        UpdateDragGhostPosition(currentPosition, dragControlLocation);
			    }

        	// マウスボタンが押されていないことを確認
        	if (!Mouse.LeftButton.HasFlag(MouseButtonState.Pressed))
        	{
				// The release check runs on every frame, not only throttled ones, so the drag ends
				// on the first frame after the button goes up. Unsubscribing here means the
				// handler must be subscribed again for each new drag.
				_isDragging = false;
				CompositionTarget.Rendering -= OnRendering;
        	}
    	}




    	/// <summary>
    	/// Returns true when the drop must be refused.
    	/// </summary>
    	protected virtual bool IsDropRefused(TestData dragItem, TestData targetItem)
    	{
    	    // TestDataとその親子関係にアクセスする辞書を作成
    	    var parentMap = GetParentMap(dataunitEntity.KeyDt);

    	    // ドロップ先のTestDataのタイプが条件に合わない場合は無効
    	    var forbiddenDropTypes = new[]{
				TestData.EnumTestType.att_topFolder,
				TestData.EnumTestType.att_Folder,
				TestData.EnumTestType.att_year,
				TestData.EnumTestType.questionnaire
			};
    	    // Refuses drops onto attendance top folders, attendance folders, years and
    	    // questionnaires, whatever item is dragged.
    	    if (forbiddenDropTypes.Contains(targetItem.testType))
    	    {
    	        return true;
    	    }

			//自分自身は親子関係
    	    if (dragItem.id == targetItem.id)
    	    {
				// An item dropped onto itself is refused.
				return true;
    	    }

    	    // 親子関係をチェック
    	    if (IsDescendant(dragItem.id, targetItem.id, parentMap))
    	    {
    	        // Refuses dropping an item into its own subtree, which would make it its own
    	        // ancestor.
    	        return true;
    	    }
    	    else
    	    {
				IsCommonParent(dragItem.id, targetItem.id, parentMap);
    	        // Any other target is accepted.
    	        return false;
    	    }
    	}

    	// TestDataの親関係を辞書として取得
    	private Dictionary<long, long> GetParentMap(DataTable dataUnitTable)
    	{
    	    // Maps each DataUnitID to its ParentID from the key table. A repeated ID keeps the
    	    // parent of its last row. The map is rebuilt on every call, so it reflects the current
    	    // table.
    	    var parentMap = new Dictionary<long, long>();
    	    foreach (DataRow row in dataUnitTable.Rows)
    	    {
    	        long dataUnitID = Convert.ToInt64(row["DataUnitID"]);
    	        long parentID = Convert.ToInt64(row["ParentID"]);
    	        parentMap[dataUnitID] = parentID;
    	    }
    	    return parentMap;
    	}

    	// targetItemがdragItemの子孫であるかを確認
    	private bool IsDescendant(long dragItemId, long targetItemId, Dictionary<long, long> parentMap)
    	{
    	    // Climbs from the target through its ancestors until an ID with no entry is reached,
    	    // returning true as soon as the dragged ID appears as a parent. Example: with 5→3, 3→1
    	    // and 1→0, dragging 3 onto 5 returns true on the first step.
    	    while (parentMap.ContainsKey(targetItemId))
    	    {
    	        if (parentMap[targetItemId] == dragItemId)
    	        {
    	            return true;
    	        }
    	        targetItemId = parentMap[targetItemId];
    	    }
    	    return false;
    	}

    	// 親IDが共通であるかを確認
    	private bool IsCommonParent(long dragItemId, long targetItemId, Dictionary<long, long> parentMap)
    	{
    	    // The dictionary indexer throws KeyNotFoundException when either ID has no row in the
    	    // map.
    	    long dragParentId = parentMap[dragItemId];
    	    long targetParentId = parentMap[targetItemId];

    	    // 親が同じか、どちらか一方がもう一方の親孫子関係ならtrue
    	    return dragParentId == targetParentId ||
    	           IsDescendant(dragParentId, targetParentId, parentMap) ||
    	           IsDescendant(targetParentId, dragParentId, parentMap);
    	}

    	// 各TreeViewItemの高さを取得
    	private double GetViewItemHeight(ObservableCollection<TestData> items, TreeViewItem parentItem)
    	{
    	    // Returns the ActualHeight of the last realized row visited. When that row is expanded
    	    // and has children, the value comes from a recursive call on them instead, and -1 when
    	    // none is realized. It also deselects every realized row it visits.
    	    double getHeight = -1;
    	    for (int i = 0; i < items.Count; i++)
    	    {
    	        TreeViewItem item;
    	        if (parentItem == null)
    	        {
    	            item = ucTvData.tvData.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
    	        }
    	        else
    	        {
    	            item = parentItem.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
    	        }
    	        if (item != null)
    	        {
    	            getHeight = item.ActualHeight;
    	            item.IsSelected = false;
    	            if (item.IsExpanded)
    	            {
    	                if (items[i].children.Count > 0)
    	                {
    	                    getHeight = GetViewItemHeight(items[i].children, item);
    	                }
    	            }
    	        }
    	    }
    	    return getHeight;
    	}

    	/// <summary>
    	/// Drop handler for the tree. It refuses the drop when isDropForbidden is set or
    	/// IsDropRefused rejects the target. Otherwise it moves testDragItem under the row found
    	/// from the event source, or to the root (noParent) when the drop did not land on a row,
    	/// and then rebuilds the tree.
    	/// </summary>
    	protected virtual void treeViewItem_Drop(object sender, DragEventArgs e)
    	{
    	    if (isDropForbidden)
    	    {
    	        // ドロップ禁止の場合はDragDropEffectsをNoneに設定
    	        e.Effects = DragDropEffects.None;
    	        e.Handled = true;
    	        return;
    	    }
    	    // ドロップ先のアイテムのコンテナを取得
    	    TreeViewItem TreeViewControl = GetNearestContainer(e.OriginalSource);

    	    ObservableCollection<TestData> cloneTestData;
    	    if (TreeViewControl != null)
    	    {
    	        TestData curItem = TreeViewControl.DataContext as TestData;

				if (IsDropRefused(testDragItem, curItem))
				{
    	        	e.Effects = DragDropEffects.None;
    	        	e.Handled = true;
    	        	return;
				}
    	        // DropItem updates both the bound tree and the stored parent of the dragged unit
    	        // before the target is expanded, selected and focused.
    	        DropItem(testDataList, testDragItem, curItem);
    	        TreeViewControl.IsExpanded = true;
    	        TreeViewControl.IsSelected = true;
    	        TreeViewControl.Focus();
    	    }
    	    else
    	    {
    	        // Outside any row, only the stored data is reparented to noParent; the rebuild
    	        // below makes the change visible.
    	        var returnMsg = DataunitManager.MoveDataunit(testDragItem.id, noParent, ref dataunitEntity);
    	    }

    	    // ドロップ後の処理（再描画するなど）
    	    cloneTestData = CloneTestData(testDataList);
    	    // The tree is rebuilt from dataunitEntity as new objects, so the clone taken just
    	    // before is the only record of which nodes were expanded.
    	    testDataList = new MainModel().GetTestDataTreeView(dataunitEntity);
    	    // Clearing ItemsSource first makes the TreeView drop its old containers before the new
    	    // list is bound.
    	    ucTvData.tvData.ItemsSource = null;
    	    ucTvData.tvData.ItemsSource = testDataList;
    	    // Matches new nodes to the clone by id, copies expansion and selects the node whose id
    	    // equals the dragged item's.
    	    SetTestData(testDataList, cloneTestData, testDragItem);
    	    e.Handled = true;
    	}

    	// 最も近いItemコンテナを取得
    	private TreeViewItem GetNearestContainer(object source)
    	{
    	    // Walks up the visual tree from the element that raised the event until a TreeViewItem
    	    // is found. Returns null when the drop landed outside any row.
    	    DependencyObject current = source as DependencyObject;
    	    while (current != null && !(current is TreeViewItem))
    	    {
    	        current = VisualTreeHelper.GetParent(current);
    	    }
    	    return current as TreeViewItem;
    	}

    	// アイテムの移動処理
    	protected virtual bool DropItem(ObservableCollection<TestData> items, TestData testDragItem, TestData testDropItem)
    	{
			// A null target returns false before anything is changed.
			if (testDropItem == null) return false;

    	    return MoveItem(testDragItem, testDropItem);
    	}
    	/// <summary>
    	/// The item is first detached from wherever it sits in testDataList. Its parent links are
    	/// then pointed at the target, it is appended as the target's last child, and finally the
    	/// stored data unit is reparented. Removing first keeps the item from appearing under two
    	/// parents in the bound tree.
    	/// </summary>
    	private bool MoveItem(TestData testDragItem, TestData dropTarget)
    	{
			//一度削除してから
    	    DeleteDragItem(testDataList, testDragItem);
    	    testDragItem.parent = dropTarget;
    	    testDragItem.parentID = dropTarget.id;
    	    // ドロップ先に追加
    	    dropTarget.children.Add(testDragItem);

    	    // 親IDを変更する（ここではドロップ先のIDに設定）
    	    var returnMsg = DataunitManager.MoveDataunit(testDragItem.id, dropTarget.id, ref dataunitEntity);

    	    return true;
    	}

    	// リストからアイテムを削除
    	private void DeleteDragItem(ObservableCollection<TestData> testDataList, TestData item)
    	{
    	    // Checks the top level first, then searches each top-level subtree in turn and stops
    	    // after the first removal, so at most one occurrence is removed.
    	    if (testDataList.Contains(item))
    	    {
    	        testDataList.Remove(item);
    	        return;
    	    }
    	    foreach (var folder in testDataList)
    	    {
    	        if (RemoveItemFromChildren(folder.children, item))
    	        {
    	            return; // 一度見つかれば終了
    	        }
    	    }
    	}

    	// 子要素から指定したアイテムを削除する再帰メソッド
    	private bool RemoveItemFromChildren(ObservableCollection<TestData> children, TestData item)
    	{
    	    // Depth-first search: removes the item from this level if present, otherwise recurses
    	    // into each child's children. true reports that a removal happened.
    	    if (children.Contains(item))
    	    {
    	        children.Remove(item);
    	        return true;
    	    }

    	    foreach (var child in children)
    	    {
    	        if (RemoveItemFromChildren(child.children, item))
    	        {
    	            return true;
    	        }
    	    }

    	    return false;
    	}



		/// <summary>
		/// Builds a deep copy of the tree. Each node is copied by TestData.Clone, and when it has
		/// children they are replaced by a recursive copy. The result is only read for ids and
		/// expansion states.
		/// </summary>
		protected virtual ObservableCollection<TestData> CloneTestData(ObservableCollection<TestData> testData)
		{
		    ObservableCollection<TestData> clonedData = new ObservableCollection<TestData>();

		    foreach (var item in testData)
		    {
		        TestData clonedItem = item.Clone(); // クローンメソッドを呼び出す
		        if (item.children.Count > 0)
		        {
		            clonedItem.children = CloneTestData(item.children); // 再帰的にクローン
		        }
		        clonedData.Add(clonedItem);
		    }

		    return clonedData;
		}

		/// <summary>
		/// Visits every node of the new tree, depth first, and restores its state from the cloned
		/// tree through CheckTestData.
		/// </summary>
		protected virtual void SetTestData(ObservableCollection<TestData> items, ObservableCollection<TestData> cloneTestData, TestData selectedItem)
		{
		    foreach (var item in items)
		    {
		        CheckTestData(cloneTestData, item, selectedItem);
		        if (item.children.Count > 0)
		        {
		            SetTestData(item.children, cloneTestData, selectedItem); // 再帰的にセットする
		        }
		    }
		}

		/// <summary>
		/// Searches the cloned tree for the node with the same id. On a match it copies IsExpanded
		/// and sets IsSelected when the node is the dragged item. Matching nodes are not searched
		/// further, while non-matching nodes are searched recursively. IsSelected is only ever set
		/// here, never cleared.
		/// </summary>
		protected void CheckTestData(ObservableCollection<TestData> cloneTestData, TestData testData, TestData selectedItem)
		{
		    foreach (var item in cloneTestData)
		    {
		        if (testData.id == item.id)
		        {
		            testData.IsExpanded = item.IsExpanded;
		            if (testData.id == selectedItem.id)
		            {
		                testData.IsSelected = true;
		            }
		        }
		        else
		        {
		            if (item.children.Count > 0)
		            {
		                CheckTestData(item.children, testData, selectedItem); // 再帰的にチェック
		            }
		        }
		    }
		}


		/// <summary>
		/// Opens the custom-setting import dialog. On OK it reloads markKunSetting and passes it to
		/// the folder, test and exam panels before reporting the import.
		/// </summary>
		private void MenuItem_CustomSetting_Click(object sender, RoutedEventArgs e)
		{
			ImportCustomSettingWindow winCustomSetting = new ImportCustomSettingWindow();
			winCustomSetting.Owner = this;
			// ShowDialog returns a nullable bool, which is converted through its string form
			// before parsing.
			if (bool.Parse(winCustomSetting.ShowDialog().ToString()))
			{
				updateMarkKunSetting();

				ucFolder.SetMarkKunSetting(markKunSetting);
				ucTest.SetMarkKunSetting(markKunSetting);
				ucExam.SetMarkKunSetting(markKunSetting);
				System.Windows.MessageBox.Show("ファイルを取り込みました。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Seeds the proxy dialog with the stored address and port, and writes both values back to
		/// the user config only on OK.
		/// </summary>
		private void MenuItem_ProxySetting_Click(object sender, RoutedEventArgs e)
		{
			String ipAddress = ConfigControler.GetUserConfigValue("Proxy_IpAddress", "");
			String port = ConfigControler.GetUserConfigValue("Proxy_IpPort", "");
			WindowProxySetting proxySettingWindow = new WindowProxySetting(ipAddress, port);
			proxySettingWindow.Owner = this;
			if (bool.Parse(proxySettingWindow.ShowDialog().ToString()))
			{
				ConfigControler.SetUserConfigValue("Proxy_IpAddress", proxySettingWindow.IpAddress);
				ConfigControler.SetUserConfigValue("Proxy_IpPort", proxySettingWindow.Port);
			}
		}


		/// <summary>
		/// Shows the license dialog for the data file under rootSaveDirectoryPath. On true it
		/// re-reads the root path and rebuilds the window. The attendance setup is used when the
		/// display name is one of two values and the license has either attendance option;
		/// otherwise the normal setup runs, with the attendance top hidden for those two names.
		/// </summary>
		private void MunuItem_License_Click(object sender, RoutedEventArgs e)
		{
			if (MainModel.ShowLicense(this, System.IO.Path.Combine(rootSaveDirectoryPath, "SCANNEDDATABOOK.SSDATA")))
			{
				rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3")
				{
					if (Definition.License.License.GetLicense().CheckExistOption("出欠管理") || Definition.License.License.GetLicense().CheckExistOption("出欠管理無料"))
					{
						//セットアップ呼び直し、再検索
						SetUpWindow_Markkun3_AttendanceManagement();
					}
					else
					{
						SetUpWindow();
						//タイトル出欠を隠す
						CollapsedTest_AttTop();
					}
				}
				else
				{
						SetUpWindow();
				}
			}

			// Runs whether or not the license dialog returned true, whenever the display name
			// matches.
			if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "出席管理くん")
			{
				chengeTitle_Trial();
			}
		}

		private void MenuItemScanSnapManagerAutoConnect_Click(object sender, RoutedEventArgs e)
		{
			SetScanSnapAutoConnectSettingWindow.ShowDialog(this);
		}

		private void tvData_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
		}

		/// <summary>
		/// After the first render, it imports pending question settings under a loading form, but
		/// only for one display name and only when CheckImport reports something to import. It then
		/// reloads the tree and rebuilds the tree's context menu.
		/// </summary>
		private void Window_ContentRendered(object sender, EventArgs e)
		{
			if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3Lite" &&
									ImportQuestionSettingXML.CheckImport(dataunitEntity, this))
			{
				// The import runs in the loading form's callback. ShowDialog blocks until that
				// work ends, so the tree reload below sees the imported data.
				using (FormLoadingRing loading = new FormLoadingRing((sender2, e2) =>
				{
					ImportQuestionSettingXML.SetQuestionSettingXML(dataunitEntity, sheetInfoConnectionString);
				}, null))
				{
					System.Windows.Point wPoint = this.PointToScreen(new System.Windows.Point(0, 0));
					// Centers the loading form over this window: window origin plus half the
					// window width minus half the form width. Example: origin x 100, width 800 and
					// form width 200 give x 400.
					loading.Location = new DrawingPoint((int)(wPoint.X + this.Width / 2 - loading.Width / 2), (int)(wPoint.Y + this.Height / 2 - loading.Height / 2));
					loading.ShowDialog();
					loading.Activate();
				}
				testDataList = new MainModel().GetTestDataTreeView(dataunitEntity);
				ucTvData.tvData.ItemsSource = testDataList;
				if (testDataList.Count > 0 && testDataList[0].testType == TestData.EnumTestType.topFolder)
				{
					testDataList[0].IsSelected = true;
					testDataList[0].IsExpanded = true;
				}

				var myContextMenu = new ContextMenu();
				// When a top folder comes first, the context-menu entries and the main menu
				// headers name the top explicitly. Both variants call the same create-at-top
				// handlers.
				if(testDataList.Count > 0 && testDataList[0].testType == TestData.EnumTestType.topFolder)
				{
					myContextMenu.Items.Add(getMenuItem("「トップ」にフォルダ作成", CreateFolderToTop_Click));
					myContextMenu.Items.Add(getMenuItem("「トップ」に試験作成", CreateExamToTop_Click));
					myContextMenu.Items.Add(getMenuItem("「トップ」にテスト作成", CreateTestToTop_Click));

					MenuItemCreateFolder.Header = "「トップ」にフォルダ作成(_F)";
					MenuItemCreateExam.Header = "「トップ」に試験作成(_E)";
					MenuItemCreateTest.Header = "「トップ」にテスト作成(_T)";
				}
				else
				{
					myContextMenu.Items.Add(getMenuItem("フォルダ作成", CreateFolderToTop_Click));
					myContextMenu.Items.Add(getMenuItem("試験作成", CreateExamToTop_Click));
					myContextMenu.Items.Add(getMenuItem("テスト作成", CreateTestToTop_Click));
				}
				ucTvData.ContextMenu = myContextMenu;
			}
		}

		private void CreateAttFolder_Click(object sender, RoutedEventArgs e)
		{
			// The new attendance folder goes under the parent ID resolved from the current
			// selection.
			long parentID = GetSelectedParentID(this);
			CallCreateFolderWindow(this, parentID, TestData.EnumTestType.att_Folder);
		}
		private void MenuItem_MenuItemChangeYear_Click(object sender, RoutedEventArgs e)
		{
			CallYearSelectWindow(this);
		}

		protected void EditWork_Click(object sendet, RoutedEventArgs e)
		{
			EditWork(TestData.EnumTestType.test);
		}
		protected void AttendanceAlartWindow_Click(object sender, RoutedEventArgs e)
		{
			// Filter thresholds come from user config with defaults of 50 percent and 3 absences.
			// The percent is read as int and widened to double, and days stays 0.
			double AttendancePercent = ConfigControler.GetUserConfigValue<int>("AttendanceFillterPercent", 50);
			int tmpAbsentCount = ConfigControler.GetUserConfigValue<int>("AttendanceFillterAbsentCount", 3);
			int days = 0;

			List<string[]> namelistColumnArrayList = null;
			List<List<string>> isKeyColumnsList = null;
			List<List<long>> yearIDsList = null;
			long parentID = GetSelectedParentID(this);

			DataSet attendanceFillterDs = null;
			// The DataSet and out lists are filled inside the loading callback. ShowDialog blocks
			// until that work ends, so they are set before callAttendanceFillterWindow reads them.
			using (FormLoadingRing loading = new FormLoadingRing((sender2, e2) =>
			{
                attendanceFillterDs = getAttendanceAlartDs_TargetYear(this, AttendancePercent, tmpAbsentCount, days, out namelistColumnArrayList, out isKeyColumnsList, out yearIDsList);
			}, null))
			{
				System.Windows.Point wPoint = this.PointToScreen(new System.Windows.Point(0, 0));
				loading.Location = new DrawingPoint((int)(wPoint.X + this.Width / 2 - loading.Width / 2), (int)(wPoint.Y + this.Height / 2 - loading.Height / 2));
				loading.ShowDialog();
			}

			callAttendanceFillterWindow(this, days, attendanceFillterDs, tmpAbsentCount, AttendancePercent, namelistColumnArrayList, isKeyColumnsList, yearIDsList);
		}
		protected void AttendanceSubjectWindow_Click(object sender, RoutedEventArgs e)
		{
			CallAttendanceSubjectDetailWindow(this);
		}
		protected void AttendanceRateWindow_Click(object sender, RoutedEventArgs e)
		{
			CallAttendanceRateWindow(this);
		}

		protected void AttendanceStudentDetailWindow_Click(object sender, RoutedEventArgs e)
		{

			// Defaults are 100 percent, 0 absences and filter index 0 when the user config has no
			// value.
			int AttendancePercent = ConfigControler.GetUserConfigValue<int>("AttendancePercentValue",100);
			int AttendanceAbsenceCount = ConfigControler.GetUserConfigValue<int>("AttendanceAbsenceCountValue", 0);
			int AttendanceFillterIndex = ConfigControler.GetUserConfigValue<int>("AttendanceFillterIndex", 0);

			CallAttendanceStudentDetailWindow(this, AttendancePercent, AttendanceAbsenceCount, AttendanceFillterIndex);
		}

		private void CreateAttSubject_Click(object sender, RoutedEventArgs e)
		{
			long parentID = GetSelectedParentID(this);

			CallCreateAttSubjectWindow(this, parentID);
			// The tree is opened after the dialog returns, as in CreateYear_Click.
			OpenTreeViewItem(this);
		}

		private void CreateYearToAttTop_Click(object sender, RoutedEventArgs e)
		{
			// Finds the first top-level node of the attendance-top type. A non-null result always
			// has that type, so the year goes under it; otherwise it is created at the root
			// (noParent).
			TestData td = getTestData(testDataList, TestData.EnumTestType.att_topFolder);
			if (td != null && td.testType == TestData.EnumTestType.att_topFolder)
			{
				CallCreateYearindow(this, td.id);
			}
			else
			{
				CallCreateYearindow(this, noParent);
			}

		}

		private void CreateYear_Click(object sender, RoutedEventArgs e)
		{
			long parentID = GetSelectedParentID(this);

			CallCreateYearindow(this, parentID);
			OpenTreeViewItem(this);
		}

		private void SubjectCopy_Click(object sender, RoutedEventArgs e)
		{
			//処理の概要：選択した科目をコピーして、合併する科目等を作る機能
			//sheetInfoConnectionString…OCRテンプレートの名前、サイズ、向き等が格納されているデータ
			//settingConnectionString…マークくんの全体的な設定が格納されているデータ

			// データソースにアクセス
			TestData td = null;
			// Without the tree control, the subject comes from the attendance panel's selection;
			// otherwise it is the tree's selected item.
			if(ucTvData == null)
			{
				td = getTargetTestData(ucAttPanel.getSelectionDataUnitID_Subject(), TestData.EnumTestType.att_subject);
			}
			else{
				td = ucTvData.tvData.SelectedItem as TestData;
			}
			List<string> typeList = createSheetTypeList(dataunitEntity, td);

			// データテーブルを作成する
			DataTable namelistTable = null;
			// A missing option counts as using the name list; only a stored false skips loading
			// it.
			string isUsedNamelist = dataunitEntity.GetOptionValue(td.id, OptionManager.OptionKeyColumns.isUsedNamelist.ToString());
			if (string.IsNullOrEmpty(isUsedNamelist) || bool.Parse(isUsedNamelist))
			{
				namelistTable = GetNamelistBasePropertiesDt(this, td);
			}
			// This sheet type adds two more types to the list passed to the sheet-info entity.
			if (typeList.Contains("SN-0431"))
			{
				typeList.Add("SN-0431L");
				typeList.Add("SN-0431R");
			}
			SheetInfoEntity sie = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString, customSheetDirectoryPath, typeList.ToArray(), Core.BaseDAO.DBType.SQLite);
			// The copy source is the parent unit's save directory and the destination is the
			// selected unit's own directory.
			string directoryPathFrom = DirectoryPathGetter.GetCurrentSaveDirectoryPath(td.parentID);
			string directoryPathTo = DirectoryPathGetter.GetCurrentSaveDirectoryPath(td.id);
			SubjectCopyWindow w = new SubjectCopyWindow(ref dataunitEntity, td.id,
				settingConnectionString, rootSaveDirectoryPath, sie,
				directoryPathFrom, directoryPathTo, isFrameLess);
			w.Owner = this;

			// After a confirmed copy, the new unit and its direct children are added to the
			// display. They go into the tree when it has items. Otherwise they go into the
			// attendance views, where the subject table is reloaded for the current year and the
			// new row selected.
			if (bool.Parse(w.ShowDialog().ToString()))
			{
				long newExamID = w.NewExamID;
				if (ucTvData != null && ucTvData.tvData.Items.Count > 0)
				{
					SetTestData(this, dataunitEntity.GetDataunitDs(newExamID), dataunitEntity.GetParentDataunitID(newExamID));

					List<long> childExamIDList = dataunitEntity.GetChildDataunitIdList(newExamID);
					foreach (long childExamID in childExamIDList)
					{
						SetTestData(this, dataunitEntity.GetDataunitDs(childExamID), newExamID);
					}
				}
				else
				{
					SetTestData_Att(this, dataunitEntity.GetDataunitDs(newExamID), dataunitEntity.GetParentDataunitID(newExamID), TestData.EnumTestType.att_year);

					ucSubjectTable.setDataSource(selectDataUnitID_Year); //科目テーブル作成
					ucSbjFillterPanel.setFillterRowDayAndHour();
					ucSubjectTable.DataGridSelectCell(ucSubjectTable.getRowIndex(newExamID), 1, false);						//セルの選択ができてなかったので追加

					ucAttPanel.setSubjectStr(ucSubjectTable.getSelectSubjectName());

					List<long> childExamIDList = dataunitEntity.GetChildDataunitIdList(newExamID);
					foreach (long childExamID in childExamIDList)
					{
						SetTestData_Att(this, dataunitEntity.GetDataunitDs(childExamID), newExamID, TestData.EnumTestType.att_subject);
					}
				}
			}
		}

		private void EditAtt_Folder_Click(object sendet, RoutedEventArgs e)
		{
			// After OK, only the node's name is refreshed, taken from the first key-table row of
			// the edited DataSet, so the bound tree shows the new name.
			TestData td = ucTvData.tvData.SelectedItem as TestData;

			// dataunitDs修正
			DataSet ds = dataunitEntity.GetDataunitDs(td.id);
			FolderWindow w = new FolderWindow(ref dataunitEntity, ds,
			                                  td.parentID, markKunSetting, TestData.EnumTestType.att_Folder);
			w.Owner = this;
			w.Icon = this.Icon;
			if (bool.Parse(w.ShowDialog().ToString()))
			{
				td.name = (string)w.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
			}
		}

		protected void AttendanceSetting_Click(object sender, RoutedEventArgs e)
		{
			CallAttendanceSettingWindow(this);
		}


		/// <summary>
		/// Opens the year picker for the attendance top node. On OK it stores the chosen year ID in
		/// user config and in selectDataUnitID_Year, then reloads the tree data for that year. It
		/// rebuilds the subject table first because the work table is filled from its selection and
		/// then handed to the attendance panel. Returns true only on OK.
		/// </summary>
		public static bool CallYearSelectWindow(MainWindow w)
		{
			bool ret = false;
			TestData attTopTestData = w.getTestData(w.testDataList, TestData.EnumTestType.att_topFolder);
			YearSelectWindow yearWin = new YearSelectWindow(w, w.dataunitEntity, attTopTestData.id, attTopTestData, w.markKunSettingFilePath);
			yearWin.Owner = w;
			yearWin.Icon = w.Icon;
			if (bool.Parse(yearWin.ShowDialog().ToString()))
			{
				ConfigControler.SetUserConfigValue("SelectionYearDataUnitID", yearWin.yearID.ToString());
				w.selectDataUnitID_Year = yearWin.yearID;

				w.testDataList = new MainModel().GetTestDataTreeView_Top(w.dataunitEntity, 0, null, (int)w.selectDataUnitID_Year, TestData.EnumTestType.att_year);
				w.ucSubjectTable.setDataSource(w.selectDataUnitID_Year); //科目テーブル作成
				w.ucSbjFillterPanel.setFillterRowDayAndHour();
				w.ucWorkTable.setDataSource(w.ucSubjectTable.getSelectionDataUnitID());	//隠されてるワークテーブル作成
				w.ucAttPanel.setWorkTable(w.ucWorkTable);

				TestData td = w.getTargetTestData(w.selectDataUnitID_Year, TestData.EnumTestType.att_year);
				DataSet ds = w.dataunitEntity.GetDataunitDs(td.id);
				string yearValue = "";
				// The year label comes from the att_Year option row; if several rows match, the
				// last one wins, and with no key row it stays empty.
				if (ds.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
				{
					foreach (DataRow drOptions in ds.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
					{
						string optionName = (string)drOptions[DataunitEntity.GetColumnName_OptionTable_OptionName()];
						if (optionName == OptionManager.OptionKeyColumns.att_Year.ToString())
						{
							yearValue = drOptions[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
						}
					}
				}
				w.ucAttPanel.setYearStr(yearValue + "年度　" + td.name);

				w.ucSubject.btnCreateSubjectList.IsEnabled = true;

				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Returns the first top-level node of the given type, or null; child nodes are not
		/// searched.
		/// </summary>
		TestData getTestData(ObservableCollection<TestData> testDataList, TestData.EnumTestType testType)
		{
			TestData td = null;
			foreach(TestData data in testDataList)
			{
				if(data.testType == testType)
				{
					td = data;
					break;
				}
			}

			return td;
		}

		//TestType取ってきて判定できるように
		public TestData getSelectedTreeViewItem(){
			return ucTvData.tvData.SelectedItem as TestData;
		}

		/// <summary>
		/// Rebuilds the window for attendance management. It resolves connection strings and paths,
		/// reloads settings, opens dataunitEntity, ensures the top-level units exist, restores the
		/// selected year, reloads the tree and recreates the panel controls. Settings are loaded
		/// before the panels are created because each panel receives markKunSetting.
		/// </summary>
		protected virtual void SetUpWindow_Markkun3_AttendanceManagement()
		{
			//設定から各フォルダのパスを取得
			readSettingConnectionString = MainModel.SetReadSettingConnectionString(rootSaveDirectoryPath);
			settingConnectionString = MainModel.SetScannedDataConnectionString(rootSaveDirectoryPath);

			//カスタムフォルダパスの取得
			customSheetDirectoryPath = CustomSettingIF.CustomSettingDirectory.GetCustomSheetDirectoryPath();

			//infomationbarのライセンス情報を更新
			updateMarkKunSetting();

			//マークくん3の場所
			string dllDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

			MainModel.SetPatternSetting();

			//schema復元を行わず、dataunitEntityを作る
			dataunitEntity = new DataunitEntity(settingConnectionString, Core.BaseDAO.DBType.SQLite);

			ucSbjFillterPanel = new ucSubjectFillterPanel(this);
			// On an empty key table, the top folder and then the attendance top are both created
			// at the root.
			if (dataunitEntity.KeyDt.Rows.Count == 0)
			{
				//テーブル作る
				DataSet ds = dataunitEntity.GetDataunitDs(newData);
				MainModel.SetDatataTable(ref ds, noParent, TestData.EnumTestType.topFolder, "トップ");
				DataunitIF.DataunitManager.AddDataunit(ds, ref dataunitEntity);

				ds = dataunitEntity.GetDataunitDs(newData);
				MainModel.SetDatataTable(ref ds, noParent, TestData.EnumTestType.att_topFolder, "出席管理");
				DataunitIF.DataunitManager.AddDataunit(ds, ref dataunitEntity);
			}
			else
			{
				//KeyTableにデータがあっても最上部のトップと出席管理がどちらもないなら出席管理を作る
				DataSet ds = dataunitEntity.GetDataunitDs_TargetDataUnitType((long)TestData.EnumTestType.topFolder, (long)TestData.EnumTestType.att_topFolder);
				// When data exists but the query for the top and attendance-top types returns no
				// rows, only the attendance top is added.
				if(ds.Tables[0].Rows.Count == 0)
				{
					ds = dataunitEntity.GetDataunitDs(newData);
					MainModel.SetDatataTable(ref ds, noParent, TestData.EnumTestType.att_topFolder, "出席管理");
					DataunitIF.DataunitManager.AddDataunit(ds, ref dataunitEntity);
				}
			}

			string selectionYearDataUnitID = ConfigControler.GetUserConfigValue("SelectionYearDataUnitID", "-1");
			// A stored value that is not a number falls back to -1, the same as the default.
			if (!long.TryParse(selectionYearDataUnitID, out selectDataUnitID_Year))
			{
				selectDataUnitID_Year = -1;
			}

			//ツリー
			testDataList = new MainModel().GetTestDataTreeView(dataunitEntity);
			// Old panels are removed before new ones are built; of the new ones, only ucFolder is
			// added to the stack panel here.
			stackPanel.Children.Clear();
			ucFolder = new UcMainFolderButton(this, markKunSetting);

			ucExam = new UcMainExamButton(this, markKunSetting);

			ucTest = new UcMainTestButton(this, markKunSetting);

			ucQuestionnaire = new UcMainQuestionnaireButton(this, markKunSetting);

			ucAtt_Folder = new UcMainAttFolderButton(this, markKunSetting);

			// The year panel dictionary is replaced, dropping panels kept from an earlier setup.
			ucYearUcNumberValuePanelDictionary = new Dictionary<long, UcNumberValuePanel>();
			ucSubject = new UcMainSubjectButton(this, markKunSetting);

			ucWork = new UcMainWorkButton(this, markKunSetting);

			setTabControl();

			// Selects and expands the first node when it is the top folder, as in
			// Window_ContentRendered.
			if (testDataList.Count > 0 && testDataList[0].testType == TestData.EnumTestType.topFolder)
			{
				testDataList[0].IsSelected = true;
				testDataList[0].IsExpanded = true;
			}
			stackPanel.Children.Add(ucFolder);

			//ScannedDataEntityの中のIMAGELISTが消えている場合に再作成する
			ScannedDataEntity.CheckCreateTeble(settingConnectionString, Core.BaseDAO.DBType.SQLite);
		}
	}
}
