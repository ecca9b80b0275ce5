/*
 * Loads a license file picked in a dialog or dropped on the window and validates it in stages. On
 * success it passes the file's five fields to License.UpdateLicense. Each failed stage shows one
 * message whose caption carries a numeric code that identifies the stage.
 */
using Definition.License;
using LicenseBL;
using Microsoft.Win32;
using System.Windows;

namespace LicenseIF
{
    public class RegistLicenseWindowFromFileModel
    {
        public bool SelectLicenseFile(Window owner)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = "";
            openFileDialog.Filter = "All Files (*.*)|*.*";
            openFileDialog.Title = "ライセンスファイルの選択";

            //ダイアログを表示する
            if (openFileDialog.ShowDialog(owner) == true)
            {
                if (this.checkLicenseFileAndRegistLicense(openFileDialog.FileName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool DropLicenseFile(DragEventArgs e)
        {
            // Only the first dropped file is checked. The result is null when the drop holds no
            // file list.
            string[] selectedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (selectedFiles != null)
            {
                if (this.checkLicenseFileAndRegistLicense(selectedFiles[0]))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the copy cursor only for file drops and marks the event handled so other controls
        /// don't override the effect.
        /// </summary>
        public void PreviewDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The stages run in this order: reading the file (-10), a null result meaning a bad format
        /// (-1), the key check (-2, or -12 on exception) and the checksum over all five fields (-3,
        /// or -13 on exception). The first failure returns false.
        /// </summary>
        private bool checkLicenseFileAndRegistLicense(string filePath)
        {
            string[] params_ = null;
            
            try
            {
                params_ = LicenseFileChecker.GetLicenseFileContents(filePath);
            }
            catch
            {
                // -10：ファイル読み込み中に例外が発生
                ShowMessage(-10);
                return false;
            }

            try
            {
                if (params_ == null)
                {
                    // -1：ライセンスファイルフォーマットエラー
                    ShowMessage(-1);
                    return false;
                }
            }
            catch
            {
                // -11：ファイル処理中に例外が発生
                ShowMessage(-11);
                return false;
            }

            // An empty key skips the registrable check but still has to pass the checksum.
            if (!string.IsNullOrEmpty(params_[0]))
            {
                try
                {
                    if (!LicenseCodeErrorChecker.CheckRegistable(params_[0]))
                    {
                        // -2：ライセンスキーフォーマットエラー
                        ShowMessage(-2);
                        return false;
                    }
                }
                catch
                {
                    // -12：ライセンスキーチェック中に例外が発生
                    ShowMessage(-12);
                    return false;
                }
            }

            try
            {
                if (!LicenseFileChecker.CheckSum(params_[0], params_[1], params_[2], params_[3],params_[4]))
                {
                    // -3：チェックサムエラー
                    ShowMessage(-3);
                    return false;
                }
            }
            catch
            {
                // -13：チェックサムチェック中に例外が発生
                ShowMessage(-13);
                return false;
            }

            License.GetLicense().UpdateLicense(params_[0], params_[1], params_[2], params_[3], params_[4]);
            return true;
        }

        /// <summary>
        /// The code appears in the caption after a fixed prefix, for example "コード：-3" when the
        /// checksum fails.
        /// </summary>
        private void ShowMessage(int messageCode)
        {
            System.Windows.MessageBox.Show("ライセンスファイルが正しくありません。", "コード：" + messageCode.ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}
