/*
 * Extends the questionnaire button panel of the main window for digital scoring. The constructor
 * adds two indented buttons, scorer setting and scoring merge, just above the existing
 * score-result button. Most click handlers forward to a static method on DigitalScoringMainWindow
 * and pass the owning window. The answer-setting and sheet-reading handlers instead gate the
 * inherited handler with a working-user check and record the working state in the SQLite settings
 * database before and after it runs. Every handler catches any exception, writes it to a Log
 * folder under the configured root save directory or the Desktop, and shows it in an error window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

/// デジタル採点用
namespace DigitalScoring
{
    /// <summary>
    /// UcMainQuestionnaireButtonForDigitalScoring.xaml の相互作用ロジック
    /// </summary>
    public class UcMainQuestionnaireButtonForDigitalScoring : MarkKun3.UcMainQuestionnaireButton
    {
        #region フィールド
        /// <summary>
        /// Created by the constructor and wired to btnSetScorer_Click; it is null until the
        /// constructor body has run.
        /// </summary>
        public System.Windows.Controls.Button btnSetScorer;//採点者設定ボタン
        /// <summary>
        /// Created by the constructor and wired to btnScoringMerge_Click.
        /// </summary>
        public System.Windows.Controls.Button btnScoringMerge;//採点結果統合ボタン
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UcMainQuestionnaireButtonForDigitalScoring(MarkKun3.MainWindow _w,MarkKun3.MarkKunSetting markKunSetting): base(_w,markKunSetting)
        {
            // In WPF, Double.NaN as a Height means Auto. Both this control and its stackPanel then
            // grow to fit the buttons inserted below instead of clipping them at a fixed height.
            this.Height = Double.NaN;
            stackPanel.Height = Double.NaN;

            // 採点者の設定ボタン
            btnSetScorer = new System.Windows.Controls.Button();
            // Sized from btnCorrect: 2 units shorter, and 24 units further in on the left, with
            // the other margins copied. If btnCorrect is 30 high with a left margin of 5, this
            // button is 28 high with a left margin of 29; a NaN height stays NaN, that is, auto.
            btnSetScorer.Content = "採点者設定";
            btnSetScorer.Height = btnCorrect.Height - 2;
            btnSetScorer.Margin = new Thickness(btnCorrect.Margin.Left + 24, btnCorrect.Margin.Top, btnCorrect.Margin.Right, btnCorrect.Margin.Bottom);
            btnSetScorer.Click += new RoutedEventHandler(btnSetScorer_Click);
            // Inserting at btnScoreResult's current index places the new button directly above it.
            // btnScoreResult must already be a child of stackPanel; otherwise IndexOf returns -1
            // and Insert throws ArgumentOutOfRangeException.
            stackPanel.Children.Insert(stackPanel.Children.IndexOf(btnScoreResult), btnSetScorer);

            // 採点結果統合ボタン
            btnScoringMerge = new System.Windows.Controls.Button();
            // Uses the same sizing rule as the scorer button, so both added buttons share one
            // height and indent.
            btnScoringMerge.Content = "採点結果統合";
            btnScoringMerge.Height = btnCorrect.Height - 2;
            btnScoringMerge.Margin = new Thickness(btnCorrect.Margin.Left + 24, btnCorrect.Margin.Top, btnCorrect.Margin.Right, btnCorrect.Margin.Bottom);
            btnScoringMerge.Click += new RoutedEventHandler(btnScoringMerge_Click);
            // The index is looked up again after the first insert. If btnScoreResult started at 5,
            // the scorer button took 5 and pushed it to 6, so this button lands at 6 and the order
            // ends as scorer setting, scoring merge, score result.
            stackPanel.Children.Insert(stackPanel.Children.IndexOf(btnScoreResult), btnScoringMerge);
        }

        /// <summary>
        /// データ確認・修正ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void btnCorrect_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the delegated work is caught here, so a failure is logged and
            // reported instead of leaving the click handler. The inherited handler is not called.
            try
            {
                // The as cast yields null rather than throwing when w is some other MainWindow
                // type, and the static method receives that value.
                DigitalScoringMainWindow.CorrectDataForDigitalScoring(this.w as DigitalScoringMainWindow);
            }
            catch(Exception ex)
            {
                //ログ出力フォルダ
                string logDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // Falls back to the Desktop when the RootSaveDirectoryPath user setting is null or
                // names a folder that does not exist. An empty string also lands here, because
                // Directory.Exists returns false for it.
                if(logDirectoryPath == null || !Directory.Exists(logDirectoryPath))
                {
                    logDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // Log is appended in both cases. A root of D:\Data gives D:\Data\Log, and the
                // fallback gives a Log folder on the Desktop.
                logDirectoryPath = System.IO.Path.Combine(logDirectoryPath, "Log");

                // 詳細な例外情報をファイルに書き込む
                Core.OutputException.OutputExceptionFile(ex, logDirectoryPath, true);
                // マーク君からのお願い！
                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "データ確認・修正に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// 採点結果表示ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void btnScoringResult_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Same shape as btnCorrect_Click: the score-result work is delegated to
                // DigitalScoringMainWindow, and any failure goes through the log-then-show path
                // with its own message.
                DigitalScoringMainWindow.CallScoringResultWIndowForDigitalScoring(this.w as DigitalScoringMainWindow);
            }
            catch (Exception ex)
            {
                //ログ出力フォルダ
                string logDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDirectoryPath == null || !Directory.Exists(logDirectoryPath))
                {
                    logDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDirectoryPath = System.IO.Path.Combine(logDirectoryPath, "Log");

                // 詳細な例外情報をファイルに書き込む
                Core.OutputException.OutputExceptionFile(ex, logDirectoryPath, true);
                // マーク君からのお願い！
                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点結果表示に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// 採点ボタンクリック処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnScoring_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Scoring itself is done by DigitalScoringMainWindow.DigitalScoring; failures get
                // the scoring-failed message.
                DigitalScoringMainWindow.DigitalScoring(this.w as DigitalScoringMainWindow);
            }
            catch (Exception ex)
            {
                //ログ出力フォルダ
                string logDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDirectoryPath == null || !Directory.Exists(logDirectoryPath))
                {
                    logDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDirectoryPath = System.IO.Path.Combine(logDirectoryPath, "Log");

                // 詳細な例外情報をファイルに書き込む
                Core.OutputException.OutputExceptionFile(ex, logDirectoryPath, true);

                // マーク君からのお願い！
                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// 採点結果統合ボタンクリック処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnScoringMerge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Merging of scoring results is done for the owning window; errors take the shared
                // logging path.
                DigitalScoringMainWindow.DigitalScoringMerge(this.w as DigitalScoringMainWindow);
            }
            catch (Exception ex)
            {
                //ログ出力フォルダ
                string logDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDirectoryPath == null || !Directory.Exists(logDirectoryPath))
                {
                    logDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDirectoryPath = System.IO.Path.Combine(logDirectoryPath, "Log");

                // 詳細な例外情報をファイルに書き込む
                Core.OutputException.OutputExceptionFile(ex, logDirectoryPath, true);

                // マーク君からのお願い！
                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点結果統合に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// 正解配点登録ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void btnAnswerSetting_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The test id comes from the item selected in the main window's tree. If that call
                // returns null, reading td.id throws, and the catch below logs and reports the
                // exception.
                MarkKun3.TestData td = w.getSelectedTreeViewItem();
                long testtableid = td.id;

                // The working-user check against the SQLite settings database decides whether the
                // question setting window may open for this test.
                if (!DataFolderIF.WorkingUser.CheckCallableQuestionSettingWindow(w.SettingConnectionString,
                    Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), testtableid))
                {
                    // A false result ends the click with no state written, no base handler call
                    // and no message from this method.
                    return;
                }

                // Records the questionSetting state for this test id before the inherited handler
                // does its work.
                DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString,
                    Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), Definition.Enums.WorkingState.questionSetting, testtableid);
                // The inherited handler performs the actual answer and score setting.
                base.btnAnswerSetting_Click(sender, e);
                // After the inherited handler returns, the state goes back to waitingMainWindow.
                // This call passes no test id.
                DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString,
                    Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), Definition.Enums.WorkingState.waitingMainWindow);
            }
            catch (Exception ex)
            {
                //ログ出力フォルダ
                string logDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDirectoryPath == null || !Directory.Exists(logDirectoryPath))
                {
                    logDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDirectoryPath = System.IO.Path.Combine(logDirectoryPath, "Log");

                //詳細な例外情報をファイルに書き込む
                Core.OutputException.OutputExceptionFile(ex, logDirectoryPath, true);
                //マーク君からのお願い！
                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "正解配点登録に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// テストシート読み取りボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarkKun3.TestData td = w.getSelectedTreeViewItem();
                long testtableid = td.id;

                // Same gate as the answer-setting handler, but it asks whether sheet reading may
                // start for this test; false means an early return with no state change.
                if (!DataFolderIF.WorkingUser.CheckStartableReadSheet(w.SettingConnectionString,
                    Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), testtableid))
                {
                    return;
                }

                // Marks the sheetReading state for this test before the inherited reading handler
                // runs. The call after it resets the state to waitingMainWindow.
                DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString,
                    Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), Definition.Enums.WorkingState.sheetReading, testtableid);
                base.btnRead_Click(sender, e);
                DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString,
                    Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), Definition.Enums.WorkingState.waitingMainWindow);
            }
            catch (Exception ex)
            {
                //ログ出力フォルダ
                string logDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDirectoryPath == null || !Directory.Exists(logDirectoryPath))
                {
                    logDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDirectoryPath = System.IO.Path.Combine(logDirectoryPath, "Log");

                //詳細な例外情報をファイルに書き込む
                Core.OutputException.OutputExceptionFile(ex, logDirectoryPath, true);
                //マーク君からのお願い！
                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "シート読み取りに失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// 採点者設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnSetScorer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Runs when the btnSetScorer button added in the constructor is clicked, and
                // delegates to DigitalScoringMainWindow.SetScorer.
                DigitalScoringMainWindow.SetScorer(this.w as DigitalScoringMainWindow);
            }
            catch (Exception ex)
            {
                //ログ出力フォルダ
                string logDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDirectoryPath == null || !Directory.Exists(logDirectoryPath))
                {
                    logDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDirectoryPath = System.IO.Path.Combine(logDirectoryPath, "Log");
                // 詳細な例外情報をファイルに書き込む
                Core.OutputException.OutputExceptionFile(ex, logDirectoryPath, true);
                // マーク君からのお願い！
                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点者の設定に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// 帳票出力ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void btnOutput_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Replaces the inherited report output entirely, because base.btnOutput_Click is
                // not called.
                DigitalScoringMainWindow.CallOutputWindowForDigitalScoring(this.w as DigitalScoringMainWindow);
            }
            catch (Exception ex)
            {
                //ログ出力フォルダ
                string logDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDirectoryPath == null || !Directory.Exists(logDirectoryPath))
                {
                    logDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDirectoryPath = System.IO.Path.Combine(logDirectoryPath, "Log");
                // 詳細な例外情報をファイルに書き込む
                Core.OutputException.OutputExceptionFile(ex, logDirectoryPath, true);
                // マーク君からのお願い！
                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "帳票出力に失敗しました。", ex.ToString());
            }
        }

    }
}
