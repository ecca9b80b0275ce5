/*
 * Lets the user tick which data units show in the tree, and saves only the ones whose setting
 * changed. The constructor records each node's IsDisplays before binding the same collection, so
 * the checkboxes edit the live TestData objects directly. OK writes the changed nodes as option
 * rows and then records the current values again. Window_Closed puts back any node whose value
 * still differs from the recorded one, which after OK is none.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using DataunitIF;
using Definition;

namespace MarkKun3
{
    /// <summary>
    /// データユニットの表示／非表示設定。メイン画面のツリーの項目をそのまま並べ、チェックで表示（IsDisplays）を切り替える。
    /// OKで変えた項目のオプション DATAUNITVISIBLITY（0 表示、1 非表示）を保存し、キャンセルでは元の表示に戻す。
    /// </summary>
    public partial class SetDataunitVisiblityWindow : Window
    {
        private DataunitEntity dataunitEntity;
        /// <summary>
        /// Keyed by node object, with one entry per node in the tree, holding its IsDisplays as of
        /// the last record.
        /// </summary>
        private Dictionary<TestData, bool> originalDisplays = new Dictionary<TestData, bool>();

        public SetDataunitVisiblityWindow(DataunitEntity dataunitEntity, ObservableCollection<TestData> testDataList)
        {
            InitializeComponent();
            this.dataunitEntity = dataunitEntity;
            // The record must exist before the user can touch a checkbox, because Window_Closed
            // restores from it.
            recordDisplays(testDataList);
            tvData.ItemsSource = testDataList;
        }

        /// <summary>
        /// Walks the children depth first, so nodes at any depth are recorded; children must not be
        /// null, since foreach over null throws.
        /// </summary>
        private void recordDisplays(IEnumerable<TestData> items)
        {
            foreach (TestData item in items)
            {
                originalDisplays[item] = item.IsDisplays;
                recordDisplays(item.children);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Clone copies only the schema, so optionDt holds just the rows this save touches.
            DataTable optionDt = dataunitEntity.OptionDt.Clone();
            optionDt.TableName = DataunitEntity.GetTableName_OptionTable();
            foreach (KeyValuePair<TestData, bool> pair in originalDisplays.Where(p => p.Key.IsDisplays != p.Value))
            {
                long id = pair.Key.id;
                // For example, a node that is unticked gets the integer value of
                // DataunitVisiblity.hide, stored as text.
                string value = ((int)(pair.Key.IsDisplays ? DataunitVisiblity.visible : DataunitVisiblity.hide)).ToString();
                // Reuses the node's existing DATAUNITVISIBLITY row so its other columns carry
                // over; rows marked Deleted are skipped, since reading their fields would throw.
                DataRow stored = dataunitEntity.OptionDt.AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted
                    && (long)r[DataunitEntity.GetColumnName_OptionTable_ParentID()] == id
                    && r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "DATAUNITVISIBLITY");
                DataRow row;
                if (stored != null)
                {
                    // ImportRow adds a copy to optionDt, and only that copy is edited below;
                    // OptionDt itself is changed only through AddAndEditOption.
                    optionDt.ImportRow(stored);
                    row = optionDt.Rows[optionDt.Rows.Count - 1];
                }
                else
                {
                    row = optionDt.NewRow();
                    row[DataunitEntity.GetColumnName_OptionTable_ParentID()] = id;
                    row[DataunitEntity.GetColumnName_OptionTable_OptionName()] = "DATAUNITVISIBLITY";
                    optionDt.Rows.Add(row);
                }
                row[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = value;
            }
            // When nothing changed, no save is made, but the dialog still returns true.
            if (optionDt.Rows.Count > 0)
            {
                DataSet ds = new DataSet();
                ds.Tables.Add(optionDt);
                DataunitManager.AddAndEditOption(ds, ref dataunitEntity);
            }
            // 保存した表示を元の値とする（閉じたときに戻さない）
            foreach (TestData item in originalDisplays.Keys.ToList())
            {
                originalDisplays[item] = item.IsDisplays;
            }
            DialogResult = true;
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // キャンセル・閉じるでは、変えた表示を元に戻す
            foreach (KeyValuePair<TestData, bool> pair in originalDisplays)
            {
                // Only changed nodes are reassigned, so unchanged nodes raise no change
                // notifications.
                if (pair.Key.IsDisplays != pair.Value)
                {
                    pair.Key.IsDisplays = pair.Value;
                }
            }
        }
    }
}
