/*
 * Shows the scorer rows in a list with the first one preselected. On OK or double-click, it
 * returns the selected row once that scorer's password, if there is one, has been entered.
 */
using System.Data;
using System.Windows;

namespace DigiRakuUI
{
    /// <summary>
    /// 採点者の一覧（UserInfoBL.GetScorerInfo: SCORERINFOID, PASSWORD, DATAFOLDERUSERNAME）から採点者を選ぶ。パスワードのある採点者はその入力で選べる。
    /// OKで選んだ行が selectedRow に入る。
    /// </summary>
    public partial class WindowSelectScorer : Window
    {
        public DataRow selectedRow { get; private set; }

        public WindowSelectScorer(string connectionString, DataTable scorerInfoDt)
        {
            InitializeComponent();
            lbxScorer.ItemsSource = scorerInfoDt.DefaultView;
            if (scorerInfoDt.Rows.Count > 0)
            {
                lbxScorer.SelectedIndex = 0;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            select();
        }

        private void lbxScorer_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            select();
        }

        private void select()
        {
            DataRowView row = lbxScorer.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }
            // No password is asked when the table has no PASSWORD column or the value is empty; a
            // DBNull value also gives an empty string.
            string password = row.Row.Table.Columns.Contains("PASSWORD") ? row["PASSWORD"].ToString() : "";
            if (!string.IsNullOrEmpty(password) && Core.WindowInputPassword.ShowDialog(this, password) != true)
            {
                return;
            }
            // Reached only after any password check succeeds; a cancelled prompt leaves
            // selectedRow unchanged and the window open.
            selectedRow = row.Row;
            DialogResult = true;
        }
    }
}
