using System.Linq;
using System.Windows.Controls;

namespace CommonSettingUI
{
    /// <summary>
    /// マーク数の範囲（解答エラー設定の範囲指定で使う）
    /// </summary>
    public partial class UcAnswerErrorSettingCount : UserControl
    {
        /// <summary>
        /// 選べるマーク数の上限（解答エラー設定の表の MaxValue と同じ）
        /// </summary>
        private const int maxValue = 99;

        public UcAnswerErrorSettingCount()
        {
            InitializeComponent();
            // Gives the choices 1 to 99 for both boxes.
            var counts = Enumerable.Range(1, maxValue).ToArray();
            cmbMinCount.ItemsSource = counts;
            cmbMaxCount.ItemsSource = counts;
            // If cmbMinCount_SelectionChanged runs here, max has no selection yet, which is why
            // the handlers check for null.
            cmbMinCount.SelectedItem = 1;
            cmbMaxCount.SelectedItem = 1;
        }

        /// <summary>
        /// マーク数の下限
        /// </summary>
        public int MinCount
        {
            // The cast needs a selected item. The constructor selects 1 in both boxes.
            get { return (int)cmbMinCount.SelectedItem; }
        }

        /// <summary>
        /// マーク数の上限
        /// </summary>
        public int MaxCount
        {
            get { return (int)cmbMaxCount.SelectedItem; }
        }

        private void cmbMinCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 下限が上限を超えたら上限を引き上げる
            if (cmbMaxCount.SelectedItem != null && MaxCount < MinCount)
            {
                cmbMaxCount.SelectedItem = MinCount;
            }
        }

        private void cmbMaxCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 上限が下限を下回ったら下限を引き下げる
            if (cmbMinCount.SelectedItem != null && MaxCount < MinCount)
            {
                cmbMinCount.SelectedItem = MaxCount;
            }
        }
    }
}
