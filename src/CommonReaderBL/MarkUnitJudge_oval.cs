/*
 * Judges an oval (circled) mark unit by summing foreground-colour judge values over a rectangle of
 * the scanned page. On the reading paths, searchDrewMarkCenter first samples a 5×5 grid over the
 * adjusted unit and takes the middle of the grid points that hold ink as the mark's center.
 * JudgeUnitValue then sums every pixel of a rectangle built from that center. The overload with a
 * page number skips the search for the sheet type "SN-0088" and measures the adjusted rectangle
 * trimmed by fixed offsets. GetUnitValue compares the stored sum with the oval entry of the
 * threshold table. If the unit is marked it returns the recognized or defined mark value;
 * otherwise it returns an empty string.
 */
using System.Drawing;
using System.Collections.Generic;

using System.Data;

using static Definition.Enums;
using Core;
using Definition;



using System.Drawing.Imaging;


namespace CommonReaderBL
{
    /// <summary>
    /// チェック種別　丸囲み
    /// </summary>
    class MarkUnitJudge_oval : MarkUnitJudge
    {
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
        public override UnitValue GetJudgeValue(long newUnitValueID, int imageFileOrderNumber, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster, bool isDebugMode, long markAreaID, long markCategoryID, DataRow unit, integralImage jpgIntegralImg = null, MarkCategoryJudgeDigitalMark.segmentPosition peakXYDv = null)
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
            DataRow category = sheetInfoEntity.getMarkCategory((int)markCategoryID);
            //属性付帳票定義要素　入力エリア
            DataRow area = sheetInfoEntity.GetMarkAreas((int)markCategoryID)[0];
            //入力位置座標は、書込欄座標

            //判定値
            double judgeValue = 0;

            // The debug path skips both location adjustment and the center search. It measures the
            // unit exactly where the definition row places it.
            if (isDebugMode)
            {
                /* 試験ツール公開用向け */
                judgeValue = JudgeUnitValue(markUnitID, scannedDataEntity,
                sheetInfoEntity, readSettingEntity, byteArray, (int)offBits, bmpWidth, bmpHeight,
                horizontalResolution, verticalResolution,
                x, y, width, height, isDebugMode, category);
            }
            else
            {
                /* データリーダー向け */
                double adjustedWidth, adjustedHeight;
                // Returns the mark's center in millimetres, plus the adjusted width and height
                // through the out parameters.
                PointF searchedCenter = searchDrewMarkCenter(x, y, width, height,
                    locationAdjuster, horizontalResolution, verticalResolution, bmpHeight, 
                    category, (int)offBits, bmpWidth, byteArray,out adjustedWidth, out adjustedHeight);

                // Subtracting half the defined size from the center gives the rectangle's top-left
                // corner, so centerX and centerY hold the left and top edges. For example, center
                // (50, 30) with width 6 and height 4 gives (47, 28). The halves use the unadjusted
                // size, while the size passed on is the adjusted one.
                double centerX = (double)(searchedCenter.X - width / 2.0);
                double centerY = (double)(searchedCenter.Y - height / 2.0);
                judgeValue = JudgeUnitValue(markUnitID, scannedDataEntity,
                    sheetInfoEntity, readSettingEntity, byteArray, (int)offBits, bmpWidth, bmpHeight,
                    horizontalResolution, verticalResolution,
                    centerX, centerY, adjustedWidth, adjustedHeight, isDebugMode, category);
            }

            //入力エリア値種別
            MarkAreaValueType markAreaValueType
                = (MarkAreaValueType)(int)area.Field<long>("valueType");
            //入力ユニット値種別
            MarkUnitType markUnitType =
                (MarkUnitType)(int)unit.Field<long>("type");
            // JudgeValue is the only field taken from the image. MarkValue is the unit's defined
            // value, which GetUnitValue falls back to when no recognized value exists.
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
            DataRow category = sheetInfoEntity.getMarkCategory((int)markCategoryID);
            //属性付帳票定義要素　入力エリア
            DataRow area = sheetInfoEntity.GetMarkAreas((int)markCategoryID)[0];
            //入力位置座標は、書込欄座標

            //判定値
            double judgeValue = 0;

