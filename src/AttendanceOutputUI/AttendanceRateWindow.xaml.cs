/*
 * Builds an attendance table for one test on a background worker behind a loading dialog, binds it
 * to a read-only grid, and lets the user flip the subject columns between two display forms,
 * change a baseline value, and export the visible columns to CSV or Excel. setDataTable must run
 * before anything that reads displayDt or subjectColumnNameList, since it fills both.
 * DrawingDataGrid redoes the cell highlighting after first render, on every scroll, after a
 * display flip or baseline change, and on dispatcher timer ticks. Each DataColumn's "Visible"
 * extended property carries column visibility, and the grid, the display flip and the export all
 * read it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Core;
using AttendanceOutputIF;
using Definition;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;

namespace AttendanceOutputUI
{
	/// <summary>
	/// attendanceRateWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class AttendanceRateWindow : Window
	{
		protected long testID;
		/// <summary>
		/// Table bound to the grid; the display flip renames and re-flags its columns in place
		/// rather than rebuilding it.
		/// </summary>
		protected DataTable displayDt;
		/// <summary>
		/// Child subject ids for testID; an empty list when the dictionary has no entry, so the
		/// table builder never receives null.
		/// </summary>
		private List<long> ChildrenSubjectIdList;
		DataunitEntity dataUnitEntity;
		System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
		System.Windows.Forms.Timer updateTimer;
		private string connectionString;
		private DataTable attSettingSymbolDt;
		/// <summary>
		/// Current display form of the subject columns, flipped by setDisplayStr; DrawingDataGrid
		/// uses it to pick which column holds the percentage.
		/// </summary>
		private displayRateModeEnum DispRateMode = displayRateModeEnum.rate;

		private List<string> propertyKeyNameList;
		// 科目の列名のリスト
		private List<string> subjectColumnNameList;

		DataTable NamelistbasePropertiesDt;

		public AttendanceRateWindow(string settingConnectionString, long testID, DataunitEntity dataUnitEntity,
			Dictionary<long, List<long>> childrenSubjectIdList, DataTable namelistbasePropertiesDt)
		{
			InitializeComponent();
			connectionString = settingConnectionString;
			this.testID = testID;
			this.dataUnitEntity = dataUnitEntity;

			if (childrenSubjectIdList.ContainsKey(testID))
			{
				ChildrenSubjectIdList = childrenSubjectIdList[testID];
			}
			else
			{
				ChildrenSubjectIdList = new List<long>();
			}

			NamelistbasePropertiesDt = namelistbasePropertiesDt;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Copies the owner's bounds so the window opens over it; Owner must be set before the
			// window is shown or this throws.
			Top = Owner.Top;
			Left = Owner.Left;
			Width = Owner.Width;
			Height = Owner.Height;

			setDataTable();

			// The handler is attached here, but ticks only happen while the timer runs: during a
			// left-button hold on the grid, or after a display flip.
			dispatcherTimer.Tick += dispatcherTimer_Tick;
		}

		private void dataGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Holding the left button on the grid, for example while dragging the scroll bar,
			// keeps recoloring cells as rows come into view.
			dispatcherTimer.Start();
		}

		private void dataGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			dispatcherTimer.Stop();
		}

		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			// Each tick rereads the baseline from user config, with 50 as the default.
			DrawingDataGrid(Core.ConfigControler.GetUserConfigValue<int>("AttendanceBaselineRateValue", 50));
		}

		private void setDataTable()
		{
			attSettingSymbolDt = attendanceSymbolControler.getAttendanceSettingFromLocal(testID);

			// The lambda runs as the loading dialog's work; displayDt and subjectColumnNameList
			// are assigned there and only read after ShowDialog returns.
			using (FormLoadingRing w = new FormLoadingRing(new DoWorkEventHandler(
				(object sender2, DoWorkEventArgs e2) =>
				{
					displayDt = DisplayDtCreatorIF.CreateDisplayAttendanceRateDt_View(testID, 
					connectionString, Core.BaseDAO.DBType.SQLite,
					connectionString, Core.BaseDAO.DBType.SQLite,
					ChildrenSubjectIdList, dataUnitEntity, NamelistbasePropertiesDt, out subjectColumnNameList);
					
					foreach (DataColumn dc in displayDt.Columns)
					{
						dc.ColumnName = dc.ColumnName.Replace("[", "「").Replace("]", "」");
					}
				}), null))
			{
				System.Windows.Point point;
				try
				{
					point = PointToScreen(new System.Windows.Point(0, 0));
					throw new System.InvalidOperationException();
				}
				catch (System.InvalidOperationException ex)
				{
					point = new System.Windows.Point(0, 0);
				}
				// Centers the ring on the window: with point (0,0), an 800x600 window and a
				// 200x100 ring, Location is (300, 250).
				w.Location = new System.Drawing.Point((int)(point.X + Width / 2 - w.Width / 2), (int)(point.Y + Height / 2 - w.Height / 2));
				w.ShowDialog();
			}
			dgScoringResullt.CanUserAddRows = false;
			dgScoringResullt.DataContext = displayDt;

			// The first highlighting waits for ContentRendered because row containers do not exist
			// until the grid has rendered.
			ContentRendered += (s, ea) => { Window_ContentRendered(); };

			// An empty table leaves nothing to export, so both export buttons are disabled.
			if (displayDt.Rows.Count == 0)
			{
				btnExcel.IsEnabled = false;
				btnCSV.IsEnabled = false;
			}
		}

		private void Window_ContentRendered()
		{
			ScrollViewer scrollViewer = GetScrollViewer(dgScoringResullt);
			// Recoloring on scroll is needed because virtualized rows only get containers once
			// they scroll into view.
			scrollViewer.ScrollChanged += Scroll_ScrollChanged;

			//ウィンドウを開いたときは、ボタンの文字に応じたバーの色塗る（rate基準にしてる）
			DrawingDataGrid(Core.ConfigControler.GetUserConfigValue<int>("AttendanceBaselineRateValue", 50));
		}

		/// <summary>
		/// Depth-first search of the visual tree that returns the first ScrollViewer found,
		/// skipping children that are not FrameworkElements, or null when there is none.
		/// </summary>
		private ScrollViewer GetScrollViewer(FrameworkElement fe)
		{
			int vc = VisualTreeHelper.GetChildrenCount(fe);
			for (int i = 0; i < vc; i++)
			{
				var f = VisualTreeHelper.GetChild(fe, i) as FrameworkElement;
				if (f == null)
				{
					continue;
				}

				if (f is ScrollViewer)
				{
					return (ScrollViewer)f;
				}

				ScrollViewer sv = GetScrollViewer(f);
				if (sv != null)
				{
					return sv;
				}
			}

			return null;
		}

		private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			DrawingDataGrid(Core.ConfigControler.GetUserConfigValue<int>("AttendanceBaselineRateValue", 50));
		}

		private void dgScoringResullt_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			foreach (DataColumn dc in displayDt.Columns)
			{
				if (e.PropertyName == dc.ColumnName)
				{
					if (dc.ExtendedProperties.ContainsKey("Visible"))
					{
						// The flag is stored as text, so only the exact string of false ("False")
						// hides a column; columns without the property stay visible.
						if (dc.ExtendedProperties["Visible"].ToString() == false.ToString())
						{
							e.Column.Visibility = Visibility.Collapsed;
						}
					}
					break;
				}
			}

			// Sorting stays off so grid row index and displayDt row index stay the same, which
			// DrawingDataGrid relies on when it uses one index for both.
			e.Column.CanUserSort = false;
		}

		private void changeColumnVisible()
		{
			displayDt.AcceptChanges();

			for (int i = 0; i < dgScoringResullt.Columns.Count; i++)
			{
				// Grid columns are matched to DataColumns by header text because the display flip
				// renames columns after generation; columns without a "Visible" property keep
				// their current visibility.
				string colName = dgScoringResullt.Columns[i].Header.ToString();
				if (displayDt.Columns.Contains(colName))
				{
					DataColumn dc = displayDt.Columns[colName];

					if (dc.ExtendedProperties.ContainsKey("Visible"))
					{
						if (dc.ExtendedProperties["Visible"].ToString() == false.ToString())
						{
							dgScoringResullt.Columns[i].Visibility = Visibility.Collapsed;
						}
						else
						{
							dgScoringResullt.Columns[i].Visibility = Visibility.Visible;
						}
					}

				}

			}
		}

		protected virtual void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			// Cancels every edit, keeping the grid read-only; subclasses may override.
			e.Cancel = true;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btnCSV_Click(object sender, RoutedEventArgs e)
		{
			Output("CSV（カンマ区切り）(*.csv)|*.csv");
		}

		private void btnExcel_Click(object sender, RoutedEventArgs e)
		{
			Output("Excelブック(*.xlsx)|*.xlsx|Excel 97-2003 ブック(*.xls)|*.xls");
		}

		protected virtual void Output(string filter)
		{
			// Starts the dialog in the configured folder, falling back to the user's Documents
			// folder when the setting is empty or the folder does not exist.
			string outputFilePath = Core.ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
			if (outputFilePath == null || outputFilePath.Length == 0 || !Directory.Exists(outputFilePath))
			{
				outputFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}

			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.FileName = "出席率一覧_" + DataunitEntity.GetDataunitName(testID, connectionString, 
				Core.BaseDAO.DBType.SQLite);
			// The suggested name is "出席率一覧_" plus the data unit name, passed through ToSafetyName
			// before the dialog shows it.
			dlg.FileName = Normalization.ToSafetyName(dlg.FileName);
			dlg.InitialDirectory = outputFilePath;
			dlg.Filter = filter;
			dlg.FilterIndex = 0;
			dlg.Title = "名前を付けて保存";
			dlg.RestoreDirectory = true;

			if (dlg.ShowDialog() == true)
			{
				try
				{
					DataTable outputDt = (DataTable)dgScoringResullt.DataContext;
					// Exports a copy so that dropping hidden columns does not touch the table
					// bound to the grid.
					DataTable FileOutputDt = outputDt.Copy();

					removeColumnOutputDt(ref FileOutputDt);

					FileCreator.OutputFile(FileOutputDt, dlg.FileName, createNumberFormatList(FileOutputDt));

					FileOutputDt.Clear();


					FileInfo fileInfo = new FileInfo(dlg.FileName);
					Core.ConfigControler.SetUserConfigValue("OutputDirectory", fileInfo.Directory.ToString());

					Core.Forms.OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。",
						this.Title, fileInfo.Directory.FullName);
				}
				catch (FilePathContainsBlanketException ex)
				{
					System.Windows.MessageBox.Show(ex.Message, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
				}
				catch (System.IO.IOException ex)
				{
					System.Windows.MessageBox.Show(ex.Message, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		protected void removeColumnOutputDt(ref DataTable scoringResultDt)
		{
			// Walks backward so a removal does not shift columns not yet visited; the loop stops
			// before index 0, so the first column is never removed.
			for (int i = scoringResultDt.Columns.Count - 1; i > 0; i--)
			{
				DataColumn dc = scoringResultDt.Columns[i];
				if (dc.ExtendedProperties.ContainsKey("Visible"))
				{
					if (dc.ExtendedProperties["Visible"].ToString() == false.ToString())
					{
						scoringResultDt.Columns.Remove(dc.ColumnName);
					}
				}

			}
		}

		protected List<ExcelDealer.NumberFormat> createNumberFormatList(DataTable outputDt)
		{
			List<ExcelDealer.NumberFormat> fccList = new List<ExcelDealer.NumberFormat>();
			// One format entry with the Excel text code "@" covering 1, 1 to Rows.Count + 1,
			// Columns.Count; for 30 rows and 8 columns that is 1, 1, 31, 8.
			fccList.Add(new ExcelDealer.NumberFormat("", "@", 1, 1, outputDt.Rows.Count + 1, outputDt.Columns.Count));

			return fccList;
		}

		private void btnChangeDisplayRate_Click(object sender, RoutedEventArgs e)
		{
			setDisplayStr();
			DrawingDataGrid(Core.ConfigControler.GetUserConfigValue<int>("AttendanceBaselineRateValue", 50));
		}

		private void setDisplayStr()
		{
			var sw = System.Diagnostics.Stopwatch.StartNew();

			// Each case swaps the columns, records the new mode, and sets the button text.
			switch (DispRateMode)
			{
				case displayRateModeEnum.rate:
					displayChangeStr_RateToPercent();
					DispRateMode = displayRateModeEnum.percent;
					btnChangeDisplayRate.Content = "出席をパーセントで表示する";
					break;
				case displayRateModeEnum.percent:
					displayChangeStr_PercentToRate();
					DispRateMode = displayRateModeEnum.rate;
					btnChangeDisplayRate.Content = "出席を分数で表示する";
					break;
			}

			// Starts the dispatcher timer, which keeps redrawing until the next left-button
			// release on the grid stops it.
			dispatcherTimer.Start();

			sw.Stop();
			TimeSpan ts = sw.Elapsed;

		}

		private void displayChangeStr_RateToPercent()
		{

			DataColumn dc = null;

			// For a subject "国語", the shown column "国語" becomes hidden "国語" plus the rate suffix,
			// and hidden "国語" plus the percent suffix becomes shown "国語". The first rename must
			// free the name before the second column takes it, since a DataTable rejects duplicate
			// column names.
			foreach (string str in subjectColumnNameList)
			{
				dc = displayDt.Columns[str];
				dc.ExtendedProperties["Visible"] = false.ToString();
				dc.ColumnName = str + DisplayDtCreatorIF.get_colName_Rate();

				dc = displayDt.Columns[str + DisplayDtCreatorIF.get_colName_Per()];
				dc.ExtendedProperties["Visible"] = true.ToString();
				dc.ColumnName = str;
			}

			changeColumnVisible();
		}

		private void displayChangeStr_PercentToRate()
		{
			DataColumn dc = null;

			// Mirror of the percent flip, with the same rename order for the same reason.
			foreach (string str in subjectColumnNameList)
			{
				dc = displayDt.Columns[str];
				dc.ExtendedProperties["Visible"] = false.ToString();
				dc.ColumnName = str + DisplayDtCreatorIF.get_colName_Per();

				dc = displayDt.Columns[str + DisplayDtCreatorIF.get_colName_Rate()];
				dc.ExtendedProperties["Visible"] = true.ToString();
				dc.ColumnName = str;
			}

			changeColumnVisible();
		}

		private void updateTimer_Tick(object sender, EventArgs e)
		{
			// Stops the timer first, so each start of it yields exactly one redraw.
			updateTimer.Stop();
			DrawingDataGrid(Core.ConfigControler.GetUserConfigValue<int>("AttendanceBaselineRateValue", 50));
		}

		private void updateTimerStart()
		{
			// Each call creates a new one-shot timer with a 1 ms interval.
			updateTimer = new System.Windows.Forms.Timer();
			updateTimer.Tick += new EventHandler(this.updateTimer_Tick);
			updateTimer.Interval = 1;
			updateTimer.Start();
		}

		// ボタンクリックで表示設定
		private void btnChangeBase_Click(object sender, RoutedEventArgs e)
		{
			int baselineRateValue = Core.ConfigControler.GetUserConfigValue<int>(
				"AttendanceBaselineRateValue", 50);


			BaselineRateWindow w = new BaselineRateWindow(baselineRateValue, false, false);
			w.Icon = this.Icon;
			w.Owner = this;
			w.WindowStartupLocation = this.WindowStartupLocation;

			// On OK, the new baseline is saved to user config and used right away; on cancel
			// nothing changes.
			if (Boolean.Parse(w.ShowDialog().ToString()) == true)
			{
				Core.ConfigControler.SetUserConfigValue("AttendanceBaselineRateValue",
					w.BaselineRateValue.ToString());
				DrawingDataGrid(w.BaselineRateValue);
			}
		}

		private void DrawingDataGrid(int baselineRateValue)
		{
			Color color = System.Windows.Media.Colors.Transparent;
			color = System.Windows.Media.Color.FromRgb(255, 165, 0);

			var sw = System.Diagnostics.Stopwatch.StartNew();

			DataGridRow dataGridRow;
			System.Windows.Controls.DataGridCell dataGridCell = null;

			sw.Stop();
			var elapsedMilliseconds = sw.ElapsedMilliseconds;
			sw = System.Diagnostics.Stopwatch.StartNew();

			sw.Start();

			// Only realized rows have containers; the rest return null and are skipped, which is
			// why scrolling triggers a redraw.
			for (int rIdx = 0; rIdx < displayDt.Rows.Count; rIdx++)
			{
				dataGridRow = dgScoringResullt.ItemContainerGenerator.ContainerFromIndex(rIdx) as DataGridRow;

				if (dataGridRow != null)
				{
					for (int cIdx = 0; cIdx < dgScoringResullt.Columns.Count; cIdx++)
					{
						//科目が対象　かつ　列が表示されている場合
						if (subjectColumnNameList.Contains(dgScoringResullt.Columns[cIdx].Header.ToString())
							&& dgScoringResullt.Columns[cIdx].Visibility != Visibility.Collapsed)
						{
							// The cell is reached as the parent of the column's content element
							// for this row.
							dataGridCell = dgScoringResullt.Columns[cIdx].GetCellContent(dataGridRow).Parent as System.Windows.Controls.DataGridCell;

							//画面表示中の時
							if (IsInViewPort(dgScoringResullt, dataGridCell))
							{
								//出席率のcolumn名作成
								string columnName = dgScoringResullt.Columns[cIdx].Header.ToString();
								// In rate mode the shown column holds a fraction, so the
								// percentage is read from its suffixed partner; in percent mode
								// the shown column itself holds it.
								if (DispRateMode == displayRateModeEnum.rate)
								{
									columnName = columnName + DisplayDtCreatorIF.get_colName_Per();
								}

								// 出欠率取得
								string attendanceRate = "-";
								if (displayDt.Columns.Contains(columnName))
								{
									// Strips "%" so the text parses: "45.5%" becomes 45.5.
									attendanceRate = displayDt.Rows[rIdx].Field<string>(columnName).Replace("%", "");
								}

								// 基準値を下回っていたら色付
								double dAttendanceRate = 0;
								// A missing column, "-", or unparsable text clears the highlight.
								// With baseline 50, 45.5 gets orange and 50 does not, because
								// checkOverRate counts an equal value as reaching the baseline.
								if (attendanceRate != "-" && double.TryParse(attendanceRate, out dAttendanceRate) &&
									!checkOverRate(baselineRateValue, dAttendanceRate))
								{
									dataGridCell.Background = new SolidColorBrush(color);
									dataGridCell.BorderThickness = new Thickness(0, 0, 0, 0);
									dataGridCell.BorderBrush = new SolidColorBrush(Colors.Black);
								}
								else
								{
									dataGridCell.Background = new SolidColorBrush(Colors.Transparent);
									dataGridCell.Foreground = new SolidColorBrush(Colors.Black);
									dataGridCell.BorderBrush = new SolidColorBrush(Colors.Black);
									dataGridCell.BorderThickness = new Thickness(0, 0, 0, 0);
								}
							}
						}
					}
				}
			}

			sw.Stop();
			var elapsedMilliseconds2 = sw.ElapsedMilliseconds;


			System.Console.WriteLine("セル背景色 sw:" + sw.ElapsedMilliseconds);
		}

		/// <summary>
		/// Counts an element as visible when its top-left or bottom-right corner, mapped into grid
		/// coordinates, lies inside the grid's own bounds.
		/// </summary>
		private bool IsInViewPort(System.Windows.Controls.DataGrid dataGrid, DataGridRow dataGridRow)
		{
			if (dataGridRow == null || !dataGridRow.IsVisible)
			{
				return false;
			}

			Rect dataGridRowRect = dataGridRow.TransformToAncestor(dataGrid).TransformBounds(
				new Rect(0.0, 0.0, dataGridRow.ActualWidth, dataGridRow.ActualHeight));

			Rect viewPortRect = new Rect(0.0, 0.0, dataGrid.ActualWidth, dataGrid.ActualHeight);

			bool inView = viewPortRect.Contains(dataGridRowRect.TopLeft)
				|| viewPortRect.Contains(dataGridRowRect.BottomRight);

			return inView;
		}

		private bool IsInViewPort(System.Windows.Controls.DataGrid dataGrid, System.Windows.Controls.DataGridCell dataGridCell)
		{
			if (dataGridCell == null || !dataGridCell.IsVisible)
			{
				return false;
			}

			Rect dataGridRowRect = dataGridCell.TransformToAncestor(dataGrid).TransformBounds(
				new Rect(0.0, 0.0, dataGridCell.ActualWidth, dataGridCell.ActualHeight));

			Rect viewPortRect = new Rect(0.0, 0.0, dataGrid.ActualWidth, dataGrid.ActualHeight);

			// An element whose both corners lie outside, for example one wider than the grid on
			// both sides, counts as out of view.
			bool inView = viewPortRect.Contains(dataGridRowRect.TopLeft)
				|| viewPortRect.Contains(dataGridRowRect.BottomRight);

			return inView;
		}

		// アプリがデフォで50に設定されている。
		private bool checkOverRate(int baselineRateValue, double rate)
		{
			bool overRate = false;
			if (rate >= baselineRateValue)
			{
				overRate = true;
			}

			return overRate;
		}

		private class cellPosition
		{
			public int rIdx;
			public int cIdx;
		}

	}
}
