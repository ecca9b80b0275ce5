/*
 * Builds a Windows Forms panel for reviewing and correcting one mark category on a scanned sheet.
 * It shows cropped images of the category's marks next to an editor, either check boxes or a text
 * box, chosen by the category row's correctType. The constructor calls CreateControl, which builds
 * the image panel, then the editor, adds both, and fills the editor through SetCellValue.
 * GetCategoryValue later reads the editor back from the stored markCategory row. Double-clicking a
 * cropped image opens a modal dialog of the whole page images, rotated by angle and, when hidden
 * examinee data applies to a non-administrator, masked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using Definition;
using Definition.License;
using System.IO;
using Core;
using CommonConfirmerIF;
using DigiRakuUI;

namespace CommonConfirmerUI
{

    /// <summary>
    /// Keeps the category row in markCategory so that GetCategoryValue can later tell how to read
    /// the editor it built.
    /// </summary>
    public class CategoryCorrectPanel : Panel
    {
        /// <summary>
        /// Builds no controls and leaves markCategory null; a derived class using it must set the
        /// field and build controls, or GetCategoryValue fails when it reads markCategory.
        /// </summary>
        protected CategoryCorrectPanel()
        {

        }

        public CategoryCorrectPanel(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow[] parts, DataRow markCategory, string[] markValues, int angle, string cellValue, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string displayCellValue, string[] addAttendanceMarkValues = null, String hiddenExamineeDataStr = "", License adminLicense = null)
        {
            // The field is set here because CreateControl only uses its parameter;
            // GetCategoryValue is the reader of the field.
            this.markCategory = markCategory;
            // The editor is filled from displayCellValue, which CreateControl receives in its
            // displayCellValue slot and passes to SetCellValue; the cellValue argument is carried
            // along but not read there.
            CreateControl(imageFile, filePath, filePathsAndAngleForWhole, parts, markCategory, markValues, angle, cellValue, displayCellValue, scannedDataEntity, sheetInfoEntity, addAttendanceMarkValues, hiddenExamineeDataStr, adminLicense);
        }

        protected DataRow markCategory;

        /// <summary>
        /// imageFile:子画像ファイルの行
        /// parts:子画像ファイルに含まれるマークの行
        /// markCategory:マークカテゴリの行
        /// markValues:一票ごとの文字列列
        /// </summary>
        /// <param name="angle">調整用角度</param>
        /// <param name="cellValue">読取記号</param>

        protected virtual void CreateControl(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow[] parts, DataRow markCategory, string[] markValues, int angle, string cellValue, string displayCellValue, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] addAttendanceMarkValues = null, String hiddenExamineeDataStr = "",License adminLicense = null)
        {
            // Clearing first means a repeated call rebuilds the panel instead of stacking a second
            // set of image and editor panels.
            this.Controls.Clear();

            // With GrowAndShrink the outer panel sizes itself to the image panel and the editor
            // panel added below.
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            Panel pictureBoxPanel = CreatePictureBoxPanel(imageFile, filePath, filePathsAndAngleForWhole, parts, angle, markCategory, scannedDataEntity, sheetInfoEntity, hiddenExamineeDataStr, adminLicense);
            // The Int64 column is cast straight to the enum; any value other than checkBox or
            // textBox adds no editor, and only the image panel is shown.
            Definition.Enums.CorrectType correctType = (Definition.Enums.CorrectType)markCategory.Field<Int64>("correctType");
            // For check boxes this is a layout string such as "横_3+2"; for text boxes it may hold
            // an integer height, and it may be empty.
            String correctTypeMatrix = markCategory.Field<String>("correctTypeMatrix");
            switch (correctType)
            {
                case Definition.Enums.CorrectType.checkBox:
                    Panel checkBoxPanel = CreateCheckBoxPanel(correctTypeMatrix, markValues, pictureBoxPanel.Size, addAttendanceMarkValues);
                    // "縦" puts the check boxes to the right of the images, otherwise below them;
                    // for a 200x40 image panel at (0,0) that is (200,0) or (0,40).
                    if (correctTypeMatrix.Contains("縦"))
                        checkBoxPanel.Location = new System.Drawing.Point(pictureBoxPanel.Location.X + pictureBoxPanel.Width, pictureBoxPanel.Location.Y);
                    else
                        checkBoxPanel.Location = new System.Drawing.Point(pictureBoxPanel.Location.X, pictureBoxPanel.Location.Y + pictureBoxPanel.Height);

                    this.Controls.Add(checkBoxPanel);
                    break;

                case Definition.Enums.CorrectType.textBox:
                    Int64 markGroupType = markCategory.Field<Int64>("markGroupType");
                    Panel textBoxPanel;
                    // A non-empty image panel means at least one part produced a picture box, so
                    // the first box's X and width are used to line up the text box.
                    if (pictureBoxPanel.Controls.Count > 0)
                    {
                        // Rows with an empty fileName take the CSV variant, whose panel height
                        // also covers the first box's Y offset.
                        if (imageFile.Field<string>("fileName") == "")
                        {
                            textBoxPanel = CreateTextBoxPanelCsv(pictureBoxPanel.Width, pictureBoxPanel.Height + pictureBoxPanel.Controls[0].Location.Y, markGroupType, pictureBoxPanel.Controls[0].Location.X);
                        }
                        else
                        {
                            textBoxPanel = CreateTextBoxPanel(pictureBoxPanel.Controls[0].Width, markGroupType, correctTypeMatrix, pictureBoxPanel.Controls[0].Location.X);
                        }
                    }
                    else
                    {
                        // With no picture boxes the text box gets a fixed width of 256 at x 0.
                        textBoxPanel = CreateTextBoxPanel(256, markGroupType, correctTypeMatrix);
                    }
                    this.Controls.Add(textBoxPanel);
                    break;
            }

            this.Controls.Add(pictureBoxPanel);

            // Must run after both panels are added, because SetCellValue searches only this
            // panel's children and their direct children.
            SetCellValue(markCategory, displayCellValue);
        }

        /// <summary>
        /// Panel
        ///  マークの入っている画像ファイルを生成
        /// </summary>
        /// <param name="imageFile"></param>
        /// <param name="filePath"></param>
        /// <param name="parts"></param>
        /// <param name="angle"></param>
        /// <param name="markCategory"></param>
        /// <param name="scannedDataEntity"></param>
        /// <returns></returns>
        protected virtual Panel CreatePictureBoxPanel(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, IEnumerable<DataRow> parts, int angle, DataRow markCategory, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, String hiddenExamineeDataStr = "", License adminLicense = null)
        {
            // One picture box is made per part row, in the order of parts.
            var pictureBoxes = new List<PictureBox>();

            for (var i = 0; i < parts.Count(); i++)
            {
                var part = parts.ElementAt(i);

                // A parentSheetPageID option means the mark lies on another page of the same
                // sheet, so it is cropped from that page's image.
                string parentSheetPageIDStr = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Part, Convert.ToInt32(part["ID"]), "parentSheetPageID").FirstOrDefault();
                if (!String.IsNullOrEmpty(parentSheetPageIDStr))
                {
                    int? parentSheetPageID = Convert.ToInt32(parentSheetPageIDStr);
                    DataRow parentSheetPage = sheetInfoEntity.GetSheetPage(parentSheetPageID.Value);
                    int imageFileOrderNumber = Convert.ToInt32(imageFile["sheetOrderNumber"]);
                    int pageNumber = Convert.ToInt32(parentSheetPage["pageNumber"]);
                    // The other page's image row is found by this image's sheetOrderNumber and
                    // that page's pageNumber; First throws if no row matches.
                    DataRow parentImageFile = scannedDataEntity.GetImageFileRows(imageFileOrderNumber, pageNumber).First();
                    // The other page's file is expected in the same directory as filePath, and it
                    // is cropped with that page's sheetAngle.
                    string parentFilePath = System.IO.Path.Combine(Path.GetDirectoryName(filePath), parentImageFile["fileName"].ToString());
                    int parentAngle = Convert.ToInt32(parentSheetPage["sheetAngle"]);
                    pictureBoxes.Add(CreatePictureBox(parentImageFile, parentFilePath,filePathsAndAngleForWhole, part, parentAngle, scannedDataEntity, sheetInfoEntity, hiddenExamineeDataStr));
                }
                else
                {
                    pictureBoxes.Add(CreatePictureBox(imageFile, filePath, filePathsAndAngleForWhole, part, angle, scannedDataEntity, sheetInfoEntity, hiddenExamineeDataStr, adminLicense));                
                }
            }

            // The panel size is the furthest right and bottom edge of all boxes, measured from
            // (0,0); boxes at (0,0) 100x20 and (110,0) 50x20 give 160x20.
            int width = 0;
            int height = 0;

            foreach (PictureBox pb in pictureBoxes)
            {
                if (width < pb.Location.X + pb.Width)
                    width = pb.Location.X + pb.Width;
                if (height < pb.Location.Y + pb.Height)
                    height = pb.Location.Y + pb.Height;
            }

            // For rows with an empty fileName the size comes from the first part's dispWidth and
            // dispHeight instead; parts must then hold at least one row.
            if (imageFile.Field<string>("fileName") == "")
            {
                DataRow part = parts.ElementAt(0);
                width = Convert.ToInt32(part["dispWidth"]);
                height = Convert.ToInt32(part["dispHeight"]);
            }

            Panel panel = new Panel();
            panel.Size = new System.Drawing.Size(width, height);
            foreach (PictureBox pb in pictureBoxes)
            {
                panel.Controls.Add(pb);
            }
            return panel;
        }

/// <summary>
/// 画像ファイルの一部分に該当するPictureBoxを生成
/// </summary>
/// <param name="imageFile"></param>
/// <param name="filePath"></param>
/// <param name="part"></param>
/// <param name="angel"></param>
/// <param name="scannedDataEntity"></param>
/// <returns></returns>
        protected virtual PictureBox CreatePictureBox(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow part, int angel, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, String hiddenExamineeDataStr = "",License adminLicense = null)
        {
            // X, Y, width and height give the mark's region in sheet coordinates; the disp values
            // give its size and location on screen, and the crop's rotation comes from the part
            // row's angle column.
            double X = part.Field<double>("X");
            double Y = part.Field<double>("Y");
            double width = part.Field<double>("width");
            double height = part.Field<double>("height");
            int dispWidth = (int)part.Field<Int64>("dispWidth");
            int dispHeight = (int)part.Field<Int64>("dispHeight");
            int dispX = (int)part.Field<Int64>("dispX");
            int dispY = (int)part.Field<Int64>("dispY");
            int angle = (int)part.Field<Int64>("angle");

            int imageFileOrderNumber = (int)imageFile.Field<Int64>("imageFileOrderNumber");
            // The adjust points found on this scanned image are paired with the sheet definition's
            // adjust points for the page.
            DataRow[] imageAdjustPoint = scannedDataEntity.GetImageAdjustPoint(imageFileOrderNumber);

            int scannedDataPageID = (int)imageFile.Field<Int64>("scannedDataPageID");
            DataRow scannedDataPage = scannedDataEntity.GetScannedDataPage(scannedDataPageID);
            DataRow sheet = sheetInfoEntity.GetSheet(scannedDataPage.Field<string>("sheetType"));
            DataRow[] adjustPoint = sheetInfoEntity.GetAdjustPoint(imageFile.Field<string>("identifierValue"), sheet.Field<Int64>("ID"));
            DataRow sheetPage = sheetInfoEntity.GetSheetPage(scannedDataPage.Field<string>("identifierValue"));
            var sheetWidth = Convert.ToSingle(sheetPage.Field<Object>("width"));
            var sheetHeidht = Convert.ToSingle(sheetPage.Field<Object>("height"));
            // The adjuster maps the definition's coordinates onto this scan using those point
            // pairs, the page size and the frameless flag; GetMarkImagePictureBox uses it to place
            // the crop.
            LocationAdjuster adjuster = LocationAdjuster.NewLocationAdjuster(adjustPoint, imageAdjustPoint, sheetWidth, sheetHeidht, scannedDataEntity.isFrameLess);

            // 開示権限のない場合はマスキング対象のみをマスキングした画像を表示する
            var hiddenExamineeDataFlag = false;
            IEnumerable<DataRow> partDrArray_IsKey = null;
            // The types are compared exactly, so a subclass of either entity type never turns on
            // masking.
            if (scannedDataEntity.GetType() == typeof(ScannedDataEntityUseDataUnit) ||
                scannedDataEntity.GetType() == typeof(ScannedDataEntityIndividualCellValue))
            {
                // Only a string that Boolean.TryParse reads as true, in any letter case, turns
                // masking on; the empty default leaves it off.
                if (Boolean.TryParse(hiddenExamineeDataStr, out bool hiddenExamineeDataFlag_Settings) &&
                    hiddenExamineeDataFlag_Settings)
                {
                    // An administrator license keeps the flag false, so administrators see the
                    // page images unmasked.
                    if (!License.GetLicense().IsAdministrator(adminLicense))
                    {
                        hiddenExamineeDataFlag = true;
                    }
                }
            }

            PictureBox pictureBox;
            pictureBox = ImageControler.GetMarkImagePictureBox(filePath, X, Y, width, height, angle, dispWidth, dispHeight, adjuster, scannedDataEntity.isFrameLess);
            pictureBox.Location = new System.Drawing.Point(dispX, dispY);
            // The handler runs at each double-click and reloads every page image from disk, so the
            // files must still exist then; captured locals such as sheet and
            // hiddenExamineeDataFlag are read at that time.
            pictureBox.DoubleClick += (sender, e) => {

                var ims = new List<Image>();
                bool flag = false;
                foreach (Tuple<string, int> filePathAndAngle in filePathsAndAngleForWhole)
                {
                    // Entries whose path ends with "Image" are skipped and do not count toward the
                    // page index used below.
                    if (!filePathAndAngle.Item1.ToString().EndsWith("Image"))
                    {
                        Bitmap bm = new Bitmap(filePathAndAngle.Item1);
                        
                        // 開示権限がない場合は隠れデータが入っている画像ファイルを取得する
                        if (hiddenExamineeDataFlag)
                        {
                            // The page number is ims.Count + 1, so the n-th file that is not
                            // skipped is treated as page n of this sheet; the third such file is
                            // looked up as page 3.
                            DataRow imageFileDr = scannedDataEntity.GetImageFileRows((int)imageFile.Field<Int64>("sheetOrderNumber"), ims.Count + 1).First();

                            // Masking applies only when that sheet page has key parts; otherwise
                            // the unmasked bitmap is kept.
                            partDrArray_IsKey = sheetInfoEntity.GetPartsIsKey((int)sheetInfoEntity.GetSheetPage(imageFileDr.Field<string>("identifierValue")).Field<Int64>("ID"));
                            if (partDrArray_IsKey != null && partDrArray_IsKey.Any())
                            {
                                int imageFileOrderNumber1 = (int)imageFileDr.Field<Int64>("imageFileOrderNumber");
                                DataRow[] imageAdjustPoint1 = scannedDataEntity.GetImageAdjustPoint(imageFileOrderNumber1);

                                int scannedDataPageID1 = (int)imageFileDr.Field<Int64>("scannedDataPageID");
                                DataRow scannedDataPage1 = scannedDataEntity.GetScannedDataPage(scannedDataPageID1);
                                DataRow sheet1 = sheetInfoEntity.GetSheet(scannedDataPage1.Field<string>("sheetType"));
                                DataRow[] adjustPoint1 = sheetInfoEntity.GetAdjustPoint(imageFileDr.Field<string>("identifierValue"), sheet.Field<Int64>("ID"));
                                DataRow sheetPage1 = sheetInfoEntity.GetSheetPage(scannedDataPage1.Field<string>("identifierValue"));
                                var sheetWidth1 = Convert.ToSingle(sheetPage1.Field<Object>("width"));
                                var sheetHeidht1 = Convert.ToSingle(sheetPage1.Field<Object>("height"));
                                LocationAdjuster adjuster1 = LocationAdjuster.NewLocationAdjuster(adjustPoint1, imageAdjustPoint1, sheetWidth1, sheetHeidht1, scannedDataEntity.isFrameLess);

                                // The masked image is built from the same file, with the key parts
                                // placed through an adjuster built for that page's scan.
                                bm = ImageControler.GetSheetImagePicture_HiddenExamineeData(filePathAndAngle.Item1, (IEnumerable<DataRow>)partDrArray_IsKey, adjuster1);
                            }
                        }
                        
                        // The copy is made before RotateFlip, which changes the image in place.
                        Image img = new Bitmap(bm);
                        // Item2 accepts 0, ±90, ±180 and ±270 degrees, a negative angle being
                        // turned into the equal clockwise turn (-270 acts as 90); any other value
                        // throws ArgumentException out of the double-click handler.
                        switch (filePathAndAngle.Item2)
                        {
                            case -270:
                            case 90:
                                img.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                                break;
                            case -180:
                            case 180:
                                img.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                                break;
                            case -90:
                            case 270:
                                img.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                                break;
                            case 0:
                                img.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipNone);
                                break;
                            default:
                                throw new ArgumentException();
                        }
                        ims.Add(img);
                        flag = true;
                    }
                }
                // The dialog opens only if at least one image was loaded, and ShowDialog blocks
                // until it is closed.
                if (flag)
                {
                    DigiRakuUI.FormShowSheetImage formShowSheetImage = new DigiRakuUI.FormShowSheetImage(ims);
                    formShowSheetImage.ShowDialog();
                }
            };
            // The box sits at (dispX, dispY) inside the image panel, whose size
            // CreatePictureBoxPanel derives from these locations.
            return pictureBox;
        }

        /// <summary>
        /// Panel
        /// マーク分類が文字記入ならば修正用テキストボックス
        /// </summary>
        /// <param name="width"></param>
        /// <param name="markGroupType"></param>
        /// <param name="correctTypeMatrix"></param>
        /// <returns></returns>
        protected virtual Panel CreateTextBoxPanel(int width, Int64 markGroupType, String correctTypeMatrix, int locationX=0)
        {
            TextBox textBox = new TextBox();
            // An integer matrix string is the text box height in pixels and makes it multiline
            // with both scroll bars; "60" gives a 60-pixel box, and anything else keeps the
            // default single-line height.
            if (!String.IsNullOrEmpty(correctTypeMatrix))
            {
                int high = 0;
                if (int.TryParse(correctTypeMatrix, out high))
                {
                    textBox.Height = high;
                    textBox.Multiline = true;
                    textBox.ScrollBars = ScrollBars.Both;
                }
            }
            textBox.Location = new System.Drawing.Point(locationX, 0);
            // Setting Size keeps whatever Height the box has at this point, either the parsed
            // height or the default.
            textBox.Size = new System.Drawing.Size(width, textBox.Height);
            // Entered text is limited to 255 characters.
            textBox.MaxLength = 255;
            Panel panel = new Panel();
            panel.Controls.Add(textBox);
            // The panel is one pixel wider than the box's right edge: locationX 10 and width 200
            // give 211.
            panel.Size = new System.Drawing.Size(locationX + width + 1, textBox.Size.Height);
            return panel;
        }

        /// <summary>
        /// Always a single-line box; the panel takes the caller's height, so it can be taller than
        /// the box, which stays at the top.
        /// </summary>
        protected virtual Panel CreateTextBoxPanelCsv(int width, int high, Int64 markGroupType, int locationX = 0)
        {
            TextBox textBox = new TextBox();
            textBox.Location = new System.Drawing.Point(locationX, 0);
            textBox.Size = new System.Drawing.Size(width, textBox.Height);
            textBox.MaxLength = 255;
            Panel panel = new Panel();
            panel.Controls.Add(textBox);
            panel.Size = new System.Drawing.Size(locationX + width + 1, high);
            return panel;
        }

        protected virtual Panel CreateCheckBoxPanel(String correctTypeMatrix, String[] markValues, Size pixBoxSize,String[] addAttendanceMarkValues)
        {
            var orientation = Definition.Enums.Orientation.Horizontal;
            List<CheckBoxV> checkBoxes = new List<CheckBoxV>();

            // The expected form is orientation, "_", then counts joined by "+": "横_3+2" means
            // horizontal rows of 3 and 2. Without "_" the index below throws
            // IndexOutOfRangeException, and an unknown first token stays Horizontal.
            string[] matrixSplitByTypeAndSpacing = correctTypeMatrix.Split('_');
            switch (matrixSplitByTypeAndSpacing[0])
            {
                case "横":
                    orientation = Definition.Enums.Orientation.Horizontal;
                    break;
                case "縦":
                    orientation = Definition.Enums.Orientation.Vertical;
                    break;
            }
            var matrixes = matrixSplitByTypeAndSpacing[1].Split('+');

            var markValueIndex = 0;
            int width;
            int height;
            if (orientation == Definition.Enums.Orientation.Horizontal)
            {
                System.Windows.Forms.Orientation cOrientation;
                if (matrixes.Length == 1)
                    cOrientation = System.Windows.Forms.Orientation.Vertical;
                else
                    cOrientation = System.Windows.Forms.Orientation.Vertical;

                var maxColumnNumber = 0;
                for (var column = 0; column < matrixes.Length; column++)
                {
                    // int.Parse throws FormatException if a count is not a number.
                    int numWithInCol = int.Parse(matrixes[column]);
                    if (maxColumnNumber < numWithInCol)
                        maxColumnNumber = numWithInCol;
                }
                // Each slot is the image width divided by the largest count; width 300 with "3+2"
                // gives 100-pixel slots.
                var eachPixWith = (double)pixBoxSize.Width / maxColumnNumber;

                var accumulativeHeight = 5;
                for (var column = 0; column < matrixes.Length; column++)
                {
                    int maxHeightWithinCol = 0;

                    int numWithInCol = int.Parse(matrixes[column]);
                    // Boxes start centred in the first slot and step one slot right; with
                    // 100-pixel slots a 20-pixel box starts at x 40, then 140 and 240.
                    int x = (int)(eachPixWith/2 - (new CheckBoxV()).Width / 2.0);
                    for (var row = 0; row < numWithInCol; row++)
                    {
                        // When markValues runs out, the remaining slots stay empty.
                        if (markValues.Length > markValueIndex)
                        {
                            var checkBox = new CheckBoxV();
                            checkBox.Orientation = cOrientation;
                            checkBox.Location = new System.Drawing.Point(x, accumulativeHeight);
                            checkBox.Text = markValues[markValueIndex];
                            checkBoxes.Add(checkBox);
                            x += (int)eachPixWith;

                            markValueIndex++;

                            // Each row is as tall as its tallest box plus 5 pixels, and rows start
                            // 5 pixels from the top.
                            int checkBoxH = checkBox.GetHeight();
                            if (maxHeightWithinCol < checkBoxH + 5)
                            {
                                maxHeightWithinCol = checkBoxH + 5;
                            }
                        }
                    }
                    accumulativeHeight += maxHeightWithinCol;

                }
                // The panel is as wide as the image panel and as tall as all rows together.
                width = pixBoxSize.Width;
                height = accumulativeHeight;

            }
            else
            {
                var maxColumnNumber = 0;
                for(var column = 0; column < matrixes.Length; column++)
                {
                    int numWithInCol = int.Parse(matrixes[column]);
                    if (maxColumnNumber < numWithInCol)
                        maxColumnNumber = numWithInCol;
                }

                // Rows share the image height less 10 pixels, split by integer division; height
                // 110 with "4" gives 25-pixel rows.
                var maxRowHeight = (pixBoxSize.Height - 10) / maxColumnNumber;

                var accumulativeWidth = 5;
                for (var column = 0; column < matrixes.Length; column++)
                {
                    int maxWidthWithinCol = 0;
                    int numWithInCol = int.Parse(matrixes[column]);
                    var y = 5;
                    for (var row = 0; row < numWithInCol; row++)
                    {
                        // Unlike the horizontal branch this one reads markValues without a length
                        // check, so markValues must hold at least the sum of the counts or
                        // indexing throws.
                        var checkBox = new CheckBoxV();
                        checkBox.Location = new System.Drawing.Point(accumulativeWidth, y);
                        checkBox.Text = markValues[markValueIndex];
                        checkBoxes.Add(checkBox);
                        y += maxRowHeight;

                        markValueIndex++;

                        int checkBoxW = checkBox.GetWidth();
                        if (maxWidthWithinCol < checkBoxW +5)
                        {
                            maxWidthWithinCol = checkBoxW+5;
                        }

                    }
                    // Each column is as wide as its widest box plus 5 pixels, and columns start 5
                    // pixels from the left.
                    accumulativeWidth += maxWidthWithinCol;
                }
                width = accumulativeWidth;
                height = pixBoxSize.Height;
            }

            // The boxes are added in reverse order, so the panel's Controls list runs opposite to
            // markValues; GetCategoryValue reverses again to return values in markValues order.
            checkBoxes.Reverse();
            Panel panel = new Panel();
            panel.Size = new System.Drawing.Size(width, height);
            foreach (CheckBoxV checkBox in checkBoxes)
            {
                panel.Controls.Add(checkBox);
            }
            // CreateControl replaces this location with one beside or below the image panel.
            panel.Location = new System.Drawing.Point(30, 100);
            return panel;
        }

        /// <summary>
        /// cellValueをDataRowの内容に対応させて、TextBoxやCheckBoxに設定
        /// </summary>
        /// <param name="markCategory"></param>
        /// <param name="cellValue"></param>
        protected void SetCellValue(DataRow markCategory, string cellValue)
        {
            Definition.Enums.CorrectType correctType = (Definition.Enums.CorrectType)markCategory.Field<Int64>("correctType");
            switch (correctType)
            {
                case Definition.Enums.CorrectType.checkBox:
                    List<string> checkBoxCell = new List<string>();
                    // Values may be split by a half-width or full-width bar; "A|C" checks the
                    // boxes labelled A and C.
                    checkBoxCell.AddRange(cellValue.Split('|', '｜'));// 半角・全角
                    // Only two levels are searched, matching the editor panels that CreateControl
                    // puts directly in this panel.
                    foreach (Control control in Controls)
                    {
                        foreach (Control subControl in control.Controls)
                        {
                            if (subControl.GetType() == typeof(CheckBoxV))
                            {
                                CheckBoxV checkBox = (CheckBoxV)subControl;
                                // Boxes are only checked, never cleared, so a box already checked
                                // stays checked.
                                if (checkBoxCell.Contains(checkBox.Text))
                                    checkBox.Checked = true;
                            }
                        }
                    }
                    break;
                case Definition.Enums.CorrectType.textBox:
                    foreach (Control control in Controls)
                    {
                        foreach (Control subControl in control.Controls)
                        {
                            if (subControl.GetType() == typeof(TextBox))
                            {
                                TextBox tb = (TextBox)subControl;
                                // Every TextBox found at that depth gets the whole value.
                                tb.Text = cellValue;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the corrected value from the editor's current state, using the correctType of the
        /// row stored at construction.
        /// </summary>
        public string GetCategoryValue()
        {
            Definition.Enums.CorrectType correctType = (Definition.Enums.CorrectType)markCategory.Field<Int64>("correctType");
            switch (correctType)
            {
                case Definition.Enums.CorrectType.checkBox:
                    IEnumerable<string> checkBoxCell = GetCellValueFromCheckBox(this);
                    checkBoxCell = checkBoxCell.Reverse();
                    // Checked labels come out in markValues order and are passed to ConcatStrings
                    // with "|" as separator; with A and C checked the pieces are A and C.
                    return Core.StringControler.ConcatStrings("|", checkBoxCell);
                case Definition.Enums.CorrectType.textBox:
                    // The first text box found, depth first, gives the value; with no text box the
                    // result is an empty string.
                    return GetCellValueFromTextBox(this).DefaultIfEmpty(string.Empty).First();
            }
            // Any other correctType yields an empty string.
            return "";
        }

        /// <summary>
        /// Walks the control tree depth first, taking the Text of each checked control whose type
        /// is exactly CheckBoxV; a CheckBoxV's own children are not searched.
        /// </summary>
        public static List<string> GetCellValueFromCheckBox(Control control)
        {
            List<string> checkBoxCell = new List<string>();
            if (control.GetType() == typeof(CheckBoxV))
            {
                CheckBoxV checkBox = (CheckBoxV)control;
                if (checkBox.Checked)
                {
                    checkBoxCell.Add(checkBox.Text);
                }
            }
            else
            {
                foreach (Control c in control.Controls)
                {
                    checkBoxCell.AddRange(GetCellValueFromCheckBox(c));
                }
            }
            return checkBoxCell;
        }

        /// <summary>
        /// Walks the tree depth first like the check box search, but the is test also accepts types
        /// derived from TextBox; a text box's children are not searched.
        /// </summary>
        public static List<string> GetCellValueFromTextBox(Control control)
        {
            List<string> textBoxCell = new List<string>();
            if (control is TextBox)
            {
                TextBox textBox = (TextBox)control;
                textBoxCell.Add(textBox.Text);
            }
            else
            {
                foreach (Control c in control.Controls)
                {
                    textBoxCell.AddRange(GetCellValueFromTextBox(c));
                }
            }
            return textBoxCell;
        }
    }
}
