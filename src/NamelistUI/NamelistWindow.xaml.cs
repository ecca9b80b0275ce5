/*
 * Shows the roster of one data unit in a grid, with dialogs to import, add, edit, remove and
 * export persons and to set attributes. The constructor loads namelistEntity for the given parent
 * ID and also collects the non-empty namelists of related data units in NamelistEntitys. The
 * import and person paths use that list to find and update the same persons in other namelists.
 * After an import, an attribute change or a removal, namelistEntity is rebuilt from the stored
 * connection arguments and dgNameList is rebound, with its first two columns hidden again. Export
 * writes the current entity to a CSV or Excel file chosen in a save dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Core;
using Definition;
using NamelistIF;
using ImporterUI;
using Core.Forms;
using static Core.BaseDAO;
using Window = System.Windows.Window;
using static Definition.ImportEntity;
using CommonWpfUI;

namespace NamelistUI
{
    /// <summary>
    /// NamelistWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NamelistWindow : Window
    {
        /// <summary>
        /// 名簿Entityクラス
        /// </summary>
        private Definition.NamelistEntity namelistEntity;

        /// <summary>
        /// 接続文字列
        /// </summary>
        private string connectionString;

        /// <summary>
        /// DBの種類
        /// </summary>
        private DBType dbType;

        /// <summary>
        /// 親ID
        /// </summary>
        private long parentId;

        /// <summary>
        /// 基本属性Dt
        /// </summary>
        private DataTable basePropertiesDt;

        /// <summary>
        /// 画面表示用
        /// </summary>
        private CollectionView cv;

        /// <summary>
        /// 調査単位エンティティ
        /// </summary>
        private DataunitEntity dataunitEntity;

        /// <summary>
        /// 他の調査単位に所属する名簿Entityリスト
        /// </summary>
        private List<Definition.NamelistEntity> NamelistEntitys;

        /// <summary>属性の追加を許可するか</summary>
        private bool addAttributeFlag = true;

        /// <summary>フレームレス有無</summary>
        private bool isFrameLess;

        /// <summary>
        /// 名簿設定画面作成
        /// </summary>
        /// <param name="_connectionString">接続文字列</param>
        /// <param name="_parentId">親ID</param>
        /// <param name="_basePropertiesDt">基本属性Dt</param>
        /// <param name="dbType">DBの種類</param>
        /// <param name="dataunitEntity">調査エンティティ</param>
        /// <param name="isFrameLess">フレームレス有無</param>
        public NamelistWindow(String _connectionString, long _parentId, DataTable _basePropertiesDt, DBType dbType, bool AddAttributeFlag, DataunitEntity dataunitEntity, bool isFrameLess)
        {
            // If any step of construction throws, the catch closes the half-built window and
            // rethrows, so the caller still receives the original exception.
            try
            {
                InitializeComponent();
                this.isFrameLess = isFrameLess;

                // This entity backs the grid for this window's own data unit. It is replaced by a
                // freshly loaded instance after each import, attribute change or removal.
                namelistEntity = new Definition.NamelistEntity(_connectionString, _parentId, _basePropertiesDt, dbType);

                // 名簿を持つ 他の調査単位Entityリスト
                NamelistEntitys = new List<Definition.NamelistEntity>();
                // Only type1 and type3 data units gather related namelists. For any other type
                // NamelistEntitys stays an empty list, so the cross-namelist passes in
                // CallImportUI find nothing.
                if (dataunitEntity.GetDataunitType(_parentId) == DataunitType.type1)
                {
                    // 試験名簿の場合。自分配下のテスト名簿を含む。
                    List<long> childDataunitIdList = dataunitEntity.GetChildDataunitIdList(_parentId);
                    foreach (long childDataunitId in childDataunitIdList)
                    {
                        Definition.NamelistEntity nEntity = new Definition.NamelistEntity(_connectionString, childDataunitId, _basePropertiesDt, dbType);
                        // A child namelist with zero displayed rows is skipped, so it never
                        // reaches the duplicate checks or the edits.
                        if (nEntity.DisplayNamelistDt.Rows.Count > 0)
                        {
                            NamelistEntitys.Add(nEntity);
                        }
                    }
                }
                else if (dataunitEntity.GetDataunitType(_parentId) == DataunitType.type3)
                {
                    // テスト名簿の場合。兄弟のテスト名簿、親の試験名簿のみ含む。
                    long tParentId = dataunitEntity.GetParentDataunitID(_parentId);
                    // The sibling list is read from the parent, so it also contains this data
                    // unit; the loop below skips it.
                    List<long> childDataunitIdList = dataunitEntity.GetChildDataunitIdList(tParentId);
                    // 親の試験の名簿。
                    Definition.NamelistEntity nEntity = new Definition.NamelistEntity(_connectionString, tParentId, _basePropertiesDt, dbType);
                    // The parent's namelist is added before the siblings. With a parent and two
                    // other siblings that all hold rows, the list order is parent, sibling,
                    // sibling.
                    if (nEntity.DisplayNamelistDt.Rows.Count > 0)
                    {
                        NamelistEntitys.Add(nEntity);
                    }

                    //　兄弟のテスト名簿
                    foreach (long childDataunitId in childDataunitIdList)
                    {
                        // Skips this window's own data unit, which is already held in
                        // namelistEntity.
                        if (_parentId == childDataunitId) continue;
                        nEntity = new Definition.NamelistEntity(_connectionString, childDataunitId, _basePropertiesDt, dbType);
                        if (nEntity.DisplayNamelistDt.Rows.Count > 0)
                        {
                            NamelistEntitys.Add(nEntity);
                        }
                    }
                }

                // These are kept in fields because every refresh recreates NamelistEntity from the
                // same connection string, parent ID, base properties and DB type.
                connectionString = _connectionString;
                this.dbType = dbType;
                parentId = _parentId;
                basePropertiesDt = _basePropertiesDt;

                // Rows are added only through PersonWindow or an import, never through a blank
                // grid row.
                dgNameList.CanUserAddRows = false;
                dgNameList.ItemsSource = namelistEntity.DisplayNamelistDt.DefaultView;
                // cv is taken from the table loaded here; it is not reassigned when the grid is
                // rebound later.
                cv = (CollectionView)(CollectionViewSource.GetDefaultView(namelistEntity.DisplayNamelistDt)); // 画面表示用

                this.dataunitEntity = dataunitEntity;

                // When attribute addition is not allowed, the attribute group box is disabled. The
                // same flag is passed on to the import window and to PersonWindow.
                gpbAttribute.IsEnabled = AddAttributeFlag;
                addAttributeFlag = AddAttributeFlag;
            }
            catch (Exception)
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// ウィンドウが表示された直後に発生するイベント。
        /// 親ウィンドウと同じ位置・サイズで表示する。
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dgNameList.UpdateLayout();

            // 親ウィンドウのFrameLess有無に依らず、
            // 親ウィンドウとぴったりの位置で起動できるように、Topを使って位置を取得する
            Top = this.Owner.Top;
            // Owner must be set before the window is shown, because its position and size are
            // copied so this window covers the owner exactly.
            Left = this.Owner.Left;
            Width = this.Owner.Width;
            Height = this.Owner.Height;
        }

        /// <summary>
        /// データグリッドのローディング時のイベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void dgNameList_Loaded(object sender, RoutedEventArgs e)
        {
            // ２列以上あったら、先頭２列を非表示にする。
            if (dgNameList.Columns.Count < 2) return;

            // The first two columns are hidden only when at least two exist. The refresh paths
            // repeat this after each rebind.
            dgNameList.Columns[0].Visibility = Visibility.Hidden;
            dgNameList.Columns[1].Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// データ項目変更時のイベント
        /// </summary>
        /// <param name="sender">Datagridコントロール</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// 行確定時のイベント
        /// </summary>
        /// <param name="sender">Datagridコントロール</param>
        /// <param name="e">DataGridRowEventArgs</param>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // 行見出に行番号を入れていく
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        /// <summary>
        /// CSV読込ボタン押下時の読込ファイルダイアログ表示
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">RoutedEventArgs</param>
        private void btnImportCSV_Click(object sender, RoutedEventArgs e)
        {
            // CSV import and Excel import differ only in the file type handed to CallImportUI.
            CallImportUI(ImportFileWindow.ImportFileType.csv);
        }

        /// <summary>
        /// Excel読込ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnImportExcel_Click(object sender, RoutedEventArgs e)
        {
            CallImportUI(ImportFileWindow.ImportFileType.excel);
        }

        /// <summary>Import画面を表示する。</summary>
        /// <param name="importFileType">ImportFileType</param>
        private void CallImportUI(ImportFileWindow.ImportFileType importFileType)
        {
            // 取込設定作成
            List<ImportItem> importList = GetImportList();
            // This DataSet carries the table of reserved column names and is passed to the import
            // window as its error-check data.
            System.Data.DataSet checkDs = new System.Data.DataSet();
            checkDs.Tables.Add(GetUnusableTitleNameTable());
            checkDs.DataSetName = "errorCheckDs_NameList";

            // Shown modally with this window as owner, using the nameList alert kind and the
            // attribute-addition flag.
            ImporterUI.ImportFileWindow nameListWindow = new ImporterUI.ImportFileWindow(importList,
                true, true, true, true, importFileType, this.isFrameLess, ImportFileWindow.ImportAlert.nameList, null, null, checkDs, addAttributeFlag, null);
            nameListWindow.Owner = this;
            nameListWindow.Icon = Icon;
            var ret = nameListWindow.ShowDialog();

            // Nothing happens unless the dialog returns true and produces an import entity.
            // importDt and titleDt are read from the dialog afterward.
            if (ret == true && nameListWindow.importEntity != null)
            {

                // Adds the ID and parent columns, typed long, before the table is compared or
                // imported; existing rows hold DBNull in them.
                nameListWindow.importDt.Columns.Add(NamelistEntity.GetColumnName_displayDt_Id(), typeof(long));
                nameListWindow.importDt.Columns.Add(NamelistEntity.GetColumnName_displayDt_Parent(), typeof(long));
                // overwirteFlag ends up true in two cases: the confirm option shows an alert and
                // the user answers Yes, or the overwrite option is checked. If neither option is
                // checked it stays false.
                bool overwirteFlag = false;
                if (rdbConfirm.IsChecked == true)
                {
                    string overwriteAlert = NamelistManager.GetOverwriteAlert_ImportFile(nameListWindow.importDt, namelistEntity);
                    // An empty alert means nothing would be overwritten, so the import goes ahead
                    // without asking and with overwirteFlag still false.
                    if (overwriteAlert.Length > 0)
                    {
                        overwirteFlag = DisplayMessageWindow.ShowDialog(overwriteAlert, ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                        , MessageBoxButton.YesNo,
                        Icon, this, MessageBoxResult.No, null, Visibility.Collapsed);
                        // Answering No cancels the whole import before anything is written.
                        if (overwirteFlag == false)
                        {
                            return;
                        }
                    }
                }
                else if (rdbOverWrite.IsChecked == true)
                {
                    overwirteFlag = true;
                }

                // First pass over the related namelists: it only builds a list of the namelists
                // that hold matching persons, so the user can confirm before anything is edited.
                if (NamelistEntitys != null)
                {
                    List<string> messageList = new List<string>();

                    foreach (DataRow importRow in nameListWindow.importDt.Rows)
                    {
                        // 重複チェック用項目
                        var keyList = namelistEntity.GetKeyPropertyNameList();
                        var keyDic = new Dictionary<string, string>();
                        foreach (var keyItem in keyList)
                        {
                            keyDic.Add(keyItem, importRow[keyItem].ToString());
                        }

                        foreach (var entityItem in NamelistEntitys)
                        {
                            // GetTargetRow receives the key values and returns the rows of that
                            // related namelist to compare against.
                            var examineeRows = NamelistManager.GetTargetRow(keyDic, entityItem);
                            foreach (DataRow examineeRow in examineeRows)
                            {
                                // A row whose 氏名 equals the imported one is skipped. Only rows
                                // whose name differs produce a message here and an edit in the
                                // second pass.
                                if (examineeRow["氏名"].ToString() == importRow["氏名"].ToString()) continue;

                                foreach (var ki in keyDic)
                                {
                                    if (examineeRow[ki.Key].ToString() != ki.Value)
                                    {
                                        break;
                                    }
                                }

                                // メッセージ作成
                                long parentId = entityItem.ParentID;
                                long namelistId = long.Parse(examineeRow["NAMELISTID"].ToString());
                                // The label depends on the related data unit's type: type1 gets
                                // the 試験名簿 suffix and other types get テスト名簿. Each label is added
                                // only once, and the break stops after the first matching row of
                                // that namelist. For example, three import rows that all match the
                                // parent namelist still add one line.
                                if (dataunitEntity.GetDataunitType(parentId) == DataunitType.type1)
                                {
                                    if (messageList.Contains($"{dataunitEntity.GetDataunitName(parentId)}(試験名簿)") == false)
                                    {
                                        messageList.Add($"{dataunitEntity.GetDataunitName(parentId)}(試験名簿)");
                                    }
                                    break;
                                }
                                else
                                {
                                    if (!messageList.Contains($"{dataunitEntity.GetDataunitName(parentId)}(テスト名簿)"))
                                    {
                                        messageList.Add($"{dataunitEntity.GetDataunitName(parentId)}(テスト名簿)");
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // メッセージ作成
                    string message = "";
                    // Joins the labels with CRLF, so labels A and B give "A\r\nB".
                    foreach (var messageItem in messageList)
                    {
                        if (message == "")
                        {
                            message += messageItem;
                        }
                        else
                        {
                            message = message + "\r\n" + messageItem;
                        }
                    }
                    if (message != "")
                    {
                        // The question comes first, then one namelist per line. Cancel returns
                        // before any related namelist is edited and before the import runs.
                        message = "既に存在する以下の名簿を上書きしますか？\r\n" + message;
                        bool ret2 = DisplayMessageWindow.ShowDialog(message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                            , System.Windows.MessageBoxButton.OKCancel,
                            Icon, this, MessageBoxResult.OK, null, Visibility.Collapsed);
                        if (ret2 == false)
                        {
                            return;
                        }
                    }

                    // Second pass: edits the matching persons in the related namelists.
                    foreach (DataRow codeRow in nameListWindow.importDt.Rows)
                    {
                        List<long> parentIdList = new List<long>();
                        List<long> namelistIdList = new List<long>();

                        // 重複チェック用項目
                        var keyDic = new Dictionary<string, string>();
                        // Unlike the first pass, this dictionary holds every property that has a
                        // column in importDt, not only the key properties. It serves both as the
                        // lookup criteria and as the new values passed to EditExaminee.
                        var entityProps = namelistEntity.GetPropertyNameList();
                        foreach (var keyItem in entityProps)
                        {
                            if (nameListWindow.importDt.Columns.Contains(keyItem))
                            {
                                keyDic.Add(keyItem, codeRow[keyItem].ToString());
                            }
                        }

                        foreach (var entityItem in NamelistEntitys)
                        {
                            // Applies the same 氏名 filter as the first pass. The parent ID and
                            // namelist ID are recorded in parallel lists, so index i in both lists
                            // refers to the same row.
                            DataRow[] examineeRows = NamelistManager.GetTargetRow(keyDic, entityItem);
                            foreach (DataRow examineeRow in examineeRows)
                            {
                                if (examineeRow["氏名"].ToString() == codeRow["氏名"].ToString()) continue;
                                long parentId = entityItem.ParentID;
                                parentIdList.Add(parentId);
                                long namelistId = long.Parse(examineeRow["NAMELISTID"].ToString());
                                namelistIdList.Add(namelistId);
                            }
                        }

                        // Each recorded row is edited in the first entity whose ParentID matches.
                        // If no entity matches, the row is skipped.
                        for (int i = 0; i < parentIdList.Count; i++)
                        {
                            long parentId = parentIdList[i];
                            Definition.NamelistEntity gEntity = null;
                            foreach (var entityItem in NamelistEntitys)
                            {
                                if (entityItem.ParentID == parentId)
                                {
                                    gEntity = entityItem;
                                    break;
                                }
                            }

                            if (gEntity == null) continue;

                            long namelistId = namelistIdList[i];

                            // gEntity is passed by ref, so EditExaminee may replace the local
                            // reference. The entry held in NamelistEntitys is not reassigned from
                            // it.
                            NamelistManager.EditExaminee(namelistId, keyDic, ref gEntity);
                        }
                    }
                }

                // The import into this window's namelist runs after the related edits, using the
                // overwrite choice and the title table from the import window.
                NamelistManager.ImportNamelistFromFile(nameListWindow.importDt, overwirteFlag, ref namelistEntity, nameListWindow.titleDt);
                // Reloaded from the stored arguments rather than reused, so the grid shows what
                // the import wrote.
                namelistEntity = new Definition.NamelistEntity(connectionString, parentId, basePropertiesDt, dbType);

                // Clearing ItemsSource first makes the grid drop the old view before the new
                // table's view is bound.
                dgNameList.ItemsSource = null;
                dgNameList.ItemsSource = namelistEntity.DisplayNamelistDt.DefaultView;

                dgNameList.UpdateLayout();

                // Unlike dgNameList_Loaded, this code does not check the column count, so the
                // table must have at least two columns.
                dgNameList.Columns[0].Visibility = Visibility.Hidden;
                dgNameList.Columns[1].Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// 取込デフォルト設定作成
        /// </summary>
        /// <returns>取込み設定</returns>
        private List<ImportItem> GetImportList()
        {
            List<ImportItem> importList = new List<ImportItem>();

            // Builds one ImportItem per property row, in PropertyDt order.
            foreach (DataRow row in namelistEntity.PropertyDt.Rows)
            {
                ImportItem iItem;
                // Starts from default, so every field not set below keeps its default value.
                iItem = default(ImportItem);

                iItem.importItemName = (string)row[NamelistEntity.GetColumnName_property_PROPERTYNAME()];
                // lockedImportItemName takes the result of CheckBaseProperty for this property
                // name.
                iItem.lockedImportItemName = namelistEntity.CheckBaseProperty(iItem.importItemName);

                iItem.targetColumnName = "";
                iItem.checkDigit = Convert.ToBoolean(row[NamelistEntity.GetColumnName_property_checkDigit()]);
                // The digit limits are parsed from the cell text, so a null or non-numeric cell
                // makes int.Parse throw.
                iItem.minimumDigit = int.Parse(row[NamelistEntity.GetColumnName_property_minimumDigit()].ToString());
                iItem.maximumDigit = int.Parse(row[NamelistEntity.GetColumnName_property_maximumDigit()].ToString());
                iItem.checkFormat = Convert.ToBoolean(row[NamelistEntity.GetColumnName_property_checkFormat()]);
                iItem.format = (string)row[NamelistEntity.GetColumnName_property_format()];

                // Key properties get key, duplication check and insert0. A non-key property named
                // 氏名 is marked as key only, without a duplication check.
                if (Convert.ToBoolean(row[NamelistEntity.GetColumnName_property_ISKEY()]))
                {
                    iItem.key = true;
                    iItem.checkDuplication = true;
                    iItem.insert0 = true;
                }
                else if (iItem.importItemName == "氏名")
                    iItem.key = true;

                importList.Add(iItem);
            }
            return importList;
        }

        /// <summary>
        /// 属性設定ボタン押下
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">RoutedEventArgs</param>
        private void btnAttribute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // PropertyWindow receives the entity by ref, but on success the field is replaced
                // by a fresh load anyway.
                PropertyWindow propertyWin = new PropertyWindow(connectionString, ref namelistEntity);
                propertyWin.Owner = this;
                propertyWin.Icon = Icon;
                var ret = propertyWin.ShowDialog();

                if (ret == true)
                {
                    namelistEntity = new Definition.NamelistEntity(connectionString, parentId, basePropertiesDt, dbType);

                    dgNameList.ItemsSource = null;
                    dgNameList.ItemsSource = namelistEntity.DisplayNamelistDt.DefaultView;

                    dgNameList.UpdateLayout();

                    dgNameList.Columns[0].Visibility = Visibility.Hidden;
                    dgNameList.Columns[1].Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                string logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // The log folder is the configured root if it exists, otherwise the desktop, with
                // a Log subfolder in both cases. For example, a root of C:\Data gives C:\Data\Log.
                if ((logPath == null) || !Directory.Exists(logPath))
                {
                    logPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logPath = Path.Combine(logPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);
                // The log file is written before the error window opens, and the window shows the
                // full exception text.
                ErrorMessageWindow.Show(this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        "属性の設定に失敗しました。", ex.ToString());

            }
        }

        /// <summary>
        /// 名簿作成ボタン押下時
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">RoutedEventArgs</param>
        private void btnInput_Click(object sender, RoutedEventArgs e)
        {
            // The null edit table and the final true open PersonWindow for a new person. The grid
            // is not reloaded here, whatever the dialog returns.
            PersonWindow personWin = new PersonWindow(ref namelistEntity, null, addAttributeFlag, dataunitEntity, NamelistEntitys, true);
            personWin.Icon = Icon;
            personWin.Owner = this;
            var ret = personWin.ShowDialog();

            if (ret == true)
            {
            }
        }

        /// <summary>
        /// 名簿内容編集開始時
        /// </summary>
        /// <param name="sender">Datagridコントロール</param>
        /// <param name="e">DataGridBeginningEditEventArgs</param>
        private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // 編集行を選択
            int RowIndex = e.Row.GetIndex();
            // 編集を無効に
            e.Cancel = true;

            // Cancelling the edit keeps the grid read-only, and editing happens in PersonWindow
            // instead. A row index of -1 opens nothing.
            if (RowIndex <= -1) return;

            System.Data.DataTable editDt = new DataTable("personalData");
            // Clone copies only the schema, so editDt starts empty. The table name is set again
            // because the clone keeps the source's name.
            editDt = namelistEntity.DisplayNamelistDt.Clone();
            editDt.TableName = "personalData";

            DataRowView dataRowView = e.Row.Item as DataRowView;
            // The row's first item must be a long ID; the cast throws for any other type.
            long id = (long)dataRowView.Row.ItemArray[0];

            // Looks the row up by ID in the display table. rows[0] assumes that ID is present.
            DataRow[] rows = namelistEntity.DisplayNamelistDt.Select($"{NamelistEntity.GetColumnName_displayDt_Id()} = {id}");
            editDt.ImportRow(rows[0]);

            // The one-row copy and false set this call apart from the new-person call in
            // btnInput_Click.
            PersonWindow personWin = new PersonWindow(ref namelistEntity, editDt, addAttributeFlag, dataunitEntity, NamelistEntitys, false);
            personWin.Icon = Icon;
            personWin.Owner = this;
            var ret = personWin.ShowDialog();

            if (ret == true)
            {
            }
        }

        /// <summary>
        /// Dataset内のTableが存在している時に消す
        /// </summary>
        /// <param name="ds">データセット</param>
        /// <param name="tableName">消したいtableName</param>
        private void RemoveDataSetTable(DataSet ds, string tableName)
        {
            // Checking first turns the removal of an absent table into a no-op instead of an
            // exception from Remove.
            if (ds.Tables.Contains(tableName))
            {
                // テーブル削除
                ds.Tables.Remove(tableName);
            }
        }

        /// <summary>削除ボタン押下時 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is removed unless the user answers OK.
            if (MessageBox.Show("選択されている項目を削除してもよろしいでしょうか？",
                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                List<long> namelistIdList = new List<long>();
                // Collects the NAMELISTID of every selected row. With no selection, an empty list
                // is passed to RemoveExaminee.
                foreach (DataRowView drv in dgNameList.SelectedItems)
                {
                    namelistIdList.Add((long)drv[NamelistEntity.GetColumnName_namelist_NAMELISTID()]);
                }
                NamelistManager.RemoveExaminee(namelistIdList, ref namelistEntity);

                // Reloaded after the removal so the grid no longer shows the removed rows.
                namelistEntity = new Definition.NamelistEntity(connectionString, parentId, basePropertiesDt, dbType);

                dgNameList.ItemsSource = null;
                dgNameList.ItemsSource = namelistEntity.DisplayNamelistDt.DefaultView;

                dgNameList.UpdateLayout();

                dgNameList.Columns[0].Visibility = Visibility.Hidden;
                dgNameList.Columns[1].Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 閉じるボタン押下時
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">RoutedEventArgs</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, whose handler does nothing.
            Close();
        }

        /// <summary>
        /// 閉じる前に発生するイベント。
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// 出力ボタン押下
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">RoutedEventArgs</param>
        private void btnExportCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The suggested name is 名簿一覧_ followed by the data unit name and .csv. A
                // FileOverwriteException gets a hint to close the file, and any other exception is
                // logged as in btnAttribute_Click.
                Output("名簿一覧_" + DataunitEntity.GetDataunitName(parentId, connectionString, dbType) + ".csv", "CSV（カンマ区切り）(*.csv)|*.csv");
            }
            catch (FileOverwriteException ex)
            {
                MessageBox.Show(ex.Message + "\r\n対象のファイルを閉じてから、もう一度お試ししてください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // ログ出力
                string logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if ((logPath == null) || !Directory.Exists(logPath))
                {
                    logPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logPath = Path.Combine(logPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);
                ErrorMessageWindow.Show(this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        "名簿一覧出力に失敗しました。", ex.ToString());

            }
        }

        /// <summary>
        /// Same flow as the CSV export, with an .xlsx name and the Excel filter.
        /// </summary>
        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Output("名簿一覧_" + DataunitEntity.GetDataunitName(parentId, connectionString, dbType) + ".xlsx", "Excelブック(*.xlsx)|*.xlsx");
            }
            catch (FileOverwriteException ex)
            {
                MessageBox.Show(ex.Message + "\r\n対象のファイルを閉じてから、もう一度お試ししてください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // ログ出力
                string logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if ((logPath == null) || !Directory.Exists(logPath))
                {
                    logPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logPath = Path.Combine(logPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);
                ErrorMessageWindow.Show(this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        "名簿一覧出力に失敗しました。", ex.ToString());

            }
        }

        private void Output(string fileName, string filter)
        {
            // The start folder is the last successful output folder if it is configured and
            // exists, otherwise the user's documents folder.
            string outputDirectoryPath = ConfigControler.GetUserConfigValue("OutputDirectory", "");
            if ((outputDirectoryPath == null) || (outputDirectoryPath.Length == 0) || !Directory.Exists(outputDirectoryPath))
            {
                outputDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.FileName = fileName;
            // Brackets in the suggested name become parentheses, so 名簿一覧_[A].csv becomes
            // 名簿一覧_(A).csv. A path the user picks that contains brackets is refused below.
            saveFileDialog1.FileName = saveFileDialog1.FileName.Replace("[", "(");
            saveFileDialog1.FileName = saveFileDialog1.FileName.Replace("]", ")");
            saveFileDialog1.InitialDirectory = outputDirectoryPath;
            saveFileDialog1.Filter = filter;
            saveFileDialog1.FilterIndex = 0;
            saveFileDialog1.Title = "名前を付けて保存";
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == true)
            {
                try
                {

                    if (saveFileDialog1.FileName.Contains("[") || saveFileDialog1.FileName.Contains("]"))
                    {
                        System.Windows.MessageBox.Show("ファイルを出力できません。" + System.Environment.NewLine + "指定したフォルダパスに次の文字は使用しないでください" + System.Environment.NewLine + @"[]", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        return;
                    }

                    // GetExtension keeps the dot and the case, so only exactly .xlsx, .xls or .csv
                    // pass. Any other extension, such as .CSV, reaches the default branch and
                    // cancels the output.
                    var ext = System.IO.Path.GetExtension(saveFileDialog1.FileName);
                    switch (ext)
                    {
                        case ".xlsx":
                        case ".xls":
                        case ".csv":
                            break;
                        default:
                            System.Windows.MessageBox.Show("拡張子が正しくありません。" + System.Environment.NewLine + ".xlsx　か　.xls を指定してください。" + System.Environment.NewLine + "ファイル出力をキャンセルします。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                            return;
                    }

                    //出力処理
                    NamelistManager.OutputFile(namelistEntity, saveFileDialog1.FileName);


                    //保存に成功したらフォルダパス保存
                    FileInfo fi = new FileInfo(saveFileDialog1.FileName);
                    // The folder is saved only after OutputFile returns, so a failed export leaves
                    // the previous folder setting unchanged.
                    ConfigControler.SetUserConfigValue("OutputDirectory", fi.Directory.ToString());

                    // 出力先フォルダを開くかを問い合わせるフォーム
                    OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。", "名簿管理",
                        Path.GetDirectoryName(saveFileDialog1.FileName), this, saveFileDialog1.FileName);
                }
                catch (FilePathContainsBlanketException ex)
                {
                    // Only FilePathContainsBlanketException and IOException are handled here as
                    // messages. Other exceptions reach the button handlers, which log them.
                    MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (System.IO.IOException ex)
                {
                    MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>使われていたら困る項目名</summary>
        /// <returns>rt</returns>
        public static DataTable GetUnusableTitleNameTable()
        {
            // Builds the column titles an import must not use, one row per name in column
            // titleName. CallImportUI passes this table to the import window.
            DataTable rt = new DataTable();
            rt.TableName = "unusableTitleName";
            rt.Columns.Add("titleName", typeof(string));

            string[] unusableTitleNames = new string[] { "NAMELISTID", "PARENTID" };
            foreach (var name in unusableTitleNames)
            {
                var rtRow = rt.NewRow();
                rtRow["titleName"] = name;
                rt.Rows.Add(rtRow);
            }
            return rt;
        }
    }
}
