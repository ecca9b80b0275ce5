/*
 * Lets the user edit a number conversion pattern: a name plus a table of before and after value
 * pairs, shown in a grid bound directly to the DataTable handed to the constructor, so grid edits
 * change that same table. On OK, the name is validated and pending edits are committed. The rows
 * then go through CheckImportData and its row checks, and the pattern is looked up in scanned
 * data. Finally before-values are narrowed to half-width, and the table name and before-value
 * length are set for the caller to read. Cancel drops incomplete rows from the shared table, and
 * the grid handlers limit after-values to one character and trim cell text on commit.
 */
namespace MarkKun3
{
    using Core;
    using CommonSettingIF;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Microsoft.VisualBasic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// NumberConvertPatternWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NumberConvertPatternWindow : Window
    {
        // パターン設定用のデータテーブル
        private DataTable _patternDt;

        // 変更前の桁数
        private int _beforeValueLength;

        /// <summary>変更しようとしているパターンを除いた、既存のパターン名一覧</summary>
        private IEnumerable<string> registedPatternNames;
        /// <summary>ScannedDataのConnectionString</summary>
        private string connStringScannedData;
        /// <summary>プリセットのパターンかどうか</summary>
        private bool IsPreSet;

        /// <summary>変換パターンの値を返却する場合のgetter</summary>
        public DataTable patternDt { get { return _patternDt; } }
        /// <summary>変換パターン名を返却する場合のgetter</summary>
        public String patternName { get { return tbxPatternName.Text; } }
        /// <summary>変換前の桁数を返却する場合のgetter</summary>
        public int beforeValueLength { get { return _beforeValueLength; } }

        /// <summary>
        /// 変換パターンの入力用コンストラクタ
        /// </summary>
        /// <param name="stringConvertSettingDt">番号変換設定の規定値</param>
        /// <param name="registedPatternNames">登録済みの（変更中のパターンを除く）パターン名一覧</param>
        /// <param name="connStringScannedData">スキャンデータのConnectionString</param>
        /// <param name="IsPreSet">プリセットのパターンかどうか</param>
        /// <param name="beforeValueLength">変更前の桁数</param>
        public NumberConvertPatternWindow(DataTable stringConvertSettingDt, IEnumerable<string> registedPatternNames, string connStringScannedData, bool IsPreSet, int beforeValueLength = 1)
        {
            InitializeComponent();
            // The table is kept by reference, not copied, so grid edits, the narrowing on OK and
            // the row removal on Cancel land in the caller's table.
            _patternDt = stringConvertSettingDt;
            // Keeps the passed value, 1 by default, unless OK succeeds and recomputes it from the
            // first row.
            _beforeValueLength = beforeValueLength;
            this.registedPatternNames = registedPatternNames;
            this.connStringScannedData = connStringScannedData;
            this.IsPreSet = IsPreSet;
        }

        /// <summary>
        /// 「変換パターンの設定」画面の表示時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty TableName means a new pattern whose name can be typed; a table that already
            // has a name is an existing pattern, so its name box is disabled.
            tbxPatternName.Text = patternDt.TableName;
            if(tbxPatternName.Text.Length>0)
                tbxPatternName.IsEnabled = false;
            dgPattern.DataContext = _patternDt;
        }

        /// <summary>
        /// 「OK」ボタンのクリック処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string patternName = tbxPatternName.Text.Trim();

