/*
 * An Image that zooms around the mouse pointer on Ctrl plus wheel, appending a ScaleTransform at
 * the pointer each time.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

namespace QuestionSettingUI
{
    /// <summary>
    /// ズーム可能なイメージ
    /// </summary>
    public class ZoomImage : Image
    {
        /// <summary>
        /// Transforms are never removed, so zoom compounds; two steps in give 1.1 × 1.1 = 1.21.
        /// </summary>
        TransformGroup _transformGroup = new TransformGroup();

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // コントロールを押している場合
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // are we zooming in or out?
                ChangeScale(e.GetPosition(this), e.Delta);
            }
            // Called in every case, so wheel handling continues without Ctrl too.
            base.OnMouseWheel(e);
        }

        private void ChangeScale(Point center, int delta)
        {
            // Only the sign of delta counts, so one notch of any size scales by 1.1, or by 1/1.1 ≈
            // 0.909 when scrolling back.
            var ratio = 0 < delta ? 1.1 : 1 / 1.1;

            _transformGroup.Children.Add(new ScaleTransform(ratio, ratio, center.X, center.Y));
            this.RenderTransform = _transformGroup;
        }

        public ZoomImage()
        {

        }
    }
}
