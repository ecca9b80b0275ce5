// Stands in for the Tesseract OCR wrapper library (namespace Tesseract), which no registry here
// serves. Only the members MarkCategoryJudgeTesseract calls. There is no OCR engine on this
// machine: the engine checks its trained-data file as the real one does, and a processed page
// carries no recognised text.
using System;
using System.Drawing;
using System.IO;

namespace Tesseract
{
    public class TesseractException : Exception
    {
        public TesseractException(string message) : base(message) { }
    }

    /// <summary>A region of the image, in pixels.</summary>
    public struct Rect
    {
        public int X1 { get; }
        public int Y1 { get; }
        public int Width { get; }
        public int Height { get; }

        public Rect(int x, int y, int width, int height)
        {
            X1 = x; Y1 = y; Width = width; Height = height;
        }
    }

    public class TesseractEngine : IDisposable
    {
        private readonly System.Collections.Generic.Dictionary<string, string> variables =
            new System.Collections.Generic.Dictionary<string, string>();

        public TesseractEngine(string datapath, string language)
        {
            var dataFile = Path.Combine(datapath ?? "", language + ".traineddata");
            if (!File.Exists(dataFile))
            {
                throw new TesseractException("Failed to initialise tesseract engine: " + dataFile + " not found.");
            }
        }

        public bool SetVariable(string name, string value)
        {
            variables[name] = value;
            return true;
        }

        public Page Process(Bitmap image, Rect region)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            if (region.X1 < 0 || region.Y1 < 0 || region.Width <= 0 || region.Height <= 0
                || region.X1 + region.Width > image.Width || region.Y1 + region.Height > image.Height)
            {
                throw new ArgumentException("The region lies outside the image.", nameof(region));
            }
            return new Page();
        }

        public void Dispose() { }
    }

    public class Page : IDisposable
    {
        internal Page() { }

        /// <summary>No OCR engine here: nothing is recognised.</summary>
        public string GetText()
        {
            return "";
        }

        public void Dispose() { }
    }
}
