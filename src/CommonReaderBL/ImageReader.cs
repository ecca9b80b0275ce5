using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

using Core;

namespace CommonReaderBL
{
    /// <summary>
    /// Every member is static, so the only shared values are the constants, the public
    /// ADJUSTPOINT_MINLENGTH and the debug drawing target used when isDebugMode is set. A top-down
    /// pixel row y becomes buffer row bmpHeight - y - 1, so buffer row 0 is the bottom of the page.
    /// Blue, green and red sit at byte offsets 0, 1 and 2 of each pixel, and the fourth byte is
    /// never read. PIXELFORMAT_BYTESIZE is used only by GetJudgeValue; the mark searches step by a
    /// literal 4, so both assume 4-byte pixels.
    /// </summary>
    class ImageReader
    {
        /// <summary>
        /// ピクセルフォーマット。
        /// 画像処理クラスの作成に合わせて、32bit(4byte)で固定。
        /// </summary>
        private const Int32 PIXELFORMAT_BYTESIZE = 4;

        /// <summary>
        /// しきい値識別子。
        /// この値未満なら、黒色のピクセルとみなす。
        /// </summary>
        private const Int32 THRESHOLD_IDENTIFIER = 240;

        /// <summary>
        /// 四角マーク検索の最少長さ（マークの長さに対する比率）。
        /// </summary>
        public static double ADJUSTPOINT_MINLENGTH = 0.6;

        /// <summary>
        /// 四角マークの位置
        /// </summary>
        public enum AdjustPointPositionEnum : int
        {
            /// <summary>
            /// Selects the page corner whose mark is being sought. When SearchPointCenter finds
            /// several candidates it keeps the one nearest this corner, and any other underlying
            /// value makes it throw ArgumentException in that case.
            /// </summary>
            LeftTop = 1,
            RightTop = 2,
            LeftBottom = 3,
            RightBottom = 4,
        }

        #region 四角マーク認識処理
        /// <summary>
        /// 四角マークの認識処理のベース処理
        /// </summary>
        /// <param name="imgAdjustPointX"></param>
        /// <param name="imgAdjustPointY"></param>
        /// <param name="orgAdjustPointX"></param>
        /// <param name="orgAdjustPointY"></param>
        /// <param name="adjustPointWidth"></param>
        /// <param name="adjustPointHeight"></param>
        /// <param name="mmSearchW"></param>
        /// <param name="mmSearchH"></param>
        /// <param name="byteArray"></param>
        /// <param name="offBits"></param>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <param name="isTop"></param>
        /// <param name="sheetWidth"></param>
        /// <param name="sheetHeight"></param>
        /// <param name="isDebugMode"></param>
        /// <param name="useCoefficientOfExtension"></param>
        /// <param name="adjustPointPosition"></param>
        /// <returns></returns>
        public static bool SearchAdjustPointBase(
            out double imgAdjustPointX, out double imgAdjustPointY, double orgAdjustPointX,
            double orgAdjustPointY, double adjustPointWidth, double adjustPointHeight, double mmSearchW,
            double mmSearchH, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight,
            double horizontalResolution, double verticalResolution,
            bool isTop, double sheetWidth, double sheetHeight, bool isDebugMode,
            bool useCoefficientOfExtension, AdjustPointPositionEnum adjustPointPosition)
        {
            // When set, every millimetre input is scaled per axis by how much larger the image is
            // than the sheet would be at the stated resolution, so a stretched or shrunk scan is
            // still searched at the right spot. The scaled values are also the ones handed on, and
            // on failure the scaled expected position is what gets returned.
            if (useCoefficientOfExtension)
            {
                Double coefficientOfExtensionWidth = GetCoefficientOfExtension(sheetWidth, bmpWidth, horizontalResolution);
                Double coefficientOfExtensionHeight = GetCoefficientOfExtension(sheetHeight, bmpHeight, verticalResolution);
                orgAdjustPointX *= coefficientOfExtensionWidth;
                orgAdjustPointY *= coefficientOfExtensionHeight;
                adjustPointWidth *= coefficientOfExtensionWidth;
                adjustPointHeight *= coefficientOfExtensionHeight;
                mmSearchW *= coefficientOfExtensionWidth;
                mmSearchH *= coefficientOfExtensionHeight;
            }

            // 画像処理に用いる値へ、単位を変更
            double measureW = (Int32)ImageControler.ConvertMillimeterToPixel(adjustPointWidth, horizontalResolution);
            // Mark size in whole pixels, with the fraction cut off by the cast. SearchPointCenter
            // uses these sizes for its 60 percent length tests and its 15 percent gap limits.
            double measureH = (Int32)ImageControler.ConvertMillimeterToPixel(adjustPointHeight, verticalResolution);
            Int32 overallW = 0;
            Int32 overallH = 0;
            // overallW and overallH become the lower-left buffer pixel of the search window. They
            // start at the expected mark centre, with the vertical position flipped to a bottom-up
            // row, and are then moved back by half the window on each axis. Both isTop branches
            // compute the same row because both offsets are zero.
            overallW = (Int32)ImageControler.ConvertMillimeterToPixel(orgAdjustPointX, horizontalResolution);
            if (isTop)
            {
                Int32 offsetTop = 0;
                overallH = (bmpHeight - (Int32)ImageControler.ConvertMillimeterToPixel(orgAdjustPointY + offsetTop, verticalResolution)) - 1;
            }
            else
            {
                Int32 offsetBottom = 0;
                overallH = (bmpHeight - (Int32)ImageControler.ConvertMillimeterToPixel(orgAdjustPointY - offsetBottom, verticalResolution)) - 1;
            }
            double searchW_pix = ImageControler.ConvertMillimeterToPixel(mmSearchW, horizontalResolution);
            double searchH_pix = ImageControler.ConvertMillimeterToPixel(mmSearchH, verticalResolution);
            // Example: an expected centre at pixel column 400 and buffer row 3000, with a 120 by
            // 80 pixel window, gives a window starting at column 340 and row 2960.
            overallW -= Convert.ToInt32(searchW_pix / 2.0);
            overallH -= Convert.ToInt32(searchH_pix / 2.0);

            // サーチ範囲を描画
            if (isDebugMode)
            {
                // The debug rectangle is drawn in top-down pixel coordinates, so each buffer row
                // is flipped back as bmpHeight minus the row.
                DebugImageCreator.debugImageCreator.DrawLine(Color.Blue, overallW, bmpHeight - overallH, overallW + (int)searchW_pix, bmpHeight - overallH);
                DebugImageCreator.debugImageCreator.DrawLine(Color.Blue, overallW, bmpHeight - overallH, overallW, bmpHeight - (overallH + (int)searchH_pix));
                DebugImageCreator.debugImageCreator.DrawLine(Color.Blue, overallW, bmpHeight - (overallH + (int)searchH_pix), overallW + (int)searchW_pix, bmpHeight - (overallH + (int)searchH_pix));
                DebugImageCreator.debugImageCreator.DrawLine(Color.Blue, overallW + (int)searchW_pix, bmpHeight - overallH, overallW + (int)searchW_pix, bmpHeight - (overallH + (int)searchH_pix));
            }

            Int32 checkMarkCenterX = 0;
            Int32 checkMarkCenterY = 0;

            // 四角の中心座標を検索して、変数に格納。
            // 検索に失敗していたら、偏位量を0にするためにreturn
            if (!SearchPointCenter(
                           out checkMarkCenterX, out checkMarkCenterY,
                           orgAdjustPointX, orgAdjustPointY, byteArray, offBits,
                           bmpWidth, bmpHeight,
                           horizontalResolution, verticalResolution,
                           sheetWidth, sheetHeight, adjustPointPosition,
                           measureW, measureH, overallW, overallH,
                           searchW_pix, searchH_pix, isDebugMode))
            {
                imgAdjustPointX = orgAdjustPointX;
                imgAdjustPointY = orgAdjustPointY;
                return false;
            }
            else
            {
                // These pixel values only fill the out parameters for now; SearchMaxPointBase
                // below overwrites both with top-down millimetre results, so callers never receive
                // pixel coordinates from this method.
                imgAdjustPointX = checkMarkCenterX;
                imgAdjustPointY = checkMarkCenterY;
            }

            // 四角のちょうど中心座標を検索する。
            Boolean rtn = SearchMaxPointBase(
                                out imgAdjustPointX, out imgAdjustPointY,
                                checkMarkCenterX, checkMarkCenterY, adjustPointWidth,
                                adjustPointHeight, adjustPointWidth, adjustPointHeight,
                                byteArray, offBits, bmpWidth, bmpHeight,
                                horizontalResolution, verticalResolution);

            // The refinement passes the mark size as both box size and search size, so it moves at
            // most half a mark from the coarse centre on each axis. Its result is already in
            // top-down millimetres, which is why the red cross is drawn without a row flip.
            if (isDebugMode & rtn)
            {
                Int32 forDrawX = (int)ImageControler.ConvertMillimeterToPixel(imgAdjustPointX, horizontalResolution);
                Int32 forDrawY = (int)ImageControler.ConvertMillimeterToPixel(imgAdjustPointY, verticalResolution);
                DebugImageCreator.debugImageCreator.DrawLine(Color.Red, forDrawX - 8, forDrawY, forDrawX + 8, forDrawY);
                DebugImageCreator.debugImageCreator.DrawLine(Color.Red, forDrawX, forDrawY - 8, forDrawX, forDrawY + 8);
            }

            // True only when both stages succeed and the refined box is more than 40 percent
            // black. A false result from the refinement still carries the refined coordinates,
            // unlike the coarse-failure branch, which returns the expected position.
            return rtn;
        }

