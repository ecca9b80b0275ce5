/*
 * Builds a summed-area table of pixel darkness from a 32-bit bitmap byte array and answers
 * rectangle sums with four lookups. The constructor fills one int per pixel, indexed as width × y
 * + offBits - 1 + x. It accumulates from row eHeight - 1 down to startY, so each cell holds the
 * sum over columns startX..x and rows y..eHeight - 1. Both getters read that table with the same
 * stride and return the same sum.
 */
using System.Text;

namespace CommonReaderBL
{
    /// <summary>
    /// 検出に使用する積分画像クラス
    /// </summary>
    public class integralImage
    {
        /// <summary>
        /// 積分画像のデータ格納用バイト配列
        /// </summary>
        private int[] _integralBmpBytes;

        /// <summary>
        /// 検出に使用する積分画像クラスコンストラクタ
        /// </summary>
        /// <param name="bmpHeight">bmpデータ高さ(pixel)</param>
        /// <param name="bmpWidth">bmpデータ幅(pixel)</param>
        /// <param name="srcBmpBytes">bmpデータ</param>
        /// <param name="offBits">ビットオフセット</param>
        /// <param name="startX">開始x</param>
        /// <param name="startY">開始y</param>
        /// <param name="eWidth">終了幅(0の場合はbmpデータ幅)</param>
        /// <param name="eHeight">終了高さ(0の場合はbmpデータ高さ)</param>
        public integralImage(int bmpHeight, int bmpWidth, byte[] srcBmpBytes, uint offBits, int startX = 1, int startY = 1, int eWidth = 0, int eHeight = 0)
        {
            // A zero end width or height means the full bitmap size. Ends are exclusive, and with
            // the default start of 1, row 0 and column 0 stay zero.
            if (eHeight == 0)
            {
                eHeight = bmpHeight;
            }
            if (eWidth == 0)
            {
                eWidth = bmpWidth;
            }

            // The array is sized width × height plus offBits, because indexes also add
            // offBits - 1.
            System.Array.Resize(ref _integralBmpBytes, bmpHeight * bmpWidth + (int)offBits);
            // Both width fields get the same value, so getIntegralValue and getIntegralValue2 use
            // the same row stride.
            _OffBits = offBits;
            _bmpWidth = bmpWidth;
            _imgWidth = bmpWidth;

            //カラーをモノクロ化しつつ、積分画像を生成
            for (int y = eHeight - 1; y >= startY; y--)
            {
                StringBuilder wsb = new StringBuilder();
                for (int x = startX; x <= eWidth - 1; x++)
                {
                    //32ビット(4バイト)カラーのBMP
                    int colIndex = 4 * x;
                    // b + 1 equals offBits + 4 × (width × y + x), the first byte of the 4-byte
                    // pixel; a is the same pixel's slot in the one-int-per-pixel table.
                    long b = 4 * bmpWidth * y + offBits - 1 + colIndex;
                    int colIndex2 = x;
                    long a = 1 * bmpWidth * y + offBits - 1 + colIndex2;

                    int integralValueV = 0;
                    // Cells in row y + 1 and column x - 1 are read only after being written, since
                    // rows run from eHeight - 1 down to startY and columns left to right. On the
                    // first row or column those terms stay 0.
                    if ((y != eHeight - 1) && (x != startX))
                    {
                        int xMeashValue = x - 1;
                        long yMeash = 1 * bmpWidth * (y + 1) + offBits - 1 + xMeashValue;
                        integralValueV = this._integralBmpBytes[yMeash];
                    }

                    int integralValueX = 0;
                    if (y != eHeight - 1)
                    {
                        long integralValueXb = 1 * bmpWidth * (y + 1) + offBits - 1 + colIndex2;
                        integralValueX = this._integralBmpBytes[integralValueXb];
                    }

                    int integralValueY = 0;
                    if (x != startX)
                    {
                        int xMeashValue = x - 1;
                        long _integralValueYb = 1 * bmpWidth * y + offBits - 1 + xMeashValue;
                        integralValueY = this._integralBmpBytes[_integralValueYb];
                    }

                    // Darkness is 255 minus the byte, so a byte of 255 adds 0 and a byte of 0 adds
                    // 255.
                    int mValue = 255 - srcBmpBytes[b + 1];


                    // The left cell and the cell in row y + 1 both include the diagonal cell in
                    // row y + 1, column x - 1, so it is subtracted once. With every byte at 0, the
                    // top-right cell of a 2 × 2 block is 255 + 510 + 510 - 255 = 1020. Sums fit in
                    // int while the area stays under about 8.4 million pixels.
                    int integralValue = mValue + integralValueY + integralValueX - integralValueV;
                    this._integralBmpBytes[a] = integralValue;


                    wsb.Append(integralValue);
                    wsb.Append(",");
                }
            }
        }

