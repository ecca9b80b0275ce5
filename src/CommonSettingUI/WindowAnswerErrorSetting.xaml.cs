/*
 * Dialog for editing answer-error settings held in a copy of a DataTable whose rows carry
 * ColumnName, NoMarkError, MinCount and MaxCount. The constructor copies the table, turns the
 * Drawing icon into a WPF image, fills both range combo boxes with the column names and hides the
 * controls for any check the caller disabled. The grid is bound to the copy on Load. The user then
 * picks a start and an end row, and the range button writes the checkbox and count values into
 * every row between them. After ShowDialog returns true, the caller reads the edited table from
 * dTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace CommonSettingUI
{
    /// <summary>
    /// WindowAnswerErrorSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowAnswerErrorSetting : Window
    {
        private bool enableMarkCountError;

        /// <summary>
        /// 加工されたDataTable
        /// </summary>
        public DataTable dTable { get; private set; }

        /// <summary>
        /// WindowAnswerError.xaml
        /// </summary>
        /// <param name="icon"></param>
        /// <param name="dt"></param>
        /// <param name="enableNoMarkError"></param>
        /// <param name="enableMarkCountError"></param>
        public WindowAnswerErrorSetting(Icon icon, DataTable dt, bool enableNoMarkError = true, bool enableMarkCountError = true)
        {
            InitializeComponent();
            this.enableMarkCountError = enableMarkCountError;
            // Editing a copy means the caller's table stays unchanged, even when the dialog is
            // cancelled.
            dTable = dt.Copy();
            using (var ms = new MemoryStream())
            {
                // The icon is written to a memory stream so a BitmapImage can be decoded from it
                // for Window.Icon.
                icon.Save(ms);
                BitmapImage bImg = new BitmapImage();
                bImg.BeginInit();
                bImg.CacheOption = BitmapCacheOption.OnLoad; // これでStreamを閉じれる
                bImg.StreamSource = ms;
                bImg.EndInit();
                ms.Close();
                Icon = bImg;
            }
            SetComboBox(dTable);

            //--[20190918] 未入力問題のチェックの設定が行われない場合、コントロールを非表示にする
            if (!enableNoMarkError)
            {
                chkRangeUseNoMarkError.Visibility = Visibility.Collapsed;
                columnNoMarkErrorSetting.Visibility = Visibility.Collapsed;
            }

            //--[20190918] ２重マークの設定が行われない場合、コントロールを非表示にする
            if (!enableMarkCountError)
            {
                grdMarkCountErrorSetting.Visibility = Visibility.Collapsed;
                columnMarkCountErrorSetting.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Windowのロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is bound to the copy, so edits made in the grid and by the range button
            // both land in dTable.
            dataGrid1.DataContext = dTable; // DataContextにDataTableをセット
        }

        /// <summary>
        /// ＯＫボタンクリック時の動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A true DialogResult makes ShowDialog return true, which tells the caller to take
            // dTable.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// キャンセルボタンがクリックされたときの動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Any edits remain in the copy, but a false result tells the caller to ignore them.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// コンボボックスに要素を登録する
        /// </summary>
        /// <param name="dt"></param>
        private void SetComboBox(DataTable dt)
        {
            foreach (DataRow item in dt.Rows)
            {
                // Both boxes list the names in row order, so a SelectedIndex is also a row index
                // of dTable.
                cmbRangeStart.Items.Add(item.Field<string>("ColumnName"));
                cmbRangeEnd.Items.Add(item.Field<string>("ColumnName"));
            }

            // With an empty table both combo boxes stay at index -1, and the range button then
            // applies to no row.
            if (dt.Rows.Count > 0)
            {
                cmbRangeStart.SelectedIndex = 0;
                // By default the range covers the whole table; for example, with 5 rows the boxes
                // select 0 and 4.
                cmbRangeEnd.SelectedIndex = dt.Rows.Count - 1;
            }
        }

        /// <summary>
        /// 指定された範囲のデータへの設定を確定するボタンがクリックされたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRangeDecision_Click(object sender, RoutedEventArgs e)
        {
            var indexList = new List<int>();

            indexList.Add(cmbRangeStart.SelectedIndex);
            indexList.Add(cmbRangeEnd.SelectedIndex);
            // Sorting lets the end come before the start; for example, start 3 and end 1 update
            // rows 1 through 3.
            indexList.Sort();

            // Math.Max turns an unselected -1 into 0; for example, -1 and 2 update rows 0 to 2. If
            // both are -1, the loop runs from 0 to -1 and never executes.
            for (int i = Math.Max(indexList[0], 0); i <= indexList[1]; i++)
            {
                // Each row from the lower to the higher selected index, inclusive, receives the
                // same settings.
                var dRow = dTable.Rows[i];

                //--未入力問題とマークエラーの設定を反映する
                dRow["NoMarkError"] = chkRangeUseNoMarkError.IsChecked;

                //--２重マーク以上
                dRow["MinCount"] = ucRangeCount.MinCount;
                dRow["MaxCount"] = ucRangeCount.MaxCount;
            }
        }
    }
}
