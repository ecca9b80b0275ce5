/*
 * Builds the correction panel for an attendance mark category: a panel of cropped answer-sheet
 * images, plus either a grid of CheckBoxV controls or a single TextBox, chosen by the category's
 * correctType. CreateControl drives the build. CreatePictureBoxPanel makes one PictureBox per
 * part. The input panel is then sized and placed against that image panel. Finally SetCellValue
 * fills the inputs from the display value. GetCategoryValue later walks the control tree to read
 * the edited value back, either as checked texts joined with "|" or as the first text box's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using Core;
using Definition.License;
using Definition;

namespace CommonConfirmerUI
{
    public class CategoryCorrectPanelAttendance : CategoryCorrectPanel
    {
        private TextBox txtBox;
        private string cellValue;
        private string txtVal;
        private bool existQuestionMark;

        private List<GroupBox> gpbList;

        /// <summary>
        /// All arguments go to the base constructor unchanged; this class adds no construction
        /// logic of its own.
        /// </summary>
        public CategoryCorrectPanelAttendance(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow[] parts, DataRow markCategory, string[] markValues, int angle, string cellValue,
            ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string displayCellValue, string[] addAttendanceMarkValue) : base(imageFile, filePath, filePathsAndAngleForWhole, parts, markCategory, markValues, angle, cellValue, scannedDataEntity, sheetInfoEntity, displayCellValue, addAttendanceMarkValue)
        {
        }

        protected override void CreateControl(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow[] parts, DataRow markCategory, string[] markValues, int angle, string cellValue, string displayCellValue, ScannedDataEntity scannedDataEntity,
            SheetInfoEntity sheetInfoEntity, string[] addAttendanceMarkValues, string hiddenExamineeDataStr = "", License adminLicense = null)
        {
            // Clearing first means a rebuild replaces the previous image and input panels instead
            // of stacking new ones beside them.
            Controls.Clear();
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var pictureBoxPanel = this.CreatePictureBoxPanel(imageFile, filePath, filePathsAndAngleForWhole, parts, angle, markCategory, scannedDataEntity, sheetInfoEntity);
            // The row stores correctType as a long, so it is narrowed to int before the enum cast;
            // GetCategoryValue and SetCellValue decode it the same way.
            var correctType = (Definition.Enums.CorrectType)(int)markCategory.Field<long>("correctType");
            var correctTypeMatrix = markCategory.Field<string>("correctTypeMatrix");
            switch (correctType)
            {
                case Definition.Enums.CorrectType.checkBox:
                    var categoryPanel = this.CreateCheckBoxPanel(correctTypeMatrix, markValues, pictureBoxPanel.Size, addAttendanceMarkValues);
                    // A matrix containing 縦 lays the checkboxes out as columns, so their panel
                    // goes to the right of the images; otherwise the rows go directly below the
                    // images. This replaces the placeholder location set inside
                    // CreateCheckBoxPanel.
                    if (correctTypeMatrix.Contains("縦"))
                    {
                        categoryPanel.Location = new Point(pictureBoxPanel.Location.X + pictureBoxPanel.Width, pictureBoxPanel.Location.Y);
                    }
                    else
                    {
                        categoryPanel.Location = new Point(pictureBoxPanel.Location.X, pictureBoxPanel.Location.Y + pictureBoxPanel.Height);
                    }
                    Controls.Add(categoryPanel);
                    break;

                case Definition.Enums.CorrectType.textBox:

                    var width = markCategory.Field<long>("markGroupType");
                    Panel textboxPanel;
                    // With at least one picture box, the text box takes its X offset from the
                    // first box, so it lines up under the image. With no parts the image panel is
                    // empty, and a fixed width of 256 is used.
                    if (pictureBoxPanel.Controls.Count > 0)
                    {
                        // An empty fileName marks a CSV source. The text panel then spans the
                        // whole image panel width, and its height is the image panel height plus
                        // the first box's Y offset.
                        if (imageFile.Field<string>("fileName") == "")//CSVの場合
                        {
                            textboxPanel = this.CreateTextBoxPanelCsv(pictureBoxPanel.Width, pictureBoxPanel.Height + pictureBoxPanel.Controls[0].Location.Y, width, pictureBoxPanel.Controls[0].Location.X);
                        }
                        else
                        {
                            textboxPanel = this.CreateTextBoxPanel(pictureBoxPanel.Controls[0].Width, width, correctTypeMatrix, pictureBoxPanel.Controls[0].Location.X);
                        }
                    }
                    else
                    {
                        textboxPanel = this.CreateTextBoxPanel(256, width, correctTypeMatrix);
                    }
                    // The input panel is added before the image panel, so it gets the lower index.
                    // In WinForms that puts it in front wherever the two panels overlap.
                    Controls.Add(textboxPanel);
                    break;

                default:
                    break;
            }
            Controls.Add(pictureBoxPanel);
            // The display value, not the raw cellValue parameter, is what gets written into the
            // new inputs.
            this.SetCellValue(markCategory, displayCellValue);
        }

        protected override Panel CreatePictureBoxPanel(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, IEnumerable<DataRow> parts, int angle, DataRow markCategory, ScannedDataEntity scannedDataEntity,
            SheetInfoEntity sheetInfoEntity, string hiddenExamineeDataStr = "", License adminLicense = null)
        {
            var pboxPanelList = new List<PictureBox>();

            for (int i = 0; i < parts.Count(); i++)
            {
                DataRow part = parts.ElementAt(i);
                // A part may name a parentSheetPageID option. When it does, its image comes from
                // that page rather than from the page being shown.
                string dr = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Part, Convert.ToInt32(part["ID"]), "parentSheetPageID").FirstOrDefault();
                // 親属性があるならそちらの情報を優先する
                if (!string.IsNullOrEmpty(dr))
                {
                    var sheetPageID = Convert.ToInt32(dr);

                    DataRow sheetPage = sheetInfoEntity.GetSheetPage(sheetPageID);
                    var scannedDataPageID = Convert.ToInt32(imageFile["sheetOrderNumber"]);
                    var pageNumber = Convert.ToInt32(sheetPage["pageNumber"]);
                    // The scanned image is located by this sheet's order number and the parent
                    // page's page number. First throws if no such image row exists. The file is
                    // assumed to sit in the same directory as the current file, and the parent
                    // page's sheetAngle replaces the given angle.
                    DataRow imageFile1 = scannedDataEntity.GetImageFileRows(scannedDataPageID, pageNumber).First();
                    string filePath1 = Path.Combine(Path.GetDirectoryName(filePath), imageFile1["fileName"].ToString());
                    int angle1 = Convert.ToInt32(sheetPage["sheetAngle"]);

                    pboxPanelList.Add(CreatePictureBox(imageFile1, filePath1, filePathsAndAngleForWhole, part, angle1, scannedDataEntity, sheetInfoEntity));
                }
                else
                {
                    pboxPanelList.Add(CreatePictureBox(imageFile, filePath, filePathsAndAngleForWhole, part, angle, scannedDataEntity, sheetInfoEntity));
                }
            }
            // The panel is sized to the furthest right and bottom edges of its boxes. For example,
            // boxes at (0,0) 100x50 and (120,10) 80x60 give a 200x70 panel.
            int width = 0, height = 0;
            foreach (var pBox in pboxPanelList)
            {
                if (width < pBox.Location.X + pBox.Width)
                    width = pBox.Location.X + pBox.Width;
                if (height < pBox.Location.Y + pBox.Height)
                    height = pBox.Location.Y + pBox.Height;
            }

            // For CSV data the computed bounds are discarded in favour of the first part's display
            // size; parts must then be non-empty or ElementAt(0) throws.
            if(imageFile.Field<string>("fileName") == "")//CSVの時
            {
                DataRow part = parts.ElementAt(0);
                width = Convert.ToInt32(part["dispWidth"]);
                height = Convert.ToInt32(part["dispHeight"]);
            }

            var pBoxPanel = new Panel();
            pBoxPanel.Size = new Size(width, height);
            foreach (var pBox in pboxPanelList)
            {
                pBoxPanel.Controls.Add(pBox);
            }

            return pBoxPanel;
        }

        protected override PictureBox CreatePictureBox(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow part, int angel, ScannedDataEntity scannedDataEntity,
            SheetInfoEntity sheetInfoEntity, string hiddenExamineeDataStr = "", License adminLicense = null)
        {
            // X, Y, width and height are the part's rectangle in sheet coordinates. The disp
            // values give where and how large the cropped image appears on screen.
            var partX = part.Field<double>("X");
            var partY = part.Field<double>("Y");
            var partWidth = part.Field<double>("width");
            var partHeight = part.Field<double>("height");
            var dispWidth = (int)part.Field<long>("dispWidth");
            var dispHeight = (int)part.Field<long>("dispHeight");
            var dispX = (int)part.Field<long>("dispX");
            var dispY = (int)part.Field<long>("dispY");

            //イメージ別微調整情報取得
            var imageFileOrderNum = (int)imageFile.Field<long>("imageFileOrderNumber");
            // Two sets of adjustment points are gathered: those recorded for this particular
            // scanned image, and those defined on the sheet for this identifier and sheet ID.
            var imageAdjustPointRows = scannedDataEntity.GetImageAdjustPoint(imageFileOrderNum);
            //用紙補正取得
            var scannedDataPageID = (int)imageFile.Field<long>("scannedDataPageID");
            DataRow scannedDataPage = scannedDataEntity.GetScannedDataPage(scannedDataPageID);
            DataRow sheet = sheetInfoEntity.GetSheet(scannedDataPage.Field<string>("sheetType"));
            DataRow[] sheetAdjustPointRows = sheetInfoEntity.GetAdjustPoint(imageFile.Field<string>("identifierValue"), sheet.Field<long>("ID"));
            //シートページサイズ取得
            DataRow sheetPage = sheetInfoEntity.GetSheetPage(scannedDataPage.Field<string>("identifierValue"));
            var pageWidth = Convert.ToSingle(sheetPage.Field<Object>("width"));
            var pageHeight = Convert.ToSingle(sheetPage.Field<Object>("height"));

            // The adjuster combines both point sets with the page size and the frameless flag. It
            // is handed to ImageControler, which builds the cropped, rotated and scaled mark image
            // from the file.
            LocationAdjuster locAdjuster = LocationAdjuster.NewLocationAdjuster(sheetAdjustPointRows, imageAdjustPointRows, pageWidth, pageHeight, scannedDataEntity.isFrameLess);
            PictureBox pBox = ImageControler.GetMarkImagePictureBox(filePath, partX, partY, partWidth, partHeight, angel, dispWidth, dispHeight, locAdjuster, scannedDataEntity.isFrameLess);
            pBox.Location = new Point(dispX, dispY);
            //画像ファイル一覧
            pBox.DoubleClick += delegate
            {
                var images = new List<Image>();
                bool flag = false;
                foreach (var filePathAndAngle in filePathsAndAngleForWhole)
                {
                    // Paths ending in "Image" are skipped and never loaded as bitmaps.
                    if (!filePathAndAngle.Item1.ToString().EndsWith("Image"))
                    {
                        var img = new Bitmap(filePathAndAngle.Item1);
                        var ang = filePathAndAngle.Item2;
                        // Only multiples of 90 between -270 and 270 are accepted; a positive angle
                        // and its negative counterpart give the same rotation, e.g. 90 and -270.
                        switch (ang)
                        {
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
                            case 0:
                                img.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                break;
                            default:
                                // Any other angle throws from inside the double-click handler, so
                                // the dialog does not open.
                                throw new ArgumentException();
                        }
                        images.Add(img);
                        flag = true;
                    }
                }
                // The dialog opens only if at least one file was loaded.
                if (flag)
                {
                    var ef = new DigiRakuUI.FormShowSheetImage(images);
                    ef.ShowDialog();
                }
            };

            return pBox;
        }

        protected override Panel CreateTextBoxPanel(int width, long markGroupType, string correctTypeMatrix, int locationX = 0)
        {
            // テキストボックスを作る
            var tBox = new TextBox();
            // The text box keeps its default single-line height; only the width is set.
            tBox.Location = new Point(locationX, 0);
            tBox.Size = new Size(width, tBox.Height);
            tBox.MaxLength = 255;
            // Panelを作る
            var panel = new Panel();
            panel.Controls.Add(tBox);
            // The panel is widened by the left offset so the box keeps its offset. For example,
            // locationX 20 and width 100 give a panel 121 wide.
            panel.Size = new Size(locationX + width + 1, tBox.Size.Height);
            return panel;
        }

        /// <summary>
        /// This matches CreateTextBoxPanel, except that the panel height is the given high value
        /// rather than the text box height, so it reserves space equal to the image area.
        /// </summary>
        protected override Panel CreateTextBoxPanelCsv(int width, int high, long markGroupType, int locationX = 0)
        {
            // テキストボックスを作る
            var tBox = new TextBox();
            tBox.Location = new Point(locationX, 0);
            tBox.Size = new Size(width, tBox.Height);
            tBox.MaxLength = 255;
            // Panelを作る
            var panel = new Panel();
            panel.Controls.Add(tBox);
            panel.Size = new Size(locationX + width + 1, high);
            return panel;
        }

        protected override Panel CreateCheckBoxPanel(string correctTypeMatrix, string[] markValues, Size pixBoxSize, string[] addAttendanceMarkValues)
        {
            List<CheckBoxV> checkBoxList = new List<CheckBoxV>();
            var orientation = Definition.Enums.Orientation.Horizontal;
            // The matrix has the form orientation, underscore, then row or column counts joined by
            // "+". For example, "横_3+2" gives two rows of 3 and 2 checkboxes. An unrecognised
            // orientation stays Horizontal.
            var correctTypeMatrices = correctTypeMatrix.Split('_');
            switch (correctTypeMatrices[0])
            {
                case "横":
                    orientation = Definition.Enums.Orientation.Horizontal;
                    break;

                case "縦":
                    orientation = Definition.Enums.Orientation.Vertical;
                    break;

                default:
                    break;
            }
            // Index 1 requires an underscore in the matrix, otherwise this throws
            // IndexOutOfRangeException.
            var splitCorrectTypeMatrix = correctTypeMatrices[1].Split('+');
            int markValueCount = 0;
            int width, height;

            if (orientation == Definition.Enums.Orientation.Horizontal)
            {//横
                System.Windows.Forms.Orientation orientation2;
                if (splitCorrectTypeMatrix.Length == 1)
                {//分割されていない場合
                    orientation2 = System.Windows.Forms.Orientation.Vertical;//生データに合わせて縦に変える
                }
                else
                {
                    orientation2 = System.Windows.Forms.Orientation.Vertical;
                }

                int maxMatrix = 0;

                //縦の最大数を取得
                for (int i = 0; i < splitCorrectTypeMatrix.Length; i++)
                {
                    // Each count must parse as an integer, or int.Parse throws. The largest count
                    // decides how many columns share the image width.
                    int j = int.Parse(splitCorrectTypeMatrix[i]);
                    if (maxMatrix < j)
                        maxMatrix = j;
                }
                //CheckBoxの表示サイズをpixBoxSizeに合わせる
                double cutPitchWidth = (double)pixBoxSize.Width / maxMatrix;  //幅

                // Columns are evenly pitched across the image width, and each checkbox is centred
                // in its column. For example, width 300 with a largest count of 3 gives a pitch of
                // 100, and the first box starts at 50 minus half a checkbox width.
                int locationY = 5;
                for (int i = 0; i < splitCorrectTypeMatrix.Length; i++)
                { // 「+」で分割された要素数分
                    int maxHeight = 0;
                    int maxCube = int.Parse(splitCorrectTypeMatrix[i]);
                    int locationX = (int)(cutPitchWidth / 2 - new CheckBoxV().Width / 2d);
                    for (int j = 0; j < maxCube; j++)
                    { // 「_」で分割された要素数分
                        // Placement stops once markValues run out, so counts that add up to more
                        // than the values leave empty slots.
                        if (markValues.Length > markValueCount)
                        {
                            var cb = new CheckBoxV();
                            cb.Orientation = orientation2;
                            cb.Location = new Point(locationX, locationY);
                            cb.Text = markValues[markValueCount];
                            checkBoxList.Add(cb);
                            locationX += (int)cutPitchWidth;
                            markValueCount++;
                            // Each row is as tall as its tallest checkbox plus a 5-pixel gap, and
                            // the next row starts below it.
                            var height2 = cb.GetHeight();
                            if (maxHeight < height2 + 5)
                            {
                                maxHeight = height2 + 5;
                            }
                        }
                    }
                    locationY += maxHeight;
                }
                // Extra attendance values form one more row below the mark rows. That row restarts
                // at the first column and uses the same pitch, so it lines up with the mark rows.
                if (addAttendanceMarkValues != null && addAttendanceMarkValues.Length != 0)
                {
                    int locationX2 = (int)(cutPitchWidth / 2 - new CheckBoxV().Width / 2d);
                    int maxHeight = 0;
                    for (int i = 0; i < addAttendanceMarkValues.Length; i++)
                    {
                        var cb = new CheckBoxV();
                        cb.Orientation = orientation2;
                        cb.Text = addAttendanceMarkValues[i];
                        cb.Location = new Point(locationX2, locationY);
                        checkBoxList.Add(cb);
                        locationX2 += (int)cutPitchWidth;
                        var height2 = cb.GetHeight();
                        if (maxHeight < height2 + 5)
                        {
                            maxHeight = height2 + 5;
                        }
                    }
                    locationY += maxHeight;
                }
                // Panelの設定
                width = pixBoxSize.Width;
                // The panel width follows the images, and its height is the total height of all
                // rows.
                height = locationY;
            }
            else
            {//縦
                int maxMatrix = 0;

                //縦の最大数を取得
                for (int i = 0; i < splitCorrectTypeMatrix.Length; i++)
                {
                    int j = int.Parse(splitCorrectTypeMatrix[i]);
                    if (maxMatrix < j)
                        maxMatrix = j;
                }
                // Rows are pitched down the image height less a 10-pixel margin, using integer
                // division. For example, a height of 210 with a largest count of 4 gives a pitch
                // of 50.
                int cutPitchHeight = (pixBoxSize.Height - 10) / maxMatrix;//高さ
                int locationX = 5;

                for (int i = 0; i < splitCorrectTypeMatrix.Length; i++)
                { // 「+」で分割された要素数分
                    int maxWidth = 0;
                    int maxCube = int.Parse(splitCorrectTypeMatrix[i]);
                    int locationY = 5;
                    for (int j = 0; j < maxCube; j++)
                    { // 「_」で分割された要素数分
                        var cb = new CheckBoxV();
                        cb.Location = new Point(locationX, locationY);
                        // This loop has no bounds guard, so markValues must hold at least as many
                        // entries as the counts add up to.
                        cb.Text = markValues[markValueCount];
                        checkBoxList.Add(cb);
                        locationY += cutPitchHeight;
                        markValueCount++;
                        var width2 = cb.GetWidth();
                        if (maxWidth < width2 + 5)
                        {
                            maxWidth = width2 + 5;
                        }
                    }
                    // Each column is as wide as its widest checkbox plus 5 pixels, and the next
                    // column starts to its right.
                    locationX += maxWidth;
                }
                // Extra attendance values form one more column to the right, starting again at the
                // top with the same pitch.
                if (addAttendanceMarkValues != null && addAttendanceMarkValues.Length != 0)
                {
                    int maxWidth = 0;
                    int locationY = 5;
                    for (int i = 0; i < addAttendanceMarkValues.Length; i++)
                    {
                        var cb = new CheckBoxV();
                        cb.Text = addAttendanceMarkValues[i];
                        cb.Location = new Point(locationX, locationY);
                        checkBoxList.Add(cb);
                        locationY += cutPitchHeight;
                        var width2 = cb.GetWidth();
                        if (maxWidth < width2 + 5)
                        {
                            maxWidth = width2 + 5;
                        }
                    }
                    locationX += maxWidth;
                }
                // Panelの設定
                width = locationX;
                // The panel height follows the images, and its width is the total width of all
                // columns.
                height = pixBoxSize.Height;
            }
            var panel = new Panel();

            // Checkboxes are added in reverse order. GetCategoryValue reverses the collected texts
            // again, so its result comes out in markValues order.
            var checkBoxList2 = checkBoxList.AsEnumerable().Reverse();

            panel.Size = new Size(width, height);
            foreach (var checkBox in checkBoxList2)
            {
                panel.Controls.Add(checkBox);
            }
            // This location is a placeholder; CreateControl replaces it with a position next to
            // the image panel.
            panel.Location = new Point(30, 100);//解答欄左隣に余白
            return panel;
        }

        protected void SetCellValue(DataRow markCategory, string cellValue)
        {
            var correctType = (Definition.Enums.CorrectType)(int)markCategory.Field<long>("correctType");
            switch (correctType)
            {
                case Definition.Enums.CorrectType.checkBox:
                    var cellValueList = new List<string>();
                    // Both the ASCII bar and the full-width bar separate values. For example,
                    // "A|B｜C" checks the boxes labelled A, B and C.
                    cellValueList.AddRange(cellValue.Split('|', '｜'));
                    // Only children of this panel's direct child panels are searched. That depth
                    // is where CreateCheckBoxPanel and the text box panels put their inputs.
                    foreach (Control c in this.Controls)
                    {
                        foreach (Control control in c.Controls)
                        {
                            // The exact-type test skips subclasses of CheckBoxV.
                            if (control.GetType() == typeof(CheckBoxV))
                            {
                                var checkBox = (CheckBoxV)control;
                                // Boxes are only ever set to checked here; a box whose text is
                                // absent keeps whatever state it already had.
                                if (cellValueList.Contains(checkBox.Text))
                                    checkBox.Checked = true;
                            }
                        }
                    }
                    break;

                case Definition.Enums.CorrectType.textBox:
                    foreach (Control c in this.Controls)
                    {
                        foreach (Control control in c.Controls)
                        {
                            if (control.GetType() == typeof(TextBox))
                            {
                                var textBox = (TextBox)control;
                                // Every TextBox found at that depth receives the whole value.
                                textBox.Text = cellValue;
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        public string GetCategoryValue()
        {
            // markCategory here is the inherited member, not a parameter, so this reads the
            // category the panel was built for.
            var correctType = (Definition.Enums.CorrectType)(int)markCategory.Field<long>("correctType");
            switch (correctType)
            {
                case Definition.Enums.CorrectType.checkBox:
                    IEnumerable<string> result = GetCellValueFromCheckBox(this);
                    // Collection follows the reversed control order, so reversing again restores
                    // the original markValues order, with extra attendance values last.
                    result = result.Reverse();
                    return StringControler.ConcatStrings("|", result);

                case Definition.Enums.CorrectType.textBox:
                    // Only the first text box found counts; with none, the result is an empty
                    // string.
                    return GetCellValueFromTextBox(this).DefaultIfEmpty(string.Empty).First();
            }
            // Any other correctType yields an empty string.
            return "";
        }


        /// <summary>
        /// Collects checked texts depth-first in Controls order. Only exact CheckBoxV instances
        /// count, and the children of a CheckBoxV are not searched.
        /// </summary>
        public static List<string> GetCellValueFromCheckBox(Control control)
        {
            var cellValueList = new List<string>();

            if (control.GetType() == typeof(CheckBoxV))
            {
                var checkBox = (CheckBoxV)control;
                if (checkBox.Checked)
                {
                    cellValueList.Add(checkBox.Text);
                }
            }
            else
            {
                foreach (Control subControl in control.Controls)
                {
                    cellValueList.AddRange(GetCellValueFromCheckBox(subControl));
                }
            }
            return cellValueList;
        }

        /// <summary>
        /// Collects texts depth-first in Controls order. Unlike SetCellValue's exact type check,
        /// the "as" test also matches subclasses of TextBox, and a TextBox's own children are not
        /// searched.
        /// </summary>
        public static List<string> GetCellValueFromTextBox(Control control)
        {
            var list = new List<string>();

            if (control as TextBox != null)
            {
                var textBox = (TextBox)control;
                list.Add(textBox.Text);
            }
            else
            {
                foreach (Control subControl in control.Controls)
                {
                    list.AddRange(GetCellValueFromTextBox(subControl));
                }
            }
            return list;
        }
    }
}
