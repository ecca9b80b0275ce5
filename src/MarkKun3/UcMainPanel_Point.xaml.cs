/*
 * Hosts the scoring main view; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// 採点（テスト）のメイン画面の表示部：データのツリー（panel_View）と、選択中の項目の状態（tbxTestInfo）
    /// </summary>
    public partial class UcMainPanel_Point : UserControl
    {
        public UcMainPanel_Point()
        {
            InitializeComponent();
        }
    }
}