            // The sheet's types choose the path. If the sequence is empty, the loop body never
            // runs and judgeValue stays 0.
            IEnumerable<string> SheetTypes = sheetInfoEntity.GetSheetTypes();
            // Both branches end in break, so only the first sheet type is examined.
            foreach (string number in SheetTypes)
            {
                // Sheet type "SN-0088" measures the adjusted rectangle directly, without the
                // center search.
                if (number == "SN-0088")
                {
                    RectangleF posAdjusted = locationAdjuster.Adjust(new RectangleF(
                        (float)x,
                        (float)y,
                        (float)width,
                        (float)height));

                    double centerX;
                    double centerY;
                    double posAdjustedWidth;
                    double posAdjustedHeight;

                    centerX = posAdjusted.X;
                    centerY = posAdjusted.Y;
                    posAdjustedWidth = posAdjusted.Width;
                    posAdjustedHeight = posAdjusted.Height;

                    // On page 2 the left edge moves a further 0.5 to the left.
                    if(PageNumber == 2)
                    {
                        centerX = centerX - 0.5;
                    }

                    // Shifting right by 0.4 and narrowing by 0.8 trims 0.4 from each side. For
                    // example, X 20.0 and width 5.0 become X 20.4 and width 4.2 (right edge 24.6),
                    // or X 19.9 on page 2 (right edge 24.1). Y and height stay as adjusted.
                    centerX = centerX + 0.4;
                    posAdjustedWidth = posAdjustedWidth - 0.8;

                    // The trimmed left and top edges go in as centerX and centerY, since
                    // JudgeUnitValue expects a top-left corner.
                    judgeValue = JudgeUnitValue(markUnitID, scannedDataEntity,
                        sheetInfoEntity, readSettingEntity, byteArray, (int)offBits, bmpWidth, bmpHeight,
                        horizontalResolution, verticalResolution,
                        centerX, centerY, posAdjustedWidth, posAdjustedHeight, isDebugMode, category);
                    break;
                }
                else
                {
                    /* データリーダー向け */
                    double adjustedWidth;
                    double adjustedHeight;
                    // Same center search and corner conversion as the non-debug path of the other
                    // overload. In this overload isDebugMode only controls the debug rectangle.
                    PointF searchedCenter = searchDrewMarkCenter(x, y, width, height,
                        locationAdjuster, horizontalResolution, verticalResolution, bmpHeight,
                        category, (int)offBits, bmpWidth, byteArray, out adjustedWidth, out adjustedHeight);


                    double centerX = (double)(searchedCenter.X - width / 2.0);
                    double centerY = (double)(searchedCenter.Y - height / 2.0);
                    judgeValue = JudgeUnitValue(markUnitID, scannedDataEntity,
                        sheetInfoEntity, readSettingEntity, byteArray, (int)offBits, bmpWidth, bmpHeight,
                        horizontalResolution, verticalResolution,
                        centerX, centerY, adjustedWidth, adjustedHeight, isDebugMode, category);
                }
                break;
            }

