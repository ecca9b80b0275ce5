/*
 * Turns one line of B and W pixel characters into NW7 text in the same two stages as the CODE39
 * decoder. ChangeBWbwString classifies each bar and gap as wide or narrow, and
 * TranslateFromBWbwString reads groups of seven elements through Translate. There is no
 * check-character handling. When a length is given, the decoded text must have exactly that many
 * characters.
 */
using System.Collections.Generic;
using System.Text;

namespace CommonReaderBL
{
    internal class BarcodeNW7Decorder
    {
        /// <summary>
        /// Seven elements per character: four bars and three gaps, alternating from a bar.
        /// </summary>
        private const int elementCount_NW7 = 7;

        public static string Decord(int decordedStringLength, string BWString)
        {
            string changeBWbwString = ChangeBWbwString(decordedStringLength, BWString, elementCount_NW7);
            return TranslateFromBWbwString(decordedStringLength, changeBWbwString, elementCount_NW7);
        }

        /// <summary>
        /// Measures runs and splits wide from narrow the same way as
        /// BarcodeCODE39Decorder.ChangeBWbwString, and likewise expects input that begins with B.
        /// </summary>
        public static string ChangeBWbwString(int decordedStringLength, string BWString, int elementCount)
        {

            char lastChar = 'B';
            int lengthCount = 0;
            List<int> ValueList = new List<int>();

            int minBlack = 100;
            int maxBlack = 0;
            int minWhite = 100;
            int maxWhite = 0;

            for (int i = 0; i <= BWString.Length - 1; i++)
            {
                if (BWString[i] == lastChar)
                {
                    lengthCount = lengthCount + 1;
                }
                else
                {
                    if (lastChar == 'B')
                    {
                        lastChar = 'W';

                        if (lengthCount < minBlack)
                        {
                            minBlack = lengthCount;
                        }
                        if (lengthCount > maxBlack)
                        {
                            maxBlack = lengthCount;
                        }

                    }
                    else
                    {
                        lastChar = 'B';

                        if (lengthCount < minWhite)
                        {
                            minWhite = lengthCount;
                        }
                        if (lengthCount > maxWhite)
                        {
                            maxWhite = lengthCount;
                        }
                    }
                    ValueList.Add(lengthCount);
                    lengthCount = 1;
                }

                if (i == BWString.Length - 1)
                {
                    if (lastChar == 'B')
                    {
                        if (lengthCount < minBlack)
                        {
                            minBlack = lengthCount;
                        }

                        if (lengthCount > maxBlack)
                        {
                            maxBlack = lengthCount;
                        }
                    }
                    else
                    {
                        if (lengthCount < minWhite)
                        {
                            minWhite = lengthCount;
                        }

                        if (lengthCount > maxWhite)
                        {
                            maxWhite = lengthCount;
                        }
                    }

                    ValueList.Add(lengthCount);
                }
            }

            if (decordedStringLength > 0)
            {
                // For 4 characters the line must hold 4×7+3 = 31 runs. Any other count returns "",
                // which decodes to "?" and is discarded by ReadBarcode.
                if (ValueList.Count != decordedStringLength * elementCount + ((decordedStringLength - 1)))
                {
                    return "";
                }
            }

            // For example, gaps from 1 to 5 give a space threshold of 3, so a gap of 3 is w and a
            // gap of 4 is W.
            double threshold = ((double)minBlack + (double)maxBlack) / 2;
            double spaceThreshold = ((double)minWhite + (double)maxWhite) / 2;


            StringBuilder sbOutput = new StringBuilder();
            bool isBlack = true;


            for (int i = 0; i <= ValueList.Count - 1; i++)
            {
                //濃い
                if (isBlack)
                {
                    if (ValueList[i] > threshold)
                    {
                        sbOutput.Append("B");
                    }
                    else
                    {
                        sbOutput.Append("b");
                    }
                }
                //薄い
                else
                {
                    if (ValueList[i] > spaceThreshold)
                    {
                        sbOutput.Append("W");
                    }
                    else
                    {
                        sbOutput.Append("w");
                    }
                }

                isBlack = !isBlack; //ﾄﾞｯﾄと間隔が交互に来るため。
            }

            if (decordedStringLength > 0)
            {
                // With 31 runs, 31 / 8 = 3, which matches 4 − 1; this holds whenever the run count
                // check above passed.
                if ((sbOutput.Length / (elementCount + 1)) != decordedStringLength - 1)
                {
                    return "";
                }
            }

            return sbOutput.ToString();
        }



        private static string TranslateFromBWbwString(int decordedStringLength, string BWbwString, int elementCount)
        {
            StringBuilder barcodeValue = new StringBuilder();
            int checkInt = 0;
            StringBuilder sb = new StringBuilder();

            // When a group of seven is flushed, the next element (the gap between characters) is
            // skipped. With 31 elements, indexes 7, 15 and 23 are dropped.
            for (int i = 0; i <= BWbwString.Length; i++)
            {
                if (checkInt == elementCount || i == BWbwString.Length)
                {
                    barcodeValue.Append(Translate(sb.ToString()));
                    sb = new StringBuilder();
                    checkInt = 0;

                }
                else
                {
                    sb.Append(BWbwString[i]);
                    checkInt++;
                }
            }

            // A set length must match exactly. An unknown pattern still keeps the count right, but
            // its "?" makes ReadBarcode reject the line.
            if (decordedStringLength > 0)
            {
                if (barcodeValue.ToString().Length == decordedStringLength)
                {
                    return barcodeValue.ToString();
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return barcodeValue.ToString();
            }
        }

        /// <summary>
        /// A to D are in this table, so NW7 start and stop characters come back as part of the
        /// text. ReadBarcode's startString and endString checks are where they can be removed.
        /// Unknown patterns give "?".
        /// </summary>
        private static string Translate(string thisString)
        {
            try
            {
                switch (thisString)
                {
                    case "bwbwbWB":
                        return "0";

                    case "bwbwBWb":
                        return "1";

                    case "bwbWbwB":
                        return "2";

                    case "BWbwbwb":
                        return "3";

                    case "bwBwbWb":
                        return "4";

                    case "BwbwbWb":
                        return "5";

                    case "bWbwbwB":
                        return "6";

                    case "bWbwBwb":
                        return "7";

                    case "bWBwbwb":
                        return "8";

                    case "BwbWbwb":
                        return "9";

                    case "bwbWBwb":
                        return "-";

                    case "bwBWbwb":
                        return "$";

                    case "BwbwBwB":
                        return ":";

                    case "BwBwbwB":
                        return "/";

                    case "BwBwBwb":
                        return ".";

                    case "bwBwBwB":
                        return "+";

                    case "bwBWbWb":
                        return "A";

                    case "bWbWbwB":
                        return "B";

                    case "bwbWbWB":
                        return "C";

                    case "bwbWBWb":
                        return "D";

                    default:
                        return "?";
                }
            }
            catch
            {
                return "";
            }

        }
    }
}
