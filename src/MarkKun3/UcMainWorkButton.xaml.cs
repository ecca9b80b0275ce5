/*
 * Configures and wires the work-mode row of operation buttons for MainWindow. Unlike the other two
 * rows, settings are applied once inside the constructor and only visibility is read, so captions
 * stay as the XAML defines them. Each click handler forwards to a static MainWindow method with
 * the stored owning window.
 */
using DigiRakuUI;
using QuestionSettingUI;
using System.Windows;

namespace MarkKun3
{
    /// <summary>
    /// ワーク用操作ボタンUserControl
    /// </summary>
    public partial class UcMainWorkButton : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Owning window passed to each MainWindow call; assigned in the constructor.
        /// </summary>
        protected MainWindow w;

        /// <summary>
        /// ワーク用操作ボタンUserControl
        /// </summary>
        public UcMainWorkButton(MainWindow _w, MarkKunSetting markKunSetting)
        {
            // Runs before the visibility checks because it creates the button fields they set.
            InitializeComponent();
            this.w = _w;

            // A false W-suffixed flag collapses the button, and a true flag leaves its XAML
            // visibility as is. The name-list and output buttons have no flag and are not touched
            // here.
            if (markKunSetting.isVisibleBtnAnswerSettingW == false)
            {
                this.btnAnswerSetting.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (markKunSetting.isVisibleBtnReadW == false)
            {
                this.btnRead.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Uses its own isVisibleBtnReadCsvW key, so this row's CSV button is hidden
            // independently of the unsuffixed key the other two rows share.
            if (markKunSetting.isVisibleBtnReadCsvW == false)
            {
                this.btnReadCsv.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (markKunSetting.isVisibleBtnCorrectW == false)
            {
                this.btnCorrect.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (markKunSetting.isVisibleBtnScoreResultW == false)
            {
                this.btnScoreResult.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 名簿一覧ボタンイベント
        /// </summary>
        private void btnNameList_Click(object sender, RoutedEventArgs e)
        {
            // No state is checked here; the action and its outcome are decided inside MainWindow.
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
        private void btnOutoput_Click(object sender, RoutedEventArgs e)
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
    }
}
