/*
 * Builds the button strip shown for an exam. Each button's visibility and label come from the
 * E-suffixed MarkKunSetting fields, and each click hands off to a static MainWindow method with
 * the owning window. The constructor stores the window before applying settings. Handlers read the
 * parent ID at click time, so they follow the window's current state rather than a cached value.
 * The test-create and import-create buttons share one call and differ only in its final flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// ucMainExamButton.xaml の相互作用ロジック
    /// </summary>
    public partial class UcMainExamButton : UserControl
    {
        /// <summary>
        /// Protected so derived classes, including any override of btnOutput_Click, can pass the
        /// same window to MainWindow.
        /// </summary>
        protected MainWindow w;
        public UcMainExamButton(MainWindow _w,MarkKunSetting markKunSetting)
        {
            InitializeComponent();
            this.w = _w;
            SetMarkKunSetting(markKunSetting);
        }

        /// <summary>
        /// Can be called again after construction, but it only collapses buttons and sets text. A
        /// true flag leaves an already collapsed button collapsed. A null or empty label keeps
        /// whatever Content the button already has, either the XAML text or an earlier label.
        /// </summary>
        public void SetMarkKunSetting(MarkKunSetting markKunSetting)
        {
            if (!markKunSetting.isVisibleBtnNameListE)
            {
                this.btnNameList.Visibility = Visibility.Collapsed;
            }
            if (markKunSetting.textBtnNameListE != null && markKunSetting.textBtnNameListE.Length > 0)
            {
                this.btnNameList.Content = markKunSetting.textBtnNameListE;
            }
            if (!markKunSetting.isVisibleBtnTestCreateE)
            {
                this.btnTestCreate.Visibility = Visibility.Collapsed;
            }
            if (markKunSetting.textBtnTestCreateE != null && markKunSetting.textBtnTestCreateE.Length > 0)
            {
                this.btnTestCreate.Content = markKunSetting.textBtnTestCreateE;
            }
            if (!markKunSetting.isVisibleBtnOutputE)
            {
                this.btnOutput.Visibility = Visibility.Collapsed;
            }
            if (markKunSetting.textBtnOutputE != null && markKunSetting.textBtnOutputE.Length > 0)
            {
                this.btnOutput.Content = markKunSetting.textBtnOutputE;
            }
            if (!markKunSetting.isVisibleBtnReadMultiSheetE)
            {
                this.btnReadMultiSheet.Visibility = Visibility.Collapsed;
            }
            if (markKunSetting.textBtnReadMultiSheetE != null && markKunSetting.textBtnReadMultiSheetE.Length > 0)
            {
                this.btnReadMultiSheet.Content = markKunSetting.textBtnReadMultiSheetE;
            }
            if (!markKunSetting.isVisibleBtnReadDataSortE)
            {
                this.btnReadDataSort.Visibility = Visibility.Collapsed;
            }
            if (markKunSetting.textBtnReadDataSortE != null && markKunSetting.textBtnReadDataSortE.Length > 0)
            {
                this.btnReadDataSort.Content = markKunSetting.textBtnReadDataSortE;
            }
            if (!markKunSetting.isVisibleBtnCombineTestCreateE)
            {
                this.btnImportDataTestCreate.Visibility = Visibility.Collapsed;
            }
            // String.IsNullOrEmpty performs the same test as the null-and-length checks above.
            if (!String.IsNullOrEmpty(markKunSetting.textBtnCombineTestCreateE))
            {
                this.btnImportDataTestCreate.Content = markKunSetting.textBtnCombineTestCreateE;
            }
        }


        //受験者リスト作成のボタンが押されたとき
        private void btnNameList_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallNamelistWindow(this.w);
        }


        //読み込むボタンが押されたとき
        private void btnTestCreate_Click(object sender, RoutedEventArgs e)
        {
            long parentID = MainWindow.GetSelectedParentID(this.w);
            // This false and the true in btnImportDataTestCreate_Click are the only difference
            // between the two create paths; both use the subject test type.
            MainWindow.CallCreateTest(this.w, parentID, TestData.EnumTestType.subject, false);
        }


        //教科合算のボタンが押されたとき
        private void btnExamType_Click(object sender, RoutedEventArgs e)
        {

        }



        //取り込みのボタンが押されたとき
        virtual protected void btnOutput_Click(object sender, RoutedEventArgs e)
        {
            // Virtual so a derived strip can replace the output action while keeping the
            // visibility and label handling.
            MainWindow.CallOutputWindow(this.w);
        }




        //複数シートをまとめて読み込む　ボタンが押されたとき
        private void btnReadMultiSheet_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ReadMultiSheet(this.w, true);
        }





        //並べ替えて取り込み ボタンが押されたとき
        private void btnReadDataSort_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ReadDataSort(this.w);
        }



        //取り込みデータから試験作成 ボタンが押されたとき
        private void btnImportDataTestCreate_Click(object sender, RoutedEventArgs e)
        {
            long parentID = MainWindow.GetSelectedParentID(this.w);
            MainWindow.CallCreateTest(this.w, parentID, TestData.EnumTestType.subject, true);
        }






    }
}
