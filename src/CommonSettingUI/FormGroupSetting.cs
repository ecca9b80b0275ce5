using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonSettingIF;
using Core;
using Definition;
using static Definition.Enums;

namespace CommonSettingUI
{
    /// <summary>
    /// 群の設定（マーク形式エラー設定の「詳細」）
    /// シート種別・群名・ページを選び、群に属する選択欄・桁とマークの使用有無（解答の群は列名も）を
    /// GroupSettingIF を通して読み取りデータ（ScannedDataEntity）に反映する。
    /// </summary>
    public partial class FormGroupSetting : Form
    {
        /// <summary>
        /// 番号として扱う群の種別
        /// </summary>
        private const MarkGroupType numberGroupTypes = MarkGroupType.number | MarkGroupType.gradeClassNumber | MarkGroupType.notKeyNumber | MarkGroupType.schoolCode;

        private ScannedDataEntity scannedDataEntity;
        private SheetInfoEntity sheetInfoEntity;

        /// <summary>
        /// 選択中のシート種別の群（群名→解答の群か）
        /// </summary>
        private Dictionary<string, bool> markGroups = new Dictionary<string, bool>();

        /// <summary>
        /// 選択中の群を含むページ
        /// </summary>
        private DataRow[] scannedDataPages = new DataRow[0];

        /// <summary>
        /// 表示中の群の表（反映するまで読み取りデータは変わらない）
        /// </summary>
        private DataTable groupTable;
        private DataRow groupTablePage;
        private string groupTableMarkGroupName;
        private bool groupTableIsAnswer;

        /// <summary>
        /// 群の設定フォームのインスタンスを初期化します。
        /// </summary>
        /// <param name="scannedDataEntity">読み取りデータ（設定はここに反映する）</param>
        /// <param name="sheetInfoEntity">帳票情報</param>
        /// <param name="markErrorSettingEntity">マーク形式エラー設定（群の設定では変えない）</param>
        public FormGroupSetting(ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, MarkErrorSettingEntity markErrorSettingEntity)
        {
            InitializeComponent();
            this.scannedDataEntity = scannedDataEntity;
            this.sheetInfoEntity = sheetInfoEntity;

            // Null sheet types are dropped. Selecting index 0 raises
            // cmbSheetType_SelectedIndexChanged, which fills the group list, which fills the page
            // list, which loads the grid. With no sheet type nothing is selected and groupTable
            // stays null.
            cmbSheetType.Items.AddRange(scannedDataEntity.GetSheetTypes().Where(sheetType => sheetType != null).ToArray());
            if (cmbSheetType.Items.Count > 0)
            {
                cmbSheetType.SelectedIndex = 0;
            }
        }

        private void cmbSheetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // 解答の群と番号の群だけを選べる。
            markGroups.Clear();
            foreach (var markGroup in scannedDataEntity.GetMarkGroups(cmbSheetType.SelectedItem.ToString()))
            {
                // Groups with no name are skipped, and a repeated name keeps the type seen first,
                // because Add would throw on a duplicate key.
                if (string.IsNullOrEmpty(markGroup.Item1) || markGroups.ContainsKey(markGroup.Item1))
                {
                    continue;
                }
                // Answer is tested first, so a group whose type carries both the answer flag and a
                // number flag is treated as an answer group. Groups of any other type are left
                // out.
                if ((markGroup.Item2 & MarkGroupType.answer) == MarkGroupType.answer)
                {
                    markGroups.Add(markGroup.Item1, true);
                }
                else if ((markGroup.Item2 & numberGroupTypes) != 0)
                {
                    markGroups.Add(markGroup.Item1, false);
                }
            }

            cmbMarkGroup.Items.Clear();
            cmbMarkGroup.Items.AddRange(markGroups.Keys.ToArray());
            if (cmbMarkGroup.Items.Count > 0)
            {
                cmbMarkGroup.SelectedIndex = 0;
            }
            else
            {
                // With no group the selection event does not fire, so pages and grid are cleared
                // here. Otherwise the table of the previous sheet type would stay on screen and
                // Apply would still write it.
                SetPages(new DataRow[0]);
            }
        }

