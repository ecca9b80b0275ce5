/*
 * Maps sheet positions to image positions from any number of registered point pairs. Each point
 * call rebuilds the pairs from the stored row sequences. It then shifts the target by a weighted
 * average of the pairs' displacements. Rectangles move only their location, keep their size and
 * are pushed back inside the sheet's width and height.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Core
{
    /// <summary>
    /// ４点さっしと画像内座標以外に、ずれパターンを登録することのできるクラス
    /// </summary>
    public partial class LocationAdjuster_ManyPoints : LocationAdjuster
    {
        /// <summary>
        /// Kept as sequences and enumerated again by ToList on every Adjust call.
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
        /// 登録されたずれパターン(帳票上の点→画像上の点)から、対象点のずれを距離の逆二乗で重み付けして求め、
        /// 画像上の座標を返します。登録点と同じ位置ならその画像上の点そのものになります。
        /// </summary>
        protected override Point Adjust(Point target)
        {
            List<Point> sheetPoints = new List<Point>();
            List<Point> imagePoints = new List<Point>();
            this.GetPointPairs(sheetPoints, imagePoints);
            // With no usable pair the target is returned unchanged.
            if (sheetPoints.Count == 0)
            {
                return target;
            }

            double sumWeight = 0;
            double sumDX = 0;
            double sumDY = 0;
            for (int i = 0; i < sheetPoints.Count; i++)
            {
                double dx = imagePoints[i].X - sheetPoints[i].X;
                double dy = imagePoints[i].Y - sheetPoints[i].Y;
                double distance2 = (target.X - sheetPoints[i].X) * (target.X - sheetPoints[i].X) + (target.Y - sheetPoints[i].Y) * (target.Y - sheetPoints[i].Y);
                // Checked before the weight is formed, since 1 / 0 would be infinite.
                if (distance2 == 0)
                {
                    return imagePoints[i];
                }
                double weight = 1.0 / distance2;
                sumWeight += weight;
                sumDX += weight * dx;
                sumDY += weight * dy;
            }

            // Example: pairs (0,0)→(10,0) and (100,0)→(100,20) with target (25,0) give weights
            // 1/625 and 1/5625. The X shift is 0.016 / 0.0017778 = 9 and the Y shift is 0.0035556
            // / 0.0017778 = 2, so the result is (34, 2).
            Point ret = new Point(target.X + sumDX / sumWeight, target.Y + sumDY / sumWeight);
            // 4点の場合と同じく、負の座標は0にする
            if (ret.X < 0) ret.X = 0;
            if (ret.Y < 0) ret.Y = 0;
            return ret;
        }

        /// <summary>
        /// 帳票上の点(幅・高さがあれば中心)と画像上の点の組を作ります。
        /// 画像側に adjustPointID があれば帳票側の ID と対応させ、なければ並び順で対応させます。
        /// </summary>
        private void GetPointPairs(List<Point> sheetPoints, List<Point> imagePoints)
        {
            List<DataRow> sheetRows = this.sheetAdjustPointRows.ToList();
            List<DataRow> imageRows = this.imageAdjustPointRows.ToList();
            // Whether to match by ID is decided from the first row's table in each list only, and
            // needs both lists non-empty.
            bool matchByID = imageRows.Any() && imageRows[0].Table.Columns.Contains("adjustPointID")
                && sheetRows.Any() && sheetRows[0].Table.Columns.Contains("ID");

            for (int i = 0; i < sheetRows.Count; i++)
            {
                DataRow sheetRow = sheetRows[i];
                DataRow imageRow = null;
                if (matchByID)
                {
                    long id = System.Convert.ToInt64(sheetRow["ID"]);
                    // Image rows whose adjustPointID is DBNull are skipped; when several rows
                    // match, the first one wins.
                    imageRow = imageRows.FirstOrDefault(r => r["adjustPointID"] != System.DBNull.Value && System.Convert.ToInt64(r["adjustPointID"]) == id);
                }
                else if (i < imageRows.Count)
                {
                    imageRow = imageRows[i];
                }
                // A sheet row without a matching image row adds no pair; when pairing by position,
                // image rows beyond the sheet row count are never used.
                if (imageRow == null)
                {
                    continue;
                }

                double sX = System.Convert.ToDouble(sheetRow["X"]);
                double sY = System.Convert.ToDouble(sheetRow["Y"]);
                if (sheetRow.Table.Columns.Contains("width") && sheetRow.Table.Columns.Contains("height"))
                {
                    sX += System.Convert.ToDouble(sheetRow["width"]) / 2;
                    sY += System.Convert.ToDouble(sheetRow["height"]) / 2;
                }
                sheetPoints.Add(new Point(sX, sY));
                // Image points take raw X and Y with no centring.
                imagePoints.Add(new Point(System.Convert.ToDouble(imageRow["X"]), System.Convert.ToDouble(imageRow["Y"])));
            }
        }

        public override Rect Adjust(Rect target)
        {
            Point ret = this.Adjust(target.Location);
            Rect retRect = new Rect(ret, target.Size);

            // Only the far edges are checked: with a sheet width of 500, a rectangle at X 480 with
            // width 40 ends at 520, so X becomes 460.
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
