/*
 * Prepares digital-mark cell text by collapsing each parenthesised span to its first inner
 * character, then passes the result through the base converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonConfirmerBL
{
    public class CellValueConverterDigitalMark : CellValueConverter
    {
        public override string CellValueConvert(string sourceValue)
        {
            sourceValue = replaceDigitalMarkStr(sourceValue);
            return base.CellValueConvert(sourceValue);
        }

        /// <summary>
        /// Loops while both brackets remain, each time using the last "(" and the last ")".
        /// Example: "a(bc)d" has start 1 and end 4, so Remove(3, 2) gives "a(bd" and removing "("
        /// gives "abd". "()" becomes ")".
        /// </summary>
        public string replaceDigitalMarkStr(string sourceValue)
        {
            while (sourceValue.Contains("(") && sourceValue.Contains(")"))
            {
                int endIndex = sourceValue.LastIndexOf(")");
                int startIndex = sourceValue.LastIndexOf("(");
                sourceValue = sourceValue.Remove(startIndex + 2, (endIndex) - (startIndex + 2 - 1));
                sourceValue = sourceValue.Remove(startIndex, 1);
            }

            return sourceValue;
        }

    }
}