        private void cmbMarkGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetPages(GroupSettingIF.GetScannedDataPages(cmbMarkGroup.SelectedItem.ToString(), cmbSheetType.SelectedItem.ToString(), scannedDataEntity));
        }

        private void SetPages(DataRow[] pages)
        {
            scannedDataPages = pages;
            cmbPage.Items.Clear();
            // The list index matches the index into scannedDataPages, which
            // cmbPage_SelectedIndexChanged relies on. Page 3 shows as "3ページ".
            cmbPage.Items.AddRange(pages.Select(page => page.Field<object>("pageNumber") + "ページ").ToArray());
            if (cmbPage.Items.Count > 0)
            {
                cmbPage.SelectedIndex = 0;
            }
            else
            {
                // A null table makes ApplyGroupTable return true without writing anything.
                groupTable = null;
                dgvGroup.DataSource = null;
            }
        }

        /// <summary>
        /// 選んだページの群の表を表示する（反映していない変更は捨てる）
        /// </summary>
        private void cmbPage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Page, group name and answer flag are captured here because ApplyGroupTable writes
            // with these, not with the current combo selections.
            groupTablePage = scannedDataPages[cmbPage.SelectedIndex];
            groupTableMarkGroupName = cmbMarkGroup.SelectedItem.ToString();
            groupTableIsAnswer = markGroups[groupTableMarkGroupName];
            if (groupTableIsAnswer)
            {
                groupTable = GroupSettingIF.GetAnswerColumnIsUsedTable(groupTablePage, groupTableMarkGroupName, scannedDataEntity, sheetInfoEntity);
            }
            else
            {
                groupTable = GroupSettingIF.GetNumberColumnIsUsedTable(groupTablePage, groupTableMarkGroupName, scannedDataEntity, sheetInfoEntity);
            }
            dgvGroup.DataSource = groupTable;

            // 手書き数字の群はマークごとの使用有無を持たないので、桁の使用有無だけを見せる。
            bool isDigitalMark = !groupTableIsAnswer && GroupSettingIF.GetIsDigitalMarkFromMarkGroupName(groupTablePage, groupTableMarkGroupName, scannedDataEntity, sheetInfoEntity);
            foreach (DataGridViewColumn column in dgvGroup.Columns)
            {
                // Grid columns with no matching table column keep their default header and state.
                var dataColumn = groupTable.Columns[column.DataPropertyName];
                if (dataColumn == null)
                {
                    continue;
                }
                column.HeaderText = dataColumn.ColumnName == "markCategoryName" ? "選択欄" : dataColumn.Caption;
                // 解答の群は列名（群の名前）を変えられる。
                column.ReadOnly = dataColumn.ColumnName == "markCategoryName" || dataColumn.ColumnName == "digit"
                    || (dataColumn.ColumnName == "columnName" && !groupTableIsAnswer);
                // Hidden columns stay in groupTable and are passed to the setter with the rest of
                // the table.
                if (isDigitalMark && dataColumn.DataType == typeof(bool) && dataColumn.ColumnName != "areaIsUsed")
                {
                    column.Visible = false;
                }
            }
        }

        /// <summary>
        /// 表示中の群の表を読み取りデータに反映する
        /// </summary>
        /// <returns>反映したか</returns>
        private bool ApplyGroupTable()
        {
            if (groupTable == null)
            {
                return true;
            }
            // Commits the cell being edited so its value is in groupTable before the check and the
            // write.
            dgvGroup.EndEdit();

            // 解答の群は列名のある行から始まり、列名のない行は前の群に続く。
            if (groupTableIsAnswer && groupTable.Rows.Count > 0
                && string.IsNullOrWhiteSpace(groupTable.Rows[0].Field<string>("columnName")))
            {
                MessageBox.Show("先頭の選択欄の列名を入力してください。"
                                , ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Asterisk);
                // Nothing is written, and OK then leaves the dialog open.
                return false;
            }

            if (groupTableIsAnswer)
            {
                GroupSettingIF.SetAnswerValueControlToEntity(ref scannedDataEntity, groupTable, groupTablePage, sheetInfoEntity, groupTableMarkGroupName);
            }
            else
            {
                GroupSettingIF.SetNumberValueControlToEntity(ref scannedDataEntity, groupTable, groupTablePage, sheetInfoEntity, groupTableMarkGroupName);
            }
            return true;
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // The result is not needed here: on failure the message has already been shown and the
            // dialog stays open.
            ApplyGroupTable();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (ApplyGroupTable())
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only edits not yet applied are dropped. Tables applied earlier with the apply button
            // stay in the entity.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
