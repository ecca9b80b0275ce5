using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Core
{
    /// <summary>
    /// ４点さっしと画像内座標以外に、ずれパターンを登録することのできるクラス
    /// </summary>
    public partial class LocationAdjuster_ManyPoints : LocationAdjuster
    {
        /// <summary>
        /// Rows are kept as given and enumerated later, not copied.
        /// </summary>
        private IEnumerable<DataRow> sheetAdjustPointRows;
        private IEnumerable<DataRow> imageAdjustPointRows;

        //左上を原点としてして帳票の幅と高さ
        private double sheetWidth;
        private double sheetHeight;

        /// <summary>
        /// コンストラスター 
        /// </summary>
        /// <param name="sheetAdjustPointRows">データベース上の４点さっしに指定してある座標</param>
        /// <param name="imageAdjustPointRows">データベース上の座標変換パターン</param>
        /// <param name="sheetWidth">帳票のサイズ</param>
        public LocationAdjuster_ManyPoints(IEnumerable<DataRow> sheetAdjustPointRows, IEnumerable<DataRow> imageAdjustPointRows, double sheetWidth, double sheetHeight)
        {
            this.sheetWidth = sheetWidth;
            this.sheetHeight = sheetHeight;
            this.sheetAdjustPointRows = sheetAdjustPointRows;
            this.imageAdjustPointRows = imageAdjustPointRows;
        }

        protected override System.Drawing.PointF Adjust(System.Drawing.PointF target)
        {
            Point ret = this.Adjust(new Point(target.X, target.Y));

            return new System.Drawing.PointF((float)ret.X, (float)ret.Y);
        }

        /// <summary>
        /// Moves the location only, keeping the size, then pulls the rectangle back inside the
        /// sheet's right and bottom edges.
        /// </summary>
        public override Rect Adjust(Rect target)
        {
            Point ret = this.Adjust(target.Location);
            Rect retRect = new Rect(ret, target.Size);

            // For example width 100, X 80 and rect width 30 moves X to 70. A rectangle wider than
            // the sheet ends with a negative X.
            if (this.sheetWidth < retRect.X + retRect.Width)
                retRect.X = this.sheetWidth - retRect.Width;

            if (this.sheetHeight < retRect.Y + retRect.Height)
                retRect.Y = this.sheetHeight - retRect.Height;

            return retRect;
        }

        public override System.Drawing.RectangleF Adjust(System.Drawing.RectangleF target)
        {
            Rect ret = this.Adjust(new Rect(target.X, target.Y, target.Width, target.Height));

            return new System.Drawing.RectangleF((float)ret.X, (float)ret.Y, (float)ret.Width, (float)ret.Height);
        }
    }
}
