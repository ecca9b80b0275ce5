using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Core;
using Core.Forms;
using Definition.QuestionSetting;
using Microsoft.VisualBasic;
using static Definition.QuestionSetting.QuestionSettingEntity;

namespace QuestionSettingUI
{
    /// <summary>
    /// ScoringCriteriaWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ScoringCriteriaWindow : Window
    {
        #region メンバ

        /// <summary>
        /// The question rows being edited: row 0 supplies the score shown in the allocation box,
        /// the first and last rows supply the displayed name, and SetScoringTypeToRowDt writes
        /// results back into these rows.
        /// </summary>
        private DataTable questionRowDt;
        /// <summary>
        /// The criteria rows bound to the grid. Edits go straight into the caller's table, and
        /// Cancel does nothing here to undo them.
        /// </summary>
        private DataTable scoringCriteriaDt;
        /// <summary>
        /// Selects the mode: addition, deduction, or anything else. The validation switches throw
        /// NotSupportedException for any other value.
        /// </summary>
        private ScoringTypeEnum scoringType;

        /// <summary>
        /// False until Window_Loaded finishes and while code itself sets the allocation text, so
        /// tbxPointAllocation_TextChanged ignores those changes. Also cleared during its own
        /// handling to stop re-entry.
        /// </summary>
        private bool hasUserHandle = false;
        /// <summary>
        /// Exclusive upper bound for the allocation in CheckError: 999.5 passes and 1000 is
        /// rejected.
        /// </summary>
        private const decimal paMax = 1000;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Only stores the references; nothing is read from the tables until the Loaded event.
        /// </summary>
        public ScoringCriteriaWindow(DataTable questionRowDt, DataTable scoringCriteriaDt, ScoringTypeEnum scoringType)
        {
            InitializeComponent();

            this.questionRowDt = questionRowDt;
            this.scoringCriteriaDt = scoringCriteriaDt;
            this.scoringType = scoringType;
        }

        #endregion

        #region ウィンドウイベント

        /// <summary>
        /// ウィンドウが開かれたときに呼ばれます。
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 問の名前
            if (questionRowDt.Rows.Count == 1)
            {
                // With one question row, the title is that row's name.
                this.tbkQuestionName.Text = this.questionRowDt.Rows[0][GetColumnName_displayTable_QuestionName()].ToString();
            }
            else
            {
                // With several question rows, the title shows a range built from the first and
                // last names, e.g. "A" and "C" give "A～C".
                this.tbkQuestionName.Text = this.questionRowDt.Rows[0][GetColumnName_displayTable_QuestionName()].ToString() + "～" + this.questionRowDt.Rows[this.questionRowDt.Rows.Count - 1][GetColumnName_displayTable_QuestionName()].ToString();
            }


            // Sets the mode label; deduction mode may also need to seed the fixed first row.
            switch (this.scoringType)
            {
                case ScoringTypeEnum.pointAddition:
                    this.lblScoringPatternName.Content = "加点方式";

                    // In addition mode the allocation is derived from the criteria scores, so the
                    // user cannot type it.
                    this.tbxPointAllocation.IsEnabled = false;
                    break;

                case ScoringTypeEnum.pointDeduction:
                    this.lblScoringPatternName.Content = "減点方式";

                    // DefaultView counts only rows that are not deleted, so a table whose rows are
                    // all deleted also gets the fixed row.
                    if (scoringCriteriaDt.DefaultView.Count == 0)
                    {
                        // 行がない時は不正解の行をテーブルに足します。
                        SetIncorrectAnswerRow();
                    }
                    break;

                default:
                    break;
            }

            // 配点を設定
            string[] socreArray = this.questionRowDt.Rows[0][GetColumnName_displayTable_Score()].ToString().Split(Convert.ToChar(GetDelimiter_Comma()));
            // Only the first comma-separated part of row 0's score is shown, e.g. "10,5" gives
            // "10". Setting Text here raises TextChanged, but hasUserHandle is still false, so the
            // handler skips it.
            tbxPointAllocation.Text = socreArray[0];
            // Called explicitly because the TextChanged handler was skipped. In deduction mode
            // this copies the negated allocation into the first criteria row.
            this.paTextChanged();


            // グリッドにデータ設定
            dgScoringCriteria.DataContext = scoringCriteriaDt;

            // Nothing is selected yet; dgScoringCriteria_SelectedCellsChanged re-enables the
            // buttons based on the selection.
            btnUp.IsEnabled = false;
            btnDown.IsEnabled = false;
            btnDelete.IsEnabled = false;

            // 採点基準表の設定はレイアウト更新後に実行する必要がある。（レンダリングが完了するとき）
            this.ContentRendered += (s, ea) => Window_ContentRendered();

            // From here on, typing in the allocation box runs paTextChanged.
            hasUserHandle = true;
        }

