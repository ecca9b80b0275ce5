/*
 * Static helpers that write a category name into a numbered row of an entity's order table, or
 * delete every order XML file stored for a parent ID.
 */
using System;
using System.Data;
using System.Linq;

namespace QuestionSettingBL
{
    /// <summary>
    /// 出題分類Itemの出題優先順を記録するユーティリティー
    /// </summary>
    public class QuestionCategoryItemSorter
    {
        public static void SetOrderCategoryItem(ref Definition.QuestionSetting.CategoryItemOrderEntity entity, string categoryItem, int orderNumber)
        {
            // Numbers outside 1 to the row count, or an empty category, change nothing; with 5
            // rows, 6 is ignored.
            if (!(orderNumber >= 1 && orderNumber <= entity.OrderDt.Rows.Count)
                || string.IsNullOrEmpty(categoryItem)){ return; }

            // Matches the No column value rather than row position, and updates only the first
            // match.
            var findedRows = entity.OrderDt.Select("[No] = '" + orderNumber.ToString() + "'");
            if (findedRows.Length > 0)
            {
                findedRows[0]["分類"] = categoryItem;
            }
        }

        public static void RemoveQuestionCategoryItemOrderFiles(long parentID)
        {
            string dirPath = Definition.QuestionSetting.CategoryItemOrderEntity.GetXmlDirectoryPath();

            // The pattern matches each .xml file whose name begins with this parent's name part.
            string[] files = System.IO.Directory.GetFiles(dirPath, Definition.QuestionSetting.CategoryItemOrderEntity.GetXmlFileNamePart(parentID) + "*.xml");

            foreach (string fname in files)
            {
                System.IO.File.Delete(fname);
            }
        }
    }
}
