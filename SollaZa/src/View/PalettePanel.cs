/*
 * Arranges children in a grid of equal square cells, sized so that all of them fit the available
 * region. GetLayoutInfo picks the column count from the square root of the area per item. Measure
 * and arrange both call it, each with its own size.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SollaZa.View
{
    public class PalettePanel : Panel
    {
        private struct LayoutInfo
        {
            public Int32 NumColumns { get; set; }
            public Int32 NumRows { get; set; }
            public double ItemLength { get; set; }
        }

        /// <summary>
        /// Example: a 300 by 400 region with 12 items gives an area per item of 10000, a side of
        /// 100, 3 columns, 4 rows and cells of min(300/3, 400/4) = 100.
        /// </summary>
        private LayoutInfo GetLayoutInfo(int numItems, Size regionSize)
        {
            double area = regionSize.Width * regionSize.Height;
            double areaPerElement = area / numItems;

            double sideLength = Math.Sqrt(areaPerElement);

            int numCols = (int)Math.Round(regionSize.Width / sideLength);
            // A tall, narrow region still gets one column, so nothing divides by zero.
            if (numCols == 0)
                numCols = 1;
            int numRows = (int)Math.Ceiling(numItems / (double)numCols);

            // Taking the smaller of the two fits keeps the cells square and inside both
            // dimensions.
            double itemWidth = Math.Min(regionSize.Width / numCols, regionSize.Height / numRows);

            LayoutInfo info = new LayoutInfo();
            info.NumColumns = numCols;
            info.NumRows = numRows;
            info.ItemLength = itemWidth;
            // A NaN cell size falls back to a fixed 3 by 10 grid of 4-unit cells, so children are
            // never measured with NaN.
            if (Double.IsNaN(itemWidth))
            {
                info.ItemLength = 4;
                info.NumColumns = 3;
                info.NumRows = 10;
            }

            return info;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Unbounded space is replaced by the panel's current actual size.
            if (Double.IsPositiveInfinity(availableSize.Width))
            {
                availableSize.Width = this.ActualWidth;
            }
            if (Double.IsPositiveInfinity(availableSize.Height))
            {
                availableSize.Height = this.ActualHeight;
            }

            LayoutInfo info = GetLayoutInfo(this.Children.Count, availableSize);

            foreach (UIElement element in this.Children)
            {
                // Each child is offered one square cell.
                element.Measure(new Size(info.ItemLength, info.ItemLength));
            }
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Recomputed from finalSize, which may differ from the size seen during measure.
            LayoutInfo info = GetLayoutInfo(this.Children.Count, finalSize);

            int curCol = 0;
            int curRow = 0;

            foreach (UIElement element in this.Children)
            {

                // curCol advances along X and curRow along Y, so items fill downward first,
                // NumRows per column.
                element.Arrange(new Rect(curCol * info.ItemLength, curRow * info.ItemLength,
                   element.DesiredSize.Width, element.DesiredSize.Height));

                // Example: with 4 rows, the fifth child (index 4) goes to column 1, row 0.
                curRow++;
                if (curRow >= info.NumRows)
                {
                    curRow = 0;
                    curCol++;
                }
            }
            return finalSize;
        }
    }
}
