/*
 * A mapping grid that lets selected rows be removed and keeps them out when rows are rebuilt.
 * DeleteRow removes the selected rows and returns (sheet order number, day) pairs. The constructor
 * takes such pairs, and CreateOneRow drops base rows whose day is listed for that sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;

namespace CommonConfirmerUI
{
	public class MappintDataGridViewForKintai : MappingDataGridView
	{
		private Tuple<int, int>[] deletedRows;
		public MappintDataGridViewForKintai(DataGridViewCellEventHandler CellDoubleClickEvent, Tuple<int, int>[] deleteRows) : base(CellDoubleClickEvent)
		{
			deletedRows = deleteRows;
		}

		protected override DataRow[] CreateOneRow(DataGridViewRow targetRow,DataTable mappingTable, DataTable displayDgvSouceTable)
		{
			DataRow[] OneRow = base.CreateOneRow(targetRow, mappingTable, displayDgvSouceTable);
			int sheetOrderNumber = Convert.ToInt32(targetRow.Cells["dgvcSheetOrderNumber"].Value);
			var deletedDays=deletedRows.AsEnumerable().Where(val => val.Item1 == sheetOrderNumber).Select(val => val.Item2);
			// The 日 value is converted to narrow characters before parsing, so a full-width "１５"
			// becomes 15 and matches a deleted day 15. A non-numeric day makes int.Parse throw.
			var range =OneRow.AsEnumerable().Where(row=>!deletedDays.Contains
			(int.Parse(Microsoft.VisualBasic.Strings.StrConv(row.Field<object>("日").ToString(), Microsoft.VisualBasic.VbStrConv.Narrow, 0x0411))));
			return range.ToArray();
		}

		public Tuple<int, int>[] DeleteRow()
		{
			List<Tuple<int, int>> deletedList = new List<Tuple<int, int>>();
			// Walks from the last row upward so that RemoveAt does not shift the rows still to be
			// visited.
			for (int i = Rows.Count-1; i >=0; i--)
			{
				DataGridViewRow row= Rows[i];
				if (row.Selected)
				{
					int sheetOrderNumber = -1;
					foreach (DataGridViewCell cell in row.Cells)
					{
						object val = cell.Value;
						// The first bound cell links this row to a target grid row, whose
						// dgvcSheetOrderNumber gives the sheet. Selected rows with no bound cell
						// stay in the grid and are not reported.
						if(val is MappingDataGridView.BindCellValue)
						{
							MappingDataGridView.BindCellValue bindValue = (MappingDataGridView.BindCellValue)val;
							sheetOrderNumber = Convert.ToInt32(targetDataGridView.Rows[bindValue.targetRowIndex].Cells["dgvcSheetOrderNumber"].Value);
							break;
						}
					}
					if (sheetOrderNumber >= 0)
					{
						int day = int.Parse(Microsoft.VisualBasic.Strings.StrConv(row.Cells["日"].Value.ToString(), Microsoft.VisualBasic.VbStrConv.Narrow, 0x0411));
						deletedList.Add(new Tuple<int, int>(sheetOrderNumber, day));
						Rows.RemoveAt(i);
					}
				}
			}
			return deletedList.ToArray();
		}

		public bool CheckExistRow(int targetRowIndex)
		{
			DataTable table =(DataTable) this.DataSource;
			// True when at least one mapping entry for targetRowIndex has a non-null cell.
			int val = (from row in mappingCellTable.AsEnumerable()
					   where Convert.ToInt32(row.Field<object>("targetRowIndex")) == targetRowIndex
					   where row.Field<DataGridViewCell>("dataGridViewCell") != null
					   select row).Count();
			return val > 0;
		}
	}
}
