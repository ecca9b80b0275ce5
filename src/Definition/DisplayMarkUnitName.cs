/*
 * Maps each mark unit type to its Japanese display name, kept as public constants for reuse
 * elsewhere.
 */
using static Definition.Enums;

namespace Definition
{
    /// <summary>
    /// 各マークの表示名を管理する
    /// </summary>
    public class DisplayMarkUnitName
    {
        public const string oval = "楕円マーク";
        public const string check = "チェックマーク";
        public const string digital = "デジタルマーク";

        public static string GetMarkUnitTypeStr(MarkUnitType markUnitType)
        {
            switch (markUnitType) {
                case MarkUnitType.oval:
                    return oval;
                case MarkUnitType.check:
                    return check;
                case MarkUnitType.digital:
                    return digital;
                // Any enum value other than oval, check and digital gives an empty string rather
                // than an exception.
                default:
                    return ""; 
            }
        } 
    }
}
