/*
 * Shows a version-check message in a read-only rich text box, plays the asterisk sound on load,
 * opens clicked links through the shell, and closes with DialogResult.OK from the OK button. The
 * two properties pass through to the check box, which the designer makes checked but hidden, so a
 * caller sets VisibleCbxDisplayForm to show it and reads CekckNewVersion after closing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace Core
{
    /// <summary>
    /// 最新版判断フォーム
    /// </summary>
    /// <remarks></remarks>
    public partial class FormCheckNewerVersion : Form
    {
        #region "プロパティ"

        /// <summary>
        /// CbxDisplayForm.Visibleに対応。
        /// </summary>
        /// <remarks></remarks>
        public bool VisibleCbxDisplayForm
        {
            get
            {
                return cbxDisplayForm.Visible;
            }
            set
            {
                cbxDisplayForm.Visible = value;
            }
        }
        /// <summary>
        /// CbxDisplayForm.Chekedに対応。
        /// </summary>
        /// <remarks></remarks>
        public bool CekckNewVersion
        {
            get
            {
                return cbxDisplayForm.Checked;

            }
            set
            {
                cbxDisplayForm.Checked = value;
            }
        }

        #endregion

        #region "メソッド"

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <remarks></remarks>
        public FormCheckNewerVersion(string msg, Icon icon)
        {
            this.InitializeComponent();

            this.Icon = icon;
            rTbxMessage.Text = msg;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <remarks></remarks>
        public FormCheckNewerVersion(string msg, Icon icon, Size formSize)
        {
            this.InitializeComponent();

            this.Icon = icon;
            rTbxMessage.Text = msg;
            // Set after InitializeComponent, so it replaces the designed size, still bounded by
            // the form's minimum and maximum sizes.
            this.Size = formSize;
        }

        private void FormCheckNewerVersion_Load(object sender, EventArgs e)
        {
            //インフォームアイコンの音を鳴らす
            SystemSounds.Asterisk.Play();
        }

        private void rTbxMessage_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // The form is disabled while the link opens; OpenUri catches its own errors, so
            // Enabled is always restored.
            this.Enabled = false;
            OpenUri(e.LinkText);
            this.Enabled = true;
            return;
        }

        private void OpenUri(string targetUrl)
        {
            try
            {
                //ブラウザを起動し、URLを開く
                ProcessStartInfo pInfo = new ProcessStartInfo();
                // The link text is opened with the "open" verb, leaving the program to the shell;
                // on failure the error box shows the message and full exception, titled with the
                // ApplicationDisplayName setting.
                pInfo.FileName = targetUrl;
                pInfo.Verb = "open";
                System.Diagnostics.Process.Start(pInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show("ブラウザの起動に失敗しました。" + "\n" + "お手数ですが表示されているURLをブラウザのアドレス欄に貼り付けて接続を試してください。" + "\n" + ex.Message + "\n" + ex.ToString(),
                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.DialogResult=System.Windows.Forms.DialogResult.OK;
            this.Close();

        }
        #endregion

    }


}
