/*
 * Base cell converter; returns each value unchanged, and subclasses override it.
 */
namespace CommonConfirmerBL
{
    public class CellValueConverter
    {
        public virtual string CellValueConvert(string sourceValue)
        {
            return sourceValue;
        }
    }

}
