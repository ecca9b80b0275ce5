/*
 * Builds a WinForms panel for correcting grade and pasted-number values: each part row becomes a
 * cropped mark-image PictureBox placed at its display coordinates, and a row of text boxes sits
 * above them with widths split by digit count. The public constructor stores the first
 * mark-category row in du and then calls CreateControl, which builds the image panel first because
 * the text box row takes its start X and width from that panel's first PictureBox.
 * GetCategoryValue later reads du's correctType to decide whether the answer comes from checked
 * CheckBoxV controls or from the first text box. Double-clicking any cropped image opens the whole
 * sheet images, rotated, in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Core;
using DigiRakuUI;
using Definition;
using static Definition.Enums;
using Microsoft.VisualBasic;
using Orientation = Definition.Enums.Orientation;

namespace CommonConfirmerUI
{
    /// <summary>
    /// 等級・貼付番号訂正用パネル
    /// </summary>
    public class UcGradeClassNumCorrectPanel : Panel
    {
        /// <summary>
        /// First mark-category row passed to the public constructor; GetCategoryValue reads its
        /// correctType, so it must be set before values are read.
        /// </summary>
        protected DataRow du;

        /// <summary>
        /// protectedのデフォルトコンストラクタ
        /// </summary>
        protected UcGradeClassNumCorrectPanel()
        {
        }

        /// <summary>
        /// 等級・貼付番号訂正用パネルの新しいインスタンスを生成する
        /// </summary>
        /// <param name="imageFile"></param>
        /// <param name="filePath"></param>
        /// <param name="parts"></param>
        /// <param name="markCategorys"></param>
        /// <param name="angle"></param>
        /// <param name="scannedDataEntity"></param>
        /// <param name="sheetInfoEntity"></param>
        public UcGradeClassNumCorrectPanel(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow[] parts, DataRow[] markCategorys, int angle, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IList<string> displayCellValues)
        {
            // First throws InvalidOperationException when markCategorys is empty, so at least one
            // category row is required.
            du = markCategorys.First();

            CreateControl(imageFile, filePath, filePathsAndAngleForWhole, parts, markCategorys, angle, scannedDataEntity, sheetInfoEntity, displayCellValues, null);
        }

        protected virtual void CreateControl(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow[] parts, DataRow[] markCategorys, int angle, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IList<string> displayCellValues, string[] cellValues)
        {
            // Clearing first lets a derived class call CreateControl again to rebuild the panel
            // without stacking old controls.
            Controls.Clear();

            AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // The text box row below reads img.Controls[0], so parts must hold at least one row.
            Panel img = CreatePictureBoxPanel(imageFile, filePath, filePathsAndAngleForWhole, parts, angle, du, scannedDataEntity, sheetInfoEntity);

            var lengthList = new List<int>();
            foreach (DataRow markCategory in markCategorys)
            {
                if (scannedDataEntity.isFrameLess)
                {
                    // Frameless sheets give every category the same weight of 1, so the text boxes
                    // split the width evenly.
                    lengthList.Add(1);
                }
                else
                {
                    // Framed sheets weight each text box by the maximum digit count that
                    // SheetInfoEntity holds for the category.
                    lengthList.Add(sheetInfoEntity.GetMaxDigit((int)markCategory.Field<long>("markCategoryID")));
                }
            }

            var displayWidth = img.Controls[0].Width;

            // For frameless sheets the larger side of the first image is used, so a tall, narrow
            // crop still gets text boxes as wide as its height.
            if (scannedDataEntity.isFrameLess)
            {
                if (img.Controls[0].Width < img.Controls[0].Height)
                {
                    displayWidth = img.Controls[0].Height;
                }
            }

            // Text boxes start at the first image's X so their left edges line up with it.
            Panel tb = CreateTextBoxPanel(img.Controls[0].Location.X, displayWidth, lengthList, displayCellValues);

            Controls.Add(tb);
            Controls.Add(img);
        }

        /// <summary>
        /// The markCategory argument is not read here; each part's own angle column is used rather
        /// than the angle argument.
        /// </summary>
        protected virtual Panel CreatePictureBoxPanel(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow[] parts, int angle, DataRow markCategory, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            var pictureBoxs = new List<PictureBox>();

            for (var i = 0; i < parts.Length; i++)
            {
                var part = parts[i];

                // With frameless sheets and more than one whole image, each part can lie on a
                // different side, so its image file is picked per part.
                if (scannedDataEntity.isFrameLess && filePathsAndAngleForWhole.Count() > 1)
                {
                    var map = scannedDataEntity.GetMapFrameLessParDr(part.Field<long>("ID"));

                    // areaIsFaceSide is 1-based, so a value of 1 selects the first whole-image
                    // entry and 2 the second; the chosen path stays in filePath for the parts that
                    // follow.
                    var faceBackIndex = (int)map.Field<long>("areaIsFaceSide") - 1;

                    filePath = filePathsAndAngleForWhole.ToArray()[faceBackIndex].Item1;

                }

                var pb = CreatePictureBox(imageFile, filePath, filePathsAndAngleForWhole, part, (int)part.Field<long>("angle"), scannedDataEntity, sheetInfoEntity);

                pictureBoxs.Add(pb);
            }

            // The panel is sized to the furthest right and bottom edge of any PictureBox; e.g.
            // boxes at X 0 width 100 and X 120 width 50 give a width of 170.
            var imgMaxWidth = 0;
            var imgMaxHeight = 0;

            foreach (PictureBox pb in pictureBoxs)
            {
                if (imgMaxWidth < pb.Location.X + pb.Width)
                    imgMaxWidth = pb.Location.X + pb.Width;

                if (imgMaxHeight < pb.Location.Y + pb.Height)
                    imgMaxHeight = pb.Location.Y + pb.Height;
            }

            var panel = new Panel();
            panel.Size = new Size(imgMaxWidth, imgMaxHeight);

            foreach (PictureBox pb in pictureBoxs)
            {
                panel.Controls.Add(pb);
            }

            return panel;
        }

        protected virtual PictureBox CreatePictureBox(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow part, int angel, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // パーツ情報を取得
            var p_X = part.Field<double>("X");
            // Part X, Y, width and height are double values passed on to ImageControler, while the
            // disp* columns are integer pixel values for placing the PictureBox.
            var p_Y = part.Field<double>("Y");
            var p_width = part.Field<double>("width");
            var p_height = part.Field<double>("height");
            var p_dispWidth = (int)part.Field<long>("dispWidth");
            var p_dispHeight = (int)part.Field<long>("dispHeight");
            var p_dispX = (int)part.Field<long>("dispX");
            var p_dispY = (int)part.Field<long>("dispY");

            var imageIndex = (int)imageFile.Field<long>("imageFileOrderNumber");

            // Adjustment points measured on the scanned image are paired with the sheet
            // definition's points to build a LocationAdjuster, which ImageControler receives along
            // with the crop rectangle.
            DataRow[] imagePoints = scannedDataEntity.GetImageAdjustPoint(imageIndex);

            var pageID = (int)imageFile.Field<long>("scannedDataPageID");
            DataRow scDataPage = scannedDataEntity.GetScannedDataPage(pageID);

            DataRow sheet = sheetInfoEntity.GetSheet(scDataPage.Field<string>("sheetType"));
            DataRow[] sheetPoints = sheetInfoEntity.GetAdjustPoint(imageFile.Field<string>("identifierValue"), sheet.Field<long>("ID"));
            DataRow sheetPage = sheetInfoEntity.GetSheetPage(scDataPage.Field<string>("identifierValue"));
            // The sheet page width and height may be stored as any numeric type, so they are read
            // as object and converted to float.
            var adjusterSheetWidth = Convert.ToSingle(sheetPage.Field<object>("width"));
            var adjusterSheetHeight = Convert.ToSingle(sheetPage.Field<object>("height"));
            var locateAdjuster = LocationAdjuster.NewLocationAdjuster(sheetPoints, imagePoints, adjusterSheetWidth, adjusterSheetHeight,scannedDataEntity.isFrameLess);

            var pb = ImageControler.GetMarkImagePictureBox(filePath, p_X, p_Y, p_width, p_height, angel, p_dispWidth, p_dispHeight, locateAdjuster, scannedDataEntity.isFrameLess);

            pb.Location = new Point(p_dispX, p_dispY);


            // The handler captures filePathsAndAngleForWhole, so the dialog shows every whole
            // image, not only the one this part was cropped from.
            pb.DoubleClick += (sender, e) =>
            {
                var imgs = new List<Image>();
                foreach (Tuple<string, int> filePathAndAngle in filePathsAndAngleForWhole)
                {
                    var img = new Bitmap(filePathAndAngle.Item1);

                    //画像を内部or写真情報で回転
                    switch (filePathAndAngle.Item2)
                    {
                        case 0:
                            img.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                            break;
                        case 90:
                        case -270:
                            img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            break;
                        case 180:
                        case -180:
                            img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            break;
                        case 270:
                        case -90:
                            img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            break;

                        // Only multiples of 90 between -270 and 270 are accepted; any other angle
                        // throws before the dialog opens.
                        default:
                            throw new ArgumentException();
                    }
                    imgs.Add(img);
                }
                var frm = new FormShowSheetImage(imgs);
                frm.ShowDialog();
            };

            return pb;

        }

        /// <summary>
        /// テキストボックスを含んだパネルを設定する
        /// </summary>
        /// <param name="startLocationX"></param>
        /// <param name="imgWidth"></param>
        /// <param name="lengthList">整形された桁数のリスト</param>
        /// <param name="cellValues">整形された修正済みの値のリスト</param>
        /// <returns></returns>
        protected virtual Panel CreateTextBoxPanel(int startLocationX, int imgWidth, IList<int> lengthList, IList<string> cellValues)
        {
            // Worked example: imgWidth 200 and lengthList [2, 3] give a sum of 5, widths 80 and
            // 120, X positions startLocationX and startLocationX + 81, and a panel width of
            // startLocationX + 201.
            var panel = new Panel();

            var lengthSum = lengthList.Sum();

            // 描画する最高のテキストボックスの高さ
            var maxTextBoxHeight = 0;

            // 描画するX位置
            var locationX = startLocationX;

            for (var i = 0; i < lengthList.Count; i++)
            {
                var length = lengthList[i];

                var tb = new TextBox();

                // 設定するテキストボックスの大きさを求める
                tb.Location = new Point(0, 0);
                // 整形された桁数比率によりテキストボックスの幅を求める
                var tbWidth = (int)(imgWidth * (length / (double)lengthSum));
                // Only the width is set; the height keeps the TextBox default, which depends on
                // its font.
                tb.Size = new Size(tbWidth, tb.Height);

                // 描画位置を求める（2つ目以降はテキストボックス幅を足す）
                tb.Location = new Point(locationX, 0);

                // 整形後の文字列を設定
                tb.Text = cellValues[i];

                // cellValues is indexed alongside lengthList, so it needs at least as many entries
                // as there are lengths.
                tb.MaxLength = 255;

                // パネルに追加
                panel.Controls.Add(tb);

                // Each following text box starts one pixel past the previous one, leaving a
                // 1-pixel gap.
                locationX += tb.Width + 1;
                maxTextBoxHeight = tb.Height;

            }

            // The extra pixel matches the gap after the last text box.
            panel.Size = new Size(startLocationX + imgWidth + 1, maxTextBoxHeight);

            return panel;

        }

        /// <summary>
        /// チェックボックスを含んだパネルを設定する
        /// </summary>
        /// <param name="correctTypeMatrix"></param>
        /// <param name="markValues"></param>
        /// <param name="pixBoxSize"></param>
        /// <returns></returns>
        protected virtual Panel CreateCheckBoxPanel(string correctTypeMatrix, string[] markValues, Size pixBoxSize)
        {
            // correctTypeMatrix takes the form orientation_counts, such as 横_3+2: 横 lays the
            // counts out as rows, 縦 as columns, and any other prefix falls back to rows.
            var checkBoxVs = new List<CheckBoxV>();
            Orientation oriOrientation;

            // 修正タイプを切り出す
            string[] correctType = correctTypeMatrix.Split('_');

            // 縦横
            switch (correctType[0])
            {
                case "横":
                    oriOrientation = Orientation.Horizontal;
                    break;
                case "縦":
                    oriOrientation = Orientation.Vertical;
                    break;
                default:
                    oriOrientation = Orientation.Horizontal;
                    break;
            }

            // マトリクスを切り出す
            string[] matrix = correctType[1].Split('+');

            // チェックボックスの値の順序
            var vi = 0;

            // 横の場合
            if (oriOrientation == Orientation.Horizontal)
            {
                // Worked example for 横_3+2 with a width of 100: maxCount 3 gives w = 90 / 3 = 30,
                // and boxes sit at (5,5), (35,5), (65,5), (5,27), (35,27).
                var maxCount = 0;
                for (var i = 0; i < matrix.Length; i++)
                {
                    var count = int.Parse(matrix[i]);
                    if (maxCount < count)
                        maxCount = count;
                }
                var w = (pixBoxSize.Width - 10) / maxCount;
                var h = 22;

                var y = 5;

                for (var i = 0; i < matrix.Length; i++)
                {
                    var numOfCol = int.Parse(matrix[i]);

                    var x = 5;

                    for (var j = 0; j < numOfCol; j++)
                    {
                        // In the row layout, boxes beyond the last mark value are skipped, so a
                        // short markValues array leaves empty cells.
                        if (markValues.Length > vi)
                        {
                            var checkBox = new CheckBoxV();
                            checkBox.Location = new Point(x, y);
                            checkBox.Text = markValues[vi];
                            checkBoxVs.Add(checkBox);
                            x += w;
                            vi++;
                        }
                    }
                    y += h;
                }
            }
            // 縦の場合
            else if (oriOrientation == Orientation.Vertical)
            {
                var maxCount = 0;
                for (var i = 0; i < matrix.Length; i++)
                {
                    var count = int.Parse(matrix[i]);
                    if (maxCount < count)
                        maxCount = count;
                }
                var w = 22;
                // The column layout reads markValues for every cell, so markValues must hold at
                // least the sum of the counts.
                var h = (pixBoxSize.Height - 10) / maxCount;

                var x = 5;

                for (var i = 0; i < matrix.Length; i++)
                {
                    var numOfCol = int.Parse(matrix[i]);

                    var y = 5;

                    for (var j = 0; j < numOfCol; j++)
                    {
                        var checkBox = new CheckBoxV();
                        checkBox.Location = new Point(x, y);
                        checkBox.Text = markValues[vi];
                        checkBoxVs.Add(checkBox);
                        y += h;
                        vi++;
                    }
                    x += w;
                }
            }

            // Check boxes are added to the panel in reverse order; GetCategoryValue reverses what
            // it reads, so values come back in layout order.
            var rctVs = checkBoxVs.AsEnumerable().Reverse();

            var panel = new Panel();
            panel.Size = pixBoxSize;
            foreach (var guiCheckBoxV in rctVs)
            {
                panel.Controls.Add(guiCheckBoxV);
            }

            panel.Location = new Point(30, 100);

            return panel;
        }

        /// <summary>
        /// 訂正値を取得
        /// </summary>
        /// <returns></returns>
        public string GetCategoryValue()
        {
            // The correctType stored on the first mark-category row decides how the whole panel is
            // read.
            var correctType = (CorrectType)du.Field<long>("correctType");

            switch (correctType)
            {
                case CorrectType.checkBox:

                        IEnumerable<string> ls = GetCellValueFromCheckBox(this);
                        // The Controls collection keeps the reversed add order from
                        // CreateCheckBoxPanel, so reversing again restores the layout order before
                        // the checked texts are joined with |.
                        ls = ls.Reverse();
                        return StringControler.ConcatStrings("|", ls);

                // Only the first text box found is read, or an empty string if there is none;
                // StrConv with Narrow and the Japanese locale 1041 turns full-width characters
                // into half-width ones.
                case CorrectType.textBox:
                        return
                            Strings.StrConv(
                                GetCellValueFromTextBox(this).DefaultIfEmpty(string.Empty).First(),
                                VbStrConv.Narrow, 1041);
            }

            // Any other correctType yields an empty string.
            return "";
        }

        /// <summary>
        /// Searches the control tree depth-first and collects the Text of each checked box, in
        /// Controls order.
        /// </summary>
        public static List<string> GetCellValueFromCheckBox(Control control)
        {
            var result = new List<string>();

            // An exact type match is used, so a subclass of CheckBoxV is searched as a container
            // and is never read as a check box.
            if (control.GetType() == typeof(CheckBoxV))
            {
                var cbx = (CheckBoxV)control;
                if (cbx.Checked)
                {
                    result.Add(cbx.Text);
                }
            }
            else
            {
                foreach (Control ctl in control.Controls)
                {
                    result.AddRange(GetCellValueFromCheckBox(ctl));
                }
            }

            return result;
        }

        /// <summary>
        /// Searches depth-first and collects the Text of every TextBox, including subclasses
        /// because of is, without descending into a text box's own children.
        /// </summary>
        public static List<string> GetCellValueFromTextBox(Control control)
        {
            var result = new List<string>();

            if (control is TextBox)
            {
                var txt = (TextBox)control;
                result.Add(txt.Text);
            }
            else
            {
                foreach (Control ctl in control.Controls)
                {
                    result.AddRange(GetCellValueFromTextBox(ctl));
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike GetCategoryValue, this returns the text of every TextBox, in the order
        /// FormControler.GetControlFromChildren gives them.
        /// </summary>
        public string[] GetCellValues()
        {
            // 先頭から分類列に対するテキストボックスをすべて取得する
            var textBoxs = FormControler.GetControlFromChildren<TextBox>(this);

            var cellValues = new List<string>();

            foreach (TextBox tb in textBoxs)
            {
                cellValues.Add(tb.Text);
            }

            return cellValues.ToArray();
        }
    }
}
