using System.Windows;
using System.Windows.Media;

namespace DigiRakuBL
{
    /// <summary>
    /// 枠なし用紙の画面処理（一覧上の位置から行・セルを探す）
    /// </summary>
    public class FrameLessSheetBL
    {
        /// <summary>
        /// 指定位置にある要素から、ビジュアルツリーを親へたどって最初に見つかる T を返す。見つからなければ null。
        /// </summary>
        /// <param name="reference">位置の基準となる要素（DataGrid など）</param>
        /// <param name="point">reference 上の位置</param>
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            while (element != null)
            {
                if (element is T)
                {
                    return (T)element;
                }
                // Visual でない要素（文字列の Run など）は論理ツリーの親へ
                element = (element is Visual) ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }
    }
}
