/*
 * Shows and edits the subject groups of one test, whose id is testId, held in the subject-group
 * table of the data set that sgM owns. Loading and each child dialog rebuild a private working
 * table dt from the shared rows whose unit id equals testId, and the list view shows dt through
 * its default view. Moving rows up or down passes dt to sgM.changeRow. Delete and Return write dt
 * back by marking the test's shared rows deleted, merging dt in and saving XML through sgM. Add
 * and Change open FormRCSubjectGroup modally on the same sgM, then rebuild dt from the shared
 * table, so moves made in dt since the last merge are replaced.
 */
using CommonConfirmerUI;
using Definition;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// FormSubjectGroupSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class FormSubjectGroupSetting : Window
    {
        DataunitEntity dataUnitEntity;
        /// <summary>
        /// Holds the data set with the subject-group and exam-type tables, and does the saving and
        /// row moves.
        /// </summary>
        subjectGroupMethodsUI sgM;
        long testId;
        /// <summary>
        /// Working copy of this test's subject groups. It stays null until Window_Loaded runs, and
        /// every handler that indexes it assumes that has happened.
        /// </summary>
        DataTable dt;
        /// <summary>
        /// Passed unchanged to FormRCSubjectGroup.
        /// </summary>
        bool isSelfCheck;

        /// <summary>
        /// 教科情報リスト初期化
        /// </summary>
        /// <param name="dataUnitEntity"></param>
        /// <param name="sgM"></param>
        /// <param name="testId"></param>
        /// <param name="isSelfCheck"></param>
        public FormSubjectGroupSetting(DataunitEntity dataUnitEntity, subjectGroupMethodsUI sgM, long testId, bool isSelfCheck)
        {
            this.dataUnitEntity = dataUnitEntity;
            this.sgM = sgM;
            this.testId = testId;
            this.isSelfCheck = isSelfCheck;

            // The fields are set before this call, so the Loaded handler can read sgM and testId.
            InitializeComponent();
        }

        /// <summary>
        /// "戻る"ボタンクリックイベント処理
        /// 一覧の教科情報を保存して画面を閉じる。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            string tableName = "tableName_subjectGroup";
            // The filter is built from text, with the id quoted. For testId 12 it reads "<unit id
            // column>= '12'".
            DataRow[] rows = sgM.dataSet.Tables[tableName].Select(sgM.ColumnName_unitIdStr() + "= '" + testId.ToString() + "'");

            foreach (DataRow row in rows)
            {
                // Delete only marks existing rows as Deleted. Rows still in the Added state are
                // removed at once.
                row.Delete();
            }

            // Merging dt after the deletes puts the list's rows in place of the test's old rows
            // before saving.
            sgM.dataSet.Tables[tableName].Merge(dt);
            sgM.saveXml();

            // Clone copies the table's columns and constraints only, with no rows, so dt is filled
            // only by ImportRow.
            DataTable m_dt = sgM.dataSet.Tables[tableName].Clone();

            foreach (DataRow row in rows)
            {
                m_dt.ImportRow(row);
            }

            dt = m_dt;

            update();

            this.Close();
        }

        /// <summary>
        /// "教科追加"ボタンクリックイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddSubject_Click(object sender, RoutedEventArgs e)
        {
            // The add dialog is placed from this window's Top and Left. ShowDialog blocks until it
            // closes.
            FormRCSubjectGroup frcSG = new FormRCSubjectGroup(dataUnitEntity, sgM, testId, this.Top, this.Left, isSelfCheck);
            frcSG.ShowDialog();

            // The dialog writes to sgM's data set, not to dt, so dt is rebuilt here to show its
            // changes.
            DataRow[] rows = sgM.dataSet.Tables["tableName_subjectGroup"].Select(sgM.ColumnName_unitIdStr() + "= '" + testId.ToString() + "'");

            DataTable m_dt = sgM.dataSet.Tables["tableName_subjectGroup"].Clone();

            foreach (DataRow row in rows)
            {
                m_dt.ImportRow(row);
            }

            dt = m_dt;

            update();
        }

        /// <summary>
        /// 画面ロードイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is empty until this first build of dt.
            DataRow[] rows = sgM.dataSet.Tables["tableName_subjectGroup"].Select(sgM.ColumnName_unitIdStr() + "= '" + testId.ToString() + "'");
            
            DataTable m_dt = sgM.dataSet.Tables["tableName_subjectGroup"].Clone();

            foreach (DataRow row in rows)
            {
                m_dt.ImportRow(row);
            }
            dt = m_dt;

            update();
        }

        /// <summary>
        /// "削除"ボタンクリックイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the click does nothing and shows no message.
            if (lviewSubject.SelectedItems.Count != 0)
            {
                // The WinForms box sets Button2, "No", as the default, so pressing Enter does not
                // delete.
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("削除しますか？", "確認",
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Warning,
                System.Windows.Forms.MessageBoxDefaultButton.Button2);

                //何が選択されたか調べる
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    // The list view shows dt.DefaultView, so SelectedIndex is taken
                    // as the index into that view.
                    DataRow selectedRow = dt.DefaultView[lviewSubject.SelectedIndex].Row;
                    // The group id links the selected row to its exam types.
                    string groupId = selectedRow[sgM.ColumnName_subjectGroupIDStr()].ToString();

                    // Exam types matching both this test and the group are removed together with
                    // the group.
                    DataRow[] rows = sgM.dataSet.Tables["tableName_examType"].Select(
                        sgM.ColumnName_unitIdStr() + "= '" + testId.ToString() + "' AND " +
                        sgM.ColumnName_subjectGroupIDStr() + " = '"+ groupId + "'");

                    if (rows.Length != 0)
                    {
                        foreach (DataRow row in rows)
                        {
                            row.Delete();
                        }
                    }
                    // The row is marked deleted in dt and drops out of dt's default view, so the
                    // update below no longer lists it.
                    selectedRow.Delete();

                    string tableName = "tableName_subjectGroup";
                    // This is the same replace-then-merge sequence as Return, so a deletion also
                    // stores any pending reorder.
                    DataRow[] delRows = sgM.dataSet.Tables[tableName].Select(sgM.ColumnName_unitIdStr() + "= '" + testId.ToString() + "'");
                    foreach (DataRow row in delRows)
                    {
                        row.Delete();
                    }

                    sgM.dataSet.Tables[tableName].Merge(dt);

                    update();

                    // Saved at once, so the deletion persists even if the window is later closed
                    // without Return.
                    sgM.saveXml();
                }
            }
        }

        /// <summary>
        /// 「内容変更」ボタンクリックイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnContentChange_Click(object sender, RoutedEventArgs e)
        {
            if (lviewSubject.SelectedItems.Count == 0)
            {
                System.Windows.MessageBox.Show("教科を選択してください。", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string subjectGroupId = "";
            string subjectGroupName = "";
            bool scoreChangeType = false;
            DataRow selectedRow = dt.DefaultView[lviewSubject.SelectedIndex].Row;
            subjectGroupId = selectedRow[sgM.ColumnName_subjectGroupIDStr()].ToString();
            subjectGroupName = selectedRow[sgM.ColumnName_subjectGroupNameStr()].ToString();
            // bool.Parse throws unless the stored text is "True" or "False" (case ignored).
            scoreChangeType = bool.Parse(selectedRow[sgM.ColumnName_scoreChangeTypeStr()].ToString());

            // This constructor overload opens the dialog with the selected group's id, name and
            // flag, for editing.
            FormRCSubjectGroup frcSG = new FormRCSubjectGroup(dataUnitEntity, sgM, testId, subjectGroupId, subjectGroupName, scoreChangeType, this.Top, this.Left, isSelfCheck);
            frcSG.ShowDialog();

            DataRow[] rows = sgM.dataSet.Tables["tableName_subjectGroup"].Select(sgM.ColumnName_unitIdStr() + "= '" + testId.ToString() + "'");

            DataTable m_dt = sgM.dataSet.Tables["tableName_subjectGroup"].Clone();

            foreach (DataRow row in rows)
            {
                m_dt.ImportRow(row);
            }

            dt = m_dt;

            update();
        }

        /// <summary>
        /// 上にくるボタンクリックイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (lviewSubject.SelectedIndex != -1)
            {
                DataRow row = dt.DefaultView[lviewSubject.SelectedIndex].Row;

                // The move works on the working table dt and reaches the saved data only when
                // Delete or Return merge dt back.
                sgM.changeRow(dt, row, "up");

                update();
            }
        }

        /// <summary>
        /// 下に行くボタンクリックイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            if (lviewSubject.SelectedIndex != -1)
            {
                DataRow row = dt.DefaultView[lviewSubject.SelectedIndex].Row;

                sgM.changeRow(dt, row, "down");

                update();
            }
        }

        /// <summary>
        /// リストの中身更新処理
        /// </summary>
        void update()
        {
            // ItemsSource is reassigned each time because dt may be a newly built table rather
            // than the one bound before.
            lviewSubject.DataContext = dt;
            lviewSubject.ItemsSource = dt.DefaultView;
            lviewSubject.UpdateLayout();
        }
    }
}
