using DigiRakuCore;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
    /// <summary>
    /// ucscoringsymbol.xaml の相互作用ロジック
    /// </summary>
    public partial class UcScoringSymbol : UserControl
    {
        /// <summary>
        /// 親ページ
        /// </summary>
        private UcImagePanel _ucImagePannel;

        /// <summary>
        /// 親ページ
        /// </summary>
        public UcImagePanel TargetImagePanel
        {
            get => _ucImagePannel;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ucImagePanel">親要素</param>
        /// <param name="haitens">配点</param>
        public UcScoringSymbol(UcImagePanel ucImagePanel, string[] haitens)
        {
            InitializeComponent();

            _ucImagePannel = ucImagePanel;

            // Joins the allocations with commas, so { "2", "3" } shows as "配点：2,3". An empty array
            // shows only "配点：". A null array makes string.Join throw.
            this.lblHaiten.Content = $"配点：{string.Join(",", haitens)}";
        }

    }
}
