/*
 * Judges a free-entry field on a scanned page by adding up the foreground-colour judge values of
 * its pixels. Both GetJudgeValue overloads do the same steps. They read the unit's rectangle in
 * millimetres from its definition row and pass it through the LocationAdjuster. They hand it to
 * JudgeUnitValue and pack the returned sum with the unit, category and area IDs into a UnitValue.
 * JudgeUnitValue works on a pixel buffer with four bytes per pixel and rows stored bottom-up. It
 * insets the field by a 2 mm border and scans every pixel, then rescans only a few rows when that
 * first pass found 3 or less. GetUnitValue later turns the stored sum into the text "true" or
 * "false" by comparing it with the fixed threshold 3.
 */
using System.Drawing;
using System.Collections.Generic;

using static Definition.Enums;
using Core;
using Definition;


using System.Data;

namespace CommonReaderBL
{
    /// <summary>
    /// チェック種別　自由記入欄
    /// </summary>
    class MarkUnitJudge_FreeField : MarkUnitJudge
    {
        /// <summary>
        /// 自由記入_判定値しきい値
        /// </summary>
        private const int JUDGEVALUE_THRESHOLD = 3;

        /// <summary>
        /// 判定値を取得
        /// </summary>
        /// <param name="newUnitValueID">ユニット値ID</param>
        /// <param name="imageFileOrderNumber">画像ファイルオーダ番号</param>
        /// <param name="ScannedDataEntity">入力データ定義</param>
        /// <param name="sheetInfoEntity">属性付帳票定義</param>
        /// <param name="readSettingEntity">読取定義</param>
        /// <param name="byteArray">画像のバイト配列</param>
        /// <param name="offBits">画像バッファ始点</param>
        /// <param name="bmpWidth">画像幅[px]</param>
        /// <param name="bmpHeight">画像高さ[px]</param>
        /// <param name="horizontalResolution">水平解像度[dpi]</param>
        /// <param name="verticalResolution">垂直解像度[dpi]</param>
        /// <param name="locationAdjuster">位置調整</param>
        /// <param name="isDebugMode">デバッグモードか否か</param>
        /// <param name="markAreaID">入力エリアID</param>
        /// <param name="markCategoryID">入力ユニットID</param>
        /// <param name="unit">入力ユニット行</param>
        /// <param name="jpgIntegralImg">JPG形式積分画像情報</param>
        /// <param name="peakXYDv">ピーク位置</param>
        /// <returns></returns>
        public override UnitValue GetJudgeValue(long newUnitValueID, int imageFileOrderNumber, ScannedDataEntity ScannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster, bool isDebugMode, long markAreaID, long markCategoryID, DataRow unit, integralImage jpgIntegralImg = null, MarkCategoryJudgeDigitalMark.segmentPosition peakXYDv = null)
        {
            //ユニットID
            int markUnitID = int.Parse(unit["ID"].ToString());
            //x
            double x = unit.Field<double>("x");
            //y
            double y = unit.Field<double>("y");
            //width
            double width = unit.Field<double>("width");
            //height
            double height = unit.Field<double>("height");
            //入力値
            string markValue = unit.Field<string>("markValue");
            //属性付帳票定義要素　入力カテゴリ
            DataRow category = sheetInfoEntity.GetParentCategory(markUnitID);
            //属性付帳票定義要素　入力エリア
            DataRow area = sheetInfoEntity.GetParentArea(markUnitID);

            //判定値
            double judgeValue = 0;

            //位置調整
            RectangleF posAdjusted = locationAdjuster.Adjust(new RectangleF(
                (float)x,
                (float)y,
                (float)width,
                (float)height));

            // The rectangle handed over is the adjusted one, still in millimetres. JudgeUnitValue
            // converts it to pixels itself. The raw x, y, width and height read above serve only
            // to build posAdjusted, and offBits is narrowed from uint to int here.
            judgeValue = JudgeUnitValue(markUnitID, ScannedDataEntity,
                sheetInfoEntity, readSettingEntity,
                byteArray, (int)offBits, bmpWidth, bmpHeight,
                horizontalResolution, verticalResolution, locationAdjuster,
                posAdjusted.X, posAdjusted.Y,
                posAdjusted.Width, posAdjusted.Height,
                isDebugMode);

            //入力エリア値種別
            MarkAreaValueType markAreaValueType
                = (MarkAreaValueType)(int)area.Field<long>("valueType");
            //入力ユニット値種別
            MarkUnitType markUnitType =
                (MarkUnitType)(int)unit.Field<long>("type");
            // Only JudgeValue comes from the image. Every other field is copied from the arguments
            // or from the definition rows. MarkValue is the unit's defined value, not something
            // read from the page.
            UnitValue result = new UnitValue();
            //ユニット値ID
            result.UnitValueID = newUnitValueID;
            //画像ファイルオーダ番号
            result.ImageFileOrderNumber = imageFileOrderNumber;
            //入力カテゴリID
            result.MarkCategoryID = markCategoryID;
            //入力エリアID
            result.MarkAreaID = markAreaID;
            //入力エリア値種別
            result.MarkAreaValueType = (long)markAreaValueType;
            //入力ユニットID
            result.MarkUnitID = markUnitID;
            //ユニット値種別
            result.UnitType = (long)markUnitType;
            //入力値
            result.MarkValue = markValue;
            //判定値
            result.JudgeValue = judgeValue;
            // The result holds the raw pixel sum; the yes/no decision is made later by
            // GetUnitValue.
            return result;
        }

