/*
 * Builds an iText font from a size, a style, a font choice and an "r,g,b" colour string. The
 * constructor maps the FontFamily value to a font collection file in the Windows fonts folder,
 * loads it with BaseFont.CreateFont, and then parses and applies the colour.
 */
using iTextSharp.text.pdf;
using iTextSharp.text;
using System;

namespace PdfDealer
{
    /// <summary>
    /// PDFの文字フォント設定クラス
    /// </summary>
    public class ItextFont
    {
        #region フォント初期値
        /// <summary>
        /// Font built by the constructor. ItextCell, PdfCreator.SetText and the font-size helpers
        /// read it.
        /// </summary>
        public Font font;
        #endregion

        #region コンストラクタ

        /// <summary>
        /// PDFの文字フォントの初期値
        /// </summary>
        /// <param name="fontSize">フォントのサイズ</param>
        /// <param name="fontFamily">フォントの種類</param>
        /// <param name="fontStyle">フォントのスタイル</param>
        /// <param name="fontColor">フォントの色</param>
        public ItextFont(float fontSize, FontFamily fontFamily, int fontStyle, string fontColor = "0,0,0")
        {
            // The part after the comma is the face index inside the .ttc collection; for example,
            // ",2" picks the third face of the same file used by the first case.
            string fontFamilyPath = "";
            switch (fontFamily)
            {
                case FontFamily.meiryo:
                    fontFamilyPath = @"C:\WINDOWS\Fonts\meiryo.ttc,0";
                    break;
                case FontFamily.meiryoUI:
                    fontFamilyPath = @"C:\WINDOWS\Fonts\meiryo.ttc,2";
                    break;
                case FontFamily.msgothic:
                    fontFamilyPath = @"c:\windows\fonts\msgothic.ttc,0";
                    break;
                case FontFamily.msuigothic:
                    fontFamilyPath = @"c:\windows\fonts\msgothic.ttc,1";
                    break;
                case FontFamily.mspgothic:
                    fontFamilyPath = @"c:\windows\fonts\msgothic.ttc,2";
                    break;
                case FontFamily.msmincho:
                    fontFamilyPath = @"c:\windows\fonts\msmincho.ttc,0";
                    break;
                case FontFamily.mspmincho:
                    fontFamilyPath = @"c:\windows\fonts\msmincho.ttc,1";

                    break;
                case FontFamily.yugothR:
                    fontFamilyPath = @"c:\windows\fonts\YuGothR.ttc,0";
                    break;
                case FontFamily.hgpgothic:
                    fontFamilyPath = @"C:\Windows\Fonts\HGRGM.TTC,0";
                    break;
            }

            // Identity-H encoding with embedding turned on writes glyphs by Unicode and embeds the
            // font in the PDF. This lets Japanese text display without the font being installed
            // where the file is opened.
            font = new Font(BaseFont.CreateFont(fontFamilyPath, "Identity-H", true), fontSize, fontStyle);

            // Expects three comma-separated integers, such as "255,0,0" for red. Fewer parts throw
            // IndexOutOfRangeException, and non-numeric parts throw FormatException.
            string[] colorList = fontColor.Split(',');
            font.SetColor(int.Parse(colorList[0]), int.Parse(colorList[1]), int.Parse(colorList[2]));
        }
        #endregion

        #region 列挙型

        /// <summary>フォントの種類を表す列挙体</summary>
        public enum FontFamily
        {
            /// <summary>メイリオ</summary>
            meiryo,
            /// <summary>メイリオUI</summary>
            meiryoUI,
            /// <summary>MSゴシック</summary>
            msgothic,
            /// <summary>MS UIゴシック</summary>
            msuigothic,
            /// <summary>MS Pゴシック</summary>
            mspgothic,
            /// <summary>MS明朝</summary>
            msmincho,
            /// <summary>MS P明朝</summary>
            mspmincho,
            /// <summary>游ゴシック</summary>
            yugothR,
            /// <summary>HGP創英角ｺﾞｼｯｸUB</summary>
            hgpgothic
        };

        #endregion
    }
}
