/*
 * Renders ink strokes to an encoded bitmap and shifts strokes by an offset. MoveStrokes moves
 * every stylus point and sets the static flag createStroke, which SaveStrokeToStream reads.
 * SaveStrokeToStream always draws the strokes onto a DrawingVisual. Only while the flag is true
 * does it render that visual into a bitmap of the given pixel size and DPI and save it with the
 * encoder picked by the format value. The flag starts false and each MoveStrokes call resets it,
 * so the stream gets data only after a move left some point at non-negative coordinates.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Ink;
using System.IO;
using System.Xml.Linq;
using System.Windows.Media.Imaging;

namespace Core
{
    /// <summary>
    /// 手書きの描写要素を制御しています。
    /// </summary>
    public class InkControler
    {
        /// <summary>
        /// Values start at 1, so 0 or any undefined value falls to the default branch of the
        /// encoder switch and throws ArgumentException.
        /// </summary>
        public enum ImageFormatEnum
        {
            bmp = 1,
            gif,
            jpeg,
            png,
            tiff,
            wmp,
        }

        /// <summary>
        /// Static and shared by every caller; false until a MoveStrokes call moves at least one
        /// point to non-negative X and Y.
        /// </summary>
        public static bool createStroke;

        public static void SaveStrokeToStream(Stream stream, StrokeCollection strokes, int pixelWidth, int pixelHeight, double dpiX, double dpiY, ImageFormatEnum imgFormat)
        {
            //Visualオブジェクトに描く
            DrawingVisual dv = new System.Windows.Media.DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                strokes.Draw(dc);
                dc.Close();
            };

            if (createStroke)
            {
                //bitmapを作る
                RenderTargetBitmap rtb = new RenderTargetBitmap(pixelWidth, pixelHeight, dpiX, dpiY, System.Windows.Media.PixelFormats.Default);
                rtb.Render(dv);

                BitmapEncoder encoder;

                switch (imgFormat)
                {
                    case ImageFormatEnum.bmp: encoder = new BmpBitmapEncoder();
                        break;
                    case ImageFormatEnum.gif: encoder = new GifBitmapEncoder();
                        break;
                    case ImageFormatEnum.jpeg: encoder = new JpegBitmapEncoder();
                        break;
                    case ImageFormatEnum.png: encoder = new PngBitmapEncoder();
                        break;
                    case ImageFormatEnum.tiff: encoder = new TiffBitmapEncoder();
                        break;
                    case ImageFormatEnum.wmp: encoder = new WmpBitmapEncoder();
                        break;
                    default: throw new ArgumentException();
                }

                encoder.Frames.Add(BitmapFrame.Create(rtb));

                //ストリームに書き込む
                encoder.Save(stream);
            }
        }

        public static void MoveStrokes(StrokeCollection strokes, double moveX, double moveY)
        {
            createStroke = false;

            foreach (Stroke stroke in strokes)
            {
                for (int i = 0; i < stroke.StylusPoints.Count; i++ )
                {
                    StylusPoint sp = stroke.StylusPoints[i];
                    sp.X += moveX;
                    sp.Y += moveY;

                    // StylusPoint is a struct, so the changed copy must be written back through
                    // the indexer or the stroke keeps its old coordinates.
                    stroke.StylusPoints[i] = sp;
                    
                    // Example: a point at (-5, 10) moved by (3, 0) ends at (-2, 10) and leaves the
                    // flag as it is; moved by (10, 0) it ends at (5, 10) and sets it.
                    if (sp.X >= 0 && sp.Y >= 0)
                    {
                        createStroke = true;
                    }

                }
                
            }
        }
    }
}
