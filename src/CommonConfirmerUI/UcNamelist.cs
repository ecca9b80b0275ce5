/*
 * Shows a name list table in a grid and fills caller-supplied text boxes from a double-clicked
 * row. Every rebind builds a fresh DataView over a copy of namelistDt, filtered by the name search
 * text and, unless "show attendees too" is checked, stripped of rows marked as attended. Load
 * binds the grid first, hides the ID, parent ID and attendance columns, and then restores both
 * checkbox states from user config. Each checkbox writes its own state back to user config
 * whenever it changes.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Core;

namespace CommonConfirmerUI
{

    /// <summary>
    /// 名簿入力ユーザコントロール
    /// </summary>
    public partial class UcNamelist : UserControl
    {
        /// <summary>
        /// Source table; rebinding reads it but only ever binds a clone or copy, so grid changes
        /// never reach it.
        /// </summary>
        private System.Data.DataTable namelistDt;
        /// <summary>
        /// Replaced by the constructor argument, which may be null; null disables the double-click
        /// fill.
        /// </summary>
        private List<TextBox> tbxList = new List<TextBox>();

        /// <summary>
        /// Stays false until Load finishes, so text typed before then does not rebind.
        /// </summary>
        private bool isLoaded = false;
        public UcNamelist(System.Data.DataTable dt,
            string settingConnectionString,
            List<TextBox> tbxList = null,
            bool cbxAddNamelistVisible = true
            )
        {
            InitializeComponent();
            namelistDt = dt;
            this.tbxList = tbxList;

            // 出席ステータスを利用するかどうか
            if (ConfigControler.GetAppConfigValue("IsAttendanceStatusSetting", "") == "")
            {
                // The box keeps its designer default of checked, so all rows show, and Load skips
                // restoring it.
                cbkAttendanceStutas.Visible = false;
            }

            if (cbxAddNamelistVisible)
            {
                this.chkAddToNameList.Visible = true;
            }
            else
            {
                this.chkAddToNameList.Visible = false;
                // A hidden box is forced off so checkAddToNameList reports false.
                this.chkAddToNameList.Checked = false;
            }

        }
        /// <summary>
        /// 名簿不一致の場合、追加するチェックボックスの値
        /// </summary>
        public bool checkAddToNameList
        {
            get { return chkAddToNameList.Checked; }
        }

        /// <summary>
        /// 出席ステータスチェックボックスの値
        /// </summary>
        public bool checkAttendanceStatus
        {
            get { return cbkAttendanceStutas.Checked; }
        }

        private void SetDgvDataSource()
        {
            // Starts as an empty copy of the schema, so if no row survives the attendance filter
            // the grid keeps its columns but shows no rows.
            DataTable dt = namelistDt.Clone();
            string filter,filterText;

            // The previous view is disposed before a new one replaces it.
            if (dgvNameList.DataSource != null)
            {
                var srcDv = (DataView)dgvNameList.DataSource;
                srcDv.Dispose();
            }
            filter = "";
            filterText = tbxFilter.Text.Trim();
            if (filterText.Length > 0)
            {
                // Brackets, '*' and '%' are wrapped in brackets and quotes are doubled; for
                // example "a*b" gives [氏名] LIKE '*a[*]b*', a literal-asterisk contains match.
                filter = "[氏名] LIKE '*" + string.Concat(filterText.Select(c => c == '[' || c == ']' || c == '*' || c == '%' ? "[" + c + "]" : c.ToString())).Replace("'", "''") + "*'";
            }

            // チェックボックスの判定
            if (!this.cbkAttendanceStutas.Checked)
            {
                // 出席ステータスが”出席”以外のみ表示する
                var tempDt = from tdt in namelistDt.AsEnumerable()
                             where tdt[Definition.NamelistEntity
                             .GetColumnName_namelist_ATTENDANCE()]
                             .ToString() != Definition.NamelistEntity
                             .GetAttendance_Attend()
                             select tdt;
                // CopyToDataTable needs at least one row, so with none the empty clone is kept.
                if (tempDt.Any())
                {
                    dt = tempDt.CopyToDataTable();
                }
            }
            else
            {
                dt = namelistDt.Copy();
            }
            

            dgvNameList.DataSource = new DataView(dt,
                filter,
                "",
                DataViewRowState.CurrentRows
                );
        }

        private void UcNamelist_Load(object sender, EventArgs e)
        {
            this.SetDgvDataSource();

            // ID, parent ID and attendance columns stay bound but hidden, which also keeps them
            // out of the double-click fill.
            if (dgvNameList.Columns.Contains(
                Definition.NamelistEntity
                .GetColumnName_namelist_NAMELISTID()))
                dgvNameList.Columns[
                    Definition.NamelistEntity
                    .GetColumnName_namelist_NAMELISTID()]
                    .Visible = false;
            if (dgvNameList.Columns.Contains(
                Definition.NamelistEntity
                .GetColumnName_namelist_PARENTID()))
                dgvNameList.Columns[
                    Definition.NamelistEntity
                    .GetColumnName_namelist_PARENTID()]
                    .Visible = false;
            if (
                dgvNameList.Columns.Contains(
                Definition.NamelistEntity
                .GetColumnName_namelist_ATTENDANCE()))
                dgvNameList.Columns[
                    Definition.NamelistEntity
                    .GetColumnName_namelist_ATTENDANCE()]
                    .Visible = false;
            dgvNameList.AutoResizeColumns(
                DataGridViewAutoSizeColumnsMode.AllCells
                );

            // Setting Checked raises CheckedChanged, which saves the value again; for the
            // attendance box it also rebinds the grid. Each stored value must parse as a Boolean.
            if (this.chkAddToNameList.Visible)
            {
                chkAddToNameList.Checked = bool.Parse(
                    ConfigControler.GetUserConfigValue(
                        "IsCheckedAddToNameList", 
                        "false"));
            }
            if (this.cbkAttendanceStutas.Visible)
            {
                cbkAttendanceStutas.Checked = bool.Parse(
                ConfigControler.GetUserConfigValue(
                    "IsCheckedAttendanceIndicate",
                    "false"));
            }
            isLoaded = true;
        }

        private void tbxFilter_TextChanged(object sender, EventArgs e)
        {
            if(isLoaded)
                SetDgvDataSource();
        }

        /// <summary>
        /// ダブルクリックされた行の内容をテキストボックスに設定する処理
        /// </summary>
        private void dgvNameList_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            
            if (tbxList != null)
            {
                // Header clicks arrive with RowIndex -1 and are ignored.
                if (e.RowIndex >= 0)
                {
                    var row = dgvNameList.Rows[e.RowIndex];
                    // i indexes the text boxes and advances only on visible columns; for example,
                    // with visible columns 氏名 and カナ and one box, only 氏名 is copied.
                    var i = 0;

                    // dgvの表示されているセル内容を順番にTestBoxに設置
                    for (var j = 0; j < dgvNameList.Columns.Count; j++)
                    {
                        var col = dgvNameList.Columns[j];
                        if (col.Visible)
                        {
                            tbxList[i].Text = row.Cells[col.Name].Value.ToString();
                            i = i + 1;
                            // Stops once every text box has been filled.
                            if (!(tbxList.Count > i)) break;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// チェックボックスの値を保存
        /// </summary>
        public void SaveToConfigFile()
        {
            // Runs on every change of the box, including the change made while restoring it in
            // Load.
            ConfigControler.SetUserConfigValue("IsCheckedAddToNameList", this.checkAddToNameList.ToString());
        }

        /// <summary>
        /// 名簿を追加チェックボックスのチェンジイベント
        /// </summary>
        private void chkAddToNameList_CheckedChanged(object sender, EventArgs e)
        {
            SaveToConfigFile();
        }

        /// <summary>
        /// チェックボックスの値を保存
        /// </summary>
        public void SaveToConfigFile_Attendance()
        {
            ConfigControler.SetUserConfigValue("IsCheckedAttendanceIndicate", this.checkAttendanceStatus.ToString());
        }

        /// <summary>
        /// 出席ステータスチェックボックスのチェンジイベント
        /// </summary>
        private void cbkAttendanceStutas_CheckedChanged(object sender, EventArgs e)
        {
            SaveToConfigFile_Attendance();
            // Unlike the filter handler, this rebind is not held back until isLoaded is set.
            SetDgvDataSource();
        }
    }
}
