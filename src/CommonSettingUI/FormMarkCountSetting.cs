/*
 * Dialog for choosing a min–max range of mark counts, held in two spin boxes. The two ValueChanged
 * handlers push the other box so the minimum never exceeds the maximum. The properties take their
 * starting values from the designer values in the constructor. OK copies the boxes into the
 * properties and closes; Cancel closes without touching them, so a cancelled dialog reports the
 * starting range.
 */
using System;
using System.Windows.Forms;

namespace CommonSettingUI
{
    /// <summary>
    /// マーク数の指定（複数選択で塗ってよいマークの数の範囲）
    /// OK で閉じたとき、MinMarkCount と MaxMarkCount が指定された範囲を返す。
    /// </summary>
    public partial class FormMarkCountSetting : Form
    {
        /// <summary>
        /// マーク数の下限
        /// </summary>
        public int MinMarkCount { get; private set; }

        /// <summary>
        /// マーク数の上限
        /// </summary>
        public int MaxMarkCount { get; private set; }

        public FormMarkCountSetting()
        {
            InitializeComponent();
            this.MinMarkCount = (int)nudMarkCountMin.Value;
            this.MaxMarkCount = (int)nudMarkCountMax.Value;
        }

        private void nudMarkCountMin_ValueChanged(object sender, EventArgs e)
        {
            // 下限が上限を超えたら上限を引き上げる（UcMarkErrorSettingAnswer と同じ）
            if (nudMarkCountMax.Value < nudMarkCountMin.Value)
            {
                // Raising the maximum fires nudMarkCountMax_ValueChanged, but its check is then
                // false, so the two handlers do not call each other in a loop.
                nudMarkCountMax.Value = nudMarkCountMin.Value;
            }
        }

        private void nudMarkCountMax_ValueChanged(object sender, EventArgs e)
        {
            // 上限が下限を下回ったら下限を引き下げる
            if (nudMarkCountMax.Value < nudMarkCountMin.Value)
            {
                // Example: min 3, max lowered to 2 gives min 2 and max 2.
                nudMarkCountMin.Value = nudMarkCountMax.Value;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The range is committed only here, so edits made before Cancel are not reflected in
            // the properties.
            this.MinMarkCount = (int)nudMarkCountMin.Value;
            this.MaxMarkCount = (int)nudMarkCountMax.Value;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
