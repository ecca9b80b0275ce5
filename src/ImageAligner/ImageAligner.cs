/*
 * Aligns a portrait target image to a reference image by finding the line structure in each image,
 * after characters and border bands have been removed. The constructor works on a temporary
 * re-encoded copy of the reference. From it, it builds a downscaled SSIM baseline and records the
 * sorted corner points and bounding box of the line structure, then decides CanAlignImage.
 * InitializeTargetImage rewrites a target file to the reference's pixel size and resolution;
 * GetSimilarity and AlignImage throw unless the target already matches both. AlignImage either
 * warps the target so its four line corners land on the reference corners, or centers, scales and
 * re-centers it by bounding boxes. Native Mats and temporary files are released in finally blocks,
 * and Dispose releases the reference state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using OpenCvSharp;
using OpenCvSharp.Quality;
using Size = OpenCvSharp.Size;

namespace ImageAligner
{
    public class ImageAligner : IDisposable
    {
        /// <summary>
        /// Decoded from the re-encoded working copy, not from the caller's file; its Width and
        /// Height set the output size of every warp.
        /// </summary>
        private Mat referenceImage;
        /// <summary>
        /// Temporary copy of the reference, deleted in Dispose.
        /// </summary>
        private string workingReferenceImageFilepath;
        private float referenceImageHorizontalResolution;
        private float referenceImageVerticalResolution;

        /// <summary>
        /// Reference downscaled by SsimScale; qualitySSIM compares each target against it, so
        /// targets go through the same CreateSSIMImage step.
        /// </summary>
        private Mat ssimReferenceImage;
        private QualitySSIM qualitySSIM;
        private ImageAlignSetting imageAlignSetting;

        /// <summary>
        /// Four corners of the minimum-area rectangle around the reference's line pixels, ordered
        /// top-left, top-right, bottom-left, bottom-right by SortPoints.
        /// </summary>
        private Point2f[] referenceImagePoints;
        /// <summary>
        /// Union of all contour boxes in the reference line image; target boxes are scaled and
        /// shifted to match its size and center.
        /// </summary>
        private Rect referenceImageBoundingRect;

        /// <summary>
        /// Set at the end of the constructor by SetCanAlignImage; AlignImage throws while it is
        /// false.
        /// </summary>
        public bool CanAlignImage { get; private set; }

        public ImageAligner(string referenceImageFilepath)
        {
            // Resolution is read from the caller's file and stamped onto the working copy, so the
            // reference carries the same values that targets are later checked against.
            GetResolution(referenceImageFilepath, out referenceImageHorizontalResolution, out referenceImageVerticalResolution);
            imageAlignSetting = new ImageAlignSetting(referenceImageHorizontalResolution, referenceImageVerticalResolution);

            workingReferenceImageFilepath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(referenceImageFilepath));
            using (var tmpImage = Cv2.ImRead(referenceImageFilepath, ImreadModes.Color))
            {
                tmpImage.ImWrite(workingReferenceImageFilepath);
            }
            // The working copy keeps the source extension but is re-saved as JPEG, so later
            // comparisons use the reference pixels after JPEG encoding.
            SetResolutionAndOverwriteImage(workingReferenceImageFilepath, referenceImageHorizontalResolution, referenceImageVerticalResolution);

            referenceImage = Cv2.ImRead(workingReferenceImageFilepath, ImreadModes.Color);
            // Only images at least as tall as they are wide are accepted; a square image passes.
            if (referenceImage.Width > referenceImage.Height)
            {
                throw new ArgumentOutOfRangeException("横方向の画像は位置合わせできません。");
            }
            CreateSSIMImage(referenceImage, out ssimReferenceImage);
            qualitySSIM = QualitySSIM.Create(ssimReferenceImage);

            Mat tmpMat = null;
            try
            {
                // tmpMat is the inverted line image; only the derived points and rectangle are
                // kept, and the finally block releases it even if the contour search throws.
                CreateLineImage(referenceImage, out tmpMat);
                CreateRotateRectPoints(tmpMat, out referenceImagePoints);
                CreateBoundingRect(tmpMat, out referenceImageBoundingRect);
            }
            finally
            {
                if (tmpMat != null)
                {
                    tmpMat.Dispose();
                }
            }
            // Must run after the points and the rectangle are set, because it validates them.
            SetCanAlignImage();
        }

        /// <summary>
        /// Overwrites targetImageFilepath only when its resolution or pixel size differs from the
        /// reference; it is then resized to the reference size and saved as JPEG with the reference
        /// resolution. A different aspect ratio is stretched, not cropped. Pixels and resolution
        /// are read from a temporary copy, and the result is written back to the caller's path.
        /// </summary>
        public void InitializeTargetImage(string targetImageFilepath)
        {
            var tmpFilepath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(targetImageFilepath));

            try
            {
                File.Copy(targetImageFilepath, tmpFilepath, true);

                GetResolution(tmpFilepath, out float targetImageHorizontalResolution, out float targetImageVerticalResolution);

                using (var targetImage = Cv2.ImRead(tmpFilepath, ImreadModes.Color))
                {
                    // A resolution mismatch alone also triggers the rewrite; the resize is then
                    // same-size and uses Linear interpolation.
                    if (targetImageHorizontalResolution != referenceImageHorizontalResolution ||
                        targetImageVerticalResolution != referenceImageVerticalResolution ||
                        referenceImage.Width != targetImage.Width ||
                        referenceImage.Height != targetImage.Height)
                    {
                        using (var tmpImage = new Mat())
                        {
                            ResizeImage(targetImage, tmpImage, new Size(referenceImage.Width, referenceImage.Height));
                            Cv2.ImWrite(targetImageFilepath, tmpImage);
                        }
                        SetResolutionAndOverwriteImage(targetImageFilepath, referenceImageHorizontalResolution, referenceImageVerticalResolution);
                    }
                }
            }
            finally
            {
                // Cleanup errors are swallowed so that a failed delete does not replace the
                // method's result or its original exception.
                if (File.Exists(tmpFilepath))
                {
                    try
                    {
                        File.Delete(tmpFilepath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException unless the target already matches the reference in resolution
        /// and pixel size, which InitializeTargetImage can establish.
        /// </summary>
        public double GetSimilarity(string targetImageFilepath)
        {
            GetResolution(targetImageFilepath, out float targetImageHorizontalResolution, out float targetImageVerticalResolution);
            if (referenceImageHorizontalResolution != targetImageHorizontalResolution ||
                referenceImageVerticalResolution != targetImageVerticalResolution)
            {
                throw new ArgumentException("対象画像が基準画像と同じ解像度ではありません。");
            }

            using (var targetImage = Cv2.ImRead(targetImageFilepath, ImreadModes.Color))
            {
                if (referenceImage.Width != targetImage.Width ||
                    referenceImage.Height != targetImage.Height)
                {
                    throw new ArgumentException("対象画像が基準画像と同じサイズではありません。");
                }

                Mat targetSsimImage = null;
                try
                {
                    CreateSSIMImage(targetImage, out targetSsimImage);
                    var ssim = qualitySSIM.Compute(targetSsimImage);
                    // Adds the SSIM of the first three channels (B, G, R for a color read) and
                    // divides by 0.03, which is their mean times 100. Example: 0.9, 0.8 and 0.7
                    // give 2.4 / 0.03 = 80.
                    return (ssim[0] + ssim[1] + ssim[2]) / 0.03;
                }
                finally
                {
                    if (targetSsimImage != null)
                    {
                        targetSsimImage.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Writes an aligned copy of the target, at the reference's size and resolution, to
        /// alignedImageFilepath. Every intermediate Mat is declared up front so the finally block
        /// can release whichever ones were created before an exception.
        /// </summary>
        public void AlignImage(string targetImageFilepath, string alignedImageFilepath)
        {
            if (!CanAlignImage)
            {
                throw new InvalidOperationException("位置合わせ処理を実行できません。");
            }

            Mat targetOrgImage = null;
            Mat targetOrgRotRectImage = null;
            Mat targetTransOrgImage = null;
            Mat targetTransRotRectImage = null;
            Mat targetScaledOrgImage = null;
            Mat targetScaledRotRectImage = null;
            Mat targetAlignedOrgImage = null;
            var tmpFilepath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(targetImageFilepath));

            try
            {
                File.Copy(targetImageFilepath, tmpFilepath, true);

                GetResolution(tmpFilepath, out float targetImageHorizontalResolution, out float targetImageVerticalResolution);
                if (referenceImageHorizontalResolution != targetImageHorizontalResolution ||
                    referenceImageVerticalResolution != targetImageVerticalResolution)
                {
                    throw new ArgumentException("対象画像が基準画像と同じ解像度ではありません。");
                }

                // Pixels come from the temporary copy, so the caller's file is only read, never
                // written.
                targetOrgImage = Cv2.ImRead(tmpFilepath, ImreadModes.Color);
                if (referenceImage.Width != targetOrgImage.Width ||
                    referenceImage.Height != targetOrgImage.Height)
                {
                    throw new ArgumentException("対象画像が基準画像と同じサイズではありません。");
                }

                // The target goes through the same line pipeline and corner sorting as the
                // reference, so the corners correspond index by index.
                CreateLineImage(targetOrgImage, out targetOrgRotRectImage);
                CreateRotateRectPoints(targetOrgRotRectImage, out var targetRotRectPoints);

                if (referenceImagePoints == targetRotRectPoints)
                {
                    File.Copy(targetImageFilepath, alignedImageFilepath);
                    return;
                }

                // Maps the four target corners onto the reference corners. The homography is
                // applied only when CheckIfPerspectiveTransformNeeded accepts it; otherwise
                // alignment falls back to bounding boxes.
                using (var matrix = Cv2.GetPerspectiveTransform(targetRotRectPoints, referenceImagePoints))
                {
                    var isPerspectiveTransformNeeded = CheckIfPerspectiveTransformNeeded(matrix);
                    if (isPerspectiveTransformNeeded)
                    {
                        targetAlignedOrgImage = new Mat();
                        // Areas uncovered by the warp are filled white.
                        Cv2.WarpPerspective(targetOrgImage, targetAlignedOrgImage, matrix, new Size(referenceImage.Width, referenceImage.Height), InterpolationFlags.Linear, BorderTypes.Constant, Scalar.White);
                    }
                    else
                    {
                        // Fallback: shift the target so its line bounding box is centered on the
                        // reference box, then correct size, then center again, because scaling
                        // about the origin moves the center.
                        CreateBoundingRect(targetOrgRotRectImage, out var targetBoundingRect);

                        {
                            // Example: a reference box (100,200,1000,1400) has center (600,900),
                            // and a target box (90,210,1000,1400) has center (590,910), giving
                            // deltaX 10 and deltaY -10.
                            GetTranslationFactor(targetBoundingRect, out float deltaX, out float deltaY);

                            targetTransOrgImage = new Mat();
                            targetTransRotRectImage = new Mat();
                            using (Mat translateMatrix = Mat.Eye(2, 3, MatType.CV_32F))
                            {
                                translateMatrix.Set(0, 2, deltaX);
                                translateMatrix.Set(1, 2, deltaY);
                                Cv2.WarpAffine(targetOrgImage, targetTransOrgImage, translateMatrix, new Size(referenceImage.Width, referenceImage.Height), InterpolationFlags.Linear, BorderTypes.Constant, Scalar.White);
                                // The line image is moved with the same matrix so its box can be
                                // measured again after the shift. Its border is black to match the
                                // line image's background.
                                Cv2.WarpAffine(targetOrgRotRectImage, targetTransRotRectImage, translateMatrix, new Size(referenceImage.Width, referenceImage.Height), InterpolationFlags.Linear, BorderTypes.Constant, Scalar.Black);
                            }
                        }

                        var isScalingNeeded = false;

                        {
                            CreateBoundingRect(targetTransRotRectImage, out targetBoundingRect);

                            // Example: a reference width of 1000 and a target width of 980 give
                            // 1.0204, which lies inside the range and is applied.
                            GetScaleFactor(targetBoundingRect, out double scaleX, out double scaleY);
                            // Ratios outside ScaleMinThreshold–ScaleMaxThreshold are reset to 1,
                            // so only small size differences are corrected; a target width of 900
                            // gives 1.111 and that axis stays unscaled.
                            if (scaleX > imageAlignSetting.ScaleMaxThreshold || scaleX < imageAlignSetting.ScaleMinThreshold)
                            {
                                scaleX = 1;
                            }
                            if (scaleY > imageAlignSetting.ScaleMaxThreshold || scaleY < imageAlignSetting.ScaleMinThreshold)
                            {
                                scaleY = 1;
                            }
                            if (scaleX != 1d || scaleY != 1d)
                            {
                                targetScaledOrgImage = new Mat();
                                targetScaledRotRectImage = new Mat();
                                // A pure scale about the image origin; it also moves the content
                                // away from the center, which the later translation corrects.
                                using (var translateMatrix = new Mat(2, 3, MatType.CV_64F))
                                {
                                    translateMatrix.Set(0, 0, scaleX);
                                    translateMatrix.Set(0, 1, 0d);
                                    translateMatrix.Set(0, 2, 0d);
                                    translateMatrix.Set(1, 0, 0d);
                                    translateMatrix.Set(1, 1, scaleY);
                                    translateMatrix.Set(1, 2, 0d);
                                    Cv2.WarpAffine(targetTransOrgImage, targetScaledOrgImage, translateMatrix, new Size(referenceImage.Width, referenceImage.Height), InterpolationFlags.Linear, BorderTypes.Constant, Scalar.White);
                                    Cv2.WarpAffine(targetTransRotRectImage, targetScaledRotRectImage, translateMatrix, new Size(referenceImage.Width, referenceImage.Height), InterpolationFlags.Linear, BorderTypes.Constant, Scalar.Black);
                                }
                                // The box is measured on the scaled line image, so the second
                                // translation re-centers the scaled content.
                                CreateBoundingRect(targetScaledRotRectImage, out targetBoundingRect);

                                isScalingNeeded = true;
                            }
                            else
                            {
                                // Clones keep each Mat separately owned, so the finally block can
                                // dispose each one once.
                                targetScaledOrgImage = targetTransOrgImage.Clone();
                                targetScaledRotRectImage = targetTransRotRectImage.Clone();
                            }
                        }

                        if (isScalingNeeded)
                        {
                            GetTranslationFactor(targetBoundingRect, out float deltaX, out float deltaY);

                            targetAlignedOrgImage = new Mat();
                            using (Mat translateMatrix = Mat.Eye(2, 3, MatType.CV_32F))
                            {
                                translateMatrix.Set(0, 2, deltaX);
                                translateMatrix.Set(1, 2, deltaY);
                                Cv2.WarpAffine(targetScaledOrgImage, targetAlignedOrgImage, translateMatrix, new Size(referenceImage.Width, referenceImage.Height), InterpolationFlags.Linear, BorderTypes.Constant, Scalar.White);
                            }
                        }
                        else
                        {
                            targetAlignedOrgImage = targetScaledOrgImage.Clone();
                        }
                    }
                }

                // ImWrite picks the encoder from the path's extension, and the next call re-saves
                // the file as JPEG with the reference resolution.
                Cv2.ImWrite(alignedImageFilepath, targetAlignedOrgImage);
                SetResolutionAndOverwriteImage(alignedImageFilepath, referenceImageHorizontalResolution, referenceImageVerticalResolution);
            }
            finally
            {
                if (targetAlignedOrgImage != null)
                {
                    targetAlignedOrgImage.Dispose();
                }
                if (targetScaledRotRectImage != null)
                {
                    targetScaledRotRectImage.Dispose();
                }
                if (targetScaledOrgImage != null)
                {
                    targetScaledOrgImage.Dispose();
                }
                if (targetTransRotRectImage != null)
                {
                    targetTransRotRectImage.Dispose();
                }
                if (targetTransOrgImage != null)
                {
                    targetTransOrgImage.Dispose();
                }
                if (targetOrgRotRectImage != null)
                {
                    targetOrgRotRectImage.Dispose();
                }
                if (targetOrgImage != null)
                {
                    targetOrgImage.Dispose();
                }
                if (File.Exists(tmpFilepath))
                {
                    try
                    {
                        File.Delete(tmpFilepath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Alignment is allowed only when the reference gives four corner points and its line
        /// bounding box lies inside the image. That box must also span at least half the width or
        /// half the height, using integer halves.
        /// </summary>
        private void SetCanAlignImage()
        {
            if (referenceImagePoints == null || referenceImagePoints.Length != 4)
            {
                CanAlignImage = false;
                return;
            }

            var boundingRect = referenceImageBoundingRect;
            var isOutOfRange = (boundingRect.X < 0 || boundingRect.Y < 0 ||
                                boundingRect.X + boundingRect.Width > referenceImage.Width ||
                                boundingRect.Y + boundingRect.Height > referenceImage.Height);
            if (isOutOfRange)
            {
                CanAlignImage = false;
                return;
            }

            if (boundingRect.Width < referenceImage.Width / 2 && boundingRect.Height < referenceImage.Height / 2)
            {
                CanAlignImage = false;
                return;
            }
            CanAlignImage = true;
        }

        /// <summary>
        /// The Bitmap is disposed right after reading, so Image.FromFile's lock on the file is
        /// released before the caller touches the file again.
        /// </summary>
        private static void GetResolution(string imageFilepath, out float horizontalResolution, out float verticalResolution)
        {
            using (var sourceImage = (Bitmap)Image.FromFile(imageFilepath))
            {
                verticalResolution = sourceImage.VerticalResolution;
                horizontalResolution = sourceImage.HorizontalResolution;
            }
        }

        /// <summary>
        /// Re-encodes imageFilepath as JPEG with the given resolution. The source is loaded from a
        /// temporary copy because Image.FromFile keeps its file locked. Saving a new Bitmap avoids
        /// writing over the file still held open.
        /// </summary>
        private static void SetResolutionAndOverwriteImage(string imageFilepath, float horizontalResolution, float verticalResolution)
        {
            var tmpFilepath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            try
            {
                File.Copy(imageFilepath, tmpFilepath, true);
                using (var readTargetImage = (Bitmap)Image.FromFile(tmpFilepath))
                {
                    using (var overWriteTargetImage = new Bitmap(readTargetImage))
                    {
                        overWriteTargetImage.SetResolution(horizontalResolution, verticalResolution);
                        overWriteTargetImage.Save(imageFilepath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
            finally
            {
                if (File.Exists(tmpFilepath))
                {
                    try
                    {
                        File.Delete(tmpFilepath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Sizes are truncated: a 2480×3508 image becomes 620×877 at a scale of 0.25.
        /// </summary>
        private void CreateSSIMImage(Mat sourceImage, out Mat ssimImage)
        {
            var width = (int)(sourceImage.Width * imageAlignSetting.SsimScale);
            var height = (int)(sourceImage.Height * imageAlignSetting.SsimScale);
            ssimImage = new Mat();
            ResizeImage(sourceImage, ssimImage, new Size(width, height));
        }

        /// <summary>
        /// Uses Area interpolation when shrinking and Linear otherwise; only the width decides
        /// which one.
        /// </summary>
        private static void ResizeImage(Mat src, Mat dst, Size dstSize)
        {
            if (dstSize.Width < src.Width)
            {
                Cv2.Resize(src, dst, dstSize, 0, 0, InterpolationFlags.Area);
            }
            else
            {
                Cv2.Resize(src, dst, dstSize, 0, 0, InterpolationFlags.Linear);
            }
        }

        private void CreateBinarizeImage(Mat sourceImage, out Mat binarizedImage)
        {
            binarizedImage = new Mat();
            using (var grayscaleImage = new Mat())
            {
                Cv2.CvtColor(sourceImage, grayscaleImage, ColorConversionCodes.BGR2GRAY);
                // Binary thresholding: gray values above BinMinThreshold (200) become 255 and all
                // others become 0, so light background turns white and darker marks turn black.
                Cv2.Threshold(grayscaleImage, binarizedImage, imageAlignSetting.BinMinThreshold, imageAlignSetting.BinMaxThreshold, ThresholdTypes.Binary);
            }
        }

        /// <summary>
        /// Erases small shapes such as characters. Every contour whose bounding-box area is below
        /// CharSizeThreshold is painted white, and the image is then inverted so the remaining dark
        /// structures become white on black. Example: at 150 resolution the threshold is 14400, so
        /// a 100×100 box (10000) is erased and a 150×150 box (22500) is kept.
        /// </summary>
        private void CreateRemovedCharImage(Mat sourceBinImage, out Mat removedCharImage)
        {
            Cv2.FindContours(sourceBinImage, out var contours, out var hierarchy, RetrievalModes.List, ContourApproximationModes.ApproxNone);
            // Sorted largest first so that an enclosing box is painted before the boxes inside it.
            var removedRects = contours.Select(contour => Cv2.BoundingRect(contour))
                                 .Where(rect => (rect.Width * rect.Height) < imageAlignSetting.CharSizeThreshold)
                                 .OrderByDescending(rect => rect.Width * rect.Height).ToList();

            removedCharImage = sourceBinImage.Clone();

            var removedRectHashSet = new HashSet<Rect>();
            for (var i = 0; i < removedRects.Count; i++)
            {
                var rect = removedRects[i];
                // A box inside an already painted box is skipped, because the area is already
                // white.
                if (!removedRectHashSet.Any(r => r.Contains(rect)))
                {
                    Cv2.Rectangle(removedCharImage, rect, Scalar.White, -1);
                    removedRectHashSet.Add(rect);
                }
            }
            Cv2.BitwiseNot(removedCharImage, removedCharImage);
        }

        /// <summary>
        /// Paints bands of HorizontalEdgeHeight along the top and bottom, and bands of
        /// VerticalEdgeWidth along the left and right, black. This keeps content touching the image
        /// border out of the later contour searches.
        /// </summary>
        private void CreateRemoveEdgeImage(Mat sourceBinImage, out Mat removedEdgeImage)
        {
            removedEdgeImage = sourceBinImage.Clone();
            Cv2.Rectangle(removedEdgeImage, new Rect(0, 0, removedEdgeImage.Width, imageAlignSetting.HorizontalEdgeHeight), Scalar.Black, -1);
            Cv2.Rectangle(removedEdgeImage, new Rect(0, removedEdgeImage.Height - imageAlignSetting.HorizontalEdgeHeight, removedEdgeImage.Width, imageAlignSetting.HorizontalEdgeHeight), Scalar.Black, -1);
            Cv2.Rectangle(removedEdgeImage, new Rect(0, 0, imageAlignSetting.VerticalEdgeWidth, removedEdgeImage.Height), Scalar.Black, -1);
            Cv2.Rectangle(removedEdgeImage, new Rect(removedEdgeImage.Width - imageAlignSetting.VerticalEdgeWidth, 0, imageAlignSetting.VerticalEdgeWidth, removedEdgeImage.Height), Scalar.Black, -1);
        }

        /// <summary>
        /// Runs binarize, remove characters, then remove edges, in that order. The edge step paints
        /// black, so it must run after the inversion. The result is cloned so every intermediate
        /// can be disposed here, and the caller owns lineImage.
        /// </summary>
        private void CreateLineImage(Mat sourceImage, out Mat lineImage)
        {
            Mat targetBinImage = null;
            Mat targetRemovedCharImage = null;
            Mat targetRemoveEdgeImage = null;
            try
            {
                CreateBinarizeImage(sourceImage, out targetBinImage);
                CreateRemovedCharImage(targetBinImage, out targetRemovedCharImage);
                CreateRemoveEdgeImage(targetRemovedCharImage, out targetRemoveEdgeImage);
                lineImage = targetRemoveEdgeImage.Clone();
            }
            finally
            {
                if (targetRemoveEdgeImage != null)
                {
                    targetRemoveEdgeImage.Dispose();
                }
                if (targetRemovedCharImage != null)
                {
                    targetRemovedCharImage.Dispose();
                }
                if (targetBinImage != null)
                {
                    targetBinImage.Dispose();
                }
            }
        }

        /// <summary>
        /// The two smallest-Y points form the top pair, ordered by X, and the remaining points
        /// follow, ordered by X. Example: (10,12), (500,8), (8,700), (505,698) become (10,12),
        /// (500,8), (8,700), (505,698) with the top pair swapped into X order. Except removes every
        /// point equal to a top point.
        /// </summary>
        private void SortPoints(Point2f[] points, out Point2f[] sortedPoints)
        {
            var topPoints = points.OrderBy(p => p.Y).Take(2).ToList();
            topPoints = topPoints.OrderBy(p => p.X).ToList();
            var bottomPoints = points.Except(topPoints.ToArray());
            topPoints.AddRange(bottomPoints.OrderBy(p => p.X));
            sortedPoints = topPoints.ToArray();
        }

        /// <summary>
        /// Merges the points of all contours into one set and takes their minimum-area rotated
        /// rectangle, so separate line pieces produce a single set of four corners.
        /// </summary>
        private void CreateRotateRectPoints(Mat lineImage, out Point2f[] points)
        {
            Cv2.FindContours(lineImage, out var contours, out var hierarchy, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
            var rotatedRect = Cv2.MinAreaRect(contours.SelectMany(x => x));
            SortPoints(rotatedRect.Points(), out points);
        }

        /// <summary>
        /// Combines the bounding boxes of all contours into one rectangle from the smallest X and Y
        /// to the largest right and bottom edges.
        /// </summary>
        private void CreateBoundingRect(Mat sourceBinImage, out Rect boundingRect)
        {
            Cv2.FindContours(sourceBinImage, out var contours, out var hierarchy, RetrievalModes.List, ContourApproximationModes.ApproxSimple);
            var minX = Int32.MaxValue;
            var minY = Int32.MaxValue;
            var maxX = Int32.MinValue;
            var maxY = Int32.MinValue;
            foreach (var contour in contours)
            {
                var r = Cv2.BoundingRect(contour);
                minX = minX > r.X ? r.X : minX;
                minY = minY > r.Y ? r.Y : minY;
                maxX = maxX < (r.X + r.Width) ? (r.X + r.Width) : maxX;
                maxY = maxY < (r.Y + r.Height) ? (r.Y + r.Height) : maxY;
            }
            boundingRect = new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Returns true only when the rotation angle, taken from atan2(m10, m00), lies between 0.5
        /// and 5 degrees in magnitude and both row norms of the upper-left 2×2 part lie within
        /// 0.95–1.05. Example: a pure 3° rotation has m00≈0.9986 and m10≈0.0523, giving an angle of
        /// 3 and row norms of 1, so it returns true. A 0.2° turn returns false, and the
        /// bounding-box path handles it.
        /// </summary>
        private bool CheckIfPerspectiveTransformNeeded(Mat matrix)
        {
            var angle = Math.Atan2(matrix.At<double>(1, 0), matrix.At<double>(0, 0)) * 180 / Math.PI;
            if (Math.Abs(angle) > imageAlignSetting.AngleMaxThreshold || Math.Abs(angle) < imageAlignSetting.AngleMinThreshold)
            {
                return false;
            }
            var m00 = matrix.At<double>(0, 0);
            var m01 = matrix.At<double>(0, 1);
            var m10 = matrix.At<double>(1, 0);
            var m11 = matrix.At<double>(1, 1);
            var scale1 = Math.Sqrt(m00 * m00 + m01 * m01);
            var scale2 = Math.Sqrt(m10 * m10 + m11 * m11);
            if (scale1 > imageAlignSetting.ScaleMaxThreshold || scale1 < imageAlignSetting.ScaleMinThreshold)
            {
                return false;
            }
            if (scale2 > imageAlignSetting.ScaleMaxThreshold || scale2 < imageAlignSetting.ScaleMinThreshold)
            {
                return false;
            }
            return true;
        }

        private void GetRotationFactor(Point2f[] targetPoints, out Point2f rotationCenter, out double rotationAngle)
        {
            var baseCenterPoint = new Point2f((referenceImagePoints[0].X + referenceImagePoints[1].X + referenceImagePoints[2].X + referenceImagePoints[3].X) / 4, (referenceImagePoints[0].Y + referenceImagePoints[1].Y + referenceImagePoints[2].Y + referenceImagePoints[3].Y) / 4);
            rotationCenter = new Point2f((targetPoints[0].X + targetPoints[1].X + targetPoints[2].X + targetPoints[3].X) / 4, (targetPoints[0].Y + targetPoints[1].Y + targetPoints[2].Y + targetPoints[3].Y) / 4);
            var baseAngle = Math.Atan2(referenceImagePoints[1].Y - referenceImagePoints[0].Y, referenceImagePoints[1].X - referenceImagePoints[0].X);
            var targetAngle = Math.Atan2(targetPoints[1].Y - targetPoints[0].Y, targetPoints[1].X - targetPoints[0].X);
            var angle = targetAngle - baseAngle;
            rotationAngle = angle * 180 / Math.PI;
        }

        /// <summary>
        /// A ratio of reference size to target size along each axis. A result above 1 means the
        /// target content is smaller and gets enlarged.
        /// </summary>
        private void GetScaleFactor(Rect targetImageRect, out double scaleX, out double scaleY)
        {
            scaleX = ((double)referenceImageBoundingRect.Width / targetImageRect.Width);
            scaleY = ((double)referenceImageBoundingRect.Height / targetImageRect.Height);
        }

        /// <summary>
        /// Gives the shift that moves the target box's center onto the reference box's center; half
        /// sizes are computed in float, so odd sizes keep their half pixel.
        /// </summary>
        private void GetTranslationFactor(Rect targetImageRect, out float deltaX, out float deltaY)
        {
            var targetCenter = new Point2f(targetImageRect.X + (targetImageRect.Width / 2f), targetImageRect.Y + (targetImageRect.Height / 2f));
            var referenceCenter = new Point2f(referenceImageBoundingRect.X + (referenceImageBoundingRect.Width / 2f), referenceImageBoundingRect.Y + (referenceImageBoundingRect.Height / 2f));
            deltaX = referenceCenter.X - targetCenter.X;
            deltaY = referenceCenter.Y - targetCenter.Y;
        }

        private static void ShowImage(string windowTitle, Mat image)
        {
            var windowWidth = 1024;
            var windowHeight = 768;
            var scaleW = (double)windowWidth / image.Width;
            var scaleH = (double)windowHeight / image.Height;
            var ratio = Math.Min(scaleW, scaleH);
            var resultW = (int)(image.Width * ratio);
            var resultH = (int)(image.Height * ratio);
            using (var dspImage = new Mat())
            {
                Cv2.Resize(image, dspImage, new Size(resultW, resultH), 0, 0, InterpolationFlags.Linear);
                Cv2.ImShow(windowTitle, dspImage);
                Cv2.WaitKey(0);
            };
        }

        /// <summary>
        /// Releases the native SSIM state and the reference Mats, then deletes the working copy of
        /// the reference, ignoring any delete error.
        /// </summary>
        public void Dispose()
        {
            if (qualitySSIM != null)
            {
                qualitySSIM.Dispose();
            }
            if (ssimReferenceImage != null)
            {
                ssimReferenceImage.Dispose();
            }
            if (referenceImage != null)
            {
                referenceImage.Dispose();
            }
            if (File.Exists(workingReferenceImageFilepath))
            {
                try
                {
                    File.Delete(workingReferenceImageFilepath);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
