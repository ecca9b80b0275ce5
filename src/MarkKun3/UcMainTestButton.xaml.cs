/*
 * Configures and wires the test-mode row of operation buttons for MainWindow. It follows the
 * questionnaire control, but reads the T-suffixed settings and adds sort, output and
 * combined-file-import buttons. The constructor stores the owning window, then SetMarkKunSetting
 * hides buttons whose flags are false and replaces captions with non-empty texts. Click handlers
 * forward to static MainWindow methods with the stored window, and the protected virtual ones let
 * a derived control swap out a single action.
 */
using DigiRakuUI;
using QuestionSettingUI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace MarkKun3
{
    /// <summary>
    /// テスト用操作ボタンUserControl
    /// </summary>
    public partial class UcMainTestButton : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Owning window passed to each MainWindow call. It is set in the constructor before any
        /// click can arrive.
        /// </summary>
        protected MainWindow w;

        /// <summary>
        /// テスト用操作ボタンUserControl
        /// </summary>
        public UcMainTestButton(MainWindow _w, MarkKunSetting markKunSetting)
        {
            // Has to precede SetMarkKunSetting, since this call creates the named buttons that the
            // method hides and relabels.
            InitializeComponent();
            this.w = _w;
            this.SetMarkKunSetting(markKunSetting);
        }
        /// <summary>
        /// マーク君設定を変更する
        /// </summary>
        /// <param name="markKunSetting">マーク君設定</param>
        public void SetMarkKunSetting(MarkKunSetting markKunSetting)
        {
            // A false flag collapses the button, so the rest of the row closes up. A true flag
            // does nothing, so any Collapsed state left by the XAML or by an earlier call is kept.
            if (markKunSetting.isVisibleBtnNameListT == false)
            {
                this.btnNameList.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Caption override applies only to non-null, non-empty text. For example, null or ""
            // leaves the existing Content unchanged, and any other string replaces it.
            if (markKunSetting.textBtnNameListT != null && markKunSetting.textBtnNameListT.Length > 0)
            {
                this.btnNameList.Content = markKunSetting.textBtnNameListT;
            }

            if (markKunSetting.isVisibleBtnAnswerSettingT == false)
            {
                this.btnAnswerSetting.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnAnswerSettingT != null && markKunSetting.textBtnAnswerSettingT.Length > 0)
            {
                this.btnAnswerSetting.Content = markKunSetting.textBtnAnswerSettingT;
            }

            if (markKunSetting.isVisibleBtnReadT == false)
            {
                this.btnRead.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnReadT != null && markKunSetting.textBtnReadT.Length > 0)
            {
                this.btnRead.Content = markKunSetting.textBtnReadT;
            }

            // These sort-button keys carry no mode suffix, and among the three button rows shown
            // only this control reads them.
            if (markKunSetting.isVisibleBtnFrameLessSheetSort == false)
            {
                this.btnFrameLessSheetSort.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textFrameLessSheetSort != null && markKunSetting.textFrameLessSheetSort.Length > 0)
            {
                this.btnFrameLessSheetSort.Content = markKunSetting.textFrameLessSheetSort;
            }

            

            // Shares the unsuffixed isVisibleBtnReadCsv and textBtnReadCsv keys with the
            // questionnaire control. Hiding or renaming the CSV button through them therefore
            // affects both rows at once.
            if (markKunSetting.isVisibleBtnReadCsv == false)
            {
                this.btnReadCsv.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnReadCsv != null && markKunSetting.textBtnReadCsv.Length > 0)
            {
                this.btnReadCsv.Content = markKunSetting.textBtnReadCsv;
            }

            if (markKunSetting.isVisibleBtnCorrectT == false)
            {
                this.btnCorrect.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnCorrectT != null && markKunSetting.textBtnCorrectT.Length > 0)
            {
                this.btnCorrect.Content = markKunSetting.textBtnCorrectT;
            }

            if (markKunSetting.isVisibleBtnScoreResultT == false)
            {
                this.btnScoreResult.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnScoreResultT != null && markKunSetting.textBtnScoreResultT.Length > 0)
            {
                this.btnScoreResult.Content = markKunSetting.textBtnScoreResultT;
            }

            // The output button is configured only in this row; the questionnaire row has an
            // output handler but no settings step for it.
            if (markKunSetting.isVisibleBtnOutputT == false)
            {
                this.btnOutput.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnOutputT != null && markKunSetting.textBtnOutputT.Length > 0)
            {
                this.btnOutput.Content = markKunSetting.textBtnOutputT;
            }

            if (markKunSetting.isVisibleBtnImportCombineFileT == false)
            {
                this.btnImportCombimeFile.Visibility = System.Windows.Visibility.Collapsed;
            }
            // string.IsNullOrEmpty is the same test as the null-and-Length checks above, so this
            // caption follows the same rule.
            if (string.IsNullOrEmpty(markKunSetting.textBtnImportCombineFileT) == false)
            {
                this.btnImportCombimeFile.Content = markKunSetting.textBtnImportCombineFileT;
            }

        }
        /// <summary>
        /// 名簿一覧ボタンイベント
        /// </summary>
        private void btnNameList_Click(object sender, RoutedEventArgs e)
        {
            // Handlers do no work of their own: each passes the stored window to a static
            // MainWindow method that performs the action.
            MainWindow.CallNamelistWindow(this.w);
        }
        /// <summary>
        /// 回答設定ボタンイベント
        /// </summary>
        protected virtual void btnAnswerSetting_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallQuestionSettingWindow(this.w);
        }
        /// <summary>
        /// 得点結果ボタンイベント
        /// </summary>
        protected virtual void btnScoringResult_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallScoringResultWIndow(this.w);
        }

        /// <summary>
        /// 出力ボタンイベント
        /// </summary>
        protected virtual void btnOutput_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallOutputWindow(this.w);
        }
        /// <summary>
        /// 読取りボタンイベント
        /// </summary>
        protected virtual void btnRead_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ReadSheet(this.w);
        }
        /// <summary>
        /// 訂正ボタンイベント
        /// </summary>
        protected virtual void btnCorrect_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CorrectData(this.w);
        }
        /// <summary>
        /// Csv読込みボタンイベント
        /// </summary>
        private void btnReadCsv_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ReadCsv(this.w);
        }
        /// <summary>
        /// フレームレスシートソートボタンプッシュ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnFrameLessSheetSort_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the sort request like the other handlers; no other button row shown wires
            // this action.
            MainWindow.FrameLessSheetSort(this.w);
        }

        /// <summary>
        /// 結合ファイル取込みボタンプッシュ
        /// </summary>
        protected virtual void btnImportCombimeFile_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