            //入力エリア値種別
            MarkAreaValueType markAreaValueType
                = (MarkAreaValueType)(int)area.Field<long>("valueType");
            //入力ユニット値種別
            MarkUnitType markUnitType =
                (MarkUnitType)(int)unit.Field<long>("type");
            // Fields are filled as in the overload without a page number.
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
        /// Locates the center of the ink inside the adjusted unit, in millimetres, from a coarse
        /// 5×5 sample grid. The adjusted width and height are returned through the out parameters
        /// whatever the search finds.
        /// </summary>
        private PointF searchDrewMarkCenter(double _unitX,
            double _unitY, double _unitWidth, double _unitHeight, 
            LocationAdjuster locationAdjuster,
            float horizontalResolution, float verticalResolution, int bmpHeight,
            DataRow category, int offBits, int bmpWidth, byte[] byteArray,
            out double adjustedWidth, out double adjustedHeight)
        {
            // The shorter side is the one widened below; a square unit (width equal to height)
            // counts as vertical and has its x widened.
            bool isHorizontal = (_unitWidth > _unitHeight);

            RectangleF posAdjusted = locationAdjuster.Adjust(
                                new RectangleF(
                                    (float)_unitX,
                                    (float)_unitY,
                                    (float)_unitWidth,
                                    (float)_unitHeight));
            // The out sizes are set before any return, so callers receive them on every path.
            adjustedWidth = posAdjusted.Width;
            adjustedHeight = posAdjusted.Height;

            // x, y, w and h are a working copy that the margin below widens. posAdjusted itself
            // stays unchanged for the fallback centers.
            double x = posAdjusted.Location.X;
            double y = posAdjusted.Location.Y;
            double w = posAdjusted.Width;
            double h = posAdjusted.Height;


            // Only the short axis is widened, by 0.5 on each side. For example, y 10 and h 4
            // become y 9.5 and h 5. The center does not move, which is why the fallbacks can use
            // posAdjusted's center.
            if (isHorizontal)
            {
                //外枠分のマージン
                y -= 0.5;
                h++;
            }
            else
            {
                x -= 0.5;
                w++;
            }

            int width = (int)Core.ImageControler.ConvertMillimeterToPixel(w, horizontalResolution);
            int height = (int)Core.ImageControler.ConvertMillimeterToPixel(h, verticalResolution);

            // Quarter steps give five points per axis, including both ends: x 10 and w 4 give 10,
            // 11, 12, 13 and 14.
            double stepX = w / 4;
            double stepY = h / 4;

            List<double> checkPointsX = new List<double>();
            for (int i = 0; i < 5; ++i)
            {
                checkPointsX.Add(x + stepX * i);
            }
            List<double> checkPointsY = new List<double>();
            for (int i = 0; i < 5; ++i)
            {
                checkPointsY.Add(y + stepY * i);
            }

            //記入色
            string foreColor = category.Field<string>("foreColor");

            // The category's foreColor picks the PixelJudge; a result above 0 means the sampled
            // pixel counts as ink.
            PixelJudge pixelJudge = PixelJudge.NewPixelJudge(foreColor);

            // The extremes start at opposite limits so the first ink point sets both min and max.
            // If minHeight is still double.MaxValue after the loops, no point held ink.
            double minHeight = double.MaxValue;
            double maxHeight = double.MinValue;
            double minWidth = double.MaxValue;
            double maxWidth = double.MinValue;

            int numCheckPointsX = checkPointsX.Count;
            int numCheckPointsY = checkPointsY.Count;
            for (int i = 0; i < numCheckPointsX; ++i)
            {
                double squaredX = checkPointsX[i];
                // Each grid point is converted to pixels on its own and truncated by the int cast.
                int pixelX = (int)Core.ImageControler.ConvertMillimeterToPixel(squaredX, horizontalResolution);
                for (int j = 0; j < numCheckPointsY; ++j)
                {
                    double squaredY = checkPointsY[j];
                    int pixelY = (int)Core.ImageControler.ConvertMillimeterToPixel(squaredY, verticalResolution);
                    // Converts the top-down pixel row to the bottom-up buffer row.
                    pixelY = bmpHeight - pixelY - 1;

                    // Four bytes per pixel; red, green and blue are read at +2, +1 and +0.
                    int offset = offBits + 4 * (bmpWidth * pixelY + pixelX);
                    int judgeResult = pixelJudge.GetJudgeValue(
                                byteArray[offset + 2], byteArray[offset + 1], byteArray[offset]);

                    // Each ink point extends the bounding box of ink points on both axes.
                    if (judgeResult > 0)
                    {
                        if (squaredY < minHeight)
                        {
                            minHeight = squaredY;
                        }
                        if (squaredY > maxHeight)
                        {
                            maxHeight = squaredY;
                        }

                        if (squaredX < minWidth)
                        {
                            minWidth = squaredX;
                        }

                        if (squaredX > maxWidth)
                        {
                            maxWidth = squaredX;
                        }
                    }
                }
            }

            // None of the 25 points held ink, so the center falls back to the middle of the
            // adjusted rectangle.
            if (minHeight == double.MaxValue)
            {
                return new PointF((float)(posAdjusted.Location.X + posAdjusted.Width/2), (float)(posAdjusted.Location.Y + posAdjusted.Height / 2));
            }

            float centerWidth;
            // When all ink points share one column, including the case of a single point, there is
            // no spread on that axis and the adjusted rectangle's center is used instead.
            if (minWidth == maxWidth)
            {
                centerWidth = (float)(posAdjusted.Location.X + posAdjusted.Width / 2);
            }
            else
            {
                // Otherwise the center is the midpoint of the outermost ink columns; for example,
                // ink at x 11 and 13 gives 12.
                centerWidth = (float)(minWidth + (maxWidth - minWidth) / 2);
            }

            float centerHeight;
            // Same rule for the vertical axis.
            if (minHeight == maxHeight)
            {
                centerHeight = (float)(posAdjusted.Location.Y + posAdjusted.Height / 2);
            }
            else
            {
                centerHeight = (float)(minHeight + (maxHeight - minHeight) / 2);
            }

            // X and Y are page coordinates in millimetres, not pixels.
            return new PointF(centerWidth, centerHeight);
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
        /// <param name="markCategory">入力カテゴリ行</param>
        /// <returns></returns>
        private double JudgeUnitValue(int markUnitID, ScannedDataEntity scannedDataEntity,
            SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, 
            byte[] byteArray, int offBits, int bmpWidth, int bmpHeight,
            float horizontalResolution, float verticalResolution,
            double unitX, double unitY, double unitWidth, double unitHeight,
            bool isDebugMode, DataRow markCategory)
        {
            // unitX and unitY are the rectangle's top-left corner in millimetres; the size comes
            // in separately.
            System.Drawing.PointF posAdjusted = new PointF(
                                (float)unitX,
                                (float)unitY
                                );
            //x
            double x = posAdjusted.X;
            //y
            double y = posAdjusted.Y;
            //w
            double w = unitWidth;
            //h
            double h = unitHeight;

            //ユニット左座標[px]
            int ux = (int)ImageControler.ConvertMillimeterToPixel(x, horizontalResolution);
            //ユニット上座標[px]
            int uy = (int)ImageControler.ConvertMillimeterToPixel(y, verticalResolution);
            //ユニット幅[px]
            int uw = (int)ImageControler.ConvertMillimeterToPixel(w, horizontalResolution);
            //ユニット高さ[px]
            int uh = (int)ImageControler.ConvertMillimeterToPixel(h, verticalResolution);

            // Turns the top-down corner into the buffer row at the rectangle's bottom edge, so the
            // scan moves upward through the image as offset grows.
            uy = bmpHeight - (uy + uh) - 1;

            //記入色
            string foreColor = markCategory.Field<string>("foreColor");
            //判定値
            double totalValue = 0;
            PixelJudge pixelJudge = PixelJudge.NewPixelJudge(foreColor);

            int offset = offBits + 4 * (bmpWidth * uy + ux);
            // These are the bytes to add after a row of uw pixels to reach the same column one row
            // up: a full stride minus the 4 × uw bytes already passed. For example, bmpWidth 1500
            // and uw 40 give 5840, making a 6000-byte stride in total.
            int step = 4 * (bmpWidth - uw);
            for (int row = 0; row < uh; ++row)
            {
                for (int col = 0; col < uw; ++col)
                {
                    double val = pixelJudge.GetJudgeValue(
                                byteArray[offset + 2], byteArray[offset + 1], byteArray[offset]);

                    // Every judge value is added as returned, with no filter on its sign.
                    totalValue += val;
                    offset += 4;
                }
                offset += step;
            }

            // The debug rectangle uses a top-down y recomputed from millimetres rather than the
            // flipped uy.
            if (isDebugMode)
            {
                DebugImageCreator.debugImageCreator.DrawRectangle(
                    Color.Red, ux, (int)ImageControler.ConvertMillimeterToPixel(y, verticalResolution), 
                    uw, uh);
            }
            // The sum is a raw total, not scaled by resolution or by the rectangle's area.
            return totalValue;
        }

        private void Normalization(ref double judgeValue, float horizontalResolution, float verticalResolution)
        {
            float resolution = (float)150;
            if (horizontalResolution >= resolution && verticalResolution >= resolution) return;

            judgeValue = judgeValue * resolution / horizontalResolution;
            judgeValue = judgeValue * resolution / verticalResolution;
            return;
        }

        /// <summary>
        /// ユニット値を取得
        /// </summary>
        /// <param name="unitValueRow">ユニット値</param>
        /// <param name="threshold">しきい値</param>
        /// <param name="ScannedDataEntity">入力データ定義</param>
        /// <param name="readSettingEntity">読取定義</param>
        /// <returns></returns>
        public override string GetUnitValue(UnitValue unitValue, 
            Dictionary<MarkUnitType, double> threshold,
            ScannedDataEntity scannedDataEntity, 
            ReadSettingEntity readSettingEntity)
        {
            //判定値
            double judgeValue = unitValue.JudgeValue;
            //しきい値
            double thresholdValue = threshold[(MarkUnitType)(int)MarkUnitType.oval];
            //ユニットが記入済か
            if (CheckUnitMarked(judgeValue, thresholdValue))
            {
                //記入済
                //認識値取得
                int markUnitID = (int)unitValue.MarkUnitID;
                // A marked unit takes the value recognized for this unit ID from
                // scannedDataEntity.
                string markValue = scannedDataEntity.GetMarkValue(markUnitID);
                //認識値なしは入力値参照
                if (markValue.Length == 0)
                {
                    // An empty recognized value falls back to the unit's defined value, which
                    // GetJudgeValue copied into UnitValue.
                    markValue = unitValue.MarkValue;
                }
                return markValue;
            }
            else
            {
                // Unmarked units give the empty string. This includes a judge value exactly equal
                // to the threshold, because CheckUnitMarked uses a strict greater-than.
                return "";
            }
        }

        /// <summary>
        /// ユニットが記入済か
        /// </summary>
        /// <param name="judgeValue">判定値</param>
        /// <param name="threshold">しきい値</param>
        /// <returns></returns>
        private bool CheckUnitMarked(double judgeValue, double threshold)
        {
            //記入済ならtrue
            return judgeValue > threshold;
        }

        //MarkCategoryJudgeDigitalMark用（セグメントのみ）
        public override double getSegmentValue(double unitX, double unitY, double unitWidth, double unitHeight, string markValue, float horizontalResolution, float verticalResolution, int bmpWidth, int bmpHeight, integralImage jpgIntegralImg, MarkCategoryJudgeDigitalMark.segmentPosition peakXYDv, int Angle, uint offBits, byte[] byteArray, bool isDebugMode)
        {
            throw new System.NotImplementedException();
        }
    }

}
