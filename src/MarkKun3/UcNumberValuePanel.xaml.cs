/*
 * Shows attendance filter inputs for a chosen year and opens the per-student detail view. The
 * constructor stores the caller's defaults, sets ranges and choices, applies the defaults through
 * reset and shows the roster's student count. btnReset restores those same defaults. btnDetail
 * saves the current values to user settings, then passes them with an optional roster filter to
 * MainWindow.CallAttendanceStudentDetailWindow.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Core;
using Definition;

namespace MarkKun3
{
    /// <summary>
    /// 年度を選んだときにメイン画面の年度情報欄に出す、出欠の絞り込みの値の欄。
    /// 欠席回数・出席率（以下／以上）と名簿の項目の値で絞り、生徒別出欠詳細の画面を開く。
    /// 値は開くときにユーザー設定（AttendancePercentValue、AttendanceAbsenceCountValue、AttendanceFillterIndex）に残す。
    /// </summary>
    public partial class UcNumberValuePanel : UserControl
    {
        /// <summary>
        /// The main window, passed straight to CallAttendanceStudentDetailWindow.
        /// </summary>
        private readonly MainWindow w;
        private readonly int defaultPercentValue;
        private readonly int defaultAbsenceCountValue;
        private readonly int defaultFillterIndex;

        /// <param name="namelistBaseParentID">名簿のある最初の子（-1 は名簿なし）</param>
        /// <param name="nlbProperties">名簿の項目（PROPERTYNAME）</param>
        public UcNumberValuePanel(MainWindow w, long namelistBaseParentID, string settingConnectionString, int attendancePercentValue, int attendanceAbsenceCountValue, int attendanceFillterIndex, DataTable nlbProperties)
        {
            InitializeComponent();
            this.w = w;
            this.defaultPercentValue = attendancePercentValue;
            this.defaultAbsenceCountValue = attendanceAbsenceCountValue;
            this.defaultFillterIndex = attendanceFillterIndex;

            nudAttendancePercent.Minimum = 0;
            nudAttendancePercent.Maximum = 100;
            nudAbsenceCount.Minimum = 0;
            // The saved filter index refers to these positions: 0 is "以下" and 1 is "以上".
            cmbPointNum.ItemsSource = new List<string> { "以下", "以上" };
            // The property choices are the PROPERTYNAME values, in table order.
            cmbProperty.ItemsSource = nlbProperties.AsEnumerable()
                .Select(r => r[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString()).ToList();
            reset();

            // Only a positive ID queries the count; -1 (no roster) and 0 both show 0.
            int examineeCount = namelistBaseParentID > 0 ? NamelistEntity.GetExamineeCount(settingConnectionString, namelistBaseParentID, BaseDAO.DBType.SQLite) : 0;
            tbkExamineeCount.Text = "生徒数：" + examineeCount + "人";
        }

        private void reset()
        {
            nudAttendancePercent.Value = defaultPercentValue;
            nudAbsenceCount.Value = defaultAbsenceCountValue;
            cmbPointNum.SelectedIndex = defaultFillterIndex;
            // -1 clears the property choice, which turns the roster filter off after a reset.
            cmbProperty.SelectedIndex = -1;
            tbxPropertyValue.Text = "";
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            reset();
        }

        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            // With no choice selected, the index is saved and passed as 0.
            int fillterIndex = cmbPointNum.SelectedIndex < 0 ? 0 : cmbPointNum.SelectedIndex;
            ConfigControler.SetUserConfigValue("AttendancePercentValue", nudAttendancePercent.Value.ToString());
            ConfigControler.SetUserConfigValue("AttendanceAbsenceCountValue", nudAbsenceCount.Value.ToString());
            ConfigControler.SetUserConfigValue("AttendanceFillterIndex", fillterIndex.ToString());

            // 名簿の項目とその値が入っていれば、その生徒に絞る
            Dictionary<string, string> keyValueFillter = null;
            // The filter needs both a property and a non-blank value; with only one, no filter is
            // passed and the last argument is false. The value is trimmed, so " 3 " becomes "3".
            if (cmbProperty.SelectedItem != null && tbxPropertyValue.Text.Trim().Length > 0)
            {
                keyValueFillter = new Dictionary<string, string> { { cmbProperty.SelectedItem.ToString(), tbxPropertyValue.Text.Trim() } };
            }
            MainWindow.CallAttendanceStudentDetailWindow(w, nudAttendancePercent.Value, nudAbsenceCount.Value, fillterIndex, keyValueFillter, keyValueFillter != null);
        }
    }
}
