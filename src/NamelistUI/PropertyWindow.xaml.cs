/*
 * Lets the user edit a name list's property definitions in a grid. On load, properties without a
 * stored id are first registered through NamelistManager, any rows still lacking an id are
 * dropped, and a copy of the property table is bound to the grid so edits stay local until OK. Key
 * rows, and the row right after a key row, are protected. For those rows the grid's built-in add
 * and delete are off, delete buttons in column 6 are hidden on render and on every scroll, and the
 * Delete key and cell editing are blocked. OK validates the names, then removes, adds and renames
 * properties through NamelistManager.
 */
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CommonWpfUI;
using System.IO;
using NamelistIF;

namespace NamelistUI
{
    /// <summary>
    /// PropertyWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PropertyWindow : System.Windows.Window
    {
        /// <summary>
        /// Name list whose properties are edited; NamelistManager updates it by ref on load and on
        /// OK.
        /// </summary>
        public NamelistEntity namelistEntity;
        public string connectionString;
        /// <summary>
        /// Stored ids of properties deleted in the grid. They are applied by RemoveNamelistProperty
        /// only when OK gets past validation, so closing without OK discards them.
        /// </summary>
        private List<long> removeRowIDList;
        #region Constractor

        /// <summary>
        /// Only the entity is kept; Window_Loaded takes the connection string from
        /// namelistEntity.ConnectionString.
        /// </summary>
        public PropertyWindow(string _connectionString, ref NamelistEntity _namelistEntity)
        {
            InitializeComponent();
            namelistEntity = _namelistEntity;
        }

        #endregion

        #region EventHandler
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> _propertyName = new List<string>();
            // A PROPERTYID of DBNull marks a property not yet stored. The names are gathered only
            // to decide whether the registration call is needed.
            for (int i = 0; i < namelistEntity.PropertyDt.Rows.Count; i++)
            {
                if (namelistEntity.PropertyDt.Rows[i][NamelistEntity.GetColumnName_property_PROPERTYID()] == DBNull.Value)
                {
                    _propertyName.Add(namelistEntity.PropertyDt.Rows[i][NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString());
                }
            }
            if (_propertyName.Count > 0)
            {
                NamelistManager.RegistUnregisteredProperties(namelistEntity.ConnectionString, ref namelistEntity);
            }
            // Runs from the last row down so that RemoveAt does not shift rows still to be
            // checked.
            for (int i = namelistEntity.PropertyDt.Rows.Count - 1; i >= 0; i--)
            {
                if (namelistEntity.PropertyDt.Rows[i][NamelistEntity.GetColumnName_property_PROPERTYID()] == DBNull.Value)
                {
                    namelistEntity.PropertyDt.Rows.RemoveAt(i);
                }
            }
            // The grid edits a copy, so the entity's property table is unchanged until OK hands
            // the edits to NamelistManager; closing without OK discards them.
            DataTable dataTable = namelistEntity.PropertyDt.Copy();
            dataGrid1.DataContext = dataTable;
            propertyType.ItemsSource = GetSystemTypeTable().DefaultView;
            removeRowIDList = new List<long>();
            // The delete buttons live inside generated cells, so the visibility rule is applied
            // once content has rendered.
            ContentRendered += (s, ea) =>
            {
                Window_ContentRendered();
            };
        }

        /// <summary>
        /// 種別の値リストを取得する
        /// </summary>
        /// <returns></returns>
        private DataTable GetSystemTypeTable()
        {
            // Value list for the type column, with text mapping to 1 and number to 0; btnAdd gives
            // new rows 1.
            DataTable table = new DataTable();        // システム種別名称テーブル
            table.Columns.Add("propertyName", typeof(string));
            table.Columns.Add("propertyType", typeof(int));

            string[] nameArray = new string[] { "テキスト", "数値" };

            foreach (string name in nameArray)
            {
                DataRow dr = table.NewRow();
                dr["propertyName"] = name;
                if (name == "テキスト")
                {
                    dr["propertyType"] = 1;
                }
                else
                {
                    dr["propertyType"] = 0;
                }
                table.Rows.Add(dr);
            }
            return table;
        }

        private MenuItem GetMenuItem(string header, RoutedEventHandler reHandler)
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = header;
            menuItem.Click += reHandler;
            return menuItem;
        }

