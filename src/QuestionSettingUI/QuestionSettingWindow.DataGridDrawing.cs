/*
 * Renders the question-setting grid and wires its per-row controls. DrawingDataGrid restyles
 * realized rows in passes: reset, then colour and border by scoring type and group, then the
 * selected-cell highlight. dataGrid_AutoGeneratingColumn hides, orders and formats each generated
 * column and tracks maxDisplayIndex. The combo-box handlers fill correct-answer and scorer lists,
 * and copy a chosen scorer to every row of the same big question. Window_ContentRendered runs the
 * startup order: point total, scroll hook, SetAllScoringTypeControl, DrawingDataGrid,
 * TransformScoreText, then default selections. Grid items and DisplayQuestionSettingDt rows are
 * read by the same index, so both must keep the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Definition;
using Definition.QuestionSetting;
using System.Windows.Resources;
using QuestionSettingIF;
using ScoringTypeEnum = Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum;

namespace QuestionSettingUI
{
    /// <summary>
    /// QuestionSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class QuestionSettingWindow : Window
    {
        /// <summary>
        /// Rows without a generated container (ContainerFromIndex returns null) are skipped in
        /// every pass, so they keep their old look until this method runs again. The selection pass
        /// comes last, so highlighted cells override the row colours and the borders set earlier.
        /// </summary>
        private void DrawingDataGrid()    // データグリッドの描画処理
        {
            // 各セルの初期化
            for (int i = 0; i < this.dataGrid.Items.Count; i++)
            {
                // Only rows that already have a container are reset; the rest are left alone.
                DataGridRow row = this.dataGrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                if (row != null)
                {
                    for (int j = 0; j < this.dataGrid.Columns.Count; j++)
                    {
                        // Only visible columns are reset. Each cell is reached as the parent of
                        // the column's content element, so this expects that content to exist for
                        // any realized row.
                        if (this.dataGrid.Columns[j].Visibility != System.Windows.Visibility.Collapsed)
                        {
                            var cell = (this.dataGrid.Columns[j].GetCellContent(row) as FrameworkElement).Parent as DataGridCell;
                            // 色を指定
                            cell.Background = new SolidColorBrush(Colors.Transparent);
                            cell.Foreground = new SolidColorBrush(Colors.Black);
                            //セル内の境界線
                            cell.BorderBrush = new SolidColorBrush(Colors.Black);
                            // A 0.3 border on all four sides is the neutral look that later passes
                            // change for scoring units.
                            cell.BorderThickness = new Thickness(0.3, 0.3, 0.3, 0.3);
                        }
                        // Column 0's cell gets a synchronous layout pass even when that column is
                        // collapsed.
                        if (j == 0)
                        {
                            var cell = (this.dataGrid.Columns[j].GetCellContent(row) as FrameworkElement).Parent as DataGridCell;
                            cell.UpdateLayout();
                        }
                    }

                }
            }


            //採点グループの設定線
            string ncolumnname = QuestionSettingEntity.GetColumnName_displayTable_ScoringType();

            // Declared outside the loop so a repeat row keeps the colour of the nearest non-repeat
            // row above it. For example, types [X, repeat, repeat] all get X's colour. A leading
            // repeat row stays Transparent.
            System.Windows.Media.Color bgColor = Colors.Transparent;
            for (int i = 0; i < this.dataGrid.Items.Count; i++)
            {
                // The scoring type is stored as text in the display table and parsed back;
                // Enum.Parse throws on text that is neither a member name nor a number.
                ScoringTypeEnum scoringTypeValue = (ScoringTypeEnum)
                            Enum.Parse(typeof(ScoringTypeEnum),
                                       this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][ncolumnname].ToString());
                if (scoringTypeValue != ScoringTypeEnum.repeat)
                {
                    bgColor = this.GetBackgroundColor(scoringTypeValue);
                }

                //枠線
                DataGridRow row = this.dataGrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                // The colour is tracked before this check, so a repeat row still inherits the
                // right colour when the row above it has no container.
                if (row != null) // 初期状態はnull
                {
                    // 行の描画を行う場合
                
                    // DataTableの各行の情報
                    long questionid = this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i].Field<long>("QUESTIONID");

                    // 問番号ごとの複数の大集合も含めたデータテーブル
                    var templist = 
                            (from row2 in questionSettingEntity.QuestionTableGroupOwner.AsEnumerable()
                            where row2.Field<long>("QUESTIONID") == questionid
                            join row3 in questionSettingEntity.QuestionTableGroupOwner.AsEnumerable()
                                on row2.Field<long>("groupID") equals row3.Field<long>("GROUPOWNERID")
                            select row3).ToArray();

                    // The join collects every QuestionTableGroupOwner row whose GROUPOWNERID
                    // matches a groupID held by this question's rows, meaning all members of its
                    // groups. CopyToDataTable throws on an empty sequence, so null is used
                    // instead, and setGroupSettingLine is then skipped.
                    var dt = templist.Any() ? templist.CopyToDataTable() : null;

                    //次の行の採点方式を取得
                    ScoringTypeEnum rScoringType = ScoringTypeEnum.none;

                    //　最後の行では次の行を参照できないのでその例外処理
                    if (i != dataGrid.Items.Count - 1)
                    {
                        // On the last row there is no next row, so rScoringType stays none. It is
                        // used only to decide whether to close a scoring unit with a bottom line.
                        rScoringType = (ScoringTypeEnum)
                                        Enum.Parse(typeof(ScoringTypeEnum),
                                                   this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i + 1][ncolumnname].ToString());
                    }

                    // 枠線を書く必要の有無
                    bool existGroup = this.questionSettingEntity.checkExistGroup(questionid);

                    // 枠線を書かないもの以外は枠線を書く
                    if (scoringTypeValue != ScoringTypeEnum.none &&
                        scoringTypeValue != ScoringTypeEnum.pointAddition &&
                        scoringTypeValue != ScoringTypeEnum.judgeByUser &&
                        scoringTypeValue != ScoringTypeEnum.judgeByUser &&
                        scoringTypeValue != ScoringTypeEnum.Skip &&
                        (int)scoringTypeValue != -1)
                    {
                        // Reached for every type except none, pointAddition, judgeByUser, Skip and
                        // the raw value -1. Each visible cell gets the row colour, and its border
                        // depends on whether checkExistGroup reports a group for the question.
                        for (int k = 0; k < this.dataGrid.Columns.Count; k++)
                        {
                            if (this.dataGrid.Columns[k].Visibility != System.Windows.Visibility.Collapsed)
                            {
                                var cell = (this.dataGrid.Columns[k].GetCellContent(row) as FrameworkElement).Parent as DataGridCell;
                                cell.Background = new SolidColorBrush(bgColor);

                                //採点グループの設定線。現在「属性」「採点単位」該当列
                                if (!existGroup)
                                {
                                    // The second pair of assignments replaces the first. The cell
                                    // ends with black 0.3 side lines and no top or bottom line, so
                                    // consecutive ungrouped rows read as one band.
                                    cell.BorderBrush = new SolidColorBrush(bgColor);
                                    cell.BorderThickness = new Thickness(0, 0, 0, 0);

                                    cell.BorderBrush = new SolidColorBrush(Colors.Black);
                                    cell.BorderThickness = new Thickness(0.3, 0, 0.3, 0);
                                }
                                else
                                {
                                    // 採点単位の先頭行の上側囲み線
                                    if (scoringTypeValue != ScoringTypeEnum.repeat &&
                                        scoringTypeValue != ScoringTypeEnum.judgeByUser &&
                                        scoringTypeValue != ScoringTypeEnum.judgeByUser &&
                                        scoringTypeValue != ScoringTypeEnum.judgeByUser)
                                    {
                                        // judgeByUser cannot reach this point, so every non-repeat
                                        // row in a group opens a scoring unit with a top line of
                                        // 1. Repeat rows continue the unit without one.
                                        cell.BorderBrush = new SolidColorBrush(Colors.Black);
                                        cell.BorderThickness = new Thickness(0.3, 1, 0.3, 0);
                                    }
                                    // それ以外は最終行・次の行が未設定の場合に採点単位の後方囲み線
                                    else if (i == dataGrid.Items.Count - 1 ||
                                             rScoringType == ScoringTypeEnum.none)
                                    {
                                        // A repeat row gets a bottom line of 1 only when it is the
                                        // last grid row or the next row's type is none. For
                                        // example, [X, repeat, repeat, none] gives X a top line
                                        // and the second repeat a bottom line. Repeat rows that
                                        // match neither case keep the 0.3 borders from the reset
                                        // pass.
                                        cell.BorderBrush = new SolidColorBrush(Colors.Black);
                                        cell.BorderThickness = new Thickness(0.3, 0, 0.3, 1);
                                    }
                                }
                            }
                        }
                    }
                    else if (scoringTypeValue == ScoringTypeEnum.Skip)
                    {
                        // 背景色のみ設定する
                        for (int k = 0; k < this.dataGrid.Columns.Count; k++)
                        {
                            // Skip rows only take the row colour and keep the reset borders. Rows
                            // of type none, pointAddition, judgeByUser or -1 keep both the
                            // transparent background and the reset borders.
                            if (this.dataGrid.Columns[k].Visibility != System.Windows.Visibility.Collapsed)
                            {
                                var cell = (this.dataGrid.Columns[k].GetCellContent(row) as FrameworkElement).Parent as DataGridCell;
                                cell.Background = new SolidColorBrush(bgColor);
                            }
                        }
                    }


                    if (dt != null)
                    {
                        // Group lines are applied after the scoring-type styling of the row, for
                        // rows whose question has group members.
                        setGroupSettingLine(i, dt);
                    }
                }
            }

            // 選択行のハイライト
            int selectRowCount = this.dataGrid.SelectedCells.Count;

            // Cells whose row or content has not been generated are skipped, so those keep the
            // colour from the earlier passes.
            foreach (DataGridCellInfo cellInfo in this.dataGrid.SelectedCells)
            {
                // ContainerFromItem returns null for an item without a generated row, and casting
                // null succeeds, so the null check below covers that case.
                DataGridRow row = (DataGridRow)this.dataGrid.ItemContainerGenerator.ContainerFromItem(cellInfo.Item);
                if (row != null)
                {
                    var c = cellInfo.Column.GetCellContent(row);
                    if (c != null)
                    {
                        // The content is fetched a second time to reach the DataGridCell that is
                        // its parent.
                        var cell = (cellInfo.Column.GetCellContent(row) as FrameworkElement).Parent as DataGridCell;

                        //selectRow
                        cell.Background = new SolidColorBrush(Color.FromRgb(0, 150, 255));
                        // White text on the blue selection fill; the 0.3 border below replaces any
                        // group or unit line on selected cells.
                        cell.Foreground = new SolidColorBrush(Colors.White);

                        //セル内の境界線
                        cell.BorderBrush = new SolidColorBrush(Colors.Black);
                        cell.BorderThickness = new Thickness(0.3, 0.3, 0.3, 0.3);
                    }
                }
            }
        }

        // 採点方式から背景色を取得
        private System.Windows.Media.Color GetBackgroundColor(ScoringTypeEnum scoringType)
        {
            // Transparent is only a starting value; the colour returned by the scoringType helper
            // always replaces it.
            System.Windows.Media.Color bgColor = Colors.Transparent;
            bgColor = this.scoringType.GetScoringTypeColor(scoringType);

            return bgColor;
        }

        // オールaコンボ作成用のアイテムのリストを取得する
        private ObservableCollection<string> GetAllaMarkList(DataTable questionDt)
        {
            // The leading empty string lets a combo box show no selection. After it come all
            // distinct choices across the rows, in first-seen order. For example, choices "a|b"
            // and "b|c" give ["", "a", "b", "c"].
            ObservableCollection<string> l = new ObservableCollection<string>();

            // 空白の項目を追加
            l.Add("");

            // リストにデータを格納
            foreach (DataRow row in questionDt.Rows)
            {
                // The choices cell is cast straight to string, so a DBNull value throws.
                // Convert.ToChar(string) needs a delimiter string exactly one character long and
                // throws otherwise.
                string[] moji = ((string)row[QuestionSettingEntity.
                    GetColumnName_displayTable_Choices()]).Split(Convert.ToChar(QuestionSettingEntity.
                    GetDelimiter_Pipe()));

                foreach (string s in moji)
                {
                    // An empty piece from the split equals the leading "" and is not added a
                    // second time.
                    if (!l.Contains(s))
                    {
                        l.Add(s);
                    }
                }
            }

            return l;

        }

        // dataGridのカラムが自動作成された時に発生する前処理
        private void dataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // maxDisplayIndex records the display index given most recently. In scorer mode it
            // becomes 1 on the first column event while it is still 0.
            if (withScorer && maxDisplayIndex == 0)
                maxDisplayIndex++;

            // 問題IDの場合
            if (e.PropertyName == QuestionSettingEntity.GetColumnName_displayTable_Id())
            {
                // Id, parent, choices, correct answer, scoring type, scorer and reading columns
                // are generated but hidden. Other code can still read them through the bound
                // table.
                e.Column.Visibility = Visibility.Collapsed;
            }
            // 問題名ID
            else if (e.PropertyName == QuestionSettingEntity.GetColumnName_displayTable_Parent())
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
            else if (e.PropertyName == QuestionSettingEntity.GetColumnName_displayTable_QuestionName())
            {
                e.Column.IsReadOnly = true;
                // The question name is pinned to display index 0 and is read-only; score and
                // score-down follow at 2 and 3.
                e.Column.DisplayIndex = 0;
                e.Column.CanUserSort = false;
                maxDisplayIndex++;
            }
            // 選択肢
            else if (e.PropertyName == QuestionSettingEntity.GetColumnName_displayTable_Choices())
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
            // 正答選択肢
            else if (e.PropertyName == QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer())
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
            // 配点
            else if (e.PropertyName == QuestionSettingEntity.GetColumnName_displayTable_Score())
            {
                e.Column.DisplayIndex = 2;
                e.Column.CanUserSort = false;
                // HeaderStringFormat applies to the header content only, not to the values shown
                // in the cells.
                e.Column.HeaderStringFormat = "0.0";
                maxDisplayIndex++;
            }
            else if (e.PropertyName == QuestionSettingEntity.GetColumnName_displayTable_ScoreDown())
            {
                e.Column.DisplayIndex = 3;
                e.Column.CanUserSort = false;
                e.Column.HeaderStringFormat = "0.0";
                maxDisplayIndex++;
            }
            else if (e.PropertyName == QuestionSettingEntity.GetColumnName_displayTable_ScoringType())
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
            else if (e.PropertyName == QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer())
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
            // 読み仮名
            else if (e.PropertyName == QuestionSettingEntity.GetColumnName_displayTable_QuestionNameKatakana())
            {
                e.Column.IsReadOnly = true;
                e.Column.CanUserSort = false;
                e.Column.Visibility = Visibility.Collapsed;
            }

            // その他（カテゴリ列）
            else
            {
                // Any column not matched above is treated as a category column. It is editable
                // only when addCategoryFlag is set.
                e.Column.CanUserSort = false;
                if (!addCategoryFlag)
                    e.Column.IsReadOnly = true;

                // The column goes to display index 5 plus its position among the non-deleted rows
                // of QuestionCategoryDt, matched by category name. A column that matches no
                // category keeps its default index and leaves maxDisplayIndex unchanged.
                int categoryIndex = 0;
                for (int i = 0; i < questionSettingEntity.QuestionCategoryDt.Rows.Count; i++)
                {
                    // Deleted rows are not counted. With categories A, B (deleted) and C, column C
                    // goes to 5 + 1 = 6. maxDisplayIndex is assigned, not maximized, so it ends
                    // with the index of the last matching column processed.
                    if (questionSettingEntity.QuestionCategoryDt.Rows[i].RowState != DataRowState.Deleted)
                    {
                        string cIndex =
                            questionSettingEntity.QuestionCategoryDt.Rows[i][QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString();
                        if (e.PropertyName == cIndex)
                        {
                            e.Column.DisplayIndex = 5 + categoryIndex;
                            maxDisplayIndex = e.Column.DisplayIndex;
                        }
                        categoryIndex++;
                    }

                }


            }
        }


        // 正答選択肢、項目タイトル（後から変わった）のコンボボックスの読み込みが完了した時に設定する処理
        private void cmbCorrectAnswer_Loaded(object sender, RoutedEventArgs e)
        {
            // コンボボックスにアイテムを追加
            ComboBox cmb = (ComboBox)sender;
            // 使用可能なコンボボックスにのみアイテムを追加
            if (cmb.IsEnabled)
            {
                // Disabled combo boxes get no items. All enabled ones share the single
                // AllaMarkList instance, so a change to that list shows in every one of them.
                cmb.ItemsSource = this.AllaMarkList;
            }
            // 文字入力をしたらイベントを発火するように指定
            cmb.TextInput += (s, ea) =>
            {
                // A handler is attached on each Loaded event, so a box loaded again gets another
                // one. Each handler only sets the edited flag, so repeats have the same effect.
                cmbCorrectAnswer_SelectionChanged();
            };
        }

        // 正答選択肢のセルの値が変更された時に発生するイベント
        private void cmbCorrectAnswer_SelectionChanged()
        {
            // 編集フラグを立てる
            this.isEdited = true;
        }

        /// <summary>
        /// Requires questionSettingEntity to be a QuestionSettingEntityWithScorer: the as cast
        /// gives null otherwise, and reading ScorerDt then throws.
        /// </summary>
        private void cmbScorer_Loaded(object sender, RoutedEventArgs e)
        {
            //コンボボックスに採点者を追加
            var cmb = (ComboBox)sender;

            var list = new ObservableCollection<string>();
            foreach (DataRow row in (this.questionSettingEntity as QuestionSettingEntityWithScorer).ScorerDt.Rows)
            {
                // The scorer-name column value is cast straight to string, so a DBNull value
                // throws.
                list.Add((string)row["採点者名"]);
            }

            cmb.ItemsSource = list;

            // PreviewMouseUp records the current row before SelectionChanged copies the chosen
            // scorer.
            cmb.PreviewMouseUp += (s, ea) =>
            {
                cmbScorer_PreviewMouseUp(s, ea);
            };

            cmb.SelectionChanged += (s, ea) =>
            {
                cmbScorer_SelectionChanged(s, ea);
            };
        }

        private void cmbScorer_PreviewMouseUp(object sender, RoutedEventArgs e)
        {
            // Records the row under the mouse before the selection changes;
            // cmbScorer_SelectionChanged uses the combo box's own row when it can find it.
            selectedIndex = dataGrid.Items.IndexOf(dataGrid.CurrentItem);
        }

        /// <summary>
        /// Copies the scorer chosen in one row to every row of the same big-question group. The row
        /// comes from the combo box's own container when it can be found, otherwise from the
        /// selectedIndex recorded on mouse-up. An index out of range only sets isEdited.
        /// </summary>
        private void cmbScorer_SelectionChanged(object sender, RoutedEventArgs e)
        {
            DataTable dt = this.dataGrid.DataContext as DataTable;
            ComboBox cmb = sender as ComboBox;
            int cmb_index = this.dataGrid.Items.IndexOf(cmb);
            DataGridRow cmbRow = cmb != null ? DataGridRow.GetRowContainingElement(cmb) : null;
            if (cmbRow != null)
            {
                selectedIndex = this.dataGrid.ItemContainerGenerator.IndexFromContainer(cmbRow);
            }
            if (selectedIndex < 0 || selectedIndex >= this.dataGrid.Items.Count)
            {
                this.isEdited = true;
                return;
            }

            // 選択された行の問題名を取得
            FrameworkElement qn = this.dataGrid.Columns[4].GetCellContent(this.dataGrid.Items[selectedIndex]);
            // The question name is read from grid column 4 as a TextBlock. If that cell is not
            // realized or holds another element, nothing is copied, but isEdited is still set.
            if (qn != null)
            {
                TextBlock questionname_tbk = qn as TextBlock;
                if (questionname_tbk != null)
                {
                    string selectedQuestionName = questionname_tbk.Text;

                    // 問題名ごとの複数の大集合も含めたデータ
                    var questionAndGroupRows =
                            (from row2 in questionSettingEntity.QuestionTableGroupOwner.AsEnumerable()
                            where row2.Field<string>("QUESTIONNAME") == selectedQuestionName
                            join row3 in questionSettingEntity.QuestionTableGroupOwner.AsEnumerable()
                                on row2.Field<long>("GROUPOWNERID") equals row3.Field<long>("GROUPOWNERID")
                            select row3).ToArray();

                    // The query finds rows with the selected question name, then every row sharing
                    // their GROUPOWNERID. This is a match by name, so rows with the same name in
                    // different groups would all be included.
                    if (questionAndGroupRows.Length != 0)
                    { 
                        // 選択された行から移動するカウント数を計算
                        int indexcount = selectedIndex;

                        // indexcount becomes the selected question's position within its group
                        // rows, which assumes those rows follow the grid order. For example, group
                        // [Q1, Q2, Q3] with Q2 at grid row 7 gives indexcount 1, startIndex 6 and
                        // endIndex 9, so rows 6 to 8 are updated.
                        for (int i = 0; i < questionAndGroupRows.Length; i++) {
                            if (selectedQuestionName == questionAndGroupRows[i]["QUESTIONNAME"].ToString())
                            {
                                indexcount = i;
                                break;
                            }
                        }


                        //選択行が複数の大きい問題の何番目なのか
                        int startIndex = selectedIndex - indexcount;

                        //採点者列のインデックス
                        int index = dt.Columns["採点者"].Ordinal;

                        //大きい問題の終わり
                        int endIndex = startIndex + questionAndGroupRows.Length;

                        // 選択行の採点者セルを取得
                        FrameworkElement e2 = dataGrid.Columns[scorerColIndex].GetCellContent(this.dataGrid.Items[selectedIndex]);
                        // The scorer combo in the selected row is the source. Setting
                        // SelectedValue on the other boxes can raise their own SelectionChanged,
                        // which runs this propagation again from those rows.
                        ComboBox cbx_scoringType = this.GetChildElement<ComboBox>(e2, 0) as ComboBox;
                        if (cbx_scoringType != null)
                        {
                            // 選択行の採点者を大問内の各行に反映
                            for (int i = startIndex; i < endIndex; i++)
                            {
                                // Rows in the range without generated content return null and are
                                // skipped, so they do not receive the scorer.
                                FrameworkElement cellContent = dataGrid.Columns[scorerColIndex].GetCellContent(this.dataGrid.Items[i]);
                                if (cellContent != null)
                                {

                                    ComboBox cbx_scorer = this.GetChildElement<ComboBox>(cellContent, 0) as ComboBox;
                                    if (cbx_scorer != null)
                                    {
                                        cbx_scorer.SelectedValue = cbx_scoringType.SelectedValue;

                                        cbx_scorer.IsEnabled = true;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            this.isEdited = true;
        }


        #region isEditedの変更


        /// <summary>
        /// The point total is shown first. SetAllScoringTypeControl runs before DrawingDataGrid,
        /// and both work only on cells that already exist, so rows not yet generated are left
        /// unconfigured.
        /// </summary>
        private void Window_ContentRendered()
        {
            // 表示合計点の設定
            this.questionSettingEntity.ResetPointAllocation();
            // The entity total is replaced by ucSelectQuestion's score when that score is
            // non-empty.
            this.tbxSumScore.Text = this.questionSettingEntity.PointAllocation.ToString();

            if (ucSelectQuestion != null)
            {
                ucSelectQuestion.SetScore(questionSettingEntity);

                ucSelectQuestion.CheckIsBigQuestionChoice();

                string score = ucSelectQuestion.getScore();
                if (score != "")
                {
                    this.tbxSumScore.Text = score;
                }
            }

            // ScrollViewerを取得
            ScrollViewer scrollViewer = this.GetScrollViewer(this.dataGrid);
            // イベントの登録を行う

            scrollViewer.ScrollChanged += new ScrollChangedEventHandler(Scroll_ScrollChanged);

            // 各行の採点方式に応じたコントロールの設定
            this.SetAllScoringTypeControl();

            //　データグリット描画処理
            this.DrawingDataGrid();

            //全角・半角置換え修飾語を追加(コントロール生成後でなければならない)
            this.TransformScoreText();

            //カテゴリがある場合は先頭のカテゴリを選択した状態にする
            if (cmbCategoryGroup.Items.Count > 0)
            {
                // Selecting index 0 raises the combo's selection handling, the same as when a user
                // picks the first category.
                cmbCategoryGroup.SelectedIndex = 0;
            }

            // Both end-range combos default to their last item; with no items, Count - 1 is -1,
            // which clears the selection.
            cmbEndRange1.SelectedIndex = cmbEndRange1.Items.Count - 1;
            cmbEndRange2.SelectedIndex = cmbEndRange2.Items.Count - 1;

            //問題名の表記種別
            DataRow sheetRow = this.sheetInfoEntity.GetSheet(sheetType);

            // Field<long> throws if the sheet row's ID is null. GetSheet must return a row here,
            // because a null row makes the ID access throw.
            long sheetid = sheetRow.Field<long>("ID");
            string[] value = this.sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, (int)sheetid, "questionNameType");
            // The two name-type entries are added only when the sheet option's first value is "1";
            // otherwise cmbQuestionNameType stays empty.
            if (value.Length >= 1)
            {
                if (value[0] == 1.ToString())
                {
                    this.cmbQuestionNameType.Items.Add("１,２,３～");
                    this.cmbQuestionNameType.Items.Add("ア,イ,ウ～");

                    string back = this.dataunitEntity.GetOptionValue(this.parentId, "questionNameType");
                    if (back.Length > 0)
                    {
                        // The saved index is parsed with int.Parse, which throws on text that is
                        // not an integer; with no saved value the first entry is chosen.
                        this.cmbQuestionNameType.SelectedIndex = int.Parse(back);
                    }
                    else
                    {
                        this.cmbQuestionNameType.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// 全角・半角置換え修飾語を追加
        /// 配点列、最高点列、最低点列の半角・全角置換え対応
        /// </summary>
        private void TransformScoreText()
        {
            // Rewrites the Score column of DisplayQuestionSettingDt in place. For a
            // digital-scoring category, judgeByUser rows lose their decimals, while other
            // non-repeat rows go through QuestionSettingManager.TransformScoreText. A
            // writing-score category row that is not judgeByUser is transformed again, so a row in
            // both categories can be transformed twice.
            for (int i = 0; i < this.questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; i++)
            {
                ScoringTypeEnum colVal = (ScoringTypeEnum)
                                          Enum.Parse(typeof(ScoringTypeEnum),
                                                     this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                string qName = this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();

                //採点方式　自動と記述自動で全角置換え処理
                bool e1 = this.questionSettingEntity.CheckDegitalScoringMarkCategory(qName);
                //小数処理がある場合の処理
                if (e1 && (colVal == ScoringTypeEnum.judgeByUser || colVal == ScoringTypeEnum.judgeByUser))
                {
                    string scoreVal = this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                    this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()] = this.deleteScorePointsAfterComma(scoreVal);
                }
                else if (e1 &&
                         colVal != ScoringTypeEnum.judgeByUser &&
                         colVal != ScoringTypeEnum.judgeByUser &&
                         colVal != ScoringTypeEnum.repeat)
                {
                    string scoreVal = this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                    this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()] = QuestionSettingManager.TransformScoreText(scoreVal, qName, this.questionSettingEntity);
                }

                //記述方式　採点付き記述と採点無記述で全角置換え処理
                bool e2 = this.questionSettingEntity.CheckWritingScoreMarkCategory(qName);
                if (e2 &&
                    colVal != ScoringTypeEnum.judgeByUser &&
                    colVal != ScoringTypeEnum.judgeByUser)
                {
                    string scoreVal = this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                    this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()] = QuestionSettingManager.TransformScoreText(scoreVal, qName, this.questionSettingEntity);
                }
            }
        }

        /// <summary>
        /// Groups each row that starts a unit with the repeat rows that follow it, and calls
        /// SetScoringTypeControl once per group with the type chosen for the group. For example,
        /// [digital none, repeat, repeat, plain X] gives (pointAddition, [0,1,2]) and then (X,
        /// [3]). Category checks run in the order add, writing, digital, num, and the first match
        /// wins.
        /// </summary>
        private void SetAllScoringTypeControl()
        {
            List<int> rowGroup = new List<int>();
            // (ScoringTypeEnum)(-1) means no group type yet, so repeat rows before any starting
            // row are flushed with that value.
            ScoringTypeEnum lastSelectedType = (ScoringTypeEnum)(-1);

            for (int i = 0; i < this.questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; i++)
            {
                ScoringTypeEnum colVal = (ScoringTypeEnum)
                                          Enum.Parse(typeof(ScoringTypeEnum),
                                                     this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                string qName = this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();

                bool isDegital = this.questionSettingEntity.CheckDegitalScoringMarkCategory(qName);
                bool isWriting = this.questionSettingEntity.CheckWritingScoreMarkCategory(qName);
                bool isAdd = this.questionSettingEntity.CheckWritingScoreMarkAddCategory(qName);
                bool isNum = this.questionSettingEntity.CheckWritingNumMarkCategory(qName);

                // Repeat rows never start a group; they only join the open one.
                if (colVal == ScoringTypeEnum.repeat) // 採点者の行の組み合わせ方式はすべて採点単位移動
                {
                    rowGroup.Add(i);
                }
                else if (isAdd)   // 追加
                {
                    if (rowGroup.Count > 0)
                    {
                        this.SetScoringTypeControl(lastSelectedType, rowGroup);
                    }
                    rowGroup.Clear();

                    // An unset type (-1 or none) in an add or writing category defaults to
                    // judgeByUser. Digital defaults to pointAddition, and num to numMark.
                    if ((int)colVal == -1 || colVal == ScoringTypeEnum.none)
                    {
                        lastSelectedType = ScoringTypeEnum.judgeByUser;
                    }
                    else
                    {
                        lastSelectedType = colVal;
                    }

                    rowGroup.Add(i);
                }
                else if (isWriting)  // 正答
                {
                    if (rowGroup.Count > 0)
                    {
                        this.SetScoringTypeControl(lastSelectedType, rowGroup);
                    }
                    rowGroup.Clear();

                    if ((int)colVal == -1 || colVal == ScoringTypeEnum.none)
                    {
                        lastSelectedType = ScoringTypeEnum.judgeByUser;
                    }
                    else
                    {
                        lastSelectedType = colVal;
                    }

                    rowGroup.Add(i);
                }
                else if (isDegital)
                {
                    if (rowGroup.Count > 0)
                    {
                        this.SetScoringTypeControl(lastSelectedType, rowGroup);
                    }
                    rowGroup.Clear();

                    if ((int)colVal == -1 || colVal == ScoringTypeEnum.none)
                    {
                        lastSelectedType = ScoringTypeEnum.pointAddition;
                    }
                    else
                    {
                        lastSelectedType = colVal;
                    }

                    rowGroup.Add(i);
                }
                else if (isNum)
                {
                    if (rowGroup.Count > 0)
                    {
                        this.SetScoringTypeControl(lastSelectedType, rowGroup);
                    }
                    rowGroup.Clear();

                    if ((int)colVal == -1 || colVal == ScoringTypeEnum.none)
                    {
                        lastSelectedType = ScoringTypeEnum.numMark;
                    }
                    else
                    {
                        lastSelectedType = colVal;
                    }

                    rowGroup.Add(i);
                }
                else if ((int)colVal == -1 || colVal == ScoringTypeEnum.none)
                {
                    // Rows in no category with an unset type get their column-0 combo enabled.
                    // They start a group whose type stays none or -1 instead of taking a default.
                    this.SetEnabledTrueComboBox(i);

                    if (rowGroup.Count > 0)
                    {
                        this.SetScoringTypeControl(lastSelectedType, rowGroup);
                        lastSelectedType = colVal;
                        rowGroup.Clear();
                    }

                    lastSelectedType = colVal;
                    rowGroup.Add(i);
                }
                else
                {
                    // 複数行で設定する行
                    if (rowGroup.Count > 0)
                    {
                        this.SetScoringTypeControl(lastSelectedType, rowGroup);
                        rowGroup.Clear();
                    }

                    lastSelectedType = colVal;
                    rowGroup.Add(i);
                }
            }

            // The final group has no later row to flush it, so it is handed over here.
            if (rowGroup.Count > 0)
            {
                this.SetScoringTypeControl(lastSelectedType, rowGroup);
            }
        }

        /// <summary>
        /// Enables the ComboBox that GetChildElement returns at index 0 from column 0's cell in the
        /// given row. Nothing changes when that row has no generated content.
        /// </summary>
        private void SetEnabledTrueComboBox(int rowIndex)
        {
            FrameworkElement cmb_scoreingType = this.dataGrid.Columns[0].GetCellContent(this.dataGrid.Items[rowIndex]);

            if (cmb_scoreingType != null)
            {
                ComboBox cb_scoreingType = this.GetChildElement<ComboBox>(cmb_scoreingType, 0) as ComboBox;

                if (cb_scoreingType != null)
                {
                    cb_scoreingType.IsEnabled = true;
                }
            }
        }

        #endregion 

        // メニューアイテムを取得
        private MenuItem GetMenuItem(string header, RoutedEventHandler reHandler, Color color)
        {
            // Builds a menu item whose header is a horizontal panel: a 36×12 colour swatch, then
            // the caption.
            MenuItem subItem;
            StackPanel subSp;
            Image subImg;
            TextBlock subTex;

            subItem = new MenuItem();
            subSp = new StackPanel();
            subImg = new Image();
            subTex = new TextBlock();

            subSp.Orientation = Orientation.Horizontal;
            subSp.Margin = new Thickness(2, 2, 2, 2);

            //色見本
            Rectangle rec = new Rectangle();
            SolidColorBrush brush = new SolidColorBrush(color);
            rec.Fill = brush;
            rec.Width = 36;
            rec.Height = 12;
            subSp.Children.Add(rec);

            // The leading space keeps the caption from touching the swatch.
            subTex.Text = " " + header;
            subTex.FontSize = 12;
            subTex.VerticalAlignment = VerticalAlignment.Center;
            subSp.Children.Add(subTex);
            subItem.Header = subSp;

            subItem.Click += reHandler;
            // WPF checks Name and throws ArgumentException when header is not a valid element
            // name, for example when it contains spaces.
            subItem.Name = header;

            return subItem;
        }


    }
}
