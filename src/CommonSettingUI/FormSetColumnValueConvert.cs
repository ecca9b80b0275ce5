/*
 * Lets the user keep a list of conversion patterns and a list of settings that apply one pattern
 * to a character range of a chosen column, and saves both as XML files under a given directory.
 * The constructor binds both grids and reads the total length, and Load then rebinds each grid to
 * the saved file if there is one, or to an empty table with the same column names. The pattern
 * grid holds one summary row per pattern, while columnValueDictionaryDataSet holds each pattern's
 * before/after table; the edit and delete handlers find that table by the pattern name. OK writes
 * three tables and a mapping table built from them, then closes with DialogResult.OK; Cancel
 * closes without writing anything.
 */
using CommonSettingIF;
using Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CommonSettingUI
{
    public partial class FormSetColumnValueConvert : Form
    {
        /// <summary>
        /// 列値辞書dataset
        /// </summary>
        private const string columnValueDictionaryFileName = "ColumnValueDictionary.sssetting";

        /// <summary>
        /// 列値辞書dataset
        /// </summary>
        private const string columnValueDictionaryValueFileName = "ColumnValueDictionaryValue.sssetting";

        /// <summary>
        /// 変換設定ファイル保存先
        /// </summary>
        private const string convertSettingFileName = "ConvertSetting.sssetting";

        /// <summary>
        /// 変換対象と変換後文字列マッピングファイル
        /// </summary>
        private const string mappingFileName = "StringComvertMapping.sssetting";

        /// <summary>
        /// Directory where all four setting files are read in Load and written in btnSave_Click.
        /// </summary>
        private string currentSaveDirectoryPath;
        /// <summary>
        /// Holds one DataTable of beforeValue/afterValue pairs per pattern. Load fills it from the
        /// saved file, or starts it empty, and save writes it out whole.
        /// </summary>
        private DataSet columnValueDictionaryDataSet;

        /// <summary>
        /// 読込列の合計桁数
        /// </summary>
        private int categoryLength;

        /// <summary>
        /// 読込対象列名リスト
        /// </summary>
        private string[] columnNames;

        /// <summary>
        /// columnNames fills the target-column dropdown in Load, and currentSaveDirectoryPath
        /// decides which files are read and written.
        /// </summary>
        public FormSetColumnValueConvert(string currentSaveDirectoryPath, string[] columnNames)
        {
            InitializeComponent();

            //列名を取得して変換テーブルを作成
            var converter = new ColumnValueConvertIF();
            // Load replaces both of these DataSource values in every branch, so they only last
            // until the form loads.
            dgvConvertSetting.DataSource = converter.GetColumnValueConvertTable();
            dgvDictionary.DataSource = converter.GetDictionaryTable();
            // Load uses this as nudStartIndex.Maximum, which replaces the designer's limit of 99.
            categoryLength = converter.GetCategoryLength();

            //保存先の保持
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;

            //対象欄
            this.columnNames = columnNames;
        }

        #region *Events*

        /// <summary>
        /// The dropdown is filled first, so SetBtnAddSettingEnable at the end sees the selection
        /// state.
        /// </summary>
        private void FormSetColumnValueConvert_Load(object sender, EventArgs e)
        {
            //対象欄ラベルプルダウン
            SetDropDownList(this.columnNames);

            //開始桁のスピン番号上限
            nudStartIndex.Maximum = categoryLength;

            //前回設定があれば、読み出す
            var fileDictionary = Path.Combine(currentSaveDirectoryPath, columnValueDictionaryFileName);
            if (File.Exists(fileDictionary))
            {
                // A table read from the saved file is bound as is. Its column names must match the
                // DataPropertyName values and the cell lookups that the handlers use.
                dgvDictionary.DataSource = Core.XControler.XMLToDataTable(fileDictionary);
            }
            else
            {

                //前回設定がなければ、作成
                var tableConvertSetting = new DataTable();
                // These column names match the DataPropertyName of the designer columns. The Int32
                // type of beforeValueLength is what lets the edit and add handlers cast that cell
                // straight to int.
                tableConvertSetting.TableName = "ColumnValueDictionary";//tableName
                tableConvertSetting.Columns.Add("dictionaryName", typeof(System.String));//ディクショナリの名前
                tableConvertSetting.Columns.Add("beforeValueLength", typeof(System.Int32));//ディクショナリの変換元対象文字列の長さ
                tableConvertSetting.Columns.Add("contents", typeof(System.String));//ディクショナリの内容
                dgvDictionary.DataSource = tableConvertSetting;
            }

            //辞書の実体の読出
            var fileDictionaryValue = Path.Combine(currentSaveDirectoryPath, columnValueDictionaryValueFileName);
            if (File.Exists(fileDictionaryValue))
            {
                // The whole DataSet is loaded, so every saved pattern table is available to edit
                // by name.
                columnValueDictionaryDataSet = Core.XControler.XMLToDataSet(fileDictionaryValue);
            }
            else
            {
                columnValueDictionaryDataSet = new DataSet();
            }

            //前回設定があれば、読み出す
            var fileConvertSetting = Path.Combine(currentSaveDirectoryPath, convertSettingFileName);
            if (File.Exists(fileConvertSetting))
            {
                dgvConvertSetting.DataSource = Core.XControler.XMLToDataTable(fileConvertSetting);
            }
            else
            {
                //前回設定がなければ、作成
                var tableConvertSetting = new DataTable();
                // Each row ties a column and a start-to-end position range to the pattern named in
                // dictionaryName.
                tableConvertSetting.TableName = "ConvertSetting";//テーブル名：本ダイアログで作成(Dictionaryの数だけできる)
                tableConvertSetting.Columns.Add("columnName", typeof(System.String));//変換作業対象列名
                tableConvertSetting.Columns.Add("start", typeof(System.Int32));//変換作業対象開始位置
                tableConvertSetting.Columns.Add("end", typeof(System.Int32));//変換作業対象終了位置
                tableConvertSetting.Columns.Add("dictionaryName", typeof(System.String));//変換使用Dictionary名
                dgvConvertSetting.DataSource = tableConvertSetting;
            }

            // With an empty columnNames array nothing is selected, so adding a setting starts out
            // disabled.
            SetBtnAddSettingEnable();

        }


        private void SetDropDownList(string[] columnNames)
        {
            // If any items exist, the first one is selected, which raises SelectedIndexChanged and
            // so updates the add button.
            this.ddlColumnName.Items.AddRange(columnNames);
            if (ddlColumnName.Items.Count > 0)
            {
                ddlColumnName.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Opens the dialog with a length of 1 and an empty beforeValue/afterValue table. All
        /// existing pattern names are passed to the dialog as well.
        /// </summary>
        private void btnCreateDictionary_Click(object sender, EventArgs e)
        {
            //編集画面の初期呼出窓値
            var columnLength = 1;//変換前文字列の長さ
            var convertedDictionaryItems = new DataTable();
            convertedDictionaryItems.Columns.Add("beforeValue", typeof(System.String));
            convertedDictionaryItems.Columns.Add("afterValue", typeof(System.String));

            // 全辞書名
            var dictionaryNames = ((DataTable)dgvDictionary.DataSource).AsEnumerable().Select(row => row.Field<string>("dictionaryName"));

            
            var f = new FormSetColumnValueDictionary(dictionaryNames, columnLength, convertedDictionaryItems);
            // If the dialog is cancelled, neither the DataSet nor the grid changes.
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                convertedDictionaryItems = f.GetResultTable();

                //Datasetに保存
                this.columnValueDictionaryDataSet.Tables.Add(convertedDictionaryItems);

                //DGVに結果を保存
                var table = (DataTable)dgvDictionary.DataSource;//Table参照
                // The summary row is built from the public fields of the dialog, next to the table
                // added to the DataSet.
                var newRow = table.NewRow();
                newRow["dictionaryName"] = f.patternName;
                newRow["beforeValueLength"] = f.beforeValueLength;
                newRow["contents"] = f.contents;//DGVの中身のCSV形式
                table.Rows.Add(newRow);//行の追加
            }
        }

        private void btnEditDictionary_Click(object sender, EventArgs e)
        {
            // Only works when exactly one row is selected. The grid has MultiSelect turned off.
            if (dgvDictionary.SelectedRows.Count == 1)
            {
                //編集画面の初期呼出窓値
                var targetRow = dgvDictionary.SelectedRows[0];
                var columnLength = (int)targetRow.Cells[dgvcLength.Name].Value;//変換前文字列の長さ

                var patternName = (string)targetRow.Cells[dgvcDictionaryName2.Name].Value;
                DataTable convertedDictionaryItems = this.columnValueDictionaryDataSet.Tables[patternName];
                // The index is taken now so the old table can be removed after the dialog and
                // before the result is added. A DataSet does not accept a second table with the
                // same name.
                int tableIndex = this.columnValueDictionaryDataSet.Tables.IndexOf(convertedDictionaryItems);

                // 全辞書名
                var dictionaryNames = ((DataTable)dgvDictionary.DataSource).AsEnumerable().Select(row => row.Field<string>("dictionaryName"));


                var f = new FormSetColumnValueDictionary(dictionaryNames, columnLength, convertedDictionaryItems);

                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    convertedDictionaryItems = f.GetResultTable();

                    //Datasetに保存
                    this.columnValueDictionaryDataSet.Tables.RemoveAt(tableIndex);//一旦削除
                    this.columnValueDictionaryDataSet.Tables.Add(convertedDictionaryItems);//改めて追加

                    //DGVに結果を保存
                    targetRow.Cells[dgvcDictionaryName2.Name].Value = f.patternName;//dictionaryName
                    // The grid cells are overwritten in place, so the bound DataTable row takes
                    // the new name, length and contents.
                    targetRow.Cells[dgvcLength.Name].Value = f.beforeValueLength;//beforeValueLength
                    targetRow.Cells[dgvcDictionaryItems.Name].Value = f.contents;//内容
                }
            }
        }




        /// <summary>
        /// Adds one setting row for each selected pattern. Every row gets the current dropdown
        /// column and start position.
        /// </summary>
        private void btnAddSetting_Click(object sender, EventArgs e)
        {
            if (dgvDictionary.SelectedRows.Count > 0)
            {
                foreach (DataGridViewRow row in dgvDictionary.SelectedRows)
                {
                    var patternName = row.Cells[dgvcDictionaryName2.Name].Value.ToString();
                    var beforeValueLength = (int)row.Cells[dgvcLength.Name].Value;
                    var table = (DataTable)dgvConvertSetting.DataSource;//Table参照
                    DataRow newRow = table.NewRow();
                    newRow.SetField("columnName", this.ddlColumnName.SelectedItem.ToString());
                    newRow.SetField("start", (int)nudStartIndex.Value);
                    // The end position is inclusive. For example, start 3 with a pattern length of
                    // 2 gives end 3 + 2 - 1 = 4.
                    newRow.SetField("end", (int)nudStartIndex.Value + beforeValueLength - 1);
                    newRow.SetField("dictionaryName", patternName);
                    table.Rows.Add(newRow);
                }
            }
        }

        /// <summary>
        /// Writes the pattern list, the pattern contents and the settings to separate files. Then
        /// it builds the mapping table from those same objects in memory and writes it as the
        /// fourth file.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {

            var createdFilePath = Path.Combine(this.currentSaveDirectoryPath, columnValueDictionaryFileName);
            var createdFilePath3 = Path.Combine(this.currentSaveDirectoryPath, columnValueDictionaryValueFileName);
            var createdFilePath2 = Path.Combine(this.currentSaveDirectoryPath, convertSettingFileName);
            var tableCommonEncoding = (DataTable)dgvDictionary.DataSource;
            var tableCommonEncoding2 = this.columnValueDictionaryDataSet;
            var tableFileEncoding = (DataTable)dgvConvertSetting.DataSource;

            //ファイル化
            Core.XControler.DatatableToXML(tableCommonEncoding, createdFilePath);
            Core.XControler.DataSetToXML(tableCommonEncoding2, createdFilePath3);
            Core.XControler.DatatableToXML(tableFileEncoding, createdFilePath2);

            // 項目:文字列
            var table = ColumnValueConvertIF.CreateInputMappingTable(tableCommonEncoding, tableCommonEncoding2, tableFileEncoding);

            // The mapping file is written last, after the other three files are written.
            var createdFilePath4 = Path.Combine(this.currentSaveDirectoryPath, mappingFileName);
            Core.XControler.DatatableToXML(table, createdFilePath4);

            // 成功
            this.DialogResult = DialogResult.OK;
            // DialogResult is set before Close, so the caller's ShowDialog returns OK.
            this.Close();
        }

        private void btnRetrun_Click(object sender, EventArgs e)
        {
            //取り消し
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Keeps groupBox2 at half the height of groupBox1. For example, a height of 182 gives 91.
        /// Setting the same size again does not raise SizeChanged, so the call stops there.
        /// </summary>
        private void groupBox2_SizeChanged(object sender, EventArgs e)
        {
            groupBox2.Size = new Size(groupBox2.Size.Width, groupBox1.Size.Height / 2);
        }

        private void btnDeleteDictionary_Click(object sender, EventArgs e)
        {
            //辞書の実体も削除
            foreach (DataGridViewRow row in dgvDictionary.SelectedRows)
            {
                // Empty cells and names that have no table in the DataSet are skipped. The DataSet
                // tables are removed before the grid rows, while the selection still shows which
                // ones to remove.
                var value = row.Cells[dgvcDictionaryName2.Name].Value;
                if (value != null && this.columnValueDictionaryDataSet.Tables.Contains(value.ToString()))
                {
                    this.columnValueDictionaryDataSet.Tables.Remove(value.ToString());
                }
            }

            //DGVから選択行を削除
            FormControler.DeleteSelectedDataGridViewRow(ref dgvDictionary);
        }

        /// <summary>
        /// Only the selected setting rows are removed. Pattern data is not touched.
        /// </summary>
        private void btnDeleteSetting_Click(object sender, EventArgs e)
        {
            //DGVから選択行を削除
            FormControler.DeleteSelectedDataGridViewRow(ref dgvConvertSetting);
        }

        private void nudStartIndex_ValueChanged(object sender, EventArgs e)
        {

        }

        private void nudEndIndex_ValueChanged(object sender, EventArgs e)
        {

        }

        #endregion

        private void ddlColumnName_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetBtnAddSettingEnable();
        }

        /// <summary>
        /// The button is enabled only when a target column is selected, because btnAddSetting_Click
        /// reads SelectedItem.
        /// </summary>
        private void SetBtnAddSettingEnable()
        {
            if (ddlColumnName.SelectedIndex >= 0)
            {
                btnAddSetting.Enabled = true;
            }
            else
            {
                btnAddSetting.Enabled = false;
            }
        }

    }
}
