/*
 * Builds a correction panel for one group of mark answers on a scanned sheet. The constructor
 * starts from the scanned cell and follows it to its image file, page and sheet definition, which
 * give the image path and the sheet angle. It then collects the source images with their scan
 * angles. Next it asks CategoryCorrectPanelFactory for one panel per mark category of the group
 * and lays the panels out beside a caption label. GetCellValue later reads the category panels
 * back and joins their values into the group's cell value.
 */
using Core;
using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CommonConfirmerUI
{
	public class GroupCorrectPanel : Panel
	{
		#region プロパティ

		/// <summary>
		/// Correction type read from the group row in the constructor; it does not change after the
		/// panel is built.
		/// </summary>
		public Definition.Enums.CorrectType correctType { get; private set; }

		#endregion プロパティ

		/// <summary>
		/// 解答領域訂正用パネルを作成する．
		/// </summary>
		/// <param name="sheetOrderNumber">シート内ＯＭＲ番号</param>
		/// <param name="columnDisplayName">項目表示名</param>
		/// <param name="imageFileDirectoryPath">画像ファイルを取得するディレクトリパス</param>
		/// <param name="scannedDataEntity">スキャン結果エンティティ</param>
		/// <param name="sheetInfoEntity">帳票情報エンティティ</param>
		/// <param name="displayCellValue">画面表示されるセル値</param>
		/// <param name="currentSaveDirectoryPath">画像保存場所</param>
		/// <param name="sheetSaveDirectoryPathCreator">帳票種別毎の保存ディレクトリパス作成用クラスのインスタンス</param>
		/// <param name="hiddenExamineeDataStr">隠蔽された個人データを表す文字列</param>
		/// <param name="adminLicense">管理者権限ライセンス.</param>
		/// <param name="addAttendanceMarkValues">出欠補正用のマーク配列</param>
		public GroupCorrectPanel(int sheetOrderNumber, string columnDisplayName,
										string imageFileDirectoryPath,
										ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity,
										string displayCellValue,
										string currentSaveDirectoryPath, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator,
										string hiddenExamineeDataStr,
										Definition.License.License adminLicense, string[] addAttendanceMarkValues = null)
		{
			DataRow cellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnDisplayName);
			// The ID columns come back as long, so each is narrowed to int. The image order number
			// selects both the image file and the mark values of each category.
			int imageOrderNum = (int)cellRow.Field<long>("imageFileOrderNumber");
			int groupIDValue = (int)cellRow.Field<long>("groupID");
			string cellValue = cellRow.Field<string>("cellValue");

			DataRow imageFileRow = scannedDataEntity.GetImageFile(imageOrderNum);
			int pageID = (int)imageFileRow.Field<long>("scannedDataPageID");
			string imageFilePath = Path.Combine(imageFileDirectoryPath, imageFileRow.Field<string>("fileName"));

			DataRow pageRow = scannedDataEntity.GetScannedDataPage(pageID);
			int pageNumber = Convert.ToInt32(pageRow["pageNumber"]);

			DataRow sheetRow = sheetInfoEntity.GetSheet(pageRow["sheetType"].ToString());
			// Picks the sheet-definition page whose number matches the scanned page. First throws
			// InvalidOperationException when the sheet defines no such page, so the constructor
			// fails instead of falling back to a default angle.
			DataRow pageInfoRow = sheetInfoEntity.GetSheetPages(Convert.ToInt32(sheetRow["ID"])).
															  Where(r => (Convert.ToInt32(r["pageNumber"]) == pageNumber)).First();
			int sheetAngle = (int)pageInfoRow.Field<long>("sheetAngle");


			DataRow groupRow = scannedDataEntity.GetGroup(groupIDValue);

			// Each parentImage option value is parsed as an image order number, so a non-numeric
			// entry makes Int32.Parse throw. With no entries, the code falls back to every image
			// file of the sheet.
			string[] parentImages = scannedDataEntity.GetOptionValue(Definition.Enums.Attribute.ImageFile, imageOrderNum, "parentImage");
			IEnumerable<Tuple<string, int>> parentImagePath;
			if (parentImages.Length > 0)
			{
				//Listで返す.
				List<Tuple<string, int>> imagePathList = new List<Tuple<string, int>>();
				foreach (string val in parentImages)
				{
					DataRow parentImageFileRow = scannedDataEntity.GetImageFile(Int32.Parse(val));
					DataRow parentPageRow = scannedDataEntity.GetScannedDataPage(Convert.ToInt32(parentImageFileRow["scannedDataPageID"]));
					int parentAngle = Convert.ToInt32(parentPageRow["angle"]);

					// Parent images are found under the per-sheet save directory computed for a
					// no-error image file, not under imageFileDirectoryPath.
					string parentImageFileDirectoryPath = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(parentImageFileRow,
																						currentSaveDirectoryPath,
																						scannedDataEntity,
																						ReadErrorType.NoError,
																						SheetSaveDirectoryPathCreator.FileType.Image);
					string parentImage = Path.Combine(parentImageFileDirectoryPath, parentImageFileRow.Field<string>("fileName"));
					// Each entry in this branch carries its own scanned page angle.
					imagePathList.Add(new Tuple<string, int>(parentImage, parentAngle));
				}
				parentImagePath = imagePathList;
			}
			else
			{
				//親イメージかファイルがなければ，
				IEnumerable<DataRow> imageRows = scannedDataEntity.GetImageFileRows(sheetOrderNumber);
				var parentImageList = new List<Tuple<string, int>>();
				foreach (var imageRow in imageRows)
				{
					//Listで返す.
					string imagePath = Path.Combine(imageFileDirectoryPath, imageRow.Field<string>("fileName"));
					DataRow pageRow2 = scannedDataEntity.GetScannedDataPage(Convert.ToInt32(imageRow["scannedDataPageID"]));
					int parentAngle = Convert.ToInt32(pageRow2["angle"]);
					parentImageList.Add(new Tuple<string, int>(imagePath, parentAngle));
				}
				parentImagePath = parentImageList;
			}

			AutoSize = true;

			Label columnDisplayNameLabel = new Label();
			columnDisplayNameLabel.Text = columnDisplayName;
			Controls.Add(columnDisplayNameLabel);


			//それぞれのカテゴリに対して
			correctType = (Definition.Enums.CorrectType)(int)groupRow.Field<long>("correctType");
			DataRow[] categoryRows = scannedDataEntity.GetMarkCategory(groupIDValue);
			foreach (DataRow categoryRow in categoryRows)
			{
				int categoryID = (int)categoryRow.Field<long>("markCategoryID");
				DataRow[] partRows = sheetInfoEntity.GetParts(categoryID);
				string[] markValues = scannedDataEntity.GetMarkValues(categoryID, imageOrderNum);
				Definition.Enums.ReadType categoryReadType = (Definition.Enums.ReadType)(int)categoryRow.Field<long>("readType");

				// カテゴリパネルを作成
				Panel categoryPanel = CategoryCorrectPanelFactory.NewCategoryCorrectPanel
					(imageFileRow, imageFilePath, parentImagePath, partRows, categoryRow, markValues, sheetAngle, cellValue,
					 scannedDataEntity, sheetInfoEntity, displayCellValue,
					 hiddenExamineeDataStr,
					adminLicense, addAttendanceMarkValues);

				// 一つのみであれば，上に
				if (Controls.Count <= 1)
				{
					// Controls.Count is 1 while only the caption label is present, so the first
					// category panel is placed vertically with no gap. Each later category goes to
					// the right with a spacing of 15.
					Core.ControlAdder.AddControlVertical(this, categoryPanel, 0);
				}
				//二つ目以降であれば，右に．
				else
				{
					Core.ControlAdder.AddControlHorizontal(this, categoryPanel, 15);
				}
			}
		}
		#region グループ訂正用パネルのセル値を返却（getter）

		/// <summary>
		/// グループ訂正用に使用するグループの値を返却する（getter）
		/// </summary>
		/// <returns>グループ値の文字列（(R)||||(4)）</returns>
		public string GetCellValue()
		{
			List<string> groupValList = new List<string>();
			foreach (Control control in Controls)
			{
				// Only CategoryCorrectPanel children contribute, so the caption label and any
				// factory panel of another type are skipped.
				if (control is CategoryCorrectPanel)
				{
					CategoryCorrectPanel ccPanel = (CategoryCorrectPanel)control;

					groupValList.Add(ccPanel.GetCategoryValue());
				}
			}

			//(R)と(4)が逆順に格納されているので元に戻す.
			groupValList = groupValList.Reverse<string>().ToList<string>();
			// The reversed list is joined with '|', so values collected as B then A give "A|B".
			return StringControler.ConcatStrings("|", groupValList);
		}

		#endregion グループ訂正用パネルのセル値を返却（getter）
	}
}
