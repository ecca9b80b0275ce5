/*
 * Abstract mapper from sheet coordinates to image coordinates, with point and rectangle overloads
 * for both WPF and System.Drawing types; its static factory picks the concrete adjuster from the
 * number of sheet adjust-point rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;


namespace Core
{
    public abstract class LocationAdjuster
    {
        protected abstract System.Drawing.PointF Adjust(System.Drawing.PointF target);
        protected abstract Point Adjust(Point target);

        public abstract System.Drawing.RectangleF Adjust(System.Drawing.RectangleF target);
        public abstract Rect Adjust(Rect target);

        public static LocationAdjuster NewLocationAdjuster(IEnumerable<DataRow> sheetAdjustPointList, IEnumerable<DataRow> imageAdjustPointList, double sheetWidth, double sheetHeight , bool isFrameLess)
        {
            // Count() enumerates the rows; four or fewer, including fewer than four, select the
            // corner-based adjuster, and only that one receives isFrameLess.
            if (sheetAdjustPointList.Count() <= 4)
            {
                return new LocationAdjuster_4Point(sheetAdjustPointList, imageAdjustPointList,sheetWidth,sheetHeight, isFrameLess);
            }
            else 
            {

                return new LocationAdjuster_ManyPoints(sheetAdjustPointList, imageAdjustPointList, sheetWidth,sheetHeight);
            }
        }
    }
}