        /// <summary>
        /// 判定値を取得
        /// </summary>
        /// <param name="newUnitValueID">ユニット値ID</param>
        /// <param name="imageFileOrderNumber">画像ファイルオーダ番号</param>
        /// <param name="ScannedDataEntity">入力データ定義</param>
        /// <param name="sheetInfoEntity">属性付帳票定義</param>
        /// <param name="readSettingEntity">読取定義</param>
        /// <param name="byteArray">画像のバイト配列</param>
        /// <param name="offBits">画像バッファ始点</param>
        /// <param name="bmpWidth">画像幅[px]</param>
        /// <param name="bmpHeight">画像高さ[px]</param>
        /// <param name="horizontalResolution">水平解像度[dpi]</param>
        /// <param name="verticalResolution">垂直解像度[dpi]</param>
        /// <param name="locationAdjuster">位置調整</param>
        /// <param name="isDebugMode">デバッグモードか否か</param>
        /// <param name="markAreaID">入力エリアID</param>
        /// <param name="markCategoryID">入力ユニットID</param>
        /// <param name="unit">入力ユニット行</param>
        /// <param name="jpgIntegralImg">JPG形式積分画像情報</param>
        /// <param name="peakXYDv">ピーク位置</param>
        /// <param name="PageNumber">認識用画像ファイル</param>
        /// <returns></returns>
        public override UnitValue GetJudgeValue(long newUnitValueID, int imageFileOrderNumber, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster, bool isDebugMode, long markAreaID, long markCategoryID, DataRow unit, int PageNumber, integralImage jpgIntegralImg = null, MarkCategoryJudgeDigitalMark.segmentPosition peakXYDv = null)
        {
            //ユニットID
            int markUnitID = int.Parse(unit["ID"].ToString());
            //x
            double x = unit.Field<double>("x");
            //y
            double y = unit.Field<double>("y");
            //width
            double width = unit.Field<double>("width");
            //height
            double height = unit.Field<double>("height");
            //入力値
            string markValue = unit.Field<string>("markValue");
            //属性付帳票定義要素　入力カテゴリ
            DataRow category = sheetInfoEntity.GetParentCategory(markUnitID);
            //属性付帳票定義要素　入力エリア
            DataRow area = sheetInfoEntity.GetParentArea(markUnitID);

            //判定値
            double judgeValue = 0;

            //位置調整
            RectangleF posAdjusted = locationAdjuster.Adjust(new RectangleF(
                (float)x,
                (float)y,
                (float)width,
                (float)height));

            // Same path as the overload without a page number: an adjusted millimetre rectangle
            // goes in, and a pixel sum comes out.
            judgeValue = JudgeUnitValue(markUnitID, scannedDataEntity,
                sheetInfoEntity, readSettingEntity,
                byteArray, (int)offBits, bmpWidth, bmpHeight,
                horizontalResolution, verticalResolution, locationAdjuster,
                posAdjusted.X, posAdjusted.Y,
                posAdjusted.Width, posAdjusted.Height,
                isDebugMode);

            //入力エリア値種別
            MarkAreaValueType markAreaValueType
                = (MarkAreaValueType)(int)area.Field<long>("valueType");
            //入力ユニット値種別
            MarkUnitType markUnitType =
                (MarkUnitType)(int)unit.Field<long>("type");
            // Fields are filled exactly as in the other overload; here the int values are widened
            // to long explicitly.
            UnitValue result = new UnitValue();
            //ユニット値ID
            result.UnitValueID = newUnitValueID;
            //画像ファイルオーダ番号
            result.ImageFileOrderNumber = (long)imageFileOrderNumber;
            //入力カテゴリID
            result.MarkCategoryID = markCategoryID;
            //入力エリアID
            result.MarkAreaID = markAreaID;
            //入力エリア値種別
            result.MarkAreaValueType = (long)markAreaValueType;
            //入力ユニットID
            result.MarkUnitID = (long)markUnitID;
            //ユニット値種別
            result.UnitType = (long)markUnitType;
            //入力値
            result.MarkValue = markValue;
            //判定値
            result.JudgeValue = judgeValue;
            return result;
        }

