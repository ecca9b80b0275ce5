/*
 * Dialog that edits one conversion pattern: a name, a fixed before-value length, and a grid of
 * before/after rows. The constructor copies the caller's table and binds the grid to the copy. OK
 * validates in order: a non-empty name, a name not taken by another pattern, and every live row's
 * before value matching the length. The first failure shows a message and keeps the dialog open.
 * On success the copy is renamed, and patternName, beforeValueLength and contents are filled for
 * the caller. Cancel leaves them at null/0 and the caller's table untouched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Core;

namespace CommonSettingUI
{
    /// <summary>
    /// 列値変換パターン（辞書）の作成・編集
    /// FormSetColumnValueConvert から、新規作成では空の表、編集では DataSet 内のパターン名の表を渡されて開く。
    /// OK で閉じたとき、GetResultTable（パターン名を TableName に持つ beforeValue/afterValue の表）、
    /// patternName、beforeValueLength、contents を呼び出し元が読む。
    /// </summary>
    public partial class FormSetColumnValueDictionary : Form
    {
        /// <summary>
        /// 登録済みの全パターン名（編集中のパターン自身の名前を含む）
        /// </summary>
        private string[] dictionaryNames;

        /// <summary>
        /// 編集前のパターン名（新規作成では空）
        /// </summary>
        private string originalPatternName;

        /// <summary>
        /// 編集中の変換前後の表。渡された表の写しなので、キャンセルしても呼び出し元の表は変わらない。
        /// </summary>
        private DataTable dictionaryItems;

        /// <summary>
        /// パターン名
        /// </summary>
        public string patternName { get; private set; }

        /// <summary>
        /// 変換前文字列の長さ
        /// </summary>
        public int beforeValueLength { get; private set; }

        /// <summary>
        /// パターンの内容（一覧表示用、「変換前→変換後」を「、」で区切ったもの）
        /// </summary>
        public string contents { get; private set; }

        public FormSetColumnValueDictionary(IEnumerable<string> dictionaryNames, int columnLength, DataTable convertedDictionaryItems)
        {
            InitializeComponent();

            this.dictionaryNames = dictionaryNames.ToArray();
            // A new pattern arrives as an unnamed table, so this is empty, and the uniqueness
            // check then treats every existing name as a clash.
            this.originalPatternName = convertedDictionaryItems.TableName ?? string.Empty;
            // DataSet に属する表は別の DataSet に加えられないので、写しを編集して返す。
            this.dictionaryItems = convertedDictionaryItems.Copy();

            this.txtPatternName.Text = this.originalPatternName;
            // NumericUpDown throws when Value is outside its range, so columnLength is clamped to
            // the designer range 1–99; for example, 0 becomes 1 and 150 becomes 99.
            this.nudBeforeValueLength.Value = Math.Max(this.nudBeforeValueLength.Minimum, Math.Min(this.nudBeforeValueLength.Maximum, columnLength));
            this.dgvDictionaryItems.DataSource = this.dictionaryItems;
        }

        /// <summary>
        /// 編集結果の表を返します（TableName はパターン名）
        /// </summary>
        public DataTable GetResultTable()
        {
            // Returns the same instance the grid edited, not a further copy; its TableName is the
            // new name only after a successful OK.
            return this.dictionaryItems;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Commits a cell still in edit mode so its text is included in the rows checked below.
            this.dgvDictionaryItems.EndEdit();
            var name = this.txtPatternName.Text.Trim();
            var length = (int)this.nudBeforeValueLength.Value;
            // Deleted rows are skipped because reading fields of a deleted DataRow throws.
            var rows = this.dictionaryItems.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted).ToArray();

            string message = null;
            if (string.IsNullOrEmpty(name))
            {
                message = "パターン名を入力してください。";
            }
            else if (name != this.originalPatternName && this.dictionaryNames.Contains(name))
            {
                // パターンの中身は DataSet 内にパターン名の表として置かれるので、名前は重複できない。
                message = "同じ名前のパターンがすでにあります。";
            }
            else if (rows.Any(row => (row.Field<string>("beforeValue") ?? string.Empty).Length != length))
            {
                // 変換は開始位置から beforeValueLength 文字を取り出して変換前の値と比べる。
                message = "変換前の値は" + length + "文字で入力してください。";
            }

            // Returning here leaves the dialog open and all outputs unchanged so the user can
            // correct the input.
            if (message != null)
            {
                MessageBox.Show(message
                                , ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Asterisk);
                return;
            }

            this.dictionaryItems.TableName = name;
            this.patternName = name;
            this.beforeValueLength = length;
            // Example: rows (A,1) and (B,2) give "A→1、B→2"; a null after value adds nothing after
            // the arrow.
            this.contents = string.Join("、", rows.Select(row => row.Field<string>("beforeValue") + "→" + row.Field<string>("afterValue")));

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // patternName and contents stay null and beforeValueLength stays 0 on this path.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

    }
}
