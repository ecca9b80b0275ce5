using System;
using System.Drawing;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace CommonConfirmerBL
{
    /// <summary>
    /// Word文書の作成. Writes a .docx in the order Word would type it: text and pictures go into the
    /// current paragraph, TypeParagraph starts the next one, SaveDoc writes the file. The document is
    /// written with the Open XML SDK, so no Word program has to be installed or started.
    /// </summary>
    public class WordDealer : IDisposable
    {
        public enum WordUnit
        {
            Point
        }

        private const long EmuPerPoint = 12700;

        private MemoryStream documentStream;
        private WordprocessingDocument document;
        private Paragraph currentParagraph;
        private uint pictureCount;

        /// <summary>
        /// Whether a document can be made. The writer needs no Word program, so it always can.
        /// </summary>
        public bool StartableWordProcess
        {
            get { return true; }
        }

        /// <summary>
        /// Starts an empty document. There is no window to show, so visible has no effect.
        /// </summary>
        public void StartupWordProcess(bool visible)
        {
            CloseDoc();
            documentStream = new MemoryStream();
            document = WordprocessingDocument.Create(documentStream, WordprocessingDocumentType.Document);
            MainDocumentPart mainPart = document.AddMainDocumentPart();
            mainPart.Document = new Document(new Body());
            currentParagraph = mainPart.Document.Body.AppendChild(new Paragraph());
            pictureCount = 0;
        }

        /// <summary>
        /// Writes the text into the current paragraph at the given font size in points.
        /// </summary>
        public void WriteText(string text, float fontSize)
        {
            var runProperties = new RunProperties(new FontSize { Val = ((int)Math.Round(fontSize * 2)).ToString() });
            currentParagraph.AppendChild(new Run(runProperties, new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        }

        /// <summary>
        /// 改段落. What follows goes into a new paragraph.
        /// </summary>
        public void TypeParagraph()
        {
            currentParagraph = document.MainDocumentPart.Document.Body.AppendChild(new Paragraph());
        }

        /// <summary>
        /// Places the picture in the current paragraph, cropped by the four margins (measured on the
        /// picture at its own size, as Word's crop is) and shown at width by height. All lengths are
        /// in unit (points, the one unit there is).
        /// </summary>
        public void AddPicture(string filePath, float width, float height,
            float bottomMargin, float topMargin, float leftMargin, float rightMargin, WordUnit unit)
        {
            float imageWidth;
            float imageHeight;
            using (var image = Image.FromFile(filePath))
            {
                imageWidth = image.Width * 72f / image.HorizontalResolution;
                imageHeight = image.Height * 72f / image.VerticalResolution;
            }

            ImagePart imagePart = document.MainDocumentPart.AddImagePart(GetImagePartType(filePath));
            using (var stream = File.OpenRead(filePath))
            {
                imagePart.FeedData(stream);
            }
            string relationshipId = document.MainDocumentPart.GetIdOfPart(imagePart);

            pictureCount++;
            long cx = (long)Math.Round(width * EmuPerPoint);
            long cy = (long)Math.Round(height * EmuPerPoint);
            // a:srcRect takes each crop as thousandths of a percent of the picture's side.
            var sourceRectangle = new A.SourceRectangle
            {
                Left = CropRate(leftMargin, imageWidth),
                Right = CropRate(rightMargin, imageWidth),
                Top = CropRate(topMargin, imageHeight),
                Bottom = CropRate(bottomMargin, imageHeight)
            };

            var picture = new PIC.Picture(
                new PIC.NonVisualPictureProperties(
                    new PIC.NonVisualDrawingProperties { Id = 0U, Name = Path.GetFileName(filePath) },
                    new PIC.NonVisualPictureDrawingProperties()),
                new PIC.BlipFill(
                    new A.Blip { Embed = relationshipId },
                    sourceRectangle,
                    new A.Stretch(new A.FillRectangle())),
                new PIC.ShapeProperties(
                    new A.Transform2D(new A.Offset { X = 0L, Y = 0L }, new A.Extents { Cx = cx, Cy = cy }),
                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }));

            var inline = new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                new DW.DocProperties { Id = pictureCount, Name = "Picture " + pictureCount },
                new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                new A.Graphic(new A.GraphicData(picture) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            {
                DistanceFromTop = 0U,
                DistanceFromBottom = 0U,
                DistanceFromLeft = 0U,
                DistanceFromRight = 0U
            };

            currentParagraph.AppendChild(new Run(new Drawing(inline)));
        }

        /// <summary>
        /// Writes the document to filePath (an existing file is replaced).
        /// </summary>
        public void SaveDoc(string filePath)
        {
            document.MainDocumentPart.Document.Save();
            using (document.Clone(filePath))
            {
            }
        }

        public void CloseDoc()
        {
            if (document != null)
            {
                document.Dispose();
                document = null;
            }
            if (documentStream != null)
            {
                documentStream.Dispose();
                documentStream = null;
            }
            currentParagraph = null;
        }

        public void QuitWordApplication()
        {
            CloseDoc();
        }

        public void Dispose()
        {
            CloseDoc();
        }

        private static Int32Value CropRate(float margin, float side)
        {
            return (int)Math.Round(margin / side * 100000);
        }

        private static PartTypeInfo GetImagePartType(string filePath)
        {
            switch (Path.GetExtension(filePath).ToLowerInvariant())
            {
                case ".png":
                    return ImagePartType.Png;
                case ".bmp":
                    return ImagePartType.Bmp;
                case ".gif":
                    return ImagePartType.Gif;
                case ".tif":
                case ".tiff":
                    return ImagePartType.Tiff;
                default:
                    return ImagePartType.Jpeg;
            }
        }
    }
}
