/*
 * Extends the test button panel for digital scoring with three added buttons: scorer setting,
 * scoring and scoring merge. They are placed in that order just above the score-result button.
 * Most click handlers forward to a static method on DigitalScoringMainWindow with the owning
 * window, including an override for importing the combine file. The answer-setting and
 * sheet-reading handlers gate the inherited handler with a working-user check and write the
 * working state before and after it. Every handler catches any exception, writes it to a Log
 * folder under the configured root save directory or the Desktop, and shows it in an error window.
 */
using System;
using System.IO;
using System.Windows;

namespace DigitalScoring
{
    /// <summary>
    /// UcMainTestButtonForDigitalScoring.xaml の相互作用ロジック
    /// </summary>
    public class UcMainTestButtonForDigitalScoring : MarkKun3.UcMainTestButton
    {
        #region フィールド
        /// <summary>
        /// Created by the constructor at full btnCorrect size and wired to btnScoring_Click.
        /// </summary>
        public System.Windows.Controls.Button btnScoring;//採点ボタン
        /// <summary>
        /// Created by the constructor as an indented button and wired to btnSetScorer_Click.
        /// </summary>
        public System.Windows.Controls.Button btnSetScorer;//採点者設定ボタン
        /// <summary>
        /// Created by the constructor as an indented button and wired to btnScoringMerge_Click.
        /// </summary>
        public System.Windows.Controls.Button btnScoringMerge;//採点結果統合ボタン
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UcMainTestButtonForDigitalScoring(MarkKun3.MainWindow _w,MarkKun3.MarkKunSetting markKunSetting): base(_w,markKunSetting)
        {
            // Setting Height to Double.NaN means Auto in WPF. The control and its stackPanel grow
            // by the three inserted buttons instead of keeping a fixed height.
            this.Height = Double.NaN;
            stackPanel.Height = Double.NaN;

            // 採点者の設定ボタン
            btnSetScorer = new System.Windows.Controls.Button();
            btnSetScorer.Content = "採点者設定";
            btnSetScorer.Height = btnCorrect.Height - 2;
            // The indent is btnCorrect's left margin plus 24, with top, right and bottom copied. A
            // left margin of 5 becomes 29, and the height is 2 less than btnCorrect's.
            btnSetScorer.Margin = new Thickness(btnCorrect.Margin.Left + 24, btnCorrect.Margin.Top, btnCorrect.Margin.Right, btnCorrect.Margin.Bottom);
            btnSetScorer.Click += new RoutedEventHandler(btnSetScorer_Click);
            // btnScoreResult must already be in stackPanel. IndexOf returns -1 for a missing
            // child, and Insert then throws ArgumentOutOfRangeException.
            stackPanel.Children.Insert(stackPanel.Children.IndexOf(btnScoreResult), btnSetScorer);

            // 採点ボタン
            btnScoring = new System.Windows.Controls.Button();
            btnScoring.Content = "採点";
            // Unlike the two indented buttons, this one keeps btnCorrect's height and margin
            // unchanged, so it lines up with the existing buttons.
            btnScoring.Height = btnCorrect.Height;
            // Thickness is a struct, so this copies btnCorrect's margin values rather than sharing
            // one object.
            btnScoring.Margin = btnCorrect.Margin;
            btnScoring.Click += new RoutedEventHandler(btnScoring_Click);
            // Looking up the index again places this button after the scorer button and still
            // above btnScoreResult.
            stackPanel.Children.Insert(stackPanel.Children.IndexOf(btnScoreResult), btnScoring);

            // 採点結果統合ボタン
            btnScoringMerge = new System.Windows.Controls.Button();
            btnScoringMerge.Content = "採点結果統合";
            btnScoringMerge.Height = btnCorrect.Height - 2;
            btnScoringMerge.Margin = new Thickness(btnCorrect.Margin.Left + 24, btnCorrect.Margin.Top, btnCorrect.Margin.Right, btnCorrect.Margin.Bottom);
            btnScoringMerge.Click += new RoutedEventHandler(btnScoringMerge_Click);
            // With btnScoreResult first at index 4, the three inserts give scorer setting at 4,
            // scoring at 5, scoring merge at 6 and score result at 7.
            stackPanel.Children.Insert(stackPanel.Children.IndexOf(btnScoreResult), btnScoringMerge);
        }

        /// <summary>
        /// データ確認・修正ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void btnCorrect_Click(object sender, RoutedEventArgs e)
        {
            // The whole data check and correction is delegated, and the inherited handler is not
            // called. Any exception is logged and shown below.
            try
            {
                // An as cast yields null instead of throwing if w is not a
                // DigitalScoringMainWindow.
                DigitalScoringMainWindow.CorrectDataForDigitalScoring(this.w as DigitalScoringMainWindow);
            }
            catch (Exception ex)
            {
                //ログ出力フォルダ
                string logDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // A null, empty or non-existent RootSaveDirectoryPath makes the log go to the
                // Desktop instead; Directory.Exists returns false for an empty string.
                if (logDirectoryPath == null || !Directory.Exists(logDirectoryPath))
                {
                    logDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // Log is added in both branches, so C:\Root becomes C:\Root\Log.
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
                // Score-result display is delegated, with the same log-then-show error path as
                // btnCorrect_Click.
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
                // Reached from the btnScoring button added in the constructor; scoring runs in
                // DigitalScoringMainWindow.DigitalScoring.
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
                // Merging of scoring results is delegated; failures get the merge-failed message.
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
                // The selected tree item supplies the test id. A null item makes td.id throw, and
                // the exception is handled by the catch below.
                MarkKun3.TestData td = w.getSelectedTreeViewItem();
                long testtableid = td.id;

                // The working-user check in the SQLite settings database must allow the question
                // setting window for this test. When it returns false, the handler returns without
                // writing state or calling the base handler.
                if (!DataFolderIF.WorkingUser.CheckCallableQuestionSettingWindow(w.SettingConnectionString,
                    Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), testtableid))
                {
                    return;
                }

                // Writes the questionSetting state with the test id before the inherited handler
                // runs.
                DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString,
                    Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), Definition.Enums.WorkingState.questionSetting, testtableid);
                // The inherited handler does the actual answer and score registration.
                base.btnAnswerSetting_Click(sender, e);
                // Resets the state to waitingMainWindow once the inherited handler returns; no
                // test id is passed here.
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

                // Sheet reading must be allowed for this test by the working-user check; false
                // gives an early return with no state change.
                if (!DataFolderIF.WorkingUser.CheckStartableReadSheet(w.SettingConnectionString,
                    Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), testtableid))
                {
                    return;
                }

                // Writes the sheetReading state for this test before the inherited reading handler
                // and resets it to waitingMainWindow after it returns.
                DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString,
                    Core.BaseDAO.DBType.SQLite, Definition.License.License.GetLicense(), Definition.Enums.WorkingState.sheetReading, testtableid);
                // The inherited handler performs the sheet reading itself.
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
        /// 採点者設定ボタンクリック処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnSetScorer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Scorer setting is delegated to DigitalScoringMainWindow.SetScorer for the owning
                // window.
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
                // Report output is delegated in full, and base.btnOutput_Click is not called.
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

        /// <summary>
        /// 採点結果合算用ファイル取り込みボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void btnImportCombimeFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Overrides the inherited import of the combine file. The import is delegated to
                // DigitalScoringMainWindow.CallImportCombineFile, and errors follow the same
                // log-then-show path.
                DigitalScoringMainWindow.CallImportCombineFile(this.w as DigitalScoringMainWindow);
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
                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点結果合算用ファイルの取り込みに失敗しました。", ex.ToString());
            }
        }
    }
}
