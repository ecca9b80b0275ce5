using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Core
{
    /// <summary>
    /// 整数を入力する上下ボタン付きの入力欄(WPF)です。Valueは常にMinimum～Maximumの範囲に収めます。
    /// </summary>
    public class UcNumericUpDown : UserControl
    {
        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        private int value;
        private int minimum = 0;
        private int maximum = int.MaxValue;

        public UcNumericUpDown()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());

            Grid.SetRowSpan(textBox, 2);
            grid.Children.Add(textBox);

            var up = new Button { Content = "▲", FontSize = 7, Padding = new Thickness(0) };
            var down = new Button { Content = "▼", FontSize = 7, Padding = new Thickness(0) };
            Grid.SetColumn(up, 1);
            Grid.SetColumn(down, 1);
            Grid.SetRow(down, 1);
            grid.Children.Add(up);
            grid.Children.Add(down);
            up.Click += (sender, e) => this.Value = this.value == int.MaxValue ? this.value : this.value + 1;
            down.Click += (sender, e) => this.Value = this.value == int.MinValue ? this.value : this.value - 1;

            textBox.PreviewTextInput += (sender, e) => e.Handled = !IsNumberText(e.Text);
            textBox.LostFocus += (sender, e) => CommitText();
            textBox.KeyDown += (sender, e) => { if (e.Key == Key.Enter) CommitText(); };
            textBox.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Up) { this.Value = this.value == int.MaxValue ? this.value : this.value + 1; e.Handled = true; }
                else if (e.Key == Key.Down) { this.Value = this.value == int.MinValue ? this.value : this.value - 1; e.Handled = true; }
            };

            this.Content = grid;
            ShowValue();
        }

        /// <summary>現在の値(Minimum～Maximum)</summary>
        public int Value
        {
            get { CommitText(); return value; }
            set
            {
                this.value = Math.Min(Math.Max(value, minimum), maximum);
                ShowValue();
            }
        }

        /// <summary>最小値</summary>
        public int Minimum
        {
            get { return minimum; }
            set
            {
                minimum = value;
                if (maximum < minimum) maximum = minimum;
                this.Value = this.value;
            }
        }

        /// <summary>最大値</summary>
        public int Maximum
        {
            get { return maximum; }
            set
            {
                maximum = value;
                if (minimum > maximum) minimum = maximum;
                this.Value = this.value;
            }
        }

        private static bool IsNumberText(string text)
        {
            foreach (char c in text)
            {
                if (!char.IsDigit(c) && c != '-') return false;
            }
            return true;
        }

        /// <summary>入力欄の文字を値として取り込みます。数でなければ今の値を表示し直します。</summary>
        private void CommitText()
        {
            int parsed;
            if (int.TryParse(textBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
            {
                if (parsed != value || textBox.Text != parsed.ToString(CultureInfo.InvariantCulture)) this.Value = parsed;
            }
            else
            {
                ShowValue();
            }
        }

        private void ShowValue()
        {
            string text = value.ToString(CultureInfo.InvariantCulture);
            if (textBox.Text != text) textBox.Text = text;
        }
    }
}
