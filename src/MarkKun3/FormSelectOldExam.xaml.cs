/*
 * Lets the user pick past exams to compare, working on a copy of one test's rows. Load first
 * refreshes the shared list through sgM.resetOldExam, then copies this test's rows into a private
 * table bound to the grid. Return swaps the shared rows for that copy and saves through
 * sgM.saveXml; closing any other way leaves the shared table as resetOldExam left it.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using CommonConfirmerUI;
using Definition;

namespace MarkKun3
{
    /// <summary>
    /// 過去試験設定（帳票出力画面の「過去試験設定」から開く）。
    /// 試験の一覧（subjectGroupMethodsUI.resetOldExam が前の選択を残して作り直す）から、帳票で比べる過去の試験を選ぶ。
    /// 戻るときに選択を subjectGroupMethodsUI のデータ（tableName_oldExam）へ戻して保存する。
    /// </summary>
    public partial class FormSelectOldExam : Window
    {
        private const string tableName = "tableName_oldExam";
        private readonly subjectGroupMethodsUI sgM;
        private readonly DataunitEntity dataUnitEntity;
        private readonly long testId;
        private readonly bool isSelfCheck;
        private DataTable dt;

        public FormSelectOldExam(subjectGroupMethodsUI sgM, DataunitEntity dataUnitEntity, long testId, bool isSelfCheck)
        {
            this.sgM = sgM;
            this.dataUnitEntity = dataUnitEntity;
            this.testId = testId;
            this.isSelfCheck = isSelfCheck;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            sgM.resetOldExam();
            DataRow[] rows = sgM.dataSet.Tables[tableName].Select(sgM.ColumnName_unitIdStr() + " = '" + testId.ToString() + "'");
            // Clone takes only the schema, so choices made in the grid stay in dt until return.
            DataTable m_dt = sgM.dataSet.Tables[tableName].Clone();
            foreach (DataRow row in rows)
            {
                m_dt.ImportRow(row);
            }
            dt = m_dt;
            dgOldExam.ItemsSource = dt.DefaultView;
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // The edit in progress is committed so that the last changed cell reaches dt before
            // the copy replaces the shared rows.
            dgOldExam.CommitEdit(DataGridEditingUnit.Row, true);
            // This test's shared rows are deleted, then the working copy is merged in their place.
            foreach (DataRow row in sgM.dataSet.Tables[tableName].Select(sgM.ColumnName_unitIdStr() + " = '" + testId.ToString() + "'"))
            {
                row.Delete();
            }
            sgM.dataSet.Tables[tableName].Merge(dt);
            sgM.saveXml();
            DialogResult = true;
        }
    }
}
