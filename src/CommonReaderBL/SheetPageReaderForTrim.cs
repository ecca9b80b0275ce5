using Core;

namespace CommonReaderBL
{
    /// <summary>
    /// Page reader for SN-0415 sheets (NewSheetPageReader). The sheet's cut-off part is a sheet
    /// type of its own ("SN-0415-trim", MultiSheetType_Reading.GetSheetTypes), identified and
    /// judged per page like any other type, so the page is read by the base reader's steps.
    /// </summary>
    public class SheetPageReaderForTrim : SheetPageReader
    {
        public SheetPageReaderForTrim(byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster)
            : base(byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster)
        {
        }
    }
}
