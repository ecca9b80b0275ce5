/*
 * Reads one barcode from a bitmap held as a byte array. ReadBarcode takes the barcode's box and
 * decoding rules from the sheet definition, moves the box with the location adjuster, and finds
 * where the bars begin with SearchStartPoint. It then samples five parallel scan lines across the
 * bars and turns each into a string of B and W pixels, cutting off any part that lies before an
 * over-long gap. Each line is decoded with the NW7 or CODE39 decoder, and the decoded lines vote;
 * a clear winner is returned. No start point, no valid line, or a tie gives a row of "?" from
 * CreateFailToReadBarcodeValue.
 */
using Core;
using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace CommonReaderBL
{
    public class BarCodeReader
    {
        /// <summary>
        /// Box positions and sizes are in millimetres, because every pixel position below is
        /// produced by ImageControler.ConvertMillimeterToPixel. Every pixel read goes through
        /// byteArray, offBits, bmpWidth and bmpHeight.
        /// </summary>
        public static string ReadBarcode(DataRow imageFileRow, int markCategoryID, ScannedDataEntity ScannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, double horizontalResolution, double verticalResolution, LocationAdjuster locationAdjuster, BarcodeType BarcodeType, bool isDebugMode)
        {
            string readValue = "";

            //まず、Barcodeを切り取る。
            DataRow barCodeDR = sheetInfoEntity.GetMarkCategoryBarcodeNW7(markCategoryID);
            double x1 = Convert.ToDouble(barCodeDR.Field<object>("x"));
            double y1 = Convert.ToDouble(barCodeDR.Field<object>("y"));
            double Width = Convert.ToDouble(barCodeDR.Field<object>("width"));
            double Height = Convert.ToDouble(barCodeDR.Field<object>("height"));
            BarcodeDirection BarcodeDirection = (BarcodeDirection)Convert.ToInt32(barCodeDR.Field<object>("barcodeDirection"));
            int decordedStringLength = Convert.ToInt32(barCodeDR.Field<object>("decordedStringLength"));
            // A null or empty startString or endString column becomes "", which turns off the
            // matching check further down.
            string startString = string.IsNullOrEmpty(barCodeDR.Field<string>("startString")) ? "" : barCodeDR.Field<object>("startString").ToString();
            string endString = string.IsNullOrEmpty(barCodeDR.Field<string>("endString")) ? "" : barCodeDR.Field<object>("endString").ToString();

            //ドットの太さが取れない場合のため
            double maxMicromesh_Width = 1;
            double maxMicromesh_Height = 1;

            Rect rect = new Rect(x1, y1, Width, Height);
            // Only the start search uses the adjusted box. The scan lines below take their length
            // from the Width and Height read from the definition.
            rect = locationAdjuster.Adjust(rect);

            // The 5 is the search margin, in the box's units, added on both sides of the bars when
            // looking for the first dark spot.
            Point? _startPoint = SearchStartPoint(BarcodeDirection, rect.Location, rect.Width, rect.Height, 5, maxMicromesh_Width, maxMicromesh_Height, byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution);

            if (_startPoint.HasValue)
            {
                List<List<int>> totalColorList = new List<List<int>>();
                // The five scan lines sit at i/6 of the box height (toLeft) or width (toTop). For
                // a 12 mm tall box they run 2, 4, 6, 8 and 10 mm below the start point, so a
                // smudge on one line can be outvoted by the others.
                for (int i = 1; i <= 5; i++)
                {
                    //バーコードの１当たりの幅：ドットがあるところから
                    List<int> list = new List<int>();
                    switch (BarcodeDirection)
                    {
                        case BarcodeDirection.toLeft:

                            // Each line runs from 3 mm before the start point to 3 mm past the
                            // barcode's width. The far end is clamped to the bitmap's last column.
                            int x = (int)ImageControler.ConvertMillimeterToPixel(_startPoint.Value.X - 3, horizontalResolution);
                            int x2 = (int)ImageControler.ConvertMillimeterToPixel(_startPoint.Value.X + Width + 3, horizontalResolution);

                            int _y = (int)ImageControler.ConvertMillimeterToPixel(_startPoint.Value.Y + Height / 6 * i, verticalResolution);

                            x2 = Math.Min(x2, bmpWidth - 1);

                            for (int _x = x; _x <= x2; _x++)
                            {
                                var c = ImageControler.GetColorFromByteArray(byteArray, offBits, bmpWidth, bmpHeight, _x, _y);
                                // Darkness is the sum of the three channels, from 0 for black to
                                // 765 for white.
                                var Value = c.R + c.G + c.B;
                                list.Add(Value);
                            }
                            totalColorList.Add(list);

                            if (isDebugMode)
                            {
                                DebugImageCreator.debugImageCreator.DrawLine(System.Drawing.Color.Red, x, _y, x2, _y);
                            }
                            break;

                        case BarcodeDirection.toTop:

                            int _x1 = (int)ImageControler.ConvertMillimeterToPixel(_startPoint.Value.X + Width / 6 * i, horizontalResolution);

                            int y = (int)ImageControler.ConvertMillimeterToPixel(_startPoint.Value.Y - 3, verticalResolution);
                            int y2 = (int)ImageControler.ConvertMillimeterToPixel(_startPoint.Value.Y + Height + 3, verticalResolution);

                            y2 = Math.Min(y2, bmpHeight - 1);

                            for (int _yy = y; _yy <= y2; _yy++)
                            {
                                var c = ImageControler.GetColorFromByteArray(byteArray, offBits, bmpWidth, bmpHeight, _x1, _yy);
                                var Value = c.R + c.G + c.B;
                                list.Add(Value);
                            }
                            totalColorList.Add(list);

                            if (isDebugMode)
                            {
                                DebugImageCreator.debugImageCreator.DrawLine(System.Drawing.Color.Red, _x1, y, _x1, y2);
                            }
                            break;
                    }
                }

                List<DecordedBarcode> barcodeValueList = new List<DecordedBarcode>();

                for (int i = 0; i <= totalColorList.Count - 1; i++)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int k = 0; k <= totalColorList[i].Count - 1; k++)
                    {
                        // A channel sum under 512 counts as bar. For example, (170, 170, 170) sums
                        // to 510 and is B, while (171, 171, 171) sums to 513 and is W.
                        if (totalColorList[i][k] < 512)
                        {
                            sb.Append("B");
                        }
                        else
                        {
                            sb.Append("W");
                        }
                    }

                    // Trimming W from both ends makes the line start and end on a bar, which the
                    // decoders' run counting expects.
                    string t = sb.ToString().Trim('W');

                    //20221012 ハゲタカ補正
                    int whiteCountRe = 0;
                    int checkWhiteCount = 0;
                    int whiteCountTotal = 0;

                    // First pass: measures the white gaps that end at a bar. The loop advances xx
                    // by two each time (the header step plus the extra step at the end), so only
                    // characters at even positions are examined, and the gap lengths are counted
                    // in those steps.
                    for (int xx = 0; xx < t.Length; xx++)
                    {
                        //130810-2 現れ始めた白を数え始める。黒が出てきたら終わり

                        if (t[xx] == 'W')
                        {
                            whiteCountRe++;
                        }
                        else
                        {
                            if (whiteCountRe > 0)
                            {
                                checkWhiteCount++;
                                whiteCountTotal = whiteCountTotal + whiteCountRe;
                                whiteCountRe = 0;
                            }
                        }
                        xx = xx + 1;
                    }


                    if (checkWhiteCount > 0)
                    {
                        string sDataStreamTmp = "";
                        // The cut-off is five times the mean gap. For example, gaps totalling 12
                        // over 4 runs give a mean of 3 and a cut-off of 15.
                        double averageWhiteCount = ((double)whiteCountTotal / (double)checkWhiteCount) * 5;

                        whiteCountRe = 0;
                        // Second pass: copies t, but whenever a bar follows a gap longer than the
                        // cut-off, everything before that bar is dropped. Only the part after the
                        // last over-long gap is decoded.
                        for (int charIndex = 0; charIndex < t.Length; charIndex++)
                        {
                            sDataStreamTmp += t[charIndex].ToString();

                            if ((t[charIndex] == 'W'))
                            {
                                //130831-1 間隔がブランクのとき
                                whiteCountRe++;
                            }
                            else
                            {
                                //130831-1 相違点ブックマーク(1)               
                                if (whiteCountRe > 0)
                                {
                                    //130831-1
                                    if (whiteCountRe > averageWhiteCount)
                                    {
                                        //平均値より大きい値の場合[*][*][*]|[*][*][*]が転記される。
                                        //130827-1 限りなくハゲタカに近いばめんではブランクが平均値を下回る
                                        sDataStreamTmp = t[charIndex].ToString();
                                    }
                                    whiteCountRe = 0;
                                }
                            }
                        }
                        t = sDataStreamTmp;
                    }

                    //バーコードに変換
                    string decordedString = "";

                    // Any other BarcodeType leaves the string empty, so that line casts no vote.
                    switch (BarcodeType)
                    {
                        case BarcodeType.NW7:
                            decordedString = BarcodeNW7Decorder.Decord(decordedStringLength, t);
                            // A "?" from a decoder marks an unreadable character. Either a
                            // half-width or a full-width question mark discards the whole line.
                            if (decordedString.Contains("?") || decordedString.Contains("？"))//"?"ともある
                            {
                                decordedString = "";
                            }
                            break;
                        case BarcodeType.CODE39:
                            decordedString = BarcodeCODE39Decorder.Decord(decordedStringLength, t, false);
                            if (decordedString.Contains("?") || decordedString.Contains("？"))//"?"ともある
                            {
                                decordedString = "";
                            }
                            break;
                        case BarcodeType.CODE39_CheckDigit:
                            decordedString = BarcodeCODE39Decorder.Decord(decordedStringLength, t, true);
                            if (decordedString.Contains("?") || decordedString.Contains("？"))//"?"ともある
                            {
                                decordedString = "";
                            }
                            break;
                    }

                    // The end character is checked and removed before the start character. Each is
                    // compared as one character, so a startString or endString longer than one
                    // character never matches and clears the line.
                    if (endString.Length > 0 && decordedString.Length > 0)
                    {
                        if (decordedString[decordedString.Length - 1].ToString() == endString)
                        {
                            decordedString = decordedString.Remove(decordedString.Length - 1, 1);
                        }
                        else
                        {
                            decordedString = "";
                        }
                    }

                    if (startString.Length > 0 && decordedString.Length > 0)
                    {
                        if (decordedString[0].ToString() == startString)
                        {
                            decordedString = decordedString.Remove(0, 1);
                        }
                        else
                        {
                            decordedString = "";
                        }
                    }

                    // Tallies distinct decoded strings. The loop runs one past the list's end so
                    // that a string not yet seen is appended with a count of 1.
                    if (decordedString.Length > 0)
                    {
                        for (int j = 0; j <= barcodeValueList.Count; j++)
                        {
                            if (j == barcodeValueList.Count)
                            {
                                DecordedBarcode decordedBarcode = new DecordedBarcode();
                                decordedBarcode.decordedString = decordedString;
                                decordedBarcode.count = 1;
                                barcodeValueList.Add(decordedBarcode);
                                break;
                            }
                            else
                            {
                                DecordedBarcode decordedBarcode = barcodeValueList[j];
                                if (decordedBarcode.decordedString == decordedString)
                                {
                                    decordedBarcode.count++;
                                    // DecordedBarcode is a struct, so the incremented copy must be
                                    // written back into the list, or the count would be lost.
                                    barcodeValueList[j] = decordedBarcode;
                                    break;
                                }
                            }
                        }
                    }
                }

                // A single distinct string wins even if only one of the five lines produced it.
                if (barcodeValueList.Count == 1)
                {
                    readValue = barcodeValueList[0].decordedString;
                }
                else if (barcodeValueList.Count > 1)
                {
                    //読み取った値のうち、最も多いものを出力する。
                    int maxCount = 0;
                    for (int i = 0; i <= barcodeValueList.Count - 1; i++)
                    {
                        DecordedBarcode decordedBarcode = barcodeValueList[i];
                        maxCount = Math.Max(maxCount, decordedBarcode.count);
                    }

                    List<string> maxDecordedStringList = new List<string>();
                    for (int i = 0; i <= barcodeValueList.Count - 1; i++)
                    {
                        DecordedBarcode decordedBarcode = barcodeValueList[i];
                        if (decordedBarcode.count == maxCount)
                        {
                            maxDecordedStringList.Add(decordedBarcode.decordedString);
                        }
                    }
                    // A tie for the highest count, such as one "123" and one "128", gives the
                    // failure value instead of picking either.
                    if (maxDecordedStringList.Count == 1)
                    {
                        readValue = maxDecordedStringList[0];
                    }
                    else
                    {
                        readValue = CreateFailToReadBarcodeValue(decordedStringLength, startString, endString);
                    }
                }
                else
                {
                    readValue = CreateFailToReadBarcodeValue(decordedStringLength, startString, endString);
                }
            }
            else
            {
                readValue = CreateFailToReadBarcodeValue(decordedStringLength, startString, endString);
            }
            return readValue;
        }


        /// <summary>
        /// Looks for the first dark spot along a line through the box. Pass 0 uses the middle, pass
        /// 1 the top edge (toLeft) or right edge (toTop), and pass 2 the bottom or left edge. Each
        /// pass steps 1 unit at a time from searchMargin before the box to searchMargin past it. If
        /// all three passes find nothing, or the direction is neither toLeft nor toTop, the result
        /// is null.
        /// </summary>
        private static Point? SearchStartPoint(BarcodeDirection BcDirection, Point ltDouble, double BcWidth, double BcHeight, double searchMargin, double muWidth, double muHeight, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, double horizontalResolution, double verticalResolution)
        {

            for (int j = 0; j <= 2; j++)
            {
                switch (BcDirection)
                {
                    case BarcodeDirection.toLeft:
                        //カウント開始ポイントを決める。
                        double sY;
                        switch (j)
                        {
                            case 1:
                                sY = ltDouble.Y;
                                break;
                            case 2:
                                sY = ltDouble.Y + BcHeight;
                                break;
                            case 0:
                            default:
                                sY = ltDouble.Y + BcHeight / 2;
                                break;
                        }


                        //値積算
                        double s = ltDouble.X - searchMargin;
                        double e = ltDouble.X + BcWidth + searchMargin;
                        for (double x = s; x <= e; x++)
                        {
                            if (ImageReader.JudgeBlackWhite(x,
                                                sY,
                                                muWidth,
                                                muHeight,
                                                byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution))
                            {
                                // Only the coordinate along the bars comes from the search. Y
                                // stays at the box's top edge, not at the scanned line, so
                                // ReadBarcode places its scan lines relative to the box.
                                return new Point(x, ltDouble.Y);
                            }
                        }
                        break;

                    case BarcodeDirection.toTop:
                        //カウント開始ポイントを決める。
                        double sX;
                        switch (j)
                        {
                            case 1:
                                sX = ltDouble.X + BcWidth;
                                break;
                            case 2:
                                sX = ltDouble.X;
                                break;
                            case 0:
                            default:
                                sX = ltDouble.X + BcWidth / 2;
                                break;
                        }

                        //値積算
                        double ss = ltDouble.Y - searchMargin;
                        double ee = ltDouble.Y + BcHeight + searchMargin;
                        for (double y = ss; y <= ee; y++)
                        {
                            if (ImageReader.JudgeBlackWhite(sX,
                                                y,
                                                muWidth,
                                                muHeight,
                                                byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution))
                            {
                                // Likewise, X stays at the box's left edge.
                                return new Point(ltDouble.X, y);
                            }
                        }
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns one "?" for each character of the decoded length minus the start and end
        /// characters. Length 8 with start "A" and end "B" gives six, and a count of zero or less
        /// gives the empty string.
        /// </summary>
        private static string CreateFailToReadBarcodeValue(int DecordedStringLength, string StartString, string EndString)
        {

            StringBuilder sb = new StringBuilder();
            for (int j = 0; j <= DecordedStringLength - StartString.Length - EndString.Length - 1; j++)
            {
                sb.Append("?");
            }
            return sb.ToString();
        }

        /// <summary>
        /// One distinct decoded string and how many scan lines produced it.
        /// </summary>
        private struct DecordedBarcode
        {
            public string decordedString;
            public int count;
        }
    }
}
