/*
 * Dialog for one user setting, whether auto-save is used. The checkbox is loaded from the user
 * config on Loaded. Enter or OK writes the value and closes with DialogResult true, while Escape
 * or Cancel closes with false and writes nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Core;

namespace DigiRakuUI
{
    /// <summary>
    /// FormSettingAutoSave.xaml の相互作用ロジック
    /// </summary>
    public partial class FormSettingAutoSave : Window
    {
        public FormSettingAutoSave()
        {
            InitializeComponent();
            // CenterOwner only takes effect when the caller sets Owner before showing the window.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// ロード時処理。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //自動保存チェックボックスの初期値を設定
            bool useAutoSave;
            // A missing or unparsable value makes TryParse return false and leaves useAutoSave
            // false, so the checkbox starts unchecked.
            bool.TryParse(ConfigControler.GetUserConfigValue("UseAutoSave", ""), out useAutoSave);
            cbxAutoSave.IsChecked = useAutoSave;
        }

        /// <summary>
        /// Ent，Esc。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    saveSetting();
                    break;
                case Key.Escape:
                    DialogResult = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// OKボタン押下時。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            saveSetting();
        }

        /// <summary>
        /// Cancelボタン押下時。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// 設定を変更・反映する。
        /// </summary>
        private void saveSetting()
        {
            //ユーザー設定ファイル作成
            ConfigControler.CreateAlluserConfigFile();

            //自動保存を利用するかをユーザー設定ファイルに書き込む
            ConfigControler.SetUserConfigValue("UseAutoSave", this.cbxAutoSave.IsChecked.ToString());

            // The value was stored as IsChecked.ToString(), giving "True" or "False", or "" if the
            // checkbox were indeterminate, which Window_Loaded reads back as false. Setting
            // DialogResult closes the window, so it comes last.
            DialogResult = true;
        }
    }
}