        /// <summary>
        /// 四角マークの中心座標を検索
        /// </summary>
        /// <param name="blkXcenter">座標(Ｘ)</param>
        /// <param name="blkYcenter">座標(Ｙ)</param>
        /// <param name="orgAdjustPointX"></param>
        /// <param name="orgAdjustPointY"></param>
        /// <param name="byteArray"></param>
        /// <param name="offBits"></param>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <param name="sheetWidth"></param>
        /// <param name="sheetHeight"></param>
        /// <param name="adjustPointPosition"></param>
        /// <param name="markW"></param>
        /// <param name="markH"></param>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="searchW"></param>
        /// <param name="searchH"></param>
        /// <param name="isDebugMode"></param>
        /// <returns></returns>
        private static Boolean SearchPointCenter(out Int32 blkXcenter, out Int32 blkYcenter, double orgAdjustPointX,
            double orgAdjustPointY, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight,
            double horizontalResolution, double verticalResolution, double sheetWidth, double sheetHeight,
            AdjustPointPositionEnum adjustPointPosition, Double markW, Double markH,
            Int32 startX, Int32 startY, Double searchW, Double searchH, Boolean isDebugMode)
        {
            // Works in buffer pixels throughout: startX and startY are the lower-left corner of
            // the window, and the returned centre is a column plus a bottom-up row. The method
            // turns the window into black and white bits, splits it into candidate marks by
            // columns, confirms each candidate by rows, and then picks one candidate.
            int blackCount;
            int markStart;
            int markEnd;
            int whiteCount;
            // byteArrayの添え字。[3]は、アルファチャンネル
            int pixelIndex = Convert.ToInt32(offBits + 4.0 * ((bmpWidth * startY) + startX));
            // サーチして格納するBitArray
            BitArray arrayCheckMarkOld = new BitArray(((int)searchW + 1) * ((int)searchH + 1));
            int blue;
            int green;
            int red;
            Int32 bitIndex = 0;
            // Bits are stored row by row in buffer order, searchW + 1 per row, so bit row 0 is the
            // lowest image row of the window. The loops compare against the double sizes, which
            // gives the same count as the truncated sizes used for the array length, for example
            // 81 rows for a searchH of 80.7.
            for (Int32 row = 0; row <= searchH; row++)
            {
                // Rows outside the image, including buffer row 0, count as white, yet pixelIndex
                // still advances by four bytes per bit so that later rows stay aligned with their
                // pixel bytes.
                if ((startY + row <= 0) || (startY + row >= bmpHeight))
                {
                    for (Int32 col = 0; col <= searchW; col++)
                    {
                        arrayCheckMarkOld[bitIndex] = false;
                        pixelIndex += 4;
                        bitIndex++;
                    }
                }
                else
                {
                    for (Int32 col = 0; col <= searchW; col++)
                    {
                        // Column 0 and columns at or past the right edge count as white. Without
                        // this test, a window that runs past a side edge would read pixels from
                        // the neighbouring buffer row.
                        if ((startX + col <= 0) || (startX + col >= bmpWidth))
                        {
                            arrayCheckMarkOld[bitIndex] = false;
                        }
                        else
                        {
                            // An index outside byteArray lands in the catch and leaves the bit at
                            // its initial false, so such a pixel counts as white.
                            try
                            {
                                // ピクセル格納。B,G,R
                                blue = byteArray[pixelIndex];
                                green = byteArray[pixelIndex + 1];
                                red = byteArray[pixelIndex + 2];
                                if (ascribesBlack(blue, green, red))
                                {
                                    arrayCheckMarkOld[bitIndex] = true;
                                }
                                else
                                {
                                    arrayCheckMarkOld[bitIndex] = false;
                                }
                            }
                            catch (Exception)
                            {
                                //  画像データの範囲外を参照した時、ここに来る。
                            }
                        }
                        // byteArrayにて、
                        // 一つのピクセルを構成する指定色の４バイト分ずらす
                        pixelIndex += 4;
                        bitIndex++;
                    }
                }
                // 次の段の最初のピクセルまでの距離。
                pixelIndex += 4 * (bmpWidth - ((Int32)searchW) - 1);
            }

            // State for the column pass. blackLineCount counts qualifying columns in the current
            // run, gapCount counts weak columns since the last qualifying one, markStartColumn
            // remembers where the run began, and searchTop to searchBottom limits which rows are
            // scanned once a column has hit the mark. Example: with markW and markH of 20 pixels,
            // gapLimit and verticalGapLimit are 3, a column qualifies with 12 black pixels, and a
            // run needs 12 qualifying columns.
            Int32 blackLineCount = 0;
            markStart = startX;
            markEnd = startX + ((int)searchW);
            Int32 gapLimit = Convert.ToInt32(markW * 0.15);
            Int32 gapCount = 0;
            bitIndex = 0;
            Int32 scanX = 0;
            Int32 verticalGapLimit = Convert.ToInt32(markH * 0.15);
            Int32 searchTop = 0;
            Int32 searchBottom = (Int32)searchH;
            Int32 firstBlackRow = -1;
            Int32 lastBlackRow = -1;
            Int32 markStartColumn = 0;
            whiteCount = 0;
            // Each candidate mark keeps its own copy of the black bits it took from
            // arrayCheckMarkOld in arrayCheckMarkList. Its horizontal centre sits at the same
            // index in xList.
            List<BitArray> arrayCheckMarkList = new List<BitArray>();
            BitArray item = new BitArray(arrayCheckMarkOld.Length);
            List<Int32> xList = new List<Int32>();
            while (scanX <= searchW)
            {
                blackCount = 0;
                whiteCount = 0;
                // Starts at row searchTop of column scanX; adding the row width on each step walks
                // up the column through the buffer rows.
                bitIndex = scanX + (searchTop * (((Int32)searchW) + 1));
                for (Int32 scanY = searchTop; scanY <= searchBottom; scanY++)
                {
                    // Each black bit seen is copied into the current candidate and cleared from
                    // the source, so after the scan rewinds those bits cannot be counted for a
                    // second candidate. Bits cleared for a candidate that is later abandoned also
                    // stay cleared.
                    if (arrayCheckMarkOld[bitIndex])
                    {
                        if (firstBlackRow < 0)
                        {
                            firstBlackRow = scanY;
                        }
                        whiteCount = 0;
                        blackCount += Convert.ToInt32(arrayCheckMarkOld[bitIndex]);
                        item[bitIndex] = arrayCheckMarkOld[bitIndex];
                        arrayCheckMarkOld[bitIndex] = false;
                        lastBlackRow = scanY;
                    }
                    else if (blackCount != 0)
                    {
                        // A white gap longer than 15 percent of the mark height ends the black
                        // run. A run shorter than 60 percent of the height is dropped and counting
                        // restarts further along the column, while a long enough run stops the
                        // column so that black beyond it is left for another candidate.
                        whiteCount++;
                        if (whiteCount > verticalGapLimit)
                        {
                            if (blackCount < (markH * 0.6))
                            {
                                blackCount = 0;
                                whiteCount = 0;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    bitIndex += ((int)searchW) + 1;
                }
                // Once a column holds a long enough run, later columns scan only from one mark
                // height before the first black row seen to one mark height after the last,
                // clamped to the window. This keeps black areas elsewhere in the same columns out
                // of this candidate.
                if (blackCount >= (markH * ADJUSTPOINT_MINLENGTH))
                {
                    searchTop = Math.Max(firstBlackRow - ((int)markH), 0);
                    searchBottom = Math.Min(lastBlackRow + ((int)markH), (int)searchH);
                }
                // Until the minimum number of qualifying columns is reached, each weak column adds
                // to the gap. Once the gap exceeds gapLimit, a partial run is abandoned and the
                // scan resumes at the column after the one where that run began.
                if (blackLineCount <= ((Convert.ToInt32(markW * ADJUSTPOINT_MINLENGTH) - 1)))
                {
                    if (blackCount < Convert.ToInt32(markH * ADJUSTPOINT_MINLENGTH))
                    {
                        // With blackLineCount at zero nothing is reset here and gapCount stays
                        // above the limit, so the next qualifying column starts a fresh run at
                        // once.
                        if (gapCount > gapLimit)
                        {
                            if (blackLineCount > 0)
                            {
                                blackLineCount = 0;
                                scanX = markStartColumn;
                                item = new BitArray(arrayCheckMarkOld.Length);
                                searchTop = 0;
                                searchBottom = (Int32)searchH;
                                firstBlackRow = -1;
                                lastBlackRow = -1;
                                gapCount = 0;
                            }
                        }
                        else
                        {
                            gapCount++;
                        }
                    }
                    else
                    {
                        gapCount = 0;
                        if (blackLineCount == 0)
                        {
                            markStart = startX + scanX;
                            markStartColumn = scanX;
                        }
                        blackLineCount++;
                    }
                }
                else if (blackCount < (markH * ADJUSTPOINT_MINLENGTH))
                {
                    // Once the run is wide enough, more than gapLimit weak columns close the mark,
                    // and markEnd backs off by gapCount to one column past the last qualifying
                    // column. Example: with qualifying columns 10 to 29 and gapLimit 3, the mark
                    // closes at column 34 with gapCount 4, so markEnd is startX + 30 and the
                    // centre is startX + 20.
                    if (gapCount > gapLimit)
                    {
                        markEnd = (startX + scanX) - gapCount;
                        arrayCheckMarkList.Add(item);
                        item = new BitArray(arrayCheckMarkOld.Length);
                        // Convert.ToInt32 rounds halves to the even integer, so a centre of 20.5
                        // becomes 20 and a centre of 21.5 becomes 22.
                        xList.Add(Convert.ToInt32((((double)markStart) + markEnd) / 2.0));
                        blackLineCount = 0;
                        // Rewinding to the first column of the closed mark without advancing
                        // rescans those columns over the full window height. The mark's own bits
                        // are already cleared, so only other black areas above or below it can
                        // form the next candidate.
                        scanX = markStartColumn;
                        searchTop = 0;
                        searchBottom = (Int32)searchH;
                        firstBlackRow = -1;
                        lastBlackRow = -1;
                        gapCount = 0;
                        continue;
                    }
                    else
                    {
                        gapCount++;
                    }
                }
                else
                {
                    gapCount = 0;
                }
                scanX++;
            }
            // After the last column, a run that reached the minimum width is kept even though no
            // closing gap was found, and a shorter run is dropped. The search fails here only when
            // no candidate was closed earlier either.
            if (blackLineCount < ((Int32)(markW * ADJUSTPOINT_MINLENGTH)))
            {
                if (arrayCheckMarkList.Count == 0)
                {
                    blkXcenter = 0;
                    blkYcenter = 0;
                    return false;
                }
            }
            else
            {
                arrayCheckMarkList.Add(item);
                item = new BitArray(arrayCheckMarkOld.Length);
                xList.Add(Convert.ToInt32((((double)markStart) + markEnd) / 2.0));
            }
            List<Int32> yList = new List<Int32>();
            Int32 markIndex = 0;
            while (markIndex < arrayCheckMarkList.Count)
            {
                // Each candidate is checked row by row over its own bits only, using the same run
                // rules with rows and columns swapped. A row qualifies with at least 60 percent of
                // markW black, and the run must reach 60 percent of markH rows. The run's middle
                // becomes the candidate's vertical centre, as a bottom-up buffer row.
                blackLineCount = 0;
                markStart = startY;
                markEnd = startY + ((int)searchH);
                gapLimit = Convert.ToInt32(markH * 0.15);
                gapCount = 0;
                bitIndex = 0;
                for (Int32 scanRow = 0; scanRow <= searchH; scanRow++)
                {
                    blackCount = 0;
                    for (Int32 scanCol = 0; scanCol <= searchW; scanCol++)
                    {
                        if (arrayCheckMarkList[markIndex][bitIndex])
                            blackCount++;
                        bitIndex++;
                    }
                    if (blackLineCount <= (Convert.ToInt32(markH * ADJUSTPOINT_MINLENGTH) - 1))
                    {
                        // This test and the short-run test in the column pass use a literal 0.6,
                        // so changing ADJUSTPOINT_MINLENGTH does not move them.
                        if (blackCount < (markW * 0.6))
                        {
                            if (gapCount > gapLimit)
                            {
                                blackLineCount = 0;
                                markStart = startY;
                            }
                            else
                            {
                                gapCount++;
                            }
                        }
                        else
                        {
                            gapCount = 0;
                            if (blackLineCount == 0)
                            {
                                markStart = startY + scanRow;
                            }
                            blackLineCount++;
                        }
                    }
                    else if (blackCount < (markW * ADJUSTPOINT_MINLENGTH))
                    {
                        if (gapCount > gapLimit)
                        {
                            // As in the column pass, markEnd lands one row past the last
                            // qualifying row. The loop stops at the first closed run, so a
                            // candidate yields at most one vertical centre.
                            markEnd = (startY + scanRow) - gapCount;
                            break;
                        }
                        gapCount++;
                    }
                    else
                    {
                        gapCount = 0;
                    }
                }
                // A candidate without enough qualifying rows is removed from both lists without
                // advancing markIndex, which keeps xList and yList aligned by index.
                if (blackLineCount < Convert.ToInt32(markH * ADJUSTPOINT_MINLENGTH))
                {
                    arrayCheckMarkList.RemoveAt(markIndex);
                    xList.RemoveAt(markIndex);
                }
                else
                {
                    yList.Add(Convert.ToInt32((markStart + markEnd) / 2.0));
                    markIndex++;
                }
            }
            if (isDebugMode)
            {
                for (Int32 no = 0; no < xList.Count; no++)
                {
                    int x = xList[no];
                    // yList holds bottom-up rows, so each is flipped to a top-down row before the
                    // orange cross is drawn.
                    int y = bmpHeight - yList[no] - 1;// 反転

                    DebugImageCreator.debugImageCreator.DrawLine(Color.Orange, x - 4, y - 4, x + 4, y + 4);
                    DebugImageCreator.debugImageCreator.DrawLine(Color.Orange, x - 4, y + 4, x + 4, y - 4);
                }
            }
            if (xList.Count == 0)
            {
                blkXcenter = 0;
                blkYcenter = 0;
                return false;
            }
            if (xList.Count == 1)
            {
                blkXcenter = xList[0];
                blkYcenter = yList[0];
            }
            else
            {
                Int32 originX;
                Int32 originY;
                // Corners are given in buffer coordinates, where the top of the page is at row
                // bmpHeight, so LeftTop is (0, bmpHeight) and LeftBottom is (0, 0).
                switch (adjustPointPosition)
                {
                    case AdjustPointPositionEnum.LeftTop:
                        originX = 0;
                        originY = bmpHeight;
                        break;

                    case AdjustPointPositionEnum.RightTop:
                        originX = bmpWidth;
                        originY = bmpHeight;
                        break;

                    case AdjustPointPositionEnum.LeftBottom:
                        originX = 0;
                        originY = 0;
                        break;

                    case AdjustPointPositionEnum.RightBottom:
                        originX = bmpWidth;
                        originY = 0;
                        break;

                    default:
                        throw new ArgumentException();
                }
                // Squared distance is enough for comparing, and the strict less-than keeps the
                // earliest candidate on a tie. Example: on a 3000-row image with LeftTop,
                // candidates at (100, 2900) and (150, 2950) score 10000 + 10000 = 20000 and 22500
                // + 2500 = 25000, so the first is chosen.
                Double minDistance = Double.MaxValue;
                Int32 index = -1;
                Int32 candidate = 0;
                while (candidate < xList.Count)
                {
                    Double distance = Math.Pow((Double)(xList[candidate] - originX), 2.0) + Math.Pow((Double)(yList[candidate] - originY), 2.0);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        index = candidate;
                    }
                    candidate++;
                }
                blkXcenter = xList[index];
                blkYcenter = yList[index];
            }
            return true;
        }

        /// <summary>
        /// 四角のちょうど中心座標を検索
        /// </summary>
        /// <param name="imgAdjustPointX"></param>
        /// <param name="imgAdjustPointY"></param>
        /// <param name="centerX_pix"></param>
        /// <param name="centerY_pix"></param>
        /// <param name="markW_mm"></param>
        /// <param name="markH_mm"></param>
        /// <param name="searchW_mm"></param>
        /// <param name="searchH_mm"></param>
        /// <param name="byteArray"></param>
        /// <param name="offBits"></param>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <returns></returns>
        private static Boolean SearchMaxPointBase(out double imgAdjustPointX, out double imgAdjustPointY, double centerX_pix,
            double centerY_pix, double markW_mm, double markH_mm, double searchW_mm, double searchH_mm, byte[] byteArray,
            uint offBits, int bmpWidth, int bmpHeight, double horizontalResolution, double verticalResolution)
        {
            // Sizes are halved into radii, so a box spans 2*markW+1 by 2*markH+1 pixels around a
            // centre, and centres are tried up to searchW and searchH pixels away from the given
            // one. Convert.ToInt32 rounds halves to even, so a 21-pixel mark gives markW 10 and a
            // 23-pixel mark gives 12.
            Int32 markW = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(markW_mm, horizontalResolution) / 2.0);
            Int32 markH = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(markH_mm, verticalResolution) / 2.0);
            Int32 searchW = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(searchW_mm, horizontalResolution) / 2.0);
            Int32 searchH = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(searchH_mm, verticalResolution) / 2.0);
            // startX and startY are the lowest candidate centre on each axis. The incoming centre
            // is a buffer column and a bottom-up row, as SearchPointCenter returns them.
            Int32 startX = Convert.ToInt32(centerX_pix - searchW);
            Int32 startY = Convert.ToInt32(centerY_pix - searchH);
            // Holds one entry per window row: the black count of that row inside the current box
            // columns.
            Int32[] arrayCheckMarkY = new Int32[((searchH + markH) * 2) + 1];