        /// <summary>
        /// Builds the fixed first row for deduction mode with ID 0, score 0 and order 1.
        /// paTextChanged later overwrites the 0 score with the negated allocation.
        /// </summary>
        private void SetIncorrectAnswerRow()
        {
            // 誤の行追加
            DataRow row = scoringCriteriaDt.NewRow();
            // An ID of 0 is also what SetOrderNumber gives rows that have no ID.
            row[GetColumnName_ScoringCriteriaTable_ScoringCriteriaID()] = 0;      // 固定値
            row[GetColumnName_ScoringCriteriaTable_Text()] = "不正解";        // 固定値
            row[GetColumnName_ScoringCriteriaTable_Score()] = 0;          // 固定値
            row[GetColumnName_ScoringCriteriaTable_OrderNumber()] = 1;      // 固定値
            scoringCriteriaDt.Rows.Add(row);
        }

        /// <summary>
        /// ウィンドウが開かれ、コントロールの再レイアウトや再描画が行われた後に（ロード完了したとき）呼ばれます。
        /// </summary>
        private void Window_ContentRendered()
        {
            // レイアウト更新
            dgScoringCriteria.UpdateLayout();

            // 採点基準表の設定
            dgScoringCriteria.Columns[0].Visibility = Visibility.Collapsed;         // チェックボックス
            // The indexes assume the grid's generated columns follow the table's column order: 0
            // is a hidden check box, 1 is the text, 2 is the score, and 3 is the hidden ID.
            dgScoringCriteria.Columns[1].Header = "採点基準";                   // テキスト
            dgScoringCriteria.Columns[1].CanUserSort = false;                       // ソートを抑止

            // Widths are fixed, so long criteria text wraps or is clipped by the grid rather than
            // widening the column.
            dgScoringCriteria.Columns[1].Width = 290;
            // dgScoringCriteria_CellEditEnding matches on this exact header text, so changing it
            // here stops score normalization.
            dgScoringCriteria.Columns[2].Header = "点数";                     // 点数
            dgScoringCriteria.Columns[2].CanUserSort = false;                       // ソートを抑止

            dgScoringCriteria.Columns[2].Width = 60;
            // The ID stays in the row data for SetOrderNumber but is never shown.
            dgScoringCriteria.Columns[3].Visibility = Visibility.Collapsed;         // 採点基準ID     

            // Only deduction mode colors its fixed first row, so only that mode needs the scroll
            // hook.
            if (this.scoringType == ScoringTypeEnum.pointDeduction)
            {
                DrawingDataGrid(); // ヘッダー行の色設定
                // ScrollViewerイベントハンドラ登録
                var sv = GetScrollViewer(dgScoringCriteria);
                // Rows scrolled into view only then get containers that SetBackColor can reach, so
                // colors are reapplied on each scroll.
                sv.ScrollChanged += new ScrollChangedEventHandler(Scroll_ScrollChanged);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found.
        /// Children that are not FrameworkElements are neither matched nor searched, and null is
        /// returned when no ScrollViewer exists.
        /// </summary>
        private ScrollViewer GetScrollViewer(FrameworkElement fe)
        {
            int count = VisualTreeHelper.GetChildrenCount(fe);

            for (int i = 0; i < count; i++)
            {
                DependencyObject dpo = VisualTreeHelper.GetChild(fe, i);

                // Non-FrameworkElement children fall through to the null branch and are skipped.
                FrameworkElement child = dpo as FrameworkElement;

                if (child == null)
                {
                    //　なにもしない
                }
                else if (child is ScrollViewer)
                {
                    return (ScrollViewer)child;
                }
                else
                {
                    // Returns as soon as a nested search succeeds, so a ScrollViewer deeper in an
                    // earlier branch wins over a later sibling.
                    ScrollViewer sv = GetScrollViewer(child);
                    if (sv != null)
                    {
                        return sv;
                    }
                }
            }

            // No ScrollViewer was found under this element.
            return null;
        }

        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Recoloring on scroll keeps newly realized rows consistent with the gray first row
            // and the selection color.
            DrawingDataGrid();
        }

        /// <summary>
        /// Repaints in three passes: every row transparent, then row 0 light gray, then selected
        /// rows blue. Each pass overwrites the one before, so a selected first row ends up blue.
        /// </summary>
        private void DrawingDataGrid()
        {
            // 最初に全行をトランスペアレントに設定
            if (this.scoringType == ScoringTypeEnum.pointDeduction)
            {
                // Resets every row first so that rows no longer selected lose their blue
                // background.
                for (int i = 0; i < this.dgScoringCriteria.Items.Count; i++)
                {
                    SetBackColor(i, Colors.Transparent);
                }

                // ヘッダー行の背景色設定
                SetBackColor(0, System.Windows.Media.Colors.LightGray);

                // 選択セルの背景色変更
                this.ChangeSelectedCellBackgroundColor();
            }
        }

        /// <summary>
        /// Paints every visible cell of one row. Rows whose container has not been generated, such
        /// as rows scrolled out of view, return null and are skipped.
        /// </summary>
        private void SetBackColor(int rowIndex, System.Windows.Media.Color backColor)
        {
            DataGridRow row = dgScoringCriteria.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row != null)
            {
                // 項目
                for (int columnIndex = 0; columnIndex < dgScoringCriteria.Columns.Count; columnIndex++)
                {
                    // Collapsed columns (the check box and the ID) are left alone.
                    if (dgScoringCriteria.Columns[columnIndex].Visibility != System.Windows.Visibility.Collapsed)
                    {
                        // The cell is reached as the parent of the column's content element inside
                        // that row.
                        DataGridCell cell = dgScoringCriteria.Columns[columnIndex].GetCellContent(row).Parent as DataGridCell;

                        cell.Background = new SolidColorBrush(backColor);
                    }
                }
            }
        }

