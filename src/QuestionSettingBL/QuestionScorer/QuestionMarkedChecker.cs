/*
 * Reports whether any answer field received a mark, where a mark is any non-empty string.
 */
using System.Collections.Generic;

namespace QuestionSettingBL.QuestionScorer
{
    class QuestionMarkedChecker
    {   
        /// <summary>
        /// マークを登録したかどうかを確認する
        /// </summary>
        /// <param name="markValueList"></param>
        /// <returns></returns>
        public bool CheckMarked(List<string> markValueList)
        {
            foreach (string markValue in markValueList)
            {
                // Returns at the first non-empty value; an empty list gives false, and a null
                // entry throws.
                if (markValue.Length > 0)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
