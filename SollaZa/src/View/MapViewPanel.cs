/*
 * Lays out map symbols over a backdrop, placing each ListViewItem child so that its symbol image
 * is centered on the symbol's Position, which is stored in normalized map coordinates. Normalized
 * and view coordinates convert through the backdrop's critical region for the current size. Y is
 * scaled by the region height, and X is measured from the region's horizontal middle in the same
 * units. Measure also pushes BaseHeight into each symbol control, so symbol size follows the panel
 * height and SymbolScale.
 */
using SollaZa.Model.Document;
using SollaZa.MVVMLib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SollaZa.View
{
    public class MapViewPanel : Panel
    {
        #region Properties

        public static readonly DependencyProperty BackdropProperty =
    DependencyProperty.Register("Backdrop", typeof(MapBackdrop), typeof(MapViewPanel), new PropertyMetadata(null,
        new PropertyChangedCallback(BackdropChanged)));

        public static readonly DependencyProperty SymbolScaleProperty =
    DependencyProperty.Register("SymbolScale", typeof(double), typeof(MapViewPanel), new PropertyMetadata(2.0,
        new PropertyChangedCallback(SymbolScaleChanged)));


        public MapBackdrop Backdrop
        {
            get
            {
                return (MapBackdrop)GetValue(BackdropProperty);
            }
            set
            {
                SetValue(BackdropProperty, value);
            }
        }

        public double SymbolScale
        {
            get
            {
                return (double)GetValue(SymbolScaleProperty);
            }
            set
            {
                SetValue(SymbolScaleProperty, value);
            }
        }
        private const double SymbolHeightFactor = 0.05;

        /// <summary>
        /// Example: an ActualHeight of 600 with the default SymbolScale of 2.0 gives 600 * 0.05 *
        /// 2.0 = 60.
        /// </summary>
        public double BaseHeight
        {
            get
            {
                //the base height of the palette symbols should be 5% of the height of the map
                return ActualHeight * SymbolHeightFactor * SymbolScale;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// A new backdrop only needs a re-arrange, because its critical region affects positions
        /// and not sizes.
        /// </summary>
        static void BackdropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapViewPanel panel = d as MapViewPanel;
            panel.InvalidateArrange();
        }

        /// <summary>
        /// A new scale needs a re-measure, because BaseHeight is pushed to the symbols during
        /// measure.
        /// </summary>
        static void SymbolScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapViewPanel panel = d as MapViewPanel;
            panel.InvalidateMeasure();
        }
        /// <summary>
        /// Example with a region at X 100, Y 0, Width 800, Height 600: the normalized point (0,
        /// 0.5) maps to (0*600 + 400 + 100, 0.5*600) = (500, 300).
        /// </summary>
        private Point NormalizedToViewCoords(Point normalizedCoords, Size viewSize)
        {
            // Without a backdrop, the coordinates pass through unchanged.
            if (Backdrop == null)
            {
                return normalizedCoords;
            }

            Rect criticalRegion = Backdrop.CriticalRegionForView(viewSize);
            return new Point
            {
                X = normalizedCoords.X * criticalRegion.Height + criticalRegion.Width / 2.0 + criticalRegion.X,
                Y = normalizedCoords.Y * criticalRegion.Height + criticalRegion.Y
            };
        }

        /// <summary>
        /// Uses the panel's current actual size as the view size. With the region from the example
        /// above, (500, 300) turns back into (0, 0.5).
        /// </summary>
        public Point ViewToNormalizedCoords(Point viewCoords)
        {
            if (Backdrop == null)
            {
                return viewCoords;
            }

            Size viewSize = new Size(ActualWidth, ActualHeight);
            Rect criticalRegion = Backdrop.CriticalRegionForView(viewSize);

            return new Point
            {
                X = (viewCoords.X - criticalRegion.Width / 2.0 - criticalRegion.X) / criticalRegion.Height,
                Y = (viewCoords.Y - criticalRegion.Y) / criticalRegion.Height
            };
        }

        #endregion

        protected override Size MeasureOverride(Size availableSize)
        {
            Size desiredSize = availableSize;

            foreach (UIElement element in this.Children)
            {
                // The first Measure applies each item's template, so the SymbolViewControl inside
                // it can be found. The second Measure runs after BaseHeight is set, so the new
                // height is taken into account.
                element.Measure(availableSize);

                if (element is ListViewItem)
                {
                    SymbolViewControl svc = KVisualTreeHelper.FindVisualChild<SymbolViewControl>(element);
                    if (svc != null)
                    {
                        svc.BaseHeight = this.BaseHeight;
                    }
                }
                element.Measure(availableSize);
            }

            // Constrain things
            if (Double.IsPositiveInfinity(desiredSize.Width))
            {
                // An unbounded dimension falls back to the explicit Width or Height, or to 0 when
                // that is unset (NaN).
                desiredSize.Width = Double.IsNaN(Width) ? 0 : Width;
            }
            if (Double.IsPositiveInfinity(desiredSize.Height))
            {
                desiredSize.Height = Double.IsNaN(Height) ? 0 : Height;
            }
            return desiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement element in this.Children)
            {
                // Children that are not ListViewItem are placed at the top-left corner.
                Point coords = new Point(0, 0);

                //Should be a ListViewItem container
                if (element is ListViewItem)
                {
                    SymbolViewControl svc = KVisualTreeHelper.FindVisualChild<SymbolViewControl>(element);
                    coords = NormalizedToViewCoords(svc.Position, finalSize);
                    // This first Arrange lays the item out at the raw position before its image
                    // center is read. The Arrange below then moves it so that center lands on the
                    // position.
                    element.Arrange(new Rect(coords.X, coords.Y,
                       element.DesiredSize.Width, element.DesiredSize.Height));

                    //Adjust the coordinates so the image is centered on the position
                    coords.X = coords.X - svc.image.ImageCenter().X;
                    coords.Y = coords.Y - svc.image.ImageCenter().Y;
                }
                element.Arrange(new Rect(coords.X, coords.Y,
                       element.DesiredSize.Width, element.DesiredSize.Height));
            }

            return finalSize;
        }
    }
}
