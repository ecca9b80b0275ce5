/*
 * Turns a PDF into numbered JPEG files in a target folder, by one of two routes.
 * GSConvertToJpgFiles counts pages with iTextSharp, hands every page to the PdfToJpg converter
 * under a timestamp name, and then renames the results. ConvertToJpgFiles instead pulls the images
 * embedded in each page through ImageRenderListener and saves them with a resolution derived from
 * the page size. Both name their outputs as the PDF's name plus a zero-padded index, and pass each
 * name through createFilename, which throws UnableCreateFileNameException when it finds no free
 * name.
 */
using iTextSharp.text.pdf.parser;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

using Core;

namespace PdfDealer
{
    public class PdfConverter
    {
        /// <summary>
        /// PDFファイルからJpgに変換する（Ghost Sharp Win32）
        /// </summary>
        /// <param name="pdfFile">PDFファイルパス</param>
        /// <param name="destFolder">出力Jpgファイル置き場</param>
        /// <param name="pdfToJpg_DpiSetting">PDFからJpgに変換する際の解像度</param>
        /// <returns></returns>
        public static System.Collections.Generic.List<string> GSConvertToJpgFiles(string pdfFile,
            string destFolder,
            int pdfToJpg_DpiSetting)
        {
            // ページ数
            int numberOfPage = 1;

            // The reader is opened only to read the page count and is closed at once, before the
            // file is renamed below.
            using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdfFile))
            {
                // PDFページ数を決める
                numberOfPage = reader.NumberOfPages;
            }

            // Ghost Sharp Win32
            var converter = new PdfToJpg();

            converter.TextAlphaBit = 4;
            converter.GraphicsAlphaBit = 4;

            // 全ページ数の書き出し
            converter.OutputToMultipleFile = true;
            // Covers every page, from 1 up to the count read above.
            converter.FirstPageToConvert = 1;
            converter.LastPageToConvert = numberOfPage;

            converter.FitPage = false;
            // The same DPI is used on both axes, and JPEG quality is set to its maximum of 100.
            converter.ResolutionX = pdfToJpg_DpiSetting;
            converter.ResolutionY = pdfToJpg_DpiSetting;
            converter.JPEGQuality = 100;
            converter.OutputFormat = "jpeg";

            // Millisecond timestamp shared by the temporary PDF name and the image output name, so
            // the later search finds only this run's images.
            string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");

            // The output base path is destFolder\<timestamp>.jpg; the converter's files are found
            // afterwards by the timestamp prefix.
            string conversionImageFilesBaseName = string.Format("{0}\\{1}{2}", destFolder, timeStamp, ".jpg");


            // PDFファイルが1MB以上だと、日本語名処理できない模様。
            // なので、タイムスタンプに変えて処理してみる。
            // 最初はタイムスタンプで。。。後で戻す。
            string tempFilePath = Path.ChangeExtension(
                Path.Combine(Path.GetDirectoryName(pdfFile), timeStamp),
                ".pdf");

            // The PDF is renamed in place to the timestamp name; the move back runs even if
            // Convert throws.
            File.Move(pdfFile, tempFilePath);

            try
            {
                converter.Convert(tempFilePath, conversionImageFilesBaseName);
            }
            finally
            {
                File.Move(tempFilePath, pdfFile);
            }


            // 拡張子を除くファイル名
            string fileName = Path.GetFileNameWithoutExtension(pdfFile);


            // Picks up only the JPEGs in destFolder whose names start with this run's timestamp.
            IEnumerable<string> availableJpgFilePaths = System.IO.Directory.GetFiles(destFolder, timeStamp + "*.jpg");


            List<string> tempJpgFilePath = availableJpgFilePaths.ToList();
            // The list is sorted with LogicalStringComparer before numbering, so this order
            // decides which image gets index 1, 2 and so on.
            tempJpgFilePath.Sort(new LogicalStringComparer());

            List<string> outputJpgFilePath = new List<string>();

            for (int i = 0; i < tempJpgFilePath.Count; i++)
            {
                // One-based index. For example, for report.pdf with three pages the files become
                // report_00001.jpg to report_00003.jpg, or report_00001_1.jpg when
                // report_00001.jpg already exists.
                int fileLocation = i + 1;

                // 出力jpgファイル名用
                string filenamepart = Path.Combine(destFolder, fileName + "_" + string.Format("{0:00000}", fileLocation));

                if (File.Exists(filenamepart))
                {
                    File.Delete(filenamepart);
                }

                string dstFilePath = createFilename(filenamepart);
                // The JPEGs are moved, not copied, so the timestamp-named files do not remain in
                // destFolder.
                File.Move(tempJpgFilePath[i], dstFilePath);

                outputJpgFilePath.Add(dstFilePath);

            }


