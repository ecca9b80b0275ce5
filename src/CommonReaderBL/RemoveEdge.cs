/*
 * Whitens dark border runs in a four-byte-per-pixel buffer in four passes, in this order: from the
 * last stored row inward, from column 0 rightward, from the last column leftward, and from the
 * first stored row inward. A run starts only where the edge pixel itself is dark by Judge. It then
 * whitens consecutive dark pixels toward the centre until it meets a light pixel or reaches the
 * range limit. The limits come from rebRange converted to pixels for each axis. All passes share
 * one buffer, so a corner pixel whitened by an earlier pass reads as light and cannot start a run
 * in a later pass.
 */
using System;


namespace CommonReaderBL
{
    class RemoveEdge
    {

        /// <summary>
        /// Changes bmpBytes in place. Row y, column x sits at offBits + 4*(bmpWidth*y + x), so rows
        /// are 4*bmpWidth bytes with no padding. Bytes j, j+1 and j+2 go to Judge as b, g and r,
        /// and the fourth byte of each pixel is never written.
        /// </summary>
        public static void RemoveEdgeBlack(ref byte[] bmpBytes, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, int rebRange)
        {

            //黒枠除去レンジの画素数
            var wRebRange = (int)Core.ImageControler.ConvertMillimeterToPixel((double)rebRange, (double)horizontalResolution);
            var hRebRange = (int)Core.ImageControler.ConvertMillimeterToPixel((double)rebRange, (double)verticalResolution);

            int g = 0;
            int lastY = bmpHeight - 1;
            int i = (int)offBits + 4 * (bmpWidth * lastY);
            int j;
            int scanX = 0;
            while (true)
            {
                if (scanX > bmpWidth-1)
                {
                    break;
                }
                // Each column is tried on its own: an exception, such as an index outside the
                // array, is written to the console and the scan moves on to the next column,
                // keeping any pixels already whitened.
                try
                {
                    g = 4 * scanX;
                    i = (int)offBits + 4 * (bmpWidth * lastY);
                    j = i + g;

                    var jPoint1 = j + 1;
                    var jPoint2 = j + 2;
                    if(Judge(bmpBytes[jPoint2], bmpBytes[jPoint1], bmpBytes[j]))
                    {
                        bmpBytes[j] = 255;
                        bmpBytes[jPoint1] = 255;
                        bmpBytes[jPoint2] = 255;
                        // y counts rows moved away from lastY, so the row index lastY - y
                        // decreases as the run goes inward.
                        int y = 1;
                        var g2 = (int)offBits + 4 * (bmpWidth * (lastY - y));
                        j = g2 + g;

                        jPoint1 = j + 1;
                        jPoint2 = j + 2;
                        while (Judge(bmpBytes[jPoint2], bmpBytes[jPoint1], bmpBytes[j]))
                        {

                            bmpBytes[j] = 255;
                            bmpBytes[jPoint1] = 255;
                            bmpBytes[jPoint2] = 255;

                            y++;
                            // A run covers at most hRebRange pixels, counting the edge one. For
                            // example, with hRebRange 3, rows lastY, lastY-1 and lastY-2 are
                            // whitened, then y reaches 3 and the run stops. Because the test is an
                            // equality check after the increment, an hRebRange of 1 or less never
                            // matches, and only a light pixel or an exception ends the run.
                            if (y == hRebRange)
                            {//下から	黒枠の除去レンジを超えたら処理をやめる
                                break;
                            }

                            g2 = (int)offBits + 4 * (bmpWidth * (lastY - y));
                            j = g2 + g;

                            jPoint1 = j + 1;
                            jPoint2 = j + 2;
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message + "\r\n" + e.ToString());
                }
                scanX++;
            }

            //----- 左 -----
            g = 0;
            int y0 = 0;
            // x counts rows here, not columns; y0 stays 0, so row x is read directly.
            int x = 0;
            while (true)
            {
                if (x > bmpHeight-1)
                {
                    break;
                }
                try
                {
                    i = (int)offBits + 4 * (bmpWidth * (y0 + x));
                    int j2 = i;

                    var j2Point1 = j2 + 1;
                    var j2Point2 = j2 + 2;
                    if (Judge(bmpBytes[j2Point2], bmpBytes[j2Point1], bmpBytes[j2]))
                    {
                        bmpBytes[j2] = 255;
                        bmpBytes[j2Point1] = 255;
                        bmpBytes[j2Point2] = 255;
                        int i3 = 1;
                        var g3 = 4 * i3;
                        // Moves right along the same row, one 4-byte pixel per step.
                        j2 = i + g3;

                        j2Point1 = j2 + 1;
                        j2Point2 = j2 + 2;
                        while (Judge(bmpBytes[j2Point2], bmpBytes[j2Point1], bmpBytes[j2]))
                        {
                            bmpBytes[j2] = 255;
                            bmpBytes[j2Point1] = 255;
                            bmpBytes[j2Point2] = 255;

                            i3++;
                            // Same cap as in the vertical passes, using wRebRange.
                            if (i3 == wRebRange)
                            {
                                break;
                            }


                            g3 = 4 * i3;
                            j2 = i + g3;

                            j2Point1 = j2 + 1;
                            j2Point2 = j2 + 2;
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message + "\r\n" + e.ToString());
                }
                x++;
            }
            //////--^--//////


            //----- 右 -----
            int lastX = bmpWidth - 1;
            y0 = 0;
            // Byte offset of column lastX within a row.
            int gLastY = 4 * lastX;
            x = 0;
            while (true)
            {
                if (x > bmpHeight-1)
                {
                    break;
                }
                try
                {
                    i = (int)offBits + 4 * (bmpWidth * (y0 + x));
                    int j3 = i + gLastY;

                    var j3Point1 = j3 + 1;
                    var j3Point2 = j3 + 2;
                    if (Judge(bmpBytes[j3Point2], bmpBytes[j3Point1], bmpBytes[j3]))
                    {
                        bmpBytes[j3] = 255;
                        bmpBytes[j3Point1] = 255;
                        bmpBytes[j3Point2] = 255;
                        int i4 = 1;
                        // Steps leftward from the last column to column lastX - i4.
                        var g4 = 4 * (lastX - i4);
                        j3 = i + g4;

                        j3Point1 = j3 + 1;
                        j3Point2 = j3 + 2;
                        while (Judge(bmpBytes[j3Point2], bmpBytes[j3Point1], bmpBytes[j3]))
                        {
                            bmpBytes[j3] = 255;
                            bmpBytes[j3Point1] = 255;
                            bmpBytes[j3Point2] = 255;

                            i4++;
                            if (i4 == wRebRange)
                            {
                                break;
                            }

                            g4 = 4 * (lastX - i4);
                            j3 = i + g4;

                            j3Point1 = j3 + 1;
                            j3Point2 = j3 + 2;
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message + "\r\n" + e.ToString());
                }
                x++;
            }
            //////--^--//////


            //----- 下 -----
            g = 0;
            y0 = 0;
            // Start of the first stored row; it stays fixed for the whole pass.
            i = (int)offBits + 4 * (bmpWidth * y0);
            int scanX2 = 0;
            while (true)
            {
                if (scanX2 > bmpWidth-1)
                {
                    break;
                }
                try
                {
                    var i5 = 4 * scanX2;
                    int j4 = i + i5;

                    var j4Point1 = j4 + 1;
                    var j4Point2 = j4 + 2;
                    if (Judge(bmpBytes[j4Point2], bmpBytes[j4Point1], bmpBytes[j4]))
                    {
                        bmpBytes[j4] = 255;
                        bmpBytes[j4Point1] = 255;
                        bmpBytes[j4Point2] = 255;

                        int k = 1;
                        // Moves to rows 1, 2 and onward, with increasing index, toward the
                        // opposite edge.
                        var g2 = (int)offBits + 4 * (bmpWidth * (y0 + k));
                        j4 = g2 + i5;

                        j4Point1 = j4 + 1;
                        j4Point2 = j4 + 2;
                        while (Judge(bmpBytes[j4Point2], bmpBytes[j4Point1], bmpBytes[j4]))
                        {
                            bmpBytes[j4] = 255;
                            bmpBytes[j4Point1]= 255;
                            bmpBytes[j4Point2] = 255;

                            k++;
                            if (k == hRebRange)
                            {
                                break;
                            }

                            g2 = (int)offBits + 4 * (bmpWidth * (y0 + k));
                            j4 = g2 + i5;

                            j4Point1 = j4 + 1;
                            j4Point2 = j4 + 2;
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message + "\r\n" + e.ToString());
                }
                scanX2++;
            }

        }
        /// <summary>
        /// Returns true when green is below 180, or when green is below 200 and r+g+b is below 570.
        /// For example, (190,190,185) sums to 565 and counts as dark, while (200,190,185) sums to
        /// 575 and does not. The white (255,255,255) written by the passes is never dark.
        /// </summary>
        private static bool Judge(int r, int g, int b)
        {

            if (g < 180 || (g < 200 && ((b + g + r) < 570)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