        /// <summary>
        /// 選択されているセルの色を選択セルとそうでない時のセルの色で変更するメソッド
        /// </summary>
        private void ChangeSelectedCellBackgroundColor()
        {
            // Paints every visible cell of each row that holds a selected cell with
            // RGB(0,150,255), so the selection stays visible on top of the custom backgrounds.
            if (this.scoringType == ScoringTypeEnum.pointDeduction)
            {
                // 選択中の行が有る時にだけ実行
                if (dgScoringCriteria.SelectedCells.Count > 0)
                {
                    foreach (DataGridCellInfo cell in this.dgScoringCriteria.SelectedCells)
                    {
                        // The selected item is mapped back to its row container, which is null for
                        // rows not currently realized.
                        DataGridRow row = dgScoringCriteria.ItemContainerGenerator.ContainerFromItem(cell.Item) as DataGridRow;
                        if (row != null)
                        {
                            // 項目
                            for (int columnIndex = 0; columnIndex < this.dgScoringCriteria.Columns.Count; columnIndex++)
                            {
                                if (dgScoringCriteria.Columns[columnIndex].Visibility != System.Windows.Visibility.Collapsed)
                                {
                                    DataGridCell cellItem = dgScoringCriteria.Columns[columnIndex].GetCellContent(row).Parent as DataGridCell;

                                    // A new brush is created for each cell.
                                    cellItem.Background = new SolidColorBrush(Color.FromRgb(0, 150, 255));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-derives the Up, Down and Delete states from the selected index. Example in deduction
        /// mode with 4 rows: index 0 allows nothing; index 1 allows Down and Delete but not Up;
        /// index 3 allows Up and Delete but not Down.
        /// </summary>
        private void dgScoringCriteria_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // ボタン制御
            btnUp.IsEnabled = false;
            btnDown.IsEnabled = false;
            btnDelete.IsEnabled = false;

            // IndexOf returns -1 when nothing is selected, which keeps Up and Delete disabled.
            int selecteIndex = this.dgScoringCriteria.Items.IndexOf((object)this.dgScoringCriteria.SelectedItem);

            // In deduction mode this is 1, so neither row 0 nor row 1 can move Up, which keeps the
            // fixed row on top.
            int upDownStartRow = this.GetUpDownStartRow();

            // 一つ上に上げれる
            if (selecteIndex > this.GetUpDownStartRow())
            {
                btnUp.IsEnabled = true;
            }

            // 減点方式の1行目は移動できない = down不可
            if (upDownStartRow == 1 && selecteIndex == 0)
            {
                // 何もしない
            }
            // 最終行はDownできない
            else if (selecteIndex < dgScoringCriteria.Items.Count - 1)
            {
                // The last row has nothing below it to swap with.
                btnDown.IsEnabled = true;
            }

            // 1行目(最初の採点基準)は削除できない。
            if (this.scoringType == ScoringTypeEnum.pointDeduction && selecteIndex == 0)
            {
                // Keeps the fixed first row of deduction mode from being deleted.
                btnDelete.IsEnabled = false;
            }
            else if (selecteIndex >= 0)
            {
                btnDelete.IsEnabled = true;
            }

            // The selection changed, so the blue highlight has to move.
            this.DrawingDataGrid();
        }

        /// <summary>
        /// Up Dounで処理を開始する行番を返します
        /// </summary>
        /// <returns></returns>
        private int GetUpDownStartRow()
        {
            // Returns the lowest index a row may occupy after moving Up. Up is enabled only for
            // rows above this index, and deduction mode reserves index 0.
            switch (this.scoringType)
            {
                case ScoringTypeEnum.pointAddition:
                    // 一行目から並び替え
                    return 0;

                case ScoringTypeEnum.pointDeduction:
                    // 二行目から並び替え
                    return 1;

                default:
                    return 0;
            }
        }

        /// <summary>
        ///　上ボタンを押したとき
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // Moves the selected row up one place by removing it and inserting a copy before the
            // row above it. An exception is logged and reported rather than left to close the
            // dialog.
            try
            {
                int selecteIndex = this.dgScoringCriteria.Items.IndexOf((object)this.dgScoringCriteria.SelectedItem);

                // The copy is created from the same table, so it has the same schema.
                DataRow newRow = scoringCriteriaDt.NewRow();
                DataRowView selectedRowView = dgScoringCriteria.Items[selecteIndex] as DataRowView;
                DataRowView topRowView = dgScoringCriteria.Items[selecteIndex - 1] as DataRowView;

                // Copies every column except the last one into the new row.
                for (int columnIndex = 0; columnIndex < this.scoringCriteriaDt.Columns.Count - 1; columnIndex++)
                {
                    newRow[columnIndex] = selectedRowView.Row[columnIndex];
                }
                // An Unchanged or Modified row stays in Rows marked Deleted, while a row added in
                // this session is removed outright. That is why the insert position is looked up
                // only after this call.
                selectedRowView.Row.Delete();

                // 行番を入れ替えるために、選択していた行を削除し、新規行を挿入する。
                // new行を一つ上の位置に挿入（選択していた行を一つ上にする（一つ後の行を削除しているため））
                int insertRowIndex = 0;
                // Finds where the row above now sits in Rows, deleted rows included. Example: rows
                // A, B, C with C selected: B is at 1, the copy goes in at 1, and the grid shows A,
                // C, B.
                foreach (DataRow row in this.scoringCriteriaDt.Rows)
                {
                    if (row == topRowView.Row)
                    {
                        insertRowIndex = this.scoringCriteriaDt.Rows.IndexOf(row);
                        break;
                    }
                }
                // InsertAt places the copy before the row above, which moves the selection up one
                // place in the grid.
                this.scoringCriteriaDt.Rows.InsertAt(newRow, insertRowIndex);
                // Keeps the moved row selected so repeated clicks keep moving it.
                dgScoringCriteria.SelectedIndex = selecteIndex - 1;

                // ScrollIntoView(Item)：指定したアイテムが見える位置までスクロールします
                dgScoringCriteria.ScrollIntoView(dgScoringCriteria.SelectedItem);
            }
            catch (Exception ex)
            {
                // 出力先フォルダのパス取得 保存パス未設定、存在しない場合 デスクトップにログを出力
                string outputPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                // Logs go to a "Log" folder under the configured save directory. When that setting
                // is missing or points to a folder that does not exist, they go under the desktop
                // instead.
                if (outputPath == null || !Directory.Exists(outputPath))
                {
                    outputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputPath = Path.Combine(outputPath, "Log");

                // The exception is written to a file first, and the full exception text is also
                // shown in the error window.
                OutputException.OutputExceptionFile(ex, outputPath, true);

                ErrorMessageWindow.Show(
                    this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                    "順番入れ替えに失敗しました。",
                    ex.ToString());
            }
        }

        /// <summary>
        ///　下ボタンを押したとき
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of btnUp_Click: removes the selected row and inserts a copy after the row
            // below it.
            try
            {
                int selecteIndex = this.dgScoringCriteria.Items.IndexOf((object)this.dgScoringCriteria.SelectedItem);

                DataRow newRow = scoringCriteriaDt.NewRow();
                DataRowView selectedRowView = dgScoringCriteria.Items[selecteIndex] as DataRowView;
                // The row below the selection; Down is enabled only when such a row exists.
                DataRowView topRowView = dgScoringCriteria.Items[selecteIndex + 1] as DataRowView;

                for (int columnIndex = 0; columnIndex < this.scoringCriteriaDt.Columns.Count - 1; columnIndex++)
                {
                    newRow[columnIndex] = selectedRowView.Row[columnIndex];
                }
                // As in btnUp_Click, the row may remain in Rows as Deleted or vanish, so the
                // neighbour's position is looked up afterwards.
                selectedRowView.Row.Delete();

                // 行番を入れ替えるために、選択していた行を削除し、新規行を挿入する。
                // new行を一つ下の行の後ろに挿入（選択していた行を一つ下にする）
                int insertRowIndex = 0;
                foreach (DataRow row in this.scoringCriteriaDt.Rows)
                {
                    if (row == topRowView.Row)
                    {
                        insertRowIndex = this.scoringCriteriaDt.Rows.IndexOf(row);
                        break;
                    }
                }
                // Inserting after the neighbour works in both cases. Example: A is Unchanged in A,
                // B, C and moves down; Rows becomes A (deleted), B, A copy, C, and the grid shows
                // B, A, C.
                this.scoringCriteriaDt.Rows.InsertAt(newRow, insertRowIndex + 1);
                // Selection follows the row one place down.
                dgScoringCriteria.SelectedIndex = selecteIndex + 1;

                // ScrollIntoView(Item)：指定したアイテムが見える位置までスクロールします
                dgScoringCriteria.ScrollIntoView(dgScoringCriteria.SelectedItem);
            }
            catch (Exception ex)
            {
                // 出力先フォルダのパス取得 保存パス未設定、存在しない場合 デスクトップにログを出力
                string outputPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (outputPath == null || !Directory.Exists(outputPath))
                {
                    outputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputPath = Path.Combine(outputPath, "Log");

                OutputException.OutputExceptionFile(ex, outputPath, true);

                ErrorMessageWindow.Show(
                    this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                    "順番入れ替えに失敗しました。",
                    ex.ToString());
            }
        }

        /// <summary>
        /// OKボタンを押したとき
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Commits the edit, validates, then writes results. The dialog closes only when every
            // step succeeds.
            try
            {
                // Pushes any cell still being edited into its row so CheckError sees the typed
                // value.
                dgScoringCriteria.CommitEdit(DataGridEditingUnit.Cell, true);

                // The first problem found is returned as a message, and an empty string means
                // everything passed.
                string errorMessage = this.CheckError();
                if (errorMessage.Length > 0)
                {
                    MessageBox.Show(
                        this,
                        errorMessage,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                    // Leaves the dialog open so the user can correct the input.
                    return;
                }

                // Order numbers are fixed before the question rows are updated. Both steps write
                // into the caller's tables.
                this.SetOrderNumber();
                this.SetScoringTypeToRowDt();

                // Setting DialogResult on a dialog shown modally already closes it; Close covers
                // the non-modal case.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // 出力先フォルダのパス取得 保存パス未設定、存在しない場合 デスクトップにログを出力
                string outputPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (outputPath == null || !Directory.Exists(outputPath))
                {
                    outputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputPath = Path.Combine(outputPath, "Log");

                OutputException.OutputExceptionFile(ex, outputPath, true);

                ErrorMessageWindow.Show(
                    this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                    "採点基準の登録に失敗しました。",
                    ex.ToString());
            }
        }

        /// <summary>
        /// エラーが無いか確認し、あった場合にはエラーメッセージを返します。
        /// </summary>
        /// <returns></returns>
        private string CheckError()
        {
            // 配点が空欄ではないか、数値に変換できるか、指定した範囲内か（配点チェック）
            decimal validatePoint;
            // The allocation must be present, numeric, and strictly between 0 and paMax; e.g. "0"
            // and "1000" are rejected, "0.5" passes.
            string points = this.tbxPointAllocation.Text;
            if (points.Length == 0)
            {
                return "配点を入力してください。";
            }
            else
            {
                if (decimal.TryParse(points, out validatePoint))
                {
                    if (validatePoint >= paMax || validatePoint <= 0)
                    {
                        return "配点には0より大きくて1000より小さい数値を入力してください。";
                    }
                }
                else
                {
                    return "配点には数値を入力してください。";
                }
            }

            // Counts only the criteria rows that are not deleted, for the minimum-count check at
            // the end.
            int correctScoringCriteriaCount = 0;

            // Checks each row in turn and stops at the first failure, so only one message is shown
            // at a time.
            foreach (DataRow row in scoringCriteriaDt.Rows)
            {
                // 削除したことになってる行は無視
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }

                correctScoringCriteriaCount++;

                // 採点基準なし検出
                if (row[GetColumnName_ScoringCriteriaTable_Text()].ToString().Trim().Length == 0)
                {
                    // Text made only of whitespace counts as missing.
                    return "採点基準が設定されていない箇所があります。";
                }

                // パイプ文字使用検出
                if (row[GetColumnName_ScoringCriteriaTable_Text()].ToString().Contains("|"))
                {
                    // Only the half-width vertical bar is refused, and the message says the
                    // full-width one may be used.
                    return "「|」（縦線）は使用できません。全角は使用できます。";
                }

                // 点数が入力されているか（採点基準チェック）
                string score = row[GetColumnName_ScoringCriteriaTable_Score()].ToString();
                // A new row from btnAdd holds DBNull, which converts to an empty string and fails
                // here.
                if (score.Length == 0)
                {
                    return "点数が設定されていない箇所があります。";
                }
                else
                {
                    // 数字が入っているか
                    decimal _score;
                    if (decimal.TryParse(score, out _score))
                    {
                        switch (this.scoringType)
                        {
                            case ScoringTypeEnum.pointAddition:
                                // Addition scores must be positive; scoreCellEditEnding already
                                // turns typed values into "+n" or "0".
                                if (_score <= 0)
                                {
                                    return "点数には0より大きい数値を入力してください。";
                                }
                                break;

                            case ScoringTypeEnum.pointDeduction:
                                // Deduction scores must be negative, and their size must not
                                // exceed the allocation. Example: allocation 10 allows -10 but
                                // rejects -12, because 10 < 12. The fixed first row holds exactly
                                // minus the allocation, so it passes.
                                if (_score >= 0)
                                {
                                    return "点数には0より小さい数値を入力してください。";
                                }

                                if (validatePoint < -_score)
                                {
                                    return "点数には配点以下の減点を入力してください。";
                                }
                                break;

                            default:
                                throw new NotSupportedException();
                        }
                    }
                    else
                    {
                        return "点数には数値を設定してください。";
                    }
                }
            }

            // Deduction mode needs two rows because the fixed first row does not count as a user
            // criterion.
            switch (this.scoringType)
            {
                case ScoringTypeEnum.pointAddition:
                    if (correctScoringCriteriaCount < 1)
                    {
                        return "採点基準を一つ以上設定してください。";
                    }
                    break;

                case ScoringTypeEnum.pointDeduction:
                    if (correctScoringCriteriaCount < 2)
                    {
                        return "採点基準を一つ以上設定してください。";
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }

            // An empty string tells btnOK_Click that validation passed.
            return "";
        }

        /// <summary>
        /// OrderNumbを入れ直しします。
        /// </summary>
        private void SetOrderNumber()
        {
            // Numbers the rows that are not deleted from 1 in their physical order, which matches
            // the grid because Up and Down insert rows at their new positions. Example: A
            // (deleted), B, A copy, C gives B=1, A copy=2, C=3.
            int orderNo = 1;
            foreach (DataRow row in scoringCriteriaDt.Rows)
            {
                // 削除したことになってる行は無視
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }

                // Rows created by btnAdd have no ID yet and get 0, the same as the fixed row.
                if (row[GetColumnName_ScoringCriteriaTable_ScoringCriteriaID()].ToString().Length == 0)
                {
                    row[GetColumnName_ScoringCriteriaTable_ScoringCriteriaID()] = 0;      // 固定値
                }

                row[GetColumnName_ScoringCriteriaTable_OrderNumber()] = orderNo;
                orderNo++;
            }
        }

        /// <summary>
        /// 親DataTableにCriteriaIDと採点基準のタイプを設定します。
        /// </summary>
        private void SetScoringTypeToRowDt()
        {
            // 最初の問だけに設定する（画面では全問一気に表示されるので他のはfalse）
            bool hasChanged = false;
            // The first question row that is not deleted gets the mode. The allocation is written
            // to Rows[0]. Every later row that is not deleted gets an empty score and
            // ScoringTypeEnum.none.
            for (var i = 0; i < this.questionRowDt.Rows.Count; i++)
            {
                // データテーブルから削除したことになってる行は無視
                if (this.questionRowDt.Rows[i].RowState == DataRowState.Deleted)
                {
                    continue;
                }

                // hasChanged flips after the first row that is not deleted, so only that row is
                // treated as the holder.
                if (!hasChanged)
                {
                    decimal validatePoint = new decimal();
                    // The allocation stays 0 when the text does not parse, although CheckError has
                    // already refused that case before this runs.
                    if (this.tbxPointAllocation.Text.Length > 0 && decimal.TryParse(this.tbxPointAllocation.Text, out validatePoint))
                    {
                        validatePoint = decimal.Parse(this.tbxPointAllocation.Text);
                    }

                    // 配点を設定
                    questionRowDt.Rows[0][GetColumnName_displayTable_Score()] = validatePoint;

                    // 採点タイプ設定
                    questionRowDt.Rows[i][GetColumnName_displayTable_ScoringType()] = (int)this.scoringType;
                    // Each later row that is not deleted falls into the else branch.
                    hasChanged = true;
                }
                else
                {
                    // 配点を設定
                    questionRowDt.Rows[i][GetColumnName_displayTable_Score()] = "";

                    // 採点タイプ設定
                    questionRowDt.Rows[i][GetColumnName_displayTable_ScoringType()] = (int)ScoringTypeEnum.none;
                }
            }
        }

        /// <summary>
        /// キャンセルボタンを押したとき
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything further. Changes already made to the bound tables
            // are not reverted here.
            DialogResult = false;
            Close();
        }

        #endregion

        #region 採点基準イベント

        /// <summary>
        /// 基準点の入力が変更された時に実行します。
        /// </summary>
        private void tbxPointAllocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips text set by code, for example during loading or when scoreCellEditEnding
            // recomputes the sum.
            if (hasUserHandle)
            {
                // Cleared while handling so that changes made inside cannot re-enter this handler.
                this.hasUserHandle = false;

                try
                {
                    this.paTextChanged();
                }
                catch (Exception ex)
                {
                    // 出力先フォルダのパス取得 保存パス未設定、存在しない場合 デスクトップにログを出力
                    string outputPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                    if (outputPath == null || !Directory.Exists(outputPath))
                    {
                        outputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    outputPath = Path.Combine(outputPath, "Log");

                    OutputException.OutputExceptionFile(ex, outputPath, true);

                    ErrorMessageWindow.Show(
                        this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                        "配点の設定に失敗しました。",
                        ex.ToString());
                }
                finally
                {
                    // Restored even when paTextChanged throws, otherwise later typing would be
                    // ignored.
                    this.hasUserHandle = true;
                }
            }
        }

        /// <summary>
        /// テキストが変更された時に実行します。
        /// </summary>
        private void paTextChanged()
        {
            // 減点方式の時は1行目が基準点
            if (scoringType == ScoringTypeEnum.pointDeduction)
            {
                // 正答は必ず1行目なので、大元の配点を正答の値に設定
                foreach (DataRow row in this.scoringCriteriaDt.Rows)
                {
                    // Only the first row that is not deleted is updated, and the break below stops
                    // the loop after it. In addition mode this method does nothing.
                    if (row.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }

                    decimal validatePoint = new decimal();
                    string value = this.tbxPointAllocation.Text;
                    string tmpTextBoxValue;

                    // Example: "10" gives "-10". Empty or non-numeric text gives "-0", which
                    // CheckError rejects because it is not below 0.
                    if (decimal.TryParse(value, out validatePoint))
                    {
                        tmpTextBoxValue = (-validatePoint).ToString();
                    }
                    else
                    {
                        tmpTextBoxValue = "-0";
                    }

                    // The value is stored as text; the other criteria rows are left unchanged.
                    row[GetColumnName_ScoringCriteriaTable_Score()] = tmpTextBoxValue;
                    break;
                }
            }
        }

        /// <summary>
        /// インプット前に入力キーのプレビューを行います。
        /// </summary>
        private void tbxScore_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text before it reaches the control.
            e.Handled = !this.IsTextAllowed(e.Text);
        }

        /// <summary>
        /// 入力キーを確認して、入力を許可するか返します。
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool IsTextAllowed(string text)
        {
            // 小数点の対応
            if (text == ".")
            {
                // すでに小数点がない場合使用可
                if (this.tbxPointAllocation.Text.IndexOf('.') < 0)
                {
                    // Only one decimal point is allowed, checked against the allocation box's
                    // current text.
                    return true;
                }

                return false;
            }
            else
            {
                // 入力文言チェック
                Regex reg = new Regex("[^0-9^,]+");
                // Input passes only when every character is a digit, a comma or '^'; e.g. "5"
                // passes while "a" and "-" are refused.
                return !reg.IsMatch(text);
            }
        }

        /// <summary>
        /// 採点基準のセルの入力が終了した時に実行されます。
        /// </summary>
        private void dgScoringCriteria_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Only the score column, found by its header text, is normalized; text edits pass
            // through untouched.
            if ((string)e.Column.Header == "点数")
            {
                try
                {
                    // Failures are logged and reported instead of breaking the grid edit.
                    this.scoreCellEditEnding(e);
                }
                catch (Exception ex)
                {
                    // 出力先フォルダのパス取得 保存パス未設定、存在しない場合 デスクトップにログを出力
                    string outputPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                    if (outputPath == null || !Directory.Exists(outputPath))
                    {
                        outputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    outputPath = Path.Combine(outputPath, "Log");

                    OutputException.OutputExceptionFile(ex, outputPath, true);

                    ErrorMessageWindow.Show(
                        this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                        "点数の設定に失敗しました。",
                        ex.ToString());
                }
            }
        }

        /// <summary>
        /// セルの編集が終了した時に点数カラムの値を確認します。
        /// </summary>
        private void scoreCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            DataRowView rowView = e.Row.Item as DataRowView;
            int columnIndex = dgScoringCriteria.Columns.IndexOf(dgScoringCriteria.SelectedCells[0].Column);
            // The editing TextBox for the cell, whose text is rewritten before the edit commits.
            TextBox textbox = (TextBox)e.Column.GetCellContent(rowView);

            // Converts full-width characters to half-width using the Japanese locale (1041) so
            // that "１０" parses as 10.
            string tessString = Strings.StrConv(textbox.Text.Trim(), Microsoft.VisualBasic.VbStrConv.Narrow, 1041);
            decimal validatePoint;
            // Text that does not parse becomes "0", which CheckError later rejects in either mode.
            if (decimal.TryParse(tessString, out validatePoint))
            {

                switch (this.scoringType)
                {
                    case ScoringTypeEnum.pointAddition:
                        if (validatePoint < 0)
                        {
                            // Addition always stores a signed positive value: "-5" and "5" both
                            // become "+5".
                            tessString = "+" + (-validatePoint).ToString();
                        }
                        else
                        {
                            tessString = "+" + validatePoint.ToString();
                        }

                        break;

                    case ScoringTypeEnum.pointDeduction:
                        // Deduction always stores a value that is zero or negative: "5" becomes
                        // "-5" and "-5" stays as it is.
                        if (validatePoint > 0)
                        {
                            tessString = (-validatePoint).ToString();
                        }
                        else
                        {
                            tessString = validatePoint.ToString();
                        }

                        break;

                    default:
                        throw new NotSupportedException();
                }
            }
            else
            {
                tessString = "0";
            }

            // Writing back to the TextBox during CellEditEnding means the normalized text is what
            // gets committed to the row.
            textbox.Text = tessString;

            // 加点方式の時は配点を再計算
            if (this.scoringType == ScoringTypeEnum.pointAddition)
            {
                // The edited row's old score is left out of the sum, and the new value is used
                // instead.
                int selectedIndex = e.Row.GetIndex();
                // Example: other rows hold +3 and +2 and this row is edited to "４"; the result is
                // 4 + 3 + 2 = 9. decimal.Parse accepts the leading "+".
                decimal additionScore = this.GetAdditonScore(selectedIndex, decimal.Parse(tessString));

                // Setting the disabled allocation box from code must not run the TextChanged
                // logic.
                this.hasUserHandle = false;
                try
                {
                    this.tbxPointAllocation.Text = additionScore.ToString();
                }
                finally
                {
                    this.hasUserHandle = true;
                }
            }
        }

        /// <summary>
        /// Indexを除く採点基準の点数の加算値を返します。
        /// </summary>
        /// <param name="selectedIndex"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private decimal GetAdditonScore(int selectedIndex, decimal value)
        {
            // Starts from value and adds every positive score in the grid except the row at
            // selectedIndex. Passing -1 excludes no row.
            decimal additionScore = value;

            // Works over grid items, so rows marked deleted are not included.
            for (int i = 0; i < this.dgScoringCriteria.Items.Count; i++)
            {
                DataRowView rowView = dgScoringCriteria.Items[i] as DataRowView;
                int index = this.dgScoringCriteria.Items.IndexOf(rowView);

                // Empty cells (DBNull converts to an empty string) and scores that are zero or
                // negative are skipped. A stored score that is not numeric makes decimal.Parse
                // throw.
                if (index != selectedIndex
                    && rowView.Row[GetColumnName_ScoringCriteriaTable_Score()] != null
                    && rowView.Row[GetColumnName_ScoringCriteriaTable_Score()].ToString().Length > 0
                    && decimal.Parse(rowView.Row[GetColumnName_ScoringCriteriaTable_Score()].ToString()) > 0
                    )
                {
                    additionScore += decimal.Parse(rowView.Row[GetColumnName_ScoringCriteriaTable_Score()].ToString());
                }
            }

            // Example: scores +3, +2 and +4 with selectedIndex -1 and value 0 give 9.
            return additionScore;
        }

        /// <summary>
        /// セルの編集が開始された時に実行します。
        /// </summary>
        private void dgScoringCriteria_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // The fixed first row of deduction mode follows the allocation box, so editing it in
            // the grid is cancelled.
            if (this.scoringType == ScoringTypeEnum.pointDeduction && e.Row.GetIndex() == 0)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Appends a blank row and selects it. Its empty text and score fail CheckError until
        /// filled in, and SetOrderNumber gives it an ID of 0.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            this.scoringCriteriaDt.Rows.Add(this.scoringCriteriaDt.NewRow());

            // Selecting the last item raises SelectedCellsChanged, which updates the buttons and
            // colors.
            this.dgScoringCriteria.SelectedIndex = this.dgScoringCriteria.Items.Count - 1;

            // ScrollIntoView(Item)：指定したアイテムが見える位置までスクロールします
            dgScoringCriteria.ScrollIntoView(dgScoringCriteria.SelectedItem);
        }

        /// <summary>
        /// Marks the selected row as deleted and keeps a nearby row selected.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // This is a grid index, which counts only rows that are not deleted, while Rows still
            // holds deleted ones.
            int selecteIndex = this.dgScoringCriteria.Items.IndexOf((object)this.dgScoringCriteria.SelectedItem);
            int index = 0;
            // Converts the grid index into a Rows entry by counting only rows that are not
            // deleted. Example: Rows A (deleted), B, C and grid index 1 finds C.
            foreach (DataRow row in this.scoringCriteriaDt.Rows)
            {
                // データテーブルから削除したことになってる行は無視
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }

                if (index == selecteIndex)
                {
                    row.Delete();
                    break;
                }

                index++;
            }

            // A following row now occupies the same index, so it gets selected; otherwise the last
            // row does, and with no rows the index is -1, which clears the selection.
            if (dgScoringCriteria.Items.Count > selecteIndex)
            {
                dgScoringCriteria.SelectedIndex = selecteIndex;
            }
            else
            {
                dgScoringCriteria.SelectedIndex = dgScoringCriteria.Items.Count - 1;
            }

            // 減点方式では削除した場合にこの行が必要ない。なぜなら正解答は必ず１行目に存在する正解の行に設定されているから。
            // そのため、加点方式の時のみ次の処理を行う必要がある。
            if (this.scoringType == ScoringTypeEnum.pointAddition)
            {
                // Recomputes the addition allocation over every remaining row, since the deleted
                // row's score no longer counts.
                this.tbxPointAllocation.Text = this.GetAdditonScore(-1, 0).ToString();
            }
        }

        #endregion

        /// <summary>
        /// Cancels the Paste command, so text cannot get in without passing the per-keystroke
        /// filter in IsTextAllowed.
        /// </summary>
        private void TbxPointAllocation_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if(e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
                return;
            }
        }
    }
}