            // The window extends one radius beyond the candidate centres on every side, so a box
            // around any candidate centre lies inside it. Its lower-left pixel is (startX - markW,
            // startY - markH).
            Int32 pixelCount = bmpWidth * (startY - markH) + (startX - markW);
            Int32 pixelIndex = (Int32)(offBits + (4 * pixelCount));
            BitArray arrayCheckMark = new BitArray((((searchW + markW) * 2) + 1) * (((searchH + markH) * 2) + 1));
            Int32 blue = 0xff;
            Int32 green = 0xff;
            Int32 red = 0xff;
            Int32 bitIndex = 0;
            for (Int32 row = 0; row <= ((searchH + markH) * 2); row++)
            {
                // Rows and columns outside the image, including row or column 0, count as white,
                // and so do reads caught below; the index still advances so that later rows stay
                // aligned.
                if (((startY - markH) + row <= 0) || ((startY - markH) + row >= bmpHeight))
                {
                    for (Int32 col = 0; col <= ((searchW + markW) * 2); col++)
                    {
                        arrayCheckMark[bitIndex] = false;
                        pixelIndex += 4;
                        bitIndex++;
                    }
                }
                else
                {
                    for (Int32 col = 0; col <= ((searchW + markW) * 2); col++)
                    {
                        if (((startX - markW) + col <= 0) || ((startX - markW) + col >= bmpWidth))
                        {
                            arrayCheckMark[bitIndex] = false;
                        }
                        else
                        {
                            try
                            {
                                blue = byteArray[pixelIndex];
                                green = byteArray[pixelIndex + 1];
                                red = byteArray[pixelIndex + 2];
                                if (ascribesBlack(blue, green, red))
                                {
                                    arrayCheckMark[bitIndex] = true;
                                }
                                else
                                {
                                    arrayCheckMark[bitIndex] = false;
                                }
                            }
                            catch (Exception)
                            {
                                arrayCheckMark[bitIndex] = false;
                            }
                        }
                        pixelIndex += 4;
                        bitIndex++;
                    }
                }
                // After a window row of 2(searchW + markW) + 1 pixels, this jumps to the same
                // start column in the next buffer row, assuming rows of exactly bmpWidth pixels.
                pixelIndex += 4 * (bmpWidth - (((searchW + markW) * 2) + 1));
            }

