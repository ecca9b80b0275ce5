/*
 * Shows one read-only score box per entry of bigQuestionRanges, where each entry is a "start-end"
 * pair of 1-based, inclusive positions in the question list, and keeps the big-question choice
 * options in the option table of a shared DataSet. The constructor builds the boxes with
 * placeholder values, and SetScore later overwrites them with the summed point allocation of each
 * range. The select button opens SelectQuestionWindow with the live box list; when that dialog
 * returns true, CheckIsBigQuestionChoice updates the button state and setSumScore copies the
 * perfect score into the parent window. getScore and Clear read and reset the same option rows,
 * matching box j to the option named "bigQuestion" + (j + 1).
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Definition.QuestionSetting;
using Definition;
using System.Windows.Media;
using DataFolderIF;
using System.Xml.Serialization;
namespace QuestionSettingUI
{
    public partial class UcBigQuestion : UserControl
    {
        #region フィールド

        /// <summary>
        /// Used here only to pass on to SelectQuestionWindow.
        /// </summary>
        private long parentId;

        /// <summary>
        /// Its length fixes how many boxes are built, and element j is parsed by SetScore into the
        /// range that box j sums.
        /// </summary>
        private string[] bigQuestionRanges;

        /// <summary>
        /// The box texts are the score data for every check here; several checks compare them with
        /// the literal "0" and getScore parses them as decimals.
        /// </summary>
        private List<TextBox> scoreTextBoxList;

        /// <summary>
        /// Used here only to pass on to SelectQuestionWindow.
        /// </summary>
        private DataunitEntity dataunitEntity;

        /// <summary>
        /// Option rows are read and written in place, so changes made by Clear or
        /// CheckIsBigQuestionChoice are seen by every holder of this DataSet.
        /// </summary>
        private DataSet dataunitDs;

        /// <summary>
        /// Supplies the message box title, the dialog icon and owner, and the tbxSumScore box that
        /// setSumScore writes.
        /// </summary>
        private QuestionSettingWindow parentWindow;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// デフォルトコンストラクタ
        /// 
        /// <param name="_parentId">データユニットID</param>
        /// <param name="_bigQuestionRanges">大問ごとの行範囲</param>
        /// <param name="_dataunitEntity">データユニット</param>
        /// <param name="_dataunitDs">データユニットのデータセット</param>
        /// <param name="_parentWindow">親ウィンドウ</param>
        /// </summary>
        public UcBigQuestion(long _parentId, string[] _bigQuestionRanges, DataunitEntity _dataunitEntity, DataSet _dataunitDs, QuestionSettingWindow _parentWindow)
        {
            // Must run first because the loop below adds panels to ufGridScore, which the XAML
            // creates.
            InitializeComponent();

            // 変数初期化
            scoreTextBoxList = new List<TextBox>();

            bigQuestionRanges = _bigQuestionRanges;
            parentId = _parentId;
            dataunitEntity = _dataunitEntity;
            dataunitDs = _dataunitDs;
            parentWindow = _parentWindow;

            // The counter is 1-based so labels and names read 大問1, 大問2 and so on; an empty range
            // array builds no boxes.
            for (int i = 1; i <= bigQuestionRanges.Length; i++)
            {
                // stackPanel作成
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;
                panel.Margin = new Thickness(5, 2, 5, 2);

                // ラベル初期化
                Label lbl = new Label();

                lbl.Name = "lblScore" + i.ToString();    // コントロール名
                lbl.Content = "大問" + i.ToString();     // 表示する文字列

                // パディングを設定
                lbl.Padding = new Thickness(0, 0, 5, 0);

                // ラベルをパネルにセットする
                panel.Children.Add(lbl);

                // テキストボックス初期化
                TextBox tbx = new TextBox();

                tbx.Name = "tbxScore" + i.ToString();
                // Placeholders are 10, 20, 30 and so on; until SetScore runs, all boxes are
                // non-zero, so the button's two-box check passes.
                tbx.Text = (10 * i).ToString();

                tbx.Width = 50;
                tbx.Height = 20;

                // 読み取り専用
                tbx.IsReadOnly = true;

                // 文字列中央寄せ
                tbx.TextAlignment = TextAlignment.Center;

                // List index i - 1 matches range index i - 1 and the option row "bigQuestion" + i.
                scoreTextBoxList.Add(tbx);

                // テキストボックスをパネルにセットする
                panel.Children.Add(tbx);

                // セットしたパネルをウィンドウにセット
                ufGridScore.Children.Add(panel);
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 配点の設定
        /// </summary>
        public void SetScore(QuestionSettingEntity questionSettingEntity)
        {
            // Names come in display-table row order, and range positions index into this list.
            List<string> questionNamelist = GetQuestionNamelist(questionSettingEntity);

            for (int j = 0; j < bigQuestionRanges.Length; j++)
            {
                // For example, "3-5" gives start 3 and end 5, so i runs from 2 to 4 and takes the
                // third to fifth names; an entry without '-' or with non-numeric parts throws, and
                // an end past the row count throws on the list index.
                string[] range = bigQuestionRanges[j].Split(new char[] { '-' });

                int start = int.Parse(range[0]);
                int end = int.Parse(range[1]);

                List<string> questionNamesOfRange = new List<string>();

                for (int i = start - 1; i < end; i++)
                {
                    questionNamesOfRange.Add(questionNamelist[i]);
                }

                decimal totalScore = questionSettingEntity.GetPointAllocationFromQuestions(questionNamesOfRange);

                // Later checks compare this text with the exact string "0".
                scoreTextBoxList[j].Text = totalScore.ToString();
            }
        }

        /// <summary>
        /// 問題名のリストを返す
        /// </summary>
        /// <param name="questionSettingEntity"></param>
        /// <returns></returns>
        public List<string> GetQuestionNamelist(QuestionSettingEntity questionSettingEntity)
        {
            List<string> questionNamelist = new List<string>();

            for (int i = 0; i < questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; i++)
            {
                DataRow row = questionSettingEntity.DisplayQuestionSettingDt.Rows[i];

                // A DBNull cell becomes an empty string here.
                questionNamelist.Add(row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString());
            }

            return questionNamelist;
        }

        /// <summary>
        /// イベント 選択問題設定ボタン押下
        /// </summary>
        private void btnSelectQuestionSetting_Click(object sender, RoutedEventArgs e)
        {
            // 配点が設定されている大問数を取得
            int bigQuestionMaxNum = 0;

            // A box counts as scored when its text is anything other than exactly "0".
            foreach (TextBox tbx in scoreTextBoxList)
            {
                if (tbx.Text != "0") bigQuestionMaxNum++;
            }

            // For example, scores 20, 0, 0 give a count of 1, so the warning is shown and no
            // dialog opens.
            if (bigQuestionMaxNum < 2)
            {
                MessageBox.Show("大問の配点が2つ以上設定されていないと、選択問題設定はできません。", parentWindow.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            SelectQuestionWindow window = new SelectQuestionWindow(parentId, scoreTextBoxList, dataunitEntity, dataunitDs);
            window.Icon = parentWindow.Icon;
            window.Owner = parentWindow;
            // Only a true dialog result refreshes the state; a cancelled or closed dialog leaves
            // the button and the total as they were.
            if (window.ShowDialog() == true)
            {
                // 選択問題設定の確認
                CheckIsBigQuestionChoice();

                // 配点の再計算
                setSumScore();
            }
        }

        /// <summary>
        /// 配点の再計算
        /// </summary>
        public void setSumScore()
        {
            #region optionテーブルから各オプションの値を取得

            // Only the perfectScore row matters; if there are several, the last one wins, and if
            // there are none, tbxSumScore keeps its text.
            foreach (System.Data.DataRow row in this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
            {
                string option = (string)row[DataunitEntity.GetColumnName_OptionTable_OptionName()];

                switch (option)
                {
                    case "perfectScore":

                        // 満点配点
                        parentWindow.tbxSumScore.Text = row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                        break;
                }
            }

            #endregion
        }

        /// <summary>
        /// クリア
        /// </summary>
        public void Clear()
        {
            #region optionテーブルから各オプションを初期値にする

            // Rows are reset in place; option names matched by no case and no bigQuestion index
            // keep their values.
            foreach (System.Data.DataRow row in this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
            {
                string option = (string)row[DataunitEntity.GetColumnName_OptionTable_OptionName()];

                switch (option)
                {
                    case "isBigQuestionChoice":

                        // 大問選択問題かどうか
                        row[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = false;
                        break;
                    case "answerQuestionCount":

                        // 回答対象問題数
                        row[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = "";
                        break;
                    case "perfectScore":

                        // 満点配点
                        row[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = "";
                        break;
                    // Matches only "bigQuestion1" through "bigQuestionN", where N is the box
                    // count.
                    default:
                        // 選択対象の大問
                        for (int i = 1; i <= scoreTextBoxList.Count; i++)
                        {
                            if (option == "bigQuestion" + i.ToString())
                            {
                                row[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = false;
                                // This break leaves the for loop; the break after the loop leaves
                                // the switch.
                                break;
                            }
                        }
                        break;
                }
            }
            #endregion

            // Same appearance as the unset branch of CheckIsBigQuestionChoice.
            btnSelectQuestionSetting.Content = "選択問題設定";
            btnSelectQuestionSetting.Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// 大問選択問題の設定状態を確認し、ボタンの表示を更新する
        /// </summary>
        public void CheckIsBigQuestionChoice()
        {
            bool isChoiceBigQuestion = false;

            string optionVal = GetOptionValue("isBigQuestionChoice");
            // Empty text means no row, more than one row, or a blank value, and all of these count
            // as not set; text that is neither True nor False makes bool.Parse throw.
            if (optionVal.Length > 0 && bool.Parse(optionVal))
            {
                // 0点なのに選択問題になっている大問がある場合は選択問題設定を解除する
                if (CheckChangesBigQuestion())
                {
                    // Writes false to isBigQuestionChoice only; the bigQuestionN rows keep their
                    // flags.
                    using (DataView dv = new DataView(this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()],
                        "[" + DataunitEntity.GetColumnName_OptionTable_OptionName() + "] = 'isBigQuestionChoice'",
                        "", DataViewRowState.CurrentRows))
                    {

                        if (dv.Count == 1)
                        {
                            // 大問選択問題かどうか
                            dv[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()] = false;
                        }
                    }

                    isChoiceBigQuestion = false;
                }
                else
                {
                    isChoiceBigQuestion = true;
                }
            }


            // Red "設定中" text marks an active choice setting, and black text marks none.
            if (isChoiceBigQuestion)
            {
                btnSelectQuestionSetting.Content = "選択問題設定中";
                btnSelectQuestionSetting.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                btnSelectQuestionSetting.Content = "選択問題設定";
                btnSelectQuestionSetting.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// オプションテーブルからオプションの値を取得する
        /// 
        ///     optionName：オプション名
        ///     
        /// </summary>
        /// <param name="optionName"></param>
        /// <returns></returns>
        private string GetOptionValue(string optionName)
        {
            // Stays empty unless exactly one row matches the name.
            string optionVal = "";

            // データビューを使ってデータ取得
            using (DataView dv = new DataView(this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()],
                "[" + DataunitEntity.GetColumnName_OptionTable_OptionName() + "] = '" + optionName + "'", "", DataViewRowState.CurrentRows))
            {

                if (dv.Count == 1)
                {
                    optionVal = dv[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                }
            }

            return optionVal;
        }

        /// <summary>
        /// 0点なのに選択問題になっている大問があるかどうか
        /// </summary>
        /// <returns></returns>
        private bool CheckChangesBigQuestion()
        {
            #region optionテーブルから各オプションの値を取得

            // Returns true on the first box whose text is "0" while its bigQuestion flag parses as
            // true; a flag that will not parse as bool throws.
            foreach (System.Data.DataRow row in this.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
            {
                string option = (string)row[DataunitEntity.GetColumnName_OptionTable_OptionName()];

                // 選択問題になっている大問
                for (int i = 1; i <= scoreTextBoxList.Count; i++)
                {
                    if (option == "bigQuestion" + i.ToString())
                    {
                        // 0点なのに選択問題になっている大問がある
                        if (scoreTextBoxList[i - 1].Text == "0" && bool.Parse(row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString()))
                        {
                            return true;
                        }

                        // The option name already matched this i, so no other index needs
                        // checking.
                        break;
                    }
                }
            }

            #endregion

            return false;
        }

        /// <summary>
        /// 配点の計算
        /// </summary>
        /// <returns></returns>
        public string getScore()
        {
            #region optionテーブルから各オプションの値を取得

            int cntBigQuestionChoice = 0;

            decimal sumBigQuestion = 0;
            decimal okBigQuestionScore = 0;
            decimal sumScore = 0;

            bool isBigQuestionOK = true;

            // Any non-empty value, including "False", enters the calculation below; only emptiness
            // is tested here.
            string optionVal = GetOptionValue("isBigQuestionChoice");

            if (optionVal.Length > 0)
            {

                #region 選択大問の配点設定

                for (int i = 0; i < scoreTextBoxList.Count; i++)
                {
                    // A box with no option row, or with more than one, goes into neither sum.
                    string bigQuestionCheck = GetOptionValue("bigQuestion" + (i + 1).ToString());

                    if (bigQuestionCheck.Length > 0)
                    {
                        if (bigQuestionCheck == "True")
                        {
                            // The first flagged box sets the reference score that every other
                            // flagged box must equal.
                            if (cntBigQuestionChoice == 0)
                            {
                                okBigQuestionScore = decimal.Parse(scoreTextBoxList[i].Text);
                            }

                            // For example, flagged boxes of 30 and 25 clear the flag, and the
                            // method returns "".
                            if (okBigQuestionScore != decimal.Parse(scoreTextBoxList[i].Text))
                            {
                                isBigQuestionOK = false;
                            }

                            cntBigQuestionChoice++;
                        }
                        else
                        {
                            // Any non-empty flag other than exactly "True" counts the box as
                            // always answered.
                            sumBigQuestion = sumBigQuestion + decimal.Parse(scoreTextBoxList[i].Text);
                        }
                    }
                }

                if (!isBigQuestionOK)
                {
                    return "";
                }
                #endregion

                #region 選択した回答数分の計算

                optionVal = GetOptionValue("answerQuestionCount");
                if (optionVal.Length > 0)
                {
                    // The common choice score is multiplied by the number of questions to answer;
                    // an empty count leaves this at zero.
                    sumScore = okBigQuestionScore * int.Parse(optionVal);
                }
            }
            else
            {
                    // Without an isBigQuestionChoice value, the method returns an empty string
                    // instead of a total.
                    return "";
            }

            #endregion

            #endregion

            // For example, boxes 20, 30, 30, 30 with bigQuestion1 False, bigQuestion2 to 4 True,
            // and answerQuestionCount 2 give 20 + 30 × 2 = 80.
            return (sumBigQuestion + sumScore).ToString();
        }

        #endregion
    }
}
