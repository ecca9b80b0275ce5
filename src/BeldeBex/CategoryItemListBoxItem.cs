/*
 * A list box entry that ties a category item's ID to the TextBox it displays and to the item name
 * it started with. All three values are set only by the constructors and exposed read-only.
 * Whether the item is registered is derived from the starting name alone.
 */
using System.Windows.Controls;

namespace BeldeBex
{
    public class CategoryItemListBoxItem : ListBoxItem
    {
        private long categoryItemID;
        public long CategoryItemID
        {
            get
            {
                return categoryItemID;
            }
        }

        private TextBox childTextBox;
        public TextBox ChildTextBox
        {
            get
            {
                return childTextBox;
            }
        }

        private string originalItemName;
        public string OriginalItemName
        {
            get
            {
                return originalItemName;
            }
        }

        public bool IsRegisted
        {
            get
            {
                // Reads Length, so originalItemName must not be null. An item built by the
                // one-argument constructor therefore reports false.
                return originalItemName.Length > 0;
            }
        }
   
        /// <summary>
        /// コントロール作成
        /// </summary>
        /// <param name="categoryItemID">DBに登録するID</param>
        /// <param name="textBox">表示するテキストボックス</param>
        /// <param name="originalItemName">最初のアイテム名(空白ならDBに存在しない)</param>
        public CategoryItemListBoxItem(long categoryItemID, TextBox textBox, string originalItemName)
        {
            this.categoryItemID = categoryItemID;
            this.childTextBox = textBox;
            this.originalItemName = originalItemName;
        }
     
        /// <summary>
        /// 新規用アイテム作成(ほぼ「Selectorに追加する」ボタンを押し、アイテム作成した時に使われる)
        /// </summary>
        /// <param name="textBox">表示するテキストボックス</param>
        public CategoryItemListBoxItem(TextBox textBox)
        {
            // ID 0 and an empty starting name together mark an entry that has not been registered
            // yet.
            this.categoryItemID = 0;
            this.childTextBox = textBox;
            this.originalItemName = "";
        }
    }
}
