/*
 * Code-behind for a user control showing a rectangle's position and size as text in four boxes,
 * all filled in one call by setTbxValue.
 */
using System.Windows.Controls;


namespace BeldeBex
{
    /// <summary>
    /// ucTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class ucTextBox : UserControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ucTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// テキストボックスのセッター
        /// </summary>
        public void setTbxValue(string x, string y, string rect_Width, string rect_Height)
        {
            // The values are shown exactly as passed; nothing here parses or checks them.
            tbxX.Text = x;
            tbxY.Text = y;
            tbxWidth.Text = rect_Width;
            tbxHeight.Text = rect_Height;
        }
    }
}
