/*
 * Runs Tesseract OCR on one rectangle of the scanned page and stores the cleaned text for the mark
 * category. GetJudgeValue reads the category row (language, white and black lists, rectangle and
 * digit limits) and creates an engine from the tessdata folder beside the executing assembly. It
 * then converts the rectangle to pixels with GetPixRect, recognises only that region, normalises
 * the text with convertResultValue, and adds it to the scanned data. GetPixRect and RotateImage
 * are both called with angle 0, which leaves the rectangle and the bitmap as they are.
 */
using Core;
using Definition;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using tess = Tesseract;
using static Definition.Enums;
using System.Data;
using Microsoft.VisualBasic;
using static Core.ImageControler;
using Tesseract;

namespace CommonReaderBL
{
    /// <summary>
    /// 指定した設定に基づいて、O.C.R.を行う
    /// </summary>
    public class MarkCategoryJudgeTesseract : MarkCategoryJudge
    {
        /// <summary>
        /// O.C.R.を行う
        /// </summary>
        /// <param name="imageFileRow"></param>
        /// <param name="markCategoryID"></param>
        /// <param name="ScannedDataEntity"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <param name="readSettingEntity"></param>
        /// <param name="byteArray"></param>
        /// <param name="offBits"></param>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <param name="locationAdjuster"></param>
        /// <param name="isDebugMode"></param>
        public override void GetJudgeValue(System.Data.DataRow imageFileRow, int markCategoryID, Definition.ScannedDataEntity ScannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, Definition.ReadSettingEntity readSettingEntity, byte[] byteArray,
            uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, Core.LocationAdjuster locationAdjuster, bool isDebugMode)
        {
            DataRow markCategory = sheetInfoEntity.GetMarkCategoryTesseract(markCategoryID);
            // The stored number is cast to TesseractLanguage. The enum member's name, via
            // ToString, becomes the language passed to the engine, so it must match a data file
            // name in tessdata.
            TesseractLanguage language = (TesseractLanguage)(int)markCategory.Field<long>("language");

            // A new engine is created for every call and disposed at the end of this using block.
            using (tess.TesseractEngine engine = new tess.TesseractEngine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "tessdata"), language.ToString()))
            {
                // Both columns must hold strings; an empty string leaves that Tesseract variable
                // unset.
                var whitelist = markCategory.Field<string>("whitelist");
                var blacklist = markCategory.Field<string>("blacklist");

                if (whitelist.Length > 0)
                {
                    // tessedit_char_whitelist limits recognition to the listed characters, and
                    // tessedit_char_blacklist below excludes the listed ones.
                    engine.SetVariable("tessedit_char_whitelist", whitelist);
                }
                if (blacklist.Length > 0)
                {
                    engine.SetVariable("tessedit_char_blacklist", blacklist);
                }

                // Unlike the QR reader, the bitmap is created without passing the resolutions;
                // they are used only in GetPixRect.
                using (Bitmap bitmap = (Bitmap)ImageControler.ByteArrayToImage(byteArray, PixelFormat.Format32bppArgb))
                {
                    RotateImage(0, bitmap);
                    // The rectangle is in sheet coordinates, and GetPixRect converts them with
                    // ConvertMillimeterToPixel.
                    RectangleF markCategoryRect = new RectangleF((float)markCategory.Field<double>("x"), (float)markCategory.Field<double>("y"), (float)markCategory.Field<double>("width"), (float)markCategory.Field<double>("height"));

                    RectangleF pixRect = GetPixRect(locationAdjuster, markCategoryRect, 0, bmpWidth, bmpHeight, horizontalResolution, verticalResolution);
                    // Casting to int truncates each coordinate; for example, 118.9 becomes 118.
                    tess.Rect rect = new tess.Rect((int)pixRect.X, (int)pixRect.Y, (int)pixRect.Width, (int)pixRect.Height);
                    string text = "";
                    // Passing the rect makes Tesseract recognise only that region of the full-page
                    // bitmap.
                    using (tess.Page page = engine.Process(bitmap, rect))
                    {
                        text = page.GetText();
                        long minimumDigit = markCategory.Field<long>("minimumDigit");
                        long maximumDigit = markCategory.Field<long>("maximumDigit");
                        convertResultValue(ref text, minimumDigit, maximumDigit);
                    }

                    // The text is stored after normalisation, and it is stored even when empty.
                    ScannedDataEntity.AddTesseractValue(markCategoryID, (int)imageFileRow.Field<long>("imageFileOrderNumber"), text);

                    if (isDebugMode)
                    {
                        // This recomputes the same pixel rectangle as above, so the red debug box
                        // and the drawn text match the region that was recognised.
                        var markCategoryPixRect = GetPixRect(locationAdjuster, markCategoryRect,0, bmpWidth, bmpHeight, horizontalResolution, verticalResolution);
                        DebugImageCreator.debugImageCreator.DrawRectangle(Color.Red, (int)markCategoryPixRect.X, (int)markCategoryPixRect.Y, (int)markCategoryPixRect.Width, (int)markCategoryPixRect.Height);
                        DebugImageCreator.debugImageCreator.DrawString(markCategoryPixRect, text);
                    }
                }
            }
        }

        /// <summary>
        /// tesseractの検査エリアの座標を取得する
        /// </summary>
        /// <param name="locationAdjuster"></param>
        /// <param name="milliRect"></param>
        /// <param name="angle"></param>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <returns></returns>
        private RectangleF GetPixRect(LocationAdjuster locationAdjuster, RectangleF milliRect, Angle angle, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution)
        {
            // The location adjuster's correction is applied in sheet coordinates, before the unit
            // conversion, so the pixel rectangle follows the adjusted position.
            RectangleF locAdjMilliRect = locationAdjuster.Adjust(milliRect);

            // X and Width use the horizontal resolution, Y and Height the vertical one. Y stays
            // top-down here, matching the Bitmap given to Tesseract, unlike the bottom-up byte
            // offsets in MarkUnitJudge_check.
            RectangleF pixRect = new RectangleF(
                (float)(ImageControler.ConvertMillimeterToPixel(locAdjMilliRect.X, horizontalResolution)),
                (float)(ImageControler.ConvertMillimeterToPixel(locAdjMilliRect.Y, verticalResolution)),
                (float)(ImageControler.ConvertMillimeterToPixel(locAdjMilliRect.Width, horizontalResolution)),
                (float)(ImageControler.ConvertMillimeterToPixel(locAdjMilliRect.Height, verticalResolution)));

            RectangleF rotatedRect = new RectangleF();
            // For 0 degrees the converted rectangle is returned as is.
            switch (angle)
            {
                case Angle.degrees0:
                    rotatedRect = pixRect;
                    break;
                case Angle.degrees90:
                    throw new NotImplementedException("テストしてないよ。");
                case Angle.degrees180:
                    throw new NotImplementedException("テストしてないよ。");
                case Angle.degrees270:
                    throw new NotImplementedException("テストしてないよ。");
                default:
                    throw new NotImplementedException();
            }
            return rotatedRect;
        }

        /// <summary>
        /// TesseractData用のビットマップを回転させる
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="img"></param>
        private void RotateImage(Angle angle, Bitmap img)
        {
            // For 0 degrees the bitmap is left untouched.
            switch (angle)
            {
                case Angle.degrees0:
                    //何もしない。
                    break;
                case Angle.degrees90:
                    throw new NotImplementedException("テストしてないよ。");
                case Angle.degrees180:
                    throw new NotImplementedException("テストしてないよ。");
                case Angle.degrees270:
                    throw new NotImplementedException("テストしてないよ。");
                default:
                    throw new NotImplementedException();
            }
            return;
        }

        /// <summary>
        /// text変数を変換する
        ///  ・前後の空白を除き、強制的に半角文字にする
        ///  ・最小桁数と最大桁数が同じ値で指定されている場合、スペースを除去した結果がその桁数に一致すれば、それを返す。
        /// </summary>
        /// <param name="original"></param>
        /// <param name="minimumDigit"></param>
        /// <param name="maximumDigit"></param>
        private void convertResultValue(ref string original, long minimumDigit, long maximumDigit)
        {
            // StrConv with VbStrConv.Narrow converts wide characters to their narrow forms after
            // trimming.
            original = original.Trim();
            original = Strings.StrConv(original, VbStrConv.Narrow, 1041);
            // Spaces are stripped only when both limits are positive and equal and the text is at
            // least that long, and the result is kept only if it then has exactly that length. For
            // example, with limits 4 and 4, "12 34" becomes "1234", while "1 2 34 5" becomes
            // "12345" (length 5) and is left as "1 2 34 5". Every other limit combination leaves
            // just the trimmed, narrowed text.
            if (original.Length > 0 && (minimumDigit > 0 || maximumDigit > 0))
            {
                string temp = original;
                if (minimumDigit > 0)
                {
                    if (maximumDigit > 0)
                    {
                        if (maximumDigit == minimumDigit)
                        {
                            if (temp.Length >= maximumDigit)
                            {
                                temp = temp.Replace(" ", "");   //これを行っているから、minimumDigitの初期値は、1じゃないといけないかも。
                                if (temp.Length == maximumDigit)
                                {
                                    original = temp;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
