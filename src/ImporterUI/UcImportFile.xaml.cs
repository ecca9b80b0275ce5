/*
 * Shows one item's name beside a combo box offering the given column names, both set when
 * constructed.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace ImporterUI
{
    public partial class UcImportFile : UserControl
    {
        public UcImportFile(string itemName, List<string> columnNameList)
        {
            // Runs first so the named XAML elements exist before they are assigned.
            InitializeComponent();
            attributeName.Text = itemName;
            cmbAttribute.ItemsSource = columnNameList;
        }
    }
}
