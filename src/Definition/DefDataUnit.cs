/*
 * Declares the DataUnit table's enums: a type with explicit, non-contiguous integer values, and
 * visibility.
 */
namespace Definition
{
    #region DataUnitテーブル

    public enum DataunitType { type_minus1 = -1, type0 = 0, type1 = 1, type2 = 2, type3 = 3, type_minus10 = -10, type_minus11 = -11, type4 = 4, type5 = 5, type6 = 6, type9 = 9 }

    public enum DataunitVisiblity { visible, hide }

    #endregion
}
