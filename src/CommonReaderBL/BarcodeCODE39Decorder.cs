/*
 * Turns one line of B and W pixel characters into CODE39 text in two stages. ChangeBWbwString
 * measures each bar and gap, splits them into wide and narrow at the midpoint of the shortest and
 * longest run of each colour, and writes B/b for bars and W/w for gaps. TranslateFromBWbwString
 * then cuts that string into nine-element characters and looks each up with Translate. An empty
 * first-stage result comes out as "?", which ReadBarcode discards.
 */
using System.Collections.Generic;
using System.Text;

namespace CommonReaderBL
{
    internal class BarcodeCODE39Decorder
    {
        /// <summary>
        /// Nine elements per character: five bars and four gaps, alternating from a bar.
        /// </summary>
        private const int elementCount_CODE39 = 9;

        public static string Decord(int decordedStringLength, string BWString,bool hasCheckDigit)
        {
            string changeBWbwString = ChangeBWbwString(decordedStringLength, BWString, elementCount_CODE39);
            return TranslateFromBWbwString(decordedStringLength, changeBWbwString, elementCount_CODE39,hasCheckDigit);
        }

        private static string TranslateFromBWbwString(int decordedStringLength, string BWbwString, int elementCount,bool hasCheckDigit)
        {
            StringBuilder barcodeValue = new StringBuilder();
            int checkInt = 0;
            StringBuilder sb = new StringBuilder();

            // The loop runs to BWbwString.Length inclusive so that the last group is flushed. When
            // a group of nine is complete, the character at that index is skipped, because it is
            // the gap between two characters. With 29 elements, indexes 0-8, 10-18 and 20-28 form
            // three characters, and 9 and 19 are dropped.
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

            // With a check digit, the last decoded character is removed without being compared.
            // When a length is set, that length includes the check character, and any other length
            // returns "".
            if (hasCheckDigit)
            {
                if (decordedStringLength > 0)
                {
                    if (barcodeValue.ToString().Length == decordedStringLength)
                    {
                        barcodeValue = barcodeValue.Remove(decordedStringLength - 1, 1);
                        return barcodeValue.ToString();
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    barcodeValue = barcodeValue.Remove(barcodeValue.ToString().Length - 1, 1);
                    return barcodeValue.ToString();
                }
            }
            else
            {
                return barcodeValue.ToString();
            }
        }

        /// <summary>
        /// Any pattern not in the table, including an empty group, maps to "?".
        /// </summary>
        private static string Translate(string thisString)
        {
            try
            {
                switch (thisString)
                {
                    case "bwbWBwBwb":
                        return "0";

                    case "BwbWbwbwB":
                        return "1";

                    case "bwBWbwbwB":
                        return "2";

                    case "BwBWbwbwb":
                        return "3";

                    case "bwbWBwbwB":
                        return "4";

                    case "BwbWBwbwb":
                        return "5";

                    case "bwBWBwbwb":
                        return "6";

                    case "bwbWbwBwB":
                        return "7";

                    case "BwbWbwBwb":
                        return "8";

                    case "bwBWbwBwb":
                        return "9";

                    case "BwbwbWbwB":
                        return "A";

                    case "bwBwbWbwB":
                        return "B";

                    case "BwBwbWbwb":
                        return "C";

                    case "bwbwBWbwB":
                        return "D";

                    case "BwbwBWbwb":
                        return "E";

                    case "bwBwBWbwb":
                        return "F";

                    case "bwbwbWBwB":
                        return "G";

                    case "BwbwbWBwb":
                        return "H";

                    case "bwBwbWBwb":
                        return "I";

                    case "bwbwBWBwb":
                        return "J";

                    case "BwbwbwbWB":
                        return "K";

                    case "bwBwbwbWB":
                        return "L";

                    case "BwBwbwbWb":
                        return "M";

                    case "bwbwBwbWB":
                        return "N";

                    case "BwbwBwbWb":
                        return "O";

                    case "bwBwBwbWb":
                        return "P";

                    case "bwbwbwBWB":
                        return "Q";

                    case "BwbwbwBWb":
                        return "R";

                    case "bwBwbwBWb":
                        return "S";

                    case "bwbwBwBWb":
                        return "T";

                    case "BWbwbwbwB":
                        return "U";

                    case "bWBwbwbwB":
                        return "V";

                    case "BWBwbwbwb":
                        return "W";

                    case "bWbwBwbwB":
                        return "X";

                    case "BWbwBwbwb":
                        return "Y";

                    case "bWBwBwbwb":
                        return "Z";

                    case "bWbwbwBwB":
                        return "-";

                    case "BWbwbwBwb":
                        return ".";

                    case "bWBwbwBwb":
                        return " ";

                    case "bWbWbWbwb":
                        return "$";

                    case "bWbWbwbWb":
                        return "/";

                    case "bWbwbWbWb":
                        return "+";

                    case "bwbWbWbWb":
                        return "%";

                    case "bWbwBwBwb":
                        return "*";

                    default:
                        return "?";
                }
            }
            catch
            {
                return "";
            }

        }

        public static string ChangeBWbwString(int decordedStringLength, string BWString, int elementCount)
        {

            // Counting starts as if on a bar, so the input must begin with B; ReadBarcode trims
            // leading W for this. A leading W would record a black run of length 0.
            char lastChar = 'B';
            int lengthCount = 0;
            List<int> ValueList = new List<int>();

            // The minimums start at 100, so a colour whose runs are all longer than 100 keeps 100
            // as its minimum.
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

                // The last run has no following colour change, so it is recorded here; without
                // this step the final bar would be lost.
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
                // Each character has elementCount runs, plus one gap between neighbours, so 3
                // CODE39 characters need 3×9+2 = 29 runs. A length of zero or less skips this
                // check.
                if (ValueList.Count != decordedStringLength * elementCount + ((decordedStringLength - 1)))
                {
                    return "";
                }
            }

            // For example, black runs from 2 to 6 give a threshold of 4, so a run of 5 is wide B
            // and a run of 4 is narrow b. If every run of a colour has the same length, all of
            // them come out narrow.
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
                // The output has one letter per run, n×(elementCount+1)−1 in all, so dividing by
                // elementCount+1 gives n−1. For three characters, 29 / 10 = 2.
                if ((sbOutput.Length / (elementCount + 1)) != decordedStringLength - 1)
                {
                    return "";
                }
            }

            return sbOutput.ToString();
        }

    }
}
