/*
 * Lets the user review scanned sheet images one at a time and decide whether to delete the read
 * results whose number field was empty. The constructor builds _rectDt. It holds one row per
 * empty-number result that maps to exactly one sheet entry, with box geometry from the part list
 * and both image names, and each row starts marked for deletion. ShowImage draws red boxes and row
 * numbers for the current image, or moves on recursively when an image has no boxes or no file.
 * The delete and keep buttons set the flag on every box of the shown image, advance imgIdx and
 * show the next image. Once imgIdx reaches the row count, the row indexes still marked go into
 * targetDeleateList and the form closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Core;
using CommonConfirmerIF;
using System.Data;
using System.IO;

namespace CommonConfirmerUI
{
    public  class FormCheckNumberEmptyForTrim : Form
    {

        #region========= 変数 ================

        /// <summary>
        /// One row per sheet, read for jpgFolder, jpgFileName0 (front) and jpgFileName1 (back).
        /// </summary>
        private DataTable filePathDt;
        /// <summary>
        /// Read for sidesCount, isDuplexShort and sheetDirection, all as strings.
        /// </summary>
        private DataRow sheetDr;
        private string sheetType;
        /// <summary>
        /// Indexed by zero-based partIdx; each row supplies X, Y, width and height as doubles.
        /// </summary>
        private DataRow[] partList;
        /// <summary>
        /// Rows carry rIdx, a row index into mdt, and the rowNo shown as the box label.
        /// </summary>
        private DataTable numberEmptyDt;
        /// <summary>
        /// Position in filePathDt; equal to Rows.Count once every sheet has been passed, which is
        /// the end condition the load and button handlers test.
        /// </summary>
        private int imgIdx = 0;
        /// <summary>
        /// Looked up by DataListID; gives partIdx (one-based, held as a string) and both image file
        /// names.
        /// </summary>
        private DataTable mapTrimnSheetNameDt;
        /// <summary>
        /// Column 0 holds the DataListID for each row index.
        /// </summary>
        private DataTable mdt;
        /// <summary>
        /// Built once in the constructor; its isDeleate column is the only state the buttons
        /// change.
        /// </summary>
        private DataTable _rectDt;
        private List<int> _targetDeleateList;
        #endregion==========================

        #region========= コントロール ================

        private System.ComponentModel.IContainer components;
        internal Button btnClose;
        internal Button btnShowAll;
        internal Button btnFullScale;
        internal Button btnChangeSide;
        internal Panel Panel1;
        internal PictureBox pbxScanetSheet;
        internal Button btnDeleateRow;
        internal Button btnNotDeleateRow;
        internal Label Label1;
        internal Label Label2;
        #endregion==========================

        #region========= inject ================

        /// <summary>
        /// Null until setTargetDeleateList runs, so it stays null when the form is cancelled.
        /// </summary>
        public List<int> targetDeleateList {
            get {
                return _targetDeleateList;
            }
        }

        public FormCheckNumberEmptyForTrim()
        {
            InitializeComponent();
        }
        public FormCheckNumberEmptyForTrim(DataTable fPaths, string sType, DataRow[] parts, DataTable numberEmpDt, DataTable mapTrimnSNDt, DataTable mdt)
        {
            InitializeComponent();
            this.filePathDt = fPaths;
            this.sheetType = sType;
            this.partList = parts;
            this.numberEmptyDt = numberEmpDt;
            this.mapTrimnSheetNameDt = mapTrimnSNDt;
            this.mdt = mdt;

            // Must run after the four tables above are assigned, since getRectDt reads all of
            // them.
            this._rectDt = this.getRectDt();
            this.imgIdx = 0;
        }

        #endregion==========================

        #region========= フォーム関数 ===========


        /// <summary>
        /// sheetNameから_rectDtを限定する
        /// </summary>
        /// <param name="targetSheetName">対象のシート画像ファイル名</param>
        /// <returns></returns>
        private DataRow[] getRectDtToTargetSheetName(string targetSheetName) {

            var jpgFileNameColumn = "jpgFileName0";
            // The button text is the side state: it contains 表面 only while the back is shown, so
            // the back-side name column is searched then.
            if (this.btnChangeSide.Text.Contains("表面")) { jpgFileNameColumn = "jpgFileName1"; }

            // Single quotes are doubled for the filter syntax and null matches as an empty name;
            // for example a'b.jpg becomes [jpgFileName0] = 'a''b.jpg'.
            return this._rectDt.Select("[" + jpgFileNameColumn + "] = '" + (targetSheetName ?? "").Replace("'", "''") + "'");

        }

        /// <summary>
        /// データリーダからDatalistID,rowIdx別の角データ用DTを作成して返す
        /// </summary>
        /// <returns></returns>
        private DataTable getRectDt() {
            // With an empty map table the result is null, and _rectDt is null with it.
            if (this.mapTrimnSheetNameDt.Rows.Count > 0) {

                // x, y, width and height must be Single because ShowImage reads them with
                // Field<float>, which unboxes and would throw on boxed doubles. The Int16 columns
                // need values inside that range.
                string[,] colDef = new string[,]{   {"No","System.Int32"}, {"partIdx","System.Int16"}, {"DataListID","System.Int16"}, {"rowIdx","System.Int16"}, {"rowNo","System.Int16"},
                            {"x","System.Single"},{"y","System.Single"},{"width","System.Single"},{"height","System.Single"},
                            { "isDeleate","System.Boolean"},{"jpgFileName0","System.String"},{"jpgFileName1","System.String"}};

                DataTable returnDt = Core.DataTableControler.createDtAndAddColumn(colDef);


                for (int idx = 0; idx <= this.numberEmptyDt.Rows.Count - 1; idx++) {
                    DataRow numEorrDr = this.numberEmptyDt.Rows[idx];
                    int emptyRowIdx = Convert.ToInt32(numEorrDr.Field<object>("rIdx"));
                    // The result's rIdx picks the mdt row, and that row's first column gives the
                    // DataListID used to find the sheet entry.
                    int datalistID = Convert.ToInt32(this.mdt.Rows[emptyRowIdx][0]);

                    DataView refDt = new DataView(this.mapTrimnSheetNameDt, "[DataListID] = " + datalistID, "", DataViewRowState.CurrentRows);
                    // A result matching zero or several map rows, or with a null partIdx, gets no
                    // box and can never reach the delete list.
                    if (refDt.Count == 1) {
                        if (refDt[0].Row.Field<string>("partIdx") != null) {
                            // partIdx is one-based in the map: "3" selects partList[2] and is
                            // stored as 2.
                            int partIdx = Convert.ToInt32(refDt[0].Row.Field<object>("partIdx")) - 1;
                            DataRow partDr = this.partList[partIdx];
                            DataRow saveDr = returnDt.NewRow();
                            // Running one-based count taken before the add, so the first row gets
                            // 1.
                            saveDr["No"] = returnDt.Rows.Count + 1;
                            saveDr["partIdx"] = partIdx;
                            saveDr["DataListID"] = datalistID;
                            saveDr["rowNo"] = Convert.ToInt32(numEorrDr.Field<object>("rowNo"));
                            saveDr["rowIdx"] = emptyRowIdx;

                            saveDr["x"] = partDr.Field<double>("X");
                            saveDr["y"] = partDr.Field<double>("Y");
                            saveDr["width"] = partDr.Field<double>("width");
                            saveDr["height"] = partDr.Field<double>("height");
                            // A box whose image is never shown, for example because its file name
                            // matches no filePathDt row, keeps this true into the result.
                            saveDr["isDeleate"] = true;

                            saveDr["jpgFileName0"] = refDt[0].Row.Field<string>("jpgFileName0");
                            saveDr["jpgFileName1"] = refDt[0].Row.Field<string>("jpgFileName1");
                            returnDt.Rows.Add(saveDr);
                        }
                    }
                }
                return returnDt;
            }
            return null;
        }
        /// <summary>
        /// Enables side switching only for two-sided sheets, fits the picture box into the panel
        /// and shows the first image that has boxes.
        /// </summary>
        private void FormShowCheckNumberEmpty_Load(object sender, EventArgs e)
        {

            DataTable dt = new DataTable();
            sheetDr = dt.Rows[0];

            btnChangeSide.Enabled = false;
            if (sheetDr.Field<string>("sidesCount").ToString() == "2")
            {
                btnChangeSide.Enabled = true;
            }

            pbxScanetSheet.Size = Panel1.Size;
            // Parenting the picture box to Panel1 at the origin lets the panel's AutoScroll scroll
            // it in full-size mode.
            pbxScanetSheet.Parent = Panel1;
            pbxScanetSheet.Location = new Point(0, 0);
            全体();
            ShowImage();

            //読み取り結果欄が全てが有エラーだった場合、OKボタンを押したものとして動かす
            if (this.imgIdx == this.filePathDt.Rows.Count) {
                this.setTargetDeleateList();
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Each skipped image adds one recursive call, so a long run of skips deepens the stack.
        /// </summary>
        private void ShowImage()
        {
            pbxScanetSheet.Image = null;
            if (imgIdx == filePathDt.Rows.Count)
            {
            }
            else
            {
                string fname0 = filePathDt.Rows[imgIdx].Field<string>("jpgFileName0");
                // The front always uses Rotate270. The back uses Rotate90 when isDuplexShort
                // parses as true and Rotate270 otherwise. bool.Parse accepts only true/false text
                // and throws on anything else.
                RotateFlipType imgRevers0 = RotateFlipType.Rotate270FlipNone;

                if (btnChangeSide.Text.Contains("表面"))
                {
                    fname0 = filePathDt.Rows[imgIdx].Field<string>("jpgFileName1");
                    imgRevers0 = RotateFlipType.Rotate90FlipNone;
                    if (!bool.Parse(sheetDr.Field<string>("isDuplexShort")))
                    {
                        imgRevers0 = RotateFlipType.Rotate270FlipNone;
                    }
                }

                string simgName0 = Path.Combine(filePathDt.Rows[imgIdx].Field<string>("jpgFolder"), fname0);
                pbxScanetSheet.Image = pbxScanetSheet.ErrorImage;

                if (simgName0.Length > 0 && File.Exists(simgName0))
                {
                    Bitmap zimage = new Bitmap(simgName0);
                    Image img0 = zimage;
                    DataRow[] targetRows = getRectDtToTargetSheetName(fname0);


                    // Pen width is in page units, so with millimetre units DrawRect draws 0.5 mm
                    // lines.
                    System.Drawing.Pen GP = new System.Drawing.Pen(Brushes.Red, 0.5f);

                    //おそらく読み取りエラーデータがないシートなので画像飛ばして次の画像表示
                    if (targetRows.Length == 0) {
                        imgIdx++;
                        ShowImage();
                    } else {
                        // The title range comes from the first and last rows in Select order, not
                        // from a numeric comparison.
                        int maxRowNo = 0;
                        int minRoeNo = 0;
                        for (int idx = 0; idx <= targetRows.Length - 1; idx++) {
                            DataRow row = targetRows[idx];
                            float _X = row.Field<float>("x");
                            float _Y = row.Field<float>("y");
                            float _Width = row.Field<float>("width");
                            float _Height = row.Field<float>("height");

                            RectangleF RectF_1 = new RectangleF(_X, _Y, _Width, _Height);
                            // In millimetre page units the pixel position depends on the bitmap's
                            // DPI, so the same box lands differently on scans of different
                            // resolution.
                            DrawRect(ref img0, RectF_1, GP, GraphicsUnit.Millimeter);

                            // A 5 mm label band starting 4 mm above the box top, overlapping it by
                            // 1 mm; a box at y=20 gets a label from 16 to 21.
                            RectangleF RectF_row = new RectangleF(_X, _Y - 4, _Width, 5);
                            Font font = new Font("Arial", 9);
                            // Numbers longer than four characters, such as 12345, drop to 6 pt to
                            // fit the band.
                            if (row.Field<object>("rowNo").ToString().Length > 4) { font = new Font("Arial", 6); }
                            DrawStringCentered(ref img0, RectF_row, GP, row.Field<object>("rowNo").ToString(), font, GraphicsUnit.Millimeter);
                            if (idx == 0) { minRoeNo = Convert.ToInt32(row.Field<object>("rowNo")); }
                            if (idx == targetRows.Length - 1) { maxRowNo = Convert.ToInt32(row.Field<object>("rowNo")); }
                        }

                        // Rotation happens after drawing, because the box coordinates are measured
                        // on the unrotated scan and the boxes must turn with it.
                        if (sheetDr.Field<string>("sheetDirection").ToString() == "ヨコ") { img0.RotateFlip(imgRevers0); }

                        pbxScanetSheet.Image = img0;
                        // For example, labels 3 through 7 give a title ending in No3～7.
                        this.Text = "番号欄が空欄の読み取りデータを確認_No" + minRoeNo + "～" + maxRowNo;
                    }

                }
                else
                {
                    // A sheet whose image file is missing has all its boxes marked keep before
                    // moving on.
                    chgDeleateFlag(false, imgIdx);
                    imgIdx++;
                    ShowImage();
                }
            }


        }

        /// <summary>
        /// 写真に文字列を描画する
        /// </summary>
        /// <param name="bmp">描画する画像</param>
        /// <param name="rect">描画する場所</param>
        /// <param name="pen">描画するペン</param>
        /// <param name="drawStr">描画する文字列</param>
        /// <param name="font">描画するフォント</param>
        /// <param name="unit">単位</param>
        public void DrawString(ref System.Drawing.Image bmp, RectangleF rect, System.Drawing.Pen pen, string drawStr, Font font, GraphicsUnit unit = GraphicsUnit.Millimeter)
        {
            // Graphicsクラスを作成する
            using (Graphics grp = Graphics.FromImage(bmp))
            {
                // 単位をミリメートルにする
                grp.PageUnit = unit;
                // 文字列を描画する
                grp.DrawString(drawStr, font, Brushes.Red, rect);
            }
        }
        /// <summary>
        /// Centres text horizontally only; vertically it starts at the top of rect.
        /// </summary>
        public void DrawStringCentered(ref System.Drawing.Image bmp, RectangleF rect, System.Drawing.Pen pen, string drawStr, Font font, GraphicsUnit unit = GraphicsUnit.Millimeter) {

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;

            using (Graphics grp = Graphics.FromImage(bmp)) {
                // 単位をミリメートルにする
                grp.PageUnit = unit;
                // 文字列を中央揃えで描画する
                grp.DrawString(drawStr, font, Brushes.Red, rect, sf);
            }
        }

        /// <summary>
        /// 写真に線を描画する
        /// </summary>
        /// <param name="bmp">描画する画像</param>
        /// <param name="rect">描画する場所</param>
        /// <param name="pen">描画するペン</param>
        /// <param name="unit">単位</param>
        public void DrawRect(ref System.Drawing.Image bmp, RectangleF rect, System.Drawing.Pen pen, GraphicsUnit unit = GraphicsUnit.Millimeter)
        {
            // Graphicsクラスを作成する
            using (Graphics grp = Graphics.FromImage(bmp))
            {
                // 単位をミリメートルにする
                grp.PageUnit = unit;
                // ペンを使用して長方形を描画する
                grp.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }

        /// <summary>
        /// _targetDeleateListを作る.trueのものだけ
        /// </summary>
        private void setTargetDeleateList() {
            // A new list is built on each call, and a rowIdx that occurs in several boxes is added
            // once per box.
            this._targetDeleateList = new List<int>();
            for (int row = 0; row <= this._rectDt.Rows.Count - 1; row++) {
                DataRow dr = this._rectDt.Rows[row];
                bool deleateFlag = Convert.ToBoolean(dr.Field<object>("isDeleate"));
                if (deleateFlag) {
                    int rIdx = Convert.ToInt32(dr.Field<object>("rowIdx"));
                    this._targetDeleateList.Add(rIdx);
                }
            }
        }

        /// <summary>
        /// Sets the flag on every box of the sheet at the given index for the side now shown; the
        /// parameter hides the field of the same name.
        /// </summary>
        private void chgDeleateFlag(bool deleateFlag, int imgIdx) {
            string fname = filePathDt.Rows[imgIdx].Field<string>("jpgFileName0");
            if (btnChangeSide.Text.Contains("表面")) {
                fname = filePathDt.Rows[imgIdx].Field<string>("jpgFileName1");
            }
            DataRow[] targetRows = getRectDtToTargetSheetName(fname);

            for (int idx = 0; idx <= targetRows.Length - 1; idx++) {
                DataRow dr = targetRows[idx];
                dr["isDeleate"] = deleateFlag;
            }
        }

        /// <summary>
        /// AutoSize gives the picture box the image's pixel size, and Panel1 scrolls it.
        /// </summary>
        private void 原寸大()
        {
            pbxScanetSheet.Dock = DockStyle.None;
            pbxScanetSheet.Location = new Point(0, 0);
            pbxScanetSheet.SizeMode = PictureBoxSizeMode.AutoSize;
        }
        /// <summary>
        /// Zoom with Fill fits the whole image into the panel and keeps its aspect ratio.
        /// </summary>
        private void 全体()
        {
            pbxScanetSheet.SizeMode = PictureBoxSizeMode.Zoom;
            pbxScanetSheet.Dock = DockStyle.Fill;
        }

        private void btnDeleateRow_Click_1(object sender, EventArgs e)
        {
            chgDeleateFlag(true, imgIdx);
            imgIdx++;
            ShowImage();
            // The end test comes after ShowImage because that call may skip several sheets and
            // reach the end by itself.
            if(imgIdx == filePathDt.Rows.Count) {
                this.setTargetDeleateList();
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void btnNotDeleateRow_Click_1(object sender, EventArgs e)
        {
            // Keeps the current sheet's boxes out of the result; the rest mirrors the delete
            // button.
            chgDeleateFlag(false, imgIdx);
            imgIdx++;
            ShowImage();
            if (imgIdx == filePathDt.Rows.Count) {
                this.setTargetDeleateList();
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void btnFullScale_Click_1(object sender, EventArgs e)
        {
            原寸大();
        }

        private void btnShowAll_Click_1(object sender, EventArgs e)
        {
            全体();
        }

        private void btnClose_Click_1(object sender, EventArgs e)
        {
            // Closes with No rather than OK, and targetDeleateList stays null.
            DialogResult = DialogResult.No;
            this.Close();
        }

        private void btnChangeSide_Click_1(object sender, EventArgs e)
        {
            // Toggling the text switches sides for every later lookup. When the other side has no
            // boxes or no file, ShowImage moves on to a later sheet.
            if (btnChangeSide.Text == "裏面を表示")
            {
                btnChangeSide.Text = "表面を表示";
            }
            else
            {
                btnChangeSide.Text = "裏面を表示";
            }
            ShowImage();
        }

        #endregion======================================

        #region========= デザイナ ===========

        [System.Diagnostics.DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                // base.Dispose sits in finally so it runs even if disposing the components throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// btnChangeSide starts as 裏面を表示, so the front side is shown first. Panel1 AutoScroll
        /// supports the full-size view.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCheckNumberEmptyForTrim));
            this.btnClose = new Button();
            this.btnShowAll = new Button();
            this.btnFullScale = new Button();
            this.btnChangeSide = new Button();
            this.Panel1 = new Panel();
            this.pbxScanetSheet = new PictureBox();
            this.btnDeleateRow = new Button();
            this.btnNotDeleateRow = new Button();
            this.Label1 = new Label();
            this.Label2 = new Label();
            this.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxScanetSheet)).BeginInit();
            this.SuspendLayout();
            //
            // btnClose
            //
            this.btnClose.BackColor = SystemColors.Control;
            this.btnClose.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.btnClose.Location = new Point(492, 2);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(159, 27);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "キャンセル";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new EventHandler(this.btnClose_Click_1);
            //
            // btnShowAll
            //
            this.btnShowAll.BackColor = SystemColors.Control;
            this.btnShowAll.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.btnShowAll.Location = new Point(172, 2);
            this.btnShowAll.Name = "btnShowAll";
            this.btnShowAll.Size = new Size(159, 27);
            this.btnShowAll.TabIndex = 1;
            this.btnShowAll.Text = "全体表示";
            this.btnShowAll.UseVisualStyleBackColor = false;
            this.btnShowAll.Click += new EventHandler(this.btnShowAll_Click_1);
            //
            // btnFullScale
            //
            this.btnFullScale.BackColor = SystemColors.Control;
            this.btnFullScale.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.btnFullScale.Location = new Point(12, 2);
            this.btnFullScale.Name = "btnFullScale";
            this.btnFullScale.Size = new Size(159, 27);
            this.btnFullScale.TabIndex = 3;
            this.btnFullScale.Text = "原寸大";
            this.btnFullScale.UseVisualStyleBackColor = false;
            this.btnFullScale.Click += new EventHandler(this.btnFullScale_Click_1);
            //
            // btnChangeSide
            //
            this.btnChangeSide.BackColor = SystemColors.Control;
            this.btnChangeSide.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.btnChangeSide.Location = new Point(332, 2);
            this.btnChangeSide.Name = "btnChangeSide";
            this.btnChangeSide.Size = new Size(159, 27);
            this.btnChangeSide.TabIndex = 4;
            this.btnChangeSide.Text = "裏面を表示";
            this.btnChangeSide.UseVisualStyleBackColor = false;
            this.btnChangeSide.Click += new EventHandler(this.btnChangeSide_Click_1);
            //
            // Panel1
            //
            this.Panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.Panel1.AutoScroll = true;
            this.Panel1.Controls.Add(this.pbxScanetSheet);
            this.Panel1.Location = new Point(12, 71);
            this.Panel1.Name = "Panel1";
            this.Panel1.Size = new Size(639, 394);
            this.Panel1.TabIndex = 5;
            //
            // pbxScanetSheet
            //
            this.pbxScanetSheet.Location = new Point(1, 0);
            this.pbxScanetSheet.Name = "pbxScanetSheet";
            this.pbxScanetSheet.Size = new Size(638, 394);
            this.pbxScanetSheet.TabIndex = 2;
            this.pbxScanetSheet.TabStop = false;
            //
            // btnDeleateRow
            //
            this.btnDeleateRow.Anchor = AnchorStyles.Bottom;
            this.btnDeleateRow.BackColor = SystemColors.Control;
            this.btnDeleateRow.Location = new Point(193, 498);
            this.btnDeleateRow.Name = "btnDeleateRow";
            this.btnDeleateRow.Size = new Size(99, 38);
            this.btnDeleateRow.TabIndex = 6;
            this.btnDeleateRow.Text = "削除する";
            this.btnDeleateRow.UseVisualStyleBackColor = false;
            this.btnDeleateRow.Click += new EventHandler(this.btnDeleateRow_Click_1);
            //
            // btnNotDeleateRow
            //
            this.btnNotDeleateRow.Anchor = AnchorStyles.Bottom;
            this.btnNotDeleateRow.BackColor = SystemColors.Control;
            this.btnNotDeleateRow.Location = new Point(370, 498);
            this.btnNotDeleateRow.Name = "btnNotDeleateRow";
            this.btnNotDeleateRow.Size = new Size(99, 38);
            this.btnNotDeleateRow.TabIndex = 7;
            this.btnNotDeleateRow.Text = "削除しない";
            this.btnNotDeleateRow.UseVisualStyleBackColor = false;
            this.btnNotDeleateRow.Click += new EventHandler(this.btnNotDeleateRow_Click_1);
            //
            // Label1
            //
            this.Label1.Anchor = AnchorStyles.Bottom;
            this.Label1.AutoSize = true;
            this.Label1.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.Label1.ForeColor = Color.Red;
            this.Label1.Location = new Point(134, 473);
            this.Label1.Name = "Label1";
            this.Label1.Size = new Size(394, 16);
            this.Label1.TabIndex = 8;
            this.Label1.Text = "＊赤枠で囲まれた読み取りデータを削除してもよろしいですか?";
            //
            // Label2
            //
            this.Label2.Anchor = AnchorStyles.Top;
            this.Label2.AutoSize = true;
            this.Label2.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.Label2.ForeColor = Color.Red;
            this.Label2.Location = new Point(146, 42);
            this.Label2.Name = "Label2";
            this.Label2.Size = new Size(371, 16);
            this.Label2.TabIndex = 9;
            this.Label2.Text = "番号欄が空欄の読み取りデータに枠線が引かれています。";
            //
            // FormCheckNumberEmptyForTrim
            //
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = Color.White;
            this.ClientSize = new Size(663, 548);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.btnNotDeleateRow);
            this.Controls.Add(this.btnDeleateRow);
            this.Controls.Add(this.Panel1);
            this.Controls.Add(this.btnChangeSide);
            this.Controls.Add(this.btnFullScale);
            this.Controls.Add(this.btnShowAll);
            this.Controls.Add(this.btnClose);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormCheckNumberEmptyForTrim";
            this.Text = "番号欄が空欄の読み取りデータを確認";
            this.Load += new EventHandler(this.FormShowCheckNumberEmpty_Load);
            this.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbxScanetSheet)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion======================================
    }
}
