/*
 * Builds one digit-count input for a part of a number. The four-argument constructor first runs
 * the name-only one, which loads the layout, sets the header and hides the frame. It then sets the
 * range and default value and shows the frame again.
 */
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// 番号の一項目（番号・学年・組など）の桁数を入力する欄。
    /// 枠(gbxNumber)の見出しが項目名、numericUpDownが桁数。
    /// 桁数を設定しない項目は名前だけで作り、枠を表示しない。
    /// </summary>
    public partial class UcNumber : UserControl
    {
        /// <summary>
        /// 桁数を設定する項目
        /// </summary>
        /// <param name="name">項目名</param>
        /// <param name="minDigit">最小桁数</param>
        /// <param name="maxDigit">最大桁数</param>
        /// <param name="defaultDigit">既定の桁数</param>
        public UcNumber(string name, double minDigit, double maxDigit, int defaultDigit)
            : this(name)
        {
            // The cast truncates the double bounds; for example, 3.9 becomes 3.
            this.numericUpDown.Minimum = (int)minDigit;
            this.numericUpDown.Maximum = (int)maxDigit;
            this.numericUpDown.Value = defaultDigit;
            this.gbxNumber.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 桁数を設定しない項目（名前のみ）
        /// </summary>
        /// <param name="name">項目名</param>
        public UcNumber(string name)
        {
            InitializeComponent();
            this.gbxNumber.Header = name;
            this.gbxNumber.Visibility = Visibility.Collapsed;
        }
    }
}
