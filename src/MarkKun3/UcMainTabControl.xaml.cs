/*
 * Hosts the main tab control and reports tab changes to MainWindow with the selected index. Only
 * events whose source is a TabControl are forwarded, since SelectionChanged also bubbles up from
 * selectors inside the tabs, and every event is marked handled.
 */
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    public partial class UcMainTabControl : UserControl
    {
        MainWindow w;

        public UcMainTabControl(MainWindow _w)
        {
            InitializeComponent();
            w = _w;
        }

        private void mainTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source is System.Windows.Controls.TabControl)
            {
                MainWindow.call_Tab_SelectionChanged(sender, e, w, this.mainTab.SelectedIndex);
            }
            e.Handled = true;
        }
    }
}
