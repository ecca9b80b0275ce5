/*
 * Filter control for attendance conditions: a percentage, an absence count, a "以下"/"以上" choice and
 * a period type. The constructor fills the numeric inputs and builds both item lists, and stores
 * the two combo indexes. UserControl_Loaded binds the lists and then applies those indexes.
 */
using Core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AttendanceOutputUI
{
    /// <summary>UcAttendanceFillter.xaml の相互作用ロジック</summary>
    public partial class UcAttendanceFillter : UserControl
    {

        #region member
        private List<string> pointNumList;  //以下また以上プルダウンリスト
        private List<string> fillterTypeList;  //フィルタータイププルダウンリスト

        private string[] propertyKeyNameArray;

        #region デザイン保持（クリアしてもデザインはそのままにしておく）
        /// <summary>
        /// For pointNumList, index 0 is "以下" and 1 is "以上"; for fillterTypeList, indexes 0 to 2 are
        /// 全体, 30日間 and 60日間.
        /// </summary>
        private int mem_AttendanceFillterIndex;
        private int mem_FillterTypeIndex;
        #endregion
        #endregion

        #region public
        public UcAttendanceFillter(
            string[] PropertyKeyNameArray,
            int AttendancePercentValue,
            int AbsenceCountValue,
            int AttendancePointNumFillterIndex,
            int FillterTypeIndex = 0
            )
        {
            InitializeComponent();

            propertyKeyNameArray = PropertyKeyNameArray;

            setPointNumList();
            setFillterTypeList();

            nudAbsenceCount.Value = AbsenceCountValue;
            nudAttendancePercent.Value = AttendancePercentValue;
            mem_AttendanceFillterIndex = AttendancePointNumFillterIndex;
            mem_FillterTypeIndex = FillterTypeIndex;
        }
        #endregion


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cmbPointNum.ItemsSource = pointNumList;
            cmbPointNum.SelectedIndex = mem_AttendanceFillterIndex;

            cmbFillterType.ItemsSource = fillterTypeList;
            cmbFillterType.SelectedIndex = mem_FillterTypeIndex;
        }

        private void setPointNumList()
        {
            pointNumList = new List<string>();
            pointNumList.Add("以下");
            pointNumList.Add("以上");
        }

        /// <summary>
        /// Period choices in index order; FillterTypeIndex defaults to 0, which selects "全体".
        /// </summary>
        private void setFillterTypeList()
        {
            fillterTypeList = new List<string>();
            fillterTypeList.Add("全体");
            fillterTypeList.Add("30日間");
            fillterTypeList.Add("60日間");
        }
    }
}
