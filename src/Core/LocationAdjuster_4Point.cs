/*
 * Maps sheet positions to image positions from four corner pairs, which the constructor sorts into
 * left-top, right-top, left-bottom and right-bottom for both the sheet rows and the image rows.
 * For a point, two horizontal interpolations give matching points on the image's top and bottom
 * edges, and two vertical ones give points on its left and right edges. The result is where the
 * top-bottom line crosses the left-right line, clamped to non-negative values. Rectangles map
 * their two opposite corners, unless the frameless flag is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Core
{
    public class LocationAdjuster_4Point : LocationAdjuster
    {
        private Point sheetAdjustPointLT;
        private Point sheetAdjustPointRT;
        private Point sheetAdjustPointLB;
        private Point sheetAdjustPointRB;

        private Point imageAdjustPointLT;
        private Point imageAdjustPointRT;
        private Point imageAdjustPointLB;
        private Point imageAdjustPointRB;

        double sheetWidth;
        double sheetHeight;

        bool isFrameLess =false;

        public LocationAdjuster_4Point(IEnumerable<DataRow> sheetAdjustPointList, IEnumerable<DataRow> imageAdjustPointList,double sheetWidth,  double sheetHeight, bool isFrameLess)
        {
            this.sheetWidth = sheetWidth;
            this.sheetHeight = sheetHeight;

            this.SetPoint(sheetAdjustPointList, out sheetAdjustPointLT, out sheetAdjustPointRT, out sheetAdjustPointLB, out sheetAdjustPointRB);

            this.SetPoint(imageAdjustPointList, out imageAdjustPointLT, out imageAdjustPointRT, out imageAdjustPointLB, out imageAdjustPointRB);

            this.isFrameLess = isFrameLess;
        }

        /// <summary>
        /// Sorts rows into corners by comparing each with the mean of all rows. The mean uses raw X
        /// and Y, while the compared point is the row's centre when width and height columns exist.
        /// Example: (0,0), (100,0), (0,200) and (100,200) give a mean of (50,100), so (0,0) is
        /// left-top and (100,200) right-bottom. A coordinate equal to the mean counts as left or
        /// bottom. A corner no row falls into stays (0,0), and a later row in the same corner
        /// overwrites an earlier one.
        /// </summary>
        private void SetPoint(IEnumerable<DataRow> sourcePoints, out Point destPointLT,
            out Point destPointRT, out Point destPointLB , out Point destPointRB)
        {
            destPointLT = new Point();
            destPointRT = new Point();
            destPointLB = new Point();
            destPointRB = new Point();

            int i = 0;
            double averageX = 0;
            double averageY = 0;

            foreach (DataRow r in sourcePoints)
            {
                double X = r.Field<double>("X");
                double Y = r.Field<double>("Y");

                i++;
                averageX += X;
                averageY += Y;
            }

            // With no rows i is 0, the means become NaN, every comparison below is false, and all
            // four corners remain (0,0).
            averageX = averageX / i;
            averageY = averageY / i;

            foreach (DataRow r in sourcePoints)
            {
                double X = r.Field<double>("X");
                double Y = r.Field<double>("Y");

                if (r.Table.Columns.Contains("width") && r.Table.Columns.Contains("height") )
                {
                    double width = r.Field<double>("width");
                    double height = r.Field<double>("height");

                    X += width / 2;
                    Y += height / 2;
                }

                if (X <= averageX && Y < averageY)
                {
                    destPointLT = new Point(X, Y);
                }
                else if (averageX < X && Y < averageY)
                {
                    destPointRT = new Point(X, Y);
                }
                else if (X <= averageX && averageY <= Y)
                {
                    destPointLB = new Point(X, Y);
                }
                else if (averageX < X && averageY <= Y)
                {
                    destPointRB = new Point(X, Y);
                }
            }
        }

        protected override System.Drawing.PointF Adjust(System.Drawing.PointF target)
        {
            Point ret = this.Adjust(new Point(target.X, target.Y));

            return new System.Drawing.PointF((float)ret.X, (float)ret.Y);
        }

        protected override Point Adjust(Point target)
        {
            Point targetP2 = new Point();

            //対象ポイントの高さ（Y座標）と左（X座標）、右（X座標）を出す。
            //このポイントが回転される前にあった座標。
            Point sheetPointT = this.InteriorDivisionHorizontal(target, this.sheetAdjustPointRT, this.sheetAdjustPointLT, this.imageAdjustPointRT, this.imageAdjustPointLT);
            Point sheetPointB = this.InteriorDivisionHorizontal(target, this.sheetAdjustPointRB, this.sheetAdjustPointLB, this.imageAdjustPointRB, this.imageAdjustPointLB);
            Point sheetPointL = this.InteriorDivisionVertical(target, this.sheetAdjustPointLT, this.sheetAdjustPointLB, this.imageAdjustPointLT, this.imageAdjustPointLB);
            Point sheetPointR = this.InteriorDivisionVertical(target, this.sheetAdjustPointRT, this.sheetAdjustPointRB, this.imageAdjustPointRT, this.imageAdjustPointRB);

            // A vertical left-right line has no slope to solve with, so this case throws before
            // any division by zero.
            if (sheetPointL.X == sheetPointR.X) //回転が９０度
            {
                throw new Exception();
            }
            else if (sheetPointT.X == sheetPointB.X)//回転が９０度
            {
                targetP2.X = sheetPointT.X;               
            }
            else 
            {                
                // Intersection of line T-B with line L-R: setting T.Y + mTB(x - T.X) equal to L.Y
                // + mLR(x - L.X), where mTB and mLR are their slopes, and solving for x gives this
                // expression.
                targetP2.X = (sheetPointL.Y - sheetPointT.Y + (sheetPointB.Y - sheetPointT.Y) * sheetPointT.X / (sheetPointB.X - sheetPointT.X) - (sheetPointR.Y - sheetPointL.Y) * sheetPointL.X / (sheetPointR.X - sheetPointL.X)) / ((sheetPointB.Y - sheetPointT.Y) / (sheetPointB.X - sheetPointT.X) - (sheetPointR.Y - sheetPointL.Y) / (sheetPointR.X - sheetPointL.X));
            }

            // Y comes from the L-R line interpolated at the computed X.
            targetP2.Y = sheetPointL.Y + (sheetPointR.Y - sheetPointL.Y) * (targetP2.X - sheetPointL.X) / (sheetPointR.X - sheetPointL.X);

            // Clamping puts any point mapped beyond the image's top or left edge onto that edge.
            if (targetP2.X < 0) targetP2.X = 0;
            if (targetP2.Y < 0) targetP2.Y = 0;

            return targetP2;
        }

        public override Rect Adjust(Rect target)
        {
            Rect ret = new Rect();

            if (this.isFrameLess)
            {                
                // Frameless: the location is kept as given and only the size is made non-negative;
                // no corner mapping happens.
                ret = new Rect(target.Location, new Size(Math.Abs(target.Width), Math.Abs(target.Height)));
            }
            else
            {
                Point p1 = this.Adjust(target.Location);
                Point p2 = this.Adjust(new Point(target.Location.X + target.Width, target.Location.Y + target.Height));
                // The mapped top-left corner becomes the location and the size is the absolute
                // distance to the mapped bottom-right corner; for example p1 (10,20) and p2
                // (110,70) give a 100 by 50 rectangle.
                ret = new Rect(p1, new Size(Math.Abs(p2.X - p1.X), Math.Abs(p2.Y - p1.Y)));
            }

            return ret;
        }



        public override System.Drawing.RectangleF Adjust(System.Drawing.RectangleF target)
        {
            Rect ret = new Rect();

            if (this.isFrameLess)
            {
                // The WPF Rect constructor rejects a negative width or height with
                // ArgumentException, so a RectangleF of negative size throws here or in the other
                // branch.
                ret = new Rect(target.X, target.Y, target.Width, target.Height);
            }
            else
            {
                ret = this.Adjust(new Rect(target.X, target.Y, target.Width, target.Height));
            }

            return new System.Drawing.RectangleF((float)ret.X ,(float)ret.Y , (float)ret.Width , (float)ret.Height);
        }

        /// <summary>
        /// Linear interpolation along Y: the fraction of the way from point1.Y to point2.Y at which
        /// target.Y lies is applied between imgPoint1 and imgPoint2. Example: point1.Y 0, point2.Y
        /// 200 and target.Y 50 give a = -200, ad1 = -50 and ad2 = -150, so the result is 0.75 of
        /// imgPoint1 plus 0.25 of imgPoint2.
        /// </summary>
        private Point InteriorDivisionVertical(Point target, Point point1, Point point2, Point imgPoint1, Point imgPoint2)
        {
            double a = point1.Y - point2.Y;
            if (a == 0) throw new Exception(); // 0除算エラー

            double ad1 = point1.Y - target.Y;
            double ad2 = target.Y - point2.Y;

            double px = (imgPoint1.X * ad2 + imgPoint2.X * ad1) / a;
            double py = (imgPoint1.Y * ad2 + imgPoint2.Y * ad1) / a;

            return new Point(px, py);
        }

        /// <summary>
        /// 指定したＸ座標で２点間を内分した座標を出す。
        /// </summary>
        /// <param name="target">内分する座標</param>
        /// <param name="point1">右側の座標</param>
        /// <param name="point2">左側の座標</param>
        /// <returns></returns>
        private Point InteriorDivisionHorizontal(Point target, Point point1, Point point2, Point imgPoint1, Point imgPoint2)
        {
            double a = point1.X - point2.X;
            if (a == 0) throw new Exception(); // 0除算エラー

            double ad1 = target.X - point2.X;
            double ad2 = point1.X - target.X;

            // target.X equal to point2.X gives ad1 = 0 and returns imgPoint2, equal to point1.X
            // returns imgPoint1, and values outside that range extrapolate. Example: point2.X 0,
            // point1.X 100 and target.X 25 weight imgPoint2 by 0.75 and imgPoint1 by 0.25.
            double px = (imgPoint2.X * ad2 + imgPoint1.X * ad1) / a;
            double py = (imgPoint2.Y * ad2 + imgPoint1.Y * ad1) / a;

            return new Point(px, py);
        }
    }
}