            // Preset patterns are rejected before any validation, so nothing in the table is
            // narrowed or renamed for them.
            if (IsPreSet)
            {
                MessageBox.Show("このパターンは変更が出来ません。",
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }
            // Name checks run in order: blank, an exact case-sensitive match of the trimmed name
            // against the other registered names, then any "|" or "\" character.
            if (string.IsNullOrWhiteSpace(patternName))
            {
                MessageBox.Show("パターン名を入力してください。",
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            else if (registedPatternNames.Contains(patternName))
            {
                MessageBox.Show("登録済みのパターン名は使用できません。",
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            else if (Regex.IsMatch(patternName, @"[|\\]"))
            {
                MessageBox.Show(@"パターン名に「|」,「\」は使用出来ません。",
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Pushes the row still being edited in the grid into the DataTable, so the checks
            // below see what the user typed.
            dgPattern.CommitEdit(DataGridEditingUnit.Row, true);

            // Content checks come before the scanned-data query, so the database is only asked
            // about a well-formed table.
            string errorMes = CheckImportData();

            if (errorMes.Length > 0)
            {
                MessageBox.Show("入力データにエラーがあります。\r\n\r\n" + errorMes,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A pattern already referenced in scanned data is refused; the lookup uses
            // connStringScannedData.
            if (patternName.Length>0 && StringConvertSettingIF.CheckPatternUsed(patternName, connStringScannedData))
            {
                MessageBox.Show("このパターンは既に試験、テストで使用されているため変更ができません。\r\n番号変換設定画面の変換パターン項目を右クリックするとコピーができます。",
                               ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                               MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            dgPattern.CommitEdit(DataGridEditingUnit.Cell, true);

            // Before-values are stored in half-width form, e.g. full-width "０１" becomes "01";
            // ChekDuplicationError compared values after the same conversion, so values differing
            // only in width were already rejected.
            foreach (DataRow dr in _patternDt.Rows)
            {
                dr[0] = Strings.StrConv(dr[0].ToString(), VbStrConv.Narrow, 1041);
            }

            _patternDt.TableName = tbxPatternName.Text;
            // Length of the narrowed first before-value, e.g. "００１" becomes "001", giving 3;
            // CheckDigitError already required every row's raw before-value to have the first
            // row's length.
            _beforeValueLength = int.Parse(_patternDt.Rows[0][0].ToString().Length.ToString());

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// 変換パターンの入力チェック。
        /// エラーメッセージが空なら問題なし。
        /// </summary>
        /// <returns>入力エラーメッセージ</returns>
        private string CheckImportData()
        {
            string errorMes = "";
            string blankErrorRows = "";
            string unusableCharcterErrorRows = "";
            string digitErrorMes = "";
            string duplicationErrorMes = "";

            // An empty table stops here, because CheckDigitError reads Rows[0] unconditionally.
            if (_patternDt.Rows.Count == 0)
            {
                return "変換パターンを設定してください。";
            }
            //未入力行のチェック
            blankErrorRows = CheckBlankError();
            // Blank and unusable-character errors are collected together so the user sees both
            // lists in one message.
            if (blankErrorRows.Length > 0)
            {
                if (errorMes.Length > 0)
                {
                    errorMes += "\r\n\r\n";
                }
                errorMes += "空欄があります。" + Environment.NewLine + blankErrorRows;
            }
            //使用出来ない文字のチェック
            unusableCharcterErrorRows = CheckUnusableCharcterError();
            if (unusableCharcterErrorRows.Length > 0)
            {
                if (errorMes.Length > 0)
                {
                    errorMes += "\r\n\r\n";
                }
                errorMes += "「|」,「?」,「*」は使用出来ません。" + Environment.NewLine + unusableCharcterErrorRows;
            }

            // Duplicate and length checks only run once no cell is blank or holds a forbidden
            // character.
            if(errorMes.Length > 0)
            {
                return errorMes;
            }

            //変更前の値で重複がないかのチェック
            duplicationErrorMes = ChekDuplicationError();
            // A duplicate error returns at once, so a length mismatch is only reported after
            // duplicates are removed.
            if (duplicationErrorMes.Length > 0)
            {
                if (errorMes.Length > 0)
                {
                    errorMes += "\r\n\r\n";
                }
                return "変更前の値が重複しています。" + Environment.NewLine + duplicationErrorMes;
            }

            //変更前の値の文字数が同一かのチェック（同じでなければエラー）
            digitErrorMes = CheckDigitError();
            if (digitErrorMes.Length > 0)
            {
                return digitErrorMes;
            }

            return errorMes;
        }

        /// <summary>
        /// 変更前の値、変更後の値のいずれかが未入力の行がないかのチェック
        /// エラーがあった場合は行数の文字列を返す。
        /// </summary>
        /// <returns>エラー発生行を「,」でつなげた文字列</returns>
        private string CheckBlankError()
        {
            string errorMes = "";

            // Checks the first two columns of each row; blanks in rows 2 and 5 give "2行目，5行目",
            // joined with a full-width comma.
            for (int i = 0; i < _patternDt.Rows.Count; i++)
            {
                DataRow rowData = _patternDt.Rows[i];
                for (int j = 0; j < 2; j++)
                {
                    // A missing value in a DataRow is DBNull, whose ToString is empty, so the
                    // length test catches it; Trim makes whitespace-only cells count as blank too.
                    if (rowData[j] == null || rowData[j].ToString().Trim().Length == 0)
                    {
                        if (errorMes.Length > 0)
                            errorMes += "，";
                        errorMes += (i + 1).ToString() + "行目";
                        // Stops at the first blank cell so a row with both cells empty is listed
                        // only once.
                        break;
                    }
                }
            }

            return errorMes;
        }

        /// <summary>
        /// 変更前の値、変更後の値に使用できない文字がないかのチェック
        /// エラーがあった場合は行数の文字列を返す。
        /// </summary>
        /// <returns>エラー発生行を「,」でつなげた文字列</returns>
        private string CheckUnusableCharcterError()
        {
            string errorMess = "";

            for (int i = 0; i < _patternDt.Rows.Count; i++)
            {
                DataRow rowData = _patternDt.Rows[i];
                for (int j = 0; j < 2; j++)
                {
                    // Matches both the half-width and full-width forms of "|", "*" and "?"; a
                    // blank cell matches nothing here and is left to CheckBlankError.
                    if(rowData[j] == null || Regex.IsMatch(rowData[j].ToString(), @"[|*?｜＊？]"))
                    {
                        if (errorMess.Length > 0)
                            errorMess += "，";
                        errorMess += (i + 1).ToString() + "行目";
                        break;
                    }
                }
            }

            return errorMess;
        }

        /// <summary>
        /// 変更前の値の桁数が同一かどうかのチェック
        /// エラーがあった場合は行数の文字列を返す。
        /// 最初の行の値と文字数が異なる場合がエラー
        /// </summary>
        /// <returns>エラー発生行</returns>
        private string CheckDigitError()
        {
            // Raw length of the first before-value, taken before narrowing, so a full-width "０１"
            // counts as 2 like "01".
            int digitLength = _patternDt.Rows[0][0].ToString().Length;

            if(digitLength == 0)
            {
                //1行目にエラーがあったら取れる文字数は0なので
                //ここにはいる前にエラーメッセージが戻る
                return "";
            }

            // For before-values "01", "02", "3", row 3 has length 1 against 2 and the fixed
            // message is returned, without naming the row.
            for (int i = 1; i < (_patternDt.Rows.Count); i++)
            {
                DataRow rowData = _patternDt.Rows[i];
                if (digitLength != int.Parse(rowData[0].ToString().Length.ToString()))
                {
                    return "変更前の値の文字数が異なります。\r\n全ての値が同じ文字数になるようにしてください。";
                }
            }

            return "";
        }

        /// <summary>
        /// 変更前の値の重複チェック
        /// エラーがあった場合は行数の文字列を返す。
        /// </summary>
        /// <returns>エラー発生行</returns>
        private string ChekDuplicationError()
        {
            string errorMess = "";
            List<string> checkedValue = new List<string>();

            for (int i = 0; i < _patternDt.Rows.Count; i++)
            {
                // Narrowing first makes full-width "１" and half-width "1" count as the same value.
                string baseValue = Strings.StrConv(_patternDt.Rows[i][0].ToString(), VbStrConv.Narrow, 1041);
                // A value already reported as a base is skipped, so later copies do not report the
                // group again.
                if (!(checkedValue.Contains(baseValue)))
                {
                    string compareMess = "";
                    for (int j = i + 1; j < _patternDt.Rows.Count; j++)
                    {
                        string compareValue = Strings.StrConv(_patternDt.Rows[j][0].ToString(), VbStrConv.Narrow, 1041);
                        if (baseValue == compareValue)
                        {
                            // With the same value in rows 1, 3 and 5, row 1 builds "と3行目と5行目",
                            // giving "1行目と3行目と5行目".
                            compareMess = compareMess + "と" + (j + 1).ToString() + "行目";
                        }
                    }
                    if(compareMess.Length > 0)
                    {
                        if (errorMess.Length > 0)
                            errorMess += "，";
                        errorMess += (i + 1).ToString() + "行目" + compareMess;
                        // Recording the value here keeps rows 3 and 5 from producing a second
                        // "3行目と5行目" entry.
                        checkedValue.Add(baseValue);
                    }
                }
            }

            return errorMess;
        }

        /// <summary>
        /// 画面終了時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Selects rows whose BeforeValue or AfterValue column is blank after trimming; ToArray
            // finishes the query before any row is removed, so the table is not changed while LINQ
            // is still enumerating it.
            DataRow[] nullRows = _patternDt.AsEnumerable().
                            Where(r => (r["BeforeValue"].ToString().Trim().Length == 0 || r["AfterValue"].ToString().Trim().Length == 0)).
                            ToArray();

            if (nullRows.Length > 0)
            {
                for (int i = nullRows.Length - 1; i >= 0; i--)
                {
                    _patternDt.Rows.Remove(nullRows[i]);
                }
            }
            // Edits to complete rows stay in the shared table; only the blank rows were removed.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// グリッドビューのセル編集開始イベント
        /// </summary>
        /// <param name="sender">発火と思われるオブジェクト</param>
        /// <param name="e">イベント情報</param>
        /// <remarks></remarks>
        private void dgPattern_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // The editing column is chosen by its header text.
            switch ((string)e.Column.Header)
            {

                case "変換前":
                    break;
            
                case "変換後":
                    System.Data.DataRowView dataRow = e.Row.Item as System.Data.DataRowView;
                    int idx = dgPattern.Columns.IndexOf(dgPattern.SelectedCells[0].Column);

                    TextBox target = (TextBox)e.Column.GetCellContent(dataRow);

                    // An after-value can be typed as at most one character; before-values have no
                    // length limit here.
                    target.MaxLength = 1;

                    break;

            }
        }

        /// <summary>
        /// グリッドビューのセル編集終了確定前イベント
        /// </summary>
        /// <param name="sender">発火と思われるオブジェクト</param>
        /// <param name="e">イベント情報</param>
        /// <remarks></remarks>
        private void dgPattern_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            System.Data.DataRowView dataRow = e.Row.Item as System.Data.DataRowView;
            int idx = this.dgPattern.Columns.IndexOf(e.Column);
            TextBox target = (TextBox)e.Column.GetCellContent(dataRow);
            // Trimming before commit keeps leading and trailing spaces out of the table, so they
            // do not affect the lengths that CheckDigitError compares.
            target.Text = target.Text.Trim();
        }
    }
}
