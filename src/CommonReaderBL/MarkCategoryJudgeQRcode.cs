/*
 * Decodes a QR code from one region of the scanned page and stores its text as the category's
 * barcode value. GetJudgeValue calls readQr, which turns the image bytes into a 32-bit ARGB
 * bitmap, crops the category's rectangle widened by a fixed margin (using the configured angle and
 * the location adjuster), and runs ZXing's QR reader on a hybrid-binarized view. When nothing
 * decodes, an empty string is stored in place of text.
 */
using Core;
using Definition;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using zxing = ZXing;

namespace CommonReaderBL
{
    /// <summary>
    /// QRコードを読み取る。
    /// </summary>
    class MarkCategoryJudgeQRcode : MarkCategoryJudge
    {
        public override void GetJudgeValue(System.Data.DataRow imageFileRow, int markCategoryID, Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, Definition.ReadSettingEntity readSettingEntity, byte[] byteArray, 
            uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, Core.LocationAdjuster locationAdjuster, bool isDebugMode)
        {
            // Whatever readQr returns is stored, including an empty string, so the category always
            // gets a barcode entry for this image.
            var demandName = readQr(byteArray, horizontalResolution, verticalResolution ,sheetInfoEntity, markCategoryID, locationAdjuster);
            var imageFileOrderNumber = (int)imageFileRow.Field<long>("imageFileOrderNumber");
            scannedDataEntity.AddBarcodeValue(markCategoryID, imageFileOrderNumber, demandName);
        }

        /// <summary>
        /// 画像データからQRコードを読み取る
        /// </summary>
        /// <param name="byteArray">読み取る画像</param>
        /// <param name="horizontalResolution">分解能</param>
        /// <param name="verticalResolution">分解能</param>
        /// <param name="sheetInfoEntity"></param>
        /// <param name="markCategoryID"></param>
        /// <param name="locationAdjuster"></param>
        /// <returns></returns>
        private string readQr(byte[] byteArray, float horizontalResolution, float verticalResolution, SheetInfoEntity sheetInfoEntity, int markCategoryID, LocationAdjuster locationAdjuster)
        {
            using (Bitmap bitmapOriginal = (Bitmap)ImageControler.ByteArrayToImage(byteArray, PixelFormat.Format32bppArgb, horizontalResolution, verticalResolution))
            {
                DataRow markArea = sheetInfoEntity.GetMarkCategoryQRcode(markCategoryID);

                double x = Convert.ToDouble(markArea.Field<object>("x"));
                double y = Convert.ToDouble(markArea.Field<object>("y"));
                double width = Convert.ToDouble(markArea.Field<object>("width"));
                double height = Convert.ToDouble(markArea.Field<object>("height"));
                int decodedStringLength = Convert.ToInt32(markArea.Field<object>("decodedStringLength"));
                int angle = Convert.ToInt32(markArea.Field<object>("angle"));

                // QRコードがはみ出している事への暫定対応
                double fix_locationX = 3;
                double fix_locationY = 3;
                double fix_sizeW = 6;
                double fix_sizeH = 6;

                // The crop starts 3 units up and left of the configured corner and is 6 units
                // larger, so it extends 3 past every edge. For example, x 10 with width 20 crops
                // from 7 to 33.
                var crop_point_X = x - fix_locationX;
                var crop_point_Y = y - fix_locationY;
                using (Bitmap bitmapCroped = (Bitmap)ImageControler.CropImage(bitmapOriginal, new PointF((float)crop_point_X, (float)crop_point_Y), new SizeF((float)width + (float)fix_sizeW, (float)height + (float)fix_sizeH), angle, locationAdjuster))
                {
                    // ZXing pipeline: luminance is taken from the cropped bitmap, HybridBinarizer
                    // thresholds it locally, and QRCodeReader.decode looks for a single QR code in
                    // the result.
                    var qReader = new zxing.QrCode.QRCodeReader();
                    var lum = new zxing.BitmapLuminanceSource(bitmapCroped);
                    var binarizer = new zxing.Common.HybridBinarizer(lum);
                    var binBitmap = new zxing.BinaryBitmap(binarizer);
                    var result = qReader.decode(binBitmap);

                    // decode returns null when no code is found; this is mapped to an empty string
                    // so callers never get null.
                    if (result == null)
                    {
                        return "";
                    }
                    return result.Text;
                }
            }
        }
    }
}
