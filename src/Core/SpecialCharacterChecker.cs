/*
 * Checks whether a string contains any character from one of three fixed sets, chosen by which
 * public method is called: general names, name-list values or question names.
 */
namespace Core
{
    /// <summary>
    /// 名前(列見出し・分類名・設問名・名簿の値など)に使えない文字が含まれているかを調べるクラスです。
    /// 「¥」は円記号と、日本語環境で円記号として表示される「\」の両方を指します。
    /// </summary>
    public static class SpecialCharacterChecker
    {
        /// <summary>名前に使えない文字: ( ) { } [ ] &lt; &gt; " ' , . / ; : ^ ~ = * + - $ &amp; % ! ? ¥ @</summary>
        private const string SPECIAL_CHARACTERS = "(){}[]<>\"',./;:^~=*+-$&%!?¥\\@";

        /// <summary>名簿の値に使えない文字: ( ) { } [ ] &lt; &gt; " ' , / ; : ^ ~ = * + $ &amp; % ! ? ¥</summary>
        private const string SPECIAL_CHARACTERS_FOR_NAMELIST = "(){}[]<>\"',/;:^~=*+$&%!?¥\\";

        /// <summary>設問名に使えない文字: 名前に使えない文字とタブ</summary>
        private const string SPECIAL_CHARACTERS_FOR_QUESTIONNAME = SPECIAL_CHARACTERS + "\t";

        public static bool ExistSpecialCharacter(string value)
        {
            return Contains(value, SPECIAL_CHARACTERS);
        }

        /// <summary>
        /// Unlike the general set, '.', '-' and '@' are allowed here.
        /// </summary>
        public static bool ExistSpecialCharacter_forNameList(string value)
        {
            return Contains(value, SPECIAL_CHARACTERS_FOR_NAMELIST);
        }

        public static bool ExistSpecialCharacter_forQuestionName(string value)
        {
            return Contains(value, SPECIAL_CHARACTERS_FOR_QUESTIONNAME);
        }

        private static bool Contains(string value, string characters)
        {
            // Null or empty strings return false. Each set includes both the yen sign and the
            // backslash, so either one is rejected.
            return !string.IsNullOrEmpty(value) && value.IndexOfAny(characters.ToCharArray()) >= 0;
        }
    }
}
