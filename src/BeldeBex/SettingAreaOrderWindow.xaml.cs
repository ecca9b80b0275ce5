/*
 * Dialog that lets the user pick one of four answer-area orders for each of two settings, Portrait
 * and Landscape, and saves both to the application settings on Apply. The caller passes in the
 * current orders. Window_Loaded checks the matching toggle buttons. Each Checked handler unchecks
 * its three siblings and writes its order into the public field, and the Unchecked handlers keep a
 * group from ending with nothing checked, so each group acts like a radio group. Apply stores both
 * orders as ints, saves the settings, sets isChanged when either order differs from the values
 * passed in, and closes; Cancel only closes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using IO = System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using Control = System.Windows.Controls.Control;
using Point = System.Windows.Point;
using Window = System.Windows.Window;

namespace BeldeBex
{
    /// <summary>
    /// SettingAreaOrderWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingAreaOrderWindow : Window
    {
        /// <summary>
        /// 自動認識時の解答欄順序（横書き抽出設定）
        /// </summary>
        public settingAreaOrder AreaOrder_Portrait;

        /// <summary>
        /// 自動認識時の解答欄順序（縦書き抽出設定）
        /// </summary>
        public settingAreaOrder AreaOrder_Landscape;

        /// <summary>
        /// 自動認識時の解答欄順序（横書き抽出設定）
        /// 変更有無判定用
        /// </summary>
        settingAreaOrder tmpAreaOrder_Portrait;

        /// <summary>
        /// 自動認識時の解答欄順序（縦書き抽出設定）
        /// 変更有無判定用
        /// </summary>
        settingAreaOrder tmpAreaOrder_Landscape;

        /// <summary>
        /// 設定変更判定
        /// </summary>
        public bool isChanged = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="areaOrder_Portrait">自動認識時の解答欄順序（横書き抽出設定）</param>
        /// <param name="areaOrder_Landscape">自動認識時の解答欄順序（縦書き抽出設定）</param>
        /// <param name="isDigiRakuQuestionnaire">ビューワー起動フラグ（true：Digi楽、false:Digi添）</param>
        public SettingAreaOrderWindow(settingAreaOrder areaOrder_Portrait, settingAreaOrder areaOrder_Landscape, bool isDigiRakuQuestionnaire)
        {
            InitializeComponent();

            // The incoming orders are kept here as the baseline that btnApply_Click compares
            // against to decide isChanged; the Checked handlers only ever overwrite the public
            // fields, never these.
            tmpAreaOrder_Portrait = areaOrder_Portrait;
            tmpAreaOrder_Landscape = areaOrder_Landscape;

            // The public fields start equal to the baseline and are overwritten as soon as a
            // button is toggled, so after Cancel they may already hold a choice that was never
            // saved; they count as applied only when the dialog returned true.
            AreaOrder_Portrait = areaOrder_Portrait;
            AreaOrder_Landscape = areaOrder_Landscape;

            // The flag changes only the window title; both settings groups behave the same either
            // way.
            if (isDigiRakuQuestionnaire)
            {
                this.Title = "記述解答欄自動認識設定";
            }
            else
            {
                this.Title = "添削解答欄自動認識設定";
            }
        }

        /// <summary>
        /// ウィンドウロード後処理
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Checking a button here raises its Checked handler, which unchecks the other three
            // and writes the same order back into AreaOrder_Portrait, so the field keeps its
            // value. If the value matches none of the four cases, no Portrait button starts
            // checked.
            switch (AreaOrder_Portrait)
            {
                case settingAreaOrder.HorizontalLeftToRight:
                    this.tbtnHorizontalLeftToRight_Portrait.IsChecked = true;
                    break;
                case settingAreaOrder.HorizontalRightToLeft:
                    this.tbtnHorizontalRightToLeft_Portrait.IsChecked = true;
                    break;
                case settingAreaOrder.VerticalLeftToRight:
                    this.tbtnVerticalLeftToRight_Portrait.IsChecked = true;
                    break;
                case settingAreaOrder.VerticalRightToLeft:
                    this.tbtnVerticalRightToLeft_Portrait.IsChecked = true;
                    break;
            }

            // Same as above for the Landscape group, which is set independently of the Portrait
            // group.
            switch (AreaOrder_Landscape)
            {
                case settingAreaOrder.HorizontalLeftToRight:
                    this.tbtnHorizontalLeftToRight_Landscape.IsChecked = true;
                    break;
                case settingAreaOrder.HorizontalRightToLeft:
                    this.tbtnHorizontalRightToLeft_Landscape.IsChecked = true;
                    break;
                case settingAreaOrder.VerticalLeftToRight:
                    this.tbtnVerticalLeftToRight_Landscape.IsChecked = true;
                    break;
                case settingAreaOrder.VerticalRightToLeft:
                    this.tbtnVerticalRightToLeft_Landscape.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// トグルボタン（解答欄の順番 横書き設定）の未チェック時、チェック状態に戻す
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void ToggleButton_Portrait_Unchecked(object sender, RoutedEventArgs e)
        {
            // Runs whenever a Portrait button loses its check, including when a Checked handler
            // clears the siblings; then the newly checked button is still true, so nothing
            // happens. Only when the user clicks the already-checked button, leaving all four
            // false, is that button re-checked, so once one button is checked the group cannot
            // return to none.
            if (tbtnHorizontalLeftToRight_Portrait.IsChecked == false && tbtnHorizontalRightToLeft_Portrait.IsChecked == false &&
                tbtnVerticalLeftToRight_Portrait.IsChecked == false && tbtnVerticalRightToLeft_Portrait.IsChecked == false)
            {
                // The sender is the button that was just unchecked; setting it back to true raises
                // its Checked handler again, which records the same order.
                var toggleButton = (System.Windows.Controls.Primitives.ToggleButton)sender;
                toggleButton.IsChecked = true;
            }
        }

        /// <summary>
        /// トグルボタン（解答欄の順番 縦書き設定）の未チェック時、チェック状態に戻す
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void ToggleButton_Landscape_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same rule for the Landscape group, tested against its own four buttons only.
            if (tbtnHorizontalLeftToRight_Landscape.IsChecked == false && tbtnHorizontalRightToLeft_Landscape.IsChecked == false &&
                tbtnVerticalLeftToRight_Landscape.IsChecked == false && tbtnVerticalRightToLeft_Landscape.IsChecked == false)
            {
                var toggleButton = (System.Windows.Controls.Primitives.ToggleButton)sender;
                toggleButton.IsChecked = true;
            }
        }

        /// <summary>
        /// 一つのトグルボタン（横書き設定）がチェックされた時、他のトグルボタンのチェックを外す
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void tbtnHorizontalLeftToRight_Portrait_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks let this run even if a sibling field is not yet assigned, for
            // example when a Checked event fires while InitializeComponent is still connecting the
            // buttons. Unchecking each sibling raises its Unchecked handler, which does nothing
            // because this button is already checked.
            if (tbtnHorizontalRightToLeft_Portrait != null) tbtnHorizontalRightToLeft_Portrait.IsChecked = false;
            if (tbtnVerticalLeftToRight_Portrait != null) tbtnVerticalLeftToRight_Portrait.IsChecked = false;
            if (tbtnVerticalRightToLeft_Portrait != null) tbtnVerticalRightToLeft_Portrait.IsChecked = false;

            // The chosen order is recorded at once, not on Apply; btnApply_Click reads this field.
            AreaOrder_Portrait = settingAreaOrder.HorizontalLeftToRight;
        }

        /// <summary>
        /// 一つのトグルボタン（横書き設定）がチェックされた時、他のトグルボタンのチェックを外す
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void tbtnHorizontalRightToLeft_Portrait_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern as the HorizontalLeftToRight handler: clear the other three Portrait
            // buttons, then record this order.
            if (tbtnHorizontalLeftToRight_Portrait != null) tbtnHorizontalLeftToRight_Portrait.IsChecked = false;
            if (tbtnVerticalLeftToRight_Portrait != null) tbtnVerticalLeftToRight_Portrait.IsChecked = false;
            if (tbtnVerticalRightToLeft_Portrait != null) tbtnVerticalRightToLeft_Portrait.IsChecked = false;

            AreaOrder_Portrait = settingAreaOrder.HorizontalRightToLeft;
        }

        /// <summary>
        /// 一つのトグルボタン（横書き設定）がチェックされた時、他のトグルボタンのチェックを外す
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void tbtnVerticalLeftToRight_Portrait_Checked(object sender, RoutedEventArgs e)
        {
            if (tbtnHorizontalLeftToRight_Portrait != null) tbtnHorizontalLeftToRight_Portrait.IsChecked = false;
            if (tbtnHorizontalRightToLeft_Portrait != null) tbtnHorizontalRightToLeft_Portrait.IsChecked = false;
            if (tbtnVerticalRightToLeft_Portrait != null) tbtnVerticalRightToLeft_Portrait.IsChecked = false;

            AreaOrder_Portrait = settingAreaOrder.VerticalLeftToRight;
        }

        /// <summary>
        /// 一つのトグルボタン（横書き設定）がチェックされた時、他のトグルボタンのチェックを外す
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void tbtnVerticalRightToLeft_Portrait_Checked(object sender, RoutedEventArgs e)
        {
            if (tbtnHorizontalLeftToRight_Portrait != null) tbtnHorizontalLeftToRight_Portrait.IsChecked = false;
            if (tbtnHorizontalRightToLeft_Portrait != null) tbtnHorizontalRightToLeft_Portrait.IsChecked = false;
            if (tbtnVerticalLeftToRight_Portrait != null) tbtnVerticalLeftToRight_Portrait.IsChecked = false;

            AreaOrder_Portrait = settingAreaOrder.VerticalRightToLeft;
        }

        /// <summary>
        /// 一つのトグルボタン（縦書き設定）がチェックされた時、他のトグルボタンのチェックを外す
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void tbtnHorizontalLeftToRight_Landscape_Checked(object sender, RoutedEventArgs e)
        {
            // Landscape counterpart of the Portrait handlers: it clears only Landscape buttons and
            // writes only AreaOrder_Landscape, so the two groups never affect each other.
            if (tbtnHorizontalRightToLeft_Landscape != null) tbtnHorizontalRightToLeft_Landscape.IsChecked = false;
            if (tbtnVerticalLeftToRight_Landscape != null) tbtnVerticalLeftToRight_Landscape.IsChecked = false;
            if (tbtnVerticalRightToLeft_Landscape != null) tbtnVerticalRightToLeft_Landscape.IsChecked = false;

            AreaOrder_Landscape = settingAreaOrder.HorizontalLeftToRight;
        }

        /// <summary>
        /// 一つのトグルボタン（縦書き設定）がチェックされた時、他のトグルボタンのチェックを外す
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void tbtnHorizontalRightToLeft_Landscape_Checked(object sender, RoutedEventArgs e)
        {
            if (tbtnHorizontalLeftToRight_Landscape != null) tbtnHorizontalLeftToRight_Landscape.IsChecked = false;
            if (tbtnVerticalLeftToRight_Landscape != null) tbtnVerticalLeftToRight_Landscape.IsChecked = false;
            if (tbtnVerticalRightToLeft_Landscape != null) tbtnVerticalRightToLeft_Landscape.IsChecked = false;

            AreaOrder_Landscape = settingAreaOrder.HorizontalRightToLeft;
        }

        /// <summary>
        /// 一つのトグルボタン（縦書き設定）がチェックされた時、他のトグルボタンのチェックを外す
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void tbtnVerticalLeftToRight_Landscape_Checked(object sender, RoutedEventArgs e)
        {
            if (tbtnHorizontalLeftToRight_Landscape != null) tbtnHorizontalLeftToRight_Landscape.IsChecked = false;
            if (tbtnHorizontalRightToLeft_Landscape != null) tbtnHorizontalRightToLeft_Landscape.IsChecked = false;
            if (tbtnVerticalRightToLeft_Landscape != null) tbtnVerticalRightToLeft_Landscape.IsChecked = false;

            AreaOrder_Landscape = settingAreaOrder.VerticalLeftToRight;
        }

        /// <summary>
        /// 一つのトグルボタン（縦書き設定）がチェックされた時、他のトグルボタンのチェックを外す
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void tbtnVerticalRightToLeft_Landscape_Checked(object sender, RoutedEventArgs e)
        {
            if (tbtnHorizontalLeftToRight_Landscape != null) tbtnHorizontalLeftToRight_Landscape.IsChecked = false;
            if (tbtnHorizontalRightToLeft_Landscape != null) tbtnHorizontalRightToLeft_Landscape.IsChecked = false;
            if (tbtnVerticalLeftToRight_Landscape != null) tbtnVerticalLeftToRight_Landscape.IsChecked = false;

            AreaOrder_Landscape = settingAreaOrder.VerticalRightToLeft;
        }

        /// <summary>
        /// ウィンドウ終了時処理
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // This handler leaves e.Cancel unset, so it does not stop the window from closing,
            // whether by Apply, Cancel or the title bar.
            return;
        }
        /// <summary>
        /// 適用ボタン押下時処理
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true to the caller; WPF throws if the
            // window was not opened with ShowDialog.
            this.DialogResult = true;

            // Each enum is stored as its int value, the second under the key AreaOrder_LandScape,
            // and Save persists both even when neither order changed.
            Properties.Settings.Default.AreaOrder_Portrait = (int)this.AreaOrder_Portrait;
            Properties.Settings.Default.AreaOrder_LandScape = (int)this.AreaOrder_Landscape;
            Properties.Settings.Default.Save();

            // isChanged is set only here and only when at least one order differs from the value
            // passed to the constructor, e.g. Portrait passed as HorizontalLeftToRight and applied
            // as VerticalRightToLeft gives true; re-selecting the original order leaves it false.
            if (tmpAreaOrder_Portrait != this.AreaOrder_Portrait || tmpAreaOrder_Landscape != this.AreaOrder_Landscape)
            {
                isChanged = true;
            }
            // Close comes after the settings and isChanged are written, so the caller sees both
            // once ShowDialog returns.
            this.Close();
        }

        /// <summary>
        /// キャンセルボタン押下時処理
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false and saves
            // nothing; isChanged stays false, though the public order fields may already reflect
            // toggles made before cancelling.
            this.Close();
        }
    }
}
