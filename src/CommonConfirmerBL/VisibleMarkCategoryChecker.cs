using System;

using Definition;
using static Definition.Enums;

namespace CommonConfirmerBL
{
    internal class VisibleMarkCategoryChecker
    {
        /// <summary>
        /// textBox and checkBox show marks and noCorrect hides them; any other value throws, so a new
        /// CorrectType needs a case here.
        /// </summary>
        public static bool CheckVisibleMarkCategory(CorrectType correctType)
        {
            switch (correctType)
            {
                case CorrectType.textBox:
                case CorrectType.checkBox:
                    return true;
                case CorrectType.noCorrect:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
