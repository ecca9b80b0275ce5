/*
 * Edits the special scoring settings of one or more question rows held in the caller's DataTable,
 * which this window changes in place. The constructor stores that table and the scoring type to
 * edit. On Loaded, SetControl builds three working tables (correct marks per question, point
 * allocation, and correct patterns) and then SetScoringTypeSetting fills them from the stored row
 * data; that order matters because the fill writes into tables the first step creates. Clicks on
 * the mark grid toggle marks and keep the point table in step. The OK button writes the answers,
 * scores and scoring type back to rowDt and sets DialogResult to true; Cancel writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Core;
using Definition.QuestionSetting;
using Microsoft.VisualBasic;
using QuestionSettingIF;

namespace QuestionSettingUI {
    /// <summary>
    /// SpecialScoringPatternWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SpecialScoringPatternWindow : Window {
        #region フィールド
        /// <summary>
        /// 設問の情報が格納されているDataTable
        /// </summary>
        private DataTable rowDt;
        /// <summary>
        /// マーク内の正解マークを格納するDataTable
        /// </summary>
        private DataTable correctMarkDt;
        /// <summary>
        /// 配点を格納するDataTable
        /// </summary>
        private DataTable pointDt;
        /// <summary>
        /// 正答パターンを格納するDataTable
        /// </summary>
        private DataTable correctPatternDt;
        /// <summary>
        /// 採点方式
        /// </summary>
        private QuestionSettingEntity.ScoringTypeEnum scoringType;
        #endregion

        #region インスタンス生成
        /// <summary>
        /// Keeps a reference to the caller's table, so every later write lands in the caller's
        /// rows; row 0 is read unconditionally throughout, so the table needs at least one row. The
        /// scoring type passed here drives the labels, the point layout and the save path, while
        /// the values shown at load follow the type stored in row 0. No controls are filled until
        /// Loaded.
        /// </summary>
        public SpecialScoringPatternWindow(DataTable rowDt, QuestionSettingEntity.ScoringTypeEnum scoringType) {
            InitializeComponent();
            this.rowDt = rowDt;
            this.scoringType = scoringType;
        }
        #endregion

        #region イベント
        /// <summary>
        /// 「Loaded」時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            //コントロールの設定
            SetControl();

            //表示データの設定
            SetScoringTypeSetting();

            // Grid rows have no generated DataGridRow containers until the window has rendered, so
            // setting the row headers is deferred to ContentRendered.
            ContentRendered += (s, ea) => {
                //描画完了したとき
                LoadContentRendered();
            };
        }
        #endregion

        #region メソッド
        /// <summary>
        /// コントロールの設定
        /// </summary>
        private void SetControl() {
            //DataTableの作成
            CreateCorrectMarkDt();
            CreatePointDt();
            CreateCorrectPatternDt();

            //設問番号の表示
            var questionNumberStr = "";
            // A single question shows its own name; several show "first～last", for example
            // "Q1～Q3", taken from the first and last rows in table order.
            if (rowDt.Rows.Count == 1) {
                questionNumberStr = rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            else {
                questionNumberStr = rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                questionNumberStr += "～";
                questionNumberStr += rowDt.Rows[rowDt.Rows.Count - 1][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            // A WPF Label treats '_' as an access-key marker and hides it, so each underscore is
            // swapped for a full-width one to keep it visible.
            lblQuestionNumber.Content = questionNumberStr.Replace('_', '＿');

            //配点設定ボタンの制御
            btnAddScoringPattern.IsEnabled = false;
            // The pattern add and remove buttons start disabled; only MatchConsecutionOR and
            // MarkMatchOR enable them below, because only those types edit the pattern list.
            btnRemoveScoringPattern.IsEnabled = false;

            //説明メッセージウィンドウの文字列を変更
            switch (scoringType) {
                // Each case sets the pattern name, whether order matters, how many marks are
                // needed, and the explanation text; an unlisted type leaves these controls as they
                // are.
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
                    lblScoringPattern.Content = "連続一致OR";
                    lblOrderAgreement.Content = "必要";
                    lblNecessityMarkCount.Content = "すべて";
                    tbxExplanation.Text = "連続一致での採点において、正解が複数ある場合。例：角ABC角EFGのどちらでも正解の場合など。連続一致と同じ方式で、複数の正解のうちいずれかと一致する場合のみ正答とする。";
                    //配点設定ボタンの制御
                    btnAddScoringPattern.IsEnabled = true;
                    btnRemoveScoringPattern.IsEnabled = true;
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                    lblScoringPattern.Content = "順不同部分一致";
                    lblOrderAgreement.Content = "不要";
                    lblNecessityMarkCount.Content = "個数別配点";
                    tbxExplanation.Text = "「1～5の中から正しいものを二つ選びなさい」というような問題において、連続する複数のマーク欄を用いて解答させる場合。正解と一致した個数に応じて得点を与える。正解の並び順は異なってもよい";
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                    lblScoringPattern.Content = "複数マーク択一";
                    lblOrderAgreement.Content = "不要";
                    lblNecessityMarkCount.Content = "一か所";
                    tbxExplanation.Text = "「1～5の中から正しいものを一つ選びなさい」というような設問において正解が複数ある場合。解答マークは一つのみ。解答マークがマークの正解マークのどれか一つと一致すれば正答とする。";
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR:
                    //特設設問の特殊対応
                    lblScoringPattern.Content = "複数正解択一";
                    lblOrderAgreement.Content = "不要";
                    lblNecessityMarkCount.Content = "一か所";
                    tbxExplanation.Text = "「1～5の中から正しいものを一つ選びなさい」というような設問において正解が複数ある場合。正解は一つのみ。回答が正解のどれか一つと一致すれば正答とする。";
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                    lblScoringPattern.Content = "複数マーク全一致";
                    lblOrderAgreement.Content = "必要";
                    lblNecessityMarkCount.Content = "すべて";
                    tbxExplanation.Text = "「1～5の中から正しいものを二つ選びなさい」というような問題において、一つのマーク欄を用いて解答させる場合。正解と解答が過不足なく全て一致した場合にのみ正解とする。";
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                    lblScoringPattern.Content = "複数マーク部分一致";
                    lblOrderAgreement.Content = "必要";
                    lblNecessityMarkCount.Content = "個数別配点";
                    tbxExplanation.Text = "「1～5の中から正しいものを二つ選びなさい」というような問題において、一つのマーク欄を用いて解答させる場合。解答マークのうち正解マークと一致した数に応じて得点を与える。";
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
                    lblScoringPattern.Content = "マーク一致OR";
                    lblOrderAgreement.Content = "必要";
                    lblNecessityMarkCount.Content = "すべて";
                    tbxExplanation.Text = "得点を与える解答マークが複数ある場合。例：正解マーク１が5点、３が3点の場合など。複数の正解のうちいずれかと一致する場合のみ正答とする。";
                    //配点設定ボタンの制御
                    btnAddScoringPattern.IsEnabled = true;
                    btnRemoveScoringPattern.IsEnabled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 正答マーク用DataTableの作成
        /// </summary>
        private void CreateCorrectMarkDt() {
            // Holds one row per question and one column per mark; a cell is "●" when that mark is
            // a correct answer. Fresh cells hold DBNull, whose ToString is "", so the "●" and
            // length checks elsewhere treat them as unmarked.
            correctMarkDt = new DataTable();

            //正答マーク用DataTableの列名を作成する
            var columnHeaderStrList = GetCorrectMarkDtOfColumnHeader();
            foreach (var columnHeaderStr in columnHeaderStrList) {
                correctMarkDt.Columns.Add(columnHeaderStr, typeof(string));
            }
            // Row i here, item i of dgMark and row i of rowDt all describe the same question; the
            // click, save and pattern code index all three with the same number.
            for (var i = 0; i < rowDt.Rows.Count; i++) {
                //設問の数だけ行を作成
                correctMarkDt.Rows.Add(correctMarkDt.NewRow());
            }

            //正答マークのDataGridにDataTableをバインディング
            dgMark.DataContext = correctMarkDt;

            //行追加不可
            dgMark.CanUserAddRows = false;
        }

        /// <summary>
        /// マーク内の正解マーク用DataTableの列名リストを取得する
        /// </summary>
        /// <returns></returns>
        private List<string> GetCorrectMarkDtOfColumnHeader() {
            // Row 0's pipe-separated choices are the reference set; the loop finds the widest
            // choice list and notes any label of another row that is missing from row 0.
            var markLabels = ((string)rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_Choices()]).
                Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));
            var markCount = markLabels.Length;
            var isDiff = false;
            for (var i = 1; i < rowDt.Rows.Count; i++) {
                var questionMarkLabels = ((string)rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Choices()]).
                    Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));
                //１つでも違う場合はラベルを別に作成する
                foreach (var questionMarkLabel in questionMarkLabels) {
                    // Only membership is checked, so a row that lists row 0's labels in another
                    // order still counts as the same.
                    if (!markLabels.Contains(questionMarkLabel)) {
                        isDiff = true;
                    }
                }
                if (markCount < questionMarkLabels.Length) {
                    markCount = questionMarkLabels.Length;
                }
            }
            List<string> returnList;
            //DataTableの列名を作成
            returnList = new List<string>();
            // Headers fall back to "1".."n" when any row differs. For example, row 0 "ア|イ|ウ" with
            // row 1 "ア|イ|ウ|エ" gives markCount 4, so the headers are "1","2","3","4"; if every row
            // matches row 0, its labels are used as headers.
            if (markCount != markLabels.Length || isDiff) {
                //１つでも違う場合はラベルを別に作成する
                for (var i = 1; i <= markCount; i++) {
                    returnList.Add(i.ToString());
                }
            }
            else {
                markLabels.ToList().ForEach(n => returnList.Add(n));
            }

            return returnList;
        }

        /// <summary>
        /// 配点格納用DataTableの設定
        /// </summary>
        private void CreatePointDt() {
            // Both columns are added without a type and so hold strings; numbers assigned below,
            // such as 3, are stored as "3". Column 0 is the number of correct matches and column 1
            // is the score for it.
            pointDt = new DataTable();
            pointDt.Columns.Add("正答数");
            pointDt.Columns.Add("配点");
            // The initial rows depend on the edited type. MatchConsecutionOR gets one row whose
            // count is the number of questions. The partial types get one row per question with
            // descending counts, so three questions give 3, 2, 1. judgeByUser_MatchFull gets a
            // count of 1, and judgeByUser_MarkMatchOR gets a count of 1 with score "0,0". The
            // other types start at count 0, which is replaced once marks are known.
            switch (scoringType) {
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
                    //正答数は正答配点数の数だけ存在
                    var mcorDr = pointDt.NewRow();
                    mcorDr[0] = rowDt.Rows.Count;
                    mcorDr[1] = 0;
                    pointDt.Rows.Add(mcorDr);
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                    //正答数は解答マークの数だけ存在
                    for (var i = 0; i < rowDt.Rows.Count; i++) {
                        var pmmpDr = pointDt.NewRow();
                        pmmpDr[0] = rowDt.Rows.Count - i;
                        pmmpDr[1] = 0;
                        pointDt.Rows.Add(pmmpDr);
                    }
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                    //正答数は解答マークの数に関わらず 1 つ
                    var cjbumpDr = pointDt.NewRow();
                    cjbumpDr[0] = 1;
                    cjbumpDr[1] = 0;
                    pointDt.Rows.Add(cjbumpDr);
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                    //正答マークの列数だけ存在
                    var mmpDr = pointDt.NewRow();
                    mmpDr[0] = 0;
                    mmpDr[1] = 0;
                    pointDt.Rows.Add(mmpDr);
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                    //正答マークの列数だけ存在
                    var mmndDr = pointDt.NewRow();
                    mmndDr[0] = 0;
                    mmndDr[1] = 0;
                    pointDt.Rows.Add(mmndDr);
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
                    //正答マークの列数だけ存在
                    var morDr = pointDt.NewRow();
                    morDr[0] = 0;
                    morDr[1] = 0;
                    pointDt.Rows.Add(morDr);
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR:
                    //特設設問の特殊対応
                    var cjbumndDr = pointDt.NewRow();
                    cjbumndDr[0] = 1;
                    cjbumndDr[1] = "0,0";
                    pointDt.Rows.Add(cjbumndDr);
                    break;
                default:
                    break;
            }

            dgPointAllocation.DataContext = pointDt;

            //行追加不可
            dgPointAllocation.CanUserAddRows = false;
        }

        /// <summary>
        /// 正解パターン用DataTableの設定
        /// </summary>
        private void CreateCorrectPatternDt() {
            //正解パターンと配点格納用DataTableの設定
            correctPatternDt = new DataTable();
            // Each pattern row holds text such as "Q1=ア,Q2=イ" and the score awarded when an answer
            // matches that pattern.
            correctPatternDt.Columns.Add("正答パターン", typeof(string));
            correctPatternDt.Columns.Add("配点", typeof(string));

            lvCorrectPattern.DataContext = correctPatternDt;
        }

        /// <summary>
        /// 採点方式情報から設定を行う
        /// </summary>
        private void SetScoringTypeSetting() {
            // Enum.Parse accepts either a member name or a numeric string, so this reads the
            // integer that SetScoringTypeToRowDt stores. Only row 0 decides which loader runs, and
            // this stored type can differ from the type passed to the constructor.
            QuestionSettingEntity.ScoringTypeEnum rowScoringType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
            // Types that do not allow partial matching load nothing. The mark-based types fill the
            // grid and scores, and the OR types fill the pattern list instead.
            switch (rowScoringType) {
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                    //部分一致不可のため、なにもしない
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
                    //連続一致OR
                    SetCorrectPatternDtForMatchConsecutionOR();
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                    //順不同部分一致
                    SetCorrectMarkDt();
                    SetPointDt();
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR:
                    //複数マーク択一、複数正解択一
                    SetCorrectMarkDt();
                    SetPointDt();
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                    //複数マーク全一致
                    SetCorrectMarkDt();
                    // For the full-match type, the count cell shows how many marks question 0 has,
                    // for example 2 when "ア,ウ" is correct, before its score is copied in.
                    pointDt.Rows[0][0] = GetMarkCount(0);
                    SetPointDt();
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                    //複数マーク部分一致
                    SetCorrectMarkDt();
                    // This clears the default row and rebuilds one row per stored score.
                    SetPointDtForPluralMarkMatchPartial();
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
                    //マーク一致OR
                    SetCorrectPatternDtForMarkMatchOR();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 正答マーク用DataTableのSET
        /// </summary>
        private void SetCorrectMarkDt() {
            // Each comma-separated correct answer is matched to its position in the same row's
            // pipe-separated choices, and "●" is placed at that column index. For example, choices
            // "ア|イ|ウ" with answer "ア,ウ" mark columns 0 and 2. Answers not found among the choices
            // leave no mark, and a repeated answer marks the same cell again.
            for (var i = 0; i < rowDt.Rows.Count; i++) {
                //PipeによるマークラベルのSplit string[]
                var markLabels = ((string)rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Choices()]).Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));

                //Commaによる正解マークのSplit string[]
                var correctMarks = ((string)rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()]).Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));

                //正解マークのループ
                foreach (var correctMark in correctMarks) {
                    for (var j = 0; j < markLabels.Length; j++) {
                        if (correctMark == markLabels[j]) {
                            correctMarkDt.Rows[i][j] = "●";
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 配点用DataTableのSET
        /// </summary>
        private void SetPointDt() {
            for (var rowIndex = 0; rowIndex < rowDt.Rows.Count; rowIndex++) {
                // Row i of pointDt takes the score of question row i. Question rows beyond the
                // rows of pointDt are not shown.
                if (rowIndex >= pointDt.Rows.Count) {
                    break;
                }
                // The cast expects the score column to hold a string for every copied row.
                var score = (string)rowDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_Score()];
                pointDt.Rows[rowIndex][1] = score;
            }
        }

        /// <summary>
        /// 配点用DataTableのSET (複数マーク部分一致)
        /// </summary>
        private void SetPointDtForPluralMarkMatchPartial() {
            // The default row added by CreatePointDt is removed first so that it is not left above
            // the stored scores.
            pointDt.Rows.Clear();

            // Row 0's score is a comma list ordered from the most matches down. For example,
            // "5,3,1" becomes rows (3,"5"), (2,"3") and (1,"1").
            var scores = ((string)rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_Score()]).Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
            for (var i = 0; i < scores.Length; i++) {
                var dr = pointDt.NewRow();
                dr[0] = scores.Length - i;
                dr[1] = scores[i];
                pointDt.Rows.Add(dr);
            }
        }

        /// <summary>
        /// 正答パターン用DataTableのSET (連続一致OR)
        /// </summary>
        private void SetCorrectPatternDtForMatchConsecutionOR() {
            // One pattern row is created per comma-separated score in row 0, with empty text that
            // the loop below fills in.
            var points = ((string)rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_Score()]).
                Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));

            foreach (var point in points) {
                var dr = correctPatternDt.NewRow();
                dr[0] = "";
                dr[1] = point;
                correctPatternDt.Rows.Add(dr);
            }

            // The i-th comma-separated answer of each question is appended to pattern row i as
            // "name=mark". For example, Q1 "ア,ウ" and Q2 "イ,エ" with scores "5,3" give "Q1=ア,Q2=イ"
            // scored 5 and "Q1=ウ,Q2=エ" scored 3. Each question needs no more answers than there
            // are scores, because pattern rows are indexed by answer position.
            foreach (DataRow row in rowDt.Rows) {
                var correctMarks = ((string)row[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()]).
                    Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                var questionNumber = row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                for (var i = 0; i < correctMarks.Length; i++) {
                    var correctPattern = correctPatternDt.Rows[i][0].ToString();
                    if (correctPattern.Length > 0) {
                        correctPattern += ",";
                    }
                    correctPattern = correctPattern + questionNumber + "=" + correctMarks[i];
                    correctPatternDt.Rows[i][0] = correctPattern;
                }
            }
        }

        /// <summary>
        /// 正答パターン用DataTableのSET (マーク一致OR)
        /// </summary>
        private void SetCorrectPatternDtForMarkMatchOR() {
            // Row 0's scores are split on commas while its answers are split on pipes; the k-th
            // answer pairs with the k-th score. For example, answer "ア|ウ" with score "5,3" gives
            // "Q1=ア" scored 5 and "Q1=ウ" scored 3. Only row 0 is read.
            var points = ((string)rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_Score()]).
                Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));

            foreach (var point in points) {
                var dr = correctPatternDt.NewRow();
                dr[0] = "";
                dr[1] = point;
                correctPatternDt.Rows.Add(dr);
            }

            var correctMarks = ((string)rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()]).
                Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));
            var questionNumber = rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            for (var i = 0; i < correctMarks.Length; i++) {
                correctPatternDt.Rows[i][0] = questionNumber + "=" + correctMarks[i];
            }
        }

        /// <summary>
        /// 正答パターン用DataTableのSET (面接の手動採点、面接の自動採点)
        /// </summary>
        private void SetCorrectPatternDtForJudgeByUser_MarkMatchOR() {
            var points = ((string)rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_Score()]).
                Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));

            foreach (var point in points) {
                var dr = correctPatternDt.NewRow();
                dr[0] = "";
                dr[1] = point;
                correctPatternDt.Rows.Add(dr);
            }

            var correctMarks = ((string)rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()]).
                Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));
            var questionNumber = rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            for (var i = 0; i < correctMarks.Length; i++) {
                correctPatternDt.Rows[i][0] = questionNumber + "=" + correctMarks[i];
            }
        }
        #endregion

        #region イベント
        /// <summary>
        /// 「ContentRendered」イベント
        /// </summary>
        private void LoadContentRendered() {
            //入力領域の作成が終わっているので、画面のレイアウトを更新
            dgMark.UpdateLayout();
            // Scrolling each item into view forces its row container to be generated under
            // virtualization; without this, ContainerFromIndex returns null for rows that have not
            // been realised.
            for (var i = 0; i < dgMark.Items.Count; i++) {
                // 選択している dataGridRow というもの
                dgMark.ScrollIntoView(dgMark.Items[i]);

                // rowHeaderに設問番号を入れる
                var gridRow = (DataGridRow)dgMark.ItemContainerGenerator.ContainerFromIndex(i);
                // The row header shows the question name from the same index in rowDt.
                gridRow.Header = rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
        }
        #endregion

        #region ボタンイベント
        /// <summary>
        /// 「OK」ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_btnOK(object sender, RoutedEventArgs e) {
            //フォーカスを外してコンボボックスの値を確定
            dgPointAllocation.CommitEdit(DataGridEditingUnit.Cell, true);

            //データ格納用DataTableへ保持
            switch (scoringType) {
                // In each case the correct answers are validated and written first; a false result
                // returns early, leaving the dialog open with nothing further written. Scores and
                // then the scoring type follow. A type not listed writes nothing but still closes
                // with a true result.
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
                    //連続一致OR
                    if (!SetCorrectToRowDtForMatchConsecutionOR()) {
                        return;
                    }
                    // OR scores come from the pattern list rather than the point grid, in the same
                    // row order used for the answers just written.
                    SetPointToRowDtForOR();
                    SetScoringTypeToRowDt(scoringType);
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                // These types keep one row per question, so answers and scores are copied row by
                // row from the mark grid and point grid.
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR:
                    //部分一致、複数マーク択一(特設の自動採点用)、特設を除く順不同で全一致、
                    //面接の手動採点、順不同で全一致、順不同部分一致
                    if (!SetCorrectToRowDt()) {
                        return;
                    }
                    SetPointToRowDt();
                    SetScoringTypeToRowDt(scoringType);
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                    //複数マーク部分一致
                    if (!SetCorrectToRowDt()) {
                        return;
                    }
                    SetPointToRowDtForPluralMarkMatchPartial();
                    SetScoringTypeToRowDt(scoringType);
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
                    //マーク一致OR
                    if (!SetCorrectToRowDtForMarkMatchOR()) {
                        return;
                    }
                    SetPointToRowDtForOR();
                    SetScoringTypeToRowDt(scoringType);
                    break;
                default:
                    break;
            }

            // Only this path returns true to the caller, which tells it that rowDt now holds the
            // edited values.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// 正答マーク用DataTableからrowDtへ設定(連続一致以外)
        /// </summary>
        /// <returns></returns>
        private bool SetCorrectToRowDt() {
            // Each question's answer is rebuilt from its "●" cells in column order, joining the
            // labels with commas. For example, marks in columns 0 and 2 of "ア|イ|ウ" give "ア,ウ".
            // Columns beyond that row's own label count are ignored.
            for (var i = 0; i < correctMarkDt.Rows.Count; i++) {
                var markLabels = ((string)rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Choices()]).Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));
                var correctAnswer = "";
                var isCorrect = false;
                for (var j = 0; j < correctMarkDt.Columns.Count && j < markLabels.Length; j++) {
                    if (correctMarkDt.Rows[i][j].ToString() == "●") {
                        if (isCorrect) {
                            correctAnswer += ",";
                        }
                        correctAnswer += markLabels[j];
                        isCorrect = true;
                    }
                }
                // A question with no mark stops the save and shows a message; questions before it
                // have already been written to rowDt by then.
                if (!isCorrect) {
                    MessageBox.Show("正答マークに入力されていない箇所があります。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = correctAnswer;
            }
            return true;
        }

        /// <summary>
        /// 正答パターン用DataTableから行DataTableへ設定 (連続一致OR)
        /// </summary>
        private bool SetCorrectToRowDtForMatchConsecutionOR() {
            if (correctPatternDt.Rows.Count == 0) {
                MessageBox.Show("正答パターンが設定されていません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return false;
            }

            // Each question gets one accumulator, addressed by position.
            var correctMarks = new List<string>();
            for (var i = 0; i < rowDt.Rows.Count; i++) {
                correctMarks.Add("");
            }

            // Each pattern is split on ',' into "name=mark" pairs, and pair j feeds question j by
            // position rather than by name. Marks from successive patterns are joined with commas,
            // which reverses SetCorrectPatternDtForMatchConsecutionOR. For example, "Q1=ア,Q2=イ"
            // and "Q1=ウ,Q2=エ" give Q1 "ア,ウ" and Q2 "イ,エ". An unmarked question added as "＊" is
            // stored as "＊".
            for (var i = 0; i < correctPatternDt.Rows.Count; i++) {
                var getCorrectPattern = (string)correctPatternDt.Rows[i][0];
                var questionCorrectPatterns = getCorrectPattern.Split(',');
                for (var j = 0; j < questionCorrectPatterns.Length; j++) {
                    var questionCorrectPattern = questionCorrectPatterns[j].Split('=');
                    var correctMark = correctMarks[j];
                    if (correctMark.Length > 0) {
                        correctMark += ",";
                    }
                    correctMark += questionCorrectPattern[1];
                    correctMarks[j] = correctMark;
                }
            }

            for (var i = 0; i < correctMarks.Count; i++) {
                rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = correctMarks[i];
            }
            return true;
        }

        /// <summary>
        /// 正答パターン用DataTableから行DataTableへ設定 (マーク一致OR)
        /// </summary>
        private bool SetCorrectToRowDtForMarkMatchOR() {
            // An empty pattern list cannot be saved, so the user is told and the dialog stays
            // open.
            if (correctPatternDt.Rows.Count == 0) {
                MessageBox.Show("正答パターンが設定されていません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return false;
            }

            var correctAnswer = "";
            // The text after the first '=' of each pattern is joined with '|' into row 0's answer,
            // in list order. For example, "Q1=ア" and "Q1=ウ" give "ア|ウ", which
            // SetCorrectPatternDtForMarkMatchOR splits on the same pipe.
            for (var i = 0; i < correctPatternDt.Rows.Count; i++) {
                var getCorrectPattern = (string)correctPatternDt.Rows[i][0];
                var questionCorrectPatterns = getCorrectPattern.Split('=');
                
                if (correctAnswer.Length > 0) {
                    correctAnswer += "|";
                }
                correctAnswer += questionCorrectPatterns[1];
            }
            rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = correctAnswer;
            return true;
        }

        /// <summary>
        /// 配点用DataTableから行DataTableへ設定
        /// </summary>
        private bool SetPointToRowDt() {
            // Point row i's score goes to question row i, so pointDt must have no more rows than
            // rowDt. With three partial-match questions, row 0 receives the score for 3 matches,
            // row 1 for 2 and row 2 for 1. The method always returns true.
            for (var i = 0; i < pointDt.Rows.Count; i++) {
                rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()] = pointDt.Rows[i][1].ToString();
            }
            return true;
        }

        /// <summary>
        /// 配点用DataTableから行DataTableへ設定 (複数マーク部分一致)
        /// </summary>
        private void SetPointToRowDtForPluralMarkMatchPartial() {
            // Scores are joined in row order, from the most matches down, for example "5,3,1",
            // which is the order SetPointDtForPluralMarkMatchPartial reads back.
            var scoreStr = "";
            for (var i = 0; i < pointDt.Rows.Count; i++) {
                if (i > 0) {
                    scoreStr += ",";
                }
                scoreStr += pointDt.Rows[i][1]?.ToString();
            }

            rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_Score()] = scoreStr;
        }

        /// <summary>
        /// 配点用DataTableから行DataTableへ設定 (ORの場合)
        /// </summary>
        private void SetPointToRowDtForOR() {
            // Each pattern's score is joined in list order with commas into row 0, so score k
            // lines up with the k-th alternative answer written by the OR answer methods. For
            // example, patterns scored 5 and 3 give "5,3".
            var scoreStr = "";

            foreach (DataRow dr in correctPatternDt.Rows) {
                if (scoreStr.Length > 0) {
                    scoreStr += ",";
                }
                scoreStr += dr[1].ToString();
            }

            rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_Score()] = scoreStr;
        }

        /// <summary>
        /// 配点用DataTableから行DataTableへ設定 (面接の自動採点の場合)
        /// </summary>
        private void SetPointToRowDtForJudgeByUser_MarkMatchOR() {
            var scoreStr = "";

            foreach (DataRow dr in correctPatternDt.Rows) {
                if (scoreStr.Length > 0) {
                    scoreStr += "|";
                }
                scoreStr += dr[1].ToString();
            }

            rowDt.Rows[0][QuestionSettingEntity.GetColumnName_displayTable_Score()] = scoreStr;
        }

        /// <summary>
        /// QuestionType、問題タイプをrowDtへ設定
        /// </summary>
        private void SetScoringTypeToRowDt(QuestionSettingEntity.ScoringTypeEnum scoringType) {
            // Row 0 stores the chosen type as its integer value, which Enum.Parse reads back at
            // load; every later row is set to MatchPartial.
            for (var i = 0; i < rowDt.Rows.Count; i++) {
                if (i == 0) {
                    rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)scoringType;
                }
                else {
                    //2問目以降はパーシャルを設定
                    rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)QuestionSettingEntity.ScoringTypeEnum.MatchPartial;
                }
            }
        }

        /// <summary>
        /// 「Cancel」ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_btnCancel(object sender, RoutedEventArgs e) {
            // Nothing is written to rowDt before OK, so closing here leaves the caller's rows as
            // they were.
            DialogResult = false;
            Close();
        }
        #endregion

        #region DataGrid操作イベント
        /// <summary>
        /// 正答マーククリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgMark_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // The walk climbs the visual tree from the clicked element to the enclosing
            // DataGridCell; clicks on headers or empty space find none and are ignored.
            var dep = (DependencyObject)e.OriginalSource;

            while (dep != null) {
                dep = VisualTreeHelper.GetParent(dep);
                if (dep is DataGridCell) {
                    break;
                }
            }

            if (dep is DataGridCell) {
                // Position comes from the grid's current cell. Sorting is turned off for this
                // grid, so item order equals table row order and the index is valid for
                // correctMarkDt and rowDt.
                var columnIndex = dgMark.CurrentCell.Column.DisplayIndex;
                var rowIndex = dgMark.Items.IndexOf(dgMark.CurrentCell.Item);
                // The click toggles the cell: a marked cell is cleared and an empty one gets "●".
                if (correctMarkDt.Rows[rowIndex][columnIndex].ToString().Length > 0) {
                    correctMarkDt.Rows[rowIndex][columnIndex] = "";
                }
                else {
                    correctMarkDt.Rows[rowIndex][columnIndex] = "●";
                }
                // Follow-up depends on the type. Single-mark types clear the rest of the row,
                // count types refresh the count shown in point row 0, and MatchPartial resizes the
                // point table to the new mark count.
                switch (scoringType) {
                    case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                    case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                        //順不同部分一致、連続一致ORでは、１解答マークのみの選択のため、マーク選択時の個数処理を行う
                        ProcessNoMultiMark(rowIndex, columnIndex);
                        break;
                    case QuestionSettingEntity.ScoringTypeEnum.normal:
                    case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
                        //複数マーク全一致、マーク一致ORでは、正答数を更新する
                        pointDt.Rows[0][0] = GetMarkCount(rowIndex);
                        break;
                    case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                        //複数マーク部分一致では、個別配点のDataTableを更新する
                        var count = GetMarkCount(rowIndex);
                        ChangePointDt(count);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 選択したマーク以外の正答マークを外す
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="columnIndex"></param>
        private void ProcessNoMultiMark(int rowIndex, int columnIndex) {
            // Every column of the row except the clicked one is cleared, so a row keeps at most
            // one mark; if the click removed the mark, the row ends up empty.
            for (var i = 0; i < correctMarkDt.Columns.Count; i++) {
                if (i != columnIndex) {
                    correctMarkDt.Rows[rowIndex][i] = "";
                }
            }
        }

        /// <summary>
        /// 指定行の正答マーク数を取得する
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        private int GetMarkCount(int rowIndex) {
            // Only cells exactly equal to "●" count; with marks in 2 of 5 columns the result is 2.
            var markCount = 0;
            for (var i = 0; i < correctMarkDt.Columns.Count; i++) {
                if (correctMarkDt.Rows[rowIndex][i].ToString() == "●") {
                    markCount++;
                }
            }
            return markCount;
        }

        /// <summary>
        /// 正答マーク数に合わせて配点用DataTableの行数を変更する
        /// </summary>
        /// <param name="markCount"></param>
        private void ChangePointDt(int markCount) {
            // Extra rows are removed from the bottom, but at least one row always stays. When only
            // one row remains, its count is set to 0 and the method returns without renumbering,
            // so zero marks leave a single row with count 0. For example, 3 rows with markCount 1
            // remove two rows and are then renumbered to 1.
            var rowCount = pointDt.Rows.Count;
            if (pointDt.Rows.Count > markCount) {
                for (var i = markCount; i < rowCount; i++) {
                    if (pointDt.Rows.Count == 1) {
                        pointDt.Rows[0][0] = 0;
                        return;
                    }
                    pointDt.Rows.RemoveAt(pointDt.Rows.Count - 1);
                }
            }
            else if (pointDt.Rows.Count < markCount) {
                // Missing rows are added with score 0, for example growing from 2 rows to 3 when a
                // third mark is set.
                for (var i = rowCount; i < markCount; i++) {
                    var dr = pointDt.NewRow();
                    dr[0] = i + 1;
                    dr[1] = 0;
                    pointDt.Rows.Add(dr);
                }
            }

            //正答数を降順に振り直す
            for (var i = 0; i < pointDt.Rows.Count; i++) {
                // Counts are renumbered from the top down, for example 3, 2, 1. Existing scores
                // keep their row positions, so the top row always carries the score for the most
                // matches.
                pointDt.Rows[i][0] = pointDt.Rows.Count - i;
            }
        }

        /// <summary>
        /// DataGridRow 編集不可
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgMark_BeginningEdit(object sender, DataGridBeginningEditEventArgs e) {
            // Mark cells never enter edit mode; they change only through the click toggle.
            e.Cancel = true;
        }

        /// <summary>
        /// DataGridRow 編集不可
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgPointAllocation_BeginningEdit(object sender, DataGridBeginningEditEventArgs e) {
            // The count column (display index 0) is derived from the marks, so only the score
            // column can be edited.
            if (e.Column.DisplayIndex == 0) {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// DataGridRow 列単位のソート機能を使用不可
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgMark_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e) {
            // With sorting off, grid item order stays equal to table row order, which the click
            // handler and the row headers depend on.
            e.Column.CanUserSort = false;
        }

        /// <summary>
        /// DataGridRow 列単位のソート機能を使用不可
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgPointAllocation_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e) {
            e.Column.CanUserSort = false;
        }

        /// <summary>
        /// ListView 追加ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddScoringPattern_Click(object sender, RoutedEventArgs e) {
            // The pattern text is built in the same form the OR loaders produce: "name=marks" for
            // every question, joined with commas. A question with no mark gets "＊", for example
            // "Q1=ア,Q2=＊".
            var correctValueList = "";
            for (var i = 0; i < correctMarkDt.Rows.Count; i++) {
                if (correctValueList.Length > 0) {
                    correctValueList += ",";
                }
                correctValueList += rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                correctValueList += "=";
                var markLabels = ((string)rowDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Choices()]).
                    Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));
                var isCorrect = false;
                for (var j = 0; j < correctMarkDt.Columns.Count && j < markLabels.Length; j++) {
                    if (correctMarkDt.Rows[i][j].ToString() == "●") {
                        if (isCorrect) {
                            correctValueList += ",";
                        }
                        correctValueList += markLabels[j];
                        isCorrect = true;
                    }
                }
                if (!isCorrect) {
                    if (rowDt.Rows.Count > 0) {
                        //正答マークが設定されていない場合、＊の文字を付加する
                        correctValueList += "＊";
                    }
                    else {
                        return;
                    }
                }
            }
            // An identical pattern text is rejected with a message; otherwise the pattern is added
            // with the score currently in point row 0.
            if (Checkduplication(correctValueList)) {
                MessageBox.Show("同じ正答パターンが既に設定されています。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
            else {
                var dr = correctPatternDt.NewRow();
                dr[0] = correctValueList;
                dr[1] = pointDt.Rows[0][1].ToString();
                correctPatternDt.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Returns true on the first existing pattern whose text equals the candidate exactly,
        /// using case-sensitive string equality.
        /// </summary>
        private bool Checkduplication(string correctPattern) {
            foreach (DataRow dr in correctPatternDt.Rows) {
                if (correctPattern == dr[0].ToString()) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ListView 削除ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemoveScoringPattern_Click(object sender, RoutedEventArgs e) {
            // Selected rows are deleted from the last index backwards, because each deletion
            // removes the row from the list and shrinks SelectedItems.
            for (var i = lvCorrectPattern.SelectedItems.Count - 1; i >= 0; i--) {
                var row = lvCorrectPattern.SelectedItems[i] as DataRowView;
                row.Delete();
            }
        }

        /// <summary>
        /// DataGridの編集完了時（配点専用）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgPointAllocation_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e) {
            // Only edits to the score column are adjusted. The text is corrected in the editing
            // TextBox before the edit commits, so the bound cell receives the corrected value.
            var column = e.Column;
            if ((string)column.Header == "配点") {
                var row = e.Row.Item as DataRowView;
                var columnIndex = dgPointAllocation.Columns.IndexOf(dgPointAllocation.SelectedCells[0].Column);
                var dataGridComboBox = (TextBox)column.GetCellContent(row);
                // Wide characters are converted to narrow ones first, so a full-width "１０" becomes
                // "10" before it is checked.
                var text = Strings.StrConv(dataGridComboBox.Text, VbStrConv.Narrow, 1041);
                // This type's score text is passed to QuestionSettingManager.TransformScoreText
                // instead of the numeric check below.
                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR) {
                    dataGridComboBox.Text = QuestionSettingManager.TransformScoreText(text, true);
                }
                else {
                    decimal score;
                    // Text with a comma, text that is not a number, or a negative value becomes
                    // "0"; for example "-1" and "1,000" both become "0", while "2.5" is kept. The
                    // comma test is needed because decimal.TryParse accepts thousands separators
                    // by default, and decimal.Parse runs only after TryParse has succeeded.
                    if ((text.Contains(",") || (!decimal.TryParse(text, out score)) || decimal.Parse(text) < 0)) {
                        dataGridComboBox.Text = "0";
                    }
                    else {
                        dataGridComboBox.Text = text;
                    }
                }
            }
        }

        #endregion
    }
}
