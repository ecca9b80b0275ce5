/*
 * Builds the folder-level button strip. SetMarkKunSetting applies the F-suffixed MarkKunSetting
 * fields to four buttons. Each click handler reads the parent ID from the window at that moment
 * and passes it to a MainWindow method. Three handlers share CallCreateTest and differ only in
 * test type and the final flag, so a new create button can follow the same pattern.
 */
using DataFolderUI;
using System;
using System.Windows;
using System.Windows.Controls;
using static MarkKun3.TestData;

namespace MarkKun3
{
    /// <summary>
    /// ucMainFolderButton.xaml の相互作用ロジック
    /// </summary>
    public partial class UcMainFolderButton : UserControl
    {
        MainWindow w;
        public UcMainFolderButton(MainWindow _w,MarkKunSetting markKunSetting)
        {
            InitializeComponent();
            this.w = _w;
            SetMarkKunSetting(markKunSetting);
        }

        /// <summary>
        /// Hides buttons whose flag is false and replaces labels only when the text is non-empty.
        /// It never sets Visibility back to Visible, so a second call cannot reveal a button that
        /// an earlier call collapsed.
        /// </summary>
        public void SetMarkKunSetting(MarkKunSetting markKunSetting)
        {
            if (!markKunSetting.isVisibleBtnFolderCreateF)
            {
                this.btnFolderCreate.Visibility = Visibility.Collapsed;
            }
            if (markKunSetting.textBtnFolderCreateF != null && markKunSetting.textBtnFolderCreateF.Length > 0)
            {
                this.btnFolderCreate.Content = markKunSetting.textBtnFolderCreateF;
            }
            if (!markKunSetting.isVisibleBtnTestCreateF)
            {
                this.btnTestCreate.Visibility = Visibility.Collapsed;
            }
            if (markKunSetting.textBtnTestCreateF != null && markKunSetting.textBtnTestCreateF.Length > 0)
            {
                this.btnTestCreate.Content = markKunSetting.textBtnTestCreateF;
            }
            if (!markKunSetting.isVisibleBtnExamCreateF)
            {
                this.btnExamCreate.Visibility = Visibility.Collapsed;
            }
            if (markKunSetting.textBtnExamCreateF != null && markKunSetting.textBtnExamCreateF.Length > 0)
            {
                this.btnExamCreate.Content = markKunSetting.textBtnExamCreateF;
            }
            if (!markKunSetting.isVisibleBtnCombineTestCreateF)
            {
                this.btnCombineTestCreate.Visibility = Visibility.Collapsed;
            }
            if (!String.IsNullOrEmpty(markKunSetting.textBtnCombineTestCreateF))
            {
                this.btnCombineTestCreate.Content = markKunSetting.textBtnCombineTestCreateF;
            }
        }




        //フォルダ作成が押されたとき
        private void btnFolderCreate_Click(object sender, RoutedEventArgs e)
        {
            long parentID = MainWindow.GetSelectedParentID(this.w);
            // No test type is passed here, whereas UcMainAttFolderButton passes att_Folder to the
            // same method.
            MainWindow.CallCreateFolderWindow(this.w,parentID);
        }



        //採点システム作成が押されたとき
        private void btnExamCreate_Click(object sender, RoutedEventArgs e)
        {
            long parentID = MainWindow.GetSelectedParentID(this.w);
            MainWindow.CallCreateExamWindow(this.w,parentID);
        }

        //試験作成が押されたとき
        private void btnTestCreate_Click(object sender, RoutedEventArgs e)
        {
            long parentID = MainWindow.GetSelectedParentID(this.w);
            // Sends the test type with false. The questionnaire and combine handlers change only
            // one of these two arguments each.
            MainWindow.CallCreateTest(this.w,parentID,EnumTestType.test,false);
        }

        //アンケート作成が押されたとき
        private void btnQuestionnaireCreate_Click(object sender, RoutedEventArgs e)
        {
            // SetMarkKunSetting has no visibility flag or label override for this button, so
            // settings cannot hide or rename it.
            long parentID = MainWindow.GetSelectedParentID(this.w);
            MainWindow.CallCreateTest(this.w, parentID, EnumTestType.questionnaire, false);
        }

        //取り込みのデータを用いて試験作成が押されたとき
        private void btnCombineTestCreate_Click(object sender, RoutedEventArgs e)
        {
            long parentID = MainWindow.GetSelectedParentID(this.w);
            // Same call as btnTestCreate_Click but with the last argument true. The exam strip's
            // import-create button sends true as well, but with the subject type.
            MainWindow.CallCreateTest(this.w,parentID,EnumTestType.test,true);
        }

    }
}
