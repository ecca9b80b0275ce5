/*
 * Converts millimetres to pixels from dots-per-inch resolutions. Each axis stores pixels per
 * millimetre (dpi / 25.4), and results are truncated toward zero, so 10 mm at 300 dpi gives 118
 * rather than 118.11.
 */
using System.Windows;

namespace Core
{
    /// <summary>
    /// mmとpixelを変換する
    /// </summary>
    public class ImageUnitConverter
    {
        private decimal _1mm_pix_horizontal;
        private decimal _1mm_pix_vertical;

        public ImageUnitConverter( decimal horizontalResolution, decimal verticalResolution )
        {
            this._1mm_pix_horizontal = horizontalResolution / (decimal)25.4;
            this._1mm_pix_vertical = verticalResolution / (decimal)25.4;
        }

        public int Convert_MillimeterToPixel_Horizontal( decimal milli )
        {
            return (int)(milli * _1mm_pix_horizontal);
        }
        public int Convert_MillimeterToPixel_Vertical( decimal milli )
        {
            return (int)(milli * _1mm_pix_vertical);
        }
    }
}
