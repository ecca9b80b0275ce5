using System.Drawing;
using System.Windows.Forms;
using Core;

namespace CommonReaderUI
{
    /// <summary>
    /// 読み取り開始前に監視フォルダに画像ファイルが残っていることを知らせるフォーム
    /// (読み取り開始でOK、キャンセルでCancelを返す)
    /// </summary>
    public partial class FormShowAlertForExistsJpgFiles : Form
    {
        /// <summary>
        /// クラスのインスタンス生成
        /// </summary>
        /// <param name="watchFolderPath">監視フォルダパス</param>
        /// <param name="icon">呼び出し元のアイコン</param>
        public FormShowAlertForExistsJpgFiles(string watchFolderPath, Icon icon)
        {
            InitializeComponent();
            this.Text = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            // A null icon leaves the form's default icon in place, so callers need not supply one.
            if (icon != null)
            {
                this.Icon = icon;
            }
            // The path box is read-only, so the user can select and copy the path but not edit it.
            tbxWatchFolderPath.Text = watchFolderPath;
        }
    }
}
