/*
 * Shows a dialog where the user picks a data unit to copy from, presented as a tree built from the
 * key table of a DataunitEntity. The constructor builds the tree once, calling GetTreeViewItem
 * recursively from parent ID 0 and keeping only visible units. Units of types minus1, 0, 1 and 2
 * are kept only if at least one descendant is kept. Units of types 3 and 9 are kept only if their
 * sheetType option is in the free-format list. Selecting a node records its ID and sheet type, and
 * OK or Cancel closes the dialog through DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Core;
using Definition;

namespace BeldeBex
{
    /// <summary>
    /// SelectCopyTestWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectCopyTestWindow : Window
    {
        private string _selectedSheetType;
        public string SelectedSheetType => _selectedSheetType;
        IEnumerable<string> freeFormatSheetTypes = null;
        DataunitEntity dataUnitEntity = null;
        /// <summary>
        /// Holds zero when nothing is selected, and is updated on every selection change even when
        /// OK stays disabled, so it can hold the ID of a node that cannot be confirmed.
        /// </summary>
        public Int64 copySourceDataunitId = 0;

        public SelectCopyTestWindow(IEnumerable<string> freeFormatSheetTypes, DataunitEntity dataUnitEntity)
        {
            InitializeComponent();
            _selectedSheetType = string.Empty;
            this.freeFormatSheetTypes = freeFormatSheetTypes;
            this.dataUnitEntity = dataUnitEntity;
            // The root level is the set of rows whose parent ID is 0. This runs after
            // InitializeComponent, so treeView already exists.
            var items = this.GetTreeViewItem(this.freeFormatSheetTypes, this.dataUnitEntity, 0);
            this.treeView.ItemsSource = items;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // When the window is shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return this value.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// ツリービューアイテムの取得
        /// </summary>
        /// <param name="freeFormatSheetTypes">フリーフォーマットシート名リスト</param>
        /// <param name="dataUnitEntity">データエンティティ</param>
        /// <param name="parentID">親のデータユニット(Key)</param>
        private IEnumerable<TreeViewItem> GetTreeViewItem(IEnumerable<string> freeFormatSheetTypes, DataunitEntity dataUnitEntity, Int64 parentID)
        {
            var items = new List<TreeViewItem>();

            // Every call scans all key rows, so children keep the row order of KeyDt.
            foreach (DataRow keyRow in dataUnitEntity.KeyDt.Rows)
            {
                if (Convert.ToInt64(keyRow[DataunitEntity.GetColumnName_KeyTable_ParentID()]) == parentID)
                {
                    Int64 dataUnitId = Convert.ToInt64(keyRow[DataunitEntity.GetColumnName_KeyTable_ID()]);

                    DataunitVisiblity visiblity = dataUnitEntity.GetDataunitVisiblity(dataUnitId);

                    if (visiblity == DataunitVisiblity.visible)
                    {
                        TreeViewItem item = new TreeViewItem();
                        item.DataUnitID = dataUnitId;
                        item.Name = keyRow[DataunitEntity.GetColumnName_keyTable_DataunitName()].ToString();
                        item.DataUnitType = (DataunitType)Convert.ToInt64(keyRow[DataunitEntity.GetColumnName_KeyTable_DataunitType()]);
                        item.SheetType = dataUnitEntity.GetOptionValue(item.DataUnitID, "sheetType");
                        item.IsExpanded = true;

                        switch (item.DataUnitType)
                        {
                            case DataunitType.type_minus1:
                            case DataunitType.type0:
                            case DataunitType.type1:
                            case DataunitType.type2:
                                // Children are the rows whose parent ID equals this unit's ID. A
                                // container with no kept children is dropped. For example, a type1
                                // unit whose only child is a type3 unit with a sheetType outside
                                // the free-format list is omitted, and its own parent may then be
                                // omitted as well.
                                item.Children = this.GetTreeViewItem(freeFormatSheetTypes, dataUnitEntity, item.DataUnitID);
                                if (item.Children.Count() > 0)
                                {
                                    items.Add(item);
                                }
                                break;
                            case DataunitType.type3:
                            case DataunitType.type9:
                                // Invisible units never reach this check, because visibility is
                                // tested before the type switch.
                                if (freeFormatSheetTypes.Contains(item.SheetType))
                                {
                                    items.Add(item);
                                }
                                break;
                            case DataunitType.type_minus11:
                                //何もしない
                                break;

                            default:
                                // An unlisted type aborts building the whole tree, so the
                                // exception escapes from the constructor.
                                throw new Exception("DataUnitTypeの値が不正です");
                        }
                    }
                }
            }

            return items;
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = this.treeView.SelectedItem as TreeViewItem;
            // The selected item is null when the selection is cleared or is not a tree item.
            copySourceDataunitId = item != null ? item.DataUnitID : 0;

            if (item == null)
            {
                this.btnOK.IsEnabled = false;
                this._selectedSheetType = string.Empty;
            }
            else
            {
                // A node with an empty sheet type can be selected but not confirmed: OK stays
                // disabled and SelectedSheetType stays empty, while copySourceDataunitId still
                // holds the node's ID.
                if (item.SheetType.Length > 0)
                {
                    this.btnOK.IsEnabled = true;
                    this._selectedSheetType = item.SheetType;
                }
                else
                {
                    this.btnOK.IsEnabled = false;
                    this._selectedSheetType = string.Empty;
                }
            }
        }
    }
}
