/*
 * Writing direction and orientation choices for a setting area, numbered one to four.
 */
namespace BeldeBex
{
    public enum settingAreaOrder
    {
        //左から右の横書き
        HorizontalLeftToRight = 1,
        //右から左の横書き
        HorizontalRightToLeft = 2,
        //左から右の縦書き
        VerticalLeftToRight = 3,
        //右から左の縦書き
        VerticalRightToLeft = 4
    }
}
