using System;
using System.Windows.Forms;
using Core;
using Definition;

namespace CommonSettingUI
{
    /// <summary>
    /// 読み取り設定
    /// 読み取り設定ファイル（READSETTING.SSDATA）の値を CommonSettingIF を通して表示し、OK で保存する。
    /// </summary>
    public partial class FormSetReadSetting : Form
    {
        private CommonSettingIF.CommonSettingIF commonSettingIF;

        /// <summary>
        /// 読み取り設定フォームのインスタンスを初期化します。
        /// </summary>
        /// <param name="connStringReadSetting">読み取り設定ファイルの接続文字列</param>
        /// <param name="targetDB">読み取り設定ファイルのDB種別</param>
        /// <param name="isReading">読み取り中か。読み取り中は画像の読み込み方法（スキャナ・ScanSnap連携）を変えられない</param>
        public FormSetReadSetting(string connStringReadSetting, BaseDAO.DBType targetDB, bool isReading)
        {
            InitializeComponent();
            this.commonSettingIF = new CommonSettingIF.CommonSettingIF(connStringReadSetting, targetDB);

            //画像の読み込み方法
            if (commonSettingIF.GetConnectScanSnap())
            {
                // ScanSnap is tested before TWAIN, so if both flags are stored as on, ScanSnap is
                // shown. JPEG files are shown when neither is on.
                rbtnScanSnap.Checked = true;
            }
            else if (commonSettingIF.GetUsesTwainScanner())
            {
                rbtnTwainScanner.Checked = true;
            }
            else
            {
                rbtnJpegFile.Checked = true;
            }
            rbtnAutoScan.Checked = commonSettingIF.GetAutoScan();
            // Both buttons are set explicitly, so after loading exactly one of auto scan and
            // scan-setting-only is checked.
            rbtnScanSettingOnly.Checked = !rbtnAutoScan.Checked;
            txtWatchDirectoryPath.Text = commonSettingIF.GetWatchDirectoryPath();

            //読み取り時のエラー処理
            rbtnErrorSkip.Checked = commonSettingIF.GetReadErrorProcessing() == Enums.ReadErrorProcessing.skip;
            // Any stored value other than skip is shown as stop.
            rbtnErrorStop.Checked = !rbtnErrorSkip.Checked;

            //画像の表示・補正
            chkMultiImage.Checked = commonSettingIF.GetReadTargetMode() == Enums.ReadImageMode.multiImage;
            chkRotatesImage.Checked = commonSettingIF.GetRotatesImage();
            chkUsesImageAligner.Checked = commonSettingIF.GetUsesImageAligner();

            //読み取るファイル・検知感度
            chkReadPdfFile.Checked = commonSettingIF.GetReadPdfFile();
            chkReadZipFile.Checked = commonSettingIF.GetReadZipFile();
            // TrackBar throws ArgumentOutOfRangeException when the stored sensitivity is outside
            // its Minimum..Maximum.
            trbSensitivity.Value = commonSettingIF.GetSensitivity();

            grpReadMethod.Enabled = !isReading;
            // This runs after grpReadMethod.Enabled is set, because the result depends on it.
            // While reading, the ScanSnap settings stay locked whatever is selected.
            SetScanSnapEnable();
        }

        private void SetScanSnapEnable()
        {
            // ScanSnap連携の設定はScanSnap連携を選んだときだけ変えられる。
            grpScanSnap.Enabled = grpReadMethod.Enabled && rbtnScanSnap.Checked;
        }

        private void rbtnReadMethod_CheckedChanged(object sender, EventArgs e)
        {
            SetScanSnapEnable();
        }

        private void btnWatchDirectory_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = "監視フォルダ（画像の保存先）を選択してください。";
                dialog.SelectedPath = txtWatchDirectoryPath.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtWatchDirectoryPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // ScanSnap連携は監視フォルダに置かれた画像を読み取るので、フォルダが要る。
            if (rbtnScanSnap.Checked && string.IsNullOrWhiteSpace(txtWatchDirectoryPath.Text))
            {
                MessageBox.Show("ScanSnapの画像の保存先フォルダを指定してください。"
                                , ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Asterisk);
                return;
            }

            // JPEG file input is stored as both flags false.
            commonSettingIF.SetUsesTwainScanner(rbtnTwainScanner.Checked);
            commonSettingIF.SetConnectScanSnap(rbtnScanSnap.Checked);
            commonSettingIF.SetConnectScanSnapMode(rbtnAutoScan.Checked);
            // The auto scan mode and the trimmed path are stored even when ScanSnap is not
            // selected.
            commonSettingIF.SetWatchDirectoryPath(txtWatchDirectoryPath.Text.Trim());
            commonSettingIF.SetReadErrorProcessing(rbtnErrorSkip.Checked ? Enums.ReadErrorProcessing.skip : Enums.ReadErrorProcessing.stop);
            commonSettingIF.SetReadTargetMode(chkMultiImage.Checked ? Enums.ReadImageMode.multiImage : Enums.ReadImageMode.singleImage);
            commonSettingIF.SetRotatesImage(chkRotatesImage.Checked);
            commonSettingIF.SetImageAligner(chkUsesImageAligner.Checked);
            commonSettingIF.SetReadPdfFile(chkReadPdfFile.Checked);
            commonSettingIF.SetReadZipFile(chkReadZipFile.Checked);
            commonSettingIF.SetSensitivity(trbSensitivity.Value);

            // ScanSnap連携の準備（ScanSnap Homeの確認・登録）ができないときは保存されず、画面は閉じない。
            if (commonSettingIF.SaveSetting())
            {
                // The caller sees OK only after a successful save. A failed save keeps the form
                // open with the edits.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
