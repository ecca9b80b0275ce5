/*
 * Shows a table built by the merge interface in a data grid whose columns are created in code.
 * Each cell's text and background come from converters that look the cell up by row index and
 * column index. Double-clicking a cell finds the question for that column. If that question's
 * group has more than one member shown in the table, the group dialog picks values for every
 * member; otherwise the single-result dialog picks one value. Accepted values go back through
 * SetCellValue, the sheet/question pair is removed from the not-scored list, and the grid is
 * refreshed. OK saves through SaveIndividualCellValue, asking first when scoring errors remain.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CommonConfirmerIF;
using Core;
using Definition;
using DigiRakuCore;
using DigiRakuIF;

namespace DigiRakuUI
{
    /// <summary>
    /// 採点結果統合画面。採点者ごとの採点結果を突き合わせた表（ScoringMergeIF.GetDisplayTable）を、食い違うセルに色を付けて示す。
    /// セルをダブルクリックすると採点結果選択画面（グループ設問はグループ採点結果選択画面）を開き、選んだ値をそのセルに採用する。
    /// 「保存して閉じる」で統合結果を保存し（SaveIndividualCellValue）、DialogResult が true になる。
    /// </summary>
    public partial class WindowScoringMerge : Window
    {
        private readonly long testID;
        private readonly ScannedDataEntity scannedDataEntity;
        private readonly SheetInfoEntity sheetInfoEntity;
        private readonly ScorerEntity scorerEntity;
        private readonly string currentSaveDirectoryPath;
        private readonly ScoringConfirmerIF scoringConfirmerIF;
        private readonly ScoringMergeIF scoringMergeIF;
        private readonly bool isFrameLess;
        /// <summary>
        /// Fetched once. Grid row and column positions are used as indexes into this table and into
        /// scoringMergeIF's per-cell methods, so both must share the same layout.
        /// </summary>
        private readonly DataTable displayTable;
        /// <summary>
        /// QUESTIONTABLEGROUPOWNER の行（グループの設問名とグループID）
        /// </summary>
        private readonly DataTable questionGroupDt;

        public WindowScoringMerge(long testID, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, ScorerEntity scorerEntity,
            string currentSaveDirectoryPath, ScoringConfirmerIF scoringConfirmerIF, ScoringMergeIF scoringMergeIF, bool isFrameLess)
        {
            InitializeComponent();
            this.testID = testID;
            this.scannedDataEntity = scannedDataEntity;
            this.sheetInfoEntity = sheetInfoEntity;
            this.scorerEntity = scorerEntity;
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;
            this.scoringConfirmerIF = scoringConfirmerIF;
            this.scoringMergeIF = scoringMergeIF;
            this.isFrameLess = isFrameLess;

            // Group rows are read once per window from the scanned data's SQLite database for this
            // test ID.
            using (CommonXDAO.Question questionDao = new CommonXDAO.Question(scannedDataEntity.GetConnectionString(), BaseDAO.DBType.SQLite))
            {
                questionGroupDt = questionDao.GetQUESTIONTABLEGROUPOWNER(testID.ToString());
            }

            displayTable = scoringMergeIF.GetDisplayTable();
            // Both converters receive the whole row, because the binding path is ".", and get the
            // column index as a parameter. One converter instance therefore serves every column.
            CellConverter valueConverter = new CellConverter((row, column) => displayTable.Rows[row][column]);
            // The brush is built from scoringMergeIF each time a cell is bound, so a grid refresh
            // re-reads the colours after a value is adopted.
            CellConverter colorConverter = new CellConverter((row, column) => new SolidColorBrush(scoringMergeIF.GetCellColor(row, column)));
            for (int columnIndex = 0; columnIndex < displayTable.Columns.Count; columnIndex++)
            {
                // Each column gets its own style because the ConverterParameter differs per
                // column.
                Style cellStyle = new Style(typeof(DataGridCell));
                cellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new Binding(".") { Converter = colorConverter, ConverterParameter = columnIndex }));
                cellStyle.Setters.Add(new Setter(DataGridCell.ForegroundProperty, Brushes.Black));
                dgMerge.Columns.Add(new DataGridTextColumn
                {
                    Header = displayTable.Columns[columnIndex].ColumnName,
                    Binding = new Binding(".") { Converter = valueConverter, ConverterParameter = columnIndex },
                    CellStyle = cellStyle,
                });
            }
            dgMerge.ItemsSource = displayTable.DefaultView;
            showNotScoringUser();
        }

        private void showNotScoringUser()
        {
            List<string> names = scoringMergeIF.GetNotScoringUserNameList().ToList();
            tbkNotScoringUser.Text = names.Count == 0 ? "" : "未採点の採点者：" + string.Join("、", names);
        }

        private void dgMerge_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // If the current cell has no data row or no column, the handler does nothing.
            DataRowView rowView = dgMerge.CurrentCell.Item as DataRowView;
            if (rowView == null || dgMerge.CurrentCell.Column == null)
            {
                return;
            }
            // This is the row's position in displayTable, which is the row index that
            // scoringMergeIF's methods and the converters use.
            int rowIndex = displayTable.Rows.IndexOf(rowView.Row);
            // The grid column position equals the displayTable column position, because columns
            // were added in table order.
            int columnIndex = dgMerge.Columns.IndexOf(dgMerge.CurrentCell.Column);
            string questionName = scoringMergeIF.GetQuestionName(columnIndex);

            List<string> groupQuestionNames = getGroupQuestionNames(questionName);
            // A group with only one member in the table is handled like a single question.
            if (groupQuestionNames.Count > 1)
            {
                selectGroupScoringResult(rowIndex, groupQuestionNames);
            }
            else
            {
                selectScoringResult(rowIndex, questionName);
            }
            // Refresh re-runs both converters so the new values and colours appear, and the
            // not-scored text is rebuilt afterwards.
            dgMerge.Items.Refresh();
            showNotScoringUser();
        }

        /// <summary>
        /// 1設問のセル：採点結果選択画面で選んだ値を採用する。採点者のいないセル（キー番号など）では何もしない。
        /// </summary>
        private void selectScoringResult(int rowIndex, string questionName)
        {
            // The allotment passed in is the highest numeric score listed for the question; see
            // getAllotment.
            List<MergeScorerInfo> mergeScorerInfoList = scoringMergeIF.GetMergeScorerInfoList(questionName, rowIndex, sheetInfoEntity, currentSaveDirectoryPath, getAllotment(questionName), scoringConfirmerIF);
            if (mergeScorerInfoList == null || mergeScorerInfoList.Count == 0)
            {
                return;
            }
            WindowScoringResultSelect window = new WindowScoringResultSelect(mergeScorerInfoList,
                scoringMergeIF.GetCorrectAnswerSheetImageInfo(questionName, sheetInfoEntity, currentSaveDirectoryPath),
                scoringMergeIF.GetScoringType(questionName), scoringMergeIF.GetScores(questionName), scoringMergeIF, scoringConfirmerIF);
            window.Owner = this;
            // OldCellValue is set from displayTable's current text before the dialog is shown.
            window.OldCellValue = displayTable.Rows[rowIndex][questionName].ToString();
            // A null NewCellValue after OK means nothing was chosen, and the cell is left as it
            // is.
            if (window.ShowDialog() == true && window.NewCellValue != null)
            {
                scoringMergeIF.SetCellValue(questionName, rowIndex, window.NewCellValue);
                // The not-scored entry is keyed by the sheet order number for the row, not by the
                // row index.
                scoringMergeIF.RemoveNotScoringUser(scoringMergeIF.GetSheetOrderNumber(rowIndex), questionName);
            }
        }

        /// <summary>
        /// グループ設問のセル：グループの設問をまとめて、採点者ごとの採点結果から1つを選び、その値をグループの各設問に採用する。
        /// </summary>
        private void selectGroupScoringResult(int rowIndex, List<string> questionNames)
        {
            List<List<MergeScorerInfo>> perQuestion = questionNames
                .Select(q => scoringMergeIF.GetMergeScorerInfoList(q, rowIndex, sheetInfoEntity, currentSaveDirectoryPath, getAllotment(q), scoringConfirmerIF))
                .ToList();
            // If any member question has no scorer information, the whole group is left unchanged.
            if (perQuestion.Any(l => l == null || l.Count == 0))
            {
                return;
            }
            // 採点者ごとに、グループの設問を並べた一覧にする
            int scorerCount = perQuestion.Min(l => l.Count);
            // Turns the per-question lists into per-scorer lists. For example, with 3 questions
            // holding 2, 2 and 3 entries, scorerCount is 2 and each of the 2 inner lists holds 3
            // entries, one per question in column order. Entries beyond the shortest list are
            // dropped, and position s is treated as the same scorer in every list.
            List<List<MergeScorerInfo>> perScorer = Enumerable.Range(0, scorerCount).Select(s => perQuestion.Select(l => l[s]).ToList()).ToList();
            List<SheetImageInfo> correctAnswers = questionNames.Select(q => scoringMergeIF.GetCorrectAnswerSheetImageInfo(q, sheetInfoEntity, currentSaveDirectoryPath)).ToList();

            // If any question lacks a correct-answer image, the dialog gets null rather than a
            // partial list. The first member's scoring type stands for the whole group, while
            // scores are passed per question.
            WindowGroupScoringResultSelect window = new WindowGroupScoringResultSelect(perScorer,
                correctAnswers.Any(c => c == null) ? null : correctAnswers,
                scoringMergeIF.GetScoringType(questionNames[0]), questionNames.Select(q => scoringMergeIF.GetScores(q)).ToList(), scoringMergeIF, scoringConfirmerIF);
            window.Owner = this;
            if (window.ShowDialog() == true && window.NewCellValue != null)
            {
                long sheetOrderNumber = scoringMergeIF.GetSheetOrderNumber(rowIndex);
                // Stops at the shorter of the group and the returned values, so value i goes to
                // question i.
                for (int i = 0; i < questionNames.Count && i < window.NewCellValue.Count; i++)
                {
                    scoringMergeIF.SetCellValue(questionNames[i], rowIndex, window.NewCellValue[i]);
                    scoringMergeIF.RemoveNotScoringUser(sheetOrderNumber, questionNames[i]);
                }
            }
        }

        /// <summary>
        /// 設問の属するグループの設問名（表の列の順）。グループに属さない設問はその設問だけ。
        /// </summary>
        private List<string> getGroupQuestionNames(string questionName)
        {
            // The first group row naming the question decides the group; a question with no row is
            // a group of one.
            DataRow groupRow = questionGroupDt.AsEnumerable().FirstOrDefault(r => r["QUESTIONNAME"].ToString() == questionName);
            if (groupRow == null)
            {
                return new List<string> { questionName };
            }
            HashSet<string> members = new HashSet<string>(questionGroupDt.AsEnumerable()
                .Where(r => r["GROUPID"].ToString() == groupRow["GROUPID"].ToString())
                .Select(r => r["QUESTIONNAME"].ToString()));
            // Members are ordered by displayTable's columns, and members missing from the table
            // are dropped, so the result lines up with the grid columns.
            return displayTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(members.Contains).ToList();
        }

        /// <summary>
        /// 配点：設問の得点（GetScores）のうち最大のもの
        /// </summary>
        private decimal getAllotment(string questionName)
        {
            // Starts at 0, so non-numeric or negative scores give 0. For example, scores "0", "2"
            // and "5" give 5.
            decimal allotment = 0;
            foreach (string score in scoringMergeIF.GetScores(questionName))
            {
                decimal value;
                // The invariant culture reads "." as the decimal point whatever the PC's locale.
                if (decimal.TryParse(score, NumberStyles.Any, CultureInfo.InvariantCulture, out value) && value > allotment)
                {
                    allotment = value;
                }
            }
            return allotment;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Remaining errors only trigger a prompt: Yes saves anyway, while the default No keeps
            // the window open without saving.
            if (scoringMergeIF.GetScoringErrors().Length > 0 &&
                MessageBox.Show(this, "採点結果が食い違ったままのセルがあります。\nそのセルを除いて保存しますか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }
            scoringMergeIF.SaveIndividualCellValue();
            // Setting DialogResult to true closes this modal window and tells the caller the merge
            // was saved.
            DialogResult = true;
        }

        /// <summary>
        /// DataGrid の行（DataRowView）と列番号（ConverterParameter）から、表の1セル分の値を作る。
        /// </summary>
        private class CellConverter : IValueConverter
        {
            private readonly Func<int, int, object> cell;

            public CellConverter(Func<int, int, object> cell)
            {
                this.cell = cell;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                DataRowView rowView = value as DataRowView;
                if (rowView == null)
                {
                    return null;
                }
                // The row's index in its own table is looked up on each conversion, and parameter
                // must be a boxed int column index.
                return cell(rowView.Row.Table.Rows.IndexOf(rowView.Row), (int)parameter);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // These bindings have no reverse conversion, so cell text is never written back
                // through them.
                throw new NotSupportedException();
            }
        }
    }
}
