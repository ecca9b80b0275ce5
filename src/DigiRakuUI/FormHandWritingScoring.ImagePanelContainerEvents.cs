/*
 * Handles mouse and resize events from the image panel container of the handwriting scoring
 * window. A left double-click switches the clicked panel into group scoring, reclaims memory and
 * pumps the dispatcher so the new view is drawn, and any exception is logged to a file and shown
 * in an error window. A resize re-unifies group widths and rescales only while the shared
 * scaleChanged flag is false.
 */
using DigiRakuBL;
using DigiRakuCore;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace DigiRakuUI
{
    /// <summary>
    /// FormHandWritingScoring.xaml の相互作用ロジック
    /// </summary>
    public partial class FormHandWritingScoring : System.Windows.Window
    {
        /// <summary>
        /// 画像の情報を扱うクラス
        /// </summary>
        private class SheetImage : System.Windows.Controls.Image
        {
            /// <summary>
            /// Scoring data carried alongside the displayed image control.
            /// </summary>
            public Core.SheetImageInfo SheetImageInfo { get; set; }
        }

        private void ucImagePanelContainer_MouseDoubleClick(object sndr, MouseButtonEventArgs mbArgs)
        {
            // Double-clicks with other buttons are ignored.
            if (mbArgs.ChangedButton == MouseButton.Left)
            {
                try
                {
                    //ダブルクリック時は集中採点に行く
                    GoGroupScoringMode(sndr as UcImagePanel, true, -1, false);

                    // The second Collect reclaims objects whose finalizers ran during
                    // WaitForPendingFinalizers.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();


                    //描画を強制的に行う
                    //http://msdn.microsoft.com/ja-jp/library/system.windows.threading.dispatcherframe.aspx
                    //System.Windows.Forms.Application.DoEvents()の代わり
                    DispatcherFrame frame = new DispatcherFrame();
                    // Queued at Background priority, the callback runs only after higher-priority
                    // work such as layout and rendering.
                    Dispatcher.CurrentDispatcher.BeginInvoke(
                        DispatcherPriority.Background,
                    new DispatcherOperationCallback(ExitFrame), frame);
                    // Blocks in a nested message loop, processing queued work, until the frame is
                    // ended.
                    Dispatcher.PushFrame(frame);
                }
                catch (Exception e)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    string rootPath = Core.ConfigControler.GetUserConfigValue<string>("RootSaveDirectoryPath", "");
                    // Falls back to the desktop when the configured folder is missing or does not
                    // exist.
                    if (rootPath == null || !System.IO.Directory.Exists(rootPath))
                    {
                        rootPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    }
                    rootPath = System.IO.Path.Combine(rootPath, "Log");

                    //WORKMEMO:WPFアプリケーションのクラッシュレポートダイアログ的なもの（WindowsFormsHost内で発生する例外は捕捉できない）
                    Core.OutputException.OutputExceptionFile(e, rootPath, true);

                    Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue<string>("ApplicationDisplayName", ""), "MouseDoubleClickイベントの処理に失敗しました。", e.ToString());
                }
            }
        }

        public enum NextActionEnum
        {
            None,
            GoNextQuestion,
            GoPrevQuestion
        }

        /// <summary>
        /// 整列処理
        /// </summary>
        /// <param name="sndr"></param>
        /// <param name="reArgs"></param>
        private void ucImagePanelContainer_SizeChanged(object sndr, RoutedEventArgs reArgs)
        {
            ucImagePanelContainer.GroupUnificationWidth();

            // A scale set elsewhere is kept; automatic adjustment applies only while it is
            // unchanged.
            if (!scaleChanged)
            {
                AdjustScale();
            }
        }
    }
}
