/*
 * Builds a correction panel for digital-mark answers whose cell value can hold parenthesised
 * candidate groups such as "1(234)5". CreateControl stores the raw value and then builds either a
 * checkbox layout or a grid text box layout. In both layouts the overridden CreatePictureBoxPanel
 * adds a row of radio-button group boxes, one per digit, under the image. Building that row splits
 * the value with getDigitDataForDM and stores the collapsed text in txtVal, which then decides the
 * final cell value. Clicking a radio button rebuilds the text box contents from txtVal and the
 * checked choice of every group box.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Definition.License;

namespace CommonConfirmerUI
{
    public class CategoryCorrectPanelDigitalMark : CategoryCorrectPanel
    {
        /// <summary>
        /// Grid text box taken from the text box panel. It is only assigned in the textBox layout,
        /// and while it is null rbtClick_on does nothing.
        /// </summary>
        private TextBox txtBox;
        /// <summary>
        /// Raw cell value. CreateRadioButtonPanel reads it, so it must be set before the picture
        /// panel is created.
        /// </summary>
        private string cellValue;
        /// <summary>
        /// Cell value with each parenthesised group collapsed to its first candidate. It stays
        /// empty when the value has no group or is shorter than the digit count. rbtClick_on always
        /// starts from this value, never from the current text box contents.
        /// </summary>
        private string txtVal;
        /// <summary>
        /// True when the display value starts or ends with '?'. When false, '?' is trimmed from
        /// both ends of any text written to the cell or the text box.
        /// </summary>
        private bool existQuestionMark;

        /// <summary>
        /// One candidate group found by getDigitDataForDM: digitIdx is its 1-based digit position,
        /// lastReplaceStr the group with brackets, ReplaceStr its first candidate and
        /// selectionStrList every candidate in order. For "1(234)5" with 3 digits this gives 2,
        /// "(234)", "2" and ['2','3','4'].
        /// </summary>
        public struct digitDataForDM
        {
            public int digitIdx;
            public string lastReplaceStr;
            public char[] selectionStrList;
            public string ReplaceStr;
        }

        // 追加：桁ごとのラジオボタンを持つGroupBoxを保持するリスト
        private List<GroupBox> gpbList;

        public CategoryCorrectPanelDigitalMark(System.Data.DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, System.Data.DataRow[] parts, System.Data.DataRow markCategory, string[] markValues, int angle, string cellValue, Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, string displayCellValue)
            : base(imageFile, filePath, filePathsAndAngleForWhole, parts, markCategory, markValues, angle, cellValue, scannedDataEntity, sheetInfoEntity, displayCellValue)
        {
        }

        // オーバーライドしたメソッド
        protected override void CreateControl(System.Data.DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, System.Data.DataRow[] parts, System.Data.DataRow markCategory, string[] markValues, int angle, string cellValue, string displayCellValue, Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, string[] addAttendanceMarkValues = null, string hiddenExamineeDataStr = "", License adminLicense = null)
        {
            // Reset first, because CreateRadioButtonPanel fills it only when a group is found, and
            // the final branch below treats empty as "no group".
            txtVal = string.Empty;
            existQuestionMark = this.CheckExistStartEndQuestionMark(displayCellValue);
            this.cellValue = cellValue;
            
            this.markCategory = markCategory;

            Controls.Clear();
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Panel pictureBoxPanel = null;

            // Only these two correct types add controls; for any other type the cell value is
            // still set below.
            switch ((Definition.Enums.CorrectType)markCategory.Field<long>("correctType"))//正答タイプ
            {
                case Definition.Enums.CorrectType.checkBox:

                    // The picture panel is built first because its size and position are used to
                    // size the checkbox panel and place it directly below.
                    pictureBoxPanel = CreatePictureBoxPanel(imageFile, filePath, filePathsAndAngleForWhole, parts, angle, markCategory, scannedDataEntity, sheetInfoEntity);

                    // Attendance status labels for the checkboxes.
                    string[] buttonTexts = new string[] { "出席", "遅刻", "早退", "公欠", "病欠", "欠席" };
                    string correctTypeMatrix = markCategory.Field<string>("correctTypeMatrix");//正答タイプマトリクス
                    var checkPanel = CreateCheckBoxPanel(correctTypeMatrix, buttonTexts, pictureBoxPanel.Size, addAttendanceMarkValues);
                    checkPanel.Location = new System.Drawing.Point(pictureBoxPanel.Location.X, pictureBoxPanel.Location.Y + pictureBoxPanel.Height);

                    Controls.Add(checkPanel);
                    Controls.Add(pictureBoxPanel);

                    break;
                case Definition.Enums.CorrectType.textBox:

                    var partDispWidth = (int)parts.First().Field<long>("dispWidth");
                    var markGroupType = markCategory.Field<long>("markGroupType");
                    // The text box panel takes the first part's display width, and its first child
                    // control must be the TextBox.
                    var textBoxPanel = this.CreateTextBoxPanel(partDispWidth, markGroupType, markCategory.Field<string>("correctTypeMatrix"), 0);
                    // グリッドテキストボックスのハンドラを取得
                    this.txtBox = (TextBox)textBoxPanel.Controls[0];

                    // txtBox is already assigned when the picture panel, and with it the radio
                    // buttons, is created, so their click handler can reach it.
                    pictureBoxPanel = CreatePictureBoxPanel(imageFile, filePath, filePathsAndAngleForWhole, parts, angle, markCategory, scannedDataEntity, sheetInfoEntity);

                    this.Controls.Add(textBoxPanel);
                    this.Controls.Add(pictureBoxPanel);

                    break;
            }

            // 正解確定
            if (string.IsNullOrEmpty(this.txtVal))
            {
                // No group was found, so the display value is used unchanged.
                this.SetCellValue(markCategory, displayCellValue);
            }
            else
            {
                // Same '?' rule as the text box: for example, txtVal "?125" with existQuestionMark
                // false becomes "125".
                string displayValue = this.existQuestionMark ? this.txtVal : this.txtVal.Trim('?');
                this.SetCellValue(markCategory, displayValue);
            }
        }

        /// <summary>
        /// 画像Panel作成
        /// </summary>
        /// <param name="imageFile"></param>
        /// <param name="filePath"></param>
        /// <param name="filePathsAndAngleForWhole"></param>
        /// <param name="parts"></param>
        /// <param name="angle"></param>
        /// <param name="markCategory"></param>
        /// <param name="scannedDataEntity"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <param name="hiddenExamineeDataStr"></param>
        /// <returns></returns>
        protected override Panel CreatePictureBoxPanel(System.Data.DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, IEnumerable<System.Data.DataRow> parts, int angle, System.Data.DataRow markCategory, Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, string hiddenExamineeDataStr = "", License adminLicense = null)
        {
            // The base image panel's first child is the anchor below which the radio-button row is
            // inserted.
            var newPanel = base.CreatePictureBoxPanel(imageFile, filePath, filePathsAndAngleForWhole, parts, angle, markCategory, scannedDataEntity, sheetInfoEntity);
            var rbtPanel = this.CreateRadioButtonPanel(parts, markCategory, scannedDataEntity);
            // Every later child is pushed down by the row's height and the panel grows by the same
            // amount, so nothing overlaps. For example, a 100-high row moves a child at y 300 to y
            // 400.
            rbtPanel.Location = new System.Drawing.Point(newPanel.Controls[0].Location.X, newPanel.Controls[0].Location.Y + newPanel.Controls[0].Height);

            for (int i = 1; i < newPanel.Controls.Count; i++)
            {
                newPanel.Controls[i].Location = new System.Drawing.Point(newPanel.Controls[i].Location.X, newPanel.Controls[i].Location.Y + rbtPanel.Height);
            }

            newPanel.Controls.Add(rbtPanel);
            newPanel.Size = new Size(newPanel.Width, newPanel.Height + rbtPanel.Height);
            return newPanel;
        }

        /// <summary>
        /// 追加部
        /// </summary>
        /// <param name="parts"></param>
        /// <param name="markCategory"></param>
        /// <param name="scannedDataEntity"></param>
        /// <returns></returns>
        private Panel CreateRadioButtonPanel(IEnumerable<System.Data.DataRow> parts, System.Data.DataRow markCategory, Definition.ScannedDataEntity scannedDataEntity)
        {
            var panel = new Panel();
            // Default result: the first part's width and a height of 1, returned as is when the
            // value holds no complete group.
            panel.Size = new System.Drawing.Size((int)parts.ElementAt(0).Field<long>("dispWidth"), 1);

            // 「正答タイプマトリクス」に属する最後に全置換された正答
            string lastReplaceStr = this.cellValue;

            // "(", ")" 存在していた場合 2022/07/20
            if ((lastReplaceStr.Contains("(")) && lastReplaceStr.Contains(")"))
            {
                // The digit count is the number of mark areas of the category. A value shorter
                // than this count gets no radio buttons and leaves txtVal empty.
                int markDigit = scannedDataEntity.GetMarkAreaCount((int)markCategory.Field<long>("markCategoryID"));
                if (lastReplaceStr.Length >= markDigit)
                {
                    // For example, "1(234)5" with 3 digits yields one group for digit 2 and the
                    // collapsed value "125".
                    List<digitDataForDM> ddfdList = getDigitDataForDM(markDigit, lastReplaceStr, out string replacedCellValue);
                    
                    // 回答ラベルを「着目部位」ではなく横軸(正答タイプマトリクス)に配置する。2022/07/20
                    // グリッドテキストボックスへの回答ラベルは、ユーザ操作で読取結果を変更しない限り変わらない。
                    this.txtVal = replacedCellValue;

                    // Rebuilt on each call, so the click handler reads only the group boxes of the
                    // latest row.
                    gpbList = new List<GroupBox>();

                    int width = (int)parts.ElementAt(0).Field<long>("dispWidth");
                    int height = (int)parts.ElementAt(0).Field<long>("dispHeight");
                    int x = (int)parts.ElementAt(0).Field<long>("dispX");
                    int y = (int)parts.ElementAt(0).Field<long>("dispY");

                    double wLoc = 10;
                    int maxHeight = 0;
                    // The list comes back from the last digit down, so walking it backwards
                    // creates boxes in ascending digit order.
                    for (int i = ddfdList.Count - 1; i >= 0; i += -1)
                    {
                        digitDataForDM ddfd = ddfdList[i];
                        // Digits without a group get no box.
                        if (ddfd.selectionStrList != null && ddfd.selectionStrList.Count() > 0)
                        {
                            GroupBox gpb = new GroupBox();
                            gpb.Parent = panel;
                            gpb.Visible = true;
                            gpb.Enabled = true;
                            gpb.Width = 60;
                            // Each candidate adds 30 to a base of 10, so three candidates give a
                            // box 100 high.
                            gpb.Height = 10 + 30 * ddfd.selectionStrList.Count();
                            // The width is split evenly by integer division and each box sits at
                            // the left of its digit's slot. With width 300, 3 digits and digit 2,
                            // x is 10 + 100 × 1 = 110.
                            wLoc = 10 + width / markDigit * (ddfd.digitIdx - 1); 
                            gpb.Location = new Point((int)wLoc, 10);
                            // rbtClick_on parses the digit number back out of this caption, so the
                            // caption must keep the form "<number>桁目".
                            gpb.Text = ddfd.digitIdx.ToString() + "桁目";

                            // Buttons are stacked from y 15, each one placed below the previous
                            // one by that button's own height.
                            int hLoc = 15;
                            for (int j = 0; j <= ddfd.selectionStrList.Count() - 1; j++)
                            {
                                char[] lastReplaceChars = new char[] { ddfd.selectionStrList[j] };
                                RadioButton rb = new RadioButton();
                                rb.Parent = gpb;
                                rb.Visible = true;
                                rb.Enabled = true;
                                rb.Width = gpb.Width - 10;
                                rb.Text = new string(lastReplaceChars); ;
                                rb.Location = new Point(5, hLoc);
                                // The first candidate is preselected and highlighted, matching the
                                // character that txtVal already holds for this digit.
                                if (j == 0)
                                {
                                    rb.Checked = true;
                                    rb.BackColor = Color.LightYellow;
                                }
                                rb.Click += new System.EventHandler(rbtClick_on);     // クリック処理
                                hLoc += rb.Height;
                            }

                            gpbList.Add(gpb);

                            // The row's height becomes the tallest box plus 10. If no box was
                            // made, the height is 0.
                            if (maxHeight < gpb.Height + 10)
                            {
                                maxHeight = gpb.Height + 10;
                            }
                        }
                    }
                    panel.Size = new Size(width, maxHeight);
                }
            }
            return panel;
        }
        #region 桁数から正解ラベルを分解し、置換文字列作成
        /// <summary>
        /// Walks markDigit positions back from the end of the value, with cnt as the distance from
        /// the end. A ')' at that position is a group for digit i. Collapsing a group leaves every
        /// character after it in place, so the same distance from the end still finds the next
        /// digit. The result is ordered by descending digit, and replacedCellValue returns the
        /// collapsed text.
        /// </summary>
        public List<digitDataForDM> getDigitDataForDM(int markDigit, string lastReplaceStr, out string replacedCellValue)
        {
            List<digitDataForDM> ddfdList = new List<digitDataForDM>();
            int cnt = 0;

            for (int i = markDigit; i >= 1; i += -1)
            {
                // This reads the current string, which may already be shortened by groups
                // collapsed to its right.
                string lastString = lastReplaceStr.Substring(lastReplaceStr.Length - 1 - cnt, 1);

                if (lastString == ")")
                {
                    digitDataForDM ddfd = new digitDataForDM();
                    ddfd.digitIdx = i;

                    // LastIndexOf finds this group because any later group is already collapsed.
                    // For example, "(12)(34)" handles "(34)" first, leaving "(12)3", and then
                    // "(12)".
                    int endPos = lastReplaceStr.LastIndexOf(")");
                    int sPos = lastReplaceStr.LastIndexOf("(");

                    // 例：("1234") を取得
                    ddfd.lastReplaceStr = lastReplaceStr.Substring(sPos, endPos - (sPos - 1));

                    // 初期置換文字列 リストの先頭文字列を編集グリッドテキストへ表示させる。2022/07/20
                    ddfd.ReplaceStr = lastReplaceStr.Substring(sPos + 1, 1);

                    // 抜き取った文字列("0123456789" < 正答)をテキストボックス内の正解へHitさせる
                    string strLastReplaceStr = ddfd.lastReplaceStr.Replace("(", "").Replace(")", "");
                    // リスト化
                    ddfd.selectionStrList = strLastReplaceStr.ToCharArray();
                    // The group is collapsed in two steps: first the text from its second
                    // candidate through ')' is removed, then the '(' itself. For example,
                    // "1(234)5" becomes "1(25" and then "125".
                    ddfdList.Add(ddfd);

                    // 正答部に対し、書き換え1つ目の文字列を選択させるための座標を求めるため、条件式を作る
                    lastReplaceStr = lastReplaceStr.Remove(sPos + 2, endPos - (sPos + 2 - 1));
                    // 書き換え文字列が考慮された正答に対し、先頭にある丸括弧書き換え時にあとから処理して括弧を削除
                    // 座標取得時に削除していると(1234)が2文字消えてしまい座標間違いが起きる
                    lastReplaceStr = lastReplaceStr.Remove(sPos, 1);
                }
                // cnt advances for every digit, whether or not it had a group.
                cnt++;
            }
            replacedCellValue = lastReplaceStr;
            return ddfdList;
        }
        #endregion
        /// <summary>
        /// Rebuilds the whole text from txtVal on every click. For each group box, the character at
        /// its digit position is replaced by that box's checked candidate, so choices made in other
        /// boxes are kept. txtVal itself is not changed.
        /// </summary>
        private void rbtClick_on(object sender, EventArgs e)
        {
            if ((txtBox != null) && (gpbList.Count > 0))
            {
                // Only whitespace is trimmed here; any '?' is handled when the result is written
                // out.
                string tmpStr = this.txtVal.Trim();

                for (int i = 0; i <= (gpbList.Count - 1); i++)
                {
                    //読取対象文字数(桁数)
                    GroupBox gpb = gpbList[i];
                    // Captions whose remainder is not purely digits are skipped.
                    string strDigitIdx = gpb.Text.Replace("桁目", "");
                    if (Regex.IsMatch(strDigitIdx, @"^\d+$"))
                    {
                        int digitIdx = int.Parse(strDigitIdx);
                        // Digit positions beyond the text length are skipped.
                        if (tmpStr.Length >= digitIdx)
                        {
                            for (int j = 0; j <= (gpb.Controls.Count - 1); j++)
                            {
                                Control c = gpb.Controls[j];

                                Type rbt = c.GetType();

                                if (rbt != null)
                                {
                                    if (rbt.Name == "RadioButton")
                                    {
                                        RadioButton rbto = (RadioButton)c;
                                        if (rbto != null)
                                        {
                                            if (rbto.Checked == true)
                                            {
                                                string replaceStr = rbto.Text;
                                                // For example, with "125" and candidate "4" checked
                                                // for digit 2, the text becomes "145".
                                                tmpStr = tmpStr.Remove(digitIdx - 1, 1);
                                                tmpStr = tmpStr.Insert(digitIdx - 1, replaceStr);
                                                // Only one button per box can be checked, so the
                                                // search stops at the first checked one.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                this.txtBox.Text = this.existQuestionMark ? tmpStr : tmpStr.Trim('?');
            }
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            var radioButton = (RadioButton)sender;

            if (radioButton.Checked)
            {
                string inputStr = ((GroupBox)radioButton.Parent).Text;
                string replaceStr = radioButton.Text;
                        
                var textBox = this.txtBox;

                textBox.Text = inputStr + replaceStr;

            }
        }

        // 隠しデータ存在チェック
        private bool CheckExistStartEndQuestionMark(string targetValue)
        {
            // Trimming '?' from both ends changes the length only if the value starts or ends with
            // '?'. So "?12" gives true and "1?2" gives false.
            string strTarget = targetValue.Trim('?');
            return !(targetValue.Length == strTarget.Length);
        }
    }
}
