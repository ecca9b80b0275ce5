/*
 * Offers two WinForms helpers: a recursive search that collects the controls of type T under a
 * control, and a removal of the selected rows of a DataGridView.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
namespace Core
{
    public class FormControler
    {
        public static Control[] GetControlFromChildren<T>(Control control)
        {
            // A match returns at once without searching its children, so a matching container
            // hides any matching controls nested inside it.
            if (control is T)
            {
                return new Control[] { control };
            }
            else
            {
                List<Control> result = new List<Control>();
                foreach (Control item in control.Controls)
                {
                    result.AddRange(GetControlFromChildren<T>(item));
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// 刪除選取的DataGridView Row
        /// <br>必須設定 targetDataGridView.SelectionMode為全選</br>
        /// </summary>
        public static void DeleteSelectedDataGridViewRow(ref DataGridView targetDataGridView)
        {
            // Walking from the last row down keeps RemoveAt from shifting the indexes of rows not
            // yet visited; the new-row placeholder is skipped even when selected.
            for (int i = targetDataGridView.RowCount - 1; i >= 0; i--)
            {
                DataGridViewRow row = targetDataGridView.Rows[i];
                if (row.Selected && !row.IsNewRow)
                {
                    targetDataGridView.Rows.RemoveAt(i);
                }
            }
        }

    }
}
