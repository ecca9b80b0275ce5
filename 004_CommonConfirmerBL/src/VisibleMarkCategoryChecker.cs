using System;

using Definition;
using Definition.Enums;

namespace CommonConfirmerBL
{
    internal class VisibleMarkCategoryChecker
    {
        /// <summary>
        /// Merge and Normal show marks and Collate hides them; any other value throws, so a new
        /// CorrectType needs a case here.
        /// </summary>
        public static bool CheckVisibleMarkCategory(CorrectType correctType)
        {
            switch (correctType)
            {
                case CorrectType.textBox:
                case CorrectType.checkBox:
                    return true;
                case CorrectType.checkBox:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
