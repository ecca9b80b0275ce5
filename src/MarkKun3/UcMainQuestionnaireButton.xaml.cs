/*
 * Configures and wires the questionnaire-mode row of operation buttons for MainWindow. The
 * constructor stores the owning window and then applies a MarkKunSetting, which can hide buttons
 * and replace their captions. Each click handler forwards to a static MainWindow method, passing
 * the stored window so the action runs against that window. Several handlers are protected
 * virtual, so a derived control can replace one action while keeping the layout and settings
 * logic.
 */
using DigiRakuUI;
using QuestionSettingUI;
using System.Windows;
using System.Windows.Forms;

namespace MarkKun3
{
    /// <summary>
    /// アンケート用操作ボタンUserControl
    /// </summary>
    public partial class UcMainQuestionnaireButton : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Owning window handed to every MainWindow call below. It is assigned once in the
        /// constructor, before any button can be clicked.
        /// </summary>
        protected MainWindow w;

        /// <summary>
        /// アンケート用操作ボタンUserControl
        /// </summary>
        public UcMainQuestionnaireButton(MainWindow _w, MarkKunSetting markKunSetting)
        {
            // Must run before SetMarkKunSetting, because InitializeComponent is what assigns the
            // named button fields that the method changes.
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
            // Each button follows the same two-step rule. A false flag sets Collapsed, so the
            // button takes no space in the row, and non-empty text replaces the XAML caption.
            // Nothing here ever sets Visible, so a button collapsed by an earlier call stays
            // collapsed if this is called again with the flag true.
            if (markKunSetting.isVisibleBtnNameListQ == false)
            {
                this.btnNameList.Visibility = System.Windows.Visibility.Collapsed;
            }
            // The caption changes only for real text: null or "" keeps the current Content,
            // whether it came from the XAML or from an earlier call.
            if (markKunSetting.textBtnNameListQ != null && markKunSetting.textBtnNameListQ.Length > 0)
            {
                this.btnNameList.Content = markKunSetting.textBtnNameListQ;
            }

            if (markKunSetting.isVisibleBtnAnswerSettingQ == false)
            {
                this.btnAnswerSetting.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnAnswerSettingQ != null && markKunSetting.textBtnAnswerSettingQ.Length > 0)
            {
                this.btnAnswerSetting.Content = markKunSetting.textBtnAnswerSettingQ;
            }

            if (markKunSetting.isVisibleBtnReadQ == false)
            {
                this.btnRead.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnReadQ != null && markKunSetting.textBtnReadQ.Length > 0)
            {
                this.btnRead.Content = markKunSetting.textBtnReadQ;
            }

            // Reads the unsuffixed isVisibleBtnReadCsv and textBtnReadCsv keys, the same ones the
            // test-mode control reads, so one setting governs this CSV button in both modes.
            if (markKunSetting.isVisibleBtnReadCsv == false)
            {
                this.btnReadCsv.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnReadCsv != null && markKunSetting.textBtnReadCsv.Length > 0)
            {
                this.btnReadCsv.Content = markKunSetting.textBtnReadCsv;
            }

            if (markKunSetting.isVisibleBtnCorrectQ == false)
            {
                this.btnCorrect.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnCorrectQ != null && markKunSetting.textBtnCorrectQ.Length > 0)
            {
                this.btnCorrect.Content = markKunSetting.textBtnCorrectQ;
            }

            if (markKunSetting.isVisibleBtnScoreResultQ == false)
            {
                this.btnScoreResult.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (markKunSetting.textBtnScoreResultQ != null && markKunSetting.textBtnScoreResultQ.Length > 0)
            {
                this.btnScoreResult.Content = markKunSetting.textBtnScoreResultQ;
            }
        }
        /// <summary>
        /// 名簿一覧ボタンイベント
        /// </summary>
        private void btnNameList_Click(object sender, RoutedEventArgs e)
        {
            // Each handler is a one-line forward to a static MainWindow method with the stored
            // window. No state is checked and nothing is caught here.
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
    }
}
