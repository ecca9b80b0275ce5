/*
 * Builds a button strip that hides its folder and year buttons according to two MarkKunSetting
 * flags read once at construction. Each click calls MainWindow with the window and the parent ID
 * read at click time.
 */
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// ucMainAttFolderButton.xaml の相互作用ロジック
    /// </summary>
    public partial class UcMainAttFolderButton : UserControl
    {
        MainWindow w;
        /// <summary>
        /// Settings are read only here, so later changes do not affect this instance. btnYearCreate
        /// is tied to the test-create flag rather than a flag of its own.
        /// </summary>
        public UcMainAttFolderButton(MainWindow _w,MarkKunSetting markKunSetting)
        {
            InitializeComponent();
            this.w = _w;
            if (!markKunSetting.isVisibleBtnFolderCreateF){
                this.btnFolderCreate.Visibility = Visibility.Collapsed;}
            if (!markKunSetting.isVisibleBtnTestCreateF){
                this.btnYearCreate.Visibility = Visibility.Collapsed;}

        }


        //フォルダ作成が押されたとき
        private void btnFolderCreate_Click(object sender, RoutedEventArgs e)
        {
            long parentID = MainWindow.GetSelectedParentID(this.w);
            // Passes att_Folder as the type, whereas UcMainFolderButton calls the same method
            // without one.
            MainWindow.CallCreateFolderWindow(this.w, parentID, TestData.EnumTestType.att_Folder);
        }



        //試験作成が押されたとき
        private void btnYearCreate_Click(object sender, RoutedEventArgs e)
        {
            long parentID = MainWindow.GetSelectedParentID(this.w);
            MainWindow.CallCreateYearindow(this.w, parentID);
        }



    }
}
