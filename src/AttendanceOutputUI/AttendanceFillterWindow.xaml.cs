/*
 * Shows attendance result tables in a window laid over its owner, and exports the selected table
 * to CSV or Excel. On load, each DataTable of the supplied DataSet becomes a ucDgScoringResullt
 * grid, with one tab per table when there are several. An attendance filter control is built from
 * the percent, absence-count, filter-index and day settings. selectTabIndex picks both the table
 * to export and the entries of three parallel lists passed to the student detail dialog. Columns
 * whose "Visible" extended property is "False" are dropped from the exported copy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Core;
using Core.Forms;
using Microsoft.Win32;
using AttendanceOutputIF;

namespace AttendanceOutputUI
{
    public partial class AttendanceFillterWindow : Window
    {
        /// <summary>
        /// Indexed by selectTabIndex in callStudentDetail, like PropertyKeyNameArrayList and
        /// IsKeyColumnsList, so all three need one entry per table of displayDs, in the same order.
        /// </summary>
        private List<List<long>> ChildrenYearIdsList;
        /// <summary>
        /// Kept only to be handed unchanged to the TargetStudentDetail dialog.
        /// </summary>
        private String connectionString;
        private List<string[]> PropertyKeyNameArrayList;
        private List<List<string>> IsKeyColumnsList;
        /// <summary>
        /// Created in Window_Loaded from the attendance settings and Date, then added to
        /// pnlAttendanceFillter.
        /// </summary>
        private UcAttendanceFillter_Alart ucNewAttFillter;


        //（フィルタとして表示する値のためのデータを入れるListのDictionary）
        //（今回は横持ちで、列名がDictionaryのKey、Valueは（時間割番号）＋（科目名）なので、Dictionaryのオブジェクト生成の時点で対応する時間割番号ー科目名のLIstを設定しています。）
        private Dictionary<string, List<UcNumberValue>> ucNumValueListDictionary;
           

        //（後でフィルタ条件を受け取るためのType別フィルタDictionary）
        private Dictionary<string, string> KeyValueFillterDictionary;

        #region 表示情報で使用しているメンバ
        /// <summary>
        /// Held by reference, so the column renames and hidden markers set in Window_Loaded also
        /// change the caller's DataSet.
        /// </summary>
        protected DataSet displayDs;
        private ucDgScoringResullt mem_ucDgScoringResullt;    //（得点結果参照TabのGridコントロールを保持するためのメンバ）
        /// <summary>
        /// Created only when displayDs holds more than one table; it stays null otherwise, and
        /// selectTabIndex then stays 0.
        /// </summary>
        private TabControl tabScoringResult;
        #endregion


        #region 個人情報で使用しているメンバ
        private DataSet NamelistbasePropertiesDs            // 学級の基準表示情報用データセット		
                  = null;
        private DataTable NamelistbasePropertiesDt          // 学級の基準表示情報用データテーブル		
                  = null;
        #endregion


        //---変更対象箇所↓
        private DateTime EndDate;
        /// <summary>
        /// Day count of the target period; 0 marks the day-count columns hidden, and the value is
        /// also passed to the filter control and the detail dialog.
        /// </summary>
        private Int32 Date;
        /// <summary>
        /// These initializers read user-config defaults first, but the constructor body runs
        /// afterwards and overwrites all three with its arguments.
        /// </summary>
        private int AttendancePercentValue = Core.ConfigControler.GetUserConfigValue<int>("AttendancePercentValue", 100);
        private int AttendanceAbsenceCountValue = Core.ConfigControler.GetUserConfigValue<int>("AttendanceAbsenceCountValue", 0);
        private int AttendanceFillterIndex = Core.ConfigControler.GetUserConfigValue<int>("AttendanceFillterIndex", 0);
        private DateTime StartDate = DateTime.Now;
        private bool ExistFillter = false;
        /// <summary>
        /// Index of the selected tab, and so of the table in displayDs and of the entries in the
        /// parallel lists; only mainTab_SelectionChanged updates it.
        /// </summary>
        private int selectTabIndex = 0;
        //---変更対象箇所↑

        #region コンストラクタ

        //学級の基準表示情報と学年IDのリストを持つコンストラクタ
        public AttendanceFillterWindow(String settingConnectionString,
                                         DataSet DisplayDs,
                                         int attendancePercentValue,
                                         int absenceCountValue,
                                         int attendanceFillterIndex,
                                         int date,
                                         List<string[]> namelistColumnArrayList,
                                         List<List<string>> isKeyColumnsList,
                                         List<List<long>> yearIdsList)
        {
            // The constructor only stores references; building grids and the filter control waits
            // for Window_Loaded, when Owner is available.
            InitializeComponent();
            connectionString = settingConnectionString;
            this.displayDs = DisplayDs;
            this.AttendancePercentValue = attendancePercentValue;
            this.AttendanceAbsenceCountValue = absenceCountValue;
            this.AttendanceFillterIndex = attendanceFillterIndex;
            this.Date = date;

            PropertyKeyNameArrayList = namelistColumnArrayList;
            IsKeyColumnsList = isKeyColumnsList;
            ChildrenYearIdsList = yearIdsList;
        }
        #endregion

        #region 共通メソッド

        // コントロールの初期化処理
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the owner's position and size, so Owner must be set before the window is
            // shown, or this throws NullReferenceException.
            this.Top = Owner.Top;
            this.Left = Owner.Left;
            this.Width = Owner.Width;
            this.Height = Owner.Height;

            // With several tables, each gets its own tab and grid; with exactly one, the grid goes
            // straight into the panel; with none, no grid is built.
            if (displayDs.Tables.Count > 1)
            {
                tabScoringResult = new TabControl();
                tabScoringResult.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(mainTab_SelectionChanged);
                for (int i = 0; i < displayDs.Tables.Count; i++)
                {
                    var dt = displayDs.Tables[i];

                    foreach (System.Data.DataColumn clm in dt.Columns)
                    {
                        // Half-width square brackets become 「 and 」 in every column name, so a
                        // column "A[1]" is renamed "A「1」".
                        clm.ColumnName = clm.ColumnName.Replace("[", "「").Replace("]", "」");
                    }

                    // With Date 0 the hidden markers are set before the grid for this table is
                    // created.
                    if (Date == 0)
                    {
                        SetVisibleColumns(ref dt);
                    }

                    var ucDgs = new ucDgScoringResullt(dt, this);
                    ucDgs.setDisplayDtToDataGrid();

                    var tabItem = new TabItem();
                    tabItem.Header = dt.TableName;
                    tabItem.Content = ucDgs;
                    tabScoringResult.Items.Add(tabItem);
                }
                panelScoringResult.Children.Add(tabScoringResult);
            }
            // 生徒別の場合のみテーブル1つで内容は合体しているので上記のtabScoringResultは使わない。
            else if(displayDs.Tables.Count == 1)
            {
                // The single table sits in no tab, so exports and detail lookups use index 0.
                DataTable dt = displayDs.Tables[0];

                if (Date == 0)
                {
                    SetVisibleColumns(ref dt);
                }

                foreach (System.Data.DataColumn clm in dt.Columns)
                { 
                    clm.ColumnName = clm.ColumnName.Replace("[", "「").Replace("]", "」"); 
                }

                mem_ucDgScoringResullt = new ucDgScoringResullt(dt, this);
                panelScoringResult.Children.Add(mem_ucDgScoringResullt);
                mem_ucDgScoringResullt.setDisplayDtToDataGrid();
            }

            // 得点結果参照TABの得点の結果を表示する処理。
            this.ContentRendered +=
                (s, ea) => Window_ContentRendered();

            // フィルタtab部の作成

            ucNewAttFillter = new UcAttendanceFillter_Alart(this.AttendancePercentValue, this.AttendanceAbsenceCountValue, this.AttendanceFillterIndex, Date, 0);
            // The filter control receives Date and the three attendance settings; it is the only
            // child added to pnlAttendanceFillter here.
            pnlAttendanceFillter.Children.Add(ucNewAttFillter);
        }

        /// <summary>
        ///  Targetが日の場合は"日間"の部分がなくなる。
        /// </summary>
        /// <param name="displayDt"></param>
        private void SetVisibleColumns(ref DataTable displayDt)
        {
            // For Date 5 the suffix would be "＿5日間", looking up "欠席数＿5日間" and "出席率＿5日間". It is
            // only called with Date 0, giving "＿0日間". Columns[...] returns null for a missing
            // name, so the following line then throws NullReferenceException.
            string day = "＿" + this.Date.ToString() + "日間";
            var dc = displayDt.Columns["欠席数" + day];
            // The flag is stored as the string false.ToString(), "False", the same form
            // removeColumnOutputDt compares against.
            dc.ExtendedProperties["Visible"] = false.ToString();     //（一覧を項目を隠す。）

            dc = displayDt.Columns["出席率" + day];
            dc.ExtendedProperties["Visible"] = false.ToString();     //（一覧を項目を隠す。）
        }


        /// <summary>
        /// （得点結果、順位結果の参照Tabを切り替えた際に行う処理です。）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mainTab_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Fires only for the multi-table TabControl; the stored index then selects both the
            // export table and the list entries for the detail dialog.
            this.selectTabIndex = this.tabScoringResult.SelectedIndex;
        }

        
        /// <summary>
        /// 【WPF-ReportConsoleでも使用】（科目配列から、どのTypeフィルタに対応した科目かが付随したUcNumberValueのListを作成して返す処理）
        /// </summary>
        /// <param name="propertyKeyNameArray">対象科目名の配列</param>
        /// <returns>Type別UcNumberValueList</returns>
        private List<UcNumberValue> setDisplayKeyNumberStr(string[] propertyKeyNameArray)
        {
            // Builds one UcNumberValue per name in array order. Each is paired with the stored
            // filter value, or "" when KeyValueFillterDictionary is null or lacks the name.
            // Duplicate names yield duplicate entries, and an empty array gives an empty list.
            var result = new List<UcNumberValue>();
            UcNumberValue number = null;
            string value = "";

            foreach (string keyPropertyName in propertyKeyNameArray)
            {
                // Reset for each name so a value found for one key does not carry over to the
                // next.
                value = "";

                if (KeyValueFillterDictionary != null && KeyValueFillterDictionary.Keys.Contains(keyPropertyName))
                {
                    value = KeyValueFillterDictionary[keyPropertyName];
                }

                number = new UcNumberValue(keyPropertyName, value);
                result.Add(number);
            }

            return result;
        }

        #endregion

        #region イベント

        //　更新ボタン処理
        private void btnFillter_Click(object sender, RoutedEventArgs e)
        {
            displayDt_Fillter();
        }

        private void displayDt_Fillter()
        {
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
        }

        //　closeボタン処理
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void Window_ContentRendered()
        {
        }

        private ScrollViewer GetScrollViewer(FrameworkElement fe)
        {
            // Depth-first search of the visual tree below fe that returns the first ScrollViewer
            // in child order, or null when there is none. Children that are not FrameworkElement
            // are skipped together with their subtrees.
            int childCount = VisualTreeHelper.GetChildrenCount(fe);

            for (int indexChild = 0; indexChild < childCount; ++indexChild)
            {
                var child = VisualTreeHelper.GetChild(fe, indexChild) as FrameworkElement;

                if (child == null)
                {
                    continue;
                }
                else if (child is ScrollViewer)
                {
                    return (ScrollViewer)child;
                }
                else
                {
                    // The search stops at the first hit, so a ScrollViewer nested inside another
                    // ScrollViewer is never reached.
                    var sv = GetScrollViewer(child);

                    if (sv != null)
                    {
                        return sv;
                    }
                }
            }
            return null;
        }

        //---変更対象箇所↓
        /// <summary>
        ///（CSV形式の出力ダイアログを出す処理）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCSV_Click(object sender, RoutedEventArgs e)
        {
            // Both export buttons share Output and differ only in the dialog filter string; the
            // Excel button offers .xlsx first, then .xls.
            this.Output("CSV（カンマ区切り）(*.csv)|*.csv");
        }

        /// <summary>
        /// (Excel形式の出力ダイアログを出す処理)　
        /// </summary>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            this.Output("Excelブック(*.xlsx)|*.xlsx|Excel 97-2003 ブック(*.xls)|*.xls");
        }
        //---変更対象箇所↑
        /// <summary>
        /// (保存先ダイアログを出して出力する処理）
        /// </summary>
        /// <param name="filter">保存先ダイヤログのBOX下側の形式選択欄に出力したい形式名を【拡張子）】という形で設定。　</param>
        protected virtual void Output(string filter)
        {
            // 直近で出力したフォルダを初期値にする。
            string dir = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
            // Falls back to the user's Documents folder when no directory is stored or the stored
            // one no longer exists.
            if (string.IsNullOrEmpty(dir) || Directory.Exists(dir) == false)
            {
                dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                FileName = "学生別一覧",
                InitialDirectory = dir,
                Filter = filter,
                FilterIndex = 0,
	            Title = "名前を付けて保存",
	            RestoreDirectory = true
            };

            // ShowDialog returns bool?, so only an explicit true, meaning the user confirmed a
            // file name, proceeds to the export.
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // dtを複製して、編集しないとinvalidお
                    DataTable dt = this.displayDs.Tables[selectTabIndex].Copy();
                    // Works on a copy because removeColumnOutputDt deletes columns; doing this on
                    // the displayed table would strip the hidden columns from the grid's data.
                    removeColumnOutputDt(ref dt);
                    // ファイル出力
                    FileCreator.OutputFile(dt, saveFileDialog.FileName, createNumberFormatList(dt));

                    // フォルダを開きますか？
                    FileInfo fi = new FileInfo(saveFileDialog.FileName);
                    ConfigControler.SetUserConfigValue("OutputDirectory", fi.Directory.ToString());
                    // Passes the output folder so the completion prompt can offer to open it.
                    OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。", this.Title, fi.Directory.FullName);
                }
                catch (FilePathContainsBlanketException ex)
                {
                    // Only these two exception types are reported, with the application display
                    // name as caption; any other exception from the export propagates out of the
                    // click handler.
                    MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Walks columns from the last one down to index 1, so removing a column does not shift the
        /// indices still to be visited. A column is removed only when its "Visible" property reads
        /// "False"; columns without the property stay.
        /// </summary>
        protected void removeColumnOutputDt(ref DataTable scoringResultDt)
        {
            // 得点結果の各科目～基本性格群のLPを逆順に。
            for (int clmIndex = scoringResultDt.Columns.Count - 1; clmIndex > 0; clmIndex--)
            {
                var dc = scoringResultDt.Columns[clmIndex];
                // 非表示列は出力から消す。
                if (dc.ExtendedProperties.ContainsKey("Visible"))
                {
                    // Calling ToString on the stored value lets both the string "False" and a
                    // boxed boolean false match.
                    if (dc.ExtendedProperties["Visible"].ToString() == false.ToString())
                    {
                        scoringResultDt.Columns.Remove(dc.ColumnName);
                    }
                }
            }
        }


        /// <summary>
        /// （対象生徒の詳細ダイアログを表示させる処理）
        /// </summary>
        /// <param name="targetDataRow"></param>
        public void callStudentDetail(DataRow targetDataRow)
        {
            // The three lists are parallel to displayDs.Tables; if selectTabIndex is at or beyond
            // any list's count, this throws ArgumentOutOfRangeException.
            string[] subjectNameStringArray = PropertyKeyNameArrayList[selectTabIndex];
            List<string> stringFixedColumns = IsKeyColumnsList[selectTabIndex];
            List<long> ChildrenYearIds = ChildrenYearIdsList[selectTabIndex];

            /*　　以下最後の引数　
　   　         内容：（対象生徒のデータ型によって（学年0、クラス1）がある）
                 例：学年 - クラス - 時間割
             */
            var dialog = new TargetStudentDetail(connectionString, ChildrenYearIds, targetDataRow, subjectNameStringArray, stringFixedColumns, false, Date);

            // The dialog is owned by this window and shares its icon and startup placement;
            // ShowDialog blocks until the detail dialog closes.
            dialog.Icon = this.Icon;
            dialog.Owner = this;
            dialog.WindowStartupLocation = this.WindowStartupLocation;
            dialog.ShowDialog();
        }


        /// <summary>
        ///　Excels出力時に特定の書式を入力し、Excel上の表示を変える。
        /// </summary>
        /// <param name="outputDt"></param>
        /// <returns></returns>
        protected List<ExcelDealer.NumberFormat> createNumberFormatList(DataTable outputDt)
        {
            // Returns a single entry with Excel's text format "@", given the bounds 1, 1 and
            // Rows.Count+1, Columns.Count. For 30 rows and 8 columns, the bounds are 31 and 8, one
            // row more than the data rows.
            List<ExcelDealer.NumberFormat> numberFormatList = new List<ExcelDealer.NumberFormat>();

            // 一覧全体を文字列書式で出力する。
            numberFormatList.Add(new ExcelDealer.NumberFormat(
                                                                 "",
                                                                 "@",
                                                                 1, 1,
                                                                outputDt.Rows.Count + 1,
                                                                outputDt.Columns.Count)
                                                                );

            return numberFormatList;
        }
        #endregion
    }
}