        /// <summary>
        /// 判定値を取得
        /// </summary>
        /// <param name="markUnitID">ユニットID</param>
        /// <param name="ScannedDataEntity">入力データ定義</param>
        /// <param name="sheetInfoEntity">属性付帳票定義</param>
        /// <param name="readSettingEntity">定義入力データ定義</param>
        /// <param name="byteArray">画像のバイト配列</param>
        /// <param name="offBits">画像バッファ始点</param>
        /// <param name="bmpWidth">画像幅[px]</param>
        /// <param name="bmpHeight">画像高さ[px]</param>
        /// <param name="horizontalResolution">水平解像度</param>
        /// <param name="verticalResolution">垂直解像度</param>
        /// <param name="_unitX">ユニット左座標[mm]</param>
        /// <param name="_unitY">ユニット上座標[mm]</param>
        /// <param name="_unitWidth">ユニット幅[mm]</param>
        /// <param name="_unitHeight">ユニット高さ[mm]</param>
        /// <param name="isDebugMode">デバッグモードか否か</param>
        /// <returns></returns>
        private double JudgeUnitValue(int markUnitID, ScannedDataEntity scannedDataEntity,
            SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, int offBits, int bmpWidth, int bmpHeight,
            float horizontalResolution, float verticalResolution,
            LocationAdjuster locationAdjuster,
            double unitX, double unitY, double unitW, double unitH,
            bool isDebugMode)
        {
            DataRow unit = sheetInfoEntity.GetMarkUnit(markUnitID);
            // The category row supplies foreColor, which selects the PixelJudge below. The unit's
            // position comes from the parameters, not from a row looked up here.
            DataRow category = sheetInfoEntity.GetParentCategory(markUnitID);
            //x
            double x = unitX;
            //y
            double y = unitY;
            //w
            double w = unitW;
            //h
            double h = unitH;

            //ユニット左座標[px]
            int ux = (int)ImageControler.ConvertMillimeterToPixel(x, horizontalResolution);
            //ユニット上座標[px]
            int uy = (int)ImageControler.ConvertMillimeterToPixel(y, verticalResolution);
            //ユニット幅[px]
            int uw = (int)ImageControler.ConvertMillimeterToPixel(w, horizontalResolution);
            //ユニット高さ[px]
            int uh = (int)ImageControler.ConvertMillimeterToPixel(h, verticalResolution);

            /* ユニット走査範囲をユニット範囲内とする */
            ImageControler.CheckAndIncludeInImage(ref ux, ref uy, ref uw, ref uh, bmpWidth, bmpHeight);
            /* 自由記入欄は罫線の中も判定する */

            /* 走査範囲を設定する */
            //外枠線幅
            int outBorder = (int)ImageControler.ConvertMillimeterToPixel(2, horizontalResolution);
            //ジャンプ数
            int jump = 1;
            // The scan area is shrunk by outBorder on every side. For example, a 100×60 px field
            // with a 15 px border leaves 70×30 px, starting 15 px right of and 15 px below the
            // field's corner.
            ux += outBorder;
            {
                int temp = outBorder * 2;
                // Converts the top-down y into the bottom-up buffer row at the inset area's bottom
                // edge. Because of this, the scans below move upward through the image as offset
                // grows.
                uy = bmpHeight - (uy + uh - outBorder) - 1;
                // Width and height each lose two borders. If the field is no wider or taller than
                // 2 × outBorder, one of them becomes zero or negative and the dense pass adds
                // nothing.
                uw -= outBorder * 2;
                uh -= temp;
            }

            //書込色
            string foreColor = category.Field<string>("foreColor");
            //合計値
            double totalValue = 0;

            // The PixelJudge is chosen by the category's foreColor. Its GetJudgeValue takes red,
            // green and blue in that order, which is why the bytes are read at offset+2, +1 and
            // +0.
            PixelJudge pixelJudge = PixelJudge.NewPixelJudge(foreColor);
            {
                //ステップ
                int step = 4 * jump;
                //スタートポイント
                int offset = offBits + 4 * (bmpWidth * uy + ux);
                //1行あたりの配列数
                int arrayNumInLine = uw / jump - 1;
                // left and right bound one dense row; right − left equals arrayNumInLine × jump.
                int left = ux;
                int right = left + arrayNumInLine * jump;
                // temp moves offset from just past the last pixel read to the first pixel of the
                // next row. With bmpWidth 2000 and arrayNumInLine 69, a row advances 69×4 bytes
                // and temp adds (2000−69)×4, for exactly one 8000-byte stride.
                int temp = 4 * (bmpWidth - (right - left));
                int height = uh;
                // Each iteration handles one buffer row, moving up the image from the inset area's
                // bottom row.
                for (int row = 0; row < height; row++)
                {
                    // arrayNumInLine is uw/jump − 1, so with jump 1 each row reads uw − 1 pixels
                    // and the area's right-most column is not read in this pass.
                    for (int col = 0; col < arrayNumInLine; col++)
                    {
                        double val = pixelJudge.GetJudgeValue(
                            byteArray[offset + 2], byteArray[offset + 1], byteArray[offset]);
                        // Only positive judge values are added, so a negative score cannot lower
                        // the total.
                        if (val > 0) totalValue += val;
                        offset += step;
                    }
                    offset += temp;
                }

                // A sparse second pass runs only when the dense pass found 3 or less. Its sum
                // replaces the dense total, so no row is counted twice.
                if (totalValue <= JUDGEVALUE_THRESHOLD)
                {
                    totalValue = 0;
                    offset = offBits + 4 * (bmpWidth * uy + ux);
                    // widthHalf is 3 mm converted to pixels with the vertical resolution, because
                    // it is used as a spacing between rows.
                    int widthHalf = (int)ImageControler.ConvertMillimeterToPixel(3, verticalResolution);
                    // The number of sampled rows is height / widthHalf + 1. For example, uh 100 px
                    // and widthHalf 23 px give 5 rows, at 0, 23, 46, 69 and 92 rows above the
                    // start.
                    arrayNumInLine = height / widthHalf + 1;
                    // After a full row of uw pixels, temp skips the rest of that row and widthHalf
                    // − 1 more rows. The next read therefore lands widthHalf rows higher in the
                    // same starting column.
                    temp = 4 * (bmpWidth * widthHalf - uw);
                    for (int row = 0; row < arrayNumInLine; row++)
                    {
                        // Unlike the dense pass, each sampled row reads all uw pixels.
                        for (int col = 0; col < uw; col++)
                        {
                            double val = pixelJudge.GetJudgeValue(
                                byteArray[offset + 2], byteArray[offset + 1], byteArray[offset]);
                            if (val > 0) totalValue += val;
                            offset += 4;
                        }
                        offset += temp;
                    }
                }
            }

            /* デバッグモードならユニット位置を出力する */
            if (isDebugMode)
            {
                // The debug rectangle converts the bottom-up row back to a top-down y before
                // drawing.
                DebugImageCreator.debugImageCreator.DrawRectangle(
                        Color.Red, ux, bmpHeight - (uy + uh), uw, uh);
            }

            // This is the dense sum when that sum exceeded 3, otherwise the sparse sum.
            return totalValue;
        }

