/*
 * Dialog that asks for a rotation and the page or pages it applies to. OK stores both choices in
 * the public fields, sets DialogResult to true and closes; Cancel sets it to false and closes,
 * leaving the fields as they were.
 */
using static Definition.Enums;
using System.Windows;

namespace DigiRakuUI
{
    /// <summary>
    /// WindowFramLessSheetRotation.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowFramLessSheetRotation
    {
        /// <summary>
        /// 枠なし原稿用紙の回転
        /// </summary>
        public RotateEnum RotateEnum;

        /// <summary>
        /// 枠無し原稿用紙 あるページ
        /// </summary>
        public FrameLessSheetWherePage FrameLessSheetWherePage;

        public WindowFramLessSheetRotation()
        {
            InitializeComponent();
        }
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            //OKボタンを押して閉じる」
            DialogResult = true;

            // IsChecked is a nullable bool, so it is compared to true. If no button is checked,
            // RotateEnum keeps its earlier or default value.
            if (rbtn90.IsChecked == true)
            {
                RotateEnum = RotateEnum.Right90;
            }
            else if (rbtn180.IsChecked == true)
            {
                RotateEnum = RotateEnum.Right180;

            }
            else if (rbtn270.IsChecked == true)
            {
                RotateEnum = RotateEnum.Right270;
            }

            // Both boxes checked gives allPage. With neither box checked, FrameLessSheetWherePage
            // is left unchanged.
            if (cbxOnePage.IsChecked == true && cbxTwoPage.IsChecked == false)
            {
                FrameLessSheetWherePage = Definition.Enums.FrameLessSheetWherePage.onePage;
            }
            else if (cbxOnePage.IsChecked == false && cbxTwoPage.IsChecked == true)
            {
                FrameLessSheetWherePage = Definition.Enums.FrameLessSheetWherePage.twoPage;
            }
            else if (cbxOnePage.IsChecked == true && cbxTwoPage.IsChecked == true)
            {
                FrameLessSheetWherePage = Definition.Enums.FrameLessSheetWherePage.allPage;
            }

            //閉じる
            this.Close();
        }

        /// <summary>
        /// Cancel does not touch RotateEnum or FrameLessSheetWherePage.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            //Cancelボタンを押して閉じる」
            this.DialogResult = false;

            //閉じる
            this.Close();

        }
    }
}
