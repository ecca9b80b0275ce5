/*
 * Lets the user pick an .xlsx file, shows its first sheet in a grid, checks it against the name
 * list and question settings, and on OK passes the data rows to CombineTest.ImportCombineData.
 * Window_Loaded builds the table of already scanned numbers and opens the file picker at once,
 * closing the window if no file loads. SetImportFile reads the file behind a loading ring, and
 * GetCombineDataTable copies the first table and adds a hidden "key" column built from the
 * name-list key properties. btnRegist_Click runs CheckError, which tests the column count and
 * heading names, then examinees, mark answers and free-format scores; the import runs and
 * DialogResult becomes true only when that result is empty. The fields importEntity and importDt
 * are set by SetImportFile and read by every check, so a file must be loaded before any check
 * runs.
 */
namespace MarkKun3 {
    using Microsoft.VisualBasic;
    using Core;
    using Core.Forms;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using Definition;
    using Definition.QuestionSetting;
    using CommonWpfUI;
    using CommonConfirmerIF;

    public partial class CombineImportWindow : Window {
        private const int errorRowNumber = 1;
        /// <summary>
        /// Only stores the four entities; nothing is read or built until the Loaded event fires.
        /// </summary>
        public CombineImportWindow(SheetInfoEntity sheetInfoEntity, ScannedDataEntity scannedDataEntity, QuestionSettingEntity questionSettingEntity, NamelistEntity namelistEntity) {
            this.InitializeComponent();

            this.sheetInfoEntity = sheetInfoEntity;
            this.scannedDataEntity = scannedDataEntity;
            this.questionSettingEntity = questionSettingEntity;
            this.namelistEntity = namelistEntity;
        }

        /// <summary>
        /// 取込データ
        /// </summary>
        private ImportEntity importEntity;

        /// <summary>
        /// シート情報
        /// </summary>
        private SheetInfoEntity sheetInfoEntity;

        /// <summary>
        /// シートスキャン結果
        /// </summary>
        private ScannedDataEntity scannedDataEntity;

        /// <summary>
        /// 設問情報
        /// </summary>
        private QuestionSettingEntity questionSettingEntity;

        /// <summary>
        /// 名簿情報
        /// </summary>
        private NamelistEntity namelistEntity;

        /// <summary>
        /// 取込データのDatatable
        /// </summary>
        private DataTable importDt;

        /// <summary>
        /// 番号とスキャナ番号の表示用Datatable
        /// </summary>
        private DataTable scanednumberDataDt;

        /// <summary>
        /// 番号名
        /// </summary>
        private string numberName = "";

        /// <summary>
        /// ロード
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Built before any file is read because CheckExaminee joins the file rows to this
            // table on its "key" column to find numbers that already have scan results.
            this.scanednumberDataDt = ScoringConfirmerIF.CreateDisplayNumberValue(scannedDataEntity, namelistEntity);

            // If the user cancels the picker or the file is rejected, the window closes straight
            // away, so it is never shown without data in the grid.
            if (!this.SetImportFile()) {
                this.Close();
                return;
            }
        }

