/*
 * Lays out, side by side, one correction panel per displayed column of a single sheet. Ordinary
 * columns get a GroupCorrectPanel. Consecutive columns whose mark group type has the
 * gradeClassNumber flag and the same markGroupName are instead buffered in
 * GradeClassNumerGroupList and displayCellValues. Each buffer is emitted as one headed panel from
 * CreateGradeClassNumberGroupPanel when the name changes, when an ordinary column follows, or when
 * the columns end. GetGroupCorrectPanels and GetCellValues later read back the child controls this
 * produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Core;
using static Definition.Enums;
using System.Data;

using System.Xaml;

using Definition;
using System.IO;

using SheetInfoEntity = Definition.SheetInfoEntity;
using ScannedDataEntity = Definition.ScannedDataEntity;
using GroupType = Definition.Enums.MarkGroupType;
using Definition.License;

namespace CommonConfirmerUI
{
    public class CorrectGroupCorrectPanel : Panel
    {
        /// <summary>
        /// Builds no controls.
        /// </summary>
        protected CorrectGroupCorrectPanel()
        {
        }
        /// <summary>
        /// Columns missing from sourceTable or having no mark categories are skipped entirely, even
        /// while a group is pending.
        /// </summary>
        public CorrectGroupCorrectPanel(int sheetOrderNumber, string[] columnDisplayNames, string imageFileDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, DataTable sourceTable, string currentSaveDirectoryPath, Definition.SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator, string hiddenExamineeDataStr, License adminLicense)
        {
            AutoSize = true;

            // 氏名学年組番用の仮変数
            String markGroupName = "";
            // Pending grouped columns, one group row each. displayCellValues holds their cell
            // values in the same order, and markGroupName names the pending group.
            List<System.Data.DataRow> GradeClassNumerGroupList = new List<System.Data.DataRow>();

            // 氏名学年組番用に表示用データ格納用
            List<String> displayCellValues = new List<string>();

            for (var columnDisplayNameIndex = 0; columnDisplayNameIndex < columnDisplayNames.Length; columnDisplayNameIndex++)
            {
                string columnDisplayName = columnDisplayNames[columnDisplayNameIndex];

                if (!sourceTable.Columns.Contains(columnDisplayName)) continue; 

                // Takes the value from the first non-deleted row of this sheet. First throws
                // InvalidOperationException when there is no such row.
                string cellValue = sourceTable.AsEnumerable().Where(delegate(System.Data.DataRow sourceRow)
                {
                    return sourceRow.RowState != DataRowState.Deleted;
                })
                .Where(delegate(System.Data.DataRow sourceRow)
                {
                    return Convert.ToInt32(sourceRow.Field<object>("sheetOrderNumber")) == sheetOrderNumber;
                })
                .Select(delegate(System.Data.DataRow sourceRow)
                {
                    return sourceRow.Field<string>(columnDisplayName);
                }).First();

                System.Data.DataRow row = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnDisplayName);
                int groupID = (int)row.Field<long>("groupID");
                System.Data.DataRow[] MarkCategory = scannedDataEntity.GetMarkCategory(groupID);
                
                GroupType markGroupType;

                //MarkCategoryがNULLは空配列の場合は次のループへ
                if (  MarkCategory == null || MarkCategory.Length == 0) continue;
                // The group type comes from the first mark category only.
                markGroupType = (GroupType)MarkCategory.First().Field<long>("markGroupType");


                Panel correctPanel = null;



                // 20210621 追加 ()
                // G型、学年組番、提出日対応
                if ((markGroupType & GroupType.gradeClassNumber) == GroupType.gradeClassNumber)
                {

                    // From here on, each grouped column either continues with the next column or
                    // produces correctPanel, so the ordinary-column code below never sees such a
                    // column with a null panel.
                    DataRow group = scannedDataEntity.GetGroup(groupID);

                    // 氏名、学年組番などは人毎に回答用紙が別れているため、まとめて表示しないと
                    // 見づらい。グループ毎にDataRowを格納して、ブレイクのタイミングで表示するように
                    // つくりかえる

                    string currentMarkGroupName = group.Field<string>("markGroupName");


                    // 前回のグループ設問がなく、今回のループでグループがブレイクする場合
                    if (currentMarkGroupName != markGroupName && GradeClassNumerGroupList.Count > 0)
                    {

                        // 表示用パネルの作成
                        correctPanel = CreateGradeClassNumberGroupPanel(GradeClassNumerGroupList, sheetOrderNumber, imageFileDirectoryPath, scannedDataEntity, sheetInfoEntity, displayCellValues, markGroupName);

                        // リスト配下、表示Valueを初期化
                        markGroupName = currentMarkGroupName;
                        // The pending group's panel is built before markGroupName is overwritten,
                        // so its heading keeps the old name. The current column then becomes the
                        // first entry of a fresh buffer.
                        GradeClassNumerGroupList = new List<DataRow>();
                        displayCellValues = new List<string>();

                        // 今回の設問を新しいグループの先頭として保管
                        GradeClassNumerGroupList.Add(group);
                        displayCellValues.Add(cellValue);

                    }
                    else
                    {

                        // Also reached when the name differs but the buffer is empty, as for the
                        // first grouped column.
                        markGroupName = currentMarkGroupName;

                        // 前回のグループ設問の続き
                        GradeClassNumerGroupList.Add(group);
                        // 画面表示用データ保管
                        displayCellValues.Add(cellValue);


                        // 今回のループで最後のループの場合
                        if ((columnDisplayNameIndex + 1) >= columnDisplayNames.Length)
                        {

                            // 表示用パネルの作成
                            correctPanel = CreateGradeClassNumberGroupPanel(GradeClassNumerGroupList, sheetOrderNumber, imageFileDirectoryPath, scannedDataEntity, sheetInfoEntity, displayCellValues, markGroupName);
                            // Clearing the list stops the flush after the loop from adding this
                            // group a second time.
                            GradeClassNumerGroupList = new List<DataRow>();
                        }
                        else
                        {
                            // Buffered column: nothing is added in this iteration.
                            continue;
                        }
                    }



                }


                // 通常の設問の前に保留中のグループを表示する
                if (correctPanel == null && GradeClassNumerGroupList.Count > 0)
                {
                    // An ordinary column closes any pending group, whose panel is added before the
                    // column's own panel so that column order is kept. markGroupName is not reset;
                    // a later grouped column with that name simply starts from the empty buffer.
                    ControlAdder.AddControlHorizontal(this, CreateGradeClassNumberGroupPanel(GradeClassNumerGroupList, sheetOrderNumber, imageFileDirectoryPath, scannedDataEntity, sheetInfoEntity, displayCellValues, markGroupName), 0);
                    GradeClassNumerGroupList = new List<DataRow>();
                    displayCellValues = new List<string>();
                }

                // nullだった場合は、通常の表示に戻す。2021/06/21
                if ((correctPanel == null))
                {
                    // Ordinary column.
                    correctPanel = new GroupCorrectPanel(sheetOrderNumber, columnDisplayName, imageFileDirectoryPath, scannedDataEntity, sheetInfoEntity, cellValue, currentSaveDirectoryPath, sheetSaveDirectoryPathCreator, hiddenExamineeDataStr, adminLicense);
                }


                ControlAdder.AddControlHorizontal(this, correctPanel, 0);

            }

            // 保留中のグループが残っている場合は表示する
            if (GradeClassNumerGroupList.Count > 0)
            {
                // Reached when the last grouped column started a new group, or when the final
                // columns were skipped while a group was pending. For example, with columns A, A,
                // B and B last, A is emitted inside the loop and B here.
                ControlAdder.AddControlHorizontal(this, CreateGradeClassNumberGroupPanel(GradeClassNumerGroupList, sheetOrderNumber, imageFileDirectoryPath, scannedDataEntity, sheetInfoEntity, displayCellValues, markGroupName), 0);
            }

        }
        /// <summary>
        /// Builds one headed panel for a non-empty buffer. It collects every mark category of each
        /// buffered group and their current cell values, plus the image and angle of the first
        /// group's cell and the list of whole-sheet images. It passes all of this to
        /// UcGradeClassNumCorrectPanelFactory and puts a label with markGroupName above the result.
        /// </summary>
        protected Panel CreateGradeClassNumberGroupPanel(List<System.Data.DataRow> gradeClassNumberGroupList, int sheetOrderNumber, string imageFileDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IList<string> displayCellValues, String markGroupName)
        {

            // 表示に使うグループのためのマークカテゴリーを取得する
            List<DataRow> tmp_markCategory = new List<DataRow>();

            foreach (DataRow item in gradeClassNumberGroupList)
            {
                // Categories are concatenated in buffer order. tmp_cellValure below follows the
                // same order with one value per category, while displayCellValues has one value
                // per buffered column.
                tmp_markCategory.AddRange(scannedDataEntity.GetMarkCategory((int)item.Field<long>("groupID")));
            }

            // それぞれ、欄外上のレイアウトを作成に使う情報を共有する。
            string displayName = gradeClassNumberGroupList.First().Field<String>("displayName");
            // The whole group is shown against the image file of the first group's cell.
            DataRow cell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, displayName);
            int imageFileOrderNumber = (int)cell.Field<long>("imageFileOrderNumber");
            string cellValue = cell.Field<string>("cellValue");

            // 最後に連結文字列を格納して転送する
            string[] tmp_cellValure = new string[tmp_markCategory.Count];

            for (int i = 0; i < tmp_markCategory.Count; i++)
            {
                DataRow cell_markcategory = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, tmp_markCategory[i].Field<String>("displayName"));
                String cellValue_markcategory = cell_markcategory.Field<String>("cellValue");
                tmp_cellValure[i] = cellValue_markcategory;
            }

            DataRow imageFile = scannedDataEntity.GetImageFile(imageFileOrderNumber);
            int scannedDataPageID = (int)imageFile.Field<long>("scannedDataPageID");
            var filePath = Path.Combine(imageFileDirectoryPath, imageFile.Field<string>("fileName"));
            var scannedDataPage = scannedDataEntity.GetScannedDataPage(scannedDataPageID);
            var pageNumber = Convert.ToInt32(scannedDataPage["pageNumber"]);
            var sheet = sheetInfoEntity.GetSheet(scannedDataPage["sheetType"].ToString());
            // First sheet page with the same page number. First throws if there is none.
            var sheetPage = sheetInfoEntity.GetSheetPages(Convert.ToInt32(sheet["ID"])).Where(r => Convert.ToInt32(r["pageNumber"]) == pageNumber).First();
            var angle = (int)sheetPage.Field<long>("sheetAngle");

            // この回答用紙に結合された画像がない場合、用紙画像をfilePathsに入れる。
            // 結合された画像がある場合は、それをfilePathsに入れる
            var comboPathIDs = scannedDataEntity.GetOptionValue(Definition.Enums.Attribute.ImageFile, imageFileOrderNumber, "parentImage");
            IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole;
            if (comboPathIDs.Length != 0)
            {
                var infos = new List<Tuple<string, int>>();
                foreach (var comboPathID in comboPathIDs)
                {
                    var combImageFile = scannedDataEntity.GetImageFile(int.Parse(comboPathID));
                    var combFilePath = Path.Combine(imageFileDirectoryPath, combImageFile.Field<string>("fileName"));

                    // 画像毎の回転角度を取得し comboPathsに入れる
                    var combScannedDataPage = scannedDataEntity.GetScannedDataPage(Convert.ToInt32(combImageFile["scannedDataPageID"]));
                    var combAngle = Convert.ToInt32(combScannedDataPage["angle"]);
                    infos.Add(new Tuple<string, int>(combFilePath, combAngle));
                }

                filePathsAndAngleForWhole = infos;
            }
            else
            {
                // Without combined images, every image file of this sheet is listed, each with its
                // page's angle.
                var rows = scannedDataEntity.GetImageFileRows(sheetOrderNumber);
                var infos = new List<Tuple<string, int>>();
                foreach (var row in rows)
                {
                    var tmp_filePath = Path.Combine(imageFileDirectoryPath, row.Field<string>("fileName"));

                    // 画像毎の回転角度を取得し comboPathsに入れる
                    var tmp_ScannedDataPage = scannedDataEntity.GetScannedDataPage(Convert.ToInt32(row["scannedDataPageID"]));
                    var tmp_Angle = Convert.ToInt32(tmp_ScannedDataPage["angle"]);
                    infos.Add(new Tuple<string, int>(tmp_filePath, tmp_Angle));
                }

                filePathsAndAngleForWhole = infos;
            }
            

            // ********************************
            // マークカテゴリーによるレイアウト作成の体裁　始まり

            AutoSize = true;

            // 部位情報を共有するのは、文字数文の ToArray 化のため、つまり各マークカテゴリーには
            // 全て同じ infoParts が格納されることが前提
            var markCategoryID = (int)tmp_markCategory.First().Field<long>("markCategoryID");
            var infoParts = sheetInfoEntity.GetParts(markCategoryID);

            Panel sourceCorrectPanel;
            sourceCorrectPanel = UcGradeClassNumCorrectPanelFactory.NewCategoryCorrectPanel(imageFile, filePath, filePathsAndAngleForWhole, infoParts, tmp_markCategory.ToArray(), angle, scannedDataEntity, sheetInfoEntity, displayCellValues, tmp_cellValure);

            // ここまでで描画
            Panel pal = new Panel();
            pal.AutoSize = true;

            // 見出し欄の作成
            Label lb_markGroupName = new Label();
            lb_markGroupName.AutoSize = true;
            lb_markGroupName.Text = markGroupName;

            // The label is added first, and the correction panel is then added through
            // AddControlVertical.
            pal.Controls.Add(lb_markGroupName);
            ControlAdder.AddControlVertical(pal, sourceCorrectPanel, 0);

            return pal;
        }
        /// <summary>
        /// Collects direct GroupCorrectPanel and UcGradeClassNumCorrectPanel children. For every
        /// child it also adds the UcGradeClassNumCorrectPanel controls returned by
        /// FormControler.GetControlFromChildren, which covers grouped panels nested inside the
        /// label wrappers.
        /// </summary>
        public Panel[] GetGroupCorrectPanels()
        {
            var result = new List<Panel>();

            foreach (Control c in Controls)
            {
                if (c is GroupCorrectPanel)
                {
                    result.Add((Panel)c);
                }

                // GradeClassNumberモード時は GroupCorrectPanelではなく、
                // UcGradeClassNumCorrectPanel を使用するため、追加判定を行う 2021/07/02
                if (c is UcGradeClassNumCorrectPanel)
                {
                    result.Add((Panel)c);
                }



                var tmp_Controls = FormControler.GetControlFromChildren<UcGradeClassNumCorrectPanel>(c);
                if (tmp_Controls.Length > 0)
                {
                    foreach (var INSIDE in tmp_Controls)
                    {
                        result.Add((Panel)INSIDE);
                    }
                }


            }

            return result.ToArray();
        }

        /// <summary>
        /// Only direct GroupCorrectPanel children contribute, in control order. Grouped panels add
        /// nothing, so the result can be shorter than that of GetGroupCorrectPanels.
        /// </summary>
        public string[] GetCellValues()
        {
            var result = new List<string>();

            foreach (Control c in Controls)
            {
                if (c is GroupCorrectPanel)
                {
                    var gcp = (GroupCorrectPanel)c;
                    result.Add(gcp.GetCellValue());
                }
            }

            return result.ToArray();
        }

    }
}
