/*
 * A data grid cell that shows its value as text in textBlock: once at load from Content, and again
 * whenever CellValue is assigned, via ToString on the value.
 */
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
    /// <summary>
    /// UcScorerDataGridCell.xaml の相互作用ロジック
    /// </summary>
    public partial class UcScorerDataGridCell : DataGridCell
    {
        public UcScorerDataGridCell()
        {
            InitializeComponent();
        }

        private void DataGridCell_Loaded(object sender, RoutedEventArgs e)
        {
            this.textBlock.Text = this.Content.ToString();
        }

        public object CellValue
        {
            set
            {
                this.textBlock.Text = value.ToString();
            }
        }
    }
}
