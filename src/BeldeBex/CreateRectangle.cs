/*
 * Groups a drawn rectangle, its text label and its page number.
 */
using Definition;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace BeldeBex
{
    public struct createRectangle
    {
        public Rectangle tmpRect;
        public TextBlock tmpTextBlock;
        public int pageNumber;
    }
}
