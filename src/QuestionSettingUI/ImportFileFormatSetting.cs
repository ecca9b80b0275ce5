/*
 * Dialog that edits two user settings: the question import file format, shown as two radio
 * buttons, and a display flag shown as a checkbox. The constructor loads both values from user
 * config. For certain application display names it hides the checkbox instead of loading it. OK
 * writes both values back and returns true; Cancel writes nothing and returns false.
 */
using System.Windows;

namespace QuestionSettingUI
{
    /// <summary>
    /// ImportFileFormatSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportFileFormatSetting : Window
    {
        /// <summary>
        /// 初期化用のコンストラクタ
        /// </summary>
        /// <param name="isCallToolMenu">ツールメニューから受験者CSVファイルのインポートを起動した場合true</param>
        public ImportFileFormatSetting(bool isCallToolMenu = false)
        {
            InitializeComponent();
            // When the dialog is opened from the tool menu, the label is collapsed and takes no
            // space.
            if (isCallToolMenu)
            {
                this.lblToolMenuMessage.Visibility = Visibility.Collapsed;
            }

            // The format defaults to "0"; a stored value other than "0" or "1" leaves both radio
            // buttons as the layout sets them.
            string tmpImportFileFormat = Core.ConfigControler.GetUserConfigValue
                                            ("QuestionImportFileFormat", "0");
            // 定義値結果からチェックボックスに結果を反映
            switch (tmpImportFileFormat)
            {
                case "0":
                    this.rdbImportMarkKun3.IsChecked = true;
                    break;
                case "1":
                    this.rdbImportMarkKun2.IsChecked = true;
                    break;
                default:
                    break;
            }

            //デジらく1特注対応 START
            string applicationDisplayName = Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName","");
            // For these three display names the checkbox is hidden but still takes up space, and
            // its stored value is not loaded.
            if (applicationDisplayName == "デジらく採点" ||
                applicationDisplayName == "デジらく採点2" ||
                applicationDisplayName == "デジらく採点2 普通紙対応版")
            {
                this.cbxDisplayimportSetting.Visibility = Visibility.Hidden;
            }
            else {
                this.cbxDisplayimportSetting.Visibility = Visibility.Visible;
                //表示・非表示
                string tmpDisplaysImportFileFormatSetting = Core.ConfigControler.GetUserConfigValue
                                                ("DisplaysImportFileFormatSetting", "1");
                // This defaults to "1", so the checkbox starts checked when nothing is stored.
                switch (tmpDisplaysImportFileFormatSetting)
                {
                    case "0":
                        this.cbxDisplayimportSetting.IsChecked = false;
                        break;
                    case "1":
                        this.cbxDisplayimportSetting.IsChecked = true;
                        break;
                    default:
                        break;
                }
            }
            //デジらく1特注対応 END
        }

        /// <summary>
        /// OKボタン押下時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベントパラメータ</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            //選択した値を、定数で変換して待避
            if ((bool)this.rdbImportMarkKun3.IsChecked)
            {
                // Any choice other than rdbImportMarkKun3 is saved as "1", so an unknown stored
                // value is rewritten as one of the two.
                Core.ConfigControler.SetUserConfigValue("QuestionImportFileFormat", "0");
            }
            else
            {
                Core.ConfigControler.SetUserConfigValue("QuestionImportFileFormat", "1");
            }

            //デジらく1特注対応 START
            //表示・非表示
            if ((bool)this.cbxDisplayimportSetting.IsChecked)
            {
                // The checkbox is saved even when hidden, so its unloaded layout state overwrites
                // the stored value in that case.
                Core.ConfigControler.SetUserConfigValue("DisplaysImportFileFormatSetting", "1");
            }
            else {
                Core.ConfigControler.SetUserConfigValue("DisplaysImportFileFormatSetting", "0");
            }
            //デジらく1特注対応 END
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// 閉じるボタンのイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベントパラメータ</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing, so the stored settings stay as they were, and ShowDialog
            // returns false.
            this.DialogResult = false;
            this.Close();
        }
    }
}
