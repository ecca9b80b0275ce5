/*
 * Hosts the attendance main view; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// 出席管理のメイン画面の表示部：年度の情報・絞り込み（pnlYearInfo）と、科目・講義の表（panel_View）
    /// </summary>
    public partial class UcMainPanel_Attendance : UserControl
    {
        public UcMainPanel_Attendance()
        {
            InitializeComponent();
        }
    }
}