        private void Window_ContentRendered()
        {
            // Forces cell generation so GetCellContent can find the delete buttons.
            dataGrid1.UpdateLayout();
            // With built-in add and delete off, rows change only through btnAdd and
            // DeleteBtn_Click.
            dataGrid1.CanUserDeleteRows = false;
            dataGrid1.CanUserAddRows = false;
            DataTable dataTable = (DataTable)dataGrid1.DataContext;
            for (int i = 0; i < dataGrid1.Items.Count; i++)
            {
                object value = dataTable.Rows[i][NamelistEntity.GetColumnName_property_ISKEY()];
                // A row is protected if it is a key or follows a key. Example: ISKEY values true,
                // false, false hide the buttons of rows 0 and 1 and leave row 2's button visible.
                // Grid items and table rows are paired by the same index.
                if (bool.Parse(value.ToString()) || (i > 0 && bool.Parse(dataTable.Rows[i - 1][NamelistEntity.GetColumnName_property_ISKEY()].ToString())))
                {
                    // Column 6 holds the delete button. GetCellContent returns null for rows
                    // without a generated container, so those rows are skipped here and handled
                    // later by the scroll handler.
                    FrameworkElement col_rowDelete = (FrameworkElement)dataGrid1.Columns[6].GetCellContent(dataGrid1.Items[i]);
                    if (col_rowDelete != null)
                    {
                        Button delButton = GetChildElement<Button>(col_rowDelete, 0);
                        if (delButton != null)
                        {
                            delButton.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
            ScrollViewer scrollViewer = GetScrollViewer(dataGrid1);
            scrollViewer.ScrollChanged += new ScrollChangedEventHandler(Scroll_ScrollChanged);
        }
        /// <summary>
        /// Depth-first search of the visual tree for the first ScrollViewer, returning null if
        /// there is none; Window_ContentRendered requires one to exist.
        /// </summary>
        private ScrollViewer GetScrollViewer(FrameworkElement fe)
        {
            int count = VisualTreeHelper.GetChildrenCount(fe);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(fe, i) as FrameworkElement;
                if (child == null)
                {
                    continue;
                }
                if (child is ScrollViewer)
                {
                    return (ScrollViewer)child;
                }
                ScrollViewer scrollViewer = GetScrollViewer(child);
                if (scrollViewer != null)
                {
                    return scrollViewer;
                }
            }
            return null;
        }
        /// <summary>
        /// Re-applies the protection rule to every row that currently has generated cells. Each
        /// button is set explicitly to Hidden or Visible, so rows newly brought into view get the
        /// rule too.
        /// </summary>
        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DataTable dataTable = (DataTable)dataGrid1.DataContext;
            for (int i = 0; i < dataGrid1.Items.Count; i++)
            {
                object value = dataTable.Rows[i][NamelistEntity.GetColumnName_property_ISKEY()];
                FrameworkElement col_rowDelete = (FrameworkElement)dataGrid1.Columns[6].GetCellContent(dataGrid1.Items[i]);
                if (col_rowDelete != null)
                {
                    Button delButton = GetChildElement<Button>(col_rowDelete, 0);
                    if (delButton != null)
                    {
                        if (bool.Parse(value.ToString()) || (i > 0 && bool.Parse(dataTable.Rows[i - 1][NamelistEntity.GetColumnName_property_ISKEY()].ToString())))
                        {
                            delButton.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            delButton.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 行削除ボタンクリックイベントハンドラ
        /// </summary>
        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // The row is taken from CurrentItem, so the clicked row must be the current item.
            int index = dataGrid1.Items.IndexOf(dataGrid1.CurrentItem);
            if (index > -1)
            {
                DataTable dataTable = (DataTable)dataGrid1.DataContext;
                object value = dataTable.Rows[index][NamelistEntity.GetColumnName_property_ISKEY()];
                // Deletes only when the row is not a key, is not the first row, and the row above
                // is not a key; otherwise the click does nothing.
                if (!bool.Parse(value.ToString()))
                {
                    if (index > 0)
                    {
                        if (!bool.Parse(dataTable.Rows[index - 1][NamelistEntity.GetColumnName_property_ISKEY()].ToString()))
                        {
                            // Only ids above zero are queued for removal. Rows from btnAdd carry
                            // id 0 and are simply dropped from the copy, since they were never
                            // stored.
                            long propertyID = (long)dataTable.Rows[index][NamelistEntity.GetColumnName_property_PROPERTYID()];
                            if (propertyID > 0) {
                                removeRowIDList.Add(propertyID);
                            }

                            dataTable.Rows.RemoveAt(index);
                            dataGrid1.CanUserDeleteRows = false;
                            dataGrid1.CanUserAddRows = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Delete key is swallowed for key rows and for the row right after a key row. A DBNull
        /// key cell counts as not a key here.
        /// </summary>
        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 行削除処理
            if (e.Key == Key.Delete)
            {
                DataTable dataTable = (DataTable)dataGrid1.DataContext;
                int index = dataGrid1.Items.IndexOf(dataGrid1.CurrentItem);
                if (index > -1 && dataTable.Rows.Count > index)
                {
                    object value = dataTable.Rows[index][NamelistEntity.GetColumnName_property_ISKEY()];
                    if (value != DBNull.Value && bool.Parse(value.ToString()))
                    {
                        e.Handled = true;
                        return;
                    }
                    if (index > 0)
                    {
                        object value2 = dataTable.Rows[index - 1][NamelistEntity.GetColumnName_property_ISKEY()];
                        if (value2 != DBNull.Value && bool.Parse(value2.ToString()))
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order on OK: trim the names, then reject empty, invalid-character, duplicate and
        /// reserved names. After that, queued properties are removed, new ones are added and
        /// existing ones are renamed. A failing check shows a message and returns before anything
        /// is written.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 更新処理

                DataTable dataTable = (DataTable)dataGrid1.DataContext;
                // 文字列の前後の空白文字を除去する
                NamelistManager.TrimBlankFromPropertyName(ref dataTable);

                #region バリデート

                // 入力していない項目がないかを検証する
                if (NamelistManager.CheckExistsEmptyProperty(dataTable))
                {
                    MessageBox.Show("入力されていない行があります。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                    return;
                }

                // 使用できない文字が使用されていないかどうかを検証する
                if (NamelistManager.CheckInvalidCharPropertyName(dataTable))
                {
                    MessageBox.Show("属性名称には次の文字は使用できません。" + Environment.NewLine
                                        + @"( ) { } [ ] < > "" ' , . / ; : ^ ~ = * + - $ & % ! ? ¥ @"
                            , Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                            , MessageBoxButton.OK
                            , MessageBoxImage.Information
                            , MessageBoxResult.OK);
                    return;
                }

                // 重複がないかを検証する
                if (NamelistManager.CheckDuplicationPropertyName(dataTable))
                {
                    MessageBox.Show("属性名称が重複しています。"
                        , Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                        , MessageBoxButton.OK
                        , MessageBoxImage.Information
                        , MessageBoxResult.OK);
                    return;
                }

                #endregion

                #region 使用不可名称テーブル作成

                // Table of names from NamelistWindow that properties may not use, matched on its
                // titleName column.
                DataTable unusableTitleNamesTable = NamelistWindow.GetUnusableTitleNameTable();

                #endregion

                #region titleNamesバリデート

                foreach (DataRow row in dataTable.Rows)
                {
                    string propertyName = row[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString().Trim();

                    // Single quotes are doubled so that a name containing one still forms a valid
                    // RowFilter string literal; for example a'b becomes 'a''b'.
                    using (DataView dv = new DataView(unusableTitleNamesTable, "titleName = " + "'" + propertyName.Replace("'", "''") + "'", null, DataViewRowState.CurrentRows))
                    {
                        if (dv.Count > 0)
                        {
                            MessageBox.Show(propertyName + "は、属性として登録できません。"
                            , Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                            , MessageBoxButton.OK
                            , MessageBoxImage.Information
                            , MessageBoxResult.OK);
                            return;
                        }
                    }
                }

                #endregion

                // 削除したデータを削除する
                NamelistManager.RemoveNamelistProperty(removeRowIDList, ref namelistEntity);

                // データを追加する
                List<string> newPropertyNames = new List<string>();
                // Id 0 marks rows added by btnAdd. Their trimmed names are added as new properties
                // after the removals have been applied.
                foreach (DataRow row in dataTable.Rows)
                {
                    long propertyID = (long)row[NamelistEntity.GetColumnName_property_PROPERTYID()];
                    if (propertyID == 0)
                    {
                        newPropertyNames.Add(row[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString().Trim());
                    }
                }
                NamelistManager.AddNamelistProperty(newPropertyNames, ref namelistEntity);
                // データを更新する
                Dictionary<long, string> editPropertyNames = new Dictionary<long, string>();

                // Every row with a stored id is renamed by id, whether or not its name changed. A
                // repeated id would make Add throw, which the catch below reports.
                foreach (DataRow row in dataTable.Rows)
                {
                    long propertyID = (long)row[NamelistEntity.GetColumnName_property_PROPERTYID()];
                    if (propertyID > 0)
                    {
                        editPropertyNames.Add(propertyID, row[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString().Trim());
                    }
                }
                NamelistManager.EditNamelistProperty(editPropertyNames, ref namelistEntity);

                // Success is reported only after all three NamelistManager steps finish. An
                // exception is instead logged to the Log folder and shown, and the window stays
                // open.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                string exceptionOutputDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (exceptionOutputDir == null || !Directory.Exists(exceptionOutputDir))
                {
                    exceptionOutputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                exceptionOutputDir = System.IO.Path.Combine(exceptionOutputDir, "Log");
                Core.OutputException.OutputExceptionFile(ex, exceptionOutputDir, true);
                Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "属性の設定に失敗しました。", ex.ToString());
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Discards the grid copy and any queued deletions.
            DialogResult = false;
            Close();
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // New row defaults: id 0 marks it as unsaved, it is not a key, it has no digit or
            // format checks, and its type is 1 (text).
            DataTable dataTable = (DataTable)dataGrid1.DataContext;
            DataRow dataRow = dataTable.NewRow();
            dataRow[NamelistEntity.GetColumnName_property_PROPERTYID()] = 0;
            dataRow[NamelistEntity.GetColumnName_property_ISKEY()] = false;
            dataRow[NamelistEntity.GetColumnName_property_checkDigit()] = false;
            dataRow[NamelistEntity.GetColumnName_property_minimumDigit()] = 0;
            dataRow[NamelistEntity.GetColumnName_property_maximumDigit()] = 0;
            dataRow[NamelistEntity.GetColumnName_property_checkFormat()] = false;
            dataRow[NamelistEntity.GetColumnName_property_format()] = "";
            dataRow[NamelistEntity.GetColumnName_property_propertyType()] = 1;
            dataTable.Rows.Add(dataRow);
        }
        #endregion

        /// <summary>
        /// Applies the same protection rule as deletion: editing is cancelled for key rows and for
        /// the row right after a key row.
        /// </summary>
        private void dataGrid1_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            DataTable dataTable = (DataTable)dataGrid1.DataContext;
            int index = dataGrid1.Items.IndexOf(dataGrid1.CurrentItem);
            if (index > -1 && dataTable.Rows.Count > index)
            {
                object value = dataTable.Rows[index][NamelistEntity.GetColumnName_property_ISKEY()];
                if (value != DBNull.Value && bool.Parse(value.ToString()))
                {
                    e.Cancel = true;
                    return;
                }
                if (index > 0)
                {
                    object value2 = dataTable.Rows[index - 1][NamelistEntity.GetColumnName_property_ISKEY()];
                    if (value2 != DBNull.Value && bool.Parse(value2.ToString()))
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the visual child at childIdx and returns it if it is a T; otherwise it searches
        /// that child's descendants depth-first and returns the first T found. If the child has no
        /// children, the result is reference itself when reference is a T, else null. reference
        /// must have a child at childIdx.
        /// </summary>
        private T GetChildElement<T>(DependencyObject reference, int childIdx) where T : FrameworkElement
        {
            var child = VisualTreeHelper.GetChild(reference, childIdx);
            if (child == null)
            {
                return default(T);
            }
            else if (child is T)
            {
                return (T)child;
            }

            var temp = reference;
            var childnum = VisualTreeHelper.GetChildrenCount(child);
            for (int i = 0; i < childnum; i++)
            {
                temp = GetChildElement<T>(child, i);
                if (temp != null)
                {
                    break;
                }
            }
            return temp as T;
        }
    }
}
