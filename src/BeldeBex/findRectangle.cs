/*
 * Finds boxes on a scanned sheet image and turns them into anchor points. The constructor decodes
 * the image, resizes it to a given size and rotates it with RotateAndResize. It then blanks the
 * red ink found by getRedPoint and stores the bounding rectangles of the remaining dark contours
 * in mem_RectArray, largest area first. The hit-test methods pick the smallest stored rectangle
 * around a point, or build a rectangle from a stored corner. getAnserArea and
 * getAnserArea_targetRange re-read the image, look for red marks in two hue bands inside each
 * stored rectangle and map each hit to a corner point through RectToPoint, so every mask, point
 * list and rectangle must share one size and angle.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeldeBex
{
    /// <summary>
    /// The rectangle list is built once in the constructor; the query methods only read it, and the
    /// two anchor methods also reuse the stored width and height for their own resize.
    /// </summary>
    class findRectangle
    {
        // 読み込んだ画像のサイズ
        private double mem_ImageWidth;
        /// <summary>
        /// The anchor methods resize to this stored size so that their masks have the same size as
        /// the image the rectangles were found in.
        /// </summary>
        private double mem_ImageHeight;

        // 認識対象の、最低面積s
        private const int con_rectArea = 1300;

        // 赤文字IN Range用
        #region 赤文字IN用
        public const int H_MAX = 180;
        /// <summary>
        /// OpenCV stores 8-bit hue as 0–179 and red sits at both ends of that circle, so red is
        /// matched with two bands: H_MIN..H_MAX (148–180) here and H_MIN2..H_MAX2 (0–10) below;
        /// InRange bounds are inclusive.
        /// </summary>
        public const int H_MIN = 148;
        #endregion

        // 赤文字OUT Range用
        #region 赤文字OUTT用
        public const int H_MAX2 = 10;
        /// <summary>
        /// Lower red band; H_MAX2 (10) is also reused by getTargetRect as the size a returned
        /// rectangle must exceed in width and height.
        /// </summary>
        public const int H_MIN2 = 0;
        #endregion

        public const int S_MAX = 255;
        /// <summary>
        /// Saturation floor shared by both bands; it drops grey and near-white pixels, whose hue
        /// carries no colour.
        /// </summary>
        public const int S_MIN = 30;

        public const int V_MAX = 255;
        /// <summary>
        /// Brightness floor shared by both bands; only fairly bright coloured pixels pass, so dark
        /// strokes are not taken as red even when their hue falls in a band.
        /// </summary>
        public const int V_MIN = 180;


        // Rectの配列
        public OpenCvSharp.Rect[] mem_RectArray { get; set; }

        /// <summary>
        /// 座標配列取得
        /// </summary>
        public findRectangle(string imageFilePath,double imageWidth,double imageHeight, double angle)
        {
            // サイズをメンバ変数に代入
            this.mem_ImageWidth = imageWidth;
            // createRectArray gets the same sizes as arguments; the stored fields are read later
            // by the anchor methods.
            this.mem_ImageHeight = imageHeight;

            // 座標配列生成
            this.mem_RectArray = createRectArray(imageFilePath,imageWidth,imageHeight, angle);
        }

        #region create Array

        /// <summary>
        /// Pipeline: grayscale decode, resize, inverted threshold, rotate, blank the red pixels,
        /// then bound every contour. Boxes under con_rectArea are dropped, for example 40×33 = 1320
        /// stays and 36×36 = 1296 goes. The result may be empty.
        /// </summary>
        private Rect[] createRectArray(string imageFilePath, double imageWidth, double imageHeight, double angle)
        {
            // ファイルを開く
            Byte[] ImageData = System.IO.File.ReadAllBytes(imageFilePath);

            //グレースケールで読み込み
            Mat image = Cv2.ImDecode(ImageData, ImreadModes.Grayscale);
            // Receives the resized grayscale image; the decoded Mat itself is left unchanged.
            Mat imageRevert = new Mat();

            // 赤い点を先取りしてくる
            List<Point> redPoints = getRedPoint(imageFilePath, imageWidth, imageHeight, angle);

            //リサイズ
            Cv2.Resize(image, imageRevert, new Size(imageWidth, imageHeight));

            // The clone only gives Threshold a destination of matching size and type; its pixels
            // are overwritten.
            Mat CopyImage = imageRevert.Clone();

            // With BinaryInv, pixels above 240 (near-white paper) become 0 and all others 255, so
            // ink and ruled lines become white foreground for the contour search.
            Cv2.Threshold(imageRevert, CopyImage, 240, 255, ThresholdTypes.BinaryInv);

            Mat cropImage;
            // Rotated with the same angle and base size as the red masks in getRedPoint, so the
            // red point coordinates index the same pixels here.
            RotateAndResize(CopyImage, out cropImage, angle);

            foreach (Point tmpPoint in redPoints)
            {
                // Set takes row then column, hence Y before X. Zeroing each red pixel removes red
                // marks from the foreground so they neither form boxes of their own nor join box
                // outlines.
                cropImage.Set<byte>(tmpPoint.Y, tmpPoint.X, 0);
            }


            OpenCvSharp.Point[][] contours;
            // Runs on a clone so cropImage itself is not touched by the contour search. List mode
            // returns every contour, inner and outer, so a box drawn inside another box yields its
            // own rectangle, and a thick outline can yield both its outer and inner edge.
            contours = cropImage.Clone().FindContoursAsArray(RetrievalModes.List, ContourApproximationModes.ApproxSimple);

            // BoundingRect gives the upright box around each contour in the rotated image's pixel
            // coordinates.
            var rects = contours.Select(p => Cv2.BoundingRect(p)).ToArray();

            // Sorting by area descending lets the skip rule in getAnserArea meet the largest boxes
            // first.
            Rect[] selectR = rects.AsEnumerable().Where(r => r.Width * r.Height >= con_rectArea).OrderByDescending(r => r.Width * r.Height).ToArray();

            return selectR;
        }

        /// <summary>
        /// Collects the coordinates of red pixels in the rotated image. Both hue bands are masked
        /// from the colour image and rotated like the grayscale image, then peeled one contour
        /// layer per pass. Each of seven passes lists every boundary pixel and clears it, so about
        /// seven pixels in from each edge are covered, and a thicker red area keeps an unlisted
        /// core. Points may repeat, which only means the same pixel is zeroed twice later.
        /// </summary>
        private List<Point> getRedPoint(string imageFilePath, double imageWidth, double imageHeight, double angle)
        {
            // Shared by both band loops; createRectArray only zeroes each point, so order does not
            // matter.
            List<Point> pointList = new List<Point>();

            // ファイルを開く
            Byte[] ImageData = System.IO.File.ReadAllBytes(imageFilePath);

            //カラーモードはRGB
            Mat image = Cv2.ImDecode(ImageData, ImreadModes.Color);
            // The file is read again in colour; the resize below uses the same size as
            // createRectArray so that the masks line up.
            Mat imageRevert = new Mat();
            Mat hsvMat = new Mat();
            Mat inRangeMat = new Mat();
            //HSVの下限値
            Scalar HSVmin = new Scalar(H_MIN, S_MIN, V_MIN);
            //HSVの上限値
            Scalar HSVmax = new Scalar(H_MAX, S_MAX, V_MAX);

            // Bounds for the lower red band, hue 0–10, with the same saturation and brightness
            // limits as the upper band.
            Scalar HSVmin2 = new Scalar(H_MIN2, S_MIN, V_MIN);
            Scalar HSVmax2 = new Scalar(H_MAX2, S_MAX, V_MAX);

            // Same target size as createRectArray, so after rotation both images have the same
            // dimensions.
            Cv2.Resize(image, imageRevert, new Size(imageWidth, imageHeight));

            //rgb > hsvに変換
            Cv2.CvtColor(imageRevert, hsvMat, ColorConversionCodes.BGR2HSV);
            //赤色のみ抜き取り
            Cv2.InRange(hsvMat, HSVmin, HSVmax, inRangeMat);

            Mat inRangeMat2 = new Mat();
            // InRange writes 255 where all three channels fall inside the bounds and 0 elsewhere.
            Cv2.InRange(hsvMat, HSVmin2, HSVmax2, inRangeMat2);

            Mat cropImage;
            // Each mask is rotated separately with the same angle so its pixels land where they
            // sit in createRectArray's rotated image.
            RotateAndResize(inRangeMat, out cropImage, angle);

            Mat cropImage2;
            RotateAndResize(inRangeMat2, out cropImage2, angle);


            // Contours are recomputed on a fresh clone each pass because the previous pass changed
            // cropImage.
            for (int i = 0; i < 7; i++)
            {
                OpenCvSharp.Point[][] contours;
                // ApproxNone keeps every boundary pixel; ApproxSimple would leave gaps along
                // straight runs, and those pixels would be neither listed nor cleared.
                contours = cropImage.Clone().FindContoursAsArray(RetrievalModes.List, ContourApproximationModes.ApproxNone);
                for (int j = 0; j < contours.Count(); j++)
                {
                    for (int k = 0; k < contours[j].Count(); k++)
                    {
                        pointList.Add(contours[j][k]);

                        // Clearing the boundary lets the next pass find the next layer inward;
                        // once the mask is empty no contours are found and the pass adds nothing.
                        cropImage.Set<byte>(contours[j][k].Y, contours[j][k].X, 0);
                    }
                }
            }

            // Same seven-pass peeling for the lower hue band mask.
            for (int i = 0; i < 7; i++)
            {
                OpenCvSharp.Point[][] contours;
                contours = cropImage2.Clone().FindContoursAsArray(RetrievalModes.List, ContourApproximationModes.ApproxNone);
                for (int j = 0; j < contours.Count(); j++)
                {
                    for (int k = 0; k < contours[j].Count(); k++)
                    {
                        pointList.Add(contours[j][k]);

                        cropImage2.Set<byte>(contours[j][k].Y, contours[j][k].X, 0);
                    }
                }
            }

            return pointList;

        }

        /// <summary>
        /// タッチしたRECTを返す
        /// </summary>
        public System.Windows.Rect getTargetRect(int x, int y)
        {

            // The default Rect lies at 0,0 with zero width and height; that is the result when no
            // stored rectangle qualifies.
            System.Windows.Rect retValue = new System.Windows.Rect();

            // Edges are inclusive, so a point on a border counts as inside. Sorting by area
            // ascending puts the innermost hit first, so a cell inside a table frame wins over the
            // frame.
            Rect[] selectR = this.mem_RectArray.AsEnumerable()
                            .Where(r => r.X <= x
                                     && r.X + r.Width >= x
                                     && r.Y <= y
                                     && r.Y + r.Height >= y
                                     && r.Height > H_MAX2
                                     && r.Width > H_MAX2)
                            .OrderBy(r => r.Width * r.Height)
                            .ToArray();

            if (selectR.Length != 0)
            {
                // OrderBy is stable, so among equal areas the earlier entry of mem_RectArray wins.
                Rect thisR = selectR.First();

                retValue.X = thisR.X;

                retValue.Y = thisR.Y;

                retValue.Width = thisR.Width;

                retValue.Height = thisR.Height;
            }


            return retValue;
        }

        /// <summary>
        /// タッチしたRECTを返す
        /// </summary>
        public System.Windows.Rect getTargetCreateRect(int x, int y,List<createRectangle> createRectangles,bool singleClick=false)
        {
            // Here (-1, -1, 0, 0) marks no hit, unlike the zero rect from getTargetRect.
            System.Windows.Rect retValue = new System.Windows.Rect(-1, -1, 0,0);
            if (createRectangles.Count > 0)
            {
                // Hit-tests the drawn rectangles by their Canvas left and top, truncated to int,
                // plus their size, with inclusive edges. Sorting by width and then height picks
                // the narrowest box first rather than the smallest area.
                createRectangle[] selectR = createRectangles.AsEnumerable()
                                .Where(r => (int)System.Windows.Controls.Canvas.GetLeft(r.tmpRect) <= x
                                         && (int)System.Windows.Controls.Canvas.GetLeft(r.tmpRect) + r.tmpRect.Width >= x
                                         && (int)System.Windows.Controls.Canvas.GetTop(r.tmpRect) <= y
                                         && (int)System.Windows.Controls.Canvas.GetTop(r.tmpRect) + r.tmpRect.Height >= y)
                                .OrderBy(r => r.tmpRect.Width)
                                .ThenBy(r => r.tmpRect.Height)
                                .ToArray();
                if (selectR.Length != 0)
                {
                    // The index is found by reference to the Rectangle shape and the loop does not
                    // stop early, so if one shape appeared twice the later index would be stored.
                    if (singleClick == true)
                    {
                        for(int i = 0; i < createRectangles.Count; i++)
                        {
                            if (createRectangles[i].tmpRect == selectR.First().tmpRect)
                            {
                                FreeFormat.auto_selectedIndex = i;
                            }
                        }
                    }

                    createRectangle thisR = selectR.First();


                    // Left and top are truncated the same way as in the hit test, so the returned
                    // box matches the area that was tested.
                    retValue.X = (int)System.Windows.Controls.Canvas.GetLeft(thisR.tmpRect);

                    retValue.Y = (int)System.Windows.Controls.Canvas.GetTop(thisR.tmpRect);

                    retValue.Width = thisR.tmpRect.Width;

                    retValue.Height = thisR.tmpRect.Height;
                }
            }

            return retValue;
        }





        /// <summary>
        /// タッチしたRECTを返す_Rx
        /// </summary>
        public System.Windows.Rect getTargetRect_Rx(double thisPosX,double thisPosY,double startTopX,double startTopY)
        {
            // Zero rect means no hit, as in getTargetRect.
            System.Windows.Rect retValue = new System.Windows.Rect();

            // Snaps a drag's end point to a stored rectangle. The point must lie inside it and
            // within 30 px (exclusive) of its bottom-right corner on both axes; the narrowest,
            // then the shortest, wins.
            Rect[] selectR = this.mem_RectArray.AsEnumerable()
                            .Where(r => r.X <= thisPosX
                                     && r.Y <= thisPosY
                                     && r.X + r.Width >= thisPosX
                                     && r.Y + r.Height >= thisPosY
                                    && Math.Abs((r.X + r.Width) - thisPosX) < 30 
                                    && Math.Abs((r.Y + r.Height) - thisPosY) < 30)
                            .OrderBy(r => r.Width)
                            .ThenBy(r => r.Height)
                            .ToArray();

            if (selectR.Length != 0)
            {
                Rect thisR = selectR.First();

                retValue.X = startTopX;

                retValue.Y = startTopY;

                // The result spans from the given start to the snapped corner; Math.Abs keeps the
                // size positive, while X and Y stay at the start. Example: start (100, 50) and hit
                // rect X 90, W 60, Y 40, H 30 give width |150−100| = 50 and height |70−50| = 20.
                retValue.Width = Math.Abs((thisR.X + thisR.Width) - startTopX);

                retValue.Height = Math.Abs((thisR.Y + thisR.Height) - startTopY);

            }

            return retValue;
        }

        /// <summary>
        /// タッチしたRECTを返す_Lx
        /// </summary>
        public System.Windows.Rect getTargetRect_Lx(double thisPosX, double thisPosY, double startBottomX, double startBottomY )
        {
            System.Windows.Rect retValue = new System.Windows.Rect();

            // Mirror of getTargetRect_Rx: the point must lie inside a stored rectangle and within
            // 30 px of its top-left corner on both axes.
            Rect[] selectR = this.mem_RectArray.AsEnumerable()
                            .Where(r => r.X <= thisPosX
                                     && r.Y <= thisPosY
                                     && r.X + r.Width >= thisPosX
                                     && r.Y + r.Height >= thisPosY
                                    &&Math.Abs(r.X - thisPosX) <30
                                    && Math.Abs(r.Y - thisPosY) <30)
                            .OrderBy(r => r.Width)
                            .ThenBy(r => r.Height)
                            .ToArray();

            if (selectR.Length != 0)
            {
                Rect thisR = selectR.First();

                retValue.X = thisR.X;

                retValue.Y = thisR.Y;

                // The result starts at the snapped top-left corner and reaches the given bottom
                // point. Example: hit rect at (40, 60) with bottom point (200, 150) gives width
                // 160 and height 90.
                retValue.Width = Math.Abs(startBottomX - (thisR.X));

                retValue.Height = Math.Abs(startBottomY - (thisR.Y));

            }

            return retValue;
        }







        #endregion



        /// <summary>
        /// アンカーポイント認識
        /// </summary>
        public List<System.Windows.Point> getAnserArea(string imageFilePath,  double angle, double sheetPage_Angle,double scale)
        {
            // For each stored rectangle that is not skipped as too large, looks for a red mark
            // inside it and adds one anchor point. Rectangles without a usable mark add nothing,
            // so the list can be shorter than mem_RectArray.
            Mat hsvMat = new Mat();

            Mat inRangeMat = new Mat();
            Mat inRangeMat2 = new Mat();

            Mat clopedImg = new Mat();
            Mat clopedImg2 = new Mat();

            // Points are added in mem_RectArray order, largest box first.
            List<System.Windows.Point> anserArea_Rect_Points = new List<System.Windows.Point>();

            #region ファイル読込-HSV-IN/OUT/TRIM

            // ファイルを開く
            Byte[] ImageData = System.IO.File.ReadAllBytes(imageFilePath);

            //カラーモードはRGB
            Mat image = Cv2.ImDecode(ImageData, ImreadModes.Color);
            Mat imageRevert = new Mat();
            //HSVの下限値
            Scalar HSVmin = new Scalar(H_MIN, S_MIN, V_MIN);
            //HSVの上限値
            Scalar HSVmax = new Scalar(H_MAX, S_MAX, V_MAX);

            Scalar HSVmin2 = new Scalar(H_MIN2, S_MIN, V_MIN);
            Scalar HSVmax2 = new Scalar(H_MAX2, S_MAX, V_MAX);

            // The stored size is used so that these masks match the constructor's image; the
            // stored rectangles are valid crops only when angle gives the same rotated size as in
            // the constructor.
            Cv2.Resize(image, imageRevert, new Size(mem_ImageWidth, mem_ImageHeight));

            //rgb > hsvに変換
            Cv2.CvtColor(imageRevert, hsvMat, ColorConversionCodes.BGR2HSV);
            //赤色のみ抜き取り
            Cv2.InRange(hsvMat, HSVmin, HSVmax, inRangeMat);
            Cv2.InRange(hsvMat, HSVmin2, HSVmax2, inRangeMat2);



            Mat CROPCOPYIMAGE;
            RotateAndResize(inRangeMat, out CROPCOPYIMAGE, angle);

            Mat CROPCOPYIMAGE2;
            RotateAndResize(inRangeMat2, out CROPCOPYIMAGE2, angle);

            #endregion

            // Counts the skipped rectangles; once it passes 1, the 60 % clause no longer applies.
            int j = 0;
            foreach (OpenCvSharp.Rect tmpRect in mem_RectArray)
            {
                // && binds tighter than ||, so a rectangle is skipped if (j ≤ 1 and it exceeds 60
                // % of the image in both sides) or if it exceeds scale times the image in both.
                // Example: in a 1000×800 image with scale 0.8, a 700×500 box beats 600×480 and is
                // skipped only while j ≤ 1; an 850×700 box is always skipped.
                if (j <= 1 && (CROPCOPYIMAGE.Height * 0.6) < tmpRect.Height && (CROPCOPYIMAGE.Width * 0.6) < tmpRect.Width || CROPCOPYIMAGE.Height * scale < tmpRect.Height && CROPCOPYIMAGE.Width * scale < tmpRect.Width)
                {
                    j++;
                }
                else
                {
                    #region 赤文字黒文字10％トリム-画像生成

                    // Crops the rectangle's area from both masks; the cloned copies keep the
                    // contour search below off the full masks.
                    clopedImg = CROPCOPYIMAGE.Clone(new Rect(tmpRect.X, tmpRect.Y, tmpRect.Width, tmpRect.Height));

                    clopedImg2 = CROPCOPYIMAGE2.Clone(new Rect(tmpRect.X, tmpRect.Y, tmpRect.Width, tmpRect.Height));

                    #endregion

                    #region 赤文字黒文字10％トリム-アンカーポイント算出

                    OpenCvSharp.Point[][] contours_find;
                    contours_find = clopedImg.Clone().FindContoursAsArray(RetrievalModes.List, ContourApproximationModes.ApproxSimple);

                    // Contours of three or fewer points, such as lone pixels or short lines, are
                    // dropped as noise.
                    contours_find = contours_find.AsEnumerable().Where(r => r.Count() > 3).ToArray();

                    OpenCvSharp.Point[][] contours_find2;
                    contours_find2 = clopedImg2.Clone().FindContoursAsArray(RetrievalModes.List, ContourApproximationModes.ApproxSimple);

                    contours_find2 = contours_find2.AsEnumerable().Where(r => r.Count() > 3).ToArray();

                    // Reading order comes from the application settings by orientation: 0 and 180
                    // use the portrait order; 90, 270 and -90 the landscape order. Any other angle
                    // throws ArgumentException, even if the rectangle holds no mark.
                    settingAreaOrder tmpAreaOrder;
                    if (sheetPage_Angle == 0 || sheetPage_Angle == 180)
                    {
                        tmpAreaOrder = (settingAreaOrder)BeldeBex.Properties.Settings.Default.AreaOrder_Portrait;
                    }
                    else if (sheetPage_Angle == 90 || sheetPage_Angle == 270 || sheetPage_Angle == -90)
                    {
                        tmpAreaOrder = (settingAreaOrder)BeldeBex.Properties.Settings.Default.AreaOrder_LandScape;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }


                    // Anchors are inset 5 px from the chosen corner so they fall inside the box.
                    int areaMargin = 5;

                    // The upper hue band is checked first; the lower band is used only when the
                    // upper one has no usable contour.
                    if (contours_find.Count() > 0 && contours_find.First().Count() > 0)
                    {
                        // The contour point is relative to the crop, so the crop origin is added
                        // back; getTargetRect then picks the smallest stored box around that
                        // point, which may be a box nested inside tmpRect.
                        System.Windows.Rect thisRect = getTargetRect(Convert.ToInt32(tmpRect.X + contours_find.First().First().X), Convert.ToInt32(tmpRect.Y + contours_find.First().First().Y));

                        // If getTargetRect finds nothing it returns the zero rect, and the anchor
                        // becomes a corner of that rect, e.g. (5, 5) for angle 0 with a horizontal
                        // order.
                        anserArea_Rect_Points.Add(RectToPoint(thisRect, (long)sheetPage_Angle, areaMargin, tmpAreaOrder));
                    }
                    else if (contours_find2.Count() > 0 && contours_find2.First().Count() > 0)
                    {
                        System.Windows.Rect thisRect = getTargetRect(Convert.ToInt32(tmpRect.X + contours_find2.First().First().X), Convert.ToInt32(tmpRect.Y + contours_find2.First().First().Y));

                        anserArea_Rect_Points.Add(RectToPoint(thisRect, (long)sheetPage_Angle, areaMargin, tmpAreaOrder));
                    }

                    #endregion
                }
            }

            return anserArea_Rect_Points;
        }

        /// <summary>
        /// Runs the same steps as getAnserArea over every stored rectangle, with the same skip
        /// rule, hue bands, orientation check and corner choice, and returns one anchor point per
        /// rectangle that holds a usable mark.
        /// </summary>
        public List<System.Windows.Point> getAnserArea_targetRange(string imageFilePath, double angle, double sheetPage_Angle, System.Windows.Rect createRect, double scale)
        {
            Mat hsvMat = new Mat();

            Mat inRangeMat = new Mat();
            Mat inRangeMat2 = new Mat();

            Mat clopedImg = new Mat();
            Mat clopedImg2 = new Mat();

            List<System.Windows.Point> anserArea_Rect_Points = new List<System.Windows.Point>();

            #region ファイル読込-HSV-IN/OUT/TRIM

            // ファイルを開く
            Byte[] ImageData = System.IO.File.ReadAllBytes(imageFilePath);

            //カラーモードはRGB
            Mat image = Cv2.ImDecode(ImageData, ImreadModes.Color);
            Mat imageRevert = new Mat();
            //HSVの下限値
            Scalar HSVmin = new Scalar(H_MIN, S_MIN, V_MIN);
            //HSVの上限値
            Scalar HSVmax = new Scalar(H_MAX, S_MAX, V_MAX);

            Scalar HSVmin2 = new Scalar(H_MIN2, S_MIN, V_MIN);
            Scalar HSVmax2 = new Scalar(H_MAX2, S_MAX, V_MAX);

            Cv2.Resize(image, imageRevert, new Size(mem_ImageWidth, mem_ImageHeight));

            //rgb > hsvに変換
            Cv2.CvtColor(imageRevert, hsvMat, ColorConversionCodes.BGR2HSV);
            //赤色のみ抜き取り
            Cv2.InRange(hsvMat, HSVmin, HSVmax, inRangeMat);
            Cv2.InRange(hsvMat, HSVmin2, HSVmax2, inRangeMat2);



            Mat CROPCOPYIMAGE;
            RotateAndResize(inRangeMat, out CROPCOPYIMAGE, angle);

            Mat CROPCOPYIMAGE2;
            RotateAndResize(inRangeMat2, out CROPCOPYIMAGE2, angle);

            #endregion

            int j = 0;
            foreach (OpenCvSharp.Rect tmpRect in mem_RectArray)
            {
                // Same skip rule as getAnserArea: beyond 60 % of the image in both sides only
                // while j ≤ 1, beyond scale times the image always.
                if (j <= 1 && (CROPCOPYIMAGE.Height * 0.6) < tmpRect.Height && (CROPCOPYIMAGE.Width * 0.6) < tmpRect.Width || CROPCOPYIMAGE.Height * scale < tmpRect.Height && CROPCOPYIMAGE.Width * scale < tmpRect.Width)
                {
                    j++;
                }
                else
                {
                    #region 赤文字黒文字10％トリム-画像生成

                    clopedImg = CROPCOPYIMAGE.Clone(new Rect(tmpRect.X, tmpRect.Y, tmpRect.Width, tmpRect.Height));

                    clopedImg2 = CROPCOPYIMAGE2.Clone(new Rect(tmpRect.X, tmpRect.Y, tmpRect.Width, tmpRect.Height));

                    #endregion

                    #region 赤文字黒文字10％トリム-アンカーポイント算出

                    OpenCvSharp.Point[][] contours_find;
                    contours_find = clopedImg.Clone().FindContoursAsArray(RetrievalModes.List, ContourApproximationModes.ApproxSimple);

                    contours_find = contours_find.AsEnumerable().Where(r => r.Count() > 3).ToArray();

                    OpenCvSharp.Point[][] contours_find2;
                    contours_find2 = clopedImg2.Clone().FindContoursAsArray(RetrievalModes.List, ContourApproximationModes.ApproxSimple);

                    contours_find2 = contours_find2.AsEnumerable().Where(r => r.Count() > 3).ToArray();

                    settingAreaOrder tmpAreaOrder;
                    if (sheetPage_Angle == 0 || sheetPage_Angle == 180)
                    {
                        tmpAreaOrder = (settingAreaOrder)BeldeBex.Properties.Settings.Default.AreaOrder_Portrait;
                    }
                    else if (sheetPage_Angle == 90 || sheetPage_Angle == 270 || sheetPage_Angle == -90)
                    {
                        tmpAreaOrder = (settingAreaOrder)BeldeBex.Properties.Settings.Default.AreaOrder_LandScape;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }


                    int areaMargin = 5;

                    if (contours_find.Count() > 0 && contours_find.First().Count() > 0)
                    {
                        // The crop-relative point is moved back to full-image coordinates before
                        // the hit test.
                        System.Windows.Rect thisRect = getTargetRect(Convert.ToInt32(tmpRect.X + contours_find.First().First().X), Convert.ToInt32(tmpRect.Y + contours_find.First().First().Y));

                        anserArea_Rect_Points.Add(RectToPoint(thisRect, (long)sheetPage_Angle, areaMargin, tmpAreaOrder));
                    }
                    else if (contours_find2.Count() > 0 && contours_find2.First().Count() > 0)
                    {
                        System.Windows.Rect thisRect = getTargetRect(Convert.ToInt32(tmpRect.X + contours_find2.First().First().X), Convert.ToInt32(tmpRect.Y + contours_find2.First().First().Y));

                        anserArea_Rect_Points.Add(RectToPoint(thisRect, (long)sheetPage_Angle, areaMargin, tmpAreaOrder));
                    }

                    #endregion
                }
            }

            return anserArea_Rect_Points;
        }


        /// <summary>
        /// RotationMatrixを使用して回転と拡張を行う
        /// </summary>
        public static void RotateAndResize(Mat src, out Mat dest, double angle)
        {
            // dest is always a new Mat, and src is only read.
            dest = new Mat();

            // angleをラジアンに変換
            double radian = (angle / 180.0) * Math.PI;

            // 回転後の画像サイズを計算
            int width = (int)Math.Round(src.Height * Math.Abs(Math.Sin(radian)) + src.Width * Math.Abs(Math.Cos(radian)));
            // Output size is the bounding box of the rotated source. Example: an 800×600 source at
            // 90° gives width 600 and height 800; at 45° both become round(1400 × 0.7071) = 990.
            int height = (int)Math.Round(src.Height * Math.Abs(Math.Cos(radian)) + src.Width * Math.Abs(Math.Sin(radian)));

            // アフィン変換
            Point2f center = new Point2f((float)(src.Cols / 2), (float)(src.Rows / 2));
            // The centre uses integer division before the float cast, so 801 columns give 400.
            // Scale 1 keeps pixel size, and OpenCV turns positive angles counter-clockwise.
            Mat trans = Cv2.GetRotationMatrix2D(center, angle, 1);
            double[,] matrix = new double[2, 3];
            matrix[0, 0] = trans.At<double>(0, 0);
            matrix[0, 1] = trans.At<double>(0, 1);
            // The centre-based translation from GetRotationMatrix2D is shifted by half the growth
            // in width and height, so the rotated image stays centred in the output. Callers rely
            // on this exact placement because every mask and point set goes through the same call.
            matrix[0, 2] = trans.At<double>(0, 2) + (width - src.Cols) / 2.0;
            matrix[1, 0] = trans.At<double>(1, 0);
            matrix[1, 1] = trans.At<double>(1, 1);
            matrix[1, 2] = trans.At<double>(1, 2) + (height - src.Rows) / 2.0;
            InputArray mat = InputArray.Create(matrix);
            // WarpAffine fills the area outside the rotated source with zero, which counts as
            // background in every mask here; at angles other than multiples of 90, interpolated
            // edge pixels can hold in-between values and still count as foreground.
            Cv2.WarpAffine(src, dest, mat, new Size(width, height));
        }


        /// <summary>
        /// Builds a Rect from the shape's Canvas left and top plus its size and passes it to the
        /// Rect overload.
        /// </summary>
        public static System.Windows.Point RectToPoint(System.Windows.Shapes.Rectangle tmpRect, long sheetPage_Angle, int iMargin,settingAreaOrder areaOrder)
        {
            // 判定する座標
            System.Windows.Rect rect = new System.Windows.Rect(System.Windows.Controls.Canvas.GetLeft(tmpRect), System.Windows.Controls.Canvas.GetTop(tmpRect), tmpRect.Width, tmpRect.Height);

            return RectToPoint(rect, sheetPage_Angle, iMargin, areaOrder);

        }


        /// <summary>
        /// Picks the anchor corner from page angle and reading order, inset by iMargin toward the
        /// inside. For each listed angle, the three orders other than VerticalRightToLeft share one
        /// corner. Angles other than 0, 90, 180, 270 and -90 get the top-left corner, and an
        /// areaOrder outside the four cases throws ArgumentException.
        /// </summary>
        public static System.Windows.Point RectToPoint(System.Windows.Rect tmpRect, long sheetPage_Angle, int iMargin, settingAreaOrder areaOrder)
        {
            // 横書き
            if (sheetPage_Angle == 90)
            {
                // Example at 90 with rect (10, 20, 100, 40) and margin 5: (15, 55) for the shared
                // orders, (15, 25) for VerticalRightToLeft.
                switch (areaOrder)
                {
                    case settingAreaOrder.HorizontalLeftToRight:
                    case settingAreaOrder.HorizontalRightToLeft:
                    case settingAreaOrder.VerticalLeftToRight:
                        //左下
                        return new System.Windows.Point(tmpRect.X + iMargin, tmpRect.Y + tmpRect.Height - iMargin);
                    case settingAreaOrder.VerticalRightToLeft:
                        //左上
                        return new System.Windows.Point(tmpRect.X + iMargin, tmpRect.Y + iMargin);
                    default:
                        throw new ArgumentException();
                }
            }
            else if (sheetPage_Angle == 270 || sheetPage_Angle == -90)
            {
                // Example at 270 with rect (10, 20, 100, 40) and margin 5: (105, 25) for the
                // shared orders, (105, 55) for VerticalRightToLeft.
                switch (areaOrder)
                {
                    case settingAreaOrder.HorizontalLeftToRight:
                    case settingAreaOrder.HorizontalRightToLeft:
                    case settingAreaOrder.VerticalLeftToRight:
                        //右上
                        return new System.Windows.Point(tmpRect.X + tmpRect.Width - iMargin, tmpRect.Y + iMargin);
                    case settingAreaOrder.VerticalRightToLeft:
                        //右下
                        return new System.Windows.Point(tmpRect.X + tmpRect.Width - iMargin, tmpRect.Y + tmpRect.Height - iMargin);
                    default:
                        throw new ArgumentException();
                }
            }
            else if (sheetPage_Angle == 0)
            {
                switch (areaOrder)
                {
                    case settingAreaOrder.HorizontalLeftToRight:
                    case settingAreaOrder.HorizontalRightToLeft:
                    case settingAreaOrder.VerticalLeftToRight:
                        //左上
                        return new System.Windows.Point(tmpRect.X + iMargin, tmpRect.Y + iMargin);
                    // Example at 0 with rect (10, 20, 100, 40) and margin 5: 10 − 5 + 100 = 105,
                    // giving (105, 25).
                    case settingAreaOrder.VerticalRightToLeft:
                        //右上
                        return new System.Windows.Point(tmpRect.X - iMargin + tmpRect.Width, tmpRect.Y + iMargin);
                    default:
                        throw new ArgumentException();
                }
            }
            else if (sheetPage_Angle == 180)
            {
                // Example at 180 with rect (10, 20, 100, 40) and margin 5: (105, 55) for the
                // shared orders, (15, 55) for VerticalRightToLeft.
                switch (areaOrder)
                {
                    case settingAreaOrder.HorizontalLeftToRight:
                    case settingAreaOrder.HorizontalRightToLeft:
                    case settingAreaOrder.VerticalLeftToRight:
                        //右下
                        return new System.Windows.Point(tmpRect.X + tmpRect.Width - iMargin, tmpRect.Y + tmpRect.Height - iMargin);
                    case settingAreaOrder.VerticalRightToLeft:
                        //左下
                        return new System.Windows.Point(tmpRect.X + iMargin, tmpRect.Y + tmpRect.Height - iMargin);
                    default:
                        throw new ArgumentException();
                }
            }
            else
            {
                // Same point as angle 0 with a horizontal order; areaOrder is not checked here.
                return new System.Windows.Point(tmpRect.X + iMargin, tmpRect.Y + iMargin);
            }
        }
    }
}
