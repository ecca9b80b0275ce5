/*
 * Lets the user edit number-conversion patterns and the per-digit-group settings that apply them.
 * All data lives in DataTables and DataSets owned by the NumberConverter given to the constructor.
 * The constructor picks the setting table for the given number type, and Window_Loaded binds the
 * pattern list and that table to the two grids and fills both combo boxes. Create, copy and edit
 * open NumberConvertPatternWindow modally and write its result back into patternDs and
 * patternListDt. Deleting or renaming a pattern also updates every setting table, and adding a
 * pattern to a setting first passes three checks. Edits go straight into the shared tables, so OK
 * and Cancel only set DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using CommonSettingIF;
using Core;

namespace MarkKun3
{
    ///<summary>
    ///NumberConvertWindow.xaml の相互作用ロジック
    ///</summary>
    public partial class NumberConvertWindow : Window
    {

        /// <summary>
        /// 数字変換クラス
        /// </summary>
        public NumberConverter numConvert
        {
            // Returns the same converter instance the constructor received, so the caller sees
            // every change made to its tables through this window.
            get { return _numConvert; }
        }

        /// <summary>
        /// 桁数Table
        /// </summary>
        DataTable _numbeTyperDt;
        /// <summary>
        /// 変換設定ファイルの保存先
        /// </summary>
        string patternFileDirectoryPath;
        /// <summary>
        /// 文字列変換設定Table
        /// </summary>
        DataTable stringConvertSettingDt;
        /// <summary>
        /// 数字変換クラス
        /// </summary>
        NumberConverter _numConvert;
        /// <summary>
        /// 採点済みデータDBのコネクション
        /// </summary>
        string connStringScannedData;
        /// <summary>
        /// 読み上げ設定情報を編集できるかどうか
        /// </summary>
        bool isEdit;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="numConvert">数字変換クラス</param>
        /// <param name="numberTypeDt">桁数Table</param>
        /// <param name="numberType">桁数</param>
        public NumberConvertWindow(NumberConverter numConvert, DataTable numberTypeDt, MainModel.numberType numberType, string connStringScannedData, bool isEdit)
        {
            this.InitializeComponent();
            this._numbeTyperDt = numberTypeDt;
            this._numConvert = numConvert;
            this.connStringScannedData = connStringScannedData;
            this.isEdit = isEdit;
            // Picks the setting table whose TableName equals numberType.ToString(). If several
            // match, the last one wins; if none match, stringConvertSettingDt stays null.
            foreach (DataTable dt in numConvert.stringConvertSettingDs.Tables)
            {
                if (dt.TableName == numberType.ToString())
                {
                    stringConvertSettingDt = dt;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Every handler below reads patternListDt.Rows[dgPatternList.SelectedIndex], which
            // relies on the grid showing rows in the same order as the table.
            dgPatternList.DataContext = _numConvert.patternListDt;
            if (numConvert.patternListDt.Rows.Count > 0)
            {
                // Starting with the first pattern selected gives the add, edit and copy actions a
                // row to work on.
                dgPatternList.SelectedIndex = 0;
            }
            dgStringConvertSetting.DataContext = stringConvertSettingDt;

            SetControl();
        }

        /// <summary>
        /// 各選択欄を初期化する
        /// </summary>
        private void SetControl()
        {
            //初期表示は0桁目
            cmbNumberType.DataContext = _numbeTyperDt;
            // The combo box shows numberTypeName, and that display text is what
            // btnAddPattern_Click stores as ColumnName and what the checks compare against.
            cmbNumberType.DisplayMemberPath = "numberTypeName";
            // Setting the index here raises SelectionChanged, which already fills cmbStartDigit.
            // The list is cleared before the loop below, so the digits appear only once.
            cmbNumberType.SelectedIndex = 0;
            cmbStartDigit.Items.Clear();
            // Start digits are 1-based. For example, a first group whose digit is "8" gives the
            // choices 1 through 8, and this same count later serves as the group's size in
            // CheckOverDigit.
            int digit = int.Parse(_numbeTyperDt.Rows[0]["digit"].ToString());
            for (int i = 1; i <= digit; i++)
            {
                cmbStartDigit.Items.Add(i);
            }
            cmbStartDigit.SelectedIndex = 0;
            // Depends only on whether any pattern exists, not on which one is selected.
            btnAddPattern.IsEnabled = _numConvert.patternListDt.Rows.Count > 0;
        }

        /// <summary>
        /// 新規作成をクリックした時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCreatePattern_Click(object sender, RoutedEventArgs e)
        {
            // A new pattern starts as an empty, unnamed table with two string columns. The dialog
            // also receives every existing pattern name.
            DataTable dt = new DataTable("");
            dt.Columns.Add("BeforeValue", Type.GetType("System.String"));
            dt.Columns.Add("AfterValue", Type.GetType("System.String"));
            IEnumerable<string> names = _numConvert.patternListDt.AsEnumerable().Select(row => row.Field<string>("PatternName"));
            // Going by the edit call below, the last two arguments are the IsPreSet flag and
            // BeforeValueLength, so a new pattern starts as non-preset with length 1.
            NumberConvertPatternWindow test = new NumberConvertPatternWindow(dt, names, connStringScannedData, false, 1);
            test.Owner = this;
            test.Icon = this.Icon;
            if (test.ShowDialog() == true)
            {
                // Edit and copy find a pattern table by matching its TableName against the list
                // row's PatternName, so the added table and the new row belong together.
                _numConvert.patternDs.Tables.Add(test.patternDt);
                DataRow dr = _numConvert.patternListDt.NewRow();
                dr["PatternName"] = test.patternName;
                dr["BeforeValueLength"] = test.beforeValueLength;
                dr["Details"] = _numConvert.GetPatterDetails(test.patternDt);
                dr["IsPreSet"] = false;
                _numConvert.patternListDt.Rows.Add(dr);
                dgPatternList.DataContext = _numConvert.patternListDt;
                // Selects the row just appended so the new pattern is immediately available for
                // add, edit or copy.
                dgPatternList.SelectedIndex = dgPatternList.Items.Count - 1;
            }
        }

        #region 作成した変換パターンリストの右クリックの処理
        /// <summary>
        /// 選択中の変換パターンの右クリック時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgPatternList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            //選択項目で右クリックの動作が使えるのは編集、コピー、削除(プリセットでないなら
            dgPatternList.ContextMenu = null;
            // The menu is rebuilt on every opening. With nothing selected it stays null, so no
            // menu appears.
            if (dgPatternList.Items.Count > 0 && dgPatternList.SelectedIndex > -1)
            {
                ContextMenu cm = new ContextMenu();
                MenuItem menuItem = new MenuItem();
                menuItem.Header = "編集";
                menuItem.Click += new RoutedEventHandler(dgPatternList_Edit_Click);
                cm.Items.Add(menuItem);
                menuItem = new MenuItem();
                menuItem.Header = "コピー";
                menuItem.Click += new RoutedEventHandler(dgPatternList_Copy_Click);
                cm.Items.Add(menuItem);

                // Edit and Copy are always offered, but Delete only for patterns whose IsPreSet
                // text parses to false.
                if (!bool.Parse(_numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["IsPreSet"].ToString()))
                {
                    menuItem = new MenuItem();
                    menuItem.Header = "削除";
                    menuItem.Click += new RoutedEventHandler(dgPatternList_Delete_Click);
                    cm.Items.Add(menuItem);
                }

                dgPatternList.ContextMenu = cm;
            }
        }

        /// <summary>
        /// 変換パターン編集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgPatternList_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (dgPatternList.SelectedIndex < 0)
            {
                return;
            }

            // The name in the selected list row is the key that links it to its table in
            // patternDs.
            string selectPatternName = _numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["PatternName"].ToString();

            DataTable patternDt = new DataTable();
            foreach (DataTable dt in _numConvert.patternDs.Tables)
            {
                if (dt.TableName == selectPatternName)
                {
                    patternDt = dt;
                    break;
                }
            }
            if (patternDt != null)
            {
                // Every name except the edited pattern's own is passed, so keeping the current
                // name is not treated as a clash with itself.
                IEnumerable<string> names = _numConvert.patternListDt.AsEnumerable().Select(row => new { row, patternName = row.Field<string>("PatternName") }).Where(c => c.patternName != patternDt.TableName).Select(c => c.patternName);
                string currentName = _numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["PatternName"].ToString();
                // Unlike create and copy, edit passes the row's real IsPreSet value together with
                // its stored BeforeValueLength.
                NumberConvertPatternWindow patternEditWindow = new NumberConvertPatternWindow(patternDt, names, connStringScannedData, bool.Parse(_numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["IsPreSet"].ToString()), int.Parse(_numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["BeforeValueLength"].ToString()));
                patternEditWindow.Owner = this;
                patternEditWindow.Icon = this.Icon;
                if (patternEditWindow.ShowDialog() == true)
                {
                    //選択中の行のパターン情報を修正
                    DataRow dr = _numConvert.patternListDt.Rows[dgPatternList.SelectedIndex];

                    // The list row is updated in place, and Details is recomputed from the table
                    // the dialog returns.
                    dr["PatternName"] = patternEditWindow.patternName;
                    dr["BeforeValueLength"] = patternEditWindow.beforeValueLength;
                    dr["Details"] = _numConvert.GetPatterDetails(patternEditWindow.patternDt);
                    // A rename has to reach the digit settings, because they refer to
                    // patterns only by name. Every digit group's table is updated.
                    if (currentName != patternEditWindow.patternName)
                    {
                        foreach (DataTable settingDt in _numConvert.stringConvertSettingDs.Tables)
                        {
                            foreach (DataRow da in settingDt.Rows)
                            {
                                // Rows marked Deleted are skipped because reading a field of a
                                // deleted DataRow throws.
                                if (da.RowState == DataRowState.Deleted)
                                {
                                    continue;
                                }
                                string dataName = da["PatternName"].ToString();
                                if (currentName == dataName)
                                {
                                    da["PatternName"] = patternEditWindow.patternName;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// パターンコピーの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgPatternList_Copy_Click(object sender, RoutedEventArgs e)
        {
            string selectPatternName = _numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["PatternName"].ToString();

            DataTable patternDt = new DataTable();
            foreach (DataTable dt in _numConvert.patternDs.Tables)
            {
                if (dt.TableName == selectPatternName)
                {
                    // Copying keeps the original table untouched while the dialog edits it.
                    // Clearing TableName means the filter below excludes nothing, so the copy must
                    // get a name different from every existing pattern, its source included.
                    patternDt = dt.Copy();
                    patternDt.TableName = "";
                    break;
                }
            }
            if (patternDt != null)
            {
                IEnumerable<string> names = _numConvert.patternListDt.AsEnumerable().Select(row => new { row, patternName = row.Field<string>("PatternName") }).Where(c => c.patternName != patternDt.TableName).Select(c => c.patternName);
                string currentName = _numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["PatternName"].ToString();
                // The copy is always passed as non-preset, so copying a preset yields a pattern
                // that can be edited and deleted.
                NumberConvertPatternWindow patternEditWindow = new NumberConvertPatternWindow(patternDt, names, connStringScannedData, false, int.Parse(_numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["BeforeValueLength"].ToString()));
                patternEditWindow.Owner = this;
                patternEditWindow.Icon = this.Icon;
                if (patternEditWindow.ShowDialog() == true)
                {
                    // The confirmed copy is added exactly like a newly created pattern: its table,
                    // a list row with IsPreSet false, and selection of that row.
                    _numConvert.patternDs.Tables.Add(patternEditWindow.patternDt);
                    DataRow dr = _numConvert.patternListDt.NewRow();
                    dr["PatternName"] = patternEditWindow.patternName;
                    dr["BeforeValueLength"] = patternEditWindow.beforeValueLength;
                    dr["Details"] = _numConvert.GetPatterDetails(patternEditWindow.patternDt);
                    dr["IsPreSet"] = false;
                    _numConvert.patternListDt.Rows.Add(dr);
                    dgPatternList.DataContext = _numConvert.patternListDt;
                    dgPatternList.SelectedIndex = dgPatternList.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// 変換パターン削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgPatternList_Delete_Click(object sender, RoutedEventArgs e)
        {
            string currentPatternName = _numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["PatternName"].ToString();
            // Deletion stops before any confirmation whenever CheckPatternUsed reports the name as
            // in use for connStringScannedData.
            bool isPatternUsed = StringConvertSettingIF.CheckPatternUsed(currentPatternName, connStringScannedData);
            if (isPatternUsed)
            {
                //このパターンは他の試験、テストで使用されているため削除ができません。
                MessageBox.Show("このパターンは他の試験、テストで使用されているため削除ができません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            //現在の変換パターンを削除してもよろしいですか？
            if (MessageBox.Show("選択されている変換パターンを削除してもよろしいですか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                   MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel) return;

            //プリセットパターンの削除はしない
            if (!(bool)_numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["IsPreSet"])
            {
                //変換結果条件と変換パターンで削除されるパターンを使用している行の削除
                DeleteStringConvertSetting(currentPatternName);

                //変換パターンリストの削除
                _numConvert.patternListDt.Rows.RemoveAt(dgPatternList.SelectedIndex);

                //変換パターンの削除
                _numConvert.patternDs.Tables.Remove(currentPatternName);
            }
        }

        /// <summary>
        /// 変換結果条件と変換パターンで削除されるパターンを使用している行の削除
        /// </summary>
        /// <param name="patternName"></param>
        private void DeleteStringConvertSetting(string patternName)
        {
            // Every setting table is scanned, not just the current number type, so no group keeps
            // a reference to the deleted pattern.
            foreach (DataTable dt in _numConvert.stringConvertSettingDs.Tables)
            {
                // The loop runs backwards because Delete on a newly added row removes it from the
                // collection at once, shifting the rows after it. Rows that already existed are
                // only marked Deleted and stay in place, which is why the state check is needed.
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    if (dt.Rows[i].RowState != DataRowState.Deleted)
                    {
                        if (dt.Rows[i]["PatternName"].ToString() == patternName)
                        {
                            dt.Rows[i].Delete();
                        }

                    }
                }
            }
        }
        #endregion

        #region 変換結果条件リストの右クリックの処理
        /// <summary>
        /// 変換結果条件リストの右クリックの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgStringConvertSetting_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Deleting settings is offered only while isEdit is true and the grid has rows;
            // otherwise the menu is cleared.
            if (dgStringConvertSetting.Items.Count > 0 && isEdit)
            {
                ContextMenu cm = new ContextMenu();
                MenuItem menuItem = new MenuItem();
                menuItem.Header = "削除";
                menuItem.Click += new RoutedEventHandler(dgStringConvertSetting_Delete_Click);
                cm.Items.Add(menuItem);
                dgStringConvertSetting.ContextMenu = cm;
            }
            else
            {
                dgStringConvertSetting.ContextMenu = null;
            }
        }

        /// <summary>
        /// 変換結果条件リスト削除の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgStringConvertSetting_Delete_Click(object sender, RoutedEventArgs e)
        {
            //ListViewで物理的に選択されている順番でインデックスを配列に格納
            int[] selectedIdxs = dgStringConvertSetting.SelectedItems.OfType<DataRowView>().Select(i => stringConvertSettingDt.Rows.IndexOf(i.Row)).ToArray();
            //sortされないため、並び替えをして、後ろから消していく
            Array.Sort(selectedIdxs);
            // Deletes from the highest index down, so removing a newly added row cannot shift any
            // index still to be processed. For example, a selection of rows 4 then 1 sorts to [1,
            // 4], so row 4 is deleted first and then row 1.
            for (int i = selectedIdxs.Length - 1; i >= 0; i--)
            {
                stringConvertSettingDt.Rows[selectedIdxs[i]].Delete();
            }
        }
        #endregion

        #region 変換結果条件に変換パターンを追加する処理
        /// <summary>
        /// 変換結果条件への変換パターン追加の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddPattern_Click(object sender, RoutedEventArgs e)
        {
            // With no pattern selected the click does nothing, and the button stays enabled while
            // any pattern exists.
            if (dgPatternList.SelectedIndex == -1)
            {
                return;
            }

            //編集できないときはエラーを出して処理を終了する
            if (!isEdit)
            {
                // When isEdit is false, the user gets a message and the settings are left
                // unchanged.
                MessageBox.Show("名簿情報が設定されているかテストが試験に設定されているため、変更は出来ません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // All three checks run against the selected group and start digit before any row is
            // added.
            if (!CheckAddPatternError()) { return; }

            string currentPatternName = _numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["PatternName"].ToString();
            DataRow dr = stringConvertSettingDt.NewRow();
            // Stores the displayed group name and start digit as text, and links the pattern by
            // name only, which is why renames and deletes must update these rows.
            dr["ColumnName"] = cmbNumberType.Text;
            dr["StartDigit"] = cmbStartDigit.Text;
            dr["PatternName"] = _numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["PatternName"].ToString();
            stringConvertSettingDt.Rows.Add(dr);
        }

        /// <summary>
        /// 変換結果条件へのパターンを追加する際にエラーが過去に帰る事を確認する
        /// </summary>
        /// <returns>true:OK, false:NG</returns>
        private bool CheckAddPatternError()
        {
            //同じ桁数の開始桁が同じ物を排除
            if (!CheckStartDigit())
            {
                // Runs first, so an exact repeat of the same group and start digit gets this
                // message rather than the overlap message.
                MessageBox.Show("既に追加されているパターンの開始桁と重なっています。",
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            //何桁目で使用するかを比べ、同じ桁数の場合は排除
            if (!CheckStartDigitOfPattern())
            {
                // Catches pattern ranges that overlap within the same group even when their start
                // digits differ.
                MessageBox.Show("既に追加されているパターンの使用する桁と重なっています。",
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            //最大桁数-3桁までしかないのに四桁指定しているならエラー
            if (!CheckOverDigit())
            {
                // Compares the total pattern length of the group against its digit count, whatever
                // the start digits.
                MessageBox.Show("設定ができる桁数を超えています。",
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            return true;

        }

        /// <summary>
        /// 開始桁チェック
        /// </summary>
        /// <returns>true:OK, false:NG</returns>
        private bool CheckStartDigit()
        {
            // The default view leaves out rows marked Deleted, so a removed setting no longer
            // blocks its start digit.
            var ddv = stringConvertSettingDt.DefaultView;

            //ドロップダウンリストに選択されている0桁、3桁、0文字目が
            //それぞれ選択中の0桁　→OK
            //それぞれ既に選択されている0桁　かつ　3桁　かつ　0文字目がこの行にあるならNG
            foreach (DataRowView drv in ddv)
            {
                // Returns false only when a row has both the same group text and the same start
                // digit text.
                if (drv["ColumnName"].ToString() == cmbNumberType.Text && drv["StartDigit"].ToString() == cmbStartDigit.Text)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 設定に使用している開始桁チェック
        /// </summary>
        /// <returns></returns>
        private bool CheckStartDigitOfPattern()
        {
            var seletedSettingStartDigit = int.Parse(cmbStartDigit.Text.ToString());
            // The selected pattern covers digits start through start+length-1. For example, start
            // 3 with BeforeValueLength 2 covers digits 3 to 4.
            var seletedSettingStartLength = seletedSettingStartDigit + int.Parse(_numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["BeforeValueLength"].ToString()) - 1;

            var ddv = stringConvertSettingDt.DefaultView;
            foreach (DataRowView d in ddv)
            {
                var currentlyCheckDigit = d["ColumnName"].ToString();
                var stringConvertPatternStartDigit = int.Parse(d["StartDigit"].ToString());
                var stringConvertPatternValueLength = GetBeforeValueLength(d["PatternName"].ToString());
                // The existing row covers digits start through start+length-1. For a name that
                // GetBeforeValueLength cannot find, that length is -1.
                var stringConvertPatternEndDigit = stringConvertPatternStartDigit + stringConvertPatternValueLength - 1;
                if (d["ColumnName"].ToString() == cmbNumberType.Text)
                {
                    //たとえば、1桁(1-8)の場合、1桁("2-5")のパターンがあった場合、選択しているドロップダウンリストの桁数が範囲(1～5)になるならアウト
                    //また、選択中のパターンがもう片方の桁数の中に格納されている場合もダメ。
                    //ループしている行の桁数の開始位置および終了位置が、選択中のパターンが適応される開始から終了桁数を含むならアウト
                    if ((seletedSettingStartDigit >= stringConvertPatternStartDigit && seletedSettingStartDigit <= stringConvertPatternEndDigit) ||
                        (seletedSettingStartLength >= stringConvertPatternStartDigit && seletedSettingStartLength <= stringConvertPatternEndDigit) ||
                        (seletedSettingStartDigit <= stringConvertPatternStartDigit && seletedSettingStartLength >= stringConvertPatternEndDigit))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 開始桁と文字数の足し算が桁数を超えているかをチェックする。0桁の場合チェックから外す
        /// </summary>
        /// <returns></returns>
        private bool CheckOverDigit()
        {
            int count = 0;//選択中の桁の現在の文字数
            int seletedSettingStartLength = 0;//選択中の番号変換の終了桁数

            //選択中の番号変換の終了桁数を求め、合計文字数に加算する
            //もし、0桁なら加算しない。この場合現在チェックしている桁数が0
            seletedSettingStartLength = int.Parse(_numConvert.patternListDt.Rows[dgPatternList.SelectedIndex]["BeforeValueLength"].ToString());
            if (seletedSettingStartLength > 0)
            {
                count += seletedSettingStartLength;
            }

            //変換方式に登録されているビューから現在選択中の桁数を抽出する
            System.Data.DataView dv = new DataView(stringConvertSettingDt, "ColumnName = '" + cmbNumberType.Text + "'", "StartDigit", DataViewRowState.CurrentRows);
            DataTable shuffledTable = dv.ToTable();

            //変換方式に登録されている桁数が現在選択中の桁数の設定の行を取る。
            foreach (DataRow dr in shuffledTable.Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    string patternName = dr.Field<string>("PatternName");
                    // A length of zero, or -1 for a name missing from patternListDt, adds nothing.
                    seletedSettingStartLength = GetBeforeValueLength(patternName);
                    //番号変換の終了桁数を求め、合計文字数に加算する
                    //もし、0桁なら加算しない。この場合現在チェックしている桁数がその桁数+1桁目になる
                    if (seletedSettingStartLength > 0)
                    {
                        count += seletedSettingStartLength;
                    }
                }
            }

            // The group's size is the number of start-digit choices. For example, in an 8-digit
            // group that already holds lengths 3 and 4, adding a 2-digit pattern totals 9 and
            // fails.
            if (cmbStartDigit.Items.Count < count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 指定した変換パターンが、どの桁から何桁まで使用しているかを取得する
        /// </summary>
        /// <param name="patternName">変換パターン名</param>
        /// <returns></returns>
        private int GetBeforeValueLength(string patternName)
        {
            // The first row with a matching name wins, and -1 is returned when no row matches.
            foreach (DataRow dr in _numConvert.patternListDt.Rows)
            {
                if (patternName == dr["PatternName"].ToString())
                {
                    return int.Parse(dr["BeforeValueLength"].ToString());
                }
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// 番号変換パターンのリストの選択状況に変換があったとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgPatternList_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            //現在選択中の番号変換の場所から変換結果条件に値を繰り上げるときには
            btnAddPattern.IsEnabled = _numConvert.patternListDt.Rows.Count > 0;
        }

        /// <summary>
        /// 桁数が選択された時、桁数欄に開始桁を表示させる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbNumberType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds the start-digit choices as 1 through the chosen group's digit count. For
            // example, a digit of "4" gives 1 to 4, with 1 selected.
            cmbStartDigit.Items.Clear();
            int selectNum = cmbNumberType.SelectedIndex;
            // The combo box index is used as a row index into _numbeTyperDt, which works because
            // the combo box is bound to that same table in row order.
            int maxDigit = int.Parse(_numbeTyperDt.Rows[selectNum]["digit"].ToString());
            for (int i = 1; i <= maxDigit; i++)
            {
                cmbStartDigit.Items.Add(i);
            }

            cmbStartDigit.SelectedIndex = 0;
        }

        #region OKボタン 
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            //変換情報を保存する
            this.DialogResult = true;
            this.Close();
        }
        #endregion

        #region 中止ボタン処理
        /// <summary>
        /// 中止処理 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing here undoes changes already written to the shared tables; the caller only
            // receives false.
            this.DialogResult = false;
            this.Close();
        }

        #endregion
    }
}
