/*
 * Lets the user mark which big questions form a choice group, where only some of them are
 * answered, and stores that setting as name/value option rows in a DataSet table keyed by a parent
 * id. On load it builds one checkbox per supplied score text box and then restores any saved
 * selection through GetOptionValue. Each checkbox click recounts the checked boxes and rebuilds
 * the answer-count list. On OK the checked questions must share one score, and the perfect score
 * is computed and confirmed. The result is written either by updating existing option rows or by
 * appending new ones through SetOptionValue.
 */
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace QuestionSettingUI
{
    /// <summary>
    /// SelectQuestionWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectQuestionWindow : Window
    {
        /// <summary>
        /// Parent id that every option row is filtered by in GetOptionValue and stamped with in
        /// SetOptionValue.
        /// </summary>
        private long paretId;
        /// <summary>
        /// Score boxes, one per big question; index i here matches index i in cbxList because
        /// SetControl builds the checkboxes in the same order.
        /// </summary>
        private List<TextBox> scoreTextBoxList;
        /// <summary>
        /// DataSet whose option table is both read and written directly, so changes land in the
        /// caller's DataSet.
        /// </summary>
        private DataSet dataunitDs;
        List<CheckBox> cbxList;
        /// <summary>
        /// True only when saved data with an isBigQuestionChoice option was found, which makes OK
        /// update existing rows instead of appending new ones.
        /// </summary>
        private bool isEdit;

        /// <summary>
        /// Only stores references; the score boxes are read later, when the window loads, so their
        /// values at load time are the ones used.
        /// </summary>
        public SelectQuestionWindow(long _parentId, List<TextBox> _scoreTextBoxList, DataunitEntity _dataunitEntity, DataSet _dataunitDs)
        {
            InitializeComponent();
            paretId = _parentId;
            scoreTextBoxList = _scoreTextBoxList;
            dataunitDs = _dataunitDs;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Controls must exist before SetSaveData, because restoring looks up checkboxes by
            // their generated names.
            SetControl();
            SetSaveData();
        }

        /// <summary>
        /// 画面を設定
        /// </summary>
        private void SetControl()
        {
            cbxList = new List<CheckBox>();

            //チェックボックス生成
            for (int i = 0; i < scoreTextBoxList.Count; i++)
            {
                StackPanel bigQuestionPanel = new StackPanel();
                bigQuestionPanel.Orientation = Orientation.Horizontal;
                bigQuestionPanel.Margin = new Thickness(5, 15, 5, 0);

                CheckBox cbxBigQuestionCheck = new CheckBox();
                // The name doubles as the option name saved for this checkbox, e.g. the third
                // question is stored as bigQuestion3.
                cbxBigQuestionCheck.Name = "bigQuestion" + (i + 1).ToString();
                cbxBigQuestionCheck.Content = "大問" + (i + 1).ToString();
                // Only the exact text "0" disables the box; text such as "0.0" leaves it enabled.
                if (scoreTextBoxList[i].Text == "0")
                {
                    cbxBigQuestionCheck.IsEnabled = false;  //ゼロは無効
                }
                cbxBigQuestionCheck.Click += cbxBigQuestion_CheckedChanged;
                cbxList.Add(cbxBigQuestionCheck);
                bigQuestionPanel.Children.Add(cbxBigQuestionCheck);

                //表示エリアに追加
                ufGridScore.Children.Add(bigQuestionPanel);
            }

            // Starts disabled because no box is checked yet; CheckedChanged enables it once two or
            // more are checked.
            cmbAnswerCount.IsEnabled = false;
        }

        /// <summary>
        /// 画面に保存データを設定
        /// </summary>
        private void SetSaveData()
        {
            // 大問のみで作られた場合でもオプション値はある
            string isBigQuestionChoice = GetOptionValue("isBigQuestionChoice");
            // Without the isBigQuestionChoice option nothing is restored and isEdit stays false,
            // so OK will add new rows.
            if (isBigQuestionChoice.Length > 0)
            {
               
                foreach (var item in cbxList)
                {
                    string checkStr = GetOptionValue(item.Name);
                    if (checkStr.Length > 0)
                    {
                        //無効なチェックボックスは設定しない
                        if (item.IsEnabled)
                            item.IsChecked = bool.Parse(checkStr);
                    }
                }
                // Must run before the answer count is restored, because it clears and refills the
                // combo box and resets its selection to the first item.
                CheckedChanged();


                string answerCount = GetOptionValue("answerQuestionCount");
                if (answerCount.Length > 0)
                {
                    cmbAnswerCount.Text = answerCount.ToString();
                }

                string perfectScore = GetOptionValue("perfectScore");
                // Assigned even when empty, so a missing perfectScore option clears the text box.
                tbxPerfectScore.Text = perfectScore;

                isEdit = true;

            }
        }

        /// <summary>
        /// 選択大問形式_追加情報テーブルのオプション値を取得
        /// </summary>
        /// <param name="optionName">オプション名</param>
        /// <returns>オプション値</returns>
        public string GetOptionValue(string optionName)
        {
            // Returned unchanged (empty) when no row matches or when more than one row matches.
            string result = "";
            // Single quotes in the name are doubled so the row-filter string literal stays well
            // formed.
            using (var dv = new DataView(dataunitDs.Tables[
                        DataunitEntity.GetTableName_OptionTable()],
                        "[" + DataunitEntity.GetColumnName_OptionTable_ParentID() + "] = " +
                        paretId + " AND [" +
                        DataunitEntity.GetColumnName_OptionTable_OptionName() + "] = '" +
                        (optionName ?? "").Replace("'", "''") + "'", "", DataViewRowState.CurrentRows))
            {
                if (dv.Count == 1)
                {
                    result = dv[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                }
            }

            return result;
        }


        /// <summary>
        /// 大問チェックボックスチェンジ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxBigQuestion_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckedChanged();
        }

        /// <summary>
        /// Counts the checked boxes and offers answer counts from 1 up to one fewer than that
        /// number; e.g. four checked gives choices 1, 2 and 3, with 1 selected.
        /// </summary>
        private void CheckedChanged()
        {
            int checkCount = 0;

            foreach (var item in cbxList)
            {
                if ((bool)item.IsChecked)
                {
                    checkCount++;
                }
            }

            //選択数情報
            lblSelectCount.Content = checkCount.ToString();

            //チェックボックス＝1またはゼロなら無効
            cmbAnswerCount.Items.Clear();
            // With zero or one box checked there is nothing to choose between, so the list stays
            // empty and disabled.
            if (checkCount == 0|| checkCount == 1)
            {
                cmbAnswerCount.IsEnabled = false;
            }
            else 
            {            
                cmbAnswerCount.IsEnabled = true;
                for (global::System.Int32 i = 1; i < checkCount; i++)
                {
                    cmbAnswerCount.Items.Add(i);
                }
                cmbAnswerCount.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// OKボタンクリック(保存ボタン)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            int count = 0;

            decimal scoreNotChoice = 0;
            decimal score = 0;
            bool isChoice = true;
            string message = "";

            // Checked questions are compared against the first checked one's score, and unchecked
            // scores are summed. Any score text that is not a number makes decimal.Parse throw
            // here.
            foreach (var item in cbxList)
            {
                int i = cbxList.IndexOf(item);

                if (item.IsChecked.Value)
                {
                    if (count == 0)
                        score = decimal.Parse(scoreTextBoxList[i].Text);

                    if (score != decimal.Parse(scoreTextBoxList[i].Text))
                        isChoice = false;

                    count++;
                    message += item.Content.ToString() + "：" + decimal.Parse(scoreTextBoxList[i].Text).ToString() + "点" + Environment.NewLine;
                }
                else
                {
                    scoreNotChoice += decimal.Parse(scoreTextBoxList[i].Text);
                }
            }

            // A mismatch only shows the message and returns without saving, whichever button is
            // pressed.
            if (!isChoice)
            {
                //配点が違うものはだめです。
                MessageBox.Show("選択問題は配点の違う大問を設定できません。", Title, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
            }
            else
            {
                decimal scoreTotal = 0;
                bool isBigQuestionChoice = true;
                if (count < 2)
                {
                    if (MessageBox.Show("2つ以上にチェックが入っていないと、設定が適用されませんがよろしいですか？", Title, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                        return;

                    isBigQuestionChoice = false;
                    // With fewer than two checked there is no choice, so the maximum is every
                    // question's points: the unchecked sum and a single checked question's (score
                    // stays 0 when none is checked).
                    scoreTotal = scoreNotChoice + score;
                }
                else
                {
                    // Worked example: three checked questions of 20 points, answer count 2,
                    // unchecked scores 10 and 15 give choice 40 and scoreTotal 65.
                    decimal choice = score * int.Parse(cmbAnswerCount.Text);
                    scoreTotal = scoreNotChoice + choice;

                    string disp = "選択問題以外の合計点数：" + scoreNotChoice.ToString() + "点" + Environment.NewLine +
                                  "選択問題の合計点数：" + choice.ToString() + "点" + Environment.NewLine +
                                  "満点：" + scoreTotal.ToString() + "点";

                    if (MessageBox.Show(disp, Title, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                        return;
                }

                // Update mode overwrites the values of rows whose option names it recognises; rows
                // with other names are left unchanged.
                if (isEdit)
                {
                    //データ更新
                    foreach (DataRow dr in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                    {
                        string optionName = (string)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                        switch (optionName)
                        {
                            case "isBigQuestionChoice":
                                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = isBigQuestionChoice;
                                break;
                            case "answerQuestionCount":
                                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = cmbAnswerCount.Text;
                                break;
                            case "perfectScore":
                                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = scoreTotal;
                                break;
                            default:
                                // Any other option name is matched against the checkbox names, and
                                // the matching box's checked state is stored.
                                foreach (var item in cbxList)
                                {
                                    if (optionName == item.Name.ToString())
                                    {
                                        dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = item.IsChecked;
                                        break;
                                    }
                                }
                                break;
                        }
                    }
                }
                else
                {
                    //新規データ追加
                    SetOptionValue("isBigQuestionChoice", isBigQuestionChoice);
                    // Writes one row per checkbox, disabled ones included, so a later load can
                    // find every bigQuestionN option.
                    foreach (var item in cbxList)
                    {
                        SetOptionValue(item.Name.ToString(), item.IsChecked);
                    }
                    SetOptionValue("answerQuestionCount", cmbAnswerCount.Text);
                    SetOptionValue("perfectScore", scoreTotal);

                }
                // Tells the caller that opened the window with ShowDialog that the settings were
                // saved.
                DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// 選択大問形式_追加情報テーブルに値を追加
        /// </summary>
        /// <param name="optionName"></param>
        /// <param name="value"></param>
        private void SetOptionValue(string optionName, object value)
        {
            // Builds a row stamped with this window's parent id and appends it to the option
            // table; nothing checks whether a row with the same name already exists.
            DataRow optionDr = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].NewRow();
            optionDr[DataunitEntity.GetColumnName_OptionTable_ParentID()] = paretId;
            optionDr[DataunitEntity.GetColumnName_OptionTable_OptionName()] = optionName;
            optionDr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = value;
            dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Add(optionDr);
        }

        /// <summary>
        /// キャンセルボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so ShowDialog returns false and the option
            // table is left unchanged.
            this.Close();
        }
    }
}
