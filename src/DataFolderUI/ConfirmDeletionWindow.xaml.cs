/*
 * Confirmation dialog for a deletion. It lists the data units whose scoring results are already
 * merged and, when present, the ones that are not, then reports the user's choice through
 * DialogResult. The constructor only stores the two tables. Window_Loaded fills listBox1 and
 * listBox2 from each row's DATAUNITNAME and PATH columns. OK sets DialogResult to true and Cancel
 * sets it to false, and both then close the window.
 */
namespace DataFolderUI {
    using Core.Forms;
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary> ConfirmDeletionWindow.xaml の相互作用ロジック </summary>
    public partial class ConfirmDeletionWindow : Window {
        private DataTable testTable;
        private DataTable testTable_NotMerge;

        /// <summary>
        /// testTable is iterated without a null check, so callers must pass a non-null table;
        /// testTable_NotMerge may be null.
        /// </summary>
        public ConfirmDeletionWindow(DataTable testTable, DataTable testTable_NotMerge) {
            this.InitializeComponent();
            this.testTable = testTable;
            this.testTable_NotMerge = testTable_NotMerge;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // 採点結果が既に統合済みの定義体タイトルを表示
            foreach (DataRow r in testTable.Rows) {
                string testTitle = r["DATAUNITNAME"].ToString();
                // Full-width slashes are trimmed from both ends, so "／A／B／" is shown as
                // "Title（A／B）", while a PATH of only slashes becomes empty and the bare title is
                // shown.
                string path = r["PATH"].ToString().Trim('／');
                if (path.Length > 0) {
                    this.listBox1.Items.Add(string.Format("{0}（{1}）", testTitle, path));
                }
                else {
                    this.listBox1.Items.Add(string.Format("{0}", testTitle));

                }
            }

            // 採点結果が統合されていない定義体タイトルを表示
            if (testTable_NotMerge != null && testTable_NotMerge.Rows.Count > 0) {
                foreach (DataRow r in testTable_NotMerge.Rows) {
                    string testTitle = r["DATAUNITNAME"].ToString();
                    string path = r["PATH"].ToString().Trim('／');
                    if (path.Length > 0) {
                        this.listBox2.Items.Add(string.Format("{0}（{1}）", testTitle, path));
                    }
                    else {
                        this.listBox2.Items.Add(string.Format("{0}", testTitle));
                    }
                }
            }
            else {
                // With no unmerged rows, the window is shrunk to 280 and the second label and list
                // are collapsed, so no empty section appears. MinHeight is lowered too, because a
                // larger MinHeight would stop the height from shrinking.
                this.MinHeight = 280;
                this.Height = 280;
                this.Label2.Visibility = Visibility.Collapsed;
                this.listBox2.Visibility = Visibility.Collapsed;
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }
    }
}
