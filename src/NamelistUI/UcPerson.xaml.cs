/*
 * User control that puts the given name into the group box header and the given value into the
 * text box.
 */
using System.Windows;
using System.Windows.Controls;

namespace NamelistUI
{
    /// <summary>
    /// UcPerson.xaml の相互作用ロジック
    /// </summary>
    public partial class UcPerson : UserControl
    {

        public UcPerson(string name, string value)
        {
            InitializeComponent();
            gbxName.Header = name;
            tbxValue.Text = value;
        }
    }
}
