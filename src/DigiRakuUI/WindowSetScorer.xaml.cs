/*
 * Builds a grid from the scorer table, with one text column per table column except the sheet
 * order number. Each cell shows its value's ToString through one shared converter. Assign and
 * remove act on the selected grid cells whose table column holds a ScorerDataList, editing the
 * DataRow directly and refreshing the grid. Nothing is stored until OK passes the whole table to
 * UpdateData. A failed save shows the error and keeps the window open, so the edits remain.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Core;
using Core.Forms;
using Definition;
using DigiRakuIF;

namespace DigiRakuUI
{
    /// <summary>
    /// 採点者設定画面（答案の読み取り後）。採点表（答案×設問、設問セルは採点者の一覧：ScorerIF.GetScorerTable）を示し、
    /// 選んだセルに採点者を割り当てる・外す。OK で採点表を保存し（ScorerIF.UpdateData）、DialogResult が true になる。
    /// </summary>
    public partial class WindowSetScorer : Window
    {
        private readonly ScorerIF scorerIF;
        private readonly DataTable scorerTable;

        public WindowSetScorer(string settingConnectionString, long testID)
        {
            InitializeComponent();
            scorerIF = new ScorerIF(settingConnectionString, testID);
            List<string> keyNumberColumnNameList;
            scorerTable = scorerIF.GetScorerTable(out keyNumberColumnNameList);
            // The list box items are ScorerData objects; btnAssign_Click casts its selection to
            // that type.
            lbxScorer.ItemsSource = scorerIF.GetListBoxItem();

            CellConverter converter = new CellConverter();
            foreach (DataColumn column in scorerTable.Columns)
            {
                // The sheet order number stays in the table but gets no grid column.
                if (column.ColumnName == ScorerEntity.COLUMN_NAME_SHEETORDERNUMBER)
                {
                    continue;
                }
                dgScorer.Columns.Add(new DataGridTextColumn
                {
                    Header = column.ColumnName,
                    Binding = new Binding(".") { Converter = converter, ConverterParameter = column.ColumnName },
                });
            }
            dgScorer.ItemsSource = scorerTable.DefaultView;
        }

        /// <summary>
        /// 選んだ設問セル（採点者の一覧を持つ列のセル）ごとに処理する
        /// </summary>
        private void forEachSelectedQuestionCell(Action<DataRow, string> action)
        {
            foreach (DataGridCellInfo cellInfo in dgScorer.SelectedCells)
            {
                DataRowView rowView = cellInfo.Item as DataRowView;
                // The header equals the table column name, because columns were created with
                // Header set to ColumnName; this lookup depends on that.
                string columnName = cellInfo.Column == null ? null : cellInfo.Column.Header.ToString();
                // Columns whose type is not ScorerDataList are skipped, so only question cells
                // change.
                if (rowView == null || columnName == null || scorerTable.Columns[columnName].DataType != typeof(ScorerDataList))
                {
                    continue;
                }
                action(rowView.Row, columnName);
            }
            // Refresh re-runs the converter so the changed lists are shown.
            dgScorer.Items.Refresh();
        }

        private void btnAssign_Click(object sender, RoutedEventArgs e)
        {
            List<ScorerData> scorers = lbxScorer.SelectedItems.Cast<ScorerData>().ToList();
            if (scorers.Count == 0)
            {
                return;
            }
            forEachSelectedQuestionCell((row, columnName) =>
            {
                // A DBNull or any other non-list value starts a new empty list.
                ScorerDataList list = row[columnName] as ScorerDataList ?? new ScorerDataList();
                foreach (ScorerData scorer in scorers)
                {
                    // Duplicates are judged by DataFolderUserID. For example, adding {A, B} to a
                    // cell holding {A} gives {A, B}.
                    if (!list.Any(s => s.DataFolderUserID == scorer.DataFolderUserID))
                    {
                        list.Add(scorer);
                    }
                }
                // Written back so that a newly created list is stored in the row.
                row[columnName] = list;
            });
        }

        /// <summary>
        /// 採点者を外したセルは空の一覧になる（UpdateData は採点者なしとして記録する）
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            forEachSelectedQuestionCell((row, columnName) => row[columnName] = new ScorerDataList());
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The whole table, including unchanged rows, is handed to UpdateData.
                scorerIF.UpdateData(scorerTable);
            }
            catch (Exception ex)
            {
                // On failure the full exception text is shown and the window stays open with its
                // edits.
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点者の設定を保存できませんでした。", ex.ToString());
                return;
            }
            DialogResult = true;
        }

        /// <summary>
        /// DataGrid の行（DataRowView）と列名（ConverterParameter）から、そのセルの表示文字列を作る
        /// </summary>
        private class CellConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                DataRowView rowView = value as DataRowView;
                // DBNull shows as empty text, and a ScorerDataList shows whatever its ToString
                // returns.
                return rowView == null ? null : rowView.Row[(string)parameter].ToString();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
