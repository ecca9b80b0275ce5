/*
 * Holds one entry of the item list: the TextBox that edits its name, its master ID and the name it
 * was loaded with. The three-argument constructor makes an already-registered entry, while the
 * TextBox-only constructor makes a new entry with ID 0 and an empty original name.
 */
using System.Windows.Controls;

namespace QuestionSettingUI {
    /// <summary>
    /// 文言設定項目ListBoxItem
    /// </summary>
    class CategoryItemListBoxItem : ListBoxItem {

        private long categoryItemID;
        public long CategoryItemID { get { return categoryItemID; } }

        private TextBox childTextBox;
        public TextBox ChildTextBox { get { return childTextBox; } }

        private string originalItemName;
        public string OriginalItemName { get { return originalItemName; } }
        /// <summary>
        /// True only when an original name was given, so an entry made by the new-item constructor,
        /// or a registered entry loaded with an empty name, counts as unregistered.
        /// </summary>
        public bool IsRegisted { get { return originalItemName.Length > 0; } }


        /// <summary>
        /// 文言設定項目ListBoxItem(登録済みの場合)
        /// </summary>
        /// <param name="textBox">文言TextBox</param>
        public CategoryItemListBoxItem(long categoryItemID, TextBox textBox, string originalItemName) {
            this.categoryItemID = categoryItemID;
            this.childTextBox = textBox;
            this.originalItemName = originalItemName;
        }

        /// <summary>
        /// 文言設定項目ListBoxItem(新規項目の場合)
        /// </summary>
        /// <param name="textBox">文言TextBox</param>
        public CategoryItemListBoxItem(TextBox textBox) {
            this.categoryItemID = 0;
            this.childTextBox = textBox;
            this.originalItemName = "";
        }
    }
}