        /// <summary>DataGridに行番号を表示するイベント</summary>
        /// <param name="sender">DataGrid</param>
        /// <param name="e">表示したDataRow</param>
        private void dgCombineData_LoadingRow(object sender, DataGridRowEventArgs e) {
            // GetIndex is zero based, so the heading row (index 0) shows as 1 and the first data
            // row as 2, the same numbers the checks report as "n行目" by adding 1 to the row index.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        /// <summary>
        /// DataGridの列作成時の処理
        /// </summary>
        /// <param name="sender">DataGrid</param>
        /// <param name="e">作成する列</param>
        private void dgCombineData_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e) {
            // The "key" column is added by GetCombineDataTable for matching only, so it is
            // collapsed and the grid shows just the file's own columns.
            if (e.PropertyName == "key") {
                e.Column.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 更新するファイル指定ボタン押下処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnImportFile_Click(object sender, RoutedEventArgs e) {
            // The return value is not needed here: a rejected or cancelled choice leaves
            // importEntity, importDt and the grid as they were, because those are replaced only
            // after a file has loaded.
            this.SetImportFile();
        }

        /// <summary>
        /// 取り込みファイルの設定
        /// </summary>
        /// <returns>ファイルを選択して成功したかどうか</returns>
        private bool SetImportFile() {
            // Starts in the last directory the user chose, falling back to the Personal folder
            // when the stored value is null, empty or no longer exists.
            string selectedPath = ConfigControler.GetUserConfigValue("ImportDirectory", "");
            if (selectedPath == null ||
                selectedPath.Length == 0 ||
                !Directory.Exists(selectedPath)) {
                selectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            var validFileDialog = new OpenFileDialog();

            validFileDialog.FileName = "";
            validFileDialog.InitialDirectory = selectedPath;
            validFileDialog.Filter = "入力ファイル(*.xlsx)|*.xlsx";
            validFileDialog.FilterIndex = 0;
            validFileDialog.Title = "入力ファイルを選択してください。";
            validFileDialog.CheckPathExists = true;
            // ShowDialog returns a nullable bool, so a cancelled dialog (false or null) goes to
            // the else branch and returns false.
            if (validFileDialog.ShowDialog() == true) {
                var importfile = new FileInfo(validFileDialog.FileName);
                // The directory is stored as soon as a file is chosen, before any check, so even a
                // rejected file updates the starting folder for next time.
                ConfigControler.SetUserConfigValue("ImportDirectory", importfile.Directory.ToString());

                //ファイルの拡張子を取得
                if (string.Equals(importfile.Extension, ".url", StringComparison.OrdinalIgnoreCase)) {
                    MessageBox.Show("インターネットショートカットファイルが選択されています。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                // The file is read into a new entity so that a failed read does not replace the
                // entity already shown.
                var tempImportEntity = new ImportEntity();
                try {
                    //取込ファイル読み込みリングをセットアップ
                    using (FormLoadingRing form = new FormLoadingRing(
                        new DoWorkEventHandler(
                            delegate (object sender, DoWorkEventArgs e) {
                                //リングを出してから、Excelの読み込み
                                tempImportEntity.UpdateFileContents(importfile.FullName);
                            }),
                        null)) {
                        //リングダイアログを最前面で表示。Excel処理が終わったら、ここを閉じます
                        form.ShowDialog();
                    }
                }
                catch (Exception ex) {
                    //"encrypt"という文字を含むエラーメッセージが出力された場合は、
                    //ユーザーにパスワードの解除、または、アクセス許可の制限を解除するように促す
                    if (ex.ToString().Contains("encrypt")) {
                        // An exception whose text contains "encrypt" is treated as a protected
                        // file: only a warning is shown and no log file is written.
                        MessageBox.Show("ファイルのインポートに失敗しました。\nファイルが暗号化されている可能性があります。\nパスワード/アクセス許可の制限を解除してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }

                    // Other failures are logged under a "Log" folder inside the configured root
                    // save directory, or inside the Desktop when that setting is null, empty or
                    // missing, and the full exception text is then shown to the user.
                    var rootDirPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (rootDirPath == null ||
                        !Directory.Exists(rootDirPath)) {
                        rootDirPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }

                    rootDirPath = Path.Combine(rootDirPath, "Log");
                    OutputException.OutputExceptionFile(ex, rootDirPath, true);
                    ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "ファイルのインポートに失敗しました。", ex.ToString());
                    return false;
                }

                // Rejects a result with no DataSet, with no tables, or whose tables all have
                // neither rows nor columns.
                if (tempImportEntity.FileContents == null ||
                    tempImportEntity.FileContents.Tables.Count == 0 ||
                    tempImportEntity.FileContents.Tables.Cast<DataTable>().All(t => (t.Rows.Count == 0 && t.Columns.Count == 0))) {
                    MessageBox.Show("選択したファイルにはデータがありませんので、ファイル取り込みができません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                // Assigned only after the content check, because GetCombineDataTable reads the
                // contents through this field.
                this.importEntity = tempImportEntity;

                // Builds importDt behind a second loading ring; the field is set inside the work
                // handler and read after ShowDialog returns.
                using (FormLoadingRing form = new FormLoadingRing(
                    delegate (object sender, DoWorkEventArgs e) {
                        this.importDt = this.GetCombineDataTable();
                    },
                    null)) {
                    //リングダイアログを最前面で表示。Excel処理が終わったら、ここを閉じます
                    form.ShowDialog();
                }

                //テキストボックスにパスを設定
                this.tbxImportFilePath.Text = importfile.FullName;

                //明示的にいったんクリア。
                //同じDataTableを指定してResetBindings()するとDataGridがおかしくなる問題への対策
                this.dgCombineData.ItemsSource = null;
                this.dgCombineData.Items.Clear();
                // The view shows importDt as it is, so the heading row appears as the grid's first
                // row.
                this.dgCombineData.ItemsSource = this.importDt.AsDataView();

            } else {
                return false;
            }
            // True means a file was read, importDt was rebuilt and the grid rebound.
            return true;
        }

        /// <summary>
        /// 取り込むごとにDatatableを作成して、データをマッピングする
        /// </summary>
        /// <returns></returns>
        private DataTable GetCombineDataTable() {
            // A copy is taken so the added "key" column does not change the table held by
            // importEntity; row 0 of the sheet holds the heading names, not the DataColumn names.
            var targetDt = this.importEntity.FileContents.Tables[0].Copy();
            var importName = new Dictionary<string, string>();

            //1行目の名称と列名の対応を作成する
            foreach (DataColumn column in targetDt.Columns) {
                // Maps each heading text in row 0 to its real column name; when two columns share
                // a heading, the first one kept wins, e.g. columns A and B both headed "X" map "X"
                // to A.
                var name = targetDt.Rows[0][column.ColumnName].ToString();
                if (!importName.ContainsKey(name)) {
                    importName.Add(name, column.ColumnName);
                }
            }

            //key列を追加する
            var keyColumn = new DataColumn("key", typeof(string));
            // Hidden mapping marks the column as internal to the DataTable; it is shown or hidden
            // in the grid by dgCombineData_AutoGeneratingColumn.
            keyColumn.ColumnMapping = MappingType.Hidden;
            targetDt.Columns.Add(keyColumn);
            // Takes the property names whose ISKEY value equals bool.TrueString, in PropertyDt row
            // order, which fixes the order of the parts in each key.
            var keyPropertyNameList = namelistEntity.PropertyDt.AsEnumerable().Where(x => (x.Field<string>("ISKEY") == bool.TrueString)).Select(x => x.Field<string>("propertyName")).ToList();

            //取り込んだ名前情報をkeyに追加する
            for (int i = 1; i < targetDt.Rows.Count; i++) {
                var row = targetDt.Rows[i];
                // Each key starts with "-" and every key value is followed by "-"; with key
                // properties P and Q holding 3 and 12 the key is "-3-12-".
                var key = "-";

                foreach (var name in keyPropertyNameList) {
                    // A key property with no matching heading is skipped, so its part is left out
                    // of the key; with no matching headings at all the key is just "-".
                    if (importName.ContainsKey(name) && targetDt.Columns.Contains(importName[name])) {
                        key += row[importName[name]] + "-";
                    }
                }

                // This string must follow the same format as the "key" column of
                // scanednumberDataDt for the duplicate check in CheckExaminee to find matches.
                row["key"] = key;
            }

            return targetDt;
        }

        /// <summary>
        /// okボタン押下処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnRegist_Click(object sender, RoutedEventArgs e) {
            // CheckError returns an empty string when the file passes; the title checks can also
            // give null, which IsNullOrEmpty treats the same way.
            var checkError = this.CheckError();

            if (!string.IsNullOrEmpty(checkError)) {
                var message = new StringBuilder();

                message.AppendLine("取り込んだファイルにエラーがあるため、登録が出来ませんでした。");
                message.AppendLine("以下のメッセージを読んで、ファイルの修正を行ってください。");
                message.AppendLine("");
                message.AppendLine(checkError);

                // The window stays open after the message, so the user can choose a corrected file
                // with the file button and try again.
                DisplayMessageWindow.ShowDialog(message.ToString(), ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, this.Icon, this, MessageBoxResult.OK, null, Visibility.Collapsed);
                return;
            }

            using (FormLoadingRing form = new FormLoadingRing(
                delegate (object sender2, DoWorkEventArgs e2) {
                    //1行目は除去する
                    var tempImportDt = this.importDt.Copy();

                    //1行目の名称を列名にする
                    foreach (DataColumn column in tempImportDt.Columns) {
                        if (column.ColumnName != "key") {
                            // Headings become the column names so ImportCombineData can look
                            // columns up by heading; "key" keeps its name because its heading cell
                            // is empty.
                            column.ColumnName = tempImportDt.Rows[0][column.ColumnName].ToString();
                        }
                    }
                    // The heading row is removed only after the renaming loop, which reads it.
                    tempImportDt.Rows.RemoveAt(0);

                    // Receives only data rows, named by heading, plus the same four entities the
                    // window was built with.
                    var combineTest = new CombineTest();
                    combineTest.ImportCombineData(
                                            tempImportDt,
                                            this.sheetInfoEntity,
                                            this.scannedDataEntity,
                                            this.questionSettingEntity,
                                            this.namelistEntity);
                },
                null)) {
                //リングダイアログ表示
                form.ShowDialog();
            }

            // Setting DialogResult closes the dialog with a result of true; this runs only after
            // the ring has closed.
            this.DialogResult = true;
        }

        /// <summary>
        /// エクセルもどきフォーマットが正しいか
        /// </summary>
        /// <returns>エラーメッセージ</returns>
        private string CheckError() {
            var errorMessageSb = new StringBuilder();
            // The column count and heading checks run first and return at once on error, because
            // the later checks index columnNameDic by heading name and need every required heading
            // present.
            var errorMessage = this.CheckTitleCount();

            if (!string.IsNullOrEmpty(errorMessage)) {
                return errorMessage;
            }

            errorMessage = this.CheckTitleName();
            if (!string.IsNullOrEmpty(errorMessage)) {
                return errorMessage;
            }

            var columnNameDic = new Dictionary<string, string>();
            // Maps heading text to column name; the "key" column's heading cell is DBNull, whose
            // text is empty, so the empty string maps to "key".
            foreach (DataColumn column in this.importDt.Columns) {
                columnNameDic.Add(this.importDt.Rows[0][column.ColumnName].ToString(), column.ColumnName);
            }

            // All three content checks run behind one ring and their messages are joined;
            // CheckExaminee's text already ends in blank lines, so it is appended without an extra
            // line break.
            using (FormLoadingRing form = new FormLoadingRing(
                delegate (object sender, DoWorkEventArgs e) {
                    errorMessage = this.CheckExaminee(columnNameDic);
                    if (!string.IsNullOrEmpty(errorMessage)) {
                        errorMessageSb.Append(errorMessage);
                    }

                    errorMessage = this.CheckMark(columnNameDic);
                    if (!string.IsNullOrEmpty(errorMessage)) {
                        errorMessageSb.AppendLine(errorMessage);
                    }

                    errorMessage = this.CheckFreeFormat(columnNameDic);
                    if (!string.IsNullOrEmpty(errorMessage)) {
                        errorMessageSb.AppendLine(errorMessage);
                    }
                },
                null)) {
                //リング表示
                form.ShowDialog();
            }
            return errorMessageSb.ToString();
        }

        /// <summary>
        /// 列数の確認
        /// </summary>
        /// <returns></returns>
        private string CheckTitleCount() {
            // The expected count is the key properties, plus 2 for the 氏名 column and the hidden
            // "key" column that importDt carries, plus the used questions; with 2 key properties
            // and 5 questions, importDt must have 9 columns, so the file itself must have 8.
            var titleCount = namelistEntity.GetKeyPropertyNameList().Count + 2 + questionSettingEntity.GetUsesQuestionNameList().Count();
            if (titleCount != importDt.Columns.Count) {
                return "列数が合っていません。\n" + String.Join("・", namelistEntity.GetKeyPropertyNameList()) + "・氏名列，設問列が合っているか確認をしてください。";
            }
            return null;
        }

        /// <summary>
        /// タイトル名の確認
        /// </summary>
        /// <returns></returns>
        private string CheckTitleName() {
            // Gathers every row 0 heading, then lists each missing required heading (key
            // properties, then 氏名, then used question names) joined with full-width commas; the
            // result is an empty string when none are missing.
            var sb = new StringBuilder();
            var colunmList = new List<string>();

            foreach (DataColumn column in this.importDt.Columns) {
                colunmList.Add(this.importDt.Rows[0][column.ColumnName].ToString());
            }

            foreach (var name in namelistEntity.GetKeyPropertyNameList()) {
                if (!colunmList.Contains(name)) {
                    if (sb.Length > 0) {
                        sb.Append("，");
                    }
                    sb.Append(name);
                }
            }

            if (!colunmList.Contains("氏名")) {
                if (sb.Length > 0) {
                    sb.Append("，");
                }
                sb.Append("氏名");
            }

            foreach (var name in questionSettingEntity.GetUsesQuestionNameList()) {
                if (!colunmList.Contains(name)) {
                    if (sb.Length > 0) {
                        sb.Append("，");
                    }
                    sb.Append(name);
                }
            }

            if (sb.Length > 0) {
                sb.AppendLine("が1行目（列名）に設定されていません。");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 受験者チェック
        /// </summary>
        /// <param name="columnNameDic">取り込みファイルの各列名</param>
        /// <returns>エラーメッセージ</returns>
        private string CheckExaminee(Dictionary<string, string> columnNameDic) {
            var errorMessageSb = new StringBuilder();
            var errorRowSb = new StringBuilder();

            // Uses the same ISKEY filter as GetCombineDataTable, so the properties compared here
            // are the ones that make up each row's key.
            var keyList = namelistEntity.PropertyDt.AsEnumerable().Where(x => (x.Field<string>("ISKEY") == bool.TrueString)).Select(x => x.Field<string>("propertyName")).ToList();

            //名簿に登録されていない受験者がいないかのチェック
            foreach (DataRow row in importDt.Rows) {
                // Row 0 is the heading row and is skipped; a data row is an error when no
                // name-list row matches all of its key property values and its 氏名 value.
                if (this.importDt.Rows.IndexOf(row) > 0) {
                    var recipients = namelistEntity.DisplayNamelistDt.AsEnumerable();
                    foreach (var propwerTyName in keyList) {
                        // The comparison is an exact text match, so for example "01" in the file
                        // does not match "1" in the name list.
                        recipients = recipients.Where(x => x.Field<string>(propwerTyName) == row[columnNameDic[propwerTyName]].ToString());
                    }

                    //登録されている名簿と氏名が不一致の場合もエラーとする
                    recipients = recipients.Where(x => x.Field<string>("氏名") == row[columnNameDic["氏名"]].ToString());
                    if (recipients.Count() == 0) {
                        if (errorRowSb.Length > 0) {
                            errorRowSb.Append("，");
                        }

                        // Reports the grid row number, row index plus 1, so the numbers match the
                        // grid's row headers.
                        errorRowSb.Append((this.importDt.Rows.IndexOf(row) + 1).ToString() + "行目");
                    }
                }
            }
            if (errorRowSb.Length > 0) {
                errorMessageSb.AppendLine("登録されている名簿と不一致です。\n名簿を確認してください。");
                errorMessageSb.AppendLine(errorRowSb.ToString());
                errorMessageSb.AppendLine();

                // A new builder is started so the next section's row list does not include these
                // rows.
                errorRowSb = new StringBuilder();
            }

            //ファイル内で受験者が重複していないか。1行目はタイトル欄なので除外
            var duplicateKeyList = importDt.AsEnumerable()
                                .GroupBy(x => x.Field<string>("key"))
                                .Where(x => x.Count() > 1)
                                .Select(group => group.Key).ToList();

            foreach (var data in duplicateKeyList) {
                var errorRow = "";
                List<DataRow> dr = importDt.AsEnumerable().Where(x => x.Field<string>("key") == data).ToList();

                foreach (var row in dr) {
                    if (errorRow.Length > 0) {
                        errorRow += "と";
                    }
                    errorRow += (this.importDt.Rows.IndexOf(row) + 1).ToString() + "行目";
                }
                if (errorRowSb.Length > 0) {
                    errorRowSb.Append("，");
                }
                errorRowSb.Append(errorRow);
            }

            if (errorRowSb.Length > 0) {
                errorMessageSb.AppendLine("登録しようとしている番号欄がファイル内で重複しています。");
                errorMessageSb.AppendLine(errorRowSb.ToString());
                errorMessageSb.AppendLine();
                errorRowSb = new StringBuilder();
            }

            //登録されている採点結果と受験者番号が重複していないか
            var recipientList = from import in importDt.AsEnumerable()
                                join scannedData in scanednumberDataDt.AsEnumerable()
                                on import.Field<string>("key") equals scannedData.Field<string>("key")
                                select new { key = import.Field<string>("key") };

            foreach (var data in recipientList) {
                var warnung = importDt.AsEnumerable().Where(x => x.Field<string>("key") == data.key).FirstOrDefault();
                if (warnung != null) {
                    if (errorRowSb.Length > 0) {
                        errorRowSb.Append("，");
                    }

                    errorRowSb.Append((this.importDt.Rows.IndexOf(warnung) + 1).ToString() + "行目");
                }
            }
            if (errorRowSb.Length > 0) {
                errorMessageSb.AppendLine("登録されている採点結果の番号欄と重複しています。\n採点結果画面で確認をしてください。");
                errorMessageSb.AppendLine(errorRowSb.ToString());
                errorMessageSb.AppendLine();
            }
            return errorMessageSb.ToString();
        }

        /// <summary>
        /// マーク欄のチェック
        /// </summary>
        /// <param name="columnNameDic">取り込みファイルの各列名</param>
        /// <returns>マーク欄が正しくない行数</returns>
        private string CheckMark(Dictionary<string, string> columnNameDic) {
            // Keyed by grid row number so that all errors from several questions on one row are
            // listed together, sorted by row at the end.
            var markRowDic = new Dictionary<int, List<string>>();
            var questionNameList = questionSettingEntity.GetUsesQuestionNameList();
            var displayDt = questionSettingEntity.DisplayQuestionSettingDt;

            foreach (var questionName in questionNameList) {
                var markedRow = CombineTest.GetFreeformatQuestionRow(displayDt, questionName);
                // The scoring type is stored as an integer string and cast to the enum; numMark,
                // judgeByUser and Skip questions are skipped, so the remaining types are checked
                // as choice marks.
                var markType = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(markedRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                if (markType == QuestionSettingEntity.ScoringTypeEnum.numMark ||
                    markType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser ||
                    markType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser ||
                    markType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser ||
                    markType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser ||
                    markType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser ||
                    markType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser ||
                    markType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser ||
                    markType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser ||
                    markType == QuestionSettingEntity.ScoringTypeEnum.Skip) {
                    continue;
                }

                var markRow = displayDt.AsEnumerable().Where(
                                                      r => r.Field<string>(QuestionSettingEntity.GetColumnName_displayTable_QuestionName()) == questionName).FirstOrDefault();
                // The allowed choices are the question's Choices value split on '|'.
                var choiceArr = markRow[QuestionSettingEntity.GetColumnName_displayTable_Choices()].ToString().Split('|');
                foreach (DataRow row in importDt.Rows) {
                    if (importDt.Rows.IndexOf(row) > 0) {

                        //エラー内容
                        var errorMessage = "";
                        //エラーのある行
                        var errorRow = importDt.Rows.IndexOf(row) + 1;
                        //全角入力されたとしても判定するよう半角に変換する
                        var importstring = Strings.StrConv(row[columnNameDic[questionName]].ToString(), VbStrConv.Narrow, 1041);
                        var importChoiseArr = importstring.Split('|');

                        //選択肢に含まれている値か
                        foreach (var choise in importChoiseArr) {
                            if (choise.Length > 0 &&
                                !choiceArr.Contains(choise)) {
                                errorMessage = "マーク欄の選択肢に含まれていない値が設定されています。";
                                break;
                            }
                        }

                        //数値リストに|があり、最初の通過がエラーでないなら選択肢の順番をチェック
                        if (importstring.Contains("|") && errorMessage.Length == 0) {
                            var duplicateChoise = importChoiseArr.GroupBy(name => name)
                                                .Where(name => name.Count() > 1)
                                                .Select(group => group.Key).ToList();

                            //重複している選択が数値リストにないか
                            if (duplicateChoise.Count > 0) {
                                errorMessage = "選択肢が重複しています。";
                            }

                            //ひとつでも重複しているならなら、順番をチェックしない
                            if (errorMessage.Length == 0) {
                                // Rebuilds the cell's values in the settings' order; with choices
                                // "1|2|3|4" and a cell "3|1" this gives "1|3", which differs from
                                // the cell, so the message suggests "1|3".
                                var baseChoise = "";
                                foreach (var choise in choiceArr) {
                                    if (importChoiseArr.Contains(choise)) {
                                        if (baseChoise.Length > 0) {
                                            baseChoise += "|";
                                        }
                                        baseChoise += choise;
                                    }
                                }

                                if (importstring != baseChoise) {
                                    errorMessage = "選択肢の順番が正しくありません。修正）" + baseChoise;
                                }
                            }
                        }

                        if (errorMessage.Length > 0) {
                            // Each row keeps at most one message per question, because every test
                            // above stops at the first error it sets.
                            if (markRowDic.ContainsKey(errorRow)) {
                                markRowDic[errorRow].Add(questionName + "：" + errorMessage);
                            }
                            else {
                                markRowDic.Add(errorRow, new List<string>() { questionName + "：" + errorMessage });
                            }
                        }
                    }
                }
            }

            // Lists each bad row number followed by one line per message, under a heading line; an
            // empty string means no mark errors.
            if (markRowDic.Count > 0) {
                StringBuilder sb = new StringBuilder();
                var sortMarkRowList = markRowDic.OrderBy(x => x.Key);

                foreach (var item in sortMarkRowList) {
                    sb.Append(item.Key);
                    sb.AppendLine("行目");

                    foreach (var error in item.Value) {
                        sb.AppendLine(error);
                    }
                }
                return "マーク欄に不備があるため登録できません。\n" + sb.ToString();
            }
            return "";
        }

        /// <summary>
        /// 記述欄のチェック
        /// </summary>
        /// <param name="columnNameDic">取り込みファイルの各列名</param>
        /// <returns>記述欄が正しくない行数</returns>
        private string CheckFreeFormat(Dictionary<string, string> columnNameDic) {
            var freeformatRowDic = new Dictionary<int, List<string>>();

            var questionNameList = questionSettingEntity.GetUsesQuestionNameList();
            var displayDt = questionSettingEntity.DisplayQuestionSettingDt;
            foreach (var questionName in questionNameList) {
                var markRow = CombineTest.GetFreeformatQuestionRow(displayDt, questionName);
                var markType = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(markRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                // Only judgeByUser and Skip questions are checked here; numMark questions are
                // checked by neither this method nor CheckMark.
                if (markType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser &&
                        markType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser &&
                        markType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser &&
                        markType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser &&
                        markType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser &&
                        markType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser &&
                        markType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser &&
                        markType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser &&
                        markType != QuestionSettingEntity.ScoringTypeEnum.Skip) {
                    continue;
                }
                string[] itemArray = markRow.Field<string>(QuestionSettingEntity.GetColumnName_displayTable_Score()).Split(',');
                // The maximum score is the first comma-separated item of the question's Score
                // value, e.g. "10,5" gives 10.
                decimal maxScore = decimal.Parse(itemArray.DefaultIfEmpty("0").First());

                foreach (DataRow row in importDt.Rows) {
                    if (importDt.Rows.IndexOf(row) > 0) {
                        //エラー内容
                        var errorMessage = "";
                        decimal score = 0;
                        //文字列チェック（全角入力されたとしても判定するよう半角に変換する）
                        var checkNumStr = Strings.StrConv(row.Field<string>(columnNameDic[questionName]), VbStrConv.Narrow, 1041);
                        if (checkNumStr== null ||
                             checkNumStr.Length == 0) {
                            errorMessage = "未採点です。";
                        } else if (decimal.TryParse(checkNumStr, out score)) {
                            //数値チェック
                            if (maxScore < score) {
                                errorMessage = "配点より高い点数が入力されています。";
                            } else if (score < 0) {
                                errorMessage = "マイナスの点数が入力されています。";
                            }
                        }
                        else {
                            //数値以外
                            errorMessage = "点数以外の値が入力されています。";
                        }
                        if (errorMessage.Length > 0) {
                            var errorRow = importDt.Rows.IndexOf(row) + 1;
                            if (freeformatRowDic.ContainsKey(errorRow)) {
                                freeformatRowDic[errorRow].Add(questionName + "：" + errorMessage);
                            }
                            else {
                                freeformatRowDic.Add(errorRow, new List<string>() { questionName + "：" + errorMessage });
                            }
                        }
                    }
                }
            }
            // Builds the same per-row listing as CheckMark under its own heading line; an empty
            // string means every free-format cell passed.
            if (freeformatRowDic.Count > 0) {
                StringBuilder sb = new StringBuilder();
                var sortFreeformatRowList = freeformatRowDic.OrderBy(x => x.Key);

                foreach (var item in sortFreeformatRowList) {
                    sb.Append(item.Key);
                    sb.AppendLine("行目");

                    foreach (var error in item.Value) {
                        sb.AppendLine(error);
                    }
                }
                return "記述欄に不備があるため登録できません。\n" + sb.ToString();
            }
            return "";
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // Closes the dialog with a result of false without importing anything.
            this.DialogResult = false;
        }
    }
}
