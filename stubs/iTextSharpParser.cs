// Stands in for iTextSharp's content parser (namespace iTextSharp.text.pdf.parser:
// PdfReaderContentParser, IRenderListener, ImageRenderInfo, TextRenderInfo, PdfImageObject), which
// the served package iTextSharp.LGPLv2.Core does not hold. It walks a page's content stream with
// that package's PdfContentParser, follows form XObjects, and reports text-showing operators and
// images (image XObjects and inline images); PdfImageObject decodes the image samples
// (Flate/LZW/ASCIIHex/ASCII85 with predictors, DCT, CCITT fax; Gray/RGB/CMYK/ICC/Indexed, 1-16 bits)
// into a System.Drawing image. JPX and JBIG2 images are not decoded (NotSupportedException).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace iTextSharp.text.pdf.parser
{
    /// <summary>Receives what the content parser finds on a page.</summary>
    public interface IRenderListener
    {
        void BeginTextBlock();
        void RenderText(TextRenderInfo renderInfo);
        void EndTextBlock();
        void RenderImage(ImageRenderInfo renderInfo);
    }

    /// <summary>One text-showing operator (Tj, TJ, ', ") met in the content.</summary>
    public class TextRenderInfo
    {
        /// <summary>
        /// Unlike iTextSharp's TextRenderInfo, which gives the shown text, its font and its
        /// baseline (GetText, GetFont, GetBaseline and more), this one carries nothing in this
        /// stub. A listener learns only that a text-showing operator was met, never what it showed
        /// or where.
        /// </summary>
        internal TextRenderInfo() { }
    }

    /// <summary>One image met in the content.</summary>
    public class ImageRenderInfo
    {
        /// <summary>
        /// iTextSharp's ImageRenderInfo also gives the image's transformation matrix (GetImageCTM)
        /// and its object reference (GetRef). Here only the decoded-on-demand image object is held,
        /// so a listener cannot tell where on the page the image was drawn or how large.
        /// </summary>
        private readonly PdfImageObject _image;

        internal ImageRenderInfo(PdfImageObject image)
        {
            _image = image;
        }

        public PdfImageObject GetImage()
        {
            return _image;
        }
    }

    /// <summary>Runs a page's content through a listener.</summary>
    public class PdfReaderContentParser
    {
        private readonly PdfReader _reader;

        public PdfReaderContentParser(PdfReader reader)
        {
            _reader = reader;
        }

        public E ProcessContent<E>(int pageNumber, E renderListener) where E : IRenderListener
        {
            var page = _reader.GetPageN(pageNumber);
            var resources = (PdfDictionary)PdfReader.GetPdfObject(page.Get(PdfName.Resources));
            Process(_reader.GetPageContent(pageNumber), resources, renderListener);
            return renderListener;
        }

        private static void Process(byte[] content, PdfDictionary resources, IRenderListener listener)
        {
            if (content == null || content.Length == 0) return;
            var tokeniser = new PrTokeniser(content);
            var parser = new PdfContentParser(tokeniser);
            var operands = new List<PdfObject>();
            while (parser.Parse(operands).Count > 0)
            {
                string op = operands[operands.Count - 1].ToString();
                // Only the operators below are acted on. Unlike iTextSharp's content stream
                // processor, this stub keeps no graphics or text state: q, Q, cm, Tf, Tm and the
                // rest are skipped. That is why nothing here can report positions, fonts or a
                // transformation matrix to the listener.
                switch (op)
                {
                    case "BT":
                        listener.BeginTextBlock();
                        break;
                    case "ET":
                        listener.EndTextBlock();
                        break;
                    case "Tj":
                    case "TJ":
                    case "'":
                    case "\"":
                        listener.RenderText(new TextRenderInfo());
                        break;
                    case "Do":
                        DoXObject(operands[0] as PdfName, resources, listener);
                        break;
                    case "BI":
                        ReadInlineImage(parser, tokeniser, content, resources, listener);
                        break;
                }
            }
        }

        private static void DoXObject(PdfName name, PdfDictionary resources, IRenderListener listener)
        {
            var xobjects = resources == null ? null : (PdfDictionary)PdfReader.GetPdfObject(resources.Get(PdfName.Xobject));
            if (name == null || xobjects == null) return;
            var stream = PdfReader.GetPdfObject(xobjects.Get(name)) as PrStream;
            if (stream == null) return;
            var subtype = (PdfName)PdfReader.GetPdfObject(stream.Get(PdfName.Subtype));
            if (PdfName.Image.Equals(subtype))
            {
                listener.RenderImage(new ImageRenderInfo(new PdfImageObject(stream, PdfReader.GetStreamBytesRaw(stream), resources)));
            }
            else if (PdfName.Form.Equals(subtype))
            {
                // A form without its own resources uses those of the content that draws it.
                var formResources = (PdfDictionary)PdfReader.GetPdfObject(stream.Get(PdfName.Resources)) ?? resources;
                Process(PdfReader.GetStreamBytes(stream), formResources, listener);
            }
        }

        /// <summary>BI key value ... ID data EI: the dictionary is read as operands up to ID, the data up to EI.</summary>
        private static void ReadInlineImage(PdfContentParser parser, PrTokeniser tokeniser, byte[] content, PdfDictionary resources, IRenderListener listener)
        {
            var entries = new List<PdfObject>();
            parser.Parse(entries);
            var dict = new PdfDictionary();
            for (int k = 0; k + 1 < entries.Count; k += 2)
            {
                dict.Put((PdfName)entries[k], entries[k + 1]);
            }
            // One white-space byte follows ID; the data ends at white space + "EI" + white space.
            int start = tokeniser.FilePointer + 1;
            int end = start;
            while (end + 2 < content.Length &&
                   !(IsWhite(content[end]) && content[end + 1] == 'E' && content[end + 2] == 'I' &&
                     (end + 3 == content.Length || IsWhite(content[end + 3]))))
            {
                end++;
            }
            var data = new byte[Math.Max(0, end - start)];
            Array.Copy(content, start, data, 0, data.Length);
            tokeniser.Seek(Math.Min(content.Length, end + 3));
            listener.RenderImage(new ImageRenderInfo(new PdfImageObject(dict, data, resources)));
        }

        private static bool IsWhite(byte b)
        {
            return b == 0 || b == 9 || b == 10 || b == 12 || b == 13 || b == 32;
        }
    }

    /// <summary>An image's dictionary and its still-encoded data.</summary>
    public class PdfImageObject
    {
        private readonly PdfDictionary _dict;
        private readonly byte[] _raw;
        private readonly PdfDictionary _resources;

        /// <summary>
        /// In iTextSharp the PdfImageObject constructor is public and takes the image stream. Here
        /// it is internal and is handed the dictionary, the raw bytes and the resources. Only the
        /// parser in this file builds one, including for inline images, which have no stream of
        /// their own.
        /// </summary>
        internal PdfImageObject(PdfDictionary dict, byte[] rawBytes, PdfDictionary resources)
        {
            _dict = dict;
            _raw = rawBytes;
            _resources = resources;
        }

        // Inline images may use the short keys and names (W, H, BPC, CS, F, DP, D, IM; G, RGB, Fl ...).
        private PdfObject Entry(PdfName name, PdfName shortName)
        {
            return PdfReader.GetPdfObject(_dict.Get(name) ?? _dict.Get(shortName));
        }

        private static string Expand(string name)
        {
            switch (name)
            {
                case "/G": return "/DeviceGray";
                case "/RGB": return "/DeviceRGB";
                case "/CMYK": return "/DeviceCMYK";
                case "/I": return "/Indexed";
                case "/Fl": return "/FlateDecode";
                case "/LZW": return "/LZWDecode";
                case "/AHx": return "/ASCIIHexDecode";
                case "/A85": return "/ASCII85Decode";
                case "/DCT": return "/DCTDecode";
                case "/CCF": return "/CCITTFaxDecode";
                case "/RL": return "/RunLengthDecode";
                default: return name;
            }
        }

        private static List<PdfObject> AsList(PdfObject obj)
        {
            var list = new List<PdfObject>();
            obj = PdfReader.GetPdfObject(obj);
            if (obj is PdfArray array)
            {
                foreach (var item in array.ArrayList) list.Add(PdfReader.GetPdfObject(item));
            }
            else if (obj != null)
            {
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// iTextSharp's PdfImageObject also offers GetImageAsBytes, GetFileType, GetDictionary and
        /// Get. This stub offers only this method, so callers can get the decoded pixels but not
        /// the encoded bytes or the image dictionary.
        /// </summary>
        public System.Drawing.Image GetDrawingImage()
        {
            int width = ((PdfNumber)Entry(PdfName.Width, PdfName.W)).IntValue;
            int height = ((PdfNumber)Entry(PdfName.Height, PdfName.H)).IntValue;
            var filters = AsList(Entry(PdfName.Filter, PdfName.F));
            var parms = AsList(Entry(PdfName.Decodeparms, PdfName.Dp));
            byte[] data = _raw;
            bool fax = false;

            for (int f = 0; f < filters.Count; f++)
            {
                string filter = Expand(filters[f].ToString());
                var parm = f < parms.Count ? parms[f] as PdfDictionary : null;
                switch (filter)
                {
                    case "/FlateDecode":
                        data = PdfReader.DecodePredictor(PdfReader.FlateDecode(data), parm);
                        break;
                    case "/LZWDecode":
                        data = PdfReader.DecodePredictor(PdfReader.LzwDecode(data), parm);
                        break;
                    case "/ASCIIHexDecode":
                        data = PdfReader.AsciiHexDecode(data);
                        break;
                    case "/ASCII85Decode":
                        data = PdfReader.Ascii85Decode(data);
                        break;
                    case "/DCTDecode":
                        // JPEG data is handed to the image decoder as it is.
                        return new Bitmap(new MemoryStream(data));
                    case "/CCITTFaxDecode":
                        data = DecodeFax(data, width, height, parm);
                        fax = true;
                        break;
                    default:
                        throw new NotSupportedException("The image filter " + filter + " is not supported.");
                }
            }

            var imageMask = Entry(PdfName.Imagemask, new PdfName("IM")) as PdfBoolean;
            int bpc = fax || (imageMask != null && imageMask.BooleanValue)
                ? 1
                : ((PdfNumber)Entry(PdfName.Bitspercomponent, new PdfName("BPC"))).IntValue;

            // Colour space: components, and for Indexed the base components and the palette.
            PdfObject cs = imageMask != null && imageMask.BooleanValue ? PdfName.Devicegray : Entry(PdfName.Colorspace, PdfName.Cs);
            if (fax && cs == null) cs = PdfName.Devicegray;
            byte[] palette = null;
            int components = Components(cs, out int baseComponents, ref palette);

            // Decode array: [Dmin Dmax] per component, default [0 1] ([0 2^bpc-1] for Indexed).
            int maxSample = (1 << Math.Min(bpc, 16)) - 1;
            var decode = new float[components * 2];
            for (int c = 0; c < components; c++) { decode[2 * c] = 0; decode[2 * c + 1] = palette != null ? maxSample : 1; }
            var decodeArray = Entry(PdfName.Decode, PdfName.D) as PdfArray;
            if (decodeArray != null)
            {
                for (int k = 0; k < decode.Length && k < decodeArray.Size; k++)
                {
                    decode[k] = ((PdfNumber)PdfReader.GetPdfObject(decodeArray[k])).FloatValue;
                }
            }

            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            var row = new byte[bits.Stride];
            int rowBytes = (width * components * bpc + 7) / 8;
            var value = new float[components];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < components; c++)
                    {
                        int sample = Sample(data, y * rowBytes, (x * components + c) * bpc, bpc);
                        value[c] = decode[2 * c] + sample * (decode[2 * c + 1] - decode[2 * c]) / maxSample;
                    }
                    byte r, g, b;
                    if (palette != null)
                    {
                        int index = Math.Max(0, Math.Min((int)Math.Round(value[0]), palette.Length / baseComponents - 1)) * baseComponents;
                        ToRgb(baseComponents, k => palette[index + k] / 255f, out r, out g, out b);
                    }
                    else
                    {
                        ToRgb(components, k => value[k], out r, out g, out b);
                    }
                    row[x * 3] = b;
                    row[x * 3 + 1] = g;
                    row[x * 3 + 2] = r;
                }
                Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, bits.Stride);
            }
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        private int Components(PdfObject cs, out int baseComponents, ref byte[] palette)
        {
            cs = PdfReader.GetPdfObject(cs);
            baseComponents = 0;
            if (cs is PdfName)
            {
                string name = Expand(cs.ToString());
                switch (name)
                {
                    case "/DeviceGray": case "/CalGray": return 1;
                    case "/DeviceRGB": case "/CalRGB": case "/Lab": return 3;
                    case "/DeviceCMYK": return 4;
                }
                // A name that is no device space stands for an entry of the resources' ColorSpace.
                var spaces = _resources == null ? null : (PdfDictionary)PdfReader.GetPdfObject(_resources.Get(PdfName.Colorspace));
                var named = spaces == null ? null : spaces.Get((PdfName)cs);
                if (named == null) throw new NotSupportedException("The colour space " + name + " is not supported.");
                return Components(named, out baseComponents, ref palette);
            }
            var array = cs as PdfArray;
            if (array == null) throw new NotSupportedException("The image has no colour space.");
            string family = Expand(PdfReader.GetPdfObject(array[0]).ToString());
            switch (family)
            {
                case "/ICCBased":
                    return ((PdfNumber)PdfReader.GetPdfObject(((PdfDictionary)PdfReader.GetPdfObject(array[1])).Get(PdfName.N))).IntValue;
                case "/CalGray": return 1;
                case "/CalRGB": case "/Lab": return 3;
                case "/Indexed":
                    byte[] unused = null;
                    baseComponents = Components(array[1], out _, ref unused);
                    var lookup = PdfReader.GetPdfObject(array[3]);
                    palette = lookup is PrStream stream ? PdfReader.GetStreamBytes(stream) : ((PdfString)lookup).GetOriginalBytes();
                    return 1;
                default:
                    throw new NotSupportedException("The colour space " + family + " is not supported.");
            }
        }

        private static int Sample(byte[] data, int rowStart, int bitOffset, int bpc)
        {
            int pos = rowStart + bitOffset / 8;
            if (pos >= data.Length) return 0;
            if (bpc == 8) return data[pos];
            if (bpc == 16) return pos + 1 < data.Length ? (data[pos] << 8) | data[pos + 1] : data[pos] << 8;
            int shift = 8 - bpc - bitOffset % 8;
            return (data[pos] >> shift) & ((1 << bpc) - 1);
        }

        private static void ToRgb(int components, Func<int, float> v, out byte r, out byte g, out byte b)
        {
            Func<float, byte> to8 = f => (byte)Math.Max(0, Math.Min(255, (int)Math.Round(f * 255)));
            if (components == 1)
            {
                r = g = b = to8(v(0));
            }
            else if (components == 3)
            {
                r = to8(v(0)); g = to8(v(1)); b = to8(v(2));
            }
            else
            {
                float k = v(3);
                r = to8((1 - v(0)) * (1 - k)); g = to8((1 - v(1)) * (1 - k)); b = to8((1 - v(2)) * (1 - k));
            }
        }

        /// <summary>CCITT group 3/4 data to 1-bit rows: 0 for black, or 1 for black when BlackIs1.</summary>
        private static byte[] DecodeFax(byte[] data, int width, int height, PdfDictionary parm)
        {
            int k = 0, columns = 1728, rows = height;
            bool blackIs1 = false, byteAlign = false;
            if (parm != null)
            {
                if (parm.Get(PdfName.K) != null) k = ((PdfNumber)PdfReader.GetPdfObject(parm.Get(PdfName.K))).IntValue;
                if (parm.Get(PdfName.Columns) != null) columns = ((PdfNumber)PdfReader.GetPdfObject(parm.Get(PdfName.Columns))).IntValue;
                if (parm.Get(PdfName.Rows) != null) rows = ((PdfNumber)PdfReader.GetPdfObject(parm.Get(PdfName.Rows))).IntValue;
                if (parm.Get(PdfName.Blackis1) != null) blackIs1 = ((PdfBoolean)PdfReader.GetPdfObject(parm.Get(PdfName.Blackis1))).BooleanValue;
                if (parm.Get(PdfName.Encodedbytealign) != null) byteAlign = ((PdfBoolean)PdfReader.GetPdfObject(parm.Get(PdfName.Encodedbytealign))).BooleanValue;
            }
            var output = new byte[(columns + 7) / 8 * rows];
            var decoder = new iTextSharp.text.pdf.codec.TiffFaxDecoder(1, columns, rows);
            if (k < 0) decoder.DecodeT6(output, data, 0, rows, 0);
            else if (k == 0) decoder.Decode1D(output, data, 0, rows);
            else decoder.Decode2D(output, data, 0, rows, 1 | (byteAlign ? 4 : 0));
            // The decoder marks black with 1. Filter output keeps that when BlackIs1, else inverts.
            if (!blackIs1)
            {
                for (int i = 0; i < output.Length; i++) output[i] = (byte)~output[i];
            }
            return output;
        }
    }
}