            // maxCount starts below zero, so the first box holding any black becomes the maximum.
            // Every box position that ties the maximum widens the min and max bounds, and a larger
            // count restarts them.
            Int32 maxX = 0;
            Int32 minX = 0;
            Int32 maxY = 0;
            Int32 minY = 0;
            Int32 areaCount = 0;
            Int32 maxCount = -1;
            for (Int32 offsetX = 0; offsetX <= (searchW * 2); offsetX++)
            {
                // For the first box column, each row's count is summed over 2*markW+1 bits and the
                // remaining 2*searchW bits of that row are skipped. After that, each step moves
                // the box right by one column, subtracting the column that leaves and adding the
                // one that enters, so each row costs two bit reads.
                if (offsetX == 0)
                {
                    bitIndex = 0;
                    for (Int32 rowNo = 0; rowNo < arrayCheckMarkY.Length; rowNo++)
                    {
                        for (Int32 k = -markW; k <= markW; k++)
                        {
                            arrayCheckMarkY[rowNo] += Convert.ToInt32(arrayCheckMark[bitIndex]);
                            bitIndex++;
                        }
                        bitIndex += searchW * 2;
                    }
                }
                else
                {
                    Int32 leftIndex = offsetX - 1;
                    Int32 rightIndex = leftIndex + ((markW * 2) + 1);
                    for (Int32 rowNo = 0; rowNo <= (arrayCheckMarkY.Length - 1); rowNo++)
                    {
                        arrayCheckMarkY[rowNo] += (Convert.ToInt32(arrayCheckMark[rightIndex]) - Convert.ToInt32(arrayCheckMark[leftIndex]));
                        leftIndex += ((searchW + markW) * 2) + 1;
                        rightIndex += ((searchW + markW) * 2) + 1;
                    }
                }
                areaCount = 0;
                // Sliding the same way down arrayCheckMarkY gives the black count of the whole box
                // at each vertical offset. The box at offset (offsetX, offsetY) is centred on
                // buffer pixel (startX + offsetX, startY + offsetY).
                for (Int32 offsetY = 0; offsetY <= ((arrayCheckMarkY.Length - (markH * 2)) - 1); offsetY++)
                {
                    if (offsetY == 0)
                    {
                        for (Int32 k = 0; k <= (markH * 2); k++)
                        {
                            areaCount += arrayCheckMarkY[k];
                        }
                    }
                    else
                    {
                        areaCount += arrayCheckMarkY[offsetY + (markH * 2)] - arrayCheckMarkY[offsetY - 1];
                    }
                    // Positions without black are ignored. An all-white window therefore leaves
                    // every bound at 0, and after the flip the result is the bottom-left pixel of
                    // the page.
                    if ((areaCount > 0) && (maxCount <= areaCount))
                    {
                        Int32 pointX = startX + offsetX;
                        Int32 pointY = startY + offsetY;
                        if (maxCount < areaCount)
                        {
                            maxCount = areaCount;
                            maxX = 0;
                            minX = 9999;
                            maxY = 0;
                            minY = 9999;
                        }
                        if (maxX < pointX)
                        {
                            maxX = pointX;
                        }
                        if (pointX < minX)
                        {
                            minX = pointX;
                        }
                        if (maxY < pointY)
                        {
                            maxY = pointY;
                        }
                        if (pointY < minY)
                        {
                            minY = pointY;
                        }
                    }
                }
            }
            // The result is the middle of all positions that tie for the most black, so a box
            // smaller than the printed mark, which fits fully at several offsets, still reports
            // the middle of that plateau. Example: if offsets 3 to 7 all reach the maximum
            // horizontally, the centre column is startX + 5.
            imgAdjustPointX = (maxX + minX) / 2.0;
            imgAdjustPointY = (maxY + minY) / 2.0;
            Boolean flag = false;
            // The best box must be more than 40 percent black, using integer division. Example:
            // with markW and markH of 10 the box has 441 pixels; 180 black pixels give 18000 / 441
            // = 40 and fail, while 181 give 41 and pass.
            if ((((maxCount * 100) / (((markW * 2) + 1) * ((markH * 2) + 1))) > 40))
            {
                flag = true;
            }
            else
            {
                flag = false;
            }
            imgAdjustPointX = ImageControler.ConvertPixelToMillimeter(imgAdjustPointX, horizontalResolution);
            // Turns the buffer row back into a top-down row before converting it to millimetres.
            // The coordinates are written even when the result is false.
            imgAdjustPointY = ImageControler.ConvertPixelToMillimeter((bmpHeight - imgAdjustPointY) - 1.0, verticalResolution);

