/*
 * Renders a list of scorers as one cell value, with the user names joined by CRLF.
 */
using System.Collections.Generic;
using static Definition.Enums;

namespace Definition
{
    public class ScorerDataList : List<ScorerData>
    {
        public const string DELIMITER = "\r\n";

        public string CellValue { get => ToString(); }

        public override string ToString()
        {
            string cellValue = string.Empty;
            for (int i = 0; i < this.Count; i++) {
                // The delimiter goes only between names, so scorers A and B give A, CRLF, B; an
                // empty list gives an empty string.
                if (i > 0) { cellValue += DELIMITER; }
                cellValue += this[i].ToString();
            }
            return cellValue;
        }
    }
}
