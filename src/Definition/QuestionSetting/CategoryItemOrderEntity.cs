/*
 * Keeps a per-category ordering table with a category item column and a "No" column, persisted as
 * XML under the configured root save directory. The constructor first builds the file path and
 * then loads the saved table or creates an empty one. It then syncs the table with the current
 * category items by dropping vanished items and appending new ones with the next free number.
 * Callers read orders through GetOrderNumber and GetCategoryItem. Edited numbers are validated and
 * written back through TrySaveCategoryItemOrder.
 */
using Core;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Definition.QuestionSetting
{
    /// <summary>
    /// カテゴリ項目の並び順を表すクラス
    /// </summary>
    public class CategoryItemOrderEntity
    {
        /// <summary>
        /// The file path is fixed by the constructor and is used both to load the table and to save
        /// it.
        /// </summary>
        private string xmlFilePath;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="questionSettingEntity"></param>
        /// <param name="categoryName"></param>
        public CategoryItemOrderEntity(QuestionSettingEntity questionSettingEntity,string categoryName)
        {
            // The path must be set before createOrderDt runs, because loading checks and reads
            // that file.
            createXmlFilePath(questionSettingEntity.ParentID, categoryName);
            createOrderDt(questionSettingEntity, categoryName);
        }

        /// <summary>
        /// No.
        /// </summary>
        public DataTable OrderDt { get; set; }

        /// <summary>
        /// カテゴリ項目数を取得する。
        /// </summary>
        public int CategoryItemCount { get { return OrderDt.Rows.Count; } }

        /// <summary>
        /// XMLディレクトリパスを取得する
        /// </summary>
        /// <returns></returns>
        public static string GetXmlDirectoryPath() 
        {
            return ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
        }

        /// <summary>
        /// For parentID 12 this gives "categoryItemOrder_12_", and the full file name becomes
        /// categoryItemOrder_12_&lt;categoryName&gt;.xml.
        /// </summary>
        public static string GetXmlFileNamePart(long parentID)
        {
            return "categoryItemOrder_" + parentID.ToString() + "_";
        }

        private void createXmlFilePath(long parentID, string categoryName)
        {
            //ベースとなるパスは共通である
            string baseSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

            xmlFilePath = System.IO.Path.Combine(GetXmlDirectoryPath(), GetXmlFileNamePart(parentID) + categoryName + ".xml");
        }

        private void createOrderDt(QuestionSettingEntity questionSettingEntity, string categoryName)
        {
            //ベースを作る
            OrderDt = new DataTable(categoryName);

            if (File.Exists(xmlFilePath) == true)
            {
                // Files are written with XmlWriteMode.WriteSchema, so reading one restores its
                // columns and their types.
                OrderDt.ReadXml(xmlFilePath);
            }
            else
            {
                // A new table stores No as a string, so numbers entered in a grid are kept as text
                // until they are validated.
                OrderDt.Columns.Add("分類",typeof(string));
                OrderDt.Columns.Add("No", typeof(string));
            }

            List<string> currentCategoryItemList = questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);

            // Stale items are removed before new ones are added, so the next number is computed
            // only from items that remain.
            removeCategoryItem(currentCategoryItemList);
            addCategoryItem(currentCategoryItemList);
        }
            
        /// <summary>
        /// 新規に作成したものが既存の物にあるか
        /// ないので新規分を追加
        /// </summary>
        /// <param name="currentCategoryItemNameList"></param>
        private void addCategoryItem(List<string> currentCategoryItemNameList)
        {
            List<string> categoryNameList = new List<string>();
            // Starts at 1 and ends one above the largest parseable No among existing rows.
            // Unparseable values are ignored. E.g. remaining A=1 and C=2 give 3, so the first new
            // item gets "3" and the next "4".
            int maxOrderNumber = 1;
            for (int i = 0; i < OrderDt.Rows.Count; i++)
            {
                categoryNameList.Add(OrderDt.Rows[i]["分類"].ToString());
                int existingNumber;
                if (int.TryParse(OrderDt.Rows[i]["No"].ToString(), out existingNumber) && existingNumber >= maxOrderNumber)
                {
                    maxOrderNumber = existingNumber + 1;
                }
            }

            for (int i = 0; i < currentCategoryItemNameList.Count; i++)
            {
                string currentCategory = currentCategoryItemNameList[i];
                //問題名が既存の問題名リストにあるかをチェック
                if (categoryNameList.Contains(currentCategory) == false)
                {
                    DataRow newRow = OrderDt.NewRow();
                    newRow["分類"] = currentCategory;
                    newRow["No"] = maxOrderNumber.ToString();

                    OrderDt.Rows.Add(newRow);

                    maxOrderNumber++;
                }
            }
        }


        //削除されたものをOrder.xmlから削除する
        private void removeCategoryItem(List<string> currentCategoryItemNameList)
        {
            //削除対象のカテゴリ項目は、既存Dtから削除する
            for (int i = OrderDt.Rows.Count - 1; i >= 0; i--)
            {
                // Iterating from the last index backward keeps the indexes of unvisited rows valid
                // while Remove shifts later rows down.
                DataRow row = OrderDt.Rows[i];
                string categoryName = row["分類"].ToString();
                if (currentCategoryItemNameList.Contains(categoryName) == false)
                {
                    OrderDt.Rows.Remove(row);
                }
            }
        }

        /// <summary>
        /// リオーダーする
        /// </summary>
        private void reorderCategoryItem()
        {
            int tempOrder = 1;
            // Assigns 1, 2, 3 and so on in the order the view sorts the No column, and only
            // current rows are visited.
            using (DataView view = new DataView(OrderDt, null, "[No]", DataViewRowState.CurrentRows))
            {
                for (int i = 0; i < view.Count; i++)
                {
                    view[i]["No"] = tempOrder++;
                }
            }
        }

        /// <summary>
        /// 保存する
        /// </summary>
        private void SaveCategoryItemOrder()
        {
            // Tables with fewer than two rows are not written, so no file is created for a single
            // item.
            if (OrderDt.Rows.Count < 2)
            {
                return;
            }

            OrderDt.WriteXml(xmlFilePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// 指定した行の並び順を取得する。
        /// </summary>
        /// <param name="targetDrIndex">取得したいカテゴリindex</param>
        /// <returns>並び順</returns>
        public int GetOrderNumber(int targetDrIndex)
        {
            // Indexes rows in table order, not by order number. It throws if the index is out of
            // range or No is not an integer.
            return int.Parse(OrderDt.Rows[targetDrIndex]["No"].ToString());
        }

        /// <summary>
        /// カテゴリ項目を並び順に従って取得する。
        /// </summary>
        /// <param name="orderNumber">並び順(1～n)</param>
        /// <returns>カテゴリ項目名</returns>
        public string GetCategoryItem(int orderNumber)
        {
            // Matches No as text against the number's string form. It returns the first match if
            // there are several, and "" if none.
            DataRow[] drArray = OrderDt.Select("[No] = '" + orderNumber.ToString() + "'");
            if (drArray.Length != 0)
            {
                return drArray[0]["分類"].ToString();
            }
            else
            {
                return "";
            }
        }

        public  void RemoveCategoryItemOrder(long parentID)
        { 

        }


        /// <summary>
        /// Mirrors the save threshold: fewer than two rows returns true without writing. The checks
        /// then run in a fixed order, blank first, then non-integer, then duplicate. Only the first
        /// failing check sets the message shown to the user.
        /// </summary>
        public bool TrySaveCategoryItemOrder(out string alert)
        {
            alert = "";
            if (OrderDt.Rows.Count < 2)
            {
                return true;
            }

            if(existsEmpty_OrderNumber())
            {
                alert = "No.に空白が存在します。";
                return false;
            }

            if (existsNotInt_OrderNumber())
            {
                alert = "No.には数字を入力してください。";
                return false;
            }

            if (existsDuplication_OrderNumber())
            {
                alert = "No.に重複が存在します。";
                return false;
            }

            OrderDt.WriteXml(xmlFilePath, XmlWriteMode.WriteSchema);

            return true;
        }

        private bool existsEmpty_OrderNumber()
        {
            foreach (DataRow dr in OrderDt.Rows)
            {
                // DBNull.ToString() returns "", so DBNull cells are caught by the empty-string
                // test.
                if (dr["No"] == null | dr["No"].ToString()=="")
                {
                    return true;
                }
            }
            return false;
        }

        private bool existsNotInt_OrderNumber()
        {
            foreach (DataRow dr in OrderDt.Rows)
            {
                int i;
                if (!int.TryParse(dr["No"].ToString(), out i))
                {
                    return true;
                }
            }
            return false;
        }

        private bool existsDuplication_OrderNumber()
        {
            List<string> lst = new List<string>();
            foreach (DataRow dr in OrderDt.Rows)
            {
                string str = dr["No"].ToString();
                // Values are compared by exact text.
                if (lst.Contains(str))
                {
                    return true;
                }
                else
                {
                    lst.Add(str);
                }
            }
            return false;
        }

    }
}
