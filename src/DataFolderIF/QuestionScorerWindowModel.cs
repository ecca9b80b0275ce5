/*
 * Builds the model behind a grid where each of three questions is given a scorer chosen from a
 * combo box. The constructor creates the display table, with a text column and a matching
 * _ScorerID column per question, then the fixed scorer list, and then one combo column per
 * question. This order matters, because the columns read the display table's column names and bind
 * to the scorer list's view. Edits flow back through dgScorer_CellEditEnding, which writes both
 * the shown name and the chosen ID into the display row.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CommonXDAO;
using Core;
using DataFolderBL;


namespace DataFolderIF
{
    public class QuestionScorerWindowModel : INotifyPropertyChanged
    {
        private DataGrid dgScorer;
        private Grid scorerGrid;
        private DataTable scorerDt;

        private DataTable displayDt;
        public event PropertyChangedEventHandler PropertyChanged;

        public QuestionScorerWindowModel(DataGrid dgScorer, Grid scorerGrid)
        {
            this.dgScorer = dgScorer;

            // 表示用データを作成
            DataTable displayDt = new DataTable();
            displayDt.Columns.Add("設問1", typeof(string));
            displayDt.Columns.Add("設問1_ScorerID", typeof(int));
            displayDt.Columns.Add("設問2", typeof(string));
            displayDt.Columns.Add("設問2_ScorerID", typeof(int));
            displayDt.Columns.Add("設問3", typeof(string));
            displayDt.Columns.Add("設問3_ScorerID", typeof(int));
            this.DisplayDt = displayDt;

            // 採点者データを作成
            createScorerDt();

            // 表示用DataGridに列を追加
            addDataGridColumns();

            this.scorerGrid = scorerGrid;
        }

        /// <summary>
        /// 採点者DataTableを作成
        /// </summary>
        private void createScorerDt()
        {
            // Lookup list for the combo columns. Its first row, ID -1 with an empty name, gives an
            // empty choice ahead of 採点者1 to 採点者4.
            this.scorerDt = new DataTable();
            this.scorerDt.Columns.Add(new DataColumn { ColumnName = "ID", DataType = typeof(int) });
            this.scorerDt.Columns.Add(new DataColumn { ColumnName = "NAME", DataType = typeof(string) });

            DataRow newRow;

            newRow = scorerDt.NewRow();
            newRow["ID"] = -1;
            newRow["NAME"] = "";
            scorerDt.Rows.Add(newRow);
            
            newRow = scorerDt.NewRow();
            newRow["ID"] = 1;
            newRow["NAME"] = "採点者1";
            scorerDt.Rows.Add(newRow);

            newRow = scorerDt.NewRow();
            newRow["ID"] = 2;
            newRow["NAME"] = "採点者2";
            scorerDt.Rows.Add(newRow);

            newRow = scorerDt.NewRow();
            newRow["ID"] = 3;
            newRow["NAME"] = "採点者3";
            scorerDt.Rows.Add(newRow);

            newRow = scorerDt.NewRow();
            newRow["ID"] = 4;
            newRow["NAME"] = "採点者4";
            scorerDt.Rows.Add(newRow);
         } 

        /// <summary>
        /// 表示用DataTableプロパティ 
        /// </summary>
        public DataTable DisplayDt
        {
            get
            {
                return displayDt;
            }

            private set
            {
                this.displayDt = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DisplayDt"));
                }
            }
        }

        /// <summary>
        /// 表示用DataGridに列を追加
        /// （表示用DataTableの列が変更された場合に備え、列の作成処理を共通化して実行する）
        /// </summary>
        private void addDataGridColumns()
        {
            foreach (DataColumn dc in displayDt.Columns)
                {
                    // Only the text columns get a combo column; each _ScorerID column has no grid
                    // column and is filled on edit. Example: 設問2 yields a column headed 設問2 whose
                    // text binds to the 設問2 field.
                    if (!dc.ColumnName.Contains("_ScorerID"))
                    {
                        this.dgScorer.Columns.Add(
                            new DataGridComboBoxColumn()
                            {
                                Header = dc.ColumnName,
                                DisplayMemberPath = "NAME",
                                SelectedValuePath = "ID",
                                TextBinding = new Binding(dc.ColumnName),
                                ItemsSource = this.scorerDt.DefaultView
                            }
                        );
                    }
                }
        }


        /// <summary>
        /// 行追加ボタンクリック時
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        public void btnAddRow_Click(object sender, RoutedEventArgs e)
        {
            // Adds an empty row, leaving every question unassigned, and reassigns DisplayDt so
            // listeners receive PropertyChanged.
            DataRow dr = displayDt.NewRow();
            displayDt.Rows.Add(dr);
            this.DisplayDt = displayDt;
        }

        /// <summary>
        /// セルの編集が完了した際に、表示用DataTableに値を再セットする
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        public void dgScorer_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // The column header doubles as the column name. Example: header 設問3 with 採点者3 selected
            // stores 採点者3 in 設問3 and 3 in 設問3_ScorerID; with nothing selected, the ID becomes
            // DBNull.
            ComboBox cb = e.EditingElement as ComboBox;
            this.DisplayDt.Rows[e.Row.GetIndex()][e.Column.Header.ToString()] = cb.Text;
            this.DisplayDt.Rows[e.Row.GetIndex()][e.Column.Header.ToString() + "_ScorerID"] = cb.SelectedValue ?? DBNull.Value;
        }
    }
}
