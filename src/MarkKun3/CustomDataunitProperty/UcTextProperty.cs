/*
 * Builds a labelled text entry in code: a grid shows the property name in the left cell and a
 * TextBox in the right cell, and Value reads and writes that box's text directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3.CustomDataunitProperty
{
    /// <summary>
    /// 文字で入力する独自プロパティ（項目名と入力欄）
    /// </summary>
    public class UcTextProperty : UserControl
    {
        private readonly TextBox textBox = new TextBox();

        public UcTextProperty(string propertyName)
        {
            Grid grid = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            // The label column is fixed at 120 units, and the second column keeps the default star
            // width, so the text box takes all the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            TextBlock label = new TextBlock { Text = propertyName, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(textBox, 1);
            grid.Children.Add(label);
            grid.Children.Add(textBox);
            Content = grid;
        }

        public string Value
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }
    }
}
