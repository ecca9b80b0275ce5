/*
 * A WPF user control whose layout and named elements are defined in its XAML markup; this partial
 * class is its code-behind, and the constructor loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonReaderUI;
using DigiRakuCore;
using DigiRakuUI.Properties;

namespace DigiRakuUI
{
    /// <summary>
    /// UcHandWritingGroupImagePanel.xaml の相互作用ロジック
    /// </summary>
    public partial class UcHandWritingGroupImagePanel : UserControl
    {
        public UcHandWritingGroupImagePanel()
        {
            // Loads the XAML-defined layout; named elements from the markup are null until this
            // call runs, so any setup that touches them must come after it.
            InitializeComponent();
        }

        private void borderImagePanelAnswer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void InkCanvas1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void InkCanvas1_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void InkCanvas1_UndoBufferChanged(object sender, RoutedEventArgs e)
        {
        }

        private void InkCanvas1_StampDoubleClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
