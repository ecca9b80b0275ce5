/*
 * Lets the user correct the cells of one sheet row, and of the columns grouped with the chosen
 * cell, while viewing that row's images. The constructor uses commonConfirmerIF to look up the
 * cell's mark error and image row inside a FormLoadingRing. It then picks the error judge type and
 * builds one correction panel, or for a duplication error one group box per duplicated row. On
 * Load the form either closes, when no image row was found, or fills the read-only preview grid
 * with the row. OK decodes each input and writes it into sourceTable through ChangeCellValue,
 * recording the touched cells in shownCellList. Delete buttons only hide a duplicated row's box
 * and record its sheet order number in deletedSheetOrderNumbers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Core;
using CommonConfirmerIF;
using Definition;
using static Definition.Enums;
using Definition.License;


namespace CommonConfirmerUI
{
    /// <summary>
    /// 修正フォーム
    /// </summary>
    public partial class FormCorrectCellValue : Form
    {
		/// <summary>
		/// Grid the form was opened from; its DataSource is cast to DataTable, and SetDataGridView
		/// copies its column visibility by column index.
		/// </summary>
		protected DataGridView sourceGridView;
		/// <summary>
		/// gridviewのsource（このデータグリッドに表示されているすべてのデータの塊）
		/// </summary>
		public DataTable sourceTable;
		/// <summary>
		/// Sheet order number of the row being corrected; it filters the preview grid and keys
		/// every cell lookup.
		/// </summary>
		protected int sheetOrderNumber;
		/// <summary>
		/// Correctを押したセルの属する列の表示名
		/// </summary>
		protected string columnName;

		/// <summary>
		/// この修正フォームでよく入力する列のセル値のリスト
		/// </summary>
		public List<string> cellValueList { get; private set; }

		/// <summary>
		/// Base save directory that GetImageDirectoryPath resolves image folders against.
		/// </summary>
		protected string currentSaveDirectoryPath;
		/// <summary>
		/// サーバにアクセスするためのインターフェース
		/// </summary>
		protected CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF;

		/// <summary>
		/// 誤り種類
		/// </summary>
		protected ErrorJudgeType errorJudgeType;
		/// <summary>
		/// 読み込んだシートの保存ディレクトリパスを生成するクラス
		/// </summary>
		protected SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator;

		/// <summary>
		/// 閉じるためのフラグ
		/// </summary>
		protected bool closeFlag = false;

		/// <summary>
		/// Number of the first mark error judge type found by the constructor, or 0 when none is
		/// found; it selects the text shown in tbxErrorType.
		/// </summary>
		protected long markErrorNumber = 0;

		/// <summary>
		/// 表示されているセル（データグリッドのcellに対応）のリスト
		/// </summary>
		public List<Tuple<int, string>> shownCellList;

		/// <summary>
		/// Filled only by btnDelete_Click; this form records the numbers and does not remove the
		/// rows from sourceTable.
		/// </summary>
		public List<long> deletedSheetOrderNumbers = new List<long>();
		
		/// <summary>
		/// 隠される受験者データの文字列
		/// </summary>
		string hiddenExamineeDataStr = "";

		/// <summary>
		/// 管理者用のライセンス
		/// </summary>
		Definition.License.License adminLicense;


		public FormCorrectCellValue(
			DataGridView sourceGridView, 
			int sheetOrderNumber, string columnName, string currentSaveDirectoryPath, 
			CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF, 
			SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator,
			string hiddenExamineeDataStr,
			Definition.License.License adminLicense)
        {
            // Must run before the work below, which adds the correction panel to pnlCorrect.
            InitializeComponent();

			this.sheetSaveDirectoryPathCreator = sheetSaveDirectoryPathCreator;

			// Assigned inside the lambda through closure capture.
			MarkErrorSetting markError = null;
			string sheetType = null;

			SheetInfoEntity sheetInfoEntity = null;

			this.hiddenExamineeDataStr = hiddenExamineeDataStr;
			this.adminLicense = adminLicense;

			// The setup body is passed as a DoWorkEventHandler to FormLoadingRing, which is shown
			// modally with this.Parent as owner.
			using (var r = new FormLoadingRing(new DoWorkEventHandler((sender2, e2) =>
            {
				this.sourceGridView = sourceGridView;
				var srcTable = (DataTable)(sourceGridView.DataSource);
				sourceTable = srcTable;

				this.sheetOrderNumber = sheetOrderNumber;
                this.columnName = columnName;
				this.currentSaveDirectoryPath = currentSaveDirectoryPath;				
				this.commonConfirmerIF = commonConfirmerIF;

				// May return null; that case is mapped to mark error number 0 further down.
				markError = commonConfirmerIF.GetCellError(sheetOrderNumber, columnName);
				var scannedDataEntity = commonConfirmerIF.GetScannedDataEntity();
				sheetInfoEntity = commonConfirmerIF.GetSheetInfoEntity();

				var imageFileRow = scannedDataEntity.GetImageFileRow(sheetOrderNumber, columnName);

				// With no image row, closeFlag makes Load close the form; errorJudgeType keeps its
				// default and markErrorNumber stays 0.
				if (imageFileRow == null)
				{
					closeFlag = true; // 閉じるためのフラグを立てる
				}
				else
				{
					var scannedDataPageRow = scannedDataEntity.GetScannedDataPage(
						Convert.ToInt32(imageFileRow.Field<object>("scannedDataPageID")));
					sheetType = scannedDataPageRow.Field<string>("sheetType");

					long markErrorNumber2 = markError == null ? 0 : markError.MarkErrorNumber;
					var markErrorList = commonConfirmerIF.GetMarkErrorJudgeType(markErrorNumber2);

					ErrorJudgeType judgeType;

					// Only the first entry is used, e.g. [(5, duplicationError), (7, …)] gives
					// markErrorNumber 5 and the duplication layout.
					if (markErrorList.Length != 0)
					{
						markErrorNumber = markErrorList.First().Item1;
						judgeType = markErrorList.First().Item2;
					}
					else
					{
						// An empty list falls back to matchValueError, which takes the
						// single-panel branch of CreateCorrectPanel.
						markErrorNumber = 0;
						judgeType = ErrorJudgeType.matchValueError;
					}

					pnlCorrect.Controls.Add(CreateCorrectPanel(sourceTable, sheetOrderNumber, columnName,
						judgeType, commonConfirmerIF, currentSaveDirectoryPath, sheetSaveDirectoryPathCreator,
						hiddenExamineeDataStr, adminLicense));

					// Kept so btnOK_Click reads the panels using the same judge type that laid
					// them out.
					errorJudgeType = judgeType;
				}				
			}), null))
			{
				r.ShowDialog(this.Parent);
			}

			// 誤り種類を表示しておく
			tbxErrorType.Text = commonConfirmerIF.GetMarkErrorName(markErrorNumber);

			// 画面の９割の大きさとする
			this.MaximumSize = new Size((int)(Screen.GetBounds(this).Width * 0.9), (int)(Screen.GetBounds(this).Height * 0.9));
			// Growth is capped at 90% of the screen, e.g. 1728x972 on a 1920x1080 screen;
			// pnlCorrect auto-scrolls whatever does not fit.
			adjustFormSize();
			// A zero size removes the cap again, so the user can enlarge the form by hand
			// afterwards.
			this.MaximumSize = new Size(0, 0);
		}

		/// <summary>
		/// パネル上のコントロールが収まるようにフォームの大きさを調整する
		/// </summary>
		protected void adjustFormSize()
		{
			// Finds the furthest right and bottom edges of the panel's children and resizes the
			// form by their difference from the panel size. pnlCorrect is anchored on all four
			// sides, so it follows the form. Example: panel 288x46 with a child reaching 500x300
			// grows the form by 212x254. An empty panel shrinks the form by the panel size, down
			// to MinimumSize.
			int wmMax = 0;
			int hmMax = 0;

			foreach (Control c in pnlCorrect.Controls)
			{
				var right = c.Location.X + c.Width;
				var bottom = c.Location.Y + c.Height;

				if (wmMax < right) wmMax = right;
				if (hmMax < bottom) hmMax = bottom;
			}

			var widthDiff = wmMax - pnlCorrect.Width;
			var heightDiff = hmMax - pnlCorrect.Height;
			this.Width += widthDiff;
			this.Height += heightDiff;
		}

		/// <summary>
		/// Closing from Load keeps a form that has no image row from being used.
		/// </summary>
		private void FormCorrectCellValue_Load(object sender, EventArgs e)
		{
			if (closeFlag)
			{
				Close();
			}
			else
				SetDataGridView();
		}

		/// <summary>
		/// Focuses the first TextBox under pnlCorrect that the helper returns; with none found,
		/// focus is left alone.
		/// </summary>
		private void FormCorrectCellValue_Shown(object sender, EventArgs e)
		{
			// 最初のテキストボックスにフォーカスを当てる
			var ctrls = FormControler.GetControlFromChildren<TextBox>(pnlCorrect);
			if (ctrls.Length != 0)
			{
				ctrls.First().Focus();
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				// A CorrectCellException shows a message and returns without setting DialogResult,
				// so the form stays open for another try.
				CorrectCellValueFromPanel(ref sourceTable, this.sheetOrderNumber, this.columnName, errorJudgeType, commonConfirmerIF);
			}
			catch (CorrectCellException)
			{
				var scannedDataEntity = commonConfirmerIF.GetScannedDataEntity();
				var sheetInfoEntity = commonConfirmerIF.GetSheetInfoEntity();

				var imageFileRow = scannedDataEntity.GetImageFileRow(sheetOrderNumber, columnName);
				var scannedDataPageRow = scannedDataEntity.GetScannedDataPage(
					Convert.ToInt32(imageFileRow.Field<object>("scannedDataPageID")));

				var sheetType = scannedDataPageRow.Field<string>("sheetType");

				MessageBox.Show("エラーが存在するため登録できません", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				return;
			}

			// DialogResult is OK only after every value has been written.
			this.DialogResult = DialogResult.OK;
            Close();
        }

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Draws the row's "rowNumber" cell value right-aligned in the row header; the displayed
		/// table must contain a rowNumber column.
		/// </summary>
		private void dataGridView1_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
		{
			DataGridView dataGridView = (DataGridView)sender;
			if (dataGridView.RowHeadersVisible)
			{
				int rowNum = Convert.ToInt32(dataGridView.Rows[e.RowIndex].Cells["rowNumber"].Value);


				Rectangle grid = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, dataGridView.RowHeadersWidth, e.RowBounds.Height);

				// Shrinks the header rectangle by 2 px on each side so the text stays clear of the
				// header border.
				grid.Inflate(-2, -2);

				// Under Mono the inherited row style carries no font; the grid's own font is used then.
				TextRenderer.DrawText(e.Graphics, rowNum.ToString(), e.InheritedRowStyle.Font ?? dataGridView.Font,
									grid, e.InheritedRowStyle.ForeColor,
									TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
			}
		}

		/// <summary>
		/// The sender is the delete button, and its Parent is the GroupBox built in
		/// CreateCorrectPanel, so the whole duplicated row's box is hidden. A hidden button cannot
		/// be clicked again, so each number is added at most once per box.
		/// </summary>
		private void btnDelete_Click(object sender, long targetSheetOrderNumber)
		{
			var res = MessageBox.Show("本当に削除してもよろしいですか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

			if (res == DialogResult.Yes)
			{
				(sender as Control).Parent.Visible = false;

				deletedSheetOrderNumbers.Add(targetSheetOrderNumber);
			}
		}

		/// <summary>
		/// 修正すべき列を表示するためのデータグリッドをセットアップする
		/// </summary>
		private void SetDataGridView()
		{
			// ToTable makes a separate copy holding only this sheet's rows, e.g. the filter
			// "sheetOrderNumber = 12", so the preview grid never edits sourceTable.
			dataGridView1.DataSource = new DataView(sourceTable, "sheetOrderNumber = " + sheetOrderNumber.ToString(), "", DataViewRowState.CurrentRows).ToTable();

			// カラムを非表示にする
			for (int i = 0; i < sourceGridView.Columns.Count; i++)
			{
				// Relies on the copied table yielding columns in the same order as
				// sourceGridView's columns.
				if (!sourceGridView.Columns[i].Visible)
				{
					dataGridView1.Columns[i].Visible = false;
				}
			}

			// Every row left after the filter matches sheetOrderNumber, so only the header test
			// picks the cell to select.
			dataGridView1.ClearSelection();

			foreach (DataGridViewRow row in dataGridView1.Rows)
			{
				if (Convert.ToInt32(row.Cells["sheetOrderNumber"].Value) == sheetOrderNumber)
				{
					foreach (DataGridViewCell cell in row.Cells)
					{
						// Matched on HeaderText because columnName holds the column's display
						// name.
						if (cell.OwningColumn.HeaderText == columnName)
						{
							cell.Selected = true;
							dataGridView1.CurrentCell = cell;
						}
					}
				}
			}
		}

		/// <summary>
		/// シートの属する群つまり複数行の画像に対するコントロールを作る
		/// </summary>
		protected virtual Control CreateCorrectPanel(DataTable sourceTable, int sheetOrderNumber, string columnName, ErrorJudgeType errorType, 
			CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF, string currentSaveDirectoryPath, 
			SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator,
			string hiddenExamineeDataStr,
			Definition.License.License adminLicense)
		{
			// Looks up the cell's image file and groupID, then keeps the display names of the
			// group's columns that exist in sourceTable; these names drive the inputs
			// CorrectGroupCorrectPanel creates.
			var scannedDataEntity = commonConfirmerIF.GetScannedDataEntity();
			var sheetInfoEntity = commonConfirmerIF.GetSheetInfoEntity();

			var imageFileRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
			var imageFileOrderNumber = Convert.ToInt32(imageFileRow.Field<object>("imageFileOrderNumber"));
			var groupID = Convert.ToInt32(imageFileRow.Field<object>("groupID"));

			var imageFile = scannedDataEntity.GetImageFile(imageFileOrderNumber);
			var imageDirectory = GetImageDirectoryPath(imageFile);
			
			// シートの属する群の画像の列を網羅したlistを作る
			var sameCorrectedGroup = scannedDataEntity.GetGroupsSameCorretGroup(groupID, false);

			// 表示する修正画面の列のリスト
			var columnDisplayNameList = sameCorrectedGroup.AsEnumerable()
				.Where(g => sourceTable.Columns.Contains(g.Field<string>("displayName")))
				.Select(g => g.Field<string>("displayName"))
				.ToArray();

			// Duplication errors get one GroupBox per duplicated sheet, laid out horizontally and
			// captioned "No." with that row's rowNumber. First() throws if no undeleted row has
			// that sheet order number.
			if (errorType == ErrorJudgeType.duplicationError)
			{
				var basePanel = new Panel();
				basePanel.AutoSize = true;

				var sheetOrderNumbers = commonConfirmerIF.GetDuplicationRowSheetOrderNumber(sourceTable, sheetOrderNumber);
				foreach (var sheetOrderNumber2 in sheetOrderNumbers)
				{
					var caption = sourceTable.AsEnumerable()
						.Where(row => row.RowState != DataRowState.Deleted)
						.Where(row => Convert.ToInt32(row.Field<object>("sheetOrderNumber")) == sheetOrderNumber2)
						.Select(row => Convert.ToInt32(row.Field<object>("rowNumber")))
						.First();

					GroupBox groupBox = new GroupBox
					{
						AutoSize = true,
						Text = "No." + caption.ToString(),
					};

					Button deleteButton = new Button()
                    {
						Text = "削除",
						Anchor = AnchorStyles.Top | AnchorStyles.Right,
					};
					deleteButton.Size = new Size(56, deleteButton.Size.Height);
					// Places the button at the box's top right using the box width at this moment;
					// the Right anchor keeps it there as the box auto-sizes.
					deleteButton.Location = new Point(groupBox.Width - deleteButton.Width - 6, 19);

					// The lambda captures sheetOrderNumber2; a foreach variable is fresh on each
					// iteration, so each button deletes its own sheet.
					deleteButton.Click += (sender, e) => btnDelete_Click(sender, sheetOrderNumber2);

					groupBox.Controls.Add(deleteButton);

					Panel panel = new CorrectGroupCorrectPanel(sheetOrderNumber2, columnDisplayNameList, imageDirectory,
						scannedDataEntity, sheetInfoEntity, sourceTable,
						currentSaveDirectoryPath, sheetSaveDirectoryPathCreator, hiddenExamineeDataStr, adminLicense);
					// Places the correction panel 5 px below the delete button.
					panel.Location = new Point(6, deleteButton.Location.Y + deleteButton.Size.Height + 5);

					groupBox.Controls.Add(panel);

					ControlAdder.AddControlHorizontal(basePanel, groupBox, 0);	
				}
				return basePanel;
			}
			else
			{
				Panel panel = new CorrectGroupCorrectPanel(sheetOrderNumber, columnDisplayNameList, imageDirectory,
					scannedDataEntity, sheetInfoEntity, sourceTable,
					currentSaveDirectoryPath, sheetSaveDirectoryPathCreator, hiddenExamineeDataStr, adminLicense);
				return panel;
			}
		}

		/// <summary>
		/// Resolves the folder holding the given image row's files under currentSaveDirectoryPath.
		/// </summary>
		protected string GetImageDirectoryPath(System.Data.DataRow imageFileRow)
		{
			// The image directory is always resolved as a read image with read error type NoError.
			return sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(imageFileRow, currentSaveDirectoryPath,
				commonConfirmerIF.GetScannedDataEntity(), ReadErrorType.NoError, SheetSaveDirectoryPathCreator.FileType.Image);
		}

		/// <summary>
		/// 指定されたシートの、指定された列のセルの修正フォームのコントロールの入力項目に入力された値をセルにセットする。
		/// 「シートの属する群の画像」を網羅した列すべてについて、入力された値をセットする。
		/// </summary>
		/// <param name="sourceTable"></param>
		/// <param name="sheetOrderNumber"></param>
		/// <param name="columnDisplayName"></param>
		protected virtual void CorrectCellValueFromPanel(ref DataTable sourceTable, int sheetOrderNumber,
			string columnDisplayName, ErrorJudgeType errorJudgeType, CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF)
        {
			var scannedDataEntity = commonConfirmerIF.GetScannedDataEntity();

			var scannedDataCellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
			var imageFileOrderNumber = Convert.ToInt32(scannedDataCellRow.Field<object>("imageFileOrderNumber"));
			var groupID = Convert.ToInt32(scannedDataCellRow.Field<object>("groupID"));

			var imageFileRow = scannedDataEntity.GetImageFile(imageFileOrderNumber);
			var imageDirectoryPath = GetImageDirectoryPath(imageFileRow);

			// シートの属する群の画像の列を網羅したlistを作る
			var sameCorrectedGroup = scannedDataEntity.GetGroupsSameCorretGroup(groupID, true);

			// 表示する修正画面の列のリスト
			var columnDisplayNameList = sameCorrectedGroup.AsEnumerable()
				.Select(g => g.Field<string>("displayName"))
				.ToArray();

			// Panels are paired with sheet order numbers by index, which relies on both lists
			// keeping the order in which CreateCorrectPanel added the boxes.
			var correctPanels = FormControler.GetControlFromChildren<CorrectGroupCorrectPanel>(pnlCorrect);

			// Rebuilt on each call, so a click that failed earlier leaves no stale entries.
			shownCellList = new List<Tuple<int, string>>();

			if (errorJudgeType == ErrorJudgeType.duplicationError)
			{
				var sheetOrderNumbers = commonConfirmerIF.GetDuplicationRowSheetOrderNumber(sourceTable, sheetOrderNumber);

				for (int i = 0; i < sheetOrderNumbers.Length; i++)
				{
					var correctPanel = (CorrectGroupCorrectPanel)correctPanels[i];
					CorrectCellValueFromGroupPanel(sheetOrderNumbers[i], columnDisplayNameList, correctPanel, scannedDataEntity);
					foreach (var columnDisplayName2 in columnDisplayNameList)
					{
						shownCellList.Add(new Tuple<int, string>(sheetOrderNumbers[i], columnDisplayName2));
					}
				}
			}
			else 
			{
				var correctPanel = (CorrectGroupCorrectPanel)correctPanels.First();
				CorrectCellValueFromGroupPanel(sheetOrderNumber, columnDisplayNameList, correctPanel, scannedDataEntity);

				// 表示するセルをリスト化しておく
				shownCellList = new List<Tuple<int, string>>();
				foreach (var columnDisplayName2 in columnDisplayNameList)
				{
					shownCellList.Add(new Tuple<int, string>(sheetOrderNumber, columnDisplayName2));
				}
			}		
		}

		/// <summary>
		/// Walks the sub-panels in order, with k indexing columnDisplayNameList. A
		/// GroupCorrectPanel uses one column; a UcGradeClassNumCorrectPanel uses one column per
		/// value, skipping names missing from sourceTable. Example: columns [A,B,C,D] with C
		/// missing and panels [Group, GradeClass(v0,v1)] write A from the group panel, then B←v0
		/// and D←v1.
		/// </summary>
		protected void CorrectCellValueFromGroupPanel(int sheetOrderNumber, string[] columnDisplayNameList, CorrectGroupCorrectPanel correctGroupCorrectPanel, 
			ScannedDataEntity scannedDataEntity)
		{
			// 修正対象の列のコントロールを取得する
			var panels = correctGroupCorrectPanel.GetGroupCorrectPanels();

			int k = 0;

			for (int i = 0; i < panels.Length; i++)
			{
				if (panels[i] is GroupCorrectPanel)
				{
					GroupCorrectPanel groupPanel = (GroupCorrectPanel)panels[i];
					string srcString = groupPanel.GetCellValue();

					// マーク欄の記載方法IDを調べる
					System.Data.DataRow groupRow = scannedDataEntity.GetGroupOnSheet(sheetOrderNumber,
						columnDisplayNameList[k]);
					if (groupRow != null)
					{
						int scannedDataPageGroupID = Convert.ToInt32(groupRow.Field<object>("groupID"));
						System.Data.DataRow markCategoryRow = scannedDataEntity.GetMarkCategory(scannedDataPageGroupID).FirstOrDefault();
						if (markCategoryRow != null)
						{
							long markGroupType = Convert.ToInt64(markCategoryRow.Field<object>("markGroupType"));
							// Bit test on the mark group type; for an attendance group an empty
							// input is replaced by the fixed attendance value before decoding.
							if ((markGroupType & (long)MarkGroupType.attendance) == (long)MarkGroupType.attendance)
							{
								// 記載がなかった場合は出席とする
								if (string.IsNullOrEmpty(srcString))
									srcString = "出席";
							}
						}
					}

					string destString = DecodeString(srcString, columnDisplayNameList[k]);
					// ChangeCellValue receives both the raw input and its decoded form.
					commonConfirmerIF.ChangeCellValue(srcString, this.sourceTable, sheetOrderNumber,
						columnDisplayNameList[k], destString);

					k++;
				}
				else if (panels[i] is UcGradeClassNumCorrectPanel)
				{
					UcGradeClassNumCorrectPanel gradeClassNumPanel = (UcGradeClassNumCorrectPanel)panels[i];
					string[] gardeClassNumStrings = gradeClassNumPanel.GetCellValues();

					int j = 0;
					while (k < columnDisplayNameList.Length && j < gardeClassNumStrings.Length)
					{
						var srcString = gardeClassNumStrings[j];
						var columnName = columnDisplayNameList[k];
						if (!sourceTable.Columns.Contains(columnName))
						{
							k++;
							continue;
						}
						else
						{
							var destString = DecodeString(srcString, columnName);
							commonConfirmerIF.ChangeCellValue(srcString, this.sourceTable,
								sheetOrderNumber, columnName, destString);
							k++;
							j++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a StringConvertor on every call from the configured root save directory, the
		/// pattern directory name and the entity's convert setting, then decodes the input for the
		/// given column.
		/// </summary>
		protected string DecodeString(string srcString, string columnName)
		{
			var scannedDataEntity = commonConfirmerIF.GetScannedDataEntity();

			var settingStringConvertPatternDirectoryDirectryPath = System.IO.Path.Combine(
				ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""),
				ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));

			var stringConvertor = new StringConvertor(settingStringConvertPatternDirectoryDirectryPath,
				scannedDataEntity.GetStringConvertSetting());
			string destString = stringConvertor.Decode(srcString, columnName);

			return destString;
		}
	}
}
