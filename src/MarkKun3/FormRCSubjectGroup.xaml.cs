/*
 * Makes or changes a subject group from the checked subjects of one test and writes it into sgM's
 * dataset. Load lists the test's subjects from tableName_exam, or from the self-check or normal
 * subject table when none are stored there. It also pre-checks each subject whose id appears in
 * the comma-separated group id. OK validates the name, the selection and duplicates, then calls
 * sgM.addGroup. When an existing group is changed, its old rows are deleted first, and the
 * exam-type rows that point at the old id are moved to the new group before saving.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using CommonConfirmerUI;
using Core;
using Definition;

namespace MarkKun3
{
    /// <summary>
    /// 教科グループの登録・変更（FormSubjectGroupSetting から開く）。
    /// テストの教科から選んだものをグループにし、subjectGroupMethodsUI のデータ（tableName_subjectGroup）に書いて保存する。
    /// 変更のときは元の行を置き換え、そのグループを使う受験型の行も新しいグループに付け替える。
    /// </summary>
    public partial class FormRCSubjectGroup : Window
    {
        /// <summary>教科の一覧の1行</summary>
        public class SubjectItem : INotifyPropertyChanged
        {
            /// <summary>
            /// Backing field for IsChecked; the setter raises PropertyChanged on every assignment,
            /// even when the value does not change.
            /// </summary>
            private bool isChecked;
            public string Name { get; set; }
            public bool IsChecked
            {
                get { return isChecked; }
                set { isChecked = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked))); }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        private readonly DataunitEntity dataUnitEntity;
        private readonly subjectGroupMethodsUI sgM;
        private readonly long testId;
        private readonly bool isSelfCheck;
        /// <summary>
        /// Comma-separated subject ids of the group being changed; it is null when registering, and
        /// isChange is derived from that.
        /// </summary>
        private readonly string subjectGroupId;
        private readonly string subjectGroupName;
        /// <summary>
        /// True only when an existing group id was given; it switches the button caption, the
        /// duplicate check and the replacement of old rows.
        /// </summary>
        private readonly bool isChange;
        private List<SubjectItem> subjectItems;

        /// <summary>登録</summary>
        public FormRCSubjectGroup(DataunitEntity dataUnitEntity, subjectGroupMethodsUI sgM, long testId, double top, double left, bool isSelfCheck)
            : this(dataUnitEntity, sgM, testId, null, "", false, top, left, isSelfCheck)
        {
        }

        /// <summary>変更</summary>
        public FormRCSubjectGroup(DataunitEntity dataUnitEntity, subjectGroupMethodsUI sgM, long testId, string subjectGroupId, string subjectGroupName, bool scoreChangeType, double top, double left, bool isSelfCheck)
        {
            InitializeComponent();
            this.dataUnitEntity = dataUnitEntity;
            this.sgM = sgM;
            this.testId = testId;
            this.isSelfCheck = isSelfCheck;
            this.subjectGroupId = subjectGroupId;
            this.subjectGroupName = subjectGroupName;
            this.isChange = subjectGroupId != null;
            // 呼び出し元の画面の少し右下に開く
            this.Top = top + 30;
            this.Left = left + 30;
            this.tbxGroupName.Text = subjectGroupName;
            // Restores the stored score-change setting of the group; registering passes false.
            this.cbxScoreChangeType.IsChecked = scoreChangeType;
            this.btnOK.Content = isChange ? "変更" : "登録";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Subjects stored in tableName_exam for this test are used first; only when there are
            // none is a subject table loaded, choosing the self-check variant by isSelfCheck.
            DataRow[] subjectRows = sgM.dataSet.Tables["tableName_exam"].Select(sgM.ColumnName_unitIdStr() + " = '" + testId.ToString() + "'");
            if (subjectRows.Length == 0)
            {
                DataTable subjectDt = isSelfCheck ? sgM.getSelfCheckKamokuDt(testId, null) : sgM.getKamokudt(testId, null);
                subjectRows = subjectDt.Select();
            }
            // Each subject whose id is in the split set starts checked, e.g. "3,7" checks the
            // subjects with ids 3 and 7; a null id is turned into an empty text before splitting.
            HashSet<string> groupIds = new HashSet<string>((subjectGroupId ?? "").Split(','));
            subjectItems = subjectRows.Select(r => new SubjectItem
            {
                Name = r[sgM.ColumnName_examNameStr()].ToString(),
                IsChecked = groupIds.Contains(r[sgM.ColumnName_idStr()].ToString()),
            }).ToList();
            lbxSubject.ItemsSource = subjectItems;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string title = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            // The name is trimmed, so a name made only of spaces is rejected like an empty one.
            string groupName = tbxGroupName.Text.Trim();
            if (groupName.Length == 0)
            {
                MessageBox.Show(this, "教科グループ名を入力してください。", title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Subject names, not ids, are passed on to addGroup.
            List<string> subjects = subjectItems.Where(s => s.IsChecked).Select(s => s.Name).ToList();
            if (subjects.Count == 0)
            {
                MessageBox.Show(this, "教科を選択してください。", title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The duplicate check runs when registering or when the name changed; keeping the same
            // name while changing skips it, so the group is not compared with itself. Renaming
            // "Science" to "Sci" is checked, "Science" to "Science" is not.
            if ((!isChange || groupName != subjectGroupName) && sgM.checkDuplicationGroupName(testId, subjectGroupId, groupName))
            {
                MessageBox.Show(this, "同じ名前の教科グループがあります。", title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            DataTable groupDt = sgM.dataSet.Tables["tableName_subjectGroup"];
            // Old rows are deleted only after every check has passed, so rejected input leaves the
            // table unchanged.
            if (isChange)
            {
                foreach (DataRow row in groupDt.Select(sgM.ColumnName_unitIdStr() + " = '" + testId.ToString() + "' AND " + sgM.ColumnName_subjectGroupIDStr() + " = '" + subjectGroupId + "'"))
                {
                    row.Delete();
                }
            }
            // The check box is stored as the text "True" or "False"; an indeterminate state counts
            // as false.
            string scoreChangeType = (cbxScoreChangeType.IsChecked == true).ToString();
            sgM.addGroup(testId, subjects, groupName, scoreChangeType);

            if (isChange)
            {
                // 受験型の行を新しいグループ（IDと名前）に付け替える
                DataRow added = groupDt.Select(sgM.ColumnName_unitIdStr() + " = '" + testId.ToString() + "'").Last();
                // Each exam-type row of this test that pointed at the old group id gets the new id
                // and the new name, so those rows keep their group after the change.
                foreach (DataRow examTypeRow in sgM.dataSet.Tables["tableName_examType"].Select(sgM.ColumnName_unitIdStr() + " = '" + testId.ToString() + "' AND " + sgM.ColumnName_subjectGroupIDStr() + " = '" + subjectGroupId + "'"))
                {
                    examTypeRow[sgM.ColumnName_subjectGroupIDStr()] = added[sgM.ColumnName_subjectGroupIDStr()];
                    examTypeRow[sgM.ColumnName_subjectGroupNameStr()] = groupName;
                }
                sgM.saveXml();
            }
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes with false and writes nothing.
            DialogResult = false;
        }
    }
}
