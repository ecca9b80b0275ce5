/*
 * Shows a data unit's read results in a read-only grid, colours each cell by its error state and
 * opens a correction form on double-click. Construction has two steps: the parameterless
 * constructor makes only the controls, then a constructor sets commonConfirmerIF and calls
 * SetGrid. Every handler goes through commonConfirmerIF, so it must be set before SetGrid runs.
 * Cell corrections, the bulk blank check and sheet deletion all end in RefreshErrors, which
 * rebuilds the error table, the count and the colours. The virtual hooks let a derived screen
 * change how cells are corrected and what is saved.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Core;
using Definition;
using static Core.BaseDAO;
using static Definition.Enums;

namespace CommonConfirmerUI
{
    /// <summary>
    /// 確認修正画面。読み取ったデータを一覧に表示し、エラーのセルを色分けして、セルのダブルクリックで修正フォームを開く。
    /// 確定で修正内容をスキャンデータに保存して閉じる（DialogResult.OK）。
    /// </summary>
    public class FormCorrecting : Form
    {
        /// <summary>
        /// Set by the constructors of this class or a derived one. Every grid and button handler
        /// calls into it.
        /// </summary>
        protected CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF;
        protected string currentSaveDirectoryPath;
        /// <summary>
        /// Defaults to normal and is passed on to GetNoMarkImages for the bulk blank check.
        /// </summary>
        protected readSheettype readSheetType = readSheettype.normal;
        /// <summary>
        /// 受験者情報を隠すかどうか（"True"/"False"）と、管理者のライセンス。修正フォームにそのまま渡す。
        /// </summary>
        protected string hiddenExamineeDataStr = "";
        /// <summary>
        /// Handed unchanged to each correction form and to the bulk blank form.
        /// </summary>
        protected Definition.License.License adminLicense = null;

        protected DataGridView dgvScannedData;
        protected TextBox tbxErrorCount;
        protected FlowLayoutPanel pnlTop;
        protected Button btnNextError;
        protected Button btnErrorCount;
        protected Button btnNoMarkError;
        protected Button btnDeleteSheet;
        protected Button btnCommit;
        protected Button btnCancel;
        /// <summary>
        /// The error count window is made on the first click of its button and reused afterwards.
        /// UpdateErrorCount refreshes it while it exists, and it is disposed when this form closes.
        /// </summary>
        protected FormErrorCount formErrorCount;

        /// <summary>
        /// データユニットの読取データの確認修正。normal（データ確認・修正）は受験者のシートを、それ以外（問題設定画面の正答シートの読取後）は
        /// 正答（と配点）のシートを表示する。
        /// </summary>
        public FormCorrecting(long dataunitID, string unitName, string connectionStringScannedData, string connectionStringSheetInfo,
            string connectionStringReadSetting, string customSheetDirectoryPath, string[] sheetTypes, string currentSaveDirectoryPath,
            readSheettype readSheetType, DBType scannedDataDBType, DBType sheetInfoDBType)
            : this()
        {
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;
            this.readSheetType = readSheetType;
            this.Text = "データ確認・修正 - " + unitName;

            // The entities and the confirmer are built in the delegate given to the loading ring,
            // which is shown modally. SetGrid follows ShowDialog and relies on the delegate having
            // set commonConfirmerIF by then.
            using (var r = new FormLoadingRing((sender, e) =>
            {
                var scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connectionStringScannedData, dataunitID, scannedDataDBType);
                var sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connectionStringSheetInfo, customSheetDirectoryPath, sheetTypes, sheetInfoDBType);
                // normal uses the plain confirmer. Any other readSheetType gets the scoring
                // confirmer, which also takes the data unit and readSheetType.
                commonConfirmerIF = readSheetType == readSheettype.normal
                    ? new CommonConfirmerIF.CommonConfirmerIF(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes)
                    : new CommonConfirmerIF.ScoringConfirmerIF(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, dataunitID, readSheetType);
            }))
            {
                r.ShowDialog();
            }
            SetGrid();
        }

        /// <summary>
        /// 画面の部品だけを作る。派生クラスは確認修正インターフェースを作ってからSetGridを呼ぶ。
        /// </summary>
        protected FormCorrecting()
        {
            this.Size = new Size(1000, 700);
            this.StartPosition = FormStartPosition.CenterScreen;

            // Read-only, so values change only through the correction forms. Cell selection gives
            // the CurrentCell that next-error and sheet deletion work from.
            dgvScannedData = new DoubleBufferedDataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
            };
            dgvScannedData.CellFormatting += dgvScannedData_CellFormatting;
            dgvScannedData.CellDoubleClick += dgvScannedData_CellDoubleClick;

            pnlTop = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34, Padding = new Padding(3) };
            pnlTop.Controls.Add(new Label { Text = "エラー件数", AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
            tbxErrorCount = new TextBox { ReadOnly = true, Width = 60, TextAlign = HorizontalAlignment.Right };
            pnlTop.Controls.Add(tbxErrorCount);
            btnNextError = AddButton(pnlTop, "次のエラーへ", btnNextError_Click);
            btnErrorCount = AddButton(pnlTop, "エラー件数一覧", btnErrorCount_Click);
            btnNoMarkError = AddButton(pnlTop, "空欄まとめて確認", btnNoMarkError_Click);
            btnDeleteSheet = AddButton(pnlTop, "シートを削除", btnDeleteSheet_Click);

            // The panel flows right to left, so Cancel, added first, sits at the right edge with
            // 確定 to its left.
            var pnlBottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(3) };
            btnCancel = AddButton(pnlBottom, "キャンセル", btnCancel_Click);
            btnCommit = AddButton(pnlBottom, "確定", btnCommit_Click);

            // The Fill grid is added before the docked panels so that it takes only the space the
            // top and bottom panels leave.
            this.Controls.Add(dgvScannedData);
            this.Controls.Add(pnlTop);
            this.Controls.Add(pnlBottom);
            this.FormClosed += (sender, e) => formErrorCount?.Dispose();
        }

        private static Button AddButton(Control parent, string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Valid only after SetGrid has set a DataTable as the data source.
        /// </summary>
        protected DataTable SourceTable => (DataTable)dgvScannedData.DataSource;

        /// <summary>
        /// 読取データの表を一覧に表示する。表示しない列（ExtendedPropertiesのVisibleが"False"）は隠す。
        /// </summary>
        protected void SetGrid()
        {
            DataTable table = commonConfirmerIF.GetGrid();
            dgvScannedData.DataSource = table;
            foreach (DataColumn column in table.Columns)
            {
                // A column is hidden only when the property is the string "False"; a column
                // without the property stays visible.
                if (column.ExtendedProperties["Visible"] as string == false.ToString() && dgvScannedData.Columns.Contains(column.ColumnName))
                {
                    dgvScannedData.Columns[column.ColumnName].Visible = false;
                }
            }
            UpdateErrorCount();
        }

        protected void UpdateErrorCount()
        {
            tbxErrorCount.Text = commonConfirmerIF.GetTotalErrorCount().ToString();
            // The error count window, if already made, gets a fresh table so its counts follow the
            // grid.
            formErrorCount?.SetDgvDataSource(commonConfirmerIF.GetErrorCountTable());
        }

        protected int GetSheetOrderNumber(int rowIndex)
        {
            // A grid row index is only a display position. The sheet is found through the bound
            // DataRow's sheetOrderNumber, which is what the confirmer keys on.
            var row = ((DataRowView)dgvScannedData.Rows[rowIndex].DataBoundItem).Row;
            return Convert.ToInt32(row["sheetOrderNumber"]);
        }

        private void dgvScannedData_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells come with index -1 and get no error colour.
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            string columnName = dgvScannedData.Columns[e.ColumnIndex].DataPropertyName;
            // Runs on every paint of a cell, so the colour always follows the confirmer's current
            // error table.
            e.CellStyle.BackColor = commonConfirmerIF.GetCellColor(SourceTable, GetSheetOrderNumber(e.RowIndex), columnName);
        }

        private void dgvScannedData_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            // DataPropertyName is the DataTable column the cell is bound to.
            ShowFormCorrectCellValue(GetSheetOrderNumber(e.RowIndex), dgvScannedData.Columns[e.ColumnIndex].DataPropertyName);
        }

        /// <summary>
        /// セルの修正フォームを作る。
        /// </summary>
        protected virtual FormCorrectCellValue CreateFormCorrectCellValue(int sheetOrderNumber, string columnName)
        {
            return new FormCorrectCellValue(dgvScannedData, sheetOrderNumber, columnName, currentSaveDirectoryPath, commonConfirmerIF,
                new SheetSaveDirectoryPathCreatorForScoring(), hiddenExamineeDataStr, adminLicense);
        }

        /// <summary>
        /// 修正フォームでセルを修正し、OKならエラーを数え直して一覧を描き直す。
        /// </summary>
        protected virtual DialogResult ShowFormCorrectCellValue(int sheetOrderNumber, string columnName)
        {
            // The form is disposed whatever the result. On OK the derived hook runs before
            // RefreshErrors, so any row changes it makes, such as names or scores, are counted.
            using (var form = CreateFormCorrectCellValue(sheetOrderNumber, columnName))
            {
                DialogResult result = form.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    OnCellCorrected(form);
                    RefreshErrors();
                }
                return result;
            }
        }

        /// <summary>
        /// 修正フォームがOKで閉じた後の処理（派生クラス用）。
        /// </summary>
        protected virtual void OnCellCorrected(FormCorrectCellValue form)
        {
        }

        protected void RefreshErrors()
        {
            // Order matters: the error table is rebuilt from the current table first, the count
            // then reads it, and Invalidate makes CellFormatting recolour the visible cells.
            commonConfirmerIF.ReCreateMarkErrorTable(SourceTable);
            UpdateErrorCount();
            dgvScannedData.Invalidate();
        }

        /// <summary>
        /// 現在のセルより後ろ（表示順）にある、件数一覧でチェックされた種類の未確認のエラーのセルへ移る。
        /// </summary>
        private void btnNextError_Click(object sender, EventArgs e)
        {
            // Errors come as (sheetOrderNumber, columnName) pairs. Cells are listed in grid row
            // order, and within a row in the order of this list. Errors on hidden or absent
            // columns are dropped, so no hidden cell is chosen.
            var errors = commonConfirmerIF.GetMarkErrors(false, commonConfirmerIF.GetErrorCountTable());
            var cells = dgvScannedData.Rows.Cast<DataGridViewRow>()
                .SelectMany(row => errors.Where(er => er.Item1 == GetSheetOrderNumber(row.Index))
                    .Where(er => dgvScannedData.Columns.Contains(er.Item2) && dgvScannedData.Columns[er.Item2].Visible)
                    .Select(er => row.Cells[er.Item2]))
                .ToList();
            if (cells.Count == 0)
            {
                MessageBox.Show("エラーはありません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Example: with the current cell at row 2, column 5 and error cells (2,3), (2,7),
            // (4,1), the next is (2,7). From (4,1) nothing follows, so (2,3) is chosen again. With
            // no current cell the first one is taken.
            var current = dgvScannedData.CurrentCell;
            // 現在のセルより後ろになければ先頭に戻る
            DataGridViewCell next = current == null ? cells[0] :
                cells.FirstOrDefault(c => c.RowIndex > current.RowIndex || (c.RowIndex == current.RowIndex && c.ColumnIndex > current.ColumnIndex)) ?? cells[0];
            dgvScannedData.CurrentCell = next;
        }

        private void btnErrorCount_Click(object sender, EventArgs e)
        {
            if (formErrorCount == null)
            {
                formErrorCount = new FormErrorCount();
            }
            formErrorCount.SetDgvDataSource(commonConfirmerIF.GetErrorCountTable());
            formErrorCount.Show(this);
        }

        /// <summary>
        /// 空欄エラーの画像をまとめて表示し、確認済みにする。
        /// </summary>
        private void btnNoMarkError_Click(object sender, EventArgs e)
        {
            var panels = commonConfirmerIF.GetNoMarkImages(false, commonConfirmerIF.GetErrorCountTable(), null, readSheetType).ToList();
            if (panels.Count == 0)
            {
                MessageBox.Show("空欄エラーはありません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The cell-correction callback ignores its other arguments and calls
            // ShowFormCorrectCellValue. That way a derived screen's override also handles cells
            // opened from the blank check.
            using (var form = new FormCorrectNoMarkErrror(currentSaveDirectoryPath, commonConfirmerIF, dgvScannedData, 20, panels,
                commonConfirmerIF.GetSheetInfoEntity(),
                (parentForm, sourceGridView, sheetOrderNumber, columnName, saveDirectoryPath, confirmer) => ShowFormCorrectCellValue(sheetOrderNumber, columnName),
                hiddenExamineeDataStr, adminLicense))
            {
                form.ShowDialog(this);
            }
            // Errors are recounted however the form was closed, since cells may have changed in
            // it.
            RefreshErrors();
        }

        /// <summary>
        /// 選択したセルの行のシートを削除する。
        /// </summary>
        private void btnDeleteSheet_Click(object sender, EventArgs e)
        {
            if (dgvScannedData.CurrentCell == null) return;
            // Button2 makes No the default, so pressing Enter does not delete.
            var res = MessageBox.Show("選択した行のシートを削除してもよろしいですか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
            if (res != DialogResult.Yes) return;

            // sheetOrderNumber is read before Delete because a deleted DataRow that was not newly
            // added stays in the table, but its current values can no longer be read.
            var row = ((DataRowView)dgvScannedData.CurrentRow.DataBoundItem).Row;
            commonConfirmerIF.LogicalDelete(Convert.ToInt32(row["sheetOrderNumber"]));
            row.Delete();
            RefreshErrors();
        }

        /// <summary>
        /// 修正内容をスキャンデータに保存する。
        /// </summary>
        protected virtual void SaveCorrection()
        {
            commonConfirmerIF.UpdateScannedData();
        }

        private void btnCommit_Click(object sender, EventArgs e)
        {
            // Saves first; DialogResult OK then tells the caller that the corrections were stored.
            SaveCorrection();
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes without calling SaveCorrection.
            this.DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
