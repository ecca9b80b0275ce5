/*
 * Scores how heavily a check-mark unit is filled and turns that score into the unit's value. Both
 * GetJudgeValue overloads build a UnitValue from the unit row, the category's first mark area and
 * the score from JudgeUnitValue. JudgeUnitValue widens the unit rectangle, maps it onto a
 * bottom-up 32-bit pixel buffer, whitens line-like pixels with RemoveBorder, and sums per-pixel
 * judgements. RemoveBorder writes into the caller's byteArray, so later units judged on the same
 * buffer see those whitened pixels. GetUnitValue compares the score with the check threshold and
 * returns the mark value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Drawing;
using Core;
using Definition;
using static Definition.Enums;
using static Definition.SheetInfoEntity;
using System.Data;

namespace CommonReaderBL
{
    /// <summary>
    /// 選択マークを判定する
    /// </summary>
    class MarkUnitJudge_check : MarkUnitJudge
    {
        public override UnitValue GetJudgeValue(long newUnitValueID, int imageFileOrderNumber, Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, Definition.ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, Core.LocationAdjuster locationAdjuster, bool isDebugMode, long markAreaID, long markCategoryID, System.Data.DataRow unit, integralImage jpgIntegralImg = null, MarkCategoryJudgeDigitalMark.segmentPosition peakXYDv = null)
        {
            // The ID is parsed from its string form, so the column may hold any numeric type whose
            // text is an integer.
            var markUnitID = int.Parse(unit["ID"].ToString());

            var x = unit.Field<double>("x");
            var y = unit.Field<double>("y");
            var width = unit.Field<double>("width");
            var height = unit.Field<double>("height");
            //セグメント値
            var segmentValue = unit.Field<string>("markValue");
            // JudgeUnitValue looks the unit up again by ID and takes its rectangle from the sheet
            // definition.
            var judgeValue = JudgeUnitValue(markUnitID, scannedDataEntity, sheetInfoEntity, readSettingEntity, byteArray, (int)offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, isDebugMode);
            var markCategory = sheetInfoEntity.getMarkCategory((int)markCategoryID);
            // The value type always comes from the first mark area of the category, while
            // MarkAreaID comes from the caller.
            var markArea = sheetInfoEntity.GetMarkAreas((int)markCategoryID)[0];
            //エリアの値の種類を取得する。
            var markAreaValueType = (Enums.MarkAreaValueType)(int)markArea.Field<long>("valueType");
            //ユニットの種類を取得する。
            var markUnitType = (Enums.MarkUnitType)(int)unit.Field<long>("type");

            var unitValueID = newUnitValueID;

            UnitValue unitValueEntity = new UnitValue();

            unitValueEntity.UnitValueID = unitValueID;
            unitValueEntity.ImageFileOrderNumber = imageFileOrderNumber;
            unitValueEntity.MarkCategoryID = markCategoryID;
            unitValueEntity.MarkAreaID = markAreaID;
            unitValueEntity.MarkAreaValueType = (int)markAreaValueType;
            unitValueEntity.MarkUnitID = markUnitID;
            unitValueEntity.UnitType = (int)markUnitType;
            unitValueEntity.MarkValue = segmentValue;
            unitValueEntity.JudgeValue = judgeValue;

            return unitValueEntity;
        }

        /// <summary>
        /// Builds the same UnitValue as the overload above; MarkCategoryJudgeMarkArea calls this
        /// one, passing the page number.
        /// </summary>
        public override UnitValue GetJudgeValue(long newUnitValueID, int imageFileOrderNumber, Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, Definition.ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, Core.LocationAdjuster locationAdjuster, bool isDebugMode, long markAreaID, long markCategoryID, System.Data.DataRow unit, int PageNumber, integralImage jpgIntegralImg = null, MarkCategoryJudgeDigitalMark.segmentPosition peakXYDv = null)
        {
            var markUnitID = int.Parse(unit["ID"].ToString());

            var x = unit.Field<double>("x");
            var y = unit.Field<double>("y");
            var width = unit.Field<double>("width");
            var height = unit.Field<double>("height");
            //セグメント値
            var segmentValue = unit.Field<string>("markValue");
            var judgeValue = JudgeUnitValue(markUnitID, scannedDataEntity, sheetInfoEntity, readSettingEntity, byteArray, (int)offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, isDebugMode);
            var markCategory = sheetInfoEntity.getMarkCategory((int)markCategoryID);
            var markArea = sheetInfoEntity.GetMarkAreas((int)markCategoryID)[0];
            //エリアの値の種類を取得する。
            var markAreaValueType = (Enums.MarkAreaValueType)(int)markArea.Field<long>("valueType");
            //ユニットの種類を取得する。
            var markUnitType = (Enums.MarkUnitType)(int)unit.Field<long>("type");

            var unitValueID = newUnitValueID;

            UnitValue unitValueEntity = new UnitValue();

            unitValueEntity.UnitValueID = unitValueID;
            unitValueEntity.ImageFileOrderNumber = imageFileOrderNumber;
            unitValueEntity.MarkCategoryID = markCategoryID;
            unitValueEntity.MarkAreaID = markAreaID;
            unitValueEntity.MarkAreaValueType = (int)markAreaValueType;
            unitValueEntity.MarkUnitID = markUnitID;
            unitValueEntity.UnitType = (int)markUnitType;
            unitValueEntity.MarkValue = segmentValue;
            unitValueEntity.JudgeValue = judgeValue;

            return unitValueEntity;
        }

        /// <summary>
        /// ユニット領域の塗り濃度を算出する。
        /// </summary>
        /// <param name="markUnitID"></param>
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
        /// <returns></returns>
        private double JudgeUnitValue(int markUnitID, Definition.ScannedDataEntity ScannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, Definition.ReadSettingEntity readSettingEntity, byte[] byteArray, int offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, Core.LocationAdjuster locationAdjuster, bool isDebugMode)
        {
            var markUnit = sheetInfoEntity.GetMarkUnit(markUnitID);
            // The parent category supplies foreColor, which selects how each pixel is judged.
            var markCategory = sheetInfoEntity.GetParentCategory(markUnitID);

            RectangleF milliRect = locationAdjuster.Adjust(
                new RectangleF(
                    (float)markUnit.Field<double>("x"),
                    (float)markUnit.Field<double>("y"),
                    (float)markUnit.Field<double>("width"),
                    (float)markUnit.Field<double>("height")));

            // The rectangle grows by 0.5 on every side. For example, x 10 with width 4 becomes 9.5
            // with width 5.
            double tempX = milliRect.Location.X - 0.5f;
            double tempY = milliRect.Location.Y - 0.5f;
            double tempWidth = milliRect.Width + 1.0f;
            double tempHeight = milliRect.Height + 1.0f;

            //ピクセルに変換する
            int pixelPosX = (int)ImageControler.ConvertMillimeterToPixel(tempX, horizontalResolution);
            // Casting truncates, so the pixel box can be up to one pixel smaller than the exact
            // conversion.
            int pixelPosY = (int)ImageControler.ConvertMillimeterToPixel(tempY, verticalResolution);
            int pixelWidth = (int)ImageControler.ConvertMillimeterToPixel(tempWidth, horizontalResolution);
            int pixelHeight = (int)ImageControler.ConvertMillimeterToPixel(tempHeight, verticalResolution);

            //ユニット領域の左上の座標を、左下開始の座標に変換する。
            //　　　　↑・Y０
            //　　　　→←Y１
            //　　　　＝＝＝
            //０　１　２Ｘ
            pixelPosY = bmpHeight - pixelPosY - 1;

            PixelJudge pixelJudge = PixelJudge.NewPixelJudge(markCategory.Field<string>("foreColor"));
            // Each pixel takes 4 bytes in the buffer.
            const int PIXELFORMAT_BYTESIZE = 4;

            double grayCount = 0;
            // Border pixels are whitened before counting, so straight printed lines through the
            // unit add little to the score.
            RemoveBorder(pixelPosX, pixelPosY, pixelHeight, pixelWidth, ref byteArray, pixelJudge, offBits, PIXELFORMAT_BYTESIZE, bmpWidth, bmpHeight);
            // Byte offset is offBits + 4 × (bmpWidth × row + column), with rows stored bottom-up
            // after the flip above. The loop starts at the unit's top row and moves down the image
            // by lowering the offset.
            uint position = (uint)(offBits + PIXELFORMAT_BYTESIZE * (bmpWidth * pixelPosY + pixelPosX));
            // After a row the offset has advanced pixelWidth pixels; subtracting bmpWidth +
            // pixelWidth pixels returns to the start column one image row lower. For example, with
            // bmpWidth 2480 and pixelWidth 40, +160 bytes then −10080 bytes nets −9920, one full
            // row.
            uint nextLine = (uint)(PIXELFORMAT_BYTESIZE * ((bmpWidth) + pixelWidth));
            {
                for (int y = 0; y <= pixelHeight - 1; y++)
                {
                    for (int x = 0; x <= pixelWidth - 1; x++)
                    {
                        // Pixels whose offset falls outside the buffer are skipped and add
                        // nothing.
                        if (position >= 0 && position < byteArray.Length - 2)
                        {
                            // Bytes at +2, +1 and +0 are passed in that order, so the buffer is
                            // read with blue at the lowest address.
                            var judge = pixelJudge.GetJudgeValue(byteArray[position + 2], byteArray[position + 1], byteArray[position + 0]);
                            // A positive judgement adds its value, a negative one subtracts a
                            // fixed 0.05, and zero changes nothing. For example, 100 pixels at 1
                            // and 20 negative pixels give 99.
                            if (judge > 0)
                            {
                                grayCount += judge;
                            }
                            else if (judge < 0)
                            {
                                grayCount -= 0.05;
                            }
                        }
                        position += PIXELFORMAT_BYTESIZE;
                    }
                    position -= nextLine;
                }
            }

            // The debug box uses the unwidened rectangle in top-down coordinates, so it shows the
            // configured unit and not the sampled area.
            if (isDebugMode)
            {
                double tempX2 = milliRect.Location.X;
                double tempY2 = milliRect.Location.Y;
                double tempWidth2 = milliRect.Width;
                double tempHeight2 = milliRect.Height;

                //ピクセルに変換する
                int pixelPosX2 = (int)ImageControler.ConvertMillimeterToPixel(tempX2, horizontalResolution);
                int pixelPosY2 = (int)ImageControler.ConvertMillimeterToPixel(tempY2, verticalResolution);
                int pixelWidth2 = (int)ImageControler.ConvertMillimeterToPixel(tempWidth2, horizontalResolution);
                int pixelHeight2 = (int)ImageControler.ConvertMillimeterToPixel(tempHeight2, verticalResolution);
                DebugImageCreator.debugImageCreator.DrawRectangle(Color.Red, pixelPosX2, pixelPosY2, pixelWidth2, pixelHeight2);
            }

            // The sum is scaled by 30; check thresholds in GetUnitValue are compared against this
            // scaled value (99 becomes 2970).
            grayCount *= 30;
            // Every score is written to the console, in debug mode or not.
            System.Console.WriteLine(grayCount.ToString());
            return grayCount;
        }

        /// <summary>
        /// Two passes collect pixel offsets to whiten. The first scans each unit row and the second
        /// each column; a line qualifies when at least 70% of the unit width is non-whitish, and in
        /// a qualifying line the pixels JudgeCheckMarkEdge accepts are recorded. Writes happen only
        /// after both passes, so the column pass counts the original pixels.
        /// </summary>
        private void RemoveBorder(double unitX, double unitY, int unitHeight, int unitWidth, ref byte[] byteArray, PixelJudge pixelJudge, int offBits, int PIXELFORMAT_BYTESIZE, int bmpWidth, int bmpHeight)
        {
            // 1.記入者が枠線上を塗りつぶし、線が消えているかもしれない。
            // 2.枠線を物理的にずらされ、記入者に描かれてしまったケースもあり、気休め程度にやっておく。
            // →結果、下地と記入の間に演算を行い、値が突出して大きい枠線を消しておく。
            //   演算がうまくいっても、枠線消失により、溝がなくて実線化しているものは認識できないかもしれない。
            // 色の差分をとり、枠線を消す。
            uint position = (uint)offBits + (uint)(int)(PIXELFORMAT_BYTESIZE * (bmpWidth * unitY + unitX));
            // The same threshold, based on width, is used for rows and for columns; for example,
            // width 40 gives 28.
            double ok = (unitWidth * 0.7);

            List<uint> removeTempList = new List<uint>();
            int nextline = PIXELFORMAT_BYTESIZE * (bmpWidth + unitWidth);

            //縦移動
            for (int i = 0; i < unitHeight; i++)
            {
                // rewind keeps the row start so the same row can be swept again for removal once
                // the count is known.
                uint rewind = position;
                int checkCount = 0;
                for (int checkx = 0; checkx < unitWidth; checkx++)
                {
                    if (position < byteArray.Length - 2 && !pixelJudge.JudgeWhitish(byteArray[position + 2], byteArray[position + 1], byteArray[position + 0]))
                    {
                        checkCount++;//塗り密度が濃すぎると枠線消去のトリガーとなる
                    }
                    position += (uint)PIXELFORMAT_BYTESIZE;
                }

                // Only rows dense enough to look like a ruled line are cleared.
                if (checkCount >= ok)
                {
                    //横移動
                    for (int checkx = 0; checkx <= unitWidth; checkx++)
                    {
                        if (rewind < byteArray.Length - 2 && pixelJudge.JudgeCheckMarkEdge(byteArray[rewind + 2], byteArray[rewind + 1], byteArray[rewind]))
                        {
                            // Only the three bytes the pixel judge reads are recorded; the fourth
                            // byte of the pixel is left as it is.
                            removeTempList.Add(rewind + 2);     //XBGR(32bit)なのでX
                            removeTempList.Add(rewind + 1);     //XBGR(32bit)なのでB
                            removeTempList.Add(rewind + 0);     //XBGR(32bit)なのでG
                        }
                        rewind += (uint)PIXELFORMAT_BYTESIZE;
                    }
                }
                position -= (uint)nextline;
            }

            // Back to the unit's top-left offset for the column pass, where one step down is now
            // exactly one image row.
            position = (uint)offBits + (uint)(int)(PIXELFORMAT_BYTESIZE * (bmpWidth * unitY + unitX));
            nextline = PIXELFORMAT_BYTESIZE * (bmpWidth);
            //横移動
            for (int checkx = 0; checkx <= unitWidth; checkx++)
            {
                //縦移動
                uint positionTemp = position;
                uint rewind = position;
                int checkCount = 0;
                for (int i = 0; i < unitHeight; i++)
                {
                    if (positionTemp < byteArray.Length - 2 && !pixelJudge.JudgeWhitish(byteArray[positionTemp + 2], byteArray[positionTemp + 1], byteArray[positionTemp + 0]))
                    {
                        checkCount++;//塗り密度が濃すぎると枠線消去のトリガーとなる
                    }
                    // Subtracting one row of bytes moves one pixel down the image in this
                    // bottom-up buffer.
                    positionTemp -= (uint)nextline;
                }

                if (checkCount >= ok)
                {
                    //縦移動
                    for (int i = 0; i < unitHeight; i++)
                    {
                        if (rewind < byteArray.Length - 2 && pixelJudge.JudgeCheckMarkEdge(byteArray[rewind + 2], byteArray[rewind + 1], byteArray[rewind]))
                        {
                            removeTempList.Add(rewind + 2);     //XBGR(32bit)なのでX
                            removeTempList.Add(rewind + 1);     //XBGR(32bit)なのでB
                            removeTempList.Add(rewind + 0);     //XBGR(32bit)なのでG
                        }
                        rewind -= (uint)nextline;
                    }
                }
                // Moves one pixel right to the next column.
                position += (uint)PIXELFORMAT_BYTESIZE;
            }

            //削除リストのピクセルデータを真っ白に無理矢理変更
            foreach (uint removePosition in removeTempList)
            {
                // Setting these bytes to 255 makes the pixel white for every later read of the
                // same buffer, including other units on this page.
                byteArray[removePosition] = 255;
            }
        }

        /// <summary>
        /// A unit counts as marked only when its score is above the check threshold. The returned
        /// value is the one ScannedDataEntity holds for the unit, or the unit's own MarkValue when
        /// that is empty; an unmarked unit returns an empty string. The dictionary must contain a
        /// check entry.
        /// </summary>
        public override string GetUnitValue(UnitValue unitValue, Dictionary<MarkUnitType, double> threshold, ScannedDataEntity ScannedDataEntity, ReadSettingEntity readSettingEntity)
        {
            //B = Black の略
            double unitJudgeValueForB = unitValue.JudgeValue;
            double thresholdForB = threshold[Enums.MarkUnitType.check];
            if (CheckUnitMarked(unitJudgeValueForB, thresholdForB))
            {
                int markUnitID = (int)unitValue.MarkUnitID;
                var result = ScannedDataEntity.GetMarkValue(markUnitID);
                if (result.Length == 0 )
                {
                    result = unitValue.MarkValue;
                }
                return result;
            }
            return "";
        }

        private bool CheckUnitMarked(double judgeValue, double threshold)
        {
            // A score exactly equal to the threshold counts as unmarked.
            return judgeValue > threshold;
        }

        //MarkCategoryJudgeDigitalMark用
        public override double getSegmentValue(double unitX, double unitY, double unitWidth, double unitHeight, string markValue, float horizontalResolution, float verticalResolution, int bmpWidth, int bmpHeight, integralImage jpgIntegralImg, MarkCategoryJudgeDigitalMark.segmentPosition peakXYDv, int Angle, uint offBits, byte[] byteArray, bool isDebugMode)
        {
            throw new NotImplementedException();
        }
    }
}
