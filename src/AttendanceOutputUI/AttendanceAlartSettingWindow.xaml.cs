/*
 * A dialog that loads days, attendance percent and absence count into up-down controls. Apply
 * copies them into the public fields and returns DialogResult true. Cancel closes without setting
 * them, so callers should read the fields only after a true result; otherwise they keep their
 * initial 0.
 */
using System.Windows;
using Core;

namespace AttendanceOutputUI
{
    public partial class AttendanceAlartSettingWindow : Window
    {
        public int AbsentCount = 0 ;
        public int AttendancePercent = 0;
        public int Days = 0;

        public AttendanceAlartSettingWindow(int days, int attendancePercent, int absentCount)
        {
            InitializeComponent();
            this.nudAbsenceCount.Value = absentCount;
            this.nudAttendancePercent.Value = attendancePercent;
            this.nudDays.Value = days;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            AbsentCount = this.nudAbsenceCount.Value;
            AttendancePercent = this.nudAttendancePercent.Value;
            Days = this.nudDays.Value;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
