/*
 * Runs a modal dialog that lets the user pick an .xlsx or .csv file, loads its tables into a
 * Definition.ImportEntity, and maps each expected import item to a column of the chosen sheet.
 * Window_Loaded opens the file dialog through SetImportFile and closes the window when no usable
 * file is chosen. Choosing a sheet rebuilds the grid, one UcImportFile mapping row per item in
 * pnlAttribute, and the title-row and range combo boxes, which the title checkbox handlers and
 * SetRangeComboBox keep consistent. Mapping row i is paired with importItemList[i]; any rows
 * beyond that are added columns. btnOK_Click builds the mapping, runs the alert checks in
 * ImporterIF.Importer, and then fills importDt, titleDt and importItemList for the caller before
 * setting DialogResult to true.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ImporterUI
{
    /// <summary>
    /// Excel取込ウィンドウ
    /// </summary>
    public partial class ImportFileWindow : System.Windows.Window
    {
        /// <summary>
        /// アラートの種類
        /// </summary>
        public enum ImportAlert
        {
            /// <summary>
            /// Chooses which alert check btnOK_Click runs. lawData also changes how Window_Loaded
            /// builds the items, the default name from GetColumnName, and the range lists, which
            /// then start with an extra row 1. questionSettingOld adds a table conversion after
            /// import.
            /// </summary>
            nameList = 0,
            questionSetting = 1,
            questionSettingOld = 2,
            lawData = 3,
            questionnaire = 4,
        }

        /// <summary>
        /// 入力ファイルの種類
        /// </summary>
        public enum ImportFileType
        {
            /// <summary>
            /// Only selects the file filter that SetImportFile puts in the open dialog.
            /// </summary>
            excel = 0,
            csv = 1,
            both = 2,
        }

        /// <summary>
        /// エクセルファイルデータセット
        /// </summary>
        public Definition.ImportEntity importEntity;

        /// <summary>
        /// 入力ファイル項目情報リスト
        /// </summary>
        public List<Definition.ImportEntity.ImportItem> importItemList;
        /// <summary>
        /// インポートファイルテーブルデータセット
        /// </summary>
        public System.Data.DataTable importDt;
        /// <summary>
        /// タイトル行パターンの名前取得テーブル
        /// </summary>
        public System.Data.DataTable titleDt;

        /// <summary>
        /// タイトル行使用の有無
        /// </summary>
        private bool usesTitleRowCheck = false;
        /// <summary>
        /// 列編集による列追加の有無
        /// </summary>
        private bool canAddColumn = false;

        // 0埋め編集
        private bool usesAddDigitZeroCheck;
        // 取込範囲指定
        private bool usesRangeRowCheck;
        /// <summary>
        /// エクセル取込ウィンドウのタイプ
        /// </summary>
        private ImportFileType importFileType;
        /// <summary>
        /// アラートの種類
        /// </summary>
        private ImportAlert importAlert;
        /// <summary>
        /// インポートの対象になる区分
        /// </summary>
        private string sheetType = null;
        /// <summary>
        /// Read for the scanning side in lawData mode, so it must be non-null there. It is also
        /// passed to the question-setting and questionnaire checks and to the old-format
        /// conversion.
        /// </summary>
        private Definition.SheetInfoEntity sheetInfoEntity = null;


        /// <summary>
        /// 課題の追加が可能かどうか
        /// </summary>
        private bool canAddCategoryFlag = true;

        // エラーチェック用データセット
        private System.Data.DataSet errorCheckDs = null;

        /// <summary>
        /// シートの個数
        /// </summary>
        public int readSheetCount = 0;

        /// <summary>
        /// Public and set by the caller after construction. It is only forwarded, together with
        /// readSheetCount, to the question-setting alert check.
        /// </summary>
        public bool isDisplayReadSheetNotGroup = false;

        /// <summary>
        /// Supplies the pages and groups that become the import items in lawData mode, so it must
        /// be non-null there.
        /// </summary>
        private Definition.ScannedDataEntity scannedDataEntity;

        /// <summary>
        /// Only forwarded to the question-setting alert check.
        /// </summary>
        private bool isFrameLess;

        /// <summary>
        /// 列名リスト
        /// </summary>
        private List<string> displayColumnNameList;

        /// <summary>
        /// Excel取込ウィンドウ：コンストラクタ
        /// </summary>
        ///<param name="importItemList">
        ///入力ファイル項目情報
        ///</param>
        ///<param name="usesAddDigitZeroCheck">
        ///0埋めの要否を示すフラグ
        ///</param>
        ///<param name="usesRangeRowCheck">
        ///取込行指定の要否を示すフラグ
        ///</param>
        ///<param name="usesTitleRowCheck">
        ///タイトル行選択の要否を示すフラグ
        ///</param>
        ///<param name="canAddColumn">
        ///列の編集を許可するか否かを示すフラグ
        ///</param>
        ///<param name="importFileType">
        ///入力対象を「excel」「csv」「both」で渡す
        ///</param>
        ///<param name="importAlert">
        ///アラートの種類
        ///</param>
        /// <param name="_canAddCategoryFlag">
        /// 分類の追加か可能かどうか
        /// </param>
        public ImportFileWindow(List<Definition.ImportEntity.ImportItem> importItemList, bool usesAddDigitZeroCheck, bool usesRangeRowCheck, bool usesTitleRowCheck, bool canAddColumn, ImportFileType importFileType,bool isFrameLess, ImportAlert importAlert = ImportAlert.nameList, Definition.SheetInfoEntity sheetInfoEntity = null, string sheetType = null, System.Data.DataSet errorCheckDs = null, bool _canAddCategoryFlag = true, Definition.ScannedDataEntity scannedDataEntity = null)
        {
            //Iniitialize
            this.InitializeComponent();

            // These flags only take effect in Window_Loaded, which hides the matching panels,
            // because the controls depend on a file that has not been chosen yet.
            this.usesAddDigitZeroCheck = usesAddDigitZeroCheck;
            this.usesRangeRowCheck = usesRangeRowCheck;
            this.usesTitleRowCheck = usesTitleRowCheck;

            //Set
            this.canAddColumn = canAddColumn;
            // The caller's list object is kept, not replaced. In lawData mode Window_Loaded
            // appends to it, so the caller's list grows too. btnOK_Click later replaces the field
            // with the edited list.
            this.importItemList = importItemList;
            this.importFileType = importFileType;

            //Set
            this.importAlert = importAlert;
            this.sheetType = sheetType;
            this.sheetInfoEntity = sheetInfoEntity;
            this.errorCheckDs = errorCheckDs;
            this.canAddCategoryFlag = _canAddCategoryFlag;
            this.scannedDataEntity = scannedDataEntity;
            this.isFrameLess = isFrameLess;
        }

        /// <summary>
        /// 画面ロード時の処理
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset on every load. It is filled only in lawData mode, where setTitleRow matches
            // these names against the title row cells.
            this.displayColumnNameList = new List<string>();
            if (this.importAlert == ImportAlert.lawData)
            {
                // 「タイトル行」を「行目の内容から有効な列を自動で選択」に書き換え
                this.cbxTitle.Visibility = Visibility.Collapsed;
                // A scanning side of 0 makes the loop read two pages; any other value reads only
                // the first page.
                int page = 1;
                int scanningSide = this.sheetInfoEntity.GetScanningSide();
                if (scanningSide == 0)
                {
                    page = 2;
                }
                for (int i = 1; i <= page; i++)
                {
                    // Page i is read at index i - 1, so the sheet pages must hold at least as many
                    // entries as the page count.
                    var sheetPage = this.scannedDataEntity.GetSheetPage();
                    var sheetPageDr = sheetPage[i - 1];
                    // When the indexed page is SN-0431 and a page follows it, the next page is
                    // used instead.
                    if (sheetPage.Length > i && sheetPage[i - 1]["sheetType"].ToString() == "SN-0431")
                    {
                        sheetPageDr = sheetPage[i];
                    }
                    var inPageId = Convert.ToInt32(sheetPageDr["scannedDataPageID"]);
                    var groupDtList = this.scannedDataEntity.GetGroups(inPageId);
                    // Names already seen on an earlier page are skipped, so each display name
                    // yields one locked, non-key item with an empty format. For example, groups A,
                    // B on page 1 and B, C on page 2 append A, B, C after any items the caller
                    // passed.
                    foreach (var groupDr in groupDtList)
                    {
                        string displayName = groupDr.Field<string>("displayName");
                        if (this.displayColumnNameList.Contains(displayName))
                        {
                            continue;
                        }
                        this.displayColumnNameList.Add(displayName);
                        // The items are appended at the end, but setTitleRow addresses the first
                        // displayColumnNameList.Count mapping rows by position and treats them as
                        // these names.
                        this.importItemList.Add(SetImportItem(displayName, "", true, false));
                    }
                }
                // Relabels the title row text for lawData, where the title checkbox is hidden but
                // btnOK_Click still always uses the title row.
                this.tblockTitle.Text = "行目の内容から取込対象列を自動で選択";
            }
            else
            {
                // The automatic column-matching button only exists in lawData mode.
                this.TitleChangeBtn.Visibility = Visibility.Collapsed;
            }

            // If the dialog is cancelled or the file is rejected, the window closes without a
            // DialogResult, so the caller's ShowDialog returns false.
            if (!SetImportFile())
            {
                this.Close();
                return;
            }

            // Hides the option panels the caller did not ask for. The checkbox values are still
            // read later, so a hidden checkbox keeps whatever state is restored below.
            if (!usesTitleRowCheck)
            {
                spnlTitle.Visibility = Visibility.Collapsed;

            }

            if (!usesAddDigitZeroCheck)
            {
                cbxAddDigit.Visibility = Visibility.Collapsed;
            }
            if (!usesRangeRowCheck)
            {
                spnlRange.Visibility = Visibility.Collapsed;
            }

            // The saved value comes from btnOK_Click as bool?.ToString(), giving "True" or
            // "False". When the value is empty, the title row defaults to checked. Setting
            // IsChecked raises cbxTitle_Checked or cbxTitle_Unchecked. These handlers can work
            // because SetImportFile already selected sheet 0 and built the combos.
            var isCheckedTitleRow = Core.ConfigControler.GetUserConfigValue("isCheckedTitleRow", "");
            if (isCheckedTitleRow != null && isCheckedTitleRow.Length > 0 && usesTitleRowCheck)
            {
                cbxTitle.IsChecked = bool.Parse(isCheckedTitleRow);
            }
            else if(usesTitleRowCheck)
            {
                cbxTitle.IsChecked = true;
            }


            // Restores the zero-padding choice only when a value was saved; otherwise the checkbox
            // keeps its designed default.
            var isCheckedAddDigitZero = Core.ConfigControler.GetUserConfigValue("isCheckedAddDigitZero", "");
            if (isCheckedAddDigitZero != null && isCheckedAddDigitZero.Length > 0)
            {
                cbxAddDigit.IsChecked = bool.Parse(isCheckedAddDigitZero);
            }



            // タイトル行がない場合、「タイトル行あり」のチェックを自動で外し。
            if (cmbTitleRow.SelectedValue == null)
            {
                cbxTitle.IsChecked = false;
                cbxTitle.IsEnabled = false;
            }

            return;
        }

        /// <summary>
        /// インポートファイル指定ダイアログ表示
        /// </summary>
        private bool SetImportFile()
        {
            //初期取込フォルダ設定
            var initialPath = Core.ConfigControler.GetUserConfigValue("ImportDirectory", "");
            // Falls back to the user's Documents folder when no folder is saved or the saved one
            // no longer exists.
            if (initialPath == null || initialPath.Length == 0 || !System.IO.Directory.Exists(initialPath))
            {
                initialPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            //取込ダイアログ
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.FileName = "";
            ofd.InitialDirectory = initialPath;
            // The filter follows importFileType. Each case holds a single entry, so the filter
            // index does not change which entry is shown.
            switch (this.importFileType)
            {
                case ImportFileType.excel:
                    ofd.Filter = "入力ファイル(*.xlsx)|*.xlsx";
                    break;
                case ImportFileType.csv:
                    ofd.Filter = "入力ファイル(*.csv)|*.csv";
                    break;
                case ImportFileType.both:
                    ofd.Filter = "入力ファイル(*.xlsx;*.csv)|*.xlsx;*.csv";
                    break;
            }
            ofd.FilterIndex = 0;
            ofd.Title = "入力ファイルを選択してください。";
            ofd.CheckPathExists = true;

            //ファイルダイアログ表示
            if (ofd.ShowDialog() == true)
            {
                //フォルダ情報保管
                System.IO.FileInfo info = new System.IO.FileInfo(ofd.FileName);
                // The folder is saved before the file is validated, so even a rejected file
                // changes the folder offered next time.
                Core.ConfigControler.SetUserConfigValue("ImportDirectory", info.Directory.ToString());

                // インターネットショートカットファイルのチェック
                if (string.Equals(info.Extension, ".url", StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show(
                        "インターネットショートカットファイルが選択されています。",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return false;
                }

                //インポートファイルデータセット情報登録
                Definition.ImportEntity tmpImportEntity = new Definition.ImportEntity();
                try
                {
                    // Failures take one of two paths. Exceptions whose text contains "encrypt"
                    // only get the password/permission message. Every other failure is written to
                    // a Log folder under RootSaveDirectoryPath, or under the Desktop when that
                    // path is unset or missing, and is then shown with its full text.
                    tmpImportEntity.UpdateFileContents(info.FullName);
                }
                catch (Exception ex)
                {
                    if (ex.ToString().Contains("encrypt"))
                    {
                        MessageBox.Show(
                            "ファイルのインポートに失敗しました。\n" +
                            "ファイルが暗号化されている可能性があります。\n" +
                            "パスワード/アクセス許可の制限を解除してください。",
                            Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return false;
                    }
                    else
                    {
                        var logOutputDirectory = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                        // An empty saved path fails the Directory.Exists test, so it also falls
                        // back to the Desktop.
                        if (logOutputDirectory == null || !System.IO.Directory.Exists(logOutputDirectory))
                        {
                            logOutputDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                        }
                        logOutputDirectory = System.IO.Path.Combine(logOutputDirectory, "Log");
                        Core.OutputException.OutputExceptionFile(ex, logOutputDirectory, true);
                        Core.Forms.ErrorMessageWindow.Show(
                            this,
                            Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                            "ファイルのインポートに失敗しました。",
                            ex.ToString());
                        return false;
                    }
                }

                //カラムが１件も無い場合のみ「取り込むデータがありませんでした。」を表示
                if (tmpImportEntity.FileContents == null || tmpImportEntity.FileContents.Tables.Count == 0
                    || tmpImportEntity.FileContents.Tables.Cast<System.Data.DataTable>().All(t => t.Rows.Count == 0 && t.Columns.Count == 0))
                {
                    MessageBox.Show(
                        "取り込むデータがありませんでした。" + System.Environment.NewLine +
                        "ファイルが空のようです。" + System.Environment.NewLine +
                        "ファイルの内容をご確認の上、再度インポートしてください。",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return false;
                }
                if (this.importAlert == ImportAlert.lawData)
                {
                    // 読み込まれてきたファイルがヘッダー行しか読み込めなかった場合にはメッセージを表示させて離脱する。
                    if (tmpImportEntity.FileContents.Tables.Count == 1 && tmpImportEntity.FileContents.Tables[0].Rows.Count == 1)
                    {
                        MessageBox.Show(
                            "取り込むデータがありませんでした。" + System.Environment.NewLine +
                            "ファイルがヘッダー行のみのようです。" + System.Environment.NewLine +
                            "ファイルの内容をご確認の上、再度インポートしてください。",
                            Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        return false;
                    }
                }

                // Each earlier rejection returns before this point, so the data already loaded
                // stays in place when the import button picks a file that fails those checks.
                importEntity = tmpImportEntity;

                //使用ファイルパスを画面に表示
                tbxImportFilePath.Text = info.FullName;

                //対象シートコンボボックス生成
                cmbTargetSheet.ItemsSource = null;
                cmbTargetSheet.Items.Clear();

                //入力ファイルから行が取得できなかった時、メッセージを出す
                if (!(importEntity.FileContents.Tables[0].Rows.Count > 0))
                {
                    MessageBox.Show(
                            "選択ファイルにはインポートする行がありません" + System.Environment.NewLine +
                            "登録ができません。",
                            Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Information);
                    return false;
                }
                else
                {
                    // Changing the selection from none to index 0 raises
                    // cmbTargetSheet_SelectionChanged, which builds the grid, the mapping rows and
                    // the row combos for that sheet.
                    cmbTargetSheet.ItemsSource = importEntity.GetFileContentsTableNameList();
                    cmbTargetSheet.SelectedIndex = 0;
                }

                // True tells Window_Loaded to keep the window open. btnImportFile_Click ignores
                // the result.
                return true;
            }

            // Reached only when the dialog is cancelled.
            return false;
        }

        /// <summary>
        /// DataGridの行番号を表示する処理
        /// </summary>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Headers are 1-based, so they match the row numbers offered in the title-row and
            // range combo boxes.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        /// <summary>
        /// Rebuilds the whole mapping panel for the selected sheet, which discards any earlier
        /// column choices. The range combos are rebuilt through the title-row selection and the
        /// checkbox handlers.
        /// </summary>
        private void cmbTargetSheet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //対象シートが無い場合は、処理を抜ける
            if (cmbTargetSheet.SelectedValue == null)
            {
                // The selection is null while the sheet list is being cleared in SetImportFile.
                return;
            }

            //エクセルグリッド作成
            dgNameList.ItemsSource = null;
            dgNameList.Items.Clear();
            dgNameList.ItemsSource = importEntity.FileContents.Tables[cmbTargetSheet.SelectedValue.ToString()].DefaultView;

            //エクセルファイルから列情報を取得
            pnlAttribute.Children.Clear();
            // The column names of the selected sheet; every mapping row offers these in this
            // order.
            var tablesColumnData = this.importEntity.GetFileContentsTablesColumnNameList(cmbTargetSheet.SelectedValue.ToString());

            // 列
            int compound_tagAttribute = 0;
            Boolean isSettingEnd = false;
            List<string> columnNameList;
            foreach (var item in importItemList)
            {
                columnNameList = new List<string>();
                // A new list per row, so "登録しない" is appended only for non-key items; key items
                // must always map to a column.
                columnNameList.AddRange(tablesColumnData.ToArray());

                if (!item.key)
                {
                    columnNameList.Add("登録しない");
                }
                //入力列情報設定追加
                var ucImportFile = new UcImportFile(item.importItemName, columnNameList);


                // When categories cannot be added, non-key rows are fixed to "登録しない" and disabled.
                // They still advance the column counter below.
                if (!canAddCategoryFlag && !item.key)
                {

                    ucImportFile.cmbAttribute.SelectedIndex = (columnNameList.Count - 1);
                    ucImportFile.IsEnabled = false;
                }
                else if (!item.key & isSettingEnd)
                {
                    ucImportFile.cmbAttribute.SelectedIndex = (columnNameList.Count - 1);
                }
                else
                {
                    ucImportFile.cmbAttribute.SelectedIndex = compound_tagAttribute;
                }

                if (compound_tagAttribute < tablesColumnData.Count - 1)
                {
                    compound_tagAttribute++;
                }
                else
                {
                    isSettingEnd = true;
                }

                pnlAttribute.Children.Add(ucImportFile);
            }

            // Adds a row for each column beyond the item count. For example, 5 columns and 3 items
            // add two rows that select columns 3 and 4. These rows always offer "登録しない".
            if (canAddColumn && canAddCategoryFlag)
            {
                //列追加
                columnNameList = new List<string>();
                columnNameList.AddRange(tablesColumnData);
                columnNameList.Add("登録しない");

                if (tablesColumnData.Count > importItemList.Count)
                {
                    for (int i = importItemList.Count; i < tablesColumnData.Count; i++)
                    {
                        // GetColumnName scans the rows already in the panel. Each new row is added
                        // before the next call, so consecutive rows get distinct names.
                        var itemName = GetColumnName();
                        var ucImportFile = new UcImportFile(itemName, columnNameList);
                        ucImportFile.cmbAttribute.SelectedIndex = i;
                        pnlAttribute.Children.Add(ucImportFile);
                    }
                }
            }

            //タイトル行数コンボボックス作成
            List<int> titleRowNumList = new List<int>();
            // Offers rows 1 to Rows.Count - 1 as the title row, so at least one row follows the
            // title. For example, a 4-row sheet offers 1, 2 and 3, and a 1-row sheet offers none.
            for (int i = 0; i < importEntity.FileContents.Tables[cmbTargetSheet.SelectedValue.ToString()].Rows.Count - 1; i++)
            {
                titleRowNumList.Add(i + 1);
            }

            cmbTitleRow.ItemsSource = null;
            if (titleRowNumList.Count > 0)
            {
                cmbTitleRow.ItemsSource = titleRowNumList;
                // Selecting index 0 on the fresh list raises cmbTitleRow_SelectionChanged, which
                // rebuilds the range combos for this sheet.
                cmbTitleRow.SelectedIndex = 0;

                //自動で選択
                cbxTitle.IsEnabled = true;
                // Toggling on and off raises cbxTitle_Checked and then cbxTitle_Unchecked. This
                // rebuilds the range lists for the new sheet while leaving the box unchecked. An
                // already checked box raises no event here.
                if (cbxTitle.IsChecked == false)
                {
                    cbxTitle.IsChecked = true;
                    cbxTitle.IsChecked = false;
                }
            }
            else
            {
                // Unchecking can raise cbxTitle_Unchecked, which fills only the range start when
                // there are no title rows. SetRangeComboBox is then called to fill both range
                // boxes, treating the table as having no title row.
                cbxTitle.IsChecked = false;
                cbxTitle.IsEnabled = false;
                cmbTitleRow.IsEnabled = false;

                SetRangeComboBox();
            }


            if (this.importAlert == ImportAlert.lawData)
            {
                // In lawData mode, the columns are matched to the display names by the title row's
                // text. If no cell matches, the default positional mapping is kept.
                setTitleRow();
            }

        }

        /// <summary>
        /// 部署入力ファイルカラム名から、重複しないカラム名取得
        /// </summary>
        private string GetColumnName()
        {
            // The base name depends on the alert type: "分類" for question settings and
            // questionnaires, "列名" for lawData, otherwise "属性".
            string name = "属性";
            if (this.importAlert == ImportAlert.questionSetting || this.importAlert == ImportAlert.questionnaire)
            {
                name = "分類";
            }
            else if (this.importAlert == ImportAlert.lawData)
            {
                name = "列名";
            }

            string returnName = "";
            int num = 1;
            Boolean isOK = false;

            // Tries name(1), name(2) and so on. The inner loop runs one step past the last row,
            // and reaching that step means no row carries the candidate name, so it is returned.
            // For example, rows named 属性(1) and 属性(2) produce 属性(3), and an empty panel produces
            // 属性(1).
            while (!isOK)
            {
                returnName = name + "(" + num + ")";
                for (int i = 0; i <= pnlAttribute.Children.Count; i++)
                {
                    if (i == pnlAttribute.Children.Count)
                    {
                        return returnName;
                    }

                    var utrl = ((UcImportFile)pnlAttribute.Children[i]);
                    var str = utrl.attributeName.Text;

                    if (str == returnName)
                    {
                        break;
                    }
                }
                num++;
            }

            return returnName;
        }

        /// <summary>
        /// Each title row change moves the range lists so that they start after the new title row.
        /// </summary>
        private void cmbTitleRow_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetRangeComboBox();
        }

        /// <summary>
        /// 取込範囲コンボボックスの設定
        /// </summary>
        private void SetRangeComboBox()
        {
            //行数コンボボックス作成
            List<int> rowNumList = new List<int>();
            // titleRow is the 1-based number of the selected title row, or 0 when the title combo
            // is disabled. The loop below then offers only the rows after it. For example, title
            // row 2 on a 6-row sheet gives 3, 4, 5 and 6.
            int titleRow = 0;
            if (cmbTitleRow.IsEnabled == true && cmbTitleRow != null)
            {
                titleRow = cmbTitleRow.SelectedIndex + 1;
            }

            // lawData always offers row 1 first, so in that mode the range can start at the first
            // row even when a title row is selected.
            if (this.importAlert == ImportAlert.lawData)
            {
                rowNumList.Add(1);
            }

            for (int i = titleRow; i < importEntity.FileContents.Tables[cmbTargetSheet.SelectedValue.ToString()].Rows.Count; i++)
            {
                rowNumList.Add(i + 1);
            }

            // -1 marks "no selection" and never appears in the list, because every offered value
            // is 1 or more.
            int selectingNum1 = -1;
            if (cmbRange1.SelectedValue != null)
            {
                selectingNum1 = int.Parse(cmbRange1.SelectedValue.ToString());
            }

            int selectingNum2 = -1;
            if (cmbRange2.SelectedValue != null)
            {
                selectingNum2 = int.Parse(cmbRange2.SelectedValue.ToString());
            }

            // A previous choice is kept when it is still offered. Otherwise the start falls back
            // to the first row and the end to the last, so the default range covers every offered
            // row.
            cmbRange1.ItemsSource = null;
            cmbRange1.ItemsSource = rowNumList;
            if (rowNumList.Contains(selectingNum1))
            {
                cmbRange1.SelectedValue = selectingNum1;
            }
            else
            {
                cmbRange1.SelectedIndex = 0;
            }

            cmbRange2.ItemsSource = null;
            cmbRange2.ItemsSource = rowNumList;
            if (rowNumList.Contains(selectingNum2))
            {
                cmbRange2.SelectedValue = selectingNum2;
            }
            else
            {
                cmbRange2.SelectedIndex = rowNumList.Count - 1;
            }
        }

        /// <summary>
        /// インポートファイルボタンクリック時の処理
        /// </summary>
        private void btnImportFile_Click(object sender, RoutedEventArgs e)
        {
            SetImportFile();
        }

        /// <summary>
        /// OKボタンクリック時の処理
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // An empty list means every row chose "登録しند". In that case the dialog stays open
            // without a message.
            var list = CreateImportItemList();
            if (list.Count == 0)
            {
                return;
            }

            //---タイトル行チェック---
            if (cbxTitle.IsChecked == true || this.importAlert == ImportAlert.lawData)
            {
                // The combo holds boxed ints, so the value is unboxed and then made 0-based. In
                // lawData mode this runs even though the title checkbox is hidden.
                int titleRow = (int)cmbTitleRow.SelectedValue - 1;

                // Using the same start and end row gives a one-row table of the title cells in the
                // mapped columns. GetTitleAlert checks this table before any data is read.
                var titleDt = importEntity.GetFileContentsDt(list, cmbTargetSheet.Text, titleRow, titleRow);
                var titleAlert = ImporterIF.Importer.GetTitleAlert(list, titleDt, this.errorCheckDs);

                if (titleAlert.Length > 0)
                {
                    MessageBox.Show(
                        titleAlert,
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }
            }

            if (cmbRange1.SelectedValue == null || cmbRange2.SelectedValue == null)
            {
                MessageBox.Show(
                    "インポート対象範囲が選択されていません。" + System.Environment.NewLine +
                    "登録ができません。",
                    Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Information);
                return;
            }

            //取込開始行・終了行算出（取込の値は取込ウィンドウで指定された値より1小さい）
            int startRow = (int)cmbRange1.SelectedValue;
            int endRow = (int)cmbRange2.SelectedValue;

            if (startRow > endRow)
            {
                startRow = (int)cmbRange2.SelectedValue;
                endRow = (int)cmbRange1.SelectedValue;
            }

            startRow = startRow - 1;
            endRow = endRow - 1;

            //その他チェック
            string alert = "";
            // Each alert type has its own check. lawData has no check here, so alert stays empty
            // and the import goes ahead.
            if (this.importAlert == ImportAlert.nameList)
            {
                // 名簿取込時のチェック
                alert = ImporterIF.Importer.GetAlertString_Namelist(this.importEntity, list, cmbTargetSheet.Text, startRow, endRow);
            }
            else if (this.importAlert == ImportAlert.questionSetting || this.importAlert == ImportAlert.questionSettingOld)
            {
                // 設問設定取込時のチェック
                alert = ImporterIF.Importer.GetAlertString_QuestionSetting(
                    this.importEntity,
                    list,
                    cmbTargetSheet.Text,
                    startRow,
                    endRow,
                    this.sheetInfoEntity,
                    this.sheetType,
                    this.errorCheckDs,
                    (int)this.importAlert,
                    this.isFrameLess,
                    this.readSheetCount,
                    this.isDisplayReadSheetNotGroup);
            }
            else if (this.importAlert == ImportAlert.questionnaire)
            {
                // 匿名アンケート取込時のチェック
                alert = ImporterIF.Importer.GetAlertString_Questionnaire(
                    this.importEntity,
                    list,
                    cmbTargetSheet.Text,
                    startRow,
                    endRow,
                    this.sheetInfoEntity,
                    this.sheetType,
                    this.errorCheckDs,
                    (int)this.importAlert);
            }

            // A non-empty alert keeps the dialog open, so the user can change the mapping or the
            // range and press OK again.
            if (alert.Length > 0)
            {
                CommonWpfUI.DisplayMessageWindow.ShowDialog(
                    alert,
                    Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    MessageBoxButton.OK,
                    this.Icon,
                    this,
                    MessageBoxResult.OK,
                    null,
                    Visibility.Collapsed);
                return;
            }

            //取込ファイル情報テーブル作成
            importDt = importEntity.GetFileContentsDt(list, cmbTargetSheet.Text, startRow, endRow);

            // 採点タイプに使用しない値は、除外
            if (importDt.Columns.Contains("採点タイプ") == true)
            {
                (from x in importDt.AsEnumerable()
                 where x.Field<string>("採点タイプ") == "15"
                 select x["採点タイプ"] = "").ToList();
            }
            // The conversion runs on the table after that value has been blanked, and replaces
            // importDt.
            if (this.importAlert == ImportAlert.questionSettingOld)
            {
                importDt = ImporterIF.Importer.ConvertMarkKun2QuestionSettingTable(
                    sheetInfoEntity, this.sheetType, importDt);
            }
            if (this.importAlert == ImportAlert.questionnaire)
            {
                // Each 文字種類 cell is parsed from its file form into the enum and stored back as the
                // enum's integer text. This needs the column to be present in the mapping.
                foreach (DataRow dr in importDt.Rows)
                {
                    // 文字種類
                    dr["文字種類"] = ((int)Definition.QuestionSetting.QuestionnaireTableItem.CharacterRecognitionTypeEnumEx.ParseFromFileImportValue(
                            dr["文字種類"].ToString())).ToString();
                }
            }

            // The title row is read again with the mapping from CreateDefaultItemList, which turns
            // off padding and format checks so the header text comes through unaltered.
            if (cbxTitle.IsChecked == true || this.importAlert == ImportAlert.lawData)
            {
                // タイトル取込
                List<Definition.ImportEntity.ImportItem> titleList = CreateDefaultItemList();
                titleDt = importEntity.GetFileContentsDt(titleList, cmbTargetSheet.Text, (int)cmbTitleRow.SelectedValue - 1, (int)cmbTitleRow.SelectedValue - 1);
                // Index i follows titleList, whose order matches the columns of titleDt. titleList
                // skips items mapped to "登録しない".
                for (int i = 0; i < titleList.Count; i++)
                {
                    if (titleList[i].key)
                    {
                        // Key items get their fixed item name in place of whatever header the file
                        // had. Non-key columns keep the file's header text.
                        titleDt.Rows[0][i] = titleList[i].importItemName;
                    }
                }
            }

            //インポートファイル編集情報保管
            importItemList = list;

            // Preferences are saved only for the options shown, and only after every check has
            // passed. They are restored by Window_Loaded next time.
            if (usesTitleRowCheck)
            {
                Core.ConfigControler.SetUserConfigValue("isCheckedTitleRow", (cbxTitle.IsChecked).ToString());
            }
            if (usesAddDigitZeroCheck)
            {
                Core.ConfigControler.SetUserConfigValue("isCheckedAddDigitZero", (cbxAddDigit.IsChecked).ToString());
            }

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// 画面にある項目を元に、正規の項目名リストを作成し返す
        /// </summary>
        private List<Definition.ImportEntity.ImportItem> CreateDefaultItemList()
        {
            // Pairs importItemList[i] with mapping row i. The chosen column is written back into
            // importItemList itself, with padding, format and duplicate checks cleared. Unmapped
            // items are left out, so positions in the returned list can differ from those in
            // importItemList.
            var list = new List<Definition.ImportEntity.ImportItem>();
            for (int i = 0; i < importItemList.Count; i++)
            {
                var item = importItemList[i];

                var utrl = ((UcImportFile)pnlAttribute.Children[i]);
                var box = utrl.cmbAttribute;
                item.targetColumnName = box.Text;

                if (box.Text != "登録しない")
                {
                    // タイトル行の名称を取り込むので、0埋め関連の処理は行わない。
                    item.checkDigit = false;
                    item.insert0 = false;
                    item.maximumDigit = 0;
                    item.minimumDigit = 0;
                    item.checkFormat = false;
                    item.format = "";
                    item.checkDuplication = false;

                    importItemList[i] = item;
                    list.Add(importItemList[i]);
                }
            }

            // Rows past the item count are the added columns. They become new items named by the
            // row's label.
            for (int i = importItemList.Count; i < pnlAttribute.Children.Count; i++)
            {
                var utrl = ((UcImportFile)pnlAttribute.Children[i]);
                var box = utrl.cmbAttribute;
                if (box.Text != "登録しない")
                {
                    Definition.ImportEntity.ImportItem tmpItem = new Definition.ImportEntity.ImportItem();
                    tmpItem.targetColumnName = box.Text;
                    tmpItem.importItemName = utrl.attributeName.Text;

                    // タイトル行の名称を取り込むので、0埋め関連の処理は行わない。
                    tmpItem.checkDigit = false;
                    tmpItem.insert0 = false;
                    tmpItem.maximumDigit = 0;
                    tmpItem.minimumDigit = 0;
                    tmpItem.checkFormat = false;
                    tmpItem.format = "";
                    tmpItem.checkDuplication = false;

                    list.Add(tmpItem);
                }
            }

            return list;
        }

        /// <summary>
        /// Builds the mapping used for the data import. For each configured item it takes Copy(),
        /// sets insert0 from the zero-padding checkbox only for key items, and records the chosen
        /// column. Rows set to "登録しない" are dropped.
        /// </summary>
        private List<Definition.ImportEntity.ImportItem> CreateImportItemList()
        {
            var list = new List<Definition.ImportEntity.ImportItem>();
            for (int i = 0; i < importItemList.Count; i++)
            {
                var item = importItemList[i];

                //０埋めチェック有無使用項目の場合、
                //画面の状態を項目情報に設定
                var tmpItem = importItemList[i].Copy();
                if (tmpItem.key)
                {
                    tmpItem.insert0 = bool.Parse(this.cbxAddDigit.IsChecked.ToString());
                }

                // The panel must hold at least importItemList.Count rows in item order, which
                // cmbTargetSheet_SelectionChanged ensures.
                var utrl = ((UcImportFile)pnlAttribute.Children[i]);
                var box = utrl.cmbAttribute;
                if (box.Text != "登録しない")
                {
                    tmpItem.targetColumnName = box.Text;
                    list.Add(tmpItem);
                }
            }

            // Added columns become unlocked items with every check off and padding disabled,
            // whatever the zero-padding checkbox says.
            for (int i = importItemList.Count; i < pnlAttribute.Children.Count; i++)
            {
                var utrl = ((UcImportFile)pnlAttribute.Children[i]);
                var box = utrl.cmbAttribute;
                if (box.Text != "登録しない")
                {
                    Definition.ImportEntity.ImportItem tmpItem = new Definition.ImportEntity.ImportItem();
                    tmpItem.targetColumnName = box.Text;
                    tmpItem.lockedImportItemName = false;
                    tmpItem.importItemName = utrl.attributeName.Text;
                    tmpItem.checkDigit = false;
                    tmpItem.insert0 = false;
                    tmpItem.maximumDigit = 0;
                    tmpItem.minimumDigit = 0;
                    tmpItem.checkFormat = false;
                    tmpItem.format = "";
                    tmpItem.checkDuplication = false;

                    list.Add(tmpItem);
                }
            }

            return list;
        }

        /// <summary>
        /// タイトル行チェック
        /// </summary>
        ///<param name="importItemList">
        ///入力ファイル項目情報
        ///</param>
        ///<returns name="string">
        ///アラートメッセージ
        ///</returns>
        private string CheckTitleAlert(List<Definition.ImportEntity.ImportItem> importItemList)
        {
            // Checks run only when the title row is used, and the first problem found is returned.
            // An empty name fails first. Then, for each later item, a key item's name repeated by
            // any later item fails, then a shared target column, then a repeated name. For
            // example, two non-key items mapped to the same column give the same-column message.
            if (cbxTitle.IsChecked == true)
            {
                for (int i = 0; i < importItemList.Count; i++)
                {
                    var targetDo = importItemList[i];

                    // タイトル行にヘッダーが無いときのチェック
                    if (targetDo.importItemName == null || targetDo.importItemName.Length == 0)
                    {
                        return "タイトル行に空欄の部分があります。" + System.Environment.NewLine +
                            "登録ができません。";
                    }

                    //重複チェック
                    for (int j = i + 1; j < importItemList.Count; j++)
                    {
                        //キー項目の場合は、取込名が重複していたらNG
                        if (targetDo.key && targetDo.importItemName == importItemList[j].importItemName)
                        {
                            return "キー項目となる" + targetDo.importItemName + "は、属性として登録できません。";
                        }
                        else if (targetDo.targetColumnName == importItemList[j].targetColumnName)
                        {
                            return "同じ列が指定されています。" + System.Environment.NewLine +
                                "登録ができません。";
                        }
                        else if (importItemList[j].importItemName != null && targetDo.importItemName == importItemList[j].importItemName)
                        {
                            return "タイトル行の名前が重複しています。" + System.Environment.NewLine +
                                "登録ができません。";
                        }
                    }
                }
            }
            // An empty string means no problem was found.
            return "";
        }

        /// <summary>
        /// キャンセルボタンクリック時の処理
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result tells the caller to ignore importDt, titleDt and importItemList.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// 取込項目情報の生成
        /// </summary>
        ///<param name="head">
        ///入力項目名
        ///</param>
        ///<param name="format">
        ///形式
        ///</param>
        private Definition.ImportEntity.ImportItem SetImportItem(string head, string format, bool locked, bool isKey)
        {
            // Builds an item with every check off and no target column. Format checking is turned
            // on only for a non-empty format, so the empty format passed by Window_Loaded leaves
            // checkFormat at its default.
            Definition.ImportEntity.ImportItem item = new Definition.ImportEntity.ImportItem();

            item.importItemName = head;
            item.lockedImportItemName = locked;
            item.targetColumnName = "";
            item.checkDigit = false;
            item.minimumDigit = 0;
            item.maximumDigit = 0;
            if (format.Length > 0)
            {
                item.checkFormat = true;
            }
            item.format = format;
            item.checkDuplication = false;
            item.insert0 = false;
            item.key = isKey;

            return item;
        }

        #region イベント
        private void cbxTitle_Checked(object sender, RoutedEventArgs e)
        {
            // When the title row is turned on, the range lists start after the selected title row.
            // For example, with title row 1 on a 5-row sheet the list is 2 to 5. lawData prepends
            // row 1 as well.
            cmbTitleRow.IsEnabled = true;
            tblockTitle.IsEnabled = true;

            //行数コンボボックス作成
            List<int> rowNumList = new List<int>();

            if (this.importAlert == ImportAlert.lawData)
            {
                rowNumList.Add(1);
            }
            for (int i = cmbTitleRow.SelectedIndex + 1; i < importEntity.FileContents.Tables[cmbTargetSheet.SelectedValue.ToString()].Rows.Count; i++)
            {
                rowNumList.Add(i + 1);
            }

            int num0 = 0;
            if (cmbTitleRow.SelectedValue != null)
            {
                int.Parse(cmbTitleRow.SelectedValue.ToString());
            }


            // 0 marks "no selection" here and is never offered, because every list value is 1 or
            // more.
            int selectingNum1 = 0;
            int selectingNum2 = 0;

            if (cmbRange1.SelectedValue != null)
            {
                selectingNum1 = int.Parse(cmbRange1.SelectedValue.ToString());
            }

            if (cmbRange2.SelectedValue != null)
            {
                selectingNum2 = int.Parse(cmbRange2.SelectedValue.ToString());
            }

            // A kept selection survives only if it is still offered. Otherwise the start falls
            // back to the first row and the end to the last.
            cmbRange1.ItemsSource = null;
            cmbRange1.ItemsSource = rowNumList;
            if (rowNumList.Contains(selectingNum1))
            {
                cmbRange1.SelectedValue = selectingNum1;
            }
            else
            {
                cmbRange1.SelectedIndex = 0;
            }

            cmbRange2.ItemsSource = null;
            cmbRange2.ItemsSource = rowNumList;
            if (rowNumList.Contains(selectingNum2))
            {
                cmbRange2.SelectedValue = selectingNum2;
            }
            else
            {
                cmbRange2.SelectedIndex = rowNumList.Count - 1;
            }

            //取込範囲コンボボックス初期値設定
            if (!(num0 < selectingNum1))
            {
                this.cmbRange1.SelectedValue = (num0 + 1);
            }

            if (!(num0 < selectingNum2))
            {
                this.cmbRange2.SelectedValue = (num0 + 1);
            }
        }

        private void cbxTitle_Unchecked(object sender, RoutedEventArgs e)
        {
            // With no title row, every row from 1 to Rows.Count can be chosen for the range.
            cmbTitleRow.IsEnabled = false;
            tblockTitle.IsEnabled = false;

            //行数コンボボックス作成
            List<int> rowNumList = new List<int>();
            for (int i = 0; i < importEntity.FileContents.Tables[cmbTargetSheet.SelectedValue.ToString()].Rows.Count; i++)
            {
                rowNumList.Add(i + 1);
            }

            // -1 marks "no selection" and is never in the list.
            int selectingNum1 = -1;
            if (cmbRange1.SelectedValue != null)
            {
                selectingNum1 = int.Parse(cmbRange1.SelectedValue.ToString());
            }

            int selectingNum2 = -1;
            if (cmbRange2.SelectedValue != null)
            {
                selectingNum2 = int.Parse(cmbRange2.SelectedValue.ToString());
            }

            cmbRange1.ItemsSource = null;
            cmbRange1.ItemsSource = rowNumList;

            //タイトル行数が引かれた取込範囲開始位置が以前と同じならば、範囲開始行のみタイトル行数プラス
            if (cmbTitleRow.Items.Count > 0)
            {
                // cmbTitleRow always has a selection when it has items, because
                // cmbTargetSheet_SelectionChanged selects index 0. If the start was the row right
                // after the title row, it moves onto the former title row. For example, with title
                // row 1 and start 2, the start becomes 1.
                if (int.Parse(cmbTitleRow.SelectedValue.ToString()) + 1 == selectingNum1)
                {
                    if (rowNumList.Contains(int.Parse(cmbTitleRow.SelectedValue.ToString())))
                    {
                        cmbRange1.SelectedValue = int.Parse(cmbTitleRow.SelectedValue.ToString());
                    }
                    else
                    {
                        if (rowNumList.Contains(selectingNum1))
                        {
                            cmbRange1.SelectedValue = selectingNum1;
                        }
                        else
                        {
                            cmbRange1.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    if (rowNumList.Contains(selectingNum1))
                    {
                        cmbRange1.SelectedValue = selectingNum1;
                    }
                    else
                    {
                        cmbRange1.SelectedIndex = 0;
                    }
                }

                // The range end is rebuilt only when the title combo has items. On a single-row
                // sheet, cmbTargetSheet_SelectionChanged calls SetRangeComboBox afterwards to fill
                // it.
                cmbRange2.ItemsSource = null;
                cmbRange2.ItemsSource = rowNumList;
                if (rowNumList.Contains(selectingNum2))
                {
                    cmbRange2.SelectedValue = selectingNum2;
                }
                else
                {
                    cmbRange2.SelectedIndex = rowNumList.Count - 1;
                }
            }
        }

        private void TitleChangeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button passes true, so a title row with no matching name shows a message and
            // leaves the mapping as it is.
            this.setTitleRow(true);
        }

        /// <summary>
        /// 取りこまれた列情報を短冊に書かれている要素名に基づいて自動で列要素を設定する
        /// </summary>
        ///<param name="isbtn">
        ///ボタンが押下されているか
        ///</param>
        private void setTitleRow(Boolean isbtn = false)
        {
            //行数コンボボックス作成
            List<int> rowNumList = new List<int>();
            // The list always starts with row 1, followed by the rows after the title row. For
            // example, with title index 1 on a 5-row sheet the list is 1, 3, 4 and 5.
            rowNumList.Add(1);

            for (int i = cmbTitleRow.SelectedIndex + 1; i < importEntity.FileContents.Tables[cmbTargetSheet.SelectedValue.ToString()].Rows.Count; i++)
            {
                rowNumList.Add(i + 1);
            }

            int num0 = 0;
            if (cmbTitleRow.SelectedValue != null)
            {
                int.Parse(cmbTitleRow.SelectedValue.ToString());
            }

            System.Data.DataTable targetSheetTable = importEntity.FileContents.Tables[cmbTargetSheet.SelectedValue.ToString()];

            // タイトル行の列要素に display name が格納されていないか調べる
            bool existDisplayNameOnTitleRow = false;
            // The search stops at the first title cell that equals any display name. Without a
            // title row selection nothing is scanned, and the flag stays false.
            for (int i = 0; cmbTitleRow.SelectedValue != null && i < targetSheetTable.Columns.Count; i++)
            {
                string displayName = targetSheetTable.Rows[int.Parse(cmbTitleRow.SelectedValue.ToString()) - 1][i].ToString();
                if (this.displayColumnNameList.Contains(displayName))
                {
                    existDisplayNameOnTitleRow = true;
                    break;
                }
            }

            // タイトル行の列要素にdisplayColumnNameListに含まれる文字列が存在しない時に、無雑作の取り込みを行うとマッピングの関係が崩れる。
            // 明示的に列名情報が読み込めないファイルの場合にダンマリで処理を実施した場合にはメッセージを付けて処理中断とする。
            if (isbtn && !existDisplayNameOnTitleRow)
            {
                MessageBox.Show(
                        "タイトル行に設定できる設問名が見つかりません。" + System.Environment.NewLine +
                        "登録ができません。",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                return;
            }

            // Each of the first displayColumnNameList.Count rows is reset to index Columns.Count,
            // which is the "登録しない" entry that follows the columns. The row then takes the first
            // column whose title cell equals its name. For example, names A and B with title cells
            // B, X, A give A column 2 and B column 0; an unmatched name stays "登録しない".
            for (int entryNo = 0; entryNo < this.displayColumnNameList.Count; entryNo++)
            {
                UcImportFile ucImportFile = (UcImportFile)pnlAttribute.Children[entryNo];
                // 一旦指示なしの状態にする。（存在しない選択肢を指定している状態かもしれないので、強制的に「指示なし」を指示する）
                ucImportFile.cmbAttribute.SelectedIndex = targetSheetTable.Columns.Count;

                //タイトル行の各列から設問名に一致する列の位置を算出してコンボボックスに入力する。
                for (int i = 0; cmbTitleRow.SelectedValue != null && i < targetSheetTable.Columns.Count; i++)
                {
                    string displayName = targetSheetTable.Rows[int.Parse(cmbTitleRow.SelectedValue.ToString()) - 1][i].ToString();
                    if (this.displayColumnNameList[entryNo] == displayName)
                    {
                        ucImportFile.cmbAttribute.SelectedIndex = i;
                        break;
                    }
                }
            }

            //ボタンが押されていない状態で、表示している設問名が取れていない場合にダンマリで取り込むと列要素がすべてスライドしてしまう。
            //明示的に表示名を指定する以外は行なわず、設定された列要素に変更を行わない。
            if (!isbtn && !existDisplayNameOnTitleRow)
            {
                // Every row, added ones included, goes back to the column at its own position,
                // which is the same mapping cmbTargetSheet_SelectionChanged assigns first.
                for (int entryNo = 0; entryNo < pnlAttribute.Children.Count; entryNo++)
                {
                    UcImportFile ucImportFile = (UcImportFile)pnlAttribute.Children[entryNo];
                    ucImportFile.cmbAttribute.SelectedIndex = entryNo;
                }
            }

            // タイトル行の列要素に短冊で使用される要素名が含まれていた時のみ取込範囲を変更する
            if (existDisplayNameOnTitleRow)
            {
                int selectingNum1 = 0;
                int selectingNum2 = 0;

                //取込範囲コンボボックス
                if (cmbRange1.SelectedValue != null)
                {
                    selectingNum1 = int.Parse(cmbRange1.SelectedValue.ToString());
                }

                if (cmbRange2.SelectedValue != null)
                {
                    selectingNum2 = int.Parse(cmbRange2.SelectedValue.ToString());
                }

                cmbRange1.ItemsSource = null;
                cmbRange1.ItemsSource = rowNumList;
                if (rowNumList.Contains(selectingNum1))
                {
                    cmbRange1.SelectedValue = selectingNum1;
                }
                else
                {
                    cmbRange1.SelectedIndex = 0;
                }

                cmbRange2.ItemsSource = null;
                cmbRange2.ItemsSource = rowNumList;
                if (rowNumList.Contains(selectingNum2))
                {
                    cmbRange2.SelectedValue = selectingNum2;
                }
                else
                {
                    cmbRange2.SelectedIndex = rowNumList.Count - 1;
                }

                //取込範囲コンボボックス初期値設定
                if (!(num0 + 1 < selectingNum1))
                {
                    this.cmbRange1.SelectedValue = (num0 + 2);
                }

                if (!(num0 < selectingNum2))
                {
                    this.cmbRange2.SelectedValue = (num0 + 2);
                }
            }
        }
        #endregion

    }
}
