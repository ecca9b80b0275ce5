/*
 * Reorders the question category items held in a CategoryItemOrderEntity by swapping order numbers
 * between a selected item and its neighbour. It also forwards deletion of the saved order files to
 * QuestionSettingBL. For each selected row index, the single-index helpers look up the item's
 * order number and read the item one number above or below. They then write both items back
 * swapped through the BL sorter, so a call moves each selection one position rather than to the
 * end. The public overloads sort the index list and walk it top-down for upward moves and
 * bottom-up for downward moves.
 */
using Core;
using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;
using QuestionSettingBL;
using System;
using System.Collections.Generic;

namespace QuestionSettingIF
{
    /// <summary>
    /// 問題カテゴリの並び替えのために使用する
    /// </summary>
    public class QuestionCategoryItemSorter
    {
        /// <summary>
        /// 選択した問題分類項目をエンドキーによって最上段に移動させる
        /// </summary>
        /// <param name="entity">問題分類と問題分類項目の情報クラス</param>
        /// <param name="targetDrIndex">選択した問題分類項目のインデックス</param>
        private static void MoveToTop(ref CategoryItemOrderEntity entity, int targetDrIndex)
        {
            // 選択した行の行番号を取得
            int targetNumber = entity.GetOrderNumber(targetDrIndex);
            // 選択した行の問題分類項目の文字列を取得
            string targetValue = entity.GetCategoryItem(targetNumber);
            // 選択した行の上の行番号を取得
            int topNum = targetNumber - 1;
            // 選択した行の上の行の問題分類項目の文字列を取得
            string topValue = entity.GetCategoryItem(topNum);

            // 選択した行と上の行の行番号を入れ替える
            QuestionSettingBL.QuestionCategoryItemSorter.SetOrderCategoryItem(ref entity, targetValue, topNum);
            // Both strings are read before either write, so this second call still gets the
            // neighbour's pre-swap value; with the target at 3 and the neighbour at 2, the target
            // ends at 2 and the neighbour at 3.
            QuestionSettingBL.QuestionCategoryItemSorter.SetOrderCategoryItem(ref entity, topValue, targetNumber);
        }

        /// <summary>
        /// 選択した問題分類項目をエンドキーによって最上段に移動させる
        /// </summary>
        /// <param name="entity">問題分類と問題分類項目の情報クラス</param>
        /// <param name="targetDrIndexList">選択した問題分類項目のインデックスリスト</param>
        public static void MoveToTop(ref CategoryItemOrderEntity entity, List<int> targetDrIndexList)
        {
            // List.Sort reorders the caller's own list in place, so after this call the caller
            // sees its indices in ascending order.
            targetDrIndexList.Sort();
            // Working from the top keeps adjacent selections from swapping with each other: with
            // positions 2 and 3 selected, 2 trades with 1 first, then 3 trades with the row now at
            // 2, and the pair moves up together.
            for (int i = 0; i < targetDrIndexList.Count; i++)
            {
                QuestionCategoryItemSorter.MoveToTop(ref entity, targetDrIndexList[i]);
            }
        }

        /// <summary>
        /// 選択した問題分類項目をエンドキーによって最下段に移動させる
        /// </summary>
        /// <param name="entity">問題分類と問題分類項目の情報クラス</param>
        /// <param name="targetDrIndex">選択した問題分類項目のインデックス</param>
        private static void MoveToBottom(ref CategoryItemOrderEntity entity, int targetDrIndex)
        {
            // 選択した行の行番号を取得
            int targetNumber = entity.GetOrderNumber(targetDrIndex);
            // 選択した行の問題分類項目の文字列を取得
            string targetValue = entity.GetCategoryItem(targetNumber);
            // 選択した行の下の行番号を取得
            int topNum = targetNumber + 1;
            // 選択した行の下の行の問題分類項目の文字列を取得
            string topValue = entity.GetCategoryItem(topNum);

            // 選択した行と下の行の行番号を入れ替える
            QuestionSettingBL.QuestionCategoryItemSorter.SetOrderCategoryItem(ref entity,  targetValue, topNum);
            QuestionSettingBL.QuestionCategoryItemSorter.SetOrderCategoryItem(ref entity, topValue, targetNumber);
        }

        /// <summary>
        /// 選択した問題分類項目をエンドキーによって最下段に移動させる
        /// </summary>
        /// <param name="entity">問題分類と問題分類項目の情報クラス</param>
        /// <param name="targetDrIndexList">選択した問題分類項目のインデックスリスト</param>
        public static void MoveToBottom(ref CategoryItemOrderEntity entity, List<int> targetDrIndexList)
        {
            targetDrIndexList.Sort();
            // Working from the bottom is the mirror of the upward case: with positions 3 and 4
            // selected, 4 trades with 5 first, then 3 follows, so the pair moves down together
            // instead of trading places.
            for (int i = targetDrIndexList.Count - 1; i >= 0; i--)
            {
                QuestionCategoryItemSorter.MoveToBottom(ref entity, targetDrIndexList[i]);
            }
        }

        /// <summary>
        /// シートから読み取ったときに作成した問題カテゴリと問題分類項目の並びを保存したファイルを削除する
        /// </summary>
        /// <param name="parentID">問題設定親ID</param>
        public static void RemoveQuestionCategoryItemOrderFiles(long parentID)
        {
            // Only the parent ID is passed on; the BL sorter decides which files are deleted.
            QuestionSettingBL.QuestionCategoryItemSorter.RemoveQuestionCategoryItemOrderFiles(parentID);
        }
    }
}
