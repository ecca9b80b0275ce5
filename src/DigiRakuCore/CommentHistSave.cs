/*
 * Stores up to ten comment-history strings in the user config under the keys CommentHistory_01 to
 * CommentHistory_10. Reading stops at the first empty key, so entries must sit in consecutive
 * slots starting at 01. The save methods write the list in ascending string order, while
 * getCommentHistList returns it in descending order. saveCommentHist adds one entry, and
 * saveCommentHistAll replaces the whole list after delCommentHist has blanked all ten keys.
 */
using Core;
using Definition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DigiRakuCore
{
    public static class CommentHistSave
    {
        private const int MAX_COMMENT_HISTORY_SENTENCE_COUNT = 10;

        #region 公開メソッド
        /// <summary>
        /// コメント履歴の一覧を取得する
        /// </summary>
        /// <returns>取得したコメント履歴の一覧</returns>
        public static List<string> getCommentHistList()
        {
            string sCommentHistoryUnit = "";
            List<string> lstRowData = new List<string>();

            for (int i = 1; i <= MAX_COMMENT_HISTORY_SENTENCE_COUNT; i++)
            {
                // The "{0:00}" format zero-pads the index, so i = 3 reads the key
                // CommentHistory_03.
                sCommentHistoryUnit = ConfigControler.GetUserConfigValue(@"CommentHistory_" + string.Format("{0:00}", i), "");
                if (sCommentHistoryUnit == "") break;
                lstRowData.Add(sCommentHistoryUnit);
            }
            // Sort followed by Reverse gives descending ordinal order: "a", "c", "b" comes back as
            // "c", "b", "a".
            lstRowData.Sort();
            lstRowData.Reverse();
            
            return lstRowData;
        }
        /// <summary>
        /// コメント履歴の登録を行う
        /// </summary>
        /// <param name="sNewCommentHistory">登録するコメント</param>
        public static void saveCommentHist(string sNewCommentHistory)
        {
            // Entries are not checked for duplicates, so saving the same text twice fills two
            // slots.
            List<string> lstRowData = getCommentHistList();
            lstRowData.Sort();
            // The new comment is appended after the sorted existing entries; with ten entries
            // already saved the oldest, first after sorting, is dropped so the new one is written.
            lstRowData.Add(sNewCommentHistory);
            if (lstRowData.Count > MAX_COMMENT_HISTORY_SENTENCE_COUNT)
            {
                lstRowData.RemoveAt(0);
            }

            // Only slots 1 to Count are written. Existing slots are never blanked here, and the
            // list holds at most ten entries after the trim above.
            for (int i = 0; i < MAX_COMMENT_HISTORY_SENTENCE_COUNT; i++)
            {
                if (i < lstRowData.Count)
                {
                    ConfigControler.SetUserConfigValue(@"CommentHistory_" + string.Format("{0:00}", i + 1), lstRowData[i]);
                }
            }
        }
        /// <summary>
        /// 現在のコメント一覧の一新
        /// </summary>
        /// <param name="lstRowData">一新後のコメント一覧</param>
        public static void saveCommentHistAll(List<string> lstRowData)
        {
            // コメント履歴の削除
            delCommentHist();

            // Sort reorders the caller's list in place. Since all ten keys were just blanked, a
            // shorter list leaves no stale entries behind, and a list longer than ten keeps only
            // its first ten after sorting.
            lstRowData.Sort();
            for (int i = 0; i < MAX_COMMENT_HISTORY_SENTENCE_COUNT; i++)
            {
                if (i < lstRowData.Count)
                {
                    ConfigControler.SetUserConfigValue(@"CommentHistory_" + string.Format("{0:00}", i + 1), lstRowData[i]);
                }
            }
        }
        /// <summary>
        /// コメント履歴の削除
        /// </summary>
        public static void delCommentHist()
        {
            for (int i = 1; i <= MAX_COMMENT_HISTORY_SENTENCE_COUNT; i++)
            {
                // An empty string is written to each key, and getCommentHistList reads an empty
                // value as the end of the list.
                ConfigControler.SetUserConfigValue(@"CommentHistory_" + string.Format("{0:00}", i), "");
            }
        }
        #endregion
    }
}
