/*
 * Edits the output-pattern rows of one test on a private copy and leaves the shared DataSet alone
 * until the user returns. On load, the rows whose unit id matches testId are copied into a
 * separate DataTable that the grid shows. The up and down buttons reorder that copy through
 * sgM.changeRow, and reset calls sgM.resetOutPutDt and copies the rows again. Return replaces this
 * test's shared rows with the copy and saves through sgM.saveXml, so closing any other way drops
 * reorders and renamed groups.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using CommonConfirmerUI;
using Definition;

namespace MarkKun3
{
    /// <summary>
    /// 出力パターン設定（帳票出力画面の「出力パターン設定」から開く）。
    /// テストの教科と受験型の並び（出力する順）と、まとめて出すグループの名前を変える。
    /// 一覧はこのテストの行の作業用の写しで、戻るときに subjectGroupMethodsUI のデータ（tableName_outPutPattern）へ戻して保存する。
    /// </summary>
    public partial class FormPrintPatternSetting : Window
    {
        private const string tableName = "tableName_outPutPattern";
        private readonly DataunitEntity dataUnitEntity;
        private readonly subjectGroupMethodsUI sgM;
        private readonly long testId;
        private readonly bool isSelfCheck;
        /// <summary>
        /// Working copy of this test's rows; the grid binds to its DefaultView.
        /// </summary>
        private DataTable dt;

        public FormPrintPatternSetting(DataunitEntity dataUnitEntity, subjectGroupMethodsUI sgM, long testId, bool isSelfCheck)
        {
            this.dataUnitEntity = dataUnitEntity;
            this.sgM = sgM;
            this.testId = testId;
            this.isSelfCheck = isSelfCheck;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the shared table has no row for this test yet, resetOutPutDt is called first so
            // that load has rows to copy. The filter compares the unit-id column with the test id
            // as text, e.g. testId 15 gives "<column>= '15'".
            if (sgM.dataSet.Tables[tableName].Select(sgM.ColumnName_unitIdStr() + "= '" + testId.ToString() + "'").Length == 0)
            {
                sgM.resetOutPutDt();
            }
            load();
        }

        /// <summary>共有のデータからこのテストの行を作業用に写す</summary>
        private void load()
        {
            DataRow[] rows = sgM.dataSet.Tables[tableName].Select(sgM.ColumnName_unitIdStr() + "= '" + testId.ToString() + "'");
            // Clone copies only the schema, and ImportRow copies each row's values, so edits in
            // the grid stay in dt.
            DataTable m_dt = sgM.dataSet.Tables[tableName].Clone();
            foreach (DataRow row in rows)
            {
                m_dt.ImportRow(row);
            }
            dt = m_dt;
            update();
        }

        private void update()
        {
            dgPattern.ItemsSource = dt.DefaultView;
        }

        /// <summary>見出しと点数の列だけを見せ、グループ名だけを変えられるようにする</summary>
        private void dgPattern_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            string name = e.PropertyName;
            // The three id columns are not generated at all; of the remaining columns, only the
            // group column can be edited.
            if (name == sgM.ColumnName_unitIdStr() || name == sgM.ColumnName_testIDStr() || name == sgM.ColumnName_examTypeIdStr())
            {
                e.Cancel = true;
                return;
            }
            e.Column.IsReadOnly = name != sgM.ColumnName_groupStr();
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            move("up");
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            move("down");
        }

        private void move(string direction)
        {
            // With no row selected nothing moves.
            int index = dgPattern.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            // A pending cell edit is committed first, so a group name being typed reaches dt
            // before the rows change order.
            dgPattern.CommitEdit(DataGridEditingUnit.Row, true);
            sgM.changeRow(dt, dt.Rows[index], direction);
            update();
            // The selection follows the moved row and is clamped: "up" on the first row stays at
            // 0, and with 5 rows "down" from index 4 stays at 4.
            dgPattern.SelectedIndex = direction == "up" ? System.Math.Max(0, index - 1) : System.Math.Min(dt.Rows.Count - 1, index + 1);
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the shared rows and copies them again, which drops any unsaved change in
            // the working copy.
            sgM.resetOutPutDt();
            load();
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            dgPattern.CommitEdit(DataGridEditingUnit.Row, true);
            // このテストの行を消してから作業用の行（並びと名前を変えたもの）を戻す
            foreach (DataRow row in sgM.dataSet.Tables[tableName].Select(sgM.ColumnName_unitIdStr() + "= '" + testId.ToString() + "'"))
            {
                // Every shared row of this test is deleted before the merge, so afterwards the
                // test's rows come from the working copy alone.
                row.Delete();
            }
            sgM.dataSet.Tables[tableName].Merge(dt);
            sgM.saveXml();
            // A true DialogResult closes the window and tells the caller the pattern was saved.
            DialogResult = true;
        }
    }
}
