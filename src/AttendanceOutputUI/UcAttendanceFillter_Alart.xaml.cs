/*
 * Variant of the attendance filter control that also shows a day count. The constructor fills the
 * percentage and absence count inputs and stores the two combo indexes.
 */
using Core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AttendanceOutputUI
{
    /// <summary>UcAttendanceFillter_Alart.xaml の相互作用ロジック</summary>
    public partial class UcAttendanceFillter_Alart : UserControl
    {

        #region member
        private List<string> pointNumList;  //以下また以上プルダウンリスト
        private List<string> fillterTypeList;  //フィルタータイププルダウンリスト


        #region デザイン保持（クリアしてもデザインはそのままにしておく）
        private int mem_AttendanceFillterIndex;
        private int mem_FillterTypeIndex;
        #endregion
        #endregion

        #region public
        public UcAttendanceFillter_Alart(
            int AttendancePercentValue,
            int AbsenceCountValue,
            int AttendancePointNumFillterIndex,
            int days ,
            int FillterTypeIndex = 0
            )
        {
            InitializeComponent();

            //日数指定（出席率を出す日にち指定）
            if(days > 0)
            {
                // Only a positive value is shown: days of 30 puts 30 in nudDays, while 0 or a
                // negative value hides the number box and shows "指定なし" in tbxDays instead.
                nudDays.Value = days;
            }
            else
            {
                nudDays.Visibility = Visibility.Collapsed;
                tbxDays.Text = "指定なし";
            }


            nudAbsenceCount.Value = AbsenceCountValue;
            nudAttendancePercent.Value = AttendancePercentValue;
            mem_AttendanceFillterIndex = AttendancePointNumFillterIndex;
            mem_FillterTypeIndex = FillterTypeIndex;
        }
        #endregion


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void setPointNumList()
        {
            pointNumList = new List<string>();
            pointNumList.Add("以下");
            pointNumList.Add("以上");
        }

    }
}
