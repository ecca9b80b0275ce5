using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MarkKun3
{
    /// <summary>
    /// AttendanceManagementMainWindow.xaml の相互作用ロジック
    /// </summary>
    public class AttendanceManagementMainWindow : MainWindow
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="icon"></param>
        /// <param name="versionImage"></param>
        public AttendanceManagementMainWindow(System.Windows.Media.ImageSource icon, System.Drawing.Bitmap versionImage)
        {
            // StackPanelの高さの設定を解除する。
            this.stackPanel.Height = Double.NaN;

            // アイコンを設定する
            this.Icon = icon;

            // ロゴイメージも変更
            this.versionLogo = versionImage;
            
            // Passed by ref so the menu item field itself is the one set up for this variant.
            setToolItem(ref mItemTool);
        }

        /// <summary>
        /// ツールメニューの設定
        /// </summary>
        /// <param name="menuItemTool"></param>
        void setToolItem(ref MenuItem menuItemTool)
        {
        }

        /// <summary>
        /// バージョン情報
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void MunuItem_Version_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //本体バージョンを取得
            string verStr = System.Windows.Forms.Application.ProductVersion;

            //コピーライトを取得
            System.Reflection.AssemblyCopyrightAttribute ac = (System.Reflection.AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(
                System.Reflection.Assembly.GetExecutingAssembly(),
                typeof(System.Reflection.AssemblyCopyrightAttribute));

            //会社を取得
            System.Reflection.AssemblyCompanyAttribute comp = (System.Reflection.AssemblyCompanyAttribute)System.Attribute.GetCustomAttribute(
                System.Reflection.Assembly.GetExecutingAssembly(),
                typeof(System.Reflection.AssemblyCompanyAttribute));

            CommonSettingUI.Forms.AboutBoxWindow.Show(this, versionLogo, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), verStr, ac.Copyright, comp.Company);

            System.Diagnostics.FileVersionInfo ver = System.Diagnostics.FileVersionInfo.GetVersionInfo("C:\\WINDOWS\\NOTEPAD.EXE");
        }
    }
}
