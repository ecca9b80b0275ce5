using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BeldeBex
{
    /// <summary>
    /// 選択した枠に重ねて表示する飾り(大きさを変える取っ手)のテンプレートを、添付プロパティTemplateで持たせます。
    /// Templateの無い(ClearValueした)枠には取っ手が出ません。
    /// </summary>
    public static class AdornedBy
    {
        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.RegisterAttached("Template", typeof(ControlTemplate), typeof(AdornedBy), new PropertyMetadata(null));

        public static ControlTemplate GetTemplate(DependencyObject element)
        {
            return (ControlTemplate)element.GetValue(TemplateProperty);
        }

        public static void SetTemplate(DependencyObject element, ControlTemplate value)
        {
            element.SetValue(TemplateProperty, value);
        }

        /// <summary>枠の右下に青い四角(取っ手)を置くテンプレート</summary>
        public static readonly ControlTemplate ResizeHandleTemplate = (ControlTemplate)XamlReader.Parse(
            "<ControlTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" TargetType=\"Control\">" +
            "<Grid><Thumb x:Name=\"PART_Resize\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" Width=\"8\" Height=\"8\" Background=\"Blue\" " +
            "HorizontalAlignment=\"Right\" VerticalAlignment=\"Bottom\" Margin=\"0,0,-4,-4\" Cursor=\"SizeNWSE\"/></Grid></ControlTemplate>");

        private static TemplateAdorner current;

        /// <summary>elementにTemplateがあれば、その飾りを表示します(表示中の他の飾りは消します)。</summary>
        public static void ShowAdorner(FrameworkElement element)
        {
            HideAdorner();
            var template = GetTemplate(element);
            var layer = AdornerLayer.GetAdornerLayer(element);
            if (template == null || layer == null) return;
            current = new TemplateAdorner(element, template);
            layer.Add(current);
        }

        /// <summary>表示中の飾りを消します。</summary>
        public static void HideAdorner()
        {
            if (current == null) return;
            AdornerLayer.GetAdornerLayer(current.AdornedElement)?.Remove(current);
            current = null;
        }

        private class TemplateAdorner : Adorner
        {
            private readonly Control control;

            public TemplateAdorner(FrameworkElement adornedElement, ControlTemplate template) : base(adornedElement)
            {
                control = new Control { Template = template };
                control.ApplyTemplate();
                var thumb = template.FindName("PART_Resize", control) as Thumb;
                if (thumb != null)
                {
                    thumb.DragDelta += (sender, e) =>
                    {
                        adornedElement.Width = Math.Max(5, adornedElement.ActualWidth + e.HorizontalChange);
                        adornedElement.Height = Math.Max(5, adornedElement.ActualHeight + e.VerticalChange);
                        FreeFormat.isEditFlag = true;
                    };
                }
                AddVisualChild(control);
            }

            protected override int VisualChildrenCount { get { return 1; } }

            protected override Visual GetVisualChild(int index) { return control; }

            protected override Size ArrangeOverride(Size finalSize)
            {
                control.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
