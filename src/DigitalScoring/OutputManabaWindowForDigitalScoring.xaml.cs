/*
 * Backs a dialog with two output checkboxes, category scores and applying the density-adjusted
 * image setting. The constructor fills both from the settings file, then for a dedicated test
 * forces category scores on and locks that box. Pressing OK saves both choices and closes with
 * DialogResult true, after which callers read them through the two IsChecked methods.
 */
using System.Collections.Generic;
using System.Windows;

namespace DigitalScoring
{
    /// <summary>
    /// manaba用出力（1人1ファイルの採点結果PDF）の設定画面。出力内容を選ぶ。
    /// チェックは出力設定ファイル（choiceOutPutsetting.xml）から読み、出力を押したときに書き戻す。
    /// </summary>
    public partial class OutputManabaWindowForDigitalScoring : Window
    {
        /// <summary>
        /// Kept so btnOK_Click saves to the same file the constructor read from.
        /// </summary>
        private string customSetXmlFileFullPath;

        /// <param name="isAttendant">欠席者を表示しているか</param>
        /// <param name="customSetXmlFileFullPath">出力設定ファイルのパス</param>
        /// <param name="visibleMarkZone">解答欄を表示するか</param>
        /// <param name="visibleScoringResultZone">用紙に採点結果欄があるか</param>
        /// <param name="isPrideren">専用テストか。専用テストでは分類項目別得点を必ず出力する</param>
        /// <param name="isFrameLess">枠なし用紙か</param>
        public OutputManabaWindowForDigitalScoring(bool isAttendant, string customSetXmlFileFullPath, bool visibleMarkZone, bool visibleScoringResultZone, bool isPrideren, bool isFrameLess)
        {
            InitializeComponent();
            this.customSetXmlFileFullPath = customSetXmlFileFullPath;

            this.chkCategoryScore.IsChecked = OutputChoiceSetting.IsChecked(customSetXmlFileFullPath, OutputChoiceSetting.TABLE_CATEGORY, true);
            this.chkScoringResultBinarization.IsChecked = OutputChoiceSetting.IsChecked(customSetXmlFileFullPath, OutputChoiceSetting.TABLE_BINARIZATION, true);
            // Applied after the read, so a dedicated test overrides the stored value, and because
            // the box is disabled, OK always saves true for it.
            if (isPrideren)
            {
                this.chkCategoryScore.IsChecked = true;
                this.chkCategoryScore.IsEnabled = false;
            }
        }

        public bool IsCheckedOutputCategoryScore()
        {
            // IsChecked is a nullable bool; comparing with true turns null into false.
            return this.chkCategoryScore.IsChecked == true;
        }

        public bool IsCheckedOutputScoringResultBinarization()
        {
            return this.chkScoringResultBinarization.IsChecked == true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Maps each setting key to its label and checked state; both keys are always written.
            var choices = new Dictionary<string, KeyValuePair<string, bool>>();
            choices[OutputChoiceSetting.TABLE_CATEGORY] = new KeyValuePair<string, bool>("分類項目別得点", this.IsCheckedOutputCategoryScore());
            choices[OutputChoiceSetting.TABLE_BINARIZATION] = new KeyValuePair<string, bool>("濃度調整画像の設定を適用する", this.IsCheckedOutputScoringResultBinarization());
            OutputChoiceSetting.Save(this.customSetXmlFileFullPath, choices);
            this.DialogResult = true;
        }
    }
}
