/*
 * Backs the license information window. It copies display strings and visibilities from the
 * current license into bindable properties when constructed, and again whenever UpdateLicense is
 * called. RegistLicense runs after the license code has changed. It removes the old code's working
 * state from the SQLite data file and checks whether the data folder is still usable. If it is
 * not, the user picks a new folder, which is recorded in a history file, and the new code is then
 * stored in the data file's user entity. The static helpers are also usable without an instance.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DataFolderIF;
using Definition.License;
using License = Definition.License.License;
using Definition.License.Enums;
using System.Windows;
using Core;
using DataFolderUI;
using Definition;
using Core.Forms;
using Path = System.IO.Path;

namespace LicenseIF
{
    public class LicenseWindowModel:INotifyPropertyChanged
    {
        private string appEdition = "";
        private string limitDate = "";
        private string licenseCode = "";
        private string option = "";
        private Visibility limitDateVisiblity;
        private Visibility licenseCodeVisiblity;
        private Visibility optionVisiblity;

        public LicenseWindowModel()
        {
            this.setLicenseInfo();
        }

        /// <summary>
        /// Reads License.GetLicense() on each call, so the properties reflect whatever the license
        /// holds at that moment.
        /// </summary>
        private void setLicenseInfo()
        {
            License license = License.GetLicense();

            this.AppEdition = license.GetAppEditionForDisplay();
            this.LimitDate = license.GetLimitDateForDisplay();
            // When the license is unregistered, both the code and the date are collapsed and
            // LicenseCode keeps its previous value. When it is registered, the code is shown and
            // the date is hidden only for a permanent license.
            if (license.IsRegistedLicense)
            {
                this.LicenseCode = license.LicenseCode;
                this.LicenseCodeVisiblity = Visibility.Visible;
                if (license.IsPermanentLicense)
                {
                    this.LimitDateVisiblity = Visibility.Collapsed;
                }
                else
                {
                    this.LimitDateVisiblity = Visibility.Visible;
                }
            }
            else
            {
                this.LicenseCodeVisiblity = Visibility.Collapsed;
                this.LimitDateVisiblity = Visibility.Collapsed;
            }

            // Entries are joined with "|". Each name goes through GetDisplayOptionName. A
            // non-permanent option gets an expired marker or its limit date appended. For example,
            // a permanent "reportpack" followed by an expired option "X" becomes the report-pack
            // label, then "|X", then the expired marker.
            if (license.LicenseOptions.Count() > 0)
            {
                this.option = "";
                foreach (LicenseOption op in license.LicenseOptions)
                {
                    if (this.option != "")
                    {
                        this.option += "|";
                    }
                    this.option += this.GetDisplayOptionName(op.OptionName);
                    if (!op.IsPermanentLicense)
                    {
                        if (op.IsExpiredLimitDate)
                        {
                            this.option += "（期限切れ）";
                        }
                        else
                        {
                            // The full-width parentheses and the year, month and day characters
                            // are not format specifiers, so they pass through as literal text
                            // around the date numbers.
                            this.option += op.LimitDate.ToString("（yyyy年M月d日まで）");
                        }
                    }
                }
                this.OptionVisiblity = Visibility.Visible;
            }
            else
            {
                this.option = "";
                this.OptionVisiblity = Visibility.Collapsed;
            }
        }

        public void UpdateLicense()
        {
            this.setLicenseInfo();
        }


        public string AppEdition
        {
            get { return appEdition; }
            private set { appEdition = value; OnPropertyChanged("AppEdition"); }
        }
        
        public string LimitDate
        {
            get { return limitDate; }
            private set { limitDate = value; OnPropertyChanged("LimitDate"); }
        }
        
        public string LicenseCode
        {
            get { return licenseCode; }
            private set { licenseCode = value; OnPropertyChanged("LicenseCode"); }
        }
        
        public string Option
        {
            get { return option; }
            private set { option = value; OnPropertyChanged("Option"); }
        }

        public Visibility LimitDateVisiblity
        {
            get { return limitDateVisiblity; }
            private set { limitDateVisiblity = value; OnPropertyChanged("LimitDateVisiblity"); }
        }

        public Visibility LicenseCodeVisiblity
        {
            get { return licenseCodeVisiblity; }
            private set { licenseCodeVisiblity = value; OnPropertyChanged("LicenseCodeVisiblity"); }
        }

        public Visibility OptionVisiblity
        {
            get { return optionVisiblity; }
            private set { optionVisiblity = value; OnPropertyChanged("OptionVisiblity"); }
        }

        /// <summary>
        /// Returns true when the data folder must change. That happens when the file exists but
        /// CheckAccessible rejects it, or when the file is missing and the license is a registered
        /// sub user, who is shown a message first. A missing file for any other user returns false
        /// so new data can be created.
        /// </summary>
        public static bool changesDataFolder(string scannedDataFilePath)
        {
            //選択したファイルが存在して、アクセスできない場合はフォルダを変更する
            if (System.IO.File.Exists(scannedDataFilePath))
            {
                var dataSource = "Data Source=" + scannedDataFilePath + ";Cache=Shared;PRAGMA journal_mode=WAL;";
                if (!Accessibility.CheckAccessible(
                    DataFolderUserEntity.GetDataFolderUserEntity(
                        dataSource,
                        Core.BaseDAO.DBType.SQLite,
                        false),
                    dataSource))
                {
                    return true;
                }
            }
            else
            {
                //サブユーザーの場合、新規データはつくれない
                if (License.GetLicense().IsRegistedLicense && License.GetLicense().User == User.sub)
                {
                    System.Windows.MessageBox.Show("サブユーザーは新規データを作成できません。" + Environment.NewLine + "データ保存先を変更してください。",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true after the user picks a folder, and refreshes the displayed license at that
        /// point. On cancel it explains why the app will close. A registered sub user is also
        /// offered the option to delete the stored license. It then requests application shutdown
        /// and returns false.
        /// </summary>
        private bool selectDataFolder(Window owner)
        {
            if (SelectDataFolderParentWindow.ShowDialog(
                Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), owner).Value)
            {
                //保存先フォルダを再選択した後だけ更新する
                this.UpdateLicense();
                return true;
            }
            else
            {
                if (License.GetLicense().IsRegistedLicense && License.GetLicense().User == User.sub)
                {
                    if (System.Windows.MessageBox.Show(
                        "設定されたライセンスでアクセスできるデータが見つかりませんでした。" + Environment.NewLine +
                        "アプリを終了します。ライセンス情報をクリアしますか？",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        System.Windows.MessageBoxButton.YesNo,
                        System.Windows.MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        new License().DeleteLicense();
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("データの保存先が指定されておりません。" + Environment.NewLine + "アプリを終了します。",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                }
                // The shutdown is requested and execution continues, so the false return is what
                // stops RegistLicense from going on.
                System.Windows.Application.Current.Shutdown();
                return false;
            }
        }
        /// <summary>
        /// originalLicenseCode is the code from before the change. If it equals the current code,
        /// nothing is touched and false is returned. Otherwise true is returned once the new code
        /// has been written to the data file. The only false return after a change comes from the
        /// user cancelling folder selection.
        /// </summary>
        public bool RegistLicense(string originalLicenseCode, string scannedDataFilePath, Window owner)
        {
            //ライセンス情報に変更があった場合
            if (originalLicenseCode != License.GetLicense().LicenseCode)
            {
                // 元々のデータファイルから稼働情報を削除する
                WorkingUser.RemoveOnlineWorkingState(
                    "Data Source=" + scannedDataFilePath + ";Cache=Shared;PRAGMA journal_mode=WAL;",
                    Core.BaseDAO.DBType.SQLite,
                    originalLicenseCode);
                // If the folder changes, the data file keeps its name but moves under the new
                // RootSaveDirectoryPath. Otherwise the displayed license is just refreshed.
                if (changesDataFolder(scannedDataFilePath))
                {
                    if (!this.selectDataFolder(owner))
                    {
                        return false;
                    }
                    scannedDataFilePath=Path.Combine(Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""),
                        Path.GetFileName(scannedDataFilePath));
                    // Path.Combine with a single argument returns it unchanged, so this is the
                    // root save directory itself.
                    var historyFilePath = Path.Combine(
                                            Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""));
                    try
                    {
                        SelectDataFolderHistoryModel.SetHistoryConfigFile(historyFilePath, SelectDataFolderParentWindow.RootSaveDirectoryMemo);
                    }
                    catch (Exception ex)
                    {
                        var logPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                        // Logs go to a Log subfolder of the root save directory, or of the desktop
                        // when that directory is null or missing.
                        if (logPath == null || !System.IO.Directory.Exists(logPath))
                        {
                            logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        logPath = Path.Combine(logPath, "Log");
                        OutputException.OutputExceptionFile(ex, logPath, true);
                        ErrorMessageWindow.Show(owner, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "履歴情報の登録に失敗しました。", ex.ToString());
                    }
                }
                else
                {
                    UpdateLicense();
                }
                //ライセンスキーを保持
                var userEntity = DataFolderUserEntity.GetDataFolderUserEntity("Data Source=" + scannedDataFilePath + ";Cache=Shared;PRAGMA journal_mode=WAL;", Core.BaseDAO.DBType.SQLite,false);
                userEntity.SetPcAccountName(License.GetLicense().LicenseCode);
                return true;
            }
            else
            {
                return false;
            }

        }
        public static bool checkDigit(string licenseCode, out string code12, out string code6)
        {
            return LicenseBL.LicenseCodeErrorChecker.checkDigit(licenseCode, out code12, out code6);
        }

        /// <summary>
        /// Both casings of the report-pack option map to its Japanese label. Every other name is
        /// returned as given.
        /// </summary>
        public string GetDisplayOptionName(string optionName)
        {
            if (optionName == "reportpack" || optionName == "ReportPack")
            {
                return "レポートパック";
            }
            else
            {
                return optionName;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
