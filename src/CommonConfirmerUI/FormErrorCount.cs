/*
 * Shows error types with counts and a checkbox per row, bound to the DataTable passed to
 * SetDgvDataSource; a user close only hides the window, so it can be shown again.
 */
using System.Windows.Forms;

namespace CommonConfirmerUI {
    public partial class FormErrorCount: Form {
        public FormErrorCount() {
            InitializeComponent();
        }

        public void SetDgvDataSource(System.Data.DataTable dgvDataSource) {
            DgvErrorPattern.DataSource = dgvDataSource;
        }

        private void FormErrorCount_FormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
