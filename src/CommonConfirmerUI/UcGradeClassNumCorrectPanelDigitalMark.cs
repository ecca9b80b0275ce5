/*
 * Builds the review panel for digital-mark reads, where a recognized value may hold parenthesized
 * alternatives such as "1(23)4" for one uncertain digit. CreateControl puts the aligned sheet crop
 * in a picture box, places a strip of radio-button groups under it (one group per uncertain
 * digit), and adds one text box per mark category above it. CreateRadioButtonPanel must run before
 * CreateTextBoxPanel: the first fills markValueReplaceDMList, and the second stores each text box
 * into the matching entry. Each radio click then rebuilds every linked text box from the collapsed
 * string plus the checked choices.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Core;
using DigiRakuUI;
using Definition;
using System.Data;
using System.Text.RegularExpressions;

namespace CommonConfirmerUI
{
    public class UcGradeClassNumCorrectPanelDigitalMark : UcGradeClassNumCorrectPanel
    {
        //各表示選択欄の情報を格納するクラス
        struct markValueReplaceDM
        {
            public int cIdx;//マーク種別の配列Id
            public int maximumDigit; //最大桁数
            public string tmpTxt; //チェックボックス編集中の文字列
            /// <summary>
            /// Filled in by CreateTextBoxPanel after the groups exist; rbtClick_on writes the
            /// rebuilt value here.
            /// </summary>
            public TextBox txtBox;
            /// <summary>
            /// One GroupBox per uncertain digit. Null marks a category with no choices, and
            /// CreateTextBoxPanel and rbtClick_on skip such entries.
            /// </summary>
            public List<GroupBox> gpbList; 
            public bool existQuestionMark; // true:もと文字列の先頭、後尾に ? がある
        }

        /// <summary>
        /// The first mark category. CreateControl passes it to CreatePictureBoxPanel.
        /// </summary>
        protected DataRow markCategory;
        /// <summary>
        /// One entry per mark category, in markCategorys order. Because the entries are structs,
        /// any change must be made on a copy and written back by index.
        /// </summary>
        List<markValueReplaceDM> markValueReplaceDMList;

        //マーク文字列の最大桁数のListを利用して、そのまま表示選択欄を出せる画像を生成して、それを含めた判別ＵＩを返す
        public UcGradeClassNumCorrectPanelDigitalMark(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow[] parts, DataRow[] markCategorys, int angle, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IList<string> displayCellValues,string[] cellValues)
        {
            var markCategory = markCategorys.First();//PWS上はひとつ
            // Set before CreateControl, because CreateControl reads this field when building the
            // picture box panel.
            this.markCategory = markCategory;
            CreateControl(imageFile, filePath, filePathsAndAngleForWhole, parts, markCategorys, angle, scannedDataEntity, sheetInfoEntity, displayCellValues, cellValues);
        }

        //PanelのControlを作成してAddする
        protected override void CreateControl(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow[] parts, DataRow[] markCategorys, int angle, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IList<string> displayCellValues,string[] cellValues)
        {
            // Clearing first lets a repeated call replace the earlier controls instead of stacking
            // new ones on top.
            Controls.Clear();

            //ボックスサイズを変更した場合、親コントロール（このクラス）のサイズも変わるようにAutoSizeを使う
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            //位置合わせした画像が格納されたPictureBoxをつくって、PanelにAddしたもの
            var pixBoxPanel = CreatePictureBoxPanel(imageFile, filePath, filePathsAndAngleForWhole, parts, angle, markCategory, scannedDataEntity, sheetInfoEntity);
            // Index i here matches markCategorys[i], displayCellValues[i] and cellValues[i]. Both
            // the radio panel and the text box panel rely on that alignment.
            List<int> lengthList = new List<int>();
            List<string> lengthValue = new List<string>();
            foreach (var markCategory in markCategorys)
            {
                lengthList.Add(sheetInfoEntity.GetMaxDigit((int)markCategory.Field<long>("markCategoryID")));
            }

            // This call also rebuilds markValueReplaceDMList, which CreateTextBoxPanel reads on
            // the next line, so the two calls must stay in this order.
            pixBoxPanel = addRadioButtonPanel(ref pixBoxPanel, parts, markCategorys, scannedDataEntity, sheetInfoEntity, displayCellValues, lengthList,cellValues);
            // The text boxes span the same x range and width as the first child of the picture
            // panel, so each box lines up over its digits in the image.
            Panel textBoxPanel = CreateTextBoxPanel(pixBoxPanel.Controls[0].Location.X, pixBoxPanel.Controls[0].Width, lengthList, displayCellValues);
            
            Controls.Add(textBoxPanel);
            Controls.Add(pixBoxPanel);
        }

        //ラジオボタンの表示枠を作る
        protected Panel addRadioButtonPanel(ref Panel pixBoxPanel, DataRow[] parts, DataRow[] markCategorys, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IList<string> displayCellValues, List<int> lengthList, string[] cellValues)
        {
            Panel buttonPanel = CreateRadioButtonPanel(parts, markCategorys, scannedDataEntity, displayCellValues, lengthList, cellValues);

            //pixBoxPanelの下にmarkValuesPanelを位置させる
            buttonPanel.Location = new Point(pixBoxPanel.Controls[0].Location.X, pixBoxPanel.Controls[0].Location.Y + pixBoxPanel.Controls[0].Height);

            for (int i = 1; i < pixBoxPanel.Controls.Count; i++)//画像下のチェックボックスより下に並ぶもの
            {
                // Every control after the first moves down by the strip height, so the inserted
                // radio strip pushes them down instead of overlapping them.
                pixBoxPanel.Controls[i].Location = new Point(pixBoxPanel.Controls[i].Location.X, pixBoxPanel.Controls[i].Location.Y + buttonPanel.Height);
            }

            pixBoxPanel.Controls.Add(buttonPanel);
            // Only the height grows, by the strip height; the width stays the same.
            pixBoxPanel.Size = new Size(pixBoxPanel.Width, pixBoxPanel.Height + buttonPanel.Height);
            // The same panel instance is returned, already changed in place.
            return pixBoxPanel;
        }

        //画像ビューワ正立
        protected override PictureBox CreatePictureBox(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow part, int angel, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // The source rectangle is in sheet coordinates and is cut from the scan. The disp*
            // values give the size and position of the control on screen.
            double srcX = part.Field<double>("X");
            double srcY = part.Field<double>("Y");
            double srcWidth = part.Field<double>("width");
            double srcHeight = part.Field<double>("height");
            int dispWohle = (int)part.Field<Int64>("dispWidth");
            int dispHOhle = (int)part.Field<Int64>("dispHeight");
            int dispX = (int)part.Field<Int64>("dispX");
            int dispY = (int)part.Field<Int64>("dispY");

            //アンケート票画像の位置合わせの為の前準備
            var imageFileOrderNumber = (int)imageFile.Field<Int64>("imageFileOrderNumber");
            // Reference points found on the scanned image are paired with the sheet page's design
            // points below. LocationAdjuster uses these pairs to map sheet coordinates onto this
            // scan.
            var imageAdjust = scannedDataEntity.GetImageAdjustPoint(imageFileOrderNumber);
            var spid = (int)imageFile.Field<Int64>("scannedDataPageID");
            var scannedDataPage = scannedDataEntity.GetScannedDataPage(spid);
            var sheet = sheetInfoEntity.GetSheet(scannedDataPage.Field<string>("sheetType"));
            var sheetPageAdjust = sheetInfoEntity.GetAdjustPoint(imageFile.Field<string>("identifierValue"), sheet.Field<Int64>("ID"));
            var page = sheetInfoEntity.GetSheetPage(scannedDataPage.Field<string>("identifierValue"));
            // Convert.ToSingle accepts whatever numeric type the width and height columns hold.
            float pageWidth = Convert.ToSingle(page.Field<object>("width"));
            float pageHeight = Convert.ToSingle(page.Field<object>("height"));
            var sheetAdjust = Core.LocationAdjuster.NewLocationAdjuster(sheetPageAdjust, imageAdjust, pageWidth, pageHeight, scannedDataEntity.isFrameLess);

            //判別対象の画像を切り出して縮小拡大した画像を含むPictureBoxを取得する
            PictureBox pict = Core.ImageControler.GetMarkImagePictureBox(filePath, srcX, srcY, srcWidth, srcHeight, angel, dispWohle, dispHOhle, sheetAdjust, scannedDataEntity.isFrameLess);
            pict.Location = new Point(dispX, dispY);
            // On double-click, every whole-page file is loaded fresh and rotated upright, then all
            // pages are shown together in a modal viewer.
            pict.DoubleClick += (sender, e) => {
                //DoubleClickした際にshowするアンケート票画像
                List<Image> targetImageList = new List<Image>();
                foreach (var tsj in filePathsAndAngleForWhole)
                {
                    Image targetImage = new Bitmap(tsj.Item1);
                    //正位置からの回転済み画像から切り出した画像を得られているので、
                    //引数にはその回転角度を渡す必要がある
                    switch (tsj.Item2)
                    {
                        case 0:
                            targetImage.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                            break;
                        case 90:
                        case -270:
                            targetImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            break;
                        case 180:
                        case -180:
                            targetImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            break;
                        case 270:
                        case -90:
                            targetImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            break;
                        default:
                            // Any other angle throws from inside the event handler, and no viewer
                            // is shown.
                            throw new ArgumentException();
                    }
                    targetImageList.Add(targetImage);
                }

                FormShowSheetImage formShowSheetImage = new FormShowSheetImage(targetImageList);
                formShowSheetImage.ShowDialog();
            };
            return pict;
        }

        //数字認識の結果を表示するテキストボックスのパネルを作る
        protected override Panel CreateTextBoxPanel(int startLocationX, int imgWidth, IList<int> lengthList, IList<string> cellValues)
        {
            var co = new Panel();
            //画像の文字列総数
            var allLenVal = lengthList.Sum();
            int h = 0;
            int xx = startLocationX;
            for (int i = 0; i < lengthList.Count; i++)
            {
                var lenVal = lengthList[i];
                var cloneTextBox = new TextBox();
                cloneTextBox.Location = new Point(0, 0);
                // The double cast keeps the ratio fractional; a plain int division would give 0
                // for every category except a single one.
                int wid = (int)(imgWidth * (((double)lenVal) / ((double)allLenVal)));
                cloneTextBox.Size = new Size(wid, cloneTextBox.Height);
                cloneTextBox.Location = new Point(xx, 0);
                // The list passed in is displayCellValues, so each box shows the display form of
                // the value, not the parenthesized form.
                cloneTextBox.Text = cellValues[i];
                cloneTextBox.MaxLength = 255;
                co.Controls.Add(cloneTextBox);
                xx += cloneTextBox.Width + 1;//位置ずらし
                h = cloneTextBox.Height;
                // Index i assumes markValueReplaceDMList has one entry per length.
                // CreateRadioButtonPanel builds it from the same categories to keep that true.
                if (markValueReplaceDMList.Count > 0 && markValueReplaceDMList[i].gpbList != null)
                {
                    markValueReplaceDM mDM = markValueReplaceDMList[i];
                    mDM.txtBox = cloneTextBox;
                    // The struct was copied out of the list, so it is written back; otherwise the
                    // link to the text box would be lost.
                    markValueReplaceDMList[i] = mDM;
                }
            }
            // The panel height is the height of the last text box, which is the same for every box
            // because they share the default height.
            co.Size = new Size(startLocationX + imgWidth + 1, h); ;
            return co;
        }

        //マークシート数値囲い込み検出枠を生成する
        protected override Panel CreateCheckBoxPanel(string correctTypeMatrix, string[] markValues, Size pixBoxSize)
        {
            List<CheckBoxV> checkBoxes = new List<CheckBoxV>();//panelに入れる順番が先頭から順にするため、一時的に格納しておくリスト

            //いくつかの情報を取り出す
            var matrixInfo = correctTypeMatrix.Split('_');
            Definition.Enums.Orientation ot;
            switch (matrixInfo[0])
            {
                case "横":
                    ot = Definition.Enums.Orientation.Horizontal;
                    break;
                case "縦":
                    ot = Definition.Enums.Orientation.Vertical;
                    break;
                default:
                    ot = Definition.Enums.Orientation.Horizontal;
                    break;
            }
            var matrix = matrixInfo[1].Split('+');
            // This counter walks markValues across all rows or columns, so values are assigned in
            // reading order.
            int markValuesCounter = 0;
            int maxMatrix = 0;

            //column or row のそれぞれ長さの内、どれが最大になるか
            if (ot == Definition.Enums.Orientation.Horizontal)
            {
                for (int i = 0; i < matrix.Length; i++)
                {
                    var y = int.Parse(matrix[i]);//Charだと超えられないことがある
                    if (maxMatrix < y) maxMatrix = y;//最大値の決定
                }

                // Example: "横_3+2" with a width of 310 gives max 3 and an interval of 100. Row 0
                // holds x = 5, 105, 205 at y = 5, and row 1 holds x = 5, 105 at y = 27. At least
                // one count must be positive, or the division by maxMatrix throws.
                var xInterval = (pixBoxSize.Width - 10) / maxMatrix;//列同士の幅を算出
                var yInterval = 22;
                var y1 = 5;//y軸基準はピクチャボックスの下部にすぐくっつかないように調整しておく
                for (int i = 0; i < matrix.Length; i++)//column数をfor
                {
                    var cmaxVal = int.Parse(matrix[i]);//Charだと超えられないことがある
                    var x1 = 5;//x軸基準はピクチャボックスの枠線外にくっつかないように調整
                    for (int j = 0; j < cmaxVal; j++)//column数だけcheckboxの表示をしていくfor
                    {
                        // In the horizontal layout, extra slots beyond markValues.Length are
                        // skipped silently.
                        if (markValues.Length > markValuesCounter)
                        {
                            var cb1 = new CheckBoxV();
                            cb1.Location = new Point(x1, y1);
                            cb1.Text = markValues[markValuesCounter];
                            checkBoxes.Add(cb1);
                            x1 += xInterval;
                            markValuesCounter++;
                        }
                    }
                    y1 += yInterval;
                }
            }
            else//column == Orientation.Vertical
            {
                for (int i = 0; i < matrix.Length; i++)//row数をfor
                {
                    var y = int.Parse(matrix[i]);//Charだと超えられないことがある
                    if (maxMatrix < y) maxMatrix = y;//最大値の決定
                }

                var xInterval = 22;
                var yInterval = (pixBoxSize.Height - 10) / maxMatrix;//行同士の幅を算出
                var x1 = 5;//x軸基準はピクチャボックスの枠線外にくっつかないように調整
                for (int i = 0; i < matrix.Length; i++)//row数をfor
                {
                    var rmaxVal = int.Parse(matrix[i]);//Charだと超えられないことがある
                    var y1 = 5;//y軸基準はピクチャボックスの下部にすぐくっつかないように調整しておく
                    for (int j = 0; j < rmaxVal; j++)//row数だけcheckboxの表示をしていくfor
                    {
                        // This branch has no length check, so markValues must hold at least the
                        // sum of the counts, or indexing throws.
                        var cb1 = new CheckBoxV();
                        cb1.Location = new Point(x1, y1);
                        cb1.Text = markValues[markValuesCounter];
                        checkBoxes.Add(cb1);
                        y1 += yInterval;
                        markValuesCounter++;
                    }
                    x1 += xInterval;
                }
            }

            // The boxes are added to the panel in reverse creation order, so the panel's control
            // collection holds the last-created box first.
            var rcheckBoxes = checkBoxes.AsEnumerable().Reverse(); //もう一度反転させて num0から貼っていく

            //枠を作る
            var checkBoxesPanel = new Panel();
            checkBoxesPanel.Size = pixBoxSize;
            foreach (var cb in rcheckBoxes)
            {
                checkBoxesPanel.Controls.Add(cb);
            }
            // A fixed position relative to the picture box the panel is placed on; it does not
            // depend on pixBoxSize.
            checkBoxesPanel.Location = new Point(30, 100);//pixBox上に配置するのでワザとらしい値
            return checkBoxesPanel;
        }

        private Panel CreateRadioButtonPanel(IEnumerable<DataRow> parts, DataRow[] markCategorys, ScannedDataEntity scannedDataEntity, IList<string> displayCellValues, List<int> lengthList,string[] cellValues)
        {
            var buttonPanel = new Panel();
            // The strip starts one pixel high and is resized below only if some category has
            // uncertain digits.
            buttonPanel.Size = new Size((int)parts.ElementAt(0).Field<Int64>("dispWidth"), 1);
            int lengthVal = 0;
            // lengthVal is the total digit count of all categories. It sets the per-digit pitch
            // used to place each group box.
            for (int i = 0; i < lengthList.Count; i++)
            {
                lengthVal += lengthList[i];
            }
            // The list is rebuilt on every call, so entries never pile up across rebuilds.
            markValueReplaceDMList = new List<markValueReplaceDM>();
            int counter = 0;
            var textStartX = 0;
            double buttonStartX = 10;
            foreach (var markCategory in markCategorys)
            {
                var displayCellValue = displayCellValues[counter];
                var cellValue = cellValues[counter];
                // Every field is assigned before use; C# requires this for a struct local that is
                // not created with new.
                markValueReplaceDM markValueReplaceDM;
                markValueReplaceDM.gpbList = null;
                markValueReplaceDM.tmpTxt = "";
                markValueReplaceDM.maximumDigit = 0;
                markValueReplaceDM.txtBox = null;
                markValueReplaceDM.cIdx = 0;
                markValueReplaceDM.existQuestionMark = false;
                // Only values that contain parenthesized alternatives get radio groups. Other
                // categories keep a null gpbList and are never rewritten on click.
                if (cellValue.Contains(@"(") && cellValue.Contains(@")"))
                {
                    var readText = cellValue;
                    var maxDigit = lengthList[counter];
                    List<GroupBox> gpblist = new List<GroupBox>();//一つずつ値を立てて入れるPanelのListを作る
                    string tmpTxt = displayCellValue;
                    // Each "(...)" counts as one position. Example: "1(23)4" becomes "1_4", whose
                    // length is 3. getDigitDataForDM reads maxDigit positions from the right, so a
                    // shorter string would make its Substring throw.
                    if (Regex.Replace(readText, @"\([^)]*\)", "_").Length >= maxDigit)
                    {
                        List<digitDataForDM> digitDataForDMs = getDigitDataForDM(maxDigit, readText, out tmpTxt);
                        int boxWidth;
                        boxWidth = (int)parts.ElementAt(0).Field<Int64>("dispWidth");
                        int boxHeight;
                        boxHeight = (int)parts.ElementAt(0).Field<Int64>("dispHeight");
                        int buttonPanelX;
                        buttonPanelX = (int)parts.ElementAt(0).Field<Int64>("dispX");
                        int buttonPanelY;
                        buttonPanelY = (int)parts.ElementAt(0).Field<Int64>("dispY");
                        int maxHeightMarkringValue = 0;
                        // getDigitDataForDM lists the rightmost digit first, so walking the list
                        // backwards builds the groups from left to right.
                        for (int i = digitDataForDMs.Count - 1; i >= 0 ; i--)
                        {
                            digitDataForDM digitData = digitDataForDMs[i];
                            if (digitData.selectionStrList != null && digitData.selectionStrList.Count() > 0)
                            {
                                GroupBox groupBox = new GroupBox();
                                // RadioButtons that share a GroupBox are mutually exclusive in
                                // WinForms, so each group yields exactly one choice.
                                groupBox.Parent = buttonPanel;
                                groupBox.Visible = true;
                                groupBox.Enabled = true;
                                groupBox.Width = 60;
                                // 30 pixels per choice plus a 10-pixel margin, so three choices
                                // give 100.
                                groupBox.Height = 10 + 30 * digitData.selectionStrList.Count();
                                // boxWidth/lengthVal is an integer division. Example: 300/6 = 50,
                                // with textStartX = 2 and digitIdx = 3, gives x = 10 + 50*4 = 210.
                                buttonStartX = 10 + (double)(boxWidth / lengthVal) * (digitData.digitIdx + textStartX - 1);
                                groupBox.Location = new Point((int)buttonStartX, 10);
                                groupBox.Text = digitData.digitIdx.ToString() + "桁目";
                                int radioButtonLocationY = 15;
                                for (int k = 0; k <= digitData.selectionStrList.Count() - 1; k++)//数量分のradioButtonの枠を作っていく
                                {
                                    char[] selectionChar = { digitData.selectionStrList[k] };
                                    RadioButton radioButton = new RadioButton();
                                    radioButton.Parent = groupBox;
                                    radioButton.Visible = true;
                                    radioButton.Enabled = true;
                                    radioButton.Width = groupBox.Width - 10;
                                    radioButton.Text = new string(selectionChar);
                                    radioButton.Location = new Point(5, radioButtonLocationY);
                                    // The first choice is pre-checked, which matches the collapsed
                                    // string, since the collapse keeps the first character inside
                                    // each pair of parentheses.
                                    if (k == 0)
                                    {
                                        radioButton.Checked = true;
                                        radioButton.BackColor = Color.LightYellow;
                                    }
                                    // Every radio button shares one handler. That handler rebuilds
                                    // all the text boxes, not only the one for this group.
                                    radioButton.Click += new EventHandler(this.rbtClick_on);
                                    radioButtonLocationY = radioButtonLocationY + radioButton.Height;
                                }
                                gpblist.Add(groupBox);
                                //ラジオボタン横繋げ時、groupboxの値が自分より大きければ更新する
                                if (maxHeightMarkringValue < groupBox.Height + 10)
                                {
                                    maxHeightMarkringValue = groupBox.Height + 10;
                                }
                            }
                        }
                        // The height comes from the tallest group of the current category. A later
                        // category that has groups overwrites this size.
                        buttonPanel.Size = new Size(boxWidth, maxHeightMarkringValue);
                    }
                    // If the length check failed, gpblist is empty, and the entry keeps its
                    // defaults, so no text box gets linked.
                    if(gpblist != null && gpblist.Count > 0)
                    { 
                        markValueReplaceDM.tmpTxt = tmpTxt;
                        markValueReplaceDM.maximumDigit = maxDigit;
                        markValueReplaceDM.gpbList = gpblist;
                        markValueReplaceDM.existQuestionMark = CheckExistStartEndQuestionMark(displayCellValue);                        
                    }
                    // textStartX offsets the digit index of the next category, so its groups sit
                    // over its own part of the image.
                    textStartX += maxDigit;
                }
                // cIdx records the category position, which matches the entry's index in the list.
                markValueReplaceDM.cIdx = counter;
                markValueReplaceDMList.Add(markValueReplaceDM);
                counter++;
            }
            return buttonPanel;
        }

        /// <summary>
        /// Collapses each parenthesized group to its first character and returns one entry per
        /// group, with digitIdx counted so that the rightmost position is markDigit. Example:
        /// "1(23)4" with markDigit 3 returns "124" and one entry with digitIdx 2 and choices '2'
        /// and '3'.
        /// </summary>
        public List<digitDataForDM> getDigitDataForDM(int markDigit, string lastReplaceStr, out string replacedCellValue)
        {
            List<digitDataForDM> digitsForDM = new List<digitDataForDM>();
            int digitCounter = 0;
            // The scan runs from the right. Any group to the right of the current position has
            // already collapsed to one character, so each ')' found here is the last one in the
            // string.
            for (int i = markDigit; i >= 1; i += -1)//逆順でチェックしていく
            {
                // The position is measured from the end of the shrinking string. Because each
                // group collapses to one character, every position stays aligned with one digit.
                string extractChar = lastReplaceStr.Substring(lastReplaceStr.Length - 1 - digitCounter, 1);                
                if (extractChar == @")")//括弧判定(回数分回す)
                {
                    digitDataForDM digitDataForDM;
                    digitDataForDM.digitIdx = i;//配列から得られるidx
                    // LastIndexOf finds the rightmost pair; this assumes groups are not nested.
                    int endIdx = lastReplaceStr.LastIndexOf(@")");//括弧終わり位置
                    int startIdx = lastReplaceStr.LastIndexOf(@"(");//括弧初め位置
                    digitDataForDM.lastReplaceStr = lastReplaceStr.Substring(startIdx, endIdx - startIdx + 1);//括弧で囲まれた文字列(括弧込み)
                    digitDataForDM.ReplaceStr = lastReplaceStr.Substring(startIdx + 1, 1);//括弧で囲まれた文字列(括弧抜き)
                    string blackListTmp = digitDataForDM.lastReplaceStr.Replace(@"(", @"").Replace(@")", @"");//選択ボックスに並べるものをチェックボックスにそのまま並べるとバグるので括弧文字列なしのものを作る
                    digitDataForDM.selectionStrList = blackListTmp.ToCharArray();
                    digitsForDM.Add(digitDataForDM);
                    // The first removal drops everything after the first inner character,
                    // including ')'. The second removes '('. For example, "1(23)4" becomes "1(24"
                    // and then "124".
                    lastReplaceStr = lastReplaceStr.Remove(startIdx + 2, endIdx - (startIdx + 2) + 1);//本文字列を抜いたものを一時的に編集をして再度取得を繰り返す
                    lastReplaceStr = lastReplaceStr.Remove(startIdx, 1);
                }
                digitCounter++; ;
            }

            // The caller stores this string as tmpTxt, the base that every radio click starts
            // from.
            replacedCellValue = lastReplaceStr;
            return digitsForDM;
        }

        //ラジオボタンが押された時の動作
        private void rbtClick_on(object sender, EventArgs e)
        {
            // All linked categories are rebuilt, not only the one whose radio was clicked, so each
            // text box always reflects the current checks of all its groups.
            for (int i = 0; i < markValueReplaceDMList.Count; i++)
            {
                markValueReplaceDM markValueReplaceDM = markValueReplaceDMList[i];
                if (markValueReplaceDM.gpbList != null)
                {
                    TextBox textBox = markValueReplaceDM.txtBox;
                    // Each click starts from the collapsed string, so anything typed into the text
                    // box by hand is replaced.
                    string textBoxString = markValueReplaceDM.tmpTxt.Trim();
                    List<GroupBox> gpblist = markValueReplaceDM.gpbList;
                    for (int j = 0; j < gpblist.Count; j++)
                    {
                        GroupBox gpb = gpblist[j];
                        // The digit number is read back from the group label written in
                        // CreateRadioButtonPanel; a label that is not purely numeric after the
                        // suffix is removed is skipped.
                        var replaceDigit = gpb.Text.Replace("桁目", "");
                        if (Regex.IsMatch(replaceDigit, @"^\d+$"))
                        {
                            int replaceDigitInt = int.Parse(replaceDigit);
                            //途中で編集していたものは、もとの文字列と長さが変わっているので、本来群を出して置き換える桁の文字列がなくなっているはず
                            if (textBoxString.Length >= replaceDigitInt)
                            {
                                for (int k = 0; k <= gpb.Controls.Count - 1; k++)
                                {
                                    Control contTmp = gpb.Controls[k];
                                    Type controlType = contTmp.GetType();
                                    if (controlType != null && controlType.Name == "RadioButton")
                                    {
                                        RadioButton rbt = (RadioButton)contTmp;
                                        if(rbt != null && rbt.Checked == true)
                                        {
                                            string replaceChar = rbt.Text;
                                            // The number is 1-based from the left. Example: "124"
                                            // with '3' checked in group 2 gives "134".
                                            textBoxString = textBoxString.Remove(replaceDigitInt - 1, 1);
                                            textBoxString = textBoxString.Insert(replaceDigitInt - 1, replaceChar);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // '?' at either end is kept only when the original display value started or
                    // ended with one; otherwise it is trimmed.
                    textBox.Text = markValueReplaceDM.existQuestionMark == true ? textBoxString : textBoxString.Trim('?');//"?"があった場合は、trimしない
                }
            }
        }

        //最左位置と最右位置に"?"があったら、置換をしないように制御対象になる
        private bool CheckExistStartEndQuestionMark(string targetValue)
        {
            // Returns true when targetValue starts or ends with '?', because trimming then
            // shortens it. For example, "?12" gives true and "1?2" gives false.
            string tmpVal = targetValue.Trim('?');
            if(targetValue.Length == tmpVal.Length)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
