//
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DigiRakuCore;
using System.Windows.Ink;
using Core;
using DigiRakuBL;

namespace DigiRakuIF
{
    /// <summary>
    /// Gives the frameless-sheet screen two helpers: locating an element at a point through
    /// FrameLessSheetBL, and searching the visual tree below an element.
    /// </summary>
    public static class FrameLessSheetIF
    {
        /// <summary>
        /// Casts sender to UIElement before forwarding, so a sender of any other type throws
        /// InvalidCastException here rather than inside FrameLessSheetBL.
        /// </summary>
        public static T TryFindFromPoint<T>(object sender, Point point) where T : DependencyObject
        {
            return FrameLessSheetBL.TryFindFromPoint<T>((UIElement)sender, point);
        }

        /// <summary>
        /// Depth-first search below dependencyObject, which is never tested itself; each child is
        /// checked before its own children, so for Border &gt; Grid &gt; ScrollViewer,
        /// FindDescendant&lt;ScrollViewer&gt; on the Border finds it while recursing into the Grid.
        /// </summary>
        public static T FindDescendant<T>(this DependencyObject dependencyObject) where T : DependencyObject
        {
            // A null start yields null rather than letting VisualTreeHelper.GetChildrenCount throw
            // ArgumentNullException.
            if (dependencyObject == null) { return default(T); }

            int count = VisualTreeHelper.GetChildrenCount(dependencyObject);

            for (int i = 0; i < count; i++)
            {
                DependencyObject descendant = VisualTreeHelper.GetChild(dependencyObject, i);

                T result = descendant as T ?? FindDescendant<T>(descendant);

                if (result != null)
                    return result;
            }

            return default(T);
        }

        /// <summary>
        /// Holds only the attached LineSizeForVerticalChange property, whose default is double.NaN;
        /// test for it with double.IsNaN, because NaN compares unequal even to itself.
        /// </summary>
        public class AutoDragScrollingProvider
        {
            public AutoDragScrollingProvider() { }

            /// <summary>
            /// 対象要素の依存関係プロパティ(表示サイズ変更イベント)
            /// </summary>
            public static readonly DependencyProperty LineSizeForVerticalChangeProperty =
            DependencyProperty.RegisterAttached("LineSizeForVerticalChange",
            typeof(double), typeof(AutoDragScrollingProvider), new PropertyMetadata(double.NaN));
        }
    }
}
