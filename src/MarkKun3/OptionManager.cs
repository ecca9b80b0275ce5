/*
 * Lists the names of data-unit options; each enum member's name is used as the option name.
 */
namespace MarkKun3
{
    /// <summary>
    /// データユニットのオプション（DATAUNITOPTION）の名前。メンバー名がそのままオプション名になる。
    /// </summary>
    public class OptionManager
    {
        public enum OptionKeyColumns
        {
            /// <summary>名簿を使うか（空なら使う）</summary>
            isUsedNamelist,
            /// <summary>出席管理の年度の西暦</summary>
            att_Year,
        }
    }
}