        /// <summary>
        /// 積分値計算メソッド
        /// </summary>
        /// <param name="sXYInt_x">始点x</param>
        /// <param name="sXYInt_y">始点y</param>
        /// <param name="eXYInt_x">終点x</param>
        /// <param name="eXYInt_y">終点y</param>
        /// <returns>積分値</returns>
        public int getIntegralValue(int sXYInt_x, int sXYInt_y, int eXYInt_x, int eXYInt_y)
        {
            // Returns the darkness sum over columns sXYInt_x..eXYInt_x and rows
            // eXYInt_y..sXYInt_y, both inclusive, so the end y must be the smaller row index. Head
            // minus V leaves rows eXYInt_y..sXYInt_y, and subtracting X and adding Y removes the
            // columns before sXYInt_x. With every byte at 0, a 3 × 2 rectangle returns 6 × 255 =
            // 1530.
            int _return = 0;
            {
                int _integralValueYb = sXYInt_x - 1;
                long _integralValueY = 1 * _bmpWidth * (sXYInt_y + 1) + _OffBits - 1 + _integralValueYb;

                int _integralValueXb = sXYInt_x - 1;
                long _integralValueX = 1 * _bmpWidth * eXYInt_y + _OffBits - 1 + _integralValueXb;

                int _integralValueVb = eXYInt_x;
                // When sXYInt_x equals startX, column sXYInt_x - 1 was never written and reads as
                // 0, so the left-edge terms drop out.
                long _integralValueV = 1 * _bmpWidth * (sXYInt_y + 1) + _OffBits - 1 + _integralValueVb;

                int integralValueHeadb = eXYInt_x;
                long integralValueHead = 1 * _bmpWidth * eXYInt_y + _OffBits - 1 + integralValueHeadb;


                int _integralValueY2 = this._integralBmpBytes[_integralValueY];
                int _integralValueX2 = this._integralBmpBytes[_integralValueX];
                int _integralValueV2 = this._integralBmpBytes[_integralValueV];
                int integralValueHead2 = this._integralBmpBytes[integralValueHead];

                _return = integralValueHead2 - _integralValueV2 - _integralValueX2 + _integralValueY2;
            }
            return _return;
        }
        /// <summary>
        /// 積分値計算メソッド2
        /// </summary>
        /// <param name="sXYInt_x">始点x</param>
        /// <param name="sXYInt_y">始点y</param>
        /// <param name="eXYInt_x">終点x</param>
        /// <param name="eXYInt_y">終点y</param>
        /// <returns>積分値</returns>
        public int getIntegralValue2(int sXYInt_x, int sXYInt_y, int eXYInt_x, int eXYInt_y)
        {
            // Same corners and result as getIntegralValue; only the grouping of the index
            // arithmetic differs, since _imgWidth equals _bmpWidth.
            int _return = 0;
            {
                int _integralValueYb = _imgWidth * (sXYInt_y + 1) + (sXYInt_x - 1);
                long _integralValueY = _OffBits - 1 + _integralValueYb;

                int _integralValueXb = _imgWidth * eXYInt_y + (sXYInt_x - 1);
                long _integralValueX = _OffBits - 1 + _integralValueXb;

                int _integralValueVb = _imgWidth * (sXYInt_y + 1) + eXYInt_x;
                long _integralValueV = _OffBits - 1 + _integralValueVb;

                int integralValueHeadb = _imgWidth * eXYInt_y + eXYInt_x;
                long integralValueHead = _OffBits - 1 + integralValueHeadb;


                int _integralValueY2 = this._integralBmpBytes[_integralValueY];
                int _integralValueX2 = this._integralBmpBytes[_integralValueX];
                int _integralValueV2 = this._integralBmpBytes[_integralValueV];
                int integralValueHead2 = this._integralBmpBytes[integralValueHead];

                _return = integralValueHead2 - _integralValueV2 - _integralValueX2 + _integralValueY2;
            }
            return _return;
        }

        /// <summary>
        /// ビットオフセット
        /// </summary>
        private uint _OffBits;

        /// <summary>
        /// bmpデータ幅(pixel)
        /// </summary>
        private int _bmpWidth;

        /// <summary>
        /// 画像幅(pixel)
        /// </summary>
        private int _imgWidth;
    }
}
