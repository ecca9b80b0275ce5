/*
 * Builds and switches the main window's tabs: a scoring tab with a test tree and an attendance tab
 * with subject and work tables, or only the attendance tab. The attendance views are wired in a
 * fixed order: the attendance panel first, then the subject table that reads the selected year,
 * then the work table that reads the subject table's selected row. Tab switching toggles which
 * main-menu items are visible and may, once per flag, run an attendance alarm check on a
 * background loading dialog. It also opens the dialogs that create folders, years and subjects and
 * that edit work items, and fills the year and work context menus.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using System.Windows;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Controls;
using System.ComponentModel;

using System.Windows.Input;
using System.Windows.Media;

using Core;
using Definition;
using Definition.License;

using NamelistUI;
using ImporterUI;
using ReadSheetSorter;

using NamelistIF;
using CommonConfirmerIF;

using Microsoft.Win32;
using WinForms = System.Windows.Forms;

using QuestionSettingUI;
using GoogleApiCore;

namespace MarkKun3
{
	/// 
	/// MainWindow.xaml の相互作用ロジック
	/// 
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Rebuilds the dock panel with two tabs, scoring then attendance; it needs
		/// TestDataListTreeView to hold at least two lists, one per tab, since the loop indexes it
		/// by tab number.
		/// </summary>
		private void setTabControl()
		{
			int tabCnt = 2;

			mainDockPanel.Children.Clear();
			ucTabCon = new UcMainTabControl(this);

			ucTvData = new UcTreeView(this);

			// The saved tab index is kept only when it parses and is below the tab count, e.g. "1"
			// selects the attendance tab and "5" falls back to 0; a value that fails to parse
			// leaves 0 from TryParse.
			String index = ConfigControler.GetUserConfigValue("SelectionMainMenuTabIndex", "");
			int selectedTabIndex = 0;
			if (index.Length > 0 && int.TryParse(index, out selectedTabIndex) && selectedTabIndex >= tabCnt)
			{
				selectedTabIndex = 0;
			}

			String[] tabNames = new String[] { "模試採点", "出席管理" };
			int[] selectedIndexes = new int[] { 0, -1 };

			List<ObservableCollection<TestData>> TestDataListTreeView = new MainModel().GetTestDataListTreeView(dataunitEntity);

			// The attendance panel must exist before the subject table and work table, since both
			// take it in their constructors and are then registered back on it.
			ucAttPanel = new ucMainAttendancePanel( );
			String sortColumn = ConfigControler.GetUserConfigValue("AttendanceSubjectSortColumnName", "");
			bool sortFlag = ConfigControler.GetUserConfigValue("AttendanceSubjectSortAccending", false);
			ucSubjectTable = new UcMainSubjectTable(this, dataunitEntity, selectDataUnitID_Year, ucAttPanel, sortColumn, sortFlag);
			ucAttPanel.setSubjectTable(ucSubjectTable);
			// Looks up the node for the currently selected year; when none is found the year label
			// is left unset.
			TestData parentTestData = getTargetTestData(selectDataUnitID_Year, TestData.EnumTestType.att_year);

			if(parentTestData !=null)
			{
				DataSet parentDs = dataunitEntity.GetDataunitDs(parentTestData.id);
				String yearStr = "";
				// Reads the year from the option table only when the key table has a row; if
				// several rows are named att_Year, the last one wins, and with none the label
				// starts with an empty year.
				if (parentDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
				{
					foreach (DataRow dr in parentDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
					{
						String optionName = (String)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
						if (optionName == "att_Year")
						{
							yearStr = dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
						}
					}
				}
				ucAttPanel.setYearStr(yearStr + "年度　" + parentTestData.name);
			}

			
			// The work table shows the work items of whatever subject row the subject table
			// selected while it loaded, or -1 when none.
			long dataUnitId  = ucSubjectTable.getSelectionDataUnitID();
			ucWorkTable = new UcMainWorkTable(this, dataunitEntity, dataUnitId, ucAttPanel);
			ucAttPanel.setWorkTable(ucWorkTable);


			ucMainPanel_P = new UcMainPanel_Point();
			ucMainPanel_A = new UcMainPanel_Attendance();

			ucMainPanel_A.pnlYearInfo.Children.Add(ucSbjFillterPanel);

			// With no subject selected, the selection handler is called with -1 to put the view
			// into its empty state; otherwise the work table is rebuilt for the selected subject
			// and registered again.
			if (ucSubjectTable.getSelectionDataUnitID() == -1)
			{
				SelectionChanged_Table(-1, TestData.EnumTestType.att_subject);
			}
			else
			{
				ucWorkTable = new UcMainWorkTable(this, dataunitEntity, ucSubjectTable.getSelectionDataUnitID(), ucAttPanel);
				ucAttPanel.setWorkTable(ucWorkTable);
			}




			ucTvData = null;
			for (int j = 0; j < tabCnt; j++)
			{
				TabItem newTab = new TabItem();
				newTab.Header = tabNames[j];

				ObservableCollection<TestData> testDataList_work = TestDataListTreeView[j];

				// Tab 0 hosts a tree over the testDataList field; every root item of type
				// att_topFolder is collapsed, so attendance folders do not show in the scoring
				// tree. Items[i] matches testDataList[i] because the list is the ItemsSource.
				if (j == 0)
				{
					ucTvData = new UcTreeView(this);
					ucTvData.tvData.ItemsSource = testDataList;
					ucTvData.tvData.Drop += treeViewItem_Drop;
					for(Int32 i=0; i<testDataList.Count;++i)
					{
						if(testDataList[i].testType == TestData.EnumTestType.att_topFolder)
						{
							TestData td = ucTvData.tvData.Items[i] as TestData;
							td.Visibility = System.Windows.Visibility.Collapsed;
						}
					}

					ucMainPanel_P.panel_View.Children.Add(ucTvData);

					newTab.Content = ucMainPanel_P;
					ContextMenu cMenu = new ContextMenu();
					// When the first node is a top folder, the context menu labels get the 「トップ」に
					// prefix and the matching main-menu items get headers with access keys. A
					// button turned off in the settings hides its main-menu item instead.
					if (testDataList_work.Count>0 && testDataList_work[0].testType == TestData.EnumTestType.topFolder)
					{
						if (markKunSetting.isVisibleBtnFolderCreateF)
						{
							cMenu.Items.Add(getMenuItem("「トップ」に" + markKunSetting.textFolderNameF + "作成", CreateFolderToTop_Click));
							MenuItemCreateFolder.Header = "「トップ」に" + markKunSetting.textFolderNameF + "作成(_F)";
						}
						else
						{
							MenuItemCreateFolder.Visibility = System.Windows.Visibility.Collapsed;
						}
						if (markKunSetting.isVisibleBtnExamCreateF)
						{
							cMenu.Items.Add(getMenuItem("「トップ」に" + markKunSetting.textExamNameE + "作成", CreateExamToTop_Click));
							MenuItemCreateExam.Header = "「トップ」に" + markKunSetting.textExamNameE + "作成(_E)";
						}
						else
						{
							MenuItemCreateExam.Visibility = System.Windows.Visibility.Collapsed;
						}
						if (markKunSetting.isVisibleBtnTestCreateF)
						{
							cMenu.Items.Add(getMenuItem("「トップ」に" + markKunSetting.textTestNameT + "作成", CreateTestToTop_Click));
							MenuItemCreateTest.Header = "「トップ」に" + markKunSetting.textTestNameT + "作成(_T)";
						}
						else
						{
							MenuItemCreateTest.Visibility = System.Windows.Visibility.Collapsed;
						}
					}
					else
					{
						// Without a top folder, the context menu gets unprefixed labels and the
						// main-menu items are left as they are.
						if (markKunSetting.isVisibleBtnFolderCreateF)
						{
							cMenu.Items.Add(getMenuItem(markKunSetting.textFolderNameF + "作成", CreateFolderToTop_Click));
						}
						if (markKunSetting.isVisibleBtnExamCreateF)
						{
							cMenu.Items.Add(getMenuItem(markKunSetting.textExamNameE + "作成", CreateExamToTop_Click));
						}
						if (markKunSetting.isVisibleBtnTestCreateF)
						{
							cMenu.Items.Add(getMenuItem(markKunSetting.textTestNameT + "作成", CreateTestToTop_Click));
						}
					}
					ucTvData.ContextMenu = cMenu;
					
				}
				else if (j == 1)
				{
					ucMainPanel_A.panel_View.Children.Add(ucAttPanel);
					newTab.Content = ucMainPanel_A;
				}


				ucTabCon.mainTab.Items.Add(newTab);

				// Only the att_topFolder case does anything here: if a tab's first node is an
				// attendance top folder, the attendance main-menu items and the year-change item
				// are made visible.
				if (testDataList_work.Count > 0 && testDataList_work[0].testType == TestData.EnumTestType.topFolder)
				{
				}
				else if (testDataList_work.Count > 0 && testDataList_work[0].testType == TestData.EnumTestType.att_topFolder)
				{
					MenuItemAttendanceSetting.Visibility = Visibility.Visible;
					MenuItemAttendanceFillterSetting.Visibility = Visibility.Visible;
					MenuItemCreateSubjectFromExcel.Visibility = Visibility.Visible;

					MenuItemChangeYear.Header = "年度変更(_Y)";
					MenuItemChangeYear.Visibility = Visibility.Visible;
					MenuItemCreateSubject.Visibility = Visibility.Visible;

				}
			}

			// The selected tab is set after all tabs are added, and the tab control is added to
			// the dock panel last.
			ucTabCon.mainTab.SelectedIndex = selectedTabIndex;
			mainDockPanel.Children.Add(ucTabCon);
		}


		/// <summary>
		/// Builds a single attendance tab, using the same wiring order as setTabControl but with no
		/// scoring tree; the saved tab index is ignored and tab 0 is always selected.
		/// </summary>
		private void setTabControl_OnlyAttendance()
		{
			int tabCnt = 1;

			mainDockPanel.Children.Clear();
			ucTabCon = new UcMainTabControl(this);

			ucTvData = new UcTreeView(this);

			String index = ConfigControler.GetUserConfigValue("SelectionMainMenuTabIndex", "");

			String[] tabNames = new String[] { "出席管理" };
			int[] selectedIndexes = new int[] { -1 };

			List<ObservableCollection<TestData>> TestDataListTreeView = new MainModel().GetTestDataListTreeView(dataunitEntity);

			
			
			String sortColumn = ConfigControler.GetUserConfigValue("AttendanceSubjectSortColumnName", "");
			bool sortFlag = ConfigControler.GetUserConfigValue("AttendanceSubjectSortAccending", false);
			ucAttPanel = new ucMainAttendancePanel();
			ucSubjectTable = new UcMainSubjectTable(this, dataunitEntity, selectDataUnitID_Year, ucAttPanel, sortColumn, sortFlag);
			ucAttPanel.setSubjectTable(ucSubjectTable);
			TestData parentTestData = getTargetTestData(selectDataUnitID_Year, TestData.EnumTestType.att_year);

			if (parentTestData != null)
			{
				DataSet parentDs = dataunitEntity.GetDataunitDs(parentTestData.id);
				String yearStr = "";
				// Same year-label rule as in setTabControl: the option table is read only when the
				// key table has a row, and the last att_Year row wins.
				if (parentDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
				{
					foreach (DataRow dr in parentDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
					{
						String optionName = (String)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
						if (optionName == "att_Year")
						{
							yearStr = dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
						}
					}
				}
				ucAttPanel.setYearStr(yearStr + "年度　" + parentTestData.name);


			}

			
			long dataUnitId = ucSubjectTable.getSelectionDataUnitID();
			ucWorkTable = new UcMainWorkTable(this, dataunitEntity, dataUnitId, ucAttPanel);

			ucAttPanel.setWorkTable(ucWorkTable);

			ucMainPanel_P = new UcMainPanel_Point();
			ucMainPanel_A = new UcMainPanel_Attendance();

			ucMainPanel_A.pnlYearInfo.Children.Add(ucSbjFillterPanel);

			// As in setTabControl, -1 means no subject is selected and the empty-state handler
			// runs; otherwise the work table is rebuilt for the selected row.
			if (ucSubjectTable.getSelectionDataUnitID() == -1)
			{
				SelectionChanged_Table(-1, TestData.EnumTestType.att_subject);
			}
			else
			{
				ucWorkTable = new UcMainWorkTable(this, dataunitEntity, ucSubjectTable.getSelectionDataUnitID(), ucAttPanel);
				ucAttPanel.setWorkTable(ucWorkTable);
			}

			ucTvData = null;
			for (int j = 0; j < tabCnt; j++)
			{
				TabItem newTab = new TabItem();
				newTab.Header = tabNames[j];

				// Main-menu visibility is fixed for attendance-only mode. The folder, exam, test
				// and year-creation items end up collapsed, because the later Collapsed on
				// MenuItemCreateYear overrides the earlier Visible, while the attendance, subject
				// and year-change items are shown.
				MenuItemCreateYear.Visibility = Visibility.Visible;
				MenuItemAttendanceSetting.Visibility = Visibility.Visible;
				MenuItemAttendanceFillterSetting.Visibility = Visibility.Visible;
				MenuItemCreateFolder.Visibility = Visibility.Collapsed;
				MenuItemCreateExam.Visibility = Visibility.Collapsed;
				MenuItemCreateTest.Visibility = Visibility.Collapsed;
				MenuItemCreateYear.Visibility = Visibility.Collapsed;
				MenuItemChangeYear.Header = "年度変更(_Y)";
				MenuItemChangeYear.Visibility = Visibility.Visible;
				MenuItemCreateSubject.Visibility = Visibility.Visible;

				{
					ucMainPanel_A.panel_View.Children.Add(ucAttPanel);
					newTab.Content = ucMainPanel_A;
				}

				ucTabCon.mainTab.Items.Add(newTab);

			}
			ucTabCon.mainTab.SelectedIndex = 0;
			mainDockPanel.Children.Add(ucTabCon);
		}


		/// <summary>
		/// Computes the attendance alarm data for the target year on a loading dialog, then asks
		/// whether to open the filter window when any result table exists.
		/// </summary>
		private void checkAttendanceAlart(double AttendancePercent, int tmpAbsentCount, int days)
		{
			List<string[]> namelistColumnArrayList = null;
			List<List<string>> isKeyColumnsList = null;
			List<List<long>> yearIdsList = null;
			DataSet attendanceAlartDs = null;

			// The work runs in the handler given to FormLoadingRing and writes into the captured
			// locals, which are read only after ShowDialog returns and the ring has closed.
			using (FormLoadingRing loadingRing = new FormLoadingRing(new DoWorkEventHandler((sender2, e2) =>
			{
				attendanceAlartDs = getAttendanceAlartDs_TargetYear(this, AttendancePercent, tmpAbsentCount, days, out namelistColumnArrayList, out isKeyColumnsList, out yearIdsList);
			}), null))
			{
				Point screenPoint = new Point(0, 0);
				try
				{
					// PointToScreen throws InvalidOperationException when the window has no
					// presentation source; the ring is then placed relative to the screen origin.
					screenPoint = this.PointToScreen(new Point(0, 0));
				}
				catch (InvalidOperationException)
				{
					screenPoint = new Point(0, 0);
				}
				// Centers the ring on the window; for example, a window at (100,50) sized 800x600
				// and a ring of 200x100 gives (100+400-100, 50+300-50) = (400,300).
				loadingRing.Location = new System.Drawing.Point((int)(screenPoint.X + this.Width / 2 - loadingRing.Width / 2), (int)(screenPoint.Y + this.Height / 2 - loadingRing.Height / 2));
				loadingRing.ShowDialog();
			}

			// A null data set or one with no tables means nothing exceeded the limits, so no
			// message is shown.
			if (attendanceAlartDs != null && attendanceAlartDs.Tables.Count > 0)
			{
				MessageBoxResult answer = MessageBox.Show(days.ToString() + "日間で出席率または欠席数が基準より多い学生が存在します。\n確認しますか?",
					ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
				if (answer == MessageBoxResult.OK)
				{
					callAttendanceFillterWindow(this, days, attendanceAlartDs, tmpAbsentCount, AttendancePercent, namelistColumnArrayList, isKeyColumnsList, yearIdsList);
				}
			}
		}


		/// <summary>
		/// Builds the alarm table for the given years; only the first id in childrenYearIdList is
		/// used to load the namelist base properties, so the list must not be empty. The numeric
		/// limits are passed on as strings.
		/// </summary>
		private System.Data.DataTable getAttendanceAlartDt(MainWindow w, List<long> childrenYearIdList, AttendanceEntity attendanceEntity, int absetnCount, double attendanceRate, int dayStr, out string[] nameColumnArray, out List<string> isKeyColumnList)
		{
			DataTable resultDt = null;
			DataTable namelistDt = MainModel.GetNamelistbaseProperties_Year(w.dataunitEntity, childrenYearIdList[0], childrenYearIdList[0], w.markKunSettingFilePath,w.settingConnectionString, settingDbType);
			
			resultDt = attendanceEntity.getAttendanceAlartTable(namelistDt, childrenYearIdList, absetnCount.ToString(), attendanceRate.ToString(), dayStr, out nameColumnArray, out isKeyColumnList);

			return resultDt;
		}



		///  TestTabItem Event
		// Event item content
		public static void call_Tab_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e, MainWindow _w, int selectedTabIndex)
		{
			// Dispatches on the tab header text rather than the index, so renaming the "出席管理"
			// header would send every tab down the scoring branch.
			TabItem ti = (TabItem)_w.ucTabCon.mainTab.Items[selectedTabIndex];
			if (ti.Header.ToString() == "出席管理")
			{
				// When no year is selected, the year picker opens; if it returns false, tab 0 is
				// selected again and nothing else changes.
				if (_w.getTargetTestData(_w.selectDataUnitID_Year, TestData.EnumTestType.att_year) == null)
				{
					if (!CallYearSelectWindow(_w))
					{
						ti = (TabItem)_w.ucTabCon.mainTab.Items[0];
						ti.IsSelected = true;
						return;
					}
				}
				_w.MenuItemAttendanceSetting.Visibility = Visibility.Visible;
				_w.MenuItemAttendanceFillterSetting.Visibility = Visibility.Visible;
				_w.MenuItemCreateSubjectFromExcel.Visibility = Visibility.Visible;
				_w.MenuItemCreateFolder.Visibility = Visibility.Collapsed;
				_w.MenuItemCreateExam.Visibility = Visibility.Collapsed;
				_w.MenuItemCreateTest.Visibility = Visibility.Collapsed;
				_w.MenuItemChangeYear.Visibility = Visibility.Visible;
				_w.MenuItemCreateSubject.Visibility = Visibility.Visible;

				// The alarm check runs at most once per time IsDisplayAttendanceAlarm is set,
				// because the flag is cleared right after. The percent is stored as an int and
				// widened to double.
				if (_w.IsDisplayAttendanceAlarm)
				{
					double attendanceRate = ConfigControler.GetUserConfigValue<int>("AttendanceFillterPercent", 50);
					int absentCount = ConfigControler.GetUserConfigValue<int>("AttendanceFillterAbsentCount", 3);
					int dayStr = ConfigControler.GetUserConfigValue<int>("AttendanceFillterDays", 8);
					_w.checkAttendanceAlart(attendanceRate, absentCount, dayStr);
					_w.IsDisplayAttendanceAlarm = false;
				}

				// With no subject selected, the stack panel shows the plain subject view;
				// otherwise the subject selection handler runs for the selected row.
				long dataUnitId = _w.ucSubjectTable.getSelectionDataUnitID();
				if (dataUnitId == -1)
				{
					_w.stackPanel.Children.Clear();
					_w.stackPanel.Children.Add(_w.ucSubject);
				}
				else
				{
					call_SelectionChanged_Table(dataUnitId, _w, TestData.EnumTestType.att_subject);
				}

				// A null ucTvData is how EditWork and CallCreateAttSubjectWindow tell that the
				// attendance tab is active.
				_w.ucTvData = null;
			}
			else
			{
				// Restores ucTvData from the scoring panel, which expects the tree to be the
				// panel's first child.
				_w.ucTvData = (UcTreeView)_w.ucMainPanel_P.panel_View.Children[0];
				TestData selectedData = _w.ucTvData.tvData.SelectedItem as TestData;
				if(selectedData != null)
				{
					// Setting IsSelected to false and then true makes the value change even when
					// the node was already selected; with no selection, the first root node is
					// used, so the tree must have at least one item.
					selectedData.IsSelected = false;
					selectedData.IsSelected = true;
				}
				else
				{
					TestData examFolderTestData = _w.ucTvData.tvData.Items[0] as TestData;
					examFolderTestData.IsSelected = false;
					examFolderTestData.IsSelected = true;
				}
				
				// Reverses the attendance menu state: the attendance items are hidden and the
				// folder, exam and test creation items are shown.
				_w.MenuItemAttendanceSetting.Visibility = Visibility.Collapsed;
				_w.MenuItemAttendanceFillterSetting.Visibility = Visibility.Collapsed;
				_w.MenuItemCreateSubjectFromExcel.Visibility = Visibility.Collapsed;
				_w.MenuItemCreateFolder.Visibility = Visibility.Visible;
				_w.MenuItemCreateExam.Visibility = Visibility.Visible;
				_w.MenuItemCreateTest.Visibility = Visibility.Visible;
				_w.MenuItemChangeYear.Visibility = Visibility.Collapsed;
				_w.MenuItemCreateSubject.Visibility = Visibility.Collapsed;
			}
		}
		///  TestTabItem_Event


		


		///  TestTreeViewItem_Content
		// [ TestTreeViewItem_Content ] ///////////////////////////////////////////////////////////////////

		public static void Call_TreeViewItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e, MainWindow w)
		{
			w.TreeViewItem_MouseRightButtonDown(sender, e);
		}
		// [ TreeViewItem_Content_End ] ////////////////////////////////////////////////////////////


		///  SubjectTable_Content
		// [ SubjectTable_Content ] ///////////////////////////////////////////////////////////////////

		

		public static void call_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e, MainWindow _w)
		{
			_w.SelectionChanged(sender, e);
		}


		// [ SubjectTable_Content_End ] ////////////////////////////////////////////////////////////



	


		public static void callFillterRowDayAndHour(MainWindow w, List<string> checkList_Days, List<string> checkList_Hour, string fillterStr, long parentID)
		{
			w.changevisibleRowChildren(w, parentID, checkList_Days, checkList_Hour, fillterStr);
		}


		///  attendance_Content
		//[ attendance_Content ]------------------- FillterAndSort ----------------------------------
		private void changevisibleRowChildren(MainWindow w, long yearID, List<string> checkList_Days, List<string> checkList_Hour, string fillterStr)
		{
			// The filter is applied to the subject table first, then the work table reloads for
			// whatever subject row stays selected after filtering.
			ucSubjectTable.setFillterDt(checkList_Days, checkList_Hour, fillterStr);
			ucWorkTable.setDataSource(ucSubjectTable.getSelectionDataUnitID());
		}
		//[ SubjectTable_Content_End ]-------------------------------------------------------------- 
		// [ attendance_Content_End ] ////////////////////////////////////////////////////////////

		// 出席状況設定
		private void MenuItemAttendanceSetting_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// The same table shown in the dialog is the one saved afterward. Depending on the
			// dialog's flag, the symbol settings are written either as a full update or as an
			// update only.
			DataTable resultDt = attendanceSymbolControler.getAttendanceSettingFromBace();

			AttendanceSettingUI.AttendanceSettingWindow dialog = new AttendanceSettingUI.AttendanceSettingWindow(resultDt, System.Windows.Visibility.Visible);
			dialog.Icon = this.Icon;
			dialog.Owner = this;
			bool result = bool.Parse(dialog.ShowDialog().ToString());


			if (result)
			{
				// dt保存
				if (dialog.updateAllSubjectFlag)
				{
					attendanceSymbolControler.setAttendanceSettingForBace_AllUpdate(resultDt);
				}
				else
				{
					attendanceSymbolControler.setAttendanceSettingForBace_OnlyUpdate(resultDt);
				}
				
			}
		}

		// フィルター基準設定
		private void MenuItemAttendanceFillterSetting_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Defaults when nothing is saved: 50 percent, 3 absences and 8 days. These keys and
			// defaults match those read in call_Tab_SelectionChanged.
			int attendancePercent = ConfigControler.GetUserConfigValue<int>("AttendanceFillterPercent", 50);
			int absentCount = ConfigControler.GetUserConfigValue<int>("AttendanceFillterAbsentCount", 3);
			int days = ConfigControler.GetUserConfigValue<int>("AttendanceFillterDays", 8);

			AttendanceOutputUI.AttendanceAlartSettingWindow dialog = new AttendanceOutputUI.AttendanceAlartSettingWindow(days, attendancePercent, absentCount);
			dialog.Icon = this.Icon;
			dialog.Owner = this;
			bool result = bool.Parse(dialog.ShowDialog().ToString());


			if (result)
			{
				// Values are saved as strings and read back as ints by GetUserConfigValue<int>;
				// they take effect at the next alarm check.
				ConfigControler.SetUserConfigValue("AttendanceFillterPercent", dialog.AttendancePercent.ToString());
				ConfigControler.SetUserConfigValue("AttendanceFillterAbsentCount", dialog.AbsentCount.ToString());
				ConfigControler.SetUserConfigValue("AttendanceFillterDays", dialog.Days.ToString());
			}
		}





		/// <summary>
		/// Opens the folder dialog on a fresh data set; on OK, the resulting data is inserted under
		/// parentID. The data set is disposed whether or not the dialog is accepted.
		/// </summary>
		public static void CallCreateFolderWindow(MainWindow w, long parentID, TestData.EnumTestType testType = TestData.EnumTestType.folder)
		{
			DataSet dataunitDs = w.dataunitEntity.GetDataunitDs(newData);
			FolderWindow dialog = new FolderWindow(ref w.dataunitEntity, dataunitDs, parentID, w.markKunSetting, testType);
			dialog.Owner = w;
			bool? result = dialog.ShowDialog();
			if (result == true)
			{
				SetTestData(w, dialog.dataunitDs, parentID);
			}
			dataunitDs.Dispose();
		}

		/// <summary>
		/// Same flow as CallCreateFolderWindow, but for a year node, and the settings file path is
		/// passed in place of the settings object.
		/// </summary>
		public static void CallCreateYearindow(MainWindow w, long parentID)
		{
			DataSet dataunitDs = w.dataunitEntity.GetDataunitDs(newData);
			YearWindow dialog = new YearWindow(ref w.dataunitEntity, dataunitDs, parentID, w.markKunSettingFilePath);
			dialog.Owner = w;
			bool? result = dialog.ShowDialog();
			if (result == true)
			{
				SetTestData(w, dialog.dataunitDs, parentID);
			}
		}

		/// <summary>
		/// Creates a subject under parentID. The parent node comes from the scoring tree when it
		/// has items, and otherwise from the selected year, so a year must be selected on the
		/// attendance tab.
		/// </summary>
		public static void CallCreateAttSubjectWindow(MainWindow w, long parentID)
		{
			DataSet dataunitDs = w.dataunitEntity.GetDataunitDs(newData);

			TestData selectedNodeTestData = null;

			if (w.ucTvData != null && w.ucTvData.tvData.Items.Count > 0)
			{
				selectedNodeTestData = GetTestData(w.ucTvData.tvData, parentID);
			}
			else
			{
				selectedNodeTestData = w.getTargetTestData(w.selectDataUnitID_Year, TestData.EnumTestType.att_year);
			}


			// Collects the names of the parent's existing children and passes them to the subject
			// dialog.
			List<string> subjectList = new List<string>();

			foreach (TestData test in selectedNodeTestData.children)
			{
				subjectList.Add(test.name);
			}

			DataSet parentDs = w.dataunitEntity.GetDataunitDs(selectedNodeTestData.id);
			AttendanceEntity _attendanceEntity = AttendanceEntity.CreateAttendanceEntity(w.settingConnectionString, settingDbType);

			SubjectWindow dialog = new SubjectWindow(w.dataunitEntity, dataunitDs, parentID, w.markKunSettingFilePath,
			w.sheetInfoConnectionString, w.customSheetDirectoryPath, subjectList, _attendanceEntity);
			dialog.Owner = w;
			{
				bool? result = dialog.ShowDialog();
				if (result == true)
				{
					// The new subject's id is read from the first key-table row of the dialog's
					// data set.
					long selectDataunitID = (long)dialog.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()];
					if(w.ucTvData != null && w.ucTvData.tvData.Items.Count>0)
					{
						SetTestData(w, dialog.dataunitDs, parentID);
					}
					else
					{
						// On the attendance tab, the node is added under the year, the subject
						// table reloads, the new row is selected at column 1, and the panel's
						// subject label is refreshed.
						SetTestData_Att(w, dialog.dataunitDs, parentID, TestData.EnumTestType.att_year);
						w.ucSubjectTable.setDataSource(w.selectDataUnitID_Year);
						w.ucSubjectTable.DataGridSelectCell(w.ucSubjectTable.getRowIndex(selectDataunitID), 1);
						w.ucAttPanel.setSubjectStr(w.ucSubjectTable.getSelectSubjectName());
					}

					TestData testData_Subject = w.getTargetTestData(selectDataunitID, TestData.EnumTestType.att_subject);
					// 未登録の名簿プロパティを登録する
					DataTable namelistBasePropertiesDt = GetNamelistBasePropertiesDt(w, testData_Subject);
					NamelistEntity namelistEntity = new NamelistEntity(w.dataunitEntity.ConnectionString, testData_Subject.id, namelistBasePropertiesDt, settingDbType);
					NamelistManager.RegistUnregisteredProperties(w.dataunitEntity.ConnectionString, ref namelistEntity);

					DataTable attendanceSettingFromLocalDt = attendanceSymbolControler.getAttendanceSettingFromLocal(selectDataunitID);
					attendanceSymbolControler.setAttendanceSettingForLocal(selectDataunitID, attendanceSettingFromLocalDt, w.rootSaveDirectoryPath);

					// Reapplies the current filter panel settings so that the new row follows the
					// active day, hour and text filters.
					w.changevisibleRowChildren(w, parentID, w.ucSbjFillterPanel.checkList_Days, w.ucSbjFillterPanel.checkList_Hour, w.ucSbjFillterPanel.tbxSubjectFillter.Text);
				}
			}
			


		}

		
		public void call_EditWork_Click(Object sendet, RoutedEventArgs e)
		{
			EditWork(TestData.EnumTestType.test);
		}


		/// <summary>
		/// Edits the selected work item. On the attendance tab it is found from the panel's
		/// selected work id and its parent node; on the scoring tab it comes from the tree's
		/// selection and a lookup by parentID. Either way, a selection is required.
		/// </summary>
		private void EditWork(TestData.EnumTestType testType)
		{
			TestData selectedTestData = null; // 選択中のノードデータ
			TestData parentTestData = null; // ↑の親ノードデータ

			if (ucTvData == null)
			{
				long selectSubJectID = ucAttPanel.getSelectionDataUnitID_Work();
				selectedTestData = getTargetTestData(selectSubJectID, TestData.EnumTestType.att_coursework);
				parentTestData = selectedTestData.parent;
			}
			else
			{
				selectedTestData = ucTvData.tvData.SelectedItem as TestData;
				parentTestData = GetTestData(ucTvData.tvData, selectedTestData.parentID);
			}

			//编辑的DataSet
			DataSet dataunitDs_Work = dataunitEntity.GetDataunitDs(selectedTestData.id);
			DataSet dataunitDs = dataunitEntity.GetDataunitDs(selectedTestData.parentID);
			List<string> testNameList = new List<string>();
			// Sibling names exclude the edited item; for example, editing B under A, B, C passes
			// [A, C] to the dialog.
			foreach (TestData td in parentTestData.children)
			{
				if (selectedTestData.id != td.id)
				{
					testNameList.Add(td.name);
				}
			}
			WorkWindow dialog = new WorkWindow(dataunitEntity, dataunitDs_Work,
				selectedTestData.parentID, selectDataUnitID_Year, testType,
				  sheetInfoConnectionString, customSheetDirectoryPath, markKunSettingFilePath, testNameList);
			dialog.Owner = this;
			dialog.Icon = this.Icon;

			bool? result = dialog.ShowDialog();
			if (result == true)
			{
				// On OK, the node name is taken from the dialog's key table. On the attendance
				// tab, the work table reloads under the parent, and the row that was selected
				// before is found by id and selected again.
				selectedTestData.name = (string)dialog.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
				if (ucTvData != null && ucTvData.tvData.Items.Count > 0)
				{
					selectedTestData.name = (string)dialog.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
				}
				else
				{
					long selectDataunitID = ucWorkTable.getSelectionDataUnitID();

					ucWorkTable.setDataSource(parentTestData.id);
					ucWorkTable.DataGridSelectCell(ucWorkTable.getRowIndex(selectDataunitID), 1);
				}

				// The status refresh runs after the name and table updates, for both tabs.
				SetStatusOfTest(selectedTestData);
			}
		}



		///  TestRecentContextMenu_Event
		//  科目一覧 右クリックメニュー

		
		

		protected virtual void setYearContextMenu(TestData testData, ref ContextMenu cMenu)
		{
			// The attendance entries need both the 出欠管理 license option and a positive year check
			// from MainModel, on top of each entry's visibility setting; 科目作成 depends only on its
			// setting.
			long id = 0;
			bool isATT_Year = false;
			if (Definition.License.License.GetLicense().CheckExistOption("出欠管理") && MainModel.checkAttYearStatus(testData, settingConnectionString, out id))
			{
				isATT_Year = true;
			}

			if (markKunSetting.isVisibleBtnSubjectCreateY)
			{
				cMenu.Items.Add(getMenuItem("科目作成", CreateAttSubject_Click));
			}
			if (markKunSetting.isVisibleBtnAttendanceCreateY && isATT_Year)
			{
				cMenu.Items.Add(getMenuItem("出席率一覧", AttendanceRateWindow_Click));
			}
			if (markKunSetting.isVisibleBtnDetailCreateY && isATT_Year)
			{
				cMenu.Items.Add(getMenuItem("学生別詳細", AttendanceStudentDetailWindow_Click));
			}
			if (markKunSetting.isVisibleBtnAlartCreateY && isATT_Year)
			{
				cMenu.Items.Add(getMenuItem("学生別出欠確認", AttendanceAlartWindow_Click));
			}
			// Edit and delete are always added, whatever the settings and license.
			cMenu.Items.Add(getMenuItem("集計データ情報変更", EditYear_Click));
			cMenu.Items.Add(getMenuItem("削除", Remove_Click));

		}

		protected virtual void setWorkContextMenu(TestData testData, ref ContextMenu cMenu)
		{
			// Whether answer settings are in use decides both the 正解配点登録 entry and, together with
			// the output flag and the free-licence check, the 帳票出力 entry.
			bool isUsedAnswerSetting;
			isUsedAnswerSetting = getIsUsedAnswerSetting(testData);

			if (markKunSetting.isVisibleBtnAnswerSettingW)
			{
				if (isUsedAnswerSetting)
				{
					cMenu.Items.Add(getMenuItem("正解配点登録", QuestionSetting_Click));
				}					
			}

			if (markKunSetting.isVisibleBtnReadW)
			{
				// Each entry's enabled state copies the enabled state of the matching button on
				// the work or test view at the moment the menu is built, so the menu reflects that
				// moment only.
				MenuItem item = getMenuItem("シート読み取り", ReadSheet_Click);
				item.IsEnabled = ucWork.btnRead.IsEnabled;
				cMenu.Items.Add(item);
			}
			if (markKunSetting.isVisibleBtnReadCsvW)
			{
				MenuItem item = getMenuItem("csv読み取り", Readcsv_Click);
				item.IsEnabled = ucTest.btnReadCsv.IsEnabled;
				cMenu.Items.Add(item);
			}
			if (markKunSetting.isVisibleBtnCorrectW)
			{
				MenuItem item = getMenuItem("データ確認・修正", CorrectData_Click);
				item.IsEnabled = ucWork.btnCorrect.IsEnabled;
				cMenu.Items.Add(item);
			}
			if (markKunSetting.isVisibleBtnScoreResultW)
			{
				MenuItem item = getMenuItem("採点結果表示", ScoringResult_Click);
				item.IsEnabled = ucWork.btnScoreResult.IsEnabled;
				cMenu.Items.Add(item);
			}

			if (markKunSetting.isVisibleBtnOutoputW && MainModel.checkFreeLicenceForMarkkun3(testData, settingConnectionString, dataunitEntity) && isUsedAnswerSetting)
			{
				MenuItem item = getMenuItem("帳票出力", Output_Click);
				item.IsEnabled = ucWork.btnCorrect.IsEnabled;
				cMenu.Items.Add(item);
			}

			if (testData.testType == TestData.EnumTestType.test)
			{
				cMenu.Items.Add(getMenuItem("講義情報変更", EditWork_Click));
			}
			else
			{
				cMenu.Items.Add(getMenuItem("講義情報変更", EditWork_Click));
			}
			// Delete is always the last entry.
			cMenu.Items.Add(getMenuItem("削除", Remove_Click));
		}
		//  TestRecentContextMenu_Event_End

	}
}
