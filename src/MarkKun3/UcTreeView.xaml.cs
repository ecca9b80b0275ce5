/*
 * Hosts a tree view and forwards each tree item mouse, drag-and-drop and selection event it
 * handles to a matching static handler on MainWindow. It passes along the window given at
 * construction. Each handler wraps that call in the same recovery path. Any exception is written
 * to a Log folder under the configured root save directory, or under the desktop when that setting
 * is missing or names a folder that does not exist. An error window owned by the main window then
 * shows a message naming the failed action.
 */
using Core;
using Core.Forms;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MarkKun3
{
    /// <summary>
    /// UcTreeView.xaml の相互作用ロジック
    /// </summary>
    public partial class UcTreeView : UserControl
    {
        /// <summary>
        /// Main window handed to every MainWindow handler and used as owner of the error window; it
        /// is assigned once, in the constructor.
        /// </summary>
        private MainWindow w;

        /// <summary>
        /// コントローラーから呼び出し 親待ち画面を紐づける。
        /// </summary>
        /// <param name="_w">メインウインドウのインスタンス</param>
        public UcTreeView(MainWindow _w)
        {
            InitializeComponent();
            // Stored for the event handlers below, which pass it on unchanged.
            this.w = _w;
        }

        /// <summary>
        /// 右クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void TreeViewItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The right-click logic lives in MainWindow; sender and e are passed through as
                // received, so any Handled flag MainWindow sets on e applies to this routed event.
                MainWindow.Call_TreeViewItem_MouseRightButtonDown(sender, e, this.w);
            }
            catch (Exception ex)
            {
                // Root for the log folder comes from the user setting RootSaveDirectoryPath with
                // an empty default; Directory.Exists returns false for an empty string, so an
                // unset value also falls back to the desktop.
                string rootOutputDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (rootOutputDir == null || (!Directory.Exists(rootOutputDir)))
                {
                    rootOutputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // Example: a root of D:\Scan becomes D:\Scan\Log, and the desktop fallback gets
                // its own Log subfolder the same way.
                rootOutputDir = Path.Combine(rootOutputDir, "Log");
                Core.OutputException.OutputExceptionFile(ex, rootOutputDir, true);

                // The caption comes from the ApplicationDisplayName app setting, and
                // ex.ToString(), which includes the stack trace, is passed as the last argument.
                ErrorMessageWindow.Show(this.w, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "選択に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// 左クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // PreviewMouseLeftButtonDown is a tunneling event, so MainWindow sees the press
                // before the TreeViewItem's own click handling.
                MainWindow.Call_TreeViewItem_PreviewMouseLeftButtonDown(sender, e, this.w);
            }
            catch (Exception ex)
            {
                // Same log-folder fallback as the right-click handler: configured root if it
                // exists, otherwise the desktop, plus Log.
                string rootOutputDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (rootOutputDir == null || (!Directory.Exists(rootOutputDir)))
                {
                    rootOutputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                rootOutputDir = Path.Combine(rootOutputDir, "Log");
                Core.OutputException.OutputExceptionFile(ex, rootOutputDir, true);

                ErrorMessageWindow.Show(this.w, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "選択に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// マウスを動かしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void TreeViewItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Raised for every pointer move over an item; the error text refers to starting a
                // drag, the step MainWindow handles here.
                MainWindow.Call_TreeViewItem_PreviewMouseMove(sender, e, this.w);
            }
            catch (Exception ex)
            {
                string rootOutputDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (rootOutputDir == null || (!Directory.Exists(rootOutputDir)))
                {
                    rootOutputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                rootOutputDir = Path.Combine(rootOutputDir, "Log");
                Core.OutputException.OutputExceptionFile(ex, rootOutputDir, true);

                ErrorMessageWindow.Show(this.w, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "ドラッグ処理の開始に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// ドラッグオーバー時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void TreeViewItem_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                // DragOver repeats while something is dragged over an item, so MainWindow can set
                // the allowed effect on e.
                MainWindow.Call_TreeViewItem_DragOver(sender, e, this.w);
            }
            catch (Exception ex)
            {
                string rootOutputDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (rootOutputDir == null || (!Directory.Exists(rootOutputDir)))
                {
                    rootOutputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                rootOutputDir = Path.Combine(rootOutputDir, "Log");
                Core.OutputException.OutputExceptionFile(ex, rootOutputDir, true);

                ErrorMessageWindow.Show(this.w, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "ドラッグ処理に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// TreeViewItem上で何かをドロップ後に行う処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void TreeViewItem_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // The drop itself is carried out by MainWindow; only the error text differs from
                // the other handlers.
                MainWindow.Call_TreeViewItem_Drop(sender, e, this.w);
            }
            catch (Exception ex)
            {
                string rootOutputDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (rootOutputDir == null || (!Directory.Exists(rootOutputDir)))
                {
                    rootOutputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                rootOutputDir = Path.Combine(rootOutputDir, "Log");
                Core.OutputException.OutputExceptionFile(ex, rootOutputDir, true);

                ErrorMessageWindow.Show(this.w, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "ドロップ処理に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// TreeViewItemが選択された時(クリック)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Selection change passes the old and new selected values in e through to
                // MainWindow.
                MainWindow.call_SelectionChanged(sender, e, this.w);
            }
            catch (Exception ex)
            {
                string rootOutputDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (rootOutputDir == null || (!Directory.Exists(rootOutputDir)))
                {
                    rootOutputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                rootOutputDir = Path.Combine(rootOutputDir, "Log");
                Core.OutputException.OutputExceptionFile(ex, rootOutputDir, true);

                ErrorMessageWindow.Show(this.w, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "選択に失敗しました。", ex.ToString());
            }
        }
    }
}