            return outputJpgFilePath;
        }

        /// <summary>
        /// PDFファイルからJpgに変換する（iTextSharp使用、解像度微妙）
        /// </summary>
        /// <param name="pdfFile">PDFファイルパス</param>
        /// <param name="destFolder">出力Jpgファイル置き場</param>
        /// <returns></returns>
        public static System.Collections.Generic.List<string> ConvertToJpgFiles(string pdfFile,
            string destFolder)
        {

            // 拡張子を除くファイル名
            string fileName = Path.GetFileNameWithoutExtension(pdfFile);
            // imageList collects images across all pages, and imagePageNumbers keeps a parallel
            // list of the page each image came from.
            List<PdfImageObject> imageList = new List<PdfImageObject>();
            List<int> imagePageNumbers = new List<int>();

            List<string> imagefiles = new List<string>();

            using (PdfReader reader = new PdfReader(pdfFile))
            {
                PdfReaderContentParser parser = new PdfReaderContentParser(reader);

                for (int pageNumber = 1; pageNumber < reader.NumberOfPages + 1; pageNumber++)
                {
                    parser.ProcessContent(pageNumber, new ImageRenderListener(imageList));
                    // Pads the page list up to the image count after each page. For example, two
                    // images on page 1 and one on page 2 give [1, 1, 2], so index i - 1 below
                    // finds an image's page.
                    while (imagePageNumbers.Count < imageList.Count)
                    {
                        imagePageNumbers.Add(pageNumber);
                    }
                }

                int i = 1;

                // Only embedded images are saved: a page without images adds no file, and a page
                // with several images adds several files.
                foreach (PdfImageObject image in imageList)
                {
                    //ファイル名の作成
                    string filenamepart = Path.Combine(destFolder, fileName + "_" + string.Format("{0:000000}", i));

                    if (File.Exists(filenamepart))
                    {
                        File.Delete(filenamepart);
                    }

                    // The final .jpg name is picked first; the image is saved to the extensionless
                    // base path and then moved onto that name.
                    string afterFilePath = createFilename(filenamepart);//ファイルを保存

                    //離したらDisposeする
                    using (Bitmap image2x = new Bitmap(image.GetDrawingImage()))
                    {
                        //ページデータを取得
                        iTextSharp.text.Rectangle pdfPage = reader.GetPageSize(imagePageNumbers[i - 1]);
                        //PDFページサイズ（pt)を解像度用の前手（mm)に変換
                        SizeF pageSize = new SizeF(
                            pageSizeToMilli(pdfPage.Width),
                            pageSizeToMilli(pdfPage.Height)
                            );

                        // ImageControler computes each axis's resolution from the page length in
                        // millimetres and the bitmap's pixel count on that axis.
                        float resolutionWidth = (float)ImageControler.CalculateResolutionFromSheetImage(pageSize.Width, image2x.Width);
                        float resolutionHeight = (float)ImageControler.CalculateResolutionFromSheetImage(pageSize.Height, image2x.Height);
                        image2x.SetResolution(resolutionWidth, resolutionHeight);

                        image2x.Save(filenamepart, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }

                    File.Move(filenamepart, afterFilePath);
                    imagefiles.Add(afterFilePath);

                    i++;
                }
            }

            return imagefiles;
        }


        #region 解像度の正さ
        /// <summary>
        /// JPG書き出し用ファイル名にナンバリング
        /// 100超えたら厄速度が著しく低下するかもしれないので上限つける
        /// </summary>
        /// <param name="filenamepart"></param>
        /// <returns></returns>
        private static string createFilename(string filenamepart)
        {
            // Tries base.jpg, then base_1.jpg up to base_99.jpg. When base_99.jpg also exists the
            // counter has reached 100 and the exception is thrown, so at most 100 names are tried.
            string filename = filenamepart + ".jpg";

            int i = 1;

            while (File.Exists(filename))
            {
                if (i == 100)
                {
                    throw new UnableCreateFileNameException("PDFファイル名を作成できません。");
                }

                filename = filenamepart + "_" + i + ".jpg";
                i++;
            }

            return filename;
        }
        /// <summary>
        /// PDFが使用するポイント表記を実測値のmmにする
        /// ポイント × 25.4 ÷ 72 を計算しているだけ
        /// </summary>
        /// <param name="targetLength"></param>
        /// <returns></returns>
        private static float pageSizeToMilli(float targetLength)
        {
            // Converts points to millimetres at 72 points per inch and 25.4 mm per inch; for
            // example, an A4 width of 595 points gives about 209.9 mm.
            float mmLength = (targetLength / 72) * 25.4f;

            return mmLength;
        }
        #endregion



        /// <summary>
        /// PDF内の画像を収集するリスナー
        /// </summary>
        internal class ImageRenderListener : IRenderListener
        {
            /// <summary>
            /// List owned by the caller. RenderImage appends to it during ProcessContent, and the
            /// text callbacks ignore all text.
            /// </summary>
            private List<PdfImageObject> _list;

            public ImageRenderListener(List<PdfImageObject> list)
            {
                _list = list;
            }

            public void BeginTextBlock()
            {

            }

            public void EndTextBlock()
            {

            }

            public void RenderImage(ImageRenderInfo renderInfo)
            {
                // Every image drawn on the page is appended in the order the parser reports it.
                PdfImageObject image = renderInfo.GetImage();
                _list.Add(image);
            }

            public void RenderText(TextRenderInfo renderInfo)
            {

            }
        }
    }

    /// <summary>
    /// Thrown by createFilename when no free output name is left. It has the three usual exception
    /// constructors.
    /// </summary>
    public class UnableCreateFileNameException : Exception
    {
        public UnableCreateFileNameException()
        {
        }

        public UnableCreateFileNameException(string message) : base(message)
        {
        }

        public UnableCreateFileNameException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
