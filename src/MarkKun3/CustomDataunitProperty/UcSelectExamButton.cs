/*
 * Shows a labelled combo box listing "（なし）" with ID 0, followed by every unit in KeyDt of
 * DataunitType.type1 except the one being edited. Value turns the selection into the chosen unit's
 * ID as text, or "" for none. Save writes that text as an option row named after the property for
 * a given exam ID, passing a one-table DataSet to DataunitManager.AddAndEditOption.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Definition;

namespace MarkKun3.CustomDataunitProperty
{
    /// <summary>
    /// 別の試験を選ぶ独自プロパティ。値は選んだ試験のデータユニットID（未選択は空）。
    /// 試験を保存してIDが決まってから Save で、その試験のオプションとして書く。
    /// </summary>
    public class UcSelectExamButton : UserControl
    {
        private readonly string propertyName;
        private readonly DataunitEntity dataunitEntity;
        private readonly ComboBox comboBox = new ComboBox();

        private class ExamItem
        {
            public long ID { get; set; }
            public string Name { get; set; }
        }

        public UcSelectExamButton(string propertyName, long dataunitID, DataunitEntity dataunitEntity)
        {
            this.propertyName = propertyName;
            this.dataunitEntity = dataunitEntity;

            // ID 0 is never a stored unit, so index 0 stands for "none" and Value maps it to "".
            List<ExamItem> exams = new List<ExamItem> { new ExamItem { ID = 0, Name = "（なし）" } };
            foreach (DataRow row in dataunitEntity.KeyDt.Rows)
            {
                // The unboxing cast needs the ID column to hold Int64 values; any other type
                // throws InvalidCastException.
                long id = (long)row[DataunitEntity.GetColumnName_KeyTable_ID()];
                // Leaving out dataunitID keeps an exam from being offered as its own choice.
                if (id != dataunitID && dataunitEntity.GetDataunitType(id) == DataunitType.type1)
                {
                    exams.Add(new ExamItem { ID = id, Name = row[DataunitEntity.GetColumnName_keyTable_DataunitName()].ToString() });
                }
            }
            comboBox.ItemsSource = exams;
            comboBox.DisplayMemberPath = "Name";
            // SelectedValue therefore returns the item's boxed long ID, which the Value getter
            // relies on.
            comboBox.SelectedValuePath = "ID";
            comboBox.SelectedIndex = 0;

            Grid grid = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            TextBlock label = new TextBlock { Text = propertyName, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(comboBox, 1);
            grid.Children.Add(label);
            grid.Children.Add(comboBox);
            Content = grid;
        }

        public string Value
        {
            get
            {
                // Example: selecting an exam with ID 15 gives "15"; "（なし）" or no selection gives
                // "".
                long id = comboBox.SelectedValue == null ? 0 : (long)comboBox.SelectedValue;
                return id > 0 ? id.ToString() : "";
            }
            set
            {
                long id;
                // Unparsable or empty text becomes 0L and selects "（なし）". A boxed long must be
                // used so it matches the items' IDs. An ID that is not in the list leaves
                // SelectedValue null.
                comboBox.SelectedValue = long.TryParse(value, out id) ? id : 0L;
                if (comboBox.SelectedValue == null)
                {
                    // Falls back to "（なし）" so the control never stays without a selection.
                    comboBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// 選んだ試験を、保存した試験（examID）のオプション（名前はプロパティ名）に書く
        /// </summary>
        public void Save(long examID)
        {
            // Clone copies only the schema, so the DataSet that is sent holds just this one option
            // row.
            DataTable optionDt = dataunitEntity.OptionDt.Clone();
            optionDt.TableName = DataunitEntity.GetTableName_OptionTable();
            // Deleted rows are skipped because reading their fields throws.
            DataRow stored = dataunitEntity.OptionDt.AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted
                && (long)r[DataunitEntity.GetColumnName_OptionTable_ParentID()] == examID
                && r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == propertyName);
            DataRow row;
            if (stored != null)
            {
                // ImportRow keeps the row's state and original values, so a stored option is
                // edited rather than added a second time.
                optionDt.ImportRow(stored);
                row = optionDt.Rows[0];
            }
            else
            {
                row = optionDt.NewRow();
                row[DataunitEntity.GetColumnName_OptionTable_ParentID()] = examID;
                row[DataunitEntity.GetColumnName_OptionTable_OptionName()] = propertyName;
                optionDt.Rows.Add(row);
            }
            row[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = Value;
            DataSet ds = new DataSet();
            ds.Tables.Add(optionDt);
            // A local copy is needed because a readonly field cannot be passed by ref outside a
            // constructor.
            DataunitEntity entity = dataunitEntity;
            DataunitIF.DataunitManager.AddAndEditOption(ds, ref entity);
        }
    }
}