            return flag;
        }

        /// <summary>
        /// マークの認識処理
        /// </summary>
        /// <param name="imgAdjustPointX"></param>
        /// <param name="imgAdjustPointY"></param>
        /// <param name="orgAdjustPointX"></param>
        /// <param name="orgAdjustPointY"></param>
        /// <param name="adjustPointWidth"></param>
        /// <param name="adjustPointHeight"></param>
        /// <param name="mmSearchW"></param>
        /// <param name="mmSearchH"></param>
        /// <param name="byteArray"></param>
        /// <param name="offBits"></param>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <returns></returns>
        public static Boolean SearchAdjustPoint(out double imgAdjustPointX, out double imgAdjustPointY, double orgAdjustPointX, double orgAdjustPointY, double adjustPointWidth, double adjustPointHeight, double mmSearchW, double mmSearchH, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution)
        {
            // Single-candidate path. It binarises the window, takes the first run of qualifying
            // columns and then the first run of qualifying rows across the whole window, and
            // passes that centre to SearchMaxPoint. Unlike SearchPointCenter it truncates with
            // casts, neither narrows rows nor clears bits, and returns (0, 0) on failure.
            double markW_mm = adjustPointWidth;
            double markH_mm = adjustPointHeight;
            double markW_pix = ImageControler.ConvertMillimeterToPixel(markW_mm, (double)horizontalResolution);
            double markH_pix = ImageControler.ConvertMillimeterToPixel(markH_mm, (double)verticalResolution);
            double searchW_pix = ImageControler.ConvertMillimeterToPixel(mmSearchW, (double)horizontalResolution);
            double searchH_pix = ImageControler.ConvertMillimeterToPixel(mmSearchH, (double)verticalResolution);
            // The window's lower-left pixel: the expected centre, flipped to a bottom-up row and
            // moved back by half the window on each axis.
            Int32 startX = (Int32)(ImageControler.ConvertMillimeterToPixel(orgAdjustPointX, (double)horizontalResolution) - (searchW_pix / 2.0));
            Int32 startY = (Int32)(((bmpHeight - ImageControler.ConvertMillimeterToPixel(orgAdjustPointY, (double)verticalResolution)) - 1.0) - (searchH_pix / 2.0));
            // A negative start wraps when cast to UInt32, and unsigned additions wrap back. Rows
            // and columns outside the image are not read, so by the first row inside the image the
            // index again points at that pixel.
            UInt32 pixelIndex = offBits + ((UInt32)(4 * ((bmpWidth * startY) + startX)));
            BitArray arrayCheckMark = new BitArray((((Int32)searchW_pix) + 1) * (((Int32)searchH_pix) + 1));
            Int32 bitIndex = 0;
            for (Int32 i = 0; i <= ((Int32)searchH_pix); i++)
            {
                if (((startY + i) <= 0) || (bmpHeight <= (startY + i)))
                {
                    for (Int32 j = 0; j <= ((Int32)searchW_pix); j++)
                    {
                        arrayCheckMark[bitIndex] = false;
                        pixelIndex += 4;
                        bitIndex++;
                    }
                }
                else
                {
                    for (Int32 k = 0; k <= ((Int32)searchW_pix); k++)
                    {
                        if (((startX + k) <= 0) || (bmpWidth <= (startX + k)))
                        {
                            arrayCheckMark[bitIndex] = false;
                        }
                        else
                        {
                            try
                            {
                                Int32 blueInt = byteArray[(Int32)pixelIndex];
                                Int32 greenInt = byteArray[(Int32)(pixelIndex + 1)];
                                Int32 redInt = byteArray[(Int32)(pixelIndex + 2)];
                                if (ascribesBlack(blueInt, greenInt, redInt))
                                {
                                    arrayCheckMark[bitIndex] = true;
                                }
                                else
                                {
                                    arrayCheckMark[bitIndex] = false;
                                }
                            }
                            catch
                            {
                            }
                        }
                        pixelIndex += 4;
                        bitIndex++;
                    }
                }
                // 4 * (bmpWidth - searchW) - 4 equals 4 * (bmpWidth - searchW - 1), the number of
                // bytes from the end of this window row to the start of the window in the next
                // buffer row.
                pixelIndex += ((UInt32)((4 * (bmpWidth - ((Int32)searchW_pix))) - 4));
            }
            Int32 lineCount = 0;
            Int32 markStart = startX;
            Int32 markEnd = (Int32)(startX + searchW_pix);
            Int32 gapLimit = (Int32)(markW_pix * 0.15);
            Int32 gapCount = 0;
            bitIndex = 0;
            Int32 scanX = 0;

            Int32 columnBlackCount, rowBlackCount;
            // The column scan reads bits column-wise: each step adds the row width to move up one
            // row, and after a column the index is pulled back to the first row of the next
            // column. Example: a 5 by 3 window visits bits 0, 5 and 10, leaves bitIndex at 15, and
            // 15 + 1 - 15 brings it back to 1.
            while (scanX <= (Int32)searchW_pix)
            {
                columnBlackCount = 0;
                for (Int32 l = 0; l <= (Int32)searchH_pix; l++)
                {
                    if (arrayCheckMark[bitIndex])
                    {
                        columnBlackCount++;
                    }
                    bitIndex += ((Int32)searchW_pix) + 1;
                }
                // Uses the same run rules as SearchPointCenter, with truncated thresholds. A
                // column qualifies with at least 60 percent of markH black, a run needs
                // (Int32)(markW_pix * 0.6) columns, and more than gapLimit weak columns either
                // abandon a short run or end a long one.
                if (lineCount <= ((Int32)(markW_pix * 0.6)) - 1)
                {
                    if (columnBlackCount < (markH_pix * 0.6))
                    {
                        if (gapCount > gapLimit)
                        {
                            lineCount = 0;
                            // gapCount is not cleared on this reset, so each further weak column
                            // resets again until a qualifying column sets it back to zero.
                            markStart = startX;
                        }
                        else
                        {
                            gapCount++;
                        }
                    }
                    else
                    {
                        gapCount = 0;
                        if (lineCount == 0)
                        {
                            markStart = startX + scanX;
                        }
                        lineCount++;
                    }
                }
                else
                {
                    if (columnBlackCount < (markH_pix * 0.6))
                    {
                        if (gapCount > gapLimit)
                        {
                            markEnd = startX + scanX - gapCount;
                            // Only the first run wide enough is used, and markEnd backs off by
                            // gapCount to one column past its last qualifying column.
                            break;
                        }
                        else
                        {
                            gapCount++;
                        }
                    }
                    else
                    {
                        gapCount = 0;
                    }
                }
                bitIndex += (1 - (((Int32)searchW_pix) + 1) * (((Int32)searchH_pix) + 1));
                scanX += 1;
            }
            // If the columns run out before the minimum width is reached, no mark is reported. A
            // run still open at the right edge keeps markEnd at the window's right edge.
            if (lineCount < ((Int32)(markW_pix * 0.6)))
            {
                imgAdjustPointX = 0.0;
                imgAdjustPointY = 0.0;
                return false;
            }
            // The cast truncates the midpoint, so a run from startX + 10 to startX + 31 gives
            // startX + 20.
            Int32 centerX = (Int32)((markStart + markEnd) / 2.0);
            lineCount = 0;
            markStart = startY;
            markEnd = (Int32)(startY + searchH_pix);
            gapLimit = (Int32)(markH_pix * 0.15);
            gapCount = 0;
            bitIndex = 0;
            Int32 scanY = 0;
            // The row pass counts whole window rows directly, since the bits are stored row by
            // row. A row qualifies with 60 percent of markW black, and the run needs 60 percent of
            // markH rows.
            while (scanY <= (Int32)searchH_pix)
            {
                rowBlackCount = 0;
                for (Int32 m = 0; m <= (Int32)searchW_pix; m++)
                {
                    if (arrayCheckMark[bitIndex])
                    {
                        rowBlackCount++;
                    }
                    bitIndex++;
                }
                if (lineCount <= ((Int32)(markH_pix * 0.6)) - 1)
                {
                    if (rowBlackCount < (markW_pix * 0.6))
                    {
                        if (gapCount > gapLimit)
                        {
                            lineCount = 0;
                            markStart = startY;
                        }
                        else
                        {
                            gapCount++;
                        }
                    }
                    else
                    {
                        gapCount = 0;
                        if (lineCount == 0)
                        {
                            markStart = startY + scanY;
                        }
                        lineCount++;
                    }
                }
                else
                {
                    if (rowBlackCount < (markW_pix * 0.6))
                    {
                        if (gapCount > gapLimit)
                        {
                            markEnd = (startY + scanY) - gapCount;
                            break;
                        }
                        else
                        {
                            gapCount++;
                        }
                    }
                    else
                    {
                        gapCount = 0;
                    }
                }
                scanY++;
            }
            if (lineCount < ((Int32)(markH_pix * 0.6)))
            {
                imgAdjustPointX = 0.0;
                imgAdjustPointY = 0.0;
                return false;
            }
            Int32 centerY = (Int32)((markStart + markEnd) / 2.0);
            // The mark size is also passed as the search size, so the refinement looks at most
            // half a mark away from this centre in each direction.
            return SearchMaxPoint(out imgAdjustPointX, out imgAdjustPointY, (double)centerX, (double)centerY, markW_mm, markH_mm, markW_mm, markH_mm, byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution);
        }

        /// <summary>
        /// Classifies one pixel from its blue, green and red bytes. Green below 0x90 is black
        /// outright, and green below 0xb8 is black unless green exceeds both blue and red by at
        /// least 15. Example: (170, 170, 170) is black because the smaller difference is 0, (100,
        /// 170, 100) is white with a difference of 70, and any green of 0xb8 or more is white.
        /// </summary>
        private static Boolean ascribesBlack(Int32 blueInt, Int32 greenInt, Int32 redInt)
        {
            if ((greenInt < 0x90) || ((greenInt < 0xb8) && (Math.Min(greenInt - blueInt, greenInt - redInt) < 15)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 中心座標を検索
        /// </summary>
        /// <param name="imgAdjustPointX"></param>
        /// <param name="imgAdjustPointY"></param>
        /// <param name="centerX_pix"></param>
        /// <param name="centerY_pix"></param>
        /// <param name="markW_mm"></param>
        /// <param name="markH_mm"></param>
        /// <param name="searchW_mm"></param>
        /// <param name="searchH_mm"></param>
        /// <param name="byteArray"></param>
        /// <param name="offBits"></param>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <returns></returns>
        private static Boolean SearchMaxPoint(out double imgAdjustPointX, out double imgAdjustPointY, double centerX_pix,
                                              double centerY_pix, double markW_mm, double markH_mm, double searchW_mm,
                                              double searchH_mm, byte[] byteArray, uint offBits, int bmpWidth,
                                              int bmpHeight, float horizontalResolution, float verticalResolution)
        {
            // Performs the same sliding-box search as SearchMaxPointBase, but sizes are truncated
            // rather than rounded, so a 23-pixel mark gives a radius of 11 here and 12 there. Bit
            // counts are kept with branches instead of conversions.
            Int32 markW = (Int32)(ImageControler.ConvertMillimeterToPixel(markW_mm, (double)horizontalResolution) / 2.0);
            Int32 markH = (Int32)(ImageControler.ConvertMillimeterToPixel(markH_mm, (double)verticalResolution) / 2.0);
            Int32 searchW = (Int32)(ImageControler.ConvertMillimeterToPixel(searchW_mm, (double)horizontalResolution) / 2.0);
            Int32 searchH = (Int32)(ImageControler.ConvertMillimeterToPixel(searchH_mm, (double)verticalResolution) / 2.0);
            Int32 startX = (Int32)centerX_pix - searchW;
            Int32 startY = (Int32)centerY_pix - searchH;
            Int32 pixelCount = bmpWidth * (startY - markH) + (startX - markW);
            UInt32 pixelIndex = offBits + ((UInt32)(4 * pixelCount));
            BitArray arrayCheckMark = new BitArray((((searchW + markW) * 2) + 1) * (((searchH + markH) * 2) + 1));
            Int32 bitIndex = 0;
            for (Int32 i = 0; i <= ((searchH + markH) * 2); i++)
            {
                if (((startY - markH) + i <= 0) || (bmpHeight <= ((startY - markH) + i)))
                {
                    for (Int32 j = 0; j <= ((searchW + markW) * 2); j++)
                    {
                        arrayCheckMark[bitIndex] = false;
                        pixelIndex += 4;
                        bitIndex++;
                    }
                }
                else
                {
                    for (Int32 k = 0; k <= ((searchW + markW) * 2); k++)
                    {
                        if (((startX - markW) + k <= 0) || (bmpWidth <= ((startX - markW) + k)))
                        {
                            arrayCheckMark[bitIndex] = false;
                        }
                        else
                        {
                            try
                            {
                                Int32 blueInt = byteArray[(Int32)pixelIndex];
                                Int32 greenInt = byteArray[(Int32)(pixelIndex + 1)];
                                Int32 redInt = byteArray[(Int32)(pixelIndex + 2)];
                                if (ascribesBlack(blueInt, greenInt, redInt))
                                {
                                    arrayCheckMark[bitIndex] = true;
                                }
                                else
                                {
                                    arrayCheckMark[bitIndex] = false;
                                }
                            }
                            catch
                            {
                                arrayCheckMark[bitIndex] = false;
                            }
                        }
                        pixelIndex += 4;
                        bitIndex++;
                    }
                }
                pixelIndex += (UInt32)(4 * (bmpWidth - (((searchW + markW) * 2) + 1)));
            }
            Int32 maxX = 0;
            // minX and minY start at a large value so that the first tying position replaces them,
            // and they are reset the same way on each new maximum.
            Int32 minX = 0x270f;
            Int32 maxY = 0;
            Int32 minY = 0x270f;
            Int32 maxCount = -1;
            Int32[] arrayCheckMarkY = new Int32[((searchH + markH) * 2) + 1];
            for (Int32 offsetX = 0; offsetX <= (searchW * 2); offsetX++)
            {
                if (offsetX == 0)
                {
                    bitIndex = 0;
                    for (Int32 n = 0; n < arrayCheckMarkY.Length; n++)
                    {
                        for (Int32 k = -markW; k <= markW; k++)
                        {
                            if (arrayCheckMark[bitIndex])
                            {
                                arrayCheckMarkY[n]++;
                            }
                            bitIndex++;
                        }
                        bitIndex += searchW * 2;
                    }
                }
                else
                {
                    Int32 leftIndex = offsetX - 1;
                    Int32 rightIndex = leftIndex + ((markW * 2) + 1);
                    for (Int32 n = 0; n <= (arrayCheckMarkY.Length - 1); n++)
                    {
                        if (arrayCheckMark[leftIndex])
                        {
                            arrayCheckMarkY[n]--;
                        }
                        if (arrayCheckMark[rightIndex])
                        {
                            arrayCheckMarkY[n]++;
                        }
                        leftIndex += ((searchW + markW) * 2) + 1;
                        rightIndex += ((searchW + markW) * 2) + 1;
                    }
                }
                Int32 areaCount = 0;
                for (Int32 offsetY = 0; offsetY <= ((arrayCheckMarkY.Length - (markH * 2)) - 1); offsetY++)
                {
                    if (offsetY == 0)
                    {
                        for (Int32 k = 0; k <= (markH * 2); k++)
                        {
                            areaCount += arrayCheckMarkY[k];
                        }
                    }
                    else
                    {
                        areaCount += arrayCheckMarkY[offsetY + (markH * 2)] - arrayCheckMarkY[offsetY - 1];
                    }
                    if ((areaCount > 0) && (maxCount <= areaCount))
                    {
                        Int32 pointX = startX + offsetX;
                        Int32 pointY = startY + offsetY;
                        if (maxCount < areaCount)
                        {
                            maxCount = areaCount;
                            maxX = 0;
                            minX = 0x270f;
                            maxY = 0;
                            minY = 0x270f;
                        }
                        if (maxX < pointX)
                        {
                            maxX = pointX;
                        }
                        if (pointX < minX)
                        {
                            minX = pointX;
                        }
                        if (maxY < pointY)
                        {
                            maxY = pointY;
                        }
                        if (pointY < minY)
                        {
                            minY = pointY;
                        }
                    }
                }
            }
            // The success test is the same as in SearchMaxPointBase: more than 40 percent of the
            // best box, using integer division. left and top are the pixel centres of the
            // plateau's leftmost column and top row, which is maxY because rows are bottom-up;
            // half the plateau width and height is then added to reach its middle.
            if ((((maxCount * 100) / (((markW * 2) + 1) * ((markH * 2) + 1))) > 40))
            {
                Double left = ImageControler.ConvertPixelToMillimeter(minX + 0.5, (Double)horizontalResolution);
                Double top = ImageControler.ConvertPixelToMillimeter((((bmpHeight - maxY) - 1) + 0.5), (Double)verticalResolution);
                Double width = ImageControler.ConvertPixelToMillimeter((Double)((maxX - minX)), (Double)horizontalResolution);
                Double height = ImageControler.ConvertPixelToMillimeter((Double)((maxY - minY)), (Double)verticalResolution);
                Double pointXmm = left + (width / 2.0);
                Double pointYmm = top + (height / 2.0);
                imgAdjustPointX = pointXmm;
                imgAdjustPointY = pointYmm;
                return true;
            }
            else
            {
                // Failure reports (0, 0), whereas SearchMaxPointBase still returns the coordinates
                // it found.
                imgAdjustPointX = 0.0;
                imgAdjustPointY = 0.0;
                return false;
            }
        }

        /// <summary>
        /// Ratio of the real image length in pixels to the length the sheet would have at the
        /// stated resolution. Example: a sheet that converts to 1000 pixels but was scanned into
        /// 1020 gives 1.02, so every millimetre value is enlarged by 2 percent.
        /// </summary>
        private static Double GetCoefficientOfExtension(double sheetLength_mm, Int32 imageLength_pix, Double resolution_dpi)
        {
            Double sheetLength_pix = ImageControler.ConvertMillimeterToPixel(sheetLength_mm, resolution_dpi);
            return ((Double)imageLength_pix) / sheetLength_pix;
        }
        #endregion

        #region バーコード読取処理
        /// <summary>
        /// 識別子のバーコードを読み取る
        /// </summary>
        /// <param name="identifierValue"></param>
        /// <param name="identifierInfo"></param>
        /// <param name="locationAdjuster"></param>
        /// <param name="byteArray"></param>
        /// <param name="offBits"></param>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <param name="isDebugMode"></param>
        /// <returns>読取値</returns>
        public static String ReadIdentifier(
            String identifierValue, System.Data.DataRow identifierInfo, LocationAdjuster locationAdjuster,
            byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight,
            double horizontalResolution, double verticalResolution, Boolean isDebugMode)
        {
            // 変数初期化
            // バーコード数
            int barCount = (Int32)identifierInfo.Field<long>("barCount");
            // 1つ目から2つ目への距離
            float diff = (float)identifierInfo.Field<double>("difference");
            // 1つ目のコードの座標
            PointF firstCodePosition = new PointF(
                (float)identifierInfo.Field<double>("x"), (float)identifierInfo.Field<double>("y"));
            // 1つ目のコードのサイズ
            SizeF codeSize = new SizeF(
                (float)identifierInfo.Field<double>("width"), (float)identifierInfo.Field<double>("height"));

            // バーコード格納配列を初期化
            BitArray arrCode = new BitArray(barCount);

            // The cell size and positions come from the row's barCount, difference, x, y, width,
            // height and orientation columns; Field<T> unboxes, so they must hold long and double
            // values exactly as read here. A cell narrower or lower than 2 is widened to 2 around
            // the same centre. Example: width 1.2 at X 10 becomes width 2 at X 9.6.
            if (codeSize.Width < 2)
            {
                firstCodePosition.X -= (2 - codeSize.Width) / 2;
                codeSize.Width = 2;
            }
            if (codeSize.Height < 2)
            {
                firstCodePosition.Y -= (2 - codeSize.Height) / 2;
                codeSize.Height = 2;
            }

            // 補正された座標
            RectangleF adjustedRect = locationAdjuster.Adjust(new RectangleF(firstCodePosition, codeSize));

            // １つ目のコードを認識する。
            Boolean rc = JudgeBlackWhite(
                                    adjustedRect.X, adjustedRect.Y, adjustedRect.Width, adjustedRect.Height,
                                    byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution);

            // 認識した範囲を描画
            if (isDebugMode)
            {
                // adjustedRect is in top-down millimetres, so its position converts straight to
                // drawing pixels without a row flip.
                int x = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.X, horizontalResolution);
                int y = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.Y, verticalResolution);
                int w = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.Width, horizontalResolution);
                int h = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.Height, verticalResolution);
                DebugImageCreator.debugImageCreator.DrawRectangle(Color.Red, x, y, w, h);
            }

            // 1つ目を認識できた時、オフセット位置を求めて、1つ目が認識できている配列に格納。
            if (rc)
            {
                // The last bar is read second: it lies barCount - 1 differences from the first,
                // along Y when orientation is 2 and along X otherwise. The middle bars are read
                // only when both end bars are black, so a code whose first or last bar is white
                // never matches.
                PointF secondCodePosition;
                if ((Int32)identifierInfo.Field<long>("orientation") == 2)
                {
                    secondCodePosition = new PointF(
                                    firstCodePosition.X, firstCodePosition.Y + (diff * (barCount - 1)));
                }
                else
                {
                    secondCodePosition = new PointF(
                                    firstCodePosition.X + (diff * (barCount - 1)), firstCodePosition.Y);
                }
                // barCount must be at least 1, since index 0 is written on both branches. With
                // barCount 1 the second read hits the same cell and the code is just "1".
                arrCode[0] = true;
                adjustedRect = locationAdjuster.Adjust(new RectangleF(secondCodePosition, codeSize));

                // ２つ目のコードを認識する。
                rc = JudgeBlackWhite(
                                    adjustedRect.X, adjustedRect.Y, adjustedRect.Width, adjustedRect.Height,
                                    byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution);

                // 認識した範囲を描画
                if (isDebugMode)
                {
                    int x = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.X, horizontalResolution);
                    int y = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.Y, verticalResolution);
                    int w = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.Width, horizontalResolution);
                    int h = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.Height, verticalResolution);
                    DebugImageCreator.debugImageCreator.DrawRectangle(Color.Red, x, y, w, h);
                }

                if (rc)
                {
                    arrCode[barCount - 1] = true;


                    // Each middle bar's position is computed from the unadjusted first position
                    // plus i differences and is adjusted on its own, rather than stepped from the
                    // previous adjusted rectangle.
                    for (int i = 1; i <= (barCount - 2); i++)
                    {
                        PointF codePosition; // コード座標
                        if ((Int32)identifierInfo.Field<long>("orientation") == 2)
                        {
                            codePosition = new PointF(
                                            firstCodePosition.X, firstCodePosition.Y + (diff * i));
                        }
                        else
                        {
                            codePosition = new PointF(
                                            firstCodePosition.X + (diff * i), firstCodePosition.Y);
                        }

                        adjustedRect = locationAdjuster.Adjust(new RectangleF(codePosition, codeSize));


                        rc = JudgeBlackWhite(
                                    adjustedRect.X, adjustedRect.Y, adjustedRect.Width, adjustedRect.Height,
                                    byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution);

                        // 認識した範囲を描画
                        if (isDebugMode)
                        {
                            int x = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.X, horizontalResolution);
                            int y = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.Y, verticalResolution);
                            int w = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.Width, horizontalResolution);
                            int h = (Int32)ImageControler.ConvertMillimeterToPixel(adjustedRect.Height, verticalResolution);
                            DebugImageCreator.debugImageCreator.DrawRectangle(Color.Red, x, y, w, h);
                        }
                        if (rc)
                        {
                            arrCode[i] = true; // 真偽配列格納
                            continue;
                        }
                        arrCode[i] = false; // 真偽配列格納
                    }

                    // The bars become a string from the first bar to the last, with black as 1.
                    // Example: five bars read black, white, black, black, black give "10111", and
                    // only an exact match with identifierValue returns it.
                    string strCode = "";
                    // 真偽配列⇒文字列2進数（黒＝1、白＝0）
                    for (int i = 0; i <= (arrCode.Length - 1); i++)
                    {
                        if (arrCode[i])
                        {
                            strCode += "1";
                        }
                        else
                        {
                            strCode += "0";
                        }
                    }

                    // 読取値と合致していたら、読取値を返す
                    if (identifierValue == strCode)
                    {
                        return identifierValue;
                    }
                }
                else
                {
                    arrCode[barCount - 1] = false; // 真偽配列格納
                }
            }
            else
            {
                arrCode[0] = false; // 真偽配列格納
            }

            // Every path except an exact match returns null, including a white end bar or a
            // mismatching middle bar.
            return null;
        }

        /// <summary>
        /// 白黒判定を行います。
        /// 指定された範囲で、白か黒かを判定します。
        /// </summary>
        /// <param name="markX_mm"></param>
        /// <param name="markY_mm"></param>
        /// <param name="markW_mm"></param>
        /// <param name="markH_mm"></param>
        /// <param name="byteArray"></param>
        /// <param name="offBits"></param>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <returns>判定</returns>
        public static Boolean JudgeBlackWhite(
            Double markX_mm, Double markY_mm, Double markW_mm, Double markH_mm,
            Byte[] byteArray, UInt32 offBits, Int32 bmpWidth, Int32 bmpHeight,
            Double horizontalResolution, Double verticalResolution)
        {
            // A cell is black when its GetJudgeValue score is below 240. The score is 255 times
            // the white share, truncated, so a cell needs a little more than 5.9 percent black
            // pixels. Example: 100 pixels with 6 black score 23970 / 100 = 239 and are black,
            // while 5 black score 242 and are white.
            Double judgeValue = GetJudgeValue(markX_mm, markY_mm, markW_mm, markH_mm, byteArray,
                                            offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution);

            if (judgeValue < THRESHOLD_IDENTIFIER)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 対象位置のBMPのBGR値を参照し、Black判定、White判定を行う。
        /// </summary>
        /// <param name="markPointX"></param>
        /// <param name="markPointY"></param>
        /// <param name="markW"></param>
        /// <param name="markH"></param>
        /// <param name="byteArray"></param>
        /// <param name="offBits"></param>
        /// <param name="bmpWidth"></param>
        /// <param name="bmpHeight"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <returns></returns>
        private static Double GetJudgeValue(
            Double markPointX, Double markPointY, Double markW, Double markH,
            Byte[] byteArray, UInt32 offBits, Int32 bmpWidth, Int32 bmpHeight,
            Double horizontalResolution, Double verticalResolution)
        {
            // Sizes are truncated to whole pixels, and the start is the cell's top-left pixel,
            // with its top-down row flipped to a bottom-up buffer row. A cell less than one pixel
            // wide or high has no pixels, so the method returns 255 and the cell counts as white.
            Int32 markW_pix = (Int32)ImageControler.ConvertMillimeterToPixel(markW, horizontalResolution);
            Int32 markH_pix = (Int32)ImageControler.ConvertMillimeterToPixel(markH, verticalResolution);
            Int32 markPointX_pix = (Int32)ImageControler.ConvertMillimeterToPixel(markPointX, horizontalResolution);
            Int32 markPointY_pix = bmpHeight - (Int32)ImageControler.ConvertMillimeterToPixel(markPointY, verticalResolution) - 1;
            Int32 count = bmpWidth * markPointY_pix + markPointX_pix;
            UInt32 index = offBits + (UInt32)(PIXELFORMAT_BYTESIZE * count);
            Int32 pixelNum = 0;
            Int32[] blues = new Int32[markW_pix * markH_pix];
            Int32[] greens = new Int32[markW_pix * markH_pix];
            Int32[] reds = new Int32[markW_pix * markH_pix];
            Int32 jNum = 0;

            // ビットマップの、指定した範囲のピクセルのBGR値を取得(Alpha値を除く)
            for (Int32 i = 0; i <= markH_pix - 1; i++)
            {
                // After markW_pix pixels, the index steps back bmpWidth + markW_pix pixels to the
                // start of the buffer row below. That is the next image row down, so the cell is
                // read from its top edge downward.
                for (Int32 j = 0; j <= markW_pix - 1; j++)
                {
                    // Pixels whose bytes fall outside byteArray are skipped. Because index is
                    // unsigned, stepping below zero wraps to a large value, and the same length
                    // test then skips those pixels.
                    if (index >= 0 && index < byteArray.Length - 2)
                    {
                        blues[jNum] = byteArray[index];
                        greens[jNum] = byteArray[index + 1];
                        reds[jNum] = byteArray[index + 2];
                    }

                    // ピクセル番目を計算
                    // *PIXELFORMAT_BYTESIZE は、Alpha値分ずらしている(B,G,R,AlphaのAlphaの部分を参照することになるので)。
                    index += PIXELFORMAT_BYTESIZE;
                    jNum++;
                }
                // 行方向にさしかかったので、改行処理
                index -= (UInt32)(PIXELFORMAT_BYTESIZE * (bmpWidth + markW_pix));
            }


            // ビットマップの、指定した範囲のピクセルにおいて、黒い比率を算出する
            jNum = 0;
            // The second pass walks exactly the same indexes, so jNum lines up with the values
            // stored above, and the same range test decides which pixels count towards pixelNum.
            index = offBits + (UInt32)(PIXELFORMAT_BYTESIZE * count);
            Int32 colorValue = 0;

            for (Int32 i = 0; i <= markH_pix - 1; i++)
            {
                for (Int32 j = 0; j <= markW_pix - 1; j++)
                {
                    // 黒・白の判定指標とする。
                    if (index >= 0 && index < byteArray.Length - 2)
                    {
                        pixelNum++;

                        // Black pixels add nothing and the others add 255, so colorValue /
                        // pixelNum is the white share scaled to the range 0 to 255.
                        if (ascribesBlack(blues[jNum], greens[jNum], reds[jNum]))
                        {
                            // 黒の場合、加算対象無し。
                            colorValue += 0;
                        }
                        else
                        {
                            // 白の場合は、255を加算していく。
                            colorValue += 255;
                        }
                    }

                    // ピクセル番目を計算
                    // *PIXELFORMAT_BYTESIZE は、Alpha値分ずらしている(B,G,R,AlphaのAlphaの部分を参照することになるので)。
                    index += PIXELFORMAT_BYTESIZE;
                    jNum++;
                }
                // 行方向にさしかかったので、改行処理
                index -= (UInt32)(PIXELFORMAT_BYTESIZE * (bmpWidth + markW_pix));
            }

            // The division is between integers, so the fraction is dropped before the result
            // becomes a Double. The fallback of 255 covers a cell with no readable pixels and
            // makes it count as white.
            if (pixelNum > 0)
            {
                // 平均値を返す
                return colorValue / pixelNum;
            }
            else
            {
                // 初期化と同じ値だから、白を返す。
                return 255;
            }
        }
        #endregion
    }
}
