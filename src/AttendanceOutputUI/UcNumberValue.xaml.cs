/*
 * Shows one name and value pair, the name as fixed text and the value in an editable box, and
 * returns both texts on request.
 */
using Core;
using System.Windows;
using System.Windows.Controls;

namespace AttendanceOutputUI
{
    /// <summary>
    /// ucNumberValue.xaml の相互作用ロジック
    /// </summary>
    public partial class UcNumberValue : UserControl
    {
        public UcNumberValue(string keyName, string keyValue)
        {
            InitializeComponent();
            tbkKeyName.Text = keyName;
            tbxKeyValue.Text = keyValue;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public string getKeyNameValue()
        {
            return tbkKeyName.Text;
        }

        public string getKeyValue()
        {
            // Returns the box's current text, including edits the user made after construction.
            return tbxKeyValue.Text;
        }

    }
}