        /// <summary>
        /// ユニット値を取得
        /// </summary>
        /// <param name="unitValueRow">ユニット値</param>
        /// <param name="threshold">しきい値</param>
        /// <param name="ScannedDataEntity">入力データ定義</param>
        /// <param name="readSettingEntity">読取定義</param>
        /// <returns></returns>
        public override string GetUnitValue(UnitValue unitValueRow,
            Dictionary<MarkUnitType, double> threshold,
            ScannedDataEntity ScannedDataEntity,
            ReadSettingEntity readSettingEntity)
        {
            //判定値
            double judgeValue = unitValueRow.JudgeValue;
            // The comparison is strictly greater than JUDGEVALUE_THRESHOLD (3). A sum of exactly 3
            // gives "false" and 3.5 gives "true"; the result is text, not a bool.
            if (judgeValue > JUDGEVALUE_THRESHOLD)
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }

        //MarkCategoryJudgeDigitalMark用（セグメントのみ）
        public override double getSegmentValue(double unitX, double unitY, double unitWidth, double unitHeight, string markValue, float horizontalResolution, float verticalResolution, int bmpWidth, int bmpHeight, integralImage jpgIntegralImg, MarkCategoryJudgeDigitalMark.segmentPosition peakXYDv, int Angle, uint offBits, byte[] byteArray, bool isDebugMode)
        {
            throw new System.NotImplementedException();
        }
    }


}
