/*
 * Lists the data folder's scorers once and marks each one whose ID appears among the pre-assigned
 * scorer rows for the parent data unit. Double-click or the assign button opens the assignment
 * dialog for the selected scorer. The pre-assigned rows are read again on every refresh and again
 * before each dialog, so both the marks and the dialog use the stored rows as they are at that
 * moment. When the dialog returns true, the list is rebuilt.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using CommonXDAO;
using Definition;
using Definition.QuestionSetting;
using DigiRakuIF;

namespace DigiRakuUI
{
    /// <summary>
    /// 採点者の事前割り当て画面（答案を読み取る前）。データフォルダの採点者を一覧し、選んだ採点者の設問・答案範囲を
    /// 採点者割り当て画面（WindowSetScorerAssign）で登録する。登録は PRESCORER に入り、読み取り後に採点者設定へ反映される。
    /// </summary>
    public partial class WindowPreSetScorer : Window
    {
        private readonly QuestionSettingEntity questionSettingEntity;
        /// <summary>
        /// Indexes in this list match the list box indexes, because showScorers builds the items
        /// from it in the same order; assign relies on that when it maps SelectedIndex back to a
        /// scorer.
        /// </summary>
        private readonly List<ScorerData> scorerList;

        public WindowPreSetScorer(QuestionSettingEntity questionSettingEntity)
        {
            InitializeComponent();
            this.questionSettingEntity = questionSettingEntity;
            scorerList = new ScorerIF(questionSettingEntity.ConnectionString, questionSettingEntity.ParentID).GetListBoxItem();
            showScorers();
        }

        /// <summary>
        /// 採点者名の後ろに、割り当て済みかどうかを付けて並べる
        /// </summary>
        private void showScorers()
        {
            DataTable preScorerTable = getPreScorerTable();
            // The index is saved before ItemsSource is replaced, so the same position can be
            // selected again once the list is rebuilt.
            int selectedIndex = lbxScorer.SelectedIndex;
            lbxScorer.ItemsSource = scorerList.Select(s => s.UserName +
                (preScorerTable.AsEnumerable().Any(r => r[ScorerEntity.columnName_SCORERID].ToString() == s.DataFolderUserID.ToString()) ? "（割り当て済み）" : "")).ToList();
            // On the first call nothing is selected (-1), so the first scorer is chosen if there
            // is one. Later calls keep the earlier index, so an index of 2 stays 2.
            lbxScorer.SelectedIndex = selectedIndex < 0 && scorerList.Count > 0 ? 0 : selectedIndex;
        }

        private DataTable getPreScorerTable()
        {
            using (ScorerDAO dao = new ScorerDAO(questionSettingEntity.ConnectionString))
            {
                return dao.GetPreScorerTable(questionSettingEntity.ParentID.ToString());
            }
        }

        private void btnAssign_Click(object sender, RoutedEventArgs e)
        {
            assign();
        }

        private void lbxScorer_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            assign();
        }

        private void assign()
        {
            // With no selection, no dialog is opened.
            if (lbxScorer.SelectedIndex < 0)
            {
                return;
            }
            ScorerData scorer = scorerList[lbxScorer.SelectedIndex];
            // Passes the pre-assigned rows as read at this moment, not the table used for the list
            // marks.
            WindowSetScorerAssign window = new WindowSetScorerAssign(questionSettingEntity, questionSettingEntity.ParentID, scorer.DataFolderUserID, scorer.UserName, getPreScorerTable());
            window.Owner = this;
            if (window.ShowDialog() == true)
            {
                showScorers();
            }
        }
    }
}
