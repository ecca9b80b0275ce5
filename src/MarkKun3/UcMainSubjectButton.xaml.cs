/*
 * A strip of buttons on the main window whose handlers mostly pass the owning MainWindow to its
 * static Call… helpers to open subject, name-list, coursework, attendance and detail windows. The
 * constructor stores the window, then applies the visibility flags from MarkKunSetting. The
 * attendance-alert handler does its own work: it reads thresholds from user config and builds a
 * data set under a loading dialog. It then either reports that nothing matched or opens the filter
 * window.
 */
using CommonWpfUI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    public partial class UcMainSubjectButton : UserControl
    {
        private MainWindow w;

        public UcMainSubjectButton(MainWindow _w, MarkKunSetting markKunSetting)
        {
            InitializeComponent();
            w = _w;
            SetMarkKunSetting(markKunSetting);
        }

        /// <summary>
        /// Only hides buttons whose flag is false and never sets Visibility back to Visible, so a
        /// later call with a flag turned on leaves that button hidden; Hidden keeps its layout
        /// space, so neighbouring buttons do not shift.
        /// </summary>
        public void SetMarkKunSetting(MarkKunSetting markKunSetting)
        {
            if (!markKunSetting.isVisibleBtnNameListE)
            {
                btnNameList.Visibility = Visibility.Hidden;
            }
            if (!markKunSetting.isVisibleBtnTestCreateE)
            {
                btnWorkCreate.Visibility = Visibility.Hidden;
            }
            if (!markKunSetting.isVisibleBtnOutputE)
            {
                btnSubjectDetail.Visibility = Visibility.Hidden;
            }
        }

        private void btnSubjectCreate_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallCreateAttSubjectWindow(w, w.selectDataUnitID_Year);
        }

        private void btnNameList_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallNamelistWindow(w);
        }

        private void btnWorkCreate_Click(object sender, RoutedEventArgs e)
        {
            // The subject ID comes from the main window's current selection, and the work is
            // always created as the att_coursework test type.
            long tmpSelectedSubjectID = MainWindow.GetSelectedSubjectID(w);
            MainWindow.CallCreateWork(w, tmpSelectedSubjectID, TestData.EnumTestType.att_coursework);
        }

        private void btnExamType_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnSubjectDetail_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallAttendanceSubjectDetailWindow(w);
        }


        private void btnAttendanceSetting_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallAttendanceSettingWindow(w);
        }

        private void btnAttendance_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallAttendanceRateWindow(w);
        }

        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            // Defaults apply when a key is missing: 100 percent, 0 absences and filter index 0;
            // the last argument is passed as null.
            int AttendancePercent = Core.ConfigControler.GetUserConfigValue<int>("AttendancePercentValue", 100);
            int tmpAbsentCount = Core.ConfigControler.GetUserConfigValue<int>("AttendanceAbsenceCountValue", 0);
            int fillterIndex = Core.ConfigControler.GetUserConfigValue<int>("AttendanceFillterIndex", 0);
            MainWindow.CallAttendanceStudentDetailWindow(w, AttendancePercent, tmpAbsentCount, fillterIndex, null);
        }

        private void btnAttendaneAlart_Click(object sender, RoutedEventArgs e)
        {
            // The stored value is read as int and widened to double, so config cannot supply a
            // fractional percent; days stays 0 for this call.
            double AttendancePercent = Core.ConfigControler.GetUserConfigValue<int>("AttendanceFillterPercent", 50);
            int tmpAbsentCount = Core.ConfigControler.GetUserConfigValue<int>("AttendanceFillterAbsentCount", 3);
            int days = 0;

            List<string[]> namelistColumnArrayList = null;
            List<List<string>> isKeyColumnsList = null;
            List<List<long>> yearIDsList = null;

            DataSet attendanceFillterDs = null;

            // The delegate fills the captured locals, and the code after the using block reads
            // them, so it depends on the work having run by the time ShowDialog returns.
            using (Core.FormLoadingRing form = new Core.FormLoadingRing(delegate (object sender2, DoWorkEventArgs e2)
            {
                attendanceFillterDs = w.getAttendanceAlartDs_TargetYear(w, AttendancePercent, tmpAbsentCount, days, out namelistColumnArrayList, out isKeyColumnsList, out yearIDsList);
            }, null))
            {
                System.Windows.Point p = w.PointToScreen(new System.Windows.Point(0, 0));
                // Centres the dialog over the window: with p.X 100, Width 800 and a form width of
                // 200, X becomes 100 + 400 - 100 = 400, and Y is worked out the same way.
                form.Location = new System.Drawing.Point((int)(p.X + w.Width / 2 - form.Width / 2), (int)(p.Y + w.Height / 2 - form.Height / 2));

                form.ShowDialog();
            }

            // A data set without tables means no student matched, so an information box titled
            // with the configured application name is shown instead of the filter window.
            if (attendanceFillterDs.Tables.Count == 0)
            {
                System.Windows.MessageBox.Show(
                    "条件に一致する学生は、存在しませんでした。",
                    Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
                return;
            }
            w.callAttendanceFillterWindow(w, days, attendanceFillterDs, tmpAbsentCount, AttendancePercent, namelistColumnArrayList, isKeyColumnsList, yearIDsList);
        }
    }
}
