/*
 * Describes one sheet image: a source file, a crop rectangle in millimetres, display DPI, and
 * options for an optional extension margin, a monochrome copy and hidden data areas. Type1 derives
 * its pixel size from the millimetre rectangle plus twice the extension at 96 DPI. Type2 takes its
 * size from decoding the image file. CreateImageSource resolves the mono option, regenerates the
 * mono file when it is missing or was cut for a different extension, and then hands the rectangles
 * to ImageControler by type. SetExtensionArea changes the margin later. The mono file catches up
 * on the next CreateImageSource call, through the extension value read back from it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Core
{
    /// <summary>
    /// 規定帳票シートの画像情報です。
    /// </summary>
    public class SheetImageInfo
    {
        /// <summary>
        /// Selects how the size is derived and which ImageControler path CreateImageSource uses.
        /// Any value other than these two makes the constructor and the image methods throw
        /// ArgumentException.
        /// </summary>
        public enum Type
        {
            Type1 = 1,
            Type2 = 2
        }

        /// <summary>
        /// Per-call override for the stored IsUsedMonoImage flag. UseIfLight copies IsLight.
        /// </summary>
        public enum MonoImageUse
        {
            Use = 1,
            NotUse = 2,
            UseIfLight = 3
        }

        /// <summary>
        /// 帳票シートファイルパスを取得します。
        /// </summary>
        public string FilePath { get; private set; }
        /// <summary>
        /// Backing values for Width and Height. For Type1 they are recomputed whenever the
        /// extension changes. For Type2 they stay at the decoded image size.
        /// </summary>
        private double _width, _height;
        private Type type;

        /// <summary>
        /// 帳票シートの表示領域(ミリ単位)を取得します。
        /// </summary>
        public Rect Rect_mm { get; private set; }

        /// <summary>
        /// 表示領域を変更する前にイベント情報を配置する親要素のディスプレイdpi(横方向)を取得します。
        /// </summary>
        public double DisplayDpiX { get; private set; }

        /// <summary>
        /// 表示領域を変更する前にイベント情報を配置する親要素のディスプレイdpi(縦方向)を取得します。
        /// </summary>
        public double DisplayDpiY { get; private set; }

        /// <summary>
        /// 画像の横幅を取得します。
        /// </summary>
        public double Width { get { return _width; } }

        /// <summary>
        /// 画像の縦幅を取得します。
        /// </summary>
        public double Height { get { return _height; } }

        private string _groupImageAddTime;

        /// <summary>
        /// A plain stored value, with no validation or formatting applied.
        /// </summary>
        public string GroupImageAddTime
        {
            get { return _groupImageAddTime; }
            set { _groupImageAddTime = value; }
        }

        /// <summary>
        /// 秘密領域の矩形リストをミリメートル単位で取得します。
        /// </summary>
        public IEnumerable<Rect> SecretAreaRectList_mm { get; private set; }

        /// <summary>
        /// 取得する画像を回転する度数を取得します。
        /// </summary>
        public int RotateAngle { get; private set; }

        /// <summary>
        /// 総モノクロ化画像のファイルパスを取得します。
        /// </summary>
        public string MonoImageFilePath { get; private set; }

        /// <summary>
        /// モノクロ化画像を取得するかどうかを取得します。
        /// </summary>
        public bool IsUsedMonoImage { get; private set; }

        /// <summary>
        /// 表示画像が薄い等、特殊な画像であるかどうかを取得します。
        /// </summary>
        public bool IsLight { get; private set; }

        /// <summary>
        /// 取得する画像にプラスする領域(拡張領域)を取得します。
        /// </summary>
        public double ExtensionArea_mm { get; private set; }

        /// <summary>
        /// 取得する画像にプラスする領域(拡張領域)をピクセル単位で取得します。
        /// </summary>
        public double ExtensionArea_pix { get; private set; }

        /// <summary>
        /// 被験者データ欄の矩形領域リストを取得します。
        /// </summary>
        public List<Rect> RectList_HiddenExamineeData { get; private set; }

        /// <summary>
        /// シート整列番号を取得します
        /// </summary>
        public int SheetOrderNumber { get; private set; }
        /// <summary>
        /// 規定帳票シートの画像情報を初期化する新しいインスタンスを生成します。
        /// </summary>
        /// <param name="filePath">画像ファイルのパス。</param>
        /// <param name="rect_mm">表示領域。</param>
        /// <param name="dpiX">表示領域を変更する前にイベント情報を配置する親要素のディスプレイdpi(横方向)。</param>
        /// <param name="dpiY">表示領域を変更する前にイベント情報を配置する親要素のディスプレイdpi(縦方向)。</param>
        /// <param name="questionName">この画像を使用する設問名。</param>
        /// <param name="rotateAngle">取得する画像を回転する度数。</param>
        /// <param name="secretAreaRectList_mm">秘密領域の矩形リスト。</param>
        /// <param name="extensionArea"> 取得する画像にプラスする領域(ミリ単位)。</param>
        /// <exception cref="System.ArgumentException">'type'が規定された規定帳票シートの画像情報の画像情報の型ではありません。</exception>
        public SheetImageInfo(string filePath, string monoImageFilePath, Rect rect_mm, double dpiX, double dpiY, Type type, string questionName, bool isUsedMonoImage, bool isLight,
            int rotateAngle = 0, IEnumerable<Rect> secretAreaRectList_mm = null, double extensionArea_mm = 0.0, List<Rect> rectList_HiddenExamineeData = null, int sheetOrderNumber = 0)
        {
            this.FilePath = filePath;
            this.Rect_mm = rect_mm;
            this.MonoImageFilePath = monoImageFilePath;
            this.IsUsedMonoImage = isUsedMonoImage;
            this.IsLight = isLight;
            this.ExtensionArea_mm = extensionArea_mm;
            // The pixel form of the extension is always derived at 96 DPI, regardless of the
            // DisplayDpiX and DisplayDpiY passed in.
            this.ExtensionArea_pix = ImageControler.ConvertMillimeterToPixel(extensionArea_mm, 96.0);
            this.DisplayDpiX = dpiX;
            this.DisplayDpiY = dpiY;
            this.SecretAreaRectList_mm = secretAreaRectList_mm;
            this.RectList_HiddenExamineeData = rectList_HiddenExamineeData;
            this.SheetOrderNumber = sheetOrderNumber;
            // An undefined type value throws here after the properties above were assigned, but
            // the constructor fails, so no instance is produced.
            switch (type)
            {
                case Type.Type1:
                    // The margin is added on both sides. For example, a rectangle 50 mm wide with
                    // a 2 mm extension is converted as 54 mm.
                    _width = ImageControler.ConvertMillimeterToPixel(rect_mm.Width + extensionArea_mm * 2, 96.0);
                    _height = ImageControler.ConvertMillimeterToPixel(rect_mm.Height + extensionArea_mm * 2, 96.0);
                    break;
                case Type.Type2:
                    // System.Uri needs an absolute path or URI here, and the image is decoded
                    // during construction. BitmapFrame.Width and Height are in device-independent
                    // units, not raw pixels.
                    System.Uri uri = new System.Uri(filePath);
                    BitmapFrame bf = BitmapFrame.Create(uri);
                    this._width = bf.Width;
                    this._height = bf.Height;
                    break;
                default:
                    throw new System.ArgumentException();
            }
            this.type = type;
            this.RotateAngle = rotateAngle;
        }

        /// <summary>
        /// The threshold th is passed only to the Type2 path. monoImageUse overrides the stored
        /// flag for this call only.
        /// </summary>
        public ImageSource CreateImageSource(byte th = 0, MonoImageUse? monoImageUse = null)
        {
            bool isUsedMonoImage;
            switch (monoImageUse)
            {
                case MonoImageUse.Use:
                    isUsedMonoImage = true;
                    break;
                case MonoImageUse.NotUse:
                    isUsedMonoImage = false;
                    break;
                case MonoImageUse.UseIfLight:
                    isUsedMonoImage = this.IsLight;
                    break;
                // With no override, the flag set at construction or by SetMonoImageUse applies.
                case null:
                    isUsedMonoImage = this.IsUsedMonoImage;
                    break;
                default:
                    throw new System.ArgumentException();
            }
            Rect rect_mm;
            // A zero or negative extension leaves the rectangle unchanged. For example, Rect_mm
            // (10, 20, 50, 30) with a 2 mm extension becomes (8, 18, 54, 34).
            if (ExtensionArea_mm > 0)
            {
                rect_mm = new Rect(Rect_mm.X - ExtensionArea_mm, Rect_mm.Y - ExtensionArea_mm, Rect_mm.Width + ExtensionArea_mm * 2, Rect_mm.Height + ExtensionArea_mm * 2);
            }
            else
            {
                rect_mm = Rect_mm;
            }
            // The mono file is brought up to date before the type switch, so Type2 also receives a
            // current file when mono is in use.
            if (isUsedMonoImage)
            {
                if (System.IO.File.Exists(MonoImageFilePath))
                {
                    // The comment read from the mono image is compared with the current extension.
                    // A value that does not parse as a number is treated as outdated, in the else
                    // branch below.
                    string comment = ImageControler.ReadUserComment(MonoImageFilePath, 37510);
                    double userCommentValue;
                    if (double.TryParse(comment, out userCommentValue))
                    {
                        // A matching value means the existing mono file was cut with the same
                        // margin and is reused as is.
                        if (userCommentValue != ExtensionArea_mm)
                        {
                            // Deletion is retried without delay. The first 101 failures are
                            // swallowed, and the 102nd is rethrown. Regeneration happens only
                            // after a successful delete.
                            int tryCount = 0;
                            do
                            {
                                try
                                {
                                    System.IO.File.Delete(MonoImageFilePath);
                                    break;
                                }
                                catch
                                {
                                    if (tryCount++ > 100) throw;
                                }
                            } while (true);
                            MonoImage.CreateMonoImage(FilePath, MonoImageFilePath, rect_mm);
                        }
                    }
                    else
                    {
                        int tryCount = 0;
                        do
                        {
                            try
                            {
                                System.IO.File.Delete(MonoImageFilePath);
                                break;
                            }
                            catch
                            {
                                if (tryCount++ > 100) throw;
                            }
                        } while (true);
                        MonoImage.CreateMonoImage(FilePath, MonoImageFilePath, rect_mm);
                    }
                }
                else
                {
                    // No mono file exists yet, so one is cut from the source using the extended
                    // rectangle.
                    MonoImage.CreateMonoImage(FilePath, MonoImageFilePath, rect_mm);
                    ImageControler.WriteUserComment(FilePath, this.ExtensionArea_mm.ToString());
                }
            }
            switch (type)
            {
                case Type.Type1:
                    if (isUsedMonoImage)
                    {
                        // The mono image already starts at the crop origin, so the hidden-data
                        // rectangles are clipped to the crop area and moved into that local coordinate
                        // space.
                        List<Rect> tmpRectList = new List<Rect>();
                        // Null or empty hidden lists give an empty local list rather than null.
                        if ((RectList_HiddenExamineeData != null) && RectList_HiddenExamineeData.Any())
                        {
                            for (int i = 0; i < RectList_HiddenExamineeData.Count(); i++)
                            {
                                Rect tmpRect = RectList_HiddenExamineeData[i];
                                // Rectangles are clipped to the crop area including the extension,
                                // so the offsets are measured from the extended corner.
                                Rect crossingRect = Rect.Intersect(rect_mm, tmpRect);
                                // Rectangles outside the crop area are dropped. For example, with
                                // crop (8, 18, 54, 34), hidden (10, 20, 5, 5) becomes (2, 2, 5,
                                // 5).
                                if (!crossingRect.IsEmpty)
                                {
                                    tmpRect.X = crossingRect.X - rect_mm.X;
                                    tmpRect.Y = crossingRect.Y - rect_mm.Y;
                                    tmpRect.Width = crossingRect.Width;
                                    tmpRect.Height = crossingRect.Height;
                                    tmpRectList.Add(tmpRect);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                        // The mono image is addressed from its own origin, with the crop size as
                        // its bounds.
                        Rect monoIamgeBorderRect = new Rect(0.0, 0.0, rect_mm.Width, rect_mm.Height);
                        return ImageControler.GetImageSouce(MonoImageFilePath, monoIamgeBorderRect, DisplayDpiX, DisplayDpiY, IsLight, tmpRectList);
                    }
                    else
                    {
                        // The original file is read with the absolute extended rectangle, and the
                        // hidden list is passed through unchanged, possibly null.
                        return ImageControler.GetImageSouce(FilePath, rect_mm, DisplayDpiX, DisplayDpiY, IsLight, RectList_HiddenExamineeData);
                    }
                case Type.Type2:
                    // Type2 passes the secret areas, threshold, mono choice and mono path to
                    // ImageControler in one call, instead of choosing the file here.
                    return ImageControler.GetImageSouce2(FilePath, rect_mm, DisplayDpiX, DisplayDpiY, th, SecretAreaRectList_mm, isUsedMonoImage, IsLight, MonoImageFilePath, RectList_HiddenExamineeData);
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// 赤数字画像を取得します。
        /// </summary>
        /// <returns></returns>
        public ImageSource CreateImageSource_Red(double tmpRotateEnum = 0, bool isHandWriteLoaded = false, double scaleHorizontal = 1.0, double scaleVertical = 1.0)
        {
            // Uses Rect_mm without the extension margin. Both types take the same call, and the
            // scale arguments reach only the hand-write variant.
            if (isHandWriteLoaded)
            {
                switch (type)
                {
                    case Type.Type1:
                        return ImageControler.GetImageSouce_Red_ForHandWrite(FilePath, Rect_mm, DisplayDpiX, DisplayDpiY, tmpRotateEnum, scaleHorizontal, scaleVertical);
                    case Type.Type2:
                        return ImageControler.GetImageSouce_Red_ForHandWrite(FilePath, Rect_mm, DisplayDpiX, DisplayDpiY, tmpRotateEnum, scaleHorizontal, scaleVertical);
                    default:
                        throw new System.ArgumentException();
                }
            }
            else
            {
                switch (type)
                {
                    case Type.Type1:
                        return ImageControler.GetImageSouce_Red(FilePath, Rect_mm, DisplayDpiX, DisplayDpiY, tmpRotateEnum);
                    case Type.Type2:
                        return ImageControler.GetImageSouce_Red(FilePath, Rect_mm, DisplayDpiX, DisplayDpiY, tmpRotateEnum);
                    default:
                        throw new System.ArgumentException();
                }
            }
        }

        /// <summary>
        /// 総モノクロ化画像のファイルがファイルパスに準じて存在するか否かを判断します。
        /// </summary>
        /// <returns>総モノクロ化画像のファイルがファイルパスに準じて存在するか否か。</returns>
        public bool ExistMonoImageFile()
        {
            return (!string.IsNullOrEmpty(MonoImageFilePath));
        }

        /// <summary>
        /// Unlike CreateImageSource, this changes the stored flag that later calls without an
        /// override will use.
        /// </summary>
        public void SetMonoImageUse(MonoImageUse use)
        {
            switch (use)
            {
                case MonoImageUse.Use:
                    this.IsUsedMonoImage = true;
                    break;
                case MonoImageUse.NotUse:
                    this.IsUsedMonoImage = false;
                    break;
                case MonoImageUse.UseIfLight:
                    // Copies IsLight at call time. IsLight is set only by the constructor.
                    this.IsUsedMonoImage = this.IsLight;
                    break;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Only the margin and the derived sizes change here. The mono file is regenerated lazily
        /// on the next CreateImageSource call, when its stored value no longer matches.
        /// </summary>
        public void SetExtensionArea(double extension_mm)
        {
            this.ExtensionArea_mm = extension_mm;
            this.ExtensionArea_pix = ImageControler.ConvertMillimeterToPixel(extension_mm, 96.0);
            switch (type)
            {
                case Type.Type1:
                    _width = ImageControler.ConvertMillimeterToPixel(Rect_mm.Width + ExtensionArea_mm * 2, 96.0);
                    _height = ImageControler.ConvertMillimeterToPixel(Rect_mm.Height + ExtensionArea_mm * 2, 96.0);
                    break;
                // Type2 keeps the size decoded from the file, so a new extension does not change
                // Width or Height.
                case Type.Type2:
                    break;
                default:
                    throw new System.ArgumentException();
            }
        }
    }
}
