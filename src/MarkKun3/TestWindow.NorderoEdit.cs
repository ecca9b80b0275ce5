/*
 * Puts the window's partner-test (提携テスト) area into edit mode, where values can be seen but not
 * chosen. It shows the partner panels, hides settings that partner tests do not use, and replaces
 * the hidden selection panels with read-only labels. Each value is read through GetDataUnitRow,
 * which finds a named row in the option table of dataunitDs. The labels are created in code and
 * added to grdNorderoTestProperty at fixed grid rows in column 1. The stored subject decides which
 * labels are added and which captions stay visible.
 */
using CommonConfirmerIF;
using CommonConfirmerUI;
using CommonSettingIF;
using CommonSettingUI;
using CommonXDAO;
using Definition;
using DigiRakuIF;
using DigiRakuUI;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using CustomSettingIF;

namespace MarkKun3
{
    /// <summary>
    /// TestWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TestWindow : Window
    {
        #region 提携学力テスト処理
        /// <summary> 提携テストの編集処理 </summary>
        private void setNorderoControlsForEdit()
        {
            // The partner panels become visible, but the update panel stays hidden in this edit
            // mode.
            stpPriderenPanel.Visibility = Visibility.Visible;
            stpPriderenTestProperty.Visibility = Visibility.Visible;
            stpNorderoUpdate.Visibility = Visibility.Hidden;
            // 提携テストの場合、以下の要素を使用不可にする
            stpSheetTypeSetting.Visibility = Visibility.Hidden;
            pnlGoogleClassroomSetting.Visibility = Visibility.Hidden;
            gbxUseDistributedScoring.Visibility = Visibility.Hidden;
            btnNumberConvert.Visibility = Visibility.Hidden;
            // The student-info checkbox is still enabled, although the other settings above are
            // hidden for partner tests.
            chkVisibleStudentInfo.IsEnabled = true;

            // 提携テストであれば、出版社や教科などの情報は選択させないため、ここでLabelを使って値を表示する
            var yearsRow = GetDataUnitRow("PriderenSubjectYear");
            // The year row is indexed without a null check, so it must exist. Its option value is
            // shown unchanged and is compared further down to choose how science questions are
            // read.
            var yearsStr = yearsRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
            lblNendo.Content = yearsStr;
            stpNorderoNendo.Margin = new Thickness(0d, 0d, 0d, 0d);
           

            // 教科は選択式なので、Labelで表示する
            // 0なら提携テストではないので表示しない
            var subjectRow = GetDataUnitRow("PriderenSubject");
            // Both labels are created before the switch. The name label is added to the grid after
            // the switch on every path, but the times label is added only inside a matched case.
            Label lblNorderoTestName = new Label();
            Label lblNorderoTestTimes = new Label();

            // 学年言葉は選択式なので、Labelで表示する
            var gradeRow = GetDataUnitRow("PriderenSubjectGrade");
            var gradeStr = gradeRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString(); // 〇学年言葉

            // 回数は選択式なので、Labelで表示する
            var timesRowStr = GetDataUnitRow("PriderenSubjectTimesStr"); // 第〇回
            var timesStr = "";
            // A string-form times row takes priority and is shown as stored. Otherwise the numeric
            // times row must exist, and it is shown plus one. For example, a stored "2" is
            // displayed as "3", and a value that is not an integer makes int.Parse throw.
            if (timesRowStr != null)
            {
                timesStr = timesRowStr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString(); // 選択値
            }
            else
            {
                timesRowStr = GetDataUnitRow("PriderenSubjectTimes"); // すでに作られたものなら、こちらが必ず存在値
                timesStr = (int.Parse(timesRowStr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString()) + 1).ToString(); // 選択値
            }

            // The result of TryParse is ignored. If parsing fails, subjectEnm keeps the enum's
            // default value. Only the social, math and science cases add their labels.
            Enum.TryParse<Definition.Enums.PriderenSubject>(subjectRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString(), out var subjectEnm);
            switch (subjectEnm)
            {
                case Definition.Enums.PriderenSubject.social:
                    lblNorderoTestName.Content = "社会";
                    lblNorderoTestTimes.Content = gradeStr + "　第" + timesStr + "回";
                    lblNorderoTestTimes.SetValue(Grid.RowProperty, 4);
                    lblNorderoTestTimes.SetValue(Grid.ColumnProperty, 1);
                    this.grdNorderoTestProperty.Children.Add(lblNorderoTestTimes);

                    // Social shows only the name and the grade/times labels. It hides every book,
                    // question and score element, captions included.
                    stpNorderoGradeTimes.Visibility = Visibility.Hidden;
                    stpNorderoBook.Visibility = Visibility.Hidden;
                    lblNorderoBook.Visibility = Visibility.Hidden;
                    stpNorderoQuestion.Visibility = Visibility.Hidden;
                    lblNorderoQuestion.Visibility = Visibility.Hidden;
                    stpNorderoScore.Visibility = Visibility.Hidden;
                    lblNorderoScore.Visibility = Visibility.Hidden;
                    break;
                case Definition.Enums.PriderenSubject.math:
                    lblNorderoTestName.Content = "数学";
                    lblNorderoTestTimes.Content = gradeStr + "　第" + timesStr + "回";
                    lblNorderoTestTimes.SetValue(Grid.RowProperty, 4);
                    lblNorderoTestTimes.SetValue(Grid.ColumnProperty, 1);
                    this.grdNorderoTestProperty.Children.Add(lblNorderoTestTimes);
                    stpNorderoGradeTimes.Visibility = Visibility.Hidden;
                    stpNorderoBook.Visibility = Visibility.Hidden;
                    lblNorderoBook.Visibility = Visibility.Hidden;
                    stpNorderoQuestion.Visibility = Visibility.Hidden;
                    lblNorderoQuestion.Visibility = Visibility.Hidden;

                    // Math adds the score value as a label in row 5. It keeps the score caption
                    // visible and hides the score selector.
                    var mathScore = GetDataUnitRow("PriderenSubjectScore");
                    Label mathScorelbl = new Label();
                    mathScorelbl.Content = mathScore[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                    mathScorelbl.SetValue(Grid.RowProperty, 5);
                    mathScorelbl.SetValue(Grid.ColumnProperty, 1);
                    this.grdNorderoTestProperty.Children.Add(mathScorelbl);
                    stpNorderoScore.Visibility = Visibility.Hidden;
                    lblNorderoScore.Visibility = Visibility.Visible;
                    break;
                case Definition.Enums.PriderenSubject.science:
                    lblNorderoTestName.Content = "理科";
                    // For science this label shows the grade alone. The times suffix is added to
                    // the question label instead.
                    lblNorderoTestTimes.Content = gradeStr;
                    lblNorderoTestTimes.SetValue(Grid.RowProperty, 4);
                    lblNorderoTestTimes.SetValue(Grid.ColumnProperty, 1);
                    this.grdNorderoTestProperty.Children.Add(lblNorderoTestTimes);
                    stpNorderoGradeTimes.Visibility = Visibility.Hidden;
                    lblNorderoBook.Visibility = Visibility.Visible;
                    stpNorderoBook.Visibility = Visibility.Hidden;

                    // The publisher value is shown in row 3 next to the book caption, which is
                    // left visible.
                    var bookScore = GetDataUnitRow("PriderenSubjectPublisher");
                    Label bookScorelbl = new Label();
                    bookScorelbl.Content = bookScore[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                    bookScorelbl.SetValue(Grid.RowProperty, 3);
                    bookScorelbl.SetValue(Grid.ColumnProperty, 1);
                    this.grdNorderoTestProperty.Children.Add(bookScorelbl);
                    lblNorderoQuestion.Visibility = Visibility.Visible;
                    stpNorderoQuestion.Visibility = Visibility.Hidden;
                    // The question label is added in row 6 even when no question row exists. In
                    // that case it stays empty.
                    Label lblQuestion = new Label();
                    var questionRow = GetDataUnitRow("PriderenSubjectQuestion");

                    if (questionRow != null)
                    {
                        string questionStr = "";
                        // The year is matched as an exact string. For that year, the stored value
                        // must be an integer index inside QuestionList_Science, and the text at
                        // that index is shown.
                        if (yearsStr == "2023年度")
                        {
                            // 2023年度なら問題のインデックスから配列の要素に変換する
                            questionStr = NorderoQuestionList.QuestionList_Science[int.Parse(questionRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString())];
                            lblQuestion.Content = questionStr;
                        }
                        else
                        {
                            // 選択値に数字が含まれていれば積み上げ問題とする
                            if (Regex.IsMatch(questionRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString(), "[0-9０-９]"))
                            {
                                questionStr = "積み上げ問題";
                            }
                            else
                            {
                                questionStr = questionRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                            }

                            lblQuestion.Content = questionStr;
                        }

                        // 以下領域別評価問題でなければ
                        if (!questionStr.Contains("領域別評価問題"))
                        {
                            lblQuestion.Content = lblQuestion.Content?.ToString() + "　第" + timesStr + "回";
                        }
                    }

                    lblQuestion.SetValue(Grid.RowProperty, 6);
                    lblQuestion.SetValue(Grid.ColumnProperty, 1);
                    this.grdNorderoTestProperty.Children.Add(lblQuestion);
                    break;
            }

            // The name label is added in row 2 after the switch. If no case matched, it is added
            // with no content.
            lblNorderoTestName.SetValue(Grid.RowProperty, 2);
            lblNorderoTestName.SetValue(Grid.ColumnProperty, 1);
            this.grdNorderoTestProperty.Children.Add(lblNorderoTestName);

            // The subject selector is hidden last, on every path, so only the labels remain.
            stpNorderoSubject.Visibility = Visibility.Hidden;
        }
        
        /// <summary> 名前付きデータ項目コレクションから指定された名前付きデータ項目を探す。 </summary>
        private DataRow GetDataUnitRow(string optionaName)
        {
            // The whole option table is scanned, and each option-name value is compared as a
            // string. The first match in table order is returned, or null when there is none.
            // Callers that index the result directly need the row to exist.
            return dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r => r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == optionaName).FirstOrDefault();
        }
        #endregion
    }
}
