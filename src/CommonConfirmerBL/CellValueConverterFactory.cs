/*
 * Picks the cell converter for a read type.
 */
using static Definition.Enums;

namespace CommonConfirmerBL
{
    public class CellValueConverterFactory
    {
        public static CellValueConverter NewCellValueConverter(ReadType readType)
        {
            switch (readType)
            {
                // Only digitalMark gets the parenthesis-collapsing converter; digitalScoring,
                // tesseract and any other value get the pass-through base.
                case ReadType.digitalMark:
                    return new CellValueConverterDigitalMark();
                case ReadType.digitalScoring:
                case ReadType.tesseract:
                default:
                    return new CellValueConverter();
            }
        }

    }
}
