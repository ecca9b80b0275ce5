/*
 * Backs a dialog that picks a PDF layout, either one combined file or one file per person, plus
 * four content checkboxes. The constructor reads the four choices from the settings file and then
 * applies overrides. A dedicated test forces category scores on, and a sheet without a result zone
 * or without frames forces both frame boxes off and disabled. Pressing OK saves the choices and
 * closes with DialogResult true, after which callers read OutputOption and the IsChecked methods.
 */
using System.Collections.Generic;
using System.Windows;

namespace DigitalScoring
{
    /// <summary>
    /// 採点結果PDF出力の設定画面。出力形式（1ファイルに結合／1人1ファイル）と出力内容を選ぶ。
    /// 出力内容のチェックは出力設定ファイル（choiceOutPutsetting.xml）から読み、出力を押したときに書き戻す。
    /// </summary>
    public partial class OutputPdfWindowForDigitalScoring : Window
    {
        /// <summary>
        /// PDFの出力形式
        /// </summary>
        public enum OutputOptionEnum
        {
            一つのファイルに結合,
            一人分毎に一ファイル,
        }

        private string customSetXmlFileFullPath;

        /// <summary>
        /// 選ばれた出力形式
        /// </summary>
        public OutputOptionEnum OutputOption
        {
            // Only the per-person radio button is tested, so any other state, including null,
            // yields the combined file.
            get { return this.rbtnFilePerPerson.IsChecked == true ? OutputOptionEnum.一人分毎に一ファイル : OutputOptionEnum.一つのファイルに結合; }
        }

        /// <param name="isAttendant">欠席者を表示しているか</param>
        /// <param name="customSetXmlFileFullPath">出力設定ファイルのパス</param>
        /// <param name="visibleMarkZone">解答欄を表示するか</param>
        /// <param name="visibleScoringResultZone">用紙に採点結果欄（分類別得点の枠）があるか。無ければ得点枠は出力できない</param>
        /// <param name="isPrideren">専用テストか。専用テストでは分類項目別得点を必ず出力する</param>
        /// <param name="isFrameLess">枠なし用紙か。枠なし用紙では得点枠は出力できない</param>
        public OutputPdfWindowForDigitalScoring(bool isAttendant, string customSetXmlFileFullPath, bool visibleMarkZone, bool visibleScoringResultZone, bool isPrideren, bool isFrameLess)
        {
            InitializeComponent();
            this.customSetXmlFileFullPath = customSetXmlFileFullPath;

            this.chkCategoryScore.IsChecked = OutputChoiceSetting.IsChecked(customSetXmlFileFullPath, OutputChoiceSetting.TABLE_CATEGORY, true);
            this.chkScoringResultBinarization.IsChecked = OutputChoiceSetting.IsChecked(customSetXmlFileFullPath, OutputChoiceSetting.TABLE_BINARIZATION, true);
            // The total-score frame is read with false as the third argument; the other three are
            // read with true.
            this.chkTotalScoringFrame.IsChecked = OutputChoiceSetting.IsChecked(customSetXmlFileFullPath, OutputChoiceSetting.TABLE_TOTAL_SCORING_FRAME, false);
            this.chkCategoryScoringFrame.IsChecked = OutputChoiceSetting.IsChecked(customSetXmlFileFullPath, OutputChoiceSetting.TABLE_CATEGORY_SCORING_FRAME, true);

            // The overrides run after the reads so they win over whatever the file holds.
            if (isPrideren)
            {
                this.chkCategoryScore.IsChecked = true;
                this.chkCategoryScore.IsEnabled = false;
            }
            // Disabling here is what btnOK_Click checks to decide whether the frame choices get
            // saved.
            if (!visibleScoringResultZone || isFrameLess)
            {
                this.chkTotalScoringFrame.IsChecked = false;
                this.chkTotalScoringFrame.IsEnabled = false;
                this.chkCategoryScoringFrame.IsChecked = false;
                this.chkCategoryScoringFrame.IsEnabled = false;
            }
        }

        public bool IsCheckedOutputCategoryScore()
        {
            // Comparing with true turns a null IsChecked into false.
            return this.chkCategoryScore.IsChecked == true;
        }

        public bool IsCheckedOutputScoringResultBinarization()
        {
            return this.chkScoringResultBinarization.IsChecked == true;
        }

        public bool IsCheckedOutputTotalScoringFrameOutput()
        {
            return this.chkTotalScoringFrame.IsChecked == true;
        }

        public bool IsCheckedOutputCategoryScoringFrameOutput()
        {
            return this.chkCategoryScoringFrame.IsChecked == true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var choices = new Dictionary<string, KeyValuePair<string, bool>>();
            choices[OutputChoiceSetting.TABLE_CATEGORY] = new KeyValuePair<string, bool>("分類項目別得点", this.IsCheckedOutputCategoryScore());
            choices[OutputChoiceSetting.TABLE_BINARIZATION] = new KeyValuePair<string, bool>("濃度調整画像の設定を適用する", this.IsCheckedOutputScoringResultBinarization());
            // The total-frame box's enabled state stands for both frame boxes, since they are
            // disabled together. When it is disabled, neither frame key goes into the dictionary,
            // so the forced false is not passed to Save.
            if (this.chkTotalScoringFrame.IsEnabled)
            {
                choices[OutputChoiceSetting.TABLE_TOTAL_SCORING_FRAME] = new KeyValuePair<string, bool>("合計得点の得点枠を出力する", this.IsCheckedOutputTotalScoringFrameOutput());
                choices[OutputChoiceSetting.TABLE_CATEGORY_SCORING_FRAME] = new KeyValuePair<string, bool>("分類項目別の得点枠を出力する", this.IsCheckedOutputCategoryScoringFrameOutput());
            }
            OutputChoiceSetting.Save(this.customSetXmlFileFullPath, choices);
            // Closes the dialog and makes ShowDialog return true for the caller.
            this.DialogResult = true;
        }
    }
}
