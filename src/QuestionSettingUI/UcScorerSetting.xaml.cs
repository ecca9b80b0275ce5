/*
 * Lets the user give one scorer name to a contiguous run of question rows in the entity's display
 * table. On Loaded, the scorer combo is bound to ScorerDt, and both range combos are bound to the
 * display table with the full range preselected; if isSettingScorer is true, the scorer panel is
 * collapsed. The button writes the scorer into each row in the range except judgeByUser rows, and
 * then sets window.isEdited. ResetComboBoxQuestion swaps in a new entity and rebinds only the
 * range combos.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Definition.QuestionSetting;
using Core;

namespace QuestionSettingUI
{
    /// <summary>
    /// UcScorerSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class UcScorerSetting : UserControl
    {

        // 設問のデータコレクション取得情報
        private QuestionSettingEntityWithScorer questionSettingEntity;

        // コントロールの親インスタンス
        private QuestionSettingWindow window;

        // 「採点者設定」を表示するかどうかの判断に使用する
        private bool isSettingScorer;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public UcScorerSetting(QuestionSettingEntityWithScorer questionSettingEntity, QuestionSettingWindow window, bool isSettingScorer)
        {
            InitializeComponent();

            // 引数をクラス変数に格納
            this.questionSettingEntity = questionSettingEntity;
            // Kept so the button handler can set isEdited on it.
            this.window = window;
            // When true, Loaded collapses scorer_Setting.
            this.isSettingScorer = isSettingScorer;
        }

        /// <summary>
        /// コントロールロード時の処理。
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 採点者リスト
            cmbScorerList.DataContext = questionSettingEntity.ScorerDt;
            // For an ordinary column, ToString returns its name, so the combo shows the 採点者名
            // values.
            cmbScorerList.DisplayMemberPath = questionSettingEntity.ScorerDt.Columns["採点者名"].ToString();

            // 範囲指定の開始
            cmbStartRange.DataContext = this.questionSettingEntity.DisplayQuestionSettingDt;
            cmbStartRange.DisplayMemberPath = this.questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            // Together with the last-row selection below, this preselects the whole question list.
            cmbStartRange.SelectedIndex = 0;

            // 範囲指定の終了
            cmbEndRange.DataContext = this.questionSettingEntity.DisplayQuestionSettingDt;
            cmbEndRange.DisplayMemberPath = this.questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            // An empty table gives -1, which leaves the combo with no selection.
            cmbEndRange.SelectedIndex = this.questionSettingEntity.DisplayQuestionSettingDt.Rows.Count - 1;

            // isSettingScorer が true の場合、採点者設定欄を非表示にする
            if (isSettingScorer)
            {
                this.scorer_Setting.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// コントロールの初期化を行う。
        /// </summary>
        public void SetControl()
        {

        }

        /// <summary>
        /// 「採点者設定」ボタン押下時の処理
        /// </summary>
        private void btnScorerSetting_Click(object sender, RoutedEventArgs e)
        {
            // The combos are bound to DisplayQuestionSettingDt, so these indices are row indices
            // in that table.
            int startIndex = cmbStartRange.SelectedIndex;
            int endIndex = cmbEndRange.SelectedIndex;

            // もし、開始の行よりも終了の行のほうが大きい場合、逆にする
            if (startIndex > endIndex)
            {
                // For example, start 5 and end 2 become 2 and 5, so the order of picking never
                // matters.
                startIndex = cmbEndRange.SelectedIndex;
                endIndex = cmbStartRange.SelectedIndex;
            }

            // 採点者リスト
            string scorer = cmbScorerList.Text;

            // After the swap, -1 from either combo ends up in startIndex, so nothing is written
            // unless both combos have a selection.
            if (startIndex < 0)
            {
                return;
            }

            // 開始の行から終了の行までの採点者を設定する
            for (int i = startIndex; i <= endIndex; i++)
            {
                // 正答選択問題の場合は採点不要
                QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

                // Enum.Parse throws if the cell text is not a ScoringTypeEnum name; judgeByUser
                // rows keep their current scorer.
                if (scoringType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser)
                {
                    questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer()] = scorer;
                }

            }

            // Set even when every row in the range was skipped.
            window.isEdited = true;

        }

        /// <summary>
        /// 設問の範囲指定コンボボックスを再設定する
        /// </summary>
        public void ResetComboBoxQuestion(QuestionSettingEntityWithScorer questionSettingEntity)
        {
            // Later button clicks use this entity; the scorer combo stays bound to the old
            // ScorerDt.
            this.questionSettingEntity = questionSettingEntity;

            cmbStartRange.DataContext = this.questionSettingEntity.DisplayQuestionSettingDt;
            cmbStartRange.DisplayMemberPath = this.questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            cmbStartRange.SelectedIndex = 0;

            cmbEndRange.DataContext = this.questionSettingEntity.DisplayQuestionSettingDt;
            cmbEndRange.DisplayMemberPath = this.questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            cmbEndRange.SelectedIndex = this.questionSettingEntity.DisplayQuestionSettingDt.Rows.Count - 1;
        }
    }
}
