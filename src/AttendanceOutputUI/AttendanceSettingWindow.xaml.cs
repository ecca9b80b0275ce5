using System.Data;
using System.Windows;
using System.Windows.Controls;
using Core;

namespace AttendanceSettingUI
{
    /// <summary>
    /// 出欠状況ごとの表示記号・点数・出力記号・色の設定画面。
    /// 渡された設定の DataTable は「適用」で書き換わる（キャンセルでは変わらない）。
    /// </summary>
    public partial class AttendanceSettingWindow : Window
    {
        /// <summary>
        /// 「すべての科目に反映する」が選ばれたか（適用時）
        /// </summary>
        public bool updateAllSubjectFlag = false;

        private DataTable settingDt;
        private DataTable editingDt;

        /// <param name="attendanceSettingDt">attendanceSymbolControler の出欠設定の表</param>
        /// <param name="updateAllSubjectVisibility">「すべての科目に反映する」の表示</param>
        public AttendanceSettingWindow(DataTable attendanceSettingDt, Visibility updateAllSubjectVisibility)
        {
            InitializeComponent();
            settingDt = attendanceSettingDt;
            // Edits go to this copy so that Cancel leaves settingDt untouched. settingDt changes
            // only when Apply copies the values back.
            editingDt = attendanceSettingDt.Copy();
            cbxUpdateAllSubject.Visibility = updateAllSubjectVisibility;
            dgAttendanceSetting.DataContext = editingDt;
        }

        private void dgAttendanceSetting_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // 行を識別する列は表示せず、出欠状況は変更させない
            if (e.PropertyName == attendanceSymbolControler.col_baceID || e.PropertyName == attendanceSymbolControler.col_dataUnitID)
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
            else if (e.PropertyName == attendanceSymbolControler.col_AttendanceState)
            {
                e.Column.IsReadOnly = true;
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Commits a cell still being edited, so its value is in editingDt before the copy
            // below.
            dgAttendanceSetting.CommitEdit(DataGridEditingUnit.Row, true);

            for (int rowIndex = 0; rowIndex < editingDt.Rows.Count; rowIndex++)
            {
                foreach (DataColumn column in editingDt.Columns)
                {
                    // Values are written into the existing rows by row position and column name,
                    // so settingDt must still have the same rows in the same order as when it was
                    // copied.
                    settingDt.Rows[rowIndex][column.ColumnName] = editingDt.Rows[rowIndex][column];
                }
            }
            // Set only on Apply. After Cancel it keeps its previous value.
            updateAllSubjectFlag = cbxUpdateAllSubject.IsChecked == true;

            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
